/*
 * Game-wide enumerations: achievement and leaderboard names, particle behaviour, the pay-to-lose
 * modifier list, and the states and kinds used by quests, shops, doors, dialogs, menus and fades.
 * A member with no given value takes its position counted from 0. A member set to another member's
 * name is an alias holding that same value. Several of these values leave the program, as integers
 * in saves, as names in data files or as Steam names, so reordering, inserting or renaming members
 * changes what already-written data means. A field of any of these types that is never set holds
 * 0, the first member.
 */
namespace DungeonMans
{
    // The Steam achievement name is the member name.
    public enum AchievementEnum
    {
        /// <summary>
        /// DECLINE_MONSTER_PARTY is 0 and MASTERY_POINTS_40 is 20; renaming a member changes the
        /// name given to Steam, so each must match the achievement defined there.
        /// </summary>
        DECLINE_MONSTER_PARTY,
        PROOFS_STOCKPILE_ONE,
        PROOFS_STOCKPILE_FIFTY,
        PROOFS_STOCKPILE_FIVE_HUNDRED,
        PARTY_STARTED_RIGHT,
        DEFEAT_DANCE_COMMANDER,
        GOING_HAM,
        COMPLETE_ALCHEMY_LAB,
        COMPLETE_LIBRARY,
        MOSTLY_KILL_COUNT,
        OPEN_ALL_ACADEMY,
        IRONMANS,
        REVEAL_SPIRE,
        CLEAR_GAME,
        MASTER_AND_SCROMANDER,
        VEDAR_GAL_GET,
        OPEN_PANDEMONIUM,
        LEGENDARY_GET,
        MASTERY_POINTS_20,
        MASTERY_POINTS_30,
        MASTERY_POINTS_40
    }

    public enum AchievementScope
    {
        /// <summary>
        /// The only member, so every named value of this type is global, 0.
        /// </summary>
        global
    }

    // Parsed from item and set bonus data in lower case; none is slot 0 of the eight set slots.
    public enum eItemSet
    {
        /// <summary>
        /// none is 0, the value any eItemSet holds until it is assigned.
        /// </summary>
        none
    }

    public enum ParticleEndCondition
    {
        /// <summary>
        /// PEC_Lifespan is 0, the value an unassigned end condition holds; PEC_AnimOver is 3.
        /// </summary>
        PEC_Lifespan,
        PEC_ReachDestination,
        PEC_NoEnd,
        PEC_AnimOver
    }

    public enum ParticleMoveStyle
    {
        /// <summary>
        /// Fourteen styles, PMS_Direct at 0 through PMS_CurvedJump at 13.
        /// </summary>
        PMS_Direct,
        PMS_Gravity,
        PMS_BobAroundPoint,
        PMS_Static,
        PMS_TowardsDest,
        PMS_Random,
        PMS_Fall,
        PMS_Rise,
        PMS_RotateAroundPoint,
        PMS_Fountain,
        PMS_Meteor,
        PMS_Toss,
        PMS_Gather,
        PMS_CurvedJump
    }

    public enum LOSCalculationType
    {
        LOSCalc_HeroLOS,
        LOSCalc_IsLit
    }

    public enum SpecialMovementType
    {
        None,
        Teleport,
        Dash,
        Jump,
        Knockback,
        /// <summary>
        /// Default is another name for None, 0, the value an unassigned movement type already
        /// holds.
        /// </summary>
        Default = None
    }

    public enum OverworldEncounterStartCondition
    {
        normal,
        player_ambushed,
        /// <summary>
        /// enemy is an alias holding 1, the same value as player_ambushed, so there are only two
        /// distinct conditions.
        /// </summary>
        enemy = player_ambushed
    }

