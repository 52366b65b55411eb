/*
 * Game rules applied directly to a shared Progress save: derived damage, the opening quest chain,
 * forge upgrades, weapon and shield loot, shield crafting and gem or rune sockets. Each action
 * mutates Progress and returns a display string. From quest stage 4 on, Talk and Objective hand
 * over to the story quest and, once storyQuest reaches 3, to the journey. Normalize repairs a
 * loaded save, resizing and clamping the arrays and values the other methods index.
 */
using static EmberGrove.EmberGrove;
using System; using UnityEngine;
namespace EmberGrove {
public static class GroveProgression {
 /// <summary>
 /// Sum of flat bonuses; e.g. strength 2, weapon tier 1, forge 1, weapon type 1 and a ruby gives
 /// 1+2+1+1+2+1=8 before the cuisine and enchant terms.
 /// </summary>
 public static int Damage(Progress p)=>GroveCuisine.AttackBonus(p)+1+p.strength+p.weaponTier+p.forgeLevel+(p.weaponType==1?2:0)+(GroveSockets.Gem(p)==1?1:0)+GroveEnchant.Level(p);
 public static string WeaponName(int tier)=>new[]{"낡은 검","여행자의 검","희귀 · 숲의 검","영웅 · 잿불 검","전설 · 여명의 검"}[Mathf.Clamp(tier,0,4)];
 /// <summary>
 /// Stage 0 moves to 1 on first talk and stage 2 to 3 with 6 wood and 12 gold; stage 1 is not
 /// advanced by this method.
 /// </summary>
 public static string Talk(Progress p) { if(p.questStage>=4) return p.storyQuest>=3?GroveJourney.Objective(p):GroveStoryQuest.Talk(p);
  if(p.questStage==0) {
   p.questStage=1;
   return "담 밖의 숲에 목수가 갇혔어. 아벨로니아가 그랬듯, 우리도 누군가를 버려두지 말자. 세 번째 구역에서 그를 찾아 줘.";
  } if(p.questStage==2){p.questStage=3;p.wood+=6;p.gold+=12;return "목수를 구해 줘서 고마워! 나무 6 · 동전 12를 받았어. 오른쪽 아래에 대장간을 복구해 줘.";}
  if(p.questStage!=1)return "목수에게 가면 대장간을 복구하고 무기를 강화할 수 있어.";
  return "세 번째 숲에 있는 목수를 구해 줘!";
 }
 /// <summary>
 /// The first forge level costs 12 wood and 10 gold, later ones 6 wood and 12 gold, up to level 3;
 /// each success sets quest stage 4.
 /// </summary>
 public static string Forge(Progress p){if(p.questStage<3)return "목수를 구출한 뒤 의뢰한 주민에게 먼저 보고해 줘.";if(p.forgeLevel>=3)return "최대 강화에 도달했어! 더 희귀한 장비를 찾아보자.";int wood=p.forgeLevel==0?12:6,gold=p.forgeLevel==0?10:12;if(p.wood<wood||p.gold<gold)return $"나무 {wood} · 동전 {gold}이 필요해.";p.wood-=wood;p.gold-=gold;p.forgeLevel++;p.questStage=4;return p.forgeLevel==1?"대장간 복구 완료! 첫 의뢰 달성 · 공격력 +1":"강화 완료! 공격력 +1 (새 무기에도 유지돼)";}
 /// <summary>
 /// Only a higher tier is equipped; an equal or lower one converts to tier*4 gold, e.g. tier 3
 /// gives 12.
 /// </summary>
 public static string Equip(Progress p,int tier){tier=Mathf.Clamp(tier,1,4);if(tier>p.weaponTier){p.weaponTier=tier;return WeaponName(tier)+" 획득! 자동 장착 · 공격력 "+Damage(p);}p.gold+=tier*4;return "중복 장비를 동전 "+(tier*4)+"개로 교환했어.";}
 public static string Objective(Progress p) { if(p.questStage>=4) return p.storyQuest>=3?GroveJourney.Objective(p):GroveStoryQuest.Objective(p);
  return new[]{"첫 의뢰 · 마을 위쪽의 주민과 이야기하세요.","목수 구출 · 세 번째 숲의 적을 처치하고 목수와 이야기하세요.","구출 보고 · 마을 위쪽 주민에게 돌아가 보상을 받으세요.","대장간 복구 · 오른쪽 아래 목수에게 나무 12 · 동전 10을 전달하세요.","마을 발전 · 무기를 강화하고 오두막 3채를 완성하세요."}[Mathf.Clamp(p.questStage,0,4)];
 }
 /// <summary>
 /// Schema fields mark one-time migrations so they run once per save; resizing keeps existing
 /// entries and pads with defaults.
 /// </summary>
 public static void Normalize(Progress p){if(p.adventureSchema==0){p.contractArea=-1;p.adventureSchema=1;} Array.Resize(ref p.contractWins,10);Array.Resize(ref p.specialMeals,6);p.contractArea=Mathf.Clamp(p.contractArea,-1,9);p.bestiaryRewards=Mathf.Clamp(p.bestiaryRewards,0,3);p.mealKind=Mathf.Clamp(p.mealKind,0,6);
  // The first farm migration tills plots 0..11 and grows seeds from three entries to nine.
  p.personalHome=Mathf.Clamp(p.personalHome,0,3);p.garden=Mathf.Clamp(p.garden,0,3);p.warehouse=Mathf.Clamp(p.warehouse,0,3);if(p.furniture==null||p.furniture.Length!=6)p.furniture=new int[6];if(p.furnitureStock==null||p.furnitureStock.Length!=6)p.furnitureStock=new int[6];if(p.homeFurniture==null)p.homeFurniture=new System.Collections.Generic.List<HomeFurniture>();p.homeFurniture.RemoveAll(f=>f==null||f.kind<1||f.kind>6||f.room<0||f.room>2);if(p.seeds==null)p.seeds=new[]{4,4,4};Array.Resize(ref p.seeds,9);Array.Resize(ref p.produce,9);Array.Resize(ref p.farmPlots,48);for(int i=0;i<48;i++){if(p.farmPlots[i]==null)p.farmPlots[i]=new FarmPlot();p.farmPlots[i].crop=Mathf.Clamp(p.farmPlots[i].crop,0,9);if(p.farmSchema==0&&i<12)p.farmPlots[i].tilled=true;}p.farmSchema=1;if(p.chestRefillAt==null||p.chestRefillAt.Length!=16)p.chestRefillAt=new long[16];
  if(p.shieldSchema<1){p.shieldOwned=true;p.shieldEquipped=true;p.shieldSchema=1;}p.shieldTier=Mathf.Clamp(p.shieldTier,0,4);
  // Experience is zeroed at the level cap.
  p.level=Mathf.Clamp(p.level,1,GroveGrowth.MaxLevel);if(p.level==GroveGrowth.MaxLevel)p.experience=0;
  // The old clear bits 0..2 for areas 1..3 are copied to bits 1..3 of the new mask; area 0 counts
  // as cleared once quest stage 2 was reached.
  p.questStage=Mathf.Clamp(p.questStage,0,4);p.weaponTier=Mathf.Clamp(p.weaponTier,0,4);p.forgeLevel=Mathf.Clamp(p.forgeLevel,0,3);GroveSockets.Ensure(p);GroveEnchant.Ensure(p);p.gold=Mathf.Max(0,p.gold);p.dungeonClears&=7;if(p.dungeonTravelSchema==0){for(int a=1;a<=3;a++)if((p.dungeonClears&(1<<a-1))!=0)p.clearedDungeonAreas|=1<<a;if(p.questStage>=2)p.clearedDungeonAreas|=1;p.dungeonTravelSchema=1;}p.mithril=Mathf.Max(0,p.mithril);p.orichalcum=Mathf.Max(0,p.orichalcum);p.adamantium=Mathf.Max(0,p.adamantium);p.storyQuest=Mathf.Clamp(p.storyQuest,0,3);p.storyRecords&=7;p.weaponType=Mathf.Clamp(p.weaponType,0,3);p.swordTier=Mathf.Clamp(Mathf.Max(p.swordTier,p.weaponType==0?p.weaponTier:0),0,4);p.axeTier=Mathf.Clamp(p.axeTier,0,4);p.spearTier=Mathf.Clamp(p.spearTier,0,4);p.daggerTier=Mathf.Clamp(p.daggerTier,0,4);p.helmet=Mathf.Clamp(p.helmet,0,4);p.chest=Mathf.Clamp(p.chest,0,4);p.boots=Mathf.Clamp(p.boots,0,4);p.gloves=Mathf.Clamp(p.gloves,0,4);}
}
/// <summary>
/// Tier 0 costs 25 and each tier lowers it by 4, down to 9 at tier 4.
/// </summary>
public static class GroveShieldItems { public static int BlockCost(int tier)=>25-Mathf.Clamp(tier,0,4)*4;
 /// <summary>
 /// An owned shield of equal or higher tier turns loot into gold; tier 0 still pays 4.
 /// </summary>
 public static string Loot(Progress p,int tier){tier=Mathf.Clamp(tier,0,4);if(p.shieldOwned&&tier<=p.shieldTier){p.gold+=Mathf.Max(1,tier)*4;return "중복 방패 → 동전 "+Mathf.Max(1,tier)*4;}p.shieldOwned=true;p.shieldTier=tier;return GroveEquipment.Material(tier)+" 방패 획득 · 소지품에서 장착";}
 public static string CraftLabel(Progress p){int next=p.shieldOwned?p.shieldTier+1:0;return next<=4?"방패 → "+GroveEquipment.Material(next)+" · "+(next<2?"철광석 5 / 동전 10":"재료 6 / 동전 "+next*10):"방패 · 최고 재질";}
 /// <summary>
 /// Tiers 0 and 1 cost 5 ore and 10 gold; tiers 2..4 cost 6 mithril, orichalcum or adamantium and
 /// tier*10 gold, e.g. tier 3 needs 6 orichalcum and 30 gold. A shortfall returns the label showing
 /// the cost.
 /// </summary>
 public static string Craft(Progress p){if(p.forgeLevel<1)return "대장간을 먼저 복구하세요.";int next=p.shieldOwned?p.shieldTier+1:0;if(next>4)return "이미 최고 재질의 방패입니다.";int gold=next<2?10:next*10,have=next<2?p.ore:GroveDungeons.Count(p,next-1),need=next<2?5:6;if(p.gold<gold||have<need)return CraftLabel(p);p.gold-=gold;if(next<2)p.ore-=5;else if(next==2)p.mithril-=6;else if(next==3)p.orichalcum-=6;else p.adamantium-=6;return Loot(p,next);} }
public static class GroveSockets { public static void Ensure(Progress p){if(p.socketGems==null||p.socketGems.Length!=4)p.socketGems=new int[4];if(p.socketRunes==null||p.socketRunes.Length!=4)p.socketRunes=new int[4];}
 public static int Gem(Progress p){Ensure(p);return p.socketGems[Mathf.Clamp(p.weaponType,0,3)];} public static int Rune(Progress p){Ensure(p);return p.socketRunes[Mathf.Clamp(p.weaponType,0,3)];}
 public static string GemName(int n)=>new[]{"빈 보석 소켓","루비 · 공격력 +1","사파이어 · 방어 +10%","에메랄드 · 이동 +10%"}[Mathf.Clamp(n,0,3)]; public static string RuneName(int n)=>new[]{"빈 룬 소켓","신속 룬 · 공격 대기 -10%","풍요 룬 · 처치 동전 +2"}[Mathf.Clamp(n,0,2)];
 public static int Count(Progress p,int id)=>id==3?p.swiftRunes:id==2?p.emeralds:id==1?p.sapphires:id==0?p.rubies:p.bountyRunes; public static void Add(Progress p,int id,int amount){if(id==0)p.rubies+=amount;else if(id==1)p.sapphires+=amount;else if(id==2)p.emeralds+=amount;else if(id==3)p.swiftRunes+=amount;else if(id==4)p.bountyRunes+=amount;}
 /// <summary>
 /// Ids 0..2 are gems stored as id+1 and ids 3..4 are runes stored as id-2, with 0 meaning an empty
 /// socket; the old socket value returns to inventory by the inverse mapping.
 /// </summary>
 public static string Insert(Progress p,int id){Ensure(p);if(id<0||id>4||Count(p,id)<1)return "보유한 보석 또는 룬이 없어.";bool gem=id<3;int old=gem?Gem(p):Rune(p);if(old>0)Add(p,gem?old-1:old+2,1);Add(p,id,-1);if(gem)p.socketGems[p.weaponType]=id+1;else p.socketRunes[p.weaponType]=id-2;return "장착 무기에 새긴 효과: "+(gem?GemName(id+1):RuneName(id-2))+" · 기존 재료 반환";}
}}
