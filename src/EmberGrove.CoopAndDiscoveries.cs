/*
 * Saves a co-op village snapshot to a server, keeping a retry record on disk, and links that save
 * to an account for play on other devices, with the IMGUI panels that drive both. It also builds
 * dungeon chamber walls and landmarks, closes opened chests again on a wall-clock timer, and reads
 * a difficulty setting. Server writes all go through FlushCoop: PumpCoop calls it on a throttle
 * and ExitCoop calls it before leaving co-op. The coopBusy flag keeps these and the account
 * actions from overlapping. Chest refill times live in progress.chestRefillAt and are checked on
 * restore and once a second after that.
 */
using System;
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Returns true only when the server replied. The request is written to the pending key and
        /// flushed to disk before sending, so a send that throws or a quit mid-send leaves it to be
        /// resent later with the same writeid.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FlushCoop() {
            if (!coopActive || coopConflict) return false;
            try {
                string pending = PlayerPrefs.GetString("Yubelonia.Coop.v1.pending", "");
                // A stored pending request wins over the current save and is resent unchanged,
                // even if the save changed since; the dirty check after the reply picks up that
                // difference.
                CoopRequest req = pending.Length > 0
                    ? JsonUtility.FromJson<CoopRequest>(pending)
                    : new CoopRequest {
                        op = "save", key = coopKey, revision = coopRevision,
                        snapshot = PlayerPrefs.GetString(ActiveSaveKey),
                        writeid = Guid.NewGuid().ToString("N")
                    };
                PlayerPrefs.SetString("Yubelonia.Coop.v1.pending", JsonUtility.ToJson(req));
                PlayerPrefs.Save();
                CoopReply reply = await CoopSend(req);
                coopRevision = reply.revision;
                coopState = reply;
                PlayerPrefs.DeleteKey("Yubelonia.Coop.v1.pending");
                PlayerPrefs.SetInt("Yubelonia.Coop.v1.revision", coopRevision);
                // If the player saved during the await, the save no longer matches the snapshot
                // just sent, so the state stays dirty and PumpCoop sends again.
                coopDirty = PlayerPrefs.GetString(ActiveSaveKey) != req.snapshot;
                PlayerPrefs.SetInt("Yubelonia.Coop.v1.dirty", coopDirty ? 1 : 0);
                PlayerPrefs.Save();
                coopMessage = "서버 저장 완료";
                return true;
            } catch (Exception e) {
                coopMessage = "서버 저장 대기 · 이 Mac에 안전하게 보관 중";
                // HTTP failures and cancellations keep the pending request for a retry and show
                // the waiting message. Any other exception sets coopConflict, which stops
                // FlushCoop and PumpCoop from sending, and shows the exception text.
                if (!(e is System.Net.Http.HttpRequestException) && !(e is System.Threading.Tasks.TaskCanceledException)) {
                    coopConflict = true;
                    coopMessage = e.Message;
                }
                return false;
            }
        }
        /// <summary>
        /// Sends only while in co-op with dirty state, no flush running, no conflict, and the
        /// cooldown passed. Success or failure, the next try waits at least 5 seconds of unscaled
        /// time.
        /// </summary>
        private async void PumpCoop() {
            if (!coopActive || coopBusy || coopConflict || !coopDirty || Time.unscaledTime < coopNextSave) return;
            coopBusy = true;
            try { await FlushCoop(); } finally { coopBusy = false; coopNextSave = Time.unscaledTime + 5f; }
        }
        /// <summary>
        /// Saves first so the outgoing snapshot has the latest state. If the first flush resent an
        /// older pending request, or the save changed during it, a second flush sends the current
        /// save. Any failure, or state still dirty after that, returns early and leaves co-op
        /// active. Only a clean flush swaps progress for a new Progress before Load and Village
        /// run.
        /// </summary>
        private async void ExitCoop() {
            if (coopBusy) return;
            coopBusy = true;
            Save();
            try {
                if (!await FlushCoop()) return;
                if (coopDirty) {
                    coopMessage = "최신 저장을 보내고 있어요…";
                    if (!await FlushCoop() || coopDirty) return;
                }
                coopActive = false;
                coopDirty = false;
                progress = new Progress();
                Load();
                Village();
                coopMenu = false;
            } finally { coopBusy = false; }
        }
        /// <summary>
        /// Shows the account panel instead while coopAccount is set. GUI.enabled turns off buttons
        /// while coopBusy and is set back to true after each group so later controls are not
        /// greyed.
        /// </summary>
        private void DrawCoop() {
            if (coopAccount) { DrawCoopAccount(); return; }
            Panel(new Rect(0, 0, 1280, 800), new Color(.02f,.04f,.04f,.96f));
            FantasyFrame(new Rect(180, 95, 920, 610));
            Text(220,120,830,"협동 마을 · 개인 저장 준비판", title);
            Text(220,170,830,"주민 최대 20명 · 집과 농장, 돈은 각자 별도 저장", label);
            if (!coopActive) {
                Text(220,220,200,"모험가 이름",label);
                // Name input is capped at 16 characters and the invite code at 8.
                coopName = GUI.TextField(new Rect(440,215,600,42),coopName,16,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});
                Text(220,275,200,"마을 초대 코드",label);
                coopCode = GUI.TextField(new Rect(440,270,600,42),coopCode,8,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});
                GUI.enabled = !coopBusy;
                if (GUI.Button(new Rect(220,335,250,48),"새 마을 저장 만들기", button)) ConnectCoop("create");
                if (GUI.Button(new Rect(490,335,250,48),"초대 코드로 참가", button)) ConnectCoop("join");
                if (GUI.Button(new Rect(760,335,280,48),"내 서버 저장 이어하기", button)) ConnectCoop("load");
                GUI.enabled = true;
                Text(220,410,820,"기존 혼자 하는 게임과 분리된 새 집·농장으로 시작합니다.",small);
                Text(220,445,820,"현재는 개인 저장과 주민 명부를 공유합니다. 같은 화면 이동·방문은 준비 중입니다.",small);
                Text(220,480,820,"아이디에 연결하면 다른 기기에서도 이어 할 수 있습니다. 복구 코드를 보관하세요.",small);
            } else {
                Text(220,215,820,"마을 코드  "+coopState.code+"   ·   "+coopState.members.Length+" / 20명",label);
                for (int i = 0; i < coopState.members.Length; i++) {
                    var m = coopState.members[i];
                    // Two columns of ten: member 12 goes to column 1 (x 635) and row 2 (y 310).
                    // The row matching coopState.id gets the arrow, and slot is shown 1-based.
                    Text(225 + (i / 10) * 410, 260 + (i % 10) * 25, 390, (m.id == coopState.id ? "▶ " : "• ")+m.name+" · 터 "+(m.slot+1), small);
                }
                GUI.enabled = !coopBusy;
                if (GUI.Button(new Rect(220,525,390,46), "서버에 저장하고 혼자 모드로", button)) ExitCoop();
                GUI.enabled = true;
            }
            GUI.enabled = !coopBusy;
            if (GUI.Button(new Rect(640,525,400,46), coopActive ? "아이디 연결 / 복구 코드" : "다른 기기 저장 로그인", button)) {
                coopAccount = true; accountMessage = "";
            }
            GUI.enabled = true;
            GUI.Label(new Rect(220,585,600,70),coopBusy?"서버와 연결 중…":coopMessage,new GUIStyle(small){wordWrap=true});
            GUI.enabled = !coopBusy;
            if (GUI.Button(new Rect(845,625,195,45),"닫기",button)) coopMenu = false;
            GUI.enabled = true;
        }
        /// <summary>
        /// Register links the current key to the account. Login and recover return a key that
        /// replaces coopKey and clear the cached revision, code and cache entries. Ops other than
        /// register are refused while a dirty flag or pending request is stored, because changing
        /// the key would leave that save unsent.
        /// </summary>
        private async void CoopAccountAction(string op) {
            if (coopBusy) return; coopBusy = true; bool load = false;
            EnsureCoopKey();
            try {
                if (op != "account_register" && (PlayerPrefs.GetInt("Yubelonia.Coop.v1.dirty",0) != 0 || PlayerPrefs.GetString("Yubelonia.Coop.v1.pending","").Length > 0))
                    throw new Exception("이 기기에 미전송 저장이 있어요. 먼저 기존 협동 저장으로 접속해 저장을 완료해 주세요.");
                // Recovery input is trimmed before sending; the password field is cleared in the
                // finally whatever the outcome.
                CoopReply r = await CoopSend(new CoopRequest { op = op, username = accountUser, password = accountPassword, recovery = accountRecovery.Trim(), key = coopKey });
                if (op == "account_register") { newRecovery = r.recovery; accountMessage = "현재 집·농장·돈을 아이디에 연결했어요. 아래 복구 코드를 따로 보관하세요."; }
                else {
                    coopKey = r.key; PlayerPrefs.SetString("Yubelonia.Coop.v1.key", coopKey); PlayerPrefs.DeleteKey("Yubelonia.Coop.v1.cache"); PlayerPrefs.DeleteKey("Yubelonia.Coop.v1.revision"); PlayerPrefs.DeleteKey("Yubelonia.Coop.v1.code"); PlayerPrefs.Save();
                    newRecovery = r.recovery; accountMessage = op == "account_recover" ? "비밀번호를 바꿨어요. 새 복구 코드를 보관한 후 돌아가 저장을 이어 하세요." : "로그인 완료";
                    load = op == "account_login";
                }
            } catch (Exception e) { accountMessage = e.Message; }
            finally { coopBusy = false; accountPassword = ""; }
            // Runs after the finally has cleared coopBusy, and only for a successful login.
            if (load) { coopAccount = false; ConnectCoop("load"); }
        }
        private void DrawCoopAccount() {
            Panel(new Rect(0,0,1280,800), new Color(.02f,.04f,.04f,.96f));
            FantasyFrame(new Rect(180,95,920,610));
            Text(220,120,830,"모험가 계정 · 기기 간 이어하기", title);
            Text(220,180,820,"아이디: 영문·숫자·밑줄 3~24자 / 비밀번호: 12자 이상", small);
            Text(220,225,200,"아이디",label);
            accountUser = GUI.TextField(new Rect(440,220,600,40),accountUser,24,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});
            Text(220,280,200,"비밀번호",label);
            accountPassword = GUI.PasswordField(new Rect(440,275,600,40),accountPassword,'●',128,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});
            Text(220,335,200,"복구 코드",label);
            accountRecovery = GUI.PasswordField(new Rect(440,330,600,40),accountRecovery,'●',32,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});
            // Linking an account needs an active co-op save; login and recovery are offered only
            // outside co-op.
            GUI.enabled = !coopBusy && coopActive;
            if (GUI.Button(new Rect(220,390,250,45),"저장에 계정 연결",button)) CoopAccountAction("account_register");
            GUI.enabled = !coopBusy && !coopActive;
            if (GUI.Button(new Rect(490,390,250,45),"로그인",button)) CoopAccountAction("account_login");
            if (GUI.Button(new Rect(760,390,280,45),"비밀번호 복구",button)) CoopAccountAction("account_recover");
            GUI.enabled = true;
            GUI.Label(new Rect(220,455,820,70),coopBusy?"계정을 확인하고 있어요…":accountMessage,new GUIStyle(small){wordWrap=true});
            // A recovery code is shown, with a copy button, only after the server returned one.
            if (newRecovery.Length > 0) {
                GUI.Label(new Rect(220,530,820,35),"복구 코드: "+newRecovery,small);
                if (GUI.Button(new Rect(220,580,250,42),"복구 코드 복사",button)) GUIUtility.systemCopyBuffer = newRecovery;
            } else Text(220,535,820,"복구할 때 비밀번호 칸에 새 비밀번호를 입력하세요. 기존 접속은 만료됩니다.",small);
            GUI.enabled = !coopBusy;
            // Going back clears the recovery code on screen and both secret fields.
            if (GUI.Button(new Rect(845,625,195,45),"돌아가기",button)) { coopAccount = false; newRecovery=""; accountRecovery=accountPassword=""; }
            GUI.enabled = true;
        }
        /// <summary>
        /// The last enemy stands at (33, 0). The rest fill lanes of three at x -25, 0 and 25, odd
        /// packs shifted 3 right, y = (pack-1)*5. For example i=0 is (-25,-5) and i=4 is (3,0).
        /// </summary>
        private Vector2 DungeonEnemyPoint(int i, int count) { if (i == count - 1) return new Vector2(33, 0); int lane = i % 3, pack = i / 3; return new Vector2(-25 + lane * 25 + (pack % 2) * 3, (pack - 1) * 5); }
        private void BuildDungeonChambers() {
            // Gaps are left where |x - 26| < 3.5, so x = 24 through 28.5 stay open as a passage
            // through the wall.
            if (room == 1) foreach (float y in new float[] { -9, 9 }) for (float x = 18; x <= 36; x += 1.5f) if (Mathf.Abs(x - 26) >= 3.5f) DungeonRock(new Vector2(x, y));
            // Room 2 gets eight pillar rocks at x ±7 and a trail down the centre from y -17 to 17.
            if (room == 2) { foreach (float x in new float[] { -7, 7 }) foreach (float y in new float[] { -11, -5, 5, 11 }) DungeonRock(new Vector2(x, y)); MakeTrail(new Vector2(0,-17), new Vector2(0,17), 1.4f); }
            // Room 3 leaves a gap where |x-33| < 3; with x stepping 19, 20.5, and so on, x 31
            // through 35.5 stay open.
            if (room == 3) foreach (float y in new float[] { -12.5f, 12.5f }) for (float x = 19; x <= 37; x += 1.5f) if (Mathf.Abs(x - 33) >= 3) DungeonRock(new Vector2(x, y));
            // These walls appear in every room; the gap |x+25| < 3.5 leaves x -27 through -22.5
            // open.
            foreach (float y in new float[] { -12, 12 }) for (float x = -36; x <= -18; x += 1.5f) if (Mathf.Abs(x + 25) >= 3.5f) DungeonRock(new Vector2(x, y));
            // Vertical walls at x ±32, opening y -2.5 through 2.
            foreach (float x in new float[] { -32, 32 }) for (float y = -7; y <= 7; y += 1.5f) if (Mathf.Abs(y) >= 3) DungeonRock(new Vector2(x, y));
            // Each divider is open around y = off and, narrower, y = -off. The wider side flips with the
            // parity of room + dungeonArea, and the two dividers use opposite signs, so the trails,
            // drawn from each side to the wider gap, zigzag.
            foreach (float x in new float[] { -13, 13 }) { float off = (x < 0 ? 1 : -1) * ((room + dungeonArea) % 2 == 0 ? 7 : -7); for (float y = -22; y <= 22; y += 1.5f) if (Mathf.Abs(y - off) >= 3.3f && Mathf.Abs(y + off) >= 2.8f) DungeonRock(new Vector2(x, y)); MakeTrail(new Vector2(x-9,0), new Vector2(x,off), 1.3f); MakeTrail(new Vector2(x,off), new Vector2(x+9,0), 1.3f); }
            // Border rocks sit one unit outside the map half-extents on all four sides.
            for (float x = -MapHalfWidth; x <= MapHalfWidth; x += 1.5f) { DungeonRock(new Vector2(x, -MapHalfHeight - 1)); DungeonRock(new Vector2(x, MapHalfHeight + 1)); }
            for (float y = -MapHalfHeight; y <= MapHalfHeight; y += 1.5f) { DungeonRock(new Vector2(-MapHalfWidth - 1, y)); DungeonRock(new Vector2(MapHalfWidth + 1, y)); }
            // Nine props alternate y 19 and -19 from x -32 to 32 in steps of 8. Area 0 gets trees;
            // other areas get doubled, tinted item drops tracked in scenery.
            for (int i = 0; i < 9; i++) { Vector2 p = new Vector2(-32 + i * 8, i % 2 == 0 ? 19 : -19); if (dungeonArea == 0) Tree(p); else { var r = ItemDrop(19, p, GroveDungeons.Tint(dungeonArea)); r.transform.localScale *= 2; scenery.Add(r); } }
        }
        /// <summary>
        /// Counts are taken before adding so RegisterMapGroup gets the scenery and obstacle entries
        /// for this rock. The wall sprite is built once and cached. Width is about 2.3 units,
        /// varied ±0.18 by position. Sort order 100 - y*10 draws lower rocks on top (y -9 → 190, y
        /// 9 → 10). A missing texture falls back to an item drop.
        /// </summary>
        private void DungeonRock(Vector2 at) { int visualStart = scenery.Count, obstacleStart = obstacles.Count; obstacles.Add(at); Texture2D texture = Resources.Load<Texture2D>("Art/dungeon-wall"); if (texture != null) { if (dungeonWallSprite == null) dungeonWallSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .28f), 100); float scale = (2.3f + Mathf.Sin(at.x * 3 + at.y) * .18f) / dungeonWallSprite.bounds.size.x; var go = Shape("Cavern wall", dungeonWallSprite, at, Vector2.one * scale, Color.Lerp(Color.white, GroveDungeons.Tint(dungeonArea), .18f), 100 - Mathf.RoundToInt(at.y * 10)); go.GetComponent<SpriteRenderer>().flipX = Mathf.Sin(at.x + at.y) > 0; scenery.Add(go); } else { var go = ItemDrop(19, at, new Color(.6f,.69f,.73f)); go.transform.localScale *= 2; scenery.Add(go); } RegisterMapGroup(MapKey("rock", at), 6, at, visualStart, obstacleStart); }
        /// <summary>
        /// Kind 4 tries an ore vein and uses the generic rock shapes if that returns null. Art
        /// sprites are used for kinds 3, 5 and 2 when they load; otherwise primitives draw a chest,
        /// bushes for 0 and 1 (1 with red berries), or a stone cluster, blue for kind 3.
        /// </summary>
        private GameObject DiscoveryProp(Vector2 at, int kind) {
            if (kind == 4) { var vein = CreateOreVein(at); if (vein != null) return vein; }
            var root = new GameObject("Exploration landmark"); root.transform.position = at;
            int order = 100 - Mathf.RoundToInt(at.y * 10);
            // Each part sorts at the prop's order plus its layer; SetParent keeps world position,
            // so parts stay at at+offset.
            Action<Sprite, Vector2, Vector2, Color, int> add = (sprite, offset, size, color, layer) => { var part = Shape("Landmark detail", sprite, at + offset, size, color, order + layer); part.transform.SetParent(root.transform, true); };
            if (kind == 3 && Resources.Load<Sprite>("Art/forgotten-altar") != null) { var shrine = Resources.Load<Sprite>("Art/forgotten-altar"); add(shrine, Vector2.up * .6f, Vector2.one * (2.4f / shrine.bounds.size.x), Color.white, 2); }
            else if (kind == 5 && art.Campfire != null) add(art.Campfire, new Vector2(0,-.4f), Vector2.one * (1.2f / art.Campfire.bounds.size.y), Color.white, 2);
            else if (kind == 2 && Resources.Load<Sprite>("Art/treasure-chest") != null) { var chest = Resources.Load<Sprite>("Art/treasure-chest"); add(chest, Vector2.up * .32f, Vector2.one * (1.55f / chest.bounds.size.x), Color.white, 2); }
            else if (kind == 2) { add(square,new Vector2(0,.05f),new Vector2(1.1f,.65f),new Color(.3f,.17f,.08f),1); add(square,new Vector2(0,.38f),new Vector2(1.15f,.28f),new Color(.49f,.3f,.12f),2); foreach (float x in new float[]{-.37f,.37f}) add(square,new Vector2(x,.1f),new Vector2(.1f,.68f),new Color(.65f,.49f,.23f),3); add(square,new Vector2(0,.15f),new Vector2(.15f,.18f),new Color(.9f,.7f,.25f),4); }
            else if (kind == 0 || kind == 1) for (int i = 0; i < 7; i++) { float x = (i - 3) * .13f; add(triangle,new Vector2(x,.15f+(i%3)*.1f),new Vector2(.25f,.5f),new Color(.19f,.42f,.22f),i); if (kind == 1) add(disc,new Vector2(x,.3f),Vector2.one*.11f,new Color(.7f,.15f,.2f),9); }
            else { add(disc,Vector2.zero,new Vector2(1.2f,.55f),new Color(.3f,.34f,.35f),0); for (int i = 0; i < 3; i++) add(triangle,new Vector2((i-1)*.28f,.25f),new Vector2(.35f,.65f+(i%2)*.2f),kind == 3 ? new Color(.45f,.75f,.95f) : new Color(.5f,.6f,.61f),i+1); }
            return root;
        }
        /// <summary>
        /// A drop that already has a GroveLootShimmer is skipped, so each is dressed once. Gear
        /// glows blue, coins gold, anything else green. Sound is throttled to one per 0.08 s, so a
        /// burst of drops plays once.
        /// </summary>
        private void DressLoot() {
            foreach (Drop drop in drops) {
                if (drop.body == null || drop.body.GetComponent<GroveLootShimmer>() != null) continue;
                Color color = drop.shield > 0 || drop.weapon > 0 || drop.armor > 0 ? new Color(.55f,.8f,1f) : drop.coins > 0 ? new Color(1,.8f,.35f) : new Color(.55f,.9f,.7f);
                drop.body.AddComponent<GroveLootShimmer>().Initialize(color);
                if (Time.unscaledTime - lastDropSound > .08f) { sound.Play(drop.shield > 0 || drop.weapon > 0 || drop.armor > 0 ? "drop_gear" : drop.coins > 0 ? "drop_coin" : "drop_gem"); lastDropSound = Time.unscaledTime; }
            }
        }
        /// <summary>
        /// Wall-clock Unix seconds, so refill timers keep running while the game is closed.
        /// </summary>
        private static long DiscoveryNow { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
        /// <summary>
        /// For an opened village chest, a stored zero means no timer yet, so one starts now. Once
        /// the time has passed, the found bit and timer are both cleared and the chest counts as
        /// closed again.
        /// </summary>
        private void RestoreDiscovery(Discovery d) {
            if (d.kind == 2 && !dungeon && Found(d)) {
                if (progress.chestRefillAt[d.bit] == 0) progress.chestRefillAt[d.bit] = DiscoveryNow + ChestRefillSeconds;
                if (progress.chestRefillAt[d.bit] <= DiscoveryNow) {
                    progress.villageDiscoveries &= ~(1 << d.bit);
                    progress.chestRefillAt[d.bit] = 0;
                }
            }
            UpdateDiscoveryAppearance(d);
        }
        /// <summary>
        /// Opened ore veins are depleted; chests swap between open and closed art, both scaled to
        /// 1.55 units wide. The closed sprite sits 0.32 up as in DiscoveryProp, while the cached
        /// open sprite uses a lower pivot at local zero.
        /// </summary>
        private void UpdateDiscoveryAppearance(Discovery d) {
            if (d.visual == null) return;
            bool opened = Found(d);
            if (d.kind == 4 && opened) { var vein = d.visual.GetComponent<GroveOreVein>(); if (vein != null) vein.Deplete(); return; }
            if (d.kind != 2) return;
            var renderer = d.visual.GetComponentInChildren<SpriteRenderer>();
            if (renderer == null) return;
            if (opened) {
                if (openChestSprite == null) {
                    var tex = Resources.Load<Texture2D>("Art/treasure-chest-open");
                    if (tex != null) openChestSprite = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(.5f,.15f), 100);
                }
                if (openChestSprite != null) { renderer.sprite = openChestSprite; renderer.transform.localPosition = Vector3.zero; renderer.transform.localScale = Vector3.one * (1.55f / openChestSprite.bounds.size.x); }
            } else {
                var chest = Resources.Load<Sprite>("Art/treasure-chest");
                if (chest != null) { renderer.sprite = chest; renderer.transform.localPosition = Vector3.up * .32f; renderer.transform.localScale = Vector3.one * (1.55f / chest.bounds.size.x); }
            }
        }
        /// <summary>
        /// Runs at most once a second outside dungeons. A found chest whose stored time is zero or
        /// already past is closed, and the game saves only if at least one changed.
        /// </summary>
        private void UpdateDiscoveryRespawn() {
            if (dungeon || Time.unscaledTime < nextDiscoveryRefresh) return;
            nextDiscoveryRefresh = Time.unscaledTime + 1;
            bool changed = false;
            foreach (Discovery d in discoveries) {
                if (d.kind != 2 || !Found(d) || progress.chestRefillAt[d.bit] > DiscoveryNow) continue;
                progress.villageDiscoveries &= ~(1 << d.bit);
                progress.chestRefillAt[d.bit] = 0;
                UpdateDiscoveryAppearance(d);
                changed = true;
            }
            if (changed) Save();
        }
        /// <summary>
        /// Minimap at 1.5 pixels per world unit around x 89, y 200, with y flipped. Discoveries are
        /// gold until found, then mint; the gate and player are drawn last.
        /// </summary>
        private void DrawDungeonNavigator() {
            Panel(new Rect(20,140,140,100),new Color(.035f,.06f,.07f,.8f));Text(28,142,125,room==1?"채굴 회랑":room==2?"성소와 기둥":"수호자의 전당",new GUIStyle(small){fontSize=12});
            foreach(Vector2 o in obstacles) Panel(new Rect(89+o.x*1.5f,200-o.y*1.5f,2,2),new Color(.48f,.52f,.5f));
            foreach(Discovery d in discoveries) Panel(new Rect(88+d.at.x*1.5f,199-d.at.y*1.5f,4,4),Found(d)?mint:new Color(.9f,.72f,.3f));
            Panel(new Rect(88+GatePoint.x*1.5f,199,4,5),mint); Panel(new Rect(88+position.x*1.5f,199-position.y*1.5f,4,4),Color.white);
        }
        /// <summary>
        /// One bit per dungeonArea; the exit opens when no enemies remain or the area was cleared
        /// before.
        /// </summary>
        private bool DungeonCleared { get { return (progress.clearedDungeonAreas & 1 << dungeonArea) != 0; } }
        private bool DungeonExitOpen { get { return enemies.Count == 0 || DungeonCleared; } }
        private void ResetDungeonVisit() { Array.Clear(floorKills, 0, 4); Array.Clear(floorFinds, 0, 4); Array.Clear(floorRewards, 0, 4); }
        /// <summary>
        /// Default 1, clamped to 0–2. Easy stretches attack tempo to 1.4 and hard shortens it to
        /// 0.8.
        /// </summary>
        private int Difficulty { get { return Mathf.Clamp(PlayerPrefs.GetInt("Grove.Difficulty", 1), 0, 2); } }
        private string DifficultyName { get { return new[] { "쉬움", "보통", "어려움" }[Difficulty]; } }
        private float AttackTempo { get { return Difficulty == 0 ? 1.4f : Difficulty == 2 ? .8f : 1; } }
        /// <summary>
        /// Cycles 0 → 1 → 2 → 0 and writes to disk at once.
        /// </summary>
        private void CycleDifficulty() { PlayerPrefs.SetInt("Grove.Difficulty", (Difficulty + 1) % 3); PlayerPrefs.Save(); }
        /// <summary>
        /// Base loss is 0, 50 or 75 percent, and each warehouse level takes off 10 points, floored
        /// at 0. On normal with warehouse 2, 0.5 - 0.2 gives "30%".
        /// </summary>
        private string DefeatLoss { get { if (progress.warehouse <= 0) return Difficulty == 0 ? "식량과 나무를 잃지 않았습니다." : Difficulty == 2 ? "식량과 나무를 75% 잃었습니다. 장비는 유지됩니다." : "식량과 나무를 절반 잃었습니다. 장비는 유지됩니다."; return "창고 보호 적용 · 식량과 나무 " + Mathf.RoundToInt(Mathf.Max(0, (Difficulty == 0 ? 0 : Difficulty == 2 ? .75f : .5f) - progress.warehouse * .1f) * 100) + "% 손실 · 장비 유지"; } }
    }
}
