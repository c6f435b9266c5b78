/*
 * Runs the academy alchemist's dialogs. When the hero bumps into it, it either offers one-time
 * potion identification or describes the lab, depending on the ALCHEMIST unlock count from
 * dmGazetteer.academyProgress. Each dialog stores its topic in strCurrentConversation before
 * SpawnDialog, and ProcessDialogResponse reads that topic back when the player answers. Only
 * accepting the training offer changes game state: it identifies potions up to the current unlock
 * rank.
 */
namespace DungeonMans
{
	public class NPCAcademyAlchemist : dmTownsmans
	{
		/// <summary>
		/// Topic of the last dialog this NPC opened. ProcessDialogResponse acts only on "offer
		/// training", so answers to "describe lab" do nothing.
		/// </summary>
		private string strCurrentConversation;

		public NPCAcademyAlchemist()
		{
			bDontSwapWithHero = true;

		}

		/// <summary>
		/// Actors other than the hero get the base behavior. For the hero it opens a dialog and
		/// returns false. Training is offered only while bNeverLeftAcademy is set and at least one
		/// alchemist unlock exists. Otherwise the lab talk is shown, so a hero back from the
		/// dungeon with 3 unlocks hears the case 3 lab text.
		/// </summary>
		public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if(encroacher != theGame.dungeonMans)
			{
				return base.EncroachedBy(encroacher, theGame);
			}
			// The cast holds because encroacher was just shown to be theGame.dungeonMans.
			dmHero theHero = (dmHero) encroacher;
			if(theHero.bNeverLeftAcademy == true)
			{
				if(dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST) > 0)
					OfferHeroTraining(theGame);
				else
					TalkAboutAlchemyLab(theGame);
			}
			else
			{
				TalkAboutAlchemyLab(theGame);
			}
			return false;
		}

		private void OfferHeroTraining(dmGame theGame)
		{
			strCurrentConversation = "offer training";
			string theWhatToIdentify = "";
			// Maps the unlock count to the range of potions offered. Counts outside 1 to 4 leave
			// theWhatToIdentify empty, so both the offer text and the acceptance line show a blank
			// phrase.
			switch( dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST) )
			{
				case 1:
					theWhatToIdentify = "the most basic potions and simple curatives";
					break;
				case 2:
					theWhatToIdentify = "a good selection of potions found in the wild";
					break;
				case 3:
					theWhatToIdentify = "many of the world's potions, including some rarer ones";
					break;
				case 4:
					theWhatToIdentify = "nearly all the potions there are to be found";
					break;
			}
			string theText = "Hello, " + theGame.strPlayerName + ". Congratulations on your degree! I'll always remember your wonderful final project in Advanced Concoctions and Foominations. ";
			theText += "If you're interested, I can give you information about ^3" + theWhatToIdentify + "^7 right now, free of charge. You'll know the potions when you see them, ";
			theText += "no crossing your fingers and gulping down yet another slimy mystery. I can do this for you once, and only now ^3before you leave the Academy^7. After that, I can identify ";
			theText += "potions you bring back, but only one at a time, and for a fee.";

			dmDialogBox theDialog = new dmDialogBox();
			theDialog.dialogInstigator = this;
			theDialog.strDialogText = theText;
			// Index 1 is the acceptance, and ProcessDialogResponse keys on that index, so the
			// order of these two entries matters.
			theDialog.iNumResponses = 2;
			theDialog.dialogResponses[0] = "Very kind of you, but I don't need that done for me. I will stick to the old ways.";
			theDialog.dialogResponses[1] = "Wouldn't want to waste the knowledge earned by my predecessors now would I? Please identify ^3" + theWhatToIdentify + "^7 for me.";
			theGame.SpawnDialog(theDialog, 0f);
		}

		private void TalkAboutAlchemyLab(dmGame theGame)
		{
			strCurrentConversation = "describe lab";
			string theActionVerb = "";
			string theText = "Ah, " + theGame.strPlayerName + ", checking out the Alchemy Laboratory I see. Well: no touching, and certainly no drinking.";
			theText += " \n \n ";
			// Count 0 gives the broken-lab text and 1 to 3 give rising quality. Any higher count
			// falls to default, the finished lab.
			switch( dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST) )
			{
				case 0:
					theText += "Not that there's much to drink. This is a ^3miserable excuse^7 for an Alchemy lab. Scrobolds ran off with the last piece of good equipment I had and now I'm distilling potions through bendy straws and a goldfish bowl. ";
					theText += "If you happen to run across any decent alchemical tools, we could certainly use them. If you also happen to paint the walls of a certain nearby dungeon crimson with scrobold blood, that would be good too.";
					theActionVerb = "I'll keep an eye out for you.";
					break;
				case 1:
					theText += "Well I've got the basics up and running. It's a ^3functional^7 Alchemy lab which is better than nothing. Most importantly, I can boulumize my tea again. ";
					theText += "What's the point of tea without those little bitty boulum bubbles?";
					theActionVerb = "Anything less would be barbarism.";
					break;
				case 2:
					theText += "You know, we're doing alright here. This is a ^3pretty good^7 Alchemy lab, all things considered. I can mifribulate with the best of them! The punch at this year's Dungeonmans Academy Ball will be spectacular, Headmaster's sobriety laws notwithstanding.";
					theActionVerb = "Remember that time he got so drunk he was the Pants-On-Headmaster?";
					break;
				case 3:
					theText += "I'll have you know that you are standing in an ^3excellent^7 Alchemy lab. Some top shelf technology here, as well as refurbished instruments of old. We're this close to fully cataloguing the 213 different flavors of water. ";
					theText += "That's right. It's real science. You just didn't know because The Man wants to keep the other 173 flavors for himself.";
					// += on the empty theActionVerb gives the same result as plain assignment.
					theActionVerb += "If I find The Man, I'll crush him too.";
					break;
				default:
					theText += "It's been a lot of hard work, but we finally have the ^3very best possible^7 Alchemy lab. This is the bleeding edge of dungeon-based chemical research and discovery. We know everything about every potion, distillation, tincture and smoothie out there. ";
					theText += "Unless, of course, you're talking about a mysterious frothing beverage from an unknowable alien land. For those, you're on your own.";
					theActionVerb += "I'll take careful, frothy notes on any purpleonian cocktails I drink.";
					break;
			}
			// The single response only closes the talk, because strCurrentConversation is
			// "describe lab" and ProcessDialogResponse ignores that topic.
			dmDialogBox theDialog = new dmDialogBox(this, theText);
			theDialog.iNumResponses = 1;
			theDialog.dialogResponses[0] = theActionVerb;
			theGame.SpawnDialog(theDialog, 0f);
		}

		public override void ProcessDialogResponse( int iResponseNum, dmGame theGame, dmActor additionalActor = null )
		{
			if(strCurrentConversation == "offer training")
			{
				if(iResponseNum == 1)
				{
					// The unlock count doubles as the identification rank. With 2 unlocks the call
					// is IdentifyRankOfConsumable("potion", 2), matching the "good selection"
					// wording shown in the offer.
					dmGazetteer.IdentifyRankOfConsumable("potion", dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST));
					dmAudio.PlayFX("academy_identify_potions", 0f);
				}
			}
		}
	}
}
