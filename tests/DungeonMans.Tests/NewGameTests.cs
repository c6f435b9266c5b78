/*
 * The other test classes reach a playable hero through NewGame: FoundAcademy then MakeHero, or
 * LoadGame, each a fixed run of presses that walks the main menu screens in order. Before each
 * press the player's choices are written into menu fields such as iMainMenuSelect and
 * strCurrentInputText. Every press goes through Press, which sets ExecutedActions and
 * bEnterForRenderFrame for one UpdateMainMenu call and clears both afterwards. NewGameTests uses
 * these helpers to check founding and naming in slot 9, and it drives the stat roll screen
 * directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Founds an academy and makes a hero through the title menu's own screens: each step puts the actions
    /// the input code reports for a key into ExecutedActions and runs one main menu update. The Enter key
    /// reports both Enter and Select (default keybinds).
    /// </summary>
    public static class NewGame
    {
        /// <summary>
        /// MakeHero starts on the name entry screen that FoundAcademy ends on, so the two must run
        /// in this order.
        /// </summary>
        public static void FoundAcademyAndMakeHero(TestGame game, int slot, string heroName)
        {
            FoundAcademy(game, slot);
            MakeHero(game, heroName);
        }

        /// <summary>Title → new academy → slot (erasing an academy there) → normal world → saved; ends on name entry.</summary>
        public static void FoundAcademy(TestGame game, int slot)
        {
            dmMainMenuInterface menu = game.mainMenu;
            game.Frames(2);
            game.bNeedToShowWizardsHollowNotes = false;
            // A title option is chosen by setting the renderer's selected option and then
            // confirmed with Enter.
            game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.new_academy;
            Enter(game);

            menu.iMainMenuSelect = slot;
            Enter(game);
            // Over a slot that already holds an academy the menu asks first; option 1 confirms the
            // erase, as FoundingOverAnOccupiedSlotAsksBeforeErasingIt checks, and the slot is then
            // picked again.
            if (menu.bAboutToEraseAcademy)
            {
                menu.iMainMenuSelect = 1;
                Enter(game);
                menu.iMainMenuSelect = slot;
                Enter(game);
            }

            // This Enter picks the normal world and starts world generation on WorldGenThread.
            Enter(game);
            Stopwatch watch = Stopwatch.StartNew();
            // Waits at most 120 seconds, one frame every 20 ms, until iThreadCompleteNumber
            // reaches 100 and the thread has exited; on timeout it carries on, and the caller's
            // assertions fail instead.
            while ((game.iThreadCompleteNumber != 100 || game.WorldGenThread.IsAlive) && watch.Elapsed.TotalSeconds < 120)
            {
                Thread.Sleep(20);
                game.Frames(1);
            }
            // Saves the world and moves to name entry; the founding test then finds MMS_EnterName
            // and overworld.map.
            Enter(game);
        }

        /// <summary>Name → first stat row → first class → two perks → sprite → confirm → BeginGameplay(true).</summary>
        public static void MakeHero(TestGame game, string heroName)
        {
            dmMainMenuInterface menu = game.mainMenu;
            // Selection 0 picks the first entry on the name screen and again on the class screen;
            // each Enter below steps one screen.
            menu.iMainMenuSelect = 0;
            menu.strCurrentInputText = heroName;
            Enter(game);
            Enter(game);
            menu.iMainMenuSelect = 0;
            Enter(game);
            Enter(game);
            Enter(game);
            Enter(game);
            // The last update runs with fReadyToGoTimer zeroed and no action pressed; the tests
            // then find the hero in play.
            menu.fReadyToGoTimer = 0;
            Press(game);
        }

        /// <summary>Title → load game → slot → the hero saved there.</summary>
        public static void LoadGame(TestGame game, int slot)
        {
            game.Frames(2);
            game.bNeedToShowWizardsHollowNotes = false;
            game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.load_game;
            Enter(game);
            game.mainMenu.iMainMenuSelect = slot;
            Enter(game);
            game.mainMenu.fReadyToGoTimer = 0;
            Press(game);
        }

        public static void Enter(TestGame game)
        {
            // Sends both actions the Enter key reports, so a screen that checks either one
            // responds.
            Press(game, ActionButton.Enter, ActionButton.Select);
        }

        public static void Press(TestGame game, params ActionButton[] actions)
        {
            // Actions and bEnterForRenderFrame last for this one update only and are cleared after
            // it, so a press never carries into a later frame.
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.AddRange(actions);
            // The flag is true if Enter or Select is among the actions; Press with no actions
            // gives an update with nothing pressed and the flag false.
            game.bEnterForRenderFrame = actions.Contains(ActionButton.Enter) || actions.Contains(ActionButton.Select);
            // The GameTime reports zero total time and 16 ms elapsed for this update.
            game.mainMenu.UpdateMainMenu(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)), game);
            game.theInput.ExecutedActions.Clear();
            game.bEnterForRenderFrame = false;
        }

        public static void DeleteSlot(int slot)
        {
            // Removes the slot's whole save folder and everything under it; if the slot has no
            // folder, nothing happens.
            string folder = dmUtilities.GetSaveDirectory(slot);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    public class NewGameTests
    {
        const int slot = 9;

        [Fact]
        public void AnAcademyFoundedFromTheTitleMenuIsSavedInItsSlot()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademy(game, slot);

                    Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_EnterName, game.mainMenu.eMainMenuState);
                    string world = Path.Combine(dmUtilities.GetSaveDirectory(slot), "worlds", game.strActiveWorldName);
                    // The path is the assertion's message, so a failure shows where overworld.map
                    // was expected.
                    Assert.True(File.Exists(Path.Combine(world, "overworld.map")), world);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void FoundingOverAnOccupiedSlotAsksBeforeErasingIt()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademy(game, slot);
                    string worlds = Path.Combine(dmUtilities.GetSaveDirectory(slot), "worlds");
                    // Close leaves name entry; the following Enter and slot choice repeat the
                    // new-academy path over the slot just founded.
                    NewGame.Press(game, ActionButton.Close);
                    NewGame.Enter(game);
                    game.mainMenu.iMainMenuSelect = slot;
                    NewGame.Enter(game);

                    // The erase prompt appears while the worlds folder still holds the academy;
                    // option 1 then erases it.
                    Assert.True(game.mainMenu.bAboutToEraseAcademy);
                    Assert.NotEmpty(Directory.GetDirectories(worlds));

                    game.mainMenu.iMainMenuSelect = 1;
                    NewGame.Enter(game);

                    Assert.False(Directory.Exists(worlds));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void AHeroMadeInANewAcademyIsSavedAndStandsInIt()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Testmans");

                    Assert.False(game.bShowMainMenu);
                    Assert.Equal("Testmans", game.dungeonMans.Name);
                    Assert.IsType<dmAcademy>(game.theCurrentLevel);
                    Assert.NotEmpty(Directory.GetFiles(dmUtilities.GetSaveDirectory(slot), "Testmans_hero.xml", SearchOption.AllDirectories));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void ANameOfOnlySpacesIsRefused()
        {
            using (TestGame game = TestGame.Start())
            {
                game.Frames(2);
                // The test jumps straight to name entry without founding an academy, so it saves
                // nothing and needs no slot cleanup.
                game.mainMenu.eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_EnterName;
                game.mainMenu.iMainMenuSelect = 0;
                game.mainMenu.strCurrentInputText = "   ";
                NewGame.Enter(game);

                // Three spaces count as no name: the state stays at name entry and the error text
                // is set.
                Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_EnterName, game.mainMenu.eMainMenuState);
                Assert.Equal("Names must be at least one character long", game.mainMenu.strErrorText);
            }
        }

        [Fact]
        public void StatsAreRolledAsFourDiceDroppingTheLowest()
        {
            using (TestGame game = TestGame.Start())
            {
                game.Frames(2);
                game.mainMenu.eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_RollStats;
                // 50 updates of the roll screen, each after statRolls is set to null, each
                // expected to produce a fresh set of 20 rolls, which makes 1,000 rolls in all.
                int[] rolls = new int[0];
                for (int i = 0; i < 50; i++)
                {
                    game.mainMenu.statRolls = null;
                    NewGame.Press(game);
                    Assert.Equal(20, game.mainMenu.statRolls.Length);
                    rolls = rolls.Concat(game.mainMenu.statRolls).ToArray();
                }

                // 18 is the best three of four dice all showing six; the average window below,
                // 12.44 plus or minus 0.4, leaves room for chance over 1,000 rolls.
                Assert.All(rolls, r => Assert.InRange(r, 7, 18));
                // The best three of 4d6, rerolled under 7, average 12.44 (3d6 would give 11.04).
                Assert.InRange(rolls.Average(), 12.04, 12.84);
            }
        }
    }
}
