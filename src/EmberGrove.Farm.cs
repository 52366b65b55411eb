/*
 * Builds the procedurally textured menu frames, runs a clock-based farm, draws the growth and stat
 * menu, and moves the player into and out of home interiors. Each farm plot in `progress` moves
 * from untilled to tilled, planted, watered (`readyAt` set to a Unix time) and ready. `FarmAction`
 * changes a plot, then calls `RefreshFarm` and `Save`. `RefreshFarm` compares a signature of all
 * plots with `farmSignature` and rebuilds the plot visuals in `farmVisuals` and `scenery` only
 * when it differs. `UpdateFarm` runs each frame, reads input, and re-checks the signature once per
 * second, so crops that ripen by the clock get redrawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        #region Fantasy menu frames
        /// <summary>
        /// Every drawing helper below calls this first, so they work in any order. It copies slider
        /// styles from `GUI.skin`, so its first call should come from GUI drawing code.
        /// </summary>
        void EnsureFantasyUI()
        {
            // The panel texture stands for the whole set, since every texture and style below is
            // created in this one call.
            if (fantasyPanelTexture) return;
            // Small stylized diamond used as a soft white marker.
            fantasyDiamondTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            // A pixel is white when its Manhattan distance from the centre (15.5, 15.5) is at most
            // 15. Pixel (15, 0) scores 0.5 + 15.5 = 16 and stays clear, while (15, 1) scores
            // exactly 15, so the tips are two pixels wide and one pixel in from the edge.
            var diamond = new Color[32 * 32];
            for (var y = 0; y < 32; y++) for (var x = 0; x < 32; x++)
                diamond[y * 32 + x] = Mathf.Abs(x - 15.5f) + Mathf.Abs(y - 15.5f) <= 15 ? Color.white : Color.clear;
            // `Apply(false, true)` builds no mipmaps and releases the CPU copy, so this texture
            // cannot be read or repainted with SetPixels afterwards.
            fantasyDiamondTexture.SetPixels(diamond); fantasyDiamondTexture.Apply(false, true);
            fantasyPanelTexture = FantasyTexture(new Color(0.09f, 0.17f, 0.15f, 0.98f), new Color(0.035f, 0.075f, 0.075f, 0.98f), false);
            fantasyButtonTexture = FantasyTexture(new Color(0.16f, 0.24f, 0.18f), new Color(0.07f, 0.13f, 0.11f), false);
            fantasyHoverTexture = FantasyTexture(new Color(0.24f, 0.33f, 0.24f), new Color(0.12f, 0.2f, 0.15f), true);
            fantasyPressedTexture = FantasyTexture(new Color(0.08f, 0.13f, 0.1f), new Color(0.16f, 0.23f, 0.16f), true);
            // The 8-pixel border makes the style draw nine-sliced, so the corners keep their size
            // while the panel stretches to any rect.
            fantasyFrameStyle = new GUIStyle { border = new RectOffset(8, 8, 8, 8) }; fantasyFrameStyle.normal.background = fantasyPanelTexture;
            fantasySliderStyle = new GUIStyle(GUI.skin.horizontalSlider) { border = new RectOffset(5, 5, 5, 5), fixedHeight = 10 }; fantasySliderStyle.normal.background = fantasyPanelTexture;
            fantasyThumbStyle = new GUIStyle(GUI.skin.horizontalSliderThumb) { border = new RectOffset(5, 5, 5, 5), fixedWidth = 18, fixedHeight = 20 };
            fantasyThumbStyle.normal.background = fantasyButtonTexture; fantasyThumbStyle.hover.background = fantasyThumbStyle.active.background = fantasyHoverTexture;
        }

        /// <summary>
        /// Changes the shared `button` style in place. All eight states get cream text so the
        /// colour does not change on hover, focus, press or toggle.
        /// </summary>
        void ApplyFantasyButtons()
        {
            EnsureFantasyUI(); button.border = new RectOffset(8, 8, 8, 8); button.padding = new RectOffset(7, 7, 3, 3);
            button.normal.background = fantasyButtonTexture; button.hover.background = button.focused.background = fantasyHoverTexture;
            button.active.background = fantasyPressedTexture; button.onNormal.background = fantasyHoverTexture;
            button.onHover.background = button.onFocused.background = fantasyHoverTexture; button.onActive.background = fantasyPressedTexture;
            foreach (var state in new[] { button.normal, button.hover, button.focused, button.active, button.onNormal, button.onHover, button.onFocused, button.onActive }) state.textColor = fantasyCream;
        }

        /// <summary>
        /// Draws the diamond centred on `at` in gold, then restores the caller's `GUI.color` so the
        /// tint does not spread to later drawing.
        /// </summary>
        void FantasyDiamond(Vector2 at, float size)
        {
            EnsureFantasyUI(); var tint = GUI.color; GUI.color = fantasyGold;
            GUI.DrawTexture(new Rect(at.x - size / 2, at.y - size / 2, size, size), fantasyDiamondTexture); GUI.color = tint;
        }

        void FantasyFrame(Rect r)
        {
            // Nothing draws outside Repaint, so layout and input events skip the work.
            if (Event.current.type != EventType.Repaint) return;
            EnsureFantasyUI(); var tint = GUI.color; GUI.color = Color.white; fantasyFrameStyle.Draw(r, GUIContent.none, false, false, false, false);
            // Only frames at least 250 by 120 get ornaments. The 295 by 190 audio frame and the
            // 860 by 460 growth frame both qualify.
            if (r.width >= 250 && r.height >= 120)
            {
                var corner = 8f;
                // Four small diamonds sit 8 pixels inside each corner.
                foreach (var x in new[] { r.x + corner, r.xMax - corner })
                    foreach (var y in new[] { r.y + corner, r.yMax - corner }) FantasyDiamond(new Vector2(x, y), 4);
                // Two 27-pixel gold rules run from centre−37 to centre−10 and from centre+10 to
                // centre+37, with a diamond in the gap. Multiplying a Color by .75 scales alpha as
                // well, so the rules are also more transparent.
                var center = r.center.x; Panel(new Rect(center - 37, r.y + 5, 27, 1), fantasyGold * .75f);
                Panel(new Rect(center + 10, r.y + 5, 27, 1), fantasyGold * .75f); FantasyDiamond(new Vector2(center, r.y + 5), 4);
            }
            GUI.color = tint;
        }

        void DrawAudioSettings()
        {
            EnsureFantasyUI(); FantasyFrame(new Rect(840, 275, 295, 190));
            sound.Controls(small, fantasySliderStyle, fantasyThumbStyle);
        }

        void DisposeFantasyUI()
        {
            // Only the textures are destroyed. Once destruction takes effect, the destroyed panel
            // texture tests false, so a later `EnsureFantasyUI` would rebuild the whole set.
            foreach (var texture in new[] { fantasyPanelTexture, fantasyButtonTexture, fantasyHoverTexture, fantasyPressedTexture, fantasyDiamondTexture }) if (texture != null) Destroy(texture);
        }
        #endregion

        /// <summary>
        /// Each garden level adds 16 plots. Garden 0 gives no plots, so every loop over
        /// `FarmCapacity` does nothing.
        /// </summary>
        int FarmCapacity => progress.garden * 16;

        /// <summary>
        /// Indices 0–11 fill a 4×3 block in columns 0–3, and indices 12–23 fill a second 4×3 block
        /// in columns 4–7. Later indices run eight to a row from row 3 down. For example, index 13
        /// maps to (5, 0) and index 30 maps to (6, 3).
        /// </summary>
        Vector2 FarmCell(int index)
        {
            if (index < 12) return new Vector2(index % 4, index / 4);
            index -= 12;
            if (index < 12) return new Vector2(4 + index % 4, index / 4);
            index -= 12;
            return new Vector2(index % 8, 3 + index / 8);
        }

        /// <summary>
        /// Cells are 1.35 world units apart, with y growing downward from (12, −12). Index 5, cell
        /// (1, 1), lands at (13.35, −13.35).
        /// </summary>
        Vector2 PlotPoint(int index) => new Vector2(12, -12) + Vector2.Scale(FarmCell(index), new Vector2(1.35f, -1.35f));

        /// <summary>
        /// Returns the closest plot within 0.95 units, or −1. Untilled plots count only in farm
        /// mode, so they can be tilled there. The strict comparison keeps the lower index on a tie.
        /// </summary>
        int NearbyPlot()
        {
            if (dungeon || insideHome || progress.garden == 0) return -1;
            var best = -1; var nearest = .95f;
            for (var i = 0; i < FarmCapacity; i++) if (farmMode || progress.farmPlots[i].tilled)
            {
                var distance = Vector2.Distance(position, PlotPoint(i));
                if (distance < nearest) { nearest = distance; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Wall-clock Unix seconds, stored in the saved `readyAt`, so growth continues by the clock
        /// between sessions.
        /// </summary>
        static long FarmNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// `crop` holds the crop kind plus one, so 0 means empty. A `readyAt` of 0 means planted
        /// but not yet watered. While growing, the hint shows the remaining seconds.
        /// </summary>
        string FarmHint(int index)
        {
            var plot = progress.farmPlots[index];
            if (!plot.tilled) return "빈 땅 · 밭 갈기";
            if (plot.crop == 0) return CropNames[seedKind] + " 심기 · 씨앗 " + progress.seeds[seedKind];
            if (plot.readyAt == 0) return CropNames[plot.crop - 1] + " · 물주기";
            return plot.readyAt > FarmNow ? CropNames[plot.crop - 1] + " · 성장 중 " + (plot.readyAt - FarmNow) + "초" : CropNames[plot.crop - 1] + " · 수확";
        }

        /// <summary>
        /// Tool 0 (and any action outside farm mode) performs whatever step the plot needs next.
        /// Tools 1–3 act only on their own step, and tool 4 returns a tilled plot to untilled.
        /// </summary>
        void FarmAction(int index, long now)
        {
            if (index < 0 || index >= FarmCapacity) return;
            var plot = progress.farmPlots[index];
            if (!plot.tilled)
            {
                // In farm mode only tools 0 and 1 may till. Setting `farmSignature` to −1 forces
                // the following `RefreshFarm` to rebuild.
                if (farmMode && farmTool >= 2) return;
                plot.tilled = true; farmSignature = -1; RefreshFarm(); Save(); return;
            }
            if (farmMode && farmTool == 1 && plot.crop != 0) return;
            if (farmMode && farmTool == 2) { if (plot.crop == 0 || plot.readyAt != 0) return; }
            if (farmMode && farmTool == 3) { if (plot.crop == 0 || plot.readyAt == 0 || plot.readyAt > now) return; }
            if (farmMode && farmTool == 4)
            {
                if (plot.crop != 0) { Tell("작물이 있는 밭은 먼저 수확하세요."); return; }
                plot.tilled = false; farmSignature = -1; RefreshFarm(); Save(); return;
            }
            if (plot.crop == 0)
            {
                if (progress.seeds[seedKind] <= 0) { Tell("씨앗이 없습니다. 밭 메뉴에서 씨앗을 구입하세요."); return; }
                progress.seeds[seedKind]--; plot.crop = seedKind + 1; plot.readyAt = 0; Tell(CropNames[seedKind] + " 씨앗을 심었습니다. 물을 주세요.");
            }
            else if (plot.readyAt == 0) { plot.readyAt = now + CropSeconds[plot.crop - 1]; Tell("물을 주었습니다. 다른 일을 하는 동안 자랍니다."); }
            else if (now >= plot.readyAt)
            {
                var harvested = plot.crop - 1;
                // Kind 0 adds 4 food, kind 1 adds 3 herbs, kind 2 adds 3 mushrooms, and later
                // kinds add 3 to `produce` at their own kind index.
                if (harvested == 0) progress.food += 4; else if (harvested == 1) progress.herbs += 3; else if (harvested == 2) progress.mushrooms += 3; else progress.produce[harvested] += 3;
                progress.totalHarvest++; progress.seeds[harvested]++; GroveGrowth.Award(progress, 5);
                // Kinds 5 and 6 stay planted with `readyAt` reset to 0, so they regrow after
                // another watering. Every other kind empties the plot.
                plot.crop = harvested == 5 || harvested == 6 ? harvested + 1 : 0; plot.readyAt = 0; Tell(CropNames[harvested] + " 수확 · 씨앗 1 · 경험치 5");
            }
            else { Tell("아직 자라고 있습니다."); return; }
            // Only planting, watering and harvesting reach this point. The early returns above
            // leave progress unsaved and the visuals unchanged.
            RefreshFarm(); Save();
        }

        void BuySeeds()
        {
            // Seeds need no redraw, so only a save follows the purchase.
            if (progress.gold < 3) { Tell("씨앗 3개에 동전 3개가 필요합니다."); return; }
            progress.gold -= 3; progress.seeds[seedKind] += 3; Save(); Tell(CropNames[seedKind] + " 씨앗 3개 구입");
        }

        void RefreshFarm()
        {
            // Folds each plot into an int as signature·31 + tilled + crop·3 + growth state (0
            // unwatered, 1 growing, 2 ready), wrapping on overflow. With garden 1, plot 0 tilled
            // and kind-1 crop 2 growing gives 1·31 + 1 + 6 + 1 = 39. Because the growth state
            // depends on the clock, ripening alone changes the value.
            var signature = progress.garden;
            for (var i = 0; i < FarmCapacity; i++)
            {
                var p = progress.farmPlots[i];
                signature = signature * 31 + (p.tilled ? 1 : 0) + p.crop * 3 + (p.readyAt == 0 ? 0 : FarmNow < p.readyAt ? 1 : 2);
            }
            if (signature == farmSignature) return;
            farmSignature = signature;
            // Each old visual is taken out of `scenery` and hidden at once, because Destroy only
            // completes later in the frame.
            foreach (var visual in farmVisuals) if (visual != null) { scenery.Remove(visual); visual.SetActive(false); Destroy(visual); }
            farmVisuals.Clear();
            // The old visuals are cleared even in the dungeon or home, so no farm objects remain
            // there.
            if (dungeon || insideHome) return;
            for (var i = 0; i < FarmCapacity; i++)
            {
                var plot = progress.farmPlots[i]; var point = PlotPoint(i);
                if (!plot.tilled)
                {
                    // An intentionally low-contrast disc hint shows ownership without cluttering the farm.
                    var available = Shape("Available farm cell", disc, point, new Vector2(.3f, .15f), new Color(.8f, .68f, .4f, .35f), -1890);
                    farmVisuals.Add(available); scenery.Add(available);
                    continue;
                }
                // A bed turns darker once watered. Its order, −1900, keeps it under the furrows at
                // −1899.
                var bed = Shape("Tilled garden", disc, point, new Vector2(1.15f, .85f), plot.readyAt > 0 ? new Color(.19f, .12f, .07f) : new Color(.37f, .23f, .12f), -1900);
                farmVisuals.Add(bed); scenery.Add(bed);
                for (var row = 0; row < 3; row++)
                {
                    // The three furrows sit at −0.19, 0 and +0.19 around the plot centre.
                    var furrow = Shape("Soil furrow", square, point + Vector2.up * (row - 1) * .19f, new Vector2(.85f, .035f), new Color(.12f, .08f, .045f, .65f), -1899);
                    farmVisuals.Add(furrow); scenery.Add(furrow);
                }
                if (plot.crop == 0) continue;
                // The stage is 0 while unwatered, 1 while growing and 2 when ready. The variety
                // wraps the kind into three columns; crop 5 gives (5 − 1) % 3 = 1.
                var ready = plot.readyAt > 0 && !(FarmNow < plot.readyAt); var stage = ready ? 2 : plot.readyAt > 0 ? 1 : 0;
                // `frame` indexes the nine cached sprites: variety 1 at stage 2 is slot 5.
                var variety = (plot.crop - 1) % 3; var frame = variety * 3 + stage;
                if (cropSprites[frame] == null)
                {
                    // The standalone 3x3 crop atlas is preferred; a HUD icon is the fallback.
                    var atlas = Resources.Load<Texture2D>("Art/farm-crops");
                    if (atlas != null)
                    {
                        var width = atlas.width / 3; var height = atlas.height / 3;
                        // Columns hold the stages. Rows hold the varieties from the top, because
                        // sprite rects count y from the bottom, so variety 0 reads the row at y =
                        // 2·height.
                        cropSprites[frame] = Sprite.Create(atlas, new Rect(stage * width, (2 - variety) * height, width, height), Vector2.one * .5f, 100);
                    }
                    else
                    {
                        // Without the atlas, every frame caches the same HUD icon.
                        var icon = hudIcons.Textures[20];
                        cropSprites[frame] = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), Vector2.one * .5f, 100);
                    }
                }
                // The crop is scaled by 1 over its sprite height so it stands 0.65, 0.85 or 1.1
                // world units tall whatever the sprite's pixel size.
                var scale = ready ? 1.1f : plot.readyAt > 0 ? .85f : .65f;
                // Kinds 3 and up switch to the expanded atlas once watered. Freshly planted, they
                // still show the shared seedling frame.
                var cropSprite = plot.crop > 3 && stage > 0 ? ExpandedCrop(plot.crop - 4) : cropSprites[frame];
                // The order is 100 − round(y·10), so lower plots draw in front. For example, y =
                // −12 gives 220 and y = −13.35 gives 234.
                var crop = Shape("Growing " + CropNames[plot.crop - 1], cropSprite, point + Vector2.up * .18f, Vector2.one * (scale / cropSprite.bounds.size.y), Color.white, 100 - Mathf.RoundToInt(point.y * 10));
                farmVisuals.Add(crop); scenery.Add(crop);
            }
        }

        /// <summary>
        /// Cuts a 3×2 atlas, with indices 0–2 in the top row and 3–5 in the bottom row. Without the
        /// atlas it returns the ready-stage sprite of the matching variety, for example index 1
        /// gives frame 5, or `square`. That fallback is not cached, so the load is tried again on
        /// each call.
        /// </summary>
        Sprite ExpandedCrop(int index)
        {
            if (expandedCrops[index] != null) return expandedCrops[index];
            var atlas = Resources.Load<Texture2D>("Art/farm-crops-expanded");
            if (atlas == null) return cropSprites[index % 3 * 3 + 2] ?? square;
            var width = atlas.width / 3; var height = atlas.height / 2;
            expandedCrops[index] = Sprite.Create(atlas, new Rect((index % 3) * width, (1 - index / 3) * height, width, height), Vector2.one * .5f, 100);
            return expandedCrops[index];
        }

        void DrawCropIcon(Rect r, int kind)
        {
            // Kinds 0–2 use HUD icons. Later kinds draw their expanded sprite, with the pixel rect
            // divided by the texture size to give 0–1 texture coordinates.
            if (kind < 3) { GUI.DrawTexture(r, hudIcons.Textures[kind == 0 ? 2 : kind == 1 ? 20 : 10], ScaleMode.ScaleToFit); return; }
            var sprite = ExpandedCrop(kind - 3); var source = sprite.rect;
            GUI.DrawTextureWithTexCoords(r, sprite.texture, new Rect(source.x / sprite.texture.width, source.y / sprite.texture.height, source.width / sprite.texture.width, source.height / sprite.texture.height));
        }

        void UpdateFarm()
        {
            if (insideHome || dungeon) return;
            // Walking off farm ground cancels farm mode before input is read.
            if (!FarmGround(position)) farmMode = false;
            var keyboard = Keyboard.current; var pad = Gamepad.current;
            if (keyboard?.gKey.wasPressedThisFrame == true || pad?.leftStickButton.wasPressedThisFrame == true) farmMode = !farmMode;
            farmRefresh -= Time.deltaTime;
            // The signature check runs at most once per second, which is enough to catch crops
            // that ripen.
            if (farmRefresh <= 0) { farmRefresh = 1; RefreshFarm(); }
            var near = NearbyPlot();
            // The seed cycles only while standing by a plot.
            if (near >= 0 && controls.NextSpell) seedKind = (seedKind + 1) % CropNames.Length;
            if (!farmMode) return;
            var action = keyboard?.eKey.isPressed == true || pad?.buttonSouth.isPressed == true;
            // Farm mode consumes normal combat intent.
            controls.Attack = controls.Cast = controls.Interact = false; if (!action) { lastFarmCell = -1; return; }
            // Holding the action key works each plot once as the player reaches it. Without
            // `lastFarmCell`, one plot would step through till, plant, water and harvest on
            // consecutive frames.
            if (near >= 0 && near != lastFarmCell) { lastFarmCell = near; FarmAction(near, FarmNow); }
        }

        void DrawFarmHud()
        {
            // Farm mode is forced off 12 or more units from (16, −15), even when the HUD itself is
            // hidden.
            if (dungeon || insideHome || progress.garden == 0 || !QuickVisible) return;
            if (Vector2.Distance(position, new Vector2(16, -15)) >= 12) { farmMode = false; return; }
            if (GUI.Button(new Rect(330, 83, 120, 28), farmMode ? "농사 끝내기" : "농사 모드", button)) farmMode = !farmMode;
            var near = NearbyPlot();
            if (near >= 0) WorldLabel(PlotPoint(near) + Vector2.up * 1.2f, FarmHint(near));
            if (!farmMode) return;
            WorldPlaque(new Rect(300, 592, 680, 150));
            string[] labels = { "자동", "심기", "물주기", "수확", "밭 회수" };
            // The button index is the `farmTool` number that `FarmAction` checks, from 0
            // (automatic) to 4 (reclaim the plot).
            for (var i = 0; i < labels.Length; i++) if (GUI.Button(new Rect(312 + i * 132, 602, 126, 30), (farmTool == i ? "✓ " : "") + labels[i], button)) farmTool = i;
            for (var i = 0; i < CropNames.Length; i++) if (GUI.Button(new Rect(312 + i * 73, 641, 69, 34), (seedKind == i ? "• " : "") + CropNames[i], new GUIStyle(button) { fontSize = 13 })) seedKind = i;
            // Kinds 5 and 6 get the extra regrowth note, matching their replanting in
            // `FarmAction`.
            Text(315, 681, 440, CropNames[seedKind] + " 씨앗 " + progress.seeds[seedKind] + " · 성장 " + CropSeconds[seedKind] + "초" + (seedKind == 5 || seedKind == 6 ? " · 다시 수확 가능" : ""), small);
            if (GUI.Button(new Rect(774, 680, 190, 28), "씨앗 3개 · 동전 3", button)) BuySeeds();
            Text(315, 714, 650, "G / L3 농사 모드 · E / A 연속 작업 · R / LB 씨앗 변경", new GUIStyle(small) { fontSize = 13 });
        }

        void UpdateGrowth()
        {
            // Pause, Cancel or the growth key closes the menu before anything else is read.
            if (controls.Pause || controls.Cancel || controls.Growth)
            {
                growthMenu = false;
                return;
            }
            if (controls.NextSpell)
            {
                skillsTab = !skillsTab;
                growthChoice = 0;
            }
            var moveY = controls.Move.y;
            if (Mathf.Abs(moveY) < .3f) menuAxisHeld = false;
            // The stick must pass 0.6 to move and drop below 0.3 before the next move. Up adds
            // count−1, so it steps back one place: on the four-row stat tab, choice 0 wraps to 3.
            if (Mathf.Abs(moveY) > .6f && !menuAxisHeld)
            {
                growthChoice = (growthChoice + (moveY > 0 ? skillsTab ? 4 : 3 : 1)) % (skillsTab ? 5 : 4);
                menuAxisHeld = true;
            }
            if (controls.Confirm || controls.Interact)
            {
                // Only unlocked skills can be chosen. On the stat tab, confirming spends a point
                // on the highlighted stat.
                if (skillsTab && SkillUnlocked(progress.level, growthChoice)) spellType = growthChoice;
                else if (!skillsTab) SpendStat(growthChoice);
            }
        }

        void SpendStat(int stat)
        {
            // `GroveGrowth.Spend` decides whether a point is available. The indices follow the
            // stat names in `DrawGrowth`.
            if (GroveGrowth.Spend(progress, stat))
            {
                // New Vitality is immediately usable without a reload and is saved with the point.
                if (stat == 1) health++;
                // Intellect likewise adds 10 to current mana at once.
                if (stat == 2) mana += 10;
                Save();
            }
        }

        void DrawGrowth()
        {
            if (startScreen || storyOpen) return;
            if (!growthMenu)
            {
                if (dungeonMenu || forgeMenu || paused || foodMenu || marketOpen || bookOpen || conversationOpen) return;
                // Opening the menu marks the axis as held, so a stick already tilted does not move
                // the choice straight away.
                if (GUI.Button(new Rect(20, 83, 158, 28), "성장 · Lv." + progress.level + "  +" + progress.statPoints, button)) { growthMenu = true; menuAxisHeld = true; }
            }
            if (!growthMenu)
            {
                // Experience bar below the growth button.
                var extent = new Rect(20, 114, 158, 17);
                Panel(extent, new Color(.06f, .08f, .11f, .95f));
                // The fill is experience over the amount required, clamped to 0–1, and shown full
                // at the maximum level.
                var amount = progress.level >= GroveGrowth.MaxLevel ? 1 : Mathf.Clamp01((float)progress.experience / GroveGrowth.Required(progress));
                Panel(new Rect(extent.x + 2, extent.y + 2, (extent.width - 4) * amount, extent.height - 4), new Color(.37f, .65f, .76f));
                GUI.Label(extent, progress.level >= GroveGrowth.MaxLevel ? "MAX" : "EXP " + progress.experience + " / " + GroveGrowth.Required(progress), new GUIStyle(small) { fontSize = 11, alignment = TextAnchor.MiddleCenter });
                return;
            }
            FantasyFrame(new Rect(210, 190, 860, 460));
            Text(240, 210, 780, "캐릭터 성장 · 레벨 " + progress.level, title);
            Text(240, 258, 780, (progress.level >= GroveGrowth.MaxLevel ? "최고 레벨 " + GroveGrowth.MaxLevel : "경험치 " + progress.experience + " / " + GroveGrowth.Required(progress)) + "     남은 포인트 " + progress.statPoints, label);
            if (GUI.Button(new Rect(760, 210, 250, 38), skillsTab ? "스탯 배분 보기" : "스킬 목록 보기", button)) { skillsTab = !skillsTab; growthChoice = 0; }
            if (skillsTab)
            {
                for (var i = 0; i < SkillLevels.Length; i++)
                {
                    Text(240, 310 + i * 48, 530, "Lv." + SkillLevels[i] + " " + SpellNames[i] + " · 마나 " + SpellCosts[i], label);
                    Text(240, 334 + i * 48, 650, SkillDescriptions[i], small);
                    // Locked skills get a disabled button. `GUI.enabled` is reset after each row
                    // so later controls stay active.
                    GUI.enabled = SkillUnlocked(progress.level, i);
                    if (GUI.Button(new Rect(880, 307 + i * 48, 130, 39), spellType == i ? "선택됨" : GUI.enabled ? "선택" : "잠김", button)) spellType = i;
                    GUI.enabled = true;
                }
                if (GUI.Button(new Rect(800, 588, 210, 40), "닫기", button)) growthMenu = false;
                Text(240, 599, 540, "R / LB 탭 변경 · " + controls.MenuHelp, small);
                return;
            }
            string[] names = { "힘 · 무기 피해", "체력 · 최대 체력", "지능 · 마나와 마법 피해", "민첩 · 이동과 회피" };
            int[] values = { progress.strength, progress.vitality, progress.intellect, progress.agility };
            for (var i = 0; i < 4; i++)
            {
                Text(250, 315 + i * 58, 620, (growthChoice == i ? "▶ " : "") + names[i] + "  " + values[i], label);
                GUI.enabled = progress.statPoints > 0;
                if (GUI.Button(new Rect(900, 305 + i * 58, 110, 44), "+ 1", button)) SpendStat(i);
                GUI.enabled = true;
            }
            if (GUI.Button(new Rect(800, 573, 210, 48), "닫기", button)) growthMenu = false;
            Text(240, 590, 540, "레벨업마다 " + GroveGameRules.Current.pointsPerLevel + "포인트 · " + controls.MenuHelp, small);
        }

        #region Home interiors and decoration
        /// <summary>
        /// Another player's house always measures 6 by 4.5. The player's own home grows by 1 in
        /// width and 0.5 in height per `personalHome` level; level 2 gives (8, 5).
        /// </summary>
        Vector2 HomeExtent => visitingHouse >= 0 ? new Vector2(6, 4.5f) : new Vector2(6 + progress.personalHome, 4 + progress.personalHome * 0.5f);
        /// <summary>
        /// The exit sits half a unit inside the bottom edge; for extent (8, 5) that is (0, −4.5).
        /// </summary>
        Vector2 HomeExit => new Vector2(0, -HomeExtent.y + 0.5f);

        Vector2 FurnitureSize(int kind, int rotation)
        {
            var size = kind switch { 5 => new Vector2(2.4f, 1.5f), 3 => new Vector2(1.7f, 1), 2 => new Vector2(1.8f, 1.2f), 1 => new Vector2(1.3f, 2.1f), _ => new Vector2(0.8f, 0.8f) };
            // For odd rotation values the width and depth are swapped.
            return rotation % 2 == 0 ? size : new Vector2(size.y, size.x);
        }

        void EnterHome(int target = 0)
        {
            // Without a home, the building menu opens instead. A room index must be below
            // `personalHome`.
            if (progress.personalHome < 1) { OpenBuilding(); return; }
            if (target >= progress.personalHome) { Tell("집을 확장하면 이 방이 열립니다."); return; }
            visitingHouse = -1; insideHome = true; homeRoom = target; invincible = 0; player.transform.localScale = Vector3.one;
            dungeon = false; buildingMenu = interior = decorating = false; ClearGhost();
            swingRemaining = 0; if (weaponTrail != null) weaponTrail.enabled = false;
            // The world is cleared before the room is built, so no village objects remain inside.
            ClearWorld(); BuildHomeRoom();
            position = HomeExit + Vector2.up * 1.1f; player.transform.position = position; Camera.main.transform.position = new Vector3(0, 0, -10);
            Tell(HomeRoomNames[homeRoom] + "에 들어왔습니다. 꾸미기를 눌러 가구를 놓아 보세요.");
        }

        void LeaveHome()
        {
            // The door point is read before `visitingHouse` is reset, because it depends on which
            // house was entered.
            var fromHouse = visitingHouse >= 0 ? HousePoint(visitingHouse) : HomePoint;
            visitingHouse = -1;
            insideHome = decorating = false; ClearGhost(); Village(); position = fromHouse + Vector2.down * 1.8f; player.transform.position = position;
            Tell("마을로 나왔습니다.");
        }

        void BuildHomeRoom()
        {
            var texture = Resources.Load<Texture2D>("Art/house-interior");
            if (texture != null) { if (homeBackground == null) homeBackground = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * .5f, 100);
                // The background is stretched to twice the extent plus 2, leaving a one-unit
                // margin on every side. Room 1 gets a cool tint.
                var size = HomeExtent; Decor(homeBackground, Vector2.zero, new Vector2((size.x * 2 + 2) / homeBackground.bounds.size.x, (size.y * 2 + 2) / homeBackground.bounds.size.y), homeRoom == 1 ? new Color(.91f, .94f, 1) : Color.white, -2000); }
            else Decor(square, Vector2.zero, HomeExtent * 2, new Color(.35f, .22f, .13f), -2000);
            // Converts the old furniture array into placed pieces once, only for the player's own
            // home. Index i goes on a three-column grid; i = 4 lands at (0, −1). Setting
            // `homeSchema` to 1 and saving stops it from running again.
            if (visitingHouse < 0 && progress.homeSchema == 0)
            {
                for (var i = 0; i < progress.furniture.Length; i++) if (progress.furniture[i] > 0)
                        progress.homeFurniture.Add(new HomeFurniture { kind = progress.furniture[i], x = -3 + i % 3 * 3, y = 2 - i / 3 * 3 });
                progress.homeSchema = 1; Save();
            }
            // In the player's own first room, two matching fixtures made of squares are drawn at x
            // = −4 and x = 4, just below the top wall.
            if (visitingHouse < 0 && homeRoom == 0) foreach (var x in new[] { -4f, 4f })
            {
                var top = new Vector2(x, HomeExtent.y - .8f); Decor(square, top, new Vector2(1.4f, 1.7f), new Color(.17f, .1f, .06f), -1895);
                for (var i = 0; i < 5; i++) Decor(square, top + new Vector2(-.48f + i * .24f, 0), new Vector2(.21f, 1.5f), new Color(.28f + i % 2 * .04f, .16f, .08f), -1894);
                foreach (var y in new[] { -.48f, .48f }) Decor(square, top + Vector2.up * y, new Vector2(1.25f, .1f), new Color(.1f, .1f, .08f), -1893);
                Decor(square, top + new Vector2(.45f, -.2f), new Vector2(.1f, .13f), new Color(.8f, .62f, .25f), -1894);
            }
            RefreshHomeFurniture();
        }
        #endregion
    }
}
