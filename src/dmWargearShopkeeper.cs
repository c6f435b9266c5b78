/*
 * Lets the player move items between their inventory and the shared wargear storage in dmArmory,
 * reusing the shop screen. PrepareShopInventory fills the shop side from a copy of
 * dmArmory.wargearStorage, and OpenShop puts the game into TakeWargear mode. BuyFromPlayer instead
 * lists the player's storable items and switches to StoreWargear. The two banter methods build the
 * confirmation prompt and show used versus total storage slots.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    public class dmWargearShopkeeper : dmShopkeeper
    {
        public override void OpenShop(dmGame theGame, dmCreature customer)
        {
            base.OpenShop(theGame, customer);
            // Set after base.OpenShop so that this transaction type is the one in effect when the
            // method returns.
            theGame.currentTransactionType = TransactionType.TakeWargear;
            dmUtilities.AddStringToLog("DisplayInventoryList Count " + theGame.displayInventoryList.Count.ToString());
        }
        public override void PrepareShopInventory(dmGame theGame)
        {
            CopyInventoryFrom(dmArmory.wargearStorage);
        }

        public override void BuyFromPlayer(dmGame theGame)
        {
            theGame.FillInventoryListWithItems(typeof(dmItem), false);
            // Only items whose CanBeStoredAsWargear() is true stay in the list, so the player
            // cannot pick anything the storage would not accept.
            theGame.displayInventoryList.RemoveAll(d => d.myItem.CanBeStoredAsWargear()==false);
            // Sort after filtering so that the list order and the index reset below refer to the
            // same final list.
            theGame.displayInventoryList.Sort(dmUtilities.SortInventoryItems);
            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.StoreWargear;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            // Selection starts on the first row of the left side; a stale index could point past
            // the end of the new list.
            theGame.iSelectedInventoryItemIndex = 0; 
        }

        public override void GetBanterForPurchase(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = "Take this item out of Wargear Storage?";
            strEnd = "Storage Slots: " + dmArmory.wargearStorage.Count.ToString() + "/" + dmArmory.iNumArmoryStorageSlots.ToString();
            // The ^1…^7 markers are added only when the count equals the slot limit, for example
            // 20/20.
            if (dmArmory.wargearStorage.Count == dmArmory.iNumArmoryStorageSlots)
                strEnd = "^1" + strEnd + "^7";
        }

        public override void GetBanterForSale(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = "Place this item in Wargear Storage?";
            strEnd = "Storage Slots: " + dmArmory.wargearStorage.Count.ToString() + "/" + dmArmory.iNumArmoryStorageSlots.ToString();
            if (dmArmory.wargearStorage.Count == dmArmory.iNumArmoryStorageSlots)
            {
                strEnd = "^1"+strEnd+"^7";
            }
        }
    }
}
