/*
 * Runs the title screen and new-hero creation as a state machine that advances once per frame.
 * Each frame UpdateMainMenu reads the save slots if they have not been read yet, then calls the
 * one Screen_ method that matches eMainMenuState; that method draws through the game's renderer
 * and reacts to the frame's executed input actions. Screens move on by assigning eMainMenuState
 * and share iMainMenuSelect, strCurrentInputText and several dialog flags, so a screen resets them
 * when it hands over. A new hero goes from slot choice through world generation, name, stats,
 * class, perks and sprite. A saved hero goes from slot choice to a timed fade into gameplay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    // this object is designed to hold a file name, name, and level, for viewing saved game data on the start screens
    public class loadableWorldData
    {
        public string strFileName;
        /// <summary>
        /// Name of the world folder: the last path segment of the one world directory in the slot.
        /// </summary>
        public string strWorldName;
        /// <summary>
        /// Hero built from the first *_hero.xml file found under the world. Null means no hero file
        /// was found, and the slot screens then send the player to name a new hero for that world.
        /// </summary>
        public dmHero activeHero;
    }

    /// <summary>
    /// Holds all main menu state between frames. Besides this class's own screens, other code
    /// reaches the instance as theGame.mainMenu, and the screens here also write eMainMenuState
    /// through that reference.
    /// </summary>
    public class dmMainMenuInterface
    {



        /// <summary>
        /// Screens and modal steps of the menu. UpdateMainMenu dispatches most values to a Screen_
        /// method. MMS_SelectNewAcademySlot and MMS_SelectGameToLoad share
        /// Screen_ShowLoadableHeroes, which checks which of the two is current. Values with no case
        /// there, such as MMS_WorldSelection and MMS_Done, run only the frame's begin and end draw
        /// calls.
        /// </summary>
        public enum MainMenuState
        {
            MMS_MainTitle	= 0,
	        MMS_EnterName	 ,
	        MMS_Credits		 ,
	        MMS_RollStats	 ,
	        MMS_ChooseClass  ,
	        MMS_ChoosePerks  ,
	        MMS_ChooseSprite ,	
            MMS_DataCruncherMain ,
            MMS_DataCruncherEconomy ,
            MMS_DataCruncherMonsters ,
            MMS_DataCruncherCharacter,
            MMS_DataCruncherHallOfFame,
	        MMS_WorldGeneration,
	        MMS_WaitForWorld,
	        MMS_WorldSelection,
	        MMS_SelectGameToLoad,
	        MMS_SelectNewAcademySlot,
	        MMS_CharacterRejected,
	        MMS_HowToPlay,
	        MMS_PreviewAlert,
            MMS_Options,
            MMS_WizardsHollow,
            MMS_Leaderboards,
            MMS_OfferPay2Lose,
            MMS_SettingsPay2Lose,
            MMS_OfferCommunity,
            MMS_MultipleSavesInSlotError,
            MMS_Done,
        }

        public KeyboardState keyboardState;
        /// <summary>
        /// Selects which Screen_ method runs in UpdateMainMenu. It is changed by the screens, by
        /// dialog callbacks, and by LoadSaveFromSlot when a slot holds more than one world.
        /// </summary>
        public MainMenuState eMainMenuState;
        public Keys[] keymap;
        /// <summary>
        /// Text buffer edited by UpdateInputBox. It is shared by world naming, hero naming and
        /// feedback entry, so screens clear it or reseed it when they hand over.
        /// </summary>
        public string strCurrentInputText = "";
        /// <summary>
        /// Message drawn under the name box. Screen_EnterName rebuilds it on every frame, and
        /// screens that leave clear it. The ^ sequences inside it are the same inline colour markup
        /// used in the other strings drawn here.
        /// </summary>
        public string strErrorText = "";

        public string strFeedbackMessage;
        public string strFeedbackEmail;

        // indicates that the input box is currently in editing mode 
        public bool bInputBoxActive;

        // indicates that the input box has finished editing and it's ready to be picked up
        public bool bInputBoxReadyForCollection;

        public Vector2 vInputBoxLocation;

        /// <summary>
        /// Set on the paths that send a world with no hero to name entry, marking the coming hero
        /// as newly founded.
        /// </summary>
        public bool bNewGame;

        // menus and where we are
        public int iPerksLeft = 2;
        public int iSpriteSelection = 1;
        /// <summary>
        /// Cursor index reused by nearly every screen and dialog with its own meaning: save slot,
        /// stat row, yes/no button, ironmans option or sprite index. For that reason, transitions
        /// usually set it to 0 or to a chosen start value.
        /// </summary>
        public int iMainMenuSelect = 0;
        /// <summary>
        /// Row focus on the sprite screen: 0 moves through hero sprites, 1 adjusts gender.
        /// </summary>
        public int iFinalizeCharacterSelectRow = 0;
        /// <summary>
        /// Save slot found by LoadSaveFromSlot to contain more than one world folder.
        /// Screen_MultipleSavesInSlot lists that slot's worlds.
        /// </summary>
        public int saveFolderIdxWithMultipleWorlds = 0;
        /// <summary>
        /// While false, the next UpdateMainMenu calls ReadInSaveData. Screens clear it to force a
        /// rescan after saves change on disk.
        /// </summary>
        public bool bStartDataHasBeenLoaded = false;
        /// <summary>
        /// Set when a launch is confirmed. From then until fReadyToGoTimer runs out, the screen
        /// draws a fade and ignores menu input.
        /// </summary>
        public bool bGameLoadedReadyToGo = false;
        /// <summary>
        /// Seconds left in the launch fade. It is set to 3.0 when a launch is confirmed and reduced
        /// by the frame delta every frame.
        /// </summary>
        public float fReadyToGoTimer = 0;
        /// <summary>
        /// Opens the reject-candidate dialog over the stat roll screen.
        /// </summary>
        public bool bAboutToRejectCandidate = false;
        /// <summary>
        /// Opens the launch dialog over the title screen. Screen_NewGameLoadGame hands its whole
        /// frame to that dialog while the flag is set.
        /// </summary>
        public bool bAboutToLaunchSavedGame = false;
        /// <summary>
        /// Opens the erase-academy dialog over the slot screen.
        /// </summary>
        public bool bAboutToEraseAcademy = false;
        /// <summary>
        /// Set while the normal/ironmans choice is showing on the world creation screen. Close
        /// dismisses it before it can leave that screen.
        /// </summary>
        public bool bAboutToChooseIronmans = false;
        public bool bMainMusicStarted = false;

        /// <summary>
        /// One entry per save slot after ReadInSaveData, null for an empty or unreadable slot.
        /// ReadInAllSaveNames replaces it with a packed array of worlds that have heroes, so the
        /// index then no longer matches the slot.
        /// </summary>
        public loadableWorldData[] loadableHeroes;
        /// <summary>
        /// Set by ReadInSaveData once any slot yields data. It decides whether the load option can
        /// be chosen on the title menu.
        /// </summary>
        public bool bCanLoadGame = false;

        /// <summary>
        /// First slot index of the visible window on the slot screen. It is kept by
        /// SetDrawRangeValuesForSelectingASaveSlot so that the selection stays on screen.
        /// </summary>
        public int saveSelectWindow_MinAcceptableSelectSlotForDrawing = 0;
        /// <summary>
        /// Last slot index of the visible window, inclusive. 0 is read as not yet set, and the next
        /// window update then derives it from the minimum.
        /// </summary>
        public int saveSelectWindow_MaxAcceptableSelectSlotForDrawing = 0;

        /// <summary>
        /// Class currently under the cursor on the class screen. Confirming needs it to be
        /// non-null, but this class only reads it.
        /// </summary>
        public dmCharacterClass selectedClass = null;
	    /// <summary>
	    /// Perk to assign when confirming on the perk screen. It is cleared after each pick.
	    /// </summary>
	    public dmPerk selectedPerk = null;

        /// <summary>
        /// Twenty rolled totals, read as five rows of four stats. Null makes Screen_RollStats roll
        /// a fresh set.
        /// </summary>
        public int[] statRolls = null;
        /// <summary>
        /// Creation-time perks not yet picked. It is built once per hero and shrinks with each
        /// pick.
        /// </summary>
        public List<dmObject> unchosenPerkList = null;

        /// <summary>
        /// Seconds spent on the preview alert. It only grows, and InitMainMenu does not reset it.
        /// </summary>
        public float fPreviewTimer = 0;


        /// <summary>
        /// Full paths of the world folders listed in the multiple-worlds dialog, in the same order
        /// as the dialog's responses.
        /// </summary>
        public List<string> allDirectoriesInFolderWithMultipleWorlds = null;

        /// <summary>
        /// Starts on the title screen through InitMainMenu. Save data is not read here but on the
        /// first UpdateMainMenu, because bStartDataHasBeenLoaded starts false.
        /// </summary>
        public dmMainMenuInterface()
        {
            InitMainMenu();
        }

        /// <summary>
        /// Resets the per-session menu state and returns to the title. It runs at construction and
        /// just before each hand-off to gameplay. It clears bStartDataHasBeenLoaded, so the next
        /// UpdateMainMenu rescans the saves. It leaves alone fPreviewTimer, the sprite row,
        /// selectedClass, selectedPerk and the window fields.
        /// </summary>
        public void InitMainMenu()
        {
            statRolls = null;
            iPerksLeft = 2;
            unchosenPerkList = null;
            iSpriteSelection = 1;
            iMainMenuSelect = 0;
    	    bInputBoxActive = false;
            bGameLoadedReadyToGo = false;
            bAboutToLaunchSavedGame = false;
            bAboutToRejectCandidate = false;
            loadableHeroes = null;
            bStartDataHasBeenLoaded = false;
            bMainMusicStarted = false;

            eMainMenuState = MainMenuState.MMS_MainTitle;
        }

        /// <summary>
        /// Returns false if the text contains any path or wildcard character or a period or comma.
        /// For example, "Ada.B" fails and "Ada B" passes. An empty string passes, and a null string
        /// throws because Contains is called on it.
        /// </summary>
        public bool CheckStringForValidity(string strCheck)
        {
            char[] invalidChars = { '\\', '/', ':', '*', '?', '\"', '<', '>', '|', '.', '*', ',' };

            foreach (char c in invalidChars)
            {
                if (strCheck.Contains(c))
                    return false;
            }

            return true;
        } 

        /// <summary>
        /// Moves the shared cursor by one for Up or Down and wraps it within 0..iMaxValue. For
        /// example, with iMaxValue 1, Up from 0 gives -1, which wraps to 1, and Down from 1 gives
        /// 2, which wraps to 0.
        /// </summary>
        void UpdateMenuSelectIndex(int iMaxValue)
        {
            int oldSelect = iMainMenuSelect;
            dmInput input = dmUtilities.theGame.theInput;

            if (input.ExecutedActions.Contains(ActionButton.Up))
                iMainMenuSelect--;
            if (input.ExecutedActions.Contains(ActionButton.Down))
                iMainMenuSelect++;
            if (iMainMenuSelect > iMaxValue)
                iMainMenuSelect = 0;
            if (iMainMenuSelect < 0)
                iMainMenuSelect = iMaxValue;
            // The click sounds only when the index really changed, so a frame with no movement
            // stays silent.
            if (oldSelect != iMainMenuSelect)
                dmAudio.PlayUIFX("ui_click_01");
        }

        /// <summary>
        /// Yes/no prompt for starting the saved game. Left picks 0 (launch) and Right picks 1. It
        /// runs instead of the title menu's input while bAboutToLaunchSavedGame is set.
        /// </summary>
        void Dialog_LaunchSavedGame()
        {
            dmGame theGame = dmUtilities.theGame;
            dmInput input = theGame.theInput;

            // Drawn on every call, including after confirmation, so the prompt stays visible under
            // the fade.
            theGame.theRenderer.DrawMainMenu_DialogLaunchSavedGame();

            // Once the launch is confirmed, all input is ignored. Screen_NewGameLoadGame counts
            // the fade down.
            if (bGameLoadedReadyToGo)
                return;

            if (input.ExecutedActions.Contains(ActionButton.Left))
            {
                iMainMenuSelect = 0;
                return;
            }

            if (input.ExecutedActions.Contains(ActionButton.Right))
            {
                iMainMenuSelect = 1;
                return;
            }

            if (input.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToRejectCandidate = false;
                return;
            }

            if (input.ExecutedActions.Contains(ActionButton.Enter) || input.ExecutedActions.Contains(ActionButton.Select))
            {
                // Launch: stop all audio, play the confirm sound, and start the 3-second countdown
                // that ends in BeginGameplay. Choosing 1 instead just closes the prompt.
                if (iMainMenuSelect == 0)
                {
                    dmAudio.StopEverything();
                    dmAudio.PlayUIFX("ui_confirm_big");
                    bGameLoadedReadyToGo = true;
                    fReadyToGoTimer = 3.0f;
                    return;
                }
                else
                    bAboutToLaunchSavedGame = false;
            }
        }

        /// <summary>
        /// Keeps the save slot window scrolled so that selectedValue falls inside
        /// saveSelectWindow_Min..Max. When the mouse is visible, the wheel scrolls the window one
        /// slot at a time and drags the selection along with it.
        /// </summary>
        void SetDrawRangeValuesForSelectingASaveSlot( int selectedValue )
        {
            dmGame theGame = dmUtilities.theGame;
            float winYSize = theGame.theRenderer.fWindowYSize;

            int saveSelectWindow_shownSaveSlots = 0;
            int saveSelectWindow_slotLength = 200;

            // Counts how many 200-pixel slots fit below a 350-pixel header, then subtracts one.
            // For example, a height of 900 stops the loop at 3, because 350 + 3*200 = 950 is not
            // below 900. After the decrement it is 2, so Max = Min + 2 and three slots are
            // inclusive.
            for (; 350 + saveSelectWindow_shownSaveSlots * saveSelectWindow_slotLength < winYSize; ++saveSelectWindow_shownSaveSlots) ;
            --saveSelectWindow_shownSaveSlots;

            // A Max of 0 is taken to mean uninitialised, so the window is sized from the current
            // Min.
            if ( saveSelectWindow_MaxAcceptableSelectSlotForDrawing == 0 )
                saveSelectWindow_MaxAcceptableSelectSlotForDrawing = saveSelectWindow_MinAcceptableSelectSlotForDrawing + saveSelectWindow_shownSaveSlots;

            dmInput input = dmUtilities.theGame.theInput;

            bool fallbackToPlayerCursor = false;

            // Wheel scrolling only applies while the mouse cursor is shown. With the cursor
            // hidden, only the selection moves the window.
            if (input.IsMouseHidden() == false)
            {
                int minSelectSlot = this.saveSelectWindow_MinAcceptableSelectSlotForDrawing;
                int actionDelta = 0;

                if (input.ExecutedActions.Contains(ActionButton.MouseWheel_Up))
                {
                    actionDelta = -1;
                    fallbackToPlayerCursor = true;
                }
                if (input.ExecutedActions.Contains(ActionButton.MouseWheel_Down))
                {
                    actionDelta = 1;
                    fallbackToPlayerCursor = true;
                }

                // The window start is clamped to 0..kNumSaveSlots - shown, and Max follows it. For
                // example, with 2 shown, a wheel-down from Min 0 gives Min 1 and Max 3.
                if (fallbackToPlayerCursor)
                {
                    this.saveSelectWindow_MinAcceptableSelectSlotForDrawing += actionDelta;

                    if (this.saveSelectWindow_MinAcceptableSelectSlotForDrawing < 0 )
                        this.saveSelectWindow_MinAcceptableSelectSlotForDrawing = 0;
                    else if ( this.saveSelectWindow_MinAcceptableSelectSlotForDrawing > dmGame.kNumSaveSlots - saveSelectWindow_shownSaveSlots )
                        this.saveSelectWindow_MinAcceptableSelectSlotForDrawing = dmGame.kNumSaveSlots - saveSelectWindow_shownSaveSlots;

                    this.saveSelectWindow_MaxAcceptableSelectSlotForDrawing = this.saveSelectWindow_MinAcceptableSelectSlotForDrawing + saveSelectWindow_shownSaveSlots;

                    // Only when the window really moved is the selection shifted by the same delta
                    // and clamped to 0..kNumSaveSlots-1. The active input frame is cleared so the
                    // same wheel input is not acted on again.
                    if (this.saveSelectWindow_MinAcceptableSelectSlotForDrawing != minSelectSlot)
                    {
                        selectedValue += actionDelta;
                        iMainMenuSelect = selectedValue;
                        iMainMenuSelect = Math.Max(0,Math.Min(dmGame.kNumSaveSlots - 1,iMainMenuSelect));
                        input.ClearActiveFrame();
                    }
                }
            }


            // Keeps the selection visible. A selection above the window makes it the new Min, and
            // one below makes it the new Max with Min = selection - shown. For example, selection
            // 5 with shown 2 gives the window 3..5.
            if (selectedValue < this.saveSelectWindow_MinAcceptableSelectSlotForDrawing)
            {
                this.saveSelectWindow_MinAcceptableSelectSlotForDrawing = selectedValue;
                this.saveSelectWindow_MaxAcceptableSelectSlotForDrawing = this.saveSelectWindow_MinAcceptableSelectSlotForDrawing + saveSelectWindow_shownSaveSlots;
            }
            else if ( selectedValue > this.saveSelectWindow_MaxAcceptableSelectSlotForDrawing )
            {
                this.saveSelectWindow_MaxAcceptableSelectSlotForDrawing = selectedValue;
                this.saveSelectWindow_MinAcceptableSelectSlotForDrawing = selectedValue - saveSelectWindow_shownSaveSlots;
            }


        }

        /// <summary>
        /// Title menu. It draws the menu, starts the title music once, and either hands the frame
        /// to the launch dialog or moves the highlighted option and acts on Enter. Options and
        /// leaderboards keep their own input, so the menu ignores keys while either mode is on.
        /// </summary>
        void Screen_NewGameLoadGame( dmGame theGame )
        {
            theGame.HideUI(false);
            theGame.theRenderer.DrawMainMenu_TitleScreen(true, bCanLoadGame);

            // bMainMusicStarted makes the title track start only on the first title frame after
            // InitMainMenu, not on every frame.
            if (bMainMusicStarted == false)
            {
                bMainMusicStarted = true;
                dmAudio.PlayTitleTrack();
            }

            // While the launch prompt is up, it takes over the screen's input. The countdown is
            // run here because the dialog itself returns early once confirmed.
            if (bAboutToLaunchSavedGame)
            {
                Dialog_LaunchSavedGame();

                if (bGameLoadedReadyToGo)
                {
                    // Counts the fade down in real frame time. When it drops below zero, the menu
                    // is reset, the gameplay font is set, and gameplay begins for the loaded hero.
                    fReadyToGoTimer -= (float)theGame.GameUpdateFrameDeltaTime;

                    if (fReadyToGoTimer < 0)
                    {
                        bGameLoadedReadyToGo = false;
                        InitMainMenu();
                        theGame.theRenderer.SetActiveFont(theGame.theRenderer.fontNyala18);
                        theGame.BeginGameplay(false);
                        theGame.bShowMainMenu = false;
                    }
                }
                return;
            }

            // The option index is stored on the renderer, which draws the highlight from it, so
            // moving it here is enough to change what is shown.
            if ( theGame.bOptionsMode == false && theGame.bLeaderboardsMode == false)
            {
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
                    theGame.theRenderer.ui_SelectedStartMenuOption -= 1;
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
                    theGame.theRenderer.ui_SelectedStartMenuOption += 1;
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                {
                    // Input text is cleared on every Enter, so the next text screen starts empty.
                    strCurrentInputText = "";

                    switch ((MainMenuOption)theGame.theRenderer.ui_SelectedStartMenuOption)
                    {
                        case MainMenuOption.new_academy:
                            // While the Wizard's Hollow notes are pending, both new and load are
                            // redirected to those notes first. Choosing the option again after
                            // they are dismissed continues as normal.
                            if (theGame.bNeedToShowWizardsHollowNotes)
                            {
                                dmAudio.PlayUIFX("ui_confirm");
                                eMainMenuState = MainMenuState.MMS_WizardsHollow;
                                break;
                            }
                            else
                            {
                                dmAudio.PlayUIFX("ui_confirm");

                                // Resets the slot window to start at slot 0 before entering the
                                // slot screen.
                                SetDrawRangeValuesForSelectingASaveSlot(0);
                                eMainMenuState = MainMenuState.MMS_SelectNewAcademySlot;
 
                            }
                            break;

                        case MainMenuOption.load_game:
                            if (theGame.bNeedToShowWizardsHollowNotes)
                            {
                                dmAudio.PlayUIFX("ui_confirm");
                                eMainMenuState = MainMenuState.MMS_WizardsHollow;
                                break;
                            }
                            else
                            {
                                // Loading only proceeds if some slot had data. Otherwise it plays
                                // the failure sound and stays on the title.
                                if (bCanLoadGame)
                                {
                                    SetDrawRangeValuesForSelectingASaveSlot(0);

                                    dmAudio.PlayUIFX("ui_confirm");
                                    eMainMenuState = MainMenuState.MMS_SelectGameToLoad;
                                }

                                else dmAudio.PlayUIFX("ui_failure");
                            }
                            break;

                        case MainMenuOption.options:
                            dmAudio.PlayUIFX("ui_confirm");
                            eMainMenuState = MainMenuState.MMS_Options;
                            break;

                        case MainMenuOption.leaderboards:
                            theGame.theLeaderboards.OpenMenu();
                            dmAudio.PlayUIFX("ui_confirm");
                            eMainMenuState = MainMenuState.MMS_Leaderboards;
                            break;
                        case MainMenuOption.community:
                            dmAudio.PlayUIFX("ui_confirm");
                            eMainMenuState = MainMenuState.MMS_OfferCommunity;
                            break;

                        case MainMenuOption.quit:
                            theGame.Exit();
                            break;

                        case MainMenuOption.credits:
                            dmAudio.PlayUIFX("ui_confirm");
                            eMainMenuState = MainMenuState.MMS_Credits;
                            break;

                        default:
                            break;
                    }
                }

                // Clamps the option to 0..6 with no wrap, for seven entries. Index 0 is skipped
                // while nothing can be loaded, so pressing Up from 1 lands back on 1.
                if (theGame.theRenderer.ui_SelectedStartMenuOption >= 7)
                    theGame.theRenderer.ui_SelectedStartMenuOption = 6;
                else if (theGame.theRenderer.ui_SelectedStartMenuOption < 0)
                    theGame.theRenderer.ui_SelectedStartMenuOption = 0;

                if (theGame.theRenderer.ui_SelectedStartMenuOption == 0 && bCanLoadGame == false)
                    theGame.theRenderer.ui_SelectedStartMenuOption = 1;
            }
        }

        /// <summary>
        /// Click handler for the community "yes" button. It plays a sound, opens the community
        /// invitation address with the system's default handler, and returns to the title. The
        /// return value is unused, so it is always null.
        /// </summary>
        public object OnCommunityDialogEnter( ui_mouseFrame frame, int id )
        {
            dmAudio.PlayFX("feedback_bird", 0);
            System.Diagnostics.Process.Start("https://community.example/invite");
            eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_MainTitle;
            return null;
        }

        /// <summary>
        /// Click handler for the community "no" button. It plays a sound and returns to the title.
        /// </summary>
        public object OnCommunityDialogReject( ui_mouseFrame frame, int id )
        {
            dmAudio.PlayFX("death_warlord_herald", 0);
            eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_MainTitle;
            return null;
        }

        /// <summary>
        /// Options screen drawn over a static title. ToggleOptionsMode(true) runs on every frame,
        /// and the screen returns to the title once HandleOptionsInput has turned options mode off.
        /// </summary>
        void Screen_Options()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.ToggleOptionsMode(true);

            theGame.theRenderer.DrawMainMenu_TitleScreen(false, false);
            // The sprite batch opened for the menu is ended before the dialog draws and reopened
            // afterwards. That way the title drawn so far is submitted first, and the rest of the
            // frame again has an open batch.
            theGame.theRenderer.EndSpriteBatch();
            theGame.theRenderer.Dialog_Options();
            theGame.HandleOptionsInput();

            if (theGame.bOptionsMode == false)
                eMainMenuState = MainMenuState.MMS_MainTitle;

            theGame.theRenderer.BeginSpriteBatch();

        }

        /// <summary>
        /// Leaderboards screen. It draws over the title, passes the frame's actions to the
        /// leaderboards, and returns to the title when they clear bLeaderboardsMode.
        /// </summary>
        void Screen_Leaderboards()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.theRenderer.DrawMainMenu_TitleScreen(false, false);
            theGame.theRenderer.EndSpriteBatch();

            theGame.theLeaderboards.Draw(theGame.theRenderer);
            theGame.theLeaderboards.HandleInput(theGame.theInput.ExecutedActions);

            if ( theGame.bLeaderboardsMode == false )
                eMainMenuState = MainMenuState.MMS_MainTitle;

            theGame.theRenderer.BeginSpriteBatch();

        }

        /// <summary>
        /// Settings screen for the Pay2Lose options, drawn with the menu batch closed around it.
        /// Nothing here leaves this state; input handling belongs to dmPay2Lose.
        /// </summary>
        void Screen_Pay2LoseSettings()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.theRenderer.EndSpriteBatch();
            dmPay2Lose.Draw(theGame.theRenderer);
            dmPay2Lose.HandleInput(theGame.theInput.ExecutedActions);
            theGame.theRenderer.BeginSpriteBatch();
        }

        /// <summary>
        /// Shows the Wizard's Hollow notes over the title. Enter or Close clears
        /// bNeedToShowWizardsHollowNotes, so the title's new and load options stop redirecting
        /// here.
        /// </summary>
        void Screen_WizardsHollow()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.theRenderer.DrawMainMenu_TitleScreen(false, false);
            theGame.theRenderer.EndSpriteBatch();

            theGame.theRenderer.Dialog_ShowWizardsHollow();
            if (theGame.bEnterForRenderFrame || theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                theGame.bNeedToShowWizardsHollowNotes = false;
                eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_MainTitle;
            }

            theGame.theRenderer.BeginSpriteBatch();
        }

        /// <summary>
        /// Yes/no prompt offering the community link, usable by keyboard or mouse. Keyboard Enter
        /// or Close only returns to the title; opening the link runs only through the yes frame's
        /// click handler.
        /// </summary>
        void Screen_OfferCommunity()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.theRenderer.DrawMainMenu_TitleScreen( false, false );
            theGame.theRenderer.EndSpriteBatch();

            Rectangle yes, no;
            theGame.theRenderer.Draw_OfferCommunity( out yes, out no );
            // Cursor 0 is yes and 1 is no. It wraps with Up and Down.
            UpdateMenuSelectIndex(1);

            // Click frames are added on every frame. The predicate keeps a frame alive only while
            // this state is current, so the frames lapse once the prompt is left.
            ui_mouseFrame yesFrame = theGame.theUIFrames.AddClickFrame( yes, 10, "community_yes", delegate(ui_mouseFrame frame) { return eMainMenuState == MainMenuState.MMS_OfferCommunity; });
            yesFrame.funcOnClick = OnCommunityDialogEnter;
            // Hovering a button with a visible mouse moves the keyboard cursor to it, so the sword
            // and Enter agree with the pointer.
            if (!theGame.theInput.IsMouseHidden() && theGame.theInput.activeMouseFrame == yesFrame)
                iMainMenuSelect = 0;

            

            ui_mouseFrame noFrame = theGame.theUIFrames.AddClickFrame( no, 10, "community_no", delegate(ui_mouseFrame frame) { return eMainMenuState == MainMenuState.MMS_OfferCommunity; });
            noFrame.funcOnClick = OnCommunityDialogReject;
            if (!theGame.theInput.IsMouseHidden() && theGame.theInput.activeMouseFrame == noFrame)
                iMainMenuSelect = 1;



            theGame.theRenderer.BeginSpriteBatch();

            // The selection sword is drawn after the batch reopens, at the top-left of the chosen
            // button's rectangle.
            theGame.theRenderer.DrawSelectSword( iMainMenuSelect == 0 ? new Vector2(yes.X,yes.Y) : new Vector2(no.X,no.Y), true);

            if (theGame.bEnterForRenderFrame || theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                eMainMenuState = MainMenuState.MMS_MainTitle;
        }


        // show the list of hero saves, drawn as boxes(?)
        void Screen_ShowLoadableHeroes(GameTime gameTime, dmGame theGame)
        {
            // The title is drawn underneath. The load option is shown greyed or not according to
            // bCanLoadGame.
            theGame.theRenderer.DrawMainMenu_TitleScreen(false, bCanLoadGame);

            wg2DRenderer renderer = theGame.theRenderer;

            int numLoadableHeroes = loadableHeroes.Length;
            // Horizontal centre of the window. The 1024-pixel slot boxes and the title banner are
            // laid out around it.
            int centerPosX = (int)(renderer.fWindowXSize * 0.5f);

            // The erase confirmation takes over the screen until it is answered. 0 keeps the
            // academy and 1 deletes it. Close or Enter closes the dialog.
            if ( bAboutToEraseAcademy )
            {
                theGame.theRenderer.DrawMainMenu_DialogEraseAcademy(theGame.strActiveWorldName);

                dmInput input = theGame.theInput;


                if (input.ExecutedActions.Contains(ActionButton.Left))
                {
                    iMainMenuSelect = 0;
                    return;
                }

                if (input.ExecutedActions.Contains(ActionButton.Right))
                {
                    iMainMenuSelect = 1;
                    return;
                }

                if (input.ExecutedActions.Contains(ActionButton.Close))
                {
                    bAboutToEraseAcademy = false;
                    return;
                }

                if ( input.ExecutedActions.Contains(ActionButton.Enter) || input.ExecutedActions.Contains(ActionButton.Select) )
                {
                    // The flag is cleared before acting, so either answer closes the dialog.
                    // Deleting then rereads every slot so the emptied slot shows at once.
                    bAboutToEraseAcademy = false;
                    if (iMainMenuSelect == 1)
                    {
                        theGame.DeleteCurrentAcademy();
                        ReadInSaveData();
                    }
                }

                return;
            }

            // Slot boxes are 1024 wide and 200 high, and the first visible box starts at y 150.
            int saveBoxTotalWidth = 1024;
            int saveBoxTopY = 150;
            int saveBoxHeight = 200;

            // Recomputes the scroll window from the current selection before drawing, so wheel
            // scrolling and selection moves take effect this frame.
            SetDrawRangeValuesForSelectingASaveSlot(iMainMenuSelect);

            // When scrolled, one more slot above the window is drawn, 200 higher. For example, Min
            // 3 starts drawing slot 2 at y -50, so it peeks in above the title area and slot 3
            // sits at y 150.
            int thisSaveSlotToDraw = saveSelectWindow_MinAcceptableSelectSlotForDrawing;
            if ( thisSaveSlotToDraw > 0 )
            {
                thisSaveSlotToDraw--;
                saveBoxTopY -= saveBoxHeight;
            }

            Vector2 location = new Vector2(centerPosX - saveBoxTotalWidth / 2, saveBoxTopY);

            // Draws every slot from there to the last. Slots below the window fall past the bottom
            // of the screen. The selection is passed by reference, so the slot drawing may write a
            // new index back.
            for (int i = thisSaveSlotToDraw; i < dmGame.kNumSaveSlots; ++i)
            {
                renderer.DrawSaveSlot(location, loadableHeroes[i], i, ref iMainMenuSelect, eMainMenuState == MainMenuState.MMS_SelectNewAcademySlot);
                location.Y += saveBoxHeight;
            }


            renderer.SetActiveFont(renderer.fontXarNormal30);

            string txt = eMainMenuState == MainMenuState.MMS_SelectGameToLoad ? "Continue Adventure" : "Found New Academy";
            // Banner width in 32-pixel units: the text width divided by 32, plus one, rounded up
            // to an even count so it splits evenly around the centre. For example, a 300-pixel
            // title gives 9 + 1 = 10 units, so the box starts 160 pixels left of centre.
            int tex = (int)Math.Floor(renderer.MeasureString(txt).X / 32) + 1;
            if (tex % 2 != 0)
                ++tex;
            renderer.DrawLightBox(centerPosX - ((tex / 2) * 32), 16, tex, 2);
            renderer.DrawStringCentered(txt, new Vector2(centerPosX, 24), Color.White);

            // Back button 80 pixels in from the right edge. Its callback is the slot screen's back
            // action.
            int backButtonPosX = (int)renderer.fWindowXSize - 64 - 16;

            theGame.theRenderer.DrawBackButton( backButtonPosX, 16, 2, dmUICallbacks.MainMenu_DrawSaveSlot );

            // Launch fade for a slot with a hero. Menu input is ignored until it ends.
            if (bGameLoadedReadyToGo)
            {
                // The slot was stored in theGame.iSaveSlot when it was chosen, so the same entry
                // is read back here.
                loadableWorldData selected = loadableHeroes[ theGame.iSaveSlot ];

                fReadyToGoTimer -= (float)theGame.GameUpdateFrameDeltaTime;
                theGame.theRenderer.DrawMainMenu_FadedScreen(fReadyToGoTimer, 3.0f);

                // When the fade ends, a slot without a hero goes to name entry for that world.
                // Otherwise the hero is handed to the game and gameplay begins.
                if (fReadyToGoTimer <= 0)
                {
                    if (selected.activeHero == null)
                    {
                        bNewGame = true;
                        eMainMenuState = MainMenuState.MMS_EnterName;
                        theGame.bBuildDebugWorld = false;
                        theGame.strActiveWorldName = selected.strWorldName;
                        theGame.LoadGazetteerData();
                    }
                    else
                    {
                        theGame.selectedHeroToLoad = selected;
                        theGame.strPlayerName = selected.activeHero.Name;
                        theGame.strActiveWorldName = selected.strWorldName;
                        InitMainMenu();
                        theGame.BeginGameplay(false);
                        theGame.bShowMainMenu = false;
                    }
                }
            }
            else
            {
                // The cursor runs over all slots and wraps from last to first.
                UpdateMenuSelectIndex(dmGame.kNumSaveSlots - 1);

                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                {
                    strErrorText = "";
                    theGame.mainMenu.eMainMenuState = MainMenuState.MMS_MainTitle;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Select) || theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                {
                    // The slot index becomes the game's active save slot before anything is
                    // decided, so later saving and loading use this slot.
                    loadableWorldData selected = loadableHeroes[iMainMenuSelect];
                    theGame.iSaveSlot = iMainMenuSelect;

                    // An empty slot starts world creation, with the name box prefilled by a random
                    // world name.
                    if (selected == null)
                    {
                        eMainMenuState = MainMenuState.MMS_WorldGeneration;
                        strCurrentInputText = dmUtilities.RollOnTable("table_world_name");
                        iMainMenuSelect = 0;
                    }
                    else 
                    {
                        // On the new-academy screen, an occupied slot asks for erase confirmation
                        // instead of loading it.
                        if ( eMainMenuState == MainMenuState.MMS_SelectNewAcademySlot )
                        {
                            theGame.strActiveWorldName = selected.strWorldName;
                            bAboutToEraseAcademy = true;
                            theGame.iSaveSlot = iMainMenuSelect;
                            return;
                        }

                        else if (selected.activeHero == null)
                        {
                            // A world with no hero goes straight to naming a new hero. Its
                            // gazetteer data is loaded first so names can be checked against it.
                            bNewGame = true;
                            eMainMenuState = MainMenuState.MMS_EnterName;
                            theGame.bBuildDebugWorld = false;
                            theGame.strActiveWorldName = selected.strWorldName;
                            theGame.LoadGazetteerData();
                        }
                        else
                        {
                            // A world with a hero starts the 3-second launch fade, with all other
                            // audio stopped and the confirm sound played.
                            bGameLoadedReadyToGo = true;
                            theGame.strActiveWorldName = selected.strWorldName;
                            fReadyToGoTimer = 3.0f;

                            dmAudio.StopEverything();
                            dmAudio.PlayUIFX("ui_confirm_big");
                            bGameLoadedReadyToGo = true;
                            fReadyToGoTimer = 3.0f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Debug statistics page showing per-level combat figures. Level numbers head the columns
        /// from 1 to 19 across the screen, and nine rows below them are read from
        /// dmRecordBook.levelRecs. Right goes to the economy page and Left to the character page.
        /// </summary>
        void Screen_DataCruncherMain( GameTime gameTime, dmGame theGame )
        {

            Vector2 textPos = new Vector2(32.0f, 32.0f);
            
            theGame.theRenderer.DrawString("Dungeonmans Data Cruncher : Player Page", textPos, Color.White);
            textPos.Y += 22.0f;

            // Total number of recorded games in dmRecordBook.
            int theCount = dmRecordBook.bookCollection.Count;
            string msg = theCount.ToString() + " games of Dungeonmans have been Datacrunch'd";
            theGame.theRenderer.DrawString(msg, textPos, Color.White);

            // Column 1, titles
            textPos.X = 32.0f;

            textPos.Y = 140.0f;
            theGame.theRenderer.DrawString("# Attacks Out", textPos, Color.White);
            textPos.Y += 24.0f;

            theGame.theRenderer.DrawString("# Hits Out", textPos, Color.White);
            textPos.Y += 24.0f;

            theGame.theRenderer.DrawString("% Hits Out", textPos, Color.White);
            textPos.Y += 24.0f;

            theGame.theRenderer.DrawString("DPH Out", textPos, Color.White);
            textPos.Y += 48.0f;

            theGame.theRenderer.DrawString("# Attacks In", textPos, Color.White);
            textPos.Y += 24.0f;

            theGame.theRenderer.DrawString("# Hits In", textPos, Color.White);
            textPos.Y += 24.0f;

            theGame.theRenderer.DrawString("% Hits In", textPos, Color.White);
            textPos.Y += 24.0f;

            theGame.theRenderer.DrawString("DPH In", textPos, Color.White);
            textPos.Y += 48.0f;

            theGame.theRenderer.DrawString("% Player Deaths", textPos, Color.White);

            // Each level column is 60 pixels right of the previous one, starting at x 200, so
            // levels 1..19 span to about x 1280.
            textPos.X = 200.0f;
            Color cur = Color.White;
            // Starts at 1, so levelRecs[0] is never shown.
            for (int i = 1; i < 20; ++i)
            {
                textPos.Y = 100.0f;
                theGame.theRenderer.DrawString(i.ToString(), textPos, cur);

                textPos.Y = 140.0f;
                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iOutgoingAttacks.ToString(), textPos, cur);
                textPos.Y += 24.0f;

                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iOutgoingHit.ToString(), textPos, cur);
                textPos.Y += 24.0f;

                // The 00.## format pads to two integer digits and shows up to two decimals. For
                // example, 7.5 shows as 07.5.
                theGame.theRenderer.DrawString(string.Format("{0:00.##}", dmRecordBook.levelRecs[i].fOutgoingPercentHit), textPos, cur);
                textPos.Y += 24.0f;

                theGame.theRenderer.DrawString(string.Format("{0:00.##}", dmRecordBook.levelRecs[i].fDamagePerOutgoingHit), textPos, cur);
                textPos.Y += 48.0f;

                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iIncomingAttacks.ToString(), textPos, cur);
                textPos.Y += 24.0f;

                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iIncomingHits.ToString(), textPos, cur);
                textPos.Y += 24.0f;

                theGame.theRenderer.DrawString(string.Format("{0:00.##}", dmRecordBook.levelRecs[i].fIncomingPercentHit), textPos, cur);
                textPos.Y += 24.0f;

                theGame.theRenderer.DrawString(string.Format("{0:00.##}", dmRecordBook.levelRecs[i].fDamagePerIncomingHit), textPos, cur);
                textPos.Y += 48.0f;

                theGame.theRenderer.DrawString(string.Format("{0:00.##}", dmRecordBook.levelRecs[i].fPercentWhoDieHere), textPos, cur);
                textPos.Y += 48.0f;

                textPos.X += 60.0f;
                textPos.Y = 140.0f;

                // Alternates white and dark grey per column so that adjacent levels are easy to
                // tell apart.
                if (cur == Color.White)
                    cur = Color.DarkGray;
                else
                    cur = Color.White;
            }

            textPos.X = 32.0f;
            textPos.Y = 680.0f;
            theGame.theRenderer.DrawString(" <- Character Data, Economy Data ->", textPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                eMainMenuState = MainMenuState.MMS_DataCruncherEconomy;
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                eMainMenuState = MainMenuState.MMS_DataCruncherCharacter;
        }

        /// <summary>
        /// Debug page listing the first 20 entries of dmRecordBook.bookCollection as name, class
        /// and level, XP, money and ending. The ending is either "Victory!" or the killer's name.
        /// Right goes to the player page and Left to the monster page.
        /// </summary>
        void Screen_DataCruncherHallOfFame(GameTime gameTime, dmGame theGame)
        {

            Vector2 textPos = new Vector2(32.0f, 32.0f);
            
            theGame.theRenderer.DrawString("Dungeonmans Data Cruncher : Hall Of Fame", textPos, Color.White);
            textPos.Y += 44.0f;
            theGame.theRenderer.DrawString("Name", textPos, Color.Red);
            textPos.X += 400.0f;
            theGame.theRenderer.DrawString("Class", textPos, Color.Red);
            textPos.X += 200.0f;
            theGame.theRenderer.DrawString("XP", textPos, Color.Red);
            textPos.X += 75.0f;
            theGame.theRenderer.DrawString("Money", textPos, Color.Red);
            textPos.X += 200.0f;
            theGame.theRenderer.DrawString("Ending", textPos, Color.Red);
            // Subtracts the sum of the column steps to return to the left margin for the next row.
            textPos.X -= (400.0f + 200.0f + 200.0f + 75.0f + 200.0f);

            textPos.Y += 44.0f;

            Color cur = new Color(255,255,255,255);

            for (int i = 0; i < 20; ++i)
            {
                theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].strPlayerName, textPos, cur);
                textPos.X += 400.0f;
                theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].strClass + " " + dmRecordBook.bookCollection[i].iFinalLevel.ToString(), textPos, cur);
                textPos.X += 200.0f;
                theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].iFinalXPTotal.ToString(), textPos, cur);
                textPos.X += 75.0f;
                theGame.theRenderer.DrawString(dmUtilities.ConvertIntToCoinString(dmRecordBook.bookCollection[i].iTotalMoneyEarned), textPos, cur);
                textPos.X += 200.0f;

                if (dmRecordBook.bookCollection[i].bVictory)
                    theGame.theRenderer.DrawString("Victory!", textPos, cur);
                else
                    theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].strMonsterThatKilledYou, textPos, cur);

                textPos.X -= (400.0f + 200.0f + 200.0f + 75.0f + 200.0f);
                textPos.Y += 22.0f;


                // Each row is 8 steps darker. With the channels starting at 255, the twentieth row
                // is drawn at 255 - 8*19 = 103.
                cur.R -= 8;
                cur.G -= 8;
                cur.B -= 8;
            }
            
            theGame.theRenderer.DrawString(" <- Monster Data, Player Data ->", textPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                eMainMenuState = MainMenuState.MMS_DataCruncherMain;
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                eMainMenuState = MainMenuState.MMS_DataCruncherMonsters;
            
        }

        /// <summary>
        /// Debug page of money per level for levels 1..19: the average earned during the level, and
        /// the running total up to it. Right goes to the monster page and Left to the player page.
        /// </summary>
        void Screen_DataCruncherEconomy(GameTime gameTime, dmGame theGame)
        {

            Vector2 textPos = new Vector2(32.0f, 32.0f);
            
            theGame.theRenderer.DrawString("Dungeonmans Data Cruncher : Economy Page", textPos, Color.White);
            textPos.Y += 22.0f;

            textPos.Y += 42.0f;
            textPos.X += 96.0f;
            theGame.theRenderer.DrawString("Avg Money earned during level", textPos, Color.White);
            textPos.X = 600.0f;
            theGame.theRenderer.DrawString("Avg Total Money during that level", textPos, Color.White);

            textPos.X = 32.0f;
            textPos.Y += 42.0f;
            for (int i = 1; i < 20; ++i)
            {
                theGame.theRenderer.DrawString("Level " + i.ToString() + ": " + dmUtilities.ConvertIntToCoinString((int)dmRecordBook.levelRecs[i].iMoneyGainedThisLevel), textPos, Color.White);
                textPos.X = 600.0f;

                // Running total recomputed by summing levels 1..i. For example, gains of 10, 20
                // and 30 at levels 1-3 show 60 on the level 3 row.
                int moneySum = 0;
                for (int j = 1; j <= i; ++j)
                {
                    moneySum += (int)dmRecordBook.levelRecs[j].iMoneyGainedThisLevel;
                }
                theGame.theRenderer.DrawString(dmUtilities.ConvertIntToCoinString(moneySum), textPos, Color.White);
                textPos.Y += 22.0f;
                textPos.X = 32.0f;
            }
            
            textPos.X = 32.0f;
            textPos.Y = 680.0f;
            theGame.theRenderer.DrawString(" <- Combat Data, Monster Data ->", textPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                eMainMenuState = MainMenuState.MMS_DataCruncherMonsters;
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                eMainMenuState = MainMenuState.MMS_DataCruncherMain;
                        
        }

        /// <summary>
        /// Debug page of how often each perk, mastery and class was chosen across recorded games,
        /// each drawn as a label and a bar. Right goes to the player page and Left to the economy
        /// page.
        /// </summary>
        void Screen_DataCruncherCharacterData(GameTime gameTime, dmGame theGame)
        {

            Vector2 textPos = new Vector2(32.0f, 32.0f);
            theGame.theRenderer.DrawString("Dungeonmans Data Cruncher : Character Data Page", textPos, Color.White);
            textPos.Y += 22.0f;


            theGame.theRenderer.DrawString("Character Perk Selection", textPos, Color.White);

            textPos.Y += 40.0f;

            int theCount = dmRecordBook.bookCollection.Count;

            foreach (KeyValuePair<string, int> kvp in dmRecordBook.perksChosen)
            {
                // Share of games choosing this entry. The bar is 300*share pixels long and shades
                // from red at 0 to green at 1. For example, 25 of 100 games gives 0.25, a 75-pixel
                // bar and the colour (0.75, 0.25, 0).
                float pct = (float)kvp.Value / (float)theCount;

                theGame.theRenderer.DrawString(kvp.Key + ": " + kvp.Value.ToString(), textPos, Color.White);
                theGame.theRenderer.DrawLine(220, (int)textPos.Y, 220 + (int)(300.0f * pct), (int)textPos.Y, 16, new Color((1.0f - pct), pct, 0.0f, 1.0f));
                textPos.Y += 36.0f;
            }

            textPos.X = 500.0f;
            textPos.Y = 94.0f;

            foreach (KeyValuePair<string, int> kvp in dmRecordBook.masteriesChosen)
            {
                float pct = (float)kvp.Value / (float)theCount;

                // Masteries show the share to two decimals, while perks and classes show the raw
                // count.
                string valuestr = string.Format("{0:0.##}", pct);
                theGame.theRenderer.DrawString(kvp.Key + ": " + valuestr, textPos, Color.White);
                theGame.theRenderer.DrawLine(920, (int)textPos.Y, 920 + (int)(300.0f * pct), (int)textPos.Y, 16, new Color((1.0f - pct), pct, 0.0f, 1.0f));

                textPos.Y += 36.0f;
            }


            textPos.X = 32.0f;
            textPos.Y = 450.0f;

            foreach (KeyValuePair<string, int> kvp in dmRecordBook.classesChosen)
            {
                float pct = (float)kvp.Value / (float)theCount;

                theGame.theRenderer.DrawString(kvp.Key + ": " + kvp.Value.ToString(), textPos, Color.White);
                theGame.theRenderer.DrawLine(220, (int)textPos.Y, 220 + (int)(300.0f * pct), (int)textPos.Y, 16, new Color((1.0f - pct), pct, 0.0f, 1.0f));
                textPos.Y += 36.0f;
            }

            textPos.X = 32.0f;
            textPos.Y = 730.0f;
            theGame.theRenderer.DrawString(" <- Economy Data, Combat Data ->", textPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                eMainMenuState = MainMenuState.MMS_DataCruncherMain;
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                eMainMenuState = MainMenuState.MMS_DataCruncherEconomy;
        }

        /// <summary>
        /// Debug page listing the first 20 entries of dmRecordBook.deadliestMonsters with their
        /// kill counts, fading darker row by row. Right goes to the hall of fame and Left to the
        /// economy page.
        /// </summary>
        void Screen_DataCruncherMonsters(GameTime gameTime, dmGame theGame)
        {

            Vector2 textPos = new Vector2(32.0f, 32.0f);

            theGame.theRenderer.DrawString("Dungeonmans Data Cruncher : Monster Page", textPos, Color.White);
            textPos.Y += 22.0f;
            theGame.theRenderer.DrawString("Deadliest Monsters!", textPos, Color.Red);
            textPos.Y += 44.0f;
            theGame.theRenderer.DrawString("Name", textPos, Color.Red);
            textPos.X += 400.0f;
            theGame.theRenderer.DrawString("Kills", textPos, Color.Red);
            textPos.X -= 400.0f;

            textPos.Y += 44.0f;

            Color cur = new Color(255, 255, 255, 255);
            for (int i = 0; i < 20; ++i)
            {
                theGame.theRenderer.DrawString(dmRecordBook.deadliestMonsters[i].strMonsterName, textPos, cur);
                textPos.X += 400.0f;
                theGame.theRenderer.DrawString(dmRecordBook.deadliestMonsters[i].iNumKills.ToString(), textPos, cur);
                textPos.X -= 400.0f;

                cur.R -= 8;
                cur.G -= 8;
                cur.B -= 8;
                textPos.Y += 22.0f;
            }

            textPos.X = 32.0f;
            textPos.Y = 680.0f;
            theGame.theRenderer.DrawString(" <- Economy Data, Hall Of Fame ->", textPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                eMainMenuState = MainMenuState.MMS_DataCruncherHallOfFame;
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                eMainMenuState = MainMenuState.MMS_DataCruncherEconomy;
        }

        /// <summary>
        /// World creation screen: a name box, then a choice between normal and ironmans play. Close
        /// first dismisses the choice if it is showing, and only a second Close returns to the
        /// title.
        /// </summary>
        void Screen_GenerateNewWorld(GameTime gameTime, dmGame theGame)
        {
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                if ( bAboutToChooseIronmans )
                    bAboutToChooseIronmans = false;
                else
                {
                    strErrorText = "";
                    theGame.mainMenu.eMainMenuState = MainMenuState.MMS_MainTitle;
                    return;
                }
            }

            // The name box is edited only while the mode choice is hidden, so typing does not
            // change the name behind that dialog.
            if (bAboutToChooseIronmans == false)
            {
                bInputBoxActive = true;
                UpdateInputBox(theGame);
            }

            theGame.theRenderer.DrawMainMenu_CreateWorld();

            // Actions are cleared before handing off, so the same Enter is not read again later
            // this frame. The cursor, 0 or not, picks which callback runs.
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                theGame.theInput.ExecutedActions.Clear();

                if (iMainMenuSelect == 0)
                    dmUICallbacks.WorldGeneration_ChooseNormal(null, 0);
                else
                    dmUICallbacks.WorldGeneration_ChooseIronmans(null, 0);
            }
        }

        /// <summary>
        /// Checks the pending world name against the same character rules used for hero names.
        /// </summary>
        public bool WorldGeneration_ValidName()
        {
            return CheckStringForValidity(strCurrentInputText);
        }

        /// <summary>
        /// Commits world creation in the chosen mode. It starts overworld generation with the
        /// trimmed name and switches to waiting for it. An empty name is replaced with a roll on
        /// the world name table.
        /// </summary>
        public void WorldGenerationCommit(bool bIsIronmans)
        {
            dmGame theGame = dmUtilities.theGame;

            // world generation
            bInputBoxReadyForCollection = false;

            if (strCurrentInputText == "")
                strCurrentInputText = dmUtilities.RollOnTable("table_world_name");

            dmGazetteer.bIronmansMode = bIsIronmans;
            bAboutToChooseIronmans = false;
            // Trimmed before generation, so leading or trailing spaces never reach
            // GenerateOverworld.
            strCurrentInputText = strCurrentInputText.Trim();
            theGame.GenerateOverworld(strCurrentInputText);

            eMainMenuState = MainMenuState.MMS_WaitForWorld;

            // Cleared so the confirming key does not act on the wait screen in the same frame.
            theGame.theInput.ExecutedActions.Clear();
        }

        /// <summary>
        /// Normal/ironmans choice shown over world creation. The cursor runs over 0..4 with no
        /// wrap. Confirming at 3 commits an ironmans world, and any other position commits a normal
        /// one.
        /// </summary>
        public void Dialog_AboutToChooseIronmans()
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.theRenderer.DrawMainMenu_DialogChooseIronmans();

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
                iMainMenuSelect--;
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
                iMainMenuSelect++;

            if (iMainMenuSelect < 0)
                iMainMenuSelect = 0;
            if (iMainMenuSelect > 4)
                iMainMenuSelect = 4;

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                bAboutToChooseIronmans = false;
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                if (iMainMenuSelect == 3)
                    WorldGenerationCommit(true);
                else
                    WorldGenerationCommit(false);
            }

            // All actions are cleared at the end of every call, so nothing later in the frame can
            // act on this frame's input.
            theGame.theInput.ExecutedActions.Clear();
        }

        /// <summary>
        /// Waits for the world generation thread, then on Enter clears the player name, saves all
        /// game data and moves on to naming a hero.
        /// </summary>
        void Screen_WaitForWorld()
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.theRenderer.DrawMainMenu_WaitForWorld();


            // A value of 100 marks world generation as finished; the thread still saves the map
            // after it, so the player continues only once the thread has ended.
            if (theGame.iThreadCompleteNumber == 100 && !theGame.WorldGenThread.IsAlive)
            {
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
                {
                    theGame.strPlayerName = null;
                    theGame.SaveAllGameData();

                    strCurrentInputText = "";
                    eMainMenuState = MainMenuState.MMS_EnterName;
                }
            }
        }

        /// <summary>
        /// Hero name entry. Every frame it edits the text, rebuilds strErrorText from the current
        /// text, and lets the player pick row 0 (typed name) or row 1 (random name). When
        /// UpdateInputBox reports the box finished, it either shows the error with a shake or
        /// records the new hero and moves on to stat rolls.
        /// </summary>
        void Screen_EnterName(GameTime gameTime, dmGame theGame)
        {
            wg2DRenderer renderer = theGame.theRenderer;
            // Entering name
            renderer.DrawMainMenu_EnterName();

            theGame.theRenderer.DrawBackButton(32, 702, 2, dmUICallbacks.MainMenu_EnterName);

            Vector2 boxLocation = new Vector2(100.0f, 100.0f);

            // Set every frame because UpdateInputBox switches the box off when it finishes, and a
            // rejected name must stay editable.
            bInputBoxActive = true;


            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                strErrorText = "";
                theGame.mainMenu.eMainMenuState = MainMenuState.MMS_MainTitle;
                // The slots are read again, so the academy just founded shows as occupied.
                bStartDataHasBeenLoaded = false;
                return;
            }

            UpdateInputBox(theGame);

            bool namesAreAvailable = theGame.randomHeroNameList.AreNamesAvailable();

            // Row 1 (random name) can only be reached while the random name list still has names.
            // With none left, the cursor is forced back to row 0.
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down) && namesAreAvailable == true)
                iMainMenuSelect = 1;

            if ( theGame.theInput.ExecutedActions.Contains(ActionButton.Up) || namesAreAvailable == false )
                iMainMenuSelect = 0;

            // The error is cleared and rebuilt on each frame, so it always describes the current
            // text.
            strErrorText = "";

            // Looks the name up in the gazetteer's records. A non-null result means the name was
            // used before.
            RecordOfPlayerCharacter rov = theGame.ValidateNewName(strCurrentInputText);

            // Path.GetInvalidFileNameChars is checked first so that the exact offending character
            // can be named. The stricter CheckStringForValidity then also catches periods and
            // commas.
            int illegalCharIdx = strCurrentInputText.IndexOfAny(Path.GetInvalidFileNameChars());
            if (illegalCharIdx > -1)
            {
                strErrorText = "^1" + strCurrentInputText[illegalCharIdx].ToString() + " is an invalid character.^7";
            }
            else if (CheckStringForValidity(strCurrentInputText) == false)
            {
                strErrorText = "^1That name contains invalid characters.^7";
            }
            // check the Gazetteer memories
            else if (rov != null)
            {
                // Names used before are refused whether the hero is alive or dead, and also when
                // the hero was rejected from the academy, each with its own message.
                if (rov.bWasAcceptedByAcademy == true)
                {
                    if (rov.bIsAlive)
                        strErrorText = strCurrentInputText + " is the name of a Dungeonmans currently adventuring.";
                    else
                        strErrorText = "Alas, " + strCurrentInputText + " is a great but fallen hero. We shall let their legacy rest. Perhaps you could add a suffix?";
                }
                else
                {
                    // has not been accepted into the academy!
                    strErrorText = "^5" + strCurrentInputText + "^1 is no Dungeonmans, you said so yourself. \n Greatness came calling, but ^5" + strCurrentInputText + "^1 did not answer. You think the Academy would have two students with the same name? Ridiculous.";
                }
            }

            // The collection flag is consumed at once, so each finish of the box is handled only
            // one time.
            if (bInputBoxReadyForCollection)
            {
                bInputBoxReadyForCollection = false;

                strCurrentInputText = strCurrentInputText.Trim();

                // Row 1 ignores the typed text and any error. It draws random names until one has
                // no gazetteer record.
                if ( namesAreAvailable && iMainMenuSelect == 1 )
                {
                    // pick a random string from the offered list
                    bool nameSelected = false;

                    while (!nameSelected)
                    {
                        strCurrentInputText = theGame.randomHeroNameList.GetRandomName();
                        if (theGame.ValidateNewName(strCurrentInputText) == null)
                            nameSelected = true;
                    }

                }
                else
                {
                    // An empty typed name gets its own error. Any error makes the message shake
                    // for 0.5 seconds, plays the failure sound and keeps the player on this
                    // screen.
                    if (strCurrentInputText.Length == 0)
                        strErrorText = "Names must be at least one character long";

                    if (strErrorText.Length > 0)
                    {
                        renderer.fErrorTextShakeTime = 0.5f;
                        dmAudio.PlayUIFX("ui_failure");
                        return;
                    }
                }

                // A new living record for the name is added and the gazetteer saved right away, so
                // the name counts as taken from now on.
                rov = new RecordOfPlayerCharacter();
                rov.strName = strCurrentInputText;
                rov.bIsAlive = true;
                dmGazetteer.AddRecordOfPlayerCharacter(rov);
                theGame.SaveGazetteerData();
                theGame.strPlayerName = strCurrentInputText;
                strCurrentInputText = "";

                // Pay2Lose is switched off and zeroed for the new hero. The sprite screen may
                // offer it again later.
                dmPay2Lose.SetIsActiveForThisHero(false);
                dmPay2Lose.ZeroOutAllModifiers();



                eMainMenuState = MainMenuState.MMS_RollStats;
            }
        }

        /// <summary>
        /// Final look of the hero. Row 0 cycles hero sprites with wrap, row 1 steps gender within
        /// 0..4 with no wrap, and Down and Up move between the rows. Enter stores the look, then
        /// either offers Pay2Lose or confirms the hero, and a fade into gameplay follows once
        /// bGameLoadedReadyToGo is set.
        /// </summary>
        void Screen_ChooseSprite( GameTime gameTime, dmGame theGame )
        {

            if (iFinalizeCharacterSelectRow == 0)
            {
                int oldSelect = iMainMenuSelect;

                if ( theGame.theInput.ExecutedActions.Contains( ActionButton.Right ) )
                    iMainMenuSelect++;
                else if ( theGame.theInput.ExecutedActions.Contains( ActionButton.Left ) )
                    iMainMenuSelect--;
                else if ( theGame.theInput.ExecutedActions.Contains( ActionButton.Down ) )
                    iFinalizeCharacterSelectRow = 1;

                // Wraps the sprite index over usableHeroSpriteData. For example, Right from the
                // last sprite gives 0.
                if (iMainMenuSelect >= theGame.usableHeroSpriteData.Count())
                    iMainMenuSelect = 0;
                else if (iMainMenuSelect < 0)
                    iMainMenuSelect = theGame.usableHeroSpriteData.Count() - 1;

                // A new sprite also takes its default gender, which row 1 can then change.
                if (iMainMenuSelect != oldSelect)
                {
                    dmAudio.PlayUIFX("ui_click_01");
                    theGame.dungeonMans.sprite = theGame.theRenderer.GetSpriteByName(theGame.usableHeroSpriteData[iMainMenuSelect].strSpriteName);
                    theGame.dungeonMans.gender = theGame.usableHeroSpriteData[iMainMenuSelect].gender;
                }
            }
            else if (iFinalizeCharacterSelectRow == 1)
            {
                int oldGenderSelect = (int)theGame.dungeonMans.gender;

                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                    oldGenderSelect++;
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                    oldGenderSelect--;
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
                    iFinalizeCharacterSelectRow = 0;

                // Gender is clamped, not wrapped. For example, Right at 4 stays at 4.
                if (oldGenderSelect >= 5)
                    oldGenderSelect = 4;
                else if (oldGenderSelect < 0)
                    oldGenderSelect = 0;

                if (oldGenderSelect != (int)theGame.dungeonMans.gender)
                {
                    dmAudio.PlayUIFX("ui_click_01");
                    theGame.dungeonMans.gender = (CreatureGender)oldGenderSelect;
                }
            }

            theGame.theRenderer.DrawFinalizeCharacterScreen();

            // bEnterForRenderFrame is the frame's Enter. The perk screen clears it when it
            // switches here, so the Enter that picked the last perk does not also confirm this
            // screen.
            if ( !bGameLoadedReadyToGo && theGame.bEnterForRenderFrame )
            {
                theGame.dungeonMans.AssignSprite(theGame.theRenderer.GetSpriteByName(theGame.usableHeroSpriteData[iMainMenuSelect].strSpriteName));
                theGame.dungeonMans.heroData = theGame.usableHeroSpriteData[iMainMenuSelect];
                // The chosen sprite is written into the hero's gazetteer record so that later
                // listings can show it.
                dmGazetteer.GetRecordOfPlayerCharacter( theGame.strPlayerName, false).strHeroSprite = theGame.dungeonMans.strHeroSprite;

                if ( dmPay2Lose.IsPurchased() )
                {
                    iMainMenuSelect = 0;
                    eMainMenuState = MainMenuState.MMS_OfferPay2Lose;
                }
                else
                    theGame.OnClick_ConfirmCharacterFromMainMenu();
            }

            
            // Counts down the launch fade, then resets the menu and begins gameplay for the new
            // hero.
            if (bGameLoadedReadyToGo)
            {
                fReadyToGoTimer -= (float)theGame.GameUpdateFrameDeltaTime;
                theGame.theRenderer.DrawMainMenu_FadedScreen(fReadyToGoTimer, 3.0f);

                if (fReadyToGoTimer <= 0)
                {
                    InitMainMenu();
                    theGame.BeginGameplay(true);
                    theGame.bShowMainMenu = false;
                    bGameLoadedReadyToGo = false;

                }
            }

        }

        /// <summary>
        /// Fills statRolls with 20 totals, five rows of four. Each total is the sum of the highest
        /// three of four d6, rolled again if under 7. min holds the lowest die seen: a die at or
        /// above it is added, and a lower die adds the old min and takes its place. For example, 4,
        /// 2, 5, 3 gives 0, then 4 (min 2), 9, then 12, which is 5 + 4 + 3.
        /// </summary>
        void GenerateStatRolls()
        {
            int iNumRolls = 20;
            statRolls = new int[iNumRolls];

            for (int i = 0; i < iNumRolls; ++i)
            {
                int thisRoll = 0;
                // Starting at 0 forces at least one roll. Totals of 3 to 6 are rolled again, so
                // each kept value is 7..18.
                while (thisRoll < 7)
                {
                    int min = 0;
                    thisRoll = 0;
                    for (int j = 0; j < 4; ++j)
                    {
                        int thisDie = dmUtilities.RollDice("1d6");
                        // The first die always takes the else branch because min is still 0, which
                        // adds 0 and makes that die the current min. A tie with min is added, and
                        // the tied die stays as the dropped one.
                        if (thisDie >= min && min > 0)
                        {
                            thisRoll += thisDie;
                        }
                        else
                        {
                            thisRoll += min;
                            min = thisDie;
                        }
                    }
                }
                statRolls[i] = thisRoll;

            }
        }

        /// <summary>
        /// Erase-academy prompt without its own drawing. Left and Right choose 0 (keep) or 1
        /// (erase), and Close cancels. The frame's Enter with 1 deletes the current academy and
        /// rereads all slots.
        /// </summary>
        void Dialog_EraseAndReplaceAcademy()
        {
            dmGame theGame = dmUtilities.theGame;

            dmInput input = theGame.theInput;

            if (input.ExecutedActions.Contains(ActionButton.Left))
            {
                iMainMenuSelect = 0;
                return;
            }

            if (input.ExecutedActions.Contains(ActionButton.Right))
            {
                iMainMenuSelect = 1;
                return;
            }

            if (input.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToEraseAcademy = false;
                return;
            }

            if ( theGame.bEnterForRenderFrame)
            {
                if (iMainMenuSelect == 0)
                {
                    bAboutToEraseAcademy = false;
                    return;
                }

                bAboutToEraseAcademy = false;
                theGame.DeleteCurrentAcademy();
                ReadInSaveData();
            }
        }

        /// <summary>
        /// Confirmation for turning the candidate away from the stat roll screen. 0 cancels, and 1
        /// marks the hero's gazetteer record as rejected and shows the rejection screen.
        /// </summary>
        void Dialog_RejectCandidate()
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.theRenderer.DrawMainMenu_DialogRejectCandidate();

            dmInput input = theGame.theInput;

            if ( input.ExecutedActions.Contains( ActionButton.Left ) )
            {
                iMainMenuSelect = 0;
                return;
            }

            if ( input.ExecutedActions.Contains( ActionButton.Right ) )
            {
                iMainMenuSelect = 1;
                return;
            }
            
            if ( input.ExecutedActions.Contains( ActionButton.Close ) )
            {
                bAboutToRejectCandidate = false;
                return;
            }

            if (theGame.bEnterForRenderFrame )
            {
                if (iMainMenuSelect == 0)
                {
                    bAboutToRejectCandidate = false;
                    return;
                }

                bAboutToRejectCandidate = false;
                // The record is kept, not removed, so the name stays taken. Screen_EnterName gives
                // it the rejected-candidate message.
                RecordOfPlayerCharacter rov = dmGazetteer.GetRecordOfPlayerCharacter(theGame.strPlayerName, false);
                rov.bIsAlive = true;
			    rov.bWasAcceptedByAcademy = false;
    			rov.bIsUsedInWorld = false;
                rov.careerStatus = HeroCareerStatus.rejected_from_academy;
                eMainMenuState = MainMenuState.MMS_CharacterRejected;
            }
        }

        /// <summary>
        /// Result of rejecting a candidate. Close returns to the title and forces a save rescan.
        /// Enter goes back to name entry with the name and stat rolls cleared, so the next
        /// candidate gets fresh rolls.
        /// </summary>
        void Screen_CharacterRejected()
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.theRenderer.DrawMainMenu_CharacterRejected();

            strErrorText = "";

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToRejectCandidate = false;
                strCurrentInputText = "";
                eMainMenuState = MainMenuState.MMS_MainTitle;
                bStartDataHasBeenLoaded = false;
                return;
            }

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                bAboutToRejectCandidate = false;
                theGame.strPlayerName = "";
                statRolls = null;
                strCurrentInputText = "";
                eMainMenuState = MainMenuState.MMS_EnterName;
            }


        }

        /// <summary>
        /// Offers Pay2Lose for the new hero. Left is 0 (open its settings) and Right is 1 (confirm
        /// the hero as is). A fade into gameplay runs here too once bGameLoadedReadyToGo is set.
        /// </summary>
        void Screen_OfferPay2Lose()
        {
            dmGame theGame = dmUtilities.theGame;

            int oldSelect = iMainMenuSelect;
            theGame.theRenderer.DrawMainMenu_DialogOfferPay2Lose();

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                iMainMenuSelect = 0;
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                iMainMenuSelect = 1;

            if (oldSelect != iMainMenuSelect)
                dmAudio.PlayUIFX("ui_click_01");

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select) )
            {
                // Prepares Pay2Lose for a hero still being created and opens its menu. From then
                // on UpdateMainMenu runs the settings screen.
                if (iMainMenuSelect == 0)
                {
                    dmPay2Lose.PrepareForHeroCreation();
                    dmPay2Lose.OpenMenu();
                    dmAudio.PlayFX("p2l_choice", 0);
                    eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_SettingsPay2Lose;
                }

                if (iMainMenuSelect == 1)
                    theGame.OnClick_ConfirmCharacterFromMainMenu();
            }

            if ( bGameLoadedReadyToGo )
            {
                fReadyToGoTimer -= (float)theGame.GameUpdateFrameDeltaTime;
                theGame.theRenderer.DrawMainMenu_FadedScreen(fReadyToGoTimer, 3.0f);

                if ( fReadyToGoTimer <= 0 )
                {
                    InitMainMenu();
                    theGame.BeginGameplay(true);
                    theGame.bShowMainMenu = false;
                    bGameLoadedReadyToGo = false;
                }
            }
        }

        /// <summary>
        /// Stat roll screen. It rolls once per candidate, draws the four stat descriptions, and
        /// lets the player pick one of five rolled rows or row 5 to reject the candidate. Picking a
        /// row stores its stats, spawns the hero and moves on to class choice.
        /// </summary>
        void Screen_RollStats(GameTime gameTime, dmGame theGame)
        {
            if (statRolls == null)
            {
                GenerateStatRolls();
            }

            theGame.theRenderer.DrawMainMenu_ChooseStats();

            wg2DRenderer renderer = theGame.theRenderer;

            // The description panel is placed 670 pixels in from the right edge, and the text
            // starts 634 in, at y 58.
            theGame.theRenderer.DrawLightBox((int)renderer.fWindowXSize - 670,36,20,23);

            Vector2 topLeftStart = new Vector2(100.0f, 20.0f);

            topLeftStart.X = renderer.fWindowXSize - 634;
            topLeftStart.Y = 58;

            theGame.theRenderer.currentLineDrawColor = Color.White;

            string txt = "^3STREMF^7 (STR): Increases health, increases stamina, increases all damage slightly, increases melee damage.";

            txt += " Where other stats specialize, Stremf fortifies the entire Dungeonmans.";
            theGame.theRenderer.DrawWordWrappedString(txt, topLeftStart, (int)renderer.fWindowXSize - 80, false);

            topLeftStart.Y += 152.0f;
            txt = "^3SKILLS^7 (SKL): Increases accuracy, increases ranged damage, helps defeat enemy blocking and parrying. Skills are important for any ranged fighter.";
            theGame.theRenderer.DrawWordWrappedString(txt, topLeftStart, (int)renderer.fWindowXSize - 80, false);

            topLeftStart.Y += 134.0f;
            txt = "^3SCIENCE^7 (SCI): Reduces magic damage taken. Increases the effectiveness and duration of potions, scrolls, and your debuffs on enemies. Increases detection chance. Science is a measure of your wisdom and knowledge of how things work.";
            theGame.theRenderer.DrawWordWrappedString(txt, topLeftStart, (int)renderer.fWindowXSize - 80, false);

            topLeftStart.Y += 140.0f;
            txt = "^3CYRIRO^7 (CYRIRO): Increases Mana, determines magic damage. Adds damage to all ranged attacks. Cyriro is the essence of destruction, in large amounts and with high potency.";
            theGame.theRenderer.DrawWordWrappedString(txt, topLeftStart, (int)renderer.fWindowXSize - 80, false);

            
            // While the reject dialog is up, it alone handles input. The row cursor is left alone.
            if (bAboutToRejectCandidate)
            {
                Dialog_RejectCandidate();
                return;
            }


            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
                dmAudio.PlayUIFX("ui_decrease_01");
            }
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
                dmAudio.PlayUIFX("ui_increase_01");
            }
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                // Row 5 is the reject option. It opens the dialog with its cursor on 0, which
                // cancels.
                if (iMainMenuSelect == 5)
                {
                    bAboutToRejectCandidate = true;
                    iMainMenuSelect = 0;
                    return;
                }

                // Row r maps to statRolls[4r .. 4r+3]. For example, row 2 uses indices 8..11. Only
                // the first four of the five entries are filled here.
                theGame.selectedStatsFromMenu = new int[5];
                for (int i = 0; i < 4; ++i)
                {
                    theGame.selectedStatsFromMenu[i] = statRolls[(iMainMenuSelect * 4) + i];
                }

                dmAudio.PlayUIFX("ui_confirm");
                // The hero is spawned after selectedStatsFromMenu is set, so spawning can use the
                // chosen stats.
                theGame.dungeonMans = theGame.SpawnDungeonmans();
                eMainMenuState = MainMenuState.MMS_ChooseClass;
            }



            // Clamps the cursor to 0..5 after moving, with no wrap.
            if (iMainMenuSelect < 0)
                iMainMenuSelect = 0;
            else if (iMainMenuSelect > 5)
                iMainMenuSelect = 5;
        }

        /// <summary>
        /// Class choice. Up and Down move the cursor. Enter on a class that is locked or only for
        /// display plays a back sound and stays. Otherwise it stores the class on the game and
        /// hero, marks the gazetteer record accepted and adventuring, saves the gazetteer and moves
        /// on to perks.
        /// </summary>
        void Screen_ChooseClass(GameTime gameTime, dmGame theGame)
        {
            theGame.theRenderer.DrawMainMenu_ChooseClass();

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
                dmAudio.PlayUIFX("ui_decrease_01");
            }
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
                dmAudio.PlayUIFX("ui_increase_01");
            }
            else if ((selectedClass != null) && (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select)))
            {
                if (selectedClass.bDisplayOnlyClassNotImplemented || selectedClass.bClassLocked)
                {
                    dmAudio.PlayUIFX("ui_back_02");
                    return;
                }

                dmAudio.PlayUIFX("ui_confirm");
                theGame.chosenClassName = selectedClass.strClassName;
                theGame.dungeonMans.strCharacterClassArch = selectedClass.ArchetypeName;
                theGame.dungeonMans.strFriendlyClassName = selectedClass.strClassName;
                eMainMenuState = MainMenuState.MMS_ChoosePerks;

                // mark the player as alive in the gazetteer
                RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter(theGame.strPlayerName, false);
                // The record must already exist, since Screen_EnterName created it for
                // strPlayerName.
                rec.bIsAlive = true;
                rec.bWasAcceptedByAcademy = true;
                rec.bIsUsedInWorld = false;
                rec.strClassName = selectedClass.strClassName;
                rec.careerStatus = HeroCareerStatus.adventuring;
                theGame.SaveGazetteerData();
            }
        }

        /// <summary>
        /// Perk choice. The hero picks perks until iPerksLeft, 2 after InitMainMenu, reaches zero.
        /// Each pick removes the perk from the list and assigns it. After the last pick a random
        /// sprite is preselected and the sprite screen opens.
        /// </summary>
        void Screen_ChoosePerks(GameTime gameTime, dmGame theGame)
        {
            // Built once per hero from game archetypes flagged as pickable at creation. Later
            // frames reuse it, so picked perks stay removed.
            if (unchosenPerkList == null)
            {
                unchosenPerkList = new List<dmObject>();

                foreach (dmObject obj in theGame.gameSystemArchetypes)
                {
                    if ((obj is dmPerk) && ((dmPerk)obj).bPickableAtCreation)
                        unchosenPerkList.Add(obj);
                }
            }

            // The list box is refilled every frame from the current list.
            theGame.FillListBoxWith(unchosenPerkList);

            theGame.theRenderer.DrawMainMenu_ChoosePerks();

            Vector2 iMenuLocation = new Vector2(100.0f, 300.0f);



            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
                dmAudio.PlayUIFX("ui_decrease_01");
            }
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
                dmAudio.PlayUIFX("ui_increase_01");
            }
            else if ((selectedClass != null) && theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                dmAudio.PlayUIFX("ui_confirm");
                unchosenPerkList.Remove(selectedPerk);
                theGame.dungeonMans.AssignPerk(selectedPerk);
                theGame.FillListBoxWith(unchosenPerkList);
                iPerksLeft--;

                if (iPerksLeft == 0)
                {
                    // Starts the sprite screen on a random sprite and shows it on the hero at
                    // once.
                    iMainMenuSelect = dmUtilities.RandomInt() % theGame.usableHeroSpriteData.Count;
                    // Clears this frame's Enter so that the sprite screen, which confirms on
                    // bEnterForRenderFrame, does not act on the key that picked this perk.
                    theGame.bEnterForRenderFrame = false;
                    theGame.dungeonMans.sprite = theGame.theRenderer.GetSpriteByName(theGame.usableHeroSpriteData[iMainMenuSelect].strSpriteName);
                    eMainMenuState = MainMenuState.MMS_ChooseSprite;
                    selectedPerk = null;
                    return;
                }

                // Back to the top of the shortened list for the next pick.
                selectedPerk = null;
                iMainMenuSelect = 0;
            }
        }

        /// <summary>
        /// Recovery screen for a save slot holding several world folders. It spawns a dialog
        /// listing each world and its hero, with one "Keep" response per world, and sends the
        /// answer to OnChooseWorldToSave.
        /// </summary>
        void Screen_MultipleSavesInSlot()
        {
            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer renderer = theGame.theRenderer;

            // Only spawns while no dialog is open, so the dialog is built once and not on every
            // frame.
            if ( theGame.currentDialogBox == null )
            {
                dmDialogBox db = new dmDialogBox();
                db.strDialogText = "Uh oh! One of your save folders has more than one World in it. This is usually caused by a conflict in Steam Cloud Saves. Sorry about that. ^n^n^3Which one would you like to keep?^7^n^n";
                List<string> worldList;
                db.strDialogText += ParseMultipleWorldsInFolder( saveFolderIdxWithMultipleWorlds, out worldList ); 
                db.bUseInstigatorSpriteList = true;
                db.instigatorSprites.Add( dmUtilities.theGame.theRenderer.GetSpriteByName("scorpion_compy_sprite"));
                // Response i matches worldList[i] and allDirectoriesInFolderWithMultipleWorlds[i],
                // which the callback relies on.
                db.iNumResponses = worldList.Count;
                db.dialogResponses = new string[db.iNumResponses];
                for ( int i = 0; i < worldList.Count; ++i )
                {
                    db.dialogResponses[i] = "Keep " + worldList[i];
                }
                db.onReceiveInput = OnChooseWorldToSave;
                dmUtilities.theGame.SpawnDialog( db );
            }
        }

        /// <summary>
        /// Lists the world folders of one save slot as dialog text, each with the adventure text of
        /// its first hero or "No active hero". As side effects it refills worldList and
        /// allDirectoriesInFolderWithMultipleWorlds in the same folder order.
        /// </summary>
        string ParseMultipleWorldsInFolder( int saveDir, out List<string> worldList )
        {
            // Replaced on each call, so the directories always match the dialog most recently
            // built.
            allDirectoriesInFolderWithMultipleWorlds = new List<string>();
            worldList = new List<string>();

            dmGame theGame = dmUtilities.theGame;

            StringBuilder strBuilder = new StringBuilder();


            string directory = dmUtilities.GetSaveDirectory(saveDir) + "worlds\\";


            DirectoryInfo dir = new DirectoryInfo(directory);
            DirectoryInfo[] dirs= dir.GetDirectories();

            for ( int subDirIdx = 0; subDirIdx < dirs.Length; ++subDirIdx )
            {
                // A DirectoryInfo's ToString may give a full path or just a name. A drive-rooted
                // path is cut down to its last segment before it is stored.
                string worldName = dirs[subDirIdx].ToString();

                if (worldName.Contains("C:"))
                {
                    string[] splitterse = worldName.Split(new char[] { '\\', '/' });
                    worldName = splitterse[splitterse.Length - 1];
                }

                

                allDirectoriesInFolderWithMultipleWorlds.Add(directory + worldName);
                worldList.Add(worldName);


                // Keeps only the last path segment again for the text and the folder lookup. For
                // example, "worlds/Ashen" gives "Ashen".
                string[] splitsies = worldName.Split(new char[] { '\\', '/' });
                worldName = splitsies[splitsies.Length - 1];

                strBuilder.Append("World ");
                strBuilder.Append( subDirIdx + 1 );
                strBuilder.Append( ": ^3" );
                strBuilder.Append(worldName);
                strBuilder.Append( "^7^n" );

                DirectoryInfo worldDir = new DirectoryInfo(directory + worldName);

                bool foundHero = false;
                // Searches hero subfolders for the first *_hero.xml file. Both loops stop at the
                // first match, so only one hero is described per world.
                foreach (DirectoryInfo currentDir in worldDir.GetDirectories())
                {
                    foreach (FileInfo info in currentDir.EnumerateFiles("*_hero.xml"))
                    {
                        string HeroFileName = info.Name;
                        // Removes the 9-character "_hero.xml" suffix. For example, "Ada_hero.xml"
                        // gives "Ada".
                        string HeroName = HeroFileName.Substring(0, HeroFileName.Length - 9);
                        dmHero activeHero = theGame.LoadDungeonmansActor(HeroName, worldName, true);
                        strBuilder.Append(activeHero.currentAdventureString);
                        strBuilder.Append("^n^n");
                        foundHero = true;
                        break;
                    }
                    if (foundHero)
                        break;
                }
                if (!foundHero)
                {
                    strBuilder.Append("No active hero");
                    strBuilder.Append("^n^n");
                }
            }

            return strBuilder.ToString();
        }

        void OnPlayerPressedEscWhenToldToChooseAWorldToSave()
        {

        }

        /// <summary>
        /// Dialog callback. A choice of -1 means the dialog was escaped, and nothing is deleted.
        /// Any other choice deletes every other world folder recursively and returns to the title.
        /// </summary>
        void OnChooseWorldToSave( int choice, dmDialogBox dbox )
        {
            if ( choice == -1 )
            {
                OnPlayerPressedEscWhenToldToChooseAWorldToSave();
                return;
            }

            // Each folder whose index differs from the choice is deleted with all its contents.
            // For example, choosing 1 of three deletes folders 0 and 2.
            for (int i = 0; i < allDirectoriesInFolderWithMultipleWorlds.Count; ++i)
            {
                if (i != choice)
                    Directory.Delete(allDirectoriesInFolderWithMultipleWorlds[i], true);
            }

            // ReadInSaveData returned before setting bStartDataHasBeenLoaded, so the next
            // UpdateMainMenu reads all slots again, now with one world in the repaired slot.
            eMainMenuState = MainMenuState.MMS_MainTitle;
            dmUtilities.theGame.theInput.ExecutedActions.Clear();
            dmUtilities.theGame.theRenderer.ui_SelectedStartMenuOption = 0;
        }

        /// <summary>
        /// Opening notice drawn over silence. After 5 seconds it adds a prompt and a full-screen
        /// click frame, and any of DialogA, Close, Enter or Wait then picks the title art and goes
        /// to the title.
        /// </summary>
        void Screen_PreviewAlert(GameTime gameTime, dmGame theGame)
        {
            // Called on every frame, so no sound plays while the notice is up.
            dmAudio.StopEverything();

            wg2DRenderer renderer = theGame.theRenderer;
            renderer.SetActiveFont(renderer.fontNyala30);
            dmSprite spr_scorpion = renderer.GetSpriteByName("scorpion_compy_sprite");

            Vector2 instructionLocation = new Vector2(560.0f, 10.0f);
            renderer.DrawString("Welcome to the", instructionLocation, Color.White);
            renderer.DrawSpriteToScreenCoordinates(renderer.GetSpriteByName("dungeonmans_logo"), 340, 32, 640, 141);

            instructionLocation.Y += 128.0f;
            instructionLocation.X -= 98.0f;
            renderer.SetActiveFont(renderer.fontNyala48);
            renderer.DrawString("1.12.2", instructionLocation, Color.White);

            instructionLocation.Y += 128.0f;
            instructionLocation.X = 200.0f;
            renderer.SetActiveFont(renderer.fontNyala24);

            renderer.currentLineDrawColor = Color.White;
            renderer.DrawWordWrappedString("This is an ^3Early Access Build^7 and most certainly contains ^3bugs, crashes, ^5mis^7si^5ng^7 as^g^3ets, placeholder art, and incomplete features!^7", instructionLocation, 1150, false);
            instructionLocation.Y += 64.0f;            
            renderer.DrawWordWrappedString("The game is not feature complete, balance and content wane around level 10.", instructionLocation, 1150, false);
            instructionLocation.Y += 64.0f;
            renderer.DrawWordWrappedString("The UI continues to evolve but there are still issues to be found.", instructionLocation, 1150, false);

            instructionLocation.Y += 64.0f;
            renderer.DrawWordWrappedString("This build creates a new version of the Dread Spire and some updated Purpleonian enemies.", instructionLocation, 1150, false);

            instructionLocation.Y += 64.0f;
            renderer.DrawWordWrappedString("There have also been a host of UI and Engine fixes, please see the website for full patch notes!", instructionLocation, 1150, false);

            instructionLocation.Y += 64.0f;
            renderer.DrawWordWrappedString("Press ^o?^7 or ^oF1^7 for a terrible, out of date Help file.", instructionLocation, 1150, false);

            

            // Accumulates frame time. Input is only accepted after five seconds have passed.
            fPreviewTimer += (float)theGame.GameUpdateFrameDeltaTime;

            if (fPreviewTimer > 5.0f)
            {
                renderer.SetActiveFont(renderer.fontNyala48);
                instructionLocation.Y += 64.0f;
                instructionLocation.X = 450.0f;
                renderer.DrawString("Let's go die in a dungeon!", instructionLocation, Color.White);

                // Multiplying seconds by about 2π gives one swing per second, so the sword moves
                // between -8 and +8 pixels around its spot.
                float offsetCalc = (float)Math.Sin((theGame.dTotalGameSeconds * 6.28f));
                renderer.DrawSpriteToScreenCoordinates(renderer.GetSpriteByName("ui_sword"), (int)(instructionLocation.X - 80 + (int)(8 * offsetCalc)), (int)instructionLocation.Y + 12, 64, 20);

                // A 1280x900 frame covers the screen. A click on it acts as Enter, and the frame
                // is removed once MainMenu_InPreview reports false.
                ui_mouseFrame previewFrame = theGame.theUIFrames.AddFrame(0, 0, 1280, 900, 1, "preview");
                previewFrame.RemoveIfFalse = dmUICallbacks.MainMenu_InPreview;
                previewFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;

                if (theGame.theInput.ExecutedActions.Contains(ActionButton.DialogA) || theGame.theInput.ExecutedActions.Contains(ActionButton.Close) || theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Wait))
                {
                    // The title's top texture follows bLastHeroWasFemale, so it matches the last
                    // hero played.
                    if( theGame.bLastHeroWasFemale )
                        renderer.texMainMenuTop = renderer.GetTextureByName("textures/mm_top_02").Texture;
                    else
                        renderer.texMainMenuTop = renderer.GetTextureByName("textures/mm_top").Texture;
                    eMainMenuState = MainMenuState.MMS_MainTitle;
                }
            }
        }

        /// <summary>
        /// Static help text with a marker sprite beside each tip. DialogA, Close, Enter or Wait
        /// returns to the title.
        /// </summary>
        void Screen_HowToPlay(GameTime gameTime, dmGame theGame)
        {
            wg2DRenderer renderer = theGame.theRenderer;
            renderer.SetActiveFont(renderer.fontNyala48);

            dmSprite spr_scorpion = renderer.GetSpriteByName("scorpion_compy_sprite");

            Vector2 instructionLocation = new Vector2(560.0f, 10.0f);
            renderer.DrawString("How to play", instructionLocation, Color.White);
            renderer.DrawSpriteToScreenCoordinates(renderer.GetSpriteByName("dungeonmans_logo"), 340, 32, 640, 141);

            instructionLocation.X = 100.0f;
            instructionLocation.Y = 220.0f;
            renderer.SetActiveFont(renderer.fontNyala24);

            renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("Dungeonmans is entirely ^3keyboard controlled^7! Use the ^3num pad or arrow keys^7 to traverse the world and fight monsters.", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
            renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("Press ^3Spacebar^7 to open the in game main menu to see your character stats and learn other shortcuts.", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
            renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64 , true); 
            renderer.DrawString("Press ^3Escape^7 to get to the options, and ^3?^7 for the help document.", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
                   renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true);  
            renderer.DrawString("Enter Dungeons and use stairwells with ^3>^7 or ^3Enter^7.", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
            renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("Dungeonmans uses ^3PERMA-DEATH^7. When your hero runs out of health, ^3he is dead, his save files are dead, and his adventure is over!^7", instructionLocation, Color.White);
            instructionLocation.Y += 24.0f;
            renderer.DrawString("Create a new hero in the Academy and carry on!", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
                   renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("The ^3Overworld^7 remains the same with new heroes, but all other areas are ^3randomized and restocked^7!", instructionLocation, Color.White);
            instructionLocation.Y += 24.0f;
            renderer.DrawString("Explore the dungeons anew and avenge your fallen comrades!", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
                   renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("Win fights by being ^3Careful, Cautious and On Guard^7. Use all your items and abilities. Don't get overwhelmed!", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
                   renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("Use the ^3feedback^7 window to make Dungeonmans a better game. It really works!", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;
                   renderer.DrawSpriteToScreenCoordinates(spr_scorpion, (int)instructionLocation.X - 80, (int)instructionLocation.Y - 32, 64, 64, true); 
            renderer.DrawString("Can you think of some other simple tip that belongs here? Send ^3feedback^7 and let me know!", instructionLocation, Color.White);
            instructionLocation.Y += 48.0f;

            
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.DialogA) || theGame.theInput.ExecutedActions.Contains(ActionButton.Close) || theGame.theInput.ExecutedActions.Contains(ActionButton.Enter) || theGame.theInput.ExecutedActions.Contains(ActionButton.Wait))
            {
                eMainMenuState = MainMenuState.MMS_MainTitle;
            }
        }

        /// <summary>
        /// Credits. The first frame starts the credits sequence, and later frames advance it with
        /// the menu batch closed around the update. Close stops audio, restarts the title track and
        /// returns to the title.
        /// </summary>
        void Screen_Credits( GameTime gameTime, dmGame theGame )
        {
            // bSongAndDanceMode tells whether the sequence is already running, so the start
            // happens only once.
            if (theGame.bSongAndDanceMode == false)
                theGame.StartSongAndDance(SongAndDanceType.credits);
            else
            {
                theGame.theRenderer.EndSpriteBatch();
                theGame.UpdateSongAndDance();
                theGame.theRenderer.BeginSpriteBatch();
            }

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                dmAudio.StopEverything();
                dmAudio.PlayTitleTrack();
                eMainMenuState = MainMenuState.MMS_MainTitle;
                // One more step lets the credits see the title is back and stop, so they start
                // afresh next time.
                theGame.UpdateSongAndDance();
            }
        }

        void Screen_WorldSelection(GameTime gameTime, dmGame theGame)
        {
        }

        void Screen_WorldGeneration(GameTime gameTime, dmGame theGame)
        {
            theGame.strActiveWorldName = "jibbatest_world_01";
        }


        /// <summary>
        /// Rebuilds the unlocked hero sprite list and reads every save slot into loadableHeroes. It
        /// returns whether anything can be loaded. A slot that throws while loading is left null
        /// and reported in one dialog at the end.
        /// </summary>
        bool ReadInSaveData()
        {
            dmGame theGame = dmUtilities.theGame;

            loadableHeroes = new loadableWorldData[dmGame.kNumSaveSlots];
            // Cleared and refilled on every call, so sprites unlocked since the last read show up.
            theGame.usableHeroSpriteData.Clear();

            foreach (dmHeroData hero in theGame.allHeroSpriteData)
            {
                if (hero.Locked() == true)
                    continue;

                theGame.usableHeroSpriteData.Add(hero);
            }

            string error = null;

            for ( int i = 0; i < dmGame.kNumSaveSlots; ++i )
            {
                // An exception from a slot is caught so the remaining slots are still read. The
                // message numbers slots from 1, so slot index 0 reads as "Save slot 1".
                try
                {
                    loadableHeroes[i] = LoadSaveFromSlot(i);
                    if ( loadableHeroes[i] != null )
                        bCanLoadGame = true;
                }
                catch
                {
                    error += "\n \n Save slot " + (i+1).ToString() + " was corrupted, and the Academy was lost.";
                }

                // LoadSaveFromSlot switches to the multiple-worlds state when a slot has several
                // worlds. Reading stops there, and bStartDataHasBeenLoaded stays false so the
                // whole read repeats after the dialog.
                if (eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_MultipleSavesInSlotError)
                    return false;
            }


            // error starts as null and only gains text when a slot failed, so a non-null value
            // means at least one slot was lost.
            if ( error != null )
            {
                // spawn a dialog telling the users that some saves are corrupted and the data could not be loaded
                dmDialogBox db = new dmDialogBox();
                db.strDialogText = "There was a problem loading some save games: \n ";
                db.strDialogText += error;
                db.strDialogText += "\n \n \n Unfortunately, these files can't be recovered, but you can email support@game-studio.example for options on creating a boosted new Academy to help cover lost ground.";
                db.bUseInstigatorSpriteList = true;
                db.instigatorSprites.Add(dmUtilities.theGame.theRenderer.GetSpriteByName("scorpion_compy_sprite"));
                db.iNumResponses = 1;
                db.dialogResponses[0] = "Oh...";
                dmUtilities.theGame.SpawnDialog(db);
            }


            bStartDataHasBeenLoaded = true;

            // bCanLoadGame is only ever set to true here, never back to false, so the result
            // reflects any slot that has loaded since startup.
            return bCanLoadGame;
        }

        /// <summary>
        /// Per-frame entry point while the menu is shown. It wraps all drawing in the renderer's
        /// main menu begin and end calls, reads save data when bStartDataHasBeenLoaded is false,
        /// and runs the screen for eMainMenuState.
        /// </summary>
        public void UpdateMainMenu(GameTime gameTime, dmGame theGame)
        {
            theGame.theRenderer.BeginDrawMainMenu();

            if (bStartDataHasBeenLoaded == false)
            {
                ReadInSaveData();
                // With nothing to load, both the shared cursor and the title's highlighted option
                // start at 1 instead of the load entry.
                if ( bCanLoadGame == false )
                {
                    iMainMenuSelect = 1;
                    theGame.theRenderer.ui_SelectedStartMenuOption = 1;
                }
            }

            switch (eMainMenuState)
            {
                case MainMenuState.MMS_PreviewAlert:
                    Screen_PreviewAlert(gameTime, theGame);
                    break;

                case MainMenuState.MMS_MainTitle:
                    Screen_NewGameLoadGame(theGame);
                    break;

                case MainMenuState.MMS_EnterName:
                    Screen_EnterName(gameTime, theGame);
                    break;

                case MainMenuState.MMS_HowToPlay:
                    Screen_HowToPlay(gameTime, theGame);
                    break;

                case MainMenuState.MMS_Credits:
                    Screen_Credits(gameTime, theGame);
                    break;
                
                case MainMenuState.MMS_RollStats:
                    Screen_RollStats(gameTime, theGame);
                    break;

                case MainMenuState.MMS_ChooseClass:
                    Screen_ChooseClass(gameTime, theGame);
                    break;

                case MainMenuState.MMS_ChoosePerks:
                    Screen_ChoosePerks(gameTime, theGame);
                    break;

                case MainMenuState.MMS_ChooseSprite:
                    Screen_ChooseSprite(gameTime, theGame);
                    break;

                case MainMenuState.MMS_CharacterRejected:
                    Screen_CharacterRejected();
                    break;

                case MainMenuState.MMS_Options:
                    Screen_Options();
                    break;

                case MainMenuState.MMS_Leaderboards:
                    Screen_Leaderboards();
                    break;

                case MainMenuState.MMS_OfferPay2Lose:
                    Screen_OfferPay2Lose();
                    break;
                    
                case MainMenuState.MMS_SettingsPay2Lose:
                    Screen_Pay2LoseSettings();
                    break;

                case MainMenuState.MMS_WorldGeneration:
                    Screen_GenerateNewWorld(gameTime, theGame);
                    break;

                case MainMenuState.MMS_WaitForWorld:
                    Screen_WaitForWorld();
                    break;
                    
                case MainMenuState.MMS_DataCruncherMain:
                    Screen_DataCruncherMain(gameTime, theGame);
                    break;
                
                case MainMenuState.MMS_DataCruncherMonsters:
                    Screen_DataCruncherMonsters(gameTime, theGame);
                    break;
                    
                case MainMenuState.MMS_DataCruncherEconomy:
                    Screen_DataCruncherEconomy(gameTime, theGame);
                    break;

                case MainMenuState.MMS_DataCruncherCharacter:
                    Screen_DataCruncherCharacterData(gameTime, theGame);
                    break;
                    
                case MainMenuState.MMS_DataCruncherHallOfFame:
                    Screen_DataCruncherHallOfFame(gameTime, theGame);
                    break;

                case MainMenuState.MMS_SelectNewAcademySlot:
                    Screen_ShowLoadableHeroes(gameTime, theGame);
                    break;

                case MainMenuState.MMS_SelectGameToLoad:
                    Screen_ShowLoadableHeroes(gameTime, theGame);
                    break;

                case MainMenuState.MMS_WizardsHollow:
                    Screen_WizardsHollow();
                    break;

                case MainMenuState.MMS_OfferCommunity:
                    Screen_OfferCommunity();
                    break;

                case MainMenuState.MMS_MultipleSavesInSlotError:
                    Screen_MultipleSavesInSlot();
                    break;
            }


            theGame.theRenderer.EndDrawMainMenu();
        }

        /// <summary>
        /// Applies one frame of text input to strCurrentInputText while bInputBoxActive is set.
        /// Backspace removes the last character. Select finishes the box by clearing
        /// bInputBoxActive and setting bInputBoxReadyForCollection, and a typed character is
        /// appended. Backspace, Select and a typed character can all apply in the same frame.
        /// </summary>
        public void UpdateInputBox(dmGame theGame)
        {
            if (bInputBoxActive == false)
                return;

            // A null buffer is turned into an empty one so that the length checks below cannot
            // throw.
            if (strCurrentInputText == null)
                strCurrentInputText = "";

            if ((theGame.theInput.ExecutedActions.Contains(ActionButton.Backspace)) && (strCurrentInputText.Length > 0))
	        {
		        strCurrentInputText = strCurrentInputText.Substring(0, strCurrentInputText.Length - 1);
	        }


            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                // In feedback mode, Select only finishes on the second page's window 2. Elsewhere
                // it inserts a line break followed by a space.
                if ( theGame.bSendFeedbackMode == true )
                {
                    if (theGame.theRenderer.ui_iSecondFeedbackPageWindowIndex == 2)
                    {
                        this.bInputBoxActive = false;
                        this.bInputBoxReadyForCollection = true;
                    }
                    else
                    {
                        strCurrentInputText += "\n ";
                    }
                }
                else
                {
                    this.bInputBoxActive = false;
                    this.bInputBoxReadyForCollection = true;
                }
            }

            // Typed characters are only added while the text is under 3000 characters.
            // GetSingleCharacter returns 0 for no key.
            if (strCurrentInputText.Length < 3000)
            {
                char c = theGame.theInput.GetSingleCharacter();
                if (c != (char)0)
                {
                    strCurrentInputText += c.ToString();
                }
            }

            // Characters the 18-point font cannot draw are swapped for its defaults, so the stored
            // text always renders.
            strCurrentInputText = theGame.theRenderer.fontNyala18.ReplaceMissingCharsWithDefaults(strCurrentInputText);
        }
        
        /// <summary>
        /// Reads one save slot's world folder into a loadableWorldData. It returns null for a slot
        /// with no world folders, and also returns null after switching to the multiple-worlds
        /// state when there are several.
        /// </summary>
        loadableWorldData LoadSaveFromSlot( int iSlotNum )
        {
            dmGame theGame = dmUtilities.theGame;
            // The game's active slot is switched to the slot being read while heroes load, then
            // restored before the normal return.
            int prevSlot = theGame.iSaveSlot;
            theGame.iSaveSlot = iSlotNum;

            loadableWorldData retData = new loadableWorldData();

            string directory = dmUtilities.GetSaveDirectory(iSlotNum) + "worlds\\";

            DirectoryInfo dir = new DirectoryInfo(directory);

            // A missing worlds folder or one with no subfolders means an empty slot.
            if (!dir.Exists || dir.GetDirectories() == null || dir.GetDirectories().Count() == 0 )
                return null;

            DirectoryInfo[] dirs = dir.GetDirectories();

            DirectoryInfo onlySubDir = dirs[0];


            // More than one world in a slot cannot be listed as one entry. The slot index is
            // recorded and the state switched so that ReadInSaveData stops and the recovery dialog
            // can run.
            if (dirs.Count() > 1 )
            {
                eMainMenuState = MainMenuState.MMS_MultipleSavesInSlotError;
                saveFolderIdxWithMultipleWorlds = iSlotNum;
                return null;
            }

            string worldName = onlySubDir.ToString();

            // Keeps the last path segment as the world name. For example, ".../worlds/Ashen" gives
            // "Ashen".
            string[] splitsies = worldName.Split(new char[] { '\\', '/' });
            worldName = splitsies[splitsies.Length - 1];

            DirectoryInfo worldDir = new DirectoryInfo(directory + worldName);
            int numHeroDirectories = worldDir.GetDirectories().Length;

            retData.strWorldName = worldName;
            dmHero activeHero;
           
            // Each hero subfolder is searched. The break only leaves the file loop, so if several
            // subfolders hold hero files, the last one searched is the hero kept.
            for (int i = 0; i < numHeroDirectories; ++i)
            {
                DirectoryInfo currentDir = worldDir.GetDirectories()[i];

                foreach (FileInfo info in currentDir.EnumerateFiles("*_hero.xml"))
                {
                    string HeroFileName = info.Name;
                    // Removes the 9-character "_hero.xml" suffix to get the hero name passed to
                    // LoadDungeonmansActor.
                    string HeroName = HeroFileName.Substring(0, HeroFileName.Length - 9);
                    activeHero = theGame.LoadDungeonmansActor(HeroName, worldName, true);
                    activeHero.AssignSprite(theGame.theRenderer.GetSpriteByName(activeHero.strHeroSprite));
                    retData.activeHero = activeHero;
                    // Ironmans is unlocked once any loaded hero is at level 10 or higher. It is
                    // only ever switched on here.
                    theGame.isIronmansUnlocked |= ( activeHero.iLevel >= 10 ) ;
                    break;
                }
            }

            theGame.iSaveSlot = prevSlot;
            return retData;
        }

        /// <summary>
        /// Scans the shared worlds folder under the base directory and keeps each world that has a
        /// hero file. The results are packed into loadableHeroes in folder order, so that array's
        /// index is a list position and not a save slot.
        /// </summary>
        public void ReadInAllSaveNames( dmGame theGame )
        {
            // Without a worlds folder it returns at once and leaves loadableHeroes untouched.
            DirectoryInfo dir = new DirectoryInfo(dmUtilities.GetBaseDirectory() + "worlds");
            
            if (!dir.Exists)
                return;

            int numFolders = dir.GetDirectories().Length;

            List<loadableWorldData> tempLoadable = new List<loadableWorldData>();

            int heroCount = 0;

            // Each world folder is scanned like a save slot. The first hero file in each hero
            // subfolder is loaded, and a later subfolder overwrites an earlier one.
            for ( int folderNum = 0; folderNum < numFolders; ++folderNum )
            {
                string worldName = dir.GetDirectories()[folderNum].ToString();

                DirectoryInfo info = new DirectoryInfo(dmUtilities.GetBaseDirectory() + "worlds\\" + worldName);

                int numHeroDirectories = info.GetDirectories().Length;
                dmHero[] worldHeroes = new dmHero[numHeroDirectories];

                loadableWorldData fileData = new loadableWorldData();
                fileData.strWorldName = worldName;

                dmHero activeHero;
                
                for (int i = 0; i < numHeroDirectories; ++i)
                {
                    DirectoryInfo heroDir = info.GetDirectories()[i];

                    foreach (FileInfo heroFile in heroDir.EnumerateFiles("*_hero.xml"))
                    {
                        string heroName = heroFile.Name;
                        heroName = heroName.Substring(0, heroName.Length - 9);

                        activeHero = theGame.LoadDungeonmansActor(heroName, worldName, true);
                        activeHero.AssignSprite(theGame.theRenderer.GetSpriteByName(activeHero.strHeroSprite));
                        fileData.activeHero = activeHero;
                        break;
                    }
                }

                // Worlds with no hero file are left out of the list.
                if (fileData.activeHero != null)
                {
                    tempLoadable.Add(fileData);
                    heroCount++;
                }
            }

            // The list is copied into an array of exactly heroCount entries. When no world had a
            // hero, loadableHeroes keeps its old value and strLastPlayedHero is cleared.
            if (heroCount > 0)
            {
                loadableHeroes = new loadableWorldData[heroCount];
                for (int loadIndex = 0; loadIndex < heroCount; ++loadIndex)
                {
                    loadableHeroes[loadIndex] = tempLoadable[loadIndex];
                }
            }
            else
                theGame.strLastPlayedHero = null;
        }
    }
}
