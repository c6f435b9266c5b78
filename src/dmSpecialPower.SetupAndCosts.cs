/*
 * Reads a special power's definition entries into fields, copies those fields from an archetype
 * when a power instance is made, and works out the range, damage, costs and cooldown of each cast.
 * BuildFromEntityDef parses the text once, and InitFromArchetype clones the parsed result and
 * resets per-instance cast state. CanPayCastingCost checks the same cost methods that PayForPower
 * later deducts through. Most getters adjust their value with the caster's battle-data power
 * modifiers, matched by ArchetypeName. The stamina cost is shared state: InitFromArchetype sets
 * iCurrentStamCost to -1, GetStaminaCost fills it on first use, and each paid cast raises it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        // 3-23-17 - new method of this class for extracting entity def parameters - default implementation is used for base class initialization which fills in.
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // must iterate over def entries only once.

            string key = "";
            string value = "";

            // Rewinds the entry cursor so parsing starts at the first entry. From here the loop
            // only moves forward, through GetKeyAndValue and Advance.
            def.ResetCounter();
            // GetKeyAndValue returns false once no entry is left. Every branch below calls Advance
            // exactly once, so each entry is read once and the loop never stalls on the same
            // entry.
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // Only the key is lowercased here. Values keep their case unless a branch
                // lowercases them itself, so text such as strPowerName, descriptions and tooltip
                // vars keep their capitals.
                key = key.ToLowerInvariant();
                // if the key starts with "statuseffect", then it's a status effect applied by this power.
                if (key.Length >= 12 && key.Substring(0, 12) == "statuseffect")
                {
                    // id and amount ( number of rounds must be parsed
                    string[] StatusInfo = value.Split((" ,").ToCharArray());
                    // The value is split on spaces and commas. A single token, meaning only an
                    // effect id, is stored with an amount of 100. Otherwise the second token is
                    // parsed as the amount and any further tokens are ignored. The id keeps its
                    // original case, unlike self effects.
                    if (StatusInfo.Length == 1)
                    {
                        statusEffectsApplied.Add(StatusInfo[0], 100);
                    }
                    else
                    {
                        statusEffectsApplied.Add(StatusInfo[0], dmUtilities.GetIntValue(StatusInfo[1]));
                    }
                    def.Advance();
                }
                else if (key.Length >= 16 && key.Substring(0, 16) == "selfstatuseffect")
                {
                    // Keys such as selfstatuseffect2 land here, because the earlier check needs
                    // the key to start with statuseffect. Self effects are only lowercased ids
                    // with no amount, and each matching key appends one more.
                    statusEffectsOnCaster.Add(value.ToLowerInvariant());
                    def.Advance();
                }
                else if (key.StartsWith("effectduration"))
                {
                    // Expects "id,value". parms[1] is indexed directly, so a value with no comma
                    // throws IndexOutOfRangeException. The pair is assigned by key, so a later
                    // entry for the same id replaces the earlier one.
                    string[] parms = value.Split(',');
                    statusEffectDurationSpecial[parms[0]] = parms[1];
                    def.Advance();
                }
                else if (key.Length >= 8 && key.Substring(0, 8) == "equipped")
                {
                    // Each equipped key ORs its item bits into requiredWeapon, so several keys
                    // combine into one mask. GetGearRequirementsString later turns that mask back
                    // into text.
                    ulong val = (ulong)(dmUtilities.GetItemInfoFromString(value));
                    requiredWeapon |= val;
                    def.Advance();
                }
                else if (key.Length >= 10 && key.Substring(0, 10) == "dealdamage")
                {
                    // Each dealdamage entry becomes its own dmDamageModifier, built from the
                    // lowercased text and appended in file order.
                    magicDamageToDeal.Add(new dmDamageModifier(value.ToLowerInvariant()));
                    def.Advance();
                }
                else if (key.Length >= 6 && key.Substring(0, 6) == "strtag")
                {
                    // Tags are stored unchanged, with their original case, one per strtag key.
                    strTagValues.Add(value);
                    def.Advance();
                }
                else if (key.Length >= 10 && key.Substring(0, 10) == "targettile")
                {
                    // Enum.Parse is case sensitive, so the value must match a
                    // PowerTargetingRequirements member name exactly. Otherwise it throws
                    // ArgumentException and the parse stops. Several targettile keys OR into one
                    // mask, and InitFromArchetype reads ensure_hopDestination from it.
                    tileTargetFlags |= (int)(Enum.Parse(typeof(PowerTargetingRequirements), value));
                    def.Advance();
                }
                else
                {
                    // Keys that reach this switch must match a case whole. A key with no case is
                    // skipped silently and still advanced at the end. Aliases write the same field
                    // (stamcost/staminacost, description/menudescription, cone/conelength,
                    // hazard/throwhazard, usedonitem/useonitem, shapefunction/shapefunc), so the
                    // later entry wins.
                    switch (key)
                    {
                        case "powername": strPowerName = value; break;
                        // Costs stay as text and are parsed on every cost query. A stamina cost
                        // containing a '.' is read as a fraction of the caster's max stamina.
                        case "stamcost": strBaseStamCost = value.ToLowerInvariant(); break;
                        case "staminacost": strBaseStamCost = value.ToLowerInvariant(); break;
                        case "manacost": strBaseManaCost = value.ToLowerInvariant(); break;
                        case "irecost": strIreCost = value.ToLowerInvariant(); break;
                        case "vervecost": strVerveCost = value.ToLowerInvariant(); break;
                        case "hidefromlist": bHideFromLists = dmUtilities.ParseBoolean(value); break;
                        case "preconditionscript": strPreconditionModifyPowerScript = value.ToLowerInvariant(); break;
                        // dangertile and dangerzone ignore their value; the key being present is
                        // enough to set the flag.
                        case "dangertile": bShowDangerTile = true; break;
                        case "dangerzone": bShowDangerTile = true; break;
                        case "func_descriptor": strFunc_GetSpecialPowerDescriptionFromCode = value.ToLowerInvariant(); break;
                        // The flag is inverted: useableoncooldown true stores bNotUsableOnCooldown
                        // as false.
                        case "useableoncooldown": bNotUsableOnCooldown = !(dmUtilities.ParseBoolean(value)); break;
                        case "rotateduringtravel": fDesiredRotationDuringTravelDegrees = dmUtilities.GetFloatValue(value); break;
                        case "tempoup": bTempoUp = dmUtilities.ParseBoolean(value); break;
                        case "consumepulses": strDeadpulsesCost = value.ToLowerInvariant(); break;
                        case "description": strMenuDescription = value; break;
                        case "menudescription": strMenuDescription = value; break;
                        case "var1": tooltipVar1 = value; break;
                        case "var2": tooltipVar2 = value; break;
                        case "var3": tooltipVar3 = value; break;
                        case "flavor": strFlavorText = value; break;
                        case "ai_nocast": bAINoCast = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "ai_escapepower": bAIEscapePower = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "ai_targetadjacent": bAITargetAdjacent = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "channelstring": strChannelingString = value; break;
                        // Unlike script, the channel script name is prefixed but not lowercased.
                        case "channelscript": strScriptOnBeginChanneling = "dmscript_" + value; break;
                        case "casttime": iCastingTime = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "autoranged_count": iAutoRangedAttacks = dmUtilities.GetIntValue(value); break;
                        case "dontshufflecooldown": bDontShuffleCooldownOnStart = dmUtilities.ParseBoolean(value); break;
                        // teleport ignores its value. The last of teleport, dash, jump and
                        // knockback_self in the definition decides powerMoveType.
                        case "teleport":
                            {
                                powerMoveType = SpecialMovementType.Teleport;
                                break;
                            }
                        case "dash":
                            {
                                // The dash value is compared case-insensitively. "unstoppable" and
                                // "creatures" each add their own flag, and any other value still
                                // makes the power a plain dash.
                                if (value.ToLower() == "unstoppable")
                                {
                                    bDashThroughAnything = true;
                                }
                                if (value.ToLower() == "creatures")
                                {
                                    bAllowSpecialMovementThroughCreatures = true;
                                }
                                powerMoveType = SpecialMovementType.Dash;
                                break;
                            }
                        case "jump": powerMoveType = SpecialMovementType.Jump; break;
                        case "knockback_self": powerMoveType = SpecialMovementType.Knockback; break;
                        case "swap": bSwapAttack = dmUtilities.ParseBoolean(value); break;
                        case "rage": bCauseRage = dmUtilities.ParseBoolean(value); break;
                        case "effectinfo": strActiveEffectInfo = value; break;
                        case "movespeed_self": fMoveSpeed = dmUtilities.GetFloatValue(value); break;
                        case "attackowntile": bAttackOwnTile = dmUtilities.ParseBoolean(value); break;
                        case "burstradius": iBurstRadius = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "cone": strConeLengthFormula = value.ToLowerInvariant(); break;
                        case "conelength": strConeLengthFormula = value.ToLowerInvariant(); break;
                        case "conegoesthroughwalls": bConeGoesThroughWalls = dmUtilities.ParseBoolean(value); break;
                        case "sweep": iSweepRange = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "line": iLineDistance = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "blastradius": iBlastRadius = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "chain": iChainAttackCount = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "chainrange": iChainAttackReach = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "targethopping": bUseTargetHopping = dmUtilities.ParseBoolean(value); break;
                        case "cross": iCrossSize = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "raylength": iRayLength = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "raybounces": iRayBounces = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "rayhighlighttargets": bRayHighlightTargets = dmUtilities.ParseBoolean(value); break;
                        // XOR toggles the bit rather than setting it. A true value flips bit 4, or
                        // bit 2 for the creatures key, and a false value leaves the mask alone. A
                        // second true entry for the same key turns its bit off again.
                        case "rayblockedbyobstacles": rayTargetingInfo ^= dmUtilities.ParseBoolean(value) ? 4 : 0; break;
                        case "rayblockedbycreatures": rayTargetingInfo ^= dmUtilities.ParseBoolean(value) ? 2 : 0; break;
                        case "icon":
                            {
                                string[] parms = value.Split(',');
                                // Two comma-separated integers become the icon Point. A value
                                // without a comma throws IndexOutOfRangeException.
                                powerIconCoordinates = new Point(dmUtilities.GetIntValue(parms[0]), dmUtilities.GetIntValue(parms[1]));
                                break;
                            }
                        case "powershouldtarget": // can be: 'friendly', 'anyone'.  Unset is enemies.
                            {
                                // The value is lowercased, and "everyone" is accepted as another
                                // spelling of anyone. Any other value throws, which aborts the
                                // whole definition parse. Leaving the key out keeps
                                // friendlyFireType at its default.
                                string sType = value.ToLowerInvariant();
                                if (sType == "friendly")
                                {
                                    friendlyFireType = PowerFriendlyFireType.only_target_friendlies;
                                }
                                else if (sType == "anyone" || sType == "everyone")
                                {
                                    friendlyFireType = PowerFriendlyFireType.target_anyone;
                                }
                                else
                                {
                                    throw (new Exception("PowerFriendlyFireType needs to be unset, 'friendly', " + "or 'anyone'"));
                                }
                                break;
                            }
                        case "requiresarmor":
                            {
                                // Same mask building as equipped, but into requiredArmor. Being
                                // inside the switch, it is advanced by the shared Advance below.
                                ulong val = (ulong)(dmUtilities.GetItemInfoFromString(value));
                                requiredArmor |= val;
                                break;
                            }
                        case "chainparticle": strChainParticleArc = value.ToLowerInvariant(); break;
                        // notargets and unidonly ignore their value; presence alone changes the
                        // flag.
                        case "notargets": bNeedsTargets = false; break;
                        // The flag is inverted: blindfire true means line of sight is not
                        // required.
                        case "blindfire": bRequiresLOS = !(dmUtilities.ParseBoolean(value)); break;
                        case "nummeleeattacks": iNumMeleeAttacks = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "numrangedattacks": iNumRangedAttacks = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "nummagicattacks": iNumMagicAttacks = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "silentrangedattacks":
                            {
                                // This also sets iNumRangedAttacks, so between this key and
                                // numrangedattacks the later one decides the count.
                                iNumRangedAttacks = dmUtilities.GetIntValue(value.ToLowerInvariant());
                                bSilentRangedAttacks = true;
                                break;
                            }
                        case "usesmalleremitter":
                            {
                                // One key both turns on smaller-power launching and names its
                                // emitter. The shot count and the power to cast come from their
                                // own keys.
                                bPowerLaunchesSmallerPowers = true;
                                strSmallerPowerEmitter = value.ToLowerInvariant();
                                break;
                            }
                        case "smalleremittershots":
                            {
                                iSmallerEmitterShots = dmUtilities.GetIntValue(value.ToLowerInvariant());
                                break;
                            }
                        case "smallerpower":
                            {
                                strSmallerPowerToCast = value.ToLowerInvariant();
                                break;
                            }
                        case "selectrange": strSelectRangeFormula = value.ToLowerInvariant(); break;
                        case "repeatonkill": iRepeatOnKill = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "healing": strHealing = value.ToLowerInvariant(); break;
                        case "knockback": iKnockBackDistance = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "bullrush": iBullRushDistance = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "charge": bChargeAttack = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "cooldown": strCooldownRounds = value.ToLowerInvariant(); break;
                        case "hitmod": fHitMod = dmUtilities.GetFloatValue(value.ToLowerInvariant()); break;
                        case "damagemod": fDamageMod = dmUtilities.GetFloatValue(value.ToLowerInvariant()); break;
                        case "cantmiss": bCantMiss = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "magicscore": fPercentOfMagicScoreToUse = dmUtilities.GetFloatValue(value.ToLowerInvariant()); break;
                        case "impactburst": impact_burst = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "impact_burst": impact_burst = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "impactblast": impact_blast = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "impact_blast": impact_blast = dmUtilities.GetIntValue(value.ToLowerInvariant()); break;
                        case "impactdamage": impact_damage = value.ToLowerInvariant(); break;
                        case "impact_damage": impact_damage = value.ToLowerInvariant(); break;
                        case "originemitter": strOriginEmitter = value.ToLowerInvariant(); break;
                        case "destemitter": strDestinationEmitter = value.ToLowerInvariant(); break;
                        case "hittargetemitter": strHitTargetEmitter = value.ToLowerInvariant(); break;
                        case "plantemitter": strEmitterWhilePlanted = value.ToLowerInvariant(); break;
                        case "ifpowerhitsemitter": strIfPowerHitsEmitter = value.ToLowerInvariant(); break;
                        case "revealstairs": bRevealStairs = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "revealloots": bRevealLoots = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "revealmonsters": bRevealMonsters = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "damageinanimate": bDamageInanimates = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        // Both the current and the original reason are set. InitFromArchetype
                        // copies only the original into both, so a copy always starts from the
                        // definition's text.
                        case "targetingreason": strTargetingReason = value; strOriginalTargetingReason = value; break;
                        case "castingstring": strCastingString = value; break;
                        case "silent": bExecuteSilently = dmUtilities.ParseBoolean(value); break;
                        case "conjure": strConjureActor = value.ToLowerInvariant(); break;
                        case "conjurecount": strNumConjurations = value.ToLowerInvariant(); break;
                        case "hazard": strHazard = value.ToLowerInvariant(); break;
                        case "throwhazard": strHazard = value.ToLowerInvariant(); break;
                        case "castonce": bCastOnce = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "fireonimpact": bPowerHasParticlePayload = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "usedonitem": bPowerIsUsedOnItem = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "useonitem": bPowerIsUsedOnItem = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "useonitem_dynamic":
                            {
                                // useonitem_dynamic ignores its value and also implies useonitem.
                                bDynamicSettingsForUseOnItem = true;
                                bPowerIsUsedOnItem = true;
                                break;
                            }
                        case "targetitemtype": strTypeOfItemToTarget = value; break;
                        case "unidonly": bOnlyTargetMagicUnid = true; break;
                        // Script names are lowercased and get the "dmscript_" prefix, so the
                        // definition lists only the suffix.
                        case "script": strScriptFunctionName = "dmscript_" + value.ToLowerInvariant(); break;
                        case "callbanner": strBannerToCall = value.ToLowerInvariant(); break;
                        case "shapefunction": strTargetingShapeFunction = value.ToLowerInvariant(); break;
                        case "shapefunc": strTargetingShapeFunction = value.ToLowerInvariant(); break;
                        case "nocost": bNeverChargeResources = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
                        case "specialerrormessageifpowerisonhotbarwithoutperk":
                            {
                                specialErrorMessageIfPowerIsOnHotBarWithoutPerk = value;
                                break;
                            }
                    }
                    // This single Advance covers every switch case, including keys that match no
                    // case.
                    def.Advance();
                }
            }
            // The base class parse runs only after this loop has consumed all entries, with no
            // ResetCounter in between.
            base.BuildFromEntityDef(def);
        }



        /// <summary>
        /// Copies every definition field from an archetype into this instance and resets cast
        /// state. The cast throws InvalidCastException if _arc is not a dmSpecialPower. Scalars and
        /// strings are assigned directly. The status collections are added into the ones this
        /// instance already holds, while the damage and tag lists are replaced with new lists. Base
        /// fields are copied last.
        /// </summary>
        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            dmSpecialPower d = (dmSpecialPower)_arc;
            strPowerName = d.strPowerName;
            strBaseStamCost = d.strBaseStamCost;
            strBaseManaCost = d.strBaseManaCost;
            strIreCost = d.strIreCost;
            strVerveCost = d.strVerveCost; //rm-complexcosts++
            strMenuDescription = d.strMenuDescription;
            tooltipVar1 = d.tooltipVar1;
            tooltipVar2 = d.tooltipVar2;
            tooltipVar3 = d.tooltipVar3;
            strFlavorText = d.strFlavorText;
            specialErrorMessageIfPowerIsOnHotBarWithoutPerk = d.specialErrorMessageIfPowerIsOnHotBarWithoutPerk;
            iCastingTime = d.iCastingTime;
            strChannelingString = d.strChannelingString;
            strScriptOnBeginChanneling = d.strScriptOnBeginChanneling;
            // 2-7-12 - new special movement specifications.
            bDashThroughAnything = d.bDashThroughAnything;
            bAllowSpecialMovementThroughCreatures = d.bAllowSpecialMovementThroughCreatures;
            powerMoveType = d.powerMoveType;
            bSwapAttack = d.bSwapAttack;
            bTempoUp = d.bTempoUp;
            bShowDangerTile = d.bShowDangerTile;
            bDamageInanimates = d.bDamageInanimates;
            bAttackOwnTile = d.bAttackOwnTile;
            iBurstRadius = d.iBurstRadius;
            strConeLengthFormula = d.strConeLengthFormula;
            bConeGoesThroughWalls = d.bConeGoesThroughWalls;
            iConeLength = d.iConeLength;
            iLineDistance = d.iLineDistance;
            iSelectRange = d.iSelectRange;
            strSelectRangeFormula = d.strSelectRangeFormula;
            iSweepRange = d.iSweepRange;
            iBlastRadius = d.iBlastRadius;
            iRayBounces = d.iRayBounces;
            iRayLength = d.iRayLength;
            bRayHighlightTargets = d.bRayHighlightTargets;
            rayTargetingInfo = d.rayTargetingInfo;
            strFunc_GetSpecialPowerDescriptionFromCode = d.strFunc_GetSpecialPowerDescriptionFromCode;
            bNotUsableOnCooldown = d.bNotUsableOnCooldown;
            fDesiredRotationDuringTravelDegrees = d.fDesiredRotationDuringTravelDegrees;
            bAINoCast = d.bAINoCast;
            bAIEscapePower = d.bAIEscapePower;
            bAITargetAdjacent = d.bAITargetAdjacent;
            bDontShuffleCooldownOnStart = d.bDontShuffleCooldownOnStart;
            iAutoRangedAttacks = d.iAutoRangedAttacks;
            bUseTargetHopping = d.bUseTargetHopping;
            bChargeAttack = d.bChargeAttack;
            bCauseRage = d.bCauseRage;
            strActiveEffectInfo = d.strActiveEffectInfo;
            fHitMod = d.fHitMod;
            fDamageMod = d.fDamageMod;
            bCantMiss = d.bCantMiss;
            powerIconCoordinates = d.powerIconCoordinates;
            bRevealMonsters = d.bRevealMonsters;
            bRevealLoots = d.bRevealLoots;
            bRevealStairs = d.bRevealStairs;
            bOnlyTargetMagicUnid = d.bOnlyTargetMagicUnid;
            bPowerIsUsedOnItem = d.bPowerIsUsedOnItem;
            bDynamicSettingsForUseOnItem = d.bDynamicSettingsForUseOnItem;
            strTypeOfItemToTarget = d.strTypeOfItemToTarget;
            bRequiresLOS = d.bRequiresLOS;
            bNeedsTargets = d.bNeedsTargets;
            iKnockBackDistance = d.iKnockBackDistance;
            iBullRushDistance = d.iBullRushDistance;
            iNumMeleeAttacks = d.iNumMeleeAttacks;
            iNumRangedAttacks = d.iNumRangedAttacks;
            bSilentRangedAttacks = d.bSilentRangedAttacks;
            iNumMagicAttacks = d.iNumMagicAttacks;
            strBannerToCall = d.strBannerToCall;
            strHealing = d.strHealing;
            requiredWeapon = d.requiredWeapon;
            requiredArmor = d.requiredArmor;
            strOriginEmitter = d.strOriginEmitter;
            strDestinationEmitter = d.strDestinationEmitter;
            strHitTargetEmitter = d.strHitTargetEmitter;
            strEmitterWhilePlanted = d.strEmitterWhilePlanted;
            strIfPowerHitsEmitter = d.strIfPowerHitsEmitter;
            impact_burst = d.impact_burst;
            impact_blast = d.impact_blast;
            impact_damage = d.impact_damage;
            strOriginalTargetingReason = d.strOriginalTargetingReason;
            // The working reason comes from the archetype's original reason, not its current one,
            // so a reason changed at run time on the archetype does not carry over.
            strTargetingReason = d.strOriginalTargetingReason;
            strCastingString = d.strCastingString;
            bExecuteSilently = d.bExecuteSilently;
            strConjureActor = d.strConjureActor;
            strNumConjurations = d.strNumConjurations;
            strHazard = d.strHazard;
            iChainAttackCount = d.iChainAttackCount;
            iChainAttackReach = d.iChainAttackReach;
            iCrossSize = d.iCrossSize;
            strChainParticleArc = d.strChainParticleArc;
            fPercentOfMagicScoreToUse = d.fPercentOfMagicScoreToUse;
            bCastOnce = d.bCastOnce;
            bPowerHasParticlePayload = d.bPowerHasParticlePayload;
            strScriptFunctionName = d.strScriptFunctionName;
            bPowerLaunchesSmallerPowers = d.bPowerLaunchesSmallerPowers;
            iSmallerEmitterShots = d.iSmallerEmitterShots;
            strSmallerPowerEmitter = d.strSmallerPowerEmitter;
            strSmallerPowerToCast = d.strSmallerPowerToCast;
            iRepeatOnKill = d.iRepeatOnKill;
            bNeverChargeResources = d.bNeverChargeResources;
            tileTargetFlags = d.tileTargetFlags;
            // ensure_hopDestination in the tile flags forces target hopping on, even when the
            // definition left targethopping false.
            if ((tileTargetFlags & (int)PowerTargetingRequirements.ensure_hopDestination) != 0)
            {
                bUseTargetHopping = true;
            }
            strDeadpulsesCost = d.strDeadpulsesCost; // Deadpulses
            fMoveSpeed = d.fMoveSpeed;
            // 3-23-17 Lua functions for shapes
            strTargetingShapeFunction = d.strTargetingShapeFunction;

            // These collections are appended to rather than recreated, so any entries this
            // instance already holds stay next to the archetype's.
            foreach (KeyValuePair<string, int> kvp in d.statusEffectsApplied)
            {
                statusEffectsApplied.Add(kvp.Key, kvp.Value);
            }
            foreach (string str in d.statusEffectsOnCaster)
            {
                statusEffectsOnCaster.Add(str);
            }
            foreach (KeyValuePair<string, string> kvp in d.statusEffectDurationSpecial)
            {
                statusEffectDurationSpecial.Add(kvp.Key, kvp.Value);
            }
            // A new list is made so that adding to this power's damage list does not change the
            // archetype's list.
            magicDamageToDeal = new List<dmDamageModifier>();
            foreach (dmDamageModifier dam in d.magicDamageToDeal)
            {
                magicDamageToDeal.Add(dam);
            }
            strTagValues = new List<string>();
            dmUtilities.AddAllItemsFrom(strTagValues, d.strTagValues);
            // store basic variables - not simple to do deep copy of these often-used objects.
            iCurrentStamCost = -1;
            strCooldownRounds = d.strCooldownRounds;
            // Cooldown starts at 0. Only PayForPower sets it from strCooldownRounds.
            iCooldownRounds = 0;
            friendlyFireType = d.friendlyFireType;
            bHideFromLists = d.bHideFromLists;
            strPreconditionModifyPowerScript = d.strPreconditionModifyPowerScript; // 6-8-15
            // Each instance gets its own ten-slot storage, starting at zero.
            iStoredValues = new int[10];
            base.InitFromArchetype(_arc);
        }


        /// <summary>
        /// Starts from the integer in strSelectRangeFormula. For each modifier naming this
        /// archetype, adds iRangeModifier and then clamps to that modifier's iMinRange and
        /// iMaxRange; a negative bound means none. Clamps apply per modifier in list order: base 4,
        /// then +2 with max 5, gives 5; a later +3 with no bounds gives 8, past the earlier max.
        /// </summary>
        public int GetSelectRange(dmCreature caster)
        {
            int select_range = 0;
            // Express any select range modifications.
            select_range = dmUtilities.GetIntValue(strSelectRangeFormula);
            foreach (dmPowerModifier pm in caster.GetBattleData().powerModifiers)
            {
                if (pm.powersIModify != null && pm.powersIModify.Contains(ArchetypeName))
                {
                    select_range += (pm.iRangeModifier);
                    if (pm.iMinRange >= 0)
                    {
                        select_range = Math.Max(pm.iMinRange, select_range);
                    }
                    if (pm.iMaxRange >= 0)
                    {
                        select_range = Math.Min(pm.iMaxRange, select_range);
                    }
                }
            }
            return select_range;
        }

        /// <summary>
        /// The first modifier naming this archetype replaces the power's own fraction outright with
        /// fReplacementMagicScore, even when that is 0. Later matches are ignored.
        /// </summary>
        public float GetPercentOfMagicScoreToUse(dmCreature caster)
        {
            foreach (dmPowerModifier pm in caster.GetBattleData().powerModifiers)
            {
                if (pm.powersIModify != null && pm.powersIModify.Contains(ArchetypeName))
                {
                    return pm.fReplacementMagicScore;
                }
            }
            return fPercentOfMagicScoreToUse;
        }
        public void SetPercentOfMagicScoreToUse(float f)
        {
            fPercentOfMagicScoreToUse = f;
        }

        /// <summary>
        /// Adds each matching modifier's fDamageMod to the power's own value. For example, 1.0 with
        /// two +0.25 modifiers gives 1.5.
        /// </summary>
        public float GetDamageMod(dmCreature caster)
        {
            CachedBattleData data = caster.GetBattleData();
            float damagemod = fDamageMod;
            foreach (dmPowerModifier pm in data.powerModifiers)
            {
                if (pm.powersIModify != null && pm.powersIModify.Contains(ArchetypeName))
                {
                    damagemod += pm.fDamageMod;
                }
            }
            if (iNumMeleeAttacks == 0 && iNumRangedAttacks == 0 && caster is dmMonster)
            {
                caster.GetUnleashedRank();
            }
            return damagemod;
        }

        public void SetDamageMod(float f)
        {
            fDamageMod = f;
        }

        /// <summary>
        /// Builds the gear text shown for the power. A weapon and armor mask gives "Requires A and
        /// B", armor alone gives "Requires B", and no mask gives an empty string. When the weapon
        /// mask includes WPN_DUAL, a line about both hands is appended after the weapon text.
        /// </summary>
        public string GetGearRequirementsString()
        {
            string s = "";
            if (requiredWeapon != 0x00)
            {
                s = "Requires " + dmUtilities.GetItemInfoStringFromEnum(requiredWeapon);
            }
            if (requiredArmor != 0x00)
            {
                if (s != "")
                {
                    s += " and " + dmUtilities.GetItemInfoStringFromEnum(requiredArmor);
                }
                else
                {
                    s = "Requires " + dmUtilities.GetItemInfoStringFromEnum(requiredArmor);
                }
            }
            if ((requiredWeapon & ((ulong)(dmItemSubType.WPN_DUAL))) != 0)
            {
                s += "\n Requires a weapon in each hand";
            }
            return s;
        }

        /// <summary>
        /// Checks, in order, the free-cast flag, the hero cooldown lock, mana, stamina, rage, ire,
        /// verve and deadpulses; the first failure returns false. bNextCastIsFree returns true
        /// before every check, including the lock. Mana and stamina use GetManaCost and
        /// GetStaminaCost, the same values PayForPower deducts.
        /// </summary>
        public bool CanPayCastingCost(dmCreature caster)
        {
            if (bNextCastIsFree)
            {
                return true;
            }
            // HackHackReq - if it's a power2lose cooldown lock, say so.
            if ((caster is dmHero) && (iP2LCooldownLockRounds > 0))
            {
                // This branch plays the failure sound, writes its own log line and flags the
                // caster with dont_announce_cant_pay_cost. It is the only check here with side
                // effects.
                dmAudio.PlayUIFX("ui_failure");
                dmUtilities.theGame.AddStringToLog("^1COOLDOWN:^7 " + strPowerName +
                    " is on a cooldown for " + iP2LCooldownLockRounds.ToString() + " more " +
                        dmUtilities.Pluralize("round", iP2LCooldownLockRounds) + ".", null, false);
                caster.SetScriptVar_Old("dont_announce_cant_pay_cost", "true", dmScriptVar.EVarFlags_Action.action_none);
                return false;
            }
            if (caster.mana < GetManaCost(caster)) { return false; }
            if (caster.stamina < GetStaminaCost(caster)) { return false; }
            // Rage powers need at least 1 ire even when they set no ire cost.
            if (bCauseRage && caster.ireValue < 1f) { return false; }
            // rm-complexcosts++
            if ((strIreCost != null) && (strIreCost != ""))
            {
                // The ire cost text is compared as a float threshold; the verve cost below is
                // compared as an int.
                if (caster.ireValue < dmUtilities.GetFloatValue(strIreCost))
                {
                    return false;
                }
            }
            if ((!string.IsNullOrEmpty(strVerveCost))
                && (caster.verve < dmUtilities.GetIntValue(strVerveCost)))
            {
                return false;
            }
            // rm-complexcosts--
            int deadpulses = caster.GetDeadpulses();
            // Any deadpulse cost needs at least one deadpulse, so "all" cannot be paid at zero.
            // "all" then passes without a count check, while a numeric cost is compared with the
            // caster's count.
            if (strDeadpulsesCost != null && deadpulses <= 0) { return false; }
            if (strDeadpulsesCost == "all") { return true; }
            if (deadpulses < dmUtilities.GetIntValue(strDeadpulsesCost)) { return false; }
            return true;
        }

        // Split these two functions for monster HP% based stamina cost parsing. 2-21-16
        private int GetStaminaCostFromString_Internal(dmCreature caster)
        {
            // An empty cost is 0. With a '.', the cost is a fraction of max stamina truncated to
            // an int, for example 0.3 × 25 = 7.5, which gives 7. It returns 1 when there is no
            // caster to read max stamina from. A whole-number cost ignores the caster.
            if (string.IsNullOrEmpty(strBaseStamCost))
            {
                return 0;
            }
            else if (strBaseStamCost.Contains('.'))
            {
                // Cost is percentage based - if it's 0.25f, and my MaxStam is 40, then my cost is 10
                if (caster == null) { return 1; }
                float fPercent = dmUtilities.GetFloatValue(strBaseStamCost);
                return (int)(fPercent * (float)(caster.maxStamina));
            }
            return (dmUtilities.GetIntValue(strBaseStamCost));
        }
        /// <summary>
        /// Unlike GetStaminaCost, this reparses the base string on every call instead of using the
        /// escalating iCurrentStamCost. Matching modifiers compound on the running total: 10 with
        /// two +0.5 modifiers gives 15, then 22. Only fStamCostReduction is applied afterwards,
        /// with no reservoir, global adjustment or cost-increase modifier.
        /// </summary>
        public int GetBaseStaminaCost(dmCreature caster)
        {
            int my_cost = GetStaminaCostFromString_Internal(caster);
            CachedBattleData data = caster.GetBattleData();
            foreach (dmPowerModifier pm in data.powerModifiers)
            {
                if (pm.powersIModify != null && pm.powersIModify.Contains(ArchetypeName))
                {
                    my_cost += (int)(my_cost * pm.fStaminaCostModifier);
                }
            }
            return (GetNewCostBasedOnValue(data.fStamCostReduction, my_cost));
        }

        /// <summary>
        /// Subtracts a fraction of iValue: a positive adjustment lowers the cost and a negative one
        /// raises it, by at least 1. For example, 0.1 on 5 gives 0.5, truncated to 0 and raised to
        /// 1, so 4; -0.1 on 5 gives 6; 0.5 on 10 gives 5. A zero cost stays 0 for a positive
        /// adjustment but becomes 1 for a negative one. The result is not clamped.
        /// </summary>
        private int GetNewCostBasedOnValue(float fAdjustment, int iValue)
        {
            int iAdjustment = 0;
            if (fAdjustment != 0)
            {
                iAdjustment = (int)(fAdjustment * iValue);
                if (fAdjustment > 0)
                {
                    if (iValue != 0)
                    {
                        iAdjustment = Math.Max(iAdjustment, 1); // never DECREASE - only INCREASE
                    }
                }
                else if (fAdjustment < 0)
                {
                    iAdjustment = Math.Min(iAdjustment, -1); // never INCREASE - only DECREASE
                }
            }
            return (iValue - iAdjustment);
        }
        /// <summary>
        /// Builds the cost from the escalating iCurrentStamCost. Matching modifiers each scale that
        /// base, without compounding. STAM_RESERVOIR adds a fifth by integer division, the global
        /// adjustment scales the base, and the cost-increase percentage applies to the running
        /// total before the reduction. Example: base 10 with a -0.2 modifier gives 8, reservoir +2
        /// gives 10, a 10% increase gives 11, and no reduction leaves 11.
        /// </summary>
        public int GetStaminaCost(dmCreature caster)
        {
            CachedBattleData data = caster.GetBattleData();
            if (iCurrentStamCost < 0) // indicates not yet inited.
            {
                iCurrentStamCost = GetStaminaCostFromString_Internal(caster);
            }
            int my_cost = iCurrentStamCost;
            foreach (dmPowerModifier pm in data.powerModifiers)
            {
                if (pm.powersIModify != null && pm.powersIModify.Contains(ArchetypeName))
                {
                    my_cost += (int)(iCurrentStamCost * pm.fStaminaCostModifier);
                }
            }
            if ((caster.enabledClassFeatures & ((ulong)dmClassFeature.STAM_RESERVOIR)) != 0x00)
            {
                my_cost += (iCurrentStamCost / 5);
            }
            // The global adjustment scales the stored base, not the running total built above.
            my_cost += (int)(iCurrentStamCost * data.fAdjustAllStaminaCosts);

            // Here the percentage increase is applied before the stamina reduction; GetManaCost
            // applies its increase after the reduction.
            int iPowerCostIncrease = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_cost_increase);
            if (iPowerCostIncrease > 0)
            {
                my_cost += (int)(my_cost * (iPowerCostIncrease * .01f));
            }
            return (GetNewCostBasedOnValue(data.fStamCostReduction, my_cost));
        }

        /// <summary>
        /// Parses strBaseManaCost on every call, so mana cost does not escalate. Modifiers and the
        /// global adjustment scale the parsed base, and STAM_RESERVOIR raises mana cost too.
        /// Example: base 20 with the reservoir gives 24, a 0.25 reduction gives 18, and a 10%
        /// increase gives 19. The result is clamped at 0.
        /// </summary>
        public int GetManaCost(dmCreature caster)
        {
            CachedBattleData data = caster.GetBattleData();
            int my_costOrig = dmUtilities.GetIntValue(strBaseManaCost);
            int my_cost = my_costOrig;
            foreach (dmPowerModifier pm in data.powerModifiers)
            {
                if (pm.powersIModify != null && pm.powersIModify.Contains(ArchetypeName))
                {
                    my_cost += (int)(my_costOrig * pm.fManaCostModifier);
                }
            }
            if ((caster.enabledClassFeatures & ((ulong)dmClassFeature.STAM_RESERVOIR)) != 0)
            {
                my_cost += ((my_costOrig) / 5);
            }
            my_cost += (int)(my_costOrig * data.fAdjustAllManaCosts);
            my_cost = GetNewCostBasedOnValue(data.fManaCostReduction, my_cost);
            // world power cost increase is applied after the reduction.
            int iPowerCostIncrease = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_cost_increase);
            if (iPowerCostIncrease > 0)
            {
                my_cost += (int)(my_cost * (iPowerCostIncrease * .01f));
            }
            return (Math.Max(0, my_cost));
        }

        /// <summary>
        /// Sets the cooldown, deducts the costs and marks the power as cast. With
        /// bNeverChargeResources it returns before any of this, so no cooldown is set and
        /// bHasBeenCastOnce is left unchanged.
        /// </summary>
        public void PayForPower(dmCreature caster)
        {
            bool bIsHero = caster is dmHero;
            if (bNeverChargeResources)
            {
                return;
            }
            // Checks the stored escalating cost before this cast adds to it, so a value of -1 or 0
            // leaves stamina regen alone.
            if (iCurrentStamCost > 0)
            {
                caster.ResetStaminaRegen();
            }
            if (strCooldownRounds != null && strCooldownRounds != "")
            {
                // An explicit cooldown string is used; without one the cooldown is 6 rounds.
                iCooldownRounds = dmUtilities.GetIntValue(strCooldownRounds);
            }
            else
            {
                iCooldownRounds = 6;
            }
            if ((caster.enabledClassFeatures & ((ulong)dmClassFeature.FLOW_OF_ARCANA)) != 0)
            {
                // The cap applies before strain, so strain can lift the cooldown above 3: "8" is
                // capped to 3, then strain 2 gives 5.
                if (iCooldownRounds > 3) { iCooldownRounds = 3; }
            }
            // Strain is added only for heroes whose power names an explicit cooldown; the default
            // 6 is never strained.
            if (bIsHero && !string.IsNullOrEmpty(strCooldownRounds))
            {
                int strain = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_strain_increase);
                iCooldownRounds = iCooldownRounds + strain;
            }
            int iCooldownLockRounds = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_cooldown);
            if (iCooldownLockRounds > 0)
            {
                // The lock is stored as one more than the modifier. CanPayCastingCost blocks
                // heroes while it is above zero. A zero modifier leaves any existing lock
                // untouched.
                iP2LCooldownLockRounds = iCooldownLockRounds + 1;
            }
            if (bTempoUp && caster.bInTempoDrawMode)
            {
                // Tempo draw mode zeroes the cooldown last, overriding the default, the cap and
                // the strain.
                iCooldownRounds = 0;
            }
            // Deduct costs
            if (!bDontChargeResourcesThisCast)
            {
                // GetStaminaCost below also fills iCurrentStamCost if it is still -1, so the next
                // statement adds to a real value.
                caster.mana -= GetManaCost(caster);
                caster.stamina -= GetStaminaCost(caster);
                // Update the "total cost" variable against which stamina cost will be measured next use
                iCurrentStamCost += GetStaminaCostFromString_Internal(caster);
                // Deadpulses
                if (strDeadpulsesCost == "all")
                {
                    caster.ConsumeAllDeadpulses();
                }
                else
                {
                    // A numeric deadpulse cost is parsed and removed as a negative change.
                    caster.ChangeDeadpulses(dmUtilities.GetIntValue(strDeadpulsesCost) * -1);
                }
                // rm-complexcosts++
                caster.GiveIre(dmUtilities.RollDice(strIreCost) * -1f);
            }
            bHasBeenCastOnce = true;
            // Skipping charges lasts one cast only. A cast that skips charges still sets the
            // cooldown and marks the power as cast once.
            bDontChargeResourcesThisCast = false;
        }
    }
}
