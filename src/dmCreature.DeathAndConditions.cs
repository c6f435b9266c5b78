/*
 * Handles a creature's combat bookkeeping: outgoing damage scaling, natural regeneration ticks,
 * death and loot, fear, rage, daze and paralysis, champion promotion, special-power casting and
 * status-effect creation. Died is the hub of the death path: it marks the creature dead, notifies
 * its keeper and the level, runs on-killed scripts, awards XP, lets the killer react through
 * OnKillCreature, drops loot and finally removes the creature. Several methods look up public
 * methods on dmSpecialPower by name through reflection and call them with the creature and its
 * target. Conditions pair an Apply method that sets a flag with a Remove method that clears it and
 * strips a named anchored particle. Champion promotion must set iChampionTier before
 * LoadUpSpecialPowers runs, because that loader only adds champion-only powers when the tier is
 * above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmCreature : dmUpdateActor
    {
        #region battle and combat checks
        /// <summary>
        /// Scales damage in place. Each bonus is computed from the pre-bonus amount except rage,
        /// which adds a fifth of the running total with integer division. Example: 20 damage while
        /// raging becomes 24; at ireValue 50 or more with 2 ranks of southern_gentlemans it gains
        /// another (int)(20 * 0.06) = 1, giving 25.
        /// </summary>
        public virtual void ApplyOutgoingDamageMultipliersToDamage(DamageData damage)
        {
            // Kept so the ire bonus and the per-type multipliers do not compound on each other or
            // on the rage bonus.
            int originalDamage = damage.iAmountOfDamage;
            if (bIsRaging)
            {
                damage.iAmountOfDamage += damage.iAmountOfDamage / 5;
            }
            float s = 0f;
            if (ireValue >= 50f)
            {
                int ms = 0;
                // TryGetValue leaves ms at 0 when the mastery is absent, so the bonus is then
                // zero.
                ranksPerMastery.TryGetValue("southern_gentlemans", out ms);
                s = 0.03f * (float)ms;
            }
            damage.iAmountOfDamage += (int)((float)originalDamage * s);
            // Walks the damage-type flags one bit at a time by doubling the value, from
            // DMG_TYPELESS up to but not including DMG_MaxTypes.
            for (DamageTypes dt = DamageTypes.DMG_TYPELESS; dt < DamageTypes.DMG_MaxTypes; dt = (DamageTypes)(((int)dt) * 2))
            {
                // The typeless multiplier applies to every hit; the other multipliers apply only
                // when the damage carries that flag.
                if ((damage.typeOfDamage & dt) != 0 || dt == DamageTypes.DMG_TYPELESS)
                {
                    damage.iAmountOfDamage += (int)((float)originalDamage * battleDataCache.fOutgoingDamageMultipliers[(int)dt]);
                }
                DamageTypes target;
                // A conversion adds the target flag and clears the source flag. If the target's
                // bit is higher than dt, a later pass of this loop sees it and applies its
                // multiplier too.
                if (battleDataCache.damageTypeConversionMap.TryGetValue(dt, out target))
                {
                    damage.typeOfDamage |= target;
                    damage.typeOfDamage &= ~dt;
                }
            }
        }

        /// <summary>
        /// Range comes only from the weapon in the ranged slot; with nothing equipped there the
        /// creature has a range of 0.
        /// </summary>
        public virtual int GetRangedAttackRange()
        {
            dmWeapon i = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
            if (i != null)
            {
                return i.iRange;
            }
            return 0;
        }

        public virtual string GetRangedAttackEffect()
        {
            return "";
        }
        #endregion
        #region stamina and mana regen
        /// <summary>
        /// Heals 1 point, plus 2% of max health once max health is 50 or more. Example: max health
        /// 120 gives 1 + 2 = 3. When the cached per-turn health change is negative the same amount
        /// harms the creature instead of healing it.
        /// </summary>
        public virtual void TickNaturalHPRegen()
        {
            int amount = 1;
            if (maxHealth >= 50)
            {
                amount += (int)((float)maxHealth * 0.02f);
            }
            if (battleDataCache.iHealthChangePerTurn < 0)
            {
                dmUtilities.HarmCreature(this, amount, this);
            }
            else
            {
                GiveHealth(amount, true);
            }
            // The delay shrinks as Stremf rises. Example: Stremf 10 waits 12 turns; Stremf 20
            // would give 2, so the floor below lifts it to 4.
            iTurnsUntilNaturalHPRegen = 22 - currentStats[(int)CharacterStat.STAT_Stremf];
            if (iTurnsUntilNaturalHPRegen < 4)     //max speed is once every 4 turns
            {
                iTurnsUntilNaturalHPRegen = 4;
            }
        }

        /// <summary>
        /// Restores 1 stamina, plus 5% of max stamina once max stamina is 20 or more, then resets
        /// the regen timer. Example: max 60 gives 1 + 3 = 4, doubled to 8 by the 0x40000 class
        /// feature, then a 0.25 resource modifier adds (int)(0.25 * 8) = 2 for 10.
        /// </summary>
        public virtual void TickNaturalStaminaRegen()
        {
            int amount = 1;

            if (maxStamina >= 20)
            {
                amount += (int)((float)maxStamina * 0.05f);
            }

            if ((enabledClassFeatures & 0x40000) > 0)
                amount *= 2;

            // A negative resource modifier reduces the amount here instead of raising it.
            amount += (int)(battleDataCache.fResourceGainModifier * amount);

            GiveStamina(amount);
            ResetStaminaRegen();
        }

        /// <summary>
        /// Builds the amount in stages, then always gives at least 1. Example: max mana 50 gives 2;
        /// the 0x40000 feature adds (int)(2 * 0.75) = 1 for 3; a modifier of 0.5 adds 1 for 4 and
        /// then (int)(0.5 * 4) = 2 for 6; GiveMana receives 7.
        /// </summary>
        public virtual void TickNaturalManaRegen()
        {
            // each turn we regain 4% of our max mana
            float regenModifier = 0.04f;

            int manaToRegain = (int)((float)maxMana * regenModifier);
            if ((enabledClassFeatures & 0x40000) > 0)
            {
                manaToRegain += (int)((float)manaToRegain * 0.75f);
            }

            // The flat extra point is added only for a positive modifier, before the modifier
            // scales the amount.
            if (battleDataCache.fResourceGainModifier > 0)
            {
                manaToRegain++;
            }

            manaToRegain += (int)(battleDataCache.fResourceGainModifier * manaToRegain);

            GiveMana(1+manaToRegain);
            ResetManaRegen(false);
        }
        #endregion
        #region equipment

        /// <summary>
        /// Matches on archetype name, so any item built from that archetype counts, in any slot.
        /// </summary>
        public bool HasItemEquipped(string strItemArc)
        {
            for (int i = 0; i < (int)ESlot.ES_MAX; i++)
            {
                if (equippedItems[i] != null && equippedItems[i].ArchetypeName == strItemArc)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #region death and looting

        /// <summary>
        /// A creature-specific strDieSfx takes priority over everything else. Otherwise the name is
        /// derived from strBanterTag, with per-tag special cases. If PlayFX reports failure, a name
        /// built from monsterKnowledgeType is played as a fallback. Returns whichever name was
        /// chosen last, whether or not that fallback actually played.
        /// </summary>
        public string PlayDeathAudio()
        {
            if (!string.IsNullOrEmpty(strDieSfx))
            {
                dmAudio.PlayFX(strDieSfx, 0f);
                return strDieSfx;
            }
            string strSfxName = "death_" + strBanterTag;
            switch (strBanterTag)
            {
                case "bandit":
                    strSfxName = strSfxName + "_" + gender.ToString();
                    break;
                case "punk":
                    strSfxName = strSfxName + "_" + gender.ToString();
                    break;
                case "warlord":
                    strSfxName = "death_" + ArchetypeName;
                    break;
                case "purple":
                    // Purple creatures whose archetype name contains "satellite" use the generic
                    // break sound instead of the purpleonian death cry.
                    if (!ArchetypeName.Contains("satellite"))
                    {
                        strSfxName = "death_purpleonian";
                    }
                    else
                    {
                        strSfxName = "generic_break";
                    }
                    break;
            }
            if (!dmAudio.PlayFX(strSfxName, 0f))
            {
                strSfxName = "death_" + monsterKnowledgeType.ToString();
                dmAudio.PlayFX(strSfxName, 0f);
            }
            return strSfxName;
        }

        /// <summary>
        /// Does nothing while a suspended death cinema is running, when the creature is already
        /// dead, or when another object is consuming it. Setting bDead near the start stops any
        /// call made later in this sequence from running the death path twice. The order matters:
        /// the killer reacts and loot drops before RemoveMeFromGame deletes referenced items.
        /// </summary>
        public virtual void Died(dmActor killer)
        {
            //Create a local reference to the game
            dmGame theGame = dmUtilities.theGame;

            if (bInSuspendedDeathCinemaState)
            {
                return;
            }
            else if (bDead)
            {
                return;
            }
            else if (objectConsumingMe != null)
            {
                return;
            }
            else
            {
                bKilledAndNeedToHandleDeadEvent = false;    //we don't need to handle a dead event anymore, so clear it
                bDead = true;

                if (myKeeper != null)
                {
                    myKeeper.UnregisterPet(this);
                }

                //If this is a valid dungeon level, tell it we've died
                if (theGame.theCurrentLevel != null)
                {
                    //Tell the level we've died
                    theGame.theCurrentLevel.OnCreatureDied(this);
                }
                //Play the special power On_Killed list
                List<string> strOnKilledPowers = new List<string>();

                // Copied into a local list before iterating, so the loop does not run over the
                // cached battle data list directly.
                dmUtilities.AddAllItemsFrom(strOnKilledPowers, this.battleDataCache.strOnKilled);

                foreach (string strPower in strOnKilledPowers)
                {
                    // The cast binds as ((object)killer) as dmCreature, so a killer that is not a
                    // creature is passed to the script as null.
                    object[] pArgs = new object[2] { (object)this, (object)killer as dmCreature };
                    // Each on-killed power name must match a public dmSpecialPower method, either
                    // as written or with the dmscript_ prefix added.
                    System.Reflection.MethodInfo mi = typeof(dmSpecialPower).GetMethod(strPower);
                    if (mi == null)
                    {
                        mi = typeof(dmSpecialPower).GetMethod("dmscript_" + strPower);
                    }
                    dmSpecialPower funcCaller2 = new dmSpecialPower();
                    mi.Invoke(funcCaller2, pArgs);
                }

                if (killer is dmCreature)
                {
                    // XP is granted only when the hero landed the kill or the killer is friendly
                    // to the hero's allegiance.
                    if (killer == theGame.dungeonMans || (killer as dmCreature).IsFriendOf(theGame.dungeonMans.strMyAllegiance))
                    {
                        //Get the XP
                        dmGazetteer.GetXPValueForMonsterWhenKilledByKiller(this, killer);
                    }

                    //in case we never assigned it, delete our memory of the last thing we targeted
                    if (((dmCreature)killer).lastCreatureToTargetMe == this)
                    {
                        ((dmCreature)killer).lastCreatureToTargetMe = null;
                    }
                }

                //Add some textout
                if (Name != "" && Name != null)
                {
                    string dieString = "";

                    // One roll in twenty, or a critical hit this round, upgrades the death
                    // message.
                    if (dmUtilities.RollDice("1d20") == 20 || bWasCriticallyHitThisRound)
                    {
                        dieString = "^1The " + Name + " ^3critically ^1dies!^7";
                    }
                    else
                    {
                        dieString = "^1The " + Name + " dies!^7";
                    }

                    theGame.AddStringToLog(dieString);
                }

                // Example: a roll of 6, level 12 and champion tier 1 gives 6 + 4 * 2 + 5 = 19
                // gibs.
                int iGibs = dmUtilities.RollDice("1d6+3");
                iGibs += 4 * (iLevel / 5);
                iGibs += 5 * iChampionTier;

                //Grab the direction
                Vector2 vDirection = new Vector2(0, 0);

                // With no killer the direction stays zero, so the gibs are not pushed in any
                // direction.
                if (killer != null)
                {
                    vDirection = Location - killer.Location;
                }

                dmUtilities.SpawnGibs(strGibType, Location, vDirection, iGibs);

                PlayDeathAudio();

                //log the kill
                dmRecordBook.RecordMonsterKill(ArchetypeName);

                if (killer is dmCreature)
                {
                    ((dmCreature)killer).OnKillCreature(this);
                }
                DropTreasureAndAwardXP(killer);
                RemoveMeFromGame(theGame);  //do this at the very end, it will delete any and all referenced items like weapons
            }
        }

        /// <summary>
        /// Kills of monsters flagged bNoDropNoXP give the killer nothing at all: no ire, no
        /// resources and no on-kill scripts.
        /// </summary>
        public virtual void OnKillCreature(dmCreature victim)
        {
            dmGame theGame = dmUtilities.theGame;

            bool xp = true;
            if (victim is dmMonster && (victim as dmMonster).bNoDropNoXP)
            {
                xp = false;
            }
            if (!xp)
            {
                return;
            }
            // restore some ire, if this creature uses ire
            if (this.maxIre > 0)
            {
                GiveIre(2);
            }

            if (battleDataCache.on_kill_restore_health != 0f)
            {
                // The fraction is truncated against max health. Example: 0.05 with 90 max health
                // gives 4; any fraction whose product is under 1 point gives 0, and nothing
                // happens.
                int iRestoreHealth = (int)(battleDataCache.on_kill_restore_health * maxHealth);
                if (iRestoreHealth > 0)
                {
                    int iHealthChange = GiveHealth(iRestoreHealth);
                    theGame.SpawnEmitterFromArchetype(@"heal_burst_emitter").Location = Location;
                    theGame.AddStringToLog("^3" + Name + "^7 recovers " + iHealthChange.ToString() + " health from the kill!");
                }
                else if (iRestoreHealth < 0)
                {
                    // A negative fraction turns the reward into self-damage, with a sound and a
                    // screen shake.
                    TakeDamage(-iRestoreHealth, this);
                    theGame.AddStringToLog("^3" + Name + "^7 takes " + (-iRestoreHealth).ToString() + " damage from the kill!");
                    dmAudio.PlayUIFX(@"thorns_damage");
                    fActorShake += 0.2f;
                }
            }
            if (battleDataCache.on_kill_restore_mana != 0f)
            {
                int iRestoreMana = (int)(battleDataCache.on_kill_restore_mana * maxMana);
                if (iRestoreMana > 0)
                {
                    // Unlike health, the logged mana figure is the computed amount, not what
                    // GiveMana actually applied.
                    GiveMana(iRestoreMana);
                    theGame.AddStringToLog("^3" + Name + "^7 recovers " + iRestoreMana.ToString() + " mana from the kill!");
                }
                else if (iRestoreMana < 0)
                {
                    // Negative amounts are passed straight to GiveMana as a drain.
                    GiveMana(iRestoreMana);
                    theGame.AddStringToLog("^3" + Name + "^7 burns " + (iRestoreMana * -1).ToString() + " mana from the kill!");
                }
            }
            if (battleDataCache.on_kill_restore_stam != 0f)
            {
                int iRestoreStam = (int)(battleDataCache.on_kill_restore_stam * maxStamina);
                if (iRestoreStam > 0)
                {
                    GiveStamina(iRestoreStam);
                    theGame.AddStringToLog("^3" + Name + "^7 recovers " + iRestoreStam.ToString() + " stamina from the kill!");
                }
                else if (iRestoreStam < 0)
                {
                    GiveStamina(iRestoreStam);
                    theGame.AddStringToLog("^3" + Name + "^7 burns " + (iRestoreStam * -1).ToString() + " stamina from the kill!");
                }
            }

            //run any scripts this status effect makes you do when you kill something
            foreach (string strPower in battleDataCache.strOnKillTargetScripts)
            {
                string s = strPower;
                // Script names may be stored with or without the prefix; both forms resolve to the
                // same dmscript_ method.
                if (!s.StartsWith("dmscript_"))
                {
                    s = "dmscript_" + s;
                }
                object[] pArgs = new object[2] { (object)this, (object)victim };
                System.Reflection.MethodInfo mi = typeof(dmSpecialPower).GetMethod(s);
                dmSpecialPower funcCaller2 = new dmSpecialPower();
                mi.Invoke(funcCaller2, pArgs);
            }
        }

        /// <summary>
        /// Every inventory item is tossed to its own nearby tile, found again for each item, so the
        /// loot spreads out. Items named by unique tag are then looked up wherever they exist in
        /// the game and tossed from this creature's location.
        /// </summary>
        public virtual void DropTreasureAndAwardXP(dmActor killer)
        {
            //Drop all your items
            List<dmItem> droppedStuff = RemoveAllItemsFromInventoryAndPutThemInThisList();
            foreach (dmItem toss in droppedStuff)
            {
                WorldTile goodTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                dmUtilities.TossLoot(Location, goodTile.Location, toss);
            }

            if (itemIDsToForceDropOnDeath != null)
            {
                foreach (int force in itemIDsToForceDropOnDeath)
                {
                    bool found = droppedStuff.Any(stuff => { return force == stuff.m_id; });
                }
            }
            if (strItemUniqueTagsToDropOnDeath != null)
            {
                foreach (string force in strItemUniqueTagsToDropOnDeath)
                {
                    dmItem itm = dmUtilities.GetItemByUniqueTag(force);
                    if (itm != null)
                    {
                        WorldTile loc = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                        dmUtilities.TossLoot(Location, loc.Location, itm);
                    }
                }
            }
        }

        #endregion
        #region status effects

        /// <summary>
        /// The 10-unit too-close distance makes the creature keep its distance from what it fears.
        /// </summary>
        public virtual void ApplyFleeCondition(dmActor fearMe)
        {
            if (bIsFleeing) //can't be afraid twice
            {
                return;
            }
            bIsFleeing = true;
            AddNewStatusEffect(@"fear", fearMe);
            actorFearFocus = fearMe;
            fTooCloseDistance = 10f;       //RUN!
            dmUtilities.theGame.AddStringToLog("^6" + Name + " runs for his life!^6");
        }

        /// <summary>
        /// Clears the fleeing state and removes the first anchored effect named strFearParticle.
        /// </summary>
        public virtual void RemoveFleeCondition()
        {
            dmGame theGame = dmUtilities.theGame;

            bIsFleeing = false;
            iTicksToRemainFleeing = 0;
            actorFearFocus = null;
            dmParticleEffect pe = null;
            foreach (dmParticleEffect effect in anchoredEffects)
            {
                if (effect.Name == strFearParticle)
                {
                    effect.RemoveMeFromGame(theGame);
                    pe = effect;
                    break;
                }
            }
            if (pe != null)
            {
                // Removal happens after the loop because changing anchoredEffects inside the
                // foreach would invalidate the enumerator.
                anchoredEffects.Remove(pe);
            }
            theGame.AddStringToLog("^6" + Name + " recovers his courage!^6");
        }

        /// <summary>
        /// iFleeValue is a percentage of max health. Example: max 80 and iFleeValue 25 make the
        /// creature flee once health drops below 20. Dead creatures never start fleeing.
        /// </summary>
        public void CheckMorale(dmCreature attacker)
        {
            if (health <= 0)
            {
                return;
            }
            if (!bIsFleeing && health < (float)maxHealth * ((float)iFleeValue / 100.0f))
            {
                ApplyFleeCondition(attacker);
            }
        }

        /// <summary>
        /// Any single status effect can veto movement; a creature with no effects can always move.
        /// </summary>
        public virtual bool CanMove()
        {
            foreach (dmStatusEffect effect in statusEffects)
            {
                if (!effect.AllowMovement())
                {
                    return false;
                }
            }
            return (true);
        }

        /// <summary>
        /// Same rule as CanMove, using each effect's AllowAttack answer.
        /// </summary>
        public virtual bool CanAttack()
        {
            foreach (dmStatusEffect effect in statusEffects)
            {
                if (!effect.AllowAttack())
                {
                    return false;
                }
            }
            return (true);
        }
        #endregion


        #region AI
        /// <summary>
        /// Creatures limited to exclusive terrain get a small search budget of 255, dmEnemyFortress
        /// and dmDungeonLevel_FallenCastle levels get 32768, and everything else gets 1024.
        /// </summary>
        public virtual int MaxPathfindingTries()
        {
            if (exclusiveTerrain != null && exclusiveTerrain.Count > 0)
            {
                return 255;
            }

            if (dmUtilities.theGame.theCurrentLevel is dmEnemyFortress)
            {
                return 32768;
            }

            if (dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_FallenCastle)
            {
                return 32768;
            }

            return 1024;
        }
        #endregion
        #region rage, daze, pinned
        /// <summary>
        /// bIsRaging is what ApplyOutgoingDamageMultipliersToDamage checks for the one-fifth damage
        /// bonus.
        /// </summary>
        public virtual void ApplyRageCondition()
        {
            if (bIsRaging)
                return;

            bIsRaging = true;

            AddNewStatusEffect("rage", this);

            dmUtilities.theGame.AddStringToLog("^1" + Name + " flips out into a Berserker Rage!");
        }

        /// <summary>
        /// Clears rage and removes the first anchored effect whose name equals strFearParticle.
        /// </summary>
        public virtual void RemoveRageCondition()
        {
            bIsRaging = false;
            iTicksToRemainRaging = 0;
            dmParticleEffect pe = null;
            foreach (dmParticleEffect effect in anchoredEffects)
            {
                if (effect.Name == strFearParticle)
                {
                    effect.RemoveMeFromGame(dmUtilities.theGame);
                    pe = effect;
                    break;
                }
            }
            if (pe != null)
            {
                anchoredEffects.Remove(pe);
            }
            dmUtilities.theGame.AddStringToLog("^1" + Name + "'s rage has ended.");
        }

        /// <summary>
        /// A second daze while already dazed is ignored, so the status effect is not stacked.
        /// </summary>
        public virtual void ApplyDazedCondition()
        {
            if (bIsDazed)
                return;

            bIsDazed = true;

            AddNewStatusEffect("daze", this);

            dmUtilities.theGame.AddStringToLog("^3" + Name + " is Dazed and can't move!");
        }

        public virtual void RemoveDazeCondition()
        {
            bIsDazed = false;
            iTicksToRemainDazed = 0;
            dmParticleEffect pe = null;
            foreach (dmParticleEffect effect in anchoredEffects)
            {
                if (effect.Name == strDazeParticle)
                {
                    effect.RemoveMeFromGame(dmUtilities.theGame);
                    pe = effect;
                    break;
                }
            }
            if (pe != null)
            {
                anchoredEffects.Remove(pe);
            }
            dmUtilities.theGame.AddStringToLog("^3" + Name + " is no longer dazed.");
        }

        /// <summary>
        /// Paralysis reuses the bIsPinned flag, lasts 1d6 ticks and is ignored if the creature is
        /// already pinned.
        /// </summary>
        public virtual void ApplyParalyzedCondition()
        {
            dmGame theGame = dmUtilities.theGame;

            if (bIsPinned)
                return;

            bIsPinned = true;   //used old variable

            iTicksToRemainParalyzed = dmUtilities.GetIntValue(@"1d6");

            //spawn a particle effect
            dmParticleEffect pe = theGame.SpawnParticle(theGame.theRenderer.GetSpriteByName("condition_paralysis"), Location, 0.0f, -1, false, 0.0f, ParticleEndCondition.PEC_NoEnd);
            pe.Name = "paralyze_particle";
            // The particle name is stored in strDazeParticle, so the removal loops in
            // RemoveParalyzedCondition and RemoveDazeCondition find this particle by that name.
            strDazeParticle = pe.Name;
            pe.SetMoveStyle(ParticleMoveStyle.PMS_BobAroundPoint);
            // The anchor offset and sine settings make the icon bob near the creature while it
            // stays pinned to it.
            pe.SetAnchorActor(this, new Vector2(0.5f, -0.5f));
            pe.SetSineInformation(0.5f, 0.1f);

            theGame.AddStringToLog("^3" + Name + " is Paralyzed and can't move!");
        }

        public virtual void RemoveParalyzedCondition()
        {

            bIsPinned = false;   //used old variable
            iTicksToRemainParalyzed = 0;

            dmGame theGame = dmUtilities.theGame;

            dmParticleEffect pe = null;
            foreach (dmParticleEffect effect in anchoredEffects)
            {
                if (effect.Name == strDazeParticle)
                {
                    effect.RemoveMeFromGame(theGame);
                    pe = effect;
                    break;
                }
            }
            if (pe != null)
            {
                anchoredEffects.Remove(pe);
            }
            theGame.AddStringToLog("^3" + Name + " is no longer paralyzed.");
        }
        #endregion
        #region Champion Support

        /// <summary>
        /// Delegates with a champion level of 0.
        /// </summary>
        public virtual void PromoteToChampion(dmGame theGame, bool bGenerateName, dmDungeonLevel theLevel)
        {
            PromoteToChampion(theGame, bGenerateName, 0, theLevel);
        }

        public virtual void PromoteToChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel, dmDungeonLevel theLevel)
        {
            // The tier is set before LoadUpSpecialPowers below, so the champion-only powers get
            // loaded.
            iChampionTier = 1;

            //hidden champions get neither the glow nor a fancy name
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.monspecial_hidechamp) < 1)
            {
                bChampionGlowEffect = true;
                glowEffectColor = new Color(255, 0, 0, 64);
                if (bGenerateName)
                {
                    // Without a name-generation table the name falls back to "Champion " plus the
                    // archetype name.
                    if (strNameGeneration == "" || strNameGeneration == null)
                    {
                        Name = "Champion " + ArchetypeName;
                    }
                    else
                    {
                        GenerateAndAssignName();
                    }
                }
            }

            LoadUpSpecialPowers(theGame);
            P2LScaleStats(false);
        }

        /// <summary>
        /// The perk check makes promotion happen only once, so repeat calls do not multiply health
        /// again. It first runs the normal champion promotion at tier 1, then scales health, raises
        /// the tier to 2 and grants the ultra perk. The glow block after the guard runs on every
        /// call, even when the perk is already present.
        /// </summary>
        public virtual void PromoteToUltraChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel, dmDungeonLevel theLevel)
        {
            if (!perks.Any(p => { return p.ArchetypeName == "perk_ultra_champion"; }))
            {
                PromoteToChampion(theGame, bGenerateName, iSetChampLevel, theLevel);
                // The Contains check keeps the title from being prefixed twice.
                if (!Name.Contains("Ancient King"))
                {
                    Name = "^lAncient King ^3" + Name;
                }

                int healthMultiplier = 3;
                // Level 15 and above uses a health multiplier of 5 instead of 3.
                if (iLevel >= 15)
                    healthMultiplier = 5;

                DoScalingForUltraAndHigherChampions(healthMultiplier);
                iChampionTier = 2;
                AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_ultra_champion"));
                P2LScaleStats(false);
            }

            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.monspecial_hidechamp) < 1)
            {
                bChampionGlowEffect = true;
                glowEffectColor = new Color(96, 0, 128, 192);
                fActorDrawScale = 0.25f;
            }
        }

        /// <summary>
        /// Follows the same pattern as the ultra promotion, with multipliers of 5 or 8, tier 3, the
        /// omega perk and a script variable set on the creature.
        /// </summary>
        public virtual void PromoteToOmegaChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel, dmDungeonLevel theLevel)
        {
            if (!perks.Any(p => { return p.ArchetypeName == "perk_omega_champion"; }))
            {
                PromoteToChampion(theGame, bGenerateName, iSetChampLevel, theLevel);
                if (!Name.Contains("Echo From Time Unknowable"))
                {
                    Name = "^l" + Name + ", Echo From Time Unknowable^3";
                }

                int healthMultiplier = 5;
                if (iLevel >= 15)
                    healthMultiplier = 8;

                DoScalingForUltraAndHigherChampions(healthMultiplier);
                iChampionTier = 3;
                AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_omega_champion"));
                SetScriptVar_String("sad_dialog_not_really_boss", "true", dmScriptVar.EVarFlags_Action.action_none);
                P2LScaleStats(false);
            }

            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.monspecial_hidechamp) < 1)
            {
                bChampionGlowEffect = true;
                fActorDrawScale = 0.25f;
                fForcedGlowEffectScale = 0.015f;
            }
        }

        /// <summary>
        /// Multiplies max health, then raises it to at least the table value for the level times
        /// the same multiplier. The level index is clamped to 0..12, so level 20 reads entry 12.
        /// Example: max 40 times 3 gives 120; if the table held 50, 150 wins; an ak_max_health of
        /// 20 then gives 180.
        /// </summary>
        protected virtual void DoScalingForUltraAndHigherChampions(int baseHealthMultiplier)
        {
            int currentLevel = iLevel;
            maxHealth *= baseHealthMultiplier;
            int indx = currentLevel - 1;
            if (indx > 12)
                indx = 12;
            if (indx < 0)
                indx = 0;

            int baseHealth = Math.Max(maxHealth, dmUtilities.champion_maxHealthAtLevel[indx] * baseHealthMultiplier);
            maxHealth = baseHealth;

            int scaleUp = dmPay2Lose.GetModifier(EPay2LoseModifiers.ak_max_health);
            if (scaleUp > 0)
            {
                maxHealth += (int)((float)maxHealth * ((float)scaleUp / 100.0f));
            }

            // Health is refilled to the new maximum unless health holds -666.
            if (health != -666)
                health = maxHealth;
        }

        /// <summary>
        /// Returns the cached name once one has been generated. The name is rolled from
        /// strNameGeneration, with critter_name_chart as the fallback, and the rolled name must be
        /// non-empty because its first character is indexed directly.
        /// </summary>
        public virtual string GenerateAndAssignName()
        {
            if (bNameGeneratedAndAssigned)
            {
                return Name;
            }
            Name = dmUtilities.RollOnTable(strNameGeneration);
            if (strNameGeneration == null || Name == null)
            {
                Name = dmUtilities.RollOnTable("critter_name_chart");
            }
            char[] tempname = Name.ToCharArray();
            // Capitalises the letter after each space or hyphen. Example: "grub-eater of doom"
            // becomes "Grub-Eater Of Doom" once the first letter is raised below.
            for (int i = 0; i < tempname.Length - 1; i++)
            {
                if (tempname[i] == ' ' || tempname[i] == '-')
                {
                    tempname[i + 1] = char.ToUpperInvariant(tempname[i + 1]);
                }
            }
            tempname[0] = char.ToUpperInvariant(tempname[0]);
            Name = new string(tempname);
            bNameGeneratedAndAssigned = true;
            return Name;
        }
        #endregion
        #region checks-names-welcome
        /// <summary>
        /// Only champions with welcome text react, and only when a hero opens the door; the text is
        /// cleared so the dialog shows once.
        /// </summary>
        public override void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
            if (this.strWelcomeText != "" && this.strWelcomeText != null && this.iChampionTier > 0 && pOpener is dmHero)
            {
                dmUtilities.AddStringToLog("You have encountered ^3" + Name + "^7, a Champion of his kind!");
                dmUtilities.SpawnDialogBox(new dmDialogBox(this, strWelcomeText));
                strWelcomeText = null;
            }

            base.AlertDoorOpen(dmDoor, pOpener);
        }

        /// <summary>
        /// Registers this creature with each door so AlertDoorOpen runs when any of them opens.
        /// </summary>
        public virtual void AssignToDoors(List<dmDoor> doors, string strText)
        {
            for (int i = 0; i < doors.Count; i++)
            {
                doors[i].actorsToAlertWhenIAmOpened.Add(this);
            }

            this.strWelcomeText = strText;
        }
        /// <summary>
        /// The encounter line is logged on every call for a champion, but the welcome dialog
        /// appears only while strWelcomeText is still set.
        /// </summary>
        public virtual void OnSeeHero(dmGame theGame)
        {
            if (iChampionTier > 0)
            {
                dmUtilities.AddStringToLog("You have encountered ^3" + Name + "^7, a Champion of his kind!");
                if (this.strWelcomeText != "" && this.strWelcomeText != null)
                {
                    dmUtilities.SpawnDialogBox(new dmDialogBox(this, strWelcomeText));
                    this.strWelcomeText = null;
                }
            }
        }
        /// <summary>
        /// Scans the square of side 2r + 1 around the creature. Example: radius 1 covers 9 tiles.
        /// Every creature found is knocked back.
        /// </summary>
        public virtual void AttackInBurst(int iBurstRadius, dmGame theGame)
        {
            int iAtX = Location.X;
            int iAtY = Location.Y;

            List<dmCreature> victims = new List<dmCreature>();

            for (int x = (iAtX - iBurstRadius); x <= (iAtX + iBurstRadius); x++)
            {
                for (int y = (iAtY - iBurstRadius); y <= (iAtY + iBurstRadius); y++)
                {
                    //Get the tile
                    foreach (dmObject ob in theGame.theCurrentLevel.GetTile(x, y).ContainedObjects())
                    {
                        if (ob is dmCreature)
                        {
                            victims.Add((dmCreature)ob);
                        }
                    }
                }
            }

            // The knockbacks run over a snapshot array taken after the whole scan has finished.
            dmCreature[] clones = new dmCreature[victims.Count];
            victims.CopyTo(clones);

            foreach (dmCreature burstDude in clones)
            {
                dmUtilities.CreatureKnockback(this, burstDude, 4, 4);
            }
        }
        #endregion
        #region Special Powers

        /// <summary>
        /// Rebuilds the list from scratch and skips duplicates. Champion-only powers are added only
        /// when iChampionTier is above zero, so the tier must be set before this is called.
        /// </summary>
        public virtual void LoadUpSpecialPowers(dmGame theGame)
        {
            specialPowers.Clear();
            foreach (string strPowerToLoad in strPowersToLoad)
            {
                dmSpecialPower power = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(strPowerToLoad);
                if (!specialPowers.Contains(power))
                {
                    specialPowers.Add(power);
                }
            }

            if (iChampionTier > 0)
            {
                foreach (string strPowerToLoad in strChampionOnlyPowers)
                {
                    dmSpecialPower power = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(strPowerToLoad);
                    if (!specialPowers.Contains(power))
                    {
                        specialPowers.Add(power);
                    }
                }
            }
        }

        /// <summary>
        /// Fires the chambered power and reports through iAPCost what the turn costs. Powers with a
        /// casting time spend a 100 AP turn channelling instead and return false. A queued
        /// follow-up power re-enters targeting mode right away.
        /// </summary>
        public virtual bool TryUseChamberedSpecialPower(dmGame theGame, LocValue endLocation, dmActor targetActor, out int iAPCost)
        {
            iAPCost = 0;
            if (chamberedSpecialPower == null)
            {
                return false;
            }
            // Powers with tile flag 4 need an occupied tile when no actor is targeted. Otherwise
            // the power is dropped and a message is logged.
            if ((chamberedSpecialPower.tileTargetFlags & 4) != 0)
            {
                if (targetActor == null)
                {
                    bool bBadTile = false;
                    if (theGame.theCurrentLevel == null)
                    {
                        bBadTile = true;
                    }
                    WorldTile checkTile = theGame.theCurrentLevel?.GetTile(endLocation);
                    if (checkTile == null || checkTile.IsEmpty())
                    {
                        bBadTile = true;
                    }
                    if (bBadTile)
                    {
                        theGame.AddStringToLog("^1" + chamberedSpecialPower.strPowerName + " can't be used on an empty tile!");
                        chamberedSpecialPower = null;
                        return false;
                    }
                }
            }
            if (chamberedSpecialPower.iCastingTime > 0)
            {
                // Records where and at whom the channel is aimed. iRoundsSpentCasting is not
                // advanced here.
                if (chamberedSpecialPower.iRoundsSpentCasting < chamberedSpecialPower.iCastingTime)
                {
                    chamberedStartLoc = Location;
                    chamberedEndLoc = ((targetActor == null) ? endLocation : targetActor.Location);
                    chamberedTargetActor = targetActor;
                    powerImCasting = chamberedSpecialPower;

                    iAPCost = 100;

                    if (chamberedSpecialPower.strScriptOnBeginChanneling != null && chamberedSpecialPower.strScriptOnBeginChanneling != "")
                    {
                        object[] pArgs = new object[3] { this, Location, endLocation };
                        System.Reflection.MethodInfo mi = typeof(dmSpecialPower).GetMethod(chamberedSpecialPower.strScriptOnBeginChanneling);
                        mi.Invoke(chamberedSpecialPower, pArgs);
                    }

                    return false;
                }
            }
            chamberedSpecialPower.iRoundsSpentCasting = 0;
            LocValue chargeTarget = ((targetActor == null) ? endLocation : targetActor.Location);
            bool bMagicSucceeded = chamberedSpecialPower.LaunchSpecialPower(this, Location, chargeTarget, theGame);
            // A full 100 AP is charged only on success with no follow-up queued, so a chained
            // power does not end the turn.
            if (bMagicSucceeded && nextChamberedSpecialPower == null)
            {
                iAPCost = 100;
            }
            powerImCasting = null;
            chamberedTargetActor = null;
            // Consumable casts are identified and removed when out of uses instead of paying the
            // power's cost. With class feature 16777216 set, a successful potion costs no AP.
            if (chamberedConsumable != null)        //for when monsters use potions
            {
                if ((enabledClassFeatures & 16777216uL) != 0L)
                {
                    if (chamberedConsumable.itemType == "potion" && bMagicSucceeded)
                    {
                        iAPCost = 0;
                        string strThatGuyIsAChampNow = "^5" + Name + "^7" + " can drink these all day";
                        if (dmUtilities.RandomInt() % 10 < 1)
                        {
                            strThatGuyIsAChampNow += ". ALL DAY!";
                        }
                        else
                        {
                            strThatGuyIsAChampNow += "!";
                        }
                    }
                }
                dmGazetteer.IdentifyMe(chamberedConsumable);
                if (chamberedConsumable.UsesRemaining <= 0)
                {
                    chamberedConsumable.RemoveMeFromGame(theGame);
                }
            }
            else if (bMagicSucceeded)
            {
                chamberedSpecialPower.PayForPower(this);
            }
            chamberedSpecialPower = null;
            if (nextChamberedSpecialPower != null)
            {
                string strName = nextChamberedSpecialPower.ArchetypeName;
                nextChamberedSpecialPower = null;
                theGame.bTargetingMode = true;
                theGame.CreateTargetingIcon(endLocation);
                // Carries the current consumable, or the item queued with the next power, into the
                // follow-up attack.
                if (chamberedConsumable == null)
                {
                    chamberedConsumable = nextChamberedPowerItem as dmConsumable;
                    nextChamberedPowerItem = null;
                }
                PrepareSpecialAttack(theGame, strName, chamberedConsumable);
            }
            return bMagicSucceeded;
        }
        #endregion
        #region DamagedBy and Morale

        /// <summary>
        /// Only creature attackers trigger a morale check.
        /// </summary>
        public virtual void DamagedBy(dmActor attacker)
        {
            if (attacker is dmCreature)
            {
                CheckMorale((dmCreature)attacker);
            }
        }
        #endregion
        #region utility
        /// <summary>
        /// Builds a dice string from level and Stremf. Example: level 7 and Stremf 13 give "4d3";
        /// Stremf below 4 gives a die size of 0.
        /// </summary>
        public string GetBonusStatusEffectDamageFromStats()
        {
            string strDamageBonus = ((iLevel / 2) + 1).ToString() + "d" + (currentStats[(int)CharacterStat.STAT_Stremf] / 4).ToString();
            return strDamageBonus;
        }

        public virtual void IncreaseEquippedItemRenown(int delta)
        {
            // The set stops an item that occupies more than one slot from gaining renown twice.
            // Fists and items without renown rank are skipped.
            HashSet<dmEquippable> modded = new HashSet<dmEquippable>();
            foreach (dmEquippable equippedItem in equippedItems)
            {
                if (equippedItem != null && equippedItem.RenownRank > 0 && !(equippedItem is dmFist) && !modded.Contains(equippedItem))
                {
                    equippedItem?.ChangeRenownXP(delta, true, true);
                    modded.Add(equippedItem);
                }
            }
        }
        #endregion
        #region status effect checks and adds
        /// <summary>
        /// Matches on archetype name only, so any instance of that effect counts.
        /// </summary>
        public virtual bool HasStatusEffect(string strEffect)
        {
            foreach (dmStatusEffect effect in statusEffects)
            {
                if (effect.ArchetypeName == strEffect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching effect, or null when there is none.
        /// </summary>
        public virtual dmStatusEffect GetStatusEffectIfOnCreature(string strEffect)
        {
            foreach (dmStatusEffect effect in statusEffects)
            {
                if (effect.ArchetypeName == strEffect)
                {
                    return effect;
                }
            }
            return null;
        }

        /// <summary>
        /// The inflictor must be non-null because its id is read before any check.
        /// </summary>
        public virtual dmStatusEffect AddNewStatusEffect(dmStatusEffect effect, dmCreature inflictor)
        {
            effect.iInflictorId = inflictor.m_id;
            effect.inflictor = inflictor;
            ApplyScienceBonusesToStatusEffects(effect, inflictor);
            return AddStatusEffect(effect);
        }

        /// <summary>
        /// Self-inflicted effects get no bonus unless a consumable is chambered, so potions still
        /// benefit. Durations above 1 grow by the inflictor's science value, at least 1 and at most
        /// double. Example: 5 plus 4 gives 9; 5 plus 8 is capped at 10.
        /// </summary>
        public virtual void ApplyScienceBonusesToStatusEffects(dmStatusEffect newEffect, dmCreature inflictor)
        {
            //self-inflicted status effs don't get bonuses
            if (inflictor == null)
            {
                return;
            }
            if (inflictor == this)
            {
                //pots should still get bonuses from yourself, however
                if (chamberedConsumable == null)
                {
                    return;
                }
            }

            int iDurationMod = newEffect.iDuration;
            if (iDurationMod > 1)
            {
                iDurationMod += (int)inflictor.GetScienceEffectIncrease();
                if (iDurationMod < 1)
                {
                    iDurationMod = 1;
                }
            }

            //don't go too crazy with the durations, man
            newEffect.iDuration = Math.Min(iDurationMod, newEffect.iDuration * 2);

            // Other inflictors add science-scaled d3 dice. Example: "2d4" with science 3 becomes
            // "2d4+3d3".
            if (newEffect.strDamagePerTurn != "" && newEffect.strDamagePerTurn != null && inflictor != this)
            {
                newEffect.strDamagePerTurn = newEffect.strDamagePerTurn + "+" + (((int)inflictor.GetScienceEffectIncrease())).ToString() + "d3";
            }
        }

        /// <summary>
        /// Builds an effect from its archetype name, passes it through each power modifier and
        /// applies the science bonuses before adding it. An unknown name is reported to the log,
        /// the console and the error log, and null is returned.
        /// </summary>
        public virtual dmStatusEffect AddNewStatusEffect(string strStatusEffectName, dmCreature inflictor)
        {
            //Create a local reference to the game
            dmGame theGame = dmUtilities.theGame;

            //Create the new status effect
            dmStatusEffect newEffect = theGame.SpawnStatusEffectFromArchetype(strStatusEffectName);

            if (newEffect == null)
            {
                theGame.AddStringToLog("^1" + "Whoops! Bad status effect name '" + strStatusEffectName + "'.");
                theGame.AddStringToConsole("^1" + "Whoops! Bad status effect name '" + strStatusEffectName + "'.");
                dmUtilities.LogError("Whoops! Bad status effect name '" + strStatusEffectName + "'.");
                return null;
            }

            //Copy the inflictor ID
            newEffect.iInflictorId = inflictor.m_id;
            newEffect.inflictor = inflictor;

            CachedBattleData cbd = GetBattleData();
            for (int i = 0; i < cbd.powerModifiers.Count; i++)
            {
                // A modifier may replace the effect or return null; the null case is reported
                // after the loop.
                newEffect = cbd.powerModifiers[i].ModifyStatusEffect(newEffect);
            }

            ApplyScienceBonusesToStatusEffects(newEffect, inflictor);

            if (newEffect != null)
            {
                //Add it
                newEffect = AddStatusEffect(newEffect);
            }
            else
            {
                theGame.AddStringToConsole("Could not add status effect " + strStatusEffectName);
            }

            //Return our new effect
            return newEffect;
        }

        /// <summary>
        /// Creature inflictors go through the full creature overload. Other actors skip the
        /// inflictor id, the power modifiers and the science bonuses.
        /// </summary>
        public virtual dmStatusEffect AddNewStatusEffect(string strStatusEffectName, dmActor inflictor)
        {
            if (inflictor is dmCreature)
            {
                return AddNewStatusEffect(strStatusEffectName, (dmCreature)inflictor);
            }

            //Create a local reference to the game
            dmGame theGame = dmUtilities.theGame;

            //Create the new status effect
            dmStatusEffect newEffect = theGame.SpawnStatusEffectFromArchetype(strStatusEffectName);

            //Copy the inflictor ID
            newEffect.inflictor = inflictor;

            //Add it
            newEffect = AddStatusEffect(newEffect);

            //Return our new effect
            return newEffect;
        }

        #endregion
    }
}
