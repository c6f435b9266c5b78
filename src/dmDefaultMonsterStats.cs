/*
 * Keeps default monster stats and base attack dice for levels 1 to 20. The static constructor
 * fills the stat arrays with formula values, then calls LoadDefaultMonsterStats, which overwrites
 * them from defaultstats.txt and builds the melee and ranged dice strings. GetStatsForMonsterLevel
 * reads these tables and extends them past level 20 with fixed per-level scale factors.
 * SetMonsterAttacksByLevel swaps a monster's first melee and ranged dice for the table's.
 * WriteMonsterInfoFile is separate and dumps every monster archetype to a tab-separated file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace DungeonMans
{
    public static class dmDefaultMonsterStats
    {
        /// <summary>
        /// Per-level tables of length iMaxLevel, where index 0 holds level 1;
        /// GetStatsForMonsterLevel and SetMonsterAttacksByLevel both subtract one from the level.
        /// </summary>
        public static int[] iMaxHealth;
        public static int[] iHit;
        public static int[] iArmor;
        public static int[] iBlock;
        public static int[] iDodge;
        public static int[] iParry;
        public static int[] iDefeatArmor;
        public static int[] iDefeatBlock;
        public static int[] iDefeatParry;
        public static string[] baseMelee;
        public static string[] baseRanged;

        /// <summary>
        /// Fraction of the level-20 value added for each level above 20 in GetStatsForMonsterLevel.
        /// These are set in LoadDefaultMonsterStats and are not read from the file.
        /// </summary>
        public static float healthScaleHighLevel;
        public static float hitScaleHighLevel;
        public static float armorScaleHighLevel;
        public static float blockScaleHighLevel;
        public static float dodgeScaleHighLevel;
        public static float parryScaleHighLevel;
        public static float defeatArmorScaleHighLevel;
        public static float defeatBlockScaleHighLevel;
        public static float defeatParryScaleHighLevel;

        /// <summary>
        /// Table length and highest tabled level; the loader reads exactly this many values from
        /// each stat row.
        /// </summary>
        static int iMaxLevel = 20;


        static dmDefaultMonsterStats()
        {
            iMaxHealth = new int[iMaxLevel];
            iHit = new int[iMaxLevel];
            iArmor = new int[iMaxLevel];
            iBlock = new int[iMaxLevel];
            iDodge = new int[iMaxLevel];
            iParry = new int[iMaxLevel];
            iDefeatArmor = new int[iMaxLevel];
            iDefeatBlock = new int[iMaxLevel];
            iDefeatParry = new int[iMaxLevel];
            baseMelee = new string[iMaxLevel];
            baseRanged = new string[iMaxLevel];

            // make default values in case there just arent any monsters of higher lvl
            for (int i = 0; i < iMaxLevel; i++)
            {
                // Example for index 3: health is (int)13.6 = 13, hit is 55 + 12/2 = 61, armor is
                // 3/4 = 0 and dodge is 30 + 36 = 66.
                iMaxHealth[i] = (int)(10f + 1.2f * i);
                iHit[i] = 55 + (i * (i + 1)) / 2;
                iArmor[i] = i / 4;
                iBlock[i] = 1;
                iDodge[i] = 30 + (12 * i);
                iParry[i] = 1;
                iDefeatArmor[i] = 1;
                iDefeatBlock[i] = 1;
                iDefeatParry[i] = 1;
            }

            // Runs after the defaults, so values read from the file replace them; baseMelee and
            // baseRanged are filled only here.
            LoadDefaultMonsterStats();
        }

        /// <summary>
        /// Writes a header row, then one tab-separated row per monster archetype, with its powers
        /// joined by commas including a trailing one.
        /// </summary>
        public static void WriteMonsterInfoFile()
        {
            StreamWriter output = new StreamWriter($"Content/DefaultMonsterStats/written_info.tsv");

            StringBuilder strbuild = new StringBuilder();
            strbuild.Append("Archetype Name \t");
            strbuild.Append("Name \t");
            strbuild.Append("Power collection \t");
            strbuild.Append("Health adjustment \t");
            strbuild.Append("Damage adjustment \t");
            strbuild.Append("Melee or Ranged \t");
            output.WriteLine(strbuild.ToString());

            // foreach monster archetype, write:
            IEnumerable<dmMonster> allmonstertypes = dmUtilities.theGame.EnumerateAllActorArchetypes<dmMonster>();
            foreach (dmMonster monster in allmonstertypes)
            {
                StringBuilder datalines = new StringBuilder();
                datalines.Append(monster.ArchetypeName);
                datalines.Append("\t");
                datalines.Append(monster.Name);
                datalines.Append("\t");
                foreach (string power in monster.strPowersToLoad)
                {
                    datalines.Append(power);
                    datalines.Append(",");
                }
                datalines.Append("\t");
                datalines.Append(monster.fScale_AdjustHealth);
                datalines.Append("\t");
                datalines.Append(monster.fScale_AdjustDamage);
                datalines.Append("\t");
                // Ties count as ranged, so a monster with no attacks of either kind is written as
                // ranged.
                if (monster.rangedAttacks.Count >= monster.meleeAttacks.Count)
                {
                    datalines.Append("ranged");
                }
                else
                {
                    datalines.Append("melee");
                }
                output.WriteLine(datalines.ToString());
            }


            output.Close();
        }

        public static void LoadDefaultMonsterStats()
        {
            // load the data
            StreamReader myInput = new StreamReader($"Content/DefaultMonsterStats/defaultstats.txt");
            String allLines = myInput.ReadToEnd();
            myInput.Close();

            // split it into words
            char[] seperators = { ',', '\n' };

            // Splitting on both commas and newlines flattens the file into one word list, so rows
            // are not marked and positions are counted across them.
            String[] words = allLines.Split(seperators);

            int i = 0;
            // get past the header
            while (words[i].ToLowerInvariant() != "health") i++;
            i += 2;

            int level = 0;
            // gather the standard stats for level, which are bundled in horizontally.

            for (level = 0; level < iMaxLevel; level++)
            {
                // Each stat takes one row of 22 words, with levels running across it, so stat k
                // for level index L sits at the start plus L plus 22k. With health at word 7,
                // level-1 hit is word 29 and level-3 armor is word 53.
                int basenumber = i;
                iMaxHealth[level] = dmUtilities.GetIntValue(words[basenumber]);
                iHit[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iArmor[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iBlock[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iDodge[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iParry[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iDefeatArmor[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iDefeatBlock[level] = dmUtilities.GetIntValue(words[basenumber += 22]);
                iDefeatParry[level] = dmUtilities.GetIntValue(words[basenumber += 22]);

                i++; // go to next row
            }

            // Scale factors are fixed in code. Dodge is 0 here, and GetStatsForMonsterLevel does
            // not scale dodge at all.
            healthScaleHighLevel = 0.17f;
            hitScaleHighLevel = 0.1f;
            armorScaleHighLevel = 0.1f;
            blockScaleHighLevel = 0.1f;
            dodgeScaleHighLevel = 0.0f;
            parryScaleHighLevel = 0.1f;
            defeatArmorScaleHighLevel = 0.2f;
            defeatBlockScaleHighLevel = 0.1f;
            defeatParryScaleHighLevel = 0.1f;

            int[] meleehighest = new int[iMaxLevel];
            // Fifteen listed peaks cover indexes 0 to 14; the loop extends them with 1050, 1170,
            // 1290, 1410 and 1530 for indexes 15 to 19.
            new int[] { 21, 34, 43, 59, 74, 92, 133, 162, 196, 264, 350, 480, 590, 700, 950 }.CopyTo(meleehighest, 0);
            for (int count = 0; count < iMaxLevel - 15; count++)
            {
                meleehighest[15 + count] = meleehighest[14] + 100 + 120 * count;
            }

            for (int count = 0; count < iMaxLevel; count++)
            {
                int highest = meleehighest[count];
                float randomportion = 0.20f;
                // The portion is 0.20 for indexes 0 to 6, 0.22 for 7 to 9, 0.25 for 10 to 13 and
                // 0.28 from 14 on.
                if (count > 6) randomportion = 0.22f;
                if (count > 9) randomportion = 0.25f;
                if (count > 13) randomportion = 0.28f;
                // Example: index 0 has highest 21 and portion 0.20, so randomPart is 4, dieSides is 1
                // and bonus is 3. Melee is then "1d2+3" and ranged "1d2+1".
                int randomPart = (int)(randomportion * highest);
                int dieSides = ((int)(0.1f * randomPart)) + 1;
                int bonus = (int)(0.9f * randomPart);

                // Dice get at least two sides, and ranged halves both the sides and the bonus. At
                // index 19, highest 1530 gives randomPart 428, dieSides 43 and bonus 385, so melee
                // is 1d43+385 and ranged is 1d21+192.
                int newDieSides = Math.Max(dieSides, 2);
                int newDieSidesRanged = Math.Max(dieSides / 2, 2);
                baseMelee[count] = "melee,1d" + newDieSides.ToString() + "+" + bonus.ToString() + ",0";
                baseRanged[count] = "ranged,1d" + newDieSidesRanged.ToString() + "+" + (bonus / 2).ToString() + ",0";
            }
        }


        // retrieves stats based on the monster level
        public static void GetStatsForMonsterLevel(int iMonsterLevel, ref int maxHealth, ref int hit, ref int armor, ref int block, ref int dodge, ref int parry, ref int defeatArmor, ref int defeatBlock, ref int defeatParry)
        {
            // Levels above iMaxLevel use the level-20 row plus scale times the excess; at or below
            // it the excess is 0, and levels of 0 or less use index 0. At level 23 the excess is
            // 3, so a level-20 health of 100 becomes 100 + (int)(100 × 0.17 × 3) = 151.
            int scaletoadd = iMonsterLevel - iMaxLevel;
            if (scaletoadd < 0)
            {
                scaletoadd = 0;
            }
            else
            {
                iMonsterLevel = iMaxLevel;
            }

            int iIndex = iMonsterLevel > 0 ? iMonsterLevel - 1 : 0;

            maxHealth = iMaxHealth[iIndex] + (int)(iMaxHealth[iIndex] * healthScaleHighLevel * scaletoadd);
            hit = iHit[iIndex] + (int)(iHit[iIndex] * hitScaleHighLevel * scaletoadd);
            armor = iArmor[iIndex] + (int)(iArmor[iIndex] * armorScaleHighLevel * scaletoadd);
            // Block and parry only raise the values passed in, so callers must set them first;
            // every other output is overwritten.
            block = Math.Max(block, iBlock[iIndex] + (int)(iBlock[iIndex] * blockScaleHighLevel * scaletoadd));
            parry = Math.Max(parry, iParry[iIndex] + (int)(iParry[iIndex] * parryScaleHighLevel * scaletoadd));
            defeatArmor = iDefeatArmor[iIndex] + (int)(iDefeatArmor[iIndex] * defeatArmorScaleHighLevel * scaletoadd);
            defeatBlock = iDefeatBlock[iIndex] + (int)(iDefeatBlock[iIndex] * defeatBlockScaleHighLevel * scaletoadd);
            defeatParry = iDefeatParry[iIndex] + (int)(iDefeatParry[iIndex] * defeatParryScaleHighLevel * scaletoadd);
            // Dodge comes straight from the table, with no high-level scaling.
            dodge = iDodge[iIndex];

        }

        public static void SetMonsterAttacksByLevel(dmMonster monster, int iLevel)
        {
            // Converts the level to an index and clamps only its upper end, so levels above 20 use
            // the last row.
            iLevel--;
            if (iLevel > iMaxLevel - 1)
            {
                iLevel = iMaxLevel - 1;
            }
            // Only the first melee attack is rebuilt. Its first field is kept, the dice come from
            // the table, and the third field becomes the monster's damage adjustment.
            if (monster.meleeAttacks.Count > 0)
            {
                string[] meleedata = monster.meleeAttacks[0].WriteAsDataString().Split(new Char[] { ',' });
                string[] ourbasemelee = baseMelee[iLevel].Split(new Char[] { ',' });
                // Invariant culture writes the number with a dot, so no comma enters this
                // comma-separated string.
                string meleeattack = meleedata[0] + "," + ourbasemelee[1] + "," + monster.fScale_AdjustDamage.ToString(System.Globalization.CultureInfo.InvariantCulture);
                monster.meleeAttacks[0] = new dmDamageModifier(meleeattack);
            }
            if (monster.rangedAttacks.Count > 0)
            {
                // Applies the same rebuild to the first ranged attack, using the halved ranged
                // dice.
                string[] rangeddata = monster.rangedAttacks[0].WriteAsDataString().Split(new Char[] { ',' });
                string[] ourrangedbase = baseRanged[iLevel].Split(new Char[] { ',' });
                string rangedattack = rangeddata[0] + "," + ourrangedbase[1] + "," + monster.fScale_AdjustDamage.ToString(System.Globalization.CultureInfo.InvariantCulture);
                monster.rangedAttacks[0] = new dmDamageModifier(rangedattack);
            }
        }
    }
}
