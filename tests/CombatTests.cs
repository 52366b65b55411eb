/*
 * Drives the game through scripted input and checks what it shows and saves, covering melee, enemy
 * hits, the shield, spells, defeat, world-map travel, the forge, the adventure book, and the
 * dungeon floors with their gates. Each test builds a Game from a Progress, often with
 * Game.Started, and disposes it with using. The test then feeds commands through Press and Do and
 * asserts on the text of Screen and on the Progress returned by Saved. Travel, Sweep and Walk turn
 * map names and routes into those commands. Sweep and Walk convert distances into frames with
 * Step, so the routes hold only while the fighter's speed from Fighter stays 4.3 × 1.7 units a
 * second.
 */
using System;
using System.Globalization;
using Xunit;
using Progress = EmberGrove.EmberGrove.Progress;

namespace EmberGrove.Tests
{
    public class CombatTests
    {
        // Opens the world map from the HUD and travels to floor 1 of the area with this name.
        static void Travel(Game game, string area)
        {
            // Each Press names the button to activate by its label, so these three calls depend on
            // the HUD, map and travel button texts staying the same.
            game.Press("세계 지도");
            game.Press(area);
            game.Press("이곳으로 이동");
        }

        // A fast spear fighter: agility 20, tier-4 boots and an emerald walk 4.3 × 1.7 units a
        // second; tier-4 gloves thrust every 0.4 s.
        static Progress Fighter() => new Progress { storySeen = true, strength = 20, vitality = 20, agility = 20, boots = 4, gloves = 4,
            weaponType = 2, spearTier = 1, weaponTier = 1, socketGems = new[] { 0, 0, 3, 0 } };

        // The fighter's walk in units a frame (4.3 × 1.7 / 60).
        const double Step = 0.1218;

        // Walks a route of legs such as "d13.5" (hold D for 13.5 units) in steps of 12 frames,
        // thrusting (J) after each step; "^s" waits for the monsters that follow, faces south and
        // thrusts twice.
        static void Sweep(Game game, string route)
        {
            // Legs are split on single spaces and must not be empty, because leg[0] is read first;
            // a doubled space would give an empty leg and throw.
            foreach (string leg in route.Split(' '))
            {
                // A "^" leg holds the direction for one frame only, enough to turn the fighter.
                // The 20-frame and 26-frame waits separate the two thrusts.
                if (leg[0] == '^') { game.Do("frames 20", "hold " + leg.Substring(1) + " 1", "press j", "frames 26", "press j"); continue; }
                // InvariantCulture makes "13.5" parse with a dot on every machine. For example,
                // 13.5 / 0.1218 ≈ 110.8 rounds to 111 frames.
                int frames = (int)Math.Round(double.Parse(leg.Substring(1), CultureInfo.InvariantCulture) / Step);
                // The 111 frames become nine 12-frame holds and a final 3-frame hold, each
                // followed by a thrust. A leg shorter than half a frame rounds to 0 and sends
                // nothing.
                for (; frames > 0; frames -= 12) game.Do("hold " + leg[0] + " " + Math.Min(12, frames), "press j");
            }
        }

        // Holds a key long enough to walk this many units without fighting.
        static void Walk(Game game, char key, double units)
        {
            // For example, 21.5 / 0.1218 ≈ 176.5 rounds to a 177-frame hold, and 3.6 units becomes
            // 30 frames.
            game.Do("hold " + key + " " + (int)Math.Round(units / Step));
        }

        [Fact]
        public void MeleeKillGivesExperienceAndLootThatIsPickedUp()
        {
            // Starting at experience 33, this single kill is expected to reach level 2 and grant
            // three growth points.
            using var game = Game.Started(new Progress { storySeen = true, strength = 10, experience = 33 });
            Travel(game, "담 밖의 숲");
            Assert.Contains("남은 적 12", game.Screen);
            // 170 frames of D reach the first goblin, and the 20-frame pause lets it close in
            // before the thrust.
            game.Do("hold d 170", "frames 20", "press j");
            string screen = game.Screen;
            Assert.Contains("남은 적 11", screen);
            Assert.Contains("label \"11\"", screen);
            Assert.Contains("레벨 2 달성! 성장 포인트 +3", screen);
            Assert.Equal(2, game.Saved.level);
            // The kill must set bit 1 (value 2) of monsterRecords.
            Assert.NotEqual(0, game.Saved.monsterRecords & 2);
            // Twenty more frames to the right walk over the dropped loot, which picks it up.
            game.Do("hold d 20");
            Assert.Contains("에메랄드 ×1", game.Screen);
            game.Do("quit");
            // The emerald is checked in the progress saved after quitting.
            Assert.Equal(1, game.Saved.emeralds);
        }

