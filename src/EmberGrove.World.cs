/*
 * Builds the game's scenes. Start creates the generated sprites, the art and the audio, then the
 * player, loads the save, and finally builds the village. Village and EnterRoom each call
 * ClearWorld first and then rebuild terrain, props, characters and enemies before placing the
 * player and the camera. Every object they make goes into a list that ClearWorld destroys and
 * empties on the next rebuild. Characters are root objects carrying a GroveCharacterVisual, with a
 * child sprite picked by name from the GroveArt tables.
 */
using System;
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// Body names of the four field species; the index is the species and the art slot in
        /// GroveArt.Monsters.
        /// </summary>
        private static readonly string[] MonsterBodies = { "Slime", "Goblin", "Shadow wolf", "Stone golem" };
        void Start()
        {
            font = Resources.Load<Font>("Fonts/NanumGothic");
            disc = PlainSprite((x, y) => x * x + y * y <= .25f);
            square = PlainSprite((x, y) => true);
            triangle = PlainSprite((x, y) => Mathf.Abs(x) <= (.5f - y) * .5f);
            hudIcons = new GroveHudIcons();
            // art has to exist before the Character call two lines below, because Character reads
            // the art tables to choose the player's sprite.
            art = new GroveArt();
            sound = gameObject.AddComponent<GroveAudio>(); sound.Initialize();
            player = Character("Player", Vector2.zero, Color.white);
            slash = new GameObject("Slash");
            Load();
            // A journey counts as existing whenever the save key is present in PlayerPrefs,
            // whatever Load found in it.
            existingJourney = PlayerPrefs.HasKey(SaveKey);
            startScreen = true;
            LoadVillageLayout();
            // Runs last because Village reads progress for the health, the number of homes and the
            // quest stage.
            Village();
        }
        /// <summary>
        /// A white sprite one world unit across; inside takes the pixel centre in -0.5..0.5.
        /// </summary>
        static Sprite PlainSprite(Func<float, float, bool> inside)
        {
            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            // Pixel centres map into -0.484..0.484. For the disc, x² + y² ≤ 0.25 gives a circle of
            // radius 0.5. For the triangle, the row at y = -0.5 allows |x| ≤ 0.5 and the row at y
            // = 0.5 allows none, so its apex points up.
            for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++) texture.SetPixel(x, y, inside((x + .5f) / 32 - .5f, (y + .5f) / 32 - .5f) ? Color.white : Color.clear);
            texture.Apply(false, false);
            // 32 pixels per unit on a 32-pixel texture makes the sprite one unit wide, and the
            // pivot sits at its centre.
            return Sprite.Create(texture, new Rect(0, 0, 32, 32), Vector2.one * .5f, 32);
        }
        static Vector2 VillagePoint(float x, float y) { return new Vector2(x, y); }
        /// <summary>
        /// VillagePoint passes the coordinates through unchanged, so this means within 1.6 units of
        /// (x, y).
        /// </summary>
        bool NearVillage(float x, float y) { return Vector2.Distance(position, VillagePoint(x, y)) < 1.6f; }
        /// <summary>
        /// In the village the gate to the world map; in a dungeon the exit door on the east side.
        /// </summary>
        Vector2 GatePoint => dungeon ? new Vector2(38, 0) : VillagePoint(8, 0);
        GameObject Shape(string name, Sprite sprite, Vector2 at, Vector2 scale, Color color, int order)
        {
            GameObject made = new GameObject(name, typeof(SpriteRenderer));
            made.transform.position = at; made.transform.localScale = new Vector3(scale.x, scale.y, 1);
            // A higher sortingOrder is drawn over a lower one.
            SpriteRenderer renderer = made.GetComponent<SpriteRenderer>(); renderer.sprite = sprite; renderer.color = color; renderer.sortingOrder = order;
            return made;
        }
        void Decor(Sprite sprite, Vector2 at, Vector2 scale, Color color, int order) { scenery.Add(Shape("Decor", sprite, at, scale, color, order)); }
        void ArtProp(int kind, Vector2 at, float height)
        {
            // An empty art slot quietly places nothing.
            Sprite sprite = art.Sprites[kind]; if (sprite == null) return;
            // The scale makes the sprite height units tall: a sprite 1.2 high with height 2.4 gets
            // scale 2. Order 100 − round(10y) draws lower props in front, so y = -0.7 gives 107
            // and y = 2 gives 80.
            scenery.Add(Shape("Prop", sprite, at, Vector2.one * (height / sprite.bounds.size.y), Color.white, 100 - Mathf.RoundToInt(at.y * 10)));
        }
        void Tree(Vector2 at) { NewTree(at); }
        /// <summary>
        /// A root carrying GroveCharacterVisual with a child "Artwork" sprite 1.65 units tall. Field
        /// monsters are named by MonsterBodies, dungeon ones by GroveDungeons.Monsters; residents
        /// and house owners wear their portrait, the player the first atlas cell.
        /// </summary>
        GameObject Character(string name, Vector2 at, Color tint, bool humanoid = true)
        {
            // Each index is -1 when the name is missing from that list.
            int monster = Array.IndexOf(MonsterBodies, name), resident = Array.IndexOf(ResidentNames, name), owner = Array.IndexOf(HouseOwners, name);
            // Among humanoids, the resident list is checked before the house owners. Any other
            // name except the two adventurer names gets the first villager portrait.
            Sprite sprite = !humanoid ? (monster >= 0 ? art.Monsters[monster] : art.DungeonMonsters[Array.IndexOf(GroveDungeons.Monsters, name)])
                : resident >= 0 ? art.Villagers[ResidentPortraits[resident]] : owner >= 0 ? art.Villagers[HousePortraits[owner]]
                : name == "Player" || name == "Party adventurer" ? art.Sprites[0] : art.Villagers[0];
            GameObject root = new GameObject(name); root.transform.position = at;
            GroveCharacterVisual visual = root.AddComponent<GroveCharacterVisual>();
            // Field species 0 to 3 map to rigs 1, 0, 3 and 4, so a Goblin (1) gets rig 0. Other
            // monsters get rig 4 and humanoids rig 0. Only species 0 (Slime) gets MotionKind 1.
            visual.ExternalPose = true; visual.RigKind = humanoid ? 0 : monster >= 0 ? new[] { 1, 0, 3, 4 }[monster] : 4; visual.MotionKind = monster == 0 ? 1 : 0;
            GameObject artwork = Shape("Artwork", sprite, Vector2.zero, Vector2.one, tint, 0);
            // With false, SetParent keeps the local values. The artwork then sits 0.38 units below
            // the root's position.
            artwork.transform.SetParent(root.transform, false); artwork.transform.localPosition = new Vector3(0, -.38f, 0);
            // Without a sprite the artwork keeps scale 1.
            if (sprite != null) artwork.transform.localScale = Vector3.one * (1.65f / sprite.bounds.size.y);
            return root;
        }
        /// <summary>
        /// Destroys what a rebuild replaces. Party bodies and the player's own objects stay.
        /// </summary>
        void ClearWorld()
        {
            // Scenery entries may already be destroyed, so null ones are skipped. Enemy bodies and
            // warnings are destroyed without that check.
            foreach (GameObject o in scenery) if (o != null) Destroy(o);
            foreach (Enemy e in enemies) { Destroy(e.body); Destroy(e.warning); }
            foreach (Drop d in drops) Destroy(d.body);
            foreach (Discovery d in discoveries) if (d.visual != null) Destroy(d.visual);
            foreach (GameObject o in villagers) Destroy(o);
            scenery.Clear(); obstacles.Clear(); enemies.Clear(); drops.Clear(); discoveries.Clear(); villagers.Clear(); houseDoors.Clear(); mapGroups.Clear(); farmVisuals.Clear();
            farmSignature = -1;
        }
        void Village()
        {
            dungeon = insideHome = false;
            ClearWorld();
            // Each return to the village refills health to the maximum that progress allows.
            position = Vector2.zero; player.transform.position = position; health = GroveGrowth.MaxHealth(progress);
            // The camera snaps onto the player and keeps z at -10.
            Camera.main.transform.position = new Vector3(position.x, position.y, -10);
            BuildContinuousTerrain(false);
            SetupVillageExploration();
            BuildOpenWorld();
            BuildPlayerEstate();
            // The gate prop (art kind 7, 2.4 units tall) stands 0.7 units below the gate point.
            ArtProp(7, GatePoint - Vector2.up * .7f, 2.4f);
            // There are three starting cottages plus one for each home in progress, each given its
            // index.
            for (int i = 0; i < 3 + progress.homes; i++) Cottage(HousePoint(i), 2.9f, false, i);
            // The leader comes first: the quest marker is drawn over villagers[0].
            villagers.Add(Character("마을 대표", VillagePoint(-2, 2), Color.white));
            villagers.Add(Character("경비병", VillagePoint(2, 2), Color.white));
            villagers.Add(Character("농부", VillagePoint(-6, -2), Color.white));
            // The carpenter lives in the village only from quest stage 2. At stage 1 he is placed
            // in dungeon area 0, room 3 instead.
            if (progress.questStage >= 2) villagers.Add(Character("목수", VillagePoint(5, -2.5f), Color.white));
            PopulateResidents();
            ApplyVillageLayout();
        }
        /// <summary>
        /// Builds floor room of dungeonArea. Floor n has 10 + 2n spawn slots; the third species of
        /// a family stands on floor 3 as its lord.
        /// </summary>
        void EnterRoom()
        {
            dungeon = true; insideHome = false; roomRewarded = false;
            ClearWorld();
            BuildContinuousTerrain(true);
            SetupDungeonExploration();
            DecorDungeon();
            // One door prop stands at each end of the floor: the exit at x = 38 and its mirror at
            // x = -38.
            ArtProp(7, GatePoint - Vector2.up * .7f, 2.4f); ArtProp(7, new Vector2(-38, -.7f), 2.4f);
            int count = 10 + 2 * room;
            for (int i = 0; i < count; i++)
            {
                // In area 0 the species equals the kind. In other areas the species comes from
                // GroveDungeons.
                int kind = GroveDungeons.Monster(dungeonArea, room, i), species = dungeonArea == 0 ? kind : GroveDungeons.Species(dungeonArea, room, i);
                // Only the last slot can be rare, with a 35% roll. A boss needs an area above 0
                // and species % 3 == 2, so species 2, 5, 8 and so on.
                bool rare = i == count - 1 && UnityEngine.Random.value < .35f, boss = dungeonArea > 0 && species % 3 == 2;
                Vector2 at = DungeonEnemyPoint(i, count);
                Enemy e = new Enemy { spawnSlot = i, position = at, home = at, kind = kind, species = species, boss = boss, rare = rare, evolved = GroveDungeons.IsEvolved(dungeonArea, room, rare),
                    heavy = kind == 3, hp = (boss ? 24 : kind == 3 ? 10 : kind == 0 ? 3 : 5) + room * 2 + (rare ? 4 : 0), cooldown = 1 + i * .3f };
                e.maxHp = e.hp;
                e.body = Character(dungeonArea == 0 ? MonsterBodies[species] : GroveDungeons.Monsters[species], at, Color.white, false);
                if (e.evolved) ApplyEvolution(e);
                // The scale is set after ApplyEvolution, so EnemyScale sees the enemy as evolved.
                e.body.transform.localScale = Vector3.one * EnemyScale(e);
                // The warning is a clear, inactive disc until an attack shows it.
                e.warning = Shape("Dungeon attack warning", disc, at, Vector2.one, Color.clear, 5); e.warning.SetActive(false);
                enemies.Add(e);
            }
            if (dungeonArea == 0 && room == 3 && progress.questStage == 1) villagers.Add(Character("목수", new Vector2(5, 2.5f), Color.white));
            // The player starts just east of the west door, at the opposite end from the exit at x
            // = 38.
            position = new Vector2(-37, 0); player.transform.position = position;
            Camera.main.transform.position = new Vector3(position.x, position.y, -10);
            ApplyVillageLayout();
        }
    }
}
