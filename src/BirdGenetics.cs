using Microsoft.Xna.Framework;
using Steamworks;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;




namespace DungeonMans
{
    /// <summary>
    /// Static lookup tables keyed by monster archetype name, filled once from text files under
    /// Content/DefaultMonsterStats.
    /// </summary>
    public static class dmPoultryGuide
    {
        // We parse monstersteakdata.txt for every monster archetype, to tell us the chances of dropping steak and the powers/etc. they grant
        public static Dictionary<int, List<dmDamageModifier>> defaultBirdAttacksByAxis;

        public static Dictionary<string, SteakDataStruct> BirdSteakMenu; // This is just a list of all monster max idents and their stats
        public static Dictionary<string, PowerInfoForBirdStruct> BirdPowerInformation;
        public static Dictionary<string, int> BirdGeneticsSpecialChanceData;

        /// <summary>
        /// Rebuilds both tables from scratch on each call, so a reload drops any entries that are
        /// no longer in the files.
        /// </summary>
        public static void LoadMonsterSteakData()
        {
            BirdSteakMenu = new Dictionary<string, SteakDataStruct>();
            StreamReader sr = new StreamReader("Content/DefaultMonsterStats/monstersteakdata.txt");
            // Five Piles of Boiled Eggs, 12, 90, 10, "power_scourge_prof_marich_fumes_on_attack,50|power_warp_portal_to_hero,50"

            while(!(sr.EndOfStream))
            {
                string line = sr.ReadLine();
                // Lines starting with '#' are comments, but a blank line is not skipped and would
                // fail when it reaches the lin[1] lookup below.
                if (!(line.StartsWith("#")))
                {
                    // RemoveEmptyEntries means ",," collapses, so an empty middle field shifts
                    // every later column left by one.
                    string[] lin = line.Split(new char[] { ',' }, 5, StringSplitOptions.RemoveEmptyEntries);
                    SteakDataStruct steakData;
                    steakData.monArcehtype = lin[0];
                    steakData.dropChance = dmUtilities.GetIntValue(lin[1]);
                    steakData.toughOrSwift = dmUtilities.GetIntValue(lin[2]); 
                    steakData.meleeOrRanged = dmUtilities.GetIntValue(lin[3]);
                    string powers = "none";
                    // The power column is optional, and a row without one stores the single entry
                    // "none" rather than an empty list.
                    if (lin.Count() >= 5)
                    {
                        powers = lin[4].Trim().Trim('"');
                    }
                    steakData.powerGene = new List<string>();
                    // Powers are separated by '|', so a power entry can carry its own ",50" chance.
                    // The comma split above stops at five columns, so the last one keeps its commas
                    // and any surrounding quotes are trimmed off; the gene keeps the power name only.
                    string[] st = powers.Split(new char[] { '|' });
                    foreach(string s in st)
                    {
                        steakData.powerGene.Add(s.Split(',')[0].Trim());
                    }               

                    // A duplicate archetype name overwrites the earlier row, so the last line in
                    // the file wins.
                    BirdSteakMenu[lin[0]] = steakData;
                }
            }
            sr.Close();

            BirdGeneticsSpecialChanceData = new Dictionary<string, int>();
            // The first reader has already been closed, and this second reader is never closed.
            sr = new StreamReader("Content/DefaultMonsterStats/birdgeneticspecialchancedata.txt");
            while (!(sr.EndOfStream))
            {
                string line = sr.ReadLine();
                if (!(line.StartsWith("#")))
                {
                    string[] lin = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    BirdGeneticsSpecialChanceData[lin[0]] = dmUtilities.GetIntValue(lin[1]);
                }
            }
        }

        public static void LoadPowerInfoForBirds()
        {
            BirdPowerInformation = new Dictionary<string, PowerInfoForBirdStruct>();
            StreamReader sr = new StreamReader("Content/DefaultMonsterStats/birdpowerdata.txt");
            while (!(sr.EndOfStream))
            {
                // There is no comment skip and no empty-entry removal here, so every line needs at
                // least three comma fields.
                string[] lin = sr.ReadLine().Split(new char[] { ',' });
                // Only the exact text "1" counts as dangerous. Any other value, including "true",
                // reads as false.
                BirdPowerInformation[lin[0]] = new PowerInfoForBirdStruct(lin[0], dmUtilities.GetIntValue(lin[1]), (lin[2] == "1" ? true : false));
            }
        }

    }

    /// <summary>
    /// One row of monstersteakdata: which archetype it is, its drop chance, two -100..100 bias
    /// sliders, and the list of power genes.
    /// </summary>
    public struct SteakDataStruct
    {
        public string monArcehtype;
        public int dropChance;
        public int toughOrSwift; // -100 = insanely tough, 0 = balanced, 100 = insanely light
        public int meleeOrRanged; // -100 = melee, 0 = balanced, 100 = ranged
        public List<string> powerGene;

        public SteakDataStruct(string archetype, int chance, int tvs, int mvr, string power)
        {
            monArcehtype = archetype;
            dropChance = chance;
            toughOrSwift = tvs;
            meleeOrRanged = mvr;
            powerGene = new List<string>();
            string[] pArr = power.Split(new char[] { '|' });
            foreach (string s in pArr)
            {
                powerGene.Add(s);
            }

        }
    }

    /// <summary>
    /// Per-power rules for birds: the chance to learn the power per gene, and whether the power can
    /// hurt the hero.
    /// </summary>
    public struct PowerInfoForBirdStruct
    {
        public string archetypeName;
        public int chanceToLearnPerGene;
        public bool bIsDangerousToHero;

        public PowerInfoForBirdStruct(string name, int chance,  bool bDangerous)
        {
            archetypeName = name;
            chanceToLearnPerGene = chance;
            bIsDangerousToHero = bDangerous;

        }

    }

}
