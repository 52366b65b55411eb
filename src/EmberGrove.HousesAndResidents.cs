/*
 * Runs several per-frame and build-time jobs on the game's shared state: the shield guard, block
 * checks and held-shield sprite, the start-screen menu, generated terrain meshes with trails and
 * trees, village cottages and their doors, visits inside residents' houses, and residents who
 * wander and can be talked to. Most methods read or change shared fields such as progress,
 * position, facing, dungeon and insideHome. Generated objects go into the scenery and obstacles
 * lists, and RegisterMapGroup is handed the list counts taken before each build. Door entry runs
 * as a coroutine guarded by doorTransition, and EnterResidentHouse then clears the world before it
 * builds the room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Runs every frame. Both timers count down toward 0. Guard energy drains at 6 per second
        /// while guarding and refills at 22 per second otherwise, clamped to 0–100, so a full bar
        /// lasts about 16.7 seconds of continuous guarding.
        /// </summary>
        void UpdateShield(float dt)
        {
            guardBroken = Mathf.Max(0, guardBroken - dt);
            guardFlash = Mathf.Max(0, guardFlash - dt);
            // Guarding needs all of these: the shield owned and equipped, the guard input held, no
            // guard break, no dash, no swing in progress, and some energy left.
            guarding = progress.shieldOwned && progress.shieldEquipped && controls.Guard && guardBroken <= 0 && dash <= 0 && swingRemaining <= 0 && guardEnergy > 0;
            GroveLimbRig rig = player.GetComponentInChildren<GroveLimbRig>();
            if (rig != null) rig.Guarding = guarding;
            guardEnergy = Mathf.Clamp(guardEnergy + dt * (guarding ? -6 : 22), 0, 100);
            // Running out of energy breaks the guard for 1.5 seconds. The guarding test above blocks
            // again until guardBroken has counted back down to 0.
            if (guardEnergy <= 0 && guarding) { guarding = false; guardBroken = 1.5f; }
            // The held shield object is created once on first use and then reused every frame.
            if (heldShield == null) { heldShield = new GameObject("Equipped shield", typeof(SpriteRenderer)); heldShield.GetComponent<SpriteRenderer>().sprite = ShieldSprite; }
            heldShield.SetActive(progress.shieldOwned && progress.shieldEquipped);
            heldShield.GetComponent<SpriteRenderer>().color = ShieldTint(progress.shieldTier);
            // While guarding, the shield sits 0.4 units out along the facing direction. Otherwise
            // it hangs at a fixed offset behind and below the player.
            heldShield.transform.position = position + new Vector2(0, .26f) + (guarding ? facing * .4f : new Vector2(-.22f, -.03f));
            // Dividing by the sprite's height makes the shield 0.65 world units tall when guarding
            // and 0.5 when not, whatever the texture size. The Max keeps the divisor from reaching
            // zero.
            heldShield.transform.localScale = Vector3.one * (guarding ? .65f : .5f) / Mathf.Max(.01f, ShieldSprite.bounds.size.y);
            heldShield.transform.rotation = Quaternion.Euler(0, 0, guarding ? -facing.x * 12 : 12);
            // The base order of 145 while guarding and 128 otherwise, minus y×10, draws lower
            // objects in front. For example, guarding at y = 2.3 gives 145 − 23 = 122 for the
            // first renderer, and each child renderer gets one more.
            int order = guarding ? 145 : 128; int childIndex = 0; foreach (SpriteRenderer shieldImage in heldShield.GetComponentsInChildren<SpriteRenderer>()) shieldImage.sortingOrder = order + childIndex++ - Mathf.RoundToInt(position.y * 10);
        }
        /// <summary>
        /// A block succeeds only with the shield owned, equipped and raised, QuickVisible true, no
        /// guard break, and ShieldFaces accepting the attacker's direction relative to facing.
        /// Energy drops by the tier's BlockCost, and the player gets 0.12 seconds of invincibility
        /// and a 0.18-second flash.
        /// </summary>
        bool TryShieldBlock(Vector2 attacker)
        {
            if (!progress.shieldOwned || !progress.shieldEquipped || !guarding || !QuickVisible || guardBroken > 0 || !ShieldFaces(facing, attacker - position)) return false;
            guardEnergy = Mathf.Max(0, guardEnergy - GroveShieldItems.BlockCost(progress.shieldTier)); guardFlash = .18f; invincible = .12f; SpawnImpact(position + facing * .45f, new Color(.65f,.88f,1), .4f, 9); sound.Play("shield"); PickupMessage("방패로 막았습니다");
            // When this block empties the bar, it triggers the same 1.5-second break as
            // UpdateShield, but it still returns true, so the hit that caused it is blocked.
            if (guardEnergy <= 0) { guardBroken = 1.5f; guarding = false; PickupMessage("방패가 밀렸습니다 · 잠시 회복하세요"); }
            return true;
        }
        /// <summary>
        /// Falls back to HUD icon texture 13 when the equipment art isn't found.
        /// </summary>
        Texture2D ShieldTexture { get { return Resources.Load<Texture2D>("Art/equipment-shield") ?? hudIcons.Textures[13]; } }
        /// <summary>
        /// The sprite is built once and cached in shieldSprite, with a centred pivot and 100 pixels
        /// per unit.
        /// </summary>
        Sprite ShieldSprite { get { if (shieldSprite == null) { Texture2D texture = ShieldTexture; shieldSprite = Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),Vector2.one*.5f,100); } return shieldSprite; } }
        /// <summary>
        /// Tiers below 2 are white, tier 2 is light blue, tier 3 is gold, and any higher tier is
        /// violet.
        /// </summary>
        Color ShieldTint(int tier) { return tier < 2 ? Color.white : tier == 3 ? new Color(1,.83f,.47f) : tier == 2 ? new Color(.68f,.9f,1) : new Color(.8f,.66f,1); }
        /// <summary>
        /// The dropped shield is scaled to 0.65 units tall and depth-sorted by y like the other
        /// world sprites.
        /// </summary>
        GameObject ShieldDrop(Vector2 at,int tier) { return Shape("Shield loot",ShieldSprite,at,Vector2.one*.65f/ShieldSprite.bounds.size.y,ShieldTint(tier),130-Mathf.RoundToInt(at.y*10)); }
        void DrawShieldSlot()
        {
            // Selection index 22 stands for the shield slot. An unequipped shield is drawn white
            // at 20% alpha.
            Rect r=new Rect(263,438,55,65); GradeFrame(r,progress.shieldTier,foodSelection==22,progress.shieldEquipped); GUI.color=progress.shieldEquipped?ShieldTint(progress.shieldTier):new Color(1,1,1,.2f); GUI.DrawTexture(new Rect(r.x+4,r.y+4,r.width-8,r.height-8),ShieldTexture,ScaleMode.ScaleToFit); GUI.color=Color.white; GUI.Label(new Rect(r.x,r.y-20,60,20),"방패",small);
            if(GUI.Button(r,GUIContent.none,GUIStyle.none)){foodSelection=22;foodMessage="";}
        }
        /// <summary>
        /// Menu steps are edge-triggered with hysteresis: the stick must fall below 0.3 before a
        /// push past 0.6 can step again. Up adds 3 mod 4, which moves back one place, and down adds
        /// 1, so from 0 pushing up gives 3.
        /// </summary>
        void UpdateStartScreen()
        {
            // While help is open, any of confirm, cancel, pause or interact closes it, and the
            // frame's other input is ignored.
            if (showHelp){ if (controls.Confirm || controls.Cancel || controls.Pause || controls.Interact) showHelp = false; return; }
            float v = controls.Move.y;
            if (Mathf.Abs(v) < .3f) menuAxisHeld = false;
            if (Mathf.Abs(v) > .6f && !menuAxisHeld) { startSelection = (startSelection + (v > 0 ? 3 : 1)) % 4; menuAxisHeld = true; }
            if (controls.Confirm || controls.Interact) StartAction(startSelection);
        }
        void StartAction(int choice)
        {
            // Choice numbers match the items array in DrawStartScreen: 0 starts or continues, 1
            // opens help, 2 quits and 3 cycles difficulty.
            if (choice == 3) { CycleDifficulty(); return; }
            if (choice == 2) { QuitGame(); return; }
            if (choice == 1) { showHelp = true; return; }
            // The story panel opens only when the story hasn't been seen yet.
            startScreen = false; storyOpen = !progress.storySeen;
            Tell(existingJourney ? "마을로 돌아왔어. 아래쪽 목표를 확인해 봐." : "위쪽 주민에게 말을 걸어 첫 의뢰를 받아봐.");
        }
        /// <summary>
        /// Saves before quitting so progress isn't lost.
        /// </summary>
        void QuitGame() { Save(); Application.Quit(); }
        void DrawStartScreen()
        {
            Panel(new Rect(0,0,1280,800),new Color(.02f,.035f,.05f,.93f));
            GUIStyle t=new GUIStyle(title){fontSize=52,alignment=TextAnchor.MiddleCenter}; GUI.Label(new Rect(200,132,880,80),"유벨로니아",t);
            GUIStyle center=new GUIStyle(label){alignment=TextAnchor.MiddleCenter,wordWrap=true};
            GUI.Label(new Rect(220,222,840,70),"담 밖으로 나아가 재료를 모으고,\n돌아와 마을의 내일을 만들어 주세요.",center);
            if(showHelp){GUI.Label(new Rect(240,320,800,190),"주민 의뢰 → 숲의 목수 구출 → 대장간 복구\n숲의 기록 수집 → 은빛 광산 → 황금 유적 → 심층 던전\n재료로 장비 승급 · 요리로 회복 · 오두막 3채 건설\n\n진행은 자동 저장되며, 다시 시작하면 마을에서 이어집니다.",center);
                if(GUI.Button(new Rect(490,560,300,48),"돌아가기",button))showHelp=false;}
            else{string[] items={existingJourney?"이어서 모험하기":"모험 시작","플레이 안내","종료","난이도: "+DifficultyName};for(int i=0;i<4;i++)if(GUI.Button(new Rect(440,320+i*60,400,54),(startSelection==i?"▶ ":"")+items[i],button))StartAction(i);}
            // Difficulty 0 and 2 have their own descriptions, and any other value shows the normal
            // one.
            GUI.Label(new Rect(220,575,840,60),Difficulty==0?"공격 간격 여유 · 피격 후 보호 증가 · 사망 손실 없음":Difficulty==2?"몬스터 공격 빠름 · 받는 피해 2배 · 식량과 나무 75% 손실":"기본 전투 속도 · 사망 시 식량과 나무 절반 손실",center);
            GUI.Label(new Rect(120,655,1040,45),controls.Help,new GUIStyle(small){alignment=TextAnchor.MiddleCenter});
            GUI.Label(new Rect(120,710,1040,40),"플레이 버전 · v"+Application.version,new GUIStyle(small){alignment=TextAnchor.MiddleCenter});
        }
        /// <summary>
        /// Each call makes a new Mesh and a Sprites/Default material, so the vertex colours tint
        /// the texture. The object is added to scenery along with other generated objects.
        /// </summary>
        void TerrainMesh(string name, Vector3[] vertices, Vector2[] uv, Color[] colors, int[] triangles, Texture texture, int order)
        {
            GameObject made=new GameObject(name,typeof(MeshFilter),typeof(MeshRenderer),typeof(GroveTerrainResource)); Mesh mesh=new Mesh{name=name,vertices=vertices,uv=uv,colors=colors,triangles=triangles}; mesh.RecalculateBounds(); made.GetComponent<MeshFilter>().sharedMesh=mesh;
            Material material=new Material(Shader.Find("Sprites/Default")); material.mainTexture=texture; MeshRenderer renderer=made.GetComponent<MeshRenderer>(); renderer.sharedMaterial=material; renderer.sortingOrder=order; scenery.Add(made);
        }
        /// <summary>
        /// Returns false only when even the ground-moss texture is missing. The dungeon floor is
        /// used only when dark and dungeonArea &gt; 0, with a fallback to moss.
        /// </summary>
        bool BuildContinuousTerrain(bool dark)
        {
            // Mirror wrapping is needed because the UVs (world/8) run far past 0–1.
            Texture2D ground=Resources.Load<Texture2D>(dark&&dungeonArea>0?"Art/dungeon-floor":"Art/ground-moss"); if(ground==null)ground=Resources.Load<Texture2D>("Art/ground-moss"); if(ground==null)return false; ground.wrapMode=TextureWrapMode.Mirror;ground.filterMode=FilterMode.Bilinear;
            // The grid uses 1-unit cells centred on the origin, padded 12 columns and 10 rows
            // beyond the map. For a half width of 55 that gives 122 columns, 123 vertices per row
            // and 6 indices per cell.
            int cols=Mathf.CeilToInt(MapHalfWidth*2)+12, rows=Mathf.CeilToInt(MapHalfHeight*2)+10; Vector3[] vertices=new Vector3[(cols+1)*(rows+1)]; Vector2[] uv=new Vector2[vertices.Length]; Color[] colors=new Color[vertices.Length]; int[] triangles=new int[cols*rows*6]; int idx=0;
            for(int z=0;z<=rows;z++)for(int x=0;x<=cols;x++){int i=z*(cols+1)+x; float wx=x-cols*.5f,wy=z-rows*.5f; vertices[i]=new Vector3(wx,wy,0); uv[i]=new Vector2(wx/8,wy/8); float wave=Mathf.PerlinNoise(wx*.07f+10,wy*.07f+10);
                // Dark maps blend 15% toward the dungeon's tint. Outdoors, the colour runs from
                // green in the west to warm sand in the east as x goes from −15 to 25.
                Color zone=dark?Color.Lerp(new Color(.83f,.89f,.96f),GroveDungeons.Tint(dungeonArea),.15f):Color.Lerp(new Color(.78f,1,.78f),new Color(1.1f,.92f,.65f),Mathf.SmoothStep(0,1,Mathf.InverseLerp(-15,25,wx)));
                // Perlin noise scales brightness between 0.82 and 1.1. Alpha is reset to 1 because
                // the multiply also scales it.
                colors[i]=zone*Mathf.Lerp(.82f,1.1f,wave); colors[i].a=1;
            }
            // Each cell becomes two triangles from vertex i, the one above it (i+cols+1), the next
            // one (i+1), and the diagonal (i+cols+2).
            for(int z=0;z<rows;z++)for(int x=0;x<cols;x++){int i=z*(cols+1)+x;triangles[idx++]=i;triangles[idx++]=i+cols+1;triangles[idx++]=i+1;triangles[idx++]=i+1;triangles[idx++]=i+cols+1;triangles[idx++]=i+cols+2;}
            TerrainMesh("Continuous terrain",vertices,uv,colors,triangles,ground,-2000);
            // Dark maps get one east–west corridor and three north–south trails at x = −24, 0 and
            // 24.
            if(dark){MakeTrail(new Vector2(-39,0),new Vector2(39,0));for(int i=0;i<3;i++)MakeTrail(new Vector2(-24+i*24,-18),new Vector2(-24+i*24,18),1.1f);}
            else{MakeTrail(new Vector2(-55,0),new Vector2(55,0));MakeTrail(new Vector2(0,-32),new Vector2(0,32),1.3f);
                // Entrance 0 is skipped. Every other entrance gets a trail from halfway along the
                // x axis to the entrance.
                for(int i=1;i<DungeonEntrances.Length;i++)MakeTrail(new Vector2(DungeonEntrances[i].x*.5f,0),DungeonEntrances[i],.8f);
                // i*17 % 104 and i*13 % 56 give a fixed scatter, so the trees are the same every
                // build. Trees are kept out of the 40×30 centre, out of 4 units around any
                // entrance, and out of 3 units around the main axes where the trails run.
                for(int i=0;i<55;i++)
                {Vector2 treePoint=new Vector2(-51+(i*17%104),-28+(i*13%56));if(Mathf.Abs(treePoint.x)<20&&Mathf.Abs(treePoint.y)<15)continue;bool clear=true;foreach(Vector2 entrance in DungeonEntrances)if(Vector2.Distance(entrance,treePoint)<4)clear=false;if(clear&&Mathf.Abs(treePoint.y)>3&&Mathf.Abs(treePoint.x)>3)Tree(treePoint);}}
            return true;
        }
        /// <summary>
        /// Builds a strip of quads along the line, with a sideways sine wiggle of 1.5 periods and
        /// 0.45 amplitude, using two segments per unit of length. Each cross-section has four
        /// vertices, at ±1.3·width with alpha 0 and at ±0.7·width partly opaque, so the edges fade
        /// out.
        /// </summary>
        void MakeTrail(Vector2 from,Vector2 to,float width=1.5f)
        {
            int parts=Mathf.CeilToInt(Vector2.Distance(from,to)*2); Vector3[] vertices=new Vector3[(parts+1)*4]; Vector2[] uv=new Vector2[vertices.Length]; Color[] colors=new Color[vertices.Length]; int[] triangles=new int[parts*18];
            Vector2 normal=Vector2.Perpendicular((to-from).normalized); int t=0;
            for(int i=0;i<=parts;i++){float phase=(float)i/parts;Vector2 center=Vector2.Lerp(from,to,phase)+normal*Mathf.Sin(phase*Mathf.PI*3)*.45f;for(int j=0;j<4;j++){int v=i*4+j;float across=j switch{0=>-width*1.3f,1=>-width*.7f,2=>width*.7f,_=>width*1.3f};vertices[v]=center+normal*across;uv[v]=Vector2.zero;
                // Trails are grey at 0.24 alpha in dungeon areas and brown at 0.63 alpha
                // elsewhere. Three quads per segment give the 18 indices. The white texture leaves
                // only the vertex colour, and order −1990 draws trails above the ground at −2000.
                colors[v]=dungeon&&dungeonArea>0?new Color(.4f,.43f,.45f,j is 0 or 3?0:.24f):new Color(.43f,.32f,.17f,j is 0 or 3?0:.63f);}if(i<parts)for(int j=0;j<3;j++){int v=i*4+j;triangles[t++]=v;triangles[t++]=v+4;triangles[t++]=v+1;triangles[t++]=v+1;triangles[t++]=v+4;triangles[t++]=v+5;}}
            TerrainMesh("Winding footpath",vertices,uv,colors,triangles,Texture2D.whiteTexture,-1990);
        }
        /// <summary>
        /// The player's own home uses the saved furniture, and a visit to a resident uses the
        /// temporary list rebuilt on entry.
        /// </summary>
        List<HomeFurniture> CurrentHomeFurniture { get { return visitingHouse < 0 ? progress.homeFurniture : residentFurnishings; } }
        /// <summary>
        /// Houses 0–2 have fixed spots. From index 3 on they form a row at village y −3, 2.8 apart
        /// and shifted down 0.5, so index 4 sits at VillagePoint(−2.2, −3) minus (0, 0.5).
        /// </summary>
        static Vector2 DefaultHousePoint(int i)
        {
            switch (i)
            {
                case 0: return VillagePoint(4, 2);
                case 1: return new Vector2(-8, 10);
                case 2: return new Vector2(10, 10);
                default: return VillagePoint(-5 + (i - 3) * 2.8f, -3) - Vector2.up * .5f;
            }
        }
        Vector2 HousePoint(int i)
        {
            // The map layout can override a default through the key "house:i".
            return MapHousePosition("house:" + i, DefaultHousePoint(i));
        }
        /// <summary>
        /// Caches by name and crops the texture to the box of pixels with alpha &gt; 32, with a
        /// bottom-centre pivot. With frameBase, the box is measured on that texture and scaled to
        /// the source, so an "-open" variant crops the same area as the closed art. Returns null,
        /// uncached, when the art is missing or fully transparent.
        /// </summary>
        Sprite VillageSprite(string name, string frameBase = null)
        {
            Sprite made; if (villageArt.TryGetValue(name, out made)) return made;
            Texture2D source = Resources.Load<Texture2D>("Art/" + name); if (source == null) return null;
            Texture2D sizing = frameBase == null ? source : Resources.Load<Texture2D>("Art/" + frameBase);
            int minX = sizing.width, maxX = 0, minY = sizing.height, maxY = 0;
            Color32[] pixels = sizing.GetPixels32();
            for (int y = 0; y < sizing.height; y++) for (int x = 0; x < sizing.width; x++)
                if (pixels[y * sizing.width + x].a > 32) { minX = Mathf.Min(minX, x); maxX = Mathf.Max(maxX, x); minY = Mathf.Min(minY, y); maxY = Mathf.Max(maxY, y); }
            if (maxX < minX) return null;
            float scaleX = (float)source.width / sizing.width, scaleY = (float)source.height / sizing.height;
            Sprite result = Sprite.Create(source, new Rect(minX * scaleX, minY * scaleY, (maxX - minX + 1) * scaleX, (maxY - minY + 1) * scaleY), new Vector2(.5f, 0), 100, 0, SpriteMeshType.FullRect);
            villageArt[name] = result; return result;
        }
        bool Cottage(Vector2 at,float height,bool own,int id)
        {
            // The at argument is replaced: the position always comes from HomePoint or HousePoint.
            at = own ? HomePoint : HousePoint(id);
            // These counts let RegisterMapGroup gather exactly the objects this call adds.
            int before=scenery.Count,collisionBefore=obstacles.Count;
            string artName=own?"player-cottage":"village-cottage";
            // Without art, a generic prop is placed and false is returned, and no door is
            // registered.
            Sprite draw=VillageSprite(artName);if(draw==null){ArtProp(5,at,height);return false;}
            Decor(disc,at+Vector2.up*.3f,new Vector2(height*.85f,.7f),new Color(0,0,0,.18f),99-Mathf.RoundToInt(at.y*10));
            GameObject made=Shape(own?"My cottage":HouseNames[id],draw,at,Vector2.one*(height/draw.bounds.size.y),Color.white,100-Mathf.RoundToInt(at.y*10));
            scenery.Add(made);
            houseDoors.Add(new HouseDoor{id=id,at=at,renderer=made.GetComponent<SpriteRenderer>(),closed=draw,open=VillageSprite(artName+"-open",artName)});
            RegisterMapGroup(own?"home":"house:"+id,5,at,before,collisionBefore);
            return true;
        }
        /// <summary>
        /// Counts as near within 3 units of a point 1.5 above home, or within 2.8 units of a point
        /// 1.3 above any of houses 0–5.
        /// </summary>
        bool NearHouseFootprint(Vector2 at)
        {
            if (Vector2.Distance(at,HomePoint+Vector2.up*1.5f)<3) return true;
            for (int i=0;i<6;i++) if (Vector2.Distance(at,HousePoint(i)+Vector2.up*1.3f)<2.8f) return true;
            return false;
        }
        bool NewTree(Vector2 at)
        {
            int before=scenery.Count,collisionBefore=obstacles.Count;
            // A coherent coordinate noise decides species and size: neighbours join
            // into visibly different oak or birch groves rather than alternating.
            float grove=Mathf.PerlinNoise(at.x*.71f+81,at.y*.83f+47);bool birch=grove>.49f;Sprite made=VillageSprite(birch?"woodland-birch":"woodland-oak");if(made==null)return false;
            // Height is 2.5 (2.8 in a dungeon) plus up to 0.9 from the noise. Higher noise also
            // greens the tint, and above 0.6 the sprite is mirrored.
            float height=(dungeon?2.8f:2.5f)+grove*.9f;GameObject tree=Shape(birch?"Birch tree":"Oak tree",made,at,Vector2.one*(height/made.bounds.size.y),Color.Lerp(Color.white,new Color(.8f,.9f,.77f),grove*.4f),100-Mathf.RoundToInt(at.y*10));scenery.Add(tree);tree.GetComponent<SpriteRenderer>().flipX=grove>.6f;
            GroveCanopy canopy=tree.AddComponent<GroveCanopy>();canopy.Player=player.transform;canopy.Seed=grove*10;RegisterMapGroup(MapKey("tree",at),birch?1:0,at,before,collisionBefore);return true;
        }
        /// <summary>
        /// A door shows its open sprite while the player is within 1.9 units. The check is skipped
        /// in dungeons and homes.
        /// </summary>
        void UpdateDoorVisuals()
        {
            if (dungeon || insideHome) return;
            foreach (HouseDoor door in houseDoors)
                if (door.renderer!=null) door.renderer.sprite=door.open!=null&&Vector2.Distance(position,door.at)<1.9f?door.open:door.closed;
        }
        /// <summary>
        /// Returns the first door in list order within 1.5 units that has a non-negative id, which
        /// isn't always the nearest. Returns −1 in dungeons and homes.
        /// </summary>
        int NearbyHouse()
        {
            if (dungeon||insideHome) return -1;
            foreach (HouseDoor door in houseDoors)
                if (door.id>=0&&Vector2.Distance(position,door.at)<1.5f) return door.id;
            return -1;
        }
        bool TryEnterCottage()
        {
            int door = NearbyHouse();
            if (door < 0) return false;
            StartDoorEntry(door);
            return true;
        }
        void StartDoorEntry(int id)
        {
            // The doorTransition flag stops a second entry from starting while one is pending.
            if(doorTransition)return;StartCoroutine(DoorEntry(id));
        }
        IEnumerator DoorEntry(int id)
        {
            // The door visuals are refreshed, then a 0.25-second pause runs before the scene
            // changes.
            doorTransition=true;UpdateDoorVisuals();yield return new WaitForSeconds(.25f);doorTransition=false;
            if(id<0)EnterHome(0);else EnterResidentHouse(id);
        }
        void EnterResidentHouse(int id)
        {
            // Combat, decorating and menu state are reset before the world is cleared, so nothing
            // carries into the room.
            visitingHouse=id;insideHome=true;homeRoom=0;dungeon=false;decorating=buildingMenu=interior=false;ClearGhost();swingRemaining=0;guarding=false;player.transform.localScale=Vector3.one;
            if(weaponTrail!=null)weaponTrail.enabled=false;ClearWorld();residentFurnishings.Clear();
            // Vary each builder's room slightly so every home has a distinct personal corner.
            residentFurnishings.Add(new HomeFurniture{kind=1,x=-4,y=2,tint=id%4});
            // Even ids put this piece at x = 1 and odd ids at −1. Tints cycle through 0–3 using id
            // mod 4.
            residentFurnishings.Add(new HomeFurniture{kind=2,x=id%2==0?1:-1,y=.4f,tint=(id+1)%4});
            residentFurnishings.Add(new HomeFurniture{kind=3,x=4,y=2});residentFurnishings.Add(new HomeFurniture{kind=4,x=-3,y=-1,tint=id%4});
            residentFurnishings.Add(new HomeFurniture{kind=5,x=0,y=-1.5f,tint=id%4});residentFurnishings.Add(new HomeFurniture{kind=6,x=3.6f,y=-1,tint=(id+2)%4});
            BuildHomeRoom();villagers.Add(Character(HouseOwners[id],new Vector2(2.4f,1.5f),Color.white));
            // The owner stands at (2.4, 1.5), and the player starts 1.1 above the exit with the
            // camera at the origin.
            position=HomeExit+Vector2.up*1.1f;player.transform.position=position;Camera.main.transform.position=new Vector3(0,0,-10);Tell(HouseNames[id]+" · 주인에게 다가가 이야기해 보세요.");
        }
        void InteractHouseInterior()
        {
            // Within 2 units of the owner, the story index comes from the table by visitingHouse,
            // so the id must be 0–5. House 2 maps to story 4.
            if(Vector2.Distance(position,new Vector2(2.4f,1.5f))<2){BeginResidentStory(new[]{8,0,4,9,10,11}[visitingHouse],HouseOwners[visitingHouse],HousePortraits[visitingHouse]);return;}
            // House 2 is even, so its kind-2 furniture sits at (1, 0.4), which is the clue spot.
            if(visitingHouse==2&&Vector2.Distance(position,new Vector2(1,.4f))<1.8f){ReadMissingHouseClue();return;}
            Tell("주민 가까이에서 대화하거나 현관으로 돌아가세요.");
        }
        void DrawResidentHouseHud()
        {
            Text(990,41,260,HouseNames[visitingHouse],small);WorldLabel(HomeExit+Vector2.down*.65f,"마을로 나가기");
            // Label ranges (2.2 and 2) are a bit wider than the interaction ranges (2 and 1.8), so
            // labels appear just before talking works.
            if(Vector2.Distance(position,new Vector2(2.4f,1.5f))<2.2f)WorldLabel(new Vector2(2.4f,3.1f),HouseOwners[visitingHouse]+" · 이야기");
            if(visitingHouse==2&&Vector2.Distance(position,new Vector2(1,.4f))<2)WorldLabel(new Vector2(1,1.5f),"낡은 기록 · 조사");
        }
        void ReadMissingHouseClue()
        {
            // The 20 gold and the chapter step are granted only on the first read. Later reads
            // only replay the dialogue.
            if(progress.missingHouseChapter==0){progress.missingHouseChapter=1;progress.gold+=20;Save();}
            BeginConversation("낡은 기록","이 주소… 마을 지도에는 없는 집인데?","『문을 잠그지 마라. 집이 사라지는 밤, 기억하는 자만 돌아오는 길을 찾는다.』\n낡은 열쇠와 기록을 챙겼다. 사건: 사라지는 집 · 첫 단서 발견.",0);
        }
        void PopulateResidents()
        {
            for (int i=0;i<residents.Length;i++)
            {
                // Hue steps 0.1 per resident at low saturation, and scale cycles through 0.9, 0.96
                // and 1.02.
                GameObject made=Character(ResidentNames[i],ResidentHomes[i],Color.white);residents[i]=made;villagers.Add(made);Transform art=made.transform.Find("Artwork");if(art!=null){art.GetComponent<SpriteRenderer>().color=Color.HSVToRGB(.06f+i*.1f,.12f,1);made.transform.localScale=Vector3.one*(.9f+(i%3)*.06f);}
            }
        }
        // Let each resident wander a short path and reliably arrive home.
        public static float ResidentTravel(float clock)
        {
            // Runs an 18-second cycle: 4 s at home, a 4 s eased walk out, 4 s away, a 4 s walk
            // back, then 2 s at home. At clock 6 the result is SmoothStep of 0.5, which is 0.5.
            float phase=Mathf.Repeat(clock,18);
            if(phase<4)return 0;
            if(phase<8)return Mathf.SmoothStep(0,1,(phase-4)/4);
            if(phase<12)return 1;
            if(phase<16)return 1-Mathf.SmoothStep(0,1,(phase-12)/4);
            return 0;
        }
        void UpdateResidents(float clock)
        {
            // Residents within 1.7 units of the player freeze, the same range NearbyResident uses,
            // so they hold still for a conversation.
            for (int i=0;i<residents.Length;i++)
                if(residents[i]!=null&&Vector2.Distance(position,residents[i].transform.position)>=1.7f)
                {
                    // A 2.1-second offset per resident staggers the cycles.
                    Vector2 destination=ResidentHomes[i]+ResidentWalks[i]*ResidentTravel(clock+i*2.1f);
                    // At 0.8 units per second, a resident may lag behind its moving target.
                    residents[i].transform.position=Vector2.MoveTowards(residents[i].transform.position,destination,Time.deltaTime*.8f);
                }
        }
        int NearbyResident()
        {
            if(dungeon||insideHome)return -1;int found=-1;float range=1.7f;
            // Keeps the closest resident under 1.7 units by shrinking the range as it goes.
            for(int i=0;i<residents.Length;i++)if(residents[i]!=null){float distance=Vector2.Distance(position,residents[i].transform.position);if(distance<range){range=distance;found=i;}}
            return found;
        }
        bool TalkToResident()
        {
            // Returns false when no resident is in range.
            int found = NearbyResident(); if (found < 0) return false;
            BeginResidentStory(found,ResidentNames[found],ResidentPortraits[found]);return true;
        }
    }
}
