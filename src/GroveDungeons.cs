/*
 * Rules for dungeon areas, equipment, weapon enchanting, configurable levelling and stat spending,
 * all reading and changing a shared Progress object. Dungeon areas fold into three material
 * families, and that family number selects reward counters, monster species and crafting costs.
 * Crafting spends a family's material plus coins, then hands the result to the same weapon or
 * armor loot path that drops use. Enchanting keeps a per-weapon level in a four-slot array. Growth
 * reads its limits through a lazily loaded rules asset that falls back to an in-memory default.
 */
using static EmberGrove.EmberGrove;
using UnityEngine;
namespace EmberGrove
{
    public static class GroveDungeons {
        public static readonly string[] Names=new[]{"담 밖의 숲","은빛 광산","황금 유적","심층 던전","이끼 수정동굴","달빛 폐광","모래 왕릉","떠도는 도서관","잿빛 화산","별 없는 균열"};
        public static readonly string[] Bosses=new[]{"던전마스터 · 수정 골렘 왕","던전마스터 · 황금 수호자","던전마스터 · 심층의 흑룡"};
        public static readonly string[] Materials=new[]{"","미스릴","오리하르콘","아다만티움"};
        public static readonly string[] Lords=new[]{"","수정 골렘 왕","황금 수호자","심층의 흑룡","이끼바위 거인","월광 수정왕","모래의 파수꾼","금서의 수호자","잿불 비룡","별을 삼킨 용"};
        public static readonly string[] Themes=new[]{"의뢰와 세계의 기록","수정 골렘의 광산","이중 공격을 경계할 유적","흑룡의 화염 지대","슬라임이 모이는 초록 동굴","두더지가 지키는 푸른 폐광","가고일이 날아드는 왕릉","미믹이 숨은 마법 서고","임프가 몰려드는 화산","박쥐가 맴도는 어둠의 틈"};
        public static readonly string[] Monsters=new[]{"수정 슬라임","광석 두더지","수정 골렘","미믹","꼬마 가고일","유적 수호자","꼬마 임프","그림자 박쥐","아기 드래곤"};
        /// <summary>
        /// Areas 0 to 3 keep their own number; from 4 up, areas pair into families, so 4 and 5 give
        /// 1, 6 and 7 give 2, and 8 and 9 give 3.
        /// </summary>
        public static int Family(int area){return area>=4?area>=6?area>=8?3:2:1:area;}
        public static string MaterialFor(int area){return Materials[Family(area)];}
        public static Color Tint(int area){return new[]{Color.white,new Color(.4f,.85f,1),new Color(1,.72f,.28f),new Color(.65f,.48f,1),new Color(.45f,.9f,.55f),new Color(.55f,.65f,1),new Color(1,.82f,.5f),new Color(.9f,.6f,1),new Color(1,.4f,.22f),new Color(.5f,.65f,.85f)}[area];}
        public static int Count(Progress p,int family){return family==3?p.adamantium:family==2?p.orichalcum:family==1?p.mithril:0;}
        /// <summary>
        /// Area 0 and rooms outside 1 to 3 give nothing; the final room pays 5 and the others pay
        /// 2, credited to the area's family counter, so area 5, room 3 adds 5 mithril.
        /// </summary>
        public static int Reward(Progress p,int area,int room){if(area<1||area>=Names.Length||room<1||room>3)return 0;area=Family(area);int amount=room==3?5:2;if(area==1)p.mithril+=amount;else if(area==2)p.orichalcum+=amount;else p.adamantium+=amount;return amount;}
        /// <summary>
        /// Each family owns three consecutive species; room 1 takes the first, and the third
        /// appears only in room 3 at index 4, so area 6, room 3, index 4 gives 5.
        /// </summary>
        public static int Species(int area,int room,int index){return (Family(area)-1)*3+(room==3&&index==room+1?2:room==1?0:1);}
        public static bool IsEvolved(int area,int room,bool rare){return area==0?rare:room>=2;}
        /// <summary>
        /// The third species of any family maps to 3; species 4 and 7 map to 2, species 0 maps to
        /// 0, and the rest map to 1.
        /// </summary>
        public static int Monster(int area,int room,int index){int s=Species(area,room,index);if(s%3==2)return 3;return s==4||s==7?2:s==0?0:1;}
        /// <summary>
        /// Rolls below .35 give 1, below .55 give 2, below .75 give 3, and the top quarter gives 0.
        /// </summary>
        public static int RareReward(float roll){return roll<.35f?1:roll<.55f?2:roll<.75f?3:0;}
        /// <summary>
        /// Slots 0 to 3 are weapon types and 4 to 7 are armor slots; crafting never yields below
        /// tier 2.
        /// </summary>
        public static int NextTier(Progress p,int slot){int t=slot<4?GroveEquipment.Tier(p,slot):GroveEquipment.ArmorTier(p,slot-4);return Mathf.Max(2,t+1);}
        public static string Craft(Progress p,int slot){
            if(slot<0||slot>7)return "장비를 선택해 줘.";if(p.forgeLevel<1)return "대장간을 먼저 복구해야 해.";
            // The material family is one below the target tier, so a tier 2 weapon crafts tier 3
            // from orichalcum; past tier 4 nothing can be crafted.
            int target=NextTier(p,slot),material=target-1;if(target>4)return "이미 최고 재질의 장비야.";
            // Costs are six of the material and ten coins per target tier, so tier 3 costs 30
            // coins.
            int coins=target*10;if(Count(p,material)<6||p.gold<coins)return Materials[material]+" 6개와 동전 "+coins+"개가 필요해.";
            if(material==1)p.mithril-=6;else if(material==2)p.orichalcum-=6;else p.adamantium-=6;p.gold-=coins;
            // Resources are spent before the loot call, which adds the crafted piece or turns it
            // into coins.
            return slot>=4?GroveEquipment.LootArmor(p,slot-4,target):GroveEquipment.LootWeapon(p,slot,target);
        }
    }
    public static class GroveEnchant{
        /// <summary>
        /// A missing or wrongly sized array is replaced, which resets every weapon's level to 0.
        /// </summary>
        public static void Ensure(Progress p){if(p.enchants==null||p.enchants.Length!=4)p.enchants=new int[4];}
        public static int Level(Progress p){Ensure(p);return Mathf.Clamp(p.enchants[Mathf.Clamp(p.weaponType,0,3)],0,9);}
        /// <summary>
        /// Levels 0 to 2 always succeed; from 3 up, each level costs 10 percent, floored at 20, so
        /// level 3 gives 70 and level 8 gives 20.
        /// </summary>
        public static int Chance(int level){return level>=3?Mathf.Max(20,100-level*10):100;}
        public static string Preview(Progress p){int level=Level(p);return level>=9?"최대 강화 +9":"+"+level+" → +"+(level+1)+" · 성공 "+Chance(level)+"% · 주문서 1장\n"+(level<3?"확정 성공":"실패: 강화 -1 · 무기는 유지")+" · 다시 눌러 실행";}
        public static string Try(Progress p,float roll){
            int level=Level(p);if(level>=9)return "최대 강화 +9에 도달했어.";if(p.scrolls<1)return "무기 강화 주문서가 필요해.";
            p.scrolls--;bool success=roll<Chance(level)/100f;
            // A failure lowers the level by one but never below 0; the weapon itself is kept.
            p.enchants[p.weaponType]=success?level+1:Mathf.Max(0,level-1);
            return (success?"강화 성공! ":"강화 실패 · 무기는 유지돼. ")+GroveEquipment.Weapons[p.weaponType]+" +"+p.enchants[p.weaponType];
        }
    }
    public static class GroveEquipment {
        public static readonly string[] Weapons=new[]{"한손검","도끼","창","단검"},Armor=new[]{"투구","갑옷","신발","장갑"};
        /// <summary>
        /// Any type other than 0 to 2 reads the dagger tier.
        /// </summary>
        public static int Tier(Progress p,int type){return type==2?p.spearTier:type==1?p.axeTier:type==0?p.swordTier:p.daggerTier;}
        public static int ArmorTier(Progress p,int slot){return slot==2?p.boots:slot==1?p.chest:slot==0?p.helmet:p.gloves;}
        public static string Material(int tier){return new[]{"낡은 철","강철","미스릴","오리하르콘","아다만티움"}[Mathf.Clamp(tier,0,4)];}
        public static string Rarity(int tier){return new[]{"기본","일반","희귀","영웅","전설"}[Mathf.Clamp(tier,0,4)];}
        public static string CurrentName(Progress p){return Material(p.weaponTier)+" · "+Weapons[p.weaponType];}
        public static float Range(Progress p){return new[]{1.9f,1.65f,3f,1.25f}[p.weaponType];}
        /// <summary>
        /// Each gloves tier removes 5 percent and rune 1 removes another 10, so a sword with tier 4
        /// gloves and that rune waits .38 × .8 × .9 ≈ .27 seconds.
        /// </summary>
        public static float Cooldown(Progress p){return new[]{.38f,.7f,.5f,.22f}[p.weaponType]*(1-.05f*p.gloves)*(GroveSockets.Rune(p)==1?.9f:1);}
        /// <summary>
        /// Type 0 is selectable even at tier 0; other types need a tier above 0.
        /// </summary>
        public static string Select(Progress p,int type){if(type<0||type>3)return "";if(type!=0&&Tier(p,type)==0)return "아직 획득하지 않은 무기야.";p.weaponType=type;p.weaponTier=Tier(p,type);return CurrentName(p)+" 장착 완료!";}
        public static string LootWeapon(Progress p,int type,int tier){
            type=Mathf.Clamp(type,0,3);tier=Mathf.Clamp(tier,1,4);
            // An equal or lower tier becomes four coins per tier instead.
            if(tier<=Tier(p,type)){p.gold+=tier*4;return "중복 무기 → 동전 "+(tier*4);}
            if(type==0)p.swordTier=tier;else if(type==1)p.axeTier=tier;else if(type==2)p.spearTier=tier;else p.daggerTier=tier;
            // The new weapon is equipped when it replaces the held type or beats the equipped
            // tier.
            if(type==p.weaponType||tier>p.weaponTier)Select(p,type);
            return Material(tier)+" "+Weapons[type]+" 획득! 소지품에서 장착할 수 있어.";
        }
        public static string LootArmor(Progress p,int slot,int tier){
            slot=Mathf.Clamp(slot,0,3);tier=Mathf.Clamp(tier,1,4);
            // Armor duplicates pay three coins per tier; a better piece is always equipped.
            if(tier<=ArmorTier(p,slot)){p.gold+=tier*3;return "중복 방어구 → 동전 "+(tier*3);}
            if(slot==0)p.helmet=tier;else if(slot==1)p.chest=tier;else if(slot==2)p.boots=tier;else p.gloves=tier;
            return Material(tier)+" "+Armor[slot]+" 자동 장착!";
        }
        public static string ArmorEffect(Progress p,int slot){int t=ArmorTier(p,slot);return slot==2?"이동 속도 +"+(t*5)+"%":slot==1?"피해 방어 확률 "+(t*8)+"%":slot==0?"피격 후 무적 +"+(t*.1f).ToString("0.0")+"초":"공격 대기시간 -"+(t*5)+"%";}
    }
    [CreateAssetMenu(menuName="Evdedor/Game Rules")]
    public sealed class GroveGameRules:ScriptableObject
    {
        /// <summary>
        /// The asset is loaded once and cached; without a resource of that name a default instance
        /// is created so callers always get values.
        /// </summary>
        static GroveGameRules current;public static GroveGameRules Current{get{if(current==null){current=Resources.Load<GroveGameRules>("GameRules");if(current==null)current=CreateInstance<GroveGameRules>();}return current;}}
        [Min(1)]public int maxLevel=100;[Min(0)]public int pointsPerLevel=3;
        [Min(1)]public int experienceBase=20;[Min(1)]public int experiencePerLevel=15;
        public int[] skillUnlockLevels=new[]{1,3,5,7,10};
        /// <summary>
        /// Runs in the editor to clamp values and restore five unlock levels when the array is
        /// missing or resized.
        /// </summary>
        void OnValidate(){maxLevel=Mathf.Max(1,maxLevel);pointsPerLevel=Mathf.Max(0,pointsPerLevel);experienceBase=Mathf.Max(1,experienceBase);experiencePerLevel=Mathf.Max(1,experiencePerLevel);if(skillUnlockLevels==null||skillUnlockLevels.Length!=5)skillUnlockLevels=new[]{1,3,5,7,10};for(int i=0;i<skillUnlockLevels.Length;i++)skillUnlockLevels[i]=Mathf.Max(1,skillUnlockLevels[i]);}
    }
    public static class GroveGrowth
    {
        public static int MaxLevel=>GroveGameRules.Current.maxLevel;
        public static int MaxHealth(Progress p)=>6+p.vitality+GroveCuisine.HealthBonus(p);
        public static int MaxMana(Progress p)=>100+p.intellect*10;
        /// <summary>
        /// With the default rules, level 1 needs 20 + 15 = 35 experience.
        /// </summary>
        public static int Required(Progress p)=>GroveGameRules.Current.experienceBase+Mathf.Max(1,p.level)*GroveGameRules.Current.experiencePerLevel;
        public static int Award(Progress p,int amount)
        {
            p.level=Mathf.Clamp(p.level,1,MaxLevel);if(p.level>=MaxLevel){p.experience=0;return 0;}p.experience+=Mathf.Max(0,amount);int gained=0;
            // The loop allows several level-ups per award: at level 1 with 0 experience, 80
            // reaches level 2 with 45 left, below the 50 needed next.
            while(p.level<MaxLevel&&p.experience>=Required(p)){p.experience-=Required(p);p.level++;p.statPoints+=GroveGameRules.Current.pointsPerLevel;gained++;}
            if(p.level>=MaxLevel)p.experience=0;return gained;
        }
        public static bool Spend(Progress p,int stat)
        {
            // Stats 0 to 3 are strength, vitality, intellect and agility.
            if(p.statPoints<=0||stat<0||stat>3)return false;
            if(stat==0)p.strength++;else if(stat==1)p.vitality++;else if(stat==2)p.intellect++;else p.agility++;
            p.statPoints--;return true;
        }
    }
}
