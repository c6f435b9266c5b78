/*
 * Starts the game up and sets up or restores a run. Initialize prepares audio, parsers and the
 * menu, reads the phr.dmf consent flag, starts the Steam API, loads the readme, and applies
 * settings.ini from the base directory, falling back to WriteClearSettingsToDisk when the file is
 * missing, old or malformed; WriteSettingsToDisk saves the current options back in the same
 * key=value form. BeginGameplay resets the object lists through PrepareAllGameLists, loads
 * gazetteer data, then either prepares a new hero and academy or loads a saved hero and map, and
 * ends in PostThreadFinishGameSetup. GenerateOverworld starts world generation on a background
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using DungeonMans.VSMode;
using Steamworks;

namespace DungeonMans
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Settings are read before base.Initialize, which in XNA runs LoadContent. Keybinds,
        /// window sizing and the UI panels below are set up afterwards.
        /// </summary>
        protected override void Initialize()
        {
            dmAudio.Initialize();

            rand = new Random();
            parser = new dvDefParser();
            entityDefs = new Dictionary<string, dvDefInfo>();
            defCompiler = new dvDefCompiler();
            bGameNotLoadedYet = true;
            bShowMainMenu = true;

            mainMenu = new dmMainMenuInterface();
            strActiveWorldName = "";
            bAllowPhoneHome = false;

            // The file must hold exactly "yes" to enable the flag. AllowPhoneHome writes it with
            // Write rather than WriteLine, so no newline breaks the match. Any other content
            // leaves the flag false.
            if (File.Exists("phr.dmf"))
            {
                StreamReader phoneHomeReader = new StreamReader("phr.dmf");

                if (phoneHomeReader.ReadToEnd() == "yes")
                {
                    bAllowPhoneHome = true;
                }

                phoneHomeReader.Close();
            }

            bool steamInit = false;
            int steamRetries = 0;
            // SteamAPI.Init is retried back to back, up to 1000 times and with no wait. If it
            // never succeeds, startup carries on and steamInit is not checked again.
            while (steamInit == false && steamRetries < 1000)
            {
                steamInit = SteamAPI.Init();
                steamRetries++;
            }

            try
            {
                SteamUserStats.RequestCurrentStats();
                theLeaderboards.Init();
            }
            catch
            {
                // steam might not be installed / running
            }

            if (File.Exists("Content/README.txt"))
            {
                StreamReader readMeReader = new StreamReader("Content/README.txt");

                readMeFile = readMeReader.ReadToEnd();

                // Carriage returns are removed and a space is added after each newline, so
                // "a\r\nb" becomes "a\n b".
                readMeFile = readMeFile.Replace("\r", "");
                readMeFile = readMeFile.Replace("\n", "\n ");

                readMeReader.Close();
            }

            // The base directory must exist before settings.ini or the save folders can be created
            // in it.
            if (!System.IO.Directory.Exists(dmUtilities.GetBaseDirectory()))
            {
                System.IO.Directory.CreateDirectory(dmUtilities.GetBaseDirectory());
            }

            bool bNeedDefaulting = false;

            // These defaults are set before the file is read, so any key missing from the file
            // keeps them. zirconshill is never written by WriteSettingsToDisk, so after a normal
            // save it always loads as true.
            option_AllowZirconShill = true;
            option_AutoPickupLoot = true;
            option_numHotbarsToDisplay = 1;

            string strTagsFileName = dmUtilities.GetBaseDirectory() + "settings.ini";
            if (System.IO.File.Exists(strTagsFileName))
            {
                System.IO.FileStream file = new System.IO.FileStream(strTagsFileName, System.IO.FileMode.Open);
                System.IO.StreamReader reader = new System.IO.StreamReader(file);
                // Splitting on "=" and on CRLF or LF (WriteLine ends lines with LF on Linux), with
                // empty entries removed, gives a flat key, value, key, value list. A value with "="
                // inside it or an empty value breaks the pairing. Any exception that follows, such
                // as a duplicate key or an odd count, goes to the catch below, which writes default
                // settings.
                string[] separators = new string[] { "=", "\r\n", "\n" };

                try
                {
                    string[] loadedTags = reader.ReadToEnd().Split(separators, System.StringSplitOptions.RemoveEmptyEntries);

                    Dictionary<string, string> tagList = new Dictionary<string, string>();

                    for (int i = 0; i < loadedTags.Count(); i += 2)
                    {
                        tagList.Add(loadedTags[i], loadedTags[i + 1]);
                    }

                    // Set only after the whole file has paired up cleanly. Only a version entry at
                    // or above Version_1_SaveFileFix clears it again, so a file with no version
                    // key is treated as needing defaults.
                    bNeedDefaulting = true;

                    foreach (KeyValuePair<string, string> kvp in tagList)
                    {
                        bool bBreakOut = false;
                        // Any key containing unlocked_sprite, such as the unlocked_sprite_3 keys
                        // that WriteSettingsToDisk writes, adds its value to the unlocked sprite
                        // collection.
                        if (kvp.Key.ToLowerInvariant().Contains("unlocked_sprite"))
                        {
                            AddUnlockedHeroSprite(kvp.Value);
                            continue;
                        }

                        switch (kvp.Key.ToLowerInvariant())
                        {
                            case "version":
                                DungeonmansMasterBuildVersion ver = DungeonmansMasterBuildVersion.Version_PreV1;
                                // If parsing fails, TryParse sets ver to the enum's default value,
                                // not to the value assigned above.
                                Enum.TryParse(kvp.Value, out ver);
                                if (ver >= DungeonmansMasterBuildVersion.Version_1_SaveFileFix)
                                {
                                    bNeedDefaulting = false;
                                }

                                // A file from before Version_1_GamepadUpdates turns on the notes
                                // flag and stops processing: the remaining entries are ignored and
                                // clean defaults are written. Entries handled before this one have
                                // already been applied.
                                if (ver < DungeonmansMasterBuildVersion.Version_1_GamepadUpdates)
                                {
                                    bNeedToShowWizardsHollowNotes = true;
                                    bBreakOut = true;
                                }

                                break;

                            case "music":
                                dmAudio.SetMusicVolume(dmUtilities.GetIntValue(kvp.Value));
                                break;

                            case "sfx":
                                dmAudio.SetSFXVolume(dmUtilities.GetIntValue(kvp.Value));
                                break;

                            case "fullscreen":
                                // Boolean options are true only for the exact value "1". Any other
                                // text, including "true", gives false.
                                option_fullScreen = kvp.Value == "1";
                                break;

                            case "lockcameratoplayer":
                                option_lockCameraToDmans = kvp.Value == "1";
                                break;

                            case "showenemyhealth":
                                option_showEnemyHealthBars = kvp.Value == "1";
                                break;

                            case "hidemouse":
                                option_disableMouse = kvp.Value == "1";
                                break;

                            case "screenshake":
                                option_screenShake = kvp.Value == "1";
                                break;

                            case "email":
                                // "none" is the placeholder WriteSettingsToDisk uses for an empty
                                // address, so it is not copied into the menu.
                                if (kvp.Value != "none")
                                {
                                    mainMenu.strFeedbackEmail = kvp.Value;
                                }
                                break;

                            case "lastherofemale":
                                bLastHeroWasFemale = (kvp.Value == "1");
                                break;

                            case "largefont":
                                option_chatFontSizeLarge = kvp.Value == "1";
                                break;

                            case "highlightrange":
                                option_highlightAttackRanged = kvp.Value == "1";
                                break;

                            case "zirconshill":
                                option_AllowZirconShill = kvp.Value == "1";
                                break;

                            case "autopickup":
                                option_AutoPickupLoot = kvp.Value == "1";
                                break;

                            case "chatdensity":
                                option_chatLogDensity = kvp.Value == "1";
                                break;

                            case "qmove":
                                option_enableQMovement = kvp.Value == "1";
                                break;

                            case "hotbarcount":
                                option_numHotbarsToDisplay = dmUtilities.GetIntValue(kvp.Value);
                                break;

                            case "vs_name":
                                dmVSMode.SetName(kvp.Value);
                                break;

                            case "vs_arena":
                                dmVSMode.SetArena(kvp.Value);
                                break;

                            case "vs_server":
                                dmVSMode.SetServer(kvp.Value);
                                break;

                            case "vs_port":
                                dmVSMode.SetPort(kvp.Value);
                                break;

                            case "game_server":
                                dmRecordBook.strGameServerAddress = kvp.Value;
                                break;

                            case "ironmans":
                                // Any value under this key unlocks the mode; WriteSettingsToDisk
                                // writes "unlocked".
                                isIronmansUnlocked = true;
                                break;

                            default:
                                break;
                        }
                        // Only an old version entry sets bBreakOut.
                        if (bBreakOut)
                        {
                            reader.Close();
                            file.Close();
                            WriteClearSettingsToDisk();
                            break;
                        }
                    }
                }
                catch
                {
                    // An exception after bNeedDefaulting was set to true, such as a bad value in a
                    // setter, still leads to the defaulting block below. An exception in the split
                    // or pairing step happens before that, so the block is skipped.
                    reader.Close();
                    file.Close();
                    WriteClearSettingsToDisk();
                }

                // These run after the break and catch paths too. Closing an already closed reader
                // or stream is allowed.
                reader.Close();
                file.Close();

                // Deletes every academy and clears the last hero and world names, then saves the
                // options now in memory, which after the catch path are the clear defaults.
                if (bNeedDefaulting)
                {
                    DeleteAllAcademies();

                    strLastPlayedHero = "";
                    strActiveWorldName = "";
                    WriteSettingsToDisk();
                }
            }
            else
            {
                // On first run with no settings file, the defaults written here also create the
                // save slot folders.
                WriteClearSettingsToDisk();
            }

            // Set after the settings are read, so no settings key can change it.
            option_playNewTitleTheme = true;

            base.Initialize();

            theInput.InitKeybinds();

            // The resize handler is run once directly, with null sender and arguments, so the
            // starting window size is applied.
            Window_ClientSizeChanged(null, null);

            theOverworldMap = new dmOverworldMapDisplay();
            theOverworldMap.Init();

            theDeathLog = new ui_death_log();
            theDeathLog.Init();

            dialogTextBox = new ui_textbox_dialog();
            dialogMultiLineTextBox = new ui_textbox_multiline_dialog();

            dmPay2Lose.Init();

            dmCartographyDesk.Init();

            dmRenownedItemUI.Init();
            dmSkillsAndPowersMenu2023.Init();

            dmPetMenu.Init();

            dmPetChromificationPanel.Init();

            registeredBannerList = new List<dmBattleBanner>();

            gamepadAnalogArrow = new dmGamepadAnalogArrow();
            // The renderer is asked for the sprite only after base.Initialize has run.
            gamepadAnalogArrow.mySprite = theRenderer.GetSpriteByName("ui_analog_arrow");
        }

        /// <summary>
        /// Replaces settings.ini with fixed defaults stamped with the current build version. Keys
        /// such as qmove, unlocked sprites, VS server data and ironmans are not written, so they
        /// are gone from the file afterwards. It also sets bNoOverworldsExist, creates any missing
        /// save slot folders, and resets several options in memory; hidemouse, showenemyhealth and
        /// hotbarcount in memory are left unchanged.
        /// </summary>
        public void WriteClearSettingsToDisk()
        {
            string strTagsFileName = dmUtilities.GetBaseDirectory() + "settings.ini";
            if (System.IO.File.Exists(strTagsFileName))
            {
                System.IO.File.Delete(strTagsFileName);
            }

            System.IO.FileStream file = new System.IO.FileStream(strTagsFileName, System.IO.FileMode.Create);
            System.IO.StreamWriter writer = new System.IO.StreamWriter(file);

            writer.WriteLine("version=" + MasterBuildVersion.ToString());
            writer.WriteLine("music=80");
            writer.WriteLine("sfx=100");
            writer.WriteLine("lockcameratoplayer=0");
            writer.WriteLine("showenemyhealth=1");
            writer.WriteLine("email=none");
            writer.WriteLine("hidemouse=0");
            writer.WriteLine("screenshake=1");
            writer.WriteLine("fullscreen=0");
            writer.WriteLine("lastherofemale=0");
            writer.WriteLine("largefont=0");
            writer.WriteLine("highlightrange=1");
            writer.WriteLine("zirconshill=1");
            writer.WriteLine("autopickup=1");
            writer.WriteLine("chatdensity=1");
            writer.WriteLine("hotbarcount=1");
            writer.Close();
            file.Close();

            bNoOverworldsExist = true;

            for (int i = 0; i < kNumSaveSlots; ++i)
            {
                // Slot 0 gives the base directory followed by "//save0", and so on up to
                // kNumSaveSlots - 1.
                string slotPath = dmUtilities.GetBaseDirectory() + "//save" + i.ToString();

                //Create missing save folders for the first time
                if (Directory.Exists(slotPath) == false)
                {
                    Directory.CreateDirectory(slotPath);
                }
            }

            option_screenShake = true;
            option_chatFontSizeLarge = false;
            option_lockCameraToDmans = false;
            option_highlightAttackRanged = true;
            option_fullScreen = false;
            option_AllowZirconShill = false;
            option_AutoPickupLoot = true;
            option_chatLogDensity = true;
            dmAudio.musicVolume = 80;
            dmAudio.sfxVolume = 100;
        }

        /// <summary>
        /// Deletes and rewrites settings.ini from the current in-memory state, one key=value line
        /// each, in a form the Initialize parser reads back. Booleans are written as 1 or 0.
        /// </summary>
        public void WriteSettingsToDisk()
        {
            string strTagsFileName = dmUtilities.GetBaseDirectory() + "settings.ini";
            if (System.IO.File.Exists(strTagsFileName))
            {
                System.IO.File.Delete(strTagsFileName);
            }

            System.IO.FileStream file = new System.IO.FileStream(strTagsFileName, System.IO.FileMode.Create);
            System.IO.StreamWriter writer = new System.IO.StreamWriter(file);

            writer.WriteLine("version=" + MasterBuildVersion.ToString());
            writer.WriteLine("music=" + dmAudio.musicVolume.ToString());
            writer.WriteLine("sfx=" + dmAudio.sfxVolume.ToString());
            writer.WriteLine("lockcameratoplayer=" + (option_lockCameraToDmans ? "1" : "0"));
            writer.WriteLine("showenemyhealth=" + (option_showEnemyHealthBars ? "1" : "0"));
            writer.WriteLine("hidemouse=" + (option_disableMouse ? "1" : "0"));
            writer.WriteLine("fullscreen=" + (option_fullScreen ? "1" : "0"));
            writer.WriteLine("screenshake=" + (option_screenShake ? "1" : "0"));
            writer.WriteLine("lastherofemale=" + (bLastHeroWasFemale ? "1" : "0"));
            writer.WriteLine("largefont=" + (option_chatFontSizeLarge ? "1" : "0"));
            writer.WriteLine("highlightrange=" + (option_highlightAttackRanged ? "1" : "0"));
            writer.WriteLine("autopickup=" + (option_AutoPickupLoot ? "1" : "0"));
            writer.WriteLine("chatdensity=" + (option_chatLogDensity ? "1" : "0"));

            // A null or empty address is written as "none", which Initialize skips when loading.
            if (mainMenu.strFeedbackEmail != null &&
                mainMenu.strFeedbackEmail != "")
            {
                writer.WriteLine("email=" + mainMenu.strFeedbackEmail);
            }
            else
            {
                writer.WriteLine("email=none");
            }

            writer.WriteLine("hotbarcount=" + option_numHotbarsToDisplay.ToString());

            // Each unlocked sprite gets its own indexed key, so the keys stay unique and the
            // Dictionary.Add in Initialize does not throw on duplicates.
            if (strUnlockedHeroSpriteCollection != null)
            {
                for (int i = 0; i < strUnlockedHeroSpriteCollection.Count; ++i)
                {
                    writer.WriteLine("unlocked_sprite_" + i.ToString() + "=" + strUnlockedHeroSpriteCollection[i]);
                }
            }

            writer.WriteLine("vs_server=" + dmVSMode.ServerAddress);
            writer.WriteLine("vs_port=" + dmVSMode.ServerPort.ToString());
            writer.WriteLine("game_server=" + dmRecordBook.strGameServerAddress);
            // The VS name and arena are saved only while VS mode is enabled. The server, port and
            // game server address are always written.
            if (dmVSMode.IsEnabled == true)
            {
                writer.WriteLine("vs_name=" + dmVSMode.PlayerName);
                writer.WriteLine("vs_arena=" + dmVSMode.ArenaName);
            }

            writer.WriteLine("qmove=" + (option_enableQMovement ? "1" : "0"));

            // The key is written only once the mode is unlocked, so a locked state leaves no entry
            // in the file.
            if (isIronmansUnlocked)
            {
                writer.WriteLine("ironmans=unlocked");
            }

            writer.Close();
            file.Close();
        }

        /// <summary>
        /// phr.dmf is a relative path, so it lives in the working directory and not the base
        /// directory. The value is written without a newline so that the exact comparison in
        /// Initialize matches.
        /// </summary>
        public void AllowPhoneHome()
        {
            StreamWriter writer = new StreamWriter("phr.dmf");
            writer.Write("yes");
            writer.Close();

            bAllowPhoneHome = true;
        }

        public void DeclinePhoneHome()
        {
            // Writes "no", which Initialize treats like a missing file: the flag stays false.
            StreamWriter writer = new StreamWriter("phr.dmf");
            writer.Write("no");
            writer.Close();

            bAllowPhoneHome = false;
        }

        /// <summary>
        /// Reads every file with a .drb extension, in any letter case, from downloaded_gamedata
        /// under the working directory. CrunchData runs once after all of them. No sorting is
        /// applied, so files are read in the order GetFiles returns them. GetFiles throws if the
        /// folder does not exist.
        /// </summary>
        public void ReadInAllDRBFiles()
        {
            DirectoryInfo di = new DirectoryInfo("downloaded_gamedata");
            FileInfo[] dataFiles = di.GetFiles();

            IEnumerable<FileInfo> orderedFiles;
            orderedFiles = dataFiles.Where(f =>
                f.Extension.ToLowerInvariant() == ".drb");

            foreach (FileInfo fi in orderedFiles)
            {
                dmRecordBook.ReadDRBFile("downloaded_gamedata\\" + fi.Name);
            }

            dmRecordBook.CrunchData();
        }

        /// <summary>
        /// Builds the hero, applies menu-selected stats when there are any, and stores it as
        /// dungeonMans. The hero is not added to any game list here; for new games
        /// PostThreadFinishGameSetup does that.
        /// </summary>
        public dmHero SpawnDungeonmans()
        {
            dmHero newHero = new dmHero();

            newHero.bDrawAsCharacter = false;
            newHero.currentPath = new Stack<LocValue>();
            newHero.AssignSprite(theRenderer.GetSpriteByName("hero_sprite"));
            newHero.bBlockTileEntry = true;

            if (selectedStatsFromMenu != null)
            {
                newHero.AssignBaseStats(selectedStatsFromMenu);
            }

            dungeonMans = newHero;

            CheckHoliday();

            return newHero;
        }

        public void PrepareNewDungeonmans()
        {
            // Needs dungeonMans from SpawnDungeonmans and a loaded theCurrentLevel.
            dungeonMans.iCurrentFloor = 0; //tick up when we are loaded into gameplay!
            dungeonMans.Name = strPlayerName;
            dungeonMans.SetBasePerksFromCharacterClass(this);
            dungeonMans.LoadUpSpecialPowers(this);
            // Perks and special powers are applied before RecalculateStats so the max values
            // include them. Health, stamina and mana are then filled to those max values.
            dungeonMans.RecalculateStats();
            dungeonMans.health = dungeonMans.maxHealth;
            dungeonMans.stamina = dungeonMans.maxStamina;
            dungeonMans.mana = dungeonMans.maxMana;
            dungeonMans.iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[1];

            dungeonMans.SetNewAllegiance("allegiance_dungeonmans");

            dungeonMans.BuildStartingInventory(this);

            // The hero is placed at a fixed tile on the current level. For new games
            // PostThreadFinishGameSetup later moves it to the level's start location.
            dungeonMans.Location = new LocValue(100, 171);
            theCurrentLevel.AddObjectToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y);
            dungeonMans.bNeverLeftAcademy = true;
            dungeonMans.bIsInOverworld = false;

            vCameraAnchor = dungeonMans.Location;
            dungeonMans.smoothMovement.vCurrentPosition = dungeonMans.Location;
            lastOverworldPosition = new LocValue(10, 10);
            CheckHoliday();
        }

        /*
         * Sometimes I like to spawn in with some items to test things out...
         */
        private void SpawnDebugDungeonmans()
        {
            // Replaces dungeonMans outright. If RollDice reads its argument as dice notation,
            // 4d6+2 gives 6..26, so max health falls between 24 and 44.
            dungeonMans = new dmHero();

            dungeonMans.bDrawAsCharacter = false;
            dungeonMans.currentPath = new Stack<LocValue>();
            dungeonMans.AssignSprite(theRenderer.GetSpriteByName("hero_sprite_01"));
            dungeonMans.bBlockTileEntry = true;

            dungeonMans.iCurrentFloor = 0; //tick up when we are loaded into gameplay!

            dungeonMans.Name = "DEBUGMANS";
            dungeonMans.maxHealth = 18 + dmUtilities.RollDice("4d6+2");
            dungeonMans.health = dungeonMans.maxHealth;

            // Each starting item is equipped into its slot, flagged bEquipped, and also added to
            // the inventory list. The casts assume these archetypes spawn as dmEquippable.
            dungeonMans.equippedItems[(int)dmUtilities.EquipSlots.mainHand]
                = (dmEquippable)SpawnItemFromArchetype("yesterdays_knife");
            dungeonMans.SetNewAllegiance("allegiance_dungeonmans");
            dungeonMans.equippedItems[(int)dmUtilities.EquipSlots.chest] =
                (dmEquippable)SpawnItemFromArchetype("armor_tshirt");
            dungeonMans.equippedItems[(int)dmUtilities.EquipSlots.mainHand].bEquipped = true;
            dungeonMans.equippedItems[(int)dmUtilities.EquipSlots.chest].bEquipped = true;

            dungeonMans.AssignDebugStats();
            dungeonMans.AddItemToInventoryList(dungeonMans.equippedItems[(int)dmUtilities.EquipSlots.mainHand]);
            dungeonMans.AddItemToInventoryList(dungeonMans.equippedItems[(int)dmUtilities.EquipSlots.chest]);

            dungeonMans.iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[1];

            dungeonMans.LoadUpSpecialPowers(this);
        }

        public void GenerateOverworld(string strOverworldName)
        {
            // All object lists are replaced with empty ones before the world is built.
            PrepareAllGameLists();

            strActiveWorldName = strOverworldName;

            // The seed is a product of ints that wraps on overflow in an unchecked context. It is
            // zero whenever either random draw, the millisecond or the second is zero.
            dmUtilities.SeedWorldGenerator(rand.Next() * strOverworldName.GetHashCode() * rand.Next() *
                System.DateTime.Now.Millisecond * System.DateTime.Now.Second);

            dmGazetteer.ClearGazetteer(this);

            // The debug world is 100x100; the normal world is 80x80.
            if (bBuildDebugWorld)
            {
                theWorld = new dmVoronoiOverworld();
                theWorld.InitializeWorld(100, 100, "Overworld", strOverworldName, this);
            }
            else
            {
                theWorld = new dmVoronoiOverworld();
                theWorld.InitializeWorld(80, 80, "Overworld", strOverworldName, this);
            }
            // A second seed is drawn from the newly seeded generator and kept in
            // iLastOverworldRandSeed before being passed to the worker thread.
            iLastOverworldRandSeed = dmUtilities.RandomInt();
            theWorld.PrepareForThread(iLastOverworldRandSeed, this, strOverworldName, 0, "base_overworld", null);
            WorldGenThread = new Thread(theWorld.GenerateWorldViaThread);
            WorldGenThread.Start();
        }

        private void PrepareAllGameLists()
        {
            // Every list is replaced by a new empty one. Objects in the old lists are dropped
            // without any unload callback.
            allObjects = new List<dmObject>();
            allActors = new List<dmActor>();
            allUpdateActors = new List<dmUpdateActor>();
            objectsToRemove = new List<dmObject>();
            actorsToAddAfterUpdate = new List<dmActor>();
            objectsToAddAfterUpdate = new List<dmObject>();
            scrollBoxesToAddAfterUpdate = new List<ui_scrollbox>();
            displayInventoryList = new List<dmInventoryListItemHolder>();
            creaturesThatWeCareAboutFromLastTurn = new List<dmCreature>();
            allSmoothMovingActors = new List<dmActor>();
        }

        public void AddActorToGameLists(dmActor d)
        {
            // During an update both deferred lists get the actor, whatever its subtype. Outside an
            // update it also joins allUpdateActors, but only when it is a dmUpdateActor.
            if (bDuringUpdate)
            {
                actorsToAddAfterUpdate.Add(d);
                objectsToAddAfterUpdate.Add(d);
            }
            else
            {
                allActors.Add(d);
                allObjects.Add(d);

                if (d is dmUpdateActor)
                {
                    dmUpdateActor updater = (dmUpdateActor)d;
                    allUpdateActors.Add(updater);
                }
            }
        }


        /// <summary>
        /// Returns false, with mainMenu.strErrorText set, when gazetteer data or saved game data
        /// fail to load. A map load failure for a saved game falls back to the overworld and still
        /// returns true.
        /// </summary>
        public bool BeginGameplay(bool bNewGame)
        {
            PrepareAllGameLists();

            iColumnIndex = new int[2];
            iColumnIndex[0] = 0;
            iColumnIndex[1] = 0;

            bDuringUpdate = false;

            dmUtilities.SeedWorldGenerator( rand.Next() * strPlayerName.GetHashCode() * rand.Next() * 
                System.DateTime.Now.Millisecond * System.DateTime.Now.Second );

            dmGazetteer.ClearGazetteer(this);

            bWaitingForPlayerToPressEnterOrSpace = false;

            // Clearing stops at the first null entry, so only a run of filled slots at the start
            // of the array is cleared.
            for (int i = 0; i < logMessages.Length; ++i)
            {
                if (logMessages[i] == null)
                    break;

                logMessages[i] = null;
            }
            
            if (!LoadGazetteerData())
            {
                mainMenu.strErrorText = "Error while loading Gazetteer data.";
                return false;
            }

            //attach all consumables to their descriptors...
            foreach (dmObject item in itemArchetypes)
            {
                if( item is dmConsumable )
                {
                    dmGazetteer.AssignConsumableToItemDescriptor((dmConsumable)item);
                }
            }

            if (bNewGame)
            {
                dmFiniteDungeon.bInfiniteDungeonMode = false;
                dmFiniteDungeon.iDungeonFloor = 0;
                bool bFoundValidAcademyOverworld = false;

                // When the overworld map loads, roadblocks and camps are rebuilt and the hero is
                // prepared before the academy loads. When it fails, the academy loads first and
                // bFoundValidAcademyOverworld is set, which makes the fade end with
                // create_new_overworld instead of start_new_game.
                if (LoadAreaMap("overworld"))
                {
                    dmGazetteer.PurgeAllRoadblocksAndCamps();
                    theWorld.AddRoadblocksAndCamps(true);
                    PrepareNewDungeonmans();
                    dmGazetteer.PrepareGazetteerForNewHero(dungeonMans);
                    LoadNewGameAcademy();
                    theCurrentLevel.PostLoadMapCleanup(this);
                }
                else
                {
                    bFoundValidAcademyOverworld = true;
                    LoadNewGameAcademy();
                    theCurrentLevel.PostLoadMapCleanup(this);

                    PrepareNewDungeonmans();
                    dmGazetteer.PrepareGazetteerForNewHero(dungeonMans);
                }

                dmPay2Lose.CommitP2LSettingsToNewHero(dungeonMans);
                StartFadeUpFromBlack(5.0f, true);
                gamePhase = GameTurnPhase.PauseGamePhase;
                if (bFoundValidAcademyOverworld)
                {
                    eventOnFade = FadeEvents.create_new_overworld;
                }
                else
                {
                    eventOnFade = FadeEvents.start_new_game;
                }

                if (dmGazetteer.bIronmansMode)
                {
                    dmAudio.PlayTrack(TrackListing.ruined_academy);
                }
                else
                {
                    dmAudio.PlayTrack(TrackListing.academy);
                }
            }
            else
            {
                // dungeonMans is cleared so LoadGameData can supply the saved hero. That call also
                // fills strLevelFileName through ref.
                string strLevelFileName = "";
                dungeonMans = null;

                LoadAreaMap("overworld");

                if (!LoadGameData(strPlayerName, ref strLevelFileName))
                {
                    mainMenu.strErrorText = "Error while loading game data.";
                    return false;
                }

                if (dmPay2Lose.IsActiveForThisHero())
                {
                    dmPay2Lose.OnLoadGame();
                    dmPay2Lose.ReadP2lSettingsFromDisk();
                }

                try
                {
                    // A false return keeps the hero's saved location on the overworld. An
                    // exception also moves the hero to (8,8).
                    if (!LoadMapAndActors(strLevelFileName))
                    {
                        mainMenu.strErrorText = "Error while loading map: " + strLevelFileName;
                        theCurrentLevel = theWorld;
                    }
                }
                catch
                {
                    theCurrentLevel = theWorld;
                    dungeonMans.Location = new LocValue(8, 8);
                }

                // Music follows the level that ended up current: the overworld transition, or that
                // area's own track and entry stinger.
                if (theCurrentLevel == theWorld)
                {
                    dmAudio.TransitionToOverworld();
                }
                else
                {
                    dmAudio.EnterArea(theCurrentLevel.genData.trackBGM, theCurrentLevel.genData.trackEntryStinger, 6.5f);
                }
            }

            PostThreadFinishGameSetup(bNewGame);
            dmGazetteer.PostLoadCleanup(this);

            m_MenuStruct = new MenuData();
            m_MenuStruct.iDownTimer = -1;
            m_MenuStruct.iUpTimer = -1;

            // Both new and loaded games are saved right after setup.
            SaveAllGameData();

            theRenderer.SetActiveFont(theRenderer.fontNyala18);

            dungeonMans.smoothMovement.vCurrentPosition = dungeonMans.Location;
            theCurrentLevel.AddObjectToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y);

            theUIFrames.PostLoadCleanupHotbars();

            // Saves from before the gold world version get five rumoured temple dungeons seeded at
            // (40,40), but only when a world exists.
            if ((int)Global_WorldVersionInSaveFile < (int)DungeonmansWorldVersions.Version_1_0_0_gold)
            {
                if (theWorld != null)
                {
                    for (int i = 0; i < 5; ++i)
                    {
                        dmGazetteer.GenerateRumoredDungeonBasedOnLocation(new LocValue(40, 40), "temple_dungeon_data");
                    }
                }
            }

            // Keeps the lastherofemale setting in step with the current hero.
            bLastHeroWasFemale = dungeonMans.gender == CreatureGender.female;

            dungeonMans.RecalculateCurrentEquippedFlag();

            dungeonMans.RequestBattleCacheRecalcIfNecessary();

            return true;
        }

        public void PostThreadFinishGameSetup(bool bNewGame)
        {
            // For new games a debug hero may replace the prepared one. The hero is added to
            // allActors and allUpdateActors only, and its location is reset to the level's start
            // location.
            if (bNewGame)
            {
                if (bBuildDebugWorld)
                {
                    SpawnDebugDungeonmans();
                }

                allActors.Add(dungeonMans);
                allUpdateActors.Add(dungeonMans);

                dungeonMans.Location = theCurrentLevel.GetStartLocation(null);

                if (!dmGazetteer.bIronmansMode)
                {
                    // The log text depends on whether the run is in ironmans mode.
                    AddStringToLog("And so graduated " + strPlayerName + ", newly minted " +
                        dungeonMans.strFriendlyClassName + " of the grand Dungeonmans Academy.");
                }
                else
                {
                    AddStringToLog("And so began the final chapter of the lonesome tale of " + strPlayerName +
                        ", the last " + dungeonMans.strFriendlyClassName + ".");
                }
            }
            else
            {
                if (!dmGazetteer.bIronmansMode)
                {
                    AddStringToLog("And so it was that " + strPlayerName + " continued on [his] lonely journey to become " +
                        "a true Dungeonmans.", dungeonMans);
                }
                else
                {
                    AddStringToLog("And so continues the lonesome tale of " + strPlayerName +
                        ", the last " + dungeonMans.strFriendlyClassName + ".");
                }
            }

            // The camera jumps to the hero, fog of war is processed, and unless the level is
            // always visible the hero's line of sight is computed with range 20. bGameNotLoadedYet
            // is cleared last, after all of this.
            TelebamfCameraToPoint(dungeonMans.Location);
            theCurrentLevel.ProcessFogOfWar(this);
            if (theCurrentLevel.bAlwaysVisible == false)
                theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS, 20, this);
            fCameraHeight = 100.0f;

            bChangeMapThisFrame = false;

            bGameNotLoadedYet = false;
        }

        private void ConvertPlayerTextures()
        {
            // Every file in the compiled mod content folder is deleted first.
            string[] oldFilesToDelete = System.IO.Directory.GetFiles(dmUtilities.GetBaseDirectory() +
                "modcontent/compiled/content");
            foreach (string s in oldFilesToDelete)
            {
                File.Delete(s);
            }

            string[] files = System.IO.Directory.GetFiles(dmUtilities.GetBaseDirectory() + "modcontent\\textures");

            // Any file in modcontent\textures whose path contains ".png", matched
            // case-sensitively, is copied into Content/Textures with overwrite. Everything up to
            // and including the first "textures\" is cut off, so ...\modcontent\textures\foo.png
            // is copied as foo.png.
            foreach (string strFilename in files)
            {
                string strAppend = strFilename;

                if (strAppend.Contains(".png") == true)
                {
                    int tindex = strAppend.IndexOf("textures\\");
                    strAppend = strAppend.Substring(tindex);
                    strAppend = strAppend.Replace("textures\\", "");

                    File.Copy(strFilename, "Content/Textures/" + strAppend, true);
                }
            }

            // texmap.dat is removed after the copies. File.Delete does not throw when the file is
            // already missing.
            File.Delete(dmUtilities.GetBaseDirectory() + "texmap.dat");
        }
    }
}
