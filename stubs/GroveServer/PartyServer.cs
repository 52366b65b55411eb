// Stands in for the game's party server: parties of up to six on a three-floor expedition,
// simulated in memory by the real time that passes between the players' polls.
using System.Security.Cryptography;

namespace GroveServer
{
    public sealed class PartyRequest
    {
        public int seq, epoch;
        public string op, code, token, name, action;
        public float dx, dy, fx, fy, tx, ty;
        public bool attack, spell, guard, dodge;
        public int protocol = 1;
    }

    /// <summary>
    /// Public fields go on the wire; the internal ones are the server's own and are never sent.
    /// </summary>
    public sealed class PartyPerson
    {
        public string id, name;
        public float x, y, mp, fx, fy, sx, sy;
        public int hp, swing, magic;
        public bool guard, claimed;
        internal string token;
        internal float dx, dy, invincible, dodgeWait;
        internal DateTime seen;
        internal readonly List<PartyReward> rewards = new List<PartyReward>();
    }

    public sealed class PartyMob
    {
        public int id, hp, maxHp, kind;
        public float x, y, wind, tx, ty;
        public bool boss;
        internal float cooldown;
    }

    public sealed class PartyShot
    {
        public string id;
        public float x, y;
        internal float vx, vy, life;
    }

    public sealed class PartyReward
    {
        public string id;
        public int gold, ore, gem, xp;
    }

    public sealed class PartyState
    {
        public bool ok, clear;
        public string error, code, token, you, leader;
        public int protocol, floor, epoch;
        public PartyPerson[] players;
        public PartyMob[] mobs;
        public PartyShot[] shots;
        public PartyReward[] rewards;
    }

    public sealed class PartyServer
    {
        private const int Protocol = 1, MaxPlayers = 6, LastFloor = 3, MaxHp = 30;
        private const float MaxMp = 100, MpPerSecond = 8, HalfWidth = 40, HalfHeight = 22, Speed = 4.3f;
        private const float SwordReach = 1.4f, SpellCost = 25, SpellRadius = 2.5f, ReviveReach = 2.5f, Aggro = 12, ShotSpeed = 9;
        private const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly TimeSpan IdleLimit = TimeSpan.FromSeconds(30);

        private sealed class Party
        {
            public string code, leader;
            public int floor, epoch, lastId;
            public bool clear;
            public DateTime stepped;
            public readonly List<PartyPerson> players = new List<PartyPerson>();
            public readonly List<PartyMob> mobs = new List<PartyMob>();
            public readonly List<PartyShot> shots = new List<PartyShot>();
        }

        private readonly object gate = new object();
        private readonly Dictionary<string, Party> parties = new Dictionary<string, Party>();

        /// <summary>
        /// Takes the request body and gives the reply body.
        /// </summary>
        public string Handle(string body)
        {
            PartyRequest request = Wire.Read<PartyRequest>(body);
            lock (gate)
            {
                return Wire.Write(request == null ? Refuse("요청을 읽지 못했어요.") : Reply(request, DateTime.UtcNow));
            }
        }

        private PartyState Reply(PartyRequest request, DateTime now)
        {
            DropIdle(now);
            if (request.protocol != Protocol) return Refuse("게임 버전이 서버와 맞지 않아요. 게임을 업데이트해 주세요.");
            if (request.op == "create")
            {
                string code;
                do code = RandomNumberGenerator.GetString(CodeLetters, 6); while (parties.ContainsKey(code));
                var created = new Party { code = code, stepped = now };
                parties[code] = created;
                PartyPerson first = Enter(created, request.name, now);
                created.leader = first.id;
                return State(created, first);
            }
            parties.TryGetValue((request.code ?? "").Trim().ToUpperInvariant(), out Party party);
            if (request.op == "join")
            {
                if (party == null) return Refuse("그 초대 코드의 파티를 찾지 못했어요.");
                if (party.players.Count >= MaxPlayers) return Refuse("파티가 가득 찼어요. (최대 6명)");
                return State(party, Enter(party, request.name, now));
            }
            PartyPerson me = party?.players.Find(p => p.token == request.token);
            if (me == null) return Refuse("파티와 연결이 끊어졌어요.");
            if (request.op == "leave")
            {
                Remove(party, me);
                return new PartyState { ok = true, protocol = Protocol };
            }
            if (request.op != "poll") return Refuse("알 수 없는 요청이에요.");
            me.seen = now;
            // Move and guard are held until the next poll; facing follows the client.
            float length = MathF.Sqrt(request.dx * request.dx + request.dy * request.dy);
            me.dx = length > 1 ? request.dx / length : request.dx;
            me.dy = length > 1 ? request.dy / length : request.dy;
            me.guard = request.guard && me.hp > 0;
            if (request.fx * request.fx + request.fy * request.fy > .0001f) { me.fx = request.fx; me.fy = request.fy; }
            Step(party, now);
            // One-shot inputs made for another floor or retry are dropped.
            if (request.epoch == party.epoch) Act(party, me, request);
            Settle(party);
            return State(party, me);
        }

