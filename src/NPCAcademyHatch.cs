using System;

namespace DungeonMans
{
    /// <summary>
    /// Professor Hatch, Ovomanser, in the academy's poultry corral. He sells poultry goods for
    /// eggs and burger points, buys bird steaks, and keeps the battle poultry that wander the
    /// academy.
    /// </summary>
    public class NPCAcademyHatch : dmEggShopkeeper
    {
        protected override void PostShopDialog(dmHero hero)
        {
            string[] responses = new string[3];
            responses[0] = "Let me see your poultry goods!";
            responses[1] = "I've brought you some bird steaks.";
            responses[2] = "Nothing for now, thanks.";
            dmDialogBox box = new dmDialogBox(this, "Eggs, my friend, are the purest vessel of Cyriro there is. What can the Ovomanser do for you?", responses);
            dmUtilities.theGame.SpawnDialog(box);
        }

        /// <summary>
        /// Answer 0 opens the shop to buy, answer 1 lists the hero's steaks for sale.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            if (iResponseNum == 0)
            {
                SetScriptVar_Object_WillNotSerialize("opening_transaction", TransactionType.BuyBirdStuff);
            }
            else if (iResponseNum == 1)
            {
                SetScriptVar_Object_WillNotSerialize("opening_transaction", TransactionType.PlayerSellMeat);
            }
            else
            {
                return;
            }
            OpenShop(theGame, theGame.dungeonMans);
        }

        /// <summary>
        /// Battle poultry left in the academy (pet birds no hero keeps) become Hatch's to look
        /// after; dead or vanished ones are dropped from his list.
        /// </summary>
        public void UpdateWanderingPoultryList(dmAcademy academy)
        {
            CullDeadOrNulledPetsFromList();
            dmHero hero = dmUtilities.theGame.dungeonMans;
            foreach (WorldTile tile in academy.worldTileData)
            {
                if (tile == null)
                {
                    continue;
                }
                foreach (dmObject obj in tile.ContainedObjects())
                {
                    dmPetBird bird = obj as dmPetBird;
                    if (bird != null && !bird.bDead && bird.GetKeeper() != this && (hero == null || bird.GetKeeper() != hero))
                    {
                        RegisterNewPet(bird);
                    }
                }
            }
        }
    }
}
