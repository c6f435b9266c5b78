/*
 * Draws and lays out the left-side skills panel: vertical hotbar columns of ten slots, a
 * horizontal special hotbar along the bottom, hotbar switch arrows and, when shown, the mastery
 * browser with category tabs, perk rows and an info box. Each frame, Update steps the slide
 * offsets and re-adds the slide and menu buttons. Draw loads sprites on first use, zeroes every
 * hotbar slot's hit rectangle, then redraws the visible slots, which writes their rectangles back.
 * Draw clears the selected mastery and perk first, the perk-row pass fills them in, and the info
 * box reads them afterwards, so those steps must keep that order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Holds slide state for the hotbar and mastery tab buttons, plus the sprites and selection
    /// shared by Update and Draw. vPanelLocation, vPanelIn, slideState, iSlidePXPerSecond and
    /// slideButton are used without being declared here, so they come from the base panel.
    /// </summary>
    public class SlidingPanel_Skills : dmUISlidingPanel
    {
        /// <summary>
        /// Hotbar slots, ten per hotbar: hotbar n uses indexes n*10 to n*10+9. The special bottom
        /// hotbar 4 reads indexes 40 to 49 when it is shown.
        /// </summary>
        public SidePanelHotbarData[] sideButtons;
        /// <summary>
        /// Slide state for up to eight drawn mastery tabs, indexed by draw position rather than by
        /// tab. It is created on the first DrawMasteriesButtons call, so Update skips it until
        /// then.
        /// </summary>
        public SidePanelHotbarData[] masteryButtons;
        /// <summary>
        /// Index of the first tab in the eight-tab window. DrawMasteriesButtons clamps it to the
        /// range 0 to Length - 8, or to 0 when there are fewer tabs.
        /// </summary>
        public int iFirstMasteryIdx;
        /// <summary>
        /// Mastery that owns the selected perk. It is cleared at the start of Draw, set by
        /// DrawMasteriesInCatergoryOnBanner, then read by the info box.
        /// </summary>
        dmMastery selectedMastery;
        /// <summary>
        /// Perk under the current selection, cleared and set on the same schedule as
        /// selectedMastery and also handed to the main tooltip.
        /// </summary>
        public dmPerk selectedPerk;

        /// <summary>
        /// Set once GetSprites has run. Update and the draw helpers read the sprite fields below,
        /// which stay null until the first Draw.
        /// </summary>
        private bool bSpritesLoaded;
        private dmSprite spriteBackground;
        private dmSprite spriteHotbarButtonCore;
        private dmSprite spriteFancyTextBar;
        private dmSprite spriteUnspentPointsBlock;
        private dmSprite spriteMasteryOverlay;
        private dmSprite spritePerkFrameRectHighlight;

        // Doesn't work if you call this function from the Constructor - Game isn't fully loaded!
        private void GetSprites(wg2DRenderer theRenderer)
        {
            // Each sprite is looked up by name once and cached in a field for every later frame.
            spriteBackground = theRenderer.GetSpriteByName("ui_cymero_masteries_background");
            spriteHotbarButtonCore = theRenderer.GetSpriteByName("ui_cymero_masteries_panel_hotbar_button_core");
            spriteFancyTextBar = theRenderer.GetSpriteByName("ui_cymero_masteries_fancy_bar");
            spriteUnspentPointsBlock = theRenderer.GetSpriteByName("ui_cymero_masteries_unspent_points");
            spriteMasteryOverlay = theRenderer.GetSpriteByName("ui_perk_frame_mastery_overlay");
            spritePerkFrameRectHighlight = theRenderer.GetSpriteByName("ui_perk_frame_highlight");

            // Set only after all lookups finish, so Draw's check does not repeat them.
            bSpritesLoaded = true;
        }

        /// <summary>
        /// Draws one hotbar slot: frame, contents icon, hotkey label, stack count and power-state
        /// overlays. In mouse mode the slot is drawn at vButtonDrawLoc and btn.rect is set to
        /// match, so clicks land where the slot appears; in gamepad mode btn.rect is used as given
        /// and the slot is drawn inside it.
        /// </summary>
        public void DrawHotbarButton(Vector2 vButtonDrawLoc, ui_mouseFrame_DragAndDrop btn, int btnIdx, bool bActuallyGamepad = false, bool bHorizontal = false)
        {
            dmGame game = dmUtilities.theGame;
            wg2DRenderer renderer = dmUtilities.theGame.theRenderer;
            // Read once per slot and used below to cap the lock rounds shown for a power.
            int cd_modifier = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_cooldown);
            int buttonLeftEdge = (int)vButtonDrawLoc.X;


            // A gamepad slot draws its own icon only when empty; a filled slot gets its contents
            // drawn further down, at btn.rect.
            if (bActuallyGamepad)
            {
                if (btn.GetContainedHotbarable() == null)
                {
                    renderer.DrawSpriteToScreenCoordinates(
                        btn.icon,
                        btn.rect.X, btn.rect.Y,
                        btn.rect.Width, btn.rect.Height);
                }
            }
            else
            {
                // Hotbar Top
                renderer.DrawSpriteToScreenCoordinates(
                    spriteHotbarButtonCore,
                    buttonLeftEdge, (int)vButtonDrawLoc.Y,
                    spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height);
            }

            // Figure out powers
            // Should really pare down the # of function calls going on down below
            dmSpecialPower possiblePower = btn.GetContainedHotbarable() as dmSpecialPower;
            // A held archetype or ID that names generation data replaces the contained power. A
            // new archetype is built and passed through GetSpecialPowerOrUseDefault on the hero
            // object, and the result is what the cooldown checks use.
            if (game.CheckExistsGenerationData(btn.strHeldArchetypeOrID))
            {
                possiblePower = (dmSpecialPower)game.GetNewGenerationDataArchetype(btn.strHeldArchetypeOrID);
                possiblePower = game.dungeonMans.GetSpecialPowerOrUseDefault(possiblePower);
            }

            // Mouse-mode rectangle: the slot's screen position with the core sprite's size.
            Rectangle myRectangle = new Rectangle(
                buttonLeftEdge,
                (int)vButtonDrawLoc.Y,
                spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height);

            // Gamepad mode keeps its own rectangle. Mouse mode stores the drawn one back so input
            // hit tests match this frame's layout; Draw zeroed every rect beforehand, so slots not
            // drawn this frame cannot be hit.
            if (bActuallyGamepad) { myRectangle = btn.rect; }
            else { btn.rect = myRectangle; }

            // The active frame is highlighted twice: a tint here under the icon, and a frame
            // sprite at the end on top of everything.
            bool drawHighlight = dmUtilities.theGame.theInput.IsActiveFrame(btn);
            if (drawHighlight)
            {
                renderer.DrawDebugTexture(myRectangle, renderer.GetLegendaryTextColor(Color.White));
            }

            IHotbarable hotbarable = btn.GetContainedHotbarable();
            if (hotbarable != null)
            {
                if (bActuallyGamepad)
                {

                    dmSprite btnHotbarSprite = hotbarable.GetHotbarSprite(EHotbarableSpriteCondition.Color);
                    renderer.DrawSpriteToScreenCoordinates(
                        btnHotbarSprite,
                        btn.rect.X, btn.rect.Y,
                        btn.rect.Width, btn.rect.Height);
                }
                else
                {
                    // Highlight corresponding Hotbar Button on the Power Menu:
                    renderer.DrawSpriteToScreenCoordinates(
                        hotbarable.GetHotbarSprite(EHotbarableSpriteCondition.Color),
                        buttonLeftEdge, (int)vButtonDrawLoc.Y,
                        spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height);
                }

            }

            // Draw hotkey.
            if (!bActuallyGamepad)
            {
                renderer.SetActiveFont(renderer.fontNyala18);
                // The digit is the slot's place within its row, 1 to 9 and then 0: btnIdx 0 gives
                // 1, btnIdx 9 gives 0, btnIdx 12 gives 3.
                string hotkey = ((btnIdx + 1) % 10).ToString();
                int xStringOffset = buttonLeftEdge + 38;

                // Change hotkey modifier based on the row.  Fucking sucks, but it is what it is.
                if (btnIdx >= 10)
                {
                    if (btnIdx < 20)
                    {
                        hotkey = "C" + hotkey;
                        xStringOffset -= 16;
                    }
                    else if (btnIdx < 30)
                    {
                        hotkey = "S" + hotkey;
                        xStringOffset -= 16;
                    }
                    else if (btnIdx < 40)
                    {
                        hotkey = "A" + hotkey;
                        xStringOffset -= 16;
                    }
                    else if (btnIdx < 50)
                    {
                        // The tenth slot of the F row reads F10 rather than F0, so index 49 shows
                        // F10.
                        if (hotkey == "0") { hotkey = "10"; }
                        hotkey = "F" + hotkey;
                        xStringOffset -= 16;
                    }
                }

                renderer.DrawString(hotkey, new Vector2(xStringOffset, vButtonDrawLoc.Y + 34), Color.White);
            }

            // Counts and cooldown text are drawn in mouse mode, and in gamepad mode only for slots
            // exactly 64 pixels wide; narrower gamepad slots show tints only.
            bool shouldDrawAdditionalInfo = bActuallyGamepad == false || btn.rect.Width == 64;

            // Display quantity if item is a stack of atleast 1
            if (hotbarable != null && shouldDrawAdditionalInfo)
            {
                // A negative quantity hides the count. Zero draws the count and also dims the
                // slot; the count sits at x+38, y+4.
                int qty = hotbarable.GetHotbarDisplayQuantity();
                if (qty >= 0)
                {
                    renderer.DrawString(qty.ToString(),
                        new Vector2(buttonLeftEdge + 38, vButtonDrawLoc.Y + 4),
                        EvlatroColor.Yellow);

                    // A quantity of zero means you can't use it - trip "out of stock"
                    if (qty == 0)
                    {
                        renderer.DrawDebugTexture(myRectangle, new Color(0, 0, 0, 128));
                    }
                }
            }


            if (possiblePower != null)
            {
                // Emphasize power cooldowns,
                // Fade out powers that aren't unlocked
                bool power_unlocked = false;
                int iStrainCooldown = 0;
                int iP2LCooldown = 0;
                // Powers are matched by archetype name. A match marks the power unlocked, and if
                // several powers match, the last one sets both cooldowns.
                foreach (dmSpecialPower pwr in game.dungeonMans.GetUsablePowers())
                {
                    if (pwr.ArchetypeName == possiblePower.ArchetypeName)
                    {
                        power_unlocked = true;
                        // A positive modifier caps the lock rounds: modifier 3 with 5 lock rounds
                        // shows 3. At zero or below, the full lock rounds show.
                        if (cd_modifier > 0)
                        {
                            iP2LCooldown = Math.Min(cd_modifier, pwr.iP2LCooldownLockRounds);
                        }
                        else
                        {
                            iP2LCooldown = pwr.iP2LCooldownLockRounds;
                        }

                        // Strain counts only for powers with a stamina cost above zero, so a free
                        // power never gets the strain overlay, whatever its cooldown rounds.
                        if (pwr.GetStaminaCost(game.dungeonMans) > 0)
                        {
                            iStrainCooldown = pwr.iCooldownRounds;
                        }
                    }
                }

                // The overlays are exclusive, in this order: a power not unlocked is dimmed black;
                // otherwise lock rounds tint it red with the count; otherwise strain tints it dark
                // yellow with the count.
                if (!power_unlocked)
                {
                    renderer.DrawDebugTexture(myRectangle, new Color(0, 0, 0, 128));
                }
                else if (iP2LCooldown > 0)
                {
                    renderer.DrawDebugTexture(myRectangle, new Color(192, 0, 0, 96));
                    if (shouldDrawAdditionalInfo)
                    {
                        renderer.DrawStringCentered("^lLocked^7",
                            new Vector2(buttonLeftEdge + 24, vButtonDrawLoc.Y),
                            Color.White);
                        renderer.DrawStringCentered("^l" + iP2LCooldown + "^7",
                            new Vector2(buttonLeftEdge + 24, vButtonDrawLoc.Y + 20),
                            Color.White);
                    }
                }
                else if (iStrainCooldown > 0)
                {
                    renderer.DrawDebugTexture(myRectangle, new Color(64, 64, 0, 96));
                    if (shouldDrawAdditionalInfo)
                    {
                        renderer.DrawStringCentered("^lStrain^7",
                            new Vector2(buttonLeftEdge + 24, vButtonDrawLoc.Y),
                            Color.White);
                        renderer.DrawStringCentered("^l" + iStrainCooldown + "^7",
                            new Vector2(buttonLeftEdge + 24, vButtonDrawLoc.Y + 20),
                            Color.White);
                    }
                }
            }

            // Leaves the 18-point font active for whatever draws next.
            renderer.SetActiveFont(renderer.fontNyala18);

            // The highlight frame is drawn last so it sits over the icon, overlays and text. It
            // uses the mouse-mode position, not btn.rect.
            if (drawHighlight)
            {
                renderer.DrawSpriteToScreenCoordinates(
                    spritePerkFrameRectHighlight,
                    buttonLeftEdge, (int)vButtonDrawLoc.Y,
                    spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height);
            }

        }

        /// <summary>
        /// Draws ten slots of one hotbar left to right from startPosition and returns the point
        /// just past the last slot.
        /// </summary>
        private Vector2 DrawHotbarHorizontal(Vector2 startPosition, /* in */ int hotbarIdx)
        {
            // With the option off, nothing is drawn, startPosition comes back unchanged, and the
            // slots keep the zeroed rectangles Draw gave them, so they take no clicks.
            if (!dmUtilities.theGame.option_showBottomHotbar)
                return startPosition;
            // Hotbar 4 covers sideButtons 40 to 49.
            int buttonIdx = hotbarIdx * 10;

            for (int i = buttonIdx; i < buttonIdx + 10; i++)
            {
                ui_mouseFrame_DragAndDrop mouse_frame = sideButtons[i].myButton;
                // Passing i as btnIdx makes the hotkey label follow the slot index, which gives
                // the F prefix for hotbar 4.
                DrawHotbarButton(startPosition, mouse_frame, i, false, true);
                startPosition.X += spriteHotbarButtonCore.Width;
            }

            return startPosition;
        }

        // Returns the new start location needed for the MasteryButtons
        private Vector2 DrawHotbarVertical(
            /* in  */  int drawnHotbarIndex, /* literally, the row the guy is found */
            /* in  */  int columnIndex, /* where the hotbar row sits horizontally, left to right */
            /* in  */  bool useMaxSlideValue
        )
        {
            // Keeps the panel from moving past its resting position: any X left of vPanelIn snaps
            // back to it, and the state becomes panel_in.
            if (vPanelLocation.X < vPanelIn.X)
            {
                vPanelLocation = vPanelIn;
                slideState = SlidingPanelState.panel_in;
            }

            // The column is anchored at the panel's right edge minus slot 0's maximum slide. With
            // a 64-pixel button core the maximum slide is 32, as set in Update. With the panel
            // resting at X = -background width, the anchor is -32; adding the slide back puts the
            // slots at screen x 0.
            Vector2 vDrawLoc = new Vector2(
                vPanelLocation.X + spriteBackground.Width - sideButtons[0].iMaxSlideValue,
                vPanelLocation.Y + 10);

            int hotbarIdx = drawnHotbarIndex * 10;
            for (int i = hotbarIdx; i < hotbarIdx + 10; i++)
            {
                // useMaxSlideValue pins every slot at full slide; otherwise each slot uses its own
                // animated slide-out. Each extra column shifts one button width to the right.
                int x_loc = (int)vDrawLoc.X + (useMaxSlideValue ? sideButtons[0].iMaxSlideValue : sideButtons[i].iSlideoutValue);
                x_loc += columnIndex * spriteHotbarButtonCore.Width;
                ui_mouseFrame_DragAndDrop mouseFrame = sideButtons[i].myButton;
                DrawHotbarButton(new Vector2(x_loc, vDrawLoc.Y), mouseFrame, i);

                // Slots stack downward, so the returned Y is just below the tenth slot; Draw uses
                // it to place the arrows and buttons beneath.
                vDrawLoc.Y += spriteHotbarButtonCore.Height;
            }

            // The returned X is the anchor without the slide, -32 in the example above, which Draw
            // clamps to 0.
            return vDrawLoc;
        }

        /// <summary>
        /// Per-frame step: wires the mastery scroll callbacks once, sets the slide speed and
        /// resting position from the background sprite, advances the slide offsets, and re-adds the
        /// slide and menu button frames. It reads spriteBackground and spriteHotbarButtonCore, so
        /// it depends on Draw having loaded the sprites.
        /// </summary>
        public override void Update(float fFrameTime)
        {
            base.Update(fFrameTime);

            dmGame game = dmUtilities.theGame;
            dmUIMouseFrameManager uiFrames = game.theUIFrames;
            dmInput input = game.theInput;

            // Both scroll callbacks are set together, so checking only the down button's callback
            // is enough to run this once.
            if (uiFrames.masteryButtonDown.onPulse == null)
            {
                uiFrames.masteryButtonDown.onPulse = dmUICallbacks.MoveMasteryScrollbarDown;
                uiFrames.masteryButtonUp.onPulse = dmUICallbacks.MoveMasteryScrollbarUp;
            }

            int frameHeight = spriteBackground.Width;
            // The slide speed is five background widths. vPanelIn places the panel's left edge one
            // full background width left of the screen edge.
            iSlidePXPerSecond = frameHeight * 5;
            vPanelIn = new Vector2(-spriteBackground.Width, 0);

            // The rest is all hotbar buttons
            int buttonYLoc = (int)vPanelLocation.Y;

            // Only hotbar 0's slots, indexes 0 to 9, get slide updates here, and mastery tabs 0 to
            // 7 are updated in the same loop.
            for (int i = 0; i < 10; i++)
            {
                // The maximum slide is half a button width, which is the same amount
                // DrawHotbarVertical subtracts from its anchor.
                sideButtons[i].iMaxSlideValue = spriteHotbarButtonCore.Width / 2;

                // A slot slides out while it is hovered, holds an item or holds an archetype or
                // ID; otherwise it slides back.
                if (input.activeMouseFrame == sideButtons[i].myButton
                    || sideButtons[i].myButton.containedItem != null
                    || String.IsNullOrEmpty(sideButtons[i].myButton.strHeldArchetypeOrID) == false)
                {
                    sideButtons[i].iSlideDelta = 1;
                }
                else
                {
                    sideButtons[i].iSlideDelta = -1;
                }

                // sideButtons[i] is an array element, so this struct method changes the stored
                // slot; calling it on a local copy would lose the change.
                sideButtons[i].UpdateSlide();

                buttonYLoc += spriteHotbarButtonCore.Height;

                // masteryButtons stays null until the first DrawMasteriesButtons run.
                if (i < 8 && masteryButtons != null)
                {
                    masteryButtons[i].UpdateSlide();
                }
            }

            // Both frames are 64 pixels square, placed 16 and 80 pixels below the ten stacked
            // slots, the offsets Draw uses for the pullout and menu sprites.
            slideButton = uiFrames.AddFrame(0, buttonYLoc + 16, 64, 64, 1, "skillspanel_slidebutton");
            slideButton.SetActive(true);
            slideButton.funcOnClick = dmUICallbacks.ChangeSkillsSlideState;

            ui_mouseFrame openButton = uiFrames.AddFrame(0, buttonYLoc + 80, 64, 64, 1, "menupanel_openbutton");
            openButton.SetActive(true);
            openButton.funcOnClick = dmUICallbacks.OpenMainGameMenu;
        }

        /// <summary>
        /// Draws the hotbars every frame. The mastery browser is drawn too unless masteries mode is
        /// off and slideState is panel_out.
        /// </summary>
        public override void Draw(float fFrameTime)
        {
            // Kill the runaway right-click menu
            selectedMastery = null;
            // Cleared each frame, so a selection exists only if this frame's perk pass finds one;
            // the info box and tooltip read these after that pass.
            selectedPerk = null;

            dmGame game = dmUtilities.theGame;
            wg2DRenderer theRenderer = game.theRenderer;

            // Debug until everything switches over
            if (!bSpritesLoaded) { GetSprites(theRenderer); }

            // Gather Cooldown modifications
            int cooldown_modifier = dmPay2Lose.GetModifier(EPay2LoseModifiers.power_cooldown);

            // Every slot gets a zero-size rectangle off screen at X -128, so only slots drawn
            // below, which write their rectangles back, can be hit. myButton is a reference, so
            // writes through the foreach copy reach the shared button object.
            foreach (SidePanelHotbarData panelData in sideButtons) {
                panelData.myButton.rect.Width = 0;
                panelData.myButton.rect.Height = 0;
                panelData.myButton.rect.X = -128;
            }
            // The first column is the primary hotbar at column 0, and its return value positions
            // everything drawn beneath it.
            Vector2 vHotbarStart = DrawHotbarVertical(
                /* drawnHotbarIndex */
                game.theUIFrames.primaryHotbarIndex,
                /* columnIndex */
                0, /* So, this is the far left that this slide can be. */
                /* useMaxSlideValue */
                true
            );

            // This is for expanding to two hotbars, which... we will do eventually
            for (int i = 1; i < game.option_numHotbarsToDisplay; i++)
            {
                // Extra columns wrap over hotbars 0 to 3: primary 3 with two hotbars shows hotbar
                // 3, then hotbar 0 in column 1. Hotbar 4 is never reached this way.
                DrawHotbarVertical(
                    /* drawnHotbarIndex */
                    (game.theUIFrames.primaryHotbarIndex + i) % 4,
                    /* columnIndex */
                    i,
                    /* useMaxSlideValue */
                    true
                );
            }

            // Ten slots are right-aligned against the backpack: window width minus backpack width
            // minus ten button widths, then shifted 8 left and placed 60 above the window bottom.
            float hotbar_s_xloc = theRenderer.fWindowXSize - theRenderer.backpackWidth - spriteHotbarButtonCore.Width * 10;
            Vector2 hotbarspecial_s_loc = new Vector2(hotbar_s_xloc, theRenderer.fWindowYSize - 48);

            // Special Hotbar
            hotbarspecial_s_loc.X -= 8;
            hotbarspecial_s_loc.Y -= 12;
            DrawHotbarHorizontal(hotbarspecial_s_loc, /* Special Hotbar */ 4);

            // Increment/Decrement hotbar arrow
            int swap_arrowButtonX = (int)Math.Max(0, vHotbarStart.X);
            // The arrow strip is clamped to x 0 or more, since the column anchor is negative at
            // rest. Its 64 by 16 area splits into a 32-pixel decrement half and a 32-pixel
            // increment half.
            dmSprite sw_sprite = theRenderer.sprite_switchHotbars;
            theRenderer.DrawSpriteToScreenCoordinates(sw_sprite, swap_arrowButtonX, (int)vHotbarStart.Y, 64, 16);
            {
                // The number shown is GetHotbarIndexDisplayValue, centred over the strip and 6
                // pixels above it.
                int draw_hotbar = game.theUIFrames.GetHotbarIndexDisplayValue();
                theRenderer.DrawStringCentered(draw_hotbar.ToString(), new Vector2(swap_arrowButtonX + 32, (int)vHotbarStart.Y - 6), Color.White);

                ui_mouseFrame decrButton = game.theUIFrames.AddFrame(swap_arrowButtonX, (int)vHotbarStart.Y, 32, 16, 2, "hotbar_decrement_index");
                ui_mouseFrame incrButton = game.theUIFrames.AddFrame(swap_arrowButtonX + 32, (int)vHotbarStart.Y, 32, 16, 2, "hotbar_increment_index");

                decrButton.funcOnClick = dmUICallbacks.DecreaseHotBarIndex;
                incrButton.funcOnClick = dmUICallbacks.IncreaseHotBarIndex;
            }

            dmSprite openSkillsSprite = theRenderer.sprite_skills_and_masteries_pullout;
            theRenderer.DrawSpriteToScreenCoordinates(openSkillsSprite, 0, (int)vHotbarStart.Y + 16, 64, 64);

            // With points to spend, a second copy of the pullout is drawn over the first with a
            // pulsing tint.
            if (game.dungeonMans.iUnspentMasteryPoints > 0)
            {
                // Double the sprite and re-draw it for glow effect.
                openSkillsSprite.xLoc += 64;
                // The glow runs from 0 to 1 as a sine of the timer with a period of about one
                // timer unit: 0.5 at timer 0, 1 at 0.25, 0 at 0.75. It sets all four tint
                // channels, alpha included.
                float glow = 0.5f + (0.5f * (float)Math.Sin(game.dungeonMans.glowEffectTimer * 6.28f));
                Color tintColor = new Color(glow, glow, glow, glow);
                theRenderer.DrawSpriteToScreenCoordinates(openSkillsSprite, 0, (int)vHotbarStart.Y + 16, 64, 64, false, tintColor);
            }

            theRenderer.DrawSpriteToScreenCoordinates(
                theRenderer.sprite_open_menu_button,
                0, (int)vHotbarStart.Y + 80, 64, 64);

            // Everything past this point is the mastery browser, which is skipped only when
            // masteries mode is off and slideState is panel_out.
            if (!game.bShowMasteriesMode && slideState == SlidingPanelState.panel_out) { return; }
            
            // From here down only SHOW this thing if we're supposed to:
            theRenderer.DrawSpriteToScreenCoordinates(
                    spriteBackground,
                    (int)vPanelLocation.X, (int)vPanelLocation.Y,
                    spriteBackground.Width, spriteBackground.Height);

            // The scroll buttons are repositioned and drawn before the tabs.
            DrawMasteryScrollbars(game.theUIFrames);

            // draw the sprites for the colum we're on
            int iMiddleWidth;
            Vector2 vTextSize;

            // The banner, title, stats and perk rows below all come from the current tab at
            // iMasteryColumnIndex.
            MasteryLeftColumnTab currColumn = theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex];
            dmSprite columnBannerSprite = currColumn.backgroundBannerSprite;
            theRenderer.DrawSpriteToScreenCoordinates(
                columnBannerSprite,
                (int)vPanelLocation.X + 87, (int)vPanelLocation.Y + 43,
                329, 552);

            // The caller's font is saved here and restored before DrawMasteriesButtons.
            EvlatroSpriteFont oldFont = theRenderer.GetActiveFont();
            theRenderer.SetActiveFont(theRenderer.fontNyala30);

            // Horizontal centre for the banner text, 245 pixels right of the panel's left edge.
            iMiddleWidth = 245 + (int)vPanelLocation.X;

            // Draw the title.
            vTextSize = theRenderer.MeasureString(currColumn.strTitle);
            theRenderer.DrawString(
                currColumn.strTitle,
                new Vector2(iMiddleWidth - vTextSize.X / 2, vPanelLocation.Y + 72),
                Color.White);

            // Draw the fancy text lower on the panel
            theRenderer.DrawSpriteToScreenCoordinates(
                 spriteFancyTextBar,
                (int)vPanelLocation.X + 118, (int)vPanelLocation.Y + 102,
                spriteFancyTextBar.Width, spriteFancyTextBar.Height);

            theRenderer.SetActiveFont(theRenderer.fontNyala18);

            // Dirty, disgusting code that's only here for the alpha (T_T)
            dmHero heroObj = game.dungeonMans;
            int totalPerkRank = 0;
            string strBottomValue = "";
            // The stat lines are chosen by lowercased title text. TryGetValue leaves the rank at 0
            // when the key is missing. A title matching none of these leaves rank 0 and no bottom
            // string, so the rank line below is skipped.
            if (currColumn.strTitle.ToLower().Contains("psychomanser")) {
                heroObj.ranksPerMastery.TryGetValue("psychomanser", out totalPerkRank);

                string strTextLabel = "Max Verve: ";
                // Integer division: rank 7 gives 7/3 + 2 = 4, and rank 0 gives 2.
                int maxVerveValue = totalPerkRank / 3 + 2;
                string strTextValue = strTextLabel + maxVerveValue.ToString();

                vTextSize = theRenderer.MeasureString(strTextValue);
                theRenderer.DrawString(
                    strTextValue,
                    new Vector2(iMiddleWidth - vTextSize.X / 2, vPanelLocation.Y + 132),
                    Color.White);

                strBottomValue = dmUtilities.GetPsychomansyStringsFromRank(totalPerkRank);
            }
            else if (currColumn.strTitle.ToLower().Contains("gentlemans")) {
                heroObj.ranksPerMastery.TryGetValue("southern_gentlemans", out totalPerkRank);

                string strTextLabel = "^oIrked^7 bonus damage: ";    
                // Three percent per rank, so rank 4 shows 12%.
                int irkedBonus = totalPerkRank * 3;
                string strTextValue = strTextLabel + irkedBonus.ToString() + "%";
                theRenderer.DrawStringCentered(
                    strTextValue,
                    new Vector2(iMiddleWidth, vPanelLocation.Y + 132),
                    Color.White);

                // Each restore is a flat base plus the rank percentage of the matching maximum,
                // truncated by the int cast: rank 4 with 150 max health gives 5 + (int)(0.12 *
                // 150) = 23.
                float fPercent = 0.03f * totalPerkRank;
                int extraHealth = 5 + (int)(fPercent * heroObj.maxHealth);
                int extraStamina = 5 + (int)(fPercent * heroObj.maxStamina);
                int extraMana = 2 + (int)(fPercent * heroObj.maxMana);

                string strRefreshing = "Refreshing Beverages restore";
                string strExtraHealth = "^1" + extraHealth.ToString() + " health";
                string strExtraStamina = "^3" + extraStamina.ToString() + " stamina";
                string strExtraMana = "^5" + extraMana.ToString() + " mana";

                theRenderer.DrawStringCentered(
                    strRefreshing,
                    new Vector2(iMiddleWidth, vPanelLocation.Y + 436),
                    Color.White);
                theRenderer.DrawStringCentered(
                    strExtraHealth,
                    new Vector2(iMiddleWidth, vPanelLocation.Y + 454),
                    Color.White);
                theRenderer.DrawStringCentered(
                    strExtraStamina,
                    new Vector2(iMiddleWidth, vPanelLocation.Y + 472),
                    Color.White);
                theRenderer.DrawStringCentered(
                    strExtraMana,
                    new Vector2(iMiddleWidth, vPanelLocation.Y + 490),
                    Color.White);

                strBottomValue = dmUtilities.GetGentlemansStringsFromRank(totalPerkRank);
            }
            else if (currColumn.strTitle.ToLower().Contains("wizardmans")) {
                // Only the rank is fetched here and no bottom string is set, so the rank line
                // shows only when the rank is nonzero.
                heroObj.ranksPerMastery.TryGetValue("wizardmans", out totalPerkRank);
                string currentTextLabel = "Max Mana: " + heroObj.maxMana;

                vTextSize = theRenderer.MeasureString(currentTextLabel);
                theRenderer.DrawString(
                    currentTextLabel,
                    new Vector2(iMiddleWidth - vTextSize.X / 2, vPanelLocation.Y + 132),
                    Color.White);
            }

            // The rank line sits at Y+112, between the title and the stat line at Y+132.
            if (totalPerkRank != 0 || !string.IsNullOrEmpty(strBottomValue)) {
                string strTextLabel = "Rank " + totalPerkRank + ": " + strBottomValue;
                vTextSize = theRenderer.MeasureString(strTextLabel);

                theRenderer.DrawString(
                    strTextLabel,
                    new Vector2(iMiddleWidth - vTextSize.X / 2, vPanelLocation.Y + 112),
                    Color.White);
            }

            theRenderer.SetActiveFont(theRenderer.fontNyala30);

            // draw unspent skill points
            if (game.dungeonMans.iUnspentMasteryPoints > 0) {
                int point_count = game.dungeonMans.iUnspentMasteryPoints;

                theRenderer.DrawSpriteToScreenCoordinates(
                    spriteUnspentPointsBlock,
                    iMiddleWidth - spriteUnspentPointsBlock.Width / 2, (int)vPanelLocation.Y,
                    spriteUnspentPointsBlock.Width, spriteUnspentPointsBlock.Height);

                theRenderer.DrawStringCentered(
                    "^l" + point_count + "^7",
                    new Vector2(iMiddleWidth, vPanelLocation.Y),
                    Color.White);

                theRenderer.SetActiveFont(theRenderer.fontNyala18);

                theRenderer.DrawStringCentered(
                    dmUtilities.Pluralize("point", point_count) + " unspent",
                    new Vector2(iMiddleWidth, vPanelLocation.Y + 28),
                    Color.White);
            }

            // This pass also sets selectedMastery and selectedPerk, which the info box below
            // needs.
            DrawMasteriesInCatergoryOnBanner(
                 (int)vPanelLocation.X,
                (int)vPanelLocation.Y + 175,
                /* middleWidth */ iMiddleWidth);

            // Draw the mastery info box.
            theRenderer.SetActiveFont(theRenderer.fontNyala18);

            // The info box needs a selected mastery, a panel neither out nor sliding in, and
            // nothing held by the mouse, so it stays hidden during drags.
            if (selectedMastery != null
                && slideState != SlidingPanelState.panel_out
                && slideState != SlidingPanelState.sliding_in
                && String.IsNullOrEmpty(game.theInput.mouseHeldArchetypeOrID))
            {
                Vector2 mctVec = new Vector2(512, 32);
                theRenderer.DrawParchmentBox((int)mctVec.X, (int)mctVec.Y, 22, 6);

                theRenderer.SetActiveFont(theRenderer.fontNyala30);
                theRenderer.DrawString("Mastery: " + selectedMastery.strMasteryName,
                    new Vector2(mctVec.X + 24, mctVec.Y + 24),
                    Color.White);

                theRenderer.SetActiveFont(theRenderer.fontNyala24);
                theRenderer.DrawSpriteToScreenCoordinates(spriteFancyTextBar,
                    (int)mctVec.X + 24, (int)mctVec.Y + 56,
                    spriteFancyTextBar.Width, spriteFancyTextBar.Height);

                // The wrap limit passed is the box's X plus 672.
                theRenderer.DrawWordWrappedString("^7" + selectedMastery.strMasteryDescription,
                    new Vector2(mctVec.X + 24, mctVec.Y + 76), (int)mctVec.X + 672);
            }

            theRenderer.SetActiveFont(oldFont);

            // The tabs are drawn after the caller's font is restored.
            DrawMasteriesButtons((int)vPanelLocation.X, (int)vPanelLocation.Y + 48);

            // Backpanel:
            ui_mouseFrame backpanel = game.theUIFrames.AddFrame(0, 0, 1280, 800, -1, "masteries_backpanel");
            backpanel.RemoveIfFalse = dmUICallbacks.GameInMasteriesMode;

            base.Draw(fFrameTime);
        }

        // seriously, let's just get this panning to work, feel free to rip the hotbar sliding stuff out
        private void DrawMasteriesButtons(int xPos, int yPos)
        {
            // Draws up to eight category tabs down the panel's left edge, starting at
            // iFirstMasteryIdx. It registers a click and wheel frame for each tab and sets each
            // tab's slide direction.
            dmGame game = dmUtilities.theGame;
            dmInput input = game.theInput;
            dmUIMouseFrameManager uiFrames = game.theUIFrames;
            wg2DRenderer renderer = game.theRenderer;

            // Only fill this out the first time this is called:
            if (masteryButtons == null)
            {
                masteryButtons = new SidePanelHotbarData[8];
            }

            // Low-side clamp of the scroll index.
            if (iFirstMasteryIdx < 0)
            {
                iFirstMasteryIdx = 0;
            }

            // The scroll offset is clamped so a full page of eight fits. With fewer than eight
            // tabs it stays at 0; the later indexing then depends on the bounds check in the
            // loop.
            if (iFirstMasteryIdx > renderer.masteryColumnTabs.Length - 8)
            {
                // With 11 tabs the index is capped at 3; with 5 tabs it becomes 0, since
                // Math.Max(0, -3) is 0.
                iFirstMasteryIdx = Math.Max(0, renderer.masteryColumnTabs.Length - 8);
            }

            // iMasteryButtonIdx counts the tabs actually drawn and indexes masteryButtons. The
            // loop bound grows by one per hidden tab, so at most eight tabs are drawn and the
            // index stays between 0 and 7.
            int iMasteryButtonIdx = 0;
            int iMasteryButtonMaxIdx = iFirstMasteryIdx + 8;
            bool bColumnTabSelected = false;

            // Disable everything - we will re-enable what we need to below
            for (int i = 0; i < renderer.masteryColumnTabs.Length; i++)
            {
                // Every category frame is disabled first so hidden tabs and tabs outside the
                // window stay inactive; visible tabs get their frames added again below.
                uiFrames.DisableFrame(renderer.masteryColumnTabs[i].strMasteryCategory);
            }

            for (int iMasteryColumnIdx = iFirstMasteryIdx; iMasteryColumnIdx < iMasteryButtonMaxIdx; iMasteryColumnIdx++)
            {
                if (iMasteryColumnIdx >= renderer.masteryColumnTabs.Length)
                {
                    break; // we've drawn enough buttons
                }

                // In case we want additional categories?
                if (renderer.masteryColumnTabs[iMasteryColumnIdx].ShouldDisplay() == false)
                {
                    // For example, a window of 0 to 7 with tab 2 hidden draws tabs 0, 1 and 3 to
                    // 8.
                    iMasteryButtonMaxIdx++; // Don't count this button, we didn't draw it
                    continue;
                }

                dmSprite columnSprite = renderer.masteryColumnTabs[iMasteryColumnIdx].sprite;
                // Stores the tab's screen position, at a fixed x of 16.
                renderer.masteryColumnTabs[iMasteryColumnIdx].vLoc = new Vector2(0 + 16, yPos);
                MasteryLeftColumnTab currentColumn = renderer.masteryColumnTabs[iMasteryColumnIdx];

                //calculate the x_loc for the current button
                int adjustment = masteryButtons[iMasteryButtonIdx].iSlideoutValue - 16;
                int yLocOfTab = yPos;
                int xLocOfTab = xPos + adjustment;
                int tabWidth = columnSprite.Width;
                int tabHeight = columnSprite.Height;
                masteryButtons[iMasteryButtonIdx].iMaxSlideValue = 16;
                ui_mouseFrame columnFrame = uiFrames.AddFrame(xLocOfTab, yLocOfTab, tabWidth, tabHeight, 1, currentColumn.strMasteryCategory);
                // var1 carries the tab's absolute index as text for the click callback.
                columnFrame.var1 = iMasteryColumnIdx.ToString();
                columnFrame.funcOnClick = dmUICallbacks.SelectMasteryCategory;
                columnFrame.funcOnMouseWheel = dmUICallbacks.Mastery_MouseWheel;
                columnFrame.RemoveIfFalse = dmUICallbacks.GameInMasteriesMode;
                columnFrame.RemoveIfTrue = dmUICallbacks.MasteryPanelNotBeingDrawn;

                // At most one tab is marked: the active input frame first, or, with the mouse
                // hidden, the tab matching the current column.
                bool bThisIsTheOne = false;
                if (input.IsActiveFrame(columnFrame) && !bColumnTabSelected)
                {
                    bColumnTabSelected = true;
                    bThisIsTheOne = true;
                }
                else if (input.IsMouseHidden()
                    && renderer.iMasteryColumnIndex == iMasteryColumnIdx
                    && !bColumnTabSelected)
                {
                    bColumnTabSelected = true;
                    bThisIsTheOne = true;
                }

                // A tab slides out when hovered with a visible mouse or when it is the current
                // column, and retracts otherwise; Update applies the step.
                if ((!input.IsMouseHidden() && input.activeMouseFrame == columnFrame)
                    || renderer.iMasteryColumnIndex == iMasteryColumnIdx) {
                    masteryButtons[iMasteryButtonIdx].iSlideDelta = 1;
                }
                else
                {
                    masteryButtons[iMasteryButtonIdx].iSlideDelta = -1;
                }

                // The overlay is drawn only on the marked tab while focus is in the mastery
                // column; otherwise only the plain tab is drawn.
                if (bThisIsTheOne && renderer.bMasteryMenu_InMasteryColumn) {
                    renderer.DrawSpriteToScreenCoordinates(renderer.masteryColumnTabs[iMasteryColumnIdx].sprite,
                        xPos + adjustment, yPos,
                        columnSprite.Width, columnSprite.Height, false, Color.White);

                    renderer.DrawSpriteToScreenCoordinates(spriteMasteryOverlay,
                        xPos + adjustment, yPos,
                        columnSprite.Width, columnSprite.Height, false, Color.White);
                }
                else
                {
                    renderer.DrawSpriteToScreenCoordinates(renderer.masteryColumnTabs[iMasteryColumnIdx].sprite,
                        xPos + adjustment, yPos,
                        columnSprite.Width, columnSprite.Height, false, Color.White);
                }

                // Tabs stack by each sprite's height.
                yPos += columnSprite.Height;
                iMasteryButtonIdx++;
            }
        }

        // December 11, 2012: This is a helluva monster that could use some work
        void DrawMasteriesInCatergoryOnBanner(int xPos, int yPos, int iMiddleWidth)
        {
            // Lays out the current column's masteries as rows: a centred header showing points
            // spent over the maximum, then a centred row of perk frames. For each perk it works
            // out whether the perk is bought, buyable or locked, and registers a frame for
            // tooltips and clicks. It also makes the keyboard selection follow the mouse hover and
            // records the selected perk, its mastery and any requirement messages.
            dmGame game = dmUtilities.theGame;
            wg2DRenderer renderer = game.theRenderer;
            dmUIMouseFrameManager uiFrames = game.theUIFrames;
            dmInput input = game.theInput;

            int index = renderer.iMasteryColumnIndex;
            string errorMessage = null;
            // A column with no mastery list draws nothing but still reaches the tooltip code
            // below.
            if (renderer.masteryColumnTabs[index].containedMasteries != null)
            {
                // Normalize this value just in case it's out of bounds:
                if (renderer.vSelectedMasteryPosition.Y >= renderer.masteryColumnTabs[index].containedMasteries.Count)
                {
                    // The selected row is pulled back to the last mastery; with an empty list it
                    // becomes -1, which no row matches.
                    renderer.vSelectedMasteryPosition.Y = (float)renderer.masteryColumnTabs[index].containedMasteries.Count - 1;
                }

                // Grid position of the perk being drawn: Y is the row among the masteries shown, X
                // the perk within the row. It is compared with vSelectedMasteryPosition.
                Vector2 currentMasteryCordinates = Vector2.Zero;
                // add stuff for a mastery_category
                foreach (dmMastery containedMastery in renderer.masteryColumnTabs[index].containedMasteries)
                {
                    dmMastery mastery = game.dungeonMans.GetMasteryOrUseDefault(containedMastery);

                    // Check 
                    if (String.IsNullOrEmpty(mastery.strMasteryUnlockCheckFunction) == false)
                    { 
                        // Method
                        var anything = typeof(dmGazetteer).GetMethod(mastery.strMasteryUnlockCheckFunction);
                        // Invoke stated method
                        bool unlock_mastery = (bool)anything.Invoke(null, null);
                        if (unlock_mastery == false) { continue; }
                    }

                    string strMasteryPointsName = "";
                    string strMasteryPointsDesc = "";
                    mastery.GetNameAndDescription(ref strMasteryPointsName, ref strMasteryPointsDesc, true);

                    renderer.SetActiveFont(renderer.fontNyala30);
                    renderer.bForceDropShadows = true;

                    // For example, a mastery with 2 of 5 points spent reads Name (2/5).
                    string masteryHeaderString = strMasteryPointsName + " (" + mastery.iPointsSpentByPlayer + "/" + mastery.iMaxPerks + ")";

                    renderer.SetActiveFont(renderer.fontNyala18);
                    Vector2 vSize = renderer.GetActiveFont().MeasureString(masteryHeaderString);
                    renderer.DrawString(masteryHeaderString,
                        new Vector2(iMiddleWidth - (int)(vSize.X / 2), yPos),
                        Color.White);

                    renderer.SetActiveFont(renderer.fontNyala24);

                    int spendableRank = 0;
                    yPos += 22;

                    int perkCount = mastery.perkList.Length;
                    int frameWidth = renderer.GetSpriteByName("ui_perk_frame").Width;
                    // The row is centred with 16-pixel gaps: three perks with a 62-pixel frame
                    // span 3*62 + 2*16 = 218 pixels and start 109 left of centre.
                    int totalWidth = perkCount * frameWidth + (perkCount - 1) * 16;
                    int startX = iMiddleWidth - totalWidth / 2;
                    int idx_within_mastery = 0;

                    // draw the perk options
                    foreach (string perkName in mastery.perkList)
                    {
                        string err_strMasteryReq = "";
                        string err_strPrereqNotMet = "";

                        // When the selection is on this row, the selected column is clamped to the
                        // row's last perk.
                        if (currentMasteryCordinates.Y == renderer.vSelectedMasteryPosition.Y && renderer.vSelectedMasteryPosition.X >= mastery.perkList.Length)
                        {
                            renderer.vSelectedMasteryPosition.X = mastery.perkList.Length - 1;
                        }

                        dmPerk perk = (dmPerk)game.GetGameSystemDataArchetype(perkName);

                        string strPerksDescription = "";
                        string strPerksName = "";
                        perk.GetNameAndDescription(ref strPerksName, ref strPerksDescription, true);

                        bool bCanBeChosenForSpentPoint = true;
                        bool bIsChosenForSpentPoint = false;

                        // Failing either check blocks buying, and each check fills its own error
                        // string.
                        if (!perk.PrerequisitesMet(game.dungeonMans, ref err_strPrereqNotMet)) {
                            bCanBeChosenForSpentPoint = false;
                        }

                        if (!mastery.PrerequisitesMet((dmCreature)game.dungeonMans, ref err_strMasteryReq))
                            bCanBeChosenForSpentPoint = false;

                        // When both messages are present, the mastery message gets a leading
                        // newline and space before the two are joined later.
                        if (!String.IsNullOrEmpty(err_strMasteryReq) && !String.IsNullOrEmpty(err_strPrereqNotMet)) {
                            err_strMasteryReq = "\n " + err_strMasteryReq;
                        }

                        // The perk is on or off - disregard prerequisite-ness
                        if (spendableRank < mastery.iPointsSpentByPlayer) {
                            bCanBeChosenForSpentPoint = false;
                            bIsChosenForSpentPoint = true;
                            
                            // Bought perks show no requirement messages.
                            err_strMasteryReq = err_strPrereqNotMet = "";
                            // Perk that's already bought - fade it left
                            //  (aka. no change?)
                        }
                        // This is an unbought perk - fade it right? ... nah, leave
                        else if (spendableRank > mastery.iPointsSpentByPlayer) {
                            bCanBeChosenForSpentPoint = false;
                        }

                        // Passive perks and unbought perks get a plain frame. A bought non-passive
                        // perk gets a drag-and-drop frame that holds a power instead.
                        if (perk.bPassive || !bIsChosenForSpentPoint) {
                            ui_mouseFrame currFrame = uiFrames.AddFrame(startX, yPos, frameWidth, frameWidth, 2, strPerksName);
                            // There's a cleaner way to display this string, I think
                            currFrame.RemoveIfFalse = dmUICallbacks.PerkFrameIsCurrentlySelected;
                            currFrame.var1 = renderer.iMasteryColumnIndex.ToString();
                            currFrame.masteryArchetypeNameForMyPerkOrPower = mastery.ArchetypeName;
                            // The perk's index within its mastery, as text, for the callbacks.
                            currFrame.pointsSpentInMasteryForMyPerkOrPower = (idx_within_mastery).ToString();
                            // Only the next buyable perk gets the click that applies a point.
                            if (bCanBeChosenForSpentPoint)
                                currFrame.funcOnClick = dmUICallbacks.ApplyPointToMastery;

                            // My mouse is here, but my keyboard/controller is there, oh no.
                            if (!input.IsMouseHidden() && currFrame == input.activeMouseFrame) {
                                // Force this item to be the selected one
                                renderer.vSelectedMasteryPosition = currentMasteryCordinates;
                            }

                            // The tooltip shows the perk itself, together with its icon.
                            currFrame.bDisplayTooltip = true;
                            currFrame.bDrawPerkIcon = true;
                            currFrame.SetTooltipPayload(perk);
                        }
                        else // The problem, or the blessing?
                        {
                            // Gah!  We need to grab a power associated with it, if possible.
                            string perk_potential_power_icon = perk.strPowerOnIconDrag;
                            // A perk without a drag power falls back to a fixed power archetype,
                            // so the frame always has a power.
                            if (String.IsNullOrEmpty(perk_potential_power_icon))
                                // Just use Coldnado for a "no data" error
                                perk_potential_power_icon = "sp_coldnado";
                            dmSpecialPower perk_potential_power =
                                (dmSpecialPower)game.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(perk_potential_power_icon);

                            ui_mouseFrame_DragAndDrop currFrame =
                                uiFrames.AddSkillSheetButton(startX, yPos, frameWidth, frameWidth, 2, perk_potential_power);
                            currFrame.RemoveIfFalse = dmUICallbacks.PerkFrameIsCurrentlySelected;
                            currFrame.var1 = renderer.iMasteryColumnIndex.ToString();
                            currFrame.masteryArchetypeNameForMyPerkOrPower = mastery.ArchetypeName;
                            currFrame.pointsSpentInMasteryForMyPerkOrPower = (idx_within_mastery).ToString();
                            // There's a cleaner way to display this string, I think

                            // My mouse is here, but my keyboard/controller is there, oh no.
                            if (!input.IsMouseHidden() && currFrame == input.activeMouseFrame) {
                                // Force this item to be the selected one
                                renderer.vSelectedMasteryPosition = currentMasteryCordinates;
                            }

                            currFrame.bDisplayTooltip = true;
                            currFrame.SetTooltipPayload(perk);
                        }

                        // Things that could stand to go outside this loop:
                        bool bIsCurrentlySelected = false;
                        // The selection matches on grid position, so a mouse hover handled earlier
                        // in this same pass takes effect in the same frame.
                        if (renderer.vSelectedMasteryPosition == currentMasteryCordinates) {
                            bIsCurrentlySelected = true;
                            // Hook up gamepad control
                            game.theInput.gamepad_perkCurrentlySelectedInMasteriesPanel = perk;
                        }
                        
                        // Activate stuff if I'm selected - I'd like to create a function here eventually
                        if (bIsCurrentlySelected) {
                            // The last selected perk's messages become the tooltip error text.
                            // selectedMastery is the column's own entry, not the object returned
                            // by GetMasteryOrUseDefault.
                            errorMessage = err_strMasteryReq + err_strPrereqNotMet;
                            selectedMastery = containedMastery;
                            selectedPerk = perk;
                            renderer.currentLineDrawColor = Color.White;
                            renderer.SetActiveFont(renderer.fontNyala30);
                            renderer.SetActiveFont(renderer.fontNyala24);

                            // Press X to upgrade this perk#
                            // This is here just for detecting clicks, endButtonPress
                            if (renderer.bPerkSelectButtonPressed)
                            {
                                // Buy the perk if it meets the requirements:
                                if (bCanBeChosenForSpentPoint && game.dungeonMans.AddPointToMastery(mastery, false)) {
                                    // Reached only when the perk is the next buyable one and
                                    // AddPointToMastery reports success; any other press plays the
                                    // back sound.
                                    dmAudio.PlayUIFX("ui_confirm");
                                }
                                else {
                                    // Play a different failed-sound
                                    dmAudio.PlayUIFX("ui_back_01");
                                }

                                // The flag is cleared whether or not the purchase happened, so one
                                // press makes one attempt.
                                renderer.bPerkSelectButtonPressed = false;
                            }
                        }

                        // Right, now actually insert sprites
                        {
                            // Passive and active perks use different frame sprites, each with a
                            // matching highlight drawn on top when the perk is selected.
                            string perkFrameSpriteName = null, hoverFrameSpriteName = null;
                            if (perk.bPassive) {
                                if (bIsCurrentlySelected)
                                {
                                    hoverFrameSpriteName = "ui_perk_frame_passive_highlight";
                                }

                                perkFrameSpriteName = "ui_perk_frame_passive";
                            }
                            else
                            {
                                if (bIsCurrentlySelected)
                                {
                                    hoverFrameSpriteName = "ui_perk_frame_highlight";
                                }

                                perkFrameSpriteName = "ui_perk_frame";
                            }

                            // Draw background:
                            dmSprite uiFrameSprite = renderer.GetSpriteByName(perkFrameSpriteName);
                            renderer.DrawSpriteToScreenCoordinates(uiFrameSprite, startX, yPos, uiFrameSprite.Width, uiFrameSprite.Height);

                            // Draw the icon on top
                            renderer.DrawPowerIconToScreen(
                                new Rectangle(startX + 7, yPos + 7, 48, 48), perk, bIsChosenForSpentPoint, bCanBeChosenForSpentPoint);

                            // Draw the highlight bar
                            if (hoverFrameSpriteName != null)
                            {
                                // The highlight is drawn over both the frame and the icon.
                                dmSprite mouseOverSprite = renderer.GetSpriteByName(hoverFrameSpriteName);
                                renderer.DrawSpriteToScreenCoordinates(mouseOverSprite, startX, yPos, mouseOverSprite.Width, mouseOverSprite.Height);
                            }
                        }

                        // The next frame goes 16 pixels to the right; spendableRank, the perk
                        // index and grid X advance together.
                        startX += frameWidth + 16;
                        spendableRank++;
                        idx_within_mastery++;
                        currentMasteryCordinates.X++;
                    }

                    // New row: Y advances and X resets. The next header starts 64 pixels below
                    // this perk row's top, which is itself 22 below the header.
                    currentMasteryCordinates.Y++;
                    currentMasteryCordinates.X = 0;

                    yPos += 64;
                }

                yPos += 32;
            }
            // This is set on every draw, so it is null when no perk is selected.
            game.mainTooltip.strErrorString = errorMessage;

            // With the mouse hidden and slideState panel_out, the selection drives the main
            // tooltip: it is off while focus is on the column tabs, and otherwise shows
            // selectedPerk. Past Draw's early return, panel_out here means masteries mode is on.
            if (input.IsMouseHidden() && slideState == SlidingPanelState.panel_out) {
                if (game.theRenderer.bMasteryMenu_InMasteryColumn) {
                    game.mainTooltip.bActive = false;
                } else {
                    // The tooltip x moves 32 pixels per extra hotbar column: two columns put it at
                    // 544, with y at 230.
                    game.mainTooltip.bActive = true;
                    // This isn't quite working!  Ugh.
                    game.mainTooltip.SetPayload(selectedPerk);
                    // ^--- this won't actually be the selected perk
                    // change it after it breaks!

                    // The cursor is now on the guy it chose - but we're mislabelling it as the currently chosen item
                    game.mainTooltip.vScreenLoc = new Vector2(
                        512 + ((game.option_numHotbarsToDisplay - 1) * 32),
                        230);
                }
            }
        }

        /// <summary>
        /// Per-slot slide state: each UpdateSlide call moves iSlideoutValue by 2 toward 0 or toward
        /// iMaxSlideValue, depending on the sign of iSlideDelta. Because this is a struct, changes
        /// must be made through the array element.
        /// </summary>
        public struct SidePanelHotbarData
        {
            public ui_mouseFrame_DragAndDrop myButton;
            public int iSlideoutValue;
            public int iMaxSlideValue;
            public int iSlideDelta;

            /// <summary>
            /// With a maximum of 32, going from 0 to fully out takes 16 calls. A delta of 0 leaves
            /// the value alone, and an odd maximum is reached through the clamp.
            /// </summary>
            public void UpdateSlide()
            {
                if (iSlideDelta < 0)
                {
                    // Sliding down?  Modify me up
                    // Analogous to the stuffs in inventory
                    iSlideoutValue -= 2;

                    // The clamp keeps the value from going below 0.
                    if (iSlideoutValue < 0)
                    {
                        iSlideoutValue = 0;
                    }
                }
                else if (iSlideDelta > 0)
                {
                    // Sliding up?  Modify me down
                    iSlideoutValue += 2;

                    // If the maximum drops below the current value, the next outward step pulls
                    // the value down to the new maximum.
                    if (iSlideoutValue > iMaxSlideValue)
                    {
                        iSlideoutValue = iMaxSlideValue;
                    }
                }
            }
        }

        /// <summary>
        /// Places and draws the mastery up and down scroll buttons at the panel's left corners. The
        /// panel moves, so the rectangles are set again on every call.
        /// </summary>
        public void DrawMasteryScrollbars(dmUIMouseFrameManager theUIFrames)
        {
            wg2DRenderer theRenderer = dmUtilities.theGame.theRenderer;

            // Both buttons share one texture, which is fetched again whenever the down button's
            // texture is missing or disposed.
            ui_scrollButton downButton = theUIFrames.masteryButtonDown;
            ui_scrollButton upButton = theUIFrames.masteryButtonUp;

            // Draw special double-guy scrollbuttons.
            if (downButton.drawTex == null || downButton.drawTex.IsDisposed) { downButton.drawTex = upButton.drawTex = theRenderer.GetTextureByName("textures/cymero_masteries_ui").Texture; }
            // The up button starts 12 pixels above the panel top. The down button's top is at
            // panel Y + background height - 51, so it hangs 13 pixels below the background's
            // bottom edge.
            upButton.rect = new Rectangle((int)vPanelLocation.X, (int)vPanelLocation.Y - 12, 64, 64);
            downButton.rect = new Rectangle((int)vPanelLocation.X,
                (int)vPanelLocation.Y + spriteBackground.Height - 64 + 13, 64, 64);

            theRenderer.DrawScrollbutton(upButton, upButton.rect.X, upButton.rect.Y);
            theRenderer.DrawScrollbutton(downButton, downButton.rect.X, downButton.rect.Y);
        }

    }
}
