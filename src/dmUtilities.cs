/*
 * Keeps game-wide shared state (the game reference, random sources, champion and monster level
 * tables, shared empty lists) together with helpers used across the game. Dungeon dissolving runs
 * as a chain of dialogs: the introduction either starts the dissolve special attack or hands the
 * item back; selected gateways sit in the hero's script vars dissolve_dungeon_0 to
 * dissolve_dungeon_4; the confirmation dialog lists them and its answer removes them. Time anchors
 * work in pairs: CreateTimeAnchorForCreature saves a creature's stats and effects into script vars
 * on a spawned prop, and RewindCreatureToTimeAnchor reads them back and moves the creature there.
 * Nearly every helper reads theGame, so AssignGame must run first, and the world random helpers
 * read worldGenRandom, which this code creates in SeedWorldGenerator.
 */
#region --- USINGS ---

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Linq;


#endregion

namespace DungeonMans
{
	public static partial class dmUtilities
	{
		#region --- PRIVATE ---

		// internal/cached members 
		private static Random			worldGenRandom;
		/// <summary>
		/// Tables keyed by their name string.
		/// </summary>
		public static Dictionary<string, dmTable> allTables = new Dictionary<string, dmTable>();		/* Primary list of all tables. */
		/// <summary>
		/// Assigned by AssignGame; helpers dereference it without checking, so it must be set
		/// before any of them run.
		/// </summary>
		public static dmGame		theGame; //every datamans tool will need this to work

		// static strings
		private static string[] strDirections;

		// common random numbers for all dungeons
		public static Vector3[] randTable1;

		private	static bool		bMaxRoll = false;
		private	static bool		bMinRoll = false;
		public	static bool		bAverageRoll = false;
		public	static bool		bNoTableDiving;

		/// <summary>
		/// Each list is one shared instance built in the static constructor, so anything added to
		/// it is seen by every holder.
		/// </summary>
		public static List<dmObject> 	emptyContainedObjectsList;
		public static List<dmItem>		emptyInventoryList;

		public static int iVFXSystemCount;


		public const float PRETTY_MUCH_ZERO = 0.0001f;
		#endregion

		#region --- PUBLIC ---

		public static bool bVerboseDebug1;

        /// <summary>
        /// Sized by kChampionLevelMax, which is 13, so valid indices run 0 to 12; a const can be
        /// used here even though it is declared below.
        /// </summary>
        public static int[] champion_maxHealthAtLevel = new int[kChampionLevelMax];
        public static int[] champion_armorAtLevel = new int[kChampionLevelMax];
        public static int[] champion_dodgeAtLevel = new int[kChampionLevelMax];
        public static int[] champion_hitAtLevel = new int[kChampionLevelMax];
        /// <summary>
        /// Holds 18 entries, indices 0 to 17, filled in the static constructor.
        /// </summary>
        public static int[] monster_dodgeAtLevel = new int[18];
        public const int kChampionLevelMax = 13;
        private static bool bDontDisplayParticlesForAttacks = false;

        public static int iGlobalEnchantmentBonusPercent = 0;

        public const int maxHotbars = 5;
        public static Dictionary<string, List<string>> allFlavorTextAsMarkovDictionary;
        public static Dictionary<string, List<string>> allItemDescriptionsAsMarkovDictionary;
        public static bool Debug_ForceNewHalloweenRhymes;
        private static HashSet<string> uniqueLoggedErrors = new HashSet<string>();
        private static dmActor lastLookedAtActor = null;
        private static List<dmPetChromaColor> allChromaColors;

		////	TRIVIAL	 ////////////////////////////////////////////////////////////////////
        public static string strLoadedOverworldName;

		/// <summary>
		/// Removes every dmWorldSelectActor from the game; EndDissolveDungeonInterface uses it to
		/// clear the dissolve selection markers.
		/// </summary>
		public static void RemoveAllSelectNodes()
		{
			foreach (dmActor a in theGame.allActors.Where(actor => actor is dmWorldSelectActor))
			{
				a.RemoveMeFromGame(theGame);
			}
		}
		
		/////////////////////////////////////////////////////////////////////
		public static void ShowDissolveDialogIntroduction()
		{
			// The answer goes to OnReceiveAnswerDissolveDungeonIntroduction, where index 0 starts
			// selection and index 1 declines; the array has five slots but only the first two are
			// filled.
			string strDialog = "A ^3Dungeon Dissolver^7 allows you to permanently and forever remove dungeons from the overworld map. " +
				       "This will allow you space for even more newer and deadlier dungeons.";

			strDialog += "\n \n ";

			strDialog += "Hooray for dungeons!";

			string[] respondeez = new string[5];
			respondeez[0] = "Let's get started!";
			respondeez[1] = "Nevermind, I don't want to do that.";
			dmDialogBox db = new dmDialogBox(theGame.dungeonMans, strDialog, respondeez);
			db.strName = "Dungeon Dissolver";
			db.onReceiveInput = OnReceiveAnswerDissolveDungeonIntroduction;
			SpawnDialogBox(db);
		}

		/////////////////////////////////////////////////////////////////////
		public static void OnReceiveAnswerDissolveDungeonIntroduction(int choice, dmDialogBox dbox)
		{
			// A dissolver item is spawned in both branches. On choice 0 it becomes the item behind
			// the special attack. Otherwise one is given back to the hero, and chambered state and
			// AP are cleared so no half-started use remains.
			dmHero hero = theGame.dungeonMans;
			dmItem item = theGame.SpawnItemFromArchetype("item_dungeon_dissolver");

			if (choice == 0)
			{
				hero.PrepareSpecialAttack(theGame, "sp_dissolve_dungeon", item, false);
			}
			else
			{
				hero.GiveItemToCharacter(item, 1);

				hero.chamberedConsumable = null;
				hero.chamberedSpecialPower = null;
				hero.iCurrentAP = 0;
			}
		}

