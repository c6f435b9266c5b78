/*
 * Keeps the armory's lasting state in static fields and runs its menus: metal per element tier,
 * the item vault and its capacity, gear upgrade ranks, hammer unlocks and learned blueprints.
 * AssignGame must run first, because ClearArmory allocates the arrays that LoadArmory fills in
 * place, and LoadArmory must read elements in exactly the order SaveArmory writes them.
 * HandleArmoryInput moves a cursor shared by all menus and sends Close and Enter to a handler
 * chosen by menuState; DrawArmoryMenu picks the panel from the same state. Melting takes three
 * steps: a Prepare method fills itemsToMelt and previews the yield, the confirm menu checks it,
 * and ExecuteMelt credits metal, removes the items and unlocks hammers for their modifiers.
 * Purchases share CanAffordUpgrade and RemoveResources, which count tiers from one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
namespace DungeonMans
{
    public static class dmArmory
    {
        public static List<HammerUnlockData> hammerUnlockList;          //new box hammer unlock system
        public static dmGame theGame;
        /// <summary>
        /// Indexed by element tier minus one, like currentMetal. Each melt adds half of the melted
        /// amount here, rounded down by integer division, while currentMetal receives the full
        /// amount.
        /// </summary>
        public static int[] stockpiledMetal;
        /// <summary>
        /// Spendable metal per tier, indexed by tier minus one. Purchases check it through
        /// CanAffordUpgrade and deduct from it through RemoveResources, which subtracts without
        /// clamping at zero.
        /// </summary>
        public static int[] currentMetal;
        /// <summary>
        /// Controls both where HandleArmoryInput sends Close and Enter and which panel
        /// DrawArmoryMenu draws.
        /// </summary>
        public static ArmoryMenuState menuState;
        /// <summary>
        /// One rank per ArmoryUpgradeItems value. A rank is the plus given to new gear of that
        /// kind, and the rank plus one is the metal tier its next upgrade costs.
        /// </summary>
        public static int[] upgradeRanks;
        /// <summary>
        /// One cursor shared by every armory menu, so its meaning depends on menuState; each Enter
        /// handler reads it as a row of its own menu.
        /// </summary>
        public static int iSelectedIdx;
        /// <summary>
        /// Used only in the blueprint menu: 0 is the blueprint list and 1 is the filter column.
        /// </summary>
        public static int iColumnIdx;
        /// <summary>
        /// Index into sortFilters. Because sortFilters is built in bit order, 1 &lt;&lt;
        /// filterSelectedIdx is the matching flag value.
        /// </summary>
        public static int filterSelectedIdx;
        /// <summary>
        /// Upper bound that HandleArmoryInput uses to clamp iSelectedIdx; this class only reads it.
        /// </summary>
        public static int iMenuChoicesCount;
        /// <summary>
        /// Metal per tier that the pending melt would yield. CalculateMeltValue rebuilds it from
        /// itemsToMelt, and HandleEnter_ConfirmMelt sums it to refuse a melt that yields nothing.
        /// </summary>
        public static int[] iPotentialMeltValue;
        /// <summary>
        /// Per-tier change shown after a melt or purchase. RemoveResources and AddResources zero
        /// every tier except the one they change.
        /// </summary>
        public static int[] iMeltDelta;
        /// <summary>
        /// DrawArmoryMenu adds frame time to this while bShowMeltDelta is set and hides the delta
        /// once it passes 3.0; every resource change resets it to zero.
        /// </summary>
        public static float fDeltaTimer;
        public static bool bShowMeltDelta;
        private static List<dmItem> itemsToMelt;                        // A copy of the item pointers chosen for sale during determination of Potential Melt
        public static List<dmItem> storedItems;                         // Items held in the hero's "character stash"
        public static int iHighestTierEverDiscovered = 1;               // Is set during melts and game load.

        /// <summary>
        /// Set to 0.2 when a craft, hammer purchase or vault purchase fails, and cleared to 0 when
        /// the cursor moves.
        /// </summary>
        public static float fFailShake;

        /// <summary>
        /// Items kept in the armory vault. Its count is compared with iNumArmoryStorageSlots to
        /// decide whether the vault is full, and it is saved and loaded as the last item section
        /// before blueprints.
        /// </summary>
        public static List<dmItem> wargearStorage;
        public static int iArmoryStorageRank = 1;                       // Was armory_upgrade_storage
        /// <summary>
        /// Vault capacity. ClearArmory sets it to one rank's worth of slots, each vault upgrade
        /// adds kStorageSlotsPerRank, and LoadArmory raises it to at least rank times that amount.
        /// </summary>
        public static int iNumArmoryStorageSlots = 0;
        private static int kStorageSlotsPerRank = 3;
        /// <summary>
        /// Created when the vault take or place screen opens so those screens can run as a shop,
        /// and set back to null when they close or the armory closes.
        /// </summary>
        public static dmWargearShopkeeper phantomShopkeeper;

        /// <summary>
        /// Rows per column in the hammer purchase grid; Left and Right move the cursor by this many
        /// entries.
        /// </summary>
        public static int iUpgradeHammerItemsPerColumn = 15;

        private static List<dmBlueprintData> learnedBlueprints;
        private static List<dmBlueprintData> filteredBlueprints;        // Sorted subset of learnedBlueprints.
        /// <summary>
        /// Set when Enter picks a row in the blueprint list; the craft menu crafts from this
        /// blueprint.
        /// </summary>
        public static dmBlueprintData        selectedBlueprint;

        /// <summary>
        /// Index of the first blueprint row drawn; the input code moves it so the cursor stays
        /// inside a window of numBlueprintsToShow rows.
        /// </summary>
        public static int iDrawBlueprintListFirstItem = 0;
        public static int numBlueprintsToShow = 14;
        /// <summary>
        /// Holds one bit at a time, because ToggleBlueprintSortFlag assigns a single flag rather
        /// than combining flags; the _All value makes filtering keep every blueprint.
        /// </summary>
        public static int blueprintFilterFlags = (int)ArmorBlueprintFilterFlags._All;

        /// <summary>
        /// Set whenever learnedBlueprints or the filter changes; GetFilteredBlueprints rebuilds its
        /// list only while this is true. It starts true so the first call builds the list.
        /// </summary>
        private static bool                       bFilterDirty = true;
        /// <summary>
        /// Memo for DoesPlayerHaveVaultEligibleGear. DirtyHeroVaultCache and CloseArmory clear it,
        /// so the inventory is scanned at most once between clears.
        /// </summary>
        private static bool                       bHaveCheckedPlayerForVaultGear;
        private static bool                       bPlayerHasVaultGear;

        public static List<ArmorBlueprintFilterFlags> sortFilters;
        public static Dictionary<ArmorBlueprintFilterFlags, String> filterToFriendlyNameDictionary;
        /// <summary>
        /// Each value is one bit, and its bit position equals its index in sortFilters;
        /// ToggleBlueprintSortFlag depends on that match.
        /// </summary>
        public enum ArmorBlueprintFilterFlags
        {
            _All          = (1 << 0),
            _1H           = (1 << 1),
            _2H           = (1 << 2),
            _Staff        = (1 << 3),
            _Bow          = (1 << 4),
            _Polearm      = (1 << 5)
        };
        /// <summary>
        /// Indexes upgradeRanks. MAX sets that array's size and bounds the save and load loops, so
        /// adding a value changes how many upgrade elements SaveArmory writes and LoadArmory reads.
        /// </summary>
        public enum ArmoryUpgradeItems
        {
            starting_weapon = 0,
            starting_light_armor = 1,
            starting_med_armor = 2,
            starting_heavy_armor = 3,
            armory_storage = 4,
            MAX = 5
        }

        /// <summary>
        /// Close and Enter both do nothing in post_melt. storage_place_item and storage_take_item
        /// respond only to Close.
        /// </summary>
        public enum ArmoryMenuState
        {
            none = 0,
            main,
            choose_melt,
            confirm_melt,
            post_melt,
            upgrade_gear_main_menu,
            purchase_hammer_menu,
            storage_main_menu,
            storage_place_item,
            storage_take_item,
            storage_upgrade_storage,
            select_blueprint,
            craft_item_mode
        };

        public static void AssignGame(dmGame _theGame)
        {
            // The game reference is stored before ClearArmory runs, because every later method
            // reaches the hero, renderer and input through it.
            theGame = _theGame;
            ClearArmory();
        }

        /// <summary>
        /// Resets the persistent armory values to a fresh profile: empty metal, ranks, vault,
        /// hammer list and blueprints, and a rebuilt filter list. It does not change storedItems or
        /// iHighestTierEverDiscovered.
        /// </summary>
        public static void ClearArmory()
        {
            currentMetal = new int[(int)dmUtilities.ElementTier.MAX];
            stockpiledMetal = new int[(int)dmUtilities.ElementTier.MAX];
            iMeltDelta = new int[(int)dmUtilities.ElementTier.MAX];
            upgradeRanks = new int[(int)ArmoryUpgradeItems.MAX];
            wargearStorage = new List<dmItem>();
            iArmoryStorageRank = 1;
            // A fresh vault is rank 1 with one rank's worth of slots, which is 3.
            iNumArmoryStorageSlots = kStorageSlotsPerRank;
            hammerUnlockList = new List<HammerUnlockData>();
            learnedBlueprints = new List<dmBlueprintData>();

            // The order must follow the enum's bit positions, because filter index i is applied as
            // 1 << i. Index 3 is _Staff (bit 3) even though the name dictionary below lists Bow
            // before Staff.
            sortFilters = new List<ArmorBlueprintFilterFlags>();
            sortFilters.Add(ArmorBlueprintFilterFlags._All);
            sortFilters.Add(ArmorBlueprintFilterFlags._1H);
            sortFilters.Add(ArmorBlueprintFilterFlags._2H);
            sortFilters.Add(ArmorBlueprintFilterFlags._Staff);
            sortFilters.Add(ArmorBlueprintFilterFlags._Bow);
            sortFilters.Add(ArmorBlueprintFilterFlags._Polearm);

            filterToFriendlyNameDictionary = new Dictionary<ArmorBlueprintFilterFlags, string>();
            filterToFriendlyNameDictionary[ArmorBlueprintFilterFlags._All]     = "Everything";
            filterToFriendlyNameDictionary[ArmorBlueprintFilterFlags._1H]      = "1H Sword/Axe/Hammer";
            filterToFriendlyNameDictionary[ArmorBlueprintFilterFlags._2H]      = "2H Sword/Axe/Hammer";
            filterToFriendlyNameDictionary[ArmorBlueprintFilterFlags._Bow]     = "Bow";
            filterToFriendlyNameDictionary[ArmorBlueprintFilterFlags._Staff]   = "Staff";
            filterToFriendlyNameDictionary[ArmorBlueprintFilterFlags._Polearm] = "Polearm";
        }

        public static bool IsWargearStorageFull()
        {
            // The vault is full once its count reaches capacity; >= also counts a vault that holds
            // more than its capacity as full.
            return wargearStorage.Count >= iNumArmoryStorageSlots;
        }

        /// <summary>
        /// Reads elements strictly in the order SaveArmory writes them. The parameterless
        /// ReadElementContent calls take whatever element comes next, whatever its name, so any
        /// change to the write order must be made here too. Sections added in later armory versions
        /// are read only when the saved version is high enough; for older saves the values set
        /// before each check remain.
        /// </summary>
        public static void LoadArmory(XmlReader r)
        {
            // Cleared first so a save older than version 2 ends with no hammer entries instead of
            // keeping the previous profile's list.
            hammerUnlockList = new List<HammerUnlockData>();
            theGame.Global_ArmoryVersionInSaveFile =
                (DungeonmansArmoryVersions)r.ReadElementContentAsInt();

            // Each tier is stored as a current and stockpile pair, matching the interleaved c and
            // s elements that SaveArmory writes.
            for (int i = 0; i < (int)dmUtilities.ElementTier.MAX; i++)
            {
                currentMetal[i] = r.ReadElementContentAsInt();
                stockpiledMetal[i] = r.ReadElementContentAsInt();
            }

            iArmoryStorageRank = r.ReadElementContentAsInt();
            iNumArmoryStorageSlots = r.ReadElementContentAsInt();
            int iStoreCount = r.ReadElementContentAsInt();

            storedItems = new List<dmItem>();
            // Each stash item is spawned from its saved archetype name, then reads its own state
            // from the elements that follow.
            for (int t = 0; t < iStoreCount; t++)
            {
                string archetypeOfItemHeadingForDisk = r.ReadElementContentAsString();
                dmItem newItemToLoad =
                    theGame.SpawnItemFromArchetype(archetypeOfItemHeadingForDisk, -1);
                newItemToLoad.ReadFromSaveGame(r, theGame);
                storedItems.Add(newItemToLoad);
            }

            // Allocated again so a version-0 save, which has no rank elements, loads with every
            // rank at zero.
            upgradeRanks = new int[(int)ArmoryUpgradeItems.MAX];

            if (theGame.Global_ArmoryVersionInSaveFile >=
                DungeonmansArmoryVersions.eArmoryVersion_1)
            {
                for (int i2 = 0; i2 < (int)ArmoryUpgradeItems.MAX; i2++)
                {
                    upgradeRanks[i2] = r.ReadElementContentAsInt();
                }

                iHighestTierEverDiscovered = r.ReadElementContentAsInt();
            }

            if (theGame.Global_ArmoryVersionInSaveFile >=
                DungeonmansArmoryVersions.eArmoryVersion_2)
            {
                int iHammerUnlocks = r.ReadElementContentAsInt();

                // Each hammer entry is six elements in a row, in the same order SaveArmory writes
                // them.
                for (int i2 = 0; i2 < iHammerUnlocks; i2++)
                {
                    HammerUnlockData hammerData = new HammerUnlockData();
                    hammerData.strArchetype = r.ReadElementContentAsString();
                    hammerData.strFriendlyName = r.ReadElementContentAsString();
                    hammerData.strDescription = r.ReadElementContentAsString();
                    hammerData.hammerType = (UpgradeHammerType)r.ReadElementContentAsInt();
                    hammerData.iTier = r.ReadElementContentAsInt();
                    hammerData.bUnlocked = r.ReadElementContentAsBoolean();

                    hammerUnlockList.Add(hammerData);
                }
                // Matches the saved entries against the current hammer table: entries whose
                // archetype is no longer in the table are dropped, new ones are added, and names,
                // descriptions, types and tiers are refreshed, while the saved bUnlocked flags
                // stay.
                BuildHammerUpgradeList();

                hammerUnlockList.Sort(dmUtilities.SortHammerUnlocksByFriendlyName);
            }

            if (theGame.Global_ArmoryVersionInSaveFile >=
                DungeonmansArmoryVersions.eArmoryVersion_3)
            {
                wargearStorage = new List<dmItem>();
                int wargearCount = r.ReadElementContentAsInt();
                for (int i5 = 0; i5 < wargearCount; i5++)
                {
                    String archetypeOfItemHeadingForDisk = r.ReadElementContentAsString();
                    dmItem itemToLoad =
                        theGame.SpawnItemFromArchetype(archetypeOfItemHeadingForDisk, -1);
                    itemToLoad.ReadFromSaveGame(r, theGame);
                    // Vault items also get PostLoadCleanup once their saved state has been read.
                    itemToLoad.PostLoadCleanup(theGame);

                    wargearStorage.Add(itemToLoad);
                }
            }

            if (theGame.Global_ArmoryVersionInSaveFile >=
                DungeonmansArmoryVersions.eArmoryVersion_4)
            {
                int numBlueprints = r.ReadElementContentAsInt();
                // Each blueprint reads its own elements; the count read just before decides how
                // many are read.
                learnedBlueprints = new List<dmBlueprintData>();
                for (int i6 = 0; i6 < numBlueprints; i6++)
                {
                    dmBlueprintData bd = new dmBlueprintData();
                    bd.ReadFromSaveGame(r);
                    learnedBlueprints.Add(bd);
                }
            }

            // Capacity is never below three slots per rank. For example, rank 3 with a saved
            // capacity of 6 loads as 9.
            iNumArmoryStorageSlots = Math.Max(iNumArmoryStorageSlots,
                                              kStorageSlotsPerRank * iArmoryStorageRank);
        }

        /// <summary>
        /// Writes every section every time, tagged with the current ArmoryVersion, so each save
        /// passes through all the version branches in LoadArmory. The element names make the file
        /// readable; LoadArmory depends only on their order.
        /// </summary>
        public static void SaveArmory(EvlatroWriter_XML writer)
        {
            writer.WriteElementString("armoryversion", ((int)theGame.ArmoryVersion).ToString());

            for (int i = 0; i < (int)dmUtilities.ElementTier.MAX; i++)
            {
                writer.WriteElementString("c" + (i + 1), currentMetal[i].ToString());
                writer.WriteElementString("s" + (i + 1), stockpiledMetal[i].ToString());
            }

            writer.WriteElementString("storage", iArmoryStorageRank.ToString());
            writer.WriteElementString("storage_max", iNumArmoryStorageSlots.ToString());

            // A null stash is saved as zero items so the count loop in LoadArmory still lines up
            // with the elements that follow.
            if (storedItems != null)
            {
                writer.WriteElementString("storage_count", storedItems.Count.ToString());
                for (int i2 = 0; i2 < storedItems.Count; i2++)
                {
                    writer.WriteElementString("arc_" + i2, storedItems[i2].ArchetypeName);
                    storedItems[i2].WriteToSaveGame(writer);
                }
            }
            else
            {
                writer.WriteElementString("storage_count", "0");
            }

            for (int i3 = 0; i3 < (int)ArmoryUpgradeItems.MAX; i3++)
            {
                writer.WriteElementString("upgrade_" + i3, upgradeRanks[i3].ToString());
            }

            writer.WriteElementString("highest", iHighestTierEverDiscovered.ToString());

            // Makes sure the hamnum count element is always written, because LoadArmory reads it
            // from version 2 onward.
            if (hammerUnlockList == null)
            {
                hammerUnlockList = new List<HammerUnlockData>();
            }
            writer.WriteElementString("hamnum", hammerUnlockList.Count.ToString());
            for (int i4 = 0; i4 < hammerUnlockList.Count; i4++)
            {
                writer.WriteElementString("arc", hammerUnlockList[i4].strArchetype);
                writer.WriteElementString("f", hammerUnlockList[i4].strFriendlyName);
                writer.WriteElementString("d", hammerUnlockList[i4].strDescription);
                writer.WriteElementString("htype", ((int)hammerUnlockList[i4].hammerType).ToString());
                writer.WriteElementString("tier", hammerUnlockList[i4].iTier.ToString());
                // Lower-cased because bool.ToString gives True or False, while
                // ReadElementContentAsBoolean in LoadArmory parses XML Schema booleans, whose
                // literals are lower case.
                writer.WriteElementString("unlocked", hammerUnlockList[i4].bUnlocked.ToString().ToLowerInvariant());
            }

            writer.WriteElementString("wargearcount", wargearStorage.Count.ToString());
            // Each vault item is written as its archetype name followed by the item's own data,
            // the pairing LoadArmory reads back.
            foreach (dmItem item in wargearStorage)
            {
                writer.WriteElementString("itemArchetype", item.ArchetypeName);
                item.WriteToSaveGame(writer);
            }

            // In most cases, an empty list should be fine.  We might as well save the
            // player's learned blueprints in their entirety here.  It means one less thing
            // we have to manage on a global level.
            writer.WriteElementString("blueprints", learnedBlueprints.Count.ToString());
            foreach (dmBlueprintData bd in learnedBlueprints)
            {
                bd?.WriteToSaveGame(writer);
            }
        }

        public static void DebugNukeHammerUpgradeList()
        {
            // Empties the hammer list without rebuilding it, so no hammer entries exist until
            // BuildHammerUpgradeList runs or a save is loaded.
            hammerUnlockList = new List<HammerUnlockData>();
        }

        public static void DebugUnlockAllArmoryHammer()
        {
            // Rebuilds every hammer from the table into an empty list, then marks all of them
            // unlocked.
            hammerUnlockList = new List<HammerUnlockData>();
            BuildHammerUpgradeList();
            foreach (HammerUnlockData hammerdata in hammerUnlockList)
            {
                hammerdata.bUnlocked = true;
            }
        }
        
        /// <summary>
        /// Keeps learnedBlueprints sorted by dmUtilities.SortBlueprints after each insert and marks
        /// the filtered view stale. Duplicate blueprints are not checked for.
        /// </summary>
        public static void AddBlueprintData(dmBlueprintData bd)
        {
            if (learnedBlueprints == null)
            {
                learnedBlueprints = new List<dmBlueprintData>();
            }
            learnedBlueprints.Add(bd);
            learnedBlueprints.Sort(dmUtilities.SortBlueprints);
            bFilterDirty = true;
        }

        /// <summary>
        /// Each table line has comma-separated fields: field 0 is a magic modifier archetype, field
        /// 1 a hammer type name and field 2 its tier. The first pass removes list entries whose
        /// archetype has no line; the second adds or refreshes one entry per line, matched by
        /// archetype, so existing entries keep their bUnlocked state. The list ends sorted by
        /// friendly name.
        /// </summary>
        public static void BuildHammerUpgradeList()
        {
            string[] lines = dmUtilities.GetTableIfExists("armory_hammer_table").GetAllEntriesAsArray();

            foreach (HammerUnlockData hammerData in hammerUnlockList)
            {
                String archetype = hammerData.strArchetype;
                
                bool bFoundInArmoryList = false;
                foreach (String line in lines)
                {
                    String[] strings = line.Split(',');
                    // Only the first field is compared; a match on any line keeps the entry.
                    if (strings[0] == archetype)
                    {
                        bFoundInArmoryList = true;
                        break;
                    }
                }
                if(bFoundInArmoryList == false)
                {
                    hammerData.bRemoveThisBecauseWeRetiredTheHammer = true;
                }
            }
            // Removal waits until this RemoveAll, because the foreach above cannot change the list
            // it iterates over.
            hammerUnlockList.RemoveAll(h => h.bRemoveThisBecauseWeRetiredTheHammer == true);

            //add new hammers to the list now
            foreach (string line in lines)
            {
                String[] strings = line.Split(',');
                dmMagicModifier mm = theGame.GetMagicModifierInfo(strings[0]);



                bool bAlreadyAdded = true; //if it's not on the list we'll add it to the list at the end of the loop
                // Lines whose archetype already has an entry update it in place; only archetypes
                // not yet listed get a new entry.
                HammerUnlockData hud = GetHammerUnlockDataForModifierArchetype(strings[0]);
                if (hud == null)
                {
                    hud = new HammerUnlockData();
                    bAlreadyAdded = false;
                }

                // The tier in field 2 is parsed onto the modifier object and then copied into
                // hud.iTier below.
                mm.iHammerTier = dmUtilities.GetIntValue(strings[2]);


                hud.strArchetype = strings[0];
                // The friendly name starts as mm.Name; GetNameAndDescription may then replace both
                // the name and the description.
                hud.strFriendlyName = mm.Name;

                mm.GetNameAndDescription(ref hud.strFriendlyName, ref hud.strDescription, true);
                // Modifier lines are gathered into a 24-slot buffer. If there are any, they
                // replace the description, joined by the ^n separator: lines A and B give A^nB.
                // With none, the description from GetNameAndDescription stays.
                string[] texts = new string[24];
                int iTextCount = 0;
                mm.GetModifierStrings(ref texts, ref iTextCount);
                for (int t = 0; t < iTextCount; t++)
                {
                    if (t == 0)
                    {
                        hud.strDescription = texts[t];
                    }
                    else
                    {
                        hud.strDescription = hud.strDescription + "^n" + texts[t];
                    }
                }

                // Field 1 is lower-cased before parsing, so it must match an UpgradeHammerType
                // name written in lower case; Enum.Parse throws on any other text.
                hud.hammerType = (UpgradeHammerType)Enum.Parse(typeof(UpgradeHammerType),
                                                               strings[1].ToLowerInvariant());
                hud.iTier = mm.iHammerTier;

                if (!bAlreadyAdded)
                {
                    hammerUnlockList.Add(hud);
                }
            }
            hammerUnlockList.Sort(dmUtilities.SortHammerUnlocksByFriendlyName);
        }

        /// <summary>
        /// Linear search by archetype; returns the first match, or null when no entry has that
        /// archetype.
        /// </summary>
        public static HammerUnlockData GetHammerUnlockDataForModifierArchetype(string strArc)
        {
            foreach (HammerUnlockData hud in hammerUnlockList)
            {
                if (hud.strArchetype == strArc)
                {
                    return hud;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only the first time a modifier that is in the hammer list gets unlocked.
        /// Modifiers not in the list, and ones already unlocked, return false and change nothing.
        /// </summary>
        public static bool UnlockMagicModifierForArmory(dmMagicModifier mm)
        {
            // First, check that it's a valid upgrade and that it is not already
            // on the list to be placed in the box.
            HammerUnlockData hud = GetHammerUnlockDataForModifierArchetype(mm.ArchetypeName);
            if (hud == null)
            {
                return false;
            }
            if (hud.bUnlocked == true)
            {
                return false;
            }

            // Second, unlock the hammer so it can actually be bought.
            hud.bUnlocked = true;

            // Third and finally... notify the caller that this upgrade had not been
            // unlocked yet.
            return true;
        }

        public static bool PurchaseUpgradeHammer(int idx)
        {
            return CheckOrPurchaseUpgradeHammer(idx, true);
        }

        public static bool CanPurchaseUpgradeHammer(int idx)
        {
            return CheckOrPurchaseUpgradeHammer(idx, false);
        }

        /// <summary>
        /// Shared by the check and the purchase so both use the same price. The cost is 200 + 50 ×
        /// tier in metal of that tier, with tiers below 1 treated as 1: a tier-3 hammer costs 350
        /// tier-3 metal, and a tier-0 hammer costs 250 tier-1 metal. idx must be a valid index into
        /// hammerUnlockList.
        /// </summary>
        private static bool CheckOrPurchaseUpgradeHammer(int idx, bool bMakePurchase)
        {
            HammerUnlockData hud = hammerUnlockList[idx];
            if (!hud.bUnlocked)
            {
                return false;
            }
            int iElementTier = hud.iTier;
            if (iElementTier < 1)
            {
                iElementTier = 1;
            }
            int iCost = 200 + (iElementTier * 50);
            bool bCanAfford = CanAffordUpgrade(iCost, iElementTier);

            // In check mode the result is just whether the player can pay; in purchase mode the
            // method stops here only when the player cannot pay.
            if (!bMakePurchase || !bCanAfford)
            {
                return bCanAfford;
            }
            // Metal is taken first; then the hammer is generated and placed in the hero's
            // inventory.
            RemoveResources(iCost, iElementTier);
            dmItem hammer = dmUtilities.GenerateSpecificUpgradeHammer(hud);
            theGame.dungeonMans.AddItemToInventoryList(hammer);
            return true;
        }


        public static dmItem GenerateHammerAtRandom()
        {
            // Takes RandomInt modulo the list size to pick an entry, whether or not it is
            // unlocked; an empty list throws DivideByZeroException.
            HammerUnlockData hud = hammerUnlockList[dmUtilities.RandomInt() % hammerUnlockList.Count];
            return dmUtilities.GenerateSpecificUpgradeHammer(hud);
        }

        /// <summary>
        /// Checks all three requirements without stopping at the first failure: an unenchanted item
        /// of the base archetype, one hammer of each listed type, and every non-zero metal
        /// requirement. metalRequired[i] is an amount of tier i + 1 metal.
        /// </summary>
        public static bool CanAffordToCraftItemFromBlueprint(dmBlueprintData bpd)
        {
            bool bYouCanAffordThis = true;
            dmHero hero = theGame.dungeonMans;
            
            //can we afford the gear?
            dmItem gearNeeded = hero.GetUnenchantedItemInInventoryOfThisArchetype(bpd.strBaseGearRequired);
            if (gearNeeded == null)
            {
                bYouCanAffordThis = false;
            }
            
            //can we afford the hammers?
            foreach(String s in bpd.hammerUpgradesRequired)
            {
                if (!hero.HasHammerOfType(s))
                {
                    bYouCanAffordThis = false;
                }
            }

            //check metals
            for (int i = 0; i < (int)dmUtilities.ElementTier.MAX; i++)
            {
                if(bpd.metalRequired[i] == 0)
                {
                    continue;
                }
                if(!CanAffordUpgrade(bpd.metalRequired[i], i + 1))
                {
                    bYouCanAffordThis = false;
                }
            }


            return bYouCanAffordThis;
        }

        /// <summary>
        /// Consumes the same requirements that CanAffordToCraftItemFromBlueprint checks, in the
        /// same order: base gear, then hammers, then metal. It does no checks of its own, so
        /// callers check first.
        /// </summary>
        public static void PayForBlueprint(dmBlueprintData bpd)
        {
            dmHero hero = theGame.dungeonMans;

            //pay for the gear
            dmItem gearToScrap = hero.GetUnenchantedItemInInventoryOfThisArchetype(bpd.strBaseGearRequired);
            hero.RemoveItemFromInventory(gearToScrap, true);


            //pay for the hammers
            foreach (String s in bpd.hammerUpgradesRequired)
            {
                hero.RemoveHammerFromInventory(s, true);
            }


            //pay for the metal
            for (int i = 0; i < (int)dmUtilities.ElementTier.MAX; i++)
            {
                if (bpd.metalRequired[i] == 0)
                {
                    continue;
                }

                RemoveResources(bpd.metalRequired[i], i + 1);
            }
        }

        /// <summary>
        /// Pays first, then spawns a new item of the base archetype rather than reusing the
        /// scrapped one. It adds the blueprint's enchantments, rolls for a bonus, makes the item
        /// legendary under the blueprint's name and tosses it onto a tile near the hero. The force
        /// flag skips the affordability check but still calls PayForBlueprint. Returns false for a
        /// null blueprint or when the hero cannot pay.
        /// </summary>
        public static bool CraftItemFromBlueprint(dmBlueprintData bpd, bool bForceCraftSuccessEvenWithoutResources = false)
        {
            if (bpd == null)
            {
                return false;
            }
            
            if (bForceCraftSuccessEvenWithoutResources || CanAffordToCraftItemFromBlueprint(bpd))
            {
                PayForBlueprint(bpd);
            }
            else
            {
                return false;
            }

            dmItem craftedItem = theGame.SpawnItemFromArchetype(bpd.strBaseGearRequired, -1);
            //enchantments at this step
            foreach(String s in bpd.enchantmentsToPlaceOnCraftedItem)
            {
                craftedItem.AddEnchantment(s);
            }

            int bonusToParlay = bpd.iBaseItemBonus;

            //Let's add the library bonus to blacksmithing crafting, skill-check style
            int chanceToCraftAtPerfectShape = dmUtilities.RollDice("1d100");
            int libraryBonus = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY);

            if (chanceToCraftAtPerfectShape < libraryBonus)
            {
                craftedItem.AddEnchantment("mm_armory_crit_01");
                theGame.AddStringToLog("^lThe Blacksmith really outdid himself on this one!^7", null, false);
                bonusToParlay += 1;
            }

            // The plus is set first, then StepUpDamageOrArmor gets the plus minus 3. A base bonus
            // of 3 steps by 0, while a crit on that blueprint gives plus 4 and one step.
            craftedItem.iMagicPlusToItem = bonusToParlay;
            craftedItem.bIsIdentified = true;
            craftedItem.MakeLegendary(bpd.strNameOfCraftedItem);
            craftedItem.StepUpDamageOrArmor(bonusToParlay - 3);


            if (craftedItem != null)
            {
                LocValue tile = theGame.dungeonMans.Location;
                WorldTile worldAroundDude = dmUtilities.GetSuitableNearbyTileForLootToss(tile);
                dmUtilities.TossLoot(tile, worldAroundDude.Location, craftedItem, false);
            }


            return true;
        }

        /// <summary>
        /// GetCostToUpgradeVaultStorage returns a zero-based tier, so one is added before the
        /// check: at rank 1 the next upgrade needs 100 tier-1 metal.
        /// </summary>
        public static bool CanUpgradeVaultStorage()
        {
            int iCost = 0;
            int iCostTier = 0;
            GetCostToUpgradeVaultStorage(ref iCost, ref iCostTier);

            return CanAffordUpgrade(iCost, iCostTier + 1);
        }

        public static bool PurchaseVaultUpgrade()
        {
            int iCost = 0;
            int iCostTier = 0;
            GetCostToUpgradeVaultStorage(ref iCost, ref iCostTier);

            // The same check as CanUpgradeVaultStorage is repeated here, so the purchase can be
            // called directly without checking first.
            if (!CanAffordUpgrade(iCost, iCostTier + 1))
            {
                return false;
            }
            RemoveResources(iCost, iCostTier + 1);


            // Rank and capacity rise together by three slots per rank, which is the relation
            // LoadArmory enforces as a minimum.
            iArmoryStorageRank++;
            iNumArmoryStorageSlots += kStorageSlotsPerRank;

            return true;
        }

        /// <summary>
        /// Price table keyed by the current rank. iCostTier is zero-based, unlike the one-based
        /// tiers CanAffordUpgrade expects, and ranks 10 and above all cost 1000 of tier index 4.
        /// </summary>
        public static void GetCostToUpgradeVaultStorage(ref int iCostQuantity, ref int iCostTier)
        {
            switch (iArmoryStorageRank)
            {
                case 0:
                    iCostQuantity = 50;
                    iCostTier = 0;
                    break;
                case 1:
                    iCostQuantity = 100;
                    iCostTier = 0;
                    break;
                case 2:
                    iCostQuantity = 60;
                    iCostTier = 1;
                    break;
                case 3:
                    iCostQuantity = 125;
                    iCostTier = 1;
                    break;
                case 4:
                    iCostQuantity = 75;
                    iCostTier = 2;
                    break;
                case 5:
                    iCostQuantity = 150;
                    iCostTier = 2;
                    break;
                case 6:
                    iCostQuantity = 100;
                    iCostTier = 3;
                    break;
                case 7:
                    iCostQuantity = 250;
                    iCostTier = 3;
                    break;
                case 8:
                    iCostQuantity = 500;
                    iCostTier = 4;
                    break;
                case 9:
                    iCostQuantity = 750;
                    iCostTier = 4;
                    break;
                default:
                    iCostQuantity = 1000;
                    iCostTier = 4;
                    break;
            }
        }

        public static void DirtyHeroVaultCache()
        {
            // The next DoesPlayerHaveVaultEligibleGear call scans the inventory again.
            bHaveCheckedPlayerForVaultGear = false;
        }

        /// <summary>
        /// Scans the hero's inventory once and keeps the answer until DirtyHeroVaultCache or
        /// CloseArmory clears it. The scan stops at the first item that CanBeStoredAsWargear
        /// accepts.
        /// </summary>
        public static bool DoesPlayerHaveVaultEligibleGear()
        {
            if (bHaveCheckedPlayerForVaultGear)
            {
                return bPlayerHasVaultGear;
            }

            bHaveCheckedPlayerForVaultGear = true;
            bPlayerHasVaultGear = false;
            IList<dmItem> theInventory = theGame.dungeonMans.GetInventoryList();
            foreach (dmItem item in theInventory)
            {
                if (item.CanBeStoredAsWargear())
                {
                    bPlayerHasVaultGear = true;
                    return true;
                }
            }

            return bPlayerHasVaultGear;
        }

        /// <summary>
        /// Rebuilt from zero on every call. Items outside tiers 1 to MAX are skipped. A plain found
        /// item yields 2 and a magic found item (plus above zero, or any modifier) 2 + 6 = 8, while
        /// a plain store-bought item yields 0 and a magic one 1, each added to the item's own tier.
        /// For example, a magic tier-2 found sword plus a plain tier-2 store-bought axe give
        /// iPotentialMeltValue[1] = 8.
        /// </summary>
        private static void CalculateMeltValue()
        {
            iPotentialMeltValue = new int[(int)dmUtilities.ElementTier.MAX];
            foreach (dmItem item in itemsToMelt)
            {
                if (item.GetItemTier() <= 0 || item.GetItemTier() > (int)dmUtilities.ElementTier.MAX)
                {
                    continue;
                }

                int iMetalToAdd = 2;
                if (item.bStorebought)
                {
                    iMetalToAdd = 0;
                }
                if (item.iMagicPlusToItem > 0 || (item.magicModifiers != null && item.magicModifiers.Count > 0))
                {
                    if (item.bStorebought)
                    {
                        iMetalToAdd = 1;
                    }
                    else
                    {
                        iMetalToAdd += 6;
                    }
                }

                iPotentialMeltValue[item.GetItemTier() - 1] += iMetalToAdd;
            }
        }

        /// <summary>
        /// The tier is one-based. The delta display is reset so that only this tier shows, as a
        /// negative amount.
        /// </summary>
        private static void RemoveResources(int iQuantity, int iTier)
        {
            for (int i = 0; i < (int) dmUtilities.ElementTier.MAX; i++)
            {
                iMeltDelta[i] = 0;
            }

            currentMetal[iTier - 1] -= iQuantity;
            iMeltDelta[iTier - 1] = -iQuantity;
            bShowMeltDelta = true;
            fDeltaTimer = 0.0f;
        }

        /// <summary>
        /// Works like RemoveResources in the other direction: adds to one one-based tier and shows
        /// a positive delta for that tier alone.
        /// </summary>
        private static void AddResources(int iQuantity, int iTier)
        {
            for (int i = 0; i < (int) dmUtilities.ElementTier.MAX; i++)
            {
                iMeltDelta[i] = 0;
            }

            currentMetal[iTier - 1] += iQuantity;
            iMeltDelta[iTier - 1] = iQuantity;
            bShowMeltDelta = true;
            fDeltaTimer = 0.0f;
        }

        /// <summary>
        /// Each tier's preview goes in full to currentMetal and half, rounded down, to
        /// stockpiledMetal: a preview of 9 adds 9 and 4. Any tier that produced metal raises
        /// iHighestTierEverDiscovered if needed. The melted items then leave the inventory, and
        /// each modifier on a melted equippable is passed to UnlockMagicModifierForArmory, so
        /// melting magic gear unlocks the matching hammers.
        /// </summary>
        private static void ExecuteMelt()
        {
            for (int i = 0; i < (int)dmUtilities.ElementTier.MAX; i++)
            {
                currentMetal[i] += iPotentialMeltValue[i];
                stockpiledMetal[i] += (iPotentialMeltValue[i] / 2);
                // Unlike AddResources and RemoveResources, a melt shows the change for every tier
                // at once.
                iMeltDelta[i] = iPotentialMeltValue[i];
                if(iPotentialMeltValue[i] > 0 && 
                   iHighestTierEverDiscovered < i + 1)
                {
                    iHighestTierEverDiscovered = i + 1;
                }
            }

            bShowMeltDelta = true;
            fDeltaTimer = 0.0f;



            dmHero hero = theGame.dungeonMans;
            foreach (dmItem item in itemsToMelt)
            {
                hero.RemoveItemFromInventory(item, true);
                if(item is dmEquippable)
                {
                    foreach(dmMagicModifier mm in (item as dmEquippable).magicModifiers)
                    {
                        UnlockMagicModifierForArmory(mm);
                    }
                }
            }
            // Emptied so a later cancel or new preview starts from an empty list.
            itemsToMelt.Clear();
        }

        /// <summary>
        /// Every Prepare variant follows the same steps: the game fills playerBulkSaleList with
        /// item ids by its own rule, the ids are looked up into itemsToMelt, the shared sale list
        /// is emptied for its other users, and the yield is previewed. Only the fill call differs
        /// between variants.
        /// </summary>
        public static void PrepareMeltUnlockedTrash()
        {
            itemsToMelt = new List<dmItem>();
            theGame.FillPlayerSaleListWithVendorTrashArmsAndArmor();
            foreach (int id in theGame.playerBulkSaleList)
            {
                itemsToMelt.Add(theGame.dungeonMans.GetItemByID(id));
            }
            theGame.playerBulkSaleList.Clear();
            CalculateMeltValue();
        }

        /// <summary>
        /// Fills by the game's rule for items the hero cannot psychotoss.
        /// </summary>
        public static void PrepareMeltUnlockedCantBePsychotossed()
        {
            itemsToMelt = new List<dmItem>();
            theGame.FillPlayerSaleListWithItemsICantPyschotoss();
            foreach (int id in theGame.playerBulkSaleList)
            {
                itemsToMelt.Add(theGame.dungeonMans.GetItemByID(id));
            }
            theGame.playerBulkSaleList.Clear();
            CalculateMeltValue();
        }

        /// <summary>
        /// Fills with everything except equipped and locked items.
        /// </summary>
        public static void PrepareMeltUnlockedAny()
        {
            itemsToMelt = new List<dmItem>();
            theGame.FillPlayerSaleListWithEverythingButEquippedAndLocked();
            foreach (int id in theGame.playerBulkSaleList)
            {
                itemsToMelt.Add(theGame.dungeonMans.GetItemByID(id));
            }
            theGame.playerBulkSaleList.Clear();
            CalculateMeltValue();
        }

        /// <summary>
        /// Fills with everything except equipped items, locked ones included.
        /// </summary>
        public static void PrepareMeltAllButEquipped()
        {
            itemsToMelt = new List<dmItem>();
            theGame.FillPlayerSaleListWithEverythingButEquipped();
            foreach (int id in theGame.playerBulkSaleList)
            {
                itemsToMelt.Add(theGame.dungeonMans.GetItemByID(id));
            }
            theGame.playerBulkSaleList.Clear();
            CalculateMeltValue();
        }

        /// <summary>
        /// Fills with all gear, equipped and locked items included.
        /// </summary>
        public static void PrepareMeltAllTheThings()
        {
            itemsToMelt = new List<dmItem>();
            theGame.FillPlayerSaleListWithAllGearEvenEquippedOrLocked();
            foreach (int id in theGame.playerBulkSaleList)
            {
                itemsToMelt.Add(theGame.dungeonMans.GetItemByID(id));
            }
            theGame.playerBulkSaleList.Clear();
            CalculateMeltValue();
        }


        /// <summary>
        /// Tiers 1 to 5 have names; any other value returns a diagnostic text that contains the
        /// number.
        /// </summary>
        public static string GetElementNameForTier(int iTier)
        {
            switch (iTier)
            {
                case 1:
                {   
                    return "Tinsteel";
                }
                case 2:
                {   
                    return "Burlylium";
                }
                case 3:
                {   
                    return "Crushonium";
                }
                case 4:
                {   
                    return "Foominite";
                }
                case 5:
                { 
                    return "Starmetal";
                }
            }
            return  iTier + "is a Bad Element Index :)";
        }

        /// <summary>
        /// Saves all game data before leaving armory mode. It then drops the vault shopkeeper and
        /// clears the vault-gear memo, so the next visit scans the inventory again.
        /// </summary>
        public static void CloseArmory()
        {
            theGame.SaveAllGameData();
            theGame.bArmoryMode = false;
            phantomShopkeeper = null;
            bHaveCheckedPlayerForVaultGear = false;
        }

        public static void HandleCraftItemInput()
        {

        }

        /// <summary>
        /// In the list column, the cursor is clamped into the filtered list and craft mode opens
        /// for that blueprint; with no learned or matching blueprints nothing happens. In the
        /// filter column, the highlighted filter is applied.
        /// </summary>
        public static void HandleEnter_SelectBlueprint()
        {
            if (iColumnIdx == 0)
            {
                if (learnedBlueprints == null || learnedBlueprints.Count == 0)
                {
                    return;
                }
                List<dmBlueprintData> shownBlueprints = GetFilteredBlueprints();
                if (shownBlueprints == null || shownBlueprints.Count == 0)
                {
                    return;
                }
                if (iSelectedIdx < 0)
                {
                    iSelectedIdx = 0;
                }
                if (iSelectedIdx >= shownBlueprints.Count)
                {
                    iSelectedIdx = shownBlueprints.Count - 1;
                }
                selectedBlueprint = shownBlueprints[iSelectedIdx];
                menuState = ArmoryMenuState.craft_item_mode;
            }
            else if (iColumnIdx == 1)
            {
                ToggleBlueprintSortFlag(filterSelectedIdx);
            }
        }

        /// <summary>
        /// Row 0 crafts the selected blueprint: the hammer sound plays on success, and a shake and
        /// the failure sound on failure, including when nothing has been learned. Row 1 goes back
        /// to the blueprint list with the cursor at the top.
        /// </summary>
        public static void HandleEnter_CraftItem()
        {
            switch (iSelectedIdx)
            {
                case 0:
                    
                    if (learnedBlueprints == null || learnedBlueprints.Count == 0 ||
                        !CraftItemFromBlueprint(selectedBlueprint))
                    {
                        fFailShake = 0.2f;
                        dmAudio.PlayUIFX("ui_failure");
                        break;
                    }
                    dmAudio.PlayUIFX("blacksmith_hammer");
                    break;
                case 1:
                    iSelectedIdx = 0;
                    menuState = ArmoryMenuState.select_blueprint;
                    break;
            }
        }
        
        /// <summary>
        /// Close and Enter end this frame's handling at once. Left and Right only switch columns,
        /// then fall through to Up and Down for whichever column is now active.
        /// </summary>
        private static void HandleInput_BlueprintMenu()
        {
            dmInput input = theGame.theInput;
            if (input.ExecutedActions.Contains(ActionButton.Close))
            {
                menuState = ArmoryMenuState.main;
                return;
            }
            else if (input.ExecutedActions.Contains(ActionButton.Select) ||
                input.ExecutedActions.Contains(ActionButton.Enter))
            {
                HandleEnter_SelectBlueprint();
                return;
            }
            else if (input.ExecutedActions.Contains(ActionButton.Right))
            {
                iColumnIdx = 1;
            }
            else if (input.ExecutedActions.Contains(ActionButton.Left))
            {
                iColumnIdx = 0;
            }

            if (iColumnIdx == 0)
            {
                // The cursor is first pulled inside the visible window so it cannot point at a row
                // that has scrolled out of view.
                if (iSelectedIdx < iDrawBlueprintListFirstItem)
                {
                    iSelectedIdx = iDrawBlueprintListFirstItem;
                }
                if (iSelectedIdx > iDrawBlueprintListFirstItem + numBlueprintsToShow - 1)
                {
                    iSelectedIdx = iDrawBlueprintListFirstItem + numBlueprintsToShow - 1;
                }
                int iPreviousSelectedIdx = iSelectedIdx;
                
                if (input.ExecutedActions.Contains(ActionButton.Up))
                {
                    iSelectedIdx--;
                }
                if (input.ExecutedActions.Contains(ActionButton.Down))
                {
                    iSelectedIdx++;
                }

                if (iPreviousSelectedIdx != iSelectedIdx)
                {
                    dmAudio.PlayUIFX("ui_click_01");
                    fFailShake = 0.0f;

                    // Scrolls one row when the cursor comes near an edge of the window. With the
                    // window at 0 and 14 rows shown, moving down to 12 (past 0 + 14 - 3 = 11)
                    // moves the window to start at 1.
                    if(iSelectedIdx < iDrawBlueprintListFirstItem + 2)
                    {
                        iDrawBlueprintListFirstItem--;
                        if(iDrawBlueprintListFirstItem < 0)
                        {
                            iDrawBlueprintListFirstItem = 0;
                        }
                    }
                    else if(iSelectedIdx > iDrawBlueprintListFirstItem + numBlueprintsToShow - 3)
                    {
                        iDrawBlueprintListFirstItem++;
                        if (iDrawBlueprintListFirstItem > learnedBlueprints.Count - numBlueprintsToShow)
                        {
                            iDrawBlueprintListFirstItem = learnedBlueprints.Count - numBlueprintsToShow;
                        }
                    }
                }
                // The window start is then bounded by the filtered list so the last page stays
                // full, and kept at zero or above when the list is shorter than the window.
                if(filteredBlueprints != null)
                {
                    if (iDrawBlueprintListFirstItem > filteredBlueprints.Count - numBlueprintsToShow)
                    {
                        iDrawBlueprintListFirstItem = filteredBlueprints.Count - numBlueprintsToShow;
                    }
                    if (iDrawBlueprintListFirstItem < 0)
                    {
                        iDrawBlueprintListFirstItem = 0;
                    }
                }
            }
            else
            {
                if (input.ExecutedActions.Contains(ActionButton.Up))
                {
                    filterSelectedIdx--;
                }
                if (input.ExecutedActions.Contains(ActionButton.Down))
                {
                    filterSelectedIdx++;
                }
                // The filter cursor stops at the first and last sortFilters entries instead of
                // wrapping around.
                filterSelectedIdx = (int) MathHelper.Clamp(filterSelectedIdx, 0, sortFilters.Count - 1);
            }
        }

        /// <summary>
        /// The blueprint menu uses its own handler. In other menus Up and Down move the shared
        /// cursor, and in the hammer menu Left and Right jump a whole column: from entry 3, Right
        /// moves to 18. The cursor is then clamped to 0 through iMenuChoicesCount - 1 before Close
        /// or Enter is handled, and Close wins when both arrive in the same frame.
        /// </summary>
        public static void HandleArmoryInput()
        {
            if (menuState == ArmoryMenuState.select_blueprint)
            {
                HandleInput_BlueprintMenu();
                return;
            }
            dmInput input = theGame.theInput;
            int iPreviousSelectedIdx = iSelectedIdx;


            if (input.ExecutedActions.Contains(ActionButton.Up))
            {
                iSelectedIdx--;
            }
            if (input.ExecutedActions.Contains(ActionButton.Down))
            {
                iSelectedIdx++;
            }

            int iColumnSelectDir = 0;
            if (input.ExecutedActions.Contains(ActionButton.Right))
            {
                iColumnSelectDir++;
            }
            else if (input.ExecutedActions.Contains(ActionButton.Left))
            {
                iColumnSelectDir--;
            }
            if (iColumnSelectDir != 0 && menuState == ArmoryMenuState.purchase_hammer_menu)
            {
                iSelectedIdx += iUpgradeHammerItemsPerColumn * iColumnSelectDir;
            }

            if (iPreviousSelectedIdx != iSelectedIdx)
            {
                dmAudio.PlayUIFX("ui_click_01");
                fFailShake = 0.0f;
                if (menuState == ArmoryMenuState.select_blueprint)
                {
                    if (iSelectedIdx < iDrawBlueprintListFirstItem + 2)
                    {
                        iDrawBlueprintListFirstItem--;
                        if (iDrawBlueprintListFirstItem < 0)
                        {
                            iDrawBlueprintListFirstItem = 0;
                        }
                    }
                    else if (iSelectedIdx > iDrawBlueprintListFirstItem + 7)
                    {
                        iDrawBlueprintListFirstItem++;
                        if (iDrawBlueprintListFirstItem >= learnedBlueprints.Count - 8)
                        {
                            iDrawBlueprintListFirstItem = learnedBlueprints.Count - 7;
                        }
                    }
                }
                
            }
            
            // The upper clamp runs first, so a choice count of zero still leaves the cursor at 0.
            if (iSelectedIdx >= iMenuChoicesCount)
            {
                iSelectedIdx = iMenuChoicesCount - 1;
            }
            if (iSelectedIdx < 0)
            {
                iSelectedIdx = 0;
            }



            // Close backs out one level. The vault place and take screens also leave shop mode and
            // drop the shopkeeper, and Close on the main menu closes the armory.
            if (input.ExecutedActions.Contains(ActionButton.Close))
            {
                switch (menuState)
                {
                    case ArmoryMenuState.post_melt:
                        break;
                    case ArmoryMenuState.main:
                        CloseArmory();
                        break;
                    case ArmoryMenuState.select_blueprint:
                        menuState = ArmoryMenuState.main;
                        break;
                    case ArmoryMenuState.craft_item_mode:
                        iSelectedIdx = 0;
                        menuState = ArmoryMenuState.select_blueprint;
                        break;
                    case ArmoryMenuState.choose_melt:
                        menuState = ArmoryMenuState.main;
                        break;
                    case ArmoryMenuState.upgrade_gear_main_menu:
                        menuState = ArmoryMenuState.main;
                        break;
                    case ArmoryMenuState.confirm_melt:
                        // Cancelling a confirm drops the pending item list; the null check covers
                        // a confirm reached with no list built.
                        itemsToMelt?.Clear();
                        menuState = ArmoryMenuState.choose_melt;
                        break;
                    case ArmoryMenuState.storage_main_menu:
                        menuState = ArmoryMenuState.main;
                        break;
                    case ArmoryMenuState.storage_upgrade_storage:
                        menuState = ArmoryMenuState.storage_main_menu;
                        break;
                    case ArmoryMenuState.purchase_hammer_menu:
                        menuState = ArmoryMenuState.main;
                        iSelectedIdx = 0;
                        break;
                    case ArmoryMenuState.storage_place_item:
                        phantomShopkeeper = null;
                        theGame.bShopMode = false;
                        menuState = ArmoryMenuState.storage_main_menu;
                        break;
                    case ArmoryMenuState.storage_take_item:
                        phantomShopkeeper = null;
                        theGame.bShopMode = false;
                        menuState = ArmoryMenuState.storage_main_menu;
                        break;
                }
                return;
            }

            if (input.ExecutedActions.Contains(ActionButton.Select) ||
                input.ExecutedActions.Contains(ActionButton.Enter))
            {
                switch (menuState)
                {
                    case ArmoryMenuState.main:
                        {   
                            HandleEnter_MainMenu();
                        } break;
                    case ArmoryMenuState.post_melt:
                        break;
                    case ArmoryMenuState.upgrade_gear_main_menu:
                        {   
                            HandleEnter_UpgradeGear();
                        } break;
                    case ArmoryMenuState.purchase_hammer_menu:
                        {   
                            HandleEnter_PurchaseHammer();
                        } break;
                    case ArmoryMenuState.choose_melt:
                        {   
                            HandleEnter_ChooseMelt();
                        } break;
                    case ArmoryMenuState.confirm_melt:
                        {   
                            HandleEnter_ConfirmMelt();
                        } break;
                    case ArmoryMenuState.storage_main_menu:
                        {   
                            HandleEnter_StorageMainMenu();
                        } break;
                    case ArmoryMenuState.storage_place_item:
                        break;
                    case ArmoryMenuState.storage_take_item:
                        break;
                    case ArmoryMenuState.storage_upgrade_storage:
                        {  
                            HandleEnter_VaultPurchaseUpgrade();
                        } break;
                    case ArmoryMenuState.craft_item_mode:
                        {
                            HandleEnter_CraftItem();
                        } break;
                    case ArmoryMenuState.select_blueprint:
                        {
                            HandleEnter_SelectBlueprint();
                        } break;
                }
            }
        }

        /// <summary>
        /// Rows map to: 0 melt, 1 gear upgrades, 2 hammers, 3 vault, 4 blueprints (with the cursor
        /// reset) and 5 leave.
        /// </summary>
        private static void HandleEnter_MainMenu()
        {
            switch (iSelectedIdx)
                {
                    case 0:
                        {   
                            menuState = ArmoryMenuState.choose_melt;
                        } break;
                    case 1:
                        {   
                            menuState = ArmoryMenuState.upgrade_gear_main_menu;
                        } break;
                    case 2:
                        {   
                            menuState = ArmoryMenuState.purchase_hammer_menu;
                        } break;
                    case 3:
                        {   
                            menuState = ArmoryMenuState.storage_main_menu;
                        } break;
                    case 4: //learn new gear
                        {
                            iSelectedIdx = 0;
                            menuState = ArmoryMenuState.select_blueprint;
                        }break;
                    case 5:
                        {
                            CloseArmory();
                        } break;
                }
        }

        /// <summary>
        /// Row 0 opens the vault contents for taking and plays the failure sound when the vault is
        /// empty. Row 1 opens the place-item screen only if some inventory item can be stored. Row
        /// 2 goes to the capacity upgrade and row 3 back to the main menu.
        /// </summary>
        private static void HandleEnter_StorageMainMenu()
        {
            switch (iSelectedIdx)
                {
                    case 0:
                        {
                            if (wargearStorage.Count == 0)
                            {
                                dmAudio.PlayUIFX("ui_failure");
                                break;
                            }
                            phantomShopkeeper = new dmWargearShopkeeper();
                            phantomShopkeeper.sprite = theGame.theRenderer.sprite_armorer;
                            menuState = ArmoryMenuState.storage_take_item;
                            phantomShopkeeper.OpenShop(theGame, theGame.dungeonMans);
                        } 
                    break;
                    case 1:
                        {   
                            if (!DoesPlayerHaveVaultEligibleGear())
                            {
                                dmAudio.PlayUIFX("ui_failure");
                                break;
                            }
                            phantomShopkeeper = new dmWargearShopkeeper();
                            phantomShopkeeper.sprite = theGame.theRenderer.sprite_armorer;
                            menuState = ArmoryMenuState.storage_place_item;
                            phantomShopkeeper.BuyFromPlayer(theGame);
                        } break;
                    case 2:
                        {   
                            phantomShopkeeper = null;
                            menuState = ArmoryMenuState.storage_upgrade_storage;
                        } break;
                    case 3:
                        {   
                            phantomShopkeeper = null;
                            menuState = ArmoryMenuState.main;
                        } break;
                }
        }

        /// <summary>
        /// Row 0 buys the next capacity rank if the player can afford it, with a confirm or failure
        /// sound; row 1 returns to the vault menu.
        /// </summary>
        private static void HandleEnter_VaultPurchaseUpgrade()
        {
            switch (iSelectedIdx)
                {
                    case 0:
                        {   
                            if (!PurchaseVaultUpgrade())
                            {
                                fFailShake = 0.2f;
                                dmAudio.PlayUIFX("ui_failure");
                            }
                            else
                            {
                                dmAudio.PlayUIFX("ui_confirm");
                            }
                        } break;
                    case 1:
                        {   
                            menuState = ArmoryMenuState.storage_main_menu;
                        } break;
                }
        }

        /// <summary>
        /// Rows 0 to 3 build a melt preview, each from a wider set of items, and then move to
        /// confirmation. Row 4 returns to the main menu without preparing anything.
        /// </summary>
        private static void HandleEnter_ChooseMelt()
        {
            switch (iSelectedIdx)
                {
                    case 0:
                        {
                            PrepareMeltUnlockedTrash();
                        } break;
                    case 1:
                        {
                            PrepareMeltUnlockedCantBePsychotossed();
                        } break;
                    case 2:
                        {
                            PrepareMeltUnlockedAny();
                        } break;
                    case 3:
                        {
                            PrepareMeltAllTheThings();
                        } break;
                    case 4:
                        {   
                            menuState = ArmoryMenuState.main;
                            return;
                        }
                }
                menuState = ArmoryMenuState.confirm_melt;
        }

        /// <summary>
        /// The preview is summed first. A melt whose total is zero is not run and goes back to the
        /// choice menu, and row 1 goes back there as well.
        /// </summary>
        private static void HandleEnter_ConfirmMelt()
        {
            int totalMetalMelted = 0;
                    for (int i = 0; i < (int)dmUtilities.ElementTier.MAX; i++)
                    {
                        totalMetalMelted += iPotentialMeltValue[i];
                    }
            switch (iSelectedIdx)
                {
                    case 0:
                        {
                            if (totalMetalMelted == 0)
                            {   
                                menuState = ArmoryMenuState.choose_melt;
                                break;
                            }
                            ExecuteMelt();
                            menuState = ArmoryMenuState.main;
                        } break;
                    case 1:
                        {   
                            menuState = ArmoryMenuState.choose_melt;
                        } break;
                }
        }

        /// <summary>
        /// The cursor row is cast to ArmoryUpgradeItems, so rows follow that enum's order. Once a
        /// rank's next tier is past the last element tier, CanAffordUpgrade returns false and the
        /// failure sound plays.
        /// </summary>
        private static void HandleEnter_UpgradeGear()
        {
            int iCostQuantity = 0;
            int iCostTier = 0;
            GetUpgradeCostToNextTier((ArmoryUpgradeItems)iSelectedIdx, ref iCostQuantity, ref iCostTier);
            if (CanAffordUpgrade(iCostQuantity, iCostTier))
            {
                RemoveResources(iCostQuantity, iCostTier);
                upgradeRanks[iSelectedIdx]++;
                dmAudio.PlayUIFX("ui_confirm");
            }
            else
            {
                dmAudio.PlayUIFX("ui_failure");
            }
        }

        /// <summary>
        /// The cursor row is used directly as the hammer list index, so the menu rows must match
        /// the sorted hammerUnlockList.
        /// </summary>
        private static void HandleEnter_PurchaseHammer()
        {
            if (PurchaseUpgradeHammer(iSelectedIdx))
            {
                dmAudio.PlayUIFX("ui_confirm");
            }
            else
            {
                dmAudio.PlayUIFX("ui_failure");
                fFailShake = 0.2f;
            }
        }

        /// <summary>
        /// Also advances the delta timer and hides the delta once the summed frame time passes 3.0.
        /// States without a case here draw only the stash, which is drawn in every state. The
        /// active font is set after the batch ends.
        /// </summary>
        public static void DrawArmoryMenu()
        {
            wg2DRenderer theRenderer = theGame.theRenderer;
            if (bShowMeltDelta)
            {
                fDeltaTimer += (float) theGame.GameUpdateFrameDeltaTime;
                if (fDeltaTimer > 3.0f)
                {
                    bShowMeltDelta = false;
                }
            }

            theRenderer.BeginSpriteBatch();
            switch (menuState)
            {
                case ArmoryMenuState.main:
                    theRenderer.Armory_DrawMainMenu();
                    break;
                    
                case ArmoryMenuState.select_blueprint:
                    theRenderer.Armory_DrawBlueprintMenu();
                    break;
                case ArmoryMenuState.craft_item_mode:
                    theRenderer.Armory_DrawCraftSpecificItemMenu();
                    break;
                
                case ArmoryMenuState.choose_melt:
                    theRenderer.Armory_ChooseMelt();
                    break;                    
                case ArmoryMenuState.confirm_melt:
                    theRenderer.Armory_ConfirmMelt();
                    break;
                case ArmoryMenuState.upgrade_gear_main_menu:
                    theRenderer.Armory_DrawUpgradeGearMenu();
                    break;
                case ArmoryMenuState.purchase_hammer_menu:
                    theRenderer.Armory_DrawPurchaseHammerMenu();
                    break;
                case ArmoryMenuState.storage_main_menu:
                    theRenderer.Armory_DrawStorageMainMenu();
                    break;
                case ArmoryMenuState.storage_upgrade_storage:
                    theRenderer.Armory_DrawStorageUpgradeMenu();
                    break;
            }

            theRenderer.Armory_DrawStash();
            theRenderer.EndSpriteBatch();
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
        }
        
        //run this when we create a new item
        public static dmItem UpgradeItemBasedOnArmoryUpgradeValues(dmItem newItem)
        {
            // Weapons and shields take the starting_weapon rank as their plus. Armor takes the
            // rank for its weight class; if several weight flags are set, the later check wins, so
            // heavy overrides medium and medium overrides light. Other items are unchanged, and
            // the same instance is returned in every case.
            if (newItem is dmWeapon || newItem is dmShield)
            {
                (newItem as dmEquippable).iMagicPlusToItem =
                    upgradeRanks[(int)ArmoryUpgradeItems.starting_weapon];
                return newItem;
            }

            if (newItem is dmArmor)
            {
                dmEquippable equippable = (dmEquippable)newItem;
                if ((newItem.itemInfoFlags & (ulong)ItemInformation.IT_LIGHTARMOR) != 0)
                {
                    equippable.iMagicPlusToItem =
                        upgradeRanks[(int)ArmoryUpgradeItems.starting_light_armor];
                }
                if ((newItem.itemInfoFlags & (ulong)ItemInformation.IT_MEDARMOR) != 0)
                {
                    equippable.iMagicPlusToItem =
                        upgradeRanks[(int)ArmoryUpgradeItems.starting_med_armor];
                }
                if ((newItem.itemInfoFlags & (ulong)ItemInformation.IT_HEAVYARMOR) != 0)
                {
                    equippable.iMagicPlusToItem =
                        upgradeRanks[(int)ArmoryUpgradeItems.starting_heavy_armor];
                }
                
                return newItem;
            }

            return newItem;
        }

        public static int GetUpgradeValueForGearType(ArmoryUpgradeItems geartype)
        {
            return upgradeRanks[(int)geartype];
        }

        public static int SetUpgradeValue(ArmoryUpgradeItems geartype, int iValue)
        {
            // Returns the value just stored.
            upgradeRanks[(int)geartype] = iValue;
            return upgradeRanks[(int)geartype];
        }

        /// <summary>
        /// Both the tier and the amount grow with the rank: tier = rank + 1, and amount = 50 +
        /// (rank + 1) × 50. Rank 0 needs 100 tier-1 metal, and rank 2 needs 200 tier-3 metal. Past
        /// the last tier the text reads Maximum Upgrade!; otherwise it shows the price, wrapped in
        /// ^8 and ^7 codes when the player cannot afford it. The out parameters are set even at the
        /// maximum.
        /// </summary>
        public static string GetUpgradeCostToNextTier(ArmoryUpgradeItems geartype, ref int iQuantity, ref int iElementTier)
        {
            int iUpgradeType = (int)geartype;
            string strCost = "";

            iElementTier = upgradeRanks[iUpgradeType] + 1;
            iQuantity = 50 + ((upgradeRanks[iUpgradeType] + 1) * 50);

            if (iElementTier > (int) dmUtilities.ElementTier.MAX)
            {
                strCost = "^lMaximum Upgrade!^7";
            }
            else if (CanAffordUpgrade(iQuantity, iElementTier))
            {
                strCost = iQuantity + " " + GetElementNameForTier(iElementTier);
            }
            else
            {
                strCost = "^8" + iQuantity + " " + GetElementNameForTier(iElementTier) + "^7";
            }
            return strCost;
        }

        /// <summary>
        /// The tier is one-based, and callers pass 1 or more. Any tier above the last one counts as
        /// unaffordable.
        /// </summary>
        public static bool CanAffordUpgrade(int iQuantity, int iElementTier)
        {
            if (iElementTier > (int) dmUtilities.ElementTier.MAX)
            {
                return false;
            }
            return (currentMetal[iElementTier - 1] >= iQuantity);
        }

        /// <summary>
        /// Replaces the filter with the single flag at that index rather than adding it to the
        /// current filter: index 2 sets 4, the _2H bit.
        /// </summary>
        public static void ToggleBlueprintSortFlag(int flagIdx)
        {
            bFilterDirty = true;
            blueprintFilterFlags = (1 << flagIdx);
            dmAudio.PlayUIFX("ui_increase_02");
        }

        /// <summary>
        /// Returns the cached list until something marks it dirty. A rebuild keeps the sorted order
        /// of learnedBlueprints, keeps everything under _All and otherwise tests the base item's
        /// flags. The 2H filter also needs the melee flag, so two-handed gear that is not melee is
        /// left out.
        /// </summary>
        public static List<dmBlueprintData> GetFilteredBlueprints()
        {
            if (!bFilterDirty)
            {
                return filteredBlueprints;
            }
            bFilterDirty = false;
            filteredBlueprints = new List<dmBlueprintData>();

            foreach (dmBlueprintData bpd in learnedBlueprints)
            {
                if (blueprintFilterFlags == (int) ArmorBlueprintFilterFlags._All)
                {
                    filteredBlueprints.Add(bpd);
                    continue;
                }
                dmItem baseGear = bpd.GetBaseItemArchetype();
                if ((blueprintFilterFlags & (int) ArmorBlueprintFilterFlags._1H) != 0 &&
                    ((baseGear.itemInfoFlags & (ulong)ItemInformation.INFO_1H) != 0))
                {
                    filteredBlueprints.Add(bpd);
                }
                else if ((blueprintFilterFlags & (int) ArmorBlueprintFilterFlags._2H) != 0 &&
                         ((baseGear.itemInfoFlags & (ulong)ItemInformation.INFO_2H) != 0 &&
                          (baseGear.itemInfoFlags & (ulong)ItemInformation.IT_MELEE) != 0))
                {
                    filteredBlueprints.Add(bpd);
                }
                else if ((blueprintFilterFlags & (int) ArmorBlueprintFilterFlags._Bow) != 0 &&
                         ((baseGear.itemInfoFlags & (ulong)ItemInformation.INFO_BOW) != 0))
                {
                    filteredBlueprints.Add(bpd);
                }
                else if ((blueprintFilterFlags & (int) ArmorBlueprintFilterFlags._Polearm) != 0 &&
                         ((baseGear.itemInfoFlags & (ulong)ItemInformation.INFO_POLEARM) != 0))
                {
                    filteredBlueprints.Add(bpd);
                }
                else if ((blueprintFilterFlags & (int) ArmorBlueprintFilterFlags._Staff) != 0 &&
                         ((baseGear.itemInfoFlags & (ulong)ItemInformation.INFO_MAGIC_STAFF) != 0))
                {
                    filteredBlueprints.Add(bpd);
                }
            }
            // After a rebuild the cursor is clamped to at most Count - 2 and at least zero, and
            // the list window restarts at the cursor row. With 10 matches and the cursor on 12,
            // both become 8.
            if(iSelectedIdx > filteredBlueprints.Count - 2)
            {
                iSelectedIdx = filteredBlueprints.Count - 2;
            }
            if(iSelectedIdx < 0)
            {
                iSelectedIdx = 0;
            }
            iDrawBlueprintListFirstItem = iSelectedIdx;
            return filteredBlueprints;
        }
    }
}
