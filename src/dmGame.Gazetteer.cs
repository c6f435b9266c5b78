/*
 * Loads and saves one world's gazetteer as a sequential XML file: locations, unidentified item
 * descriptions, hero records, academy unlocks and treasures, progress flags, hotbars, quests,
 * renown items and stored eggs, plus a separate dungeon-modifier file. LoadGazetteerData_Internal
 * reads elements by position in exactly the order SaveGazetteerData writes them, and uses the
 * stored gazetteer version to skip or size sections that older saves lack. Both directions share
 * the dmGazetteer state, theUIFrames hotbars and static classes such as dmArmory, dmFiniteDungeon
 * and dmCartographyDesk. The quest dialog methods store a giver and a quest in fields that
 * HandleQuestDialogInput and AcceptCurrentQuest use later, and the shop methods act on the
 * itemInCurrentTransaction and currentShopkeeper fields.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using Steamworks;
using Microsoft.Build.Evaluation;
#endregion

namespace DungeonMans
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Returns false only when fileName does not exist. Every value is read by position with
        /// ReadElementContent*, so any change to the write order in SaveGazetteerData must be
        /// matched here, or later fields are parsed from the wrong elements. After a successful
        /// read the method reshuffles the doomtalker location and then loads the optional
        /// dungeon-modifier file for the active save slot and world.
        /// </summary>
        private bool LoadGazetteerData_Internal(string fileName)
        {
            if (File.Exists(fileName))
            {
                FileStream fs = new FileStream(fileName, FileMode.Open);

                XmlReader theReader = XmlReader.Create(fs);

                // Steps into the root element, which the save names "gazetteerdata".
                theReader.ReadStartElement();

                // The saved version is also kept in Global_GazetteerVersionInSaveFile and drives
                // every version gate below. For example, a version-8 save has no item-version
                // element and none of the sections gated at 9 or higher, such as hotbars and
                // quests.
                DungeonmansGazetteerVersions saveVersion = (DungeonmansGazetteerVersions)theReader.ReadElementContentAsInt();
                Global_GazetteerVersionInSaveFile = saveVersion;

                if ((int)saveVersion >= 9)
                {
                    Global_ItemVersionInSaveFile = (DungeonmansItemVersions)theReader.ReadElementContentAsInt();
                }

                // Consumes the ten OldPowerBind_0..9 placeholder elements the save still writes;
                // skipping this read would shift every later field by ten elements.
                for (int a = 0; a < 10; a++)
                {
                    theReader.ReadElementContentAsString();
                }


                //
                // location data
                //
                { // locations a-c
                    // Each location is stored as an id, a class name and then the entry's own
                    // fields.
                    int numLocs = theReader.ReadElementContentAsInt();
                    for (int a = 0; a < numLocs; a++)
                    {
                        int id = theReader.ReadElementContentAsInt();

                        string className = theReader.ReadElementContentAsString();

                        // className is the full type name produced by GetType().ToString() on
                        // save. A null assembly name makes Activator search the executing
                        // assembly, and the created object must derive from GazetteerLocationEntry
                        // or the cast throws.
                        GazetteerLocationEntry theClass = (GazetteerLocationEntry)(Activator.CreateInstance(null, className).Unwrap());

                        // The entry reads its own fields and is given the save version along with
                        // the game.
                        theClass.ReadFromSaveGame(theReader, this, saveVersion);

                        dmGazetteer.locationDictionary.Add(id, theClass);
                    } // for
                } // locations a-c

                //
                // item descriptions
                //
                {
                    int numItemDescriptions = theReader.ReadElementContentAsInt();
                    for (int a = 0; a < numItemDescriptions; a++)
                    {
                        // The first element names a game-system archetype that must be a
                        // dmUnidentifiedItemDescriptor. The six reads after it match the arc,
                        // type, rank, id, spritename and unid_name elements the save writes, in
                        // that order.
                        dmUnidentifiedItemDescriptor istring = (dmUnidentifiedItemDescriptor)GetGameSystemDataArchetype(theReader.ReadElementContentAsString());
                        istring.assignedArc = theReader.ReadElementContentAsString();
                        istring.itemType = theReader.ReadElementContentAsString();
                        istring.itemRank = theReader.ReadElementContentAsInt();
                        // The save writes this flag with bool.ToString() and does not lowercase
                        // it, so it goes through dmUtilities.ParseBoolean rather than
                        // ReadElementContentAsBoolean, which only accepts xs:boolean forms such as
                        // "true".
                        istring.bIdentified = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                        istring.strSprite = theReader.ReadElementContentAsString();
                        istring.strUnidName = theReader.ReadElementContentAsString();
                        dmGazetteer.allRandomItemIDs.Add(istring);
                    }
                }

                //
                // character records
                //
                {

                    int numRecords = theReader.ReadElementContentAsInt();
                    for (int a = 0; a < numRecords; a++)
                    {
                        RecordOfPlayerCharacter newRecord = new RecordOfPlayerCharacter();
                        newRecord.ReadFromSaveGame(theReader, this);

                        // snapshot data
                        if (newRecord.careerStatus == HeroCareerStatus.UNKNOWN)
                        {
                            // Records saved without a career status get one inferred from their
                            // flags, tested in this order. A teacher becomes
                            // dead_and_ghost_teacher even if never accepted. Otherwise an
                            // unaccepted hero becomes rejected_from_academy, and an accepted hero
                            // becomes adventuring if alive or dead_and_buried if not.
                            if (newRecord.bIsTeacher)
                            {
                                newRecord.careerStatus = HeroCareerStatus.dead_and_ghost_teacher;
                            }
                            else if (newRecord.bWasAcceptedByAcademy == false)
                            {
                                newRecord.careerStatus = HeroCareerStatus.rejected_from_academy;
                            }
                            else
                            {
                                if (newRecord.bIsAlive)
                                {
                                    newRecord.careerStatus = HeroCareerStatus.adventuring;
                                }
                                else
                                {
                                    newRecord.careerStatus = HeroCareerStatus.dead_and_buried;
                                }
                            }
                        }
                        // Records are added through AddRecordOfPlayerCharacter; the save writes
                        // them back from pcList.
                        dmGazetteer.AddRecordOfPlayerCharacter(newRecord);
                    }
                }

                //
                // player character data
                //
                dmGazetteer.numberOfHeroDeaths = theReader.ReadElementContentAsInt();
                // With the death count above, these two counters follow the herodeaths,
                // nextactorid, nextdungeonid order the save writes.
                dmGazetteer.iGlobalNextActorID = theReader.ReadElementContentAsInt();
                dmGazetteer.iLocationIDIndex = theReader.ReadElementContentAsInt();

                // The number of stored academy unlock counts grew over versions, so the loop bound
                // comes from the save version. Below 4 there are 11 counts (the loop runs 0
                // through 10 inclusive); below 7 there are 13, below 23 there are 18, below 27
                // there are 19, below 28 there are 20, below 29 there are 21, and otherwise 22,
                // which is what the save writes. For example, a version-24 save reads 19 counts
                // and sets none for indices 19 to 21.
                if ((int)saveVersion < 4) // version prior to the addition of orc's last dream/vikingman
                {
                    for (int a = 0; a <= 10; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        // Counts are applied by enum index, so the AcademyUnlocksEnum order must
                        // stay fixed for older saves to map to the right unlocks.
                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }
                else if ((int)saveVersion < 7)
                {
                    for (int a = 0; a < 13; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }
                else if ((int)saveVersion < 23)
                {
                    for (int a = 0; a < 18; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }
                else if ((int)saveVersion < 27)
                {
                    for (int a = 0; a < 19; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }
                else if ((int)saveVersion < 28)
                {
                    for (int a = 0; a < 20; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }
                else if ((int)saveVersion < 29)
                {
                    for (int a = 0; a < 21; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }
                else // current build
                {
                    for (int a = 0; a < 22; a++)
                    {
                        int a_int = theReader.ReadElementContentAsInt();

                        dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, a_int);
                    }
                }

                dmGazetteer.academyProgress.iUnspentProofsOfStremf = theReader.ReadElementContentAsInt();
                // The treasure lists read their own section at the point where
                // WriteUniqueAcademyTreasureLists writes it.
                dmGazetteer.LoadUniqueAcademyTreasuresList(theReader);

                // ReadElementContentAsBoolean accepts xs:boolean text such as "true" or "false".
                // The save lowercases bool.ToString() output for these flags for this reason.
                dmGazetteer.bNecromansyUnlocked = theReader.ReadElementContentAsBoolean();
                dmGazetteer.bStellarAnvilRevealed = theReader.ReadElementContentAsBoolean();
                dmGazetteer.bStarshardDiscovered = theReader.ReadElementContentAsBoolean();

                // The stellar anvil location reads its own elements, matching WriteToXMLFile on
                // save.
                dmGazetteer.stellarAnvilLocation.ReadFromXMLFile(theReader);

                // Each award-chest item is stored as an archetype name followed by that item's
                // fields. A fresh item is spawned from the archetype and then reads its saved
                // state. A count of 0, which the save writes when the chest list is null, leaves a
                // new empty list.
                int numItemsInAwardChest = theReader.ReadElementContentAsInt();
                dmGazetteer.itemsInAwardChest = new List<dmItem>();
                for (int a = 0; a < numItemsInAwardChest; a++)
                {
                    string archetype = theReader.ReadElementContentAsString();

                    dmItem theItem = SpawnItemFromArchetype(archetype, -1);
                    theItem.ReadFromSaveGame(theReader, this);

                    dmGazetteer.itemsInAwardChest.Add(theItem);
                }

                int iNumMonsterKnowledgeTypes = theReader.ReadElementContentAsInt();
                // Saves below version 11 get a new array sized by the stored count, followed by
                // BuildCleanMonsterKnowledgeRecord. Newer saves read into the existing
                // academyMonsterKnowledge array, which must already hold at least
                // iNumMonsterKnowledgeTypes entries. In both branches each entry's myEnum is set
                // from its index after reading.
                if ((int)saveVersion < 11)
                {
                    dmGazetteer.academyMonsterKnowledge = new dmMonsterKnowledge[iNumMonsterKnowledgeTypes];
                    for (int a = 0; a < iNumMonsterKnowledgeTypes; a++)
                    {
                        dmGazetteer.academyMonsterKnowledge[a] = new dmMonsterKnowledge();
                        dmGazetteer.academyMonsterKnowledge[a].ReadFromSaveGame(theReader, this);
                        dmGazetteer.academyMonsterKnowledge[a].myEnum = (MonsterKnowledgeEnum)a;
                    }

                    // some security for new reads
                    dmGazetteer.BuildCleanMonsterKnowledgeRecord();
                }
                else
                {
                    for (int a = 0; a < iNumMonsterKnowledgeTypes; a++)
                    {
                        dmGazetteer.academyMonsterKnowledge[a].ReadFromSaveGame(theReader, this);
                        dmGazetteer.academyMonsterKnowledge[a].myEnum = (MonsterKnowledgeEnum)a;
                    }
                }

                dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn = theReader.ReadElementContentAsBoolean();

                // From here on, each block is gated by the first gazetteer version that wrote it.
                // An older save leaves those fields as they were before this method ran.
                if ((int)saveVersion >= 3)
                {
                    dmArmory.LoadArmory(theReader);
                }

				if ((int)saveVersion >= 4)
				{
					dmGazetteer.bBannermansUnlocked = theReader.ReadElementContentAsBoolean();
					dmGazetteer.bSouthernGentlemansUnlocked = theReader.ReadElementContentAsBoolean();
				}

                if ((int)saveVersion >= 7)
                {
                    // The five museum counts match the mystery_item_00 to mystery_item_04
                    // elements.
                    for (int i = 0; i < 5; i++)
                    {
                        dmGazetteer.museumIdentifiedItemsCount[i] = theReader.ReadElementContentAsInt();
                    }
                }

                if ((int)saveVersion >= 10)
                {
                    dmGazetteer.bGrimdarkDarkmansUnlocked = theReader.ReadElementContentAsBoolean();
                }

                if ((int)saveVersion >= kMaxInventoryTabs)
                {
                    dmGazetteer.bDisintegralCalculusUnlocked = theReader.ReadElementContentAsBoolean();
                    dmGazetteer.bKingOfBattleUnlocked = theReader.ReadElementContentAsBoolean();
                }

                if ((int)saveVersion >= 13)
                {
                    dmGazetteer.bDreadSpireRevealed = theReader.ReadElementContentAsBoolean();
                    dmGazetteer.bGatekeeperAsramDead = theReader.ReadElementContentAsBoolean();
                    dmGazetteer.bGatekeeperCatastrophusDead = theReader.ReadElementContentAsBoolean();
                    dmGazetteer.bGatekeeperGurlakDead = theReader.ReadElementContentAsBoolean();
                    dmGazetteer.bGatekeeperSqueekyDead = theReader.ReadElementContentAsBoolean();
                }

                if ((int)saveVersion >= 14)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // The four bookstand flags are parsed with ParseBoolean in the
                        // academy_bookstand_looted_00 to 03 order.
                        dmGazetteer.academyBookstandsLooted[i] = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                    }
                }

                if ((int)saveVersion >= 16)
                {
                    // hotbars
                    int iHotbarCount = theReader.ReadElementContentAsInt();
                    // At most five hotbars are read; the save always writes a count of 5.
                    iHotbarCount = Math.Min(iHotbarCount, 5);
                    for (int i = 0; i < iHotbarCount; i++)
                    {
                        // Each bar is made current before its ten slots are filled, because the
                        // item and consumable setters below act through theUIFrames.
                        theUIFrames.SwapToHotbar(i);

                        for (int j = 0; j < 10; j++)
                        {
                            string powerName = theReader.ReadElementContentAsString();
                            // A power is bound only if its name is non-empty and
                            // CheckExistsGenerationData knows it. Hotkey numbers run 1-based
                            // across all bars, so bar 2, slot 3 becomes hotkey 1 + 3 + 20 = 24.
                            if (!String.IsNullOrEmpty(powerName) && CheckExistsGenerationData(powerName))
                            {
                                dmGazetteer.SetPowerHotkey(1 + j + i * 10, (dmSpecialPower)GetNewGenerationDataArchetype(powerName));
                            }

                            // The same name is also looked up as an item archetype for the
                            // consumable case below.
                            dmItem checkItem = GetItemArchetype(powerName);

                            // Saves before version 22 have no held-item id element, so id stays
                            // "0" and only the consumable path can apply.
                            string id = "0";
                            if ((int)saveVersion >= 22)
                            {
                                id = theReader.ReadElementContentAsString();
                            }

                            // A held-item id other than "0" goes into the 0-based slot j + i*10
                            // (bar 2, slot 3 is slot 23), and only when allObjects exists.
                            // Otherwise, a name that resolves to an item archetype is placed as a
                            // consumable.
                            if (id != "0")
                            {
                                if (allObjects != null)
                                    theUIFrames.SetItemInHotbar(j + (i * 10), id, checkItem);
                            }
                            else
                            {
                                if (checkItem != null)
                                {
                                    theUIFrames.SetConsumableInHotbarDuringLoad(j + i * 10, checkItem);
                                }
                            }
                        }
                    }
                    theUIFrames.SwapToHotbar(theUIFrames.primaryHotbarIndex);
                }
                else
                {
                    // Saves before version 16 have no hotbar elements, so nothing is read here and
                    // the player gets these two log lines instead.
                    AddStringToLog("^1Your hotbars have been reset with this latest build, but now you can access up to 4 of them!^7", null, false);
                    AddStringToLog("^1Click the little arrows underneath the bar, or use CTRL Left/Right arrow to swap.^7", null, false);
                }

                if ((int)saveVersion >= 17)
                {
                    // Scroboss and finite-dungeon values are stored as strings. Flags are parsed
                    // with ParseBoolean, and the floor number with GetIntValue.
                    dmGazetteer.scroboss_bHasStartedQuest = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                    dmGazetteer.scroboss_bHasFinishedQuest = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                    dmGazetteer.bFiniteDungeonPortalCreated = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                    dmFiniteDungeon.bInfiniteDungeonMode = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                    dmFiniteDungeon.iDungeonFloor = dmUtilities.GetIntValue(theReader.ReadElementContentAsString());
                }

                if ((int)saveVersion >= 18)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // Values are interleaved per button (left, right, both) for four buttons,
                        // matching the PowerBind_LBar, RBar and MBar elements written for each
                        // index.
                        theUIFrames.leftTriggerHotbar.AssignSkillToButtonAtLoadTime(i, theReader.ReadElementContentAsString());
                        theUIFrames.rightTriggerHotbar.AssignSkillToButtonAtLoadTime(i, theReader.ReadElementContentAsString());
                        theUIFrames.bothTriggerHotbar.AssignSkillToButtonAtLoadTime(i, theReader.ReadElementContentAsString());
                    }
                }

                if ((int)saveVersion >= 20)
                {
                    dmGazetteer.iNumTimesDreadCyriroKilled = theReader.ReadElementContentAsInt();
                }

                if ((int)saveVersion >= 21)
                {
                    dmGazetteer.bIronmansMode = dmUtilities.ParseBoolean(theReader.ReadElementContentAsString());
                }

                if ((int)saveVersion >= 22)
                {
                    // Restores the active bar from the current_hotbar element the save writes.
                    theUIFrames.primaryHotbarIndex = dmUtilities.GetIntValue(theReader.ReadElementContentAsString());
                }

                if ((int)saveVersion >= 23)
                {
                    // The cartography desk and map script vars read their own sections, at the
                    // same points where the save calls dmCartographyDesk.Save and
                    // WriteMapScriptVars.
                    dmCartographyDesk.Load(theReader);
                }

                if ((int)saveVersion >= 25)
                {
                    dmGazetteer.ReadMapScriptVars(theReader);
                }

                if ((int)saveVersion >= 26)
                {
                    // The save writes 0 here when the renown list is null or empty, so the loop
                    // then reads nothing.
                    int droppedRenownItemCount = theReader.ReadElementContentAsInt();

                    for (int a = 0; a < droppedRenownItemCount; a++)
                    {
                        RecordOfDroppedRenownItem record = new RecordOfDroppedRenownItem();
                        record.ReadFromSaveGame(theReader, this);

                        dmGazetteer.allDroppedRenownItems.Add(record);
                    }
                }

                if ((int)saveVersion >= 27)
                {
                    int storedEggCount = theReader.ReadElementContentAsInt();
                    for (int a = 0; a < storedEggCount; a++)
                    {
                        // Each stored egg is spawned from the "default_bird_egg" archetype with an
                        // as-cast and then reads its saved state, so that archetype has to produce
                        // a dmBirdEgg.
                        dmBirdEgg newEgg = dmUtilities.theGame.SpawnItemFromArchetype("default_bird_egg", -1) as dmBirdEgg;
                        newEgg.ReadFromSaveGame(theReader, this);

                        dmGazetteer.eggsStoredAtAcademy.Add(newEgg);
                    }
                }

                if ((int)saveVersion >= 30)
                {
                    // The full quest list comes first in the file. Each hero quest after it is
                    // looked up by name with GetQuest only once that list is loaded.
                    int questCount = theReader.ReadElementContentAsInt();
                    for (int a = 0; a < questCount; a++)
                    {
                        dmQuest quest = new dmQuest();
                        quest.ReadFromSaveGame(theReader, this);
                        dmGazetteer.questList.Add(quest);
                    }

                    int heroQuestCount = theReader.ReadElementContentAsInt();
                    for (int a = 0; a < heroQuestCount; a++)
                    {
                        dmQuest quest = new dmQuest();
                        quest.ReadFromSaveGame(theReader, this);
                        // An accepted quest is the same object in both lists, as it was when saved.
                        dmGazetteer.heroCurrentQuestList.Add(dmGazetteer.GetQuest(quest.questName) ?? quest);
                    }
                }

                theReader.ReadEndElement();

                theReader.Close();
                fs.Close();

                if ((int)saveVersion < 19)
                {
                    dmGazetteer.ResetRandomItemDescriptions();
                }
            }
            else
            {
                // A missing gazetteer file is the only false return. In that case neither the
                // doomtalker shuffle nor the modifier load runs.
                return false;
            }

            // Runs only after the gazetteer file has been read, and before the modifier file is
            // opened.
            dmGazetteer.ShuffleDoomtalkerLocation(0);

            // 8/20/14 dungeon modifiers
            string modifierPath = dmUtilities.GetSaveDirectory(iSaveSlot);

            // The save lower-cases the file name only, as it does here.
            modifierPath = modifierPath + "worlds\\" + strActiveWorldName + "\\";

            // For example, a world named "Kingdom" resolves to the slot directory plus
            // worlds\Kingdom\kingdom_dungeonmods.xml.
            modifierPath = modifierPath + (strActiveWorldName + "_dungeonmods.xml").ToLowerInvariant();

            // The modifier file is optional. When it is absent, allDungeonModifiers is not touched
            // here.
            if (File.Exists(modifierPath))
            {
                FileStream theStream = null;
                XmlReader theReader = null;

                try
                {

                    theStream = new FileStream(modifierPath, FileMode.Open);
                    theReader = XmlReader.Create(theStream);

                    theReader.ReadStartElement();

                    // Modifiers are read one after another, each consuming its own elements, until
                    // the root's end tag, end of file or a None node. The save writes no count for
                    // this file, only the modifiers inside a "mods" root.
                    while (!theReader.EOF && theReader.NodeType != XmlNodeType.None && theReader.NodeType != XmlNodeType.EndElement)
                    {
                        dmDungeonModifier mod = new dmDungeonModifier();

                        mod.ReadFromSaveGame(theReader, this);

                        // Each modifier is stored under its own id in the same collection the save
                        // iterates.
                        dmGazetteer.allDungeonModifiers[mod.id] = mod;

                    }

                    theReader.ReadEndElement();

                    theReader.Close();
                    theStream.Close();
                }
                catch (Exception e)
                {
                    // Any failure while reading deletes the modifier file from disk and clears all
                    // modifiers. The method still returns true, because the gazetteer itself has
                    // loaded.
                    if (theReader != null)
                        theReader.Close();
                    if (theStream != null)
                        theStream.Close();
                    File.Delete(modifierPath);
                    dmGazetteer.allDungeonModifiers.Clear();
                }
                finally
                {
                    if (theReader != null)
                        theReader.Close();
                    if (theStream != null)
                        theStream.Close();
                }
            }

            return true;
        }

        // Saves to the active save slot.
        public void SaveGazetteerData()
        {
            // Writes the gazetteer to a .tempsave file and then hands both that name and the
            // matching .xml name to TryToCopyAndSave. It does the same for dungeon modifiers when
            // any exist. The element order here is what LoadGazetteerData_Internal reads back by
            // position, so new data belongs at the end with a version gate on the load side.
            string fileName;

            //
            // Save the overworld locations
            //
            string directory = dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strActiveWorldName;

            // Creates the world's folder on first save so the FileStream below can create its
            // file.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            fileName = directory;

            // For example, a world named "Kingdom" gives
            // worlds\Kingdom\kingdom_gazetteer.tempsave, with final name kingdom_gazetteer.xml.
            // Only the file part is lowercased.
            fileName = fileName + "\\" + strActiveWorldName.ToLowerInvariant() + "_gazetteer.tempsave";

            string finalFileName = fileName.Replace(".tempsave", ".xml");

            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                using (EvlatroWriter_XML xmlWriter = new EvlatroWriter_XML(fs))
                {
                    EvlatroWriter_XML theWriter = xmlWriter;

                    theWriter.WriteStartElement("gazetteerdata");

                    // The loader reads GazetteerVersion first and uses it for every version gate.
                    theWriter.WriteElementString("GazetteerVersion", ((int)GazetteerVersion).ToString());
                    theWriter.WriteElementString("ItemVersion", ((int)ItemVersion).ToString());

                    for (int i = 0; i < 10; i++)
                    {
                        theWriter.WriteElementString("OldPowerBind_" + i, "lol"); // Storing unused old data to prevent save game parsing issues.
                    }

                    theWriter.WriteElementString("NumLocationEntries", dmGazetteer.locationDictionary.Count.ToString());
                    foreach (KeyValuePair<int, GazetteerLocationEntry> d in dmGazetteer.locationDictionary)
                    {
                        theWriter.WriteElementString("id", d.Key.ToString());
                        // The full type name written here is what Activator.CreateInstance
                        // resolves on load.
                        theWriter.WriteElementString("class", d.Value.GetType().ToString());

                        d.Value.WriteToSaveGame(theWriter, this);
                    }

                    // item descriptions
                    theWriter.WriteElementString("NumRandomItemDescriptions", dmGazetteer.allRandomItemIDs.Count.ToString());
                    foreach (dmUnidentifiedItemDescriptor d in dmGazetteer.allRandomItemIDs)
                    {
                        theWriter.WriteElementString("name", d.ArchetypeName);
                        theWriter.WriteElementString("arc", d.assignedArc);
                        theWriter.WriteElementString("type", d.itemType);
                        theWriter.WriteElementString("rank", d.itemRank.ToString());
                        // This element named "id" holds the identified flag as bool.ToString()
                        // text, which the loader parses with ParseBoolean.
                        theWriter.WriteElementString("id", d.bIdentified.ToString());
                        theWriter.WriteElementString("spritename", d.strSprite);
                        theWriter.WriteElementString("unid_name", d.strUnidName);
                    }

                    // hero records
                    //
                    int iCount = dmGazetteer.pcList.Count;
                    // The count comes from pcList, and each record writes its own fields.
                    theWriter.WriteElementString("herorecords", iCount.ToString());
                    for (int i = 0; i < iCount; i++)
                    {
                        dmGazetteer.pcList[i].WriteToSaveGame(theWriter, this);
                    }

                    // hero deaths
                    //
                    theWriter.WriteElementString("herodeaths", dmGazetteer.numberOfHeroDeaths.ToString());

                    // global actor id
                    //
                    theWriter.WriteElementString("nextactorid", dmGazetteer.iGlobalNextActorID.ToString());

                    // general
                    //
                    theWriter.WriteElementString("nextdungeonid", dmGazetteer.iLocationIDIndex.ToString());

                    // academy progress
                    //
                    for (int i = 0; i < 22; i++)
                    {
                        // Always writes 22 unlock counts, named after their enum values. The
                        // loader ignores the names and reads them by position.
                        string sEnum = ((AcademyProgressData.AcademyUnlocksEnum)i).ToString();
                        theWriter.WriteElementString("unlocks_" + sEnum, dmGazetteer.academyProgress.GetUnlockCount((AcademyProgressData.AcademyUnlocksEnum)i).ToString());
                    }

                    theWriter.WriteElementString("unspentstremf", dmGazetteer.academyProgress.iUnspentProofsOfStremf.ToString());
                    dmGazetteer.WriteUniqueAcademyTreasureLists(theWriter);

                    // Lowercased so that ReadElementContentAsBoolean, which accepts only
                    // xs:boolean forms, can parse them on load. The same applies to the other
                    // lowercased flags below.
                    theWriter.WriteElementString("necromansyunlocked", dmGazetteer.bNecromansyUnlocked.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("startemplerevealed", dmGazetteer.bStellarAnvilRevealed.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("starshardsdiscovered", dmGazetteer.bStarshardDiscovered.ToString().ToLowerInvariant());

                    dmGazetteer.stellarAnvilLocation.WriteToXMLFile(ref theWriter);

                    // A null chest list is written as a count of 0 with no entries.
                    int itemSpawnedInAwardChest = dmGazetteer.itemsInAwardChest != null ? dmGazetteer.itemsInAwardChest.Count : 0;
                    theWriter.WriteElementString("itemsinacademybox", itemSpawnedInAwardChest.ToString());
                    for (int a = 0; a < itemSpawnedInAwardChest; a++)
                    {
                        // The loader reads this archetype name by position, whatever index suffix
                        // the element name carries.
                        theWriter.WriteElementString("name_" + a, dmGazetteer.itemsInAwardChest[a].ArchetypeName);

                        dmGazetteer.itemsInAwardChest[a].WriteToSaveGame(theWriter);
                    }

                    // For saves at version 11 or later, the loader reads this many entries into
                    // its existing array.
                    theWriter.WriteElementString("monsterknowledge", dmGazetteer.academyMonsterKnowledge.Length.ToString());
                    for (int a = 0; a < dmGazetteer.academyMonsterKnowledge.Length; a++)
                    {
                        dmGazetteer.academyMonsterKnowledge[a].WriteToSaveGame(theWriter);
                    }

                    theWriter.WriteElementString("pricelessartifact", dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn.ToString().ToLowerInvariant());

                    // The armory writes its own section here. The loader reads it only for
                    // versions 3 and above.
                    dmArmory.SaveArmory(theWriter);

                    theWriter.WriteElementString("bannermansunlocked", dmGazetteer.bBannermansUnlocked.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("southerngentlemansunlocked", dmGazetteer.bSouthernGentlemansUnlocked.ToString().ToLowerInvariant());


                    for (int x = 0; x < 5; x++)
                    {
                        theWriter.WriteElementString("mystery_item_0" + x.ToString(), dmGazetteer.museumIdentifiedItemsCount[x].ToString());
                    }


                    theWriter.WriteElementString("grimdarkunlocked", dmGazetteer.bGrimdarkDarkmansUnlocked.ToString().ToLowerInvariant());

                    theWriter.WriteElementString("di_unlocked", dmGazetteer.bDisintegralCalculusUnlocked.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("kob_unlocked", dmGazetteer.bKingOfBattleUnlocked.ToString().ToLowerInvariant());

                    theWriter.WriteElementString("ds_revealed", dmGazetteer.bDreadSpireRevealed.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("pboss_01", dmGazetteer.bGatekeeperAsramDead.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("pboss_02", dmGazetteer.bGatekeeperCatastrophusDead.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("pboss_03", dmGazetteer.bGatekeeperGurlakDead.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("pboss_04", dmGazetteer.bGatekeeperSqueekyDead.ToString().ToLowerInvariant());

                    for (int x = 0; x < 4; x++)
                    {
                        theWriter.WriteElementString("academy_bookstand_looted_0" + x.ToString(), dmGazetteer.academyBookstandsLooted[x].ToString().ToLowerInvariant());
                    }

                    theWriter.WriteElementString("num_hotbars", 5.ToString());
                    int currentHotbarSwapIndex = theUIFrames.primaryHotbarIndex;

                    // sloppy but easy iteration through all hotbars
                    for (int i = 0; i < 5; i++)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            theWriter.WriteElementString("PowerBind_" + i + "_" + j, "");
                            theWriter.WriteElementString("Hotbar_" + i + "_" + j + "_heldItemId", "0");
                        }
                    }

                    theUIFrames.SwapToHotbar(currentHotbarSwapIndex);


                    // These values are written as lowercase strings and parsed back with
                    // ParseBoolean and GetIntValue.
                    theWriter.WriteElementString("scroboss_started", dmGazetteer.scroboss_bHasStartedQuest.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("scroboss_finished", dmGazetteer.scroboss_bHasFinishedQuest.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("finite_portal_created", dmGazetteer.bFiniteDungeonPortalCreated.ToString().ToLowerInvariant());

                    theWriter.WriteElementString("finite_active", dmFiniteDungeon.bInfiniteDungeonMode.ToString().ToLowerInvariant());
                    theWriter.WriteElementString("finite_current_floor", dmFiniteDungeon.iDungeonFloor.ToString().ToLowerInvariant());

                    for (int i = 0; i < 4; i++)
                    {
                        theWriter.WriteElementString("PowerBind_LBar_" + i, theUIFrames.leftTriggerHotbar.GetFaceButtonArchetype(i));
                        theWriter.WriteElementString("PowerBind_RBar_" + i, theUIFrames.rightTriggerHotbar.GetFaceButtonArchetype(i));
                        theWriter.WriteElementString("PowerBind_MBar_" + i, theUIFrames.bothTriggerHotbar.GetFaceButtonArchetype(i));
                    }

                    theWriter.WriteElementString("boss_clear_count", dmGazetteer.iNumTimesDreadCyriroKilled.ToString());
                    theWriter.WriteElementString("is_ironmans_mode", dmGazetteer.bIronmansMode.ToString().ToLowerInvariant());

                    // The bar index captured before the hotbar loop is saved here, and it is read
                    // back into primaryHotbarIndex for versions 22 and above.
                    theWriter.WriteElementString("current_hotbar", currentHotbarSwapIndex.ToString().ToLowerInvariant());

                    dmCartographyDesk.Save(theWriter);

                    dmGazetteer.WriteMapScriptVars(theWriter);

                    // A null or empty list is written as a count of 0, so the loader's loop reads
                    // nothing. The egg list below follows the same rule.
                    if (dmGazetteer.allDroppedRenownItems != null && dmGazetteer.allDroppedRenownItems.Count > 0)
                    {
                        theWriter.WriteElementString("dropped_renown_items_count", dmGazetteer.allDroppedRenownItems.Count.ToString());

                        foreach (RecordOfDroppedRenownItem a in dmGazetteer.allDroppedRenownItems)
                        {
                            a.WriteToSaveGame(theWriter);
                        }
                    }
                    else
                    {
                        theWriter.WriteElementString("dropped_renown_items_count", "0");
                    }

                    if (dmGazetteer.eggsStoredAtAcademy != null && dmGazetteer.eggsStoredAtAcademy.Count > 0)
                    {
                        theWriter.WriteElementString("stored_egg_count", dmGazetteer.eggsStoredAtAcademy.Count.ToString());

                        foreach (dmBirdEgg a in dmGazetteer.eggsStoredAtAcademy)
                        {
                            a.WriteToSaveGame(theWriter);
                        }
                    }
                    else
                    {
                        theWriter.WriteElementString("stored_egg_count", "0");
                    }

                    // An accepted quest sits in both lists, so it is written twice. The loader
                    // matches the second copy to the first by quest name.
                    theWriter.WriteElementString("quest_count", dmGazetteer.questList.Count.ToString());
                    foreach (dmQuest a in dmGazetteer.questList)
                    {
                        a.WriteToSaveGame(theWriter);
                    }

                    theWriter.WriteElementString("hero_quest_count", dmGazetteer.heroCurrentQuestList.Count.ToString());
                    foreach (dmQuest a in dmGazetteer.heroCurrentQuestList)
                    {
                        a.WriteToSaveGame(theWriter);
                    }

                    theWriter.WriteEndElement();
                    theWriter.Close();
                    fs.Close();
                }
            }

            // Called after the using blocks have closed the temp file.
            TryToCopyAndSave(finalFileName, fileName);

            // Save the dungeon modifiers
            //

            if (dmGazetteer.allDungeonModifiers != null && dmGazetteer.allDungeonModifiers.Count > 0)
            {
                // The modifier file is written only when modifiers exist. With none, any modifier
                // file already on disk is left as it is by this method.
                fileName = directory;

                fileName = fileName + "\\" + strActiveWorldName.ToLowerInvariant() + "_dungeonmods.tempsave";

                finalFileName = fileName.Replace(".tempsave", ".xml");

                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {

                    using (EvlatroWriter_XML theWriter = new EvlatroWriter_XML(fs))
                    {
                        theWriter.WriteStartElement("mods");

                        // Modifiers are written one after another with no count, matching the
                        // loader's read-until-end-tag loop.
                        foreach (KeyValuePair<int, dmDungeonModifier> a in dmGazetteer.allDungeonModifiers)
                        {
                            a.Value.WriteToSaveGame(theWriter);
                        }

                        theWriter.WriteEndElement();
                        theWriter.Close();
                        fs.Close();
                    }
                }

                TryToCopyAndSave(finalFileName, fileName);
            }
        }

        /// <summary>
        /// Keeps the giver and the quest looked up by name for AcceptCurrentQuest, and stops the
        /// world updating this tick while the dialog opens.
        /// </summary>
        public void EnableQuestAcceptDialog(dmActor questGiver, string strQuestName)
        {
            currentQuestInteractionActor = questGiver;
            questInDialog = dmGazetteer.GetQuest(strQuestName);
            bQuestAcceptDialogMode = true;
            bUpdateWorldThisTick = false;
        }

        /// <summary>
        /// Both dialog modes end in AcceptCurrentQuest, which chooses between turn-in and accept
        /// from the quest's giverState rather than from which mode flag was set.
        /// </summary>
        public void EnableQuestTurninDialog(dmActor questGiver, string strQuestName)
        {
            currentQuestInteractionActor = questGiver;
            questInDialog = dmGazetteer.GetQuest(strQuestName);
            bQuestTurnInDialogMode = true;
            bUpdateWorldThisTick = false;
        }

        private void HandleQuestDialogInput()
        {
            bool bAccept = false;
            bool bDecline = false;

            // If accept and decline actions arrive in the same frame, accept wins. With neither,
            // the dialog stays open.
            if (theInput.ExecutedActions.Contains(ActionButton.DialogYes) || theInput.ExecutedActions.Contains(ActionButton.DialogA))
            {
                bAccept = true;
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.DialogNo) || theInput.ExecutedActions.Contains(ActionButton.DialogB) || theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bDecline = true;
            }

            if (bAccept)
            {
                AcceptCurrentQuest();
            }
            else if (bDecline)
            {
                DeclineCurrentQuest();
            }
        }

        /// <summary>
        /// Requires a non-null questInDialog and a currentQuestInteractionActor that is a
        /// dmTownsmans, because both branches cast the actor.
        /// </summary>
        public void AcceptCurrentQuest()
        {
            bQuestAcceptDialogMode = false;
            bQuestTurnInDialogMode = false;

            // A quest whose giver reports it complete is turned in instead of accepted: XP and coin
            // are awarded, the giver stops offering it, and it leaves the hero's list.
            if (questInDialog.giverState == QuestGiverState.QGS_QuestComplete)
            {
                dungeonMans.AwardXP(questInDialog.iXPAward, true);
                dungeonMans.ChangeMoney(questInDialog.iCoinAward);
                questInDialog.bQuestCompleted = true;

                dmTownsmans theQuestGiver = (dmTownsmans)currentQuestInteractionActor;
                theQuestGiver.questToGive = null;
                theQuestGiver.UpdateQuestGiverStatus(this);

                dmGazetteer.heroCurrentQuestList.Remove(questInDialog);
                questInDialog = null;
            }
            else
            {
                // On acceptance the giver is set to wait for a turn-in, and its sprite is
                // remembered on the quest before the giver's status is refreshed.
                dmGazetteer.HeroAcceptQuest(questInDialog);

                dmTownsmans theQuestGiver = (dmTownsmans)currentQuestInteractionActor;
                questInDialog.giverState = QuestGiverState.QGS_WantToAcceptTurnInButNotComplete;
                questInDialog.questGiverSprite = theQuestGiver.sprite;
                theQuestGiver.UpdateQuestGiverStatus(this);
            }
        }

        /// <summary>
        /// Only closes both dialog modes; questInDialog and currentQuestInteractionActor keep their
        /// values.
        /// </summary>
        public void DeclineCurrentQuest()
        {
            bQuestAcceptDialogMode = false;
            bQuestTurnInDialogMode = false;
        }

        private void HandleQuestLogInput()
        {
            // Close, Up and Down are checked independently, so Up and Down in the same frame
            // cancel each other out.
            if (theInput.ExecutedActions.Contains(ActionButton.ShowQuests) || theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bQuestLogMode = false;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iSelectedQuestInQuestLog--;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iSelectedQuestInQuestLog++;
            }
        }

        public void PlayerSellMeat()
        {
            // Each meat sold adds 1 burger point. An enemy bird steak adds 5 raised to its
            // champion points instead, so 0 points gives 1, and 2 points gives 25.
            int toAdd = 1;
            // special case for worm meat
            dmEnemyBirdSteak theSteak = itemInCurrentTransaction as dmEnemyBirdSteak;
            if (theSteak != null)
            {
                toAdd = (int)Math.Pow(5, theSteak.GetChampionPoints());
            }

            dungeonMans.RemoveItemFromInventory(itemInCurrentTransaction, true);

            dungeonMans.ModifyScriptVar_Int("burger_points", toAdd);
            // After the sale, the player's side of the window is shown again, its list is rebuilt
            // for dmEnemyBirdSteak and sorted, and a coin sound plays.
            bOnLeftSideOfShopWindow = true;
            FillInventoryListWithItems(typeof(dmEnemyBirdSteak), false);
            displayInventoryList.Sort(dmUtilities.SortInventoryItems);
            dmAudio.PlayUIFX("pickup_coin");
        }

        public void PlayerBuyFromBirdMerchant()
        {
            dmEggShopkeeper theGoose = currentShopkeeper as dmEggShopkeeper;
            // The egg shopkeeper handles the whole purchase. A refusal only plays the failure
            // sound and leaves the window as it is.
            if (!theGoose.PlayerMakePurchase(itemInCurrentTransaction))
            {
                dmAudio.PlayUIFX("ui_failure");
            }
            
        }

        public void PlayerSellToMerchant()
        {
            // reset to 1 for now.  We can implement multiple later.
            int price = itemInCurrentTransaction.GetSellToVendorPrice();
            // The item's vendor sell price is adjusted by the shopkeeper and paid to the player
            // once, before the transfer loop.
            price = currentShopkeeper.ModifyItemBuyFromPlayerPrice(price);

            dungeonMans.ChangeMoney(price);

            iShopTransactionQuantity = 1;
            for (int i = 0; i < iShopTransactionQuantity; i++)
            {
                dungeonMans.RemoveItemFromInventory(itemInCurrentTransaction, false);
                // A bulk item gives the shopkeeper a freshly spawned copy of the same archetype.
                // Any other item moves as the same object.
                if (itemInCurrentTransaction.IsBulkItem())
                {
                    dmItem anotherItem = dmUtilities.theGame.SpawnItemFromArchetype(itemInCurrentTransaction.ArchetypeName, -1);
                    currentShopkeeper.AddItemToInventoryList(anotherItem);
                }
                else
                {
                    currentShopkeeper.AddItemToInventoryList(itemInCurrentTransaction);
                }
            }

            bOnLeftSideOfShopWindow = true;
            iShopTransactionQuantity = 1;
            FillInventoryListWithItems(typeof(dmItem), true);
            displayInventoryList.Sort(dmUtilities.SortInventoryItems);

            dmAudio.PlayUIFX("pickup_coin");

            // Clears the shopkeeper's flag after any sale.
            currentShopkeeper.bPlayerHasntBoughtAnything = false;
        }

        public void PlayerBuyFromMerchant()
        {
            // When the shopkeeper's special logic handles the purchase, this method returns before
            // any price, transfer or window refresh.
            if (currentShopkeeper.HandlePurchaseThroughSpecialLogic(itemInCurrentTransaction))
            {
                return;
            }

            int price = itemInCurrentTransaction.GetBuyFromVendorPrice();
            price = currentShopkeeper.ModifyItemSellToPlayerPrice(price);

            // TransactionBetween receives the adjusted price and a "1 <name>" description, and
            // items move only when it returns true. The refresh, coin sound and flag below run
            // either way.
            if (TransactionBetween(dungeonMans, currentShopkeeper, price, "1 " + itemInCurrentTransaction.Name))
            {
                iShopTransactionQuantity = 1;
                for (int i = 0; i < iShopTransactionQuantity; i++)
                {
                    // A bulk item stays with the shopkeeper's stock as removed, and the player
                    // receives a newly spawned copy. Any other item is handed over as the same
                    // object.
                    currentShopkeeper.RemoveItemFromInventory(itemInCurrentTransaction, false);
                    if (itemInCurrentTransaction.IsBulkItem())
                    {
                        dmItem anotherItem = dmUtilities.theGame.SpawnItemFromArchetype(itemInCurrentTransaction.ArchetypeName, -1);
                        dungeonMans.GiveItemToCharacter(anotherItem, 1);
                    }
                    else
                    {
                        dungeonMans.GiveItemToCharacter(itemInCurrentTransaction, 1);
                    }
                }
            }

            // This check runs whether or not the purchase succeeded. An empty shop gets its
            // tapped_out_by_player script var set to "true".
            if (currentShopkeeper.GetInventoryList().Count == 0)
            {
                // kill the shop
                currentShopkeeper.SetScriptVar_String("tapped_out_by_player", "true", dmScriptVar.EVarFlags_Action.action_none);
            }

            bOnLeftSideOfShopWindow = true;
            iShopTransactionQuantity = 1;
            FillInventoryListWithShopkeeperInventory(currentShopkeeper);

            dmAudio.PlayUIFX("pickup_coin");

            currentShopkeeper.bPlayerHasntBoughtAnything = false;
        }

    }
}