		/////////////////////////////////////////////////////////////////////
		public static void OnReceiveAnswerFinalDissolveConfirmation(int choice, dmDialogBox dbox)
		{
			// Runs before the choice is checked, so markers and targeting are cleared even when
			// the player declines.
			dmUtilities.EndDissolveDungeonInterface();

			if (choice == 0)
			{
				dmHero hero = theGame.dungeonMans;

				// Reads up to five selections and stops at the first empty slot, so selections
				// must fill the slots in order from 0.
				for (int i = 0; i < 5; i++)
				{
					dmGateway gw = hero.GetScriptVar_Object("dissolve_dungeon_" + i) as dmGateway;

					if (gw == null) //done
						break;

					GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(gw.locationDataID);

					if (gde != null) //there may be gateways in dungeon levels which won't exist as a gde
						gde.bNeedsToBeRemovedFromGame = true;

					// The effects read the gateway location before RemoveMeFromGame takes it out
					// of the game.
					theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter").Location = gw.Location;

					CreateLightningBolt(new Vector2(gw.Location.X, gw.Location.Y - 20), gw.Location, 0.7f, Color.OrangeRed);
					gw.RemoveMeFromGame(theGame);
				}

				dmAudio.PlayFX("necro_spooky", 0f);
				// Runs once after all selected entries are flagged, so the overworld gateway
				// status reflects every removal.
				dmGazetteer.UpdateGatewayStatusOnOverworldLoad(theGame.theWorld as dmVoronoiOverworld);
			}
		}

		/// <summary>
		/// Closes the dissolve mode: zeroes the hero's AP, removes the selection markers and leaves
		/// targeting and item-use mode.
		/// </summary>
		public static void EndDissolveDungeonInterface()
		{
			theGame.dungeonMans.iCurrentAP = 0;
			RemoveAllSelectNodes();
			theGame.TurnOffTargetingAndItemUseMode();
		}

		/// <summary>
		/// Returns false on every path. The no_gateways case skips this dialog and opens the
		/// confirmation list instead. Only the academy and ruined-academy cases attach a handler;
		/// the other cases just show a message with one reply.
		/// </summary>
		public static bool ShowDissolveDialogForSpecialLocation(EDungeonDissolveSelectResult selectResult, WorldTile targetTile)
		{
			string strDialog = "";
			string[] respondeez = new string[5];
			// Built empty here; its text, responses and owner are filled in after the switch.
			dmDialogBox db = new dmDialogBox();

			switch (selectResult)
			{
				case EDungeonDissolveSelectResult.no_gateways:
					dmUtilities.ShowDissolveDialogConfirmTheseLocations();
					return false;

				case EDungeonDissolveSelectResult.town_selected:
					strDialog = "A Dungeonmans is a hero, and heroes ^1do not^7 dissolve towns full of innocent people.";
					respondeez[0] = "What was I thinking?";
					break;

				case EDungeonDissolveSelectResult.mountain_fortress_selected:
					strDialog = "The ^9Mountain Fortress^7 is a mighty collection of multiple dungeons spread across a mountain. You cannot dissolve it so easily... but...";
					respondeez[0] = "But...? I suppose if I could remove a mountain, then...";
					break;

				case EDungeonDissolveSelectResult.dread_spire_selected:
					strDialog = "If only it were that easy! The magic of the ^9Dread Spire^7 defies your attempt to dissolve it.";
					respondeez[0] = "Guess I'll have to crush it the old fashioned way.";
					break;

				case EDungeonDissolveSelectResult.academy_selected:
					strDialog = "You have selected your dear home, the ^oDungeonmans Academy^7. Clearly this is a mistake. ^1Right?!^7";
					strDialog += "\n \n ";
					strDialog += "If you ^1dissolve the Academy^7, it will become a Ruin, and this save slot will be ^1converted to Ironmans Mode.^7";
					strDialog += "\n \n ";
					strDialog += "There is no going back from this action. Dissolve the Academy, and you will be the last Dungeonmans ever to roam this land.";
					respondeez[0] = "Do not dissolve the Academy.";
					respondeez[1] = "Do NOT dissolve the Academy.";
					respondeez[2] = "Please do not dissolve the Academy.";
					respondeez[3] = "'I am a sane Dungeonmans who is actively choosing to dissolve my own Academy.'";
					db.onReceiveInput = OnSelectDissolveAcademyOrNah;
					break;

				case EDungeonDissolveSelectResult.ruined_academy_selected:
					strDialog = "You have selected the ^oRuins of the Dungeonmans Academy^7. Hasn't this poor location seen enough?";
					strDialog += "\n \n ";
					strDialog += "If you dissolve this ruin, you will never again be able to spend your Proofs of Stremf or any shovels you may have discovered.";
					strDialog += "\n \n ";
					strDialog += "People have paid good money for this sort of gameplay masochism, but you can have it for free.";
					respondeez[0] = "I will not dissolve this ruin.";
					respondeez[1] = "Some Mens just want to watch the world dissolve.";
					db.onReceiveInput = OnSelectDissolveRuinedAcademyOrNah;
					break;

				case EDungeonDissolveSelectResult.temple_of_the_stars_selected:
					strDialog += "You have selected the ^STemple of the Stars^7. The ancient magic here is old beyond reckoning, and laughs cosmically at your attemps to dissolve it.";
					respondeez[0] = "Of course it does.";
					break;


			}

			db.dialogInstigator = theGame.dungeonMans;
			db.strName = "Dungeon Dissolver";
			db.strDialogText = strDialog;
			db.dialogResponses = respondeez;
			// Equals the length of the response array, which is always five here.
			db.iNumResponses = 5;
			SpawnDialogBox(db);

			return false;
		}

