/*
 * Loads the game's content once at startup and runs the per-frame update that drives the turn
 * loop. LoadContent converts and loads textures, calls LoadAllAssets to read every archetype and
 * layout set, builds a comedy Markov source from item and perk text, and loads the hero name list.
 * Update advances timers, audio, UI and input every frame, and returns early while the main menu
 * is open or no game is loaded. Otherwise it moves gamePhase through WaitForHeroAction,
 * MonsterAction, TrapAction and RecoverAP, updates every actor, and only then removes expired
 * actors and merges the objects, actors and scrollboxes queued in the AfterUpdate lists.
 * CheckHoliday runs each frame and writes date-based event flags and info text into the hero's
 * script variables.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Steamworks;

namespace DungeonMans
{
	public partial class dmGame : Game
	{
		/// <summary>
		/// Runs every archetype, layout and data loader in a fixed order, then fails startup as a
		/// whole if any loader reported a problem, rather than stopping at the first one.
		/// </summary>
		protected void LoadAllAssets()
		{
			// Starts a fresh error list, so the count check at the end only sees entries added
			// during this call's loads.
			errorsDuringContentLoadingList = new List<string>();
			LoadTileArchetypes();
			LoadActorArchetypes();
			LoadItemArchetypes();
			LoadGenerationArchetypes();
			LoadGameSystemArchetypes();
			LoadTableAndChartArchetypes();
			LoadStatusEffectArchetypes();
			LoadSetBonusArchetypes();
			LoadParticleEffectArchetypes();
			LoadCryptCreationBlocks();
			LoadTownLayouts();
			LoadTowerLayouts();
			LoadRoadblockLayouts();
			LoadBuildingLayouts();
			LoadBakedRoomLayouts();
			LoadHeroSpriteData();
			dmDefaultMonsterStats.LoadDefaultMonsterStats();
			dmPoultryGuide.LoadMonsterSteakData();
			dmPoultryGuide.LoadPowerInfoForBirds();
			// FileMode.Create truncates any older content_errors.txt, so the file holds only this
			// run's errors, one per line; the exception is thrown after the file is closed.
			if (errorsDuringContentLoadingList.Count > 0)
			{
				FileStream fs = new FileStream(dmUtilities.GetBaseDirectory() + "content_errors.txt", FileMode.Create);
				StreamWriter sw = new StreamWriter(fs);
				foreach (string str in errorsDuringContentLoadingList)
					sw.WriteLine(str);
				sw.Close();
				fs.Close();
				throw new Exception("Content load errors, please check content_errors.txt in the Dungeonmans save folder");
			}
		}

		/// <summary>
		/// The flag is set only at the very end, so a repeat call after a full load does nothing,
		/// while a call after LoadAllAssets threw runs the whole load again.
		/// </summary>
		protected override void LoadContent()
		{
			if (bContentLoadedAlreadyWTH)
				return;

			//initialize some core random calls to start things off.
			dmUtilities.SeedWorldGenerator(rand.Next() * DateTime.Now.Millisecond * DateTime.Now.Second);
			ConvertPlayerTextures();
			theRenderer.LoadTextures();
			LoadAllAssets();
			// Flavor lines and subsentence lines are kept in separate lists and handed to the
			// Markov builder as its two inputs; empty or null strings are skipped in both.
			List<string> possibleFlavorTextList = new List<string>();
			List<string> possibleSubsentencesList = new List<string>();
			foreach (dmItem itm in itemArchetypes)
			{
				if (!string.IsNullOrEmpty(itm.flavorText))
					possibleFlavorTextList.Add(itm.flavorText);
				if (!string.IsNullOrEmpty(itm.ComedyMarkovDescription))
						possibleSubsentencesList.Add(itm.ComedyMarkovDescription);								
				if (!string.IsNullOrEmpty(itm.ComedyMarkovSubDescription))
						possibleSubsentencesList.Add(itm.ComedyMarkovSubDescription);												
			}
			foreach (dmObject obj in gameSystemArchetypes)
			{
				if (obj is dmPerk)
				{
					dmPerk perk = obj as dmPerk;
					// Only perks that grant class features or proficiencies, or whose archetype
					// name contains "mastery_", contribute text; the character sheet description
					// goes into both lists.
					if (perk.classFeaturesGranted != 0 || perk.proficienciesGranted != 0
						|| perk.ArchetypeName.Contains("mastery_"))
					{
						if (!string.IsNullOrEmpty(perk.strPerkFlavor))
							possibleFlavorTextList.Add(perk.strPerkFlavor);
						if (!string.IsNullOrEmpty(perk.strCharacterSheetDescription))
						{
							possibleSubsentencesList.Add(perk.strCharacterSheetDescription);
							possibleFlavorTextList.Add(perk.strCharacterSheetDescription);
						}
						if (!string.IsNullOrEmpty(perk.strPerkBenefits))
							possibleSubsentencesList.Add(perk.strPerkBenefits);
						if (!string.IsNullOrEmpty(perk.strPerkDrawbacks))
							possibleSubsentencesList.Add(perk.strPerkDrawbacks);
					}
				}
			}
			
			dmUtilities.MakeComedyMarkovFromList(possibleFlavorTextList, possibleSubsentencesList);
			theRenderer.PrepareUIContent();
			randomHeroNameList = new dmRandomHeroNameList();
			randomHeroNameList.LoadNameList();
			// The splash screen is hidden only after every asset and the name list have loaded, so
			// a load exception leaves it showing.
			if (Program.splash != null)
			{
				Program.splash.Hide();
				Program.splash.Update();
			}
			bContentLoadedAlreadyWTH = true;
		}
		
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Creates a new particle, sets its draw sort layer and registers it with the game lists;
		/// maxLife and fadeAfter are passed to Create unchanged.
		/// </summary>
		public dmParticleEffect SpawnParticle(dmSprite spriteArch, Vector2 worldLocation, float maxLife = 0f, float fadeAfter = -1f, bool bSuspendGame = false, float sortLayer = 0f, ParticleEndCondition endCondition = ParticleEndCondition.PEC_Lifespan)
		{
			dmParticleEffect newParticle = new dmParticleEffect();
			newParticle.Create(spriteArch, worldLocation, maxLife, fadeAfter, bSuspendGame, endCondition);
			newParticle.sprite.drawSort = sortLayer;
			AddActorToGameLists(newParticle);
			return newParticle;
		}

		/// <summary>
		/// Reuses an existing particle effect instead of creating one; unlike SpawnParticle, every
		/// setting is required here.
		/// </summary>
		public void AttachParticle(dmParticleEffect particleEffect, Vector2 worldLocation, float maxLife, float fadeAfter, bool bSuspendGame, float sortLayer, ParticleEndCondition endCondition)
		{
			particleEffect.drawLoc = worldLocation;
			// Lifespans are stored in milliseconds, so 1.5 seconds becomes 1500, and a fadeAfter
			// of -1 becomes -1000; lifespan is reset to 0 so the effect restarts its clock.
			particleEffect.maxLifespan = maxLife * 1000;
			particleEffect.lifespan = 0;
			particleEffect.fadeAfterThisTime = fadeAfter * 1000;
			particleEffect.endCond = endCondition;
			particleEffect.bSuspendGameWhileExists = bSuspendGame;
			particleEffect.sprite.drawSort = sortLayer;
			AddActorToGameLists(particleEffect);
		}

		/// <summary>
		/// Returns the whole hours elapsed since the date stored in strLastDateVar and sets
		/// strHolidayVar to "true" while that is under iHours, else "nope". With no stored date it
		/// writes "nope" and returns 0.
		/// </summary>
		int SetHolidayVarBasedOnLastDateActive(string strHolidayVar, string strLastDateVar, int iHours)
		{
			DateTime now = DateTime.Now;
			string str = dungeonMans.GetScriptVar_String(strLastDateVar);
			if (!string.IsNullOrEmpty(str))
			{
				// Parsing tries the invariant culture, then the current culture, then nl-NL; if
				// all three fail, MinValue makes the span so large that the flag becomes "nope".
				DateTime dt = DateTime.MinValue;
				try
				{
					dt = Convert.ToDateTime(str, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					try
					{
						dt = Convert.ToDateTime(str, CultureInfo.CurrentCulture);
					}
					catch
					{
						try
						{
							dt = Convert.ToDateTime(str, new CultureInfo("nl-NL"));
						}
						catch
						{
							dt = DateTime.MinValue;
						}
					}
				}
				TimeSpan ts = now - dt;
				// Minutes are dropped: a span of 2 days 5 hours 40 minutes gives 53 hours, and
				// with iHours of 72 the flag is "true" and 53 is returned.
				int hours = ts.Hours + (ts.Days * 24);
				dungeonMans.SetScriptVar_String(strHolidayVar, hours < iHours ? "true" : "nope", dmScriptVar.EVarFlags_Action.action_none);
				return hours;
			}
			else
			{
				dungeonMans.SetScriptVar_String(strHolidayVar, "nope", dmScriptVar.EVarFlags_Action.action_none);
				return 0;
			}
		}

		/// <summary>
		/// Does nothing before the hero exists; otherwise it sets every holiday flag and info
		/// string on each call from the current local date.
		/// </summary>
		void CheckHoliday()
		{
			if (dungeonMans != null)
			{
				DateTime now = DateTime.Now;
				if (now.Month == 12 && now.Day == 25)
				{
					dungeonMans.SetScriptVar_String("is_crushmas", "true", dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_String("holiday_info_crushmas", "^lBEST! DAY! EVER!^7", dmScriptVar.EVarFlags_Action.action_none);
				}
				else
				{
					dungeonMans.SetScriptVar_String("is_crushmas", "false", dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_String("holiday_info_crushmas", "^2M^1e^2r^1r^2y ^1C^2r^1u^2s^1h^2m^1a^2s^1!^7", dmScriptVar.EVarFlags_Action.action_none);
				}
				// Halloween is active from October 13 through November 2 inclusive; outside that
				// window the flag comes from the stored last Halloween date with a 72-hour limit.
				if ((now.Month == 11 && now.Day <= 2) || (now.Month == 10 && now.Day >=13))
				{
					dungeonMans.SetScriptVar_String("is_halloween", "true", dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_String("holiday_info_halloween", "^oThe Tale of the Horseless Headsman^7 ^nEnds on November 2nd.", dmScriptVar.EVarFlags_Action.action_none);
				}
				else
				{
					//3 days
					int iHours = SetHolidayVarBasedOnLastDateActive("is_halloween", "last_halloween_date", 72);					
					// A positive return from the helper is inserted into the info text as a
					// pluralized hour count; a return of 0, meaning no stored date, clears the
					// text.
					if (iHours > 0)
					{
						dungeonMans.SetScriptVar_String("holiday_info_halloween",
							"^oThe Tale of the Horseless Headsman^7^nEnds in " + iHours.ToString() + " " + dmUtilities.Pluralize("hour", iHours) + ".", dmScriptVar.EVarFlags_Action.action_none);							
					}
					else
					{
						dungeonMans.SetScriptVar_String("holiday_info_halloween", "", dmScriptVar.EVarFlags_Action.action_none);
					}
				}

				// Animuu is active from June 22 through June 25 inclusive, with the same 72-hour
				// fallback from its own stored date.
				if (now.Month == 6 && now.Day >= 22 && now.Day <= 25)
				{
					dungeonMans.SetScriptVar_String("is_animuu", "true", dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_String("holiday_info_animuu", "^3Animuu Weekend!^7 ^nEnds on June 25th.", dmScriptVar.EVarFlags_Action.action_none);
				}
				else
				{
					int iHours = SetHolidayVarBasedOnLastDateActive("is_animuu", "last_animuu_date", 72);
					if (iHours > 0)
					{
						dungeonMans.SetScriptVar_String("holiday_info_animuu",
							"^3Animuu Weekend!^7^nEnds in " + iHours.ToString() + " " + dmUtilities.Pluralize("hour", iHours) + ".", dmScriptVar.EVarFlags_Action.action_none);
					}
					else
					{
						dungeonMans.SetScriptVar_String("holiday_info_animuu", "", dmScriptVar.EVarFlags_Action.action_none);
					}
				}

				// The birthday flag is set only on November 3; unlike Halloween and Animuu, it has
				// no stored-date fallback.
				if (now.Month == 11 && now.Day == 3)
				{
					dungeonMans.SetScriptVar_String("is_birthday", "true", dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_String("holiday_info_birthday", "^lBEST! DAY! EVER!^7", dmScriptVar.EVarFlags_Action.action_none);
				}
				else
				{					
					dungeonMans.SetScriptVar_String("is_birthday", "false", dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_String("holiday_info_birthday", "", dmScriptVar.EVarFlags_Action.action_none);
				}
				

			}

		}
		
		/// <summary>
		/// Non-UI game logic runs at most once per frame. The main menu and the not-yet-loaded
		/// state return early, and a map change pauses the turn phases until gamePhase is set
		/// elsewhere.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			SteamAPI.RunCallbacks(); //should do this every frame, no harm
			// Clearing Program.splash here makes the window activation run only on the first
			// Update after loading. Any failure is ignored, and activation is skipped when the OS
			// version string contains " 6.2".
			if (Program.splash != null)
			{
				Program.splash = null;
				try
				{
					//handle our focus issues
					if (!Environment.OSVersion.ToString().Contains(" 6.2"))
					{
						System.Windows.Forms.Form form = (System.Windows.Forms.Form)System.Windows.Forms.Control.FromHandle(Window.Handle);
						form.Activate();
					}
				}
				catch
				{
					//we don't really care, we don't need focus, this is just convenience so people don't have to click to startup.
				}

			}

			theRenderer.CheckDisposedTextures();
			// ElapsedGameTime is converted from milliseconds to seconds: a 16.67 ms frame gives
			// 0.01667, which feeds the audio, UI and XP float timers.
			m_dGameUpdateFrameTime = gameTime.ElapsedGameTime.TotalMilliseconds;
			m_dGameUpdateFrameTime = m_dGameUpdateFrameTime / 1000;
			dSongAndDanceTimer += m_dGameUpdateFrameTime;
			if (theRenderer.fXPAwardFloatTimer > 0)
				theRenderer.fXPAwardFloatTimer -= (float)m_dGameUpdateFrameTime;

			dTotalGameSeconds += m_dGameUpdateFrameTime;
			gameUpdateTimer.Reset();
			gameUpdateTimer.Start();
			this.currentGameTime = gameTime;

			dmUtilities.SetStaticRandomInt(0);
			// fpsCounterTime is the milliseconds since the previous frame's TotalGameTime; the
			// tracker is then advanced to this frame.
			fpsCounterTime = gameTime.TotalGameTime.TotalMilliseconds - fpsTotalTimeTracker;
			fpsTotalTimeTracker = gameTime.TotalGameTime.TotalMilliseconds;

			debugUpdateActorsTimer.Reset();
			debugUpdateActorsTimer.Start();
			dmAudio.Update((float)m_dGameUpdateFrameTime);
			UpdateFade();

			// While the world generation thread is running, any console string it posted is
			// discarded.
			if (WorldGenThread != null && WorldGenThread.ThreadState == System.Threading.ThreadState.Running)
			{				
				if (strConsoleStringFromThread != null)
					strConsoleStringFromThread = null;
			}
			else
				if (bBuildingNewOverworldInGame)
				{
					// Once the generation thread has stopped or was never made, the world is
					// finalized in one frame, and a gateway to the academy is spawned. In Ironmans
					// mode it goes to the ruined academy. bChangeMapThisFrame then hands the move
					// to the map-change block further down.
					if (WorldGenThread == null || WorldGenThread.ThreadState == System.Threading.ThreadState.Stopped)
					{
						// theCurrentLevel points at theWorld during the actor reset and the three
						// saves, and is restored from tempWorld before anything else reads it this
						// frame.
						wgWorldData tempWorld = theCurrentLevel;
						theCurrentLevel = theWorld;
						bBuildingNewOverworldInGame = false;
						bGameNotLoadedYet = false;
						foreach (dmActor act in allActors)
							act.bRemove = false;
						foreach (dmItem itm in dungeonMans.GetInventoryList())
							itm.OnNewOverworld();
						SaveCurrentMap();
						SaveGazetteerData();
						SaveCurrentActors();

						//set up a gate
						AddStringToLog("New overworld is complete!", null, false);
						currentActivatedGateway = (dmGateway)SpawnActorFromArchetype("default_gateway");
						if (dmGazetteer.bIronmansMode)
						{
							currentActivatedGateway.worldArchetypeToLoad = "dmRuinedAcademy";
							currentActivatedGateway.areaGenerationData = "ruined_academy_data";
							currentActivatedGateway.saveName = "ruined_dungeonmans_academy";
						}
						else
						{
							currentActivatedGateway.worldArchetypeToLoad = "dmAcademy";
							currentActivatedGateway.areaGenerationData = "academy_data";
							currentActivatedGateway.saveName = "dungeonmans_academy";
						}
						bChangeMapThisFrame = true;
						theCurrentLevel = tempWorld;
					}
					else
						if (iOldThreadCompleteNumber != iThreadCompleteNumber)
						{
							AddStringToLog("Generating Overworld: " + iThreadCompleteNumber.ToString() + "%...", null, false);
							iOldThreadCompleteNumber = iThreadCompleteNumber;
						}
				}
				// This runs every frame whatever the world generation state; only the statement
				// above belongs to the else.
				debugUpdateUIAndInputTimer.Reset();
				debugUpdateUIAndInputTimer.Start();
				theUIFrames.Update((float)m_dGameUpdateFrameTime);
				theInput.Update(gameTime);
				theOverworldMap.Update();
				if (bDrawDeathLog)
					theDeathLog.Update();
				if (dialogTextBox.IsActive())
					dialogTextBox.Update();
				if (dialogMultiLineTextBox.IsActive())
					dialogMultiLineTextBox.Update();
				debugUpdateUIAndInputTimer.Stop();
				lastDebugUpdateUIInputMS = (int)debugUpdateUIAndInputTimer.ElapsedMilliseconds;
				// Select or Enter sets bEnterForRenderFrame; the same test repeats after
				// controller input further down, so actions from either source set it.
				if (theInput.ExecutedActions.Contains(ActionButton.Select) || theInput.ExecutedActions.Contains(ActionButton.Enter))
					bEnterForRenderFrame = true;
				dmChievo.Update();
				dmPay2Lose.Update();
				theLeaderboards.Update();
				dmRenownedItemUI.Update();
				dmCartographyDesk.Update();
				if (bSelectPowerMode)
					dmSkillsAndPowersMenu2023.Update();
				if (bShowPetChromificationMode)
					dmPetChromificationPanel.Update();
				// The main menu forces the phase back to WaitForHeroAction and calls base.Update
				// before returning, so no turn logic, actor update or camera update runs while it
				// is open.
				if (bShowMainMenu)
				{
					if (bDialogBoxMode)
						HandleDialogBoxInput();
					gamePhase = GameTurnPhase.WaitForHeroAction;
					mainMenu.UpdateMainMenu(gameTime, this);
					base.Update(gameTime);
					return; //do not update anything else, we need to freeze the game while in main menu
				}
				else
					if (bGameNotLoadedYet)
					{
						base.Update(gameTime);
						return; //do not update anything else, we need to freeze the game while in main menu
					}
				// Shake timers count down in milliseconds and stop at 0; camera shake is also
				// capped at 2000 ms, so piled-up shakes never last longer than two seconds.
				camShakeTime = Math.Max(0f, camShakeTime - gameTime.ElapsedGameTime.TotalMilliseconds);
				camShakeTime = Math.Min(2000f, camShakeTime);
				fTileShake = Math.Max(0f, fTileShake - (float)gameTime.ElapsedGameTime.TotalMilliseconds);
				cursorErrorShakeTime = Math.Max(0f, cursorErrorShakeTime - (float)gameTime.ElapsedGameTime.TotalMilliseconds);
				CheckControllerInputForGame(PlayerIndex.One, gameTime);
				if (theInput.ExecutedActions.Contains(ActionButton.Select) || theInput.ExecutedActions.Contains(ActionButton.Enter))
					bEnterForRenderFrame = true;
				CheckHoliday();				
				CheckForSaveGame(gameTime);
				// A pending map change removes a single-use gateway, starts a one-second fade with
				// the change_map event, and picks how the music changes. It then parks gamePhase
				// in PauseGamePhase, which none of the phase blocks below handles.
				if (bChangeMapThisFrame)
				{
					if (currentActivatedGateway != null && currentActivatedGateway.bSingleUse)
						currentActivatedGateway.RemoveMeFromGame(this);
					bChangeMapThisFrame = false;
					this.eventOnFade = FadeEvents.change_map;
					StartFadeToBlack(1f);
					// In infinite dungeon mode, the active gateway is replaced by a fresh hidden
					// downward gateway built from the next floor's dungeon type. The floor number
					// is read after the advance call, so floor 3 gives the save name
					// "finite_dungeon_3".
					if (dmFiniteDungeon.bInfiniteDungeonMode)
					{
						//get wooted up
						string strNewDungeonType = dmFiniteDungeon.AdvanceDungeonFloorAndGetType();
						dmDungeonData genData = (dmDungeonData)GetNewGenerationDataArchetype(strNewDungeonType);
						currentActivatedGateway = (dmGateway)SpawnActorFromArchetype("default_gateway");
						currentActivatedGateway.worldArchetypeToLoad = genData.worldArchetype;
						currentActivatedGateway.areaGenerationData = strNewDungeonType;
						currentActivatedGateway.saveName = "finite_dungeon_" + dmFiniteDungeon.iDungeonFloor.ToString();
						currentActivatedGateway.levelName = "Amaranth Pandemonium";
						currentActivatedGateway.bDontDrawMe = true;
						currentActivatedGateway.direction = GatewayDirection.down;
						currentActivatedGateway.iDestinationFloor = dmFiniteDungeon.GetFloorNumForCurrentDungeonType();
						if (dmFiniteDungeon.bMusicNeedsToChange)
							dmAudio.FadeOut(1f);
					}
					else if (dungeonMans.bIsInOverworld)
					{
						dmAudio.TransitionOutOfOverworld(1f);
					}
					else
					{
						// Music keeps playing only when the destination area's trackBGM matches
						// the current track. Gateways to the overworld, or with no generation
						// data, always fade it.
						bool bFadeMusic = true; 
						if (currentActivatedGateway != null)
						{
							if (!currentActivatedGateway.bSendToOverworld &&
								currentActivatedGateway.areaGenerationData != null && currentActivatedGateway.areaGenerationData != "")
							{
								dmAreaData trackCheck = (dmAreaData)GetNewGenerationDataArchetype(currentActivatedGateway.areaGenerationData);
								if (trackCheck.trackBGM == dmAudio.GetCurrentTrackName(false))
									bFadeMusic = false;
							}
						}
						if (bFadeMusic)
							dmAudio.FadeOut(1f);
					}
					dmAudio.PlayFX("area_transition", 0f);
					this.eventOnFade = FadeEvents.change_map;					
					gamePhase = GameTurnPhase.PauseGamePhase;

				}
				
				//lots of delay systems here
				//wait until enter is pressed if waiting for an event to expire!
				if (bWaitingForPlayerToPressEnterOrSpace)
					bDelayingUpdate = true;
				else
				{
					bDelayingUpdate = false;
					foreach (dmActor act in allActors)
						//if something specifically requests a pause
						if (act.bSuspendGameWhileExists)
						{
							bDelayingUpdate = true;
							bUpdateWorldThisTick = false;
							break;
						}
				}
				//for the targeting system
				if (dungeonMans != null && dungeonMans.chamberedSpecialPower != null
					&& targetingIcon != null)
				{
					selectedPowerArea = dungeonMans.chamberedSpecialPower.MarkTargetedArea(dungeonMans, dungeonMans.Location, targetingIcon.Location, this);
				}
				else
					selectedPowerArea = null;

				//pause updates on the world when we're half done moving
				if (!dungeonMans.HalfDoneSmoothMoving())
				{
					bDelayingUpdate = true;
					bUpdateWorldThisTick = false;
				}
				
				TickCoroutines();
				TickDelayedGameEvents();

				// AP recovery waits until the hero has fully finished smooth moving; until then
				// the world update is held off.
				if (gamePhase == GameTurnPhase.RecoverAP)
				{
					if (dungeonMans.DoneSmoothMoving())
					{
                        if (VSMode.dmVSMode.IsEnabled)
                        {
                            VSMode.dmVSMode.ProcessMessages();
                            VSMode.dmVSMode.SpawnAllVSMonsters();
                        }

                        RecoverAllGameActorsAP();
						if (dungeonMans.bResting || dungeonMans.tirednessState == ETirednessState.asleep)
							dungeonMans.UpdateRestingState();
						gamePhase = GameTurnPhase.WaitForHeroAction;
						// The turn counter wraps to 0 instead of reaching Int32.MaxValue: at
						// 2147483646 the next value is 0.
						if (iTurnCounter == Int32.MaxValue - 1)
							iTurnCounter = 0;
						else
							++iTurnCounter;
						theInput.BeginHeroTurn();
						// Each danger tile loses one turn of duration per recovered turn; a tile
						// at 1 drops to 0 and is removed.
						foreach (DangerTile dt in dangerTiles)
							dt.iDuration = dt.iDuration - 1;
						dangerTiles.RemoveAll((dmDt) => dmDt.iDuration <= 0);
					}
					else
					{
						bUpdateWorldThisTick = false;
					}
				}
				if (gamePhase == GameTurnPhase.WaitForHeroAction)
				{
					// In the overworld, a hero standing on a location with no tile is placed at
					// 8,8; the braces below form a block that always runs.
					if (theCurrentLevel == theWorld)
						if (theCurrentLevel.GetTile(dungeonMans.Location) == null)
						{
							dungeonMans.Location = new LocValue(8, 8);
							theCurrentLevel.AddObjectToTile(dungeonMans, 8, 8);
						}
					{
						iDebugFramesInPhase++;
						// Stuck checks run only when no delayed events or coroutines are pending,
						// and either correction ends the hero's turn check for this frame.
						bool bMaybeTickContinue = NoDelayingEventsOrCoroutines();
						if (bMaybeTickContinue)
						{
							//catch players that magically became stuck in objects, bonk them back out RETROACTIVELY
							if (dmUtilities.CleanCreatureStackingOnPlayer(dungeonMans, theCurrentLevel))
							{
								DelayNextPhaseForSeconds(0.5f);
								bMaybeTickContinue = false;
							}

							//catch players that somehow became stuck in the sky
							WorldTile hoverTile = dmUtilities.theGame.theCurrentLevel.GetTile(dungeonMans.Location);
							// Short-circuiting means the stuck_in_sky counter is raised only on
							// frames where the hero is on a sky tile and not in forced movement.
							// Once the returned value passes 30, the hero jumps to a clear
							// adjacent space and the counter is reset.
							if (!dungeonMans.bInForcedMovement && hoverTile != null && hoverTile.IsSky() && dungeonMans.ModifyScriptVar_Int("stuck_in_sky", 1) > 30)
							{
								//find a clear space nearby
								LocValue clearLoc = theCurrentLevel.FindClearSpaceAdjacentTo(hoverTile.Location, true, true);
								dmUtilities.theGame.PrepareDelayedMoveActorEvent(0.1f, dungeonMans, SpecialMovementType.Jump, 2.0f, clearLoc);
								dungeonMans.SetScriptVar_Int("stuck_in_sky", 0, dmScriptVar.EVarFlags_Action.action_clearatendofturn);
								bMaybeTickContinue = false;
							}
						}
						// The hero's turn ends once AP falls below 100, meaning an action spent
						// it. Banners are ticked and the level's end-of-turn update runs. With
						// bFreezeMonsters, every non-hero creature's AP is zeroed before monsters
						// get a turn.
						if (dungeonMans != null && dungeonMans.iCurrentAP < 100 && bMaybeTickContinue)
						{
							dungeonMans.TickBanners(); //this must always be updated even with ordered jobs, to time out correctly
							theCurrentLevel.EndOfHeroTurnUpdate();
							iDebugFramesInPhase = 0;
							gamePhase = GameTurnPhase.MonsterAction;
							if (bFreezeMonsters)
								foreach (dmActor act in allUpdateActors)
									if (act is dmCreature && !(act is dmHero))
										((dmCreature)act).iCurrentAP = 0;
							creaturesThatWeCareAboutFromLastTurn.Clear();
						}
					}

				}
				// This block only polls AP. It advances to TrapAction once no activated, living
				// monster or other non-hero creature still holds 100 or more AP and nothing is
				// delaying, or at once if the hero is dead.
				if (gamePhase == GameTurnPhase.MonsterAction)
				{
					iDebugFramesInPhase++;
					bUpdateWorldThisTick = true;
					bool bDone = true;
					dmMonster aMonster = null;
					bool bMaybeTickContinue = NoDelayingEventsOrCoroutines();
					foreach (dmActor act in allUpdateActors)
						if (act is dmCreature)
						{
							if (act is dmMonster)
							{
								aMonster = (dmMonster)act;
								if (aMonster.bActivated && aMonster.health > 0)
								{
									if (bFreezeMonsters)
										aMonster.iCurrentAP = 0;
									if (aMonster.iCurrentAP >= 100)
									{
										bDone = false;
									}
								}
							}
							else if (!(act is dmHero))
							{
								dmCreature aCreature = (dmCreature)act;
								if (bFreezeMonsters)
									aCreature.iCurrentAP = 0;
								if (aCreature.iCurrentAP >= 100)
								{
									bDone = false;
								}
							}
						}
					if ((bDone && bMaybeTickContinue) || dungeonMans.health <=0) //so player doesnt get ap along with downed monster
					{
						iDebugFramesInPhase = 0;
						gamePhase = GameTurnPhase.TrapAction;
					}

				}
				// Traps and hazards are given until every one reports UpdateComplete and nothing
				// is delaying; then the turn returns to RecoverAP.
				if (gamePhase == GameTurnPhase.TrapAction)
				{
					bUpdateWorldThisTick = true;
					bool bDone = true;
					bool bMaybeTickContinue = NoDelayingEventsOrCoroutines();
					foreach (dmActor act in allUpdateActors)
						if (act is dmTrap || act is dmHazard)
						{
							if (!(act as dmUpdateActor).UpdateComplete())
							{
								bDone = false;
							}
						}
					if (bDone && bMaybeTickContinue)
					{
						gamePhase = GameTurnPhase.RecoverAP;
					}
				}

				//this is a really stupid, outdated part of the code
				if (!bDelayingUpdate)
				{
					if (dungeonMans.health <= 0)
						bUpdateWorldThisTick = false;
					if (dungeonMans.bResting && dungeonMans.health >=0)					
						bUpdateWorldThisTick = true;
				}

				// bDuringUpdate stays true while actors update; the hero is updated first, and the
				// loop skips it so it is not updated twice.
				bDuringUpdate = true;
				dungeonMans.Update(this);
				foreach (dmUpdateActor act in allUpdateActors)
					if (act != dungeonMans)
					{
						act.Update(this);
					}
				foreach (dmActor act in allActors)
					if (act.fActorShake > 0)
						act.fActorShake -= (float)GameUpdateFrameDeltaTime;
				foreach (dmActor act in allSmoothMovingActors)
					act.UpdateSmoothMovement(GameUpdateFrameDeltaTime);
				// Smooth movers are stepped first, and those that finished are dropped from the
				// list afterwards.
				allSmoothMovingActors.RemoveAll((dmActor d) => d.DoneSmoothMoving());
				//do this AFTER all actor updates
				RemoveAllExpiredActorsFromGame();
				//creature removals that don't destroy the actor
				creaturesThatWeCareAboutFromLastTurn.RemoveAll(dmUtilities.RemoveExpiredCreatures);

				//objects don't get updated, so they have to be destroyed differently
				foreach(dmObject obj in objectsToRemove)
				{
					WorldTile tile = theCurrentLevel.GetTile(obj.Location.X, obj.Location.Y);
					if (tile != null)
						tile.RemoveObjectFromContainedList(obj);
				}
				objectsToRemove.Clear();
				dungeonMans.PurgeAllRemovedItemsFromInventory();
				bDuringUpdate = false;
				//we want to target a moving anchor actor object if we need to pan the camera for some reason
				//this is used for things like emotion icons and particle effects that move "off camera"
				if (actorCameraFocus == null || !(actorCameraFocus is dmMovingCameraAnchorActor))
					actorCameraFocus = dungeonMans;
				UpdateCameraBasedOnActor(actorCameraFocus);
				// The flag is cleared before saving, so a save request is handled once, after this
				// frame's actors have updated.
				if (this.bSaveGameDataAfterUpdate)
				{
					this.bSaveGameDataAfterUpdate = false;
					SaveAllGameData();
				}
				// Queued additions join the main lists only now. Creatures also join the care
				// list, and update actors join allUpdateActors, so they are first updated next
				// frame.
				foreach (dmObject obj in objectsToAddAfterUpdate)
					allObjects.Add(obj);
				foreach (dmActor act in actorsToAddAfterUpdate)
				{
					allActors.Add(act);
					if (act is dmCreature)
						this.creaturesThatWeCareAboutFromLastTurn.Add((dmCreature)act);
					if (act is dmUpdateActor)
						allUpdateActors.Add((dmUpdateActor)act);
				}
				foreach (ui_scrollbox sb in scrollBoxesToAddAfterUpdate)
					theRenderer.activeScrollboxes.Add(sb);
				objectsToAddAfterUpdate.Clear();
				actorsToAddAfterUpdate.Clear();
				scrollBoxesToAddAfterUpdate.Clear();
				//keep this sorted for other checks
				creaturesThatWeCareAboutFromLastTurn.Sort(dmUtilities.SortByFlatDistanceFromPlayer);
				if (targetingIcon != null)
					targetingIcon.Update(this);
				theCurrentLevel.Update(gameTime, this);

				if (bWaitingForPlayerToPressEnterOrSpace)
					AddStringToLog("^9[Enter]", null, false);

				// Camera height never goes below 2.0.
				if (fCameraHeight < 2.0)
					fCameraHeight = 2.0f;

				//These can go after everything!
				try
				{
					base.Update(gameTime);
				}
				catch
				{ }
				
				debugUpdateActorsTimer.Stop();
				lastDebugUpdateActorsMS = (int)debugUpdateActorsTimer.ElapsedMilliseconds;
		}

		/// <summary>
		/// Each of the three lists is filtered with its own expiry predicate; an actor left in one
		/// list is not removed from the others by this call.
		/// </summary>
		public void RemoveAllExpiredActorsFromGame()
		{
			//remove them all from all lists
			allActors.RemoveAll(dmUtilities.RemoveExpiredActors);
			allObjects.RemoveAll(dmUtilities.RemoveExpiredObjects);
			allUpdateActors.RemoveAll(dmUtilities.RemoveExpiredUpdateActors);
		}

		/// <summary>
		/// Rolls on the town name chart, passing 0 as the second argument.
		/// </summary>
		public string GenerateTownName()
		{
			return dmUtilities.RollOnTable("town_name_chart", 0);
		}

		/// <summary>
		/// Rolls on the dungeon name chart with 0; neither argument affects the result.
		/// </summary>
		public string GenerateDungeonName(dmDungeonData dgData, string nearbyTown)
		{
			return dmUtilities.RollOnTable("dungeon_name_chart", 0);
		}
	}
}
