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

        static void Pace(TestGame game, int steps)
        {
            game.TeleportHeroToLocation(new LocValue(3, game.theCurrentLevel.WorldSizeY / 2));
            for (int i = 0; i < steps; i++)
            {
                game.dungeonMans.UpdatePositionBasedOnPlayerInput(i % 2 == 0 ? 1 : -1, 0, game, false);
                Run(game, () => game.dungeonMans.DoneSmoothMoving() && game.gamePhase == GameTurnPhase.WaitForHeroAction, 60);
            }
        }

        static void Dialog(TestGame game, ActionButton a)
        {
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(a);
            typeof(dmGame).GetMethod("HandleQuestDialogInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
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
                    foreach (string arc in new[] { "npc_pig_farmer", "npc_doomtalker", "npc_weaponsmith", "npc_shopkeeper_female" })
                    {
                        game.TurnOffAllDialogModes();
                        dmShopkeeper sk = (dmShopkeeper)game.SpawnActorFromArchetype(arc);
                        game.theCurrentLevel.AddObjectToTile(sk, 6, game.theCurrentLevel.WorldSizeY / 2);
                        Bump(game, sk);
                        output.WriteLine(arc + " dialog " + game.bDialogBoxMode + " " + (game.currentDialogBox == null ? "" : game.currentDialogBox.strDialogText + " / " + string.Join(" | ", game.currentDialogBox.dialogResponses.Take(game.currentDialogBox.iNumResponses))));
                        if (game.currentDialogBox != null) game.currentDialogBox.ProcessDialogResponse(0, game);
                        output.WriteLine("  shop " + game.bShopMode + " items " + (game.displayInventoryList == null ? -1 : game.displayInventoryList.Count) + " dialog " + game.bDialogBoxMode);
                        if (game.bShopMode && game.displayInventoryList.Count > 0)
                        {
                            int c0 = Coin(hero); dmItem it = game.displayInventoryList[0].myItem;
                            ShopEnter(game, 0);
                            output.WriteLine("  buy? " + (game.currentDialogBox == null ? "none" : game.currentDialogBox.strDialogText));
                            if (game.currentDialogBox != null) game.currentDialogBox.ProcessDialogResponse(0, game);
                            output.WriteLine("  coin " + c0 + "->" + Coin(hero) + " has " + hero.GetInventoryList().Any(x => x.ArchetypeName == it.ArchetypeName));
                        }
                        game.Frames(2);
                        if (arc == "npc_weaponsmith")
                        {
                            game.TurnOffAllDialogModes();
                            Bump(game, sk);
                            game.currentDialogBox.ProcessDialogResponse(3, game);
                            output.WriteLine("  trash dialog " + game.bDialogBoxMode + " " + (game.currentDialogBox == null ? "" : game.currentDialogBox.strDialogText));
                            int c1 = Coin(hero); int n1 = hero.GetInventoryList().Count;
                            if (game.currentDialogBox != null) game.currentDialogBox.ProcessDialogResponse(0, game);
                            output.WriteLine("  trash coin " + c1 + "->" + Coin(hero) + " items " + n1 + "->" + hero.GetInventoryList().Count);
                            game.Frames(2);
                        }
                        sk.RemoveMeFromGame(game);
                    }
                    var mayor = game.allActors.OfType<NPCTownMayor>().First();
                    game.TurnOffAllDialogModes();
                    Pace(game, 4);
                    output.WriteLine("hero " + hero.Location.X + "," + hero.Location.Y + " phase " + game.gamePhase + " mayorInUpdate " + game.allUpdateActors.Contains(mayor) + " turn " + game.iTurnCounter + " dialog " + game.bDialogBoxMode + " sad " + game.bSongAndDanceMode);
                    foreach (string tn in new[] { "credits", "table_metal_drop_05", "quest_name_item", "quest_kill_name", "shopkeeper_sale_banter_end", "friendly_names_male" }) output.WriteLine("table " + tn + " " + (dmUtilities.GetTableIfExists(tn) != null));
                    output.WriteLine("tables " + dmUtilities.allTables.Count + " " + string.Join(",", dmUtilities.allTables.Keys.Where(k => k.Contains("quest"))));
                    output.WriteLine("questList " + dmGazetteer.questList.Count + " " + string.Join("|", dmGazetteer.questList.Select(q => q.questName + "@" + q.questGiverAreaName + " giver " + q.questGiver)) + " town " + mayor.strTownName + " cangive " + mayor.bCanGiveQuest);
                    output.WriteLine("mayor quest=" + mayor.questToGive + " state=" + mayor.questGiverStatus);
                    Bump(game, mayor);
                    output.WriteLine("mayor: dialog=" + game.bDialogBoxMode + " questaccept=" + game.bQuestAcceptDialogMode);
                    game.Frames(2);
                    Dialog(game, ActionButton.DialogYes);
                    output.WriteLine("accepted: " + dmGazetteer.heroCurrentQuestList.Count + " " + (dmGazetteer.heroCurrentQuestList.Count > 0 ? dmGazetteer.heroCurrentQuestList[0].questName + " / " + dmGazetteer.heroCurrentQuestList[0].questPetition : ""));
                    var quest = dmGazetteer.heroCurrentQuestList[0];
                    for (int k = 0; k < quest.iGoalQuantity; k++)
                    {
                        dmMonster m = (dmMonster)game.SpawnActorFromArchetype("scrobold");
                        game.theCurrentLevel.AddObjectToTile(m, 2, 2);
                        m.Died(hero);
                    }
                    output.WriteLine("kills " + quest.iKillsMade + "/" + quest.iGoalQuantity + " ready=" + quest.bReadyToTurnIn);
                    game.bQuestLogMode = true; game.Frames(2); game.TurnOffAllDialogModes();
                    Pace(game, 4);
                    int coinBefore = Coin(hero); int xpBefore = hero.iCurrentXP;
                    Bump(game, mayor);
                    output.WriteLine("turnin=" + game.bQuestTurnInDialogMode);
                    game.Frames(2);
                    Dialog(game, ActionButton.DialogYes);
                    output.WriteLine("after turnin coin " + coinBefore + "->" + Coin(hero) + " xp " + xpBefore + "->" + hero.iCurrentXP + " quests " + dmGazetteer.heroCurrentQuestList.Count + " completed=" + quest.bQuestCompleted + " mayorquest=" + mayor.questToGive);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