		public static void ShowDissolveDialogConfirmTheseLocations()
		{
			dmHero hero = theGame.dungeonMans;
			// Builds the list of names by scanning the same contiguous script-var slots as the
			// final removal.
			string strDialog = "Are you ^1sure^7 you want to permanently and forever remove the following dungeons:";
			strDialog += "\n \n ";

			for (int i = 0; i < 5; i++)
			{
				dmGateway gw = hero.GetScriptVar_Object("dissolve_dungeon_" + i) as dmGateway;

				if (gw == null) //done
					break;

				string name = "";
				string desc = "";
				// Fills name and desc by reference; only the name is shown in the list.
				gw.GetNameAndDescription(ref name, ref desc, false);

				strDialog += name;
				strDialog += "\n ";
			}

			string[] respondeez = new string[5];
			respondeez[0] = "Yes, dissolve them!";
			respondeez[1] = "Nevermind, I don't want to do that.";
			dmDialogBox db = new dmDialogBox(theGame.dungeonMans, strDialog, respondeez);
			db.strName = "Dungeon Dissolver";
			// Picking index 0, "Yes, dissolve them!", removes the listed gateways in
			// OnReceiveAnswerFinalDissolveConfirmation.
			db.onReceiveInput = OnReceiveAnswerFinalDissolveConfirmation;
			SpawnDialogBox(db);
		}

		/// <summary>
		/// Only choice 3, the fourth response that spells out the decision, dissolves the Academy;
		/// choices 0 to 2 just close the interface. The Academy gateway is taken to be the first
		/// dmGateway on world tile (10,10). If none is found, the method returns after the
		/// interface is already closed.
		/// </summary>
		public static void OnSelectDissolveAcademyOrNah(int choice, dmDialogBox dbox)
		{
			dmUtilities.EndDissolveDungeonInterface();

			if (choice == 3)
			{
				WorldTile tileOfArea = theGame.theWorld.GetTile(new LocValue(10, 10));
				dmGateway původníAcademyGw = null;

				foreach (dmObject o in tileOfArea.ContainedObjects())
				{
					dmGateway qGw = o as dmGateway;

					if (qGw != null)
					{
						původníAcademyGw = qGw;
						break;
					}
				}

				if (původníAcademyGw == null)
					return;

				theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter").Location = původníAcademyGw.Location;
				CreateLightningBolt(new Vector2(původníAcademyGw.Location.X, původníAcademyGw.Location.Y - 20), původníAcademyGw.Location, 0.7f, Color.OrangeRed);
				původníAcademyGw.RemoveMeFromGame(theGame);
				// Dissolving the Academy switches the save to ironmans mode, as the dialog warns.
				dmGazetteer.bIronmansMode = true;

				// The gazetteer entry with this fixed id is used directly with no null check, so
				// it must exist at this point.
				dmGazetteer.GetGDEForDungeon(9998881).bNeedsToBeRemovedFromGame = true;
				dmGazetteer.UpdateGatewayStatusOnOverworldLoad(theGame.theWorld as dmVoronoiOverworld);

				// time to make the new ruins
				dmGateway ruínesGw = theGame.theWorld.GenerateAcademyRuins();
				theGame.theWorld.AddObjectToTile(ruínesGw, tileOfArea);
				
				dmAudio.PlayFX("necro_spooky", 0f);
			}
		}

		/// <summary>
		/// Choice 1 dissolves the ruins. Unlike the Academy case, nothing replaces them and the
		/// ironmans flag is left unchanged.
		/// </summary>
		public static void OnSelectDissolveRuinedAcademyOrNah(int choice, dmDialogBox dbox)
		{
			dmUtilities.EndDissolveDungeonInterface();

			if (choice == 1)
			{
				WorldTile tileOfArea = theGame.theWorld.GetTile(new LocValue(10, 10));
				dmGateway gw = null;

				foreach (dmObject o in tileOfArea.ContainedObjects())
				{
					dmGateway qGw = o as dmGateway;

					if (qGw != null)
					{
						gw = qGw;
						break;
					}
				}

				if (gw == null)
					return;

				theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter").Location = gw.Location;
				CreateLightningBolt(new Vector2(gw.Location.X, gw.Location.Y - 20), gw.Location, 0.7f, Color.OrangeRed);
				gw.RemoveMeFromGame(theGame);
				dmGazetteer.GetGDEForDungeon(9998881).bNeedsToBeRemovedFromGame = true;

				dmGazetteer.UpdateGatewayStatusOnOverworldLoad(theGame.theWorld as dmVoronoiOverworld);
				dmAudio.PlayFX("necro_spooky", 0f);
			}
		}

		
		/// <summary>
		/// Flies a copy of absorbee from origin toward the absorber while spinning and shrinking,
		/// and darkens the screen for the particle's lifetime.
		/// </summary>
		public static void CreateAbsorbSpriteParticle(dmActor absorber, dmSprite absorbee, Vector2 origin)
		{
			dmParticleEffect pEffect = theGame.SpawnParticleEffectFromArchetype("particle_absorb_sprite");

			/* Because sprites are drawn with origins, we use the visual midpoint. */
			pEffect.destination = absorber.Location;
			// Worked example: an absorber at (10,20) gets destination (10,19.5), and the aim point
			// below becomes (10,16), four units above its location.
			pEffect.destination.Y -= 0.5f;
			pEffect.Location = origin;
			pEffect.sprite = absorbee;
			pEffect.rotateSpeed = 360d * 4d;
			pEffect.fChangeSize = -0.5f; //shrink down over time
			pEffect.pullSpeed = pEffect.speed * 0.75f; //elastic effect unfortunately removes a lot of power from the speed modifier

			Vector2 destBetter = new Vector2(pEffect.destination.X, pEffect.destination.Y - 3.5f); //this is where it should converge into the sprite
			Vector2 vTowards = destBetter - (Vector2)pEffect.Location;
			// Normalized so moveDir carries only direction; speed is set separately by the effect.
			vTowards.Normalize();
			pEffect.moveDir = vTowards;

			// maxLifespan is divided by 1000, so a lifespan of 2500 darkens for 2.5 of the units
			// the coroutine adds up from frame delta time.
			theGame.StartCoroutine(CoroutineDarkenScreen(pEffect.maxLifespan / 1000d));

			// Stored on the absorber as a script var that is not serialized, so later code can
			// find this effect while it runs.
			absorber.SetScriptVar_Object_WillNotSerialize("sad_absorbsprite_particle", pEffect);
		}

