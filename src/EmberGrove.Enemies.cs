/*
 * Runs the combat and interaction layer: hits on enemies with their rewards and loot, enemy sight,
 * chase and attack behaviour, player damage, the E-key interaction and its hint text, pickups,
 * saving and loading, and the HUD helpers. DamageEnemy feeds the drops list that Collect later
 * empties, and UpdateEnemies calls Hurt when a telegraphed strike lands. Interact and
 * InteractionHint test nearly the same places in nearly the same order, so the hint names the
 * action that a press triggers. Most progress changes end in Save, which writes the JSON of
 * progress to PlayerPrefs.
 */
using System.Net.Http;
using System.Text;
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Applies one hit and, when hp reaches zero or below, awards growth, saves, drops loot and
        /// removes the enemy. The enemy is removed from the list before the coin, weapon and armor
        /// drops, so enemies.Count == 0 in those checks means this was the last kill.
        /// </summary>
        void DamageEnemy(Enemy e, int damage, Vector2 direction, Color color)
        {
            // The floating number starts one unit above the enemy and lasts 0.8 seconds.
            combatNumbers.Add(new CombatNumber
                { at = e.position + Vector2.up, amount = damage, life = .8f });
            // A hit always makes the target aggressive, even from beyond its sight range.
            e.aggro = true;
            // Outside dungeons, a hit on species 1 or 2 alerts every enemy of the same colony, the
            // hit enemy included.
            if (!dungeon && (e.species == 1 || e.species == 2))
                foreach (Enemy n in enemies)
                    if (n.colony == e.colony) n.aggro = true;
            sound.Play("hit");
            e.hitTimer = .18f; e.hp -= damage;
            // Knockback is 0.65 units with weapon type 1 and 0.3 with any other type, along the
            // given direction.
            e.position += direction * (progress.weaponType == 1 ? .65f : .3f);
            SpawnImpact(e.position, color, progress.weaponType == 1 ? .65f : .4f,
                8);
            // Both timers use unscaled time, so hit-pause and shake still run out if timeScale
            // changes.
            hitPauseUntil = Time.unscaledTime + .035f;
            shakeUntil = Time.unscaledTime + .12f;
            // Enemies that survive leave here, so everything below happens exactly once per kill.
            if (e.hp > 0) return;
            RecordMonster(e);
            // Growth is 4, plus twice the dungeon family inside an area, plus 20 for bosses or 6
            // for rares. A rare kill in a family-2 area gives 4 + 4 + 6 = 14, and a boss at
            // dungeonArea 0 gives 4 + 20 = 24.
            int gained = GroveGrowth.Award(progress,
                4 + (dungeonArea > 0 ? GroveDungeons.Family(dungeonArea) * 2 : 0) +
                (e.boss ? 20 : e.rare ? 6 : 0));
            // The notice shows the returned count multiplied by the current pointsPerLevel rule.
            if (gained > 0)
            {
                Tell("레벨 " + progress.level + " 달성! 성장 포인트 +" +
                     (gained * GroveGameRules.Current.pointsPerLevel));
                SpawnImpact(position, new Color(1, .85f, .3f), 1.3f, 16);
            }
            Save();
            // Four drops go on a 2x2 grid 0.2 units around the body. i=0 at (-.2,-.2) and i=1 at
            // (.2,-.2) are food, with i=1 also a mushroom. i=2 and i=3 set neither flag, so
            // Collect counts them as wood. Their icons are 2, 10, 1 and 1.
            for (int i = 0; i < 4; i++)
            {
                Vector2 d = e.position + new Vector2((i % 2) * .4f - .2f,
                    (i / 2) * .4f - .2f);
                bool food = i < 2, mush = i == 1;
                drops.Add(new Drop
                {
                    position = d, food = food, mushroom = mush,
                    body = ItemDrop(mush ? 10 : food ? 2 : 1, d, Color.white)
                });
            }
            if (e.rare) DropRareReward(e.position, Random.value);
            Destroy(e.body); Destroy(e.warning); enemies.Remove(e);
            // Coins are 12 for a boss, 6 if evolved, 4 if heavy, else 2, with 2 more when rune 2
            // is socketed. A heavy kill with that rune drops 6.
            drops.Add(new Drop
            {
                position = e.position,
                coins = (e.boss ? 12 : e.evolved ? 6 : e.heavy ? 4 : 2) +
                    (GroveSockets.Rune(progress) == 2 ? 2 : 0),
                body = ItemDrop(9, e.position, Color.white)
            });
            // Because the enemy was removed above, a count of zero means this was the last kill,
            // so the room's final kill always drops a weapon. Any other kill drops one 20% of the
            // time.
            if (enemies.Count == 0 || Random.value < .2f)
            {
                // Random.Range with int bounds excludes the maximum, so the type is 0 to 3.
                int type = Random.Range(0, 4);
                // Only the last kill in room 3 outside a dungeon area gives tier 2. Every other
                // weapon drop, including all drops inside an area, is tier 1.
                int tier = dungeonArea > 0 ? 1 : room == 3 && enemies.Count == 0 ? 2 : 1;
                drops.Add(new Drop
                {
                    position = e.position + Vector2.up * .6f, weapon = tier,
                    weaponType = type, body = EquipmentDrop(type, tier, e.position + Vector2.up * .6f)
                });
            }
            if (enemies.Count == 0 || Random.value < .25f)
            {
                // Armor is tier 2 anywhere in room 3 while dungeonArea is 0, whether or not
                // enemies remain, and tier 1 otherwise.
                int armor = dungeonArea > 0 ? 1 : room == 3 ? 2 : 1;
                // The slot is 0 to 3, and EquipmentDrop gets 4 + slot so armor icons follow the
                // four weapon types.
                int slot = Random.Range(0, 4);
                Vector2 armorAt = e.position + Vector2.left * .6f;
                drops.Add(new Drop
                {
                    position = armorAt, armor = armor, armorSlot = slot,
                    body = EquipmentDrop(4 + slot, armor, armorAt)
                });
            }
            if (Random.value < .12f || e.boss)
            {
                // The tier is the dungeon family plus 1 for a boss, clamped to 1..4, and 1 outside
                // dungeons. A family-3 boss gives 4, and a family-4 boss gives 5, clamped to 4.
                int tier = Mathf.Clamp(dungeon ? GroveDungeons.Family(dungeonArea) +
                    (e.boss ? 1 : 0) : 1, 1, 4);
                Vector2 at = e.position + Vector2.right * .7f;
                drops.Add(new Drop { position = at, shield = tier,
                    body = ShieldDrop(at, tier) });
            }
            // The kind is 1 to 9. Collect turns 1, 2, 3 and 9 into ore, herbs, potions and
            // scrolls, and turns 4 to 8 into socket items 0 to 4.
            int kind = Random.Range(1, 10);
            Vector2 resourceAt = e.position + Vector2.down * .6f;
            drops.Add(new Drop
            {
                position = resourceAt, item = kind,
                body = ItemDrop(kind == 1 ? 19 : kind == 2 ? 20 : kind == 3 ? 21 :
                    kind == 4 ? 22 : kind == 5 ? 24 : kind == 6 ? 25 :
                    kind == 7 ? 23 : kind == 8 ? 26 : 27, resourceAt, Color.white)
            });
            // Clearing an area room goes to RewardDungeonRoom. Otherwise the last kill shows one
            // of two notices, chosen by whether the room-3 rescue quest is active.
            if (enemies.Count == 0 && dungeonArea > 0) RewardDungeonRoom();
            else if (enemies.Count == 0) Tell(room == 3 && progress.questStage == 1
                ? "적을 정리했어! 위쪽 목수에게 E를 눌러 구출해."
                : "숲을 정리했어! 장비를 줍고 오른쪽 문에서 E.");
        }

        /// <summary>
        /// Runs each frame for each enemy in three modes: patrol while not aggressive, a
        /// telegraphed windup that ends in a strike, and chase, flank or retreat. The list is not
        /// changed inside the loop, and a fatal Hurt returns at once.
        /// </summary>
        void UpdateEnemies(float dt)
        {
            foreach (var e in enemies)
            {
                float playerDistance = Vector2.Distance(e.position, position);
                // Sight range is 9 for bosses, 8 for rares and 6 otherwise.
                float sightRange = e.boss ? 9f : e.rare ? 8f : 6f;
                if (!e.aggro && playerDistance < sightRange)
                {
                    e.aggro = true;
                    // Here only species 1 spreads aggro to its colony, while a hit in DamageEnemy
                    // also spreads it for species 2.
                    if (!dungeon && e.species == 1)
                        foreach (var n in enemies) if (n.colony == e.colony) n.aggro = true;
                }
                // Aggro is leashed. It drops once the player is over 14 units away or the enemy
                // has strayed over 14 units from home.
                if (e.aggro && (playerDistance > 14f ||
                    Vector2.Distance(e.position, e.home) > 14f)) e.aggro = false;
                if (!e.aggro)
                {
                    // Calming down cancels any pending windup and hides its ground marker.
                    e.windup = 0; e.warning.SetActive(false);
                    // Idle enemies trace a small sine/cosine loop around home, 0.45 wide and 0.25
                    // tall. The species offsets the phase so mixed groups do not move in step.
                    Vector2 patrol = e.home + new Vector2(
                        Mathf.Sin(Time.time * .6f + e.species) * .45f,
                        Mathf.Cos(Time.time * .4f + e.species) * .25f);
                    e.position = WalkAround(e.position,
                        Vector2.MoveTowards(e.position, patrol, dt * 1.5f));
                    e.body.transform.position = e.position;
                    AnimateMonster(e, dt);
                    continue;
                }
                e.slowTime = Mathf.Max(0, e.slowTime - dt);
                e.cooldown -= dt;
                e.hitTimer = Mathf.Max(0f, e.hitTimer - dt);
                // While a windup counts down, the enemy holds still at 1.12 times its scale as a
                // telegraph, and the rest of the frame is skipped.
                if (e.windup > 0)
                {
                    e.windup -= dt;
                    e.body.transform.localScale = Vector3.one * EnemyScale(e) * 1.12f;
                    if (e.windup <= 0)
                    {
                        var rig = e.body.GetComponentInChildren<GroveLimbRig>();
                        if (rig != null)
                        {
                            // The rig style is 1 for ranged goblins, 2 for heavies and 0
                            // otherwise. The strike length matches strikeTimer below: 0.6, 0.65,
                            // 0.42 for kind 2, else 0.48.
                            rig.AttackStyle = IsRangedGoblin(e) ? 1 :
                                e.heavy ? 2 : 0;
                            rig.Strike(IsRangedGoblin(e) ? .6f :
                                e.heavy ? .65f : e.kind == 2 ? .42f : .48f);
                        }
                        e.strikeTimer = IsRangedGoblin(e) ? .6f :
                            e.heavy ? .65f : e.kind == 2 ? .42f : .48f;
                        // The strike aims at the point locked when the windup began, not at where
                        // the player is now.
                        e.attackDirection = (e.target - e.position).normalized;
                        MonsterAttackEffect(e);
                        // Non-boss kinds 0 and 2 lunge toward the target, by 1.1 and 1.7 units.
                        if (e.boss == false && (e.kind == 0 || e.kind == 2))
                            e.position = WalkAround(e.position,
                                Vector2.MoveTowards(e.position, e.target,
                                e.kind == 0 ? 1.1f : 1.7f));
                        e.body.transform.localScale = Vector3.one * EnemyScale(e);
                        e.warning.SetActive(false);
                        // The family-3 boss adds a flame disc and an optional fire sprite at the
                        // target, destroyed after 0.25 and 0.3 seconds.
                        if (e.boss && GroveDungeons.Family(dungeonArea) == 3)
                        {
                            Destroy(Shape("Dragon flame", disc, e.target,
                                Vector2.one * 2.5f, Color.clear, 180), .25f);
                            if (art.Campfire != null)
                                Destroy(Shape("Dragon fire", art.Campfire, e.target,
                                    Vector2.one * (1.8f / art.Campfire.bounds.size.y),
                                    Color.white, 181), .3f);
                        }
                        // Ranged goblins skip this melee check. It measures the player's distance
                        // from the locked target point, so leaving the marker dodges the strike.
                        // The radius is 1.7 for the family-1 boss, 1.25 for heavies and 0.9
                        // otherwise.
                        if (!IsRangedGoblin(e) && Vector2.Distance(position, e.target) <
                            (e.boss && GroveDungeons.Family(dungeonArea) == 1 ? 1.7f :
                             e.heavy ? 1.25f : .9f))
                        {
                            // Hurt can start the defeat, and the whole update stops then.
                            Hurt(e.position); if (defeated) return;
                        }
                        // The base cooldown is 2.3 for a boss, 1.7 heavy, 1.35 kind 0, 1.1 kind 2,
                        // 0.85 evolved, else 1, times AttackTempo.
                        e.cooldown = (e.boss ? 2.3f : e.heavy ? 1.7f : e.kind == 0 ? 1.35f :
                            e.kind == 2 ? 1.1f : e.evolved ? .85f : 1f) * AttackTempo;
                        // The family-2 boss follows its first strike with a second one aimed at
                        // the player's current spot after 0.55 seconds. The second strike finds
                        // chain at 1 and resets it, so the chain never grows past two.
                        if (e.boss && GroveDungeons.Family(dungeonArea) == 2 && e.chain == 0)
                        {
                            e.chain = 1; e.windup = .55f; e.target = position;
                            e.warning.transform.position = e.target;
                            e.warning.SetActive(true);
                        }
                        else e.chain = 0;
                    }
                    continue;
                }
                {
                    float d = Vector2.Distance(e.position, position);
                    // An attack starts when the player is within 5.5 for ranged goblins and the
                    // family-3 boss, 2.2 for kind 0, 2.8 for kind 2 and 1.2 otherwise, and only
                    // once the cooldown has run out.
                    if (d < (IsRangedGoblin(e) ? 5.5f : e.boss &&
                        GroveDungeons.Family(dungeonArea) == 3 ? 5.5f :
                        e.kind == 0 ? 2.2f : e.kind == 2 ? 2.8f : 1.2f) && e.cooldown <= 0f)
                    {
                        // The windup is 1.2 for a boss, 1 heavy, 0.4 kind 2, 0.8 kind 0, else
                        // 0.55. The boss test comes first, so a heavy boss uses 1.2.
                        e.windup = e.boss ? 1.2f : e.heavy ? 1f : e.kind == 2 ? .4f :
                            e.kind == 0 ? .8f : .55f;
                        e.target = position;
                        e.warning.transform.position = e.target;
                        e.warning.SetActive(true);
                    }
                    else if (IsRangedGoblin(e) && d < 3f && e.strikeTimer <= 0f)
                        e.position = WalkAround(e.position,
                            e.position + (e.position - position).normalized * dt * 1.8f);
                    else if (e.strikeTimer <= 0f && d > (IsRangedGoblin(e) ? 4.5f :
                        e.boss && GroveDungeons.Family(dungeonArea) == 3 ? 4f : .85f))
                        e.position = WalkAround(e.position, Vector2.MoveTowards(e.position,
                            !dungeon && e.species == 2 && d > 2.8f
                                ? position + Vector2.Perpendicular(
                                    (position - e.position).normalized) *
                                  ((e.colony % 2 == 0 ? 1 : -1) * 2f)
                                : position,
                            dt * (e.slowTime > 0 ? .45f : 1f) *
                            (e.evolved ? 1.2f : 1f) * (e.heavy ? 1f :
                                e.kind == 2 ? 2.8f : e.kind == 0 ? 1.2f : 2f)));
                }
                e.body.transform.position = e.position;
                AnimateMonster(e, dt);
            }
        }

        /// <summary>
        /// The checks run in order: invincibility frames, shield block, then an armor chance. Any
        /// of them ends the hit before knockback or health loss.
        /// </summary>
        void Hurt(Vector2 attacker)
        {
            if (invincible > 0) return;
            if (TryShieldBlock(attacker)) return;
            // The chance is chest times 0.08, plus 0.1 with gem 2. Chest 3 with gem 2 gives 0.34,
            // and a success grants half a second of invincibility.
            if (Random.value < progress.chest * .08f +
                (GroveSockets.Gem(progress) == 2 ? .1f : 0))
            { invincible = .5f; Tell("갑옷이 공격을 막았어!"); return; }
            // The player is pushed 0.4 units away from the attacker, through WalkAround.
            position = WalkAround(position, position + (position - attacker).normalized * .4f);
            player.transform.position = position;
            var rig = player.GetComponentInChildren<GroveLimbRig>();
            if (rig != null) rig.Flinch();
            // Difficulty 2 costs 2 health and the others 1. Invincibility lasts 1.6 seconds on
            // difficulty 0 and 1 otherwise, plus 0.1 per helmet level.
            health -= Difficulty == 2 ? 2 : 1;
            invincible = (Difficulty == 0 ? 1.6f : 1f) + progress.helmet * .1f;
            hurtFlash = .35f;
            shakeUntil = Time.unscaledTime + .18f;
            sound.Play("hurt");
            SpawnImpact(position, new Color(1, .65f, .35f), .3f, 6);
            if (health <= 0) BeginDefeat();
        }

        /// <summary>
        /// Returns the on-screen prompt for the nearest interaction in fixed priority order, or an
        /// empty string when there is none. Text later swaps the "E" key name for the configured
        /// key.
        /// </summary>
        string InteractionHint()
        {
            if (!dungeon && !insideHome &&
                Vector2.Distance(position, HomePoint) < 2f)
                return progress.personalHome <= 0 ? "내 집 터 · 건설 메뉴" :
                    "내 집 · 들어가기";
            // The record and rescue prompts change to a warning while enemies remain, matching the
            // refusals in Interact.
            if (dungeon && dungeonArea == 0 &&
                GroveStoryQuest.Missing(progress, room) && Near(-1f, 2.5f))
                return enemies.Count == 0 ? "E · 여신의 기록 조사" :
                    "기록을 조사하려면 적을 먼저 처치해";
            if (dungeon && dungeonArea == 0 && room == 3 &&
                progress.questStage == 1 && Near(5, 2.5f))
                return enemies.Count == 0 ? "E · 목수 구출" : "목수를 구하려면 적을 모두 처치해";
            if (!dungeon && NearVillage(-2, 2)) return "E · 주민 의뢰 이야기";
            if (!dungeon && NearVillage(5, -2.5f))
                return progress.forgeLevel != 0 ? "E · 장비 제작·강화" :
                    "E · 대장간 복구 (나무 12 · 동전 10)";
            if (Vector2.Distance(position, GatePoint) < 1.8f)
                return !dungeon ? "E · 탐험할 던전 선택" : DungeonExitOpen ?
                    (room >= 3 ? "E · 마을로 귀환" : "E · 다음 숲으로") :
                    "적을 모두 처치해야 문이 열려";
            if (AtKitchen)
                return "E · 요리와 주민 식사";
            if (!dungeon && Vector2.Distance(position, VillagePoint(0, -3)) < 2.4f)
                return progress.homes >= 3 ? "주민 오두막 3채 완성!"
                    : "E · 주민용 오두막 짓기 (나무 8, 내 집과 별도)";
            int house = NearbyHouse();
            if (house >= 0) return HouseNames[house] + " · 들어가기";
            int resident = NearbyResident();
            if (resident >= 0) return ResidentNames[resident] + " · 이야기";
            return "";
        }

        /// <summary>
        /// Handles the interact key. It tries actions from most to least specific and stops at the
        /// first match, so farm plots and the home point win over anything also in range.
        /// </summary>
        void Interact()
        {
            if (BacktrackDungeon()) return;
            int farm = NearbyPlot();
            if (farm >= 0) { FarmAction(farm, FarmNow); return; }
            if (!dungeon && Vector2.Distance(position, HomePoint) < 2f)
            {
                if (progress.personalHome > 0)
                    StartDoorEntry(-1);
                else EnterHome(0);
                return;
            }
            // Estate sites open the building menu first and then preselect the site.
            int site = NearEstateSite();
            if (site >= 0)
            {
                OpenBuilding();
                buildSelection = site;
                return;
            }
            if (TryEnterCottage()) return;
            if (ExploreInteract()) return;
            if (dungeon && dungeonArea == 0 &&
                GroveStoryQuest.Missing(progress, room) && Near(-1f, 2.5f))
            {
                // Collect is given whether the room is clear. A false result means enemies remain
                // and nothing is saved.
                if (!GroveStoryQuest.Collect(progress, room, enemies.Count == 0))
                { Tell("주변의 적을 먼저 처치해야 해."); return; }
                Save();
                // Records is indexed from zero, so room 1 reads Records[0].
                recordText = GroveStoryQuest.Records[room - 1];
                storyOpen = true; return;
            }
            if (dungeon && dungeonArea == 0 && room == 3 && progress.questStage == 1 && Near(5, 2.5f))
            {
                if (enemies.Count > 0) { Tell("아직 적이 남아 있어!"); return; }
                progress.questStage = 2;
                Save(); Tell("고마워! 마을로 돌아가 의뢰한 주민에게 알려줘."); return;
            }
            if (!dungeon && NearVillage(-2, 2))
            { TalkToLeader(); return; }
            if (!dungeon && NearVillage(0, 2))
            { OpenMarket(); return; }
            if (!dungeon && NearVillage(2, 2))
            { BeginResidentStory(12, "경비병", 4); return; }
            if (!dungeon && NearVillage(-6, -2))
            { BeginResidentStory(11, "농부", 5); return; }
            if (!dungeon && NearVillage(5, -2.5f))
            {
                // Once the forge is repaired, the key opens the forge menu with its selection
                // reset. Before that, it tries the repair.
                if (progress.forgeLevel > 0)
                { forgeMenu = true; dungeonChoice = 0; menuAxisHeld = true; dungeonMessage = ""; }
                else
                {
                    string result = GroveProgression.Forge(progress);
                    Vector2 returnTo = position;
                    // Village rebuilds the scene after the forge change, and the player's position
                    // is then put back so they stay at the forge.
                    Village();
                    position = returnTo;
                    Tell(result);
                }
                return;
            }
            if (TalkToResident()) return;
            if (Vector2.Distance(position, GatePoint) < 1.8f)
            {
                if (!dungeon)
                {
                    dungeonMenu = true; dungeonChoice = 0; menuAxisHeld = true;
                    dungeonMessage = "";
                }
                else if (DungeonExitOpen)
                {
                    // In an area-0 dungeon the exit is held back until the rescue and the story
                    // record are done, unless DungeonCleared is already set.
                    if (!DungeonCleared && dungeonArea == 0 && room == 3 && progress.questStage == 1)
                    { Tell("위쪽 목수를 먼저 구출해 줘! 가까이 가서 E."); return; }
                    if (!DungeonCleared && dungeonArea == 0 && GroveStoryQuest.Missing(progress, room))
                    { Tell("이 구역 위쪽의 여신 기록을 먼저 조사해 줘."); return; }
                    if (room < 3) TravelFloor(room + 1);
                    else
                    {
                        // Leaving the last room picks up every drop left lying around. ToArray
                        // gives a snapshot in case Collect changes the list.
                        foreach (var d in drops.ToArray()) Collect(d);
                        bool finishedArea = enemies.Count == 0;
                        if (finishedArea)
                        {
                            // Each cleared area sets its own bit, so area 2 sets the value 4. It
                            // is recorded only when no enemies remain.
                            progress.clearedDungeonAreas |=
                                1 << dungeonArea;
                            progress.expeditions++; Save();
                        }
                        Village();
                        Tell(progress.storyQuest == 2
                            ? "세 기록을 찾았어. 마을 위쪽 주민에게 보고해 줘."
                            : "탐험 완료! 주민에게 식사를 주고 오두막을 지어보자.");
                    }
                }
                return;
            }
            // Everything below is village-only, so dungeon presses that match nothing end here.
            if (dungeon) return;
            if (AtKitchen)
            { potBerries = potMushrooms = 0; foodMenu = true; kitchenMenu = true; foodSelection = 0; menuAxisHeld = true; foodMessage = "요리를 만들거나 주민에게 대접해 봐."; }
            else if (Vector2.Distance(position, VillagePoint(0, -3)) < 2.4f)
            {
                // Huts stop at three, and the key does nothing once they are built.
                if (progress.homes >= 3)
                    return;
                if (progress.wood < 8) Tell("오두막에는 나무 8개가 필요해.");
                else
                {
                    progress.wood -= 8; progress.homes++;
                    Village();
                    // Hut n sits at x = -5 + (n-1) * 2.8, which puts huts 1 to 3 at -5, -2.2 and
                    // 0.6. The player and camera move 2 units below the new hut.
                    Vector2 slot = VillagePoint(-5 + (progress.homes - 1) * 2.8f, -3);
                    position = slot + Vector2.down * 2f;
                    player.transform.position = position;
                    Camera.main.transform.position = new Vector3(position.x, position.y, -10f);
                    Tell("주민용 오두막 완성 · " + progress.homes + "/3 · 내 집은 마을 오른쪽 아래 집터에서 별도로 짓습니다.");
                }
            }
        }

        /// <summary>
        /// True when the player is within 1.6 units of the given world point.
        /// </summary>
        bool Near(float x, float y)
        { return Vector2.Distance(position, new Vector2(x, y)) < 1.6f; }

        /// <summary>
        /// With pixels-per-unit equal to the texture width, the sprite is one world unit wide
        /// before the 0.48 scale. The pivot is centred and the mesh is a full rectangle.
        /// </summary>
        GameObject EquipmentDrop(int type, int tier, Vector2 at)
        {
            Texture2D sheet = hudIcons.Equipment(type, tier);
            Sprite sprite = Sprite.Create(sheet,
                new Rect(0, 0, sheet.width, sheet.height), Vector2.one * .5f,
                sheet.width, 0, SpriteMeshType.FullRect);
            return Shape("Equipment drop", sprite, at, Vector2.one * .48f,
                Color.white, 150);
        }

        /// <summary>
        /// Builds the same way as EquipmentDrop, from the icon index, at 0.4 scale and with a tint.
        /// </summary>
        GameObject ItemDrop(int icon, Vector2 at, Color tint)
        {
            Texture2D sheet = hudIcons.Textures[icon];
            Sprite sprite = Sprite.Create(sheet, new Rect(0, 0, sheet.width,
                sheet.height), Vector2.one * .5f, sheet.width, 0,
                SpriteMeshType.FullRect);
            return Shape("Item drop", sprite, at, Vector2.one * .4f, tint, 150);
        }

        /// <summary>
        /// Applies a drop's reward by the first field set, in this order: shield, armor, item,
        /// weapon, coins, mushroom, food, wood. The mushroom drop also has food set but counts only
        /// as a mushroom, and a drop with no field set gives wood. Only equipment pickups save at
        /// once.
        /// </summary>
        void Collect(Drop d)
        {
            RecordPickup(d);
            if (d.shield > 0)
            { PickupMessage(GroveShieldItems.Loot(progress, d.shield)); Save(); }
            else if (d.armor > 0) { PickupMessage(GroveEquipment.LootArmor(progress, d.armorSlot, d.armor)); Save(); }
            else if (d.item > 0)
            {
                if (d.item == 1) progress.ore++;
                else if (d.item == 2) progress.herbs++;
                else if (d.item == 3) progress.potions++;
                else if (d.item == 9) progress.scrolls++;
                else GroveSockets.Add(progress, d.item - 4, 1);
            }
            else if (d.weapon > 0) { PickupMessage(GroveEquipment.LootWeapon(progress, d.weaponType, d.weapon)); Save(); }
            else if (d.coins > 0) progress.gold += d.coins;
            else if (d.mushroom) progress.mushrooms++;
            else if (d.food) progress.food++;
            else progress.wood++;
        }

        /// <summary>
        /// Notices stay for six seconds, and a new one replaces the old.
        /// </summary>
        void Tell(string message) { notice = message; noticeTime = 6f; }
        void Save()
        {
            // Combat preview never writes to the save.
            if (combatPreview) return;
            PlayerPrefs.SetString(ActiveSaveKey, JsonUtility.ToJson(progress));
            MarkCoopSave();
            PlayerPrefs.Save();
        }
        void Load()
        {
            // A read or parse failure, or a null result, falls back to a fresh Progress.
            try
            {
                if (PlayerPrefs.HasKey(SaveKey))
                    progress = JsonUtility.FromJson<Progress>(
                        PlayerPrefs.GetString(SaveKey)) ?? new Progress();
            }
            catch { progress = new Progress(); }
            GroveProgression.Normalize(progress);
            // Clamping after Normalize keeps the furniture array at exactly 6 slots, huts at 0..3
            // and hunger at 0..100, whatever the save held.
            if (progress.furniture == null || progress.furniture.Length != 6)
                progress.furniture = new int[6];
            progress.homes = Mathf.Clamp(progress.homes, 0, 3);
            progress.hunger = Mathf.Clamp(progress.hunger, 0f, 100f);
        }
        void OnApplicationQuit() { Save(); }
        void Styles()
        {
            // The styles are built once, on the first call, and reused afterwards.
            if (title != null) return;
            var decorativeSerif = Resources.Load<Font>("Fonts/NanumMyeongjo-ExtraBold");
            title = new GUIStyle(GUI.skin.label)
            {
                font = decorativeSerif != null ? decorativeSerif : font,
                fontSize = 30,
                fontStyle = FontStyle.Bold
            };
            label = new GUIStyle(GUI.skin.label) { font = font, fontSize = 19 };
            small = new GUIStyle(GUI.skin.label) { font = font, fontSize = 15 };
            button = new GUIStyle(GUI.skin.button) { font = font, fontSize = 18 };
            ApplyFantasyButtons();
            speech = new GUIStyle(GUI.skin.label)
            {
                font = font, fontSize = 17, wordWrap = true,
                alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(0, 0, 0, 0)
            };
            speech.normal.textColor = new Color(.18f, .22f, .2f);
            title.normal.textColor = cream; label.normal.textColor = cream;
            small.normal.textColor = new Color(.65f, .75f, .73f);
        }
        void Text(float x, float y, float width, string text, GUIStyle style)
        {
            // Hard-coded "E" prompts are rewritten to the configured interact label. The height is
            // fixed at 42 pixels.
            text = text.Replace("E ·", controls.InteractLabel + " ·")
                .Replace("E를", controls.InteractLabel + "를")
                .Replace("에서 E.", "에서 " + controls.InteractLabel + ".");
            GUI.Label(new Rect(x, y, width, 42), text, style);
        }
        /// <summary>
        /// Resets GUI.color to white afterwards so later GUI calls are not tinted.
        /// </summary>
        void Panel(Rect rect, Color color) { GUI.color = color; GUI.DrawTexture(rect, Texture2D.whiteTexture); GUI.color = Color.white; }
        void ResourceCounter(float x, int icon, string amount, string description, float y = 16f)
        {
            Rect area = new Rect(x, y, 140, 38);
            GUI.DrawTexture(new Rect(x, y, 38, 38), hudIcons.Textures[icon], ScaleMode.ScaleToFit, true);
            Text(x + 45, y + 6, 95, amount, label);
            // The description tooltip shows only while the mouse is over the 140 by 38 area.
            if (area.Contains(Event.current.mousePosition))
            {
                Panel(new Rect(x, y + 38, 110, 28), new Color(.13f, .19f, .2f, 1));
                GUI.Label(new Rect(x + 10, y + 42, 100, 24), description, small);
            }
        }

        void CompactResourceCounter(float x, int icon, string amount, string description)
        {
            GUI.DrawTexture(new Rect(x, 8, 25, 25), hudIcons.Textures[icon],
                ScaleMode.ScaleToFit, true);
            GUIStyle text = new GUIStyle(label) { alignment = TextAnchor.MiddleLeft,
                fontSize = 18 };
            // The font shrinks one step at a time from 18, down to no less than 10, until the
            // amount fits in 66 pixels. A new style is made on every call, so one shrink does not
            // carry over to the next counter.
            while (text.fontSize > 10 && text.CalcSize(
                new GUIContent(amount)).x > 66)
                text.fontSize--;
            GUI.Label(new Rect(x + 29, 8, 66, 25), amount, text);
            if (new Rect(x, 8, 98, 25).Contains(Event.current.mousePosition))
            {
                // The tooltip is clamped to x 1150, so its 120-pixel panel ends by 1270 on the
                // 1280-wide canvas.
                float left = Mathf.Min(x, 1150);
                Panel(new Rect(left, 37, 120, 27), new Color(.13f, .19f, .2f));
                GUI.Label(new Rect(left + 8, 39, 110, 24), description, small);
            }
        }
        /// <summary>
        /// Releases the HTTP client, the party, the UI, the ghost and every runtime-made sprite and
        /// object, skipping those that are null.
        /// </summary>
        void OnDestroy()
        {
            coopHttp.Dispose();
            DisposeParty(); DisposeFantasyUI(); ClearGhost();
            if (homeBackground != null) Destroy(homeBackground);
            foreach (Sprite sprite in furnitureSprites)
                if (sprite != null) Destroy(sprite);
            foreach (Sprite sprite in cropSprites)
                if (sprite != null) Destroy(sprite);
            if (heldWeaponSprite != null) Destroy(heldWeaponSprite);
            if (weaponTrail != null) Destroy(weaponTrail.gameObject);
            if (heldWeapon != null) Destroy(heldWeapon);
            if (heldShield != null) Destroy(heldShield);
            if (dungeonWallSprite != null) Destroy(dungeonWallSprite);
            if (shieldSprite != null) Destroy(shieldSprite);
            if (oreVeinSprite != null) Destroy(oreVeinSprite);
            if (openChestSprite != null) Destroy(openChestSprite);
            hudIcons?.Dispose();
        }

        float CanvasScale
        {
            // Fits the 1280x800 design canvas inside the screen. At 1920x1080 it gives min(1.5,
            // 1.35) = 1.35.
            get { return Mathf.Min(Screen.width / 1280f, Screen.height / 800f); }
        }

        Vector2 CanvasOffset
        {
            // Centres the scaled canvas. At 1920x1080 the offset is (96, 0).
            get { return new Vector2((Screen.width - 1280f * CanvasScale) / 2f,
                (Screen.height - 800f * CanvasScale) / 2f); }
        }
    }
}
