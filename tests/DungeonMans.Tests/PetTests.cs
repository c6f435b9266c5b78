/*
 * Hatches a battlebird for a new hero, then names it, opens its menu and feeds it through the
 * inventory and dialog paths a player uses. HatchABird is the shared setup: it equips an egg, uses
 * a whistle from the inventory and leaves the naming dialog open. Each test then types a name or
 * cancels. The feeding test builds a steak from a spawned monster and applies it to the egg
 * through the select-for-effect mode, then checks the stats it gives.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// Hatching, naming and feeding a battlebird through the inventory's poultry tab, the name dialog
    /// and the pet menu key.
    /// </summary>
    public class PetTests
    {
        /// <summary>
        /// Slot 7 is also used by ServicesTests; the assembly attribute in TestGame.cs runs the
        /// tests one at a time, so the two never overlap.
        /// </summary>
        const int slot = 7;

        /// <summary>A hero with an egg in the egg pocket who has blown the whistle from the poultry tab.</summary>
        static dmHero HatchABird(TestGame game, string heroName)
        {
            dmHero hero = HeroInput.StartPlaying(game, slot, heroName);
            dmItem egg = game.SpawnItemFromArchetype("default_bird_egg");
            dmItem whistle = game.SpawnItemFromArchetype("bird_battle_pipes");
            hero.AddItemToInventoryList(egg);
            hero.AddItemToInventoryList(whistle);
            // The egg must be in its pocket slot before the whistle is used; the feeding test
            // reads it back from ES_BirdEggPocket.
            Assert.Equal(dmGame.EQuickEquipResult.successful_equip, game.EquipHeroItem(egg));

            game.OpenInventoryPanel();
            // Tab 0 is chosen and the list rebuilt so the whistle is among the rows when it is
            // selected.
            game.iCymeroInvCurrentTab = 0;
            game.FillAndSortCurrentInventoryTab();
            HeroInput.EnterOnItem(game, whistle);
            // Hatching can take some frames; at most 10 are stepped before the asserts.
            for (int f = 0; f < 10 && hero.GetActivePet() == null; f++)
                game.Frames(1);
            Assert.NotNull(hero.GetActivePet());
            Assert.True(game.dialogTextBox.IsActive());
            return hero;
        }

        [Fact]
        public void AHatchedBirdIsNamedAndASteakMakesItSwifterAndRanged()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    dmHero hero = HatchABird(game, "Birdmans");
                    dmBirdEgg egg = (dmBirdEgg)hero.GetItemForSlot(ESlot.ES_BirdEggPocket);
                    // P, I, P are typed into the name dialog and Enter confirms, naming the bird
                    // pip; its egg's name follows.
                    HeroInput.Press(game, null, Keys.P);
                    HeroInput.Press(game, null, Keys.I);
                    HeroInput.Press(game, null, Keys.P);
                    HeroInput.Press(game, ActionButton.Enter);
                    Assert.Equal("pip", hero.GetActivePet().Name);
                    Assert.Equal("pip's Egg", egg.Name);

                    HeroInput.Press(game, ActionButton.OpenPetMenu);
                    Assert.True(game.bShowPetMenuMode);
                    game.Frames(2);
                    HeroInput.Press(game, ActionButton.Close);

                    dmEnemyBirdSteak steak = (dmEnemyBirdSteak)game.SpawnItemFromArchetype("enemy_bird_steak");
                    steak.BuildFromMonster((dmMonster)game.SpawnActorFromArchetype("brigand_archer"));
                    hero.AddItemToInventoryList(steak);
                    // The steak is used only once the game waits for the hero with at least 100
                    // action points, within 300 frames.
                    for (int f = 0; f < 300 && (game.gamePhase != GameTurnPhase.WaitForHeroAction || hero.iCurrentAP < 100); f++)
                        game.Frames(1);
                    game.OpenInventoryPanel();
                    game.FillAndSortCurrentInventoryTab();
                    HeroInput.EnterOnItem(game, steak);
                    // Using the steak switches to choosing a target; the egg is chosen once that
                    // mode is on.
                    for (int f = 0; f < 10 && !game.bSelectInventoryItemForEffectMode; f++)
                        game.Frames(1);
                    HeroInput.EnterOnItem(game, egg);

                    // The archer's steak: Swiftness 5, Ranged 15.
                    Assert.Equal(5, hero.GetActivePet().GetStatInfo().birdStats[(int)EBirdStatAxis.toughspeedy]);
                    // Ranged lies at the negative end of the rangedmelee axis, so 15 reads as -15,
                    // and the egg carries the same value as the bird.
                    Assert.Equal(-15, hero.GetActivePet().GetStatInfo().birdStats[(int)EBirdStatAxis.rangedmelee]);
                    Assert.Equal(-15, egg.GetStatInfo().birdStats[(int)EBirdStatAxis.rangedmelee]);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void CancellingTheNameDialogKeepsTheBirdAndClosesTheDialog()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    dmHero hero = HatchABird(game, "Quietmans");
                    // Close dismisses the naming dialog without a name; the bird must stay, and
                    // its menu must still open.
                    HeroInput.Press(game, ActionButton.Close);

                    Assert.False(game.dialogTextBox.IsActive());
                    HeroInput.Press(game, ActionButton.OpenPetMenu);
                    Assert.True(game.bShowPetMenuMode);
                    game.Frames(2);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
