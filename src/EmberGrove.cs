/*
 * Runs the game's per-frame logic and its inventory, kitchen and pause menus. Update polls input
 * and co-op first, then checks a fixed priority ladder of modal states: co-op menu, party, map
 * editor, door transition, book, defeat, start screen, shops, menus, pause and home. The first
 * active state handles the frame and returns. Only when none is active does it run the open-world
 * step: timers, movement, attack, enemies, hunger, pickups and interaction. The inventory and
 * kitchen screens share one foodSelection index, which UpdateFoodMenu moves, UseInventory or
 * KitchenAction act on, and DrawFoodMenu or DrawInventory render. menuAxisHeld is shared by every
 * menu so a held stick steps only once.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        void Update()
        {
            // Input is polled before any branch so every handler below reads this frame's presses,
            // and co-op is pumped even while a menu owns the frame.
            controls.Poll();
            PumpCoop();
            if (coopMenu)
            {
                // While coopBusy is set, Cancel and Pause cannot close the co-op menu.
                if (!coopBusy && (controls.Cancel || controls.Pause))
                    coopMenu = false;
                // Returning here keeps every later handler from reading this frame's input while
                // the co-op menu is up.
                return;
            }
            if (PartyActive || partyMenu)
            {
                UpdateParty();
                return;
            }
            // The party screen opens on P or the gamepad select button only when none of the
            // listed overlays or modes is active.
            if (!startScreen && !dungeon && !insideHome && !conversationOpen && !paused && !foodMenu && !storyOpen && !mapEditing &&
                ((Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame) || (Gamepad.current != null && Gamepad.current.selectButton.wasPressedThisFrame))) { OpenParty(); return; }
            if (mapEditing) { UpdateMapEditor(); return; }
            // F2 opens the map editor only when QuickVisible is set and the player is outside the
            // home.
            if (QuickVisible && !insideHome && Keyboard.current != null && Keyboard.current.f2Key.wasPressedThisFrame) { OpenMapEditor(); return; }
            // During a door transition everything below is skipped, including the door visuals and
            // the health clamp.
            if (doorTransition) return;
            UpdateDoorVisuals();
            // Keeps health at or below the current MaxHealth(progress) every frame; for example,
            // health 10 with a max of 8 becomes 8.
            health = Mathf.Min(health, GroveGrowth.MaxHealth(progress));
            if (bookOpen) { UpdateBook(); return; }
            // Tab opens book page 0 whenever QuickVisible is set. The left stick press only opens
            // it in a dungeon, at home, or when the position is not FarmGround.
            if (QuickVisible &&
                ((Keyboard.current != null && Keyboard.current.tabKey.wasPressedThisFrame) ||
                 (Gamepad.current != null && Gamepad.current.leftStickButton.wasPressedThisFrame &&
                  (dungeon || insideHome || !FarmGround(position))))) { OpenBook(0); return; }
            if (!QuickVisible) guarding = false;
            // The boss flag passed to the theme is true only in a dungeon where at least one enemy
            // is both a boss and aggro.
            sound.Theme(dungeon, WildField, defeated, insideHome, dungeon && enemies.Exists(delegate(Enemy e) { return e.boss && e.aggro; }), dungeonArea);
            // hurtFlash counts down on unscaled time, so it still fades while the time scale is
            // zero.
            hurtFlash = Mathf.Max(0f, hurtFlash - Time.unscaledDeltaTime);
            if (defeated)
            {
                // Presses in the first 0.8 s after defeatedAt are ignored, so a button still held
                // from combat does not revive at once.
                if (Time.unscaledTime - defeatedAt > 0.8f && (controls.Confirm || controls.Interact)) Revive();
                return;
            }
            if (startScreen) { UpdateStartScreen(); return; }
            if (marketOpen) { UpdateMarket(); return; }
            if (buildingMenu) { UpdateBuilding(); return; }
            if (conversationOpen) { UpdateConversation(); return; }
            if (storyOpen)
            {
                if (controls.Cancel || controls.Pause) CloseStory();
                else if (controls.Confirm || controls.Interact) AdvanceStory();
                return;
            }
            // A disconnected controller forces pause and repeats the message on every frame until
            // Disconnected clears.
            if (controls.Disconnected)
            {
                paused = true;
                Tell("패드 연결이 끊겼어. 다시 연결하거나 키보드로 계속할 수 있어.");
                return;
            }
            if (dungeonMenu || forgeMenu) { UpdateDungeonMenu(); return; }
            if (growthMenu) { UpdateGrowth(); return; }
            // menuAxisHeld is set on open so a stick already tilted does not move the selection
            // until it drops below 0.3.
            if (controls.Growth && !paused && !foodMenu) { growthMenu = true; menuAxisHeld = true; return; }
            if (foodMenu) { UpdateFoodMenu(); return; }
            // Home decorating is handled before the inventory and pause checks, so those keys are
            // not read here while decorating.
            if (insideHome && decorating && !paused) { UpdateHome(); return; }
            if (controls.Inventory && !paused)
            {
                // Opening the inventory always starts on the plain grid (kitchenMenu false) at
                // index 0, with any pending enchant confirmation cleared.
                foodMenu = true; kitchenMenu = false; foodSelection = 0; menuAxisHeld = true; foodMessage = ""; enchantConfirm = false;
                return;
            }
            if (controls.Pause)
            {
                paused = !paused;
                menuSelection = 0;
                menuAxisHeld = true;
                return;
            }
            if (paused) { UpdatePauseMenu(); return; }
            if (insideHome) { UpdateHome(); return; }
            UpdateEstateGuide();

            UpdateFarm();
            UpdateDiscoveryRespawn();
            PollQuickItems();
            var pointer = Mouse.current;
            // On the surface, a left click within 1.6 world units of GatePoint opens the dungeon
            // menu instead of running the world step.
            if (!dungeon && pointer != null && pointer.leftButton.wasPressedThisFrame &&
                Vector2.Distance((Vector2)Camera.main.ScreenToWorldPoint(pointer.position.ReadValue()), GatePoint) < 1.6f)
            {
                dungeonMenu = true; dungeonChoice = 0; menuAxisHeld = true;
                dungeonMessage = "";
                return;
            }
            // Simulation time is zero during a hit pause and is otherwise capped at 0.05 s. A 0.1
            // s frame therefore advances only 0.05 s, which limits how far a long frame can move
            // things.
            float delta = Time.unscaledTime < hitPauseUntil ? 0f : Mathf.Min(Time.deltaTime, 0.05f);
            UpdateShield(delta);
            UpdateMagic(delta);
            // These timers keep counting below zero; the code only tests them with <= 0 or > 0.
            invincible -= delta; dash -= delta; dashCooldown -= delta; attackCooldown -= delta; noticeTime -= delta; slashTime -= delta;
            UpdateCombatNumbers(delta);

            Vector2 move = controls.Move;
            // facing is frozen while a dash runs, so the dash keeps its starting direction.
            if (move != Vector2.zero && dash <= 0f) facing = move.normalized;
            if (controls.Dodge && dashCooldown <= 0f)
            {
                // Agility counts up to 20, shortening the cooldown by up to a factor of 1.5:
                // agility 20 gives 0.7 / 1.5 ≈ 0.47 s. Invincibility (0.28 s) outlasts the dash
                // itself (0.18 s).
                dash = 0.18f; dashCooldown = 0.7f / (1f + Mathf.Min(20, progress.agility) * 0.025f); invincible = 0.28f;
            }
            // Speed is 4.3 scaled by agility (capped at 20), boots and gem 3. Agility 10, boots 2
            // and gem 3 give 4.3 × (1 + 0.2 + 0.1 + 0.1) = 6.02. Guarding multiplies the result by
            // 0.42.
            float speed = 4.3f * (1f + Mathf.Min(20, progress.agility) * 0.02f + progress.boots * 0.05f + (GroveSockets.Gem(progress) == 3 ? 0.1f : 0f)) * (guarding ? 0.42f : 1f);
            // A dash ignores stick input and moves at a fixed 13 units per second along facing.
            Vector2 velocity = dash > 0f ? facing * 13f : move * speed;
            // WalkAround gets both the old position and the terrain-scaled target, and the result
            // is then clamped to the map bounds below.
            position = WalkAround(position, position + velocity * TerrainSpeed(position) * delta);
            position.x = Mathf.Clamp(position.x, -MapHalfWidth, MapHalfWidth);
            position.y = Mathf.Clamp(position.y, -MapHalfHeight, MapHalfHeight);
            player.transform.position = position;
            TerrainFootsteps(delta, move);
            player.transform.localScale = Vector3.one * (dash > 0f ? 0.8f : 1f);
            // Only child renderers named "Artwork" are tinted; this search runs every frame.
            foreach (var r in player.GetComponentsInChildren<SpriteRenderer>()) if (r.name == "Artwork")
            {
                Color c = hurtFlash > 0f ? new Color(1f, 0.55f, 0.35f) : Color.white;
                // The sprite is half transparent for as long as invincible is positive.
                c.a = invincible > 0f ? 0.5f : 1f;
                r.color = c;
            }

            // No attack starts while guarding or while the pointer is over the quick bar.
            if (!guarding && controls.Attack && attackCooldown <= 0f && !PointerOnQuickBar()) Attack();
            UpdateWeaponMotion(delta);

            UpdateEnemies(delta);
            // Hunger drains only outside dungeons, at 0.12 per simulated second, with a floor of
            // 0. For example, 6 reaches 0 after 50 s. Residents also only update on the surface.
            if (!dungeon)
            {
                progress.hunger = Mathf.Max(0f, progress.hunger - delta * 0.12f);
                UpdateResidents(Time.time);
            }
            DressLoot();

            // The loop runs backward so RemoveAt does not shift unvisited drops; the pickup radius
            // is 0.85 units.
            for (int i = drops.Count - 1; i >= 0; i--)
                if (Vector2.Distance(position, drops[i].position) < 0.85f)
                {
                    Collect(drops[i]);
                    Destroy(drops[i].body);
                    drops.RemoveAt(i);
                }

            // The hint is refreshed before Interact, so both see the same surroundings this frame.
            context = InteractionHint();
            if (controls.Interact) Interact();
        }

        /// <summary>
        /// True only on the surface within 2 units of VillagePoint(-5, 1); GroveCooking.Act
        /// receives it through FoodAction.
        /// </summary>
        bool AtKitchen { get { return !dungeon && Vector2.Distance(position, VillagePoint(-5f, 1f)) < 2f; } }

        void UpdateFoodMenu()
        {
            // Pause, Cancel or the inventory key close the menu, so the inventory key toggles it.
            if (controls.Pause || controls.Cancel || controls.Inventory) { foodMenu = false; return; }
            // From the kitchen, NextSpell swaps this menu for book page 1.
            if (kitchenMenu && controls.NextSpell) { foodMenu = false; OpenBook(1); return; }
            var axis = controls.Move;
            // Hysteresis: the stick must fall below 0.3 to re-arm and exceed 0.6 to step, so one
            // tilt moves the selection once.
            if (axis.magnitude < .3f) menuAxisHeld = false;
            if (axis.magnitude > .6f && !menuAxisHeld)
            {
                // Horizontal input steps by 1. Vertical input steps by a full row: 2 in the
                // two-column kitchen list and 6 in the six-column inventory grid. Up moves
                // backward.
                int delta = kitchenMenu ? (Mathf.Abs(axis.x) > Mathf.Abs(axis.y) ? (axis.x > 0 ? 1 : -1) : (axis.y > 0 ? -2 : 2)) :
                    (Mathf.Abs(axis.x) > Mathf.Abs(axis.y) ? (axis.x > 0 ? 1 : -1) : (axis.y > 0 ? -6 : 6));
                int options = kitchenMenu ? 10 : 24;
                // Adding options before the modulo keeps the index non-negative. In the inventory,
                // index 2 moved up gives (2 − 6 + 24) % 24 = 20; in the kitchen, index 0 moved up
                // gives (0 − 2 + 10) % 10 = 8.
                foodSelection = (foodSelection + delta + options) % options;
                menuAxisHeld = true; foodMessage = "";
                enchantConfirm = false;
            }
            if (controls.Confirm || controls.Interact)
            {
                if (kitchenMenu) KitchenAction(foodSelection); else UseInventory();
            }
        }

        /// <summary>
        /// foodSelection indexes the inventory grid. 22 is the shield, 21 the enchant scroll, 3 and
        /// 4 cooked meals, 5–8 weapons, 13 ore, 14 and 15 herb and potion, and 16–20 socket items.
        /// Other indices only show a message.
        /// </summary>
        void UseInventory()
        {
            if (foodSelection == 22)
            {
                if (progress.shieldOwned)
                {
                    // Toggling the shield always clears guarding, so an unequipped shield cannot
                    // stay raised.
                    progress.shieldEquipped = !progress.shieldEquipped; guarding = false;
                    foodMessage = progress.shieldEquipped ? "방패 장착 · F / LT / L2로 정면 방어" : "방패 해제";
                    Save();
                }
                return;
            }
            if (foodSelection == 21)
            {
                if (progress.scrolls < 1) { foodMessage = "무기 강화 주문서가 필요해."; return; }
                // The first confirm only previews and sets enchantConfirm; a second confirm rolls
                // with Random.value. Any selection change resets enchantConfirm, so the preview
                // must be repeated.
                if (!enchantConfirm) { enchantConfirm = true; foodMessage = GroveEnchant.Preview(progress); return; }
                enchantConfirm = false; foodMessage = GroveEnchant.Try(progress, UnityEngine.Random.value); Save();
                return;
            }
            // Indices 3 and 4 map to cooking actions 2 and 3, the same actions kitchen options 4
            // and 5 reach through KitchenAction.
            if (foodSelection == 3) { FoodAction(2); return; }
            if (foodSelection == 4) { FoodAction(3); return; }
            if (foodSelection >= 16 && foodSelection <= 20) { foodMessage = GroveSockets.Insert(progress, foodSelection - 16); Save(); return; }
            if (foodSelection >= 5 && foodSelection <= 8) { foodMessage = GroveEquipment.Select(progress, foodSelection - 5); Save(); return; }
            if (foodSelection == 13 && progress.ore > 0) { progress.ore--; progress.gold += 5; foodMessage = "철광석 1개 판매 · 동전 +5"; Save(); return; }
            if (foodSelection == 14 || foodSelection == 15)
            {
                bool potion = foodSelection == 15;
                // Stock and full health are both checked before anything is consumed, so nothing
                // is spent on a failed use.
                if ((potion ? progress.potions : progress.herbs) == 0) { foodMessage = "보유한 아이템이 없어."; return; }
                if (health >= GroveGrowth.MaxHealth(progress)) { foodMessage = "체력이 가득 차 있어."; return; }
                if (potion) progress.potions--; else progress.herbs--;
                // A herb heals 1 and a potion 6, capped at max: health 3 with max 8 and a potion
                // gives 8.
                health = Mathf.Min(GroveGrowth.MaxHealth(progress), health + (potion ? 6 : 1));
                foodMessage = "체력을 회복했어!"; Save();
                return;
            }
            foodMessage = foodSelection >= 9 && foodSelection <= 12 ? "획득한 가장 좋은 방어구가 자동 장착돼." : "요리 재료는 마을 식탁에서 사용할 수 있어.";
        }

        void FoodAction(int action)
        {
            // health is passed by ref so GroveCooking can change it directly; progress is saved
            // after every call, whatever the result.
            foodMessage = GroveCooking.Act(progress, action, AtKitchen, ref health);
            Save();
        }

        /// <summary>
        /// action matches the ten-entry options array in DrawFoodMenu: 0–1 add, 2 cook, 3 empty,
        /// 4–7 meals, 8 potion, 9 close.
        /// </summary>
        void KitchenAction(int action)
        {
            if (action == 8)
            {
                if (progress.herbs < 3) { foodMessage = "약초 3개가 필요해."; return; }
                // Three herbs become one potion.
                progress.herbs -= 3; progress.potions++; Save(); foodMessage = "회복 물약 완성!"; return;
            }
            if (action == 9) { foodMenu = false; return; }
            if (action == 0 || action == 1)
            {
                // The pot holds five items in total, and each count is capped by the stock owned.
                // Adding does not deduct stock; only the counts are recorded.
                if (potBerries + potMushrooms >= 5) { foodMessage = "한 번에 재료는 5개까지 담을 수 있어."; return; }
                if (action == 0 && potBerries < progress.food) potBerries++;
                else if (action == 1 && potMushrooms < progress.mushrooms) potMushrooms++;
                else { foodMessage = "이 재료가 더 필요해."; return; }
                foodMessage = "재료를 골랐어. 요리 시작을 눌러 줘.";
                return;
            }
            if (action == 2)
            {
                // Cook receives the pot counts, and the pot is reset afterwards whatever Cook
                // returns.
                foodMessage = GroveCooking.Cook(progress, potBerries, potMushrooms);
                potBerries = potMushrooms = 0; Save();
                return;
            }
            if (action == 3) { potBerries = potMushrooms = 0; foodMessage = "냄비를 비웠어. 재료는 소모되지 않았어."; return; }
            // Actions 4–7 become cooking actions 2–5; for example, option 4 becomes FoodAction(2).
            FoodAction(action - 2);
        }

        void DrawFoodMenu()
        {
            // Outside the kitchen the same menu state draws the inventory grid instead.
            if (!kitchenMenu) { DrawInventory(); return; }
            FantasyFrame(new Rect(155, 125, 970, 550));
            Text(190, 143, 600, "요리 냄비", title);
            if (GUI.Button(new Rect(820, 143, 260, 38), "농장 요리책 · R / LB", button)) { foodMenu = false; OpenBook(1); return; }
            Text(190, 188, 850, "재료를 최대 5개 골라 요리해 봐.   열매 " + progress.food + "   버섯 " + progress.mushrooms, label);
            for (int i = 0; i < 5; i++)
            {
                Rect slot = new Rect(190 + i * 70, 239, 62, 62);
                InventoryFrame(slot, new Color(.6f, .46f, .25f));
                // The first potBerries slots show icon 2 and the rest icon 10. With 2 berries and
                // 1 mushroom, slots 0–1 show berries, slot 2 a mushroom, and slots 3–4 stay empty.
                if (i < potBerries + potMushrooms) GUI.DrawTexture(new Rect(slot.x + 6, slot.y + 6, 50, 50), hudIcons.Textures[i < potBerries ? 2 : 10], ScaleMode.ScaleToFit);
            }
            // Any mushroom in the pot makes the predicted dish soup; otherwise it is the berry
            // dish.
            Text(570, 244, 510, potBerries + potMushrooms == 0 ? "빈 냄비 · 재료를 선택해 줘" : potMushrooms > 0 ? "예상 요리 · 버섯 수프" : "예상 요리 · 열매 구이", label);
            string[] options = {"열매 담기", "버섯 담기", "요리 시작", "재료 비우기", "열매 구이 먹기 (" + progress.berryMeals + ")", "버섯 수프 먹기 (" + progress.soups + ")", "주민에게 열매 구이 제공", "주민에게 수프 제공", "물약 제작 · 약초 3", "닫기"};
            // i % 2 picks the column and i / 2 the row, so this layout matches the ±2 vertical
            // step in UpdateFoodMenu. A click both selects and runs the action.
            for (int i = 0; i < 10; i++)
                if (GUI.Button(new Rect(190 + (i % 2) * 445, 312 + (i / 2) * 44, 425, 39), (foodSelection == i ? "▶ " : "") + options[i], button)) { foodSelection = i; KitchenAction(i); }
            Text(190, 551, 850, foodMessage.Length > 0 ? foodMessage : "열매만 넣으면 구이, 버섯을 넣으면 수프. 재료가 많으면 완성 수량도 늘어나.", small);
            Text(190, 608, 700, controls.MenuHelp, small);
            if (GUI.Button(new Rect(930, 603, 155, 42), "닫기", button)) foodMenu = false;
        }

        void InventoryFrame(Rect rect, Color border)
        {
            FantasyFrame(rect);
        }

        Color ItemGradeColor(int tier)
        {
            Color[] grade = { new Color(.55f, .58f, .61f), new Color(.3f, .72f, .42f), new Color(.3f, .57f, .95f), new Color(.7f, .38f, .93f), new Color(1f, .7f, .22f) };
            // The tier is clamped to 0–4, so any tier above 4 uses the last colour.
            return grade[Mathf.Clamp(tier, 0, 4)];
        }

        void GradeFrame(Rect rect, int tier, bool selected, bool owned)
        {
            // An owned item gets its grade colour on the outer edge and a 25% tint on the inset
            // panel; an unowned one gets dark grey at 4%.
            Color color = owned ? ItemGradeColor(tier) : new Color(.25f, .23f, .2f);
            Panel(rect, color);
            Panel(new Rect(rect.x + 2, rect.y + 2, rect.width - 4, rect.height - 4),
                Color.Lerp(new Color(.035f, .04f, .05f), color, owned ? .25f : .04f));
            if (selected)
            {
                // Selection is shown as white bars just above and below the cell.
                Panel(new Rect(rect.x - 3, rect.y - 3, rect.width + 6, 2), Color.white);
                Panel(new Rect(rect.x - 3, rect.yMax + 1, rect.width + 6, 2), Color.white);
            }
        }

        Texture2D InventoryTexture(int item, int icon)
        {
            if (item == 22) return ShieldTexture;
            if (item >= 5 && item <= 8)
                return hudIcons.Equipment(item - 5, GroveEquipment.Tier(progress, item - 5));
            if (item >= 9 && item <= 12)
                return hudIcons.Equipment(item - 5, GroveEquipment.ArmorTier(progress, item - 9));
            return hudIcons.Textures[icon];
        }

        /// <summary>
        /// Draws a worn-equipment figure beside a 6×4 grid whose cell indices are the same
        /// foodSelection values that UseInventory acts on.
        /// </summary>
        void DrawInventory()
        {
            Color border = new Color(.42f, .32f, .2f);
            Panel(new Rect(0, 112, 1280, 578), new Color(0, 0, 0, .72f));
            InventoryFrame(new Rect(80, 125, 1120, 550), border);
            Text(110, 143, 500, "소지품", title);
            ResourceCounter(950, 9, progress.gold.ToString(), "동전", 145);
            InventoryFrame(new Rect(105, 202, 225, 360), border); Text(128, 214, 185, "장착 장비", label);
            string[] wearNames = {GroveEquipment.Weapons[progress.weaponType], "투구", "갑옷", "신발", "장갑"};
            Color shadow = new Color(.2f, .19f, .17f);
            GUI.color = shadow; GUI.DrawTexture(new Rect(187, 258, 62, 66), disc.texture);
            GUI.DrawTexture(new Rect(170, 311, 96, 116), disc.texture);
            GUI.color = Color.white;
            Panel(new Rect(154, 329, 25, 90), shadow); Panel(new Rect(258, 329, 25, 90), shadow);
            Panel(new Rect(184, 405, 27, 82), shadow); Panel(new Rect(224, 405, 27, 82), shadow);
            // Order is weapon, helmet, chest, boots, gloves, matching wearNames and the loop index
            // below.
            Rect[] wear = { new Rect(116, 329, 48, 100), new Rect(191, 252, 54, 56), new Rect(187, 330, 62, 78),
                new Rect(194, 440, 48, 54), new Rect(271, 342, 48, 58) };
            GUIStyle wornLabel = new GUIStyle(small) { fontSize = 12, alignment = TextAnchor.MiddleCenter };
            for (int i = 0; i < 5; i++)
            {
                int tier = i == 0 ? progress.weaponTier : GroveEquipment.ArmorTier(progress, i - 1);
                // A worn weapon cell selects grid index 5 + weaponType and armor selects 9–12, so
                // clicking the figure targets the same item as the grid.
                int slot = i == 0 ? 5 + progress.weaponType : 8 + i;
                // The weapon slot always counts as owned; armor slots count as owned only at tier
                // above zero.
                bool owned = i == 0 || tier > 0;
                Rect r = wear[i];
                GradeFrame(r, tier, foodSelection == slot, owned);
                GUI.color = owned ? Color.white : new Color(1f, 1f, 1f, .17f);
                GUI.DrawTexture(new Rect(r.x + 5, r.y + 6, r.width - 10, r.height - 12),
                    hudIcons.Equipment(i == 0 ? progress.weaponType : i + 3, tier), ScaleMode.ScaleToFit);
                GUI.color = Color.white;
                GUI.Label(new Rect(r.x - 6, r.y - 21, r.width + 12, 20), i == 0 ? "무기" : wearNames[i], wornLabel);
                if (!owned) GUI.Label(new Rect(r.x, r.yMax - 20, r.width, 18), "빈 칸", wornLabel);
                else if (i == 0) GUI.Label(new Rect(r.x, r.yMax - 21, r.width, 18), "+" + GroveEnchant.Level(progress), wornLabel);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    foodSelection = slot; foodMessage = ""; enchantConfirm = false;
                }
            }
            Text(128, 511, 190, "공격력 " + GroveProgression.Damage(progress) + "  (+" + GroveEnchant.Level(progress) + ")", label);
            DrawShieldSlot();
            // icons, counts, names and detailsText each hold 23 entries for indices 0–22. Grid
            // cell 23 has no entry and is guarded by i < 23 and foodSelection < 23.
            int[] icons = {1, 2, 10, 11, 5, 8, 16, 17, 18, 12, 13, 14, 15, 19, 20, 21, 22, 24, 25, 23, 26, 27, 0};
            int[] counts = {progress.wood, progress.food, progress.mushrooms, progress.berryMeals, progress.soups,
                1, progress.axeTier > 0 ? 1 : 0, progress.spearTier > 0 ? 1 : 0, progress.daggerTier > 0 ? 1 : 0,
                progress.helmet > 0 ? 1 : 0, progress.chest > 0 ? 1 : 0, progress.boots > 0 ? 1 : 0, progress.gloves > 0 ? 1 : 0,
                progress.ore, progress.herbs, progress.potions, progress.rubies, progress.sapphires, progress.emeralds,
                progress.swiftRunes, progress.bountyRunes, progress.scrolls, progress.shieldOwned ? 1 : 0};
            string[] names = {"나무", "열매", "버섯", "열매 구이", "버섯 수프", "한손검", "도끼", "창", "단검", "투구", "갑옷", "신발", "장갑", "철광석", "약초", "회복 물약", "루비", "사파이어", "에메랄드", "신속 룬", "풍요 룬", "무기 강화 주문서", GroveEquipment.Material(progress.shieldTier) + " 방패"};
            string[] detailsText = {"건축 · 강화 재료", "요리 재료 · 열매 구이와 수프", "요리 재료 · 버섯 수프", "소모품 · 체력 2 회복", "소모품 · 체력 4 회복", "균형 잡힌 속도와 사거리",
                "느리고 강한 공격 · 피해 +2", "긴 사거리 · 3m", "빠른 연속 공격", GroveEquipment.ArmorEffect(progress, 0), GroveEquipment.ArmorEffect(progress, 1),
                GroveEquipment.ArmorEffect(progress, 2), GroveEquipment.ArmorEffect(progress, 3), "판매 재료 · 1개당 동전 5",
                "체력 +1 · 3개로 물약 제작", "체력 완전 회복", "무기 소켓 · 공격력 +1", "무기 소켓 · 방어 확률 +10%", "무기 소켓 · 이동 속도 +10%", "무기 소켓 · 공격 대기 -10%", "무기 소켓 · 처치 동전 +2",
                "현재 장착 무기에 사용 · 최대 +9", "정면 공격 방어 · 소모 " + GroveShieldItems.BlockCost(progress.shieldTier) + " · " + (progress.shieldEquipped ? "장착 중" : "미장착")};
            // The weapon names (5–8) are replaced with material-prefixed names based on each
            // weapon's current tier.
            for (int i = 0; i < 4; i++) names[5 + i] = GroveEquipment.Material(GroveEquipment.Tier(progress, i)) + " " + GroveEquipment.Weapons[i];
            for (int i = 0; i < 4; i++) names[9 + i] = GroveEquipment.ArmorTier(progress, i) == 0 ? GroveEquipment.Armor[i] :
                GroveEquipment.Material(GroveEquipment.ArmorTier(progress, i)) + " " + GroveEquipment.Armor[i];
            for (int i = 0; i < 24; i++)
            {
                Rect r = new Rect(355 + (i % 6) * 76, 211 + (i / 6) * 76, 70, 70);
                bool selected = foodSelection == i;
                // The frame tier comes from the item's real tier for the shield, weapons and
                // armor. Otherwise indices 19 and up get 3, gems 16–18 get 2, the potion (15) gets
                // 1, and the rest get 0.
                int tier = i == 22 ? progress.shieldTier :
                    i >= 5 && i <= 8 ? GroveEquipment.Tier(progress, i - 5) :
                    i >= 9 && i <= 12 ? GroveEquipment.ArmorTier(progress, i - 9) :
                    i >= 19 ? 3 : i >= 16 ? 2 : i == 15 ? 1 : 0;
                // A cell is drawn as owned only when its count is positive; cell 23 never is.
                GradeFrame(r, tier, selected, i < counts.Length && counts[i] > 0);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) {
                    foodSelection = i;
                    foodMessage = "";
                    enchantConfirm = false;
                }
                if (i < 23)
                {
                    GUI.color = counts[i] > 0 ? Color.white : new Color(1f, 1f, 1f, .22f);
                    GUI.DrawTexture(new Rect(r.x + 9, r.y + 5, 52, 52), InventoryTexture(i, icons[i]), ScaleMode.ScaleToFit);
                    GUI.color = Color.white;
                    Text(r.x + 42, r.y + 47, 60, "" + counts[i], small);
                }
            }
            Text(355, 520, 460, GroveSockets.GemName(GroveSockets.Gem(progress)), small);
            Text(355, 543, 460, GroveSockets.RuneName(GroveSockets.Rune(progress)), small);
            InventoryFrame(new Rect(835, 211, 340, 351), border);
            if (foodSelection < 23)
            {
                GUI.DrawTexture(new Rect(953, 228, 92, 92), InventoryTexture(foodSelection, icons[foodSelection]), ScaleMode.ScaleToFit);
                Text(855, 333, 300, names[foodSelection], label);
                Text(855, 379, 300, detailsText[foodSelection], small);
                Text(855, 415, 300, "보유  " + counts[foodSelection], small);
                if (foodSelection >= 5 && foodSelection <= 8)
                    Text(855, 439, 300, GroveEquipment.Material(GroveEquipment.Tier(progress, foodSelection - 5)) +
                        (progress.weaponType == foodSelection - 5 ? " · 장착 중" : ""), small);
                // The action button appears only for meals, weapons and indices 13–22, and it is
                // disabled when the count is zero.
                if (foodSelection == 3 || foodSelection == 4 || (foodSelection >= 5 && foodSelection <= 8) || foodSelection >= 13)
                {
                    GUI.enabled = counts[foodSelection] > 0;
                    if (GUI.Button(new Rect(855, 473, 300, 47), (foodSelection == 22 ? (progress.shieldEquipped ? "해제 · " : "장착 · ") :
                        foodSelection == 21 ? (enchantConfirm ? "강화 확정 · " : "강화 정보 · ") :
                        foodSelection >= 16 ? "소켓 장착 · " : foodSelection >= 5 && foodSelection <= 8 ? "장착 · " : foodSelection == 13 ? "판매 · " : "사용 · ") + controls.InteractLabel, button)) UseInventory();
                    GUI.enabled = true;
                }
            }
            else Text(855, 333, 300, "빈 칸", label);
            GUI.Label(new Rect(110, 575, 900, 48), foodMessage.Length > 0 ? foodMessage : "방향키 / 스틱으로 선택 · 확인 버튼으로 사용", new GUIStyle(small) { wordWrap = true });
            Text(110, 621, 850, controls.MenuHelp, small);
            if (GUI.Button(new Rect(1030, 610, 145, 42), "닫기", button)) foodMenu = false;
        }

        void UpdatePauseMenu()
        {
            float vertical = controls.Move.y;
            if (Mathf.Abs(vertical) < .3f) menuAxisHeld = false;
            // Six entries; moving up adds 5, which modulo 6 steps back by one, so 0 moving up
            // wraps to 5.
            if (Mathf.Abs(vertical) > .6f && !menuAxisHeld) { menuSelection = (menuSelection + (vertical > 0 ? 5 : 1)) % 6; menuAxisHeld = true; }
            if (controls.Cancel)
            {
                paused = false;
                return;
            }
            if (controls.Confirm)
            {
                // Entries are 0 resume, 1 save then resume, 2 story, 3 monster health toggle, 4
                // quit and 5 difficulty. Opening the story leaves paused set.
                if (menuSelection == 5) CycleDifficulty();
                else if (menuSelection == 4) QuitGame();
                else if (menuSelection == 3) ToggleMonsterHealth();
                else if (menuSelection == 2) { storyOpen = true; storyPage = 0; }
                else
                {
                    if (menuSelection == 1) { Save(); Tell("진행 상황을 저장했어."); }
                    paused = false;
                }
            }
        }

        void Attack()
        {
            sound.Play(new string[] {"sword", "axe", "spear", "dagger"}[progress.weaponType]);
            // The cooldown comes from the equipped weapon, and slashTime sets the slash display to
            // 0.13 s.
            attackCooldown = GroveEquipment.Cooldown(progress); slashTime = .13f;
            BeginWeaponMotion();
            Enemy nearest = null; float best = float.MaxValue;
            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                Enemy enemy = enemies[i];
                Vector2 diff = enemy.position - position;
                // An enemy is skipped when it is beyond weapon range, or when it is farther than
                // 0.65 and its direction has a dot product below 0.05 with facing, roughly more
                // than 87° off. Within 0.65 an enemy is hit from any side.
                if (diff.magnitude > GroveEquipment.Range(progress) || (diff.magnitude > .65f && Vector2.Dot(diff.normalized, facing) < .05f)) continue;
                if (diff.sqrMagnitude < best) { best = diff.sqrMagnitude; nearest = enemy; }
                // Every enemy that passes the test takes damage, not only the nearest one.
                DamageEnemy(enemy, GroveProgression.Damage(progress), diff.normalized, new Color(1f, .72f, .25f));
            }
            // The nearest enemy hit becomes the inspected monster only if it survived; otherwise
            // the inspected monster is cleared. With no hit it is left unchanged.
            if (nearest != null) inspectedMonster = nearest.hp > 0 ? nearest : null;
        }
    }
}
