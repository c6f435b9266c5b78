/*
 * Turns rolls on weighted tables into items and applies magic enchantments to them. A treasure
 * table's roll names an item archetype, a special generic ring, or another treasure table to
 * recurse into. The resulting item is scaled to the area threat, then passed to the optional
 * prefix and suffix tables. Enchantment tables, marked with isenchantment, are used only through
 * EnchantItem: their roll names a modifier table and a count of modifiers to add.
 */
using System;
using System.Linq;

namespace DungeonMans
{
    public class dmTreasureTable : dmTable
    {
       
        string strPrefixTable;
        string strSuffixTable;
        public bool bIsEnchantmentTable;
        /// <summary>
        /// Keys such as "table_3" fill a 1-based slot, so table_3 goes to ListOfTables[2]; the
        /// 9-character limit keeps slot numbers to three digits. Other unrecognised keys become
        /// weighted members and keep their original case.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                if (strKey.ToLowerInvariant().Contains("table_") && strKey.Length <= 9)
                {
                    string check = strKey.ToLowerInvariant().Substring(6); //table_x
                    ListOfTables[int.Parse(check) - 1] = strValue.ToLowerInvariant();

                }
                else
                {//check for an init value
                    switch (strKey.ToLowerInvariant())
                    {
                        case "prefixtable":
                            strPrefixTable = strValue.ToLowerInvariant();
                            break;
                        case "suffixtable":
                            strSuffixTable = strValue.ToLowerInvariant();
                            break;
                        case "not_random":
                            bNotRandom = true;
                            break;
                        case "notrandom":
                            bNotRandom = true;
                            break;
                        case "isenchantment":
                            bIsEnchantmentTable = dmUtilities.ParseBoolean(strValue);
                            break;
                        default:
                            //otherwise, parse it all normally.
                            TableMember member;
                            member.value = strKey;
                            member.weight = dmUtilities.GetIntValue(strValue);
                            members.Add(member);
                            break;
                    }
                }
                def.Advance();
            }
        }

        public dmItem GenerateItem(int iAreaThreat)
        {
            dmGame game = dmUtilities.theGame;
            dmItem item = null;
            if(bIsEnchantmentTable)
                throw new Exception("Trying to generate treasure using " + this.Name + " as a base, but this is an enchantment only table.");

            // Rolled with no boost. RollOnTable follows "table X" entries itself unless
            // dmUtilities.bNoTableDiving is set, so the table branch below serves mainly that
            // case.
            string roll = RollOnTable(0);
            if (string.IsNullOrEmpty(roll))
            {                
                throw new Exception("dmTreasureTable " + this.Name + " returns null.");
            }
            roll = roll.Replace('\t', ' ');
            string[] rolls = roll.Split(' ');           

            // Accepted results are one word or two words, with tabs counted as spaces. Anything
            // longer is logged, reported through dmRecordBook, and answered with a fallback item
            // instead of throwing.
            if (rolls.Length == 0 || rolls.Length > 2)
            {
                string msg = "Error! This table result is bad : '" + roll + "'";
                dmUtilities.theGame.AddStringToLog("^1" + msg + "^7");
                dmRecordBook.SendErrorMessageHome(msg);
                return dmUtilities.theGame.SpawnItemFromArchetype("academyitem_proof_of_stremf", -1);
            }
            if (rolls[0] == "table")
            {
                dmTreasureTable subTable = (dmTreasureTable)dmUtilities.GetTableIfExists(rolls[1]);
                if(subTable == null)
                {
                    string msg = "Error! This table wasn't found : '" + rolls[1] +"'";
                    dmUtilities.theGame.AddStringToLog("^1" + msg + "^7");
                    dmRecordBook.SendErrorMessageHome(msg);
                    return dmUtilities.theGame.SpawnItemFromArchetype("academyitem_proof_of_stremf", -1);
                }
                // The item from the subtable is already scaled and enchanted by that table. It
                // still falls through below, so it is scaled and enchanted again at this level.
                item = subTable.GenerateItem(iAreaThreat);
                if (item == null)
                {
                    string msg = "Error! A bad item tried to spawn from table : '" + subTable.Name + "'";
                    dmUtilities.theGame.AddStringToLog("^1" + msg + "^7");
                    dmRecordBook.SendErrorMessageHome(msg);
                    return dmUtilities.theGame.SpawnItemFromArchetype("academyitem_proof_of_stremf", -1);
                }
            }
            else
            {

                // "item X" and a single word both name an archetype. Two words with any other
                // first word leave spawnMe empty, which then goes to SpawnItemFromArchetype as is.
                string spawnMe = "";
                if (rolls.Length == 1 )
                    spawnMe = rolls[0];
                else if (rolls[0] == "item")
                    spawnMe = rolls[1];

                // The generic ring returns at once, so it skips this table's scaling and its
                // prefix and suffix enchanting.
                if (spawnMe == "base_ring")
                {
                    return dmUtilities.GenerateGenericRing(iAreaThreat);
                }
                item = game.SpawnItemFromArchetype(spawnMe, iAreaThreat);

                if (item == null)
                {
                    string msg = "^1Error! A bad item tried to spawn from archetype : '" + spawnMe + "'";
                    dmUtilities.theGame.AddStringToLog("^1" + msg + "^7");
                    dmRecordBook.SendErrorMessageHome(msg);
                    return dmUtilities.theGame.SpawnItemFromArchetype("academyitem_proof_of_stremf", -1);
                }
            }

            item.ScaleItem(iAreaThreat);
                        
            if (!item.CanBeEnchanted())
                return item;

            // The prefix runs before the suffix, and each must name an enchantment table, or
            // EnchantItem throws.
            if (strPrefixTable != null)
            {
                item = ((dmTreasureTable)dmUtilities.GetTableIfExists(strPrefixTable)).EnchantItem(item, iAreaThreat);                
            }
            if (strSuffixTable != null)
            {
                item = ((dmTreasureTable)dmUtilities.GetTableIfExists(strSuffixTable)).EnchantItem(item, iAreaThreat);                
            }
            return item;
        }


        /// <summary>
        /// Rolls on this enchantment table and applies the result to the item.
        /// </summary>
        /// <param name="enchantMe"></param>
        /// <returns></returns>
        public dmItem EnchantItem(dmItem enchantMe, int iAreaThreat)
        {
            // Only tables built with isenchantment set can enchant.
            if (!bIsEnchantmentTable)
            {
                throw new Exception("Trying to use " + this.Name + " as an Enchantment Table, but it is not one.");
            }
            //Roll on the table
            //Format of something should be: subtable,count
            //Where subtable is the table to load, and Count is the number of trips to get
            string roll = RollOnTable(dmUtilities.iGlobalEnchantmentBonusPercent);
            if (roll == "none")
            {
                return enchantMe;
            }
            // The bonus is assigned, not added. A threat of 12 gives 12/5 + 1 = 3, and a threat of
            // 4 gives 1, so prefix and suffix passes at the same threat set the same value.
            enchantMe.iMagicPlusToItem = (iAreaThreat/5) + 1;
            if(roll == "bonusonly")
            {
                return enchantMe;
            }
            // The result is "table,count". For example, "sometable,2" rolls twice on sometable,
            // and each result is looked up as a dmMagicModifier archetype.
            string[] rolls = roll.Split(',');
            dmTreasureTable useMe = (dmTreasureTable)dmUtilities.GetTableIfExists(rolls[0]);
            int iTrips = dmUtilities.GetIntValue(rolls[1]);
            for (int i = 0; i < iTrips; i++)
            {

                string subroll = useMe.RollOnTable(0);

                dmMagicModifier enchantsInBulk = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(subroll);
                if (enchantsInBulk == null)
                {
                    // An archetype name that is not found falls back to mm_developer, so every
                    // trip adds an enchantment.
                    enchantsInBulk = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype("mm_developer");
                }
                enchantMe.AddEnchantment(enchantsInBulk);
            }
            return enchantMe;
        }


    }
}
