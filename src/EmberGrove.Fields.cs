/*
 * Holds the shared state of the EmberGrove component that the other parts of the partial class
 * read and write. Two constants name the save slot and the chest refill time, and the fields are
 * grouped by area: engine objects and sprites, GUI styles, the world, combat, menus,
 * conversations, the co-op cloud save, the map editor and the online party. Start fills the asset
 * fields, and Village and EnterRoom reset the world fields each time a scene is rebuilt.
 */
using UnityEngine;

namespace EmberGrove
{
    public sealed partial class EmberGrove : MonoBehaviour
    {
        /// <summary>
        /// The solo save: Progress as JSON in PlayerPrefs.
        /// </summary>
        private const string SaveKey = "Grove.Save.v1";
        /// <summary>
        /// A looted chest fills again after this many whole seconds.
        /// </summary>
        private const int ChestRefillSeconds = 600;
        // Engine objects/assets
        private GameObject player, slash, heldWeapon, heldShield, furnitureGhost, mapGhost, partyChest;
        private LineRenderer weaponTrail;
        private GroveAudio sound;
        private GroveArt art;
        private GroveHudIcons hudIcons;
        private Font font;
        /// <summary>
        /// Start builds disc, square and triangle with PlainSprite. EnterRoom uses disc for each
        /// enemy's hidden attack warning.
        /// </summary>
        private Sprite disc, square, triangle, heldWeaponSprite, homeBackground, dungeonWallSprite, shieldSprite, oreVeinSprite, openChestSprite;
        private Texture2D landscapeMap;
        // GUI styles/textures
        private GUIStyle title, label, small, button, speech, fantasyFrameStyle, fantasySliderStyle, fantasyThumbStyle;
        private Texture2D fantasyDiamondTexture, fantasyPanelTexture, fantasyButtonTexture, fantasyHoverTexture, fantasyPressedTexture;
        // World state
        private Vector2 position, homeCursor;
        /// <summary>
        /// dungeon decides which point GatePoint gives. Village clears dungeon and insideHome;
        /// EnterRoom sets dungeon, clears insideHome and resets roomRewarded.
        /// </summary>
        private bool dungeon, insideHome, interior, decorating, roomRewarded, farmMode, doorTransition;
        /// <summary>
        /// room is the floor being built, and EnterRoom spawns 10 + 2 × room enemies. When
        /// dungeonArea is 0, the species names come from MonsterBodies and no enemy becomes a boss.
        /// </summary>
        private int dungeonArea, room, homeRoom, roomDiscoveries, placeRotation, placeTint, farmTool, seedKind;
        private float homeStep, farmRefresh, nextDiscoveryRefresh;
        // Combat
        private float dash, dashCooldown, attackCooldown, invincible, slashTime, hitPauseUntil, shakeUntil, hurtFlash, guardBroken, guardFlash, swingRemaining, swingDuration, lastSwingAt, spellCooldown, defeatedAt, footstepTime;
        private bool guarding, defeated;
        private int attackSequence, spellType;
        private Vector2 swingFacing;
        private Enemy inspectedMonster;
        // Menus/UI state
        private bool startScreen, showHelp, existingJourney, paused, menuAxisHeld, storyOpen, bookOpen, marketOpen, buildingMenu, foodMenu, kitchenMenu, enchantConfirm, growthMenu, skillsTab, dungeonMenu, forgeMenu, combatPreview;
        private int startSelection, menuSelection, storyPage, bookTab, bookChoice, marketTab, marketChoice, buildSelection, foodSelection, potBerries, potMushrooms, growthChoice, dungeonChoice;
        private float noticeTime, quickReady;
        // Conversation/resident stories
        private bool conversationOpen, pendingQuest, questReport, residentStoryRecorded;
        private int conversationStep, conversationNpc, questChoice, residentStoryPage;
        private string conversationName, conversationQuestion, conversationReply, residentStoryTitle;
        private string[] residentStoryPages;
        // Co-op cloud save
        private bool coopMenu, coopAccount, coopActive, coopBusy, coopConflict, coopDirty;
        private float coopNextSave;
        private int coopRevision;
        /// <summary>
        /// Has the same type as the co-op server's replies, with the ok flag, revision, snapshot
        /// and member list.
        /// </summary>
        private CoopReply coopState;
        // Map editor
        private bool mapEditing, mapDragging, mapResetQuestion, mapSuppressRegistration;
        private string mapSelected, mapBefore;
        private Vector2 mapCamera, mapReturn, mapDragOffset;
        private float mapOldZoom;
        private int mapCategory;
        // Online party
        private bool partyMenu, partyBusy, partyBuilding, partyChestOpen, partyAttack, partyDodge, partySpell;
        /// <summary>
        /// Has the same type as the party server's replies: floor, epoch, players, mobs, shots and
        /// this player's rewards.
        /// </summary>
        private PartyState partyState;
        private int partyGeneration, partySeq;
        private float partyLastGood, partyNextPoll;
        private Vector2 partyAim;
    }
}
