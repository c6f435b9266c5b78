/*
 * Collects everything one attack will do and applies it in a single DeliverPayload call: damage to
 * both sides, log messages, status effects, special powers, follow-up scripts, shake and juggle
 * amounts, and an impact emitter. Callers fill the public fields and call the Set/Add methods
 * first, and those methods also record the attacker. DeliverPayload has three ways out. A
 * script-only payload runs its named dmSpecialPower method and stops. A launch-only power payload
 * stops after the power fires. Otherwise the hit is resolved against the defender in a fixed
 * order: procs, damage, floating text, shakes, effects, then cosmetic splatter.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmAttackRecord
	{
		/// <summary>
		/// Set only by SetPayloadToLaunchScriptAndNothingElse; when true, DeliverPayload skips
		/// every other step, including the log messages.
		/// </summary>
		bool bShouldFireScriptOnImpact;
		/// <summary>
		/// Name of a public dmSpecialPower method, found by reflection and invoked with the
		/// attacker and the start and end locations.
		/// </summary>
		string script_strScriptToLaunch;
		LocValue script_startLoc;
		LocValue script_endLoc;
		/// <summary>
		/// Archetype names and ready-made instances, both added to the defender only if it survives
		/// the hit.
		/// </summary>
		List<string> strEffectArchetypeToApplyOnHit = new List<string>();
		List<dmStatusEffect> effectToApplyOnHit = new List<dmStatusEffect>();
		public dmActor attackerActor;
		public dmActor defenderActor;
		public List<DamageData> damageToAttacker;
		public List<DamageData> damageToDefender;
		public DamageTypes attackType;
		List<string> strMessagesToDisplay;
		List<string> strVerboseMessagesToDisplay;
		public bool bWasCriticalHit;
		public dmWeapon attackerWeapon;
		dmSpecialPower powerToLaunchOnDelivery;
		dmSpecialPower powerToUseOnTarget;
		public bool bMustHitToDeliverPower;
		/// <summary>
		/// Compared against hit, armor, dodge, parry and block to gate procs, powers, effects and
		/// the symbol shown over the defender.
		/// </summary>
		public PayloadHitResult hitResult;

		LocValue locationToLaunchPower;
		LocValue locationToEndPower;
		bool bLaunchPowerOnDelivery;
		/// <summary>
		/// True from the constructor, so SetImpactPowerToUseOnTargets alone makes delivery stop
		/// after the power; only SetImpactPowerToLaunch with bDeliverHitAsWell clears it.
		/// </summary>
		bool bOnlyLaunchPowerDontDeliverHit;

		string strImpactEmitter;
		Vector2 vImpactEmitterLocation;


		/// <summary>
		/// Built up by adding each DamageData amount during DeliverPayload; it is never reset here.
		/// </summary>
		public int iFinalHPLossToDefender;
		public int iFinalHPLossToAttacker;
		public bool bSilent;
		public string strFxToPlay;
		/// <summary>
		/// Names may omit the "dmscript_" prefix; DeliverPayload adds it before the reflection
		/// lookup.
		/// </summary>
		public List<string> strScriptsToExecuteAtferDelivery;
		public float fDefenderShake;
		public float fAttackerShake;
		/// <summary>
		/// Zero means no juggle; any other value, including a negative one, is passed to JuggleMe.
		/// </summary>
		public float fJuggleImpetus;
		public dmConsumable consumableToUseOnDefender;

		public dmAttackRecord()
		{
			strMessagesToDisplay = new List<string>();
			strVerboseMessagesToDisplay = new List<string>();
			damageToAttacker = new List<DamageData>();
			damageToDefender = new List<DamageData>();
			strScriptsToExecuteAtferDelivery = new List<string>();
			bOnlyLaunchPowerDontDeliverHit = true;
		}

		public void AddDisplayString(string str)
		{
			strMessagesToDisplay.Add(str);
		}

		public void AddVerboseDisplayString(string str)
		{
			strVerboseMessagesToDisplay.Add(str);
		}

		/// <summary>
		/// Turns the record into a script trigger: DeliverPayload invokes the named method and does
		/// nothing else.
		/// </summary>
		public void SetPayloadToLaunchScriptAndNothingElse(dmActor attacker, 
			LocValue startLoc, LocValue endLoc, string strScriptName)
		{
			bShouldFireScriptOnImpact = true;
			attackerActor = attacker;
			this.script_endLoc = endLoc;
			this.script_startLoc = startLoc;
			this.script_strScriptToLaunch = strScriptName;
		}

		public void SetImpactEmitter(string strEmitter, LocValue impactEmitterEndLocation)
		{
			this.strImpactEmitter = strEmitter;
			vImpactEmitterLocation = (Vector2)impactEmitterEndLocation;
		}

		public void SetImpactPowerToLaunch(dmSpecialPower power, dmActor _attacker, 
			LocValue launchLocation, LocValue endLocation, bool bDeliverHitAsWell)
		{
			attackerActor = _attacker;
			locationToEndPower = endLocation;
			locationToLaunchPower = launchLocation;
			powerToLaunchOnDelivery = power;
			bLaunchPowerOnDelivery = true;
			bOnlyLaunchPowerDontDeliverHit = !bDeliverHitAsWell;
		}

		

		public void SetImpactPowerToUseOnTargets(dmSpecialPower power, dmActor _attacker)
		{
			this.attackerActor = _attacker;
			powerToUseOnTarget = power;
			bLaunchPowerOnDelivery = true;
		}

        public void AddStatusEffectToApplyOnHit(string effect, dmActor _attacker)
		{
			this.attackerActor = _attacker;
			strEffectArchetypeToApplyOnHit.Add(effect);
		}

        public void AddStatusEffectToApplyOnHit(dmStatusEffect effect, dmActor _attacker)
        {
            this.attackerActor = _attacker;
            effectToApplyOnHit.Add(effect);
        }

        /// <summary>
        /// Returns false only when a hit has to be resolved but there is no defender; every other
        /// path returns true, even when a named script isn't found.
        /// </summary>
        public bool DeliverPayload(dmGame theGame)
		{
			if(bShouldFireScriptOnImpact)
			{
				object[] oargs = new object[3];
				oargs[0] = attackerActor;
				oargs[1] = script_startLoc;
				oargs[2] = script_endLoc;
				// If no public method has this name, GetMethod yields null and nothing runs.
				System.Reflection.MethodInfo playScript = typeof(dmSpecialPower).GetMethod(script_strScriptToLaunch);
				if (playScript != null)
				{
					dmSpecialPower power = new dmSpecialPower();
					playScript.Invoke(power, oargs);
				}
				return true;
			}
			// bSilent suppresses only the log lines; normal messages are logged before verbose
			// ones.
			if (!bSilent)
			{
				foreach (string str in strMessagesToDisplay)
				{
					theGame.AddStringToLog(str, null, false);
				}
				foreach (string str in strVerboseMessagesToDisplay)
				{
					theGame.AddStringToLog(str, null, true);
				}
			}

			if (bLaunchPowerOnDelivery)
			{
				DeliverSpecialPowerPayload(theGame);
				if(bOnlyLaunchPowerDontDeliverHit)
				{
					return true;
				}
			}

			// A missing defender still allows the messages and launched power above to happen
			// before this exit.
			if (defenderActor == null)
			{
				return false;
			}

			if (consumableToUseOnDefender != null)
			{
				if (defenderActor is dmCreature)
				{
					dmCreature defDisc = (dmCreature)defenderActor;
					
					defDisc.UseConsumable(consumableToUseOnDefender, theGame, true);
				}
			}
			Color normalDamageColor;
			// Damage numbers show red when the hero is the one being hit.
			normalDamageColor = defenderActor == theGame.dungeonMans ? Color.Red : Microsoft.Xna.Framework.Color.White;
			if (strFxToPlay != null)
			{
				dmAudio.PlayParticleFX(strFxToPlay);
			}

            // The summed incoming damage is stored on the defender before the scripts and procs
            // run, so they can read it as a script variable.
            int iDamageToIncoming = 0;
            foreach (DamageData dd in damageToDefender)
            {
                iDamageToIncoming += dd.iAmountOfDamage;
            }
            defenderActor.SetScriptVar_Int("predicted_damage_from_current_attack", iDamageToIncoming, dmScriptVar.EVarFlags_Action.action_none);

            if (this.strScriptsToExecuteAtferDelivery != null)
            {
				if (!bMustHitToDeliverPower || hitResult == PayloadHitResult.hit)
				{
					foreach (string str in this.strScriptsToExecuteAtferDelivery)
					{
						string scrstr = str;
						if (!scrstr.StartsWith("dmscript_"))
						{
							scrstr = "dmscript_" + scrstr;
						}
						object[] oargs2 = new object[3];
						// These casts need each actor to be a dmCreature or null.
						oargs2[0] = (dmCreature)this.attackerActor;
						oargs2[1] = (dmCreature)this.defenderActor;
						oargs2[2] = this;
						System.Reflection.MethodInfo execScript = typeof(dmSpecialPower).GetMethod(scrstr);
						if (execScript != null)
						{
							dmSpecialPower obj = new dmSpecialPower();
							execScript.Invoke(obj, oargs2);
						}
					}
				}
            }
			
			dmCreature attackerCreature = this.attackerActor as dmCreature;
            dmCreature defenderCreature = this.defenderActor as dmCreature;
            if ((attackerCreature != null) && (defenderCreature != null))
            {
				// Procs fire only on a clean hit or a hit absorbed by armor, never on dodge, parry
				// or block.
				if(hitResult == PayloadHitResult.hit || hitResult == PayloadHitResult.armor)
				{
					foreach (Proc label in attackerCreature.GetProcsOnSuccessfulHit(this.attackerWeapon))
					{
						// Example: fChanceToProc 0.25 gives a threshold of 0.75, so only rolls
						// above 0.75 fire the proc.
						float fProcThreshold = 1f - label.fChanceToProc;
						if (dmUtilities.RandomDouble() > fProcThreshold)
						{
							dmUtilities.FireProc(label, attackerCreature, defenderCreature, this.attackerWeapon, this);
						}
					}

					foreach (Proc label2 in defenderCreature.GetProcsOnTakeDamage())
					{
						float fProcThreshold = 1f - label2.fChanceToProc;
						if (dmUtilities.RandomDouble() > fProcThreshold)
						{
							dmUtilities.FireProc(label2, attackerCreature, defenderCreature, this.attackerWeapon, this);
						}
					}
				}
                
            }

			dmFloatingText floatingText = null;

			// The full amount is added to the total even after health reaches zero; TakeDamage
			// runs only while health is positive. Entries of 5 and 7 against 4 HP display 12, but
			// only the first entry is applied.
			foreach (DamageData dd in this.damageToDefender)
			{
				this.iFinalHPLossToDefender += dd.iAmountOfDamage;
				if (this.defenderActor.health > 0)
				{
					this.defenderActor.TakeDamage(dd, this.attackerActor);
				}
			}

			string str2 = this.iFinalHPLossToDefender.ToString();
			if (bWasCriticalHit)
			{
				// A critical hit shakes the camera only if the hero is the target or the target
				// just died.
				if (this.defenderActor is dmHero || this.defenderActor.bKilledAndNeedToHandleDeadEvent)
				{
					theGame.camShakeTime += 300.0;
				}
				if (this.attackerActor is dmMonster)
				{
					normalDamageColor = Color.LightYellow;
				}
				floatingText = theGame.CreateFloatingText(str2, true, normalDamageColor, (Vector2)this.defenderActor.Location, 1.2f, 16);
				dmAudio.PlayFX("weapon_critical", 0f);
			}
			else
			{
				// Each non-critical outcome picks its own symbol string; a plain hit leaves it
				// empty and shows only the number.
				string strTemp = "";
				if (this.hitResult == PayloadHitResult.dodge)
				{
					strTemp = "^A1";
				}
				else if (this.hitResult == PayloadHitResult.parry)
				{
					strTemp = "^A2";
					normalDamageColor = Color.OrangeRed;
				}
				else if (this.hitResult == PayloadHitResult.block)
				{
					strTemp = "^A3";
					normalDamageColor = Color.IndianRed;
				}
				else if (this.hitResult == PayloadHitResult.armor)
				{
					// Armor picks one of three symbols at random: 3 plus a 1d3 roll, so suffix 4
					// to 6.
					strTemp = "^A" + (3+dmUtilities.RollDice("1d3"));
				}
				if(strTemp != "")
				{
					floatingText = theGame.CreateFloatingText(strTemp, false, normalDamageColor, (Vector2)this.defenderActor.Location, 1.2f, 0);
				}

				// A zero-damage result shows no number, only the symbol, if there is one.
				if(str2 != "0")
				{
					floatingText = theGame.CreateFloatingText(str2, false, normalDamageColor, (Vector2)this.defenderActor.Location, 1.2f, 64);
					
				}
				if(floatingText != null)
				{
					floatingText.bUseDropShadow = false;
				}
			}
			// Dodge and armor text is flagged as a symbol; every other outcome gets a drop shadow,
			// which overrides the false set just above.
			if (floatingText != null)
			{
				if (this.hitResult != PayloadHitResult.dodge && this.hitResult != PayloadHitResult.armor)
				{
					floatingText.bUseDropShadow = true;
				}
				else
				{
					floatingText.bIsSymbol = true;
				}
			}
			

			if (this.fDefenderShake > 0f)
			{
				this.defenderActor.fActorShake += this.fDefenderShake;
			}
			if (this.fAttackerShake > 0f)
			{
				this.attackerActor.fActorShake += this.fAttackerShake;
			}
			if (this.fJuggleImpetus != 0f)
			{
				this.defenderActor.JuggleMe(this.fJuggleImpetus);
			}
			if ((attackerCreature != null) && (defenderCreature != null))
			{
				attackerCreature.DirtyBattleCache();
				defenderCreature.DirtyBattleCache();
				attackerCreature.ApplyOnHitEffects(defenderCreature, attackerWeapon, this.iFinalHPLossToDefender);
				// If the target already died, the power gets its kill callback; otherwise it is
				// executed from the attacker toward the defender.
				if (this.powerToUseOnTarget != null)
				{
					if (defenderCreature.bKilledAndNeedToHandleDeadEvent)
					{
						this.powerToUseOnTarget.OnPowerTargetKilled(attackerCreature, defenderCreature);
					}
					else
					{
						this.powerToUseOnTarget.ExecuteSpecialPower(attackerCreature, attackerCreature.Location, this.defenderActor.Location, theGame);
					}
				}


				if (!defenderCreature.bKilledAndNeedToHandleDeadEvent)
				{
					if(!bMustHitToDeliverPower || hitResult == PayloadHitResult.hit)
					{
						foreach (string str in this.strEffectArchetypeToApplyOnHit)
						{
							defenderCreature.AddNewStatusEffect(str, attackerCreature);
						}

						foreach (dmStatusEffect eff in this.effectToApplyOnHit)
						{
							defenderCreature.AddNewStatusEffect(eff, attackerCreature);
						}
					}

				}
				// A kill grants tempo only with a weapon that is neither ranged nor a wizard
				// staff.
				if (defenderCreature.bKilledAndNeedToHandleDeadEvent)
				{
					if (attackerWeapon != null)
					{
						if (!(attackerWeapon is dmRangedWeapon) && !(attackerWeapon is dmWizardStaff))
						{
							attackerCreature.ActivateTempo();
						}
					}
				}
			}
			// Reflected damage uses the value returned by TakeDamage, unlike the defender total,
			// which uses the listed amounts.
			foreach (DamageData dd in this.damageToAttacker)
			{
				this.iFinalHPLossToAttacker += this.attackerActor.TakeDamage(dd, this.defenderActor);
			}

			if (this.defenderActor is dmCreature)
			{
				// Chooses between two blood decals with roughly even odds.
				string strDecal = (dmUtilities.RandomInt() % 10) >= 5 ? "decal_blood_1" : "decal_blood_2";
				dmSprite spl = theGame.theRenderer.GetSpriteByName(strDecal);
				spl.iXVariance = dmUtilities.RandomInt() % spl.iXVariance;
				Vector2 vSplatterXY = (Vector2)this.defenderActor.Location;
				// RandomDouble() * 2 - 1 moves each axis by up to one unit either way for a roll
				// in [0, 1).
				vSplatterXY.X += (float)(dmUtilities.RandomDouble() * 2) - 1;
				vSplatterXY.Y += (float)(dmUtilities.RandomDouble() * 2) - 1;
				if(theGame.theCurrentLevel.GetTile((LocValue)vSplatterXY)!=null && theGame.theCurrentLevel.GetTile((LocValue)vSplatterXY).IsWall())

				theGame.SpawnParticle(spl, vSplatterXY, 30f, 27f, false, 0.9f);


			}
			
			if(!string.IsNullOrEmpty(strImpactEmitter))
			{
				 theGame.SpawnEmitterFromArchetype(strImpactEmitter).SetExactLocation(vImpactEmitterLocation);
			}
			return true;
		}

		/// <summary>
		/// Fires the launched power and/or the on-target power, skipped entirely when a hit is
		/// required and the result was anything but hit.
		/// </summary>
		void DeliverSpecialPowerPayload(dmGame theGame)
		{
			if(bMustHitToDeliverPower && hitResult != PayloadHitResult.hit)
			{
				return;
			}

			if (this.powerToLaunchOnDelivery != null)
			{
				this.powerToLaunchOnDelivery.LaunchSpecialPower(this.attackerActor, this.locationToLaunchPower, this.locationToEndPower, theGame);
			}
			if (this.powerToUseOnTarget != null)
			{
				this.powerToUseOnTarget.ReleasePayloadOnTargets(this.attackerActor, locationToEndPower);
			}
		}
	}
}
