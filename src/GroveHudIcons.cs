/*
 * Builds every HUD texture at construction time: a speech bubble, 24 icon symbols drawn from shape
 * masks, and, when the art resources load, icon and equipment images cut from atlases. Each symbol
 * is drawn at twice the resolution of a 96-unit mask space. It gets a vertical gradient of its
 * tone, per-symbol detail colours and a dark outline. The constructor builds the procedural icons
 * first, then lets the inventory atlas replace some of them. `Equipment` picks an atlas cell or
 * falls back to a symbol, and `Dispose` destroys everything that was created.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
    public sealed class GroveHudIcons
    {
        public readonly Texture2D Bubble;
        /// <summary>
        /// True when (x,y) is inside or on the axis-aligned ellipse centred at (cx,cy) with radii
        /// rx and ry, found by testing the normalised squared distance against 1.
        /// </summary>
        static bool Ellipse(float x, float y, float cx, float cy, float rx, float ry) =>
            Mathf.Pow((x - cx) / rx, 2) + Mathf.Pow((y - cy) / ry, 2) <= 1;
        /// <summary>
        /// Inclusive rectangle test with left, bottom, right and top edges; the symbol shapes are
        /// unions of these boxes, ellipses and a few triangles.
        /// </summary>
        static bool Box(float x, float y, float l, float b, float r, float t) => x >= l && x <= r && y >= b && y <= t;
        /// <summary>
        /// Heart centred at (48,43) and scaled by 35 units, tested with the implicit curve
        /// (x²+y²−1)³ − x²y³ ≤ 0; for example the centre gives (−1)³ − 0 = −1, so it is inside.
        /// </summary>
        static bool Heart(float x, float y)
        {
            var cx = (x - 48) / 35f;
            var cy = (y - 43) / 35f;
            return Mathf.Pow(cx * cx + cy * cy - 1, 3) - cx * cx * cy * cy * cy <= 0;
        }
        /// <summary>
        /// Outline of symbol `kind` in a 96×96 space with y pointing up; kind 3, and any kind
        /// outside 0–23, falls through to the default shape.
        /// </summary>
        static bool Mask(int kind, float x, float y) => kind switch
        {
            0 => Heart(x, y),
            1 => Box(x, y, 18, 20, 73, 43) || Ellipse(x, y, 73, 31.5f, 13, 12) || Box(x, y, 25, 49, 67, 72) || Ellipse(x, y, 67, 60.5f, 13, 12),
            2 => Ellipse(x, y, 36, 40, 22, 25) || Ellipse(x, y, 60, 40, 22, 25) || Box(x, y, 46, 60, 51, 77) || Ellipse(x, y, 62, 76, 14, 7),
            4 => Ellipse(x, y, 48, 42, 29, 30) || (y >= 59 && y <= 87 && Mathf.Abs(x - 26) < (87 - y) * .45f) || (y >= 59 && y <= 87 && Mathf.Abs(x - 70) < (87 - y) * .45f),
            5 => (Ellipse(x, y, 48, 48, 35, 29) && y <= 48) || Box(x, y, 12, 46, 84, 54) || Box(x, y, 30, 65, 34, 79) || Box(x, y, 46, 62, 50, 83) || Box(x, y, 62, 65, 66, 79),
            6 => Ellipse(x, y, 48, 45, 32, 32) || Box(x, y, 43, 75, 53, 84),
            8 => Box(x, y, 42, 30, 54, 78) || Box(x, y, 26, 28, 70, 36) || Box(x, y, 43, 10, 53, 30),
            12 => (Ellipse(x, y, 48, 48, 30, 32) && y > 29) || Box(x, y, 20, 20, 32, 52) || Box(x, y, 64, 20, 76, 52),
            13 => Box(x, y, 29, 15, 67, 74) || Box(x, y, 14, 52, 82, 72),
            14 => Box(x, y, 30, 32, 57, 78) || Box(x, y, 30, 15, 78, 34),
            15 => Box(x, y, 30, 18, 65, 60) || Box(x, y, 22, 40, 32, 70) || Box(x, y, 34, 55, 44, 82) || Box(x, y, 47, 55, 57, 85) || Box(x, y, 60, 52, 70, 78),
            16 => Box(x, y, 43, 12, 51, 83) || (Ellipse(x, y, 50, 65, 31, 23) && x > 46),
            17 => Box(x, y, 44, 10, 51, 64) || (y > 59 && y < 88 && Mathf.Abs(x - 48) < (88 - y) * .48f),
            18 => Box(x, y, 43, 14, 53, 36) || Box(x, y, 30, 33, 66, 41) || (y > 39 && y < 76 && Mathf.Abs(x - 48) < (76 - y) * .25f),
            19 => Mathf.Abs(x - 48) * .8f + Mathf.Abs(y - 45) < 35,
            20 => Box(x, y, 44, 14, 50, 73) || Ellipse(x, y, 31, 47, 19, 10) || Ellipse(x, y, 63, 66, 19, 10),
            21 => Ellipse(x, y, 48, 37, 25, 26) || Box(x, y, 38, 53, 58, 80),
            22 => Mathf.Abs(x - 48) + Mathf.Abs(y - 48) * .7f < 29,
            23 => Box(x, y, 27, 15, 69, 81),
            10 => Box(x, y, 39, 14, 57, 51) || (Ellipse(x, y, 48, 49, 34, 31) && y >= 44),
            11 => Ellipse(x, y, 48, 36, 36, 18) || Ellipse(x, y, 33, 48, 14, 15) || Ellipse(x, y, 59, 51, 16, 17),
            9 => Ellipse(x, y, 48, 48, 30, 34),
            7 => Ellipse(x, y, 48, 50, 29, 29) || Box(x, y, 29, 19, 67, 43),
            _ => Box(x, y, 23, 14, 75, 57) || (y >= 48 && y <= 84 && Mathf.Abs(x - 49) <= (84 - y) * 1.03f) || Box(x, y, 66, 61, 74, 81)
        };
        /// <summary>
        /// Slots 0–23 get procedural symbols; slots 24–27 are only filled from the inventory atlas,
        /// so they stay null if it fails to load.
        /// </summary>
        public readonly Texture2D[] Textures = new Texture2D[28];
        /// <summary>
        /// Indexed [material, type], 5 materials by 8 equipment types, filled only from the
        /// equipment atlas.
        /// </summary>
        readonly Texture2D[,] equipment = new Texture2D[5, 8];
        public GroveHudIcons()
        {
            Bubble = new Texture2D(128, 80, TextureFormat.RGBA32, false)
                { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, name = "Speech bubble" };
            // The bubble is a rounded rectangle plus a downward tail, drawn pixel by pixel.
            for (var y = 0; y < 80; y++) for (var x = 0; x < 128; x++)
            {
                // Clamping to the inner rectangle x 12–115, y 24–67 gives each pixel its nearest
                // interior point, so a distance of at most 10 from it yields a rectangle with
                // corners of radius 10.
                var cx = Mathf.Clamp(x, 12, 115); var cy = Mathf.Clamp(y, 24, 67);
                // The tail is a triangle that widens upward from its tip at x 64; at y 10 it spans
                // 7.5 pixels each side of the centre.
                var body = (x - cx) * (x - cx) + (y - cy) * (y - cy) <= 100 || (y >= 1 && y < 15 && Mathf.Abs(x - 64) < y * .75f);
                Bubble.SetPixel(x, y, body ? new Color(.96f, .9f, .75f, .98f) : Color.clear);
            }
            // No mipmaps, and the CPU copy is released, so these pixels cannot be read back
            // afterwards.
            Bubble.Apply(false, true);
            // One base tone per symbol index, 24 entries matching the loop below.
            Color[] tones =
            {
                new(.9f,.25f,.29f), new(.64f,.36f,.17f), new(.9f,.36f,.2f), new(.83f,.64f,.37f),
                new(.4f,.77f,.55f), new(.48f,.75f,.77f), new(.94f,.76f,.41f), new(.85f,.76f,.66f),
                new(.72f,.86f,.94f), new(1f,.75f,.2f), new(.78f,.47f,.3f), new(.94f,.48f,.22f),
                new(.7f,.75f,.8f), new(.6f,.68f,.75f), new(.60f,.38f,.21f), new(.65f,.42f,.24f),
                new(.72f,.78f,.82f), new(.75f,.84f,.87f), new(.72f,.85f,.9f), new(.48f,.57f,.65f), new(.35f,.8f,.36f),
                new(.9f,.2f,.28f), new(.95f,.65f,.8f), new(.72f,.64f,.42f)
            };
            for (var s = 0; s < 24; s++)
            {
                var texture = new Texture2D(192, 192, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, name = "HUD symbol " + s };
                Textures[s] = texture;
                for (var y = 0; y < 192; y++) for (var x = 0; x < 192; x++)
                {
                    // Each texel samples its centre at half scale, so x 0–191 maps to 0.25–95.75
                    // in mask space.
                    var lx = (x + .5f) / 2; var ly = (y + .5f) / 2; var color = Color.clear;
                    var filled = Mask(s, lx, ly);
                    // A filled point is outline when any neighbour 2 mask units away (4 texels)
                    // falls outside the shape, giving a border about 4 texels thick.
                    var outline = !Mask(s, lx - 2, ly) || !Mask(s, lx + 2, ly) || !Mask(s, lx, ly - 2) || !Mask(s, lx, ly + 2);
                    if (filled)
                    {
                        // Shades from 0.76× the tone at the bottom to 1.15× at the top, since
                        // ly/96 runs from near 0 to near 1.
                        color = Color.Lerp(tones[s] * .76f, tones[s] * 1.15f, ly / 96);
                        // Multiplying a Color scales alpha as well (0.76 at the bottom), so alpha
                        // is reset to fully opaque.
                        color.a = 1;
                        // Detail overrides run in order, so a later match on the same pixel
                        // replaces an earlier one.
                        if (s == 12 && Box(lx, ly, 30, 42, 66, 50)) color = new Color(.13f, .15f, .18f);
                        if (s == 23 && (Box(lx, ly, 44, 28, 49, 69) || Box(lx, ly, 37, 53, 59, 58))) color = new Color(.2f, .85f, 1);
                        if (s == 10 && ly < 44) color = new Color(.92f, .83f, .63f);
                        if (s == 11 && ly < 35) color = new Color(.65f, .55f, .36f);
                        if (s == 0 && Ellipse(lx, ly, 29, 66, 9, 5)) color = new Color(1, .65f, .58f);
                        if (s == 1)
                        {
                            if (Ellipse(lx, ly, 73, 31.5f, 10, 9) || Ellipse(lx, ly, 67, 60.5f, 10, 9)) color = new Color(.94f, .73f, .43f);
                            if (Ellipse(lx, ly, 73, 31.5f, 5, 5) || Ellipse(lx, ly, 67, 60.5f, 5, 5)) color = new Color(.54f, .3f, .14f);
                            if (Box(lx, ly, 21, 27, 56, 29) || Box(lx, ly, 28, 56, 50, 58)) color = new Color(.4f, .22f, .12f);
                        }
                        if (s == 2 && ly > 65) color = new Color(.4f, .72f, .38f);
                        if (s == 2 && Ellipse(lx, ly, 29, 52, 6, 9)) color = new Color(1, .72f, .43f);
                        if (s == 3)
                        {
                            if (ly > 50) color = new Color(.77f, .32f, .2f);
                            if (Box(lx, ly, 43, 14, 57, 40)) color = new Color(.23f, .2f, .17f);
                            if (Box(lx, ly, 28, 36, 37, 46) || Box(lx, ly, 63, 36, 71, 46)) color = new Color(1, .84f, .43f);
                        }
                        if (s == 4)
                        {
                            if (Ellipse(lx, ly, 48, 41, 22, 22)) color = new Color(.98f, .9f, .68f);
                            if (Ellipse(lx, ly, 39, 45, 3, 5) || Ellipse(lx, ly, 57, 45, 3, 5)) color = new Color(.14f, .23f, .2f);
                        }
                        if (s == 5)
                        {
                            if (ly > 60) color = new Color(.96f, .87f, .66f);
                            if (Box(lx, ly, 17, 46, 79, 51)) color = new Color(.98f, .85f, .56f);
                        }
                        if (s == 6)
                        {
                            if (Ellipse(lx, ly, 48, 45, 25, 25)) color = new Color(.16f, .26f, .28f);
                            if (ly >= 45 && ly < 69 && Mathf.Abs(lx - 48) < (69 - ly) * .35f) color = new Color(.97f, .39f, .29f);
                            if (ly < 45 && ly > 21 && Mathf.Abs(lx - 48) < (ly - 21) * .35f) color = new Color(.97f, .9f, .73f);
                        }
                        if (s == 7)
                        {
                            if (Ellipse(lx, ly, 36, 51, 7, 8) || Ellipse(lx, ly, 60, 51, 7, 8) || Box(lx, ly, 45, 31, 50, 40)) color = new Color(.28f, .17f, .21f);
                            if (ly < 28 && (Box(lx, ly, 36, 18, 40, 28) || Box(lx, ly, 51, 18, 55, 28))) color = new Color(.28f, .17f, .21f);
                        }
                        // The outline is applied last so it covers every detail colour along the
                        // edge.
                        if (outline) color = new Color(.17f, .13f, .12f);
                    }
                    // Pixels outside the mask keep `Color.clear`.
                    texture.SetPixel(x, y, color);
                }
                texture.Apply(false, true);
            }
            // Must run after the symbols are built, because the atlas loader destroys and replaces
            // entries in `Textures`.
            LoadIllustratedItems();
            LoadEquipment();
        }
        void LoadIllustratedItems()
        {
            // A missing atlas leaves the procedural symbols in place.
            var atlas = Resources.Load<Texture2D>("Art/inventory-atlas");
            if (atlas == null) return;
            // Maps atlas cell n to a `Textures` slot; cells 0–23 cover slots 0–27 except 3, 4, 6
            // and 7.
            var itemIndex = new[] { 1, 2, 10, 11, 5, 8, 16, 17, 18, 12, 13, 14, 15, 19, 20, 21, 22, 24, 25, 23, 26, 27, 9, 0 };
            // The atlas is a 6×4 grid; integer division drops any leftover edge pixels.
            var cellWidth = atlas.width / 6;
            var cellHeight = atlas.height / 4;
            for (var n = 0; n < itemIndex.Length; n++)
            {
                var texture = new Texture2D(cellWidth, cellHeight, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, name = "Illustrated item " + n };
                // Cells are read left to right from the top row down, because Unity's pixel origin
                // is bottom-left; for example n = 7 is column 1, row 2 counted from the bottom.
                // `GetPixels` needs the imported atlas to be readable.
                texture.SetPixels(atlas.GetPixels((n % 6) * cellWidth, (3 - n / 6) * cellHeight, cellWidth, cellHeight));
                texture.Apply(false, true);
                // Destroys the symbol being replaced so its texture is not left behind.
                if (Textures[itemIndex[n]] != null) UnityEngine.Object.Destroy(Textures[itemIndex[n]]);
                Textures[itemIndex[n]] = texture;
            }
        }
        void LoadEquipment()
        {
            var atlas = Resources.Load<Texture2D>("Art/material-equipment-atlas");
            if (atlas == null) return;
            for (var material = 0; material < 5; material++) for (var type = 0; type < 8; type++)
            {
                // Rounded edges let the eight columns tile the full width even when it does not
                // divide by 8; with a width of 1001, type 1 spans 125–250, so neighbouring cells
                // share edges and may differ by one pixel.
                var left = Mathf.RoundToInt(type * atlas.width / 8f); var right = Mathf.RoundToInt((type + 1) * atlas.width / 8f);
                // Material 0 is the top row of the five.
                var bottom = Mathf.RoundToInt((4 - material) * atlas.height / 5f); var top = Mathf.RoundToInt((5 - material) * atlas.height / 5f);
                var texture = new Texture2D(right - left, top - bottom, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, name = "Equipment material " + material + " type " + type };
                texture.SetPixels(atlas.GetPixels(left, bottom, right - left, top - bottom));
                texture.Apply(false, true);
                equipment[material, type] = texture;
            }
        }
        /// <summary>
        /// Out-of-range arguments are clamped; for example type 9 and tier −1 become type 7 and
        /// tier 0, which returns equipment[0,7] or else symbol 15.
        /// </summary>
        public Texture2D Equipment(int type, int tier)
        {
            // Symbol used for each equipment type when no atlas cell exists; these slots may
            // themselves hold atlas illustrations.
            int[] fallback = { 8, 16, 17, 18, 12, 13, 14, 15 };
            type = Mathf.Clamp(type, 0, 7); tier = Mathf.Clamp(tier, 0, 4);
            return equipment[tier, type] != null ? equipment[tier, type] : Textures[fallback[type]];
        }
        public void Dispose()
        {
            // Atlas-cut equipment textures exist only if that atlas loaded, so they are
            // null-checked.
            foreach(var texture in equipment) if(texture!=null) UnityEngine.Object.Destroy(texture);
            foreach (var texture in Textures) UnityEngine.Object.Destroy(texture);
            UnityEngine.Object.Destroy(Bubble);
        }
    }
}