    // Parsed by name from the P2L page data; indexes dmPay2Lose.modifiers.
    public enum EPay2LoseModifiers
    {
        /// <summary>
        /// Values run from 0 here to 103 for monster_can_nurphe, 104 in all; an array indexed by
        /// this enum needs 104 slots, and inserting a member moves the index of every later one.
        /// </summary>
        power_cooldown,
        power_cost_increase,
        power_strain_increase,
        power_fail_random,
        player_max_health_down,
        player_resources_down,
        player_resists_down,
        player_no_recover,
        player_recovery_down,
        player_xp_down,
        player_level_cap,
        player_level_death_cap,
        player_level_random_book,
        player_bleed_on_damage,
        player_action_lost_on_big_hit,
        player_permanent_damage,
        hero_move_random,
        hero_move_only_cardinal,
        hide_hero_health,
        hide_area_difficulty,
        status_good_penalty,
        status_bad_extra,
        status_removal_fail,
        hunger_active,
        hunger_you_die,
        hunger_less_damage,
        hunger_food_percent,
        sleepyness_active,
        sleep_bad_in_dungeon,
        wounding_chance,
        wounding_damage_ratio,
        wounding_permanent,
        wounding_prevent_potions_heal,
        wounding_prevent_overworld_heals,
        inventory_item_cap,
        inventory_items_vanish_on_area_change,
        inventory_break_on_damage,
        armor_break_on_hit,
        weapon_durability,
        weapon_durability_no_hammers,
        consumable_no_id,
        consumable_cooldown,
        consumable_poison,
        consumable_stun,
        bs_all_gear_stuck,
        bs_proofs_kill,
        bs_consumables_kill,
        bs_deathblow,
        bs_no_xp_mastery,
        bs_trick_knee,
        shop_no_enter,
        shop_sell_price_down,
        shop_buy_price_up,
        shop_loot_max_rank,
        town_no_enter,
        academy_no_battlemaster,
        academy_no_headmaster,
        academy_no_id,
        academy_need_more_proofs,
        academy_one_visit_level,
        dungeon_door_stuck,
        dungeon_wandering_teleport,
        dungeon_end_early,
        dungeon_hide_portals,
        dungeon_no_mundane,
        dungeon_no_adventurous,
        dungeon_no_pillage,
        dungeon_teleport_gear,
        dungeon_no_map,
        stairs_block_if_monster,
        tower_empty_treasury,
        treasure_vanish,
        treasure_explode_on_vanish,
        loot_drop_down,
        proof_drop_down,
        boss_loot_down,
        champ_loot_down,
        ak_loot_down,
        base_mon_health,
        base_mon_recovery,
        base_mon_damage_done,
        base_mon_damage_taken,
        champ_max_health,
        champ_damage_done,
        champ_damage_taken,
        champ_add_nurphe,
        ak_max_health,
        ak_damage_done,
        ak_damage_taken,
        boss_max_health,
        boss_damage_done,
        boss_damage_taken,
        warlord_max_health,
        warlord_damage_done,
        warlord_damage_taken,
        warlord_buddies,
        monspecial_hidechamp,
        monspecial_return_as_champ,
        monspecial_death_thorns,
        random_bees,
        random_twicemonster,
        blink_towards_goal,
        monster_attack_bleed,
        monster_can_nurphe
    }

    public enum RemoveItemResult
    {
        CanRemove,
        Cursed,
        P2LItemLockedForever,
        BagsFull,
        /// <summary>
        /// Ok holds 0 like CanRemove, so comparing a result against either name gives the same
        /// answer.
        /// </summary>
        Ok = CanRemove
    }

    // Saved as an int.
    public enum QuestGiverState
    {
        /// <summary>
        /// Written as 0, 1 and 2 in this order; reordering or inserting members changes what a
        /// saved value reads back as.
        /// </summary>
        QGS_ReadyToGiveQuest,
        QGS_WantToAcceptTurnInButNotComplete,
        QGS_QuestComplete
    }

    // Saved by name. A new entry is undiscovered; once seen it becomes unvisited_but_seen.
    public enum LocationStatus
    {
        undiscovered,
        rumored,
        unvisited_but_seen,
        visited,
        cleared,
        unavenged,
        /// <summary>
        /// unvisited holds 0 like undiscovered. Parsing either name gives 0, but turning 0 back
        /// into a name can give either one, since a value with two names has no fixed string form.
        /// </summary>
        unvisited = undiscovered
    }

    public enum ESetActorFacingOnEnd
    {
        noChangeToFacingOnEnd,
        right,
        /// <summary>
        /// asIs is another name for 0, noChangeToFacingOnEnd; right is 1.
        /// </summary>
        asIs = noChangeToFacingOnEnd
    }

    // The three tabs of the death log, left to right.
    public enum EDeathLogSections
    {
        character_stats,
        log,
        hints
    }

    public enum ECoroutineState
    {
        /// <summary>
        /// running is 0, so a state field that was never assigned reads as running.
        /// </summary>
        running,
        paused,
        finished
    }

