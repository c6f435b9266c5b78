/*
 * Runs the academy librarian NPC, whose offer to identify scrolls depends on how far the library
 * has been built. EncroachedBy reacts only to the hero. A hero who has left the academy, or a
 * library with no unlocks, gets a rank-based description. Otherwise the first bump offers training
 * and later bumps only set a conversation key. ProcessDialogResponse carries out the offer when
 * the second reply is chosen, using the library rank from the academy progress data.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;


namespace DungeonMans
{
    public class NPCAcademyLibrarian : dmTownsmans
    {
        /// <summary>
        /// Set once the hero accepts; from then on EncroachedBy routes to SendHeroToAdventure
        /// instead of offering again.
        /// </summary>
        private  bool bAlreadyTrainedHero;
        /// <summary>
        /// Key naming the open dialog; only "offer training" is acted on when a reply arrives.
        /// </summary>
        private string strCurrentConversation;


        public NPCAcademyLibrarian()
        {
            bDontSwapWithHero = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher != theGame.dungeonMans)
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            dmHero pHero = (dmHero)encroacher;

            // The offer stands only while the hero has never left the academy; after leaving, the
            // hero only hears the description.
            if (pHero.bNeverLeftAcademy == false)
            {
                TalkAboutLibrary(theGame);
                return false;
            }
            

            // A library unlock count of zero also gives the description instead of an offer.
            if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY) > 0)
            {
                if (this.bAlreadyTrainedHero == true)
                {
                    SendHeroToAdventure(theGame);
                }
                else
                {
                    OfferHeroTraining(theGame);
                }
            }
            else
            {
                TalkAboutLibrary(theGame);
            }



            return false;

        }

        /// <summary>
        /// Only sets the conversation key; no dialog is spawned.
        /// </summary>
        private void SendHeroToAdventure(dmGame theGame)
        {

            this.strCurrentConversation = "off to adventure";


        }

        private void OfferHeroTraining(dmGame theGame)
        {
            this.strCurrentConversation = "offer training";

            string stRankText= "";

            // Ranks 1 to 4 pick a phrase. Any other rank leaves it empty, so the sentence runs
            // straight from "we possess" to the period.
            int iRank = dmGazetteer.academyProgress.GetLibraryRank();
            switch (iRank)
            {
                case 1: stRankText = "the most useless spells and inscriptions"; break;
                case 2: stRankText = "cantrips, party tricks, maybe a real spell or two"; break;
                case 3: stRankText = "workhorse spells, some of moderate power"; break;
                case 4: stRankText = "a great deal of magic some might call potent"; break;
            }


            String strPayload = "Another graduate? As if I wasn't busy enough. Fine, listen here: Thanks to the 'efforts' of previous Dungeonmens, we possess ";
            strPayload += stRankText;
            strPayload += ". ^3Before you leave the Academy^7, I am obligated to inform you that I can grant you the knowledge of what scrolls we possess so you may identify them on sight. The offer expires the moment you leave, so consider carefully.";
  
            dmDialogBox mastDialog = new dmDialogBox();
            mastDialog.dialogInstigator = this;
            mastDialog.strDialogText = strPayload;
            mastDialog.iNumResponses = 2;
            mastDialog.dialogResponses[0] = "No thanks, I don't think I need to be owing you any favors.";
            // This is reply index 1, the one ProcessDialogResponse treats as acceptance.
            mastDialog.dialogResponses[1] = "Well gee, if it isn't too much trouble: yes, please do your job.";


            theGame.SpawnDialog(mastDialog);
      
        }

        /// <summary>
        /// The key set here has no branch in ProcessDialogResponse, so the reply only closes the
        /// box.
        /// </summary>
        private void TalkAboutLibrary(dmGame theGame)
        {
            this.strCurrentConversation = "describe lab";

            string response = "";

            String strReceiver = "Oh. " + theGame.strPlayerName + ". Are you sure you're in the right place?";

            strReceiver += " \n \n ";

            // Ranks 0 to 4 add a paragraph. Any other rank leaves only the greeting and an empty
            // reply button.
            int iRank = dmGazetteer.academyProgress.GetLibraryRank();
            switch (iRank)
            {
                case 0:
                                    strReceiver += "As even you can see, this library is in ^3deplorable condition^7. It's as barren as my miserable wife's dusty womb and as empty as your rattling head. We're an embarassment to the written word. So get out, go adventure, and if somehow you manage to come back on your own two feet, maybe you can be so kind as to ^3give books you don't want to the Headmaster^7. He might be the only other person in this whole institution who won't just stuff them in his mouth.";
                    response = "Bring books I don't want back to the Headmaster, got it. Maybe he'll burn them while you watch, jerk.";
                    break;
                case 1:
                                    strReceiver += "Take a look around, " + theGame.strPlayerName + ". Here you see the fruits of a Dungeonmans's effort. You too will strive relentlessly in the hope that maybe, before you perish gurgling in a ditch somewhere, you will catch a fleeting glimpse of mediocrity, visible but ever out of reach. ^3This is a terrible Library^7 and likely always will be.";
                    response = "What's with the attitude!? You're the... gurgling mediocriglimpse... yeah!";
                    break;
                case 2: 
                                    strReceiver += "Yes, we have books here. Not all the books, or even most of the books, and we are still a ^3very bad Library^7. No doubt most of these books are beyond the reach of your primal curiosity, and may I remind you that regardless of your look of famished disappointment, none of them are for eating.";
                    response = "You're really harping on this. Do people actually eat books around here? I've never seen it happen.";
                    break;
                case 3: 
                                    strReceiver += "Books, everywhere, " + theGame.strPlayerName + "! Each of them likely paid for in the blood of Dungeonmens, a price I'd pay tenfold again in a heartbeat. That feeling welling up inside you? I feel it too: shame, deep shame for our ^3completely inadequate Library^7.";
                    response = "I don't think that feeling is shame, tough guy.";
                    break;
                case 4: 
                                    // Rank 4 assigns instead of appending, so this paragraph
                                    // replaces the greeting and its blank lines.
                                    strReceiver = "I never thought I'd see the day. Here, somehow, built on the bloodied backs of countless Dungeonmens, we are surrounded by all sorts of arcane knowledge. Books of every shape and size, some of which contain secrets from an age beyond the time of counting. Though it strains me to even shape the words, this is an ^3adequate Library, mostly.^7 That'll do, Dungeonmans. That'll do.";
                    response = "You realize at this point your approval means nothing to me, right?";
                    break;
            }


            dmDialogBox theBox = new dmDialogBox(this, strReceiver);
            theBox.iNumResponses = 1;
            theBox.dialogResponses[0] = response;
            


            theGame.SpawnDialog(theBox);


        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            String cc = this.strCurrentConversation;
            if (cc == "offer training")
            {
                if (iResponseNum == 1)
                {
                    // Identification takes the library rank at the moment of accepting, so what it
                    // covers follows the library's current build-out.
                    dmGazetteer.IdentifyRankOfConsumable("scroll", dmGazetteer.academyProgress.GetLibraryRank());

                    dmAudio.PlayFX( "academy_identify_scrolls", 0);
                    string stTalk = "Done. Now go find me some more books. You know, those heavy things made of paper with all the confusing little squiggles inside.";
                    string stGonzo = "Some of those books have pictures! Ha! Joke's on you, old man.";

                    dmDialogBox theBox = new dmDialogBox(this, stTalk);
                    theBox.iNumResponses = 1;
                    theBox.dialogResponses[0] = stGonzo;
                    theGame.SpawnDialog(theBox);


                    // Set after the dialog is spawned. Later bumps go to SendHeroToAdventure,
                    // which replaces the "offer training" key.
                    this.bAlreadyTrainedHero = true;

                }

                
            }

        }
    }
}
