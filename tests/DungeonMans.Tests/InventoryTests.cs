/*
 * Checks the inventory panel, paper doll and context menu by feeding actions into the same
 * handlers the input code calls. HeroInput.StartPlaying makes a hero and waits for the hero's
 * turn, Press runs one pass of the private input routing through reflection, and EnterOnItem
 * selects an item by its index in displayInventoryList and sends Enter. Press clears
 * ExecutedActions and KeyPressedList before and after its call, so no press carries over into
 * later frames. Each test uses save slot 5 and deletes it in a finally block.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Playing a new hero through the handlers the input code calls.
    /// </summary>
    public static class HeroInput
    {
        /// <summary>A new hero in a new academy, with the opening fade over and the headmaster's welcome closed.</summary>
        public static dmHero StartPlaying(TestGame game, int slot, string heroName)
        {
            NewGame.FoundAcademyAndMakeHero(game, slot, heroName);
            // Waits at most 1000 frames for the hero's turn. Dialogs are closed and the hero is
            // returned either way.
            for (int f = 0; f < 1000 && game.gamePhase != GameTurnPhase.WaitForHeroAction; f++)
                game.Frames(1);
            game.TurnOffAllDialogModes();
            return game.dungeonMans;
        }

        /// <summary>One frame of the game's input routing with this action (and these keys) pressed.</summary>
        public static void Press(TestGame game, ActionButton? action, params Keys[] keys)
        {
            game.theInput.ExecutedActions.Clear();
            if (action != null)
                game.theInput.ExecutedActions.Add(action.Value);
            game.theInput.KeyPressedList.Clear();
            game.theInput.KeyPressedList.AddRange(keys);
            // Reflection is used because CheckControllerInputForGame is not public. Each call
            // passes a fixed GameTime of 100 s total with a 16 ms step.
            typeof(dmGame).GetMethod("CheckControllerInputForGame", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(game, new object[] { PlayerIndex.One, new GameTime(TimeSpan.FromSeconds(100), TimeSpan.FromMilliseconds(16)) });
            game.theInput.ExecutedActions.Clear();
            game.theInput.KeyPressedList.Clear();
        }

        /// <summary>Selects the item in the open inventory list and presses Enter on it.</summary>
        public static void EnterOnItem(TestGame game, dmItem item)
        {
            // FindIndex gives -1 if the item is not in the displayed list.
            game.iCymeroInvItemIdx = game.displayInventoryList.FindIndex(h => h.myItem == item);
            game.theInput.ExecutedActions.Add(ActionButton.Enter);
            game.HandleCymeroInventoryInput(null);
            game.theInput.ExecutedActions.Clear();
        }
    }

    /// <summary>
    /// The hero's inventory panel, paper doll and context menu.
    /// </summary>
    public class InventoryTests
    {
        const int slot = 5;

        [Fact]
        public void TheSwordTakenOffAndPutBackOnChangesTheDamageOnTheCharacterSheet()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    dmHero hero = HeroInput.StartPlaying(game, slot, "Swordmans");
                    dmItem sword = hero.GetItemForSlot(ESlot.ES_RightHand);
                    Assert.Equal("weapon_longsword", sword.ArchetypeName);
                    int swordDamage = hero.GetBattleData().iMainHandAverageDamage;

                    game.OpenInventoryPanel();
                    game.SetFocusToPaperDoll();
                    // Points the doll cursor at the right-hand slot. Enter there takes the sword
                    // off, as the next asserts check.
                    game.theRenderer.currentDollPosition = game.theRenderer.dollPositions[(int)ESlot.ES_RightHand];
                    game.theInput.ExecutedActions.Add(ActionButton.Enter);
                    game.HandleCymeroInventoryInput(null);
                    game.theInput.ExecutedActions.Clear();

                    // An empty hand holds a dmFist, which deals less average damage than the
                    // sword.
                    Assert.IsType<dmFist>(hero.GetItemForSlot(ESlot.ES_RightHand));
                    Assert.True(hero.GetBattleData().iMainHandAverageDamage < swordDamage);

                    game.SetFocusToInventoryPanel();
                    HeroInput.EnterOnItem(game, sword);

                    Assert.Same(sword, hero.GetItemForSlot(ESlot.ES_RightHand));
                    // Putting the same sword back restores the exact damage figure.
                    Assert.Equal(swordDamage, hero.GetBattleData().iMainHandAverageDamage);

                    hero.proficientEquippableTypes |= 4096ul;  // the off-hand (dual-wield) proficiency
                    // With the flag set, the sword must not be barred from the left-hand slot.
                    Assert.False(sword.SpecialDisallowFromInventoryList((int)ESlot.ES_LeftHand, hero));
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void UpAtTheTopOfTheListThenAPowerHotkeySetsNoHotkeyAndDoesNotCrash()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    HeroInput.StartPlaying(game, slot, "Hotkeymans");
                    game.OpenInventoryPanel();
                    game.SetFocusToInventoryPanel();
                    game.FillAndSortCurrentInventoryTab();
                    // Selection starts at the top of the list, so the Up press below tries to move
                    // above index 0.
                    game.iCymeroInvItemIdx = 0;
                    string hotkey = dmGazetteer.GetActiveHotkey(0);

                    HeroInput.Press(game, ActionButton.Up);
                    HeroInput.Press(game, ActionButton.Power_01);
                    game.Frames(1);

                    // Neither hotkey 0 nor the selected index may change after Up at index 0
                    // followed by a power key.
                    Assert.Equal(hotkey, dmGazetteer.GetActiveHotkey(0));
                    Assert.Equal(0, game.iCymeroInvItemIdx);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void AnIdentifyScrollFromTheContextMenuRevealsAMagicItem()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    dmHero hero = HeroInput.StartPlaying(game, slot, "Sagemans");
                    dmItem dagger = game.SpawnItemFromArchetype("weapon_dagger");
                    dagger.AddEnchantment("mm_sharp");
                    dagger.bIsIdentified = false;
                    hero.AddItemToInventoryList(dagger);
                    hero.AddItemToInventoryList(game.SpawnItemFromArchetype("scroll_identify"));

                    game.OpenInventoryPanel();
                    game.SetCurrentSelectedInventoryItem(dagger, 400, 400);
                    game.theInput.ExecutedActions.Add(ActionButton.ContextMenu_ViaGamepad);
                    game.HandleCymeroInventoryInput(null);
                    game.theInput.ExecutedActions.Clear();
                    // The gamepad context-menu action must open the menu on the selected dagger
                    // before Enter is pressed.
                    Assert.True(game.bContextMenuOpen);
                    // Enter picks the menu entry that the asserts expect to use up the scroll and
                    // identify the dagger.
                    HeroInput.Press(game, ActionButton.Enter);

                    Assert.True(dagger.bIsIdentified);
                    Assert.Equal(0, hero.GetItemQuantity("scroll_identify"));
                    Assert.False(game.bContextMenuOpen);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
