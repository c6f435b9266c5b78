using System;
using System.Linq;

namespace DungeonMans
{
    /* This class will store the record of what the player has clicked on in the Wellkeeper's Academy.
     * In 'vanilla' Dungeonmans, this information is stored on the Null Valley save object.
     */
    public class AcademyProgressData
    {
        // Max ranks maximize at 22 if we expand the number of table options to 21

        // Tells you what a character is doing in the Wellkeeper's Academy.
        public enum AcademyUnlocksEnum : int {
            UPGRADES = 0,
            ALCHEMIST,   // table to unlock when learning alchemy
            NECROMANSY,  // table to unlock when learning necromancy
            LIBRARY,
            ARMORY,
            MERCHANT,
            BRAVIAN,
            SALAMENS,
            PROOF_OF_STREMF,
            STAR_SHARD,
            MONSTERKNOWLEDGE,
            BANNERMANS,
            SOUTHERNGENTLEMANS,
            MYSTERIOUS_ITEM_01,
            MYSTERIOUS_ITEM_02,
            MYSTERIOUS_ITEM_03,
            MYSTERIOUS_ITEM_04,
            MYSTERIOUS_ITEM_05,
            FOOMWARDENS,
            POULTRY, 
            PIGFARM,
            CHROMASUNLOCKED,

            /// <summary>
            /// Sizes unlockProgression, so new unlocks must go before this entry.
            /// </summary>
            MAX_UNLOCKS,
        }

        /// <summary>
        /// Indexed by AcademyUnlocksEnum. The UPGRADES slot counts every unlock bought.
        /// </summary>
        int[] unlockProgression;
        public dmTable[] uniqueAcademyTreasuresList;

        public int iUnspentProofsOfStremf;

        public AcademyProgressData()
        { 
            unlockProgression = new int[(int)AcademyUnlocksEnum.MAX_UNLOCKS];
        }

        private void FillUniqueAcademyTreasuresLists(dmGame theGame)
        {
            // there are tables here that we are unlocking basically perminent starter gear.
            uniqueAcademyTreasuresList = new dmTable[8];
            // All eight slots start as empty tables so that name searches never meet a null. Slots
            // 4 and 5 may later become null if those tables are missing.
            for (int i = 0; i <= 7; i++)
                uniqueAcademyTreasuresList[i] = new dmTable();
            for (int i = 0; i < 1; i++)
            {
                // With i = 0 this loads only "unique_academy_treasure_table_01" into slot 0, as a
                // copy so that removals leave the shared table untouched.
                dmTable fetcher = dmUtilities.GetTableIfExists("unique_academy_treasure_table_0" + ((i+1).ToString()));
                uniqueAcademyTreasuresList[i] = fetcher.GetCopy();
            }
            uniqueAcademyTreasuresList[4] = dmUtilities.GetTableIfExists("unique_academy_treasure_crypt");
            uniqueAcademyTreasuresList[5] = dmUtilities.GetTableIfExists("unique_academy_treasure_warren");
        }

        public void ResetUnlocks()
        {
            unlockProgression = new int[(int)AcademyUnlocksEnum.MAX_UNLOCKS];
        }

        public void ResetUniqueAcademyTreasureList()
        {
            FillUniqueAcademyTreasuresLists(dmUtilities.theGame);
        }

        // Returns the next unique treasure on appropriate the correct list. Removes it from list.
        // With the rework of the upgrades/treasure system, I do not think this function is being called anywhere... 
        public string GetAndRemoveUniqueTreasureFromRank(int iRank)
        {
            // Ranks start at 1: rank 1 maps to slot 0. Rank 0 or ranks above 8 throw.
            int i = iRank - 1;
            if (uniqueAcademyTreasuresList[i].IsEmpty())
            {
                return null;
            }
            else
            {
                string strRet = uniqueAcademyTreasuresList[i].RollOnTable(0);
                uniqueAcademyTreasuresList[i].RemoveEntry(strRet);
                return strRet;
            }
        }

