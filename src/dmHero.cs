/*
 * Implements the player hero as a dmCreature subclass: a coin purse split into gold, silver and
 * copper, an array of the last ten damage events, XP and mastery progression, saving and loading,
 * and the hero's side of the turn loop. Update runs every frame but takes turn actions only while
 * the game waits for a hero action, and most actions here subtract 100 from iCurrentAP;
 * EndOfTurnRecovery then ticks counters, advances resting and runs P2L upkeep. Damage arrives
 * through the two TakeDamage overloads; the int overload interrupts rest and auto-pathing, records
 * the hit and runs the dmPay2Lose hooks before the base call. A fatal result goes from DamagedBy
 * through SetKilledFlag's escapes to Died on the next Update. Player input reaches the hero
 * through UpdatePositionBasedOnPlayerInput, ProcessSelectedActor, PrepareSpecialAttack and
 * ProcessDialogResponse, and several counters are kept in script vars or the dmPay2Lose tag
 * dictionary rather than in fields.
 */
namespace DungeonMans
{
    using DungeonMans.Scripts.Dev;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// The hero's turn is paced by iCurrentAP: a value of 100 or more lets it act, and nearly every
    /// action below removes 100, so AP below 100 means the turn is spent.
    /// </summary>
    public class dmHero : dmCreature
    {
        #region Member Variables

        /// <summary>
        /// Saved and restored with the hero; GenerateAdventureString shows Exploring the land
        /// instead of the level description while this is set.
        /// </summary>
        public bool
                    bIsInOverworld;

        public int
                    iCurrentFloor;

        /// <summary>
        /// Remembered after a ranged attack so that PrepareRangedAttack and PrepareSpecialAttack
        /// can start the targeting icon on it; EndOfTurnRecovery drops it once that actor is
        /// removed or waiting on its death event.
        /// </summary>
        public dmActor
                    lastTargetedActor;

        /// <summary>
        /// Tells ProcessSelectedActor which targeting flow is running; TR_None means none, and it
        /// goes back to TR_None when a chambered power is used up or cancelled.
        /// </summary>
        public TargetingReason
                    targetReason;

        /// <summary>
        /// iCurrentXP is a running total that level-ups do not subtract from; iXPToNextLevel is the
        /// total needed for the next level, read from dmGazetteer.RequiredExperienceToLevel, and is
        /// set to 99999999 once level 15 is reached. Mastery points are earned in LevelUp and spent
        /// in AddPointToMastery.
        /// </summary>
        public int
                    iCurrentXP,
                    iXPToNextLevel,
                    iUnspentMasteryPoints;

        /// <summary>
        /// Records why the hero opened the current dialog so ProcessDialogResponse knows what a
        /// button index means; it is reset to HERODR_JustADialog before each response is handled.
        /// </summary>
        public HeroDialogReason
                    dialogReason;

        /// <summary>
        /// bUndying makes SetKilledFlag leave the hero at 1 health and makes
        /// MarkAsOmaeWaMouShindeiru do nothing; bWargod makes GetBasicHitScore return 3000 for
        /// melee, ranged and spell hit.
        /// </summary>
        public bool
                    bUndying,
                    bWargod;

        /// <summary>
        /// Name of the sprite last passed to AssignSprite; saved so LoadHeroWithSavedData can look
        /// the sprite up again by name.
        /// </summary>
        public string
                    strHeroSprite;

        /// <summary>
        /// Filled only when a save is read; WriteToSaveGame builds a fresh string with
        /// GenerateAdventureString instead of writing this field.
        /// </summary>
        public string
                    currentAdventureString;

        /// <summary>
        /// Both flags are written to the save as lowercase booleans and read back with
        /// ReadElementContentAsBoolean.
        /// </summary>
        public bool
                    bNeverLeftAcademy,
                    bHeardIntroductoryTalk;

        public int
                    engagedWithBosses;

        /// <summary>
        /// Saved as a count element followed by one element per ID, and read back positionally in
        /// that same order.
        /// </summary>
        public List<int>
                    visitedLocationIDs;

        /// <summary>
        /// The item that a pending ring, one-handed weapon or destroy dialog acts on; those
        /// ProcessDialogResponse cases set it back to null when they finish.
        /// </summary>
        public dmItem
                    itemInDialogBox;

        public LocValue
                    drawAreaMapAnchor;

        /// <summary>
        /// Counts down by one in each EndOfTurnRecovery until it reaches zero.
        /// </summary>
        public int
                    iJustStartedMonsterPartyCounter;

        public int
                    iTicksTillEncounterChance;

        /// <summary>
        /// Archetype handed to SpawnOutdoorEncounter when an encounter, rescue or ambush dialog is
        /// accepted.
        /// </summary>
        public string
                    strOverworldEncounterArc;

        /// <summary>
        /// Passed with the archetype above and set back to normal after every encounter spawn.
        /// </summary>
        public OverworldEncounterStartCondition
                    overworldEncounterStartCondition;

        /// <summary>
        /// Names of retired heroes, each able to save this hero from one lethal blow;
        /// CheckAvoidDeathFromRescuedPreviousDungeonmans removes a name when it is used, and the
        /// list is saved as a count plus one element per name.
        /// </summary>
        public List<string>
                    listMensWhoOweMeAFavor;

        /// <summary>
        /// Appearance data; its strName is saved and matched against theGame.usableHeroSpriteData
        /// on load, its sprite name is used in bCymeroMode, and its iSkinToneID picks the punch
        /// particle.
        /// </summary>
        public dmHeroData
                    heroData;

        public bool
                    bRollCreditsNow;

        public bool
                    bRetireAsInnkeeperOnMapSwitch;

        /// <summary>
        /// Set by HeroAutoPathToLocation; cleared by any damage, by EndRest and by every stop
        /// condition in TakeAutoStepTowardsGoal.
        /// </summary>
        public bool
                    bInAutoPathingMode;

        public int
                    iNumDragonorbzDropped;

        public string
                    strGenocide;

        /// <summary>
        /// Sizes lastDamages, but the same value of 10 is also the multiplier for self-inflicted
        /// lethal damage, the number of blood emitters in the deathblow effect and the level from
        /// which LevelUp uploads a leaderboard score, so changing it changes all of those.
        /// </summary>
        private const int kLastDamageRecordCount = 10;
        /// <summary>
        /// Newest damage event at index 0; each recorded hit shifts the others down one slot and
        /// drops the oldest. Slots never filled stay null.
        /// </summary>
        HeroTakeDamageEvent[] lastDamages;

        /// <summary>
        /// Saved as p2l; the weekly challenge string below is saved as week only when it is not
        /// empty.
        /// </summary>
        public bool
                    bP2LActive;

        public string
                    strP2LWeeklyChallenge;

        /// <summary>
        /// Set only for the duration of ExecuteSpecialWaitActions so TryPickupItem accepts loot
        /// while auto-pickup is off.
        /// </summary>
        public bool
                    bAllowedToPickupLootFromWaitingATurn;

        // For each type of coin that exists.
        private int[] iMoneyByCurrency;

        /// <summary>
        /// Rolled from a table whenever the hero is picked for a mouse-over look, then shown by
        /// GetBespokeTextForMouseoverTooltip.
        /// </summary>
        string randomPersonalDescription;

        #endregion // Member Variables


        #region Constructors

        /// <summary>
        /// Sets level-1 defaults and empty containers; InitInventory is called last, after every
        /// field here has been assigned.
        /// </summary>
        public dmHero()
        {
            // A full 100 AP lets the new hero act at once.
            iCurrentAP = 100;
            iCurrentXP = 0;
            iLevel = 1;
            iLightRadius = 7;
            iUnspentMasteryPoints = 0;
            engagedWithBosses = 0;

            visitedLocationIDs = new List<int>();
            targetReason = TargetingReason.TR_None;

            // Ire decay rates per second of frame time: 10 while raging, 2 once the out-of-combat
            // timer in Update has run out.
            fRageDecayPerSecondWhileBurning = 10f;
            fRageDecayPerSecondOOC = 2.0f;

            // usableHeroSpriteData may not be loaded when a hero is constructed; heroData then
            // stays null until a save load or other code assigns it, and GetPunchParticle needs it
            // set.
            if (dmUtilities.theGame.usableHeroSpriteData != null)
            {
                heroData = dmUtilities.theGame.usableHeroSpriteData[0];
            }

            listMensWhoOweMeAFavor = new List<string>();


            // The array starts as ten nulls, and GetLastDamageTakenList returns those nulls as
            // well.
            lastDamages = new HeroTakeDamageEvent[kLastDamageRecordCount];
            ArchetypeName = "dungeonmans_player_hero";

            // Four slots indexed by CoinType, all starting at zero.
            iMoneyByCurrency = new int[4];


            bP2LActive = false;
            strP2LWeeklyChallenge = "";

            InitInventory();

        }

        /// <summary>
        /// With bUndying set the call is ignored; EndOfTurnRecovery clears bOmaeWaMouShindeiru
        /// every turn in any case.
        /// </summary>
        public override void MarkAsOmaeWaMouShindeiru()
        {
            if (bUndying)
            {
                return;
            }
            base.MarkAsOmaeWaMouShindeiru();
        }

        /// <summary>
        /// Splits the price into gold, silver and copper the way ChangeMoney does, then compares
        /// the purse denomination by denomination from gold down. For 12345 coppers that is 1 gold,
        /// 23 silver, 45 copper: a purse of 2g 0s 0c passes at the gold test, 1g 22s 99c fails at
        /// silver. These early answers agree with a plain copper-total comparison when silver and
        /// copper each lie between 0 and 99, which is where ConvertCurrency leaves them.
        /// </summary>
        public bool CanAfford( int iCoppers )
        {
            int[] deltas = new int[4];

            // Prices of 10000 coppers or more carry whole gold pieces; 100 copper per silver and
            // 100 silver per gold match the carries in ConvertCurrencyInternal.
            if( iCoppers >= 10000 )
            {
                deltas[(int)CoinType.CT_GOLD] = iCoppers / 10000;
                iCoppers -= deltas[(int)CoinType.CT_GOLD] * 10000;
            }

            if (iCoppers >= 100)
            {
                deltas[(int)CoinType.CT_SILVER] = iCoppers / 100;
                iCoppers -= deltas[(int)CoinType.CT_SILVER] * 100;
            }

            deltas[(int)CoinType.CT_COPPER] = iCoppers;

            // More gold than the price's gold part covers the remaining silver and copper, since
            // each of those parts is under 100.
            int diff = iMoneyByCurrency[(int)CoinType.CT_GOLD] - deltas[(int)CoinType.CT_GOLD];
            if( diff > 0 )
            {
                return true;
            }
            else if( diff < 0 )
            {
                return false;
            }

            diff = iMoneyByCurrency[(int)CoinType.CT_SILVER] - deltas[(int)CoinType.CT_SILVER];
            if( diff > 0 )
            {
                return true;
            }
            else if( diff < 0 )
            {
                return false;
            }

            // Gold and silver tie, so copper alone decides, and equal counts still afford the
            // price.
            diff = iMoneyByCurrency[(int)CoinType.CT_COPPER] - deltas[(int)CoinType.CT_COPPER];
            if( diff < 0 )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the purse with a fresh zeroed four-slot array.
        /// </summary>
        public void RemoveAllMoney()
        {
            iMoneyByCurrency = new int[4];
        }

        /// <summary>
        /// Raw count of one denomination, not a copper total.
        /// </summary>
        public int GetCurrency( CoinType c)
        {
            return iMoneyByCurrency[(int)c];
        }

        /// <summary>
        /// Adds a signed copper amount by pushing its gold and silver parts straight into those
        /// slots and the remainder into copper, then lets ConvertCurrency carry or borrow. With 0g
        /// 5s 20c and -250: silver drops by 2 to 3, copper becomes 20 - 50 = -30, and
        /// ConvertCurrency borrows one silver to leave 0g 2s 70c, which is 270 coppers.
        /// </summary>
        public void ChangeMoney( int iCoppers )
        {

            // Math.Abs lets negative amounts split too; C# integer division truncates toward zero,
            // so -25000 gives -2 gold and leaves -5000 to split further.
            if( Math.Abs(iCoppers) >= 10000 )
            {
                int goldDelta = iCoppers / 10000;
                iMoneyByCurrency[(int)CoinType.CT_GOLD] += goldDelta;
                iCoppers -= goldDelta * 10000;
            }

            if( Math.Abs(iCoppers) >= 100 )
            {
                int silverDelta = iCoppers / 100;
                iMoneyByCurrency[(int)CoinType.CT_SILVER] += silverDelta;
                iCoppers -= silverDelta * 100;
            }

            iMoneyByCurrency[(int)CoinType.CT_COPPER] += iCoppers;

            // Individual slots may be negative or above 99 at this point; the conversion below
            // brings copper and silver back into range.
            ConvertCurrency();
        }

        /// <summary>
        /// Carries copper into silver first and silver into gold second, so a copper borrow that
        /// drives silver negative is settled by the following silver step.
        /// </summary>
        public void ConvertCurrency()
        {
            // Don't let the player's gold drop below zero.
            if( iMoneyByCurrency[(int)CoinType.CT_GOLD] < 0 )
            {
                iMoneyByCurrency[(int)CoinType.CT_GOLD] = 0;
            }

            ConvertCurrencyInternal(CoinType.CT_COPPER, CoinType.CT_SILVER);
            ConvertCurrencyInternal(CoinType.CT_SILVER, CoinType.CT_GOLD);
        }

        /// <summary>
        /// Brings cFrom into 0 to 99 by borrowing or carrying 100 units at a time and moves the net
        /// count into cTo. Copper at -130 takes two borrows to reach 70 and cTo falls by 2; copper
        /// at 250 takes two carries to reach 50 and cTo rises by 2. The loops run once per 100
        /// units moved.
        /// </summary>
        private void ConvertCurrencyInternal(CoinType cFrom, CoinType cTo)
        {
            int iConvertedCurrency = 0;
            while( iMoneyByCurrency[(int)cFrom] < 0 )
            {
                --iConvertedCurrency;
                iMoneyByCurrency[(int)cFrom] += 100;
            }
            while( iMoneyByCurrency[(int)cFrom] >= 100 )
            {
                ++iConvertedCurrency;
                iMoneyByCurrency[(int)cFrom] -= 100;
            }

            iMoneyByCurrency[(int)cTo] += iConvertedCurrency;
        }

        #endregion // Constructors


        #region Methods

        /// <summary>
        /// Besides the base assignment, stores the sprite's name for saving and sets its drawSort
        /// to 0.1.
        /// </summary>
        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);

            strHeroSprite = _sprite.Name;

            sprite.drawSort = 0.1f;
        }

        /// <summary>
        /// Does nothing while a clean cache exists. After a real recalculation it clears the shared
        /// dmSpecialPower.tooltipInfoForPowers and sets theGame.bHexMode from one bit of
        /// enabledClassFeatures, so both follow every cache rebuild.
        /// </summary>
        protected override void RecalculateAndCacheCombatStats()
        {
            if (
                  battleDataCache != null
               && battleDataCache.bCacheIsDirty == false)
            {
                return;
            }

            base.RecalculateAndCacheCombatStats();
            dmSpecialPower.tooltipInfoForPowers.Clear();
            dmUtilities.theGame.bHexMode = ((enabledClassFeatures & 0x04000000L) != 0) ? true : false;
        }


        /// <summary>
        /// Lets the base class handle the hit first, then uses the damage it reports to size an
        /// extra bleed when player_bleed_on_damage is set and the hit has a piercing or slashing
        /// bit. The returned value is the base result; the bleed is not added to it.
        /// </summary>
        public override int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            int iAppliedDamage = base.TakeDamage(incomingDamage, theAttacker);

