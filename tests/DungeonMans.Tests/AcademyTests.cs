/*
 * Each test starts a real game with TestGame.Start, founds an academy and makes a hero in slot 8
 * through NewGame, and erases that slot in a finally block, so a failed assertion still leaves no
 * save behind. The hero's flags or inventory are then set by hand, and the NPC is reached with
 * Bump, which is what opens the dialog box or sets bArmoryMode. Only after that are answers fed
 * in, through ProcessDialogResponse or the Armory helper. dmArmory and dmGazetteer are used
 * through static members, so their state outlives one game and can carry into later tests.
 */
using System.Linq;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// The academy's headmaster and its armory, reached as the hero reaches them: by bumping the NPC, then
    /// answering the dialog or the armory menu through the handlers the input code calls.
    /// </summary>
    public class AcademyTests
    {
        /// <summary>
        /// Save slot used by every test in this class; HeroDeathTests uses 6 and NewGameTests uses
        /// 9, so DeleteSlot in one class never erases another class's save.
        /// </summary>
        const int slot = 8;

        [Fact]
        public void AnAcademyItemHandedToTheHeadmasterIsRecordedInTheGazetteer()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    // The hero starts in the academy, and Single below expects exactly one
                    // headmaster there.
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Relicmans");
                    dmHero hero = game.dungeonMans;
                    // Back from the overworld: the headmaster now asks what brings the hero back.
                    hero.bNeverLeftAcademy = false;
                    hero.bHeardIntroductoryTalk = true;
                    // One alchemy relic goes into the pack; the test expects handing it over to
                    // raise the ALCHEMIST unlock count to exactly 1 and to take the relic out of
                    // the inventory.
                    hero.GiveItemToCharacter(game.SpawnItemFromArchetype("academyitem_alchemy_01"), 1);

                    Bump(game, game.allActors.OfType<NPCAcademyHeadmaster>().Single());
                    // The response index belongs to the dialog built for a returning hero, so it
                    // depends on the two flags set above.
                    game.currentDialogBox.ProcessDialogResponse(2, game); // "I've brought some relics back"

                    Assert.Equal(1, dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST));
                    // A handed-over item may still be listed with bRemove set, so only a copy that
                    // is not flagged for removal fails this check.
                    Assert.DoesNotContain(hero.GetInventoryList(), i => i.ArchetypeName == "academyitem_alchemy_01" && !i.bRemove);

                    // The gazetteer is reloaded from disk and shows the same count, so the unlock
                    // was saved and not only held in memory.
                    Assert.True(game.LoadGazetteerData());
                    Assert.Equal(1, dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void TheArmoryMeltsGearIntoMetalAndRefusesAMeltOfNothing()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Smeltmans");
                    dmHero hero = game.dungeonMans;
                    // Everything not equipped is removed, so the first melt has nothing to offer;
                    // ToList copies the query before the loop removes items from the inventory.
                    foreach (dmItem carried in hero.GetInventoryList().Where(i => !i.bEquipped).ToList())
                    {
                        hero.RemoveItemFromInventory(carried, true);
                    }
                    // tinsteel holds currentMetal[0] before any melt and is the baseline for both
                    // checks below.
                    int tinsteel = dmArmory.currentMetal[0];

                    Bump(game, game.allActors.OfType<NPCAcademyCheater>().Single());
                    Assert.True(game.bArmoryMode);
                    Armory(game, 0, ActionButton.Enter); // Melt
                    Armory(game, 0, ActionButton.Enter); // unlocked plain gear: nothing carried
                    Armory(game, 0, ActionButton.Enter); // confirm
                    // Melting nothing leaves the menu on choose_melt and adds no metal.
                    Assert.Equal(dmArmory.ArmoryMenuState.choose_melt, dmArmory.menuState);
                    Assert.Equal(tinsteel, dmArmory.currentMetal[0]);

                    // With the menu still on the melt list, one longsword is given; the two Enters
                    // pick row 0, the sword, and confirm the melt.
                    dmItem sword = game.SpawnItemFromArchetype("weapon_longsword");
                    hero.GiveItemToCharacter(sword, 1);
                    Armory(game, 0, ActionButton.Enter);
                    Armory(game, 0, ActionButton.Enter);

                    // A finished melt returns to the main menu; one longsword is expected to add 2
                    // to currentMetal[0], and the sword leaves the inventory.
                    Assert.Equal(dmArmory.ArmoryMenuState.main, dmArmory.menuState);
                    Assert.Equal(tinsteel + 2, dmArmory.currentMetal[0]);
                    Assert.DoesNotContain(sword, hero.GetInventoryList());
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void TheBlueprintChosenUnderTheBowFilterIsTheBowShownOnItsRow()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Planmans");
                    // The longsword's name comes first alphabetically, so finding the shortbow
                    // chosen from row 0 shows the pick was taken from the filtered rows.
                    dmArmory.AddBlueprintData(Blueprint(game, "weapon_longsword", "A Longsword"));
                    dmArmory.AddBlueprintData(Blueprint(game, "weapon_shortbow", "B Shortbow"));

                    Bump(game, game.allActors.OfType<NPCAcademyCheater>().Single());
                    game.Frames(1);
                    Armory(game, 4, ActionButton.Enter); // learn new gear
                    // Column 1 holds the filters; filterSelectedIdx is set to the Bow flag's
                    // position in sortFilters before Enter chooses it.
                    dmArmory.iColumnIdx = 1;
                    dmArmory.filterSelectedIdx = dmArmory.sortFilters.IndexOf(dmArmory.ArmorBlueprintFilterFlags._Bow);
                    Armory(game, 0, ActionButton.Enter); // the Bow filter
                    game.Frames(1);
                    // Back in column 0, the blueprint list, Enter picks the first row shown under
                    // the filter.
                    dmArmory.iColumnIdx = 0;
                    Armory(game, 0, ActionButton.Enter); // the first row shown

                    Assert.Equal(dmArmory.ArmoryMenuState.craft_item_mode, dmArmory.menuState);
                    // craft_item_mode with a blueprint for weapon_shortbow means the pick followed
                    // the filtered row, not the unfiltered list that the longsword heads.
                    Assert.Equal("weapon_shortbow", dmArmory.selectedBlueprint.strBaseGearRequired);
                }
                finally
                {
                    // This runs even when an assertion fails, so the sort flag chosen in this test
                    // does not stay set on the static dmArmory.
                    dmArmory.ToggleBlueprintSortFlag(0);
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void TheHalloweenGhostRemindsAHeroWhoMetItBeforeAndLeaves()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Spookmans");
                    dmHero hero = game.dungeonMans;
                    // Back from the overworld, having met the ghost in the academy before.
                    hero.bNeverLeftAcademy = false;
                    // Records an earlier meeting with the ghost; the dialog then opens with the
                    // greeting checked below.
                    hero.SetScriptVar_Old("has_visited_horseless_headsman", "yes");
                    // The cast holds because MakeHero leaves the hero standing in the academy, as
                    // NewGameTests asserts.
                    dmAcademy academy = (dmAcademy)game.theCurrentLevel;
                    // The ghost appears next to the hero; Bump may reuse the hero's own tile,
                    // since it ignores the hero when deciding whether a tile is free.
                    dmTownsmans ghost = academy.SpawnTownsmans(academy.FindClearSpaceAdjacentTo(hero.Location), "npc_horseless_headsmans_ghost");

                    Bump(game, ghost);
                    Assert.NotNull(game.currentDialogBox);
                    Assert.Same(ghost, game.currentDialogBox.dialogInstigator);
                    Assert.StartsWith("Hello again!", game.currentDialogBox.strDialogText);
                    game.currentDialogBox.ProcessDialogResponse(2, game); // "Won't be long before I crush you too!"

                    // Answer 2 makes the ghost leave, which shows up as its bRemove flag.
                    Assert.True(ghost.bRemove);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        /// <summary>
        /// Builds a blueprint in memory: GenerateBrandNewBlueprintData(1) fills it first, then the
        /// base gear, the display name and the itemInfoFlags copied from the base gear's archetype
        /// are written over it, so a shortbow blueprint carries the shortbow's flags.
        /// </summary>
        static dmBlueprintData Blueprint(TestGame game, string baseGear, string name)
        {
            dmBlueprintData blueprint = new dmBlueprintData();
            blueprint.GenerateBrandNewBlueprintData(1);
            blueprint.strBaseGearRequired = baseGear;
            blueprint.strNameOfCraftedItem = name;
            blueprint.itemInfoFlags = game.GetItemArchetype(baseGear).itemInfoFlags;
            return blueprint;
        }

        /// <summary>Stands the hero on a free tile beside the actor and steps into it.</summary>
        static void Bump(TestGame game, dmActor actor)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    // The tile checked is the actor's position minus (dx, dy), so a step of (dx,
                    // dy) from it lands on the actor: for dx = -1, dy = 0 the hero stands one tile
                    // right of the actor and steps left.
                    WorldTile tile = game.theCurrentLevel.GetTile(actor.Location.X - dx, actor.Location.Y - dy);
                    // Skips the actor's own tile, tiles off the map (null), tiles that are not
                    // floor and tiles holding anything other than the hero.
                    if ((dx == 0 && dy == 0) || tile == null || !tile.IsFloor() || tile.ContainedObjects().Any(o => o != game.dungeonMans))
                    {
                        continue;
                    }
                    // The hero is teleported first and then moved by (dx, dy) through the player
                    // input method, so the bump runs through the same code a key press does.
                    game.TeleportHeroToLocation(tile.Location);
                    game.dungeonMans.UpdatePositionBasedOnPlayerInput(dx, dy, game, false);
                    return;
                }
            }
            // Reached only when all eight neighbouring tiles were rejected.
            Assert.Fail("nowhere to stand beside " + actor.Name);
        }

        /// <summary>
        /// Feeds one action to the armory as the input code would: the row goes into iSelectedIdx
        /// before the handler runs, and ExecutedActions is cleared before and after, so no action
        /// leaks into the next call.
        /// </summary>
        static void Armory(TestGame game, int row, ActionButton action)
        {
            dmArmory.iSelectedIdx = row;
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(action);
            dmArmory.HandleArmoryInput();
            game.theInput.ExecutedActions.Clear();
        }
    }
}
