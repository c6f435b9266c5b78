using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace DungeonMans
{
    public partial class dmCreature : dmUpdateActor
    {
        // A creature is destructible and can participate in battles, attack, and defend

        public List<dmItem> RemoveAllItemsFromInventoryAndPutThemInThisList()
        {
            // used when levelling up NPC - old gear is converted into XP for magic items,
            // and discarded from game if non magic
            List<dmItem> movedItems = new List<dmItem>(inventoryList);

            // The loop runs over a copy because RemoveItemFromInventory changes inventoryList.
            // Bulk items lose only one from their count per call, so a stack is removed once per
            // count until it leaves the inventory, and its count is then put back for the caller.
            movedItems.ForEach(stuff =>
            {
                int iBulkCount = stuff.GetBulkCount();
                while (stuff.IsBulkItem() && stuff.GetBulkCount() > 1 && inventoryList.Contains(stuff))
                {
                    RemoveItemFromInventory(stuff, false);
                }
                RemoveItemFromInventory(stuff, false);
                stuff.ChangeBulkCount(iBulkCount - stuff.GetBulkCount());
            });

            return movedItems;
        }
        public dmItem RemoveItemFromInventory(string strArchetypeName, bool bAndDestroy = false)
        {
            dmItem searchItem = null;
            if (lookupByArchetype.Contains(strArchetypeName))
            {
                // The lookup gives the first entry for the archetype, which may be equipped or
                // magic. The linear scan below is used only when the archetype is missing from the
                // lookup.
                searchItem = lookupByArchetype[strArchetypeName].First();
            }
            else
            {
                foreach (dmItem currentItem in inventoryList)
                {
                    if (currentItem.ArchetypeName == strArchetypeName)
                    {
                        searchItem = currentItem;
                        break;
                    }
                }
            }
            // A null result from the search reaches RemoveItemFromInventory, which returns null
            // without changing anything.
            return RemoveItemFromInventory(searchItem, bAndDestroy);
        }
        public virtual dmItem RemoveItemFromInventory(dmItem targetItem, bool bAndDestroy = false)
        {
            // nothing references this directly - however, lots of stuff calls Level.RemoveItemFromInventory
            // which calls this
            if (this is dmHero)
            {
                // The hero vault cache is marked dirty before the null check, so even a call with
                // nothing to remove invalidates it.
                dmArmory.DirtyHeroVaultCache();
            }

            if (targetItem == null) return null;

            // a very special case - if the item is "bulk" meaning it has a count on it, it stays in the inventory
            // but we decrease the count
            if (targetItem.IsBulkItem() == true)
            {
                // first decrement the count held by the item
                targetItem.ChangeBulkCount(-1);

                // check if we just removed the last one
                if (targetItem.GetBulkCount() > 0)
                {
                    // the item stays in the list. We just return it here
                    targetItem.bRemove = false;
                    // For a bulk item with count left, only the count and the bucket go down. The
                    // item stays in inventoryList and in the tick list, and the lookups are not
                    // rebuilt.
                    if (targetItem.CanBeSortedInItemBucket() == true)
                    {
                        // decrement the bucket. I think everything in the list will be in a bucket, but its possible there is
                        // an edge case where somehow we ended up here but the archetype isn't in the dict, so keep this check
                        if (dictionaryHeldItemBuckets.ContainsKey(targetItem.ArchetypeName)) dictionaryHeldItemBuckets[targetItem.ArchetypeName]--;
                    }
                    // two poisons bugfix
                    dmConsumable cons = targetItem as dmConsumable;
                    if (cons != null)
                    {
                        // The consumable left behind is reset to one use, so a partly used stack
                        // does not carry its used state over to the next copy.
                        cons.SetUsesRemaining(1);
                    }


                    return targetItem;
                }

                // otherwise - fall through to code below and remove item from inventory


                // nothing really special is needed here because the script refs on bulk items are pointers to shared
                // archetype objects, so we don't need to change the owner or anything.
            }

            // From here on the item really leaves the inventory. Bulk items reach this point only
            // after their count has dropped to zero.
            inventoryList.Remove(targetItem);

            // if we just removed this item from the inventory then it cannot keep ticking - 
            // necessary because a TickItem call during SMOOTH chains may try to save the game from an old context!
            if (!string.IsNullOrEmpty(targetItem.script_onItemStep) == true)
            {
                // Removing the item from the step-tick list stops a later tick from running this
                // item's script after it has left the inventory.
                itemsToTickOnEveryStep.RemoveAll(p => p == targetItem);
            }

            // Total Hack to unequip the item should it stay "equipped" in an invalid slot.
            // this shouldn't happen, so if it does, eventually we can find the bug and delete this loop.
            for (int forceUnequipSlot = 0; forceUnequipSlot < (int)ESlot.ES_TOTAL; forceUnequipSlot++)
            {
                if (equippedItems[forceUnequipSlot] == targetItem)
                {
                    // Any slot still holding the item is cleared, so no equipped slot points at an
                    // item outside the inventory.
                    RemoveItemFromSlot((ESlot)forceUnequipSlot, dmUtilities.theGame, true, true, false);
                }
            }

            if (targetItem.CanBeSortedInItemBucket() == true)
            {
                if (dictionaryHeldItemBuckets.ContainsKey(targetItem.ArchetypeName)) dictionaryHeldItemBuckets[targetItem.ArchetypeName]--;
            }

            // The lookups are rebuilt only after the list, the slots and the buckets have all
            // changed, so they match the final inventory.
            UpdateItemLookups();

            if (bAndDestroy)
            {
                // The item is destroyed only on request. Otherwise the caller gets it back and can
                // drop it or move it elsewhere.
                targetItem.RemoveMeFromGame(dmUtilities.theGame);
            }
            return targetItem;
        }
        public dmItem RemoveItemByID(int itemID, bool bAndDestroy)
        {
            dmItem searchItem = null;
            foreach (dmItem currentItem in inventoryList)
            {
                if (currentItem.m_id == itemID)
                {
                    // we found it
                    searchItem = currentItem;
                    break;
                }
            }

            if (searchItem != null)
            {
                // The returned item is the one found by ID, even when only one from a bulk stack
                // was removed.
                RemoveItemFromInventory(searchItem, bAndDestroy);
            }

            return searchItem;
        }

        public dmItem GetItemByID(int itemID)
        {
            foreach (dmItem currentItem in inventoryList)
            {
                if (currentItem.m_id == itemID)
                {
                    // we found it
                    return currentItem;
                }
            }
            return null; // not found
        }

        public dmItem GetItemInInventoryOfThisArchetype(string strArchetype)
        {
            foreach (dmItem currentItem in inventoryList)
            {
                if (currentItem.ArchetypeName == strArchetype)
                {
                    return currentItem;
                }
            }
            return null; // no match
        }

        // P2L - for dream state mod only
        public dmItem GetUnenchantedItemInInventoryOfThisArchetype(string strArchetype)
        {
            if (lookupByArchetype.Contains(strArchetype))
            {
                foreach (dmItem currentItem in lookupByArchetype[strArchetype])
                {
                    if (!currentItem.bEquipped && !currentItem.bIsMagic)
                        return currentItem;
                }
            }

            foreach (dmItem currentItem in inventoryList)
            {
                // This scan also covers archetypes missing from the lookup, and it applies the
                // same unequipped, non-magic filter.
                if (!currentItem.bEquipped && !currentItem.bIsMagic &&  currentItem.ArchetypeName == strArchetype)
                {
                    return currentItem;
                }
            }
            return null; // no match
        }
        public void TestDisplayItemsInLookupForArchetype(string arcname)
        {
            if (lookupByArchetype.Contains(arcname))
            {
                dmUtilities.theGame.AddStringToConsole("Archetype found: " + arcname);
                foreach (dmItem currentItem in lookupByArchetype[arcname])
                {
                    dmUtilities.theGame.AddStringToConsole("ID: " + currentItem.m_id.ToString());
                }
            }
        }
        public IEnumerable<T> GetItemsByType<T>()
        {
            // A hero made this session has no lookup yet; it is built lazily on first use.
            if (lookupByType == null)
            {
                UpdateItemLookups();
            }

            return lookupByType[typeof(T)].OfType<T>();
        }

        public IEnumerable<dmItem> EnumerateAllInventoryItems()
        {
            foreach (dmItem i in inventoryList)
            {
                yield return i;
            }
        }

        public IEnumerable<dmItem> GetAllInventoryItems()
        {
            // The live list is returned, so callers that remove items while enumerating it will
            // invalidate the enumeration.
            return inventoryList;
        }

        public IEnumerable<dmEquippable> GetAllEquippableItems()
        {
            return inventoryList.OfType<dmEquippable>();
        }

        public dmItem GetRandomInventoryItem()
        {
            // An empty inventory makes the modulo divide by zero and throw. The result is
            // unaffected by a negative RandomInt only if RandomInt never returns one.
            return inventoryList[dmUtilities.RandomInt() % inventoryList.Count];
        }

        public bool IsInventoryEmpty()
        {
            return inventoryList.Count == 0;
        }

        public void RemoveAllInventoryFromGame()
        {
            foreach (dmItem currentItem in inventoryList)
            {
                currentItem.RemoveMeFromGame(dmUtilities.theGame);
            }
            // Each item is removed from the game first, and then the whole list is cleared. No
            // per-item bookkeeping such as buckets, slots or lookups is updated.
            inventoryList.Clear();
        }

        public virtual void SetNewAllegiance(string newAllegiance)
        {
            strMyAllegiance = newAllegiance;
            myAllegiance = dmGazetteer.GetAlleigance(strMyAllegiance);
            // The current goal is dropped because it was chosen under the old allegiance and may
            // now point at a friend.
            goalObject = null;
        }
        public virtual bool IsFriendOf(string _allegiance)
        {
            if (myAllegiance == null)
            {
                // With no allegiance yet, creatures count as non-friends, non-neutral and enemies
                // of everyone, which leans toward hostility.
                return false; // this can happen in bootup
            }
            if (myAllegiance.ArchetypeName == _allegiance)
            {
                return true; // creatures always consider themselves to be friendly to their own guild
            }
            return myAllegiance.friendlies.Contains(_allegiance);
        }
        public virtual bool IsNeutralTowards(string _allegiance)
        {
            if (myAllegiance == null)
            {
                return false;
            }
            return myAllegiance.neutral.Contains(_allegiance);
        }
        public virtual bool IsEnemyOf(string _allegiance)
        {
            if (myAllegiance == null)
            {
                return true; // this can happen in init - i changed it to true because its more "correct"
            }
            return myAllegiance.enemies.Contains(_allegiance);
        }

        public virtual MouseActionState GetMouseActionForFriendlyMouseover()
        {
            // if this actor is "friendly" do we "talk" to them, or "attack" them?
            return MouseActionState.jibba;
        }

        public void InitInventory()
        {
            inventoryList = new List<dmItem>();
        }

        public void CopyInventoryFrom(List<dmItem> otherList)
        {
            // this is used when transforming between base monster for Lycan and Orylcan
            InitInventory();
            inventoryList.AddAllItemsFrom(otherList);
        }

        public void ApplyOnHitEffects(dmCreature defender, dmWeapon usedWeapon, int iDamageDealtToDefender)
        {
            int iHealthStolen = 0;
            int iManaStolen = 0;
            int iStamStolen = 0;

            // iDamageDealtToDefender can de 0 because vine need to apply onto creatures which reduce 0 damage

            // perks statuses from weapons
            foreach (dmPerk p in perks)
            {
                if (p.statusEffectsAppliedOnCreaturesWeHit != null)
                {
                    foreach (KeyValuePair<string, int> kvp in p.statusEffectsAppliedOnCreaturesWeHit)
                    {
                        int iRoll = dmUtilities.RollDice("1d100");
                        // The value is a percent chance, and the roll must be strictly below it.
                        // For example, a value of 25 succeeds on rolls 1 to 24, which is 24
                        // percent if the roll runs from 1 to 100.
                        if (iRoll < kvp.Value)
                        {
                            defender.AddNewStatusEffect(kvp.Key, this);
                        }
                    }

                }
            }



            // item modifiers statuses


            // first make a big list of all magic modifiers this creature could conceivably have access to
            // as an attack outcome. If we are using an attached weapon, only accept the main weapon hit or worse -
            // this prevents sweep hits giving proc effects
            List<dmMagicModifier> allModifiersToCheck = new List<dmMagicModifier>();
            // Non-weapon gear always counts. Only the weapon actually used adds its modifiers, and
            // the Contains check means a modifier shared by several items rolls only once.
            foreach (dmEquippable attachItem in equippedItems)
            {
                if (attachItem != null)
                    if (!(attachItem is dmWeapon) || (dmWeapon)attachItem == usedWeapon)
                        foreach (dmMagicModifier mod in attachItem.magicModifiers)
                            if (!allModifiersToCheck.Contains(mod))
                                allModifiersToCheck.Add(mod);
            }


            // now process the list for on-hit statuses
            foreach (dmMagicModifier mod in allModifiersToCheck)
            {
                foreach (KeyValuePair<string, int> kvp in mod.statusEffectsAppliedOnCreaturesWeHit)
                {
                    int iRoll = dmUtilities.RollDice("1d100");
                    if (iRoll < kvp.Value)
                    {
                        defender.AddNewStatusEffect(kvp.Key, this);
                    }

                }
            }



            // calculate vampirism amounts
            dmGame theGame = dmUtilities.theGame;
            if (battleDataCache.on_hit_vamp_health > 0f)
            {
                // At least 1 health is stolen whenever the rate is positive. For example, a rate
                // of 0.1 with 7 damage gives (int)0.7 = 0, which is then raised to 1. With 0
                // damage the steal is still 1.
                iHealthStolen = Math.Max((int)(battleDataCache.on_hit_vamp_health * iDamageDealtToDefender), 1);
            }

            // on hit bonuses - gain mana, gain ire, gain stam
            int iTimesWeveBeenHitThisTurn = GetScriptVar_Int("stats_gained_from_hit_this_turn");
            // This counter is cleared at the end of the turn, so ire, stamina and mana gains apply
            // on the first hit each turn only.
            if (iTimesWeveBeenHitThisTurn == 0)
            {
                // allow us to get ire/stamina/mana only once per turn
                if (battleDataCache.on_hit_gain_ire != 0)
                {
                    GiveIre(battleDataCache.on_hit_gain_ire);
                }
                if (battleDataCache.on_hit_gain_stam != 0)
                {
                    GiveStamina(battleDataCache.on_hit_gain_stam);
                }
                if (battleDataCache.on_hit_gain_mana != 0)
                {
                    GiveMana(battleDataCache.on_hit_gain_mana);
                }
                SetScriptVar_Int("stats_gained_from_hit_this_turn", iTimesWeveBeenHitThisTurn + 1, dmScriptVar.EVarFlags_Action.action_clearatendofturn);
            }

            if (usedWeapon is dmFist)
            {
                GiveVerve(1);
            }


            if (battleDataCache.on_hit_vamp_stam > 0f)
            {
                iStamStolen = Math.Max((int)(battleDataCache.on_hit_vamp_stam * iDamageDealtToDefender), 1);
            }
            // This runs even when no stamina steal is configured, because StealStamina of 0 does
            // nothing. The full requested amount comes back even if the defender had less.
            iStamStolen = defender.StealStamina(iStamStolen);

            if (battleDataCache.on_hit_vamp_mana > 0f)
            {
                iManaStolen = Math.Max((int)(battleDataCache.on_hit_vamp_mana * iDamageDealtToDefender), 1);
            }
            iManaStolen = defender.StealMana(iManaStolen);


            // A negative health steal cannot come from the vampirism rate above, which only
            // produces 1 or more. That branch applies only if iHealthStolen is made negative some
            // other way.
            if (iHealthStolen > 0)
            {
                int iAmountGained = GiveHealth(iHealthStolen);
                if (iAmountGained > 0)
                {
                  theGame.AddStringToLog(Name + " steals ^2" + iAmountGained.ToString() + " health.^7");

                }
            }else if (iHealthStolen <0)
            {
                TakeDamage(iHealthStolen, defender);

                if (this is dmHero)
                {
                    theGame.AddStringToConsole(Name + " takes ^1" + iHealthStolen.ToString() + " damage^7 from [his] own attack!");
                }
                else
                {
                    theGame.AddStringToConsole(Name + " takes ^1" + iHealthStolen.ToString() + " damage^7 from his own attack!");
                }
            }
            // The logged amounts are what was actually gained after capping, not what the defender
            // lost.
            iManaStolen = GiveMana(iManaStolen); // GiveMana will return actual amount of mana gained
            if (iManaStolen != 0)
            {
                theGame.AddStringToLog(Name + " steals ^2" + iManaStolen.ToString() + " mana.^7");
            }

            iStamStolen = GiveStamina(iStamStolen); // GiveStamina will return actual amount of stamina gained
            if (iStamStolen != 0)
            {
                theGame.AddStringToLog(Name + " steals ^2" + iStamStolen.ToString() + " stamina.^7");
            }

            // we just hit something - reset our ooc timer to 10
            fTimerTillOOC = 10f;
        }

        public virtual List<Proc> GetProcsOnSuccessfulHit(dmWeapon usingThisWeapon)
        {
            List<Proc> allProcs = new List<Proc>();

            // just attacking with gear and applying a proc - so we only care about gear and magic modifiers on the gear.
            if (usingThisWeapon != null)
            {
                foreach (dmMagicModifier mod in usingThisWeapon.magicModifiers)
                {
                    allProcs.AddAllItemsFrom(mod.procsOnSuccessfulHit);
                }

                allProcs.AddAllItemsFrom(usingThisWeapon.procsOnSuccessfulHit);
            }

            allProcs.AddAllItemsFrom(battleDataCache.procsOnSuccessfulHit);


            return allProcs;
            
        }
        public virtual List<Proc> GetProcsOnTakeDamage()
        {
            // The list is created lazily and returned live, so callers that add procs change the
            // cached battle data itself.
            if (battleDataCache.procsOnTakeDamage == null) battleDataCache.procsOnTakeDamage = new List<Proc>();

            return battleDataCache.procsOnTakeDamage;
        }

        public virtual int StealStamina(int iStealAmount)
        {
            stamina -= iStealAmount;
            if (stamina < 0) stamina = 0;
            // This returns the requested amount rather than what the target actually held, so the
            // attacker can gain more than the target lost.
            return iStealAmount;
        }

        public virtual int StealMana(int iStealAmount)
        {
            mana -= iStealAmount;
            if (mana < 0) mana = 0;
            return iStealAmount;
        }




        public virtual void DebugMadstremf()
        {
            // you know what to debug!!
            baseStats[(int)CharacterStat.STAT_Stremf] = 100;
            baseStats[(int)CharacterStat.STAT_Skills] = 100;
            baseStats[(int)CharacterStat.STAT_Science] = 100;
            baseStats[(int)CharacterStat.STAT_Cyriro] = 100;

            RecalculateAndCacheCombatStats();
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // check if we are submerged
            int iLocalVerticalOffset = iVerticalOffsetFromBottomOfSprite;

            // The actor is drawn submerged only when its tile is swamp and visible to the hero.
            // While it is moving, the destination tile must also be swamp, so it surfaces as it
            // leaves the swamp.
            bool bShouldDrawSubmerged = false;
            if (theGame.theCurrentLevel != null)
            {
                WorldTile checkTileUnderMe = theGame.theCurrentLevel.GetTile(Location);
                if (checkTileUnderMe != null)
                {
                    if (checkTileUnderMe.bHasHeroLOS == true)
                    {
                        if (checkTileUnderMe.iTerrain == TerrainType.TT_SWAMP)
                        {
                            if (DoneSmoothMoving() == false)
                            {
                                WorldTile checkTileUnderDestination = theGame.theCurrentLevel.GetTile(smoothMovement.vDestinationPosition);
                                if (checkTileUnderDestination != null)
                                {
                                    if (checkTileUnderDestination.iTerrain == TerrainType.TT_SWAMP)
                                    {
                                        bShouldDrawSubmerged = true;
                                    }
                                }
                            }
                            else
                            {
                                bShouldDrawSubmerged = true;
                            }
                        }
                    }
                }
            }

            if (bShouldDrawSubmerged)
            {
                // This offset is changed only for the duration of the draw and is restored from
                // iLocalVerticalOffset at the end of the method.
                iVerticalOffsetFromBottomOfSprite = 4;
                bIsMired = true;
            }
            else
            {
                // bIsMired is a side effect of drawing, so it stays stale for actors that are not
                // drawn, including those outside hero line of sight.
                bIsMired = false;
            }

            if (bShouldDrawSubmerged == true)
            {
                theRenderer.bDrawWithSubmergeGradient = true;
                base.DrawActor(theGame, theRenderer);
                theRenderer.bDrawWithSubmergeGradient = false;
            }
            else if (fWaveyDrawTime > 0f)
            {
                theRenderer.fDrawWithWaveyTiems = fWaveyDrawTime;
                base.DrawActor(theGame, theRenderer);
                theRenderer.fDrawWithWaveyTiems = 0f;
            }
            else
            {
                if (bInTempoDrawMode == true)
                {

                    Vector2 v = SetTempoDrawPosition();
                    iVerticalOffsetFromBottomOfSprite = -4 + (int)v.Y;
                    iHorizontalOffsetFromLeftOfTile = (int)v.X;
                }

                base.DrawActor(theGame, theRenderer);
            }

            // draw held verve
            if (verve > 0)
            {
                Vector2 locToStartDrawing = GetWorldPosition();
                Vector2 locToDraw = locToStartDrawing;
                locToStartDrawing.X += 0.6f;
                locToStartDrawing.Y++;

                // Only five positions are laid out. With verve above 5, the extra particles reuse
                // the last locToDraw, which is case 4's position.
                for (int j = 0; j < verve; j++)
                {
                    // for this particle, update its glow cycle based on the offset
                    float fGlowOffset = (j * 0.35f);
                    float fCurrentCyclePos = glowEffectTimer + fGlowOffset;
                    // Each particle's phase is offset by 0.35 and wrapped back into the cycle. For
                    // example, a timer of 0.8 for j = 1 gives 1.15, which wraps to 0.15.
                    if (fCurrentCyclePos > 1f) fCurrentCyclePos -= 1f;

                    // bob particles
                    locToStartDrawing.Y += (float)(Math.Sin(fCurrentCyclePos * 6.28f) * 0.1f);

                    switch (j)
                    {
                        case 0:
                            locToDraw.Y = locToStartDrawing.Y - 0.7f;
                            locToDraw.X = locToStartDrawing.X - 0.3f;
                            break;
                        case 1:
                            locToDraw.Y = locToStartDrawing.Y - 0.7f;
                            locToDraw.X = locToStartDrawing.X + 0.3f;
                            break;
                        case 2:
                            locToDraw.Y = locToStartDrawing.Y - 0.9f;
                            locToDraw.X = locToStartDrawing.X - 0.15f;
                            break;
                        case 3:
                            locToDraw.Y = locToStartDrawing.Y - 0.9f;
                            locToDraw.X = locToStartDrawing.X + 0.15f;
                            break;
                        case 4:
                            locToDraw.Y = locToStartDrawing.Y - 1.1f;
                            locToDraw.X = locToStartDrawing.X + 0f;
                            break;
                    }


                    theRenderer.DrawSpriteToGameCoordinates(theRenderer.sprite_verve_icon, locToDraw.X - 0.2f, locToDraw.Y -0.7f, 16, 16, false, Color.White);
                }
            }

            iVerticalOffsetFromBottomOfSprite = iLocalVerticalOffset;

        }
        public bool HasDeadpulses()
        {
            // Bit 2 of enabledClassFeatures turns deadpulses on. Bits 8 and 16 below trigger the
            // defense and offense effects.
            return (enabledClassFeatures & 2ul) != 0;
        }
        public int GetDeadpulses()
        {
            return iDeadpulses;
        }

        public int GetMaxDeadpulses()
        {
            return iMaxDeadpulses;
        }

        public int SetDeadpulses(int iNewValue, bool alsoChangeMaxDuringGameLoad = false)
        {
            if (!alsoChangeMaxDuringGameLoad)
            {
                // I'm not sure why I originally need max Deadpulses as an int instead of using its supporting method...
                iDeadpulses = Math.Max(0, Math.Min(iMaxDeadpulses, iNewValue));
            }
            else
            {
                // need to not respect Max DP because we're in the save/load process
                iDeadpulses = iNewValue;
                // During load the max is only ever raised, so a saved count above the current max
                // is kept as it is.
                iMaxDeadpulses = Math.Max(iNewValue, iMaxDeadpulses);
            }
            return iDeadpulses;
        }

        public int ChangeDeadpulses(int iDelta)
        {
            int oldDeadpulseValue = iDeadpulses;
            iDeadpulses += iDelta;
            if (iDeadpulses > iMaxDeadpulses)
            {
                iDeadpulses = iMaxDeadpulses;
            }
            else if (iDeadpulses < 0)
            {
                iDeadpulses = 0;
            }
            

            // The offense effect fires on any net loss, including a loss caused by clamping down
            // to the max.
            if (iDeadpulses < oldDeadpulseValue && (enabledClassFeatures & 16ul) != 0) // We lost deadpulses
            {
                dmUtilities.theGame.SpawnEmitterFromArchetype("deadpulse_power_up_emitter_launch").Location = Location;
                AddNewStatusEffect("deadpulse_offense_effect", this);
            }

            return iDeadpulses;
        }

        public int ChangeMaxDeadpulses(int iDelta)
        {
            iMaxDeadpulses += iDelta;
            if (iDeadpulses > iMaxDeadpulses)
            {
                // clamp current DPs to the maximum we can support
                iDeadpulses = iMaxDeadpulses;
            }
            return iMaxDeadpulses;
        }

        public int ConsumeAllDeadpulses()
        {
            int deadpulsesConsumed = iDeadpulses;
            iDeadpulses = 0;

            if (deadpulsesConsumed > 0 && (enabledClassFeatures & 16ul) != 0)
            {
                dmUtilities.theGame.SpawnEmitterFromArchetype("deadpulse_power_up_emitter_launch").Location = Location;
                AddNewStatusEffect("deadpulse_offense_effect", this);
            }

            return deadpulsesConsumed;
        }

        public virtual bool GatherDeadpulse(dmDeadpulse thisDeadpulse)
        {
            // I think we could handle the max DP check inside ChangeDeadpulses, but it would require a return value or an out parameter
            if (iDeadpulses >= iMaxDeadpulses) return false;

            if ((enabledClassFeatures & 8ul) != 0)
            {
                AddNewStatusEffect("deadpulse_defense_effect", this);
            }

            ChangeDeadpulses(1);
            return true;
        }
        public virtual void AddActiveBanner(dmBattleBanner banner)
        {
            if(activeBanners == null)
            {
                activeBanners = new List<dmBattleBanner>();
            }

            if (!activeBanners.Contains(banner))
            {
                // A banner is added only once, so ticking it does not engage targets twice.
                activeBanners.Add(banner);
            }
            
        }
        public virtual void RemoveActiveBanner(dmBattleBanner banner)
        {
            if (activeBanners != null && activeBanners.Contains(banner))
            {
                activeBanners.Remove(banner);
            }
        }

        public virtual void TickBanners()
        {
            if (activeBanners == null) return;
            // Banners must not be added or removed while they tick, because that would invalidate
            // this foreach.
            foreach (dmBattleBanner b in activeBanners)
            {
                b.CollectAndEngageTargets();
            }
        }

        public virtual void PlayFootstep(bool bForce)
        {
            if (bForce || fFootstepDelay <= 0f)
            {
                dmAudio.PlayFX(strFootstepCue, 0f);
            }
        }

        public virtual void BeginRage()
        {
            dmGame theGame = dmUtilities.theGame;
            bIsRaging = true;
            if (ireEmitter == null)
            {
                ireEmitter = theGame.SpawnEmitterFromArchetype("emitter_burning_ire");
                ireEmitter.anchorActor = this;
            }
        }
        public virtual void EndRage()
        {
            bIsRaging = false;
            // This assumes BeginRage ran first, since ireEmitter is used without a null check.
            ireEmitter.RemoveMeFromGame(dmUtilities.theGame);
            ireEmitter = null;
        }


        public void MakeBattleCry()
        {
            if((enabledClassFeatures & 134217728ul) != 0)
            {
                dmAudio.PlayFX("lion_roar");
            }
            else if (gender == CreatureGender.female)
            {
                dmAudio.PlayFX("female_battle_cry");
            }
            else
            {
                dmAudio.PlayFX("male_battle_cry");
            }
        }

        public virtual int GetNumRangedAttacks()
        {
            // monsters shooting arrows should have a new cStat that stores a shoots as parse
            // heroes shooting arrows also should!
            int iNumAttacks = Math.Max(dmUtilities.GetIntValue(strRangedAttackBurstCount), 1);
            dmWeapon usingRange = (dmWeapon)(equippedItems[(int)ESlot.ES_Ranged]);
            if (usingRange != null)
            {
                iNumAttacks = Math.Max(dmUtilities.GetIntValue(usingRange.strBaseMultiAttacks), 1);
            }

            return iNumAttacks;
        }
        public override void PrepareForSpecialMovement(LocValue rushEndLoc, dmActor causeOfMovement)
        {
            base.PrepareForSpecialMovement(rushEndLoc, causeOfMovement);

            foreach (dmStatusEffect eff in statusEffects)
            {
                if (eff.bPreventMovement == true)
                {
                    eff.iDurationRemaining = 0;
                }
            }

        }

        public virtual int SetUnleashedRank(int iNewRank)
        {
            myUnleashedRank = iNewRank;
            return myUnleashedRank;
        }
        public virtual int GetUnleashedRank()
        {
            return myUnleashedRank;
        }
        public int GetWardingRank()
        {
            int iTotalWardingRank = 0;

            dmItem gear = GetItemForSlot(ESlot.ES_Chest);
            if (gear != null)
            {
                iTotalWardingRank += gear.iWardingRank;
            }

            gear = GetItemForSlot(ESlot.ES_Pants);
            if (gear != null)
            {
                iTotalWardingRank += gear.iWardingRank;
            }

            gear = GetItemForSlot(ESlot.ES_Shoulders);
            if (gear != null)
            {
                iTotalWardingRank += gear.iWardingRank;
            }

            gear = GetItemForSlot(ESlot.ES_Boots);
            if (gear != null)
            {
                iTotalWardingRank += gear.iWardingRank;
            }


            if (iTotalWardingRank == 0)
            {
                return 0;
            }
            else if (iTotalWardingRank < 7)
            {
                return 1; // partial warding effect
            }
            else
            {
                // A total of 1 to 6 gives rank 1. From 7 up the rank is total / 4, for example 9
                // gives 2. A total from 4 to 7 would otherwise round down, so 7 still gives rank
                // 1.
                return iTotalWardingRank / 4;
            }
        }

        public virtual void ActivateTempo()
        {
            // thingToAttackWith is used without a null check at the flag test, so an empty right
            // hand only works if it holds a dmFist.
            dmEquippable thingToAttackWith = equippedItems[(int)ESlot.ES_RightHand];

            // no tempo with these
            if (thingToAttackWith is dmFist ||
                thingToAttackWith is dmWizardStaff ||
                thingToAttackWith is dmPolearm ||
                (thingToAttackWith.itemInfoFlags & 64ul) != 0)// magic weapons with disables tempo flag should break it, eg axe of auburn moon
            {
                return;
            }

            // actually activate it
            if ((enabledClassFeatures & 536870912ul) != 0)
            {
                bInTempoDrawMode = true;

                dmStatusEffect tempoEffect = null;
                for (int i = 0; i < statusEffects.Count; i++)
                {
                    // Any status effect whose name contains "tempo" counts, and the last match in
                    // the list wins.
                    if (statusEffects[i].ArchetypeName.Contains("tempo") == true)
                    {
                        tempoEffect = statusEffects[i];
                    }
                }

                if (tempoEffect == null)
                {
                    AddNewStatusEffect("tempo_rank_01", this);
                }
                else
                {
                    tempoEffect.ResetDuration();
                }


            }



        }

        public virtual void IncreaseTempo()
        {
            if ((enabledClassFeatures & 536870912ul) == 0) return;

            dmStatusEffect tempoEffect = null;
            char tempoRankChar = '0';
            for (int i = 0; i < statusEffects.Count; i++)
            {
                if (statusEffects[i].ArchetypeName.Contains("tempo") == true)
                {
                    tempoEffect = statusEffects[i];

                    // The rank is read from the last character of the effect name, so names must
                    // end in a digit from 1 to 5.
                    tempoRankChar = statusEffects[i].ArchetypeName[statusEffects[i].ArchetypeName.Length - 1];
                }
            }


            if (tempoEffect == null)
            {
                // first activate us with what we have equipped (just in case someone set it to zero somehow)
                ActivateTempo();

                // quit out of this method now since we just did our first activate.
                return;
            }

            // Rank 5 is the cap.
            if (tempoRankChar == '5')
            {
                return;
            }

            // if we made it here then we want to increase the tempo rank
            tempoRankChar++;
            RemoveStatusEffect(tempoEffect);

            // Only one digit is kept, so "tempo_rank_0" plus the next character gives, for
            // example, tempo_rank_03 after 2.
            tempoEffect = AddNewStatusEffect("tempo_rank_0" + tempoRankChar.ToString(), this);


        }

        public virtual bool BeginGrabAndCarryAction(dmActor victim)
        {
            // note, there is no differnce between CarryVictimViaLand and CarryVictimViaAir in terms of what happens here, other than the verb at the end.
            dmGame theGame = dmUtilities.theGame;

            // Any actor already being carried is put down on the carrier's own tile before the new
            // victim is picked up.
            if (actorImCarrying != null)
            {
                actorImCarrying.bBeingCarried = false;
                actorImCarrying.Location = Location;
                theGame.theCurrentLevel.AddObjectToTile(actorImCarrying, Location.X, Location.Y);
            }

            actorImCarrying = victim;
            victim.bBeingCarried = true;

            // begin by removing the actor from the board, and give them a launch particle to show they are immeidately heading for our face
            dmParticleEffect effect = theGame.SpawnParticle(victim.sprite, victim.Location, 0.4f, -1f, true, 1f, ParticleEndCondition.PEC_ReachDestination);
            effect.ArchetypeName = "ActorConsumingParticle For " + victim.Name;
            effect.sprite = victim.sprite;
            // The sign gives the side the victim is on and sets the direction of the particle's
            // arc.
            int iDir = Location.X - victim.Location.X;

            effect.PrepareGrabAndCarryParticle(0.5f, new Vector2(Location.X + 0.5f, Location.Y - 1f), iDir, this);

            // create some punches
            for (int siffers = 0; siffers < 5; siffers++)
            {
                dmParticleEffect fx = theGame.SpawnParticleEffectFromArchetype(GetPunchParticle());
                Vector2 vDrawPunch = victim.Location;
                vDrawPunch.X += (float)(-0.5 + (dmUtilities.RandomDouble()));
                vDrawPunch.Y += (float)(-0.15 + (dmUtilities.RandomDouble() * 0.3));

                fx.drawLoc = vDrawPunch;
                fx.destination = new Vector2(vDrawPunch.X, vDrawPunch.Y - 2f);
                fx.moveStyle = ParticleMoveStyle.PMS_Direct;
                fx.SetMoveVelocity(new Vector2(0f, -1f), 8f);
                fx.fSizeScale = 0.5f;
                fx.strFxOnLaunch = "punch";
                // The first punch starts at once. The rest get random delays of up to 0.2 so they
                // do not all land together.
                if (siffers > 0)
                {
                    fx.SetStartDelay(0.2f * (float)(dmUtilities.RandomDouble()), false);
                }
                fx.strInitialRotation = "270";
            }




            // and tie it down in world space
            theGame.theCurrentLevel.GetTile(victim.Location).RemoveObjectFromContainedList(victim);
            // (-1, -1) marks the victim as off the board while carried. It is already removed from
            // its tile.
            victim.Location = new LocValue(-1, -1);
            bDontDrawCarriedActor = true;
            theGame.camShakeTime += 200d;
            return true;
        }
        public virtual string GetPunchParticle()
        {
            return "particle_attack_weapon_punch";
        }
        public virtual string GetRangedAttackSpriteName()
        {
            return rangedAttackSpriteName; // animated quiver can override it here if it wants you to
        }

        public virtual void SetRangedAttackSpriteName(string newName)
        {
            rangedAttackSpriteName = newName; // animated quiver wants to stomp on this in a second, which is why we have a method on here
        }
        public virtual string GetRangedAttackParticleName()
        {
            foreach (dmStatusEffect eff in statusEffects)
            {
                if (!string.IsNullOrEmpty(eff.overwriteRangedAttackParticle))
                {
                    return eff.overwriteRangedAttackParticle;
                }
            }


            return rangedAttackParticleName;
        }

        public virtual void SetRangedAttackParticleName(string newName)
        {
            rangedAttackParticleName = newName;
        }

        public virtual void CompleteGrabAndCarryAction()
        {
            bDontDrawCarriedActor = false;
        }

        public virtual void ThrowTKWeaponAtTarget(dmActor victim)
        {
            // used with telekinetic storm. Try to throw this object at the victim.

            dmGame theGame = dmUtilities.theGame;

            // GetAndRemoveTopOrbitingItem is dereferenced with no null check, so callers must make
            // sure an orbiting item exists.
            TKOrbitingItem pseudoItem = GetAndRemoveTopOrbitingItem();
            pseudoItem.emitter.bCleanOnEnd = true;
            pseudoItem.emitter.RemoveMeFromGame(theGame);

            // The emitter's position is read after it was removed from the game. A live particle
            // position is used instead when one exists.
            Vector2 vStartLoc = pseudoItem.emitter.GetWorldPosition();
            if (pseudoItem.emitter.myParticles != null && pseudoItem.emitter.myParticles.Count > 0)
            {
                vStartLoc = pseudoItem.emitter.myParticles[0].drawLoc;
            }

            dmItem throwingMe = pseudoItem.item;
            dmUtilities.TKFunction_ThrowObjectAtTarget(throwingMe.sprite, victim, this, vStartLoc, throwingMe);
        }

        public virtual void GetElementDataForBoltOfCyriroStyleAttacks(out DamageTypes boltDamageType)
        {
            // The order of precedence is fire by default, then the staff's element, then the
            // battle-data override.
            boltDamageType = DamageTypes.DMG_FIRE;

            dmWizardStaff usingStaff = GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            if (usingStaff != null)
            {
                boltDamageType = usingStaff.staffDamageType;
            }

            CachedBattleData dt = GetBattleData();
            if (dt.dtOverrideElementForSpecialElementalAttacks != DamageTypes.DMG_NONE)
            {
                boltDamageType = dt.dtOverrideElementForSpecialElementalAttacks;
            }
        }

        public virtual void GetElementDataForBoltOfCyriroStyleAttacks(out DamageTypes boltDamageType, out string strParticleForBOF)
        {
            // The cached element is used once and then cleared, so each cached monster spell sets
            // only one bolt.
            string tempBoltOfCyriroDamage = GetScriptVar("cached_bolt_of_cyriro_damage");
            if (!string.IsNullOrEmpty(tempBoltOfCyriroDamage))
            {
                // for monster spells, we use the getscriptvar/bof method because the monster has no access to staves
                boltDamageType = dmUtilities.ParseStringForDamageType(tempBoltOfCyriroDamage);
                string strSoundForBOF;
                dmUtilities.GetParticleAndSoundForBoltOfCyriro(boltDamageType, out strParticleForBOF, out strSoundForBOF);
                SetScriptVar_Old("cached_bolt_of_cyriro_damage", "", dmScriptVar.EVarFlags_Action.action_none);
                return;
            }


            // default not available - could be a monster with no gear
            strParticleForBOF = "particle_bolt_of_cyriro_fire";

            boltDamageType = DamageTypes.DMG_FIRE;

            dmWizardStaff usingStaff = GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            if (usingStaff != null)
            {
                strParticleForBOF = usingStaff.GetParticleForBoltOfCyriro();
                boltDamageType = usingStaff.staffDamageType;
            }

            CachedBattleData dt = GetBattleData();

            if (dt.dtOverrideElementForSpecialElementalAttacks != DamageTypes.DMG_NONE)
            {
                boltDamageType = dt.dtOverrideElementForSpecialElementalAttacks;
            }

            // if this ability has a custom particle we want to override it with that
            if (!string.IsNullOrEmpty(dt.strOverrideParticleForSpecialElementalAttacks))
            {
                strParticleForBOF = dt.strOverrideParticleForSpecialElementalAttacks;
            }
        }


        public DamageData ApplyCharacterModifiersToThisDamage(DamageData baseDamage)
        {
            // make a list of these so we can use GetDamgesFromStatusEffectsAndGear. If we are a ribald with a busted staff
            // this could return 1 damage
            List<DamageData> damList = new List<DamageData>();
            damList.Add(baseDamage);

            // The ranged slot comes first and the right hand is the fallback. With neither holding
            // a weapon, the damage comes back unchanged.
            dmWeapon usingStaff = GetItemForSlot(ESlot.ES_Ranged) as dmWeapon;
            if (usingStaff == null)
            {
                usingStaff = GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;
            }
            if (usingStaff != null)
            {
                GetDamagesFromStatusEffectsAndGear(usingStaff, ref damList, WeightDamageRoll.none, null);
            }


            // Only the first entry is returned, so anything extra the gear pass appended to the
            // list is dropped.
            return damList[0];
        }

        public Vector2 GetHealthShieldValueAndMax()
        {
            // shields display as a constant bar
            return new Vector2(battleDataCache.iAbsorbShieldValue, battleDataCache.iAbsorbShieldMaxValue);
        }

        public void RegisterNewPet(dmCreature newPet)
        {            
            // Attaching first removes the pet from any previous keeper's list.
            newPet.AttachMeToKeeper(this);
            keptPetsByID.Add(newPet.m_id);
        }
        public void UnregisterPet(dmCreature unregisterThisPet)
        {
            unregisterThisPet.RemoveMyKeeper();
            keptPetsByID.Remove(unregisterThisPet.m_id);


        }
        protected void RemoveMyKeeper()
        {
            myKeeper = null;
        }

        public dmCreature GetKeeper()
        {
            return myKeeper;
        }

        protected void AttachMeToKeeper(dmCreature newKeeper)
        {
            if(myKeeper == newKeeper)
            {
                return;
            }

            if (myKeeper != null)
            {
                myKeeper.UnregisterPet(this);
            }

            myKeeper = newKeeper;
        }
        public IList<int> GetKeptPetsByID()
        {
            return keptPetsByID.AsReadOnly();
        }

        public void CullDeadOrNulledPetsFromList()
        {
            // Pets whose IDs are gone or dead are removed first, and the survivors are then
            // attached to this keeper again.
            keptPetsByID.RemoveAll(petid => { dmActor gameVersionOfPet = dmUtilities.GetGameActorByID(petid); return gameVersionOfPet == null || gameVersionOfPet.bDead == true; });
            foreach (int gamePetID in keptPetsByID)
            {
                dmCreature petAsCreature = dmUtilities.GetGameActorByID(gamePetID) as dmCreature;
                if (petAsCreature != null)
                {
                    // Lycans for sure can lose keepers
                    petAsCreature.AttachMeToKeeper(this);
                }
            }
        }

        public void P2L_OnSettingsCommit()
        {
            for (int i = 0; i < inventoryList.Count(); i++)
                P2L_ApplyItemModifiers(inventoryList[i]);
        }
    }
}
