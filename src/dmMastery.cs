/*
 * Models one mastery path: an ordered list of perks, a limit on how many can be taken,
 * prerequisite masteries with required levels, and the text shown for it. BuildFromEntityDef
 * parses an archetype from definition pairs into five-slot arrays. InitFromArchetype copies the
 * first iMaxPerks slots into an instance, which SetMasteryInfo and BuildPathDescription then index
 * by perk level. PrerequisitesMet compares the prerequisites with a creature's masteries and
 * records the outcome in bPrerequisitesMet, which GetNameAndDescription reads to pick its message.
 * Only iPointsSpentByPlayer is saved and loaded here.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    public class dmMastery : dmObject
    {
        public String strMasteryName;
        public String strMasteryDescription;

        /// <summary>
        /// Perk archetype names in path order; slot i holds the perk for level i+1.
        /// </summary>
        public String[] perkList;
        public int iMaxPerks;
        public int iMasteryLevel; // perk level
        public int iPointsSpentByPlayer = 0;
        
        /// <summary>
        /// Maps a required mastery's archetype name to the minimum iMasteryLevel the creature must
        /// have in it.
        /// </summary>
        public Dictionary<String, int> prerequisites;
        public int[] iPrerequisiteLevel;
        public Boolean bHideAlways;
        public Boolean bHideUntilPrerequisiteMet;
        public String[] pathDescriptions;

        public dmPerk currentPerk;
        public Boolean bPrerequisitesMet = false;
        public String strNotAvailableReason = "";
        private String strPrerequisiteHint;
        public String strMasteryUnlockCheckFunction = null; // used for special non-perk-based requirements.

        /// <summary>
        /// iMaxPerks must not exceed the length of the archetype's arrays, which BuildFromEntityDef
        /// makes five long, or the copy loop runs out of range. iMasteryLevel and
        /// iPointsSpentByPlayer are not copied and start at zero.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmMastery arc = (dmMastery)_arc;

            this.strMasteryDescription = arc.strMasteryDescription;
            this.strMasteryName = arc.strMasteryName;
            this.iMaxPerks = arc.iMaxPerks;
            this.strPrerequisiteHint = arc.strPrerequisiteHint;
            // This shared reference is replaced a few lines below by an instance-owned array
            // holding only the first iMaxPerks levels.
            this.iPrerequisiteLevel = arc.iPrerequisiteLevel;
            this.bHideAlways = arc.bHideAlways;
            this.bHideUntilPrerequisiteMet = arc.bHideUntilPrerequisiteMet;
            
            perkList = new String[iMaxPerks];
            iPrerequisiteLevel = new int[iMaxPerks];
            for (int i = 0; i < iMaxPerks; i++)
            {
                perkList[i] = arc.perkList[i];
                iPrerequisiteLevel[i] = arc.iPrerequisiteLevel[i];
            }

            // The prerequisites dictionary is shared with the archetype, not copied.
            this.prerequisites = arc.prerequisites;
            this.bPrerequisitesMet = true;
            this.strMasteryUnlockCheckFunction = arc.strMasteryUnlockCheckFunction;

            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Writes only iPointsSpentByPlayer, wrapped in a dmMastery element, before the base class
        /// writes its own data; ReadFromSaveGame expects this same order.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmMastery");
            writer.WriteElementString("iPointsSpentByPlayer", iPointsSpentByPlayer.ToString());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Reads the block only when the reader sits on the dmMastery start element. Read moves
            // inward past the start tag, ReadElementContentAsInt takes the value and moves past
            // it, and ReadEndElement consumes the closing tag before the base class reads.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmMastery")
            {
                reader.Read();
                iPointsSpentByPlayer = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null, value = null;
            def.ResetCounter();
            prerequisites = new Dictionary<string, int>();
            perkList = new String[5];
            iPrerequisiteLevel = new int[5];

            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                if (key.Length >= 5 && key.Substring(0, 4) == "perk")
                {
                    // Only the key's last character is parsed, so perk3 gives 3 and fills
                    // perkList[2]; a last character giving 0 or more than 5 indexes outside the
                    // five slots.
                    int perkLetterNumValue = dmUtilities.GetIntValue(key.ToCharArray()[key.Length - 1].ToString()); // break it up: 1, 2, 3, etc

                    String perk = value.ToLowerInvariant();
                    perkList[perkLetterNumValue - 1] = perk;
                    def.Advance();
                }
                else if (key.Length >= 12 && key.Substring(0, 12) == "prerequisite")
                {
                    String prereq = value.ToLowerInvariant();
                    char[] prereqDelim = { ',' };
                    // A value like 'swordplay,2' adds swordplay with required level 2. A repeated
                    // mastery name makes Dictionary.Add throw, and so does a missing comma or a
                    // non-numeric level.
                    String[] prereqAndForward = prereq.Split(prereqDelim);
                    prerequisites.Add(prereqAndForward[0], Int32.Parse(prereqAndForward[1]));
                    def.Advance();
                }
                else if (key.Length >= 13 && key.Substring(0, 13) == "levelrequired")
                {
                    String[] split;
                    // The level slot comes from the key, not the value: levelrequired_2 with value
                    // 6 stores 6 in iPrerequisiteLevel[1].
                    split = key.Split('_');
                    iPrerequisiteLevel[Int32.Parse(split[1]) - 1] = Int32.Parse(value);
                    def.Advance();
                }
                else
                {
                    switch (key)
                    {
                        case "maxperks":
                            {
                                iMaxPerks = dmUtilities.GetIntValue(value.ToLowerInvariant());
                                break;
                            }
                        case "masteryname": strMasteryName = value; break;
                        case "name": strMasteryName = value; break;
                        case "masterydescription": strMasteryDescription = value; break;
                        case "description": strMasteryDescription = value; break;
                        case "hint": strPrerequisiteHint = value; break;
                        case "hidealways":
                            {
                                bHideAlways = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                                break;
                            }
                        case "hideuntilprerequisitemet":
                            {
                                bHideUntilPrerequisiteMet = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                                break;
                            }
                        case "masterscheck":
                            {
                                strMasteryUnlockCheckFunction = value;
                                break;
                            }
                    }
                    def.Advance();
                }
            }
        }
        
        public override void GetNameAndDescription(ref String strName, ref String strDescription, bool bUseStringColoring = true)
        {
            // The name gets a trailing space and one of two prefix codes, chosen by the last
            // recorded bPrerequisitesMet, so run PrerequisitesMet first to get current text.
            strName = strMasteryName + " ";
            
            if (!bPrerequisitesMet)
            {
                strName = "^8" + strName;
            }
            else
            {
                strName = "^7" + strName;
            }
            strDescription = strMasteryDescription;
            
            // Unmet prerequisites take precedence over the mastered message. With iMaxPerks 5, a
            // level of 5 or more shows the mastered text, while level 2 shows the point count.
            if (!bPrerequisitesMet)
            {
                strDescription += "\n " + "\n ^1You can't spend any points on this mastery right now.";
                strDescription += "\n " + "^3" + strNotAvailableReason;
                strDescription += "\n " + "--------------------------------------------------------^7";
            }
            else if (iMasteryLevel >= iMaxPerks)
            {
                strDescription += "\n " + "\n ^2You have mastered ^3" + strMasteryName + "^2 and can't spend any more points on it.";
                strDescription += "\n " + "--------------------------------------------------------^7";
            }
            else
            {
                strDescription += "\n " + "\n ^5You have ^3" + iMasteryLevel.ToString() + "^5 points in ^3" + strMasteryName + ".";
                strDescription += "\n " + "--------------------------------------------------------^7";
            }
        }

        public void BuildPathDescription() // builds a list of all the perks and what they do.
        {
            // Each of the first iMaxPerks perkList entries must name a perk that dmGazetteer can
            // resolve; each becomes '[perk name] description'.
            pathDescriptions = new String[iMaxPerks];

            for (int i = 0; i < iMaxPerks; i++)
            {
                dmPerk p = dmGazetteer.GetPerkReference(perkList[i]);
                pathDescriptions[i] = "[" + p.Name + "] " + p.GetDescriptionString();
            }
        }

        public void SetMasteryInfo(dmGame theGame)
        {
            // Clamping first keeps the perkList index below in range: with iMaxPerks 3 and
            // iMasteryLevel 5, the level becomes 3 and currentPerk is the archetype named in
            // perkList[2].
            if (iMasteryLevel > iMaxPerks)
            {
                iMasteryLevel = iMaxPerks; // we can't get to higher levels than the mastery path supports!
            }
            // A level of zero or below means no perk has been taken yet.
            if (iMasteryLevel > 0)
            {
                currentPerk = (dmPerk)theGame.GetGameSystemDataArchetype(perkList[iMasteryLevel - 1]);
            }
            else
            {
                currentPerk = null;
            }
        }

        public Boolean PrerequisitesMet(dmCreature challenger)
        {
            String s = null;
            return PrerequisitesMet(challenger, ref s);
        }
        
        /// <summary>
        /// The reason parameter hides the field of the same name, so the text goes to the caller's
        /// variable. The bPrerequisitesMet field is updated as a side effect.
        /// </summary>
        public Boolean PrerequisitesMet(dmCreature challenger, ref String strNotAvailableReason)
        {
            strNotAvailableReason = "";
            bPrerequisitesMet = true; // all masteries can be used unless they have required prereqs, which disable the mastery until players put more points in it.

            if( prerequisites != null && prerequisites.Count > 0 )
            {
                bPrerequisitesMet = false;
                int iNumMeetingPrerequisites = 0;

                // Counts how many prerequisite entries the creature satisfies. The inner loop
                // stops at the first mastery with the matching archetype name, and a creature
                // lacking that mastery adds nothing.
                foreach (KeyValuePair<string, int> kvp in prerequisites)
                {
                    foreach (dmMastery m in challenger.masteries)
                    {
                        if (m.ArchetypeName == kvp.Key)
                        {
                            if (m.iMasteryLevel >= kvp.Value)
                            {
                                iNumMeetingPrerequisites++; // player has at least the required level in this mastery
                            }
                            break;
                        }
                    }
                }
                // Every entry must count: with prerequisites {a:2, b:1} and a creature at a 3, b
                // 0, the count is 1 of 2 and the mastery stays unavailable.
                if (iNumMeetingPrerequisites >= prerequisites.Count)
                {
                    bPrerequisitesMet = true; // player met the needs of all required masteries! phew!
                }
            }
            
            // The reason was cleared at the start, so this runs whenever the check fails and wraps
            // the hint in prefix codes.
            if (!bPrerequisitesMet && strNotAvailableReason == "")
            {
                strNotAvailableReason = "^1" + strPrerequisiteHint + "^7";
            }
            
            return bPrerequisitesMet;
        }
    };
}
