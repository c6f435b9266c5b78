/*
 * Runs a town shopkeeper. When the hero bumps into or uses it, a menu dialog appears, and
 * ProcessDialogResponse sends the chosen index to the buy screen, the sell screen or a bulk sale
 * of trash that needs a second confirmation. strConversation and bInRentBedDialog record which
 * dialog is pending, so the next reply is routed correctly. Stock is rolled lazily:
 * CalculateShopRank derives prestige and base rank from the town's gazetteer entry or the dungeon
 * threat, and PrepareShopInventory picks an item table once, then rolls items from it. A
 * tapped-out shop offered restock crates refills and may gain prestige, and prestige also scales
 * prices both ways.
 */
using Microsoft.Xna.Framework;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    public class dmShopkeeper : dmTownsmans
    {
        public string strWelcomeFormula;
        public string strSnarkyWelcomeFormula;
        public bool bWelcomedHero;
        public bool bHeroCanUseMyStuff;
        public bool bInRentBedDialog;
        /// <summary>
        /// Total quoted by PrepareBuyPlayerTrash, kept so BuyPlayerTrash pays exactly what the
        /// dialog showed; it is reset to 0 after payment.
        /// </summary>
        private int iCoinValueOfTrashItems;
        public ShopType shopType;
        protected bool bHasFilledWithShopInventory;
        /// <summary>
        /// Pending-dialog marker for ProcessDialogResponse. The value sell_trash waits for the
        /// bulk-sale confirmation, and gtfo swallows the reply to the guild refusal. Any other
        /// value falls through to the main menu handling.
        /// </summary>
        protected string strConversation;
        public string strMasterShopTable;
        protected string strShopCategory;
        /// <summary>
        /// Item the cached banter lines were rolled for; the lines are rerolled only when the
        /// selected item changes.
        /// </summary>
        private dmItem currentBanterItem;
        private string strBanterStart;
        private string strBanterEnd;
        /// <summary>
        /// Feeds the item table roll, the global enchantment bonus (8% per point) and prices (2%
        /// discount and 3% markup per point).
        /// </summary>
        protected int iShopPrestige;
        /// <summary>
        /// Town threat level, or the dungeon's actual threat outside towns; it is added to prestige
        /// to rank item table rolls.
        /// </summary>
        protected int iBaseShopRank;
        private GazetteerTownEntry myGTE;
        /// <summary>
        /// Prestige gained since the last restock, set by CalculateShopRank. A positive value adds
        /// three items per point and makes OpenShop and PostShopDialog restock.
        /// PrepareShopInventory clears it.
        /// </summary>
        private int iNewProsperityRanksForInventory;
        /// <summary>
        /// Item table chosen once from the shop category and reused for every restock; null or
        /// empty means none has been chosen yet.
        /// </summary>
        private string strMyShopItemTable;
        private int iNumTurnsPlayerInShop;
        public bool bPlayerHasntBoughtAnything;
        /// <summary>
        /// Limits the cheapskate grumble in AlertDoorOpen to once per shopkeeper.
        /// </summary>
        private bool bHasGrumbled;
        public string strShopName;
        private Action<dmShopkeeper> actionOnShopClose;

        /// <summary>
        /// The welcome formulas start null and are filled by BuildFromEntityDef or
        /// InitFromArchetype; InitInventory runs before any stock is added.
        /// </summary>
        public dmShopkeeper() : base()
        {
            strWelcomeFormula = null;
            strSnarkyWelcomeFormula = null;
            bWelcomedHero = false;
            bHeroCanUseMyStuff = false;
            bInRentBedDialog = false;
            bDontSwapWithHero = true;
            InitInventory();
        }

        /// <summary>
        /// Writes this class's element before the base data, so ReadFromSaveGame must consume the
        /// dmShopkeeper element first and then hand the reader to the base. A null item table or
        /// shop name is saved as an empty string, and the category element is named shopcatgeory.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // Shop Information
            writer.WriteStartElement("dmShopkeeper");
            writer.WriteElementString("bWelcomedHero", this.bWelcomedHero.ToString());
            writer.WriteElementString("bHeroCanUseMyStuff", this.bHeroCanUseMyStuff.ToString());
            writer.WriteElementString("shopType", ((int)shopType).ToString());
            writer.WriteElementString("filledshop", bHasFilledWithShopInventory.ToString());
            writer.WriteElementString("strMyShopItemTable", this.strMyShopItemTable != null ? this.strMyShopItemTable : "");
            writer.WriteElementString("shopname", string.IsNullOrEmpty(this.strShopName) ? "" : this.strShopName);
            writer.WriteElementString("prestige", iShopPrestige.ToString());
            writer.WriteElementString("mastertable", this.strMasterShopTable);
            writer.WriteElementString("shopcatgeory", this.strShopCategory);            
            writer.WriteEndElement();
            
            base.WriteToSaveGame(writer);
        }
        /// <summary>
        /// Reads child elements by lower-cased name until the closing tag, and consumes unknown
        /// elements unread so the loop always advances. If the reader is not on a dmShopkeeper
        /// element, nothing is read here and the base gets the reader unchanged.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == "dmShopkeeper")
                {
                    reader.Read();
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name.ToLowerInvariant())
                        {
                            case "bwelcomedhero":
                                // The welcome flag is consumed but not applied, so after a load
                                // bWelcomedHero keeps the constructor's false and the welcome line
                                // plays again.
                                reader.ReadElementContentAsString();
                                break;
                            case "bherocanusemystuff":
                                this.bHeroCanUseMyStuff = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                                break;
                            case "shoptype":
                                shopType = (ShopType)reader.ReadElementContentAsInt();
                                break;
                            case "filledshop":
                                bHasFilledWithShopInventory = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                                break;
                            case "strmyshopitemtable":
                                this.strMyShopItemTable = reader.ReadElementContentAsString();
                                break;
                            case "shopname":
                                this.strShopName = reader.ReadElementContentAsString();
                                break;
                            case "prestige":
                                iShopPrestige = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                                break;                           
                            case "mastertable":
                                this.strMasterShopTable = reader.ReadElementContentAsString();
                                break;
                            case "shopcategory":
                            // Both spellings are accepted; WriteToSaveGame writes the second one.
                            case "shopcatgeory":
                                this.strShopCategory = reader.ReadElementContentAsString();
                                break;

                            default:
                                reader.ReadElementContentAsString();
                                break;

                        }
                    }
                    // Consumes the closing tag so the base reader starts on its own data.
                    reader.ReadEndElement();
                }
            }


            base.ReadFromSaveGame(reader, theGame);

        }

        /// <summary>
        /// Copies only the definition-driven fields from the archetype; stock, prestige and item
        /// table are left for PrepareShopInventory to roll per instance. The cast throws if the
        /// archetype is not a dmShopkeeper.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmShopkeeper dmShopkeeper = (dmShopkeeper)_arc;
            strWelcomeFormula = dmShopkeeper.strWelcomeFormula;
            strSnarkyWelcomeFormula = dmShopkeeper.strSnarkyWelcomeFormula;
            strMasterShopTable = dmShopkeeper.strMasterShopTable;
            shopType = dmShopkeeper.shopType;
            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Formula and table names are lower-cased to match the table lookups. An unrecognised
        /// shoptype value leaves shopType unchanged, and keys not listed here are left for the base
        /// builder.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "strwelcomeformula":
                        strWelcomeFormula = val.ToLowerInvariant();
                        break;
                    case "strsnarkywelcomeformula":
                        strSnarkyWelcomeFormula = val.ToLowerInvariant();
                        break;
                    case "strmastershoptable":
                        strMasterShopTable = val.ToLowerInvariant();
                        break;
                    case "shoptype":
                        switch (val.ToLowerInvariant())
                        {
                            case "inn":
                                shopType = ShopType.ST_Inn;
                                break;
                            case "weapons":
                                shopType = ShopType.ST_Weapons;
                                break;
                            case "armor":
                                shopType = ShopType.ST_Armor;
                                break;
                            case "tavern":
                                shopType = ShopType.ST_Tavern;
                                break;
                        }
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Ignores a null opener and a dead keeper. The first opening logs a line rolled from
        /// strWelcomeFormula with the opener's name as argument 0, but only a hero opener sets
        /// bWelcomedHero, so non-hero openers are greeted every time. Later openings while the hero
        /// has bought nothing grumble with 1-in-10 odds, at most once.
        /// </summary>
        public override void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
            if (pOpener == null)
            {
                return;
            }
            if (bDead == true)
            {
                return;
            }
            if ((bWelcomedHero == true) && (pOpener.GetType() == typeof(dmHero)))
            {
                base.AlertDoorOpen(dmDoor, pOpener);
            }
            if (pOpener == this)
            {
                base.AlertDoorOpen(dmDoor, pOpener);
            }
            // Only index 0 is filled; a null name is replaced so the formula still gets an
            // argument.
            string[] args = new string[10];
            args[0] = pOpener.Name;
            if (args[0] == null)
            {
                args[0] = "SOMEONE FAILS AT NAMING PEOPLE.";
            }
            if (!bWelcomedHero)
            {
                dmUtilities.AddStringToLog(this.Name + " says: ^3" + dmUtilities.RollOnTable(strWelcomeFormula, 0, args));
                dmAudio.PlayFX("shop_door_open", 0f);
                if (!bWelcomedHero && pOpener.GetType() == typeof(dmHero))
                {
                    bWelcomedHero = true;
                }
                // Starts purchase tracking for this visit; BuyPlayerTrash clears
                // bPlayerHasntBoughtAnything.
                iNumTurnsPlayerInShop = 0;
                bPlayerHasntBoughtAnything = true;
            }
            else if(bPlayerHasntBoughtAnything && !bHasGrumbled)
            {
                if(dmUtilities.RollDice("1d10") == 1)
                {
                    dmUtilities.AddStringToLog(this.Name + " ^1grumbles^7: ^3" + dmUtilities.RollOnTable("shopkeeper_cheapskate_grumble", 0));
                    bHasGrumbled = true;
                }
            }
            base.AlertDoorOpen(dmDoor, pOpener);
        }

        /// <summary>
        /// When the hero bumps the keeper, it shows either the guild refusal or the shop menu, and
        /// the base handling runs in both cases.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                if(!CheckRejectHeroBecauseP2L((encroacher as dmHero), theGame))
                    PostShopDialog((dmHero)encroacher);
            }
            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// When the shop_no_enter modifier is positive, it shows a one-answer refusal and sets
        /// strConversation to gtfo so ProcessDialogResponse ignores the reply. It then returns true
        /// so callers skip the shop menu.
        /// </summary>
        public virtual bool CheckRejectHeroBecauseP2L(dmHero h, dmGame theGame)
        {
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.shop_no_enter) > 0)
            {
                dmDialogBox box = new dmDialogBox();
                box.dialogInstigator = this;
                box.iNumResponses = 1;
                box.dialogResponses[0] = "Did I really say that? I mean, I get it, but...";
                box.strDialogText = "Oh look, a Dungeonmans! I'm afraid the Merchants Guild has told me that ^1you asked all of us to ignore you,^7 forbidding all trade, because money is the root of all evil and evil is there to be crushed. Sorry!";
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                theGame.SpawnDialog(box, 0);
                strConversation = "gtfo";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Routes replies by pending state in priority order: bed rental, bulk-sale confirmation,
        /// refusal, then the main menu. The main menu indices 0 to 3 match the responses built in
        /// PostShopDialog, and 4 (leave) falls to default. The base handler runs afterwards in
        /// every case.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            if (bInRentBedDialog)
            {
                bInRentBedDialog = false;
                switch (iResponseNum)
                {
                    case 0:
                        // The hero pays 100 to this keeper, the amount the offer text calls 1
                        // Silver. The flag records whether the transaction went through.
                        bHeroCanUseMyStuff = theGame.TransactionBetween(theGame.dungeonMans, this, 100, "bed rental.");
                        if (bHeroCanUseMyStuff)
                        {
                            theGame.AddStringToLog("Innkeeper says: ^3Thank you!");
                        }
                        else
                        {
                            theGame.AddStringToLog("Innkeeper says: ^3Sorry, come back when you have some money.");
                        }
                        break;
                    case 1:
                        theGame.AddStringToLog("Innkeeper says: ^3Let me know if you change your mind!");
                        break;
                }

            }
            else if(strConversation == "sell_trash")
            {
                // Cleared first so the next reply goes to the main menu; the display list is
                // emptied whether or not the deal was accepted.
                strConversation = null;
                if(iResponseNum == 0)
                {
                    BuyPlayerTrash(theGame);
                }
                theGame.displayInventoryList.Clear();
            }
            else if(strConversation == "gtfo")
            {
                
            }
            else
            {
                switch (iResponseNum)
                {
                    case 0:
                        OpenShop(theGame, theGame.dungeonMans);
                        break;
                    case 1:
                        BuyFromPlayer(theGame);
                        break;
                    case 2:
                        PrepareBuyPlayerTrash(theGame, false);
                        break;
                    case 3:
                        PrepareBuyPlayerTrash(theGame, true);
                        break;
                    default:
                        break;
                }
            }

            base.ProcessDialogResponse(iResponseNum, theGame, null);
        }

        /// <summary>
        /// The flag is set after spawning, so the next ProcessDialogResponse treats 0 as pay and 1
        /// as decline.
        /// </summary>
        public void RentBedToHero(dmGame theGame)
        {

            string[] responses = new string[2];
            responses[0] = "Pay 1 Silver to rent a bed.";
            responses[1] = "Decline.";
            dmDialogBox box = new dmDialogBox(this, "Hey there Dungeonmans, staying the night?", responses);

            theGame.SpawnDialog(box);
            bInRentBedDialog = true;
        }

        /// <summary>
        /// Caches banter per item: an unchanged selection returns the previous lines without
        /// rerolling, and so does a null selection. The end line quotes the discounted price, for
        /// example 1000 at prestige 5 becomes 1000 - 100 = 900.
        /// </summary>
        public virtual void GetBanterForSale(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = strBanterStart;
            strEnd = strBanterEnd;

            if (itemSelected == currentBanterItem)
            {
                return;
            }

            currentBanterItem = itemSelected;
            if (currentBanterItem != null)
            {
                int iBanterPrice = currentBanterItem.GetBuyFromVendorPrice();
                iBanterPrice = ModifyItemSellToPlayerPrice(iBanterPrice);

                strBanterStart = dmUtilities.RollOnTable("shopkeeper_sale_banter_start", 0);
                string[] paramsForCost = new string[1];
                paramsForCost[0] = dmUtilities.ConvertIntToCoinString(iBanterPrice);
                strBanterEnd = dmUtilities.RollOnTable("shopkeeper_sale_banter_end", 0, paramsForCost);
            }

            strFirst = strBanterStart;
            strEnd = strBanterEnd;
        }

        /// <summary>
        /// Mirrors GetBanterForSale but quotes what the keeper pays, after the prestige markup, and
        /// a price of 0 or less gets a fixed refusal pair. It shares currentBanterItem with the
        /// sale banter, so the same item selected in both modes keeps the lines rolled first.
        /// </summary>
        public virtual void GetBanterForPurchase(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = strBanterStart;
            strEnd = strBanterEnd;

            if (itemSelected == currentBanterItem)
            {
                return;
            }

            currentBanterItem = itemSelected;
            if (currentBanterItem != null)
            {
                int iBanterPrice = currentBanterItem.GetSellToVendorPrice();
                iBanterPrice = ModifyItemBuyFromPlayerPrice(iBanterPrice);
                if (iBanterPrice > 0)
                {
                    strBanterStart = dmUtilities.RollOnTable("shopkeeper_purchase_banter_start", 0);
                    string[] paramsForCost = new string[1];
                    paramsForCost[0] = dmUtilities.ConvertIntToCoinString(iBanterPrice);
                    strBanterEnd = dmUtilities.RollOnTable("shopkeeper_purchase_banter_end", 0, paramsForCost);
                }
                else
                {
                    strBanterStart = "Sorry, I am not interested in your";
                    strBanterEnd = "I bet it has sentimental value.";
                }
            }

            strFirst = strBanterStart;
            strEnd = strBanterEnd;
        }

        /// <summary>
        /// Sets prestige directly. With resupply, the stock is purged and rebuilt through the
        /// one-argument overload, which recalculates rank. In a town that recalculation cannot push
        /// prestige below the gazetteer shop level, and outside a town it returns prestige to 0.
        /// </summary>
        public void ForceShopToPrestige(int newPrestige, bool bAndForceResupply = true)
        {
            iShopPrestige = newPrestige;
            if(bAndForceResupply)
            {
                PurgeInventory();
                PrepareShopInventory(dmUtilities.theGame);
            }
        }

        /// <summary>
        /// In a town, prestige and base rank can only rise, up to the gazetteer entry's shop and
        /// threat levels. Elsewhere prestige is 0 and base rank is the level's actual threat. A
        /// town with no entry gets an emergency entry and keeps its current values. Any change is
        /// stored as a difference, for example prestige 1 raised to 3 gives 2 new prosperity ranks.
        /// </summary>
        public void CalculateShopRank()
        {
            int oldPrestige = iShopPrestige;
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel dungeonLevel = (dmDungeonLevel)theGame.theCurrentLevel;
            if ((dungeonLevel is dmTown))
            {
                int iTownID = 0;
                myGTE = dmGazetteer.GetGTEForTown(theGame.theCurrentLevel.levelName, ref iTownID);
                if(myGTE != null)
                {
                    iShopPrestige = Math.Max(iShopPrestige, myGTE.iShopLevel);
                    iBaseShopRank = Math.Max(iBaseShopRank, myGTE.iThreatLevel);
                }
                else
                {
                    theGame.CreateEmergencyGTEForTown(theGame.theCurrentLevel.levelName, theGame.lastOverworldPosition, theGame.dungeonMans.iLevel);
                }
            }
            else
            {
                iShopPrestige = 0;
                iBaseShopRank = dungeonLevel.iActualThreat;
            }
            if (oldPrestige != iShopPrestige)
            {
                iNewProsperityRanksForInventory = iShopPrestige - oldPrestige;
            }
        }

        public virtual bool PlayerCanAfford(int cost)
        {
            return dmUtilities.theGame.dungeonMans.CanAfford(cost);
        }

        virtual public void PrepareShopInventory(dmGame theGame)
        {
            PrepareShopInventory(theGame, -1);
        }

        /// <summary>
        /// A negative forced rank recalculates rank, while a non-negative one replaces both the
        /// roll rank and prestige. The roll rank is summed before CalculateShopRank runs, so it
        /// uses the rank and prestige held on entry.
        /// </summary>
        virtual public void PrepareShopInventory(dmGame theGame, int iForcedBaseShopRank)
        {
            int iFinalThreatPrestige = iBaseShopRank + iShopPrestige;
            if (iForcedBaseShopRank < 0)
                CalculateShopRank();
            else
            {
                iFinalThreatPrestige = iForcedBaseShopRank;
                iShopPrestige = iForcedBaseShopRank;
            }

            // The item table is picked only once. A weapon master table rolls a specialty shop
            // entry split as category,name and adds the name as a map note for the town. Otherwise
            // the category comes from the master table or the default master table. A category
            // with no table falls back to the default before the item table is rolled at the final
            // rank.
            if(strMyShopItemTable == null || strMyShopItemTable == "")
            {
                if (strMasterShopTable == "master_weapon_shop_type_table")
                {
                    // The rolled entry must contain a comma, or parts[1] throws.
                    string[] parts = dmUtilities.RollOnTable("random_specialty_shop", 0).Split(',');
                    strShopName = parts[1];
                    strShopCategory = parts[0];
                    if (theGame.theCurrentLevel != null)
                    {
                        int iTownID = 0;
                        GazetteerTownEntry gte = dmGazetteer.GetGTEForTown(theGame.theCurrentLevel.levelName, ref iTownID);
                        if (gte != null)
                        {
                            gte.AddMapNote(strShopName);
                        }
                    }
                    else
                    {
                        theGame.CreateEmergencyGTEForTown(theGame.theCurrentLevel.levelName, theGame.lastOverworldPosition, theGame.dungeonMans.iLevel);
                    }
                }
                else if (strMasterShopTable != null && strMasterShopTable != "")
                {
                    strShopCategory = dmUtilities.RollOnTable(strMasterShopTable, 0);
                }
                else
                {
                    strShopCategory = dmUtilities.RollOnTable("master_shop_type_table", 0);
                }
                if(dmUtilities.GetTableIfExists(strShopCategory) == null)
                {
                    strShopCategory = dmUtilities.RollOnTable("master_shop_type_table", 0);
                }
                strMyShopItemTable = dmUtilities.RollOnTable(strShopCategory, iFinalThreatPrestige);
            }
            // Adds three items per new prosperity rank, so two new ranks on a stocked shop give
            // exactly 6. When there are no new ranks or the shop is empty, a dice roll with
            // prestige embedded in its string is added.
            int iNumItems = iNewProsperityRanksForInventory * 3;
            if (iNumItems == 0 || IsInventoryEmpty())
            {
                iNumItems += dmUtilities.RollDice(iShopPrestige.ToString() + "x3+4d4+3");
            }
            // A global set for the duration of the rolls only, at 8% per prestige point (prestige
            // 3 gives 24), and reset to 0 after the loop.
            dmUtilities.iGlobalEnchantmentBonusPercent = (iShopPrestige * 8);
            // A positive shop_loot_max_rank modifier discards any item whose tier is at or above
            // it. Discarded items still use up loop iterations, so the shop ends up with fewer
            // items.
            int restockMaxTier = dmPay2Lose.GetModifier(EPay2LoseModifiers.shop_loot_max_rank);
            for (int i = 0; i < iNumItems; i++)
            {
                string nextItem = dmUtilities.RollOnTable(strMyShopItemTable, 0);
                dmItem newLoot = null;
                // Entries starting with tt skip direct spawning. Those entries, and any archetype
                // whose spawn throws or returns null, are generated by treating the entry as a
                // table at the final rank.
                if (!nextItem.StartsWith("tt"))
                {
                    try
                    {
                        newLoot = theGame.SpawnItemFromArchetype(nextItem, -1);
                    }
                    catch
                    {
                    }
                }
                if (newLoot == null)
                {
                    newLoot = dmUtilities.GenerateItemFromSpecificTable(nextItem, iFinalThreatPrestige);
                }
                if (newLoot != null)
                {
                    if (restockMaxTier > 0)
                    {
                        int itemTier = newLoot.GetItemTier();
                        if (itemTier >= restockMaxTier)
                        {
                            dmUtilities.AbortItemCreation(newLoot);
                            continue;
                        }
                    }
                    newLoot.bStorebought = true;
                    // Items flagged to be always identified are identified on the shelf, except
                    // consumables.
                    if(newLoot.bShouldAlwaysBeIdentified && (!(newLoot is dmConsumable)))
                    {
                        newLoot.bIsIdentified = true;
                    }
                    AddItemToInventoryList(newLoot);
                }
            }

            dmUtilities.iGlobalEnchantmentBonusPercent = 0;
            // Clearing the pending ranks stops OpenShop and PostShopDialog from restocking again
            // until prestige changes.
            iNewProsperityRanksForInventory = 0;
            bHasFilledWithShopInventory = true;
        }

        /// <summary>
        /// Restocks only when prosperity ranks are pending, or when the shop was never filled and
        /// is empty, so a shop the player emptied is not refilled here. It then switches the game
        /// into buy mode with this keeper and the first item selected.
        /// </summary>
        virtual public void OpenShop(dmGame theGame, dmCreature customer)
        {
            if(iNewProsperityRanksForInventory > 0 || ((!bHasFilledWithShopInventory) && IsInventoryEmpty()))
            {
                PrepareShopInventory(theGame);
            }
            dmAudio.PlayFX("shop_coin");
            theGame.FillInventoryListWithShopkeeperInventory(this);
            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.PlayerBuyFromMerchant;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            theGame.iSelectedInventoryItemIndex = 0;
        }

        /// <summary>
        /// Lists all hero items, sorted for sale, and switches to sell mode; unlike OpenShop, it
        /// never touches stock.
        /// </summary>
        virtual public void BuyFromPlayer(dmGame theGame)
        {
            dmAudio.PlayFX("shop_coin");
            theGame.FillInventoryListWithItems(typeof(dmItem), true);
            theGame.displayInventoryList.Sort(dmUtilities.SortPlayerItemsForSale);
            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.PlayerSellToMerchant;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            theGame.iSelectedInventoryItemIndex = 0;
        }

        /// <summary>
        /// Discount of 2% per prestige point, truncated by the int cast. For example, 1000 at
        /// prestige 3 becomes 1000 - 60 = 940.
        /// </summary>
        public int ModifyItemSellToPlayerPrice(int iBasePrice)
        {
            //Players should get a discount as the shop's prestige gets higher. Lower particpation threat shops are proportionally more reliant on income gained from fewer, higher volume sales. We emulate this reward as they themselves become wealthier.
            return iBasePrice - (int)(iBasePrice * ((float)iShopPrestige * 0.02f));
        }

        /// <summary>
        /// Markup of 3% per point. For example, 1000 at prestige 3 pays 1000 + 90 = 1090, while 10
        /// at prestige 1 adds (int)0.3 = 0.
        /// </summary>
        public int ModifyItemBuyFromPlayerPrice(int iBasePrice)
        {
            //Much like the calculation above, the shopkeeper will fluctuate in wealth over time, and as they do, the value of their sales will increase -- we should as well. This will encourage players to seek revenue when shop prestige is low, only to collect it at high prestige.
            return iBasePrice + (int)(iBasePrice * ((float)iShopPrestige * 0.03f));
        }

        /// <summary>
        /// Fills the game's bulk sale list with item IDs, sums their vendor sell prices and applies
        /// the prestige markup once to the total. It then asks for confirmation, with
        /// strConversation set to sell_trash so the reply reaches BuyPlayerTrash.
        /// </summary>
        virtual public void PrepareBuyPlayerTrash(dmGame theGame, bool bEverythingButEquippedAndLocked)
        {
            if (bEverythingButEquippedAndLocked)
            {
                theGame.FillPlayerSaleListWithEverythingButEquippedAndLocked();
            }
            else //old school vendor trash, arms and armor only
            {
                theGame.FillPlayerSaleListWithVendorTrashArmsAndArmor();
            }

            iCoinValueOfTrashItems = 0;
            foreach (int iItemID in theGame.playerBulkSaleList)
            {
                dmItem itemToSell = theGame.dungeonMans.GetItemByID(iItemID);
                iCoinValueOfTrashItems += itemToSell.GetSellToVendorPrice();
            }
            iCoinValueOfTrashItems = ModifyItemBuyFromPlayerPrice(iCoinValueOfTrashItems);

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            if (bEverythingButEquippedAndLocked)
            {
                dialog.strDialogText = "All your arms and armor that are unequpped and not locked, hmmm... I'd saaaaaayyy... \n \n " + dmUtilities.ConvertIntToCoinString(iCoinValueOfTrashItems) + "! \n \n Deal?";
            }
            else
            {
                dialog.strDialogText = "Alright let's see. All these unequipped, non-magical arms and armor come out tooooo... \n \n " + dmUtilities.ConvertIntToCoinString(iCoinValueOfTrashItems) + "! \n \n Deal?";
            }
            dialog.iNumResponses = 2;
            dialog.dialogResponses[0] = "Deal!";
            dialog.dialogResponses[1] = "Let me think about it some more.";
            strConversation = "sell_trash";
            theGame.SpawnDialog(dialog);
        }

        /// <summary>
        /// Removes every listed item from the hero in a first pass and adds them to stock in a
        /// second pass. It then pays the stored quote and clears the list and quote. Selling here
        /// also marks the hero as having done business, which stops the grumble.
        /// </summary>
        virtual public void BuyPlayerTrash(dmGame theGame)
        {
            dmHero h = theGame.dungeonMans;
            List<dmItem> packedItems = new List<dmItem>();
            foreach (int iItemID in theGame.playerBulkSaleList)
            {
                dmItem i = h.RemoveItemByID(iItemID, false);
                packedItems.Add(i);
            }
            foreach (dmItem i2 in packedItems)
            {
                AddItemToInventoryList(i2);
            }
            h.ChangeMoney(iCoinValueOfTrashItems);
            theGame.AddStringToLog(h.Name + " sold off [his] crap and got " + dmUtilities.ConvertIntToCoinString(iCoinValueOfTrashItems) + " in return!", h, false);
            dmAudio.PlayFX("pickup_coin");
            iCoinValueOfTrashItems = 0;
            theGame.playerBulkSaleList.Clear();
            bPlayerHasntBoughtAnything = false;
        }

        public override void Died(dmActor killer)
        {
            base.Died(killer);
        }

        /// <summary>
        /// A dead keeper refuses use. The hero gets the refusal or the shop menu, and any other
        /// living user is allowed without a dialog.
        /// </summary>
        public override bool AllowObjectToBeUsed(dmUsableActor usableActor, dmActor user, dmGame theGame)
        {
            if (bDead == true)
            {
                return false;
            }
            if (user == theGame.dungeonMans)
            {
                if (!CheckRejectHeroBecauseP2L((user as dmHero), theGame))
                    PostShopDialog((dmHero)user);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Clears any pending conversation and recalculates rank, then restocks when the shop is
        /// empty or has gained prestige. If a restock is due and tapped_out_by_player is "true",
        /// the sold-out dialog replaces the menu. The response order is what
        /// ProcessDialogResponse's indices 0 to 4 expect.
        /// </summary>
        protected virtual void PostShopDialog(dmHero hero)
        {
            strConversation = "";
            dmGame theGame = dmUtilities.theGame;
            CalculateShopRank();
            if ((IsInventoryEmpty()) || iNewProsperityRanksForInventory > 0)
            {
                if (this.GetScriptVar_String("tapped_out_by_player") == "true")
                {
                    TellPlayerThatIHaveNoStuff(hero);
                    return;//FORCE DIALOG OVER
                }
                PrepareShopInventory(theGame);
            }
            string[] responses = new string[5];
            responses[0] = "Let me see what you have for sale!";
            responses[1] = "I'd like to sell some of these excess loots.";
            responses[2] = "Please buy all my non magical, non equipped gear.";
            responses[3] = "Please buy all my arms and armor that aren't equipped or locked.";
            responses[4] = "Nothing, I'll be leaving now.";
            string confirmThatPersonIsAPlayer = "What can I do for ya?";
            // Heroes with the aristocrat class feature bit get a different greeting line with the
            // same responses.
            if ((hero.enabledClassFeatures & (ulong)ClassFeatures.aristocrat) != 0)
            {
                confirmThatPersonIsAPlayer = "Oh my! Look at this discerning customer. Only the best goods for you my friend!";
            }
            dmDialogBox box = new dmDialogBox(this, confirmThatPersonIsAPlayer, responses);

            theGame.SpawnDialog(box);
        }

        /// <summary>
        /// The text of response 1 depends on whether the hero holds at least the required count of
        /// the restock item. The reply goes through onReceiveInput to
        /// OnPlayerResponseToMeBeingSoldOut, not to ProcessDialogResponse.
        /// </summary>
        virtual protected void TellPlayerThatIHaveNoStuff(dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;
            string strDialogText = "Looks like you cleaned me out! I've got nothing left to sell to you, just a whole mess of your coin. Thanks!";
            string[] responses = new string[2];
            responses[0] = "Oh, well, enjoy your retirement I guess?";
            int quantityRequired = 0;
            string archetypeToGrant = GetItemArchetypeToRestockShop(ref quantityRequired);
            int quantityOwned = hero.GetItemQuantity(archetypeToGrant);
            responses[1] = GetPlayerLineForOfferingPurloinedInventory(quantityOwned >= quantityRequired);
            dmDialogBox box = new dmDialogBox(this, strDialogText, responses);
            box.onReceiveInput = OnPlayerResponseToMeBeingSoldOut;
            theGame.SpawnDialog(box);
        }

        /// <summary>
        /// Subclasses override this pair to change the restock item, the count needed and the
        /// sprite thrown; the base needs five.
        /// </summary>
        virtual protected string GetItemArchetypeToRestockShop(ref int quantityRequired)
        {
            quantityRequired = 5;
            return "item_purloined_inventory";
        }

        virtual protected string GetSpriteNameForRestockShop()
        {
            return "purloined_inventory_sprite";
        }

        /// <summary>
        /// Response 0 does nothing, and so does response 1 without enough restock items. Otherwise
        /// the required items are removed one by one, each with a thrown sprite, and the tapped-out
        /// flag is cleared. A GetShopLevelUpChance percent roll may level the shop, and the
        /// thank-you dialog waits for the animation.
        /// </summary>
        virtual public void OnPlayerResponseToMeBeingSoldOut(int iResponseNum, dmDialogBox oldbox)
        {
            if(iResponseNum <= 0)
            {
                return;
            }
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;
            int quantityRequired = 0;
            string archetypeToGrant = GetItemArchetypeToRestockShop(ref quantityRequired);
            int quantityOwned = hero.GetItemQuantity(archetypeToGrant);
            float delay = 0.0f;
            if(quantityOwned >= quantityRequired)
            {
                for(int i = 0; i < quantityRequired; ++i)
                {
                    hero.RemoveItemFromInventory(archetypeToGrant, true);
                    dmUtilities.TossSpriteToSpawnActor(hero.Location, Location, null, GetSpriteNameForRestockShop(), delay);
                    // With five items, the sprites launch at 0, 0.2, 0.4, 0.6 and 0.8 seconds,
                    // leaving delay at 1.0.
                    delay += 0.2f;
                }
                this.SetScriptVar_String("tapped_out_by_player", "false");
                string strNormalLine = "Wow, look at all this stuff! I'm back in business, thank you!";
                string[] normalResponses = new string[1];
                normalResponses[0] = "Now I will pay you money to buy the things in the crates I just gave you for free.";
                if (dmUtilities.RollDice("1d100") <= GetShopLevelUpChance())
                {
                    //level up
                    LevelUpMyShop();
                    dmEmitter launchedCharms = dmUtilities.theGame.SpawnEmitterFromArchetype("power_up_emitter");
                    launchedCharms.SetStartDelay(delay + 0.2f);
                    theGame.PrepareDelayedJuggle(this, 4.0f, null, delay + 0.2f);
                    // The level-up effect starts 0.2 s after the last sprite slot, and the dialog
                    // moves a further second back, to 2.0 s with five items.
                    delay = delay + 1.0f;
                    launchedCharms.sfx_launch = "buff_weapon";
                    launchedCharms.Location = this.Location;
                    launchedCharms.ModifyVFXColors(Color.Green, Color.GreenYellow);

                    strNormalLine = "Whoa!! There's some rather ^lprestigious^7 stuff in here! This will really take my shop the ^3to the next level.^7";
                    normalResponses[0] = "That's a little on the nose, don't you think?";
                }
                dmDialogBox normalBox = new dmDialogBox(this, strNormalLine, normalResponses);
                theGame.SpawnDialog(normalBox, delay);
                // Stock is rolled immediately, before the dialog appears. The recalculated rank
                // keeps the gained prestige in a town through Math.Max, but outside a town
                // prestige returns to 0.
                PrepareShopInventory(theGame, -1);
            }

        }

        virtual protected int GetShopLevelUpChance()
        {
            return 30; //percent
        }

        /// <summary>
        /// Adds one prestige point. When a category is known, it rerolls the item table at the new
        /// base-plus-prestige rank so later stock draws from it.
        /// </summary>
        virtual protected void LevelUpMyShop()
        {
            this.iShopPrestige++;
            if (!string.IsNullOrEmpty(strShopCategory))
            {
                strMyShopItemTable = dmUtilities.RollOnTable(strShopCategory, iBaseShopRank + iShopPrestige);
            }
        }

        virtual protected string GetPlayerLineForOfferingPurloinedInventory(bool bHasEnough)
        {
            if (bHasEnough)
            {
                return "I can give you these ^o" + 5 /*value comes from GetItemArchetypeToRestockShop*/ + " Purloined Inventory^7 here, want to crack them open and get back in business? Maybe we'll both be ^llucky^7 and there will be some good stuff inside!";
            }
            return "Maybe one day I'll just happen to come across crates of shopkeeper inventory that I can give to you.";
        }

        virtual public bool HandlePurchaseThroughSpecialLogic(dmItem itemInCurrentTransaction)
        {
            return false;
        }

        /// <summary>
        /// Purges current stock, then reads the archetype,count pairs written by
        /// ExportInventoryArchetypesToString; "empty" leaves the shop empty. For example, "a,2,b,1"
        /// spawns two of a and one of b. The string must hold whole pairs, since each name is read
        /// together with the part after it.
        /// </summary>
        virtual public void LoadInventoryFromString(string inventoryString)
        {
            PurgeInventory();
            if(inventoryString == "empty")
            {
                return;
            }
            string[] parts = inventoryString.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < parts.Length; i += 2)
            {
                string archetype = parts[i];
                int grantedQuantity = dmUtilities.GetIntValue(parts[i + 1]);
                for(int j = 0; j < grantedQuantity; ++j)
                {
                    dmItem granted = dmUtilities.theGame.SpawnItemFromArchetype(archetype);
                    AddItemToInventoryList(granted);
                }
            }
        }

        /// <summary>
        /// Counts stock per archetype name and joins the results as comma-separated name,count
        /// pairs in dictionary order, for example two a and one b give "a,2,b,1". No stock gives
        /// "empty", which LoadInventoryFromString recognises.
        /// </summary>
        virtual public string ExportInventoryArchetypesToString()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            foreach(dmItem i in EnumerateAllInventoryItems())
            {
                if(dict.ContainsKey(i.ArchetypeName))
                {
                    dict[i.ArchetypeName] += 1;
                }
                else
                {
                    dict[i.ArchetypeName] = 1;
                }
            }
            if(dict.Count == 0)
            {
                return "empty";
            }
            string working = "";
            string sep = "";
            foreach(KeyValuePair<string, int> kvp in dict)
            {
                working += sep + kvp.Key + "," + kvp.Value.ToString();
                sep = ",";
            }
            return working;
        }

        /// <summary>
        /// Friendly mouseover on any shopkeeper shows the shop action.
        /// </summary>
        public override MouseActionState GetMouseActionForFriendlyMouseover()
        {
            return MouseActionState.shop;
        }
    }
}