        [Fact]
        public void EnemiesStrikeThroughTheArmourRollForDoubleHealthOnHard()
        {
            // The Game is built without Game.Started, so the title screen's difficulty button can
            // be pressed before continuing.
            using var game = new Game(new Progress { storySeen = true, chest = 4, socketGems = new[] { 2, 0, 0, 0 } });
            // The button shows the current setting, so pressing it while it reads normal switches
            // to hard, as the test name and the pause-menu test confirm.
            game.Press("난이도: 보통");
            game.Press("이어서 모험하기");
            Travel(game, "담 밖의 숲");
            // After reaching the goblins the player stands still for 150 frames, and the first
            // blows are expected to be stopped by the tier-4 chest with a gem in socket 0.
            game.Do("hold d 170", "frames 150");
            Assert.Contains("갑옷이 공격을 막았어!", game.Screen);
            Assert.Contains("체력  6 / 6", game.Screen);
            game.Do("frames 60");
            // Two goblins strike together; the invincibility after the first hit lets one through.
            Assert.Contains("체력  4 / 6", game.Screen);
        }

        [Fact]
        public void ShieldEquippedInTheInventoryBlocksFromTheFrontUntilItBreaks()
        {
            using var game = Game.Started(new Progress { storySeen = true, shieldSchema = 1, shieldOwned = true });
            Assert.Contains("방패 미장착", game.Screen);
            // Q opens the inventory, the click selects the shield's cell, and E equips it.
            game.Do("press q", "click 290 470", "press e");
            Assert.Contains("방패 장착 · F / LT / L2로 정면 방어", game.Screen);
            game.Do("press q");
            Travel(game, "담 밖의 숲");
            // The player stops in front of the goblins after 125 frames and then holds F to guard
            // facing them.
            game.Do("hold d 125", "hold f 100");
            Assert.Contains("방어 중", game.Screen);
            // 200 more frames of guarding take enough blows to push the shield back into recovery,
            // while health stays full.
            game.Do("hold f 200");
            string screen = game.Screen;
            Assert.Contains("방패로 막았습니다", screen);
            Assert.Contains("방패가 밀렸습니다 · 잠시 회복하세요", screen);
            Assert.Contains("방패 회복 중", screen);
            Assert.Contains("체력  6 / 6", screen);
        }

        [Fact]
        public void SpellsCastAtThePointerWithinTheirRangesAndMana()
        {
            using var game = Game.Started(new Progress { storySeen = true, level = 10, intellect = 2 });
            Travel(game, "담 밖의 숲");
            // The right click at 1200,400 casts the selected spell, fire burst, ahead of the
            // player.
            game.Do("hold d 120", "rclick 1200 400");
            string screen = game.Screen;
            Assert.Contains("남은 적 11", screen);
            // The fire burst killed its only target, so no monster stays inspected.
            Assert.DoesNotContain("label \"고블린\"", screen);
            // The 52-frame wait comes before each later cast. The point near the top-right corner
            // is beyond the range of 8, and 660,400 next to the player is inside the minimum range
            // of 1.
            game.Do("frames 52", "rclick 1270 90");
            Assert.Contains("너무 멉니다. 최대 사거리 8", game.Screen);
            game.Do("rclick 660 400");
            Assert.Contains("너무 가깝습니다. 최소 사거리 1", game.Screen);
            // R cycles the selected skill: fire burst, frost wave, chain lightning, spin slash,
            // blink strike, and after five presses fire burst again.
            game.Do("press r");
            Assert.Contains("서리 파동 · 1–6", game.Screen);
            game.Do("press r");
            Assert.Contains("연쇄 번개 · 1–9", game.Screen);
            // Three chain-lightning casts 52 frames apart are expected to run out the mana of a
            // level-10 character with intellect 2 on the third cast.
            game.Do("rclick 900 200", "frames 52", "rclick 900 200", "frames 52", "rclick 900 200");
            Assert.Contains("마나가 부족해. 잠시 회복한 뒤 다시 사용해.", game.Screen);
            game.Do("press r");
            Assert.Contains("회전베기 · 주변", game.Screen);
            game.Do("press r");
            Assert.Contains("점멸 공격 · 1–6", game.Screen);
            // Under the rocks north-west of the start a blink north is blocked.
            game.Do("hold a 106", "hold w 144", "frames 60", "rclick 320 80");
            Assert.Contains("앞이 막혀 점멸할 수 없습니다.", game.Screen);
            game.Do("press r");
            Assert.Contains("화염 폭발 · 1–8", game.Screen);
        }