        // Returns the next unique treasure on a given uniquetreasurestable list. Removes it from table in list.
        // Returns null if no items left on table.
        public string GetAndRemoveUniqueTreasureFromTable(string strUniqueTableName)
        {
            dmTable targetTable = null;
            foreach (var table in uniqueAcademyTreasuresList)
            {
                // A null slot from a missing table would throw here.
                if (table.Name == strUniqueTableName)
                {
                    targetTable = table;
                    break;
                }
            }
            if (targetTable == null)
            {
                return null;
            }

            if (targetTable.IsEmpty())
            {
                return null;
            }
            else
            {
                string strRet = targetTable.RollOnTable(0);
                targetTable.RemoveEntry(strRet);
                return strRet;
            }
        }

        public int AddUnlock(AcademyUnlocksEnum e, dmAcademyItem item = null)
        {
            int iLookupIndex = (int)e;
            // Every unlock also raises the UPGRADES total.
            unlockProgression[iLookupIndex]++;
            unlockProgression[(int)AcademyUnlocksEnum.UPGRADES]++;

            if (e == AcademyUnlocksEnum.PROOF_OF_STREMF)
            {
                // When the player buys Proof of Stremf, it increases their Unspent Proofs of Stremf by 2.
                iUnspentProofsOfStremf += 2;
            }
            else if (e == AcademyUnlocksEnum.MONSTERKNOWLEDGE)
            {
                if (item.knowledgeType != MonsterKnowledgeEnum.MAX)
                {
                    dmMonsterKnowledge knowledge = dmGazetteer.academyMonsterKnowledge[(int)item.knowledgeType];
                    knowledge.iCurrentKnowledgeRank = knowledge.iHero_KnowledgeRank;
                    // The ranks start at 1, so item rank 1 reads entry 0 of the required-knowledge
                    // list.
                    knowledge.iKnowledgePoints = knowledge.iRequiredKnowledgeForRank[item.iItemRank - 1];
                }
                // have to go and update all the statues because their sprites might have changed
                foreach (var actor in dmUtilities.theGame.allActors)
                {
                    var statue = actor as dmMonsterStatue;
                    if (statue != null)
                    {
                        statue.UpdateSpriteBasedOnKnowledge();
                    }
                }
            }
            return unlockProgression[iLookupIndex];
        }

        public int RemoveUnlock(AcademyUnlocksEnum e)
        {
            int iLookupIndex = (int)e;

            // Both counts are floored at 0, so removing an unlock that was never bought leaves
            // them at 0.
            unlockProgression[iLookupIndex]--;
            if (unlockProgression[iLookupIndex] < 0)
            {
                unlockProgression[iLookupIndex] = 0;
            }

            unlockProgression[(int)AcademyUnlocksEnum.UPGRADES]--;
            if (unlockProgression[(int)AcademyUnlocksEnum.UPGRADES] < 0)
            {
                unlockProgression[(int)AcademyUnlocksEnum.UPGRADES] = 0;
            }

            return unlockProgression[iLookupIndex];
        }

        public int GetUnlockCount(AcademyUnlocksEnum e)
        {
            int iLookupIndex = (int)e;
            return unlockProgression[iLookupIndex];
        }

        public void SetUnlockIfNotGreater(AcademyUnlocksEnum e, int newValue)
        {
            int iLookupIndex = (int)e;
            // Only raises the count; a lower value is ignored.
            unlockProgression[iLookupIndex] = Math.Max(unlockProgression[iLookupIndex], newValue);
        }

        public void SetUnlockCountDuringGazetteerLoad(AcademyUnlocksEnum e, int count)
        {
            // Sets the count directly and leaves the UPGRADES total alone.
            unlockProgression[(int)e] = count;
        }

        //The library does different things during different games
        public int GetLibraryRank()
        {
            int numLibraryUnlocks = GetUnlockCount(AcademyUnlocksEnum.LIBRARY);
            // Unlocks map to ranks as 0, 1–3, 4–6 and 7–9, and 10 or more gives rank 4; for
            // example, 5 unlocks gives rank 2.
            if (numLibraryUnlocks == 0)
            {
                return 0;
            }
            else if (numLibraryUnlocks < 4)
            {
                return 1;
            }
            else if (numLibraryUnlocks < 7)
            {
                return 2;
            }
            else if (numLibraryUnlocks < 10)
            {
                return 3;
            }
            else
            {
                return 4;
            }
        }
    }
}
