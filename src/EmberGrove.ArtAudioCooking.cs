/*
 * Declares plain data records nested inside EmberGrove: map layouts, multiplayer party messages,
 * resident story episodes and house doors. It also holds the art, animation, audio and cooking
 * helpers. GroveArt loads sheets from Resources once and cuts sprites by scanning pixel alpha
 * inside fixed fractional grid regions. GroveCharacterVisual re-sorts and animates a character
 * every LateUpdate from how far it moved since the previous frame. GroveAudio crossfades two
 * looping music sources and plays one-shot effects, with levels persisted in PlayerPrefs.
 * GroveCooking and GroveCuisine check and then change ingredient and meal counters on an
 * EmberGrove.Progress, returning a message or success flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        private sealed class PickupEntry { public string name; public int count; public int tier; public float at; }
        /// <summary>
        /// Placed map object record; count and scale start at 4 and 1 for every newly constructed
        /// instance, and added/hidden default to false.
        /// </summary>
        [System.Serializable] public sealed class MapItem { public string key; public int kind; public float x; public float y; public float rotation; public bool added; public bool hidden; public int count = 4; public float scale = 1f; }
        /// <summary>
        /// Whole village map description; a new layout is version 1 on a 108 by 62 area with an
        /// empty item list.
        /// </summary>
        [System.Serializable] public sealed class VillageLayout { public int version = 1; public int width = 108; public int height = 62; public List<EmberGrove.MapItem> items = new List<EmberGrove.MapItem>(); }
        /// <summary>
        /// Runtime-only grouping (not Serializable) that keeps the spawned objects, their saved
        /// transforms and any enemy members of one placed map item together.
        /// </summary>
        private sealed class MapGroup { public string key; public int kind; public Vector2 origin; public GameObject[] parts; public Vector3[] positions; public Vector3[] scales; public Quaternion[] rotations; public int[] orders; public int[] blocks; public Vector2[] blockPoints; public EmberGrove.Enemy[] members; public Vector2[] memberHomes; }
        /// <summary>
        /// Outgoing party message as a flat Serializable record; protocol is 1 for each new
        /// instance, and the movement, facing, target and button fields sit side by side in one
        /// object.
        /// </summary>
        [System.Serializable] private sealed class PartyRequest { public int seq; public int epoch; public string op; public string code; public string token; public string name; public string action; public float dx; public float dy; public float fx; public float fy; public float tx; public float ty; public bool attack; public bool spell; public bool guard; public bool dodge; public int protocol = 1; }
        [System.Serializable] private sealed class PartyPerson { public string id; public string name; public float x; public float y; public float mp; public float fx; public float fy; public float sx; public float sy; public int hp; public int swing; public int magic; public bool guard; public bool claimed; }
        [System.Serializable] private sealed class PartyMob { public int id; public int hp; public int maxHp; public int kind; public float x; public float y; public float wind; public float tx; public float ty; public bool boss; }
        [System.Serializable] private sealed class PartyShot { public string id; public float x; public float y; }
        [System.Serializable] private sealed class PartyReward { public string id; public int gold; public int ore; public int gem; public int xp; }
        /// <summary>
        /// Incoming party snapshot: ok and error report the outcome, and the arrays carry every
        /// player, mob, projectile and reward in that state.
        /// </summary>
        [System.Serializable] private sealed class PartyState { public bool ok; public bool clear; public string error; public string code; public string token; public string you; public string leader; public int protocol; public int floor; public int epoch; public PartyPerson[] players; public PartyMob[] mobs; public PartyShot[] shots; public PartyReward[] rewards; }
        /// <summary>
        /// Story entry that always has exactly three pages, fixed by the constructor.
        /// </summary>
        private sealed class ResidentEpisode {
            public string title;
            public string[] pages;
            public ResidentEpisode(string title, string first, string second, string third) { this.title = title; pages = new[] { first, second, third }; }
        }
        /// <summary>
        /// Door with both sprites kept so the renderer can be swapped between closed and open.
        /// </summary>
        private sealed class HouseDoor { public int id; public Vector2 at; public SpriteRenderer renderer; public Sprite closed; public Sprite open; }
    }

    /// <summary>
    /// Cuts every character, monster and prop sprite once in the constructor; any sheet that fails
    /// to load, or any cell with no opaque pixel, leaves its slot null.
    /// </summary>
    public sealed class GroveArt
    {
        public readonly Sprite Ground;
        public readonly Sprite Campfire;
        /// <summary>
        /// Array sizes are fixed and match the number of cells each sheet is cut into in the
        /// constructor.
        /// </summary>
        public readonly Sprite[] Monsters = new Sprite[4];
        public readonly Sprite[] Villagers = new Sprite[6];
        public readonly Sprite[] DungeonMonsters = new Sprite[9];
        public readonly Sprite[] EvolvedForest = new Sprite[4];
        public readonly Sprite[] EvolvedDungeons = new Sprite[9];
        /// <summary>
        /// Eight cells of the woodland atlas, laid out as four columns by two rows.
        /// </summary>
        public readonly Sprite[] Sprites = new Sprite[8];

        public GroveArt()
        {
            Texture2D atlas = Resources.Load<Texture2D>("Art/woodland-atlas");
            if (atlas)
            {
                // GetPixels32 returns rows from the bottom up, so a pixel at (x, y) is pixels[y *
                // width + x] and y = 0 is the bottom edge.
                Color32[] pixels = atlas.GetPixels32();
                // Integer division drops any remainder: a 1024 by 512 atlas gives 256 by 256
                // cells.
                int cellWidth = atlas.width / 4, cellHeight = atlas.height / 2;
                for (int i = 0; i < 8; i++)
                {
                    // Cells 0–3 come from the upper row and 4–7 from the lower one; for i = 5 the
                    // origin is (256, 0) in a 1024 by 512 atlas.
                    int originX = (i % 4) * cellWidth, originY = (1 - i / 4) * cellHeight;
                    // The bounds start inverted (left = cellWidth, right = 0), so any opaque pixel
                    // pulls them in. If none is found, the test below fails.
                    int left = cellWidth, right = 0, bottom = cellHeight, top = 0;
                    // Cells 6 and 7 skip their leftmost 8% of columns, so with a 256-pixel cell
                    // the scan starts at x = 20.
                    for (int y = 0; y < cellHeight; y++)
                    for (int x = i >= 6 ? Mathf.RoundToInt(cellWidth * .08f) : 0; x < cellWidth; x++)
                        if (pixels[(originY + y) * atlas.width + originX + x].a > 25)
                        { left = Mathf.Min(left, x); right = Mathf.Max(right, x); bottom = Mathf.Min(bottom, y); top = Mathf.Max(top, y); }
                    // Bounds are inclusive, hence the +1; the pivot is bottom-centre at 100 pixels
                    // per unit, so a sprite stands on its position.
                    if (right >= left && top >= bottom)
                        Sprites[i] = Sprite.Create(atlas, new Rect(originX + left, originY + bottom, right - left + 1, top - bottom + 1), new Vector2(.5f, 0), 100);
                }
            }
            // The monster sheet is cut into four uneven quadrants: the horizontal cut sits at
            // 53.9% of the height, the vertical split at 46.1% for the upper pair and 52% for the
            // lower pair.
            Texture2D monsters = Resources.Load<Texture2D>("Art/isekai-monsters");
            if (monsters)
            {
                for (int i = 0; i < 4; i++)
                {
                    int cut = Mathf.RoundToInt(monsters.height * .539f), splitX = Mathf.RoundToInt(monsters.width * (i < 2 ? .461f : .52f));
                    // Even indices take the left part, odd ones the right; i < 2 takes rows from
                    // the cut up to the top, which is the upper half because rows count from the
                    // bottom.
                    int xMin = i % 2 == 0 ? 0 : splitX, xMax = i % 2 == 0 ? splitX : monsters.width, yMin = i < 2 ? cut : 0, yMax = i < 2 ? monsters.height : cut;
                    Color32[] pixels = monsters.GetPixels32();
                    // Same inverted-bounds scan as the atlas, but in whole-texture coordinates, so
                    // the Rect below needs no origin offset.
                    int left = xMax, right = xMin, bottom = yMax, top = yMin;
                    for (int y = yMin; y < yMax; y++)
                    for (int x = xMin; x < xMax; x++)
                        if (pixels[y * monsters.width + x].a > 25) { left = Mathf.Min(left, x); right = Mathf.Max(right, x); bottom = Mathf.Min(bottom, y); top = Mathf.Max(top, y); }
                    if (right >= left && top >= bottom)
                        Monsters[i] = Sprite.Create(monsters, new Rect(left, bottom, right - left + 1, top - bottom + 1), new Vector2(.5f, 0), 100);
                }
            }
            Texture2D dungeons = Resources.Load<Texture2D>("Art/dungeon-monsters");
            if (dungeons)
            {
                Color32[] pixels = dungeons.GetPixels32();
                // Three-by-three grid given as fractions; rowEdges run from top to bottom, so
                // index i / 3 = 0 is the top row.
                float[] columnEdges = { 0, .323f, .65f, 1f };
                float[] rowEdges = { 1, .672f, .363f, 0 };
                for (int i = 0; i < 9; i++)
                {
                    // Cell 8 starts at 67% instead of 65%: on a 1000-pixel-wide sheet it scans x
                    // 670–999, while cell 2 scans 650–999.
                    int xMin = Mathf.RoundToInt((i == 8 ? .67f : columnEdges[i % 3]) * dungeons.width);
                    int xMax = Mathf.RoundToInt(columnEdges[i % 3 + 1] * dungeons.width);
                    int yMin = Mathf.RoundToInt(rowEdges[i / 3 + 1] * dungeons.height), yMax = Mathf.RoundToInt(rowEdges[i / 3] * dungeons.height);
                    int left = xMax, right = xMin, bottom = yMax, top = yMin;
                    for (int y = yMin; y < yMax; y++)
                    for (int x = xMin; x < xMax; x++)
                        if (pixels[y * dungeons.width + x].a > 25) { left = Mathf.Min(left, x); right = Mathf.Max(right, x); bottom = Mathf.Min(bottom, y); top = Mathf.Max(top, y); }
                    if (right >= left && top >= bottom)
                        DungeonMonsters[i] = Sprite.Create(dungeons, new Rect(left, bottom, right - left + 1, top - bottom + 1), new Vector2(.5f, 0), 100);
                }
            }
            // Forest evolutions come from a two-column sheet and dungeon evolutions from a
            // three-column one; see LoadEvolution for the edges.
            LoadEvolution("Art/evolved-forest", EvolvedForest, 2);
            LoadEvolution("Art/evolved-dungeons", EvolvedDungeons, 3);
            Texture2D npcs = Resources.Load<Texture2D>("Art/village-npcs");
            if (npcs)
            {
                Color32[] pixels = npcs.GetPixels32();
                for (int i = 0; i < 6; i++)
                {
                    // Villagers 0–2 come from the upper half and 3–5 from the lower half, and each
                    // row uses its own column edges.
                    float[] xEdges = i < 3 ? new[] { 0f, .352f, .675f, 1f } : new[] { 0f, .35f, .695f, 1f };
                    int xMin = Mathf.RoundToInt(xEdges[i % 3] * npcs.width), xMax = Mathf.RoundToInt(xEdges[i % 3 + 1] * npcs.width);
                    int yMin = i < 3 ? npcs.height / 2 : 0, yMax = i < 3 ? npcs.height : npcs.height / 2;
                    int left = xMax, right = xMin, bottom = yMax, top = yMin;
                    for (int y = yMin; y < yMax; y++)
                    for (int x = xMin; x < xMax; x++)
                        if (pixels[y * npcs.width + x].a > 25) { left = Mathf.Min(left, x); right = Mathf.Max(right, x); bottom = Mathf.Min(bottom, y); top = Mathf.Max(top, y); }
                    if (right >= left && top >= bottom)
                        Villagers[i] = Sprite.Create(npcs, new Rect(left, bottom, right - left + 1, top - bottom + 1), new Vector2(.5f, 0), 100);
                }
            }
            Texture2D fire = Resources.Load<Texture2D>("Art/campfire");
            // The campfire uses the whole texture with a bottom-centre pivot, while the ground
            // tile is centred so it can be laid as a backdrop.
            if (fire) Campfire = Sprite.Create(fire, new Rect(0, 0, fire.width, fire.height), new Vector2(.5f, 0), 100);
            Texture2D floor = Resources.Load<Texture2D>("Art/woodland-ground");
            if (floor) Ground = Sprite.Create(floor, new Rect(0, 0, floor.width, floor.height), Vector2.one * .5f, 100);
        }

        /// <summary>
        /// Cuts target.Length cells in row-major order using the given column count, then crops
        /// each one to its opaque pixels. The computed row edges are replaced in both branches: two
        /// columns use a custom 52%/49% split, and other counts use three fixed row bands.
        /// </summary>
        private static void LoadEvolution(string path, Sprite[] target, int columns)
        {
            Texture2D atlas = Resources.Load<Texture2D>(path);
            if (!atlas) return;
            Color32[] pixels = atlas.GetPixels32();
            for (int i = 0; i < target.Length; i++)
            {
                int row = i / columns, column = i % columns;
                float left = column / (float)columns, right = (column + 1) / (float)columns, top = 1 - row / (float)columns, bottom = 1 - (row + 1) / (float)columns;
                if (columns == 2)
                {
                    float split = row == 0 ? .52f : .49f;
                    // For columns == 2, row 0 spans heights 52%–100% split at 52% of the width;
                    // row 1 spans 0%–52% split at 49%.
                    left = column == 0 ? 0 : split; right = column == 0 ? split : 1; top = row == 0 ? 1 : .52f; bottom = row == 0 ? .52f : 0;
                }
                else
                {
                    float[] rowEdges = { 1, .675f, .35f, 0 };
                    // Example with three columns, i = 4: row 1, column 1, so x runs over 1/3–2/3
                    // of the width and y over 35%–67.5% of the height.
                    top = rowEdges[row]; bottom = rowEdges[row + 1];
                }
                int xMin = Mathf.RoundToInt(left * atlas.width), xMax = Mathf.RoundToInt(right * atlas.width);
                int yMin = Mathf.RoundToInt(bottom * atlas.height), yMax = Mathf.RoundToInt(top * atlas.height);
                // Starts inverted so the bounds are only valid if some pixel with alpha above 25
                // was found.
                int cropLeft = xMax, cropRight = xMin, cropBottom = yMax, cropTop = yMin;
                for (int y = yMin; y < yMax; y++)
                for (int x = xMin; x < xMax; x++)
                    if (pixels[y * atlas.width + x].a > 25) { cropLeft = Mathf.Min(cropLeft, x); cropRight = Mathf.Max(cropRight, x); cropBottom = Mathf.Min(cropBottom, y); cropTop = Mathf.Max(cropTop, y); }
                if (cropRight >= cropLeft && cropTop >= cropBottom)
                    target[i] = Sprite.Create(atlas, new Rect(cropLeft, cropBottom, cropRight - cropLeft + 1, cropTop - cropBottom + 1), new Vector2(.5f, 0), 100);
            }
        }
    }

    /// <summary>
    /// Drives per-frame depth sorting, facing, and a walk or idle bob for a character, based purely
    /// on how its transform moved since the previous frame.
    /// </summary>
    public sealed class GroveCharacterVisual : MonoBehaviour
    {
        /// <summary>
        /// When set, the artwork's current local position and rotation are used as the base each
        /// frame, so another script's pose is layered under the bob instead of being reset.
        /// </summary>
        public bool ExternalPose;
        public int MotionKind, RigKind;
        private Vector3 previous;
        private Vector3 baseArtPosition;
        private Transform artwork;
        private Vector3 artScale;
        private float phase, walkBlend;
        private SpriteRenderer[] sprites;
        private int[] offsets;

        /// <summary>
        /// Kind 2 always bobs vertically by up to 0.08, whatever the blend; other kinds sway
        /// sideways and hop by |sin|. Example: phase π/2, blend 1, kind 1 gives (0.025, 0.06).
        /// </summary>
        public static Vector2 StepOffset(float phase, float blend, int kind)
        {
            if (kind == 2) return new Vector2(0f, Mathf.Sin(phase) * .08f);
            return new Vector2(Mathf.Sin(phase) * .025f * blend, Mathf.Abs(Mathf.Sin(phase)) * (kind == 1 ? .06f : .018f) * blend);
        }
        private void Start()
        {
            // Seeds the movement delta so the first LateUpdate sees no motion.
            previous = transform.position;
            artwork = transform.Find("Artwork");
            if (artwork) { baseArtPosition = artwork.localPosition; artScale = artwork.localScale; }
            // Starting the phase from x puts characters at different x at different points of the
            // cycle.
            phase = transform.position.x;
            if (artwork) artwork.gameObject.AddComponent<GroveLimbRig>().Initialize(artwork.GetComponent<SpriteRenderer>(), RigKind);
            sprites = GetComponentsInChildren<SpriteRenderer>();
            offsets = new int[sprites.Length];
            // Each renderer's authored sorting order is kept as an offset added to the depth-based
            // base order every frame.
            for (int i = 0; i < sprites.Length; i++) offsets[i] = sprites[i].sortingOrder;
        }
        private void LateUpdate()
        {
            Vector3 movement = transform.position - previous;
            // Lower on screen draws in front: y = 2.34 gives 100 − 23 = 77 as the base order.
            int baseOrder = 100 - Mathf.RoundToInt(transform.position.y * 10);
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].sortingOrder = baseOrder + offsets[i];
                // Only the renderer named Artwork is flipped, and only when horizontal motion
                // exceeds 0.001, so a standing character keeps its last facing.
                if (sprites[i].name == "Artwork" && Mathf.Abs(movement.x) > .001f) sprites[i].flipX = movement.x < 0;
            }
            // Guards against a zero frame time, for example while paused.
            float speed = Time.deltaTime > 0 ? movement.magnitude / Time.deltaTime : 0;
            // Walk blend reaches 1 or 0 within 1/8 second of starting or stopping.
            walkBlend = Mathf.MoveTowards(walkBlend, speed > .04f ? 1 : 0, Time.deltaTime * 8);
            // Walking advances the phase at four times the speed, clamped to 6–16 radians per
            // second (speed 3 gives 12); standing still advances it at 2.
            phase += Time.deltaTime * (speed > .04f ? Mathf.Clamp(speed * 4, 6, 16) : 2);
            if (artwork)
            {
                Vector3 baseOffset = ExternalPose ? artwork.localPosition : baseArtPosition;
                Quaternion baseRotation = ExternalPose ? artwork.localRotation : Quaternion.identity;
                // A small idle breathing bob of 0.012 fades out as the walk blend rises.
                artwork.localPosition = baseOffset + (Vector3)StepOffset(phase, walkBlend, MotionKind) + Vector3.up * Mathf.Sin(phase) * .012f * (1 - walkBlend);
                artwork.localRotation = baseRotation * Quaternion.Euler(0, 0, Mathf.Sin(phase) * 1.5f * walkBlend);
                float stretch = 1 + Mathf.Sin(phase) * .012f * (1 - walkBlend);
                // Squash and stretch divide x by the same factor y is multiplied by, so the
                // sprite's area stays about constant.
                artwork.localScale = new Vector3(artScale.x / stretch, artScale.y * stretch, artScale.z);
            }
            // Updated last so the next frame measures its own movement.
            previous = transform.position;
        }
    }

    [CreateAssetMenu(menuName = "Evdedor/Audio Settings")]
    public sealed class GroveAudioSettings : ScriptableObject
    {
        public AudioClip home, boss, ruins, drop_coin, drop_gear, drop_gem, sword, axe, spear, dagger, fire, frost, lightning, whirlwind, blink, town, field, dungeon, swish, hit, hurt, magic, death, stomp, splash;
        /// <summary>
        /// Maps a sound key to the matching clip field; an unknown key or an unassigned field
        /// yields null.
        /// </summary>
        public AudioClip Get(string key) => key switch
        {
            "home" => home, "boss" => boss, "ruins" => ruins, "drop_coin" => drop_coin, "drop_gear" => drop_gear, "drop_gem" => drop_gem,
            "sword" => sword, "axe" => axe, "spear" => spear, "dagger" => dagger, "fire" => fire, "frost" => frost, "lightning" => lightning,
            "whirlwind" => whirlwind, "blink" => blink, "town" => town, "field" => field, "dungeon" => dungeon, "swish" => swish,
            "hit" => hit, "hurt" => hurt, "magic" => magic, "death" => death, "stomp" => stomp, "splash" => splash, _ => null,
        };
    }

    public sealed class GroveAudio : MonoBehaviour
    {
        private GroveAudioSettings settings;
        /// <summary>
        /// Falls back to Resources "Audio/" + key when no settings asset was loaded or it has no
        /// clip for the key.
        /// </summary>
        private AudioClip Clip(string key)
        {
            AudioClip clip = settings ? settings.Get(key) : null;
            return clip ? clip : Resources.Load<AudioClip>("Audio/" + key);
        }
        private AudioSource music, previousMusic, fx;
        /// <summary>
        /// Starts empty so the first Theme call always counts as a change and starts music.
        /// </summary>
        private string current = "";
        private float musicLevel = .18f, effectsLevel = .45f;

        /// <summary>
        /// Must run before Theme, Play or Controls, since it creates all three audio sources; saved
        /// levels fall back to 0.18 and 0.45.
        /// </summary>
        public void Initialize()
        {
            settings = Resources.Load<GroveAudioSettings>("AudioSettings");
            music = gameObject.AddComponent<AudioSource>();
            fx = gameObject.AddComponent<AudioSource>();
            previousMusic = gameObject.AddComponent<AudioSource>();
            previousMusic.loop = true; previousMusic.volume = 0;
            music.loop = true; music.volume = 0; music.spatialBlend = fx.spatialBlend = 0;
            musicLevel = PlayerPrefs.GetFloat("Grove.Music", .18f);
            effectsLevel = PlayerPrefs.GetFloat("Grove.Sfx", .45f);

            // Adds a listener to the main camera only if the scene has none.
            if (UnityEngine.Object.FindAnyObjectByType<AudioListener>() == null)
                Camera.main.gameObject.AddComponent<AudioListener>();
        }

        /// <summary>
        /// Meant to be called repeatedly: each call moves volumes by one step. Priority is home,
        /// then boss, then dungeon (ruins when the area family is 2), then field when wild, else
        /// town.
        /// </summary>
        public void Theme(bool dungeon, bool wild, bool dead, bool home = false, bool boss = false, int area = 0)
        {
            string next = home ? "home" : boss ? "boss" : dungeon ? (GroveDungeons.Family(area) == 2 ? "ruins" : "dungeon") : wild ? "field" : "town";
            if (next != current)
            {
                current = next;
                // Swapping sources lets the outgoing track fade on previousMusic, while the source
                // that was already fading is stopped and reused for the new track at volume 0.
                AudioSource finished = previousMusic; previousMusic = music; music = finished;
                music.Stop(); music.clip = Clip(next); music.volume = 0; if (music.clip) music.Play();
            }
            // Unscaled time keeps fades running at a time scale of 0; at 0.16 per second, a fade
            // in to the default 0.18 takes just over a second.
            float blend = Time.unscaledDeltaTime * .16f;
            // While dead, music settles at 20% of the chosen level.
            music.volume = Mathf.MoveTowards(music.volume, dead ? musicLevel * .2f : musicLevel, blend);
            previousMusic.volume = Mathf.MoveTowards(previousMusic.volume, 0, blend);
            if (previousMusic.volume == 0 && previousMusic.isPlaying) previousMusic.Stop();
        }

        /// <summary>
        /// One-shot at the effects level; a missing clip plays nothing.
        /// </summary>
        public void Play(string name)
        {
            AudioClip clip = Clip(name);
            if (clip) fx.PlayOneShot(clip, effectsLevel);
        }

        /// <summary>
        /// Immediate-mode GUI, so it only works from OnGUI; the music slider tops out at 0.6 and
        /// effects at 1.
        /// </summary>
        public void Controls(GUIStyle text, GUIStyle track, GUIStyle thumb)
        {
            GUI.Label(new Rect(860, 305, 260, 25), "배경 음악", text);
            float nextMusic = GUI.HorizontalSlider(new Rect(860, 340, 250, 25), musicLevel, 0, .6f, track, thumb);
            GUI.Label(new Rect(860, 385, 260, 25), "효과음", text);
            float nextFx = GUI.HorizontalSlider(new Rect(860, 420, 250, 25), effectsLevel, 0, 1, track, thumb);
            // Preferences are written only when a slider moved; the playing music then eases to
            // the new level through Theme rather than jumping.
            if (nextMusic != musicLevel || nextFx != effectsLevel)
            {
                musicLevel = nextMusic; effectsLevel = nextFx;
                PlayerPrefs.SetFloat("Grove.Music", musicLevel); PlayerPrefs.SetFloat("Grove.Sfx", effectsLevel); PlayerPrefs.Save();
            }
        }
    }

    public static class GroveCooking
    {
        /// <summary>
        /// Every check runs before any stock is taken, so a rejected request leaves p unchanged.
        /// Servings are 1 + (n − 1) / 2: 1 or 2 items give 1, 3 or 4 give 2, 5 give 3. Any mushroom
        /// makes the batch soup, even when berries are included.
        /// </summary>
        public static string Cook(EmberGrove.Progress p, int berries, int mushrooms)
        {
            int selected = berries + mushrooms;
            if (berries < 0 || mushrooms < 0 || selected < 1 || selected > 5) return "재료를 1~5개 골라 줘.";
            if (p.food < berries || p.mushrooms < mushrooms) return "재료가 부족해. 다시 골라 줘.";
            p.food -= berries; p.mushrooms -= mushrooms;
            int servings = 1 + (selected - 1) / 2;
            if (mushrooms > 0) { p.soups += servings; return "보글보글! 버섯 수프 " + servings + "개 완성 · 체력 +4"; }
            p.berryMeals += servings;
            return "노릇노릇! 열매 구이 " + servings + "개 완성 · 체력 +2";
        }

        /// <summary>
        /// Actions 0 and 1 cook, 2 and 3 eat a berry meal or soup yourself, and 4 and 5 feed
        /// residents with one of them. Values outside 0–5 return an empty string and change
        /// nothing.
        /// </summary>
        public static string Act(EmberGrove.Progress p, int action, bool kitchen, ref int health)
        {
            if (action < 0 || action > 5) return "";
            // Only eating (2 and 3) works away from the kitchen.
            if ((action < 2 || action > 3) && !kitchen) return "마을 왼쪽 요리 식탁에서 사용할 수 있어.";
            if (action == 0)
            {
                if (p.food < 3) return "열매 3개가 필요해.";
                p.food -= 3; p.berryMeals++; return "열매 구이 1개를 만들었어!";
            }
            if (action == 1)
            {
                if (p.food < 1 || p.mushrooms < 2) return "열매 1개와 버섯 2개가 필요해.";
                p.food--; p.mushrooms -= 2; p.soups++; return "버섯 수프 1개를 만들었어!";
            }
            bool soup = action == 3 || action == 5;
            if ((soup ? p.soups : p.berryMeals) < 1) return "먼저 음식을 만들어 줘.";
            // Refusals happen before a meal is used up, so a full health bar or full hunger never
            // wastes food.
            if (action < 4 && health >= GroveGrowth.MaxHealth(p)) return "체력이 가득 차 있어. 음식은 아껴 두자.";
            if (action >= 4 && p.hunger >= 100f) return "주민들이 이미 배불러. 음식은 아껴 두자.";
            if (soup) p.soups--; else p.berryMeals--;
            if (action < 4)
            {
                // Example: health 9 with a maximum of 10 after a soup becomes 10, not 13.
                health = Mathf.Min(GroveGrowth.MaxHealth(p), health + (soup ? 4 : 2));
                return "맛있게 먹었어! 체력 회복 완료.";
            }
            // Hunger is capped at 100: 70 plus a soup's 45 gives 100.
            p.hunger = Mathf.Min(100f, p.hunger + (soup ? 45 : 25));
            return "주민들이 맛있게 먹었어!";
        }
    }

    /// <summary>
    /// Six special recipes indexed 0–5; the active buff is stored as mealKind = recipe + 1, so 0
    /// means none.
    /// </summary>
    public static class GroveCuisine
    {
        public static readonly string[] Names = { "당근 감자 스튜", "토마토 옥수수 수프", "호박 숯불 구이", "달빛꽃 차", "개척자의 만찬", "달빛 열매 잼" };
        public static readonly string[] Effects = { "체력 +6 · 최대 체력 +4", "마나 +40 · 마나 회복 +3/초", "체력 +4 · 무기 피해 +3", "마나 +60 · 마법 피해 +3", "체력 +10 · 마나 +60 · 최대 체력 +6 / 모든 피해 +2", "마나 +80 · 마나 회복 +5/초" };
        /// <summary>
        /// One row per recipe and one column per ingredient slot: 0 food, 1 herbs, 2 mushrooms, 3–8
        /// produce. Recipe 5 needs 2 food and 2 of produce slot 8.
        /// </summary>
        public static readonly int[,] Ingredients = {
            { 0,0,0,2,2,0,0,0,0 }, { 0,0,0,0,0,2,2,0,0 }, { 0,1,0,0,0,0,0,3,0 },
            { 0,1,0,0,0,0,0,0,2 }, { 0,0,1,1,1,1,1,1,0 }, { 2,0,0,0,0,0,0,0,2 }
        };
        /// <summary>
        /// Wall-clock Unix seconds, so a buff keeps counting down while the game is closed.
        /// </summary>
        public static long Now => System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public static bool Active(EmberGrove.Progress p) => p.mealKind >= 1 && p.mealKind <= 6 && p.mealUntil > Now;
        /// <summary>
        /// Bonus tables by meal kind: health 4 or 6, attack 3 or 2, magic 3 or 2, regen 3 or 5; an
        /// expired or absent meal gives 0.
        /// </summary>
        public static int HealthBonus(EmberGrove.Progress p) => Active(p) ? (p.mealKind == 1 ? 4 : p.mealKind == 5 ? 6 : 0) : 0;
        public static int AttackBonus(EmberGrove.Progress p) => Active(p) ? (p.mealKind == 3 ? 3 : p.mealKind == 5 ? 2 : 0) : 0;
        public static int MagicBonus(EmberGrove.Progress p) => Active(p) ? (p.mealKind == 4 ? 3 : p.mealKind == 5 ? 2 : 0) : 0;
        public static int RegenBonus(EmberGrove.Progress p) => Active(p) ? (p.mealKind == 2 ? 3 : p.mealKind == 6 ? 5 : 0) : 0;

        /// <summary>
        /// Slots 3 and up index produce directly, so produce needs at least nine entries for the
        /// recipe loops.
        /// </summary>
        public static int Count(EmberGrove.Progress p, int i)
        {
            return i == 2 ? p.mushrooms : i == 1 ? p.herbs : i == 0 ? p.food : p.produce[i];
        }
        public static void Add(EmberGrove.Progress p, int i, int n)
        {
            if (i == 0) p.food += n; else if (i == 1) p.herbs += n; else if (i == 2) p.mushrooms += n; else p.produce[i] += n;
        }
        /// <summary>
        /// All nine counts are checked before any is deducted, so cooking is all or nothing. The
        /// recipe's bit is set in recipesMade, and GroveGrowth.Award is called with 8.
        /// </summary>
        public static bool Cook(EmberGrove.Progress p, int recipe)
        {
            if (recipe < 0 || recipe >= Names.Length) return false;
            for (int i = 0; i < 9; i++) if (Count(p, i) < Ingredients[recipe, i]) return false;
            for (int i = 0; i < 9; i++) Add(p, i, -Ingredients[recipe, i]);
            p.specialMeals[recipe]++;
            p.recipesMade |= 1 << recipe;
            GroveGrowth.Award(p, 8);
            return true;
        }
        /// <summary>
        /// Eating overwrites any active meal buff and restarts it at 180 seconds from now.
        /// </summary>
        public static bool Eat(EmberGrove.Progress p, int recipe, ref int hp, ref float mp)
        {
            if (recipe < 0 || recipe >= Names.Length || p.specialMeals[recipe] < 1) return false;
            p.specialMeals[recipe]--;
            p.mealKind = recipe + 1;
            p.mealUntil = Now + 180;
            // Instant restores are indexed by recipe and capped at the current maxima; for
            // example, recipe 4 gives +10 health and +60 mana.
            hp = Mathf.Min(GroveGrowth.MaxHealth(p), hp + new[] { 6, 0, 4, 0, 10, 0 }[recipe]);
            mp = Mathf.Min(GroveGrowth.MaxMana(p), mp + new[] { 0, 40, 0, 60, 60, 80 }[recipe]);
            return true;
        }
    }
}
