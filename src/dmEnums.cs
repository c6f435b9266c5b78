using System;

namespace DungeonMans
{
    // Save-format versions. Each is written to the save as its integer value and compared with
    // < / >= against the value read back, so the members ascend and the last one is the current
    // version written by dmGame.

    public enum DungeonmansGameVersions
    {
        GameVersion_Steam01
    }

    public enum DungeonmansActorVersions
    {
        // dmDeadDungeonmansMemorial reads the memorial rank from 3 on, dmDoor the spiked flag
        // from 6 on.
        version_10 = 10,                        // hotbar data in the hero save
        Its_2023_Hotbars_In_Dmans_Save = 10
    }

    public enum DungeonmansWorldVersions
    {
        Version_1_0_0_gold = 1,                 // older saves get five extra rumored dungeons
        Version_30328 = 2,                      // owning room id per dungeon tile
        // 4: dmDungeonRoom reads the forbid-stairs flag from 4 on
        CorruptionAndWorldMap = 5,              // outdoor boss data
        WorldVersion_FallenCastlesExist = 6
    }

    public enum DungeonmansGazetteerVersions
    {
        // dmGame.Gazetteer LoadGazetteerData gates on the plain numbers 3 to 30.
        v10_Rival = 10,                         // retired flag in the record of a hero
        Version_0_968_Final = 11,               // friendly name and sort rank of monster knowledge
        v15_Retirement = 15,                    // career status in the record of a hero
        GazetteerVersion_ChromaficationPanel = 29,
        GazetteerVersion_Quests = 30            // the quests and the hero's accepted quests
    }

    public enum DungeonmansItemVersions
    {
        // dmHelm reads its stats from 1 on, dmShield its element from 3 on.
        itemVersion_rings = 2,                  // dmRing element
        SAVE_VERSION_4_0_0_ALPHA_48 = 4,        // dmWeapon element with the unleashed damage string
        ItemVersion_1_6_Unleashed = 4
    }

    public enum DungeonmansArmoryVersions
    {
        eArmoryVersion_1 = 1,                   // upgrade ranks
        eArmoryVersion_2 = 2,                   // hammer unlocks
        eArmoryVersion_3 = 3,                   // wargear vault
        eArmoryVersion_4 = 4,                   // blueprints
        ArmoryVersion_Blueprints = 4
    }

    // Written to settings.ini by name and read back with Enum.TryParse; a failed parse gives 0.
    public enum DungeonmansMasterBuildVersion
    {
        Version_PreV1,
        Version_1_SaveFileFix,
        Version_1_GamepadUpdates,
        WizardsHollow
    }

    // Steps of +1 turn 45 degrees clockwise, +2 turn 90 degrees; even values are the cardinals.
    public enum CompassDirection
    {
        CD_N,
        CD_NE,
        CD_E,
        CD_SE,
        CD_S,
        CD_SW,
        CD_W,
        CD_NW,
        CD_MAX,
        CD_COUNT = CD_MAX,
        CD_TOTAL = CD_MAX,
        CD_NumDirs = CD_MAX,
        CD_NumCompassDirections = CD_MAX,
        directional_CD_Num = CD_MAX,
        CD_INVALID = CD_MAX,
        NOT_SET = CD_MAX,
        MAX = CD_MAX
    }

    // Single-bit flags, walked by doubling from DMG_TYPELESS up to DMG_MaxTypes; a value of 0
    // means untyped.
    [Flags]
    public enum DamageTypes
    {
        DMG_NULL = 0,
        DMG_NONE = 0,
        DMG_TYPELESS = 1,
        DMG_MELEE = 2,
        DMG_RANGED = 4,
        DMG_SPELL = 8,
        DMG_FIRE = 16,
        DMG_ICE = 32,
        DMG_POISON = 64,
        DMG_STARLIGHT = 128,
        DMG_PURPLE = 256,
        DMG_BLEED = 512,
        DMG_RANDOMELEMENT = 1024,
        DMG_MaxTypes = 2048,

