/*
 * Part of the game class that handles menu input and shop dialogs. Buy and sell dialogs price the
 * item in the current transaction through the shopkeeper, then open a dialog whose responses and
 * hero dialog reason tell what happens next. The FillListBoxWith methods load listBoxList, and the
 * Get...Input methods move the shared iListBoxIndex over it with Up and Down and report Enter. The
 * masteries menu keeps its state in the renderer, which holds a flag for the left tab column, a
 * column index and a grid position. It can also bind the selected perk's power to a number hotkey
 * slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        /// <summary>
        /// Outcomes of a quick equip attempt; max is the last member.
        /// </summary>
        public enum EQuickEquipResult
        {
            successful_equip,
            already_equipped,
            cant_equip,
            cant_remove_exisiting,
            idk_what_this_is,
            spawned_dialog_so_indecisive,
            max
        };

        /// <summary>
        /// Number of save slots, fixed at 10.
        /// </summary>
        public static readonly int kNumSaveSlots=10;

        public class CreditScrollObject
        {
            public string strText;
            public EvlatroSpriteFont font;
            public Vector2 vMoveSpeed;
            public Vector2 vScreenPos;
            public string strSprite;
        };

        /// <summary>
        /// Two countdowns per menu, one for down and one for up.
        /// </summary>
        public struct MenuData
        {
            public int iDownTimer;
            public int iUpTimer;
        };

        // data for the inventory menu tabs
        public struct cymeroInventoryTab
        {
            public Rectangle spriteRect;
            public string strTabTitle;
            public int itemFlags;

            public enum ESpecialTabTypes
            {
                none = 0,
                id_consumables,
                mystery_consumables,
                academy_items,
                favorites,
                trinkets,
                research,
                poultry
            };
            public ESpecialTabTypes specialTabType;
        };

        private void SpawnBuyFromMerchantDialog()
        {
            dmDialogBox d = new dmDialogBox();

            // The shop rank is recalculated before the price is computed, and the base buy price
            // is then passed through the shopkeeper's sell-to-player modifier.
            currentShopkeeper.CalculateShopRank();

            int iValue = itemInCurrentTransaction.GetBuyFromVendorPrice();
            iValue = currentShopkeeper.ModifyItemSellToPlayerPrice(iValue);

            string strWhatIsHappeningHere = "";

            d.instigatorSprites.Add(itemInCurrentTransaction.sprite);
            d.bItemShopTransactionDialogBox = true;

            if (currentShopkeeper.PlayerCanAfford(iValue) == false)
            {
                dmAudio.PlayUIFX("ui_failure");

                strWhatIsHappeningHere = "You don't have enough money to buy this " + itemInCurrentTransaction.GetName() + ". Go crush more monsters!";
                dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                d.iNumResponses = 1;
                d.dialogResponses[0] = "I see.";
                dmUtilities.theGame.cursorErrorShakeTime = 250f;
            }
            else
            {
                string strCoinString = dmUtilities.ConvertIntToCoinString(iValue);
                strWhatIsHappeningHere = "Purchase " + itemInCurrentTransaction.GetName() + " for " + strCoinString + "?";
                // Affordable: response 0 is Yes and 1 is No, and the shop transaction dialog
                // reason marks the answer as a purchase decision.
                d.iNumResponses = 2;
                d.dialogResponses[0] = "Yes";
                d.dialogResponses[1] = "No.";

                dungeonMans.dialogReason = HeroDialogReason.HERODR_ShopTransaction;
            }
            d.strDialogText = strWhatIsHappeningHere;

            SpawnDialog(d);
        }

        private void SpawnSellToMerchantDialog()
        {
            currentShopkeeper.CalculateShopRank();

            // The sell price goes through the shopkeeper's buy-from-player modifier; a result of 0
            // or less ends the action with a failure sound and shake and no dialog.
            int iValue = itemInCurrentTransaction.GetSellToVendorPrice();
            iValue = currentShopkeeper.ModifyItemBuyFromPlayerPrice(iValue);

            // don't spawn this dialog if it's worthless
            if (iValue <= 0)
            {
                dmAudio.PlayUIFX("ui_failure");
                dmUtilities.theGame.cursorErrorShakeTime = 250f;
                return;
            }

            string strWhatIsHappeningHere = "";
            dmDialogBox d = new dmDialogBox();
            d.instigatorSprites.Add(itemInCurrentTransaction.sprite);
            d.bItemShopTransactionDialogBox = true;

            string strCoinString = dmUtilities.ConvertIntToCoinString(iValue);

            strWhatIsHappeningHere = "Sell your " + itemInCurrentTransaction.GetName() + " for " + strCoinString + "?";
            d.iNumResponses = 2;
            d.dialogResponses[0] = "Yes";
            d.dialogResponses[1] = "No.";

            // Same two responses and dialog reason as a purchase; the choice between buying and
            // selling is not recorded in this dialog.
            dungeonMans.dialogReason = HeroDialogReason.HERODR_ShopTransaction;

            d.strDialogText = strWhatIsHappeningHere;
            SpawnDialog(d);
        }



        public void FillListBoxWithCharacterClasses()
        {
            List<dmObject> tempList = new List<dmObject>();

            foreach (dmObject o in this.gameSystemArchetypes)
            {
                // Uses an is check, so subclasses of dmCharacterClass are included, and the list
                // is sorted before it is copied into the list box.
                if (o is dmCharacterClass)
                {
                    tempList.Add(o);
                }
            }

            tempList.Sort(dmUtilities.SortCharacterClasses);

            this.listBoxList.Clear();
            dmUtilities.AddAllItemsFrom(listBoxList, tempList);

            // The index is reset to 0 only when it exceeds the new count, e.g. index 5 with 3
            // entries becomes 0.
            if (iListBoxIndex > listBoxList.Count)
            {
                iListBoxIndex = 0;
            }
        }

        public void FillListBoxWith(Type thisType)
        {
            listBoxList.Clear();
            foreach (dmObject o in this.gameSystemArchetypes)
            {
                // Exact type match: unlike the character class filler, archetypes of subclasses of
                // thisType are left out.
                if (o.GetType() == thisType)
                {
                    this.listBoxList.Add(o);
                }
            }
            if (iListBoxIndex > listBoxList.Count)
            {
                iListBoxIndex = 0;
            }
        }

        public void FillListBoxWith(List<dmObject> listo)
        {
            // Copies the references from listo; later changes to listo do not change the list box.
            listBoxList.Clear();
            foreach (dmObject o in listo)
            {
                this.listBoxList.Add(o);
            }
            if (iListBoxIndex > listBoxList.Count)
            {
                iListBoxIndex = 0;
            }
        }

        /// <summary>
        /// Moves the index by one per Up or Down and wraps at both ends, e.g. Up at 0 with 4
        /// entries goes to 3 and Down at 3 goes to 0; returns true when Enter was pressed.
        /// </summary>
        public bool GetListBoxInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Up))
                this.iListBoxIndex--;
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
                this.iListBoxIndex++;

            if (iListBoxIndex < 0)
                iListBoxIndex = listBoxList.Count - 1;
            if (iListBoxIndex >= listBoxList.Count)
                iListBoxIndex = 0;

            if ( theInput.ExecutedActions.Contains(ActionButton.Enter) )
            {
                return true;
            }
            return false;
        }

        public bool GetMasteriesMenuInput()
        {
            bool bEnterHasBeenPressed = false;

            // Two modes: in the left tab column, Up and Down pick a tab and Right, Select or Enter
            // move into its grid; otherwise a grid position is moved and Left past the first
            // column returns to the tab column.
            if ( theRenderer.bMasteryMenu_InMasteryColumn )
            {
                if (theInput.ExecutedActions.Contains(ActionButton.Right) ||
                    theInput.ExecutedActions.Contains(ActionButton.Select) ||
                    theInput.ExecutedActions.Contains(ActionButton.Enter))
                {
                    MasteryLeftColumnTab thisTab = theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex];

                    // A tab is locked only when a mastery names an unlock check and every named
                    // check returns false; the first check returning true unlocks it, and a tab
                    // with no checks stays unlocked.
                    bool bTabIsUnlocked = true ;

                    foreach ( dmMastery thisMastery in thisTab.containedMasteries )
                    {
                        if (!string.IsNullOrEmpty(thisMastery.strMasteryUnlockCheckFunction) ) 
                        {
                            // The check is looked up by name as a public static method of
                            // dmGazetteer and called with no arguments, and its result is cast to
                            // bool.
                            bTabIsUnlocked = (bool)typeof(dmGazetteer).GetMethod(thisMastery.strMasteryUnlockCheckFunction).Invoke(null, null);
                            if (bTabIsUnlocked == true)
                            {
                                break;
                            }
                        }
                    }

                    

                    if (!bTabIsUnlocked) 
                    {
                        dmAudio.PlayUIFX("ui_failure");
                    }
                    else
                    {
                        theRenderer.bMasteryMenu_InMasteryColumn = false;
                        // Entering a tab always starts the selection at the top-left of the grid.
                        theRenderer.vSelectedMasteryPosition = Vector2.Zero;
                        dmAudio.PlayUIFX("ui_back_02");
                    }

                    
                }
                else
                {
                    // The index of the last tab, used as the upper bound.
                    int iEntriesInThisMasteryColumn = theRenderer.masteryColumnTabs.Count() - 1;
                    int iMasteryIndex = theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx;
                    if ( theInput.ExecutedActions.Contains(ActionButton.Up))
                    {
                        theRenderer.iMasteryColumnIndex--;

                        dmAudio.PlayUIFX("ui_click_01");

                        if ( theRenderer.iMasteryColumnIndex < 0 )
                            theRenderer.iMasteryColumnIndex = 0;

                        // A tab that should not display is skipped by moving one further; only one
                        // hidden tab is skipped per press.
                        if ( theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex].ShouldDisplay() == false )
                        {
                            theRenderer.iMasteryColumnIndex--;
                        }

                        // Scrolls the panel up when the selection comes within three rows of its
                        // first shown tab, e.g. first shown 2 and index 4 gives 4 < 5, so the
                        // first shown becomes 1.
                        if (theRenderer.iMasteryColumnIndex < iMasteryIndex + 3 && iMasteryIndex > 0)
                        {
                            theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx--;
                        }
                    }
                    if ( theInput.ExecutedActions.Contains(ActionButton.Down))
                    {
                        theRenderer.iMasteryColumnIndex++;

                        dmAudio.PlayUIFX("ui_click_01");

                        if ( theRenderer.iMasteryColumnIndex > iEntriesInThisMasteryColumn)
                            theRenderer.iMasteryColumnIndex = iEntriesInThisMasteryColumn;

                        if (theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex].ShouldDisplay() == false)
                        {
                            theRenderer.iMasteryColumnIndex++;
                        }

                        // Scrolls the panel down once the selection is more than five rows past
                        // its first shown tab, e.g. first shown 0 and index 6 makes the first
                        // shown 1.
                        if (theRenderer.iMasteryColumnIndex > iMasteryIndex + 5  && iMasteryIndex <= iEntriesInThisMasteryColumn)
                        {
                            theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx++;
                        }
                    }

                    // Final clamp, since skipping a hidden tab can move the index outside 0 to the
                    // last tab.
                    if (theRenderer.iMasteryColumnIndex > iEntriesInThisMasteryColumn)
                    {
                        theRenderer.iMasteryColumnIndex = iEntriesInThisMasteryColumn;
                    }
                    if (theRenderer.iMasteryColumnIndex < 0)
                        theRenderer.iMasteryColumnIndex = 0;
                }
            }
            else
            {
                if ( theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    theRenderer.vSelectedMasteryPosition.X--;
                    // Stepping left of column 0 clamps X to 0 and returns focus to the tab column.
                    if (theRenderer.vSelectedMasteryPosition.X < 0)
                    {
                        theRenderer.vSelectedMasteryPosition.X = 0;
                        theRenderer.bMasteryMenu_InMasteryColumn = true;
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_click_01");
                    }
                }
                else
                {
                    // the player also can activate the mastery
                    if (theInput.ExecutedActions.Contains(ActionButton.Enter) ||
                        theInput.ExecutedActions.Contains(ActionButton.Select) ||
                        bEnterForRenderFrame)
                    {
                        bEnterHasBeenPressed = true;
                    }

                    if (theInput.ExecutedActions.Contains(ActionButton.Up))
                    {
                        theRenderer.vSelectedMasteryPosition.Y--;
                        // Only the top edge is clamped here; Down and Right are left unbounded by
                        // this method.
                        if (theRenderer.vSelectedMasteryPosition.Y < 0)
                        {
                            theRenderer.vSelectedMasteryPosition.Y = 0;
                        }
                        dmAudio.PlayUIFX("ui_click_01");
                    }
                    if (theInput.ExecutedActions.Contains(ActionButton.Down))
                    {
                        theRenderer.vSelectedMasteryPosition.Y++;
                        dmAudio.PlayUIFX("ui_click_01");

                    }
                    if (theInput.ExecutedActions.Contains(ActionButton.Left))
                    {
                        theRenderer.vSelectedMasteryPosition.X--;

                        if (theRenderer.vSelectedMasteryPosition.X < 0)
                        {
                            theRenderer.vSelectedMasteryPosition.X = 0;
                        }

                        dmAudio.PlayUIFX("ui_click_01");
                    }
                    if (theInput.ExecutedActions.Contains(ActionButton.Right))
                    {
                        theRenderer.vSelectedMasteryPosition.X++;
                        dmAudio.PlayUIFX("ui_click_01");
                    }
                }
            }


            // Checks ten number slot actions, which are assumed to sit in consecutive ActionButton
            // values from Slot1. Ctrl, then Shift, then Alt move the slot into later banks of ten;
            // e.g. Shift with the third key gives i 2, slotHit 22 and hotkey 23, since the hotkey
            // number is one-based.
            for (int i = 0; i < 10; i++)
            {
                if (theInput.ExecutedActions.Contains(ActionButton.Slot1 + i))
                {
                    int slotHit = i;
                    if (theInput.bCtrlIsDown)
                    {
                        slotHit = i + 10;
                    }
                    else if (theInput.bShiftIsDown)
                    {
                        slotHit = i + 20;
                    }
                    else if (theInput.bAltIsDown)
                    {
                        slotHit = i + 30;
                    }

                    bool bInputPlacedSomePower = false;
                    SlidingPanel_Skills panel = theUIFrames.skillsAndMasteriesPanel;
                    if ( panel.selectedPerk != null )
                    {
                        // Only an active, non-passive perk that names a power can be bound; the
                        // hero's special powers are searched by archetype name, powers hidden from
                        // lists are skipped, and every match is bound.
                        if (panel.selectedPerk.bPassive == false &&
                        string.IsNullOrEmpty(panel.selectedPerk.strPowerOnIconDrag) == false)
                        {
                            foreach (dmSpecialPower pw in dungeonMans.specialPowers)
                            {
                                if (pw.ArchetypeName == panel.selectedPerk.strPowerOnIconDrag && !pw.bHideFromLists)
                                {
                                    dmGazetteer.SetPowerHotkey(slotHit + 1, pw);
                                    bInputPlacedSomePower = true;
                                }
                            }
                        }
                    }

                    // Plays a success sound when a power was bound and a failure sound otherwise,
                    // including when no perk is selected.
                    dmAudio.PlayUIFX(bInputPlacedSomePower ? "ui_increase_02" : "ui_failure");
                }
            }

            return bEnterHasBeenPressed;
        }

        /// <summary>
        /// Moves the index by one per Up or Down without wrapping or clamping, so it can leave the
        /// list range; returns true when Enter was pressed.
        /// </summary>
        public bool GetPowerSelectBoxInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Up))
                this.iListBoxIndex--;
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
                this.iListBoxIndex++;


            if (theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the power selector: the index moves freely with Up and Down, is not bounded
        /// here, and Enter returns true.
        /// </summary>
        public bool GetLoadGameBoxInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Up))
                this.iListBoxIndex--;
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
                this.iListBoxIndex++;

            if (theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                return true;
            }
            return false;
        }
    }
}
