/*
 * Holds the shared state of the whole game in one XNA Game subclass: version tags, world and
 * renderer references, archetype and runtime lists, UI mode flags, player options and
 * song-and-dance timers all live here as fields, and the methods below read and write them
 * directly. The constructor builds the graphics device manager, input, renderer and dialogs, fixes
 * a 16 ms update step and creates the mod content folders. Window_ClientSizeChanged switches
 * between windowed and full screen sizes, and it rebuilds the renderer's targets only when the
 * clamped logical size changes. The log and the console keep their newest line at index 0 in fixed
 * 500-slot arrays. The wargear methods move the current transaction item between the hero's
 * inventory and armory storage.
 */
using System.IO;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
 
        #region DungeonmansVersions
        /// <summary>
        /// The constructor assigns these same seven values again, so a version change made only in
        /// these initializers is overwritten when the game is constructed.
        /// </summary>
        public DungeonmansGameVersions GameVersion = DungeonmansGameVersions.GameVersion_Steam01;
        public DungeonmansActorVersions ActorVersion = DungeonmansActorVersions.Its_2023_Hotbars_In_Dmans_Save;
        public DungeonmansWorldVersions WorldVersion = DungeonmansWorldVersions.WorldVersion_FallenCastlesExist;
        public DungeonmansGazetteerVersions GazetteerVersion = DungeonmansGazetteerVersions.GazetteerVersion_Quests;
        public DungeonmansArmoryVersions ArmoryVersion = DungeonmansArmoryVersions.ArmoryVersion_Blueprints;
        public DungeonmansMasterBuildVersion MasterBuildVersion = DungeonmansMasterBuildVersion.WizardsHollow;
        public DungeonmansItemVersions ItemVersion = DungeonmansItemVersions.ItemVersion_1_6_Unleashed;
        #endregion DungeonmansVersions

        #region GraphicsBasedFields
        public wgWorldData theWorld;
        public wgWorldData theCurrentLevel;
        public wg2DRenderer theRenderer;
        public bool bForceCymeroRenderRecalculateBeforeNextDraw;
        private bool bContentLoadedAlreadyWTH;
        private GraphicsDeviceManager graphics;
        /// <summary>
        /// Last logical size applied by Window_ClientSizeChanged after magnification and the 2048
        /// cap. The handler returns early when the new size matches, so render targets are rebuilt
        /// only on a real change. Both fields start at 0, so the first resize always rebuilds
        /// unless the computed size is also 0 by 0.
        /// </summary>
        private int iCachedScreenWidth;
        private int iCachedScreenHeight;
        private int iXCenterScreenTile;
        private int iYCenterScreenTile;
        public double camShakeTime;
        public float fTileShake;
        public float cursorErrorShakeTime;

        private float fCameraHeight;
        public Vector2 vCameraAnchor;

        ScreenFadeState fadeState;
        float m_fMaxFadeTime = 0.0f;
        float m_fFadeTimer = 0.0f;
        public FadeEvents eventOnFade;
        public bool bDontDrawFOW = false;

        /// <summary>
        /// Windowed size remembered across a full screen switch. Window_ClientSizeChanged saves the
        /// viewport here before going full screen and restores it when option_fullScreen turns off.
        /// The 1280 by 800 defaults match the back buffer the constructor requests.
        /// </summary>
        public int iOldScreenWidth = 1280;
        public int iOldScreenHeight = 800;
        #endregion GraphicsBasedFields

        #region MetafieldsHeL
        /// <summary>
        /// Shown in the window title that the constructor sets.
        /// </summary>
        public const string strVersionNumber = "1.12.2";

        public dmInput theInput = null;
        public bool bBuildDebugWorld;
        public bool bNoOverworldsExist;

        public string readMeFile;
        public int iReadMeLine;

        public helpForm mansual_form;
        public bool bHelpFormIsShown;

        public int iDebugWorldCount = 0;

        public string strPlayerName = "dungeonmans";
        #endregion Metafields

        #region ArchetypeLoaders
        public dmHero dungeonMans;
        public Dictionary<string, dmActor> actorArchetypes;
        private List<WorldTile> tileArchetypes;
        public List<dmItem> itemArchetypes;
        public List<dmGeneratorData> generationArchetypes;
        public List<dmStatusEffect> statusEffectArchetypes;
        public List<dmSetBonus> setBonusArchetypes;

        public List<dmObject> particleEffectArchetypes;
        public List<dmObject> gameSystemArchetypes;
        /// <summary>
        /// Two-level lookup: the outer key is a generator's System.Type and the inner key is a
        /// string name within that type.
        /// </summary>
        private Dictionary<System.Type, Dictionary<string, dmGeneratorData>> dictGenerationArchetypes;
        public List<dmCryptAreaInfo> cryptAreaBlocks;
        public List<dmTownBuildingInfo> buildingLayouts;
        public List<dmTownLayoutInfo> townLayouts;
        public List<dmRoadblockLayoutInfo> roadblockLayouts;
        public List<dmTowerLayoutInfo> towerLayouts;
        public List<dmBakedRoomInfo> preBakedRooms;
        public List<dmBakedRoomInfo> specialPreBakedRooms;
        public List<dmHeroData> allHeroSpriteData;
        public List<dmHeroData> usableHeroSpriteData;
        #endregion ArchetypeLoaders

        #region RuntimeCollections
        public List<dmActor> allActors;
        public List<dmObject> allObjects;
        public List<dmUpdateActor> allUpdateActors;
        public List<dmActor> allSmoothMovingActors;
        public List<dmRay> allRays;
        public List<dmObject> objectsToRemove;
        #endregion RuntimeCollections

        #region WorldGenThread
        public System.Threading.Thread WorldGenThread;
        public System.Threading.Thread PhoneHomeThread;

        public StringBuilder errorLogSb = new StringBuilder();

        public string[] strWorldGenMessages;
        public int iJokeMessageTimeRemaining;
        public string strJokeLoadingMessage;

        public string[] strSaveGameNames;
        #endregion WorldGenThread

        #region NukeWordListAndForceDelayDontPlayWithThis
        public bool bAllowPhoneHome = true;
        public List<dmCreature> creaturesThatWeCareAboutFromLastTurn;
        public List<dmCreature> creaturesDungeonmansCanTarget;
        #endregion NukeWordListAndForceDelayDontPlayWithThis

        #region UpdateLoopLateAdders
        public List<dmObject> objectsToAddAfterUpdate;
        public List<dmActor> actorsToAddAfterUpdate;
        public List<ui_scrollbox> scrollBoxesToAddAfterUpdate;
        public bool bDuringUpdate = false;
        public bool bDelayingUpdate = false;
        #endregion UpdateLoopLateAdders

        #region InventoryListSorters 
        public List<dmInventoryListItemHolder> displayInventoryList;
        public int iSelectedInventoryItemIndex;
        public int iStartDrawingInventoryFromHere;
        public List<System.Type> typesOfItemToDrawInInventoryList;
        public bool bShouldShowEquippedItemsInInventoryList;
        public bool bOnlyShowUnidItemsInInventoryList;
        public dmSpecialPower powerToUseOnSelectedItem;
        public dmSprite spriteOfPowerToUseOnSelectedItem;
        public string strNameOfItemToUseOnSelectedItem;
        public string strScriptToRunAfterDisplayInventoryListIsFilled;
        public List<int> playerBulkSaleList;

        public bool bDontResortItemsNextSortCall;
        public string strNameOfRetiredAdventurerToSpawnInNextMap;

        public int[] iColumnIndex;
        public int iCurrentEquipmentMenuColumn = 0;
        #endregion InventoryListSorters

        #region RandomGenerationAndParsing
        public LocValue lastOverworldPosition;
        public int iLastOverworldRandSeed;
        public Random rand;
        public dvDefParser parser;
        public Dictionary<string, dvDefInfo> entityDefs;
        public dvDefCompiler defCompiler;
        #endregion RandomGenerationAndParsing

        #region OldOverworldTileRoadStorage
        public bool bOverworldRoadsHaveBeenGenerated = false;
        public List<int> overworldRoadTileList;
        #endregion OldOverworldTileRoadStorage

        public bool bUpdateWorldThisTick;

        #region LogMessages
        /// <summary>
        /// Length of logMessages, consoleMessages and consoleCommands, all allocated in the
        /// constructor. Once an array is full, each new log or console line pushes the oldest one
        /// out of the last slot.
        /// </summary>
        public const int iMaxLogMessages = 500;
        /// <summary>
        /// The newest entry sits at index 0 and older ones at higher indexes. Null slots are empty,
        /// and AppendStringToLog treats a null slot 0 as an empty log.
        /// </summary>
        public logMessageInfo[] logMessages;
        public logMessageInfo[] consoleMessages;
        public int combatLogStartingMessage;
        public string[] consoleCommands;
        public int iLastConsoleCommandCounter;

        public string strLastPrintedTextInLog;     // this takes the string of whatever you printed (without newlines, i hope) and saves it for quick retrieval into the ui
        #endregion LogMessages

        #region LoggingTimersWhyDoesThisExistArgh
        // begin stupid logging timer hack (which mostly doesn't even WORK and is just WORTHLESS)
        public TimeSpan gameLogCurrentRoundStartTime;
        // end stupid logging timer hack
        public TimeSpan lastInputReceivedTime;
        #endregion LoggingTimersWhyDoesThisExistArgh

        #region FPSCounters
        // fps
        GameTime currentGameTime;
        double fpsCounterTime;
        double fpsTotalTimeTracker;

        public bool bDontMessWithTheTargetingStringPlease;
        public dmTargetingIcon targetingIcon;
        public string strTargetingReason;

        #region TargetingShapesAndMouseovers
        public List<int> selectedPowerArea;
        public dmGamepadAnalogArrow gamepadAnalogArrow;
        public LocValue gamepadTargetedTileLocation;
        public LocValue mouseLocInWorld;
        public LocValue lastFrameMouseLocForTargeting;
        public List<WorldTile> coneTargetArea;
        public int iConeSize = 0;
        public CompassDirection cdConeDir;
        #endregion TargetingShapesAndMouseovers

        public bool bGameNotLoadedYet;
        public bool bWorldGenThreadDone;
        #endregion FPSCounters

        #region TimeCounters
        public Stopwatch gameUpdateTimer;
        /// <summary>
        /// Exposed read-only through GameUpdateFrameDeltaTime; m_dRenderUpdateFrameTime is exposed
        /// the same way through RenderUpdateFrameDeltaTime.
        /// </summary>
        double m_dGameUpdateFrameTime;

        public Stopwatch renderUpdateTimer;
        double m_dRenderUpdateFrameTime;

        public Stopwatch debugUpdateActorsTimer;
        public Stopwatch debugUpdateUIAndInputTimer;

        public double dTotalGameSeconds = 0;
        public int iEnvironmentTicks;
        public int lastDebugUpdateActorsMS = 0;
        public int lastDebugUpdateUIInputMS = 0;
        #endregion TimeCounters

        #region VisualDebugSwitches
        public bool bDebugShowTileRoomID;
        public bool bDebugShowTileRoomDepth;
        public bool bDebugDrawCreatureAP;
        public bool bDebugShowCreatureTabTargetNumber;
        public bool bDebugShowTileWilderness;
        public bool bDebugUIFrames;
        public bool bDebugHeroDrawPosition;
        #endregion VisualDebugSwitches

        #region ActiveEffectsAndSpecialPowers
        public string strKillerInfo;
        public List<dmPowerSeed> activePowerSeeds = new List<dmPowerSeed>();
        public dmItem itemBeingUsedInActiveEffect;
        public dmActor actorBeingUsedInActiveEffect;
        public string strActiveEffectInfo;
        #endregion ActiveEffectsAndSpecialPowers

        #region InventoryVariables
        public Func<dmItem, bool> funcCheckItemValidityForAddToInventoryList;
        #endregion InventoryVariables. Only one today, but other people might want to do that in the future.

        public bool bSaveGameDataAfterUpdate;
        public bool bHideGameUI;
        public bool bHexMode = false;
        public bool bCymeroMode = true;

        #region UI_startMenuStuff
        public dmMainMenuInterface mainMenu;
        #endregion UI_startMenuStuff

        #region Dialogs
        public dmDialogBox currentDialogBox;
        public ui_naming_dialog namingDialogBox;
        public bool bLastDialogWasCorrect;
        public float fDialogDelay;

        public List<dmObject> listBoxList;
        public int iListBoxIndex = 0;
        #endregion Dialogs

        #region ShopKeeper
        public dmShopkeeper currentShopkeeper = null;
        public TransactionType currentTransactionType;
        public dmItem itemInCurrentTransaction = null;
        public bool bOnLeftSideOfShopWindow = false;
        private bool bInventoryPanelHasFocus = false;
        private bool bPaperDollHasFocus = false;
        public int iShopTransactionQuantity = 0;
        #endregion ShopKeeper

        public dmRandomHeroNameList randomHeroNameList;

        #region QuestStuff
        public dmActor currentQuestInteractionActor;
        public dmQuest questInDialog = null;
        public int iSelectedQuestInQuestLog = 0;
        #endregion QuestStuff

        #region FieldOfView
        public int iDebugFramesInPhase;
        public List<DangerTile> dangerTiles;
        #endregion FieldOfView

        #region DungeonmansInstances
        public List<int> listWorldTilesInTargetRange;
        public List<dmItem> listTkItemsInOrbit;
        #endregion DungeonmansInstances

        #region MajorUIElements
        public dmOverworldMapDisplay theOverworldMap;
        public ui_death_log theDeathLog;
        public ui_textbox_dialog dialogTextBox;
        public ui_textbox_multiline_dialog dialogMultiLineTextBox;
        #endregion MajorUIElements

        #region TurnSchemabs
        public bool bEnterForRenderFrame = false;
        #endregion TurnSchemabs

        #region DungeonmansDungeonPlayerMenu
        private MenuData m_MenuStruct;
        public bool bShowMainMenu = false;
        #endregion DungeonmansDungeonPlayerMenu

        public bool bShowDataCruncher = false;

        #region HeroCreation
        public int[] selectedStatsFromMenu;
        public string chosenClassName;
        public List<dmPerk> selectedPerks;
        #endregion HeroCreation

        #region UIModes
        public bool bWaitingForPlayerToPressEnterOrSpace = false;
        public bool bGameMenuIsOpen = false;
        public bool bInventoryMode = false;
        public bool bShopMode = false;
        public bool bArmoryMode = false;
        public bool bCraftItemMode = false;
        public bool bMuseumItemMode = false;
        public bool bSelectInventoryItemForEffectMode = false;
        public bool bTargetingMode = false;
        public bool bConsoleMode = false;

        public bool bQuestAcceptDialogMode = false;
        public bool bQuestTurnInDialogMode = false;
        public bool bQuestLogMode = false;
        public bool bDialogBoxMode = false;

        public bool bGameWon = false;

        public bool bHelpMode = false;
        public bool bAreaMapMode = false;
        public bool bShowMasteriesMode = false;
        public bool bSelectPowerMode = false;       // mostly for ordering powers on bar
        public bool bDrawMainInGameMenu = false;
        public bool bSendFeedbackMode = false;

        public bool bOptionsMode = false;
        public bool bSpendProofsMode = false;
        public bool bMoveShardsMode = false;
        public bool bGenericHowManyMode = false;
        public bool bMonsterKnowledgeMuseumMode = false;
        public bool bContextMenuOpen = false;
        public bool bDrawDeathLog = false;
        public bool bDrawFullCombatLog = false;
        public bool bPay2LoseMenuMode;
        public bool bLeaderboardsMode;
        public bool bCartographyDeskMode;

        #region RenownUIMode
        public bool bRenownItemUIMode;

        #endregion RenownUIMode

        #region PetMenu
        public bool bShowPetMenuMode;
        public bool bShowPetChromificationMode;
        #endregion PetMenu

        #region BattleMenu
        public bool bVSMenuMode;


        #endregion BattleMenu

        #endregion UIModes

        public bool bPhoneHomeSent = false;

        #region PlayerOptions
        public bool option_lockCameraToDmans;
        public bool option_showEnemyHealthBars;
        public bool option_singleCoreMode;
        public bool option_disableMouse;
        public bool option_fullScreen;
        public bool option_screenShake;
        public bool option_chatFontSizeLarge;
        public bool option_highlightAttackRanged;
        public bool option_playNewTitleTheme;
        public bool option_AllowZirconShill;
        public bool option_AutoPickupLoot;

        public bool option_chatLogDensity;      // true is Q Chat, false is D(ungeonmans)

        public int option_numHotbarsToDisplay;

        public bool option_enableQMovement;     // enables the "arrow and modifiers to move" instead of default. 
        public bool option_showBottomHotbar;    // hides/shows the small bottom hotbar.
        public bool option_magnifiedView;
        #endregion PlayerOptions

        public dmGateway currentActivatedGateway = null;

        public bool bChangeMapThisFrame = false;

        public bool isIronmansUnlocked = false;

        #region HeroSkins
        public List<string> strUnlockedHeroSpriteCollection;        // heroes you've unlocked
        public bool bLastHeroWasFemale;
        #endregion HeroSkins

        #region OverworldEncounters
        public bool oe_LaunchNonUniqueOutdoorEncounter = false;
        public OverworldEncounterStartCondition oe_startCondition;
        #endregion OverworldEncounters

        #region TeleLevelStuff
        public bool bTeleportingToOverworldWithNoGateway = false;
        public bool bNextAreaOnlyHasOneFloor = false;
        public bool bFakeUsingEnterAreaNextFrame = false;
        #endregion TeleLevelStuff

        #region AddOn_0005_Stuff
        public string strEpitaph;
        /// <summary>
        /// Static, unlike the fields around it, so it can be reached without a dmGame reference and
        /// is shared by every instance.
        /// </summary>
        public static string strConsoleStringFromThread;
        #endregion AddOn_0005_Stuff

        #region DungeonmansMultithreading
        public int iThreadCompleteNumber;
        public int iOldThreadCompleteNumber = 0;
        #endregion DungeonmansMultithreading

        #region SaveData
        #region VersionStorage
        public DungeonmansActorVersions Global_ActorVersionInSaveFile;
        public DungeonmansGameVersions Global_GameVersionInSaveFile;
        public DungeonmansWorldVersions Global_WorldVersionInSaveFile;
        public DungeonmansGazetteerVersions Global_GazetteerVersionInSaveFile;
        public DungeonmansArmoryVersions Global_ArmoryVersionInSaveFile;

        public DungeonmansItemVersions Global_ItemVersionInSaveFile;
        #endregion VersionStorage

        #endregion SaveData

        #region ActorDataStorage
        public dmActor actorCameraFocus = null;

        public int iSaveSlot;
        public string strActiveWorldName;
        public string strLastPlayedHero;
        public loadableWorldData selectedHeroToLoad;
        #endregion ActorDataStorage

        #region GamePhaseData
        public GameTurnPhase gamePhase;
        public int iTurnCounter = 0;
        #endregion GamePhaseData

        #region SongAndDanceModeStuff
        public bool bFreezeMonsters = false;
        public bool bSongAndDanceMode = false;
        public SongAndDanceType currentSongAndDance;
        private SongAndDanceType nextQueuedSongAndDance;
        public bool bForceNewMusicOnLevelSwitch = false;
        public double dSongAndDanceTimer = 0;
        #endregion SongAndDanceModeStuff

        #region UIWindows
        public ui_spendProofsOfStremfDialog spendProofsDialog;
        public ui_moveStarShardDialog moveShardDialog;
        public ui_genericHowMany genericHowManyDialog;
        public ui_identifyMysteriousItemsDialog museumIdentifyItemsDialog;
        /// <summary>
        /// Created on the first read of ContextSensitiveMenu rather than in the constructor. Read
        /// it through that property so it is never seen as null.
        /// </summary>
        ui_context_sensitive_window _contextSensitiveMenu = null;
        #endregion UIWindows

        #region TooltipHandlers
        public dmUIMouseFrameManager theUIFrames;
        public ui_tooltip mainTooltip;
        public WorldTile mouseTile = null;
        public float fTileMouseoverTimer = 0.0f; // use to display MouseTile stuff.

        #endregion TooltipHandlers

        #region DelayedGameEvents
        public List<DelayedGameEvent> delayedGameEvents;
        #endregion DelayedGameEvents

        #region Coroutines
        public List<Coroutine> activeCoroutines;
        #endregion Coroutines

        #region GenerationLogicChecks
        public bool bBuildingNewOverworldInGame;
        #endregion GenerationLogicChecks

        #region ErrorStorage
        public List<string> errorsDuringContentLoadingList;
        #endregion ErrorStorage

        #region EndingSequence
        public bool bNeedToShowWizardsHollowNotes;
        #endregion EndingSequence

        #region BannersAndMappings
        List<dmBattleBanner> registeredBannerList;
        List<WorldTile> bannerNoSpawnTiles;
        List<WorldTile> bannerNoTeleportTiles;
        bool bBannerTilesDirty = false;
        #endregion BannersAndMappings

        #region LeaderboardStuff
        public dmLeaderboardManager theLeaderboards;

        #endregion LeaderboardStuff

        #region ShopActions
        public Action actionOnShopClose;
        #endregion ShopActions

        #region EditMode
        LevelEditMode currentEditMode;
        public int editmode_primaryTerrain;
        public int editmode_secondaryTerrain;
        public LevelEditBrushType editmode_brushMode;
        public dmLevelEditorActor editmode_currentLevelEditorActor;
        TerrainType[] editmode_ListOfTerrains;
        string[] editmode_ListOfNamesTerrains;
        int editmode_iMaxTerrains;

        public string[] editmode_ListOfEditorObjects;
        string[] editmode_ListOfNamesEditorObjects;
        int editmode_iCurrentEditorObjectIndex = 0;
        int editmode_iMaxEditorObjects;

        public string editmode_strCurrentLevelName;

        public LocValue editmode_mouseLocInWorld;
        public int editmode_CurrentPaintRoomId;
        #endregion EditMode

        #region SongAndDanceModeMusicSelections

        private bool bRefreshmentsSongAndDanceStarted = false;

        #region Credits
        bool bEndingSequenceStarted = false;
        dmSprite sad_credits_background;
        float sad_fTickToNextCredit;

        List<CreditScrollObject> creditObjects;
        int sad_start_marker_only_credits = 497;

        int sad_credits_idx = 0;
        int sad_credits_min = 0;
        #endregion Credits

        bool bSAD_RestAtInnStarted = false;
        public float sad_ShatterWorldTimer = 0.0f;
        public int sad_iTileModNumberToShatter = 0; // which of the 3 main modes of tiles shattered results in this many tiles destroyed.        

        #region CounterSongAndDance
        public dmCreature sad_counter_Attacker;
        public dmCreature sad_counter_Defender;

        private bool bCounterSongAndDanceStarted = false;
        #endregion CounterSongAndDance

        #region BluelightShowSongAndDance
        private bool bBlueLightSongAndDanceStarted = false;
        private List<dmVertex_QuadBeam> blueBeams;
        #endregion BluelightShowSongAndDance

        #region BossDeathSongAndDance
        private bool bCastleGateDownSongAndDanceStarted = false;
        private bool bDeadBossSongAndDanceStarted = false;
        public dmMonster songAndDance_dyingBoss;
        public bool songAndDance_boss_shouldShowDialog = true;
        private float songAndDance_flipTimer;

        List<dmVertex_QuadBeam> deathBeams;
        List<dmVertex_QuadBeam> explosionCores;

        private List<DeadBossSongAndDanceExplosions> additionalDeadBossExplosions = new List<DeadBossSongAndDanceExplosions>();
        private bool bDreadCyriroDeath;
        #endregion BossDeathSongAndDance
        #endregion SongAndDanceModeMusicSelections

        #region ItemInformationSaD
        private float sad_ri_BarFillTime = 1.25f;
        private bool sad_ri_PlayedSound;
        private string sad_ri_DisplayString;
        #endregion ItemInformationSaD

        #region CymeroInventoryStuff
        public int iCymeroInvCurrentTab = 0;
        public int iCymeroInvItemIdx = 0;
        public int iCymeroInvDisplayItemStart = 0;
        public cymeroInventoryTab[] inventoryTabs;
        public bool bInventoryIsSorted = false;

        public const int kMaxInventoryTabs = 12;

        public dmItem cymeroCurrentSelectedInventoryItem;
        public Vector2 vCymeroContextMenuPos;
        #endregion CymeroInventoryStuff

        #region LevelUpSongAndDance
        private bool bLevelUpSongAndDanceStarted = false;
        public string strLevelUpBannerSprite = "ui_levelup";
        public string strLevelUpEmitter = "levelup_emitter";
        public string strLevelUpSFX = "level_up";
        #endregion LevelUpSongAndDance

        #region PlayerDeadSongAndDance
        private bool bPlayerDeadSongAndDanceStarted = false;
        private Vector2 playerSpriteInPixelSpace;
        private Vector2 vDeadCharacterMoveDirection;
        #endregion PlayerDeadSongAndDance

        #region RetirementSetup
        public bool bPlayerRetiredToTavern = false;
        public bool bPlayerRetiredToTeach = false;
        public bool bPlayerRetiredToAdventure = false;
        #endregion RetirementSetup

        #region ErrorCatchers
        public Dictionary<string, ui_debug_text> allDebugBoxes = new Dictionary<string, ui_debug_text>();
        #endregion ErrorCatchers
        /// <summary>
        /// Moves itemInCurrentTransaction from the hero's inventory into dmArmory.wargearStorage
        /// and drops its row from displayInventoryList. This method does no capacity check itself;
        /// the IsWargearStorageFull test is in SpawnStoreWargearDialog. itemInCurrentTransaction
        /// must be set, because GetPickupSFX is called on it at the end.
        /// </summary>
        public void PlayerStoreWargear()
        {
            dmArmory.wargearStorage.Add(this.itemInCurrentTransaction);
            this.dungeonMans.RemoveItemFromInventory(this.itemInCurrentTransaction);
            // Removes every holder whose myItem is this item, so the visible list loses the row
            // without being rebuilt.
            this.displayInventoryList.RemoveAll(d => d.myItem == this.itemInCurrentTransaction);
            // Resets the shop cursor to the left side with a quantity of 1 after each store, the
            // same reset PlayerTakeWargear does.
            this.bOnLeftSideOfShopWindow = true;
            this.iShopTransactionQuantity = 1;
            dmAudio.PlayUIFX(this.itemInCurrentTransaction.GetPickupSFX());
        }

        /// <summary>
        /// Reverse of PlayerStoreWargear: the item leaves storage and goes to the hero. The storage
        /// removal and display-list removal run before PrepareShopInventory and
        /// FillInventoryListWithShopkeeperInventory, so both rebuilds see storage without the item.
        /// </summary>
        public void PlayerTakeWargear()
        {
            dmArmory.wargearStorage.Remove(this.itemInCurrentTransaction);
            this.dungeonMans.GiveItemToCharacter(this.itemInCurrentTransaction);
            this.displayInventoryList.RemoveAll(d => d.myItem == this.itemInCurrentTransaction);
            dmArmory.phantomShopkeeper.PrepareShopInventory(this);
            this.bOnLeftSideOfShopWindow = true;
            this.iShopTransactionQuantity = 1;

            // Refills the display list from currentShopkeeper after the phantom shopkeeper's
            // PrepareShopInventory call above.
            this.FillInventoryListWithShopkeeperInventory(currentShopkeeper);
            dmAudio.PlayUIFX(this.itemInCurrentTransaction.GetPickupSFX());
        }

        /// <summary>
        /// Builds the confirmation dialog for storing itemInCurrentTransaction and sets the hero's
        /// dialogReason. When storage is full it offers one acknowledgement and sets the reason to
        /// HERODR_JustADialog. Otherwise it offers Yes and No and sets HERODR_ShopTransaction.
        /// </summary>
        private void SpawnStoreWargearDialog()
        {
            dmDialogBox diagBox = new dmDialogBox();
            string strDText = "";
            diagBox.instigatorSprites.Add(this.itemInCurrentTransaction.sprite);
            diagBox.bItemShopTransactionDialogBox = true;
            // Whether storage is full is decided here, before any text is built. In the full case
            // the failure sound plays right away, while the dialog is still being assembled.
            if (dmArmory.IsWargearStorageFull() == true)
            {
                dmAudio.PlayUIFX("ui_failure");
                strDText = "Wargear Storage is full!";
                this.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                diagBox.iNumResponses = 1;
                // iNumResponses matches the number of dialogResponses slots filled: 1 here, and 2
                // in the other branch.
                diagBox.dialogResponses[0] = "I see.";
            }
            else
            {
                strDText = "Place " + itemInCurrentTransaction.GetName() + " into storage?";
                diagBox.iNumResponses = 2;
                diagBox.dialogResponses[0] = "Yes";
                diagBox.dialogResponses[1] = "No.";
                this.dungeonMans.dialogReason = HeroDialogReason.HERODR_ShopTransaction;
            }

            // Both branches share this tail: the text chosen above is set and the dialog is handed
            // to SpawnDialog.
            diagBox.strDialogText = strDText;
            this.SpawnDialog(diagBox);
        }
        /// <summary>
        /// Same layout as the Yes/No branch of SpawnStoreWargearDialog, but with no capacity test.
        /// Taking an item out of storage never produces the one-response failure dialog, and the
        /// reason is always HERODR_ShopTransaction.
        /// </summary>
        private void SpawnTakeWargearDialog()
        {
            dmDialogBox diagBox = new dmDialogBox();
            string strDText = "";
            diagBox.instigatorSprites.Add(this.itemInCurrentTransaction.sprite);
            diagBox.bItemShopTransactionDialogBox = true;
            strDText = "Take " + this.itemInCurrentTransaction.GetName() + " out of storage?";
            diagBox.iNumResponses = 2;
            diagBox.dialogResponses[0] = "Yes";
            diagBox.dialogResponses[1] = "No.";
            this.dungeonMans.dialogReason = HeroDialogReason.HERODR_ShopTransaction;
            diagBox.strDialogText = strDText;
            this.SpawnDialog(diagBox);
        }

        /// <summary>
        /// Wraps an IEnumerator in a Coroutine, attaches the optional onFinish callback and adds
        /// the Coroutine to activeCoroutines. A null callback is passed through unchanged. The
        /// enumerator is not advanced here. The returned handle lets the caller keep a reference to
        /// the coroutine it started.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine, System.Action<Coroutine> onFinish = null)
        {
            Coroutine c = new Coroutine();
            c.SetFunction(routine).SetOnFinished(onFinish);
            activeCoroutines.Add(c);
            return c;
        }

        #region Accessors

        public double GameUpdateFrameDeltaTime { get { return (m_dGameUpdateFrameTime); } }
        public double RenderUpdateFrameDeltaTime { get { return (m_dRenderUpdateFrameTime); } }

        /// <summary>
        /// Never returns null: the first read creates the window, and every later read returns that
        /// same instance.
        /// </summary>
        public ui_context_sensitive_window ContextSensitiveMenu
        {
            get
            {
                if (_contextSensitiveMenu == null)
                {
                    _contextSensitiveMenu = new ui_context_sensitive_window();
                }

                return (_contextSensitiveMenu);
            }
        }
        #endregion Accessors

        #region CtorAndInit

        /// <summary>
        /// Order matters in this constructor. The graphics manager exists before theRenderer, which
        /// is given it. The back buffer is set to 1280 by 800 and applied, and then vsync off and
        /// the fixed 16 ms step are applied with a second ApplyChanges. The resize handler is
        /// hooked only after the renderer it uses has been built.
        /// </summary>
        public dmGame()
            : base()
        {
            // Repeats the field initializers. These assignments are the values actually in effect
            // once construction finishes.
            this.GameVersion = DungeonmansGameVersions.GameVersion_Steam01;
            this.ActorVersion = DungeonmansActorVersions.Its_2023_Hotbars_In_Dmans_Save;
            this.WorldVersion = DungeonmansWorldVersions.WorldVersion_FallenCastlesExist;
            this.GazetteerVersion = DungeonmansGazetteerVersions.GazetteerVersion_Quests;
            this.ArmoryVersion = DungeonmansArmoryVersions.ArmoryVersion_Blueprints;
            this.MasterBuildVersion = DungeonmansMasterBuildVersion.WizardsHollow;
            this.ItemVersion = DungeonmansItemVersions.ItemVersion_1_6_Unleashed;

            graphics = new GraphicsDeviceManager(this);

            theInput = new dmInput(this);
            // A relative path, so the ContentManager resolves loads under a Content folder.
            Content.RootDirectory = "Content";

            overworldRoadTileList = new List<int>();

            // All three arrays start with 500 null slots and stay empty until the first log line,
            // console line or command.
            logMessages = new logMessageInfo[iMaxLogMessages];
            consoleMessages = new logMessageInfo[iMaxLogMessages];
            consoleCommands = new string[iMaxLogMessages];

            // The static helpers dmUtilities, dmRecordBook and dmArmory receive this game before
            // the window, renderer and dialogs below are set up.
            dmUtilities.AssignGame(this);
            dmRecordBook.AssignGame(this);
            dmArmory.AssignGame(this);

            this.bWaitingForPlayerToPressEnterOrSpace = false;
            this.iDebugWorldCount = 0;
            // The title becomes "Dungeonmans " plus strVersionNumber, for example "Dungeonmans
            // 1.12.2". User resizing is allowed, so ClientSizeChanged can fire whenever the window
            // changes size.
            Window.Title = "Dungeonmans " + dmGame.strVersionNumber;
            Window.AllowUserResizing = true;

            this.listBoxList = new List<dmObject>();
            this.renderUpdateTimer = new Stopwatch();
            this.gameUpdateTimer = new Stopwatch();
            this.debugUpdateActorsTimer = new Stopwatch();
            this.debugUpdateUIAndInputTimer = new Stopwatch();

            // The same 1280 by 800 as the iOldScreen defaults, and the same minimum that
            // Window_ClientSizeChanged gives the renderer through Math.Max.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 800;

            graphics.ApplyChanges();

            // Built after the first ApplyChanges, so the renderer receives a manager that already
            // has the preferred size applied.
            this.theRenderer = new wg2DRenderer(this, graphics);
            theUIFrames = new dmUIMouseFrameManager();

            // Hooks the resize handler. option_fullScreen is also applied there, because the
            // handler compares the option with graphics.IsFullScreen.
            Window.ClientSizeChanged += new EventHandler<EventArgs>(Window_ClientSizeChanged);

            // Vsync starts off here. Window_ClientSizeChanged turns it on when switching to full
            // screen and off again when returning to a window.
            graphics.SynchronizeWithVerticalRetrace = false;
            IsFixedTimeStep = true;
            // 16 milliseconds per fixed update, which targets 1000 / 16 = 62.5 updates per second
            // rather than exactly 60.
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 16);
            graphics.ApplyChanges();



            spendProofsDialog = new ui_spendProofsOfStremfDialog();
            moveShardDialog = new ui_moveStarShardDialog();
            museumIdentifyItemsDialog = new ui_identifyMysteriousItemsDialog();
            // dangerTiles, delayedGameEvents, activeCoroutines and listWorldTilesInTargetRange
            // start empty, so items can be added to them without null checks. StartCoroutine needs
            // activeCoroutines to exist.
            dangerTiles = new List<DangerTile>();

            delayedGameEvents = new List<DelayedGameEvent>();
            activeCoroutines = new List<Coroutine>();

            listWorldTilesInTargetRange = new List<int>();

            // Runs at every start; folders that already exist are left untouched.
            MakeExtraHeroskinDirectories();

            theLeaderboards = new dmLeaderboardManager();

            bannerNoSpawnTiles = new List<WorldTile>();
            bannerNoTeleportTiles = new List<WorldTile>();
        }

        /// <summary>
        /// Creates modcontent and its heroskins, textures, compiled and compiled/content subfolders
        /// under the base directory, parents before children. Paths are built by plain string
        /// concatenation, so GetBaseDirectory must end with a separator, or the folders land beside
        /// the base directory instead of inside it.
        /// </summary>
        void MakeExtraHeroskinDirectories()
        {
            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory() + "modcontent"))
            {
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory() + "modcontent");
            }

            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory() + "modcontent/heroskins"))
            {
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory() + "modcontent/heroskins");
            }

            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory() + "modcontent/textures"))
            {
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory() + "modcontent/textures");
            }

            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory() + "modcontent/compiled"))
            {
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory() + "modcontent/compiled");
            }

            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory() + "modcontent/compiled/content"))
            {
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory() + "modcontent/compiled/content");
            }
        }
        void SetProcessorCoreMode()
        {
        }
        /// <summary>
        /// Records a hero sprite unlock once. The list is created on first use, and a value already
        /// present is ignored, so repeated unlocks of the same name leave a single entry. Contains
        /// does a linear search over the list.
        /// </summary>
        public void AddUnlockedHeroSprite(string strUnlockValue)
        {
            if (this.strUnlockedHeroSpriteCollection == null)
            {
                this.strUnlockedHeroSpriteCollection = new List<string>();                
            }

            if (!this.strUnlockedHeroSpriteCollection.Contains(strUnlockValue))
            {
                this.strUnlockedHeroSpriteCollection.Add(strUnlockValue);
            }
        }
        #endregion CtorAndInit

        #region WindowFadeEvents
        /// <summary>
        /// Recomputes window and render sizes whenever the client area changes, and applies
        /// option_fullScreen at the same time. There are three cases. If the option is on while the
        /// device is windowed, the current size is saved and the display mode size is used. If the
        /// option is off, a device that was full screen gets its saved window size back. If the
        /// option is on and the device is already full screen, neither branch runs and the viewport
        /// size is kept.
        /// </summary>
        public void Window_ClientSizeChanged(Object sender, EventArgs e)
        {

            int PGBWidth = graphics.GraphicsDevice.Viewport.Width;
            int PGBHeight = graphics.GraphicsDevice.Viewport.Height;

            // Saves the windowed size before PGBWidth and PGBHeight are overwritten with the
            // desktop display mode, so leaving full screen can restore it.
            if (this.option_fullScreen == true && graphics.IsFullScreen == false)
            {
                this.iOldScreenHeight = PGBHeight;
                this.iOldScreenWidth = PGBWidth;
                PGBWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                PGBHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                graphics.IsFullScreen = true;
                graphics.SynchronizeWithVerticalRetrace = true;
            }
            else if (this.option_fullScreen == false)
            {
                // returning to the given window, we don't want to reset things. Thus, the dumbness between option_fullScreen changing and whether we had been fullscreen.
                if (graphics.IsFullScreen == true)
                {
                    PGBWidth = iOldScreenWidth;
                    PGBHeight = iOldScreenHeight;
                }
                // The size actually used, whether restored or current, becomes the remembered
                // window size for the next switch.
                this.iOldScreenWidth = PGBWidth;
                this.iOldScreenHeight = PGBHeight;
                graphics.PreferredBackBufferWidth = PGBWidth;
                graphics.PreferredBackBufferHeight = PGBHeight;
                graphics.IsFullScreen = false;
                graphics.SynchronizeWithVerticalRetrace = false;
            }

            // Sets LinearClamp on sampler slots 0 to 15 one at a time. Each slot has its own try,
            // so a slot that throws does not stop the rest.
            for (int i = 0; i < 16; ++i)
            {
                try
                {
                    graphics.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                }
                catch
                {
                    // do nothing
                }
            }


            // Applies the device changes before the cache check below. A full screen or vsync
            // change therefore takes effect even when the logical size ends up unchanged.
            graphics.ApplyChanges();

            int currentScreenWidth;
            int currentScreenHeight;
            float fAspectRatio;

            // Magnified view divides the size by 1.75. For example, 1920 by 1080 becomes 1097 by
            // 617 after truncation.
            if (option_magnifiedView)
            {
                PGBWidth = (int)((float)(PGBWidth) / 1.75f);
                PGBHeight = (int)((float)(PGBHeight) / 1.75f);
            }

            // Height over width; for example, 1440 / 2560 = 0.5625.
            fAspectRatio = (float)(PGBHeight) / (float)(PGBWidth);

            // A width over 2048 is capped at 2048, with the height scaled by the aspect ratio, so
            // 2560 by 1440 becomes 2048 by 1152. Otherwise each side is clamped on its own, so a
            // tall window of 1000 by 2400 becomes 1000 by 2048 without rescaling the width.
            if (PGBWidth > 2048)
            {
                currentScreenWidth = 2048;
                currentScreenHeight = (int)(2048.0f * fAspectRatio);
            }
            else
            {
                currentScreenWidth = (int)MathHelper.Clamp(PGBWidth, 0, 2048);
                currentScreenHeight = (int)MathHelper.Clamp(PGBHeight, 0, 2048);
            }


            if (this.iCachedScreenWidth == currentScreenWidth && this.iCachedScreenHeight == currentScreenHeight)
            {
                return;
            }

            this.iCachedScreenHeight = currentScreenHeight;
            this.iCachedScreenWidth = currentScreenWidth;


            // The renderer's window size never drops below 1280 by 800, even when the logical size
            // computed above is smaller.
            this.theRenderer.fWindowXSize = Math.Max(currentScreenWidth, 1280);
            this.theRenderer.fWindowYSize = Math.Max(currentScreenHeight, 800);

            // One entry per 32-pixel block of the logical size, not of the renderer's 1280 by 800
            // minimum. For 1280 by 800: 1281/32 times 801/32 is about 1002 blocks, and adding a
            // tenth (100) gives 1102.
            int iNumberOfBlocks = (int)(((1 + currentScreenWidth) / (float)32) * ((1 + currentScreenHeight) / (float)32));
            iNumberOfBlocks += (int)(iNumberOfBlocks / 10.0f); // add 10%, just in case. Probably doesn't need it.
            // Replaced together with the render targets and quad beam parameters each time the
            // logical size changes.
            this.theRenderer.ui_renderblocks = new int[iNumberOfBlocks];
            this.theRenderer.CreateRenderTargets();
            this.theRenderer.CreateQuadBeamParameters();

            try
            {
                this.theRenderer.EndSpriteBatch();
            }
            catch
            {
                // do nothing. Spritebatch is probably ended from the reset, so we'll do nothing.
            }
        }

        #endregion WindowFadeEvents

        #region UIStuff
        /// <summary>
        /// Only sets bHideGameUI; nothing is hidden until the UI reads that flag.
        /// </summary>
        public void HideUI(bool bHideme)
        {
            this.bHideGameUI = bHideme;
        }
        #endregion UIStuff
        /// <summary>
        /// Appends without a duplicate check, so the same tile ID can appear more than once in
        /// overworldRoadTileList.
        /// </summary>
        public void AddTileIDToRoadList(int iNewTile)
        {
            this.overworldRoadTileList.Add(iNewTile);
        }
        // log message enhancements
        public void AppendStringToLog(string addMe)
        {
            // An empty log has nothing to append to, so the text becomes a new entry instead.
            // Otherwise the text is concatenated onto the newest message and that message's time
            // is refreshed, so it reads as one line. currentGameTime must be assigned before the
            // first log call, because every log method reads its TotalGameTime.
            if (this.logMessages[0] == null)
            {
                this.AddStringToLog(addMe);
                return;
            }

            logMessages[0].strMessage += addMe;
            logMessages[0].msgTime = currentGameTime.TotalGameTime;
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;    // second stupid log timer hack
        }
        public void AddStringToLog(string addMe, dmCreature subject = null, bool isVerbose = false)
        {
            // Stores the text before markup conversion, so recall gets the raw string with any
            // markup still in it.
            strLastPrintedTextInLog = addMe;     // for recall

            if (subject != null)
            {
                // With a subject, markup in the text is converted using that creature. Without
                // one, the text is stored unchanged.
                addMe = dmUtilities.ConvertStringMarkupToWords(addMe, subject);
            }

            // Only the exact string "^9[Enter]" is deduplicated. If the newest entry is already
            // that prompt, a second one is dropped, so consecutive prompts don't stack. Any other
            // repeated text is logged again.
            if (addMe == "^9[Enter]" && logMessages[0] != null)
            {
                if (addMe == logMessages[0].strMessage)
                {
                    return;
                }
            }

            // Shifts every entry one slot toward the end, walking from the top down so each slot
            // is copied before it is overwritten. Whatever was in the last slot, index 499, is
            // lost. After adding C to [B, A, null, ...], the log reads [C, B, A, ...].
            for (int i = logMessages.Length - 1; i > 0; i--)
            {
                this.logMessages[i] = logMessages[i - 1];
            }

            // A new object is needed because slot 1 now refers to the former newest entry. Writing
            // into that object would change the older message as well.
            this.logMessages[0] = new logMessageInfo();
            this.logMessages[0].strMessage = addMe;
            this.logMessages[0].msgTime = currentGameTime.TotalGameTime;
            this.logMessages[0].bVerbose = isVerbose;

            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;    // second stupid log timer hack
        }

        /// <summary>
        /// Empties every slot, so the next AppendStringToLog starts a fresh entry. It also resets
        /// the round start time to the current game time.
        /// </summary>
        public void ClearLog()
        {
            for (int i = 0; i < this.logMessages.Length; i++)
            {
                this.logMessages[i] = null;
            }
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }

        /// <summary>
        /// Works the same way as the log shift, but it has no duplicate check and no verbose flag.
        /// The line is also written to the external console while it is open.
        /// </summary>
        public void AddStringToConsole(string addMe)
        {
            // The same top-down shift as the log: the oldest console line in the last slot is
            // dropped.
            for (int i = consoleMessages.Length - 1; i > 0; i--)
            {
                this.consoleMessages[i] = consoleMessages[i - 1];
            }

            this.consoleMessages[0] = new logMessageInfo();
            this.consoleMessages[0].strMessage = addMe;
            this.consoleMessages[0].msgTime = currentGameTime.TotalGameTime;
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;    // second stupid log timer hack

            // Printing is skipped when there is no console window or it has been disposed. The
            // line is kept in consoleMessages either way.
            if (externalConsole != null && !externalConsole.IsDisposed)
            {
                externalConsole.Print(addMe);
            }
        }

        /// <summary>
        /// Resets the round start time to the current game time without adding any text, the same
        /// update every log method makes.
        /// </summary>
        public void UpdateLogRoundTimestamp()
        {
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }
    }
}
