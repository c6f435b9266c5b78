/*
 * Plays a hero through dungeons turn by turn and checks movement, melee, loot pickup, renown,
 * shield-bash knockback and the floor order of the endless dungeon. DungeonPlay wraps the input
 * paths. Until pumps frames until a condition holds or a frame cap is reached, HerosTurn waits
 * until the hero can act, Step queues a direction between two such waits, and StepOnto teleports
 * the hero beside a tile before stepping. The tests spawn monsters with SpawnActorFromArchetype,
 * set their Location and add them to the tile, then delete their save slot. Where a test changes
 * the static dmFiniteDungeon fields, it also resets them.
 */
using System;
using System.Linq;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Plays turns the way the input code does: a direction goes into theInput.MovementQueue (what
    /// CheckControllerInputForGame fills from the keys), a dialog answer goes to ProcessDialogResponse (what
    /// the dialog keys call), and entering a gateway sets bFakeUsingEnterAreaNextFrame, the press the enter
    /// code reads alongside the enter keys.
    /// </summary>
    public static class DungeonPlay
    {
        /// <summary>
        /// Parallel arrays: index d pairs a button with its x and y offsets. For example, d = 2 is
        /// Down with (0, +1), so y grows downwards.
        /// </summary>
        static readonly ActionButton[] directions = { ActionButton.Right, ActionButton.Left, ActionButton.Down, ActionButton.Up };
        static readonly int[] dx = { 1, -1, 0, 0 };
        static readonly int[] dy = { 0, 0, 1, -1 };

        /// <summary>
        /// Checks done before each frame and stops at maxFrames without throwing if done never
        /// holds, so the caller's asserts are what catch a timeout.
        /// </summary>
        public static void Until(TestGame game, Func<bool> done, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
                game.Frames(1);
        }

        public static void HerosTurn(TestGame game)
        {
            // Every condition must hold at once: the hero-action phase, at least 100 AP, smooth
            // movement finished, and no delaying events or coroutines.
            Until(game, () => game.gamePhase == GameTurnPhase.WaitForHeroAction && game.dungeonMans.iCurrentAP >= 100 && game.dungeonMans.DoneSmoothMoving()
                && game.NoDelayingEventsOrCoroutines()); // else the game drops the queued step
        }

        public static void Step(TestGame game, ActionButton direction)
        {
            // Waiting first makes sure the hero's turn reads the queued direction.
            HerosTurn(game);
            AnswerDialogs(game); // an open dialog would swallow the step
            game.theInput.MovementQueue.Enqueue(direction);
            // One frame lets the input code take the direction off the queue. The second wait lets
            // the move, and any turns it sets off, finish before the caller goes on.
            game.Frames(1);
            HerosTurn(game);
        }

        public static void AnswerDialogs(TestGame game)
        {
            Until(game, () => game.gamePhase == GameTurnPhase.WaitForHeroAction);
            // Answers option 0 up to 20 times, for dialogs that open one after another. Two frames
            // per answer let the next dialog appear before bDialogBoxMode is read again.
            for (int i = 0; i < 20 && game.bDialogBoxMode; i++)
            {
                game.currentDialogBox.ProcessDialogResponse(0, game);
                game.Frames(2);
            }
        }

        /// <summary>
        /// Tries right, left, down and up in that order and returns the first tile that exists, is
        /// not a wall and is empty, along with the button that walks there. If no side qualifies,
        /// it returns null and NoAction.
        /// </summary>
        public static WorldTile FreeNeighbour(TestGame game, LocValue from, out ActionButton direction)
        {
            for (int d = 0; d < 4; d++)
            {
                WorldTile tile = game.theCurrentLevel.GetTile(from.X + dx[d], from.Y + dy[d]);
                if (tile != null && !tile.IsWall() && tile.IsEmpty())
                {
                    direction = directions[d];
                    return tile;
                }
            }
            direction = ActionButton.NoAction;
            return null;
        }

        /// <summary>Stands the hero next to the tile and steps onto it, which touches what lies there.</summary>
        public static void StepOnto(TestGame game, LocValue target)
        {
            for (int d = 0; d < 4; d++)
            {
                // from is the tile a step in direction d starts on to reach target. For example,
                // for Right (dx 1) it is the tile at target.X - 1 on the same row.
                WorldTile from = game.theCurrentLevel.GetTile(target.X - dx[d], target.Y - dy[d]);
                // A starting tile that blocks entry or holds a creature other than the hero is
                // skipped, because the teleport would put the hero on top of it.
                if (from == null || from.IsWall() || from.ContainedObjects().Any(o => o.bBlockTileEntry || o is dmCreature && o != game.dungeonMans))
                    continue;
                game.TeleportHeroToLocation(from.Location);
                Step(game, directions[d]);
                if (game.bDialogBoxMode && game.dungeonMans.Location == from.Location)
                    Step(game, directions[d]); // a dialog that opened as the hero came swallowed the step
                // Returns after the first usable side. If no side is usable, the hero is not
                // moved.
                return;
            }
        }

        public static void Enter(TestGame game)
        {
            wgWorldData before = game.theCurrentLevel;
            game.bFakeUsingEnterAreaNextFrame = true;
            // Returns once a dialog is open, which the caller answers, or once a different level
            // is current and waiting for the hero's action.
            Until(game, () => game.bDialogBoxMode || game.theCurrentLevel != before && game.gamePhase == GameTurnPhase.WaitForHeroAction);
        }

        public static dmGateway StairsDown(TestGame game)
        {
            // Takes the first stairs down. The cast throws if the current level is not a
            // dmDungeonLevel.
            return ((dmDungeonLevel)game.theCurrentLevel).stairsDown[0];
        }
    }

    public class DungeonTests
    {
        /// <summary>
        /// Save slot 3, the same one EndlessDungeonTests uses. Each test deletes it in its finally
        /// block.
        /// </summary>
        const int slot = 3;

        [Fact]
        public void AHeroEntersADungeonFromTheOverworldMovesAndHitsAMonster()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Delver");
                    DungeonPlay.AnswerDialogs(game);
                    // Leaving the academy leads to the overworld, where the dungeon gateways
                    // stand, as the Until on the next line waits for.
                    game.theCurrentLevel.LeaveArea(game);
                    DungeonPlay.Until(game, () => game.theCurrentLevel == game.theWorld && game.gamePhase == GameTurnPhase.WaitForHeroAction);
                    dmHero hero = game.dungeonMans;
                    // Only gateways whose worldArchetypeToLoad starts with dmDungeonLevel count.
                    // The nearest one by flat tile distance is chosen.
                    dmGateway dungeon = game.allActors.OfType<dmGateway>()
                        .Where(g => g.worldArchetypeToLoad != null && g.worldArchetypeToLoad.StartsWith("dmDungeonLevel"))
                        .OrderBy(g => g.Location.FlatTileDistanceFrom(hero.Location)).First();

                    DungeonPlay.StepOnto(game, dungeon.Location);
                    DungeonPlay.Enter(game);

                    Assert.IsAssignableFrom<dmDungeonLevel>(game.theCurrentLevel);
                    // Entering from the overworld puts the hero on floor 1.
                    Assert.Equal(1, hero.iCurrentFloor);

                    LocValue start = hero.Location;
                    WorldTile free = DungeonPlay.FreeNeighbour(game, start, out ActionButton toward);
                    DungeonPlay.Step(game, toward);

                    Assert.Equal(free.Location, hero.Location);

                    WorldTile next = DungeonPlay.FreeNeighbour(game, hero.Location, out toward);
                    dmMonster monster = (dmMonster)game.SpawnActorFromArchetype("scrobold");
                    monster.Location = next.Location;
                    // The monster's Location and the tile's object list both get the same spot.
                    game.theCurrentLevel.AddObjectToTile(monster, next.Location.X, next.Location.Y);
                    int health = monster.health;
                    // Stepping toward an occupied tile attacks it. The two asserts check that the
                    // monster lost health and that the hero stayed where it was.
                    DungeonPlay.Step(game, toward);

                    Assert.True(monster.health < health, "the monster took no damage");
                    Assert.Equal(free.Location, hero.Location);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void APotionStackAKilledMonsterDropsIsPickedUpWhole()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    dmHero hero = HeroInput.StartPlaying(game, slot, "Looter");
                    hero.AddItemToInventoryList(game.SpawnItemFromArchetype("potion_health_small"));
                    // The count is read after the extra potion is added, so the final assert
                    // measures only what the drop brings.
                    int held = hero.GetItemInInventoryOfThisArchetype("potion_health_small").GetBulkCount();
                    // In the yard, away from the headmaster beside the hero, so the stack can't land under him.
                    game.TeleportHeroToLocation(new LocValue(89, 178));
                    // Frozen monsters stay put, so the scrobold is still beside the hero when it
                    // is attacked.
                    game.ParseConsoleCommand("freezemonsters");

                    WorldTile next = DungeonPlay.FreeNeighbour(game, hero.Location, out _);
                    dmMonster monster = (dmMonster)game.SpawnActorFromArchetype("scrobold");
                    monster.Location = next.Location;
                    game.theCurrentLevel.AddObjectToTile(monster, next.Location.X, next.Location.Y);
                    dmItem potions = game.SpawnItemFromArchetype("potion_health_small");
                    // The final assert expects this stack to add 3 to the hero's count once picked
                    // up.
                    potions.ChangeBulkCount(2);
                    monster.AddItemToInventoryList(potions);
                    // With health at 1, any hit that lands kills it.
                    monster.health = 1;
                    monster.strTreasureDropRolls = "0"; // no random loot, which may be one more such potion
                    // Keeps attacking, up to 20 tries, until health reaches 0, in case an attack
                    // does not kill it.
                    for (int i = 0; i < 20 && monster.health > 0; i++)
                        DungeonPlay.StepOnto(game, monster.Location);
                    // The stack may be tossed onto the hero's own tile, which picks it up at once.
                    dmTreasure pile = null;
                    // Stops once the treasure holding this very item appears, or once the hero's
                    // count rises because the stack landed on the hero's tile.
                    DungeonPlay.Until(game, () => (pile = game.allActors.OfType<dmTreasure>().FirstOrDefault(t => t.containedItem == potions)) != null
                        || hero.GetItemInInventoryOfThisArchetype("potion_health_small").GetBulkCount() > held);
                    DungeonPlay.AnswerDialogs(game);
                    // A pile on the map still has to be walked onto. If the hero already picked it
                    // up, pile stays null.
                    if (pile != null)
                        DungeonPlay.StepOnto(game, pile.Location);

                    Assert.Equal(held + 3, hero.GetItemInInventoryOfThisArchetype("potion_health_small").GetBulkCount());
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void AnOmegaChampionKilledGivesTheRenownedSword30Renown()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    dmHero hero = HeroInput.StartPlaying(game, slot, "Renowner");
                    // The cast assumes the starting right-hand item is an equippable weapon that
                    // carries renown.
                    dmEquippable sword = (dmEquippable)hero.GetItemForSlot(ESlot.ES_RightHand);
                    sword.RenownRankUp();
                    sword.RenownRankUp(); // rank 2: the next rank needs 60, more than one kill gives
                    WorldTile next = DungeonPlay.FreeNeighbour(game, hero.Location, out _);
                    dmMonster monster = (dmMonster)game.SpawnActorFromArchetype("scrobold");
                    monster.Location = next.Location;
                    game.theCurrentLevel.AddObjectToTile(monster, next.Location.X, next.Location.Y);
                    // Promotion happens after the monster is placed on the tile. The level is
                    // passed in by casting the current level.
                    monster.PromoteToOmegaChampion(game, false, 0, (dmDungeonLevel)game.theCurrentLevel);
                    monster.health = 1;
                    for (int i = 0; i < 20 && monster.health > 0; i++)
                    {
                        DungeonPlay.StepOnto(game, monster.Location);
                        DungeonPlay.AnswerDialogs(game); // the omega champion greets the hero that sees it
                    }

                    // Allows 1200 frames, double the default, for the monster to be marked
                    // bRemove.
                    DungeonPlay.Until(game, () => monster.bRemove, 1200); // after its death cinema
                    // Because one kill cannot reach the next rank, CurrentRenownXp keeps the full
                    // award: 30.
                    Assert.Equal(30, sword.CurrentRenownXp);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void AFoeKnockedBackByShieldBashLandsSeenAndFree()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Basher");
                    DungeonPlay.AnswerDialogs(game);
                    DungeonPlay.HerosTurn(game);
                    dmHero hero = game.dungeonMans;
                    // The perk is added before PrepareSpecialAttack, and the assert after that
                    // call checks that sp_shield_bash was chambered.
                    game.ParseConsoleCommand("addperk perk_mastery_shieldcraft_1");
                    game.ParseConsoleCommand("wargod");

                    WorldTile next = DungeonPlay.FreeNeighbour(game, hero.Location, out _);
                    dmMonster monster = (dmMonster)game.SpawnActorFromArchetype("scrobold_berserker");
                    monster.Location = next.Location;
                    game.theCurrentLevel.AddObjectToTile(monster, next.Location.X, next.Location.Y);
                    hero.PrepareSpecialAttack(game, "sp_shield_bash");
                    Assert.Equal("sp_shield_bash", hero.chamberedSpecialPower.ArchetypeName);
                    // Targets the monster with the chambered power, from which the knockback
                    // follows.
                    hero.ProcessSelectedActor(monster, monster.Location, game);
                    DungeonPlay.HerosTurn(game);

                    // The foe started on the tile next to the hero, so a distance of 2 means it
                    // was pushed back one tile.
                    Assert.Equal(2, monster.Location.FlatTileDistanceFrom(hero.Location));
                    // The knocked-back foe must appear in its new tile's object list, be drawn, be
                    // out of forced movement and not be held by another object.
                    Assert.Contains(monster, game.theCurrentLevel.GetTile(monster.Location).ContainedObjects());
                    Assert.False(monster.bDontDrawMe, "the foe stays hidden");
                    Assert.False(monster.bInForcedMovement, "the foe stays in forced movement");
                    Assert.Null(monster.objectConsumingMe);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }

    public class EndlessDungeonTests
    {
        const int slot = 3;

        [Fact]
        public void TheGatewayLeadsFloorByFloorToThePitStopOnTheSixth()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Delver");
                    DungeonPlay.AnswerDialogs(game);
                    dmHero hero = game.dungeonMans;
                    wgWorldData academy = game.theCurrentLevel;
                    // The gateway is spawned on a clear tile next to the hero, so StepOnto can
                    // walk onto it.
                    LocValue spot = game.theCurrentLevel.FindClearSpaceAdjacentTo(hero.Location, false, true);
                    dmGateway gateway = (dmGateway)game.SpawnActorFromArchetype("gateway_to_finite_dungeon");
                    game.theCurrentLevel.AddObjectToTile(gateway, spot.X, spot.Y);

                    DungeonPlay.StepOnto(game, spot);
                    DungeonPlay.Enter(game);
                    Assert.Equal(HeroDialogReason.HERODR_EnterFiniteDungeon, hero.dialogReason);
                    // Answers option 0, after which the level is expected to change away from the
                    // academy.
                    game.currentDialogBox.ProcessDialogResponse(0, game);
                    DungeonPlay.Until(game, () => game.theCurrentLevel != academy && game.gamePhase == GameTurnPhase.WaitForHeroAction);

                    Assert.True(dmFiniteDungeon.bInfiniteDungeonMode);
                    Assert.Equal(1, dmFiniteDungeon.iDungeonFloor);
                    // Otherwise a monster could step onto the stairs and stop StepOnto from
                    // reaching them.
                    game.ParseConsoleCommand("freezemonsters"); // none walks onto the stairs

                    DungeonPlay.StepOnto(game, DungeonPlay.StairsDown(game).Location);
                    DungeonPlay.Enter(game);
                    // Going down the stairs advances the static floor counter from 1 to 2.
                    Assert.Equal(2, dmFiniteDungeon.iDungeonFloor);

                    // As the console's "finitedungeon 5" sets it: the floor left behind is the fifth, the boss floor.
                    dmFiniteDungeon.iDungeonFloor = 5;
                    LocValue stairs = DungeonPlay.StairsDown(game).Location;
                    DungeonPlay.StepOnto(game, stairs);
                    Assert.Equal(stairs, hero.Location);
                    DungeonPlay.Enter(game);
                    // If a dialog opened, the failure message shows its text.
                    Assert.False(game.bDialogBoxMode, game.bDialogBoxMode ? game.currentDialogBox.strDialogText : "");

                    Assert.Equal(6, dmFiniteDungeon.iDungeonFloor);
                    Assert.IsType<dmAcademyPitstop>(game.theCurrentLevel);
                    // The pit stop is expected to place the hero at (25, 25).
                    Assert.Equal(new LocValue(25, 25), hero.Location);
                }
                finally
                {
                    // These static fields outlive the TestGame, so they are reset for the tests
                    // that run after this one.
                    dmFiniteDungeon.bInfiniteDungeonMode = false;
                    dmFiniteDungeon.iDungeonFloor = 0;
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void TheFifthFloorOfEachSixIsABossFloorAndTheSixthThePitStop()
        {
            using (TestGame game = TestGame.Start())
            {
                // Starts from 0, so the first AdvanceDungeonFloorAndGetType gives floor 1.
                dmFiniteDungeon.iDungeonFloor = 0;
                for (int floor = 1; floor <= 12; floor++)
                {
                    dmDungeonData data = (dmDungeonData)game.GetNewGenerationDataArchetype(dmFiniteDungeon.AdvanceDungeonFloorAndGetType());
                    // Floors 6 and 12 must be pit stops and floors 5 and 11 boss floors. For
                    // example, floor 11 gives 11 % 6 = 5, so it is a boss floor and not a pit
                    // stop.
                    Assert.Equal(floor % 6 == 0, data.worldArchetype == "dmAcademyPitstop");
                    Assert.Equal(floor % 6 == 5, data.worldArchetype == "dmDungeonLevel_FiniteBossFloor");
                }
                dmFiniteDungeon.iDungeonFloor = 0;
            }
        }
    }
}
