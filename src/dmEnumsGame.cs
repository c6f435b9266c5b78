using System;

namespace DungeonMans
{
    // Indexes a blueprint's metalRequired[]; saved by position, so the order is fixed. The tiers
    // follow the threat of the blueprint, Quensteel lowest. Slot i is paid in armory metal tier
    // i + 1, so there is one slot per dmUtilities.ElementTier; no blueprint asks for the fifth.
    public enum MetalType
    {
        MT_Quensteel,
        MT_Seraphium,
        MT_Dreadmail,
        MT_Pulsemetal,
        MT_Starmetal,
        MT_NumMetals
    }

    // Town threat levels (GazetteerTownEntry.iThreatLevel) from which a town counts as dangerous;
    // 7 is where the overworld starts placing towers and forts.
    public enum ETownThreat
    {
        town_high_threat = 7
    }

    // Monster knowledge ranks (iHero_KnowledgeRank); iRequiredKnowledgeForRank holds the points
    // for ranks 0..2, and the master rank is the last one.
    public enum MonsterKnowledgeRank
    {
        iamonster_master = 3
    }

    // The chroma paint colours a pet bird can be given; each is one bit of the academy's
    // chromaColorsUnlocked mask.
    public enum ChromaMaterial
    {
        num_chroma = 30
    }

    // The class features that power costs and cooldowns look at, by the names the power code
    // uses for them.
    public enum dmClassFeature : ulong
    {
        STAM_RESERVOIR = ClassFeatures.STAM_RESERVOIR,
        FLOW_OF_ARCANA = ClassFeatures.FLOW_OF_ARCANA
    }
}
