/*
 * Casts the player's selected spell and draws its effects and HUD, and manages an editable map
 * layout. The layout side loads and validates a per-area JSON file and writes it through a temp
 * file. It records each placed scenery group so the group can later be moved, scaled, rotated or
 * hidden, and it runs the editor's open, close, undo, placement and picking steps. A group is
 * registered right after its objects are appended to scenery and obstacles, and it claims
 * everything added since recorded start indexes; ApplyMapGroup then re-poses those objects from
 * the matching MapItem in CurrentMapLayout. Each edit pushes a JSON snapshot before changing the
 * layout, and closing either writes the file or restores the snapshot taken at open, then rebuilds
 * the world while keeping the player's health.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Checks run in order (unlock level, cooldown, mana, range, world bounds, blink
        /// clearance), and each failure returns before mana or cooldown is touched. spellType
        /// indexes every per-spell table here, so it must stay within 0..4.
        /// </summary>
        private void CastSpell(Vector2? aimedAt = null)
        {
            if (!SkillUnlocked(progress.level, spellType)) { Tell("레벨 " + SkillLevels[spellType] + "에 사용할 수 있어."); return; }
            if (spellCooldown > 0f) return;
            if (mana < SpellCosts[spellType]) { Tell("마나가 부족해. 잠시 회복한 뒤 다시 사용해."); return; }
            // Type 3 is always centred on the player; the others use the aimed point or 3.5 units
            // along facing, e.g. position (0,0) and facing (1,0) with no aim gives (3.5,0).
            Vector2 target = spellType == 3 ? position : (aimedAt ?? position + facing * 3.5f);
            if (!SpellInRange(spellType, position, target)) { Tell(Vector2.Distance(position, target) < SpellMin[spellType] ? "너무 가깝습니다. 최소 사거리 " + SpellMin[spellType] : "너무 멉니다. 최대 사거리 " + SpellMax[spellType]); return; }
            if (!InsideWorld(target)) { Tell("이 지점에는 마법을 사용할 수 없습니다."); return; }
            // Facing only changes when the target is more than 0.1 units away (squared 0.01), so a
            // near-zero vector is never normalized.
            if (spellType != 3 && (target - position).sqrMagnitude > 0.01f) facing = (target - position).normalized;
            if (spellType == 4)
            {
                // The blink point may be pulled short of the target; if it ends up closer than the
                // minimum range the cast is cancelled without cost.
                var blink = SpellBlinkDestination(target);
                if (Vector2.Distance(blink, position) < SpellMin[4]) { Tell("앞이 막혀 점멸할 수 없습니다."); return; }
                target = blink;
            }
            sound.Play(new[] { "fire", "frost", "lightning", "whirlwind", "blink" }[spellType]);
            mana -= SpellCosts[spellType];
            // The cooldown is the same 0.85 s for every spell type.
            spellCooldown = 0.85f;

            var rig = player.GetComponentInChildren<GroveLimbRig>();
            if (rig != null) { rig.AttackStyle = 3; rig.Strike(0.45f); }
            if (spellType == 4)
            {
                // The blink moves the player to the landing point with 0.3 s of invincibility and
                // draws a bolt from the old spot, so the area damage below is centred where the
                // player lands.
                var origin = position;
                position = target;
                player.transform.position = position;
                invincible = 0.3f;
                DrawBolt(origin, position, SpellColors[4]);
            }
            if (spellType == 3) BeginWeaponMotion();
            var color = SpellColors[spellType];
            // Type 0 adds three flames at x offsets -0.55, 0 and +0.55, each scaled so the
            // campfire sprite is 1.5 units tall.
            if (spellType == 0 && art.Campfire != null)
                for (int flame = 0; flame < 3; flame++)
                    Shape("Spell flame", art.Campfire, target + new Vector2((flame - 1) * 0.55f, 0f), Vector2.one * (1.5f / art.Campfire.bounds.size.y), Color.white, 180).AddComponent<GroveSpark>().Initialize(Vector2.up * 0.5f, 0.45f);
            // The visual radius is 2.8 for types 1 and 3 and 1.9 otherwise; type 2 gets 18 sparks
            // instead of 12.
            SpawnImpact(target, color, spellType == 1 || spellType == 3 ? 2.8f : 1.9f, spellType == 2 ? 18 : 12);
            // Type 2 chains through up to three enemies, each time taking the nearest enemy not
            // yet hit. The first jump must be within 2 units of the target and later jumps within
            // 3.5 units of the previous enemy; the HashSet stops an enemy from being hit twice.
            if (spellType == 2)
            {
                var hit = new HashSet<Enemy>();
                var current = target;
                var from = position;
                for (int jump = 0; jump < 3; jump++)
                {
                    Enemy nextTarget = null;
                    float best = jump == 0 ? 2f : 3.5f;
                    foreach (var candidate in enemies)
                    {
                        if (hit.Contains(candidate)) continue;
                        float d = Vector2.Distance(current, candidate.position);
                        if (d < best) { nextTarget = candidate; best = d; }
                    }
                    // With no enemy near the target, only a bolt from the player to the target is
                    // drawn, and no damage is dealt.
                    if (nextTarget == null && jump == 0) { DrawBolt(position, target, color); return; }
                    if (nextTarget == null) break;
                    hit.Add(nextTarget);
                    current = nextTarget.position;
                    DrawBolt(from, current, color);
                    from = current;
                    // Chain damage is 2 + weaponTier + 2 × intellect + MagicBonus, e.g. tier 1,
                    // intellect 2, bonus 0 gives 7. Knockback points away from the player, not
                    // from the previous link.
                    DamageEnemy(nextTarget, 2 + progress.weaponTier + progress.intellect * 2 + GroveCuisine.MagicBonus(progress), (current - position).normalized, color);
                    inspectedMonster = nextTarget.hp > 0 ? nextTarget : null;
                }
                // Returning here keeps type 2 out of the area loop below.
                return;
            }
            // Walking the list from the end means that removing the current element during the
            // loop would not skip any other.
            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                // The hit radius is 2.8 for types 1 and 3 and 2 for the others.
                if (Vector2.Distance(target, enemies[i].position) < (spellType == 1 || spellType == 3 ? 2.8f : 2f))
                {
                    if (spellType == 1) enemies[i].slowTime = 3f;
                    Enemy hit = enemies[i];
                    // Types 3 and 4 deal GroveProgression.Damage + 3. The others use the magic
                    // formula, and type 0 adds 2, e.g. tier 1, intellect 2, bonus 0 gives 9 for
                    // type 0.
                    DamageEnemy(enemies[i], (spellType >= 3 ? GroveProgression.Damage(progress) + 3 : 2 + progress.weaponTier + progress.intellect * 2 + GroveCuisine.MagicBonus(progress) + (spellType == 0 ? 2 : 0)), (enemies[i].position - position).normalized, color);
                    inspectedMonster = hit.hp > 0 ? hit : null;
                }
            }
        }

        /// <summary>
        /// Draws nothing on the start screen or while a story is open. The label shows the spell's
        /// min–max range, or a fixed tag for type 3, plus an input hint that depends on whether a
        /// gamepad is in use.
        /// </summary>
        private void DrawMagicHud()
        {
            if (startScreen || storyOpen) return;
            Text(680, 44, 290, SpellNames[spellType] + (spellType == 3 ? " · 주변" : " · " + SpellMin[spellType] + "–" + SpellMax[spellType]) + (controls.UsingPad ? " · RB 시전" : " · K / 우클릭"), new GUIStyle(small) { fontSize = 12 });
            DrawSpellAim();
            // The bar fills by mana / MaxMana, and the text floors current mana to a whole number.
            OrnateBar(new Rect(248, 40, 174, 19), mana / GroveGrowth.MaxMana(progress), new Color(0.18f, 0.4f, 0.82f), "마나  " + Mathf.FloorToInt(mana) + " / " + GroveGrowth.MaxMana(progress));
        }

        /// <summary>
        /// Spreads count sparks evenly around a circle and turns every third one white, e.g. count
        /// 12 puts sparks 30° apart with indexes 0, 3, 6 and 9 in white. Each spark flies at radius
        /// × 3 and lives 0.28 s.
        /// </summary>
        private void SpawnImpact(Vector2 at, Color color, float radius, int count)
        {
            for (int i = 0; i < count; i++)
            {
                float angle = i * Mathf.PI * 2f / count;
                var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                var spark = Shape("Impact spark", triangle, at + Vector2.up * 0.4f, new Vector2(0.08f, 0.24f), i % 3 == 0 ? Color.white : color, 185);
                spark.transform.rotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg - 90);
                spark.AddComponent<GroveSpark>().Initialize(dir * radius * 3f, 0.28f);
            }
            // Any radius above 1 also draws five spokes at 72° steps from 0.3 out to the radius;
            // both radii that CastSpell passes qualify.
            if (radius > 1f)
            {
                for (int i = 0; i < 5; i++)
                {
                    float angle = i * Mathf.PI * 2f / 5f;
                    var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    DrawBolt(at + dir * 0.3f, at + dir * radius, color);
                }
            }
        }

        /// <summary>
        /// Builds a fresh nine-point LineRenderer with its own material. The line tapers from 0.12
        /// to 0.04 and fades from white to the given colour, and a GroveSpark with zero velocity
        /// and a 0.23 s life is attached to it.
        /// </summary>
        private void DrawBolt(Vector2 a, Vector2 b, Color color)
        {
            var bolt = new GameObject("Lightning", typeof(LineRenderer));
            var line = bolt.GetComponent<LineRenderer>();
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.positionCount = 9;
            line.startWidth = 0.12f;
            line.endWidth = 0.04f;
            line.startColor = Color.white;
            line.endColor = color;
            line.sortingOrder = 190;
            for (int i = 0; i < 9; i++)
            {
                // Endpoints sit exactly on a and b; interior points alternate sides of the line by
                // 0.23, so i = 1 goes -0.23 and i = 2 goes +0.23 along the perpendicular.
                var offset = (i == 0 || i == 8) ? Vector2.zero : Vector2.Perpendicular((b - a).normalized) * ((i % 2 == 0 ? 1 : -1) * 0.23f);
                line.SetPosition(i, Vector2.Lerp(a, b, i / 8f) + offset);
            }
            bolt.AddComponent<GroveSpark>().Initialize(Vector2.zero, 0.23f);
        }

        /// <summary>
        /// The path depends on the current dungeon, area and room when it is read: one file per
        /// dungeon area and floor, or a single village file.
        /// </summary>
        private string MapFile { get { return Path.Combine(Application.persistentDataPath, dungeon ? "dungeon-" + dungeonArea + "-floor-" + room + ".json" : "village-layout.json"); } }
        /// <summary>
        /// Invariant culture with three decimals makes keys identical on any locale, e.g. ("tree",
        /// (1.5, -2)) gives "tree:1.500:-2.000".
        /// </summary>
        private static string MapKey(string kind, Vector2 at) { return kind + ":" + at.x.ToString("F3", CultureInfo.InvariantCulture) + ":" + at.y.ToString("F3", CultureInfo.InvariantCulture); }
        private MapItem MapFind(string key) { return CurrentMapLayout.items.Find(x => x.key == key); }
        private Vector2 MapHousePosition(string key, Vector2 fallback) { var item = villageLayout.items.Find(i => i.key == key); return item == null ? fallback : new Vector2(item.x, item.y); }
        private static bool MapFinite(float f) { return !float.IsNaN(f) && !float.IsInfinity(f); }
        /// <summary>
        /// Accepts only version 1 with at most 1500 items, width 80–180 and height 44–100. Each
        /// item needs a unique non-empty key of up to 90 characters, kind 0–10, a kind 5 that is
        /// neither added nor hidden, finite numbers, position within half the size plus 1.5, count
        /// 1–8, scale 0.65–1.5 and |rotation| ≤ 360. For example, width 120 allows |x| up to 61.5.
        /// </summary>
        public static bool ValidMapLayout(VillageLayout layout)
        {
            if (layout == null || layout.version != 1 || layout.items == null || layout.items.Count > 1500 || layout.width < 80 || layout.width > 180 || layout.height < 44 || layout.height > 100) return false;
            var keys = new HashSet<string>();
            foreach (var item in layout.items)
            {
                if (item == null || string.IsNullOrEmpty(item.key) || item.key.Length > 90 || !keys.Add(item.key) || item.kind < 0 || item.kind > 10 || (item.added && item.kind == 5) || (item.kind == 5 && item.hidden)) return false;
                if (!MapFinite(item.x) || !MapFinite(item.y) || !MapFinite(item.scale) || !MapFinite(item.rotation) || Mathf.Abs(item.x) > layout.width * 0.5f + 1.5f || Mathf.Abs(item.y) > layout.height * 0.5f + 1.5f || item.count < 1 || item.count > 8 || item.scale < 0.65f || item.scale > 1.5f || Mathf.Abs(item.rotation) > 360f) return false;
            }
            return true;
        }
        private void LoadVillageLayout()
        {
            // A missing file leaves the current layout as it is and sets no message.
            if (!File.Exists(MapFile)) return;
            try
            {
                // Read, parse and validation failures all land in the catch below, so
                // CurrentMapLayout is only replaced by a layout that passed validation.
                var loaded = JsonUtility.FromJson<VillageLayout>(File.ReadAllText(MapFile));
                if (!ValidMapLayout(loaded)) throw new Exception("지원하지 않는 맵 형식입니다.");
                CurrentMapLayout = loaded;
            }
            catch (Exception e)
            {
                Debug.LogWarning("맵 배치를 불러오지 못했습니다. 기본 배치를 사용합니다. " + e.Message);
                mapMessage = "저장한 맵을 읽지 못해 기본 배치를 사용합니다.";
            }
        }
        /// <summary>
        /// Throws on an invalid layout before touching disk. It writes the JSON to a .tmp file
        /// first, then either replaces the existing file after copying it to .bak, or moves the
        /// temp file into place when there was no file yet.
        /// </summary>
        private static void WriteMapFile(string path, VillageLayout layout)
        {
            if (!ValidMapLayout(layout)) throw new Exception("배치 데이터가 올바르지 않습니다.");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonUtility.ToJson(layout, true));
            if (File.Exists(path))
            {
                File.Copy(path, path + ".bak", true);
                File.Replace(tmp, path, null);
            }
            else File.Move(tmp, path);
        }
        /// <summary>
        /// Callers must record scenery.Count and obstacles.Count before creating objects;
        /// everything appended since those indexes becomes this group. It is skipped inside the
        /// home, while registration is suppressed, or beyond the map edge plus 1.5. The captured
        /// transforms and sorting orders are the baseline that ApplyMapGroup works from, and
        /// reusing a key replaces the earlier group.
        /// </summary>
        private void RegisterMapGroup(string key, int kind, Vector2 at, int firstPart, int firstBlock)
        {
            if (insideHome || mapSuppressRegistration || Mathf.Abs(at.x) > MapHalfWidth + 1.5f || Mathf.Abs(at.y) > MapHalfHeight + 1.5f) return;
            var g = new MapGroup { key = key, kind = kind, origin = at, parts = scenery.GetRange(firstPart, scenery.Count - firstPart).ToArray() };
            int n = g.parts.Length;
            g.positions = new Vector3[n]; g.scales = new Vector3[n]; g.rotations = new Quaternion[n]; g.orders = new int[n];
            for (int i = 0; i < n; i++)
            {
                var o = g.parts[i];
                g.positions[i] = o.transform.position; g.scales[i] = o.transform.localScale; g.rotations[i] = o.transform.rotation;
                var r = o.GetComponent<SpriteRenderer>(); g.orders[i] = r == null ? 0 : r.sortingOrder;
            }
            int blockCount = obstacles.Count - firstBlock;
            g.blocks = new int[blockCount];
            g.blockPoints = new Vector2[blockCount];
            // Each block keeps both its index into obstacles and its original point, so a move can
            // rewrite that slot in place.
            for (int i = 0; i < blockCount; i++) { g.blocks[i] = firstBlock + i; g.blockPoints[i] = obstacles[firstBlock + i]; }
            mapGroups[key] = g;
        }
        /// <summary>
        /// With no MapItem the group returns to its baseline: the origin, scale 1 and no rotation.
        /// Each part goes to at + rot × ((original − origin) × scale). For example, origin (0,0), a
        /// part at (1,0), an item at (5,2), scale 1.5 and rotation 90 give (5,3.5).
        /// </summary>
        private void ApplyMapGroup(MapGroup g)
        {
            var item = MapFind(g.key);
            var at = item == null ? g.origin : new Vector2(item.x, item.y);
            float scale = item == null ? 1f : item.scale;
            var rot = Quaternion.Euler(0, 0, item == null ? 0f : item.rotation);
            bool hidden = item != null && item.hidden;
            for (int i = 0; i < g.parts.Length; i++)
            {
                var o = g.parts[i]; if (o == null) continue;
                o.SetActive(!hidden);
                o.transform.position = (Vector3)at + rot * ((g.positions[i] - (Vector3)g.origin) * scale);
                o.transform.localScale = g.scales[i] * scale; o.transform.rotation = rot * g.rotations[i];
                // Sorting order drops by 10 per unit moved up, so a group moved 2 units up has
                // every part's order lowered by 20.
                var r = o.GetComponent<SpriteRenderer>(); if (r != null) r.sortingOrder = g.orders[i] - Mathf.RoundToInt((at.y - g.origin.y) * 10f);
            }
            // A hidden group's obstacle points are parked at (-999,-999) rather than removed, so
            // the indexes that other groups store stay valid; indexes past the list end are
            // skipped.
            for (int i = 0; i < g.blocks.Length; i++) if (g.blocks[i] < obstacles.Count) obstacles[g.blocks[i]] = hidden ? new Vector2(-999, -999) : at + (Vector2)(rot * ((Vector3)(g.blockPoints[i] - g.origin) * scale));
            if (g.members != null)
            {
                for (int i = 0; i < g.members.Length; i++)
                {
                    var m = g.members[i]; if (m.body == null) continue;
                    // Member homes follow the group's offset and scale but ignore rotation.
                    m.home = at + (g.memberHomes[i] - g.origin) * scale; m.position = m.home; m.body.transform.position = m.position;
                    m.body.SetActive(!hidden); m.warning.SetActive(false);
                    if (hidden)
                    {
                        // Hiding a monster group removes its members from enemies and destroys
                        // their bodies and warnings, so unhiding later cannot bring them back in
                        // this world.
                        enemies.Remove(m); UnityEngine.Object.Destroy(m.body); UnityEngine.Object.Destroy(m.warning);
                    }
                }
                // A group with members shows its parts only while the editor is open.
                foreach (var o in g.parts) if (o != null) o.SetActive(mapEditing && !hidden);
            }
            // For a kind 5 group, any house door whose renderer is one of the group's parts is
            // moved to the group's new position.
            if (g.kind == 5) foreach (var door in houseDoors) if (Array.Exists(g.parts, o => o != null && o.GetComponent<SpriteRenderer>() == door.renderer)) door.at = at;
        }
        private void ApplyVillageLayout()
        {
            // Additions are created first so their groups are in mapGroups before the apply loop
            // re-poses every group.
            if (partyBuilding) return;
            foreach (var item in CurrentMapLayout.items) if (item.added && !item.hidden) CreateMapAddition(item);
            ApplyBaseRegionCounts();
            foreach (var g in mapGroups.Values) ApplyMapGroup(g);
        }
        private void CreateMapAddition(MapItem item)
        {
            // Kinds 7 and up are monster regions and take their own path.
            if (item.kind >= 7) { CreateMapMonsterRegion(item); return; }
            var at = new Vector2(item.x, item.y);
            int firstPart = scenery.Count, firstBlock = obstacles.Count;
            // Registration is suppressed while the helpers build objects, so only the single group
            // registered below claims the new objects; finally clears the flag even if building
            // throws.
            mapSuppressRegistration = true;
            try
            {
                if (item.kind == 6) DungeonRock(at);
                else if (item.kind == 2 || item.kind == 3) FencePost(at, item.kind == 2);
                else
                {
                    // Kind 0 and kind 1 are trees and get a canopy; the other kinds use the
                    // cottage sprite. Height is 3.1 for kind 4 and 2.9 otherwise, and sorting
                    // order is 100 − y × 10, e.g. y = 2 gives 80. The obstacle sits 0.35 above the
                    // base.
                    var sprite = VillageSprite(item.kind == 0 ? "woodland-oak" : item.kind == 1 ? "woodland-birch" : "village-cottage", null);
                    float target = item.kind == 4 ? 3.1f : 2.9f;
                    var o = Shape(MapBrushNames[item.kind], sprite, at, Vector2.one * (target / sprite.bounds.size.y), Color.white, 100 - Mathf.RoundToInt(at.y * 10f));
                    scenery.Add(o);
                    obstacles.Add(at + Vector2.up * 0.35f);
                    if (item.kind < 2) o.AddComponent<GroveCanopy>().Player = player.transform;
                }
            }
            finally { mapSuppressRegistration = false; }
            RegisterMapGroup(item.key, item.kind, at, firstPart, firstBlock);
        }
        private void PushMapUndo()
        {
            // Keeps at most 30 JSON snapshots and drops the oldest first.
            mapUndo.Add(JsonUtility.ToJson(CurrentMapLayout));
            if (mapUndo.Count > 30) mapUndo.RemoveAt(0);
        }
        private void RebuildEditedVillage()
        {
            // Position and health are saved around RebuildMapWorld and restored afterwards, and
            // the camera returns to the editor's view.
            var saved = position;
            int hp = health;
            RebuildMapWorld();
            health = hp; position = saved; player.transform.position = position; Camera.main.transform.position = new Vector3(mapCamera.x, mapCamera.y, -10f);
        }
        private void UndoMap()
        {
            if (mapUndo.Count == 0) return;
            // Pops the newest snapshot and clears the selection, because the rebuild replaces
            // every object.
            CurrentMapLayout = JsonUtility.FromJson<VillageLayout>(mapUndo[mapUndo.Count - 1]); mapUndo.RemoveAt(mapUndo.Count - 1);
            mapSelected = null; RebuildEditedVillage(); mapMessage = "이전 배치로 되돌렸습니다.";
        }
        private void OpenMapEditor()
        {
            // Refused in co-op, inside the home and when defeated. The layout is snapshotted into
            // mapBefore so that cancelling can restore it, and the undo list starts empty.
            if (coopActive) { Tell("협동 저장에서는 맵 편집을 준비 중이에요. 집 꾸미기와 농사는 사용할 수 있어요."); return; }
            if (insideHome || defeated) return;
            buildingMenu = false;
            mapBefore = JsonUtility.ToJson(CurrentMapLayout);
            mapUndo.Clear();
            mapEditing = true; mapResetQuestion = false; mapDragging = false; mapBrush = -1; mapSelected = null;
            mapReturn = position; mapCamera = position;
            ShowMapRegions(true);
            mapOldZoom = Camera.main.orthographicSize; guarding = false; swingRemaining = 0f;
            if (weaponTrail != null) weaponTrail.enabled = false;
            mapMessage = "왼쪽에서 배치할 물건을 선택하거나, 맵의 물건을 클릭하세요.";
        }
        private void CloseMapEditor(bool save)
        {
            // A dungeon save also needs MapRoutesReachable. A failed write sets the message and
            // returns, so the editor stays open.
            if (save && dungeon && !MapRoutesReachable()) { mapMessage = "저장할 수 없습니다: 시작점·출구·보물·몬스터로 가는 길을 열어 주세요."; return; }
            // In combat preview nothing is written, but the editor still closes as if it had
            // saved.
            if (save) { try { if (!combatPreview) WriteMapFile(MapFile, CurrentMapLayout); } catch (Exception e) { mapMessage = "저장 실패: " + e.Message; return; } }
            else CurrentMapLayout = JsonUtility.FromJson<VillageLayout>(mapBefore);
            mapEditing = false; mapSelected = null; mapDragging = false; DestroyMapGhost(); Camera.main.orthographicSize = mapOldZoom;
            int hp = health;
            RebuildMapWorld();
            health = hp; position = mapReturn; player.transform.position = position; Tell(save ? "맵 배치를 저장했습니다." : "편집을 취소했습니다.");
        }
        private void DestroyMapGhost()
        {
            if (mapGhost != null) UnityEngine.Object.Destroy(mapGhost);
            mapGhost = null;
        }
        private Vector2 MapPointer
        {
            get
            {
                // A pressed touch wins over the mouse; with no mouse the pointer is zero.
                if (Touchscreen.current != null && Touchscreen.current.primaryTouch.press.isPressed) return Touchscreen.current.primaryTouch.position.ReadValue();
                return Mouse.current == null ? Vector2.zero : Mouse.current.position.ReadValue();
            }
        }
        /// <summary>
        /// Converts to canvas units by flipping y, because screen y grows upward, e.g. height 1080,
        /// pointer (500,1000), zero offset and scale 1 give (500,80).
        /// </summary>
        private Vector2 MapMouseCanvas() { var m = MapPointer; return new Vector2((m.x - CanvasOffset.x) / CanvasScale, (Screen.height - m.y - CanvasOffset.y) / CanvasScale); }
        /// <summary>
        /// Rounds to a half-unit grid, e.g. (1.26, -0.74) becomes (1.5, -0.5).
        /// </summary>
        private static Vector2 MapSnap(Vector2 p) { return new Vector2(Mathf.Round(p.x * 2f) / 2f, Mathf.Round(p.y * 2f) / 2f); }
        /// <summary>
        /// Keeps a 1-unit margin inside the map. Dungeons keep 2 units from (-37,0) and the gate
        /// and 1.6 from discoveries; the village keeps 1.6 from fixed points, stays off farm ground
        /// and keeps 2.5 from entrances. Everywhere, points must be 2 units from doors and 0.6 from
        /// visible groups. The except key lets a moved object ignore its own door and group.
        /// </summary>
        private bool CanPlaceMap(Vector2 at, string except = null)
        {
            if (Mathf.Abs(at.x) > MapHalfWidth - 1f || Mathf.Abs(at.y) > MapHalfHeight - 1f) return false;
            if (dungeon)
            {
                if (Vector2.Distance(at, new Vector2(-37f, 0f)) < 2f || Vector2.Distance(at, GatePoint) < 2f) return false;
                foreach (var d in discoveries) if (Vector2.Distance(at, d.at) < 1.6f) return false;
            }
            if (!dungeon)
            {
                Vector2[] protectedPoints = { Vector2.zero, GatePoint, VillagePoint(-2f, 2f), VillagePoint(0f, 2f), VillagePoint(2f, 2f), VillagePoint(-5f, 1f), VillagePoint(-6f, -2f), VillagePoint(5f, -2.5f), new Vector2(0f, 15f), new Vector2(0f, -15f), new Vector2(23f, 0f), new Vector2(-23f, 0f) };
                foreach (var p in protectedPoints) if (Vector2.Distance(at, p) < 1.6f) return false;
            }
            if (!dungeon && FarmGround(at)) return false;
            if (!dungeon) foreach (var entrance in DungeonEntrances) if (Vector2.Distance(at, entrance) < 2.5f) return false;
            foreach (var d in houseDoors) if ((d.id < 0 ? "home" : "house:" + d.id) != except && Vector2.Distance(at, d.at) < 2f) return false;
            foreach (var g in mapGroups.Values)
            {
                if (g.key == except) continue;
                var item = MapFind(g.key); if (item != null && item.hidden) continue;
                var p = item == null ? g.origin : new Vector2(item.x, item.y);
                if (Vector2.Distance(at, p) < 0.6f) return false;
            }
            return true;
        }
        private MapItem EditMapItem(MapGroup g)
        {
            var item = MapFind(g.key);
            // Base scenery has no MapItem until first edited, so one is created at the group's
            // origin with count set to the member count or 4.
            if (item == null) { item = new MapItem { key = g.key, kind = g.kind, count = g.members == null ? 4 : g.members.Length, x = g.origin.x, y = g.origin.y }; CurrentMapLayout.items.Add(item); }
            return item;
        }
        private void PlaceMapBrush(Vector2 at)
        {
            // Brushes 7 and up are regions and also need CanPlaceRegion; the 1500 limit matches
            // ValidMapLayout.
            if (!CanPlaceMap(at) || (mapBrush >= 7 && !CanPlaceRegion(at)))
            { mapMessage = "입구·시설·밭 또는 다른 물건과 너무 가깝습니다."; return; }
            if (CurrentMapLayout.items.Count >= 1500) { mapMessage = "배치 한도에 도달했습니다."; return; }
            PushMapUndo();
            // The GUID in "N" format gives each added item its own key.
            var item = new MapItem { key = "added:" + Guid.NewGuid().ToString("N"), kind = mapBrush, x = at.x, y = at.y, added = true };
            CurrentMapLayout.items.Add(item);
            CreateMapAddition(item);
            mapMessage = MapBrushNames[mapBrush] + " 배치 완료 · 저장 전까지 실행 취소 가능";
        }
        private void DeleteMapSelection()
        {
            MapGroup g; if (mapSelected == null || !mapGroups.TryGetValue(mapSelected, out g)) return;
            // Kind 5 houses cannot be deleted, which matches the rule in ValidMapLayout that kind
            // 5 is never hidden.
            if (g.kind == 5) { mapMessage = "출입 가능한 집은 삭제할 수 없습니다. 위치는 옮길 수 있습니다."; return; }
            // Deleting only marks the item hidden, so undo and save keep a record of it.
            PushMapUndo(); EditMapItem(g).hidden = true; ApplyMapGroup(g); mapSelected = null;
        }
        private void AdjustMapSelection(float scaleDelta, bool rotate)
        {
            MapGroup g; if (mapSelected == null || !mapGroups.TryGetValue(mapSelected, out g)) return;
            if (rotate && g.kind != 2 && g.kind != 3) { mapMessage = "회전은 울타리에 사용할 수 있습니다."; return; }
            // Scale is clamped to the range ValidMapLayout accepts, e.g. 1.45 + 0.1 gives 1.5. A
            // rotate call also applies scaleDelta.
            PushMapUndo(); var item = EditMapItem(g); item.scale = Mathf.Clamp(item.scale + scaleDelta, 0.65f, 1.5f);
            // Only fences (kinds 2 and 3) rotate, in 90° steps wrapping at 360.
            if (rotate) item.rotation = (item.rotation + 90f) % 360f;
            ApplyMapGroup(g);
        }
        /// <summary>
        /// Returns the key of the visible group whose active sprite under the point has the highest
        /// sorting order, or null if no sprite contains the point; on a tie the group visited later
        /// wins because of the ≥ comparison.
        /// </summary>
        private string PickMapGroup(Vector2 point)
        {
            string key = null; int order = int.MinValue;
            foreach (var g in mapGroups.Values)
            {
                var item = MapFind(g.key); if (item != null && item.hidden) continue;
                foreach (var o in g.parts)
                {
                    if (o == null || !o.activeSelf) continue;
                    var r = o.GetComponent<SpriteRenderer>(); if (r == null) continue;
                    // Using the bounds' own centre z makes the containment test depend on x and y
                    // only.
                    if (r.bounds.Contains(new Vector3(point.x, point.y, r.bounds.center.z)) && r.sortingOrder >= order) { key = g.key; order = r.sortingOrder; }
                }
            }
            return key;
        }
    }
}
