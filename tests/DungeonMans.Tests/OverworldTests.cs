/*
 * Drives the hero across the overworld from test code: leaving the academy, stepping onto a
 * gateway from a neighbouring tile and pressing the enter-area action. Press puts one action into
 * theInput.ExecutedActions and calls dmGame's private controller input method by reflection, so
 * moves and area changes go through the same handler the game's update uses. FramesUntil is the
 * shared waiting loop after each step. The test chains these into a round trip into a dungeon and
 * back to its door, checking the gazetteer entry on the way.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Walking the overworld as the hero does: the academy's exit, a step onto a gateway and the enter key,
    /// each through the input handler the game's update calls.
    /// </summary>
    public static class Overworld
    {
        /// <summary>Leaves the academy as its exit dialog's "yes" does and waits until the overworld is up.</summary>
        public static void LeaveAcademy(TestGame game)
        {
            // The area switch finishes over later frames, so nothing may read theWorld until the
            // wait below ends.
            game.theCurrentLevel.LeaveArea(game);
            FramesUntil(game, () => game.theCurrentLevel == game.theWorld);
        }

        /// <summary>
        /// Indexed [dx + 1, dy + 1]: dx picks the row and dy the column, so dx 1, dy 0 gives
        /// steps[2,1], Right.
        /// </summary>
        static readonly ActionButton[,] steps = {
            { ActionButton.UpLeft, ActionButton.Left, ActionButton.DownLeft },
            { ActionButton.Up, ActionButton.Wait, ActionButton.Down },
            { ActionButton.UpRight, ActionButton.Right, ActionButton.DownRight } };

        /// <summary>Steps onto the gateway from a free tile beside it, presses the enter key and waits for the new area.</summary>
        public static void EnterGateway(TestGame game, dmGateway gateway)
        {
            WorldTile beside = null;
            int dx = 0, dy = 0;
            // Tries the nine offsets in order, i = 0 giving (-1,-1) and i = 5 giving (1,0); once a
            // tile is found the loop stops, so dx and dy keep that tile's offset.
            for (int i = 0; i < 9 && beside == null; i++)
            {
                dx = i % 3 - 1;
                dy = i / 3 - 1;
                // The candidate is the gateway minus the offset, so a step of (dx, dy) from it
                // lands on the gateway; i = 5 takes the tile left of it and steps Right.
                WorldTile tile = game.theCurrentLevel.GetTile(gateway.Location.X - dx, gateway.Location.Y - dy);
                if ((dx != 0 || dy != 0) && tile != null && !tile.IsWall() && !tile.bClipped && !tile.ContainedObjects().Any(o => o.bBlockTileEntry)
                    && game.theCurrentLevel.CheckPotentialHeroPosition(tile.Location.X, tile.Location.Y, game))
                {
                    beside = tile;
                }
            }
            Assert.NotNull(beside);
            game.TeleportHeroToLocation(beside.Location);
            Press(game, steps[dx + 1, dy + 1]);
            // Enter is pressed only once the hero stands on the gateway at rest with action
            // points.
            FramesUntil(game, () => game.dungeonMans.Location == gateway.Location && game.dungeonMans.DoneSmoothMoving() && game.dungeonMans.iCurrentAP > 0);
            // Remembered so the wait ends on any change of level, whichever area the gateway
            // loads.
            wgWorldData from = game.theCurrentLevel;
            Press(game, ActionButton.EnterArea);
            FramesUntil(game, () => game.theCurrentLevel != from);
        }

        /// <summary>Runs the game's input handler for one frame with this action executed.</summary>
        public static void Press(TestGame game, ActionButton action)
        {
            // Cleared before and after, so the list holds only this action for the single handler
            // call.
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(action);
            typeof(dmGame).GetMethod("CheckControllerInputForGame", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(game, new object[] { PlayerIndex.One, new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)) });
            game.theInput.ExecutedActions.Clear();
        }

        /// <summary>Steps frames until the condition holds and no fade is running.</summary>
        public static void FramesUntil(TestGame game, Func<bool> done)
        {
            // At most 1000 frames, 16 seconds of game time. A running fade keeps the loop going,
            // but the assert checks only the condition.
            for (int i = 0; i < 1000 && !(done() && !game.theRenderer.bFadeMode); i++)
            {
                game.Frames(1);
            }
            Assert.True(done(), "hero at " + game.dungeonMans.Location + " in " + game.theCurrentLevel.levelName + ", moving " + !game.dungeonMans.DoneSmoothMoving() + ", fade " + game.theRenderer.bFadeMode + ", phase " + game.gamePhase);
        }
    }

    public class OverworldTests
    {
        const int slot = 4;

        [Fact]
        public void AHeroWalksIntoADungeonThatTheGazetteerRecordsAndBackOut()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Walkmans");
                    Overworld.LeaveAcademy(game);
                    dmGateway dungeon = game.allActors.OfType<dmGateway>().First(g => g.areaGenerationData == "standard_dungeon_a");
                    LocValue door = dungeon.Location;
                    // Taken before the visit; the checks after entering expect the visit to show
                    // on this entry.
                    GazetteerLocationEntry entry = dmGazetteer.GetLocationEntry(dungeon.locationDataID);

                    Overworld.EnterGateway(game, dungeon);

                    Assert.IsAssignableFrom<dmDungeonLevel>(game.theCurrentLevel);
                    Assert.Equal(entry.strLocationName, game.theCurrentLevel.levelName);
                    Assert.Equal(LocationStatus.visited, entry.status);
                    Assert.True(entry.bVisitedByHero);

                    Overworld.EnterGateway(game, game.allActors.OfType<dmGateway>().First(g => g.bSendToOverworld));

                    Assert.Same(game.theWorld, game.theCurrentLevel);
                    Assert.Equal(door, game.dungeonMans.Location);
                    // The window's corner is 5 less than the door in both coordinates, so a door
                    // at (40, 30) gives a 10 by 10 area from (35, 25).
                    Assert.Contains(entry, dmGazetteer.GetKnownLocationsOnOverworldMap(door.X - 5, door.Y - 5, 10, 10, door));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
