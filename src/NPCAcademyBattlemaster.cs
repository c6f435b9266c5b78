/*
 * Runs the Academy Battlemaster's conversation with the hero as a small state machine keyed by a
 * string. Bumping into him opens one of two dialogs, chosen by whether any Proofs of Stremf have
 * been delivered. Each method that builds a dialog stores a conversation key in strConversation
 * before spawning it. ProcessDialogResponse then switches on that key to read the chosen response
 * index. A response can enter proof-spending mode, explain the points again, toss a Psychofocus,
 * or clear the unspent points after a confirmation dialog. Proof and point counts are read from
 * dmGazetteer.academyProgress each time and are not cached here.
 */
using System.Linq;

namespace DungeonMans
{
    public class NPCAcademyBattlemaster : dmTownsmans
    {
        /// <summary>
        /// Only a count of exactly 1 gets the singular form, so 0 and 2 both read "Proofs of
        /// Stremf".
        /// </summary>
        private string ProofString(int iCount)
        {
            return iCount == 1 ? "Proof of Stremf" : "Proofs of Stremf";
        }
        /// <summary>
        /// Holds the key of the most recently spawned dialog, which ProcessDialogResponse uses to
        /// decide what a response index means. It starts null, which falls to the default case, so
        /// responses are ignored until a Talk or Confirm method has run.
        /// </summary>
        string strConversation;

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only the hero triggers the conversation; any other actor gets the base encroach
            // handling.
            if (encroacher != theGame.dungeonMans)
                return base.EncroachedBy(encroacher, theGame);
            dmHero hero = (dmHero)encroacher;
            // With this modifier active the hero gets a one-response dialog instead.
            // strConversation is left as it was, and hero.dialogReason is set to a plain dialog.
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.academy_no_battlemaster) > 0)
            {
                dmDialogBox newDialog = new dmDialogBox();
                newDialog.dialogInstigator = this;
                newDialog.strDialogText = "You listen here. You listen good. I am erupting with molten pride, puffing out my warrior chest, all because you were bold enough to choose not to interact with me. Ever. For your whole life. \n \n ";
                newDialog.strDialogText += "What I have for YOU is a trembling ziggurat of respect for the choices you will die with. What I do NOT have for you is any way of spending your ^oProofs of Stremf^7.";
                newDialog.dialogResponses[0] = "I asked for this.";
                newDialog.iNumResponses = 1;
                theGame.SpawnDialog(newDialog, 0);
                hero.dialogReason = HeroDialogReason.HERODR_JustADialog;
                return false;
            }
            // The unlock count is the total of proofs ever delivered. With 0 the hero gets the
            // recruitment speech; with 1 or more the hero is offered points to spend. The hero
            // branch returns false whichever dialog is shown.
            if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF) > 0)
                TalkToNewHeroAboutSpendingStremf(hero);
            else
                TalkToNewHero(hero);
            return false;
        }

        private void TalkToNewHeroAboutSpendingStremf(dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;


            // iStremf is the total delivered to the academy, while iPoints is the balance still
            // unspent. For example, 3 proofs and 5 points show as "3 Proofs of Stremf" and "5
            // points".
            int iStremf = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);
            int iPoints = dmGazetteer.academyProgress.iUnspentProofsOfStremf;

            string strBlurb = "Real Hero ^5" + hero.Name + "^7, staying frosty and on the bounce, as always! Listen with both ears: it seems like the academy stockpile is ^3" + iStremf + " " + ProofString(iStremf) + "^7 collected, ";
            strBlurb += "and you have ^3" + iPoints + " " + dmUtilities.Pluralize("point", iPoints) + "^7 left to spend on ^3improving your base stats!^7 You can spend them now, or whenever you like!";

            dmDialogBox newDialog = new dmDialogBox();
            newDialog.dialogInstigator = this;
            newDialog.strDialogText = strBlurb;
            // Response indexes 0 to 4 map to the "offer_spend_points" case. Index 2 has no branch
            // there, so choosing it just ends the conversation.
            newDialog.iNumResponses = 5;
            newDialog.dialogResponses[0] = "Let's get to spending!";
            newDialog.dialogResponses[1] = "I'm... not so sure those numbers are right.";
            newDialog.dialogResponses[2] = "Not today, Battlemaster. You just hold on to those points.";
            newDialog.dialogResponses[3] = "Battlemaster, can you toss me a spare ^3Pyshcofocus^7 ?";
            newDialog.dialogResponses[4] = "Please clear away all the points I haven't spent yet.";
            strConversation = "offer_spend_points";
            theGame.SpawnDialog(newDialog, 0);
        }

        private void TalkToNewHero(dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;
            string strBlurb = "Alright you mewling zero-level scrublets, pay attention! Here's ^5" + hero.Name + "^7, a REAL hero. And what Real Hero ^5" + hero.Name + "^7 is gonna do for us is ";
            strBlurb += "^3head out into the world and defeat Champions^7, those monsters with the glowing red aura. You crush them like there's no tomorrow, and bring back the ";
            strBlurb += "^oProofs of Stremf^7 that they drop. Bring 'em back, and you'll be making yourself stronger AND bolstering every future Academy graduate. Isn't that right ^5" + hero.Name + "^7?";

            dmDialogBox newDialog = new dmDialogBox();
            newDialog.strDialogText = strBlurb;
            newDialog.dialogInstigator = this;
            // Responses 0 to 3 are flavour lines; in the "opening" case only index 4 has an
            // effect.
            newDialog.iNumResponses = 5;
            newDialog.dialogResponses[0] = "Sir yes sir!";
            newDialog.dialogResponses[1] = "Sure thing hoss.";
            newDialog.dialogResponses[2] = "Mark this day, recruits, for Real Hero ^5" + hero.Name + "^7 sets off in the name of War and Victory, and shall return atop a dragon of thunder clutching a thousand skulls!";
            newDialog.dialogResponses[3] = "k.";
            newDialog.dialogResponses[4] = "Hey while I'm here can you toss me a fresh ^3Psychofocus^7? Thanks!";
            strConversation = "opening";
            theGame.SpawnDialog(newDialog, 0);
        }

        private void TalkExplainPointsAgain(dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;

            int iStremf = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);
            int iPoints = dmGazetteer.academyProgress.iUnspentProofsOfStremf;

            string strBlurb = "Oh you think because I'm ripped like a tall stack of buffalo I can't do math? It's real simple. ";
            strBlurb += "New graduates get a fresh pile of ^3one point^7 for every ^oProof of Stremf^7 delivered to the Academy by graduates prior. ";
            strBlurb += "When YOU bring back a ^oProof of Stremf^7, YOU get two more points to spend. These points ^3don't carry over^7, so spend them with confidence, knowing the next graduate will get a pile just as big, if not bigger!";

            dmDialogBox newDialog = new dmDialogBox();
            newDialog.dialogInstigator = this;
            newDialog.strDialogText = strBlurb;
            // Index 0 goes on to spending mode; index 1 has no branch and ends the conversation.
            newDialog.iNumResponses = 2;
            newDialog.dialogResponses[0] = "I understand! I'd like to spend some points now.";
            newDialog.dialogResponses[1] = "I understand! That's all for now.";
            strConversation = "explain_again";
            theGame.SpawnDialog(newDialog, 0);
        }

        /// <summary>
        /// Several branches spawn a new dialog, and that dialog overwrites strConversation. The
        /// next response is therefore read under the new key, for example "offer_spend_points" then
        /// response 4 then "burn_proofs_or_nah".
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            switch (strConversation)
            {
                case "offer_spend_points":
                    if (iResponseNum == 0) // spend
                        theGame.EnterSpendProofsMode();
                    else if (iResponseNum == 1) //explain
                        TalkExplainPointsAgain(theGame.dungeonMans);
                    else if (iResponseNum == 3)
                        TossPsychofocus();
                    else if (iResponseNum == 4)
                        ConfirmBurnProofs();
                    break;
                case "burn_proofs_or_nah":
                    if (iResponseNum == 0)
                    {
                        // Only the spendable balance is zeroed. The delivered-proof unlock count
                        // is untouched, so the next hero still sees the stockpile.
                        dmGazetteer.academyProgress.iUnspentProofsOfStremf = 0;
                        dmAudio.PlayUIFX("poof_disappear");
                        // The poof plays on the hero and the breaking effect plays on the
                        // Battlemaster.
                        theGame.SpawnEmitterFromArchetype("summoning_poof").Location = theGame.dungeonMans.Location;
                        theGame.SpawnEmitterFromArchetype("emitter_proof_break_explosion").Location = Location;
                    }
                    else
                        TalkToNewHeroAboutSpendingStremf(theGame.dungeonMans);
                    break;
                case "explain_again":
                    if (iResponseNum == 0)
                        theGame.EnterSpendProofsMode();
                    break;
                case "opening":     // level 1 can't deliver Stremfs, so no bonus options here to spend Stremf points
                    if (iResponseNum == 4)
                        TossPsychofocus();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Nothing is cleared here; the points are zeroed only when response 0 comes back under the
        /// "burn_proofs_or_nah" key.
        /// </summary>
        private void ConfirmBurnProofs()
        {

            dmGame theGame = dmUtilities.theGame;

            int iStremf = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);
            int iPoints = dmGazetteer.academyProgress.iUnspentProofsOfStremf;

            string strBlurb = "Got something to prove, Swaggermans? ^n^nI can reset the count to ^1zero^7 for ^3you^7. ^n^nWhen you die -- sometime in the next ten minutes I'm sure -- the next graduate will have the option of using the Proofs as normal.";

            dmDialogBox newDialog = new dmDialogBox();
            newDialog.dialogInstigator = this;
            newDialog.strDialogText = strBlurb;
            newDialog.iNumResponses = 2;
            newDialog.dialogResponses[0] = "I don't want support from previous graduates, please set the count to ^1zero^7 for me.";
            newDialog.dialogResponses[1] = "I've changed my mind. I can do that. I can do whatever I want!";
            strConversation = "burn_proofs_or_nah";
            theGame.SpawnDialog(newDialog, 0);
        }

        private void TossPsychofocus()
        {
            dmGame theGame = dmUtilities.theGame;

            dmItem tossedLoot = dmUtilities.theGame.SpawnItemFromArchetype("neck_psychofocus");
            // If the archetype fails to spawn, no item is tossed, but the shout is still logged.
            if (tossedLoot != null)
            {
                // The landing tile is searched around the Battlemaster's own Location, and the
                // item is thrown from there.
                WorldTile hereilivepsychotogether = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                dmUtilities.TossLoot(Location, hereilivepsychotogether.Location, tossedLoot, false);
            }
            theGame.AddStringToLog("^3The Academy Battlemaster^7 shouts: 'Ab-sooo-lutely!'");
        }

    }
}
