using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace DungeonMans
{
    /// <summary>
    /// At the core of DungeonMans, or any RPG for that matter is the concept of Tables.
    /// This is because there is such varity In the nature of RPGs, and all rely on
    /// the concept of randomness.
    /// In speed, a weighted table Is essentially rolling a random number against the range of the table, and can be simple addition
    /// Tables serve a key role in dmGame, and drive the game. Each table
    /// has a total weight, which helps in selecting the strings that
    /// will be the result of the table. Rolling on a table prompts
    /// it to make a weighted random selection, based off its weights.
    /// Each entry is defined as a string, and stored in a list with it's weight.
    /// </summary>
    [DebuggerDisplay("Arc:{Name}")]
    public class dmTable : dmObject
    {
        protected int iTotalWeight;
        protected List<TableMember> members;
        protected string[] ListOfTables;
        public bool bNotRandom;
        protected bool bListHasBeenSorted;
        public string strTableTag;
        public dmTable()
        {
            // -1 marks weights as not yet compiled; RollOnTable compiles on first use.
            iTotalWeight = -1;
            members = new List<TableMember>();
            // Subtable slots are fixed at 32; "table_N" keys fill index N-1, so N must be 1 to 32.
            ListOfTables = new string[32];
        }
        /// <summary>
        /// The member list and subtable array are shallow copies, so removing entries from the copy
        /// leaves the original intact; strTableTag is not copied.
        /// </summary>
        public dmTable GetCopy()
        {
            return new dmTable()
            {
                ArchetypeName = this.ArchetypeName,
                iTotalWeight = this.iTotalWeight,
                members = new List<TableMember>(this.members),
                ListOfTables = (string[])this.ListOfTables.Clone(),
                bNotRandom = this.bNotRandom,
                bListHasBeenSorted = this.bListHasBeenSorted
            };
        }
        
        public int NumberOfEntries() { return members.Count; }
        public bool IsEmpty() { return this.members == null || this.members.Count == 0; }
        /// <summary>
        /// Removes every entry with this value and recompiles the weights; returns false if none
        /// matched.
        /// </summary>
        public bool RemoveEntry(string strEntry)
        {
            if(members.RemoveAll((a) => a.value == strEntry) < 1)
            {
                return false;
            }
            CompileWeights(true);
            return true;
        }
        public void DebugDisplayTableContents()
        {
            foreach(var x in members)
            {
            }
        }
        
        public override void WriteToSaveGame(EvlatroWriter_XML w)
        {
            w.WriteStartElement("dmTable");
            //write the weights
            w.WriteElementString("sortedList",this.bNotRandom.ToString().ToLowerInvariant());
            w.WriteElementString("nummembers",members.Count.ToString());
            foreach (var x in members)             
            {
                // Each member is written as an element named after its value, encoded so that
                // values that are not valid XML names (spaces, commas...) still load.
                w.WriteElementString(XmlConvert.EncodeLocalName(x.value), x.weight.ToString());
            }
         
            int i;
            // The loop stops at the first null slot, so a gap in the table_N numbering drops every
            // later slot from the save.
            for(i = 0; ListOfTables[i] != null && i < 32; i++)
            {
               w.WriteElementString("table", ListOfTables[i]);
            }
            w.WriteElementString("done", "withtables");
            w.WriteEndElement(); // this dmTable
            base.WriteToSaveGame(w);
        }
        public override void ReadFromSaveGame(XmlReader r, dmGame theGame)
        {
            if (r.NodeType == XmlNodeType.Element && r.Name == "dmTable")
            {
                r.Read();
                //read the weights
                
                bNotRandom = r.ReadElementContentAsBoolean();
                int icount = r.ReadElementContentAsInt();

                // TableMember is a struct, so each Add stores a copy and reusing this one variable
                // is fine.
                TableMember tableEnter = new TableMember();

                for (int i = 0; i < icount; i++ )
                {
                    // The reader is positioned on the member's start tag; the Read calls step to
                    // its text, then past the end tag to the next element.
                    tableEnter.value = XmlConvert.DecodeName(r.Name);
                    r.Read();
                    tableEnter.weight = int.Parse(r.Value);
                    members.Add(tableEnter);
                    r.Read();
                    r.Read();
                }
                int j = 0;

                // Subtable names are read until the "done" marker that WriteToSaveGame always
                // emits.
                while(r.Name != "done")
                {
                    ListOfTables[j] = r.ReadElementString();
                    j++;
                    r.MoveToContent();                   
                }
                //after exiting, a closing tag will be there. It will be unspecified what it is, but will be </done>.
           
                r.ReadElementString();
                r.ReadEndElement(); // table object
            }
            else
                throw new System.Exception("Expected to read 'dmTable', instead got " + r.Name);
            base.ReadFromSaveGame(r,theGame);
            // Weights are recompiled after loading, so a saved total is never needed.
            CompileWeights(true);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            //each colon is an entry and a weight in the assignment.
            while (def.GetKeyAndValue(ref strKey,ref strValue))
            {
                //check for tag
                if (strKey == ":tag:")
                {
                    strTableTag = strValue;
                }
                    //check for a subtable slot
                else if (strKey.ToLowerInvariant().Contains("table_") && strKey.Length <= 9)
                {
                    string check = strKey.ToLowerInvariant().Substring(6); //table_x
                    ListOfTables[int.Parse(check) - 1] = strValue.ToLowerInvariant();
                }
                else if(strKey.ToLowerInvariant() == "not_random" || strKey.ToLowerInvariant() == "notrandom")
                {
                    bNotRandom = true;
                    
                }
                else //otherwise, parse it all normally
                {
                    // Any other key becomes an entry, with the key as the result text and the
                    // value as its weight.
                    TableMember member;
                    member.value = strKey;
                    member.weight = dmUtilities.GetIntValue(strValue);
                    members.Add(member);
                }
            def.Advance();
            }

        }

        /// <summary>
        /// Compile weights for a random table
        /// </summary>
        /// <param name="bForceCompile">Compiles the list fresh, regardless of what's already there</param>
        protected void CompileWeights(bool bForceCompile)
        {
            //If it's a non-random table, then just sort it, stop
            if(bNotRandom == true)
            {
                SortNonRandomList(bForceCompile);
                return;
            }

            iTotalWeight = 0;           
            foreach (TableMember member in members)
            {
                iTotalWeight += member.weight;
            }
        }
        private void SortNonRandomList(bool bForceSort)
        {
            //if it's a sorted list, then sort it
            if(!bListHasBeenSorted | bForceSort)
            {
                bListHasBeenSorted = true;
                members.Sort(SortMembersByWeight);
            }
        }
        private int SortMembersByWeight(TableMember x, TableMember y)
        {
            if (x.weight < y.weight)
            {
                return -1;
            }
            else if(x.weight > y.weight)
            {
                return 1;
            }
            return 0;
        }
        
        /// <summary>
        /// Gets the entry based on index
        /// </summary>
        /// <param name="iEntryNumber">What place in the table do we want to get? If greater than the list, last member is returned</param>
        /// <returns></returns>
        public string GetEntry(int iEntryNumber, string[] seedStrings = null)
        {
            
            //Make sure the list is sorted first
            SortNonRandomList(false);
           
            int last = 0;
            string val = "";
            //in the case of an incorrect index, find which listing is next larger and give that one.
            //If it's larger than all members, clear it and give the last one.
            for (int i = 0; i < members.Count && val == ""; i++ )
            {
                if(members[i].weight == iEntryNumber)
                {
                    val = members[i].value;
                }
                else if(members[i].weight > iEntryNumber)
                {
                    val = members[last].value;
                    
                }
                last = i;
            }
            if(val == "")
            {
                val = members[members.Count-1].value;
            }

            // A result of the form "table name" is passed on to that table, rolling from its first
            // position.
            if (val.StartsWith("table ", StringComparison.Ordinal))
            {
                return dmUtilities.GetTableIfExists(val.Split(' ')[1]).RollOnTable(0, seedStrings);
            }
            return ParseFormula(val, seedStrings);
        }


        /// <summary>
        /// Randomly Rolls on a table
        /// </summary>
        /// <param name="iBoost">The chance to advance the roll one member on the table, low is better chance, ignored in sorted tables.</param>
        /// <returns>the value of the roll</returns>
        public string RollOnTable(int iBoost)
        {
            return RollOnTable(iBoost, null);

        }
        public string RollOnTable(int iBoost, string[] seedStrings)
        {
            //if iTotalWeight is at its uninitialized setting
            if(iTotalWeight == -1)
            {
                CompileWeights(false);
            }
            //if it's a sorted list,then just grab the entry by looking up the boost value
            if (bNotRandom == true && dmUtilities.bNoTableDiving == false)
            {
                string val = GetEntry(iBoost, seedStrings);
                string[] vals = val.Split(' ');
                if (vals.Length > 1 && vals[0].ToLowerInvariant() == "table")
                {
                    return dmUtilities.RollOnTable(vals[1], iBoost);
                }
                return val;
            }
            else
            {
                //get a random value
                if (iBoost > iTotalWeight)
                    iBoost = iTotalWeight;
                int iRand = -1;
                while (iRand < 0 || iRand > iTotalWeight)
                {
                    // If the boost uses up the whole range, the last weight slot is forced.
                    if (iTotalWeight - iBoost <= 0)
                    {
                        iRand = iTotalWeight;
                    }
                    else
                    {
                        // The roll lands in iBoost+1 to iTotalWeight. With a total of 10 and a
                        // boost of 3, RandomInt()%7+1 gives 1 to 7, then 4 to 10, so a boost skips
                        // the lowest slice of the table.
                        iRand = dmUtilities.RandomInt() % (iTotalWeight - iBoost) + 1;
                        iRand += iBoost;
                    }
                }

                //If this value is found from 1 to the first member weight, use that
                for (int i = 0; i < members.Count; i++)
                {
                    // The roll is walked down through the members by subtracting each weight, so
                    // the order of entries sets which value owns each slice.
                    if (iRand <= members[i].weight) //include 
                    {
                        string[] vals = members[i].value.Split(' ');
                        if (dmUtilities.bNoTableDiving == false && vals.Length > 1 && vals[0].ToLowerInvariant() == "table")
                        {
                            return dmUtilities.RollOnTable(vals[1], iBoost);
                        }
                        return ParseFormula(members[i].value, seedStrings);
                    }
                    else
                    {
                        iRand -= members[i].weight;
                    }
                }

                // Reached only if the roll exceeds the summed weights, for example with negative
                // weights or an empty table.
                throw new System.SystemException("Yo maths is wrong.");
            }
        }
        /// <summary>
        /// This function parses strings passed to it for substrings to replace with the data, and is rolls on a subtable
        /// 
        /// COMMANDS
        /// [s1]      //string id 1
        /// [c1]        //string  capitalization id 1
        /// [t1]        //subtable roll slot 1
        /// 
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="seedStrings"></param>
        /// <returns></returns>
        public string ParseFormula(string formula, string[] seedStrings)
        {
            string parsedString = formula;

            HashSet<int> capitalizeIDs = new HashSet<int>();

            for (int i = 0; i < parsedString.Length; i++)
            {
                //[c1]                
                if (parsedString[i] == '[')
                {
                    int iTable = 0;
                    if (int.TryParse(parsedString[i + 2].ToString(), out iTable))
                    {
                        char next = parsedString[i + 1];
                        string replacementName = null;
                        if (next == 'c')
                        {
                            capitalizeIDs.Add(iTable);
                            replacementName = ""; //We'll capitalize it later
                        }
                        else if (next == 't')
                        {
                            // The slot text is first expanded for seed tokens, then treated as a
                            // table name and rolled.
                            replacementName = ParseFormula(ListOfTables[iTable - 1], seedStrings); //this assumes the tables are adjusted to a 1-based array                            
                            replacementName = dmUtilities.RollOnTable(replacementName, 0);
                            if(capitalizeIDs.Contains(iTable))
                            {
                                replacementName = char.ToUpperInvariant((replacementName)[0]) + replacementName.Substring(1);
                            }
                        }
                        else if (next == 's')
                        {
                            replacementName = seedStrings[iTable - 1];
                        }
                        string sub = "[" + next + iTable + "]";
                        // Replace substitutes every copy of the token, so repeated [t1] tokens
                        // share one roll.
                        parsedString = parsedString.Replace(sub, replacementName);
                        i = -1; //next roll pls
                    }
                }
            }
            return parsedString;
        }

        /// <summary>
        /// Gets all the entries; a non-random table gives them in its order.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllEntriesAsArray()
        {
            SortNonRandomList(false);
            return members.Select(m => m.value).ToArray();
        }


    }


}