        DMG_ARCANE = DMG_PURPLE,                // last of the elements, fire through arcane
        DT_SLASHING = DMG_MELEE,
        DT_PIERCING = DMG_RANGED
    }

    // Indexes terrainTileTypes, terrainTextureIDs, overworldTerrainTextureIDs and the render
    // scores (all sized 42), and is saved as a byte per tile. The fixed indices used by the
    // level builders are 0 (plains/ground), 5 (badlands), 13 (door), 18 (dungeon base) and
    // 27 (wall). IsFloor, IsWall, IsFence and IsSky test the contiguous ranges below.
    public enum TerrainType
    {
        TT_PLAINS = 0,
        TT_ROAD,
        TT_WATER,
        TT_MOUNTAIN,
        TT_FOREST,
        TT_BADLANDS,
        TT_FORESTMOUNTAIN,
        TT_BADLANDS_BUSTED_MOUNTAIN,
        TT_CORRUPT_PLAINS,
        TT_CORRUPT_CRYSTAL,
        TT_DESERT,
        TT_SWAMP,
        TT_MPORT,
        TT_DOOR,
        TT_PATH1,
        TT_PATH2,
        TT_HALLWAY,
        TT_TREE,
        TT_DUNGEON_BASE,
        TT_DUNGEON_EXPANSION_SEED,
        TT_DUNGEON_ERROR,

        // floors: TT_COBBLE .. TT_ROOF_TOP
        TT_FLOOR,
        TT_FLOOR2,
        TT_FLOOR3,
        TT_FLOOR4,
        TT_FLOOR5,

        // walls: TT_SOLIDWALL .. TT_GATE_ARCH_NOBBLE, holding the see-through fences and gates
        // TT_GATE_PORTCULLIS_NS_CLOSED .. TT_GATE_PILLAR_2
        TT_WALL_INTERIOR,
        TT_WALL,
        TT_WALL2,
        TT_WALL3,
        TT_FENCE,
        TT_FENCE2,
        TT_FENCE3,
        TT_GATE,

        TT_EXTERIOR_NORMAL,
        TT_NODRAW,
        TT_SKYBRIDGE_EDGE,

        // sky: TT_SPARKLER .. TT_STEAM
        TT_SPARKLER,
        TT_STEAM,

        TT_CHEST,
        TT_SECRET,
        TT_EXIT,
        TT_MAX,

        // A tile with no terrain or path set holds 0.
        TT_NONE = TT_PLAINS,
        TT_NULL = TT_PLAINS,
        TT_NOTHING = TT_PLAINS,
        TT_UNINITIALIZED = TT_PLAINS,
        TT_GRASSLAND = TT_PLAINS,
        TT_GRASS = TT_PLAINS,
        TT_WILDGRASS = TT_PLAINS,
        TT_MOUNTAINS = TT_MOUNTAIN,

        TT_COBBLE = TT_FLOOR,
        TT_ROOF_TOP = TT_FLOOR5,
        TT_SOLIDWALL = TT_WALL_INTERIOR,
        TT_GATE_PORTCULLIS_NS_CLOSED = TT_FENCE,
        TT_GATE_PILLAR_2 = TT_GATE,
        TT_GATE_ARCH_NOBBLE = TT_GATE,

        // Render score slots that share a terrain slot: the exit family, and the ones the
        // border pass never draws.
        TT_EXIT_EDGE = TT_EXIT,
        TT_EXIT_WALL = TT_EXIT,
        TT_SWITCH = TT_EXIT,
        TT_STAIRS = TT_EXIT,
        TT_FOG = TT_EXIT,
        TT_SNOOPIN_FOR_BREAD = TT_EXIT,
        TT_MAGIC_SPINNER = TT_NODRAW,
        TT_SHRINE = TT_NODRAW,
        TT_TRAP = TT_NODRAW,
        TT_PITFALL = TT_NODRAW,
        TT_PIT_EDGE = TT_NODRAW
    }