		/// <summary>
		/// Turns fade mode on again every frame while time is below duration, so anything that
		/// switches it off mid-way is undone on the next frame. A duration of 0 skips the loop and
		/// just turns fade off.
		/// </summary>
		public static IEnumerator CoroutineDarkenScreen(double duration)
		{
			double time = 0;
			while (time < duration)
			{
				time += theGame.GameUpdateFrameDeltaTime;
				theGame.theRenderer.bFadeMode = true;
				theGame.theRenderer.fadeColor = new Color(0, 0, 0, 128);
				yield return null;
			}

			theGame.theRenderer.bFadeMode = false;
		}

		/// <summary>
		/// Keeps one anchor per creature: any earlier anchor whose id is stored on the creature is
		/// removed, and the new id replaces it.
		/// </summary>
		public static dmActor CreateTimeAnchorForCreature(dmCreature anchorMe)
		{
			dmTimeAnchor newAnchor = theGame.theCurrentLevel.SpawnActorProp(anchorMe.Location, "time_anchor") as dmTimeAnchor;
			newAnchor.SetParticlesBasedOnOurAnchorVictim(anchorMe);

			// An id of 0 or less counts as no earlier anchor.
			int iPreviousId = anchorMe.GetScriptVar_Int("time_anchor_id");

			if (iPreviousId > 0)
			{
				dmActor previousAnchor = dmUtilities.GetGameActorByID(iPreviousId);

				if (previousAnchor != null)
					previousAnchor.RemoveMeFromGame(theGame);
			}

			anchorMe.SetScriptVar_Int("time_anchor_id", newAnchor.m_id);
			anchorMe.SetScriptVar_String("has_time_anchor", "true");
			anchorMe.SetScriptVar_String("time_anchor_level", theGame.theCurrentLevel.levelName);

			newAnchor.SetScriptVar_Int("time_health", anchorMe.health);
			newAnchor.SetScriptVar_Int("time_mana", anchorMe.mana);
			newAnchor.SetScriptVar_Float("time_ire", anchorMe.ireValue);
			newAnchor.SetScriptVar_Int("time_verve", anchorMe.verve);
			newAnchor.SetScriptVar_Int("time_deadpulses", anchorMe.GetDeadpulses());
			newAnchor.SetScriptVar_Int("time_raging", anchorMe.iTicksToRemainRaging);

			// Effects are saved as a flat comma list of triples (archetype name, inflictor id,
			// remaining duration), each value followed by a comma, for example
			// "burn,42,3,chill,7,5,".
			StringBuilder effectsToSave = new StringBuilder();

			foreach (dmStatusEffect se in anchorMe.statusEffects)
			{
				// Skipping nameless effects entirely keeps the triples aligned for the parser in
				// RewindCreatureToTimeAnchor.
				if (String.IsNullOrEmpty(se.ArchetypeName))
				{
					dmUtilities.LogError("An effect with no archetype name is attached to an entity getting rewound through time.");
					continue;
				}

				effectsToSave.Append(se.ArchetypeName);
				effectsToSave.Append(",");

				effectsToSave.Append(se.iInflictorId);
				effectsToSave.Append(",");

				effectsToSave.Append(se.iDurationRemaining);
				effectsToSave.Append(",");
			}


			newAnchor.SetScriptVar_String("time_effects", effectsToSave.ToString());

			return newAnchor;
		}

