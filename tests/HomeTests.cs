/*
 * Exercises the village home, farm, kitchen, cookbook, inventory, quick bar, growth screen, pause
 * menu and gamepad. Like the combat tests, it uses text commands sent through Game and checks
 * Screen and the saved Progress. The helpers enter the home, take one hit to lower health, turn
 * inventory cells into click positions, and read the held weapon object through reflection on
 * EngineHost. Two tests save Data and then load it into a new Game to check that furniture and
 * settings persist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using FarmPlot = EmberGrove.EmberGrove.FarmPlot;
using HomeFurniture = EmberGrove.EmberGrove.HomeFurniture;
using Progress = EmberGrove.EmberGrove.Progress;

namespace EmberGrove.Tests
{
    /// <summary>Home, farm, kitchen and cookbook, inventory and quick bar, growth, pause menu and gamepad.</summary>
    public class HomeTests
    {
        // The scene's "Equipped weapon" object, as GameObject.Find would give it.
        static GameObject HeldWeapon()
        {
            // Reflection reads the private static objects list of EngineHost. If that field is
            // renamed, GetValue fails and every test using this helper breaks.
            var objects = (List<GameObject>)typeof(EngineHost).GetField("objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // LastOrDefault takes the newest object with this name and skips destroyed entries
            // left as null. When none exists it returns null, and reading activeSelf on the result
            // then throws.
            return objects.LastOrDefault(o => o != null && o.name == "Equipped weapon");
        }

        /// <summary>
        /// The caller owns the returned Game and must dispose it, as the tests do with using.
        /// </summary>
        static Game InsideHome(Progress save)
        {
            var game = Game.Started(save);
            game.Press("마을 건설");
            game.Press("내 집 들어가기");
            return game;
        }

        // Walks up to the slime camp by the east fence until one strike lands.
        static void GetHit(Game game)
        {
            game.Do("hold w 30", "hold d 240");
            // The loop waits up to 30 × 10 frames for the first strike. The assert fails if none
            // lands.
            for (int i = 0; i < 30 && !game.Screen.Contains("체력  5 / 6"); i++) game.Do("frames 10");
            Assert.Contains("체력  5 / 6", game.Screen);
        }

        // A click on the inventory grid's cell i (six to a row).
        static string Cell(int i) => "click " + (390 + i % 6 * 76) + " " + (246 + i / 6 * 76);

        [Fact]
        public void HomeOpensItsRoomsByLevelTheBedRestoresAndTheDoorLeadsOut()
        {
            using var game = Game.Started(new Progress { storySeen = true, personalHome = 2, homeSchema = 1,
                homeFurniture = new List<HomeFurniture> { new HomeFurniture { kind = 1, room = 1, x = 1.5f, y = -2.5f } } });
            // A cast before entering costs 25 mana. Leaving the home later shows 100/100, which
            // checks the bed's refill.
            game.Do("rclick 800 400");
            Assert.Contains("마나  75 / 100", game.Screen);
            Assert.True(HeldWeapon().activeSelf);
            game.Press("마을 건설");
            game.Press("내 집 들어가기");
            Assert.Contains("내 집 · 거실", game.Screen);
            // The weapon object is hidden inside the home and shown again once the player is back
            // in the village.
            Assert.False(HeldWeapon().activeSelf);
            // personalHome 2 is expected to keep this room locked, while the bedroom opens.
            game.Do("hold w 100", "hold d 69", "press e");
            Assert.Contains("집을 확장하면 이 방이 열립니다.", game.Screen);
            game.Do("hold a 138", "press e");
            Assert.Contains("내 집 · 침실", game.Screen);
            game.Do("hold w 8", "press e");
            Assert.Contains("침대에서 쉬어 체력과 마나를 회복했습니다.", game.Screen);
            game.Do("hold s 8", "press e");
            Assert.Contains("내 집 · 거실", game.Screen);
            game.Do("press e");
            string screen = game.Screen;
            Assert.Contains("마을로 나왔습니다.", screen);
            Assert.Contains("마나  100 / 100", screen);
            Assert.True(HeldWeapon().activeSelf);
        }

        [Fact]
        public void DecoratingPlacesRotatesTintsRemovesAndKeepsTheFurniture()
        {
            string data;
            using (var game = InsideHome(new Progress { storySeen = true, personalHome = 1, homeSchema = 1, wood = 4, gold = 8 }))
            {
                game.Do("press r");
                Assert.Contains("[button • 침대]", game.Screen);
                game.Do("click 640 280");
                Assert.Contains("침대 배치 완료", game.Screen);
                // The second piece is a desk with one rotation and one tint applied, as the saved
                // kind, rotation and tint (2, 1, 1) confirm.
                game.Do("press r", "press k", "press t", "click 400 280");
                string screen = game.Screen;
                Assert.Contains("책상 배치 완료", screen);
                Assert.Contains("[button 색상 2]", screen);
                // A right click takes the desk back into stock, and the next click places it from
                // stock without new cost.
                game.Do("rclick 400 280");
                Assert.Contains("책상 · 보관 1", game.Screen);
                game.Do("click 400 480");
                Assert.Contains("책상 배치 완료", game.Screen);
                game.Do("press q");
                Assert.Contains("[button 집 꾸미기]", game.Screen);
                Progress saved = game.Saved;
                // Each piece costs 2 wood and 4 coins, so two placements empty 4 wood and 8 coins.
                Assert.Equal((0, 0), (saved.wood, saved.gold));
                Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, saved.furnitureStock);
                Assert.Equal(2, saved.homeFurniture.Count);
                HomeFurniture desk = saved.homeFurniture[1];
                Assert.Equal((2, 1, 1), (desk.kind, desk.rotation, desk.tint));
                data = game.Data;
            }
            // The saved Data is loaded into a fresh Game, and the bed placed first at 640,280 must
            // still be there to take back.
            using var again = new Game(data: data);
            again.Press("이어서 모험하기");
            again.Press("마을 건설");
            again.Press("내 집 들어가기");
            again.Do("press r", "rclick 640 280");
            Assert.Contains("가구를 회수했습니다.", again.Screen);
        }

        [Fact]
        public void DecoratingRefusesWhenFullBesideTheDoorOrWithoutMaterials()
        {
            var pieces = new List<HomeFurniture> { new HomeFurniture { kind = 6, room = 0, x = 3, y = 0 } };
            // One piece in room 0 and 23 in a 5 × 5 grid in room 2 make 24, which the first
            // placement reports as full.
            for (int i = 0; i < 23; i++) pieces.Add(new HomeFurniture { kind = 6, room = 2, x = i % 5 - 2, y = i / 5 - 2 });
            using var game = InsideHome(new Progress { storySeen = true, personalHome = 1, homeSchema = 1, homeFurniture = pieces });
            game.Do("press r", "click 640 280");
            Assert.Contains("가구가 가득 찼습니다. 집을 확장하거나 가구를 회수하세요.", game.Screen);
            // Removing one piece frees a place. The next two clicks are refused, one beside the
            // door and one for lack of wood and coins, which leaves 23.
            game.Do("click 880 400", "press j");
            Assert.Contains("가구를 회수했습니다.", game.Screen);
            game.Do("click 640 580");
            Assert.Contains("문 앞이나 다른 가구와 겹치는 곳에는 놓을 수 없습니다.", game.Screen);
            game.Do("click 640 280");
            Assert.Contains("제작에는 나무 2개와 동전 4개가 필요합니다.", game.Screen);
            Assert.Equal(23, game.Saved.homeFurniture.Count);
        }

        [Fact]
        public void FarmingBuysPlantsWatersAndHarvestsWithARegrowingCrop()
        {
            var plots = Enumerable.Range(0, 12).Select(_ => new FarmPlot()).ToArray();
            // Plot 5 holds an already ripe tomato (crop 6, readyAt 1). The harvest later shows up
            // at index 5 of produce and seeds.
            plots[5] = new FarmPlot { tilled = true, crop = 6, readyAt = 1 };
            using var game = Game.Started(new Progress { storySeen = true, garden = 1, gold = 3, farmPlots = plots });
            game.Press("마을 건설");
            game.Press("텃밭으로 이동");
            game.Do("press g", "press r", "press r", "press r", "press e");
            string screen = game.Screen;
            Assert.Contains("[button 농사 끝내기]", screen);
            Assert.Contains("씨앗이 없습니다. 밭 메뉴에서 씨앗을 구입하세요.", screen);
            // Three coins buy three carrot seeds and leave no gold.
            game.Press("씨앗 3개 · 동전 3");
            Assert.Contains("당근 씨앗 3 · 성장 75초", game.Screen);
            game.Press("심기");
            game.Do("press e");
            Assert.Contains("당근 씨앗을 심었습니다. 물을 주세요.", game.Screen);
            game.Press("물주기");
            game.Do("press e");
            Assert.Contains("물을 주었습니다. 다른 일을 하는 동안 자랍니다.", game.Screen);
            game.Press("자동");
            game.Do("press e");
            screen = game.Screen;
            Assert.Contains("아직 자라고 있습니다.", screen);
            Assert.Contains("당근 · 성장 중 7", screen);
            // 19 frames to the right reach plot 5, whose harvest pays 5 experience.
            game.Do("hold d 19", "press e");
            screen = game.Screen;
            Assert.Contains("토마토 수확 · 씨앗 1 · 경험치 5", screen);
            Assert.Contains("토마토 · 물주기", screen);
            Progress saved = game.Saved;
            // One carrot seed was planted, which leaves 2 at seeds[3].
            Assert.Equal((3, 1, 2, 5, 0), (saved.produce[5], saved.seeds[5], saved.seeds[3], saved.experience, saved.gold));
            // The tomato stays planted with readyAt 0, so it needs water again instead of being
            // replanted.
            Assert.Equal((6, 0L), (saved.farmPlots[5].crop, saved.farmPlots[5].readyAt));
        }

        [Fact]
        public void KitchenCooksAMealAndASoupFeedsTheResidentsBrewsAPotionAndOpensTheCookbook()
        {
            using var game = Game.Started(new Progress { storySeen = true, food = 6, mushrooms = 3, herbs = 3 });
            game.Do("hold a 70", "press e");
            Assert.Contains("요리 냄비", game.Screen);
            // Three berries make two berry meals.
            for (int i = 0; i < 3; i++) game.Press("열매 담기");
            game.Press("요리 시작");
            Assert.Contains("노릇노릇! 열매 구이 2개 완성 · 체력 +2", game.Screen);
            game.Press("열매 구이 먹기");
            Assert.Contains("체력이 가득 차 있어. 음식은 아껴 두자.", game.Screen);
            game.Press("주민에게 열매 구이 제공");
            Assert.Contains("label \"95%\"", game.Screen);
            // With three berries and two mushrooms the pot is full, so the third mushroom is
            // refused. The soup leaves 0 food and 1 mushroom.
            for (int i = 0; i < 3; i++) game.Press("열매 담기");
            game.Press("버섯 담기");
            game.Press("버섯 담기");
            game.Press("버섯 담기");
            Assert.Contains("한 번에 재료는 5개까지 담을 수 있어.", game.Screen);
            game.Press("요리 시작");
            Assert.Contains("보글보글! 버섯 수프 3개 완성 · 체력 +4", game.Screen);
            game.Press("물약 제작");
            Assert.Contains("회복 물약 완성!", game.Screen);
            // The first potion used all 3 herbs, so the second is refused.
            game.Press("물약 제작");
            Assert.Contains("약초 3개가 필요해.", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal((0, 1, 1, 3, 1, 0), (saved.food, saved.mushrooms, saved.berryMeals, saved.soups, saved.potions, saved.herbs));
            game.Do("press r");
            Assert.Contains("[button • 농장 요리책]", game.Screen);
        }

        [Fact]
        public void CookbookCooksAtHomeOnlyWithTheIngredientsAndTheMealShowsOnTheHud()
        {
            using var game = Game.Started(new Progress { storySeen = true, personalHome = 1, homeSchema = 1, produce = new[] { 0, 0, 0, 2, 2, 1, 0, 0, 0 } });
            // Outside the home or the village cooking table, crafting from the cookbook is
            // refused.
            game.Do("press tab", "press r", "press e");
            Assert.Contains("제작은 마을 요리 식탁이나 내 집에서 가능합니다.", game.Screen);
            game.Do("press escape");
            game.Press("마을 건설");
            game.Press("내 집 들어가기");
            game.Do("press tab", "press r", "press e");
            Assert.Contains("당근 감자 스튜 완성 · 경험치 8", game.Screen);
            // After the one stew, both produce[3] and produce[4] are empty, so the next recipe is
            // refused.
            game.Do("press d", "press e");
            Assert.Contains("재료가 부족합니다.", game.Screen);
            game.Do("press a", "press j");
            Assert.Contains("음식 효과가 3분간 적용됩니다.", game.Screen);
            game.Do("press escape");
            string screen = game.Screen;
            // The three-minute effect is 180 seconds. The pattern accepts 170–189 to allow for
            // frames already passed.
            Assert.Matches("당근 감자 스튜 · 1[78][0-9]초", screen);
            // The meal raises health to 10/10.
            Assert.Contains("체력  10 / 10", screen);
            Progress saved = game.Saved;
            Assert.Equal((0, 0, 1, 8, 1), (saved.produce[3], saved.produce[4], saved.produce[5], saved.experience, saved.mealKind));
        }

        [Fact]
        public void InventoryEquipsHealsSellsSocketsAndEnchants()
        {
            using var game = Game.Started(new Progress { storySeen = true, spearTier = 2, ore = 1, herbs = 1, potions = 1, rubies = 1, swiftRunes = 1, scrolls = 1 });
            GetHit(game);
            // Cell 6 holds a weapon not yet obtained, and cell 7 holds the mithril spear from
            // spearTier 2.
            game.Do("press q", Cell(6), "press e");
            Assert.Contains("아직 획득하지 않은 무기야.", game.Screen);
            game.Do(Cell(7), "press e");
            Assert.Contains("미스릴 · 창 장착 완료!", game.Screen);
            game.Do(Cell(22), "press e");
            Assert.Contains("방패 해제", game.Screen);
            game.Do("press e");
            Assert.Contains("방패 장착 · F / LT / L2로 정면 방어", game.Screen);
            game.Do(Cell(14), "press e");
            Assert.Contains("체력을 회복했어!", game.Screen);
            Assert.Contains("체력  6 / 6", game.Screen);
            // The saved herbs 0 and potions 1 show that the heal used the herbs and the refused
            // item was the potion.
            game.Do(Cell(15), "press e");
            Assert.Contains("체력이 가득 차 있어.", game.Screen);
            game.Do(Cell(13), "press e");
            Assert.Contains("철광석 1개 판매 · 동전 +5", game.Screen);
            game.Do(Cell(16), "press e", Cell(19), "press e");
            string screen = game.Screen;
            Assert.Contains("label \"루비 · 공격력 +1\"", screen);
            Assert.Contains("label \"신속 룬 · 공격 대기 -10%\"", screen);
            game.Do(Cell(21), "press e");
            Assert.Contains("+0 → +1 · 성공 100% · 주문서 1장", game.Screen);
            game.Do("press e");
            Assert.Contains("강화 성공! 창 +1", game.Screen);
            game.Do("press e");
            Assert.Contains("무기 강화 주문서가 필요해.", game.Screen);
            Progress saved = game.Saved;
            // Selling ore pays the 5 coins. Index 2 of enchants, socketGems and socketRunes
            // belongs to the spear, weaponType 2.
            Assert.Equal((2, 5, 0, 1, 1, 1, 1), (saved.weaponType, saved.gold, saved.herbs, saved.potions, saved.enchants[2], saved.socketGems[2], saved.socketRunes[2]));
            Assert.True(saved.shieldEquipped);
        }

        [Fact]
        public void EnchantingAboveTheSafeLevelsCanFailAndLowersTheLevel()
        {
            using var game = Game.Started(new Progress { storySeen = true, enchants = new[] { 8, 0, 0, 0 }, scrolls = 2 });
            game.Do("press q", Cell(21), "press e");
            // Above the safe levels, +8 → +9 succeeds 20% of the time. The test expects this roll
            // to fail, dropping the sword to +7 and using one scroll.
            Assert.Contains("+8 → +9 · 성공 20% · 주문서 1장\\n실패: 강화 -1 · 무기는 유지", game.Screen);
            game.Do("press e");
            Assert.Contains("강화 실패 · 무기는 유지돼. 한손검 +7", game.Screen);
            Assert.Equal((7, 1), (game.Saved.enchants[0], game.Saved.scrolls));
        }

        [Fact]
        public void QuickBarUsesItsSlotsByKeyAndClick()
        {
            using var game = Game.Started(new Progress { storySeen = true, herbs = 1, soups = 1 });
            GetHit(game);
            // Slot 1 has no healing item. The click uses the soup from the bar, and slot 2's herbs
            // are refused at full health.
            game.Do("press 1");
            Assert.Contains("사용할 회복 아이템이 없습니다.", game.Screen);
            game.Do("frames 20", "click 711 776");
            string screen = game.Screen;
            Assert.Contains("버섯 수프 사용 · 체력 +1", screen);
            Assert.Contains("체력  6 / 6", screen);
            game.Do("frames 20", "press 2");
            Assert.Contains("체력이 가득 차 있습니다.", game.Screen);
            Assert.Equal((0, 1), (game.Saved.soups, game.Saved.herbs));
        }

        [Fact]
        public void GrowthSpendsPointsOnEachStatAndPicksAnUnlockedSkill()
        {
            using var game = Game.Started(new Progress { storySeen = true, level = 5, statPoints = 4 });
            // Enter on the first three stats and a click on the fourth spend all four points, one
            // in each. Vitality gives the seventh health point and intellect gives the 110 mana.
            game.Do("press c", "press enter", "press down", "press enter", "press down", "press enter");
            game.Do("click 955 501");
            string screen = game.Screen;
            Assert.Contains("남은 포인트 0", screen);
            Assert.Contains("체력  7 / 7", screen);
            Assert.Contains("마나  110 / 110", screen);
            Assert.Contains("label \"2\" @1190,8", screen);
            // The skill list selects chain lightning, and the skill below it stays locked at level
            // 5.
            game.Do("press r", "press down", "press down", "press enter", "press down", "press enter");
            screen = game.Screen;
            Assert.Contains("[button 선택됨] @880,403", screen);
            Assert.Contains("[button 잠김] (disabled) @880,451", screen);
            game.Do("press c");
            Assert.Contains("연쇄 번개 · 1–9 · K / 우클릭", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal((1, 1, 1, 1, 0), (saved.strength, saved.vitality, saved.intellect, saved.agility, saved.statPoints));
        }

        [Fact]
        public void PauseMenuSavesTogglesAndKeepsItsSettingsAcrossStarts()
        {
            string data;
            using (var game = Game.Started())
            {
                // Down and Enter in the pause menu save and close it.
                game.Do("press escape", "press down", "press enter");
                string screen = game.Screen;
                Assert.Contains("진행 상황을 저장했어.", screen);
                Assert.DoesNotContain("잠시 쉬어 가기", screen);
                game.Do("press escape");
                game.Press("세계의 기록");
                Assert.Contains("1 / 3", game.Screen);
                // Escape closes only the records page, and the pause menu stays open.
                game.Do("press escape");
                Assert.DoesNotContain("1 / 3", game.Screen);
                game.Press("몬스터 체력바: 켬");
                Assert.True(game.Saved.hideMonsterHealth);
                game.Press("난이도: 보통");
                // The two clicks set the sliders to 0.3 and 0.8.
                game.Do("click 985 352", "click 1060 432");
                screen = game.Screen;
                Assert.Contains("slider 0.3 @860,340", screen);
                Assert.Contains("slider 0.8 @860,420", screen);
                game.Press("계속하기");
                Assert.DoesNotContain("잠시 쉬어 가기", game.Screen);
                game.Do("press escape");
                game.Press("저장하고 종료");
                Assert.True(game.Ended);
                data = game.Data;
            }
            // Loading the saved Data into a new Game must bring back both slider values, the
            // hidden health bars and the hard difficulty.
            using var again = new Game(data: data);
            again.Press("이어서 모험하기");
            again.Do("press escape");
            string again1 = again.Screen;
            Assert.Contains("slider 0.3 @860,340", again1);
            Assert.Contains("slider 0.8 @860,420", again1);
            Assert.Contains("[button 몬스터 체력바: 끔]", again1);
            Assert.Contains("[button 난이도: 어려움]", again1);
        }

        [Fact]
        public void GamepadButtonsPlayWithTheirLabelsAndPullingThePadOutPauses()
        {
            using var game = Game.Started();
            // buttonNorth opens the inventory with gamepad hints, and buttonEast closes it.
            game.Do("pad connect", "press pad.buttonNorth");
            string screen = game.Screen;
            Assert.Contains("소지품", screen);
            Assert.Contains("방향패드  선택    A  확인    B  돌아가기", screen);
            // 14 frames of the left stick must move the camera away from 0,0.
            game.Do("press pad.buttonEast", "hold pad.leftStick.right 14");
            screen = game.Screen;
            Assert.DoesNotContain("label \"소지품\"", screen);
            Assert.Contains("Y  소지품", screen);
            Assert.DoesNotContain("camera @0,0", screen);
            // One frame after the pad is unplugged, the game pauses and the hints switch back to
            // keyboard keys.
            game.Do("pad disconnect", "frames 1");
            screen = game.Screen;
            Assert.Contains("패드 연결이 끊겼어. 다시 연결하거나 키보드로 계속할 수 있어.", screen);
            Assert.Contains("잠시 쉬어 가기", screen);
            Assert.Contains("Q  소지품", screen);
        }
    }
}
