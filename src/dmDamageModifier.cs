/*
 * Represents a lasting change to damage as three parts: a set of damage-type flags, a dice
 * expression of added damage, and a fractional multiplier. An instance is built from flags, from a
 * comma-separated data string, or by copying another, and WriteAsDataString writes the same comma
 * form back. The max, average and modified damage methods each turn the dice into a number, scale
 * it by the multiplier, and pair it with the type flags in a DamageData. CombineWith folds another
 * modifier's dice terms and multiplier into this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace DungeonMans
{
    // intended to be used as a persistent change to damage, imposed on a character or creature
    public class dmDamageModifier
    {            
        public dmDamageModifier( DamageTypes damageFlag )
        {
            _damageTypesFlag = damageFlag;
        }
        public dmDamageModifier( string dataString )
        {
            ParseFromString( dataString );
        }
        /// <summary>
        /// The flags parsed from the string are ORed with addTheseFlags, so the string's types are
        /// kept and extended rather than replaced.
        /// </summary>
        public dmDamageModifier( string dataString, DamageTypes addTheseFlags )
        {
            ParseFromString( dataString );
            _damageTypesFlag |= addTheseFlags;
        }

        public dmDamageModifier( dmDamageModifier _source )
        {
            _damageTypesFlag = _source._damageTypesFlag;
            fDamageMultiplier = _source.fDamageMultiplier;
            strAddedDamage = _source.strAddedDamage;
        }

        public DamageTypes damageTypeFlag
        {
            get
            {
                return _damageTypesFlag;
            }
        }

        public void SetNewDamageFlag( DamageTypes newFlag )
        {
            _damageTypesFlag = newFlag;
        }

        public void AddDamageType( DamageTypes addMe )
        {
            _damageTypesFlag |= addMe;
        }

        /// <summary>
        /// Expects "types,dice[,multiplier]" with types joined by '&amp;', for example
        /// "fire&amp;ice,2d6,0.5". Parsed flags are ORed into any flags already set, not assigned.
        /// A string with no comma makes the index-1 read throw.
        /// </summary>
        public void ParseFromString( string modifierData )
        {
            string[] dataPartsStrings = modifierData.Split(',');

            string[] damageFlagStrings = dataPartsStrings[0].Split('&');
            for (int i = 0; i < damageFlagStrings.Count(); ++i)
            {
                _damageTypesFlag |= dmUtilities.ParseStringForDamageType(damageFlagStrings[i].ToLowerInvariant());
            }

            strAddedDamage = dataPartsStrings[1].ToLowerInvariant();

            if (dataPartsStrings.Length > 2)
            {
                fDamageMultiplier = dmUtilities.GetFloatValue(dataPartsStrings[2].ToLowerInvariant());
            }
            else
            {
                // A missing third part means a multiplier of 0, which leaves damage unscaled.
                fDamageMultiplier = 0;
            }
            
        }


        /// <summary>
        /// Appends a name for each set flag through ParseFlagWithString, so the output reads back
        /// through ParseFromString.
        /// </summary>
        public string WriteAsDataString()
        {
            string damageElementString="";
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_BLEED, _damageTypesFlag, "bleed", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_FIRE, _damageTypesFlag, "fire", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_ICE, _damageTypesFlag, "ice", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_POISON, _damageTypesFlag, "poison", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_PURPLE, _damageTypesFlag, "dark", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_STARLIGHT, _damageTypesFlag, "starlight", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_MELEE, _damageTypesFlag, "melee", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_RANGED, _damageTypesFlag, "ranged", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_SPELL, _damageTypesFlag, "spell", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_RANDOMELEMENT, _damageTypesFlag, "random", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_TYPELESS, _damageTypesFlag, "any", ref damageElementString );
            dmUtilities.ParseFlagWithString( DamageTypes.DMG_BLEED, _damageTypesFlag, "bleed", ref damageElementString );

            // No set flag is written as "any" so the types part is never empty.
            if (damageElementString == "")
            {
                damageElementString = "any";
            }

            // The multiplier uses the invariant culture so the decimal point stays '.' whatever
            // the locale, matching how it is parsed.
            return damageElementString+","+strAddedDamage+","+fDamageMultiplier.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example: base 10, dice roll 7, multiplier 0.5 gives 17 plus (int)8.5, so 25; the cast
        /// truncates toward zero and a negative multiplier lowers the total.
        /// </summary>
        public DamageData GetModifiedDamage(int iBaseDamage, DamageTypes dflag)
        {
            int totalDamage = iBaseDamage;

            if ( strAddedDamage != null && strAddedDamage != "" )
                totalDamage += dmUtilities.RollDice( strAddedDamage );

            totalDamage += (int)(totalDamage * fDamageMultiplier);

            // An incoming type that is typeless or zero takes this modifier's own flags instead.
            if ((dflag == DamageTypes.DMG_TYPELESS) || ((int)dflag == 0))
                dflag = _damageTypesFlag;

            // With the random-element flag set, a randomly chosen element is XORed into the flags,
            // toggling that bit, so results can differ between calls.
            if ((_damageTypesFlag & DamageTypes.DMG_RANDOMELEMENT) != 0)
            {
                DamageTypes nextRandElem = dmUtilities.RandomElement();
                dflag = dflag ^ nextRandElem;
            }

            DamageData modifiedData = new DamageData(totalDamage, dflag);
            return modifiedData;
        }

        /// <summary>
        /// Uses the highest value the dice expression can reach, then the multiplier; with no dice
        /// the total is 0. The random element is still drawn, so the flags can vary.
        /// </summary>
        public DamageData GetMaxDamage(int iBaseDamage)
        {
            int totalDamage = 0;

            if (strAddedDamage != null && strAddedDamage != "" )
                totalDamage = dmUtilities.MaxIntValueFrom(strAddedDamage);

            totalDamage += (int)(totalDamage * fDamageMultiplier);

            DamageTypes dflag = _damageTypesFlag;

            if ( ( _damageTypesFlag & DamageTypes.DMG_RANDOMELEMENT ) != 0 )
            {
                DamageTypes nextRandElem = dmUtilities.RandomElement();
                dflag = dflag ^ nextRandElem;
            }

            DamageData modifiedData = new DamageData(totalDamage, dflag);
            return modifiedData;
        }

        /// <summary>
        /// Same steps as GetMaxDamage, but with the average of the dice expression, so with no dice
        /// the total is 0.
        /// </summary>
        public DamageData GetAverageDamage(int iBaseDamage = 0)
        {
            int totalDamage = 0;

            if (!string.IsNullOrEmpty(strAddedDamage))
                totalDamage = dmUtilities.AverageIntValueFrom(strAddedDamage);

            totalDamage += (int)(totalDamage * fDamageMultiplier);

            DamageTypes dflag = _damageTypesFlag;

            if ((_damageTypesFlag & DamageTypes.DMG_RANDOMELEMENT) != 0)
            {
                DamageTypes nextRandElem = dmUtilities.RandomElement();
                dflag = dflag ^ nextRandElem;
            }

            DamageData modifiedData = new DamageData(totalDamage, dflag);
            return modifiedData;
        }

        /// <summary>
        /// Both dice strings are split on '+', empty pieces dropped, and all terms passed to
        /// AddXdYStrings, whose result is rejoined with '+'. Multipliers add, so 0.5 and 0.25 give
        /// 0.75. The other modifier's flags are not merged; this one keeps its own.
        /// </summary>
        public void CombineWith(dmDamageModifier otherMod)
        {
            List<string> allPlusesStrings = new List<string>();
            if ( !string.IsNullOrEmpty( strAddedDamage ) )
            {
                foreach (string foundString in strAddedDamage.Split(new char[]{'+'},StringSplitOptions.RemoveEmptyEntries))
                {
                    allPlusesStrings.Add(foundString);
                }           
            }
            if ( !string.IsNullOrEmpty( otherMod.strAddedDamage ) )
            {
                foreach (string foundString in otherMod.strAddedDamage.Split(new char[]{'+'},StringSplitOptions.RemoveEmptyEntries))
                {
                    allPlusesStrings.Add(foundString);
                }           
            }

            List<string> combinedStrings;
            dmUtilities.AddXdYStrings(allPlusesStrings, out combinedStrings);

            strAddedDamage = "";
            for (int i = 0; i < combinedStrings.Count; ++ i)
            {
                string xdyString = combinedStrings[i];
                if (strAddedDamage == "")
                    strAddedDamage = xdyString;
                else
                    strAddedDamage = strAddedDamage + "+" + xdyString;
            }

            fDamageMultiplier += otherMod.fDamageMultiplier;



        }

        public string strAddedDamage; // often the "+4D6" part of a 4D6+50% damage modifer.  can contain multiples with + signs: (e.g. "2D6+4")
        /// <summary>
        /// Fraction of the running total added on top: 0.5 adds half, 0 adds nothing.
        /// </summary>
        public float fDamageMultiplier;
        private DamageTypes _damageTypesFlag;
    }
}
