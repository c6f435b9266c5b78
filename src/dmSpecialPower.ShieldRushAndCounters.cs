/*
 * Scripted special powers used in combat: buff stripping, the high guard block buff, shield rush
 * and its rush-and-toss variant, two counterattack reactions, ranged deflection, a buff-stripping
 * shout, the two-phase hammer and anvil dash, and the Anavrin wield effect. Each script reports
 * its outcome through the shared bScriptSucceeded field, and several of them temporarily change
 * this instance's fHitMod and fDamageMod. Shield rush movement and the hit itself live in
 * DoShieldRush, which returns false when its caller should stop. Dash particles carry follow-up
 * work by naming a script to run when they end. Hammer and anvil runs once to dash and is then
 * re-entered through reflection to finish the strike.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace DungeonMans
{
	/// <summary>
	/// Special powers are unique actions that can be taken in combat instead
	/// of attacking or spellcasting. Custom scrips can be called. They look like
	/// spells in that they have target areas that get highlighted.
	///
	/// It is important to note that dmSpecialPower is inherited from dmGeneratorData.
	/// That's one reason why there are so many variables that it doesn't seem to be using.
	///
	/// There are a few cheesy special powers in this file, if you cared to look... They are linked
	/// to a unique scripted function for that special power. In theory, that stuff should just
	/// be in the dmScriptedFunc.cs file, but in a pinch, you can do it here, since all empowered scripts
	/// come from dmGenerator.
	/// </summary>
	public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
	{
		bool bNeedsTargets = true;

		/// <summary>
		/// Non-boss victims have their cooldowns pushed back by iRoundsToAddle. Boss monsters
		/// resist that and instead get a one-round off-balance effect. In both cases every
		/// beneficial effect is then stripped, along with any effect whose archetype name contains
		/// "shield".
		/// </summary>
		public void AddleAndStripBuffs( dmCreature attacker, dmCreature victim, int iRoundsToAddle )
		{
			bool bShieldResist = false;
			dmMonster mon = victim as dmMonster;
			if ( mon != null && mon.bIsBossMonster )
			{
				bShieldResist = true;
			}

			if ( bShieldResist == false )
			{
				victim.PushbackCooldowns( iRoundsToAddle );
			}
			else
			{
				dmStatusEffect offBalance = victim.AddNewStatusEffect( "shield_rush_off_balance", attacker );
				// iDurationRemaining is set to 100 times iDuration, which is the same ratio every
				// effect in this file uses.
				offBalance.iDuration = 1;
				offBalance.iDurationRemaining = 100;
				dmUtilities.theGame.AddStringToLog("^3" + victim.Name + "^7 is thrown off balance, weakening [his] attacks for one round!", victim, false );
				victim.PushbackCooldowns( 0 ); //0 won't push back the effect we just added
			}

			// Matches are gathered first and removed afterwards, so victim.statusEffects is not
			// changed while the foreach is still enumerating it.
			List<dmStatusEffect> removeTheseBuffs = new List<dmStatusEffect>();
			foreach ( dmStatusEffect buff in victim.statusEffects )
			{
				if ( buff.IsBeneficial() )
				{
					removeTheseBuffs.Add( buff );
				}
				else if ( buff.ArchetypeName.Contains( "shield" ) ) //shield up needs to be removed, obviously
				{
					removeTheseBuffs.Add( buff );
				}
			}

			foreach ( dmStatusEffect rb in removeTheseBuffs )
			{
				victim.RemoveStatusEffect( rb );
			}
		}

		/// <summary>
		/// Adds a high guard block effect to the caster and raises its block change, when needed,
		/// so that the total block reaches a floor. Retired dungeonmans monsters only use it while
		/// their most interesting nearby actor is a monster and they carry neither high guard
		/// effect. Those early returns leave bScriptSucceeded false.
		/// </summary>
		public object dmscript_hero_high_guard( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			bScriptSucceeded = false;
			dmGame game = dmUtilities.theGame;
			dmCreature caster = invoker as dmCreature;
			if ( caster == null )
			{
				return null;
			}

			//anything we do here is handled by the creature, to keep special power code
			//from being convoluted, and repetitive. So, only make a special power if you need it to do something really novel.
			//your creature will query the list of special powers when it is its turn, and see if there is a list of
			//conditions that need to be met to execute the power.

			if ( caster is dmRetiredDungeonmansMonster )
			{
				dmRetiredDungeonmansMonster retired = caster as dmRetiredDungeonmansMonster;
				if ( retired.mostInterestingNearbyActor == null || !( retired.mostInterestingNearbyActor is dmMonster ) )
				{
					return null;
				}
				if ( retired.HasStatusEffect( "fighter_high_guard_shield_master" ) || retired.HasStatusEffect( "fighter_high_guard" ) )
				{
					return null;
				}
			}

			string strEffect = "";
			int iMinBlock = 30;
			// When bit 13 of proficientEquippableTypes is set, the shield master variant is used
			// and the block floor rises from 30 to 40.
			if ( ( caster.proficientEquippableTypes & ( 1UL << 13 ) ) != 0 )
			{
				strEffect = "fighter_high_guard_shield_master";
				iMinBlock = 40;
			}
			else
			{
				strEffect = "fighter_high_guard";
			}

			// The effect is spawned from its archetype before it is added, so that fChangeBlock
			// can still be adjusted against this caster's current block.
			dmStatusEffect sHighGuard = game.SpawnStatusEffectFromArchetype( strEffect );
			int iBlockWithoutHighGuard = caster.GetBattleData().iBlock;
			// Example: a base block of 20 and an fChangeBlock of 0.25 give 20 + 5 = 25, which is
			// below 30. fChangeBlock is then replaced with (30 - 20) / 20 = 0.5, giving exactly
			// 30. The int cast truncates the bonus before the comparison.
			if ( iBlockWithoutHighGuard + ( int )( iBlockWithoutHighGuard * sHighGuard.fChangeBlock ) < iMinBlock )
			{
				float fModInNeeded = ( float )( iMinBlock - iBlockWithoutHighGuard ) / ( float )iBlockWithoutHighGuard;
				sHighGuard.fChangeBlock = fModInNeeded;
			}
			caster.AddNewStatusEffect( sHighGuard, caster );

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Shared body of the shield rush powers. It returns false, meaning the caller should stop,
		/// when there is no level, no invoker, no damageable actor at endLoc, a pet-bird rush would
		/// hit the hero, or nothing blocked the line. Otherwise it dashes to the first blocker and,
		/// if that tile is not a wall, attacks a creature there and applies stun or off-balance. It
		/// then returns true and reports the target, the blocker tile and the dash particle.
		/// </summary>
		bool DoShieldRush( dmActor invoker, LocValue startLoc, LocValue endLoc, bool bIgnoreHeroAndAllies, out dmCreature targetCreature, out LocValue rushBlockerLoc, out dmParticleEffect dashParticle )
		{
			targetCreature = null;
			// (-1, -1) is the invalid location, so rushBlockerLoc.IsValid() stays false unless the
			// line movement finds a blocker.
			rushBlockerLoc = new LocValue( -1, -1 );
			dashParticle = null;

			dmGame game = dmUtilities.theGame;
			if ( game.theCurrentLevel == null )
			{
				//contingency when cast beyond a dungeon level. Currently used by song and dance.
				bScriptSucceeded = true;
				return false;
			}
			if ( invoker == null )
			{
				bScriptSucceeded = true;
				return false;
			}
			WorldTile targetTile = dmUtilities.theGame.theCurrentLevel.GetTile( endLoc );
			// Only this check sets bScriptSucceeded to false. The other early exits count as
			// success.
			if ( targetTile == null || targetTile.GetActorThatCanBeDamagedFromContainsObjects() == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			// stopLocation is the tile where the rusher ends up, and rushBlockerLoc is set to the
			// tile that stopped the line, if there is one.
			LocValue stopLocation = game.theCurrentLevel.GetLineMovementBetween( startLoc, endLoc, out rushBlockerLoc, false, true, false );
			targetTile = dmUtilities.theGame.theCurrentLevel.GetTile( stopLocation );
			// When bIgnoreHeroAndAllies is set and the hero's tile is the blocker, the rush is
			// abandoned before any movement or effect.
			if ( bIgnoreHeroAndAllies && rushBlockerLoc == game.dungeonMans.Location )
			{
				return false;
			}
			// The dash runs at speed 16 toward the stop tile. The returned particle may be null,
			// and the attack code below handles both cases.
			dashParticle = dmUtilities.CreatureSpecialMovement( invoker, targetTile, 16, dmUtilities.theGame, SpecialMovementType.Dash, true, false, invoker, false );

			dmCreature creature = invoker is dmCreature ? ( dmCreature )invoker : null;

			// The dash sound only plays when the rusher travels more than one tile.
			if ( stopLocation.FlatTileDistanceFrom( startLoc ) > 1 )
			{
				dmAudio.PlayFX( "shield_rush_dash", 0.0f );
			}

			// The dash has already started at this point, so a rush with no blocker still moves
			// the invoker before it returns false.
			if ( rushBlockerLoc.IsValid() == false )
			{
				game.ConsoleWarning( "dmscript_shieldrush didn't hit any targets" );
				bScriptSucceeded = true;
				return false;
			}
			// The rusher turns to face the blocker. An equal X leaves the facing unchanged.
			if ( invoker.Location.X < rushBlockerLoc.X )
			{
				invoker.bFacingRight = true;
			}
			else if ( invoker.Location.X > rushBlockerLoc.X )
			{
				invoker.bFacingRight = false;
			}

			WorldTile tileWeWillEnd = dmUtilities.theGame.theCurrentLevel.GetTile( rushBlockerLoc );
			// A wall blocker ends the rush with no attack, but the method still returns true.
			if ( !tileWeWillEnd.IsWall() )
			{
				dmActor theMover = null;
				List<dmActor> tileOccupants = tileWeWillEnd.ContainedObjects().ConvertAll(o => (dmActor)o);
				foreach ( dmActor arc in tileOccupants )
				{
					if ( theMover == null && arc.bBlockTileEntry )
					{
						theMover = arc;
					}
					// Target choice: the first creature on the tile is taken, and each later
					// creature replaces it while the current pick is an enemy of the rusher. The
					// result is the first non-enemy creature in tile order, or the last creature
					// if all of them are enemies.
					if ( arc is dmCreature && creature != null )
					{
						dmCreature isCreature = ( dmCreature )arc;
						if ( targetCreature == null )
						{
							targetCreature = isCreature;
						}
						else if ( targetCreature.IsEnemyOf( creature.strMyAllegiance ) )
						{
							targetCreature = isCreature;
						}
					}
				}
				if ( creature != null )
				{
					dmAttackRecord ar = new dmAttackRecord();
					ar.attackerActor = creature;
					ar.defenderActor = targetCreature;
					dmWeapon useMe = null;
					// The item in equippedItems slot 7 is used as the attacking weapon when
					// present. Otherwise null is passed.
					if ( creature.equippedItems[ 7 ] != null )
					{
						useMe = ( dmWeapon )creature.equippedItems[ 7 ];
					}
					if ( targetCreature != null )
					{
						bool bEndedOnAttack = false;
						// With a dash particle, the attack record rides the particle as a payload
						// and the hit emitter plays when the particle ends, and bEndedOnAttack
						// tells the attack call so. Without a particle, the hit emitter is spawned
						// at the target right away and anchored to its consuming actor or to the
						// target itself.
						if ( dashParticle != null )
						{
							dashParticle.AddPayloadToDeliver( ar );
							dashParticle.AddEmitterOnEnd( strHitTargetEmitter, targetCreature );
							bEndedOnAttack = true;
						}
						else if ( strHitTargetEmitter != null )
						{
							dmEmitter hitEmit = game.SpawnEmitterFromArchetype( strHitTargetEmitter );
							hitEmit.Location = targetCreature.Location;
							hitEmit.endLocation = ( Vector2 )targetCreature.Location;
							if ( hitEmit.bShouldAnchorToConsumedActor )
							{
								hitEmit.SetAnchorActor( (dmActor)targetCreature.objectConsumingMe );
							}
							else if ( hitEmit.bShouldAnchorEffects )
							{
								hitEmit.SetAnchorActor( targetCreature );
							}
						}
						// The bit 13 bonus of +0.4 hit and +0.25 damage is written into this
						// instance's fields. They are restored right after the attack so the bonus
						// applies to this one attack only.
						float fOldDmgMod = fDamageMod;
						float fOldHitMod = fHitMod;
						if ( ( creature.proficientEquippableTypes & ( 1UL << 13 ) ) != 0 )
						{
							fHitMod = fHitMod + 0.4f;
							fDamageMod = fDamageMod + 0.25f;
						}

						dmUtilities.CreatureVsCreatureAttack( creature, targetCreature, ar, bEndedOnAttack, useMe, this );

						fHitMod = fOldHitMod;
						fDamageMod = fOldDmgMod;

						// When a hero rushes, a non-monster or an ordinary monster (champion tier
						// 0, not a boss) loses 100 AP and is stunned. Champions and bosses are
						// instead thrown off balance and pinned for one round. dmscript_shieldrush
						// applies its own version of this again after a true return.
						if ( creature is dmHero )
						{
							dmMonster eoText = targetCreature as dmMonster;
							if ( eoText == null || ( ( eoText.iChampionTier == 0 ) && ( eoText.bIsBossMonster == false ) ) )
							{
								targetCreature.iCurrentAP = -100;
								game.AddStringToLog( "^3" + targetCreature.Name + "^7 is stunned for one round!" );
							}
							else
							{
								dmStatusEffect offBalance = targetCreature.AddNewStatusEffect( "shield_rush_off_balance", creature );
								if ( offBalance != null )
								{
									offBalance.iDuration = 1;
									offBalance.iDurationRemaining = 100;
									game.AddStringToLog( "^3" + targetCreature.Name + "^7 is thrown off balance, weakening [his] attacks for one round!", targetCreature );
									targetCreature.PushbackCooldowns( 0 ); //0 won't push back the effect we just added
								}
								dmStatusEffect pinned = targetCreature.AddNewStatusEffect( "pinned_by_hero", creature );
								if ( pinned != null )
								{
									pinned.iDuration = 1;
									pinned.iDurationRemaining = 100;
								}
							}
						}
					}

					// Adjacent non-boss monsters that are enemies of the rusher and within line of
					// sight of the blocker tile get their cooldowns pushed back 3 rounds. This
					// happens even when no target creature was found.
					if ( creature is dmHero )
					{
						List<dmCreature> creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( rushBlockerLoc, 1 );
						if ( creaturesInLOS != null )
						{
							foreach ( dmCreature enemy in creaturesInLOS )
							{
								dmMonster isMonst = enemy as dmMonster;
								if ( isMonst != null && isMonst.bIsBossMonster == false )
								{
									if ( creature.IsEnemyOf( enemy.strMyAllegiance ) )
									{
										isMonst.PushbackCooldowns( 3 );
									}
								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Pet birds rush with bIgnoreHeroAndAllies set, so they never slam the hero. After a
		/// successful rush, heroes stun or unbalance the target and addle nearby monsters.
		/// Gatekeeper and golem rushers regain AP and reset their knockback power. Other rushers
		/// that have a ragdoll toss power regain AP and reset that power.
		/// </summary>
		public object dmscript_shieldrush( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			bool bIgnoreHeroAndAllies = false;
			if ( invoker is dmPetBird )
			{
				bIgnoreHeroAndAllies = true;
			}
			dmCreature targetCreature;
			LocValue rushBlockerLoc;
			dmParticleEffect dashParticle;
			// Any false return counts as success here, which replaces the false that DoShieldRush
			// sets for an empty target tile.
			if ( DoShieldRush( invoker, startLoc, endLoc, bIgnoreHeroAndAllies, out targetCreature, out rushBlockerLoc, out dashParticle ) == false )
			{
				bScriptSucceeded = true;
				return null;
			}

			dmCreature creature = invoker as dmCreature;
			dmGame game = dmUtilities.theGame;

			if ( creature is dmHero )
			{
				dmMonster eoText = targetCreature as dmMonster;
				// Only monsters are affected here. A null or non-monster target falls through both
				// branches.
				if ( eoText != null && ( eoText.iChampionTier == 0 ) && ( eoText.bIsBossMonster == false ) )
				{
					targetCreature.iCurrentAP = -100;
					game.AddStringToLog( "^3" + targetCreature.Name + "^7 is stunned for one round!" );
				}
				else if ( eoText != null )
				{
					dmStatusEffect offBalance = targetCreature.AddNewStatusEffect( "shield_rush_off_balance", creature );
					if ( offBalance != null )
					{
						offBalance.iDuration = 1;
						offBalance.iDurationRemaining = 100;
						game.AddStringToLog( "^3" + targetCreature.Name + "^7 is thrown off balance, weakening [his] attacks for one round!", targetCreature );
						targetCreature.PushbackCooldowns( 0 ); //0 won't push back the effect we just added
					}
					dmStatusEffect pinned = targetCreature.AddNewStatusEffect( "pinned_by_hero", creature );
					if ( pinned != null )
					{
						pinned.iDuration = 1;
						pinned.iDurationRemaining = 100;
					}
				}
			}

			//nearby creatures get off balance after the hero shield slams:
			if ( creature is dmHero )
			{
				List<dmCreature> creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( rushBlockerLoc, 1 );
				if ( creaturesInLOS != null )
				{
					foreach ( dmCreature enemy in creaturesInLOS )
					{
						dmMonster isMonst = enemy as dmMonster;
						if ( isMonst != null && isMonst.bIsBossMonster == false )
						{
							if ( creature.IsEnemyOf( enemy.strMyAllegiance ) )
							{
								isMonst.PushbackCooldowns( 3 );
							}
						}
					}
				}
			}
			else if ( creature.ArchetypeName == "gatekeeper_gurlak" || creature.ArchetypeName.Contains( "golem" ) ) //this is hacky but I don't give a shit
			{
				// Giving back 100 AP and zeroing the cooldown of sp_bull_rush_knockback lets that
				// power follow the rush.
				creature.iCurrentAP = creature.iCurrentAP + 100;
				foreach ( dmSpecialPower sp in creature.specialPowers )
				{
					if ( sp.ArchetypeName == "sp_bull_rush_knockback" )
					{
						sp.iCooldownRounds = 0;
					}
				}
			}
			else
			{
				// The 100 AP is added once for each sp_ragdoll_toss power found.
				foreach ( dmSpecialPower sp in creature.specialPowers )
				{
					if ( sp.ArchetypeName == "sp_ragdoll_toss" )
					{
						creature.iCurrentAP = creature.iCurrentAP + 100;
						sp.iCooldownRounds = 0;
					}
				}
			}

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Same rush as dmscript_shieldrush, but it always ignores the hero. When a target is hit
		/// and a dash particle exists, the toss is deferred to the end of the particle. The script
		/// name given there matches dmscript_toss_behind_after_particle without its prefix. With no
		/// particle, the toss runs immediately with the original locations.
		/// </summary>
		public object dmscript_rushandtoss( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmCreature targetCreature;
			LocValue rushBlockerLoc;
			dmParticleEffect dashParticle;
			if ( DoShieldRush( invoker, startLoc, endLoc, true, out targetCreature, out rushBlockerLoc, out dashParticle ) == false )
			{
				bScriptSucceeded = true;
				return null;
			}

			if ( targetCreature != null )
			{
				if ( dashParticle != null )
				{
					dashParticle.script_runOnEnd = "toss_behind_after_particle";
					dashParticle.script_actorInvoker = invoker;
					dashParticle.script_actorTarget = targetCreature;
				}
				else
				{
					return dmscript_toss_behind( invoker, startLoc, endLoc );
				}
			}

			return true;
		}

		/// <summary>
		/// Particle-end callback. It passes the tosser's current location, which is where the dash
		/// left it, and the tossee's location instead of the original cast locations.
		/// </summary>
		public object dmscript_toss_behind_after_particle( dmActor tosser, dmActor tossee, dmParticleEffect particleEffect )
		{
			return dmscript_toss_behind( tosser, tosser.Location, tossee.Location );
		}

		/// <summary>
		/// Particle-end callback that removes the first actor from the game. The other two
		/// arguments are ignored.
		/// </summary>
		public object dmscript_remove_mover_from_game( dmActor removeMe, dmActor maybeNull, dmParticleEffect particleEffect )
		{
			removeMe.RemoveMeFromGame( dmUtilities.theGame );
			return true;
		}

		/// <summary>
		/// Runs when the defender is attacked. It gives up, still as a success, if the defender is
		/// being juggled, the attack is not melee, the predicted damage would kill the defender,
		/// this attacker is already being countered this turn, or the defender is tired. Otherwise
		/// it queues a delayed attack back at the attacker.
		/// </summary>
		public object dmscript_counterattack( dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord )
		{
			dmGame game = dmUtilities.theGame;

			if ( defender.juggle_bJuggleEngaged )
			{
				bScriptSucceeded = true;
				return null;
			}

			if ( ( attackRecord.attackType & DamageTypes.DMG_MELEE ) == 0 )
			{
				bScriptSucceeded = true;
				return null;
			}

			int iDamagetoBeDealt = defender.GetScriptVar_Int( "predicted_damage_from_current_attack" );
			// Example: health 10 and a predicted 10 leave 0, so there is no counter. The predicted
			// value is read from a script variable that must already be set on the defender.
			if ( ( defender.health - iDamagetoBeDealt ) <= 0 )
			{
				//nope! we're dying
				bScriptSucceeded = true;
				return null;
			}

			if ( defender.GetScriptVar_Object( "current_counter_target" ) == attacker )
			{
				bScriptSucceeded = true;
				return null;
			}

			//dude is tired, nope!
			if ( defender.tirednessState == ETirednessState.tired )
			{
				game.AddStringToLog( "^1SLEEPY HEAD:^3 " + defender.Name + "^7 is just too ^oTired^7 to pull off a counter attack." );
				bScriptSucceeded = true;
				return null;
			}

			game.AddStringToLog( "^5Counter Attack! " + defender.Name + "^7 launches a counter attack on ^3" + attacker.Name + "^7!" );

			DisplayCounterAttackFluff( defender, attacker );

			game.PrepareDelayedAttack( defender, attacker, true, false );
			// The mark is cleared at the end of the turn and is not saved. It stops the same
			// attacker from being countered twice in one turn.
			defender.SetScriptVar_Object_WillNotSerialize( "current_counter_target", attacker, dmScriptVar.EVarFlags_Action.action_clearatendofturn );

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Callers pass the countering creature as attacker. The emitter starts half a tile above
		/// it, travels to the other creature, and suspends the game while it exists, so the song
		/// and dance plays before play continues.
		/// </summary>
		public void DisplayCounterAttackFluff( dmCreature attacker, dmCreature defender )
		{
			dmGame game = dmUtilities.theGame;

			game.StartSongAndDance( SongAndDanceType.counter_attack );
			game.sad_counter_Attacker = attacker;
			game.sad_counter_Defender = defender;

			dmEmitter songfluff = game.SpawnEmitterFromArchetype( "emitter_charge_power_drive" );
			songfluff.SetExactLocation( new Vector2( game.sad_counter_Attacker.Location.X, game.sad_counter_Attacker.Location.Y - 0.5f ) );
			songfluff.endLocation = ( Vector2 )game.sad_counter_Defender.Location;
			songfluff.bSuspendGameWhileExists = true;
		}

		/// <summary>
		/// Shield master counter. It skips the juggle, lethal-damage and once-per-target checks and
		/// refuses only when this defender is already the counterer recorded in the game's song and
		/// dance state. With a dmWeapon in slot 7 it also tries to knock the attacker one tile
		/// further away.
		/// </summary>
		public object dmscript_counterattack_shield_master( dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord )
		{
			dmGame game = dmUtilities.theGame;

			if ( ( attackRecord.attackType & DamageTypes.DMG_MELEE ) == 0 )
			{
				bScriptSucceeded = true;
				return null;
			}

			if ( game.sad_counter_Attacker == defender )
			{
				bScriptSucceeded = true;
				return null;
			}

			//dude is tired, nope!
			if ( defender.tirednessState == ETirednessState.tired )
			{
				game.AddStringToLog( "^1SLEEPY HEAD:^3 " + defender.Name + "^7 is just too ^oTired^7 to pull off a counter attack." );
				bScriptSucceeded = true;
				return null;
			}

			game.AddStringToLog( "^5Counter Attack! " + defender.Name + "^7 launches a counter attack on ^3" + attacker.Name + "^7!" );
			DisplayCounterAttackFluff( defender, attacker );
			if ( defender.equippedItems[ 7 ] != null && ( defender.equippedItems[ 7 ] is dmWeapon ) )
			{
				game.PrepareDelayedAttack( defender, attacker, true, false );

				dmCreature forceMe = attacker;

				bool bForceIt = true;

				//check if we can actually move this far:
				if ( forceMe.Location.FlatTileDistanceFrom( defender.Location ) > 1 )
				{
					//no!
					bForceIt = false;
				}
				// The knockback only happens for an adjacent, living attacker whose
				// fTooCloseDistance is not positive, and only while a level is loaded.
				if ( forceMe.health <= 0 )
				{
					bForceIt = false;
				}
				if ( forceMe.fTooCloseDistance > 0.0f )
				{
					//oop no
					bForceIt = false;
				}
				wgWorldData myLevel = game.theCurrentLevel;
				if ( myLevel == null )
				{
					bForceIt = false;
				}
				if ( bForceIt )
				{
					// The neighbour is taken from the attacker's tile, in the direction from the
					// defender to the attacker. Example: defender at (5,5) and attacker at (6,5)
					// push the attacker toward (7,5), after a one-second delay at speed 16,
					// provided that tile exists, is not clipped and is not a wall.
					CompassDirection cdToTargetTwo = dmUtilities.GetDirectionFrom( defender.Location, forceMe.Location );
					WorldTile twoTilesBack = myLevel.GetTileNeighbor( forceMe.Location, cdToTargetTwo );
					if ( twoTilesBack != null && !twoTilesBack.bClipped && !twoTilesBack.IsWall() )
					{
						game.PrepareDelayedMoveActorEvent( 1.0f, forceMe, SpecialMovementType.Knockback, 16f, twoTilesBack.Location );
					}
				}
			}
			else
			{
				game.PrepareDelayedAttack( defender, attacker, true, false );
			}

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Redirects a ranged attack. Enemies of the defender within line of sight and 10 tiles,
		/// minus inanimate objects, are each marked with a decrementing witnessed_arrow_time of
		/// 1d2+5 (6 or 7). A random one of them becomes the new target of the shooter's attack,
		/// which starts from the defender's position. The defender then jukes.
		/// </summary>
		public object dmscript_deflectrangedattack( dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord )
		{
			dmGame game = dmUtilities.theGame;

			//if it's not ranged, this is pointless. Oh well.
			if ( ( attackRecord.attackType & DamageTypes.DMG_RANGED ) == 0 )
			{
				game.AddStringToConsole( "DeflectRanged caught a melee attack, who cares." );
				bScriptSucceeded = true;
				return null;
			}

			//DO the stuff:
			List<dmCreature> witnesses = dmUtilities.GetAllCreaturesInLOSAndRange( defender.Location, 10 );

			// If no witness qualifies, the deflected shot goes back at the original attacker.
			dmCreature candidate = attacker;
			if ( witnesses != null )
			{
				witnesses.RemoveAll( tar => tar.IsEnemyOf( defender.strMyAllegiance ) == false );
				witnesses.RemoveAll( tar => tar.bInanimateObject == true );
				if ( witnesses.Count > 0 )
				{
					foreach ( dmCreature witness in witnesses )
					{
						witness.SetScriptVar_Int( "witnessed_arrow_time", dmUtilities.RollDice( "1d2+5" ), dmScriptVar.EVarFlags_Action.action_decrement );
					}
					candidate = witnesses[dmUtilities.RandomInt() % witnesses.Count];
				}
			}

			if ( candidate != null )
			{
				game.AddStringToLog( "^oArrow Time!^7 ^3" + defender.Name + "^7 deflects the attack towards ^5" + candidate.Name + "^7!" );
				dmUtilities.AttackFunction( 1, attacker, candidate, game, null, attackRecord.attackerWeapon, defender.GetWorldPosition() );
			}

			defender.Juke( 32.0f, CompassDirection.CD_MAX );

			//fin:
			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// A shout that needs at least one enemy within line of sight and 3 tiles, and fails
		/// otherwise. Each enemy in range loses its offense and defense buffs, shakes, and, if
		/// class feature bit 27 is on, takes a bleed hit. The caster's buff then lasts 2 rounds per
		/// enemy, so 3 enemies give iDuration 6 and iDurationRemaining 600.
		/// </summary>
		public object dmscript_one_stood_against_many( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame game = dmUtilities.theGame;
			if ( game.theCurrentLevel == null )
			{
				//contingency when cast beyond a dungeon level. Currently used by song and dance.
				bScriptSucceeded = true;
				return null;
			}
			if ( invoker == null )
			{
				bScriptSucceeded = true;
				return null;
			}

			// invoker must be a dmCreature, because the direct cast throws otherwise.
			dmCreature caster = ( dmCreature )invoker;
			List<dmCreature> enemies = dmUtilities.GetAllCreaturesInLOSAndRange( caster.Location, 3 );
			if ( enemies != null )
			{
				enemies.RemoveAll( tar => tar.IsEnemyOf( caster.strMyAllegiance ) == false );
			}
			if ( enemies == null || enemies.Count == 0 )
			{
				game.AddStringToLog( "^3" + caster.Name + "^7 wants to shout, but no foes are around to hear [his] cry!", caster );
				bScriptSucceeded = false;
				return false;
			}

			foreach ( dmCreature enemy in enemies )
			{
				List<dmStatusEffect> strip = new List<dmStatusEffect>();
				foreach ( dmStatusEffect effect in enemy.statusEffects )
				{
					if ( effect.effectType == StatusEffectType.BUFF_DEFENSE
						|| effect.effectType == StatusEffectType.BUFF_OFFENSE )
					{
						strip.Add( effect );
					}
				}
				foreach ( dmStatusEffect removeThisEffect in strip )
				{
					enemy.RemoveStatusEffect( removeThisEffect );
				}

				// The red power-down emitter only appears on enemies that actually lost a buff.
				if ( strip.Count > 0 )
				{
					dmEmitter emit = game.SpawnEmitterFromArchetype( "power_down_emitter" );
					emit.Location = enemy.Location;
					emit.ModifyVFXColors( Color.Red, Color.Red );
				}

				if ( ( caster.enabledClassFeatures & ( 1UL << 27 ) ) != 0 )
				{
					// The added damage string is the level, a plus sign, then the stat bonus.
					// Example: level 8 with a bonus of 3 gives "8+3". It is delivered as a
					// spell-type attack that carries a bleed modifier.
					dmDamageModifier damage = new dmDamageModifier( DamageTypes.DMG_BLEED );
					damage.strAddedDamage = caster.iLevel.ToString();
					damage.strAddedDamage = damage.strAddedDamage + "+" + caster.GetBonusStatusEffectDamageFromStats();
					dmAttackRecord ar = new dmAttackRecord();
					ar.attackerActor = caster;
					ar.defenderActor = enemy;
					dmUtilities.CreatureVsCreatureAttack( caster, enemy, ar, false, null, null, DamageTypes.DMG_SPELL, damage );
				}

				enemy.fActorShake += 0.5f;
			}

			dmStatusEffect surge = caster.AddNewStatusEffect( "one_against_many_buff", caster );
			surge.iDuration = enemies.Count * 2;
			surge.iDurationRemaining = enemies.Count * 200;
			dmUtilities.PlayShoutEffect( ( Vector2 )caster.Location );
			caster.MakeBattleCry();

			if ( ( caster.enabledClassFeatures & ( 1UL << 27 ) ) != 0 )
			{
				game.AddStringToLog( caster.Name + "'s ^3Lionsword^7 bestows upon [him] a ferocious lion's roar, shredding [his] foes!", caster );
			}

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Callback run when the first-phase dash particle ends. It finds the invoker's
		/// sp_hammer_and_anvil power (the last one, if there are several) and calls
		/// dmscript_hammer_and_anvil on that instance through reflection, with the invoker's
		/// location as both ends. That second call sees the attacker effect and performs the
		/// strike. Nothing happens if the power is missing.
		/// </summary>
		public object dmscript_hammer_and_anvil_end_dash( dmActor invoker, dmActor target, dmParticleEffect particle )
		{
			dmCreature boi = ( dmCreature )invoker;
			dmSpecialPower ruinDash = null;
			foreach ( dmSpecialPower power in boi.specialPowers )
			{
				if ( power.ArchetypeName == "sp_hammer_and_anvil" )
				{
					ruinDash = power;
				}
			}
			if ( ruinDash == null )
			{
				return null;
			}
			object[] scriptParams = new object[3];
			scriptParams[0] = boi;
			scriptParams[1] = boi.Location;
			scriptParams[2] = boi.Location;
			ruinDash.GetType().GetMethod( "dmscript_hammer_and_anvil" ).Invoke( ruinDash, scriptParams );
			return null;
		}

		/// <summary>
		/// Two phases keyed on hammer_and_anvil_attacker_effect. Without it, the caster gains it,
		/// attacks a random adjacent enemy if there is one, and dashes to endLoc. With it, the
		/// effect is removed and every adjacent enemy is struck. If a living enemy is still within
		/// 2 tiles, the cooldown resets and the battleforged effect is added.
		/// </summary>
		public object dmscript_hammer_and_anvil( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame game = dmUtilities.theGame;
			wgWorldData myWorld = game.theCurrentLevel;
			if ( myWorld == null )
			{
				bScriptSucceeded = false;
				return false;
			}
			if ( myWorld.GetTile( endLoc ) == null )
			{
				bScriptSucceeded = false;
				return false;
			}
			dmCreature caster = ( dmCreature )invoker;
			if ( caster == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature castTarget = null;
			bool bDidDash = false;
			bool bIsSplitSecret = false;
			dmStatusEffect toRemove = null;
			foreach ( dmStatusEffect effect in caster.statusEffects )
			{
				if ( effect.ArchetypeName == "hammer_and_anvil_attacker_effect" )
				{
					bDidDash = true;
					// The effect is flagged to expire and also removed after the loop, because the
					// list being enumerated can't be changed inside it.
					effect.iDurationRemaining = 0; //get it out next update
					toRemove = effect;
				}
				if ( effect.ArchetypeName == "hammer_and_anvil_battleforged" )
				{
					bIsSplitSecret = true;
				}
			}
			// This instance's damage mod persists: 0.5 once battleforged, 1.0 with
			// weapon_hammer_krandoom equipped, and 0.2 otherwise.
			if ( bIsSplitSecret )
			{
				fDamageMod = 0.500f;
				if ( caster.HasItemEquipped( "weapon_hammer_krandoom" ) )
				{
					fDamageMod = 1.0f;
				}
			}
			else
			{
				fDamageMod = 0.200f;
			}
			if ( toRemove != null )
			{
				caster.RemoveStatusEffect( toRemove );
			}

			dmWeapon useMe = ( dmWeapon )caster.GetItemForSlot( ESlot.ES_RightHand );

			if ( bDidDash == false ) //set to true above if we're in effect already
			{
				// Phase one. Enemies within 1 tile are filtered by allegiance, and one is chosen
				// at random.
				List<dmCreature> creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( caster.Location, 1 );
				creaturesInLOS.RemoveAll( p => p.IsEnemyOf( caster.strMyAllegiance ) == false );

				if ( creaturesInLOS.Count != 0 )
				{
					castTarget = creaturesInLOS[dmUtilities.RandomInt() % creaturesInLOS.Count];
				}

				caster.AddNewStatusEffect( "hammer_and_anvil_attacker_effect", caster );
				if ( castTarget != null ) //ruin dash!
				{
					dmAttackRecord ar = new dmAttackRecord();
					ar.attackerActor = caster;
					ar.defenderActor = castTarget;
					dmUtilities.CreatureVsCreatureAttack( caster, castTarget, ar, false, useMe, this );

					// The attack and the juggle happen before the dash. If no particle is created,
					// the script reports failure with those effects already applied and the
					// attacker effect still on the caster.
					dmParticleEffect dashParticle = dmUtilities.CreatureSpecialMovement( caster, myWorld.GetTile( endLoc ), 8, game, SpecialMovementType.Dash, true, true, caster, false );
					game.SpawnEmitterFromArchetype( "blunt_impact_emitter_noshake" );
					castTarget.JuggleMe( 5.0f, true ); //this technically does damage here and on the attack function we just called, but oh well
					if ( dashParticle == null )
					{
						game.AddStringToLog( "^1Whoops: Hammer and Anvil broke when trying to attack. Did you just come up some stairs recently?^7" );
						bScriptSucceeded = false;
						return false;
					}
					// The particle end re-enters through dmscript_hammer_and_anvil_end_dash, which
					// runs phase two.
					dashParticle.script_runOnEnd = "hammer_and_anvil_end_dash";
					dashParticle.script_actorInvoker = caster;
					dashParticle.script_actorTarget = caster;
					castTarget.AddNewStatusEffect( "hammer_and_anvil_victim_effect", caster );
				}
				else
				{
					// With no adjacent target the caster only dashes and no end script is
					// attached, so phase two waits for the next cast.
					dmUtilities.CreatureSpecialMovement( caster, myWorld.GetTile( endLoc ), 8, game, SpecialMovementType.Dash, true, true, caster, false );
				}
			}
			else //not exactly the opposite of above this is just "now we really attack..."
			{
				// Phase two: every adjacent enemy is attacked once with the right-hand weapon and
				// the damage mod set above.
				List<dmCreature> creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( caster.Location, 1 );
				creaturesInLOS.RemoveAll( p => p.IsEnemyOf( caster.strMyAllegiance ) == false );
				if ( creaturesInLOS.Count > 0 )
				{
					//electric explosion emitter! watch out!
					dmEmitter backup = game.SpawnEmitterFromArchetype( "powerdrive_impact_emitter" );
					backup.Location = caster.Location;
					backup.SetExactLocation( new Vector2( caster.Location.X - 0.6f, caster.Location.Y - 0.7f ) );

					dmEmitter backup2 = game.SpawnEmitterFromArchetype( "whirling_sword_emitter" );
					backup2.Location = caster.Location;
					backup2.SetAnchorActor( caster );

					foreach ( dmCreature enemy in creaturesInLOS )
					{
						if ( enemy != null ) //I've seen this bcrash when the hero is smashed right at the beginning of the game
						{
							dmAttackRecord ar = new dmAttackRecord();
							ar.attackerActor = caster;
							ar.defenderActor = enemy;
							dmUtilities.CreatureVsCreatureAttack( caster, enemy, ar, false, useMe, this );
						}
					}
				}

				// A living enemy within 2 tiles zeroes the cooldown so the power can be chained,
				// and grants battleforged once, which raises the next damage mod.
				creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( caster.Location, 2 );
				creaturesInLOS.RemoveAll( p => p.IsEnemyOf( caster.strMyAllegiance ) == false );
				creaturesInLOS.RemoveAll( p => p.health <= 0 );
				if ( creaturesInLOS.Count > 0 )
				{
					iCooldownRounds = 0;
					if ( caster.HasStatusEffect( "hammer_and_anvil_battleforged" ) == false )
					{
						caster.AddNewStatusEffect( "hammer_and_anvil_battleforged", caster );
					}
				}
			}
			bScriptSucceeded = true;
			return true;
		}

		/// <summary>
		/// bScriptSucceeded is set before the checks, so a missing level or invoker still counts as
		/// success. Otherwise it plays the shout and an emitter at startLoc, runs
		/// ExecuteSpecialPower with the same locations, and plays the sound.
		/// </summary>
		public object dmscript_wield_anavrin( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame game = dmUtilities.theGame;
			bScriptSucceeded = true;
			if ( game.theCurrentLevel == null )
			{
				//contingency when cast beyond a dungeon level. Currently used by song and dance.
				return null;
			}
			if ( invoker == null )
			{
				return null;
			}

			dmUtilities.PlayShoutEffect( ( Vector2 )invoker.Location );
			dmEmitter songfluff = game.SpawnEmitterFromArchetype( "emitter_wield_anavrin" );
			songfluff.Location = startLoc;
			ExecuteSpecialPower( invoker, startLoc, endLoc, game );
			dmAudio.PlayFX( "anavrin_rock_out", 0f );

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Allocates every collection so later code can add to them without null checks. It also
		/// gives iStoredValues ten slots, sets iKeyBind to -1, and makes powers require line of
		/// sight by default.
		/// </summary>
		public dmSpecialPower()
		{
			statusEffectsApplied = new Dictionary<string, int>();
			statusEffectsOnCaster = new List<string>();
			statusEffectDurationSpecial = new Dictionary<string, string>();
			magicDamageToDeal = new List<dmDamageModifier>();
			strTagValues = new List<string>();
			storedTileIDs = new List<int>();
			iKeyBind = -1;
			iStoredValues = new int[10];
			strTargetingReason = "";
			bRequiresLOS = true;
		}
	}
}
