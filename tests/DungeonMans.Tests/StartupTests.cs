/*
 * Two xUnit tests each start a TestGame: one runs three frames and checks that the title menu
 * shows and item archetypes are loaded, the other draws an empty scroll box and checks that its
 * top index stays zero.
 */
using Xunit;

namespace DungeonMans.Tests
{
    public class StartupTests
    {
        [Fact]
        public void TheGameLoadsItsContentAndShowsTheTitleMenu()
        {
            // The using block disposes the game even when an assert throws.
            using (TestGame game = TestGame.Start())
            {
                game.Frames(3);

                Assert.True(game.bShowMainMenu);
                Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_MainTitle, game.mainMenu.eMainMenuState);
                Assert.NotEmpty(game.itemArchetypes);
            }
        }

        [Fact]
        public void AScrollBoxWithNoEntriesIsDrawnWithoutCrashing()
        {
            using (TestGame game = TestGame.Start())
            {
                ui_scrollbox box = new ui_scrollbox { maxBoxesToDisplay = 8 };
                box.Draw(game.theRenderer);
                Assert.Equal(0, box.iTopBoxIdx);
            }
        }
    }
}
