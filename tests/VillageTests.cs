/*
 * Plays scripted routes through the village from a Progress seeded by Game.Started, then checks
 * both the screen text and the Progress read back from the save. Routes are counts of frames with
 * a key held, so each route depends on movement speed, and some tests raise agility and boots to
 * shorten them. Camera parses the position the screen prints, and Counter builds the exact label
 * text of one top-bar HUD slot, so an amount is pinned to its slot and not matched anywhere on
 * screen.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using Progress = EmberGrove.EmberGrove.Progress;

namespace EmberGrove.Tests
{
    public class VillageTests
    {
        /// <summary>The camera's position as the screen prints it.</summary>
        static (float x, float y) Camera(Game game)
        {
            // The pattern takes an optional minus sign and digits with dots. Parsing with
            // InvariantCulture keeps the dot as the decimal separator whatever the machine locale
            // is. If nothing matches, the groups are empty and float.Parse throws.
            Match m = Regex.Match(game.Screen, @"camera @(-?[\d.]+),(-?[\d.]+)");
            return (float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>A HUD counter of the top bar: CompactResourceCounter draws its amount at 469 + 103·slot.</summary>
        static string Counter(int slot, string amount) { return "label \"" + amount + "\" @" + (469 + slot * 103) + ",8,"; }

        [Fact]
        public void LeaderOffersTheReportRewardDeclinesThenPaysAndSaves()
        {
            // The seed sits at questStage 2, after the rescue but before the report. The small
            // wood and gold amounts make the reward easy to trace.
            using var game = Game.Started(new Progress { storySeen = true, questStage = 2, wood = 1, gold = 2 });
            game.Do("hold a 28", "hold w 28", "press e");
            Assert.Contains("마을에 필요한 일이 있을까요?", game.Screen);
            game.Do("press e");
            string offer = game.Screen;
            Assert.Contains("목수를 무사히 구했구나! 보상을 받을래?\\n나무 6 · 동전 12", offer);
            Assert.Contains("[button ▶ 보상 받기]", offer);
            // Declining leaves questStage at 2, and the leader's "!" marker stays on screen.
            game.Press("다음에");
            Assert.Contains("알겠어. 준비가 되면 다시 찾아와 줘.", game.Screen);
            game.Do("press e");
            Assert.Contains("label \"!\"", game.Screen);
            Assert.Equal(2, game.Saved.questStage);

            // This time enter accepts the offer in place of the button. Wood 1 + 6 = 7 and gold 2
            // + 12 = 14, and questStage moves to 3, which is the tuple checked below.
            game.Do("press e", "press enter", "press enter");
            Assert.Contains("목수를 구해 줘서 고마워! 나무 6 · 동전 12를 받았어.", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal((3, 7, 14), (saved.questStage, saved.wood, saved.gold));
            game.Do("press e");
            Assert.DoesNotContain("label \"!\"", game.Screen);
        }

        [Fact]
        public void PauseMenuRetellsTheWorldStory()
        {
            using var game = Game.Started();
            game.Do("press escape");
            game.Press("세계의 기록");
            string first = game.Screen;
            Assert.Contains("푸른 빛이 번쩍이고", first);
            Assert.Contains("label \"1 / 3\"", first);
            // Pressing e and pressing enter each turn one page, so two presses take the record
            // from 1/3 to 3/3.
            game.Do("press e", "press enter");
            Assert.Contains("label \"3 / 3\"", game.Screen);
            game.Press("이야기 시작");
            Assert.DoesNotContain("유벨로니아 · 세계의 기록", game.Screen);
        }

        [Fact]
        public void GuardAndAWanderingResidentTellTheirStoriesAndRememberThem()
        {
            using var game = Game.Started();
            game.Do("hold d 28", "hold w 28", "press e");
            // Each press of e adds one to the guard's count, from 0/3 to 3/3. The press after that
            // stores 1 in residentMemories at index 12.
            Assert.Contains("문 앞에 남는 사람 · 0 / 3", game.Screen);
            game.Do("press e", "press e", "press e");
            Assert.Contains("문 앞에 남는 사람 · 3 / 3", game.Screen);
            game.Do("press e");
            Assert.Equal(1, game.Saved.residentMemories[12]);

            // The librarian walks her path around (-5, 8) and stops beside the player.
            game.Do("hold w 84", "hold a 98", "frames 60");
            Assert.Contains("도서지기 세라 · 이야기", game.Screen);
            game.Do("press e", "press e", "press e", "press e");
            Assert.Contains("기억하는 도서지기 · 3 / 3", game.Screen);
            game.Do("press e");
            Assert.Equal(1, game.Saved.residentMemories[4]);
            // Once her memory is stored at index 4, the next press opens a different story that
            // starts at 0/3.
            game.Do("press e");
            Assert.Contains("지도에 없는 주소 · 0 / 3", game.Screen);
        }

        [Fact]
        public void LibrariansHouseOpensItsOwnerAndTheClueOnceThenLeadsBackOut()
        {
            // A quick walker (agility 20, boots 4) covers 0.115 units a frame.
            using var game = Game.Started(new Progress { storySeen = true, agility = 20, boots = 4 });
            // At 0.115 units a frame, 87 frames of d and then of w move the player about 10 units
            // right and 10 up to the house door.
            game.Do("hold d 87", "hold w 87", "press e", "frames 15");
            Assert.Contains("도서지기의 집 · 주인에게 다가가 이야기해 보세요.", game.Screen);

            // Inside, 3.5 units a second from the porch (0, -2.9); the desk clue is at (1, 0.4).
            game.Do("hold w 33", "press e");
            Assert.Contains("이 주소… 마을 지도에는 없는 집인데?", game.Screen);
            Assert.Equal(20, game.Saved.gold);
            game.Do("press e");
            Assert.Contains("『문을 잠그지 마라.", game.Screen);
            game.Do("press e", "press e");
            Assert.Contains("이 주소… 마을 지도에는 없는 집인데?", game.Screen);
            game.Do("press escape");
            // Gold is 20 both before and after the clue is read a second time, and
            // missingHouseChapter is now 1.
            Assert.Equal((20, 1), (game.Saved.gold, game.Saved.missingHouseChapter));

            game.Do("hold d 43", "hold w 43", "press e");
            Assert.Contains("기억하는 도서지기 · 0 / 3", game.Screen);
            // The route back reverses the indoor walk to the porch. Outside, the camera must sit
            // within 0.15 of (10, 8.2), beside the door the player came in by.
            game.Do("press escape", "hold s 43", "hold a 43", "hold s 33", "press e", "frames 45");
            string outside = game.Screen;
            Assert.Contains("마을로 나왔습니다.", outside);
            (float x, float y) = Camera(game);
            Assert.True(Math.Abs(x - 10) < .15f && Math.Abs(y - 8.2f) < .15f, outside);
        }

        [Fact]
        public void MarketTradesGoodsAndWeaponsAndRunsTheCommissions()
        {
            // Buying 5 wood for 8 coins leaves 2 gold, so the second purchase fails. The click at
            // 629,401 picks a good that costs 24 and needs a cleared dungeon. Gold, wood and
            // mithril end at (2, 5, 0).
            using var game = Game.Started(new Progress { storySeen = true, gold = 10, axeTier = 2, homeLocated = true });
            game.Do("hold w 28", "press e");
            game.Press("구매 · 8 동전");
            Assert.Contains("나무 5개 구매 완료", game.Screen);
            game.Press("구매 · 8 동전");
            Assert.Contains("동전이 부족합니다.", game.Screen);
            game.Do("click 629 401");
            game.Press("구매 · 24 동전");
            Assert.Contains("해당 재료 던전을 먼저 완주하세요.", game.Screen);
            Assert.Equal((2, 5, 0), (game.Saved.gold, game.Saved.wood, game.Saved.mithril));

            game.Press("무기 판매");
            // This click picks the tier-2 axe, which sells for 20 coins: gold becomes 22 and
            // axeTier becomes 0. The click at 225,301 picks a weapon the shop refuses to sell.
            game.Do("click 427 301");
            game.Press("판매 · 20 동전");
            Assert.Contains("무기 판매 완료 · 동전 +20", game.Screen);
            game.Do("click 225 301");
            game.Press("판매 ·");
            Assert.Contains("장착 중인 무기와 기본 무기는 판매할 수 없습니다.", game.Screen);
            Assert.Equal((22, 0), (game.Saved.gold, game.Saved.axeTier));

            game.Press("개척 의뢰");
            // The first commission pays coins 15, wood 5 and exp 15, giving gold 37, wood 10 and
            // commissionStage 1. The second commission is accepted, not met, then put off, which
            // leaves commissionAccepted false.
            game.Press("의뢰 수락");
            game.Press("보상 받기");
            Assert.Contains("보상 수령 · 동전 15 · 나무 5 · 경험치 15", game.Screen);
            game.Press("의뢰 수락");
            game.Press("목표 진행 중");
            Assert.Contains("아직 목표를 달성하지 못했습니다.", game.Screen);
            game.Press("나중에 하기");
            Assert.Contains("[button 의뢰 수락]", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal((37, 10, 1, false), (saved.gold, saved.wood, saved.commissionStage, saved.commissionAccepted));
        }

        [Fact]
        public void BuildingMenuGrowsTheEstateUpToLevelThreeAndShowsTheWay()
        {
            // The warehouse already starts at its top step 3. Expanding the home from step 2 to
            // step 3 takes all 20 wood and 30 gold, which leaves nothing for the garden's 8 wood
            // and 10 coins.
            using var game = Game.Started(new Progress { storySeen = true, wood = 20, gold = 30, personalHome = 2, warehouse = 3 });
            Assert.Contains("label \"→ 내 집\"", game.Screen);
            game.Press("마을 건설");
            game.Press("창고");
            Assert.Contains("최대 단계까지 확장했습니다.", game.Screen);
            game.Press("내 집 확장");
            Assert.Contains("내 집 확장 완료 · 3개 방", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal((3, 0, 0), (saved.personalHome, saved.wood, saved.gold));
            // homeLocated is set only after frames run, so two frames pass before it is read.
            game.Do("frames 2");
            Assert.True(game.Saved.homeLocated);

            game.Press("마을 건설");
            game.Press("텃밭 짓기");
            Assert.Contains("나무 8 · 동전 10이 필요합니다.", game.Screen);
            game.Press("텃밭으로 이동");
            Assert.Contains("텃밭을 먼저 지어 주세요.", game.Screen);
            game.Press("내 집 들어가기");
            Assert.Contains("거실에 들어왔습니다.", game.Screen);
        }

        [Fact]
        public void ResidentCottageTakesEightWoodAndStandsInTheRebuiltVillage()
        {
            // The cottage takes 8 of the 15 wood. Counter(3, "1/3") looks for the label at 469 +
            // 3·103 = 778, and Counter(1, "7") looks for it at 572.
            using var game = Game.Started(new Progress { storySeen = true, wood = 15 });
            game.Do("hold s 42", "press e");
            string built = game.Screen;
            Assert.Contains("주민용 오두막 완성 · 1/3", built);
            Assert.Contains(Counter(3, "1/3"), built);
            Assert.Contains(Counter(1, "7"), built);

            // The player stands two units below the new cottage at (-5, -3.5).
            game.Do("hold d 70", "hold w 28", "press e");
            // With only 7 wood left, a second cottage is refused.
            Assert.Contains("오두막에는 나무 8개가 필요해.", game.Screen);
            game.Do("hold a 70", "press e", "frames 15");
            Assert.Contains("목수의 오두막 · 주인에게 다가가 이야기해 보세요.", game.Screen);
            game.Do("quit");
            Assert.Equal((1, 7), (game.Saved.homes, game.Saved.wood));
        }

        [Fact]
        public void ForgeWaitsForTheRescueReportThenIsRepairedWhereThePlayerStands()
        {
            // At questStage 1 the rescue is not yet reported, so the forge refuses to be repaired
            // even though there are enough resources.
            using (var early = Game.Started(new Progress { storySeen = true, questStage = 1, wood = 20, gold = 20 }))
            {
                early.Do("hold d 70", "hold s 35", "press e");
                Assert.Contains("목수를 구출한 뒤 의뢰한 주민에게 먼저 보고해 줘.", early.Screen);
            }
            // At questStage 3 the repair uses all 12 wood and 10 gold. It sets forgeLevel 1 and
            // questStage 4, slot 7 shows 2, and the camera stays within 0.1 of (5, -2.5).
            using var game = Game.Started(new Progress { storySeen = true, questStage = 3, wood = 12, gold = 10 });
            game.Do("hold d 70", "hold s 35", "press e", "frames 60");
            string screen = game.Screen;
            Assert.Contains("대장간 복구 완료! 첫 의뢰 달성 · 공격력 +1", screen);
            Assert.Contains(Counter(7, "2"), screen);
            Assert.Contains(Counter(1, "0"), screen);
            (float x, float y) = Camera(game);
            Assert.True(Math.Abs(x - 5) < .1f && Math.Abs(y + 2.5f) < .1f, screen);
            game.Do("quit");
            Progress saved = game.Saved;
            Assert.Equal((1, 4, 0, 0), (saved.forgeLevel, saved.questStage, saved.wood, saved.gold));
        }

        [Fact]
        public void AltarAndChestAreFoundOnceAndTheChestTellsWhenItRefills()
        {
            using var game = Game.Started(new Progress { storySeen = true, agility = 20, boots = 4 });
            game.Do("hold d 9", "hold w 105", "press e");
            // The altar pays one sapphire, and the second press pays nothing.
            Assert.Contains("발견! 잊힌 제단 · 마력석 발견 · 사파이어 +1", game.Screen);
            game.Do("press e");
            Assert.Contains("여기는 이미 조사했어. 다른 길을 찾아보자.", game.Screen);

            game.Do("hold d 139", "hold s 26", "press e");
            Assert.Contains("발견! 오래된 망루 · 상자 조사 · 동전 +12 · 철광석 +2", game.Screen);
            game.Do("press e");
            Assert.Contains("빈 상자 · 10분 뒤 다시 채워집니다.", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal((1, 12, 2, 12), (saved.sapphires, saved.gold, saved.ore, saved.villageDiscoveries));
            // chestRefillAt[2] holds a Unix time in seconds. It must be 590 to 600 seconds from
            // now, which fits the 10-minute message and leaves room for the time the test itself
            // takes.
            Assert.InRange(saved.chestRefillAt[2] - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 590, 600);
        }

        [Fact]
        public void HudCountsTheRealStateAndASealedEntranceStaysShut()
        {
            using var game = Game.Started(new Progress { storySeen = true, gold = 17, wood = 9, food = 3, homes = 2, questStage = 2, hunger = 55, expeditions = 4, strength = 2, agility = 20, boots = 4 });
            string hud = game.Screen;
            // These are slots 0 to 7 in order. Gold, wood, food, homes out of 3, hunger and
            // expeditions echo the seed directly.
            string[] shown = { "17", "9", "3", "2/3", "6", "55%", "4", "3" };
            for (int i = 0; i < shown.Length; i++) Assert.Contains(Counter(i, shown[i]), hud);

            // North through the gate and round the goblin camp to the sealed 모래 왕릉 at (8, 26).
            game.Do("hold w 148", "hold d 70", "hold w 78", "press e");
            string screen = game.Screen;
            Assert.Contains("label \"별빛 능선\"", screen);
            Assert.Contains("이 입구는 봉인되어 있어. 이전 재료 지역의 보스를 처치해 줘.", screen);
            // Hunger drops from 55% to 54% over the long walk to the sealed entrance.
            Assert.Contains(Counter(5, "54%"), screen);
        }
    }
}
