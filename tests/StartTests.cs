/*
 * Drives the title screen and the first steps of play through a Game harness that takes button
 * presses and scripted key or frame commands. The tests check the rendered screen as text, the
 * save read back as Progress, and the Data folder. Persistence tests close one Game in a using
 * block, then build a second Game from the first one's Data, so the second run sees only what the
 * first left on disk.
 */
using System.IO;
using UnityEngine;
using Xunit;
using Progress = EmberGrove.EmberGrove.Progress;

namespace EmberGrove.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartTellsTheStoryThenShowsTheVillage()
        {
            using var game = new Game();
            Assert.Contains("[button ▶ 모험 시작]", game.Screen);
            game.Press("모험 시작");
            Assert.Contains("1 / 3", game.Screen);
            // Pressing e turns the story page the same way a button does, moving it from 1/3 to
            // 2/3.
            game.Do("press e");
            Assert.Contains("2 / 3", game.Screen);
            game.Press("다음");
            game.Press("이야기 시작");
            // The 400 frames pass before the screen is read, so the checks see the village with
            // its first quest line rather than the story pages.
            game.Do("frames 400");
            string screen = game.Screen;
            Assert.DoesNotContain("세계의 기록", screen);
            Assert.Contains("첫 의뢰 · 마을 위쪽의 주민과 이야기하세요.", screen);
            Assert.True(game.Saved.storySeen);
        }

        [Fact]
        public void HelpOpensAndReturns()
        {
            using var game = new Game();
            game.Press("플레이 안내");
            Assert.Contains("주민 의뢰 → 숲의 목수 구출", game.Screen);
            game.Press("돌아가기");
            Assert.Contains("모험 시작", game.Screen);
            Assert.DoesNotContain("주민 의뢰 → 숲의 목수 구출", game.Screen);
        }

        [Fact]
        public void DifficultyCyclesAndIsRememberedAtTheNextStart()
        {
            string data;
            using (var game = new Game())
            {
                // The difficulty cycles 보통 → 어려움 → 쉬움 → 보통 on each press. The four presses here
                // end on 어려움, which the second Game must still show.
                game.Press("난이도: 보통");
                Assert.Contains("난이도: 어려움", game.Screen);
                Assert.Contains("받는 피해 2배", game.Screen);
                game.Press("난이도: 어려움");
                game.Press("난이도: 쉬움");
                Assert.Contains("난이도: 보통", game.Screen);
                game.Press("난이도: 보통");
                data = game.Data;
            }
            using var again = new Game(data: data);
            Assert.Contains("난이도: 어려움", again.Screen);
        }

        [Fact]
        public void QuitSavesAndEndsTheProgram()
        {
            using var game = new Game();
            game.Press("종료");
            Assert.True(game.Ended);
            // A fresh game quits with level 1, and the save lands in PlayerPrefs.json inside the
            // Data folder.
            Assert.True(File.Exists(Path.Combine(game.Data, "PlayerPrefs.json")));
            Assert.Equal(1, game.Saved.level);
        }

        [Fact]
        public void PlayingOnContinuesTheSameJourney()
        {
            string data;
            // The seeded gold 17, wood 9 and level 3 must survive a short walk and a quit, then
            // show again after continuing in a new Game.
            using (var game = Game.Started(new Progress { storySeen = true, gold = 17, wood = 9, level = 3 }))
            {
                game.Do("hold d 20", "quit");
                Assert.True(game.Ended);
                data = game.Data;
            }
            using var again = new Game(data: data);
            Assert.Contains("이어서 모험하기", again.Screen);
            again.Press("이어서 모험하기");
            string screen = again.Screen;
            Assert.Contains("label \"17\"", screen);
            Assert.Contains("label \"9\"", screen);
            Assert.Contains("성장 · Lv.3", screen);
        }

        [Fact]
        public void ABrokenSaveStartsAFreshJourney()
        {
            string data;
            using (var first = new Game())
            {
                // A truncated JSON is written under the save key, so continuing must start over at
                // story page 1/3 and save level 1.
                PlayerPrefs.SetString("Grove.Save.v1", "{\"level\":7,\"gold\":");
                PlayerPrefs.Save();
                data = first.Data;
            }
            using var game = new Game(data: data);
            game.Press("이어서 모험하기");
            Assert.Contains("1 / 3", game.Screen);
            game.Press("닫기");
            Assert.Equal(1, game.Saved.level);
        }

        [Fact]
        public void WalkingMovesThePlayerAndTheCameraIntoTheOpenWorld()
        {
            using var game = Game.Started();
            Assert.Contains("담 안의 피난 마을", game.Screen);
            Assert.Contains("camera @0,0", game.Screen);
            // Holding a for 420 frames and waiting 60 more moves the camera off the origin and
            // into the western forest region.
            game.Do("hold a 420", "frames 60");
            string screen = game.Screen;
            Assert.Contains("서쪽 고목 숲", screen);
            Assert.DoesNotContain("camera @0,0", screen);
        }
    }
}
