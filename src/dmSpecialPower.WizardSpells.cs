/*
 * Holds spell scripts and targeting-shape helpers for special powers. Each dmscript_ cast method
 * resolves the game, level and caster, picks tiles or creatures, spawns emitters and applies
 * effects, then records the outcome in bScriptSucceeded and returns it. The determine_ methods
 * change shape fields on this instance (burst, blast, cross, line length, ray bounces, range
 * formula) depending on whether the caster holds a dmWizardStaff in the ranged slot;
 * dmscript_chill_metal reads those fields, and dmscript_lava_lance_2016 calls its own shape method
 * first. The Shardstorm begin and update scripts share a turn counter through the status effect's
 * iSpecialVar1. The evaluate_take_hit scripts return whether the incoming damage lands, and the
 * decoy scripts create, reveal and remove decoy creatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
	public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
	{
		// Wizard
		public object dmscript_chill_metal(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			#region prototype

			// Start by getting the game, dungeon level and caster, and then creating an array of the other objects that need updates.
			dmGame theGame = null;
			dmDungeonLevel theGameLevel = null;
			dmCreature caster = null;
			// A failed lookup returns null rather than false and leaves bScriptSucceeded
			// unchanged, the same early exit the other prototype scripts use.
			if (GetGameLevelAndCaster(out theGame, out theGameLevel, out caster, invoker) == false)
			{
				return null;
			}

			// Get list of targets
			List<dmCreature> targetList = new List<dmCreature>();
			// The shape comes from the fields left by the last
			// determine_target_shape_of_chill_metal call: without a staff iBlastRadius is 1 and
			// this blast branch runs; with a staff it is 0 and the burst of radius 2 around endLoc
			// is used instead.
			if (iBlastRadius > 0)
			{
				// The blast fans out from the caster toward endLoc, and each tile must exist, be
				// on screen, not be a wall and be in line of sight from the caster before its
				// creatures count.
				List<WorldTile> blastTiles = GetTargetsInBlast(caster.Location, dmUtilities.GetDirectionFrom(caster.Location, endLoc), iBlastRadius);
				foreach (WorldTile tile in blastTiles)
				{
					if (tile != null && // tile exists
						!tile.bClipped && // can see it on screen
						!tile.IsWall() && // doesn't block shots
						theGameLevel.LineOfSightBetween(caster.Location, tile.Location) == true) // don't skip over tiles
					{
						// Only dmCreature objects are collected; items and other contained objects
						// on the tile are ignored.
						foreach (dmObject obj in tile.ContainedObjects())
						{
							if (obj is dmCreature)
							{
								targetList.Add(obj as dmCreature);
							}
						}
					}
				}

				// One ray visual from the caster to endLoc is drawn for the whole blast, separate
				// from the per-target snowflakes below.
				dmEmitter iceRayEmiter = theGame.SpawnEmitterFromArchetype("rhombus_of_rime_emitter");
				iceRayEmiter.Location = caster.Location;
				iceRayEmiter.endLocation = endLoc;
			}
			else
			{
				// Replaces the empty list with every creature in line of sight within iBurstRadius
				// of endLoc, centred on the target point rather than the caster.
				targetList = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, iBurstRadius);

				dmEmitter icicleEmitter = theGame.SpawnEmitterFromArchetype("whirling_ice_emitter_one_shot");
				icicleEmitter.Location = endLoc;
			}

			// Counts only targets that pass PowerCanTargetThisObject, so the staggered delays have
			// no gaps: the third accepted target (iIncrementer 2) starts between 0.2 and 0.25, the
			// first between 0 and 0.05.
			int iIncrementer = 0;
			foreach (dmCreature target in targetList)
			{
				if (PowerCanTargetThisObject(caster, target) == true)
				{
					dmEmitter iceball = theGame.SpawnEmitterFromArchetype("emitter_snowflake");
					iceball.Location = target.Location;
					iceball.SetStartDelay(((float)dmUtilities.RandomDouble() * 0.05f) + ((float)iIncrementer) * 0.1f);
					// Both status effects are attached to the emitter rather than applied here, so
					// they take hold when that target's delayed snowflake fires.
					iceball.AddStatusEffectOnFire("frozen", caster, target);
					iceball.AddStatusEffectOnFire("rhombus_of_rime_combat_down", caster, target);
					iIncrementer += 1;
				}
			}

			// The cast counts as succeeded even if no creature was in range or passed the
			// targeting check.
			bScriptSucceeded = true;
			return true;

			#endregion
		}

		// Conjurer
		public object dmscript_begin_shardstorm(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			#region prototype

			// Shardstorm is a mana cost channeling spell, much like Silence
			// You can't cast it unless you have 30 mana to start with, and casting it costs all of your mana
			// The status effect creates a Bolt of Cyriro attack toward a random target every turn
			// It's strongest if you're casting from a Staff though
			// This version does not hit allies

			// Start by getting the game, dungeon level and caster, and then creating an array of the other objects that need updates.
			dmGame theGame = null;
			dmDungeonLevel theGameLevel = null;
			dmCreature caster = null;
			if (GetGameLevelAndCaster(out theGame, out theGameLevel, out caster, invoker) == false)
			{
				return null;
			}

			// Heroes spend their real mana; monsters use a made-up pool of (iLevel + 2) * 10
			// capped at 150, so a level 3 monster has 50 and anything from level 13 up has 150.
			int iManaPool = caster.mana;
			if (caster is dmMonster)
			{
				iManaPool = Math.Min((caster.iLevel + 2) * 10, 150);
			}

			int iManaCost = 30;
			// Below 30 the cast fails with false; only a hero caster gets the failure sound and
			// log line.
			if (iManaPool < iManaCost)
			{
				this.bScriptSucceeded = false;
				if (caster is dmHero)
				{
					dmAudio.PlayUIFX("ui_failure");

					theGame.AddStringToLog("^5Shardstorm^7 requires at least ^5" + iManaCost.ToString() + "^7 mana to cast.");
				}
				return false;
			}

			// One turn of Shardstorm for every 10 mana, with two more turns when casting from a staff
			int iBoltCost = 10;

			// Integer division drops any remainder: 57 mana gives 5 turns, or 7 with a staff; a
			// level 3 monster's 50 gives 5.
			int iTurnsLasting = iManaPool / iBoltCost;
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				iTurnsLasting += 2;
			}

			// iSpecialVar1 is the turn counter that dmscript_update_shardstorm decrements, and
			// iDurationRemaining is kept at 100 per remaining turn, so 7 turns gives 700.
			dmStatusEffect shardstormEffect = caster.AddNewStatusEffect("status_effect_shardstorm", caster);
			shardstormEffect.iSpecialVar1 = iTurnsLasting;
			shardstormEffect.iDuration = iTurnsLasting;
			shardstormEffect.iDurationRemaining = iTurnsLasting * 100;


			dmEmitter theEmitter = theGame.SpawnEmitterFromArchetype("emitter_charge_ice");
			theEmitter.SetExactLocation(caster.Location + new Microsoft.Xna.Framework.Vector2(-.5f, -1.0f));
			// All mana is zeroed after the effect is placed, including for monsters whose pool was
			// computed above rather than read from mana.
			caster.mana = 0;

			this.bScriptSucceeded = true;


			return true;

			#endregion
		}

		/// <summary>
		/// Runs against the effect placed by dmscript_begin_shardstorm: fires at most one Bolt of
		/// Cyriro per call and always counts the effect down by one turn.
		/// </summary>
		public object dmscript_update_shardstorm(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			#region prototype

			// Start by getting the game
			dmGame theGame = null;

			// And the dungeon level.
			dmDungeonLevel theGameLevel = null;

			dmCreature caster = null;

			// Then call the standard target acquisition script with those references.
			if (GetGameLevelAndCaster(out theGame, out theGameLevel, out caster, invoker) == false)
			{
				// And if we failed, just return.
				return null;
			}

			// Then we want to verify that our caster actually has the Shardstorm effect on it.
			dmStatusEffect shardstormEffect = caster.GetStatusEffectIfOnCreature("status_effect_shardstorm");
			// Without the effect there is nothing to count down, so the script exits with null and
			// bScriptSucceeded unchanged.
			if (shardstormEffect == null)
			{
				// If for some reason we don't, we're outta here.
				return null;
			}

			// Check if anyone in the level is in range, and grab a list of them
			int iMaxRange = (invoker is dmHero) ? 4 : 7;

			// Heroes reach 4 tiles and other invokers 7; inanimate objects are removed so bolts
			// are only aimed at living creatures.
			List<dmCreature> allTargetsInRange = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, iMaxRange);
			allTargetsInRange.RemoveAll(pt => pt.bInanimateObject);

			// With nobody in range no bolt fires, but the turn is still counted down below.
			if (allTargetsInRange != null && allTargetsInRange.Count > 0)
			{
				// Picks at random with replacement, up to 100 tries, skipping the caster and
				// non-enemies; if the list holds only the caster and allies, all 100 tries fail
				// and nothing fires.
				int iAttempts = 100;
				dmCreature chosenTarget = null;
				while (iAttempts > 0 && chosenTarget == null)
				{
					iAttempts--;
					int rand = dmUtilities.RandomInt() % allTargetsInRange.Count;
					dmCreature thisCandidate = allTargetsInRange[rand];
					if (thisCandidate != caster && thisCandidate.IsEnemyOf(caster.strMyAllegiance))
					{
						chosenTarget = thisCandidate;
					}
				}

				if (chosenTarget != null)
				{
					// A fresh power instance is taken from the "sp_bolt_of_cyriro" archetype and
					// launched from the caster's tile at the chosen target's tile.
					dmSpecialPower boltOfCyriro = (dmSpecialPower)theGame.GetNewGenerationDataArchetype("sp_bolt_of_cyriro");
					theGame.AddStringToLog("^3" + caster.Name + "'s ^2Shardstorm^7 fires at " + chosenTarget.Name + "!");
					boltOfCyriro.LaunchSpecialPower(caster, caster.Location, chosenTarget.Location, theGame);
				}
			}


			// Count down the remaining turns
			shardstormEffect.iSpecialVar1 -= 1;
			// Keeps all three counters in step: 7 becomes 6, duration 6 and remaining time 600.
			shardstormEffect.iDuration = shardstormEffect.iSpecialVar1;
			shardstormEffect.iDurationRemaining = shardstormEffect.iSpecialVar1 * 100;

			this.bScriptSucceeded = true;
			return true;

			#endregion
		}
		// Ranger
		public object dmscript_lava_lance_2016(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			#region prototype

			// Start by getting the game, dungeon level and caster, and then creating an array of the other objects that need updates.
			dmGame theGame = null;
			dmDungeonLevel theGameLevel = null;
			dmCreature caster = null;
			if (GetGameLevelAndCaster(out theGame, out theGameLevel, out caster, invoker) == false)
			{
				return null;
			}


			// Since Lava Lance has a variable shape, we are better off doing a helper method at this point.
			determine_target_shape_of_lava_lance(caster);
			// The direction is taken from startLoc, not the caster's location, and is reused for
			// both the knockback and the lance line.
			CompassDirection lanceDir = dmUtilities.GetDirectionFrom(startLoc, endLoc);

			// If our target location is obstructed, we do a variation on our attack which simply knocks us back the other way.
			WorldTile endTile = theGameLevel.GetTile(endLoc);
			bool bPlacedOffset = false;
			// The end tile counts as obstructed when it is a wall or holds an actor that blocks
			// both line of sight and tile entry; an off-map end tile is not obstructed here.
			if (endTile != null)
			{
				if (endTile.IsWall())
				{
					bPlacedOffset = true;
				}
				else
				{
					foreach (dmActor actor in endTile.ContainedObjects())
					{
						if (actor.bBlockLOS && actor.bBlockTileEntry)
						{
							bPlacedOffset = true;
						}
					}
				}
			}

			// An obstructed target turns the lance into self-knockback: a column at the caster and
			// a delayed knockback away from the aimed direction.
			if (bPlacedOffset)
			{
				float delay = .1f;

				dmEmitter lavaObjemanStyle = theGame.SpawnEmitterFromArchetype("emitter_cyriro_column");
				lavaObjemanStyle.Location = caster.Location;
				lavaObjemanStyle.SetStartDelay(delay);

				LocValue knockbackDestination, knockbackCollision;
				// Adding 4 modulo 8 turns the direction halfway round the eight-value compass, so
				// 5 becomes 1 and 2 becomes 6.
				CompassDirection flippedOverDir = (CompassDirection)(((int)lanceDir + 4) % 8);
				// iLineDistance was just set by determine_target_shape_of_lava_lance, so the
				// caster is pushed up to 3 tiles, or 4 with a staff.
				dmUtilities.CalculateLineMovement(caster, dmUtilities.GetVectorFromCompassDirection(flippedOverDir), iLineDistance, out knockbackDestination, out knockbackCollision, true, true);
				caster.BoopTowards(lanceDir);

				// Uses the same 0.1 delay as the column so the move starts together with the
				// visual.
				theGame.PrepareDelayedMoveActorEvent(delay, (dmActor)caster, SpecialMovementType.Knockback, 16, knockbackDestination);
				this.bScriptSucceeded = true;
				return true;
			}

			List<WorldTile> tileList = new List<WorldTile>();
			// A pet bird always gets a 4-tile line and leaves iLineDistance at 0 on this instance;
			// the shape helper resets it at the start of the next cast.
			if (caster is dmPetBird)
			{
				tileList = GetTargetsInLine(theGameLevel.GetTile(endLoc), lanceDir, 4, false, true);
				iLineDistance = 0;
			}
			else
			{
				tileList = GetTargetsInLine(theGameLevel.GetTile(endLoc), lanceDir, iLineDistance, false, true);
			}
			

			// An empty line means nothing to hit, so the cast fails without spending visuals or
			// hazards.
			if (tileList == null || tileList.Count == 0)
			{
				this.bScriptSucceeded = false;
				return false;
			}


			// Hit the tiles in order from closest to furthest, each a little later than the last.
			List<dmActor> alreadyStruck = new List<dmActor>();
			// Each tile fires 0.1 after the previous one: tile 0 at 0, tile 3 at 0.3.
			float totalDelay = 0.0f;

			// Damage is 20% of the caster's magic score, truncated, so a score of 37 gives 7.
			int iDamage = (int)(caster.DetermineMagicScore() * 0.2f);

			for (int i = 0; i < tileList.Count; i++)
			{
				WorldTile currentTile = tileList[i];
				// endLoc is overwritten on each pass, so after the loop it holds the last tile,
				// which the hazard and the lava stream visual use.
				endLoc = currentTile.Location;

				dmEmitter emitter3 = theGame.SpawnEmitterFromArchetype("emitter_cyriro_column");
				emitter3.Location = currentTile.Location;
				emitter3.SetStartDelay(totalDelay);

				foreach (dmActor actor in currentTile.CopyContainedObjects())
				{
					// alreadyStruck stops a creature knocked onto a later tile of the line from
					// being hit a second time.
					if (actor is dmCreature && !alreadyStruck.Contains(actor))
					{
						dmCreature creature = actor as dmCreature;

						// Knockback
						dmUtilities.CreatureKnockback(caster, creature, 1, 16);
						alreadyStruck.Add(actor);

						// The fire modifier carries iDamage as a string of added damage on top of
						// the spell attack.
						dmDamageModifier damageMod = new dmDamageModifier(DamageTypes.DMG_FIRE);
						damageMod.strAddedDamage = iDamage.ToString();

						dmWeapon dmWeaponToSend = caster.GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;
						dmAttackRecord dmWeaponAttackToSend = new dmAttackRecord();
						dmWeaponAttackToSend.attackerActor = caster;
						dmWeaponAttackToSend.defenderActor = creature;

						// The attack record filled in for this creature is then handed to
						// PrepareDelayedAttack with this tile's delay, so the hit resolves in step
						// with its column.
						dmUtilities.CreatureVsCreatureAttack(caster, creature, dmWeaponAttackToSend, true, dmWeaponToSend, null, DamageTypes.DMG_SPELL, damageMod);
						theGame.PrepareDelayedAttack(caster, creature, false, false, dmWeaponAttackToSend, null, null, 0, totalDelay);
					}
				}

				totalDelay += .1f;
			}

			// The hazard's damage is iDamage after the caster's own damage modifiers, turned into
			// a string.
			string strTerrainDamage = caster.ApplyCharacterModifiersToThisDamage(new DamageData(iDamage, DamageTypes.DMG_FIRE)).ToString();

			List<WorldTile> tileAsList = new List<WorldTile>();
			// Only the first tile of the line gets the fire hazard, even though endLoc now points
			// at the last tile.
			tileAsList.Add(tileList[0]);
			dmUtilities.PlaceElementalHazardInArea(endLoc, tileAsList, strTerrainDamage, caster, 3, null, "haz_fire");

			dmEmitter lavaStreamVisual = theGame.SpawnEmitterFromArchetype("emitter_lava_lance_only");
			lavaStreamVisual.Location = startLoc;
			lavaStreamVisual.endLocation = endLoc;

			this.bScriptSucceeded = true;
			return true;

			#endregion
		}

		/// <summary>
		/// Both fields are cleared first so a shape from an earlier call cannot linger: a staff
		/// gives a burst of 1, otherwise a cross of 1.
		/// </summary>
		public object determine_target_shape_of_conjure_ice_block(dmCreature caster)
		{
			iBurstRadius = 0;
			iCrossSize = 0;
			// Ranger Emberblade Spellweave
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				iBurstRadius = 1;
			}
			else
			// Normal Behavior
			{
				iCrossSize = 1;
			}
			return true;
		}

		// Conjurer
		public object determine_target_shape_of_chill_metal(dmCreature caster)
		{
			// Clears both radii, then a staff gives a radius 2 burst at range "5" and no staff
			// gives a 1-tile blast at range "1", which is what dmscript_chill_metal branches on.
			iBurstRadius = 0;
			iBlastRadius = 0;
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				iBurstRadius = 2;
				strSelectRangeFormula = "5";
			}
			else
			{
				iBlastRadius = 1;
				strSelectRangeFormula = "1";
			}
			return true;
		}

		// Ranger
		public object determine_target_shape_of_lava_lance(dmCreature caster)
		{
			// Read by dmscript_lava_lance_2016 for both the line length and the self-knockback
			// distance.
			iLineDistance = 3; // Default to 3
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				iLineDistance = 4;
			}
			return true;
		}

		// Wizard
		public object determine_range_of_big_bamf(dmCreature caster)
		{
			// The range is kept as a formula string, "5" or "8" with a staff.
			strSelectRangeFormula = "5"; // Default to 5
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				strSelectRangeFormula = "8";
			}
			return true;
		}

		// Conjurer
		public object determine_target_shape_of_heat_ray(dmCreature caster)
		{
			// The bounce count is also copied to the game's targeting icon when one exists, so the
			// aiming preview shows the same bounces.
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				iRayBounces = 1;
			}
			else
			{
				iRayBounces = 0;
			}
			dmTargetingIcon theTargetingIcon = dmUtilities.theGame.targetingIcon;
			if (theTargetingIcon != null)
			{
				theTargetingIcon.iRayBounces = iRayBounces;
			}
			return true;
		}

		// Wizard
		public object dmscript_mirror_image_evaluate_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
		{
			// Returns whether the damage lands: any mirror_image effect with charges left absorbs
			// the hit and loses one charge.
			dmGame theGame = dmUtilities.theGame;
			dmStatusEffect mirrorImageEffect = null;
			bool bMirrorImageEffectRemoved = false;
			bool bDamageLands = true;
			foreach (dmStatusEffect se in defender.statusEffects)
			{
				if (se.ArchetypeName.Contains("mirror_image") && se.iSpecialVar1 > 0)
				{
					bDamageLands = false;
					// The 1d100 roll only picks the log line: 1 to 30, 31 to 60, or 61 to 100.
					int iEvasionTest = dmUtilities.RollDice("1d100");
					if (iEvasionTest <= 30)
					{
						theGame.AddStringToLog("^3" + attacker.Name + "^7 is confounded by a trick!");
					}
					else if (iEvasionTest <= 60)
					{
						theGame.AddStringToLog("^3" + attacker.Name + "^7 strikes where ^5" + defender.Name + "^7 is not!");
					}
					else
					{
						theGame.AddStringToLog("^3" + attacker.Name + "'s^7 attack strikes an illusion!");
					}

					se.iSpecialVar1--;
					if (se.iSpecialVar1 <= 0)
					{
						mirrorImageEffect = se;
						bMirrorImageEffectRemoved = true;
						theGame.AddStringToLog("^3" + defender.Name + "'s^7 illusions have been used up.");
					}
					else
					{
						theGame.AddStringToLog("^3" + defender.Name + "'s^7 illusions grow thinner.");
					}
				}
			}

			if (bMirrorImageEffectRemoved)
			{
				// The emptied effect is expired by zeroing its remaining duration after the loop,
				// instead of being removed from defender.statusEffects while that list is being
				// enumerated.
				mirrorImageEffect.iDurationRemaining = 0;
			}

			return bDamageLands;
		}

		/// <summary>
		/// Moves the caster to an escape tile away from the hero within iMaximumDistance, with a
		/// bamf emitter at both ends; returns false when the caster stands under a banner effect or
		/// no tile is found.
		/// </summary>
		private bool BlinkAwayFromHero(dmCreature caster, int iMinimumDistance, int iMaximumDistance, bool bDestMustBeOutOfLOS)
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData level = theGame.theCurrentLevel;
			dmHero hero = theGame.dungeonMans;

			List<WorldTile> guardianTiles = null;
			List<WorldTile> filteredTiles = null;
			// Both lists are filled by reference; filteredTiles both blocks the blink from the
			// caster's own tile and is passed on to the escape-tile search.
			theGame.GetTilesUnderSpecialBannerEffects(ref guardianTiles, ref filteredTiles);

			if (filteredTiles.Contains(level.GetTile(caster.Location)))
			{
				theGame.AddStringToLog("^3" + caster.Name + "^7's teleportation is defeated under the shadow of a mighty banner!");
				return false;
			}

			WorldTile dest = null;
			dmUtilities.GetTilesForEscapingFromTarget(caster, iMaximumDistance, hero, ref dest, filteredTiles, false);
			if (dest == null)
			{
				return false;
			}

			// This dmEmitter is found in the Assets/DefaultGameFiles/XML/dmEmitter.xml file.
			dmEmitter bamf = theGame.SpawnEmitterFromArchetype("bamf_emitter");
			bamf.Location = caster.Location;

			// The caster is taken out of its old tile's contained objects explicitly before
			// MoveActorToTile places it on the destination.
			level.GetTile(caster.Location).RemoveObjectFromContainedList(caster);
			theGame.MoveActorToTile(caster, dest.Location.X, dest.Location.Y, false);

			bamf = theGame.SpawnEmitterFromArchetype("bamf_emitter");
			bamf.Location = dest.Location;

			caster.YourPathIsBad();

			return true;
		}

		// Wizard
		public object dmscript_big_bamf(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			// Start by getting the game
			dmGame theGame = dmUtilities.theGame;

			// And the dungeon level.
			wgWorldData level = theGame.theCurrentLevel;
			// No current level means nowhere to teleport, so the cast fails.
			if (level == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmCreature caster = (dmCreature)invoker;
			if (caster == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			foreach (dmStatusEffect se in caster.statusEffects)
			{
				if (se.ArchetypeName == "bamf_unstable_effect")
				{
					dmDialogBox cantBamfDialog = new dmDialogBox();
					cantBamfDialog.bUseSmallBox = true;
					cantBamfDialog.dialogInstigator = caster;
					// Remaining time is stored at 100 per round, so 250 shows as 2 rounds after
					// integer division.
					int iTurnsRemainingBefore100nBamfReady = se.iDurationRemaining / 100;
					cantBamfDialog.strDialogText = "You are ^3Unstable^7 for " + iTurnsRemainingBefore100nBamfReady.ToString() + " more " + dmUtilities.Pluralize("round", iTurnsRemainingBefore100nBamfReady).ToString() + " and cannot cast Big Bamf. Maybe you've got a blink scroll somewhere?";
					cantBamfDialog.dialogResponses = new string[1];
					cantBamfDialog.dialogResponses[0] = "Oh! Good idea.";
					cantBamfDialog.iNumResponses = 1;

					// Queued movement is cleared before the dialog opens so steps queued earlier
					// do not carry on while it is showing.
					theGame.theInput.MovementQueue.Clear();
					theGame.SpawnDialog(cantBamfDialog, 0.0f);
					theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;

					this.bScriptSucceeded = false;
					return false;
				}
			}

			// First we need to grab the tile we want to travel to and ensure it isn't off-map, clipping into a wall or something like that.
			WorldTile destination = level.GetTile(endLoc);
			// The destination must be on the map, on screen and not a wall; any failure logs a
			// message and plays the failure sound.
			if (destination == null || destination.bClipped || destination.IsWall())
			{
				// Let the player know they are failing, then return false similar to the above block
				theGame.AddStringToLog("^3You cannot teleport there.^7");
				dmAudio.PlayUIFX("ui_failure");

				this.bScriptSucceeded = false;
				return false;
			}

			// Ok, we are good to go, so first put an effect on the caster
			caster.AddNewStatusEffect("bamf_unstable_effect", caster);

			// Pin the enemies near the starting point, shoving them first when casting from a staff.
			List<dmCreature> victimActorsInBlinkRadius = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 2);
			// Victims are gathered around startLoc within 2 tiles; with a staff, enemies are also
			// knocked back relative to the caster's tile before the caster leaves it.
			bool bBigTeleport = caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff;
			foreach (dmCreature victim in victimActorsInBlinkRadius)
			{
				if (victim.IsEnemyOf(caster.strMyAllegiance))
				{
					if (bBigTeleport)
					{
						dmUtilities.CreatureSpecialMovement(victim, level.GetTile(caster.Location), 16, theGame, SpecialMovementType.Knockback, true, true, caster, false);
					}

					// Every enemy in the radius is pinned and has its cooldowns pushed back by 2,
					// with or without a staff.
					victim.AddNewStatusEffect("pinned_by_hero", caster);
					victim.PushbackCooldowns(2);
				}
			}

			// This dmEmitter is found in the Assets/DefaultGameFiles/XML/dmEmitter.xml file.
			dmEmitter bamf = theGame.SpawnEmitterFromArchetype("bamf_emitter");
			bamf.Location = caster.Location;

			// Then we use the library to move the caster to the destination tile.
			theGame.MoveActorToTile(caster, endLoc.X, endLoc.Y, false);

			// We create a second emit at the destination
			bamf = theGame.SpawnEmitterFromArchetype("bamf_emitter");
			bamf.Location = endLoc;

			// In conclusion, we play a teleport sound
			dmAudio.PlayFX("big_bamf", 0f);

			this.bScriptSucceeded = true;
			return true;
		}

		public object dmscript_blink_or_shield_01(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
			if (level == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmCreature caster = (dmCreature)invoker;
			if (caster == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			// Blinks when the hero is within 4 tiles, or 6 below half health, and the caster's
			// tile is in the hero's line of sight: at 40% health a hero 5 tiles away triggers a
			// blink, at 70% a shield is tried instead.
			int iDistanceFromMonsterToHero = theGame.dungeonMans.Location.FlatTileDistanceFrom(caster.Location);
			int iMaxDistanceToBlink = 4;
			if (caster.GetHealthRatio() < 0.5)
			{
				iMaxDistanceToBlink = 6;
			}

			if (iDistanceFromMonsterToHero <= iMaxDistanceToBlink && level.GetTile(caster.Location).bHasHeroLOS)
			{
				this.bScriptSucceeded = BlinkAwayFromHero(caster, 2, 7, false);
				return bScriptSucceeded;
			}


			bool bCannotCastDueToBlowout = false;
			bool bCannotCastBecauseShieldAlreadyExists = false;
			// The two flags are set by reference and report why no shield was added.
			CastShieldPower(caster, "light_armor_flux_shield_enemy_self", ref bCannotCastDueToBlowout, ref bCannotCastBecauseShieldAlreadyExists);
			// A blowout or a shield that is already up stops the cast and fails the script;
			// otherwise the shield was added and the script succeeds.
			if (bCannotCastDueToBlowout || bCannotCastBecauseShieldAlreadyExists)
			{
				this.bScriptSucceeded = false;
				return false;
			}



			this.bScriptSucceeded = true;
			return true;

		}

		public object dmscript_player_buff_swap(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
			if (level == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmCreature caster = (dmCreature)invoker;
			if (caster == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmCreature target = null;
			WorldTile tTarget = level.GetTile(endLoc);
			if (tTarget == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}
			// When the tile holds several creatures the loop leaves the last one as the target.
			foreach (dmActor a in tTarget.ContainedObjects())
			{
				if (a is dmCreature)
				{
					target = a as dmCreature;
				}
			}

			if (target == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmUtilities.SwapBuffsAndDebuffs(caster, target);

			dmEmitter cleanse = theGame.SpawnEmitterFromArchetype("emitter_buff_swap");
			cleanse.Location = caster.Location;
			cleanse.endLocation = target.Location;
			cleanse.ModifyVFXColors(Microsoft.Xna.Framework.Color.DarkRed, Microsoft.Xna.Framework.Color.Crimson);

			dmEmitter enemyBlast = theGame.SpawnEmitterFromArchetype("emitter_buff_swap");
			enemyBlast.Location = target.Location;
			enemyBlast.endLocation = caster.Location;
			enemyBlast.ModifyVFXColors(Microsoft.Xna.Framework.Color.Blue, Microsoft.Xna.Framework.Color.Cyan);

			// With a staff, each harmful effect on the caster, including those just taken from the
			// target, loses 100 of remaining time, one round.
			if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
			{
				foreach (dmStatusEffect se in caster.statusEffects)
				{
					if (se.IsDetrimental())
					{
						se.iDurationRemaining -= 100;
					}
				}
			}

			this.bScriptSucceeded = true;
			return true;
		}

		public object dmscript_enemy_buff_swap(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			if (theGame.theCurrentLevel as dmDungeonLevel == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmCreature caster = (dmCreature)invoker;
			if (caster == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			// Creatures within 6 tiles and in line of sight are split: enemies of the caster
			// donate buffs, everyone else can receive them.
			List<dmCreature> actorsInWizardsEye = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 6);

			List<dmCreature> donorActors = new List<dmCreature>();
			List<dmCreature> recipientActors = new List<dmCreature>();
			foreach (dmCreature c in actorsInWizardsEye)
			{
				if (caster.IsEnemyOf(c.strMyAllegiance))
				{
					donorActors.Add(c);
				}
				else
				{
					recipientActors.Add(c);
				}
			}

			dmCreature target = null;
			dmCreature caregiver = caster;

			if (donorActors.Count == 0)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			int iTargetBuffs = 0;
			// The donor with the most beneficial effects becomes the target, defaulting to the
			// first donor; the strict comparison keeps the earlier one on a tie.
			foreach (dmCreature c in donorActors)
			{
				if (target == null)
				{
					target = c;
				}
				int iThisBuffs = 0;
				foreach (dmStatusEffect se in c.statusEffects)
				{
					if (se.IsBeneficial())
					{
						iThisBuffs++;
					}
				}
				if (iThisBuffs > iTargetBuffs)
				{
					target = c;
					iTargetBuffs = iThisBuffs;
				}
			}

			// The recipient with the most harmful effects becomes the caregiver, defaulting to the
			// caster when no recipient has any.
			int iCaregiverDebuffs = 0;
			foreach (dmCreature c in recipientActors)
			{
				int iThisDebuffs = 0;
				foreach (dmStatusEffect se in c.statusEffects)
				{
					if (se.IsDetrimental())
					{
						iThisDebuffs++;
					}
				}
				if (iThisDebuffs > iCaregiverDebuffs)
				{
					caregiver = c;
					iCaregiverDebuffs = iThisDebuffs;
				}
			}

			// Fails when there is nothing to move either way, for example a lone donor with no
			// buffs and no recipient with debuffs.
			if (target == null || (iTargetBuffs == 0 && iCaregiverDebuffs == 0))
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmUtilities.SwapBuffsAndDebuffs(caregiver, target);

			dmEmitter enemyCleanse = theGame.SpawnEmitterFromArchetype("emitter_buff_swap");
			enemyCleanse.Location = caregiver.Location;
			enemyCleanse.endLocation = target.Location;
			enemyCleanse.ModifyVFXColors(Microsoft.Xna.Framework.Color.DarkRed, Microsoft.Xna.Framework.Color.Crimson);

			dmEmitter heroBlast = theGame.SpawnEmitterFromArchetype("emitter_buff_swap");
			heroBlast.Location = target.Location;
			heroBlast.endLocation = caregiver.Location;
			heroBlast.ModifyVFXColors(Microsoft.Xna.Framework.Color.Blue, Microsoft.Xna.Framework.Color.Cyan);



			this.bScriptSucceeded = true;
			return true;

		}

		public object dmscript_try_spawn_enemy_decoy(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
			if (level == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmCreature caster = (dmCreature)invoker;
			if (caster == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			WorldTile casterTile = level.GetTile(caster.Location);
			// A decoy is only spawned while the caster's tile is hidden from the hero.
			if (casterTile == null || casterTile.bHasHeroLOS == true)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			List<dmCreature> allCreatures = dmUtilities.GetAllCreaturesInRange(caster.Location, 6);
			int iDecoyCount = 0;
			foreach (dmCreature c in allCreatures)
			{
				if (c.ArchetypeName == "enemy_decoymans")
				{
					iDecoyCount++;
				}

			}

			// No more than two enemy decoys may be within 6 tiles of the caster at once.
			if (iDecoyCount >= 2)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			WorldTile heroSpawnLoc = null;
			// Candidate tiles are escape tiles within 6 of the hero; one is picked at random
			// below.
			List<WorldTile> acceptableTiles = dmUtilities.GetTilesForEscapingFromTarget(caster, 6, theGame.dungeonMans, ref heroSpawnLoc, null, true);
			if (acceptableTiles.Count == 0)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			WorldTile targetTile = acceptableTiles[dmUtilities.RandomInt() % acceptableTiles.Count];
			if (targetTile == null)
			{
				this.bScriptSucceeded = false;
				return false;

			}

			CreateEnemyDecoymans(caster, level, targetTile.Location);
			this.bScriptSucceeded = true;
			return false;
		}

		/// <summary>
		/// Spawns an enemy decoy disguised as another creature, either forced by archetype name or
		/// taken at random from this floor's encounters, with a fixed sprite when neither is found.
		/// </summary>
		public dmCreature CreateEnemyDecoymans(dmCreature caster, dmDungeonLevel level, LocValue decoyLocation, string strForceDecoyCreatureArc = null, string strForceRevealedSprite = null)
		{
			dmGame theGame = dmUtilities.theGame;
			dmCreature decoy = level.SpawnCreature(decoyLocation, "enemy_decoymans", 0);
			decoy.AddNewStatusEffect("enemy_decoy_effect", decoy);
			
			dmCreature decoyCreatureArc = null;
			if (string.IsNullOrEmpty(strForceDecoyCreatureArc) == false)
			{
				decoyCreatureArc = theGame.GetActorArchetype(strForceDecoyCreatureArc) as dmCreature;
				decoy.tags[0] = strForceRevealedSprite;
			}
			if (decoyCreatureArc == null)
			{
				decoyCreatureArc = level.GetSpecificCreatureArchetypeFromRandomEncounterForThisFloor();
			}


			if (decoyCreatureArc == null)
			{
				decoy.AssignSprite(theGame.theRenderer.GetSpriteByName("triger_sprite"));
			}
			else
			{
				decoy.AssignSprite(theGame.theRenderer.GetSpriteByName(decoyCreatureArc.spriteName));
				// The decoy copies the HP and name of the creature it imitates, so that the player has to guess.
				decoy.maxHealth = dmUtilities.GetIntValue(decoyCreatureArc.strMaxHealth);
				decoy.health = decoy.maxHealth;
				decoy.Name = decoyCreatureArc.Name;

				int iDungeonSense = theGame.dungeonMans.GetDungeonSenseScore();
				// A third of the hero's dungeon sense is the percent chance of the "Convincing"
				// prefix: a score of 45 gives 15, so rolls 0 to 14 out of 0 to 99 add it.
				iDungeonSense /= 3;
				if ((dmUtilities.RandomInt() % 100) < iDungeonSense)
				{
					decoy.Name = "Convincing " + decoy.Name;
				}
			}

			return decoy;
		}

		/// <summary>
		/// Returns whether damage lands: with no decoy effect the decoy vanishes in a bamf; while
		/// iSpecialVar1 is positive a charge is used, the sprite changes and the hit is blocked;
		/// otherwise the hit lands.
		/// </summary>
		public object dmscript_enemy_decoy_evaluate_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
		{
			dmGame theGame = dmUtilities.theGame;
			if (theGame.theCurrentLevel == null)
			{
				this.bScriptSucceeded = false;
				return false;
			}

			dmStatusEffect preservationEffect = null;
			foreach (dmStatusEffect se in defender.statusEffects)
			{
				if (se.ArchetypeName == "enemy_decoy_effect")
				{
					preservationEffect = se;
				}
			}

			if (preservationEffect == null)
			{
				// This dmEmitter is found in the Assets/DefaultGameFiles/XML/dmEmitter.xml file.
				dmEmitter bamf = theGame.SpawnEmitterFromArchetype("bamf_emitter");
				bamf.Location = defender.Location;

				defender.RemoveMeFromGame(theGame);
				dmAudio.PlayFX("hit_decoymans", 0f);
				return true;
			}

			if (preservationEffect.iSpecialVar1 > 0)
			{
				dmEmitter bamf = theGame.SpawnEmitterFromArchetype("bamf_emitter");
				bamf.Location = defender.Location;
				// The sprite named by the first tag is shown when tags exist, except that
				// "academy_item_alchemy" is replaced by the default decoy sprite.
				if (defender.tags != null && defender.tags.Count > 0)
				{
					dmSprite tag0Def = theGame.theRenderer.GetSpriteByName(defender.tags[0]);
					if (tag0Def.Name == "academy_item_alchemy")
					{
						defender.AssignSprite(theGame.theRenderer.GetSpriteByName("enemy_decoymans"));
					}
					else
					{
						defender.AssignSprite(tag0Def);
					}
				}
				else
				{
					defender.AssignSprite(theGame.theRenderer.GetSpriteByName("enemy_decoymans"));
				}
				preservationEffect.iSpecialVar1--;
				dmAudio.PlayFX("hit_decoymans", 0f);
				return false;
			}

			dmAudio.PlayFX("hit_decoymans", 0f);
			return true;
		}

		public object dmscript_conjure_decoymans(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			// Start by getting the game
			dmGame theGame = dmUtilities.theGame;

			if (theGame.theCurrentLevel as dmDungeonLevel == null)
			{
				theGame.AddStringToLog("^1You can't conjure a Decoymans here.");
				dmAudio.PlayUIFX("ui_failure");
				return false;
			}

			// Only one decoy at a time: destroy any existing one first.
			foreach (dmActor actor in theGame.allActors)
			{
				if (actor.ArchetypeName == "decoymans")
				{
					actor.TakeDamage(new DamageData(actor.maxHealth * 2, DamageTypes.DMG_TYPELESS), actor);
				}
			}

			string strDecoyArchetypeToConjure = "decoymans";
			if (invoker is dmPetBird)
			{
				strDecoyArchetypeToConjure = "bird_decoymans";
			}
			dmCreature decoy = (dmMonster)((dmDungeonLevel)theGame.theCurrentLevel).SpawnCreature(endLoc, strDecoyArchetypeToConjure, 2);

			dmUtilities.AdjustMonsterStatsForLevel(decoy as dmMonster, (invoker as dmCreature).iLevel);

			float fAddedHealth = 1.0f;
			if (invoker is dmHero)
			{
				int wizMasteryRank;
				(invoker as dmCreature).ranksPerMastery.TryGetValue("wizardmans", out wizMasteryRank);
				// A missing mastery key leaves the rank at 0 from TryGetValue; each rank adds 11%
				// of the invoker's max health, while non-heroes get a flat 100%.
				fAddedHealth = 0.11f * wizMasteryRank;
			}

			// A hero with 100 max health and mastery rank 5 gets 30 + 55 = 85; a non-hero with 100
			// gets 30 + 100 = 130.
			decoy.maxHealth = (int)(invoker.maxHealth * 0.3f) + (int)(invoker.maxHealth * fAddedHealth);
			decoy.health = decoy.maxHealth;
			decoy.SetAnchorLocation(invoker, 2);
			decoy.AddNewStatusEffect("player_decoymans_battle_effect", decoy);

			dmEmitter bamf = theGame.SpawnEmitterFromArchetype("summoning_poof");
			bamf.Location = decoy.Location;

			List<dmCreature> creaturesInVisibilityWindow = dmUtilities.GetAllCreaturesInLOSAndRange(decoy.Location, 5);
			foreach (dmCreature creature in creaturesInVisibilityWindow)
			{
				dmMonster monster = creature as dmMonster;
				if (monster != null)
				{
					// Monsters already marked by a revealed decoy only log the not-fooled banter
					// here.
					if (monster.HasStatusEffect("decoymans_immunity"))
					{
						string strBanterTable = "";
						if (monster.CanSpeakCommon())
						{
							strBanterTable = "decoy_not_fooled_banter_common";
						}
						else
						{
							strBanterTable = "decoy_not_fooled_banter_beast";
						}
						theGame.AddStringToLog(dmUtilities.RollOnTable(strBanterTable, 0, monster.Name), monster);
					}
				}
			}

			dmCreature decoyCaster = (invoker as dmCreature);
			if (decoyCaster != null)
			{
				dmWizardStaff staffCaster = decoyCaster.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
				if (staffCaster != null)
				{
					// Extend the lifetime of the decoy by 3 turns
					decoy.iSelfDecayTimer += 3;
					if (staffCaster.ArchetypeName == "wizard_staff_halloween")
					{
						decoy.sprite = decoyCaster.sprite;
						decoy.sprite.xLoc += 320;
						decoy.AddNewStatusEffect("decoymans_halloween_ghost_effect", decoyCaster);
					}
				}
			}

			this.bScriptSucceeded = true;
			return true;
		}

		public object dmscript_player_decoymans_death(dmCreature victim, dmCreature inflictor)
		{
			// A health of -500 marks a death already handled, so later calls return at once
			// without repeating banter or sound.
			if (victim.health == -500)
			{
				return true;
			}

			dmGame theGame = dmUtilities.theGame;

			List<dmCreature> creaturesInVisibilityWindow = dmUtilities.GetAllCreaturesInLOSAndRange(victim.Location, 5);

			foreach (dmCreature creature in creaturesInVisibilityWindow)
			{
				if (creature != victim)
				{
					dmMonster monster = creature as dmMonster;
					// Each nearby monster not yet marked gains decoymans_immunity, the effect
					// dmscript_conjure_decoymans later checks before logging its not-fooled
					// banter.
					if (monster != null && monster.HasStatusEffect("decoymans_immunity") == false)
					{
						monster.AddNewStatusEffect("decoymans_immunity", monster);
						theGame.SpawnEmitterFromArchetype("emitter_confused_one_shot").Location = monster.Location;

						string strBanterTable = "";
						if (monster.CanSpeakCommon())
						{
							strBanterTable = "decoy_revealed_banter_common";
						}
						else
						{
							strBanterTable = "decoy_revealed_banter_beast";
						}
						theGame.AddStringToLog(dmUtilities.RollOnTable(strBanterTable, 0, monster.Name), monster);
					
					}
				}

			}

			// Set only after the reveal loop so the marker checked at the top is in place before
			// the dead event is handled.
			victim.health = -500;
			victim.bKilledAndNeedToHandleDeadEvent = true;
			dmAudio.PlayFX("hit_decoymans", 0f);

			return true;
		}


	}

}
