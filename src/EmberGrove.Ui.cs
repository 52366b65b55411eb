/*
 * Moves the main camera and draws the whole immediate-mode GUI, plus the adventure book's
 * contract, cooking and bestiary logic. LateUpdate places the camera, either snapped to the
 * map-editor view or eased toward the player. It then sets the camera viewport to the same scaled
 * and offset 1280x800 canvas that OnGUI maps its rectangles onto. OnGUI checks modes in a fixed
 * order and returns at the first full-screen one, so later panels only appear when earlier modes
 * are closed. Book, contract and building handlers change the shared progress record and mostly
 * call Save right after. Menus share menuAxisHeld, which lets a held stick move a selection only
 * once per push.
 */
using UnityEngine;
using UnityEngine.InputSystem;
namespace EmberGrove{
public sealed partial class EmberGrove:MonoBehaviour{
/// <summary>
/// Nothing is drawn or moved when there is no main camera.
/// </summary>
void LateUpdate(){Camera c=Camera.main;if(c==null)return;
 // In map editing the camera jumps straight to mapCamera, and the smoothing, shake and viewport
 // update below are skipped.
 if(mapEditing){c.transform.position=new Vector3(mapCamera.x,mapCamera.y,-10);return;}
 // The clamp keeps the camera 8 units inside the horizontal map edges and 5 inside the vertical
 // ones; for example, a half width of 20 limits x to -12..12. Inside a home the target is fixed at
 // the origin.
 Vector3 target=insideHome?Vector3.zero:new Vector3(Mathf.Clamp(position.x,-MapHalfWidth+8,MapHalfWidth-8),Mathf.Clamp(position.y,-MapHalfHeight+5,MapHalfHeight-5),0);
 // Exponential easing that does not depend on frame rate: at 60 fps the step is 1-exp(-7/60),
 // about 0.11 of the remaining distance. Vector3.back*10 keeps the camera at z -10.
 c.transform.position=Vector3.Lerp(c.transform.position,target+Vector3.back*10,1-Mathf.Exp(-Time.deltaTime*7));
 // Shake uses unscaled time, so it still plays when the time scale is reduced. It offsets the
 // camera by at most 0.035 units on each axis.
 if(Time.unscaledTime<shakeUntil)c.transform.position+=new Vector3(Mathf.Sin(Time.unscaledTime*130),Mathf.Cos(Time.unscaledTime*97),0)*.035f;
 // The viewport uses the same CanvasOffset and CanvasScale as the GUI matrix, so world and HUD
 // line up. For example, scale 1.35 on a 1920x1080 screen gives a width fraction of 0.9 and a
 // height fraction of 1.
 Vector2 m=CanvasOffset;c.rect=new Rect(m.x/Screen.width,m.y/Screen.height,1280*CanvasScale/Screen.width,800*CanvasScale/Screen.height);}
/// <summary>
/// Strips interaction-key prompt phrasing from the caption and rewords the endings that name the
/// key, so floating labels read as plain captions.
/// </summary>
void WorldLabel(Vector2 at,string text){text=text.Replace("E를 눌러 ","").Replace("E · ","").Replace(" · E","")
 .Replace("가까이 가서 E.","가까이 가서 이야기해.").Replace("에서 E.","으로 이동해.");
 // Labels whose projected point falls outside the canvas, or within 120 scaled units of the bottom
 // or 110 of the top, are skipped. This keeps them off the HUD bars.
 Vector3 sp=Camera.main.WorldToScreenPoint(at);if(sp.x<CanvasOffset.x||sp.x>Screen.width-CanvasOffset.x||sp.y<CanvasOffset.y+120*CanvasScale||sp.y>Screen.height-CanvasOffset.y-110*CanvasScale)return;
  GUIStyle st=new GUIStyle(small){fontSize=14,alignment=TextAnchor.MiddleCenter,wordWrap=true};
 // Plaque width is the text width plus 30, clamped to 92..330. Height is the wrapped text height
 // at the inner width w-28 plus 14, and at least 32.
 st.normal.textColor=new Color(.91f,.89f,.81f);float w=Mathf.Clamp(st.CalcSize(new GUIContent(text)).x+30,92,330),h=Mathf.Max(32,st.CalcHeight(new GUIContent(text),w-28)+14);
  // Converts the screen point to canvas units by removing the offset, dividing by the scale and
  // flipping y, because GUI y grows downward. The plaque is centred above the point and clamped to
  // x 12..1268-w and y 120..680-h.
  float x=Mathf.Clamp((sp.x-CanvasOffset.x)/CanvasScale-w/2,12,1268-w),y=Mathf.Clamp((Screen.height-sp.y-CanvasOffset.y)/CanvasScale-h,120,680-h);Rect r=new Rect(x,y,w,h);WorldPlaque(r);
 GUI.Label(new Rect(r.x+14,r.y+8,w-28,h-14),text,st);}
void WorldPlaque(Rect r){FantasyFrame(r);}
/// <summary>
/// The 24x29 marker sits with its bottom one canvas unit above the projected point.
/// </summary>
void QuestMarker(Vector2 at){Vector2 c=CanvasPoint(at);Rect r=new Rect(c.x-12,c.y-30,24,29);WorldPlaque(r);GUIStyle s=new GUIStyle(label){fontSize=21,fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleCenter};s.normal.textColor=new Color(1,.25f,.14f);GUI.Label(r,"!",s);}
/// <summary>
/// Clearing recordText makes the next open show the story pages again; storySeen is stored and
/// saved.
/// </summary>
void CloseStory(){recordText="";storyOpen=false;progress.storySeen=true;Save();}
/// <summary>
/// A discovered record is a single page, so advancing closes it. Story pages step forward and close
/// after the last one.
/// </summary>
void AdvanceStory(){if(recordText.Length>0){CloseStory();return;}if(storyPage<StoryPages.Length-1)storyPage++;else CloseStory();} 
/// <summary>
/// The footer shows discovered records out of 3 while a record is shown, otherwise the current page
/// over the total.
/// </summary>
void DrawStory(){FantasyFrame(new Rect(0,112,1280,578));Text(180,150,950,"유벨로니아 · 세계의 기록",title);GUI.Label(new Rect(180,225,920,335),recordText.Length>0?recordText:StoryPages[storyPage],new GUIStyle(label){fontSize=22,wordWrap=true});Text(180,602,250,recordText.Length>0?"기록 발견 · "+GroveStoryQuest.Count(progress)+" / 3":(storyPage+1)+" / "+StoryPages.Length,small);
 if(GUI.Button(new Rect(690,595,170,48),"닫기",button))CloseStory();
 if(GUI.Button(new Rect(880,595,220,48),recordText.Length>0?"계속하기":storyPage<StoryPages.Length-1?"다음 · "+controls.InteractLabel:"이야기 시작",button))AdvanceStory();}
/// <summary>
/// Every Rect below is in 1280x800 canvas units; the matrix scales by CanvasScale and shifts by
/// CanvasOffset.
/// </summary>
void OnGUI(){Styles();UnityEngine.GUI.matrix=Matrix4x4.TRS(new Vector3(CanvasOffset.x,CanvasOffset.y,0),Quaternion.identity,new Vector3(CanvasScale,CanvasScale,1));
 if(coopMenu){DrawCoop();return;}
 if(partyMenu){DrawPartyMenu();return;}
 if(PartyPlaying){DrawPartyGame();return;}
 if(mapEditing){DrawMapEditor();return;}
 if(defeated){DrawDefeat();return;}
 // The red overlay alpha is 0.35 times hurtFlash, so a flash of 1 gives 0.35.
 if(hurtFlash>0)Panel(new Rect(0,0,1280,800),new Color(.7f,.05f,.02f,hurtFlash*.35f));
 Panel(new Rect(0,0,1280,76),new Color(.055f,.075f,.1f,.97f));Text(20,5,230,"유벨로니아",new GUIStyle(title){fontSize=24});
 Text(22,40,200,insideHome?visitingHouse>=0?HouseNames[visitingHouse]:"내 집 · "+HomeRoomNames[homeRoom]:dungeon?GroveDungeons.Names[dungeonArea]:WorldRegion,small);
 if(dungeon)Text(445,10,160,"던전 "+room+" / 3",small);
 if(dungeon)Text(610,10,160,"남은 적 "+enemies.Count,small);
 if(!dungeon){
   // icons, amounts and names are parallel arrays of eight entries read by the same index. The
   // counters are spaced 103 apart from x 440. The villager count shows 6 from questStage 2,
   // otherwise 5.
   int[] icons={9,1,2,3,4,5,6,8};string[] amounts={progress.gold.ToString(),progress.wood.ToString(),progress.food.ToString(),progress.homes+"/3",progress.questStage>=2?"6":"5",Mathf.RoundToInt(progress.hunger)+"%",progress.expeditions.ToString(),GroveProgression.Damage(progress).ToString()};string[] names={"동전","나무","열매 재료","오두막","주민 수","주민 포만감","탐험 완료","무기 공격력"};
   for(int i=0;i<icons.Length;i++)CompactResourceCounter(440+i*103,icons[i],amounts[i],names[i]);
 }
 // These panels return after the top bar is drawn, so the bar stays visible behind them.
 if(bookOpen){DrawBook();return;}
 if(marketOpen){DrawMarket();return;}
 if(buildingMenu){DrawBuilding();return;}
 if(conversationOpen){DrawConversation();return;}
 if(!dungeon&&!insideHome&&QuickVisible&&GUI.Button(new Rect(850,41,126,27),"교역 / 의뢰",button))OpenMarket();
 if(!insideHome)DrawMagicHud();
 if(!insideHome)DrawDiscoveryHints();
 DrawDungeonTravel();
 DrawCombatHud();
 DrawAdventureStatus();
 // Setting menuAxisHeld stops a stick that is already pushed from moving the map selection on its
 // first frame.
 if(!insideHome&&!dungeon&&!paused&&!foodMenu&&!storyOpen&&!startScreen&&!forgeMenu&&!dungeonMenu&&GUI.Button(new Rect(990,41,126,27),"세계 지도",button)){dungeonMenu=true;dungeonChoice=0;menuAxisHeld=true;dungeonMessage="지도에서 목적지를 선택해 봐.";}
 Panel(new Rect(0,752,1280,48),new Color(.055f,.075f,.1f,.97f));
 // Bottom text priority in a dungeon is notice, then remaining-monster status, then the cleared
 // message. Outside it is notice, then context with its prompt removed, then the current
 // objective.
 Text(20,758,440,dungeon?noticeTime>0?notice:enemies.Count>0?GroveDungeons.Names[dungeonArea]+" "+room+" / 3 · 몬스터 "+enemies.Count+"마리 남음 · 준비 동작을 보고 회피해!":"구역 정리 완료 · 전리품을 모으고 열린 문으로 이동해.":noticeTime>0?notice:context.Length>0?context.Replace("E · ",""):GroveProgression.Objective(progress),new GUIStyle(label){fontSize=14,wordWrap=true});
 // Inside a home the hint differs between visiting and the player's own house; elsewhere
 // controls.Help is used.
 UnityEngine.GUI.Label(new Rect(808,758,450,40),insideHome?visitingHouse>=0?controls.UsingPad?"L스틱 이동 · A 대화 / 조사 · MENU 메뉴":"WASD 이동 · E 대화 / 조사 · ESC 메뉴":controls.UsingPad?"L스틱 이동 · A 사용 · LB 꾸미기 · MENU 메뉴":"WASD 이동 · E 사용 · R 꾸미기 · ESC 메뉴":controls.Help,new GUIStyle(small){fontSize=12,wordWrap=true});
 DrawQuickItems();
 if(!insideHome&&!dungeon&&QuickVisible&&GUI.Button(new Rect(20,318,154,36),"6인 파티 · P",button))OpenParty();
 if(!insideHome&&!dungeon&&QuickVisible){if(GUI.Button(new Rect(20,360,154,36),coopActive?"내 협동 저장":"협동 저장",button))OpenCoop();}
 if(coopActive)Text(235,42,195,coopDirty?"협동 · 저장 대기":"협동 · 개인 저장",small);
 if(!insideHome&&QuickVisible&&GUI.Button(new Rect(20,270,154,40),dungeon?"현재 층 편집":"맵 편집",button))OpenMapEditor();
 // World labels and markers are drawn only when no notice is showing and no overlay menu is open.
 if(noticeTime<=0&&!paused&&!foodMenu&&!growthMenu&&!storyOpen&&!dungeonMenu&&!forgeMenu&&!startScreen){
 // The leader carries a quest at questStage 0 or 2, or from stage 4 onward while storyQuest is 0
 // or 2.
 if(!dungeon&&!insideHome){bool leaderHasQuest=progress.questStage==0||progress.questStage==2||(progress.questStage>=4&&(progress.storyQuest==0||progress.storyQuest==2));
     // The marker sits 0.1 units above the top of the leader's Artwork sprite bounds. It falls
     // back to (-2,3) when there are no villagers or no Artwork child.
     Transform leaderArt=villagers.Count>0?villagers[0].transform.Find("Artwork"):null;Vector2 leaderAt=leaderArt!=null?(Vector2)leaderArt.GetComponent<SpriteRenderer>().bounds.center+Vector2.up*(leaderArt.GetComponent<SpriteRenderer>().bounds.extents.y+.1f):new Vector2(-2,3);
     if(leaderHasQuest)QuestMarker(leaderAt);else if(NearVillage(-2,2))WorldLabel(leaderAt,"마을 대표");
     if(progress.questStage>=2&&NearVillage(5,-2.5f))WorldLabel(VillagePoint(5,-1.5f),progress.forgeLevel==0?"목수 · 대장간 복구":"대장간 · 강화 "+progress.forgeLevel+"/3");
     if(NearVillage(-5,1))WorldLabel(VillagePoint(-5,2),"요리 식탁");
     if(Vector2.Distance(position,VillagePoint(0,-3))<3.5f)WorldLabel(VillagePoint(0,-1.4f),progress.homes<3?"주민 오두막 · 나무 8":"주민 주거지 완성");
     if(Vector2.Distance(position,GatePoint)<3.5f)WorldLabel(VillagePoint(8,1.6f),"던전 탐험 →");
 }else if(dungeon){
     // The record label appears only in dungeon area 0 while that room's record is still missing,
     // and its text changes once the enemies are cleared.
     if(dungeonArea==0&&GroveStoryQuest.Missing(progress,room))WorldLabel(new Vector2(-1,3.8f),enemies.Count>0?"여신의 기록 · 봉인":"E · 기록 조사");
     if(dungeonArea==0&&room==3&&progress.questStage==1)WorldLabel(new Vector2(5,3.5f),enemies.Count>0?"도와줘!":"E · 목수 구출");
     // The gate label follows DungeonExitOpen.
     if(Vector2.Distance(position,GatePoint)<4)WorldLabel(GatePoint+Vector2.up*1.6f,!DungeonExitOpen?"봉인됨":"다음 구역 →");
 }}
 if(!insideHome&&!dungeon&&!paused&&!startScreen&&!foodMenu&&!storyOpen&&!growthMenu&&!dungeonMenu&&!forgeMenu&&GUI.Button(new Rect(1126,41,126,27),"마을 건설",button))OpenBuilding();
 DrawHomeHud();
 DrawFarmHud();
 DrawEstateGuide();
 DrawPickupLog();
 if(foodMenu)DrawFoodMenu();
 // The pause menu is hidden while the food menu is open. menuSelection 0..5 marks the buttons in
 // the order drawn.
 if(paused&&!foodMenu){
 FantasyFrame(new Rect(0,112,1280,578));
 Text(490,230,400,"잠시 쉬어 가기",title);DrawAudioSettings();
  if(GUI.Button(new Rect(490,285,300,48),(menuSelection==0?"▶ ":"")+"계속하기",button))paused=false;
  if(GUI.Button(new Rect(490,343,300,48),(menuSelection==1?"▶ ":"")+"저장하기",button)){Save();Tell("진행 상황을 저장했어.");paused=false;}
  if(GUI.Button(new Rect(490,401,300,48),(menuSelection==2?"▶ ":"")+"세계의 기록",button)){storyOpen=true;storyPage=0;}
  if(GUI.Button(new Rect(490,459,300,48),(menuSelection==3?"▶ ":"")+"몬스터 체력바: "+(progress.hideMonsterHealth?"끔":"켬"),button))ToggleMonsterHealth();
  if(GUI.Button(new Rect(490,517,300,48),(menuSelection==4?"▶ ":"")+"저장하고 종료",button))QuitGame();
  if(GUI.Button(new Rect(490,575,300,40),(menuSelection==5?"▶ ":"")+"난이도: "+DifficultyName,button))CycleDifficulty();
  Text(380,630,650,controls.MenuHelp,small);Text(380,180,650,GroveEquipment.CurrentName(progress)+" · 공격력 "+GroveProgression.Damage(progress)+" · 강화 "+progress.forgeLevel+"/3",label);
 }
 if(dungeonMenu||forgeMenu)DrawDungeonMenu();
 DrawGrowth();
 // Story and start screens are drawn last so they lie over everything drawn before them in this
 // call.
 if(storyOpen)DrawStory();
 if(startScreen)DrawStartScreen();}
/* ─── EXPEDITIONS AND BOOKS ─── */
int ContractKind(int area){return(area+progress.contractWins[area])%3;}
/// <summary>
/// ContractKind rotates with completed wins: (area+wins)%3 gives 0 hunt, 1 mining, 2 chests. A hunt
/// needs 8 plus twice the family, so family 2 needs 12; the other kinds need 2.
/// </summary>
int ContractTarget(int area){return ContractKind(area)==0?8+GroveDungeons.Family(area)*2:2;}
string ContractTask(int area){return ContractKind(area)==0?"몬스터 "+ContractTarget(area)+"마리 처치":ContractKind(area)==1?"광맥 2곳 채굴":"보물상자 2개 조사";}
/// <summary>
/// Rewards grow with family: family 3 pays 75 gold and 180 experience.
/// </summary>
int ContractGold(int area){return 30+GroveDungeons.Family(area)*15;}
int ContractXp(int area){return 60+GroveDungeons.Family(area)*40;}
/// <summary>
/// Counts the set bits 0..12 of monsterRecords.
/// </summary>
int KnownMonsters(){int c=0;for(int i=0;i<13;i++)if((progress.monsterRecords&(1<<i))!=0)c++;return c;}
/// <summary>
/// Progress counts only when an accepted contract's area is the current dungeon area and its kind
/// matches. The count is capped at the target, so extra actions do not overshoot.
/// </summary>
void RecordAdventure(int kind){if(progress.contractArea<0||!dungeon||dungeonArea!=progress.contractArea||ContractKind(dungeonArea)!=kind)return;
 progress.contractCount=Mathf.Min(ContractTarget(dungeonArea),progress.contractCount+1);Save();}
/// <summary>
/// In dungeon areas above 0, monsters that are not map-spawned use ids 4 plus species, matching the
/// bestiary's split of sprites at index 4. Ids outside 0..12 are not recorded but still count
/// toward a hunt contract.
/// </summary>
void RecordMonster(Enemy e){int id=dungeon&&dungeonArea>0&&!e.mapSpawned?4+e.species:e.species;if(id>=0&&id<13)progress.monsterRecords|=1<<id;RecordAdventure(0);Save();}
/// <summary>
/// Areas outside 0..9 are ignored. While a contract is active, the area argument is ignored and the
/// active contract is either reported as unfinished or paid out.
/// </summary>
void ContractAction(int area){if(area<0||area>=10)return;
 if(progress.contractArea>=0){int a=progress.contractArea;if(progress.contractCount<ContractTarget(a)){bookMessage="현재 의뢰: "+GroveDungeons.Names[a]+" · "+ContractTask(a);return;}
  // The material depends on family: 0 ore, 1 mithril, 2 orichalcum, and any other family
  // adamantium.
  progress.gold+=ContractGold(a);GroveGrowth.Award(progress,ContractXp(a));int f=GroveDungeons.Family(a);if(f==0)progress.ore+=3;else if(f==1)progress.mithril+=3;else if(f==2)progress.orichalcum+=3;else progress.adamantium+=3;
  // Incrementing contractWins shifts ContractKind, so the next contract in this area asks for a
  // different task.
  progress.contractWins[a]++;progress.contractArea=-1;progress.contractCount=0;Save();bookMessage="원정 보상 수령 · 동전, 경험치, 해당 던전 재료 3개";return;}
 if(!GroveJourney.Unlocked(progress,area)){bookMessage="이 지역은 이전 재료 던전 완주 후 열립니다.";return;}
 progress.contractArea=area;progress.contractCount=0;Save();bookMessage=ContractStories[area]+" 수락 · "+ContractTask(area);}
/// <summary>
/// Goals 4, 8 and 13 are indexed by rewards already claimed. The r&gt;=3 test comes first, so
/// goal[r] is never read past its end. Gold pays 25, 50, then 75.
/// </summary>
void ClaimBestiary(){int r=progress.bestiaryRewards;int[] goal={4,8,13};if(r>=3||KnownMonsters()<goal[r]){bookMessage="도감 목표를 더 채워 주세요.";return;}
 progress.statPoints++;progress.scrolls+=2;progress.gold+=25*(r+1);progress.bestiaryRewards++;Save();bookMessage="도감 보상: 능력치 포인트 1 · 주문서 2 · 동전 "+25*(r+1);}
void OpenBook(int tab=0){bookOpen=true;bookTab=tab;bookChoice=0;bookMessage="";menuAxisHeld=true;}
void BookPrimary(){if(bookTab==0){ContractAction(bookChoice);return;}
 // Cooking requires the village kitchen or the home. Save runs even when ingredients are missing.
 if(bookTab==1){if(!AtKitchen&&!insideHome)bookMessage="제작은 마을 요리 식탁이나 내 집에서 가능합니다. 만든 음식은 어디서든 먹을 수 있습니다.";else{bookMessage=GroveCuisine.Cook(progress,bookChoice)?GroveCuisine.Names[bookChoice]+" 완성 · 경험치 8":"재료가 부족합니다.";Save();}return;}
 ClaimBestiary();}
void EatRecipe(){bookMessage=GroveCuisine.Eat(progress,bookChoice,ref health,ref mana)?"음식 효과가 3분간 적용됩니다. 이전 음식 효과는 교체됩니다.":"먼저 이 요리를 만들어 주세요.";Save();}
void UpdateBook(){if(controls.Cancel||controls.Pause||controls.Inventory||Keyboard.current!=null&&Keyboard.current.tabKey.wasPressedThisFrame){bookOpen=false;return;}
 if(controls.NextSpell){bookTab=(bookTab+1)%3;bookChoice=0;menuAxisHeld=true;}
 // Entries per tab: 10 areas, 6 recipes, 13 monsters. Movement under 0.3 releases the latch and
 // movement over 0.6 moves once.
 int count=bookTab==0?10:bookTab==1?6:13;Vector2 mv=controls.Move;if(mv.magnitude<.3f)menuAxisHeld=false;
 // Horizontal moves step 1 and vertical moves step 2 for the two-column grids. Adding count*3
 // keeps the value non-negative before the modulo: choice 0 moving up with 6 entries gives
 // (0-2+18)%6 = 4.
 if(mv.magnitude>.6f&&!menuAxisHeld){int step=Mathf.Abs(mv.x)>Mathf.Abs(mv.y)?(mv.x>0?1:-1):(mv.y>0?-2:2);bookChoice=(bookChoice+step+count*3)%count;menuAxisHeld=true;}
 if(controls.Interact||controls.Confirm)BookPrimary();
 // Eating by J or the gamepad west button works only on the recipe tab.
 if(bookTab==1&&((Keyboard.current!=null&&Keyboard.current.jKey.wasPressedThisFrame)||(Gamepad.current!=null&&Gamepad.current.buttonWest.wasPressedThisFrame)))EatRecipe();}
void DrawBook(){Panel(new Rect(0,76,1280,676),new Color(.01f,.02f,.03f,.75f));WorldPlaque(new Rect(80,110,1120,600));Text(110,128,900,"모험 수첩",title);
 string[] labels={"원정 의뢰","농장 요리책","몬스터 도감"};for(int i=0;i<3;i++)if(GUI.Button(new Rect(110+i*350,185,335,38),(bookTab==i?"• ":"")+labels[i],button)){bookTab=i;bookChoice=0;bookMessage="";}
 // Area buttons fill two columns by i%2 and five rows by i/2.
 if(bookTab==0){for(int i=0;i<10;i++)if(GUI.Button(new Rect(110+(i%2)*255,245+(i/2)*60,245,52),(bookChoice==i?"▶ ":"")+GroveDungeons.Names[i],new GUIStyle(button){fontSize=16}))bookChoice=i;
  // The detail pane shows the active contract if there is one, otherwise the highlighted area.
  int c=progress.contractArea>=0?progress.contractArea:bookChoice;Text(650,254,500,ContractStories[c],new GUIStyle(title){fontSize=24});Text(650,303,500,GroveDungeons.Names[c]+" · "+ContractTask(c),label);Text(650,350,500,"보상: 동전 "+ContractGold(c)+" · 경험치 "+ContractXp(c)+"\n지역 재료 3개 · 완료 횟수 "+progress.contractWins[c],small);
  Text(650,410,500,progress.contractArea>=0?"진행 "+progress.contractCount+" / "+ContractTarget(c):"수락 이후의 탐험부터 집계합니다.",label);
  if(GUI.Button(new Rect(650,465,500,44),progress.contractArea<0?"의뢰 수락":progress.contractCount>=ContractTarget(c)?"보상 받기":"진행 중",button))ContractAction(c);
  // Abandoning resets the area to -1 and the count to 0 with no reward.
  if(progress.contractArea>=0&&GUI.Button(new Rect(650,518,500,34),"의뢰 포기 · 진행 초기화",button)){progress.contractArea=-1;progress.contractCount=0;Save();bookMessage="의뢰를 포기했습니다. 다른 원정을 선택할 수 있습니다.";}
 }else if(bookTab==1){for(int i=0;i<6;i++)if(GUI.Button(new Rect(110+(i%2)*255,245+(i/2)*86,245,74),(bookChoice==i?"▶ ":"")+GroveCuisine.Names[i]+"\n보유 "+progress.specialMeals[i],new GUIStyle(button){fontSize=16}))bookChoice=i;
  // Lists each of the nine crops the recipe needs, as owned over required.
  int r=bookChoice;Text(650,250,500,GroveCuisine.Names[r],new GUIStyle(title){fontSize=24});string req="";for(int i=0;i<9;i++)if(GroveCuisine.Ingredients[r,i]>0)req+=CropNames[i]+" "+GroveCuisine.Count(progress,i)+" / "+GroveCuisine.Ingredients[r,i]+"   ";UnityEngine.GUI.Label(new Rect(650,304,500,72),req,new GUIStyle(label){fontSize=16,wordWrap=true});UnityEngine.GUI.Label(new Rect(650,384,500,65),GroveCuisine.Effects[r]+"\n능력 효과 3분 · 다른 요리와 중첩되지 않음",new GUIStyle(small){wordWrap=true});
  if(GUI.Button(new Rect(650,466,240,45),"요리 만들기",button))BookPrimary();if(GUI.Button(new Rect(910,466,240,45),"먹기 · J / X",button))EatRecipe();Text(110,525,1030,"마을 요리 식탁 또는 내 집에서 제작 · 요리는 보관 후 던전에서도 섭취 가능",small);
 }else{for(int i=0;i<13;i++){bool seen=(progress.monsterRecords&(1<<i))!=0;float x=120+(i%3)*340,y=245+(i/3)*50;Sprite s=i<4?art.Monsters[i]:art.DungeonMonsters[i-4];if(seen&&s!=null){Rect q=s.rect;GUI.DrawTextureWithTexCoords(new Rect(x,y,40,44),s.texture,new Rect(q.x/s.texture.width,q.y/s.texture.height,q.width/s.texture.width,q.height/s.texture.height));}Text(x+50,y+9,270,seen?"✓ "+BestiaryNames[i]:"? 미발견",label);}
  Text(120,515,1000,"발견 "+KnownMonsters()+" / 13 · 4 / 8 / 13종마다 능력치 포인트와 강화 주문서",small);
  if(GUI.Button(new Rect(120,551,1020,42),progress.bestiaryRewards>=3?"도감 보상 모두 수령":"도감 보상 받기",button))ClaimBestiary();
 }
 GUI.Label(new Rect(110,610,1010,45),bookMessage,new GUIStyle(small){wordWrap=true});Text(110,668,850,"R / LB 분류 변경 · 방향키 선택 · E / A 실행 · ESC / B 닫기",small);
 if(GUI.Button(new Rect(1020,659,130,33),"닫기",button))bookOpen=false;}
/// <summary>
/// Hidden while quick controls are not visible or while decorating.
/// </summary>
void DrawAdventureStatus(){if(!QuickVisible||decorating)return;if(GUI.Button(new Rect(470,83,126,28),"모험 수첩",button))OpenBook();
 // mealKind is one-based, hence the -1. The seconds shown are mealUntil minus GroveCuisine.Now.
 if(GroveCuisine.Active(progress))Text(610,85,570,GroveCuisine.Names[progress.mealKind-1]+" · "+(progress.mealUntil-GroveCuisine.Now)+"초",new GUIStyle(small){fontSize=13});
 if(progress.contractArea>=0&&dungeon){int a=progress.contractArea;Text(185,116,700,"원정: "+GroveDungeons.Names[a]+" · "+ContractTask(a)+"  "+progress.contractCount+" / "+ContractTarget(a),new GUIStyle(small){fontSize=13});}
}
/// <summary>
/// Uses the map house keyed "home", with (15,-8) passed as the second argument.
/// </summary>
Vector2 HomePoint=>MapHousePosition("home",new Vector2(15,-8));
/// <summary>
/// Opening the building menu ends decorating and clears its ghost first.
/// </summary>
void OpenBuilding(){if(decorating){decorating=false;ClearGhost();}buildingMenu=true;interior=false;buildSelection=0;menuAxisHeld=true;buildMessage="건물을 선택하면 재료를 사용해 건설·확장합니다.";}
void UpdateBuilding(){if(controls.Cancel||controls.Pause){buildingMenu=false;return;}
 float v=controls.Move.y;if(Mathf.Abs(v)<.3f)menuAxisHeld=false;
 // Up adds 5, which is -1 modulo 6, and down adds 1, so the six entries wrap: 0 moving up goes to
 // 5.
 if(Mathf.Abs(v)>.6f&&!menuAxisHeld){buildSelection=(buildSelection+(v>0?5:1))%6;menuAxisHeld=true;}
 if(controls.Confirm||controls.Interact)BuildingAction(buildSelection);}
}}
