/*
 * Runs a stationary shop whose goods are paid from a shared savings balance, the
 * "piggy_bank_coins" map script variable of the "overworld" map, rather than from the hero's gold.
 * PostShopDialog shows the balance and two choices, and ProcessDialogResponse either opens the
 * shop or shows a refusal, tracked through strConversation so the next answer returns to the main
 * dialog. Buying goes through HandlePurchaseThroughSpecialLogic, which deducts the item's base
 * value from the savings and gives the hero a new copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmSavingsShopkeeper : dmShopkeeper
    {
        /// <summary>
        /// Archetype names of the stock; rebuilt on every OpenShop.
        /// </summary>
        List<string> itemsThatCostSavings = new List<string>();

        public dmSavingsShopkeeper()
        {
            wanderMode = NPCWanderMode.NWM_HOLD_STILL;
        }

        public override void OpenShop( dmGame theGame, dmCreature customer )
        {
            itemsThatCostSavings.Clear();
            itemsThatCostSavings.Add("ham_oil_potion");
            itemsThatCostSavings.Add("personal_mystery_mask");
            itemsThatCostSavings.Add("slightly_tarnished_ring");
            itemsThatCostSavings.Add("scroll_xesperas_madness");
            itemsThatCostSavings.Add("academyitem_pig_farm_license");
            itemsThatCostSavings.Add("doorspike_launcher");
            
            PrepareShopInventory( theGame );
            theGame.FillInventoryListWithShopkeeperInventory(this);

            dmAudio.PlayFX("shop_coin", 0.0f);

            theGame.bShopMode = true;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;      // just start on the left side
            theGame.iSelectedInventoryItemIndex = 0;
        }

	    /// <summary>
	    /// The price is the item's base value: with savings of 100 and a price of 30, the balance
	    /// is set to 70. An archetype not in the stock list logs a console message and returns
	    /// false with no charge.
	    /// </summary>
	    public bool PlayerMakePurchase( dmItem purchaseTarget )
	    {
		    dmHero hero = dmUtilities.theGame.dungeonMans;

            int savings = dmGazetteer.GetMapScriptVar_Int( "piggy_bank_coins", "overworld" );

            if (itemsThatCostSavings.Contains(purchaseTarget.ArchetypeName))
            {
			    int numToRemove = purchaseTarget.GetItemBaseValue();
                if (savings < numToRemove)
                    return false;

                dmGazetteer.SetMapScriptVar_Int( "piggy_bank_coins", savings - numToRemove, "overworld", dmScriptVar.EVarFlags_Action.action_none );
            }
            else
            {
                dmUtilities.theGame.AddStringToConsole("^1Tried to buy a " + purchaseTarget.ArchetypeName + " from the Savings Piggy Shop, but that ain't there.");
                return false;
            }

            // fresh item.  sterile.
		    dmItem pItem = dmUtilities.theGame.SpawnItemFromArchetype( purchaseTarget.ArchetypeName );
		    hero.GiveItemToCharacter( pItem, 1 );
		    dmUtilities.theGame.FillInventoryListWithShopkeeperInventory( this );
    		
            dmAudio.PlayUIFX( "pickup_coin" );
		    return true;
	    }

        /// <summary>
        /// Checks affordability against the savings balance, not the hero's gold.
        /// </summary>
        public override bool PlayerCanAfford( int cost )
        {
            return ( dmGazetteer.GetMapScriptVar_Int( "piggy_bank_coins", "overworld" ) >= cost );            
        }

        public override bool HandlePurchaseThroughSpecialLogic( dmItem itemInCurrentTransaction )
        {
            PlayerMakePurchase(itemInCurrentTransaction);
            return true; // we take care of shopping ourselves via custom logic, just hand back true when something is dragged into slot
        }

        /// <summary>
        /// Clears the previous stock, then spawns one identified item per listed archetype.
        /// </summary>
        public override void PrepareShopInventory(dmGame theGame)
        {
            RemoveAllInventoryFromGame();

            foreach(string purchase in itemsThatCostSavings)
            {
                dmItem purchaseTarget = theGame.SpawnItemFromArchetype(purchase);
                purchaseTarget.bIsIdentified = true;

                AddItemToInventoryList( purchaseTarget );
            }
        }


        protected override void PostShopDialog( dmHero hero )
        {
            // Clearing the state means the next dialog answer is read as a main-menu choice.
            strConversation = "";
    	    dmGame game = dmUtilities.theGame;

		    string[] responses = 
		    {
			    "I want to spend some of the Academy Savings!",
                "You're a piggy bank, can't I just put my own gold into you and spend it that way?",
                null,
                null,
                null
		    };
    		
            int savings = dmGazetteer.GetMapScriptVar_Int( "piggy_bank_coins", "overworld" );
            string savingsStr = dmUtilities.ConvertIntToCoinString( savings );

		    string convMessage = "Welcome to the Academy Savings And Spendings Merchant uh sure. Rename later. ^n^n";

		        // A positive balance is shown as coins; zero or a negative balance shows how to
		        // fund the account instead.
		        if ( savings > 0 )
		        {
                    convMessage += "We have " + savingsStr + " stored away.";
		        }
		        else
		        {
                    convMessage += "The account is empty! Purchase a ^lPotbellied Wealth Generator^7 from a pig farmer, place it in the world, " +
                                   "and allow it to pick up coins. They will magically appear here.";
		        }
    		

		    dmDialogBox pBox = new dmDialogBox( this, convMessage, responses);

		    game.SpawnDialog( pBox );

        }

        /// <summary>
        /// While the refusal is showing, any answer returns to the main dialog, which also resets
        /// strConversation. Otherwise answer 0 opens the shop and answer 1 shows the refusal; other
        /// numbers do nothing.
        /// </summary>
        public override void ProcessDialogResponse( int iResponseNum, dmGame theGame, dmActor additionalActor=null )
        {
            if ( strConversation == "reject spend own coin" )
            {
                PostShopDialog(theGame.dungeonMans);
            }
            else if ( iResponseNum == 0 )
            {
                OpenShop( theGame, theGame.dungeonMans ); // that shops guy
            }
            else if ( iResponseNum == 1 )
            {
                strConversation = "reject spend own coin";

                string convMessage = "No, you may not place any of the coin you are carrying inside this piggy bank. This account is funded " +
                    "solely by the coin picked up by ^3Potbellied Wealth Generators^7 that you summon and place in the world.";
                string[] responses2 = 
                {
				    "Of course. I will accept this without any argument.",
                };

                dmDialogBox pBox = new dmDialogBox( this, convMessage, responses2 );
                theGame.SpawnDialog( pBox );
                return;
            }

        }

        public override void GetBanterForSale(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            string savings = dmUtilities.ConvertIntToCoinString( dmGazetteer.GetMapScriptVar_Int( "piggy_bank_coins", "overworld" ) );
            strFirst = "Remaining savings: " + savings;
            // The cost shown is the base value, the same amount PlayerMakePurchase deducts.
            strEnd = "Item Cost: " + dmUtilities.ConvertIntToCoinString( itemSelected.GetItemBaseValue() );
        }

    }
}
