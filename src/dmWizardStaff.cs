/*
 * Builds and runs a staff whose spell power and single element are set from the def, copied from
 * an archetype, or restored from a save. If the element value is still under 16 after creation or
 * loading, one of five elements is rolled, and that element then drives the item label, attack
 * tint, sounds, stacking rule and Bolt of Cyriro particle. Spell power grows through
 * StepUpDamageOrArmor and is replaced outright by UnleashItem. Save and load handle this class's
 * element before the base weapon's.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// A two-handed weapon with spell power and one elemental type, which drives its label,
    /// colours, sounds and Bolt of Cyriro particle.
    /// </summary>
    public class dmWizardStaff : dmWeapon
    {
        /// <summary>
        /// Shown as the big number on the item card, and recomputed by unleashing or stepping up.
        /// </summary>
        public int iSpellPower;
        public DamageTypes staffDamageType;
        /// <summary>
        /// Optional particle archetype name, lowercased when read; when set it overrides the
        /// element-based Bolt of Cyriro particle.
        /// </summary>
        public String strSpecialBOFParticle;
        public dmWizardStaff()
            : base()
        {
            requiredEquipHands = 2;
        }
        public override void InitFromArchetype(dmObject _arc)
        {
            // The three staff fields are copied before the base copy; the cast assumes the
            // archetype is a staff.
            dmWizardStaff staffArc = (dmWizardStaff)_arc;
            iSpellPower = staffArc.iSpellPower;
            strSpecialBOFParticle = staffArc.strSpecialBOFParticle;
            staffDamageType = staffArc.staffDamageType;
            base.InitFromArchetype(_arc);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null;
            String value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "spellpower":
                        iSpellPower = dmUtilities.GetIntValue(value);
                        break;
                    // Without this key the field keeps its default value of 0, which is under 16,
                    // so PostCreateCleanup rolls an element.
                    case "force_damage_type":
                        staffDamageType = dmUtilities.ParseStringForDamageType(value.ToLowerInvariant());
                        break;
                    case "bof_particle":
                        strSpecialBOFParticle = value.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }


        //PRIMARY
        //type:wizard item
        //big# spellpower
        protected override int GetItemDataPrimaryStrings(ref String strType, ref String strBigNumber, ref String strData, dmItem comparisonItem)
        {
            strType = GetItemDataString();
            strBigNumber = "" + iSpellPower;
            strData = "Spellpower";

            // Only another staff is compared. Example: 30 against 25 appends " ^5(+5)^7", 20
            // against 25 appends " ^1(-5)^7" with the sign coming from the negative number, and
            // equal values append nothing.
            if (comparisonItem != null && comparisonItem is dmWizardStaff)
            {
                dmWizardStaff cItem = (dmWizardStaff)comparisonItem;
                float cSpellpower = cItem.iSpellPower;
                int differenceOfGigatons = (int)((float)iSpellPower - cSpellpower);
                if (differenceOfGigatons > 0)
                {
                    strBigNumber += " ^5(+" + differenceOfGigatons + ")^7";
                }
                else if (differenceOfGigatons < 0)
                {
                    strBigNumber += " ^1(" + differenceOfGigatons + ")^7";
                }
            }

            return 0;
        }



        public override int GetItemDataSecondaryStrings_Internal(ref String[] strData, int index)
        {
            // Elements outside the five listed leave an empty label, but the slot is still written
            // and the index still advances.
            String strDamageType = "";

            switch (staffDamageType)
            {
                case DamageTypes.DMG_FIRE:
                    strDamageType = "^1Flamewrought^7";
                    break;
                case DamageTypes.DMG_ICE:
                    strDamageType = "^5Frostbound^7";
                    break;
                case DamageTypes.DMG_POISON:
                    strDamageType = "^2Plaguechoked^7";
                    break;
                case DamageTypes.DMG_STARLIGHT:
                    strDamageType = "^SS^+t^+a^+r^+f^+a^-l^-l^-e^-n^7";
                    break;
                case DamageTypes.DMG_PURPLE:
                    strDamageType = "^9Dreadcrafted^7";
                    break;
            }

            strData[index++] = strDamageType;

            // The base continues filling from the next free index.
            return base.GetItemDataSecondaryStrings_Internal(ref strData, index);
        }

        public override void UnleashItem(int iRank)
        {
            base.UnleashItem(iRank);

            // Spell power is replaced rather than increased, using the rank, the item's info flags
            // and its tier.
            iSpellPower = dmFiniteDungeon.GetWeaponSpellpowerFromRank(iRank, (ItemInformation)((int)itemInfoFlags), itemTier);
        }

        public override void StepUpDamageOrArmor(int iSteps)
        {
            base.StepUpDamageOrArmor(iSteps);
            // Each step adds 7% rounded down plus 1: from 20, one step gives 20 + 1 + 1 = 22 and a
            // second gives 22 + 1 + 1 = 24, so every step adds at least 1.
            for (int i = 0; i < iSteps; i++)
            {
                iSpellPower += (int)(iSpellPower*0.07f)+1;
            }
        }


        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmWizardStaff");

            // The element is saved as its integer value and cast back when read.
            writer.WriteElementString("staffdamage", ((int)staffDamageType).ToString());
            writer.WriteElementString("spellpower", iSpellPower.ToString());

            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }
        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmWizardStaff")
            {
                reader.Read();
                // Reads the two elements written by WriteItemToSaveGame until this element's
                // closing tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    String strr = reader.Name.ToLowerInvariant();
                    switch (strr)
                    {
                        case "staffdamage":
                            int iDamageType = reader.ReadElementContentAsInt();
                            staffDamageType = (DamageTypes)iDamageType;
                            break;
                        case "spellpower":
                            iSpellPower = reader.ReadElementContentAsInt();
                            break;
                    }
                }

                reader.ReadEndElement();
            }

            base.ReadItemFromSaveGame(reader, theGame);
        }

        public override void PostCreateCleanup()
        {
            // Any element value under 16 is replaced by a randomly rolled one when the staff is
            // created.
            if ((int)staffDamageType < 16) //if -1 (typeless), or not defined, then random it
            {
                AddDamageTypeToStaff();
            }
            base.PostCreateCleanup();
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // The same check runs after loading, so a stored value under 16 is rolled again; the
            // result is random, not restored.
            if ((int)staffDamageType < 16) //if -1 (typeless), or not defined, then random it
            {
                AddDamageTypeToStaff();
            }
            base.PostLoadCleanup(theGame);
        }

        void AddDamageTypeToStaff()
        {
            // Each of the five elements has a 1 in 5 chance, since 1d5 yields 1 to 5.
            switch (dmUtilities.RollDice("1d5"))
            {
                case(1):
                    staffDamageType = DamageTypes.DMG_FIRE;
                    break;
                case (2):
                    staffDamageType = DamageTypes.DMG_ICE;
                    break;
                case (3):
                    staffDamageType = DamageTypes.DMG_POISON;
                    break;
                case (4):
                    staffDamageType = DamageTypes.DMG_STARLIGHT;
                    break;
                case (5):
                    staffDamageType = DamageTypes.DMG_PURPLE;
                    break;
            }
        }


        public override bool CanStackWith(dmItem otherItem)
        {
            // Staffs stack only with other staffs of the same element, and then only if the base
            // weapon rules also agree.
            dmWizardStaff otherStaff = otherItem as dmWizardStaff;
            if (otherStaff == null)
                return false;
            if (otherStaff.staffDamageType != staffDamageType)
                return false;
            return base.CanStackWith(otherItem);
        }

        public override String GetAttackEffectString(int attackRange = 1)
        {
            // Staffs give no attack effect text.
            return null;
        }

        public override dmEmitter GetAttackEmitter()
        {
            // The tint and launch sound are only applied when an emitter comes back from the
            // spawn.
            dmEmitter theEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype(strAttackParticle);
            if (theEmitter != null)
            {
                SetColorForAttackParticle(theEmitter);

                theEmitter.sfx_launch = GetAttackLaunchSound();
            }
            return theEmitter;
        }

        public void SetColorForAttackParticle(dmEmitter attackEmitter)
        {
            // Elements outside the five leave the emitter's colours unchanged.
            switch (staffDamageType)
            {
                case DamageTypes.DMG_FIRE:
                    attackEmitter.ModifyVFXColors(Color.OrangeRed, Color.Red);
                    break;
                case DamageTypes.DMG_ICE:
                    attackEmitter.ModifyVFXColors(Color.Blue, Color.Cyan);
                    break;
                case DamageTypes.DMG_POISON:
                    attackEmitter.ModifyVFXColors(Color.Green, Color.LightGreen);
                    break;
                case DamageTypes.DMG_STARLIGHT:
                    attackEmitter.ModifyVFXColors(Color.Silver, Color.Yellow);
                    break;
                case DamageTypes.DMG_PURPLE:
                    attackEmitter.ModifyVFXColors(Color.Black, Color.Purple);
                    break;
            }
        }

        public override String GetAttackImpactSound()
        {
            // The impact reuses the launch sound for the staff's element.
            return GetAttackLaunchSound();
        }

        public override String GetAttackLaunchSound()
        {
            // Any element outside the five gives null.
            switch (staffDamageType)
            {
                case DamageTypes.DMG_FIRE:
                    return "meteor_drop";
                case DamageTypes.DMG_ICE:
                    return "magic_ice_charge";
                case DamageTypes.DMG_POISON:
                    return "magic_poison_charge";
                case DamageTypes.DMG_STARLIGHT:
                    return "magic_starlight_charge";
                case DamageTypes.DMG_PURPLE:
                    return "purple_slash";
                default:
                    return null;
            }
        }

        public String GetParticleForBoltOfCyriro()
        {
            // A non-empty special particle wins over the element mapping.
            if (!String.IsNullOrEmpty(strSpecialBOFParticle))
            {
                return strSpecialBOFParticle;
            }
            return GetBoltOfCyriroParticleArchetypeFromDamageType(staffDamageType);
        }

        public static String GetBoltOfCyriroParticleArchetypeFromDamageType(DamageTypes dt)
        {
            switch (dt)
            {
                case DamageTypes.DMG_FIRE:
                    return "particle_bolt_of_cyriro_fire";
                case DamageTypes.DMG_ICE:
                    return "particle_bolt_of_cyriro_ice";
                case DamageTypes.DMG_POISON:
                    return "particle_bolt_of_cyriro_poison";
                case DamageTypes.DMG_STARLIGHT:
                    return "particle_bolt_of_cyriro_starlight";
                case DamageTypes.DMG_PURPLE:
                    return "particle_bolt_of_cyriro_purple";
                default:
                    // Unmapped elements, typeless included, fall back to the fire particle.
                    return "particle_bolt_of_cyriro_fire";
            }
        }
    }
}
