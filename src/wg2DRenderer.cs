/*
 * Holds the renderer's UI and render state and draws the Armory screens, one call per frame. Each
 * Armory menu method first calls Armory_DrawBackdrop to center a 640x512 parchment box and
 * register its mouse frames. It then sets dmArmory.iMenuChoicesCount, draws its text, and adds one
 * click frame per option row. When input reports a row's frame as active, that row becomes
 * dmArmory.iSelectedIdx, and the selected row is redrawn in yellow with a sword from
 * DrawSelectSword. Selection, costs, melt values and stockpile counts live in static dmArmory
 * fields that these methods read and sometimes write; Armory_DrawStash draws the stockpile row
 * along the bottom of the same box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Xml.Linq;
using Steamworks;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Special textures and items that aren't in the master archive.
        /// (should probably be something implemented in the archive instead.)
        /// </summary>
        public TextureInfo baseEnvironmentTexture;
        public TextureInfo specialSnowflakeTexture;

        // ui_itemcards
        public itemcard cymeroItemCard;
        dmItem cachedDrawItem_Primary;
        dmItem cachedDrawItem_Compare;
        public statsbag vitalsBackpack;
        
        public inventoryPage cymeroInventoryPage;
        private const int UI_SHEET_WIDTH = 6;
        private const int UI_SHEET_HEIGHT = 8;

        private int ui_dialog_textureSourceColumn;

        public int[] ui_renderblocks;
        private string[] ui_itemInfoString;
        public int ui_iSelectedDialogResponseIndex;
        private bool bUI_DrawShadow = true;

        public int ui_iSkinnyPaperDollSlotNum;

        // main menu UI
        public int ui_iMainGameMenuSelectedBox;

        // Character sheet/masteries stuff
        public int ui_iCharacterSheetRowIndex;
        public int ui_iCharacterSheetColumnIndex;

        // Feedback window stuff
        public int ui_iFeedbackWindowPage = 0;
        public string[] ui_strFeedbackCategories;

        public bool ui_bEndGameFeedback = false;
        public int ui_iSelectedFeedbackType;
        public int ui_iSecondFeedbackPageWindowIndex;

        // Options menu
        public int ui_Options_SelectedOption;
        public ui_slider tempTestoSlider;
        public ui_slider tempTestoSlider2;

        // Start menu
        public int ui_SelectedStartMenuOption;

        // Masteries
        public MasteryLeftColumnTab[] masteryColumnTabs;

        public int iMasteryColumnIndex;
        public Vector2 vSelectedMasteryPosition;
        public bool bMasteryMenu_InMasteryColumn = true;
        public bool bPerkSelectButtonPressed;

        public List<GameOption> optionsList;

        dmVertex_QuadBeam uiQuad;
        dmVertex_QuadBeam ui_mmTopQuad;
        dmVertex_QuadBeam ui_mmBottomQuad;
        dmVertex_QuadBeam ui_LogoQuad;

        public Texture2D texMainMenuTop;
        public Texture2D texMainMenuBottom;
        public Texture2D texMainMenuLogo;
        public List<Texture2D> list_mmTopTextures;
        public List<Texture2D> list_mmBottomTextures;
        public int i_mmTopTextureIndex;
        public int i_mmBottomTextureIndex;
        public float f_mmSwitchTopTextureTimer;
        public float f_mmSwitchBottomTextureTimer;

        public int lastShopTopItemValue;
        private int lastShopBottomItemValue;
        private bool bLastShopItemSelectionWasViaMouse;

        public dmSprite slider_leftCap;
        public dmSprite slider_rightCap;
        public dmSprite slider_base;
        public dmSprite slider_marker;
        public dmSprite slider_checkbox_no;
        public dmSprite slider_checkbox_yes;
        public dmSprite slider_checkbox_yes_blood;
        public dmSprite slider_checkbox_locked;

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        public EvlatroSpriteFont fontCourier;
        public EvlatroSpriteFont fontNyala18;
        public EvlatroSpriteFont fontNyala24;
        public EvlatroSpriteFont fontNyala30;
        public EvlatroSpriteFont fontNyala48;
        public EvlatroSpriteFont fontVerdana18;
        public EvlatroSpriteFont fontXarNormal30;
        public EvlatroSpriteFont fontXarHighlight30;
        public EvlatroSpriteFont fontXarGray30;
        public EvlatroSpriteFont fontStatsNumbers;
        public EvlatroSpriteFont fontStatsText;
        public EvlatroSpriteFont fontStatsTextOutline;
        public EvlatroSpriteFont fontDamage;

        private EvlatroSpriteFont activeFont;
        
        public bool bMenuActive;

        float fXScreenPosThisFrame;
        float fYScreenPosThisFrame;

        public float fCameraXPosition;
        public float fCameraYPosition;

        public float fCameraGoalSpeed;
        public float fCameraCurrentSpeed;
        public bool bCameraInChaseMode;

        public int iCameraXDestination;
        public int iCameraYDestination;

        float fTileSizeThisFrame;

        /// <summary>
        /// Window size in pixels; the Armory methods halve it and cast to int to center their box,
        /// and the backdrop's full-window mouse frame is sized from it.
        /// </summary>
        public float fWindowXSize;
        public float fWindowYSize;

        public Dictionary<int, TextureInfo> texturesByID;
        public Dictionary<string, int> textureIDsByName;

        public TextureInfo m_DebugTexture;
        private TextureInfo dialogUI_ItemDisplayBox;
        private TextureInfo gameUI_hotbar;
        private TextureInfo gameUI_vitals;
        private TextureInfo m_blueDebugBox;
        private TextureInfo ui_spritesheet;
        private TextureInfo missingTexture;

        private Texture2D fowSmallTexture;
        private Rectangle fowSmallRect;
        
        public bool bShatterWorldMode;
        public bool bSpaceGridMode;

        Color[] fowColorArray;
        Color[] fowSmoothDestColorArray;
        Color[] fowSmoothOriginColorArray;
        Color[] fowMix;

        public Texture2D texQuadExplosionRay;
        public Texture2D texQuadBeam;
        public Texture2D texExplosionCore;

        public bool bShowDebugSpriteBorder;

        public bool bDrawWithSubmergeGradient;
        public float fDrawWithWaveyTiems;

        public float fCursorBlinkTime;
        public float fErrorTextShakeTime;

        private float m_xPixelPos;
        private float m_yPixelPos;

        private Dictionary<string, dmSprite> spriteDictionary;
        private Dictionary<string, dmAnimation> animDictionary;

        private int iNumberOfTextures;

        /// <summary>
        /// Supplies the UI frame manager, input, frame delta time and the dungeonMans whose glow
        /// timer drives the sword sway.
        /// </summary>
        dmGame theGame;

        public dmVertexParticleManager theVertexParticleManager;
        public int iXModToStringFromCoinSprite;

        public Color unlitColor;
        public Color dungeonBGColor;

        /// <summary>
        /// The melt screens set this to white before word-wrapped text, so text drawn after other
        /// screens does not inherit a leftover color.
        /// </summary>
        public Color currentLineDrawColor;

        public bool bUseSectionOfWordWrappedString;

        public int iXPAwardCounters;
        public Vector2 vecXPLoc;
        public float fXPAwardFloatTimer;

        public PaperDollPosition[] dollPositions;
        public PaperDollPosition currentDollPosition;
        public GameMenuTab[] gmtArray;
        public GameMenuTabInfo selectedTab;

        public int GAME_MENU_LEFT;
        public int GAME_MENU_RIGHT;
        public int GAME_MENU_TOP;
        public int GAME_MENU_BOTTOM;

        private Rectangle screenPosRect;
        private Rectangle textureRect;

        char[] choppedString;
        private string m_drawStringChar;

        public Effect fowScribbleShader;

        public Effect vitalsShader;
        public Effect VPS_Effect;


        public Effect swampSubmergeShader;
        public Effect edgeShader_Enemy;
        public Effect edgeShader_Ally;
        public Effect borderglowEffect;
        public Effect echoMonsterGlowEffect;

        public Effect itemEchoEffect;

        public Effect chickenizeColorEffect;

        Effect currentSpriteBatchFX;

        public BasicEffect quadLaserEffect;

       

        public bool bDebugBlendFOWHasBeenSet;

        


        public bool bUseForcedDrawSortValue;
        public float fForcedDrawSortValue;

        public Vector2 lastDrawActorPosition;

        public bool bForceDropShadows;

        public bool bLockStringColor;

        public float spriteFont_SpacingAdjustment;

        public int[] overworldTerrainTextureIDs;

        private RenderTarget2D unexploredOverworldRT;
        private RenderTarget2D fowCutoutRT;
        private RenderTarget2D overworldGroundRT;
        RenderTarget2D jankStretchTestRT;
        
        Texture2D miniHealthBarTexture;
        Texture2D alphaCarvingTexture;
        Texture2D iconTexture;


        private Texture2D hackyItemShaderTexture;
        private Color[] hackyItemDestArray;
        private Color[] hackyItemSourceArray;

        public Texture2D chickenMaskTexture;

        public dmSprite sprite_swampRipple;

        public dmSprite sprite_backButton;
        public dmSprite sprite_characterSheet;
        public dmSprite sprite_armorer;
        public dmSprite sprite_skills_and_masteries_pullout;
        public dmSprite sprite_open_menu_button;
        public dmSprite sprite_dangerTile;

        public dmSprite sprite_switchHotbars;

        public dmSprite sprite_verve_icon;


        public bool bFadeTextWindow;
        public Color fadeColor;

        public List<Color> orderedColorsForSuperGlowing; // super glow starter pack

        #region Starfield-physics stuff
        const int kMaxStoredGlyphs = 10;
        #endregion

        public StarfieldStar[] starfield;
        public Vector3 vStarfieldDirection;
        static int[] lookAtAllTheseNumbers;

        /// <summary>
        /// Draws the "ui_sword" sprite next to a menu row at tip, scaled by fSizeMultiplier and
        /// swaying sideways over time.
        /// </summary>
        public void DrawSelectSword(Vector2 tip, bool bHiltToTheLeft, float fSizeMultiplier)
        {
            // The shrink in width and height is turned into offsets. At 0.5 the width drops 32 and
            // the height 10, so tip moves right 32 and down 5. The smaller sword then keeps the
            // same vertical center, and in the hilt-left case its right end stays 8 pixels left of
            // the original tip.
            int slupp = 64 - (int)(64 * fSizeMultiplier);
            int arp = 20 - (int)(20 * fSizeMultiplier);
            tip.X += slupp;
            tip.Y += arp / 2;
            // Without a dungeonMans the timer stays 0, so Sin gives 0 and the sword does not sway.
            float fec = 0;
            if (theGame.dungeonMans != null)
            {
                fec = theGame.dungeonMans.glowEffectTimer;
            }
            if (bHiltToTheLeft)
            {
                // Sin(fec * 3.14) repeats about every 2 units of the glow timer, moving the sword
                // up to 8 pixels either way; hilt-left places the whole 64-wide sprite before the
                // tip with an 8 pixel gap.
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)tip.X - 8 - 64 + (int)(Math.Sin(fec * 3.14) * 8), (int)tip.Y, (int)(64 * fSizeMultiplier), (int)(20 * fSizeMultiplier), false);
            }
            else
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)tip.X + 8 + (int)(Math.Sin(fec * 3.14) * 8), (int)tip.Y, (int)(64 * fSizeMultiplier), (int)(20 * fSizeMultiplier), true);
            }
        }

        /// <summary>
        /// Full-size shortcut; a multiplier of 1 makes both shrink offsets zero.
        /// </summary>
        public void DrawSelectSword(Vector2 tip, bool bHiltToTheLeft)
        {
            DrawSelectSword(tip, bHiltToTheLeft, 1);
        }

        /// <summary>
        /// Builds the shared Armory box and returns its rectangle so callers lay out text relative
        /// to it.
        /// </summary>
        Rectangle Armory_DrawBackdrop()
        {
            // A full-window frame named "armory_backdrop"; RemoveIfFalse ties its lifetime to
            // GameInArmoryMode, so the frame goes away once the game leaves Armory mode.
            ui_mouseFrame backdrop = theGame.theUIFrames.AddFrame(0, 0, (int)fWindowXSize, (int)fWindowYSize, 0, "armory_backdrop");
            backdrop.RemoveIfFalse = dmUICallbacks.GameInArmoryMode;
            int width = 640;
            int height = 512;
            // Centers the box: in a 1280x720 window x = 640 - 320 = 320 and y = 360 - 256 = 104.
            int x = (int)(fWindowXSize * 0.5f) - (width / 2);
            int y = (int)(fWindowYSize * 0.5f) - (height / 2);

            Rectangle armoryRect = new Rectangle(x, y, width, height);
            DrawParchmentBox(x, y, 20, 16);
            DrawSpriteToScreenCoordinates(sprite_armorer, x, y, sprite_armorer.Width, sprite_armorer.Height, true);

            // The back button sits 32 pixels in from the right edge and 16 above the top,
            // straddling the box border.
            DrawBackButton(armoryRect.Right - 32, armoryRect.Y - 16, 2, dmUICallbacks.Armory_AnyState);

            return armoryRect;
        }

        /// <summary>
        /// Main Armory menu with six choices; the row that is selected decides which sub-menu the
        /// click handler opens.
        /// </summary>
        public void Armory_DrawMainMenu()
        {
            // Must be set before the range check at the end, which uses this count to reject a
            // stale iSelectedIdx left over from a menu with more rows.
            dmArmory.iMenuChoicesCount = 6;
            dmUIMouseFrameManager FRAMEZOR = theGame.theUIFrames;
            Rectangle armoryRect = Armory_DrawBackdrop();
            SetActiveFont(fontNyala48);
            // The prompt below is placed from the coordinates this centered title returns, offset
            // by 4 pixels.
            Vector2 titleCoords = DrawStringCentered("Welcome to the Armory!", new Vector2((armoryRect.X + (armoryRect.Width / 2)), armoryRect.Y + 24), Color.White);
            
            SetActiveFont(fontNyala24);
            Vector2 chooserCoords = new Vector2(armoryRect.X + 32, armoryRect.Y + 84);
            Color col = Color.White;
            DrawString("What'll it be, champ?", new Vector2(titleCoords.X + 4, chooserCoords.Y), Color.White);
            // Skips one 26-pixel row plus 32 pixels of gap below the prompt before the first
            // option.
            chooserCoords.Y += 32 + 26;

            string[] options = new string[6];
            options[0] = "Here's some trash gear I'd like you to melt down.";         // 0
            options[1] = "Let's upgrade our starting weapons and armor.";       // 1
            options[2] = "I'd like to use resources to purchase Upgrade Hammers.";           // 2
            options[3] = "Let me see the Academy Wargear Vault.";                       // 3
            options[4] = "Can you make something from one of your Blueprints?";         // 4
            options[5] = "That's all, goodbye.";                                        // 5
            for (int i = 0; i < 6; i++)
            {
                Vector2 optionCoords = chooserCoords;
                optionCoords.Y += 26 * i;
                // Each row is 26 pixels tall and its frame begins 32 pixels left of the text, so
                // the sword area is clickable too. If more than one frame reports active, the
                // later row in the loop wins.
                ui_mouseFrame currentChoice = FRAMEZOR.AddClickFrame((int)chooserCoords.X - 32, (int)optionCoords.Y, 600, 26, ui_borderSize.Small, "armory_main_select_" + i, dmUICallbacks.Armory_InMainMenu);
                if (theGame.theInput.IsActiveFrame(currentChoice))
                {
                    dmArmory.iSelectedIdx = i;
                }
                DrawString(options[i], optionCoords, Color.White);
            }

            // The selected option is drawn a second time in yellow over its white copy, then
            // marked with the sword.
            if ((dmArmory.iSelectedIdx >= 0) && (dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount))
            {
                Vector2 selectedOptionCoords = chooserCoords;
                selectedOptionCoords.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(options[dmArmory.iSelectedIdx], selectedOptionCoords, EvlatroColor.Yellow);
                DrawSelectSword(selectedOptionCoords, true);
            }
        }

        // #armory
        public void Armory_DrawStorageUpgradeMenu()
        {
            // Two rows: upgrade and go back.
            dmArmory.iMenuChoicesCount = 2;
            dmUIMouseFrameManager FRAMEZOR = theGame.theUIFrames;
            Rectangle armoryRect = Armory_DrawBackdrop();


            // fFailShake counts down by the frame delta on each draw; while it is positive the
            // cost text jitters, so whatever sets it controls how long the shake lasts.
            if (dmArmory.fFailShake > 0)
            {
                dmArmory.fFailShake -= (float)theGame.GameUpdateFrameDeltaTime;
            }

            SetActiveFont(fontNyala48);
            Vector2 titleCoords = DrawStringCentered("The Wargear Vault", new Vector2((armoryRect.X + (armoryRect.Width / 2)), armoryRect.Y + 24), Color.White);
            SetActiveFont(fontNyala24);
            Vector2 chooserCoords = new Vector2(armoryRect.X + 32, armoryRect.Y + 84);







            // Only the center of this rectangle is used, by Armory_DrawStorageBar.
            Armory_DrawStorageBar(new Rectangle(armoryRect.X + 100, armoryRect.Y + 60, armoryRect.Width - 200, 48));

            chooserCoords.Y += 58;

            DrawStringCentered("The next Wargear Vault upgrade will cost us", new Vector2((armoryRect.X + (armoryRect.Width / 2)), chooserCoords.Y), Color.White);
            chooserCoords.Y += 34;

            int elementIdx = 0;
            int numNeeded = 0;

            // Fills the amount and a zero-based element index through the ref arguments; both
            // start at 0 in case the call leaves them unchanged.
            dmArmory.GetCostToUpgradeVaultStorage(ref numNeeded, ref elementIdx);

            // Tier names are 1-based (tier i + 1 for array index i, as in the stash row), hence
            // elementIdx + 1.
            string qtyString = numNeeded.ToString() + " " + dmArmory.GetElementNameForTier(elementIdx + 1);

            SetActiveFont(fontNyala30);
            Vector2 elementCoords = new Vector2((armoryRect.X + (armoryRect.Width / 2)), chooserCoords.Y);

            if (dmArmory.fFailShake > 0)
            {
                // For a non-negative RandomInt, % 11 gives 0 to 10, so the offset is -5 to +5
                // pixels on each axis, chosen anew every frame.
                elementCoords.X += (-5 + (dmUtilities.RandomInt() % 11));
                elementCoords.Y += (-5 + (dmUtilities.RandomInt() % 11));
            }

            DrawStringCentered(qtyString, elementCoords, Color.White);

            SetActiveFont(fontNyala24);

            chooserCoords.Y += 58;

            string[] options = new string[2];
            // Only the wording changes with affordability; the row is still registered as
            // clickable below, so it is the click handler that decides what happens.
            if (dmArmory.CanUpgradeVaultStorage())
            {
                options[0] = "Upgrade the Wargear Vault with two more spaces.";  
            }
            else
            {
                // Caret codes are in-string color markup; each colored span in these menus is
                // closed with ^7.
                options[0] = "^8The next Wargear Vault upgrade is too expensive.^7";
            }
            
            options[1] = "Go back.";                       

            // Loops to iMenuChoicesCount, which matches the two filled entries of options.
            for (int i = 0; i < dmArmory.iMenuChoicesCount; i++)
            {
                Vector2 optionCoords = chooserCoords;
                optionCoords.Y += 26 * i;
                ui_mouseFrame currentChoice = FRAMEZOR.AddClickFrame((int)chooserCoords.X - 32, (int)optionCoords.Y, 600, 26, ui_borderSize.Small, "armory_wargear_upgrade_" + i, dmUICallbacks.Armory_InWargearVaultUpgradeMenu);
                if (theGame.theInput.IsActiveFrame(currentChoice))
                {
                    dmArmory.iSelectedIdx = i;
                }
                DrawString(options[i], optionCoords, Color.White);
            }

            if ((dmArmory.iSelectedIdx >= 0) && (dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount))
            {
                Vector2 selectedOptionCoords = chooserCoords;
                selectedOptionCoords.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(options[dmArmory.iSelectedIdx], selectedOptionCoords, EvlatroColor.Yellow);
                DrawSelectSword(selectedOptionCoords, true);
            }
        }

        //#armory
        private void Armory_DrawStorageBar(Rectangle rect)
        {
            Color col = Color.White;
            string str = "Items stored: " + dmArmory.wargearStorage.Count.ToString() + "/" + dmArmory.iNumArmoryStorageSlots.ToString();
            // Uses >= so a count above capacity is marked the same as exactly full, e.g. 8/8 or
            // 9/8.
            if (dmArmory.wargearStorage.Count >= dmArmory.iNumArmoryStorageSlots)
            {
                str = "^1" + str + "^7";
            }
            
            DrawStringCentered(str, new Vector2(rect.Center.X, rect.Center.Y), col);
        }


        //#armory
        public void Armory_DrawStorageMainMenu()
        {           
            dmArmory.iMenuChoicesCount = 4;
            dmUIMouseFrameManager FRAMEZOR = theGame.theUIFrames;
            Rectangle armoryRect = Armory_DrawBackdrop();
            
            SetActiveFont(fontNyala48);
            Vector2 titleCoords = DrawStringCentered("The Wargear Vault", new Vector2((armoryRect.X + (armoryRect.Width / 2)), armoryRect.Y + 24), Color.White);
         
            SetActiveFont(fontNyala24);
            Vector2 chooserCoords = new Vector2(armoryRect.X + 32, armoryRect.Y + 84);

            Armory_DrawStorageBar(new Rectangle(armoryRect.X + 100, armoryRect.Y + 60, armoryRect.Width - 200, 48));
            chooserCoords.Y += 58;

            // Two centered lines describe which gear qualities the Vault accepts.
            DrawStringCentered("The Vault is for gear that is ^lLegendary^7 or ^2Set Piece^7 quality,", new Vector2((armoryRect.X + (armoryRect.Width / 2)), chooserCoords.Y), Color.White);
            chooserCoords.Y += 24;
            DrawStringCentered("or ^5Heroic^7 gear from fallen graduates past.", new Vector2((armoryRect.X + (armoryRect.Width / 2)), chooserCoords.Y), Color.White);

            chooserCoords.Y += 58;

            string[] options = new string[5];
            // Row 0 and row 1 switch to a grayed message when the vault is empty or the player has
            // no eligible gear; the row is still added as a click frame either way.
            if (dmArmory.wargearStorage.Count > 0)
            {
                options[0] = "Take items out of the Vault.";  
            }
            else
            {
                options[0] = "^8The Wargear Vault is empty.^7";
            }
            
            if (dmArmory.DoesPlayerHaveVaultEligibleGear())
            {
                options[1] = "Place special items into the Vault.";          
            }
            else
            {
                options[1] = "^8You don't have any items eligible to be stored in the Vault.^7";          
            }
            options[2] = "Use resources to increase the Wargear Vault's capacity.";          
            options[3] = "Just checking, thanks!";                                        


            // Only entries 0 to 3 of options are filled and shown, matching iMenuChoicesCount of
            // 4.
            for (int i = 0; i < 4; i++)
            {
                Vector2 optionCoords = chooserCoords;
                optionCoords.Y += 26 * i;
                // The frame names reuse the "armory_main_select_" prefix; the callback passed here
                // is specific to the vault hub.
                ui_mouseFrame currentChoice = FRAMEZOR.AddClickFrame((int)chooserCoords.X - 32, (int)optionCoords.Y, 600, 26, ui_borderSize.Small, "armory_main_select_" + i, dmUICallbacks.Armory_InWargearVaultMainMenu);
                if (theGame.theInput.IsActiveFrame(currentChoice))
                {
                    dmArmory.iSelectedIdx = i;
                }
                DrawString(options[i], optionCoords, Color.White);
            }

            if ((dmArmory.iSelectedIdx >= 0) && (dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount))
            {
                Vector2 selectedOptionCoords = chooserCoords;
                selectedOptionCoords.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(options[dmArmory.iSelectedIdx], selectedOptionCoords, EvlatroColor.Yellow);
                DrawSelectSword(selectedOptionCoords, true);
            }
        }

      


        /// <summary>
        /// Lets the player pick which class of carried gear to melt, from plain unlocked gear up to
        /// everything carried.
        /// </summary>
        public void Armory_ChooseMelt()
        {
            dmArmory.iMenuChoicesCount = 5;
            dmUIMouseFrameManager FRAMEZOR = theGame.theUIFrames;
            Rectangle armoryRect = Armory_DrawBackdrop();
            SetActiveFont(fontNyala30);
            currentLineDrawColor = Color.White;

            // Wraps the armorer's line between X + 128 and X + 576, the second value being an
            // absolute X limit and not a width.
            DrawWordWrappedString("I can turn your unwanted weapons and armor into raw materials, useful for both you and future graduates. What can you spare?", new Vector2(armoryRect.X + 128, armoryRect.Y + 32), armoryRect.X + 576, false);
            SetActiveFont(fontNyala24);
            string[] options = new string[5];
            options[0] = "Melt down all of my unlocked, non-magical gear."; 
            options[1] = "Melt down all of my unlocked gear that can't be Psychotossed."; 
            options[2] = "Melt down all of my unlocked gear.";    
            options[3] = "Here's ^3everything I'm carrying^7, just put it in a ^1fire^7.";      
            options[4] = "I've changed my mind."; 

            // Options start 172 pixels into the box to leave room below the wrapped paragraph.
            Vector2 chooserCoords = new Vector2(armoryRect.X + 32, armoryRect.Y + 172);
            for (int i = 0; i < 5; i++)
            {
                Vector2 optionCoords = chooserCoords;
                optionCoords.Y += 26 * i;
                ui_mouseFrame currentChoice = FRAMEZOR.AddClickFrame((int)chooserCoords.X - 32, (int)optionCoords.Y, 600, 26, ui_borderSize.Small, "armory_main_select_" + i, dmUICallbacks.Armory_InChooseMelt);
                if (theGame.theInput.IsActiveFrame(currentChoice))
                {
                    dmArmory.iSelectedIdx = i;
                }
                DrawString(options[i], optionCoords, Color.White);
            }

            if ((dmArmory.iSelectedIdx >= 0) && (dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount))
            {
                Vector2 selectedOptionCoords = chooserCoords;
                selectedOptionCoords.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(options[dmArmory.iSelectedIdx], selectedOptionCoords, EvlatroColor.Yellow);

                DrawSelectSword(selectedOptionCoords, true);
            }
        }

        /// <summary>
        /// Confirmation step after a melt choice. It totals the pending yield over five tiers and
        /// either shows the list with yes/no, or a nothing-to-melt message with two replies.
        /// </summary>
        public void Armory_ConfirmMelt()
        {
            dmArmory.iMenuChoicesCount = 2;
            dmUIMouseFrameManager FRAMEZOR = theGame.theUIFrames;
            Rectangle armoryRect = Armory_DrawBackdrop();
            currentLineDrawColor = Color.White;
            // are you sure you want to do tht
            int potentialIncrease = 0;
            // iPotentialMeltValue is read as one entry per tier, indices 0 to 4, filled before
            // this screen is drawn.
            for (int i = 0; i < 5; i++)
            {
                potentialIncrease += dmArmory.iPotentialMeltValue[i];
            }

            string[] options = new string[2];
            options[0] = "Yes, melt it all down.";
            options[1] = "I've changed my mind.";

            SetActiveFont(fontNyala30);
            // With a zero total the text and both option labels are replaced, but the same two
            // click frames and callback remain.
            if (potentialIncrease > 0)
            {
                DrawWordWrappedString("If I melt all that down, here's what I'll add to the stockpile.", new Vector2(armoryRect.X + 128, armoryRect.Y + 32), armoryRect.X + 576, false);
            }
            else
            {
                DrawWordWrappedString("Um, " + theGame.dungeonMans.Name + ", I'm sorry but there's nothing worth melting here.", new Vector2(armoryRect.X + 128, armoryRect.Y + 32), armoryRect.X + 576, false);
                options[0] = "How demoralizing...";
                options[1] = "Better go crush more monsters then!";
            }
            SetActiveFont(fontNyala24);
            Vector2 resourceCoords = new Vector2(armoryRect.X + 32, armoryRect.Y + 112);

            resourceCoords.X += 32;
            // Only nonzero tiers get a line, so lines pack together: values {3,0,1,0,0} give two
            // lines, "3 units of" the tier 1 name and "1 unit of" the tier 3 name, with Pluralize
            // choosing the word.
            for (int i = 0; i < 5; i++)
            {
                if (dmArmory.iPotentialMeltValue[i] != 0)
                {
                    int qty = dmArmory.iPotentialMeltValue[i];
                    int element = (i + 1);
                    DrawString("^5" + qty.ToString() + " " + dmUtilities.Pluralize("unit", qty) + " of " + dmArmory.GetElementNameForTier(element), resourceCoords, Color.White);
                    // advance the vertical pos for the next slot in line
                    resourceCoords.Y += 26;
                }
            }
            
            // Adds a gap below the resource list and undoes the 32 pixel indent from earlier so
            // the remaining text lines up with the box margin.
            resourceCoords.Y += 22;
            resourceCoords.X -= 32; 
            if (potentialIncrease > 0)
            {
                // Starts with ^7 to leave the color set by the ^5 resource lines.
                DrawWordWrappedString("^7Does that work for you? Mind you, Store-bought items aren't really as valuable as the good stuff from dungeons.", resourceCoords, armoryRect.X + 576, false);
            }

            // This 64 pixel advance happens even when the paragraph above is skipped, so the
            // options sit at the same height in both cases.
            resourceCoords.Y += 64;
            
            for (int i = 0; i < 2; i++)
            {
                Vector2 optionCoords = resourceCoords;
                optionCoords.Y += 26 * i;
                // Frame names use the "armory_choice_" prefix here rather than the main menu
                // prefix.
                ui_mouseFrame currentChoice = FRAMEZOR.AddClickFrame((int)resourceCoords.X - 32, (int)optionCoords.Y, 600, 26, ui_borderSize.Small, "armory_choice_" + i, dmUICallbacks.Armory_InConfirmMelt);
                if (theGame.theInput.IsActiveFrame(currentChoice))
                {
                    dmArmory.iSelectedIdx = i;
                }
                DrawString(options[i], optionCoords, Color.White);
            }

            if ((dmArmory.iSelectedIdx >= 0) && (dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount))
            {
                Vector2 selectedOptionCoords = resourceCoords;
                selectedOptionCoords.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(options[dmArmory.iSelectedIdx], selectedOptionCoords, EvlatroColor.Yellow);
                DrawSelectSword(selectedOptionCoords, true);
            }
        }
        
        
        /// <summary>
        /// Draws the five-tier resource stockpile along the bottom of the Armory box, with a fading
        /// delta over each tier after a change.
        /// </summary>
        public void Armory_DrawStash()
        {
            int width = 640;
            int height = 512;
      
            // This state uses a 576-pixel-tall layout, so the row is moved down to match that
            // box's bottom edge.
            if (dmArmory.menuState == dmArmory.ArmoryMenuState.purchase_hammer_menu)
            {
                height = 576;
            }

            int x = (int)(fWindowXSize * 0.5f) - (width / 2);
            int y = (int)(fWindowYSize * 0.5f) - (height / 2);

            // The row sits 110 pixels above the box bottom; columns start 68 pixels in and step
            // 120, giving x + 68, 188, 308, 428 and 548.
            Vector2 stashCoords = new Vector2(x + 20, y + height - 110);
            stashCoords.X += 48;
            Color c = Color.White;

            for (int i = 0; i < 5; i++)
            {
                string elemString = dmArmory.GetElementNameForTier(i + 1);

                // Tiers above the highest ever discovered show "???" in gray, but their count is
                // still drawn.
                if ((i + 1) > dmArmory.iHighestTierEverDiscovered)
                {
                    elemString = "???";
                    c = Color.DarkGray;
                }


                // An empty tier is grayed even if it has been discovered.
                if (dmArmory.currentMetal[i] == 0)
                {
                    c = Color.DarkGray;
                }


                SetActiveFont(fontNyala24);
                DrawStringCentered(elemString, stashCoords, c);
                SetActiveFont(fontNyala48);
                DrawStringCentered(dmArmory.currentMetal[i].ToString(), new Vector2(stashCoords.X, stashCoords.Y + 30), c);

                if (dmArmory.bShowMeltDelta)
                {
                    if (dmArmory.iMeltDelta[i] != 0)
                    {
                        // Gains fade in green and losses in red.
                        Color delt = (dmArmory.iMeltDelta[i] > 0) ? Color.Green : Color.Red;

                        // The factor (3 - fDeltaTimer) / 3 fades the color: 1 at timer 0, 0.5 at
                        // 1.5 and 0 at 3. It scales alpha too, so the number fades out.
                        c.R = (byte)(delt.R * ((3.0 - dmArmory.fDeltaTimer) / 3.0));
                        c.G = (byte)(delt.G * ((3.0 - dmArmory.fDeltaTimer) / 3.0));
                        c.B = (byte)(delt.B * ((3.0 - dmArmory.fDeltaTimer) / 3.0));
                        c.A = (byte)(delt.A * ((3.0 - dmArmory.fDeltaTimer) / 3.0));
                        Vector2 boratopf = stashCoords;
                        // The delta floats upward 16 pixels per unit of timer from the tier name
                        // row.
                        boratopf.Y -= (16 * dmArmory.fDeltaTimer);
                        DrawStringCentered(dmArmory.iMeltDelta[i].ToString(), boratopf, c);
                    }                    
                }               
                stashCoords.X += 120;
                // c is shared across the loop, so it is reset here or the gray or delta color
                // would carry into the next tier.
                c = Color.White;
            }
        }
      
    }
}
