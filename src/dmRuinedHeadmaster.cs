/*
 * Turns the Proofs of Stremf the hero carries into academy unlocks at a statue. When the hero
 * steps onto it, EncroachedBy shows a dialog. That dialog offers a second response only if the
 * hero carries proofs or still has unspent ones. Picking that response (index 1) goes to
 * ProcessDialogResponse, which cashes in every carried proof first and then opens the game's
 * proof-spending mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmRuinedHeadmaster : dmUsableActor
    {
        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Response 1 can only be picked when DisplayDialog_UseStatue offered two responses.
        /// Cashing in runs before EnterSpendProofsMode, so the carried proofs are recorded as
        /// unlocks and removed before spending starts. Response 0 does nothing beyond the base
        /// call.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            if (iResponseNum == 1)
            {
                CashInOnlyProofs();
                theGame.EnterSpendProofsMode();
            }
            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        void DisplayDialog_UseStatue()
        {
            // Two separate sources: proofs still in the backpack are found by archetype name,
            // while unspent proofs live in the shared academy progress and last between visits.
            bool bHasProofs = (dmUtilities.theGame.dungeonMans.GetItemInInventoryOfThisArchetype("academyitem_proof_of_stremf") != null);
            bool bHasUnspentProofs = (dmGazetteer.academyProgress.iUnspentProofsOfStremf > 0);

            dmDialogBox statueDialog = new dmDialogBox();
            statueDialog.dialogInstigator = this;
            statueDialog.strDialogText = "This broken monument is the last object standing amid the ruin of what must have been a place of glory. ";
            statueDialog.strDialogText += "The stone is defiant; sundered by vandals, corrupted by the elements, it refuses to yield. If ever there was a testament to Stremf, it is here. ";
            // Carried proofs take priority in the text; the leftover-power line only shows when
            // nothing is carried.
            if (bHasProofs == true)
            {
                statueDialog.strDialogText += "\n \n You feel an old yearning creeping over you. The ^oProofs of Stremf^7 you carry in your backpack long to be offered to this statue.";
            }
            else if (bHasUnspentProofs == true)
            {
                statueDialog.strDialogText += "\n \n There is still power in this statue from ^oProofs of Stremf^7 you have deposited before.";
            }
            // With one response, the offering line in dialogResponses[1] is filled in but not
            // shown, so index 1 can't be chosen.
            statueDialog.iNumResponses = bHasProofs || bHasUnspentProofs ? 2 : 1;
            statueDialog.dialogResponses[0] = "It's up to me now. I'll make this right.";
            statueDialog.dialogResponses[1] = "Here you go, Statue. Let's make good use of these ^oProofs of Stremf^7";
            dmUtilities.theGame.SpawnDialog(statueDialog);
        }

        /// <summary>
        /// Each carried proof is cast to dmAcademyItem and recorded as an unlock. The items are
        /// only gathered during the loop and removed in a second pass, so the inventory is not
        /// changed while it is being enumerated.
        /// </summary>
        void CashInOnlyProofs()
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            string strArchetypeToLookFor = "academyitem_proof_of_stremf";
            List<dmItem> itemsToCash = new List<dmItem>();
            foreach (dmItem theItem in hero.GetInventoryList())
            {
                if (theItem.ArchetypeName == strArchetypeToLookFor)
                {
                    dmAcademyItem unlockItem = (dmAcademyItem)theItem;
                    itemsToCash.Add(unlockItem);
                    dmGazetteer.academyProgress.AddUnlock(unlockItem.academyUnlockType, unlockItem);
                }
            }

            // Checked on every cash-in against the running total. Once 500 or more proof unlocks
            // exist, every later visit calls AddUnlockedHeroSprite again.
            if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF) >= 500)
            {
                theGame.AddUnlockedHeroSprite("battlemaster");
            }
            // The pickup sound plays even when no proofs were found.
            dmAudio.PlayFX("pickup_proof");
            foreach (dmItem itemToRemove in itemsToCash)
            {
                hero.RemoveItemFromInventory(itemToRemove, true);
            }
        }

        /// <summary>
        /// Non-hero actors get false without reaching the base class. Heroes get the dialog, then
        /// the base result.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero == false)
            {
                return false;
            }

            DisplayDialog_UseStatue();



            return base.EncroachedBy(encroacher, theGame);
        }
    }
}
