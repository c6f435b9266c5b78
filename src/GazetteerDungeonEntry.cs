/*
 * Records one dungeon in the gazetteer: its archetype, menace, boss, the names of heroes who fell
 * there, a value per floor, clear flags, threat, and an optional dungeon modifier. Saving writes a
 * dmGazetteerDungeonEntry element and then lets the base class write its own element. Loading
 * reads the two in that same order. The modifier is looked up lazily by id in the shared
 * dmGazetteer.allDungeonModifiers dictionary. It is then applied to spawned creatures as perks and
 * treasure settings, and to weapons and armor as enchantments.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    public class GazetteerDungeonEntry : GazetteerLocationEntry
    {
        public string dungeonArchetype;
        public string strMonsterMenace;

        public string strMenacedTownName;

        public string strNameOfDungeonBoss;
        public string strArchetypeOfDungeonBoss;

        /// <summary>
        /// Holds hero names in the order they were added. The save stores them as a count followed
        /// by one element per name.
        /// </summary>
        private List<String> strDefeatedDungeonmens;

        public int numFloors;

        /// <summary>
        /// WriteToSaveGame reads the first numFloors entries, so the array must be at least
        /// numFloors long when saving.
        /// </summary>
        public int[] downStairwaysOnFloor;

        public bool bCanBeClaimedByDmansKiller;

        public bool bBossDefeated;
        public bool bAreaCleared;

        public int baseThreat;

        public string strEntryFlavorText;

        public bool bDungeonHasBeenModdedByAdventureMap;
        public int iModDataId;
        /// <summary>
        /// This field is not saved; only iModDataId and the modded flag are. It is filled on demand
        /// by GetDungeonModifier.
        /// </summary>
        dmDungeonModifier myDungeonModifier;

        public GazetteerDungeonEntry()
        {
            // The list starts empty so a fresh entry can count and add names before any load.
            strDefeatedDungeonmens = new List<string>();
        }
        

        public override void WriteToSaveGame(EvlatroWriter_XML writer, dmGame theGame)
        {
            writer.WriteStartElement("dmGazetteerDungeonEntry");
            writer.WriteElementString("DungeonArch", dungeonArchetype.ToString());
            writer.WriteElementString("Menace", strMonsterMenace);
            writer.WriteElementString("bossname", strNameOfDungeonBoss);
            writer.WriteElementString("bossarch", strArchetypeOfDungeonBoss);

            // A null list is saved as a count of zero, so the reader still finds the count
            // element.
            if (strDefeatedDungeonmens != null)
            {
                writer.WriteElementString("numdefeateddungeonmen", strDefeatedDungeonmens.Count.ToString());

                for (int i = 0; i < strDefeatedDungeonmens.Count; i++)
                {
                    writer.WriteElementString("d", strDefeatedDungeonmens[i]);
                }
            }
            else
            {
                writer.WriteElementString("numdefeateddungeonmen", "0");
            }

            // The floor values follow the count as unnamed f elements, and the reader takes
            // exactly numFloors of them in sequence.
            writer.WriteElementString("numfloors", numFloors.ToString());

            for (int i = 0; i < numFloors; i++)
            {
                writer.WriteElementString("f", downStairwaysOnFloor[i].ToString());
            }

            writer.WriteElementString("bossdefeated", bBossDefeated.ToString().ToLowerInvariant());
            writer.WriteElementString("areaclear", bAreaCleared.ToString().ToLowerInvariant());
            writer.WriteElementString("canbeclaimed", bCanBeClaimedByDmansKiller.ToString().ToLowerInvariant());

            writer.WriteElementString("basethreat", baseThreat.ToString());
            writer.WriteElementString("entryflavor", strEntryFlavorText);
            writer.WriteElementString("moddedbymap", bDungeonHasBeenModdedByAdventureMap.ToString().ToLowerInvariant());
            writer.WriteElementString("moddataid", iModDataId.ToString());
            writer.WriteEndElement();

            // The base element goes after this one, and ReadFromSaveGame depends on that order.
            base.WriteToSaveGame(writer, theGame);
        }

        // We assume here that we've already made sure we're dealing with the proper type of object.
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame, DungeonmansGazetteerVersions saveVersion)
        {
            // If the reader is not on this element, the dungeon fields keep their current values
            // and only the base data is read.
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "dmGazetteerDungeonEntry"))
            {
                reader.Read();

                // Each case consumes one element, or a counted run of them, which moves the reader
                // forward. The loop stops at this element's closing tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string _s = reader.Name.ToLowerInvariant();
                    switch (_s)
                    {
                        case "dungeonarch":
                            dungeonArchetype = reader.ReadElementContentAsString();
                            break;

                        case "menace":
                            strMonsterMenace = reader.ReadElementContentAsString();
                            break;

                        case "bossname":
                            strNameOfDungeonBoss = reader.ReadElementContentAsString();
                            break;

                        case "bossarch":
                            strArchetypeOfDungeonBoss = reader.ReadElementContentAsString();
                            break;

                        case "numdefeateddungeonmen":
                            strDefeatedDungeonmens = new List<string>();
                            // The count is followed by that many sibling elements whose names are
                            // not checked, and each is read as one name. A count of 0 leaves an
                            // empty list.
                            int _count = reader.ReadElementContentAsInt();

                            for (int i = 0; i < _count; i++)
                            {
                                strDefeatedDungeonmens.Add(reader.ReadElementContentAsString());
                            }

                            break;

                        case "numfloors":
                            numFloors = reader.ReadElementContentAsInt();
                            // The array is sized from the saved count, so after loading its length
                            // equals numFloors.
                            downStairwaysOnFloor = new int[numFloors];

                            for (int i = 0; i < numFloors; i++)
                            {
                                downStairwaysOnFloor[i] = reader.ReadElementContentAsInt();
                            }
                            break;

                        case "bossdefeated":
                            bBossDefeated = reader.ReadElementContentAsBoolean();
                            break;

                        case "areaclear":
                            bAreaCleared = reader.ReadElementContentAsBoolean();
                            break;

                        case "canbeclaimed":
                            bCanBeClaimedByDmansKiller = reader.ReadElementContentAsBoolean();
                            break;

                        case "basethreat":
                            baseThreat = reader.ReadElementContentAsInt();
                            break;

                        case "entryflavor":
                            strEntryFlavorText = reader.ReadElementContentAsString();
                            break;

                        case "moddedbymap":
                            bDungeonHasBeenModdedByAdventureMap = reader.ReadElementContentAsBoolean();
                            break;

                        case "moddataid":
                            // This value is read as a string and converted through
                            // dmUtilities.GetIntValue rather than read as an XML integer.
                            iModDataId = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                            
                        default:
                            // Unknown elements are read and discarded so the loop keeps advancing.
                            string _sss = reader.ReadElementContentAsString();
                            break;
                    }
                }

                // Consuming the closing tag leaves the reader on the base element for the call
                // below.
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame, saveVersion);
        }

        // This is for cleanup that need to happen after loading is complete, usually by virtue of being in a specific order.
        public override void PostLoadCleanup(dmGame theGame)
        {
            
        }

        public string GetDefeatedDungeonmansByIdx(int i)
        {
            // Clamps the index into the list's range. With three names, 5 becomes 2 and -1 becomes
            // 0.
            i = Math.Max(0, Math.Min(i, strDefeatedDungeonmens.Count - 1));
            return strDefeatedDungeonmens[i];
        }

        public int NumDefeatedDungeonmens()
        {
            return strDefeatedDungeonmens.Count;
        }

        public bool AddDefeatedDungeonmansToList(dmHero victim)
        {
            if (victim.GetScriptVar_String("annihilated") == "true")
            {
                // if an enemy died before the number of days they must be dead for to be added to the gazetteer
                //   the game will delete them, so in this case we return out without adding them.
                return false;
            }

            // Names are added without a duplicate check, so one hero name can appear more than
            // once.
            strDefeatedDungeonmens.Add(victim.Name);

            return true;
        }
        /// <summary>
        /// Stores i as the current id, then looks it up in the shared dictionary. On a miss,
        /// TryGetValue sets myDungeonModifier to null.
        /// </summary>
        void GetDungeonModifier(int i)
        {
            iModDataId = i;
            dmGazetteer.allDungeonModifiers.TryGetValue(i, out myDungeonModifier);
            // Only an entry flagged as modded by the adventure map gets a new random modifier. It
            // is built at this entry's iThreatLevel and stored under the id, so later lookups
            // return the same one. Unflagged entries stay without a modifier.
            if (myDungeonModifier == null && bDungeonHasBeenModdedByAdventureMap)
            {
                myDungeonModifier = new dmDungeonModifier();
                myDungeonModifier.BuildModifierAtRandom(iThreatLevel);
                dmGazetteer.allDungeonModifiers[i] = myDungeonModifier;
            }
        }
        public void AddPerksToSpawnedCreature(dmCreature c)
        {
            // The first call after loading finds the field null and resolves it from the saved id.
            // If there is still no modifier, the creature is left unchanged.
            if (myDungeonModifier == null)
            {
                GetDungeonModifier(iModDataId);
                if (myDungeonModifier == null)
                {
                    return;
                }
            }

            var m = c as dmMonster;
            foreach (var item in myDungeonModifier.dictPerksToApplyToMonsters)
            {
                string perkKey = item.Key;
                int perkSpawnChance = item.Value;
                // Each perk rolls separately against its percent. With a value of 25, rolls 1 to
                // 25 assign it, so one creature can get several perks or none.
                if (dmUtilities.RollDice("1d100") <= perkSpawnChance)
                {
                    var perk = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype(perkKey);
                    c.AssignPerk(perk);
                }
            }

            // Only dmMonster instances get the modifier's treasure table and chance, and only when
            // a table name is set.
            if (m != null && !String.IsNullOrEmpty(myDungeonModifier.strSpecialMonsterTreasureTable))
            {
                m.strMonsterTreasureTable = myDungeonModifier.strSpecialMonsterTreasureTable;
                m.fMonsterTreasureTablePercent = myDungeonModifier.fSpecialTreasureChance;
            }

            // This is called whether or not any perk was assigned.
            c.RecalculateBecauseOfPerkChange();
        }
        public void AddModifierEnchantsToItem(dmItem i)
        {
            if (myDungeonModifier == null)
            {
                GetDungeonModifier(iModDataId);
                if (myDungeonModifier == null)
                {
                    return;
                }
            }

            // Only weapons and armor are handled; any other item is returned unchanged.
            if (i is dmWeapon)
            {
                foreach (var item in myDungeonModifier.dictWeaponEnchantTablesToRollOn)
                {
                    // The comparison is strict, so a table value of 25 passes on rolls 1 to 24.
                    if (dmUtilities.RollDice("1d100") < item.Value)
                    {
                        var e = dmUtilities.RollOnTable(item.Key, 0);
                        // A roll result of "none" adds no enchantment and leaves the plus
                        // untouched.
                        if (e != "none")
                        {
                            i.AddEnchantment(e);
                            // Uses integer division: a baseThreat of 10 gives 10/4+1 = 3. The
                            // value is assigned, not added, so several successful enchants leave
                            // the same plus.
                            i.iMagicPlusToItem = (baseThreat/4)+1;
                        }
                    }
                }
            }
            else if (i is dmArmor)
            {
                foreach (var item in myDungeonModifier.dictArmorEnchantTablesToRollOn)
                {
                    if (dmUtilities.RollDice("1d100") < item.Value)
                    {
                        var e = dmUtilities.RollOnTable(item.Key, 0);
                        if (e != "none")
                        {
                            i.AddEnchantment(e);
                            i.iMagicPlusToItem = (baseThreat / 4) + 1;
                        }
                    }
                }
            }
        }
        public dmDungeonModifier GetDungeonModifier()
        {
            // Re-runs the lookup on every call. This may create and store a random modifier when
            // the entry is flagged as modded.
            GetDungeonModifier(iModDataId);
            return myDungeonModifier;
        }

        public void ClearDefeatedDungeonmens()
        {
            strDefeatedDungeonmens.Clear();
        }
    }
}
