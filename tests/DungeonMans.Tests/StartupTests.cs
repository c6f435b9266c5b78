using Xunit;

namespace DungeonMans.Tests
{
    public class StartupTests
    {
        [Fact]
        public void TheGameLoadsItsContentAndShowsTheTitleMenu()
        {
            using (TestGame game = TestGame.Start())
            {
                // Three frames let the title menu update and draw before the checks.
                game.Frames(3);

                Assert.True(game.bShowMainMenu);
                Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_MainTitle, game.mainMenu.eMainMenuState);
                Assert.NotEmpty(game.itemArchetypes);
            }
        }
    }
}
