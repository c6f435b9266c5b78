/*
 * Describes an item enchantment built from an entity definition: its name pieces, a cost
 * multiplier, curse, salty and wargear flags, tier and scaling data, and required item-information
 * bits. BuildFromEntityDef fills the fields from key/value pairs, and InitFromArchetype copies
 * them from an already built archetype; both hand over to the base perk afterwards. At combat time
 * ApplyModifiersToOutgoingDamage folds the perk's damage-dealt modifiers into a list of hits,
 * either reshaping the first entry or appending extra elemental hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DungeonMans
{
    public class dmMagicModifier : dmPerk
    {
        public String strPrefix;
        public String strPostfix;
        public float fCostMultiplier;
        public bool bThisIsACurse;
        public int iForceSetNumberModifier; //for Masterwork
        public int iMinimumMagicModifier;
        public bool bSalty;
        public bool bWargear;
        public int iHammerTier;
        /// <summary>
        /// Filled together with iScaleIfGearIsAtLeastThisTier from a single "scaleif" def entry;
        /// neither is read anywhere else in this class.
        /// </summary>
        public String strNextMagicModToScaleTo;
        public int iScaleIfGearIsAtLeastThisTier;

        /// <summary>
        /// Bitmask of ItemInformation values; every "requirediteminfo" entry ORs one more bit in,
        /// so bits accumulate and are never cleared here.
        /// </summary>
        public ulong itemInfoFlags;
        public String strUniqueFamily;
        /// <summary>
        /// Set from the "hidden" def key.
        /// </summary>
        public bool bDoNotCountThisEnchantWhenDeterminingHowManyAreOnAnItem;

        public dmMagicModifier()
            : base()
        {
            ;
        }

        /// <summary>
        /// Copies every enchantment field from the archetype before the base copy runs; the cast
        /// assumes the archetype really is a dmMagicModifier.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmMagicModifier _arcMod = (dmMagicModifier)_arc;
            strPrefix = _arcMod.strPrefix;
            strPostfix = _arcMod.strPostfix;
            fCostMultiplier = _arcMod.fCostMultiplier;
            bSalty = _arcMod.bSalty;
            bWargear = _arcMod.bWargear;
            bThisIsACurse = _arcMod.bThisIsACurse;
            iForceSetNumberModifier = _arcMod.iForceSetNumberModifier;
            iMinimumMagicModifier = _arcMod.iMinimumMagicModifier;
            iHammerTier = _arcMod.iHammerTier;
            strNextMagicModToScaleTo = _arcMod.strNextMagicModToScaleTo;
            iScaleIfGearIsAtLeastThisTier = _arcMod.iScaleIfGearIsAtLeastThisTier;
            strUniqueFamily = _arcMod.strUniqueFamily;
            itemInfoFlags = _arcMod.itemInfoFlags;
            bDoNotCountThisEnchantWhenDeterminingHowManyAreOnAnItem = _arcMod.bDoNotCountThisEnchantWhenDeterminingHowManyAreOnAnItem;
            
            base.InitFromArchetype(_arc);
        }
        public override void CombineWith(dmPerk otherPerk)
        {
            base.CombineWith(otherPerk);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null;
            String value = null;
            def.ResetCounter();
            // Keys are lowercased before matching, so the def is case-insensitive; keys not listed
            // here are ignored and left for the base perk's own pass over the def.
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                // Matched with Contains rather than equality, so any key holding this text counts,
                // and several such lines each add their own bit.
                if (key.Contains("requirediteminfo"))
                {
                    ItemInformation iiMem = dmUtilities.GetItemInfoFromString(value);
                    itemInfoFlags |= (ulong)iiMem;

                    // Advance must be called before continue, because continue skips the Advance
                    // at the bottom of the loop and the same pair would otherwise be read again
                    // forever.
                    def.Advance();
                    continue;
                }
                switch (key)
                {
                    case "prefix":
                        strPrefix = value;
                        if (strPrefix == " ")//if we put " " in the def, we want that to be interpreted as ""
                        {
                            strPrefix = "";
                        }
                        break;
                    case "postfix":
                        strPostfix = value; 
                        break;
                    // Postfix and suffix are aliases for the same field; whichever appears later
                    // in the def wins.
                    case "suffix":
                        strPostfix = value;
                        break;
                    case "costmultiplier":
                        fCostMultiplier = dmUtilities.GetFloatValue(value.ToLowerInvariant());
                        break;
                    case "wargear":
                        bWargear = dmUtilities.ParseBoolean(value);
                        break;
                    case "hammertier":
                        iHammerTier = dmUtilities.GetIntValue(value);
                        break;
                    case "salty":
                        bSalty = dmUtilities.ParseBoolean(value);
                        break;
                    case "iscurse":
                        bThisIsACurse = dmUtilities.ParseBoolean(value);
                        break;
                    case "forcemodifier":
                        iForceSetNumberModifier = dmUtilities.GetIntValue(value);
                        break;
                    case "minmod":
                        iMinimumMagicModifier = dmUtilities.GetIntValue(value);
                        break;
                    case "scaleif":
                        // Expected form is "tier,name": for example "3,modname" sets the tier
                        // threshold to 3 and the next modifier name to "modname".
                        String[] scaleIfSegments = value.Split(',');
                        iScaleIfGearIsAtLeastThisTier = dmUtilities.GetIntValue(scaleIfSegments[0]);
                        strNextMagicModToScaleTo = scaleIfSegments[1];
                        break;
                    case "uniquefamily":
                        strUniqueFamily = value;
                        break;
                    case "hidden":
                        bDoNotCountThisEnchantWhenDeterminingHowManyAreOnAnItem = dmUtilities.ParseBoolean(value);
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void GetNameAndDescription(ref String strName, ref String _strDescription, bool bUseStringColoring = true)
        {
            // The two parts are joined with no separator, so any space must come from the def
            // values; the coloring flag is not used.
            strName = strPrefix + strPostfix;
            _strDescription = strDescription;
        }

        public bool IsWargear()
        {
            return bWargear;
        }

        /// <summary>
        /// ddata must hold at least one entry, since ddata[0] is treated as the base hit. Modifiers
        /// run in list order, and each matching one works on the result of the previous one, so
        /// their effects chain.
        /// </summary>
        public virtual void ApplyModifiersToOutgoingDamage(ref List<DamageData> ddata, bool bGetAverage, int iUnleashedRank)
        {
            foreach (dmDamageModifier dm in DamageDealtModifiers)
            {
                // A modifier applies to the base hit when its flag shares any bit with the hit's
                // damage type, or when it is typeless.
                if ((dm.damageTypeFlag & ddata[0].typeOfDamage) != 0 || dm.damageTypeFlag == DamageTypes.DMG_TYPELESS)
                {
                    if (bGetAverage)
                    {
                        ddata[0] = dm.GetAverageDamage(ddata[0].iAmountOfDamage);
                    }
                    else
                    {
                        ddata[0] = dm.GetModifiedDamage(ddata[0].iAmountOfDamage, ddata[0].typeOfDamage);
                    }

                }
                else if ((dm.damageTypeFlag & (DamageTypes.DMG_MELEE | DamageTypes.DMG_RANGED | DamageTypes.DMG_SPELL)) == 0)
                {
                    // dmg types melee, ranged, spell are generic and should not count for this case
                    // add damage from x element, type cosmetic
                    DamageData ddfx = null;
                    // The extra hit is built from zero base damage, so its size comes wholly from
                    // the modifier itself.
                    if (bGetAverage)
                    {
                        ddfx = dm.GetAverageDamage(0);
                    }
                    else
                    {
                        ddfx = dm.GetModifiedDamage(0, DamageTypes.DMG_NULL);
                    }
                    // check if is unleashed, then add "elemental dmg mod for weapons" per rank
                    if (iUnleashedRank > 0)
                    {
                        // Example: an extra hit of 10 with a rank factor of 0.2 gains 10 * 0.2 =
                        // 2, giving 12; the cast truncates, so very small hits may gain nothing.
                        ddfx.iAmountOfDamage += (int)(ddfx.iAmountOfDamage * dmFiniteDungeon.GetElementalDamageModifierForWeaponsFromRank(iUnleashedRank));
                    }

                    // add to group of magic damages
                    ddata.Add(ddfx);
                }
            }
        }
    }
}
