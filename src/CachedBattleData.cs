/*
 * Combat statistics gathered from all of an actor's sources are held in CachedBattleData as public
 * fields, lists of script names, lists of procs and lookup dictionaries, and StatusEffectSorter
 * orders dmStatusEffect objects by priority. The default constructor creates empty containers and
 * pre-fills the outgoing damage multiplier table with zeros, leaving the numbers at zero. The copy
 * constructor assigns scalar values directly and builds new lists and dictionaries filled from the
 * source, so later edits to one instance's containers do not show up in the other. bCacheIsDirty
 * is true on every new instance from either constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    /// <summary>
    /// Sorts in ascending iPriority order: for priorities 5 and 2, Compare returns 1, so the
    /// priority 2 effect is placed first. Equal priorities give 0, and List.Sort does not keep the
    /// original order of equal items.
    /// </summary>
    public class StatusEffectSorter : IComparer<dmStatusEffect>
    {
        public int Compare(dmStatusEffect x, dmStatusEffect y)
        {
            // Both arguments must be non-null, because iPriority is read from each without a
            // check.
            if (x.iPriority > y.iPriority)
                return 1;
            if (x.iPriority < y.iPriority)
                return -1;
            else
                return 0;
        }
    }

    // filled with aggregate values from the sum of all sources
    public class CachedBattleData
    {
        public int iMeleeHit;
        public int iOffhandMeleeHit;
        public int iSpellHit;
        public int iRangedHit;
        public int iDefeatArmor;
        public int iDefeatBlock;
        public int iDefeatParry;
        public int iBlock;
        public int iParry;
        public int iDodge;
        public int iArmor;
        public int iSpellPower;
        public int iMainHandAverageDamage;
        public int iOffHandAverageDamage;
        public int iRangedAverageDamage;
        public int iCritChance;
        /// <summary>
        /// After the default constructor this is 0, not 1; nothing in this class sets it to 1.
        /// </summary>
        public float fCritDamageMultiplier;

        // attack power derivatives
        public int iHealthChangePerTurn;
        public int iStaminaChangePerTurn;
        public int iManaChangePerTurn;
        
        public int iAPBonus;
        public float fAPModifier;

        // resource gain modifiers
        public float fResourceGainModifier;
        public float fAdjustAllManaCosts;
        public float fAdjustAllStaminaCosts;

        public int iSecondaryRangedAttacks;
        public int iSecondaryMeleeAttacks;

        // absolute bonuses; may differ from advertised bonus
        public int iBaseHealthBonus;
        public float fBaseStaminaBonus;
        public float fBaseManaBonus;

        public float fAdjustCoinMod;

        // base No damage Bonus on Spells & Attacks
        public int iGloryDamageBonus;

        public int iCyriroAndStremfStatAverage;

        // conditional life steal stuff
        // "A chance on hit to..."
        public float on_hit_vamp_health;
        public float on_hit_vamp_stam;
        public float on_hit_vamp_mana;

        // chance on hit to gain ire/combat focus (AoE)
        public int on_hit_gain_ire;
        public int on_hit_gain_stam;
        public int on_hit_gain_mana;

        // on critical/lethal, these modifiers apply
        public float on_kill_restore_health;
        public float on_kill_restore_stam;
        public float on_kill_restore_mana;

        public float fStamCostReduction;
        public float fManaCostReduction;

        public float fBaseHealthIncrease;

        // acts as 'cache dirty' flag; when cached battle data gets unset, we rebuild it
        public bool bCacheIsDirty = true;
            
        /// <summary>
        /// Each list keeps script names in insertion order and, being a List, accepts the same name
        /// more than once.
        /// </summary>
        public List<string> strOnBlockScripts;
        public List<string> strOnDealCritScripts;
        public List<string> strOnDieScripts;
        public List<string> strOnDodgeScripts;
        public List<string> strOnParryScripts;
        public List<string> strOnSoakScripts;
        public List<string> strOnTakeCritScripts;
        public List<string> strOnTakeHitScripts;
        public List<string> strOnKillTargetScripts;
        public List<string> strOnForcedMoveScripts;
        // is KILLED
        public List<string> strOnKilled;        
        public List<string> strOnCalculateDamageDealt;
        public List<string> strOnCalculateDamageTaken;
        public List<string> strOnEndOfTurn;        
        /// <summary>
        /// Unlike the lists, this holds one script per EAIScriptTakeActionPriority key, ordered by
        /// the key; SortedList.Add throws ArgumentException if that priority already has a script.
        /// </summary>
        public SortedList<EAIScriptTakeActionPriority,string> strEvaluateTakeAction;
        public List<string> strEvaluateHitScripts;
        public List<string> strOnUseConsumableScripts;
       
        // all granted rings, belt, armor, weapon(s) powers
        public List<string> strGrantedPowers;

        /// <summary>
        /// Starts empty after either constructor; the copy constructor fills a new list from the
        /// source's entries.
        /// </summary>
        public List<dmPowerModifier> powerModifiers;

        public List<Proc> procsOnSuccessfulHit;
        public List<Proc> procsOnTakeDamage;

        // items that grant a special immunity to standard dots - "Dazzler"
        public bool bSpecialBleedImmunity;
        public bool bSpecialPoisonImmunity;

        // flat outgoing damage resistance
        // elemental resistances
        public float fFireResistRating;
        public float fIceResistRating;
        public float fPoisonResistRating;
        public float fStarlightResistRating;
        public float fDarkResistRating;

        public bool bBulwarkActive;
        public float fBonusFromHealthToShield;
       
        public float fFireFlatResistPercent;
        public float fIceFlatResistPercent;
        public float fPoisonFlatResistPercent;
        public float fStarlightFlatResistPercent;
        public float fDarkFlatResistPercent;
        public float fAllResistPercent;

        // melee and ranged attack resistances; reduce DMG_MELEE and DMG_RANGED
        public float fMeleeFlatResistPercent;
        public float fRangedFlatResistPercent;

        // reduce DMG_BLEED
        public float fBleedFlatResistPercent;

        // visual overrides for who we're dealing our elemental magic damage types with
        public string strOverrideParticleForSpecialElementalAttacks;
        public DamageTypes dtOverrideElementForSpecialElementalAttacks;

        // affect perks which reduce Status Effect Knockback and Stun
        public float fResistStunPercent;
        public float fResistKnockbackPercent;

        /// <summary>
        /// Keyed by the integer value of a DamageTypes flag rather than by the enum; the default
        /// constructor pre-populates its keys, so indexer reads of those keys succeed without a
        /// prior Add.
        /// </summary>
        public Dictionary<int, float> fOutgoingDamageMultipliers;
        /// <summary>
        /// Starts empty; the copy constructor fills it through the indexer, which overwrites a key
        /// instead of throwing if it is set again.
        /// </summary>
        public Dictionary<MonsterKnowledgeEnum, float> damageBonusAgainstMonsterType;

        public string strAdditionalLookInfo;

        public int iAbsorbShieldValue;
        public int iAbsorbShieldMaxValue;

        public int iMagicFind;

        public float fHealingBonus;

        /// <summary>
        /// Each source damage type maps to at most one replacement type, since a Dictionary allows
        /// one value per key.
        /// </summary>
        public Dictionary<DamageTypes, DamageTypes> damageTypeConversionMap;

        /// <summary>
        /// Containers are created empty, the multiplier table is pre-filled and
        /// strAdditionalLookInfo becomes an empty string; numeric fields stay zero, bools other
        /// than bCacheIsDirty stay false and strOverrideParticleForSpecialElementalAttacks stays
        /// null.
        /// </summary>
        public CachedBattleData()
        {
            strOnBlockScripts = new List<string>();
            strOnDealCritScripts = new List<string>();
            strOnDieScripts = new List<string>();
            strOnDodgeScripts = new List<string>();
            strOnParryScripts = new List<string>();
            strOnSoakScripts = new List<string>();
            strOnTakeCritScripts = new List<string>();
            strOnTakeHitScripts = new List<string>();
            strEvaluateHitScripts = new List<string>();
            strOnKillTargetScripts = new List<string>();

            strGrantedPowers = new List<string>();
            strOnForcedMoveScripts = new List<string>();

            strOnUseConsumableScripts = new List<string>();

            strOnKilled = new List<string>();
            strOnCalculateDamageDealt = new List<string>();
            strOnCalculateDamageTaken = new List<string>();
            strOnEndOfTurn = new List<string>();

            // Created without a comparer, so keys are ordered by the default comparison of the
            // EAIScriptTakeActionPriority enum values.
            strEvaluateTakeAction = new SortedList<EAIScriptTakeActionPriority, string>();

            powerModifiers = new List<dmPowerModifier>();


            fOutgoingDamageMultipliers = new Dictionary<int, float>();
            // Each pass doubles the key, so only single-bit values are added: starting from an
            // integer value of 1, the keys would be 1, 2, 4 and so on up to 1024, and 2048 ends
            // the loop. Every entry starts at 0.0.
            for (DamageTypes i = DamageTypes.DMG_TYPELESS; (int)i < 2048; i = (DamageTypes)((int)i * 2))
            {
                fOutgoingDamageMultipliers.Add((int)i, 0.0f);
            }
            damageBonusAgainstMonsterType = new Dictionary<MonsterKnowledgeEnum, float>();

            // Unlike strOverrideParticleForSpecialElementalAttacks, this starts as an empty string
            // rather than null.
            strAdditionalLookInfo = "";

            damageTypeConversionMap = new Dictionary<DamageTypes, DamageTypes>();
        }

        /// <summary>
        /// The resulting instance shares no List, SortedList or Dictionary object with copy: scalar
        /// values are assigned directly and container contents are added into freshly created
        /// containers.
        /// </summary>
        public CachedBattleData(CachedBattleData copy)
        {
            // quick copy all POD
            iMeleeHit = copy.iMeleeHit;
            iOffhandMeleeHit = copy.iOffhandMeleeHit;
            iSpellHit = copy.iSpellHit;
            iRangedHit = copy.iRangedHit;
            iDefeatArmor = copy.iDefeatArmor;
            iDefeatBlock = copy.iDefeatBlock;
            iDefeatParry = copy.iDefeatParry;
            iBlock = copy.iBlock;
            iParry = copy.iParry;
            iDodge = copy.iDodge;
            iArmor = copy.iArmor;
            iCritChance = copy.iCritChance;
            fCritDamageMultiplier = copy.fCritDamageMultiplier;
            iBaseHealthBonus = copy.iBaseHealthBonus;
            iCyriroAndStremfStatAverage = copy.iCyriroAndStremfStatAverage;
            iGloryDamageBonus = copy.iGloryDamageBonus;
            fBaseStaminaBonus = copy.fBaseStaminaBonus;
            fBaseManaBonus = copy.fBaseManaBonus;
            iSecondaryMeleeAttacks = copy.iSecondaryMeleeAttacks;
            iSecondaryRangedAttacks = copy.iSecondaryRangedAttacks;
            iHealthChangePerTurn = copy.iHealthChangePerTurn;
            iStaminaChangePerTurn = copy.iStaminaChangePerTurn;
            iManaChangePerTurn = copy.iManaChangePerTurn;
            iAPBonus = copy.iAPBonus;
            fAPModifier = copy.fAPModifier;
            iSpellPower = copy.iSpellPower;
            iMainHandAverageDamage = copy.iMainHandAverageDamage;
            iOffHandAverageDamage = copy.iOffHandAverageDamage;
            iRangedAverageDamage = copy.iRangedAverageDamage;
            fAdjustCoinMod = copy.fAdjustCoinMod;

            fResistKnockbackPercent = copy.fResistKnockbackPercent;

            on_hit_vamp_health = copy.on_hit_vamp_health;
            on_hit_vamp_stam = copy.on_hit_vamp_stam;
            on_hit_vamp_mana = copy.on_hit_vamp_mana;
            on_hit_gain_ire = copy.on_hit_gain_ire;
            on_hit_gain_stam = copy.on_hit_gain_stam;
            on_hit_gain_mana = copy.on_hit_gain_mana;

            on_kill_restore_health = copy.on_kill_restore_health;
            on_kill_restore_stam = copy.on_kill_restore_stam;
            on_kill_restore_mana = copy.on_kill_restore_mana;

            fBaseHealthIncrease = copy.fBaseHealthIncrease;

            fManaCostReduction = copy.fManaCostReduction;
            fStamCostReduction = copy.fStamCostReduction;

            fBonusFromHealthToShield = copy.fBonusFromHealthToShield;

            // container types need re-instantiation
            strOnBlockScripts = new List<string>();
            strOnDealCritScripts = new List<string>();
            strOnDieScripts = new List<string>();
            strOnDodgeScripts = new List<string>();
            strOnParryScripts = new List<string>();
            strOnSoakScripts = new List<string>();
            strOnTakeCritScripts = new List<string>();
            strOnTakeHitScripts = new List<string>();
            strEvaluateHitScripts = new List<string>();
            strGrantedPowers = new List<string>();
            strOnKillTargetScripts = new List<string>();
            strOnForcedMoveScripts = new List<string>();
            strOnUseConsumableScripts = new List<string>();

            strOnKilled = new List<string>();
            strOnCalculateDamageDealt = new List<string>();
            strOnCalculateDamageTaken = new List<string>();
            strOnEndOfTurn = new List<string>();

            strEvaluateTakeAction = new SortedList<EAIScriptTakeActionPriority, string>();

            // The proc lists are created here as well, before the copy step adds the source's
            // procs into them.
            procsOnSuccessfulHit = new List<Proc>();
            procsOnTakeDamage = new List<Proc>();

            powerModifiers = new List<dmPowerModifier>();

            // copy
            dmUtilities.AddAllItemsFrom<string>(strOnBlockScripts, copy.strOnBlockScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnDealCritScripts, copy.strOnDealCritScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnDieScripts, copy.strOnDieScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnDodgeScripts, copy.strOnDodgeScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnParryScripts, copy.strOnParryScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnSoakScripts, copy.strOnSoakScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnTakeCritScripts, copy.strOnTakeCritScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnTakeHitScripts, copy.strOnTakeHitScripts);
            dmUtilities.AddAllItemsFrom<string>(strEvaluateHitScripts, copy.strEvaluateHitScripts);

            dmUtilities.AddAllItemsFrom<string>(strOnForcedMoveScripts, copy.strOnForcedMoveScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnKilled, copy.strOnKilled);
            dmUtilities.AddAllItemsFrom<string>(strOnKillTargetScripts, copy.strOnKillTargetScripts);
            dmUtilities.AddAllItemsFrom<string>(strOnUseConsumableScripts, copy.strOnUseConsumableScripts);

            dmUtilities.AddAllItemsFrom<string>(strOnCalculateDamageDealt, copy.strOnCalculateDamageDealt);
            dmUtilities.AddAllItemsFrom<string>(strOnCalculateDamageTaken, copy.strOnCalculateDamageTaken);
            dmUtilities.AddAllItemsFrom<string>(strOnEndOfTurn, copy.strOnEndOfTurn);

            // Enumerating a SortedList yields pairs in key order, and since the source's keys are
            // already unique, Add cannot throw for a duplicate here.
            foreach (KeyValuePair<EAIScriptTakeActionPriority,string> script in copy.strEvaluateTakeAction)
            {
                strEvaluateTakeAction.Add(script.Key, script.Value);
            }

            
            dmUtilities.AddAllItemsFrom<string>(strGrantedPowers, copy.strGrantedPowers);
            dmUtilities.AddAllItemsFrom<Proc>(procsOnSuccessfulHit, copy.procsOnSuccessfulHit);
            dmUtilities.AddAllItemsFrom<Proc>(procsOnTakeDamage, copy.procsOnTakeDamage);

            dmUtilities.AddAllItemsFrom<dmPowerModifier>(powerModifiers, copy.powerModifiers);

            bSpecialBleedImmunity = copy.bSpecialBleedImmunity;
            bSpecialPoisonImmunity = copy.bSpecialPoisonImmunity;
            bBulwarkActive = copy.bBulwarkActive;

            fFireResistRating = copy.fFireResistRating;
            fIceResistRating = copy.fIceResistRating;
            fPoisonResistRating = copy.fPoisonResistRating;
            fStarlightResistRating = copy.fStarlightResistRating;
            fDarkResistRating = copy.fDarkResistRating;
            
            fFireFlatResistPercent = copy.fFireFlatResistPercent;
            fIceFlatResistPercent = copy.fIceFlatResistPercent;
            fPoisonFlatResistPercent = copy.fPoisonFlatResistPercent;
            fStarlightFlatResistPercent = copy.fStarlightFlatResistPercent;
            fDarkFlatResistPercent = copy.fDarkFlatResistPercent;
            fAllResistPercent = copy.fAllResistPercent;

            fMeleeFlatResistPercent = copy.fMeleeFlatResistPercent;
            fRangedFlatResistPercent = copy.fRangedFlatResistPercent;
            fBleedFlatResistPercent = copy.fBleedFlatResistPercent;

            fResistKnockbackPercent = copy.fResistKnockbackPercent;
            fResistStunPercent = copy.fResistStunPercent;

            fResourceGainModifier = copy.fResourceGainModifier;
            fAdjustAllStaminaCosts = copy.fAdjustAllStaminaCosts;
            fAdjustAllManaCosts = copy.fAdjustAllManaCosts;

            // Built from the source instead of the default pre-fill, so the copy holds exactly the
            // source's keys and values, including any added after its construction.
            fOutgoingDamageMultipliers = new Dictionary<int, float>();
            foreach (var kvp in copy.fOutgoingDamageMultipliers)
            {
                fOutgoingDamageMultipliers.Add(kvp.Key, kvp.Value);
            }
            damageBonusAgainstMonsterType = new Dictionary<MonsterKnowledgeEnum, float>();
            foreach (var kvp in copy.damageBonusAgainstMonsterType)
            {
                damageBonusAgainstMonsterType[kvp.Key] = kvp.Value;
            }

            // Strings are immutable, so sharing the reference with the source is enough.
            strOverrideParticleForSpecialElementalAttacks = copy.strOverrideParticleForSpecialElementalAttacks;
            dtOverrideElementForSpecialElementalAttacks = copy.dtOverrideElementForSpecialElementalAttacks;

            strAdditionalLookInfo = copy.strAdditionalLookInfo;

            iAbsorbShieldValue = copy.iAbsorbShieldValue;
            iAbsorbShieldMaxValue = copy.iAbsorbShieldMaxValue;

            iMagicFind = copy.iMagicFind;
            fHealingBonus = copy.fHealingBonus;

            // Rebuilt as a new Dictionary, so adding or removing a conversion on the copy leaves
            // the source's map unchanged.
            damageTypeConversionMap = new Dictionary<DamageTypes, DamageTypes>();
            foreach (var kvp in copy.damageTypeConversionMap)
            {
                damageTypeConversionMap[kvp.Key] = kvp.Value;
            }
        }
    }
}
