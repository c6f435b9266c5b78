using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// A creature is a being in the game that is characterized by having an inventory list, a map position, a health, etc.
    /// </summary>
    public partial class dmCreature : dmUpdateActor
    {
        public string strNameGeneration = null;         // Name of the grammar descriptor for random name generation
        public Stack<LocValue> currentPath;             // The current path this creature is taking
        public List<TerrainType> exclusiveTerrain;      // This creature will ONLY traverse this specific terrain type (e.g. water elementals only in water, fire elem only in lava)
        public LocValue goalLocation;                   // The current goal of the creature's pathfinding
        public dmObject goalObject;                     // Sometimes creatures path near certain objects (e.g. if goal is to kill hero, they'll path next to me. If goal is to kill someone else, they'll path next to them)
        public dmObstacleCreature obstacleBlockingMyPath;    // Temporary obstacle inserted into the path to block someone else (if this field is null, there are no temporary creature obstacles)
        public bool bCantFindPath;                      // This creature can't find a nearby path to heroic locale
        public int iFlatDistanceFromHero;               // No matter what happens with the path, this calc is always the straightline distance between me and the player
        public LocValue desiredLocation;                // This creature wants to end their move here (if invalid location, no'thin)
        public int iRoomNum;                            // This creature is in THIS ROOM NUMBER
        public int iLevel;                              // This creature is on THIS LEVEL NUMBER

        private List<dmItem> inventoryList; // The raw inventory list -- you should never alter this list directly, only adjust it with the appropriate helper calls.

        private ILookup<string, dmItem> lookupByArchetype; // A generated inventoryList lookup for faster searching
        private ILookup<Type, dmItem> lookupByType;        // A generated inventoryList lookup for faster searching (by class type)

        // IMPORTANT NOTE: this dictionary is INDEPENDENT from the items
        // bin system, which is tied to the filtering and sorting on the
        // player's UI. This dictionary is INDEPENDENT of all that (other
        // than that the player can sort their own inventory), and instead
        // it simply tracks the number of items of each type that you have,
        // regardless of whether they are in your bags or vaulted/equipped.
        protected Dictionary<string, int> dictionaryHeldItemBuckets;

        public List<int> inventoryIDList;                   // Contains the IDs of all items in this creature's inventory (filled upon save)
        private List<dmItem> itemsToTickOnEveryStep;        // List of items with an onItemStep script so we can quickly iterate without checking everything

        // These are cached call lists for psycho-tossing items to be thrown at enemies mid-combat
        protected List<dmItem> tkWeaponsTossable;       
        protected List<dmItem> tkArmorTossable;
        protected List<TKOrbitingItem> tkOrbitingItems;
        // --- END PSYCHO TOSS CACHING

        public dmAllegiance myAllegiance;   // Creatures can have an allegiance with like-minded people
        public string strMyAllegiance;      // Used primarily for spawning, as new instances don't exist until the lv is loaded

        public bool bHaveFiredActivationBark;
        public bool bResting;   // If true, will end my turn until I have 0 pulses left, or health is full
        public dmCreature lastCreatureToTargetMe;   // Used to identify arrow attacks / rest interruption
        public bool bShouldInterruptRest = false;   // Working with the above for interruption
        public ETirednessState tirednessState;
        public string strInterruptRestReason = null;

        public bool bGameWonIfKilled;   // Allows us to write lv scripts where players must rescue or capture a creature instead of killing it for the lv to complete
        public bool bPowersLoaded;      // Used to restore state upon game load. DO NOT TOUCH.

        public string strBanterTag;     // Randomizes a banter archetype associated with this
        public string strAttackSfx = "";
        public string strDieSfx = "";

        public float fFootstepDelay = 0f;   // Time between footsteps to play, depends on layer
        public string strFootstepCue;

        private StatusEffectSorter myStatusEffectSorter = new StatusEffectSorter(); // Comparator for sorting status effects

        public MonsterKnowledgeEnum monsterKnowledgeType;   // So we know what details and bestiary information we get on the monster im looking at when we look at her
        public string[] strFacts;

        // -------------------------
        // NEW STATS SYSTEM SECTION
        // -------------------------
        protected int[] baseStats;      // The base stat before perk boosts and any other bonuses like weapon quality, etc.
        public int[] currentStats;      // The base stat plus any and all modifications for effects, perks, weapons, etc.

        private List<dmPerk> perks;     // All the perks this creature currently has
        public List<dmMastery> masteries;   // All masteries this creature currently has
        public Dictionary<string, int> ranksPerMastery; // The rank for each mastery archetype -- saved to disk

        public string strCharacterClassArch;
        public string strFriendlyClassName;     // customizable title that appears above the dmHero's head below their name

        public int baseDefeatArmor, baseDefeatParry, baseDefeatBlock;

        // All resource gathering (verve, stamina, mana, etc) and health stats are separate from the stat system.
        public int verve, maxVerve;
        public int stamina, maxStamina;
        public int mana, maxMana;
        public float ireValue, maxIre;

        // Ire decays over time, but has special rules for when we're on fire, etc
        public float fRageDecayPerSecondWhileBurning, fRageDecayPerSecondOOC, fTimerTillOOC;

        public dmEmitter ireEmitter;

        public bool bIsRaging;
        public int iBonusDamageToNextAttack;
        public bool bBonusDamageAddedThisRound;

        public bool bNameGeneratedAndAssigned;      // When assigning unique character names to dmHeroAI's (duplicate check)

        private int iDeadpulses;
        private int iMaxDeadpulses;

        public bool bIsMired;
        public int iGeneratedThreat;    // A per-turn, not permanent, amount of threat that needs to be preserved per-enemy

        public CreatureGender gender;
        public dmWeapon rightDefaultEmptyHand;
        public dmWeapon leftDefaultEmptyHand;

        // ------------------------
        // BATTLE VALUE CACHING
        // ------------------------
        protected CachedBattleData battleDataCache;

        // ------------------------
        // EQUIPPING ITEMS
        // ------------------------
        public dmEquippable[] equippedItems;
        public ulong currentEquipped;       // BITFIELD
        public int[] idEquippedItems;       // Saved to disk for when we reload a level
        // ------------------------

        // AP stuff
        public int iCurrentAP = 0;
        public int baseAPGainPerTurn;
        public int iAPGainThisTurn;
        public int iSpecialAPPenaltyAtEndOfTurn;

        // Obsolete non-AP (stat-based) ranged weapon attack sprite
        public dmSprite rangedAttackSprite;
        protected string rangedAttackSpriteName = "";
        protected string rangedAttackParticleName = "";

        public string strBasicAttackParticle = "";

        public ulong proficientEquippableTypes; // What we do or do not have proficiency with from enum equipslot.
        public ulong enabledClassFeatures;

        // ------------------------
        // CLASS FEATURES / special temporary features you can activate at will
        public int iBendLikeAReedRounds = 0;    // For when we use this feature, once we begin another move it turns off
        public int iRangerFocusRounds = 0;
        public int iPolearmReachAttacks;
        public int iReactiveLinensRounds = 0;
        public int iBulwarkRounds;
        public int iTakeThemWithYouRounds;
        public int iMadThirstyCharges;
        public bool bServingRefreshments;
        public bool bLastAttackMissed;

        public int iWizardStaffSplashAttacks = 0;

        // This flag allows certain creatures to do their ranged attacks -- used for NPC's.
        public bool bCanRangedAttack = false;

        // Things that are affected by one-round procs but stay alive in memory within a combat round.
        public bool bWasCriticallyHitThisRound = false;

        public int iSecondaryRangedAttacks = 0;
        public int iSecondaryMeleeAttacks = 0;

        public string strGibType;

        // -------------------
        // MOVEMENT VARIABLES
        public LocValue lastRoundLocation = new LocValue(); // Terrain location from last round we could use to determine when we're not moving.
        public int iRoundsInSamePlace = 0;      // this iterates every time we haven't moved. once we do move, it falls to zero again.
        public float fTooCloseDistance = 0f;   // if my distance from the hero is LESS THAN AND NOT EQUAL TO this value, we can't use this action.
        // -------------------
        // ANCHOR VARIABLES -- these are used to keep a creature near a specific spot
        public dmActor anchorActor = null;          // This creature will keep himself no more than N distance away from his anchor actor
        public LocValue anchorLocation;             // Alternatively, the creature can tether to a specific location
        public bool bNeverMoveUnlessToldToBySomeoneElse;
        private int iAnchorActorLoadID;             // Loads if not zero after level loading is done

        public int iAnchorLeashRange;               // If your target_range is less than this, and a path exists that gets you within either a safe distance of the anchor actor or back to the anchor location, that will be your top priority.
        public bool bOnlyAggroInAnchorRange;        // If true, creature cannot aggro to heroes when the action range is less than the anchor leash range
        public bool bStalkHero;                     // If true, creatures will always prefer to be within their action range of the hero. If enabled, creatures also ignore a path to their anchor.

        public string strWelcomeText = null;

        public int iChampionTier;   // The last tier of champion that we have been upgraded to, do not use for new forges, use the top hat stuff.
        public int iTurnsUntilNaturalHPRegen;
        int iTurnsUntilNaturalStamRegen;
        public int iTurnsUntilNaturalManaRegen;

        public List<dmSpecialPower> specialPowers; // ALL special powers we have
        public List<string> strPowersToLoad;    // A list that assigns itself from the game file, then is read and recorded into the powers as they are spawned

        public List<string> strChampionOnlyPowers;      // A list of the powers we can pick up as special powers, but aren't present until we become a champion!

        public dmSpecialPower chamberedSpecialPower;    // A way to tell the AI on the next turn what it's thinking
        public dmSpecialPower nextChamberedSpecialPower; // A way to store state if we want to chain one power at the start of another's loop
        public dmItem itemGrantingActiveSpecialPower;
        public dmItem nextChamberedPowerItem;
        public LocValue chamberedStartLoc, chamberedEndLoc;
        public dmActor chamberedTargetActor;
        public dmConsumable chamberedConsumable;
        public dmSpecialPower powerImCasting = null;

        public List<dmBattleBanner> activeBanners;
        public List<dmStatusEffect> statusEffects;          // ALL status effects affecting us.

        public int iBlindnessCounter;

        public EquippedSetBonus[] setBonuses;

        // Major debuff status effects, which are currently coded.
        public int iFleeValue;
        public int iTicksToRemainFleeing;
        public bool bIsFleeing;
        public dmActor actorFearFocus;

        public int iRageValue;
        public int iTicksToRemainRaging;

        public int iTicksToRemainParalyzed;
        public bool bIsPinned;
        public float fNaturalCreatureStunImmunityPercent;
        public float fKnockbackImmunityPercent;

        public int iTicksToRemainDazed;
        public bool bIsDazed;

        public string strFearParticle = "";
        public string strRageParticle = "";
        public string strParalyzeParticle = "";
        public string strDazeParticle = "";

        public List<string> tags;

        public List<dmConditionText> listConditionText;

        // ------------ EDITOR VARIABLES --------------------
        public float fEditorHealthMod, fEditorHitMod, fEditorArmorMod;
        public float fEditorBlockMod, fEditorDodgeMod, fEditorParryMod;
        public float fEditorDefeatArmorMod, fEditorDefeatBlockMod, fEditorDefeatDodgeMod, fEditorDefeatParryMod;
        public bool bInanimateObject;

        public List<int> itemIDsToForceDropOnDeath;
        public List<string> strItemUniqueTagsToDropOnDeath;

        public int iTurnsToForceCreatureToSkipTurnForScripts; 
        public string strScriptToRunInsteadOfTakingTurn;

        public float fWaveyDrawTime;

        public bool bInTempoDrawMode;

        public string strOriginalNameForProtips;

        public dmActor actorImCarrying;
        public bool bDontDrawCarriedActor;

        public bool bNoDropNoXP;
        public string strEditorDataString = "";

        private int myUnleashedRank;
        public bool bOmaeWaMouShindeiru { get; protected set; }

        private Dictionary<string, string> scriptVars_Strings;

        public List<string> strPerksToApplyFromArchetype;

        public string strRangedAttackSfx = "";
        public string strRangedAttackBurstCount = "1";
        public bool bRangedAttacksDontDelayGame = false;

        protected List<int> keptPetsByID;   // Used by the dmKeepMePet script on levels with their own existing pet pool for this monster family

        protected int keeperIDDuringGameLoad = -1;
        protected dmCreature myKeeper;      // The actor who keeps me in the pyramid when busy elsewhere

        protected int healthFromSaveGame;

        public virtual void MarkAsOmaeWaMouShindeiru()
        {
            bOmaeWaMouShindeiru = true;
        }

        // This is how we initialize these lists up front automatically instead of having to do each creature by hand
        public dmCreature()
        {
            strPowersToLoad = new List<string>();
            specialPowers = new List<dmSpecialPower>();
            strBanterTag = null;
            strNameGeneration = null;
            currentPath = new Stack<LocValue>();
            // goalLocation, desiredLocation and anchorLocation start invalid, meaning "no target",
            // rather than pointing at a real tile.
            goalLocation.Invalidate();
            desiredLocation.Invalidate();
            baseAPGainPerTurn = 100;
            iCurrentAP = 0;
            bIsFleeing = false;
            iTicksToRemainFleeing = 0;
            iBlindnessCounter = 0;
            bCanTakeDamage = true;
            inventoryList = new List<dmItem>();
            dictionaryHeldItemBuckets = new Dictionary<string, int>();
            tags = new List<string>();
            strWelcomeText = null;
            tkArmorTossable = new List<dmItem>();
            tkWeaponsTossable = new List<dmItem>();
            tkOrbitingItems = new List<TKOrbitingItem>();
            strChampionOnlyPowers = new List<string>();

            exclusiveTerrain = new List<TerrainType>();

            // Stat arrays hold four entries and are indexed by (int)CharacterStat, so every stat
            // enum value must stay below 4.
            baseStats = new int[4];
            currentStats = new int[4];
            perks = new List<dmPerk>();
            masteries = new List<dmMastery>();
            ranksPerMastery = new Dictionary<string, int>();

            // Thirteen equipment slots; equippedItems and idEquippedItems are indexed in step, so
            // both arrays must keep the same length.
            equippedItems = new dmEquippable[13];
            idEquippedItems = new int[13];
            iVerticalOffsetFromBottomOfSprite = -16;
            statusEffects = new List<dmStatusEffect>();

            battleDataCache = new CachedBattleData();
            // Starts dirty so the first combat query rebuilds the cached battle values instead of
            // reading zeros.
            battleDataCache.bCacheIsDirty = true;

            listConditionText = new List<dmConditionText>();

            strFacts = new string[3];

            anchorLocation.Invalidate();

            // Verve capacity starts at 2; subclasses or archetype data may raise it later.
            maxVerve = 2;
            itemsToTickOnEveryStep = new List<dmItem>();

            scriptVars_Strings = new Dictionary<string, string>();

            keptPetsByID = new List<int>();
        }

        public void AddItemToForceDropOnDeath(dmItem i)
        {
            if (this.itemIDsToForceDropOnDeath == null)
            {
                itemIDsToForceDropOnDeath = new List<int>();
            }

            // The ID is recorded before the item joins the inventory. If AddItemToInventoryList
            // refuses the item, the ID is still listed for a forced drop.
            itemIDsToForceDropOnDeath.Add(i.m_id);

            AddItemToInventoryList(i);
        }

        public void AddStolenItemToReturn(dmItem i)
        {
            string sUniqueTag = i.GetUniqueItemTag();

            if (string.IsNullOrEmpty(sUniqueTag))
            {
                // Items without a unique tag get one built from this creature's ID plus a random
                // number, so the drop-on-death list can find the item later by tag.
                i.SetUniqueItemTag("stolen_item_by_" + m_id.ToString() + "_" + dmUtilities.RandomInt().ToString());
                sUniqueTag = i.GetUniqueItemTag();
            }

            if (this.strItemUniqueTagsToDropOnDeath == null)
            {
                strItemUniqueTagsToDropOnDeath = new List<string>();
            }

            strItemUniqueTagsToDropOnDeath.Add(sUniqueTag);

            AddItemToInventoryList(i);
        }

        public List<dmPerk> GetPerks()
        {
            return this.perks;
        }

        public void RemovePerk( dmPerk p )
        {
            this.perks.Remove( p );
        }

        public void RemovePerk(string strArchetype)
        {
            // Removes every perk with this archetype, not just the first one; matching is case
            // sensitive.
            this.perks.RemoveAll(p => p.ArchetypeName == strArchetype);
        }

        /// <summary>
        /// Shortcut function to make things easier on the LUA scripting side without us rewriting tons of functions that use a perk class to use a string instead.
        /// </summary>
        /// <param name="strArchetype">The dmPerk archetype name. (Case sensitive.)</param>
        public void RemovePerkAndRecalculateEverything(string strArchetype)
        {
            RemovePerk(strArchetype);

            // Perk stat modifiers feed GetBaseStat, so derived values must be recalculated and the
            // battle cache dirtied after removal.
            RecalculateBecauseOfPerkChange();

            DirtyBattleCache();
        }

        public bool HasPerk( dmPerk p )
        {
            return this.perks.Contains( p );
        }

        public bool HasPerk(string strArchetype)
        {
            return this.perks.Exists(p => p.ArchetypeName == strArchetype);
        }

        public virtual Vector2 SetTempoDrawPosition()
        {
            // Is in tempo mode, so we wave up and down a bit in time to the music
            Vector2 v = new Vector2(0, 0);
            // glowEffectTimer is folded into a 0 to 0.5 cycle. The first quarter gives t running
            // from 1 down to 0, the second quarter from 0 up to 1. For example, a timer of 0.6
            // becomes 0.1, giving t = 0.6.
            float glowTimer = this.glowEffectTimer;  
            float t = 0.0f;  
            if (glowTimer > 0.5f)  
            {  
                // Only one 0.5 is subtracted, so timer values of 1.0 or more are not fully
                // wrapped.
                glowTimer -= 0.5f;
            }

            if (glowTimer < 0.25f)  
            {  
                t = (0.25f - glowTimer) / 0.25f;
            } 
            else 
            {  
                t = 1.0f - ((0.5f - glowTimer) / 0.25f);
            }

            // Horizontal sway spans -8 to +8 pixels; with t = 0.6, X = 1.6.
            v.X = -8 + (16 * t);

            // If first half of our animation
            if (t < 0.5f)  
            {  
                // Vertical bob rises to -2 at t = 0.5 and returns to 0 at both ends; with t = 0.6,
                // Y = -1.6.
                v.Y = - 2 * (t / 0.5f);
            } 
            else
            {  
                v.Y = -2 * Math.Abs((t-1.0f) / 0.5f);
            }
            return v;
        }

        public virtual int GetBaseStat( CharacterStat cstat )
        {
            // The result is the base stat plus the sum of every perk's modifier for this stat.
            // Equipment and status effects are not included here.
            int baseStat = this.baseStats[(int)cstat];

            foreach (dmPerk p in this.perks)
            {
                baseStat += p.statModifiers[(int)cstat];
            }
            
            return baseStat;
        }

        public virtual int PermanentlyAdjustBaseStat( CharacterStat cstat, int iDelta )
        {
            // Changes the stored base permanently and returns the perk-inclusive value, not the
            // raw base.
            this.baseStats[(int)cstat] += iDelta;

            this.DirtyBattleCache();

            return this.GetBaseStat( cstat );
        }

        // Call every time we equip/unequip so we know what our current set bonuses are
        public void CalculateSetBonuses()
        {
            // Make sure we're connected to a game so we can get all the set data
            dmGame mygame = dmUtilities.theGame;

            // If we don't have any set bonus slots, we need to go find everything that dmGame knows about those bonuses and create slots for them.
            if (this.setBonuses == null)
            {
                // Eight slots, indexed by eItemSet. Slot 0 is eItemSet.none and has no bonus data,
                // so its bonus stays null.
                this.setBonuses = new EquippedSetBonus[8];

                for (eItemSet e = eItemSet.none; (int)e < 8; e++)
                {
                    EquippedSetBonus esb = new EquippedSetBonus();
                    this.setBonuses[(int)e] = esb;
                    esb.setId = e;
                    esb.itemCount = 0;
                    if (e != eItemSet.none)
                    {
                        esb.bonus = mygame.GetSetBonusFromEnum(e);
                    }
                }
            }

            // Old counts are kept so that bonuses are re-applied only for sets whose piece count
            // actually changed.
            int[] oldItemCounts = new int[8];
            for (int i = 0; i < this.setBonuses.Length; i++)
            {
                oldItemCounts[i] = this.setBonuses[i].itemCount;
                this.setBonuses[i].itemCount = 0;
            }

            // We only want to count every time we equip a piece we don't already have a piece of, not 15 bonus times for our healthpotions or whatever.
            List<dmItem> alreadyHasCTPieces = new List<dmItem>();
            for (int j = 0; j < this.equippedItems.Length; j++)
            {
                dmEquippable q = this.equippedItems[j];
                // The same equippable can sit in several slots, for example a two-handed item. The
                // Contains check counts it only once per set.
                if (q != null && q.itemSet != eItemSet.none && !alreadyHasCTPieces.Contains(q))
                {
                    this.setBonuses[(int)q.itemSet].itemCount++;
                    alreadyHasCTPieces.Add(q);
                }
            }

            alreadyHasCTPieces.Clear();

            // Now check to see if either our new or old bonusset has changed on this
            for (int k = 0; k < this.setBonuses.Length; k++)
            {
                if (oldItemCounts[k] != this.setBonuses[k].itemCount)
                {
                    // AdjustSetBonuses reads sb.bonus, which is null for slot 0, so a change in
                    // the count for eItemSet.none would throw there.
                    AdjustSetBonuses(this.setBonuses[k]);
                    // Recalculation runs once per changed set, so swapping pieces across two sets
                    // recalculates twice.
                    RecalculateBecauseOfPerkChange();
                }
            }
        }

        private void AdjustSetBonuses(EquippedSetBonus sb)
        {
            string twoPc = sb.bonus.twoPcEffect;
            string threePc = sb.bonus.threePcEffect;
            string fourPc = sb.bonus.fourPcEffect;

            // The count is capped at the set's maximum, so a 5-piece count on a 4-piece set still
            // gives the 4-piece bonus. Below two pieces, all tiers are removed.
            int numPieces = Math.Min(sb.itemCount, sb.bonus.iMaxPieces);

            // Only one tier is active at a time. Reaching a higher tier removes the lower tiers'
            // effects rather than stacking them.
            if (numPieces == 4)
            {
                RemoveSetBonusStatusEffect(twoPc);
                RemoveSetBonusStatusEffect(threePc);
                AddSetBonusStatusEffect(fourPc);
            }
            else if (numPieces == 3)
            {
                RemoveSetBonusStatusEffect(twoPc);
                RemoveSetBonusStatusEffect(fourPc);
                AddSetBonusStatusEffect(threePc);
            }
            else if (numPieces == 2)
            {
                RemoveSetBonusStatusEffect(threePc);
                RemoveSetBonusStatusEffect(fourPc);
                AddSetBonusStatusEffect(twoPc);
            }
            else
            {
                RemoveSetBonusStatusEffect(twoPc);
                RemoveSetBonusStatusEffect(threePc);
                RemoveSetBonusStatusEffect(fourPc);
            }

            DirtyBattleCache();
            RecalculateAndCacheCombatStats();
        }

        private void RemoveSetBonusStatusEffect(string sBonusName)
        {
            if (string.IsNullOrEmpty(sBonusName))
            {
                return;
            }

            dmStatusEffect bonusToRemove = null;
            // If duplicates exist, only the last matching effect is removed.
            foreach (dmStatusEffect se in this.statusEffects)
            {
                if (se.ArchetypeName == sBonusName)
                {
                    bonusToRemove = se;
                }
            }

            if (bonusToRemove != null)
            {
                this.statusEffects.Remove(bonusToRemove);
                // The effect is taken out of the list before NotifyRemoved runs, so the callback
                // does not find itself still attached.
                bonusToRemove.NotifyRemoved(true);
            }
        }

        private void AddSetBonusStatusEffect(string sBonusName)
        {
            if (string.IsNullOrEmpty(sBonusName))
            {
                return;
            }

            // If we're already in our list of status effects, don't do anything.
            foreach (dmStatusEffect se in this.statusEffects)
            {
                // Adding is idempotent per archetype name, so repeated recalculations never stack
                // the same set bonus.
                if (se.ArchetypeName == sBonusName)
                {
                    return;
                }
            }

            // Else, make a status effect we need to add.
            dmStatusEffect newSB = dmUtilities.theGame.SpawnStatusEffectFromArchetype(sBonusName);

            // The effect is added to the list before NotifyAdded, so the owner already holds it
            // when the effect's own setup runs.
            this.statusEffects.Add(newSB);
            newSB.NotifyAdded(this);

            return;
        }

        public EquippedSetBonus GetSetBonusInfo(eItemSet setEnum)
        {
            // Returns null until CalculateSetBonuses has run at least once.
            if (this.setBonuses == null) { return null; }
            return this.setBonuses[(int)setEnum];
        }

        public override bool CanBeTargetedAndDamagedByHero()
        {
            return true;
        }

        public void ToggleLockStatusForItem(dmInventoryListItemHolder holder, bool bNewLockStatus)
        {
            // Assign each item a lock state
            foreach (int idToLock in holder.listItemIDsIRepresent)
            {
                dmItem lockMe = this.GetItemByID(idToLock);
                if (lockMe != null)
                {
                    lockMe.bInventoryLocked = bNewLockStatus;
                }
            }

            // Change my local lock status for perf purposes
            holder.bIsLocked = bNewLockStatus;
        }

        // readonly so you don't accidentally change it directly outside of this class
        public IList<dmItem> GetInventoryList()
        {
            if (this.inventoryList == null) { return dmUtilities.emptyInventoryList; }
            // A read-only wrapper over the live list: callers see later changes but cannot add or
            // remove through it. All edits must go through the helper methods so that buckets,
            // lookups and the telekinesis lists stay in sync.
            return this.inventoryList.AsReadOnly();
        }

        public int GetItemCountInBag()
        {
            if (this.inventoryList == null) { return 0; }
            // Counts only unequipped entries; a bulk stack counts as one.
            return this.inventoryList.FindAll(i=>!i.bEquipped).Count;
        }

        public virtual bool AddItemToInventoryList(dmItem newItem)
        {
            // Default items report success without being stored, so callers cannot tell them apart
            // from a real add.
            if (newItem.bDefaultItemNoInventory)
            {
                return true;
            }

            // Check for P2L on pickup
            if (!P2L_OnPickupItem(newItem))
            {
                return true;
            }

            if (this is dmHero)
            {
                // Inventory changed, need to invalidate armory cache to correctly determine new withdrawals if you're in a pub.
                dmArmory.DirtyHeroVaultCache();
            }

            // The same instance added again is only valid for bulk items, where it raises that
            // item's own count by 1. Non-bulk duplicates return false.
            if (this.inventoryList.Contains(newItem) ) 
            {
                // We already have it, but check if it is a bulk item and increment its count if so.
                if (newItem.IsBulkItem())
                {
                    newItem.ChangeBulkCount( 1 );

                    // While a game is still loading, lookups and the UI are not refreshed. They
                    // must be rebuilt after loading finishes.
                    if (!dmUtilities.theGame.bGameNotLoadedYet)
                    {
                        this.UpdateItemLookups();
                        // If this item exists in our bins, update that count.
                        if (this == dmUtilities.theGame.dungeonMans)
                        {
                            dmUtilities.theGame.FillAndSortCurrentInventoryTab();
                        }
                    }
                    return true;
                }
                else
                    return false; // If it's not a bulk item, our operation FAILED! We don't need a second copy of those items in our inventory.
            }
            else if (newItem.IsBulkItem())
            {
                // We don't really have this exact item, but we might have a bulk item whose ArchetypeName matches that of the incoming item
                // If so, we want to add to that instead of just adding a bunch of hero.inventory.Adds to a List and clogging it up with identical items.

                newItem.EnsureBulkItemIsAtLeastOne(); // Make sure we at least set the incoming item to have a proper bulk count of 1.

                foreach (dmItem i in this.inventoryList)
                {
                    // A potentially EXPENSIVE lookup operation depending on the number of items this creature has.
                    if (i.ArchetypeName == newItem.ArchetypeName)
                    {
                        // Found match! Add the count of the incoming item.
                        i.ChangeBulkCount(newItem.GetBulkCount());

                        if (!dmUtilities.theGame.bGameNotLoadedYet)
                        {
                            this.UpdateItemLookups();

                            if (newItem.CanBeSortedInItemBucket())
                            {
                                if (!dictionaryHeldItemBuckets.ContainsKey(newItem.ArchetypeName))
                                {
                                    this.dictionaryHeldItemBuckets[newItem.ArchetypeName] = 0;
                                }
                                // For stacks, the bucket stores the stack's total count. For
                                // separate items, it counts instances instead, as in the later
                                // increment.
                                this.dictionaryHeldItemBuckets[newItem.ArchetypeName] = i.GetBulkCount();
                            }

                            if (this == dmUtilities.theGame.dungeonMans)
                            {
                                dmUtilities.theGame.FillAndSortCurrentInventoryTab();
                            }
                        }
                        return true;
                    }
                }
            }

            // Otherwise, just add it to the inventory list I guess!
            this.inventoryList.Add(newItem);

            if (newItem.CanBeSortedInItemBucket())
            {
                if (!dictionaryHeldItemBuckets.ContainsKey(newItem.ArchetypeName))
                {
                    this.dictionaryHeldItemBuckets[newItem.ArchetypeName] = 0;
                }
                this.dictionaryHeldItemBuckets[newItem.ArchetypeName]++;
            }

            // Only new entries reach the telekinesis and step-script lists; merged stacks never
            // register twice.
            AddItemToTKListsIfPossible(newItem);

            if (!string.IsNullOrEmpty(newItem.script_onItemStep))
            {
                this.itemsToTickOnEveryStep.Add(newItem);
            }

            if (!dmUtilities.theGame.bGameNotLoadedYet)
            {
                this.UpdateItemLookups();
            }

            if (!dmUtilities.theGame.bGameNotLoadedYet && this == dmUtilities.theGame.dungeonMans)
            {
                dmUtilities.theGame.FillAndSortCurrentInventoryTab();
            }

            return true;
        }

        private void AddItemToTKListsIfPossible(dmItem maybeAddMe)
        {
            // Only weapons and armor can be thrown telekinetically; everything else is ignored.
            if (!(maybeAddMe is dmWeapon) && !(maybeAddMe is dmArmor))
            {
                return;
            }

            // Check if the item has custom flags for P2L: for example not tossing certain items is too explicit/unfair/out-of-control.
            if (!maybeAddMe.CanBePsychoTossed())
            {
                return;
            }

            if (maybeAddMe is dmWeapon)
            {
                tkWeaponsTossable.Add(maybeAddMe as dmWeapon);
            }
            else
            {
                tkArmorTossable.Add(maybeAddMe as dmArmor);  
            }
        }

        public virtual string GetBespokeTextForMouseoverTooltip()
        {
            return null;
        }

        // Special effects in P2L, meant to be called by the actor a creature (no matter if source is item, or DoS, or loadout, or perk, etc) is being added to.
        protected bool P2L_OnPickupItem(dmItem incomingItem)
        {
            // If we're P2L and we picked up a proof of stremf and those are forbidden, trigger a death for doing so
            if (incomingItem.ArchetypeName.Contains("proof_of_stremf") && dmPay2Lose.GetModifier(EPay2LoseModifiers.bs_proofs_kill) > 0 && this is dmHero)
            {
                dmHero h = this as dmHero;

                dmAudio.PlayFX("p2l_choice", 0);
                this.TakeDamage(this.maxHealth * 10, this);

                string strOut = null;
                string strDesc = null;
                this.GetNameAndDescription(ref strOut, ref strDesc, true);

                dmPay2Lose.SetForcedEpitaph(h.GetHeroNameAndTitle(false) + ", touched a ^oProof of Stremf^7 -- and was immediately struck dead.", true); 
                 
                return false;
            }

            // Durability penalties apply to every item that passes the check, including vanilla
            // items.
            P2L_ApplyItemModifiers(incomingItem);

            return true;
        }

        // Similar, but intended for the case where you don't have an "incoming/outgoing" item or other event, you just want to check all the modifiers for an item.
        protected void P2L_ApplyItemModifiers(dmItem incomingItem)
        {
            // Apply P2L modifiers.
            int weaponDura = dmPay2Lose.GetModifier(EPay2LoseModifiers.weapon_durability);
            // Fists are excluded because they are built-in weapons, not pickups.
            if (weaponDura > 0 && incomingItem is dmWeapon && !(incomingItem is dmFist))
            {
                dmWeapon weap = incomingItem as dmWeapon;
                weap.iMaxDurability = weaponDura; // yes even vanilla items will have their dura overridden here if the flag is set
                // A remaining durability of 0 is treated as brand new and reset to the new
                // maximum. Otherwise the remaining value is capped at the maximum, which may have
                // gone down.
                if (weap.iRemainingDurability == 0)
                {
                    // Did something modify this weapon's quality without overriding its remaining durability? We can't be sure.
                    // Solution: we bail an item out for being brand new (no remaining durability set) by flooring it at max durability
                    weap.iRemainingDurability = weap.iMaxDurability;
                }
                else
                {
                    // P2L can always lower max (i.e. our dim_needles rarity per boss reductions), so always cap to whichever durability is lower, max or remaining.
                    weap.iRemainingDurability = Math.Min(weap.iRemainingDurability, weap.iMaxDurability);
                }
            }
        }

        public void BreakItemWithParticle(dmItem breakItem)
        {
            dmGame game = dmUtilities.theGame;

            // The item is removed with true, as in other full removals. The particle effects are
            // spawned at the creature's location afterwards.
            this.RemoveItemFromInventory(breakItem, true);

            dmEmitter alertEmitter = game.SpawnEmitterFromArchetype("emitter_item_break_alert");
            alertEmitter.Location = Location;

            dmEmitter explodeEmitter = game.SpawnEmitterFromArchetype("emitter_item_break_explosion");
            explodeEmitter.Location = Location;
        }

        /*****************************
         * TELEKINETIC TOSS ABILITIES
         * ***************************/
        // Remove any untossable pieces from the list.
        public int GetNumTossableArmor()
        {
            // Prunes entries that can no longer be thrown before counting, so the count reflects
            // what is actually available.
            tkArmorTossable.RemoveAll(w => !w.CanBePsychoTossed());
            return tkArmorTossable.Count;
        }

        // Remove any untossable pieces from the list.
        public int GetNumTossableWeapons()
        {
            tkWeaponsTossable.RemoveAll(w => !w.CanBePsychoTossed());
            return tkWeaponsTossable.Count;
        }

        public dmItem GetNextTossableArmor()
        {
            if (tkArmorTossable.Count == 0) 
            { 
                return null;
            }

            dmItem chosenOne = null;
            while (chosenOne == null && tkArmorTossable.Count > 0)
            {                
                // Picks at random, then removes the pick. Untossable picks are discarded and the
                // loop tries again until the list is empty.
                chosenOne = tkArmorTossable[(dmUtilities.RandomInt() % tkArmorTossable.Count)];
                tkArmorTossable.Remove(chosenOne);
                if (!chosenOne.CanBePsychoTossed())
                {
                    chosenOne = null;
                }
            }

            if (chosenOne != null)
            {  
                // A chosen item leaves the inventory with false, unlike breaking or purging, which
                // pass true.
                this.RemoveItemFromInventory(chosenOne, false);
            }

            return chosenOne;
        }

        public dmItem GetNextTossableWeapon()
        {
            if (tkWeaponsTossable.Count == 0) 
            { 
                return null;
            }

            dmItem chosenOne = null; 
            while (chosenOne == null && tkWeaponsTossable.Count > 0)
            {                
                chosenOne = tkWeaponsTossable[(dmUtilities.RandomInt() % tkWeaponsTossable.Count)];
                tkWeaponsTossable.Remove(chosenOne);
                if (!chosenOne.CanBePsychoTossed())
                {
                    chosenOne = null;
                }
            }

            if (chosenOne != null)
            { 
                this.RemoveItemFromInventory(chosenOne, false);
            }

            return chosenOne;
        }

        // Stores a reference to the emitter we need to turn off later.
        public TKOrbitingItem AddItemToTKOrbit(dmItem item, dmEmitter emitter)
        {
            TKOrbitingItem t = new TKOrbitingItem();
            t.item = item;
            t.emitter = emitter;
            // Orbit order is first in, first out; GetAndRemoveTopOrbitingItem always takes index
            // 0.
            this.tkOrbitingItems.Add(t);
            return t;
        }

        public int NumTKItemsInOrbit()
        {
            return this.tkOrbitingItems.Count;
        }

        // Returns the TKOrbitingItem which contains the type of object that we're going to throw (dmItem) and the emitter that we need to kill to make it fly off
        public TKOrbitingItem GetAndRemoveTopOrbitingItem()
        {
            if (tkOrbitingItems.Count == 0)
            {
                return null;
            }
            TKOrbitingItem t = tkOrbitingItems[0];
            tkOrbitingItems.Remove(t);
            return t;
        }

        /*****************************
        * SCRIPTING VARS
        * ***************************/
        public void SetScriptVar_Old(string strKey, string strValue, dmScriptVar.EVarFlags_Action e = 
                dmScriptVar.EVarFlags_Action.action_none)
        {
            // Without flags the value goes into the old string store; with any flag, it goes to
            // the typed script-var system.
            if (e == dmScriptVar.EVarFlags_Action.action_none)
            {
                scriptVars_Strings[strKey] = strValue;
            }
            else
            {
                SetScriptVar_String(strKey, strValue, e);
            }
        }
        
        public string GetScriptVar(string strKey)
        {
            // Look in the old string vars first, then fall back to the general script vars
            string strOut;
            // An empty old value counts as missing and falls back to the typed vars. A stored
            // empty string therefore never wins over a typed value.
            scriptVars_Strings.TryGetValue(strKey, out strOut);
            if (string.IsNullOrEmpty(strOut))
            {
                dmScriptVar sv;
                scriptVars.TryGetValue(strKey, out sv);
                if (sv != null)
                {
                    return sv.GetValue().ToString();
                }
            }
            return strOut;
        }

        public bool IsItemInInventory( dmItem checkItem )
        {
            foreach (dmItem i in this.inventoryList)
            {
                // Matched by ID, so a different instance with the same ID counts as present.
                if (i.m_id == checkItem.m_id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsItemInInventory( string itemArchetype )
        {
            // The bucket count is used whenever the key exists, even at zero. The linear scan runs
            // only for archetypes that have never been bucketed.
            if (this.dictionaryHeldItemBuckets.ContainsKey( itemArchetype))
            {
                return this.dictionaryHeldItemBuckets[itemArchetype] > 0;
            }

            foreach (dmItem i in this.inventoryList)
            {
                if (i.ArchetypeName == itemArchetype)
                {
                    return true;
                }
            }
            return false;
        }

        // Because this isn't a observable collection, it's necessary to call this to cull the list after deleting its items elsewhere
        public void PurgeAllRemovedItemsFromInventory()
        {
            // This loop is split into 2 because it will throw an exception if we
            // try to remove something from inventory while iterating over its contents
            List<dmItem> itemsToRemove = inventoryList.Where(i => i.bRemove).ToList();
            foreach (dmItem i in itemsToRemove)
            {
                RemoveItemFromInventory(i, true);
            }
        }

        public void RemoveAllVanishingItems()
        {
            // Avoid queueing a copy if none of our items vanish
            if (!inventoryList.Any(i => i.bVanishOnAreaChange))
            {
                return;
            }

            // Since we are changing our inventory during this loop, we need to
            // create a copy in this instance
            List<dmItem> itemsToRemove = new List<dmItem>();
            dmUtilities.AddAllItemsFrom(itemsToRemove, inventoryList);
            foreach (dmItem i in itemsToRemove)
            {
                if (i.bVanishOnAreaChange)
                {
                    int mybulk = i.GetBulkCount();
                    // The bulk count is zeroed before removal so that a vanishing stack leaves
                    // nothing behind.
                    i.ChangeBulkCount(mybulk * -1);
                    RemoveItemFromInventory(i, true);
                }
            }
        }

        public void RemoveAllUnequippedItemsFromInventory()
        {
            // Since we are changing our inventory during this loop, we need to
            // create a copy in this instance
            List<dmItem> itemsToRemove = new List<dmItem>();
            dmUtilities.AddAllItemsFrom(itemsToRemove, inventoryList);
            foreach (dmItem i in itemsToRemove)
            {
                // Equipped items survive; only bag contents are removed.
                if (!i.bEquipped)
                {
                    RemoveItemFromInventory(i, true);
                }
            }
        }

        public void ClearNewStatusFromInventoryItems()
        {
            foreach (dmItem i in inventoryList)
            {
                i.bNewItem = false;
            }
        }

        public void PurgeInventory()
        {
            foreach (dmItem i in inventoryList)
            {
                // Items are only flagged and the list is cleared. Buckets, lookups, the
                // telekinesis lists and step-script lists are not updated here.
                i.bRemove = true;
            }
            inventoryList.Clear();
        }
    }
}
