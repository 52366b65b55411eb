/*
 * Exercises the co-op personal save over HTTP: creating and joining villages, flushing changes,
 * and switching back to the solo save. It also covers linking an account with password recovery
 * and keeping unsent saves while the server can't be reached. The helpers open the co-op menu,
 * wait for its messages and flip the monster health bar setting, so each test has a change to
 * send. An outage is made by pointing EMBERGROVE_COOP_URL at a closed port mid-game and restoring
 * it in finally.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;
using Progress = EmberGrove.EmberGrove.Progress;

namespace EmberGrove.Tests
{
    /// <summary>
    /// The co-op personal save (HUD 협동 저장) against the stand-in server that EMBERGROVE_COOP_URL names.
    /// </summary>
    public class OnlineTests
    {
        /// <summary>
        /// Loopback port 9 refuses connections, so requests to it fail as if the server were down.
        /// </summary>
        const string ClosedPort = "http://127.0.0.1:9/api/coop";



        /// <summary>Opens the co-op save and makes a new village; the menu stays open.</summary>
        static string Create(Game game, string name)
        {
            game.Press("협동 저장");
            game.Fill(0, name);
            game.Press("새 마을 저장 만들기");
            // Waits for the load message, so the returned screen already shows the village code
            // and the resident list.
            return game.Until("개인 집 · 농장 · 소지품을 불러왔어요.");
        }

        /// <summary>A change to the save the player makes in the pause menu: the monster health bars off.</summary>
        static void HideHealthBars(Game game)
        {
            game.Do("press escape");
            // The button names the current state, so pressing it while it reads 켬 turns the bars
            // off; later checks read 끔 as proof the change survived.
            game.Press("몬스터 체력바: 켬");
            game.Press("계속하기");
        }

        static string PauseMenu(Game game)
        {
            game.Do("press escape");
            // Captures the screen while the pause menu is open, then closes the menu so play
            // continues.
            string screen = game.Screen;
            game.Press("계속하기");
            return screen;
        }

        [Fact]
        public void CreateGivesAVillageCodeAndPlayIsFlushedToTheServer()
        {
            using var game = Game.Started(new Progress { storySeen = true, gold = 17 });
            string screen = Create(game, "하나");
            Assert.Matches("마을 코드  [A-Z0-9]{1,8}   ·   1 / 20명", screen);
            Assert.Contains("▶ 하나 · 터 1", screen);
            game.Press("닫기");
            // The gold label at x 469 reads 0 although the solo save holds 17, so the co-op save
            // carries its own progress.
            Assert.Contains("label \"0\" @469", game.Screen);
            HideHealthBars(game);
            Assert.Contains("협동 · 저장 대기", game.Screen);
            game.Press("내 협동 저장");
            game.Until("서버 저장 완료");
            game.Press("닫기");
            Assert.Contains("협동 · 개인 저장", game.Screen);
            // A local change waits until the manual save reaches the server; the PlayerPrefs cache
            // then holds the changed setting.
            Assert.Contains("\"hideMonsterHealth\":true", PlayerPrefs.GetString("Yubelonia.Coop.v1.cache"));
        }

        [Fact]
        public void JoinListsBothResidentsAndAWrongCodeShowsTheServersError()
        {
            string code;
            using (var first = Game.Started())
                code = Regex.Match(Create(first, "하나"), "마을 코드  (\\w+)").Groups[1].Value;
            using var second = Game.Started();
            second.Press("협동 저장");
            second.Fill(0, "둘");
            // A code the server doesn't know brings its error to the screen; the real code typed
            // in lower case is then accepted.
            second.Fill(1, "IIIIII");
            second.Press("초대 코드로 참가");
            second.Until("그 초대 코드의 마을을 찾지 못했어요.");
            second.Fill(1, code.ToLowerInvariant());
            second.Press("초대 코드로 참가");
            string screen = second.Until("마을 코드  " + code + "   ·   2 / 20명");
            Assert.Contains("• 하나 · 터 1", screen);
            Assert.Contains("▶ 둘 · 터 2", screen);
        }

        [Fact]
        public void LeavingBringsTheSoloSaveBackAndTheCoopSaveResumesLaterAsItWas()
        {
            string data;
            using (var game = Game.Started(new Progress { storySeen = true, gold = 17 }))
            {
                Create(game, "하나");
                game.Press("닫기");
                HideHealthBars(game);
                game.Press("내 협동 저장");
                game.Press("서버에 저장하고 혼자 모드로");
                // Back in solo mode the 17 gold and the untouched setting return, with no co-op
                // status label.
                string solo = game.Until("label \"17\" @469");
                Assert.DoesNotContain("협동 · ", solo);
                Assert.Contains("몬스터 체력바: 켬", PauseMenu(game));
                game.Do("quit");
                data = game.Data;
            }
            using var later = new Game(data: data);
            later.Press("이어서 모험하기");
            later.Press("협동 저장");
            later.Press("내 서버 저장 이어하기");
            // The server and local copies match, so resuming shows no mismatch warning, and the
            // co-op gold and setting come back.
            Assert.DoesNotContain("서버와 로컬 저장이 달라", later.Until("개인 집 · 농장 · 소지품을 불러왔어요."));
            later.Press("닫기");
            Assert.Contains("label \"0\" @469", later.Screen);
            Assert.Contains("몬스터 체력바: 끔", PauseMenu(later));
        }

        [Fact]
        public void AnAccountLinksTheSaveLogsInOnAnotherFolderAndRecoversThePassword()
        {
            // A random user name keeps runs apart on a shared server.
            string user = "u" + Guid.NewGuid().ToString("N").Substring(0, 12), recovery;
            using (var game = Game.Started())
            {
                Create(game, "하나");
                game.Press("닫기");
                HideHealthBars(game);
                game.Press("내 협동 저장");
                game.Until("서버 저장 완료");
                game.Press("아이디 연결 / 복구 코드");
                game.Fill(0, user);
                game.Fill(1, "correct-horse-1");
                game.Press("저장에 계정 연결");
                recovery = Regex.Match(game.Until("복구 코드: "), "복구 코드: ([A-Z0-9-]+)").Groups[1].Value;
            }
            using (var other = Game.Started())
            {
                other.Press("협동 저장");
                other.Press("다른 기기 저장 로그인");
                other.Fill(0, user);
                other.Fill(1, "correct-horse-1");
                other.Press("로그인");
                other.Until("개인 집 · 농장 · 소지품을 불러왔어요.");
                other.Press("닫기");
                Assert.Contains("몬스터 체력바: 끔", PauseMenu(other));
            }
            using var third = Game.Started();
            third.Press("협동 저장");
            third.Press("다른 기기 저장 로그인");
            third.Fill(0, user);
            third.Fill(1, "brand-new-pass-2");
            // Recovery accepts the code in lower case, sets the new password and shows a new code
            // in place of the old. After that the old password fails and the new one logs in.
            third.Fill(2, recovery.ToLowerInvariant());
            third.Press("비밀번호 복구");
            string screen = third.Until("비밀번호를 바꿨어요.");
            Assert.DoesNotContain(recovery, screen);
            Assert.Matches("복구 코드: [A-Z0-9]{4}-", screen);
            third.Fill(1, "correct-horse-1");
            third.Press("로그인");
            third.Until("아이디 또는 비밀번호가 맞지 않아요.");
            third.Fill(1, "brand-new-pass-2");
            third.Press("로그인");
            third.Until("개인 집 · 농장 · 소지품을 불러왔어요.");
        }

        [Fact]
        public void WhileTheServerIsDownTheUnsentSaveIsKeptAndGoesThroughOnceItIsBack()
        {
            // The original URL is kept so that finally restores it for other tests, even when an
            // assertion throws.
            string url = Environment.GetEnvironmentVariable("EMBERGROVE_COOP_URL"), data;
            try
            {
                using (var game = Game.Started())
                {
                    Create(game, "하나");
                    game.Press("닫기");
                    // The switch comes after creating, so only the flush of the health bar change
                    // fails and stays waiting locally.
                    Environment.SetEnvironmentVariable("EMBERGROVE_COOP_URL", ClosedPort);
                    HideHealthBars(game);
                    game.Press("내 협동 저장");
                    game.Until("서버 저장 대기 · 이 Mac에 안전하게 보관 중");
                    game.Do("quit");
                    data = game.Data;
                }
                using var later = new Game(data: data);
                later.Press("이어서 모험하기");
                later.Press("협동 저장");
                later.Press("내 서버 저장 이어하기");
                later.Until("연결되지 않았어요. 이 Mac의 미전송 저장은 보존됩니다.");
                // The pending entry stores the save as an escaped JSON string, hence the backslash
                // before the quote.
                Assert.Contains("hideMonsterHealth\\\":true", PlayerPrefs.GetString("Yubelonia.Coop.v1.pending"));
                Environment.SetEnvironmentVariable("EMBERGROVE_COOP_URL", url);
                later.Press("내 서버 저장 이어하기");
                later.Until("개인 집 · 농장 · 소지품을 불러왔어요.");
                later.Until("서버 저장 완료");
                // Once the waiting save goes through, the pending entry reads empty.
                Assert.Equal("", PlayerPrefs.GetString("Yubelonia.Coop.v1.pending", ""));
                later.Press("닫기");
                Assert.Contains("몬스터 체력바: 끔", PauseMenu(later));
            }
            finally { Environment.SetEnvironmentVariable("EMBERGROVE_COOP_URL", url); }
        }
    }
}
