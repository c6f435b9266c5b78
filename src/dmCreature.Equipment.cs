using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace DungeonMans
{
    ///////////////////
    //
    // Most critters that the protagonist may have to face
    //
    /////////////////////
    public partial class dmCreature : dmUpdateActor
    {
        //////////////////
        //
        // Donning a weapon has lots of niggling little considerations
        // that make it far more complicated than could be expressed
        // in a simple array.
        //
        // The swapped out item in the function is used when equipping
        // an item into a slot that already has something from which we need
        // to disconnect.
        /////////////////
        public bool EquipItemInSlot(dmItem equipMe, ESlot slotID,
                                    ref dmItem swappedOutItem)
        {
            // Get the Game info
            dmGame theGame = dmUtilities.theGame;

            // A check to see if we need a temporary with a ranged weapon and something in the left
            dmItem tempItem = null;


            // No item, get out of here.
            if (equipMe == null)
            {
                // A null item equips nothing and returns false before any state is changed.
                return false;
            }

            equipMe.bNewItem = false;

            // Make the cast once and only once
            dmEquippable equipEquipMe = (dmEquippable)equipMe;

            // The check fails before anything is touched, so a refused item leaves every slot as
            // it was.
            if (!CanEquipItem(equipEquipMe))
            {
                theGame.AddStringToLog("^1You don't know how to use the " + equipEquipMe.GetName() + "^1.^7", null);
                return false;
            }
            // First make sure we can deal with whatever is currently in the destination slot
            RemoveItemResult removeStatusCode = CanRemoveItemFromSlot(slotID);
            switch (removeStatusCode)
            {
                case RemoveItemResult.Cursed:
            {
                        dmAudio.PlayUIFX("ui_failure");
                theGame.AddStringToLog("^1But you don't want to unequip your cursed " + (equippedItems[(int)slotID]).GetName() + "^1.^7", null);
                return false;
            }
                case RemoveItemResult.P2LItemLockedForever:
                {
                        dmAudio.PlayUIFX("ui_failure");
                        theGame.AddStringToLog("^1Once you equip an item, you may never remove it.^7", null);
                        return false;
                    }

            }

            // A right-hand item that must displace the left hand or the ranged slot cannot go in
            // while the item there refuses to come off.
            if ((slotID == ESlot.ES_RightHand) && IsDisplacedSlotLocked(equipEquipMe))
            {
                dmAudio.PlayUIFX("ui_failure");
                theGame.AddStringToLog("^1You can't make room for the " + equipEquipMe.GetName() + "^1.^7", null);
                return false;
            }

            // If this item has a script_onEquippableEquip specified, then call that now.
            if (!string.IsNullOrEmpty(equipEquipMe.script_onEquippableEquip))
            {
                object[] oARGS = { this, equipEquipMe, slotID};
                // The script name gets a "dmscript_" prefix and is looked up as a public static
                // method on dmItemScripts. It must return a bool: false cancels the equip before
                // any slot is touched.
                bool bOperationAllowed = (bool)typeof(dmItemScripts).GetMethod("dmscript_" + equipEquipMe.script_onEquippableEquip).Invoke(null, oARGS);
                if (!bOperationAllowed)
                {
                    return false;
                }
            }

            // What the hands held before anything was moved around
            dmEquippable rightHandItem = equippedItems[(int)ESlot.ES_RightHand];
            dmEquippable leftHandItem = equippedItems[(int)ESlot.ES_LeftHand];
            bool bPolearmProficient = (proficientEquippableTypes & 8192ul) != 0;
            bool bWizardStaffFeature = (enabledClassFeatures & 17179869184ul) != 0;

            switch (slotID)
            {
                case ESlot.ES_RightHand:
                    {

                        if (equippedItems[(int)ESlot.ES_RightHand] != null)
                        {
                            // Automagically handle removing unwanted items
                            // from the slot.
                            swappedOutItem = RemoveItemFromSlot(ESlot.ES_RightHand, theGame);
                        }

                        // Polearm with shield and staff with a one-handed offhand are the only
                        // cases where a two-hander leaves the left hand alone. The same tests run
                        // again after the right hand is assigned, and the two copies must stay in
                        // step.
                        if (bPolearmProficient &&
                            (leftHandItem is dmShield) &&
                            (equipEquipMe is dmPolearm))
                        {
                            // Don't change shit
                            // Polearm and Shield work together
                        }
                        else if (bWizardStaffFeature &&
                            (equipEquipMe is dmWizardStaff) &&
                            (leftHandItem is dmWeapon) &&
                            (leftHandItem.requiredEquipHands == 1) &&
                            !(leftHandItem is dmFist))
                        {
                            // Don't change stuff, Wizard Staff can be 2H'd with a one-handed weapon
                            // in the offhand.
                        }
                        else if (equipEquipMe.requiredEquipHands > 1)
                        {
                            if (equippedItems[(int)ESlot.ES_LeftHand] != null)
                            {
                                // Automagically handle removing unwanted items
                                // from the slot.
                                tempItem = RemoveItemFromSlot(ESlot.ES_LeftHand, theGame);
                                // The item may already be reported through swappedOutItem or
                                // already be in the inventory. Skipping both cases stops it from
                                // being added twice.
                                if ((tempItem != null) && (tempItem != swappedOutItem) && !inventoryList.Contains(tempItem))
                                {
                                    AddItemToInventoryList(tempItem);
                                }
                            }
                        }

                        // This is assigned only after the old right-hand item and any displaced
                        // left-hand item are gone. Otherwise the removal pass over all slots would
                        // also clear the new item wherever it shares a reference.
                        equippedItems[(int)ESlot.ES_RightHand] = equipEquipMe;

                        // Ah ha.. we don't want to equip silly 2-handed
                        // items with shields and such
                        // Polearm and Wizard Staff are the exceptions
                        if (equipEquipMe.requiredEquipHands > 1)
                        {
                            if (bPolearmProficient &&
                            (equipEquipMe is dmPolearm) &&
                            (leftHandItem is dmShield))
                            {
                                // Don't change shit
                            }
                            else if (bWizardStaffFeature &&
                            (equipEquipMe is dmWizardStaff) &&
                            (leftHandItem is dmWeapon) &&
                            (leftHandItem.requiredEquipHands == 1) &&
                            !(leftHandItem is dmFist))
                            {
                                // Don't change stuff, Wizard Staff can be 2H'd with a one-handed weapon
                                // in the offhand.
                            }
                            else
                            {
                                // A two-hander takes both hands by putting the same reference in
                                // the left slot.
                                equippedItems[(int)ESlot.ES_LeftHand] = equipEquipMe;
                            }
                        }

                        // A polearm or wizard staff takes over the ranged slot as well
                        if (equipEquipMe is dmWizardStaff || equipEquipMe is dmPolearm)
                        {
                            // The ranged slot's old item is removed before the staff or polearm is
                            // written there. A single reference then fills the right hand and the
                            // ranged slot.
                            tempItem = RemoveItemFromSlot(ESlot.ES_Ranged, theGame);
                            equippedItems[(int)ESlot.ES_Ranged] = (dmEquippable)equipMe;
                            if ((tempItem != null) && (tempItem != swappedOutItem) && !inventoryList.Contains(tempItem))
                            {
                                AddItemToInventoryList(tempItem);
                            }
                        }

                        // That does it, we're good to go..
                        equipEquipMe.bEquipped = true;
                        break;
                    }
                case ESlot.ES_LeftHand:
                    {

                        // NEW IMPLEMENTATION OF POLEARM+SHIELD
                        // IF SKILL 11, POLEARM + SHIELD
                        // INSTEAD OF LIMITING THE USER TO ONE-HANDED WEAPONS,
                        // RIGHT HAND EQUIPPED WILL BE A POLEARM
                        if (bPolearmProficient &&
                            (equippedItems[(int)ESlot.ES_RightHand] is dmPolearm) &&
                            (equipEquipMe is dmShield))
                        {
                            // Remove what the left hand holds unless it is the polearm itself
                            if (equippedItems[(int)ESlot.ES_LeftHand] != equippedItems[(int)ESlot.ES_RightHand])
                            {
                                tempItem = RemoveItemFromSlot(ESlot.ES_LeftHand, theGame);
                                if ((tempItem != null) && !inventoryList.Contains(tempItem))
                                {
                                    AddItemToInventoryList(tempItem);
                                }
                            }
                            equippedItems[(int)ESlot.ES_LeftHand] = equipEquipMe;
                        }
                        else if (bWizardStaffFeature &&
                            (equippedItems[(int)ESlot.ES_RightHand] is dmWizardStaff) &&
                            (equipEquipMe is dmWeapon) &&
                            (((dmWeapon)equipEquipMe).requiredEquipHands == 1) &&
                            !(equipEquipMe is dmFist))
                        {
                            // Remove what the left hand holds unless it is the staff itself
                            if (equippedItems[(int)ESlot.ES_LeftHand] != equippedItems[(int)ESlot.ES_RightHand])
                            {
                                tempItem = RemoveItemFromSlot(ESlot.ES_LeftHand, theGame);
                                if ((tempItem != null) && !inventoryList.Contains(tempItem))
                                {
                                    AddItemToInventoryList(tempItem);
                                }
                            }
                            equippedItems[(int)ESlot.ES_LeftHand] = equipEquipMe;
                        }
                        else
                        {
                            // Otherwise, standard procedure
                            if (equippedItems[(int)ESlot.ES_LeftHand] != null)
                            {
                                // Automagically handle removing unwanted items
                                // from the slot.
                                swappedOutItem = RemoveItemFromSlot(ESlot.ES_LeftHand, theGame);
                            }

                            // The weapon being equipped requires the other hand too,
                            // so whatever the right hand holds gets put away.
                            if (equipEquipMe.requiredEquipHands > 1)
                            {
                                if (equippedItems[(int)ESlot.ES_RightHand] != null)
                                {
                                    // Automagically handle removing unwanted items
                                    // from the slot.
                                    tempItem = RemoveItemFromSlot(ESlot.ES_RightHand, theGame);
                                    if ((tempItem != null) && (tempItem != swappedOutItem) && !inventoryList.Contains(tempItem))
                                    {
                                        AddItemToInventoryList(tempItem);
                                    }
                                }
                            }


                            equippedItems[(int)ESlot.ES_LeftHand] = equipEquipMe;

                            // Same as right hand. Can't wear a shield if we've got a 2-handed weappon
                            if (equipEquipMe.requiredEquipHands > 1)
                            {
                                equippedItems[(int)ESlot.ES_RightHand] = equipEquipMe;
                            }

                            // A polearm or wizard staff takes over the ranged slot as well
                            if (equipEquipMe is dmWizardStaff || equipEquipMe is dmPolearm)
                            {
                                tempItem = RemoveItemFromSlot(ESlot.ES_Ranged, theGame);
                                equippedItems[(int)ESlot.ES_Ranged] = equipEquipMe;
                                if ((tempItem != null) && (tempItem != swappedOutItem) && !inventoryList.Contains(tempItem))
                                {
                                    AddItemToInventoryList(tempItem);
                                }
                            }
                        }

                        // That does it, we're good to go..
                        equipEquipMe.bEquipped = true;

                        break;
                    }
                case ESlot.ES_Ranged:
                    {
                        if (equippedItems[(int)ESlot.ES_Ranged] != null)
                        {
                            // Automagically handle removing unwanted items
                            // from the slot.
                            swappedOutItem = RemoveItemFromSlot(ESlot.ES_Ranged, theGame);
                        }

                        equippedItems[(int)ESlot.ES_Ranged] = equipEquipMe;
                        // Here the flag is set straight away. The hand cases set it after their
                        // slot juggling instead.
                        equippedItems[(int)ESlot.ES_Ranged].bEquipped = true;
                        // The polearm and wizard staff are pretty unique.
                        // When equipping them to the ranged slot (and they
                        // are equipable there) they should unequip
                        // the left/right and take 'em both over exclusively,
                        // unless a wizard staff may keep a one-handed offhand weapon.
                        if (equipMe is dmWizardStaff || equipMe is dmPolearm)
                        {
                            if (equippedItems[(int)ESlot.ES_LeftHand] != null)
                            {
                                // A wizard staff keeps a one-handed, non-fist offhand weapon when
                                // the feature is enabled. In every other case the left hand is
                                // cleared and handed to the staff or polearm.
                                if (!(bWizardStaffFeature &&
                                    (equipMe is dmWizardStaff) &&
                                    (leftHandItem is dmWeapon) &&
                                    !(leftHandItem is dmFist) &&
                                    (leftHandItem.requiredEquipHands == 1)))
                                {
                                    tempItem = RemoveItemFromSlot(ESlot.ES_LeftHand, theGame);
                                    if ((tempItem != null) && !inventoryList.Contains(tempItem))
                                    {
                                        AddItemToInventoryList(tempItem);
                                    }
                                    equippedItems[(int)ESlot.ES_LeftHand] = equipEquipMe;
                                }
                            }
                            if (equippedItems[(int)ESlot.ES_RightHand] != null)
                            {
                                tempItem = RemoveItemFromSlot(ESlot.ES_RightHand, theGame);
                                if ((tempItem != null) && !inventoryList.Contains(tempItem))
                                {
                                    AddItemToInventoryList(tempItem);
                                }
                            }
                            // The right hand always ends up holding the staff or polearm equipped
                            // into the ranged slot.
                            equippedItems[(int)ESlot.ES_RightHand] = (dmEquippable)equipMe;
                        }

                        // That does it, we're good to go..
                        break;
                    }
                default:
                    {
                        if (equippedItems[(int)slotID] != null)
                        {
                            // We don't care about removal code at this point
                            swappedOutItem = RemoveItemFromSlot(slotID, theGame);
                        }

                        equippedItems[(int)slotID] = (dmEquippable)equipMe;
                        equippedItems[(int)slotID].bEquipped = true;
                        break;
                    }
            }

            // Log lines and the inventory refresh are skipped while the game is still loading, so
            // equipping during load stays silent.
            if (!theGame.bGameNotLoadedYet && theGame.dungeonMans != null)
            {
                // Add the string indicating the swap.
                if (swappedOutItem != null)
                {
                    theGame.AddStringToLog(theGame.dungeonMans.Name + " swapped out [his] " + swappedOutItem.GetName() + " for a " + equipMe.GetName() + ".", theGame.dungeonMans);
                }
                else
                {
                    theGame.AddStringToLog(theGame.dungeonMans.Name + " equips a " + equipMe.GetName() + ".", null);
                }
            }

            // Are we adding this item to our inventory list because we need to?
            if ((equipMe != null) && !inventoryList.Contains(equipMe))
            {
                AddItemToInventoryList(equipMe);
            }

            if (!theGame.bGameNotLoadedYet)
            {
                theGame.FillAndSortCurrentInventoryTab();
            }

            if (swappedOutItem != null)
            {
                // If something swapped out was a default graphic, for safety don't return that. 
                // Something WILL break down the line if we return default graphic.
                if (swappedOutItem.bDefaultItemNoInventory)
                {
                    swappedOutItem = null;
                }
            }

            if (equipMe != null)
            {
                List<string> perkOnEquips = equipMe.GetOnEquipScriptsFromPerks();
                for (int i = 0; i < perkOnEquips.Count; ++i)
                {
                    string strOnEquip = perkOnEquips[i];
                    // Perk scripts may be stored with or without the prefix. Both forms resolve to
                    // the same method on dmSpecialPower.
                    if (!strOnEquip.StartsWith("dmscript_"))
                    {
                        strOnEquip = "dmscript_" + strOnEquip;
                    }
                    // On-equip perk scripts take three arguments, the last being null. On-remove
                    // scripts take two. The argument count must match each method's signature.
                    object[] oEquipScriptParams = { this, equipMe, null };
                    MethodInfo perkScriptMethodInfo = typeof(dmSpecialPower).GetMethod(strOnEquip);
                    dmSpecialPower empty = new dmSpecialPower();
                    perkScriptMethodInfo.Invoke(empty, oEquipScriptParams);
                }

                // If this is a disguising item, change his sprite.
                if (equipMe.bCausesDisguise)
                {
                    UpdateDisguiseBasedOnItem(equipMe);
                }

                // Changing armor ends every status effect flagged to stop on an armor change.
                if (equipMe is dmArmor)
                {
                    RemoveEffectsThatRelyOnArmor();
                }
            }

            // The order matters: empty hands are filled first, then the equipped flags are
            // rebuilt, then stats are recalculated from the final slot contents.
            PutDefaultWeaponsInEmptyHands();
            RecalculateCurrentEquippedFlag();
            RecalculateStats();
            return true;
        }

        private bool IsDisplacedSlotLocked(dmEquippable equipEquipMe)
        {
            dmEquippable rightHandItem = equippedItems[(int)ESlot.ES_RightHand];
            dmEquippable leftHandItem = equippedItems[(int)ESlot.ES_LeftHand];
            dmEquippable rangedItem = equippedItems[(int)ESlot.ES_Ranged];
            bool bKeepsLeftHand = (((proficientEquippableTypes & 8192ul) != 0) && (leftHandItem is dmShield) && (equipEquipMe is dmPolearm)) ||
                (((enabledClassFeatures & 17179869184ul) != 0) && (equipEquipMe is dmWizardStaff) && (leftHandItem is dmWeapon) &&
                 (leftHandItem.requiredEquipHands == 1) && !(leftHandItem is dmFist));
            if ((equipEquipMe.requiredEquipHands > 1) && !bKeepsLeftHand && (leftHandItem != null) && (leftHandItem != rightHandItem))
            {
                RemoveItemResult leftCode = CanRemoveItemFromSlot(ESlot.ES_LeftHand);
                if (leftCode == RemoveItemResult.Cursed || leftCode == RemoveItemResult.P2LItemLockedForever)
                {
                    return true;
                }
            }
            if ((equipEquipMe is dmWizardStaff || equipEquipMe is dmPolearm) && (rangedItem != null) && (rangedItem != rightHandItem))
            {
                RemoveItemResult rangedCode = CanRemoveItemFromSlot(ESlot.ES_Ranged);
                if (rangedCode == RemoveItemResult.Cursed || rangedCode == RemoveItemResult.P2LItemLockedForever)
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateDisguiseBasedOnItem(dmItem disguiseItem)
        {
            // Can't re-disguise if you're an egg..
            if (disguiseItem is dmBirdEgg)
            {
                // Don't do jack shit.
                return;
            }

            SetDisguiseSprite(disguiseItem.strDisguiseSprite, disguiseItem.strDisguiseSpriteIdleAnim);
            dmUtilities.theGame.SpawnEmitterFromArchetype("summoning_poof").Location = Location;

            // Figure out if we need to change sprite.
            if (dmUtilities.theGame.dungeonMans.bIsInOverworld)
            {
                dmUtilities.theGame.dungeonMans.CheckForDisguiseChangeOnLevelTransition(true); // True to force potential disguise off.
            }
        }

        /// <summary>
        /// FindAll builds a separate list first, so RemoveStatusEffect can change statusEffects
        /// without breaking the loop.
        /// </summary>
        public virtual void RemoveEffectsThatRelyOnArmor()
        {
            if (statusEffects != null)
            {
                List<dmStatusEffect> listSpecificEffects = statusEffects.FindAll(
                    delegate(dmStatusEffect s)
                    {
                        return s.bEndOnArmorChange;
                    }
                );
                foreach (dmStatusEffect effectToRemove in listSpecificEffects)
                {
                    RemoveStatusEffect(effectToRemove);
                }
            }
        }

        //////////////////
        //
        // Will place in left and right hand any default
        // objects if there is nothing in that slot
        //
        //////////////////////
        public virtual void PutDefaultWeaponsInEmptyHands()
        {
            // If we have nothing in a hand, we use our default bare hand or willy
            if (equippedItems[(int)ESlot.ES_RightHand] == null)
            {
                equippedItems[(int)ESlot.ES_RightHand] = rightDefaultEmptyHand;
            }
            if (equippedItems[(int)ESlot.ES_LeftHand] == null)
            {
                equippedItems[(int)ESlot.ES_LeftHand] = leftDefaultEmptyHand;
            }
        }


        ///////////////////
        //
        // Triger weapons in the ranged slot need both hands
        // to support them, otherwise they get removed.
        //
        ////////////////////////
        public void RemoveTrigerStyleRangedWeaponIfNecessary()
        {
            if (equippedItems[(int)ESlot.ES_RightHand] == null ||
                    ((equippedItems[(int)ESlot.ES_RightHand].itemInfoFlags & 0x20) == 0) ||
                equippedItems[(int)ESlot.ES_LeftHand] == null ||
                    ((equippedItems[(int)ESlot.ES_LeftHand].itemInfoFlags & 0x20) == 0))
            {
                if (equippedItems[(int)ESlot.ES_Ranged] != null)
                {
                    if ((equippedItems[(int)ESlot.ES_Ranged].itemInfoFlags & 0x20) != 0)
                    {
                        RemoveItemFromSlot(ESlot.ES_Ranged, dmUtilities.theGame, true, false);
                    }
                }
            }
        }

        ////////////////////////////
        //
        // This simple little bastage will remove items from worn/equipped
        // slots for them, helping to make the logic needed to handle inventory
        // and equipping items much easier.
        //
        // ALSO, once we remove them, we need to check and set the doomed default
        // weapons into slots that are now empty.
        //
        //////////////////////////
        public dmItem RemoveItemFromSlot(ESlot slotID, dmGame theGame)
        {
            // The plain overload honours curses, locks and script vetoes, and puts the item in the
            // inventory.
            return RemoveItemFromSlot(slotID, theGame, false, false, false);
        }

        public dmItem RemoveItemFromSlot(ESlot slotID, dmGame theGame, bool bOverrideCurses, bool bDoNotPlaceInInventory, bool bOverrideEverythingJustRemoveTheDamnItem = false)
        {
            // Find out if we can safely remove that item
            if (!bOverrideEverythingJustRemoveTheDamnItem)
            {
                RemoveItemResult removeStatusCode = CanRemoveItemFromSlot(slotID);
                switch (removeStatusCode)
                {
                    case RemoveItemResult.Cursed:
                    {

                        if (!bOverrideCurses)
                        {
                            theGame.AddStringToLog("But you don't want to unequip your cursed " + (equippedItems[(int)slotID]).GetName() + ".");
                            // A refused removal returns null, just as an empty slot does, so
                            // callers cannot tell the two apart from the result.
                            return null;
                        }

                        break;
                    }
                    case RemoveItemResult.P2LItemLockedForever:
                    {
                        dmAudio.PlayUIFX("ui_failure");
                        theGame.AddStringToLog("^1Once you equip an item, you may never remove it.^7", null);
                        return null;
                    }

                }
            }

            // ==========================
            // DANGEROUS ASSUMPTION WARNING
            //
            // The unequip script always runs, but when we are forcing
            // some item to be removed, it cannot veto the removal.
            dmEquippable equipMe = equippedItems[(int)slotID];
            if (equipMe != null)
            {
                if (!string.IsNullOrEmpty(equipMe.script_onEquippableUnEquip))
                {
                    object[] oARGS = { this, equipMe, slotID };
                    // Unlike the equip script, this name is looked up exactly as stored, with no
                    // "dmscript_" prefix added. The forced-removal flag lets the removal go ahead
                    // even when the script returns false, but the script still runs.
                    bool bOperationAllowed = (bool)typeof(dmItemScripts).GetMethod(equipMe.script_onEquippableUnEquip).Invoke(null, oARGS);

                    if (!bOperationAllowed && !bOverrideEverythingJustRemoveTheDamnItem)
                    {
                        return null;
                    }
                }
            }

            if (equippedItems[(int)slotID] != null)
            {
                // Get the thing to remove
                equipMe = equippedItems[(int)slotID];

                // Flag it as removed
                equipMe.bEquipped = false;

                // That was simple to remove
                equippedItems[(int)slotID] = null;
            }

            // EXERCISE EXTREME CAUTION -- YOU HAVE BEEN WARNED --
            // Is this still unequipped everywhere else?
            for (int i = 0; i < 13; ++i)
            {
                if (equippedItems[i] == equipMe)
                {
                    equippedItems[i] = null;
                }
            }

            #region POLEARM AND SKILL 11 HANDLING POST THING
            // =================================================
            // SKILL 11 HANDLING
            // =================================================
            // If Polearm is the right hand, and shield was in left but i've unequipped the left, 
            // put the polearm (which is in my right hand) in my left hand as well.
            if (slotID == ESlot.ES_LeftHand && equippedItems[(int)ESlot.ES_RightHand] != null && equippedItems[(int)ESlot.ES_RightHand] is dmPolearm)
            {
                equippedItems[(int)ESlot.ES_LeftHand] = equippedItems[(int)ESlot.ES_RightHand];
            }

            #endregion

            if (equipMe != null)
            {
                List<string> perkOnRemoves = equipMe.GetOnRemoveScriptsFromPerks();
                for (int i = 0; i < perkOnRemoves.Count; ++i)
                {
                    string strOnRemove = perkOnRemoves[i];
                    if (!strOnRemove.StartsWith("dmscript_"))
                    {
                        strOnRemove = "dmscript_" + strOnRemove;
                    }
                    object[] oRemoveScriptParams = { this, equipMe };
                    MethodInfo perkScriptMethodInfo = typeof(dmSpecialPower).GetMethod(strOnRemove);
                    dmSpecialPower empty = new dmSpecialPower();
                    perkScriptMethodInfo.Invoke(empty, oRemoveScriptParams);
                }

                // If this is a disguise item and we're removing it, un-disguise.
                if (equipMe.bCausesDisguise && disguiseSpriteName == equipMe.strDisguiseSprite)
                {
                    ClearDisguiseSprite(true);
                }

                if (equipMe is dmArmor)
                {
                    RemoveEffectsThatRelyOnArmor();
                }
            }

            // Finally, if we have any empty weapon slots, then add our base weapons into them
            PutDefaultWeaponsInEmptyHands();

            // Finally finally, very important.
            // update armor,vulnerability, etc. flags
            RecalculateCurrentEquippedFlag();

            // See if our stats changed
            RecalculateStats();

            // Returns the removed item, or null if the slot was empty or the removal was refused.
            return equipMe;
        }

        /// <summary>
        /// Creates the cache on first use, so dirtying it is always possible. The recompute is left
        /// to the next read.
        /// </summary>
        virtual public void DirtyBattleCache()
        {
            if (battleDataCache == null)
            {
                battleDataCache = new CachedBattleData();
            }
            battleDataCache.bCacheIsDirty = true;
        }

        virtual public void RequestBattleCacheRecalcIfNecessary()
        {
            // This assumes the cache already exists, for example after DirtyBattleCache. A null
            // cache would throw here.
            if (battleDataCache.bCacheIsDirty)
            {
                // Immediately recalcs and stores..
                RecalculateStats();
                RecalculateAndCacheCombatStats();
            }
        }

        // ALLOWS YOU TO GET CACHE WITHOUT HAVING TO DO ANY CALCING AHEAD OF TIME.
        // === IMPORTANT NOTE ===
        // Never store the cached battle data object pointer. It can
        // shift pointers on you as he has might be recalced during combat,
        // but asking for the data pointer again will make sure you're
        // still pointing to good data.
        public CachedBattleData GetBattleData()
        {
            // When the cache is dirty, this refreshes only the combat stats, unlike
            // RequestBattleCacheRecalcIfNecessary, which recalculates the base stats too.
            if (battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }

            return battleDataCache;
        }
    }
}
