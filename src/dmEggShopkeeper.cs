/*
 * Runs a shop that trades in two currencies: "Unhatched Battle Poultry" eggs carried by the hero
 * and the hero's "burger_points" script variable. OpenShop rebuilds both price tables and the egg
 * list, then reads the "opening_transaction" script variable to either stock the shop with priced
 * items or list the hero's bird steaks for selling. PlayerMakePurchase and the banter methods read
 * the tables and egg list that OpenShop filled, so the shop must be opened first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmEggShopkeeper : dmShopkeeper
    {
        /// <summary>
        /// Archetype name to the number of eggs charged for it.
        /// </summary>
        private Dictionary<string, int> itemsThatCostEggs = new Dictionary<string, int>();
        /// <summary>
        /// Archetype name to the burger-point price.
        /// </summary>
        private Dictionary<string, int> itemsThatCostBurgerPointsMap = new Dictionary<string, int>();

        /// <summary>
        /// The hero's eggs that count as payment; used both for the displayed count and as the pool
        /// removed on an egg purchase.
        /// </summary>
        private List<dmBirdEgg> tradeableEggs = new List<dmBirdEgg>();

        public override void OpenShop( dmGame theGame, dmCreature customer )
        {
            // Clearing first matters because Dictionary.Add throws on a duplicate key when the
            // shop is opened again.
            itemsThatCostEggs.Clear();
            

            itemsThatCostEggs.Add("poultry_protection_potion", 5);
            itemsThatCostEggs.Add("power_pruning_poultice", 5);
            itemsThatCostEggs.Add("passionate_poultry_poultice", 5);
            itemsThatCostEggs.Add("bird_rename_card", 5);

            itemsThatCostBurgerPointsMap.Clear();
            itemsThatCostBurgerPointsMap.Add("weapon_cawhammer", 500);
            itemsThatCostBurgerPointsMap.Add("item_porkloin_inventory", 50);
            itemsThatCostBurgerPointsMap.Add("large_rejuv_potion_academy", 30);
            itemsThatCostBurgerPointsMap.Add("consumable_axe_destroy_trees", 10);

            CountHeroSellableEggs();

            // The script variable is stored as an object and cast to the transaction type.
            theGame.currentTransactionType = (TransactionType)GetScriptVar_Object("opening_transaction");
            if ( theGame.currentTransactionType == TransactionType.BuyBirdStuff )
            {
                // PLAYER BUYS FROM SHOPKEEPER
                PrepareShopInventory( theGame );
                theGame.FillInventoryListWithShopkeeperInventory( this );
            }
            else
            {
                // PLAYER SELLS TO SHOPKEEPER
                BuyFromPlayer( theGame );
            }

            dmAudio.PlayFX("shop_coin", 0.0f);

            // Done after the lists are filled, putting the game in shop mode with this shopkeeper
            // as the target and the first item selected.
            theGame.bShopMode = true;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;      // just start on the left side
            theGame.iSelectedInventoryItemIndex = 0;

        }


        /// <summary>
        /// Only dmBirdEgg items whose Name is exactly "Unhatched Battle Poultry" are kept; other
        /// eggs are skipped.
        /// </summary>
        private void CountHeroSellableEggs()
        {
                // count eggs
            tradeableEggs.Clear();

            IList<dmItem> invList = dmUtilities.theGame.dungeonMans.GetInventoryList();
            foreach ( dmItem invItem in invList )
            {
                dmBirdEgg thisEgg = invItem as dmBirdEgg;
                if (thisEgg != null && thisEgg.Name == "Unhatched Battle Poultry")
                {
                    tradeableEggs.Add(thisEgg);
                 }
            }
        }

        /// <summary>
        /// Clears the previous stock, then spawns one fresh identified item per price entry,
        /// egg-priced items first.
        /// </summary>
        public override void PrepareShopInventory(dmGame theGame)
        {
            RemoveAllInventoryFromGame();

            foreach ( KeyValuePair<string, int> purchase in itemsThatCostEggs )
            {
                dmItem purchaseTarget = theGame.SpawnItemFromArchetype(purchase.Key);
                purchaseTarget.bIsIdentified = true;

                AddItemToInventoryList( purchaseTarget );
            }

            foreach ( KeyValuePair<string, int> purchase in itemsThatCostBurgerPointsMap )
            {
                dmItem purchaseTarget = theGame.SpawnItemFromArchetype(purchase.Key);
                purchaseTarget.bIsIdentified = true;

                AddItemToInventoryList( purchaseTarget );
            }
        }

        /// <summary>
        /// Lists only the hero's dmEnemyBirdSteak items, sorted.
        /// </summary>
        public override void BuyFromPlayer(dmGame theGame)
        {
            // this is where we'll handle sales rules for the egg shopkeeper
            theGame.FillInventoryListWithItems( typeof(dmEnemyBirdSteak), false );
            theGame.displayInventoryList.Sort( dmUtilities.SortInventoryItems );
        }

        public override void GetBanterForPurchase(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            int scoreValue = 1;
            dmEnemyBirdSteak steak = itemSelected as dmEnemyBirdSteak;
            if ( steak != null )
            {
                // Value grows as 5 to the power of the champion points: 0 points gives 1, 2 gives
                // 25; any item that is not a steak stays at 1.
                scoreValue = (int)System.Math.Pow( 5, steak.GetChampionPoints() );
            }
            strFirst = "Burger points value: " + scoreValue;

            // A negative balance is shown as 0.
            int playerCurrentScore = System.Math.Max( dmUtilities.theGame.dungeonMans.GetScriptVar_Int("burger_points"), 0 );
            strEnd = "Burger Points: " + playerCurrentScore;
        }

        public override void GetBanterForSale(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            if ( itemSelected == null )
                return;

            // The egg table is checked first; an item in neither table leaves both strings as they
            // were.
            if ( itemsThatCostEggs.ContainsKey(itemSelected.ArchetypeName) )
            {
                int num = itemsThatCostEggs[itemSelected.ArchetypeName];
                strFirst = "This will cost you " + num + " ^3Unhatched Battle Poultry^7";
                int heroEggCount = tradeableEggs.Count;
                strEnd = "Current egg count: " + heroEggCount + ".";
            }
            else if ( itemsThatCostBurgerPointsMap.ContainsKey(itemSelected.ArchetypeName))
            {
                int num = itemsThatCostBurgerPointsMap[itemSelected.ArchetypeName];
                strFirst = "This will cost you " + num + " ^3Burger Points^7";
                int playerCurrentScore = System.Math.Max( dmUtilities.theGame.dungeonMans.GetScriptVar_Int("burger_points"), 0 );
                strEnd = "Your Burger Points: " + playerCurrentScore + ".";
            }
        }

        /// <summary>
        /// Returns false and changes nothing if the hero cannot pay. Otherwise the price is taken,
        /// a newly spawned item of the same archetype is given to the hero, and the shop list is
        /// refreshed.
        /// </summary>
        public bool PlayerMakePurchase( dmItem purchaseTarget )
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;

            int heroEggCount = tradeableEggs.Count;
            int heroBurgerPoints = hero.GetScriptVar_Int("burger_points");

            if ( itemsThatCostEggs.ContainsKey( purchaseTarget.ArchetypeName ) )
            {
                int numToRemove = itemsThatCostEggs[purchaseTarget.ArchetypeName];
                if ( heroEggCount < numToRemove )
                    return false;

                for ( int i=0; i<numToRemove; ++i )
                {
                    // Removes the first numToRemove eggs in list order; the earlier count check
                    // keeps the index in range.
                    hero.RemoveItemFromInventory( tradeableEggs[i], true );
                }

                // Recounts so the list no longer holds the removed eggs.
                CountHeroSellableEggs();
            }
            else
            {
                int numToRemove = itemsThatCostBurgerPointsMap[purchaseTarget.ArchetypeName];
                if ( heroBurgerPoints < numToRemove )
                    return false;

                // Deducts by adding the negated price.
                hero.ModifyScriptVar_Int("burger_points", numToRemove * -1 );
            }

            // fresh item.  sterile.
            dmItem pItem = dmUtilities.theGame.SpawnItemFromArchetype( purchaseTarget.ArchetypeName );
            hero.GiveItemToCharacter( pItem, 1 );
            dmUtilities.theGame.FillInventoryListWithShopkeeperInventory( this );

            dmAudio.PlayUIFX( "pickup_coin" );
            return true;
        }



    }
}
