/*
 * Defines a status effect that attaches to a creature, changes its stats and visuals while active,
 * and is removed again. It is configured from entity definition keys or copied from an archetype.
 * NotifyAdded then binds it to an owner and applies counters, shields, disguise, particles, log
 * text and an optional script. NotifyRemoved undoes those steps and detaches the owner. While
 * active, ActionPointsSpent counts the duration down at 100 times the definition scale and reports
 * when the effect should end, AffectDamageTaken lets an absorb shield soak damage, and
 * NotifyStacked extends a reapplied effect. Permanent effects instead change base stats once and
 * drop themselves from the owner's list inside NotifyAdded. Runtime state round-trips through the
 * save game XML before the base class writes its own data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoDor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmStatusEffect : dmPerk
    {
        /// <summary>
        /// Set by NotifyAdded and nulled again at the end of NotifyRemoved; log messages and
        /// owner-scaled bonuses only work in between.
        /// </summary>
        private dmCreature _owner;
        private dmGame _game;

        /// <summary>
        /// Of these flags only bEndlessDuration is read inside this class; the others are parsed
        /// from the definition and copied from archetypes.
        /// </summary>
        public bool
            bStackable,                    //When reapplied, stack ontop of existing one
            bPreventScienceFromMultiplyingOutput,
            bEndlessDuration,               //Last the whole turn
            bEndOnAttack,                  //When the owner attacks, this wears off
            bEndOnTakeHit,                 //When the owner takes damage, this wears off
            bEndOnArmorChange;

        /// <summary>
        /// iDuration is in definition units, while iDurationRemaining is kept at 100 times that
        /// scale and reduced by spent action points, so a duration of 3 starts at 300 remaining.
        /// </summary>
        public int 
            iDuration,                     //Duration of the effect
            iDurationRemaining;            //Will only decrement when the owner does an action.

        /// <summary>
        /// Spawned in ApplyEffectParticles and anchored to the owner; they stay alive until
        /// NotifyRemoved removes them from the game.
        /// </summary>
        public dmParticleEffect effectParticle  = null;
        public string strEffectParticleName  = null;//Particle effect to play on the owner

        public string strEmitter = null;
        public dmEmitter effectEmitter = null;
        /// <summary>
        /// Archetype name of an emitter spawned at the owner's location when removal effects play.
        /// </summary>
        public string strEmitterOnRemove      = null;

        /// <summary>
        /// Parsed from the priority key and copied from archetypes; nothing in this class orders
        /// effects by it.
        /// </summary>
        public int iPriority;


        public string
            strEffectAppliedText = "",      //Message to add to combat log when this becomes active
            strEffectContinuingText = "",   //Message to add to combat log every turn
            strEffectEndedText = "",        //Message to add to combat log when this is removed
            strEffectStackedText = "";      //Message to add to combat log when this is stacked (inherit end if its non-existent)


        /// <summary>
        /// Only used by permanent effects on a hero, which add one point to this mastery.
        /// </summary>
        public string strMasteryToIncrease = null;
        public string sfx_OnFirstApplied = null;
        public string sfx_OnTick = null;


        /// <summary>
        /// Kept as the raw lower-cased definition strings from burnmana and burnstamina; any
        /// non-empty value makes the effect count as detrimental and swappable.
        /// </summary>
        public string strManaDrainPerTurn          = null;
        public string strStaminaDrainPerTurn       = null;
        /// <summary>
        /// Parsed with GetIntValue in NotifyAdded to refill iAbsorbShieldRemaining;
        /// iAbsorbShieldMax is only set through SetNewAbsorbShieldValue.
        /// </summary>
        public string strAbsorbShield              = null;//healthpool
        public int iAbsorbShieldRemaining          = 0;
        public int iAbsorbShieldMax                = 0;
        public string strSpecialPowerPerRound      = null;

        /// <summary>
        /// Permanent effects apply their base stat changes once in NotifyAdded and then remove
        /// themselves instead of lasting.
        /// </summary>
        public bool bPermanentChange = false;

        /// <summary>
        /// Saved with the game only when non-empty.
        /// </summary>
        public string strStatusCode;
        public StatusEffectType effectType = StatusEffectType.NONE;

        /// <summary>
        /// Id of the inflicting actor, 0 when there is none; the id is what gets saved, and
        /// PostLoadCleanup resolves inflictor from it. The removal and expiry scripts pass the hero
        /// instead when it is 0.
        /// </summary>
        public int iInflictorId;

        public dmActor inflictor;

        //Script stuff
        public string strRunOnRemoveScript      = null;
        /// <summary>
        /// Script names carry a "dmscript_" prefix and must match a public method on dmSpecialPower
        /// that takes the owner and the inflictor, since they are found by reflection with
        /// GetMethod.
        /// </summary>
        public string strDurationExpiredScript  = null;
        public string strRunOnExecuteScript     = null;

        /// <summary>
        /// Set by the healthpool key; makes NotifyAdded fill the shield and lets removal report a
        /// shattered shield once it is used up.
        /// </summary>
        public bool
            bIsShieldEffect     = false;

        /// <summary>
        /// Bannered effects ignore their duration: ActionPointsSpent keeps them only while myBanner
        /// exists and covers the creature.
        /// </summary>
        public bool bNeedsBanner = false;
        public dmBattleBanner myBanner = null;
        public bool bPreventDeath = false;
        /// <summary>
        /// Set together with bPreventDeath by the deathdelay key; neither is read inside this
        /// class.
        /// </summary>
        public float fPreventDeathDelayTimer = 0;

        public bool bCausesDisguise                     = false;
        public string strDisguiseSprite           = null;
        public string strDisguiseSpriteIdleAnim   = null;
        public string overwriteRangedAttackParticle = null;



        /// <summary>
        /// Creates the script variable container here, so ScriptVars and the save methods never see
        /// null.
        /// </summary>
        public dmStatusEffect()
            : base()
        {

            strEffectAppliedText = "";
            strEffectContinuingText = "";
            strEffectEndedText = "";
            strEffectStackedText = "";
            _scriptVars = new dmScriptVarContainer();
        }

        /// <summary>
        /// Restarts the countdown at the full scaled duration; for example, iDuration 4 gives 400.
        /// </summary>
        public void ResetDuration()
        {
            iDurationRemaining = iDuration * 100;
        }


        /// <summary>
        /// Records the inflictor both as a reference and as its id (0 when null), so the link can
        /// be rebuilt after loading, then runs the owner-only overload.
        /// </summary>
        public virtual void NotifyAdded(dmCreature newOwner, dmActor _inflictor)
        {
            iInflictorId = _inflictor != null ? _inflictor.m_id : 0;
            inflictor = _inflictor;
            NotifyAdded(newOwner);
        }

        protected bool bDangerousToAttackWhileBuffIsActive;

        /// <summary>
        /// Reports the isdangeroustoattack flag from the definition.
        /// </summary>
        public bool IsDangerousToAttack()
        {
            return bDangerousToAttackWhileBuffIsActive;
        }


        /// <summary>
        /// Binds the effect to its owner and applies everything it does while active; it must run
        /// before anything that posts messages or scales bonuses by the owner.
        /// </summary>
        public virtual void NotifyAdded(dmCreature newOwner)
        {
            _owner = newOwner;
            _game = dmUtilities.theGame;

            // A creature waiting on its death event gets nothing applied, although owner and game
            // are already stored.
            if (newOwner.bKilledAndNeedToHandleDeadEvent == true) return;

            // Permanent effects apply their changes, remove themselves and skip the blindness,
            // duration, shield and visual setup below.
            if (bPermanentChange == true)
            {
                ApplyPermanentChanges();

                _owner.DirtyBattleCache();
                _owner.RequestBattleCacheRecalcIfNecessary();

                return;
            }

            if (bCausesBlindness == true)                   //Counted on the owner so that the interface can use a generic blind check rather than having to iterate all statuseffects and search for "blind"
                _owner.iBlindnessCounter++;

            // A nonzero remaining duration, such as one restored from a save, is kept. Endless
            // effects always get 100, which ActionPointsSpent never decrements. For example,
            // iDuration 5 with 0 remaining gives 500.
            if (iDurationRemaining == 0 || bEndlessDuration)
            {
                if (!bEndlessDuration)
                    iDurationRemaining = (iDuration * 100);
                else
                    iDurationRemaining = 100;
            }


            // The shield is refilled from its definition value every time the effect is added.
            if (bIsShieldEffect == true)            //healthpool effect
                iAbsorbShieldRemaining = dmUtilities.GetIntValue(strAbsorbShield);

            // The disguise sprite and a poof emitter appear together; NotifyRemoved reverses both.
            if (bCausesDisguise == true)
            {
                _owner.SetDisguiseSprite(strDisguiseSprite);

                dmEmitter emitter = _game.SpawnEmitterFromArchetype("summoning_poof");
                emitter.Location = _owner.Location;
            }

            bool bHeroCanSeeOwner = true;               //Whether this should play particles immediately.  If the target is out of view, keep the particles hidden until the player can see them, if within view, show them immediately
            bool bDisplaySilently = false;

            // Without a level, visuals play normally. With one, a missing hero or a missing tile
            // under the owner hides them entirely. An unexplored tile or one out of the hero's
            // line of sight still spawns particles, but silently: no sound, no generic emitter and
            // no log text.
            if (_game.theCurrentLevel != null)
            {
                if (_game.dungeonMans == null)
                    bHeroCanSeeOwner = false;
                WorldTile tileFeet = _game.theCurrentLevel.GetTile(_owner.Location);
                if (tileFeet == null)
                    bHeroCanSeeOwner = false;
                else
                {
                    if (tileFeet.bExplored == false)
                        bDisplaySilently = true;

                    if (tileFeet.bHasHeroLOS == false)
                        bDisplaySilently = true;
                }
            }

            if (bHeroCanSeeOwner == true)
                ApplyEffectParticles(newOwner, bDisplaySilently);


            // Runs the execute script after the visuals, passing the owner and the inflictor.
            if (strRunOnExecuteScript != null)
            {
                object[] parametersArray = new object[] { _owner, inflictor };
                System.Reflection.MethodInfo method = typeof(dmSpecialPower).GetMethod(strRunOnExecuteScript);
                dmSpecialPower spp = new dmSpecialPower();
                method.Invoke(spp, parametersArray);
            }

            // Stat-affecting changes need the owner's battle cache marked dirty and rebuilt.
            _owner.DirtyBattleCache();
            _owner.RequestBattleCacheRecalcIfNecessary();


            // Champion rank 1 gives a translucent red glow and rank 2 a more opaque purple one;
            // any other positive rank sets the glow flag without changing the colour.
            if (this.iGlowingChampRank > 0)
            {
                _owner.bChampionGlowEffect = true;
                if (this.iGlowingChampRank == 1)
                    _owner.glowEffectColor = new Color(255, 0, 0, 64);
                else if (this.iGlowingChampRank == 2)
                    _owner.glowEffectColor = new Color(96, 0, 128, 192);


            }

        }

        /// <summary>
        /// Spawns the sound, persistent particle, anchored emitter, generic buff or debuff feedback
        /// and the applied log text for a newly added effect.
        /// </summary>
        private void ApplyEffectParticles(dmCreature newOwner, bool bDisplaySilently)
        {
            // Dead or missing owners get no visuals.
            if (newOwner == null || newOwner.health <= 0)
                return;

            // When the applied sound plays, the generic buff or debuff emitter and sound below are
            // skipped.
            bool bPlayedVFX = false;
            if (this.sfx_OnFirstApplied != null && bDisplaySilently == false)
            {
                dmAudio.PlayFX(sfx_OnFirstApplied);
                bPlayedVFX = true;
            }


            
            effectParticle = _game.SpawnParticleEffectFromArchetype(strEffectParticleName);

            if (effectParticle != null)
            {
                // Zero lifespans with no end condition keep the particle alive until NotifyRemoved
                // removes it; locked rotation and the anchor make it follow the owner.
                effectParticle.maxLifespan = 0;
                effectParticle.lifespan = 0;
                effectParticle.fadeAfterThisTime = -1000;
                effectParticle.endCond = ParticleEndCondition.PEC_NoEnd;
                effectParticle.bSuspendGameWhileExists = false;
                effectParticle.SetLockRotation(true);
                effectParticle.sprite.drawSort = 0;
                effectParticle.rotateSpeed = 0;
                effectParticle.SetAnchorActor(newOwner, effectParticle.spriteOffset);
            }

            if (strEmitter != null)
            {
                // The emitter is placed on the owner and follows it only when its archetype asks
                // to anchor effects.
                effectEmitter = _game.SpawnEmitterFromArchetype(strEmitter);

                effectEmitter.Location = newOwner.Location;
                effectEmitter.endLocation = newOwner.Location;
                if (effectEmitter.bShouldAnchorEffects == true)
                    effectEmitter.SetAnchorActor(newOwner, true);
            }

            bool bIsCastByFriendlyOutOfCombat = IsCastByFriendlyOutOfCombat();


            // Generic feedback applies only to typed effects. Buffs use the power-up emitter and
            // sound and debuffs the power-down ones; defense types are tinted blue and offense
            // types red.
            if (effectType != StatusEffectType.NONE && bPlayedVFX == false && bDisplaySilently == false)
            {
                bool
                  bIsBuff = (effectType == StatusEffectType.BUFF_DEFENSE || effectType == StatusEffectType.BUFF_OFFENSE);

                string
                    emitterName = bIsBuff ? "power_up_emitter" : "power_down_emitter",
                    fxName      = bIsBuff ? "buff_generic"     : "debuff_generic";


                dmEmitter emitter = _game.SpawnEmitterFromArchetype(emitterName);
                emitter.Location = _owner.Location;
                if (effectType == StatusEffectType.BUFF_DEFENSE || effectType == StatusEffectType.DEBUFF_DEFENSE)
                    emitter.ModifyVFXColors(Color.Blue, Color.Blue);
                else
                    emitter.ModifyVFXColors(Color.Red, Color.Red);

                // Friendly casts out of combat don't pause the game for the emitter and play no
                // sound; otherwise the sound plays only when the hero is the target or the caster.
                if (bIsCastByFriendlyOutOfCombat == true)
                    emitter.bSuspendGameWhileExists = false;
                else
                {
                    //if the inflictor is the hero or dmc, play it
                    if (_owner is dmHero || inflictor == _game.dungeonMans)
                        dmAudio.PlayFX(fxName);
                }
            }

            //Display colored glow around character that inflicted it(if it was an enemy) for Elite!
            if (this.iGlowingChampRank > 0)
            {
                _owner.bChampionGlowEffect = true;

                if (this.iGlowingChampRank == 1)
                    _owner.glowEffectColor = new Color(255, 0, 0, 64);
                else if (this.iGlowingChampRank == 2)
                    _owner.glowEffectColor = new Color(96, 0, 128, 192);
            }


            // Nothing is logged during loading or for a silent display; friendly out-of-combat
            // casts are logged as verbose.
            if (_game.bGameNotLoadedYet == false && bDisplaySilently == false)
                PostStatusEffectMessage(strEffectAppliedText, bIsCastByFriendlyOutOfCombat);


        }

        /// <summary>
        /// True only when the inflictor is a creature allied with allegiance_dungeonmans, is not
        /// the hero, and the hero is neither flagged to interrupt rest nor targeted by any
        /// creature. It reads _game, so it is only valid while the effect is attached.
        /// </summary>
        public bool IsCastByFriendlyOutOfCombat()
        {
            dmCreature creature = inflictor as dmCreature;
            if (creature != null && creature.IsFriendOf("allegiance_dungeonmans"))
            {
                if (creature != _game.dungeonMans)
                {
                    if (_game.dungeonMans.bShouldInterruptRest == false)
                    {
                        if (_game.dungeonMans.lastCreatureToTargetMe == null)
                            return true;
                    }
                }
            }


            return false;
        }

        public void CheckForAppliedEmitter()
        {
        }

        /// <summary>
        /// With recharge, the remaining shield jumps to the new cap. Without it, the remaining
        /// shield is left as is, even above a lowered cap: a cap lowered to 20 while 35 remain
        /// still leaves 35.
        /// </summary>
        public void SetNewAbsorbShieldValue(int iNewMax, bool bRechargeShield = true)
        {
            iAbsorbShieldMax = iNewMax;
            if (bRechargeShield == true)
                iAbsorbShieldRemaining = iAbsorbShieldMax;
        }

        /// <summary>
        /// Apply the changes permanently to the owner
        /// This should fizzle itself
        /// </summary>
        private void ApplyPermanentChanges()
        {
            // Adds each stat modifier, indexed by CharacterStat up to LAST, permanently to the
            // owner's base stats.
            for (int index = 0; index < (int)CharacterStat.LAST; index++)
            {
                _owner.PermanentlyAdjustBaseStat((CharacterStat)index, statModifiers[index]);
            }



            if (strMasteryToIncrease != null && _owner is dmHero)
            {
                dmHero hero = (dmHero)_owner;
                hero.AddPointToMastery(strMasteryToIncrease, true);
            }


            // Permanent effects run their execute script here, because NotifyAdded returns before
            // reaching its own call.
            if (strRunOnExecuteScript != null)
            {
                object[] parametersArray = new object[] { _owner, inflictor };
                System.Reflection.MethodInfo method = typeof(dmSpecialPower).GetMethod(strRunOnExecuteScript);
                dmSpecialPower spp = new dmSpecialPower();
                method.Invoke(spp, parametersArray);
            }

            // After the message, the effect removes itself from the owner's list and from the
            // game; NotifyRemoved is not called here, so no removal script or ended text runs.
            PostStatusEffectMessage(strEffectAppliedText, false);
            _owner.statusEffects.Remove(this);
            RemoveMeFromGame(_game);
        }
        /// <summary>
        /// Undoes NotifyAdded. The removal script runs first, while the owner is still set, and
        /// receives the hero as inflictor when iInflictorId is 0.
        /// </summary>
        public virtual void NotifyRemoved(bool bSilent)
        {
            if (strRunOnRemoveScript != null)
            {
                object[] parametersArray = new object[] { _owner, iInflictorId == 0 ? dmUtilities.theGame.dungeonMans : inflictor as dmCreature };
                System.Reflection.MethodInfo method = typeof(dmSpecialPower).GetMethod(strRunOnRemoveScript);
                dmSpecialPower spp = new dmSpecialPower();
                method.Invoke(spp, parametersArray);
            }


            // Fetched again because _game is only set by NotifyAdded and is cleared at the end of
            // this method.
            _game = dmUtilities.theGame;

            if (effectParticle != null)
                effectParticle.RemoveMeFromGame(_game);

            if (effectEmitter != null)
                effectEmitter.RemoveMeFromGame(_game);

            // Without an owner, only the spawned visuals are cleaned up.
            if (_owner == null)
                return;

            // Balances the increment made in NotifyAdded.
            if (bCausesBlindness == true)
                _owner.iBlindnessCounter--;

            if (bCausesDisguise == true)
            {
                _owner.ClearDisguiseSprite();

                dmEmitter emitter = _game.SpawnEmitterFromArchetype("summoning_poof");
                emitter.Location = _owner.Location;
            }

            // The removal emitter and ended text only play when the owner is visible: not
            // invisible and standing on a tile in the hero's line of sight.
            if (_owner == null)
                PlayRemovalFXAndStatus(bSilent);
            else 
            {
                if (_owner.bInvisible == true)
                {
                    
                }
                else
                {
                    wgWorldData data = _game.theCurrentLevel;
                    if (data != null)
                    {
                        WorldTile tile = data.GetTile(_owner.Location);
                        if (tile != null && tile.bHasHeroLOS == true)
                        {
                            PlayRemovalFXAndStatus(bSilent);
                        }
                    }
                }
            }



            // After detaching, the GetAdditional methods fall back to unscaled values, and
            // PostStatusEffectMessage needs an owner again before it can run.
            _owner = null;
            _game = null;
        }

        /// <summary>
        /// bSilent suppresses only the log text; the removal emitter still spawns.
        /// </summary>
        private void PlayRemovalFXAndStatus(bool bSilent)
        {
           if (String.IsNullOrEmpty(strEmitterOnRemove) == false)
            {
                dmEmitter emitter = _game.SpawnEmitterFromArchetype(strEmitterOnRemove);

                emitter.Location = _owner.Location;
            }

            bool bIsCastByFriendlyOutOfCombat = IsCastByFriendlyOutOfCombat();

            if (bSilent == false)
            {
                // The shattered-shield message takes priority over the ended text once a shield
                // effect has nothing left.
                if (bIsShieldEffect && iAbsorbShieldRemaining <= 0)
                {
                    PostStatusEffectMessage("[victim]'s defensive shield is shattered!", bIsCastByFriendlyOutOfCombat);
                }
                else if (String.IsNullOrEmpty(strEffectEndedText) == false)
                {
                    PostStatusEffectMessage(strEffectEndedText, bIsCastByFriendlyOutOfCombat);
                }
            }
           
        }

        /// <summary>
        /// A restack by the hero resets the countdown, while others extend it. With 150 remaining
        /// and a new iDuration of 2, the hero's restack gives 200 and another inflictor's gives
        /// 350.
        /// </summary>
        public virtual void NotifyStacked(dmStatusEffect stackWithMe)
        {
            if (stackWithMe.inflictor == dmUtilities.theGame.dungeonMans)
                iDurationRemaining = stackWithMe.iDuration * 100;
            else
                iDurationRemaining += (stackWithMe.iDuration * 100);

            // Posted as non-verbose; nothing is logged when the stacked text is empty.
            PostStatusEffectMessage(strEffectStackedText);
        }

        /// <summary>
        /// Prints the string to the player's log, replacing certain keywords with variables for the victim name, inflictor name, and special case vars
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsVerbose"></param>
        private void PostStatusEffectMessage(string strMsg, bool bIsVerbose = false)
        {
            // Empty text posts nothing; any other text needs _owner set, because [victim] takes
            // its name.
            if (String.IsNullOrEmpty(strMsg) == true)
                return;

            dmGame game = dmUtilities.theGame;
            strMsg = strMsg.Replace("[victim]", _owner.Name);
            if (inflictor != null)
            {
                strMsg = strMsg.Replace("[inflictor]", inflictor.Name);
            }
            else
            {
                // With no inflictor, [inflictor] reads "Ill Fortune".
                strMsg = strMsg.Replace("[inflictor]", "Ill Fortune");
            }

            // The numeric placeholders are filled from the three special vars last.
            strMsg = dmUtilities.ReplaceVariablesInStringNumber(strMsg, iSpecialVar1, iSpecialVar2, iSpecialVar3);

            game.AddStringToLog(strMsg, _owner, bIsVerbose);
        }


        /// <summary>
        /// Any typed buff or debuff qualifies, as does any per-turn damage, healing or resource
        /// gain or drain; an untyped effect with none of these does not.
        /// </summary>
        public bool CanBeSwapped()
        {
            int recurringDamageCount  = RecurringDamage.Count;
            
            if (effectType != StatusEffectType.NONE)//Buff or Debuff types
            {
                return true;
            }

            if (recurringDamageCount > 0
                || (String.IsNullOrEmpty(strHealingPerTurn) == false)
                || (String.IsNullOrEmpty(strStaminaPerTurn) == false)
                || (String.IsNullOrEmpty(strManaPerTurn) == false)
                || (String.IsNullOrEmpty(strManaDrainPerTurn) == false)
                || (String.IsNullOrEmpty(strStaminaDrainPerTurn) == false))
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// IsBeneficial and IsDetrimental are independent checks: per-turn healing plus a mana burn
        /// makes both true, and an untyped effect with no per-turn values makes both false.
        /// </summary>
        public bool IsBeneficial()
        {
            return effectType == StatusEffectType.BUFF_DEFENSE
                || effectType == StatusEffectType.BUFF_OFFENSE
                || (String.IsNullOrEmpty(strHealingPerTurn) == false)
                || (String.IsNullOrEmpty(strStaminaPerTurn) == false)
                || (String.IsNullOrEmpty(strManaPerTurn) == false);
        }
        public bool IsDetrimental()
        {
            return effectType == StatusEffectType.DEBUFF_DEFENSE
                || effectType == StatusEffectType.DEBUFF_OFFENSE
                || RecurringDamage.Count() > 0
                || (String.IsNullOrEmpty(strStaminaDrainPerTurn) == false)
                || (String.IsNullOrEmpty(strManaDrainPerTurn) == false);
        }

        #region Save Game
        /// <summary>
        /// Walks the definition's key and value pairs with case-insensitive keys, ignoring unknown
        /// keys, then lets the base class parse the same definition.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref value) == true)
            {
                key = key.ToLowerInvariant();

                switch (key)
                {
                    case "effectname":
                        Name = value;
                        break;

                    case "duration"://Duration of the effect
                        // "endless" sets the flag and leaves iDuration unchanged; any other value
                        // is parsed as an int.
                        if (value.ToLowerInvariant() == "endless")
                            bEndlessDuration = true;
                        else
                            iDuration = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "priority":
                        iPriority = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;

                    case "endonattack":
                        bEndOnAttack = dmUtilities.ParseBoolean(value);
                        break;
                    case "endontakehit":
                        bEndOnTakeHit = dmUtilities.ParseBoolean(value);
                        break;
                    case "endonarmorchange":
                        bEndOnArmorChange = dmUtilities.ParseBoolean(value);
                        break;
                    // Giving a disguise sprite is what turns the disguise on.
                    case "disguise":
                        strDisguiseSprite = value.ToLowerInvariant();
                        bCausesDisguise = true;
                        break;
                    case "disguise_idle":
                        strDisguiseSpriteIdleAnim = value.ToLowerInvariant();
                        break;
                    case "overwrite_ranged_particle":
                        overwriteRangedAttackParticle = value;
                        break;
                    case "emitteronend":
                        strEmitterOnRemove = value.ToLowerInvariant();
                        break;

                    case "endless":
                        bEndlessDuration = true;
                        break;
                    // A death delay also enables bPreventDeath.
                    case "deathdelay":
                        fPreventDeathDelayTimer = dmUtilities.GetFloatValue(value);
                        bPreventDeath = true;
                        break;

                    //Text to display when this effect is initially applied
                    case "appliedtext":
                        strEffectAppliedText = value;
                        break;
                    //Text to display when this effect is restacked
                    case "stackedtext":
                        strEffectStackedText = value;
                        break;
                    case "needsbanner":
                        bNeedsBanner = dmUtilities.ParseBoolean(value);
                        break;
                    //Text to display every turn this effect is on the creature.
                    case "continuedtext":
                        strEffectContinuingText = value;
                        break;
                    //Text to display when this effect ends
                    case "endedtext":
                        strEffectEndedText = value;
                        break;

                    case "permanent":
                        bPermanentChange = dmUtilities.ParseBoolean(value);
                        break;


                    case "sfx_applied":
                        sfx_OnFirstApplied = value.ToLowerInvariant();
                        break;
                    case "sfx_tick":
                        sfx_OnTick = value.ToLowerInvariant();
                        break;

                    // Only the number string is stored here; NotifyAdded parses it into the
                    // remaining shield.
                    case "healthpool":
                        strAbsorbShield = value;
                        bIsShieldEffect = true;
                        break;

                    case "particleeffect":
                        strEffectParticleName = value.ToLowerInvariant();
                        break;
                    case "emitter":
                        strEmitter = value.ToLowerInvariant();
                        break;


                    case "statuscode":
                        strStatusCode = value;
                        break;

                    // The value is upper-cased so that "buff_offense" matches BUFF_OFFENSE;
                    // Enum.Parse throws an ArgumentException for any name that is not in the enum.
                    case "effecttype":
                        string strType = value.ToUpperInvariant();
                        effectType = (StatusEffectType)Enum.Parse(typeof(StatusEffectType), strType);
                        break;

                    case "tick_specialpower":
                        strSpecialPowerPerRound = value;
                        break;


                    case "invisible":
                        bInvisible = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                        break;
                    case "stack":
                    case "canstack":
                        bStackable = dmUtilities.ParseBoolean(value);
                        break;
                    case "ignorescience":
                        bPreventScienceFromMultiplyingOutput = dmUtilities.ParseBoolean(value);
                        break;
                    // The prefix and lower-casing make the value name the dmscript_ method that is
                    // looked up by reflection.
                    case "durationexpiredscript":
                        strDurationExpiredScript = "dmscript_" + value.ToLowerInvariant();
                        break;
                    case "onexecutescript":
                        strRunOnExecuteScript = "dmscript_" + value.ToLowerInvariant();
                        break;
                    case "onremovescript":
                        strRunOnRemoveScript = "dmscript_" + value.ToLowerInvariant();
                        break;

                    case "burnstamina":
                        strStaminaDrainPerTurn = value.ToLowerInvariant();
                        break;
                    case "burnmana":
                        strManaDrainPerTurn = value.ToLowerInvariant();
                        break;

                    case "isdangeroustoattack":
                        bDangerousToAttackWhileBuffIsActive = dmUtilities.ParseBoolean(value);
                        break;


                    default:
                        break;
                }

                def.Advance();
            }


            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Copies the definition-driven fields from an archetype. Runtime state such as
        /// iDurationRemaining, the owner, the inflictor, the banner, spawned visuals and script
        /// vars is not copied, and a key parsed in BuildFromEntityDef only reaches new instances if
        /// it is also copied here.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
            
            // This cast throws an InvalidCastException when the archetype is not a status effect.
            dmStatusEffect arc = (dmStatusEffect)_arc;

            this.iDuration                      = arc.iDuration;
            this.iPriority                      = arc.iPriority;
            this.bEndlessDuration               = arc.bEndlessDuration;
            
            this.bPermanentChange               = arc.bPermanentChange;

            this.strAbsorbShield                = arc.strAbsorbShield;
            this.iAbsorbShieldRemaining         = arc.iAbsorbShieldRemaining;
            this.bIsShieldEffect                = arc.bIsShieldEffect;

            this.bNeedsBanner                   = arc.bNeedsBanner;


            this.strDisguiseSprite              = arc.strDisguiseSprite;
            this.strDisguiseSpriteIdleAnim      = arc.strDisguiseSpriteIdleAnim;
            this.bCausesDisguise                = arc.bCausesDisguise;
            this.overwriteRangedAttackParticle  = arc.overwriteRangedAttackParticle;

            this.bEndOnAttack                   = arc.bEndOnAttack;
            this.bEndOnTakeHit                  = arc.bEndOnTakeHit;
            this.bEndOnArmorChange              = arc.bEndOnArmorChange;

            this.strEffectParticleName          = arc.strEffectParticleName;

            this.strEffectAppliedText           = arc.strEffectAppliedText;
            this.strEffectContinuingText        = arc.strEffectContinuingText;
            this.strEffectEndedText             = arc.strEffectEndedText;
            this.strEffectStackedText           = arc.strEffectStackedText;
            this.strEmitter                     = arc.strEmitter;

            this.strStatusCode                  = arc.strStatusCode;

            this.bStackable                     = arc.bStackable;
            this.bPreventScienceFromMultiplyingOutput = arc.bPreventScienceFromMultiplyingOutput;

            this.strStaminaDrainPerTurn         = arc.strStaminaDrainPerTurn;
            this.strManaDrainPerTurn            = arc.strManaDrainPerTurn;
            this.strEmitterOnRemove             = arc.strEmitterOnRemove;
            this.strSpecialPowerPerRound        = arc.strSpecialPowerPerRound;

            this.effectType                     = arc.effectType;

            this.strDurationExpiredScript       = arc.strDurationExpiredScript;
            this.strRunOnExecuteScript          = arc.strRunOnExecuteScript;
            this.strRunOnRemoveScript           = arc.strRunOnRemoveScript;

            this.iSpecialVar1                   = arc.iSpecialVar1;
            this.iSpecialVar2                   = arc.iSpecialVar2;
            this.iSpecialVar3                   = arc.iSpecialVar3;

            this.sfx_OnFirstApplied             = arc.sfx_OnFirstApplied;
            this.sfx_OnTick                     = arc.sfx_OnTick;

            this.fPreventDeathDelayTimer        = arc.fPreventDeathDelayTimer;
            this.bPreventDeath                  = arc.bPreventDeath;

            this.bDangerousToAttackWhileBuffIsActive = arc.bDangerousToAttackWhileBuffIsActive;

        }










        /// <summary>
        /// Created in the constructor and never replaced.
        /// </summary>
        private dmScriptVarContainer _scriptVars;
        public dmScriptVarContainer ScriptVars
        {
            get { return _scriptVars; }
        }

        /// <summary>
        /// Writes this class's element first and the base data after it; ReadFromSaveGame consumes
        /// them in the same order, and element names must match between the two. The inflictor is
        /// saved only as its id.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmStatusEffect");
            writer.WriteElementString("durationremaining", iDurationRemaining.ToString());
            writer.WriteElementString("inflictor", iInflictorId.ToString());
            writer.WriteElementString("var1", iSpecialVar1.ToString());
            writer.WriteElementString("var2", iSpecialVar2.ToString());
            writer.WriteElementString("var3", iSpecialVar3.ToString());

            if (String.IsNullOrEmpty(strCharacterSheetName) == false)
                writer.WriteElementString("charsheetname", strCharacterSheetName.ToString());

            if (String.IsNullOrEmpty(strStatusCode) == false)
                writer.WriteElementString("statuscode", strStatusCode.ToString());

            // Script vars are written only when there are any.
            if (_scriptVars.GetVarCount() > 0)
                _scriptVars.WriteToSaveGame(writer);

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Reads child elements until the end element; unknown ones are skipped by reading their
        /// content. The base data is read after this element has been closed.
        /// </summary>
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                if (reader.Name == "dmStatusEffect")
                {
                    reader.Read();
                    while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                    {
                        string strName = reader.Name.ToLowerInvariant();
                        switch (strName)
                        {

                            case "durationremaining":
                                iDurationRemaining = reader.ReadElementContentAsInt();
                                break;

                            case "inflictor":
                                iInflictorId = reader.ReadElementContentAsInt();
                                break;

                            case "var1":
                                iSpecialVar1 = reader.ReadElementContentAsInt();
                                break;
                            case "var2":
                                iSpecialVar2 = reader.ReadElementContentAsInt();
                                break;
                            case "var3":
                                iSpecialVar3 = reader.ReadElementContentAsInt();
                                break;


                            case "charsheetname":
                                strCharacterSheetName = reader.ReadElementContentAsString();
                                break;

                            case "statuscode":
                                strStatusCode = reader.ReadElementContentAsString();
                                break;



                            case "scriptvars":
                                // The element's content is the entry count, and the container then
                                // reads that many entries.
                                int iCount = reader.ReadElementContentAsInt();
                                _scriptVars.ReadFromSaveGame(reader, theGame, iCount);
                                break;
                            default:
                                reader.ReadElementContentAsString();
                                break;
                        }
                    }
                    reader.ReadEndElement();
                }
            }

            base.ReadFromSaveGame(reader, theGame);
        }
        #endregion


        /// <summary>
        /// Turns the effect into a bannered one, whose lifetime follows the banner instead of its
        /// duration.
        /// </summary>
        public void AssignBanner(dmBattleBanner banner)
        {
            bNeedsBanner = true;
            myBanner = banner;
        }



        /// <summary>
        /// Returns false when the effect should end and true to keep it.
        /// </summary>
        public bool ActionPointsSpent(int spentAP, dmCreature spender)
        {
            if (bNeedsBanner == true)       //bannered buff
            {
                //Banner is gone
                if (myBanner == null || myBanner.bRemove)
                {
                    // Drops the reference to a removed banner so it is not checked again.
                    myBanner = null;
                    return false;
                }
                //Buff recipient is out of range, buff needs to expire
                return myBanner.CreatureInRange(spender);
            }

            //time duration but not swinging duration
            if (bEndlessDuration == false)
            {
                // For example, with 300 remaining, spending 120 leaves 180. Spending 200 more
                // reaches -20, which runs the expiry script and returns false.
                iDurationRemaining -= spentAP;
                if (iDurationRemaining <= 0)
                {
                    OnDurationExpiredNaturally();
                    return false;
                }
            }

            // The end-of-turn script name gets the dmscript_ prefix if missing and is invoked as a
            // static method on dmEffectScripts with the spender and this effect. If there is no
            // such method the step is skipped, and a false result ends the effect.
            if (String.IsNullOrEmpty(script_onEndOfTurn) == false)
            {
                string scriptToRun = script_onEndOfTurn;
                if (scriptToRun.StartsWith("dmscript_") == false)
                    scriptToRun = "dmscript_" + scriptToRun;

                object[] parametersArray = new object[] { spender, this };
                System.Reflection.MethodInfo method = typeof(dmEffectScripts).GetMethod(scriptToRun);


                if (method != null)
                {
                    if ((bool)method.Invoke(null, parametersArray) == false) //effect should end
                    {
                        OnDurationExpiredNaturally();
                        return false;//kill turn
                    }
                }
            }
            
            return true;//don't kill turn
        }

        /// <summary>
        /// Only runs the expiry script with the owner and inflictor (the hero when iInflictorId is
        /// 0); it does not remove the effect or its visuals.
        /// </summary>
        public void OnDurationExpiredNaturally()
        {
            if (strDurationExpiredScript != null)
            {
                object[] parametersArray = new object[] { _owner, iInflictorId == 0 ? dmUtilities.theGame.dungeonMans : inflictor as dmCreature };
                System.Reflection.MethodInfo method = typeof(dmSpecialPower).GetMethod(strDurationExpiredScript);
                dmSpecialPower spp = new dmSpecialPower();
                method.Invoke(spp, parametersArray);
            }
        }

        /// <summary>
        /// The base reduction applies first, then the shield soaks whatever damage remains.
        /// </summary>
        public override int AffectDamageTaken(DamageData dd, ref int iAbsorbed, ref int iReduced)
        {
            int ret = base.AffectDamageTaken(dd, ref iAbsorbed, ref iReduced);

            AbsorbDamage(ref ret, ref iAbsorbed, ref iReduced);

            return ret;
        }

        /// <summary>
        /// iAbsorbed is overwritten, not added to, and nothing changes when the shield is empty.
        /// With a shield of 30, 10 damage gives absorbed 10, damage 0 and shield 20, while 50
        /// damage gives absorbed 30, damage 20 and shield 0.
        /// </summary>
        public void AbsorbDamage(ref int originalDamage, ref int iAbsorbed, ref int iReduced)
        {
            if (iAbsorbShieldRemaining > 0)
            {
                if (iAbsorbShieldRemaining >= originalDamage)
                {
                    iAbsorbed = originalDamage;
                    iAbsorbShieldRemaining -= originalDamage;
                    originalDamage = 0;
                }
                else
                {
                    iAbsorbed = iAbsorbShieldRemaining;
                    originalDamage = originalDamage - iAbsorbed;
                    iAbsorbShieldRemaining = 0;
                }
            }
        }

        /// <summary>
        /// While owned, the bonus gains half the owner's science increase, truncated to an int. For
        /// example, 10 armor with an increase of 0.4 gives 10 + (int)(10 × 0.2) = 12.
        /// </summary>
        public override int GetAdditionalBaseArmor()
        {
            if (_owner != null)
                return iAddBaseArmor + (int)(iAddBaseArmor * (_owner.GetScienceEffectIncrease() * 0.5f));
            else
                return iAddBaseArmor;
        }
        public override int GetAdditionalBaseSpellpower()
        {
            if (_owner != null)
                return iAddBaseSpellpower + (int)(iAddBaseSpellpower * (_owner.GetScienceEffectIncrease() * 0.5f));
            else
                return iAddBaseSpellpower;
        }
        public override int GetAdditionalBaseHealth()
        {
            if (_owner != null)
                return iAddBaseHealth + (int)(iAddBaseHealth * (_owner.GetScienceEffectIncrease() * 0.5f));
            else
                return iAddBaseHealth;
        }

        /// <summary>
        /// Rebuilds the inflictor reference from the saved id after loading.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            if (inflictor == null)
                inflictor = dmUtilities.GetGameActorByID(iInflictorId);
        }

        /// <summary>
        /// Returns an empty string for a missing description or "none"; text without "[" is
        /// returned unchanged.
        /// </summary>
        public override string GetDescriptionString()
        {
            if (String.IsNullOrEmpty(strDescription) == true || strDescription == "none")
                return "";

            string strReturn = null;

            if (strDescription.Contains("[") == true)
            {
                strReturn = dmUtilities.ReplaceVariablesInStringNumber(strDescription, iSpecialVar1, iSpecialVar2, iSpecialVar3);

                // [recurringdamage] becomes the sum of each modifier's average damage; for
                // example, modifiers averaging 4 and 6 give "10".
                if (RecurringDamage != null && RecurringDamage.Count > 0)
                {
                    int iTotalDamage = 0;
                    foreach (dmDamageModifier modifier in RecurringDamage)
                    {
                        DamageData dd = modifier.GetAverageDamage(0);
                        iTotalDamage += dd.iAmountOfDamage;
                    }

                    strReturn = strReturn.Replace("[recurringdamage]", iTotalDamage.ToString());
                }
            }
            else
                strReturn = strDescription;

            return strReturn;
        }
    }

}
