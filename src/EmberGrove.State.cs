/*
 * Declares the shared state of the EmberGrove component: a serializable Progress record of the
 * player's counters, arrays and lists, small runtime classes for enemies, drops, floating combat
 * numbers and discoveries, and the request and reply shapes for the co-op HTTP exchange. Instance
 * fields hold session state, such as lists of spawned objects, message strings, health, mana and
 * two HttpClient instances. Static readonly arrays act as lookup tables. Many of these tables run
 * in parallel and need the same length and order, for example crop names, times and prices, or
 * spell names, costs, ranges, colors and descriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Net.Http;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// One farm cell. Because FarmPlot is a class, an array made with new FarmPlot[12] holds
        /// twelve null references until a FarmPlot is stored in each entry.
        /// </summary>
        [Serializable] public class FarmPlot { public bool tilled; public int crop; public long readyAt; }
        [Serializable] public class HomeFurniture { public int kind; public int room; public int rotation; public int tint; public float x; public float y; }
        /// <summary>
        /// Marked [Serializable] and built only from public fields, so Unity serialization picks up
        /// its data. The field initializers set the starting values of a fresh Progress, such as
        /// level 1, hunger 70 and three seed counts of 4.
        /// </summary>
        [Serializable] public class Progress
        {
            /// <summary>
            /// Only level has an initializer here (1). Every other int in this statement starts at
            /// 0.
            /// </summary>
            public int level = 1, missingHouseChapter, wood, food, homes, expeditions, questStage, weaponTier, forgeLevel, gold, mushrooms, berryMeals, soups, storyQuest, storyRecords, villageDiscoveries, adventureSchema, contractCount, monsterRecords, bestiaryRewards, mealKind, recipesMade;
            public long mealUntil;
            public float hunger = 70f;
            /// <summary>
            /// contractArea starts at -1, which is not an index into any ten-entry contract table
            /// such as contractWins or ContractStories.
            /// </summary>
            public int contractArea = -1, farmSchema, totalHarvest, commissionStage, dungeonTravelSchema, clearedDungeonAreas;
            public bool commissionAccepted, homeLocated, storySeen;
            /// <summary>
            /// residentMemories has no initializer, so it is null on a new Progress. The arrays
            /// beside it have fixed sizes: contractWins has one slot per ContractStories entry
            /// (10), specialMeals has 6, and produce has 9, the same count as CropNames.
            /// </summary>
            public int[] residentMemories, contractWins = new int[10], specialMeals = new int[6], produce = new int[9];
            public int homeSchema, personalHome, warehouse, garden;
            public long nextHarvest;
            public List<HomeFurniture> homeFurniture = new List<HomeFurniture>();
            /// <summary>
            /// Six slots, the same count as furnitureSprites and as the FurnitureNames entries
            /// after the clearing label at index 0.
            /// </summary>
            public int[] furnitureStock = new int[6];
            /// <summary>
            /// Twelve entries, each null until a FarmPlot is assigned to it.
            /// </summary>
            public FarmPlot[] farmPlots = new FarmPlot[12];
            public bool hideMonsterHealth;
            public int mithril, orichalcum, adamantium, dungeonClears, scrolls, shieldTier, shieldSchema, experience, statPoints, strength, vitality, intellect, agility, rubies, sapphires, emeralds, swiftRunes, bountyRunes;
            public bool shieldOwned, shieldEquipped;
            public int weaponType, swordTier, axeTier, spearTier, daggerTier, helmet, chest, boots, gloves, ore, herbs, potions;
            /// <summary>
            /// enchants, socketGems and socketRunes each have four slots. seeds starts as {4, 4,
            /// 4}, which is three counts of four.
            /// </summary>
            public int[] enchants = new int[4], socketGems = new int[4], socketRunes = new int[4], seeds = new int[] { 4, 4, 4 }, furniture = new int[6];
            /// <summary>
            /// Sixteen refill times, stored as long like readyAt, mealUntil and nextHarvest.
            /// </summary>
            public long[] chestRefillAt = new long[16];
            /// <summary>
            /// Has no initializer, so a fresh Progress holds null here rather than an empty list.
            /// </summary>
            public List<string> partyRewardIds;
        }
        /// <summary>
        /// Runtime enemy state with no [Serializable] mark. colony starts at -1, while the other
        /// ints and all the flags start at 0 or false.
        /// </summary>
        private sealed class Enemy { public GameObject body, warning; public Vector2 position; public int spawnSlot; public int hp, maxHp, kind, chain, colony = -1; public float windup, cooldown, strikeTimer, hitTimer, slowTime; public bool heavy, boss, rare, evolved, aggro, mapSpawned; public int species; public Vector2 attackDirection; public Vector2 home, target; }
        private sealed class Drop { public GameObject body; public Vector2 position; public bool food, mushroom; public int shield, weapon, coins, weaponType, armor, armorSlot, item; }
        private sealed class CombatNumber { public Vector2 at; public int amount; public float life; }
        /// <summary>
        /// CoopRequest and CoopReply hold the co-op exchange as flat string and int fields. The
        /// reply adds ok, error, slot and an array of CoopMember entries, each with an id, a name
        /// and a slot.
        /// </summary>
        [Serializable] private sealed class CoopRequest { public string op, key, name, code, snapshot, writeid, username, password, recovery; public int revision; }
        [Serializable] private sealed class CoopMember { public string id, name; public int slot; }
        [Serializable] private sealed class CoopReply { public bool ok; public string error, id, name, code, snapshot, writeid, username, key, recovery; public int revision, slot; public CoopMember[] members; }
        private sealed class Discovery { public Vector2 at; public string name; public int kind, bit, area; public GameObject visual; }
        /// <summary>
        /// These collections are readonly references, so they can only be cleared or edited in
        /// place. progress is a plain field, so it can be replaced by a whole new Progress.
        /// </summary>
        private readonly List<Enemy> enemies = new List<Enemy>(); private readonly List<Drop> drops = new List<Drop>(); private readonly List<GameObject> scenery = new List<GameObject>(), villagers = new List<GameObject>(); private Progress progress = new Progress(); private readonly GroveInput controls = new GroveInput(); private Vector2 facing = Vector2.right; private string recordText = "", foodMessage = ""; private int health = 6; private string notice = "", context = "";
        private readonly Color cream = new Color(.96f,.9f,.74f), mint = new Color(.48f,.83f,.64f), ember = new Color(1f,.48f,.28f);
        /// <summary>
        /// coopHttp is created once per component with a ten-second timeout and is reused through
        /// this field.
        /// </summary>
        private string bookMessage = "", buildMessage = ""; private readonly List<CombatNumber> combatNumbers = new List<CombatNumber>(); private readonly HttpClient coopHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// The co-op display name starts as the Korean word for adventurer, which is also
        /// partyName's default.
        /// </summary>
        private string coopName = "모험가", coopCode = "", coopMessage = "", coopKey = "", accountUser = "", accountPassword = "", accountRecovery = "", accountMessage = "", newRecovery = "";
        /// <summary>
        /// floorKills, floorFinds and floorRewards are parallel four-entry arrays, with one element
        /// for each floor index from 0 to 3.
        /// </summary>
        private float lastDropSound = -10f; private readonly int[] floorKills = new int[4], floorFinds = new int[4]; private readonly bool[] floorRewards = new bool[4]; private string dungeonMessage = "";
        private int estateGuide = -1; private readonly List<Discovery> discoveries = new List<Discovery>(); private readonly List<Vector2> obstacles = new List<Vector2>();
        private readonly Color fantasyGold = new Color(.78f,.63f,.34f,1f), fantasyCream = new Color(.95f,.89f,.74f,1f);
        /// <summary>
        /// Three story pages, each a single string that uses embedded \n line breaks.
        /// </summary>
        private static readonly string[] StoryPages = {
            "푸른 빛이 번쩍이고, 은하수처럼 별들이 쏟아졌다.\n별들은 폭발했고 인간이 알던 세계는 변질되었다.\n\n사람들은 모습과 얼굴, 형태마저 달라졌다.\n그들은 담을 쌓아 고립되었고, 담 밖은 미지의 숲이 되었다.",
            "세계는 세 갈래로 나뉘었다.\n\n낙원 — 별들이 춤추는 곳.\n동화 — 사람들의 소망을 이루어 주는 곳.\n천국 — 인간이기를 포기하고 꿈을 꾸는 곳.\n\n인간이 더는 살지 않는 유토피아, 유벨로니아.",
            "아벨로니아는 갈라진 존재들을 거두고 조각난 세계를 이었다.\n사람들은 그녀를 세계를 다시 이어 줄 여신이라 불렀다.\n\n분노한 신들은 그녀에게 벌을 내렸다.\n그녀는 사랑하던 세계와 하나가 되어 새로운 유벨로니아를 잉태했다.\n\n그러나 세계는 다시 끊어졌다. 존재들은 각자의 사상과 이념으로\n세 갈래의 세계를 만들었다. 이것이 지금의 유벨로니아다."
        };
        /// <summary>
        /// cropSprites has nine entries, one for each CropNames entry, and expandedCrops has six.
        /// </summary>
        private int farmSignature = -1; private readonly List<GameObject> farmVisuals = new List<GameObject>(); private readonly Sprite[] cropSprites = new Sprite[9], expandedCrops = new Sprite[6];
        /// <summary>
        /// Ten contract titles, the same count as contractWins, DungeonEntrances and MapPoints.
        /// </summary>
        private int lastFarmCell = -1, placeKind = 1; private static readonly string[] ContractStories = { "숲길 안전 확보","광부의 보급 요청","왕릉의 잃어버린 짐","심층 조사대 지원","수정 동굴 정찰","폐광의 작업 재개","사막 운송대의 흔적","도서관 유물 회수","화산 광맥 조사","균열 원정대 지원" };
        private static readonly string[] BestiaryNames = { "슬라임","고블린","늑대","골렘","수정 슬라임","두더지","수정 골렘","미믹","가고일","유적 수호자","임프","박쥐","흑룡" };
        /// <summary>
        /// Seven labels. Index 0 is the clearing label, and indices 1 to 6 line up in count with
        /// the six-slot furniture arrays.
        /// </summary>
        private static readonly string[] FurnitureNames = { "비우기","침대","책상","책장","화분","러그","램프" };
        private static readonly string[] CropNames = { "열매","약초","버섯","당근","감자","토마토","옥수수","호박","달빛꽃" };
        /// <summary>
        /// Both arrays are parallel to CropNames by index. Entry 0 has CropSeconds 60 and CropPrice
        /// 2, and entry 8 has 300 and 12. Adding a crop means extending these two arrays,
        /// CropNames, produce and cropSprites together.
        /// </summary>
        private static readonly int[] CropSeconds = { 60,90,120,75,100,150,180,240,300 }, CropPrice = { 2,3,3,3,4,5,6,8,12 };
        private static readonly Color[] DecorTints = { Color.white, new Color(.78f,.88f,1f), new Color(1f,.83f,.7f), new Color(.8f,1f,.83f) };
        private static readonly string[] HomeRoomNames = { "거실", "침실", "작업실" }; private readonly List<GameObject> homeDecor = new List<GameObject>(); private readonly Sprite[] furnitureSprites = new Sprite[6];
        private static readonly string[] SpellNames = { "화염 폭발", "서리 파동", "연쇄 번개", "회전베기", "점멸 공격" };
        /// <summary>
        /// Parallel to SpellNames. SpellMin and SpellMax match the ranges written in
        /// SkillDescriptions: index 0 is 1 to 8, index 2 is 1 to 9, and index 3 has 0 and 0 because
        /// its description gives no range.
        /// </summary>
        private static readonly float[] SpellCosts = { 25, 30, 40, 35, 30 }, SpellMin = { 1, 1, 1, 0, 1 }, SpellMax = { 8, 6, 9, 0, 6 };
        private static readonly Color[] SpellColors = { new Color(1, .35f, .08f), new Color(.35f, .85f, 1), new Color(.8f, .55f, 1), new Color(1, .85f, .3f), new Color(.35f, 1, .8f) };
        /// <summary>
        /// These texts repeat the range numbers from SpellMin and SpellMax, so a range change has
        /// to be made in both places.
        /// </summary>
        private static readonly string[] SkillDescriptions = { "지정 지점 화염 피해 · 사거리 1–8", "지정 지점 피해 · 둔화 · 사거리 1–6", "지정 지점에서 최대 3마리 연쇄 · 사거리 1–9", "주변을 넓게 베는 물리 스킬", "지정 방향으로 순간 이동 · 사거리 1–6" };
        private readonly List<PickupEntry> pickupLog = new List<PickupEntry>();
        private float mana = 100f;
        private VillageLayout villageLayout = new VillageLayout();
        private readonly Dictionary<string, MapGroup> mapGroups = new Dictionary<string, MapGroup>();
        private readonly List<string> mapUndo = new List<string>();
        private int mapBrush = -1;
        private string mapMessage = "";
        private readonly Dictionary<string, VillageLayout> dungeonLayouts = new Dictionary<string, VillageLayout>();
        private string marketMessage = "";
        /// <summary>
        /// Eleven brush labels. mapBrush starts at -1, which is outside this index range.
        /// </summary>
        private static readonly string[] MapBrushNames = { "참나무","자작나무","울타리 가로","울타리 세로","장식 오두막","출입 가능한 집","석벽","슬라임 서식지","고블린 무리","늑대 서식지","골렘 서식지" };
        private static readonly string[] MarketTabs = { "재료 구매","씨앗 구매","무기 판매","작물 판매","개척 의뢰" };
        private static readonly string[] Supplies = { "나무 5개","철광석 3개","약초 3개","회복 물약","강화 주문서","미스릴 2개","오리하르콘 2개","아다만티움 2개" };
        /// <summary>
        /// Parallel to Supplies by index. Entry 0, five wood, costs 8, and entry 7, two adamantium,
        /// costs 64.
        /// </summary>
        private static readonly int[] SupplyCosts = { 8,10,6,12,30,24,40,64 };
        /// <summary>
        /// Ten commission titles, paired by index with the ten goal texts in CommissionGoals.
        /// </summary>
        private static readonly string[] Commissions = {
            "나만의 집터 찾기","첫 번째 보금자리","작은 텃밭","첫 수확의 기쁨","마음을 담은 가구","은빛 광산 원정","미스릴 장비","다채로운 수확","우리 집 확장","깊은 곳의 수호자"
        };
        private static readonly string[] CommissionGoals = {
            "내 집 터 가까이 가서 위치를 확인하세요.","마을 건설에서 내 집을 지으세요.","텃밭을 건설하세요.","직접 기른 작물을 한 번 수확하세요.","집 안에 가구를 3개 놓으세요.",
            "은빛 계열 던전을 끝까지 정리하세요.","미스릴 이상의 무기를 장착하세요.","작물을 모두 12회 수확하세요.","내 집을 3단계로 확장하세요.","심층 계열 던전을 끝까지 정리하세요."
        };
        /// <summary>
        /// Ten entrance points, with index 0 at the origin.
        /// </summary>
        private static readonly Vector2[] DungeonEntrances = new[] { Vector2.zero, new Vector2(28,8), new Vector2(43,19), new Vector2(47,-19), new Vector2(-29,15), new Vector2(-43,-16), new Vector2(8,26), new Vector2(-30,-26), new Vector2(30,-28), new Vector2(-47,26) };
        /// <summary>
        /// Eight resident names, the same count as ResidentLines, ResidentPortraits, ResidentHomes,
        /// ResidentWalks and the residents array.
        /// </summary>
        private static readonly string[] ResidentNames = { "약초사 리아","광부 토르","여행자 루카","정원사 모아","도서지기 세라","견습 경비 루","직조공 나리","낚시꾼 오린" };
        /// <summary>
        /// Each row holds two episodes. Each ResidentEpisode takes four strings in this order: a
        /// title, the resident's remark, a reply to it and the resident's answer.
        /// </summary>
        private static readonly ResidentEpisode[][] ResidentStories = {
            new[]{ new ResidentEpisode("매듭이 남은 약초 주머니","이 주머니는 동생이 꿰매 줬어. 매듭이 엉망이라 약초가 자꾸 빠지는데, 고칠 수가 없네.","동생분도 여기 계세요?","탑 밖에서 헤어졌어. 다시 만나면 바느질부터 가르쳐 달라고 하려고. 그때까지는 내가 사람들을 돌볼 차례지."), new ResidentEpisode("쓴 차 한 잔","루가 또 쓴 차를 몰래 화분에 부었어. 모아가 화분에서 약 냄새가 난다며 찾아왔더라.","조금 달게 만들면 어떨까요?","그러면 약이 아니라 간식인 줄 알걸? …그래도 내일은 꿀을 조금 넣어야겠어.") },
            new[]{ new ResidentEpisode("갚지 못한 도시락","옛 광산이 무너졌을 때 동료가 내 등을 밀어 줬어. 나는 밖으로 나왔는데, 그 친구는 돌아오지 못했지.","그래서 혼자 광산에 가시는 거예요?","응. 빚을 갚는다고 생각했는데… 사실 마지막으로 건네받은 도시락통을 돌려주고 싶은 건지도 모르겠어."), new ResidentEpisode("빛나는 돌의 쓸모","주머니에 든 반짝이는 돌? 팔 물건은 아니야. 리아의 약초 선반이 자꾸 흔들려서 받쳐 주려고.","미스릴로 선반을 받친다고요?","사람 살리는 약이 쏟아지는 것보단 낫잖아. 대신 상인한테는 비밀이다.") },
            new[]{ new ResidentEpisode("보내지 못한 편지","내 가방에는 배달할 곳이 없는 편지가 있어. 탑 밖 고향 주소만 적혀 있거든.","그래도 계속 가지고 다니네요.","누군가 기다리고 있다는 말은 길을 잃지 않게 해 줘. 언젠가 문이 열리면, 제일 먼저 그 편지를 전할 거야."), new ResidentEpisode("여행자의 빈 지도","지도에 빈칸을 남겨 놓는 건 실수가 아니야. 같이 걸은 사람이 그려 넣을 자리거든.","그럼 제 자리도 있나요?","당연하지. 네가 제일 좋아하는 풍경 하나만 골라 줘. 위험한 지름길 말고, 돌아가도 좋은 길로.") },
            new[]{ new ResidentEpisode("고향에서 온 씨앗","이 작은 통에는 고향에서 가져온 씨앗이 들어 있어. 무슨 꽃인지는 나도 몰라. 할머니가 이름 대신 웃기만 하셨거든.","심어 보면 알 수 있지 않을까요?","마지막 씨앗이라 겁이 났어. 하지만 통 속에서는 아무것도 피지 않겠지. 이번에는 햇볕 좋은 자리를 골라 볼까 해."), new ResidentEpisode("정원에 남겨 둔 빈자리","사람들은 꽃밭 가운데 왜 흙을 비워 두느냐고 해. 거긴 아직 돌아오지 못한 사람들 자리야.","언젠가 다 채워졌으면 좋겠어요.","응. 다만 꽃으로 채우지는 않으려고. 돌아오면 앉아서 쉴 긴 의자를 놓을 거야.") },
            new[]{ new ResidentEpisode("기억하는 도서지기","책에 적힌 사람 이름이 밤사이 흐려질 때가 있어. 그런데 그 사람을 기억하는 이가 읽어 주면 잠깐 돌아와.","이름을 누가 지우는 걸까요?","아직 모르겠어. 그래서 매일 주민들의 이름을 소리 내어 읽지. 네 이름도 내 기록에 넣어 둘게."), new ResidentEpisode("지도에 없는 주소","마을 지도에는 없는데, 오래된 장부에는 적혀 있는 집이 있어. 세 번이나 지웠다 다시 쓴 주소야.","그 기록을 볼 수 있을까요?","우리 집 책상 위에 두었어. 직접 조사해 봐. 문을 잠그지 말라는 문장이 마음에 걸려… 누군가 돌아오려던 걸까?") },
            new[]{ new ResidentEpisode("겁 많은 경비의 연습","나 사실 고블린보다 야간 근무가 더 무서워. 어두우면 나뭇가지도 전부 창처럼 보이거든.","그래도 매일 문 앞에 서 있네요.","내가 물러서면 누군가는 더 무서워하겠지. 용감해질 때까지 기다리기보다, 일단 오늘 근무부터 끝내려고."), new ResidentEpisode("방패 안쪽의 그림","방패 안쪽에 그린 꽃은 모아가 그려 줬어. 적을 보면서도 지키는 게 뭔지 잊지 말래.","효과가 있나요?","조금은. 방패를 놓치고 싶을 때 그 그림이 보여. 그래서 다시 손잡이를 꽉 잡게 돼.") },
            new[]{ new ResidentEpisode("풀지 않는 실타래","이 푸른 실은 어머니가 마지막으로 염색한 거야. 다 쓰면 목소리까지 잊을까 봐 조금씩만 잘라 썼지.","그 실로 무엇을 만들고 싶으세요?","새로 온 사람의 담요. 아끼기만 하면 실은 계속 실이지만, 덮어 주면 누군가의 따뜻한 밤이 되니까."), new ResidentEpisode("서툰 바느질 모임","토르가 장갑을 꿰매러 왔다가 손가락 구멍까지 막아 버렸어. 힘만 센 줄 알았더니 성격도 급하더라.","다시 만들어 드렸어요?","아니, 같이 풀었지. 이젠 일주일에 한 번 바느질하러 와. 본인은 장비 정비라고 우기지만.") },
            new[]{ new ResidentEpisode("낚싯줄 끝의 기다림","오늘도 낚싯대 두 개냐고? 하나는 친구 자리야. 같이 낚시하자던 약속을 아직 못 지켰거든.","기다리는 게 힘들지 않아요?","힘들지. 그래서 물을 봐. 멈춘 것 같아도 흘러가잖아. 내 하루도 그렇게 흘러간다고 생각해."), new ResidentEpisode("작은 물결 소식","이른 아침이면 리아가 물을 뜨러 와. 내가 물고기를 잡는 것보다 그 사람이 하품하는 횟수가 많아.","많이 피곤한가 봐요.","그래서 오늘은 빈 물통을 미리 채워 뒀어. 거창한 도움은 못 줘도, 잠깐 쉴 시간은 줄 수 있으니까.") },
            new[]{ new ResidentEpisode("장부에 없는 빚","내 장부에는 돈 대신 이름만 적힌 쪽이 있어. 탑에 처음 왔을 때 나를 먹여 준 사람들이지.","그 빚은 언제 갚아요?","누가 굶고 있으면 그 이름들을 떠올려. 받은 사람에게만 돌려줘야 한다는 법은 없잖아."), new ResidentEpisode("팔지 않는 물건","맨 위 선반의 작은 종은 안 팔아. 예전에 장사를 접으려던 날 첫 손님이 두고 갔거든.","무슨 말을 남겼는데요?","내일도 열어 달래. 별말 아니었는데, 그 말 덕분에 오늘까지 문을 열었어.") },
            new[]{ new ResidentEpisode("문틀의 키 자국","내 옛집 문틀에는 아이 키를 잰 자국이 있었어. 집은 잃었는데 마지막 눈금 높이만 자꾸 생각나네.","새집에도 남기면 어떨까요?","그래야겠지. 과거를 똑같이 만들 순 없어도, 앞으로 자랄 자리는 만들 수 있으니까."), new ResidentEpisode("삐걱거리는 마룻장","우리 집 한쪽 마루는 일부러 안 고쳤어. 고양이처럼 몰래 들어오는 루카를 잡는 데 딱이거든.","뭘 하러 몰래 오는데요?","못 챙겨 먹는다고 빵을 놓고 가. 고맙다고 하면 도망가니까, 나도 모른 척하고 있어.") },
            new[]{ new ResidentEpisode("기억 속의 수프","고향 수프를 똑같이 끓이려고 했는데, 아무리 해도 맛이 달라. 재료는 맞는데 말이야.","함께 먹던 사람이 달라서 아닐까요?","…그럴지도. 오늘부터는 이 마을 사람들 입맛에 맞춰 볼래. 새로 기억할 맛도 필요하겠지."), new ResidentEpisode("빈 그릇의 칭찬","토르는 맛있다는 말을 안 해. 대신 두 그릇 먹고 그릇까지 씻어 놓지.","그게 토르식 칭찬인가 봐요.","응. 세라는 재료 이름을 다 적어 가고, 루는 뜨겁지도 않은 수프를 불어 먹어. 식탁에서는 다들 솔직해져.") },
            new[]{ new ResidentEpisode("첫 수확의 약속","탑에 들어와 처음 키운 작물은 모두 말라 버렸어. 고향 흙하고 같을 거라고 멋대로 생각했지.","다시 시작하기 어렵지 않았어요?","모아가 씨앗 절반을 나눠 줬어. 그래서 첫 수확도 절반을 나눴지. 여긴 그렇게 뿌리내리는 곳인가 봐."), new ResidentEpisode("기다리는 일의 기술","비슷한 밭이어도 하루하루 다른 표정을 지어. 어제 고개 숙인 잎이 오늘 일어서기도 하고.","모험보다 느린 일 같아요.","느려도 네가 돌아올 때마다 달라져 있을걸. 물을 주고 기다리는 것도 누군가를 지키는 방법이니까.") },
            new[]{ new ResidentEpisode("문 앞에 남는 사람","나도 한때는 가장 먼저 숲으로 달려갔어. 이제는 마지막 사람이 돌아오는 걸 확인하는 쪽이 좋더군.","모험이 그립지는 않으세요?","그립지. 하지만 누군가 안심하고 돌아올 문을 지키는 것도 내 모험이야. 너도 늦더라도 꼭 돌아와."), new ResidentEpisode("새 경비의 비밀","루가 야간 근무 전에 방패를 세 번 두드리는 거 봤나? 겁을 쫓는 의식이라더군.","놀리시면 안 돼요.","놀리긴. 나도 창고 뒤에서 세 번 두드리고 나온다. 다음에는 함께 해 볼까 싶어.") }
        };
        private static readonly string[] ResidentLines = {
            "약초는 숲 가장자리에서 찾아봐. 채집한 재료로 음식을 만들어 두면 탐험할 때 든든해.",
            "광맥마다 나오는 재료가 달라. 좋은 장비를 만들고 싶다면 광산 안쪽도 둘러봐.",
            "같은 던전도 갈림길을 따라가면 다른 발견이 기다리고 있어. 지도와 탐험 수첩을 챙겨!",
            "물을 준 작물은 천천히 자라. 토마토와 옥수수는 한 번 수확하고도 다시 열매를 맺는단다.",
            "쓰러뜨린 몬스터는 도감에 기록돼. 탐험 수첩에서 기록과 보상을 확인해 봐.",
            "방패는 적을 향해 들어야 해. 고블린이 무기를 던지기 전에 자세를 잡아!",
            "집 안에 가구를 놓을 때는 통로도 남겨 둬. 방마다 다른 분위기로 꾸미는 게 내 취미야.",
            "나는 물가 풍경을 보러 왔어. 바쁜 모험 중에도 가끔 마을을 한 바퀴 돌아보는 건 어때?"
        };
        /// <summary>
        /// HouseNames, HousePortraits and HouseOwners are parallel six-entry tables. Owner 1 has
        /// the same name as resident 0, and owner 2 has the same name as resident 4.
        /// </summary>
        private static readonly string[] HouseNames = { "상인의 집","약초사의 집","도서지기의 집","목수의 오두막","요리사의 오두막","농부의 오두막" };
        private static readonly int[] HousePortraits = { 3,5,0,1,2,5 };
        private static readonly string[] HouseOwners = { "상인","약초사 리아","도서지기 세라","목수","요리사","농부" };
        private static readonly int[] ResidentPortraits = { 5,1,3,5,0,4,2,3 };
        /// <summary>
        /// One position per resident index, for example resident 0 at (-15, 7).
        /// </summary>
        private static readonly Vector2[] ResidentHomes = {
            new Vector2(-15,7),new Vector2(11,5),new Vector2(5,7),new Vector2(-15,-4),new Vector2(-5,8),new Vector2(18,1),new Vector2(5,-9),new Vector2(-17,-11)
        };
        private static readonly Vector2[] ResidentWalks = { new Vector2(1.7f,1),new Vector2(-1.4f,1),new Vector2(1.6f,-.7f),new Vector2(1,1.5f),new Vector2(1.4f,0),new Vector2(1.5f,1),new Vector2(1.5f,.5f),new Vector2(1.5f,0) };
        /// <summary>
        /// Ten points with whole-number coordinates, the same count as DungeonEntrances.
        /// </summary>
        private static readonly Vector2[] MapPoints = { new Vector2(450,180),new Vector2(635,180),new Vector2(440,340),new Vector2(660,70),new Vector2(230,110),new Vector2(85,275),new Vector2(270,335),new Vector2(225,210),new Vector2(680,310),new Vector2(85,50) };
        /// <summary>
        /// A second client with a five-second timeout, separate from coopHttp's ten seconds, so
        /// party requests time out sooner.
        /// </summary>
        private readonly HttpClient partyHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private int partyEpoch = -1; private string partyName = "모험가", partyCode = "", partyError = "", partyAction = "";
        /// <summary>
        /// Party people and projectiles are keyed by string. The monster tables below use int keys.
        /// </summary>
        private readonly Dictionary<string, GameObject> partyPeople = new Dictionary<string, GameObject>(), partyProjectiles = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, int> partySwings = new Dictionary<string, int>(), partyMagics = new Dictionary<string, int>();
        private readonly Dictionary<int, GameObject> partyMonsters = new Dictionary<int, GameObject>();
        private readonly Dictionary<int, int> partyMobHealth = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> partyWinding = new Dictionary<int, bool>();
        private int residentStoryId = -1;
        private float guardEnergy = 100f;
        private int visitingHouse = -1;
        private readonly List<HomeFurniture> residentFurnishings = new List<HomeFurniture>();
        private readonly List<HouseDoor> houseDoors = new List<HouseDoor>();
        private readonly Dictionary<string, Sprite> villageArt = new Dictionary<string, Sprite>();
        /// <summary>
        /// One slot for each of the eight ResidentNames entries.
        /// </summary>
        private readonly GameObject[] residents = new GameObject[8];
        private int visualWeapon = -1, visualTier = -1;
    }
}
