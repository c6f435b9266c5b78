/*
 * Holds one damage amount plus a set of DamageTypes flags, built either from an amount and type or
 * from a text entry such as "fire&ice,12". The string constructor ORs each '&'-separated type name
 * into one flag value, and both constructors then share Init, which marks the damage non-elemental
 * when no elemental flag is set. PenetratesArmor reads that mark, and ToString writes the flags
 * back as names followed by a comma and the amount.
 */
using System;

using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using Microsoft.Xna.Framework.Input;

using System.Windows.Forms;

namespace DungeonMans
{
    public class DamageData
    {

        public int iAmountOfDamage;
        public DamageTypes typeOfDamage;

        public bool nonElemental;
        
        public DamageData( int amount, DamageTypes dt )
        {
            Init(amount,dt);
        }

        public DamageData(string strDamage)
        {
            // lin[0] is the type list and lin[1] the amount; any further columns are ignored, and
            // a string with no comma throws on lin[1].
            string[] lin = strDamage.Split(new char[] { ',' });
            string[] typesArray = lin[0].Split(new char[] { '&' });
            DamageTypes finalDamageType = DamageTypes.DMG_NULL;
            for (int i = 0; i < typesArray.Count(); i++)
            {
                string dmgType = typesArray[i].ToLowerInvariant();
                // Each name's flag is ORed into the result, so "fire&ice" yields both the fire and
                // the ice flag.
                finalDamageType |= dmUtilities.ParseStringForDamageType(dmgType);
            }
            string damage = lin[1].ToLowerInvariant();

            Init(dmUtilities.GetIntValue(damage), finalDamageType);

        }

        private void Init(int amount, DamageTypes dt)
        {
            iAmountOfDamage = amount;
            typeOfDamage = dt;
            nonElemental = false;
            // The elemental set is fire, ice, starlight, poison, purple, random element and bleed;
            // a type with none of these, such as melee or ranged alone, is non-elemental.
            if ((typeOfDamage & (DamageTypes.DMG_FIRE | DamageTypes.DMG_ICE |
                DamageTypes.DMG_STARLIGHT | DamageTypes.DMG_POISON | 
                DamageTypes.DMG_PURPLE | DamageTypes.DMG_RANDOMELEMENT | DamageTypes.DMG_BLEED)) == 0)
            {

                nonElemental = true;
            }   
        }

        public bool PenetratesArmor()
        {
            // Elemental damage always penetrates; non-elemental damage penetrates only when bit
            // 1024 is set in its type.
            return !nonElemental || ((int)typeOfDamage & 1024) > 0;
        }


        public override string ToString()
        {
            string output = "";
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_BLEED, typeOfDamage, "bleed", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_FIRE, typeOfDamage, "fire", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_ICE, typeOfDamage, "ice", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_POISON, typeOfDamage, "poison", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_PURPLE, typeOfDamage, "dark", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_STARLIGHT, typeOfDamage, "starlight", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_MELEE, typeOfDamage, "melee", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_RANGED, typeOfDamage, "ranged", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_SPELL, typeOfDamage, "spell", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_RANDOMELEMENT, typeOfDamage, "random", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_TYPELESS, typeOfDamage, "any", ref output);
            dmUtilities.ParseFlagWithString(DamageTypes.DMG_BLEED, typeOfDamage, "bleed", ref output);
            // When no listed flag matched, "any" is written so the output still has a type column,
            // e.g. "any,5".
            if (output == "") { output = "any"; }
            return output + "," + iAmountOfDamage.ToString();
        }
    }


}