        private PartyPerson Enter(Party party, string name, DateTime now)
        {
            string trimmed = (name ?? "").Trim();
            var person = new PartyPerson
            {
                id = "p" + ++party.lastId, token = Guid.NewGuid().ToString("N"), name = trimmed.Length > 0 ? trimmed : "모험가",
                fx = 1, seen = now
            };
            party.players.Add(person);
            Spawn(person, party.players.Count - 1);
            return person;
        }

        private void Remove(Party party, PartyPerson person)
        {
            party.players.Remove(person);
            if (party.players.Count == 0) parties.Remove(party.code);
            else if (party.leader == person.id) party.leader = party.players[0].id;
        }

        private void DropIdle(DateTime now)
        {
            foreach (Party party in parties.Values.ToList())
                foreach (PartyPerson person in party.players.ToList())
                    if (now - person.seen > IdleLimit) Remove(party, person);
        }

        /// <summary>
        /// Players stand in a column at the west end of the floor, full of health and mana.
        /// </summary>
        private static void Spawn(PartyPerson person, int index)
        {
            person.x = -36; person.y = (index - 2.5f) * 1.5f;
            person.hp = MaxHp; person.mp = MaxMp; person.claimed = false; person.invincible = 0;
        }

        /// <summary>
        /// Opens a floor (or the same one again for a retry) with its mobs, and bumps the epoch.
        /// Floor n has 4 + 2n mobs of kinds 0 to n; the last one stands at (33, 0) before the
        /// chest, and on the last floor it is the boss.
        /// </summary>
        private static void Open(Party party, int floor)
        {
            party.floor = floor; party.epoch++; party.clear = false;
            party.mobs.Clear(); party.shots.Clear();
            int count = 4 + floor * 2;
            for (int i = 0; i < count; i++)
            {
                bool boss = floor == LastFloor && i == count - 1;
                int kind = boss ? 3 : i % (floor + 1);
                int hp = boss ? 40 : (kind == 3 ? 10 : kind == 0 ? 3 : 5) + floor * 2;
                float x = 33, y = 0;
                if (i < count - 1) { int lane = i % 3, pack = i / 3; x = -25 + lane * 25 + (pack % 2) * 3; y = (pack - 1) * 5; }
                party.mobs.Add(new PartyMob { id = ++party.lastId, hp = hp, maxHp = hp, kind = kind, boss = boss, x = x, y = y, cooldown = 1 + i * .2f });
            }
            for (int i = 0; i < party.players.Count; i++) Spawn(party.players[i], i);
        }

        /// <summary>
        /// Advances the floor by the real time since the last step, at most one second, in steps
        /// of up to 0.1 s.
        /// </summary>
        private static void Step(Party party, DateTime now)
        {
            float left = (float)Math.Min(1, (now - party.stepped).TotalSeconds);
            party.stepped = now;
            if (party.floor == 0) return;
            while (left > 0)
            {
                float dt = Math.Min(.1f, left);
                left -= dt;
                Tick(party, dt);
            }
        }

        private static void Tick(Party party, float dt)
        {
            foreach (PartyPerson p in party.players)
            {
                p.invincible = Math.Max(0, p.invincible - dt);
                p.dodgeWait = Math.Max(0, p.dodgeWait - dt);
                if (p.hp <= 0) continue;
                p.mp = Math.Min(MaxMp, p.mp + MpPerSecond * dt);
                float speed = Speed * (p.guard ? .42f : 1);
                Place(p, p.x + p.dx * speed * dt, p.y + p.dy * speed * dt);
            }
            foreach (PartyMob mob in party.mobs) if (mob.hp > 0) Think(party, mob, dt);
            for (int i = party.shots.Count - 1; i >= 0; i--)
            {
                PartyShot shot = party.shots[i];
                shot.x += shot.vx * dt; shot.y += shot.vy * dt; shot.life -= dt;
                PartyPerson hit = party.players.Find(p => p.hp > 0 && Distance(p.x, p.y, shot.x, shot.y) < .6f);
                if (hit != null) Hurt(hit, 2, shot.x - shot.vx, shot.y - shot.vy);
                if (hit != null || shot.life <= 0) party.shots.RemoveAt(i);
            }
            Settle(party);
        }

