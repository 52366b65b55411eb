/*
 * Runs the estate building menu, player defeat and revival, enemy attack visuals, the combat HUD,
 * villager conversations with quest offers, and the cooperative save connection for one partial
 * MonoBehaviour. Menu and conversation handlers change fields on the shared `progress` object and
 * call `Save()` after each change they keep. The IMGUI draw methods read the same fields each
 * frame on a fixed 1280×800 canvas. `CanvasPoint` maps world positions onto that canvas for the
 * enemy health bars and floating damage numbers. The cooperative path connects first, and only
 * then replaces `progress` with a snapshot from the server or the local cache. `MarkCoopSave`
 * records unsent edits that the next connection checks against the server revision.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Handles one building-menu entry. Choices 0, 1 and 2 build or upgrade the home, warehouse
        /// and garden. Choice 3 enters the home, or shows where it will stand. Choice 4 moves the
        /// player to the first garden plot. Choice 5 closes the menu.
        /// </summary>
        private void BuildingAction(int choice)
        {
            if (choice == 5) { buildingMenu = false; return; }
            if (choice == 3)
            {
                // With no home built yet, the menu closes and the player leaves any interior. The
                // view focuses on estate slot 0 so the player sees where the home will go.
                if (progress.personalHome == 0) { buildingMenu = false; if (insideHome) LeaveHome(); FocusEstate(0); Tell("여기가 내 집을 지을 자리입니다. 마을 건설에서 내 집을 선택하세요."); return; }
                EnterHome(0); return;
            }
            if (choice == 4)
            {
                // The menu stays open with a message, so the player can build the garden from the
                // same screen.
                if (progress.garden == 0) { buildMessage = "텃밭을 먼저 지어 주세요."; return; }
                buildingMenu = false;
                if (insideHome) LeaveHome();
                // The player is placed 0.7 units below plot 0. Both the tracked `position` and the
                // transform are set so they agree at once.
                position = PlotPoint(0) + Vector2.down * 0.7f;
                player.transform.position = position;
                Tell("밭에서 씨앗을 심고 물을 주세요. R / LB로 씨앗을 고릅니다.");
                return;
            }
            // Only choices 0–2 reach this point. Any value other than 0 or 1 reads and upgrades
            // the garden.
            int level = choice == 0 ? progress.personalHome : choice == 1 ? progress.warehouse : progress.garden;
            if (level >= 3) { buildMessage = "최대 단계까지 확장했습니다."; return; }
            // Cost rises with the current level: level 0 needs 8 wood and 10 coins, level 1 needs
            // 14 and 20, and level 2 needs 20 and 30.
            int cost = 8 + level * 6, price = 10 + level * 10;
            // Both resources are checked before either is spent, so a failed upgrade leaves the
            // stock untouched.
            if (progress.wood < cost || progress.gold < price) { buildMessage = "나무 " + cost + " · 동전 " + price + "이 필요합니다."; return; }
            progress.wood -= cost; progress.gold -= price;
            if (choice == 0) progress.personalHome++; else if (choice == 1) progress.warehouse++; else progress.garden++;
            // The interior state is captured before rebuilding, because `Village()` changes the
            // scene the player is in.
            bool wasInside = insideHome; int room = homeRoom;
            // Upgrading the home from inside re-enters the same room, so the new rooms appear. Any
            // other upgrade drops the player back to the village and focuses the built slot.
            if (wasInside && choice == 0) EnterHome(room);
            else { if (wasInside) insideHome = false; Village(); FocusEstate(choice); }
            buildingMenu = false; interior = false;
            // The message uses the `level` value from before the upgrade to choose "built" or
            // "expanded". Example: a warehouse going to level 2 shows a death-loss reduction of 20
            // points.
            buildMessage = (choice == 0 ? "내 집" : choice == 1 ? "창고" : "텃밭") + (level == 0 ? " 건설 완료" : " 확장 완료") + " · " + (choice == 0 ? progress.personalHome + "개 방 · 들어가서 가구 배치 가능" : choice == 1 ? "사망 시 자원 손실 " + (progress.warehouse * 10) + "%p 감소" : FarmCapacity + "칸 · 씨앗 심기와 물주기 가능");
            Tell(buildMessage);
            Save();
        }

        private void BuildPlayerEstate()
        {
            BuildEstatePlots();
            // The cottage is drawn larger with each home level. At level 3 its size is 3.6 + 0.54
            // = 4.14.
            if (progress.personalHome > 0) Cottage(HomePoint, 3.6f + progress.personalHome * 0.18f, true, -1);
            if (progress.warehouse > 0) ArtProp(5, new Vector2(19, -5), 2.6f);
            RefreshFarm();
        }

        /// <summary>
        /// Draws the build menu. The three upgrade buttons and the three action buttons share
        /// `buildSelection` indices 0–5, matching the choices in `BuildingAction`.
        /// </summary>
        private void DrawBuilding()
        {
            FantasyFrame(new Rect(770, 88, 490, 642));
            Text(792, 102, 440, "무엇을 지을까요?", new GUIStyle(title) { fontSize = 25 });
            Text(792, 148, 440, "나무 " + progress.wood + " · 동전 " + progress.gold, small);
            string[] labels = { "내 집", "창고", "텃밭" };
            int[] levels = { progress.personalHome, progress.warehouse, progress.garden };
            string[] details = { "직접 들어가 사는 집 · 거실 → 침실 → 작업실", "자원 보호 시설 · 사망 시 자원 손실 감소", "직접 농사 · 16 → 32 → 48칸" };
            for (int i = 0; i < 3; i++)
            {
                int level = levels[i];
                string action = level == 0 ? "짓기" : level < 3 ? "확장" : "최대 확장 완료";
                // These costs repeat the formula in `BuildingAction`, so the two must be changed
                // together.
                string cost = level < 3 ? "나무 " + (8 + level * 6) + " · 동전 " + (10 + level * 10) : "3단계 완료";
                if (GUI.Button(new Rect(792, 190 + i * 108, 444, 48), (buildSelection == i ? "▶ " : "") + labels[i] + " " + action + "  " + level + "/3", button))
                { buildSelection = i; BuildingAction(i); }
                Text(800, 241 + i * 108, 430, cost + "\n" + details[i], new GUIStyle(small) { fontSize = 13 });
            }
            string[] actions = { progress.personalHome > 0 ? "내 집 들어가기" : "내 집 건설 위치 보기", "텃밭으로 이동", "닫기" };
            for (int i = 0; i < 3; i++)
                if (GUI.Button(new Rect(792, 518 + i * 41, 444, 35), (buildSelection == i + 3 ? "▶ " : "") + actions[i], button))
                { buildSelection = i + 3; BuildingAction(i + 3); }
            Text(792, 648, 444, buildMessage, new GUIStyle(small) { fontSize = 13, wordWrap = true });
            Text(792, 701, 444, controls.MenuHelp, new GUIStyle(small) { fontSize = 12 });
        }

        /// <summary>
        /// Runs once per defeat. Resources are lost only on nonzero difficulty. The loss is 75% on
        /// difficulty 2 and 50% otherwise, minus 10 points per warehouse level, never below zero.
        /// Example: difficulty 1 with warehouse 3 gives 0.2, so 17 food loses ceil(3.4) = 4. Gold
        /// is not affected.
        /// </summary>
        private void BeginDefeat() { if (defeated) return; defeated = true; defeatedAt = Time.unscaledTime; health = 0; dash = 0; slashTime = 0; slash.SetActive(false); if (Difficulty > 0) { float lossFraction = Mathf.Max(0, (Difficulty == 2 ? 0.75f : 0.5f) - progress.warehouse * 0.1f); progress.food -= Mathf.CeilToInt(progress.food * lossFraction); progress.wood -= Mathf.CeilToInt(progress.wood * lossFraction); } Save(); sound.Play("death"); }
        /// <summary>
        /// Grants 2 seconds of invincibility after returning to the village. Mana is refilled to
        /// its maximum.
        /// </summary>
        private void Revive() { if (!defeated) return; defeated = false; Village(); mana = GroveGrowth.MaxMana(progress); invincible = 2f; player.transform.rotation = Quaternion.identity; Tell("마을에서 회복했어. 다시 준비해서 출발하자."); }
        private void DrawDefeat()
        {
            Panel(new Rect(0, 0, 1280, 800), new Color(.025f, .025f, .04f, .82f));
            FantasyFrame(new Rect(290, 195, 700, 365));
            Text(450, 235, 600, "쓰러졌습니다", title);
            Text(340, 325, 680, "정령들이 당신을 마을로 데려다줄 거예요.", label);
            Text(340, 375, 680, DefeatLoss, small);
            // The revive button appears only after 0.8 seconds of unscaled time. This keeps a held
            // input from skipping the defeat screen, and the timer still runs if `Time.timeScale`
            // is zero.
            if (Time.unscaledTime - defeatedAt > .8f && GUI.Button(new Rect(440, 460, 400, 60), "마을에서 다시 일어나기", button)) Revive();
        }
        /// <summary>
        /// Species 1 throws spears in the village. In a dungeon it throws spears only if it was
        /// placed by the map.
        /// </summary>
        private bool IsRangedGoblin(Enemy e) { return (!dungeon || e.mapSpawned) && e.species == 1; }
        private IEnumerator GoblinSpear(Vector2 origin, Vector2 target)
        {
            // The ranged enemy visibly releases the spear; damage follows the
            // travelling object so dodging its path is meaningful.
            Vector2 direction = (target - origin).normalized; GameObject spear = Shape("Goblin thrown spear", triangle, origin, new Vector2(.13f, .55f), new Color(.85f, .75f, .45f), 190); scenery.Add(spear);
            // The triangle sprite points up by default, so 90° is subtracted to line it up with
            // the flight direction.
            spear.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90);
            // The spear flies at 7 units per second for 1.2 seconds, so its reach is at most 8.4
            // units.
            float life = 1.2f; Vector2 previous = origin;
            while (life > 0 && spear != null)
            {
                if (defeated) { Destroy(spear); yield break; }
                // While `QuickVisible` is false the spear holds still, and its remaining life is
                // not used up.
                if (!QuickVisible) { yield return null; continue; }
                // Frame time is capped at 0.05 s so a long hitch cannot move the spear more than 0.35
                // units in one jump or end its 1.2 s life early.
                float deltaTime = Mathf.Min(Time.deltaTime, .05f); life -= deltaTime; Vector2 at = previous + direction * deltaTime * 7f;
                // Damage follows the travelling spear before it is moved,
                // so a nearby approach cannot be skipped between frames.
                Vector2 segment = at - previous;
                // Projects the player onto this frame's path to find the nearest point. Example: a
                // path from (0,0) to (0.35,0) with the player at (0.2,0.3) gives 0.07/0.1225 ≈
                // 0.57. The nearest point is then (0.2,0), 0.3 away, which counts as a hit.
                float segmentFraction = segment.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(position - previous, segment) / segment.sqrMagnitude) : 0;
                // A hit passes `Hurt` the point one unit back along the flight direction from the
                // player.
                if (Vector2.Distance(position, previous + segment * segmentFraction) < .4f) { Hurt(position - direction); Destroy(spear); yield break; }
                previous = at;
                spear.transform.position = previous; yield return null;
            }
            if (spear != null) Destroy(spear);
        }
        private void MonsterAttackEffect(Enemy e)
        {
            // Ranged goblins throw a spear instead of the melee effects below.
            if (IsRangedGoblin(e)) { sound.Play("swish"); StartCoroutine(GoblinSpear(e.position, e.target)); return; }
            Vector2 at = e.target; Color colour = e.kind == 0 ? new Color(.4f, .9f, .75f) : e.heavy ? new Color(.9f, .7f, .4f) : new Color(.9f, .95f, 1);
            sound.Play(e.heavy ? "stomp" : e.kind == 0 ? "splash" : "swish");
            // Heavy and kind-0 enemies show a burst at the target. Heavy ones get a larger burst
            // with more pieces.
            if (e.heavy || e.kind == 0) { SpawnImpact(at, colour, e.heavy ? .65f : .38f, e.heavy ? 12 : 7); return; }
            Vector2 direction = e.attackDirection, across = Vector2.Perpendicular(direction);
            // Kind-2 enemies draw three stacked slash arcs; other kinds draw one.
            for (int line = 0; line < (e.kind == 2 ? 3 : 1); line++)
            {
                var arc = new GameObject("Monster slash", typeof(LineRenderer)); var render = arc.GetComponent<LineRenderer>(); render.material = new Material(Shader.Find("Sprites/Default")); render.useWorldSpace = true;
                render.positionCount = 9; render.startWidth = .09f; render.endWidth = .015f; render.startColor = colour; render.endColor = Color.clear; render.sortingOrder = 195;
                // Each arc spans 1.5 units across the attack direction and bows 0.45 units forward
                // at its middle. Arcs are offset by (line − 1) × 0.18, so a single arc sits 0.18
                // back and a triple spans −0.18 to +0.18.
                for (int i = 0; i < 9; i++) { float t = i / 8f; render.SetPosition(i, at + across * (t - .5f) * 1.5f + direction * (Mathf.Sin(t * Mathf.PI) * .45f + (line - 1) * .18f)); }
                arc.AddComponent<GroveSpark>().Initialize(Vector2.zero, .24f);
            }
        }
        private void UpdateCombatNumbers(float deltaTime)
        {
            // Iterates backwards so that `RemoveAt` does not skip the entry after a removed one.
            // Numbers rise at 0.9 units per second.
            for (int i = combatNumbers.Count - 1; i >= 0; i--)
            { combatNumbers[i].life -= deltaTime; combatNumbers[i].at += Vector2.up * deltaTime * .9f; if (combatNumbers[i].life <= 0) combatNumbers.RemoveAt(i); }
        }
        private Vector2 CanvasPoint(Vector2 at)
        { Vector3 screen = Camera.main.WorldToScreenPoint(at); return new Vector2((screen.x - CanvasOffset.x) / CanvasScale, (Screen.height - screen.y - CanvasOffset.y) / CanvasScale); }

        private void ToggleMonsterHealth() { progress.hideMonsterHealth = !progress.hideMonsterHealth; Save(); }

        private void OrnateBar(Rect rect, float fraction, Color color, string caption)
        {
            Panel(new Rect(rect.x - 2, rect.y - 2, rect.width + 4, rect.height + 4), new Color(.34f, .31f, .23f));
            Panel(rect, new Color(.035f, .045f, .055f));
            float filled = (rect.width - 4) * Mathf.Clamp01(fraction);
            for (int slice = 0; slice < 10; slice++)
            {
                // Brightness follows a sine curve over the ten slices: the middle rows get the
                // full colour and the top and bottom rows get 48% of it.
                Color tone = Color.Lerp(color * .48f, color, Mathf.Sin(slice / 9f * Mathf.PI)); tone.a = 1;
                // Each slice is one pixel taller than its share, so rounding cannot leave gaps
                // between slices.
                Panel(new Rect(rect.x + 2, rect.y + 2 + slice * (rect.height - 4) / 10, filled, (rect.height - 4) / 10f + 1), tone);
            }
            Panel(new Rect(rect.x + 3, rect.y + 3, Mathf.Max(0, filled - 2), 1), new Color(1, 1, .85f, .3f));
            var style = new GUIStyle(small) { fontSize = 14, alignment = TextAnchor.MiddleCenter }; style.normal.textColor = new Color(.96f, .93f, .84f);
            GUI.Label(rect, caption, style);
        }
        private void MonsterHealthBar(Rect rect, float fraction, Color frame, bool preparing)
        {
            Panel(new Rect(rect.x - 2, rect.y - 2, rect.width + 4, rect.height + 5), new Color(0, 0, 0, .4f));
            Panel(new Rect(rect.x - 1, rect.y - 1, rect.width + 2, rect.height + 2), frame);
            Panel(rect, new Color(.055f, .04f, .045f, .96f));
            float filled = (rect.width - 2) * Mathf.Clamp01(fraction);
            // A monster that is winding up an attack gets an orange fill instead of dark red.
            Color blood = preparing ? new Color(.82f, .38f, .19f) : new Color(.65f, .15f, .2f);
            Panel(new Rect(rect.x + 1, rect.y + 1, filled, rect.height - 2), blood);
            Panel(new Rect(rect.x + 1, rect.y + 1, filled, 1), Color.Lerp(blood, new Color(1, .83f, .67f), .45f));
            Panel(new Rect(rect.x + 1, rect.yMax - 2, filled, 1), blood * .65f);
            Panel(new Rect(rect.x - 3, rect.y + 1, 2, rect.height - 2), frame);
            Panel(new Rect(rect.xMax + 1, rect.y + 1, 2, rect.height - 2), frame);
        }

        private void DrawCombatHud()
        {
            OrnateBar(new Rect(248, 12, 174, 22), (float)health / GroveGrowth.MaxHealth(progress), new Color(.72f, .13f, .19f), "체력  " + health + " / " + GroveGrowth.MaxHealth(progress));
            // The guard bar is hidden inside the home. Its caption shows, in order of priority: no
            // shield equipped, shield recovering, guarding, or the input hint for the current
            // device.
            if (!insideHome)
                OrnateBar(new Rect(445, 45, 200, 14), guardEnergy/100f, new Color(.48f, .69f, .7f), !progress.shieldEquipped?"방패 미장착":guardBroken>0?"방패 회복 중":guarding?"방어 중":controls.UsingPad?"LT / L2 · 방패":"F 길게 · 방패");
            foreach (Enemy e in enemies)
            {
                Vector2 point = CanvasPoint(e.position + Vector2.up * (EnemyScale(e) * 1.4f + .47f));
                // Bars are drawn only when their anchor falls inside the canvas and between y 80
                // and 744.
                if (!progress.hideMonsterHealth && point.x > 0 && point.x < 1280 && point.y > 80 && point.y < 744)
                {
                    // Bosses get 90-pixel bars; rare or evolved enemies get 68-pixel bars; others
                    // get 54-pixel bars.
                    float width = e.boss ? 90 : e.rare || e.evolved ? 68 : 54; Color frame = e.boss ? new Color(.78f,.61f,.3f) : e.rare || e.evolved ? new Color(.6f,.4f,.74f) : new Color(.38f,.35f,.3f);
                    MonsterHealthBar(new Rect(point.x - width / 2, point.y, width, e.boss ? 9 : 6), (float)e.hp / e.maxHp, frame, e.windup > 0);
                }
            }
            // The detail panel is shown only while the inspected monster is alive and still in
            // `enemies`. The panel is 38 pixels tall without a bar and 57 pixels with one.
            if (inspectedMonster != null && inspectedMonster.hp > 0 && enemies.Contains(inspectedMonster))
            { Enemy monster = inspectedMonster; Panel(new Rect(410, 84, 460, progress.hideMonsterHealth ? 38 : 57), new Color(.035f, .045f, .065f, .94f)); var nameStyle = new GUIStyle(label) { alignment = TextAnchor.MiddleCenter }; GUI.Label(new Rect(428, 87, 424, 30), MonsterName(monster), nameStyle); if (!progress.hideMonsterHealth) MonsterHealthBar(new Rect(428, 126, 424, 8), (float)monster.hp / monster.maxHp, monster.boss ? new Color(.78f,.61f,.3f) : monster.rare ? new Color(.6f,.4f,.74f) : new Color(.38f,.35f,.3f), monster.windup > 0); }
            var floating = new GUIStyle(label) { fontSize = 25, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            // Alpha is life × 3, so each number fades out during its last third of a second.
            foreach (CombatNumber number in combatNumbers)
            { Vector2 point = CanvasPoint(number.at); floating.normal.textColor = new Color(1, .9f, .58f, Mathf.Clamp01(number.life * 3)); GUI.Label(new Rect(point.x - 35, point.y - 30, 70, 38), number.amount.ToString(), floating); }
        }
        private void BeginConversation(string name, string question, string reply, int npc)
        {
            // Clears any resident story and quest offer left from the previous conversation before
            // opening this one.
            residentStoryId = -1; residentStoryPages = null; pendingQuest = false; questChoice = 0;
            conversationName = name; conversationQuestion = question; conversationReply = reply; conversationNpc = npc; conversationStep = 0; conversationOpen = true; noticeTime = 0; context = "";
        }
        private void TalkToLeader()
        {
            // `Talk` receives a JSON copy of `progress`. Any change it makes while building this
            // preview reply lands on a throwaway object.
            var quest = GroveProgression.Talk(JsonUtility.FromJson<Progress>(JsonUtility.ToJson(progress)));
            BeginConversation("마을 대표", "마을에 필요한 일이 있을까요?", quest, 0);
            // A quest is offered or reported at stage 0, at stage 2, or from stage 4 onward while
            // `storyQuest` is 0 or 2.
            pendingQuest = progress.questStage == 0 || progress.questStage == 2 || (progress.questStage >= 4 && (progress.storyQuest == 0 || progress.storyQuest == 2));
            questReport = progress.questStage == 2 || (progress.questStage >= 4 && progress.storyQuest == 2);
            if (pendingQuest && !questReport) conversationReply += progress.questStage == 0 ? "\n보상: 나무 6 · 동전 12" : "\n보상: 동전 30 · 주문서 2 · 루비 1";
            // When reporting, the reply is replaced with a reward prompt rather than having reward
            // text appended.
            if (questReport) conversationReply = progress.questStage == 2 ? "목수를 무사히 구했구나! 보상을 받을래?\n나무 6 · 동전 12" : "기록 세 조각을 모두 모았구나! 보상을 받을래?\n동전 30 · 주문서 2 · 루비 1";
        }
        private void ChooseQuest(bool accept)
        {
            if (!pendingQuest) return;
            pendingQuest = false;
            // Accepting runs `Talk` on the live `progress`, so its changes are kept and then
            // saved. Declining leaves `progress` as it was.
            if (accept) { conversationReply = GroveProgression.Talk(progress); Save(); }
            else conversationReply = "알겠어. 준비가 되면 다시 찾아와 줘.";
        }
        private void AdvanceConversation()
        {
            if (residentStoryId >= 0) { AdvanceResidentStory(); return; }
            // Step 0 shows the player's question and step 1 shows the reply. Advancing past the
            // reply closes the conversation.
            if (conversationStep == 0) { conversationStep = 1; return; }
            conversationOpen = false;
        }
        private void UpdateConversation()
        {
            // Pausing or cancelling closes the conversation and drops any open quest offer without
            // choosing.
            if (controls.Pause || controls.Cancel) { conversationOpen = false; pendingQuest = false; return; }
            if (pendingQuest && conversationStep == 1)
            {
                Vector2 move = controls.Move;
                if (move.magnitude < .3f) menuAxisHeld = false;
                // The choice flips once when the stick passes 0.6. It rearms only after the stick
                // drops below 0.3, so holding it does not flip every frame. With two options, any
                // direction switches between accept (0) and decline (1).
                if (move.magnitude > .6f && !menuAxisHeld) { questChoice = 1 - questChoice; menuAxisHeld = true; }
                if (controls.Interact || controls.Confirm) { ChooseQuest(questChoice == 0); return; }
            }
            else if (controls.Interact || controls.Confirm) AdvanceConversation();
        }
        private void DrawPortrait(Rect rect, Sprite sprite, bool active)
        {
            Panel(rect, active ? new Color(.27f, .29f, .21f) : new Color(.07f, .09f, .1f));
            if (sprite == null) return;
            Rect s = sprite.rect; GUI.color = active ? Color.white : new Color(.5f, .53f, .55f);
            // Texture coordinates start at the bottom, so starting v at 28% of the sprite's height
            // crops off the lower 28% and keeps the upper 72%.
            GUI.DrawTextureWithTexCoords(new Rect(rect.x + 10, rect.y + 8, rect.width - 20, rect.height - 16), sprite.texture, new Rect(s.x / sprite.texture.width, (s.y + s.height * .28f) / sprite.texture.height, s.width / sprite.texture.width, s.height * .72f / sprite.texture.height));
            // Resets the global GUI tint so later controls are not dimmed.
            GUI.color = Color.white;
        }
        private void DrawConversation()
        {
            Panel(new Rect(0, 112, 1280, 578), new Color(.01f, .02f, .03f, .25f));
            WorldPlaque(new Rect(40, 425, 1200, 325));
            // In a resident story, odd pages are the player's lines.
            bool playerSpeaking = conversationStep == 0 || (residentStoryId >= 0 && residentStoryPage % 2 == 1);
            DrawPortrait(new Rect(65, 450, 185, 225), art.Sprites[0], playerSpeaking);
            DrawPortrait(new Rect(1030, 450, 185, 225), art.Villagers[conversationNpc], !playerSpeaking);
            Text(85, 687, 160, "주인공", label); Text(1045, 687, 170, conversationName, label);
            Text(285, 452, 710, playerSpeaking ? "주인공" : conversationName, title);
            GUI.Label(new Rect(285, 505, 700, 150), residentStoryId >= 0 && conversationStep > 0 ? residentStoryPages[residentStoryPage] : playerSpeaking ? conversationQuestion : conversationReply, new GUIStyle(label) { fontSize = 21, wordWrap = true });
            if (pendingQuest && !playerSpeaking)
            { if (GUI.Button(new Rect(570, 677, 200, 48), (questChoice == 0 ? "▶ " : "") + (questReport ? "보상 받기" : "수락"), button)) ChooseQuest(true);
              if (GUI.Button(new Rect(790, 677, 200, 48), (questChoice == 1 ? "▶ " : "") + (questReport ? "다음에" : "거절"), button)) ChooseQuest(false); }
            else if (GUI.Button(new Rect(800, 677, 190, 48), residentStoryId >= 0 ? (conversationStep == 0 || residentStoryPage < residentStoryPages.Length - 1 ? "계속" : "대화 마치기") : playerSpeaking ? "계속" : "대화 마치기", button)) AdvanceConversation();
            // The story counter shows 0 before the first page, then page + 1 out of 3.
            Text(285, 725, 700, residentStoryId >= 0 ? residentStoryTitle + " · " + (conversationStep == 0 ? 0 : residentStoryPage + 1) + " / 3" : controls.MenuHelp, small);
        }

        /// <summary>
        /// In cooperative mode this is the same PlayerPrefs key that `ConnectCoop` writes the
        /// cooperative snapshot cache to.
        /// </summary>
        private string ActiveSaveKey => coopActive ? "Yubelonia.Coop.v1.cache" : SaveKey;
        // Deterministic screenshot hook for verifying the 20-slot UI without
        // contacting or modifying the persistent cooperative world.
        public void PreviewCoopStorage()
        {
            combatPreview = true;
            coopMenu = true;
            coopActive = true;
            // Member 0 uses the reply's own id, so it appears as the local player among the 20
            // slots.
            var reply = new CoopReply{ code = "PREVIEW", id = "self", members = new CoopMember[20] };
            for (int i = 0; i < reply.members.Length; i++)
                reply.members[i] = new CoopMember{ id = i == 0 ? "self" : "test" + i, name = "모험가 " + (i + 1), slot = i };
            coopState = reply;
        }
        private void OpenCoop()
        {
            // Cooperative storage opens only from the village, outside a party, a dungeon, the
            // home, and the map editor.
            if (PartyActive || dungeon || insideHome || mapEditing) { Tell("마을로 돌아와 협동 저장을 열어 주세요."); return; }
            coopName = PlayerPrefs.GetString("Yubelonia.Coop.v1.name", "모험가");
            coopCode = PlayerPrefs.GetString("Yubelonia.Coop.v1.code", "");
            coopMenu = true;
        }
        private void EnsureCoopKey()
        {
            if (coopKey.Length > 0) return;
            coopKey = PlayerPrefs.GetString("Yubelonia.Coop.v1.key", "");
            // A stored key is reused only if it has exactly 64 characters. Two GUIDs in "N" format
            // give 32 hex characters each.
            if (coopKey.Length != 64)
            {
                coopKey = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("Yubelonia.Coop.v1.key", coopKey);
                // The new key is written to disk right away, so the same identity is sent on later
                // runs.
                PlayerPrefs.Save();
            }
        }
        private async Task<CoopReply> CoopSend(CoopRequest request)
        {
            request.key = coopKey;
            using var body = new StringContent(JsonUtility.ToJson(request), Encoding.UTF8, "application/json");
            // The server address can be overridden with the `EMBERGROVE_COOP_URL` environment
            // variable.
            using var response = await coopHttp.PostAsync(Environment.GetEnvironmentVariable("EMBERGROVE_COOP_URL") ?? "https://games.example/yubelonia/api/coop", body);
            string text = await response.Content.ReadAsStringAsync();
            // Replies longer than 600000 characters are rejected before JSON parsing.
            if (text.Length > 600000) throw new Exception("저장 응답이 너무 큽니다.");
            var reply = JsonUtility.FromJson<CoopReply>(text);
            // A reply that does not parse or is not marked ok becomes an exception. Its message is
            // the server's error text or a generic prompt.
            if (reply == null || !reply.ok) throw new Exception(reply?.error ?? "서버 응답을 확인해 주세요.");
            return reply;
        }
        private async void ConnectCoop(string op)
        {
            // `coopBusy` stops overlapping connections. This async void method can be called again
            // while a request is still in flight.
            if (coopBusy) return;
            coopBusy = true; coopMessage = "개인 저장을 확인하고 있어요…"; EnsureCoopKey();
            try
            {
                CoopReply reply = await CoopSend(new CoopRequest { op = op, name = coopName, code = coopCode.Trim().ToUpperInvariant() });
                // A request stored as pending is sent after the connect call. Its reply, with its
                // revision, replaces the connect reply.
                string pending = PlayerPrefs.GetString("Yubelonia.Coop.v1.pending", "");
                if (pending.Length > 0)
                {
                    reply = await CoopSend(JsonUtility.FromJson<CoopRequest>(pending));
                    PlayerPrefs.SetInt("Yubelonia.Coop.v1.revision", reply.revision);
                    PlayerPrefs.DeleteKey("Yubelonia.Coop.v1.pending");
                    PlayerPrefs.Save();
                }
                bool unsent = PlayerPrefs.GetInt("Yubelonia.Coop.v1.dirty", 0) == 1;
                string activeSnapshot = reply.snapshot;
                if (unsent)
                {
                    // Unsent local edits are used only if they were based on the revision the
                    // server now reports. Otherwise the connection stops with a conflict message
                    // and the local cache is left as it is.
                    if (PlayerPrefs.GetInt("Yubelonia.Coop.v1.revision", -1) != reply.revision)
                        throw new Exception("서버와 로컬 저장이 달라 자동으로 덮어쓰지 않았어요. 미전송 저장은 이 Mac에 보존됩니다.");
                    activeSnapshot = PlayerPrefs.GetString("Yubelonia.Coop.v1.cache", activeSnapshot);
                }
                // A snapshot that does not parse falls back to a fresh `Progress`, then is
                // normalized.
                Progress loaded = JsonUtility.FromJson<Progress>(activeSnapshot) ?? new Progress();
                GroveProgression.Normalize(loaded);
                // `Save` runs while `coopActive` and `progress` still hold their values from
                // before the connection.
                Save();
                coopActive = true;
                coopConflict = false; coopState = reply; coopRevision = reply.revision; progress = loaded; coopDirty = unsent;
                // The chosen snapshot and revision become the new local cache. The server's name
                // and code are kept for the next `OpenCoop`.
                PlayerPrefs.SetString("Yubelonia.Coop.v1.cache", activeSnapshot); PlayerPrefs.SetInt("Yubelonia.Coop.v1.revision", reply.revision);
                PlayerPrefs.SetString("Yubelonia.Coop.v1.name", reply.name); PlayerPrefs.SetString("Yubelonia.Coop.v1.code", reply.code); PlayerPrefs.Save();
                startScreen = storyOpen = paused = defeated = false; Village();
                coopMessage = "개인 집 · 농장 · 소지품을 불러왔어요.";
                // Sets the first scheduled cooperative save for 3 seconds from now.
                coopNextSave = Time.unscaledTime + 3f;
            }
            catch (Exception exception)
            {
                // Network failures and timeouts get a fixed message; any other exception shows its
                // own message.
                coopMessage = exception is HttpRequestException || exception is TaskCanceledException
                    ? "연결되지 않았어요. 이 Mac의 미전송 저장은 보존됩니다."
                    : exception.Message;
            }
            finally { coopBusy = false; }
        }
        private void MarkCoopSave()
        {
            if (!coopActive) return;
            // Stores the dirty flag together with the revision the edits are based on.
            // `ConnectCoop` compares that revision with the server's on the next connection.
            coopDirty = true; PlayerPrefs.SetInt("Yubelonia.Coop.v1.dirty", 1); PlayerPrefs.SetInt("Yubelonia.Coop.v1.revision", coopRevision);
        }
    }
}
