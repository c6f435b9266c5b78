using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;

namespace DungeonMans.Tests
{
    public class TownTests
    {
        const int slot = 5;
        readonly ITestOutputHelper output;
        public TownTests(ITestOutputHelper o) { output = o; }

        static void Run(TestGame game, Func<bool> until, int max = 600)
        {
            for (int i = 0; i < max && !until(); i++) game.Frames(1);
        }
        static int Coin(dmHero h) { return h.GetCurrency(CoinType.CT_GOLD) * 10000 + h.GetCurrency(CoinType.CT_SILVER) * 100 + h.GetCurrency(CoinType.CT_COPPER); }

        static void Bump(TestGame game, dmActor actor)
        {
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                {
                    WorldTile tile = game.theCurrentLevel.GetTile(actor.Location.X - dx, actor.Location.Y - dy);
                    if ((dx == 0 && dy == 0) || tile == null || tile.IsWall() || tile.ContainedObjects().Any(o => o != game.dungeonMans && o.bBlockTileEntry))
                        continue;
                    game.TeleportHeroToLocation(tile.Location);
                    game.dungeonMans.UpdatePositionBasedOnPlayerInput(dx, dy, game, false);
                    return;
                }
            Assert.Fail("nowhere to stand beside " + actor.Name);
        }

        static void ShopEnter(TestGame game, int row)
        {
            game.iSelectedInventoryItemIndex = row;
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(ActionButton.Enter);
            typeof(dmGame).GetMethod("HandleShopInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)) });
            game.theInput.ExecutedActions.Clear();
        }

        [Fact]
        public void Scratch()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Shopmans");
                    game.theCurrentLevel.LeaveArea(game);
                    Run(game, () => game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode);
                    dmGateway town = game.allActors.OfType<dmGateway>().First(g => g.worldArchetypeToLoad == "dmTown");
                    game.TeleportHeroToLocation(new LocValue(town.Location.X - 1, town.Location.Y));
                    game.dungeonMans.UpdatePositionBasedOnPlayerInput(1, 0, game, false);
                    game.bFakeUsingEnterAreaNextFrame = true;
                    Run(game, () => game.theCurrentLevel is dmTown && !game.theRenderer.bFadeMode);
                    dmHero hero = game.dungeonMans;
                    output.WriteLine("in " + game.theCurrentLevel.levelName + " coin " + Coin(hero));
                    foreach (var t in game.allActors.OfType<dmTownsmans>()) output.WriteLine("npc " + t.GetType().Name + " " + t.ArchetypeName + " " + t.Name + " quest=" + t.questToGive);
                    dmShopkeeper shop = game.allActors.OfType<dmShopkeeper>().First(s => s.GetType() == typeof(dmShopkeeper));
                    Bump(game, shop);
                    output.WriteLine("dialog " + game.bDialogBoxMode + " " + (game.currentDialogBox == null ? "" : game.currentDialogBox.strDialogText));
                    game.currentDialogBox.ProcessDialogResponse(0, game);
                    output.WriteLine("shopmode " + game.bShopMode + " items " + game.displayInventoryList.Count);
                    for (int i = 0; i < game.displayInventoryList.Count; i++) { var it = game.displayInventoryList[i].myItem; output.WriteLine("  " + i + " " + it.ArchetypeName + " " + it.GetName() + " price " + shop.ModifyItemSellToPlayerPrice(it.GetBuyFromVendorPrice())); }
                    int cheap = Enumerable.Range(0, game.displayInventoryList.Count).OrderBy(i => game.displayInventoryList[i].myItem.GetBuyFromVendorPrice()).First();
                    dmItem item = game.displayInventoryList[cheap].myItem;
                    int price = shop.ModifyItemSellToPlayerPrice(item.GetBuyFromVendorPrice());
                    int before = Coin(hero);
                    ShopEnter(game, cheap);
                    output.WriteLine("buy dialog " + game.currentDialogBox.strDialogText);
                    game.currentDialogBox.ProcessDialogResponse(0, game);
                    output.WriteLine("coin " + before + " -> " + Coin(hero) + " price " + price + " has=" + hero.GetInventoryList().Contains(item));
                    // sell
                    game.TurnOffAllDialogModes();
                    Bump(game, shop);
                    game.currentDialogBox.ProcessDialogResponse(1, game);
                    output.WriteLine("sell list " + game.displayInventoryList.Count);
                    int row = game.displayInventoryList.FindIndex(h => h.myItem == item);
                    before = Coin(hero);
                    ShopEnter(game, row);
                    output.WriteLine("sell dialog " + (game.currentDialogBox == null ? "none" : game.currentDialogBox.strDialogText));
                    game.currentDialogBox.ProcessDialogResponse(0, game);
                    output.WriteLine("coin " + before + " -> " + Coin(hero) + " has=" + hero.GetInventoryList().Contains(item));
                    game.TurnOffAllDialogModes();
                    var bar = game.allActors.OfType<dmBartender>().FirstOrDefault();
                    if (bar != null)
                    {
                        hero.ChangeMoney(100000);
                        hero.health = 1;
                        Bump(game, bar);
                        output.WriteLine("bar " + game.currentDialogBox.strDialogText);
                        game.currentDialogBox.ProcessDialogResponse(1, game);
                        output.WriteLine("bar " + game.currentDialogBox.strDialogText);
                        game.currentDialogBox.ProcessDialogResponse(0, game);
                        Run(game, () => hero.HasStatusEffect("buff_well_rested") && !game.theRenderer.bFadeMode, 1000);
                        output.WriteLine("rested " + hero.HasStatusEffect("buff_well_rested") + " hp " + hero.health + "/" + hero.maxHealth);
                    }
                    var mayor = game.allActors.OfType<NPCTownMayor>().First();
                    Bump(game, mayor);
                    output.WriteLine("mayor: dialog=" + game.bDialogBoxMode + " questaccept=" + game.bQuestAcceptDialogMode);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
