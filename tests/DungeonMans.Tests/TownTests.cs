/*
 * Runs a town's services end to end. Each test makes a new hero, walks it into the nearest town,
 * then bumps a shopkeeper, innkeeper or mayor. It answers dialogs and shop windows directly, or
 * through private input handlers reached by reflection. Money is compared as one copper total from
 * Coin. The quest tests step turns with Overworld.Press and FramesUntil so the mayor takes up his
 * quest. One test saves, disposes the game and loads the slot into a new game, then checks that
 * the quest and its kill count come back.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace DungeonMans.Tests
{
    /// <summary>
    /// A town's shop, inn and mayor, reached as the hero reaches them: walking in through the town's gateway,
    /// bumping the townsman, then answering the dialog or the shop window through the handlers the input code
    /// calls.
    /// </summary>
    public class TownTests
    {
        /// <summary>
        /// Deleted in every test's finally block, whether the test passes or not.
        /// </summary>
        const int slot = 5;

        [Fact]
        public void AHeroIsRefusedWhatItCannotAffordThenBuysAndSellsIt()
        {
            using (TestGame game = EnterTown("Shopmans"))
            {
                try
                {
                    dmHero hero = game.dungeonMans;
                    // With no money, the first purchase must be refused.
                    hero.RemoveAllMoney();
                    // The exact type match skips subclasses of dmShopkeeper, so a plain shop is
                    // picked.
                    dmShopkeeper shop = game.allActors.OfType<dmShopkeeper>().First(s => s.GetType() == typeof(dmShopkeeper));
                    Bump(game, shop);
                    game.currentDialogBox.ProcessDialogResponse(0, game); // "Let me see what you have for sale!"
                    Assert.True(game.bShopMode);
                    dmItem ware = game.displayInventoryList[0].myItem;
                    // The price the shop charges for the first ware; the hero is later given
                    // exactly this much.
                    int price = shop.ModifyItemSellToPlayerPrice(ware.GetBuyFromVendorPrice());

                    ShopEnter(game, 0);
                    // The first response to the purchase prompt; with no money the ware must stay
                    // unbought.
                    game.currentDialogBox.ProcessDialogResponse(0, game);

                    Assert.Equal(0, Coin(hero));
                    Assert.DoesNotContain(ware, hero.GetInventoryList());

                    // Exactly the price, so a successful purchase leaves 0.
                    hero.ChangeMoney(price);
                    ShopEnter(game, 0);
                    game.currentDialogBox.ProcessDialogResponse(0, game); // "Yes"

                    Assert.Equal(0, Coin(hero));
                    Assert.Contains(ware, hero.GetInventoryList());

                    // Dialogs are closed before bumping the shopkeeper again.
                    game.TurnOffAllDialogModes();
                    Bump(game, shop);
                    game.currentDialogBox.ProcessDialogResponse(1, game); // "I'd like to sell some of these excess loots."
                    // The ware's row in the sell list is looked up, since it need not be row 0.
                    int row = game.displayInventoryList.FindIndex(h => h.myItem == ware);
                    ShopEnter(game, row);
                    game.currentDialogBox.ProcessDialogResponse(0, game);

                    // Starting from 0, the coin after the sale equals the shop's adjusted buy
                    // price for the ware.
                    Assert.Equal(shop.ModifyItemBuyFromPlayerPrice(ware.GetSellToVendorPrice()), Coin(hero));
                    Assert.DoesNotContain(ware, hero.GetInventoryList());
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void TheInnRentsARoomOnlyToAHeroWhoCanPayForIt()
        {
            using (TestGame game = EnterTown("Restmans"))
            {
                try
                {
                    dmHero hero = game.dungeonMans;
                    hero.RemoveAllMoney();
                    // Health 1, so the rest can be seen to restore it.
                    hero.health = 1;
                    int maxHealth = hero.maxHealth;
                    dmBartender innkeeper = (dmBartender)game.SpawnActorFromArchetype("npc_innkeeper");
                    // Spawned and placed at column 6 on the middle row, where Bump then looks for
                    // a tile beside it.
                    game.theCurrentLevel.AddObjectToTile(innkeeper, 6, game.theCurrentLevel.WorldSizeY / 2);

                    RentARoom(game, innkeeper);

                    Assert.Equal(0, Coin(hero));
                    // No money means no room, and the scene that plays for the rest does not
                    // start.
                    Assert.False(game.bSongAndDanceMode);

                    hero.ChangeMoney(100000);
                    RentARoom(game, innkeeper);
                    // Waits for the rest buff and for the scene to end before checking coin and
                    // health.
                    Overworld.FramesUntil(game, () => hero.HasStatusEffect("buff_well_rested") && !game.bSongAndDanceMode);

                    Assert.True(Coin(hero) < 100000);
                    Assert.True(hero.health >= maxHealth);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void TheMayorsQuestIsAcceptedAndTurnedInForItsReward()
        {
            using (TestGame game = EnterTown("Questmans"))
            {
                try
                {
                    dmHero hero = game.dungeonMans;
                    NPCTownMayor mayor = game.allActors.OfType<NPCTownMayor>().Single();
                    Overworld.Press(game, ActionButton.Wait); // a turn passes, and the mayor takes up his town's quest
                    // The mayor must hold a quest and the hero have action points before the bump.
                    Overworld.FramesUntil(game, () => mayor.questToGive != null && hero.iCurrentAP > 0);

                    Bump(game, mayor);
                    Assert.True(game.bQuestAcceptDialogMode);
                    QuestDialog(game, ActionButton.DialogYes);
                    // Single also proves the hero holds exactly one quest.
                    dmQuest quest = dmGazetteer.heroCurrentQuestList.Single();

                    // One kill per unit of the goal. Each scrobold is placed at (2, 2) and dies to
                    // the hero.
                    for (int i = 0; i < quest.iGoalQuantity; i++)
                    {
                        dmMonster scrobold = (dmMonster)game.SpawnActorFromArchetype("scrobold");
                        game.theCurrentLevel.AddObjectToTile(scrobold, 2, 2);
                        scrobold.Died(hero);
                    }
                    Assert.True(quest.bReadyToTurnIn);

                    // Another turn lets the mayor change to QGS_QuestComplete.
                    Overworld.Press(game, ActionButton.Wait);
                    Overworld.FramesUntil(game, () => mayor.questGiverStatus == QuestGiverState.QGS_QuestComplete && hero.iCurrentAP > 0);
                    int coin = Coin(hero);
                    int xp = hero.iCurrentXP;
                    Bump(game, mayor);
                    Assert.True(game.bQuestTurnInDialogMode);
                    QuestDialog(game, ActionButton.DialogYes);

                    Assert.Equal(coin + quest.iCoinAward, Coin(hero));
                    // A level above 1 also passes, which covers a reward that levels the hero up.
                    Assert.True(hero.iCurrentXP > xp || hero.iLevel > 1);
                    Assert.True(quest.bQuestCompleted);
                    Assert.Empty(dmGazetteer.heroCurrentQuestList);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }

        [Fact]
        public void AnAcceptedQuestKeepsItsKillsThroughASaveAndLoad()
        {
            // The try wraps both games, so the slot is deleted only after the reload has been
            // checked.
            try
            {
                string questName;
                // The first game is disposed before the second starts, since both use the same
                // statics.
                using (TestGame game = EnterTown("Keepmans"))
                {
                    NPCTownMayor mayor = game.allActors.OfType<NPCTownMayor>().Single();
                    Overworld.Press(game, ActionButton.Wait);
                    Overworld.FramesUntil(game, () => mayor.questToGive != null && game.dungeonMans.iCurrentAP > 0);
                    Bump(game, mayor);
                    QuestDialog(game, ActionButton.DialogYes);
                    dmMonster scrobold = (dmMonster)game.SpawnActorFromArchetype("scrobold");
                    game.theCurrentLevel.AddObjectToTile(scrobold, 2, 2);
                    scrobold.Died(game.dungeonMans);
                    questName = dmGazetteer.heroCurrentQuestList.Single().questName;
                    // Saved with one kill recorded on the accepted quest.
                    game.SaveAllGameData();
                }

                using (TestGame game = TestGame.Start())
                {
                    NewGame.LoadGame(game, slot);

                    dmQuest quest = dmGazetteer.heroCurrentQuestList.Single();
                    Assert.Equal(questName, quest.questName);
                    Assert.Equal(1, quest.iKillsMade);
                    // The loaded quest must be the same object the gazetteer returns by name.
                    Assert.Same(dmGazetteer.GetQuest(questName), quest);
                    NPCTownMayor mayor = game.allActors.OfType<NPCTownMayor>().Single();
                    Overworld.Press(game, ActionButton.Wait);
                    Overworld.FramesUntil(game, () => game.dungeonMans.iCurrentAP > 0);
                    // After a turn, the reloaded mayor still offers the quest the hero holds.
                    Assert.Equal(questName, mayor.questToGive);
                }
            }
            finally
            {
                NewGame.DeleteSlot(slot);
            }
        }

        /// <summary>A new hero leaves the academy and walks into the town nearest to it.</summary>
        static TestGame EnterTown(string heroName)
        {
            TestGame game = TestGame.Start();
            NewGame.FoundAcademyAndMakeHero(game, slot, heroName);
            Overworld.LeaveAcademy(game);
            LocValue here = game.dungeonMans.Location;
            // Nearest by Manhattan distance: from (0, 0), gateways at (3, 4) and (5, 0) score 7
            // and 5, so the second is taken.
            Overworld.EnterGateway(game, game.allActors.OfType<dmGateway>().Where(g => g.worldArchetypeToLoad == "dmTown")
                .OrderBy(g => Math.Abs(g.Location.X - here.X) + Math.Abs(g.Location.Y - here.Y)).First());
            Assert.IsType<dmTown>(game.theCurrentLevel);
            return game;
        }

        static int Coin(dmHero hero)
        {
            // All three coins as copper: 1 gold, 2 silver and 3 copper give 10203.
            return hero.GetCurrency(CoinType.CT_GOLD) * 10000 + hero.GetCurrency(CoinType.CT_SILVER) * 100 + hero.GetCurrency(CoinType.CT_COPPER);
        }

        /// <summary>Stands the hero on a free tile beside the townsman and steps into it.</summary>
        static void Bump(TestGame game, dmActor actor)
        {
            // Tries the eight tiles around the actor, starting at dx -1. The hero's own tile is
            // not treated as blocking.
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    WorldTile tile = game.theCurrentLevel.GetTile(actor.Location.X - dx, actor.Location.Y - dy);
                    if ((dx == 0 && dy == 0) || tile == null || tile.IsWall() || tile.ContainedObjects().Any(o => o != game.dungeonMans && o.bBlockTileEntry))
                    {
                        continue;
                    }
                    game.TeleportHeroToLocation(tile.Location);
                    // A step of (dx, dy) from the tile at actor minus offset moves into the actor.
                    game.dungeonMans.UpdatePositionBasedOnPlayerInput(dx, dy, game, false);
                    return;
                }
            }
            Assert.Fail("nowhere to stand beside " + actor.Name);
        }

        static void RentARoom(TestGame game, dmBartender innkeeper)
        {
            // Clears any open dialog so the bump starts a new one.
            game.TurnOffAllDialogModes();
            Bump(game, innkeeper);
            game.currentDialogBox.ProcessDialogResponse(1, game); // "I'd like a meal, ... and a room for the night."
            game.currentDialogBox.ProcessDialogResponse(0, game); // pay
        }

        /// <summary>Enter on a row of the shop window, as the shop's input handler takes it.</summary>
        static void ShopEnter(TestGame game, int row)
        {
            // The shop handler acts on the selected row, so it is set before Enter is queued.
            game.iSelectedInventoryItemIndex = row;
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(ActionButton.Enter);
            typeof(dmGame).GetMethod("HandleShopInput", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)) });
            game.theInput.ExecutedActions.Clear();
        }

        static void QuestDialog(TestGame game, ActionButton answer)
        {
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(answer);
            // The quest dialog handler is private and takes no arguments; it reads only the queued
            // answer.
            typeof(dmGame).GetMethod("HandleQuestDialogInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
            game.theInput.ExecutedActions.Clear();
        }
    }
}