		/// <summary>
		/// Returns true only when an anchor id is stored, the anchor actor still exists, and it was
		/// made on the current level. The has_time_anchor flag is cleared as soon as an id is
		/// found, even if a later check fails.
		/// </summary>
		public static bool RewindCreatureToTimeAnchor(dmCreature rewindMe)
		{
			if (rewindMe == null)
			{
				LogError("Somehow a null creature was passed into RewindCreatureToTimeAnchor.");
				return false;
			}

			int timeAnchorId = rewindMe.GetScriptVar_Int("time_anchor_id");

			if (timeAnchorId <= 0)
				return false;

			rewindMe.SetScriptVar_String("has_time_anchor", "false");

			dmActor anchorActor = dmUtilities.GetGameActorByID(timeAnchorId);

			if (anchorActor == null)
				return false;

			// An anchor from another level is thrown away and the id zeroed, so later calls fail
			// at the id check.
			if (theGame.theCurrentLevel.levelName != rewindMe.GetScriptVar("time_anchor_level"))
			{
				rewindMe.SetScriptVar_Int("time_anchor_id", 0);
				anchorActor.RemoveMeFromGame(theGame);
				return false;
			}

			// All current effects are cleared first so only the saved ones remain afterwards.
			rewindMe.ForceRemoveAllStatusEffects();

			string savedEffects = anchorActor.GetScriptVar_String("time_effects");

			if (!String.IsNullOrEmpty(savedEffects))
			{
				// RemoveEmptyEntries drops the empty piece after the trailing comma. The loop
				// bound Length - 2, stepping by 3, keeps i + 2 in range: 6 pieces give i = 0 and
				// 3, and a partial trailing group is ignored.
				string[] effectStrings = savedEffects.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

				for (int i = 0; i < effectStrings.Length - 2; i += 3)
				{
					// The inflictor is looked up by its saved id, so it may be null if that actor
					// is gone.
					dmStatusEffect addedEffect = rewindMe.AddNewStatusEffect(effectStrings[i], dmUtilities.GetGameActorByID(dmUtilities.GetIntValue(effectStrings[i + 1])));

					if (addedEffect != null)
						addedEffect.iDurationRemaining = dmUtilities.GetIntValue(effectStrings[i + 2]);
				}
			}

			rewindMe.health = anchorActor.GetScriptVar_Int("time_health");
			rewindMe.mana = anchorActor.GetScriptVar_Int("time_mana");
			rewindMe.ireValue = anchorActor.GetScriptVar_Float("time_ire");
			rewindMe.SetVerve(anchorActor.GetScriptVar_Int("time_verve"));
			rewindMe.SetDeadpulses(anchorActor.GetScriptVar_Int("time_deadpulses"));

			int ticksToRemainRaging = anchorActor.GetScriptVar_Int("time_raging");

			// The saved tick count is assigned after BeginRage, so it is the final value. A
			// creature raging now but not at save time has its rage ended.
			if (ticksToRemainRaging > 0)
			{
				rewindMe.BeginRage();
				rewindMe.iTicksToRemainRaging = ticksToRemainRaging;
			}
			else 
			{
				if (rewindMe.bIsRaging)
					rewindMe.EndRage();
			}

			float teleportSpeed = 2.5f;

			// Moves the creature to the anchor's tile using knockback-style special movement at
			// speed 2.5.
			dmParticleEffect pEffect = dmUtilities.CreatureSpecialMovement(rewindMe, theGame.theCurrentLevel.GetTile(anchorActor.Location), teleportSpeed, theGame, SpecialMovementType.Knockback, true, false, rewindMe);

			float fPauseTime = 4f;
			Vector2 timeRiftLoc = anchorActor.Location;

			if (pEffect != null)
			{
				pEffect.destination += new Vector2(-0.5f, -1);
				// The pause is at least 4, or the movement lifespan plus 1: a lifespan of 4500
				// gives 4.5 + 1 = 5.5.
				fPauseTime = Math.Max(4, (float)(pEffect.maxLifespan / 1000d) + 1);
			}

			dmEmitter travelEffect = theGame.SpawnEmitterFromArchetype("emitter_charge_power_drive");

			if (travelEffect != null)
				travelEffect.SetExactLocation(timeRiftLoc);

			// Ends every creature's turn, then runs a darkening coroutine flagged to hold gameplay
			// until it finishes, so nothing acts during the rewind.
			theGame.InterruptAndEndAllCreaturesTurn();

			Coroutine delay = theGame.StartCoroutine(CoroutineDarkenScreen(fPauseTime));
			delay.bDelayGameplayUntilFinished = true;

			//this does delete the time rift
			anchorActor.RemoveMeFromGame(theGame);

			dmAudio.PlayUIFX("rewind");

			return true;
		}

		/// <summary>
		/// Interrupts every creature's turn, replaces all audio with the echo battle track, and
		/// shows a one-reply dialog with the echo as its speaker.
		/// </summary>
		public static void AnnounceEchoActivation(dmCreature echo)
		{
			/* Make an announcement about an echo. */
			StringBuilder sbDialog = new StringBuilder();
			sbDialog.Append("Your head spins, suddenly you are surrounded by the hue and cry of battle, ");
			sbDialog.Append("thrown into myriad ancient conflicts as the victor, defeated, and observer in equal measure.");
			sbDialog.Append(" \n \n Pulling yourself together, you see the source of the confusion: \n An ^REcho From Time Unknowable^7, ");
			sbDialog.Append("a spirit of endless battle that has claimed the vessel in front of you and wields the power of ");
			sbDialog.Append("many Ancient Kings. ");
			sbDialog.Append(" \n \n This enemy bursts with Stremf so profound that it ^9breaks the laws of space and time.^7 ");
			sbDialog.Append("Be ready for anything, pay attention to everything, and expect difficult surprises.");

			dmDialogBox db = new dmDialogBox(echo, sbDialog.ToString(), new string[] { "I will be on my guard, so cautious and careful." });

			dmAudio.StopEverything();
			dmAudio.PlayTrack(TrackListing.echo_battle);

			theGame.InterruptAndEndAllCreaturesTurn();
			theGame.SpawnDialog(db, 0f);
		}

