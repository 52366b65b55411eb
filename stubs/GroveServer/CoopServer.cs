// Stands in for the game's co-op save server: villages of up to 20 residents, each resident
// keeping their own save snapshot under a revision, and accounts that link a device key.
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace GroveServer
{
    public sealed class CoopRequest
    {
        public string op, key, name, code, snapshot, writeid, username, password, recovery;
        public int revision;
    }

    public sealed class CoopMember
    {
        public string id, name;
        public int slot;
    }

    public sealed class CoopReply
    {
        public bool ok;
        public string error, id, name, code, snapshot, writeid, username, key, recovery;
        public int revision, slot;
        public CoopMember[] members;
    }

    public sealed class CoopServer
    {
        private const int MaxMembers = 20;
        private const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private static readonly Regex UserPattern = new Regex("^[A-Za-z0-9_]{3,24}$");

        private sealed class Village
        {
            public string code;
            public readonly List<Member> members = new List<Member>();
        }

        private sealed class Member
        {
            public Village village;
            public string key, id, name, snapshot = "", lastWrite = "";
            public int slot, revision;
        }

        private sealed class Account
        {
            public string key;
            public byte[] passwordSalt, passwordHash, recoverySalt, recoveryHash;
        }

        private readonly object gate = new object();
        private readonly Dictionary<string, Village> villages = new Dictionary<string, Village>();
        private readonly Dictionary<string, Member> residents = new Dictionary<string, Member>();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private int lastMemberId;

        /// <summary>
        /// Takes the request body and gives the reply body.
        /// </summary>
        public string Handle(string body)
        {
            CoopRequest request = Wire.Read<CoopRequest>(body);
            lock (gate)
            {
                return Wire.Write(request == null ? Refuse("요청을 읽지 못했어요.") : Reply(request));
            }
        }

        private CoopReply Reply(CoopRequest request)
        {
            string key = request.key ?? "";
            switch (request.op)
            {
                case "account_login": return Login(request);
                case "account_recover": return Recover(request);
            }
            if (key.Length == 0) return Refuse("이 기기의 저장 열쇠가 없어요.");
            switch (request.op)
            {
                case "create": return Create(key, request);
                case "join": return Join(key, request);
                case "load": return residents.TryGetValue(key, out Member member) ? State(member) : Refuse("서버 저장이 없어요. 새 마을을 만들거나 초대 코드로 참가해 주세요.");
                case "save": return Save(key, request);
                case "account_register": return Register(key, request);
                default: return Refuse("알 수 없는 요청이에요.");
            }
        }

        private CoopReply Create(string key, CoopRequest request)
        {
            if (residents.ContainsKey(key)) return Refuse("이미 마을 주민이에요. '내 서버 저장 이어하기'로 들어가 주세요.");
            string code;
            do code = RandomNumberGenerator.GetString(CodeLetters, 6); while (villages.ContainsKey(code));
            var village = new Village { code = code };
            villages[code] = village;
            return State(Settle(village, key, request.name));
        }

        private CoopReply Join(string key, CoopRequest request)
        {
            if (!villages.TryGetValue((request.code ?? "").Trim().ToUpperInvariant(), out Village village)) return Refuse("그 초대 코드의 마을을 찾지 못했어요.");
            // Joining the village one already lives in again just answers its state.
            if (residents.TryGetValue(key, out Member known)) return known.village == village ? State(known) : Refuse("이미 다른 마을 주민이에요. '내 서버 저장 이어하기'로 들어가 주세요.");
            if (village.members.Count >= MaxMembers) return Refuse("마을이 가득 찼어요. (최대 20명)");
            return State(Settle(village, key, request.name));
        }

        /// <summary>
        /// Adds a resident on the lowest free slot, with an empty snapshot at revision 0.
        /// </summary>
        private Member Settle(Village village, string key, string name)
        {
            int slot = 0;
            while (village.members.Exists(m => m.slot == slot)) slot++;
            string trimmed = (name ?? "").Trim();
            var member = new Member { village = village, key = key, id = "m" + ++lastMemberId, name = trimmed.Length > 0 ? trimmed : "모험가", slot = slot };
            village.members.Add(member);
            residents[key] = member;
            return member;
        }

        private CoopReply Save(string key, CoopRequest request)
        {
            if (!residents.TryGetValue(key, out Member member)) return Refuse("서버 저장이 없어요. 새 마을을 만들거나 초대 코드로 참가해 주세요.");
            // A resent request that was already applied is answered again without writing.
            if (!string.IsNullOrEmpty(request.writeid) && request.writeid == member.lastWrite) return State(member);
            if (request.revision != member.revision) return Refuse("다른 기기에서 먼저 저장했어요. 서버 저장을 다시 불러와 주세요.");
            member.snapshot = request.snapshot ?? "";
            member.revision++;
            member.lastWrite = request.writeid ?? "";
            return State(member);
        }

        private CoopReply Register(string key, CoopRequest request)
        {
            string username = request.username ?? "";
            if (!UserPattern.IsMatch(username)) return Refuse("아이디는 영문·숫자·밑줄 3~24자로 정해 주세요.");
            if ((request.password ?? "").Length < 12) return Refuse("비밀번호는 12자 이상이어야 해요.");
            if (accounts.ContainsKey(username)) return Refuse("이미 쓰이는 아이디예요.");
            var account = new Account { key = key };
            SetPassword(account, request.password);
            accounts[username] = account;
            return new CoopReply { ok = true, recovery = NewRecovery(account) };
        }

        private CoopReply Login(CoopRequest request)
        {
            if (!accounts.TryGetValue(request.username ?? "", out Account account) || !Matches(request.password, account.passwordSalt, account.passwordHash))
                return Refuse("아이디 또는 비밀번호가 맞지 않아요.");
            return new CoopReply { ok = true, key = account.key, recovery = "" };
        }

        private CoopReply Recover(CoopRequest request)
        {
            if (!accounts.TryGetValue(request.username ?? "", out Account account) || !Matches(RecoveryText(request.recovery), account.recoverySalt, account.recoveryHash))
                return Refuse("아이디 또는 복구 코드가 맞지 않아요.");
            if ((request.password ?? "").Length < 12) return Refuse("새 비밀번호는 12자 이상이어야 해요.");
            SetPassword(account, request.password);
            return new CoopReply { ok = true, key = account.key, recovery = NewRecovery(account) };
        }

        private static CoopReply State(Member member)
        {
            Village village = member.village;
            return new CoopReply
            {
                ok = true, id = member.id, name = member.name, code = village.code, slot = member.slot,
                snapshot = member.snapshot, revision = member.revision,
                members = village.members.Select(m => new CoopMember { id = m.id, name = m.name, slot = m.slot }).ToArray()
            };
        }

        private static CoopReply Refuse(string error)
        {
            return new CoopReply { ok = false, error = error };
        }

        private static void SetPassword(Account account, string password)
        {
            account.passwordSalt = RandomNumberGenerator.GetBytes(16);
            account.passwordHash = Hash(password, account.passwordSalt);
        }

        /// <summary>
        /// A recovery code looks like ABCD-EFGH-JKLM-NPQR; only its hash is kept.
        /// </summary>
        private static string NewRecovery(Account account)
        {
            string letters = RandomNumberGenerator.GetString(CodeLetters, 16);
            account.recoverySalt = RandomNumberGenerator.GetBytes(16);
            account.recoveryHash = Hash(letters, account.recoverySalt);
            return string.Join("-", Enumerable.Range(0, 4).Select(i => letters.Substring(i * 4, 4)));
        }

        private static string RecoveryText(string recovery)
        {
            return (recovery ?? "").Replace("-", "").Replace(" ", "").ToUpperInvariant();
        }

        private static byte[] Hash(string secret, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(secret ?? "", salt, 100000, HashAlgorithmName.SHA256, 32);
        }

        private static bool Matches(string secret, byte[] salt, byte[] hash)
        {
            return CryptographicOperations.FixedTimeEquals(Hash(secret, salt), hash);
        }
    }
}
