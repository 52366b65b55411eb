/*
 * Runs party expeditions over HTTP with up to two players: this process's game and, when needed, a
 * second copy of the built example driven through its standard input and output. Other mirrors the
 * Game command interface for that process. Look rebuilds the world positions of the player and
 * monsters from the drawn rectangles, so a test can steer and fight. Tests cover lobby creation
 * and joining, clearing floor one and its chest, leaving mid-expedition, and losing the server
 * through a closed port in EMBERGROVE_PARTY_URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

namespace EmberGrove.Tests
{
    /// <summary>
    /// The party expedition (P in the village) against the stand-in server that EMBERGROVE_PARTY_URL
    /// names; a second player is a second example process.
    /// </summary>
    public class PartyTests
    {
        /// <summary>
        /// Loopback port 9 refuses connections, so party requests to it fail.
        /// </summary>
        const string ClosedPort = "http://127.0.0.1:9/api/party";

        /// <summary>Another player: the built example in a process of its own, with its own data folder.</summary>
        sealed class Other : IDisposable
        {
            readonly Process process;

            public Other()
            {
                // Input is UTF-8 without a byte order mark, so no mark precedes the first command
                // and Korean text in typed commands arrives intact.
                var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\"")
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
                    StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8
                };
                // Its own data folder keeps the two players' saves apart.
                start.Environment["EMBERGROVE_DATA"] = Path.Combine(Path.GetTempPath(), "embergrove-test-" + Guid.NewGuid().ToString("N"));
                process = Process.Start(start);
                // Ends on the party menu, so callers start by clicking its fields and buttons at
                // screen points.
                Do("click 640 347", "frames 3", "press escape", "frames 3", "press p");
            }

            /// <summary>Runs the commands, then gives what its screen shows.</summary>
            public string Do(params string[] commands)
            {
                // "show" is appended to every batch, so each reply ends in a dump whose last line
                // starts with "camera @", and that line ends the read.
                foreach (string command in commands.Append("show")) process.StandardInput.WriteLine(command);
                process.StandardInput.Flush();
                var screen = new StringBuilder();
                while (true)
                {
                    var line = process.StandardOutput.ReadLineAsync();
                    // Each line gets 20 seconds; a timeout or end of stream means the process
                    // stopped, and the message carries what was read so far.
                    Assert.True(line.Wait(20000) && line.Result != null, "the other example stopped\n" + screen);
                    screen.AppendLine(line.Result);
                    if (line.Result.StartsWith("camera @")) return screen.ToString();
                }
            }

            public string Until(string text)
            {
                var clock = Stopwatch.StartNew();
                string screen = Do();
                while (!screen.Contains(text) && clock.Elapsed.TotalSeconds < 10) screen = Do("frames 6");
                Assert.Contains(text, screen);
                return screen;
            }

            public void Dispose()
            {
                // IOException is ignored in case the process already exited; after five seconds
                // the whole process tree is killed.
                try { process.StandardInput.WriteLine("quit"); process.StandardInput.Close(); } catch (IOException) { }
                if (!process.WaitForExit(5000)) process.Kill(true);
                process.Dispose();
            }
        }



        /// <summary>P in the village, a name, 새 파티 만들기: the lobby's invitation code.</summary>
        static string Create(Game game, string name)
        {
            game.Do("press p");
            game.Fill(0, name);
            game.Press("새 파티 만들기");
            return Regex.Match(game.Until("초대 코드  "), "초대 코드  (\\w+)").Groups[1].Value;
        }

        static bool Near(float a, float b) { return Mathf.Abs(a - b) < .1f; }

        /// <summary>
        /// Where the player and the standing mobs are, in world units, read from what the expedition
        /// draws: the player's name label and the mobs' health bars (black under ember, 60 wide, 5 high);
        /// 80 pixels to a unit around the camera. The mob bars' ember widths come out too.
        /// </summary>
        static Vector2 Look(string screen, List<Vector2> mobs, List<float> health)
        {
            // The last camera line gives the camera's world position after the 8 characters of
            // "camera @".
            string[] at = screen.Split('\n').Last(l => l.StartsWith("camera @")).Substring(8).Split(',');
            var camera = new Vector2(float.Parse(at[0], CultureInfo.InvariantCulture), float.Parse(at[1], CultureInfo.InvariantCulture));
            var drawn = EngineHost.Screen.ToList();
            // The first 170 × 22 label is taken as the player's name.
            Drawn name = drawn.First(d => d.Kind == "label" && Near(d.Rect.width, 170) && Near(d.Rect.height, 22));
            mobs.Clear(); health.Clear();
            for (int i = 0; i + 1 < drawn.Count; i++)
            {
                Drawn bar = drawn[i];
                if (bar.Kind != "texture" || !Near(bar.Rect.height, 5) || !Near(bar.Rect.width, 60)) continue;
                // The bar 55 pixels right of and 25 below the name label is the player's own, so
                // it and its fill are skipped.
                if (Near(bar.Rect.x, name.Rect.x + 55) && Near(bar.Rect.y, name.Rect.y + 25)) { i++; continue; }
                // A bar's centre is 30 pixels in, and it is drawn 1.5 units above its mob: a bar
                // at (690, 300) with the camera at (0, 0) puts the mob at (1, -0.25).
                mobs.Add(camera + new Vector2((bar.Rect.x + 30 - 640) / 80f, (400 - bar.Rect.y) / 80f - 1.5f));
                // The next drawn item is the ember fill, whose width out of 60 is the mob's
                // health.
                health.Add(drawn[i + 1].Rect.width);
                i++;
            }
            // Takes the label's centre 85 pixels in and a point 18 pixels below its top, which
            // sits 1.2 units above the player.
            return camera + new Vector2((name.Rect.x + 85 - 640) / 80f, (400 - name.Rect.y - 18) / 80f - 1.2f);
        }

        /// <summary>
        /// The larger axis of the offset picks the key, and a tie goes to the vertical, so (2, 2)
        /// gives w.
        /// </summary>
        static string Toward(Vector2 d) { return Mathf.Abs(d.x) > Mathf.Abs(d.y) ? (d.x > 0 ? "d" : "a") : (d.y > 0 ? "w" : "s"); }

        [Fact]
        public void PInTheVillageOpensThePartyMenuAndCreateShowsTheLobbyWithItsCode()
        {
            using var game = Game.Started();
            game.Do("press p");
            Assert.Contains("모험가 파티 · 최대 6명", game.Screen);
            string code = Create(game, "대장");
            string screen = game.Screen;
            Assert.Matches("^[A-Z0-9]{6}$", code);
            Assert.Contains("초대 코드  " + code + "     1 / 6", screen);
            Assert.Contains("★ 대장 (나)", screen);
            Assert.Contains("[button 함께 출발]", screen);
        }

        [Fact]
        public void ASecondExampleJoinsByCodeAndBothAreInTheLobbyWhileAWrongCodeShowsTheServersError()
        {
            using var game = Game.Started();
            string code = Create(game, "대장");
            using var other = new Other();
            // Clicks on the other game's party fields: three backspaces come before the name, and
            // six clear the wrong code before the real one goes in, in lower case.
            other.Do("click 730 286", "type \\b\\b\\b둘째", "click 730 341", "type IIIIII", "click 820 420");
            other.Until("그 초대 코드의 파티를 찾지 못했어요.");
            other.Do("click 730 341", "type \\b\\b\\b\\b\\b\\b" + code.ToLowerInvariant(), "click 820 420");
            string screen = other.Until("초대 코드  " + code + "     2 / 6");
            Assert.Contains("★ 대장", screen);
            Assert.Contains("• 둘째 (나)", screen);
            // Only the leader, marked ★, gets the start button; the joiner's is disabled.
            Assert.Contains("[button 파티장의 출발을 기다리는 중] (disabled)", screen);
            screen = game.Until("2 / 6");
            Assert.Contains("★ 대장 (나)", screen);
            Assert.Contains("• 둘째", screen);
        }

        [Fact]
        public void PlayStartsFloorOneFightsItClearAndItsChestGivesOneRewardToTheSave()
        {
            using var game = Game.Started();
            Create(game, "대장");
            game.Press("함께 출발");
            string screen = game.Until("파티 원정 · 1명 · 1 / 3");
            Assert.Contains("몬스터 6마리", screen);
            var mobs = new List<Vector2>();
            var health = new List<float>();
            Vector2 start = Look(screen, mobs, health);
            var clock = Stopwatch.StartNew();
            // Holds F in short bursts until the "방어" label is drawn, within five seconds of the
            // clock.
            while (!screen.Contains("label \"방어\"") && clock.Elapsed.TotalSeconds < 5) { game.Do("hold f 6"); Thread.Sleep(10); screen = game.Screen; }
            Assert.Contains("label \"방어\"", screen);
            // To each mob in turn (or where the next one stood), faced and struck; dodging on the long ways.
            var stood = new[] { new Vector2(-25, -5), new Vector2(0, -5), new Vector2(25, -5), new Vector2(-22, 0), new Vector2(3, 0), new Vector2(33, 0) };
            var spawns = new List<Vector2>();
            bool wounded = false;
            var dodged = Stopwatch.StartNew();
            while (!screen.Contains("구역 정리 완료") && clock.Elapsed.TotalSeconds < 60)
            {
                Vector2 me = Look(screen, mobs, health);
                // A fill narrower than 59 pixels means some mob took damage.
                wounded |= health.Exists(w => w < 59);
                if (spawns.Count == 0) spawns.AddRange(stood);
                spawns.RemoveAll(s => (s - me).magnitude < 2.5f);
                Vector2 d = (mobs.Count > 0 ? mobs.OrderBy(m => (m - me).sqrMagnitude).First() : spawns.OrderBy(s => (s - me).sqrMagnitude).First()) - me;
                // Within 1.25 units, a one-frame hold faces the mob and two J presses four frames
                // apart strike. Farther off, the player walks six frames and dodges with space
                // when over 4 units away and at least 0.7 seconds after the last dodge.
                if (mobs.Count > 0 && d.magnitude < 1.25f) game.Do("hold " + Toward(d) + " 1", "press j", "frames 4", "press j", "frames 4");
                else
                {
                    game.Do("hold " + Toward(d) + " 6");
                    if (d.magnitude > 4 && dodged.Elapsed.TotalSeconds > .7) { game.Do("press space"); dodged.Restart(); }
                }
                Thread.Sleep(15);
                screen = game.Screen;
            }
            Assert.True(Look(screen, mobs, health).x > start.x + 20, "the moves did not reach the server");
            Assert.True(wounded, "no mob's health bar fell");
            Assert.Contains("구역 정리 완료 · 개인 상자 열기", screen);
            int gold = game.Saved.gold;
            game.Do("press e");
            screen = game.Until("개인 보상 · 동전 ");
            int reward = int.Parse(Regex.Match(screen, "개인 보상 · 동전 (\\d+)").Groups[1].Value);
            // Opening the chest with E adds the shown reward once: further frames change nothing,
            // and a single reward id is recorded.
            Assert.Equal(gold + reward, game.Saved.gold);
            for (int i = 0; i < 5; i++) { Thread.Sleep(20); game.Do("frames 12"); }
            Assert.Equal(gold + reward, game.Saved.gold);
            Assert.Single(game.Saved.partyRewardIds);
            game.Press("다음 층으로");
            Assert.Contains("몬스터 8마리", game.Until("파티 원정 · 1명 · 2 / 3"));
        }

        [Fact]
        public void LeavingReturnsToTheVillageWhileTheOtherPlayerStays()
        {
            using var other = new Other();
            // The other player creates the party, so this game joins by typing the code into field
            // 1.
            other.Do("click 445 420");
            string code = Regex.Match(other.Until("초대 코드  "), "초대 코드  (\\w+)").Groups[1].Value;
            using var game = Game.Started();
            game.Do("press p");
            game.Fill(1, code);
            game.Press("코드로 참가");
            game.Until("2 / 6");
            // Enter starts the expedition from the other game's lobby, and this game follows in as
            // the second player.
            other.Do("press enter", "frames 12");
            game.Until("파티 원정 · 2명 · 1 / 3");
            game.Press("파티 메뉴");
            // Leaving puts this game back in the village at camera (0, 0) with the party menu
            // open, while the other game carries on alone.
            game.Press("파티 나가기 · 마을로");
            string screen = game.Screen;
            Assert.Contains("[button 새 파티 만들기]", screen);
            Assert.Contains("camera @0,0", screen);
            game.Press("닫기");
            Assert.Contains("담 안의 피난 마을", game.Screen);
            other.Until("파티 원정 · 1명 · 1 / 3");
        }

        [Fact]
        public void WithoutTheServerCreateSaysSoAndAPartyThatLosesItFor20SecondsReturnsToTheVillage()
        {
            // The original URL is restored in finally, so later tests reach the server even after
            // a failure.
            string url = Environment.GetEnvironmentVariable("EMBERGROVE_PARTY_URL");
            try
            {
                using var game = Game.Started();
                // Creating without a server shows the connection error, and restoring the URL lets
                // the next create succeed.
                Environment.SetEnvironmentVariable("EMBERGROVE_PARTY_URL", ClosedPort);
                game.Do("press p");
                game.Press("새 파티 만들기");
                game.Until("서버에 연결하지 못했습니다. 인터넷 연결을 확인하고 다시 시도해 주세요.");
                Environment.SetEnvironmentVariable("EMBERGROVE_PARTY_URL", url);
                game.Press("새 파티 만들기");
                game.Until("초대 코드  ");
                game.Do("press enter");
                game.Until("파티 원정 · 1명 · 1 / 3");
                // Cutting the server mid-expedition first shows the retry message. The 1100 frames
                // let the retry run out, and the game returns to the village at (0, 0) with the
                // party menu open.
                Environment.SetEnvironmentVariable("EMBERGROVE_PARTY_URL", ClosedPort);
                game.Until("연결을 다시 시도하고 있어요…");
                game.Do("frames 1100");
                string screen = game.Until("연결이 끊어져 마을로 돌아왔습니다. 받은 보상은 저장되었습니다.");
                Assert.Contains("camera @0,0", screen);
                Assert.Contains("[button 새 파티 만들기]", screen);
            }
            finally { Environment.SetEnvironmentVariable("EMBERGROVE_PARTY_URL", url); }
        }
    }
}
