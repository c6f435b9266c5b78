/*
 * Sets up a creature after it is created or loaded, reads its data definition, and drives its
 * movement, resource pools, consumable use and equip checks. After creation, PostCreateCleanup
 * applies archetype perks, resolves the allegiance and loads special powers. After a save is
 * loaded, PostLoadCleanup rebinds equipped items by inventory ID and re-links status effects, the
 * anchor and the keeper. It then rebuilds the type and archetype lookups. Pathing treats
 * currentPath as a stack of steps: the Plot methods pop the next step into desiredLocation,
 * StepTowardDesiredLocation moves there, and YourPathIsBad wipes the plan when a move fails.
 * CanPathThroughTile is the passability test that the escape step and the path checks share.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Reflection;

namespace DungeonMans
{
    public partial class dmCreature : dmUpdateActor
    {
        #region Game Cleanup
        /// <summary>
        /// Runs the base cleanup first, then applies the perks named by "addperk" keys and resolves
        /// the allegiance name. Special powers load last. BuildFromEntityDef only stores these
        /// names, so they are turned into game objects here.
        /// </summary>
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();

            dmGame myGame = dmUtilities.theGame;

            if (strPerksToApplyFromArchetype != null && strPerksToApplyFromArchetype.Count > 0)
            {
                foreach (var strPerkArchetype in strPerksToApplyFromArchetype)
                {
                    // The lookup result is cast with "as", so a name that resolves to something
                    // other than a dmPerk reaches AssignPerk as null.
                    AssignPerk((myGame.GetGameSystemDataArchetype(strPerkArchetype) as dmPerk));
                }
            }

            // An allegiance left null or empty by the definition falls back to
            // "allegiance_dungeonmans" before the lookup.
            if (strMyAllegiance == null || strMyAllegiance == "")
            {
                strMyAllegiance = "allegiance_dungeonmans";
            }
            // This is a direct cast, so a name that resolves to something other than a
            // dmAllegiance throws InvalidCastException here.
            myAllegiance = (dmAllegiance)myGame.GetGameSystemDataArchetype(strMyAllegiance);

            LoadUpSpecialPowers(myGame);
        }

		/// <summary>
		/// The order of steps matters. Equipped items are rebound from saved IDs first, then status
		/// effects, powers and the anchor are re-linked. Inventory items and the base class are
		/// cleaned up next, and only then is the equipped flag recalculated and pets culled. The
		/// keeper and health follow, and the lookups are rebuilt last. Clearing
		/// bNeedPostLoadCleanup at the end marks the work as done.
		/// </summary>
		public override void PostLoadCleanup(dmGame theGame) {
			// Go through all of our equipped item's id's and load them manually. We need to do this here
			// because load order can't guarentee that our inventory items are loaded yet
			// NOTE: InvID 0 is a generic filler ID, and is not a valid item to equip here.
			for (ESlot i = ESlot.ES_Head; i < ESlot.ES_MAX; i++)
			{
                // Each slot from ES_Head up to, but not including, ES_MAX looks up its saved item
                // ID in the inventory. An ID with no match gives null, which skips both branches
                // below.
                dmItem equipFromInventoryList = FindItemByInventoryID(idEquippedItems[(int)i]);
                if (equipFromInventoryList is dmEquippable)
                {
                    // Did an inventory cleanup sneak in here and equip them for us? 
                    bool bWasEquippedIndependently = false;
                    // The scan covers every slot, not only slot i, so an item that was already
                    // placed in another slot still counts as equipped and is not equipped twice.
                    for (int iSlot = 0; iSlot < (int)ESlot.ES_MAX; iSlot++) {
                        if (equippedItems[iSlot] == equipFromInventoryList) {
                            bWasEquippedIndependently = true;
                        }
                    }
                    
                    // If not, hammer them in here.
					if (!bWasEquippedIndependently && !EquipItemInSlot(equipFromInventoryList, i))
					{
                        // When EquipItemInSlot refuses the item, its equipped flag is cleared and
                        // it goes back into the inventory list, so it is not lost.
                        equipFromInventoryList.bEquipped = false;

                        AddItemToInventoryList(equipFromInventoryList);
					}
                }

                // Item id of 0 is valid in this case, we just don't have an item in that slot.
                else if (equipFromInventoryList != null && idEquippedItems[(int)i] > 0)
                {
                    // A non-equippable item found under a positive saved ID is only written to the
                    // log. Nothing is equipped in that slot.
                    theGame.AddStringToLog("^1" + equipFromInventoryList.Name + " was found in equip slot " + i.ToString() + ", whoops.");
                }
			}

            foreach (dmStatusEffect effect in statusEffects)
            {
                // We need to check these loaded status effects in case they were archetype
                // effects thAat we hadn't linked with the base class yet
                effect.NotifyAdded(this);

                // Player load has a similar check for his specials, make sure they still work !
                effect.CheckForAppliedEmitter();
            }

            // The list is cleared first, so after reloading it holds only what LoadUpSpecialPowers
            // adds on this load.
            specialPowers.Clear();
            LoadUpSpecialPowers(theGame);

            // Saved anchor IDs: -1 means theGame.dungeonMans, 0 leaves anchorActor unchanged, and
            // any other value is looked up as an actor ID.
            if (iAnchorActorLoadID == -1)
            {
                anchorActor = theGame.dungeonMans;
            }
            else if (iAnchorActorLoadID != 0)
            {
                anchorActor = dmUtilities.GetGameActorByID(iAnchorActorLoadID);
            }

            foreach (dmItem item in inventoryList)
            {
                // Each inventory item gets its own post-load pass before the base class runs its
                // pass.
                item.PostLoadCleanup(theGame);
            }

            base.PostLoadCleanup(theGame);

            // This runs after the equip pass above, so the flag reflects the items that are now
            // equipped.
            RecalculateCurrentEquippedFlag();

            // Get rid of stale pets, but don't blow out all lists.
            CullDeadOrNulledPetsFromList();

            // A negative keeper ID leaves myKeeper as it is. The "as" cast gives null when the
            // found actor is not a dmCreature.
            if (keeperIDDuringGameLoad >= 0)
            {
                myKeeper = dmUtilities.GetGameActorByID(keeperIDDuringGameLoad) as dmCreature;
            }

            // override the value stored by save games in the hokey attempt 
            // to fix max health issues
            if (healthFromSaveGame > health)
            {
                // This can only raise health, and never above maxHealth. Example: saved 80,
                // current 50, max 70 gives health 70; saved 40 with current 50 changes nothing.
                health = Math.Min(healthFromSaveGame, maxHealth);
            }

            // The lookups are built last so they include any item that was put back into the
            // inventory during the equip pass.
            UpdateItemLookups();
            bNeedPostLoadCleanup = false;
        }

        /// <summary>
        /// Builds two lookups from inventoryList, one keyed by runtime type and one by archetype
        /// name. ToLookup takes a snapshot, so later inventory changes are not seen until this runs
        /// again.
        /// </summary>
        private void UpdateItemLookups()
        {
            lookupByType = inventoryList.ToLookup(i => i.GetType(), i => i);
            lookupByArchetype = inventoryList.ToLookup(i => i.ArchetypeName, i => i);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            return base.EncroachedBy(encroacher, theGame);
        }

        public override void SeenBy(dmCreature viewer, dmGame theGame)
        {
            base.SeenBy(viewer, theGame);
        }
        #endregion

        /// <summary>
        /// Resets the definition's counter, then walks its key/value pairs with each key
        /// lowercased. Prefix keys (tag, power, championpower, onlymove, addperk) may repeat, and
        /// each occurrence appends to a list. Any key containing "scriptvar" sets a script
        /// variable, and the rest are matched exactly in the switch. Every branch calls def.Advance
        /// once, so the loop moves on even for unknown keys. The base class then reads the same
        /// definition.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
			string value = null;
			string key = null;

            def.ResetCounter();
			while (def.GetKeyAndValue(ref key, ref value))
			{
                key = key.ToLowerInvariant();

                // Matching on the prefix lets keys such as "tag1" and "tag2" each add a tag.
                // "championpower" starts with "c", so it never falls into the "power" branch.
                if (key.Length >= 3 && key.Substring(0, 3) == "tag")
                {
                    string newTag = value.ToLowerInvariant();
                    tags.Add(newTag);

                    def.Advance();
                }
                else if (key.Length >= 5 && key.Substring(0, 5) == "power")
                {
                    string newPower = value.ToLowerInvariant();
                    strPowersToLoad.Add(newPower);

                    def.Advance();
                }
                else if (key.Length >= 13 && key.Substring(0, 13) == "championpower")
                {
                    string newPower = value.ToLowerInvariant();
                    strChampionOnlyPowers.Add(newPower);

                    def.Advance();
                }

                else if (key.Length >= 8 && key.Substring(0, 8) == "onlymove")
                {
                    // Names are uppercased to match TerrainType members, so "tt_water" parses as
                    // TT_WATER. Enum.Parse throws on a name that is not a member.
                    var newTerrain = value.ToUpperInvariant();
                    exclusiveTerrain.Add((TerrainType)Enum.Parse(typeof(TerrainType), newTerrain));
                    def.Advance();
                }
                else if (key.Length >= 7 && key.Substring(0, 7) == "addperk")
                {
                    // A creature can have multiple perks from data
                    string newPerk = value.ToLowerInvariant();

                    // The list is created only on first use. When no addperk key is present it
                    // stays null, which PostCreateCleanup checks for.
                    if (strPerksToApplyFromArchetype == null)
                    {
                        strPerksToApplyFromArchetype = new List<string>();
                    }
                    strPerksToApplyFromArchetype.Add(newPerk);

                    def.Advance();
                }
                else if (key.Contains("scriptvar"))
                {
                    // The value is read as "name,value": only the first two comma-separated parts
                    // are used. A value with no comma throws IndexOutOfRangeException at vals[1].
                    var vals = value.Split(',');
                    SetScriptVar_String(vals[0], vals[1]);
                    def.Advance();
                }
                else
                {
                    switch (key)
                    {
                        case "fact1":
                            // Fact values keep their original case, unlike most fields here, which
                            // are lowercased.
                            strFacts[0] = value;
                            break;
                        case "fact2":
                            strFacts[1] = value;
                            break;
                        case "fact3":
                            strFacts[2] = value;
                            break;
                        case "attack_sfx":
                            strAttackSfx = value.ToLowerInvariant();
                            break;
                        case "ranged_sfx":
                            strRangedAttackSfx = value.ToLowerInvariant();
                            break;
                        case "die_sfx":
                            strDieSfx = value.ToLowerInvariant();
                            break;
                        case "rangedattackburst":
                            // For lots-o-arrows, basically
                            strRangedAttackBurstCount = value;
                            break;
                        case "gibtype":
                            strGibType = value.ToLowerInvariant();
                            break;
                        case "base_defeatarmor":
                            baseDefeatArmor = dmUtilities.GetIntValue(value);
                            break;
                        case "base_defeatparry":
                            baseDefeatParry = dmUtilities.GetIntValue(value);
                            break;
                        case "base_defeatblock":
                            baseDefeatBlock = dmUtilities.GetIntValue(value);
                            break;
                        case "level":
                            iLevel = dmUtilities.GetIntValue(value.ToLowerInvariant());
                            break;
                        case "baseapgain":
                            baseAPGainPerTurn = dmUtilities.GetIntValue(value.ToLowerInvariant());
                            break;
                        // For things like Lord Pickles King of the Pickle People
                        case "rangedattacksprite":
                            rangedAttackSpriteName = value;
                            break;
                        case "rangedattackparticle":
                            rangedAttackParticleName = value;
                            break;

                        // For monsters when weapons are too close.
                        case "tooclosedistance":
                            // A whole number is parsed and stored in a float field, so fractional
                            // distances cannot come from data.
                            fTooCloseDistance = dmUtilities.GetIntValue(value.ToLowerInvariant());
                            break;

                        // For Ire mechanics.
                        case "fleevalue":
                            iFleeValue = dmUtilities.GetIntValue(value.ToLowerInvariant());
                            break;
                        case "ragevalue":
                            iRageValue = dmUtilities.GetIntValue(value.ToLowerInvariant());
                            break;

                        case "allegiance":
                            strMyAllegiance = value.ToLowerInvariant();
                            break;

                        case "threat":
                            iGeneratedThreat = dmUtilities.GetIntValue(value.ToLowerInvariant());
                            break;
                        case "nametable":
                            strNameGeneration = value.ToLowerInvariant();
                            break;
                        case "banter":
                            strBanterTag = value.ToLowerInvariant();
                            break;
                        case "basicattackparticle":
                            strBasicAttackParticle = value.ToLowerInvariant();
                            break;
                        case "editor":
                            strEditorDataString = value.ToLowerInvariant();
                            break;
                        case "knowledge":
                            // The value is lowercased before a case-sensitive Enum.Parse, so it
                            // matches only an enum member spelled in lowercase; anything else
                            // throws.
                            monsterKnowledgeType = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), value.ToLowerInvariant());
                            break;
                        case "inanimate":
                            // The presence of the key alone sets the flag; its value is ignored.
                            bInanimateObject = true;
                            break;
                        case "gender":
                            var genderString = value.ToLowerInvariant();

                            // A gender string not listed in any branch leaves gender unchanged.
                            if (genderString == "male" || genderString == "mans")
                            {
                                gender = CreatureGender.male;
                            }
                            else if (genderString == "female" || genderString == "ladymans" || genderString == "lady")
                            {
                                gender = CreatureGender.female;
                            }
                            else if (genderString == "creature" || genderString == "monster")
                            {
                                gender = CreatureGender.creature;
                            }
                            else if (genderString == "none")
                            {
                                gender = CreatureGender.other;
                            }

                            break;
                    }

                    // This one Advance covers every switch case, including keys that match no
                    // case.
                    def.Advance();
                }
            }

            base.BuildFromEntityDef(def);
        }
        #region Help Behavior
        // Choose based on help action, or generally what is the best direction I can go
        public virtual LocValue BestNextEscapeStep(LocValue locToHideFrom, dmGame theGame)
        {
            // Tries the neighbour in each compass direction and keeps the passable one with the
            // largest squared distance from locToHideFrom; squared distance keeps the same order
            // as true distance. Example: standing at (5,5) and fleeing (4,5), neighbour (6,5)
            // scores 4 and (5,6) scores 2, so (6,5) wins if passable. On a tie the earlier
            // direction wins. If no neighbour is passable, the current Location is returned.
            LocValue newLoc = new LocValue();
            newLoc = Location;

            // Starting at zero means a neighbour standing exactly on the threat can never be
            // chosen.
            float farthestDistance = 0.0f;
            for (int iDirection = 0; iDirection < (int)CompassDirection.MAX; ++iDirection)
            {
                Vector2 bestLocation = (Vector2)Location;
                var checkThisVector = dmUtilities.GetVectorFromCompassDirection((CompassDirection)iDirection);
                bestLocation += checkThisVector;

                float fDistanceFromThreat = ((Vector2)locToHideFrom - bestLocation).LengthSquared();

                float fCost = 0.0f;
                if (CanPathThroughTile(theGame.theCurrentLevel.GetTile((LocValue)bestLocation), ref fCost))
                {
                    if (fDistanceFromThreat > farthestDistance)
                    {
                        newLoc = (LocValue)bestLocation;
                        farthestDistance = fDistanceFromThreat;
                    }
                }
            }

            return newLoc;
        }
        #endregion
        #region Path Behavior
        // This will probably get crufty along the way, should centralize nicely though
        public virtual void YourPathIsBad()
        {
            // Drops the whole plan: the step stack, both target locations and the goal object. The
            // next plot therefore starts from scratch.
            currentPath.Clear();

            desiredLocation.Invalidate();
            goalLocation.Invalidate();
            
            goalObject = null;
        }

        /// <summary>
        /// When goalLocation has no tile, the goal falls back to the desired tile and then to the
        /// creature's own tile. A queued step is popped and checked. A search runs when no steps
        /// remain and the creature is not at the goal: the local search first, then the full-level
        /// FindBestPath only if the local one fails. bCantFindPath ends true only when every search
        /// attempted in this call failed.
        /// </summary>
        public virtual void PlotPathTowardGoalLocation(dmGame theGame)
        {
            bCantFindPath = false;
            wgWorldData theLevel = theGame.theCurrentLevel;

            WorldTile sourceTile = theLevel.GetTile(Location);
            // This lets us path to an adjacent tile when our goal is occupied
            WorldTile goalTile = theLevel.GetTile(goalLocation);
            WorldTile desiredTile = theLevel.GetTile(desiredLocation);

            if (goalTile == null)
            {
                if (desiredTile == null)
                {
                    goalTile = sourceTile;
                }
                else
                {
                    goalTile = desiredTile;
                }
            }

            if (currentPath.Count > 0)
            {
                var pathLoc = currentPath.Pop();
                desiredLocation = pathLoc;

                float fUsThrowAway = 0.0f;

                // Logically this should never happen unless something weird is going on, 
                // in which case plot a new path
                if (desiredTile == null || !CanPathThroughTile(desiredTile, ref fUsThrowAway) || desiredLocation.FlatTileDistanceFrom(Location) > 1)
                {
                    currentPath.Clear();

                    desiredLocation.Invalidate();
                    bCantFindPath = !theGame.theCurrentLevel.FindBestPath_Local(sourceTile, goalTile, this, false, Location);
                }
            }

            // Nowhere to go
            if (currentPath.Count == 0 && Location != goalLocation)
            {
                // Falls back to searching the whole level only when the cheaper local search
                // reports failure.
                bCantFindPath = !theGame.theCurrentLevel.FindBestPath_Local(sourceTile, goalTile, this, false, Location);

                if (bCantFindPath)
                {
                    bCantFindPath = !theGame.theCurrentLevel.FindBestPath(sourceTile, goalTile, this);
                } 
            }

            // In case pathing failed us
            if (!desiredLocation.IsValid() && currentPath.Count > 0)
            {
                // Get the next loc in the path
                desiredLocation = currentPath.Pop();
            }

            // Steps equal to the current tile are skipped, so the creature never tries to move
            // onto itself. If the stack empties, desiredLocation may stay equal to Location.
            while (desiredLocation == Location && currentPath.Count > 0)
            {
                desiredLocation = currentPath.Pop();
            }
        }

        /// <summary>
        /// goalObject is dereferenced straight away, so it must be non-null. A new search runs when
        /// there are no steps and the creature is not at the goal. It also runs whenever
        /// goalObject.Location differs from goalLocation, and that second test is checked on every
        /// call. The local search comes before the full-level search, as in
        /// PlotPathTowardGoalLocation.
        /// </summary>
        public virtual void PlotPathTowardGoalObject(dmGame theGame)
        {
            bCantFindPath = false;

            if (Location == goalLocation || Location == goalObject.Location)
            {
                // We're already where we eventually want to be, stop moving there.
                desiredLocation = Location;
                return;
            }
            // Nowhere to go
            if ((currentPath.Count == 0 && Location != goalLocation) || goalObject.Location != goalLocation)
            {
                // First test everything not stupidly far away
                bCantFindPath = !theGame.theCurrentLevel.FindBestPath_Local(theGame.theCurrentLevel.GetTile(Location), theGame.theCurrentLevel.GetTile(goalObject.Location), this, false, Location);

                // fallback to pathing the entire lvl
                if (bCantFindPath)
                {
                    bCantFindPath = !theGame.theCurrentLevel.FindBestPath(theGame.theCurrentLevel.GetTile(Location), theGame.theCurrentLevel.GetTile(goalObject.Location), this);
                } 
            }

            // Pops exactly one step. Unlike the goal-location version, this does not skip steps
            // equal to the current tile.
            if (currentPath.Count > 0)
            {
                var pathLoc = currentPath.Pop();
                desiredLocation = pathLoc;
            }
        }

        /// <summary>
        /// Facing changes only when the step has a horizontal component; a purely vertical step
        /// keeps the previous facing.
        /// </summary>
        public virtual void StepTowardDesiredLocation(dmGame theGame)
        {
            if (desiredLocation.X > Location.X)
            {
                bFacingRight = true;
            }
            else if (desiredLocation.X < Location.X)
            {
                bFacingRight = false;
            }

            if (!theGame.MoveActorToTile(this, desiredLocation.X, desiredLocation.Y))
            {
                // When the move fails and "keeppath_door" is "true", the flag is reset to "false"
                // and the path is kept for this one failure. Any other failed move wipes the path.
                if (GetScriptVar("keeppath_door") == "true")
                {
                    SetScriptVar_Old("keeppath_door", "false", dmScriptVar.EVarFlags_Action.action_none);
                    return;
                }
                YourPathIsBad();
            }
        }
        #endregion

        #region Door Behavior
        // Defaults to false in case child creatures do not implement this. Which is true for my Saur Sisters.
        public virtual bool CanUnlockDoor(dmDoor door, dmGame theGame)
        {
            // The base creature never unlocks doors; subclasses override this to allow it.
            return false;
        }

        /// <summary>
        /// The default rule lets a creature pass any door that is not locked.
        /// </summary>
        public virtual bool CanOpenDoor(dmDoor door)
        {
            // Default behavior
            if (door.bLocked)
            {
                return false;
            }

            return true;
        }

        public virtual void OpenDoor(dmDoor door, dmGame theGame)
        {
            // gates and doors know how to figure out their own messes, since you can never use
            // them from the other side anyways
        }
        #endregion

        #region Pathing Functions
        /// <summary>
        /// Checks run in order: clipped tile, wall or sky, the fixed mountain and water ban, the
        /// exclusive-terrain whitelist, then the objects on the tile. The fixed terrain test comes
        /// first, so a creature whose exclusiveTerrain lists TT_WATER still cannot path through
        /// water here.
        /// </summary>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped)
                return false;

            // Walls and SKY are full out no
            if (tile.IsWall() || tile.IsSky())
            {
                return false;
            }

            if (tile.iTerrain == TerrainType.TT_FORESTMOUNTAIN || tile.iTerrain == TerrainType.TT_MOUNTAIN || tile.iTerrain == TerrainType.TT_WATER)
            {
                return false;
            }

            // e.g., if I'm a sausage I cannot walk on land
            if (exclusiveTerrain != null && exclusiveTerrain.Count > 0)
            {
                if (!exclusiveTerrain.Contains(tile.iTerrain))
                {
                    return false;
                }
            }

            // Doors pass when CanOpenDoor allows. A blocking obstacle creature that is an enemy
            // stays passable but adds 10 to fExtraCost and is stored in obstacleBlockingMyPath;
            // the last one seen wins. A blocking obstacle creature that is not an enemy, or any
            // other blocking object, makes the tile impassable. The cost adds to the caller's
            // value, so two enemy obstacles add 20.
            foreach (dmObject worldObject in tile.ContainedObjects())
            {
                if (worldObject is dmDoor)
                {
                    dmDoor door = (dmDoor)worldObject;

                    if (CanOpenDoor(door))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (worldObject is dmObstacleCreature && worldObject.bBlockTileEntry)
                {
                    dmObstacleCreature obstacle = (dmObstacleCreature)worldObject;

                    // If the object is a bad guy, avoid it and his allegiance
                    // I never know why these need to be backwards, but Hostile to Ally aggro happens fine this way.
                    if (obstacle.IsEnemyOf(strMyAllegiance))
                    {
                        obstacleBlockingMyPath = obstacle;

                        fExtraCost += 10f;
                    }
                    // Else, who cares whatever who cares
                    else
                    {
                        return false;
                    }
                }
                // For objects like props, etc.
                else if (worldObject.bBlockTileEntry)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Resource Management
        /// <summary>
        /// A zero amount returns 0 at once. The value returned is the real change after clamping to
        /// 0..maxMana, and it can be negative for a drain.
        /// </summary>
        public virtual int GiveMana(int givenMana)
        {
            if (givenMana == 0)
            {
                return 0;
            }

            int manaBefore = mana;

            // MADNESS_MODE
            if ((enabledClassFeatures & (ulong)ClassFeatures.madman) > 0)
            {
                // The madman bonus is a fifth of the amount, but at least 1. Example: 12 becomes
                // 14. For a drain of -10 the bonus is Math.Max(-2, 1) = 1, giving -9.
                int iMadmanBonus = Math.Max(givenMana / 5, 1);

                givenMana += iMadmanBonus;
            }

            // Pay 2 Lose
            int iMod_RecoveryDown = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_recovery_down);
            if (iMod_RecoveryDown > 0 && givenMana > 0)
            {
                // The modifier is the percentage that is kept. Example: modifier 30 on 14 gives
                // (int)4.2 = 4. A positive grant never drops below 1.
                givenMana = (int)(givenMana * (iMod_RecoveryDown * 0.01f));
                
                if (givenMana <= 0) 
                {
                    givenMana = 1;
                }
            }


            mana += givenMana;
            if (mana > maxMana)
            {
                mana = maxMana;
            }
            if (mana < 0)
            {
                mana = 0;
            }

            return mana - manaBefore;
        }

        /// <summary>
        /// Here the modifier is the percentage removed, unlike GiveMana. Example: modifier 30 on 10
        /// gives 10 - 3 = 7. A positive grant is kept at least 1. Negative amounts are shrunk the
        /// same way.
        /// </summary>
        public virtual int GiveStamina(int givenStam)
        {
            int before = stamina;
            int givenBefore = givenStam;

            int iMod_RecoveryDown = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_recovery_down);
            if (iMod_RecoveryDown > 0)
            {
                givenStam -= (int)(givenStam * (iMod_RecoveryDown * 0.01f));
            }
            if (givenBefore > 0 && givenStam < 1)
            {
                givenStam = 1;
            }

            stamina += givenStam;
            if (stamina > maxStamina)
            {
                stamina = maxStamina;
            }
            if (stamina < 0)
            {
                stamina = 0;
            }

            // The result is floored at 0, so a drain reports 0 even though stamina fell.
            return Math.Max(stamina - before, 0);
        }

        /// <summary>
        /// Returns the new verve total, not the amount gained. A creature with no "psychomanser"
        /// entry in ranksPerMastery gets 0 and no change.
        /// </summary>
        public virtual int GiveVerve(int iGiveMe)
        {
            // Gate behind having a psychic aptitude.
            if (!ranksPerMastery.ContainsKey("psychomanser"))
            {
                return 0;
            }

            verve += iGiveMe;
            if (verve > maxVerve)
            {
                verve = maxVerve;
            }
            else if (verve < 0)
            {
                verve = 0;
            }

            return verve;
        }

        /// <summary>
        /// Unlike GiveVerve, this is not gated on mastery. It clamps the value to 0..maxVerve and
        /// returns the result.
        /// </summary>
        public virtual int SetVerve(int iSet)
        {
            verve = iSet;

            if (verve > maxVerve)
            {
                verve = maxVerve;
            }
            else if (verve < 0)
            {
                verve = 0;
            }

            return verve;
        }

        /// <summary>
        /// Clamps to 0..maxIre and returns the real change, which is negative for a loss.
        /// </summary>
        public virtual float GiveIre(float givenIre)
        {
            float iireBefore = ireValue;
            ireValue += givenIre;
            if (ireValue > maxIre)
            {
                ireValue = maxIre;
            }
            else if (ireValue < 0)
            {
                ireValue = 0;
            }

            return ireValue - iireBefore;
        }

        /// <summary>
        /// Only positive amounts do anything; others return 0. fHealingBonus scales the amount as a
        /// fraction. Example: 10 with a bonus of 0.5 heals 15, and with -0.5 heals 5. The result is
        /// capped at maxHealth, and the real gain is returned.
        /// </summary>
        public virtual int GiveHealth(int givenHealth, bool bPowerThroughWounds = false)
        {
            int healthBefore = health;
            if (givenHealth > 0)
            {
                // Add bonuses/minus based on debilitating bad-effect modifiers.
                givenHealth += (int)(givenHealth * battleDataCache.fHealingBonus);

                health += givenHealth;
                if (health > maxHealth)
                {
                    health = maxHealth;
                }
            }
            
            return health - healthBefore;
        }

        /// <summary>
        /// Subtracts only positive amounts, and health is not floored here, so it can go below
        /// zero. The amount passed in is returned unchanged.
        /// </summary>
        public virtual int GiveDamage(int givenDamage)
        {
            if (givenDamage > 0)
            {
                health -= givenDamage;
            }

            return givenDamage;
        }
        #endregion

        #region Scoring, Rating, and Quantifying
        // This should be the spell power done by a pure mage type character, anywhere from a BitWizard to a SpellSlinger
        // if less multiplying effects are applied (Focusedness, Equipment with negative multipliers, etc, which only happen
        // on the player atm).
        public override float DetermineMagicScore()
        {
            // Recalculates the battle cache only when it is missing or dirty, then returns the
            // cached spell power.
            if (battleDataCache == null || battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }

            return battleDataCache.iSpellPower;
        }
        #endregion

        #region Inventory Helpers
        #region Consumable/Item Useage
        /// <summary>
        /// Requires iCurrentAP of at least 100 unless bDontChargeAP is set. Every on-use script in
        /// the battle cache runs first, and if any returns null or false the use is abandoned. An
        /// abandoned use consumes nothing, spends no AP and skips RecalculateStats. Otherwise the
        /// item's status effects are applied. The item then either finishes now or is chambered,
        /// depending on whether it names powers.
        /// </summary>
        public virtual void UseConsumable(dmConsumable useMe, dmGame theGame, bool bDontChargeAP = false)
        {
            if (useMe != null)
            {
                if (iCurrentAP >= 100 || bDontChargeAP == true)
                {
                    // Run this check availablity of every time we do anything, this isn't the most efficient check but it's important it happen everything anything AP is used
                    CachedBattleData myCachedData = GetBattleData();
                    bool usedUp = true;
                    for (int i = 0; i < myCachedData.strOnUseConsumableScripts.Count; i++)
                    {
                        // Script names get the "dmscript_" prefix added when missing. Each script
                        // is found by reflection as a public method on dmSpecialPower and invoked
                        // on a fresh instance with (this, useMe). A name with no matching method
                        // makes GetMethod return null and Invoke throw.
                        string strApplicator = myCachedData.strOnUseConsumableScripts[i];

                        // load the script, invoke it
                        if (!strApplicator.StartsWith("dmscript_"))
                            strApplicator = "dmscript_" + strApplicator;

                        object[] args = new object[] { this, useMe };
                        MethodInfo theMethod = typeof(dmSpecialPower).GetMethod(strApplicator);
                        dmSpecialPower tmpPower = new dmSpecialPower();
                        System.Object result = theMethod.Invoke(tmpPower, args);
                        // Every script still runs after one fails; a single failure is enough to
                        // block the use.
                        if (result == null || (bool)result == false)
                        {
                            usedUp = false;
                        }
                    }
                    if (usedUp == false)
                        return;
                    // Let consumables know what's happening, so they can preserve themselves.
                    useMe.BeginUseThisItem();

                    // We drank it up.
                    theGame.AddStringToLog(Name + " uses a " + useMe.GetName());
                    if (useMe.itemType == "potion")
                    {
                        dmAudio.PlayFX(useMe.GetPickupSFX());
                    }

                    foreach (string strAppliedEffectName in useMe.statusEffectsApplied)
                    {
                        // Items with an unleashed rank above zero apply their effects through the
                        // item; others go straight to AddNewStatusEffect.
                        if (useMe.iUnleashedRank > 0)
                        {
                            useMe.AddUnleashedStatusEffectToCreature(strAppliedEffectName, this);
                        }
                        else
                        {
                            AddNewStatusEffect(strAppliedEffectName, this);
                        }
                        
                    }

                    bool bConsumableDelayed = false;

                    // Any non-empty name among the first five strPowersToUse entries marks the
                    // item as delayed. The array must have at least five entries.
                    for (int i = 0; i < 5 && !bConsumableDelayed; i++)
                    {
                        if (useMe.strPowersToUse[i] != null && useMe.strPowersToUse[i] != "")
                        {
                            bConsumableDelayed = true;
                        }
                    }

                    if (!bConsumableDelayed) {
                        // NOTE: Points for this consumable are awarded when the power is CAST, not 
                        // when this is used since some powers take multiple turns
                        dmGazetteer.IdentifyMe(useMe);

                        // Pay 2 Lose instant-quaff Encyclopleasures. Inline for now since this is the only effect of this kind.
                        if (useMe.strMasteryToImprove != null && (iCurrentAP >= 100 || bDontChargeAP == true))
                        {
                            // MOD
                            if (useMe.itemType == "book" && ((enabledClassFeatures & (ulong)ClassFeatures.bookworm) != 0))
                            {
                                dmAudio.PlayFX("monster_attack_bite");

                                useMe.RemoveMeFromGame(theGame);

                                // I just ate the whole book in one bite
                                GiveHealth(maxHealth);
                                GiveMana(maxMana);
                                GiveStamina(maxStamina);

                                theGame.AddStringToLog(Name + " devours a copy of ^3" + useMe.Name + "^7! Delicious!");

                                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.hunger_active) > 0)
                                {
                                    dmSpecialPower tmp = new dmSpecialPower();
                                    tmp.dmscript_p2l_eat_food(this, Location, Location);
                                }

                                // The count is kept as a string script variable. It is uploaded
                                // only when a leaderboard interface exists, but it is saved either
                                // way.
                                int iBooksEaten = dmUtilities.GetIntValue(GetScriptVar("books_eaten"));
                                iBooksEaten++;
                                if (theGame.theLeaderboards.theSteamInterface != null)
                                {
                                    theGame.theLeaderboards.theSteamInterface.UploadScore(Leaderboard.books_eaten_lol, iBooksEaten);
                                }
                                SetScriptVar_Old("books_eaten", iBooksEaten.ToString(), dmScriptVar.EVarFlags_Action.action_none);
                            }
                            else
                            {
                                // More convention breaking but comments ftw 
                                if (useMe.strMasteryToImprove == "any")
                                {
                                    // "any" gives an unspent point to theGame.dungeonMans rather
                                    // than to this creature.
                                    theGame.dungeonMans.iUnspentMasteryPoints++;
                                }
                                else
                                {
                                    AddPointToMastery(useMe.strMasteryToImprove, true);
                                }
                                useMe.RemoveMeFromGame(theGame);
                                dmAudio.PlayUIFX("ui_confirm");
                            }
                        }
                        
                        // While the creature has mad_thirsty charges, a potion spends one charge
                        // instead of 100 AP.
                        if (!bDontChargeAP)
                        {
                            // ADDICT_MODE
                            if (((enabledClassFeatures & (ulong)ClassFeatures.mad_thirsty) != 0) && useMe.itemType == "potion" && iMadThirstyCharges > 0)
                            {
                                string giveMeText = "^5" + Name + "^7 can chug down one more.";

                                iMadThirstyCharges--;

                                theGame.AddStringToLog(giveMeText);
                            }
                            else
                            {
                                iCurrentAP -= 100;
                            }
                        }
                        
                        // This happens outside the mastery + !bDontChargeAP due to Vessel of Power, YA IT'S SFX!
                        // it also happens for debuffing potions, for some reason.
                        if (useMe.UsesRemaining <= 0)
                        {
                            useMe.RemoveMeFromGame(theGame);
                        }
                    }
                    else {
                        // On the delayed path no AP is taken here; a mad_thirsty potion with
                        // charges spends a charge and adds 100 to iCurrentAP.
                        if (!bDontChargeAP)  {
                            // ADDICT_MODE
                            if (((enabledClassFeatures & (ulong)ClassFeatures.mad_thirsty) != 0) && useMe.itemType == "potion" && iMadThirstyCharges > 0)
                            {
                                string giveMeText = "^5" + Name + "^7 can chug down one more.";

                                iMadThirstyCharges--;

                                theGame.AddStringToLog(giveMeText);

                                iCurrentAP += 100;
                            }
                        }

                        // The item is stored in chamberedConsumable and not removed here; points
                        // are given when its power is cast.
                        chamberedConsumable = useMe; 
                    }
                }
                else
                {
                    // I'm pretty sure monsters don't used AP consumables, this is definitely the player
                    theGame.AddStringToLog(Name + " thirsts for the precious " + useMe.GetName() + " but is too tired to drink right now.");
                }

                // Runs after a use and after the too-tired message, but not when an on-use script
                // blocked the use.
                RecalculateStats();
            }
        }

        /// <summary>
        /// The base version equips nothing, leaves swapItem untouched and always returns true.
        /// </summary>
        public virtual bool Equip(dmEquippable equipMe, bool bAltSlot, ref dmItem swapItem)
        {
            return true;
        }

        /// <summary>
        /// Checks run in order: cursed item, the stuck-gear modifier (fists are exempt), then bag
        /// capacity. An empty slot skips the first two checks. Example: with a cap of 10 and 10
        /// items in the bag, the result is BagsFull.
        /// </summary>
        public virtual RemoveItemResult CanRemoveItemFromSlot(ESlot slotID)
        {
            dmItem itemInSlot = equippedItems[(int)slotID];
            if (itemInSlot != null)
            {
                if (itemInSlot.IsCursed())
                {
                    return RemoveItemResult.Cursed;
                }

                // This doesn't do much for live dev but this check lets the game under load dev trick us into removing equipment.
                if (!(itemInSlot is dmFist))
                {
                    if (dmPay2Lose.GetModifier(EPay2LoseModifiers.bs_all_gear_stuck) > 0)
                    {
                        return RemoveItemResult.P2LItemLockedForever;
                    }
                }
            }

            // check backpack capacity
            int maxItemCap = dmPay2Lose.GetModifier(EPay2LoseModifiers.inventory_item_cap);
            if (maxItemCap > 0)
            {
                if (GetItemCountInBag() >= maxItemCap)
                {
                    return RemoveItemResult.BagsFull;
                }
            }

            return RemoveItemResult.CanRemove;
        }

        /// <summary>
        /// Unlike CanRemoveItemFromSlot, the stuck-gear check comes before the curse check. So a
        /// cursed item under that modifier reports P2LItemLockedForever here. itam must be
        /// non-null.
        /// </summary>
        public virtual RemoveItemResult CanRemoveItem(dmItem itam)
        {
            // This doesn't do much for live dev but this check lets the game under load dev trick us into removing equipment.
            if (!(itam is dmFist))
            {
                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.bs_all_gear_stuck) > 0)
                {
                    return RemoveItemResult.P2LItemLockedForever;
                }
            }

            if (itam.IsCursed())
            {
                return RemoveItemResult.Cursed;
            }

            int maxItemCap = dmPay2Lose.GetModifier(EPay2LoseModifiers.inventory_item_cap);
            if (maxItemCap > 0)
            {
                if (GetItemCountInBag() >= maxItemCap)
                {
                    return RemoveItemResult.BagsFull;
                }
            }

            return RemoveItemResult.CanRemove;
        }

        /// <summary>
        /// Returns false for null, non-equippable items or a minimum level above iLevel. Any UnMask
        /// flag returns true and skips proficiency. Otherwise every flag bit of the item must be a
        /// proficiency bit. Example: flags 0b0110 against proficiencies 0b0100 gives 0b0100, so
        /// false. An item with no flags passes.
        /// </summary>
        public bool CanEquipItem(dmItem itam)
        {
            if (itam == null) { return false; }

            dmEquippable eqp = itam as dmEquippable;

            if (eqp == null) { return false; }

            if (eqp.minEquipLevel > iLevel)
            {
                return false;
            }

            // Unmask class features don't require proficiency
            if ((eqp.itemInfoFlags & (long)dmEquippable.ItemInfoFlags.UnMaskRight) != 0 ||
                (eqp.itemInfoFlags & (long)dmEquippable.ItemInfoFlags.UnMaskLeft) != 0 ||
                (eqp.itemInfoFlags & (long)dmEquippable.ItemInfoFlags.UnMaskBoth) != 0)
            {
                return true;
            }

            return (proficientEquippableTypes & eqp.itemInfoFlags) == eqp.itemInfoFlags;
        }

        /// <summary>
        /// The rules come from the paper-doll position for the slot, and a disallowed type beats an
        /// allowed one. A non-shield item in the left hand also needs shield proficiency. Both
        /// lists are checked against the item's exact runtime type, so a subclass of a listed type
        /// does not match.
        /// </summary>
        public bool IsSlotValidForItem(dmItem e, ESlot slot)
        {
            PaperDollPosition pos = dmUtilities.theGame.theRenderer.dollPositions[(int)slot];

            // Main hand/off hand overlap issues...
            if (pos.disallowedItemType.Contains(e.GetType()))
            {
                return false;
            }

            if (!(e is dmShield) && slot == ESlot.ES_LeftHand)
            {
                if ((proficientEquippableTypes & (ulong)ItemInformation.IT_SHIELD) == 0)
                {
                    return false;
                }
            }

            if (pos.itemType.Contains(e.GetType()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes a throwaway ref to the three-argument overload and returns only its bool result.
        /// </summary>
        public bool EquipItemInSlot(dmItem equipMe, ESlot slotID)
        {
            dmItem tempItem = null;
            return EquipItemInSlot(equipMe, slotID, ref tempItem);
        }

        #endregion
        #endregion
    }
}
