/*
 * Drives the game through its developer console, level editor and options menu, and checks the
 * effects on game state, files and settings. Each test starts a TestGame in a using block and
 * steps its update loop with Frames so the game can act on a command. Tests that need a hero found
 * an academy in a fixed save slot and delete that slot in a finally block, whether or not the
 * asserts pass. The options test copies the bytes of settings.ini before changing anything and
 * writes them back at the end, so a toggled option does not carry into later runs.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DungeonMans.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Save slot this class founds its hero in. LevelEditorTests uses the same number, and each
        /// test deletes the slot when it ends.
        /// </summary>
        const int slot = 8;

        [Fact]
        public void ConsoleCommandsChangeTheGameAndAWrongOneIsAnswered()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    // The console commands below act on game.dungeonMans, so the hero has to exist
                    // before any of them run.
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Consolemans");
                    dmHero hero = game.dungeonMans;

                    game.ParseConsoleCommand("giveitem weapon_dagger");
                    Assert.NotNull(hero.GetItemInInventoryOfThisArchetype("weapon_dagger"));

                    game.ParseConsoleCommand("givecoin 500");
                    // The assert expects the 500 from givecoin to read back as 5 in CT_SILVER.
                    Assert.Equal(5, hero.GetCurrency(CoinType.CT_SILVER));

                    game.ParseConsoleCommand("awardxp 1000");
                    // Checks only that the hero rose above level 1, not which level 1000 XP
                    // reaches.
                    Assert.True(hero.iLevel > 1);

                    game.ParseConsoleCommand("spawnmonster scrobold");
                    // Single throws if spawnmonster added no scrobold or more than one, so this
                    // line also checks that exactly one joined allUpdateActors.
                    dmMonster scrobold = game.allUpdateActors.OfType<dmMonster>().Single(m => m.ArchetypeName == "scrobold");
                    game.ParseConsoleCommand("killall");
                    // The reference taken before killall lets the monster's health be read after
                    // the command.
                    Assert.Equal(0, scrobold.health);

                    game.ParseConsoleCommand("tp 10 12");
                    // tp takes X first and Y second, matching LocValue(10, 12).
                    Assert.Equal(new LocValue(10, 12), hero.Location);

                    // The test coroutine runs half a second, then its finish action writes to the console.
                    game.ParseConsoleCommand("coroutinetest");
                    // Sixty frames give the coroutine's half-second timer room to run out before
                    // the message is looked for.
                    game.Frames(60);
                    // The null-conditional skips empty entries in consoleMessages.
                    Assert.Contains(game.consoleMessages, m => m?.strMessage == "A coroutine has finished!");

                    game.ParseConsoleCommand("frobnicate");
                    // Index 0 is read as the newest message, so this checks that the
                    // unknown-command reply came after every command above.
                    Assert.Equal("No command 'frobnicate'", game.consoleMessages[0].strMessage);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        /// <summary>
        /// Checks that an ID looked up before reloadtextures still maps to the same texture, by
        /// path and by name, after the reload.
        /// </summary>
        [Fact]
        public void ReloadingTexturesFindsEveryTextureByItsNameAgain()
        {
            using (TestGame game = TestGame.Start())
            {
                // Two frames let the renderer finish its first texture load before IDs are looked
                // up.
                game.Frames(2);
                int grass = game.theRenderer.GetIDFromTexturePath("textures/forest_grass");
                // If forest_grass had the same ID as the missing texture, the equality checks
                // after the reload would prove nothing.
                Assert.NotEqual(game.theRenderer.GetIDFromTexturePath("textures/missing_texture"), grass);

                // The second load reads the texture map the first one wrote.
                game.ParseConsoleCommand("reloadtextures");

                Assert.Equal(grass, game.theRenderer.GetIDFromTexturePath("textures/forest_grass"));
                Assert.Equal("textures/forest_grass", game.theRenderer.GetTextureByName("textures/forest_grass").Name);
                // A few frames after the reload check that drawing with the reloaded textures does
                // not throw.
                game.Frames(3);
            }
        }
    }

    public class LevelEditorTests
    {
        const int slot = 8;

        [Fact]
        public void AnEditedLevelIsSavedAndLoadedBackWithTheEdit()
        {
            // The editor's save folder under the user's Personal folder. The finally block clears
            // the testroom files from it.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DungeonmansLevelEdit");
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Editmans");
                    // edit_mountain is expected to switch the game into edit mode, as the next
                    // assert checks.
                    game.ParseConsoleCommand("edit_mountain");
                    Assert.True(game.InEditMode());
                    game.Frames(2);

                    // The edited tile is two tiles east of the hero, so the edit does not land on
                    // the hero's own tile.
                    LocValue spot = new LocValue(game.dungeonMans.Location.X + 2, game.dungeonMans.Location.Y);
                    game.EditMode_ChangeTileToPrimaryTerrain(spot);
                    Assert.Equal(TerrainType.TT_FLOOR, game.theCurrentLevel.GetTile(spot).iTerrain);
                    game.ParseConsoleCommand("edit_savelevel Testroom");
                    // The level is saved as "Testroom" but the file checked is testroom.dmans, so
                    // the name is expected to be lower-cased.
                    Assert.True(File.Exists(Path.Combine(folder, "testroom.dmans")));

                    // The tile is changed again after the save, so a TT_FLOOR seen after the load
                    // has to come from the saved file and not from the live level.
                    game.EditMode_ChangeTileToSecondaryTerrain(spot);
                    game.ParseConsoleCommand("edit_loadlevel testroom");

                    Assert.Equal(TerrainType.TT_FLOOR, game.theCurrentLevel.GetTile(spot).iTerrain);
                    game.Frames(2);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                    // The wildcard deletes every .dmans file in the folder whose name starts with
                    // testroom, not only testroom.dmans.
                    foreach (string file in Directory.GetFiles(folder, "testroom*.dmans"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a gateway by hand with the fields an overworld gateway carries, forces the map
        /// change, and checks that the handmade map loads with its west entrance.
        /// </summary>
        [Fact]
        public void TheMountainFortressGatewayLeadsIntoItsHandmadeMap()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Climbmans");
                    // The gateway as the overworld places it.
                    dmGateway gate = game.theCurrentLevel.PlaceAreaEntranceForDataType(game.dungeonMans.Location, "mountain_fortress_external_empty");
                    gate.iDestinationFloor = 1;
                    gate.levelName = "Mountain Fortress West";
                    gate.saveName = "mountain_fortress_west";
                    gate.areaGenerationData = "mountain_fortress_external_empty";
                    gate.nextAreaThreat = 9;
                    // strHandmadeMapToLoad names the map to load. strHandmadeEntryObject names the
                    // gateway archetype that the Single lookup below finds in that map.
                    gate.strHandmadeMapToLoad = "mountain_fortress_external_01";
                    gate.strHandmadeEntryObject = "mountain_fortress_entrance_west";

                    game.currentActivatedGateway = gate;
                    // Setting the active gateway together with bChangeMapThisFrame lets the next
                    // frames make the same change that using the gateway would.
                    game.bChangeMapThisFrame = true;
                    // 120 frames give the map load time to finish before the asserts.
                    game.Frames(120);

                    Assert.Equal("Mountain Fortress West", game.theCurrentLevel.levelName);
                    dmGateway entrance = game.allActors.OfType<dmGateway>().Single(g => g.ArchetypeName == "mountain_fortress_entrance_west");
                    // The entrance in the handmade map must lead back to the overworld.
                    Assert.True(entrance.bSendToOverworld);
                    // The hero has to land on a floor tile of the loaded map, not inside a wall.
                    Assert.Equal(TerrainType.TT_FLOOR, game.theCurrentLevel.GetTile(game.dungeonMans.Location).iTerrain);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }

    public class OptionsTests
    {
        [Fact]
        public void AnOptionChangedInTheMenuIsKeptAfterARestart()
        {
            string settings = dmUtilities.GetBaseDirectory() + "settings.ini";
            // Stays null if the file could not be read, so the finally block writes back only a
            // copy that was actually taken.
            byte[] before = null;
            bool shown;
            try
            {
                using (TestGame game = TestGame.Start())
                {
                    // The snapshot is taken before any frame runs or any option is touched.
                    before = File.ReadAllBytes(settings);
                    game.Frames(2);
                    game.bNeedToShowWizardsHollowNotes = false;
                    game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.options;
                    NewGame.Press(game, ActionButton.Enter);
                    Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_Options, game.mainMenu.eMainMenuState);

                    // Row 2 is the first option, "Show Enemy Health".
                    shown = game.option_showEnemyHealthBars;
                    game.theRenderer.ui_Options_SelectedOption = 2;
                    // Right flips the toggle. The checks compare against the negated old value, so
                    // they hold whichever value the file started with.
                    NewGame.Press(game, ActionButton.Right);
                    NewGame.Press(game, ActionButton.Close);

                    Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_MainTitle, game.mainMenu.eMainMenuState);
                    // For example, if shown was true the file must now hold the line
                    // showenemyhealth=0.
                    Assert.Contains("showenemyhealth=" + (shown ? "0" : "1"), File.ReadAllLines(settings));
                }

                // A fresh TestGame reads settings.ini again, so this checks that the option
                // survives a restart.
                using (TestGame restarted = TestGame.Start())
                {
                    Assert.Equal(!shown, restarted.option_showEnemyHealthBars);
                }
            }
            finally
            {
                // A null snapshot means nothing was read, so there is nothing to restore.
                if (before != null)
                {
                    File.WriteAllBytes(settings, before);
                }
            }
        }
    }
}
