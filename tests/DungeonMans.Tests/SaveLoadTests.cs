using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;

namespace DungeonMans.Tests
{
    public class SaveLoadTests
    {
        const int slot = 8;
        readonly ITestOutputHelper output;
        public SaveLoadTests(ITestOutputHelper o) { output = o; }

        void Dump(TestGame game, string tag)
        {
            output.WriteLine(tag + ": menu " + game.bShowMainMenu + " state " + game.mainMenu.eMainMenuState + " phase " + game.gamePhase
                + " hero " + (game.dungeonMans == null ? "null" : game.dungeonMans.Name + " at " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y + " inv " + game.dungeonMans.GetInventoryList().Count)
                + " level " + (game.theCurrentLevel == null ? "null" : game.theCurrentLevel.saveName + " " + game.theCurrentLevel.GetType().Name) + " err " + game.mainMenu.strErrorText + " world " + game.strActiveWorldName + " ow " + (game.theWorld == null ? "" : game.theWorld.overworldName));
        }

        void Copy(string tag)
        {
            string src = dmUtilities.GetSaveDirectory(slot);
            string dst = "/tmp/saveload/scratch/" + tag + "/";
            if (Directory.Exists(dst)) Directory.Delete(dst, true);
            foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string t = dst + f.Substring(src.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
        }

        [Fact]
        public void Explore()
        {
            try
            {
                LocValue where; string level; int inv;
                using (TestGame game = TestGame.Start())
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Savemans");
                    Dump(game, "made");
                    game.theCurrentLevel.LeaveArea(game);
                    for (int i = 0; i < 600 && !(game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode); i++) game.Frames(1);
                    Dump(game, "overworld");
                    dmGateway dungeon = game.allActors.OfType<dmGateway>().First(g => g.areaGenerationData == "standard_dungeon_a");
                    game.TeleportHeroToLocation(new LocValue(dungeon.Location.X - 1, dungeon.Location.Y));
                    game.dungeonMans.UpdatePositionBasedOnPlayerInput(1, 0, game, false);
                    for (int i = 0; i < 100 && !game.dungeonMans.DoneSmoothMoving(); i++) game.Frames(1);
                    game.bFakeUsingEnterAreaNextFrame = true;
                    wgWorldData old = game.theCurrentLevel;
                    for (int i = 0; i < 600 && !(game.theCurrentLevel != old && !game.theRenderer.bFadeMode); i++) game.Frames(1);
                    Dump(game, "dungeon");
                    LocValue next = game.theCurrentLevel.FindClearSpaceAdjacentTo(game.dungeonMans.Location);
                    dmTreasure pile = (dmTreasure)game.SpawnActorFromArchetype("standard_treasure");
                    pile.AssignItem(game.SpawnItemFromArchetype("weapon_longsword"), next);
                    game.theCurrentLevel.AddObjectToTile(pile, next.X, next.Y);
                    game.dungeonMans.UpdatePositionBasedOnPlayerInput(next.X - game.dungeonMans.Location.X, next.Y - game.dungeonMans.Location.Y, game, false);
                    for (int i = 0; i < 100 && !game.dungeonMans.DoneSmoothMoving(); i++) game.Frames(1);
                    game.Frames(5);
                    Dump(game, "moved to " + next.X + "," + next.Y);
                    game.SaveAllGameData();
                    Copy("A");
                    where = game.dungeonMans.Location; level = game.theCurrentLevel.saveName; inv = game.dungeonMans.GetInventoryList().Count;
                    foreach (string f in Directory.GetFiles(dmUtilities.GetSaveDirectory(slot), "*", SearchOption.AllDirectories))
                        output.WriteLine(f);
                }
                using (TestGame game = TestGame.Start())
                {
                    game.Frames(2);
                    game.bNeedToShowWizardsHollowNotes = false;
                    game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.load_game;
                    NewGame.Press(game, ActionButton.Enter);
                    Dump(game, "load menu");
                    game.mainMenu.iMainMenuSelect = slot;
                    NewGame.Press(game, ActionButton.Enter);
                    game.mainMenu.fReadyToGoTimer = 0;
                    NewGame.Press(game, ActionButton.Wait);
                    Dump(game, "loaded");
                    Copy("B");

                    output.WriteLine("expected " + where.X + "," + where.Y + " " + level + " inv " + inv);
                }
            }
            finally
            {
                NewGame.DeleteSlot(slot);
            }
        }

        [Fact]
        public void ExploreDeath()
        {
            try
            {
                using (TestGame game = TestGame.Start())
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Deadmans");
                    Dump(game, "made");
                    Copy("D0");
                    dmActor killer = game.SpawnActorFromArchetype("scrobold");
                    game.dungeonMans.Died(killer);
                    Dump(game, "died");
                    Copy("D1");
                    foreach (string f in Directory.GetFiles(dmUtilities.GetSaveDirectory(slot), "*", SearchOption.AllDirectories))
                        output.WriteLine(f);
                    RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter("Deadmans", false);
                    output.WriteLine("deaths " + dmGazetteer.numberOfHeroDeaths + " rec " + (rec == null ? "null" : rec.bIsAlive + " " + rec.careerStatus + " " + rec.strEnemyRival + " " + rec.strDeathLocation));
                }
            }
            finally
            {
                NewGame.DeleteSlot(slot);
            }
        }

        [Fact]
        public void ExploreRetire()
        {
            try
            {
                using (TestGame game = TestGame.Start())
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Oldmans");
                    game.RetireCurrentHeroToBeAdventurer();
                    foreach (string f in Directory.GetFiles(dmUtilities.GetSaveDirectory(slot), "*", SearchOption.AllDirectories))
                        output.WriteLine(f);
                    Copy("R1");
                    RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter("Oldmans", false);
                    output.WriteLine("deaths " + dmGazetteer.numberOfHeroDeaths + " rec " + (rec == null ? "null" : rec.bIsAlive + " " + rec.careerStatus));
                    dmRetiredDungeonmansMonster back = game.ReadRetiredDungeonmansAdventurerActor("Oldmans");
                    output.WriteLine("back " + (back == null ? "null" : back.Name + " " + back.GetType().Name + " hp " + back.health + "/" + back.maxHealth));
                    typeof(dmGame).GetMethod("SaveRetiredDungeonmansAdventurerActor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(game, new object[] { back });
                    Copy("R2");
                }
            }
            finally
            {
                NewGame.DeleteSlot(slot);
            }
        }
    }
}
