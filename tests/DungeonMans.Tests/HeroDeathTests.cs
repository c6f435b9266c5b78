/*
 * Checks what a hero's death or retirement writes to disk in slot 6, reading the files under the
 * slot's world folder as well as the in-memory dmGazetteer. The death test then walks the death
 * screen, the death log and the main menu to a new hero in the same world. Its Frames calls,
 * ChooseOnDeathScreen picks and NewGame steps follow the screens in the order they appear. Each
 * test erases slot 6 in finally.
 */
using System.IO;
using Xunit;

namespace DungeonMans.Tests
{
    public class HeroDeathTests
    {
        const int slot = 6;

        /// <summary>
        /// This is the active world's folder inside this class's slot; hero folders, the gazetteer
        /// xml and the wanderingheroes folder sit under it.
        /// </summary>
        static string WorldFolder(TestGame game)
        {
            return Path.Combine(dmUtilities.GetSaveDirectory(slot), "worlds", game.strActiveWorldName);
        }

        /// <summary>Picks a box of the death screen as its Enter key does, once its text has faded in.</summary>
        static void ChooseOnDeathScreen(TestGame game, int box)
        {
            // The timer is set to 9 before the one UpdateSongAndDance call, and Enter is cleared
            // right after it, so the chosen box is acted on exactly once.
            game.dSongAndDanceTimer = 9;
            game.theRenderer.ui_iMainGameMenuSelectedBox = box;
            game.theInput.ExecutedActions.Add(ActionButton.Enter);
            game.UpdateSongAndDance();
            game.theInput.ExecutedActions.Clear();
        }

        [Fact]
        public void AKilledHeroLeavesARecordAndANewHeroOfTheNextGenerationIsMadeInTheSameAcademy()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Deadmans");
                    string world = game.strActiveWorldName;

                    // Died is given a freshly spawned scrobold as the killer; the gazetteer check
                    // below expects it as the rival.
                    game.dungeonMans.Died(game.SpawnActorFromArchetype("scrobold"));

                    // The dead hero's own folder is gone. The gazetteer file is named after the
                    // world in lower case (a world "Foo" gives foo_gazetteer.xml) and records one
                    // death, the hero's name and the killer as rival.
                    Assert.False(Directory.Exists(Path.Combine(WorldFolder(game), "Deadmans")));
                    string gazetteer = File.ReadAllText(Path.Combine(WorldFolder(game), world.ToLowerInvariant() + "_gazetteer.xml"));
                    Assert.Contains("<herodeaths>1</herodeaths>", gazetteer);
                    Assert.Contains("<name>Deadmans</name>", gazetteer);
                    Assert.Contains("<rival>Scrobold</rival>", gazetteer);

                    game.Frames(3);
                    // Box 0 of the death screen opens the death log; Close, passed to the log's
                    // Update, goes back to the death screen, where box 2 leads to the main menu.
                    ChooseOnDeathScreen(game, 0);
                    Assert.True(game.bDrawDeathLog);
                    game.Frames(3);
                    game.theInput.ExecutedActions.Add(ActionButton.Close);
                    game.theDeathLog.Update();
                    ChooseOnDeathScreen(game, 2);
                    Assert.True(game.bShowMainMenu);

                    game.Frames(2);
                    // Loading the slot whose hero is dead leads to name entry (MMS_EnterName),
                    // which is checked before MakeHero runs.
                    game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.load_game;
                    NewGame.Enter(game);
                    game.mainMenu.iMainMenuSelect = slot;
                    NewGame.Enter(game);
                    Assert.Equal(dmMainMenuInterface.MainMenuState.MMS_EnterName, game.mainMenu.eMainMenuState);
                    NewGame.MakeHero(game, "Nextmans");

                    // The new hero lives in the same world, the gazetteer still counts one death
                    // and marks Deadmans as not alive, and Nextmans gets its own folder and hero
                    // file.
                    Assert.False(game.bShowMainMenu);
                    Assert.Equal(world, game.strActiveWorldName);
                    Assert.Equal(1, dmGazetteer.numberOfHeroDeaths);
                    Assert.False(dmGazetteer.GetRecordOfPlayerCharacter("Deadmans", false).bIsAlive);
                    Assert.True(File.Exists(Path.Combine(WorldFolder(game), "Nextmans", "Nextmans_hero.xml")));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void AHeroRetiredToAdventureIsWrittenAndReadBackWithItsOwnStats()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Oldmans");
                    // The retired-adventurer copy is made from the hero before retiring and serves
                    // as the reference for the values read back.
                    dmRetiredDungeonmansMonster copy = (dmRetiredDungeonmansMonster)game.SpawnActorFromArchetype("default_retired_dungeonmans_adventurer");
                    copy.CopyFromHero(game.dungeonMans);
                    game.RetireCurrentHeroToBeAdventurer();

                    // Retiring removes the hero's folder, writes <name>_hero_retired.xml under
                    // wanderingheroes and marks the record alive_and_wandering.
                    Assert.False(Directory.Exists(Path.Combine(WorldFolder(game), "Oldmans")));
                    Assert.True(File.Exists(Path.Combine(WorldFolder(game), "wanderingheroes", "Oldmans_hero_retired.xml")));
                    Assert.Equal(HeroCareerStatus.alive_and_wandering, dmGazetteer.GetRecordOfPlayerCharacter("Oldmans", false).careerStatus);

                    // Read back by name; the level and the base stats for CharacterStat 0 to 3
                    // must match the copy.
                    dmRetiredDungeonmansMonster back = game.ReadRetiredDungeonmansAdventurerActor("Oldmans");
                    Assert.Equal("Oldmans", back.Name);
                    Assert.Equal(copy.iLevel, back.iLevel);
                    for (int i = 0; i < 4; i++)
                        Assert.Equal(copy.GetBaseStat((CharacterStat)i), back.GetBaseStat((CharacterStat)i));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