        [Fact]
        public void DefeatCostsFoodAndWoodAndTheVillageRevivesThePlayer()
        {
            using var game = new Game(new Progress { storySeen = true, food = 20, wood = 8 });
            game.Press("난이도: 보통");
            game.Press("이어서 모험하기");
            Travel(game, "담 밖의 숲");
            // On hard, 300 frames standing among the goblins are expected to defeat a default
            // character.
            game.Do("hold d 170", "frames 300");
            string screen = game.Screen;
            Assert.Contains("쓰러졌습니다", screen);
            Assert.Contains("식량과 나무를 75% 잃었습니다. 장비는 유지됩니다.", screen);
            Assert.DoesNotContain("마을에서 다시 일어나기", screen);
            // Losing 75% leaves a quarter: 20 food becomes 5 and 8 wood becomes 2.
            Assert.Equal(5, game.Saved.food);
            Assert.Equal(2, game.Saved.wood);
            // Pressing E right after the defeat must not revive the player yet; the revive option
            // appears only after the 40-frame wait below.
            game.Do("press e");
            Assert.Contains("쓰러졌습니다", game.Screen);
            game.Do("frames 40", "press e");
            screen = game.Screen;
            Assert.Contains("마을에서 회복했어. 다시 준비해서 출발하자.", screen);
            Assert.Contains("담 안의 피난 마을", screen);
            Assert.Contains("체력  6 / 6", screen);
        }

        [Fact]
        public void WorldMapOpensAtTheGateAndTravelsOnlyToUnlockedAreas()
        {
            using var game = Game.Started();
            // With the default start, a click at 1200,400 opens the exploration map.
            game.Do("click 1200 400");
            Assert.Contains("유벨로니아 · 탐험 지도", game.Screen);
            game.Press("황금 유적");
            Assert.Contains("[button 이곳으로 이동] (disabled)", game.Screen);
            // Enter on a locked area does not travel and instead shows what unlocks it.
            game.Do("press enter");
            Assert.Contains("앞 재료 지역의 던전마스터를 한 곳 이상 처치해 줘.", game.Screen);
            game.Press("피난 마을로 귀환");
            Assert.DoesNotContain("탐험 지도", game.Screen);
            // Walking 100 frames right and pressing E opens the same map, which is the second way
            // in.
            game.Do("hold d 100", "press e");
            Assert.Contains("유벨로니아 · 탐험 지도", game.Screen);
            game.Press("은빛 광산");
            game.Press("이곳으로 이동");
            string screen = game.Screen;
            Assert.Contains("은빛 광산", screen);
            Assert.Contains("던전 1 / 3", screen);
            Assert.Contains("남은 적 12", screen);
        }

