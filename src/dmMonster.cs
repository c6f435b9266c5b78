/*
 * Defines the monster creature. It loads stats from entity data or copies them from an archetype,
 * wakes when the hero comes near, and on each monster turn chooses between special powers, a
 * data-named AI script, a threat-ranked target search, ranged fire and a melee step. Goal state
 * (goalObject, goalLocation, rangedAttackTarget, bWantToFire) is written by Update, the search and
 * the scripts, and read by TakeAction and StepTowardDesiredLocation. Death runs in stages:
 * SetKilledFlag can veto it, start a boss death sequence, or set a flag that EndOfTurnRecovery or
 * Update turns into Died, while DropTreasureAndAwardXP rolls loot, renown and XP. Promotions,
 * level scaling and dmPay2Lose modifiers reshape stats at creation and again after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using DungeonMans.VSMode;

namespace DungeonMans
{
    /// <summary>
    /// Extends dmCreature with monster stats, loot rules and turn AI. Most behaviour hangs off a
    /// few shared fields: SearchForTarget and the aiscript_ methods write goalObject, goalLocation
    /// and rangedAttackTarget, Update decides where a ranged monster should stand, and TakeAction
    /// reads all of them to fire, move or attack. Damage, defence and hit values come straight from
    /// the plain int fields below rather than from equipment.
    /// </summary>
    public class dmMonster : dmCreature
    {
        /// <summary>
        /// Also the half-width of the square that SearchForTarget scans and that DamagedBy uses to
        /// rally friends, and the wake-up distance Update checks with line of sight. With the
        /// default of 10, SearchForTarget covers 21 by 21 tiles.
        /// </summary>
        public int iSenseRange; // how far it can detect heroes to target.
        /// <summary>
        /// Compared with flat tile distance. Update stands the monster still when its target is
        /// within this range. SearchForTarget makes a new goal the ranged target as well only when
        /// the goal is within this range.
        /// </summary>
        public int rangedAttackRange; // how far it can shoot.
        /// <summary>
        /// Update clears it when the target is removed, dead or skipping turns for scripts.
        /// SetNewAllegiance also clears it, so a target picked under an old side never carries
        /// over.
        /// </summary>
        public dmCreature rangedAttackTarget; // who it's shooting.
        public bool bWantToFire; // wants to fire? Lets us pathfind toward target instead of standing in one place and shooting subsequent rangedAttacks.
        /// <summary>
        /// Parsed with GetIntValue in two places: at first activation, to start the counter, and
        /// after each volley, to restart it.
        /// </summary>
        public string rangedAttackRechargeString; // how long till it can shoot again
        /// <summary>
        /// TakeAction lowers it by one per action before checking it, and fires only at 0 or below.
        /// PushbackCooldowns can only raise it, and ReadyAllCooldowns sets it back to 0.
        /// </summary>
        public int roundsUntilNextRangedAttack;
        public string rangedAttackKnockback; // can it knock the hero back?
        /// <summary>
        /// Set once by Update's wake-up checks. Until then TakeAction does nothing,
        /// EndOfTurnRecovery wipes the monster's AP, and Update runs only the base update.
        /// </summary>
        public bool bActivated = false; // have we seen the hero?

        public int iParryValue; // parry percentage.
        public int iDodgeValue; // dodge percentage
        public int iBlockValue; // block percentage.
        public int iArmorValue; // default armor value
        public int iHitBonus; // default hit bonus.

        /// <summary>
        /// TakeAction lowers it by one each time it announces a cast that is still in progress.
        /// </summary>
        public int iTempMana = 3; // so they can cast spells.

        // ---
        protected bool _bIsBossMonster = false; // boss monster?
        public bool bShouldDoSongAndDanceOnDeathEvenIfNotBoss = false; // if true, plays the boss death sequence even when this monster is not a boss.
        public int iBossTreasureRank = 0; // when above zero, drops special treasure on death.
        /// <summary>
        /// The loot loop uses it in place of its default chance of 40 for every roll. The dance
        /// commander perk sets it to 100 at death.
        /// </summary>
        public int iForcedTreasureChance = 0; // overrides the default loot drop chance when nonzero.
        public float fXPMultiplier = 1f; // additional xp multiplier for dropping this monster.
        /// <summary>
        /// Read together with strMonsterTreasureTable. On every treasure roll that passes the
        /// ezloot check, it is compared with dmUtilities.RandomDouble().
        /// </summary>
        public float fMonsterTreasureTablePercent = 0.0f; // chance to also roll on the monster's own treasure table.
        public bool bClearAllMonstersWhenIDie = false; // when this monster dies, remove all monsters of its allegiance.
        /// <summary>
        /// CalculateCombatDamage applies every entry whose damage-type flag overlaps the incoming
        /// damage type. A negative multiplier lowers the damage taken and a positive one raises it.
        /// </summary>
        public List<dmDamageModifier> weaknessesAndResists; // monster's damage taken adjustments, weaknesses and resistances.
        /// <summary>
        /// PromoteToChampion raises each entry's fDamageMultiplier. GetNaturalMeleeAttacks writes
        /// the level into any [level] placeholder. ScaleMonsterForFiniteDungeon can replace the
        /// first entry.
        /// </summary>
        public List<dmDamageModifier> meleeAttacks; // natural melee attacks.
        /// <summary>
        /// Treated the same way as meleeAttacks by promotion, the [level] substitution and
        /// finite-dungeon scaling.
        /// </summary>
        public List<dmDamageModifier> rangedAttacks; // natural ranged attacks.

        /// <summary>
        /// Name of an aiscript_ method, stored lowercased by BuildFromEntityDef. TakeAction looks
        /// it up by reflection every action, so it must match a public bool method of dmMonster
        /// exactly.
        /// </summary>
        public string strFunctionAiMove = null;

        /// <summary>
        /// Turned on by the scale_min or scale_max keys. PostCreateCleanup scales the monster to
        /// the level's threat only when this is true; a forced ScaleMonsterToThreatLevel call
        /// ignores it.
        /// </summary>
        public bool bShouldScale = false;
        /// <summary>
        /// The minimum is not applied in infinite dungeon mode, where a threat below it is passed
        /// through unchanged.
        /// </summary>
        public int iLevelScaleMin = 0; // if the monster is artificially set to a level lower than this number when being created, then this number is used instead.
        public int iLevelScaleMax = 100; // if the monster is assigned a level above this, then this number is used instead.
        public float fScale_AdjustHealth = 0.0f; // increases monster's max health by this % when scaling
        public float fScale_AdjustDamage = 0.0f; // damage adjustment used when scaling
        public float fScale_ToPlayerHealth = 0.0f; // scaling value read from monster data.

        /// <summary>
        /// Focus actor for the retired dungeonmans script and the target that escape powers flee
        /// from. The retired script fills it with the hero whenever it is null.
        /// </summary>
        public dmActor mostInterestingNearbyActor;
        /// <summary>
        /// Set by a forced ScaleMonsterToThreatLevel call and saved as mustscaleafterload.
        /// PostLoadCleanup then scales the monster to its saved level again while keeping its
        /// health.
        /// </summary>
        public bool bScaledByAdventureMap;

        #region CUSTOM SCRIPT TYPE FUNCTIONS
        // looked up by name from the ai_move data.

        public bool aiscript_friendly_melee_castle_targeting()
        {
            // Castle defence script. It returns true when it has settled the monster's goal, which
            // makes TakeAction skip SearchForTarget; false hands over to the default search. It
            // acts only on a dmEnemyFortress level, and picks among enemies in sight within a
            // radius that depends on which side of column 45 the monster stands.
            dmGame theGame = dmUtilities.theGame;

            wgWorldData level = theGame.theCurrentLevel;
            dmObject initialGoal = this.goalObject; // if this is already defined from the prefab, then look for nearest goals based on x, and if none, then go to this.
            // On any other level type it returns false at once, so the default search runs and no
            // goal has been touched.
            if ((level is dmEnemyFortress) == false)
                return false;

            dmEnemyFortress theLevel = level as dmEnemyFortress;

            // When no target turns up, isAtRamp decides the return value. True keeps the monster
            // walking to the ram destination instead of letting the default search pick a new
            // goal.
            bool isAtRamp = false;
            int squareFork = 3; // defend castle until it's breached.
            // Below column 45 the goal object is cleared and the goal tile becomes the level's ram
            // destination, and the candidate scan covers only 3 tiles.
            if (Location.X < 45)
            {
                isAtRamp = true;
                goalObject = null; // scan, but then
                goalLocation = theLevel.ramDestinationLocation;
            }
            else
            { // uhoh, ram is down, monsters roll in. Engage!
                // From column 45 on, the scan widens to 6 tiles. If the hero is more than 4 tiles
                // away, the prefab goal, or the hero when there is none, becomes the fallback goal
                // before closer enemies are checked.
                squareFork = 6;
                if (this.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) > 4)
                {
                    // Let's try to kill the hero
                    if (initialGoal != null)
                        goalObject = initialGoal;
                    else
                        goalObject = theGame.dungeonMans;
                }
            }

            List<dmCreature> creaturesInRangeOfMe = dmUtilities.GetAllCreaturesInLOSAndRange(this.Location, squareFork); // get candidates to defend the castle against.
            dmCreature bestTarget = null;
            // These three values hold the best candidate so far. healthRatio starts at 1.0 and the
            // best X at 200, so the first enemy in range qualifies unless its ratio is above 1.0
            // or its column is past 200.
            int distance = int.MaxValue;
            float healthRatio = 1.0f;
            LocValue bestTargetSoFar = new LocValue(200, 0);

            // A candidate replaces the best only if it is no farther, no healthier and no further
            // right. With a best at distance 3, ratio 0.8 and X 50, an enemy at distance 2 with
            // ratio 0.5 and X 48 wins, while one at distance 2 with ratio 0.9 is skipped.
            foreach (dmCreature thing in creaturesInRangeOfMe)
            {
                if (thing != null && thing != this && IsEnemyOf(thing.strMyAllegiance))
                {
                    int validDistance2 = thing.Location.DistanceFrom(this.Location);
                    if (validDistance2 <= distance)
                    {
                        float validHP = thing.GetHealthRatio();
                        if (validHP > healthRatio)
                        {
                            continue;
                        }
                        if (thing.Location.X <= bestTargetSoFar.X)
                        {
                            bestTarget = thing;
                            bestTargetSoFar = thing.Location;
                            distance = validDistance2;
                            healthRatio = validHP;
                        }
                    }
                }
            }
            // The chosen enemy becomes both goal object and goal tile, and a path is plotted here.
            // Returning true keeps the default search from overwriting that choice.
            if (bestTarget != null)
            {
                goalObject = bestTarget;
                goalLocation = goalObject.Location;
                PlotPathTowardGoalObject(theGame);
                return true;
            }
            if (isAtRamp)
                return true;

            // With nothing in range inside the castle, the hero becomes the goal. Returning false
            // still lets SearchForTarget run afterwards and pick something better.
            goalObject = theGame.dungeonMans;
            return false;
        }

        #region Retired Classes

        public bool aiscript_retired_dmans_movement()
        {
            // Script for dmRetiredDungeonmansMonster only; any other monster returns false and
            // gets the default search. It chases mostInterestingNearbyActor, filling it with the
            // hero when empty, and lowers the potion timer by one on each call.
            dmRetiredDungeonmansMonster me = this as dmRetiredDungeonmansMonster;
            if (me == null)
                return false;

            me.turnsBetweenHealingPotionUse--;

            if (this.mostInterestingNearbyActor == null)
            {
                // While ambushed and without a focus, a 1 in 6 roll makes it shout and hop before
                // it locks onto the hero.
                if (me.bBeingAmbushed)
                {
                    if (dmUtilities.RollDice("1d6") == 1)
                    {
                        dmUtilities.AddStringToLog("^3" + this.Name + "^7 shouts: We're not done yet, there's more out there!");
                        this.JuggleMe(2.0f);
                    }
                }

                this.mostInterestingNearbyActor = dmUtilities.theGame.dungeonMans;
            }

            this.goalObject = mostInterestingNearbyActor;
            this.goalLocation = goalObject.Location;
            PlotPathTowardGoalObject(dmUtilities.theGame);

            // An empty path, with a desired location that is either this tile or invalid, means
            // the focus can't be reached. The goal then falls back to the hero's tile and a new
            // path is plotted.
            if (this.currentPath.Count == 0)
            {
                if (this.desiredLocation == this.Location || (this.desiredLocation.IsValid() == false))
                {
                    this.goalObject = dmUtilities.theGame.dungeonMans;
                    this.goalLocation = dmUtilities.theGame.dungeonMans.Location;
                    PlotPathTowardGoalObject(dmUtilities.theGame);
                }
            }

            // A focus other than the hero also becomes the ranged target; the as-cast leaves it
            // null when the focus is not a dmMonster. With the hero as focus, the ranged target is
            // left as it was.
            if (mostInterestingNearbyActor != dmUtilities.theGame.dungeonMans)
                rangedAttackTarget = mostInterestingNearbyActor as dmMonster;

            // Past the type check it returns true, so the default SearchForTarget never runs for
            // these monsters.
            return true;
        }
        #endregion

        public bool aiscript_golden_piggy_movement()
        {
            // Looks for a coin pile within 4 tiles of itself, then within 4 of its keeper, then
            // follows the keeper. Only with no pile and no keeper does it return false and leave
            // targeting to the default search. A goal marked for removal counts as missing, so a
            // picked-up pile is replaced on the next call.
            if (goalObject == null || goalObject.bRemove == true)
            {
                goalObject = dmUtilities.FindNearestCoinPile(Location, 4);
            }

            if (goalObject == null && myKeeper != null)
            {
                goalObject = dmUtilities.FindNearestCoinPile(myKeeper.Location, 4);
            }

            if (goalObject == null && myKeeper != null)
            {
                goalObject = myKeeper;
            }

            if (goalObject == null)
            {
                return false;
            }

            goalLocation = goalObject.Location;
            PlotPathTowardGoalObject(dmUtilities.theGame);
            return true;
        }

        public bool aiscript_priest_pig_movement()
        {
            // The keeper, when set, is always the goal. A goal that is a dead creature is dropped,
            // and with nothing left the default search takes over.
            if (myKeeper != null)
                goalObject = myKeeper;

            dmCreature gcr = goalObject as dmCreature;
            if (gcr != null && gcr.bDead == true)
                goalObject = null;

            if (goalObject == null)
                return false;

            goalLocation = goalObject.Location;
            PlotPathTowardGoalObject(dmUtilities.theGame);
            return true;
        }

        /// <summary>
        /// Psychic Clones don't move
        /// </summary>
        /// <returns></returns>
        public bool aiscript_psychic_clone_behavior()
        {
            goalObject = null; // stand still.
            goalLocation = this.Location;

            foreach (dmSpecialPower power in specialPowers)
                power.iCooldownRounds = 0; // All cooldowns clear immediately

            // Returning true keeps the default search from giving the clone a goal. The power pass
            // in TakeAction ran before this script, so the zeroed cooldowns make every power ready
            // for the next action.
            return true;
        }

        public bool aiscript_multishot_clone_behavior()
        {
            // Picks the closest enemy within 6 tiles as the ranged target and flags firing while
            // standing still. Returning true skips the default search, so TakeAction's firing
            // block uses this target directly; a null target means no shot this action.
            dmCreature target = dmUtilities.GetClosestEnemyInLOSAndRange(this, 6, true);
            rangedAttackTarget = target;
            bWantToFire = true;
            goalObject = null;
            goalLocation = this.Location;
            return true;
        }
        #endregion

        /// <summary>
        /// Read-only view of _bIsBossMonster.
        /// </summary>
        public bool bIsBossMonster { get { return _bIsBossMonster; } }
        /// <summary>
        /// Parsed by RollDice at death. The dance commander perk appends +4, so a value of 1
        /// becomes 1+4.
        /// </summary>
        public string strTreasureDropRolls = "1"; // dice rolled for the number of treasure drops.
        public string strMonsterTreasureTable = ""; // name of reference to monster-specific treasure table.

        public dmMonster()
        {
            // Defaults for monsters made without an archetype. InitFromArchetype later swaps the
            // three lists for fresh copies of the archetype's entries.
            iSenseRange = 10;
            bWantToFire = false;
            bActivated = false;

            weaknessesAndResists = new List<dmDamageModifier>();
            meleeAttacks = new List<dmDamageModifier>();
            rangedAttacks = new List<dmDamageModifier>();
        }
        #region AI
        /// <summary>
        /// Gate for the whole special-power pass in TakeAction. A subclass that returns false sends
        /// the monster straight to scripts, search, firing and movement.
        /// </summary>
        public virtual bool InterestingTargetNearby() { return true; }

        #endregion

        public void DropSpecialTreasure()
        {
            // The drop depends on the level type. Warren levels drop a fixed alchemy item and
            // Crypt and Tower levels drop nothing. Other levels drop a unique academy treasure of
            // rank 1 or lower when the gazetteer returns one.
            if (dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_Warren)
                dmUtilities.theGame.DropItemAtLocation("academyitem_alchemy_01", this.Location);
            else if (!(dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_Crypt) && !(dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_Tower))
            {
                string item = dmGazetteer.GetUniqueAcademyTreasureUpToRank(1);
                if (item != null)
                    dmUtilities.theGame.DropItemAtLocation(item, this.Location);
            }
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // Copies the monster fields from the archetype, lets the base copy the shared creature
            // data, and then sets the allegiance. The cast requires the archetype to be a
            // dmMonster.
            dmMonster _archetype = (dmMonster)_arc;

            health = _archetype.health;
            bCanRangedAttack = _archetype.bCanRangedAttack;
            rangedAttackRange = _archetype.rangedAttackRange;
            rangedAttackRechargeString = _archetype.rangedAttackRechargeString;
            rangedAttackKnockback = _archetype.rangedAttackKnockback;
            iParryValue = _archetype.iParryValue;
            // Dodge is not copied; it is read from the level table using the archetype's level.
            // Level 1 reads index 0, level 0 or below is also clamped to 0, and levels past the
            // table read its last entry.
            int defLevelPos = _archetype.iLevel - 1;
            if (defLevelPos < 0)
                defLevelPos = 0;
            else if (defLevelPos >= dmUtilities.monster_dodgeAtLevel.Length)
                defLevelPos = dmUtilities.monster_dodgeAtLevel.Length - 1;

            iDodgeValue = dmUtilities.monster_dodgeAtLevel[defLevelPos];
            iBlockValue = _archetype.iBlockValue;
            iArmorValue = _archetype.iArmorValue;
            iHitBonus = _archetype.iHitBonus;
            fXPMultiplier = _archetype.fXPMultiplier;
            strTreasureDropRolls = _archetype.strTreasureDropRolls;
            strMonsterTreasureTable = _archetype.strMonsterTreasureTable;
            fMonsterTreasureTablePercent = _archetype.fMonsterTreasureTablePercent;
            bNoDropNoXP = _archetype.bNoDropNoXP;
            iForcedTreasureChance = _archetype.iForcedTreasureChance;

            bShouldScale = _archetype.bShouldScale;
            iLevelScaleMax = _archetype.iLevelScaleMax;
            iLevelScaleMin = _archetype.iLevelScaleMin;
            fScale_AdjustHealth = _archetype.fScale_AdjustHealth;
            fScale_AdjustDamage = _archetype.fScale_AdjustDamage;
            fScale_ToPlayerHealth = _archetype.fScale_ToPlayerHealth;

            strFunctionAiMove = _archetype.strFunctionAiMove;

            // Each modifier is rebuilt as a new object instead of sharing the archetype's entries.
            // PromoteToChampion raising fDamageMultiplier, or the [level] substitution, then
            // changes only this monster's entries.
            weaknessesAndResists = new List<dmDamageModifier>();
            meleeAttacks = new List<dmDamageModifier>();
            rangedAttacks = new List<dmDamageModifier>();

            foreach (dmDamageModifier res in _archetype.weaknessesAndResists)
                weaknessesAndResists.Add(new dmDamageModifier(res));

            foreach (dmDamageModifier res in _archetype.meleeAttacks)
                meleeAttacks.Add(new dmDamageModifier(res));

            foreach (dmDamageModifier res in _archetype.rangedAttacks)
                rangedAttacks.Add(new dmDamageModifier(res));

            // The base copy runs after the monster fields, so the allegiance check below sees
            // whatever the base copied into strMyAllegiance.
            base.InitFromArchetype(_arc);

            // Apply monster allegiance.
            if (strMyAllegiance == null || strMyAllegiance == "")
            {
                // A monster with no allegiance joins the default monster side. If its generated
                // threat is still 0 it becomes 1, which ranks it above zero-threat creatures in
                // SearchForTarget's highest-threat choice.
                SetNewAllegiance("allegiance_monster");
                if (iGeneratedThreat == 0)
                    iGeneratedThreat = 1;
            }
            else
            {
                // An allegiance that is already set still goes through SetNewAllegiance, which
                // also clears any ranged target.
                SetNewAllegiance(strMyAllegiance);
            }
        }

        public override void SetNewAllegiance(string newAllegiance)
        {
            base.SetNewAllegiance(newAllegiance);
            // The base switches sides first. The ranged target chosen under the old side is then
            // dropped, so the next search picks among the new side's enemies.
            rangedAttackTarget = null;
        }

        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);
            // Set after the base assignment, so this drawSort value is the one that stays on
            // monster sprites.
            sprite.drawSort = 0.6f;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // Walks the definition's key/value pairs in order, lowercasing each key. Keys starting
            // with damagetaken, meleedamage or rangeddamage may repeat and each adds one modifier;
            // other known keys set a single field, and unknown keys are passed over. Every branch
            // calls Advance exactly once before the next read, and the base class parses the same
            // definition afterwards.
            string key = null, val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val) == true)
            {
                key = key.ToLowerInvariant();
                
                // damagetaken entries build their modifier from the value string alone. The two
                // attack prefixes below also pass a fixed damage type.
                if ((key.Length >= 12) && (key.Substring(0, 11) == "damagetaken"))
                {
                    weaknessesAndResists.Add(new dmDamageModifier(val.ToLowerInvariant()));
                    def.Advance();
                    continue;
                }

                // Melee entries are built with DMG_MELEE and ranged ones with DMG_RANGED.
                if ((key.Length >= 11) && (key.Substring(0, 11) == "meleedamage"))
                {
                    meleeAttacks.Add(new dmDamageModifier(val.ToLowerInvariant(), DamageTypes.DMG_MELEE));
                    def.Advance();
                    continue;
                }

                if ((key.Length >= 12) && (key.Substring(0, 12) == "rangeddamage"))
                {
                    rangedAttacks.Add(new dmDamageModifier(val.ToLowerInvariant(), DamageTypes.DMG_RANGED));
                    def.Advance();
                    continue;
                }

                switch (key)
                {
                    case "hasranged":
                        bCanRangedAttack = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "rangedattackrange":
                        rangedAttackRange = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "rangedattackrecharge":
                        rangedAttackRechargeString = val.ToLowerInvariant();
                        break;
                    case "rangedknockback":
                        rangedAttackKnockback = val.ToLowerInvariant();
                        break;
                    case "parry":
                        iParryValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "block":
                        iBlockValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "dodge":
                        iDodgeValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "armor":
                        iArmorValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "hitbonus":
                        iHitBonus = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    // The value is ignored: the key being present is enough to turn off drops and
                    // XP.
                    case "nodrop":
                        bNoDropNoXP = true;
                        break;
                    // Setting either bound also turns scaling on. PostCreateCleanup then scales
                    // the monster to the level's threat within these bounds.
                    case "scale_min":
                        iLevelScaleMin = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        bShouldScale = true;
                        break;
                    case "scale_max":
                        iLevelScaleMax = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        bShouldScale = true;
                        break;
                    case "scale_adjusthealth":
                        fScale_AdjustHealth = dmUtilities.GetFloatValue(val.ToLowerInvariant());
                        break;
                    case "scale_adjustdamage":
                        fScale_AdjustDamage = dmUtilities.GetFloatValue(val.ToLowerInvariant());
                        break;
                    case "scale_toplayerhealth":
                        fScale_ToPlayerHealth = dmUtilities.GetFloatValue(val.ToLowerInvariant());
                        break;
                    case "xpmultiplier":
                        fXPMultiplier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
                        break;
                    case "treasurerolls":
                        strTreasureDropRolls = val.ToLowerInvariant();
                        break;
                    // Expects "table,chance". The table name is lowercased, and the chance is
                    // stored for the per-roll RandomDouble comparison during treasure drops. The
                    // value needs a comma so that tokens[1] exists.
                    case "treasuretable":
                        string[] tokens = val.Split(',');
                        strMonsterTreasureTable = tokens[0].ToLowerInvariant();
                        fMonsterTreasureTablePercent = dmUtilities.GetFloatValue(tokens[1]);
                        break;
                    case "forceddropchance":
                        iForcedTreasureChance = dmUtilities.GetIntValue(val);
                        break;
                    // Stored lowercased. TakeAction adds the aiscript_ prefix if it is missing and
                    // finds the method by name, which means the data must spell a public dmMonster
                    // method exactly.
                    case "ai_move":
                        strFunctionAiMove = val.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void DropTreasureAndAwardXP(dmActor killer)
        {
            // The base handling runs first, then bestiary knowledge is awarded for every kill.
            // Only after that do the no-drop flag and pet allegiance end the method, so those
            // kills still count for knowledge but give no loot, VS message or XP here.
            base.DropTreasureAndAwardXP(killer);

            dmGazetteer.AwardKnowledgeForKilledMonster(this);

            if (bNoDropNoXP == true)
                return;

            if (strMyAllegiance == "allegiance_dmans_pet") // pets are summons and don't generate treasure.
                return;

            
            dmGame theGame = dmUtilities.theGame;
            dmHero player = theGame.dungeonMans;
            // Null when there is no hero or no battle data. The magic-find while loops below then
            // never run, because a null int? never compares greater than zero.
            int? magicFind = player?.GetBattleData()?.iMagicFind;


            // In VS mode each kill is reported by archetype name, unless the monster's
            // vsmode_no_replicate script var is "true".
            if (dmVSMode.IsEnabled && GetScriptVar_String("vsmode_no_replicate") != "true")
                dmVSMode.SendMonsterMessage(this.ArchetypeName);

            {
                // Everything below, XP included, needs a dmDungeonLevel. On any other level type
                // the method ends here.
                dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
                if (level == null)
                    return;

                {
                    WorldTile deathTile = level.GetTile(this.Location);
                    // The threat at the death tile. It gates most special drops below, with
                    // thresholds at 10, 18 and 20.
                    int monsterThreat = level.DetermineThreatFromLocation(this.Location);
                    GazetteerDungeonEntry gde = level.myGDE;
                    bool dungeonModded = gde != null ? gde.bDungeonHasBeenModdedByAdventureMap : false;

                    // These dmPay2Lose values cut rewards. boss_loot_down removes the warlord
                    // weapons and the boss +3 treasure. champ_loot_down removes the champion +3
                    // and tier 3 +10. ak_loot_down removes tier 2 epic loot. ezproqdrop is a
                    // percent chance of no proofs, and ezloot is the minimum d100 each treasure
                    // roll must reach.
                    bool ezbossloot = dmPay2Lose.GetModifier(EPay2LoseModifiers.boss_loot_down) > 0;
                    bool ezchampoop = dmPay2Lose.GetModifier(EPay2LoseModifiers.champ_loot_down) > 0;
                    bool ezudung = dmPay2Lose.GetModifier(EPay2LoseModifiers.ak_loot_down) > 0;
                    int ezproqdrop = dmPay2Lose.GetModifier(EPay2LoseModifiers.proof_drop_down);
                    int ezloot = dmPay2Lose.GetModifier(EPay2LoseModifiers.loot_drop_down);

                    // Warlords are recognised only by "warlord_" in the archetype name.
                    bool bIsWarlordMonster = (this.ArchetypeName.Contains("warlord_"));
                    if (bIsWarlordMonster && !ezbossloot)
                    {
                        dmUtilities.DropWarlordWeapons(this); // drop the warlord weapons a warlord wields
                    }

                    for (int i = 0; i < theGame.allUpdateActors.Count; i++) // count the kill for every living kill tracker
                    {
                        dmMostly bw = theGame.allUpdateActors[i] as dmMostly;
                        if (bw != null && !bw.bRemove && bw.health > 0)
                        {
                            bw.IncrementMonsterKills();
                        }
                    }

                    if (HasPerk("perk_dance_commander")) // dance commander
                    {
                        dmChievo.GrantAchievement(AchievementEnum.DEFEAT_DANCE_COMMANDER);
                        // The +4 is appended to the dice string. The forced 100 chance is
                        // afterwards replaced only by the boss or first-champion rule, which also
                        // gives 100.
                        strTreasureDropRolls += "+4";
                        iForcedTreasureChance = 100;
                    }


                    // variants of proof of challenge
                    int dungeonLevel = theGame.dungeonMans.iLevel;
                    // dungeonLevel holds the hero's level. Together with the triviality check it
                    // decides whether bosses and champions still drop proofs, and it is the
                    // baseline for the loot chance per level difference.
                    bool bIsTrivial = level.IsTrivial(theGame.dungeonMans);
                    {

                        // The treasury key is tossed whenever the perk is present, before any
                        // champion or boss check.
                        if (this.HasPerk("perk_treasury_key_holder"))
                        {
                            dmItem gold_key = theGame.SpawnItemFromArchetype("item_treasury_key"); // toss it so that it can be picked up
                            if (gold_key != null)
                            {
                                WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLootTile.Location, gold_key);
                            }
                        }


                        // Proofs and all the tier-based extras in this block apply only to
                        // champions and bosses.
                        if (iChampionTier > 0 || this.bIsBossMonster == true)
                        {
                            int guarranteedloot_rolls = 1; // start at 1 because all bosses and champions drop 1 proof
                            // No proofs when both the monster's level and the tile threat are more
                            // than one below the hero's level, or when the level is trivial for
                            // the hero. A hero at 10 facing a level 7 monster on threat 8 gets
                            // none, since 8 < 9; threat 9 would keep the single roll.
                            if ((Math.Max(iLevel, monsterThreat) < dungeonLevel - 1) | bIsTrivial)
                                guarranteedloot_rolls = 0; // or not at all.
                            

                            // Unleash
                            if (this.GetUnleashedRank() > 0)
                            {
                                dmItem unleashProof = theGame.SpawnItemFromArchetype("proof_of_conquest");
                                if (unleashProof != null)
                                {
                                    unleashProof.UnleashItem(this.DetermineGloryRankOfDroppdItem());
                                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, unleashProof);
                                }
                            }

                            // proof of stremf
                            {
                                string proofItem;
                                proofItem = "academyitem_proof_of_stremf";
                                // Zombie archetypes switch to another proof item and set the roll
                                // count to 1d3+3, which is 4 to 6. This happens even when the
                                // level check above had set it to 0.
                                if (this.ArchetypeName.Contains("zombie"))
                                {
                                    proofItem = "poof_of_strimf";
                                    guarranteedloot_rolls = dmUtilities.RollDice("1d3+3");
                                }

                                // ezproqdrop is a percent chance to cancel every proof roll. A
                                // value of 30 cancels on rolls 1 to 29, which is 29%.
                                if (dmUtilities.RollDice("1d100") < ezproqdrop)
                                {
                                    guarranteedloot_rolls = 0;
                                }
                                #region RoadToBee Monster Drops
                                // Each proof roll also carries its own chances for holiday items,
                                // a 15% bag and a 10% scrap metal drop, so four proof rolls give
                                // four tries at each.
                                for (int i = 0; i < guarranteedloot_rolls; i++)
                                {
                                    dmItem proof = theGame.SpawnItemFromArchetype(proofItem);
                                    if (proof != null)
                                    {
                                        WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                        dmUtilities.TossLoot(Location, suitableLootTile.Location, proof);
                                        if (!(proofItem.Contains("strimf"))) // skip holiday items over strimf drops.
                                        {
                                            if (theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true")
                                            {
                                                proof = theGame.SpawnItemFromArchetype("item_spooky_basket");
                                                suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                dmUtilities.TossLoot(Location, suitableLootTile.Location, proof);
                                            }
                                            // The empty catch means that an exception in a holiday
                                            // lookup or spawn does not end the death handling; the
                                            // bag and scrap rolls for the same proof roll still
                                            // run.
                                            try
                                            {
                                                if (theGame.dungeonMans.GetScriptVar("is_birthday") == "true")
                                                {
                                                    proof = theGame.SpawnItemFromArchetype("item_best_day_ever");
                                                    suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, proof);
                                                }

                                                if (theGame.dungeonMans.GetScriptVar("is_crushmas") == "true")
                                                {
                                                    proof = theGame.SpawnItemFromArchetype("item_merry_crushmas");
                                                    suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, proof);
                                                }

                                                if (theGame.dungeonMans.GetScriptVar_String("is_animuu") == "true")
                                                {
                                                    // At most 4 orbs per hero, counted on the hero, at
                                                    // 4% per roll. When the orb doesn't drop, the death
                                                    // book gets a 2% roll, and the deathbookdropped
                                                    // script var limits it to one per hero.
                                                    double orbChance = 0.04;
                                                    if (theGame.dungeonMans.iNumDragonorbzDropped < 4 && (dmUtilities.RandomDouble() < orbChance))
                                                    {
                                                        theGame.dungeonMans.iNumDragonorbzDropped++;
                                                        proof = theGame.SpawnItemFromArchetype("animu_dragonorb");
                                                        suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                        dmUtilities.TossLoot(Location, suitableLootTile.Location, proof);
                                                    }
                                                    else if (theGame.dungeonMans.GetScriptVar("deathbookdropped") != "true" && (dmUtilities.RandomDouble() < 0.02))
                                                    {
                                                        theGame.dungeonMans.SetScriptVar_Old("deathbookdropped", "true");
                                                        proof = theGame.SpawnItemFromArchetype("book_death_book");
                                                        suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                        dmUtilities.TossLoot(Location, suitableLootTile.Location, proof);
                                                        dmAudio.PlayUIFX("necro_bell");
                                                        dmUtilities.CreateLightningBolt(new Vector2(suitableLootTile.Location.X + 0.5f, suitableLootTile.Location.Y - 20), new Vector2(suitableLootTile.Location.X + 0.5f, suitableLootTile.Location.Y + 0.5f), 0.5f, Color.Indigo);
                                                        dmUtilities.CreateLightningBolt(new Vector2(suitableLootTile.Location.X + 0.5f, suitableLootTile.Location.Y - 20), new Vector2(suitableLootTile.Location.X + 0.5f, suitableLootTile.Location.Y + 0.5f), 0.5f, Color.DarkRed);
                                                    }
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                    }

                                    // munchie bags
                                    if (dmUtilities.RollDice("1d100") <= 15)
                                    {
                                        // 15% per proof roll, since the check is 1d100 <= 15.
                                        dmItem junkbags = theGame.SpawnItemFromArchetype("item_purloined_inventory");
                                        if (junkbags != null)
                                        {
                                            WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                            dmUtilities.TossLoot(Location, suitableLootTile.Location, junkbags);
                                        }
                                    }

                                    // Scrap Metal (level 6 and up)
                                    if (dmUtilities.RollDice("1d100") <= 10)
                                    {
                                        if (iLevel >= 6)
                                        {
                                            // The weight picks the metal table by level as
                                            // (level-5)/2 clamped to 1..5. Levels 6 to 8 use table
                                            // 01, 9 and 10 use 02, 11 and 12 use 03, 13 and 14 use
                                            // 04, and 15 and up use 05.
                                            int weight = ((iLevel - 5) / 2);
                                            if (weight == 0) weight = 1;
                                            if (weight > 5) weight = 5;
                                            string table = dmUtilities.RollOnTable("table_metal_drop_0" + weight);
                                            dmItem bonusloot = theGame.SpawnItemFromArchetype(table);
                                            if (bonusloot != null)
                                            {
                                                WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                dmUtilities.TossLoot(Location, suitableLootTile.Location, bonusloot);
                                            }
                                        }
                                    }
                                }

                                // star shards
                                if (iChampionTier > 1)
                                {
                                    // Tier 2 and up. The star shard drops when the roll exceeds
                                    // ezproqdrop, so with the modifier at 0 it always drops.
                                    if (dmUtilities.RollDice("1d100") > ezproqdrop)
                                    {
                                        dmItem stareShard = theGame.SpawnItemFromArchetype("academyitem_star_shard");
                                        if (stareShard != null)
                                        {
                                            WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                            dmUtilities.TossLoot(Location, suitableLootTile.Location, stareShard);
                                        }
                                    }

                                    // epic loot
                                    if (!ezudung)
                                    {
                                        // One epic drop, plus one per full 100 points of magic
                                        // find, with the remainder rolled as a percent. Magic find
                                        // 250 gives 1 + 1 + 1, plus a 50% chance of a fourth.
                                        int drops = 1;
                                        int? epicMagicFind = magicFind;
                                        while (epicMagicFind > 0)
                                        {
                                            if (dmUtilities.RollDice("1d100") <= epicMagicFind)
                                            {
                                                drops++;
                                            }
                                            epicMagicFind = epicMagicFind - 100;
                                        }
                                        for (int i = 0; i < drops; i++)
                                        {
                                            dmItem epicloot = dmUtilities.GenerateItemFromMasterTable("epic_loot_master_treasure_table", iLevel, null, null, null, level, null);
                                            if (epicloot != null)
                                            {
                                                WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                dmUtilities.TossLoot(Location, suitableLootTile.Location, epicloot);
                                            }
                                        }
                                    }
                                }

                                // mysterious round items
                                if (iChampionTier >= 3)
                                {
                                    // Tier 3 tosses 6 to 9 round items and places an essence
                                    // pickup on the death tile. The pickup's vertical offset is
                                    // lowered by 16 before OnCreate runs.
                                    int droptimes = dmUtilities.RollDice("1d4+5");
                                    for (int i = 0; i < droptimes; i++)
                                    {
                                        dmItem thinRoundItem = theGame.SpawnItemFromArchetype("academyitem_mysterious_item_05");
                                        WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                        dmUtilities.TossLoot(Location, suitableLootTile.Location, thinRoundItem);
                                    }

                                    dmEchoOfStremfPickup echoofstremf_engery = (dmEchoOfStremfPickup)theGame.SpawnActorFromArchetype("echo_essence_pickup");
                                    echoofstremf_engery.iVerticalOffsetFromBottomOfSprite = echoofstremf_engery.iVerticalOffsetFromBottomOfSprite - 16;
                                    theGame.theCurrentLevel.AddObjectToTile(echoofstremf_engery, Location.X, Location.Y);
                                    echoofstremf_engery.OnCreate();
                                }
                            }


                            #endregion

                        }

                        // Base number of treasure rolls from the dice string. Champions and bosses
                        // each add 3 only when the base roll is nonzero, while tier 3 adds a flat
                        // 10 even at zero. A roll of 1 on a tier 3 boss gives 1 + 3 + 3 + 10 = 17.
                        int guarranteedTreasure = dmUtilities.RollDice(strTreasureDropRolls);
                        if (guarranteedTreasure != 0 && this.iChampionTier > 0 && !ezchampoop)
                            guarranteedTreasure += 3;
                        if (guarranteedTreasure != 0 && this.bIsBossMonster == true && !ezbossloot)
                            guarranteedTreasure += 3;

                        if (iChampionTier >= 3 && !ezchampoop)
                            guarranteedTreasure += 10;
                        // Infinite-dungeon VS play adds 4 more rolls on top.
                        if (dmFiniteDungeon.bInfiniteDungeonMode && dmVSMode.IsEnabled)
                            guarranteedTreasure = guarranteedTreasure + 4;

                        // The artifact gets a 1% roll only while the museum is locked and the hero
                        // holds none. The gazetteer flag is set as part of the same roll.
                        if (dmGazetteer.IsMuseumUnlocked() == false && dmUtilities.RollDice("1d100") <= 1 && theGame.dungeonMans.GetItemQuantity("academyitem_priceless_artifact") <= 0)
                        {
                            dmItem artifact = theGame.SpawnItemFromArchetype("academyitem_priceless_artifact");
                            if (artifact != null)
                            {
                                WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLootTile.Location, artifact);
                            }

                            dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn = true;
                        }

                        // Champions drop a repair hammer 20% of the time when weapon durability is
                        // on and the no-hammers variant is off.
                        if (this.iChampionTier > 0 && dmPay2Lose.GetModifier(EPay2LoseModifiers.weapon_durability) > 0 && dmPay2Lose.GetModifier(EPay2LoseModifiers.weapon_durability_no_hammers) < 1 && dmUtilities.RollDice("1d100") <= 20)
                        {
                            dmItem repairhammer = theGame.SpawnItemFromArchetype("p2l_repair_hammer");
                            if (repairhammer != null)
                            {
                                WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLootTile.Location, repairhammer);
                            }
                        }
                        // Only greater beasts and monsters with no knowledge type can drop meat,
                        // and only while hunger is active, at the hunger percent.
                        if (this.monsterKnowledgeType == MonsterKnowledgeEnum.greater_beasts || this.monsterKnowledgeType == MonsterKnowledgeEnum.none)
                        {
                            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.hunger_active) > 0  && dmUtilities.RollDice("1d100") <= dmPay2Lose.GetModifier(EPay2LoseModifiers.hunger_food_percent))
                            {
                                dmItem cookedMeat = theGame.SpawnItemFromArchetype("p2l_meat");
                                if (cookedMeat != null)
                                {
                                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, cookedMeat);
                                }
                            }
                        }

                        // Magic find adds rolls the same way as the epic loop: each full hundred
                        // adds one and the remainder is a percent chance. It is skipped when there
                        // are no base rolls, so it can't turn zero treasure into some.
                        int? treasureMagicFind = magicFind;
                        while (treasureMagicFind > 0 && guarranteedTreasure > 0) // Magic Find has a chance to add in more treasure for the monster.
                        {
                            if (dmUtilities.RollDice("1d100") <= treasureMagicFind)
                            {
                                guarranteedTreasure++;
                            }
                            treasureMagicFind = treasureMagicFind - 100;
                        }



                        // Bit 512 of the hero's class features marks a loot specialist. It adds 10
                        // to each roll's drop chance and raises the map chance below.
                        bool bSupportsMonsterTreasureTables = (theGame.dungeonMans.enabledClassFeatures & 512UL) != 0UL;

                        // TREASURE DROP RULES: 
                        for (int i = 0; i < guarranteedTreasure; i++)
                        {
                            // With ezloot at 0 every roll passes this check; at 30, rolls 1 to 29
                            // produce nothing at all for that slot.
                            if (dmUtilities.RollDice("1d100") >= ezloot) // roll to see if we need loot at all
                            {
                                {
                                    // Each roll's drop chance is 40, or iForcedTreasureChance when
                                    // that is nonzero. Bosses, and the first roll of a champion,
                                    // get 100; otherwise add 10 per level above the hero, or
                                    // subtract 10 per level below. A level 5 monster against a
                                    // level 7 hero gives 20, or 30 for a loot specialist. At 1 or
                                    // less nothing drops, and at 101 or more the item always does.
                                    int lootDropChance = 40;
                                    if (this.iForcedTreasureChance != 0)
                                        lootDropChance = this.iForcedTreasureChance;

                                    if (this.bIsBossMonster == true || (i == 0 && this.iChampionTier > 0))
                                    {
                                        lootDropChance = 100;
                                    }
                                    else
                                    {
                                        int treasureLevelDelta = this.iLevel - dungeonLevel;
                                        lootDropChance += 10 * treasureLevelDelta;
                                    }
                                    if (bSupportsMonsterTreasureTables)
                                        lootDropChance += 10;

                                    if (dmUtilities.RollDice("1d100") < lootDropChance)
                                    {
                                        dmItem newItem = null;
                                        // The level's area table replaces the default table when
                                        // it is set. Items are rolled only when the death tile
                                        // exists.
                                        string masterTreasureTable = "scrobold_warren_master_treasure_table";

                                        if (!string.IsNullOrEmpty(level.genData.masterAreaTreasureTable))
                                            masterTreasureTable = level.genData.masterAreaTreasureTable;
                                        if (deathTile != null)
                                        {
                                            newItem = dmUtilities.GenerateItemFromMasterTable(masterTreasureTable, this.iLevel, null, null, deathTile, level, null);

                                            if (newItem != null)
                                            {
                                                bool bShouldDestroyItemDueToNoMagic = false;
                                                // On tiles of threat 20 and up, a weapon or armour
                                                // with no magic modifiers is discarded when d100 <
                                                // 50, which is 49% of the time.
                                                if (monsterThreat >= 20)
                                                {
                                                    if ((newItem is dmWeapon) || (newItem is dmArmor))
                                                    {
                                                        if (((newItem as dmEquippable).magicModifiers.Count == 0) && (dmUtilities.RollDice("1d100") < 50))
                                                            bShouldDestroyItemDueToNoMagic = true;
                                                    }
                                                }
                                                if (bShouldDestroyItemDueToNoMagic == false)
                                                {
                                                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, newItem);
                                                }
                                            }
                                        }
                                    }
                                    // The monster's own table is checked on every roll that passed
                                    // ezloot, whether or not the area roll dropped anything. A
                                    // dmTreasureTable is rolled as a specific table; any other
                                    // table type is rolled as a master table.
                                    if (dmUtilities.RandomDouble() < this.fMonsterTreasureTablePercent)
                                    {
                                        if (!string.IsNullOrEmpty(this.strMonsterTreasureTable) && deathTile != null)
                                        {
                                            dmTable monsterTreasureTable = dmUtilities.GetTableIfExists(this.strMonsterTreasureTable);
                                            if (monsterTreasureTable != null)
                                            {
                                                dmItem newItem = null;
                                                if (monsterTreasureTable is dmTreasureTable)
                                                {
                                                    newItem = dmUtilities.GenerateItemFromSpecificTable(this.strMonsterTreasureTable, iLevel, gde);
                                                }
                                                else
                                                {
                                                    newItem = dmUtilities.GenerateItemFromMasterTable(this.strMonsterTreasureTable, this.iLevel, null, null, null, level, null);
                                                }
                                                if (newItem != null)
                                                {
                                                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, newItem);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        // Maps and related drops. Bosses and tier 2 and up always enter this
                        // block. Tier 1 champions enter with 18%, or 23% for loot specialists,
                        // plus 0.1% per point of magic find, so 100 magic find makes 28% or 33%.
                        bool milestone_adventurconian = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) > 0; // licensed to sell map
                        bool ischampion = iChampionTier > 1;
                        bool isOmegaChamp = iChampionTier == 3;
                        bool bDropAdventureMap = bIsBossMonster || (iChampionTier > 1);
                        double chance = bSupportsMonsterTreasureTables ? 0.23 : 0.18; // a bit higher chance for loot specialists
                        chance += magicFind.Value * .001; // 1% chance per 10 points magic find.

                        if (iChampionTier >= 1 && dmUtilities.RandomDouble() <= chance)
                            bDropAdventureMap = true;

                        if (bDropAdventureMap)
                        {
                            // Each entry tosses one item from the boss loot table, then checks for
                            // adventure maps, journals and seals.
                            dmItem boss_dungeon_item = dmUtilities.GenerateItemFromMasterTable("boss_awesome_loot_master_table", iLevel, null, null, null, level, null);
                            if (boss_dungeon_item != null)
                            {
                                WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLandingTile.Location, boss_dungeon_item);
                            }

                            // Adventure maps need the academy unlock and threat 10 or more. Tier 2
                            // and 3 champions drop one when a d10 shows 10, and tier 3 always
                            // does. The map is scaled to threat + 1d5-4, so threat 12 gives 9 to
                            // 13.
                            if (milestone_adventurconian && monsterThreat >= 10)
                            {
                                if ((ischampion && dmUtilities.RollDice("1d10") == 10) || isOmegaChamp)
                                {
                                    dmItem adventure_item = theGame.SpawnItemFromArchetype("adventure_map");
                                    adventure_item.ScaleItem(monsterThreat + dmUtilities.RollDice("1d5-4"));
                                    WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLandingTile.Location, adventure_item);

                                    if (theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true")
                                    {
                                        dmItem spooky = theGame.SpawnItemFromArchetype("halloween_adventure_map");
                                        spooky.ScaleItem(monsterThreat - 1);
                                        suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                        dmUtilities.TossLoot(Location, suitableLandingTile.Location, spooky);
                                    }
                                }
                            }

                            // Renown journal for tier 2 and up, at hero level 12 and up and threat
                            // 10 and up. The chance is 20% until the hero's renown_journals_seen
                            // counter is above zero, and 2% after.
                            if (ischampion && theGame.dungeonMans.iLevel >= 12 && monsterThreat >= 10) // renown journal drop
                            {
                                int chancetodrop = 2;
                                int seenjournals = theGame.dungeonMans.GetScriptVar_Int("renown_journals_seen");
                                if (seenjournals <= 0) // the first one is more likely
                                    chancetodrop = 20;

                                if (dmUtilities.RollDice("1d100") <= chancetodrop)
                                {
                                    dmItem journalfordungeonbb = theGame.SpawnItemFromArchetype("scroll_renown_journal");
                                    WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLandingTile.Location, journalfordungeonbb);

                                    theGame.dungeonMans.SetScriptVar_Int("renown_journals_seen", seenjournals + 1);
                                }
                            }


                            if (ischampion && dungeonModded)
                            {
                                // Modded dungeons only. DCSCBonus is one per 50 magic find. Warden
                                // wisdom needs threat 20 and up, with a chance of min(1 +
                                // (threat-20)/2, 4) percent plus the bonus. Threat 24 with 100
                                // magic find gives 3 + 2 = 5%, and tier 3 always drops it.
                                int DCSCBonus = magicFind.Value / 50;
                                if (monsterThreat >= 20)
                                {
                                    int drop = Math.Min(1 + (monsterThreat - 20) / 2, 4);
                                    drop += DCSCBonus;

                                    if (dmUtilities.RollDice("1d100") <= drop || isOmegaChamp)
                                    {
                                        dmUtilities.SpawnAndTossLootNear("warden_wisdom", Location);
                                    }
                                }

                                if (monsterThreat >= 18 || isOmegaChamp)
                                {
                                    // guaranteed
                                    dmUtilities.SpawnAndTossLootNear("warding_seal_lesser", Location);

                                    // At threat 18 and up, or tier 3, one lesser seal always
                                    // drops, then a d100 picks an extra. 1 to 20 gives lesser, 21
                                    // to 30 normal, 31 up to 35 + 5 per bonus greater, and
                                    // anything higher no extra.
                                    int d = dmUtilities.RollDice("1d100");
                                    string seal = null;

                                    if (d <= 20)
                                        seal = "warding_seal_lesser";
                                    else if (d <= 30)
                                        seal = "warding_seal";
                                    else if (d <= 35 + DCSCBonus * 5)
                                        seal = "warding_seal_greater";

                                    if (!string.IsNullOrEmpty(seal))
                                    {
                                        dmUtilities.SpawnAndTossLootNear(seal, Location);
                                    }
                                }
                            }

                        }

                        // Renown for the hero's equipped items. Warlords give 10. Other bosses
                        // give 10 in modded dungeons, or 5 when their level is at or above the
                        // hero's. Champion tiers add 1, 10 or 30, so a tier 2 warlord gives 20.
                        int renownPoints = 0;
                        if (bIsWarlordMonster)
                            renownPoints += 10;
                        else if (this.bIsBossMonster)
                        {
                            if (dungeonModded)
                                renownPoints += 10;
                            else if (iLevel >= theGame.dungeonMans.iLevel)
                                renownPoints += 05;
                        }
                        if (iChampionTier == 1)
                            renownPoints += 01;
                        else if (iChampionTier == 2)
                            renownPoints += 10;
                        else if (iChampionTier == 3)
                            renownPoints += 30;

                        theGame.dungeonMans.IncreaseEquippedItemRenown(renownPoints);

                        if (this.bIsBossMonster)
                        {
                            int drops = 0;

                            // Once the academy unlock is in, bosses get a 10% map at threat + 3,
                            // counted in drops.
                            if (milestone_adventurconian && dmUtilities.RollDice("1d10") == 10)
                            {
                                drops++;
                                dmItem adventure_item = theGame.SpawnItemFromArchetype("adventure_map");
                                adventure_item.ScaleItem(monsterThreat + 3);
                                WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLandingTile.Location, adventure_item);
                            }

                            // In modded dungeons, every item the modifier lists is dropped, plus
                            // one map at max(threat, hero level) + 1. drops then counts toward the
                            // extra map check.
                            dmDungeonModifier mods = gde?.GetDungeonModifier();

                            // items the dungeon modifier requires the boss to drop
                            if (dungeonModded && mods != null)
                            {
                                int rewardIndex = mods.GetRewardIndexBasedOnDungeonSize();

                                foreach (var modItem in mods.itemsBossMustDrop)
                                {
                                    dmItem theItem = theGame.SpawnItemFromArchetype(modItem);
                                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLootTile.Location, theItem);
                                }

                                dmItem boss_item2 = theGame.SpawnItemFromArchetype("adventure_map");
                                int treasureLevel = Math.Max(monsterThreat, theGame.dungeonMans.iLevel);
                                boss_item2.ScaleItem(treasureLevel + 1);
                                WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLandingTile.Location, boss_item2);
                                drops++;


                                // An extra map has a 32% chance (d100 < 33) when fewer than two
                                // maps dropped and the reward index is above 1. When the hero's
                                // is_halloween var is "true" it becomes a Halloween map at the
                                // plain threat instead of treasure level - 2.
                                if (drops < 2 && dmUtilities.RollDice("1d100") < 33 && rewardIndex > 1)
                                {
                                    string mapsplosion = "adventure_map";
                                    int map_threat = treasureLevel - 2;

                                    if (theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true")
                                    {
                                        mapsplosion = "halloween_adventure_map";
                                        map_threat = monsterThreat;
                                    }
                                    
                                    boss_item2 = theGame.SpawnItemFromArchetype(mapsplosion);
                                    boss_item2.ScaleItem(map_threat);
                                    suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLandingTile.Location, boss_item2);
                                    drops++;
                                }

                                // Seals at threat 18 and up by reward index. Index 2 gives a
                                // lesser seal and 3 a normal one. At 4 and up a greater seal
                                // drops, plus rewardIndex-4 extras that are normal 32% of the time
                                // and lesser otherwise, so index 6 gives a greater seal and two
                                // extras.
                                if (monsterThreat >= 18 && rewardIndex > 1)
                                {
                                    if (rewardIndex == 2)
                                        dmUtilities.SpawnAndTossLootNear("warding_seal_lesser", Location);
                                    if (rewardIndex == 3)
                                       dmUtilities.SpawnAndTossLootNear("warding_seal", Location);
                                    if (rewardIndex >= 4)
                                    {
                                        dmUtilities.SpawnAndTossLootNear("warding_seal_greater", Location);
                                        for (int i = 0; i < rewardIndex - 4; i++)
                                            dmUtilities.SpawnAndTossLootNear(dmUtilities.RollDice("1d100") < 33 ? "warding_seal" : "warding_seal_lesser", Location);
                                    }
                                }

                                // The modifier's starting threat is uploaded to the ironmans or
                                // the normal map-clear leaderboard, depending on the gazetteer's
                                // ironmans flag.
                                int clearThreat = mods.GetStartingThreat();
                                if (dmGazetteer.bIronmansMode)
                                    theGame.theLeaderboards.theSteamInterface.UploadScore(Leaderboard.highest_map_clear_ironmans, clearThreat);
                                else
                                    theGame.theLeaderboards.theSteamInterface.UploadScore(Leaderboard.highest_map_clear, clearThreat);
                            }


                        }

                        if (guarranteedTreasure > 0) // COIN: bag of coin only if some treasure was rolled.
                        {
                            // Coins roll level d (level × 50), then are multiplied by the level
                            // and by 5 for champions, and the hero's bonus is added. At level 3,
                            // 3d150 gives 3 to 450, times 3 is 9 to 1350, and a champion makes it
                            // 45 to 6750.
                            string rolls = this.iLevel.ToString();
                            string d = "d";
                            string value = (this.iLevel * 50).ToString();
                            int coinValueToDrop = dmUtilities.RollDice(rolls + d + value);
                            
                            coinValueToDrop *= this.iLevel;

                            if (this.iChampionTier > 0)
                                coinValueToDrop *= 5;

                            // equipped item modifier role
                            if (theGame.dungeonMans != null)
                            {
                                // The bonus value multiplies the amount directly, so 0.25 on 1000
                                // adds 250, truncated to an int.
                                coinValueToDrop += (int)(coinValueToDrop * theGame.dungeonMans.GetBonusCoinDropPercent());
                            }

                            dmCoins coin = dmUtilities.CreateCoinActorForMoney(coinValueToDrop);
                            // The coin actor's quantity is set to the rolled amount before it is
                            // placed on the death tile.
                            coin.iQuantity = coinValueToDrop;

                            coin.Location = this.Location;
                            coin.sprite.PlayAnim("anim_coins_shine", theGame.theRenderer);
                            level.AddObjectToTile(coin, coin.Location.X, coin.Location.Y);
                        }

                        // unleashed gear
                        if (this.GetUnleashedRank() > 0)
                        {
                            // Unleashed monsters also drop one piece of gear from the glorious
                            // table, unleashed to a rank from DetermineGloryRankOfDroppdItem.
                            int dropRank = this.DetermineGloryRankOfDroppdItem();
                            dmItem itemDrop = dmUtilities.GenerateItemFromMasterTable("glorious_gear_master_table", this.iLevel, null, null, null, level, null);
                            if (itemDrop != null)
                            {
                                itemDrop.UnleashItem(dropRank);
                                WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, suitableLandingTile.Location, itemDrop);
                            }
                        }

                        // steak drops
                        bool bPlayerUnlockedPets = dmGazetteer.GetMapScriptVar_String("pets_unlocked", "overworld") == "true";
                        // Steaks drop only after pets are unlocked on the overworld, only for
                        // archetypes listed in the steak menu, and at that entry's drop chance.
                        if (bPlayerUnlockedPets)
                        {
                            if (dmPoultryGuide.BirdSteakMenu.TryGetValue(this.ArchetypeName, out SteakDataStruct steakDropData))
                            {
                                if (dmUtilities.RollDice("1d100") <= steakDropData.dropChance)
                                {
                                    dmEnemyBirdSteak steak = theGame.SpawnItemFromArchetype("enemy_bird_steak") as dmEnemyBirdSteak;
                                    steak.BuildFromMonster(this);
                                    WorldTile suitableLandingTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                    dmUtilities.TossLoot(Location, suitableLandingTile.Location, steak);
                                }
                            }
                        }
                        if (this.bIsBossMonster || this.iChampionTier > 0)
                        {
                            // Bosses and champions also run the egg and poultice rules, which need
                            // the pet flag for everything past the first egg.
                            this.HandlePoultryQuestLogic(bPlayerUnlockedPets);
                        }

                        // XP goes to the hero only when the killer is a creature not friendly to
                        // this monster and is the hero or on a side friendly to the hero. The
                        // deadpulse below uses the same test, while the beverage needs the hero to
                        // be the killer.
                        dmCreature kingKiller = killer as dmCreature;
                        if (kingKiller != null && !IsFriendOf(kingKiller.strMyAllegiance))
                        {
                            int xpToAward = dmGazetteer.GetXPValueForMonsterWhenKilledByKiller(this, kingKiller);
                            bool bAwardKiller = kingKiller == theGame.dungeonMans || kingKiller.IsFriendOf(theGame.dungeonMans.strMyAllegiance);
                            if (bAwardKiller)
                            {
                                theGame.dungeonMans.AwardXP(xpToAward, true);
                            }

                            // Class feature bit 2 spawns a deadpulse on the death tile for kills
                            // that award XP.
                            if ((theGame.dungeonMans.enabledClassFeatures & 2UL) != 0UL && bAwardKiller)
                            {
                                dmDeadpulse dpulse = (dmDeadpulse)theGame.SpawnActorFromArchetype("deadpulse");
                                dpulse.iVerticalOffsetFromBottomOfSprite = dpulse.iVerticalOffsetFromBottomOfSprite - 16;
                                theGame.theCurrentLevel.AddObjectToTile(dpulse, Location.X, Location.Y);
                                dpulse.OnCreate();
                            }

                            // Hero kills can toss a beverage, but only when the hero stands within
                            // one tile.
                            if (kingKiller == theGame.dungeonMans && theGame.dungeonMans.RollDropSouthernGentlemansRefreshingBeverageCheck())
                            {
                                if (kingKiller.Location.FlatTileDistanceFrom(this.Location) <= 1)
                                    SpawnRefreshingBeverage();

                                // toss iced tea or mint julep
                            }
                        }
                    }
                }
            }
        }
        private void HandlePoultryQuestLogic(bool bPlayerUnlockedPets)
        {
            // On a kill at hero level 5 and up, the mystery egg drops if its overworld flag is not
            // set. It drops again when the flag is set, poultry is still locked and the hero holds
            // no egg. Otherwise, with pets unlocked, a pity counter decides the egg chance and
            // three item rolls follow.
            dmGame theGame = dmUtilities.theGame;
            dmHero player = theGame.dungeonMans;
            bool question1 = ( player.iLevel >= 5 && dmGazetteer.GetMapScriptVar_String("mysterious_egg_has_dropped", "overworld") != "true");
            if (!question1 && player.iLevel >= 5 && dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.POULTRY) < 1)
            {
                question1 = player.GetNumberOfThisItem("academyitem_mystery_egg") <= 0;
            }
            if (question1) // First mystery egg.
            {

                dmItem item = theGame.SpawnItemFromArchetype("academyitem_mystery_egg");
                WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                dmUtilities.TossLoot(Location, suitableLootTile.Location, item);
                dmGazetteer.SetMapScriptVar_String("mysterious_egg_has_dropped", "true", "overworld");
            }
            else
            {
                if (!bPlayerUnlockedPets)
                    return;

                int bosses_with_no_poultry_drop = player.GetScriptVar_Int("bosses_with_no_poultry_drop");

                // The egg chance is d100 < 33 × misses. One miss gives 32%, two give 65%, three
                // give 98%, and four or more always succeed. A success with five or more unhatched
                // eggs drops nothing and leaves the counter unchanged.
                if (dmUtilities.RollDice("1d100") < (bosses_with_no_poultry_drop * 33))
                {
                    if (player.NumUnhatchedEggs() < 5)
                    {
                        dmItem item = theGame.SpawnItemFromArchetype("default_bird_egg");
                        // num_egg_drops feeds the poultice roll below, which needs more than one
                        // egg drop in total.
                        player.ModifyScriptVar_Int("num_egg_drops", 1);
                        WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                        dmUtilities.TossLoot(Location, suitableLootTile.Location, item);
                        bosses_with_no_poultry_drop = 0;
                    }
                }
                else
                {
                    bosses_with_no_poultry_drop++;
                }

                player.SetScriptVar_Int("bosses_with_no_poultry_drop", bosses_with_no_poultry_drop);

                if (dmUtilities.RollDice("1d100") < 20 && player.GetScriptVar_Int("num_egg_drops") > 1) // 20% chance of a poultice once more than one egg has dropped.
                {
                    dmItem poultice = theGame.SpawnItemFromArchetype("passionate_poultry_poultice");
                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                    dmUtilities.TossLoot(Location, suitableLootTile.Location, poultice);
                }

                // Independent rolls of d100 < 40 and d100 < 20, which are 39% and 19%, for the
                // other two items.
                if (dmUtilities.RollDice("1d100") < 40)
                {
                    dmItem poultice = theGame.SpawnItemFromArchetype("power_pruning_poultice");
                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                    dmUtilities.TossLoot(Location, suitableLootTile.Location, poultice);
                }
                
                if (dmUtilities.RollDice("1d100") < 20)
                {
                    dmItem poultice = theGame.SpawnItemFromArchetype("poultry_protection_potion");
                    WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                    dmUtilities.TossLoot(Location, suitableLootTile.Location, poultice);
                }
            }
        }

        private int DetermineGloryRankOfDroppdItem()
        {
            // One d100 sets the rank around the monster's unleashed rank: 1 to 5 gives +2, 6 to 20
            // gives +1, 21 to 70 keeps it, and 71 to 100 gives -1, with a floor of 1. Rank 3
            // yields 5, 4, 3 or 2 at 5%, 15%, 50% and 30%.
            int rank = 0;
            int rank_chance = dmUtilities.RollDice("1d100");

            if (rank_chance <= 5)
                rank = GetUnleashedRank() + 2;
            else if (rank_chance <= 20)
                rank = GetUnleashedRank() + 1;
            else if (rank_chance <= 70)
                rank = GetUnleashedRank();
            else
                rank = GetUnleashedRank() - 1;

            if (rank < 1)
                rank = 1;

            return rank;
        }

        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            // Used while plotting paths. Null, monster-clip, clipped, wall and sky tiles are
            // closed outright, and a non-empty exclusiveTerrain list acts as a whitelist of
            // terrain types.
            if (tile == null)
                return false;

            if (tile.bMonsterClip)
                return false;

            if (tile.bClipped)
                return false;

            if (tile.IsWall())
                return false;

            if (tile.IsSky())
                return false;

            // custom exclusive terrain logic
            if (exclusiveTerrain != null && exclusiveTerrain.Count > 0)
            {
                if (!exclusiveTerrain.Contains(tile.iTerrain))
                    return false;
            }

            // is there a door?
            foreach (dmObject obj in tile.ContainedObjects())
            {
               if (obj is dmDoor) // only enemies that know about locks can path through doors.
                {
                    dmDoor theDoor = obj as dmDoor;
                    // The first door in the tile decides the answer by itself; any objects after
                    // it are not checked.
                    return CanOpenDoor(theDoor);
                }
                else if (obj is dmOscillatingTrap && tile.Location != Location && (obj as dmOscillatingTrap).WillDamageIfEnterdThisTurn())
                {
                    // A trap that would hurt this turn closes the tile, except for the tile the
                    // monster already stands on.
                    return false;
                }

                // Among blocking objects, the goal itself stays open so a path can end on it.
                // Other monsters keep the tile open but add a cost of 10, and anything else
                // blocks.
                if (obj.bBlockTileEntry == true)
                {
                    if (obj is dmMonster && obj != goalObject) // monsters in the way are pathable, but expensive.
                    {
                        fExtraCost = 10.0f; // high cost to path
                    }
                    else if (obj != goalObject && !(obj is dmMonster))
                        return false;
                }

            }

            return true;
        }
        protected override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            // For champions and bosses, class feature bit 8 can spawn a deadpulse on a nearby tile
            // with chance 8 × damage ÷ max health. 50 damage against 1000 max health gives 40%.
            // The base class applies the damage only after these checks.
            dmGame theGame = dmUtilities.theGame;
            if (iChampionTier > 0 || bIsBossMonster)
            {
                if ((theGame.dungeonMans.enabledClassFeatures & 8UL) != 0UL)
                {
                    float baseDeadpulseChance = (float)incomingDamage / (float)maxHealth;
                    baseDeadpulseChance *= 8f;
                    if (dmUtilities.RandomDouble() < baseDeadpulseChance)
                    {
                        dmDeadpulse dpulse = (dmDeadpulse)theGame.SpawnActorFromArchetype("deadpulse");
                        dpulse.iVerticalOffsetFromBottomOfSprite = dpulse.iVerticalOffsetFromBottomOfSprite - 16;
                        WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                        theGame.theCurrentLevel.AddObjectToTile(dpulse, suitableLootTile);
                        dpulse.OnCreate();
                        theGame.AddStringToLog("^3" + theGame.dungeonMans.Name + "^7 tears at the life force of ^5" + this.Name + "^7, causing a Deadpulse to appear!");
                        dmEmitter emitter = theGame.SpawnEmitterFromArchetype("necro_poof_emitter");
                        emitter.Location = dpulse.Location;
                    }
                }
                dmHero hero = damageSource as dmHero;
                // An adjacent hero hitting a champion or boss may also toss a beverage, using the
                // same roll as a kill.
                if (hero != null && (hero.Location.FlatTileDistanceFrom(this.Location) <= 1) && (hero.RollDropSouthernGentlemansRefreshingBeverageCheck()))
                {
                    SpawnRefreshingBeverage();
                    // toss iced tea or mint julep
                }
            }
            return base.TakeDamage(incomingDamage, damageSource);
        }

        public void SpawnRefreshingBeverage()
        {
            // A d10 of 1 to 5 gives iced tea and 6 to 10 a mint julep, an even split. It is thrown
            // to a nearby tile as a sprite that spawns the actor.
            string sprite = null;
            string archetype = null;
            if (dmUtilities.RollDice("1d10") <= 5)
            {
                sprite = "iced_tea_sprite";
                archetype = "iced_tea";
            }
            else
            {
                sprite = "mint_julep_sprite";
                archetype = "mint_julep";
            }

            WorldTile suitableLootTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
            dmUtilities.TossSpriteToSpawnActor(Location, suitableLootTile.Location, archetype, sprite);
        }

        public override void SetKilledFlag(dmActor killer)
        {
            // While undying_rounds is above zero the kill is ignored and health is held at 1.
            if (this.GetScriptVar_Int("undying_rounds") > 0)
            {
                this.health = 1;
                return;
            }

            dmGame theGame = dmUtilities.theGame;
            // The level's boss hook can refuse the death by returning false. The boss then keeps
            // at least 1 health and nothing else here runs.
            if (this.bIsBossMonster && theGame.theCurrentLevel.onBossDiedHereFunc != null)
            {
                if (theGame.theCurrentLevel.onBossDiedHereFunc(this, killer) == false)
                {
                    if (this.health <= 0)
                        this.health = 1;

                    return;
                }
            }

            if (killer != null)
                this.myKiller = killer;

            // Boss deaths on levels whose name doesn't contain "dread spire" set
            // need_boss_portal_near_me to 5 on the hero.
            if (this.bIsBossMonster && !theGame.theCurrentLevel.levelName.ToLower().Contains("dread spire"))
                theGame.dungeonMans.SetScriptVar_Int("need_boss_portal_near_me", 5);


            // Bosses and flagged monsters (omega champions set the flag) enter a suspended death.
            // Song and dance starts, the monster turn ends, and bKilledAndNeedToHandleDeadEvent
            // stays unset. Died also returns early while bInSuspendedDeathCinemaState is true.
            if (this.bIsBossMonster || this.bShouldDoSongAndDanceOnDeathEvenIfNotBoss)
            {
                bInSuspendedDeathCinemaState = true;
                theGame.StartSongAndDance(SongAndDanceType.dungeon_boss_killed);

                theGame.songAndDance_dyingBoss = this;
                // Omega champions skip the boss dialog during the sequence.
                if (HasPerk("perk_omega_champion"))
                    theGame.songAndDance_boss_shouldShowDialog = false;

                theGame.EndMonsterTurnImmediately(); // no more updating bosses.
                
                return;

            }      

            // Ordinary deaths are deferred. EndOfTurnRecovery, or Update for polymorphic monsters,
            // sees this flag and calls Died with myKiller.
            this.bKilledAndNeedToHandleDeadEvent = true;
        }


        #region ReadWriteSaveFile
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // Writes a dmMonster element holding only non-default values, then lets the base write
            // its data after it. ReadFromSaveGame reads in the same order, so the two methods must
            // change together.
            writer.WriteStartElement("dmMonster");
            if (this.bIsBossMonster == true)
                writer.WriteElementString("isboss", this.bIsBossMonster.ToString().ToLowerInvariant());
            writer.WriteIfNonZero("specialtreasurerank", this.iBossTreasureRank);
            if (bClearAllMonstersWhenIDie == true)
                writer.WriteElementString("killallondeath", this.bClearAllMonstersWhenIDie.ToString().ToLowerInvariant());
            if (bScaledByAdventureMap == true) // this flag is used to tell us if we scaled the monster to a threat level.
                writer.WriteElementString("mustscaleafterload", this.bScaledByAdventureMap.ToString());
            if (!string.IsNullOrEmpty(this.strMonsterTreasureTable))
            {
                writer.WriteElementString("specialtreasure_table", this.strMonsterTreasureTable);
                // The chance goes out as plain ToString(), and on reading it is parsed by
                // GetFloatValue.
                writer.WriteElementString("specialtreasure_chance", this.fMonsterTreasureTablePercent.ToString());
            }
            writer.WriteEndElement();

            base.WriteToSaveGame(writer); // call the base.
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // Only consumes the element when the reader is positioned on it. Each case reads its
            // child fully, which moves the reader on, and unknown children are read and dropped.
            // The base then reads whatever follows.
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "dmMonster"))
            {
                // Steps into the first child before the loop, which runs until the closing tag.
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name.ToLowerInvariant())
                    {
                        case "isboss":
                            this._bIsBossMonster = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        case "specialtreasurerank":
                            this.iBossTreasureRank = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "killallondeath":
                            this.bClearAllMonstersWhenIDie = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        case "mustscaleafterload":
                            this.bScaledByAdventureMap = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        case "specialtreasure_table":
                            this.strMonsterTreasureTable = reader.ReadElementContentAsString();
                            break;
                        case "specialtreasure_chance":
                            this.fMonsterTreasureTablePercent = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
                            break;
                        default:
                            reader.ReadElementContentAsString(); // skip this node
                            break;
                    }
                }

                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
        #endregion
        public override int GetGloryDamageBonus()
        {
            // The glory damage bonus is the average damage of the monster's best natural attacks.
            return this.GetAverageDamageNumberFromBestAttacks();
        }
        public virtual void  PromoteToBossMonster(wgWorldData levelIRuleOver, float fForcedMultiplier = 0)
        {
            // A nonzero forced multiplier wins. Otherwise only non-champions get a level-based
            // boost: 15 and up ×4, 12 to 14 ×3, 9 to 11 ×2.5, 6 to 8 ×1.6, 5 ×1.2, and below 5
            // none. A level 10 monster with 200 health gets 500.
            float healthmod = maxHealth; // the health value we start with
            if (fForcedMultiplier != 0) // we are forced to multiply the health by a value
                healthmod = healthmod * fForcedMultiplier;
            else
            {
                if (iChampionTier == 0) // if a boss, give it more health.
                   if (iLevel >= 15)
                        healthmod = healthmod * 4f;
                   else if (iLevel >= 12)
                        healthmod = healthmod * 3f;
                    else if (iLevel >= 9)
                        healthmod = healthmod * 2.5f;
                    else if (iLevel >= 6)
                        healthmod = healthmod * 1.6f;
                   else if (iLevel > 4)
                            healthmod = healthmod * 1.2f;

                    
            }

            maxHealth = (int)healthmod; // this will truncate.

            // The modifier adds a percent on top, so 20 turns 500 into 600.
            int p2l_percent = dmPay2Lose.GetModifier(EPay2LoseModifiers.boss_max_health);
            if (p2l_percent > 0)
                maxHealth += (int)(maxHealth * (p2l_percent / (float)100));

            if (this.health != -666) // corpses do not animate
                this.health = maxHealth;

            // The flag is set before P2LScaleStats, so the boss-only damage perks are applied.
            this._bIsBossMonster = true;


            P2LScaleStats(false);

            if (levelIRuleOver != null)
            {
                // if this boss isn't carrying a renown item, give it one of the items lost at this location
                if (!GetAllInventoryItems().Any(i => i != null && i.renownBoonsOnItem != null &&  i.renownBoonsOnItem.Count > 0))
                {
                    var items = dmGazetteer.GetAllDroppedRenownItemsAtThisLocation(levelIRuleOver);
                    if (items != null && items.Count > 0)
                    {
                        // One random lost renown item from this location is passed to
                        // AddStolenItemToReturn. The gazetteer then records it and clears the
                        // other lost items there.
                        var item = items[dmUtilities.RandomInt() % items.Count];

                        AddStolenItemToReturn(item);
                        dmGazetteer.RecordLostRenownItemAsAssignedToMonsterAndClearOtherLostItemsFromThisLocation(item, levelIRuleOver.myIDInGazetteer);
                    }
                }
            }
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // While the hero rages, every monster gets a dark red shimmering border, drawn before
            // the sprite.
            if (theGame.dungeonMans != null && theGame.dungeonMans.bIsRaging)
            {
                Vector2 renderAt = this.GetWorldPosition();
                theGame.theRenderer.DrawShimmeringBorderAroundActor(this as dmCreature, renderAt.X, renderAt.Y, 0, 4, this.bFacingRight, Color.DarkRed);
            }

            // draw its own sprite.
            base.DrawActor(theGame, theRenderer);

            // Every later check needs the tile; a monster off the map draws only its sprite.
            WorldTile theMonstersTile = theGame.theCurrentLevel.GetTile(Location);

            if (theMonstersTile == null)
                return;

            // Drawing has a side effect: an animate enemy on a tile in the hero's sight sets the
            // hero's rest interrupt flag, just as Update does.
            if (bInanimateObject == false)
            {
                if (theMonstersTile.bHasHeroLOS == true)
                {
                     if (theGame.dungeonMans != null)
                     {
                        if (IsEnemyOf(theGame.dungeonMans.strMyAllegiance) == true)
                        {
                            theGame.dungeonMans.bShouldInterruptRest = true;
                        }
                    }
                }
            }

            // Debug lines: red to the goal object, yellow to the goal tile, and pink to the ranged
            // target.
            if (theGame.dungeonMans.bDebugMode == true) // Debug path reading
            {
                Vector2 startLoc = (Vector2) this.Location;
                startLoc.X += 0.5f;
                startLoc.Y += 0.5f;
                if (goalObject != null)
                {
                    theRenderer.DrawDebugLine(startLoc, new Vector2(goalObject.Location.X + 0.5f, goalObject.Location.Y + 0.5f), 2, Color.Red);
                }
                if (goalLocation.IsValid())
                {
                    theRenderer.DrawDebugLine(startLoc, (Vector2)goalLocation, 2, EvlatroColor.Yellow);
                }
                if (this.rangedAttackTarget != null)
                    theRenderer.DrawDebugLine(startLoc, (Vector2)rangedAttackTarget.Location, 2, Color.HotPink);
            }

            // Health bars follow the option and visibility flags. Obstacles show one only once
            // they are damaged. Outside debug mode the tile must be explored and lit, and a
            // monster out of the hero's sight needs CanDrawInOutOfLOSAsMemory, except on wall
            // tiles.
            if (theGame.option_showEnemyHealthBars == true && bInvisible == false && bDrawOnlyBorder == false && bDontDrawMe == false)
            {
                // don't need health bars for undamaged obstacles.
                if (this.strMyAllegiance == "allegiance_obstacle" || this.strMyAllegiance == "allegiance_monster_obstacle")
                {
                    if (this.health >= this.maxHealth)
                        return;
                }

                if (theGame.dungeonMans.bDebugMode == false)
                {
                    if (theMonstersTile.bExplored == false)
                        return;

                    if (!theMonstersTile.bIsLit)
                        return;

                    if (!theMonstersTile.bHasHeroLOS)
                        if (!theMonstersTile.IsWall()) // walls are weird.
                            if (this.CanDrawInOutOfLOSAsMemory() == false || !theMonstersTile.bIsLit)
                                return;



                    // A sprite with bDrawSuperSaiyanEffect set gets no bar.
                    if (sprite.bDrawSuperSaiyanEffect == true)
                        return;
                }

                theRenderer.DrawMonsterHealthBarOnField(this);
            }
        }

        public override void Update(dmGame theGame)
        {
            // Polymorphic monsters only resolve a pending death and skip all AI and the base
            // update.
            if (polymorphicSprite_bIsPolymorphic)
            {
                if (bKilledAndNeedToHandleDeadEvent == true || health <= 0)
                    Died(myKiller);

                return;
            }
            // Wake-up check, repeated until it succeeds. Non-bosses wake when they share a room
            // with the hero. Any monster on an explored tile wakes within 4 tiles of the hero.
            // Otherwise a monster wakes within iSenseRange when it has line of sight to the hero.
            if (bActivated == false && theGame.theCurrentLevel != null && theGame.theCurrentLevel.GetTile(Location) != null) // monsters keep an eye out for the hero to activate.
            {
                iRoomNum = theGame.theCurrentLevel.GetTile(Location).iOwningRoom; // sync monsters to rooms.
                if (bIsBossMonster == false && iRoomNum != -1 && theGame.dungeonMans != null && theGame.dungeonMans.iRoomNum == iRoomNum) // bosses don't activate just from sharing the room.
                    bActivated = true; // get the monsters in your room first.
                else if (theGame.theCurrentLevel.GetTile(Location).bExplored == true && Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) < 5)
                    bActivated = true;
                else if (Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) < iSenseRange &&
                    theGame.theCurrentLevel.LineOfSightBetween(Location, theGame.dungeonMans.Location))
                    bActivated = true;
                
                if (bActivated == true)
                {
                    OnFirstActivation(theGame);
                }
            }

            // Activated monsters are added once to the game's list of creatures carried over from
            // last turn.
            if (bActivated == true && (theGame.creaturesThatWeCareAboutFromLastTurn.Contains(this) == false))
            {
                theGame.creaturesThatWeCareAboutFromLastTurn.Add(this);
            }

            WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);

            if (bActivated == true  && myTile != null && myTile.bHasHeroLOS == true)
            {
                if (theGame.dungeonMans != null)
                {
                    if (IsEnemyOf(theGame.dungeonMans.strMyAllegiance) == true)
                    {
                        theGame.dungeonMans.bShouldInterruptRest = true;
                    }
                }
            }

            // A boss at zero health with at least 100 AP, outside song and dance, is sent through
            // SetKilledFlag again with the hero as killer.
            if (this.health <= 0 && this.iCurrentAP >= 100 && (theGame.bSongAndDanceMode == false) && this._bIsBossMonster == true)
            {
                this.SetKilledFlag(theGame.dungeonMans); // confirm boss engagement event
            }

            // The AI below runs only on a world-update tick, for activated monsters, in the
            // monster action phase, with no prompt, delay, event or coroutine pending; otherwise
            // only the base update runs.
            if (!theGame.bUpdateWorldThisTick || !bActivated || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate || theGame.gamePhase != GameTurnPhase.MonsterAction || theGame.NoDelayingEventsOrCoroutines() == false)
            {
 
                base.Update(theGame);
                return;
            } 

            if (bBeingCarried == true) // is someone else carrying me?
            {
                // Carried monsters lose their AP and skip even the base update.
                iCurrentAP = 0;
                return; // monster is out-of-control.
            }

            if (bRemove == true)
                return;

            if (rangedAttackTarget != null)
            {
                if (rangedAttackTarget.bRemove == true || rangedAttackTarget.bDead == true || rangedAttackTarget.iTurnsToForceCreatureToSkipTurnForScripts > 0)
                    rangedAttackTarget = null; // don't target a dead target.
            }

            // fTooCloseDistance is squared before comparing with SquareDistanceFrom, so a value of
            // 2 compares against 4. A fleeing monster takes one escape step only while its fear
            // focus is that close.
            if (bIsFleeing == true && actorFearFocus != null)
            {
                if (actorFearFocus.Location.SquareDistanceFrom(Location) <= (fTooCloseDistance * fTooCloseDistance))
                {
                    goalLocation = BestNextEscapeStep(actorFearFocus.Location, theGame);
                    bWantToFire = false;
                }
            }
            else if (bCanRangedAttack == true || fTooCloseDistance > 0)
            {
                // Ranged or kiting monsters with a target pick a position. Too close means they
                // retreat and hold fire. Within rangedAttackRange they stand and fire. Out of
                // range they walk back to their anchor if they have one, and otherwise walk toward
                // the target. Monsters that only kite never fire.
                if (this.rangedAttackTarget != null)
                {
                    this.bWantToFire = true;
                    this.goalObject = null;
                    if (rangedAttackTarget.Location.SquareDistanceFrom(Location) <= (fTooCloseDistance * fTooCloseDistance)) 
                    {
                        // too close, we need to get away from them!
                        goalLocation = BestNextEscapeStep(rangedAttackTarget.Location, theGame);
                        this.currentPath.Clear();
                        bWantToFire = false;
                    }
                    else if (rangedAttackTarget.Location.FlatTileDistanceFrom(Location) <= rangedAttackRange)
                    {
                        goalLocation = Location;
                        this.currentPath.Clear(); // stand still.
                        
                    }
                    else if (anchorActor != null)
                    {
                        this.bWantToFire = false;
                        goalLocation = anchorActor.Location;
                        this.currentPath.Clear(); // stand still.
                    }
                    else if (bCanRangedAttack == true)
                    {
                        this.bWantToFire = false;
                        goalLocation = rangedAttackTarget.Location;
                        this.currentPath.Clear();
                    }

                    if (bCanRangedAttack == false)
                        bWantToFire = false;
                }
            }
            base.Update(theGame);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // when the hero walks into a friendly monster, swap places.
            if (encroacher.GetType()==typeof(dmHero) && !this.IsEnemyOf(theGame.dungeonMans.strMyAllegiance) && this.strMyAllegiance!= "allegiance_obstacle" && !bDontSwapWithHero)
            {
                // Only an encroacher whose exact type is dmHero swaps; a subclass of dmHero goes
                // to the base handling. Obstacles and monsters flagged bDontSwapWithHero don't
                // swap either.
                theGame.ForceSwapActors(encroacher, this);
                return true;
            }
            else
            {
                return base.EncroachedBy(encroacher, theGame);
            }
        }

        public override void OnSeeHero( dmGame theGame)
        {
            // Fires once per monster, within 8 tiles of the hero. Bosses tell the level; others
            // bark half the time (d10 <= 5) from their banter table when they have a tag.
            if (bHaveFiredActivationBark == false && Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) <= 8)
            {
                bHaveFiredActivationBark = true;
                if (bIsBossMonster == true)
                {
                    theGame.theCurrentLevel.BossHasSightedPlayer(this);
                }
                else if (dmUtilities.RollDice("1d10") <= 5)
                {
                    if (strBanterTag != null)
                        theGame.AddStringToLog("^3" + this.Name + "^7 " + dmUtilities.RollOnTable(strBanterTag + "_see_hero_bark_table", 0));
                }
            }
        }

        public override int GiveMana(int m) // monsters don't use mana.
        {
            return 0;
        }
        /// <summary>
        /// Stamina is refused the same way and returns 0.
        /// </summary>
        public override int GiveStamina(int s)
        {
            return 0;
        }

        public override void PushbackCooldowns(int iPushbackRound)
        {
            base.PushbackCooldowns(iPushbackRound);
            // Pushback only raises the counter: 1 pushed to 3 becomes 3, while 5 stays 5.
            if (this.roundsUntilNextRangedAttack < iPushbackRound)
                this.roundsUntilNextRangedAttack = iPushbackRound;
        }

        public override void ReadyAllCooldowns()
        {
            base.ReadyAllCooldowns();
            this.roundsUntilNextRangedAttack = 0;
        }

        public virtual void OnFirstActivation(dmGame theGame)
        {
            // Runs once, when Update first activates the monster. The ranged counter starts at the
            // full recharge. TakeAction lowers it before checking, so a recharge of 1 still allows
            // a shot on the first action.
            if (rangedAttackRechargeString != null)
                roundsUntilNextRangedAttack = dmUtilities.GetIntValue(rangedAttackRechargeString);

            // Powers marked bDontShuffleCooldownOnStart start at their full cooldown and negative
            // cooldowns start ready. Every other power gets a 1d4 cooldown.
            foreach (dmSpecialPower power in specialPowers)
            {
                if (power.bDontShuffleCooldownOnStart == true)
                    power.iCooldownRounds = dmUtilities.GetIntValue(power.strCooldownRounds);
                else if (power.iCooldownRounds < 0)
                    power.iCooldownRounds = 0;
                else
                    power.iCooldownRounds = dmUtilities.RollDice("1d4");
            }

            if (bIsBossMonster == true)
            {
                theGame.theCurrentLevel.BossHasSightedPlayer(this);
            }

            if (theGame.gamePhase == GameTurnPhase.RecoverAP) // if the activation trigger is caused by the recovery phase, reset it so we start AP at 0.
                this.iCurrentAP = 0;

            // Tier 3 champions announce their activation.
            if (this.iChampionTier == 3)
            {
                dmUtilities.AnnounceEchoActivation(this);
            }
        }


        public override void EndOfTurnRecovery()
        {
            // A pending death resolves here before anything else.
            if (bKilledAndNeedToHandleDeadEvent == true)
            {
                Died(myKiller);
                return;
            }

            // Champions above tier 2 at zero health go through SetKilledFlag, which starts their
            // death sequence, and receive 100 AP.
            if (this.iChampionTier > 2 && this.health <= 0)
            {
                this.SetKilledFlag(dmUtilities.theGame.dungeonMans); // confirm boss engagement event
                this.iCurrentAP = 100;
                return;
            }

            if (bActivated == false)
                iCurrentAP = 0; // don't store an inactive monster's AP.

            // Stun immunity drops 5 points per recovery once TickDownStatusEffects has stopped
            // raising it, giving 95, 90, 85 over the turns after a hold ends.
            if (fNaturalCreatureStunImmunityPercent > 0)
                fNaturalCreatureStunImmunityPercent -= 5f;

            base.EndOfTurnRecovery();

            // The modifier heals monsters not friendly to the hero by a percent of max health each
            // turn; 10 on 200 max health heals 20.
            int percent = dmPay2Lose.GetModifier(EPay2LoseModifiers.base_mon_recovery);
            if (percent > 0 && (dmUtilities.theGame.dungeonMans != null && !IsFriendOf(dmUtilities.theGame.dungeonMans.strMyAllegiance)))
            {
                float newpercent = (percent / 100f);
                GiveHealth((int)(newpercent * maxHealth), false);
            }
        }


        public override void TickDownStatusEffects()
        {
            // After the base ticks, any remaining effect that stops action or movement sets stun
            // immunity back to 100.
            base.TickDownStatusEffects();
            foreach (dmStatusEffect effect in statusEffects)
            {
                if (effect.bPreventAction || effect.bPreventMovement)
                {
                    fNaturalCreatureStunImmunityPercent = 100f;
                }
            }
        }

        public override bool IsImmuneToStunOrFreeze()
        {
            // Besides base immunity, the check succeeds with the current immunity percent. A
            // living monster that resists also logs a message and shows floating text.
            if (base.IsImmuneToStunOrFreeze())
                return true;
            else
            {
                bool bFurious = ((float)dmUtilities.RandomDouble() * 100f < fNaturalCreatureStunImmunityPercent);
                if (bFurious && health > 0)
                {
                    dmUtilities.theGame.AddStringToLog("^3" + Name + "^7 is still furious over being held in place by a previous effect!");
                    dmUtilities.theGame.CreateFloatingText("^AR", false, Color.Red, (Vector2)Location, 2.0, 64);
                }
                return bFurious;
            }
        }

        public override void PrepareForSpecialMovement(LocValue rushEndLoc, dmActor causeOfMovement)
        {
            // Clears the path data and puts both the current and destination smooth-movement
            // positions on the end tile, so the smooth movement has no distance left to cover.
            base.PrepareForSpecialMovement(rushEndLoc, causeOfMovement);
            ClearPathingInformation();
            smoothMovement.vCurrentPosition = (Vector2)rushEndLoc;
            smoothMovement.vDestinationPosition = smoothMovement.vCurrentPosition;
        }


        public override bool TakeAction(dmGame theGame)
        {
            // Order of an action: tick the ranged counter, try special powers, let the base
            // continue a cast in progress, run the data AI script, search for a target, then
            // either fire and move as a ranged attacker or hand off to the base action.
            if (bActivated == false)
                return true;

            if (roundsUntilNextRangedAttack > 0)
                roundsUntilNextRangedAttack -= 1;

            var usablePowers = GetUsablePowers();

            // Powers are considered only when nothing is being cast and InterestingTargetNearby
            // allows it.
            if (powerImCasting == null && InterestingTargetNearby())
            {
                dmSpecialPower healingPower = null;
                // The first ready healing power with an ally in need within its select range is
                // chosen. It is cast on the monster's own tile with itself as target.
                foreach (dmSpecialPower power in usablePowers)
                {
                    if (power.bAINoCast)
                        continue;

                    if (power.iCooldownRounds > 0)
                        continue;

                    if (power.strHealing != null && power.strHealing != "")
                    {
                        // it is.
                        if (dmUtilities.FindNearestAllyWhoNeedsHealing(this, power.GetSelectRange(this)) != null)
                        {
                            healingPower = power;
                            break;
                        }
                    }
                }

                if (healingPower != null && healingPower.iCooldownRounds == 0) // if we could potentially heal others, and there's someone who can be healed.
                {
                    chamberedSpecialPower = healingPower;
                    int failReason;

                    if (TryUseChamberedSpecialPower(theGame, Location, this, out failReason))
                        return true;
                }

                foreach (dmSpecialPower power in usablePowers)
                {
                    if (power.bAINoCast)
                        continue;

                    if (power.iCooldownRounds <= 0) // power isn't on cool down.
                    {

                        // Once-only powers that were already cast are skipped, healing powers were
                        // handled above, and charge attacks need the monster to be able to move.
                        if (power.bCastOnce == true && power.bHasBeenCastOnce == true)
                            continue;

                        if (power.strHealing != null && power.strHealing != "") // handled above
                            continue;

                        if (power.bChargeAttack == true && CanMove() == false)
                            continue;

                        // Summon powers without a script are cast on the tile to the left, or to
                        // the right when the left one is missing, a wall or sky. A false result
                        // while a cast is in progress logs it and spends a temp mana; a plain
                        // failure puts the power on a one-round cooldown and returns false.
                        if (power.strModifiedConjureActor != null && power.strModifiedConjureActor != ""
                            && power.strScriptFunctionName == null)
                        {
                            WorldTile newTile = theGame.theCurrentLevel.GetTile(Location.X - 1, Location.Y);
                            if (newTile == null || newTile.IsWall() || newTile.IsSky())
                                newTile = theGame.theCurrentLevel.GetTile(Location.X + 1, Location.Y);

                            if (newTile != null)
                            {
                                chamberedSpecialPower = power;
                                int failReason;

                                bool bCastSummonAlly = TryUseChamberedSpecialPower(theGame, newTile.Location, null, out failReason);
                                if (bCastSummonAlly == false && powerImCasting != null)
                                {
                                    theGame.AddStringToLog("^3" + this.Name + "^7 is casting ^3" + this.powerImCasting.strPowerName + "^7.");
                                    iTempMana--;
                                }
                                else if (bCastSummonAlly == false)
                                {
                                    power.iCooldownRounds = 1;
                                    return false; // fizzled out.
                                }
                                return true;
                            }
                        }

                        // Escape powers need a creature as mostInterestingNearbyActor and an
                        // escape tile within the power's range. The results are handled like
                        // summons.
                        if (power.bAIEscapePower == true && ShouldUseEscapePowerToEscape() == true)
                        {
                            WorldTile escapeTile = null;
                            if (mostInterestingNearbyActor == null || (mostInterestingNearbyActor is dmCreature == false))
                                continue;

                            dmUtilities.GetTilesForEscapingFromTarget(this, power.GetSelectRange(this), (mostInterestingNearbyActor as dmCreature), 
                            ref escapeTile);

                            if (escapeTile != null)
                            {
                                chamberedSpecialPower = power;
                                int failReason;

                                bool bAIClone = TryUseChamberedSpecialPower(theGame, escapeTile.Location, null, out failReason);
                                if (bAIClone == false && powerImCasting != null)
                                {
                                    theGame.AddStringToLog("^3" + this.Name + "^7 is casting ^3" + this.powerImCasting.strPowerName + "^7.");
                                    iTempMana--;
                                }
                                else if (bAIClone == false)
                                {
                                    power.iCooldownRounds = 1;
                                    return false; // fizzled out.
                                }
                                return true;
                            }
                        }


                        // is there something for this power to aim at?
                        {
                            // Area powers (burst, blast, line or sweep) gather every creature in
                            // sight and range. Single-target powers that aren't friendly-only take
                            // everyone in range when they don't need line of sight, and otherwise
                            // only the closest enemy in sight. Friendly-only powers gather
                            // everyone in sight.
                            List<dmCreature> candidateCreatures = new List<dmCreature>();
                            var squareFarRange = power.GetSelectRange(this);
                            if (power.iBurstRadius > 0 || power.iBlastRadius > 0 || power.iLineDistance > 0 || power.iSweepRange > 0)
                            {
                                candidateCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(Location, squareFarRange);
                            }
                            else if (power.friendlyFireType != PowerFriendlyFireType.only_target_friendlies)
                            {
                                if (power.bRequiresLOS == false)
                                {
                                    candidateCreatures = dmUtilities.GetAllCreaturesInRange(Location, squareFarRange);
                                }
                                else
                                {

                                    // select the closest enemy in range
                                    dmCreature target = dmUtilities.GetClosestEnemyInLOSAndRange(this, squareFarRange, true);
                                    if (target != null)
                                        candidateCreatures.Add(target);
                                }
                            }
                            else
                            {
                                candidateCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(Location, squareFarRange);
                            }

      

                            bool bPowerSucceeded = false;
                            foreach (dmCreature thing in candidateCreatures)
                            {
                                if (thing.bInanimateObject == false && thing.iTurnsToForceCreatureToSkipTurnForScripts <= 0)
                                {
                                    {
                                        // Filters: any-target powers skip negative threat.
                                        // Foe-only powers skip allies, invisible creatures and
                                        // negative threat. Friendly-only powers skip enemies and
                                        // anyone already carrying one of the power's status
                                        // effects.
                                        switch (power.friendlyFireType)
                                        {
                                            case PowerFriendlyFireType.target_anyone:
                                                if (thing.iGeneratedThreat < 0)
                                                    continue;
                                                break;
                                            case PowerFriendlyFireType.only_target_foes:
                                                if (thing.IsEnemyOf(this.strMyAllegiance) == false || thing.bInvisible)
                                                    continue;

                                                if (thing.iGeneratedThreat < 0)
                                                    continue;
                                                break;
                                            case PowerFriendlyFireType.only_target_friendlies:
                                                if (thing.IsEnemyOf(this.strMyAllegiance) == true)
                                                    continue;
                                                bool skipDuplicateStatusTarget = false;
                                                foreach (var s in power.statusEffectsApplied)
                                                {
                                                    if (thing.HasStatusEffect(s.Key))
                                                        skipDuplicateStatusTarget = true;
                                                }
                                                if (skipDuplicateStatusTarget == true)
                                                    continue;
                                                break;
                                        }

                                        chamberedSpecialPower = power;
                                        int failReason = 0;
                                        LocValue castLocation = thing.Location;
                                        dmCreature target = thing;

                                        // Adjacent-targeting powers aim at a clear tile next to
                                        // the creature and pass no target.
                                        if (power.bAITargetAdjacent)
                                            castLocation = theGame.theCurrentLevel.FindClearSpaceAdjacentTo(thing.Location, false, true);
                                        if (power.bAITargetAdjacent)
                                            target = null; // when we target an adjacent tile, null out the actual target.
                                        bPowerSucceeded = TryUseChamberedSpecialPower(theGame, castLocation, target, out failReason);
                                        // A nonzero fail reason stops this power from trying
                                        // further creatures.
                                        if (failReason > 0)
                                        { // if you've tried to cast it, but failed, try another effect.
                                            break;
                                        }
                                    }

                                }
                            }
                            // A cast longer than one round is announced and spends a temp mana. A
                            // success ends the action; otherwise the next power is tried.
                            if (powerImCasting != null && powerImCasting.iCastingTime > 1)
                            {
                                theGame.AddStringToLog("^3" + this.Name + "^7 is casting ^3" + this.powerImCasting.strPowerName + "^7.");
                                iTempMana--;
                            }
                            if (bPowerSucceeded == true)
                            {
                                return true;
                            }

                        }

                    }
                }
            }

            // A cast in progress, whether started now or earlier, is carried on by the base
            // action.
            if (powerImCasting != null)
            {
                return base.TakeAction(theGame);
            }
            
            bool call_default_method = false;
            if (this.strFunctionAiMove != null) // if I have an AI script, call it.
            {
                string funcName = strFunctionAiMove; // the aiscript_ prefix is optional in data.
                if (!funcName.StartsWith("aiscript_"))
                    funcName = "aiscript_" + funcName;

                // GetMethod with only a name finds public methods and matches case exactly. The
                // script's bool result decides whether the default search below is skipped (true)
                // or still runs (false).
                call_default_method = (bool) (typeof(dmMonster).GetMethod(funcName)).Invoke(this,null);


            }

            if (call_default_method == false)
            {
                SearchForTarget(theGame);

                // Allies of the dungeonmans side and pets stay near their anchor when they have no
                // goal, and pets always take the hero as anchor. Decoys flee from their goal for
                // 100 ticks. Other monsters with an anchor also stay near it.
                if (this.strMyAllegiance == "allegiance_dungeonmans" || this.strMyAllegiance == "allegiance_dmans_pet")
                {
                    if (this.strMyAllegiance == "allegiance_dmans_pet")
                        anchorActor = dmUtilities.theGame.dungeonMans;
                    if ((goalObject == null && (anchorActor != null || anchorLocation.IsValid())))
                        UpdateStayNearAnchor(theGame);
                }
                else if (this.strMyAllegiance == "allegiance_dmans_decoy")
                {
                    bIsFleeing = true;
                    actorFearFocus = goalObject as dmActor;
                    iTicksToRemainFleeing = 100;
                }
                else if (anchorActor != null || anchorLocation.IsValid()) // remember who brought me here.
                {
                    UpdateStayNearAnchor(theGame);
                }

                // An anchored monster that has reached its goal tile aims again at its goal
                // object's current tile.
                if (anchorActor != null && Location == goalLocation && goalObject != null)
                    goalLocation = goalObject.Location;
            }
            // Firing needs bWantToFire and a visible ranged target. With the counter done and line
            // of sight, every shot is fired, and a fresh search runs when a shot kills the target
            // with shots left. The monster then faces the target and the counter restarts from the
            // recharge string.
            if (bWantToFire == true && rangedAttackTarget != null && rangedAttackTarget.bInvisible == false)
            {
                var hadLOS = theGame.theCurrentLevel.LineOfSightBetween(theGame.theCurrentLevel.GetTile(Location), theGame.theCurrentLevel.GetTile(rangedAttackTarget.Location));
                if ((roundsUntilNextRangedAttack <= 0 ) && (hadLOS == true))
                {
                    int numberOfShots = GetNumRangedAttacks();
                    while (numberOfShots > 0)
                    {
                        if (dmUtilities.RangedAttack(this, rangedAttackTarget, theGame, null, null, ref numberOfShots) == ERangedAttackActionResult.target_died_attacks_remain)
                        {
                            SearchForTarget(theGame);
                            if (rangedAttackTarget == null)
                                break;
                        }
                    }

                    if (rangedAttackTarget != null)
                    {
                        if (rangedAttackTarget.Location.X > Location.X)
                            bFacingRight = true;
                        else if (rangedAttackTarget.Location.X < Location.X)
                            bFacingRight = false;
                    }

                    roundsUntilNextRangedAttack = dmUtilities.GetIntValue(rangedAttackRechargeString);
                }
                else if ((roundsUntilNextRangedAttack > 0) && (fTooCloseDistance <= 0) && (meleeAttacks != null && meleeAttacks.Count > 0))
                { goalLocation = rangedAttackTarget.Location; } // charge!
                else if ((hadLOS == false) && (goalLocation == Location))// find your target!
                {
                    goalLocation = rangedAttackTarget.Location;
                    if (fTooCloseDistance > 0)
                        fTooCloseDistance--;
                }

                // While reloading, a monster that has melee attacks and doesn't keep its distance
                // charges the target. Without sight, a monster standing on its goal walks toward
                // the target, and each such step lowers fTooCloseDistance by one. Monsters that
                // never move on their own skip the step.
                if (goalLocation.IsValid() == true && bNeverMoveUnlessToldToBySomeoneElse == false)
                {
                    PlotPathTowardGoalLocation(theGame);
                    StepTowardDesiredLocation(theGame);
                }
            }
            else
            {
                // Without a shot to take, the base action handles movement and melee.
                return base.TakeAction(theGame);
            }


            return true;
        }

        /// <summary>
        /// Decides if we should use an escape power to move away, or just stay where we are.
        /// This monster has an escape power and wants to use it.
        /// Should that escape power always be used, or sometimes not-used?
        /// </summary>
        /// <returns></returns>
        public virtual bool ShouldUseEscapePowerToEscape()
        {
            return true;
        }


        public override void StepTowardDesiredLocation(dmGame theGame)
        {
            // A desired location with no tile ends the step at once.
            WorldTile tileImMovingTowards = theGame.theCurrentLevel.GetTile(desiredLocation);
            if (tileImMovingTowards == null)
                return;

            // before moving, decide if someone in the tile you're moving to should be attacked.
            if (this.CanAttack() == true)
            {
                // Any non-friendly creature in the destination tile that isn't skipping turns is
                // attacked instead of moved into, and the first such creature ends the step.
                foreach (dmObject thing in tileImMovingTowards.CopyContainedObjects())
                {
                    if (thing is dmCreature == true)
                    {
                        // attack it and don't move into it.
                        dmCreature creatureToChop = thing as dmCreature;
                        if (IsFriendOf(creatureToChop.strMyAllegiance) == false)
                        {
                            if (creatureToChop.iTurnsToForceCreatureToSkipTurnForScripts == 0)
                            {
                                if (desiredLocation.X > Location.X)
                                    this.bFacingRight = true;
                                else if (desiredLocation.X < Location.X)
                                    this.bFacingRight = false;

                                // atr goes up by one per melee attack and is cleared at the end of
                                // the turn.
                                int atRound = GetScriptVar_Int("atr");
                                SetScriptVar_Int("atr", atRound + 1, dmScriptVar.EVarFlags_Action.action_clearatendofturn);

                                dmUtilities.MeleeAttack(this, creatureToChop, theGame, null); // go hit it. Don't try to move this turn.
                                if (creatureToChop.health <= 0)
                                    this.goalObject = null;

                                return;
                            }
                        }
                    }
                }
            }

            // The movement check comes after the attack, so monsters that can't move still hit
            // foes in the tile they aimed at.
            if (this.CanMove() == false)
                return;

            base.StepTowardDesiredLocation(theGame);
        }


        protected virtual bool IsTargetInAggroRangeConsideringAnchor(LocValue checkLocation)
        {

            // With bOnlyAggroInAnchorRange set, tiles more than iAnchorLeashRange from the anchor
            // are out of bounds; with range 5 a tile 6 away is ignored.
            if (bOnlyAggroInAnchorRange && checkLocation.FlatTileDistanceFrom(anchorLocation) > iAnchorLeashRange)
                return false;
            return true;
        }
        protected virtual void SearchForTarget(dmGame theGame)
        {


            // A taunted monster keeps its goal and only refreshes the goal tile. Monsters that
            // never move drop their goal, and stalkers without a goal take the hero.
            if (goalObject != null && GetScriptVar_Int("taunted") > 0)
            {
                goalLocation = goalObject.Location;
                return;
            }

            if (bNeverMoveUnlessToldToBySomeoneElse == true)
            {
                goalObject = null;
                return;
            }
            if (this.bStalkHero && goalObject == null)
            {
                goalObject = dmUtilities.theGame.dungeonMans;
                return;
            }


            // scan around for a target.
            dmCreature forceIfValid = goalObject as dmCreature;

            // the current goal may not be valid anymore.
            if (forceIfValid != null && (forceIfValid.health <= 0 || forceIfValid.bInvisible == true || forceIfValid.bOmaeWaMouShindeiru == true))
            {
                // The current goal is dropped when it is dead, invisible, flagged
                // bOmaeWaMouShindeiru, a decoy while this monster is immune, inanimate, of
                // negative threat, or outside the leash. The scan below can still pick it again.
                goalObject = null;
            }
            else if (forceIfValid != null && forceIfValid.ArchetypeName == "decoymans" && HasStatusEffect("decoymans_immunity"))
            {
                goalObject = null;
            }

            if (forceIfValid != null && forceIfValid.bInanimateObject == true)
                goalObject = null;

            if (forceIfValid != null && forceIfValid.bInvisible == true)
            {
                goalObject = null;
                if (goalObject == rangedAttackTarget)
                {
                    rangedAttackTarget = null;
                    goalLocation.Invalidate();
                }
            }

            if (forceIfValid != null && forceIfValid.iGeneratedThreat < 0)
                goalObject = null;

            if (goalObject != null && bOnlyAggroInAnchorRange && goalObject.Location.FlatTileDistanceFrom(anchorLocation) > iAnchorLeashRange)
                goalObject = null;

            // Every tile in the square of half-width iSenseRange around the monster is scanned,
            // except tiles outside the leash.
            int squareCheck = iSenseRange;
            int checkStartX = Location.X - squareCheck;
            int checkStartY = Location.Y - squareCheck;

            int closestEnemySkirmishDistance = Int32.MaxValue;
            int highestThreatSoFar = -1;

            WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);

            dmCreature goal = goalObject as dmCreature;
            for (int xCheck = checkStartX; xCheck <= (Location.X + squareCheck); xCheck++)
            {
                for (int yCheck = checkStartY; yCheck <= (Location.Y + squareCheck); yCheck++)
                {
                    WorldTile checkTile = theGame.theCurrentLevel.GetTile(xCheck, yCheck);

                    if (checkTile == null || IsTargetInAggroRangeConsideringAnchor(checkTile.Location) == false)
                        continue;
                    
                    int checkDistance = Location.FlatTileDistanceFrom(checkTile.Location);

                    foreach (dmObject thing in checkTile.ContainedObjects())
                    {
                        if (thing != this)
                        {
                            if (thing.ArchetypeName == "decoymans")
                            {
                                if (HasStatusEffect("decoymans_immunity"))
                                {
                                    continue;
                                }
                            }

                            dmCreature enemy = thing as dmCreature;
                            if (enemy != null)
                            {
                                if (enemy.bOmaeWaMouShindeiru == true)
                                    continue;

                                if (enemy.myAllegiance == null)
                                {
                                    theGame.AddStringToConsole("^1Warning: " + enemy.Name + " doesn't have any Allegiance.");
                                    continue;
                                }

                                // Only enemies count. Retired dungeonmans ignore inanimate ones,
                                // and every monster ignores creatures skipping turns for scripts.
                                if (IsEnemyOf(enemy.myAllegiance.ArchetypeName))
                                {
                                    if (this is dmRetiredDungeonmansMonster && enemy.bInanimateObject == true)
                                    {
                                        continue;
                                    }

                                    if (enemy.iTurnsToForceCreatureToSkipTurnForScripts > 0)
                                        continue;

                                    // invisible targets are usually ignored, depending on their sneak.
                                    if (enemy.bInvisible == true)
                                    {
                                        // An invisible enemy is noticed only when the roll is at
                                        // most 30 minus its Skills stat. For example, a stat
                                        // of 10 gives detection on 0–20 of 0–99, which is 21%. A
                                        // stat of 30 or more means it is never noticed.
                                        if ((dmUtilities.RandomInt() % 100) > (30 - enemy.currentStats[(int)CharacterStat.STAT_Skills]))
                                        {
                                            continue;
                                        }
                                        else if (enemy is dmHero)
                                        {
                                            theGame.AddStringToLog(Name + " thinks [he] heard something...", this);
                                        }
                                    }
                                    // && binds tighter than ||. A hero counts when this monster's
                                    // tile is in the hero's sight, and any enemy counts with line
                                    // of sight to its tile.
                                    if (enemy is dmHero && myTile.bHasHeroLOS || theGame.theCurrentLevel.LineOfSightBetween(myTile, theGame.theCurrentLevel.GetTile(xCheck, yCheck)))
                                    {
                                        {

                                            // The highest iGeneratedThreat wins, with inanimate
                                            // creatures scored 0, and ties go to the nearer
                                            // creature. An animate goal is never replaced by an
                                            // inanimate one. Of two threat 3 enemies at distances
                                            // 4 and 2, the one at 2 wins, and a threat 5 enemy at
                                            // distance 9 beats both.
                                            int iThreadScore = enemy.iGeneratedThreat;
                                            if (enemy.bInanimateObject == true)
                                                iThreadScore = 0;

                                            bool setNewGoalObject = false;
                                            if (iThreadScore > highestThreatSoFar)
                                            {
                                                setNewGoalObject = true;
                                            }
                                            else if (iThreadScore == highestThreatSoFar && checkDistance < closestEnemySkirmishDistance)
                                            {
                                                setNewGoalObject = true;
                                            }

                                            if (goal != null && goal.bInanimateObject == false && enemy.bInanimateObject == true)
                                                setNewGoalObject = false;

                                            if (setNewGoalObject == true)
                                            {
                                                goalObject = enemy;
                                                goal = enemy; // for evaluating future candidates.
                                                // The new goal also becomes the ranged target when
                                                // it is animate and within rangedAttackRange.
                                                if (checkDistance <= this.rangedAttackRange && goal.bInanimateObject == false)
                                                    rangedAttackTarget = goal;
                                                closestEnemySkirmishDistance = checkDistance;
                                                highestThreatSoFar = iThreadScore;
                                            }

                                            // Seeing the hero during the scan runs OnSeeHero,
                                            // which barks at most once.
                                            if (thing is dmHero == true)
                                                OnSeeHero(theGame);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A goal within 8 tiles is marked as targeted by this monster. An inanimate goal
            // beyond the anchor actor's leash is dropped, and the monster goes back to staying
            // near its anchor.
            if (goal != null)
            {
                if (Location.FlatTileDistanceFrom(goal.Location) <= 8)
                {
                    if (goal.bInanimateObject && anchorActor != null && iAnchorLeashRange > 0 && goal.Location.FlatTileDistanceFrom(anchorActor.Location) > iAnchorLeashRange)
                    {
                        goalObject = null;
                        UpdateStayNearAnchor(theGame);
                    }
                    else
                    {
                        goal.lastCreatureToTargetMe = this;
                    }
                    return;
                }
            }

            // Otherwise, a goal tile on the tile of a hero who is an enemy still marks this
            // monster as the hero's last attacker.
            if (goalLocation.IsValid() && goalLocation == theGame.dungeonMans.Location && theGame.dungeonMans.IsEnemyOf(strMyAllegiance))
                theGame.dungeonMans.lastCreatureToTargetMe = this;
        } // end search


        public override void PromoteToOmegaChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel, dmDungeonLevel theLevel)
        {
            base.PromoteToOmegaChampion(theGame, bGenerateName, iSetChampLevel, theLevel);
            // Omega champions reuse the boss death sequence through this flag.
            bShouldDoSongAndDanceOnDeathEvenIfNotBoss = true;
        }

        public override void Died(dmActor killer)
        {
            // Runs once: a monster already dead or being consumed returns at once. During a
            // suspended death the base Died still runs, but none of the drops, quests or boss
            // bookkeeping below do.
            if (this.bDead == true)
                return;

            if (this.objectConsumingMe != null)
                return;

            base.Died(killer);

            if (this.bInSuspendedDeathCinemaState == true)
                return;

            // A positive iBossTreasureRank adds DropSpecialTreasure on top of the normal loot.
            if (iBossTreasureRank > 0)
                DropSpecialTreasure();

            // The hero's kill quests count this death; an item quest hands back its item to drop.
            dmTreasure questTreasure = dmGazetteer.UpdateQuestsBasedOnDeathOf(this);
            if (questTreasure != null)
                dmUtilities.theGame.theCurrentLevel.AddObjectToTile(questTreasure, Location.X, Location.Y);


            // Monsters that are neither bosses nor no-drop can return as a champion of the same
            // archetype and level, with the modifier as the percent chance (10 means a roll of 1
            // to 10). The champion gives no drops or XP and starts with 0 AP.
            if (this.bIsBossMonster == false && this.bNoDropNoXP == false && dmPay2Lose.GetModifier(EPay2LoseModifiers.monspecial_return_as_champ) >= dmUtilities.RollDice("1d100"))
            {
                dmMonster new_enemy = dmUtilities.theGame.SpawnActorFromArchetype(this.ArchetypeName) as dmMonster;
                new_enemy.PromoteToChampion(dmUtilities.theGame, true, this.iLevel, dmUtilities.theGame.theCurrentLevel as dmDungeonLevel);
                new_enemy.bNoDropNoXP = true;
                
                new_enemy.iCurrentAP = 0;
                dmUtilities.theGame.theCurrentLevel.AddObjectToTile(new_enemy, Location.X, Location.Y);


                dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("power_up_emitter");
                emitter.Location = this.Location; emitter.ModifyVFXColors(Color.Red, Color.Red);

                dmAudio.PlayFX("counter_attack", 0);
                new_enemy.JuggleMe(6, true);
                dmUtilities.theGame.DelayNextPhaseForSeconds(0.5f);
                Vector2 top = (Vector2)Location;
                top.Y -= 20; top.X += 0.5f;
                Vector2 bottom = (Vector2)Location;
                bottom.Y += 0.5f; bottom.X += 0.5f;
                var beam = dmUtilities.theGame.theRenderer.CreateVFXBeam(top, bottom, 1.5f, 80, Color.Gold);
                beam.fadeUpStart = 0.1f; beam.fadeUpEnd = 0.3f; beam.fadeAfter = 1;
                beam.UpdateVertexColors();
                dmUtilities.theGame.AddStringToLog("^3" + this.Name + "^7 returns from death as ^1Champion " + new_enemy.Name + "!^7");
            }

            // Death thorns run a power script found by name through reflection on a new
            // dmSpecialPower. This monster is the caster and its tile is passed as both locations.
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.monspecial_death_thorns) >= dmUtilities.RollDice("1d100"))
            {
                dmSpecialPower power = new dmSpecialPower();
                power.GetType().GetMethod("dmscript_p2l_monster_explode_on_death").Invoke(power, new object[] { this, this.Location, this.Location });
            }

            dmDungeonLevel theLevel = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;
            if (theLevel != null)
            {
                // Boss deaths lower the hero's engaged-boss count. Outside the infinite dungeon
                // the gazetteer entry is marked cleared and the boss's name and archetype are
                // emptied. A save is requested for after the update, and the level's OnBossKilled
                // runs.
                if (this.bIsBossMonster == true)
                {
                    var g = dmUtilities.theGame;
                    g.dungeonMans.engagedWithBosses--;
                    if (theLevel.myGDE != null && !dmFiniteDungeon.bInfiniteDungeonMode)
                    {
                        theLevel.myGDE.status = LocationStatus.cleared;
                        theLevel.myGDE.bBossDefeated = true;
                        theLevel.myGDE.bAreaCleared = true; // make it easy for custom map savers to know that the map was finished.
                        
                        theLevel.myGDE.ClearDefeatedDungeonmens();
                        theLevel.myGDE.strArchetypeOfDungeonBoss = "";
                        theLevel.myGDE.strNameOfDungeonBoss = "";
                    }

                    g.bSaveGameDataAfterUpdate = true; // try to serialize after this update is fully over.
                    theLevel.OnBossKilled(this);

                }
            }
            
            if (this.bClearAllMonstersWhenIDie == true )
            {
                // Removes every monster of this monster's allegiance.
                dmUtilities.RemoveAllMonstersOfThisAllegiance(strMyAllegiance);
            }

        }
        public override void RecalculateStats()
        {
            // set defaults for monsters first.
            baseStats[(int)CharacterStat.STAT_Stremf] = 0;
            // Monsters don't call the base recalculation. Four base stats are fixed to 0, 0, 12
            // and 16 before the combat stats are cached.
            baseStats[(int)CharacterStat.STAT_Skills] = 0;
            baseStats[(int)CharacterStat.STAT_Science] = 12;
            baseStats[(int)CharacterStat.STAT_Cyriro] = 16;

            RecalculateAndCacheCombatStats(); // do this before we handle equipment bonuses.
        }

        public override int CalculateCombatDamage(DamageData dd, dmActor attacker, int iAttackerDefeatArmor, ref int iAbsorbedDamage, ref int iReducedDamage)
        {
            // After the base mitigation, each matching modifier adds its multiplier times the raw
            // incoming amount, and the result can't go below 0. With 20 raw damage reduced to 15,
            // a resist of -0.5 gives 15 - 10 = 5 and a weakness of 0.5 gives 25. Matching
            // modifiers all apply.
            int damageAfterCalculations = base.CalculateCombatDamage(dd, attacker, iAttackerDefeatArmor, ref iAbsorbedDamage, ref iReducedDamage);

            foreach (dmDamageModifier res in weaknessesAndResists)
            {
                if (((res.damageTypeFlag & dd.typeOfDamage) != 0))
                {
                    damageAfterCalculations += (int)(res.fDamageMultiplier * dd.iAmountOfDamage); // negative multipliers reduce damage
                }
            }

            if (damageAfterCalculations < 0)
                damageAfterCalculations = 0;

            return damageAfterCalculations;
        }

        public override void DamagedBy(dmActor attacker)
        {
            // Taunted monsters keep their current target. Otherwise the attacker becomes the goal
            // if there is none, and friendly creatures nearby that have no goal take the attacker
            // as well.
            if (GetScriptVar_Int("taunted") > 0)
                return;

            if (goalObject == null)
                goalObject = attacker; // we want to chase and destroy this thing.

            // nearby friends who have no target go after the attacker too.
            int squareCheck = iSenseRange;
            int checkStartX = Location.X - squareCheck;
            int checkStartY = Location.Y - squareCheck;
            for (int xCheck = checkStartX; xCheck < checkStartX + (iSenseRange * 2); xCheck++)
            {
                for (int yCheck = checkStartY; yCheck < checkStartY + (iSenseRange * 2); yCheck++)
                {
                    WorldTile checkTile = dmUtilities.theGame.theCurrentLevel.GetTile(xCheck, yCheck);
                    if (checkTile != null)
                        foreach (dmActor thing in checkTile.ContainedObjects())
                        {
                            if (thing != this && thing is dmCreature == true)
                            {
                                dmCreature friend = (dmCreature)thing;

                                if (IsFriendOf(friend.strMyAllegiance) == true)
                                {
                                    if (friend.goalObject == null)
                                        friend.goalObject = attacker;
                                }
                            }
                        }
                }
            }
        }

        public override void GetBasicHitScore(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit)
        {
            // One hit bonus serves melee, ranged and spell attacks alike.
            iMeleeHit = this.iHitBonus;
            iRangedHit = this.iHitBonus;
            iSpellHit = this.iHitBonus;
        }

        public override int GetRangedAttackRange()
        {
            return rangedAttackRange;
        }

        public override int GetRangedHitBonus(dmWeapon weapon)
        {
            // Natural ranged hit is 80 + 5 per level, so 100 at level 4; the weapon argument is
            // ignored.
            return 80 + (5*this.iLevel);
        }

        public override int GetBaseParryValue()
        {
            return iParryValue;
        }

        public override int GetBaseBlockValue()
        {
            return iBlockValue;
        }

        public override int GetBaseDodgeValue()
        {
            return iDodgeValue;
        }

        protected override int GetBaseArmorValue()
        {
            return iArmorValue;
        }

        protected override int GetBaseCritChance()
        {
            return (iLevel / 3) + 2; // level 30 monsters have 2+10%.
        }

        public override List<DamageData> GetNaturalMeleeAttacks(bool bCriticalHit)
        {
            // Critical hits use each attack's maximum damage; other hits use its modified roll.
            // The [level] placeholder in the added damage is replaced and stored back on the
            // modifier, so later calls find the number already filled in.
            List<DamageData> damageOfAttacks = new List<DamageData>();
            if (bCriticalHit == true)
            {
                foreach (dmDamageModifier dm in meleeAttacks)
                {
                    if (dm.strAddedDamage != null)
                        dm.strAddedDamage = dm.strAddedDamage.Replace("[level]", this.iLevel.ToString());
                    damageOfAttacks.Add(dm.GetMaxDamage(0));
                }
            }
            else
            {
                foreach (dmDamageModifier dm in meleeAttacks)
                {
                    if (dm.strAddedDamage != null)
                        dm.strAddedDamage = dm.strAddedDamage.Replace("[level]", this.iLevel.ToString());
                    damageOfAttacks.Add(dm.GetModifiedDamage(0, DamageTypes.DMG_NULL));
                }
            }

            return damageOfAttacks;
        }

        public override bool IsThisWeaponRanged(dmWeapon attackWeapon, List<DamageData> allDamages)
        {
            // callers may pass a null weapon; then judge by the damage types.
            if (attackWeapon == null && allDamages != null)
            {
                // With no weapon, any damage entry carrying the DMG_RANGED flag marks the attack
                // as ranged.
                foreach (var dd in allDamages)
                {
                    if ((dd.typeOfDamage & DamageTypes.DMG_RANGED) != 0)
                        return true;
                }
                return false;
            }
            return base.IsThisWeaponRanged(attackWeapon, allDamages);
        }


        public override List<DamageData> GetNaturalRangedAttacks(bool bCriticalHit)
        {
            // Works like the melee version for ranged attacks, including the stored [level]
            // substitution.
            List<DamageData> damageOfAttacks = new List<DamageData>();
            if (bCriticalHit == true)
            {
                foreach (dmDamageModifier dm in rangedAttacks)
                {
                    if (dm.strAddedDamage != null)
                        dm.strAddedDamage = dm.strAddedDamage.Replace("[level]", this.iLevel.ToString());
                    damageOfAttacks.Add(dm.GetMaxDamage(0));
                }
            }
            else
            {
                foreach (dmDamageModifier dm in rangedAttacks)
                {
                    if (dm.strAddedDamage != null)
                        dm.strAddedDamage = dm.strAddedDamage.Replace("[level]", this.iLevel.ToString());
                    damageOfAttacks.Add(dm.GetModifiedDamage(0, DamageTypes.DMG_NULL));
                }
            }

            return damageOfAttacks;
        }

        public override void PromoteToChampion(dmGame theGame, bool bGenerateName, int iChampLevel, dmDungeonLevel theLevel)
        {
            // With the nurphe modifier on, a first promotion (tier 0 only) also places one bat
            // near the monster, and that bat gives no drops or XP.
            if (iChampionTier == 0 && dmPay2Lose.GetModifier(EPay2LoseModifiers.champ_add_nurphe) > 0 && theLevel != null)
            {
                WorldTile tile = theLevel.GetTile(Location);
                if (tile != null)
                {
                    var specificEncounter = dmUtilities.PlaceSpecifcEncounterInArea("one_nurphe_bat", tile, 3, 3, theLevel, new LocValue(0, 0));
                    if (specificEncounter != null && specificEncounter.Count > 0)
                        specificEncounter[0].bNoDropNoXP = true;
                }
            }
            // A level of 0 or less keeps the current level. Monsters set to scale get their stats
            // adjusted for it.
            if (iChampLevel <= 0)
                iChampLevel = iLevel;

            iLevel = iChampLevel;
            if (this.bShouldScale)
                dmUtilities.AdjustMonsterStatsForLevel(this, iChampLevel);

            // The table index is level - 1, clamped to 0..12. Each champion stat is raised to the
            // table value but never lowered.
            int defLevelPos = iChampLevel - 1;
            defLevelPos = Math.Min(defLevelPos, 12);

            if (defLevelPos < 0)
                defLevelPos = 0;

            int oldMaxHealth = maxHealth; // for calculating new health.
            iArmorValue = Math.Max(iArmorValue, dmUtilities.champion_armorAtLevel[defLevelPos]);
            iHitBonus = Math.Max(iHitBonus, dmUtilities.champion_hitAtLevel[defLevelPos]);
            maxHealth = Math.Max(maxHealth, dmUtilities.champion_maxHealthAtLevel[defLevelPos]);
            iDodgeValue = Math.Max(iDodgeValue, dmUtilities.champion_dodgeAtLevel[defLevelPos]);

            int p2l_percent = dmPay2Lose.GetModifier(EPay2LoseModifiers.champ_max_health);
            if (p2l_percent > 0)
                maxHealth += (int)(maxHealth * (p2l_percent / (float)100));

            // Current health grows by the max health gained, so damage taken is kept: 30 of 50,
            // with max health rising to 80, becomes 60.
            if (this.health != -666) // corpses do not animate
                this.health = this.health + (maxHealth - oldMaxHealth); // heal the added health.

            // increase the damage dealt by this monster.
            float damageIncrease = 0.1f;
            // Damage multipliers rise by level: below 4 +0.35, 4 to 6 +0.5, 7 to 9 +0.6, and 10
            // and up +0.7. The increase is added to every natural melee and ranged attack before
            // the base promotion runs.
            if (this.iLevel < 4)
                damageIncrease = 0.35f;
            else if (this.iLevel < 7)
                damageIncrease = 0.5f; // + 50% damage
            else if (this.iLevel < 10)
                damageIncrease = 0.6f; // + 60% damage
            else
                damageIncrease = 0.7f; // + 70% damage

            foreach (dmDamageModifier melee in meleeAttacks)
            {
                melee.fDamageMultiplier += damageIncrease;
            }
            foreach (dmDamageModifier ranged in rangedAttacks)
            {
                ranged.fDamageMultiplier += damageIncrease;
            }

            base.PromoteToChampion(theGame, bGenerateName, iChampLevel, theLevel);
        }




        public override void LoadUpSpecialPowers(dmGame theGame)
        {
            // Powers granted by each perk are added after the base class loads the monster's own
            // powers.
            base.LoadUpSpecialPowers(theGame);
            foreach (dmPerk perk in GetPerks())
            {
                foreach (string power_name in perk.strGrantedPowers)
                {
                    var perk_power = theGame.GetNewGenerationDataArchetype(power_name);
                    specialPowers.Add(perk_power as dmSpecialPower);
                }
            }
        }

        public override void PostCreateCleanup()
        {
            // Monsters with AP gain start with at least 100 AP: a gain of 120 starts at 120 and a
            // gain of 50 at 100.
            base.PostCreateCleanup();

            if (this.baseAPGainPerTurn > 0)
                iCurrentAP = Math.Max(100, baseAPGainPerTurn);

            dmGame theGame = dmUtilities.theGame;

            if (theGame.theCurrentLevel == null)
                return;

            // Infinite dungeon floors set threat and unleashed rank directly. Elsewhere only
            // bShouldScale monsters scale, to the threat from tile (0,0), or to the hero's level
            // when they are the hero's allies. Every branch then runs P2LScaleStats with the
            // creation extras.
            if (dmFiniteDungeon.bInfiniteDungeonMode)
            {
                dmFiniteDungeon.GetThreatAndUnleashedRankForCurrentFloor(out int base_threat, out int unleash_rank);
                ScaleMonsterForFiniteDungeon(base_threat, unleash_rank);
                {
                    P2LScaleStats(true);
                }
                return;
            }

            if (!bShouldScale)
            {
                P2LScaleStats(true);
                return; // no scaling it.
            }

            int threatLevel = theGame.theCurrentLevel.DetermineThreatFromLocation(0, 0);
            if (theGame.dungeonMans != null && IsFriendOf(theGame.dungeonMans.strMyAllegiance))
                threatLevel = theGame.dungeonMans.iLevel; // allies are the same level as we are.
            ScaleMonsterToThreatLevel(threatLevel);
            P2LScaleStats(true);
        }
        public override void P2LScaleStats(bool bDuringCreate = false)
        {

            // Monsters with an allegiance that aren't enemies of the dungeonmans side are skipped,
            // while one with no allegiance yet is processed. The damage perks stack by rank: base,
            // then champions, tier 2 and up, bosses and warlord archetypes each add their own
            // pair.
            if (strMyAllegiance != null && IsEnemyOf("allegiance_dungeonmans") == false)
                return;

            ApplyP2LMod_DamageDealt(EPay2LoseModifiers.base_mon_damage_done, "p2l_mon_damage_done");
            ApplyP2LMod_DamageTaken(EPay2LoseModifiers.base_mon_damage_taken, "p2l_mon_damage_taken");

            if (iChampionTier > 0)
            {
                ApplyP2LMod_DamageDealt(EPay2LoseModifiers.champ_damage_done, "p2l_champ_damage_done");
                ApplyP2LMod_DamageTaken(EPay2LoseModifiers.champ_damage_taken, "p2l_champ_damage_taken");
            }
            if (iChampionTier > 1)
            {
                ApplyP2LMod_DamageDealt(EPay2LoseModifiers.ak_damage_done, "p2l_king_damage_done");
                ApplyP2LMod_DamageTaken(EPay2LoseModifiers.ak_damage_taken, "p2l_king_damage_taken");
            }
            if (bIsBossMonster)
            {
                ApplyP2LMod_DamageDealt(EPay2LoseModifiers.boss_damage_done, "p2l_boss_damage_done");
                ApplyP2LMod_DamageTaken(EPay2LoseModifiers.boss_damage_taken, "p2l_boss_damage_taken");
            }
            if (ArchetypeName != null && ArchetypeName.Contains("warlord"))
            {
                ApplyP2LMod_DamageDealt(EPay2LoseModifiers.warlord_damage_done, "p2l_warlord_damage_done");
                ApplyP2LMod_DamageTaken(EPay2LoseModifiers.warlord_damage_taken, "p2l_warlord_damage_taken");
            }

            // Extras applied only at creation: a health percent, then random perks, each with the
            // modifier as the percent chance (d100 at or below it). The bees perk lands only on
            // bee monsters.
            if (bDuringCreate)
            {
                int perc = dmPay2Lose.GetModifier(EPay2LoseModifiers.base_mon_health);
                if (perc > 0)
                {
                    maxHealth += (int)(maxHealth * (perc / (float)100));
                    health = maxHealth;
                }

                if (dmPay2Lose.modifiers[(int)EPay2LoseModifiers.random_bees] >= dmUtilities.RollDice("1d100"))
                {
                    if (this.monsterKnowledgeType == MonsterKnowledgeEnum.bees)
                    {
                        fForcedGlowEffectScale = 0.1f;

                        dmPerk new_add = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype("p2l_invincible");
                        AssignPerk(new_add);
                    }
                }

                if (dmPay2Lose.modifiers[(int)EPay2LoseModifiers.random_twicemonster] >= dmUtilities.RollDice("1d100"))
                {
                    dmPerk new_add = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype("p2l_monster_attack_twice");
                    AssignPerk(new_add);
                }

                if (dmPay2Lose.modifiers[(int)EPay2LoseModifiers.blink_towards_goal] >= dmUtilities.RollDice("1d100"))
                {
                    dmPerk new_blink = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype("p2l_blink_towards_goal");
                    AssignPerk(new_blink);
                }

                if (dmPay2Lose.modifiers[(int)EPay2LoseModifiers.monster_attack_bleed] >= dmUtilities.RollDice("1d100"))
                {
                    dmPerk new_bleed = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype("p2l_monster_attack_bleed");
                    AssignPerk(new_bleed);
                }

                if (dmPay2Lose.modifiers[(int)EPay2LoseModifiers.monster_can_nurphe] >= dmUtilities.RollDice("1d100"))
                {
                    dmPerk new_nurpheable = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype("p2l_monster_can_nurphe");
                    AssignPerk(new_nurpheable);
                }
            }


            // Stats are recalculated once at the end, after all perks have been added or removed.
            RecalculateBecauseOfPerkChange();
        }
        private void ApplyP2LMod_DamageTaken(EPay2LoseModifiers mod, string strPerkName)
        {
            // The percent becomes a negative multiplier, so 25 gives -0.25. An existing p2l
            // damage_taken perk with a lower multiplier, such as -0.4, is stronger and leaves
            // things unchanged. Weaker perks with other names are removed before the new one is
            // assigned.
            int perc = dmPay2Lose.GetModifier(mod);
            if (perc > 0)
            {
                float newFloat = (perc / (float)100) * (-1.0f);
                // only one damage taken perk stays active: keep a stronger one, remove weaker ones.
                var vals = new List<dmPerk>();
                dmUtilities.AddAllItemsFrom(vals, GetPerks());
                if (vals != null)
                {
                    for (int i = 0; i < vals.Count; i++)
                    {
                        var v = vals[i];
                        if (v.ArchetypeName.Contains("_damage_taken") && v.ArchetypeName.Contains("p2l") && v.DamageTakenFlatResists != null && v.DamageTakenFlatResists.Count > 0)
                        {
                            if (v.DamageTakenFlatResists[0].fDamageMultiplier < newFloat)  // an existing stronger one wins.
                                return;
                            else if (v.ArchetypeName != strPerkName)
                            {
                                RemovePerk(v);
                            }
                        }
                    }
                }

                // The multiplier is written onto the perk object from GetGameSystemDataArchetype
                // before it is assigned.
                dmPerk how = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype(strPerkName);
                how.DamageTakenFlatResists[0].fDamageMultiplier = newFloat;
                AssignPerk(how);

            }
        }
        private void ApplyP2LMod_DamageDealt(EPay2LoseModifiers mod, string strPerkName)
        {
            // Damage dealt perks are not de-duplicated. The multiplier is percent ÷ 100, so 30
            // sets 0.3.
            int perc = dmPay2Lose.GetModifier(mod);
            if (perc > 0)
            {
                dmPerk how = (dmPerk)dmUtilities.theGame.GetGameSystemDataArchetype(strPerkName);
                how.DamageDealtModifiers[0].fDamageMultiplier = ((float)perc / (float)100);
                AssignPerk(how);

            }
        }

        public virtual void ScaleMonsterToThreatLevel(int iThreatLevel, bool bForceScaling = false)
        {
            // Unforced calls need bShouldScale and clamp the threat into
            // iLevelScaleMin..iLevelScaleMax, with the minimum skipped in infinite dungeon mode;
            // threat 2 with a minimum of 4 becomes 4. Forced calls skip the clamp and set
            // bScaledByAdventureMap, which is saved and makes PostLoadCleanup scale the monster
            // again.
            if (bShouldScale == false && bForceScaling == false)
                return;


            if (!bForceScaling)
            {
                if (iThreatLevel < iLevelScaleMin && !dmFiniteDungeon.bInfiniteDungeonMode)
                    iThreatLevel = iLevelScaleMin;
                else if (iThreatLevel > iLevelScaleMax)
                    iThreatLevel = iLevelScaleMax;
            }
            else
                bScaledByAdventureMap = true;


            dmUtilities.AdjustMonsterStatsForLevel(this, iThreatLevel);
        }

        public void ScaleMonsterForFiniteDungeon(int iThreatLevel, int iUnleashedRank)
        {
            // Stats are first set for the threat. An unleashed rank then replaces the damage part
            // of the first melee and first ranged attack, keeping the first comma token and
            // appending fScale_AdjustDamage written in the invariant culture, so the decimal
            // separator is always a dot.
            dmUtilities.AdjustMonsterStatsForLevel(this, iThreatLevel);

            // per unleashed rank
            if (iUnleashedRank > 0)
            {

                // replace the damage of the first melee and ranged attack
                if (meleeAttacks.Count > 0)
                {
                    var m = meleeAttacks[0];
                    string[] tokens = m.WriteAsDataString().Split(',');
                    meleeAttacks[0] = new dmDamageModifier(tokens[0] + ',' + dmUtilities.UnleashMonsterDamage(iUnleashedRank, false) + ',' + fScale_AdjustDamage.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                if (rangedAttacks.Count > 0)
                {
                    var m = rangedAttacks[0];
                    string[] tokens = m.WriteAsDataString().Split(',');
                    rangedAttacks[0] = new dmDamageModifier(tokens[0] + ',' + dmUtilities.UnleashMonsterDamage(iUnleashedRank, true) + ',' + fScale_AdjustDamage.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                // flat health increase
                int addedHealth = dmUtilities.RollDice(dmUtilities.GenerateUnleashedDamageString(iUnleashedRank, ItemInformation.II_2H), WeightDamageRoll.avg_roll);
                // An averaged unleashed damage roll times 8 is added to max health, then
                // fScale_AdjustHealth as a fraction, then a random spread of 98% to 102%. 100 max
                // health with a roll of 5 gives 140, then 210 with an adjust of 0.5, ending
                // between 205 and 213.
                maxHealth += addedHealth * 8;
                maxHealth += (int)(maxHealth * fScale_AdjustHealth);

                // roll for an extra bit of health
                maxHealth = (int)(maxHealth * 0.98f) + (int)((double)maxHealth * dmUtilities.RandomDouble() * 0.04);

                // Health is refilled to the new max health.
                health = maxHealth; // reset health for starting fights.

                SetUnleashedRank(iUnleashedRank);

            }
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // Saved champions are promoted again to rebuild their stats, without a new name: tier
            // 1 at max(level, threat), tier 2 one above that, tier 3 three above. A level 7 tier 2
            // champion on threat 9 comes back at level 10.
            P2LScaleStats(false);
            if (iChampionTier == 1)
            {
                var level = theGame.theCurrentLevel;
                int tempLevel = iLevel;

                if (level != null)
                    tempLevel = Math.Max(iLevel, level.DetermineThreatFromLocation(0, 0));

                PromoteToChampion(theGame, false, tempLevel, null);
            }
            else if (iChampionTier == 2)
            {
                var level = theGame.theCurrentLevel;
                int tempLevel = iLevel;

                if (level != null)
                    tempLevel = Math.Max(iLevel, level.DetermineThreatFromLocation(0, 0)) + 1;

                PromoteToUltraChampion(theGame, false, tempLevel, null);
            }
            else if (iChampionTier == 3)
            {
                var level = theGame.theCurrentLevel;
                int tempLevel = iLevel;

                if (level != null)
                    tempLevel = Math.Max(iLevel, level.DetermineThreatFromLocation(0, 0)) + 3;

                PromoteToOmegaChampion(theGame, false, tempLevel, null);
            }

            // Monsters scaled by force are scaled back to their saved level, keeping their current
            // health.
            if (bScaledByAdventureMap == true)
            {
                int oldHealth = health;
                ScaleMonsterToThreatLevel(iLevel, true); // get back to this threat level.
                health = oldHealth;
            }


            base.PostLoadCleanup(theGame);
        }

        public override bool ShouldReactToKillingHero(dmHero victim)
        {
            // Overseer monsters don't react to killing the hero.
            if (dmUtilities.IsOverseerMonster(this))
                return false;

            return true;
        }

        public override float GetScienceDefenseDuration()
        {
            // Monsters have no science duration or effect modifiers; all four getters return 0.
            return 0;
        }

        public override float GetScienceOffenseDuration()
        {
            return 0;
        }

        public override float GetScienceEffectIncrease()
        {
            return 0;
        }

        public override float GetScienceEffectDecrease()
        {
            return 0;
        }
        public override void GetElementDataForBoltOfCyriroStyleAttacks(out DamageTypes boltDamageType)
        {
            // The monster_bolt_of_cyriro script var picks the bolt's element; without it the
            // element is fire.
            string element = GetScriptVar("monster_bolt_of_cyriro");

            if (!string.IsNullOrEmpty(element))
            {
                boltDamageType = dmUtilities.ParseStringForDamageType(element);
            }
            else
            {
                boltDamageType = DamageTypes.DMG_FIRE;
            }
        }

        public override void GetElementDataForBoltOfCyriroStyleAttacks(out DamageTypes boltDamageType, out string strParticleForBOF)
        {
            // Makes the same choice and also looks up the particle; the sound out value is thrown
            // away. Without the script var, fire and a fixed fire particle are used.
            string element = GetScriptVar("monster_bolt_of_cyriro");

            if (!string.IsNullOrEmpty(element))
            {
                boltDamageType = dmUtilities.ParseStringForDamageType(element);

                string soundTest = ""; // throwaway
                dmUtilities.GetParticleAndSoundForBoltOfCyriro(boltDamageType, out strParticleForBOF, out soundTest);
            }
            else
            {
                strParticleForBOF = "particle_bolt_of_cyriro_fire";
                boltDamageType = DamageTypes.DMG_FIRE;
            }
        }

        protected void CheckMaxHealthVsPlayer(int defaultHealth, int checkMaxHealth)
        {
            // Only adjusts a monster still at the given default health: max health becomes the
            // larger of the two values and health refills. A default of 50 with a check of 80
            // gives 80 of 80, while a monster at 49 is left alone.
            if (this.health == defaultHealth && (dmUtilities.theGame.dungeonMans != null))
            {
                this.maxHealth = Math.Max(checkMaxHealth, defaultHealth);
                this.health = this.maxHealth;
            }
        }
    }
}
