/*
 * Tests features whose state lives outside the save slot or on a server: a look unlocked into
 * settings.ini, the Pay2Lose offer and menu with and without its purchase check, and versus mode
 * trading monsters over TCP. StandInServer starts a separate server executable on a loopback port
 * picked at startup. Each test points the game's static server address or VS port at that server.
 * The finally blocks restore every static a test changes and the settings file text, because the
 * next test's game uses the same statics and files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DungeonMans.VSMode;
using Steamworks;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Achievements and unlocked hero looks, the Pay2Lose mode behind its purchase check, and
    /// versus mode, each through the game's own code; the servers are the stand-ins under stubs/.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// Shared with PetTests; the tests run one at a time, so the slot is never used by two at
        /// once.
        /// </summary>
        const int slot = 7;

        // Runs a stand-in server (stubs/GameServer or stubs/VSServer, built beside the tests) on
        // 127.0.0.1 at a free port, until disposed.
        class StandInServer : IDisposable
        {
            /// <summary>
            /// Found by starting a loopback listener on port 0, reading the port the system gave it
            /// and stopping it again.
            /// </summary>
            public readonly int Port;
            /// <summary>
            /// A temp folder named for the port. It goes to the server only when keepsFiles is set,
            /// and Dispose deletes it if it exists.
            /// </summary>
            public readonly string Folder;
            readonly Process process;

            public StandInServer(string exe, bool keepsFiles)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Folder = Path.Combine(Path.GetTempPath(), "standin_" + Port);
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
                // The port alone, or the port followed by the quoted folder path when keepsFiles
                // is set.
                string args = Port + (keepsFiles ? " \"" + Folder + "\"" : "");
                // Under Mono the executable is started through the mono command with its quoted
                // path first; otherwise it is started directly.
                bool onMono = Type.GetType("Mono.Runtime") != null;
                ProcessStartInfo start = new ProcessStartInfo(onMono ? "mono" : path, onMono ? "\"" + path + "\" " + args : args);
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                process = Process.Start(start);
                // Blocks until the server prints its first line, so the constructor returns only
                // after the server reports it is listening.
                process.StandardOutput.ReadLine();      // "... listening on ..."
                // The rest of the output is drained on a background thread so the redirected pipe
                // cannot fill and stall the server. The thread does not keep the test process
                // alive.
                new Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // The wait after Kill lets the process end before its folder is deleted.
                process.Kill();
                process.WaitForExit();
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, true);
            }
        }

        /// <summary>
        /// Each test that changes this file reads its text first and writes it back in finally.
        /// </summary>
        static string SettingsFile { get { return Path.Combine(dmUtilities.GetBaseDirectory(), "settings.ini"); } }

        [Fact]
        public void AFullyEvolvedAlchemyLabUnlocksTheChemistressLookForTheNextHero()
        {
            using (TestGame game = TestGame.Start())
            {
                string settings = File.ReadAllText(SettingsFile);
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Chievomans");
                    // The look must be absent before the unlocks, so finding it later shows the
                    // unlocks added it.
                    Assert.DoesNotContain(game.usableHeroSpriteData, hero => hero.strLockedUnlessThisStringIsInOptions == "chemistress");

                    // Three Alchemy Lab upgrades, as the headmaster records turned-in notes.
                    for (int i = 0; i < 3; i++)
                        dmGazetteer.academyProgress.AddUnlock(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST);
                    game.Frames(1);
                    game.SaveAllGameData();

                    // Accepts any unlocked_sprite_ key whose value is chemistress, whatever its
                    // suffix.
                    Assert.Contains(File.ReadAllLines(SettingsFile), line => line.StartsWith("unlocked_sprite_") && line.EndsWith("=chemistress"));

                    // Back at the title, the look is among those offered to the next hero.
                    game.mainMenu.InitMainMenu();
                    NewGame.Press(game, ActionButton.Wait);
                    Assert.Contains(game.usableHeroSpriteData, hero => hero.strLockedUnlessThisStringIsInOptions == "chemistress");
                }
                finally
                {
                    File.WriteAllText(SettingsFile, settings);
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void UnpaidTheInGameMenuRowShowsTheSalesDialog()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Shillmans");

                    // The menu's custom difficulty row, as its input handler takes it.
                    game.theRenderer.ui_iCharacterSheetColumnIndex = 2;
                    game.theRenderer.ui_iCharacterSheetRowIndex = 8;
                    game.theInput.ExecutedActions.Add(ActionButton.Enter);
                    // The private menu handler takes no arguments; it reads the cursor indices and
                    // the queued Enter set just above.
                    typeof(dmGame).GetMethod("HandleMainGameMenuInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);

                    // The purchase check is not set here, so the row opens a sales dialog with two
                    // responses instead of the Pay2Lose menu.
                    Assert.False(game.bPay2LoseMenuMode);
                    Assert.True(game.bDialogBoxMode);
                    Assert.Contains("Pay 2 Lose", game.currentDialogBox.strDialogText);
                    Assert.Equal(HeroDialogReason.P2L_ShillDialog, game.dungeonMans.dialogReason);
                    Assert.Equal(2, game.currentDialogBox.iNumResponses);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        /// <summary>
        /// Each action goes to HandleInput as its own one-item list, in order, like separate key
        /// presses.
        /// </summary>
        static void Pay2LoseMenu(params ActionButton[] actions)
        {
            foreach (ActionButton action in actions)
                dmPay2Lose.HandleInput(new List<ActionButton> { action });
        }

        [Fact]
        public void PaidAChosenSettingWeakensTheHeroAndTravelsThroughTheOptionsServer()
        {
            // Kept so finally can restore the static address the other tests use.
            string address = dmRecordBook.strGameServerAddress;
            using (StandInServer server = new StandInServer("GameServer.exe", true))
            using (TestGame game = TestGame.Start())
            {
                // Marks the Pay2Lose DLC as owned; finally sets it back to false.
                SteamApps.SetOwnedForTest(dmPay2Lose.steamID_P2LDLC, true);
                try
                {
                    dmRecordBook.strGameServerAddress = "127.0.0.1:" + server.Port;
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Brutalmans");
                    // With the DLC owned, hero creation stops at the Pay2Lose offer.
                    Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_OfferPay2Lose, game.mainMenu.eMainMenuState);

                    // Yes to the offer; on the first page, max health down by 50%; begin.
                    NewGame.Press(game, ActionButton.Enter);
                    Assert.True(game.bPay2LoseMenuMode);
                    NewGame.Press(game, ActionButton.Down);
                    for (int i = 0; i < 10; i++)
                        NewGame.Press(game, ActionButton.Right);
                    NewGame.Press(game, ActionButton.Up);
                    NewGame.Press(game, ActionButton.Up);
                    NewGame.Press(game, ActionButton.Enter);
                    game.mainMenu.fReadyToGoTimer = 0;
                    NewGame.Press(game, ActionButton.Wait);

                    dmHero hero = game.dungeonMans;
                    Assert.True(dmPay2Lose.IsActiveForThisHero());
                    // Read with the modifier on. The modifier is then set to 0 and the cache
                    // rebuilt to get the unweakened value, which must lose half in integer
                    // division: 101 gives 101 - 50 = 51.
                    int iWeakened = hero.maxHealth;
                    dmPay2Lose.modifiers[(int)EPay2LoseModifiers.player_max_health_down] = 0;
                    // Marking the cache dirty and then asking for a recalc makes maxHealth reflect
                    // the changed modifier.
                    hero.DirtyBattleCache();
                    hero.RequestBattleCacheRecalcIfNecessary();
                    Assert.Equal(hero.maxHealth - hero.maxHealth / 2, iWeakened);
                    // Set back to 50 so the upload sends the chosen setting.
                    dmPay2Lose.modifiers[(int)EPay2LoseModifiers.player_max_health_down] = 50;

                    // Sent as this week's challenge, then loaded into the next hero's menu and begun.
                    game.ParseConsoleCommand("testuploadp2l");
                    dmPay2Lose.PrepareForHeroCreation();
                    dmPay2Lose.OpenMenu();
                    Pay2LoseMenu(ActionButton.Up, ActionButton.Up, ActionButton.Enter, ActionButton.Enter, ActionButton.Down, ActionButton.Enter);

                    // Only the modifier that was set comes back, as name=value.
                    Assert.Equal("player_max_health_down=50", dmPay2Lose.GetCurrentSettingsAsString());
                }
                finally
                {
                    SteamApps.SetOwnedForTest(dmPay2Lose.steamID_P2LDLC, false);
                    // Clears the Pay2Lose statics so the next test's hero starts without them.
                    dmPay2Lose.CleanUpOnQuitGame();
                    dmRecordBook.strGameServerAddress = address;
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        /// <summary>
        /// The VS menu's counterpart of Pay2LoseMenu.
        /// </summary>
        static void VSMenu(params ActionButton[] actions)
        {
            foreach (ActionButton action in actions)
                dmVSMode.HandleInput(new List<ActionButton> { action });
        }

        [Fact]
        public void VersusMonstersTravelBetweenThePlayersOfAnArena()
        {
            using (StandInServer server = new StandInServer("VSServer.exe", false))
            using (TestGame game = TestGame.Start())
            {
                string settings = File.ReadAllText(SettingsFile);
                try
                {
                    dmVSMode.SetPort(server.Port.ToString());
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Versusmans");
                    wgWorldData academy = game.theCurrentLevel;
                    game.ParseConsoleCommand("begin_vsgame");
                    // Waits at most 600 frames, 9.6 seconds of game time, for the level to change
                    // from the academy.
                    for (int i = 0; i < 600 && game.theCurrentLevel == academy; i++)
                        game.Frames(1);
                    dmDungeonLevel level = Assert.IsAssignableFrom<dmDungeonLevel>(game.theCurrentLevel);
                    // begin_vsgame turns on infinite dungeon mode; finally turns it off again.
                    Assert.True(dmFiniteDungeon.bInfiniteDungeonMode);

                    // The other player of the arena, and this one joining it through the VS menu.
                    using (TcpClient rival = new TcpClient("127.0.0.1", server.Port))
                    {
                        // Reader and writer share the client's stream. AutoFlush and a "\n" line
                        // ending send each line as soon as it is written.
                        StreamReader fromServer = new StreamReader(rival.GetStream());
                        StreamWriter toServer = new StreamWriter(rival.GetStream()) { AutoFlush = true, NewLine = "\n" };
                        // Joins as player Rival in the arena that the VS menu choice below must
                        // also select.
                        toServer.WriteLine("JOIN Rival arena");
                        game.ParseConsoleCommand("vsmenu");
                        VSMenu(ActionButton.Down, ActionButton.Down, ActionButton.Enter);
                        Assert.Equal("arena", dmVSMode.ArenaName);

                        // The rival's monster appears at the next turn (sent again until this player is connected).
                        Func<dmMonster> sent = () => game.allActors.OfType<dmMonster>().FirstOrDefault(m => m.GetScriptVar_String("vsmode_no_replicate") == "true");
                        // Up to 100 tries, 100 ms apart. Each one resends the MONSTER line, reads
                        // incoming messages and spawns any monsters that arrived.
                        for (int i = 0; i < 100 && sent() == null; i++)
                        {
                            toServer.WriteLine("MONSTER Rival green_slime");
                            Thread.Sleep(100);
                            dmVSMode.ProcessMessages();
                            dmVSMode.SpawnAllVSMonsters();
                        }
                        Assert.Equal("green_slime", sent().ArchetypeName);

                        // A monster this hero kills reaches the rival; a sent one is not sent back.
                        sent().Died(game.dungeonMans);
                        dmMonster victim = (dmMonster)level.SpawnCreature(level.GetFreeSpaceInLevel(), "scrobold", -1);
                        victim.Died(game.dungeonMans);
                        // ReadLine gives up after 5 seconds instead of blocking the run.
                        rival.ReceiveTimeout = 5000;
                        // The line holds MONSTER, the killing hero's name, then the archetype.
                        Assert.Equal("MONSTER Versusmans scrobold", fromServer.ReadLine());
                    }
                }
                finally
                {
                    // Clears the static arena and port so the next test's game starts outside
                    // versus mode.
                    dmVSMode.SetArena("");
                    dmVSMode.SetPort("");
                    dmFiniteDungeon.bInfiniteDungeonMode = false;
                    File.WriteAllText(SettingsFile, settings);
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