    public enum EActorState
    {
    }

    // Thirteen equipment slots; equippedItems[] and the paper doll positions share the index.
    // RecalculateCurrentEquippedFlag reads the hands at 7 and 8.
    public enum ESlot
    {
        ES_Head,
        ES_Neck,
        ES_Shoulders,
        ES_Chest,
        ES_Glove,
        ES_Pants,
        ES_Boots,
        ES_RightHand,
        ES_LeftHand,
        ES_Ranged,
        ES_RingLeft,
        ES_RingRight,
        ES_BirdEggPocket,
        ES_MAX,

        ES_Last = ES_BirdEggPocket,
        ES_TOTAL = ES_MAX,
        ES_MAX_POSITIONS = ES_MAX,
        kMaxItemLocations = ES_MAX,

        ES_Mainhand = ES_RightHand,
        ES_Main = ES_RightHand,
        ES_Melee = ES_RightHand,
        SLOT_WEAPON = ES_RightHand,
        ES_Offhand = ES_LeftHand,
        ES_OffHand = ES_LeftHand,

        // paper doll position names
        HELM = ES_Head,
        NECK = ES_Neck,
        SHOULDERS = ES_Shoulders,
        ARMOR = ES_Chest,
        GLOVE = ES_Glove,
        PANTS = ES_Pants,
        BOOTS = ES_Boots,
        INVENTORY3 = ES_RightHand,
        INVENTORY2 = ES_LeftHand,
        WANDINVENTORY2 = ES_Ranged,
        LRING = ES_RingLeft,
        RRING = ES_RingRight,
        EGG = ES_BirdEggPocket
    }

    // Item flags held in the ulong itemInfoFlags / proficientEquippableTypes / currentEquipped.
    // The numbers follow the literals the code tests: 2 melee weapon, 32 sword (either hand),
    // 64 two-handed, 128 shield, 256 light, 512 medium, 1024 heavy armor, 2048 polearm,
    // 16384 wizard staff; 4096 is the dual-wield bit and 262144 the carrying bit.
    [Flags]
    public enum ItemInformation : ulong
    {
        IT_RANGED = 1,
        IT_MELEE = 2,
        INFO_1H = 4,
        INFO_AXE = 8,
        INFO_BOW = 16,
        INFO_SWORD = 32,
        INFO_2H = 64,
        IT_SHIELD = 128,
        IT_LIGHTARMOR = 256,
        IT_MEDARMOR = 512,
        IT_HEAVYARMOR = 1024,
        INFO_POLEARM = 2048,
        INFO_MAGIC_STAFF = 16384,
        INFO_HAMMER = 32768,
        II_Gloves = 65536,
        II_BLOCKMAGIC = 131072,
        IT_CLOTHING = 524288,                   // every hero is proficient in it

        II_1H = INFO_1H,
        II_2H = INFO_2H,
        II_LightArmor = IT_LIGHTARMOR,
        II_MedArmor = IT_MEDARMOR,
        II_HeavyArmor = IT_HEAVYARMOR
    }

    // Bound by name in keybinds.txt. The eight moves are 0..7; the number-row hotbar keys are
    // the ten values 43..52 and the F-key bottom hotbar keys ten more in a row.
    public enum ActionButton
    {
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,

        NoAction,
        AnyAction,
        Wait,
        Enter,
        Close,
        Select,
        Backspace,
        Use,
        Target,
        RangedTarget,
        EnterArea,
        EnterAreaUp,
        EnterAreaDown,
        RestUntilHealed,
        SaveGame,
        ShowMap,
        OpenGameMenu,
        ShowCharacterStatus,
        ShowMasteries,
        ShowUsablePowers,
        ShowHelp,
        ShowQuests,
        ShowInventory,
        ShowEquipment,
        OpenPetMenu,
        IdentifySelectedItem,
        DropItem,
        LockInventoryItem,
        ToggleFullCombatLog,
        CombatLogUp,
        CombatLogDown,
        CombatLogscrollDownFast,
        CombatLogScrollUpFast,
        InventoryScrollDownFast,
        InventoryScrollUpFast,

