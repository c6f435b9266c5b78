/*
 * Loads saved actors and the hero from XML, records a hero's death or one of three retirements in
 * the gazetteer, and provides smaller helpers for dungeon choice, coins, item drops, purchases,
 * action points, debug console commands and pay-to-lose network requests. The methods share state
 * on the partial class: dungeonMans, theCurrentLevel, allActors, the bDuringUpdate flag that is
 * raised around actor loops, and oe_LaunchNonUniqueOutdoorEncounter, which SpawnOutdoorEncounter
 * sets and LoadActorsByMapName reads. Hero loading tries the hero's XML save first and falls back
 * to a .bak copy. The death handler and the three retirement handlers each update the hero's
 * gazetteer record, call SaveGazetteerData, and only then call DeleteHeroData.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Steamworks;
using System.Globalization;
using System.Net;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        /// <summary>
        /// Puts the saved actors of one map onto theCurrentLevel and then runs PostLoadCleanup on
        /// every actor in allActors. Every return path gives true; a missing file, an empty file,
        /// the academy map and a pending outdoor encounter all count as success. Exceptions from
        /// file or XML reading are not caught here.
        /// </summary>
        private bool LoadActorsByMapName(string mapName)
        {
            // The academy map reads no actors file. It only runs the post-load cleanup on actors
            // that are already registered.
            if(mapName.ToLowerInvariant() == "dungeonmans_academy")
            {
                // do cleanup
                bDuringUpdate = true;
                // bDuringUpdate stays raised for the whole cleanup loop and is lowered straight
                // after it, the same pattern used after a file load and in RecoverAllGameActorsAP.
                foreach (dmActor actor in allActors)
                {
                    actor.PostLoadCleanup(this);
                }
                bDuringUpdate = false;
                return true;
            }

            // SpawnOutdoorEncounter sets this flag when the encounter's gateway is not left on the
            // map, so the area it leads to has no actors file to read.
            if(oe_LaunchNonUniqueOutdoorEncounter)
            {
                return true;
            }

            // Spaces become underscores and the file name is lower-cased, which matches the
            // naming used when the actors file is written. Example: the map name "Dark Hollow"
            // gives "dark_hollow_actors.xml".
            string strCurrentMapName = mapName.Replace(' ', '_').ToLowerInvariant();
            // The save path is the slot directory, then worlds\, then the active world's folder,
            // then the file name built above.
            string fileName = dmUtilities.GetSaveDirectory(iSaveSlot)
                + @"worlds\"
                + strActiveWorldName
                + @"\"
                + strCurrentMapName + "_actors.xml";

            if (!File.Exists(fileName))
            {
                AddStringToConsole("No actors file called " + fileName);
                return true;
            }

            // The stream and reader are closed by hand on both the empty-file path and the normal
            // path. An exception part-way through leaves them open.
            FileStream fs = new FileStream(fileName, FileMode.Open);
            XmlReader reader = XmlReader.Create(fs);

            // set up reader
            reader.ReadStartElement("dungeonmans_save");

            // The version is kept in the shared field so actor loading code can branch on it, in
            // the same way the hero loader below compares it with version_10.
            Global_ActorVersionInSaveFile = (DungeonmansActorVersions)reader.ReadElementContentAsInt();

            // NodeType None after reading the version means the reader reached the end of input,
            // so no actor records follow.
            if (reader.NodeType == XmlNodeType.None)
            {
                AddStringToConsole("No actors in file " + fileName);
                AddStringToLog("No actors in file " + fileName, null, false);

                reader.Close();
                fs.Close();
                return true;
            }

            // Each pass consumes one whole actor record. The loop stops when the reader reaches
            // the closing tag of the dungeonmans_save root.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // A record starts with the actor's ID and then its archetype name, both as plain
                // text elements. int.Parse throws if the ID text is not an integer.
                int iID = int.Parse(reader.ReadElementString());
                // get archetype
                string strNextArchetype = reader.ReadElementString();
                // The saved ID is passed in with the archetype, so the spawned actor keeps the ID
                // it had when the file was written.
                dmActor actorNext = SpawnActorFromArchetype(strNextArchetype, iID);

                // The health value is sampled on the freshly spawned actor, before any saved data
                // is read. A null spawn counts as false.
                bool bNextWasDead = (actorNext != null && actorNext.health == -666);

                if (actorNext != null)
                {
                    // The actor reads the rest of its own record, including the location that is
                    // used on the next line to put it on a tile.
                    actorNext.ReadFromSaveGame(reader, this);
                    theCurrentLevel.AddObjectToTile(actorNext, actorNext.Location.X, actorNext.Location.Y);
                    // Closes this actor's record so the reader is positioned on the next record or
                    // on the root's end tag.
                    reader.ReadEndElement();
                }
                else
                {
                    // For an archetype that cannot be spawned, each remaining child element is
                    // skipped and the end tag is consumed. This keeps the reader aligned for the
                    // following records instead of stopping the load.
                    while (reader.IsStartElement())
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }

                // If the spawned actor began with health -666, that value is written back after
                // ReadFromSaveGame, so loaded data cannot replace it.
                if(bNextWasDead)
                {
                    actorNext.health = -666;
                }
      
            }

            // The reader is closed before cleanup, so PostLoadCleanup runs on both the loaded
            // actors and any that were already in allActors.
            reader.Close();
            fs.Close();

            // do cleanup
            bDuringUpdate = true;
            foreach (dmActor actor in allActors)
            {
                actor.PostLoadCleanup(this);
            }
            bDuringUpdate = false;
            return true;
            
        }

        /// <summary>
        /// Loads the current player's hero in the active world with a full load.
        /// </summary>
        public dmHero LoadDungeonmansActor()
        {
            return LoadDungeonmansActor(strPlayerName, strActiveWorldName);
        }

        /// <summary>
        /// Shorthand for a full (not data-only) load of the named hero in the named world.
        /// </summary>
        public dmHero LoadDungeonmansActor(string strHeroName, string strWorldName)
        {
            return LoadDungeonmansActor(strHeroName, strWorldName, false);
        }
        /// <summary>
        /// With bLoadDataOnly false, an existing dungeonMans is returned unchanged and no file is
        /// read. Otherwise the hero's file is read, and the .bak copy is used as a fallback.
        /// </summary>
        public dmHero LoadDungeonmansActor(string strHeroName, string strWorldName, bool bLoadDataOnly)
        {
            if(dungeonMans != null && !bLoadDataOnly)
            {
                AddStringToConsole("Called LoadDungeonmans when dungeonmans!=null!");
                return dungeonMans;
            }

            // Path: slot directory, worlds\, the world name, a folder named after the hero, then
            // the hero's name followed by _hero.xml.
            string fileName = dmUtilities.GetSaveDirectory(iSaveSlot)
                + @"worlds\"
                + strWorldName
                + @"\"
                + strHeroName + @"\" + strHeroName
                + @"_hero.xml";
            dmHero heroToReturn;
            try
            {                
                // The internal loader returns null when the file lacks the expected root element,
                // and throws on other read problems such as a missing file.
                heroToReturn = LoadDungeonmansActor_Internal(fileName, bLoadDataOnly);
                if(heroToReturn == null)
                {
                    // try the backup!
                    try
                    {
                        // Replace swaps every ".xml" in the path, so "Hero_hero.xml" becomes
                        // "Hero_hero.bak". Exceptions from this second try are swallowed, leaving
                        // heroToReturn null.
                        fileName = fileName.Replace(".xml", ".bak");
                        heroToReturn = LoadDungeonmansActor_Internal(fileName, bLoadDataOnly);
                    }
                    catch { }
                }            
            }
            catch(Exception)
            {
                // If the first attempt threw, the backup is tried outside any try block, so an
                // exception from the .bak read reaches the caller.
                fileName = fileName.Replace(".xml", ".bak");
                heroToReturn = LoadDungeonmansActor_Internal(fileName, bLoadDataOnly);
            }

            return heroToReturn;
        }

        /// <summary>
        /// Reads one hero save file. Returns null only when the root element is not
        /// dungeonmans_player_save. Otherwise it spawns a hero, fills it from the file and asks for
        /// a backup copy of the file.
        /// </summary>
        private dmHero LoadDungeonmansActor_Internal(string fileName, bool bLoadDataOnly)
        {
            FileStream fs = new FileStream(fileName, FileMode.Open);
            XmlReader reader = XmlReader.Create(fs);

            try
            {
                // set up reader
                reader.ReadStartElement("dungeonmans_player_save");
            }
            catch
            {
                // The stream is released before returning null, so the caller can open the .bak
                // file straight away.
                reader.Close();
                fs.Close();
                return null;
            }
            

            // Saves older than version_10 have no hotbar block, so the hotbar read is skipped for
            // them and the hero data follows the version directly.
            Global_ActorVersionInSaveFile = (DungeonmansActorVersions)reader.ReadElementContentAsInt();

            if(Global_ActorVersionInSaveFile >= DungeonmansActorVersions.version_10)
            {
                ReadHotbarSaveInfo(reader, bLoadDataOnly);
            }

            dmHero nextDungeonMans = null;

            if(bLoadDataOnly)
            {
                // just spawn the first one :)
                nextDungeonMans = this.SpawnDungeonmans();
                // The data-only path neither registers the hero in allActors nor in allObjects, so
                // the hero can be inspected without joining the game.
                nextDungeonMans.LoadHeroWithSavedData(reader, this);

                // The level comes from XP. Each threshold that the XP strictly exceeds sets iLevel
                // to its index plus one, and the last one exceeded wins. Example: with thresholds
                // 0, 100, 300 and XP 150, the passes give levels 1 and 2 and then stop matching,
                // so the result is 2. If no threshold is exceeded, the spawned value is kept.
                for(int i = 0; i < dmGazetteer.RequiredExperienceToLevel.Length; i++)
                {
                    if (nextDungeonMans.iCurrentXP > dmGazetteer.RequiredExperienceToLevel[i])
                    {
                        nextDungeonMans.iLevel = i + 1;
                    }
                }
            }
            else
            {
                // On the full path the hero is registered in allActors and allObjects before its
                // saved data is read.
                nextDungeonMans = this.SpawnDungeonmans();
                nextDungeonMans.PostCreateCleanup();
                this.allActors.Add(nextDungeonMans);
                this.allObjects.Add(nextDungeonMans);
                nextDungeonMans.ReadFromSaveGame(reader, this);
            }

            reader.Close();
            fs.Close();

            // Called only after a successful read and close, with the same path that was opened,
            // which may already be the .bak path.
            TrySaveBackupFile(fileName, ".xml");

            return nextDungeonMans;
        }

        /// <summary>
        /// Ends a run as a retirement: the score is uploaded, the gazetteer record is marked
        /// retired with the final level and class, the gazetteer is saved, and only then is the
        /// hero's data deleted. The game then pauses and plays the player_died sequence.
        /// </summary>
        public void HandleRetiredHero()
        {
            P2L_UploadWeeklyChallengeScore();
            RecordOfPlayerCharacter rop = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName, true);
            rop.iFinalLevel = dungeonMans.iLevel;
            rop.strClassName = dungeonMans.strFriendlyClassName;
            rop.bRetired = true;

            dmGazetteer.ConvertMuseumResearchToItems();
            SaveGazetteerData();
            DeleteHeroData();

            GoPhoneHome();

            gamePhase = GameTurnPhase.PauseGamePhase;
            StartSongAndDance(SongAndDanceType.player_died);
        }

        /// <summary>
        /// Ends a run with the hero's death. It fills the gazetteer record (status, rival, items,
        /// teacher eligibility), passes the death to the level, sets the epitaph, saves the
        /// gazetteer, deletes the hero's data and starts the death sequence. An annihilation,
        /// flagged by the hero's "annihilated" script variable being "true", skips gibs and item
        /// bookkeeping and overrides the status, rival and epitaph.
        /// </summary>
        public void HandleDeadHero(dmActor killer)
        {

            P2L_UploadWeeklyChallengeScore();

            // These flags hold the game until the player presses Enter or Space.
            bWaitingForPlayerToPressEnterOrSpace = true;
            bDelayingUpdate = true;

            AddStringToLog("^1" + dungeonMans.Name + " is dead!!",null,false);

            bool bDidAnnihilation = dungeonMans.GetScriptVar_String("annihilated") == "true";
            if(!bDidAnnihilation)
            {
                for (int counter = 0; counter < kMaxInventoryTabs; counter++)
                {
                    // Each burst of gibs rolls its own intensity from "1d2+2".
                    int intensity = dmUtilities.RollDice("1d2+2");
                    Vector2 vTwo = dmUtilities.GetVectorFromCompassDirection((CompassDirection)counter);
                    dmUtilities.SpawnGibs("bones_gibs", dungeonMans.Location, vTwo, intensity);
                }
                for (int counter = 0; counter < 20; counter++)
                {
                    int intensity = dmUtilities.RollDice("1d2+2");
                    Vector2 vTwo = dmUtilities.GetVectorFromCompassDirection((CompassDirection)counter);
                    dmUtilities.SpawnGibs("bouncy_gibs", dungeonMans.Location, vTwo, intensity);
                }
            }


            // make sure this hero is in the gazetter...
            RecordOfPlayerCharacter recordToUpdate = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName, true); 
            // The record is fetched with true as its second argument, the same call every handler
            // here uses, and it is written to without a null check.
            recordToUpdate.bIsAlive = false;
            recordToUpdate.strDeathLocation = this.theCurrentLevel.GetDescriptionString();
            recordToUpdate.iFinalLevel = this.dungeonMans.iLevel;
            recordToUpdate.strClassName = this.dungeonMans.strFriendlyClassName;

            recordToUpdate.careerStatus = bDidAnnihilation ? HeroCareerStatus.dead_and_forgotten : HeroCareerStatus.dead_and_adventuring;

            // handle the character's factory items
            if (!bDidAnnihilation)
            {
                // out with the old!
                //inventory
                foreach (dmItem invItem in this.dungeonMans.GetInventoryList())
                {
                    // Academy item archetype names are collected on the record. Hatched bird eggs
                    // are unequipped and moved to the academy store, so they outlive the hero.
                    if (invItem is dmAcademyItem)
                    {
                        recordToUpdate.strAcademyItemArcs.Add(invItem.ArchetypeName);
                    }
                    dmBirdEgg tryEgg = invItem as dmBirdEgg;
                    if (tryEgg != null && tryEgg.BirdHasEverHatched)
                    {
                        tryEgg.bEquipped = false;
                        dmGazetteer.eggsStoredAtAcademy.Add(tryEgg);                        
                    }
                }

                // The weapon slot is chosen by priority: right hand first, then left hand, then
                // ranged. Empty slots and fists are passed over. Example: a fist in the right hand
                // and a sword in the left hand saves the sword.
                dmEquippable weaponArchToSave = this.dungeonMans.GetItemForSlot(ESlot.ES_RightHand) as dmEquippable;
                if (weaponArchToSave == null || weaponArchToSave is dmFist)
                {
                    weaponArchToSave = this.dungeonMans.GetItemForSlot(ESlot.ES_LeftHand) as dmEquippable;
                    if (weaponArchToSave == null || weaponArchToSave is dmFist)
                    {
                        weaponArchToSave = this.dungeonMans.GetItemForSlot(ESlot.ES_Ranged) as dmEquippable;
                    }
                }
                // A weapon with a RenownRank above zero is not stored here. Those items go through
                // TellGazetteerAboutDroppedRenownItems further down.
                if (weaponArchToSave != null && weaponArchToSave.RenownRank <= 0)
                {
                    recordToUpdate.strWeaponArchOnDeath = weaponArchToSave.ArchetypeName;
                }

                // Chest armour is tried first and shoulders second. The same renown rule applies
                // to armour.
                dmEquippable armorArchToSave = this.dungeonMans.GetItemForSlot(ESlot.ES_Chest) as dmEquippable;
                if (armorArchToSave == null)
                {
                    armorArchToSave = this.dungeonMans.GetItemForSlot(ESlot.ES_Shoulders) as dmEquippable;
                }
                if (armorArchToSave != null && armorArchToSave.RenownRank <= 0)
                {
                    recordToUpdate.strArmorArcOnDeath = armorArchToSave.ArchetypeName;
                }

                recordToUpdate.strBestMasteryArc = dungeonMans.GetBestMastery();
            }

            dmGazetteer.idOfLocationOfMostRecentDeath = theCurrentLevel.myIDInGazetteer;

            // When annihilated, the hero is passed as its own killer.
            theCurrentLevel.HandleDeadHero(dungeonMans, bDidAnnihilation ? dungeonMans : killer);

            if(!bDidAnnihilation)
            {
                dungeonMans.TellGazetteerAboutDroppedRenownItems();
            }


            // Epitaph priority: a forced pay-to-lose epitaph first, then the ironman text. When
            // neither applies, strEpitaph keeps whatever value it already had. Annihilation
            // replaces all of these afterwards.
            if(!String.IsNullOrEmpty(dmPay2Lose.GetForcedEpitaph()))
            {
                strEpitaph = dmPay2Lose.GetForcedEpitaph();
            }else if(dmGazetteer.bIronmansMode)
            {
                strEpitaph = "So ends the journey of the last Dungeonmans, remembered by none, one of countless souls lost as darkness took ^3" + strActiveWorldName + "^7 ";
                strEpitaph += "and cast it down to ruin.";
            }

            if(bDidAnnihilation)
            {
                strEpitaph = "There remains a curious hole in the Academy registry. Wasn't there supposed be a hero here? If so, none can remember.";
            }

            // Rival order: the rival starts as null, a boss name from any non-world level comes
            // next, and the killer's name is used only if no boss name was set.
            recordToUpdate.strEnemyRival = null;
            // am I at a hard boss level?
            if(theCurrentLevel != null && theCurrentLevel != theWorld)
            {
                string lastBossKilledIfHeroDies = theCurrentLevel.GetTrueBossName();

               recordToUpdate.strEnemyRival = lastBossKilledIfHeroDies;
            }
            // did I die to something?            
            if(killer != null)
            {
                // don't over-write prior to this, e.g. a dragon node.
                if(recordToUpdate.strEnemyRival == null)
                {
                    recordToUpdate.strEnemyRival = killer.Name;                    
                }else if(recordToUpdate.strEnemyRival == null)
                {
                    recordToUpdate.strEnemyRival = "Misadventure";
                }
            }
            // do I have enough experience to be a teacher?
            if(dungeonMans.iLevel >= 10)
            {
                recordToUpdate.bIsTeacher = true;
                recordToUpdate.careerStatus = HeroCareerStatus.dead_and_ghost_teacher;
            }

            if(bDidAnnihilation)
            {
                recordToUpdate.bIsTeacher = false;
                recordToUpdate.careerStatus = HeroCareerStatus.dead_and_forgotten;
                recordToUpdate.strEnemyRival = "Entropy";
            }

            // The death counter, the prosperity loss and the museum conversion all happen before
            // SaveGazetteerData, so the save includes them. DeleteHeroData comes after the save.
            dmGazetteer.numberOfHeroDeaths++;
            dmGazetteer.ReduceProsperityForDeadHero();
            dmGazetteer.ConvertMuseumResearchToItems();
            SaveGazetteerData();
            DeleteHeroData();

            // In ironman mode the academy is deleted as well, after the gazetteer has been saved.
            if (dmGazetteer.bIronmansMode)
            {
                DeleteCurrentAcademy();
            }

            // RIP data is built from the in-memory hero and killer, which are still available
            // after the saved files are deleted.
            RIP_Data ripData = dmUtilities.GenerateRIPData(dungeonMans, killer);

            this.theDeathLog.SetRIPData(ripData);

            GoPhoneHome();

            gamePhase = GameTurnPhase.PauseGamePhase;
            StartSongAndDance(SongAndDanceType.player_died);

            // Each death clears the infinite dungeon mode flag.
            dmFiniteDungeon.bInfiniteDungeonMode = false;
        }

        /// <summary>
        /// Retires the hero as a teacher: hatched eggs go to the academy, the record is marked
        /// alive, teaching and a teacher with no rival, the gazetteer is saved and the hero's data
        /// deleted, then the tenure epitaph and the end sequence are played.
        /// </summary>
        public void RetireCurrentHeroToTeachAtAcademy()
        {
            P2L_UploadWeeklyChallengeScore();
            // the hero is saved as retired...

            // any activated bird eggs go to the Academy
            foreach (dmBirdEgg invItem in this.dungeonMans.GetItemsByType<dmBirdEgg>())
            {
                if (invItem.BirdHasEverHatched)
                {
                    dmGazetteer.eggsStoredAtAcademy.Add(invItem);
                }
            }

            bWaitingForPlayerToPressEnterOrSpace = true;
            bDelayingUpdate = true;

            RecordOfPlayerCharacter recordToUpdate = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName, true);
            recordToUpdate.bIsAlive = true;
            // The death location and rival are blanked, so nothing left over from an earlier write
            // of this record remains.
            recordToUpdate.strDeathLocation = "";
            recordToUpdate.iFinalLevel = this.dungeonMans.iLevel;
            recordToUpdate.strClassName = this.dungeonMans.strFriendlyClassName;
            recordToUpdate.careerStatus = HeroCareerStatus.alive_and_teaching;
            recordToUpdate.strBestMasteryArc = dungeonMans.GetBestMastery();


            recordToUpdate.strEnemyRival = null;

            recordToUpdate.bIsTeacher = true;

            dmGazetteer.ConvertMuseumResearchToItems();
            SaveGazetteerData();
            DeleteHeroData();

            // Sets the retired-to-teach flag, which is distinct from bPlayerRetiredToAdventure.
            bPlayerRetiredToTeach = true;

            strEpitaph = "And so begins the tenure of ^3Professor " + this.strPlayerName + ", " + this.dungeonMans.strFriendlyClassName + " Emeritus.^7 With " + this.dungeonMans.iLevel.ToString() + " levels ";
            strEpitaph += "of experience, along with the loot and scars to prove it, ^3Professor " + strPlayerName + "^7 will be able to guide countless young candidates down the road to ";
            strEpitaph += "knowledge and danger. Pride felt for victory in battle is a great thing, but an even greater joy awaits in helping others achieve their dreams too. ";
            strEpitaph += "But will the students be wise enough to make use of this knowledge? We shall soon see.";

            StartSongAndDance(SongAndDanceType.player_died);
        }

        /// <summary>
        /// Retires the hero to run a tavern: hatched eggs go to the academy, the record is marked
        /// alive and shopkeeping with no teacher role, the gazetteer is saved, the hero's data
        /// deleted, and the tavern epitaph is built from the hero's name, level and class.
        /// </summary>
        public void RetireCurrentHeroToRunATavern()
        {
            P2L_UploadWeeklyChallengeScore();
            // the hero is saved as retired...

            // any activated bird eggs go to the Academy
            foreach (dmBirdEgg invItem in this.dungeonMans.GetItemsByType<dmBirdEgg>())
            {
                if (invItem.BirdHasEverHatched)
                {
                    dmGazetteer.eggsStoredAtAcademy.Add(invItem);
                }
            }

            bWaitingForPlayerToPressEnterOrSpace = true;
            bDelayingUpdate = true;

            RecordOfPlayerCharacter recordToUpdate = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName, true);
            recordToUpdate.bIsAlive = true;
            recordToUpdate.strDeathLocation = "";
            recordToUpdate.iFinalLevel = this.dungeonMans.iLevel;
            recordToUpdate.strClassName = this.dungeonMans.strFriendlyClassName;
            recordToUpdate.careerStatus = HeroCareerStatus.alive_and_shopkeeping;
            recordToUpdate.strBestMasteryArc = dungeonMans.GetBestMastery();

            recordToUpdate.strEnemyRival = null;

            recordToUpdate.bIsTeacher = false;

            dmGazetteer.ConvertMuseumResearchToItems();
            SaveGazetteerData();
            DeleteHeroData();

            strEpitaph = "And so begins the tale of ^3" + this.strPlayerName + "'s Bar and Grill^7, run by a retired level " + this.dungeonMans.iLevel.ToString() + " " + this.dungeonMans.strFriendlyClassName + " who figured it was time to put down roots. ";
            strEpitaph += "Life on the road can be hard, and no one knows that better than a Dungeonmans. The fury of combat, darkness of dungeons, the stink of scrobolds: sometimes ";
            strEpitaph += "you wonder if it'll ever end. And often it does, at the claws and fangs of something just a touch smarter and stronger than you. ";
            strEpitaph += "But some folks, like ^3" + strPlayerName + "^7, get to wrap things up on their own terms, and spend the rest of their days pouring drinks and spinning stories. ";
            strEpitaph += "Not a bad way to end up.";

        }

        /// <summary>
        /// Retires the hero as a wandering adventurer. A hidden retired-adventurer actor copied
        /// from the hero is saved before the gazetteer is saved and the hero's data deleted, then
        /// bPlayerRetiredToAdventure and the epitaph are set and the end sequence starts.
        /// </summary>
        public void RetireCurrentHeroToBeAdventurer()
        {
            P2L_UploadWeeklyChallengeScore();

            // any activated bird eggs go to the Academy
            foreach (dmBirdEgg invItem in this.dungeonMans.GetItemsByType<dmBirdEgg>())
            {
                if (invItem.BirdHasEverHatched)
                {
                    dmGazetteer.eggsStoredAtAcademy.Add(invItem);
                }
            }

            bWaitingForPlayerToPressEnterOrSpace = true;
            bDelayingUpdate = true;

            RecordOfPlayerCharacter recordToUpdate = dmGazetteer.GetRecordOfPlayerCharacter(strPlayerName, true);
            recordToUpdate.bIsAlive = true;
            recordToUpdate.strDeathLocation = "";
            recordToUpdate.iFinalLevel = this.dungeonMans.iLevel;
            recordToUpdate.strClassName = this.dungeonMans.strFriendlyClassName;
            recordToUpdate.careerStatus = HeroCareerStatus.alive_and_wandering;
            recordToUpdate.strBestMasteryArc = dungeonMans.GetBestMastery();

            recordToUpdate.strEnemyRival = null;

            recordToUpdate.bIsTeacher = false;

            // save in Gazetter as spawnable character

            dmRetiredDungeonmansMonster retiredBoy = (dmRetiredDungeonmansMonster) SpawnActorFromArchetype("default_retired_dungeonmans_adventurer");
            // The copy is taken while dungeonMans is still fully populated, before DeleteHeroData
            // runs below. The cast throws if the archetype does not spawn a
            // dmRetiredDungeonmansMonster.
            retiredBoy.CopyFromHero(dungeonMans);
            retiredBoy.bDontDrawMe = true;
            SaveRetiredDungeonmansAdventurerActor(retiredBoy);

            dmGazetteer.ConvertMuseumResearchToItems();
            SaveGazetteerData();
            DeleteHeroData();

            bPlayerRetiredToAdventure = true;

            strEpitaph = "And so begins the tale of ^3" + this.strPlayerName + "^7, Adventurer. Serving " + this.dungeonMans.iLevel.ToString() + " levels as a " + this.dungeonMans.strFriendlyClassName + " is ";
            strEpitaph += "no mean feat, and while it may be time for the younger generation to take up the Manstle, there's still plenty of world to wander and adventure to be had ";
            strEpitaph += "for those with hungry hearts of stremf and steel. Who knows what trouble there is yet to get into out in the frenzied wilds? A story for another time. ";

            StartSongAndDance(SongAndDanceType.player_died);
        }

        /// <summary>
        /// Reports an identification to both the game log and the console, naming the unidentified
        /// label and the archetype it was assigned.
        /// </summary>
        public void SendIdentifyMessage(dmUnidentifiedItemDescriptor d)
        {
            AddStringToLog(strPlayerName + " has discovered that " + d.strUnidName + " is a ^3" + d.assignedArc + "^7!",null,false);
            AddStringToConsole("Identified " + d.strUnidName + " as " + d.assignedArc);
        }
        /// <summary>
        /// Chooses a dungeon data archetype from the tile's terrain and a 1d100 roll. For the
        /// enum's default terrain: rolls below 33 give a, below 66 give b, and anything else gives
        /// c. Forest gives the temple dungeon when threat is at least 7 and the roll is at most 50,
        /// and otherwise uses the same split. Every other terrain keeps standard_dungeon_a.
        /// Example: forest, threat 5, roll 40 gives standard_dungeon_b.
        /// </summary>
        public string GetDungeonTypeForLocation(WorldTile checkTile, int iThreat)
        {
            string returnString = "standard_dungeon_a";

            int roll = dmUtilities.RollDice("1d100");

            switch (checkTile.iTerrain)
            {
                case default(TerrainType):
                    if (roll < 33)
                    {
                        returnString = "standard_dungeon_a";
                    }
                    else if (roll < 66)
                    {
                        returnString = "standard_dungeon_b";
                    }
                    else
                    {
                        returnString = "standard_dungeon_c";
                    }
                    break;
                case TerrainType.TT_FOREST:
                    if (iThreat >= 7 && roll <= 50)
                    {
                        returnString = "temple_dungeon_data";
                    }
                    else
                    {
                        if (roll < 33)
                        {
                            returnString = "standard_dungeon_a";
                        }
                        else if (roll < 66)
                        {
                            returnString = "standard_dungeon_b";
                        }
                        else
                        {
                            returnString = "standard_dungeon_c";
                        }
                    }
                    break;

            }
            // iDebugWorldCount goes up once per call, whatever the outcome.
            this.iDebugWorldCount++;
            return returnString;
        }

        public bool DoesInventoryPanelHaveFocus()
        {
            return this.bInventoryPanelHasFocus;
        }

        public bool DoesPaperDollHaveFocus()
        {
            return this.bPaperDollHasFocus;
        }

        /// <summary>
        /// Inventory focus and paper-doll focus exclude each other: setting one clears the other.
        /// </summary>
        public void SetFocusToInventoryPanel()
        {
            this.bInventoryPanelHasFocus = true;
            this.bPaperDollHasFocus = false;
        }

        public void SetFocusToPaperDoll()
        {
            this.bPaperDollHasFocus = true;
            this.bInventoryPanelHasFocus = false;
        }

        /// <summary>
        /// Clears bUpdateWorldThisTick. EnterDiscoveredOverworldLocation is the method here that
        /// sets it again.
        /// </summary>
        public void StopGameLogicUpdatingThisTick()
        {
            this.bUpdateWorldThisTick = false;
        }

        /// <summary>
        /// Spawns an archetype (name lowercased) on the hero's tile for debugging. Returns null and
        /// prints a message for an unknown archetype.
        /// </summary>
        private dmActor ConsoleDebugSpawnActor(string strArc)
        {
            dmActor spawnedActor = this.SpawnActorFromArchetype(strArc.ToLowerInvariant());
            if (spawnedActor == null)
            {
                AddStringToConsole("No actor archetype called '" + strArc);
            }
            else
            {
                spawnedActor.Location = dungeonMans.Location;
                theCurrentLevel.AddObjectToTile(spawnedActor, spawnedActor.Location.X, spawnedActor.Location.Y);
            }
            return spawnedActor;
        }

        /// <summary>
        /// Writes every dmCreature archetype name, sorted alphabetically, one per line, to
        /// monsterlist.txt in the base directory. An existing file is overwritten.
        /// </summary>
        private void CreateAndExportMonsterList()
        {
            List<string> monsterNames = new List<string>();
            foreach (dmActor archetype in this.actorArchetypes.Values)
            {
                dmCreature cr = archetype as dmCreature;
                if (cr != null)
                {
                    monsterNames.Add(cr.ArchetypeName);
                }
            }
            monsterNames.Sort(dmUtilities.SortStringAlpha);

            System.IO.StreamWriter sw = new StreamWriter(dmUtilities.GetBaseDirectory() + @"monsterlist.txt");
            foreach (string name in monsterNames)
            {
                sw.WriteLine(name);
            }

            sw.Close();
        }

        public dmItem CreateShovelTreasureBasedOnRank(int iRank)
        {
            // The cast gives null when the current level is not a dmDungeonLevel. The returned
            // item is marked as already identified.
            dmItem returnItem = dmUtilities.GenerateItemFromMasterTable("generic_mysterious_item_id_table", iRank, null, null, null, theCurrentLevel as dmDungeonLevel);
            returnItem.bIsIdentified = true;
            return returnItem;
        }

        /// <summary>
        /// Prints the debug console command reference, one command per line, between two divider
        /// lines.
        /// </summary>
        private void ShowConsoleCommandHelp()
        {
            AddStringToConsole("Console Command List: Please keep this updated! --------------------------------- ");
            AddStringToConsole("addperk [perkname] | Grants [perk] to the player.");
            AddStringToConsole("awardxp [value] | Gives [value] xp to the player.");
            AddStringToConsole("drawcreatureap | Toggles display of AP on each creature.");
            AddStringToConsole("giveall  | give one of every item (!) to the player.");
            AddStringToConsole("givecoin [value] | Gives [value] copper to the player.");
            AddStringToConsole("giveitem [item archetype] | gives one of that item to the player.");
            AddStringToConsole("hermithouse | Spawns a hermit's hut ");
            AddStringToConsole("loots (floornum==1) (rolls==1) : Rolls (rolls) times on the loot table 'treasure_table_(floornum)' and generates the non-coin treasure.");
            AddStringToConsole("outdoorencounter | Spawns an overworld encounter ");
            AddStringToConsole("rolltable [tablename] | Rolls on that table and prints result.");
            AddStringToConsole("showspriteborders | Toggles display of a light blue border around each sprite.");
            AddStringToConsole("showtabtargetnumber | Toggles display of each actor's tab target number.");
            AddStringToConsole("showtileroomdepth | Toggles display of each tile's room depth: number of rooms from the entrance.");
            AddStringToConsole("showtileroomid | Toggles display of each tile's room ID.");
            AddStringToConsole("showtilewilderness | Toggles display of each tile's wilderness rank.");
            AddStringToConsole("spawnmonster [archetype] | Spawns a monster on top of the player.");
            AddStringToConsole("statuseffect [effect] : Applies that status effect to the player.");
            AddStringToConsole("takedamage [value] | Damages the player for [value] health.");
            AddStringToConsole("undying | Toggles the player's ability to die.");
            AddStringToConsole("wargod | Hero does tremendous damage and never misses, will almost certainly 1-shot all monsters");
            AddStringToConsole("warp_stairsdown | Teleports player to the current level's down stairway.");

            AddStringToConsole("--------------------------------------------------------------------------------------");
        }

        /// <summary>
        /// Posts the current pay-to-lose settings string to the upload_options.php server URL and
        /// prints the reply. With no settings it prints a notice and sends nothing. Network errors
        /// are not caught here.
        /// </summary>
        private void TestUploadP2l()
        {
            string optionsAsString = dmPay2Lose.GetCurrentSettingsAsString();

            if (String.IsNullOrEmpty(optionsAsString))
            {
                this.AddStringToConsole("No options set!");
                return;
            }

            WebClient client = new WebClient();
            client.Headers.Add("Content-Type", "binary/octet-stream");
            byte[] result = client.UploadData(dmRecordBook.GetServerUrl("upload_options.php"),
                "POST",
                System.Text.Encoding.Default.GetBytes(optionsAsString));

            string resultAsString = System.Text.Encoding.Default.GetString(result);

            AddStringToConsole("Result: " + resultAsString);
        }

        /// <summary>
        /// Sends a key to request_p2l_options.php. Connection failures (WebException) and other
        /// exceptions each return early, and show an error dialog only in pay-to-lose menu mode. A
        /// successful reply is printed and handed to HandleDownloadedOptionsResult.
        /// </summary>
        public void RequestP2l(string strKey)
        {
            WebClient client = new WebClient();
            client.Headers.Add("Content-Type", "binary/octet-stream");
            byte[] result = null;
            try
            {
                result = client.UploadData(dmRecordBook.GetServerUrl("request_p2l_options.php"),
               "POST",
               System.Text.Encoding.Default.GetBytes(strKey));
            }
            catch (Exception x)
            {
                if (x is WebException)
                {
                    if (bPay2LoseMenuMode)
                    {
                        dmPay2Lose.SetDialogErrorState("^1Error:^7 Can't connect to the server. Maybe the server is down. Are you online? Rule #1: Check the cables!");
                    }
                    return;
                }

                if (bPay2LoseMenuMode)
                {
                    dmPay2Lose.SetDialogErrorState("^1Error:^7 " + x.Message);
                }

                return;

            }

            string resultAsString = System.Text.Encoding.Default.GetString(result);

            AddStringToConsole("Result: " + resultAsString);

            dmPay2Lose.HandleDownloadedOptionsResult(resultAsString);

        }

        /// <summary>
        /// Builds a weekly key string from the local date, using weeks that start on Monday and
        /// counting from the first full week. January days that still count as week 52 belong to
        /// the previous year's last week, so that year is used instead.
        /// </summary>
        public string GetWeekAndYearStringFromTodaysDate()
        {
            DateTime thedate = DateTime.Now;
            int weekNum = DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(thedate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);

            if (weekNum == 52 && thedate.Month == 1)
            {
                thedate = new DateTime(thedate.Year - 1, thedate.Month, thedate.Day);
            }

            return "week_" + weekNum.ToString() + "_year_" + thedate.Year.ToString();
        }

        /// <summary>
        /// Same week and year rule as the string form, packed as week × 10000 + year. Example: week
        /// 12 gives 120000 plus the four-digit year. The week stays distinct because a four-digit
        /// year is below 10000.
        /// </summary>
        public int GetIntFromWeekAndYearBasedOnTodaysDate()
        {
            DateTime thedate = DateTime.Now;
            int weekNum = DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(thedate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);

            if (weekNum == 52 && thedate.Month == 1)
            {
                thedate = new DateTime(thedate.Year - 1, thedate.Month, thedate.Day);
            }

            int uniqueKey = weekNum * 10000 + thedate.Year;

            return uniqueKey;
        }

        /// <summary>
        /// Prepares an overworld encounter and asks for a map change this frame through
        /// currentActivatedGateway and bChangeMapThisFrame. The gateway is hidden, not saved, and
        /// leads down to floor 1 with the threat of the target location.
        /// </summary>
        public dmGateway SpawnOutdoorEncounter(LocValue location, string strEncounterArchetype, OverworldEncounterStartCondition startCondition)
        {
            // spawn a gateway
            dmGateway returnGate = SpawnActorFromArchetype("default_gateway") as dmGateway;
            dmOutdoorAreaData areaData = GetNewGenerationDataArchetype(strEncounterArchetype) as dmOutdoorAreaData;

            returnGate.levelName = dmUtilities.RollOnTable(areaData.strNamingTable);


            // When the area keeps its gateway on the map, the gateway spawned above is replaced by
            // a real entrance at the hero's position, backed by a new gazetteer entry that is
            // flagged to be added to the overworld.
            if (areaData.bLeaveGatewayOnMap)
            {
                // just make a regular (small) dungeon entrance
                returnGate = this.theCurrentLevel.PlaceAreaEntranceForDataType(this.dungeonMans.Location, strEncounterArchetype);

                GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(dmGazetteer.GenerateDungeonEntryForLocation(theCurrentLevel.GetTile(location), this.theCurrentLevel.DetermineThreatFromLocation(this.dungeonMans.Location), strEncounterArchetype));
                gde.bNeedsToBeAddedToOverworld = true;

                // override with brand new stuff!
                returnGate.levelName = gde.strLocationName;
                // The save name is the level name with spaces turned to underscores, plus "_f_1".
                // Example: "Gloomy Pit" becomes "Gloomy_Pit_f_1".
                returnGate.saveName = returnGate.levelName.Replace(' ', '_');
                returnGate.saveName += "_f_1";
                returnGate.sprite = theRenderer.GetSpriteByName(areaData.strOverworldGatewaySprite);
            }

            // Only encounters that do not leave a gateway raise this flag, which makes
            // LoadActorsByMapName skip reading an actors file.
            oe_LaunchNonUniqueOutdoorEncounter = !areaData.bLeaveGatewayOnMap;
            this.oe_startCondition = startCondition;

            returnGate.Location = location;
            returnGate.bDontSave = true;
            returnGate.bDontDrawMe = true;
            returnGate.areaGenerationData = strEncounterArchetype;
            returnGate.iDestinationFloor = 1;


            returnGate.nextAreaThreat = theCurrentLevel.DetermineThreatFromLocation(location);
            returnGate.worldArchetypeToLoad = areaData.worldArchetype; 

            returnGate.direction = GatewayDirection.down;

            currentActivatedGateway = returnGate;
            bChangeMapThisFrame = true;


            // Tests the remote_scouting bit in the hero's class feature mask. The hero is
            // null-checked here, but the lines above already use dungeonMans.Location.
            if(dungeonMans != null && (dungeonMans.enabledClassFeatures & (ulong)ClassFeatures.remote_scouting) > 0)
            {
                dungeonMans.AddNewStatusEffect("overworld_scouting_effect", dungeonMans);
            }

            return returnGate;
        }

        /// <summary>
        /// Rolls the quantity from the dice string p_2. Returns null when the roll is zero or less.
        /// Otherwise the size suffix is small below 30, medium below 100 and large from 100 up.
        /// Example: p "copper" with a roll of 45 spawns "copper_coins_medium" holding 45.
        /// </summary>
        public dmCoins CreateCoins(string p, string p_2)
        {
            int qty = dmUtilities.RollDice(p_2);

            if (qty <= 0)
                return null;

            string quantityArc = null;
            if (qty < 30)
            {
                quantityArc = "small";
            }else if(qty < 100)
            {
                quantityArc = "medium";
            }else
            {
                quantityArc = "large";
            }

            dmCoins returnCoins = (dmCoins)SpawnActorFromArchetype(p + "_coins_" + quantityArc);
            returnCoins.iQuantity = qty;
            return returnCoins;
        }

        /// <summary>
        /// Spawns the named item and drops it in a treasure sack through the overload below.
        /// </summary>
        public dmItem DropItemAtLocation(string strItem, LocValue location)
        {
            dmItem newItem = SpawnItemFromArchetype(strItem);

            return DropItemAtLocation(newItem, location);
        }

        /// <summary>
        /// Wraps the item in a new "standard_treasure" sack on the given tile. The item is
        /// returned, not the sack.
        /// </summary>
        public dmItem DropItemAtLocation(dmItem item, LocValue location)
        {
            dmTreasure sack = (dmTreasure)this.SpawnActorFromArchetype("standard_treasure");
            sack.AssignItem(item, location);
            this.theCurrentLevel.AddObjectToTile(sack, location.X, location.Y);

            return item;
        }

        /// <summary>
        /// Deducts the price from the buyer only when the buyer can afford it. The amount is added
        /// to the record book only when the seller is a dmHero or a subclass. A log line is written
        /// only when either party's exact type is dmHero. Returns whether payment happened.
        /// </summary>
        public bool TransactionBetween(dmHero buyer, dmActor seller, int price, string strReason)
        {
            string priceString = dmUtilities.ConvertIntToCoinString(price);

            if(buyer.CanAfford(price))
            {
                buyer.ChangeMoney(-price);

                if(seller is dmHero)
                {
                    dmRecordBook.AddMoney(price);
                }

                if (buyer.GetType() == typeof(dmHero) || seller.GetType() == typeof(dmHero))
                {
                    AddStringToLog(buyer.Name + " paid " + seller.Name + " " + priceString + " for " + strReason + ".", null, false);
                }

                return true;
            }

            if (buyer.GetType() == typeof(dmHero) || seller.GetType() == typeof(dmHero))
            {
                AddStringToLog(buyer.Name + " can't afford to pay " + seller.Name + " " + priceString + " for " + strReason + "!", null, false);
                
            }

            return false;
        }

        /// <summary>
        /// Requests a map change and makes sure the world updates this tick.
        /// </summary>
        public void EnterDiscoveredOverworldLocation()
        {
            this.bChangeMapThisFrame = true;
            this.bUpdateWorldThisTick = true;
        }

        /// <summary>
        /// Runs the pay-to-lose end-of-turn step and every actor's end-of-turn recovery while
        /// bDuringUpdate is raised. Expired actors are removed only after the flag is lowered.
        /// </summary>
        public void RecoverAllGameActorsAP()
        {

            this.bDuringUpdate = true;

            dmPay2Lose.EndOfTurnUpdate();

            foreach (dmActor actor in this.allActors)
            {
                actor.EndOfTurnRecovery();
            }

            this.bDuringUpdate = false;

            RemoveAllExpiredActorsFromGame();
        }

        /// <summary>
        /// Always clears the item-targeting state. If a power is chambered, it also costs the hero
        /// 100 AP, reports the fizzle, clears the chambered power and the item in use, adds a
        /// one-second phase delay and shakes the hero. With bRestoreFizzledItem and an item in use,
        /// a new copy goes back into the inventory instead of being lost.
        /// </summary>
        public void FizzleChamberedItemPower(bool bRestoreFizzledItem = false)
        {
            powerToUseOnSelectedItem = null;
            bSelectInventoryItemForEffectMode = false;
            strActiveEffectInfo = "";
            strNameOfItemToUseOnSelectedItem = "";

            if (dungeonMans.chamberedSpecialPower == null)
                return;

            dungeonMans.iCurrentAP -= 100;

            if (bRestoreFizzledItem && itemBeingUsedInActiveEffect != null)
            {
                // An upgrade hammer is rebuilt with the same upgrade type, modifier and bonus, so
                // the returned copy matches the one used. Other items are respawned from their
                // archetype alone.
                dmUpgradeHammer asHammer = itemBeingUsedInActiveEffect as dmUpgradeHammer;

                if (asHammer != null)
                {
                    dmUpgradeHammer item = (dmUpgradeHammer)SpawnItemFromArchetype(asHammer.ArchetypeName);
                    item.GenerateEnchant(asHammer.upgradeType, asHammer.strMagicModifierArcToApply, asHammer.iBonusToApplyToHammeredItem);
                    dungeonMans.AddItemToInventoryList(item);
                }else
                {
                    dmItem item = SpawnItemFromArchetype(itemBeingUsedInActiveEffect.ArchetypeName);

                    if (item != null )
                    {
                        dungeonMans.AddItemToInventoryList(item);
                    }
                }

                AddStringToLog("^7The ^3" + itemBeingUsedInActiveEffect.GetName() + "^7 was not consumed.", null, false);
                dmAudio.PlayUIFX("ui_failure");
            }else if (itemBeingUsedInActiveEffect != null)
            {
                AddStringToLog("^1The ^5" + itemBeingUsedInActiveEffect.GetName() + "^1 fizzles away!^7", null, false);
                PlayFizzleFX(dungeonMans.Location);
            }else
            {
                AddStringToLog("^5" + dungeonMans.chamberedSpecialPower.strPowerName + "^1 fizzles!^7", null, false);
                PlayFizzleFX(dungeonMans.Location);
            }

            this.itemBeingUsedInActiveEffect = null;
            
            this.dungeonMans.chamberedSpecialPower = null;

            DelayNextPhaseForSeconds(1.0f);

            dungeonMans.fActorShake = 0.5f;
        }

        /// <summary>
        /// Plays the failure sound and places a "fail_poof" emitter at the location.
        /// </summary>
        public void PlayFizzleFX(LocValue loc)
        {
            dmAudio.PlayUIFX("ui_failure");
            this.SpawnEmitterFromArchetype("fail_poof").Location = loc;
        }

        /// <summary>
        /// Sets AP to zero for each creature in allUpdateActors (other update actors are left
        /// alone) and moves the turn straight to the RecoverAP phase.
        /// </summary>
        public void InterruptAndEndAllCreaturesTurn()
        {
            foreach (dmUpdateActor actor in this.allUpdateActors)
            {
                dmCreature c = actor as dmCreature;
                if (c != null)
                {
                    c.iCurrentAP = 0;
                }
            }

            this.gamePhase = GameTurnPhase.RecoverAP;
        }

        /// <summary>
        /// Registers the town in the gazetteer and then looks up its entry with the returned index
        /// passed by ref. The entry itself is not kept.
        /// </summary>
        public void CreateEmergencyGTEForTown(string townName, LocValue overworldLocation, int iThreat)
        {
            int townIndex = dmGazetteer.AddTownInfo(townName, "town_generation_data", overworldLocation, iThreat);
            dmGazetteer.GetGTEForTown(townName, ref townIndex);
        }

        /// <summary>
        /// Stops all audio, plays the confirm sound and saves the gazetteer, then marks the main
        /// menu ready with a three-second timer.
        /// </summary>
        public  void OnClick_ConfirmCharacterFromMainMenu()
        {

            dmAudio.StopEverything();

            dmAudio.PlayUIFX("ui_confirm_big");
            SaveGazetteerData();

            mainMenu.bGameLoadedReadyToGo = true;
            mainMenu.fReadyToGoTimer = 3.0f;
        }
    }
}
