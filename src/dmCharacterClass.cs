/*
 * Holds a playable class definition read from key/value definition data: starting perks, mastery
 * ranks, equipment per slot, extra inventory, difficulty and display text. BuildFromEntityDef
 * fills an archetype by walking the dvDefInfo pairs from the start, lowercasing keys and most
 * values. InitFromArchetype later copies that archetype into a new instance that gets its own
 * perk, mastery and inventory lists. It reads arc.classPerks and arc.startingMasteries without
 * null checks, so the archetype must have been built first.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmCharacterClass : dmObject
    {
        public string[] strClassIDs;
        public List<string> classPerks;
        public List<ClassStartingMastery> startingMasteries;
        public string strClassName;
        public string strClassDescription;
        public string strSprite;
        public string strProtips = null;
        public string strHelmStart;
        public string strChestStart;
        public string strShouldersStart;
        public string strRHStart;
        public string strLHStart;
        public string strRangedStart;
        public string strCloakStart;
        public string strPantsStart;
        public string strNeckStart;
        public List<string> startingInventoryGear;
        public Boolean bDisplayOnlyClassNotImplemented = false;
        public Boolean bClassLocked = false;
        public CharacterClassDifficulty difficulty;

        /// <summary>
        /// Rebuilds all three lists, so adding to an instance's perks, masteries or gear leaves the
        /// archetype's lists unchanged. A null startingInventoryGear on the archetype, which
        /// happens when its definition had no inventory keys, becomes an empty list here.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmCharacterClass arc = (dmCharacterClass)_arc;

            strClassDescription = arc.strClassDescription;
            strClassName = arc.strClassName;
            classPerks = new List<string>();
            foreach (string s in arc.classPerks)
            {
                classPerks.Add(s);
            }

            startingMasteries = new List<ClassStartingMastery>();
            foreach (ClassStartingMastery s in arc.startingMasteries)
            {
                startingMasteries.Add(s);
            }

            startingInventoryGear = new List<string>();
            if (arc.startingInventoryGear != null)
            {
                foreach (string s in arc.startingInventoryGear)
                {
                    startingInventoryGear.Add(s);
                }
            }

            strSprite = arc.strSprite;
            strChestStart = arc.strChestStart;
            strShouldersStart = arc.strShouldersStart;
            strHelmStart = arc.strHelmStart;
            strLHStart = arc.strLHStart;
            strRHStart = arc.strRHStart;
            strRangedStart = arc.strRangedStart;
            strCloakStart = arc.strCloakStart;
            strPantsStart = arc.strPantsStart;
            strNeckStart = arc.strNeckStart;
            strProtips = arc.strProtips;
            difficulty = arc.difficulty;
            bDisplayOnlyClassNotImplemented = arc.bDisplayOnlyClassNotImplemented;

            // bClassLocked is not copied here, so instances keep its default.
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null, value = null;

            // Rewinds the definition to its first pair; perks and masteries are reset so only this
            // definition's entries end up in the lists.
            def.ResetCounter();
            classPerks = new List<string>();
            startingMasteries = new List<ClassStartingMastery>();

            // Every branch ends with def.Advance() after consuming the pair, unknown keys
            // included.
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                // Any key starting with mastery, such as mastery1, adds a rank entry. The value is
                // a class and a count separated by a space, so 'swords 2' gives strClass 'swords'
                // and iRanks 2; a value with no space leaves split[1] out of range and throws.
                if (key.Length >= 7 && key.Substring(0, 7) == "mastery")
                {
                    String[] split;
                    split = value.ToLowerInvariant().Split(' ');
                    ClassStartingMastery mastery = default(ClassStartingMastery);
                    mastery.strClass = split[0];
                    mastery.iRanks = dmUtilities.GetIntValue(split[1]);
                    startingMasteries.Add(mastery);
                    def.Advance();
                }
                else if (key.Length >= 5 && key.Substring(0, 4) == "perk")
                {
                    String perk = value.ToLowerInvariant();
                    classPerks.Add(perk);
                    def.Advance();
                }
                else if (key.Length >= 10 && key.Substring(0, 9) == "inventory")
                {
                    if (startingInventoryGear == null)
                    {
                        startingInventoryGear = new List<string>();
                    }
                    startingInventoryGear.Add(value.ToLowerInvariant());
                    def.Advance();
                }
                else
                {
                    // Later pairs overwrite earlier ones, and name/classname and
                    // description/classdescription are aliases, so whichever appears last wins.
                    // Item and sprite names are lowercased; display text keeps its case.
                    switch (key)
                    {
                        // The number is cast straight to CharacterClassDifficulty with no range
                        // check.
                        case "difficulty": difficulty = (CharacterClassDifficulty)dmUtilities.GetIntValue(value); break;
                        case "classname": strClassName = value; break;
                        case "name": strClassName = value; break;
                        case "classdescription": strClassDescription = value; break;
                        case "description": strClassDescription = value; break;
                        case "sprite": strSprite = value.ToLowerInvariant(); break;
                        case "start_helm": strHelmStart = value.ToLowerInvariant(); break;
                        case "start_rh": strRHStart = value.ToLowerInvariant(); break;
                        case "start_lh": strLHStart = value.ToLowerInvariant(); break;
                        case "start_pants": strPantsStart = value.ToLowerInvariant(); break;
                        case "start_chest": strChestStart = value.ToLowerInvariant(); break;
                        case "start_shoulders": strShouldersStart = value.ToLowerInvariant(); break;
                        case "start_cloak": strCloakStart = value.ToLowerInvariant(); break;
                        case "start_neck": strNeckStart = value.ToLowerInvariant(); break;
                        case "start_ranged": strRangedStart = value.ToLowerInvariant(); break;
                        // The definition writes line breaks as the two characters backslash and n;
                        // they become real newlines, so a value written as Hit\nRun is shown on
                        // two lines.
                        case "protips": strProtips = value; strProtips = strProtips.Replace("\\n", "\n"); break;
                        case "displayonly":
                            bDisplayOnlyClassNotImplemented = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                            break;
                    }
                    def.Advance();
                }
            }
        }

        /// <summary>
        /// Returns the stored name and description unchanged; bUseStringColoring has no effect
        /// here.
        /// </summary>
        public override void GetNameAndDescription(ref String strName, ref String strDescription, bool bUseStringColoring = true)
        {
            strName = strClassName;
            strDescription = strClassDescription;
        }
    };
}