    // Indexes the two bird stat arrays.
    public enum EBirdStatAxis
    {
        toughspeedy,
        rangedmelee,
        /// <summary>
        /// The long names are aliases of the short ones, 0 and 1, so both index the same entry of
        /// each stat array.
        /// </summary>
        tough_vs_swift = toughspeedy,
        ranged_vs_melee = rangedmelee
    }

    public enum DoorOrientation
    {
        /// <summary>
        /// we_just_dont_know is 0, the orientation held by a field whose value was never set.
        /// </summary>
        we_just_dont_know,
        e_w,
        n_s
    }

    public enum CreatureGender
    {
        male,
        female,
        creature,
        other
    }

    public enum WeightDamageRoll
    {
        none,
        avg_roll
    }

    public enum TransactionType
    {
        PlayerBuyFromMerchant,
        PlayerSellToMerchant,
        StoreWargear,
        TakeWargear,
        PlayerSellMeat,
        BuyBirdStuff,
        PlayerSellAllTrash
    }

    public enum TargetingReason
    {
        TR_None,
        TR_Look,
        TR_MouseLook,
        TR_GamepadLook,
        TR_RangedAttack,
        TR_SpecialAttack,
        TR_AttackPrimary,
        TR_Straight
    }

    // Parsed by name from status effect data.
    public enum StatusEffectType
    {
        NONE,
        BUFF_OFFENSE,
        BUFF_DEFENSE,
        DEBUFF_OFFENSE,
        DEBUFF_DEFENSE
    }

    public enum SlidingPanelState
    {
        panel_in,
        sliding_out,
        panel_out,
        sliding_in
    }

    // Saved as an int.
    public enum ShopType
    {
        /// <summary>
        /// Saved as 0 for ST_Inn through 3 for ST_Tavern; changing the order changes which shop a
        /// saved value means.
        /// </summary>
        ST_Inn,
        ST_Weapons,
        ST_Armor,
        ST_Tavern
    }

    public enum ScreenFadeState
    {
        no_fade,
        fading_down_to_black,
        black,
        fading_up_from_black,
        fading_up_from_white
    }

    // Saved as an int.
    public enum QuestType
    {
        QT_KILL_MONSTER,
        QT_ITEM,
        QT_KILL_SPECIFIC_MONSTER,
        /// <summary>
        /// QT_KILL and QT_KILL_MONSTERS both hold 0 like QT_KILL_MONSTER, so any of the three is
        /// saved as 0; QT_ITEM is 1 and QT_KILL_SPECIFIC_MONSTER 2.
        /// </summary>
        QT_KILL = QT_KILL_MONSTER,
        QT_KILL_MONSTERS = QT_KILL_MONSTER
    }

    public enum QuadBeamUpdateType
    {
        none,
        pulse,
        shrink_during_fade
    }

    public enum PayloadHitResult
    {
        hit,
        armor,
        dodge,
        parry,
        block
    }

    // Saved as an int.
    public enum NPCWanderMode
    {
        /// <summary>
        /// Saved as 0 for NWM_HOLD_STILL up to 3 for NWM_WAYPOINTS.
        /// </summary>
        NWM_HOLD_STILL,
        NWM_RANDOM,
        NWM_STAY_NEAR_ANCHOR,
        NWM_WAYPOINTS
    }

    public enum LevelEditMode
    {
        none,
        mountain
    }

    // Keys 1, 2 and 3 of the level editor.
    public enum LevelEditBrushType
    {
        tiles,
        objects,
        paint_rooms,
        /// <summary>
        /// grounds holds 0 like tiles, so it names the same brush.
        /// </summary>
        grounds = tiles
    }

    // The Steam leaderboard name is the member name.
    public enum Leaderboard
    {
        /// <summary>
        /// As with achievements, renaming a member changes which Steam leaderboard it names;
        /// total_xp is 0 and books_eaten_lol 8.
        /// </summary>
        total_xp,
        total_xp_ironmans,
        highest_map_clear,
        highest_map_clear_ironmans,
        highest_p2l_clear,
        highest_p2l_clear_ironmans,
        LB_BrutalityWithHighestLevelReached,
        LB_BrutalityWithHighestLevelReachedIronmans,
        books_eaten_lol
    }

