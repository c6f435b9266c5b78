using System;

namespace DungeonMans
{
    /// <summary>
    /// One bit per class feature in the 64-bit enabledClassFeatures mask. Perks grant them by name
    /// with "classfeature" keys (parsed ignoring case); the code tests the bits below.
    /// </summary>
    [Flags]
    public enum ClassFeatures : ulong
    {
        madman = 1UL << 0,                          // +1/5 of every mana gain, at least 1
        CAN_GAIN_DEADPULSES = 1UL << 1,             // deadpulses, and a deadpulse on each kill
        combat_mana_regen = 1UL << 2,               // mana keeps regenerating in combat
        deadpulse_defense = 1UL << 3,               // hits on champions and bosses spawn deadpulses
        deadpulse_offense = 1UL << 4,               // losing deadpulses sets off their offense effect
        bookworm = 1UL << 5,                        // books are eaten whole and restore everything
        scouting = 1UL << 6,                        // never ambushed, always escapes encounters
        read_the_sky = 1UL << 7,                    // reveals the stellar anvil when close to it
        dungeon_sense = 1UL << 8,                   // +30 dungeon sense
        treasure_hunter = 1UL << 9,                 // richer chests and monster treasure tables
        identify_on_pickup = 1UL << 10,
        ranger_focus = 1UL << 11,
        bend_like_a_reed = 1UL << 12,               // with three medium armor pieces
        aristocrat = 1UL << 13,                     // vendors pay a third and charge triple
        defensemans_mechanism = 1UL << 14,          // a champion always waits in the finite dungeon
        remote_scouting = 1UL << 15,                // scouting effect on the overworld
        master_of_fiscal_organization = 1UL << 16,  // more loot in barrels and urns
        STAM_RESERVOIR = 1UL << 18,                 // double regen, powers cost 20% more
        daily_challenge = 1UL << 19,
        reactive_linens = 1UL << 20,                // with three light armor pieces
        take_them_with_you = 1UL << 21,
        ire = 1UL << 22,
        mad_thirsty = 1UL << 24,                    // free potions, one charge a turn
        FLOW_OF_ARCANA = 1UL << 25,                 // cooldowns above 3 rounds become 3
        hex_mode = 1UL << 26,
        battle_cry = 1UL << 27,
        polearm_mastery = 1UL << 28,                // a polearm counts as a two-handed weapon
        tempo = 1UL << 29,
        throw_empty_objects = 1UL << 30,
        psychomanipulation = 1UL << 31,             // longer good and bad status effects
        despair = 1UL << 32,
        staff_damage_augment = 1UL << 33,
        staff_enchant_augment = 1UL << 34
    }
}
