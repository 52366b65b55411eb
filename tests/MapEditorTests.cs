/*
 * Drives the map editor through the game's command interface and checks both what it draws and the
 * layout JSON it writes into the game's data folder. The helpers turn world points into screen
 * clicks and start games on prepared or reused data folders. They also read label positions back
 * out of the screen dump, so zoom and panning can be measured in pixels. Each test opens the
 * editor with F2 or the HUD button, edits, then saves or cancels. Later starts in the same folder
 * check that a saved layout comes back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;
using Item = EmberGrove.EmberGrove.MapItem;
using Layout = EmberGrove.EmberGrove.VillageLayout;
using Progress = EmberGrove.EmberGrove.Progress;

namespace EmberGrove.Tests
{
    public class MapEditorTests
    {
        /// <summary>A click on the world point (x, y) while the editor's camera stands at (cx, cy) at zoom 5.</summary>
        static string At(float x, float y, float cx = 0, float cy = 0)
        {
            // The screen centre is (640, 400), zoom 5 gives 80 pixels per unit, and screen y grows
            // downward, so At(3, -0.5f) becomes "click 880 440". The invariant format keeps a
            // decimal point in any culture: At(-3, 3.82f) gives "click 400 94.4".
            return FormattableString.Invariant($"click {640 + (x - cx) * 80} {400 - (y - cy) * 80}");
        }

        /// <summary>
        /// Reads a written layout file back into the game's own layout type, so assertions check
        /// what was really saved rather than the screen.
        /// </summary>
        static Layout Layout(Game game, string file = "village-layout.json")
        {
            return JsonUtility.FromJson<Layout>(File.ReadAllText(Path.Combine(game.Data, file)));
        }

        /// <summary>A game started on a data folder that already holds this village layout file.</summary>
        static Game StartedWith(string layoutJson)
        {
            // A fresh folder per game under the temp path keeps games from reading each other's
            // layouts.
            string data = Path.Combine(Path.GetTempPath(), "embergrove-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "village-layout.json"), layoutJson);
            var game = new Game(new Progress { storySeen = true }, data);
            // The opening click and two frames run here, so callers get a game with this layout
            // already loaded and can press F2 at once.
            game.Do("click 640 347", "frames 2");
            return game;
        }

        /// <summary>The next start in the same data folder, played on.</summary>
        static Game Again(string data)
        {
            // No progress is passed, so the continue button picks up whatever the earlier run
            // saved in this folder.
            var game = new Game(data: data);
            game.Press("이어서 모험하기");
            return game;
        }

        static float LabelX(Game game, string text)
        {
            // Matches the dump's `label "text" @x,` entry and captures x. Regex.Match takes the
            // first such label if the text appears twice, and the failure message carries the
            // whole screen.
            Match m = Regex.Match(game.Screen, "label \"" + Regex.Escape(text) + "\" @([-0-9.]+),");
            Assert.True(m.Success, text + " not in\n" + game.Screen);
            return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A tolerance of 0.05 pixel absorbs float rounding in the drawn positions.
        /// </summary>
        static void Near(float expected, float actual) { Assert.True(Math.Abs(expected - actual) < 0.05f, expected + " ≠ " + actual); }

        /// <summary>The mouse wheel over the map: a right click there picks nothing, then the wheel turns.</summary>
        static void Wheel(Game game, float by) { game.Do("rclick 760 400", "scroll " + by); }

        /// <summary>
        /// Cancel must drop the oak: after reopening through the HUD button, a click one unit above
        /// where it stood selects nothing. The oak placed and saved the second time is selectable
        /// after F2.
        /// </summary>
        [Fact]
        public void F2OrTheHudButtonOpensTheEditorAndSaveOrCancelGiveTheWorldBack()
        {
            using var game = Game.Started();
            game.Do("press f2");
            Assert.Contains("마을 / 필드 편집", game.Screen);
            game.Press("참나무");
            game.Do(At(3, -0.5f));
            Assert.Contains("참나무 배치 완료", game.Screen);
            game.Press("변경 취소하고 나가기");
            Assert.Contains("편집을 취소했습니다.", game.Screen);
            Assert.DoesNotContain("마을 / 필드 편집", game.Screen);

            game.Press("맵 편집");
            game.Do(At(3, 0.5f));
            Assert.DoesNotContain("선택됨", game.Screen);
            game.Press("참나무");
            game.Do(At(3, -0.5f));
            game.Press("저장하고 끝내기");
            Assert.Contains("맵 배치를 저장했습니다.", game.Screen);
            Assert.DoesNotContain("마을 / 필드 편집", game.Screen);

            game.Do("press f2", At(3, 0.5f));
            Assert.Contains("선택됨", game.Screen);
        }

        [Fact]
        public void ACoopSaveRefusesTheEditor()
        {
            using var game = Game.Started();
            game.Press("협동 저장");
            game.Press("새 마을 저장 만들기");
            // Gives the co-op menu up to 100 rounds, 50 ms apart, for the server's answer to
            // appear; after that the editor must stay shut from both the HUD button and F2.
            for (int i = 0; i < 100 && !game.Screen.Contains("서버에 저장하고 혼자 모드로"); i++) { Thread.Sleep(50); game.Do("frames 1"); }
            game.Press("닫기");
            game.Press("맵 편집");
            Assert.Contains("협동 저장에서는 맵 편집을 준비 중이에요.", game.Screen);
            Assert.DoesNotContain("마을 / 필드 편집", game.Screen);
            game.Do("press f2");
            Assert.DoesNotContain("마을 / 필드 편집", game.Screen);
        }

        [Fact]
        public void TheViewPansAndZoomsAndEachBrushPlacesWhereAllowedUpToTheCap()
        {
            // Earlier editing left 1491 trees placed and deleted again; nine more things fill the layout.
            var earlier = new Layout();
            // Hidden items still count against the cap: these 1491 plus the nine visible
            // placements below make 1500, so the tenth placement is refused. The i % 40 spreads
            // them along y = -20.
            for (int i = 0; i < 1491; i++) earlier.items.Add(new Item { key = "added:earlier" + i, kind = 0, x = i % 40, y = -20, added = true, hidden = true });
            using var game = StartedWith(JsonUtility.ToJson(earlier));
            // Holding D for 10 frames moves the camera 2 units; holding A for 20 then moves it 4
            // back, to -2.
            game.Do("press f2", "hold d 10");
            Assert.Contains("camera @2,0", game.Screen);
            game.Do("hold a 20");
            Assert.Contains("camera @-2,0", game.Screen);

            // The merchant's house stands 6 units east of the camera: its label moves in as the view zooms out.
            float Expected(float zoom) => 640 + 6 * 400 / zoom - 65;
            Near(Expected(5), LabelX(game, "상인의 집"));
            game.Press("축소");
            Near(Expected(6.5f), LabelX(game, "상인의 집"));
            // Two zoom-ins from 6.5 stop at 5, so 5 is the closest view and one button step is
            // 1.5.
            game.Press("확대");
            game.Press("확대");
            Near(Expected(5), LabelX(game, "상인의 집"));
            // A large wheel turn clamps at zoom 17, about 716.2 pixels, and the zoom-out button
            // then leaves it there.
            Wheel(game, -2000);
            Near(Expected(17), LabelX(game, "상인의 집"));
            game.Press("축소");
            Near(Expected(17), LabelX(game, "상인의 집"));
            Wheel(game, 1000);
            Near(Expected(5), LabelX(game, "상인의 집"));

            // Brings the camera back to x = 0, so At's default camera matches again.
            game.Do("hold d 10");
            game.Press("참나무");
            // (1, 0) lies too close to something already there and is refused; the refused
            // placement adds nothing to the layout.
            game.Do(At(1, 0));
            Assert.Contains("입구·시설·밭 또는 다른 물건과 너무 가깝습니다.", game.Screen);
            game.Do(At(3, -0.5f));
            game.Press("자작나무");
            game.Do(At(-3, -0.5f));
            game.Press("울타리 가로");
            game.Do(At(-3, 3.5f));
            game.Press("울타리 세로");
            game.Do(At(6, -1));
            game.Press("장식 오두막");
            game.Do(At(6, 3));
            Assert.Contains("장식 오두막 배치 완료", game.Screen);

            // Each arrow press pans 3 units, so ten reach x = 30, which the monster clicks pass to
            // At as the camera.
            for (int i = 0; i < 10; i++) game.Press("→");
            Assert.Contains("camera @30,0", game.Screen);
            game.Press("몬스터");
            game.Press("슬라임 서식지");
            game.Do(At(26, 2, 30));
            game.Press("고블린 무리");
            game.Do(At(30, 2, 30));
            game.Press("늑대 서식지");
            game.Do(At(34, 2, 30));
            game.Press("골렘 서식지");
            game.Do(At(30, -3, 30));
            Assert.Contains("골렘 서식지 배치 완료", game.Screen);
            // A new habitat starts with 4 monsters.
            Assert.Contains("늑대 서식지 · 4", game.Screen);
            game.Do(At(26, -2, 30));
            // The tenth visible placement meets the 1500-item cap.
            Assert.Contains("배치 한도에 도달했습니다.", game.Screen);

            game.Press("저장하고 끝내기");
            Layout saved = Layout(game);
            Assert.Equal(1500, saved.items.Count);
            // Only the nine placements are visible, one item of each placed kind; kinds 5 and 6
            // were never placed.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 7, 8, 9, 10 }, saved.items.Where(i => !i.hidden).Select(i => i.kind).OrderBy(k => k));
        }

        [Fact]
        public void ASelectedTreeIsDraggedToANewSpot()
        {
            using var game = Game.Started();
            game.Do("press f2");
            game.Press("참나무");
            game.Do(At(3, -0.5f));
            game.Press("선택 / 옮기기");
            // Substring(5) drops "click" from each At string, giving "drag 880 360 1120 360". The
            // grab is one unit above the tree's base, where it is picked, and the drop moves it 3
            // units east with y unchanged.
            game.Do("drag" + At(3, 0.5f).Substring(5) + At(6, 0.5f).Substring(5));
            game.Press("저장하고 끝내기");
            Item tree = Layout(game).items.Single(i => i.added && i.kind == 0);
            Assert.Equal(6f, tree.x);
            Assert.Equal(-0.5f, tree.y);
        }

        [Fact]
        public void ASelectionResizesRotatesAndDeletesAndTheMapGrowsAndUndoes()
        {
            using var game = Game.Started();
            game.Do("press f2");
            game.Press("참나무");
            game.Do(At(3, -0.5f));
            game.Press("울타리 가로");
            game.Do(At(-3, 3.5f));
            game.Press("선택 / 옮기기");

            game.Do(At(3, 0.5f));
            Assert.Contains("선택됨", game.Screen);
            // Scale steps are 0.1: the oak grows to 1.1 and, further down, the fence shrinks to
            // 0.9.
            game.Press("크게");
            game.Press("회전");
            Assert.Contains("회전은 울타리에 사용할 수 있습니다.", game.Screen);
            // Picks the horizontal fence placed at (-3, 3.5), which, unlike the oak, accepts
            // rotation.
            game.Do(At(-3, 3.82f));
            game.Press("회전");
            game.Press("작게");
            // (4, 3) picks a house that can be entered, and the editor refuses to delete it.
            game.Do(At(4, 3));
            game.Press("선택 물건 삭제");
            Assert.Contains("출입 가능한 집은 삭제할 수 없습니다.", game.Screen);
            game.Do(At(3, 0.5f));
            game.Press("선택 물건 삭제");
            Assert.DoesNotContain("선택됨", game.Screen);
            // A deleted oak can no longer be picked, although the saved file still lists it as
            // hidden.
            game.Do(At(3, 0.5f));
            Assert.DoesNotContain("선택됨", game.Screen);

            // The default map is 108 × 62. Four steps of 20 would reach 188, but width stops at
            // 180, so the fifth press only shows the maximum message.
            for (int i = 0; i < 4; i++) game.Press("가로 +20");
            Assert.Contains("180 × 62", game.Screen);
            game.Press("가로 +20");
            Assert.Contains("최대 크기입니다: 가로 180 · 세로 100", game.Screen);
            // Height goes 62, 72, 82, 92, then stops at 100. The fifth press changes nothing and
            // records no undo step, so one undo returns to 92 and Ctrl+Z to 82.
            for (int i = 0; i < 5; i++) game.Press("세로 +10");
            Assert.Contains("180 × 100", game.Screen);
            game.Press("실행 취소");
            Assert.Contains("180 × 92", game.Screen);
            game.Do("press leftctrl+z");
            Assert.Contains("180 × 82", game.Screen);

            game.Press("저장하고 끝내기");
            Layout saved = Layout(game);
            Assert.Equal((180, 82), (saved.width, saved.height));
            Item oak = saved.items.Single(i => i.kind == 0), fence = saved.items.Single(i => i.kind == 2);
            Assert.True(oak.hidden);
            Assert.Equal(1.1f, oak.scale, 3);
            // Scale is rounded to three places before comparing, since the stored float need not
            // equal 0.9 exactly.
            Assert.Equal((90f, 0.9f), (fence.rotation, (float)Math.Round(fence.scale, 3)));
        }

        [Fact]
        public void MonsterCountButtonsChangeTheSelectedHabitatFromOneToEight()
        {
            using var game = Game.Started();
            game.Do("press f2");
            for (int i = 0; i < 10; i++) game.Press("→");
            game.Press("몬스터");
            game.Press("슬라임 서식지");
            game.Do(At(30, 2, 30));
            game.Press("선택 / 옮기기");
            game.Do(At(30, 2, 30));
            Assert.Contains("4마리", game.Screen);
            // The count starts at 4 and stays within 1 to 8: five presses up stop at 8, eight
            // presses down stop at 1, and one more gives 2. The selection survives each change.
            for (int i = 0; i < 5; i++) game.Press("마릿수 +");
            Assert.Contains("8마리", game.Screen);
            Assert.Contains("선택됨", game.Screen);
            for (int i = 0; i < 8; i++) game.Press("마릿수 −");
            Assert.Contains("1마리", game.Screen);
            game.Press("마릿수 +");
            Assert.Contains("슬라임 서식지 · 2", game.Screen);
            game.Press("저장하고 끝내기");
            // The habitat is the only item this layout writes, so Single finds it.
            Assert.Equal(2, Layout(game).items.Single().count);
        }

        [Fact]
        public void TheSavedLayoutStandsAtTheNextStartAfterARebuildAndLoadsAgainAfterAReset()
        {
            string data;
            using (var game = Game.Started())
            {
                game.Do("press f2");
                game.Press("참나무");
                game.Do(At(3, -0.5f));
                game.Press("저장하고 끝내기");
                game.Do("press f2");
                game.Press("자작나무");
                game.Do(At(-3, -0.5f));
                game.Press("저장하고 끝내기");
                data = game.Data;
                // The second save keeps the first file as .bak, holding only the oak, and leaves
                // no .tmp file behind.
                Assert.Equal(2, Layout(game).items.Count);
                Assert.Single(Layout(game, "village-layout.json.bak").items);
                Assert.False(File.Exists(Path.Combine(data, "village-layout.json.tmp")));
                game.Do("quit");
            }
            using var again = Again(data);
            // Going out to the world map and back rebuilds the village, which must come up with
            // the saved birch.
            again.Press("세계 지도");
            again.Press("피난 마을로 귀환");
            again.Do("press f2", At(-3, 0.5f));
            Assert.Contains("선택됨", again.Screen);

            // Reverting asks first. After confirming, the birch is gone, and loading the saved
            // layout brings the oak back too.
            again.Press("기본 맵으로 되돌리기");
            Assert.Contains("현재 맵을 기본 배치로 되돌릴까요?", again.Screen);
            again.Press("기본 배치로 되돌리기");
            Assert.Contains("기본 배치입니다.", again.Screen);
            again.Do(At(-3, 0.5f));
            Assert.DoesNotContain("선택됨", again.Screen);
            again.Press("저장한 배치 불러오기");
            Assert.Contains("저장한 배치를 불러왔습니다.", again.Screen);
            again.Do(At(3, 0.5f));
            Assert.Contains("선택됨", again.Screen);
        }

        [Fact]
        public void ABrokenLayoutFileIsRefusedAndTheDefaultMapStays()
        {
            // A width of 500 exceeds the 180 maximum, so the whole file is refused. The map keeps
            // its default 108 × 62 without the oak, both at start and when loaded by hand.
            var wide = new Layout { width = 500 };
            wide.items.Add(new Item { key = "added:oak", kind = 0, x = 3, y = -0.5f, added = true });
            using var game = StartedWith(JsonUtility.ToJson(wide));
            game.Do("press f2");
            Assert.Contains("108 × 62", game.Screen);
            game.Do(At(3, 0.5f));
            Assert.DoesNotContain("선택됨", game.Screen);
            game.Press("저장한 배치 불러오기");
            Assert.Contains("불러올 저장 배치가 없거나 파일이 올바르지 않습니다.", game.Screen);
            Assert.Contains("108 × 62", game.Screen);
        }

        [Fact]
        public void AFloorWalledAroundItsStartIsNotSavedAndAnOpenOneStandsWhenEnteredAgain()
        {
            string data;
            using (var game = Game.Started())
            {
                game.Press("세계 지도");
                game.Do("press e");
                game.Press("현재 층 편집");
                Assert.Contains("담 밖의 숲 1층 편집", game.Screen);
                game.Press("석벽");
                // With the camera at x = -37, seven stone walls close in the floor's start, so
                // saving is refused and no floor file is written. Undo removes the last wall at
                // (-39, -2), and the save then writes six walls of kind 6.
                foreach (var (x, y) in new[] { (-35, 0), (-35, 2), (-35, -2), (-37, 2), (-37, -2), (-39, 2), (-39, -2) }) game.Do(At(x, y, -37));
                game.Press("저장하고 끝내기");
                Assert.Contains("저장할 수 없습니다: 시작점·출구·보물·몬스터로 가는 길을 열어 주세요.", game.Screen);
                Assert.False(File.Exists(Path.Combine(game.Data, "dungeon-0-floor-1.json")));
                game.Press("실행 취소");
                game.Press("저장하고 끝내기");
                Assert.Contains("맵 배치를 저장했습니다.", game.Screen);
                Assert.Equal(6, Layout(game, "dungeon-0-floor-1.json").items.Count(i => i.kind == 6));
                data = game.Data;
                game.Do("quit");
            }
            using var again = Again(data);
            again.Press("세계 지도");
            again.Do("press e");
            again.Press("현재 층 편집");
            // After a fresh start, the wall at (-35, 0) is picked half a unit above it, showing
            // that the saved floor was loaded.
            again.Do(At(-35, 0.5f, -37));
            Assert.Contains("선택됨", again.Screen);
        }

        [Fact]
        public void AFloorIsSavedWhileThePlayerStandsAgainstAWall()
        {
            using var game = Game.Started();
            game.Press("세계 지도");
            // Long holds of S and then D push the player against a wall before the editor opens;
            // the save must still pass the path check.
            game.Do("press e", "frames 5", "hold s 50", "hold d 60");
            game.Press("현재 층 편집");
            game.Press("저장하고 끝내기");
            Assert.Contains("맵 배치를 저장했습니다.", game.Screen);
        }

        [Fact]
        public void SpellsReachTheGroundThatAWiderMapAdds()
        {
            using var game = Game.Started(new Progress { storySeen = true, level = 10, intellect = 2 });
            game.Do("press f2");
            game.Press("가로 +20");
            game.Press("저장하고 끝내기");
            // East past the old edge at x = 54, then the whirlwind around the player.
            game.Do("hold d 600", "hold w 40", "hold d 200", "hold s 80", "hold d 200", "press r", "press r", "press r", "rclick 700 400");
            // Mana at 85 of 120 shows the casts were spent out there, beyond the old edge.
            Assert.Contains("마나  85 / 120", game.Screen);
        }
    }
}
