/*
 * Runs the player's home interior: moving between rooms, resting in a bed, and a decorating mode
 * where furniture is previewed, placed and picked back up. The same file also keeps a short
 * on-screen pickup log and handles spell selection, aiming and blink targeting. Placed pieces are
 * stored in progress.homeFurniture, and RefreshHomeFurniture rebuilds the visible objects from
 * that list after each change, followed by Save. homeCursor, placeKind, placeRotation and
 * placeTint hold the decorating selection that UpdateHome edits and PlaceFurniture reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Kind is clamped to 1..6 and mapped to a cell index 0..5. A sliced sprite is cached per
        /// index. If the sheet fails to load, square is returned without being cached, so later
        /// calls try the load again.
        /// </summary>
        Sprite FurnitureSprite(int kind)
        {
            // Index 0..5 is split into a column (index%3) and a row (index/3); texture rows count
            // up from the bottom. For example, kind 5 gives index 4, which is column 1 with oy 0,
            // the lower half of the sheet, while kinds 1 to 3 take the upper half.
            int index=Mathf.Clamp(kind-1,0,5);
            if(furnitureSprites[index]!=null)return furnitureSprites[index];
            Texture2D source=Resources.Load<Texture2D>("Art/home-furniture");
            if(source==null)return square;
            // The sheet holds three columns and two rows; each cell is trimmed
            // to its opaque pixels before it becomes a sprite.
            int cellW=source.width/3,cellH=source.height/2,ox=index%3*cellW,oy=(1-index/3)*cellH,left=cellW,right=0,bottom=cellH,top=0;
            Color32[] pixels=source.GetPixels32();
            for(int y=0;y<cellH;y++) for(int x=0;x<cellW;x++) if(pixels[(oy+y)*source.width+ox+x].a>32){left=Mathf.Min(left,x);right=Mathf.Max(right,x);bottom=Mathf.Min(bottom,y);top=Mathf.Max(top,y);}
            // A cell with no pixel above alpha 32 leaves right at 0 and left at cellW, so the
            // whole untrimmed cell is used instead.
            Rect rect=right>=left?new Rect(ox+left,oy+bottom,right-left+1,top-bottom+1):new Rect(ox,oy,cellW,cellH);
            furnitureSprites[index]=Sprite.Create(source,rect,Vector2.one*.5f,100);
            return furnitureSprites[index];
        }
        /// <summary>
        /// Each call rebuilds the decor for the current room only. Old objects are also taken out
        /// of scenery so that list holds no destroyed entries.
        /// </summary>
        void RefreshHomeFurniture()
        {
            foreach(GameObject o in homeDecor)
            {
                // Destroy takes effect at the end of the frame, so deactivating first hides the
                // old piece at once.
                if(o!=null){scenery.Remove(o);o.SetActive(false);Destroy(o);}
            }
            homeDecor.Clear();
            foreach(var f in CurrentHomeFurniture)if(f.room==homeRoom)
            {
                Sprite image=FurnitureSprite(f.kind);
                Vector2 pieceSize=FurnitureSize(f.kind,0);
                // Fits the sprite inside the unrotated footprint while keeping its aspect ratio;
                // rotation is applied afterwards by the transform. For example, a 2×1 footprint
                // with a 1.5×1.5 sprite gives min(1.33, 0.67) = 0.67.
                float autoScale=Mathf.Min(pieceSize.x/image.bounds.size.x,pieceSize.y/image.bounds.size.y);
                // Kind 5 is drawn beneath everything at -1900. Other pieces sort by height: y = 2
                // gives order 80 and y = -2 gives 120, so lower pieces draw in front.
                GameObject o=Shape(FurnitureNames[f.kind],image,new Vector2(f.x,f.y),Vector2.one*autoScale,DecorTints[Mathf.Clamp(f.tint,0,DecorTints.Length-1)],f.kind==5?-1900:100-Mathf.RoundToInt(f.y*10));
                o.transform.rotation=Quaternion.Euler(0,0,f.rotation*90);homeDecor.Add(o);
                scenery.Add(o);
            }
        }

        /// <summary>
        /// The player is blocked by any non-kind-5 piece in this room whose rotated footprint,
        /// widened by 0.22 on each side, contains the point.
        /// </summary>
        bool HomeBlocked(Vector2 p)=>CurrentHomeFurniture.Exists(f=>{Vector2 s=FurnitureSize(f.kind,f.rotation);return f.room==homeRoom&&f.kind!=5&&new Rect(f.x-s.x*.5f-.22f,f.y-s.y*.5f-.22f,s.x+.44f,s.y+.44f).Contains(p);});
        bool CanPlaceFurniture(Vector2 at,int kind,int rotation)
        {
            Vector2 s=FurnitureSize(kind,rotation);
            Vector2 extent=HomeExtent;
            // The footprint must stay 0.5 inside the side walls and 1 inside the top and bottom.
            // With extent (8,6), a 2-wide piece at x = 7 reaches 8, which is past 7.5, so it is
            // rejected.
            if(Mathf.Abs(at.x)+s.x*.5f>extent.x-.5f||Mathf.Abs(at.y)+s.y*.5f>extent.y-1)return false;
            // Every room keeps two metres clear around its exit; the living room
            // also keeps the strip below its top-wall doors free.
            if(Vector2.Distance(at,HomeExit)<2||(homeRoom==0&&at.y>extent.y-2.8f))return false;
            // A piece may not be placed over the player's own position.
            Rect candidate=new Rect(at-s*.5f,s); if(candidate.Contains(position))return false;
            // Overlap is tested with rotated footprints. Kind 5 neither blocks other pieces nor is
            // blocked by them.
            return !CurrentHomeFurniture.Exists(f=>{if(f.room!=homeRoom||f.kind==5||kind==5)return false;Vector2 size=FurnitureSize(f.kind,f.rotation);return candidate.Overlaps(new Rect(new Vector2(f.x,f.y)-size*.5f,size));});
        }
        /// <summary>
        /// The cursor starts 1.5 above the player, snapped to a half-unit grid. For example, (1.3,
        /// 0.2) becomes (1.3, 1.7), which snaps to (1.5, 1.5).
        /// </summary>
        void ToggleHomeDecor(){if(visitingHouse>=0)return;decorating=!decorating;homeCursor=position+Vector2.up*1.5f;homeCursor=new Vector2(Mathf.Round(homeCursor.x*2)/2,Mathf.Round(homeCursor.y*2)/2);if(!decorating)ClearGhost();}
        void ClearGhost(){if(furnitureGhost!=null)Destroy(furnitureGhost);furnitureGhost=null;}
        void PlaceFurniture()
        {
            if(visitingHouse>=0)return;
            // Capacity is 24 pieces per home level, counted across all rooms together.
            if(progress.homeFurniture.Count>=progress.personalHome*24){Tell("가구가 가득 찼습니다. 집을 확장하거나 가구를 회수하세요.");return;}
            if(!CanPlaceFurniture(homeCursor,placeKind,placeRotation)){Tell("문 앞이나 다른 가구와 겹치는 곳에는 놓을 수 없습니다.");return;}
            // Stored pieces are used first. Only when none are in stock does placing craft a new
            // one for 2 wood and 4 gold.
            if(progress.furnitureStock[placeKind-1]>0)progress.furnitureStock[placeKind-1]--;
            else{if(progress.wood<2||progress.gold<4){Tell("제작에는 나무 2개와 동전 4개가 필요합니다.");return;}progress.wood-=2;progress.gold-=4;}
            progress.homeFurniture.Add(new HomeFurniture{kind=placeKind,room=homeRoom,x=homeCursor.x,y=homeCursor.y,rotation=placeRotation,tint=placeTint});
            RefreshHomeFurniture();Save();Tell(FurnitureNames[placeKind]+" 배치 완료");
        }
        void RemoveFurniture()
        {
            if(visitingHouse>=0)return;
            // The list is walked backwards so the most recently added piece under the cursor is
            // taken first, and RemoveAt does not shift entries still to be visited.
            for(int i=progress.homeFurniture.Count-1;i>=0;i--)
            {
                HomeFurniture f=progress.homeFurniture[i]; if(f.room!=homeRoom)continue;Vector2 s=FurnitureSize(f.kind,f.rotation);
                // Only one piece is removed per call, and it goes back to stock so placing it
                // again costs nothing.
                if(new Rect(new Vector2(f.x,f.y)-s*.5f,s).Contains(homeCursor)){progress.furnitureStock[f.kind-1]++;progress.homeFurniture.RemoveAt(i);RefreshHomeFurniture();Save();Tell("가구를 회수했습니다. 다시 배치할 때 재료를 쓰지 않습니다.");return;}
            }
        }

        void UpdateHome()
        {
            // Frame time is capped at 0.05 s so that a stall cannot throw the player or the cursor
            // far.
            float dt=Mathf.Min(Time.deltaTime,.05f);
            noticeTime-=dt;
            context=visitingHouse>=0?HouseNames[visitingHouse]+" · 현관에서 마을로 나가기":"문으로 이동해 나가기 · R / LB 집 꾸미기";
            dash=0;guarding=false;
            if(heldShield!=null)heldShield.SetActive(false);
            if(decorating)
            {
                // Closing decorating returns at once, so this frame neither moves the player nor
                // updates the ghost.
                if(controls.Inventory||controls.Pause||controls.Cancel){decorating=false;ClearGhost();return;}
                Mouse mouse=Mouse.current;
                if(mouse!=null&&!controls.UsingPad)
                {
                    Vector2 screen=mouse.position.ReadValue();
                    // Converts mouse pixels to canvas units with y flipped downward. The 125–660
                    // band leaves out the top buttons and the bottom help panel, so clicking those
                    // does not place or remove furniture.
                    Vector2 canvas=new Vector2((screen.x-CanvasOffset.x)/CanvasScale,(Screen.height-screen.y-CanvasOffset.y)/CanvasScale);
                    if(canvas.y>125&&canvas.y<660)
                    {
                        Vector3 world=Camera.main.ScreenToWorldPoint(screen);
                        homeCursor=new Vector2(Mathf.Round(world.x*2)/2,Mathf.Round(world.y*2)/2);
                        if(mouse.leftButton.wasPressedThisFrame)PlaceFurniture();
                        if(mouse.rightButton.wasPressedThisFrame)RemoveFurniture();
                    }
                }
                homeStep-=dt;
                // Stick or keys move the cursor half a unit along the dominant axis, at most once
                // every 0.12 s.
                if(controls.Move.magnitude>.4f&&homeStep<=0){homeStep=.12f;homeCursor+=Mathf.Abs(controls.Move.x)>Mathf.Abs(controls.Move.y)?new Vector2(Mathf.Sign(controls.Move.x)*.5f,0):new Vector2(0,Mathf.Sign(controls.Move.y)*.5f);}
                if(Keyboard.current!=null&&Keyboard.current.tKey.wasPressedThisFrame)placeTint=(placeTint+1)%DecorTints.Length;
                // Cycles through kinds 1..6; 6%6+1 wraps back to 1.
                if(controls.NextSpell)placeKind=placeKind%6+1;
                if((Keyboard.current!=null&&Keyboard.current.kKey.wasPressedThisFrame)||(Gamepad.current!=null&&Gamepad.current.rightShoulder.wasPressedThisFrame))placeRotation=(placeRotation+1)%4;
                homeCursor=new Vector2(Mathf.Clamp(homeCursor.x,-HomeExtent.x+1,HomeExtent.x-1),Mathf.Clamp(homeCursor.y,-HomeExtent.y+1,HomeExtent.y-1));
                if(controls.Interact||controls.Confirm)PlaceFurniture();
                if((Keyboard.current!=null&&Keyboard.current.jKey.wasPressedThisFrame)||(Gamepad.current!=null&&Gamepad.current.buttonWest.wasPressedThisFrame))RemoveFurniture();
                // The preview object is created lazily and destroyed by ClearGhost when decorating
                // ends.
                if(furnitureGhost==null)furnitureGhost=new GameObject("Furniture placement preview",typeof(SpriteRenderer));
                SpriteRenderer ghost=furnitureGhost.GetComponent<SpriteRenderer>();
                ghost.sprite=FurnitureSprite(placeKind);
                ghost.color=CanPlaceFurniture(homeCursor,placeKind,placeRotation)?new Color(.65f,1,.7f,.65f):new Color(1,.3f,.2f,.6f);
                ghost.sortingOrder=500;
                furnitureGhost.transform.position=homeCursor;
                Vector2 s=FurnitureSize(placeKind,0);
                // Uses the same fit-to-footprint scale as RefreshHomeFurniture, so the preview
                // matches the placed size.
                furnitureGhost.transform.localScale=Vector3.one*Mathf.Min(s.x/ghost.sprite.bounds.size.x,s.y/ghost.sprite.bounds.size.y);
                furnitureGhost.transform.rotation=Quaternion.Euler(0,0,placeRotation*90);
                // The decorating branch returns here, so the player does not walk, use quick items
                // or interact while decorating.
                return;
            }
            PollQuickItems();
            Vector2 move=controls.Move;
            if(move.sqrMagnitude>0)facing=move.normalized;
            Vector2 next=position+move*3.5f*dt;
            // The top margin of 1.5 is larger than the others, which keeps the player below the
            // top wall.
            next=new Vector2(Mathf.Clamp(next.x,-HomeExtent.x+.4f,HomeExtent.x-.4f),Mathf.Clamp(next.y,-HomeExtent.y+.4f,HomeExtent.y-1.5f));
            // A blocked step is dropped entirely; there is no sliding along furniture.
            if(!HomeBlocked(next))position=next;
            player.transform.position=position;
            UpdateWeaponMotion(dt);
            if(heldWeapon!=null)heldWeapon.SetActive(false);
            if(visitingHouse<0&&controls.NextSpell)ToggleHomeDecor();
            if(controls.Interact)
            {
                if(Vector2.Distance(position,HomeExit)<1.5f)
                {
                    // At the exit, the living room or a visited house leads out to the village,
                    // while a side room leads back to the living room.
                    if(visitingHouse>=0||homeRoom==0){LeaveHome();return;}
                    EnterHome(0);return;
                }
                // The living room's top wall has the bedroom door on the left
                // and the workshop door on the right.
                if(visitingHouse<0&&homeRoom==0)
                    for(int door=0;door<2;door++)
                        if(Vector2.Distance(position,new Vector2(door==0?-4:4,HomeExtent.y-1.5f))<1.4f){EnterHome(door+1);return;}
                // While visiting, a house interaction takes the place of bed rest and decorating.
                if(visitingHouse>=0){InteractHouseInterior();return;}
                // Standing within 2 units of a kind-1 piece in this room fully restores health and
                // mana.
                if(progress.homeFurniture.Exists(f=>f.room==homeRoom&&f.kind==1&&Vector2.Distance(position,new Vector2(f.x,f.y))<2))
                {
                    health=GroveGrowth.MaxHealth(progress);
                    mana=GroveGrowth.MaxMana(progress);
                    Tell("침대에서 쉬어 체력과 마나를 회복했습니다.");
                    Save();
                    return;
                }
                // Interact with nothing nearby toggles decorating mode.
                ToggleHomeDecor();
            }
        }
        void DrawHomeHud()
        {
            if(!insideHome||!QuickVisible)return;
            if(visitingHouse>=0){DrawResidentHouseHud();return;}
            if(GUI.Button(new Rect(990,41,126,27),decorating?"배치 끝내기":"집 꾸미기",button))ToggleHomeDecor();
            if(GUI.Button(new Rect(1126,41,126,27),"집 확장",button))OpenBuilding();
            if(!QuickVisible)return;
            WorldLabel(HomeExit+Vector2.down*.65f,homeRoom==0?"마을로 나가기":"거실로");
            if(visitingHouse<0&&homeRoom==0)
            {
                // The labels show which home level is needed before each side room is available.
                WorldLabel(new Vector2(-4,HomeExtent.y-.5f),progress.personalHome>=2?"침실로":"침실 · 2단계 확장");
                WorldLabel(new Vector2(4,HomeExtent.y-.5f),progress.personalHome>=3?"작업실로":"작업실 · 3단계 확장");
            }
            if(decorating)
            {
                if(GUI.Button(new Rect(930,82,95,42),"색상 "+(placeTint+1),button))placeTint=(placeTint+1)%DecorTints.Length;
                for(int k=1;k<=6;k++)
                    if(GUI.Button(new Rect(360+(k-1)*94,82,88,42),(placeKind==k?"• ":"")+FurnitureNames[k],button))placeKind=k;
                FantasyFrame(new Rect(330,685,620,60));
                Text(345,688,590,FurnitureNames[placeKind]+" · 보관 "+progress.furnitureStock[placeKind-1]+" · 새 제작: 나무 2 / 동전 4",small);
                Text(345,716,590,controls.UsingPad?"방향키 위치 · LB 가구 · RB 회전 · A 배치 · X 회수 · B 끝":"마우스 위치 · 좌클릭 배치 · 우클릭 회수 · K 회전 · T 색상 · Q 끝",small);
            }
        }

        void RecordPickup(Drop d)
        {
            string name;int count=1,tier=0;
            // Precedence is shield, weapon, armor, coins, item, and finally mushroom, food or
            // wood. Only the first matching field names the entry.
            if(d.shield>0){name=GroveEquipment.Material(d.shield)+" 방패";tier=d.shield;}
            else if(d.weapon>0){name=GroveEquipment.Material(d.weapon)+" "+GroveEquipment.Weapons[d.weaponType];tier=d.weapon;}
            else if(d.armor>0){name=GroveEquipment.Material(d.armor)+" "+GroveEquipment.Armor[d.armorSlot];tier=d.armor;}
            else if(d.coins>0){name="동전";count=d.coins;}
            else if(d.item>0)
            {
                name=new[]{"","철광석","약초","회복 물약","루비","사파이어","에메랄드","신속 룬","풍요 룬","강화 주문서"}[Mathf.Clamp(d.item,1,9)];
                // Item tiers are 3 for ids 7–9, 2 for 4–6, 1 for 3 and 0 otherwise.
                tier=d.item>=7?3:d.item>=4?2:d.item==3?1:0;
            }
            else name=d.mushroom?"버섯":d.food?"열매":"나무";
            // Repeated pickups of the same thing within a moment stack into one line.
            PickupEntry entry=pickupLog.FindLast(x=>x.name==name&&Time.unscaledTime-x.at<1.5f);
            // The merged entry gets a fresh time and moves to the end, so a continuous run of
            // pickups keeps stacking on the same line.
            if(entry!=null){entry.count+=count;entry.at=Time.unscaledTime;pickupLog.Remove(entry);pickupLog.Add(entry);}
            else pickupLog.Add(new PickupEntry{name=name,count=count,tier=tier,at=Time.unscaledTime});
            // The log is capped at 30 entries by dropping the oldest one.
            if(pickupLog.Count>30)pickupLog.RemoveAt(0);
        }
        void PickupMessage(string message)
        {
            // A count of 0 makes DrawPickupLog show the message without the × suffix.
            pickupLog.Add(new PickupEntry{name=message,count=0,at=Time.unscaledTime});
            if(pickupLog.Count>30)pickupLog.RemoveAt(0);
        }
        void DrawPickupLog()
        {
            if(pickupLog.Count==0||paused||startScreen||buildingMenu||foodMenu||storyOpen||conversationOpen||growthMenu||dungeonMenu||forgeMenu)return;
            Rect r=new Rect(20,606,240,132);
            Panel(new Rect(r.x,r.y+3,r.width,r.height),new Color(0,0,0,.15f));
            Panel(r,new Color(.025f,.04f,.045f,.68f));
            Panel(new Rect(r.x,r.y,r.width,1),new Color(.56f,.61f,.53f,.35f));
            GUIStyle head=new GUIStyle(small){fontSize=12};head.normal.textColor=new Color(.7f,.76f,.71f);
            GUI.Label(new Rect(r.x+12,r.y+6,216,18),"대화  /  획득",head);
            Panel(new Rect(r.x+12,r.y+28,216,1),new Color(.5f,.57f,.52f,.17f));
            GUIStyle line=new GUIStyle(small){fontSize=14,wordWrap=true,clipping=TextClipping.Clip};
            // Only the newest three entries are drawn, in 29-pixel rows from oldest to newest.
            int first=Mathf.Max(0,pickupLog.Count-3);
            for(int i=first;i<pickupLog.Count;i++)
            {
                PickupEntry entry=pickupLog[i];
                Color grade=ItemGradeColor(entry.tier);
                // Text is tinted by tier but blended 35% toward a pale tone for readability.
                line.normal.textColor=Color.Lerp(grade,new Color(.88f,.9f,.84f),.35f);
                Panel(new Rect(r.x+12,r.y+39+(i-first)*29,2,12),new Color(grade.r,grade.g,grade.b,.6f));
                GUI.Label(new Rect(r.x+22,r.y+32+(i-first)*29,208,29),entry.name+(entry.count>0?" ×"+entry.count:""),line);
            }
            GUI.color=Color.white;
        }

        public static int[] SkillLevels=>GroveGameRules.Current.skillUnlockLevels;
        /// <summary>
        /// Out-of-range skill indices count as locked.
        /// </summary>
        public static bool SkillUnlocked(int level,int skill)=>skill>=0&&skill<SkillLevels.Length&&level>=SkillLevels[skill];
        void UpdateMagic(float dt)
        {
            // Mana regenerates at 7 plus the cuisine bonus per second, capped at the maximum.
            mana=Mathf.Min(GroveGrowth.MaxMana(progress),mana+dt*(7+GroveCuisine.RegenBonus(progress)));
            spellCooldown=Mathf.Max(0,spellCooldown-dt);
            // Cycling skips locked skills. If none is unlocked, the loop goes all the way round
            // and ends on the starting skill. Cycling is skipped when NearbyPlot() is not below 0.
            if(controls.NextSpell&&NearbyPlot()<0)
                for(int i=0;i<SkillLevels.Length;i++)
                {
                    spellType=(spellType+1)%SkillLevels.Length;
                    if(SkillUnlocked(progress.level,spellType))break;
                }
            if(controls.Cast&&!guarding&&TrySpellAim(out Vector2 aim))CastSpell(aim);
        }
        static bool SpellInRange(int kind,Vector2 from,Vector2 target)
        {
            float distance=Vector2.Distance(from,target);
            // Kind 3 ignores range limits. Other kinds allow a tolerance of 0.001 at both bounds.
            return kind==3||(distance>=SpellMin[kind]-.001f&&distance<=SpellMax[kind]+.001f);
        }
        bool InsideWorld(Vector2 p)=>Mathf.Abs(p.x)<=MapHalfWidth&&Mathf.Abs(p.y)<=MapHalfHeight;
        bool SpellPointerAllowed(Vector2 screen)
        {
            Vector2 p=new Vector2((screen.x-CanvasOffset.x)/CanvasScale,(Screen.height-screen.y-CanvasOffset.y)/CanvasScale);
            if(!new Rect(0,76,1280,676).Contains(p))return false;
            // Clicks on HUD panels never cast.
            if(new Rect(20,83,158,140).Contains(p)||new Rect(184,83,138,28).Contains(p)||new Rect(470,83,126,28).Contains(p)||new Rect(20,606,240,132).Contains(p))return false;
            // The bottom panel area blocks casting only while NearbyPlot() is not below 0.
            return NearbyPlot()<0||!new Rect(330,685,620,55).Contains(p);
        }
        bool TrySpellAim(out Vector2 aim)
        {
            // By default the aim is 3.5 units ahead of the player's facing. With a pad or no
            // mouse, this default is always accepted.
            aim=position+facing*3.5f;
            if(controls.UsingPad||Mouse.current==null)return true;
            Vector2 screen=Mouse.current.position.ReadValue();
            if(!SpellPointerAllowed(screen))return false;
            aim=Camera.main.ScreenToWorldPoint(screen);
            return true;
        }
        Vector2 SpellBlinkDestination(Vector2 target)
        {
            Vector2 reached=position;
            // The path is sampled every 0.2 units, so a distance of 1 gives 5 samples. Aiming at
            // the player's own position gives 0 steps and returns the current position.
            int steps=Mathf.CeilToInt(Vector2.Distance(reached,target)/.2f);
            for(int i=1;i<=steps;i++)
            {
                Vector2 next=Vector2.Lerp(position,target,(float)i/steps);
                // The first sample outside the map or within 0.9 of an obstacle stops the walk,
                // and the last clear sample is returned.
                if(!InsideWorld(next)||obstacles.Exists(o=>Vector2.Distance(o,next)<.9f))break;
                reached=next;
            }
            return reached;
        }
        void DrawSpellAim()
        {
            if(!QuickVisible||farmMode||insideHome||controls.UsingPad||spellType==3)return;
            if(!TrySpellAim(out Vector2 aim))return;
            Vector2 c=CanvasPoint(aim);
            bool valid=SpellInRange(spellType,position,aim)&&InsideWorld(aim);
            Color tone=valid?SpellColors[spellType]:new Color(1,.25f,.2f);
            // Four 7-pixel bars around the aim point, leaving a gap in the middle, form the
            // crosshair.
            Panel(new Rect(c.x-11,c.y-1,7,2),tone);
            Panel(new Rect(c.x+4,c.y-1,7,2),tone);
            Panel(new Rect(c.x-1,c.y-11,2,7),tone);
            Panel(new Rect(c.x-1,c.y+4,2,7),tone);
            // The hint says whether the aim is too close or too far. An aim that is within range
            // but outside the world gets the "too far" text.
            if(!valid)GUI.Label(new Rect(c.x-65,c.y+15,130,22),Vector2.Distance(position,aim)<SpellMin[spellType]?"최소 거리 안쪽":"최대 거리 밖",new GUIStyle(small){fontSize=12,alignment=TextAnchor.MiddleCenter});
        }
    }

}
