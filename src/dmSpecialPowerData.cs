/*
 * Holds the power data types and the in-code power scripts. Enums give the friendly-fire choice,
 * the tile-targeting bit flags and one extra weapon flag, and WingCommanderShockwave is a ground
 * wave that moves one tile each time DoUpdate is called. The partial dmSpecialPower keeps a
 * power's definition data, its per-use state, and script methods with the dmscript_ signature.
 * Item powers run ExecuteSpecialPowerOnItem, then a script looked up by name through reflection,
 * then FinishPowerUsedOnItem, which reads bScriptSucceeded to decide whether to charge. The
 * ghost-horse helpers share storedTileIDs and iStoredValues: CollectChargeTilesInStoredTileIDs
 * fills them before the charge or trample methods read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    // "powershouldtarget" in the def; unset means enemies only.
    public enum PowerFriendlyFireType
    {
        no_friendly_fire,
        only_target_friendlies,
        target_anyone,

        /// <summary>
        /// These aliases share the value 0 with no_friendly_fire, so a def that names any of the
        /// three gets the same behaviour as leaving the key unset.
        /// </summary>
        enemies_only = no_friendly_fire,
        only_target_foes = no_friendly_fire
    }

    // Set by name with "targettile" keys. ensure_occupied counts only with no target actor;
    // ensure_hopDestination turns on target hopping.
    [Flags]
    public enum PowerTargetingRequirements
    {
        /// <summary>
        /// Each value is a separate bit so they can be combined. For example, ensure_empty |
        /// ensure_explored is 3, stored as a plain int in tileTargetFlags.
        /// </summary>
        none = 0,
        ensure_empty = 1,
        ensure_explored = 2,
        ensure_occupied = 4,
        ensure_hopDestination = 8
    }

    // Weapon flags that have no name in ItemInformation.
    [Flags]
    public enum dmItemSubType : ulong
    {
        /// <summary>
        /// The ulong base lets this bit be combined and compared with the ulong requiredWeapon and
        /// requiredArmor masks.
        /// </summary>
        WPN_DUAL = 4096
    }

    // A ground wave sent by the wing commander, one tile per DoUpdate.
    public class WingCommanderShockwave
    {
        /// <summary>
        /// The tile the wave is on now; each DoUpdate moves it one neighbour in moveDirection.
        /// </summary>
        public LocValue location;
        public CompassDirection moveDirection;
        public bool bDestroyWalls;
        public string emitterOnExplosion;
        public List<DamageData> damageToApplyToVictims;
        /// <summary>
        /// Once true, DoUpdate returns at once, so a finished wave can be left in a list and
        /// updated harmlessly.
        /// </summary>
        public bool bAllDone;

        /// <summary>
        /// Example: a wave at (5,5) moving east looks at (6,5). It stops for good at the map edge,
        /// on a clipped tile, or at a wall when bDestroyWalls is false. Otherwise it moves there,
        /// plays its emitter and hits the creatures on that tile.
        /// </summary>
        public void DoUpdate()
        {
            if (bAllDone)
            {
                return;
            }
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            // With no current level the neighbour is null, so the wave simply ends.
            WorldTile nextTile = (theLevel != null) ? theLevel.GetTileNeighbor(location, moveDirection) : null;
            if (nextTile == null || nextTile.bClipped)
            {
                bAllDone = true;
                return;
            }
            if (nextTile.IsWall())
            {
                if (!bDestroyWalls)
                {
                    bAllDone = true;
                    return;
                }
                // The wall is queued to become floor with zero delay, and the wave still moves
                // onto that tile during this update.
                theGame.PrepareDelayedTileChangeEvent(nextTile.Location, TerrainType.TT_FLOOR, 0f, null, "break_wall");
            }
            location = nextTile.Location;

            if (!string.IsNullOrEmpty(emitterOnExplosion))
            {
                dmEmitter boom = theGame.SpawnEmitterFromArchetype(emitterOnExplosion);
                boom.Location = location;
            }
            // A null damage list gives a wave that only travels and plays emitters, with no hits
            // or juggling.
            if (damageToApplyToVictims == null)
            {
                return;
            }
            foreach (dmObject obj in nextTile.CopyContainedObjects())
            {
                dmCreature victim = obj as dmCreature;
                // Dead and inanimate objects are passed over, so props on the tile take no damage.
                if (victim == null || victim.bDead || victim.bInanimateObject)
                {
                    continue;
                }
                foreach (DamageData damage in damageToApplyToVictims)
                {
                    // Each entry in the list is applied in turn with no source attacker, so two
                    // entries mean two separate hits. A new DamageData is built for each hit from
                    // the entry's amount and type.
                    victim.TakeDamage(new DamageData(damage.iAmountOfDamage, damage.typeOfDamage), null);
                }
                // The juggle comes after all damage entries, and only for creatures that passed
                // the checks above.
                victim.JuggleMe(4.0f);
            }
        }
    }

    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        #region Definition data (read by BuildFromEntityDef, copied by InitFromArchetype)

        // Names, texts and tooltip numbers
        public string strPowerName;
        public string strMenuDescription;
        public string strFlavorText;
        public string tooltipVar1;
        public string tooltipVar2;
        public string tooltipVar3;
        public string strFunc_GetSpecialPowerDescriptionFromCode;
        public string specialErrorMessageIfPowerIsOnHotBarWithoutPerk;
        public string strCastingString;
        public string strChannelingString;
        public string strActiveEffectInfo;
        public string strTargetingReason;
        public string strOriginalTargetingReason;
        public bool bHideFromLists;
        public Point powerIconCoordinates;

        // Costs and cooldown; the strings are formulas read with dmUtilities.GetIntValue. A null
        // deadpulse cost means the power needs no deadpulses.
        public string strBaseStamCost;
        public string strBaseManaCost;
        public string strIreCost;
        public string strVerveCost;
        public string strDeadpulsesCost;
        public string strCooldownRounds;
        public bool bNeverChargeResources;
        public bool bNotUsableOnCooldown;
        public bool bDontShuffleCooldownOnStart;
        public bool bTempoUp;
        public bool bCauseRage;
        public bool bCastOnce;

        // Scripts
        public string strScriptFunctionName;
        public string strScriptOnBeginChanneling;
        public string strPreconditionModifyPowerScript;
        public string strTargetingShapeFunction;
        public string strScriptSortInventoryListForOnUseItem;
        public int iCastingTime;

        // Movement
        public SpecialMovementType powerMoveType = SpecialMovementType.None;
        public bool bDashThroughAnything;
        public bool bAllowSpecialMovementThroughCreatures;
        public bool bSwapAttack;
        public bool bChargeAttack;
        public float fMoveSpeed;
        public float fDesiredRotationDuringTravelDegrees;
        public int iKnockBackDistance;
        public int iBullRushDistance;

        // Shapes and ranges
        public bool bAttackOwnTile;
        public int iBurstRadius;
        public int iBlastRadius;
        public string strConeLengthFormula;
        public int iConeLength;
        public bool bConeGoesThroughWalls;
        public int iSweepRange;
        public bool bSweepFromSelectLocation;
        public int iLineDistance;
        public int iCrossSize;
        public int iChainAttackCount;
        public int iChainAttackReach;
        public string strChainParticleArc;
        public int iRayLength;
        public int iRayBounces;
        public bool bRayHighlightTargets;
        public int rayTargetingInfo;            // 2: creatures block the ray, 4: obstacles block it
        public string strSelectRangeFormula;
        public int iSelectRange;
        public int tileTargetFlags;             // PowerTargetingRequirements bits
        public bool bUseTargetHopping;
        public bool bShowDangerTile;
        public bool bRequiresLOS;
        /// <summary>
        /// The default matches the rule on the enum: an unset def targets enemies only.
        /// </summary>
        public PowerFriendlyFireType friendlyFireType = PowerFriendlyFireType.no_friendly_fire;
        public bool bDamageInanimates;

        // Attacks and damage
        public int iNumMeleeAttacks;
        public int iNumRangedAttacks;
        public int iNumMagicAttacks;
        public int iAutoRangedAttacks;
        public bool bSilentRangedAttacks;
        public float fHitMod;                   // added to the attack's chance to hit
        public float fDamageMod;                // added to the damage multiplier; power modifiers add to it too
        public bool bCantMiss;
        public float fPercentOfMagicScoreToUse;
        public List<dmDamageModifier> magicDamageToDeal;
        public string strHealing;
        public int iRepeatOnKill;
        public int impact_burst;
        public int impact_blast;
        public string impact_damage;
        public bool bPowerHasParticlePayload;
        public bool bPowerLaunchesSmallerPowers;
        public string strSmallerPowerEmitter;
        public int iSmallerEmitterShots;
        public string strSmallerPowerToCast;

        // Status effects: id -> chance (100 always applies), effects on the caster, and
        // id -> duration formula in rounds.
        public Dictionary<string, int> statusEffectsApplied;
        public List<string> statusEffectsOnCaster;
        public Dictionary<string, string> statusEffectDurationSpecial;

        // Gear needed to use the power (ItemInformation flags)
        public ulong requiredWeapon;
        public ulong requiredArmor;

        // Emitters
        public string strOriginEmitter;
        public string strDestinationEmitter;
        public string strHitTargetEmitter;
        public string strEmitterWhilePlanted;
        public string strIfPowerHitsEmitter;

        // Reveals, conjuring, hazards, banners
        public bool bRevealStairs;
        public bool bRevealLoots;
        public bool bRevealMonsters;
        public bool bExecuteSilently;
        public string strConjureActor;
        public string strNumConjurations;
        public string strHazard;
        public string strBannerToCall;
        public List<string> strTagValues;

        // Use on an item: the class names (comma separated, namespace DungeonMans) the item list
        // offers.
        public bool bPowerIsUsedOnItem;
        public bool bDynamicSettingsForUseOnItem;
        /// <summary>
        /// The default names the base item class, so any dmItem is offered unless the def narrows
        /// it.
        /// </summary>
        public string strTypeOfItemToTarget = "dmItem";
        public bool bOnlyTargetMagicUnid;

        // Monster AI hints
        public bool bAINoCast;
        public bool bAIEscapePower;
        public bool bAITargetAdjacent;

        #endregion

        #region State of this instance

        public bool bScriptSucceeded;
        public int iCooldownRounds;
        public int iP2LCooldownLockRounds;
        public int iCurrentStamCost = -1;       // running stamina cost; below 0 until first computed
        public int iRoundsSpentCasting;
        public bool bHasBeenCastOnce;
        public bool bNextCastIsFree;
        public bool bDontChargeResourcesThisCast;
        public bool bConsumeAPOnPowerCancel;
        public bool bLaunchEffectHasBeenPlayed;
        public bool bNeedToRecalculateDescription;
        public int iKeyBind;
        /// <summary>
        /// CollectChargeTilesInStoredTileIDs writes the lane end into indices 0 and 1, so the array
        /// needs at least two slots by then. It is not allocated here.
        /// </summary>
        public int[] iStoredValues;
        /// <summary>
        /// Not created here; the charge and trample methods call Clear and read it, so it must be
        /// set before they run.
        /// </summary>
        public List<int> storedTileIDs;
        /// <summary>
        /// Created with the instance, so callers can add to it without a null check.
        /// </summary>
        public List<dmCreature> targets = new List<dmCreature>();
        public dmCreature[] targetedCreatures;
        public CompassDirection attackDirection;
        public LocValue storedStartLocation;
        public LocValue storedEndLocation;
        public string strModifiedConjureActor;
        public dmWorldSelectActor headWorldSelectActor;
        public dmSprite hotbarableSprite;

        #endregion

        #region Script helpers

        /// <summary>
        /// All three outputs are assigned even when it fails. It returns true only when the game, a
        /// dmDungeonLevel as the current level and a creature invoker all exist; a current level of
        /// another type gives null.
        /// </summary>
        public bool GetGameLevelAndCaster(out dmGame theGame, out dmDungeonLevel theLevel, out dmCreature caster, dmActor invoker)
        {
            theGame = dmUtilities.theGame;
            // The 'as' cast turns a level that is not a dmDungeonLevel into null instead of
            // throwing.
            theLevel = (theGame != null) ? theGame.theCurrentLevel as dmDungeonLevel : null;
            caster = invoker as dmCreature;
            return theGame != null && theLevel != null && caster != null;
        }

        /// <summary>
        /// The target is the first creature in the tile's object order, so on a shared tile later
        /// creatures are ignored. The refs are filled as far as possible even when it returns
        /// false, so a caller can still use the tile when nobody stands on it.
        /// </summary>
        public bool GetGameLevelCasterAndTarget(ref dmGame theGame, ref dmDungeonLevel theLevel, ref WorldTile targetTile, ref dmCreature caster, ref dmCreature target, dmActor invoker, LocValue endLoc)
        {
            bool bGotAll = GetGameLevelAndCaster(out theGame, out theLevel, out caster, invoker);
            targetTile = (theLevel != null) ? theLevel.GetTile(endLoc) : null;
            target = null;
            if (targetTile != null)
            {
                foreach (dmObject obj in targetTile.ContainedObjects())
                {
                    dmCreature c = obj as dmCreature;
                    if (c != null)
                    {
                        target = c;
                        break;
                    }
                }
            }
            return bGotAll && targetTile != null && target != null;
        }

        /// <summary>
        /// Does nothing without a planter or a level. Otherwise it passes the arguments through to
        /// the planter's PlantPowerSeed with false as the last argument.
        /// </summary>
        public void PlantPowerAtLocation(dmActor planter, LocValue location, string strPowerToPlant, int iRoundsUntilExplode, int iDangerTileRadius)
        {
            if (planter == null || dmUtilities.theGame.theCurrentLevel == null)
            {
                return;
            }
            planter.PlantPowerSeed(strPowerToPlant, location, iRoundsUntilExplode, iDangerTileRadius, false);
        }

        #endregion

        #region Use on an item

        // targetItem is null when the player backed out of the list.
        public void ExecuteSpecialPowerOnItem(dmItem targetItem, dmHero user, dmItem invokingItem)
        {
            // Cleared first, so a missing script, a failed script or a backed-out list leaves it
            // false and FinishPowerUsedOnItem charges nothing.
            bScriptSucceeded = false;
            if (!string.IsNullOrEmpty(strScriptFunctionName))
            {
                // A named script takes precedence; the upgrade hammer is the fallback only for
                // powers with no script.
                RunItemScript(targetItem, user, invokingItem);
            }
            else if (invokingItem is dmUpgradeHammer && targetItem != null)
            {
                ((dmUpgradeHammer)invokingItem).ApplyUpgradeToItem(targetItem);
                // The hammer path counts as a success only when an item was chosen; a null target
                // skips it.
                bScriptSucceeded = true;
            }
            // Called on every path, including backing out, so the power is never left chambered
            // after this call.
            FinishPowerUsedOnItem(user);
        }

        // For a power started by an actor in the world, such as the Stellar Anvil.
        public void ExecuteSpecialPowerOnItem(dmItem targetItem, dmHero user, dmActor invokingActor)
        {
            // This overload has no hammer fallback, so without a script it always ends
            // unsuccessful.
            bScriptSucceeded = false;
            if (!string.IsNullOrEmpty(strScriptFunctionName))
            {
                RunItemScript(targetItem, user, invokingActor);
            }
            FinishPowerUsedOnItem(user);
        }

        // The third argument is passed only if the script takes that kind of object.
        private void RunItemScript(dmItem targetItem, dmHero user, object invokingThing)
        {
            // The lookup uses the exact name among the public methods of the runtime type, so a
            // script must be public, like dmscript_feed_bird.
            MethodInfo mi = GetType().GetMethod(strScriptFunctionName);
            if (mi == null)
            {
                dmUtilities.theGame.ConsoleWarning("No item script named " + strScriptFunctionName);
                return;
            }
            ParameterInfo[] pars = mi.GetParameters();
            // The invoker is passed only when it fits the script's third parameter. For example,
            // dmscript_feed_bird takes a dmItem, so an actor invoker arrives as null.
            // IsInstanceOfType is false for null, so a null invoker also stays null.
            object third = (pars.Length > 2 && pars[2].ParameterType.IsInstanceOfType(invokingThing)) ? invokingThing : null;
            // Three arguments are always passed, so the script must take exactly three parameters.
            // Its return value is dropped; the outcome is read from bScriptSucceeded.
            mi.Invoke(this, new object[] { targetItem, user, third });
        }

        // A hero's own power is paid for and costs 100 AP when it worked; a power from a
        // consumable is finished by the consumable. Either way it is no longer chambered.
        private void FinishPowerUsedOnItem(dmHero user)
        {
            // Acts only when this power is the user's chambered one; otherwise even the chambered
            // power is left untouched.
            if (user == null || user.chamberedSpecialPower != this)
            {
                return;
            }
            // Charges only on success, and only when no consumable or power-granting item is the
            // source of the power.
            if (bScriptSucceeded && user.chamberedConsumable == null && user.itemGrantingActiveSpecialPower == null)
            {
                PayForPower(user);
                // The flat 100 AP comes after the resource payment, whatever the power's own costs
                // are.
                user.iCurrentAP -= 100;
            }
            // Cleared whether or not the script worked.
            user.chamberedSpecialPower = null;
        }

        #endregion

        #region Bird

        // The battle pipes. A wounded bird stays in its egg until healed at the Academy.
        public object dmscript_summon_pet_bird(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = invoker as dmHero;
            if (hero == null || theGame.theCurrentLevel == null)
            {
                // Returns a boxed bool because dmscript_ methods return object.
                return false;
            }
            dmBirdEgg egg = hero.GetItemForSlot(ESlot.ES_BirdEggPocket) as dmBirdEgg;
            // Without an egg in the pocket, or with a pet already out, the call fails without a
            // message, so using the pipes twice does not summon a second bird.
            if (egg == null || hero.GetActivePet() != null)
            {
                return false;
            }
            if (egg.GetStatInfo().bWounded)
            {
                theGame.AddStringToLog("^3" + egg.BirdName + "^7 is wounded and must be healed at the Academy before it can fight again.");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }
            LocValue spawnLoc = theGame.theCurrentLevel.FindClearSpaceAdjacentTo(hero.Location, false, false);
            // Either an invalid location or the hero's own tile counts as no room, so the bird
            // never shares the hero's tile.
            if (!spawnLoc.IsValid() || spawnLoc == hero.Location)
            {
                theGame.AddStringToLog("^1There is no room for your bird here!^7");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            dmPetBird bird = theGame.SpawnActorFromArchetype("pet_bird") as dmPetBird;
            if (bird == null)
            {
                return false;
            }
            // The egg sets up the new bird first; then allegiance, placement and pet registration
            // follow.
            egg.OnPlaceBirdInWorld(bird);
            bird.SetNewAllegiance(hero.strMyAllegiance);
            theGame.theCurrentLevel.AddObjectToTile(bird, spawnLoc.X, spawnLoc.Y);
            hero.RegisterNewPet(bird);
            // Summoning always resets this variable to "false", whatever it held before.
            hero.SetScriptVar_String("bird_banished", "false");

            dmEmitter poof = theGame.SpawnEmitterFromArchetype("summoning_poof");
            poof.Location = spawnLoc;
            dmAudio.PlayFX("poultry_excite");
            bird.JuggleMe(3.0f);
            theGame.AddStringToLog("^3" + bird.Name + "^7 answers the call of the battle pipes!");
            bScriptSucceeded = true;
            return true;
        }

        // Bird food used on an egg picked from the list.
        public object dmscript_feed_bird(dmItem targetItem, dmHero user, dmItem invokingItem)
        {
            bScriptSucceeded = false;
            dmBirdEgg egg = targetItem as dmBirdEgg;
            IBirdFood food = invokingItem as IBirdFood;
            if (egg == null || food == null || user == null)
            {
                return null;
            }

            // The live pet is fed only when the egg chosen is the one in the egg pocket. Any other
            // egg, or the pocket egg with no pet out, is fed through its own stored stats.
            dmPetBird pet = user.GetItemForSlot(ESlot.ES_BirdEggPocket) == egg ? user.GetActivePet() : null;
            BirdStatInfo info = pet != null ? pet.GetStatInfo() : egg.GetStatInfo();
            // EatFood returns the archetype of a newly learned power, or null when nothing was
            // learned.
            string strLearned = info.EatFood(food);
            // Falls back to the item name when the egg has no bird name set.
            string strBirdName = string.IsNullOrEmpty(egg.BirdName) ? egg.GetName() : egg.BirdName;
            dmUtilities.theGame.AddStringToLog("^3" + strBirdName + "^7 gobbles up the ^3" + invokingItem.GetName() + "^7!");

            if (pet != null)
            {
                // The pet is rescaled at its current level and its sprite is picked again, so
                // changed stats show on the bird already in play.
                pet.ScaleMonsterToThreatLevel(pet.iLevel, true);
                pet.sprite = dmPetBird.DetermineSpriteForBirdStats(info);
                if (strLearned != null)
                {
                    pet.GrantPowerImmediately(strLearned, false);
                }
                // Copies the fed pet's stats back to the egg.
                user.UpdateActiveEggStatsWithCurrentPet();
            }
            else if (strLearned != null)
            {
                // An unhatched bird keeps the power in its unlock list, to be known when it
                // hatches.
                info.powersUnlockedArchetypes.Add(strLearned);
                dmUtilities.theGame.AddStringToLog("^3" + strBirdName + "^7 will know a new power when it hatches!");
            }
            dmAudio.PlayFX("poultry_excite");
            bScriptSucceeded = true;
            // Returns null even on success; callers go by bScriptSucceeded.
            return null;
        }

        /// <summary>
        /// True only when a hero exists and has no active pet; with no hero it returns false.
        /// </summary>
        public static bool CheckBirdActuallyBanished()
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;
            if (hero == null)
            {
                return false;
            }
            return hero.GetActivePet() == null;
        }

        // returnee and killer are both the hero when only syncing.
        public object dmscript_return_bird_from_hell(dmActor returnee, dmActor killer)
        {
            // The hero is read from the game, so both arguments are unused here.
            dmHero hero = dmUtilities.theGame.dungeonMans;
            bScriptSucceeded = false;
            if (hero == null)
            {
                return false;
            }
            hero.SetScriptVar_String("bird_banished", "false");
            if (hero.GetActivePet() == null && dmUtilities.theGame.theCurrentLevel != null)
            {
                // The summon's own outcome is not checked: bScriptSucceeded is set true right
                // after, either way.
                dmscript_summon_pet_bird(hero, hero.Location, hero.Location);
            }
            bScriptSucceeded = true;
            return true;
        }

        #endregion

        #region Pay 2 Lose

        public object dmscript_p2l_eat_food(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmHero hero = invoker as dmHero;
            if (hero == null)
            {
                return false;
            }
            // A modifier of zero or less means hunger is off, so eating succeeds with no effect.
            int iHungerMax = dmPay2Lose.GetModifier(EPay2LoseModifiers.hunger_active);
            if (iHungerMax <= 0)
            {
                bScriptSucceeded = true;
                return true;
            }
            // The tum is filled to the maximum as text. For example, a modifier of 50 stores "50".
            hero.SetScriptVar_Old("tum_food", iHungerMax.ToString());
            if (hero.HasStatusEffect("p2l_mad_hungry"))
            {
                // The hunger state change is called only when the hero carries the hungry status.
                hero.OnHungerStateChange(false);
            }
            dmUtilities.theGame.AddStringToLog("^3" + hero.Name + "^7 eats and fills [his] tum!", hero);
            dmAudio.PlayFX("monster_attack_bite");
            bScriptSucceeded = true;
            return true;
        }

        // Custom difficulty "death thorns".
        public object dmscript_p2l_monster_explode_on_death(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame;
            dmDungeonLevel theLevel;
            dmCreature monster;
            bScriptSucceeded = false;
            if (!GetGameLevelAndCaster(out theGame, out theLevel, out monster, invoker))
            {
                return false;
            }
            // Once GetGameLevelAndCaster has passed, the monster and level are known to be
            // non-null for the rest of the script.
            dmEmitter boom = theGame.SpawnEmitterFromArchetype("emitter_monster_explode_on_death");
            boom.SetExactLocation((Vector2)monster.Location);
            // At least 1 damage; a monster whose best attacks average 0 still deals 1.
            int iDamage = Math.Max(1, monster.GetAverageDamageNumberFromBestAttacks());
            // Covers the 3x3 square around the monster, its own tile included. Off-map tiles come
            // back null and are skipped, and walls are not checked here.
            for (int x = monster.Location.X - 1; x <= monster.Location.X + 1; x++)
            {
                for (int y = monster.Location.Y - 1; y <= monster.Location.Y + 1; y++)
                {
                    WorldTile t = theLevel.GetTile(x, y);
                    if (t == null)
                    {
                        continue;
                    }
                    foreach (dmObject obj in t.CopyContainedObjects())
                    {
                        dmCreature victim = obj as dmCreature;
                        // The monster itself, dead creatures and its allies are passed over, so
                        // only foes on the nine tiles are hit.
                        if (victim == null || victim == monster || victim.bDead || victim.IsFriendOf(monster.strMyAllegiance))
                        {
                            continue;
                        }
                        victim.TakeDamage(new DamageData(iDamage, DamageTypes.DMG_MELEE), monster);
                    }
                }
            }
            theGame.AddStringToLog("^3" + monster.Name + "^7 bursts into a spray of ^1thorns^7!", monster);
            bScriptSucceeded = true;
            return true;
        }

        #endregion

        #region Monster scripts

        // A retired hero who owes the hero a favour.
        public object dmscript_retired_adventurer_save_the_day(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            dmCreature savior = invoker as dmCreature;
            // A missing level or an invalid endLoc leaves dest null, and the script fails before
            // anything moves.
            WorldTile dest = (theGame.theCurrentLevel != null && endLoc.IsValid()) ? theGame.theCurrentLevel.GetTile(endLoc) : null;
            if (savior == null || dest == null)
            {
                return false;
            }
            dmHero hero = theGame.dungeonMans;
            if (hero != null)
            {
                // The rescuer joins the hero's side only when a hero exists; otherwise it keeps
                // its own allegiance.
                savior.SetNewAllegiance(hero.strMyAllegiance);
            }
            dmUtilities.CreatureSpecialMovement(savior, dest, 12.0f, theGame, SpecialMovementType.Jump, true, false, savior);
            dmEmitter poof = theGame.SpawnEmitterFromArchetype("summoning_poof");
            poof.Location = endLoc;
            dmUtilities.PlayShoutEffect((Vector2)endLoc);
            if (hero != null)
            {
                theGame.AddStringToLog("^3" + savior.Name + "^7 leaps in to save ^3" + hero.Name + "^7!", savior);
            }
            bScriptSucceeded = true;
            return true;
        }

        // The chemistress' fire flask.
        public object dmscript_explode_punk_molotov(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame;
            dmDungeonLevel theLevel;
            dmCreature thrower;
            bScriptSucceeded = false;
            // Fails when the target tile is off the map, as well as when the game, level or
            // thrower is missing.
            if (!GetGameLevelAndCaster(out theGame, out theLevel, out thrower, invoker) || theLevel.GetTile(endLoc) == null)
            {
                return false;
            }
            int iDamage = Math.Max(1, thrower.GetAverageDamageNumberFromBestAttacks());

            dmEmitter boom = theGame.SpawnEmitterFromArchetype("explosion_emitter");
            boom.Location = endLoc;
            dmAudio.PlayFX("shield_rush_dash");

            List<WorldTile> burningTiles = new List<WorldTile>();
            for (int x = endLoc.X - 1; x <= endLoc.X + 1; x++)
            {
                for (int y = endLoc.Y - 1; y <= endLoc.Y + 1; y++)
                {
                    WorldTile t = theLevel.GetTile(x, y);
                    // Clipped tiles and walls are skipped. They are neither hit nor added to
                    // burningTiles, so the fire hazard never lands on a wall.
                    if (t == null || t.bClipped || t.IsWall())
                    {
                        continue;
                    }
                    burningTiles.Add(t);
                    foreach (dmObject obj in t.CopyContainedObjects())
                    {
                        dmCreature victim = obj as dmCreature;
                        // Only the thrower is spared; allies in the blast are attacked too.
                        if (victim == null || victim == thrower || victim.bDead)
                        {
                            continue;
                        }
                        // The fire damage is passed as a modifier whose added damage is the
                        // thrower's average damage written as text.
                        dmDamageModifier fire = new dmDamageModifier(DamageTypes.DMG_FIRE);
                        fire.strAddedDamage = iDamage.ToString();
                        dmAttackRecord record = new dmAttackRecord();
                        record.attackerActor = thrower;
                        record.defenderActor = victim;
                        dmUtilities.CreatureVsCreatureAttack(thrower, victim, record, false, null, this, DamageTypes.DMG_FIRE, fire);
                    }
                }
            }
            // The hazard gets half the blast damage, at least 1. For example, iDamage 7 gives
            // "fire,3,0" and iDamage 1 gives "fire,1,0".
            dmUtilities.PlaceElementalHazardInArea(endLoc, burningTiles, "fire," + Math.Max(1, iDamage / 2) + ",0", thrower, 3, null, "haz_fire");
            bScriptSucceeded = true;
            return true;
        }

        // The lane was marked by CollectChargeTilesInStoredTileIDs.
        public object dmscript_wing_commander_charge_execute(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame;
            dmDungeonLevel theLevel;
            dmCreature commander;
            bScriptSucceeded = false;
            if (!GetGameLevelAndCaster(out theGame, out theLevel, out commander, invoker))
            {
                return false;
            }
            WorldTile endTile = theLevel.GetTile(endLoc);
            if (endTile == null)
            {
                // The lane is cleared even on failure, so a stale lane is never reused by a later
                // charge.
                storedTileIDs.Clear();
                return false;
            }

            // alreadyHit makes sure a creature whose object turns up on more than one lane tile is
            // attacked only once.
            List<dmCreature> alreadyHit = new List<dmCreature>();
            List<dmAttackRecord> hits = new List<dmAttackRecord>();
            foreach (int id in storedTileIDs)
            {
                WorldTile laneTile = theLevel.GetTile(id);
                if (laneTile == null)
                {
                    continue;
                }
                foreach (dmObject obj in laneTile.CopyContainedObjects())
                {
                    dmCreature victim = obj as dmCreature;
                    // Allies, the commander and dead creatures are passed over.
                    if (victim == null || victim == commander || victim.bDead || alreadyHit.Contains(victim)
                        || victim.IsFriendOf(commander.strMyAllegiance))
                    {
                        continue;
                    }
                    alreadyHit.Add(victim);
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = commander;
                    record.defenderActor = victim;
                    dmUtilities.CreatureVsCreatureAttack(commander, victim, record, true, null, this, DamageTypes.DMG_MELEE);
                    hits.Add(record);
                }
            }
            // The lane is used once and then cleared.
            storedTileIDs.Clear();

            dmAudio.PlayFX("shield_rush_dash");
            dmParticleEffect dash = dmUtilities.CreatureSpecialMovement(commander, endTile, 12.0f, theGame, SpecialMovementType.Dash, true, true, commander, false);
            // The attack results are resolved before the dash starts. They are handed to the dash
            // effect when there is one, and delivered at once when the movement returned null.
            foreach (dmAttackRecord record in hits)
            {
                if (dash != null)
                {
                    dash.AddPayloadToDeliver(record);
                }
                else
                {
                    record.DeliverPayload(theGame);
                }
            }
            // Adds to any shake already running instead of replacing it.
            theGame.camShakeTime += 300;
            bScriptSucceeded = true;
            return true;
        }

        public static void HealCreatureAndYellAndKnockEveryoneback(dmCreature healMe, float fPercentOfMaxHealth)
        {
            if (healMe == null)
            {
                return;
            }
            dmGame theGame = dmUtilities.theGame;
            // The heal amount is truncated. For example, maxHealth 150 at 0.25 heals 37.
            dmUtilities.HealCreature(healMe, (int)(healMe.maxHealth * fPercentOfMaxHealth), healMe);
            dmEmitter heal = theGame.SpawnEmitterFromArchetype("heal_burst_emitter");
            heal.Location = healMe.Location;
            dmUtilities.PlayShoutEffect((Vector2)healMe.Location);
            dmAudio.PlayFX("lion_roar");
            theGame.AddStringToLog("^3" + healMe.Name + "^7 roars and charges back into the fight!", healMe);

            // Only creatures in line of sight within 2 tiles are considered, and the healed
            // creature's allies and inanimate objects are not pushed.
            foreach (dmCreature c in dmUtilities.GetAllCreaturesInLOSAndRange(healMe.Location, 2))
            {
                if (c == healMe || c.bDead || c.bInanimateObject || c.IsFriendOf(healMe.strMyAllegiance))
                {
                    continue;
                }
                dmUtilities.CreatureKnockback(healMe, c, 3, 16);
            }
            theGame.camShakeTime += 500;
        }

        #endregion

        #region Ghost horses

        /// <summary>
        /// The longest a lane can run beyond the attacker's tile.
        /// </summary>
        const int kGhostHorseChargeLength = 6;

        /// <summary>
        /// Clears storedTileIDs, then walks from the attacker toward the defender, adding up to six
        /// tiles. It stops before a wall, a clipped tile or the map edge, and with
        /// bStopAtFirstCreature it stops just after a tile holding a creature. The defender only
        /// sets the direction, so the lane can run past it. For example, an attacker at (10,10), a
        /// defender at (14,10) and a wall at (13,10) store (11,10) and (12,10), and iStoredValues
        /// becomes 12, 10.
        /// </summary>
        public void CollectChargeTilesInStoredTileIDs(dmCreature attacker, dmCreature defender, dmDungeonLevel theLevel, bool bIncludeAttackerTile, bool bStopAtFirstCreature)
        {
            storedTileIDs.Clear();
            LocValue endOfLane = attacker.Location;
            WorldTile current = theLevel.GetTile(attacker.Location);
            if (bIncludeAttackerTile && current != null)
            {
                storedTileIDs.Add(current.iTileID);
            }
            CompassDirection dir = dmUtilities.GetDirectionFrom(attacker.Location, defender.Location);
            for (int i = 0; i < kGhostHorseChargeLength && current != null; i++)
            {
                current = theLevel.GetTileNeighbor(current, dir);
                if (current == null || current.bClipped || current.IsWall())
                {
                    break;
                }
                storedTileIDs.Add(current.iTileID);
                // With no step taken, the lane end stays the attacker's own tile.
                endOfLane = current.Location;
                if (bStopAtFirstCreature && current.ContainedObjects().Exists(o => o is dmCreature))
                {
                    break;
                }
            }
            // The lane end is saved in slots 0 and 1 for later callers.
            iStoredValues[0] = endOfLane.X;
            iStoredValues[1] = endOfLane.Y;
        }

        /// <summary>
        /// Attacks creatures on the stored lane tiles in order, each shown with a delay that grows
        /// per tile. With fDelayPerTile 0.1, creatures on the third tile are shown at 0.2, and
        /// creatures sharing a tile share a delay.
        /// </summary>
        public void HorseTrampleFunction(dmCreature attacker, dmDungeonLevel theLevel, bool bOnlyHitFoes, dmDamageModifier trampleDamage, dmStatusEffect effectOnHit, float fDelayPerTile)
        {
            dmGame theGame = dmUtilities.theGame;
            float fDelay = 0f;
            foreach (int id in storedTileIDs)
            {
                WorldTile t = theLevel.GetTile(id);
                if (t == null)
                {
                    // A missing tile is skipped before the delay grows, so it adds no gap.
                    continue;
                }
                foreach (dmObject obj in t.CopyContainedObjects())
                {
                    dmCreature victim = obj as dmCreature;
                    if (victim == null || victim == attacker || victim.bDead)
                    {
                        continue;
                    }
                    if (bOnlyHitFoes && victim.IsFriendOf(attacker.strMyAllegiance))
                    {
                        continue;
                    }
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = attacker;
                    record.defenderActor = victim;
                    // The attack is rolled now with a new modifier built from trampleDamage for
                    // each victim; the delayed event below only shows it.
                    dmUtilities.CreatureVsCreatureAttack(attacker, victim, record, true, null, this, DamageTypes.DMG_MELEE, new dmDamageModifier(trampleDamage));
                    theGame.PrepareDelayedAttack(attacker, victim, false, false, record, "blunt_impact_emitter", effectOnHit, 2.0f, fDelay);
                }
                fDelay += fDelayPerTile;
            }
        }

        /// <summary>
        /// Three horse particles leave the attacker for laneEnd, starting 0.1 apart at 0, 0.1 and
        /// 0.2. Each reuses the homing bolt archetype with the given sprite, no animations, a
        /// half-transparent blue tint and no emitters at the end.
        /// </summary>
        public void SpawnTramplingGhostHorses(LocValue laneEnd, dmGame theGame, dmCreature attacker, dmSprite horseSprite)
        {
            float fDelay = 0f;
            for (int i = 0; i < 3; ++i)
            {
                dmParticleEffect horse = theGame.SpawnParticleEffectFromArchetype("particle_homing_purplebolt");
                horse.Location = attacker.Location;
                horse.destination = (Vector2)laneEnd;
                horse.spriteOffset = new Vector2(0.0f, -0.5f);
                horse.rotateSpeed = 0.0;
                horse.bLockRotation = true;
                horse.sprite = horseSprite;
                horse.animOnStart = null;
                horse.strIdleAnimation = null;
                horse.drawColor = new Color(180, 200, 255, 128);
                horse.ClearEmittersOnEnd();
                horse.SetStartDelay(fDelay, false);
                fDelay += 0.1f;
            }
            dmAudio.PlayFX("necro_spooky", 0f);
        }

        #endregion

        #region Debug and item helpers

        /// <summary>
        /// Makes twelve attempts. An attempt with no jump destination or no spawned bee adds no
        /// bee, so fewer than twelve can arrive. Each bee is placed on the hero's tile and then
        /// jumps out, starting at 0.02 and 0.1 apart, so the twelfth jump starts at 1.12.
        /// </summary>
        public void SpawnBeesus(dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;
            if (hero == null || theGame.theCurrentLevel == null)
            {
                return;
            }
            theGame.SpawnEmitterFromArchetype("bee_fountain_emitter").SetExactLocation(new Vector2(hero.Location.X + 0.5f, hero.Location.Y));
            dmAudio.PlayFX("poof_disappear");
            WorldTile fromTile = theGame.theCurrentLevel.GetTile(hero.Location);
            float fTime = 0.02f;
            for (int i = 0; i < 12; ++i)
            {
                WorldTile dest = dmUtilities.FindJumpOrTossDestination(theGame.theCurrentLevel, fromTile, hero.Location, 1, "1d7-4");
                dmCreature bee = theGame.SpawnActorFromArchetype("bee_halberdier") as dmCreature;
                if (bee == null || dest == null)
                {
                    continue;
                }
                bee.SetNewAllegiance(hero.strMyAllegiance);
                theGame.theCurrentLevel.AddObjectToTile(bee, fromTile);
                hero.RegisterNewPet(bee);
                theGame.PrepareDelayedMoveActorEvent(fTime, bee, SpecialMovementType.Jump, 12, dest.Location);
                fTime += 0.1f;
            }
        }

        public static dmItem CreateSummonSkelebroScroll(dmHero hero, int iRank)
        {
            // A negative rank means the rank is taken from the hero's level: levels 1 to 5 give 1,
            // 6 to 10 give 2 and 11 up give 3. For example, level 8 gives 2, and a null hero
            // counts as level 1.
            if (iRank < 0)
            {
                int iLevel = (hero != null) ? hero.iLevel : 1;
                iRank = (iLevel < 6) ? 1 : ((iLevel < 11) ? 2 : 3);
            }
            dmItem scroll = dmUtilities.theGame.SpawnItemFromArchetype("item_summon_skelebro");
            if (scroll == null)
            {
                return null;
            }
            dmConsumable consumable = scroll as dmConsumable;
            // The rank is set only when the spawned scroll is a consumable; any other item keeps
            // its own rank.
            if (consumable != null)
            {
                consumable.itemRank = iRank;
            }
            scroll.bButStackThemAnyway = true;
            return scroll;
        }

        /// <summary>
        /// Plays the drain effect on the victim at once, then resumes once per frame, adding the
        /// frame time until at least 0.5 has passed, and then plays the gain effect on the thief. A
        /// null victim or thief skips only its own half.
        /// </summary>
        public static IEnumerator CoroutineStealStatFX(dmCreature victim, dmCreature thief)
        {
            dmGame theGame = dmUtilities.theGame;
            if (victim != null)
            {
                dmEmitter drain = theGame.SpawnEmitterFromArchetype("power_down_emitter");
                drain.Location = victim.Location;
                drain.ModifyVFXColors(Color.Red, Color.Red);
                victim.fActorShake += 0.5f;
                dmAudio.PlayFX("debuff_generic");
            }
            double dTime = 0;
            while (dTime < 0.5)
            {
                dTime += theGame.GameUpdateFrameDeltaTime;
                yield return null;
            }
            if (thief != null)
            {
                dmEmitter gain = theGame.SpawnEmitterFromArchetype("power_up_emitter");
                gain.Location = thief.Location;
                dmAudio.PlayFX("buff_weapon");
            }
            yield break;
        }

        #endregion
    }
}
