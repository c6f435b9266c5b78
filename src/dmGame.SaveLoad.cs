/*
 * Saves and loads the hero's game, reacts to finished screen fades and drives the scripted "song
 * and dance" sequences for the dmGame class. Save data lives under a per-slot save directory:
 * shared maps go in a worlds\<world> folder, and hero files go in a subfolder named after the
 * player. XML files for game data, actors and the hero are written to a .tempsave file and then
 * swapped into place. Maps are binary and start with a version number and a world archetype
 * string, which the loader uses to create the matching world type. Loading goes map first, then
 * hero, then that map's actors, with the overworld as fallback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.Xml;
using System.IO;
using System.Threading;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Runs once a fade completes and acts on whatever eventOnFade holds. Most cases set
        /// gamePhase, either handing turns back to the hero or pausing while more work follows.
        /// </summary>
        private void OnFadeFinished()
        {
            switch (eventOnFade)
            {
                case FadeEvents.resume_game:
                gamePhase = GameTurnPhase.WaitForHeroAction;
                break;
                case FadeEvents.start_new_game:
                gamePhase = GameTurnPhase.WaitForHeroAction;
                // Ironmans runs open with a story dialog. Normal runs instead walk every actor and
                // call EncroachedBy on each one whose archetype is npc_academy_headmaster, with
                // the hero as the encroacher.
                if (dmGazetteer.bIronmansMode)
                {
                    string strText = "For years you had a recurring dream of a single, grand statue. A monument to a champion of some era past. ";
                    strText += "Imagine your surprise finding it here, broken by violence and victim to the elements. ";
                    strText += "But you found naught else, and felt a touch of despair while you set up camp. ";
                    strText += "\n \n That night, the dream changed to a stream of silent visions showing what transpired here long years ago. ";
                    strText += "This was once a place of learning, courage, and struggle; a forge that made great heroes and then tossed them out the front gate to hopefully do better than the ones before, ";
                    strText += "like that one guy who slipped on a ladder in the Scrobold Warrens while running for his life and tumbled face first into a boiling pot of Scrobroth.";
                    strText += "\n \n You did your best to learn from these visions. Weeks passed, utterly alone during the day, guided by silent memories that filled your head while you slept. ";
                    strText += "Finally, the dreams stopped, ending with a vision of a great and terrible purple shadow, far to the Southeast. You are not sure if you are ready, but there's no one to tell you otherwise.";

                    string[] strValidResponses = new string[1];
                    strValidResponses[0] = "Let's go die in a dungeon!";
                    dmDialogBox dBox = new dmDialogBox(dungeonMans, strText, strValidResponses);
                    // The dialog title is built from the hero's name and gendered class name,
                    // giving for example "Ana, The Last Warrior".
                    dBox.strName = dungeonMans.Name + ", The Last " + dungeonMans.GetFriendlyClassNameWithGender();
                    SpawnDialog(dBox, 0f);
                }
                else
                {
                    foreach (dmActor actor in allActors)
                    {
                        if (actor.ArchetypeName == "npc_academy_headmaster")
                        {
                            actor.EncroachedBy(dungeonMans, this);
                        }
                    }
                }
                break;
                case FadeEvents.change_map:
                // The phase is paused before ChangeMap, so no hero input is taken while the level
                // is swapped.
                gamePhase = GameTurnPhase.PauseGamePhase;
                ChangeMap();
                break;
                case FadeEvents.create_new_overworld:
                CreateNewOverworldButKeepAcademy();
                break;
                case FadeEvents.wake_up_inn:
                {
                    // The inn wake-up starts a second fade and sets eventOnFade to resume_game.
                    // The next time a fade finishes, the resume_game case gives turns back to the
                    // hero; until then the game stays paused.
                    gamePhase = GameTurnPhase.PauseGamePhase;
                    this.StartFadeUpFromBlack(3f, false);
                    eventOnFade = FadeEvents.resume_game;
                    // wake up from the inn!
                    dungeonMans.AddNewStatusEffect("buff_well_rested", dungeonMans);
                    dmAudio.PlayTrack(TrackListing.town_01);
                }
                break;
                case FadeEvents.show_death_screen:
                break;
            }
        }

        /// <summary>
        /// Called repeatedly and does nothing unless StartSongAndDance has turned bSongAndDanceMode
        /// on. Each call forwards to the handler for currentSongAndDance.
        /// </summary>
        public void UpdateSongAndDance()
        {
            if(bSongAndDanceMode == false)
                return;

            switch (currentSongAndDance)
            {
                case SongAndDanceType.new_dungeon:
                SongAndDance_NewDungeon();
                break;

                case SongAndDanceType.player_died:
                SongAndDance_PlayerDied();
                break;

                case SongAndDanceType.credits:
                SongAndDance_EndingSequence();
                break;

                case SongAndDanceType.level_up:
                SongAndDance_LevelUp();
                break;

                case SongAndDanceType.experience_bees:
                // Experience bees reuse the level-up routine. First these three fields are set to
                // the bees emitter, banner sprite and sound, then SongAndDance_LevelUp runs just
                // as it does for level_up.
                strLevelUpEmitter = "levelup_bees_emitter";
                strLevelUpBannerSprite = "ui_experience_bees";
                strLevelUpSFX = "experience_bees";
                SongAndDance_LevelUp();
                    break;
                case SongAndDanceType.castle_gate_down:
                {
                    SongAndDance_CastleGateDown();
                }
                break;

                case SongAndDanceType.dungeon_boss_killed:
                    {
                        SongAndDance_DeadBoss();
                    }
                    break;
                    case SongAndDanceType.highlight_characters:
                    {
                        SongAndDance_HighlightCharacters();
                    }
                    break;

                    case SongAndDanceType.reveal_item:
                    {
                        SongAndDance_RevealItem();
                    }
                    break;

                    case SongAndDanceType.blue_light_explosion:
                    {
                        SongAndDance_BlueLightExplosion();
                    }
                    break;

                    case SongAndDanceType.counter_attack:
                    {
                        SongAndDance_CounterAttack();
                    }
                    break;

                    case SongAndDanceType.refreshments_counter:
                    {
                        SongAndDance_RefreshmentsCounter();
                    }
                    break;

                    case SongAndDanceType.absorb_sprite:
                    {
                        SongAndDance_AbsorbSprite();
                    }
                    break;

                    case SongAndDanceType.shatter_world:
                    {
                        SongAndDance_ShatterWorld();
                    }
                    break;

                    case SongAndDanceType.rest_inn:
                    {
                        SongAndDance_RestAtInn();
                    }
                    break;
            }
        }

        /// <summary>
        /// Only one sequence runs at a time. A request that arrives while one is active is dropped,
        /// unless it is level_up or player_died.
        /// </summary>
        public void StartSongAndDance(SongAndDanceType sad)
        {
            if (bSongAndDanceMode == true)
            {
                // The queue has a single slot, so the last request wins. For example, level_up
                // followed by player_died during one sequence leaves only player_died queued.
                if (sad == SongAndDanceType.level_up || sad == SongAndDanceType.player_died)
                {
                    nextQueuedSongAndDance = sad;
                }
                return;
            }

            bSongAndDanceMode = true;

            currentSongAndDance = sad;
            // The timer is reset so the new sequence starts measuring from zero.
            dSongAndDanceTimer = 0.0;
        }

        public void StartHeroRestAtInn()
        {
            dmUtilities.theGame.StartSongAndDance(SongAndDanceType.rest_inn);
        }

        /// <summary>
        /// Draws a debug text overlay for one tile. It uses the tile under the mouse when the
        /// cursor is visible and over a real tile, and otherwise the hero's own tile.
        /// </summary>
        public void DrawDebugGameData()
        {
            WorldTile tile = theCurrentLevel.GetTile(dungeonMans.Location);

            if(!theInput.IsMouseHidden())
            {
                LocValue lv = theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition);
                WorldTile potentialTile = theCurrentLevel.GetTile(lv);
                if(potentialTile != null)
                {
                    tile = potentialTile;
                }
            }

            // The method returns before BeginSpriteBatch, so a missing tile never leaves a sprite
            // batch open without its EndSpriteBatch.
            if(tile == null) return;

            theRenderer.BeginSpriteBatch();

            string strDebugBlockLOS = tile.BlocksLOS() ? "^1BlockLOS^7 ": " ";
            string strDebugTileRect = "| FloorRect: " + tile.rectCymeroFloor.ToString() + " | WallRect: " + tile.rectCymeroWall.ToString() + " ";

            string strDebugDataText = tile.Location.X.ToString() + ", " + tile.Location.Y.ToString() + " | " + tile.iTerrain.ToString() + " " + strDebugBlockLOS + strDebugTileRect +
                "Mouse: " + theInput.vMousePosition.X.ToString() + ", " + theInput.vMousePosition.Y.ToString() + " | " +
                "TR " + dungeonMans.targetReason.ToString() + " " +
                "bTargetingMode? " + bTargetingMode.ToString();

            // Lines start at (64, 32) and each one moves 22 pixels down, so the fifth line is
            // drawn at y = 120.
            Vector2 vTextLoc = new Vector2();
            vTextLoc.X = 64;
            vTextLoc.Y = 32;

            theRenderer.DrawString(strDebugDataText, vTextLoc, Color.White);
            vTextLoc.Y += 22.0f;

            theRenderer.DrawString("Chambered Special Power: " + ((dungeonMans.chamberedSpecialPower != null) ? ("^3" + dungeonMans.chamberedSpecialPower.ArchetypeName + "^7") :  ("none")), vTextLoc, Color.White);
            vTextLoc.Y += 22.0f;

            theRenderer.DrawString(string.Format("Updating actors: {0} | FrameTime {1}", allUpdateActors.Count.ToString(), m_dGameUpdateFrameTime.ToString()), vTextLoc, Color.White);
            vTextLoc.Y += 22.0f;


            theRenderer.DrawString("Render MS " + m_dRenderUpdateFrameTime.ToString(), vTextLoc, Color.White);
            vTextLoc.Y += 22.0f;

            theRenderer.DrawString("Camera Pos This Frame: " + theRenderer.GetCameraPosition().ToString() 
                + " Camera Speed " + theRenderer.fCameraCurrentSpeed.ToString(), vTextLoc, Color.White);

            theRenderer.EndSpriteBatch();
        }

        protected void CheckForSaveGame(GameTime gameTime)
        {

        }


        /// <summary>
        /// Writes every part of the save in turn: game data, actors (including the hero's own
        /// file), the current map, gazetteer data, then settings.
        /// </summary>
        public void SaveAllGameData()
        {
            SaveGameData();
            SaveCurrentActors();
            SaveCurrentMap();
            SaveGazetteerData();
            WriteSettingsToDisk();

            // Scores are uploaded only after a game has loaded, with a hero present and a
            // leaderboard interface available. Ironmans heroes post to their own board, and both
            // use the hero's current XP as the score.
            if (!bGameNotLoadedYet && dungeonMans != null && theLeaderboards.theSteamInterface != null)
            {
                if (dmGazetteer.bIronmansMode)
                {
                    theLeaderboards.theSteamInterface.UploadScore(Leaderboard.total_xp_ironmans, dungeonMans.iCurrentXP);
                }
                else
                {
                    theLeaderboards.theSteamInterface.UploadScore(Leaderboard.total_xp, dungeonMans.iCurrentXP);
                }
                P2L_UploadWeeklyChallengeScore();
            }
        }

        /// <summary>
        /// Acts only when the P2L purchase is present. A hero tagged with a weekly challenge string
        /// that no longer matches the current week loses the tag, and a dialog tells the player the
        /// challenge has ended. An empty string means the hero is not in a challenge and leaves it
        /// alone.
        /// </summary>
        public void P2L_UploadWeeklyChallengeScore()
        {
            if (dmPay2Lose.IsPurchased())
            {
                string strThisWeek = GetWeekAndYearStringFromTodaysDate();
                if (!String.IsNullOrEmpty(dungeonMans.strP2LWeeklyChallenge) && dungeonMans.strP2LWeeklyChallenge != strThisWeek)
                {
                    dungeonMans.strP2LWeeklyChallenge = "";
                    string[] strValidResponses = new string[1];
                    strValidResponses[0] = "Ok!";
                    dmDialogBox dBox = new dmDialogBox(dungeonMans, "The Weekly P2L Challenge this hero was part of has ended. If you want to fight your way up this week's leaderboards, you'll need to roll up a new hero.", strValidResponses);
                    dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                    SpawnDialog(dBox, 0f);
                }
            }
        }

        public RecordOfPlayerCharacter ValidateNewName(string NewName)
        {
            // See if we currently have a character file for that name in the database.
            return dmGazetteer.GetRecordOfPlayerCharacter(NewName, false);
        }

        /// <summary>
        /// Checks only that a directory with the given path exists. Nothing inside it is inspected.
        /// </summary>
        public bool ValidateLoadName(string LoadName)
        {
            if (!System.IO.Directory.Exists(LoadName))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Recursively removes the current hero's folder inside the active world. This takes the
        /// hero's save, actor-independent maps and anything else stored there; shared world files
        /// are left in place.
        /// </summary>
        private void DeleteHeroData()
        {
            string strFolderPath = dmUtilities.GetSaveDirectory(iSaveSlot);
            strFolderPath += "worlds\\";
            strFolderPath += strActiveWorldName;
            strFolderPath += "\\";
            strFolderPath += strPlayerName;

            if (Directory.Exists(strFolderPath))
            {
                Directory.Delete(strFolderPath, true);
            }
        }

        /// <summary>
        /// Empties the current slot's save directory by deleting its top-level files and then the
        /// folder tree. The empty folder is then recreated, so later saves to this slot still find
        /// their root.
        /// </summary>
        public void DeleteCurrentAcademy()
        {
            string folderPath = dmUtilities.GetSaveDirectory(iSaveSlot);

            if(Directory.Exists(folderPath))
            {
                string[] arrayAllFiles = Directory.GetFiles(folderPath);

                foreach (string filePath in arrayAllFiles)
                {
                    File.Delete(filePath);
                }

                Directory.Delete(folderPath, true);
            }

           Directory.CreateDirectory(folderPath);
            dmAudio.PlayUIFX("magic_purple_impact");
        }

        /// <summary>
        /// Deletes only files directly in the hero's folder whose full path contains ".map". Other
        /// files and any subfolders are kept. The Contains test looks at the whole path, not just
        /// the extension.
        /// </summary>
        public void DeleteAllMapsInSaveFolder(string strHeroName)
        {
            string folderPath = dmUtilities.GetSaveDirectory(iSaveSlot);
            folderPath += "worlds\\";
            folderPath += strActiveWorldName;
            folderPath += "\\";
            folderPath += strHeroName;

            if (Directory.Exists(folderPath))
            {
                string[] arrayAllFiles = Directory.GetFiles(folderPath);

                foreach (string filePath in arrayAllFiles)
                {
                    if(filePath.Contains(".map"))
                    {
                        File.Delete(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same delete-and-recreate steps to every slot from 0 to kNumSaveSlots - 1. It
        /// then removes texmap.dat from the base directory; File.Delete does not throw if that file
        /// is already gone.
        /// </summary>
        public void DeleteAllAcademies()
        {

            for (int os = 0; os < kNumSaveSlots; os++)
            {
                string folderPath = dmUtilities.GetSaveDirectory(os);

                if (Directory.Exists(folderPath))
                {
                    string[] arrayAllFiles = Directory.GetFiles(folderPath);

                    foreach (string filePath in arrayAllFiles)
                    {
                        File.Delete(filePath);
                    }

                    Directory.Delete(folderPath, true);
                }

                Directory.CreateDirectory(folderPath);
            }

            string textureMapPath = dmUtilities.GetBaseDirectory() + "texmap.dat";
            File.Delete(textureMapPath);
        }


        /// <summary>
        /// Blocks until the file can be created or truncated, retrying every 100 ms for as long as
        /// opening throws. The caller receives an open stream and must close it.
        /// </summary>
        System.IO.FileStream TryOpenFileForSave(string fileName)
        {
            FileStream fs = null;

            bool bGotFile = false;

            while (bGotFile == false)
            {
                try
                {
                    fs = new FileStream(fileName, System.IO.FileMode.Create);
                    bGotFile = true;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }

            return fs;
        }

        /// <summary>
        /// Writes the small gamedata XML file into the hero's folder, creating the folder if
        /// needed. With no player name set it writes nothing.
        /// </summary>
        void SaveGameData()
        {
            if(String.IsNullOrEmpty(strPlayerName))
            {
                return;
            }

            string folderPath = dmUtilities.GetSaveDirectory(iSaveSlot);
            folderPath += "worlds\\";
            folderPath += strActiveWorldName;
            folderPath += "\\";
            folderPath += strPlayerName;

            string filePath = folderPath;
            filePath += "\\";
            filePath += strPlayerName;
            filePath += "_save.xml";

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            AddStringToConsole("Saving game " + filePath);

            System.IO.FileStream fs = TryOpenFileForSave(filePath);
            EvlatroWriter_XML writer = new EvlatroWriter_XML(fs);

            writer.WriteStartElement("gamedata");
            writer.WriteElementString("GameVersion", ((int)GameVersion).ToString());
            writer.WriteElementString("levelSaveName", theCurrentLevel.saveName);
            // Save the information about the last Overworld Position
            writer.WriteElementString("lastoverworld_locationX", lastOverworldPosition.X.ToString());
            writer.WriteElementString("lastoverworld_locationY", lastOverworldPosition.Y.ToString());

            // bool.ToString gives "True" or "False". The value is lower-cased because
            // XmlReader.ReadElementContentAsBoolean, used on load, accepts only xs:boolean forms
            // such as "true" and "false".
            writer.WriteElementString("p2l", dmPay2Lose.IsActiveForThisHero().ToString().ToLowerInvariant());

            writer.WriteEndElement();
            writer.Close();
            fs.Close();
        }

        /// <summary>
        /// Loads the hero's gamedata XML from the same path SaveGameData writes. If parsing fails,
        /// it retries once with the .bak copy. If the main file does not exist it returns false
        /// without trying the backup.
        /// </summary>
        bool LoadGameData(string strGameToLoad, ref string outLevelName)
        {
            string folderPath = dmUtilities.GetSaveDirectory(iSaveSlot);
            folderPath += "worlds\\";
            folderPath += strActiveWorldName;
            folderPath += "\\";
            folderPath += strPlayerName;

            string filePath = folderPath;
            filePath += "\\";
            filePath += strPlayerName;
            filePath += "_save.xml";

            if (File.Exists(filePath))
            {
                if (LoadGameData_Internal(filePath, ref outLevelName) == true)
                {
                    return true;
                }
                else
                {
                    // the game file could be corrupt.
                    // Let's try the backup file.
                    filePath = filePath.Replace(".xml",".bak");
                    return LoadGameData_Internal(filePath, ref outLevelName);
                }
            }

            return false;
        }

        /// <summary>
        /// Reads gamedata elements in any order by matching lower-cased names. Unrecognized nodes
        /// are passed over one Read at a time, including the gamedata start tag and whitespace. Any
        /// exception closes what was opened and returns false.
        /// </summary>
        bool LoadGameData_Internal(string fileName, ref string outLevelName)
        {
            System.IO.FileStream fs = null;
            System.Xml.XmlReader r = null;
            try
            {
                fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                r = System.Xml.XmlReader.Create(fs);

                r.Read();

                while (r.NodeType != XmlNodeType.EndElement)
                {
                    switch (r.Name.ToLowerInvariant())
                    {
                        case "gameversion":
                        {
                            // Reading the version consumes the element and moves the reader on,
                            // but the number itself is not stored.
                            r.ReadElementContentAsInt();
                        }
                        break;

                        case "levelsavename":
                        {
                            outLevelName = r.ReadElementContentAsString();
                        }
                        break;

                        case "lastoverworld_locationx":
                        {
                            lastOverworldPosition.X = r.ReadElementContentAsInt();
                        }
                        break;

                        case "lastoverworld_locationy":
                        {
                            lastOverworldPosition.Y = r.ReadElementContentAsInt();
                        }
                        break;

                        case "p2l":
                        {
                            dmPay2Lose.SetIsActiveForThisHero(r.ReadElementContentAsBoolean());
                        }
                        break;

                        default:
                        {
                            r.Read();
                        }
                        break;
                    }
                }

                r.ReadEndElement();
                r.Close();
                fs.Close();

                // A backup is taken only after a full successful parse. When the file being read
                // is already the .bak copy, TrySaveBackupFile sees the same name and copies
                // nothing.
                TrySaveBackupFile(fileName, ".xml");

            }
            catch
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (r != null)
                {
                    r.Close();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Swaps a freshly written temp file into place. It deletes the real file, copies the temp
        /// over, then deletes the temp, retrying each step every second until it succeeds.
        /// File.Delete does not throw for a missing file, so the first save passes the first step
        /// at once.
        /// </summary>
        void TryToCopyAndSave(string realsavename, string fileName)
        {
            bool bComplete = false;

            while (bComplete == false)
            {
                try
                {
                    File.Delete(realsavename);
                    bComplete = true;
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }

            bComplete = false;

            while (bComplete == false)
            {
                try
                {
                    File.Copy(fileName, realsavename);
                    bComplete = true;
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }

            bComplete = false;

            while (bComplete == false)
            {
                try
                {
                    File.Delete(fileName);
                    bComplete = true;
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Writes every actor on the current level to &lt;save name&gt;_actors.xml in the world
        /// folder; the save name is lower-cased. Actors flagged bDontSave are skipped. The hero
        /// goes to its own file through SaveDungeonmansActor and does not appear in this one.
        /// </summary>
        void SaveCurrentActors()
        {


            string filePath = dmUtilities.GetSaveDirectory(iSaveSlot);
            filePath += "worlds\\";
            filePath += strActiveWorldName;
            filePath += "\\";
            // The file name is lower-cased so it matches however the map's save name was cased
            // when it is loaded again; the folders keep their case.
            filePath += theCurrentLevel.saveName.ToLowerInvariant();
            filePath += "_actors.tempsave";

            string realSaveFilePath = filePath.Replace(".tempsave","") + ".xml";
            AddStringToConsole("Saving actors " + filePath);

            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
            EvlatroWriter_XML writer = new EvlatroWriter_XML(fs);

            writer.WriteStartElement("dungeonmans_save");
            writer.WriteElementString("ActorVersion", ((int)ActorVersion).ToString());

            foreach (dmActor a in allActors)
            {
                if (a.bDontSave == false)
                {
                    if (a == dungeonMans)
                    {
                        SaveDungeonmansActor(dungeonMans, false);
                    }
                    else
                    {
                        // Each actor element starts with m_id and then archetype. Readers such as
                        // ReadRetiredDungeonmansAdventurerActor take these two by position, before
                        // the actor reads the rest itself.
                        writer.WriteStartElement("Object" + a.ArchetypeName + "_" + a.m_id.ToString());
                        writer.WriteElementString("m_id", a.m_id.ToString());
                        writer.WriteElementString("archetype", a.ArchetypeName);
                        a.WriteToSaveGame(writer);
                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
            writer.Close();

            fs.Close();

            TryToCopyAndSave(realSaveFilePath, filePath);
        }

        /// <summary>
        /// Loads a retired hero saved under the given name from the wanderingheroes folder, or
        /// returns null if no file exists. The file's actor version is stored in
        /// Global_ActorVersionInSaveFile, which the actor reads rely on.
        /// </summary>
        public dmRetiredDungeonmansMonster ReadRetiredDungeonmansAdventurerActor(string strName)
        {
            string filePath = dmUtilities.GetSaveDirectory(iSaveSlot);
            filePath += "worlds\\";
            filePath += strActiveWorldName;
            filePath += "\\wanderingheroes\\";
            filePath += strName;
            filePath += "_hero_retired.xml";

            if (!File.Exists(filePath))
            {
                return null;
            }

            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open);
            System.Xml.XmlReader r = System.Xml.XmlReader.Create(fs);

            r.ReadStartElement("retired_hero_save");

            Global_ActorVersionInSaveFile = (DungeonmansActorVersions)r.ReadElementContentAsInt();

            dmRetiredDungeonmansMonster retiredMonster = null;

            // Each loop pass spawns an actor from the stored id and archetype and lets it read its
            // own data, so the last actor spawned is the one returned. Any exception ends reading
            // silently; an actor already assigned still goes through PostLoadCleanup and is
            // returned.
            try
            {
                while(r.NodeType != XmlNodeType.EndElement)
                {
                    r.ReadStartElement();
                    int id = int.Parse(r.ReadElementString());
                    string archetype = r.ReadElementString();
                    retiredMonster = (dmRetiredDungeonmansMonster)SpawnActorFromArchetype(archetype, id);
                    retiredMonster.ReadFromSaveGame(r, this);
                    r.ReadEndElement();
                }
            }
            catch
            {

            }

            r.Close();
            fs.Close();

            if (retiredMonster != null)
            {
                retiredMonster.PostLoadCleanup(this);
            }

            return retiredMonster;
        }

        /// <summary>
        /// Writes the retired hero in the same layout the reader expects: root, ActorVersion, then
        /// one Object element holding m_id, archetype and the actor's own data. The file is named
        /// after strPlayerName and goes through the same temp-file swap.
        /// </summary>
        void SaveRetiredDungeonmansAdventurerActor(dmRetiredDungeonmansMonster retiredHero)
        {
            string folderpath = dmUtilities.GetSaveDirectory(iSaveSlot);
            if (!Directory.Exists(folderpath + "worlds\\" + strActiveWorldName + "\\wanderingheroes"))
            {
                Directory.CreateDirectory(folderpath + "worlds\\" + strActiveWorldName + "\\wanderingheroes");
            }

            string filePath = folderpath;
            filePath += "worlds\\";
            filePath += strActiveWorldName;
            filePath += "\\wanderingheroes\\";
            filePath += strPlayerName;
            filePath += "_hero_retired.tempsave";

            string realSaveFilePath = filePath.Replace(".tempsave", "") + ".xml";

            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
            EvlatroWriter_XML writer = new EvlatroWriter_XML(fs);

            writer.WriteStartElement("retired_hero_save");
            writer.WriteElementString("ActorVersion", ((int)ActorVersion).ToString());

            writer.WriteStartElement("Object" + retiredHero.ArchetypeName + "_" + retiredHero.m_id.ToString());
            writer.WriteElementString("m_id", retiredHero.m_id.ToString());
            writer.WriteElementString("archetype", retiredHero.ArchetypeName);
            retiredHero.WriteToSaveGame(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.Close();

            fs.Close();

            TryToCopyAndSave(realSaveFilePath, filePath);
        }


        /// <summary>
        /// Writes the hero's XML file: the ActorVersion, then hotbar data, then the hero's own
        /// data. A normal save goes in the hero's folder; a retired save goes under
        /// wanderingheroes\&lt;player&gt;.
        /// </summary>
        void SaveDungeonmansActor(dmHero heroToSave, bool bSaveAsRetiredAdventurer)
        {
            string folderpath = dmUtilities.GetSaveDirectory(iSaveSlot);
            if (bSaveAsRetiredAdventurer)
            {
                // we MIGHT not need to make this folder
                if (!Directory.Exists(folderpath + "worlds\\" + strActiveWorldName + "\\wanderingheroes\\" + strPlayerName))
                {
                    Directory.CreateDirectory(folderpath + "worlds\\" + strActiveWorldName + "\\wanderingheroes\\" + strPlayerName);
                }

                //retire the hero!

                folderpath = folderpath + "worlds\\" + strActiveWorldName + "\\wanderingheroes\\" + strPlayerName + "\\" + strPlayerName + "_hero.tempsave";
            }
            else
            {
                folderpath = folderpath + "worlds\\" + strActiveWorldName + "\\" + strPlayerName + "\\" + strPlayerName + "_hero.tempsave";
            }

            string realSaveFilePath = folderpath;
            realSaveFilePath = realSaveFilePath.Replace(".tempsave", "") + ".xml";

            if (File.Exists(folderpath))
            {
                FileInfo info = new FileInfo(folderpath);

                // Before overwriting a leftover temp file, waits while it is locked: up to 1000
                // checks 10 ms apart, about ten seconds. After that it goes ahead regardless.
                for (int waitTime = 0; dmUtilities.IsFileLocked(info) == true && waitTime < 1000; waitTime++)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }

            System.IO.FileStream fs = new System.IO.FileStream(folderpath, System.IO.FileMode.Create);

            EvlatroWriter_XML writer = new EvlatroWriter_XML(fs);

            writer.WriteStartElement("dungeonmans_player_save");
            writer.WriteElementString("ActorVersion", ((int)ActorVersion).ToString());

            WriteHotbarSaveInfo(writer);

            dungeonMans.WriteToSaveGame(writer);

            writer.WriteEndElement();
            writer.Close();

            fs.Close();

            TryToCopyAndSave(realSaveFilePath, folderpath);
        }

        /// <summary>
        /// Writes five bars of ten slots. Each slot gets three elements in a fixed order: power
        /// archetype, item unique tag, item archetype. ReadHotbarSaveInfo reads them by position,
        /// so this order and the count must match on both sides.
        /// </summary>
        private void WriteHotbarSaveInfo(EvlatroWriter_XML writer)
        {
            // this writes hotbars as follows: a) start tag has a consitent name, b) the actual hotbars are written from 0 to max

            writer.WriteElementString("num_hotbars", 5.ToString());
            for (int iAbilityBar = 0; iAbilityBar < 5; ++iAbilityBar)
            {
                for (int iHotSpot = 0; iHotSpot < 10; ++iHotSpot)
                {
                    // Slots are numbered bar * 10 + slot from zero. For example, bar 2 slot 3 is
                    // hotbar index 23.
                    var equipable = theUIFrames.GetHotbarableFromHotbar(iHotSpot + iAbilityBar * 10);
                    if (equipable == null)
                    {
                        // An empty slot still writes all three elements, using "", "0" and "", so
                        // the reader stays in step.
                        writer.WriteElementString("PowerBind_" + iAbilityBar.ToString() + "_" + iHotSpot.ToString(), "");
                        writer.WriteElementString("Hotbar_" + iAbilityBar.ToString() + "_" + iHotSpot.ToString() + "_heldItemId", "0");
                        writer.WriteElementString("Hotbar_" + iAbilityBar.ToString() + "_" + iHotSpot.ToString() + "_archetype", "");
                    }
                    else
                    {
                        string spellArchetype = "";
                        string itemId = "0";
                        string itemArchetype = "";

                        dmSpecialPower specialPower = equipable as dmSpecialPower;
                        if (specialPower != null)
                        {
                            spellArchetype = specialPower.ArchetypeName;
                        }

                        dmItem item = equipable as dmItem;
                        if(item != null)
                        {
                            // Items are saved by unique tag, so a tag is generated first for any
                            // item that lacks one.
                            item.GenerateUniqueTagIfYouDontHaveOne();
                            itemId = item.GetUniqueItemTag();
                            itemArchetype = item.ArchetypeName;
                        }

                        writer.WriteElementString("PowerBind_" + iAbilityBar.ToString() + "_" + iHotSpot.ToString(), spellArchetype);
                        writer.WriteElementString("Hotbar_" + iAbilityBar.ToString() + "_" + iHotSpot.ToString() + "_heldItemId", itemId);
                        writer.WriteElementString("Hotbar_" + iAbilityBar.ToString() + "_" + iHotSpot.ToString() + "_archetype", itemArchetype);
                    }
                }
            }
        }

        /// <summary>
        /// The reader must be positioned on num_hotbars. All hotbars are cleared, then each bar is
        /// filled in turn, and finally the primary bar that was active before loading is restored.
        /// </summary>
        private void ReadHotbarSaveInfo(System.Xml.XmlReader r, bool bLoadDataOnlyDontSetShit)
        {
            theUIFrames.ClearHotbars();

            int nAbilityBarOriginal = theUIFrames.primaryHotbarIndex;

            int num_hotbars = r.ReadElementContentAsInt();

            for (int iAbilityBar = 0; iAbilityBar < num_hotbars; ++iAbilityBar)
            {
                theUIFrames.SwapToHotbar(iAbilityBar);

                for (int iHotSpot = 0; iHotSpot < 10; ++iHotSpot)
                {
                    string eingetragenesSpell = r.ReadElementContentAsString();
                    // A power is bound only if the load-only flag is off, a name was stored, and
                    // generation data exists for that name. SetPowerHotkey takes a one-based
                    // index, so bar 2 slot 3 becomes 24.
                    if (!bLoadDataOnlyDontSetShit && !string.IsNullOrEmpty(eingetragenesSpell) && CheckExistsGenerationData(eingetragenesSpell))
                    {
                        dmGazetteer.SetPowerHotkey(iHotSpot + 1 + (iAbilityBar * 10), (dmSpecialPower)GetNewGenerationDataArchetype(eingetragenesSpell));
                    }

                    // Both item strings are always read, even when the load-only flag skips using
                    // them, so the reader moves past every element of the slot.
                    string item_uniqueTag = r.ReadElementContentAsString();
                    string item_archetype = r.ReadElementContentAsString();

                    if (!bLoadDataOnlyDontSetShit)
                    {
                        var hotspot = theUIFrames.GetHotbarButton(iAbilityBar, iHotSpot);
                        // The item tag and archetype are only stored on the button here, in its
                        // during-load fields; they are not turned into items in this method.
                        hotspot.itemUniqueIDDuringLoad = item_uniqueTag;
                        hotspot.consumableArchetypeDuringLoad = item_archetype;
                    }
                }
            }

            theUIFrames.SwapToHotbar(nAbilityBarOriginal);
        }

        /// <summary>
        /// Copies the file to the same name with the extension replaced by .bak, overwriting any
        /// old backup. It tries up to 20 times, one second apart. It returns true at once when the
        /// name has no such extension, and returns false only after 20 failed attempts.
        /// </summary>
        public bool TrySaveBackupFile(string fileName,string extension)
        {
            string backupFileName = fileName.Replace(extension, ".bak");

            int attempts = 0;

            if(fileName == backupFileName)
            {
                return true;
            }

            if(File.Exists(fileName))
            {
                bool success = false;
                while(!success && attempts < 20)
                {
                    try
                    {
                        File.Copy(fileName, backupFileName, true);
                        success = true;
                    }
                    catch
                    {
                        attempts++;
                        Thread.Sleep(1000);
                    }
                }
            }


            return attempts >= 20 ? false : true;
        }

        /// <summary>
        /// GetBytes returns only the encoded text. The byte-order mark enabled by the constructor
        /// comes only from GetPreamble, so none is written here.
        /// </summary>
        static void AddTextToStream(System.IO.FileStream fs, string value)
        {
            byte[] info = new System.Text.UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        /// <summary>
        /// Writes theWorld as overworld.map in a new worlds\&lt;saveName&gt; folder, creating
        /// folders as needed, and sets the world's overworldName. theCurrentLevel points at
        /// theWorld during the write; it is restored only when bBuildingNewOverworldInGame is set,
        /// and otherwise it stays on theWorld.
        /// </summary>
        public void SaveNewWorldMap(string saveName)
        {
            wgWorldData oldWorld = null;

            if(bBuildingNewOverworldInGame)
            {
                // Hold on to the current level for a moment.
                oldWorld = theCurrentLevel;
            }

            theCurrentLevel = theWorld;

            // Build the File Path String.
            string dataDirectory = dmUtilities.GetSaveDirectory(iSaveSlot);
            dataDirectory += "worlds";

            if (!System.IO.Directory.Exists(dataDirectory))
            {
                System.IO.Directory.CreateDirectory(dataDirectory);
            }

            string saveDirectory = dataDirectory + "\\" + saveName;

            if (!System.IO.Directory.Exists(saveDirectory))
            {
                System.IO.Directory.CreateDirectory(saveDirectory);
            }

            string filePath = saveDirectory + "\\overworld.map";

            theCurrentLevel.overworldName = saveName;

            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(fs);

            // The layout is an int version, an int character count, the archetype characters, then
            // the world's own data. LoadAreaMap reads the header back in this order.
            w.Write((int)WorldVersion);

            char[] chars = theCurrentLevel.GetWorldArchetype().ToCharArray();
            w.Write(chars.Length);
            w.Write(chars);

            theCurrentLevel.WriteToBinaryFile(ref w);

            w.Close();
            fs.Close();

            if(bBuildingNewOverworldInGame)
            {
                theCurrentLevel = oldWorld;
            }
        }

        /// <summary>
        /// Saves the current level in the same binary layout. The overworld and towns go in the
        /// world folder shared by all heroes, and other levels go in the hero's folder, with the
        /// file name taken from the lower-cased save name.
        /// </summary>
        public void SaveCurrentMap()
        {
            // Important: We want to purge old LingeringActors first, to make sure 
            // we don't save actors that would be gone.
            RemoveAllExpiredActorsFromGame();

            // Build the File Path String.
            string filePath = null;

            if(theCurrentLevel == theWorld || theCurrentLevel is dmTown)
            {
                filePath = dmUtilities.GetSaveDirectory(iSaveSlot);
                filePath += "worlds\\";
                filePath += strActiveWorldName;
                filePath += "\\";
                filePath += theCurrentLevel.saveName.ToLowerInvariant();
                filePath += ".map";
            }
            else
            {
                filePath = dmUtilities.GetSaveDirectory(iSaveSlot);
                filePath += "worlds\\";
                filePath += strActiveWorldName;
                filePath += "\\";
                filePath += strPlayerName;
                filePath += "\\";
                filePath += theCurrentLevel.saveName.ToLowerInvariant();
                filePath += ".map";
            }

            AddStringToConsole("Saving " + filePath);

            // Make sure the directory is there.
            if (!Directory.Exists(dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strActiveWorldName))
            {
                Directory.CreateDirectory(dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strActiveWorldName);
            }

            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(fs);

            // Write the world version.
            w.Write((int)WorldVersion);

            // Save the archetype name.
            char[] chars = theCurrentLevel.GetWorldArchetype().ToCharArray();
            w.Write(chars.Length);
            w.Write(chars);

            // Write the map to disk.
            theCurrentLevel.WriteToBinaryFile(ref w);

            w.Close();
            fs.Close();
        }

        /// <summary>
        /// Generates a fresh academy with a random seed instead of loading one. Ironmans mode gets
        /// the ruined academy.
        /// </summary>
        private void LoadNewGameAcademy()
        {
            if (dmGazetteer.bIronmansMode)
            {
                theCurrentLevel = new dmRuinedAcademy();
                theCurrentLevel.GenerateWorld(rand.Next(), this, "Dungeonmans Academy Ruins", 0, "ruined_academy_data", 0);
            }
            else
            {
                theCurrentLevel = new dmAcademy();
                theCurrentLevel.GenerateWorld(rand.Next(), this, "Dungeonmans Academy", 0, "academy_data", 0);
            }
        }

        /// <summary>
        /// Loads a map, then the hero, then that map's actors, and finishes with the map's
        /// post-load cleanup. If the map cannot load, the hero is still loaded and the overworld is
        /// tried instead. Because of that fallback, a successful overworld load still returns
        /// false, and the overworld is never retried a second time.
        /// </summary>
        private bool LoadMapAndActors(string _mapName)
        {
            if(!LoadAreaMap( _mapName))
            {
                dungeonMans = LoadDungeonmansActor();
                if(_mapName != "overworld")
                {
                    LoadMapAndActors("overworld");
                }
                return false;
            }
            dungeonMans = LoadDungeonmansActor();
            if(!LoadActorsByMapName(_mapName))
            {
                return false;
            }

            theCurrentLevel.PostLoadMapCleanup(this);
            return true;
        }
        /// <summary>
        /// Returns true after making the named map the current level. The academy name, in any
        /// case, is always generated fresh rather than read from disk. Other maps are looked up
        /// first in the world folder and then in the hero's folder.
        /// </summary>
        private bool LoadAreaMap(string _mapName)
        {
            if(_mapName == null) return false;

            if(_mapName.ToLowerInvariant() == "dungeonmans_academy")
            {
                LoadNewGameAcademy();
                return true;
            }

            System.IO.FileStream fs;

            // Spaces become underscores and the name is lower-cased, so "Old Mine" is looked for
            // as old_mine.map.
            string mapName = _mapName.Replace(' ', '_');

            // Build the File Path String.
            string filePath = null;

            filePath = dmUtilities.GetSaveDirectory(iSaveSlot);
            filePath += "worlds\\";
            filePath += strActiveWorldName;
            filePath += "\\";
            filePath += mapName.ToLowerInvariant();
            filePath += ".map";

            if(!File.Exists(filePath))
            {
                filePath = dmUtilities.GetSaveDirectory(iSaveSlot);
                filePath += "worlds\\";
                filePath += strActiveWorldName;
                filePath += "\\";
                filePath += strPlayerName;
                filePath += "\\";
                filePath += mapName.ToLowerInvariant();
                filePath += ".map";

                if (!File.Exists(filePath))
                {
                    return false;
                }
            }

            fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.BinaryReader r = new System.IO.BinaryReader(fs);

            // The file's world version is stored globally and also passed to ReadFromBinaryFile,
            // so older map layouts can be read.
            Global_WorldVersionInSaveFile = (DungeonmansWorldVersions)r.ReadInt32();

            wgWorldData worldToLoad;

            int iArchetypeLen = r.ReadInt32();
            string strWorldArchetype = new string(r.ReadChars(iArchetypeLen));
            if(String.IsNullOrEmpty(strWorldArchetype))
            {
                r.Close();
                fs.Close();
                return false;
            }

            // The archetype string is a type name in the DungeonMans namespace. With a null
            // assembly name, Activator looks in the executing assembly, and the world type created
            // here then reads the rest of the file.
            worldToLoad = (wgWorldData)Activator.CreateInstance(null, "DungeonMans." + strWorldArchetype).Unwrap();

            worldToLoad.ReadFromBinaryFile(ref r, this, Global_WorldVersionInSaveFile);

            r.Close();
            fs.Close();

            theCurrentLevel = worldToLoad;
            // saveName keeps the name as passed in, not the underscored, lower-cased file name.
            theCurrentLevel.saveName = _mapName;

            theCurrentLevel.GenerateRenderTiles();

            // Loading an overworld area also makes it theWorld, which SaveCurrentMap then treats
            // as a shared world-folder map.
            if(theCurrentLevel is dmOverworldArea)
            {
                theWorld = theCurrentLevel;
            }

            return true;
        }
    }
}
