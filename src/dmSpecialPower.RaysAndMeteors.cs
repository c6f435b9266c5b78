/*
 * Script handlers for special powers. Each takes an invoker, a start location and an end location,
 * reports its outcome through bScriptSucceeded, and returns null or a bool. Some are melee leaps
 * that strike around a landing tile. Some walk the tiles of a dmRay and pay out per-tile effects
 * on a rising time offset. The meteor chain works in stages: call_meteor plants a power seed for
 * player_meteor_execute, whose emitter carries a payload that launches
 * player_meteor_impact_damage. Instance fields such as iNumMeleeAttacks and
 * fPercentOfMagicScoreToUse are changed for the duration of an attack or loop and then set back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
	public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
	{		
		#region Power Scripts
        /// <summary>
        /// Leaps to endLoc if the landing tile is usable, then strikes every enemy in a small arc
        /// in front of wherever the attacker ends up. Each hit adds a bleed effect.
        /// </summary>
        public object dmscript_press_the_attack(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Only creatures can use this power. Any other actor fails without moving.
            if (!(invoker is dmCreature))
            {
                bScriptSucceeded = false;
                return null;
            }

            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;
            dmCreature attacker = (dmCreature)invoker;
            WorldTile landingTile = level.GetTile(endLoc);

            // attackLocation starts as startLoc, so a blocked landing still makes the attack from
            // the original tile rather than cancelling it.
            bool landingIsGood = true;
            LocValue attackLocation = startLoc;

            if (landingTile == null || landingTile.IsWall())
            {
                landingIsGood = false;
            }
            else
            {
                // Any single contained actor with bBlockTileEntry set rejects the landing. Every
                // contained object is cast to dmActor here.
                foreach (dmObject containedObject in landingTile.ContainedObjects())
                {
                    if (((dmActor)containedObject).bBlockTileEntry)
                    {
                        landingIsGood = false;
                    }
                }
            }
            if (landingIsGood)
            {
                game.MoveActorToTile(invoker, landingTile.Location.X, landingTile.Location.Y, true);
                attackLocation = endLoc;
            }
                        
            // attackFocus is one compass step past attackLocation, in the direction from startLoc
            // to endLoc. For example, if that step is (1,0) and the attacker landed on (6,5), the
            // focus is (7,5).
            attackDirection = dmUtilities.GetDirectionFrom(startLoc, endLoc);
            LocValue attackFocus = attackLocation + dmUtilities.GetVectorFromCompassDirection(attackDirection);

            List<dmCreature> creaturesToAttack = new List<dmCreature>();
            // Scans the 3x3 block around the focus. It keeps the focus tile plus those neighbours
            // of the focus that are also adjacent to attackLocation, each with the adjacency flag
            // shown. The result is a sweep in front of the attacker rather than the whole block.
            for (int x = attackFocus.X - 1; x <= attackFocus.X + 1; x++)
            {
                for (int y = attackFocus.Y - 1; y <= attackFocus.Y + 1; y++)
                {
                    LocValue checkLoc = new LocValue(x, y);
                    if (checkLoc == attackFocus || (checkLoc.IsAdjacentTo(attackFocus, false) && checkLoc.IsAdjacentTo(attackLocation, true)))
                    {
                        WorldTile checkTile = level.GetTile(checkLoc);
                        if (checkTile != null)
                        {
                            // The slash particle appears on every kept tile that exists, whether
                            // or not anything stands on it.
                            game.SpawnParticleEffectFromArchetype("particle_attack_weapon_slash").Location = checkTile.Location;
                            foreach (dmActor containedObject in checkTile.ContainedObjects())
                            {
                                if (containedObject is dmCreature)
                                {
                                    dmCreature listedCreature = (dmCreature)containedObject;
                                    // Only creatures hostile to the attacker's allegiance are
                                    // collected. Allies standing in the arc are not struck.
                                    if (listedCreature.IsEnemyOf(attacker.strMyAllegiance))
                                    {
                                        creaturesToAttack.Add(listedCreature);
                                    }
                                }
                            }
                        }

                    }
                }
            }

            game.AddStringToLog(attacker.Name + " presses the attack!", null);

            foreach (dmCreature creatureToAttack in creaturesToAttack)
            {
                dmAttackRecord attack = new dmAttackRecord();
                attack.attackerActor = attacker;
                attack.defenderActor = creatureToAttack;

                // Only a dmWeapon in the right hand is passed to the combat call. Any other item
                // there, or an empty hand, passes null.
                dmItem attackItem = attacker.GetItemForSlot(ESlot.ES_RightHand);
                dmWeapon validWeapon = null;
                if (attackItem != null && attackItem is dmWeapon)
                {
                    validWeapon = (dmWeapon)attackItem;
                }
                // The field is set to 1 just for this call and reset right after it, so it reads 0
                // at all other times.
                iNumMeleeAttacks = 1;	//this is checked by the combat formula
                if (dmUtilities.CreatureVsCreatureAttack(attacker, creatureToAttack, attack, false, validWeapon, this, DamageTypes.DMG_MELEE, null))
                {
                    // The bleed and the blood emitter are added only when CreatureVsCreatureAttack
                    // returns true for this defender.
                    creatureToAttack.AddNewStatusEffect("press_the_attack_bleed", attacker);
                    game.SpawnEmitterFromArchetype("blood_impact_single_emitter").Location = creatureToAttack.Location;
                }
                iNumMeleeAttacks = 0;	//this is checked by the combat formula
            }

            // The legendary free use is consumed. Clearing the variable to an empty string means
            // only the next cast is free of resource cost.
            if (attacker.GetScriptVar("legendary_free_press_the_attack") == "true")
            {
                attacker.SetScriptVar_Old("legendary_free_press_the_attack", "", dmScriptVar.EVarFlags_Action.action_none);
                bDontChargeResourcesThisCast = true;
            }

            bScriptSucceeded = true;     
            return null;
        }

        /// <summary>
        /// Jumps the invoker to endLoc. If the invoker is a creature, it also attacks every other
        /// creature within range 1 of the landing tile. Where the jump has a particle effect, the
        /// hits are queued to land when the jump ends.
        /// </summary>
        public object dmscript_storm_driver(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;
            if (level == null || invoker == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            WorldTile landingTile = level.GetTile(endLoc);
            WorldTile startTile = level.GetTile(invoker.Location);
            // A missing or clipped landing tile fails the cast with a log message before any
            // effect spawns.
            if (landingTile == null || landingTile.bClipped)
            {
                game.AddStringToLog("^3You can't jump to there from here.^7", null);

                bScriptSucceeded = false;
                return null;
            }
            // The start tile gets the same check and the same message.
            if (startTile == null || startTile.bClipped)
            {
                game.AddStringToLog("^3You can't jump to there from here.^7", null);
                bScriptSucceeded = false;
                return null;
            }

            // The whirling emitter is anchored to the invoker so it travels with the jump.
            game.SpawnEmitterFromArchetype("whirling_sword_emitter_storm_driver").SetAnchorActor(invoker);
            dmParticleEffect jump = dmUtilities.CreatureSpecialMovement(invoker, landingTile, 128, game, SpecialMovementType.Jump, true, true, invoker, false);

            // Non-creature invokers still jump, but skip the attack block below.
            dmCreature attacker = invoker is dmCreature ? (dmCreature)invoker : null;

			// Facing changes only when the column differs. A purely vertical jump keeps the
			// current facing.
			if (invoker.Location.X < endLoc.X)
				invoker.bFacingRight = true;
			else if (invoker.Location.X > endLoc.X)
				invoker.bFacingRight = false;

            if (attacker != null)
            {
                dmWeapon attackWeapon = null;
                // The right-hand slot is read straight from equippedItems and treated as the
                // weapon for every strike.
                if (attacker.equippedItems[(int)ESlot.ES_RightHand] != null)
                {
                    attackWeapon = (dmWeapon)attacker.equippedItems[(int)ESlot.ES_RightHand];
                }

                List<dmCreature> creaturesToAttack = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 1);

                if (creaturesToAttack != null)
                {
                    foreach (dmCreature struckCreature in creaturesToAttack)
                    {
                        // The invoker is skipped, since it lands inside the range-1 area it
                        // attacks.
                        if (struckCreature != invoker && struckCreature != null)
                        {
                            dmAttackRecord attack = new dmAttackRecord();
                            attack.attackerActor = attacker;
                            attack.defenderActor = struckCreature;
                            dmUtilities.CreatureVsCreatureAttack(attacker, struckCreature, attack, true, attackWeapon, null, DamageTypes.DMG_MELEE, null);

                            // With a jump effect, the filled attack record rides the jump as a
                            // payload, and a slash plays on arrival. With no jump effect, a slash
                            // beam is spawned from attacker to target and the payload is delivered
                            // at once.
                            if (jump != null)
                            {
                                jump.AddPayloadToDeliver(attack);

                                jump.AddEmitterOnEnd("blade_slash_emitter", struckCreature);
                            }
                            else
                            {
                                dmEmitter slashEmitter = game.SpawnEmitterFromArchetype("blade_slash_emitter");
                                slashEmitter.endLocation = struckCreature.Location;
                                slashEmitter.Location = attacker.Location;
                                attack.DeliverPayload(game);
                            }
                        }
                    }
                }
            }

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Plants an sp_foompop power seed on every tile of the 7x7 square around the invoker that
        /// exists, is not a wall and is in the hero's line of sight. The invoker's own tile is
        /// excluded. The seed value grows with distance, so the blasts ripple outward.
        /// </summary>
        public object dmscript_demolition_cascade(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            wgWorldData level = dmUtilities.theGame.theCurrentLevel;
            
            for (int x = invoker.Location.X - 3; x <= invoker.Location.X + 3; x++)
            {
                for (int y = invoker.Location.Y - 3; y <= invoker.Location.Y + 3; y++)
                {
                    WorldTile checkTile = level.GetTile(x, y);
                    if (checkTile == null)
                        continue;
                    if (checkTile.IsWall())
                        continue;
                    if (checkTile.bHasHeroLOS == false)
                        continue;

                    int differenceX = Math.Abs(invoker.Location.X - x);
                    int differenceY = Math.Abs(invoker.Location.Y - y);

                    // Both differences are zero only on the invoker's own tile, which is left out.
                    if (differenceX == differenceY && differenceY == 0)
                        continue;

                    // Chebyshev ring distance. Tiles one step away get seed value 0, two steps 1,
                    // and three steps 2.
                    int distance = Math.Max(differenceX, differenceY);
                    LocValue vBoomLoc = new LocValue(x, y);

                    invoker.PlantPowerSeed("sp_foompop", vBoomLoc, distance - 1, 0, false);
                }
            }

            bScriptSucceeded = true;
            return null;
        }
		#endregion

		#region Heat Ray
		/// <summary>
		/// Fires a fire ray along the targeting ray's tiles. Each tile gets an emitter staggered by
		/// 0.1 seconds. Each creature on a tile other than the invoker gets a burn via
		/// UsePowerOnTarget. Hero casters lose strength with distance. The ray visuals are drawn
		/// afterwards and the targeting quads cleared.
		/// </summary>
		public object dmscript_heat_ray(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame game = dmUtilities.theGame;
			wgWorldData level = game.theCurrentLevel;

			dmRay targetingRay = null;

			// Without a targeting icon, the tiles come from a fresh calculation on the shared
			// "targeting_ray", using this power's iRayLength and iRayBounces.
			if (game.targetingIcon == null)
			{
				targetingRay = game.GetRay("targeting_ray");
				targetingRay.CalculateTilesInRay(startLoc, endLoc, iRayLength, iRayBounces, true, true);
			}
			else
			{
				// With a targeting icon, its existing ray is reused. A missing ray fails the cast.
				targetingRay = game.targetingIcon.targetingRay;
				if (targetingRay == null)
				{
					bScriptSucceeded = false;
					return null;
				}
			}

			string strHeatRayEmitterToUse = "emitter_fire_burst";
			string strHeatRayOnFireParticleToUse = "particle_on_fire";
            dmCreature caster = invoker as dmCreature;

			float powerTime = 0;

			// The base percentage is captured once, so the per-target scaling below never
			// compounds. It is written back after the loop.
			float fBasePercentOfMagicScoreToUse = GetPercentOfMagicScoreToUse(caster);

			foreach (int tileIndex in targetingRay.tilesInRay)
			{
				WorldTile targetTile = level.GetTile(tileIndex);

                // Emitter
                dmEmitter heatRayEmitter = game.SpawnEmitterFromArchetype(strHeatRayEmitterToUse);
				heatRayEmitter.Location = targetTile.Location;
				heatRayEmitter.SetStartDelay(powerTime);
				heatRayEmitter.bSuspendGameWhileExists = true;

				// Burst		
				foreach (dmActor containedObject in targetTile.ContainedObjects())
				{
					if (containedObject != invoker && containedObject is dmCreature)
					{
						// Falloff is 10 percent per tile beyond the first, clamped at 0. At
						// distance 1 or 0 nothing is lost. At distance 4 it is 30, so a hero uses
						// 70 percent of the base.
						int iTileDistanceToTile = invoker.Location.FlatTileDistanceFrom(containedObject.Location);
						iTileDistanceToTile = (iTileDistanceToTile-1) * 10;
						if (iTileDistanceToTile < 0)
							iTileDistanceToTile = 0;

						if (invoker is dmHero)
						{
							// Only hero casters get the falloff. Other casters keep the field as
							// it stood on entry.
							fPercentOfMagicScoreToUse = fBasePercentOfMagicScoreToUse * ((100.0f - iTileDistanceToTile)/100.0f);
						}

            			int magicScore = (int)(caster.DetermineMagicScore() * fPercentOfMagicScoreToUse);
						caster.ApplyCharacterModifiersToThisDamage(new DamageData(magicScore, DamageTypes.DMG_FIRE)).ToString();

						dmParticleEffect heatBurst = game.SpawnParticleEffectFromArchetype(strHeatRayOnFireParticleToUse);
						// fPercentOfMagicScoreToUse has just been set for this particular target
						// before this call.
						UsePowerOnTarget(caster, containedObject as dmCreature, heatBurst);
						heatBurst.Location = heatRayEmitter.Location;
						// The burst shares its tile emitter's delay. The added shake grows with
						// powerTime, so targets farther along the ray shake more.
						heatBurst.SetStartDelay(powerTime, false);
						heatBurst.strFxOnLaunch = "explosion_02";	
						containedObject.fActorShake += 0.5f + powerTime; 
					}
				}

				// Each tile is 0.1 seconds later than the previous one. The fifth tile starts at
				// 0.4 seconds.
				powerTime += 0.1f;
			}

			fPercentOfMagicScoreToUse = fBasePercentOfMagicScoreToUse;


			TurnRayIntoHeatRay(targetingRay, Color.OrangeRed, "emitter_charge_cyriro", "explosion_emitter_silent", "magic_fire_charge");

			targetingRay.ClearTargetingQuads();

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Draws the ray as fading quads along its path. It scatters six silent explosions around
		/// every draw point after the first, places two charge emitters on the first point, and
		/// plays the beam audio.
		/// </summary>
		private void TurnRayIntoHeatRay(dmRay heatRay, Color rayColor, string strChargeEmitter, string strSilentExplosionEmitter, string strAudio)
		{
			dmGame game = dmUtilities.theGame;

			List<Vector2> drawPoints = heatRay.CreateQuadsAlongRay(6, 64, 1.25f, 0.75f, QuadBeamUpdateType.shrink_during_fade, 0.0f, rayColor, new Vector2(0,-0.5f));
			
			foreach (Vector2 drawPoint in drawPoints)
			{
				// The comparison is by value, so the first point and any later point equal to it
				// get no explosions.
				if (drawPoint != drawPoints[0])
				{
					// Explosions are jittered around the offset (-0.5, -1.0). X lands in [-0.75,
					// -0.25) and Y in [-1.25, -0.75). The first of each six fires immediately and
					// the rest within 0.75 seconds.
					for (int i = 0; i < 6; i++)
					{
						dmEmitter smallExplosion = game.SpawnEmitterFromArchetype(strSilentExplosionEmitter);
						Vector2 halfTileNudge = new Vector2(-0.5f,-1.0f);
						halfTileNudge.X += -0.25f + (float)dmUtilities.RandomDouble()*0.5f;
						halfTileNudge.Y += -0.25f + (float)dmUtilities.RandomDouble()*0.5f;
						smallExplosion.SetExactLocation((drawPoint + halfTileNudge));
						if (i != 0)
							smallExplosion.SetStartDelay((float)dmUtilities.RandomDouble()*0.75f);
					}
				}
			}


			game.SpawnEmitterFromArchetype(strChargeEmitter).SetExactLocation(drawPoints[0] + new Vector2(-0.5f,-1.0f));
			game.SpawnEmitterFromArchetype(strChargeEmitter).SetExactLocation(drawPoints[0] + new Vector2(-0.5f,-1.0f));

			dmAudio.PlayFX("energy_beam");
			dmAudio.PlayFX(strAudio);
		}

		/// <summary>
		/// Picks the open tiles of the 3x3 block around endLoc, other than the caster's tile. It
		/// then schedules one foomsplosion missile per tile, in random order, at rising delays.
		/// </summary>
		public object dmscript_launch_foomsplosion(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame game = dmUtilities.theGame;
			wgWorldData level = game.theCurrentLevel;

			dmCreature caster = invoker as dmCreature;  
			
			// Failure is set up front, so the early return reports failure.
			bScriptSucceeded = false;
			if (invoker == null || level == null)
			{
				return false;
			}

			List<WorldTile> fooms = new List<WorldTile>();

			bool bVisibleOnly = true;

			// If anything on the target tile has iRevealedDespiteLOSRounds above 0, the
			// line-of-sight filter is dropped and all nine tiles can be chosen.
			foreach (dmObject containedActor in level.GetTile(endLoc).ContainedObjects())
			{
				if (((dmActor)containedActor).iRevealedDespiteLOSRounds > 0)
					bVisibleOnly = false;
			}


			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					WorldTile tile = level.GetTile(endLoc.X + x, endLoc.Y + y);
					// Clipped, wall and fence tiles never receive a missile.
					if (tile != null && !tile.bClipped && !tile.IsWall() && !tile.IsFence())
					{
						if (bVisibleOnly == false || level.LineOfSightBetween(startLoc, tile.Location))
						{
							if (tile.Location != caster.Location)
								fooms.Add(tile);
						}
					}
				}
			}

			List<WorldTile> foomsDone = new List<WorldTile>();
			dmSpecialPower fooms_boom = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_foomsplosion_missile");
			float foomsplosionTime = 0.1f;
			// Draws random indices until every collected tile has been used once. Repeat picks are
			// simply skipped. An empty list never enters the loop.
			while (foomsDone.Count < fooms.Count)
			{
				WorldTile cyriroTile = fooms[dmUtilities.RandomInt()%fooms.Count];
				if (foomsDone.Contains(cyriroTile) == false)
				{
					foomsDone.Add(cyriroTile);

                    // Each missile is a fresh copy initialised from the archetype, so every
                    // delayed cast carries its own state. bLaunchEffectHasBeenPlayed is reset on
                    // each copy.
                    dmSpecialPower boomClone = new dmSpecialPower();
					boomClone.InitFromArchetype(fooms_boom);
					boomClone.bLaunchEffectHasBeenPlayed = false;
					game.PrepareDelayedSpecialPower(boomClone, caster, startLoc, cyriroTile.Location, foomsplosionTime);
					// The first missile waits 0.1 seconds. Each later one adds 0.1 to 0.15
					// seconds, so the third launches between 0.3 and 0.4 seconds.
					foomsplosionTime += 0.1f + (float)(dmUtilities.RandomDouble()*0.05f);
				}
			}

			bScriptSucceeded = true; 

			return true;
		}
		#endregion

		#region Science Ray

		/// <summary>
		/// Traces its own bouncing ray from startLoc to endLoc with length 36 and 3 bounces, split
		/// into per-segment tile lists. Each segment gets its own colour, sound and effect: segment
		/// 0 starlight damage, 1 ice blocks on empty tiles, 2 healing, 3 a combat debuff. Timing
		/// accumulates across tiles and segments.
		/// </summary>
		public object dmscript_science_ray(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			bScriptSucceeded = false;

			dmGame game;
			dmDungeonLevel level;
			dmCreature caster;
			if (!GetGameLevelAndCaster(out game, out level, out caster, invoker))
				return false;
			
			// A targeting ray must exist even though the tiles come from science_ray_ray.
			if (game.targetingIcon.targetingRay == null)
				return false;

			List<List<int>> listsOfTiles = new List<List<int>>();
			dmRay scienceRay = game.GetRay("science_ray_ray");
			scienceRay.ClearCache();
			// Clearing the cache first keeps tiles from an earlier cast out of listsOfTiles.
			scienceRay.CalculateTilesInRay(startLoc, endLoc, 36, 3, optional_listsOfTilesSortedByBounce:listsOfTiles);

			float fTimeOffsetPerBounce = 0f;

			//master foreach
			bool bFirstBeam = true;
			// The segment count is bounded by both the draw-point pairs and the number of tile
			// lists.
			for (int i = 0; i < scienceRay.targetingDrawPoints.Length-1 && i < listsOfTiles.Count; ++i)
			{
				List<int> tilesInForBeam = listsOfTiles[i];
				// Each segment index has its own named ray, and its cache is cleared here.
				dmRay checkMess = game.GetRay("science_bounce_ray_" + i);
				checkMess.ClearCache();

				Vector2 drawPointFrom = scienceRay.targetingDrawPoints[i];
				Vector2 drawPointTo = scienceRay.targetingDrawPoints[i + 1];
				// Both beam ends are raised half a tile.
				drawPointTo.Y -= .5f;
				drawPointFrom.Y -= .5f;

				Color effectColor = Color.Silver;
				string chargeSound = "gout_of_flame";
				if (i == 1)
				{
					effectColor = Color.Cyan;
					chargeSound = "magic_ice_charge";
				}
				else if (i == 2)
				{
					effectColor = Color.Green;
					chargeSound = "healing_wind_chimes";
				}
				else if (i == 3)
				{
					effectColor = Color.Purple;
					chargeSound = "debuff_generic";
				}
				// Beam lifetime and fade both add the running offset, so later segments stay
				// visible longer.
				game.theRenderer.CreateVFXBeam(drawPointFrom, drawPointTo, 1f + fTimeOffsetPerBounce, 32, effectColor).fadeAfter = 0.75f + fTimeOffsetPerBounce;

				//tile foreach
				foreach (int tileIndex in tilesInForBeam)
				{
					WorldTile targetTile = level.GetTile(tileIndex);
					dmEmitter particleEffectFromArchetype = null;
					dmCreature creatureOnTile = null;
					//we can hit new things with consecutive bounces.
					if ((i != 0) || (bFirstBeam == false))
					{
						foreach (dmActor containedObject in targetTile.ContainedObjects())
						{
							if (containedObject is dmCreature)
							{
								// If several creatures share a tile, the last one listed is used.
								creatureOnTile = containedObject as dmCreature;
							}
						}
					}
					switch (i)
					{
						case 0:
							particleEffectFromArchetype = game.SpawnEmitterFromArchetype("light_explosion_emitter_silent");
							if (creatureOnTile != null)
							{
								dmSpecialPower starlightPowerChild = (dmSpecialPower) game.GetNewGenerationDataArchetype("sp_science_ray_starlight_damage");
								game.PrepareDelayedSpecialPower(starlightPowerChild, caster, targetTile.Location, targetTile.Location, fTimeOffsetPerBounce);
							}
							break;
						case 1:
							particleEffectFromArchetype = game.SpawnEmitterFromArchetype("emitter_frost_shatter");
							// Ice blocks are conjured only on tiles with no creature found.
							if (creatureOnTile == null)
							{
								dmSpecialPower iceblockPowerChild = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_conjure_one_ice_block_no_sound");
								game.PrepareDelayedSpecialPower(iceblockPowerChild, caster, targetTile.Location, targetTile.Location, fTimeOffsetPerBounce);
							}
							break;
						case 2:
							particleEffectFromArchetype = game.SpawnEmitterFromArchetype("heal_burst_emitter");
							if (creatureOnTile != null)
							{
								// Heals one fifth of max health using integer division, so 23 max
								// health heals 4. It applies immediately, while the emitter is
								// delayed.
								creatureOnTile.GiveHealth((creatureOnTile.maxHealth/5), false);
							}
							break;
						case 3:
							particleEffectFromArchetype = game.SpawnEmitterFromArchetype("power_down_emitter");
							particleEffectFromArchetype.ModifyVFXColors(Color.Purple, Color.MediumPurple);
							if (creatureOnTile != null)
							{
								bool bStayThrough=false;
                                dmStatusEffect combatDebuff = game.SpawnStatusEffectFromArchetype("science_ray_combat_debuff");
								// The debuff is delivered through a delayed attack carrying the
								// status effect. The delay matches the tile's emitter.
								game.PrepareDelayedAttack(caster, creatureOnTile, false, bStayThrough, null, null, combatDebuff, fTimeOffsetPerBounce);
							}
							break;
					}
					
					if (particleEffectFromArchetype != null)
					{
						particleEffectFromArchetype.Location = targetTile.Location;
						particleEffectFromArchetype.SetStartDelay(fTimeOffsetPerBounce);
						particleEffectFromArchetype.bSuspendGameWhileExists = true;
						if (bFirstBeam)
						{
							// Only the first tile of each segment plays the segment's charge
							// sound, because bFirstBeam is reset to true per segment.
							particleEffectFromArchetype.sfx_launch = chargeSound;
						}
						particleEffectFromArchetype = null;
						
						// Each effect tile adds 0.03 seconds. After a segment, 0.3 more is added.
						// A 10-tile first segment therefore pushes the second segment to start at
						// 0.6 seconds.
						fTimeOffsetPerBounce += 0.03f;
					}
					
					bFirstBeam = false;
				}

				fTimeOffsetPerBounce = fTimeOffsetPerBounce + 0.3f;
				bFirstBeam = true;
			}

			bScriptSucceeded = true;
			return true;
	 	}
		#endregion

		#region Quadrant Power
		/// <summary>
		/// Splits the space around the caster into four half-planes, based on the targeting ray's
		/// first direction and its perpendicular. It draws a coloured beam fan for each. Every
		/// other creature within LOS and range 20 then gets one effect from each pair: damage or
		/// heal by the forward axis, and ice or debuff by the right axis.
		/// </summary>
		public object dmscript_quadrant_power(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			bScriptSucceeded = false;
			dmGame game;
			dmDungeonLevel level;
			dmCreature caster;
			if (!GetGameLevelAndCaster(out game, out level, out caster, invoker))
				return false;
			
			dmRay powerRay = game.targetingIcon.targetingRay;
			if (powerRay == null)
				return false;

			Vector2 originalBeamOrigin = powerRay.targetingDrawPoints[0];
			// Forward is the first segment of the targeting ray, normalised. Right is that vector
			// rotated by 1.57 radians, roughly a quarter turn.
			Vector2 beamForward = powerRay.targetingDrawPoints[1] - originalBeamOrigin;
			beamForward.Normalize();
			Vector2 beamRight = dmUtilities.RotateVector(beamForward, 1.57f);
			
			// Starlight
			CreateBeamAndTimedSideBeams(originalBeamOrigin, beamForward, beamRight, Color.Silver);

			// Heal
			CreateBeamAndTimedSideBeams(originalBeamOrigin, beamForward * -1, beamRight * -1, Color.Green);

			// Ice
			CreateBeamAndTimedSideBeams(originalBeamOrigin, beamRight, beamForward * -1, Color.Cyan);

			// Debuff
			CreateBeamAndTimedSideBeams(originalBeamOrigin, beamRight * -1, beamForward, Color.Purple);

			List<dmCreature> creaturesInRange = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 20);

			foreach(dmCreature creature in creaturesInRange)
			{
				if (creature == caster)
					continue;

				// Direction is measured from the caster's tile, not the beam origin. A dot product
				// of exactly 0 falls into the heal or debuff branch.
				Vector2 directionToCreature = (Vector2)(creature.Location - caster.Location);
				float dotX = Vector2.Dot(beamForward, directionToCreature);

				// Delay grows with distance. A creature offset by (3,4) is 5 units away and is
				// reached at 0.15 × 5 + 0.4 = 1.15 seconds.
				float timeOffset = directionToCreature.Length()*0.15f + 0.4f;

				// This loop applies no allegiance test. Any creature ahead is damaged and any
				// behind is healed.
				if (dotX > 0)	// Damage Ray
				{
					dmSpecialPower starlightPowerChild = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_science_ray_starlight_damage");
					game.PrepareDelayedSpecialPower(starlightPowerChild, caster, creature.Location, creature.Location, timeOffset);
				}
				else			// Healing Ray
				{
					dmEmitter healEmitter = game.SpawnEmitterFromArchetype("heal_burst_emitter");
					healEmitter.Location = creature.Location;
					healEmitter.SetStartDelay(timeOffset);
					healEmitter.bSuspendGameWhileExists = true;
					healEmitter.sfx_launch = "healing_wind_chimes";
						
					// Healing is one fifth of max health and is applied immediately. Only the
					// emitter waits.
					creature.GiveHealth((creature.maxHealth/5), false);
				}
				float dotY = Vector2.Dot(beamRight, directionToCreature);
				if (dotY > 0)	// Ice Ray
				{
					dmEmitter iceEffect = game.SpawnEmitterFromArchetype("emitter_snowflake");
					iceEffect.Location = creature.Location;
					iceEffect.SetStartDelay(timeOffset);	
					// Both status effects are attached to the emitter for this creature rather
					// than applied at once.
					iceEffect.AddStatusEffectOnFire("frozen", caster, creature);
					iceEffect.AddStatusEffectOnFire("rhombus_of_rime_combat_down", caster, creature);
				}				
				else			// Debuff Ray
				{	
					dmEmitter debuffEmitterEffect = game.SpawnEmitterFromArchetype("power_down_emitter");
					debuffEmitterEffect.ModifyVFXColors(Color.Purple, Color.MediumPurple);
					debuffEmitterEffect.Location = creature.Location;
					debuffEmitterEffect.SetStartDelay(timeOffset);
					debuffEmitterEffect.bSuspendGameWhileExists = true;

                    dmStatusEffect combatDebuff = game.SpawnStatusEffectFromArchetype("science_ray_combat_debuff");
					game.PrepareDelayedAttack(caster, creature, false, false, null, null, combatDebuff, timeOffset);
				}

				// A thin white beam runs from the beam origin to the creature's tile centre. It
				// fades in at timeOffset over 0.01 seconds and begins fading 0.25 seconds later.
				dmVertex_QuadBeam beamFromMirror = game.theRenderer.CreateVFXBeam(originalBeamOrigin, new Vector2(creature.Location.X + 0.5f, creature.Location.Y + 0.5f), timeOffset + 0.75f, 4, Color.White);
				beamFromMirror.fadeUpStart = timeOffset;
				beamFromMirror.fadeUpEnd = timeOffset + 0.01f;
				beamFromMirror.fadeAfter = timeOffset + 0.25f;
			}
			
			dmAudio.PlayFX("quadrisection");

			bScriptSucceeded = true;
			return true;
		}

		/// <summary>
		/// Draws a 20-unit main beam from the origin along vBeamForward. At each of the 20 whole
		/// steps along it, the method adds a pair of 20-unit side beams along ±vBeamRight, each
		/// pair 0.05 seconds later than the last.
		/// </summary>
		private void CreateBeamAndTimedSideBeams(Vector2 vBeamOrigin, Vector2 vBeamForward, Vector2 vBeamRight, Color beamColor)
		{
			dmGame game = dmUtilities.theGame;
			
			dmVertex_QuadBeam pathBeam = game.theRenderer.CreateVFXBeam(vBeamOrigin, vBeamOrigin + (vBeamForward * 20), 5, 32, beamColor);
			const float FADE_OF_MAIN_BEAM = 2.8f;
			pathBeam.fadeAfter = FADE_OF_MAIN_BEAM;
			
			float sideBeamDelay = 0.5f;
			// Steps run 0 to 19. The last pair starts at 0.5 + 19 × 0.05 = 1.45 seconds.
			for (float tileTotal = 0.0f; tileTotal < 20; tileTotal++)
			{
				Vector2 sideBeamOrigin = vBeamOrigin + (vBeamForward * tileTotal);
				
				dmVertex_QuadBeam sideBeamPosTo = game.theRenderer.CreateVFXBeam(sideBeamOrigin, sideBeamOrigin + (vBeamRight * 20), 3 + sideBeamDelay, 8, beamColor);
				// Each side beam fades in over 0.5 seconds and starts fading one second after
				// that. Vertex colours are refreshed after the timings are set.
				sideBeamPosTo.fadeUpStart = sideBeamDelay;
				sideBeamPosTo.fadeUpEnd = sideBeamDelay + 0.5f;
				sideBeamPosTo.fadeAfter = sideBeamPosTo.fadeUpEnd + 1;
				sideBeamPosTo.UpdateVertexColors();

				dmVertex_QuadBeam sideBeamNegTo = game.theRenderer.CreateVFXBeam(sideBeamOrigin, sideBeamOrigin + (vBeamRight * -20), 3 + sideBeamDelay, 8, beamColor);
				sideBeamNegTo.fadeUpStart = sideBeamDelay;
				sideBeamNegTo.fadeUpEnd = sideBeamDelay + 0.5f;
				sideBeamNegTo.fadeAfter = sideBeamNegTo.fadeUpEnd + 1;
				sideBeamNegTo.UpdateVertexColors();

				sideBeamDelay += 0.05f;
			}
		}
		#endregion Quadrant Power

        #region Bolt of Cyriro 2016
       
        /// <summary>
        /// Fires an elemental bolt particle at the target's tile and performs a spell attack. Bonus
        /// damage of the caster's element equals 15 percent of magic score. The caster gets mana
        /// back, and the bounce script is attached when bolt_bounce is set.
        /// </summary>
        public object dmscript_bolt_of_cyriro_2016(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = null;
            dmDungeonLevel level = null;
            dmCreature caster = null;
            dmCreature defender = null;
            WorldTile casterTile = null;

            // Fails when the lookup fails or the end location holds no defender.
            if (!GetGameLevelCasterAndTarget(ref game, ref level, ref casterTile, ref caster, ref defender, invoker, endLoc) || defender == null)
                return false;
             
            string strpCyriroSplosion;
            DamageTypes primaryDamageType = DamageTypes.DMG_TYPELESS;
            caster.GetElementDataForBoltOfCyriroStyleAttacks(out primaryDamageType, out strpCyriroSplosion);

			dmParticleEffect foomsBolt = game.SpawnParticleEffectFromArchetype(strpCyriroSplosion);
			// The bolt starts at startLoc when that is valid, otherwise at the invoker.
			if (startLoc.IsValid())
			{
			    foomsBolt.Location = startLoc;
			}
			else
			{
			    foomsBolt.Location = invoker.Location;
			}
			foomsBolt.destination = defender.Location;
			foomsBolt.bSuspendGameWhileExists = true;

			dmAttackRecord attack = new dmAttackRecord();
			attack.attackerActor = caster;
			attack.defenderActor = defender;

            // 15 percent of magic score, truncated. A score of 80 gives 12 bonus damage.
            int iAttackModifier = (int)(caster.DetermineMagicScore()*.15f);
            dmDamageModifier bonusElement = new dmDamageModifier(primaryDamageType);
			bonusElement.strAddedDamage = iAttackModifier.ToString();

			foomsBolt.AddPayloadToDeliver(attack);
            if (caster.GetScriptVar("bolt_bounce") == "true")
            {
                // With bolt_bounce, the particle runs the bounce script when it ends. The
                // defender's location is stored in a non-serialised script variable for that
                // script to start from.
                foomsBolt.script_runOnEnd = "dmscript_bolt_of_cyriro_bounce_2020";
                foomsBolt.script_actorInvoker = invoker;
                caster.SetScriptVar_Object_WillNotSerialize("bolt_bounce_start_location", (object)defender.Location, dmScriptVar.EVarFlags_Action.action_none);
            }

            dmWeapon handWelm = caster.GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;

            dmUtilities.CreatureVsCreatureAttack(caster, defender, attack, true, handWelm, null, DamageTypes.DMG_SPELL, bonusElement);

            // Refund is a seventh of max mana, at least 10. 140 max mana gives 20; 50 gives 7,
            // raised to 10.
            int iMagerlingMana = Math.Max(caster.maxMana / 7, 10);
            caster.GiveMana(iMagerlingMana);

            bScriptSucceeded = true; 
            return true;
        }
        #endregion

 		#region Call the Meteor
        /// <summary>
        /// Queues one meteor per cast. A wizard staff in the ranged slot lets the power rechamber
        /// itself, allowing up to three meteors in a turn. Each cast bumps a per-turn counter,
        /// plants a meteor seed with the counter's prior value, and marks the surrounding tiles as
        /// dangerous.
        /// </summary>
        public object dmscript_call_meteor(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = null;
            dmDungeonLevel level = null;
            WorldTile casterTile = null;
            dmCreature caster = null;
			dmCreature target = null;
            if (!GetGameLevelCasterAndTarget(ref game, ref level, ref casterTile, ref caster, ref target, invoker, endLoc))
            {
				dmAudio.PlayUIFX("ui_failure");
                bScriptSucceeded = false;
                return false;
            }


            // Start Increment powerseed tracker
            int iExplosionsThisTurn = caster.GetScriptVar_Int("meteors_summoned_this_turn");
            iExplosionsThisTurn++;
            caster.SetScriptVar_Int("meteors_summoned_this_turn", iExplosionsThisTurn, dmScriptVar.EVarFlags_Action.action_clearatendofturn);
            // The counter is cleared at end of turn. The first meteor this turn uses index 0, the
            // second 1, and so on; that index is passed to the seed.
            int iExplosionToUseThisTime = iExplosionsThisTurn - 1; 
            // End Increment powerseed tracker
            
			caster.PlantPowerSeed("sp_player_meteor_execute", endLoc, iExplosionToUseThisTime, 0, false);
			{ 
				// Marks the eight tiles around endLoc, skipping missing, clipped and wall tiles,
				// with danger value index + 1. The centre tile is left unmarked.
				for (int x = -1; x <= 1; x++)
				{
				    for (int y = -1; y <= 1; y++)
				    {
				        WorldTile tile = level.GetTile(endLoc.X - x, endLoc.Y - y); 

						if (tile != null && !tile.bClipped && !tile.IsWall() && tile.Location != endLoc)
						{
						    game.SetDangerTile(tile, iExplosionToUseThisTime + 1, invoker);
						}
                    }
                }
			}

            int iMaxExplosions = 1;
            if (caster.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
            {
                iMaxExplosions = 3;
                // Remaining count shown is mana divided by cost, minus one, measured before this
                // meteor is paid. For example, 50 mana at cost 10 shows 4 more.
                int iRemainingExplosions = caster.mana / GetManaCost(caster) - 1;
                strTargetingReason = "Call " + iRemainingExplosions.ToString() + " more " + dmUtilities.Pluralize("meteor", iRemainingExplosions) + " or cancel.";
            }

            int iDoubleCost = GetManaCost(caster) * 2;
            game.AddStringToConsole("User has " + caster.mana + " mana! ");
            // The chain ends when the cap is reached, or when mana cannot pay for this meteor and
            // one more. With cost 10 and 25 mana, it continues and 10 is deducted, leaving 15. The
            // next cast then has 15 < 20 and ends.
            if (iExplosionsThisTurn >= iMaxExplosions || caster.mana < iDoubleCost)
            {
                bScriptSucceeded = true;
                strTargetingReason = "";
                return true;
            }

            // Rechambering path: this power is set as the next chambered power, and this meteor's
            // cost is taken from mana directly. The cast reports no success.
            caster.nextChamberedSpecialPower = this;

            caster.mana -= GetManaCost(caster);
            bScriptSucceeded = false;
            return false;
        }

        /// <summary>
        /// Runs when a planted meteor seed fires. It spawns the falling meteor emitter for the
        /// caster's element on endLoc, and the emitter carries a payload that launches the impact
        /// damage script.
        /// </summary>
        public object dmscript_player_meteor_execute(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            } 

			dmCreature caster = invoker as dmCreature;
			// A non-creature invoker ends the script as a success with no meteor.
			if (caster == null)
			{
				bScriptSucceeded = true;
				return true;
			}

			DamageTypes primaryElement = DamageTypes.DMG_NULL;
			string strpCyriroSplosion = "emitter_fire_meteor";
            caster.GetElementDataForBoltOfCyriroStyleAttacks(out primaryElement);
			// Elements without a case keep the fire meteor emitter.
			switch (primaryElement)
			{
				case DamageTypes.DMG_FIRE: strpCyriroSplosion = "emitter_fire_meteor"; break;
				case DamageTypes.DMG_ICE: strpCyriroSplosion = "emitter_ice_meteor"; break;
				case DamageTypes.DMG_POISON: strpCyriroSplosion = "emitter_poison_meteor"; break;
				case DamageTypes.DMG_STARLIGHT: strpCyriroSplosion = "emitter_starlight_meteor"; break;
				case DamageTypes.DMG_PURPLE: strpCyriroSplosion = "emitter_purple_meteor"; break;
			}
			
			dmEmitter meteorStrikeFX = game.SpawnEmitterFromArchetype(strpCyriroSplosion);
			meteorStrikeFX.Location = endLoc;
			meteorStrikeFX.endLocation = endLoc;
			// The emitter's end point is shifted by (0.5, 1.0) from the tile.
			meteorStrikeFX.endLocation += new Vector2(0.5f, 1.0f);
            
			dmAttackRecord attack = new dmAttackRecord();
            attack.SetPayloadToLaunchScriptAndNothingElse(caster, startLoc, endLoc, "dmscript_player_meteor_impact_damage");
			
			meteorStrikeFX.SetParticlePayload(attack);

			bScriptSucceeded = true; 
			return true;
		}

        /// <summary>
        /// Deals spell damage with an elemental bonus to every creature within LOS and range 1 of
        /// endLoc. It adds an element-specific status effect to each; poison instead leaves a gas
        /// hazard on the tile. Crater decals are drawn afterwards.
        /// </summary>
        public object dmscript_player_meteor_impact_damage(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game;
            dmDungeonLevel level;
            dmCreature caster;
            if (!GetGameLevelAndCaster(out game, out level, out caster, invoker))
            {
                bScriptSucceeded = false;
                return false;
            }

			DamageTypes primaryElement = DamageTypes.DMG_NULL;
			caster.GetElementDataForBoltOfCyriroStyleAttacks(out primaryElement);

			List<dmCreature> parCreaturesToAttack = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 1);

			// Base factor is 0.25 of magic score. Ice lowers it to 0.225. Starlight and purple
			// multiply by 1 and leave it unchanged.
			float MagicScoreFactor = 0.25f;
			switch (primaryElement)
			{
				case DamageTypes.DMG_ICE:
                    MagicScoreFactor *= 0.9f;
					break;
				case DamageTypes.DMG_POISON:
					// Poison spawns a gas hazard on the impact tile, credited to the caster,
					// instead of adding a per-creature status.
					dmHazard poisonGas = (dmHazard)game.SpawnActorFromArchetype("haz_gas_meteor");
					poisonGas.Location = endLoc;
					poisonGas.spawningCreature = caster;
					break;
				case DamageTypes.DMG_STARLIGHT:
                    MagicScoreFactor *= 1.0f;
					break;
                case DamageTypes.DMG_PURPLE:
                    MagicScoreFactor *= 1.0f;
					break;
			}

			dmWeapon handWeapon = caster.GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;

			dmDamageModifier bonusElement = new dmDamageModifier(primaryElement);
            // The bonus is a dice string "1d" + 10 percent + "+" + 95 percent of the base. A magic
            // score of 200 gives a base of 50 and the string "1d5+47".
            float fBaseDam = MagicScoreFactor * caster.DetermineMagicScore();
            int iLowerBound = (int)(fBaseDam * .10f);
            int iUpperBound = (int)(fBaseDam * .95f);
            bonusElement.strAddedDamage = "1d" + iLowerBound.ToString() + "+" + iUpperBound.ToString();

			// This loop makes no allegiance or caster check.
			foreach(dmCreature creature in parCreaturesToAttack)
			{
				dmAttackRecord attack = new dmAttackRecord();
				attack.attackerActor = caster;
				attack.defenderActor = creature;
                
				dmUtilities.CreatureVsCreatureAttack(caster, creature, attack, false, handWeapon, this, DamageTypes.DMG_SPELL, bonusElement);

				switch (primaryElement)
				{
					case DamageTypes.DMG_FIRE:
						creature.AddNewStatusEffect("on_fire_hero_heat_ray", caster); 
						break;

					case DamageTypes.DMG_ICE:
						creature.AddNewStatusEffect("frozen", caster);
						break;

					case DamageTypes.DMG_STARLIGHT:
						creature.AddNewStatusEffect("starlight_combat_down", caster);
						break;
					
					case DamageTypes.DMG_PURPLE:
						creature.AddNewStatusEffect("meteor_dark_damage_debuff", caster);
						break;
				}
				
			}
            DrawMeteorCraterDecals(endLoc, level);
			bScriptSucceeded = true; 
			return true;
		}

        /// <summary>
        /// Spawns one crater decal particle on each non-wall, unclipped tile of the 3x3 block
        /// around the impact.
        /// </summary>
        public void DrawMeteorCraterDecals(LocValue impactLocation, dmDungeonLevel level)
        {
            int iTileIndex = -1;
            for (int y = impactLocation.Y - 1; y <= impactLocation.Y + 1; y++)
            {
                for (int x = impactLocation.X - 1; x <= impactLocation.X + 1; x++)
                {
                    // The index advances row by row for every position, including skipped ones, so
                    // each decal keeps its place. The top-left is 0, the centre 4 and the
                    // bottom-right 8.
                    iTileIndex++;
                    WorldTile t = level.GetTile(x, y);
                    if (t != null)
                    {
                        if (!t.IsWall() && !t.bClipped)
                        {
							string strSpriteName ="decal_meteor_impact_" + iTileIndex;
							dmSprite m_spriteToFlash = dmUtilities.theGame.theRenderer.GetSpriteByName(strSpriteName);
							dmUtilities.theGame.SpawnParticle(m_spriteToFlash, t.Location, 5, 2.0f, false, .99f, ParticleEndCondition.PEC_Lifespan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a poison damage-over-time effect to the creature at endLoc. Its recurring damage is
        /// replaced with one poison entry worth a fifth of the caster's magic score.
        /// </summary>
        public object dmscript_meteor_gas_damage(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = null;
            dmDungeonLevel level = null;
            WorldTile casterTile = null;
            dmCreature caster = null;
			dmCreature target = null;
            // The lookup's return value is not checked. Only a missing target stops the script.
            GetGameLevelCasterAndTarget(ref game, ref level, ref casterTile, ref caster, ref target, invoker, endLoc);

			if (target == null)
				return null;
		
			dmStatusEffect gasDOT = target.AddNewStatusEffect("poison_gas_dot", caster);
			if (gasDOT != null)
			{
				// The effect's default recurring damage is cleared before the single poison entry
				// is added. A magic score of 60 gives "poison,12".
				gasDOT.RecurringDamage.Clear();
                int iDamage = 0;
                iDamage += (int)caster.DetermineMagicScore();
                iDamage /= 5;

                gasDOT.RecurringDamage.Add(new dmDamageModifier("poison," + iDamage.ToString()));
			}

            bScriptSucceeded = true;
            return null;
        }
        #endregion
        //end scripts

    }
}
