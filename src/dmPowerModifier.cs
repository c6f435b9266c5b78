/*
 * Describes how a power modifier changes named powers and status effects: range, resource costs,
 * damage, magic score, a replacement script, a conjure setting and status-effect durations.
 * BuildFromEntityDef collects the targeted power and status-effect names into lists and reads
 * scalar settings from the remaining keys. InitFromArchetype copies them into an instance with its
 * own lists. ModifyStatusEffect then applies the duration settings to any status effect whose
 * archetype name is listed.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmPowerModifier : dmObject
    {
        public List<String> powersIModify;
        public String strReplacementScript;
        public int iRangeModifier;
        /// <summary>
        /// Both stay -1 when the definition has no range_min or range_max key.
        /// </summary>
        public int iMinRange = -1;
        public int iMaxRange = -1;
        public float fStaminaCostModifier;
        public float fManaCostModifier;
        public float fIreCostModifier;
        public int iDeadpulseDelta;
        public float fDamageMod;
        public float fReplacementMagicScore;
        public String strConjureModifier;
        // statuseffect modifier statuseffect relevant variables
        public List<String> statusEffectsIModify;
        public int statusEffect_iDurationDelta;
        public int statusEffect_iNewDuration;
        public Boolean statusEffect_bEndless;

        /// <summary>
        /// Creating the list here means powersIModify is not null on a newly constructed object.
        /// </summary>
        public dmPowerModifier()
        {
            powersIModify = new List<string>();
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                // This substring test runs before the others, so any key containing power
                // anywhere, such as power1 or extrapower, adds a targeted power. These names keep
                // their original case.
                if (key.Contains("power"))
                {
                    if (powersIModify == null)
                    {
                        powersIModify = new List<string>();
                    }
                    powersIModify.Add(value);
                    def.Advance();
                }
                else if (key.Contains("statuseffect_modify"))
                {
                    if (statusEffectsIModify == null)
                    {
                        statusEffectsIModify = new List<string>();
                    }
                    statusEffectsIModify.Add(value);
                    def.Advance();
                }
                else
                {
                    // Unmatched keys are ignored but still advanced past; conjure is the only
                    // value this switch lowercases.
                    switch (key)
                    {
                        case "range":
                            iRangeModifier = dmUtilities.GetIntValue(value);
                            break;
                        case "range_min":
                            iMinRange = dmUtilities.GetIntValue(value);
                            break;
                        case "range_max":
                            iMaxRange = dmUtilities.GetIntValue(value);
                            break;
                        case "magicscore":
                            fReplacementMagicScore = dmUtilities.GetFloatValue(value);
                            break;
                        case "stamcost":
                            fStaminaCostModifier = dmUtilities.GetFloatValue(value);
                            break;
                        case "manacost":
                            fManaCostModifier = dmUtilities.GetFloatValue(value);
                            break;
                        case "irecost":
                            fIreCostModifier = dmUtilities.GetFloatValue(value);
                            break;
                        case "deadpulsecost":
                            iDeadpulseDelta = dmUtilities.GetIntValue(value);
                            break;
                        case "damagemod":
                            fDamageMod = dmUtilities.GetFloatValue(value);
                            break;
                        case "script":
                            strReplacementScript = value;
                            break;
                        case "statuseffect_duration_delta":
                            statusEffect_iDurationDelta = dmUtilities.GetIntValue(value);
                            break;
                        case "statuseffect_new_duration":
                            statusEffect_iNewDuration = dmUtilities.GetIntValue(value);
                            break;
                        case "statuseffect_endless":
                            statusEffect_bEndless = dmUtilities.ParseBoolean(value);
                            break;
                        case "conjure":
                            {
                                strConjureModifier = value.ToLowerInvariant();
                                break;
                            }
                    }
                    def.Advance();
                }
            }
            // Base parsing runs after this class's own loop.
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // An argument that is not a dmPowerModifier becomes null through the as cast, and the
            // next line throws NullReferenceException.
            dmPowerModifier arc = _arc as dmPowerModifier;
            this.strReplacementScript = arc.strReplacementScript;
            this.fStaminaCostModifier = arc.fStaminaCostModifier;
            this.fManaCostModifier = arc.fManaCostModifier;
            this.fIreCostModifier = arc.fIreCostModifier;
            this.iDeadpulseDelta = arc.iDeadpulseDelta;
            this.iRangeModifier = arc.iRangeModifier;
            this.iMinRange = arc.iMinRange;
            this.iMaxRange = arc.iMaxRange;
            this.fReplacementMagicScore = arc.fReplacementMagicScore;
            this.fDamageMod = arc.fDamageMod;
            // Fresh lists mean changes to an instance's target lists leave the archetype's lists
            // untouched.
            this.powersIModify = new List<string>();
            dmUtilities.AddAllItemsFrom(this.powersIModify, arc.powersIModify);
            this.statusEffectsIModify = new List<string>();
            dmUtilities.AddAllItemsFrom(this.statusEffectsIModify, arc.statusEffectsIModify);
            this.statusEffect_iDurationDelta = arc.statusEffect_iDurationDelta;
            this.statusEffect_iNewDuration = arc.statusEffect_iNewDuration;
            this.statusEffect_bEndless = arc.statusEffect_bEndless;
            this.strConjureModifier = arc.strConjureModifier;

            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Changes the given effect in place and returns the same object; effects whose archetype
        /// name is not listed come back unchanged. Requires statusEffectsIModify to be non-null,
        /// which InitFromArchetype guarantees.
        /// </summary>
        public dmStatusEffect ModifyStatusEffect(dmStatusEffect newEffect)
        {
            if (statusEffectsIModify.Contains(newEffect.ArchetypeName))
            {
                // Precedence is endless, then a replacement duration, then a delta. An effect with
                // iDuration 10 becomes 5 when statusEffect_iNewDuration is 5, or 13 when only
                // statusEffect_iDurationDelta is 3. Because zero means no replacement, this path
                // cannot set a duration of zero.
                if (statusEffect_bEndless)
                {
                    newEffect.bEndlessDuration = true;
                }
                else
                    if (statusEffect_iNewDuration != 0)
                {
                    newEffect.iDuration = statusEffect_iNewDuration;
                }
                else
                {
                    newEffect.iDuration += statusEffect_iDurationDelta;
                }
            }
            return newEffect;
        }
    }
}