        /// <summary>
        /// A mob walks toward the nearest standing player in range, winds up on the spot it saw,
        /// then strikes there; goblins (kind 1) throw a stone instead.
        /// </summary>
        private static void Think(Party party, PartyMob mob, float dt)
        {
            mob.cooldown -= dt;
            if (mob.wind > 0)
            {
                mob.wind -= dt;
                if (mob.wind > 0) return;
                mob.wind = 0;
                if (mob.kind == 1)
                {
                    float d = Math.Max(.1f, Distance(mob.x, mob.y, mob.tx, mob.ty));
                    party.shots.Add(new PartyShot { id = "s" + ++party.lastId, x = mob.x, y = mob.y, vx = (mob.tx - mob.x) / d * ShotSpeed, vy = (mob.ty - mob.y) / d * ShotSpeed, life = d / ShotSpeed });
                }
                else
                {
                    float reach = mob.boss ? 1.7f : mob.kind == 3 ? 1.25f : .9f;
                    int damage = mob.boss ? 6 : mob.kind == 3 ? 4 : mob.kind == 2 ? 3 : 2;
                    foreach (PartyPerson p in party.players) if (p.hp > 0 && Distance(p.x, p.y, mob.tx, mob.ty) < reach) Hurt(p, damage, mob.x, mob.y);
                }
                mob.cooldown = mob.boss ? 2.3f : mob.kind == 3 ? 1.7f : mob.kind == 0 ? 1.35f : mob.kind == 2 ? 1.1f : 1;
                return;
            }
            PartyPerson target = null;
            float near = Aggro;
            foreach (PartyPerson p in party.players)
            {
                float d = Distance(p.x, p.y, mob.x, mob.y);
                if (p.hp > 0 && d < near) { near = d; target = p; }
            }
            if (target == null) return;
            float strike = mob.kind == 1 ? 5.5f : mob.kind == 0 ? 2.2f : mob.kind == 2 ? 2.8f : mob.boss ? 2 : 1.2f;
            if (near < strike && mob.cooldown <= 0)
            {
                mob.wind = mob.boss ? 1.2f : mob.kind == 3 ? 1 : mob.kind == 2 ? .4f : mob.kind == 0 ? .8f : .55f;
                mob.tx = target.x; mob.ty = target.y;
                return;
            }
            float stop = mob.kind == 1 ? 4.5f : .85f;
            float pace = mob.kind == 2 ? 2.8f : mob.kind == 1 ? 2 : mob.kind == 0 ? 1.2f : 1;
            if (near <= stop) return;
            float move = Math.Min(pace * dt, near - stop);
            mob.x += (target.x - mob.x) / near * move;
            mob.y += (target.y - mob.y) / near * move;
        }

        /// <summary>
        /// Guarding toward the blow blocks it; guarding the other way halves it. A dodge leaves a
        /// short moment in which nothing lands.
        /// </summary>
        private static void Hurt(PartyPerson p, int damage, float fromX, float fromY)
        {
            if (p.hp <= 0 || p.invincible > 0) return;
            if (p.guard)
            {
                float ix = fromX - p.x, iy = fromY - p.y, il = MathF.Sqrt(ix * ix + iy * iy), fl = MathF.Sqrt(p.fx * p.fx + p.fy * p.fy);
                if (il > .03f && fl > .001f && (p.fx * ix + p.fy * iy) / (il * fl) >= .35f) return;
                damage = Math.Max(1, damage / 2);
            }
            p.hp = Math.Max(0, p.hp - damage);
        }

