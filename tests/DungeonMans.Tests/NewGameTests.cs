using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Founds an academy and makes a hero through the title menu's own screens: each step puts the action
    /// the input code would report into ExecutedActions and runs one main menu update.
    /// </summary>
    public static class NewGame
    {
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
            game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.new_academy;
            Press(game, ActionButton.Enter);

            menu.iMainMenuSelect = slot;
            Press(game, ActionButton.Enter);
            if (menu.bAboutToEraseAcademy)
            {
                menu.iMainMenuSelect = 1;
                Press(game, ActionButton.Enter);
                menu.iMainMenuSelect = slot;
                Press(game, ActionButton.Enter);
            }

            Press(game, ActionButton.Enter);
            Stopwatch watch = Stopwatch.StartNew();
            while ((game.iThreadCompleteNumber != 100 || game.WorldGenThread.IsAlive) && watch.Elapsed.TotalSeconds < 120)
            {
                Thread.Sleep(20);
                game.Frames(1);
            }
            Press(game, ActionButton.Enter);
        }

        /// <summary>Name → first stat row → first class → two perks → sprite → confirm → BeginGameplay(true).</summary>
        public static void MakeHero(TestGame game, string heroName)
        {
            dmMainMenuInterface menu = game.mainMenu;
            menu.iMainMenuSelect = 0;
            menu.strCurrentInputText = heroName;
            Press(game, ActionButton.Select);
            Press(game, ActionButton.Enter);
            Press(game, ActionButton.Enter);
            Press(game, ActionButton.Enter);
            Press(game, ActionButton.Enter);
            Press(game, ActionButton.Enter);
            menu.fReadyToGoTimer = 0;
            Press(game, ActionButton.Wait);
        }

        public static void Press(TestGame game, ActionButton action)
        {
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(action);
            game.bEnterForRenderFrame = action == ActionButton.Enter || action == ActionButton.Select;
            game.mainMenu.UpdateMainMenu(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)), game);
            game.theInput.ExecutedActions.Clear();
            game.bEnterForRenderFrame = false;
        }

        public static void DeleteSlot(int slot)
        {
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
                    Assert.True(File.Exists(Path.Combine(world, "overworld.map")), world);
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
    }
}