		/// <summary>
		/// Damage comes from iForcedDamageAmount when it is not 0, otherwise from the hero's
		/// necropoisons damage string or, for other attackers, the average of their best attacks.
		/// Live creatures in the burst get a full attack with this poison modifier. Other actors
		/// take the rolled amount directly as poison damage.
		/// </summary>
		public static void AttackAreaWithNecropoisons(dmCreature attacker, LocValue center, int iRadius, int iForcedDamageAmount = 0)
		{
			if (attacker == null)
				return;

			var actorsToTarget = dmSpecialPower.GatherTargetListInBurst(attacker, center, iRadius, false, false);

			dmDamageModifier dmg = new dmDamageModifier(DamageTypes.DMG_POISON); //the source already does necropoisons damage, plus it can't crit!

			if (iForcedDamageAmount != 0)
			{
				dmg.strAddedDamage = iForcedDamageAmount.ToString();
			}
			else //do an average of the attacks
			{
				dmHero isHero = attacker as dmHero;

				if (isHero != null)
				{
					dmg.strAddedDamage = isHero.GetDamageStringForNecropoisonsExplosion();
				}
				else
				{
					dmg.strAddedDamage = attacker.GetAverageDamageNumberFromBestAttacks().ToString();
				}
			}

			for (int i = 0; i < actorsToTarget.Count; i++)
			{
				if (actorsToTarget[i] is dmCreature)
				{
					dmCreature csToAttack = (dmCreature)actorsToTarget[i];

					// Skips creatures already flagged for removal or dead so they are not attacked
					// again.
					if (csToAttack.bRemove || csToAttack.bDead)
						continue;

					dmAttackRecord r = new dmAttackRecord();
					r.attackerActor = attacker;
					r.defenderActor = csToAttack;

					dmUtilities.CreatureVsCreatureAttack(attacker, csToAttack, r, false, null, null, DamageTypes.DMG_SPELL, dmg);
				}
				else //maybe it's a gateway...
				{
					int iSExplode = dmUtilities.RollDice(dmg.strAddedDamage);
					actorsToTarget[i].TakeDamage(new DamageData(iSExplode, DamageTypes.DMG_POISON), attacker);
				}
			}
		}

		/// <summary>
		/// Compares references, so only the single shared overseer instance matches.
		/// </summary>
		public static bool IsOverseerMonster(dmActor m)
		{
			return m == overseerMonster;
		}

		private static dmMonster overseerMonster;

		/// <summary>
		/// Always hands back the same dmMonster, renamed and re-levelled on each call, so earlier
		/// holders see the new name and level. The level is clamped to 1 to 15: 20 becomes 15, and
		/// 0 becomes 1.
		/// </summary>
		public static dmMonster GetOverseerMonster(string newName, int iLevel)
		{
			if (overseerMonster == null)
				overseerMonster = new dmMonster();

			overseerMonster.Name = newName;
			overseerMonster.iLevel = (int)MathHelper.Clamp(iLevel, 1, 15);

			return overseerMonster;
		}

		/// <summary>
		/// Filled with 1024 values in the static constructor and read in a loop by
		/// GetNextStaticRandom.
		/// </summary>
		public static int[] staticRandomInts;
		private static int iCurrentStaticRandoNum = 0;

		/// <summary>
		/// Increments before reading, so after SetStaticRandomInt(5) the next call returns index 6,
		/// and index 1024 wraps to 0.
		/// </summary>
		public static int GetNextStaticRandom()
		{
			return staticRandomInts[++iCurrentStaticRandoNum % 1024];
		}

		/// <summary>
		/// Sets the position so a later run of GetNextStaticRandom calls can repeat the same
		/// sequence within one session.
		/// </summary>
		public static void SetStaticRandomInt(int i)
		{
			iCurrentStaticRandoNum = i % 1024;
		}



		///////////////////////////////////////////////////////////

		public static void AssignGame(dmGame _theGame)
		{
			theGame = _theGame;
		}

		public static void AddStringToLog(string str)
		{ theGame.AddStringToLog(str, null); }

		public static void SpawnDialogBox(dmDialogBox db)
		{
			theGame.SpawnDialog(db, 0);
		}	/////	TRIVIAL		////////////////////////////////

		/// <summary>
		/// Parses a boolean from string.
		/// </summary>
		/// <returns>True if "1" or "true", false otherwise.</returns>
		/// <param name="parseMe">Parse me.</param>
		public static bool ParseBoolean(string parseMe)
		{
			// Case-insensitive: "TRUE" and "1" give true, and anything else, such as "yes", gives
			// false. A null argument throws when ToLowerInvariant is called.
			parseMe = parseMe.ToLowerInvariant();
			if (parseMe == "1" || parseMe == "true")
				return true;
			else
				return false;
		}	/////	TRIVIAL		////////////////////////////////

		/// <summary>
		/// Parses the color.
		/// </summary>
		/// <returns>The color.</returns>
		/// <param name="parseMe">Parse me.</param>
		public static Color ParseColor(string parseMe)
		{
			// Needs exactly four comma-separated integers in r,g,b,a order, for example
			// "255,0,0,255"; any other count throws.
			string[] cols = parseMe.Split(new Char[]{','});
			if (cols.Length != 4)
				throw new Exception("Oh snap, make sure your Color data is written as r,g,b,a");

			return new Color(GetIntValue(cols[0]), GetIntValue(cols[1]), GetIntValue(cols[2]), GetIntValue(cols[3]));
		}	

		#endregion


