/*
 * Runs the trading-post menu, the field monster layout and animation, and the online party client,
 * all as methods on the shared game component that read and write the same progress record. Market
 * input goes from UpdateMarket or a DrawMarket button into MarketTrade, which changes progress and
 * then saves. Party traffic goes through PartySend: PartyConnect starts a session, PollParty
 * repeats about every tenth of a second while one is active, and LeaveParty ends it. A generation
 * counter makes replies that arrive after a leave or dispose get ignored.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
public sealed partial class EmberGrove : MonoBehaviour
{
    /// <summary>
    /// Two-step commission flow: the first call only accepts the current stage, and a later call
    /// pays out once CommissionReady reports the goal met, then moves to the next stage with
    /// acceptance cleared.
    /// </summary>
    void CommissionAction()
    {
        int stage = progress.commissionStage;
        // Once every commission is done, further calls do nothing.
        if (stage >= Commissions.Length) return;
        if (!progress.commissionAccepted)
        {
            progress.commissionAccepted = true;
            marketMessage = "의뢰를 수락했습니다. " + CommissionGoals[stage];
            Save();
            return;
        }
        if (!CommissionReady())
        {
            marketMessage = "아직 목표를 달성하지 못했습니다.";
            return;
        }
        // Coins and experience are both 15 plus 5 per stage, for example stage 3 gives 30. The
        // message below and the reward text in DrawMarket must use the same formula.
        progress.gold += 15 + stage * 5;
        progress.wood += 5;
        GroveGrowth.Award(progress, 15 + stage * 5);
        progress.commissionStage++;
        progress.commissionAccepted = false;
        Save();
        marketMessage = "보상 수령 · 동전 " + (15 + stage * 5) + " · 나무 5 · 경험치 " + (15 + stage * 5);
    }
    /// <summary>
    /// Item counts per tab: 8 supplies, 4 weapons, 1 commission, and 9 entries for the seed and
    /// crop tabs.
    /// </summary>
    int MarketCount { get { return marketTab == 0 ? 8 : marketTab == 2 ? 4 : marketTab == 4 ? 1 : 9; } }
    void OpenMarket()
    {
        marketOpen = true;
        marketTab = marketChoice = 0;
        marketMessage = "필요한 물품을 고르고 오른쪽에서 거래하세요.";
        // Counts the stick as held so a direction already pushed when the menu opens doesn't move
        // the selection at once.
        menuAxisHeld = true;
    }
    string MarketName(int i) { return marketTab==0 ? Supplies[i] : marketTab==1 ? CropNames[i] + " 씨앗 3개" : marketTab==2 ? GroveEquipment.Weapons[i] : CropNames[i]; }
    /// <summary>
    /// Indices 0 to 2 map to separate progress fields; higher indices use the produce array at the
    /// same index.
    /// </summary>
    int ProduceCount(int i) { return i==0 ? progress.food : i==1 ? progress.herbs : i==2 ? progress.mushrooms : progress.produce[i]; }
    /// <summary>
    /// The first five supplies are always sold; supply 5 needs bit 0 of dungeonClears, 6 needs bit
    /// 1 and 7 needs bit 2.
    /// </summary>
    bool SupplyUnlocked(int i) { return i < 5 || (progress.dungeonClears & (1 << (i - 5))) != 0; }
    void MarketTrade()
    {
        int i = marketChoice;
        // The commission tab hands off to CommissionAction, which saves on its own, so this path
        // skips the coin sound.
        if (marketTab==4) { CommissionAction(); return; }
        if (marketTab<=1)
        {
            // Seeds cost a flat 3 coins for a bundle of 3; supplies use their own table price.
            int cost = marketTab==0 ? SupplyCosts[i] : 3;
            if (marketTab==0 && !SupplyUnlocked(i)) { marketMessage="해당 재료 던전을 먼저 완주하세요."; return; }
            if (progress.gold < cost) { marketMessage="동전이 부족합니다."; return; }
            progress.gold -= cost;
            if (marketTab==1) progress.seeds[i]+=3;
            else switch(i)
            {
                case 0: progress.wood+=5; break; case 1: progress.ore+=3; break; case 2: progress.herbs+=3; break;
                case 3: progress.potions++; break; case 4: progress.scrolls++; break;
                case 5: progress.mithril+=2; break; case 6: progress.orichalcum+=2; break; case 7: progress.adamantium+=2; break;
            }
            marketMessage=MarketName(i)+" 구매 완료";
        }
        else if(marketTab==2)
        {
            int tier=GroveEquipment.Tier(progress,i);
            // Tier 0 counts as the base weapon, so it and the equipped weapon can never be sold.
            if(tier==0||i==progress.weaponType){marketMessage="장착 중인 무기와 기본 무기는 판매할 수 없습니다.";return;}
            if(progress.enchants[i]>0||progress.socketGems[i]>0||progress.socketRunes[i]>0){marketMessage="강화나 보석·룬이 적용된 무기는 보호되어 판매되지 않습니다.";return;}
            // The refund grows with tier, for example tier 2 gives 8*2+4 = 20 coins. The price in
            // DrawMarket uses the same formula.
            int refund=8*tier+4;
            // Selling resets that weapon's tier to 0, which also blocks selling it again.
            switch(i){case 0:progress.swordTier=0;break;case 1:progress.axeTier=0;break;case 2:progress.spearTier=0;break;case 3:progress.daggerTier=0;break;}
            progress.gold+=refund;
            marketMessage="무기 판매 완료 · 동전 +"+refund;
        }
        else
        {
            if(ProduceCount(i)<1){marketMessage="판매할 작물이 없습니다.";return;}
            // Removes one unit from the same field that ProduceCount read.
            if(i==0)progress.food--;else if(i==1)progress.herbs--;else if(i==2)progress.mushrooms--;else progress.produce[i]--;
            progress.gold+=CropPrice[i];
            marketMessage=CropNames[i]+" 1개 판매 · 동전 +"+CropPrice[i];
        }
        // Every early return above leaves progress untouched, so only finished trades save and
        // play the sound.
        Save();sound.Play("drop_coin");
    }
    void UpdateMarket()
    {
        if(controls.Cancel||controls.Pause||controls.Inventory){marketOpen=false;return;}
        // Tabs cycle 0 to 4 and wrap back to 0; the selection resets because tabs have different
        // item counts.
        if(controls.NextSpell){marketTab=(marketTab+1)%5;marketChoice=0;menuAxisHeld=true;}
        // The stick must fall below 0.3 before a new step is accepted, and a step needs more than
        // 0.6, so one push moves one cell.
        Vector2 axis=controls.Move;if(axis.magnitude<.3f)menuAxisHeld=false;
        if(axis.magnitude>.6f&&!menuAxisHeld)
        {
            // Cells form a grid three wide: horizontal input moves one cell and vertical moves one
            // row of three, with up being negative.
            int step = Mathf.Abs(axis.x) > Mathf.Abs(axis.y) ? (axis.x > 0 ? 1 : -1) : (axis.y > 0 ? -3 : 3);
            // Adding three times the count keeps the sum non-negative before the modulo, for
            // example 8 items, choice 1, up: (1 - 3 + 24) % 8 = 6.
            marketChoice = (marketChoice + step + MarketCount * 3) % MarketCount; menuAxisHeld = true;
        }
        if(controls.Confirm||controls.Interact)MarketTrade();
    }
    void DrawMarket()
    {
        Panel(new Rect(0,76,1280,676),new Color(.01f,.02f,.03f,.70f));
        WorldPlaque(new Rect(100,116,1080,570));
        Text(130,134,760,"여행자의 교역소",title); Text(930,143,210,"동전 "+progress.gold.ToString(),label);
        // Clicking a tab also clears the message, unlike switching with the controller.
        for(int i=0;i<5;i++) if(GUI.Button(new Rect(130+i*202,195,194,38),(marketTab==i?"• ":"")+MarketTabs[i],button)){marketTab=i;marketChoice=0;marketMessage="";}
        if(marketTab==4)
        {
            int stage=progress.commissionStage;
            Text(150,270,900,stage>=Commissions.Length?"개척 의뢰를 모두 마쳤습니다!":(stage+1)+" / "+Commissions.Length+" · "+Commissions[stage],title);
            if(stage<Commissions.Length)
            {
                Text(150,330,850,CommissionGoals[stage],label);
                Text(150,385,850,"보상: 동전 "+(15+stage*5)+" · 나무 5 · 경험치 "+(15+stage*5),small);
                // One button serves both steps, and its label follows the same accepted and ready
                // checks as CommissionAction.
                if(GUI.Button(new Rect(150,453,500,45),!progress.commissionAccepted?"의뢰 수락":(CommissionReady()?"보상 받기":"목표 진행 중"),button))CommissionAction();
                // Dropping a commission only clears acceptance; the stage stays, so the same goal
                // comes back.
                if(progress.commissionAccepted&&GUI.Button(new Rect(670,453,180,45),"나중에 하기",button)){progress.commissionAccepted=false;Save();}
            }
        }
        else
        {
            for(int i=0;i<MarketCount;i++)
            {
                // Cells are laid out three per row, 202 pixels apart across and 100 down, so item
                // 4 sits at column 1, row 1: x 332, y 357.
                Rect r=new Rect(130+(i%3)*202,257+(i/3)*100,190,88); WorldPlaque(r);
                int icon = marketTab==0 ? new[] {1,19,20,21,23,19,19,19}[i] : marketTab==2 ? 12+i : marketTab==1 ? 20 : 2;
                // Seeds and crops share the crop icon indexed by position; other tabs draw a
                // texture.
                if(marketTab==1 || marketTab==3) DrawCropIcon(new Rect(r.x+8,r.y+8,40,49),i);
                else GUI.DrawTexture(new Rect(r.x+8,r.y+12,42,42),marketTab==2 ? hudIcons.Equipment(i,GroveEquipment.Tier(progress,i)) : hudIcons.Textures[icon],ScaleMode.ScaleToFit);
                Text(r.x+54,r.y+12,130,MarketName(i),new GUIStyle(small){fontSize=13});
                Text(r.x+12,r.y+57,172,marketTab==0?SupplyCosts[i]+" 동전"+(SupplyUnlocked(i)?"":" · 잠김"):
                    marketTab==1?"보유 "+progress.seeds[i]:marketTab==2?GroveEquipment.Material(GroveEquipment.Tier(progress,i)):"보유 "+ProduceCount(i),new GUIStyle(small){fontSize=12});
                if(i==marketChoice)Panel(new Rect(r.x,r.y,3,r.height),mint);
                // An invisible button over the cell only selects it; trading needs the side button
                // or the confirm input.
                if(GUI.Button(r,GUIContent.none,GUIStyle.none))marketChoice=i;
            }
            int selected=marketChoice;

            WorldPlaque(new Rect(760,257,390,296)); Text(782,278,340,MarketName(selected),new GUIStyle(title){fontSize=23});
            string detail = marketTab==0?"제작과 모험에 쓰는 재료입니다.":
                marketTab==1?"성장 "+CropSeconds[selected]+"초 · 수확 후 씨앗 반환\n"+(selected==5||selected==6?"물을 주면 다시 수확할 수 있습니다.":"수확 후 다시 심을 수 있습니다."):
                marketTab==2?"장착·강화·소켓 무기는 판매 보호\n판매한 무기는 소지품에서 사라집니다.":"보유한 작물을 한 개씩 판매합니다.";
            GUI.Label(new Rect(782,332,340,115),detail,new GUIStyle(label){fontSize=16,wordWrap=true});
            // Same price rules as MarketTrade, including the tier-based weapon refund.
            int price = marketTab==0?SupplyCosts[selected]:marketTab==1?3:marketTab==2?8*GroveEquipment.Tier(progress,selected)+4:CropPrice[selected];
            if(GUI.Button(new Rect(782,481,340,48),(marketTab<2?"구매 · ":"판매 · ")+price+" 동전",button))MarketTrade();
        }
        Text(132,585,980,marketMessage,new GUIStyle(label){fontSize=16,wordWrap=true});
        Text(132,643,780,"방향키 선택 · R / LB 분류 변경 · E / A 거래 · ESC / B 닫기",small);
        if(GUI.Button(new Rect(1000,631,145,36),"닫기",button))marketOpen=false;
    }
    /// <summary>
    /// Poses the child Artwork object each frame, applying offset and rotation to it, while pose
    /// stretch and overall scale go on the body transform.
    /// </summary>
    void AnimateMonster(Enemy e, float dt)
    {
        // Monsters without an Artwork child only get their strike timer counted down.
        e.strikeTimer = Mathf.Max(0,e.strikeTimer-dt); Transform art=e.body.transform.Find("Artwork"); if(art==null)return;
        float scale=EnemyScale(e); float rotation=0; Vector2 offset=Vector2.up*-.38f; Vector2 pose=Vector2.one;
        bool wind=e.windup>0;
        GroveLimbRig limbs = art.GetComponent<GroveLimbRig>();
        // Preparation rises as windup falls, for example windup 0.25 gives 0.75, and is 0 outside
        // a windup.
        if(limbs != null) limbs.Preparation = wind ? Mathf.Clamp01(1 - e.windup) : 0;
        var sprite=art.GetComponent<SpriteRenderer>();
        // Enemies in dungeon areas above 3 get 30 percent of that area's tint.
        Color baseColor = dungeonArea>3?Color.Lerp(Color.white,GroveDungeons.Tint(dungeonArea),.30f):Color.white;
        sprite.color=wind?Color.Lerp(baseColor,new Color(1f,.65f,.25f),.3f+Mathf.Sin(Time.time*12)*.15f):
            e.hitTimer>0?new Color(1,.55f,.35f):baseColor;
        // hit goes from 1 down to 0 as hitTimer runs out over 0.18 seconds, for example 0.09 left
        // gives 0.5.
        float hit=e.hitTimer/.18f;
        float clipDuration = IsRangedGoblin(e) ? .6f:e.heavy?.65f:e.kind==2?.42f:.48f;
        // strike follows half a sine wave over the clip, so it is 0 at both ends and 1 halfway,
        // for example 0.3 seconds left of a 0.6 clip gives 1.
        float strike=Mathf.Sin(Mathf.Clamp01(e.strikeTimer/clipDuration)*Mathf.PI);
        // The bat and mimic rules apply only to dungeon-spawned enemies, not map-placed ones.
        bool dungeonBat=dungeonArea>0&&!e.mapSpawned&&e.species==7,dungeonMimic=dungeonArea>0&&!e.mapSpawned&&e.species==3;
        bool boss=e.boss;
        bool dragonBoss=boss && GroveDungeons.Family(dungeonArea)==3;
        // side is +1 when the target is to the right, so wind-ups lean away from the target and
        // strikes lean toward it.
        float side=(e.target.x>=e.position.x?1:-1);
        // Windup takes priority over a running strike, and idle motion plays only when neither is
        // active; within each phase the first matching branch wins.
        if(wind)
        {
            if(IsRangedGoblin(e))
            {
                rotation=-side*32; offset.x-=side*.22f; pose=new Vector2(.92f,1.08f);
            }
            else if(e.heavy)
            {
                offset.y+=.20f; rotation=-side*12; pose=new Vector2(.90f,1.15f);
            }
            else if(e.kind==0||dungeonMimic)
            {
                pose=new Vector2(1.18f,.78f); offset.y-=.08f;
            }
            else if(dungeonBat)
            {
                offset.y+=.45f; rotation=-side*15;
            }
            else if(boss)
            {
                offset.y+=dragonBoss?.18f:.28f; rotation=-side*12;
            }
            else
            {
                rotation=-side*22; offset.x-=side*.12f;
            }
        }
        else if(e.strikeTimer>0)
        {
            if(IsRangedGoblin(e))
            {
                offset.x+=side*.28f*strike; rotation=side*42*strike; pose=new Vector2(1.10f,.95f);
            }
            else if(e.heavy)
            {
                offset.y-=.22f*strike; pose=new Vector2(1+.25f*strike,1-.22f*strike); rotation=side*12*strike;
            }
            else if(e.kind==0)
            {
                pose=new Vector2(1-.18f*strike,1+.25f*strike);
                offset+=e.attackDirection*strike*.45f; offset.y+=strike*.35f;
            }
            else if(dungeonMimic)
            {
                pose=new Vector2(1+.20f*strike,1-.16f*strike); rotation=side*strike*18;
                offset+=e.attackDirection*.35f*strike;
            }
            else if(dungeonBat||e.kind==2)
            {
                offset+=e.attackDirection*.6f*strike; rotation=side*strike*28;
            }
            else if(boss)
            {
                pose=new Vector2(1+.15f*strike,1-.15f*strike); rotation=side*strike*(dragonBoss?10:20); offset+=e.attackDirection*.2f*strike;
            }
            else
            {
                offset+=e.attackDirection*.45f*strike; rotation=side*strike*30;
            }
        }
        else
        {
            if(dungeonBat||dragonBoss)
                offset.y+=.10f+Mathf.Sin(Time.time*7+e.species)*.09f;
            else if(e.kind==0)
            {
                float wobble=Mathf.Sin(Time.time*5+e.species); pose=new Vector2(1+wobble*.035f,1-wobble*.035f);
            }
        }
        // Knockback is added after every branch, pushing against the attack direction and tilting
        // up to 12 degrees while hit is above 0.
        offset.x-=e.attackDirection.x*hit*.12f; rotation+=hit*12;
        art.localPosition=offset; art.localRotation=Quaternion.Euler(0,0,rotation);
        e.body.transform.localScale=new Vector3(scale*pose.x,scale*pose.y,1);
    }
    /// <summary>
    /// The farm covers x from 10 to 23 and y from -21 to -10.
    /// </summary>
    static bool FarmGround(Vector2 at) { return new Rect(10,-21,13,11).Contains(at); }
    bool WildField { get { return !FarmGround(position)&&!insideHome&&!dungeon&&
        (Mathf.Abs(position.x)>23||Mathf.Abs(position.y)>15); } }
    string WorldRegion { get {
        // Checks run in order, so the farm wins over everything and the north and south bands win
        // over east and west, for example (30, 20) counts as the ridge.
        if(FarmGround(position))return "내 농장"; if(position.y>18)return "별빛 능선";
        if(position.y<-18)return "안개 골짜기"; if(position.x>23)return "동쪽 야생림";
        if(position.x<-23)return "서쪽 고목 숲"; return "담 안의 피난 마을"; } }
    void BuildOpenWorld()
    {
        BuildVillageBoundary();
        // Entry 0 is skipped; each other entrance gets a prop, a discovery and two trees.
        for (int i = 1; i < DungeonEntrances.Length; i++)
        {
            Vector2 door = DungeonEntrances[i];
            ArtProp(7, door - Vector2.up * .7f, 2.4f);
            discoveries.Add(new Discovery {at=door,name=GroveDungeons.Names[i]+" 입구",kind=6,bit=i+3,area=i});
            Tree(door + new Vector2(-3,2)); Tree(door + new Vector2(3,2));
        }
        // Eight groups use entrances 1 to 8, so DungeonEntrances needs at least nine entries;
        // species cycles 0 to 3 twice.
        for (int group = 0; group < 8; group++)
        {
            int species = group % 4;
            int kind = species;
            // Group sizes by species are 4, 5, 3 and 2.
            int count = species == 0 ? 4 : (species == 1 ? 5 : (species == 2 ? 3 : 2));
            Vector2 center = DungeonEntrances[group + 1] + new Vector2(-5, -4);
            DressHabitat(center, species, group);
            if (species==1)
            {
                ArtProp(5, center + new Vector2(-2,1), 2.1f);
                ArtProp(5, center + new Vector2( 2,1), 2.1f);
                // The sorting order drops as y rises, so objects further down the screen draw in
                // front.
                if(art.Campfire!=null) Decor(art.Campfire,center,Vector2.one*(.9f/art.Campfire.bounds.size.y),Color.white,100-Mathf.RoundToInt(center.y*10));
            }
            for (int k = 0; k < count; k++)
            {
                // Members are spaced evenly around the centre, for example five members sit 72
                // degrees apart.
                float angle = k * Mathf.PI * 2 / count;
                Vector2 patrol = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (species==0?3.5f:2.2f);
                // Only the last member of a group can be rare, with a 35 percent chance, and it
                // gets 4 extra hit points.
                bool rare = k == count - 1 && UnityEngine.Random.value < .35f;
                Enemy e = new Enemy { spawnSlot=k, position=patrol, home=patrol, colony=group, kind=kind, species=species,
                    rare=rare, evolved=rare, heavy=kind==3, hp=kind==3?9:kind==0?3:5, cooldown=1+k*.3f };
                if(rare)e.hp+=4;
                // maxHp is set after the rare bonus so it includes it.
                e.maxHp=e.hp;
                e.body = Character(new[]{"Slime","Goblin","Shadow wolf","Stone golem"}[species], patrol, Color.white, false);
                if(rare) ApplyEvolution(e);
                e.body.transform.localScale = Vector3.one * EnemyScale(e);
                e.warning = Shape("Field attack preparation", disc, patrol, Vector2.one, Color.clear, 5);
                e.warning.SetActive(false);
                enemies.Add(e);
            }
            // Registration has to follow the adds because the group's members are collected from
            // the enemies list by colony.
            RegisterMonsterRegion("region:"+group, 7 + species, center, enemies.FindAll(e => e.colony==group).ToArray());
        }
    }
    GameObject CreateOreVein(Vector2 at)
    {
        Texture2D texture=Resources.Load<Texture2D>("Art/ore-vein");
        // With the texture missing no vein is made and callers get null.
        if(texture==null) return null;
        // The sprite is built once and cached; its pivot sits low on the image.
        if(oreVeinSprite==null) oreVeinSprite=Sprite.Create(texture,new Rect(0,0,texture.width,texture.height),new Vector2(.5f,.2f),100);
        // Scaled so the vein is 1.9 units wide whatever the texture size.
        GameObject vein=Shape("Mineable ore vein",oreVeinSprite,at,Vector2.one*(1.9f/oreVeinSprite.bounds.size.x),Color.white,102-Mathf.RoundToInt(at.y*10));
        vein.AddComponent<GroveOreVein>().Initialize(vein.GetComponent<SpriteRenderer>(),GroveDungeons.Family(dungeonArea));
        return vein;
    }

    bool PartyActive { get { return partyState != null; } }
    bool PartyPlaying { get { return PartyActive && partyState.floor>0; } }
    /// <summary>
    /// Null when there is no state or player list, or when no player matches the local id.
    /// </summary>
    PartyPerson PartyMe { get { return partyState?.players==null ? null : Array.Find(partyState.players,p => p.id==partyState.you); } }
    bool PartyLeader { get { return PartyActive && partyState.you==partyState.leader; } }
    void OpenParty()
    {
        // Parties can only be formed in the open world, not in a dungeon, at home or while editing
        // the map.
        if(dungeon||insideHome||mapEditing) { Tell("마을 밖으로 나와 파티를 만들어 주세요."); return; }
        partyMenu=true; partyError="";
        partyName=PlayerPrefs.GetString("Yubelonia.PartyName","모험가");
    }
    /// <summary>
    /// Bumping the generation first makes any reply still in flight get dropped.
    /// </summary>
    void DisposeParty() { partyGeneration++; partyHttp.Dispose(); }

    async void PartyConnect(string op)
    {
        // partyBusy allows one request at a time, shared with PollParty.
        if(partyBusy) return;
        partyBusy=true;partyError="";
        // The generation is captured so a reply arriving after a leave doesn't reopen the session.
        int generation=partyGeneration;
        try
        {
            // Join codes are trimmed and upper-cased so typed case and spacing don't matter.
            PartyState state=await PartySend(new PartyRequest {op=op,name=partyName,code=partyCode.Trim().ToUpperInvariant()});
            if(generation!=partyGeneration)return;
            if(!state.ok){partyError=state.error;return;}
            partyState=state;
            partyHttp.DefaultRequestHeaders.UserAgent.ParseAdd("Yubelonia/0.9.3");
            // Sequence and epoch start over for the new session, and a next-poll time of 0 means
            // polling can start right away.
            partySeq=0;partyEpoch=-1;partyLastGood=Time.unscaledTime;partyNextPoll=0;
            PlayerPrefs.SetString("Yubelonia.PartyName",partyName);
            ApplyPartyState(state);
        }
        catch(Exception){if(generation==partyGeneration)partyError="서버에 연결하지 못했습니다. 인터넷 연결을 확인하고 다시 시도해 주세요.";}
        finally{if(generation==partyGeneration)partyBusy=false;}
    }
    async System.Threading.Tasks.Task<PartyState> PartySend(PartyRequest input)
    {
        // The endpoint can be set through an environment variable.
        using(StringContent body=new StringContent(JsonUtility.ToJson(input),Encoding.UTF8,"application/json"))
        using(HttpResponseMessage response=await partyHttp.PostAsync(Environment.GetEnvironmentVariable("EMBERGROVE_PARTY_URL")??"https://party.example/yubelonia/api/party",body))
        {
            string raw=await response.Content.ReadAsStringAsync();
            // Replies over 200,000 characters or ones that don't parse throw, and callers treat
            // that the same as a network failure.
            if(raw.Length>200000) throw new Exception("Oversized state");
            PartyState state=JsonUtility.FromJson<PartyState>(raw);
            if(state==null) throw new Exception("Missing state");
            return state;
        }
    }

    async void PollParty()
    {
        if(partyBusy||!PartyActive) return;
        partyBusy=true;
        int generation=partyGeneration;
        // Movement is sent as zero while the party menu is open.
        Vector2 move=partyMenu?Vector2.zero:controls.Move;
        Gamepad pad=Gamepad.current;
        Keyboard keys=Keyboard.current;
        // Each poll sends an increasing sequence number together with the current input.
        PartyRequest request=new PartyRequest{op="poll",code=partyState.code,token=partyState.token,seq=++partySeq,
            epoch=partyState.epoch,dx=move.x,dy=move.y,fx=facing.x,fy=facing.y,attack=partyAttack,spell=partySpell,
            dodge=partyDodge,tx=partyAim.x,ty=partyAim.y,
            guard=!partyMenu&&(keys!=null&&keys.fKey.isPressed||(pad!=null&&pad.leftTrigger.ReadValue()>.5f)),
            action=partyAction};
        // One-shot actions are cleared as soon as they are packed, so each press is sent once and
        // is not resent if this request fails.
        partyAttack=partySpell=partyDodge=false;partyAction="";
        try
        {
            PartyState state=await PartySend(request);
            if(generation!=partyGeneration)return;
            if(!state.ok){partyError=state.error;LeaveParty(false);return;}
            partyLastGood=Time.unscaledTime;partyError="";ApplyPartyState(state);
        }
        catch(Exception){if(generation==partyGeneration){partyError="연결을 다시 시도하고 있어요…";if(Time.unscaledTime-partyLastGood>20){partyError="연결이 끊어져 마을로 돌아왔습니다. 받은 보상은 저장되었습니다.";LeaveParty(false);}}}
        finally{if(generation==partyGeneration){partyBusy=false;partyNextPoll=Time.unscaledTime+.10f;}}
    }

    async void LeaveParty(bool notify=true)
    {
        // The old state is kept so the leave message can still carry its code and token after
        // local state is cleared.
        PartyState old=partyState;
        // The generation bump makes pending replies be ignored, which is why busy is cleared here
        // directly.
        partyGeneration++;partyBusy=false;
        partyState=null;partyEpoch=-1;partyAttack=partySpell=partyDodge=false;partyAction="";
        ClearPartyVisuals();partyMenu=true;guarding=false;
        if(heldShield!=null)heldShield.SetActive(false);
        Village();
        if(notify&&old!=null)
        {
            // Failures of the leave message are ignored; the local exit has already happened.
            try{await PartySend(new PartyRequest{op="leave",code=old.code,token=old.token});}
            catch(Exception){}
        }
    }

    void ClearPartyVisuals()
    {
        // Entries may already be destroyed, so null ones are skipped before the dictionaries are
        // cleared.
        foreach(GameObject o in partyPeople.Values) if(o!=null)Destroy(o);
        foreach(GameObject o in partyMonsters.Values) if(o!=null)Destroy(o);
        foreach(GameObject o in partyProjectiles.Values) if(o!=null)Destroy(o);
        partyPeople.Clear();partyMonsters.Clear();partyProjectiles.Clear();
        partySwings.Clear();partyMagics.Clear();partyMobHealth.Clear();partyWinding.Clear();
        if(partyChest!=null)Destroy(partyChest);partyChest=null;
    }
    void ApplyPartyReward(PartyReward reward)
    {
        // Rewards with a missing or over-long id, or any amount outside its range, are dropped
        // whole with nothing applied.
        if(reward==null||string.IsNullOrEmpty(reward.id)||reward.id.Length>100||reward.gold<0||reward.gold>100||
           reward.ore<0||reward.ore>10||reward.xp<0||reward.xp>100||reward.gem<0||reward.gem>2)return;
        if(progress.partyRewardIds==null)progress.partyRewardIds=new List<string>();
        // Ids are stored in progress and saved, so the same reward is never applied twice.
        if(progress.partyRewardIds.Contains(reward.id))return;
        progress.partyRewardIds.Add(reward.id);
        progress.gold+=reward.gold;progress.ore+=reward.ore;
        // gem 0 gives a ruby, 1 a sapphire and 2 an emerald; the check above limits it to these
        // three.
        if(reward.gem==0)progress.rubies++;else if(reward.gem==1)progress.sapphires++;else progress.emeralds++;
        GroveGrowth.Award(progress,reward.xp);Save();
        partyError="개인 보상 · 동전 "+reward.gold+" · 철광석 "+reward.ore+" · "+(new[]{"루비","사파이어","에메랄드"})[reward.gem]+" 1";
        sound.Play("coin");
    }
}
}
