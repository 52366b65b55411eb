/*
 * Handles dungeon floor travel, enemy naming, scaling and evolution art, rare loot and room
 * rewards, the forge menu, estate construction plots with their guide, exploration discoveries,
 * obstacle sliding and a drawn UI frame texture. Per-floor state (a kill bitmask of empty spawn
 * slots, the discovery bitmask and the rewarded flag) is saved into arrays indexed by room before
 * a floor change and put back after the new room is built. Discoveries are tracked as bits:
 * roomDiscoveries inside a dungeon, progress.villageDiscoveries outside, and Found,
 * ExploreInteract and DrawDiscoveryHints all read the same masks. DungeonAction is reached both
 * from menu input and from entrance discoveries of kind 6.
 */
using System;
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        private void TravelFloor(int target)
        {
            // Every remaining drop is picked up before the floor changes, so loot left on the
            // floor goes to the player rather than staying behind.
            foreach (var item in drops) Collect(item);
            int current = room;
            // The kill mask is rebuilt from scratch on each departure rather than added to.
            floorKills[current] = 0;
            // A floor has 10 + 2 × floor spawn slots; floor 2, for example, checks slots 0 to 13.
            int slots = 10 + current * 2;
            for (int slot = 0; slot < slots; slot++)
                if (!enemies.Exists(e => e.spawnSlot == slot)) floorKills[current] |= 1 << slot;
            // The discovery mask and reward flag are stored per floor, so a floor that was already
            // looted or rewarded stays that way when revisited.
            floorFinds[current] = roomDiscoveries;
            floorRewards[current] = roomRewarded;
            room = target;
            // The room is rebuilt first, and only then are enemies in slots marked in the stored
            // kill mask removed again.
            EnterRoom();
            // The loop walks backwards so that RemoveAt does not shift entries that have not yet
            // been checked.
            for (int index = enemies.Count - 1; index >= 0; index--)
            {
                Enemy e = enemies[index];
                if ((floorKills[room] & (1 << e.spawnSlot)) != 0)
                {
                    // The body is deactivated at once because Destroy takes effect only at the end
                    // of the frame.
                    e.body.SetActive(false); UnityEngine.Object.Destroy(e.body); UnityEngine.Object.Destroy(e.warning); enemies.RemoveAt(index);
                }
            }
            // These values are restored after room setup because SetupDungeonExploration sets
            // roomDiscoveries to 0.
            roomDiscoveries = floorFinds[room];
            roomRewarded = floorRewards[room];
            // Discovery visuals are redrawn to match the restored mask.
            foreach (Discovery d in discoveries) UpdateDiscoveryAppearance(d);
            // Going back a floor places the player at (35, 0), at the opposite end from the
            // backtrack point at (-38, 0). Going forward keeps the current position.
            if (target < current) position = new Vector2(35, 0);
            player.transform.position = position;
            Camera.main.transform.position = new Vector3(position.x, position.y, -10);
            Tell(DungeonCleared ? "완주한 던전 · 적이 남아 있어도 층을 자유롭게 이동합니다." : "다음 층으로 이동했습니다.");
        }
        private bool BacktrackDungeon()
        {
            // Returns false so that other interactions can run, unless the player is in a cleared
            // dungeon and within 1.8 units of the backtrack point.
            if (!dungeon || !DungeonCleared || Vector2.Distance(position, new Vector2(-38, 0)) > 1.8f) return false;
            // Floors above 1 step down one floor; floor 1 leads back to the village.
            if (room > 1) TravelFloor(room - 1);
            else
            {
                foreach (var item in drops) Collect(item);
                Village(); Tell("마을로 돌아왔습니다.");
            }
            return true;
        }
        private void DrawDungeonTravel()
        {
            if (!dungeon || !QuickVisible || !DungeonCleared) return;
            Text(800, 10, 340, "완주 · 자유 탐험", small);
            // The hint label appears within 5 units, before the player is inside the 1.8-unit
            // trigger range of BacktrackDungeon.
            if (Vector2.Distance(position, new Vector2(-38, 0)) < 5) WorldLabel(new Vector2(-38, 1.7f), room > 1 ? "이전 층으로 ←" : "마을로 돌아가기");
        }
        /// <summary>
        /// A boss takes its area's lord name. Area 0 and map-spawned enemies use the four-entry
        /// forest tables, so their species must be 0 to 3. Other enemies use the nine-entry evolved
        /// table or GroveDungeons.Monsters.
        /// </summary>
        private string MonsterName(Enemy e)
        { if (e.boss) return GroveDungeons.Lords[dungeonArea]; if (dungeonArea == 0 || e.mapSpawned) return e.evolved ? new[]{"푸른 마력 슬라임","고블린 전사","그림자 늑대","고대 골렘"}[e.species] : new[]{"슬라임","고블린","늑대 새끼","꼬마 골렘"}[e.species]; return e.evolved ? new[]{"수정 슬라임","강철발톱 두더지","수정 골렘","탐욕의 미믹","황금 가고일","유적 수호자","임프 전사","흡혈 박쥐","흑룡"}[e.species] : GroveDungeons.Monsters[e.species]; }
        /// <summary>
        /// Scale checks are ordered by priority: boss, then evolved, then heavy, then the base
        /// size.
        /// </summary>
        private float EnemyScale(Enemy e) => e.boss ? 1f : (e.evolved ? .72f : (e.heavy ? .78f : .62f));
        private void ApplyEvolution(Enemy e)
        {
            // Dungeon areas and the forest each have their own evolved sprite set, indexed by
            // species.
            Sprite next = dungeonArea > 0 ? art.EvolvedDungeons[e.species] : art.EvolvedForest[e.species];
            // Nothing changes if there is no sprite or no child named "Artwork".
            if (next == null) return; Transform visual = e.body.transform.Find("Artwork"); if (visual == null) return;
            // The sprite is scaled to 1.65 units tall; a 3.3-unit sprite gets scale 0.5. The floor
            // of .01 avoids dividing by zero.
            visual.GetComponent<SpriteRenderer>().sprite = next; visual.localScale = Vector3.one * (1.65f / Mathf.Max(.01f, next.bounds.size.y));
        }
        private void DropRareReward(Vector2 at, float roll)
        {
            // RareReward turns the roll into 0 (nothing) or a reward kind from 1 to 3. The drop is
            // offset by (.8, .6) so it does not overlap the enemy's normal loot.
            int rare = GroveDungeons.RareReward(roll); at += new Vector2(.8f, .6f);
            // Kind 1 drops a tier-2 weapon of a random type 0 to 3. Kind 2 drops tier-2 armor for
            // slot 0 to 3, drawn with equipment index 4 + slot. Kind 3 drops item 4, 5 or 6,
            // because the integer upper bound of Random.Range is exclusive.
            if (rare == 1) { int w = UnityEngine.Random.Range(0, 4); drops.Add(new Drop { position = at, weapon = 2, weaponType = w, body = EquipmentDrop(w, 2, at) }); }
            else if (rare == 2) { int s = UnityEngine.Random.Range(0, 4); drops.Add(new Drop { position = at, armor = 2, armorSlot = s, body = EquipmentDrop(4 + s, 2, at) }); }
            else if (rare == 3) { int a = UnityEngine.Random.Range(4, 7); drops.Add(new Drop { position = at, item = a, body = ItemDrop(a == 4 ? 22 : a == 5 ? 24 : 25, at, Color.white) }); }
            if (rare != 0) Tell("레어 몬스터의 특별한 전리품이 떨어졌어!");
        }
        private void RewardDungeonRoom()
        {
            // The roomRewarded guard pays each floor once; since TravelFloor stores the flag, this
            // holds across trips between floors.
            if (roomRewarded) return; roomRewarded = true; int amount = GroveDungeons.Reward(progress, dungeonArea, room);
            // Floor 3 marks the clear twice: the bit Family − 1 in dungeonClears (family 2 sets
            // bit 1) and the area's own bit in clearedDungeonAreas.
            if (room == 3) { progress.dungeonClears |= 1 << (GroveDungeons.Family(dungeonArea) - 1); progress.clearedDungeonAreas |= 1 << dungeonArea; }
            // The reward is saved before the message so it is kept even if the session ends.
            Save(); Tell(GroveDungeons.MaterialFor(dungeonArea) + " +" + amount + " · " + (room == 3 ? "수호 몬스터 처치! 마을 대장간에서 제작해 봐." : "구역 정리 완료! 다음 문으로 이동해."));
        }
        private void DecorDungeon()
        {
            // Area 0 gets no gem decoration.
            if (dungeonArea == 0) return;
            Color tint = GroveDungeons.Tint(dungeonArea);
            for (int i = 0; i < 8; i++)
            {
                // Eight gems are placed from x = −7 to 7 in steps of 2, alternating between the
                // top (3.9) and bottom (−3.8) walls.
                Vector2 p = new Vector2(-7 + i * 2, i % 2 == 0 ? 3.9f : -3.8f);
                GameObject gem = ItemDrop(dungeonArea == 4 ? 2 : dungeonArea == 7 ? 23 : dungeonArea == 8 ? 22 : 19, p, tint);
                gem.transform.localScale *= 1.4f; scenery.Add(gem);
            }
        }
        private void UpdateDungeonMenu()
        {
            // Cancel, pause or inventory closes both menus and skips selection for this frame.
            if (controls.Cancel || controls.Pause || controls.Inventory) { dungeonMenu = forgeMenu = false; return; }
            Vector2 axis = controls.Move;
            // Hysteresis: the stick must fall below .3 to re-arm and rise above .6 to move, so one
            // tilt moves the selection by one entry.
            if (axis.magnitude < .3f) menuAxisHeld = false;
            int count = forgeMenu ? 11 : GroveDungeons.Names.Length;
            if (axis.magnitude > .6f && !menuAxisHeld)
            {
                // The larger axis decides direction. Horizontal moves by 1. Vertical moves by 2 in
                // the two-column forge grid and by 1 otherwise, and pushing up moves backwards.
                int direction = Mathf.Abs(axis.x) > Mathf.Abs(axis.y) ? (axis.x > 0 ? 1 : -1) : (axis.y > 0 ? -(forgeMenu ? 2 : 1) : (forgeMenu ? 2 : 1));
                // Adding count before the modulo keeps the result non-negative; in the forge, up
                // from 0 gives (0 − 2 + 11) % 11 = 9.
                dungeonChoice = (dungeonChoice + direction + count) % count; dungeonMessage = ""; menuAxisHeld = true;
            }
            if (controls.Confirm || controls.Interact) DungeonAction(dungeonChoice);
        }
        private void DungeonAction(int choice)
        {
            // In the forge, 9 closes the menu, 10 crafts a shield, 8 upgrades the forge, and 0 to
            // 7 craft or upgrade that equipment. Every choice except closing saves.
            if (forgeMenu) { if (choice == 9) forgeMenu = false; else if (choice == 10) { dungeonMessage = GroveShieldItems.Craft(progress); Save(); } else { dungeonMessage = choice == 8 ? GroveProgression.Forge(progress) : GroveDungeons.Craft(progress, choice); Save(); } return; }
            if (choice < 0 || choice >= GroveDungeons.Names.Length) return;
            // A locked area shows a message and leaves the menu open.
            if (!GroveJourney.Unlocked(progress, choice)) { dungeonMessage = "앞 재료 지역의 던전마스터를 한 곳 이상 처치해 줘."; return; }
            // The visit is reset before the new area and floor 1 are set, so the room is entered
            // with fresh state.
            ResetDungeonVisit(); dungeonArea = choice; room = 1; dungeonMenu = false; EnterRoom();
        }
        private void DrawDungeonMenu()
        {
            // Outside the forge, the world map is drawn in place of the list.
            if (!forgeMenu) { DrawWorldMap(); return; }
            FantasyFrame(new Rect(110, 120, 1060, 560)); Text(145, 140, 900, forgeMenu ? "대장간 · 재질 제작과 승급" : "던전 탐험", title);
            for (int i = 1; i <= 3; i++)
            {
                // Materials 1 to 3 each get a tinted icon and their current count.
                GUI.color = i == 1 ? Color.cyan : (i == 2 ? new Color(1, .75f, .3f) : new Color(.75f, .5f, 1)); GUI.DrawTexture(new Rect(145 + (i - 1) * 325, 195, 32, 32), hudIcons.Textures[19], ScaleMode.ScaleToFit); GUI.color = Color.white;
                Text(185 + (i - 1) * 325, 198, 280, GroveDungeons.Materials[i] + "  " + GroveDungeons.Count(progress, i), label);
            }
            if (forgeMenu)
            {
                for (int i = 0; i < 11; i++)
                {
                    // Only equipment entries 0 to 7 have a next tier. A tier above 4 is shown as
                    // the top material, and a tier n costs 6 material and n × 10 coins.
                    int next = i < 8 ? GroveDungeons.NextTier(progress, i) : 0;
                    string t = i == 10 ? GroveShieldItems.CraftLabel(progress) : i == 9 ? "닫기" : i == 8 ? "대장간 강화 · 나무 6 / 동전 12" : (i < 4 ? GroveEquipment.Weapons[i] : GroveEquipment.Armor[i - 4]) + " → " + (next > 4 ? "최고 재질" : GroveEquipment.Material(next) + " · 재료 6 / 동전 " + next * 10);
                    // The buttons form a two-column grid; i = 5 sits in column 1, row 2, at (645,
                    // 376). A click both selects the entry and acts on it at once.
                    if (GUI.Button(new Rect(145 + (i % 2) * 500, 252 + (i / 2) * 62, 480, 54), (dungeonChoice == i ? "▶ " : "") + t, button)) { dungeonChoice = i; DungeonAction(i); }
                }
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    string t = i == 4 ? "닫기" : GroveDungeons.Names[i] + (i == 0 ? " · 의뢰와 세계의 기록" : " · " + GroveDungeons.Materials[i] + " / 완주 9개" + (!GroveJourney.Unlocked(progress, i) ? " · 잠김" : ""));
                    if (GUI.Button(new Rect(145, 245 + i * 62, 980, 54), (dungeonChoice == i ? "▶ " : "") + t, button)) { dungeonChoice = i; DungeonAction(i); }
                }
            }
            // A pending action message replaces the default hint until it is cleared by moving the
            // selection.
            Text(145, 570, 980, dungeonMessage.Length > 0 ? dungeonMessage : (forgeMenu ? "없는 장비는 제작하고, 보유 장비는 다음 재질로 승급해. 주문서 강화 수치는 유지돼." : "1층 기본종 → 2층 진화종 → 3층 던전마스터 · 재료 보상 2 / 2 / 5개"), small);
            Text(145, 622, 980, controls.MenuHelp, small);
        }
        private void DrawConstructionPlot(Vector2 center, Vector2 size)
        {
            // The dirt base is .6 wider and .5 taller than the plot, so the border sits inside it.
            Decor(disc, center, new Vector2(size.x + .6f, size.y + .5f), new Color(.4f, .3f, .17f, .7f), -1880);
            // Dashes are placed every .45 units along the top and bottom edges; the next line does
            // the same for the left and right edges.
            for (float x = -size.x * .5f; x <= size.x * .5f; x += .45f) foreach (float y in new[] { -size.y * .5f, size.y * .5f }) Decor(square, center + new Vector2(x, y), new Vector2(.26f, .06f), new Color(.9f, .73f, .38f, .85f), -1878);
            for (float y = -size.y * .5f; y <= size.y * .5f; y += .45f) foreach (float x in new[] { -size.x * .5f, size.x * .5f }) Decor(square, center + new Vector2(x, y), new Vector2(.06f, .26f), new Color(.9f, .73f, .38f, .85f), -1878);
            // Each corner gets a post and a cap. Their sort order, 100 − round(y × 10), draws
            // lower posts in front: y = −1 gives 110 and y = 1 gives 90.
            foreach (float x in new[] { -size.x * .5f, size.x * .5f }) foreach (float y in new[] { -size.y * .5f, size.y * .5f })
                { Vector2 p = center + new Vector2(x, y); Decor(square, p + Vector2.up * .22f, new Vector2(.13f, .5f), new Color(.4f, .23f, .1f), 100 - Mathf.RoundToInt(p.y * 10)); Decor(square, p + Vector2.up * .47f, new Vector2(.2f, .12f), new Color(.85f, .68f, .35f), 101 - Mathf.RoundToInt(p.y * 10)); }
        }
        private void BuildEstatePlots()
        {
            // Plots are drawn only for sites whose building level is still 0.
            if (progress.personalHome == 0) DrawConstructionPlot(HomePoint, new Vector2(3.2f, 2.5f));
            if (progress.warehouse == 0) DrawConstructionPlot(new Vector2(19, -5), new Vector2(2.5f, 2));
            if (progress.garden == 0) DrawConstructionPlot(PlotPoint(0) + Vector2.right * 2, new Vector2(5, 1.8f));
        }
        private int NearEstateSite()
        {
            if (dungeon || insideHome) return -1;
            // The home site counts whether or not it is built; the warehouse and garden count only
            // while unbuilt. The garden uses a wider 3-unit radius.
            if (Vector2.Distance(position, HomePoint) < 2) return 0;
            if (progress.warehouse == 0 && Vector2.Distance(position, new Vector2(19, -5)) < 2) return 1;
            if (progress.garden == 0 && Vector2.Distance(position, PlotPoint(0) + Vector2.right * 2) < 3) return 2;
            return -1;
        }
        private Vector2 EstatePoint(int kind) => kind == 0 ? HomePoint : kind == 1 ? new Vector2(19, -5) : PlotPoint(0);
        private string EstateName(int kind) => kind == 0 ? (progress.personalHome > 0 ? "내 집" : "내 집 건설터") : kind == 1 ? "창고" : "텃밭";
        private void FocusEstate(int kind)
        {
            // The player is placed below the site, .7 units for the garden and 2.2 units
            // otherwise, and the camera follows straight away.
            estateGuide = kind; position = EstatePoint(kind) + Vector2.down * (kind == 2 ? .7f : 2.2f);
            player.transform.position = position; Camera.main.transform.position = new Vector3(position.x, position.y, -10);
        }
        private void UpdateEstateGuide()
        {
            if (dungeon || insideHome) return;
            // The first time the player comes within 3 units of home, the home is marked as
            // located and saved.
            if (!progress.homeLocated && Vector2.Distance(position, HomePoint) < 3) { progress.homeLocated = true; Save(); }
            // Until the home is located, the guide keeps pointing at it.
            if (estateGuide < 0 && !progress.homeLocated) estateGuide = 0;
        }
        private void DrawEstateGuide()
        {
            if (!QuickVisible || dungeon || insideHome) return;
            if (GUI.Button(new Rect(184, 83, 138, 28), progress.personalHome > 0 ? "내 집 위치 안내" : "내 집 터 찾기", button)) estateGuide = 0;
            if (estateGuide >= 0)
            {
                Vector2 target = EstatePoint(estateGuide), p = CanvasPoint(target + Vector2.up * 2);
                // The edge arrow appears only when the label point falls outside the visible
                // region of the screen.
                if (p.x <= 285 || p.x >= 1210 || p.y <= 120 || p.y >= 650)
                {
                    // The arrow follows the larger component of the world offset to the target.
                    Vector2 d = target - position; string arrow = Mathf.Abs(d.x) > Mathf.Abs(d.y) ? (d.x > 0 ? "→" : "←") : (d.y > 0 ? "↑" : "↓");
                    // The label is clamped into the area from (340, 150) to (1200, 640) so it
                    // stays on screen.
                    p = new Vector2(Mathf.Clamp(p.x, 340, 1200), Mathf.Clamp(p.y, 150, 640)); GUI.Label(new Rect(p.x - 75, p.y - 15, 150, 28), arrow + " " + EstateName(estateGuide), new GUIStyle(small) { alignment = TextAnchor.MiddleCenter, normal = { textColor = cream } });
                }
            }
            WorldLabel(HomePoint + Vector2.up * (progress.personalHome > 0 ? 4.7f : 1), progress.personalHome > 0 ? "내 집 · 거주 / 꾸미기" : "내 집 건설터 · 아직 미건설");
            WorldLabel(new Vector2(19, -3), progress.warehouse > 0 ? "창고 · 자원 보호" : "창고 건설터 · 아직 미건설");
            // The garden label is hidden while the player stands at a farm plot.
            if (NearbyPlot() < 0) WorldLabel(PlotPoint(0) + new Vector2(2, 1.1f), progress.garden > 0 ? "내 텃밭 · " + FarmCapacity + "칸" : "텃밭 터 · 아직 미개간");
            Rect icon = new Rect(102, 188, 14, 14); GUI.color = mint; GUI.DrawTexture(icon, hudIcons.Textures[3]); GUI.color = Color.white;
            GUI.Label(new Rect(118, 186, 38, 18), "내 집", new GUIStyle(small) { fontSize = 10 });
        }
        private void AddDiscovery(Vector2 at, string name, int kind, int bit, int icon)
        {
            GameObject marker = DiscoveryProp(at, kind); scenery.Add(marker);
            // RestoreDiscovery runs once the entry is in the list, so saved state can change its
            // appearance at once.
            Discovery found = new Discovery { at = at, name = name, kind = kind, bit = bit, visual = marker }; discoveries.Add(found); RestoreDiscovery(found);
        }
        /// <summary>
        /// Entrances (kind 6) are never found, so they can always be used. Other kinds check their
        /// bit in the mask for the current place.
        /// </summary>
        private bool Found(Discovery d) { return d.kind != 6 && (((dungeon ? roomDiscoveries : progress.villageDiscoveries) & (1 << d.bit)) != 0); }
        private void SetupVillageExploration()
        {
            AddDiscovery(new Vector2(-18, 6), "숲 가장자리 · 약초 채집", 0, 0, 20);
            AddDiscovery(new Vector2(-14, -9), "버려진 과수원 · 열매 수확", 1, 1, 2);
            AddDiscovery(new Vector2(17, 9), "오래된 망루 · 상자 조사", 2, 2, 9);
            AddDiscovery(new Vector2(1, 12), "잊힌 제단 · 마력석 발견", 3, 3, 24);
            ArtProp(5, new Vector2(17, 7), 3.8f); ArtProp(6, new Vector2(-14, -10), 2);
            for (int i = 0; i < 5; i++)
            { Tree(new Vector2(-20 + i * 2, 10)); Tree(new Vector2(-20 + i * 2, -12)); }
        }
        private void SetupDungeonExploration()
        {
            // The mask is zeroed before the markers are added. Bits 0 to 3 and 5 to 6 are fixed,
            // and bit 4 is shared by whichever single extra marker the floor adds.
            roomDiscoveries = 0; BuildDungeonChambers(); AddDiscovery(new Vector2(-25, 15), (dungeonArea == 0 ? "철광석" : GroveDungeons.MaterialFor(dungeonArea)) + " 광맥 · 채굴", 4, 0, 19);
            AddDiscovery(new Vector2(24, -16), "봉인된 보물방 · 상자 열기", 2, 1, 9); AddDiscovery(new Vector2(0, 16), "여행자의 쉼터 · 회복", 5, 2, 21);
            AddDiscovery(new Vector2(-25, -16), "갈림길의 보물상자", 2, 3, 9);
            if (room == 1) AddDiscovery(new Vector2(26, 16), "깊은 채굴장 · 추가 광맥", 4, 4, 19);
            if (room == 2) AddDiscovery(new Vector2(0, -16), "잊힌 성소 · 마력석", 3, 4, 24);
            if (room == 3) AddDiscovery(new Vector2(33, 16), "수호자의 보물상자", 2, 4, 9);
            AddDiscovery(new Vector2(-36, 18), "옛 보급실 · 숨겨진 상자", 2, 5, 9); AddDiscovery(new Vector2(36, -19), "깊은 샛길 · 광맥", 4, 6, 19);
        }
        private Vector2 WalkAround(Vector2 from, Vector2 to)
        {
            // Each obstacle checks the target as already adjusted by earlier obstacles.
            foreach (Vector2 b in obstacles)
            {
                if (Vector2.Distance(to, b) >= .85f) continue;
                Vector2 offset = to - from;
                Vector2 horizontal = new Vector2(to.x, from.y);
                Vector2 vertical = new Vector2(from.x, to.y);
                // Sliding is tried on x alone, then on y alone; from (0,0) to (.5,.5) with an
                // obstacle at (.5,1), the move becomes (.5,0).
                if (Vector2.Distance(horizontal, b) >= .85f) { to = horizontal; continue; }
                if (Vector2.Distance(vertical, b) >= .85f) { to = vertical; continue; }
                // If both slides are blocked, the step turns along the tangent around the obstacle
                // and keeps its original length.
                Vector2 tangent = Vector2.Perpendicular((from - b).normalized);
                to = from + tangent * offset.magnitude;
            }
            return to;
        }
        private bool ExploreInteract()
        {
            // Only the first discovery within 1.5 units is handled, and handling it returns true.
            foreach (Discovery d in discoveries) if (Vector2.Distance(position, d.at) < 1.5f)
            {
                if (d.kind == 6) { if (!GroveJourney.Unlocked(progress, d.area)) Tell("이 입구는 봉인되어 있어. 이전 재료 지역의 보스를 처치해 줘."); else DungeonAction(d.area); return true; }
                // The floor-3 guardian chest (bit 4) stays sealed while any boss lives.
                if (dungeon && room == 3 && d.bit == 4 && enemies.Exists(e => e.boss)) { Tell("던전마스터를 처치하면 보물상자의 봉인이 풀립니다."); return true; }
                // A village chest shows whole minutes until refill, rounded up; 90 seconds left
                // shows 2.
                if (Found(d)) { Tell(d.kind == 2 ? (dungeon ? "빈 상자 · 다음 탐험 때 다시 채워집니다." : "빈 상자 · " + Mathf.CeilToInt((progress.chestRefillAt[d.bit] - DiscoveryNow) / 60f) + "분 뒤 다시 채워집니다.") : "여기는 이미 조사했어. 다른 길을 찾아보자."); return true; }
                // Inside dungeons, veins count as adventure type 1 and chests as type 2.
                if (dungeon) { if (d.kind == 4) RecordAdventure(1); if (d.kind == 2) RecordAdventure(2); }
                if (dungeon) roomDiscoveries |= 1 << d.bit; else progress.villageDiscoveries |= 1 << d.bit;
                // Village chests get a refill time; dungeon chests reset through the fresh mask on
                // a later visit.
                if (d.kind == 2 && !dungeon) progress.chestRefillAt[d.bit] = DiscoveryNow + ChestRefillSeconds;
                UpdateDiscoveryAppearance(d); if (d.kind == 2) sound.Play("drop_coin"); string reward = "";
                // A vein's reward follows the area family: 0 ore, 1 mithril, 2 orichalcum,
                // anything else adamantium. A rest spot heals 2, capped at max health.
                switch (d.kind) { case 0: progress.herbs += 3; reward = "약초 +3"; break; case 1: progress.food += 4; progress.mushrooms += 2; reward = "열매 +4 · 버섯 +2"; break; case 2: progress.gold += 12; progress.ore += 2; reward = "동전 +12 · 철광석 +2"; break; case 3: progress.sapphires += 1; reward = "사파이어 +1"; break; case 4: int fam = GroveDungeons.Family(dungeonArea); if (fam == 0) progress.ore++; else if (fam == 1) progress.mithril++; else if (fam == 2) progress.orichalcum++; else progress.adamantium++; reward = (fam == 0 ? "철광석" : GroveDungeons.MaterialFor(dungeonArea)) + " +1"; break; case 5: health = Mathf.Min(GroveGrowth.MaxHealth(progress), health + 2); reward = "체력 회복 +2"; break; }
                if (d.kind == 4) { var vein = d.visual.GetComponent<GroveOreVein>(); if (vein != null) vein.Deplete(); sound.Play("stomp"); SpawnImpact(d.at, new Color(.65f, .85f, 1), .35f, 8); }
                Save(); Tell("발견! " + d.name + " · " + reward); return true;
            }
            return false;
        }
        private void DrawDiscoveryHints()
        {
            // Hints are hidden while any overlay or menu is open.
            if (startScreen || paused || storyOpen || foodMenu || dungeonMenu || forgeMenu) return;
            // Names are shown only for unfound discoveries within 3 units, and only while no
            // notice is showing.
            foreach (Discovery d in discoveries) if (noticeTime <= 0 && !Found(d) && Vector2.Distance(position, d.at) < 3) WorldLabel(d.at + Vector2.up * (d.kind == 4 ? 1.35f : .7f), d.name);
            if (dungeon) DrawDungeonNavigator();
            if (!dungeon)
            {
                Panel(new Rect(20, 140, 140, 83), new Color(.035f, .06f, .07f, .85f));
                Text(28, 142, 130, "주변 지도", new GUIStyle(small) { fontSize = 12 });
                // The minimap maps world (x, y) to (90 + x, 191 − 0.8y), flipping y for GUI space;
                // (17, 9) lands at (107, 183.8).
                foreach (Discovery d in discoveries) { Vector2 p = new Vector2(90 + d.at.x, 191 - d.at.y * .8f); GUI.color = Found(d) ? mint : new Color(.9f, .7f, .3f); GUI.DrawTexture(new Rect(p.x - 3, p.y - 3, 6, 6), Texture2D.whiteTexture); }
                // The player marker is offset by 3 more pixels so its 6-pixel square centres on
                // the same mapping.
                GUI.color = Color.white; GUI.DrawTexture(new Rect(87 + position.x, 188 - position.y * .8f, 6, 6), Texture2D.whiteTexture);
            }
        }
        private Texture2D FantasyTexture(Color top, Color bottom, bool bright)
        {
            var output = new Texture2D(64, 64, TextureFormat.RGBA32, false); output.name = "Fantasy UI"; output.filterMode = FilterMode.Bilinear; output.wrapMode = TextureWrapMode.Clamp;
            var pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
            {
                // Edge is the distance to the nearest border. The gradient runs from bottom at row
                // 0 to top at row 63, since SetPixels starts at the bottom row.
                int edge = Mathf.Min(x, y, 63 - x, 63 - y); Color color = Color.Lerp(bottom, top, y / 63f);
                // The rings are a dark outer line, a gold line at distance 1 (full gold when
                // bright), and a faint gold inner line at distance 4.
                if (edge == 0) color = new Color(0, 0, 0, .65f);
                if (edge == 1) color = Color.Lerp(color, fantasyGold, bright ? 1 : .8f);
                if (edge == 4) color = Color.Lerp(color, fantasyGold, .22f);
                // The 2×2 corners are made transparent to round off the frame.
                if (x < 2 || x > 61) if (y < 2 || y > 61) color = Color.clear;
                pixels[y * 64 + x] = color;
            }
            // Apply(false, true) uploads the texture without mipmaps and drops the CPU-side copy,
            // so the texture cannot be read back afterwards.
            output.SetPixels(pixels); output.Apply(false, true); return output;
        }
    }
}
