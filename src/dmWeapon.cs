/*
 * Defines a weapon item whose data comes from a definition's key/value pairs or a copied
 * archetype; its damage is kept as a dice-style text string. GetDamage turns that string into one
 * DamageData. It reads a value, the maximum or the average through dmUtilities, adds the magic
 * plus, and adds stat bonuses when a wielder is given. Those bonuses depend on whether the weapon
 * is ranged, a wizard staff or melee. StepUpDamageOrArmor rewrites the string for scaling, and the
 * save methods write and read it in a dmWeapon element placed before the base item data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    public class dmWeapon : dmEquippable
    {
        /// <summary>
        /// StepUpDamageOrArmor handles two formats. One is a plain number such as "5". The other is
        /// a count, "d", a side count and an optional "+" or "-" suffix, such as "2d6+3".
        /// </summary>
        public String damageString;
        public dmSprite rangedAttackSprite;
        public String rangedAttackSpriteName;
        public String rangedAttackParticleName;
        protected String strAttackParticle;
        public int iRange;
        protected String sfxAttack;
        public bool bProcIfAvailableInsteadOfAttack;
        public String strProcManaCost;
        public String strBaseMultiAttacks;

        /// <summary>
        /// A weapon is one-handed until the archetype or the hands key says otherwise. It starts
        /// with an empty proc mana cost rather than null.
        /// </summary>
        public dmWeapon()
        {
            requiredEquipHands = 1;

            strProcManaCost = "";
        }

        /// <summary>
        /// Copies every weapon field from the archetype before the base class copies the shared
        /// item fields. The cast throws if _arc is not a dmWeapon.
        /// </summary>
        public override void InitFromArchetype( dmObject _arc )
        {
            dmWeapon arc = (dmWeapon)_arc;

            damageString = arc.damageString;
            requiredEquipHands = arc.requiredEquipHands;
            rangedAttackSprite = arc.rangedAttackSprite;
            rangedAttackSpriteName = arc.rangedAttackSpriteName;
            rangedAttackParticleName = arc.rangedAttackParticleName;
            sfxAttack = arc.sfxAttack;
            strBaseMultiAttacks = arc.strBaseMultiAttacks;

            iRange = arc.iRange;
            strAttackParticle = arc.strAttackParticle;
            bProcIfAvailableInsteadOfAttack = arc.bProcIfAvailableInsteadOfAttack;
            strProcManaCost = arc.strProcManaCost;

            base.InitFromArchetype( _arc );
        }

        public override void BuildFromEntityDef( dvDefInfo def )
        {
            String strKey = null,
                   strValue = null;

            def.ResetCounter();
            while( def.GetKeyAndValue( ref strKey, ref strValue ) )
            {
                strKey = strKey.ToLowerInvariant();
                switch( strKey )
                {
                    // Sprite names and most values are lowercased, but the display name keeps its
                    // case.
                    case "sprite":
                        strValue = strValue.ToLowerInvariant();
                        spriteName = strValue;
                        break;
                    case "name":
                        Name = strValue;
                        break;
                    case "damage":
                        damageString = strValue.ToLowerInvariant();
                        break;
                    case "hands":
                        requiredEquipHands = dmUtilities.GetIntValue( strValue.ToLowerInvariant() );
                        break;
                    case "rangedattacksprite":
                        rangedAttackSpriteName = strValue.ToLowerInvariant();
                        break;
                    case "rangedattackparticle":
                        rangedAttackParticleName = strValue.ToLowerInvariant();
                        break;
                    case "basemultiattacks":
                        strBaseMultiAttacks = strValue.ToLowerInvariant();
                        break;
                    case "range":
                        iRange = dmUtilities.GetIntValue( strValue.ToLowerInvariant() );
                        break;
                    case "attacksfx":
                        sfxAttack = strValue.ToLowerInvariant();
                        break;
                    case "attackparticle":
                        strAttackParticle = strValue.ToLowerInvariant();
                        break;
                    // attackparticle and basicattackparticle fill the same field, so whichever
                    // comes later in the definition wins.
                    case "basicattackparticle":
                        strAttackParticle = strValue.ToLowerInvariant();
                        break;
                    case "procasattack":
                        bProcIfAvailableInsteadOfAttack = dmUtilities.ParseBoolean( strValue );
                        break;
                    case "procmana":
                        strProcManaCost = strValue.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef( def );

        }

        /// <summary>
        /// Rebuilds damage, multi-attack and range from the named archetype, then steps damage up
        /// once per rank, so "2d6" at 2 ranks becomes "3d7" and then "4d8". An unknown or
        /// non-weapon archetype returns at once, without calling the base class.
        /// </summary>
        protected override void ScaleItemInternal( int iRanks, string strArchetype )
        {
            dmWeapon archetype = dmUtilities.theGame.GetItemArchetype( strArchetype ) as dmWeapon;

            if( archetype == null )
                return;

            damageString = archetype.damageString;
            strBaseMultiAttacks = archetype.strBaseMultiAttacks;
            iRange = archetype.iRange;

            SetItemTier( archetype.GetItemTier() );

            for( int i = 0; i < iRanks; ++i )
            {
                StepUpDamageOrArmor( 1 );
            }

            base.ScaleItemInternal( iRanks, strArchetype );
        }

        /// <summary>
        /// An explicit pickup sound wins. Otherwise every weapon falls back to the shared weapon
        /// pickup sound.
        /// </summary>
        public override string GetPickupSFX()
        {
            if( !String.IsNullOrEmpty( strPickupSFX ) )
                return strPickupSFX;
            return "pickup_weapon";
        }

        public virtual String GetDamageString()
        {
            return damageString;
        }

        public virtual String GetAttackEffectString( int attackRange = 1 )
        {
            return strAttackParticle;
        }

        public virtual dmEmitter GetAttackEmitter()
        {
            return null;
        }

        /// <summary>
        /// Only bows have a launch sound; any other weapon gets null.
        /// </summary>
        public virtual String GetAttackLaunchSound()
        {
            if( ( itemInfoFlags & (ulong)ItemInformation.INFO_BOW ) > 0 )
            {
                return "weapon_bow_fire";
            }


            return null;
        }

        /// <summary>
        /// An attack sound from the definition wins. Otherwise the first matching flag, in the
        /// order sword, axe, hammer, staff, bow, picks the sound. A weapon flagged both axe and bow
        /// therefore sounds like an axe, and an unflagged weapon uses the sword hit.
        /// </summary>
        public virtual String GetAttackImpactSound()
        {
            if( sfxAttack != null )
                return sfxAttack;

            if( ( itemInfoFlags & (ulong)ItemInformation.INFO_SWORD ) > 0 )
            {
                return "weapon_1h_sword_hit";
            }
            else if( ( itemInfoFlags & (ulong)ItemInformation.INFO_AXE ) > 0 )
            {
                return "weapon_1h_axe_hit";
            }
            else if( ( itemInfoFlags & (ulong)ItemInformation.INFO_HAMMER ) > 0 )
            {
                return "weapon_1h_blunt_hit";
            }
            else if( ( itemInfoFlags & (ulong)ItemInformation.INFO_MAGIC_STAFF ) > 0 )
            {
                return "weapon_wizard_staff_hit";
            }
            else if( ( itemInfoFlags & (ulong)ItemInformation.INFO_BOW ) > 0 )
            {
                return "weapon_arrow_hit";
            }

            return "weapon_1h_sword_hit";
        }

        /// <summary>
        /// bMaxDamage selects MaxIntValueFrom over GetIntValue for the same string, and subclasses
        /// can change that string through GetDamageString.
        /// </summary>
        protected virtual Int32 BasicDamageNumberBeforeModifiers( bool bMaxDamage )
        {
            if( bMaxDamage )
            {
                return dmUtilities.MaxIntValueFrom( GetDamageString() );
            }

            return dmUtilities.GetIntValue( GetDamageString() );
        }

        public virtual Int32 AverageDamageNumberBeforeModifiers()
        {
            return dmUtilities.AverageIntValueFrom( GetDamageString() );
        }

        protected virtual DamageTypes GetDamageType()
        {
            return DamageTypes.DMG_MELEE;
        }

        public virtual List<DamageData> GetDamage( bool bGetMaxDamage, bool bGetAverageDamage, dmCreature wielder )
        {
            List<DamageData> returnList = new List<DamageData>();

            int value = 0;

            // returns the value before and modifiers like critical hits and such.
            if( bGetAverageDamage )
            {
                value = AverageDamageNumberBeforeModifiers();
            }
            else
            {
                value = BasicDamageNumberBeforeModifiers( bGetMaxDamage );
            }
            // Nothin's better than a free point of damage, eh?
            if( value < 1 )
                value = 1;

            // The magic plus adds a triangular bonus (p² + p) / 2: +1 adds 1, +3 adds 6 and -1
            // adds 0. The floor of 1 is applied before this bonus and before the wielder bonuses.
            value += ( iMagicPlusToItem * iMagicPlusToItem + iMagicPlusToItem ) / 2;

            if( wielder != null )
            {
                // Any stored bonus for the next attack is added here; this method only reads it.
                value += wielder.iBonusDamageToNextAttack;

                // ranged weapons use dexterity.
                if( this is dmRangedWeapon )
                {
                    // Ranged bonus example, with Skills, Stremf and Cyriro all 10 at level 3: 1.8
                    // + 1.2 + 1.5 = 4.5, plus 4.5 × 0.3 × 2 = 2.7, gives 7.2, truncated to 7.
                    float extraDamage = wielder.currentStats[(int)CharacterStat.STAT_Skills] * 0.18f;
                    extraDamage += wielder.currentStats[(int)CharacterStat.STAT_Stremf] * 0.12f;
                    extraDamage += wielder.currentStats[(int)CharacterStat.STAT_Cyriro] * 0.15f;

                    // higher level creatures are stronger.
                    extraDamage += extraDamage * 0.3f * ( wielder.iLevel - 1 );

                    value += (int)extraDamage;

                    // if this bro is a ranger, consider how the focusing stuff works.
                    if( ( wielder.enabledClassFeatures & (ulong)ClassFeatures.ranger_focus ) > 0 )
                    {
                        // The focus bonus applies only while iRangerFocusRounds is 0. With Skills
                        // 10 at level 3 it adds 10 / 4 + 3 = 5, using integer division.
                        if( wielder.iRangerFocusRounds == 0 )
                        {
                            value += wielder.currentStats[(int)CharacterStat.STAT_Skills] / 4 + wielder.iLevel;
                        }
                    }
                }
                    // magic staffs and wands use intelligence.
                else if( this is dmWizardStaff )
                {
                    // Staff bonus example, with Cyriro 10 and Stremf 10 at level 3: 3 + 1 = 4,
                    // plus 4 × 0.2 × 2 = 1.6, gives 5.6, truncated to 5.
                    float extraDamage = wielder.currentStats[(int)CharacterStat.STAT_Cyriro] * 0.3f;
                    extraDamage += wielder.currentStats[(int)CharacterStat.STAT_Stremf] * 0.1f;

                    // higher level creatures are stronger.
                    extraDamage += extraDamage * 0.2f * ( wielder.iLevel - 1 );

                    value += (int)extraDamage;
                }
                else
                {
                    // Melee bonus example, with Stremf 12 at level 1: 12 × 0.25 = 3 and no level
                    // scaling, since level 1 multiplies by 0.
                    float extraDamage = wielder.currentStats[(int)CharacterStat.STAT_Stremf] * 0.25f;

                    // higher level creatures are stronger.
                    extraDamage += extraDamage * 0.3f * ( wielder.iLevel - 1 );

                    value += (int)extraDamage;
                }

                // After a miss, each salty modifier adds 20% of the damage so far, so two salty
                // modifiers turn 10 into 14.
                if( wielder.bLastAttackMissed )
                {
                    float salt = 0;
                    foreach( dmMagicModifier mod in magicModifiers )
                    {
                        if( mod.bSalty )
                            salt += 0.2f;
                    }

                    value += (int)( value * salt );
                }
            }


            // One entry is returned, typed by GetDamageType, which gives melee unless a subclass
            // overrides it.
            DamageData singleDamage = new DamageData( value, GetDamageType() );


            returnList.Add( singleDamage );

            return returnList;
        }

        /// <summary>
        /// Returning true hides this weapon from the inventory list for the given doll position.
        /// Only position 8 is filtered here.
        /// </summary>
        public override bool SpecialDisallowFromInventoryList( int iDollPosition, dmCreature checkCreature )
        {
            if( iDollPosition == 8 )
            {
                // two handed weapons should not show up in the second hand
                if( ( itemInfoFlags & (ulong)ItemInformation.INFO_2H ) > 0 )
                {
                    return true;
                }

                // one handed weapons only show up in the second hand with the matching proficiency.
                if( ( itemInfoFlags & (ulong)ItemInformation.INFO_1H ) > 0 )
                {
                    // A one-handed weapon appears in this slot only for a creature with the
                    // dual-wield (off-hand) proficiency, bit 4096.
                    if( ( checkCreature.proficientEquippableTypes & 4096ul ) == 0 )
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a short type label, such as "2H Sword" for a two-handed sword, then passes it to
        /// GetCanEquipString. Several type flags run together without spaces.
        /// </summary>
        public override String GetItemDataString()
        {
            String temp = "";

            if( ( itemInfoFlags & (ulong)ItemInformation.INFO_2H ) > 0 )
            {
                temp += "2H ";
            }
            if( ( itemInfoFlags & (ulong)ItemInformation.INFO_1H ) > 0 )
            {
                temp += "1H ";
            }

            if( ( itemInfoFlags & ( (ulong)ItemInformation.INFO_SWORD ) ) > 0 )
            {
                temp += "Sword";
            }
            if( ( itemInfoFlags & ( (ulong)ItemInformation.INFO_AXE ) ) > 0 )
            {
                temp += "Axe";
            }
            if( ( itemInfoFlags & ( (ulong)ItemInformation.INFO_HAMMER ) ) > 0 )
            {
                temp += "Hammer";
            }
            if( ( itemInfoFlags & ( (ulong)ItemInformation.INFO_BOW ) ) > 0 )
            {
                temp += "Bow";
            }
            if( ( itemInfoFlags & ( (ulong)ItemInformation.INFO_MAGIC_STAFF ) ) > 0 )
            {
                temp += "Staff";
            }
            if( ( itemInfoFlags & ( (ulong)ItemInformation.INFO_POLEARM ) ) > 0 )
            {
                temp += "Polearm";
            }

            return GetCanEquipString( temp );
        }

        protected override int GetItemDataPrimaryStrings( ref String strType, ref String strBigNumber, ref String strData, dmItem comparisonItem )
        {
            // In hex mode the comparison difference is formatted in hexadecimal, but the magic
            // plus itself is not.
            String format = dmUtilities.theGame.bHexMode ? "X" : "";
            strType = GetItemDataString();

            strBigNumber = damageString;

            if( iMagicPlusToItem > 0 )
                strBigNumber += "+" + iMagicPlusToItem.ToString();
            else if( iMagicPlusToItem < 0 )
                strBigNumber += iMagicPlusToItem.ToString();

            strData = "Attack Damage";

            if( comparisonItem != null && comparisonItem is dmWeapon )
            {
                int iThisItemValue = 0;
                int iCompValue = 0;

                iThisItemValue = ( (dmWeapon)comparisonItem ).AverageDamageNumberBeforeModifiers();
                iThisItemValue += comparisonItem.iMagicPlusToItem;

                iCompValue = AverageDamageNumberBeforeModifiers();
                iCompValue += iMagicPlusToItem;

                // The difference is this weapon's average plus magic minus the comparison
                // weapon's. An average of 5 at +2 against 4 at +0 shows " ^5(+3)^7", and a loss
                // shows its size after "^1(-".
                int iDiffNum = iCompValue - iThisItemValue;
                if( iDiffNum > 0 )
                {
                    strBigNumber += " ^5(+" + iDiffNum.ToString( format ) + ")^7";
                }
                else if( iDiffNum < 0 )
                {
                    strBigNumber += " ^1(-" + Math.Abs( iDiffNum ).ToString( format ) + ")^7";
                }
            }

            return 0;
        }

        /// <summary>
        /// Raises the die count by one and the side count by iSteps, keeping the text after the
        /// first sign, so "2d6+3" with 1 step becomes "3d7+3". A string with no "d", such as "5",
        /// just gains "d2" and stops.
        /// </summary>
        public override void StepUpDamageOrArmor( int iSteps )
        {
            if( String.IsNullOrEmpty( damageString ) )
                return;

            if( !damageString.Contains( "d" ) )
            {
                damageString += "d2";
                return;
            }

            String[] computeString = damageString.Split( 'd' );
            int iPreD = dmUtilities.GetIntValue( computeString[0] );

            iPreD++;

            char[] separators = { '+', '-' };
            String[] postD = computeString[1].Split( separators );
            int iPostD = dmUtilities.GetIntValue( postD[0] );

            iPostD += iSteps;

            damageString = iPreD.ToString() + "d" + iPostD.ToString();
            if( postD.Length > 1 )
            {
                damageString = damageString + "+" + postD[1];
            }
        }

        /// <summary>
        /// Writes the dmWeapon element before the base data, which is the order
        /// ReadItemFromSaveGame expects when it reads its own element first.
        /// </summary>
        public override void WriteItemToSaveGame( EvlatroWriter_XML writer )
        {
            writer.WriteStartElement( "dmWeapon" );
            writer.WriteElementString( "damagestring", damageString );
            writer.WriteEndElement();

            base.WriteItemToSaveGame( writer );
        }

        public override void ReadItemFromSaveGame( XmlReader reader, dmGame theGame )
        {
            // Saves older than this version carry no dmWeapon element. Reading then goes straight
            // to the base item data, and damageString keeps whatever it already held.
            if( itemVersion >= DungeonmansItemVersions.SAVE_VERSION_4_0_0_ALPHA_48 )
            {
                if( reader.NodeType == XmlNodeType.Element && reader.Name == "dmWeapon" )
                {
                    reader.Read();
                    while( reader.NodeType != XmlNodeType.EndElement )
                    {
                        if( reader.Name == "damagestring" )
                            damageString = reader.ReadElementContentAsString();
                    }

                    reader.ReadEndElement();
                }
            }

            base.ReadItemFromSaveGame( reader, theGame );
        }

        /// <summary>
        /// The base unleash runs first. damageString is then replaced by one generated from the
        /// rank and the item's type flags, overwriting any earlier value.
        /// </summary>
        public override void UnleashItem( int iRank )
        {
            base.UnleashItem( iRank );
            damageString = dmUtilities.GenerateUnleashedDamageString( iRank, (ItemInformation)itemInfoFlags );
        }
    }
}
