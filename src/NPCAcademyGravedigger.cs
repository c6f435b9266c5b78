/*
 * Runs the academy gravedigger. Once the NECROMANSY unlock count reaches 3 and necromansy isn't
 * unlocked yet, he whispers to the hero and offers to teach it. Update shortens the chatter timer
 * while that offer is pending, DoChatter writes the whispers, and EncroachedBy picks one of three
 * conversations when the hero bumps into him. Each conversation stores a topic in
 * strCurrentConversation, which ProcessDialogResponse branches on. Accepting sets
 * bNecromansyUnlocked, grants a mastery point and, after one more answer, reloads the academy map.
 * Declining silences the whispers.
 */
namespace DungeonMans
{
	public class NPCAcademyGravedigger : dmTownsmans
	{
		/// <summary>
		/// Set when the hero declines the teaching. It stops the whispers in DoChatter but not the
		/// offer, since EncroachedBy checks only ReadyToFirstTeachNecromansy.
		/// </summary>
		private bool bQuitWhispering;
		/// <summary>
		/// Topic of the open dialog: "teachnecromansy", "reloadacademy", "halloween", or "" after a
		/// refusal. Any other value makes ProcessDialogResponse do nothing.
		/// </summary>
		private string strCurrentConversation;
		/// <summary>
		/// Hero name, re-read from theGame.dungeonMans before each dialog or whisper that uses it.
		/// </summary>
		private string strHeroName;


		public NPCAcademyGravedigger()
		{
			bDontSwapWithHero = true;
			// The first chatter waits 50 rounds. Update lowers this to 16 once the teaching offer
			// is pending.
			iRoundsTillChatter = 50;
		}

		public override void Update(dmGame theGame)
		{
			if( ReadyToFirstTeachNecromansy() == true )
			{
				// Caps the countdown instead of resetting it, so 50 becomes 16 while a value
				// already at or below 16 is left alone.
				if(iRoundsTillChatter > (4 * 4))
				{
					iRoundsTillChatter = (4 * 4);
				}
			}
			else if(dmGazetteer.bNecromansyUnlocked == true)
			{
				// Reapplied on every update once the unlock is set, so the new name holds from
				// then on.
				Name = "Secret Necromanser Pete";
			}

			base.Update(theGame);
		}

		public override void DoChatter()
		{
			if( ReadyToFirstTeachNecromansy() == true && bQuitWhispering == false )
			{
				strHeroName = dmUtilities.theGame.dungeonMans.Name;
				// Each case handles one face of the 1d3 roll, giving one of three whispers logged
				// with the hero's name.
				switch( dmUtilities.RollDice("1d3") )
				{
					case 1:
						{
							dmUtilities.AddStringToLog("^3You hear ^5" + this.Name + "^3 calling out to you in a whisper: ^6'Hey " + strHeroName + ", I know what you've been reeeeadiiing... mwahhaha!'");
							break;
						}
					case 2:
						{
							dmUtilities.AddStringToLog("^3You hear ^5" + this.Name + "^3 calling out to you in a whisper: ^6'I think I might haaaaaave something for you, hehehe...'");
							break;
						}
					case 3:
						{
							dmUtilities.AddStringToLog("^3You hear ^5" + this.Name + "^3 calling out to you in a whisper: ^6'I think you're ready, " + strHeroName + ", you have the... personality for it. Hahaha!'");
							break;
						}
				}
				// Keeps whispers coming every 16 rounds while the offer stands and the hero hasn't
				// refused.
				iRoundsTillChatter = (4 * 4);
			}
			else
			{
				base.DoChatter();
			}
		}

		/// <summary>
		/// True only before the unlock and with at least 3 NECROMANSY unlocks. For example, 2
		/// unlocks gives false, and 3 unlocks with bNecromansyUnlocked false gives true.
		/// </summary>
		bool ReadyToFirstTeachNecromansy()
		{
			return
				(
					dmGazetteer.bNecromansyUnlocked == false &&
					dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.NECROMANSY) >= 3
				);
		}
		
		/// <summary>
		/// For the hero, a pending teaching offer takes priority, then the post-unlock talk, then
		/// the plain graveyard talk. It always returns false after opening a dialog.
		/// </summary>
		public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if(encroacher != theGame.dungeonMans)
			{
				return base.EncroachedBy(encroacher, theGame);
			}
			dmHero theHero = (dmHero) encroacher;

