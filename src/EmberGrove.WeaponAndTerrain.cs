/*
 * Animates the player's held weapon and its swing trail, draws the world-map GUI, and builds the
 * ground around the village: slow lake and mud zones, fence lines with gate gaps, and habitat
 * patches. BeginWeaponMotion sets the swing state (swingDuration, swingRemaining, attackSequence,
 * swingFacing), and UpdateWeaponMotion counts it down each frame to pose the sprite and trail.
 * TerrainKind is the one ground query behind both TerrainSpeed and TerrainFootsteps. FenceRun and
 * FencePost both build through FenceSection, which registers each post's objects as a map group.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace EmberGrove
{
public sealed partial class EmberGrove : MonoBehaviour
{
 /// <summary>
 /// Returns the sprite pivot in normalised texture coordinates for each weapon type. Type 2 and any
 /// unlisted type share the last value, (.34,.3).
 /// </summary>
 static Vector2 WeaponGrip(int type)
 {
  return type==3?new Vector2(.77f,.78f):type==0?new Vector2(.88f,.84f):type==1?new Vector2(.3f,.25f):new Vector2(.34f,.3f);
 }
 /// <summary>
 /// Gives the weapon's rotation offset in degrees at swing progress t from 0 to 1. Type 2 returns 0
 /// because it thrusts through strikeReach instead of rotating. Every other type except 1 sweeps
 /// with a smoothstep curve.
 /// </summary>
 public static float SwingAngle(int type,int sequence,float t)
 {
  if(type==2)return 0;
  if(type==1)
  {
   // Type 1 winds up from 45 to 110 over the first 35%, then eases down to -70, which it reaches
   // and holds from t=.8. For example, t=.575 gives p=.5, and 110-180*.25 gives 65 degrees.
   float p=t<.35f?t/.35f:Mathf.Clamp01((t-.35f)/.45f);
   return t<.35f?Mathf.Lerp(45,110,p):Mathf.Lerp(110,-70,p*p);
  }
  float s=t*t*(3-2*t);
  // Odd combo steps mirror the sweep. Type 3 covers -65 to 65 and the others -100 to 100, so t=.5
  // is always 0.
  int side=sequence%2==0?1:-1;
  return Mathf.Lerp(type==3?-65:-100,type==3?65:100,s)*side;
 }
 void BeginWeaponMotion()
 {
  // The swing lasts the shorter of the equipment cooldown and a per-type cap. The array is indexed
  // by weaponType, so the type must be 0 to 3.
  swingDuration=Mathf.Min(GroveEquipment.Cooldown(progress),new float[]{.36f,.56f,.42f,.21f}[progress.weaponType]);
  // A swing that starts within 1.1 s of the last one continues the combo, which flips the sweep
  // side in SwingAngle. Otherwise the combo resets to 0.
  attackSequence=Time.time-lastSwingAt<1.1f?attackSequence+1:0;
  lastSwingAt=Time.time;
  swingRemaining=swingDuration;
  // The aim is frozen for the whole swing, so turning mid-swing does not bend the arc.
  swingFacing=facing;
  GroveLimbRig rig=player.GetComponentInChildren<GroveLimbRig>();
  if(rig!=null){rig.AttackStyle=progress.weaponType==1?2:progress.weaponType==2?4:0;rig.Strike(swingDuration);}
 }
 void UpdateWeaponMotion(float dt)
 {
  // The slash object is hidden every frame, and only the held weapon and trail show the attack.
  slash.SetActive(false);
  if(heldWeapon==null)
  {
   // These are created once, on the first call. The trail's 14 points match the loop at the end of
   // this method.
   heldWeapon=new GameObject("Equipped weapon",typeof(SpriteRenderer));
   weaponTrail=new GameObject("Weapon swing trail",typeof(LineRenderer)).GetComponent<LineRenderer>();
   weaponTrail.material=new Material(Shader.Find("Sprites/Default"));
   weaponTrail.useWorldSpace=true;weaponTrail.positionCount=14;weaponTrail.sortingOrder=199;
   weaponTrail.startWidth=.24f;weaponTrail.endWidth=.015f;
  }
  heldWeapon.SetActive(true);
  // The sprite is rebuilt only when the type or tier changes. The previous Sprite is destroyed so
  // replaced ones do not pile up.
  if(visualWeapon!=progress.weaponType||visualTier!=progress.weaponTier)
  {
   visualWeapon=progress.weaponType;visualTier=progress.weaponTier;
   if(heldWeaponSprite!=null)Destroy(heldWeaponSprite);
   Texture2D icon=hudIcons.Equipment(visualWeapon,visualTier);
   heldWeaponSprite=Sprite.Create(icon,new Rect(0,0,icon.width,icon.height),WeaponGrip(visualWeapon),100);
   heldWeapon.GetComponent<SpriteRenderer>().sprite=heldWeaponSprite;
   // The scale makes the sprite's world height equal to a per-type blade length, the same lengths
   // used as the trail radius below. For example, a 64 px icon at 100 px per unit is .64 tall, so
   // type 0 gets scale 1.
   heldWeapon.transform.localScale=Vector3.one*(new float[]{.64f,.72f,.94f,.47f}[visualWeapon]/heldWeaponSprite.bounds.size.y);
  }
  swingRemaining=Mathf.Max(0,swingRemaining-dt);
  bool swinging=swingRemaining>0;
  // Progress runs from 0 to 1 over the swing. The .01 floor keeps a zero duration from dividing by
  // zero.
  float swingProgress=swinging?1-swingRemaining/Mathf.Max(.01f,swingDuration):0;
  Vector2 dir=swinging?swingFacing:facing;
  float baseAngle=Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
  // When idle, the weapon rests at a fixed 30 degrees off the facing direction.
  float swingAngle=swinging?SwingAngle(visualWeapon,attackSequence,swingProgress):30;
  // Only type 2 pushes the hand forward along the aim, up to .55 units scaled by the action curve.
  float strikeReach=swinging&&visualWeapon==2?GroveLimbRig.ActionCurve(swingProgress)*.55f:0;
  Vector2 actionToward=swinging?dir*GroveLimbRig.ActionCurve(swingProgress)*.18f:Vector2.zero;
  // This offset is a fallback hand position. When a limb rig exists, its grip point replaces it at
  // the next assignment.
  Vector2 hand=position+new Vector2(dir.x<0?-.15f:.15f,.22f)+actionToward+dir*strikeReach;
  Transform art=player.transform.Find("Artwork");
  if(art!=null)
  {
   // During a swing, the artwork leans up to 7 degrees against the horizontal aim and lunges up to
   // .18 units toward it.
   art.localRotation=Quaternion.Euler(0,0,swinging?-dir.x*GroveLimbRig.ActionCurve(swingProgress)*7f:0);
   art.localPosition=new Vector3(0,-.38f,0)+(Vector3)(swinging?dir*GroveLimbRig.ActionCurve(swingProgress)*.18f:Vector2.zero);
  }
  GroveLimbRig attackRig=player.GetComponentInChildren<GroveLimbRig>();
  if(attackRig!=null)hand=(Vector2)attackRig.GripWorld(dir.x<0)+dir*strikeReach;
  heldWeapon.transform.position=hand;
  // The sprite is drawn diagonally, so the offset lines its blade up with the aim: -135 for types
  // 0 and 3, 45 otherwise; e.g. facing right with swing angle 30 on type 0 gives 0+30+135=165 degrees.
  heldWeapon.transform.rotation=Quaternion.Euler(0,0,baseAngle+swingAngle-(visualWeapon==0||visualWeapon==3?-135:45));
  // Lower world y draws in front; for example, y=2 gives sorting order 110.
  heldWeapon.GetComponent<SpriteRenderer>().sortingOrder=130-Mathf.RoundToInt(position.y*10);
  // The trail shows only between 18% and 72% of the swing. It fades as progress rises, and its
  // tail end is fully transparent.
  weaponTrail.enabled=swinging&&swingProgress>.18f&&swingProgress<.72f;
  weaponTrail.startColor=new Color(1,.88f,.55f,.95f*(1-swingProgress*.65f));
  weaponTrail.endColor=new Color(1,.95f,.8f,0);
  // Behind the blade is toward lower angles while the swing angle rises, and higher while it falls.
  float behind=SwingAngle(visualWeapon,attackSequence,swingProgress+.01f)<swingAngle?-65f:65f;
  for(int i=0;i<14;i++)
  {
   float f=i/13f;
   Vector2 point;
   // A thrust draws a straight streak 0.2 to 1.6 units ahead of the hand.
   if(visualWeapon==2)point=hand+dir*Mathf.Lerp(.2f,1.6f,f);
   else
   {
    // The other types trace an arc at blade length, from the current blade angle back through 65
    // degrees on the side the blade came from.
    float ang=(baseAngle+swingAngle-f*behind)*Mathf.Deg2Rad;
    point=hand+new Vector2(Mathf.Cos(ang),Mathf.Sin(ang))*(new float[]{.64f,.72f,.94f,.47f}[visualWeapon]);
   }
   weaponTrail.SetPosition(i,new Vector3(point.x,point.y,-.1f));
  }
 }
 void DrawMapLandscape()
 {
  // The parchment texture is loaded once. If it is missing, a flat parchment-coloured panel is
  // drawn instead.
  if(landscapeMap==null)landscapeMap=Resources.Load<Texture2D>("Art/world-map-parchment");
  Rect map=new Rect(58,190,795,420);
  Panel(new Rect(map.x-3,map.y-3,map.width+6,map.height+6),fantasyGold);
  if(landscapeMap!=null)GUI.DrawTexture(map,landscapeMap,ScaleMode.StretchToFill);else Panel(map,new Color(.77f,.71f,.55f));
  GUIStyle mapLabel=new GUIStyle(small){fontSize=12,alignment=TextAnchor.MiddleCenter};mapLabel.normal.textColor=new Color(.3f,.25f,.17f);
  GUI.Label(new Rect(670,590,160,20),"유벨로니아 대륙",mapLabel);
  Vector2 compass=new Vector2(818,224);FantasyDiamond(compass,9);Panel(new Rect(817,202,2,45),new Color(.38f,.3f,.17f));Panel(new Rect(796,223,45,2),new Color(.38f,.3f,.17f));
  GUI.Label(new Rect(807,190,24,20),"N",mapLabel);
  // This button closes the dungeon menu before going to the village.
  if(GUI.Button(new Rect(385,470,142,34),"피난 마을로 귀환",button)){dungeonMenu=false;Village();}
 }
 void MapLine(Vector2 from,Vector2 to,Color color)
 {
  // Draws a dotted line of 4 px squares about 7 px apart; for example, 70 px gives 10 steps and 11
  // dots. The Max(1) guard keeps a zero-length line from dividing by zero.
  Color old=GUI.color;GUI.color=color;int steps=Mathf.CeilToInt((to-from).magnitude/7);
  for(int i=0;i<=steps;i++){Vector2 p=Vector2.Lerp(from,to,i/(float)Mathf.Max(1,steps));GUI.DrawTexture(new Rect(p.x-2,p.y-2,4,4),Texture2D.whiteTexture);}
  GUI.color=old;
 }
 void DrawWorldMap()
 {
  // The close button returns at once, so the rest of the map is not drawn in that frame.
  FantasyFrame(new Rect(35,110,1210,580));Text(62,125,1000,"유벨로니아 · 탐험 지도",title);if(GUI.Button(new Rect(1130,125,90,40),"닫기",button)){dungeonMenu=false;return;}
  DrawMapLandscape();
  Vector2 origin=new Vector2(58,190);
  // Points 1 to 3 link to the point before them, and later ones link to the point from
  // GroveDungeons.Family. The selected point's line is darker and more opaque.
  for(int index=1;index<MapPoints.Length;index++){int parent=index<=3?index-1:GroveDungeons.Family(index);MapLine(origin+MapPoints[parent],origin+MapPoints[index],index==dungeonChoice?new Color(.48f,.27f,.1f,.85f):new Color(.38f,.3f,.19f,.22f));}
  for(int displayIndex=0;displayIndex<MapPoints.Length;displayIndex++){Vector2 spot=origin+MapPoints[displayIndex];bool unlocked=GroveJourney.Unlocked(progress,displayIndex);bool chosen=dungeonChoice==displayIndex;
   if(chosen){FantasyDiamond(spot,26);FantasyDiamond(new Vector2(spot.x,spot.y-26),5);}
   FantasyDiamond(spot,chosen?19:15);
   // Each marker is labelled with its index plus one, shown as two digits.
   GUIStyle number=new GUIStyle(small){fontSize=12,alignment=TextAnchor.MiddleCenter};number.normal.textColor=unlocked?new Color(.15f,.22f,.17f):new Color(.44f,.4f,.33f);GUI.Label(new Rect(spot.x-20,spot.y-12,40,24),(displayIndex+1).ToString("00"),number);
   GUIStyle spotButton=new GUIStyle(button){fontSize=14};
   if(chosen){spotButton.normal.background=fantasyHoverTexture;spotButton.normal.textColor=new Color(1,.88f,.57f);}else if(!unlocked)spotButton.normal.textColor=new Color(.58f,.6f,.52f);
   if(GUI.Button(new Rect(spot.x-72,spot.y+16,144,32),GroveDungeons.Names[displayIndex],spotButton)){dungeonChoice=displayIndex;dungeonMessage="";}
   if(!unlocked){GUIStyle seal=new GUIStyle(small){fontSize=11,alignment=TextAnchor.MiddleCenter};seal.normal.textColor=new Color(.35f,.25f,.18f);GUI.Label(new Rect(spot.x-45,spot.y-39,90,20),"봉인된 지역",seal);}
   // Clicking the diamond itself also selects it. Using the event stops other controls from
   // reacting to the same click.
   if(Event.current.type==EventType.MouseDown&&new Rect(spot.x-23,spot.y-22,46,38).Contains(Event.current.mousePosition)){dungeonChoice=displayIndex;dungeonMessage="";Event.current.Use();}
  }
  FantasyFrame(new Rect(870,190,350,423));int choice=dungeonChoice;Text(892,208,300,"탐험 목적지 · "+(choice+1).ToString("00"),small);Text(890,246,310,GroveDungeons.Names[choice],new GUIStyle(title){fontSize=27});
  GUI.Label(new Rect(890,300,300,60),GroveDungeons.Themes[choice],new GUIStyle(label){wordWrap=true});Text(890,370,310,choice==0?"숲 의뢰 · 목수 · 기록":"재료 · "+GroveDungeons.MaterialFor(choice),label);
  Text(890,410,310,choice==0?"총 3구역":"3층 · 완주 재료 9개",small);GUI.Label(new Rect(890,450,310,65),choice==0?"마을의 첫 의뢰가 이어지는 숲":"던전마스터\n"+GroveDungeons.Lords[choice],new GUIStyle(small){wordWrap=true});
  // GUI.enabled blocks the move button for a locked destination. It is set back to true so the
  // controls after it stay usable.
  bool available=GroveJourney.Unlocked(progress,choice);GUI.enabled=available;if(GUI.Button(new Rect(890,525,310,54),"이곳으로 이동",button))DungeonAction(choice);GUI.enabled=true;
  if(!available)Text(890,584,310,"이전 재료 지역의 보스 처치 필요",small);
  Text(65,622,780,dungeonMessage.Length>0?dungeonMessage:"목적지를 선택하고 이동 · 숲 1곳 + 재료 던전 9곳",small);Text(65,653,1120,controls.MenuHelp,small);
 }
 int TerrainKind(Vector2 point)
 {
  // Inside a dungeon, every point counts as plain ground.
  if(dungeon)return 0;
  for(int site=0;site<8;site++)
  {
   // Sites 0 to 7 use entrances 1 to 8, each shifted by (-5,-4). Role 0 (sites 0 and 4) has a
   // lake, and role 1 (sites 1 and 5) has mud. Roles 2 and 3 add nothing, and the first match
   // wins.
   Vector2 camp=DungeonEntrances[site+1]+new Vector2(-5,-4);int role=site%4;
   if(role==0)
   {
    // This is an ellipse test around a point 4 units above the camp, with radii 2.7 by 1.3. A
    // point 2.7 units to the side gives q=1, which counts as outside.
    Vector2 lake=point-camp-new Vector2(0,4);float q=Mathf.Pow(lake.x/2.7f,2)+Mathf.Pow(lake.y/1.3f,2);if(q<1)return 1;
   }
   if(role==1&&Vector2.Distance(point,camp)<3.3f)return 2;
  }
  return 0;
 }
 float TerrainSpeed(Vector2 point)
 {
  // Water cuts speed to 65% and mud to 82%.
  int kind=TerrainKind(point);return kind==1?.65f:kind==2?.82f:1;
 }
 void TerrainFootsteps(float dt,Vector2 move)
 {
  footstepTime-=dt;
  // The timer keeps falling while the player stands still. Prints appear only while moving, and at
  // most every .22 s.
  if(move.sqrMagnitude<.01f||footstepTime>0||dt<=0)return;
  footstepTime=.22f;
  int kind=TerrainKind(position);
  Color color=kind==2?new Color(.18f,.12f,.07f,.8f):kind==1?new Color(.6f,.9f,.95f,.7f):new Color(.66f,.55f,.36f,.45f);
  // Water leaves three prints spread .09 apart sideways; other ground leaves one.
  for(int side=0;side<(kind==1?3:1);side++)
  {
   Vector2 p=position+new Vector2((side-1)*.09f,-.15f);
   GameObject print=Shape("Terrain footstep",disc,p,kind==2?new Vector2(.09f,.18f):new Vector2(.12f,.07f),color,95-Mathf.RoundToInt(position.y*10));
   print.AddComponent<GroveSpark>().Initialize(kind==2?Vector2.zero:new Vector2((side-1)*.15f,.15f),kind==2?2:.45f);
  }
 }
 void FenceRun(Vector2 from,Vector2 to,bool gate=false)
 {
  // Posts sit at most 1.4 units apart; for example, a run of 46 units gives 33 steps and 34 posts.
  float distance=Vector2.Distance(from,to);int steps=Mathf.CeilToInt(distance/1.4f);
  for(int i=0;i<=steps;i++)
  {
   Vector2 at=Vector2.Lerp(from,to,i/(float)steps);
   bool horizontal=Mathf.Abs(to.x-from.x)>Mathf.Abs(to.y-from.y);
   float lane=horizontal?at.x:at.y;
   // For a gated run, posts whose coordinate along the run lies within 3 of zero are skipped. A
   // post gets a rail only if it is not the last one and its neighbour is outside the gap.
   if(gate&&Mathf.Abs(lane)<3)continue;
   Vector2 next=Vector2.Lerp(from,to,Mathf.Min(i+1,steps)/(float)steps);
   float nextLane=horizontal?next.x:next.y;
   FenceSection(at,next,i<steps&&(!gate||Mathf.Abs(nextLane)>=3));
  }
 }
 void BuildVillageBoundary()
 {
  // The top, left, right and lower-left runs have centred gates. The notch at x=9.4 that drops to
  // y=-21 is solid.
  FenceRun(new Vector2(-23f,15),new Vector2(23,15),true);
  FenceRun(new Vector2(-23f,-15),new Vector2(9.4f,-15),true);
  FenceRun(new Vector2(9.4f,-15),new Vector2(9.4f,-21),false);
  FenceRun(new Vector2(9.4f,-21),new Vector2(23,-21),false);
  FenceRun(new Vector2(-23f,-15),new Vector2(-23,15),true);
  FenceRun(new Vector2(23,-21),new Vector2(23,15),true);
 }
 /// <summary>
 /// A lone post with one 1.4-unit rail, running right or up.
 /// </summary>
 void FencePost(Vector2 at,bool horizontal){FenceSection(at,at+(horizontal?Vector2.right:Vector2.up)*1.4f,true);}
 void FenceSection(Vector2 at,Vector2 next,bool rail)
 {
   // The counts are taken before anything is added, so the map group covers exactly the objects
   // this section adds.
   int startScenery=scenery.Count,startObstacle=obstacles.Count;
   int order=100-Mathf.RoundToInt(at.y*10);
   Color dark=new Color(.32f,.22f,.13f),light=new Color(.56f,.41f,.24f),black=new Color(.19f,.14f,.1f);
   Decor(disc,at+new Vector2(.1f,-.04f),new Vector2(.45f,.17f),new Color(0,0,0,.2f),order-2);
   if(rail)
   {
    Vector2 center=(at+next)*.5f,delta=next-at;float angle=Mathf.Atan2(delta.y,delta.x)*Mathf.Rad2Deg;
    for(int level=0;level<2;level++)
    {
     // Two rails sit at heights .24 and .51. Each is stretched .08 past the gap so neighbouring
     // sections overlap, and each has a thin highlight just above it.
     GameObject beam=Shape("Timber fence rail",square,center+Vector2.up*(.24f+level*.27f),new Vector2(delta.magnitude+.08f,.105f),dark,order-1);
     beam.transform.rotation=Quaternion.Euler(0,0,angle);scenery.Add(beam);
     GameObject highlight=Shape("Timber rail highlight",square,center+Vector2.up*(.275f+level*.27f),new Vector2(delta.magnitude,.025f),light,order);
     highlight.transform.rotation=Quaternion.Euler(0,0,angle);scenery.Add(highlight);
    }
   }
   Decor(square,at+Vector2.up*.32f,new Vector2(.2f,.68f),black,order+1);
   Decor(square,at+new Vector2(-.025f,.34f),new Vector2(.13f,.65f),dark,order+2);
   Decor(square,at+new Vector2(-.06f,.34f),new Vector2(.025f,.62f),light,order+3);
   Decor(disc,at+Vector2.up*.68f,new Vector2(.24f,.09f),light,order+4);
   for(int level=0;level<2;level++)Decor(disc,at+Vector2.up*(.24f+level*.27f),Vector2.one*.045f,new Color(.65f,.61f,.48f),order+4);
   Decor(disc,at+Vector2.up*.02f,new Vector2(.28f,.12f),new Color(.29f,.32f,.18f),order+3);
   // The post itself is the obstacle. Its group kind is 2 for a mostly horizontal section and 3
   // otherwise.
   obstacles.Add(at);RegisterMapGroup(MapKey("fence",at),Mathf.Abs(next.x-at.x)>Mathf.Abs(next.y-at.y)?2:3,at,startScenery,startObstacle);
  }

 void HabitatPatch(Vector2 at,Vector2 size,Color color,int seed,int order)
 {
  // The patch is a triangle fan of one centre vertex and 36 rim vertices. The last triangle wraps
  // to vertex 1 through (i+1)%36+1.
  Vector3[] vertices=new Vector3[37];Vector2[] uvs=new Vector2[vertices.Length];Color[] colors=new Color[vertices.Length];
  int[] triangles=new int[36*3];vertices[0]=at;colors[0]=color;
  for(int i=0;i<36;i++)
  {
   // Perlin noise keyed by the seed scales each rim point by .88 to 1.12. The same seed therefore
   // gives the same outline.
   float angle=i*Mathf.PI*2/36,wobble=.88f+Mathf.PerlinNoise(seed,i*.32f)*.24f;
   vertices[i+1]=at+new Vector2(Mathf.Cos(angle)*size.x,Mathf.Sin(angle)*size.y)*wobble;colors[i+1]=color;
   triangles[i*3]=0;triangles[i*3+1]=i+1;triangles[i*3+2]=(i+1)%36+1;
  }
  TerrainMesh("Habitat ground",vertices,uvs,colors,triangles,Texture2D.whiteTexture,order);
 }
 void DressHabitat(Vector2 at,int species,int seed)
 {
  if(species==0)
  {
   // Three layered patches are sorted -1985 to -1983, ringed by 8 trees at angles of i radians,
   // which are not evenly spaced.
   Vector2 lake=at+new Vector2(0,4);HabitatPatch(lake,new Vector2(3.2f,1.7f),new Color(.23f,.29f,.2f),seed,-1985);
   HabitatPatch(lake,new Vector2(2.7f,1.3f),new Color(.1f,.31f,.32f),seed,-1984);
   HabitatPatch(lake+new Vector2(-.3f,.2f),new Vector2(1.8f,.65f),new Color(.26f,.5f,.46f,.5f),seed,-1983);
   for(int i=0;i<8;i++)Tree(at+new Vector2(Mathf.Cos(i)*6,Mathf.Sin(i)*5));
  }
  else if(species==1)
  {
   HabitatPatch(at,new Vector2(4.2f,3),new Color(.31f,.23f,.13f,.62f),seed,-1985);
   // Five posts with rails run along the top edge of the mud patch.
   for(int rail=0;rail<5;rail++)FencePost(at+new Vector2(-3+rail*1.4f,3),true);
  }
  else if(species==2)for(int i=0;i<16;i++){float a=i*Mathf.PI*2/16;Tree(at+new Vector2(Mathf.Cos(a)*(4+i%3),Mathf.Sin(a)*(4+i%2)));}
  else
  {
   // Any species above 2 gets a stone patch ringed by 9 rocks, with sizes cycling through 1.2,
   // 1.65 and 2.1.
   HabitatPatch(at,new Vector2(5,3.8f),new Color(.33f,.35f,.32f,.65f),seed,-1985);
   for(int i=0;i<9;i++){float a=i*Mathf.PI*2/9;Vector2 rockAt=at+new Vector2(Mathf.Cos(a)*4.5f,Mathf.Sin(a)*3.5f);GameObject rock=ItemDrop(19,rockAt,new Color(.65f,.76f,.8f));rock.transform.localScale=Vector3.one*(1.2f+i%3*.45f);rock.GetComponent<SpriteRenderer>().sortingOrder=100-Mathf.RoundToInt(rockAt.y*10);scenery.Add(rock);}
  }
 }
}
}