            int ipayBleed = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_bleed_on_damage);
            if( ipayBleed > 0 )
            {
                if (
                     ((incomingDamage.typeOfDamage & DamageTypes.DT_PIERCING) > 0 )
                  || ((incomingDamage.typeOfDamage & DamageTypes.DT_SLASHING) > 0) )
                {
                    // Bleed per tick is the applied damage times the modifier percent, divided by
                    // 5: 40 damage at 50 gives 40 * 0.5 = 20, then 4. Results that truncate to 0
                    // add no effect.
                    int iAddedBleedDamage = (int)((float)iAppliedDamage * (ipayBleed * 0.01f));
                    iAddedBleedDamage /= 5;
                    if (iAddedBleedDamage > 0)
                    {
                        dmStatusEffect bleedEffect = AddNewStatusEffect("p2l_extra_bleed_on_hit", theAttacker);
                        // If the returned effect already carries recurring damage, the dice string
                        // of its first entry is rolled and carried forward, so repeated hits add
                        // onto one bleed rather than starting over.
                        int iStacksForward = 0;
                        if (bleedEffect.RecurringDamage.Count > 0)
                        {
                            iStacksForward = dmUtilities.RollDice(bleedEffect.RecurringDamage[0].strAddedDamage);
                        }

                        // Both duration fields are overwritten and the recurring list is rebuilt
                        // with a single bleed entry holding the new total.
                        bleedEffect.iDurationRemaining = 500;
                        bleedEffect.iDuration = 5;
                        bleedEffect.RecurringDamage.Clear();
                        bleedEffect.RecurringDamage.Add( new dmDamageModifier( "bleed," + (iAddedBleedDamage + iStacksForward) + ",0" ) );

                    }
                }
            }

            return iAppliedDamage;

        }

        /// <summary>
        /// Every hit stops resting and auto-pathing, wakes a sleeping hero, drops queued movement,
        /// turns pets on a monster attacker, records the hit, runs the P2L damage hooks, and only
        /// then passes to the base implementation. Because of that order, any health read inside
        /// P2L_OnTakeDamage is taken before this call's base step.
        /// </summary>
        protected override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            bShouldInterruptRest = true;
            if (damageSource == this)
            {
                // Reason shown by UpdateRestingState when the hero damaged itself.
                strInterruptRestReason = "Stop hurting yourself!";
            }

            if (tirednessState == ETirednessState.asleep)
            {
                EndSleepState();
            }

            bInAutoPathingMode = false;
            dmUtilities.theGame.theInput.ClearQueuedMovement();


            dmGame theGame = dmUtilities.theGame;
            // Pets with allegiance_dmans_pet whose goal is empty or the hero switch their goal to
            // the attacking monster; pets already chasing something else keep their goal.
            if (damageSource is dmMonster)
            {
                foreach( dmActor eachActor in theGame.allUpdateActors )
                {
                    if( eachActor is dmMonster )
                    {
                        dmMonster eachMonster = eachActor as dmMonster;
                        if(eachMonster.strMyAllegiance == "allegiance_dmans_pet")
                        {
                            if(eachMonster.goalObject == null || eachMonster.goalObject == this)
                            {
                                eachMonster.goalObject = damageSource;
                            }
                        }
                    }
                }
            }

            // Hits taken while the hero is already dead or waiting on its death event are not
            // recorded.
            if (bDead == false && bKilledAndNeedToHandleDeadEvent == false)
            {
                HeroTakeDamageEvent tempDamageEvent = new HeroTakeDamageEvent();
                tempDamageEvent.attacker = damageSource;
                // Share of max health this hit represents, so 30 damage against 120 max health is
                // 0.25.
                tempDamageEvent.fPercentOfMaxHealth = (float)incomingDamage / (float)maxHealth;
                tempDamageEvent.iTurnDamageWasTaken = theGame.iTurnCounter;
                tempDamageEvent.damageTaken = incomingDamage;
                // Shifts from the back so each slot copies its neighbour before that neighbour is
                // overwritten; whatever was in the last slot falls off.
                for( int c = kLastDamageRecordCount-1; c > 0; --c )
                {
                    lastDamages[c] = lastDamages[c - 1];
                }

                lastDamages[0] = tempDamageEvent;
	        }

            P2L_OnTakeDamage(incomingDamage);


            return base.TakeDamage(incomingDamage, damageSource);
        }

        /// <summary>
        /// The single | binds tighter than &amp;&amp;, so the test reads useMe != null &amp;&amp;
        /// (AP at least 100 or bDontChargeAP). The P2L rules may consume, drop or block the item
        /// and return false, and then base.UseConsumable is skipped.
        /// </summary>
        public override void UseConsumable(dmConsumable useMe, dmGame theGame, bool bDontChargeAP = false)
        {
            if (useMe != null && (iCurrentAP >= 100) | bDontChargeAP)
            {
                if (!P2L_ApplyConsumableRulesAndCheckIfUsable(useMe))
                {
                    return;
                }

                base.UseConsumable(useMe, theGame, bDontChargeAP);
            }
        }

        /// <summary>
        /// Applies the P2L consumable rules in order and returns whether the normal use should go
        /// ahead. Instant death, the sleepy drop, an active cooldown and the wound cure each stop
        /// the use; the poison and stun penalties are added while the use continues.
        /// </summary>
        private bool P2L_ApplyConsumableRulesAndCheckIfUsable( dmConsumable useMe )
        {
            if( dmPay2Lose.GetModifier( EPay2LoseModifiers.bs_consumables_kill ) > 0 )
            {
                // maxHealth times kLastDamageRecordCount (10) is dealt as a self-hit, and the
                // epitaph is set after it.
                TakeDamage(maxHealth * kLastDamageRecordCount, this);
                dmPay2Lose.SetForcedEpitaph(GetHeroNameAndTitle() + " chose to use a Consumable Item, and was immediately struck dead.");
                dmAudio.PlayFX("p2l_choice");
                return false;
            }

            if( tirednessState == ETirednessState.tired )
            {
                // Only while tired: rolls of 1 to 15 on 1d100 throw the item onto a nearby tile as
                // loot instead of using it.
                if( dmUtilities.RollDice("1d100") <= 15 )
                {
                    RemoveItemFromInventory(useMe, false);

                    WorldTile tileTossToward = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                    dmUtilities.TossLoot( Location, tileTossToward.Location, useMe, true );

                    dmAudio.PlayFX("p2l_popup");
                    dmUtilities.theGame.AddStringToLog("^1Sleepy Head:^7 ^3" + Name + "^7 was so dang tired [he] ^1dropped^7 [his] " + useMe.GetName() + "^7 on the ground!", this);
                    return false;                    
                }
            }


            // The remaining cooldown is stored as a string in the dmPay2Lose tag dictionary;
            // P2L_EndOfTurnRecovery counts it down by one each turn, and a missing or empty entry
            // counts as zero.
            int iConsCooldown = dmPay2Lose.GetModifier(EPay2LoseModifiers.consumable_cooldown);
            if (iConsCooldown > 0)
            {
                string strCooldown = dmPay2Lose.GetStringFromTagDictionary("consumable_cooldown");
                int iCurrentCooldown = 0;
                if (!string.IsNullOrEmpty(strCooldown))
                {
                    iCurrentCooldown = dmUtilities.GetIntValue(strCooldown);
                }

                if (iCurrentCooldown > 0)
                {
                    dmAudio.PlayUIFX("ui_failure");
                    fActorShake += 0.5f;

                    dmUtilities.theGame.AddStringToLog("^1Consumable Cooldown:^7 ^3" + Name + "^7 can't use consumables for the next " + iCurrentCooldown + " " + dmUtilities.Pluralize("round", iCurrentCooldown) + ".");
                    return false;
                }
                else
                {
                    // Using a consumable starts a new cooldown equal to the modifier, so a value
                    // of 3 blocks consumables until three end-of-turn ticks have passed.
                    dmPay2Lose.AddStringToTagDictionary("consumable_cooldown", iConsCooldown.ToString());
                    dmUtilities.theGame.AddStringToLog("^1Consumable Cooldown:^7 ^3" + Name + "^7 used a consumable and cannot do so again for " + iConsCooldown + " " + dmUtilities.Pluralize("round", iConsCooldown) + ".");
                }
            }



            // When 1d100 rolls at or under consumable_poison, a poison effect is added to the
            // hero.
            int iConsPoisonChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.consumable_poison);
            if (iConsPoisonChance > 0)
            {
                if (dmUtilities.RollDice("1d100") <= iConsPoisonChance)
                {
                    dmStatusEffect poison = AddNewStatusEffect("p2l_consumable_poison", this);
                    if (poison != null)
                    {
                        dmAudio.PlayUIFX("debuff_generic");

                        // Poison per recurrence is 15 percent of max health, truncated: 80 max
                        // health gives 12.
                        int iPoisonAmt = (int)(maxHealth * 0.15f);
                        poison.RecurringDamage.Add(new dmDamageModifier("poison," + (iPoisonAmt) + ",0"));

                        dmUtilities.theGame.AddStringToLog("^1Consumable Poison:^7 ^3" + Name + "^7 is struck with a lethal ^pPoison^7!");
                    }
                }
            }

            int iConsStunCount = dmPay2Lose.GetModifier(EPay2LoseModifiers.consumable_stun);
            if (iConsStunCount > 0)
            {
                // Each stun count adds 100 AP of penalty at end of turn, one lost action per
                // count.
                iSpecialAPPenaltyAtEndOfTurn += iConsStunCount * 100;
                dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_player_consumable_stun").Location = Location;
                dmAudio.PlayFX("p2l_popup");

                dmUtilities.theGame.AddStringToLog("^1Consumable Stun:^7 ^3" + Name + "^7 uses a consumable and ^1cannot act^7 for the next " + iConsStunCount + " " + dmUtilities.Pluralize("round", iConsStunCount) + "!");
            }


            // While wounded, a wound-curing item heals one wound instead of its normal effect
            // unless wounding_prevent_potions_heal is set. The item is identified, removed from
            // the game and 100 AP charged right here, so returning false keeps the base from using
            // it a second time.
            if( useMe.bCuresWound )
            {
                if( P2L_AmWounded() && dmPay2Lose.GetModifier( EPay2LoseModifiers.wounding_prevent_potions_heal ) < 1 )
                {
                    dmUtilities.AddStringToLog("^3" + useMe.GetName() + "'s^7 restorative properties are spent on healing a lingering wound.");
                    dmEmitter healEmit = dmUtilities.theGame.SpawnEmitterFromArchetype("heal_burst_emitter");
                    healEmit.Location = Location;
                    healEmit.sfx_launch = "healing_wind_chimes";
                    P2L_RemoveWound();
                    dmGazetteer.IdentifyMe(useMe);
                    useMe.RemoveMeFromGame(dmUtilities.theGame);
                    iCurrentAP -= 100;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs every damage-triggered P2L modifier for one hit in sequence; only the deathblow
        /// ends the method early, after setting health to -9999.
        /// </summary>
        private void P2L_OnTakeDamage(int iDamageAmount)
        {
            dmGame theGame = dmUtilities.theGame;

            if(dmPay2Lose.GetModifier(EPay2LoseModifiers.bs_deathblow) > 0)
            {
                // Only a roll of exactly 1 on 1d1000 triggers, a one-in-a-thousand chance per hit.
                if( (1 == dmUtilities.RollDice("1d1000")) )
                {
                    dmEmitter deadEmit = theGame.SpawnEmitterFromArchetype("emitter_deathblow_dead_hero");
                    deadEmit.Location = Location;
                    deadEmit.AssignSpriteToAllParticles(sprite);

                    dmEmitter alertEmit = theGame.SpawnEmitterFromArchetype("emitter_deathblow_alert");
                    alertEmit.Location = Location;

                    dmEmitter bloodEmit = theGame.SpawnEmitterFromArchetype("emitter_blood_and_guts");
                    bloodEmit.Location = Location;

                    theGame.DelayNextPhaseForSeconds(2.0f);
                    health = -9999;
                    dmAudio.StopEverything();
                    dmAudio.PlayUIFX("p2l_choice");

                    // Spawns kLastDamageRecordCount (10) blood emitters with start delays 0.2 s
                    // apart, each placed with a random offset of up to one tile.
                    for (int e = 0; e < kLastDamageRecordCount; ++e )
                    {
                        dmEmitter bloodEmitter = theGame.SpawnEmitterFromArchetype("blood_impact_emitter");
                        bloodEmitter.Location = Location;
                        bloodEmitter.SetExactLocation(new Vector2(Location.X + ((float)dmUtilities.RandomDouble() - 1), Location.Y + ((float)dmUtilities.RandomDouble() - 1.5f)));
                        bloodEmitter.SetStartDelay(0.2f * (float)e);
                    }

                    dmPay2Lose.SetForcedEpitaph(GetHeroNameAndTitle() + " had a 1 in 1000 chance of dying from any damage taken, and [his] luck finally ran out.");
                    return;
                }
            }

            // The ratio modifier is a percent: 30 allows wounds while health is below 30 percent
            // of max, and then only when 1d100 rolls below wounding_chance.
            float fWoundingDamageRatio = dmPay2Lose.modifiers[(int)EPay2LoseModifiers.wounding_damage_ratio];
            fWoundingDamageRatio /= 100f;
            if( fWoundingDamageRatio > 0 )
            {
                if( GetHealthRatio() < fWoundingDamageRatio )
                {
                    int iWoundingChance = dmPay2Lose.GetModifier( EPay2LoseModifiers.wounding_chance );
                    if( dmUtilities.RollDice("1d100") < iWoundingChance )
                    {
                        P2L_AddWound();
                    }                
                }
            }



            // Check to see if we are pained and lose an action.
            int iPaintActionLostChance = dmPay2Lose.modifiers[(int)EPay2LoseModifiers.player_action_lost_on_big_hit];
            if( iPaintActionLostChance > 0)
            {
                // Threshold is a percent of max health: 25 with 200 max health means hits above 50
                // damage cost an action.
                float fDamageNeededForPain = maxHealth * (iPaintActionLostChance  / 100f);

                if( iDamageAmount > fDamageNeededForPain )
                {
                    // The penalty is skipped once AP is at -100 or lower, so repeated big hits
                    // cannot push AP below -200 this way.
                    if (iCurrentAP > -100)
                    {
                        theGame.SpawnEmitterFromArchetype("emitter_player_pain").Location = Location;
                        dmAudio.PlayFX("p2l_popup");
                        iCurrentAP -= 100;
                        theGame.AddStringToLog("^1PAIN!: ^3" + Name + "^7 is sickened with pain from the blow and loses an action!");
                    }
                }
            }


            int iPain2OwnItemChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.inventory_break_on_damage);
            if (iPain2OwnItemChance > 0)
            {
                int iChanceToHit = iPain2OwnItemChance;
                if (dmUtilities.RollDice("1d100") <= iChanceToHit)
                {
                    // Up to 100 random picks looking for an unequipped inventory item; equipped
                    // picks are thrown back. If no pick succeeds, nothing breaks.
                    int itrys = 100;
                    dmItem breakingItem = null;
                    while (itrys > 0 && (breakingItem == null))
                    {
                        itrys -= 1;
                        breakingItem = GetRandomInventoryItem();
                        if (breakingItem != null)
                        {
                            if (breakingItem.bEquipped)
                            {
                                breakingItem = null;
                            }
                        }
                    }

                    if (breakingItem != null)
                    {
                        theGame.AddStringToLog("^1ITEM BREAK!: ^3" + Name + "'s^7 " + breakingItem.GetName() + " was shattered by the force of the blow!");
                        BreakItemWithParticle(breakingItem);
                    }
                }
            }


            int iPain2OwnArmorChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.armor_break_on_hit);
            if (iPain2OwnArmorChance > 0)
            {
                int iChanceToHit = iPain2OwnArmorChance;
                if (dmUtilities.RollDice("1d100") <= iChanceToHit)
                {
                    // Picks random slots, skipping both hands and the ranged slot, until one holds
                    // an item or 100 tries are used; the first equipped item found is broken.
                    int itrys = 100;
                    dmItem breakingItem = null;
                    while (itrys > 0 && (breakingItem == null))
                    {
                        itrys -= 1;
                        // RandomInt modulo ES_MAX_POSITIONS maps the roll onto a slot index.
                        ESlot rndSlot = (ESlot)(dmUtilities.RandomInt() % (int)ESlot.ES_MAX_POSITIONS);
                        if (rndSlot != ESlot.ES_LeftHand && rndSlot != ESlot.ES_RightHand && rndSlot != ESlot.ES_Ranged)
                        {
                            breakingItem = equippedItems[(int)rndSlot];
                            if (breakingItem != null)
                            {
                                theGame.AddStringToLog("^1ITEM BREAK!: ^3" + Name + "^7's equipped " + breakingItem.GetName() + " was shattered by the force of the blow!");
                                BreakItemWithParticle(breakingItem);
                            }
                        }
                    }
                }
            }


            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.player_permanent_damage) > 0)
            {
                // The stored value is passed through RollDice, increased by one and written back,
                // and RecalculateStats then runs.
                int iDmgToApply = dmUtilities.RollDice(GetScriptVar("p2l_maxhealth_permanent_wounds"));
                ++iDmgToApply;
                SetScriptVar_Old("p2l_maxhealth_permanent_wounds", iDmgToApply.ToString() , dmScriptVar.EVarFlags_Action.action_none);
                RecalculateStats();
            }

            // With hide_hero_health set, a fresh line from hidden_health_lies replaces the shown
            // health text on every hit, or uh... once health is 1 or less.
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.hide_hero_health) > 0)
            {
                string strBogusString = dmUtilities.RollOnTable("hidden_health_lies");
                if( health <= 1)
                {
                    strBogusString = "uh...";
                }
                SetScriptVar_Old("hidden_health_string", strBogusString , dmScriptVar.EVarFlags_Action.action_none);
            }
        }

        /// <summary>
        /// Wounds are status effects whose archetype name contains p2l_wound, numbered from 1. A
        /// sixth wound is fatal; otherwise the next number is appended, so two existing wounds add
        /// p2l_wound_03. Because the count here is below five, the suffix stays within 01 to 05.
        /// </summary>
        public void P2L_AddWound()
        {
            dmGame theGame = dmUtilities.theGame;
            int iNumWounds = 0;
            statusEffects.ForEach((dmStatusEffect s) => { iNumWounds += s.ArchetypeName.Contains("p2l_wound") ? 1 : 0; });

            if (iNumWounds >= 5)
            {
                dmEmitter alertEmit = theGame.SpawnEmitterFromArchetype("emitter_fatal_wound_alert");
                alertEmit.Location = Location;

                dmEmitter bloodEmit = theGame.SpawnEmitterFromArchetype("emitter_blood_and_guts");
                bloodEmit.Location = Location;

                dmAudio.PlayFX("p2l_choice");

                theGame.DelayNextPhaseForSeconds(2.0f);
                health = -9999;
                dmPay2Lose.SetForcedEpitaph(GetHeroNameAndTitle() + " fell in battle after receiving too many deep wounds.");
                return;
            }

            string strWoundName = dmUtilities.RollOnTable("wound_name_chart");
            dmStatusEffect theWound = AddNewStatusEffect( "p2l_wound_0" + (iNumWounds + 1).ToString(), this );
            // A table-rolled name replaces the effect's name and also fills its character-sheet
            // and status lines.
            theWound.Name = strWoundName;
            theWound.strCharacterSheetName = "^1" + "Wound " + (iNumWounds + 1).ToString() + ": " + strWoundName + "^7";
            theWound.strStatusCode = theWound.strCharacterSheetName;

            dmEmitter alertEmit1 = theGame.SpawnEmitterFromArchetype("emitter_wound_alert");
            alertEmit1.Location = Location;

            dmAudio.PlayFX("p2l_popup");
        }

        /// <summary>
        /// Removes the highest-numbered wound, which matches the newest when wounds are numbered
        /// without gaps from 1; returns false when there is none.
        /// </summary>
        public bool P2L_RemoveWound()
        {
            int iNumWounds = 0;
            statusEffects.ForEach((dmStatusEffect s) => { iNumWounds += s.ArchetypeName.Contains("p2l_wound") ? 1 : 0; });

            if (iNumWounds == 0)
            {
                return false;
            }

            RemoveStatusEffect("p2l_wound_0" + iNumWounds.ToString());
            return true;
        }

        /// <summary>
        /// Same archetype-name test as the wound count above.
        /// </summary>
        public bool P2L_AmWounded()
        {
            return statusEffects.Exists((dmStatusEffect s) => s.ArchetypeName.Contains("p2l_wound"));
        }

        /// <summary>
        /// Called with the new hunger state. Becoming hungry either kills the hero when
        /// hunger_you_die is set, or adds the p2l_mad_hungry effect with an extra damage-dealt
        /// modifier under hunger_less_damage; becoming fed removes that effect.
        /// </summary>
        public void OnHungerStateChange(bool bIsHungry)
        {
            if (bIsHungry)
            {
                if( dmPay2Lose.GetModifier( EPay2LoseModifiers.hunger_you_die) > 0)
                {
                    dmAudio.PlayFX("p2l_choice");
                    dmPay2Lose.SetForcedEpitaph(GetHeroNameAndTitle() + " decided to challenge hunger, and lost.");
                    TakeDamage(maxHealth * kLastDamageRecordCount, this);
                    return;
                }

                dmStatusEffect madHungryOfNoFood = AddNewStatusEffect("p2l_mad_hungry", this);

                if( dmPay2Lose.GetModifier( EPay2LoseModifiers.hunger_less_damage) > 0)
                {
                    madHungryOfNoFood.DamageDealtModifiers.Add( new dmDamageModifier("any,0,-0.5") );
                }

                dmUtilities.theGame.AddStringToLog("^3" + this.Name + "^7 is ^1Mad Hungry^7 and fighting on an empty stomach! Hunt some ^2Beasts^7 or ^2Greater Beasts^7 to find food.");
                dmAudio.PlayUIFX("debuff_generic");
                fActorShake += 1.0f;
                dmUtilities.theGame.DelayNextPhaseForSeconds(2.0f);

                dmEmitter alertEmit = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_mad_hungry_alert");
                alertEmit.Location = Location;
            }
            else
            {
                RemoveStatusEffect("p2l_mad_hungry");
            }
        }

        /// <summary>
        /// Returns a new list, so callers cannot change the internal array; it holds ten entries,
        /// newest first, with null for slots never filled.
        /// </summary>
        public List<HeroTakeDamageEvent> GetLastDamageTakenList()
        {
            return new List<HeroTakeDamageEvent>(lastDamages);
        }

        /// <summary>
        /// Looks for a slightly_tarnished_ring in one ring slot. When found, the ring leaves the
        /// game and a broken_tarnished_ring is equipped in its place before the once-per-hero flag
        /// is read, so a ring is spent even when the flag is already set. Returns true only on the
        /// first use, after setting the flag.
        /// </summary>
        bool CheckForSurvivalRing(ESlot ringslot)
        {
            dmItem possiblyMyRing = GetItemForSlot(ringslot);
            if (possiblyMyRing == null || possiblyMyRing.ArchetypeName != "slightly_tarnished_ring")
            {
                return false;
            }

            // Remove the ring and use it.
            RemoveItemFromSlot(ringslot, dmUtilities.theGame, true, true, true);
            possiblyMyRing.RemoveMeFromGame(dmUtilities.theGame);

            dmItem brokenVersion = dmUtilities.theGame.SpawnItemFromArchetype("broken_tarnished_ring");
            EquipItemInSlot(brokenVersion, ringslot);

            // Check if we already used one.
            if (GetScriptVar("hero_survived_via_tarnished_ring") == "true")
            {
                return false;
            }

            // Okay, it went off, set the flag so it can't trigger again.
            SetScriptVar_String("hero_survived_via_tarnished_ring", "true");
            return true;
        }

        /// <summary>
        /// Leaves the hero at 1 health, ends the monster turn at once and strips detrimental status
        /// effects.
        /// </summary>
        void DoPreventDeathAndCleanUpEffects()
        {
            dmGame theGame = dmUtilities.theGame;

            health = 1;
            theGame.EndMonsterTurnImmediately();
            // Effects are gathered first and removed in a second loop, so statusEffects is not
            // changed while it is being indexed.
            List<dmStatusEffect> toRemove = new List<dmStatusEffect>();
            for (int i = 0; i < statusEffects.Count; i++)
            {
                dmStatusEffect effect = statusEffects[i];
                if (effect.IsDetrimental())
                {
                    toRemove.Add(effect);
                }
            }
            foreach (dmStatusEffect effect in toRemove)
            {
                RemoveStatusEffect(effect);
            }
        }

        /// <summary>
        /// Spends one favor: the hero is held at 1 health, a random name is drawn and removed from
        /// the list, and that retired hero is read in, placed at tile (1,1) and handed to the
        /// dmscript_retired_adventurer_save_the_day script with its start and a clear tile next to
        /// the hero. An empty or null list means no rescue.
        /// </summary>
        bool CheckAvoidDeathFromRescuedPreviousDungeonmans()
        {
            if (listMensWhoOweMeAFavor == null || listMensWhoOweMeAFavor.Count == 0)
            {
                return false;
            }

            DoPreventDeathAndCleanUpEffects();

            dmGame theGame = dmUtilities.theGame;

            // Pick a random man from our list to save the day.
            string strRandomSavior = listMensWhoOweMeAFavor[dmUtilities.RandomInt() % listMensWhoOweMeAFavor.Count];
            listMensWhoOweMeAFavor.Remove(strRandomSavior);

            dmRetiredDungeonmansMonster ourSaviourSprite = theGame.ReadRetiredDungeonmansAdventurerActor(strRandomSavior);
            ourSaviourSprite.Location = new LocValue(1, 1);
            theGame.theCurrentLevel.AddObjectToTile(ourSaviourSprite, ourSaviourSprite.Location.X, ourSaviourSprite.Location.Y);
            LocValue destination = theGame.theCurrentLevel.FindClearSpaceAdjacentTo(Location);

            object[] ainParams = new object[3];
            ainParams[0] = ourSaviourSprite;
            ainParams[1] = ourSaviourSprite.Location;
            ainParams[2] = destination;
            // The script is found by name on dmSpecialPower through reflection and invoked on a
            // new instance with (actor, start, destination).
            System.Reflection.MethodInfo mi = (typeof(dmSpecialPower).GetMethod("dmscript_retired_adventurer_save_the_day"));
            dmSpecialPower scriptCaller = new dmSpecialPower();
            mi.Invoke(scriptCaller, ainParams);

            return true;
        }

        /// <summary>
        /// Temporarily shifts sprite.xLoc to a costume column, sets the vertical offset by movement
        /// state, sets glow, draws through the base class, then undoes the shift.
        /// </summary>
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            WorldTile tile = theGame.theCurrentLevel.GetTile(Location);
            if (tile == null)
            {
                return;
            }

            if (theGame.gamepadAnalogArrow != null)
            {
                // Put our analog-stick targeting arrow to just above us.
                theRenderer.fForcedDrawSortValue += 0.04f;
                theGame.gamepadAnalogArrow.Draw(theRenderer, this.smoothMovement.vCurrentPosition + new Vector2(0.5f, 0.5f));
                // Restores the sort value so later draws are not lifted as well.
                theRenderer.fForcedDrawSortValue -= 0.04f;
            }

            // The overworld uses the next sprite column over and forest tiles the one after that:
            // one or two sprite widths added to xLoc.
            int fullSheetCostume = 0;

            if (theGame.theCurrentLevel is dmOverworldArea)
            {
                fullSheetCostume += sprite.Width;

                if (tile.iTerrain == TerrainType.TT_FOREST)
                {
                    fullSheetCostume += sprite.Width;
                }
                iVerticalOffsetFromBottomOfSprite = -4;
            }
            else if( DoneSmoothMoving() )
            {
		        // Offsets by movement stage: -8 when settled or half moved, -12 early in a move,
		        // -4 in the overworld; tempo mode replaces the settled value with -4 plus its
		        // shake.
		        iVerticalOffsetFromBottomOfSprite = -8;

		        if( bInTempoDrawMode )
		        {
			        Vector2 temposDrawShake = SetTempoDrawPosition();

			        iVerticalOffsetFromBottomOfSprite = -4 + (int)temposDrawShake.Y;
			        iHorizontalOffsetFromLeftOfTile = (int)temposDrawShake.X;
		        }
            }
	        else if( HalfDoneSmoothMoving() )
	        {
		        iVerticalOffsetFromBottomOfSprite = -8;
	        }
	        else if( DoneSmoothMoving() == false )
	        {
		        iVerticalOffsetFromBottomOfSprite = -12;
	        }

            sprite.xLoc += fullSheetCostume;

            // Stremf above 9000 switches to a gold glow at full scale; otherwise, unless this hero
            // is theGame.sad_counter_Attacker, glow scale and magic colour are reset.
            if (currentStats[(int)CharacterStat.STAT_Stremf] > 9000)
            {
                glowEffectColor = Color.Gold;
                fActorDrawScale = 1.0f;
                sprite.magicEffectDrawColor = Color.Gold;
            }
            else if (theGame.sad_counter_Attacker != this)
            {
                fActorDrawScale = 0.0f;
                sprite.magicEffectDrawColor = Color.White;
            }

            base.DrawActor(theGame, theRenderer);

            // Undoes the column shift so sprite.xLoc is back where it was for other users of the
            // sprite.
            sprite.xLoc -= fullSheetCostume;
            theGame.bDebugHeroDrawPosition = false;
        }

        /// <summary>
        /// Runs at the end of each hero turn: clears references to removed or dying actors, counts
        /// down per-turn timers, calls the base, rebuilds the champion glow, advances resting, runs
        /// P2L upkeep and ticks the boss-portal countdown. bShouldInterruptRest is read by the
        /// resting step and the gamepad check before being cleared here, so a hit interrupts only
        /// during the turn it lands in.
        /// </summary>
        public override void EndOfTurnRecovery()
        {
            if (lastCreatureToTargetMe != null)
            {
                if (lastCreatureToTargetMe.bRemove || lastCreatureToTargetMe.bKilledAndNeedToHandleDeadEvent)
                {
                    lastCreatureToTargetMe = null;
                }
            }

            if (lastTargetedActor != null)
            {
                if (lastTargetedActor.bRemove || lastTargetedActor.bKilledAndNeedToHandleDeadEvent)
                {
                    lastTargetedActor = null;
                }
            }

            foreach (dmMastery m in masteries)
            {
                m.PrerequisitesMet(this);
            }

            // iRangerFocusRounds is set to 4 by a ranged attack in ProcessSelectedActor and falls
            // by one per turn.
            if (iRangerFocusRounds > 0)
            {
                iRangerFocusRounds--;
            }

            if (iJustStartedMonsterPartyCounter > 0)
            {
                --iJustStartedMonsterPartyCounter;
            }

            // With the mad_thirsty class feature, iMadThirstyCharges is refilled to 1 every turn.
            if ((enabledClassFeatures & (ulong)ClassFeatures.mad_thirsty) != 0)
            {
                iMadThirstyCharges = 1;
            }

            base.EndOfTurnRecovery();

            // The glow flag is rebuilt from scratch; among live effects with a glowing champion
            // rank, the last in the list sets the colour, rank 1 a translucent red and rank 2 a
            // purple.
            bChampionGlowEffect = false;
            foreach (dmStatusEffect s in statusEffects)
            {
                if (s.bRemove == false && s.iGlowingChampRank > 0)
                {
                    bChampionGlowEffect = true;
                    if (s.iGlowingChampRank == 1)
                    {
                        glowEffectColor = new Color( (byte)255, (byte)0, (byte)0, (byte)64);
                    }
                    else if (s.iGlowingChampRank == 2)
                    {
                        glowEffectColor = new Color((byte)96, (byte)0, (byte)128, (byte)192);
                    }
                }
            }


            if (bResting )
            {
                UpdateRestingState();
            }

            // A hit this turn also cancels gamepad run mode.
            if (bShouldInterruptRest)
            {
                dmUtilities.theGame.theInput.CancelGamepadRunModeBecauseEnemies();
            }

            P2L_EndOfTurnRecovery();

            bShouldInterruptRest = false;


            // Countdown kept in the need_boss_portal_near_me script var: each turn lowers it by
            // one, and on reaching zero a portal to the overworld is made near the hero unless a
            // dmGateway is already within 8 tiles.
            int needBossPortalNear = GetScriptVar_Int("need_boss_portal_near_me");
            if (needBossPortalNear > 0)
            {
                needBossPortalNear--;

                SetScriptVar_Int("need_boss_portal_near_me", needBossPortalNear);

                if ( needBossPortalNear == 0)
                {
                    if (0 >= dmUtilities.GetAllActorsOfTypeInRange<dmGateway>(Location, 8).Count)
                    {
                        dmUtilities.MakePortalToOverworldNearLocation(Location, dmUtilities.theGame.theCurrentLevel as dmDungeonLevel);
                    }
                }
            }

            bOmaeWaMouShindeiru = false;
        }

        /// <summary>
        /// Per-turn P2L upkeep: the consumable cooldown, hunger and wakefulness readouts, the
        /// wakefulness countdown that leads to sleep, and slow wound healing in the overworld or
        /// the Academy. Condition texts are appended to listConditionText on each call.
        /// </summary>
        private void P2L_EndOfTurnRecovery()
        {
            int iConsCooldown = dmUtilities.GetIntValue(dmPay2Lose.GetStringFromTagDictionary("consumable_cooldown"));
            if (iConsCooldown > 0)
            {
                --iConsCooldown;
                dmPay2Lose.AddStringToTagDictionary("consumable_cooldown", iConsCooldown.ToString());
            }



            // hunger_active holds the maximum fullness; the readout turns red while fullness in
            // tum_food is below 100.
            int iHungerMax = dmPay2Lose.GetModifier(EPay2LoseModifiers.hunger_active);

            if (iHungerMax > 0)
            {
                dmConditionText hungerText = new dmConditionText();

                int iTummyFullness = dmUtilities.GetIntValue(GetScriptVar("tum_food"));
                Color hungerColor = Color.White;
                if (iTummyFullness < 100)
                {
                    hungerColor = Color.Red;
                }

                hungerText.bDrawRoundsRemaining = false;
                hungerText.SetConditionText(
                    "Tum Fullness (" + iTummyFullness.ToString() + "/" + iHungerMax.ToString() + ")",
                    hungerColor,
                    null);

                listConditionText.Add(hungerText);
            }



            if( dmPay2Lose.GetModifier( EPay2LoseModifiers.sleepyness_active) > 0 )
            {
                int iCurrentWakefulness = dmUtilities.GetIntValue(GetScriptVar("current_wakefulness"));
                int iMaxWakefulness = dmUtilities.GetIntValue(GetScriptVar("max_wakefulness"));

                // Wakefulness falls by one per turn while awake. Reaching zero starts sleep; below
                // a fifth of the maximum makes the hero tired, so under 100 of 500; anything else
                // is not tired.
                if(iCurrentWakefulness > 0 && (tirednessState != ETirednessState.asleep) )
                { 
                    iCurrentWakefulness -= 1;
                    if( iCurrentWakefulness <= 0 )
                    {
                        BeginSleepState();
                    }
                    else if( iCurrentWakefulness < iMaxWakefulness / 5 )
                    {
                        tirednessState = ETirednessState.tired;
                    }
                    else
                    {
                        tirednessState = ETirednessState.not_tired;
                    }
                }

                dmConditionText sleepyText = new dmConditionText();
                Color sleepColor = Color.White;
                if( tirednessState == ETirednessState.tired )
                {
                    sleepColor = EvlatroColor.Yellow;
                }
                else if( tirednessState == ETirednessState.asleep )
                {
                    // While asleep, the readout uses the renderer's legendary text colour.
                    sleepColor = dmUtilities.theGame.theRenderer.GetLegendaryTextColor(sleepColor);
                }

                sleepyText.bDrawRoundsRemaining = false;
                sleepyText.SetConditionText(
                    "Wakefulness (" + iCurrentWakefulness.ToString() + "/" + iMaxWakefulness.ToString() + ")",
                    sleepColor,
                    null);

                listConditionText.Add(sleepyText);

                // Both values are written back each turn so the script vars match the local
                // copies.
                SetScriptVar_Old("current_wakefulness", iCurrentWakefulness.ToString(), dmScriptVar.EVarFlags_Action.action_none);
                SetScriptVar_Old("max_wakefulness", iMaxWakefulness.ToString(), dmScriptVar.EVarFlags_Action.action_none);
            }


            // Unless wounds are permanent, one wound heals at each turn end spent in the
            // overworld, when wounding_prevent_overworld_heals is off, or in the Academy.
            if( P2L_AmWounded() && dmPay2Lose.GetModifier( EPay2LoseModifiers.wounding_permanent ) < 1 )
            {
                bool bDoHeal = false;
                if( dmUtilities.theGame.theCurrentLevel == dmUtilities.theGame.theWorld )
                {
                    if( dmPay2Lose.GetModifier( EPay2LoseModifiers.wounding_prevent_overworld_heals ) < 1)
                    {
                        dmUtilities.theGame.AddStringToLog("^3" + Name + "'s^7 begins to heal [his] ^1Wounds^7 while traveling in the Overworld.", this);
                        bDoHeal = true;
                    }
                }
                else if( dmUtilities.theGame.theCurrentLevel is dmAcademy )
                {
                    dmUtilities.theGame.AddStringToLog("^3" + Name + "'s^7 begins to heal [his] ^1Wounds^7 while in the relative safety of The Academy.", this);
                    bDoHeal = true;
                }

                if(bDoHeal)
                {
                    dmEmitter healEmit = dmUtilities.theGame.SpawnEmitterFromArchetype("heal_burst_emitter");
                    healEmit.Location = Location;
                    healEmit.sfx_launch = "healing_wind_chimes";
                    P2L_RemoveWound();
                }

            }
        }

        /// <summary>
        /// All healing is refused, returning 0, while wounded unless bPowerThroughWounds is set.
        /// The active pet gets the same amount, and both calls pass false for the wounds flag.
        /// </summary>
        public override int GiveHealth( int givenHealth, bool bPowerThroughWounds = false)
        {
            if( P2L_AmWounded() && !bPowerThroughWounds )
            {
                return 0;
            }

            dmPetBird activePet = GetActivePet();
            if (activePet != null)
            {
                activePet.GiveHealth(givenHealth, false);
            }
            return base.GiveHealth(givenHealth, false);
        }

        /// <summary>
        /// Spawns fist weapons for any missing default hand and reapplies the hero's skin tone and
        /// hand to them on every call; Update calls this each frame.
        /// </summary>
        public override void PutDefaultWeaponsInEmptyHands()
        {
            dmGame theGame = dmUtilities.theGame;
            if (rightDefaultEmptyHand == null)
            {
                rightDefaultEmptyHand = (dmWeapon)theGame.SpawnItemFromArchetype("weapon_right_fist");
            }

            if (leftDefaultEmptyHand == null)
            {
                leftDefaultEmptyHand = (dmWeapon)theGame.SpawnItemFromArchetype("weapon_left_fist");
            }

            dmFist rdef = (rightDefaultEmptyHand as dmFist);
            dmFist ldef = (leftDefaultEmptyHand as dmFist);
            if (rdef != null)
            {
                rdef.SetSkinToneAndHand(this);
            }
            if (ldef == null)
            {
            }
            else
            {
                ldef.SetSkinToneAndHand(this);
            }
            base.PutDefaultWeaponsInEmptyHands();
        }

        /// <summary>
        /// Skin tones 0 to 2 pick their own particle, and any other id falls back to the plain one;
        /// heroData must be set.
        /// </summary>
        public override string GetPunchParticle()
        {
            switch (heroData.iSkinToneID)
            {
                case 0:
                    return "particle_attack_weapon_punch";
                case 1:
                    return "particle_attack_weapon_punch_yellow";
                case 2:
                    return "particle_attack_weapon_punch_black";
                default:
                    return "particle_attack_weapon_punch";
            }
        }





        /// <summary>
        /// Per-frame logic. Fists, ire decay, the Irked tag, the footstep timer, sprite checks and
        /// the room number are handled every frame; a pending death is handled next; turn actions
        /// run only while the game waits for the hero and is not delaying. Then exactly one of a
        /// forced skip, a queued script or the normal turn path runs.
        /// </summary>
        public override void Update(dmGame theGame)
        {
            PutDefaultWeaponsInEmptyHands();

            UpdateActorUpdate(theGame);

            if (bIsRaging)
            {
                // Ire drains at fRageDecayPerSecondWhileBurning per second of frame time while
                // raging, and rage ends when it reaches 0.
                GiveIre(((float)theGame.GameUpdateFrameDeltaTime * fRageDecayPerSecondWhileBurning) * -1.0f);
                if (ireValue <= 0)
                {
                    EndRage();
                }
            }

            // Once fTimerTillOOC has run out, ire also drains at the slower out-of-combat rate.
            fTimerTillOOC -= (float)theGame.GameUpdateFrameDeltaTime;
            if (fTimerTillOOC <= 0.0f && ireValue > 0.0f)
            {
                GiveIre(((float)theGame.GameUpdateFrameDeltaTime * fRageDecayPerSecondOOC) * -1.0f);

            }

            // The Irked condition text is present while ire is at least 50; the Exists check keeps
            // it from being added again every frame.
            if (ireValue >= 50.0f)
            {
                if (listConditionText.Exists((dmConditionText ct) => (ct.strText.Contains("Irked"))) == false)
                {
                    dmConditionText tempCT = new dmConditionText();
                    tempCT.SetConditionText("Irked", EvlatroColor.Orange, null);
                    listConditionText.Add(tempCT);
                }
            }
            else
            {
                listConditionText.RemoveAll((dmConditionText ct) => (ct.strText.Contains("Irked")));
            }



            // PlayFootstep refuses while this delay is above zero.
            if (fFootstepDelay > 0.0f)
            {
                fFootstepDelay -= (float)theGame.GameUpdateFrameDeltaTime;
            }

            // In bCymeroMode the hero sprite is set back to heroData's sprite unless a disguise is
            // active, and an idle animation starts when none is playing.
            if (theGame.bCymeroMode)
            {
                if (sprite.Name != heroData.strSpriteName && string.IsNullOrEmpty(disguiseSpriteName))  
                {
                    sprite = theGame.theRenderer.GetSpriteByName(heroData.strSpriteName);
                }

                if (sprite.currentAnim == null)
                {
                    sprite.PlayAnim(heroData.GetIdleAnim());
                }
            }

            if (theGame.theCurrentLevel?.GetTile(Location) != null)
            {
                iRoomNum = theGame.theCurrentLevel.GetTile(Location).iOwningRoom;
            }

            // A pending death set by SetKilledFlag is turned into Died here, before any turn
            // logic.
            if (bKilledAndNeedToHandleDeadEvent)
            {
                Died(myKiller);
            }
            else
            {
                if (theGame.bDelayingUpdate || (theGame.gamePhase != GameTurnPhase.WaitForHeroAction))
                {
                    return;
                }
                // Scripts can force skipped turns; each skip costs a full 100 AP and logs a line.
                if (iTurnsToForceCreatureToSkipTurnForScripts > 0)
                {
                    theGame.AddStringToLog(Name + " is skipping a turn!");
                    --iTurnsToForceCreatureToSkipTurnForScripts;
                    iCurrentAP -= 100;
                }
                else
                    if (!string.IsNullOrEmpty(strScriptToRunInsteadOfTakingTurn))
                    {
                        string funcName = strScriptToRunInsteadOfTakingTurn;
                        // Cleared before the call so the script runs once even if it queues itself
                        // again; the dmscript_ prefix is added when missing, and the turn costs
                        // 100 AP.
                        strScriptToRunInsteadOfTakingTurn = null;
                        if (!funcName.StartsWith("dmscript_"))
                        {
                            funcName = "dmscript_" + funcName;
                        }
                        object[] paramsInto = new object[3];
                        paramsInto[0] = this;
                        paramsInto[1] = Location;
                        paramsInto[2] = Location;
                        System.Reflection.MethodInfo mi = (typeof(dmSpecialPower).GetMethod(funcName));
                        dmSpecialPower scriptCaller = new dmSpecialPower();
                        mi.Invoke(scriptCaller, paramsInto);
                        iCurrentAP -= 100;
                    }


                    else {
                        // The gateway under the hero becomes theGame.currentActivatedGateway; the
                        // field is cleared first unless the game is faking an area entry next
                        // frame. With several gateways on the tile, the last one listed wins.
                        if (!theGame.bFakeUsingEnterAreaNextFrame)
                        {
                            theGame.currentActivatedGateway = null;
                        }

                        if (theGame?.theCurrentLevel != null)
                        {
                            WorldTile currenTile = theGame.theCurrentLevel.GetTile(Location);
                            if (currenTile != null)
                            {
                                foreach (dmActor obj in currenTile.ContainedObjects())

                                {
                                    if (obj is dmGateway)
                                    {
                                        theGame.currentActivatedGateway = (dmGateway)obj;
                                        continue;
                                    }
                                }
                            }
                        }
                        if (chamberedConsumable != null)
                        {
                            UpdateChamberedConsumable(theGame);
                        }
                        else
                        {
                            if (bResting || (tirednessState == ETirednessState.asleep) )
                            {
                                UpdateRestingState();
                            }
                            // Dazed and pinned each set AP to 0 for the turn and count down; while
                            // they last, the player has to press Enter or Space to continue.
                            if (bIsDazed)
                            {
                                iCurrentAP = 0;
                                --iTicksToRemainDazed;
                                if (iTicksToRemainDazed <= 0)
                                {
                                    RemoveDazeCondition();
                                }
                                else
                                {
                                    theGame.AddStringToLog("^3" + Name + " remains Dazed!");
                                    theGame.bWaitingForPlayerToPressEnterOrSpace = true;
                                }
                            }
                            if (bIsPinned)
                            {
                                iCurrentAP = 0;
                                --iTicksToRemainParalyzed;
                                if (iTicksToRemainParalyzed <= 0)
                                {
                                    RemoveParalyzedCondition();
                                }
                                else
                                {
                                    theGame.AddStringToLog("^3" + Name + " remains Paralyzed!");
                                    theGame.bWaitingForPlayerToPressEnterOrSpace = true;
                                }
                            }
                            // Multi-turn casts: each turn before the casting time is reached costs
                            // 100 AP and adds a round; once rounds equal the casting time, the
                            // chambered power fires and its own AP cost is charged.
                            if ((iCurrentAP >= 100) && (powerImCasting != null))
                            {
                                if (powerImCasting.iRoundsSpentCasting == powerImCasting.iCastingTime)
                                {
                                    int iAPCost;
                                    TryUseChamberedSpecialPower(theGame, chamberedEndLoc, chamberedTargetActor, out iAPCost);
                                    iCurrentAP -= iAPCost;
                                }
                                else
                                {
                                    theGame.bWaitingForPlayerToPressEnterOrSpace = true;
                                    theGame.AddStringToLog("^3" + Name + "^7 is casting ^3" + powerImCasting.strPowerName + "^7.");
                                    powerImCasting.iRoundsSpentCasting += 1;
                                    iCurrentAP -= 100;
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// One sleeping turn: wakefulness rises by 1d3, AP goes to 0 and ire falls by 10, floored
        /// at 0. Returns whether the hero is still asleep.
        /// </summary>
        public bool UpdateSleepingState()
        {
            int iCurrentWakefulness = dmUtilities.GetIntValue(GetScriptVar("current_wakefulness"));
            int iMaxWakefulness = dmUtilities.GetIntValue(GetScriptVar("max_wakefulness"));
            
            iCurrentWakefulness += dmUtilities.RollDice("1d3");
            iCurrentAP = 0;

            ireValue -= 10;
            if (ireValue < 0) 
            {
                ireValue = 0;
            }

            // Share of maximum wakefulness regained, e.g. 450 of 500 is 0.9.
            float fPercentSlept = (iCurrentWakefulness / (float)iMaxWakefulness);

            // With sleep_bad_in_dungeon, once past half the hero wakes on any dmDungeonLevel that
            // is not a town, the Academy, an outdoor encounter or the fallen castle.
            if( dmPay2Lose.GetModifier( EPay2LoseModifiers.sleep_bad_in_dungeon ) > 0 && fPercentSlept > 0.5f )
            {
                dmDungeonLevel dLevel = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;
                if( dLevel != null )
                {
                    if ((dLevel is dmTown) == false && (dLevel is dmAcademy) == false && (dLevel is dmOutdoorEncounter) == false && (dLevel is dmDungeonLevel_FallenCastle) == false)
                    {
                        EndSleepState();
                    }
                }

            }

            // Above 90 percent the chance to wake is (share - 0.9) * 3: 0.15 at 95 percent and 0.3
            // at full. The asleep test stops a second EndSleepState when the dungeon rule already
            // woke the hero.
            if (tirednessState == ETirednessState.asleep && (fPercentSlept > 0.9f) )
            {
                if ((float)dmUtilities.RandomDouble() < ((fPercentSlept - 0.9f) * 3f))
                {
                    EndSleepState();
                }
            }


            SetScriptVar_Old("current_wakefulness", iCurrentWakefulness.ToString(), dmScriptVar.EVarFlags_Action.action_none);
            return tirednessState == ETirednessState.asleep;
        }


        /// <summary>
        /// A sleeping hero is handled by UpdateSleepingState. Otherwise rest ends when health and
        /// stamina are both full, or on interruption with a logged reason; a normal rest turn costs
        /// 100 AP, floored at 0, and 10 ire. Returns bResting, which EndRest sets to false.
        /// </summary>
        public bool UpdateRestingState()
        {
            dmGame theGame = dmUtilities.theGame;

            if (tirednessState == ETirednessState.asleep)
            {
                return UpdateSleepingState();
            }

            if (health >= maxHealth && stamina >= maxStamina)
            {
                theGame.AddStringToLog("You feel refreshed and ready to crush more monsters!");
                EndRest();
            }
            else if (bShouldInterruptRest)
            {
                string strComplaint = "^3Rest interrupted:^7 ";
                if (!string.IsNullOrEmpty(strInterruptRestReason))
                {
                    // A reason set by TakeDamage is shown, otherwise a generic one, and the reason
                    // is cleared after use.
                    strComplaint += strInterruptRestReason;
                }
                else
                {
                    strComplaint += "Monsters!";
                }
                theGame.AddStringToLog(strComplaint);
                fActorShake += 0.5f;
                EndRest();
                bShouldInterruptRest = false;
                strInterruptRestReason = "";
            }
            else
            {
                iCurrentAP -= 100;

                if (iCurrentAP < 0)
                {
                    iCurrentAP = 0;
                }

                ireValue -= 10;
                if (ireValue < 0)
                {
                    ireValue = 0;
                }
            }

            return bResting;
        }

        /// <summary>
        /// Ends resting and auto-pathing together and drops any pending interrupt.
        /// </summary>
        public void EndRest()
        {
            bResting = false;
            bInAutoPathingMode = false;
            bShouldInterruptRest = false;
            fActorShake += 0.25f;
        }

        /// <summary>
        /// Writes a dmHero element, closes it, and only then lets the base write its data, so
        /// LoadHeroWithSavedData must read this element before base.ReadFromSaveGame. Booleans are
        /// lowercased, and list entries follow their count element so the reader can take them by
        /// position.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmHero");
            writer.WriteElementString("herodata", heroData.strName);
            writer.WriteElementString("bIsInOverworld", bIsInOverworld.ToString().ToLowerInvariant());
            writer.WriteElementString("iCurrentFloor", iCurrentFloor.ToString());
            writer.WriteElementString("iCurrentXP", iCurrentXP.ToString());
            writer.WriteElementString("iXPToNextLevel", iXPToNextLevel.ToString());
            writer.WriteElementString("unspentMasteryPoints", iUnspentMasteryPoints.ToString());
            writer.WriteElementString("spritestring", strHeroSprite);
            // A fresh adventure string is built for each save instead of writing
            // currentAdventureString.
            writer.WriteElementString("adventurestring", GenerateAdventureString());
            writer.WriteElementString("name", Name);
            writer.WriteElementString("neverLeftAcademy", bNeverLeftAcademy.ToString().ToLowerInvariant());
            writer.WriteElementString("introtalk", bHeardIntroductoryTalk.ToString().ToLowerInvariant());
            writer.WriteElementString("engagedwithbosses", engagedWithBosses.ToString());
            writer.WriteElementString("encounterticks", iTicksTillEncounterChance.ToString());

            // Writes the four Academy bookstand flags from dmGazetteer.academyBookstandsLooted.
            for (int i = 0; i < 4; ++i)
            {
                writer.WriteElementString("bookshelf_looted_"+i, dmGazetteer.academyBookstandsLooted[i].ToString().ToLowerInvariant());
            }

            int i2 = 0;
            writer.WriteElementString("visitedLocationCount", visitedLocationIDs.Count.ToString());
            foreach (int locationIndex in visitedLocationIDs)
            {
                writer.WriteElementString("idx_" + i2, locationIndex.ToString());
                i2++;
            }

            writer.WriteElementString("menswhoowemefavors", listMensWhoOweMeAFavor.Count.ToString());
            for (int i3 = 0; i3 < listMensWhoOweMeAFavor.Count; i3++)
            {
                writer.WriteElementString("favor_" + i3, listMensWhoOweMeAFavor[i3]);
            }

            writer.WriteElementString("dragonorbz", iNumDragonorbzDropped.ToString());
            writer.WriteElementString("genocidedstring", strGenocide);

            writer.WriteElementString("p2l", bP2LActive.ToString().ToLowerInvariant());

            if (!string.IsNullOrEmpty(strP2LWeeklyChallenge))
            {
                writer.WriteElementString("week", strP2LWeeklyChallenge);
            }

            // Coins are written as their three raw denominations, not as a copper total.
            writer.WriteElementString("coin_c", iMoneyByCurrency[(int)CoinType.CT_COPPER].ToString());
            writer.WriteElementString("coin_s", iMoneyByCurrency[(int)CoinType.CT_SILVER].ToString());
            writer.WriteElementString("coin_g", iMoneyByCurrency[(int)CoinType.CT_GOLD].ToString());

            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Moves a single money value from an older save format into the coin purse after the base
        /// has processed it.
        /// </summary>
        public override void ConvertOldSaveMoneyToNew(int iValue)
        {
            base.ConvertOldSaveMoneyToNew(iValue);

            if( iValue < 0 )
            {
                // Untagging a negative value leaves an unsigned int, with a large value, supposing our negative value was something such as -30000
                // We copy that weird unsigned int into a uint
                // then add half of it.
                uint iConvertedTag = (uint)iValue;
                // Half of any uint fits in an int, since 4294967295 / 2 equals int.MaxValue, and
                // adding it twice restores the unsigned total. For -30000 the uint 4294937296
                // halves to 2147468648, added twice. An odd unsigned value loses one copper to the
                // division.
                iConvertedTag = iConvertedTag / 2;
                ChangeMoney((int)iConvertedTag);
                ChangeMoney((int)iConvertedTag);
            }
            else
            {
                ChangeMoney(iValue);
            }
        }

        /// <summary>
        /// Hero fields are read first and the base data second, matching the order WriteToSaveGame
        /// writes them.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            LoadHeroWithSavedData(reader, theGame);

            base.ReadFromSaveGame(reader, theGame);
        }
        
        /// <summary>
        /// Reads the dmHero element written by WriteToSaveGame. Element names are lowercased before
        /// the switch, and any unrecognised element is read and discarded by the default case so
        /// the loop keeps advancing. The sprite is reassigned from strHeroSprite on both exits.
        /// </summary>
        public void LoadHeroWithSavedData(XmlReader reader, dmGame theGame)
        {
            // When the reader is not on a dmHero element nothing is consumed; the hero keeps its
            // current fields and only the sprite lookup runs.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "dmHero")
            {
                AssignSprite(theGame.theRenderer.GetSpriteByName(strHeroSprite));
                return;
            }

            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                string strThing = reader.Name.ToLowerInvariant();
                switch (strThing)
                {
                    case "herodata":
                        {
                            string strDataName = reader.ReadElementContentAsString();
                            // heroData is matched by name; with no match it keeps its previous
                            // value.
                            for (int i = 0; i < theGame.usableHeroSpriteData.Count; i++)
                            {
                                if (strDataName == theGame.usableHeroSpriteData[i].strName)
                                {
                                    heroData = theGame.usableHeroSpriteData[i];
                                    break;
                                }
                            }
                        }
                        break;
                    case "characterClass.friendlyname":
                        {
                            strFriendlyClassName = reader.ReadElementContentAsString();
                        }
                        break;
                    case "bisinoverworld":
                        {
                            bIsInOverworld = reader.ReadElementContentAsBoolean();
                        }
                        break;
                    case "icurrentfloor":
                        {
                            iCurrentFloor = reader.ReadElementContentAsInt();
                        }
                        break;
                    case "level":
                        iLevel = reader.ReadElementContentAsInt();
                        break;
                    case "icurrentxp":
                        {
                            iCurrentXP = reader.ReadElementContentAsInt();
                        }
                        break;
                    case "ixptonextlevel":
                        {
                            iXPToNextLevel = reader.ReadElementContentAsInt();
                        }
                        break;
                    case "unspentmasterypoints":
                        {
                            iUnspentMasteryPoints = reader.ReadElementContentAsInt();
                        }
                        break;
                    case "spritestring":
                        {
                            strHeroSprite = reader.ReadElementContentAsString();
                        }
                        break;
                    case "adventurestring":
                        {
                            currentAdventureString = reader.ReadElementContentAsString();
                        }
                        break;
                    case "name":
                        {
                            Name = reader.ReadElementContentAsString();
                        }
                        break;
                    case "neverleftacademy":
                        {
                            bNeverLeftAcademy = reader.ReadElementContentAsBoolean();
                        }
                        break;
                    case "introtalk":
                        {
                            bHeardIntroductoryTalk = reader.ReadElementContentAsBoolean();
                        }
                        break;
                    case "engagedwithbosses":
                        engagedWithBosses = reader.ReadElementContentAsInt();
                        break;

                    case "encounterticks":
                        {
                            iTicksTillEncounterChance = reader.ReadElementContentAsInt();
                        }
                        break;

                    case "visitedlocationcount":
                        {
                            // ReadElementContentAsInt reads and moves past each element whatever
                            // its name, so the idx_ entries are taken purely by position after the
                            // count.
                            int iCount = reader.ReadElementContentAsInt();
                            visitedLocationIDs = new List<int>();
                            for (int i2 = 0; i2 < iCount; i2++)
                            {
                                visitedLocationIDs.Add(reader.ReadElementContentAsInt());
                            }
                        }
                        break;

                    case "menswhoowemefavors":
                        {
                            // Same positional read for the favor_ entries after their count.
                            int count = reader.ReadElementContentAsInt();
                            listMensWhoOweMeAFavor = new List<string>();
                            for (int i3 = 0; i3 < count; i3++)
                            {
                                listMensWhoOweMeAFavor.Add(reader.ReadElementContentAsString());
                            }
                        }
                        break;

                    case "dragonorbz":
                        {
                            iNumDragonorbzDropped = reader.ReadElementContentAsInt();
                        }
                        break;

                    case "genocidedstring":
                        {
                            strGenocide = reader.ReadElementContentAsString();
                        }
                        break;

                    case "p2l":
                        {
                            bP2LActive = reader.ReadElementContentAsBoolean();
                        }
                        break;

                    case "week":
                        {
                            strP2LWeeklyChallenge = reader.ReadElementContentAsString();
                        }
                        break;

                    // Coins are restored exactly as written, without going through
                    // ConvertCurrency.
                    case "coin_c":
                        {
                            iMoneyByCurrency[(int)CoinType.CT_COPPER] = reader.ReadElementContentAsInt();
                        }
                        break;
                    case "coin_s":
                        {
                            iMoneyByCurrency[(int)CoinType.CT_SILVER] = reader.ReadElementContentAsInt();
                        }
                        break;
                    case "coin_g":
                        {
                            iMoneyByCurrency[(int)CoinType.CT_GOLD] = reader.ReadElementContentAsInt();
                        }
                        break;
                    default:
                        {
                            reader.ReadElementContentAsString();
                        }
                        break;
                }
            }
            // Consumes the dmHero end tag so the reader sits on the base class's data.
            reader.ReadEndElement();
            AssignSprite(theGame.theRenderer.GetSpriteByName(strHeroSprite));
        }

        /// <summary>
        /// After the base load, each perk ORs its proficiencies and class features into the hero
        /// and adds a new instance of every power it grants to specialPowers.
        /// </summary>
        public override void LoadUpSpecialPowers(dmGame theGame)
        {
            base.LoadUpSpecialPowers(theGame);

            List<dmPerk> perkList = GetPerks();

            foreach (dmPerk perk in perkList)
            {
                proficientEquippableTypes |= perk.proficienciesGranted;
                enabledClassFeatures |= perk.classFeaturesGranted;

                foreach (string eachPower in perk.strGrantedPowers )
                {
                    specialPowers.Add(theGame.GetNewGenerationDataArchetype(eachPower) as dmSpecialPower);
                }

            }
        }


        /// <summary>
        /// Goes through ChangeMoney so the purse stays normalised, records the amount in
        /// dmRecordBook, and reports success.
        /// </summary>
        public override bool PickupCoins( dmCoins coinGet )
        {
            ChangeMoney(coinGet.iQuantity);
            dmRecordBook.AddMoney(coinGet.iQuantity);
            dmAudio.PlayFX("pickup_coin");
            return true;
        }

        /// <summary>
        /// Refreshes the combat cache first when dirty; battleDataCache must already exist here.
        /// </summary>
        public float GetBonusCoinDropPercent()
        {
            if (battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }
            return battleDataCache.fAdjustCoinMod;
        }

        /// <summary>
        /// The hero cannot unlock doors; the refusal is logged.
        /// </summary>
        public override bool CanUnlockDoor(dmDoor door, dmGame theGame)
        {
            theGame.AddStringToLog(Name + " can't unlock doors!");
            return false;
        }

        public override bool CanOpenDoor(dmDoor door)
        {
            return true;
        }

        public override void OpenDoor(dmDoor door, dmGame theGame)
        {
            theGame.AddStringToLog(Name + " opens the door.");
        }

        /// <summary>
        /// Returns whether the item went into the hero's inventory; a null item counts as handled.
        /// In order: the proof-of-stremf death rule, the auto-pickup or wait-turn permission, the
        /// P2L bag cap, then the normal pickup with sound, quest update and legendary achievement.
        /// </summary>
        public override bool TryPickupItem( dmItem itam, int iQuantityForDisplay = 1)
        {
            if (itam == null)
            {
                return true;
            }

            if (itam.ArchetypeName.Contains("proof_of_stremf") && dmPay2Lose.GetModifier( EPay2LoseModifiers.bs_proofs_kill ) > 0)
            {
                dmAudio.PlayFX("p2l_choice");
                TakeDamage(maxHealth * kLastDamageRecordCount, this);
                dmPay2Lose.SetForcedEpitaph(GetHeroNameAndTitle() + ", touched a ^oProof of Stremf^7 -- and was immediately struck dead.");
                return false;
            }

            // Without auto-pickup, loot is only taken during ExecuteSpecialWaitActions.
            bool bAllowedToPickupLoot = dmUtilities.theGame.option_AutoPickupLoot || bAllowedToPickupLootFromWaitingATurn;
            if (!bAllowedToPickupLoot)
            {
                return false;
            }

            int iItemCap = dmPay2Lose.GetModifier(EPay2LoseModifiers.inventory_item_cap);
            // With a bag cap the pickup fails once the bag holds that many items. Treasures on the
            // tile bounce; one already above height 2 is removed from the game and the item being
            // picked up is tossed from two tiles above the hero, with Y kept at 5 or more, onto a
            // nearby tile.
            if (iItemCap > 0 && (GetItemCountInBag() >= iItemCap) )
            {
                dmAudio.PlayUIFX("pickup_deadpulse_full");

                fActorShake = 0.25f;
                dmUtilities.theGame.AddStringToLog("^1INVENTORY: ^7Your bags are full!");

                WorldTile tileStandingOn = dmUtilities.theGame.theCurrentLevel.GetTile(Location);
                if ( tileStandingOn != null)
                {
                    List<dmActor> actorsOnMyTile = tileStandingOn.CopyContainedObjects().ConvertAll(o => (dmActor)o);
                    foreach (dmActor actorOnTile in actorsOnMyTile)
                    {
                        if (actorOnTile is dmTreasure)
                        {
                            if (actorOnTile.juggle_fHeight > 2.0f )
                            {
                                dmTreasure sprungTreasure = actorOnTile as dmTreasure;
                                tileStandingOn.RemoveObjectFromContainedList( sprungTreasure );
                                sprungTreasure.RemoveMeFromGame(dmUtilities.theGame);

                                WorldTile tileTossToward = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                LocValue tossDestination = tileTossToward.Location;
                                LocValue tossSource = new LocValue(Location.X, Math.Max(Location.Y - 2, 5));

                                dmUtilities.TossLoot( tossSource, tossDestination, itam, false ); // Don't live toss

                            }
                            else
                            {
                                actorOnTile.JuggleMe(3f);
                            }
                        }
                    }
                }



                return false;
            }


            dmAudio.PlayFX(itam.GetPickupSFX(), 0f);
            GiveItemToCharacter(itam, iQuantityForDisplay);
            dmGazetteer.UpdateQuestsBasedOnCollectionOf(itam);
            if (itam.bLegendary)
            {
                dmChievo.GrantAchievement(AchievementEnum.LEGENDARY_GET);
            }
            
            return true;
        }

        /// <summary>
        /// Drops queued input movement before being pushed or pulled. When another actor causes the
        /// movement, every script named in battleDataCache.strOnForcedMoveScripts runs with (hero,
        /// cause).
        /// </summary>
        public override void PrepareForSpecialMovement(LocValue rushEndLoc, dmActor causeOfMovement)
        {
            dmUtilities.theGame.theInput.ClearQueuedMovement();

            base.PrepareForSpecialMovement(rushEndLoc, causeOfMovement);

            dmGame theGame = dmUtilities.theGame;
            if (causeOfMovement != this)
            {

                for (int sa = 0; sa < battleDataCache.strOnForcedMoveScripts.Count; sa++)
                {

                    string innerScriptName = battleDataCache.strOnForcedMoveScripts[sa];
                    if (!innerScriptName.StartsWith("dmscript_"))
                    {
                        innerScriptName = "dmscript_" + innerScriptName;
                    }

                    object[] paramsInto = new object[2];
                    paramsInto[0] = this;
                    paramsInto[1] = causeOfMovement;
                    System.Reflection.MethodInfo mi = (typeof(dmSpecialPower).GetMethod(innerScriptName));
                    dmSpecialPower scriptCaller = new dmSpecialPower();
                    mi.Invoke(scriptCaller, paramsInto);

                }
            }
        }

        /// <summary>
        /// Handles the player's pick while targeting, according to targetReason. Returns false when
        /// the pick is refused so targeting can continue; true means the pick was used or no
        /// targeting flow applied.
        /// </summary>
        public bool ProcessSelectedActor(dmActor selectee, LocValue castLoc, dmGame theGame)
        {
	        if( targetReason == TargetingReason.TR_SpecialAttack )
	        {
                WorldTile endTile = theGame.theCurrentLevel.GetTile(castLoc);

                bool bRayCodePower = false;

                // Ray powers and any power used on a dmVoronoiOverworld skip the hero
                // line-of-sight test; on that overworld such powers still cannot target unexplored
                // tiles.
                dmSpecialPower tsp = chamberedSpecialPower;
                if (tsp != null && tsp.iRayLength > 0)
                {
                    bRayCodePower = true;
                }

                if ((theGame.theCurrentLevel is dmVoronoiOverworld))
                {
                    bRayCodePower = true;
                }


                if (endTile.bHasHeroLOS == false && bRayCodePower == false)
                {
                    theGame.AddStringToLog("You can't see that space to target it!");
                    return false;
                }
                else if (bRayCodePower && (theGame.theCurrentLevel is dmVoronoiOverworld) && endTile.bExplored == false)
                {
                    theGame.AddStringToLog("You can't target an unexplored area with this power.");
                    return false;
                }

		        int iFinalPowerCost;
		        // AP is charged here only when no consumable is chambered and the power reports it
		        // was used.
		        bool bHoldingChamber = TryUseChamberedSpecialPower(theGame, castLoc, selectee, out iFinalPowerCost);
                if (chamberedConsumable == null && bHoldingChamber)
		        {
			        iCurrentAP -= iFinalPowerCost;				
		        }

                // Targeting state is cleared once the chambered power is gone; a power still
                // chambered keeps targeting going.
                if (chamberedSpecialPower == null)
                {
                    theGame.strTargetingReason = "";
                    targetReason = TargetingReason.TR_None;
                }

        		return true;
	        }

            if (targetReason == TargetingReason.TR_RangedAttack)
            {
                if (equippedItems[(int)ESlot.ES_Ranged] == null)
                {
                    return false;
                }
                if (selectee == null)
                {
                    return false;
                }

                if (selectee.CanBeTargetedAndDamagedByHero() == false)
                {
                    return false;
                }

                // Targeting an ophanim cage with a laser spear.
                dmWeapon rW = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
                // Weapons flagged to proc instead of attacking fire their first proc at a creature
                // target; AP is spent only when the proc fires, and the pick counts as taken
                // either way.
                if( rW.bProcIfAvailableInsteadOfAttack && selectee is dmCreature )
                {
                    if( dmUtilities.FireProc(rW.procsOnSuccessfulHit[0], this, (dmCreature)selectee, rW, null) )
                    {
                        iCurrentAP -= 100;
                    }
                    return true;
                }

                // Check to see if we're shooting ourselves in the face.
                if (selectee == this)
		        {
			        // Shooting oneself needs confirmation; the stored reason makes
			        // ProcessDialogResponse fire at the hero on response 0.
			        dialogReason = HeroDialogReason.HERODR_TryingToShootSelf;
			        string[] strButtons = { "Right in the face.", "Nevermind." };
			        dmDialogBox suicideDB = new dmDialogBox(this, "Shoot yourself? In the face?", strButtons );

                    suicideDB.bUseSmallBox = true;
			        theGame.SpawnDialog(suicideDB, 0.0f);		
			        return false;
		        }

                // Check to see if we're over range.
		        if( selectee.Location.FlatTileDistanceFrom(Location) > ((dmWeapon)equippedItems[(int)ESlot.ES_Ranged]).iRange )
		        {
			        theGame.AddStringToLog( "^1Your ranged weapon can't fire that far!^7" );
			        dmAudio.PlayUIFX("ui_failure");
			        return false;
		        }

                // Check to see that we can see the target.
		        if( theGame.theCurrentLevel.GetTile(selectee.Location).bHasHeroLOS == false )
		        {
			        theGame.AddStringToLog("^1You can't target that space with a ranged attack from here.^7");
			        dmAudio.PlayUIFX("ui_failure");
			        return false;
		        }

		        dmWeapon rhw = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
		
		        // A polearm in the ranged slot makes a melee attack at range; a ranged weapon
		        // fires GetNumRangedAttacks shots and sets iRangerFocusRounds to 4. Either way the
		        // target is remembered and 100 AP spent.
		        if( rhw is dmPolearm )
		        {
			        dmUtilities.MeleeAttack(this, selectee, theGame, null, rhw);

		        }else if( rhw is dmRangedWeapon )
		        {
			        int numAttacks = GetNumRangedAttacks();

			        dmUtilities.RangedAttack(this, selectee, theGame, null, rhw, ref numAttacks);
                    iRangerFocusRounds = 4;
		        }
                

                lastTargetedActor = selectee;
                iCurrentAP -= 100;
            }
	        return true;
        }


        /// <summary>
        /// Picks a slot from the item's type, equips through EquipItemInSlot and dirties the battle
        /// cache. Types not matched below stay on ES_Pants, and armor without a more specific type
        /// goes to the chest. Rings fill the right slot, then the left, and with both full bAltSlot
        /// picks left; staves and ranged weapons go to the ranged slot; other weapons go right, or
        /// left with bAltSlot.
        /// </summary>
        public override bool Equip(dmEquippable equipMe, bool bAltSlot, ref dmItem swappedItem)
        {
            dmGame theGame = dmUtilities.theGame;

            ESlot equipSlot = ESlot.ES_Pants;

            if( equipMe is dmArmor )
            {
                equipSlot = ESlot.ES_Chest;
		        if( equipMe is dmShoulders )
		        {
			        equipSlot = ESlot.ES_Shoulders;
		        }else if( equipMe is dmPants )
		        {
			        equipSlot = ESlot.ES_Pants;
		        }else if( equipMe is dmBoots )
		        {
			        equipSlot = ESlot.ES_Boots;
		        }else if( equipMe is dmShield )
		        {
			        equipSlot = ESlot.ES_LeftHand;
		        }else if( equipMe is dmHelm )
		        {
			        equipSlot = ESlot.ES_Head;
		        }else if( equipMe is dmGlove )
		        {
			        equipSlot = ESlot.ES_Glove;
		        }
            }
	        else if( equipMe is dmNeck )
	        {
		        equipSlot = ESlot.ES_Neck;
	        }
	        else if( equipMe is dmRing )
	        {
		        if( equippedItems[(int)ESlot.ES_RingRight] == null )
		        {
			        equipSlot = ESlot.ES_RingRight;
		        }else if( equippedItems[(int)ESlot.ES_RingLeft ] == null )
		        {
			        equipSlot = ESlot.ES_RingLeft;
		        }else
		        {
			        equipSlot = (bAltSlot == true ? ESlot.ES_RingLeft : ESlot.ES_RingRight);
		        }
	        }
	        else if( equipMe is dmWeapon )
	        {
		        if( equipMe is dmWizardStaff || (equipMe is dmRangedWeapon) )
		        {
			        equipSlot = ESlot.ES_Ranged;
		        }else
		        {
			        equipSlot = (bAltSlot == true ? ESlot.ES_LeftHand : ESlot.ES_RightHand);
		        }
	        }
            else if (equipMe is dmBirdEgg)
            {
                equipSlot = ESlot.ES_BirdEggPocket;
            }

            EquipItemInSlot(equipMe, equipSlot, ref swappedItem);

            // EquipItemInSlot can refuse, so bEquipped is checked before the sound plays and is
            // what gets returned.
            if( equipMe.bEquipped )
            {
                dmAudio.PlayFX(equipMe.GetPickupSFX(), 0f);
            }

            DirtyBattleCache();
            return equipMe.bEquipped;
        }

        /// <summary>
        /// The first status effect that forbids movement makes the attempt fail: it loses 100 from
        /// its remaining duration, the hero shakes and loses 100 AP. Only one effect is worn down
        /// per call.
        /// </summary>
        public override bool CanMove()
        {
            foreach (dmStatusEffect s in statusEffects)
            {
                if (s.AllowMovement() == false)
                {
                    dmUtilities.theGame.AddStringToLog(Name + " struggles to break free!");
                    s.iDurationRemaining -= 100;
                    fActorShake = 0.5f;
                    iCurrentAP -= 100;

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A wizard staff uses sp_bolt_of_cyriro directly; any other accepted ranged weapon enters
        /// ranged targeting.
        /// </summary>
        public bool OnRangedTargetActionPressed()
        {
            if (CanRangedAttack() == false)
            {
                return false;
            }

            if ((((equippedItems[(int)ESlot.ES_Ranged]) as dmWeapon) is dmWizardStaff))
            {
                dmUtilities.theGame.TryUsingHeroPower("sp_bolt_of_cyriro");
            }
            else
            {
                targetReason = TargetingReason.TR_RangedAttack;
                PrepareRangedAttack();
            }
            return true;
        }

        /// <summary>
        /// Needs 100 AP. A shield without a polearm blocks it with a dialog that shows one of five
        /// random replies. Otherwise a ranged weapon, polearm or wizard staff in the ranged slot is
        /// enough; anything else logs that no ranged weapon is equipped.
        /// </summary>
        public bool CanRangedAttack()
        {
            if (iCurrentAP < 100)
            {
                return false;
            }

            dmGame theGame = dmUtilities.theGame;
            // Without a polearm, a shield blocks ranged attacks.
            if ((currentEquipped & (ulong)ItemInformation.INFO_POLEARM) == 0)
            {
                if ((currentEquipped & (ulong)ItemInformation.IT_SHIELD) > 0)
                {
                    dmDialogBox noPoleDB = new dmDialogBox(this, "You can't fire a ranged weapon with a Shield equipped.");
                    noPoleDB.iNumResponses = 1;

                    string randomResponse = null;
                    switch ((dmUtilities.RandomInt() % 5))
                    {
                        case 0:
                            randomResponse = "Seriously?";
                            break;
                        case 1:
                            randomResponse = "Oh come on!";
                            break;
                        case 2:
                            randomResponse = "Booooo!";
                            break;
                        case 3:
                            randomResponse = "Well that sucks.";
                            break;
                        case 4:
                            randomResponse = "Lame!";
                            break;
                    }
                    noPoleDB.dialogResponses[0] = randomResponse;

                    dialogReason = HeroDialogReason.HERODR_JustADialog;
                    noPoleDB.bUseSmallBox = true;
                    theGame.SpawnDialog(noPoleDB, 0.0f);

                    return false;
                }
            }
            if ((equippedItems[(int)(ESlot.ES_Ranged)] as dmWeapon) is dmRangedWeapon)
            {
                return true;
            }
            else if ((equippedItems[(int)(ESlot.ES_Ranged)] as dmWeapon) is dmPolearm)
            {
                return true;
            }
            else if ((equippedItems[(int)(ESlot.ES_Ranged)] as dmWeapon) is dmWizardStaff)
            {
                return true;
            }
            else
            {
                theGame.AddStringToLog(Name + " doesn't have a ranged weapon equipped.");
            }
            return false;
        }

        /// <summary>
        /// The targeting icon starts at the last mouse targeting location when valid, else on the
        /// last target when it is live, not the hero and within the ranged weapon's range, else at
        /// the default spot.
        /// </summary>
        public void PrepareRangedAttack()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.bTargetingMode = true;
            targetReason = TargetingReason.TR_RangedAttack;
            theGame.strTargetingReason = "Select Target";
            if (theGame.lastFrameMouseLocForTargeting.IsValid())
            {
                theGame.CreateTargetingIcon(theGame.lastFrameMouseLocForTargeting);
            }
            else if (lastTargetedActor != null && !lastTargetedActor.bRemove && lastTargetedActor != this)
            {
                dmWeapon rhw = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
                if (rhw != null && lastTargetedActor.Location.FlatTileDistanceFrom(this.Location) <= rhw.iRange)
                {
                    theGame.CreateTargetingIcon(lastTargetedActor.Location);
                }
                else
                {
                    theGame.CreateTargetingIcon();
                }
            }
            else
            {
                theGame.CreateTargetingIcon();
            }
        }


        /// <summary>
        /// Logs why a power cannot be paid for. A dont_announce_cant_pay_cost var of true
        /// suppresses one call and is then cleared. Each cost type is reported only when positive
        /// and more than the hero has; an all deadpulse cost ends the list with its own message.
        /// </summary>
        public void PrintCantAffordCastMessages(dmSpecialPower d)
        {
            dmGame theGame = dmUtilities.theGame;
            if (GetScriptVar("dont_announce_cant_pay_cost") == "true")
            {
                SetScriptVar_Old("dont_announce_cant_pay_cost", "", dmScriptVar.EVarFlags_Action.action_none);
                return;
            }

            theGame.AddStringToLog("^1" + d.strPowerName + " is too expensive to use right now^7.");
            int iStaminaCost = d.GetStaminaCost(this);

            // A stamina cost on a power still cooling down is reported as strained, whatever the
            // hero's stamina.
            if (iStaminaCost > 0 && d.iCooldownRounds > 0)
            {
                theGame.AddStringToLog(d.strPowerName + " is ^3strained^7 and costs ^3" + iStaminaCost + " stamina for the next " + d.iCooldownRounds + " rounds^7.");
            }
            else if (iStaminaCost > 0 && iStaminaCost > this.stamina)
            {
                theGame.AddStringToLog(d.strPowerName + " costs ^3" + iStaminaCost + " stamina^7.");
            }

            int iManaCost = d.GetManaCost(this);
            if (iManaCost > 0 && iManaCost > mana)
            {
                theGame.AddStringToLog(d.strPowerName + " costs ^5" + iManaCost + " mana^7.");
            }

            int iIreCost = (dmUtilities.GetIntValue(d.strIreCost));
            if (iIreCost > 0 && iIreCost > ireValue)
            {
                theGame.AddStringToLog(d.strPowerName + " requires ^o" + iIreCost + " ire^7.");
            }

            int iVerveCost = dmUtilities.GetIntValue(d.strVerveCost);
            if (iVerveCost > 0 && iVerveCost > verve)
            {
                theGame.AddStringToLog(d.strPowerName + " requires at least ^2" + iVerveCost + " verve^7.");
            }

            if ((d.strDeadpulsesCost == "all"))
            {
                theGame.AddStringToLog(d.strPowerName + " consumes all Deadpulses, and requires at least 1.^7");
                return;
            }

            int iDeadpulses = dmUtilities.GetIntValue(d.strDeadpulsesCost);
            if (iDeadpulses > 0 && GetDeadpulses() < iDeadpulses)
            {
                theGame.AddStringToLog(d.strPowerName + " requires ^8" + iDeadpulses + " " + dmUtilities.Pluralize("deadpulse", iDeadpulses) + "^7.");
            }
        }
        
        /// <summary>
        /// Chambers the power named by specialAttackArc and either uses it at once or starts
        /// targeting. Without an item, the hero's own powers are searched, then powers granted
        /// through the battle cache, and the result must be in GetUsablePowers unless
        /// bBreakOutTheGotosAndJustDoThePowerAnyway is set. With an item, its unique power instance
        /// or a new archetype instance is used. A precondition script may then cancel or swap the
        /// power, and item-use, self-cast and targeted powers branch from there.
        /// </summary>
        public override void PrepareSpecialAttack(dmGame theGame, string specialAttackArc, dmItem fromThisItem = null, bool bBreakOutTheGotosAndJustDoThePowerAnyway = false)
        {
            // Null or empty archetype names are ignored.
            if( specialAttackArc == null || specialAttackArc == "" )
	        {
		        return;
	        }

            List<dmSpecialPower> currentlyUsablePowers = GetUsablePowers();

	        itemGrantingActiveSpecialPower = fromThisItem;
	        if( itemGrantingActiveSpecialPower == null )
	        {
		        // The loop does not stop at the first match, so a later entry with the same
		        // archetype replaces an earlier one. An unusable power, an unaffordable one, or a
		        // dash or jump while the hero cannot move ends the call; only the cost failure
		        // also clears the chambered power.
		        foreach( dmSpecialPower e in specialPowers)
		        {
			        if( e.ArchetypeName == specialAttackArc )
			        {
				        if( currentlyUsablePowers.Contains(e) == false )
				        {
					        return;
				        }

				        if( e.CanPayCastingCost(this) == false )
				        {
					        PrintCantAffordCastMessages(e);
					        chamberedSpecialPower = null;
					        return;
				        }

                        if (e.powerMoveType == SpecialMovementType.Dash || e.powerMoveType == SpecialMovementType.Jump )
				        {
					        if( CanMove() == false )
					        {
						        theGame.AddStringToLog("^1" + e.strPowerName + " can't be used while unable to move!^7");
						        return;
					        }
				        }
				        chamberedSpecialPower = e;
			        }
		        }

		        // Granted powers are new archetype instances on each call, checked for cost and
		        // movement like the hero's own.
		        if( chamberedSpecialPower == null )
		        {
			        foreach( string eSp in battleDataCache.strGrantedPowers)
			        {
				        if( eSp == specialAttackArc )
				        {
					        dmSpecialPower ret = theGame.GetNewGenerationDataArchetype(eSp) as dmSpecialPower;
					        if( ret.CanPayCastingCost(this) == false )
					        {
						        PrintCantAffordCastMessages(ret);
						        return;
					        }

					        if( ret.powerMoveType == SpecialMovementType.Dash || ret.powerMoveType == SpecialMovementType.Jump )
					        {
						        if( CanMove() == false )
						        {
                                    theGame.AddStringToLog("^1" + ret.strPowerName + " can't be used while unable to move!^7");
							        return;
						        }
					        }
					        chamberedSpecialPower = ret;
				        }
			        }
		        }

                if (chamberedSpecialPower == null)
                {
                    return;
                }

                if (bBreakOutTheGotosAndJustDoThePowerAnyway == false)
                {
                    bool bIsUsable = false;
                    foreach (dmSpecialPower eUSP in currentlyUsablePowers)
                    {
                        if (eUSP.ArchetypeName == chamberedSpecialPower.ArchetypeName)
                        {
                            bIsUsable = true;
                        }
                    }
                    if (bIsUsable == false)
                    {
                        return;
                    }

                }            
	        }
	        else
	        {
                // An item with its own power instance keeps that instance, so changes made to it
                // stay with the item.
                if (itemGrantingActiveSpecialPower.uniqueSpecialPowerInstance != null)
                {
                    chamberedSpecialPower = itemGrantingActiveSpecialPower.uniqueSpecialPowerInstance;
                }
                else
                {
                    chamberedSpecialPower = theGame.GetNewGenerationDataArchetype(specialAttackArc) as dmSpecialPower;
                }
	        }            


	        if( chamberedSpecialPower == null )
	        {
		        return;
	        }

	        // Check to see if the special power wants to change the power through script.
	        if( string.IsNullOrEmpty(chamberedSpecialPower.strPreconditionModifyPowerScript) == false )
	        {
		        // The precondition script receives the hero and returns a string: cancel clears
		        // targeting, any other name re-enters this method with that archetype and the same
		        // item, and null or empty keeps the current power.
		        object[] paramsInto = new object[1];
                paramsInto[0] = this;
                System.Reflection.MethodInfo mi = (typeof(dmSpecialPower).GetMethod("dmscript_" + chamberedSpecialPower.strPreconditionModifyPowerScript));
		        dmSpecialPower tempInst = new dmSpecialPower();
                string scriptRetVal = mi.Invoke(tempInst, paramsInto) as string;

		        if( scriptRetVal == "cancel" )
		        {
			        targetReason = TargetingReason.TR_None;
			        chamberedSpecialPower = null;
			        theGame.strTargetingReason = "";
			        theGame.RemoveTargetingIcon();
			
                    return ;		
		        }

		        if( string.IsNullOrEmpty(scriptRetVal) == false )
		        {
			        PrepareSpecialAttack( theGame, scriptRetVal, itemGrantingActiveSpecialPower, false );
			        return;
		        }

	        }


	        // Powers used on an item switch the inventory into selection mode filtered by the
	        // power's settings; if the filtered list comes out empty, the chambered item power
	        // fizzles with a message.
	        if( chamberedSpecialPower.bPowerIsUsedOnItem )
	        {
		        theGame.bShouldShowEquippedItemsInInventoryList = true;
		        theGame.bSelectInventoryItemForEffectMode = true;
		        theGame.powerToUseOnSelectedItem = chamberedSpecialPower;
		        theGame.funcCheckItemValidityForAddToInventoryList = null;

		        if( itemGrantingActiveSpecialPower != null )
		        {
                    if( chamberedSpecialPower.bDynamicSettingsForUseOnItem )
                    {
                        chamberedConsumable.UpdateDynamicSettingsForUseOnItem(chamberedSpecialPower);
                    }
			        theGame.spriteOfPowerToUseOnSelectedItem = itemGrantingActiveSpecialPower.sprite;
			        theGame.strNameOfItemToUseOnSelectedItem = itemGrantingActiveSpecialPower.GetName();
			        theGame.itemBeingUsedInActiveEffect = itemGrantingActiveSpecialPower;
			        theGame.strActiveEffectInfo = chamberedSpecialPower.strActiveEffectInfo; 
		        }else
		        {
			        theGame.spriteOfPowerToUseOnSelectedItem = sprite;
			        theGame.strNameOfItemToUseOnSelectedItem = Name;
		        }

		        theGame.typesOfItemToDrawInInventoryList = chamberedSpecialPower.GetItemTypesPowerShouldTarget();
		        theGame.bOnlyShowUnidItemsInInventoryList = chamberedSpecialPower.bOnlyTargetMagicUnid;
		        theGame.strScriptToRunAfterDisplayInventoryListIsFilled = chamberedSpecialPower.strScriptSortInventoryListForOnUseItem;
		        theGame.FillAndSortCurrentInventoryTab();

		        if( theGame.displayInventoryList.Count == 0 )
		        {
			        string powerUsed = chamberedSpecialPower.strPowerName;
			        if(string.IsNullOrEmpty(itemGrantingActiveSpecialPower?.Name) == false )
			        {
				        powerUsed = itemGrantingActiveSpecialPower.Name;
			        }

			        theGame.AddStringToLog("^1Whoops! " + Name + " doesn't have any items to use ^3" + powerUsed + "^1 on!^7");
			        theGame.FizzleChamberedItemPower(true);
		        }
		
		        return;
	        }


	        // A select range below 1 means the power is used on the hero's own tile at once; AP is
	        // charged here only for powers not granted by an item.
	        if( chamberedSpecialPower.GetSelectRange(this) < 1 )
	        {
		        int iAPCost;
		        bool bHoldingChamber = TryUseChamberedSpecialPower(theGame, Location, null, out iAPCost);
		        if( itemGrantingActiveSpecialPower == null && bHoldingChamber )
		        {
			        iCurrentAP -= iAPCost;				
		        }

                theGame.RemoveTargetingIcon();
		        targetReason = TargetingReason.TR_None;
		        return;
	        }

	        targetReason = TargetingReason.TR_SpecialAttack;
            // Icon placement: the last target when within select range, else the final actor in
            // the power's world-select chain, else the default spot.
            if (lastTargetedActor != null && Location.FlatTileDistanceFrom(lastTargetedActor.Location) <= chamberedSpecialPower.GetSelectRange(this))
            {
                theGame.CreateTargetingIcon(lastTargetedActor.Location);
            }
            else if(chamberedSpecialPower != null && chamberedSpecialPower.headWorldSelectActor != null)
            {
                // Walks nextWorldSelectActor to the end of the chain and keeps that actor's
                // location.
                dmWorldSelectActor actorIter = chamberedSpecialPower.headWorldSelectActor;
                LocValue lastLoc = actorIter.Location;
                while ( actorIter != null)
                {
                    lastLoc = actorIter.Location;
                    actorIter = actorIter.nextWorldSelectActor;
                }

                theGame.CreateTargetingIcon(lastLoc);
            }
            else
            {
                theGame.CreateTargetingIcon();
            }

	        theGame.bTargetingMode = true;
	        // Unless theGame.bDontMessWithTheTargetingStringPlease is set, the power's own
	        // targeting text is shown, or its name followed by Target.
	        if (theGame.bDontMessWithTheTargetingStringPlease == false)
	        {
                if (string.IsNullOrEmpty(chamberedSpecialPower.strTargetingReason))
                {
                    theGame.strTargetingReason = "^3" + chamberedSpecialPower.strPowerName + "^7 Target";
                }
                else
                {
                    theGame.strTargetingReason = chamberedSpecialPower.strTargetingReason;
                }
            }
	        theGame.AddStringToLog("Select a target for ^3" + chamberedSpecialPower.strPowerName + "^7.");

	        return;
        }


        /// <summary>
        /// Skills / 5 plus 2, truncated: 25 Skills give 7.
        /// </summary>
        protected override int GetBaseCritChance()
        {
            return (int)(currentStats[(int)CharacterStat.STAT_Skills] / 5.0f) + 2;
        }

        /// <summary>
        /// Two percent per point of Cyriro, as a fraction: 30 Cyriro gives 0.6.
        /// </summary>
        protected override float GetBaseCritDamageMultiplier()
        {
            return (currentStats[(int)CharacterStat.STAT_Cyriro] * 2) * 0.01f;
        }


        /// <summary>
        /// Adds to the caller's scores rather than replacing them. Melee weighting follows the
        /// right-hand weapon: one-handed Stremf/6 + Skills/3, two-handed Stremf/3 + Skills/6,
        /// others Stremf/5 + Skills/5, and no right-hand item adds none. Ranged adds Cyriro/4 +
        /// Skills/4. All three gain 48 + 9 per level, 75 at level 3, and spell adds 10 percent of
        /// Skills and Science and 30 percent of Cyriro.
        /// </summary>
        public override void GetBasicHitScore(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit)
        {
            if (bWargod)
            {
                iMeleeHit = 3000;
                iRangedHit = 3000;
                iSpellHit = 3000;
                return;
            }

            // The cast expects the right-hand slot to hold a dmWeapon or nothing.
            dmWeapon rw = (dmWeapon)GetItemForSlot(ESlot.ES_RightHand);
            if (rw != null)
            {
                if ((rw.itemInfoFlags & (ulong)ItemInformation.INFO_1H) > 0)
                {
                    iMeleeHit += currentStats[(int)CharacterStat.STAT_Stremf] / 6;
                    iMeleeHit += currentStats[(int)CharacterStat.STAT_Skills] / 3;
                }
                else if ((rw.itemInfoFlags & (ulong)ItemInformation.INFO_2H) > 0)
                {
                    iMeleeHit += currentStats[(int)CharacterStat.STAT_Stremf] / 3;
                    iMeleeHit += currentStats[(int)CharacterStat.STAT_Skills] / 6;
                }
                else
                {
                    iMeleeHit += currentStats[(int)CharacterStat.STAT_Stremf] / 5;
                    iMeleeHit += currentStats[(int)CharacterStat.STAT_Skills] / 5;
                }
            }

            iRangedHit += currentStats[(int)CharacterStat.STAT_Cyriro] / 4;
            iRangedHit += currentStats[(int)CharacterStat.STAT_Skills] / 4;

            int iGeneralBonusForLevel = 48 + (9 * iLevel);
            iMeleeHit += iGeneralBonusForLevel;
            iRangedHit += iGeneralBonusForLevel;
            iSpellHit += iGeneralBonusForLevel;

            int iGeneralSpellHandicap = (int)(currentStats[(int)CharacterStat.STAT_Skills] * 0.1f);
            iGeneralSpellHandicap += (int)(currentStats[(int)CharacterStat.STAT_Science] * 0.1f);
            iGeneralSpellHandicap += (int)(currentStats[(int)CharacterStat.STAT_Cyriro] * 0.3f);
            iSpellHit += iGeneralSpellHandicap;
        }


        /// <summary>
        /// Damage reduction comes from the cached armor value against the attacker's level, or the
        /// hero's own level when there is no attacker.
        /// </summary>
        public override int GetArmorValue(dmCreature attacker, bool bWasCrit)
        {
            if ( battleDataCache == null || battleDataCache.bCacheIsDirty )
            {
                RecalculateAndCacheCombatStats();
            }

            int iLevel = (attacker != null ? attacker.iLevel : this.iLevel);

            return dmUtilities.CalculateHeroDamageReductionBasedOnArmor(battleDataCache.iArmor, iLevel);
        }

        /// <summary>
        /// Skills / 4, then multiplied by (1 + fSightModifier) for each perk in turn, truncating
        /// after every step: 20 Skills with two 0.5 perks gives 5, then 7, then 10.
        /// </summary>
        public int GetSightValue()
        {
            int iBaseValue = 0;
            iBaseValue += currentStats[(int)CharacterStat.STAT_Skills] / 4;

            List<dmPerk> perkList = GetPerks();
            foreach (dmPerk eP in perkList)
            {
                iBaseValue = (int)(iBaseValue * (eP.fSightModifier + 1.0f));
            }

            return iBaseValue;
        }

        /// <summary>
        /// Science / 4 times 3, then scaled by (1 + fGadgetModifier) per perk. Returns 0 unless the
        /// perks' gadget modifiers sum above zero. 20 Science with one 0.5 perk gives 5, 15, then
        /// 22.
        /// </summary>
        public int GetGadgetValue()
        {
            int iBaseValue = 0;
            iBaseValue += currentStats[(int)CharacterStat.STAT_Science] / 4;
            iBaseValue *= 3;

            float fGadgetMultiplier = 0.0f;
            List<dmPerk> perkList = GetPerks();
            foreach (dmPerk eP in perkList)
            {
                fGadgetMultiplier += eP.fGadgetModifier;
                iBaseValue = (int)(iBaseValue * (eP.fGadgetModifier + 1.0f));
            }

            if (fGadgetMultiplier <= 0.0f)
            {
                return 0;
            }

            return iBaseValue;
        }

        /// <summary>
        /// Adjusts the award, adds it to the running total and levels up as many times as the total
        /// covers. Returns the final award, which is 0 or less when nothing was given.
        /// </summary>
        public virtual int AwardXP(int awardAmount, bool bPostMessage)
        {
            dmGame theGame = dmUtilities.theGame;
            // Doubled in infinite dungeon mode before any perk applies.
            if (dmFiniteDungeon.bInfiniteDungeonMode)
            {
                awardAmount *= 2;
            }

            List<dmPerk> perkList = GetPerks();
            // Perk bonuses compound: 100 with two 0.1 perks gives 110, then 121. A perk at -1 or
            // below zeroes the amount, leaving later perks nothing to scale.
            foreach (dmPerk p in perkList)
            {
                awardAmount += (int)((float)awardAmount * p.fXPBonus);
                if (p.fXPBonus <= -1.0f)
                {
                    awardAmount = 0;
                }
            }

            // xp_down cuts by its percent but not below 1: 100 with 30 gives 70. bs_no_xp_mastery
            // only zeroes the award when xp_down did not apply.
            if (awardAmount > 0 && dmPay2Lose.GetModifier(EPay2LoseModifiers.player_xp_down) > 0)
            {
                awardAmount -= (int)((float)awardAmount * (float)(dmPay2Lose.GetModifier(EPay2LoseModifiers.player_xp_down) / 100f));
                if (awardAmount <= 0)
                {
                    awardAmount = 1;
                }
            }
            else if (dmPay2Lose.GetModifier(EPay2LoseModifiers.bs_no_xp_mastery) > 0)
            {
                awardAmount = 0;
            }

            if (awardAmount <= 0)
            {
                return awardAmount;
            }

            // Requirements are cumulative totals from the level table; the running total is not
            // reduced on level-up.
            iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[iLevel];
            string strTheFlyingFont = "+" + awardAmount.ToString() + " XP";
            string strlAMessage = " ^o+" + awardAmount + "xp^7";

            theGame.CreateFloatingText(strTheFlyingFont, false, EvlatroColor.Orange, theGame.theRenderer.GetScreenSpaceXPAwardPosition(),2, 16).drawFont = theGame.theRenderer.fontNyala18;
            if (bPostMessage)
            {
                theGame.AppendStringToLog(strlAMessage);
            }

            // At level 15 the total is capped at the table's level-15 entry and no level-up is
            // tried.
            if (iLevel == 15)
            {
                iCurrentXP += awardAmount;
                iCurrentXP = Math.Min(iCurrentXP, iXPToNextLevel );
            }
            else
            {
                iCurrentXP += awardAmount;

                // Each LevelUp either raises iXPToNextLevel or, at a cap, sets the total one below
                // it, which ends the loop.
                while (iCurrentXP >= iXPToNextLevel )
                {
                    LevelUp(theGame);
                }
            }

            return awardAmount;
        }

        /// <summary>
        /// Raises the level by one when the total meets the table entry for the current level. P2L
        /// caps act first: player_level_cap pins the level at the cap, player_level_death_cap kills
        /// the hero, and both set the total one short of the threshold so AwardXP's loop ends.
        /// </summary>
        public virtual void LevelUp(dmGame theGame)
        {
            if (iCurrentXP < dmGazetteer.RequiredExperienceToLevel[iLevel])
            {
                return;
            }


            int iPayMaxLevel = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_level_cap);
            int iPayMaxLevelDeath = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_level_death_cap);
            if (iPayMaxLevel > 0 && (iLevel + 1) >= iPayMaxLevel )
            {
                iLevel = iPayMaxLevel;
                iCurrentXP = iXPToNextLevel - 1;
                return;
            }
            else if (iPayMaxLevelDeath > 0 && (iLevel + 1) >= iPayMaxLevelDeath )
            {
                TakeDamage(maxHealth * kLastDamageRecordCount, this);
                iCurrentXP = iXPToNextLevel - 1;
                dmPay2Lose.SetForcedEpitaph(GetHeroNameAndTitle() + " knew [he] would die at Level " + iPayMaxLevelDeath + ", and so it has come to pass.");
                return;
            }

            iLevel++;

            // From level kLastDamageRecordCount (10), purchased P2L runs upload the current
            // brutality to a leaderboard, with the settings code parsed as hexadecimal into a
            // one-element data array, or 0 when it is empty.
            if (iLevel >= kLastDamageRecordCount && dmPay2Lose.IsPurchased())
            {
                string strEncodedSettings = dmPay2Lose.GetSettingsCode();
                int[] theData = new int[1];
                if (!string.IsNullOrEmpty(strEncodedSettings))
                {
                    theData[0] = Convert.ToInt32(strEncodedSettings, 16);
                    theGame.AddStringToConsole("Turned " + strEncodedSettings + " into " + theData[0]);
                }
                else
                {
                    theData[0] = 0;
                }

                theGame.theLeaderboards.theSteamInterface.UploadScore((Leaderboard)(dmGazetteer.bIronmansMode ? Leaderboard.LB_BrutalityWithHighestLevelReachedIronmans : Leaderboard.LB_BrutalityWithHighestLevelReached),
                                                                        dmPay2Lose.GetCurrentBrutality(),
                                                                        theData);
            }

            // player_level_random_book replaces the mastery point with a random book tossed onto a
            // nearby tile.
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.player_level_random_book) > 0)
            {
                dmItem theBook = theGame.SpawnItemFromArchetype( dmUtilities.RollOnTable("tt_books_all_even") );
                if( theBook != null )
                {
                    WorldTile tileTossToward = dmUtilities.GetSuitableNearbyTileForLootToss(Location);

                    dmUtilities.TossLoot(Location, tileTossToward.Location, theBook, false);
                }
            }
            else
            {
                iUnspentMasteryPoints++;
            }

            // The level is clamped to 15 after the increment.
            if (iLevel > 15)
            {
                iLevel = 15;
            }


            if (iLevel > 1)
            {
                theGame.AddStringToLog(theGame.strPlayerName + " has reached level " + iLevel + "!");
            }

            iXPToNextLevel = dmGazetteer.RequiredExperienceToLevel[iLevel];

            // Stats are recalculated before health is refilled so the new maximum is the one used.
            RecalculateStats();
            health = maxHealth;

            theGame.StartSongAndDance(SongAndDanceType.level_up);

            // At the last level the total and requirement are set so no further level-up is
            // reached.
            if (iLevel == 15)
            {
                iCurrentXP = 0;
                iXPToNextLevel = 99999999;
            }

            // The active pet is raised to the hero's new level.
            dmPetBird myPet = GetActivePet();
            if (myPet != null)
            {
                myPet.SetNewLevel(iLevel);
            }

        }

		/// <summary>
		/// Does nothing while delaying events or coroutines run. A time anchor can rewind the hero
		/// and clear both death flags. Otherwise HandleDeadHero runs once, guarded by bDead.
		/// </summary>
		public override void Died(dmActor killer)
        {
            if( !dmUtilities.theGame.NoDelayingEventsOrCoroutines() )
            {
                return; // If we're already dying, don't keep doing ticks of the last hit
            }
            
            if (GetScriptVar_String("has_time_anchor") == "true" && dmUtilities.RewindCreatureToTimeAnchor(this))
            {
                bDead = false;
                bKilledAndNeedToHandleDeadEvent = false;
                return;
            }

            if (!bDead)
            {
                bKilledAndNeedToHandleDeadEvent = false;
                dmUtilities.theGame.HandleDeadHero(killer);
                bDead = true;
            }
        }

        /// <summary>
        /// Works only on dungeon levels other than outdoor encounters that have at least one stairs
        /// list. Picks the nearest explored stairway in the requested direction and starts
        /// auto-pathing to it; each refusal logs a message, plays a failure sound and returns
        /// false.
        /// </summary>
        public bool StartPathingToNearestStairwell( bool bStairsDown = false )
        {
            dmGame theGame = dmUtilities.theGame;

            dmDungeonLevel currentFloor = theGame.theCurrentLevel as dmDungeonLevel;
            if( currentFloor == null || currentFloor is dmOutdoorEncounter)
            {
                theGame.AddStringToLog("^1You can't use Stairfinding here.^7");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            string strArrowStairDirection = bStairsDown ? "stairway leading down" : "stairway leading up";

            if (currentFloor.stairsDown == null && currentFloor.stairsUp == null)
            {
                theGame.AddStringToLog("^1The area is too mysterious to just walk to a " + strArrowStairDirection + "!^7");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }


            dmGateway nearestStairsDown = null;
            dmGateway nearestStairsUp = null;

            CheckDiscoveredStairwells(currentFloor, ref nearestStairsDown, ref nearestStairsUp);

            dmGateway preferredStairs = bStairsDown ? nearestStairsDown : nearestStairsUp;
            if (preferredStairs == null)
            {
                theGame.AddStringToLog("^1You haven't discovered a " + strArrowStairDirection + " on this floor.^7");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            HeroAutoPathToLocation(preferredStairs.Location, "^5Heading toward the nearest " + strArrowStairDirection + "!^7" );
            return true;
        }

        /// <summary>
        /// Input queues are cleared because TakeAutoStepTowardsGoal stops as soon as either of them
        /// holds anything.
        /// </summary>
        public void HeroAutoPathToLocation(LocValue destinationLocValue, string strMessage)
        {
            dmGame theGame = dmUtilities.theGame;

            bInAutoPathingMode = true;
            goalLocation = destinationLocValue;

            if (string.IsNullOrEmpty(strMessage) == false)
            {
                theGame.AddStringToLog(strMessage);
            }

            dmAudio.PlayUIFX("ui_increase_02");
            theGame.theInput.ExecutedActions.Clear();
            theGame.theInput.MovementQueue.Clear();
        }

        /// <summary>
        /// The same search runs twice, first over stairsDown, then over stairsUp. Only stairways on
        /// explored, unclipped tiles count; the nearest by flat tile distance wins, ties keep the
        /// earlier one, and a pass with no candidate yields null. 99999 is the starting best
        /// distance.
        /// </summary>
        public void CheckDiscoveredStairwells(dmDungeonLevel level, ref dmGateway nearestDown, ref dmGateway nearestUp)
        {
            List<dmGateway> gorts = level.stairsDown;

            for (int uppyDownies = 0; uppyDownies < 2; ++uppyDownies)
            {
                dmGateway gateRef = null;
                int distanceToRef = 99999;

                if (gorts != null)
                {
                    foreach (dmGateway findyGate in gorts)
                    {
                        WorldTile gateTile = level.GetTile(findyGate.Location);

                        if (gateTile != null && gateTile.bClipped == false && gateTile.bExplored)
                        {
                            int tileDist = gateTile.Location.FlatTileDistanceFrom(Location);
                            if (tileDist < distanceToRef)
                            {
                                distanceToRef = tileDist;
                                gateRef = findyGate;
                            }
                        }

                    }
                }

                if (uppyDownies == 0)
                {
                    nearestDown = gateRef;
                    gorts = level.stairsUp;
                }
                else
                {
                    nearestUp = gateRef;
                }
            }
        }

        /// <summary>
        /// One auto-path turn. Any executed action or queued move from the player, danger (a
        /// pending rest interrupt or a creature targeting the hero), an invalid goal or arrival
        /// ends the mode; otherwise the path is replotted, one step taken and 100 AP spent. Ending
        /// logs a line, with the reason when there is one.
        /// </summary>
        public void TakeAutoStepTowardsGoal()
        {
            dmGame theGame = dmUtilities.theGame;

            string strGTFO = "";
            if (theGame.theInput.ExecutedActions.Count > 0)
            {
                bInAutoPathingMode = false;
            }
            else if (theGame.theInput.MovementQueue.Count > 0)
            {
                bInAutoPathingMode = false;
            }
            else if (bShouldInterruptRest || (lastCreatureToTargetMe != null) )
            {
                bInAutoPathingMode = false;
                strGTFO = "There's danger nearby!";
                bShouldInterruptRest = false;
            }
            else if (goalLocation.IsValid() == false)
            {
                bInAutoPathingMode = false;
            }
            else if (Location == goalLocation)
            {
                bInAutoPathingMode = false;
                strGTFO = "Arrived at destination.";
            }
            else
            {
                PlotPathTowardGoalLocation(theGame);
                StepTowardDesiredLocation(theGame);
                iCurrentAP -= 100;
            }

            if (bInAutoPathingMode == false)
            {
                if (string.IsNullOrEmpty(strGTFO))
                {
                    theGame.AddStringToLog("^3Auto-move ended.^7");
                }
                else
                {
                    theGame.AddStringToLog("^3Auto-move ended:^7 " + strGTFO);
                }
            }
        }

        /// <summary>
        /// Turns one step of input into a move, bump, interaction or melee attack on the tile at
        /// the given offset. AP is spent in separate branches: 100 for encroaching a wall tile, 100
        /// for the trick-knee fall, and 100 at the end when something was entered or attacked
        /// without a plain bump and bAttackOnlyNoMove is false.
        /// </summary>
        public void UpdatePositionBasedOnPlayerInput(int iXDelta, int iYDelta, dmGame theGame, bool bAttackOnlyNoMove, bool bAllowCheckForMouseBasedObstacleAvoidance = true)
        {
            if (bDontDrawMe)
            {
                return;
            }

            bool bBumpedAction = false;

            // hero_move_random applies only while hurt: when its percent reaches the 1d100 roll,
            // each offset becomes 1d3-2, that is -1, 0 or 1, rerolled until the step is not zero.
            if (health < maxHealth && dmPay2Lose.GetModifier(EPay2LoseModifiers.hero_move_random) >= dmUtilities.RollDice("1d100"))
            {
                iXDelta = dmUtilities.RollDice("1d3-2");
                iYDelta = dmUtilities.RollDice("1d3-2");

                while (iXDelta == 0 && iYDelta == 0)
                {
                    iXDelta = dmUtilities.RollDice("1d3-2");
                    iYDelta = dmUtilities.RollDice("1d3-2");
                }
            }


            int iX = Location.X + iXDelta;
            int iY = Location.Y + iYDelta;
            desiredLocation.X = iX;
            desiredLocation.Y = iY;


            // Facing changes only on horizontal movement; a purely vertical step keeps the old
            // facing.
            if (iXDelta > 0)
            {
                bFacingRight = true;
            }
            else if (iXDelta < 0)
            {
                bFacingRight = false;
            }


            // Check if we're weirdly only moving in cardinals.
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.hero_move_only_cardinal) > 0 && (iXDelta != 0 && iYDelta != 0) )
            {
                dmAudio.PlayUIFX("movement_blocked");
                theGame.AddStringToLog("^1Hero Movement: ^3" + Name + "^7 doesn't understand how to move that way!");
                Juke(8.0f, dmUtilities.GetDirectionFrom(Location, new LocValue(Location.X + iXDelta, Location.Y + iYDelta)));
                return;
            }

            // When GetTile returns null nothing further happens and no AP is spent.
            WorldTile currTile = theGame.theCurrentLevel.GetTile(iX, iY);
            bool bDidEncroachOnTarget = false;
            bool bWillNeverFitOnTile = false;
            if (currTile != null)
            {
                bool bActionSuccessfulAlready = bAttackOnlyNoMove;

                if (!bDebugMode)
                {
                    // Walls and sky block entry unless bDebugMode; a usable actor or touch gateway
                    // on them can still be encroached, for 100 AP. Otherwise the blocked sound
                    // plays and, when allowed and the mouse is visible, a side step toward the
                    // cursor is tried.
                    if (currTile.IsWall() || currTile.IsSky())
                    {
                        bWillNeverFitOnTile = true;

                        List<dmActor> actorList = currTile.CopyContainedObjects().ConvertAll(o => (dmActor)o);
                        foreach (dmActor eachActor in actorList)
                        {
                            if (eachActor is dmUsableActor || eachActor is dmTouchGateway)
                            {
                                bDidEncroachOnTarget = eachActor.EncroachedBy(this, theGame);
                            }
                        }

                        if (bDidEncroachOnTarget)
                        {
                            iCurrentAP -= 100;
                            return;
                        }

                        dmAudio.PlayUIFX("movement_blocked");
                        if(bAllowCheckForMouseBasedObstacleAvoidance && !theGame.theInput.IsMouseHidden() )
                        {
                            MaybeWiggleAroundObstacleWithMouse(iXDelta, iYDelta, theGame, bAttackOnlyNoMove);
                        }
                        return;
                    }
                }


                bool bCausedDungeonmansHarm = false;
                List<dmActor> actorYieldList = currTile.CopyContainedObjects().ConvertAll(o => (dmActor)o);

                foreach (dmActor eachActor in actorYieldList)
                {
                    // bBlockTileEntry marks the tile as one the hero can never stand on, but a
                    // dmTownsmans on it clears that mark.
                    if (eachActor.bBlockTileEntry)
                    {
                        bWillNeverFitOnTile = true;
                    }

                    if (eachActor is dmTownsmans)
                    {
                        bWillNeverFitOnTile = false;
                    }
                    

                    // Another dmHero in the tile is taken off the tile's list and logged.
                    if (eachActor is dmHero)
                    {
                        theGame.AddStringToLog("^1Warning: Ghost Dungeonmans in tile. Removing it.");
                        currTile.RemoveObjectFromContainedList(eachActor);
                    }
                    else 
                    {
                        dmMonster tileEntry = eachActor as dmMonster;

                        bool bEncroachedByMasterInsteadOfClone = true;
                        // For a multi-tile clone the attack goes to its master;
                        // bEncroachedByMasterInsteadOfClone becomes false when a master exists,
                        // which exempts it from the location test below.
                        if (eachActor is dmMonster_MultiTileClone)
                        {
                            dmMonster_MultiTileClone dmtc = eachActor as dmMonster_MultiTileClone;
                            tileEntry = dmtc.GetCloneMaster();

                            bEncroachedByMasterInsteadOfClone = (tileEntry == null);

                        }

                        if (tileEntry != null)
                        { 
                            dmHero us = this;
                            bActionSuccessfulAlready = true;

                            // Ghost monster was in the tile, maybe bug we can figure out what's occupying?
                            if( tileEntry.strMyAllegiance != null && IsEnemyOf(tileEntry.strMyAllegiance) )
                            {
                                // An enemy whose position does not match the tile, or whose health
                                // is negative, is killed outright and skipped; a dying boss in the
                                // song-and-dance sequence instead gets its timer set to 5.
                                if( (tileEntry.Location != currTile.Location && bEncroachedByMasterInsteadOfClone) || tileEntry.health < 0  )
                                {
                                    theGame.AddStringToLog("^1Warning: Ghost Actor " + tileEntry.ArchetypeName + " in tile. Auto-killing it.");
                                    if (tileEntry == theGame.songAndDance_dyingBoss)
                                    {
                                        theGame.dSongAndDanceTimer = 5.0f;
                                    }
                                    else
                                    {
                                        tileEntry.ForceKillNoRegrets();
                                    }
                                    tileEntry.Died(this);

                                    if( tileEntry.Location != currTile.Location )
                                    {
                                        currTile.RemoveObjectFromContainedList(tileEntry);
                                    }
                                    


                                    continue;
                                }

                                // Each swing first raises the atr script var, which clears at end
                                // of turn.
                                int oldAttack = GetScriptVar_Int("atr");
                                SetScriptVar_Int("atr", oldAttack + 1, dmScriptVar.EVarFlags_Action.action_clearatendofturn);
                                dmUtilities.MeleeAttack(us, tileEntry, theGame, null, equippedItems[(int)ESlot.ES_RightHand] as dmWeapon);
                                bCausedDungeonmansHarm = true;
                                // A second swing comes from a one-handed left-hand weapon when one
                                // proficiency bit is set, or from a left fist under another bit.
                                if (equippedItems[(int)ESlot.ES_LeftHand] != null
                                    && equippedItems[(int)ESlot.ES_LeftHand] is dmWeapon
                                    && (proficientEquippableTypes & 4096ul) == 4096ul
                                    && equippedItems[(int)ESlot.ES_LeftHand].IsItemType(ItemInformation.II_1H) )
                                {
                                    oldAttack = GetScriptVar_Int("atr");
                                    SetScriptVar_Int("atr", oldAttack + 1, dmScriptVar.EVarFlags_Action.action_clearatendofturn);

                                    dmUtilities.MeleeAttack(us, tileEntry, theGame, null, equippedItems[(int)ESlot.ES_LeftHand] as dmWeapon);
                                    bCausedDungeonmansHarm = true;
                                }
                                else if (equippedItems[(int)ESlot.ES_LeftHand] is dmFist && (proficientEquippableTypes & 1048576ul) != 0)
                                {
                                    oldAttack = GetScriptVar_Int("atr");
                                    SetScriptVar_Int("atr", oldAttack + 1, dmScriptVar.EVarFlags_Action.action_clearatendofturn);

                                    dmUtilities.MeleeAttack(us, tileEntry, theGame, null, equippedItems[(int)ESlot.ES_LeftHand] as dmWeapon);
                                    bCausedDungeonmansHarm = true;
                                }

                                bDidEncroachOnTarget = true;
                            }
                        }

                        // Actors not attacked above are encroached. The result is inverted into
                        // bActionSuccessfulAlready, so a false result from EncroachedBy marks the
                        // action as done.
                        if(bActionSuccessfulAlready == false)
                        {
                            bActionSuccessfulAlready = !eachActor.EncroachedBy(this, theGame);
                            bDidEncroachOnTarget = true;

                            // && binds tighter than ||, so townsmen and pet birds set
                            // bCausedDungeonmansHarm whatever the encroach result, and usable
                            // actors only when EncroachedBy returned false.
                            if (bActionSuccessfulAlready && eachActor is dmUsableActor || eachActor is dmTownsmans || eachActor is dmPetBird)
                            {
                                bCausedDungeonmansHarm = true;
                            }
                        }
                        else
                        {
                            // Once the action is settled, remaining actors are still encroached;
                            // one that returns true marks the step as done and plays a footstep.
                            if (eachActor.EncroachedBy(this, theGame))
                            {
                                bDidEncroachOnTarget = true;
                                bActionSuccessfulAlready = true;

                                PlayFootstep(false);
                            }
                        }
                    }
                }

                if (!bActionSuccessfulAlready)
                {
                    // With nothing else handled, the level decides; a true result from
                    // CheckPotentialHeroPosition leaves the move to be made.
                    bActionSuccessfulAlready = !theGame.theCurrentLevel.CheckPotentialHeroPosition(iX, iY, theGame);
                }

                if (!bActionSuccessfulAlready || bDebugMode)
                {
                    // Trick knee: while hurt, a 1 on 1d10 makes the move fail for 100 AP.
                    if( health < maxHealth && dmPay2Lose.GetModifier(EPay2LoseModifiers.bs_trick_knee) > 0 )
                    {
                        if( dmUtilities.RollDice("1d10") == 1 )
                        {
                            dmAudio.PlayUIFX("monster_attack_bit_big");
                            theGame.SpawnEmitterFromArchetype("emitter_trick_knee_alert").Location = Location;
                            theGame.AddStringToLog("^1Trick Knee: ^3" + Name + "^7's leg gives out!");
                            iCurrentAP -= 100;
                            return;
                        }
                    }

                    // The move goes through theGame.dungeonMans rather than this instance.
                    theGame.MoveActorToTile(theGame.dungeonMans, iX, iY);
                    bDidEncroachOnTarget = true;
                    PlayFootstep(false);
                }

                // Debug mode lists everything on the hero's tile after the step.
                if (bDebugMode)
                {
                    foreach (dmActor dungeonObj in theGame.theCurrentLevel.GetTile(Location.X, Location.Y).ContainedObjects())
                    {
                        theGame.AddStringToLog("Tile contains " + dungeonObj.Name + " the " + dungeonObj.ArchetypeName + ", a " + dungeonObj.ToString());
                    }
                }

                // A handled step that harmed nothing and opened no dialog counts as a bump and
                // plays the blocked sound; in that case the AP charge below is skipped.
                if (bActionSuccessfulAlready && bCausedDungeonmansHarm == false && theGame.bDialogBoxMode == false)
                {
                    dmAudio.PlayUIFX("movement_blocked");
                    bBumpedAction = true;
                }

                if (bActionSuccessfulAlready == false && bBumpedAction && bAllowCheckForMouseBasedObstacleAvoidance && bWillNeverFitOnTile && !theGame.theInput.IsMouseHidden())
                {
                    MaybeWiggleAroundObstacleWithMouse(iXDelta, iYDelta, theGame, bAttackOnlyNoMove);
                }
                else if (bBumpedAction == false && bDidEncroachOnTarget && bAttackOnlyNoMove == false)
                {
                    // Entering or attacking without a bump costs 100 AP unless bAttackOnlyNoMove.
                    iCurrentAP -= 100;
                }

                // A harmful step also throws one orbiting TK item at the best nearby target.
                if( bCausedDungeonmansHarm && NumTKItemsInOrbit() > 0 )
                {
                    AutoFlingTKWeaponAtBestNearbyTarget();
                }

            }
        }



        void AutoFlingTKWeaponAtBestNearbyTarget()
        {
            dmCreature targCreature = GetBestCreatureToThrowTKItemAt();
            if (targCreature != null)
            {
                ThrowTKWeaponAtTarget(targCreature);
            }
        }

        /// <summary>
        /// Throws the container's sprite from its location at the same target choice used for TK
        /// items; false when no target is found.
        /// </summary>
        public bool TossUsedBreakableObjectAtNearbyTarget(dmContainer tossMe)
        {
            dmCreature bestTarget = GetBestCreatureToThrowTKItemAt();
            if( bestTarget != null )
            {
                dmUtilities.TKFunction_ThrowObjectAtTarget(tossMe.sprite, bestTarget, this, (Vector2)tossMe.Location, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Candidates are creatures in line of sight within maxVerve + 1 tiles that are not
        /// friends. The weakest monster able to attack at range is chosen first; otherwise the
        /// weakest other monster, where an inanimate candidate cannot replace an animate pick.
        /// Non-monster creatures are not chosen, and null means nothing qualified.
        /// </summary>
        dmCreature GetBestCreatureToThrowTKItemAt()
        {
            int iNearbyVerveRange = (maxVerve + 1);
            List<dmCreature> possiblyMyCreatures = dmUtilities.GetAllCreaturesInLOSAndRange( Location, iNearbyVerveRange );
            possiblyMyCreatures.RemoveAll((dmCreature p) => p.IsFriendOf(strMyAllegiance));

            if (possiblyMyCreatures.Count == 0)
            {
                return null;
            }

            dmCreature bestValidCreature = null;
            dmCreature bestValidStructure = null;
            int iLeastHealthRangedCreature = int.MaxValue;
            int iLeastHealthStructure = int.MaxValue;

            foreach (dmCreature eachCreature in possiblyMyCreatures)
            {
                dmMonster possiblyMyMonster = eachCreature as dmMonster;

                if (possiblyMyMonster != null)
                {
                    if (possiblyMyMonster.bCanRangedAttack)
                    {
                        if (possiblyMyMonster.health < iLeastHealthRangedCreature)
                        {
                            bestValidCreature = possiblyMyMonster;
                            iLeastHealthRangedCreature = possiblyMyMonster.health;
                        }
                    }
                    else if( bestValidStructure == null || (possiblyMyMonster.bInanimateObject == false || bestValidStructure.bInanimateObject) )
                    {
                        if (possiblyMyMonster.health < iLeastHealthStructure)
                        {
                            bestValidStructure = possiblyMyMonster;
                            iLeastHealthStructure = possiblyMyMonster.health;
                        }
                    }
                }
            }

            if (bestValidCreature != null)
            {
                return bestValidCreature;
            }

            return bestValidStructure;
        }


        /// <summary>
        /// Tries the two directions one step either side of the blocked input in the eight-value
        /// CompassDirection order, wrapping at 0 and 8, and takes the one whose vector points more
        /// toward the mouse relative to the hero's screen position. The retry passes false for the
        /// wiggle flag, so it does not wiggle again.
        /// </summary>
        void MaybeWiggleAroundObstacleWithMouse(int iXDelta, int iYDelta, dmGame theGame, bool bAttackOnlyNoMove)
        {
            CompassDirection cdInputDirection = dmUtilities.GetDirectionFromNormalizedVector(new Vector2(iXDelta, iYDelta));

            CompassDirection cdDirMinus45 = (CompassDirection)((int)cdInputDirection - 1);
            if ((int)cdDirMinus45 < 0)
            {
                cdDirMinus45 = (CompassDirection)((int)cdDirMinus45 + 8);
            }

            int cdDirPlus45 = ((int)cdInputDirection + 1) % 8;

            Vector2 negDirectionVector = dmUtilities.GetVectorFromCompassDirection(cdDirMinus45);
            Vector2 posDirectionVector = dmUtilities.GetVectorFromCompassDirection((CompassDirection)cdDirPlus45);

            Vector2 dungeonmansScreenspace = theGame.theRenderer.GetScreenSpaceFromWorldLocation(this);
            Vector2 dungeonmansMouse = theGame.theInput.vMousePosition - dungeonmansScreenspace;

            float fNegDotProduct = Vector2.Dot(dungeonmansMouse, negDirectionVector);
            float fPosDotProduct = Vector2.Dot(dungeonmansMouse, posDirectionVector);

            if (fNegDotProduct > fPosDotProduct)
            {
                UpdatePositionBasedOnPlayerInput((int)negDirectionVector.X, (int)negDirectionVector.Y, theGame, bAttackOnlyNoMove, false);
            }
            else
            {
                UpdatePositionBasedOnPlayerInput((int)posDirectionVector.X, (int)posDirectionVector.Y, theGame, bAttackOnlyNoMove, false);
            }
        }

        /// <summary>
        /// Response numbers are button indices. The reason is copied and reset before the switch so
        /// handlers that open a follow-up dialog can set a new reason that survives. Cases that
        /// return skip base.ProcessDialogResponse; all others reach it.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            HeroDialogReason dialogReasonCopy = dialogReason;
            dialogReason = HeroDialogReason.HERODR_JustADialog;

            switch (dialogReasonCopy)
            {
                case HeroDialogReason.HERODR_EnterMonsterPartyPortal:
                    if (iResponseNum == 1)
                    {
                        dmChievo.GrantAchievement(AchievementEnum.DECLINE_MONSTER_PARTY);
                    }
                    break;

                // Response 0 leaves the area and returns at once.
                case HeroDialogReason.HERODR_LeaveArea:
                    if (iResponseNum == 0)
                    {
                        theGame.theCurrentLevel.LeaveArea(theGame);
                        return;
                    }
                    break;

                // Response 0 saves all game data before quitting.
                case HeroDialogReason.HERODR_QuitGame:                    
                    if (iResponseNum == 0)
                    {
                        theGame.SaveAllGameData();
                        theGame.QuitGame();
                        return;                        
                    }
                    break;

                // Response 1 auto-loots the area behind the current gateway without entering it.
                case HeroDialogReason.HERODR_EnterTrivialArea:
                    if (iResponseNum == 1)
                    {
                        dmUtilities.AutoLootTrivialDungeon(dmGazetteer.GetLocationEntry(theGame.currentActivatedGateway.locationDataID), theGame.theCurrentLevel, Location);
                    }
                    break;

                case HeroDialogReason.HERODR_EnterOutdoorEncounter:
                    // Response 0 fights. Declining without the scouting feature rolls 1d100, and
                    // below 50, 49 of 100 outcomes, the fight happens anyway; a follow-up dialog
                    // reports the result after 0.5 s. With scouting, declining escapes.
                    bool bDoTheEncounter = (iResponseNum == 0);

                    // ROLL TO ESCAPE!

                    if ((bDoTheEncounter == false) &&
                        ( (enabledClassFeatures & (ulong)ClassFeatures.scouting) == 0) 
                        )
                    {
                        if (dmUtilities.RollDice("1d100") < 50)
                        {
                            bDoTheEncounter = true;
                        }

                        dmDialogBox escaped = new dmDialogBox();
                        if (bDoTheEncounter)
                        {
                            escaped.strName = "Escape Failed!";
                            escaped.strDialogText = "You were unable to get away before the enemy noticed you. The fight is on!";
                            escaped.iNumResponses = 1;
                            escaped.dialogResponses[0] = "That will be their last mistake!";
                        }
                        else
                        {
                            escaped.strName = "Encounter Avoided";
                            escaped.strDialogText = "You manage to remove yourself quietly from the situation, these enemies will have to find something else to occupy their time.";
                            escaped.iNumResponses = 1;
                            escaped.dialogResponses[0] = "How lucky for them that they go uncrushed.";
                        }
                        this.dialogReason = HeroDialogReason.HERODR_JustADialog;
                        escaped.dialogInstigator = this;
                        theGame.PrepareDelayedDialogBox(escaped, 0.5f);
                    }

                    if (bDoTheEncounter)
                    {
                        theGame.SpawnOutdoorEncounter(Location, strOverworldEncounterArc, overworldEncounterStartCondition);
                        overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
                    }


                    break;

                case HeroDialogReason.HERODR_OutdoorRescueRetiredMans:

                    if (iResponseNum == 0)
                    {
                        theGame.SpawnOutdoorEncounter(Location, strOverworldEncounterArc, overworldEncounterStartCondition);
                        overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
                    }
                    else
                    {
                        // Declining the rescue marks that retired hero's record as
                        // dead_after_retirement and forgets the name queued for the next map.
                        dmGazetteer.GetRecordOfPlayerCharacter(theGame.strNameOfRetiredAdventurerToSpawnInNextMap).careerStatus = HeroCareerStatus.dead_after_retirement;
                        theGame.strNameOfRetiredAdventurerToSpawnInNextMap = null;
                    }

                    break;

                case HeroDialogReason.HERODR_OutdoorAmbush:
                    if (iResponseNum == 0)
                    {
                        theGame.SpawnOutdoorEncounter(Location, strOverworldEncounterArc, overworldEncounterStartCondition);
                        overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;
                    }
                    break;

                case HeroDialogReason.HERODR_FoundOverworldLocation:
                    if (iResponseNum == 0)
                    {
                        theGame.EnterDiscoveredOverworldLocation();
                    }
                    break;

                // Response 0 fires every ranged shot at the hero itself and costs 100 AP.
                case HeroDialogReason.HERODR_TryingToShootSelf:
                    if (iResponseNum == 0)
                    {
                        // FIRE IN THE DAMN HOLE
                        int validShots = GetNumRangedAttacks();
                        dmUtilities.RangedAttack(this, this, theGame, null, equippedItems[(int)ESlot.ES_Ranged] as dmWeapon, ref validShots);
                        iCurrentAP -= 100;
                    }
                    break;

                // Response 0 rests, 2 sleeps, and 1 does nothing.
                case HeroDialogReason.HERODR_AskForRest:
                    if (iResponseNum == 0)
                    {
                        bResting = true;
                    }
                    else if( iResponseNum == 2 )
                    {
                        BeginSleepState();
                    }
                    break;

                case HeroDialogReason.HERODR_SendFeedback:

                    theGame.bSendFeedbackMode = true;
                    break;

                // Response 0 picks the right ring slot or hand, any other the left.
                case HeroDialogReason.HERODR_EquipRing:
                    EquipItemInSlot(itemInDialogBox, iResponseNum == 0 ? ESlot.ES_RingRight : ESlot.ES_RingLeft);
                    itemInDialogBox = null;
                    break;

                case HeroDialogReason.HERODR_Equip1HWeaponInHands:
                    EquipItemInSlot(itemInDialogBox, iResponseNum == 0 ? ESlot.ES_RightHand : ESlot.ES_LeftHand);
                    itemInDialogBox = null;
                    break;

                case HeroDialogReason.HERODR_ShopTransaction:
                    if( iResponseNum == 0 )
                    {
                        // Confirming runs whichever transaction theGame.currentTransactionType
                        // names.
                        switch( theGame.currentTransactionType )
                        {
                            case TransactionType.PlayerBuyFromMerchant:
                                theGame.PlayerBuyFromMerchant();
                                break;
                            case TransactionType.PlayerSellToMerchant:
                                theGame.PlayerSellToMerchant();
                                break;
                            case TransactionType.StoreWargear:
                                theGame.PlayerStoreWargear();
                                break;
                            case TransactionType.TakeWargear:
                                theGame.PlayerTakeWargear();
                                break;
                            case TransactionType.PlayerSellMeat:
                                theGame.PlayerSellMeat();
                                break;
                            case TransactionType.BuyBirdStuff:
                                theGame.PlayerBuyFromBirdMerchant();
                                break;
                        }
                    }
                    break;

                // Confirmed destruction of an equipped item is refused when it is cursed or locked
                // by P2L; otherwise the item is removed and destroyed and the inventory tab
                // refreshed.
                case HeroDialogReason.ITEM_TryDestroy:
                    if( iResponseNum == 0 )
                    {
                        dmItem destroyItem = itemInDialogBox;
                        bool bAbortDestroy = false;

                        if (destroyItem.bEquipped)
                        {
                            switch (CanRemoveItem(destroyItem))
                            {
                                case RemoveItemResult.Cursed:
                                    theGame.AddStringToLog("But you don't want to unequip your cursed " + destroyItem.GetName() + ".");
                                    bAbortDestroy = true;
                                    break;
                                case RemoveItemResult.P2LItemLockedForever:                                    
                                    dmAudio.PlayUIFX("ui_failure");
                                    theGame.AddStringToLog("^1Once you equip an item, you may never remove it.^7");
                                    bAbortDestroy = true;
                                    break;
                            }
                        }


                        if( bAbortDestroy == false )
                        {
                            RemoveItemFromInventory(destroyItem, true);
                            dmUtilities.theGame.FillAndSortCurrentInventoryTab();

                            theGame.SpawnEmitterFromArchetype("emitter_item_break_explosion").Location = Location;
                        }
                    }
                    itemInDialogBox = null;
                    dialogReason = HeroDialogReason.HERODR_JustADialog;
                    break;

                case HeroDialogReason.HERODR_NewOverworld:
                    if( iResponseNum == 1)
                    {
                        theGame.StartCreateNewOverworldInGame();
                    }
                    break;

                // The retort is attributed to the last actor in allUpdateActors with archetype
                // boss_temple_dungeon, which is also renamed.
                case HeroDialogReason.HERODR_CraplordBanter:
                    dmActor crapLord = null;

                    foreach( dmActor originalCrapLord in theGame.allUpdateActors )
                    {
                        if( originalCrapLord.ArchetypeName == "boss_temple_dungeon" )
                        {
                            crapLord = originalCrapLord;
                        }
                    }

                    dmDialogBox craplordRetort = new dmDialogBox();
                    craplordRetort.dialogInstigator = crapLord;
                    craplordRetort.iNumResponses = 1;
                    craplordRetort.strDialogText = "CRAPLORD yes, don't you think I've heard that one before? You're as hilarious as you are mighty, now come die.";
                    craplordRetort.dialogResponses[0] = "Eh, it was worth a shot.";
                    craplordRetort.strName = "Temple Craplord";
                    crapLord.Name = "Temple Craplord";
                    theGame.SpawnDialog(craplordRetort, 0);

                    break;

                // Response 0 turns on infinite dungeon mode, picks the start floor from the hero's
                // level and changes map this frame.
                case HeroDialogReason.HERODR_EnterFiniteDungeon:
                    if( iResponseNum == 0)
                    {
                        dmFiniteDungeon.bInfiniteDungeonMode = true;
                        dmFiniteDungeon.SetStartingFloorForHeroOfLevel(iLevel);
                        theGame.bChangeMapThisFrame = true;
                        dmChievo.GrantAchievement(AchievementEnum.OPEN_PANDEMONIUM);
                        return;
                    }
                    break;

                case HeroDialogReason.P2L_ShillDialog:
                    if (iResponseNum == 0)
                    {
                        dmAudio.PlayFX("feedback_bird");
                        dmUICallbacks.ClickZirconShill(null, -1);
                    }
                    else
                    {
                        dmAudio.PlayFX("p2l_choice");
                    }
                    break;

                // Each quest dialog starts the next quest step whatever the response.
                case HeroDialogReason.SCROBOSS_StartQuest01:
                    dmGazetteer.ScrobossDialog_StartQuest2();
                    break;

                case HeroDialogReason.SCROBOSS_StartQuest02:
                    dmGazetteer.ScrobossDialog_StartQuest3();
                    break;

                case HeroDialogReason.SCROBOSS_StartQuest03:
                    dmGazetteer.ScrobossDialog_StartQuest4();
                    break;

                case HeroDialogReason.SCROBOSS_TurnInPoofs:
                    dmGazetteer.ScrobossDialog_TurnInProofs();
                    break;

                // Opens the riddle and sets HALLOWEEN_AnsweredScroll after the reset, so the
                // answer comes back to the next case.
                case HeroDialogReason.HALLOWEEN_FirstUseScroll:
                    dmDialogBox riddleCorrect = dmUtilities.Halloween_BuildRiddle();
                    riddleCorrect.dialogInstigator = this;
                    dialogReason = HeroDialogReason.HALLOWEEN_AnsweredScroll;
                    theGame.SpawnDialog(riddleCorrect, 0f);
                    break;

                case HeroDialogReason.HALLOWEEN_AnsweredScroll:
                    // theGame.bLastDialogWasCorrect decides: a right answer summons a gateway at
                    // the hero; a wrong one punishes the player and shows a follow-up dialog after
                    // a 2 s delay.
                    if (theGame.bLastDialogWasCorrect )
                    {
                        dmUtilities.Halloween_SpawnOverworldGateway(Location);
                        theGame.SpawnEmitterFromArchetype("summoning_poof").Location = Location;
                    }
                    else
                    {
                        dmUtilities.Halloween_PunishPlayerForWrongAnswer();
                        theGame.fDialogDelay = 2f;
                        dmDialogBox riddleIncorrect = new dmDialogBox();
                        riddleIncorrect.dialogInstigator = this;
                        riddleIncorrect.iNumResponses = 1;
                        riddleIncorrect.strDialogText = "While it's certainly possible that getting struck by lighting and consumed by explosions means you said the right thing, the total lack of Horseless Hollow anywhere nearby indicates that you did not.";
                        riddleIncorrect.dialogResponses[0] = "Damn. Guess I need to find another scroll then!";
                        riddleIncorrect.strName = "Hmmm...";
                        theGame.SpawnDialog(riddleIncorrect, 0f);
                        dialogReason = HeroDialogReason.HERODR_JustADialog;
                    }
                    break;

                case HeroDialogReason.ZIRCON_ShillDialog:

                    // Response 2 purges the shilling and returns. When funding reached funded_woot
                    // an item script runs, and response 1 then opens an external web page through
                    // Process.Start.
                    if (iResponseNum == 2)
                    {
                        dmZirconShill.PurgeAllShilling();
                        return;
                    }

                    if (dmZirconShill.fundingState == ETangledeepFundingState.funded_woot)
                    {
                        object[] paramsInto = new object[3];
                        paramsInto[0] = this;
                        paramsInto[1] = Location;
                        paramsInto[2] = Location;

                        System.Reflection.MethodInfo mi = (typeof(dmSpecialPower).GetMethod("dmscript_cash_in_tangledeep_item"));
                        dmSpecialPower scriptCaller = new dmSpecialPower();
                        mi.Invoke(scriptCaller, paramsInto);
                    }

                    if (iResponseNum == 1)
                    {
                        System.Diagnostics.Process.Start("https://www.kickstarter.com/projects/1363989456/tangledeep-a-dungeon-crawling-tribute-to-the-16-bi");
                    }
                    break;

                case HeroDialogReason.PURPLETOWER_Floor2:
                    dmDungeonLevel_PurplePlotTower.UpdateFloor2WelcomePlot(iResponseNum, additionalActor);
                    break;

                // Response 0 changes map this frame; this case returns without calling the base.
                case HeroDialogReason.ADVENTUREMAP_EnterDungeon:

                    if (iResponseNum == 0)
                    {
                        theGame.bChangeMapThisFrame = true;
                    }
                    dialogReason = HeroDialogReason.HERODR_JustADialog;
                    return;


            }

            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        public void AnnounceBoredom()
        {
            dmGame theGame = dmUtilities.theGame;

            string selection = "";
            // One of six log lines chosen by 1d6.
            switch (dmUtilities.RollDice("1d6"))
            {
                case 1:
                    selection = "^3" + Name + "^7 yawns.";
                    break;

                case 2:
                    selection = "^3" + Name + "^7 says: 'Bored now.'";
                    break;

                case 3:
                    selection = "^3" + Name + "^7 says: 'Boooooooooring'";
                    break;

                case 4:
                    selection = "^3" + Name + "^7 says: 'These monsters are laaaaame!'";
                    break;

                case 5:
                    selection = "^3" + Name + "^7 can barely stay awake fighting this trash.";
                    break;

                case 6:
                    selection = "^3" + Name + "^7 says: 'bored bored bored bored ugh.'";
                    break;
            }

            theGame.AddStringToLog(selection);
        }

        /// <summary>
        /// A null attacker is treated as the hero. Hits from more than one tile away only log a
        /// console warning, and health at or below 0 sets the killed flag.
        /// </summary>
        public override void DamagedBy(dmActor attacker)
        {
            dmGame theGame = dmUtilities.theGame;

            if (attacker == null)
            {
                attacker = this;
            }


            if (attacker.Location.FlatTileDistanceFrom(Location) > 1)
            {
                theGame.ConsoleWarning("Attacker " + attacker.Name + " is hitting dmans from " + attacker.Location.FlatTileDistanceFrom(Location).ToString() + " away.");
            }
            
            if (health <= 0)
            {
                SetKilledFlag(attacker);
            }
        }

        /// <summary>
        /// Death passes through escapes in order: undying_rounds, the level's onPlayerDiedHereFunc
        /// returning false, a favor from a rescued hero, a tarnished ring, bUndying. Only when none
        /// applies are the killer and killer text recorded and bKilledAndNeedToHandleDeadEvent set,
        /// which Update turns into Died.
        /// </summary>
        public override void SetKilledFlag(dmActor attacker)
        {
            if (GetScriptVar_Int("undying_rounds") > 0)
            {
                health = 1;
                return;
            }

            dmGame theGame = dmUtilities.theGame;

            // The level callback can veto death; health is raised to 1 only when it is not already
            // positive.
            if( theGame.theCurrentLevel.onPlayerDiedHereFunc != null && theGame.theCurrentLevel.onPlayerDiedHereFunc(this, attacker) == false )
            {
                if( health <= 0 )
                {
                    health = 1;
                }
                return;
            }

            if( CheckAvoidDeathFromRescuedPreviousDungeonmans() )
            {
                return;
            }

            bool bAnyRingsWork = false;
            // Both ring slots are checked; the right-slot call sits before || so it runs even when
            // the left slot already worked.
            bAnyRingsWork = CheckForSurvivalRing(ESlot.ES_RingLeft);
            bAnyRingsWork = CheckForSurvivalRing(ESlot.ES_RingRight) || bAnyRingsWork;

            if (bAnyRingsWork)
            {
                DoPreventDeathAndCleanUpEffects();

                // Do special crap.
                theGame.currentActivatedGateway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
                // A default gateway aimed at the Academy becomes current and the map changes this
                // frame; the explanation dialog is queued to appear 4 s later.
                theGame.currentActivatedGateway.worldArchetypeToLoad = "dmAcademy";
                theGame.currentActivatedGateway.areaGenerationData = "academy_data";
                theGame.currentActivatedGateway.saveName = "dungeonmans_academy";
                theGame.bChangeMapThisFrame = true;

                dmEmitter breakExplode = theGame.SpawnEmitterFromArchetype("emitter_item_break_explosion");
                breakExplode.Location = Location;
                

                theGame.DelayNextPhaseForSeconds(2.0f);

                dmDialogBox tarnishedRing = new dmDialogBox();
                tarnishedRing.strName = "Slightly Tarnished Ring";
                tarnishedRing.strDialogText = "The ^3Slightly Tarnished Ring^7 you were wearing breaks, and the magic within takes effect. Good investment there. You have survived a lethal blow and been teleported back to the Academy. That's it, these rings ^1won't work on you again^7 even if you wear one on every finger and toe. ^n^n When you leave the Academy, you'll return to the entrance of where you were last.";
                tarnishedRing.dialogResponses[0] = "Lucky me!";
                tarnishedRing.iNumResponses = 1;
                tarnishedRing.dialogInstigator = this;
                theGame.PrepareDelayedDialogBox(tarnishedRing, 4f);
                return;
            }
            if (bUndying)
            {
                health = 1;
                theGame.AddStringToLog("^1 ~~==+ + YUO DIED + + ==~~^7");
                return;
            }

            // Killer text is the hero's own self for a null attacker, level plus name for
            // creatures, and the bare name otherwise.
            if (attacker == null)
            {
                myKiller = this;
                theGame.strKillerInfo = "[his] very own self.";
            }
            else
            {
                if (attacker is dmCreature)
                {
                    theGame.strKillerInfo = "Level " + ((dmCreature)attacker).iLevel + " " + attacker.Name;
                    myKiller = attacker;
                }
                else
                {
                    theGame.strKillerInfo = attacker.Name;
                    myKiller = attacker;
                }
            }

            bKilledAndNeedToHandleDeadEvent = true;
        }

        /// <summary>
        /// Only the first shield found in slot order counts: a magic-blocking shield gives 0.6 and
        /// true, any other 0.3 and false; with no shield fBlockValue is left untouched.
        /// </summary>
        public override bool CanBlockMagicAndGetBlockReductionValue(ref float fBlockValue)
        {
            for (int i = 0; i < (int)ESlot.ES_MAX_POSITIONS; i++)
            {
                if (equippedItems[i] != null && equippedItems[i] is dmShield)
                {
                    if (((equippedItems[i] as dmShield).itemInfoFlags & (ulong)ItemInformation.II_BLOCKMAGIC) != 0)
                    {
                        fBlockValue = 0.6f;
                        return true;
                    }
                    else
                    {
                        fBlockValue = 0.3f;
                        return false;
                    }
                }
            }
            return false;
        }

        public override bool CanBlock()
        {
            for (int i = 0; i < (int)ESlot.ES_MAX_POSITIONS; i++)
            {
                if (equippedItems[i] != null && equippedItems[i] is dmShield)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parry fails only when the right hand holds a fist; an empty right-hand slot still
        /// parries.
        /// </summary>
        public override bool CanParry()
        {
            dmWeapon rw = equippedItems[(int)ESlot.ES_RightHand] as dmWeapon;
            if (rw is dmFist)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one point to a mastery, up to its iMaxPerks. Points from effects skip the cost and
        /// prerequisite checks; otherwise an unspent point is required. A mastery object the hero
        /// does not hold is replaced by a fresh archetype copy added to masteries. Every mastery's
        /// level is then set from its points and perk perkList[level - 1] assigned, so 2 points
        /// assign perkList[1].
        /// </summary>
        public override bool AddPointToMastery(dmMastery mastery, bool bPointProvidedByEffect)
        {
            dmGame theGame = dmUtilities.theGame;
            if (mastery.iPointsSpentByPlayer >= mastery.iMaxPerks)
            {
                return false;
            }

            if (!bPointProvidedByEffect)
            {
                if (iUnspentMasteryPoints <= 0)
                {
                    return false;
                }


                if (mastery.PrerequisitesMet(this) == false)
                {
                    return false;
                }

                iUnspentMasteryPoints--;
            }

            if (masteries.Contains(mastery) == false)
            {
                dmMastery tryMastery = theGame.GetGameSystemDataArchetype(mastery.ArchetypeName) as dmMastery;
                masteries.Add(tryMastery);
                mastery = tryMastery;
            }

            mastery.iPointsSpentByPlayer++;

            // The mastery's current perk is removed before perks are assigned again for the new
            // level.
            if (mastery.currentPerk != null)
            {
                RemovePerk(mastery.currentPerk.ArchetypeName);
            }


            // Iterates over a copy so the loop is not affected if masteries changes during
            // SetMasteryInfo or AssignPerk.
            dmMastery[] masteriesCopy = new dmMastery[masteries.Count];
            masteries.CopyTo(masteriesCopy);
            foreach (dmMastery eachM in masteriesCopy)
            {
                eachM.iMasteryLevel = eachM.iPointsSpentByPlayer;
                eachM.SetMasteryInfo(theGame);

                if (eachM.iMasteryLevel > 0)
                {
                    AssignPerk(theGame.GetGameSystemDataArchetype(eachM.perkList[eachM.iMasteryLevel - 1]) as dmPerk);
                }
            }


            // Unlock and achievement checks run after every point spent.
            dmGazetteer.IsGrimdarkDarkmansUnlocked();
            dmGazetteer.IsDisintegralCalculusUnlocked();
            dmGazetteer.IsKingOfBattleUnlocked();


            dmChievo.CheckMasteryPointAchievements(this);

            RecalculateBecauseOfPerkChange();
            RecalculateStats();

            return true;
        }

        /// <summary>
        /// Lists every dmMastery archetype the game knows, substituting the hero's own instance
        /// when archetype names match, then runs PrerequisitesMet on each entry.
        /// </summary>
        public List<dmObject> FillMasteriesList(dmGame theGame)
        {
            List<dmObject> retList = new List<dmObject>();

            foreach (dmObject o in theGame.gameSystemArchetypes)
            {
                if (o is dmMastery)
                {
                    dmMastery heroMastery = null;
                    foreach (dmMastery m in masteries)
                    {
                        if (o.ArchetypeName == m.ArchetypeName)
                        {
                            heroMastery = m;
                            break;
                        }
                    }

                    if (heroMastery == null)
                    {
                        heroMastery = (dmMastery)o;
                    }


                    retList.Add(heroMastery);

                }
            }


            foreach (dmObject o in retList)
            {
                (o as dmMastery).PrerequisitesMet(this);
            }

            return retList;
        }

        /// <summary>
        /// The hero's mastery with the same archetype name, or the argument when there is none.
        /// </summary>
        public dmMastery GetMasteryOrUseDefault(dmMastery defaultMastery)
        {
            foreach (dmMastery m in masteries)
            {
                if (defaultMastery.ArchetypeName == m.ArchetypeName)
                {
                    return m;
                }
            }
            return defaultMastery;
        }

        /// <summary>
        /// Searches the hero's own powers, then powers granted through battleDataCache, by
        /// archetype name; falls back to the argument.
        /// </summary>
        public dmSpecialPower GetSpecialPowerOrUseDefault(dmSpecialPower defaultPower)
        {
            foreach (dmSpecialPower m in specialPowers)
            {
                if (defaultPower.ArchetypeName == m.ArchetypeName)
                {
                    return m;
                }
            }

            dmGame gameInst = dmUtilities.theGame;
            foreach (string m in battleDataCache.strGrantedPowers)
            {

                dmSpecialPower otherPower = gameInst.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(m) as dmSpecialPower;
                if (defaultPower.ArchetypeName == otherPower?.ArchetypeName)
                {
                    return otherPower;
                }
            }

            return defaultPower;
        }

        /// <summary>
        /// Every base stat becomes 30.
        /// </summary>
        public void AssignDebugStats()
        {
            for (int i = 0; i < (int)CharacterStat.LAST; ++i)
            {
                baseStats[i] = 30;
            }
        }

        /// <summary>
        /// Equips each starting item the class defines, upgraded through dmArmory, then puts the
        /// class's starting gear in the backpack.
        /// </summary>
        public void BuildStartingInventory(dmGame theGame)
        {
            dmCharacterClass charClass = (dmCharacterClass)theGame.GetGameSystemDataArchetype(strCharacterClassArch);
            if (charClass.strHelmStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strHelmStart, ESlot.ES_Head, true);
            }
            if (charClass.strRHStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strRHStart, ESlot.ES_RightHand, true);
            }
            if (charClass.strLHStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strLHStart, ESlot.ES_LeftHand, true);
            }
            if (charClass.strChestStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strChestStart, ESlot.ES_Chest, true);
            }
            if (charClass.strRangedStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strRangedStart, ESlot.ES_Ranged, true);
            }
            if (charClass.strShouldersStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strShouldersStart, ESlot.ES_Shoulders, true);
            }
            if (charClass.strNeckStart != null)
            {
                CreateItemAndEquip(theGame, charClass.strNeckStart, ESlot.ES_Neck, true);
            }

            if (charClass.startingInventoryGear != null)
            {
                foreach (string eachItem in charClass.startingInventoryGear)
                {
                    CreateItemAndPutInBackpack(eachItem, true);
                }
            }
        }

        /// <summary>
        /// The slot is emptied first and the item added to inventory before it is equipped.
        /// </summary>
        public void CreateItemAndEquip(dmGame theGame, string strItem, ESlot slot, bool bUseArmoryUpgrade)
        {
            dmItem item = theGame.SpawnItemFromArchetype(strItem);
            if (bUseArmoryUpgrade)
            {
                item = dmArmory.UpgradeItemBasedOnArmoryUpgradeValues(item);
            }
            RemoveItemFromSlot(slot, theGame);
            AddItemToInventoryList(item);
            EquipItemInSlot(item, slot);
        }

        /// <summary>
        /// UI frames are told about the item after the base call.
        /// </summary>
        public override bool AddItemToInventoryList(dmItem newItem)
        {
            bool retVal = base.AddItemToInventoryList(newItem);
            dmUtilities.theGame.theUIFrames.OnInventoryItemAdded(newItem);

            return retVal;
        }

        /// <summary>
        /// UI frames are told about the removal after the base call.
        /// </summary>
        public override dmItem RemoveItemFromInventory(dmItem targetItem, bool bAndDestroy = false )
        {
            dmItem retVal = base.RemoveItemFromInventory(targetItem, bAndDestroy);
            dmUtilities.theGame.theUIFrames.OnInventoryItemRemoved(targetItem);

            return retVal;
        }


        public void CreateItemAndPutInBackpack(string strItem, bool bUseArmoryUpgrade)
        {
            dmItem item = dmUtilities.theGame.SpawnItemFromArchetype(strItem);
            if (bUseArmoryUpgrade)
            {
                item = dmArmory.UpgradeItemBasedOnArmoryUpgradeValues(item);
            }

            AddItemToInventoryList(item);
        }

        /// <summary>
        /// Name and title, a newline, then either Exploring the land or the current level's
        /// description; the result is also echoed to the console.
        /// </summary>
        public string GenerateAdventureString()
        {
            dmGame theGame = dmUtilities.theGame;

            string strArchetype = GetHeroNameAndTitle();
            string tempString = "\n " ;
            if (bIsInOverworld)
            {
                tempString += "Exploring the land";
            }
            else
            {
                tempString += theGame.theCurrentLevel.GetDescriptionString();
            }
            strArchetype += tempString;
            theGame.AddStringToConsole("Returning: " + strArchetype);
            return strArchetype;
        }

        /// <summary>
        /// For a female hero named Ana at level 4 in class X this gives Ana, Level 4 Lady X; the
        /// small-font form breaks the line before the level.
        /// </summary>
        public string GetHeroNameAndTitle( bool bUseSmallFontForTitle = false )
        {
            string strReturn = "";

            if ( bUseSmallFontForTitle )
            {
                strReturn += Name + " \n^F- Level " + iLevel;
            }
            else
            {
                strReturn += Name + ", Level " + iLevel;
            }

            if (gender == CreatureGender.female)
            {
                strReturn += " Lady " + strFriendlyClassName;
            }
            else
            {
                strReturn += " " + strFriendlyClassName;
            }

            return strReturn;
        }

        public string GetFriendlyClassNameWithGender()
        {
            if( gender == CreatureGender.female )
            {
                return "Lady " + strFriendlyClassName;
            }

            return strFriendlyClassName;
        }

        /// <summary>
        /// Finds the equipped item that the given item would be compared against. Specific armor
        /// types are tested before dmArmor so the chest slot is only the fallback, and the key in
        /// bAltIsDown, held in bShiftIsDown, switches weapon and ring comparisons to the left side.
        /// A null item gives null.
        /// </summary>
        public dmEquippable GetComparisonVsItem(dmEquippable compareItem)
        {
            if (compareItem == null)
            {
                return null;
            }

            ESlot iWhichHandsToCheck = ESlot.ES_MAX_POSITIONS;
            bool bShiftIsDown = dmUtilities.theGame.theInput.bAltIsDown;

            if (compareItem is dmWizardStaff || (compareItem is dmRangedWeapon))
            {
                iWhichHandsToCheck = ESlot.ES_Ranged;
            }
            else if (compareItem is dmWeapon)
            {
                iWhichHandsToCheck = bShiftIsDown ? ESlot.ES_LeftHand : ESlot.ES_RightHand;
            }
            else if (compareItem is dmShield)
            {
                iWhichHandsToCheck = ESlot.ES_LeftHand;
            }
            else if (compareItem is dmShoulders)
            {
                iWhichHandsToCheck = ESlot.ES_Shoulders;
            }
            else if (compareItem is dmBoots)
            {
                iWhichHandsToCheck = ESlot.ES_Boots;
            }
            else if (compareItem is dmPants)
            {
                iWhichHandsToCheck = ESlot.ES_Pants;
            }
            else if (compareItem is dmHelm)
            {
                iWhichHandsToCheck = ESlot.ES_Head;
            }
            else if (compareItem is dmGlove)
            {
                iWhichHandsToCheck = ESlot.ES_Glove;
            }
            else if (compareItem is dmArmor)
            {
                iWhichHandsToCheck = ESlot.ES_Chest;
            }
            else if (compareItem is dmRing)
            {
                iWhichHandsToCheck = bShiftIsDown ? ESlot.ES_RingLeft : ESlot.ES_RingRight;
            }
            else if (compareItem is dmNeck)
            {
                iWhichHandsToCheck = ESlot.ES_Neck;
            }
            else if(compareItem is dmBirdEgg)
            {
                iWhichHandsToCheck = ESlot.ES_BirdEggPocket;
            }
            return (dmEquippable)GetItemForSlot(iWhichHandsToCheck);
        }

        /// <summary>
        /// At most one footstep per 0.2 s unless forced; Update counts fFootstepDelay down.
        /// </summary>
        public override void PlayFootstep(bool bForce)
        {
            if (bForce || fFootstepDelay <= 0)
            {
                dmAudio.PlayFX("footstep_human_generic");
                fFootstepDelay = 0.2f;
            }
        }

        /// <summary>
        /// Sums the unleashed rank of chest, pants, shoulders and boots. 0 stays 0, 1 to 6 give 1,
        /// and 7 or more give the sum / 4, so 8 gives 2 and 12 gives 3.
        /// </summary>
        public override int GetUnleashedRank()
        {
            int totalRank = 0;

            dmItem chestItem = GetItemForSlot(ESlot.ES_Chest);
            if (chestItem != null)
            {
                totalRank += chestItem.iUnleashedRank;
            }

            chestItem = GetItemForSlot(ESlot.ES_Pants);
            if (chestItem != null)
            {
                totalRank += chestItem.iUnleashedRank;
            }

            chestItem = GetItemForSlot(ESlot.ES_Shoulders);
            if (chestItem != null)
            {
                totalRank += chestItem.iUnleashedRank;
            }

            chestItem = GetItemForSlot(ESlot.ES_Boots);
            if (chestItem != null)
            {
                totalRank += chestItem.iUnleashedRank;
            }


            if (totalRank == 0)
            {
                return 0;
            }
            else if (totalRank < 7)
            {
                return 1;
            }
            else
            {
                return totalRank / 4;
            }
        }

        /// <summary>
        /// Needs at least 50 ire; the threshold is 10 plus one per 5 ire above 50, and 1d100 must
        /// roll under it, so 50 ire succeeds on 1 to 9 and 100 ire on 1 to 19.
        /// </summary>
        public bool RollDropSouthernGentlemansRefreshingBeverageCheck()
        {
            if (ireValue < 50)
            {
                return false;
            }
            int iBonusDrop = 10 + ( ((int)ireValue - 50) / 5);
            return (dmUtilities.RollDice("1d100") < iBonusDrop);
        }

        /// <summary>
        /// Only with auto-pickup off: each other actor on the hero's tile gets StandingOn while
        /// bAllowedToPickupLootFromWaitingATurn is set, so TryPickupItem accepts loot during these
        /// calls; the flag is cleared right after.
        /// </summary>
        public void ExecuteSpecialWaitActions()
        {
            if (dmUtilities.theGame.option_AutoPickupLoot == false)
            {
                bAllowedToPickupLootFromWaitingATurn = true;
                WorldTile tileStandingOn = dmUtilities.theGame.theCurrentLevel.GetTile(Location);
                if (tileStandingOn != null)
                {
                    List<dmActor> actorsOnMyTile = tileStandingOn.CopyContainedObjects().ConvertAll(o => (dmActor)o);
                    foreach (dmActor actorOnTile in actorsOnMyTile)
                    {
                        if (actorOnTile != this)
                        {
                            // We're going to check for the loot pickup manually.
                            actorOnTile.StandingOn(this, dmUtilities.theGame, Vector2.Zero);
                        }
                    }
                }
                bAllowedToPickupLootFromWaitingATurn = false;
            }
        }

        /// <summary>
        /// Misfire check comes first: 1d100 at or under power_fail_random clears the chambered
        /// power and returns true with 100 AP, so callers charge the turn. The roll is made even
        /// when the modifier is 0.
        /// </summary>
        public override bool TryUseChamberedSpecialPower(dmGame theGame, LocValue endLocation, dmActor targetActor, out int iAPCost)
        {
            int iBacklashPercent = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_fail_random);
            int iRoll = dmUtilities.RollDice("1d100");

            if( iBacklashPercent > 0 && iRoll <= iBacklashPercent )
            {
                dmAudio.PlayFX("p2l_popup");
                theGame.AddStringToLog("^1MISFIRE:^7 Your powers fail you!");
                iAPCost = 100;
                chamberedSpecialPower = null;
                JuggleMe(2f);
                return true;
            }



            return base.TryUseChamberedSpecialPower(theGame, endLocation, targetActor, out iAPCost);
        }

        #region SleepyTimes

        /// <summary>
        /// Sleep is shown with the tent disguise sprite.
        /// </summary>
        public void BeginSleepState()
        {
            SetDisguiseSprite("disguise_tent_sprite");
            tirednessState = ETirednessState.asleep;
        }

        /// <summary>
        /// Waking clears the disguise, bounces the hero and delays the next phase by 2 s.
        /// </summary>
        public void EndSleepState()
        {
            ClearDisguiseSprite(true);
            tirednessState = ETirednessState.not_tired;
            JuggleMe(4f, true);
            dmUtilities.theGame.AddStringToLog("^3" + Name + "^7 is awake!");
            dmUtilities.theGame.DelayNextPhaseForSeconds(2f);
        }

        public int GetWakefulnessValue()
        {
            return dmUtilities.GetIntValue(GetScriptVar("current_wakefulness"));
        }

        #endregion


        /// <summary>
        /// Heading to the overworld stores the disguise sprite and its current animation in script
        /// vars and clears the disguise, after which disguiseSpriteName is set back to the stored
        /// name. Returning restores both and empties the stored disguise name.
        /// </summary>
        public void CheckForDisguiseChangeOnLevelTransition(bool bHeadingToOverworld)
        {
            if (bHeadingToOverworld)
            {
                if (string.IsNullOrEmpty(disguiseSpriteName) == false)
                {
                    SetScriptVar_String("suspended_disguise_for_overworld", disguiseSpriteName);
                    if (heroData != null)
                    {
                        spriteName = heroData.strSpriteName;
                    }

                    string strAnimationName = sprite.currentAnim?.Name;

                    ClearDisguiseSprite( true );
                    strIdleAnimation = null;

                    SetScriptVar_String("suspended_disguise_anim", strAnimationName);
                    disguiseSpriteName = GetScriptVar_String("suspended_disguise_for_overworld");

                    dmUtilities.AddStringToLog(Name + " takes off [his] mask, to better see the vast and glorious Overworld.");
                }
            }
            else
            {
                string strRestoreDisguise = GetScriptVar_String("suspended_disguise_for_overworld");
                if (string.IsNullOrEmpty(strRestoreDisguise) == false)
                {
                    strIdleAnimation = GetScriptVar_String("suspended_disguise_anim");
                    SetDisguiseSprite(strRestoreDisguise, strIdleAnimation);
                    SetScriptVar_String("suspended_disguise_for_overworld", "");
                }
            }
        }

        /// <summary>
        /// Gathers renown equipment from the equippable list and the equipped slots; the HashSet
        /// keeps an item found in both from being handled twice. Each is removed from inventory
        /// without being destroyed and recorded in the gazetteer.
        /// </summary>
        public void TellGazetteerAboutDroppedRenownItems()
        {
            HashSet<dmEquippable> allDMansEquipment = new HashSet<dmEquippable>();
            foreach (dmEquippable e in GetAllEquippableItems().Where(e => e.RenownRank>0))
            {
                allDMansEquipment.Add(e);
            }

            foreach (dmEquippable e in equippedItems.Where(e => e != null && e.RenownRank>0) )
            {
                allDMansEquipment.Add(e);
            }



            foreach (dmEquippable e in allDMansEquipment)
            {
                RemoveItemFromInventory(e, false);
                dmGazetteer.CreateDroppedRenownItemRecordFor(e, this);
            }
        }

        /// <summary>
        /// True when an egg is in the bird pocket and a kept pet with the egg's BirdName still
        /// exists.
        /// </summary>
        public bool IsPetBirdActive()
        {
            dmBirdEgg eggInSlot = GetItemForSlot( ESlot.ES_BirdEggPocket ) as dmBirdEgg;
            if (eggInSlot == null)
            {
                return false;
            }
            
            foreach( int oldPetID in keptPetsByID )
            {
                dmActor maybePet = dmUtilities.GetGameActorByID(oldPetID);
                if( maybePet != null )
                {
                    if( maybePet.Name == eggInSlot.BirdName )
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Same search as IsPetBirdActive, returning the first kept pet whose name matches the
        /// egg's BirdName.
        /// </summary>
        public dmPetBird GetActivePet()
        {
            dmBirdEgg eggInSlot = GetItemForSlot(ESlot.ES_BirdEggPocket) as dmBirdEgg;
            if (eggInSlot == null)
            {
                return null;
            }

            foreach (int oldPetID in keptPetsByID)
            {
                dmActor maybePet = dmUtilities.GetGameActorByID(oldPetID);
                if (maybePet != null)
                {
                    if (maybePet.Name == eggInSlot.BirdName)
                    {
                        return maybePet as dmPetBird;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the active pet's status into its egg and sets or clears the pet's disguise from
        /// the egg; does nothing unless both exist.
        /// </summary>
        public void UpdateActiveEggStatsWithCurrentPet()
        {
            dmPetBird petBird = GetActivePet();
            dmBirdEgg eggInSlot = GetItemForSlot(ESlot.ES_BirdEggPocket) as dmBirdEgg;

            if (petBird == null || eggInSlot == null )
            {
                return;
            }

            eggInSlot.RecordBirdStatus(petBird);



            if (eggInSlot.bCausesDisguise)
            {
                petBird.SetDisguiseSprite(eggInSlot.strDisguiseSprite, eggInSlot.strDisguiseSpriteIdleAnim);
            }
            else
            {
                petBird.ClearDisguiseSprite(false);
            }
        }


        /// <summary>
        /// Counts matching item objects from EnumerateAllInventoryItems, one per object.
        /// </summary>
        public int GetNumberOfThisItem(string archetypeName)
        {
            int iRet = 0;
            foreach (dmItem curItam in EnumerateAllInventoryItems())
            {
                if (curItam.ArchetypeName == archetypeName)
                {
                    iRet++;
                }
            }

            return iRet;
        }

        /// <summary>
        /// After the base cleanup: reruns the bird-return script when the bird_banished var
        /// disagrees with CheckBirdActuallyBanished, lets skelebro summon items stack, clears
        /// bEquipped on items missing from equippedItems, and refreshes hotbar counts.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            if( GetScriptVar_String("bird_banished") == "true" && !dmSpecialPower.CheckBirdActuallyBanished() )
            {
                // Sync our vars.
                object[] paramsInto = new object[2];
                paramsInto[0] = this;
                paramsInto[1] = this; // Don't give XP for this bullshit.

                System.Reflection.MethodInfo mi = (typeof(dmSpecialPower).GetMethod("dmscript_return_bird_from_hell"));
                dmSpecialPower scriptCaller = new dmSpecialPower();
                mi.Invoke(scriptCaller, paramsInto);
            }

            foreach (dmItem itmIter in EnumerateAllInventoryItems())
            {
                if (itmIter.ArchetypeName == "item_summon_skelebro")
                {
                    itmIter.bButStackThemAnyway = true;
                }

                if (itmIter.bEquipped && !equippedItems.Contains(itmIter))
                {
                    theGame.AddStringToConsole("Item " + itmIter.Name + " thinks it is equipped, but it is not!");
                    itmIter.bEquipped = false;
                }
            }

            dmUtilities.theGame.theUIFrames.UpdateAllHotbarItemCounts();
        }


        #region Box of Retro

        /// <summary>
        /// Rolls a new description each time the hero is picked for a mouse-over look.
        /// </summary>
        public override void OnChosenForLookAtViaMouseOver()
        {
            randomPersonalDescription = dmUtilities.RollOnTable("table_hero_lookat_self");
        }

        public override string GetBespokeTextForMouseoverTooltip()
        {
            return "It's you," + "^n" + randomPersonalDescription + ".";
        }

        #endregion


        /// <summary>
        /// Counts bird eggs whose bird has never hatched.
        /// </summary>
        public int NumUnhatchedEggs()
        {
            return GetItemsByType<dmBirdEgg>().Where(eggy => eggy.BirdHasEverHatched == false).Count();
        }


        /// <summary>
        /// Dice-style string: twice the level, plus stat-based status damage, plus a fifth of the
        /// magic score. Level 5, a stat bonus of 3 and magic score 40 give 10+3+8.
        /// </summary>
        public string GetDamageStringForNecropoisonsExplosion()
        {

            int iBonus = (int)(DetermineMagicScore() * 0.2f);
            string strArchetype = (iLevel * 2).ToString();
            strArchetype += "+" + GetBonusStatusEffectDamageFromStats() + "+" + iBonus;
            return strArchetype;
        }

        #endregion // Methods
    }
}
