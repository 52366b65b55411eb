/*
 * Keeps the client in step with a shared party adventure, and also handles quick-use healing items
 * and resident stories. ApplyPartyState takes each PartyState snapshot and rebuilds the floor when
 * the epoch changes. It matches players, mobs and shots against dictionaries keyed by id,
 * spawning, removing and triggering effects as they appear, change or vanish. UpdateParty then
 * eases those bodies toward the snapshot positions every frame, gathers input into the party
 * action fields and calls PollParty once partyNextPoll has passed. DrawPartyMenu and DrawPartyGame
 * draw everything from partyState, while quick items and resident stories update counters in
 * progress and call Save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove {
public sealed partial class EmberGrove : MonoBehaviour {
    /// <summary>
    /// PartyMe is read before and after partyState is replaced, so any drop between snapshots (30
    /// to 24, say) sets hurtFlash to .5. UpdateParty drains it and DrawPartyGame turns it into a
    /// red overlay.
    /// </summary>
    void ApplyPartyState(PartyState state) { var oldMe=PartyMe; partyState=state; var me=PartyMe; if(oldMe!=null&&me!=null&&me.hp<oldMe.hp){hurtFlash=.5f;SpawnImpact(position,new Color(1,.3f,.2f),.6f,8);sound.Play("hit");}
        // Rewards are applied before the PartyPlaying check, so they are granted even when the
        // party is not currently playing.
        if(state.rewards!=null) foreach(var reward in state.rewards) ApplyPartyReward(reward);
        // A new epoch means a new floor: visuals are cleared and EnterRoom builds the room with
        // partyBuilding set, which the finally block resets even if EnterRoom throws. Local
        // enemies and discoveries are then destroyed, so monsters come only from the snapshot's
        // mobs. A hidden chest is placed at (35,0), pivoted near its base and scaled to 1.7 units
        // wide.
        if(!PartyPlaying) return; if(partyEpoch!=state.epoch){partyEpoch=state.epoch;ClearPartyVisuals();partyBuilding=true;try{insideHome=false;dungeonArea=1;room=state.floor;EnterRoom();}finally{partyBuilding=false;}foreach(var enemy in enemies){Destroy(enemy.body);Destroy(enemy.warning);}enemies.Clear();foreach(var d in discoveries) if(d.visual!=null) Destroy(d.visual);discoveries.Clear();partyMenu=false;partyChestOpen=false;partyChest=ItemDrop(9,new Vector2(35,0),Color.white);var tex=Resources.Load<Texture2D>("Art/treasure-chest");if(tex!=null){var sr=partyChest.GetComponent<SpriteRenderer>();if(sr!=null){sr.sprite=Sprite.Create(tex,new Rect(0,0,tex.width,tex.height),new Vector2(.5f,.15f),100);partyChest.transform.localScale=Vector3.one*(1.7f/sr.sprite.bounds.size.x);}}partyChest.SetActive(false);}
        // Ids seen in this snapshot; any partyPeople entry missing from it is destroyed below.
        var present=new HashSet<string>();
        // The local id reuses the existing player object and never enters partyPeople; other
        // players get an adventurer body the first time they appear.
        foreach(var person in state.players){present.Add(person.id);var body=person.id==state.you?player:null;if(person.id!=state.you&&!partyPeople.TryGetValue(person.id,out body)){body=Character("Party adventurer",new Vector2(person.x,person.y),mint,true);body.GetComponent<GroveCharacterVisual>().ExternalPose=false;partyPeople[person.id]=body;}
            // swing and magic are counters, and a missing entry reads as 0. A value above the last
            // one seen (3 to 5, say) plays the effect once, however many actions were skipped.
            partySwings.TryGetValue(person.id,out var previousSwing);
            // The impact lands at the player's position plus the fx,fy offset; only the local
            // player also gets the weapon motion and sword sound.
            if(person.swing>previousSwing){var rig=body.GetComponentInChildren<GroveLimbRig>();if(rig!=null)rig.Strike(.35f);SpawnImpact(new Vector2(person.x,person.y)+new Vector2(person.fx,person.fy),cream,.65f,5);if(person.id==state.you){BeginWeaponMotion();sound.Play("sword");}}
            partySwings[person.id]=person.swing;
            partyMagics.TryGetValue(person.id,out var previousMagic);
            // The bolt runs from the caster to the spell point sx,sy, where the burst is spawned.
            if(person.magic>previousMagic){DrawBolt(new Vector2(person.x,person.y),new Vector2(person.sx,person.sy),new Color(.5f,.7f,1));SpawnImpact(new Vector2(person.sx,person.sy),new Color(.5f,.65f,1),2.5f,16);sound.Play("lightning");}
            partyMagics[person.id]=person.magic;
        }
        // Keys are copied first because removing from a Dictionary while enumerating it throws.
        foreach(var id in new List<string>(partyPeople.Keys)) if(!present.Contains(id)){Destroy(partyPeople[id]);partyPeople.Remove(id);}
        // A dead mob that still has a body bursts and is removed once. Later snapshots with the
        // same dead mob find no body and skip it.
        foreach(var mob in state.mobs){partyMonsters.TryGetValue(mob.id,out var body);if(mob.hp<=0){if(body!=null){SpawnImpact(new Vector2(mob.x,mob.y),mint,1,12);Destroy(body);partyMonsters.Remove(mob.id);}continue;}
            // kind indexes four names, so it must be 0 to 3. Bosses are scaled to 1.25 and other
            // mobs to .8.
            if(body==null){body=Character(new[]{"Slime","Goblin","Shadow wolf","Stone golem"}[mob.kind],new Vector2(mob.x,mob.y),mint,false);body.GetComponent<GroveCharacterVisual>().ExternalPose=false;body.transform.localScale=Vector3.one*(mob.boss?1.25f:.8f);partyMonsters[mob.id]=body;}
            // The damage number is the health lost since the last snapshot, so 12 to 7 shows 5. A
            // mob's first sighting has no previous entry and shows nothing.
            if(partyMobHealth.TryGetValue(mob.id,out var previousHealth)&&mob.hp<previousHealth){combatNumbers.Add(new CombatNumber{at=new Vector2(mob.x,mob.y)+Vector2.up,amount=previousHealth-mob.hp,life=.7f});SpawnImpact(new Vector2(mob.x,mob.y),ember,.6f,8);}
            partyMobHealth[mob.id]=mob.hp;
            partyWinding.TryGetValue(mob.id,out var wasWinding);
            // The rising edge of wind starts the strike pose, with a longer strike for bosses.
            if(mob.wind>0&&!wasWinding){var rig=body.GetComponentInChildren<GroveLimbRig>();if(rig!=null)rig.Strike(mob.boss?.75f:.55f);}
            // The falling edge marks the hit landing at tx,ty. Kind 1 is skipped; the HUD labels
            // it as a thrower, and its stones come through shots.
            if(mob.wind<=0&&wasWinding&&mob.kind!=1){SpawnImpact(new Vector2(mob.tx,mob.ty),mob.boss?ember:cream,mob.boss?2.5f:1.3f,10);sound.Play("hit");}
            partyWinding[mob.id]=mob.wind>0;
        }
        var visibleShots=new HashSet<string>();
        // A shot id not seen before gets a small stone disc; its position is updated in
        // UpdateParty.
        foreach(var shot in state.shots){visibleShots.Add(shot.id);if(!partyProjectiles.ContainsKey(shot.id)) partyProjectiles[shot.id]=Shape("Goblin throwing stone",disc,new Vector2(shot.x,shot.y),Vector2.one*.25f,new Color(.95f,.65f,.25f),160);}
        // Projectiles whose ids left the snapshot are destroyed, again over a copied key list.
        foreach(var id in new List<string>(partyProjectiles.Keys)) if(!visibleShots.Contains(id)){Destroy(partyProjectiles[id]);partyProjectiles.Remove(id);}
        // The chest is visible only while the floor is clear. It switches to the open texture once
        // the local player has claimed it, and partyChestOpen blocks repeat swaps until the next
        // epoch builds a new chest.
        if(partyChest!=null){partyChest.SetActive(state.clear);var current=PartyMe;if(current!=null&&current.claimed&&!partyChestOpen){var open=Resources.Load<Texture2D>("Art/treasure-chest-open");if(open!=null){var sr=partyChest.GetComponent<SpriteRenderer>();sr.sprite=Sprite.Create(open,new Rect(0,0,open.width,open.height),new Vector2(.5f,.15f),100);partyChest.transform.localScale=Vector3.one*(1.7f/sr.sprite.bounds.size.x);}partyChestOpen=true;}}}
    /// <summary>
    /// Runs each frame and only reads the latest snapshot; it never changes partyState.
    /// </summary>
    void UpdateParty() {
        // Outside a party, Cancel or Pause only closes the menu.
        if(!PartyActive){if(controls.Cancel||controls.Pause)partyMenu=false;return;}
        if(PartyPlaying){
            hurtFlash=Mathf.Max(0,hurtFlash-Time.unscaledDeltaTime);
            // The step is capped at .05 s, so a frame hitch cannot make the smoothing or timers
            // jump.
            var dt=Mathf.Min(.05f,Time.unscaledDeltaTime);UpdateCombatNumbers(dt);UpdateWeaponMotion(dt);
            var me=PartyMe;
            // Smoothing factor 1-exp(-18·dt) is frame-rate independent; at dt=.016 it covers about
            // 25% of the gap per frame. Downed players have their Artwork sprites tinted grey and
            // half transparent.
            foreach(var person in partyState.players){var body=person.id==partyState.you?player:partyPeople.ContainsKey(person.id)?partyPeople[person.id]:null;if(body==null)continue;body.transform.position=Vector2.Lerp(body.transform.position,new Vector2(person.x,person.y),1-Mathf.Exp(-dt*18));foreach(var sr in body.GetComponentsInChildren<SpriteRenderer>())if(sr.name=="Artwork")sr.color=person.hp<=0?new Color(.5f,.5f,.5f,.5f):Color.white;}
            // position follows the smoothed player, so aiming and revive distance use the drawn
            // location.
            position=player.transform.position;
            foreach(var mob in partyState.mobs)if(partyMonsters.ContainsKey(mob.id))partyMonsters[mob.id].transform.position=Vector2.Lerp(partyMonsters[mob.id].transform.position,new Vector2(mob.x,mob.y),1-Mathf.Exp(-dt*18));
            foreach(var shot in partyState.shots)if(partyProjectiles.ContainsKey(shot.id))partyProjectiles[shot.id].transform.position=new Vector2(shot.x,shot.y);
            // Presses are OR'd into flags, so a press between polls is not lost. A cast aims 4
            // units ahead along facing, or at the mouse's world point when no gamepad is in use.
            if(!partyMenu&&me!=null&&me.hp>0){if(controls.Move.sqrMagnitude>.01f)facing=controls.Move.normalized;partyAttack|=controls.Attack;partyDodge|=controls.Dodge;if(controls.Cast){partyAim=position+facing*4;if(!controls.UsingPad&&Mouse.current!=null)partyAim=Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue());partySpell=true;}
                if(controls.Interact){
                    // Interact resolves in order: revive a downed player within 2.5 units; else,
                    // when cleared and everyone has claimed, the leader advances (floor 3 leaves
                    // the party instead); else open the chest if cleared, or request a revive.
                    if(Array.Exists(partyState.players,p=>p.hp<=0&&Vector2.Distance(position,new Vector2(p.x,p.y))<2.5f))partyAction="revive";
                    else if(partyState.clear&&me.claimed&&PartyLeader&&Array.TrueForAll(partyState.players,p=>p.claimed)){if(partyState.floor<3)partyAction="next";else{LeaveParty(true);return;}}
                    else partyAction=partyState.clear?"chest":"revive";
                }
            }
            // Pause toggles the menu, and Cancel or Confirm closes it. The game keeps running
            // underneath.
            if(controls.Pause){partyMenu=!partyMenu;}else if(partyMenu&&(controls.Cancel||controls.Confirm)){partyMenu=false;}
        } else if(controls.Confirm&&PartyLeader) partyAction="start";
        // Polling also runs in the lobby, throttled by partyNextPoll.
        if(Time.unscaledTime>=partyNextPoll)PollParty();
    }
    /// Screen menu for online adventuring.
    void DrawPartyMenu() {
        // All layout uses the fixed 1280×800 canvas coordinates.
        Panel(new Rect(0,0,1280,800),new Color(.02f,.04f,.04f,.94f));
        FantasyFrame(new Rect(230,135,820,525));
        Text(265,160,750,"모험가 파티 · 최대 6명",title);
        // Before joining: the name field is limited to 16 characters and the code to 6. Both
        // connect buttons are disabled while partyBusy, so one request cannot be sent twice.
        if(!PartyActive){Text(270,225,720,"초대 코드를 공유하고 함께 은빛 광산으로 떠나세요.",label);Text(270,270,180,"모험가 이름",label);partyName=GUI.TextField(new Rect(465,265,530,42),partyName,16,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});Text(270,325,180,"초대 코드",label);partyCode=GUI.TextField(new Rect(465,320,530,42),partyCode,6,new GUIStyle(GUI.skin.textField){font=font,fontSize=22});GUI.enabled=!partyBusy;if(GUI.Button(new Rect(270,395,350,50),"새 파티 만들기",button))PartyConnect("create");if(GUI.Button(new Rect(645,395,350,50),"코드로 참가",button))PartyConnect("join");GUI.enabled=true;Text(270,465,720,"원정에서는 모두 체력 30 · 마나 100의 공통 장비를 사용합니다.",small);Text(270,495,720,"3개 층 협동 전투 · 개인 무작위 상자 · 받은 보상은 개인 저장에 반영",small);if(GUI.Button(new Rect(815,590,180,40),"닫기",button))partyMenu=false;}
        else {Text(270,225,720,"초대 코드  "+partyState.code+"     "+partyState.players.Length+" / 6",title);for(int i=0;i<partyState.players.Length;i++){var p=partyState.players[i];Text(280,280+i*30,650,(p.id==partyState.leader?"★ ":"• ")+p.name+(p.id==partyState.you?" (나)":""),label);}
            // Only the leader can press start; other players see the disabled waiting label.
            if(!PartyPlaying){GUI.enabled=PartyLeader;if(GUI.Button(new Rect(270,485,350,48),PartyLeader?"함께 출발":"파티장의 출발을 기다리는 중",button))partyAction="start";GUI.enabled=true;}else{Text(270,475,720,"온라인 원정은 메뉴를 열어도 일시정지되지 않습니다.",small);if(GUI.Button(new Rect(270,520,350,48),"전투로 돌아가기",button))partyMenu=false;}
            if(GUI.Button(new Rect(645,520,350,48),"파티 나가기 · 마을로",button))LeaveParty(true);}
        // While connecting before a party exists, the status line shows a connecting message
        // instead of partyError.
        GUI.Label(new Rect(270,570,520,70),partyBusy&&!PartyActive?"서버에 연결하는 중…":partyError,new GUIStyle(small){wordWrap=true});
    }
    /// Heads-up display for the shared online adventure.
    void DrawPartyGame() {
        // The overlay's alpha is hurtFlash×.3, at most .15 just after a hit.
        if(hurtFlash>0)Panel(new Rect(0,0,1280,800),new Color(.7f,.05f,.02f,hurtFlash*.3f));
        Panel(new Rect(0,0,1280,78),new Color(.03f,.08f,.07f,.95f));
        Text(20,7,370,"파티 원정 · "+partyState.players.Length+"명 · "+partyState.floor+" / 3",title);
        Text(25,45,330,"초대 코드 "+partyState.code+" · 은빛 광산",small);
        var me=PartyMe;
        // Bars are measured against fixed maxima of 30 health and 100 mana, the shared gear
        // described in the menu.
        if(me!=null){OrnateBar(new Rect(400,12,285,23),me.hp/30f,new Color(.8f,.16f,.2f),"체력 "+me.hp+" / 30");OrnateBar(new Rect(400,43,285,21),me.mp/100f,new Color(.2f,.4f,.85f),"마나 "+Mathf.FloorToInt(me.mp)+" / 100");}
        Text(725,20,340,partyState.clear?"구역 정리 완료 · 개인 상자 열기":"몬스터 "+Array.FindAll(partyState.mobs,m=>m.hp>0).Length+"마리",label);
        if(GUI.Button(new Rect(1110,19,145,40),"파티 메뉴",button))partyMenu=true;
        // The rescue tag appears only when hp is exactly 0.
        foreach(var person in partyState.players){var p=CanvasPoint(new Vector2(person.x,person.y)+Vector2.up*1.2f);GUI.Label(new Rect(p.x-85,p.y-18,170,22),person.name+(person.hp==0?" · 구조 필요":""),new GUIStyle(small){alignment=TextAnchor.MiddleCenter});Panel(new Rect(p.x-30,p.y+7,60,5),new Color(.15f,.08f,.08f));Panel(new Rect(p.x-30,p.y+7,60*person.hp/30,5),mint);if(person.guard)GUI.Label(new Rect(p.x-35,p.y+17,70,22),"방어",new GUIStyle(small){alignment=TextAnchor.MiddleCenter});}
        // Health bars are hidden by the hideMonsterHealth setting, or when the point falls outside
        // the band between the top and bottom bars. Wind-up labels are drawn at the attack target.
        foreach(var mob in partyState.mobs){if(mob.hp<=0)continue;var p=CanvasPoint(new Vector2(mob.x,mob.y)+Vector2.up*1.5f);if(!progress.hideMonsterHealth&&p.x>30&&p.x<1250&&p.y>90&&p.y<710){Panel(new Rect(p.x-30,p.y,60,5),Color.black);Panel(new Rect(p.x-30,p.y,60f*mob.hp/mob.maxHp,5),ember);}if(mob.wind>0){var w=CanvasPoint(new Vector2(mob.tx,mob.ty));GUI.Label(new Rect(w.x-60,w.y-15,120,26),mob.kind==1?"투척 준비":mob.boss?"강타 준비":"공격 준비",new GUIStyle(label){alignment=TextAnchor.MiddleCenter,normal={textColor=new Color(1,.8f,.3f)}});}}
        foreach(var number in combatNumbers){var p=CanvasPoint(number.at);GUI.Label(new Rect(p.x-35,p.y-30,70,38),number.amount.ToString(),new GUIStyle(label){fontSize=25,alignment=TextAnchor.MiddleCenter});}
        Panel(new Rect(0,730,1280,70),new Color(.03f,.08f,.07f,.95f));
        // Footer priority: the error text first, then the downed hint, then the controls help.
        GUI.Label(new Rect(20,738,900,50),partyError.Length>0?partyError:me!=null&&me.hp<=0?"쓰러졌습니다. 동료가 가까이서 사용 버튼을 누르면 구조됩니다. 전원 쓰러지면 현재 층에서 재도전합니다.":"이동 · 공격 · 마법 · 회피는 기존 조작 / F 또는 LT 방어 / E 또는 A 구조·상자\n원정 마법은 번개 폭발 · 사거리 1–9 · 마나 25",new GUIStyle(small){wordWrap=true});
        // The next-floor button works only for the leader once all players have claimed. On floor
        // 3, any player who has claimed can finish and return to the village.
        if(partyState.clear){WorldLabel(new Vector2(35,2),me!=null&&me.claimed?"열린 개인 상자":"개인 보물상자 · 각자 무작위 보상");bool all=Array.TrueForAll(partyState.players,p=>p.claimed);GUI.enabled=PartyLeader&&all;if(partyState.floor<3){if(GUI.Button(new Rect(995,740,260,44),all?"다음 층으로":"모두 상자를 열어 주세요",button))partyAction="next";}else{GUI.enabled=me!=null&&me.claimed;if(GUI.Button(new Rect(995,740,260,44),"원정 완료 · 마을로",button))LeaveParty(true);}GUI.enabled=true;}
    }
    /// <summary>
    /// True only when no menu, overlay or editor is open; it gates both the quick-bar drawing and
    /// item use.
    /// </summary>
    private bool QuickVisible { get { return !mapEditing && !bookOpen && !marketOpen && !paused && !startScreen && !defeated && !buildingMenu && !conversationOpen && !storyOpen && !foodMenu && !growthMenu && !dungeonMenu && !forgeMenu; } }
    /// <summary>
    /// The else-if chain uses at most one slot per frame; R3 maps to slot 0 only.
    /// </summary>
    void PollQuickItems() { var kb=Keyboard.current;var pad=Gamepad.current;if((kb!=null&&kb.digit1Key.wasPressedThisFrame)||(pad!=null&&pad.rightStickButton.wasPressedThisFrame))UseQuickItem(0); else if(kb!=null&&kb.digit2Key.wasPressedThisFrame)UseQuickItem(1); else if(kb!=null&&kb.digit3Key.wasPressedThisFrame)UseQuickItem(2); }
    /// <summary>
    /// The .35 s cooldown starts before the checks, so rejected presses also start it. Slot 2 uses
    /// soup (+4) before berry meals (+2). Healing is capped: at health 9 of 12, a potion's +6
    /// restores 3, and the message shows +3.
    /// </summary>
    void UseQuickItem(int slot) { if(!QuickVisible||Time.unscaledTime<quickReady)return;quickReady=Time.unscaledTime+.35f;if(health>=GroveGrowth.MaxHealth(progress)){PickupMessage("체력이 가득 차 있습니다.");return;}int count=slot==0?progress.potions:slot==1?progress.herbs:progress.soups+progress.berryMeals;if(count<=0){PickupMessage("사용할 회복 아이템이 없습니다.");return;}int amount;string name;if(slot==0){progress.potions--;amount=6;name="회복 물약";}else if(slot==1){progress.herbs--;amount=1;name="약초";}else if(progress.soups>0){progress.soups--;amount=4;name="버섯 수프";}else{progress.berryMeals--;amount=2;name="열매 구이";}var previous=health;health=Mathf.Min(GroveGrowth.MaxHealth(progress),health+amount);sound.Play("drop_gem");PickupMessage(name+" 사용 · 체력 +"+(health-previous));Save();}
    /// <summary>
    /// Converts the bottom-left-origin mouse pixel to canvas space (flip y, subtract the offset,
    /// divide by the scale). The rect spans all three slots.
    /// </summary>
    bool PointerOnQuickBar() { var m=Mouse.current;if(m==null||!QuickVisible)return false;Vector2 p=m.position.ReadValue();return new Rect(536,751,210,48).Contains(new Vector2((p.x-CanvasOffset.x)/CanvasScale,(Screen.height-p.y-CanvasOffset.y)/CanvasScale)); }
    void DrawQuickItems() {
        if(!QuickVisible)return;
        // The third icon follows whichever food UseQuickItem would eat first.
        int[] icons={21,20,progress.soups>0?5:11};int[] counts={progress.potions,progress.herbs,progress.soups+progress.berryMeals};
        // Slots sit 70 units apart, each covered by an invisible button that calls UseQuickItem.
        for(int i=0;i<3;i++){Rect r=new Rect(538+i*70,754,66,44);GradeFrame(r,i==0?1:0,false,counts[i]>0);GUI.color=counts[i]>0?Color.white:new Color(1,1,1,.3f);GUI.DrawTexture(new Rect(r.x+5,r.y+9,26,26),hudIcons.Textures[icons[i]],ScaleMode.ScaleToFit);GUI.color=Color.white;GUIStyle st=new GUIStyle(small){fontSize=12};GUI.Label(new Rect(r.x+5,r.y+3,38,18),controls.UsingPad&&i==0?"R3":(i+1).ToString(),st);GUI.Label(new Rect(r.x+30,r.y+23,36,18),counts[i].ToString(),st);if(GUI.Button(r,GUIContent.none,GUIStyle.none))UseQuickItem(i);}
    }
    /// <summary>
    /// Pads older saves when stories are added, keeping existing counts.
    /// </summary>
    void EnsureResidentMemories(){if(progress.residentMemories==null){progress.residentMemories=new int[ResidentStories.Length];return;}if(progress.residentMemories.Length<ResidentStories.Length)Array.Resize(ref progress.residentMemories,ResidentStories.Length);}
    /// <summary>
    /// The episode is the stored count modulo the pool size. Pages are cloned, so the overrides
    /// below never change the shared ResidentStories.
    /// </summary>
    void BeginResidentStory(int id,string name,int portrait){EnsureResidentMemories();var pool=ResidentStories[id];int episode=progress.residentMemories[id]%pool.Length;var story=pool[episode];BeginConversation(name,"오늘은 어떤 이야기를 들려주실래요?",story.pages[0],portrait);residentStoryId=id;residentStoryPage=0;residentStoryPages=(string[])story.pages.Clone();residentStoryTitle=story.title;residentStoryRecorded=false;
        // Overrides page index 2, so these pools need at least three pages. Count parity picks
        // which visits get the text.
        if(id==4&&progress.missingHouseChapter>0&&progress.residentMemories[id]%2==1)residentStoryPages[2]="네가 발견한 기록은 따로 보관해 뒀어. 사라진 집에도 분명 살던 사람이 있었겠지. 그 이름을 함께 찾아보자.";
        if(id==9&&progress.questStage>=2&&progress.residentMemories[id]%2==0)residentStoryPages[2]="숲에서 날 구해 준 일, 잊지 않았어. 네가 돌아와 쉴 집을 오래도록 튼튼하게 만드는 게 내가 할 수 있는 보답이겠지.";
        if(id==11&&progress.totalHarvest>0&&progress.residentMemories[id]%2==0)residentStoryPages[2]="너도 벌써 수확을 해 봤구나. 네 손으로 기른 것을 보고 있으면 알게 될 거야. 이곳에도 내일이 있다는 걸.";}
    /// <summary>
    /// Advances the count once per conversation, wrapping at the pool length, then saves.
    /// </summary>
    void RecordResidentStory(){if(residentStoryId<0||residentStoryRecorded)return;EnsureResidentMemories();int next=(progress.residentMemories[residentStoryId]+1)%ResidentStories[residentStoryId].Length;progress.residentMemories[residentStoryId]=next;residentStoryRecorded=true;Save();}
    /// <summary>
    /// Step 0 shows the greeting first, then the pages follow. Past the last page the story is
    /// recorded and the conversation closes.
    /// </summary>
    void AdvanceResidentStory(){if(conversationStep==0){conversationStep=1;return;}if(residentStoryPage+1<residentStoryPages.Length){residentStoryPage++;return;}RecordResidentStory();conversationOpen=false;}
    /// True when an incoming hit lies within the shield's front arc.
    public static bool ShieldFaces(Vector2 facing,Vector2 incoming) {return incoming.sqrMagnitude>.001f&&Vector2.Dot(facing.normalized,incoming.normalized)>=.35f;}
}}