			if( ReadyToFirstTeachNecromansy() == true )
			{
				TeachTheNecromansy();
			}
			else
			{
				if(dmGazetteer.bNecromansyUnlocked == true)
				{
					TalkAboutGraveyard_PostNecromansy();
				}
				else
				{
					TalkAboutGraveyard();
				}
			}
			return false;
		}



		private void TalkAboutGraveyard()
		{
			dmGame theGame = dmUtilities.theGame;
			strHeroName = theGame.dungeonMans.Name;

			dmDialogBox theDialog = new dmDialogBox();
			theDialog.dialogInstigator = this;
			// The death count picks one of three greetings: none, exactly one, or several.
			int iNumberHeroDeaths = dmGazetteer.numberOfHeroDeaths;
			string theIntroDialog = "";
			string theResponse0 = "";
			if(iNumberHeroDeaths == 0)
			{
				theIntroDialog = "Oh! Oh hello there young ^3" + strHeroName + "^7, how ya doin'? Oh me? Well I'm just in this empty graveyard here. Nice and empty. Yep. Gonna stay that way too, right? 'Twould be best if'n I didn't have do no diggin', no sir. I hate graves.";
				theResponse0 = "You might as well take your vacation now, cause I'm gonna one-shot this whole continent, you watch!";
				// The halloween question is added only when is_halloween is "true" and
				// have_defeated_horseless_headsmans isn't "true". This is the only place the topic
				// becomes "halloween"; otherwise strCurrentConversation keeps its previous value.
				if( theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true" && theGame.dungeonMans.GetScriptVar("have_defeated_horseless_headsmans") != "true" )
				{
					theDialog.iNumResponses = 2;
					theDialog.dialogResponses[1] = "Hey, Pete, what's with that ^oHo^+rs^+el^+e^+ss ^-He^-ad^-sm^-ans^7 ghost head guy I'm seeing near the exit? What's his deal?";
					strCurrentConversation = "halloween";
				}
				else
				{
					theDialog.iNumResponses = 1;
				}
				theDialog.dialogResponses[0] = theResponse0;
			}
			else if(iNumberHeroDeaths == 1)
			{
				theIntroDialog = "Ahoy young ^3" + strHeroName + "^7. Well it's done, there's the first grave I done dug here and that's that. RIP ye Dungeonmans, I'm sure you did good, probably. But you, "
					+ "^3" + strHeroName + "^7, go do better. Keep on livin' so I don't have to be diggin'. I hate graves.";
				theResponse0 = "I read about what happened. It was a careless mistake, something I am not in the habit of making.";
				if( theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true" && theGame.dungeonMans.GetScriptVar("have_defeated_horseless_headsmans") != "true" )
				{
					theDialog.iNumResponses = 2;
					theDialog.dialogResponses[1] = "Hey, Pete, what's with that ^oHo^+rs^+el^+e^+ss ^-He^-ad^-sm^-ans^7 ghost head guy I'm seeing near the exit? What's his deal?";
					strCurrentConversation = "halloween";
				}
				else
				{
					theDialog.iNumResponses = 1;
				}
				theDialog.dialogResponses[0] = theResponse0;
			}
			else
			{
				theIntroDialog = "Ah, hello there young ^3" + strHeroName + "^7. Here to mourn your " + iNumberHeroDeaths.ToString()
					+ " fallen comrades? Sad time, sad time. Well don't you worry, you just get on out there and do a good job, put me outta the diggin' business. I hate graves.";
				// Names the next attempt by passing deaths plus one, so 4 recorded deaths passes
				// 5.
				theResponse0 = "Well you know what they say, the " + dmUtilities.GetPositionNumStNdRdTh(iNumberHeroDeaths+1) + " time's the charm!";
				if( theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true" && theGame.dungeonMans.GetScriptVar("have_defeated_horseless_headsmans") != "true" )
				{
					theDialog.iNumResponses = 2;
					theDialog.dialogResponses[1] = "Hey, Pete, what's with that ^oHo^+rs^+el^+e^+ss ^-He^-ad^-sm^-ans^7 ghost head guy I'm seeing near the exit? What's his deal?";
					strCurrentConversation = "halloween";
				}
				else
				{
					theDialog.iNumResponses = 1;
				}
				theDialog.dialogResponses[0] = theResponse0;
			}
			theDialog.strDialogText = theIntroDialog;
			theGame.SpawnDialog(theDialog, 0f);
		}

		private void TalkAboutGraveyard_PostNecromansy()
		{
			dmGame theGame = dmUtilities.theGame;
			strHeroName = theGame.dungeonMans.Name;

			dmDialogBox theDialog = new dmDialogBox();
			theDialog.dialogInstigator = this;
			string theIntroDialog = "Salutations, ^3" + strHeroName + "^7. I certainly hope you have been wise enough to keep our little secret. I've got nothing more for you, so get out there and dig up your own secrets. Use the power as it was meant to be wielded: by the strongest!";
			string theResponse0 = "Without question, Necromaster. You'll hear the jangle of my collected skulls from miles away.";

			theDialog.strDialogText = theIntroDialog;
			theDialog.iNumResponses = 1;
			theDialog.dialogResponses[0] = theResponse0;

			theGame.SpawnDialog(theDialog, 0f);
		}

		/// <summary>
		/// Response 0 accepts and response 1 refuses. ProcessDialogResponse reads them under the
		/// "teachnecromansy" topic set below.
		/// </summary>
		private void TeachTheNecromansy()
		{
			dmGame theGame = dmUtilities.theGame;
			strHeroName = theGame.dungeonMans.Name;

			dmDialogBox theDialog = new dmDialogBox();
			theDialog.dialogInstigator = this;
			string theIntroDialog = "Come here, ^3" + strHeroName + "^7. Some interesting books you've been finding. I've been studying you, ^3" + strHeroName + "^7, watching your growth. I think it's time you learn how to REALLY cast spells.";
			theDialog.strDialogText = theIntroDialog;
			theDialog.iNumResponses = 2;
			theDialog.dialogResponses[0] = "You mean you're going to teach me how to have THE REAL POWER?";
			theDialog.dialogResponses[1] = "Whoa! Step it back, creepy old grave-smellin' man. You just go on... speed diggin, and quit your whispering!";
			strCurrentConversation = "teachnecromansy";

			theGame.SpawnDialog(theDialog, 0f);
		}



		private void TalkAboutHorselessHeadsman()
		{
			dmGame theGame = dmUtilities.theGame;
			strHeroName = theGame.dungeonMans.Name;

			dmDialogBox theDialog = new dmDialogBox();
			theDialog.dialogInstigator = this;
			string theIntroDialog = "Oh. THAT guy. I really like when the dead stay under the nice deep dirt, so he and I aren't friends. He just shows up 'round this time of year, making big ghosty threats. Legend has it that he was the executioner for an old and evil emperor. He would ride from town to town beheading anyone who so much as stepped their toes outside the law until, one day, trolls "
				+ "ate his horse. Then he had to walk everywhere. All that time on lonely roads drove him mad! "
				+ "^n^nHe's ^ogot a peculiar way of talkin'^7, so pay attention to "
				+ "what he says, and ^ohow he says it^7. If you can find him, beat him up good, cause he used a lot of powerful weapons from his days collectin' heads, maybe he's still got some tucked away.";

			theDialog.strDialogText = theIntroDialog;
			theDialog.iNumResponses = 1;
			theDialog.dialogResponses[0] = "Thanks for the protips. I'll keep my eyes on him!";
			theGame.SpawnDialog(theDialog, 0f);
		}

		public override void ProcessDialogResponse( int iResponseNum, dmGame theGame, dmActor additionalActor = null )
		{
			// Refreshes the cached name in case the hero changed since the dialog opened.
			strHeroName = theGame.dungeonMans.Name;
			if(strCurrentConversation == "teachnecromansy")
			{
				dmDialogBox theDialog = new dmDialogBox();
				theDialog.dialogInstigator = this;
				// Index 1 declines. Any other index, including 0, is treated as acceptance.
				if(iResponseNum == 1)
				{
					bQuitWhispering = true;
					theDialog.strDialogText = "Hmph. You're a fool to turn this down! Maybe you'll change your mind if you come back alive. Or maybe you'll come back dead and have no choice.";
					theDialog.iNumResponses = 1;
					theDialog.dialogResponses[0] = "Now that's just mean.";
					strCurrentConversation = "";
				}
				else
				{
					// Setting the flag makes ReadyToFirstTeachNecromansy false from now on, which
					// ends the whispers and switches EncroachedBy to the post-unlock talk.
					dmGazetteer.bNecromansyUnlocked = true;
					dmAudio.PlayUIFX("necro_bell");
					theGame.dungeonMans.AddPointToMastery("mastery_basic_necromansy", true);
					theDialog.strDialogText = "Excellent. Let us begin our training! You will learn the ^2Terrible Basics of Necromansy^7 and be able to collect ^2Deadpulses^7 from fallen enemies. Use them to fuel your hatred! The time has come to step from the shadows, I will see that ^3every future graduate has this opportunity as well!^7";
					theDialog.iNumResponses = 1;
					theDialog.dialogResponses[0] = "So... you actually LOVE graves, don't you?";
					// The answer to this single-response follow-up comes back through the
					// "reloadacademy" branch below.
					strCurrentConversation = "reloadacademy";
				}
				theGame.SpawnDialog(theDialog, 0f);
			}
			else if(strCurrentConversation == "reloadacademy")
			{
				// Builds a gateway that points at the academy world and its save, then flags a map
				// change for this frame. The academy is therefore loaded again after the unlock
				// has been recorded.
				theGame.currentActivatedGateway = (dmGateway) theGame.SpawnActorFromArchetype("default_gateway");
				theGame.currentActivatedGateway.worldArchetypeToLoad = "dmAcademy";
				theGame.currentActivatedGateway.areaGenerationData = "academy_data";
				theGame.currentActivatedGateway.saveName = "dungeonmans_academy";
				theGame.bChangeMapThisFrame = true;
			}
			else if(strCurrentConversation == "halloween")
			{
				// Index 1 is the halloween question added in TalkAboutGraveyard. Index 0 just
				// closes the talk.
				if(iResponseNum == 1)
				{
					TalkAboutHorselessHeadsman();
				}
			}
		}

	}
}
