/*
 * Draws the armory's menus each frame: buying upgrade hammers, upgrading starting gear, browsing
 * filtered blueprints, and confirming a craft. It also draws a creature's condition labels and a
 * two-half wall tile. Each menu method draws its rows, registers a mouse click frame over every
 * row, and writes the row under the active frame back into dmArmory selection state such as
 * iSelectedIdx, iColumnIdx or filterSelectedIdx. That state is then read to place the selection
 * sword and highlight, so a hover takes effect in the same frame. Several menus count
 * dmArmory.fFailShake down by the frame delta and jitter a cost or button while it stays positive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Draws the hammer shop: a list of unlockable hammers laid out in columns, plus a detail
        /// pane for the selected hammer showing its name, description and resource cost. Locked
        /// hammers show question marks and a hint instead.
        /// </summary>
        public void Armory_DrawPurchaseHammerMenu()
        {
            // The shake timer is counted down here each frame; while it is above zero the price
            // below is drawn with a random jitter.
            if(dmArmory.fFailShake > 0)
            {
                dmArmory.fFailShake -= (float)theGame.GameUpdateFrameDeltaTime;
            }

            // A full-window backdrop frame tied to the armory-mode callback through RemoveIfFalse,
            // registered again on every draw call.
            ui_mouseFrame backdrop = theGame.theUIFrames.AddFrame(
                            0, 0, (int)fWindowXSize, (int)fWindowYSize, 0, "armory_backdrop");
            backdrop.RemoveIfFalse = dmUICallbacks.GameInArmoryMode;

            // The panel is 768 by 576 pixels, centred by subtracting half its size from the window
            // centre.
            int xSize = 768;
            int ySize = 512 + 64;
            int xPos = (int)(fWindowXSize * .5f) - xSize / 2;
            int yPos = (int)(fWindowYSize * .5f) - ySize / 2;

            Rectangle menuBackdropRect = new Rectangle(xPos, yPos, xSize, ySize);

            DrawParchmentBox(xPos, yPos, 24, 18);
            DrawBackButton(menuBackdropRect.Right - 32, menuBackdropRect.Y - 16, 2, dmUICallbacks.GameInArmoryMode);

            DrawSpriteToScreenCoordinates(sprite_armorer, xPos, yPos, sprite_armorer.Width, sprite_armorer.Height, true);

            SetActiveFont(fontNyala24);
            
            
            Vector2 titlePos = new Vector2(menuBackdropRect.X + menuBackdropRect.Width / 2, menuBackdropRect.Y + 32);
            DrawStringCentered("Here's the enchantments from items melted here at the Academy!", titlePos, Color.White);
            titlePos.Y += 28;
            DrawStringCentered("Spend resources to buy Upgrade Hammers you can use on your gear.", titlePos, Color.White);


            // The choice count is the full hammer list, locked entries included, so the selection
            // index ranges over every hammer.
            dmArmory.iMenuChoicesCount = dmArmory.hammerUnlockList.Count;
            SetActiveFont(fontNyala18);
            for (int i = 0; i < dmArmory.hammerUnlockList.Count; i++)
            {
                HammerUnlockData ham = dmArmory.hammerUnlockList[i];
                // Every hammer is drawn unselected first; the selected one is drawn a second time
                // below in the selected colour on top.
                Armory_DrawHAMString_lawl(ham, menuBackdropRect, i, false);
            }

            int selectedIdx = dmArmory.iSelectedIdx;
            int itemsPerColumn = dmArmory.iUpgradeHammerItemsPerColumn;
            // Out-of-range indices, such as -1 or a stale index after the list shrinks, skip the
            // whole detail pane.
            if(selectedIdx >=0 && selectedIdx < dmArmory.hammerUnlockList.Count)
            {
                HammerUnlockData curHam = dmArmory.hammerUnlockList[selectedIdx];
                Armory_DrawHAMString_lawl(curHam, menuBackdropRect, selectedIdx, true);

                // Same grid formula as in Armory_DrawHAMString_lawl, so the sword lines up with
                // the row. For example, with 10 items per column, index 13 is column 1 and row 3,
                // which gives X + 148 and Y + 194.
                int iXPos = menuBackdropRect.X + 20 + (selectedIdx / itemsPerColumn) * 128;
                int iYPos = menuBackdropRect.Y + 128 + (selectedIdx % itemsPerColumn) * 22;

                DrawSelectSword(new Vector2(iXPos, iYPos), true);


                SetActiveFont(fontNyala30);
                if (curHam.bUnlocked)
                {
                    DrawString("^5" + curHam.strFriendlyName + "^7",
                        new Vector2(menuBackdropRect.Right - 260, menuBackdropRect.Y + 128), Color.White);

                }
                else
                {
                    DrawString("^8?????^7",
                        new Vector2(menuBackdropRect.Right - 260, menuBackdropRect.Y + 128), Color.White);

                }
                SetActiveFont(fontNyala18);
                if (curHam.bUnlocked)
                {

                    DrawWordWrappedString(curHam.strDescription,
                        new Vector2(menuBackdropRect.Right - 260, menuBackdropRect.Y + 128 + 32), menuBackdropRect.Right - 20);


                    // displays cost in gear resources to buy from the smithy
                    // tier zero is wood!
                    int hamTier = curHam.iTier;
                    if (hamTier < 1)
                    {
                        hamTier = 1;
                    }

                    // Cost grows 50 per tier from a base of 200. Tier 0 is clamped to 1 above, so
                    // tiers 0 and 1 both cost 250, and tier 3 costs 350.
                    int hammerCost = 200 + hamTier * 50;

                    // The element name uses the unclamped curHam.iTier, while the affordability
                    // check below uses the clamped hamTier.
                    string strCost = hammerCost.ToString() + " " + dmArmory.GetElementNameForTier(curHam.iTier);
                    DrawString("Resource Cost: ",
                        new Vector2(menuBackdropRect.Right - 260, menuBackdropRect.Y + 128 + 32 + 180), Color.White);
                    SetActiveFont(fontNyala30);

                    Vector2 price = new Vector2(menuBackdropRect.Right - 260, menuBackdropRect.Y + 128 + 32 + 200);
                    if (dmArmory.fFailShake > 0)
                    {
                        // Adds -5 plus RandomInt() mod 11 to each axis; for a nonnegative random
                        // value that is an offset from -5 to +5 pixels.
                        price.X += -5 + dmUtilities.RandomInt() % 11;
                        price.Y += -5 + dmUtilities.RandomInt() % 11;
                    }
                    // Cyan when the player can afford the clamped-tier cost, gray otherwise.
                    DrawString(strCost,
                        price,
                        dmArmory.CanAffordUpgrade(hammerCost, hamTier) ? EvlatroColor.Cyan : Color.Gray);


                }
                else
                {
                    DrawWordWrappedString("Discover new enchants by melting a weapon or piece of armor with that enchantment on it.",
                        new Vector2(menuBackdropRect.Right - 260,
                            menuBackdropRect.Y + 128 + 32), menuBackdropRect.Right - 20);
                }
            }

        }
        
        // used by armory functions!!! please don't change the name, too lazy to add a var for it (it would also help readability for other people)
        private void Armory_DrawHAMString_lawl(HammerUnlockData ham, Rectangle drawRect, int idx, bool bSelected)
        {
            // Places hammer idx in a column-major grid: idx / itemsPerColumn selects a
            // 128-pixel-wide column and idx % itemsPerColumn a 22-pixel row, starting 128 pixels
            // below the rect top. Locked entries draw "?????" in gray. Unlocked ones are white, or
            // cyan when bSelected. A 120x22 click frame is registered under the text, and if it is
            // the active input frame this hammer becomes dmArmory.iSelectedIdx.
            int itemsPerColumn = dmArmory.iUpgradeHammerItemsPerColumn;

            string strText = "?????";
            Color drawColor = Color.Gray;

            if (ham.bUnlocked)
            {
                strText = ham.strFriendlyName;
                drawColor = Color.White;

                if (bSelected)
                {
                    drawColor = EvlatroColor.Cyan;
                }
            }

            int iXPos = drawRect.X + 20 + (idx / itemsPerColumn) * 128;
            int iYPos = drawRect.Y + 128 + (idx % itemsPerColumn) * 22;

            DrawString(strText, new Vector2(
                iXPos,
                iYPos), drawColor);


            // The frame name includes idx, so each hammer keeps its own frame from one draw call
            // to the next.
            ui_mouseFrame frame_hammer =
                        theGame.theUIFrames.AddClickFrame(iXPos, iYPos, 120, 22, 2,
                            "hammerframe_" + idx.ToString(), dmUICallbacks.Armory_InPurchaseHammer
                            );

            if (theGame.theInput.IsActiveFrame(frame_hammer))
            {
                dmArmory.iSelectedIdx = idx;
            }


        }



        /// <summary>
        /// Draws a fixed four-row table of gear categories with each row's current bonus and cost
        /// to the next tier. The row under the active frame becomes the selection.
        /// </summary>
        public void Armory_DrawUpgradeGearMenu()
        {
            // Four choices, matching the four rows whose index i is cast to
            // dmArmory.ArmoryUpgradeItems.
            dmArmory.iMenuChoicesCount = 4;

            dmUIMouseFrameManager ui_frames = theGame.theUIFrames;
            Rectangle menuBackdropRect = Armory_DrawBackdrop();


            SetActiveFont(fontNyala24);
            DrawStringCentered("Spend some resources to add",
                new Vector2(menuBackdropRect.X + menuBackdropRect.Width / 2, menuBackdropRect.Y + 24),
                Color.White);

            DrawStringCentered("some muscle to our starting gear!",
                new Vector2(menuBackdropRect.X + menuBackdropRect.Width / 2, menuBackdropRect.Y + 50),
                Color.White);
            Vector2 origin = new Vector2(menuBackdropRect.X + 20, menuBackdropRect.Y + 120);

            DrawString("Equipment Type", origin, Color.White, false);
            DrawString("Current Bonus", new Vector2(origin.X + 200, origin.Y), Color.White, false);
            DrawString("Upgrade Cost", new Vector2(origin.X + 400, origin.Y), Color.White, false);

            DrawLine((int)origin.X, (int)origin.Y + 30, menuBackdropRect.Right - 20, (int)origin.Y + 30, 2, Color.White);

            origin.Y += 64;


            // Column 0 holds the category label and column 1 the cost string, kept so the selected
            // row's cost can be redrawn in yellow after the loop.
            string[][] strInfo = new string[4][];

            for (int i = 0; i < 4; i++)
            {
                strInfo[i] = new string[2];
            }

            strInfo[0][0] = "Weapons and Shields";
            strInfo[1][0] = "Light Armor";
            strInfo[2][0] = "Medium Armor";
            strInfo[3][0] = "Heavy Armor";

            // Starts from the stored selection; only a row whose frame is active overrides it, so
            // the selection survives frames with no hover.
            int newSel = dmArmory.iSelectedIdx;

            for (int i = 0; i < 4; i++)
            {
                int iCostQuantity = 0;
                int iCostTier = 0;

                // iCostQuantity and iCostTier are filled by the call but not used here; only the
                // returned cost string is drawn.
                strInfo[i][1] = dmArmory.GetUpgradeCostToNextTier((dmArmory.ArmoryUpgradeItems)i,
                    ref iCostQuantity, ref iCostTier);

                DrawString(strInfo[i][0], new Vector2(origin.X, origin.Y + 30 * i), Color.White);
                int upgradeValue = dmArmory.GetUpgradeValueForGearType((dmArmory.ArmoryUpgradeItems)i);

                // The bonus is drawn at X + 260, left of the "Upgrade Cost" header at X + 400.
                DrawString("+" + upgradeValue.ToString(), new Vector2(origin.X + 300 - 40, origin.Y + 30 * i), Color.White);

                DrawString(strInfo[i][1], new Vector2(origin.X + 400, origin.Y + 30 * i),
                    Color.White);

                // Each row's click frame is 600 wide and 24 tall, covering all three columns of
                // the row.
                ui_mouseFrame fr = ui_frames.AddClickFrame((int)origin.X,
                    (int)(origin.Y + 30 * i), 600, 24, 2,
                    "armory_select_uprade_" + i.ToString(),
                    dmUICallbacks.Armory_InUpgradeStartingGear);

                if (theGame.theInput.IsActiveFrame(fr))
                {
                    newSel = i;
                }


            }
            dmArmory.iSelectedIdx = newSel;

            // The sword and the yellow redraw read newSel after the loop, so a hover detected this
            // frame is shown at once. newSel indexes strInfo directly, which has four rows.
            DrawSelectSword(new Vector2(origin.X - 16, origin.Y + 30 * newSel), true);
            DrawString(strInfo[newSel][1], new Vector2(origin.X + 400, origin.Y + 30 * newSel), EvlatroColor.Yellow);




        }


        /// <summary>
        /// Draws a scrolling list of filtered blueprints, a filter panel whose entries toggle bits
        /// in blueprintFilterFlags, and details for the selected blueprint. iColumnIdx records
        /// which column holds the selection: 0 for the list, 1 for the filters.
        /// </summary>
        public void Armory_DrawBlueprintMenu()
        {
            

            // The list is fetched once and used for both the bounds and the rows, so counts and
            // indices stay consistent within one draw.
            List<dmBlueprintData> listFilteredBlueprints = dmArmory.GetFilteredBlueprints();
            int listFilteredBlueprintsCount = listFilteredBlueprints.Count;

            dmArmory.iMenuChoicesCount = listFilteredBlueprintsCount;
            
            dmUIMouseFrameManager ui_frames = theGame.theUIFrames;
            Rectangle menuBackdropRect = Armory_DrawBackdrop();

            if(dmArmory.fFailShake > 0)
            {
                dmArmory.fFailShake -= (float)theGame.GameUpdateFrameDeltaTime;
            }

            

            Vector2 backdropPoint = new Vector2(menuBackdropRect.X + 100, menuBackdropRect.Y + 16);
            DrawLightBox((int)backdropPoint.X, (int)backdropPoint.Y, menuBackdropRect.Width / 32 - 6, menuBackdropRect.Height / 32 - 4);
            int yPad = 24;


            // draw list box
            if (dmArmory.iSelectedIdx < 0)
            {
                // Clamps the selection into [0, Count - 1]. With an empty list it ends at -1,
                // which the early return further down keeps from being used as an index.
                dmArmory.iSelectedIdx = 0;
            }

            if (dmArmory.iSelectedIdx >= listFilteredBlueprints.Count)
            {
                dmArmory.iSelectedIdx = listFilteredBlueprints.Count - 1;
            }
            
            
            // The visible window runs from iTopItem to bottom inclusive. For example, top 5 with
            // numBlueprintsToShow 10 and a 12-item list gives bottom 11, not 14.
            int iTopItem = dmArmory.iDrawBlueprintListFirstItem;
            if(iTopItem < 0)
            {
                iTopItem = 0;
            }

            int bottom = iTopItem + dmArmory.numBlueprintsToShow - 1;
            if (bottom >= listFilteredBlueprintsCount)
            {
                bottom = listFilteredBlueprintsCount - 1;
            }

            int iSelectedRow = 0;

            // draw "prev" box
            if(iTopItem > 0)
            {
                DrawString("(more)", new Vector2(backdropPoint.X + 64, backdropPoint.Y), Color.White);
                // The "(more)" frame above the list scrolls up on click. It is disabled by name
                // whenever the top item is already shown.
                ui_mouseFrame upnDown = ui_frames.AddFrame((int)backdropPoint.X, (int)backdropPoint.Y, 256, 24,  2, "armory_listbox_up");
                upnDown.RemoveIfFalse = dmUICallbacks.Armory_InChooseBlueprint;
                upnDown.funcOnClick = dmUICallbacks.Armory_ListboxUp;
                upnDown.funcWhileMousedOver = dmUICallbacks.Armory_Mousewheel_Up_Or_Down_BlueprintMenu;
            }
            else
            {
                ui_frames.DisableFrame("armory_listbox_up");
            }

            // now draw the actual blueprint list
            int frameIdx = 0;
            // Rows start 24 pixels below backdropPoint, leaving the first slot for the upper
            // "(more)" marker; each row advances yPad by 24.
            for (int i = iTopItem; i <= bottom; i++)
            {
                string itemName = listFilteredBlueprints[i].GetItemNameNoGlowing();
                Color c = Color.White;
                // Blueprints whose item the player can't equip are listed in gray but stay
                // selectable.
                if(!listFilteredBlueprints[i].CanEquipItemInBlueprint())
                {
                    c = Color.Gray;
                }

                DrawString(listFilteredBlueprints[i].GetItemNameNoGlowing(),
                    new Vector2(backdropPoint.X + 24, backdropPoint.Y + yPad), c);
                
                // Frames are named by frameIdx, the slot within the visible window, not the list
                // index, so a slot's frame is reused as the list scrolls.
                ui_mouseFrame uiFrame = ui_frames.AddClickFrame(
                
                    (int)backdropPoint.X, (int)backdropPoint.Y + yPad, 256, 24, 2,
                    "armory_select_ " + frameIdx.ToString(),
                            dmUICallbacks.Armory_InChooseBlueprint);

                uiFrame.funcWhileMousedOver = dmUICallbacks.Armory_Mousewheel_Up_Or_Down_BlueprintMenu;

                if (theGame.theInput.IsActiveFrame(uiFrame))
                {
                    // Hovering a list row moves the selection to that blueprint and the sword to
                    // the list column.
                    dmArmory.iSelectedIdx = i;
                    dmArmory.iColumnIdx = 0;
                }

                yPad += 24;
                frameIdx += 1;
            }

            // draw "next" box
            if (bottom < listFilteredBlueprints.Count - 1)
            {
                DrawString("(more)", new Vector2(backdropPoint.X + 64, backdropPoint.Y + yPad), Color.White);
                // Placed at the yPad reached after the last visible row, so it sits directly below
                // the list.
                ui_mouseFrame upnDown = ui_frames.AddFrame((int)backdropPoint.X, (int)backdropPoint.Y + yPad, 256, 24, 2, "armory_listbox_down");
                upnDown.RemoveIfFalse = dmUICallbacks.Armory_InChooseBlueprint;
                upnDown.funcOnClick = dmUICallbacks.Armory_ListboxDown;
                upnDown.funcWhileMousedOver = dmUICallbacks.Armory_Mousewheel_Up_Or_Down_BlueprintMenu;
            }
            else
            {
                ui_frames.DisableFrame("armory_listbox_down");
            }

            // The row within the visible window; the sword below adds 1 to skip the "(more)" slot.
            iSelectedRow = dmArmory.iSelectedIdx - iTopItem;

            // draw filter box
            Vector2 filtersPoint = new Vector2(menuBackdropRect.Right - 32, menuBackdropRect.Top + 48);
            
            
            DrawLightBox((int)filtersPoint.X, (int)filtersPoint.Y, 7, 6);

            
            DrawString("Filters", new Vector2((int)(filtersPoint.X + 96), (int)(filtersPoint.Y + 16)), Color.White);


            for (int i = 0; i < dmArmory.sortFilters.Count; i++)
            {
                float relFilterYPos = 44 + 22 * i;
                // Filter i is active when bit i of blueprintFilterFlags is set. For example, flags
                // 5 light filters 0 and 2.
                Color filterColor = ((dmArmory.blueprintFilterFlags & (1<<i)) != 0) ?
                    Color.White : Color.Gray;
                DrawString(dmArmory.filterToFriendlyNameDictionary[dmArmory.sortFilters[i]],
                    new Vector2(filtersPoint.X + 16, filtersPoint.Y + relFilterYPos),
                    filterColor);

                ui_mouseFrame sortFilterFrame = ui_frames.AddClickFrame(
                    (int)filtersPoint.X, (int)filtersPoint.Y + (int)relFilterYPos, 256, 20, 2,
                    "armory_sort_filter_ " + i.ToString(),
                    dmUICallbacks.Armory_InChooseBlueprint);
                sortFilterFrame.funcWhileMousedOver = dmUICallbacks.Armory_Mousewheel_Up_Or_Down_BlueprintMenu;
                // The click handler reads the filter index back from var1 rather than capturing i,
                // because a for-loop variable captured by a lambda is shared by all iterations.
                sortFilterFrame.var1 = i.ToString();
                sortFilterFrame.funcOnClick = (ui_mouseFrame mouseFrame, int button) =>
                {
                    dmArmory.ToggleBlueprintSortFlag(dmUtilities.GetIntValue(mouseFrame.var1));
                    return null;
                };
                if (theGame.theInput.IsActiveFrame(sortFilterFrame))
                {
                    dmArmory.filterSelectedIdx = i;
                    dmArmory.iColumnIdx = 1;
                }
            }



            // Only one sword is drawn, in whichever column iColumnIdx names.
            if(dmArmory.iColumnIdx == 0)
            {
                DrawSelectSword(new Vector2(backdropPoint.X,
                    backdropPoint.Y + (iSelectedRow + 1) * 24), true);
            }
            else
            {
                float relFilterYPos = 44 + 22 * dmArmory.filterSelectedIdx;
                DrawSelectSword(new Vector2(filtersPoint.X + 16, filtersPoint.Y + relFilterYPos), true);
            }

            // An empty list still draws the box, the filters and the sword, but returns before
            // indexing with the -1 selection.
            if(listFilteredBlueprints.Count == 0)
            {
                return;
            }

            

            dmBlueprintData selectedBlueprint = listFilteredBlueprints[dmArmory.iSelectedIdx];
            Vector2 vCenterOfItemInfoArea = new Vector2(backdropPoint.X + 300, backdropPoint.Y + 12);
            DrawBlueprintInformationSomewhere(selectedBlueprint, vCenterOfItemInfoArea);

        }


        /// <summary>
        /// Shows a blueprint's crafted-item name, tier stars, sprite, item info line and the
        /// enchantment lines from each modifier, stacked downward from vCenterOfItemInfoArea.
        /// </summary>
        private void DrawBlueprintInformationSomewhere(dmBlueprintData bpd, Vector2 vCenterOfItemInfoArea)
        {
            // Tier and sprite come from the archetype of the base gear the blueprint requires, not
            // from the crafted item.
            dmItem templateItem = theGame.GetItemArchetype(bpd.strBaseGearRequired);
            int iTier = templateItem.GetItemTier();
            DrawItemTierStars(new Vector2(vCenterOfItemInfoArea.X - 20 * 2, vCenterOfItemInfoArea.Y + 24), iTier);

            SetActiveFont(fontNyala24);
            DrawStringCentered(bpd.strNameOfCraftedItem, vCenterOfItemInfoArea, Color.White);
            vCenterOfItemInfoArea.Y += 16;
            vCenterOfItemInfoArea.Y += 30;
            DrawSpriteToScreenCoordinates(GetSpriteByName(templateItem.spriteName), (int)vCenterOfItemInfoArea.X - 32, (int)vCenterOfItemInfoArea.Y,
                64, 64,
                false);
            vCenterOfItemInfoArea.Y += 64 + 6;

            // ok, when a base item is in the blueprint and doesn't have any modifiers, do
            // an enum pair lookup to translate that to all the new and fantastic things it will get from the blueprint.
            bool bCanEquipItem = bpd.CanEquipItemInBlueprint();
            // The info string is built from itemInfoFlags only the first time and cached on the
            // blueprint, so later draws reuse it.
            if(string.IsNullOrEmpty(bpd.itemInfoString))
            {
                bpd.itemInfoString = dmUtilities.GetItemInfoStringFromEnum(bpd.itemInfoFlags);
            }
            string itemInfoString = bpd.itemInfoString;

            SetActiveFont(fontNyala18);
            if(!bCanEquipItem)
            {
                // The ^1 and ^7 codes wrap the whole line; the same kind of codes appear elsewhere
                // in this file around coloured text.
                itemInfoString = "^1" + itemInfoString + " (Can't Equip)^7";
            }
            DrawStringCentered(itemInfoString, vCenterOfItemInfoArea, Color.White);
            vCenterOfItemInfoArea.Y += 20;

            int mags = 128;
            // A 128-slot buffer, every slot set to empty, that each enchantment appends its lines
            // to by advancing magstrindex.
            string[] mymagicStrings = new string[mags];
            for(int i = 0; i <mags;i++)
            {
                mymagicStrings[i] = "";
            }

            int magstrindex = 0;
            foreach (string s in bpd.enchantmentsToPlaceOnCraftedItem)
            {
                dmMagicModifier enchantment = theGame.GetMagicModifierInfo(s);
                enchantment.GetModifierStrings(ref mymagicStrings, ref magstrindex);
            }
            // The index is reset and lines are drawn until the first empty slot, 20 pixels apart.
            magstrindex = 0;
            while(!string.IsNullOrEmpty(mymagicStrings[magstrindex]))
            {
                DrawStringCentered(mymagicStrings[magstrindex], vCenterOfItemInfoArea, Color.White);
                magstrindex++;
                vCenterOfItemInfoArea.Y += 20;
            }
            


        }

        /// <summary>
        /// Draws what a blueprint needs: the unenchanted base item, each required hammer and each
        /// nonzero metal cost. Missing items are dimmed and any missing one blocks crafting. Two
        /// options follow, craft and cancel, and craft is grayed when blocked.
        /// </summary>
        public void Armory_DrawCraftSpecificItemMenu()
        {
            // Exactly two choices, which also sizes the answers array below.
            dmArmory.iMenuChoicesCount = 2;

            dmUIMouseFrameManager ui_frames = theGame.theUIFrames;
            Rectangle menuBackdropRect = Armory_DrawBackdrop();

            if (dmArmory.fFailShake > 0)
            {
                dmArmory.fFailShake -= (float)theGame.GameUpdateFrameDeltaTime;
            }

            Vector2 origin = new Vector2(menuBackdropRect.X + 96, menuBackdropRect.Y );

            // selectedBlueprint is used without a null check, including for GetItemName in the
            // craft answer.
            dmBlueprintData selectedBlueprint = dmArmory.selectedBlueprint;

            

            
            dmHero hero = theGame.dungeonMans;
            dmItem baseItem = selectedBlueprint.GetBaseItemArchetype();
            bool bCanCraftItem = true;

            // Headline text
            DrawStringCentered("Here are the ingredients you need to craft the item.", new Vector2(menuBackdropRect.Center.X, menuBackdropRect.Y + 30), Color.White);

            int iVerticalPad = 66;

            // Figure out whether we can craft the item, change the text at the end a bit.
            if(baseItem != null)
            {
                // Only an unenchanted copy of the base archetype in the hero's inventory counts
                // toward crafting.
                dmItem heroBaseItem = hero.GetUnenchantedItemInInventoryOfThisArchetype(baseItem.ArchetypeName);
                Color clr = Color.White;
                if (heroBaseItem == null)
                {
                    bCanCraftItem = false;
                    clr = Color.Gray;
                    // The sprite is drawn with alpha 96 to look faded; alpha is set back to 255
                    // before the name is drawn, so the text is gray but opaque.
                    clr.A = 96;
                }

                origin.Y += 64;
                DrawSpriteToScreenCoordinates(GetSpriteByName(baseItem.spriteName), (int)origin.X, (int)origin.Y, 64, 64, 
                    false, clr);
                SetActiveFont(fontNyala24);
                clr.A = 255;
                DrawString(baseItem.Name, new Vector2(origin.X + 64 + 6, origin.Y + 8), clr);

                // Each required hammer takes a 66-pixel row, starting 66 below the base item, and
                // lacking any one blocks the craft.
                foreach (string hammerType in selectedBlueprint.hammerUpgradesRequired)
                {
                    bool bHavePerk = false;
                    if (hero.HasHammerOfType(hammerType))
                    {
                        bHavePerk = true;
                    }

                    clr = Color.White;
                    if (!bHavePerk)
                    {
                        bCanCraftItem = false;
                        clr = Color.Gray;
                        clr.A = 96;
                    }
                    DrawSpriteToScreenCoordinates(GetSpriteByName("upgrade_hammer_sprite"), (int)origin.X, (int)origin.Y + iVerticalPad, 64, 64,
                        false, clr);

                    dmMagicModifier mod = dmUtilities.theGame.GetMagicModifierInfo(hammerType);
                    string mod_name = "", mod_description = "";
                    mod.GetNameAndDescription(ref mod_name, ref mod_description, true);
                    mod_name = "Upgrade Hammer: " + mod_name;

                    SetActiveFont(fontNyala24);
                    clr.A = 255;
                    DrawString(mod_name, new Vector2(origin.X + 64 + 6, origin.Y + iVerticalPad + 8), clr);
                    
                    iVerticalPad += 66;
                }

                // Metal slots 0 to 4 map to tiers 1 to 5; slots holding 0 are skipped and take no
                // row.
                for (int i = 0; i < 5; i++)
                {
                    if (selectedBlueprint.metalRequired[i] != 0)
                    {
                        int iCost = selectedBlueprint.metalRequired[i];
                        string strCost = iCost.ToString() + " " + dmArmory.GetElementNameForTier(i + 1);


                        if(dmArmory.CanAffordUpgrade(iCost, i+1))
                        {
                            clr = Color.White;
                        }
                        else
                        {
                            clr = Color.Gray;
                            bCanCraftItem = false;
                        }

                        DrawString(strCost, new Vector2(origin.X, origin.Y + iVerticalPad), clr);
                        iVerticalPad += 30;
                    }

                }
            }
            else
            {
                bCanCraftItem = false;
            }

            // Buttons Y
            iVerticalPad = 280;

            // Options at the bottom
            string[] answers = new string[dmArmory.iMenuChoicesCount];
            answers[0] = bCanCraftItem ? ("Craft a " + selectedBlueprint.GetItemName() + "!") : ("Not enough resources to craft.");
            answers[1] = "Nevermind.";

            int optionsTopY = iVerticalPad;

            for (int i = 0; i < dmArmory.iMenuChoicesCount; i++)
            {
                int yPos = (int)origin.Y + iVerticalPad;
                int xPos = (int)origin.X + 70;
                Color opCol = Color.White;

                if(i == 0 && !bCanCraftItem)
                {
                    opCol = Color.Gray;
                }
                if(i == 0 && dmArmory.fFailShake > 0)
                {
                    // Only the craft option shakes, by -2 plus RandomInt() mod 5, which is -2 to
                    // +2 pixels for a nonnegative random value.
                    xPos += -2 + (dmUtilities.RandomInt() % 5);
                    yPos += -2 + (dmUtilities.RandomInt() % 5);
                }
                
                DrawString(answers[i], new Vector2(xPos, yPos), opCol, false);

                // Each option's frame spans the full backdrop width and is 24 tall, though options
                // are spaced 28 apart.
                ui_mouseFrame m = ui_frames.AddClickFrame((int)origin.X, (int)origin.Y + iVerticalPad, menuBackdropRect.Width, 24, 2,
                    "armory_craft_craftitem_" + i.ToString(), dmUICallbacks.Armory_InDecideCraft);

                if (theGame.theInput.IsActiveFrame(m))
                {
                    dmArmory.iSelectedIdx = i;
                }

                iVerticalPad += 28;


                
            }

            // The sword follows iSelectedIdx at 28 pixels per option, matching the spacing of the
            // option loop.
            DrawSelectSword(new Vector2(origin.X + 64, origin.Y + optionsTopY + dmArmory.iSelectedIdx * 28), true);


            Color c = EvlatroColor.Yellow;

            if(dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount)
            {
                // The selected option is redrawn in yellow, except a blocked craft option, which
                // stays gray.
                if (bCanCraftItem || dmArmory.iSelectedIdx != 0)
                {
                    DrawString(answers[dmArmory.iSelectedIdx], new Vector2(origin.X + 70, origin.Y +
                    optionsTopY + dmArmory.iSelectedIdx * 28), c, false);
                }
            }
            
        }

        /// <summary>
        /// Draws a creature's condition labels in a row from vStart, sorted alphabetically with
        /// duplicate texts drawn once, and adds an "Extra Action" count when action points reach
        /// 200. The caller's font is restored at the end.
        /// </summary>
        public void DrawConditionText(dmCreature c,
            Vector2 vStart, int iXBoundary)
        {
            EvlatroSpriteFont formerFont = GetActiveFont();

            SetActiveFont(fontNyala18);

            int xPad = 0;

            Vector2 point = new Vector2(vStart.X, vStart.Y);

            // Sorting is done in place on the creature's own list, so its stored order changes as
            // a side effect of drawing.
            c.listConditionText.Sort(
                delegate(dmConditionText a, dmConditionText b)
                {
                    return a.strText.CompareTo(b.strText);
                });

            List<string> drawnStrings = new List<string>();
            foreach(dmConditionText k in c.listConditionText)
            {
                // Wraps only after at least one label is on the line. The new line is 18 pixels
                // higher, not lower, so extra rows stack upward from vStart.
                if(xPad != 0 && (point.X + k.width > iXBoundary))
                {
                    point.Y -= 18;
                    xPad = 0;
                    point.X = vStart.X;
                }
                if (!drawnStrings.Contains(k.strText))
                {
                    DrawString(k.strText, point, k.drawColor);
                    // Advances by the label's width plus a 6-pixel gap. Skipped duplicates do not
                    // advance the position.
                    xPad += k.width + 6;
                    point.X = vStart.X + xPad;
                    drawnStrings.Add(k.strText);
                }
            }

            if (c.iCurrentAP >= 200)
            {
                // Counts actions beyond the first: 200 AP gives 1, 250 gives 1, and 300 gives 2.
                int totalExtras = (c.iCurrentAP - 100) / 100;

                dmConditionText ct = new dmConditionText();
                ct.SetConditionText("Extra Action", 1, EvlatroColor.Orange, null);
                DrawString("^lExtra Action(" + totalExtras.ToString() + ")^7", point, Color.White);
            }

            SetActiveFont(formerFont);

            
        }

        /// <summary>
        /// Draws a wall tile at a pixel position and returns false without drawing when the tile is
        /// missing or not a wall. Tiles with a bottom style or a special texture are drawn whole
        /// from rectCymeroWall. Other tiles are drawn as two 32-pixel halves, each of which can use
        /// a neighbouring terrain's texture.
        /// </summary>
        private bool DrawCymeroWallTile(int iTileNum, int xPixelPos, int yPixelPos)
        {
            var world = theGame.theCurrentLevel;
            WorldTile t = world.GetTile(iTileNum);

            if (t == null || !t.IsWall())
            {
                return false;
            }

            // The terrain type indexes the level's texture ID table; a nonzero
            // iSpecialSnowflakeTexture replaces that ID.
            int iTextureID = world.genData.terrainTextureIDs[(int)t.iTerrain];
            if (t.iSpecialSnowflakeTexture != 0)
            {
                iTextureID = t.iSpecialSnowflakeTexture;
            }

            TextureInfo info = texturesByID[iTextureID];


            // if this thing has a proper bottom style, do that and return
            Rectangle sourceRect = new Rectangle(0, 0, 64, 64);
            Rectangle destRect = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            // Walls are tinted a warm reddish colour while a menu is active, and drawn untinted
            // otherwise.
            Color myColor = bMenuActive ? new Color(224, 168, 148, 255) : Color.White;
            Vector2 worldRotationOriginalPoint = new Vector2(0, 0);
            float shatterRotation = 0;
            
            

            if (bShatterWorldMode && theGame.ShatterWorldSad_ShouldTileShatter(iTileNum))
            {
                // fExtraFlavorCost builds up the time this tile has been shattering, so its
                // displacement grows each frame.
                t.fExtraFlavorCost += (float)theGame.GameUpdateFrameDeltaTime;
                // Rotation is timer * (iTileNum mod 31) * 0.314, so tiles whose number is a
                // multiple of 31 never rotate.
                shatterRotation = theGame.sad_ShatterWorldTimer * (iTileNum % 31) * .1f * 3.14f;

                float modVal = (float)Math.Sin(iTileNum);
                // Sine values between -0.1 and 0.1 become +0.1, so no tile stays still. For
                // example, tile 0 has sin 0 and moves by 0.1 * 1024 * elapsed.
                if (modVal < .1f && modVal > -.1f) { modVal = .1f; }
                destRect.X -= (int)(64 * 16 * modVal * t.fExtraFlavorCost);

                modVal = (float)Math.Sin(iTileNum % 6);
                if (modVal < .1f && modVal > -.1f) { modVal = .1f; }
                destRect.Y -= (int)(64 * 16 * modVal * t.fExtraFlavorCost);


            }



            
            // The whole-tile path draws the full 64-pixel width and returns before the half-tile
            // split.
            if(t.bottomWallStyle != WorldTile.cymeroBottomWallStyle.none || t.iSpecialSnowflakeTexture != 0)
            {
                sourceRect = t.rectCymeroWall;

                if (theGame.fTileShake > 0)
                {
                    // Jitter is RandomDouble() * 8 - 4 truncated to int, which for values in [0,
                    // 1) is -3 to +3 pixels.
                    destRect.X += (int)((double)(dmUtilities.RandomDouble() * 8) - 4);
                    destRect.Y += (int)((double)(dmUtilities.RandomDouble() * 8) - 4);
                }

                spriteBatch.Draw(info.Texture, destRect, sourceRect, myColor, shatterRotation, worldRotationOriginalPoint, SpriteEffects.None, 1f);
                return true;
            }

            Rectangle leftRect = new Rectangle(0, 0, 32, 64);
            Rectangle rightRect = new Rectangle(0, 0, 32, 64);
            destRect.Width = 32;

            Texture2D leftTerrainTexture = info.Texture;
            Texture2D rightTerrainTexture = info.Texture;

            // Each half defaults to the tile's own texture; TT_NONE keeps that default, and any
            // other terrain looks up its own texture.
            if (t.leftWallTerrain != TerrainType.TT_NONE)
            {
                leftTerrainTexture = texturesByID[world.genData.terrainTextureIDs[(int)t.leftWallTerrain]].Texture;
            }
            if (t.rightWallTerrain != TerrainType.TT_NONE)
            {
                rightTerrainTexture = texturesByID[world.genData.terrainTextureIDs[(int)t.rightWallTerrain]].Texture;
            }

            leftRect = t.rectCymeroLeftWallHalf;
            rightRect = t.rectCymeroRightWallHalf;

            if (theGame.fTileShake > 0)
            {
                destRect.X += (int)((double)(dmUtilities.RandomDouble() * 8) - 4);
                destRect.Y += (int)((double)(dmUtilities.RandomDouble() * 8) - 4);
            }

            destRect.Width = 32;
            spriteBatch.Draw(leftTerrainTexture, destRect, leftRect, myColor, shatterRotation,
                worldRotationOriginalPoint, SpriteEffects.None, 1f);

            // The right half is drawn 32 pixels to the right with the same jitter, so both halves
            // move together.
            destRect.X += 32;
            spriteBatch.Draw(rightTerrainTexture, destRect, rightRect, myColor, shatterRotation,
                worldRotationOriginalPoint, SpriteEffects.None, 1f);

            return true;
        }
    }
}
