/*
 * Saves a hero standing in a dungeon with a sword it picked up, then starts a second TestGame,
 * loads the slot, and checks that the name, level, position, XP, boss count and sword count came
 * back. Run pumps up to 600 frames until a condition holds. Step moves the hero through
 * UpdatePositionBasedOnPlayerInput and waits for the move to end. Values to compare are stored in
 * locals while the first game runs, so the second game can check them after the restart. The slot
 * is deleted in a finally block that covers both games.
 */
using System;
using System.Linq;
using Xunit;

namespace DungeonMans.Tests
{
    public class SaveLoadTests
    {
        const int slot = 6;

        static void Run(TestGame game, Func<bool> until)
        {
            for (int i = 0; i < 600 && !until(); i++)
                game.Frames(1);
        }

        /// <summary>Steps the hero by (dx, dy) as the movement keys do and waits for the step to end.</summary>
        static void Step(TestGame game, int dx, int dy)
        {
            // Calls the same movement routine the keys call, with the offset (dx, dy).
            game.dungeonMans.UpdatePositionBasedOnPlayerInput(dx, dy, game, false);
            Run(game, () => game.dungeonMans.DoneSmoothMoving());
            // Two extra frames let anything set off by the step, such as a pickup, happen before
            // the caller checks.
            game.Frames(2);
        }

        [Fact]
        public void AHeroSavedInADungeonIsContinuedAfterARestartWhereItStoodWithTheItemItPickedUp()
        {
            LocValue where;
            string level;
            int xpToNextLevel;
            int swords;
            try
            {
                using (TestGame game = TestGame.Start())
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Savemans");
                    game.theCurrentLevel.LeaveArea(game);
                    Run(game, () => game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode);

                    dmGateway dungeon = game.allActors.OfType<dmGateway>().First(g => g.areaGenerationData == "standard_dungeon_a");
                    // Stands one tile west of the gateway, so the step east lands on it.
                    game.TeleportHeroToLocation(new LocValue(dungeon.Location.X - 1, dungeon.Location.Y));
                    Step(game, 1, 0);
                    // Fakes the enter press for the next frame while the hero stands on the
                    // gateway.
                    game.bFakeUsingEnterAreaNextFrame = true;
                    Run(game, () => game.theCurrentLevel is dmDungeonLevel && !game.theRenderer.bFadeMode);

                    LocValue next = game.theCurrentLevel.FindClearSpaceAdjacentTo(game.dungeonMans.Location);
                    dmTreasure pile = (dmTreasure)game.SpawnActorFromArchetype("standard_treasure");
                    pile.AssignItem(game.SpawnItemFromArchetype("weapon_longsword"), next);
                    game.theCurrentLevel.AddObjectToTile(pile, next.X, next.Y);
                    swords = game.dungeonMans.GetInventoryList().Count(i => i.ArchetypeName == "weapon_longsword");
                    // The offset from the hero to the pile, so the step walks onto it and picks up
                    // the sword.
                    Step(game, next.X - game.dungeonMans.Location.X, next.Y - game.dungeonMans.Location.Y);
                    Assert.Equal(swords + 1, game.dungeonMans.GetInventoryList().Count(i => i.ArchetypeName == "weapon_longsword"));

                    // A value other than the default, so the assert after loading shows the field
                    // is saved.
                    game.dungeonMans.engagedWithBosses = 2;
                    game.SaveAllGameData();
                    where = game.dungeonMans.Location;
                    level = game.theCurrentLevel.saveName;
                    xpToNextLevel = game.dungeonMans.iXPToNextLevel;
                }

                using (TestGame game = TestGame.Start())
                {
                    NewGame.LoadGame(game, slot);

                    // If the load fell back to the main menu, the failure message shows its error
                    // text.
                    Assert.False(game.bShowMainMenu, game.mainMenu.strErrorText);
                    Assert.Equal("Savemans", game.dungeonMans.Name);
                    Assert.Equal(level, game.theCurrentLevel.saveName);
                    Assert.IsAssignableFrom<dmDungeonLevel>(game.theCurrentLevel);
                    Assert.Equal(where, game.dungeonMans.Location);
                    Assert.Equal(xpToNextLevel, game.dungeonMans.iXPToNextLevel);
                    Assert.Equal(2, game.dungeonMans.engagedWithBosses);
                    // The sword count must include the picked-up one after the reload.
                    Assert.Equal(swords + 1, game.dungeonMans.GetInventoryList().Count(i => i.ArchetypeName == "weapon_longsword"));
                    game.Frames(3);
                }
            }
            finally
            {
                NewGame.DeleteSlot(slot);
            }
        }
    }
}