        [Fact]
        public void ForgeCraftsAndUpgradesFromAreaMaterialsAndCoins()
        {
            using var game = Game.Started(new Progress { storySeen = true, questStage = 4, forgeLevel = 1, gold = 100, mithril = 7, wood = 10, ore = 5, axeTier = 4, shieldSchema = 1 });
            // The walk puts the player at the forge, since questStage 4 and forgeLevel 1 are
            // expected to make it usable.
            game.Do("hold d 70", "hold s 35", "press e");
            Assert.Contains("대장간 · 재질 제작과 승급", game.Screen);
            game.Press("한손검 → 미스릴 · 재료 6 / 동전 20");
            Assert.Contains("미스릴 한손검 획득! 소지품에서 장착할 수 있어.", game.Screen);
            // The orichalcum upgrade and the axe already at tier 4 are refused, and neither takes
            // coins.
            game.Press("한손검 → 오리하르콘 · 재료 6 / 동전 30");
            Assert.Contains("오리하르콘 6개와 동전 30개가 필요해.", game.Screen);
            game.Press("도끼 → 최고 재질");
            Assert.Contains("이미 최고 재질의 장비야.", game.Screen);
            game.Press("대장간 강화 · 나무 6 / 동전 12");
            Assert.Contains("강화 완료! 공격력 +1 (새 무기에도 유지돼)", game.Screen);
            game.Press("방패 → 낡은 철 · 철광석 5 / 동전 10");
            Assert.Contains("낡은 철 방패 획득 · 소지품에서 장착", game.Screen);
            Progress saved = game.Saved;
            Assert.Equal(2, saved.swordTier);
            Assert.Equal(1, saved.mithril);
            Assert.Equal(2, saved.forgeLevel);
            Assert.True(saved.shieldOwned);
            // Only the three successful buys are charged: 100 − 20 for the sword, 12 for the forge
            // upgrade and 10 for the shield leaves 58.
            Assert.Equal(100 - 20 - 12 - 10, saved.gold);
            game.Press("닫기");
            Assert.DoesNotContain("대장간 ·", game.Screen);
        }

        [Fact]
        public void AdventureBookContractCountsInItsDungeonAndBestiaryPaysAtFourKnown()
        {
            // Agility 20, tier-4 boots and an emerald: 4.3 × 1.7 units a second.
            using var game = Game.Started(new Progress { storySeen = true, monsterRecords = 15, agility = 20, boots = 4, socketGems = new[] { 3, 0, 0, 0 } });
            // Tab opens the adventure book, where the contract for this mine is accepted.
            game.Do("press tab");
            game.Press("달빛 폐광");
            game.Press("의뢰 수락");
            Assert.Contains("폐광의 작업 재개 수락 · 보물상자 2개 조사", game.Screen);
            game.Do("press tab");
            Travel(game, "달빛 폐광");
            // The hidden chest north of the start, then the crossroads chest in the south-west.
            game.Do("hold w 144", "press e");
            Assert.Contains("원정: 달빛 폐광 · 보물상자 2개 조사  1 / 2", game.Screen);
            // The walk leads to the crossroads chest, whose E completes the contract count, and
            // Tab reopens the book.
            game.Do("hold s 279", "hold d 99", "press e", "press tab");
            Assert.Contains("진행 2 / 2", game.Screen);
            game.Press("보상 받기");
            Assert.Contains("원정 보상 수령 · 동전, 경험치, 해당 던전 재료 3개", game.Screen);
            Progress saved = game.Saved;
            // The expected sum reads as the two chest finds of 12 coins each plus the contract's
            // 45. The bestiary's 25 coins come later and are not counted here.
            Assert.Equal(12 + 12 + 45, saved.gold);
            // The contract also paid its dungeon's material, 3 mithril. The later asserts expect
            // entry 5 of contractWins to count the win and contractArea −1 to mean no active
            // contract.
            Assert.Equal(3, saved.mithril);
            Assert.Equal(3, saved.level);
            Assert.Equal(1, saved.contractWins[5]);
            Assert.Equal(-1, saved.contractArea);
            game.Press("은빛 광산");
            game.Press("의뢰 수락");
            game.Press("의뢰 포기");
            Assert.Contains("의뢰를 포기했습니다. 다른 원정을 선택할 수 있습니다.", game.Screen);
            Assert.Equal(-1, game.Saved.contractArea);
            // monsterRecords 15 sets the four low bits, so four monsters are known and the first
            // bestiary reward can be claimed. The second claim is refused, and bestiaryRewards
            // stays at 1.
            game.Press("몬스터 도감");
            game.Press("도감 보상 받기");
            Assert.Contains("도감 보상: 능력치 포인트 1 · 주문서 2 · 동전 25", game.Screen);
            game.Press("도감 보상 받기");
            Assert.Contains("도감 목표를 더 채워 주세요.", game.Screen);
            Assert.Equal(1, game.Saved.bestiaryRewards);
        }

