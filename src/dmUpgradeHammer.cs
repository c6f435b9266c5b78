/*
 * An upgrade hammer consumable that holds one magic modifier, an upgrade type and a bonus.
 * GenerateEnchantAtRandom or GenerateEnchant sets the enchant. Each of them, and PostLoadCleanup,
 * then calls UpdateUseOnItemData, which rebuilds the special power, its targeted item classes and
 * the description from those fields. Saves store the modifier, type and friendly name in a
 * dmUpgradeHammer element ahead of the consumable data, read back by position.
 */
using Microsoft.Xna.Framework;
using System.Xml;


/// <summary>
///  Upgrade hammers apply an enchant to an item the player is carrying. Most of the work is done by a use-on-item special power.
/// </summary>
namespace DungeonMans
{
    /// <summary>
    /// Saved as its int value, so the member order fixes the stored numbers: armor 0, weapon 1,
    /// shield 2.
    /// </summary>
    public enum UpgradeHammerType
    {
        armor = 0,
        weapon,
        shield
    }


    public class dmUpgradeHammer : dmConsumable
    {
        public string strMagicModifierArcToApply;
        public UpgradeHammerType upgradeType;                   // weapon, armor or shield?
        string strFriendlyNameOfEnchant;                        // for showing to player in use on item powers
        /// <summary>
        /// In GetName, a positive value shows as a yellow + suffix and a negative one in red, while
        /// 0 adds nothing. This class does not write it to saves.
        /// </summary>
        public int iBonusToApplyToHammeredItem;

        

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmUpgradeHammer; the bonus is not copied.
            dmUpgradeHammer hammerArchetype = (dmUpgradeHammer)_arc;
            this.strMagicModifierArcToApply = hammerArchetype.strMagicModifierArcToApply;
            this.upgradeType = hammerArchetype.upgradeType;
            this.strFriendlyNameOfEnchant = hammerArchetype.strFriendlyNameOfEnchant;
            base.InitFromArchetype(_arc);
            // Reset after the base call, overriding whatever identification the consumable copy
            // set; UpdateUseOnItemData later sets it back to true.
            this.bIsIdentified = false;
        }

        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmUpgradeHammer");
            {
                writer.WriteElementString("arc", this.strMagicModifierArcToApply);
                // The type is written as its number, e.g. shield as 2.
                writer.WriteElementString("upgradetype", ((int)this.upgradeType).ToString());
                writer.WriteElementString("friendlyname", this.strFriendlyNameOfEnchant);
            }
            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }
        
        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmUpgradeHammer")
            {
                // The three fields are read by position, not by name, so they must appear in the
                // order WriteItemToSaveGame writes them.
                reader.Read();
                {
                    this.strMagicModifierArcToApply = reader.ReadElementContentAsString();
                    this.upgradeType = (UpgradeHammerType)reader.ReadElementContentAsInt();
                    this.strFriendlyNameOfEnchant = reader.ReadElementContentAsString();
                             
                }
                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }

        public void GenerateEnchantAtRandom(UpgradeHammerType _upgradeType, int iLevel )
        {
            this.upgradeType = _upgradeType;
            this.strMagicModifierArcToApply = dmUtilities.RollOnTable("tt_generic_good_prefixes_weapons_01", 0);


            string garbage = "";
            // Only the modifier's display name is kept; its description goes to a local that is
            // discarded.
            dmUtilities.theGame.GetMagicModifierInfo(strMagicModifierArcToApply).GetNameAndDescription(ref strFriendlyNameOfEnchant, ref garbage);

            // The bonus grows by 1 every 4 levels: levels 0 to 3 give 1, and level 9 gives 3,
            // since 9 / 4 is 2 in integer division.
            this.iBonusToApplyToHammeredItem = (iLevel / 4) + 1;

            UpdateUseOnItemData();
        }

        // for unique upgrade hammers and such
        public void GenerateEnchant(UpgradeHammerType _upgradeType, string strArc, int iPlus)
        {
            this.strMagicModifierArcToApply = strArc;
            this.iBonusToApplyToHammeredItem = iPlus;
            this.upgradeType = _upgradeType;

            string garbage = "";
            dmUtilities.theGame.GetMagicModifierInfo(strMagicModifierArcToApply).GetNameAndDescription(ref strFriendlyNameOfEnchant, ref garbage);


            UpdateUseOnItemData();
        }


        /// <summary>
        /// Hammers never count as bulk items, skipping every check the consumable version makes.
        /// </summary>
        public override bool IsBulkItem()
        {
            return false;
       }

        public void UseItem()
        {
            
        }

   

        public void ApplyUpgradeToItem(dmItem item)
        {
        }

        /// <summary>
        /// Builds e.g. 'Weapon Upgrade Hammer: Keen', which bonus 2 turns into '^3Weapon Upgrade
        /// Hammer: Keen+2^7'. A bonus of -1 gives '^1...Keen-1^7', since the minus sign comes from
        /// the number itself.
        /// </summary>
        public override string GetName()
        {
            string retString = "Upgrade Hammer";

            switch (this.upgradeType)
            {
                case UpgradeHammerType.armor:
                    retString = "Armor " + retString;
                    break;
                case UpgradeHammerType.weapon:
                    retString = "Weapon " + retString;
                    break;
                case UpgradeHammerType.shield:
                    retString = "Shield " + retString;
                    break;

            }
            if (this.strFriendlyNameOfEnchant != "")
            {
                retString += ": " + this.strFriendlyNameOfEnchant;
            }

            if (this.iBonusToApplyToHammeredItem > 0)
            {
                retString = "^3" + retString + "+" + this.iBonusToApplyToHammeredItem + "^7";
            }

            if (this.iBonusToApplyToHammeredItem < 0)
            {
                retString = "^1" + retString + this.iBonusToApplyToHammeredItem + "^7";
            }


            return retString;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // Base cleanup runs first, then the power and description are rebuilt from the loaded
            // fields.
            base.PostLoadCleanup(theGame);
            UpdateUseOnItemData();
        }

        /// <summary>
        /// Marks the hammer identified and magical, takes a fresh sp_upgrade_hammer_power object
        /// from the generation data, and sets which item classes it may target by upgrade type.
        /// Weapon hammers also accept dmPsychoFocus.
        /// </summary>
        public void UpdateUseOnItemData()
        {
            this.bIsIdentified = true;
            this.bIsMagic = true;
            dmGame theGame = dmUtilities.theGame;

            // The hammer uses a use-on-item power to pick the item that gets the enchant.
            this.uniqueSpecialPowerInstance = (dmSpecialPower)theGame.GetNewGenerationDataArchetype("sp_upgrade_hammer_power");
            this.uniqueSpecialPowerInstance.bPowerIsUsedOnItem = true;

            string strItemType = "";
            switch (this.upgradeType)
            {
                case UpgradeHammerType.armor:
                    strItemType = "piece of armor";
                    this.uniqueSpecialPowerInstance.SetItemTypesPowerShouldTargetString("dmArmor");
                    break;
                case UpgradeHammerType.weapon:
                    strItemType = "weapon";
                    this.uniqueSpecialPowerInstance.SetItemTypesPowerShouldTargetString("dmWeapon,dmPsychoFocus");
                    break;
                case UpgradeHammerType.shield:
                    strItemType = "shield";
                    this.uniqueSpecialPowerInstance.SetItemTypesPowerShouldTargetString("dmShield");
                    break;

            }

            // The prompt and the description both use the friendly enchant name. The description
            // is then copied into the power's menu text, so it must be set before
            // SetStrMenuDescription.
            this.uniqueSpecialPowerInstance.strActiveEffectInfo = "Which ^5" + strItemType + "^7 will you apply ^5" + this.strFriendlyNameOfEnchant + "^7 to?";
            this.strDescription = "Adds ^5" + this.strFriendlyNameOfEnchant + "^7 to one ^5" + strItemType + "^7. 100% Success on first hammer, ^1future hammers will probably destroy the item!^7";
            this.uniqueSpecialPowerInstance.SetStrMenuDescription(strDescription);
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "Upgrade";            
            // The description comes from UpdateUseOnItemData; only lines past the first 3 are
            // returned.
            strData = GetDescription();
            int linesUsed = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData, new Vector2(0f, 0f), 160, true);
            if (linesUsed <= 3)
            {
                return 0;
            }

            return (linesUsed - 3);
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            // Without a modifier there are no secondary lines.
            if (this.strMagicModifierArcToApply == null || this.strMagicModifierArcToApply == "")
                return 0;

            int oldIndex = index;

            dmMagicModifier magicModifier = dmUtilities.theGame.GetMagicModifierInfo(this.strMagicModifierArcToApply);
            // Writes the friendly name, then lets the modifier append its own lines and advance
            // index; the returned count covers both.
            strData[index++] = this.strFriendlyNameOfEnchant;
            magicModifier.GetModifierStrings(ref strData, ref index);

            return (index - oldIndex);
        }



    }
}