        Hotbar1 = 43,
        Hotbar2,
        Hotbar3,
        Hotbar4,
        Hotbar5,
        Hotbar6,
        Hotbar7,
        Hotbar8,
        Hotbar9,
        Hotbar10,

        UseSlotF1,
        UseSlotF2,
        UseSlotF3,
        UseSlotF4,
        UseSlotF5,
        UseSlotF6,
        UseSlotF7,
        UseSlotF8,
        UseSlotF9,
        UseSlotF10,

        MouseWheel_Up,
        MouseWheel_Down,
        MouseTakeStep,
        MouseAttackMelee,
        MouseAttackRanged,
        MouseExecuteSkill,
        ContextMenu_ViaRClick,
        ContextMenu_ViaGamepad,
        GamepadSmartAttack,
        GamepadTargetLeft,
        GamepadTargetRight,
        GamepadTargetUp,
        GamepadTargetDown,
        DecreaseHotbarIndex,
        IncreaseHotbarIndex,
        DialogA,
        DialogB,
        DialogC,
        DialogD,
        DialogE,
        DialogYes,
        DialogNo,
        Debug,
        Console,
        Editor_0,
        Editor_1,
        Editor_2,
        Editor_3,
        Editor_W,
        Editor_A,
        Editor_S,
        Editor_D,

        ArrowKey_Up = Up,
        Numpad_Up = Up,
        ArrowKey_Down = Down,
        Numpad_Down = Down,
        RecordSlot1 = Hotbar1,
        Slot1 = Hotbar1,
        Power_01 = Hotbar1,
        BottomHotbar1 = UseSlotF1
    }

    public enum MouseActionState
    {
        look,
        spell,
        wizard_staff_ranged,
        ranged,
        move,
        onestep,
        melee,
        jibba,
        wait,
        useskill,
        uipointer,
        entergateway,
        identify,
        identify_blocked,
        swap_position,
        shop,
        dragobject
    }

    public enum EHotbarInteractResult
    {
        ActionSuccess,
        ActionDenied
    }

    public enum EHotbarableSpriteCondition
    {
        Color
    }

    // Parsed from the data (Content/MonsterKnowledge/knowledgedata.txt holds one line per value
    // below num_monster_knowledge_enums); MAX marks "not set". There are sixteen kinds: the
    // museum stands one statue per kind in a 4 by 4 grid.
    public enum MonsterKnowledgeEnum
    {
        none,
        unknown_enemy,
        greater_beasts,
        bees,
        scrobolds,
        slimes,
        brigands,
        undead,
        purpleonians,
        snakes,
        scorpions,
        elementals,
        birds,
        dungeonmens,
        wildlife,
        constructs,
        num_monster_knowledge_enums,
        MAX = num_monster_knowledge_enums
    }

    // The name is the track's name in the audio content.
    public enum TrackListing
    {
        academy,
        ruined_academy,
        town_01,
        echo_battle,
        boss_01,
        boss_02,
        boss_big,
        dungeon_victory_01,
        player_died,
        MAX_TRACKS
    }

    // Indexes the four stat arrays.
    public enum CharacterStat
    {
        STAT_Stremf,
        STAT_Skills,
        STAT_Science,
        STAT_Cyriro,
        LAST
    }

    public enum SongAndDanceType
    {
        none,
        new_dungeon,
        player_died,
        credits,
        level_up,
        experience_bees,
        castle_gate_down,
        dungeon_boss_killed,
        highlight_characters,
        reveal_item,
        blue_light_explosion,
        counter_attack,
        refreshments_counter,
        absorb_sprite,
        shatter_world,
        rest_inn
    }

    // Indexes iMoneyByCurrency[4].
    public enum CoinType
    {
        CT_COPPER,
        CT_SILVER,
        CT_GOLD,
        CT_PLATINUM
    }
}