    public enum HeroDialogReason
    {
        HERODR_JustADialog,
        HERODR_LeaveArea,
        HERODR_AskForRest,
        HERODR_QuitGame,
        HERODR_SendFeedback,
        HERODR_NewOverworld,
        HERODR_ResetAcademy,
        HERODR_AcademyRewards,
        HERODR_ShopTransaction,
        HERODR_EquipRing,
        HERODR_Equip1HWeaponInHands,
        HERODR_TryingToShootSelf,
        HERODR_EnterFiniteDungeon,
        HERODR_EnterTrivialArea,
        HERODR_CannotEnterClearedTrivialArea,
        HERODR_FoundOverworldLocation,
        HERODR_EnterOutdoorEncounter,
        HERODR_OutdoorAmbush,
        HERODR_OutdoorRescueRetiredMans,
        HERODR_EnterMonsterPartyPortal,
        HERODR_CraplordBanter,
        ADVENTUREMAP_EnterDungeon,
        ITEM_TryDestroy,
        SCROBOSS_StartQuest01,
        SCROBOSS_StartQuest02,
        SCROBOSS_StartQuest03,
        SCROBOSS_TurnInPoofs,
        HALLOWEEN_FirstUseScroll,
        HALLOWEEN_AnsweredScroll,
        PURPLETOWER_Floor2,
        ZIRCON_ShillDialog,
        P2L_ShillDialog
    }

    // Saved as an int in the record of each hero.
    public enum HeroCareerStatus
    {
        /// <summary>
        /// UNKNOWN is 0 and alive_and_wandering 10; a saved int is read back through this order, so
        /// a new status belongs at the end.
        /// </summary>
        UNKNOWN,
        adventuring,
        rejected_from_academy,
        dead_and_buried,
        dead_and_ghost_teacher,
        dead_and_forgotten,
        dead_and_adventuring,
        dead_after_retirement,
        alive_and_teaching,
        alive_and_shopkeeping,
        alive_and_wandering
    }

    // Saved as an int.
    public enum GatewayDirection
    {
        /// <summary>
        /// Saved as 0 for down, 1 for up, 2 for portal.
        /// </summary>
        down,
        up,
        portal
    }

    public enum GameTurnPhase
    {
        WaitForHeroAction,
        MonsterAction,
        TrapAction,
        RecoverAP,
        PauseGamePhase,
        NoGameEditPhase
    }

    // The game menu tabs, in the order of the tab array.
    public enum GameMenuTabInfo
    {
        /// <summary>
        /// The values 0 to 5 are the tab positions, so a tab moved in the array needs its member
        /// moved to match.
        /// </summary>
        GMTI_Character,
        GMTI_Equipment,
        GMTI_mAsteries,
        GMTI_UseItem,
        GMTI_Quests,
        GMTI_Help
    }

    public enum FadeEvents
    {
        do_nothing,
        resume_game,
        start_new_game,
        change_map,
        create_new_overworld,
        wake_up_inn,
        show_death_screen
    }

    public enum ETirednessState
    {
        not_tired,
        tired,
        asleep
    }

    public enum ETangledeepFundingState
    {
        unknown,
        not_yet,
        funded_woot
    }

    // Saved as an int; an unknown portal rolls its kind the first time it is used.
    public enum ESurprisePortalType
    {
        /// <summary>
        /// unknown is 0, which an unassigned portal type also holds; the three known kinds are 1 to
        /// 3.
        /// </summary>
        unknown,
        normal,
        send_only_gear,
        send_player_but_not_gear
    }

    public enum EDungeonDissolveSelectResult
    {
        no_gateways,
        town_selected,
        mountain_fortress_selected,
        dread_spire_selected,
        academy_selected,
        ruined_academy_selected,
        temple_of_the_stars_selected
    }

    public enum EDoorStuckState
    {
        unassigned,
        yes,
        no
    }

    // The nine tiles of a dialog box; the row builders write these numbers.
    public enum CymeroNewDialogBlock
    {
        /// <summary>
        /// Values 0 to 8, TopLeft through Center; the order fixes the number each tile is written
        /// as.
        /// </summary>
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        TopSide,
        RightSide,
        LeftSide,
        Bottom,
        Center
    }

    // The class data gives the difficulty as a number.
    public enum CharacterClassDifficulty
    {
        /// <summary>
        /// basic is 0 through professional 3; casting a number outside 0 to 3 gives an enum value
        /// with no name rather than an error.
        /// </summary>
        basic,
        normal,
        advanced,
        professional
    }

    // The title menu entries, top to bottom.
    public enum MainMenuOption
    {
        /// <summary>
        /// load_game is 0 and quit 6, the entries' positions from the top.
        /// </summary>
        load_game,
        new_academy,
        options,
        leaderboards,
        community,
        credits,
        quit
    }
}
