/*
 * Defines consumable items such as potions, scrolls and books. They are built from definition
 * key/value entries, copied from an archetype into new instances, and saved and restored through
 * XML. BuildFromEntityDef fills an archetype's fields, and InitFromArchetype copies them into an
 * instance while deriving the health amount and the starting uses. PostLoadCleanup or
 * ReadItemFromSaveGame then reattach the sprite. Identification is tracked per item name through
 * dmGazetteer and refreshed when the name or flavour text is asked for, and it decides which
 * price, name and description the item shows. Stored item tags from the definition later configure
 * a use-on-item power through UpdateDynamicSettingsForUseOnItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmConsumable:  dmItem
    {
        /// <summary>
        /// Number of power slots in strPowersToUse; a definition key power_N fills slot N-1, so N
        /// runs from 1 to this value.
        /// </summary>
        public const int kMaxPowers = 5;

        ///////////// serialized variables:

        public string strHealthRoll;
        /// <summary>
        /// Power names by slot, lowercased when read from a definition; slots never filled stay
        /// null.
        /// </summary>
        public string[] strPowersToUse;
        /// <summary>
        /// Derived from strHealthRoll through dmUtilities.GetIntValue whenever that string is set,
        /// both in BuildFromEntityDef and in InitFromArchetype.
        /// </summary>
        public int iHealthToRestore = 0;
        /// <summary>
        /// Status effect archetype names, lowercased; every definition key starting with
        /// statuseffect adds one, duplicates included.
        /// </summary>
        public List<string>statusEffectsApplied;
        int iDuration;
        /// <summary>
        /// Counts down by one in BeginUseThisItem, and a new instance starts at iMaxUses.
        /// UsesRemaining ignores it while bInfiniteUse is set.
        /// </summary>
        protected int iUsesRemaining;
        protected bool bInfiniteUse;
        /// <summary>
        /// Set from the definition's uses key and used only to seed iUsesRemaining when an instance
        /// is made.
        /// </summary>
        int iMaxUses;
        public string strMasteryToImprove = null;
        public bool bUseUnleashedHealing = false;
        public bool bUseUnleashedStats = false;
        public int itemRank;
        public int iPowerListIndex;
        /// <summary>
        /// Set by BeginUseThisItem when the item was still unidentified at the moment of use.
        /// </summary>
        public bool bDestroyMeIfUsedOrCanceledBecauseIWasJustIdentified = false;
        public string strEnchantTable;
        public bool bCuresWound = false;
        /// <summary>
        /// Tag name to value pairs taken from dynamictags definition entries, merged into each
        /// instance and read by UpdateDynamicSettingsForUseOnItem.
        /// </summary>
        public Dictionary<string, string> dictStoredItemTags;

        // *************************
        public int UsesRemaining
        {
            // Infinite-use items always report 1, whatever iUsesRemaining holds, so the decrements
            // in BeginUseThisItem never show for them.
            get
            {
                if (bInfiniteUse == false)
                {
                    return (iUsesRemaining);
                }
                return 1;
            }
        }

        public void SetUsesRemaining(int i)
        {
            this.iUsesRemaining = i;
        }

        public void ChangeUsesRemaining(int delta)
        {
            this.iUsesRemaining += delta;
        }

        /// <summary>
        /// Creates empty collections so BuildFromEntityDef can add to them and InitFromArchetype
        /// can merge into dictStoredItemTags without null checks.
        /// </summary>
        public dmConsumable()
        {
            statusEffectsApplied = new List<string>();
            strPowersToUse = new string[kMaxPowers];
            dictStoredItemTags = new Dictionary<string, string>();
        }


        public override bool CanBeEnchanted()
        {
            return false;
        }

        /// <summary>
        /// When itemTier is 0, the consumable's itemRank is returned in its place; any other tier
        /// is left to the base class.
        /// </summary>
        public override int GetItemTier()
        {
            if(itemTier == 0)
                return this.itemRank;
            else
                return base.GetItemTier();
        }

        /// <summary>
        /// Books sell for a fixed 38 whatever their base value; every other type uses the base
        /// price.
        /// </summary>
        public override int GetSellToVendorPrice()
        {
            if (this.itemType == "book")
                return 38;

            return base.GetSellToVendorPrice();
        }

        /// <summary>
        /// Each check rejects one way an item can differ from others of its kind. Only a
        /// single-use, plain item with no modifiers, no scripts and no unique text passes.
        /// </summary>
        public override bool IsBulkItem()
        {
            // CanBeEnchanted returns false in this class and in the subclasses shown, so for them
            // this check never rejects.
            if (this.CanBeEnchanted() == true)
                return false;

            // An item with 2 or more uses left is kept apart.
            if (this.UsesRemaining > 1)
                return false;

            // Needed besides the uses check, because UsesRemaining reports 1 for infinite-use
            // items, which would pass the check above.
            if (this.bInfiniteUse == true)
                return false;

            if (this.magicModifiers != null && this.magicModifiers.Count > 0)
                return false;

            if (String.IsNullOrEmpty(this.script_onItemStep) == false || String.IsNullOrEmpty(this.script_onItemCreate) == false || String.IsNullOrEmpty(this.script_onRemoveFromGame) == false)
                return false;

            if (bHasUniqueName == true || this.bHasUniqueFlavorText == true)
                return false;

            return true;
        }

        /// <summary>
        /// Copies the consumable fields from an archetype into this instance, and only then runs
        /// the base copy. The archetype must be a dmConsumable, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmConsumable consumableArchetype = (dmConsumable)_arc;
            this.strHealthRoll = consumableArchetype.strHealthRoll;
            this.iDuration = consumableArchetype.iDuration;
            // Computed from this instance's own copy of the health string rather than copied from
            // the archetype's iHealthToRestore.
            this.iHealthToRestore = dmUtilities.GetIntValue(strHealthRoll);
            this.strMasteryToImprove = consumableArchetype.strMasteryToImprove;
            // A new list and a new array are made so this instance never shares the archetype's
            // collections; changes to one don't reach the other.
            this.statusEffectsApplied = new List<string>();

            foreach (string spStatusArc in consumableArchetype.statusEffectsApplied)
            {
                this.statusEffectsApplied.Add(spStatusArc);
            }

            // Copies all 5 slots, the same count as kMaxPowers, null slots included.
            this.strPowersToUse = new string[5];
            for (int i = 0; i < 5; ++i)
            {
                this.strPowersToUse[i] = consumableArchetype.strPowersToUse[i];
            }

            this.iMaxUses = consumableArchetype.iMaxUses;
            // A new instance starts with full uses: both the cap and the remaining count take the
            // archetype's iMaxUses, e.g. 3 and 3.
            this.iUsesRemaining = consumableArchetype.iMaxUses;
            this.bInfiniteUse = consumableArchetype.bInfiniteUse;
            this.itemRank = consumableArchetype.itemRank;
            // Identification is shared by name, so once one copy is identified, new instances of
            // that archetype start identified; one with no random look is always identified.
            dmGazetteer.CheckExistsInUIDescriptorTableAndIdentified(consumableArchetype.Name, ref this.bIsIdentified);
            this.bUseUnleashedHealing = consumableArchetype.bUseUnleashedHealing;
            this.bUseUnleashedStats = consumableArchetype.bUseUnleashedStats;
            this.strEnchantTable = consumableArchetype.strEnchantTable;
            this.bCuresWound = consumableArchetype.bCuresWound;


            // potions without a sprite get a random one, stored on the archetype too.
            base.InitFromArchetype(_arc);
            if (string.IsNullOrEmpty(consumableArchetype.spriteName) && this.itemType == "potion")
            {
                string strRandomSprite = dmUtilities.RollOnTable("table_emergency_random_potion_sprite", 0);
                // A '*' in the rolled name becomes a 1d4 result, so 'name_*' turns into e.g.
                // 'name_2'; a name without '*' is unchanged.
                strRandomSprite = strRandomSprite.Replace("*", dmUtilities.RollDice("1d4").ToString());
                consumableArchetype.spriteName = strRandomSprite;

                // Because the archetype's sprite name is now filled, later instances of the same
                // archetype skip this branch and share the same name.
                this.spriteName = consumableArchetype.spriteName;
            }


            // Merged through the indexer, so a tag already present on this instance is overwritten
            // by the archetype's value instead of throwing as Add would.
            foreach (KeyValuePair<string,string> taggedData in consumableArchetype.dictStoredItemTags)
            {
                this.dictStoredItemTags[taggedData.Key] = taggedData.Value;
            }
            // Last fallback; it only acts if base copying and the potion branch both left the
            // sprite name empty.
            this.GetDefaultSpriteForItemType();
        }


        /// <summary>
        /// Fills a null or empty sprite name with a default for the item type, unknown types
        /// getting the potion sprite, and loads that sprite from the renderer. An existing name is
        /// left untouched and no sprite is loaded.
        /// </summary>
        public void GetDefaultSpriteForItemType()
        {
            if (this.spriteName == "" || this.spriteName == null)
            {
                switch (this.itemType)
                {
                    case "potion":
                        this.spriteName = "hedgehog_blue_potion_01";
                        break;
                    case "scroll":
                        this.spriteName = "scroll_sprite_01";
                        break;
                    case "book":
                        this.spriteName = "sprite_book_blue";
                        break;
                    default:
                        this.spriteName = "hedgehog_blue_potion_01";

                        break;
                }                
                this.sprite = dmUtilities.theGame.theRenderer.GetSpriteByName(this.spriteName);
            }
        }


        /// <summary>
        /// Writes this class's element before the base element. ReadItemFromSaveGame relies on that
        /// order, consuming dmConsumable first and then handing the reader to the base.
        /// </summary>
        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmConsumable");

            writer.WriteIfNonZero("uses", this.iUsesRemaining);
            writer.WriteElementString("spritename", this.spriteName);

            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }

        /// <summary>
        /// Only acts when the reader sits on a dmConsumable start element; otherwise nothing is
        /// consumed and the base reads from the same position.
        /// </summary>
        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == "dmConsumable")
                {
                    
                    reader.Read();
                    // Both known cases consume their element, and any other node is skipped.
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Names are compared lowercased, so 'Uses' or 'SpriteName' are read too.
                        // An element missing from the save leaves its field at the value it
                        // already had.
                        switch (reader.Name.ToLowerInvariant())
                        {
                            case "uses":
                                this.iUsesRemaining = reader.ReadElementContentAsInt();
                                break;
                            case "spritename":
                                this.spriteName = reader.ReadElementContentAsString();
                                break;
                            default:
                                reader.Skip();
                                break;
                        }

                    }
                    // Reattaches the sprite from the possibly restored name before leaving the
                    // element.
                    this.AssignSprite(theGame.theRenderer.GetSpriteByName(this.spriteName));
                    // Consumes the closing tag so the base class starts at the next sibling
                    // element.
                    reader.ReadEndElement();
                }
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }

        public override bool CanBeIdentifiedViaClick()
        {
 	       return  (!bIsIdentified);
        }

        /// <summary>
        /// Books ignore iValue: each is worth 53990000, and one whose mastery is 'any' is worth 12
        /// times that, 647880000, which still fits in an int. Potions and scrolls show iValue plus
        /// iCostModifier only once identified; before that, the price depends on itemRank alone.
        /// Any other type uses iValue plus iCostModifier.
        /// </summary>
        public override int GetItemBaseValue()
        {
            switch (this.itemType)
            {
                case "book":
                    {
                        int importantBookCostIncrease = 53990000;
                        if (this.strMasteryToImprove == "any")
                        {
                            importantBookCostIncrease *= 12;
                        }
                        return importantBookCostIncrease;
                    }
                case "potion":
                    if (this.bIsIdentified == true)
                    {
                        return (iValue + this.iCostModifier);
                    }
                    // Unidentified price by rank, e.g. a rank 3 potion with iCostModifier 0 shows
                    // 200000. Ranks outside 1 to 5, including 0, take the default.
                    switch (this.itemRank)
                    {
                        case 1:
                            return (12500 + this.iCostModifier);

                        case 2:
                            return (80000 + this.iCostModifier);

                        case 3:
                            return (200000 + this.iCostModifier);

                        case 4:
                            return (1800000 + this.iCostModifier);

                        case 5:
                            return (9800000 + this.iCostModifier);

                        default:
                            return (17505000 + this.iCostModifier);
                    }

                case "scroll":
                    if (this.bIsIdentified == true)
                    {
                        return (iValue + this.iCostModifier);
                    }
                    // Same scheme for scrolls with lower prices, e.g. rank 2 with iCostModifier
                    // 100 gives 62600.
                    switch (this.itemRank)
                    {
                        case 1:
                            return (7500 + iCostModifier);


                        case 2:
                            return (62500 + iCostModifier);


                        case 3:
                            return (135000 + iCostModifier);


                        case 4:
                            return (360000 + iCostModifier);


                        case 5:
                            return (980000 + iCostModifier);

                        default:
                            return (2347499 + iCostModifier);
                    }

                default:
                    return iValue + this.iCostModifier;
            }
        }

        /// <summary>
        /// Reads an entity definition into this object's fields, then passes the same definition to
        /// the base class. The prefix and substring checks run before the exact-key switch and
        /// independently of it, so one key can match several of them.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;

            // Rewinds the definition so every key is seen from the start.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                // Any key beginning with statuseffect adds its value, so statuseffect1 and
                // statuseffect2 both append.
                if ((key.Length >= 12) && (key.Substring(0, 12) == "statuseffect"))
                {
                    this.statusEffectsApplied.Add(value.ToLowerInvariant());
                }


                // Keys must look like power_N: 'power_2' splits into 'power' and '2' and fills
                // slot 1. An N outside 1 to kMaxPowers, or a second piece that isn't a number,
                // throws.
                if ((key.Length >= 5) && (key.Substring(0, 5) == "power"))
                {
                    string[] pieces = key.Split('_');
                    int iPowerIndex = int.Parse(pieces[1]);
                    this.strPowersToUse[iPowerIndex-1] = value.ToLowerInvariant();
                }

                if(key.Contains("dynamictags"))
                {
                    // The first comma-separated piece is the tag name, and the rest of the value
                    // is stored under it, e.g. 'type,dmWeapon,dmArmor' stores 'dmWeapon,dmArmor'
                    // under 'type'. A later entry with the same tag name overwrites the earlier
                    // one.
                    string[] tagValuePair = value.Split(',');
                    string strKeyName = tagValuePair[0];
                    string strValue = value.Replace(tagValuePair[0] + ",", "");
                    this.dictStoredItemTags[strKeyName] = strValue;
                }

                switch (key)
                {
                    case "health":
                        this.strHealthRoll = value.ToLowerInvariant();
                        // Recomputed here so the number stays in step with the string.
                        this.iHealthToRestore = dmUtilities.GetIntValue(this.strHealthRoll);
                        break;
                    case "duration":
                        this.iDuration = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "uses":
                        // Sets only the cap; the remaining count is filled from it when
                        // InitFromArchetype makes an instance.
                        this.iMaxUses = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "infinite":
                        this.bInfiniteUse = dmUtilities.ParseBoolean(value.ToString());
                        break;
                    case "itemrank":
                        this.itemRank = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "masterypoint":
                        this.strMasteryToImprove = value.ToLowerInvariant();
                        break;
                    case "unleashed_healing":
                        this.bUseUnleashedHealing = dmUtilities.ParseBoolean(value);
                        break;
                    case "unleashed_stats":
                        this.bUseUnleashedStats = dmUtilities.ParseBoolean(value);
                        break;

                    case "enchant_table":
                        this.strEnchantTable = value.ToLowerInvariant();
                        break;
                    case "curewound":
                        this.bCuresWound = dmUtilities.ParseBoolean(value);
                        break;
                    default:
                        break;
                }
                // Moves to the next entry; without it the loop would read the same key forever.
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
        /// <summary>
        /// After loading, fills a missing sprite name with the type default and attaches the
        /// sprite. For unleashed items it also swaps the [gloryheal] placeholder for the per-turn
        /// healing text at iUnleashedRank. Once replaced, the placeholder is gone, so later calls
        /// leave the description as it is.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            if (this.spriteName == null || spriteName == "")
            {
                this.GetDefaultSpriteForItemType();
            }

            this.AssignSprite(theGame.theRenderer.GetSpriteByName(this.spriteName));

            if (this.iUnleashedRank > 0)
            {
                string strGloryHealText = dmFiniteDungeon.GetHealthPerTurnForGloriousHealingPotionAtRank(this.iUnleashedRank);
                this.strDescription = this.strDescription.Replace("[gloryheal]", strGloryHealText);
            }
            base.PostLoadCleanup(theGame);
        }

        /// <summary>
        /// Items with a unique name or unique flavour text are kept out of item buckets; the same
        /// two flags also block IsBulkItem.
        /// </summary>
        public override bool CanBeSortedInItemBucket()
        {
            return (!this.bHasUniqueName && !this.bHasUniqueFlavorText);
        }

        /// <summary>
        /// The base call runs first, so the healing text is looked up with iUnleashedRank as it
        /// stands after the base has handled iRank.
        /// </summary>
        public override void UnleashItem(int iRank)
        {
            base.UnleashItem(iRank);
            string strGloryHealText = dmFiniteDungeon.GetHealthPerTurnForGloriousHealingPotionAtRank(this.iUnleashedRank);
            this.strDescription = this.strDescription.Replace("[gloryheal]", strGloryHealText);
        }

        /// <summary>
        /// Empty override: calling this on a consumable changes nothing at this level.
        /// </summary>
        public override void MakeMagical(dmGame theGame)
        {
        }

        /// <summary>
        /// Scrolls and books share the paper sound, and any type not listed gets the generic sound.
        /// </summary>
        public override string GetPickupSFX()
        {
            switch (this.itemType)
            {
                case "potion":
                    return "pickup_potion";
                case "scroll":
                    return "pickup_papers";
                case "book":
                    return "pickup_papers";
            }
            return "pickup_generic";
        }

        public string GetUseSFX()
        {
            return this.GetPickupSFX();
        }

        /// <summary>
        /// Starts a use: records whether the item was unidentified before this use, identifies it
        /// by name through dmGazetteer, then spends one use. The flag is set before IdentifyMe so
        /// that it reflects the state before this use. Infinite-use items are decremented too, but
        /// UsesRemaining still reports 1 for them.
        /// </summary>
        public void BeginUseThisItem()
        {
            if (this.bIsIdentified == false)
            {
                this.bDestroyMeIfUsedOrCanceledBecauseIWasJustIdentified = true;
            }

            dmGazetteer.IdentifyMe(this);
            this.iUsesRemaining--;
        }

        /// <summary>
        /// Books are always shown as identified and set their flag on each call. Other items
        /// refresh the flag from the gazetteer by name, then show the real name when identified or
        /// when no unidName exists, and unidName otherwise.
        /// </summary>
        public override string GetName()
        {
            if (this.itemType == "book")
            {
                this.bIsIdentified = true;
                return base.GetName();
            }

            dmGazetteer.CheckExistsInUIDescriptorTableAndIdentified(this.Name, ref this.bIsIdentified);

            if (this.bIsIdentified || string.IsNullOrEmpty(this.unidName))
            {
                return base.GetName();
            }
            return this.unidName;
        }

        /// <summary>
        /// Each flag is looked up only while it is false, so once true it stays true. Unidentified
        /// scrolls and potions get a fixed teaser, and other unidentified types get a generic one.
        /// </summary>
        public override string GetFlavorText()
        {
            if (this.bIsIdentified == false)
                this.bIsIdentified = dmGazetteer.AmIIdentifiedYet(this.Name);

            if (this.bHasBeenSpiderSensed == false)
                this.bHasBeenSpiderSensed = dmGazetteer.AmISpideySensedYet(this.Name);

            if (this.bIsIdentified)
                return base.GetFlavorText();

            if (this.itemType == "scroll")
                return "Arcane symbols, strange scribblings, you should probably just go ahead and read it. Out loud.";
            if(this.itemType == "potion")
                   return"The power of the liquid contained here is a mystery!";

            return "What does it do?!";
        }

        /// <summary>
        /// bUseStringColoring is not used. The name and text come from GetName and GetFlavorText,
        /// which also refresh identification.
        /// </summary>
        public override void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true)
        {
            strName = this.GetName();
            strDescription = this.GetFlavorText();
        }

        /// <summary>
        /// Fills the info panel's type and text fields and returns how many wrapped lines the text
        /// needs beyond 3. strBigNumber and comparisonItem are left untouched.
        /// </summary>
        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = this.itemType;
            // Capitalises the first letter, e.g. 'potion' becomes 'Potion'.
            strType = strType.ToUpperInvariant()[0] + strType.Substring(1);

            dmGame theGame = dmUtilities.theGame;

            if (this.itemType == "book")
            {
                string bookComment = "^1Mastery Book appears broken, how'd you do that? Please send feedback, ty! -Rowan^7";
                // A book with no mastery keeps the fallback text and writes it to the game log. A
                // named mastery that isn't found in the game data also keeps the fallback text,
                // but logs nothing.
                if (strMasteryToImprove == null)
                {
                    dmUtilities.theGame.AddStringToLog(bookComment, null, false);
                }
                else if (strMasteryToImprove == "any")
                {
                    bookComment = "Consume this book to gain ^l1 unspent mastery point^7.";
                }
                else
                {
                    dmMastery mastery = (dmMastery)theGame.GetGameSystemDataArchetype(strMasteryToImprove);
                    if (mastery != null)
                    {
                        bookComment = "Consume this book to gain 1 point in ^3" + mastery.strMasteryName + "^7";
                    }
                }

                // When the bookworm bit is set in enabledClassFeatures, this text replaces every
                // book text chosen above.
                if (theGame.dungeonMans != null && ((theGame.dungeonMans.enabledClassFeatures & (ulong)ClassFeatures.bookworm) != 0))
                    bookComment = "Eating this delicious book will restore your health and resources.";
                
                strData = bookComment;
            }
            else
            {
                // Non-books show their description only once identified. An unidentified item
                // shows the danger warning only when it is both dangerous and has been sensed.
                if (this.bIsIdentified == true)
                {
                    strData = this.GetDescription();
                }
                else
                {
                    if (this.bDangerousItem == true && bHasBeenSpiderSensed == true)
                    {
                        strData = "Your Dungeon Sense gives you the feeling that this item is ^3powerful and dangerous^7, be careful!";
                    }
                    else
                    {
                        strData = "What does it do?!";
                    }
                }
            }

            // Only GetDescription can leave this null at this point.
            if (strData == null)
            {
                strData = "No description? What ^1unknowable buggy item^7 is this?";
            }

            // Wraps the text at width 160 and counts the lines. The first 3 lines fit in the
            // panel, so 5 lines return 2, and 3 or fewer return 0.
            int linesUsed = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData, new Vector2(0f, 0f), 160, true);
            if (linesUsed <= 3)
            {
                return 0;
            }

            return (linesUsed - 3);
        }

        /// <summary>
        /// Spawns a new status effect from the archetype name. For items with unleashed healing, it
        /// sets the per-turn healing from iUnleashedRank before the effect is added, with the
        /// victim passed as both target and source.
        /// </summary>
        public void AddUnleashedStatusEffectToCreature(string strStatusEffectArc, dmCreature victim)
        {
            dmStatusEffect statusEffect = dmUtilities.theGame.SpawnStatusEffectFromArchetype(strStatusEffectArc);

            if (this.bUseUnleashedHealing == true)
            {
                statusEffect.strHealingPerTurn = dmFiniteDungeon.GetHealthPerTurnForGloriousHealingPotionAtRank(this.iUnleashedRank);
            }

            victim.AddNewStatusEffect(statusEffect, victim);
        }

        /// <summary>
        /// Adds at most one line, the sub-description, and returns how many lines it wrote: 0 while
        /// unidentified or when there is none, otherwise 1.
        /// </summary>
        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            string strSubDescription = this.GetSubDescription();
            if (bIsIdentified == false || String.IsNullOrEmpty(strSubDescription) == true)
                return 0;

            int oldStart = index;
            strData[index++] = strSubDescription;
            return (index - oldStart);
        }

        /// <summary>
        /// Configures a use-on-item power from the stored tags. The optional 'type' tag sets which
        /// item types it targets, and 'func_check_is_valid' names a method used as the inventory
        /// filter. 'message' and 'sortscript' are copied into the power.
        /// </summary>
        public void UpdateDynamicSettingsForUseOnItem(dmSpecialPower updatePower)
        {
            dmGame theGame = dmUtilities.theGame;

            string stringValue = null;
            dictStoredItemTags.TryGetValue("type", out stringValue);
            if (!String.IsNullOrEmpty(stringValue))
            {
                updatePower.SetItemTypesPowerShouldTargetString(stringValue);
            }
            // Cleared first so a filter left from an earlier item doesn't apply when this item has
            // none.
            theGame.funcCheckItemValidityForAddToInventoryList = null;
            if (dictStoredItemTags.TryGetValue("func_check_is_valid", out stringValue))
            {
                // The tag must name a public dmItem method that binds to Func<dmItem, bool>; if
                // GetMethod finds none it returns null, and CreateDelegate then throws.
                var methodInfo = typeof(dmItem).GetMethod(stringValue);
                theGame.funcCheckItemValidityForAddToInventoryList = (Func<dmItem, bool>)Delegate.CreateDelegate(typeof(Func<dmItem, bool>), methodInfo);
            }

            // TryGetValue writes null into the field when the tag is missing, so an absent message
            // or sortscript clears any earlier value.
            dictStoredItemTags.TryGetValue("message", out updatePower.strActiveEffectInfo);
            dictStoredItemTags.TryGetValue("sortscript", out updatePower.strScriptSortInventoryListForOnUseItem);
        }


    }
}