        private static void Act(Party party, PartyPerson me, PartyRequest request)
        {
            if (request.action == "start" && me.id == party.leader && party.floor == 0) { Open(party, 1); return; }
            if (party.floor == 0 || me.hp <= 0) return;
            float fl = MathF.Sqrt(me.fx * me.fx + me.fy * me.fy);
            float fx = fl > .001f ? me.fx / fl : 1, fy = fl > .001f ? me.fy / fl : 0;
            if (request.dodge && me.dodgeWait <= 0)
            {
                float ml = MathF.Sqrt(me.dx * me.dx + me.dy * me.dy);
                float ux = ml > .01f ? me.dx / ml : fx, uy = ml > .01f ? me.dy / ml : fy;
                Place(me, me.x + ux * 2.3f, me.y + uy * 2.3f);
                me.invincible = .3f; me.dodgeWait = .6f;
            }
            if (request.attack)
            {
                me.swing++;
                float cx = me.x + fx, cy = me.y + fy;
                foreach (PartyMob mob in party.mobs)
                    if (mob.hp > 0 && Distance(mob.x, mob.y, cx, cy) <= (mob.boss ? SwordReach + .5f : SwordReach)) Wound(mob, 2);
            }
            if (request.spell && me.mp >= SpellCost)
            {
                // The blast lands at the aim point, pulled to between 1 and 9 units away.
                float ax = request.tx - me.x, ay = request.ty - me.y, al = MathF.Sqrt(ax * ax + ay * ay);
                if (al < .001f) { ax = fx; ay = fy; al = 1; }
                float range = Math.Clamp(al, 1, 9);
                me.mp -= SpellCost; me.magic++;
                me.sx = me.x + ax / al * range; me.sy = me.y + ay / al * range;
                foreach (PartyMob mob in party.mobs)
                    if (mob.hp > 0 && Distance(mob.x, mob.y, me.sx, me.sy) <= SpellRadius) Wound(mob, 3);
            }
            if (request.action == "chest" && party.clear && !me.claimed)
            {
                me.claimed = true;
                int floor = party.floor;
                me.rewards.Add(new PartyReward
                {
                    id = Guid.NewGuid().ToString("N"), gold = Math.Min(100, 20 + floor * 15 + Random.Shared.Next(31)),
                    ore = Math.Min(10, floor + Random.Shared.Next(4)), gem = Random.Shared.Next(3), xp = Math.Min(100, floor * 20 + Random.Shared.Next(21))
                });
            }
            else if (request.action == "next" && me.id == party.leader && party.clear && party.floor < LastFloor && party.players.TrueForAll(p => p.claimed))
                Open(party, party.floor + 1);
            else if (request.action == "revive")
            {
                PartyPerson down = party.players.Find(p => p.hp <= 0 && Distance(p.x, p.y, me.x, me.y) < ReviveReach);
                if (down != null) down.hp = MaxHp / 2;
            }
        }

        /// <summary>
        /// No mob standing clears the floor; everyone down restarts the same floor.
        /// </summary>
        private static void Settle(Party party)
        {
            if (party.floor == 0) return;
            if (!party.clear && party.mobs.TrueForAll(m => m.hp <= 0)) { party.clear = true; party.shots.Clear(); }
            if (party.players.Count > 0 && party.players.TrueForAll(p => p.hp <= 0)) Open(party, party.floor);
        }

        /// <summary>
        /// A mob that falls mid wind-up never lands that blow.
        /// </summary>
        private static void Wound(PartyMob mob, int damage)
        {
            mob.hp = Math.Max(0, mob.hp - damage);
            if (mob.hp == 0) mob.wind = 0;
        }

        private static void Place(PartyPerson p, float x, float y)
        {
            p.x = Math.Clamp(x, -HalfWidth, HalfWidth);
            p.y = Math.Clamp(y, -HalfHeight, HalfHeight);
        }

        private static float Distance(float ax, float ay, float bx, float by)
        {
            return MathF.Sqrt((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
        }

        /// <summary>
        /// The whole party as this player sees it: only this player's own rewards are included.
        /// </summary>
        private static PartyState State(Party party, PartyPerson me)
        {
            return new PartyState
            {
                ok = true, clear = party.clear, code = party.code, token = me.token, you = me.id, leader = party.leader,
                protocol = Protocol, floor = party.floor, epoch = party.epoch,
                players = party.players.ToArray(), mobs = party.mobs.ToArray(), shots = party.shots.ToArray(), rewards = me.rewards.ToArray()
            };
        }

        private static PartyState Refuse(string error)
        {
            return new PartyState { ok = false, error = error, protocol = Protocol };
        }
    }
}
