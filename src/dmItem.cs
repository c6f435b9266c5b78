/*
 * Models a game item: it is built from definition key/value pairs, copied from an archetype into
 * new instances, saved to and loaded from XML, and turned into a displayed name, tooltip lines and
 * shop prices from its magic modifiers. It also carries an item through mouse drag-and-drop
 * between the inventory list, hotbar slots and paper doll. The magicModifiers list is the state
 * most methods share. Methods that change it clear displayMagicModifier so the combined tooltip
 * modifier is rebuilt on the next display, and most of them also rerun
 * AdjustEnchantmentBonusBasedOnModifiers to recompute iMagicPlusToItem. Loading happens in two
 * steps: ReadItemFromSaveGame keeps renown boon counts in loadtimeBoons, and PostLoadCleanup
 * replays them through GrantRenownBoonToItem to rebuild renown state that the save never holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Reflection;

namespace DungeonMans	{
	/// <summary>
	/// Implements IHotbarable on the item itself, so the item object is what hotbar slots,
	/// inventory slots and the mouse cursor hold during a drag.
	/// </summary>
	public class dmItem : dmObject, IHotbarable
    {
        public string spriteName;
        public dmSprite sprite;
        public int spriteXVariance;
        /// <summary>
        /// Alias for strDescription, so anything set here is what GetDescription returns and what
        /// InitFromArchetype copies.
        /// </summary>
        public string ComedyMarkovDescription { get => strDescription; set => strDescription = value; }
        /// <summary>
        /// Alias for strSubDescription, the same backing field GetSubDescription reads.
        /// </summary>
        public string ComedyMarkovSubDescription { get => strSubDescription; set => strSubDescription = value; }
        /// <summary>
        /// Bit mask checked by CanAddEnchantment. A modifier with non-zero flags is refused unless
        /// every one of its bits is also set here.
        /// </summary>
        public ulong itemInfoFlags;
        public bool bIsMagic;
        public bool bIsIdentified;
        /// <summary>
        /// Set by the "identified" definition key. OnPickedUp and PostLoadCleanup then force
        /// bIsIdentified, but not for dmConsumable items.
        /// </summary>
        public bool bShouldAlwaysBeIdentified;
        public bool bDangerousItem;
        public bool bHasBeenSpiderSensed;
        public string unidFlavorText;
        public string flavorText;
        public bool bDrawItemCardAsConsumable;
        /// <summary>
        /// flavorText is written to the save as unique_flavor only when this is true; otherwise the
        /// loaded item keeps the flavor text copied from its archetype.
        /// </summary>
        public bool bHasUniqueFlavorText;
        protected string strDescription;
        protected string strSubDescription;
        /// <summary>
        /// Starts at 1 and is written only when above 1, so a save with no bulk element loads back
        /// as 1.
        /// </summary>
        protected int bulkItemCount = 1;
        /// <summary>
        /// Created on demand by SetScriptVar, or replaced wholesale when a save holds
        /// numscriptvars. It is written count-first, with each key used as the element name.
        /// </summary>
        protected Dictionary<string, string> scriptVarDictionary;

        public string unidName;
        public string strUnidentifiedItemNameTable;

        public bool bEquipped;
        protected int iValue;
        /// <summary>
        /// Always written to the save, even when zero, unlike most fields here.
        /// </summary>
        public int iInventoryID;
        public int iMagicPlusToItem;
        /// <summary>
        /// Backing list for the virtual magicModifiers property. UpdateRenownMagicModifier reads
        /// this field directly rather than going through the property.
        /// </summary>
        private List<dmMagicModifier> actualMagicModifiers;
        /// <summary>
        /// Lowercased archetype names taken from magicmodifier* definition keys. InitFromArchetype
        /// resolves them into live modifiers, loading skips saved modifiers with these names so
        /// they are not added twice, and PurifyItem reads this list from the archetype to restore
        /// them.
        /// </summary>
        protected List<string> strEntityDefMagicMods;
        /// <summary>
        /// Cached merge of all magicModifiers, built lazily in
        /// GetItemDataSecondaryStrings_Internal. Any change to the modifier list must null it so
        /// the tooltip is rebuilt.
        /// </summary>
        public dmMagicModifier displayMagicModifier;
        /// <summary>
        /// Strings that CanAddEnchantment refuses. They are compared with the name a modifier
        /// reports through GetNameAndDescription, not with its archetype name.
        /// </summary>
        public List<string> sealedMagicMods;

        public bool bUniqueItem;
        public bool bLegendary;
        public bool bHasUniqueName;
        /// <summary>
        /// Lets an item with a unique name still stack; DoesNamePreventStacking reads it.
        /// </summary>
        public bool bButStackThemAnyway;
        public bool bRenownItem;
        public bool bInventoryLocked;

        public bool bNewItem;
        public bool bCanBeStacked;
        /// <summary>
        /// The definition's sortscore plus the category score that InitFromArchetype adds on top.
        /// </summary>
        public int iSortingScore;

        /// <summary>
        /// Empty until GenerateUniqueTagIfYouDontHaveOne, SetUniqueItemTag or a load fills it, and
        /// written only when non-empty.
        /// </summary>
        private string strUniqueItemTag = "";

        public List<Proc> procsOnTakeDamage;
        public List<Proc> procsOnSuccessfulHit;
        /// <summary>
        /// Set by either the "tier" or the "rank" definition key. It also sets the enchantment cap
        /// shown in tooltips (tier + 2) and must match for two items to stack.
        /// </summary>
        protected int itemTier;
        public eItemSet itemSet = eItemSet.none;
        public string strPickupSFX;
        public dmSpecialPower uniqueSpecialPowerInstance;
        /// <summary>
        /// Shown in tooltips as "Hammered x N" and reset to zero by PurifyItem.
        /// </summary>
        public int iHammerCount;
        public bool bHamOilApplied;
        public bool bStorebought;
        /// <summary>
        /// Overwritten on load from the "ivn", "ItemVersionNumber" or "itemversion" element.
        /// </summary>
        public DungeonmansItemVersions itemVersion = DungeonmansItemVersions.ItemVersion_1_6_Unleashed;
        public int iUnleashedRank;
        public int iBonusUnleashedHealth;
        public float fBonusUnleashedStamina;
        public float fBonusUnleashedMana;
        public int iWardingRank;
        public string strWardingDice;
        /// <summary>
        /// Added to iValue in GetItemBaseValue and also inside the enchantment price formula, so it
        /// is counted twice once the item has a plus.
        /// </summary>
        public int iCostModifier;

        /// <summary>
        /// Items with this flag are never put back in the inventory list by the drag-and-drop
        /// handlers, and they stay in their hotbar slot when dragged out.
        /// </summary>
        public bool bDefaultItemNoInventory;

        public string strDisguiseSprite;
        public string strDisguiseSpriteIdleAnim;
        public bool bCausesDisguise;

        protected string strScaleTable;
        protected int iItemScaleRanks;
        /// <summary>
        /// First modifier of the chain that ScaleUpEnchantments walks through
        /// strNextMagicModToScaleTo.
        /// </summary>
        protected string strScaleItemMagicMod;

        public string script_onItemCreate;
        public string script_onItemStep;
        /// <summary>
        /// Looked up by name as a method of dmItemScripts when the item is removed from the game.
        /// </summary>
        public string script_onRemoveFromGame;

        public bool bAlwaysUseSmallFontInItemList;

        public bool bVanishOnAreaChange;
        /// <summary>
        /// Parsed by GetQuantityOnPickup; an empty value means one.
        /// </summary>
        protected string strQuantityOnPickup;
public string itemType;
        //DynamicRenown Data
        private Dictionary<string, string> evolutionEffectsFromRenownVars;
        /// <summary>
        /// Maps boon archetype name to how many times it was granted. When non-empty it gives
        /// GetName renown styling and appended boon names, blocks stacking, and is saved with each
        /// boon name as its own element tag.
        /// </summary>
        public Dictionary<string, int> renownBoonsOnItem;
        /// <summary>
        /// Holds boon counts read from a save until PostLoadCleanup replays them, after which it is
        /// set back to null.
        /// </summary>
        private Dictionary<string, int> loadtimeBoons;

        /// <summary>
        /// Virtual, so subclasses can present a different list; the base simply exposes
        /// actualMagicModifiers.
        /// </summary>
        public virtual List<dmMagicModifier> magicModifiers
        {
            get => actualMagicModifiers;
            set => actualMagicModifiers = value;
        }

        public virtual int GetItemTier()
        {
            return itemTier;
        }

        public virtual void SetItemTier(int i)
        {
            itemTier = i;
        }

        public string GetUniqueItemTag()
        {
            return strUniqueItemTag;
        }

        public void SetUniqueItemTag(string newTag)
        {
            strUniqueItemTag = newTag;
        }

        /// <summary>
        /// Builds the tag from the archetype name and object id; an item with id 42 gets its
        /// archetype name followed by "_42". An existing non-empty tag is kept.
        /// </summary>
        public void GenerateUniqueTagIfYouDontHaveOne()
        {
            if (String.IsNullOrEmpty(strUniqueItemTag))
            {
                strUniqueItemTag = ArchetypeName + "_" + m_id.ToString();
            }
        }
           

        /// <summary>
        /// Every list starts non-null, so InitFromArchetype, BuildFromEntityDef and loading can
        /// append without checks.
        /// </summary>
        public dmItem() : base()
        {

            bEquipped = false;
            iValue = 1;
            iMagicPlusToItem = 0;

            magicModifiers = new List<dmMagicModifier>();
            strEntityDefMagicMods = new List<string>();
            sealedMagicMods = new List<string>();

            bCanBeStacked = false;

            procsOnTakeDamage = new List<Proc>();
            procsOnSuccessfulHit = new List<Proc>();

            itemSet = eItemSet.none;

            itemVersion = DungeonmansItemVersions.ItemVersion_1_6_Unleashed;

            strUniqueItemTag = "";
        }
        /// <summary>
        /// Copies the archetype's fields into this new instance. Fields that describe per-item
        /// state (plus, hammer count, unleashed rank, renown boons) are not copied and keep their
        /// constructor values.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmItem item = (dmItem)_arc;
            spriteName = item.spriteName;
            sprite = item.sprite;
            spriteXVariance = item.spriteXVariance;
            flavorText = item.flavorText;
            unidFlavorText = item.unidFlavorText;
            strDescription = item.strDescription;
            strSubDescription = item.strSubDescription;
            unidName = item.unidName;
            bIsMagic = item.bIsMagic;
            bShouldAlwaysBeIdentified = item.bShouldAlwaysBeIdentified;
            iValue = item.iValue;

            bUniqueItem = item.bUniqueItem;
            bLegendary = item.bLegendary;
            bRenownItem = item.bRenownItem;
            strUnidentifiedItemNameTable = item.strUnidentifiedItemNameTable;
            bDangerousItem = item.bDangerousItem;
            bCanBeStacked = item.bCanBeStacked;

            itemTier = item.itemTier;
            itemSet = item.itemSet;
            itemType = item.itemType;
            bDrawItemCardAsConsumable = item.bDrawItemCardAsConsumable;
            strPickupSFX = item.strPickupSFX;

            // The names get a fresh list so later changes do not reach the archetype's list.
            strEntityDefMagicMods = new List<string>();
            dmUtilities.AddAllItemsFrom(strEntityDefMagicMods, item.strEntityDefMagicMods);
            // Each named modifier is fetched from the game's archetype data and appended, so a new
            // item starts with its defined enchantments.
            foreach (string arcName in item.strEntityDefMagicMods)
            {
                dmMagicModifier perm = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(arcName);
                this.magicModifiers.Add(perm);
            }

            dmUtilities.AddAllItemsFrom(procsOnSuccessfulHit, item.procsOnSuccessfulHit);
            dmUtilities.AddAllItemsFrom(procsOnTakeDamage, item.procsOnTakeDamage);

            iSortingScore = item.iSortingScore;
            // Adds the category score on top of the archetype's value; the archetype's own score
            // is left as it was.
            iSortingScore += dmUtilities.GetItemCategorySortScore(this);

            bCausesDisguise = item.bCausesDisguise;
            strDisguiseSprite = item.strDisguiseSprite;
            strDisguiseSpriteIdleAnim = item.strDisguiseSpriteIdleAnim;

            strScaleTable = item.strScaleTable;
            iItemScaleRanks = item.iItemScaleRanks;
            strScaleItemMagicMod = item.strScaleItemMagicMod;

            script_onItemCreate = item.script_onItemCreate;
            script_onItemStep = item.script_onItemStep;
            script_onRemoveFromGame = item.script_onRemoveFromGame;

            bVanishOnAreaChange = item.bVanishOnAreaChange;
            strQuantityOnPickup = item.strQuantityOnPickup;

            // The base call comes last, after every item field has been set.
            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Picks a random sprite column when the sprite has more than one, and resets the magic
        /// tint to white.
        /// </summary>
        public override void AssignSprite(dmSprite _sprite)
        {
            this.sprite = _sprite;
            if (_sprite.iXVariance > 1)
            {
                // With iXVariance 4 the remainder of the random integer picks column 0 to 3;
                // sprites with variance 0 or 1 keep the current spriteXVariance.
                this.spriteXVariance = dmUtilities.RandomInt() % this.sprite.iXVariance;
            }
            // White marks the sprite as not yet tinted; AddEnchantment and GetName only apply cyan
            // over white, so other tints survive.
            this.sprite.magicEffectDrawColor = Color.White;
        }

        /// <summary>
        /// Sealed so every item writes the version element before its own data, and
        /// ReadFromSaveGame expects that order.
        /// </summary>
        public sealed override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // Writes the game's current item version, not this item's itemVersion field.
            writer.WriteElementString("ivn", ((int)dmUtilities.theGame.ItemVersion).ToString());
            WriteItemToSaveGame(writer);
        }
        /// <summary>
        /// Subclasses override this to write their own element; fields left out here come back on
        /// load from the constructor or archetype.
        /// </summary>
        public virtual void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmItem");

            WriteIfNotDefault(bIsMagic, "mag", writer);
            WriteIfNotDefault(bIsIdentified, "iden", writer);
            WriteIfNotDefault(bEquipped, "eq", writer);
            WriteIfNotDefault(bLegendary, "leg", writer);
            WriteIfNotDefault(bHasBeenSpiderSensed, "spid", writer);
            WriteIfNotDefault(bInventoryLocked, "locked", writer);
            WriteIfNotDefault(iMagicPlusToItem, "plus", writer);

            if (bulkItemCount > 1)
            {
                writer.WriteElementString("bulk", this.bulkItemCount.ToString());
            }

            writer.WriteElementString("inventoryID", iInventoryID.ToString());

            writer.WriteIfNotNullOrEmpty("unidname", unidName);

            // The count comes before the names; the reader reads exactly that many following
            // elements, whatever their tag.
            writer.WriteIfNonZero("nummagicmods", this.magicModifiers.Count);

            if (this.magicModifiers.Count > 0)
            {
                foreach (dmMagicModifier mFix in magicModifiers)
                {
                    writer.WriteElementString("magicmodifier", mFix.ArchetypeName);
                }
            }

            // Sealed names follow the same count-then-elements layout as the magic modifiers.
            writer.WriteIfNonZero("numsealedmagicmods", this.sealedMagicMods.Count);

            if (this.sealedMagicMods.Count > 0)
            {
                foreach (string s in sealedMagicMods)
                {
                    writer.WriteElementString("sealedmod", s);
                }
            }

            writer.WriteIfNonZero("itemtier", itemTier);

            WriteIfNotDefault(iHammerCount, "hammercount", writer);

            if (bHamOilApplied)
            {
                writer.WriteElementString("hamoil", "true");
            }

            if (bHasUniqueName)
            {
                // The display name is saved only when it is unique; otherwise it comes from the
                // archetype on load.
                writer.WriteElementString("uniquename", Name);
            }

            WriteIfNotDefault(bStorebought, "storebought", writer);

            writer.WriteIfNonZero("cost_modifier", iCostModifier);

            writer.WriteIfNotNullOrEmpty("unique_tag", strUniqueItemTag);

            WriteIfNotDefault(iUnleashedRank, "unleashed", writer);
            WriteIfNotDefault(iBonusUnleashedHealth, "bonusunleashedhealth", writer);
            WriteIfNotDefault(fBonusUnleashedStamina, "bonusunleashedstamina", writer);
            WriteIfNotDefault(fBonusUnleashedMana, "bonusunleashedmana", writer);
            WriteIfNotDefault(iWardingRank, "warding", writer);
            WriteIfNotDefault(strWardingDice, "wardingdice", writer);

            WriteIfNotDefault(bVanishOnAreaChange, "vanishing", writer);
            // Each boon is written as an element named after its archetype, holding its count,
            // after numrenownboons.
            if (renownBoonsOnItem != null)
            {
                if (renownBoonsOnItem.Count > 0)
                {
                    writer.WriteElementString("numrenownboons", renownBoonsOnItem.Count.ToString());
                    foreach (KeyValuePair<string, int> boon in renownBoonsOnItem)
                    {
                        writer.WriteElementString(boon.Key, boon.Value.ToString());
                    }
                }
            }

            if (bHasUniqueFlavorText)
            {
                writer.WriteElementString("unique_flavor", this.flavorText);
            }

            // Script vars use the same count-then-elements layout, with the key as the tag, so
            // keys must be valid XML element names.
            if (scriptVarDictionary != null && scriptVarDictionary.Count > 0)
            {
                writer.WriteElementString("numscriptvars", scriptVarDictionary.Count.ToString());
                foreach (KeyValuePair<string, string> kv in scriptVarDictionary)
                {
                    writer.WriteElementString(kv.Key, kv.Value);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Accepts the short "ivn" tag or the longer "ItemVersionNumber" before the item element;
        /// if neither is present, itemVersion keeps its default.
        /// </summary>
        public sealed override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.Name == "ItemVersionNumber" || reader.Name == "ivn")
            {
                this.itemVersion = (DungeonmansItemVersions)dmUtilities.GetIntValue(reader.ReadElementContentAsString());
            }
            ReadItemFromSaveGame(reader, theGame);
        }
        /// <summary>
        /// Reads the dmItem element written by WriteItemToSaveGame, filling fields from whichever
        /// child elements are present.
        /// </summary>
        public virtual void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // If the reader is not on a dmItem element, the item fields are left untouched and
            // only the base read runs.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmItem")
            {
                // Moves onto the first child element.
                reader.Read();
                // Each case must consume exactly its own elements; a case that reads too much or
                // too little would leave the loop on the wrong node.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string tagName = reader.Name;
                    switch (tagName)
                    {
                        case "bulk":
                        {
                            this.bulkItemCount = reader.ReadElementContentAsInt();
                            break;
                        }
                        // Most fields accept both a long tag and a short tag; the writer uses the
                        // short one.
                        case "bIsMagic":
                        case "mag":
                        {
                            bIsMagic = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        }
                        case "bIsIdentified":
                        case "iden":
                        {
                            bIsIdentified = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        }
                        case "bEquipped":
                        case "eq":
                        {
                            bEquipped = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        }
                        case "bLegendary":
                        case "leg":
                        {
                            bLegendary = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        }
                        case "inventoryID":
                        {
                            iInventoryID = reader.ReadElementContentAsInt();
                            break;
                        }
                        case "magicmod":
                        case "plus":
                        {
                            iMagicPlusToItem = reader.ReadElementContentAsInt();
                            break;
                        }
                        case "unidname":
                        {
                            unidName = reader.ReadElementContentAsString();
                            break;
                        }
                        case "hasbeenspidersensed":
                        case "spid":
                        {
                            // Read with the XML boolean rules ("true"/"false"/"1"/"0") rather than
                            // dmUtilities.ParseBoolean.
                            bHasBeenSpiderSensed = reader.ReadElementContentAsBoolean();
                            break;
                        }
                        case "inventorylocked":
                        case "locked":
                        {
                            bInventoryLocked = reader.ReadElementContentAsBoolean();
                            break;
                        }
                        case "itemtier":
                        {
                            itemTier = reader.ReadElementContentAsInt();
                            break;
                        }
                        case "hammercount":
                        {
                            iHammerCount = reader.ReadElementContentAsInt();
                            break;
                        }
                        case "hamoil":
                        {
                            bHamOilApplied = reader.ReadElementContentAsBoolean();
                            break;
                        }
                        case "hasuniquename":
                        {
                            bHasUniqueName = reader.ReadElementContentAsBoolean();
                            break;
                        }
                        // A uniquename element both sets the name and marks it unique, matching
                        // the writer, which emits it only for unique names.
                        case "uniquename":
                        {
                            bHasUniqueName = true;
                            this.Name = reader.ReadElementContentAsString();
                            break;
                        }
                        // A plain name applies only when the item has no name yet, so an archetype
                        // or uniquename value wins.
                        case "name":
                        {
                            string loadedName = reader.ReadElementContentAsString();
                            if (!String.IsNullOrEmpty(this.Name))
                            {
                                break;
                            }
                            this.Name = loadedName;
                            break;
                        }
                        case "storebought":
                        {
                            bStorebought = reader.ReadElementContentAsBoolean();
                            break;
                        }
                        case "unleashed":
                        {
                            iUnleashedRank = reader.ReadElementContentAsInt();
                            break;
                        }
                        case "bonusunleashedhealth":
                        {
                            iBonusUnleashedHealth = reader.ReadElementContentAsInt();
                            break;
                        }
                        case "bonusunleashedstamina":
                        {
                            fBonusUnleashedStamina = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
                            break;
                        }
                        case "bonusunleashedmana":
                        {
                            fBonusUnleashedMana = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
                            break;
                        }
                        case "warding":
                        {
                            iWardingRank = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        }
                        case "wardingdice":
                        {
                            strWardingDice = reader.ReadElementContentAsString();
                            break;
                        }

                        // Renown variables are read and thrown away; they are rebuilt by replaying
                        // boons in PostLoadCleanup.
                        case "numrenownvars":
                        {
                            int numRenownVars = reader.ReadElementContentAsInt();
                            for (int q = 0; q < numRenownVars; q++)
                            {
                                string archName = reader.Name;
                                string val = reader.ReadElementContentAsString(); 
                            }
                            break;
                        }
                        // Boon counts are stored for now, because granting a boon needs the item's
                        // modifiers and sprite to be in place.
                        case "numrenownboons":
                        {
                            if (loadtimeBoons == null)
                            {
                                loadtimeBoons = new Dictionary<string, int>();
                            }
                            
                            int numRenownBoons = reader.ReadElementContentAsInt();
                            for (int q = 0; q < numRenownBoons; q++)
                            {
                                // The element name is the boon archetype name and its content is
                                // the count.
                                string archName = reader.Name;
                                int val = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                                loadtimeBoons[archName] = val;
                            }
                            break;
                        }

                        // Replaces any existing dictionary, so vars set before loading, for
                        // example disguise_name from the definition, are lost unless the save
                        // repeats them.
                        case "numscriptvars":
                        {
                            scriptVarDictionary = new Dictionary<string, string>();
                            int numVars = reader.ReadElementContentAsInt();
                            for (int i = 0; i < numVars; i++)
                            {
                                string k = reader.Name;
                                string v = reader.ReadElementContentAsString();
                                scriptVarDictionary[k] = v;
                            }
                            break;
                        }
                        case "nummagicmods":
                        {
                            // Reads the count, then consumes that many modifier elements,
                            // including ones that are skipped.
                            int numMagicMods = reader.ReadElementContentAsInt();
                            for (int q = 0; q < numMagicMods; q++)
                            {
                                string magModArc = reader.ReadElementContentAsString();
                                if (this is dmPsychoFocus) //this should never get loaded from file--it's just the result of combining the pschofocus mod w/ others
                                {
                                    continue;
                                }

                                // Modifiers named in the definition were already added by
                                // InitFromArchetype, so adding them again would double them.
                                if (this.strEntityDefMagicMods != null && strEntityDefMagicMods.Contains(magModArc))
                                {
                                    continue;
                                }
                                dmMagicModifier perm = (dmMagicModifier)theGame.GetGameSystemDataArchetype(magModArc);
                                if (perm.ArchetypeName == "mm_multistrike_01")
                                {
                                    continue; //Arch items importer was temporarily setting this new magic modifier big-time and SUPER BROKEN.
                                }
                                else
                                {
                                    this.magicModifiers.Add(perm);
                                }
                            }
                            break;
                        }
                        case "numsealedmagicmods":
                        {
                            int numSealedMagicMods = reader.ReadElementContentAsInt();
                            for (int q = 0; q < numSealedMagicMods; q++)
                            {
                                sealedMagicMods.Add(reader.ReadElementContentAsString());
                            }
                            break;
                        }

                        case "itemversion":
                        {
                            this.itemVersion = (DungeonmansItemVersions)dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        }
                        case "cost_modifier":
                        {
                            this.iCostModifier = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        }
                        case "unique_tag":
                        {
                            this.strUniqueItemTag = reader.ReadElementContentAsString();
                            break;
                        }


                        case "vanishing":
                        {
                            this.bVanishOnAreaChange = reader.ReadElementContentAsBoolean();
                            break;
                        }
                            
                        case "unique_flavor":
                        {
                            bHasUniqueFlavorText = true;
                            this.flavorText = reader.ReadElementContentAsString();
                            break;
                        }
                        default:
                        {
                            //resilient read
                            reader.ReadElementContentAsString();
                            break;
                        }
                    }

                }
                // Consumes the closing dmItem tag, so the base read starts on the next node.
                reader.ReadEndElement();
            }

            // The base read runs whether or not a dmItem element was found.
            base.ReadFromSaveGame(reader, theGame);
        }

        public virtual void OnNewOverworld()
        {
        }

        /// <summary>
        /// The base only records the rank; GetName and tooltips display it when it is above zero.
        /// </summary>
        public virtual void UnleashItem(int iRank)
        {
            iUnleashedRank = iRank;
        }

        /// <summary>
        /// Looks up the entry for iScaleLevel in the item's scale table. Without a table, or when
        /// the entry is empty, the item is left unchanged.
        /// </summary>
        public virtual void ScaleItem(int iScaleLevel)
        {
            if (String.IsNullOrEmpty(strScaleTable))
            {
                return;
            }

            string strResult = dmUtilities.GetTableEntry(strScaleTable, iScaleLevel);

            if (String.IsNullOrEmpty((strResult)))
            {
                return;
            }

            // Passes the stored scaleranks value along with the table entry.
            ScaleItemInternal(iItemScaleRanks, strResult);
            
        }

        /// <summary>
        /// Skips the table and uses the given rank count and archetype directly.
        /// </summary>
        public virtual void ScaleItemForced(int iForceNumRanks, string strForcedArchetype)
        {
            ScaleItemInternal(iForceNumRanks, strForcedArchetype);
        }

        /// <summary>
        /// The base version ignores both arguments and only upgrades the scaling enchantment.
        /// </summary>
        protected virtual void ScaleItemInternal(int iRanks, string strArchetype)
        {
            ScaleUpEnchantments();
        }

        /// <summary>
        /// Resets the item's enchantments to those of its archetype: it identifies the item, clears
        /// every modifier and the hammer count, re-adds the archetype's definition modifiers, then
        /// re-adds the scaled modifier.
        /// </summary>
        public void PurifyItem()
        {
            dmGame theGame = dmUtilities.theGame;
            // The plus is kept, so it survives the reset; AddEnchantment can still raise it
            // through modifier minimums or forced values.
            int savedMagicPlus = iMagicPlusToItem;
            bIsIdentified = true;
            magicModifiers.Clear();
            iHammerCount = 0;
            iMagicPlusToItem = savedMagicPlus;

            dmItem def = theGame.GetItemArchetype(ArchetypeName);
            foreach (string mmstr in def.strEntityDefMagicMods)
            {
                AddEnchantment(mmstr);
            }

            ScaleUpEnchantments();
            return;
        }

        /// <summary>
        /// Walks the chain starting at strScaleItemMagicMod and adds one modifier from it. While
        /// the current link's iScaleIfGearIsAtLeastThisTier is at or below the item tier, it moves
        /// to the next link. With links A (threshold 1), B (threshold 3) and C, and item tier 2, it
        /// passes A and adds B. At tier 3 it passes B and adds C.
        /// </summary>
        private void ScaleUpEnchantments()
        {
            dmGame theGame = dmUtilities.theGame;
            List<dmMagicModifier> newMagicMods = new List<dmMagicModifier>(); 

            if (!String.IsNullOrEmpty(strScaleItemMagicMod))
            {
                dmMagicModifier nextMod = theGame.GetMagicModifierInfo(strScaleItemMagicMod);
                bool bTheCheckResult = true;
                

                // A starting modifier with no next link skips the walk and is added as it is.
                if (nextMod == null || String.IsNullOrEmpty(nextMod.strNextMagicModToScaleTo) )
                {
                    bTheCheckResult = false;
                }

                while (bTheCheckResult && nextMod.iScaleIfGearIsAtLeastThisTier <= GetItemTier() )
                {
                    // Stops at the last link in the chain, which is then the one added.
                    if (nextMod == null || nextMod.strNextMagicModToScaleTo == null)
                    {
                        break;
                    }
                    nextMod = theGame.GetMagicModifierInfo(nextMod.strNextMagicModToScaleTo);
                }
                newMagicMods.Add(nextMod);
            }

            foreach (dmMagicModifier newMod in newMagicMods)
            {
                AddEnchantment(newMod.ArchetypeName);
            }
        }

        /// <summary>
        /// Reads the definition's key/value pairs in order. Keys are lowercased and unknown keys
        /// are ignored.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();

                // Matched by prefix, so numbered keys such as magicmodifier1 and magicmodifier2
                // each add an entry; the same holds for the two proc keys below.
                if (key.Length >= 13 && key.Substring(0, 13) == "magicmodifier")
                {
                    strEntityDefMagicMods.Add(val.ToLowerInvariant());
                    // These branches call Advance themselves because continue skips the Advance at
                    // the bottom of the loop.
                    def.Advance();
                    continue;
                }

                if (key.Length >= 11 && key.Substring(0, 11) == "proc_on_hit")
                {
                    Proc hitProc = new Proc(val);
                    procsOnSuccessfulHit.Add(hitProc);
                    def.Advance();
                    continue;
                }

                if (key.Length >= 19 && key.Substring(0, 19) == "proc_on_take_damage")
                {
                    Proc takeDamageProc = new Proc(val);
                    procsOnTakeDamage.Add(takeDamageProc);
                    def.Advance();
                    continue;
                }

                switch (key)
                {
                    case "sprite":
                        val = val.ToLowerInvariant();
                        this.spriteName = val;
                        break;
                    case "name":
                        this.Name = val;
                        break;
                    case "flavor":
                        this.flavorText = val;
                        break;
                    case "flavortext":
                        this.flavorText = val;
                        break;
                    case "unidflavortext":
                        this.unidFlavorText = val;
                        break;
                    case "itemtype":
                        this.itemType = val;
                        break;
                    case "pickupsfx":
                    {
                        strPickupSFX = val.ToLowerInvariant();
                        break;
                    }
                    case "sortscore":
                    {
                        iSortingScore = dmUtilities.GetIntValue(val);
                        break;
                    }
                    case "stackable":
                    {
                        bCanBeStacked = dmUtilities.ParseBoolean(val);
                        break;
                    }
                    case "itemset":
                    {
                        // Enum.Parse throws on a name that is not an eItemSet member.
                        itemSet = (eItemSet)Enum.Parse(typeof(eItemSet), val.ToLowerInvariant());
                        break;
                    }
                    case "description":
                        this.strDescription = val;
                    break;
                    case "subdescription":
                        this.strSubDescription = val;
                    break;
                    case "unidname":
                        this.unidName = val;
                        break;
                    case "magic":
                        bIsMagic = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "identified":
                        bShouldAlwaysBeIdentified = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "value":
                        iValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "uniqueitem":
                        bUniqueItem = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "legendary":
                        bLegendary = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "renown":
                        bRenownItem = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "isdangerous":
                        bDangerousItem = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "drawasconsumable":
                        bDrawItemCardAsConsumable = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "tier":
                        itemTier = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    // "rank" and "tier" both set itemTier, so the later key in the definition
                    // wins.
                    case "rank":
                        itemTier = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    // Setting a disguise sprite is also what turns the disguise on.
                    case "disguise":
                        strDisguiseSprite = val.ToLowerInvariant();
                        bCausesDisguise = true;
                        break;
                    case "disguise_idle":
                        strDisguiseSpriteIdleAnim = val.ToLowerInvariant();
                        break;
                    case "disguise_name":
                        // Stored as a script var, so it is saved with the item and shown by the
                        // tooltip's Disguise line.
                        SetScriptVar("disguise_name", val);
                        break;

                    case "scaletable":
                        strScaleTable = val.ToLowerInvariant();
                        break;
                    case "scaleranks":
                        iItemScaleRanks = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;
                    case "scale_mm":
                        strScaleItemMagicMod = val.ToLowerInvariant();
                        break;
                    case "script_oncreate":
                        script_onItemCreate = val.ToLowerInvariant();
                        break;
                    case "script_onstep":
                        script_onItemStep = val.ToLowerInvariant();
                        break;
                    case "script_onremovefromgame":
                        script_onRemoveFromGame = val.ToLowerInvariant();
                        break;
                    // Any value turns vanishing on, including "false".
                    case "vanishing":
                        bVanishOnAreaChange = true;
                        break;
                    case "pickupquantity":
                        strQuantityOnPickup = val.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
        }

        /// <summary>
        /// Falls back to pickup_generic when no sound was defined.
        /// </summary>
        public virtual string GetPickupSFX() 
        {
            if (!String.IsNullOrEmpty(strPickupSFX))
            {
                return strPickupSFX;
            }
            return "pickup_generic";
        }

        /// <summary>
        /// Legendary items count as unique here, so they also cannot be enchanted.
        /// </summary>
        public virtual bool IsUniqueItem() 
        {
            return this.bUniqueItem || this.bLegendary;
        }

        /// <summary>
        /// Only unidentified magic items can be identified by clicking.
        /// </summary>
        public virtual bool CanBeIdentifiedViaClick() 
        {
            if (this.bIsIdentified)
            {
                return false;
            }
            if (this.bIsMagic)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only plain items qualify: not equipped, plus of zero, not magic, not locked, not
        /// legendary, not storable as wargear, and with no modifiers at all.
        /// </summary>
        public virtual bool CanBePsychoTossed() 
        {
            if (!this.bEquipped && 
                this.iMagicPlusToItem == 0 && 
                !this.bIsMagic && 
                !this.bInventoryLocked &&  
                !this.bLegendary && 
                !this.CanBeStoredAsWargear() && 
                this.magicModifiers.Count <= 0)
            {
                return true;
            }
            return false;
        }

        public virtual bool CanBeSortedInItemBucket() 
        {
            return false;
        }

        public virtual bool CanBeEnchanted() 
        {
            if (this.IsUniqueItem())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether a modifier may be added, in order: it must be non-null, must not be
        /// sealed, must have all its required flag bits on the item, and must not share a unique
        /// family with a modifier already present.
        /// </summary>
        public bool CanAddEnchantment(dmMagicModifier mod)
        {
            if (mod == null)
            {
                return false;
            }

            string s = "";
            string s2 = "";
            // The sealed check compares the modifier's display name, so sealedMagicMods must hold
            // names, not archetype names.
            mod.GetNameAndDescription(ref s, ref s2, true);
            if (this.sealedMagicMods.Contains(s))
            {
                return false;
            }

            // A modifier with flags 0b0110 on an item with 0b0100 gives 0b0100, which differs from
            // 0b0110, so it is refused. A modifier with zero flags has no requirement.
            if (mod.itemInfoFlags != 0UL && (mod.itemInfoFlags & this.itemInfoFlags) != mod.itemInfoFlags)
            {
                return false;
            }

            if (!String.IsNullOrEmpty(mod.strUniqueFamily))
            {
                foreach (dmMagicModifier otherMod in magicModifiers)
                {
                    if (otherMod.strUniqueFamily == mod.strUniqueFamily)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the archetype name and forwards to the overload that takes a modifier,
        /// returning the added modifier.
        /// </summary>
        public virtual dmMagicModifier AddEnchantment(string strMagicMod)
        {
            dmMagicModifier newMod = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(strMagicMod);
            return AddEnchantment(newMod);
           
        }

        /// <summary>
        /// Appends the modifier, marks the item magic, recomputes the plus and clears the tooltip
        /// cache. It does not check CanAddEnchantment; callers do that.
        /// </summary>
        public virtual dmMagicModifier AddEnchantment(dmMagicModifier mm)
        {
            this.magicModifiers.Add(mm);
            bIsMagic = true;
            // Only an untinted sprite turns cyan, so gold, coral and other tints are kept.
            if (this.sprite.magicEffectDrawColor == Color.White)
            {
                this.sprite.magicEffectDrawColor = EvlatroColor.Cyan;
            }
            AdjustEnchantmentBonusBasedOnModifiers();
            this.displayMagicModifier = null;

            return mm;
        }

        /// <summary>
        /// Removes every modifier except curses and those whose prefix contains "cosmic" (any
        /// case), and zeroes the plus.
        /// </summary>
        public virtual void StripGoodEnchantments() 
        {
            foreach (dmMagicModifier mm in this.magicModifiers)
            {
                if (!mm.bThisIsACurse && (mm.strPrefix == null || !mm.strPrefix.ToLowerInvariant().Contains("cosmic")) ) //KEEP EM
                {
                    mm.bRemove = true;
                }
            }

            // Flagged modifiers are removed in one pass after the loop, because removing inside
            // the foreach would throw.
            this.magicModifiers.RemoveAll(e => e.bRemove);
            this.displayMagicModifier = null;
            this.iMagicPlusToItem = 0;
            // With no modifiers left the item stops being magic. If some remain, the item turns
            // dark red and its plus is rebuilt from them.
            if (this.magicModifiers.Count == 0)
            {
                this.bIsMagic = false;
            }
            else
            {
                this.sprite.magicEffectDrawColor = Color.DarkRed;
                AdjustEnchantmentBonusBasedOnModifiers();
            }
        }

        /// <summary>
        /// Recomputes the plus from the modifiers in list order. Each modifier's minimum raises it.
        /// A non-zero forced value either pulls it down, when negative and lower, or raises it,
        /// when positive and the current plus is not negative. Starting at +1, a forced -2 gives
        /// -2, and a later forced +3 leaves -2 because the plus is now negative. A later minimum of
        /// 0 would then raise it to 0, so order matters.
        /// </summary>
        public virtual void AdjustEnchantmentBonusBasedOnModifiers()
        {
            foreach (dmMagicModifier mm in this.magicModifiers)
            {
                if (mm.iMinimumMagicModifier > this.iMagicPlusToItem)
                {
                    iMagicPlusToItem = mm.iMinimumMagicModifier;
                }
                if (mm.iForceSetNumberModifier != 0)
                {
                    int plusToApply = mm.iForceSetNumberModifier;

                    if (plusToApply < 0 && plusToApply < iMagicPlusToItem)
                    {
                        iMagicPlusToItem = plusToApply;
                    }
                    else if (iMagicPlusToItem >= 0 && plusToApply > iMagicPlusToItem)
                    {
                        iMagicPlusToItem = plusToApply;
                    }
                }
            }

            this.displayMagicModifier = null;
        }

        public virtual bool RemoveEnchantment(dmMagicModifier enchantmentArc)
        {
            this.displayMagicModifier = null;
            return this.magicModifiers.RemoveAll(mm => enchantmentArc.ArchetypeName == mm.ArchetypeName) > 0;
        }

        public virtual bool RemoveEnchantment(string strEnchantArc) 
        {
            this.displayMagicModifier = null;
            return this.magicModifiers.RemoveAll(mm => strEnchantArc == mm.ArchetypeName) > 0;
        }

        /// <summary>
        /// Drops every curse and clamps a negative plus to zero before rebuilding it from the
        /// remaining modifiers.
        /// </summary>
        public virtual void RemoveAllCurses()
        {
            this.magicModifiers.RemoveAll(mm => mm.bThisIsACurse);

            if (this.iMagicPlusToItem < 0)
            {
                this.iMagicPlusToItem = 0;
            }
            AdjustEnchantmentBonusBasedOnModifiers();
            this.displayMagicModifier = null;
        }

        /// <summary>
        /// Turns a plain item into a random magic one: it rolls a plus scaled to dungeon threat,
        /// may add a random prefix (weapons only) and suffix, and identifies the item 40% of the
        /// time.
        /// </summary>
        public virtual void MakeMagical(dmGame theGame) 
        {
            int dieSize;
            if (theGame.theCurrentLevel != null && theGame.theCurrentLevel is dmDungeonLevel)
            {
                // Half the threat, clamped to 1 through 6: a threat of 9 gives 4 and a roll of
                // 1d4, a threat of 1 gives 0 and becomes 1, and a threat of 20 caps at 6. Outside
                // a dungeon level the die is 1d1.
                dieSize = ((dmDungeonLevel)theGame.theCurrentLevel).DetermineThreatFromLocation(0, 0) / 2;
            }
            else
            {
                dieSize = 0;
            }

            if (dieSize > 6)
            {
                dieSize = 6;
            }
            if (dieSize == 0)
            {
                dieSize = 1;
            }

            this.iMagicPlusToItem = dmUtilities.RollDice("1d" + dieSize.ToString());

            // Only weapons can gain a prefix, 70% of the time.
            if (this is dmWeapon && dmUtilities.RollDice("1d100") <= 70)
            {
                string tempPrefixName = dmUtilities.RollOnTable("magic_item_temp_prefix");
                dmMagicModifier prefixModifier = (dmMagicModifier)theGame.GetGameSystemDataArchetype(tempPrefixName);
                this.magicModifiers.Add(prefixModifier);
            }


            // Any item type can gain a suffix, 50% of the time.
            if (dmUtilities.RollDice("1d100") <= 50)
            {
                string tempSuffixName = dmUtilities.RollOnTable("magic_item_temp_suffix");
                dmMagicModifier prefixModifier = (dmMagicModifier)theGame.GetGameSystemDataArchetype(tempSuffixName);
                this.magicModifiers.Add(prefixModifier);

            }

            // About 40% of results come out already identified.
            bIsIdentified = dmUtilities.RandomInt() % 100 < 40;

            // Runs after the modifiers are added, so forced or minimum values from the rolled
            // modifiers can override the rolled plus.
            AdjustEnchantmentBonusBasedOnModifiers();

            sprite.magicEffectDrawColor = EvlatroColor.Cyan;
            displayMagicModifier = null; //forced recalc
        }

        public virtual bool IsCursed()
        {
            foreach (dmMagicModifier curseModifier in magicModifiers)
            {
                if (curseModifier.bThisIsACurse)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns GetName with every "^" and the character after it removed, so "^5Sword + 2^7"
        /// sorts as "Sword + 2".
        /// </summary>
        public virtual string GetNameForSorting()
        {
            
            string name = GetName();

            bool recheck = true;
            while (recheck)
            {
                recheck = false;
                if (name.Contains(@"^"))
                {
                    recheck = true;
                    name = name.Remove(name.IndexOf('^'), 2);
                }
            }
            return name;
        }

        

        /// <summary>
        /// Builds the display name with "^" formatting codes. Prefixes are counted and stacked,
        /// postfixes are appended, unidentified enchanted items are masked, and plus, unleashed
        /// rank and renown boon names are added.
        /// </summary>
        public virtual string GetName()
        {
            // Tints an untinted magic item cyan as a side effect of asking for its name.
            if (bIsMagic && this.sprite.magicEffectDrawColor == Color.White)
            {
                sprite.magicEffectDrawColor = EvlatroColor.Cyan;
            }

            Dictionary<string, int> modifierToCountDictionary = new Dictionary<string, int>();
            bool bHasBeenCursed = false;
            string thisName = this.Name;
            bool cosmicPrefix = false;

            foreach (dmMagicModifier mm in this.magicModifiers)
            {
                // Counts repeats of each prefix; two modifiers with the prefix "Flaming" become
                // one "Super Flaming" rather than two words.
                if (mm.strPrefix != null && mm.strPrefix != "" && mm.strPrefix != "null"  && mm.strPrefix != "dmMagicModifier")
                {
                    if (!modifierToCountDictionary.ContainsKey(mm.strPrefix))
                    {
                        modifierToCountDictionary[mm.strPrefix] = 1;
                    }
                    else
                    {
                        modifierToCountDictionary[mm.strPrefix]++;
                    }
                }

                if (mm.strPostfix != null && mm.strPostfix != "" && mm.strPostfix != "null" && mm.strPrefix != "dmMagicModifier")
                {
                    thisName += " " + mm.strPostfix;
                }
                if (mm.bThisIsACurse)
                {
                    bHasBeenCursed = true;
                }

                if (mm.strPrefix != null && mm.strPrefix.Contains("Cosmic"))
                {
                    cosmicPrefix = true;
                }
            }

            // Each prefix is put in front of the name so far, so the prefix handled last ends up
            // leftmost. A count of 6 or more uses "Incalculably".
            foreach (KeyValuePair<string,int> mmPrefix in modifierToCountDictionary)
            {
                // Cosmic prefixes are left out here and added once, in front of everything, below.
                if (mmPrefix.Key.Contains("Cosmic")) //hardcoded string..grr
                {
                    continue;
                }
                switch (mmPrefix.Value)
                {
                    case 1:
                        thisName = mmPrefix.Key + " " + thisName;
                        break;
                    case 2:
                        thisName = "Super " + mmPrefix.Key + " " + thisName;
                        break;
                    case 3:
                        thisName = "Hyper " + mmPrefix.Key + " " + thisName;
                        break;
                    case 4:
                        thisName = "Ultra " + mmPrefix.Key + " " + thisName;
                        break;
                    case 5:
                        thisName = "Incomprehensibly " + mmPrefix.Key + " " + thisName;
                        break;
                    default:
                        thisName = "Incalculably " + mmPrefix.Key + " " + thisName;
                        break;
                }
            }

            if (cosmicPrefix)
            {
                thisName = "^lCosmic " + thisName;
            }
                // The code used when wrapping the name, with a different one for set items.
                string str = "^5";
            if (this.itemSet != eItemSet.none)
            {
                str = "^2";
            }
            // An unidentified item that has modifiers or belongs to a set shows only "[? name ?]",
            // using unidName when set; the code below is skipped.
            if (!this.bIsIdentified)
            {
                if (magicModifiers.Count > 0 || itemSet != eItemSet.none)
                {
                    if (unidName != null && unidName != "")
                    {
                        return str + "[? " + unidName + " ?]^7";
                    }
                    return str + "[? " + Name + " ?]^7";
                }
            }

            // Subclasses can drop all prefixes and postfixes, while the plus and rank decoration
            // below still apply.
            if (ShouldJustShowNameAndNotModifiers())
            {
                thisName = this.Name;
            }

            string prepend = "^l";
            bool leggy = false;

            // A renown flag or any granted boon switches to renown styling and follows the
            // legendary formatting path.
            if (this.bRenownItem || (renownBoonsOnItem != null && renownBoonsOnItem.Count > 0))
            {
                prepend = "^R";
                leggy = true;
            }

            if (this.bLegendary || leggy)
            {
                if (this.iMagicPlusToItem != 0)
                {
                    thisName = prepend + thisName +  " + " + this.iMagicPlusToItem + "^7";
                }
                else
                {
                    thisName = prepend + thisName + "^7";
                }

                if (iUnleashedRank > 0)
                {
                    thisName += " " + prepend + "^U" + iUnleashedRank + "^7";
                }
            }
            else
            {
                // Unique items return here without a plus and without boon names.
                if (this.bUniqueItem)
                {
                    string tempName = thisName;
                    if (iUnleashedRank > 0)
                    {
                        tempName += " ^l^U" + iUnleashedRank + "^7";
                    }
                    if (bHasBeenCursed && this.bIsIdentified)
                    {
                        return "^1" + tempName + "^7";
                    }
                    return str + tempName + "^7";
                }

                // A negative plus, or a known curse, gets the same wrapping, and the signed plus
                // is printed after the name.
                if (this.iMagicPlusToItem < 0 || (bHasBeenCursed && this.bIsIdentified))
                {
                    thisName = "^1" + thisName + " " + this.iMagicPlusToItem + "^7";
                }
                else if (this.iMagicPlusToItem > 0)
                {
                    thisName = str + thisName + " + " + this.iMagicPlusToItem + "^7";
                }
                else if (this.itemSet != eItemSet.none)
                {
                    thisName = str + thisName + "^7";
                }
            }

            // Items not flagged legendary get the unleashed rank appended here.
            if (!bLegendary && this.iUnleashedRank > 0)
            {
                thisName += " ^l^U" + iUnleashedRank + "^7";
            }


            // Each boon's archetype is looked up to append its display name after a comma.
            if (renownBoonsOnItem != null)
            {
                foreach (KeyValuePair<string, int> boonVal in renownBoonsOnItem)
                {
                    dmRenownedItemBoon boon = dmUtilities.theGame.ReadUniqueGenerationDataArchetype<dmRenownedItemBoon>(boonVal.Key);
                    thisName += ", ^l" + boon.strName;
                }
            }
            return thisName;
        }

        public virtual bool ShouldJustShowNameAndNotModifiers()
        {
            return false;
        }

        public virtual void StepUpDamageOrArmor(int iSteps)
        {

        }

        public virtual void RecalculateStatsIfNecessary()
        {

        }

        /// <summary>
        /// Shop value before vendor adjustments: base value, plus cost modifier, plus the
        /// enchantment premium.
        /// </summary>
        public virtual int GetItemBaseValue() 
        {
            return this.iValue + this.iCostModifier + GetAdditionalPriceFromEnchantments();
        }

        public virtual int GetAdditionalPriceFromEnchantments()
        {
            // The premium grows with the square of the plus: value 100, cost modifier 0 and plus 2
            // give (1400 + 100) * 4 = 6000. A negative plus gives the same premium as a positive
            // one.
            int result = (1400 + iValue  + iCostModifier) * (iMagicPlusToItem * iMagicPlusToItem);
            foreach (dmMagicModifier mod in magicModifiers)
            {
                // Each modifier adds a fixed amount by the size of its forced value, whatever its
                // sign; a forced -2 adds 40000. Modifiers with forced values of 0 or above 5 add
                // nothing.
                switch (Math.Abs(mod.iForceSetNumberModifier))
                {
                    case 1:
                        result += 16000;
                        break;
                    case 2:
                        result += 40000;
                        break;
                    case 3:
                        result += 154075;
                        break;
                    case 4:
                        result += 483020;
                        break;
                    case 5:
                        result += 1376540;
                        break;
                    default:
                        continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Vendors pay 8% of base value. A base of 10000 gives 800; if the hero's
        /// enabledClassFeatures has bit 8192 set this becomes 266, and a 25% pay-to-lose modifier
        /// then subtracts 66, leaving 200.
        /// </summary>
        public virtual int GetSellToVendorPrice()
        {
            int itemWorth = (int)(GetItemBaseValue() * 0.08f);
            dmHero hero = dmUtilities.theGame.dungeonMans;

            ulong zz = hero != null ? hero.enabledClassFeatures : 0UL;
            if (zz != 0UL)
            {
                if ((zz & 8192UL) != 0UL)
                {
                    itemWorth /= 3;
                }
            }

            int bonus2Lose = dmPay2Lose.GetModifier(EPay2LoseModifiers.shop_sell_price_down);
            if (bonus2Lose > 0)
            {
                itemWorth -= (int)(itemWorth * bonus2Lose * .01f);
            }

            


            return itemWorth;
        }

        /// <summary>
        /// Buying costs the full base value, tripled when the hero has feature bit 8192, then
        /// raised by the pay-to-lose percentage; 1000 with both and 25% gives 3000 + 750 = 3750.
        /// </summary>
        public virtual int GetBuyFromVendorPrice()
        {
            int itemWorth = this.GetItemBaseValue();

            dmHero hero = dmUtilities.theGame.dungeonMans;

            ulong zz = hero != null ? hero.enabledClassFeatures : 0UL;
            if (zz != 0UL)
            {
                if ((zz & 8192UL) != 0UL)
                {
                    itemWorth *= 3;
                }
            }

            int bonus2Lose = dmPay2Lose.GetModifier(EPay2LoseModifiers.shop_buy_price_up);
            if (bonus2Lose > 0)
            {
                itemWorth += (int)(itemWorth* (bonus2Lose * .01f));
            }


            return itemWorth;
        }

        public virtual bool ShouldBeDrawnDarkBecauseCantEquip()
        {
            return false; //base impl - subclasses may need otherwise
        }

        public virtual string GetItemDataString() 
        {
            return this.itemType;
        }

        public virtual bool SpecialDisallowFromInventoryList(int iDollPosition, dmCreature checkCreature) 
        {
            return false;
        }

        /// <summary>
        /// Marks the item legendary and tints it gold. A non-empty name also becomes its saved
        /// unique name.
        /// </summary>
        public void MakeLegendary(string strNewName)
        {
            bLegendary = true;
            this.sprite.magicEffectDrawColor = Color.Gold;

            if (!String.IsNullOrEmpty(strNewName))
            {
                Name = strNewName;
                bHasUniqueName = true;
            }
        }

        /// <summary>
        /// Ignores null or empty names, so a unique name cannot be cleared through here.
        /// </summary>
        public void SetUniqueName( string strNewName)
        {
            if (!String.IsNullOrEmpty(strNewName))
            {
                Name = strNewName;
                bHasUniqueName = true;
            }
        }

        /// <summary>
        /// Marks the text as unique so WriteItemToSaveGame saves it.
        /// </summary>
        public void SetUniqueFlavorText(string newText)
        {
            if (!String.IsNullOrEmpty(newText))
            {
                this.flavorText = newText;
                this.bHasUniqueFlavorText = true;
            }
        }

        /// <summary>
        /// Picks the sprite tint in priority order: set item, renown, legendary, magic
        /// non-consumable, and white otherwise. A legendary set item is therefore green, not gold.
        /// </summary>
        protected virtual Color GetMagicEffectDrawColorFromFlagsAndOtherCrap()
        {
            if (this.itemSet != eItemSet.none)
            {
                return Color.LightGreen;
            }

            if(bRenownItem)
            {
                return Color.LightCoral;
            }

            if (this.bLegendary)
            {
                return Color.Gold;
            }
			
            if (this.bIsMagic
			&& !(this is dmConsumable))
            {
                return EvlatroColor.Cyan;
            }
            return Color.White;
        }
        /// <summary>
        /// Sets the tint from flags and recomputes the plus from the modifiers once creation is
        /// finished.
        /// </summary>
        public override void PostCreateCleanup()
        {
            sprite.magicEffectDrawColor = GetMagicEffectDrawColorFromFlagsAndOtherCrap();
            AdjustEnchantmentBonusBasedOnModifiers();
            base.PostCreateCleanup();
        }
        /// <summary>
        /// Rebuilds state after loading: tint, forced identification, renown boons replayed from
        /// loadtimeBoons, the renown modifier, the plus and any disguise, and then the base
        /// cleanup.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            sprite.magicEffectDrawColor = GetMagicEffectDrawColorFromFlagsAndOtherCrap();

            if (bShouldAlwaysBeIdentified && !(this is dmConsumable))
            {
                bIsIdentified = true;
            }

            // Replaying boons rebuilds the renown variables from zero, since they are never saved;
            // this must happen before the check below.
            if (loadtimeBoons != null)
            {
                foreach (KeyValuePair<string, int> boonToGrant in loadtimeBoons)
                {
                    GrantRenownBoonToItem(boonToGrant.Key, boonToGrant.Value);
                }
                loadtimeBoons.Clear();
                loadtimeBoons = null;
            }

            // Items with renown variables are forced legendary and identified and get a coral
            // tint, replacing the tint set above.
            if (evolutionEffectsFromRenownVars != null)
            {
                if (evolutionEffectsFromRenownVars.Count > 0)
                {
                    UpdateRenownMagicModifier();
                    sprite.magicEffectDrawColor = Color.Coral;
                    bLegendary = true;
                    bIsIdentified = true;
                }
            }
            

            AdjustEnchantmentBonusBasedOnModifiers();

            // A disguise_archetype script var copies that archetype's disguise onto this item.
            string _diguiseArc = GetScriptVar("disguise_archetype");
            if (!String.IsNullOrEmpty(_diguiseArc))
            {
                dmItem disguisey = dmUtilities.theGame.GetItemArchetype(_diguiseArc);
                dmUtilities.CopyDisguiseFromOneItemToAnother(disguisey, this);
            }


            base.PostLoadCleanup(theGame);
        }

        public override void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true)
        {
            strName = GetName();
            strDescription = GetFlavorText();
        }

        

        /// <summary>
        /// Unidentified items that are magic or enchanted show unidFlavorText when one exists; all
        /// others show flavorText.
        /// </summary>
        public  virtual string GetFlavorText() 
        {
            if (this.unidFlavorText != null && !this.bIsIdentified)
            {
                if (this.bIsMagic || this.magicModifiers.Count > 0)
                {
                    return this.unidFlavorText;
                }
            }
            return this.flavorText;
        }

        public virtual string GetDescription() 
        {
            return this.strDescription;
        }

        public virtual string GetSubDescription() 
        {
            return this.strSubDescription;
        }

        /// <summary>
        /// The base fills only the type line, leaves the big number and data empty, and reports 0
        /// lines.
        /// </summary>
        protected virtual int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem) 
        {
            strType = GetItemDataString();

            strBigNumber = "";
            strData = "";

            return 0;
        }

        /// <summary>
        /// Adds an enchantment count header and a vanishing warning, then the detail lines. The
        /// returned count covers only the lines written by GetItemDataSecondaryStrings_Internal.
        /// </summary>
        public int GetItemDataSecondaryStrings(ref string[] strData, int index)
        {
            if ((dmUtilities.theGame.bSelectInventoryItemForEffectMode && (bLegendary || CanBeEnchanted())) || (dmUtilities.theGame.theInput.bAltIsDown || dmUtilities.theGame.theInput.bLShoulderIsDown))
            {
                // Modifiers flagged to be excluded, such as the renown information modifier, are
                // not counted.
                int count = magicModifiers.Count(mm => !mm.bDoNotCountThisEnchantWhenDeterminingHowManyAreOnAnItem);
                // The cap is tier + 2; a tier 2 item with 4 counted modifiers shows 4/4 in the
                // at-cap style, and 5 shows the over-cap style.
                int maxMods = GetItemTier()+2;
                string magModCount = count.ToString()+"/"+maxMods.ToString();

                if (count > maxMods)
                {
                    magModCount = "^l" + count.ToString() + "^1/" + maxMods.ToString();
                }
                else if (count == maxMods)
                {
                    magModCount = "^1" + count.ToString() + "/" + maxMods.ToString();
                }
                    strData[index++] = "^F+Enchantments:    " + magModCount + "^7^F-";
                strData[index++] = " ";
            }

            if (bVanishOnAreaChange)
            {
                strData[index++] = "^5Vanishes when you leave the area.^7";
            }

            return GetItemDataSecondaryStrings_Internal(ref strData, index);
        }

        /// <summary>
        /// Writes detail lines from index onward and returns how many it wrote. Callers must size
        /// strData for the worst case, because nothing checks bounds.
        /// </summary>
        public virtual int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            int original = index;
            if (iUnleashedRank > 0)
            {
                strData[index] = "^lGlorious: " + iUnleashedRank + "^7";
                index++;
                if (iBonusUnleashedHealth > 0)
                {
                    strData[index] = "^lBonus Health: " + iBonusUnleashedHealth + "^7";
                    index++;
                }
                if (fBonusUnleashedStamina > 0)
                {
                    strData[index] = "^lBonus Stamina: " + (fBonusUnleashedStamina*100f) + "%^7";
                    index++;
                }
                if (fBonusUnleashedMana > 0)
                {
                    strData[index] = "^lBonus Mana: " + (fBonusUnleashedMana*100f) + "%^7";
                    index++;
                }
            }

            // Unidentified enchanted items stop after "(unidentified)", hiding hammering,
            // modifiers, procs and set info.
            if (!this.bIsIdentified)
            {
                if (this.bIsMagic || this.magicModifiers.Count > 0)
                {
                    strData[index] = "(unidentified)";
                    index++;
                    return index - original;
                }
            }

            if (this.iHammerCount > 0)
            {
                strData[index++] = "Hammered x " + this.iHammerCount;
            }

            if (bHamOilApplied)
            {
                strData[index++] = "Ham Oil Applied";
            }

            if (iWardingRank > 0)
            {
                strData[index++] = "^oWarding: " + (iWardingRank) + "^7";
            }

            if (bCausesDisguise)
            {
                string strDisguiseAs = GetScriptVar("disguise_name");
                if (!String.IsNullOrEmpty(strDisguiseAs))
                {
                    strData[index++] = "Disguise: " + strDisguiseAs;
                }

            }

            // Builds the combined modifier only when the cache was cleared, by merging every
            // modifier into a new blank one.
            if (displayMagicModifier == null)
            {
                displayMagicModifier = new dmMagicModifier();
                foreach (dmMagicModifier mod in this.magicModifiers)
                {
                    displayMagicModifier.CombineWith(mod);
                }
            }

            displayMagicModifier.GetModifierStrings(ref strData, ref index);


            foreach (Proc proc in procsOnTakeDamage)
            {
                strData[index++] = proc.strProcDescription;
            }
            foreach (Proc proc in procsOnSuccessfulHit)
            {
                strData[index++] = proc.strProcDescription;
            }

            if (this.itemSet != eItemSet.none)
            {
                EquippedSetBonus setInfo = dmUtilities.theGame.dungeonMans.GetSetBonusInfo(this.itemSet);
                if (setInfo != null)
                {
                    // Capped at the set's maximum, so wearing extra pieces never shows more than
                    // the max, for example 5 worn of a 4-piece set shows 4/4.
                    int numSetPiecesEquipped = Math.Min(setInfo.itemCount, setInfo.bonus.iMaxPieces);
                    strData[index++]= "^2" + setInfo.bonus.strSetName + ": (" + numSetPiecesEquipped + "/" + setInfo.bonus.iMaxPieces + ")^7";

                    if (!String.IsNullOrEmpty(setInfo.bonus.str2PieceDesc))
                    {
                        if (numSetPiecesEquipped >= 2)
                            strData[index++] = "^2(2): " + setInfo.bonus.str2PieceDesc + "^7";
                        else
                            strData[index++] = "^8(2): " + setInfo.bonus.str2PieceDesc + "^7";
                    }
                    if (!String.IsNullOrEmpty(setInfo.bonus.str3PieceDesc))
                    {
                        if (numSetPiecesEquipped >= 3)
                            strData[index++] = "^2(3): " + setInfo.bonus.str3PieceDesc + "^7";
                        else
                            strData[index++] = "^8(3): " + setInfo.bonus.str3PieceDesc + "^7";
                    }
                    if (!String.IsNullOrEmpty(setInfo.bonus.str4PieceDesc))
                    {
                        if (numSetPiecesEquipped >= 4)
                            strData[index++] = "^2(4): " + setInfo.bonus.str4PieceDesc + "^7";
                        else
                            strData[index++] = "^8(4): " + setInfo.bonus.str4PieceDesc + "^7";
                    }
                }
            }

            if (bStorebought)
            {
                strData[index++] = "^8Store-bought^7";
            }

            // The wargear note always goes in the last slot of strData, outside the counted lines,
            // and may overwrite whatever is there.
            if (this.bLegendary) {
                strData[strData.Length - 1] = "^lThis item may be placed in the Wargear Vault^7";
            } else {
                foreach (dmMagicModifier perm in this.magicModifiers) {
                    if (perm.IsWargear()) {
                        strData[strData.Length - 1] = "^lThis item may be placed in the Wargear Vault^7";
                        break;
                    }
                }
            }

            return index - original;

        }

        protected virtual void GetPriceStrings(ref string strSellToVendor, ref string strBuyFromVendor)
        {
            strSellToVendor = dmUtilities.ConvertIntToCoinString(this.GetSellToVendorPrice());
            strBuyFromVendor = dmUtilities.ConvertIntToCoinString(this.GetBuyFromVendorPrice());
        }

        /// <summary>
        /// Fills a fixed layout: slots 0–2 primary, secondary from slot 3, flavor in 19, and sell
        /// and buy prices in 22 and 23. Secondary lines that run past 18 would be overwritten by
        /// the flavor.
        /// </summary>
        public virtual int FillItemInfoStrings(ref string[] infoStrings, dmItem comparisonItem)
        {
            int count = GetItemDataPrimaryStrings(ref infoStrings[0], ref infoStrings[1], ref infoStrings[2], comparisonItem);

            GetPriceStrings(ref infoStrings[22], ref infoStrings[23]);
            count+=GetItemDataSecondaryStrings(ref infoStrings, 3);
            infoStrings[19] = GetFlavorText();
            return count;
        }

        /// <summary>
        /// Sets a gazetteer flag when a star shard is picked up and identifies items that should
        /// always be identified. It always allows the pickup.
        /// </summary>
        public virtual bool OnPickedUp(dmCreature pickerUpper) 
        {
            if (ArchetypeName == "academyitem_star_shard")
            {
                dmGazetteer.bStarshardDiscovered = true;
            }

            if (bShouldAlwaysBeIdentified && !(this is dmConsumable))
            {
                this.bIsIdentified = true;
            }

            return true;
        }

        public virtual bool CanBeStoredAsWargear()
        {
            return false;
        }

        /// <summary>
        /// Only this item's own name flags are checked; CanStackWith does not ask the other item.
        /// </summary>
        protected virtual bool DoesNamePreventStacking()
        {
            return bHasUniqueName && !bButStackThemAnyway;
        }

        /// <summary>
        /// Checks in order: unleashed rank, tier, unique name, renown boons and unleashed bonuses
        /// must not differ or block. Then it needs the same archetype and plus, and at most one
        /// modifier with the same archetype; two plain daggers stack, two items with two modifiers
        /// each never do. Turn-in items of the same archetype stack whatever their plus or
        /// modifiers.
        /// </summary>
        public virtual bool CanStackWith(dmItem otherItem) 
        {
            if (otherItem.iUnleashedRank != this.iUnleashedRank)
            {
                return false;
            }

            if (otherItem.GetItemTier() != this.GetItemTier())
            {
                return false;
            }

            if (DoesNamePreventStacking() )
            {
                return false;
            }

            //Dynamic renown
            if (renownBoonsOnItem != null)
            {
                if (renownBoonsOnItem.Count > 0)
                {
                    return false;
                }
            }

            if (otherItem.iBonusUnleashedHealth != this.iBonusUnleashedHealth || otherItem.fBonusUnleashedMana != this.fBonusUnleashedMana || otherItem.fBonusUnleashedStamina != this.fBonusUnleashedStamina)
            {
                return false;
            }

            if (this.ArchetypeName == otherItem.ArchetypeName && this.iMagicPlusToItem == otherItem.iMagicPlusToItem && this.magicModifiers.Count == otherItem.magicModifiers.Count && this.magicModifiers.Count < 2)
            {
                for (int i = 0; i < this.magicModifiers.Count; i++)
                {
                    if (this.magicModifiers[i].ArchetypeName != otherItem.magicModifiers[i].ArchetypeName)
                    {
                        return false;
                    }
                }
                return true;
            }
            else if ( ArchetypeName == otherItem.ArchetypeName && otherItem is dmTurnIn)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the non-empty equip script names from the modifiers, in list order.
        /// </summary>
        public List<string> GetOnEquipScriptsFromPerks()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < magicModifiers.Count; i++)
            {
                dmMagicModifier curModifier = magicModifiers[i];
                if (!String.IsNullOrEmpty(curModifier.script_onEquipThisItem))
                {
                    result.Add(curModifier.script_onEquipThisItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Same as the equip version, but for remove scripts.
        /// </summary>
        public List<string> GetOnRemoveScriptsFromPerks()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < magicModifiers.Count; i++)
            {
                dmMagicModifier curModifier = magicModifiers[i];
                if (!String.IsNullOrEmpty(curModifier.script_onRemoveThisItem))
                {
                    result.Add(curModifier.script_onRemoveThisItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the named item script, if any, before the base removal.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            if (!String.IsNullOrEmpty(script_onRemoveFromGame))
            {
                // Looks up a public method of dmItemScripts by name and calls it statically with
                // the item as its only argument. A name that does not match is skipped silently.
                MethodInfo theMethod = typeof(dmItemScripts).GetMethod(script_onRemoveFromGame);
                if (theMethod != null)
                {
                    object[] param = { this };
                    theMethod.Invoke(null, param);

                }
            }
            base.RemoveMeFromGame(theGame);
        }


        public virtual dmSprite GetSpriteForItemCard()
        {
            return sprite;
        }
        /// <summary>
        /// A value that GetIntValue parses is used as the count; with no value set, the count is
        /// one.
        /// </summary>
        public int GetQuantityOnPickup()
        {
            if (!String.IsNullOrEmpty(strQuantityOnPickup))
            {
                return dmUtilities.GetIntValue(strQuantityOnPickup);
            }
            return 1;
        }
        public virtual bool IsBulkItem()
        {
            return false;
        }

        public int GetBulkCount()
        {
            return bulkItemCount;
        }

        /// <summary>
        /// Refuses any change that would go below zero: with count 3, a delta of -5 returns false
        /// and changes nothing, while -3 leaves 0.
        /// </summary>
        public bool ChangeBulkCount(int delta)
        {
            if (bulkItemCount + delta < 0)
            {
                return false;
            }
            bulkItemCount += delta;
            return true;
        }

        public void EnsureBulkItemIsAtLeastOne()
        {
            bulkItemCount = Math.Max(bulkItemCount, 1);
        }

        /// <summary>
        /// Returns null when no vars exist or the key is missing.
        /// </summary>
        public string GetScriptVar(string key)
        {
            if (scriptVarDictionary == null)
            {
                return null;
            }
            string retVar;
            scriptVarDictionary.TryGetValue(key, out retVar);
            return retVar;
        }

        public void SetScriptVar(string key, string value)
        {
            if (scriptVarDictionary == null)
            {
                scriptVarDictionary = new Dictionary<string, string>();
            }

            scriptVarDictionary[key] = value;
        }

        public dmSprite GetHotbarSprite(EHotbarableSpriteCondition condition)
        {
            return sprite;
        }

        /// <summary>
        /// Takes the item out of the inventory and starts dragging it. If the mouse already held
        /// something, that item is dropped into the same slot first, which gives a swap.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromInventoryList(ui_mouseFrame_DragAndDrop sourceInventorySlot)
        {
            dmUtilities.theGame.dungeonMans.RemoveItemFromInventory(this, false);
            IHotbarable otherItemHeldByMouse = dmUtilities.theGame.theInput.mouseHeldHotbarable;
            if (otherItemHeldByMouse != null)
            {
                (otherItemHeldByMouse).OnDroppedByMouseIntoInventoryList(sourceInventorySlot);
            }

            dmUtilities.theGame.theInput.StartMouseDragItemMode(this, sourceInventorySlot);
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Lifts an equipped item off the paper doll. Permanent locks, curses and any other refusal
        /// deny it with a failure sound; otherwise the item leaves the slot.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromPaperDoll(ui_mouseFrame_DragAndDrop sourceDollSlot)
        {

            dmGame theGame = dmUtilities.theGame;
            dmHero theHuman = theGame.dungeonMans;
            RemoveItemResult removeItemResult = theHuman.CanRemoveItemFromSlot(sourceDollSlot.paperDollSlot);
            if (removeItemResult == RemoveItemResult.P2LItemLockedForever)
            {
                dmAudio.PlayUIFX("ui_failure");
                theGame.AddStringToLog("^1Once you equip an item, you may never remove it.^7", null, false);
                return EHotbarInteractResult.ActionDenied;
            }

            if (removeItemResult == RemoveItemResult.Cursed)
            {
                dmAudio.PlayUIFX("ui_failure");
                theGame.AddStringToLog("^1But you don't want to remove your cursed " + this.GetName() + "^1!^7", null, false);
                return EHotbarInteractResult.ActionDenied;
            }

            if (removeItemResult != RemoveItemResult.Ok)
            {
                dmAudio.PlayUIFX("ui_failure");
                return EHotbarInteractResult.ActionDenied;
            }

            theHuman.RemoveItemFromSlot(sourceDollSlot.paperDollSlot, theGame, false, true, false);

            // Default items are removed from the slot but not dragged.
            if (this.bDefaultItemNoInventory)
            {
                return EHotbarInteractResult.ActionSuccess;
            }

            theHuman.RemoveItemFromInventory(this, false);
            dmUtilities.theGame.theInput.StartMouseDragItemMode(this, sourceDollSlot);
            
            return EHotbarInteractResult.ActionSuccess;
            
        }

        /// <summary>
        /// Default items stay in the hotbar slot while being dragged; other items vacate it.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromHotbarSlot(ui_mouseFrame_DragAndDrop sourceHotbarSlot)
        {
            if (!this.bDefaultItemNoInventory)
            {
                sourceHotbarSlot.SetContainedHotbarable(null);
            }
            dmUtilities.theGame.theInput.StartMouseDragItemMode(this, sourceHotbarSlot);
            return EHotbarInteractResult.ActionSuccess;
        }

        public EHotbarInteractResult OnPickedupByMouseFromOtherDragAndDropSpot(ui_mouseFrame_DragAndDrop sourceSpot)
        {
            return OnPickedupByMouseFromHotbarSlot(sourceSpot); //this will likely need to change
        }

        /// <summary>
        /// Places the mouse-held item into a hotbar slot. Any occupant is picked up first, and if
        /// that fails this item is dropped back instead.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoHotbar(ui_mouseFrame_DragAndDrop targetHotbarSlot)
        {
            
            dmInput theInput = dmUtilities.theGame.theInput;
            dmHero hero = dmUtilities.theGame.dungeonMans;
            // Captured before the occupant is picked up, so it is still the item that started this
            // drop.
            IHotbarable otherItemHeldByMouse = theInput.mouseHeldHotbarable;

            if (targetHotbarSlot.GetContainedHotbarable() != null)
            {
                EHotbarInteractResult swapResult = targetHotbarSlot.GetContainedHotbarable().OnPickedupByMouseFromHotbarSlot(targetHotbarSlot);
                if (swapResult != EHotbarInteractResult.ActionSuccess)
                {
                    OnDroppedByMouseIntoNothing();
                    return EHotbarInteractResult.ActionSuccess;
                }

            }

            // The slot gets the originally held item even after the occupant's pickup has replaced
            // what the mouse holds.
            targetHotbarSlot.SetContainedHotbarable(otherItemHeldByMouse);

            ui_mouseFrame_DragAndDrop dragOrigin = dmUtilities.theGame.theInput.mouseDragAndDropOriginFrame;
            if (dragOrigin != null)
            {
                if (dragOrigin.bIsPaperDollFrame) //originating from paper doll
                {
                    otherItemHeldByMouse.OnDroppedByMouseIntoPaperDoll(dragOrigin);
                }
                else if (dragOrigin.bInventoryButton && !this.bDefaultItemNoInventory && hero != null) //originating from inventory
                {
                    hero.AddItemToInventoryList(this);
                }
            }

            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Returns the item to the inventory unless it is a default item or the drag came from the
        /// hotbar, where it was never taken out of the inventory.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoNothing()
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;
            if (!this.bDefaultItemNoInventory && hero != null && !dmUtilities.theGame.theInput.WasDragItemOriginHotbarSlot())
            {
                hero.AddItemToInventoryList(this);
            }

            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        public EHotbarInteractResult OnDroppedByMouseIntoOtherDNDSpot(ui_mouseFrame_DragAndDrop otherSlot)
        {
            return OnDroppedByMouseIntoNothing();//handle any additional stuff
        }

        /// <summary>
        /// Same rule as dropping into nothing: back into the inventory unless default or dragged
        /// from the hotbar.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoInventoryList(ui_mouseFrame_DragAndDrop inventorySlot)
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;
            if (!this.bDefaultItemNoInventory && hero != null && !dmUtilities.theGame.theInput.WasDragItemOriginHotbarSlot())
            {
                hero.AddItemToInventoryList(this);
            }

            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Equips the dragged item into a paper doll slot after checking that the slot fits and the
        /// hero can equip it.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoPaperDoll(ui_mouseFrame_DragAndDrop dollSlot)
        {
            dmInput theInput = dmUtilities.theGame.theInput;
            dmHero hero = dmUtilities.theGame.dungeonMans;
            IHotbarable otherItemHeldByMouse = theInput.mouseHeldHotbarable;
            if (!hero.IsSlotValidForItem(this, dollSlot.paperDollSlot) || !hero.CanEquipItem(this))
            {
                dmAudio.PlayUIFX("ui_failure");
                OnDroppedByMouseIntoNothing();
                return EHotbarInteractResult.ActionDenied;
            }

            
            // An empty slot yields null, which is not Denied, so the drop goes on. An occupant
            // that cannot be removed (cursed or locked) cancels it and sends this item back.
            if (dollSlot.GetContainedHotbarable()?.OnPickedupByMouseFromPaperDoll(dollSlot) == EHotbarInteractResult.ActionDenied )
            {
                dmAudio.PlayUIFX("ui_failure");
                return OnDroppedByMouseIntoNothing();
            }

            // Read again because picking up the occupant made it the mouse-held item; after a
            // successful equip it is placed in the inventory.
            IHotbarable newOtherItemHeldByMouse = theInput.mouseHeldHotbarable;

            bool bEquipSlotSuccessful = hero.EquipItemInSlot(this, dollSlot.paperDollSlot);
            if (bEquipSlotSuccessful)
            {
                if (newOtherItemHeldByMouse != null)
                {
                    hero.AddItemToInventoryList(newOtherItemHeldByMouse as dmItem);
                }
                dmUtilities.theGame.theInput.StopMouseDragItemMode();
            }
            else
            {
                dmAudio.PlayUIFX("ui_failure");
                OnDroppedByMouseIntoNothing();
                return EHotbarInteractResult.ActionDenied;//DENIED
            }
            
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Shows the bulk count, including zero; only a negative count shows 1.
        /// </summary>
        public int GetHotbarDisplayQuantity()
        {
            if (this.bulkItemCount > -1)
            {
                return bulkItemCount;
            }

            return 1;
        }

        public void PlayPickupSFX()
        {
            dmAudio.PlayUIFX(GetPickupSFX());
        }

        public string GetHotbarableName()
        {
            return GetName();
        }

        //Dynamic renown stuff
        public string GetDescriptionForBoonWhenAppliedToThisItem(dmRenownedItemBoon boon)
        {
            if (boon.boonType == dmRenownedItemBoon.EBoonType.power_modifier)
            {
                return boon.boonDescription;
            }

            // Base power is the number after the first comma of the first data entry. With base 5
            // and 2 boons already granted, the text is "(10) -> 15"; with none, it is "+5".
            int basePower = dmUtilities.GetIntValue(boon.specificBoonData[0].Split(',')[1]);
            int numberOf = 0;
            if (renownBoonsOnItem != null)
            {
                renownBoonsOnItem.TryGetValue(boon.ArchetypeName, out numberOf);
            }

            string valueChangeText = "^l+"+basePower+"^7";
            if (numberOf != 0)
            {
                valueChangeText = "^8"+"("+(basePower*numberOf)+")^l"+" -> "+(basePower*(numberOf+1))+"^7";
            }
            

            return boon.boonDescription.Replace("[calc]", valueChangeText);
        }
        /// <summary>
        /// Adds grantCount to the boon's tally and applies each of its "key,value" data entries to
        /// the renown variables, scaled by grantCount.
        /// </summary>
        public void GrantRenownBoonToItem(string boonArc, int grantCount = 1)
        {
            dmRenownedItemBoon boon = dmUtilities.theGame.ReadUniqueGenerationDataArchetype<dmRenownedItemBoon>(boonArc);

            int preexistingCount = 0;
            if (renownBoonsOnItem == null)
            {
                renownBoonsOnItem = new Dictionary<string, int>();
            }
            renownBoonsOnItem.TryGetValue(boon.ArchetypeName, out preexistingCount);
            
            preexistingCount += grantCount;
            this.renownBoonsOnItem[boon.ArchetypeName] = preexistingCount;

            foreach (string boonData in boon.specificBoonData)
            {
                string[] parsed = boonData.Split(',');
                string dataKey = parsed[0];
                // Integer bonuses use the value times grantCount, and float bonuses use a
                // hundredth of that: "fire,5" granted twice gives 10 and 0.1.
                int bonusValue = dmUtilities.GetIntValue(parsed[1])*grantCount;
                float calculatedFloatTickupValue = ((float)bonusValue * 0.1f)*0.1f;

                switch (boon.boonType)
                {
                    case dmRenownedItemBoon.EBoonType.monster_damage:
                        MonsterKnowledgeEnum knowledgeSubject = (MonsterKnowledgeEnum) Enum.Parse(typeof(MonsterKnowledgeEnum), dataKey);
                        DynamicAddBaseDamageToMonsterType(knowledgeSubject, calculatedFloatTickupValue);
                        break;
                    case dmRenownedItemBoon.EBoonType.element_damage:
                        DynamicAddBaseDamageTypeDamage(dmUtilities.ParseStringForDamageType(dataKey), calculatedFloatTickupValue);
                        break;
                    case dmRenownedItemBoon.EBoonType.base_health:
                        DynamicChangeIntValueOnRenownMod(dmRenownedItemBoon.EBoonType.base_health.ToString(), bonusValue);
                        break;
                    case dmRenownedItemBoon.EBoonType.magic_find:
                        DynamicChangeIntValueOnRenownMod("renown_magic_find", bonusValue);
                        break;
                    case dmRenownedItemBoon.EBoonType.healing_bonus:
                        DynamicChangeFloatValueOnRenownMod("renown_healing_bonus", calculatedFloatTickupValue);
                        break;


                    case dmRenownedItemBoon.EBoonType.power_modifier:
                        break;
                    case dmRenownedItemBoon.EBoonType.MAX:
                        break;
                    default:
                        // Any boon type not listed throws, so new types must be added here.
                        throw new ArgumentOutOfRangeException();
                }
            }

        }


        
        
        /// <summary>
        /// Renown variables are stored as strings and created on first use; they are not saved but
        /// rebuilt from boons on load.
        /// </summary>
        protected void SetRenownVar(string varName, string varValue)
        {
            if (evolutionEffectsFromRenownVars == null)
            {
                evolutionEffectsFromRenownVars = new Dictionary<string, string>();
            }
            evolutionEffectsFromRenownVars[varName] = varValue;
        }

        protected string GetRenownVar(string varName)
        {
            if (evolutionEffectsFromRenownVars == null)
            {
                return null;
            }
            string retVar;
            evolutionEffectsFromRenownVars.TryGetValue(varName, out retVar);
            return retVar;
        }
        
        /// <summary>
        /// Finds the renown information modifier, or adds it, and pushes the current renown
        /// variables into it.
        /// </summary>
        protected void UpdateRenownMagicModifier()
        {
            dmMagicModifier renownInform = null;
            foreach (dmMagicModifier modifier in actualMagicModifiers)
            {
                if (modifier.ArchetypeName == "mm_renown_information")
                {
                    renownInform = modifier;
                    break;
                }
            }

            if (renownInform == null)
            {
                renownInform = AddEnchantment("mm_renown_information");
            }

            // Kept out of the enchantment count shown in tooltips.
            renownInform.bDoNotCountThisEnchantWhenDeterminingHowManyAreOnAnItem = true;
            renownInform.UpdateDynamicPerkValuesBasedOnRenownStrings(evolutionEffectsFromRenownVars);
            this.displayMagicModifier = null;
        }

        /// <summary>
        /// Adds to the stored damage bonus for one monster type, under a key made of
        /// "monsterdamage_" and the lowercase enum name, then refreshes the modifier.
        /// </summary>
        public void DynamicAddBaseDamageToMonsterType(MonsterKnowledgeEnum mke, float addedDamage)
        {
            string baseDamageVarName = "monsterdamage_"+mke.ToString().ToLower();

            string preexistingValueString = GetRenownVar(baseDamageVarName);
            if (!String.IsNullOrEmpty(preexistingValueString))
            {
                addedDamage += dmUtilities.GetFloatValue(preexistingValueString);
            }

            SetRenownVar(baseDamageVarName, addedDamage.ToString());
            UpdateRenownMagicModifier();
        }

        /// <summary>
        /// Same accumulation as the monster version, keyed by "baseelementdamage_" and the
        /// lowercase damage type.
        /// </summary>
        public void DynamicAddBaseDamageTypeDamage(DamageTypes dt, float addedDamage)
        {
            string baseDamageVarName = "baseelementdamage_"+dt.ToString().ToLower();

            string preexistingValueString = GetRenownVar(baseDamageVarName);
            if (!String.IsNullOrEmpty(preexistingValueString))
            {
                addedDamage += dmUtilities.GetFloatValue(preexistingValueString);
            }

            SetRenownVar(baseDamageVarName, addedDamage.ToString());
            UpdateRenownMagicModifier();
        }

        /// <summary>
        /// Adds delta to the stored integer, treating a missing value as zero, then refreshes the
        /// modifier.
        /// </summary>
        public void DynamicChangeIntValueOnRenownMod(string key, int delta)
        {
            string preexistingValueString = GetRenownVar(key);
            if(!String.IsNullOrEmpty(preexistingValueString))
            {
                delta += dmUtilities.GetIntValue(preexistingValueString);
            }

            SetRenownVar(key, delta.ToString());
            UpdateRenownMagicModifier();
        }

        /// <summary>
        /// Float version of the accumulation above; the sum is stored with the current culture's
        /// number format.
        /// </summary>
        public void DynamicChangeFloatValueOnRenownMod(string key, float delta)
        {
            string preexistingValueString = GetRenownVar(key);
            if (!String.IsNullOrEmpty(preexistingValueString))
            {
                delta += dmUtilities.GetFloatValue(preexistingValueString);
            }

            SetRenownVar(key, delta.ToString());
            UpdateRenownMagicModifier();
        }

        /// <summary>
        /// Only weapons with no renown rank yet qualify.
        /// </summary>
        public static bool IsItemEligibleForRenownUnlock(dmItem maybeItem)
        {
            dmWeapon weap = maybeItem as dmWeapon;
            if (weap == null)
            {
                return false;
            }

            if (weap.RenownRank > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only weapons that already have a renown rank qualify.
        /// </summary>
        public static bool IsItemEligibleForEchoBoost(dmItem maybeItem)
        {
            dmWeapon weap = maybeItem as dmWeapon;
            if (weap == null)
            {
                return false;
            }

            if (weap.RenownRank == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only helms whose name contains "Festive Mask" qualify, so a custom unique name without
        /// that text disqualifies the helm.
        /// </summary>
        public static bool IsItemEligibleForPersonalMask(dmItem maybeItem)
        {
            dmHelm helm = maybeItem as dmHelm;
            if (helm == null)
            {
                return false;
            }

            if (!helm.Name.Contains("Festive Mask"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Helms and bird eggs qualify.
        /// </summary>
        public static bool IsItemEligibleForDisguiseKit(dmItem maybeItem)
        {
            if (maybeItem is dmHelm)
            {
                return true;
            }
            if (maybeItem is dmBirdEgg)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any equippable qualifies except a bird egg that is not equipped.
        /// </summary>
        public static bool IsItemEligibleForHamOil(dmItem maybeItem)
        {
            dmEquippable equip = maybeItem as dmEquippable;
            if (equip != null)
            {
                dmBirdEgg egg = equip as dmBirdEgg;
                if (egg != null && !egg.bEquipped)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