        [Fact]
        public void ForestFloorsLeadToTheCarpenterWhoIsRescuedOnceFloorThreeIsClear()
        {
            Progress save = Fighter();
            save.questStage = 1;
            using var game = Game.Started(save);
            Travel(game, "담 밖의 숲");
            // This route clears every monster on forest floor 1. The same route, with small
            // changes, is reused below on the floors that share the layout.
            Sweep(game, "d13.5 s7 w24 ^s s10 d25 w5 s19 ^w d25 w19 ^s s12 d6");
            Assert.Contains("숲을 정리했어! 장비를 줍고 오른쪽 문에서 E.", game.Screen);
            // Once the floor is clear, 45 frames to the right reach the east door.
            game.Do("hold d 45", "press e");
            Assert.Contains("던전 2 / 3", game.Screen);
            Assert.Contains("남은 적 14", game.Screen);
            Sweep(game, "d13.5 s7 w24 ^s s10 d25 w10 s12 s12 ^w d25 w19 ^s s12 d6");
            game.Do("hold d 45", "press e");
            Assert.Contains("던전 3 / 3", game.Screen);
            // Floor 3 is swept only part of the way, ending beside the carpenter. Rescuing them is
            // refused while monsters remain.
            Sweep(game, "d13.5 s7 w24 ^s s10 d25 d3 s4.5");
            Assert.Contains("도와줘!", game.Screen);
            game.Do("press e");
            Assert.Contains("아직 적이 남아 있어!", game.Screen);
            // The first two legs undo the detour, and the rest finishes the floor.
            Sweep(game, "w4.5 a3 w10 s12 s12 ^w d25 ^a w18 d5 w4 a5 ^s d5 s4 a1 s11 d2");
            Assert.Contains("남은 적 0", game.Screen);
            Assert.Contains("적을 정리했어! 위쪽 목수에게 E를 눌러 구출해.", game.Screen);
            // The exit refuses to open until the carpenter is rescued.
            game.Do("hold d 45", "press e");
            Assert.Contains("위쪽 목수를 먼저 구출해 줘! 가까이 가서 E.", game.Screen);
            Walk(game, 'a', 21.5); Walk(game, 'w', 7); Walk(game, 'a', 11); Walk(game, 's', 3.6);
            game.Do("press e");
            Assert.Contains("고마워! 마을로 돌아가 의뢰한 주민에게 알려줘.", game.Screen);
            Assert.Equal(2, game.Saved.questStage);
            Walk(game, 'w', 3.6); Walk(game, 'd', 11); Walk(game, 's', 7); Walk(game, 'd', 21.5);
            game.Do("press e");
            string screen = game.Screen;
            Assert.Contains("탐험 완료! 주민에게 식사를 주고 오두막을 지어보자.", screen);
            Assert.Contains("담 안의 피난 마을", screen);
            Progress saved = game.Saved;
            // Finishing the forest sets bit 0 of clearedDungeonAreas, and the expedition counter
            // must reach 1.
            Assert.Equal(1, saved.clearedDungeonAreas & 1);
            Assert.Equal(1, saved.expeditions);
        }

        [Fact]
        public void ForestRecordNeedsTheFloorClearAndIsAskedForAtTheGate()
        {
            Progress save = Fighter();
            save.questStage = 4; save.forgeLevel = 1; save.storyQuest = 1; save.dungeonTravelSchema = 1;
            using var game = Game.Started(save);
            Travel(game, "담 밖의 숲");
            // The route matches floor 1's clearing route up to "d25", then steps aside to the
            // sealed goddess record.
            Sweep(game, "d13.5 s7 w24 ^s s10 d25 a2.5 s3.5");
            Assert.Contains("여신의 기록 · 봉인", game.Screen);
            game.Do("press e");
            Assert.Contains("주변의 적을 먼저 처치해야 해.", game.Screen);
            // "w3.5 d2.5" cancels the detour, so the rest of the floor-1 route runs from its usual
            // position.
            Sweep(game, "w3.5 d2.5 w5 s19 ^w d25 w19 ^s s12 d6");
            Assert.Contains("남은 적 0", game.Screen);
            game.Do("hold d 45", "press e");
            // The clear floor's gate stays on floor 1 until the record above has been examined.
            Assert.Contains("이 구역 위쪽의 여신 기록을 먼저 조사해 줘.", game.Screen);
            Assert.Contains("던전 1 / 3", game.Screen);
            Walk(game, 'a', 21.5); Walk(game, 'w', 7); Walk(game, 'a', 17); Walk(game, 's', 3);
            game.Do("press e");
            string screen = game.Screen;
            Assert.Contains("낙원의 기록", screen);
            Assert.Contains("기록 발견 · 1 / 3", screen);
            Assert.Equal(1, game.Saved.storyRecords);
        }