		/* -- Hey, if your static class has static elements, you should initialize all of them here. */
        #region Constructor
        static dmUtilities() //	TRIVIAL		////////////////////////////////
		{
			/* Initialize static strings */
			strDirections = new string[8];

			/* Initialize empty containers */
			emptyContainedObjectsList = new List<dmObject>();
			emptyInventoryList = new List<dmItem>();

			/* Directions */
			strDirections[0] = "north";
			// Directions run clockwise from north, so index n + 4 is the opposite of index n.
			strDirections[1] = "northeast";
			strDirections[2] = "east";
			strDirections[3] = "southeast";
			strDirections[4] = "south";
			strDirections[5] = "southwest";
			strDirections[6] = "west";
			strDirections[7] = "northwest";

			/* Set up attack and defense tables */

            //Champion Hit and Defense table
            champion_hitAtLevel[0] = 60;
            champion_hitAtLevel[1] = 65;
            champion_hitAtLevel[2] = 70;
            champion_hitAtLevel[3] = 75;
            champion_hitAtLevel[4] = 80;
            champion_hitAtLevel[5] = 90;
            champion_hitAtLevel[6] = 100;
            champion_hitAtLevel[7] = 110;
            champion_hitAtLevel[8] = 120;
            champion_hitAtLevel[9] = 130;
            champion_hitAtLevel[10] = 140;
            champion_hitAtLevel[11] = 150;
            // The top level steps up by 40, where the earlier steps above index 4 are 10 each.
            champion_hitAtLevel[12] = 190;

            //Champion Max Health 
            champion_maxHealthAtLevel[0] = 35;
            champion_maxHealthAtLevel[1] = 45;
            champion_maxHealthAtLevel[2] = 55;
            champion_maxHealthAtLevel[3] = 85;
            champion_maxHealthAtLevel[4] = 150;
            champion_maxHealthAtLevel[5] = 200;
            champion_maxHealthAtLevel[6] = 275;
            champion_maxHealthAtLevel[7] = 400;
            champion_maxHealthAtLevel[8] = 500;
            champion_maxHealthAtLevel[9] = 600;
            champion_maxHealthAtLevel[10] = 750;
            champion_maxHealthAtLevel[11] = 900;
            champion_maxHealthAtLevel[12] = 1200;
            
            //Champion Armor Levels
            champion_armorAtLevel[0] = 2;
            champion_armorAtLevel[1] = 3;
            champion_armorAtLevel[2] = 4;
            champion_armorAtLevel[3] = 5;
            champion_armorAtLevel[4] = 6;
            champion_armorAtLevel[5] = 7;
            champion_armorAtLevel[6] = 8;
            champion_armorAtLevel[7] = 9;
            champion_armorAtLevel[8] = 10;
            champion_armorAtLevel[9] = 12;
            champion_armorAtLevel[10] = 14;
            champion_armorAtLevel[11] = 18;
            champion_armorAtLevel[12] = 25;

            //Monster Dodge Levels
            monster_dodgeAtLevel[0] = 58;
            monster_dodgeAtLevel[1] = 63;
            monster_dodgeAtLevel[2] = 73;
            monster_dodgeAtLevel[3] = 79;
            monster_dodgeAtLevel[4] = 89;
            monster_dodgeAtLevel[5] = 94;
            monster_dodgeAtLevel[6] = 105;
            monster_dodgeAtLevel[7] = 112;
            monster_dodgeAtLevel[8] = 118;
            monster_dodgeAtLevel[9] = 129;
            monster_dodgeAtLevel[10] = 135;
            monster_dodgeAtLevel[11] = 147;
            monster_dodgeAtLevel[12] = 154;
            monster_dodgeAtLevel[13] = 166;
            monster_dodgeAtLevel[14] = 172;
            // Indices 14 to 17 repeat 172, so monster dodge stops rising past index 14.
            monster_dodgeAtLevel[15] = 172;
            monster_dodgeAtLevel[16] = 172;
            monster_dodgeAtLevel[17] = 172;

            /* Populate random container with 255 random values */
			randTable1 = new Vector3[255];

			// Not seeded, so randTable1 and staticRandomInts differ on every launch, unlike
			// worldGenRandom. Each Vector3 component lies in [0, 1).
			Random rando = new Random();
			for ( int i = 0; i < 255; i++ )
			{
			    randTable1[i] = new Vector3( (float)rando.NextDouble() , (float)rando.NextDouble() , (float)rando.NextDouble() );
			}

            staticRandomInts = new int[1024];
            for (int i = 0; i < 1024; i++)
            {
                staticRandomInts[i] = rando.Next();
            }

            // Called last, after all tables are filled.
            ReloadPetChromaColors();
		}

		/// <summary>
		/// The same seed gives the same sequence from every helper below that reads worldGenRandom.
		/// </summary>
		public static void SeedWorldGenerator( int iSeed )
		{
			worldGenRandom = new Random( iSeed );
		}

		#endregion

		#region --- PUBLIC STATIC METHODS ---


		/// Makes a vector pointing in a random direction with a length of 1. */

		public static Vector2 RandomNormalizedVector()
		{
			// Rotates the unit vector (0,-1) by an angle from 0 up to 6.28.
			return dmUtilities.RotateVector(new Vector2(0, -1), (float)worldGenRandom.NextDouble() * 6.28f );
		}

		public static int RandomInt()
		{
			return worldGenRandom.Next();
		}

		public static double RandomDouble()
		{
			return worldGenRandom.NextDouble();
		}

		public static DamageTypes RandomElement()
		{
			// Next() is never negative, so % 5 gives 0 to 4. The default label shares case 0 so
			// every path returns a value.
			switch (worldGenRandom.Next() % 5)
			{
				default:
                case 0: return DamageTypes.DMG_FIRE;
                case 1: return DamageTypes.DMG_ICE;
                case 2: return DamageTypes.DMG_POISON;
                case 3: return DamageTypes.DMG_STARLIGHT;
				case 4: return DamageTypes.DMG_PURPLE;
			}
		}

