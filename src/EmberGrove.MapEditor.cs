/*
 * Runs the in-game map editor for the village and for each dungeon floor: each frame
 * UpdateMapEditor turns keyboard, mouse and touch input into camera moves, brush placement and
 * drag-moving of placed groups, while DrawMapEditor paints the grid, markers and IMGUI panels and
 * handles their buttons. Both work on CurrentMapLayout, which holds one layout for the village and
 * one cached layout per dungeon floor. Edits push an undo entry first and then rebuild the world
 * through RebuildMapWorld, which carries enemy damage, drops and discovery progress across the
 * rebuild. Monster habitats are groups of kind 7 and up whose enemies are spawned in a ring.
 * MapRoutesReachable checks that a dungeon floor stays walkable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Handles editor input for one frame; reads raw devices rather than GUI events, so the
        /// GUI-owned screen areas are filtered out by coordinates further down.
        /// </summary>
        private void UpdateMapEditor()
        {
            Keyboard keyboard = Keyboard.current; Mouse mouse = Mouse.current;
            // Escape cancels everything at once, including an open reset question, so it is read
            // before the early return below.
            if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame) { mapResetQuestion = false; mapBrush = -1; mapSelected = null; mapDragging = false; DestroyMapGhost(); }
            // While the reset dialog is open, only Escape and the dialog's own buttons act on the
            // editor.
            if (mapResetQuestion) return;
            // Pans at 12 world units per second; unscaled time keeps panning working when the
            // game's time scale is zero.
            mapCamera += controls.Move * Time.unscaledDeltaTime * 12f;
            mapCamera.x = Mathf.Clamp(mapCamera.x, -MapHalfWidth, MapHalfWidth); mapCamera.y = Mathf.Clamp(mapCamera.y, -MapHalfHeight, MapHalfHeight);
            if (keyboard != null)
            {
                if (keyboard.zKey.wasPressedThisFrame && (keyboard.leftCtrlKey.isPressed || keyboard.leftMetaKey.isPressed)) UndoMap();
                if (keyboard.deleteKey.wasPressedThisFrame || keyboard.backspaceKey.wasPressedThisFrame) DeleteMapSelection();
                if (keyboard.rKey.wasPressedThisFrame) AdjustMapSelection(0f, true);
            }
            // touchDown takes priority, so a live touch suppresses mouse-only actions such as
            // wheel zoom later in the method.
            Touchscreen touch = Touchscreen.current; bool touchDown = touch != null && touch.primaryTouch.press.isPressed; bool pointerDown = touchDown || (mouse != null && mouse.leftButton.isPressed); bool pointerPressed = (touchDown && touch.primaryTouch.press.wasPressedThisFrame) || (mouse != null && mouse.leftButton.wasPressedThisFrame);
            // With no mouse and no finger down there is no pointer position worth reading.
            if (mouse == null && !touchDown) return;
            // These bounds follow the editor's panels: the left toolbar ends at 240, with an 8-unit
            // margin, the top bar at 72 and the bottom bar at 732. Pointer input outside them is ignored.
            Vector2 p = MapMouseCanvas(); bool inMap = p.x > 248f && p.x < 1280f && p.y > 72f && p.y < 732f;
            // A press on a selected habitat's count buttons, which lie inside the map area, is left to the GUI.
            if (mapSelected != null && mapGroups.TryGetValue(mapSelected, out MapGroup habitat) && habitat.kind >= 7 && new Rect(265f, 680f, 273f, 44f).Contains(p)) inMap = false;
            // Releasing the pointer ends a drag even when the release happens over a panel, which
            // returns just below.
            if (!pointerDown) mapDragging = false;
            if (!inMap)
            {
                if (mapGhost != null) mapGhost.SetActive(false);
                return;
            }
            // The wheel zooms by changing the orthographic size, limited to 5–17, the same range
            // the zoom buttons use; for example a scroll value of 100 shrinks the size by 1.2.
            if (mouse != null && !touchDown) Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - mouse.scroll.ReadValue().y * 0.012f, 5f, 17f);
            // world is the raw pointer position, used for picking; at is its snapped form, used
            // for placement.
            Vector2 world = Camera.main.ScreenToWorldPoint(MapPointer); Vector2 at = MapSnap(world);
            // Right click drops both the brush and the selection, leaving plain select mode.
            if (mouse != null && mouse.rightButton.wasPressedThisFrame) { mapBrush = -1; mapSelected = null; mapDragging = false; DestroyMapGhost(); return; }
            // In brush mode the preview follows the snapped pointer and a press places the brush;
            // the return keeps brush mode from also selecting or dragging.
            if (mapBrush >= 0) { UpdateMapGhost(at); if (pointerPressed) PlaceMapBrush(at); return; }
            DestroyMapGhost();
            if (pointerPressed)
            {
                mapSelected = PickMapGroup(world);
                if (mapSelected != null)
                {
                    // The undo entry is pushed on the press, so a whole drag is undone in one
                    // step.
                    PushMapUndo();
                    MapGroup chosen = mapGroups[mapSelected];
                    MapItem chosenItem = MapFind(mapSelected);
                    // The offset keeps the grabbed point under the pointer: an item at (3, 2)
                    // pressed at (3.5, 1.5) gives an offset of (−0.5, 0.5), so the item does not
                    // jump to the cursor.
                    mapDragOffset = (chosenItem == null ? chosen.origin : new Vector2(chosenItem.x, chosenItem.y)) - world;
                    mapDragging = true;
                    mapMessage = "드래그로 이동 · 아래 버튼으로 크기 / 삭제 · R 울타리 회전";
                }
            }
            at = MapSnap(world + mapDragOffset);
            // A drag moves the item only to valid spots; when the snapped target is blocked the
            // item stays at its last valid position. Habitats must also pass the stricter
            // CanPlaceRegion test.
            if (mapDragging && mapSelected != null && mapGroups.TryGetValue(mapSelected, out MapGroup selected) && CanPlaceMap(at, mapSelected) && (selected.kind < 7 || CanPlaceRegion(at)))
            {
                MapItem item = EditMapItem(selected); item.x = at.x; item.y = at.y; ApplyMapGroup(selected);
            }
        }
        /// <summary>
        /// Shows the active brush as a translucent preview sprite, creating the preview object on
        /// first use and reusing it afterwards.
        /// </summary>
        private void UpdateMapGhost(Vector2 at)
        {
            if (mapGhost == null) mapGhost = new GameObject("Map placement preview", typeof(SpriteRenderer));
            mapGhost.SetActive(true); SpriteRenderer ghost = mapGhost.GetComponent<SpriteRenderer>();
            // Brushes 7 and up show a disc, 6 a wall sprite with a square fallback, 0 and 1 tree
            // sprites, 4 a cottage, and the rest a plain square.
            ghost.sprite = mapBrush >= 7 ? disc : mapBrush == 6 ? (dungeonWallSprite != null ? dungeonWallSprite : square) : mapBrush < 2 ? VillageSprite(mapBrush == 0 ? "woodland-oak" : "woodland-birch", null) : mapBrush == 4 ? VillageSprite("village-cottage", null) : square;
            mapGhost.transform.position = at;
            // Sprites are scaled by dividing a target size by their own bounds, so trees stand 2.9
            // units tall, the cottage 3.1 and the wall 2.3 wide whatever their pixel size; the 6×6
            // disc matches the habitat clearing made in RegisterMonsterRegion.
            mapGhost.transform.localScale = mapBrush >= 7 ? new Vector3(6f, 6f, 1f) : mapBrush == 6 ? Vector3.one * (2.3f / ghost.sprite.bounds.size.x) : mapBrush < 2 || mapBrush == 4 ? Vector3.one * ((mapBrush == 4 ? 3.1f : 2.9f) / ghost.sprite.bounds.size.y) : mapBrush == 2 ? new Vector3(1.4f, 0.6f, 1f) : new Vector3(0.3f, 1.4f, 1f);
            // Green means CanPlaceMap accepts the spot (and CanPlaceRegion too for habitats), red
            // means a press there would be refused; order 700 draws it above the map.
            ghost.color = CanPlaceMap(at, null) && (mapBrush < 7 || CanPlaceRegion(at)) ? new Color(0.65f, 1f, 0.75f, 0.6f) : new Color(1f, 0.3f, 0.3f, 0.6f); ghost.sortingOrder = 700;
        }
        /// <summary>
        /// Converts a world point to GUI canvas units: Unity screen y grows upward and GUI y
        /// downward, so y is flipped against Screen.height before the canvas offset and scale are
        /// removed. With scale 1.5, zero offset and a 1200-pixel screen, screen point (600, 300)
        /// becomes (400, 600).
        /// </summary>
        private Vector2 MapScreen(Vector2 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            return new Vector2((screen.x - CanvasOffset.x) / CanvasScale, (Screen.height - screen.y - CanvasOffset.y) / CanvasScale);
        }
        private void MapMarker(Vector2 at, string caption, Color color)
        {
            Vector2 screen = MapScreen(at);
            // The visible range is a little inside the map area, so an 8-unit dot and the label
            // beneath it do not spill onto the bars.
            if (screen.x < 250f || screen.x > 1260f || screen.y < 90f || screen.y > 710f) return;
            Panel(new Rect(screen.x - 4f, screen.y - 4f, 8f, 8f), color);
            GUI.Label(new Rect(screen.x - 65f, screen.y + 8f, 130f, 24f), caption, new GUIStyle(small) { alignment = TextAnchor.MiddleCenter, normal = { textColor = color } });
        }
        private void DrawMapEditor()
        {
            // Grid lines run every 2 world units across the map bounds; each is clipped to the map
            // area between y 72 and 732, and its length is clamped at zero when it lies wholly off
            // screen.
            for (int x = -(int)MapHalfWidth; x <= MapHalfWidth; x += 2)
            {
                Vector2 bottom = MapScreen(new Vector2(x, -MapHalfHeight)), top = MapScreen(new Vector2(x, MapHalfHeight));
                if (bottom.x > 248f && bottom.x < 1280f) Panel(new Rect(bottom.x, Mathf.Max(72f, top.y), 1f, Mathf.Max(0f, Mathf.Min(732f, bottom.y) - Mathf.Max(72f, top.y))), new Color(1f, 1f, 1f, 0.1f));
            }
            for (int y = -(int)MapHalfHeight; y <= MapHalfHeight; y += 2)
            {
                Vector2 left = MapScreen(new Vector2(-MapHalfWidth, y)), right = MapScreen(new Vector2(MapHalfWidth, y));
                if (left.y > 72f && left.y < 732f) Panel(new Rect(Mathf.Max(248f, left.x), left.y, Mathf.Max(0f, Mathf.Min(1280f, right.x) - Mathf.Max(248f, left.x)), 1f), new Color(1f, 1f, 1f, 0.1f));
            }
            // Negative door ids mark the player's own house; other ids index HouseNames.
            foreach (HouseDoor door in houseDoors) MapMarker(door.at, door.id < 0 ? "내 집 입구" : HouseNames[door.id], mint);
            DrawMapRegions();
            MapMarker(GatePoint, "던전 이동 통로", cream); MapMarker(Vector2.zero, "마을 중심", cream);
            if (mapSelected != null && mapGroups.TryGetValue(mapSelected, out MapGroup chosen))
            {
                MapItem chosenItem = MapFind(mapSelected);
                MapMarker(chosenItem == null ? chosen.origin : new Vector2(chosenItem.x, chosenItem.y), "선택됨", Color.yellow);
            }
            // The top bar is painted after the grid and markers so it covers anything that
            // scrolled under it.
            Panel(new Rect(0f, 0f, 1280f, 72f), new Color(0.045f, 0.065f, 0.075f, 0.98f));
            Text(22f, 16f, 350f, dungeon ? GroveDungeons.Names[dungeonArea] + " " + room + "층 편집" : "마을 / 필드 편집", new GUIStyle(title) { fontSize = 18 });
            // All controls up to the matching reset below are disabled while the reset question is
            // open; the dialog's own buttons come after that reset, so they stay live.
            GUI.enabled = !mapResetQuestion;
            // Arrow buttons step the camera 3 units and clamp to the map half-size, the same
            // bounds that keyboard panning uses.
            if (GUI.Button(new Rect(320f, 12f, 52f, 48f), "←", button)) mapCamera.x = Mathf.Max(-MapHalfWidth, mapCamera.x - 3f);
            if (GUI.Button(new Rect(380f, 12f, 52f, 48f), "→", button)) mapCamera.x = Mathf.Min(MapHalfWidth, mapCamera.x + 3f);
            if (GUI.Button(new Rect(440f, 12f, 52f, 48f), "↑", button)) mapCamera.y = Mathf.Min(MapHalfHeight, mapCamera.y + 3f);
            if (GUI.Button(new Rect(500f, 12f, 52f, 48f), "↓", button)) mapCamera.y = Mathf.Max(-MapHalfHeight, mapCamera.y - 3f);
            if (GUI.Button(new Rect(570f, 12f, 65f, 48f), "확대", button)) Camera.main.orthographicSize = Mathf.Max(5f, Camera.main.orthographicSize - 1.5f);
            if (GUI.Button(new Rect(643f, 12f, 65f, 48f), "축소", button)) Camera.main.orthographicSize = Mathf.Min(17f, Camera.main.orthographicSize + 1.5f);
            Text(730f, 8f, 180f, CurrentMapLayout.width + " × " + CurrentMapLayout.height, small);
            if (GUI.Button(new Rect(730f, 32f, 82f, 34f), "가로 +20", button)) ExpandMap(true);
            if (GUI.Button(new Rect(820f, 32f, 82f, 34f), "세로 +10", button)) ExpandMap(false);
            if (GUI.Button(new Rect(920f, 12f, 160f, 48f), "저장하고 끝내기", button)) CloseMapEditor(true);
            if (GUI.Button(new Rect(1092f, 12f, 166f, 48f), "변경 취소하고 나가기", button)) CloseMapEditor(false);
            FantasyFrame(new Rect(0f, 72f, 240f, 660f));
            if (GUI.Button(new Rect(16f, 87f, 208f, 48f), mapBrush < 0 ? "● 선택 / 옮기기" : "선택 / 옮기기", button)) { mapBrush = -1; DestroyMapGhost(); }
            if (GUI.Button(new Rect(16f, 143f, 99f, 42f), "지형 / 소품", button)) mapCategory = 0;
            if (GUI.Button(new Rect(125f, 143f, 99f, 42f), "몬스터", button)) mapCategory = 1;
            // The monster category offers brushes 7–10; dungeon terrain leads with the wall brush
            // 6 and has no cottage 4.
            int[] brushes = mapCategory == 1 ? new[] { 7, 8, 9, 10 } : dungeon ? new[] { 6, 2, 3, 0, 1 } : new[] { 0, 1, 2, 3, 4 };
            for (int i = 0; i < brushes.Length; i++)
            {
                int brush = brushes[i];
                // Buttons sit 53 units apart from 193, so five of them end at 453, above the undo
                // button at 481; choosing a brush clears the selection.
                if (GUI.Button(new Rect(16f, 193 + i * 53, 208f, 48f), (mapBrush == brush ? "● " : "") + MapBrushNames[brush], button)) { mapBrush = brush; mapSelected = null; }
            }
            if (GUI.Button(new Rect(16f, 481f, 208f, 48f), "실행 취소", button)) UndoMap();
            if (GUI.Button(new Rect(16f, 537f, 208f, 48f), "저장한 배치 불러오기", button))
            {
                try
                {
                    // Any failure here, such as a missing file, bad JSON or a layout rejected by
                    // ValidMapLayout, lands in the catch and only changes the message.
                    VillageLayout loaded = JsonUtility.FromJson<VillageLayout>(File.ReadAllText(MapFile));
                    if (!ValidMapLayout(loaded)) throw new Exception("배치 형식 오류");
                    // The undo entry is pushed before the layout is replaced, so loading can be
                    // undone.
                    PushMapUndo(); CurrentMapLayout = loaded; RebuildEditedVillage(); mapSelected = null;
                    mapMessage = "저장한 배치를 불러왔습니다.";
                }
                catch (Exception) { mapMessage = "불러올 저장 배치가 없거나 파일이 올바르지 않습니다."; }
            }
            if (GUI.Button(new Rect(16f, 593f, 208f, 48f), "기본 맵으로 되돌리기", button)) mapResetQuestion = true;
            if (GUI.Button(new Rect(16f, 649f, 208f, 48f), "저장 폴더 열기", button)) Application.OpenURL(new Uri(Application.persistentDataPath).AbsoluteUri);
            Panel(new Rect(0f, 732f, 1280f, 68f), new Color(0.045f, 0.065f, 0.075f, 0.98f));
            Text(16f, 737f, 820f, mapMessage, small);
            Text(16f, 768f, 760f, "터치: 선택 후 끌기 · 위 버튼으로 화면 이동 / 확대 · PC: WASD / 휠 / Ctrl+Z", small);
            // The count controls share the rectangle that UpdateMapEditor excludes from map input
            // (x 265–538, y 680–724), so pressing them does not also pick or drag.
            if (mapSelected != null && mapGroups.TryGetValue(mapSelected, out MapGroup colonyGroup) && colonyGroup.kind >= 7)
            {
                // Before a habitat has a layout item of its own, the count shown is the number of
                // live members it was built with.
                MapItem colonyItem = MapFind(mapSelected); int count = colonyItem == null ? colonyGroup.members.Length : colonyItem.count;
                if (GUI.Button(new Rect(265f, 680f, 88f, 44f), "마릿수 −", button)) ChangeMapMonsterCount(-1);
                Text(360f, 688f, 95f, count + "마리", small);
                if (GUI.Button(new Rect(450f, 680f, 88f, 44f), "마릿수 +", button)) ChangeMapMonsterCount(1);
            }
            if (mapSelected != null)
            {
                if (GUI.Button(new Rect(835f, 744f, 80f, 48f), "작게", button)) AdjustMapSelection(-0.1f, false);
                if (GUI.Button(new Rect(923f, 744f, 80f, 48f), "크게", button)) AdjustMapSelection(0.1f, false);
                if (GUI.Button(new Rect(1011f, 744f, 80f, 48f), "회전", button)) AdjustMapSelection(0f, true);
                if (GUI.Button(new Rect(1099f, 744f, 150f, 48f), "선택 물건 삭제", button)) DeleteMapSelection();
            }
            GUI.enabled = true;
            if (mapResetQuestion)
            {
                FantasyFrame(new Rect(350f, 275f, 650f, 215f));
                Text(375f, 300f, 600f, "현재 맵을 기본 배치로 되돌릴까요?", title);
                Text(375f, 345f, 600f, "가구·아이템·퀘스트는 유지됩니다. 실행 취소도 가능합니다.", small);
                if (GUI.Button(new Rect(390f, 404f, 255f, 44f), "기본 배치로 되돌리기", button))
                {
                    PushMapUndo(); CurrentMapLayout = DefaultMapLayout(); mapSelected = null; RebuildEditedVillage(); mapResetQuestion = false;
                    mapMessage = "기본 배치입니다. 저장하고 끝내기를 누르면 적용됩니다.";
                }
                if (GUI.Button(new Rect(665f, 404f, 255f, 44f), "계속 편집", button)) mapResetQuestion = false;
            }
        }
        /// <summary>
        /// Keys per-floor dungeon layouts by area and room number.
        /// </summary>
        private string FloorLayoutKey { get { return dungeonArea + ":" + room; } }
        private VillageLayout DefaultMapLayout()
        {
            if (!dungeon) return new VillageLayout();
            // The village default relies on VillageLayout's own field defaults; dungeon floors
            // start at 80×44, matching the 40 and 22 half-sizes used during party play.
            return new VillageLayout { width = 80, height = 44 };
        }
        /// <summary>
        /// For dungeons the layout is loaded once per floor key and then served from
        /// dungeonLayouts, so later reads return the same cached object.
        /// </summary>
        private VillageLayout CurrentMapLayout
        {
            get
            {
                if (!dungeon) return villageLayout;
                if (!dungeonLayouts.TryGetValue(FloorLayoutKey, out VillageLayout layout))
                {
                    layout = DefaultMapLayout();
                    try
                    {
                        // A saved layout replaces the default only when it parses and passes
                        // ValidMapLayout; read errors are logged and the default is kept and
                        // cached.
                        if (File.Exists(MapFile)) { VillageLayout saved = JsonUtility.FromJson<VillageLayout>(File.ReadAllText(MapFile)); if (ValidMapLayout(saved)) layout = saved; }
                    }
                    catch (Exception ex) { Debug.LogWarning("던전 맵 읽기 실패: " + ex.Message); }
                    dungeonLayouts[FloorLayoutKey] = layout;
                }
                return layout;
            }
            set
            {
                if (dungeon) { dungeonLayouts[FloorLayoutKey] = value; return; }
                villageLayout = value;
            }
        }
        /// <summary>
        /// During party play the bounds are fixed at 40 by 22 whatever the layout says.
        /// </summary>
        private float MapHalfWidth { get { return PartyPlaying ? 40f : CurrentMapLayout.width * 0.5f; } }
        private float MapHalfHeight { get { return PartyPlaying ? 22f : CurrentMapLayout.height * 0.5f; } }
        private void ExpandMap(bool horizontal)
        {
            // The limit is checked before PushMapUndo, so a refused expansion leaves no undo
            // entry.
            if ((horizontal && CurrentMapLayout.width >= 180) || (!horizontal && CurrentMapLayout.height >= 100)) { mapMessage = "최대 크기입니다: 가로 180 · 세로 100"; return; }
            PushMapUndo();
            // Width grows by 20 and height by 10, capped at 180 and 100; for example a width of
            // 170 becomes 180.
            if (horizontal) CurrentMapLayout.width = Mathf.Min(180, CurrentMapLayout.width + 20);
            else CurrentMapLayout.height = Mathf.Min(100, CurrentMapLayout.height + 10);
            RebuildEditedVillage();
            mapMessage = "실제 이동 공간이 확장됐습니다. 새 공간에 지형과 서식지를 배치하세요.";
        }
        /// <summary>
        /// Hashes a habitat key into a colony number: seed 17, each char folded in as value × 31 +
        /// c, with int overflow wrapping in the default unchecked context. The mask keeps 30
        /// non-negative bits, so results run from 10000 upward; key "a" gives 17 × 31 + 97 = 624,
        /// so 10624. RebuildMapWorld relies on habitat colonies being at least 10000.
        /// </summary>
        private static int RegionNumber(string key)
        {
            int value = 17;
            foreach (char c in key) value = value * 31 + c;
            return 10000 + (value & 0x3fffffff);
        }
        private void RegisterMonsterRegion(string key, int kind, Vector2 center, Enemy[] members)
        {
            // The scenery and obstacle counts taken before the clearing is added are passed to
            // RegisterMapGroup as the start of this group's parts.
            int firstPart = scenery.Count; int firstBlock = obstacles.Count;
            GameObject clearing = Shape("Monster habitat", disc, center, new Vector2(6f, 6f), new Color(0.8f, 0.35f, 0.15f, 0.18f), -1970); scenery.Add(clearing);
            RegisterMapGroup(key, kind, center, firstPart, firstBlock);
            if (!mapGroups.TryGetValue(key, out MapGroup group)) return;
            // Each member's home is recorded as it stood at registration time.
            group.members = members; group.memberHomes = new Vector2[members.Length];
            for (int i = 0; i < members.Length; i++) group.memberHomes[i] = members[i].home;
            // The clearing disc is an editor aid, shown only while editing.
            clearing.SetActive(mapEditing);
        }
        private void CreateMapMonsterRegion(MapItem item)
        {
            // Kinds 7–10 become species 0–3, in the order of the character names below, and the
            // count is held to 1–8 whatever the layout holds.
            int kind = item.kind - 7; int count = Mathf.Clamp(item.count, 1, 8); Vector2 center = new Vector2(item.x, item.y); Enemy[] made = new Enemy[count]; int colony = RegionNumber(item.key);
            for (int i = 0; i < count; i++)
            {
                // Members are spaced evenly on a circle of radius 2.1; with a count of 4 they sit
                // at 0°, 90°, 180° and 270° around the centre.
                float angle = i * Mathf.PI * 2f / count; Vector2 pos = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 2.1f;
                // Hit points are 10 for kind 3, 3 for kind 0 and 5 otherwise, plus 2 per room in a
                // dungeon, so a kind 1 enemy in room 3 gets 11; cooldowns start 0.2 s apart so
                // members do not all act together.
                Enemy e = new Enemy { mapSpawned = true, spawnSlot = i, colony = colony, position = pos, home = pos, kind = kind, species = kind, heavy = kind == 3, hp = (kind == 3 ? 10 : kind == 0 ? 3 : 5) + (dungeon ? room * 2 : 0), cooldown = 1f + i * 0.2f };
                e.maxHp = e.hp; e.body = Character(new[] { "Slime", "Goblin", "Shadow wolf", "Stone golem" }[kind], pos, Color.white, false); e.body.transform.localScale = Vector3.one * EnemyScale(e);
                e.warning = Shape("Habitat attack warning", disc, pos, Vector2.one, Color.clear, 5); e.warning.SetActive(false);
                enemies.Add(e); made[i] = e;
            }
            RegisterMonsterRegion(item.key, item.kind, center, made);
        }
        private bool CanPlaceRegion(Vector2 at)
        {
            // Habitats keep 4 units from every map edge.
            if (Mathf.Abs(at.x) > MapHalfWidth - 4f || Mathf.Abs(at.y) > MapHalfHeight - 4f) return false;
            // In the village a central block (|x| < 24, −22 < y < 16) is closed to habitats.
            if (!dungeon && Mathf.Abs(at.x) < 24f && at.y > -22f && at.y < 16f) return false;
            // Habitats stay 5 units from the gate and, in dungeons, from (−37, 0), the start cell
            // used by MapRoutesReachable.
            if (Vector2.Distance(at, GatePoint) < 5f || (dungeon && Vector2.Distance(at, new Vector2(-37f, 0f)) < 5f))
                return false;
            foreach (Discovery found in discoveries) if (Vector2.Distance(at, found.at) < 4f) return false;
            return true;
        }
        private void ShowMapRegions(bool show)
        {
            // Only habitat parts are toggled; a habitat whose layout item is hidden stays off even
            // when showing, while one with no item counts as not hidden.
            foreach (MapGroup group in mapGroups.Values) if (group.kind >= 7) foreach (GameObject part in group.parts) if (part != null) part.SetActive(show && !(MapFind(group.key)?.hidden ?? false));
        }
        private void DrawMapRegions()
        {
            foreach (MapGroup group in mapGroups.Values) if (group.kind >= 7)
            {
                MapItem item = MapFind(group.key); if (item != null && item.hidden) continue;
                // Habitat labels give the brush name and the member count, taken from the layout
                // item when one exists.
                MapMarker(item == null ? group.origin : new Vector2(item.x, item.y), MapBrushNames[group.kind] + " · " + (item == null ? group.members.Length : item.count), new Color(1f, 0.65f, 0.3f));
            }
        }
        private void ChangeMapMonsterCount(int delta)
        {
            if (mapSelected == null || !mapGroups.TryGetValue(mapSelected, out MapGroup group) || group.kind < 7) return;
            PushMapUndo(); MapItem item = MapFind(group.key);
            // A habitat that has no layout item yet gets one seeded with its live member count, so
            // the step applies to the real number.
            if (item == null) { item = EditMapItem(group); item.count = group.members.Length; }
            // The selection key is kept across the rebuild and put back afterwards, so the habitat
            // stays selected.
            item.count = Mathf.Clamp(item.count + delta, 1, 8); string selected = mapSelected; RebuildEditedVillage(); mapSelected = selected;
        }
        /// <summary>
        /// Makes built-in habitats follow their layout items: added items are skipped, hidden ones
        /// lose their enemies, and changed counts are rebuilt from scratch.
        /// </summary>
        private void ApplyBaseRegionCounts()
        {
            foreach (MapItem item in CurrentMapLayout.items)
                if (!item.added && item.kind >= 7 && mapGroups.TryGetValue(item.key, out MapGroup group))
                {
                    // A hidden habitat keeps its clearing parts; only its enemies are removed and
                    // destroyed.
                    if (item.hidden) { foreach (Enemy e in group.members) { enemies.Remove(e); if (e.body != null) { e.body.SetActive(false); Destroy(e.body); } if (e.warning != null) Destroy(e.warning); } }
                    else if (group.members.Length != item.count)
                    {
                        foreach (Enemy e in group.members) { enemies.Remove(e); if (e.body != null) { e.body.SetActive(false); Destroy(e.body); } if (e.warning != null) Destroy(e.warning); }
                        // The old group must be removed from mapGroups before
                        // CreateMapMonsterRegion registers the same key again.
                        foreach (GameObject part in group.parts) { scenery.Remove(part); part.SetActive(false); Destroy(part); } mapGroups.Remove(item.key);
                        CreateMapMonsterRegion(item);
                    }
                }
        }

        /// <summary>
        /// Colony plus spawn slot names an enemy in a way that survives a rebuild, which creates
        /// new Enemy objects.
        /// </summary>
        private string MapEnemyKey(Enemy enemy) { return enemy.colony + ":" + enemy.spawnSlot; }
        /// <summary>
        /// Rebuilds the current area after an edit without resetting play state: hit points are
        /// snapshotted by enemy key, drops and discovery counters are set aside, and all are put
        /// back after EnterRoom or Village runs.
        /// </summary>
        private void RebuildMapWorld()
        {
            Dictionary<string, int> liveMonsterHp = new Dictionary<string, int>();
            foreach (Enemy enemy in enemies) liveMonsterHp[MapEnemyKey(enemy)] = enemy.hp;
            List<Drop> loose = new List<Drop>(drops); drops.Clear(); int oldFound = roomDiscoveries; bool oldReward = roomRewarded;
            bool wasDungeon = dungeon; if (wasDungeon) EnterRoom(); else Village();
            // Walks backward so RemoveAt does not skip entries.
            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                Enemy enemy = enemies[i]; int oldHp;
                // A matching enemy keeps the lower of its new and old hit points, so a rebuild
                // never heals damage.
                if (liveMonsterHp.TryGetValue(MapEnemyKey(enemy), out oldHp)) enemy.hp = Mathf.Min(enemy.hp, oldHp);
                else if (wasDungeon && enemy.colony < 10000) { enemy.body.SetActive(false); Destroy(enemy.body); Destroy(enemy.warning); enemies.RemoveAt(i); }
            }
            drops.AddRange(loose);
            if (wasDungeon) { roomDiscoveries = oldFound; roomRewarded = oldReward; foreach (Discovery found in discoveries) UpdateDiscoveryAppearance(found); }
        }
        private bool MapRoutesReachable()
        {
            if (!dungeon) return true;
            // The grid covers every integer cell from −half to +half on each axis, shifted by half
            // into array indices.
            int halfWidth = (int)MapHalfWidth,halfHeight = (int)MapHalfHeight,w = halfWidth*2+1,h = halfHeight*2+1; bool[,] closed = new bool[w,h];
            // Closes each cell within 1.1 of an obstacle point, searched in a 5×5 patch around it:
            // an obstacle at (3.4, 0) closes (3, 0), (4, 0) and (3, ±1), at about 1.08, but not
            // (2, 0), at 1.4.
            foreach (Vector2 o in obstacles) { int ox = Mathf.RoundToInt(o.x), oy = Mathf.RoundToInt(o.y); for (int x=ox-2;x<=ox+2;x++) for(int y=oy-2;y<=oy+2;y++) if(x>=-halfWidth&&x<=halfWidth&&y>=-halfHeight&&y<=halfHeight&&Vector2.Distance(new Vector2(x,y),o)<1.1f) closed[x+halfWidth,y+halfHeight]=true; }
            // The player's own cell stays open: the player may stand nearer a wall than 1.1.
            closed[Mathf.RoundToInt(position.x)+halfWidth,Mathf.RoundToInt(position.y)+halfHeight]=false;
            // Breadth-first search over four-way steps from the fixed entry cell (−37, 0);
            // reached.Add doubles as the visited check.
            HashSet<Vector2Int> reached=new HashSet<Vector2Int>(); Queue<Vector2Int> queue=new Queue<Vector2Int>(); Vector2Int start=new Vector2Int(-37,0);
            if(closed[start.x+halfWidth,start.y+halfHeight]) return false;
            queue.Enqueue(start); reached.Add(start);
            while(queue.Count>0)
            {
                Vector2Int cell=queue.Dequeue();
                foreach(Vector2Int step in new[]{Vector2Int.left,Vector2Int.right,Vector2Int.up,Vector2Int.down})
                {
                    Vector2Int next=cell+step;
                    if(next.x>=-halfWidth&&next.x<=halfWidth&&next.y>=-halfHeight&&next.y<=halfHeight&&!closed[next.x+halfWidth,next.y+halfHeight]&&reached.Add(next)) queue.Enqueue(next);
                }
            }
            // The floor is valid only when the cell (38, 0), the player's cell, every discovery
            // and every enemy home are all reached from the entry.
            if(!reached.Contains(new Vector2Int(38,0)) || !reached.Contains(Vector2Int.RoundToInt(position))) return false;
            foreach (Discovery found in discoveries) if (!reached.Contains(Vector2Int.RoundToInt(found.at))) return false;
            foreach (Enemy enemy in enemies) if (!reached.Contains(Vector2Int.RoundToInt(enemy.home))) return false;
            return true;
        }

        /// <summary>
        /// Stage 5 needs bit value 1 and stage 9 bit value 4 of the dungeon-clear bit field; stages
        /// outside 0–9 never report ready.
        /// </summary>
        private bool CommissionReady()
        {
            switch (progress.commissionStage)
            {
                case 0: return progress.homeLocated;
                case 1: return progress.personalHome >= 1;
                case 2: return progress.garden >= 1;
                case 3: return progress.totalHarvest >= 1;
                case 4: return progress.homeFurniture.Count >= 3;
                case 5: return (progress.dungeonClears & 1) != 0;
                case 6: return progress.weaponTier >= 2;
                case 7: return progress.totalHarvest >= 12;
                case 8: return progress.personalHome >= 3;
                case 9: return (progress.dungeonClears & 4) != 0;
                default: return false;
            }
        }
    }
}