        [Fact]
        public void FloorGateOpensOnceEveryMonsterIsDownAndTheFloorPaysItsMaterial()
        {
            // The mine's floor 1 uses the forest's route, which is expected to leave one monster,
            // so the gate stays sealed.
            using var game = Game.Started(Fighter());
            Travel(game, "은빛 광산");
            Sweep(game, "d13.5 s7 w24 ^s s10 d25 w5 s19 ^w d25 w19 ^s s12 d6");
            game.Do("hold d 45", "press e");
            string screen = game.Screen;
            Assert.Contains("남은 적 1", screen);
            Assert.Contains("봉인됨", screen);
            Assert.Contains("던전 1 / 3", screen);
            // The last monster lies nine units to the west, and killing it pays 2 mithril for the
            // floor.
            Sweep(game, "a9 ^s");
            Assert.Contains("미스릴 +2 · 구역 정리 완료! 다음 문으로 이동해.", game.Screen);
            Assert.Equal(2, game.Saved.mithril);
            // 74 frames back to the right reach the now open gate.
            game.Do("hold d 74", "press e");
            screen = game.Screen;
            Assert.Contains("던전 2 / 3", screen);
            Assert.Contains("남은 적 14", screen);
            Assert.Contains("다음 층으로 이동했습니다.", screen);
        }

        [Fact]
        public void CompletedDungeonFloorsAreFreeToTravelPastTheirChestsVeinsAndAltar()
        {
            Progress save = Fighter();
            // clearedDungeonAreas 2 sets bit 1, which marks the mine as completed, and
            // dungeonTravelSchema 1 is set as well.
            save.clearedDungeonAreas = 2; save.dungeonTravelSchema = 1;
            using var game = Game.Started(save);
            Travel(game, "은빛 광산");
            game.Do("hold w 144", "press e");
            Assert.Contains("발견! 옛 보급실 · 숨겨진 상자 · 동전 +12 · 철광석 +2", game.Screen);
            game.Do("hold s 11", "hold d 99", "press e");
            Assert.Contains("발견! 미스릴 광맥 · 채굴 · 미스릴 +1", game.Screen);
            // A second E on the vein that was already mined is refused.
            game.Do("press e");
            Assert.Contains("여기는 이미 조사했어. 다른 길을 찾아보자.", game.Screen);
            // Walking to floor 1's exit kills three monsters on the way. The gate then opens with
            // 9 left, which is the free passage of a completed dungeon.
            Sweep(game, "s9.2 d41 s7 d21.5");
            Assert.Contains("남은 적 9", game.Screen);
            game.Do("press e");
            Assert.Contains("던전 2 / 3", game.Screen);
            Assert.Contains("완주한 던전 · 적이 남아 있어도 층을 자유롭게 이동합니다.", game.Screen);
            // The west exit leads back to the far end of floor 1, where the monsters killed on the
            // way stay down.
            game.Do("press e");
            Assert.Contains("던전 1 / 3", game.Screen);
            Assert.Contains("남은 적 9", game.Screen);
            game.Do("hold d 20", "press e");
            Assert.Contains("던전 2 / 3", game.Screen);
            // The altar on floor 2 gives a sapphire, not mithril.
            Sweep(game, "d21 s7 d16 s8");
            game.Do("press e");
            Assert.Contains("발견! 잊힌 성소 · 마력석 · 사파이어 +1", game.Screen);
            Sweep(game, "w8 d30 w7 d7.5");
            game.Do("press e");
            Assert.Contains("던전 3 / 3", game.Screen);
            Assert.Contains("남은 적 16", game.Screen);
            Sweep(game, "d21 w7 d32 w3 d17 w4.6");
            game.Do("press e");
            // Floor 3's treasure chest stays sealed until its dungeon master is killed. Mithril is
            // still 1, from the vein alone.
            Assert.Contains("던전마스터를 처치하면 보물상자의 봉인이 풀립니다.", game.Screen);
            Assert.Equal(1, game.Saved.mithril);
        }
    }
}