		#endregion

		#region --- CONTAINERS ---

		/* -- EXTENSION METHODS for Linq -- */

		public static void AddIfNotNull<T>(this List<T> list, T value)
		{
			// For value types the check never fails, so the value is always added.
			if (value != null) list.Add(value);
		}

		public static void AddIfNotNull(this List<string> list, string value)
		{
			// The string overload is more specific than the generic one, so on a List<string> it
			// runs and also skips empty strings.
			if ( !String.IsNullOrEmpty(value) ) list.Add(value);
		}

		public static void AddAllItemsFrom<T>(this List<T> list, List<T> otherList)
		{
			// A null source list is ignored.
			if ( otherList == null )
				return;

			foreach (T obj in otherList) list.Add(obj);
		}

		public static void AddAllUniqueItemsFrom<T>(this List<T> list, List<T> otherList)
		{
			if ( otherList == null )
				return;

			foreach (T obj in otherList)
			{
				// Contains scans the list, so the cost grows with both list sizes. Duplicates
				// inside otherList are filtered too, because list grows as items are added.
				if ( !list.Contains(obj) ) list.Add(obj);
			}
		}
		
		/* -- REMOVE IF LAMBDAS -- */

		public static bool RemoveExpiredObjects(dmObject checkMe)
		{
			// Predicates for List.RemoveAll that pick objects already flagged with bRemove.
			return checkMe.bRemove;
		}

		public static bool RemoveExpiredActors(dmActor checkMe)
		{
			return checkMe.bRemove;
		}

		public static bool RemoveExpiredUpdateActors(dmUpdateActor checkMe)
		{
			return checkMe.bRemove;
		}

		public static bool RemoveExpiredCreatures(dmCreature checkMe)
		{
			return checkMe.bRemove;
		}

		/* -- SORTING IF LAMBDAS -- */

		public static Int32 SortStringAlpha(string a, string b)
		{
			return String.Compare(a, b);
		}

		/// <summary>
		/// Sorts on the second comma field when there is one, otherwise on the whole name:
		/// "a,zombie" and "b,bat" put bat first.
		/// </summary>
		public static Int32 SortEditorObjectNameStrings(string name_a, string name_b)
		{
			string[] parsed_a = name_a.Split(new Char[]{','});
			string[] parsed_b = name_b.Split(new Char[]{','});

			string sortName_A = parsed_a.Length > 1 ? parsed_a[1] : parsed_a[0];
			string sortName_B = parsed_b.Length > 1 ? parsed_b[1] : parsed_b[0];

			return String.Compare(sortName_A, sortName_B);
		}

		/// <summary>
		/// Physical means the melee or ranged flag is set. Entries in the same group compare equal,
		/// so their relative order is left to the sort.
		/// </summary>
		public static Int32 SortDamagesPhysicalFirst(dmDamageModifier x, dmDamageModifier y)
		{
			/* Physical first, then everything else. */
			
			bool bIsPhysicalX = (x.damageTypeFlag & DamageTypes.DMG_MELEE) != 0;
			bIsPhysicalX = bIsPhysicalX || ((x.damageTypeFlag & DamageTypes.DMG_RANGED) != 0);
			bool bIsPhysicalY = (y.damageTypeFlag & DamageTypes.DMG_MELEE) != 0;
			bIsPhysicalY = bIsPhysicalY || ((y.damageTypeFlag & DamageTypes.DMG_RANGED) != 0);
			
			/* first is physical, second is not => first is less */
			if ( bIsPhysicalX && !bIsPhysicalY )
				return -1;
			else if ( !bIsPhysicalX && bIsPhysicalY )
				return 1;
			
			return 0;
		}

		/// <summary>
		/// Ascending by gatewayIdForLevel.
		/// </summary>
		public static Int32 SortStairways(dmGateway x, dmGateway y)
		{
			/* Sort ascending by gatewayIdForLevel. */
			if ( x.gatewayIdForLevel < y.gatewayIdForLevel )
				return -1;
			else if ( x.gatewayIdForLevel > y.gatewayIdForLevel )
				return 1;
			
			return 0;
		}

		/// <summary>
		/// Ascending by Y, so actors higher up come first.
		/// </summary>
		public static Int32 SortByYLocation(dmActor x, dmActor y)
		{
			if ( x.Location.Y < y.Location.Y )
				return -1;
			else if ( x.Location.Y > y.Location.Y )
				return 1;
			
			return 0;
		}

		/// <summary>
		/// When both actors are creatures it uses their stored iFlatDistanceFromHero. Otherwise it
		/// measures flat tile distance to the hero's current location.
		/// </summary>
		public static Int32 SortByFlatDistanceFromPlayer(dmActor x , dmActor y)
		{
            if (x is dmCreature && y is dmCreature)
            {
                dmCreature xCreature = (dmCreature)x;
                dmCreature yCreature = (dmCreature)y;

                if (xCreature.iFlatDistanceFromHero < yCreature.iFlatDistanceFromHero)
                    return -1;
                else if (xCreature.iFlatDistanceFromHero > yCreature.iFlatDistanceFromHero)
                    return 1;

                return 0;
            }
            else
            {
                int xDistance = x.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location);
                int yDistance = y.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location);

                if (xDistance < yDistance)
                    return -1;
                else if (xDistance > yDistance)
                    return 1;

                return 0;
            }
		}		
		#endregion
	}
}
