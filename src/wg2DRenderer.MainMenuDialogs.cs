/*
 * Draws the main-menu modal dialogs and setup screens: the ironmans confirmation, the
 * academy-erase confirmation, the saved-game continue prompt, the rejection screen, the class and
 * perk lists, and the world-generation wait screen. It also draws a fade overlay and a tiled title
 * banner. Every method draws straight through spriteBatch, so it must run inside an open sprite
 * batch. The interactive methods register click frames with the game's frame manager on each draw.
 * They also read and write mainMenu.iMainMenuSelect, so mouse hover and the highlighted row share
 * one selection index. The title banner needs AddParchmentTitleBanner to fill ui_renderblocks
 * before DrawPreparedUIRectangle reads them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{

   // 2D Renderer ... for drawing 2D
   public partial class wg2DRenderer
   {
       /// <summary>
       /// Draws the ironmans confirmation over a dimmed screen: a parchment box of description
       /// text, then five answer lines, each with a click frame bound to the ironmans dialog
       /// callback. While ironmans is locked, only one unlock line is drawn and the selection is
       /// pinned to 0.
       /// </summary>
       public void DrawMainMenu_DialogChooseIronmans()
       {
           dmMainMenuInterface main_menu = theGame.mainMenu;
           dmUIMouseFrameManager frameManager = theGame.theUIFrames;

           double time = Math.Sin(theGame.dTotalGameSeconds * 6.28000020980835);
           // A full-window quad of the debug texture tinted black at alpha 128 dims whatever was
           // drawn earlier, so the dialog stands out.
           spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

           int topLinesWidth = 640;
           int ironManTextWidth = topLinesWidth;
           // Box size is given in 32-pixel tiles: 640/32 gives 20 by 20 tiles, centred
           // horizontally with its top at y 64.
           DrawParchmentBox((int)(fWindowXSize / 2.0f) - (ironManTextWidth / 2), 64, ironManTextWidth / 32, topLinesWidth / 32);
           // Text starts 16 pixels inside the box's left and top edges.
           Vector2 drawPos = new Vector2((int)(fWindowXSize / 2.0f) - (ironManTextWidth / 2) + 16, 64 + 16);
           
           string strDescription = "^3Ironmans Adventure^7 is for players who have played lots of Dungeonmans and want to mix it up.";
           strDescription += " It is ^1NOT^7 the 'real way to play the game', it's just smaller and different.";
           strDescription += " If you want to avoid the support items in the Academy -- ^3just don't take them. Simple as that.^7";
           // The level requirement sentence is added only while the mode is locked.
           if (theGame.isIronmansUnlocked == false)
           {
               strDescription += "\n \n ^lYou must have advanced a hero to level 10 in Heroic Adventure mode to play Ironmans.^7";
           }
           strDescription += "\n \n In this mode, The Academy is a lost ruin, nearly all Academy items are useless.";
           strDescription += " Crafting and resarch are unavailable. When you die, the world is erased.";
           strDescription += "\n \n You should play in the ^lchallenging and demanding Heroic Adventure^7 mode and enjoy all the expanded gameplay of the Academy.^7";

           SetActiveFont(fontNyala24);
           // The wrap limit is an absolute x coordinate, not a width. With a 1280-wide window the
           // box starts at x 320, text starts at 336, and the limit is 336 + 640 - 16 = 960, which
           // is the box's right edge.
           DrawWordWrappedString(strDescription, drawPos, (int)(drawPos.X + ironManTextWidth) - 16, false);

           drawPos.X += 32;
           // Answers are indented 32 pixels further and start 200 pixels above the bottom of the
           // 640-tall box: 64 + 640 - 200 = 504.
           drawPos.Y = 64 + ironManTextWidth - 200;
          int iMcount = 5;
           for (int i = 0; i < iMcount; i++)
           {
               Color textFillColor = Color.White;

               // Each answer gets a 400x30 frame named with its index, so the shared callback can
               // tell which line was clicked. Frames are added again on every draw.
               ui_mouseFrame thisFrame = frameManager.AddClickFrame((int)drawPos.X, (int)drawPos.Y, 400, 30, 2, "confirm_ironmans_" + i.ToString(), dmUICallbacks.MainMenu_IronmansDialog);
               // Hovering moves the selection to this line; otherwise the index already stored in
               // iMainMenuSelect decides which line is highlighted.
               if (theGame.theInput.IsActiveFrame(thisFrame) || main_menu.iMainMenuSelect == i)
               {
                   main_menu.iMainMenuSelect = i;
                   textFillColor = EvlatroColor.Yellow;
               }
               // When locked, only frame confirm_ironmans_0 is registered and the loop exits
               // before the real answers. The selection is forced to 0 so no other index can stay
               // highlighted.
               if (i == 0 && !theGame.isIronmansUnlocked)
               {
                   main_menu.iMainMenuSelect = 0;
                   DrawString("Unlock Ironmans by advancing a hero to level 10.", drawPos, textFillColor);
                   DrawSelectSword(drawPos, true);
                   break;
               }

               // Only answer 3's text names Ironmans; the callback, keyed by index, decides what
               // each choice does.
               switch (i)
               {
                   case 0:
                       DrawString("Good point. Let's play Heroic Adventure.", drawPos, textFillColor);
                       break;

                   case 1:
                       DrawString("I think I'll start a Heroic Adventure campaign.", drawPos, textFillColor);
                       break;

                   case 2:
                       DrawString("I love the Academy! Let's Heroic Adventure.", drawPos, textFillColor);
                       break;

                   case 3:
                       DrawString("I want to try something different, so Ironmans it is.", drawPos, textFillColor);
                       break;

                   case 4:
                       DrawString("I yearn for some Heroic Adventure.", drawPos, textFillColor);
                       break;
               }
               // The highlight colour doubles as the flag for which line gets the sword marker.
               if (textFillColor == EvlatroColor.Yellow)
               {
                   DrawSelectSword(drawPos, true);
               }


               // Lines are 32 pixels apart, leaving a 2-pixel gap between the 30-pixel frames.
               drawPos.Y += 32;
           }

       }

       /// <summary>
       /// Draws the erase confirmation. The box width is sized to the question text, with "no" at
       /// the left and "yes" right-aligned. Both register click frames with the remove-academy
       /// callback; selection 0 means no and 1 means yes.
       /// </summary>
       public void DrawMainMenu_DialogEraseAcademy(string strAcademyName)
       {
           dmMainMenuInterface main_menu = theGame.mainMenu;
           dmUIMouseFrameManager frameManager = theGame.theUIFrames;

           // The sine of elapsed seconds times about 2π swings between -1 and 1 roughly once per
           // second; multiplied by 8 below, it bobs the sword by up to 8 pixels.
           double time = Math.Sin(theGame.dTotalGameSeconds * 6.28000020980835);
           spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

           string strOptions = "^3Really erase all the adventures, overworld, and Academy in";
           string strOptions2 = strAcademyName + "?^7";

           Vector2 v = MeasureString(strOptions);

           // Width in tiles is max(640, text width) / 32, floored, plus 2 tiles of margin.
           // Example: 700-pixel text gives floor(21.875) = 21, plus 2 = 23.
           int iWindowWidth = ((int)(Math.Floor(Math.Max(640, (int)v.X) / 32.0f))) + 2;
           // The width is forced even so the box splits into equal halves around the centre. In
           // the example, 23 becomes 24 tiles = 768 pixels, 384 on each side.
           if (iWindowWidth % 2 != 0) { iWindowWidth++; }
           int iCenter = (int)fWindowXSize / 2;
           SetActiveFont(fontNyala30);
           // The box is 6 tiles tall at y 128; its left edge is the centre minus half the width in
           // pixels.
           DrawParchmentBox(iCenter - ((iWindowWidth / 2) * 32), 128, iWindowWidth, 6);
           DrawStringCentered(strOptions, new Vector2(iCenter, 128 + 22), Microsoft.Xna.Framework.Color.White, -1);
           DrawStringCentered(strOptions2, new Vector2(iCenter, 128 + 60), Microsoft.Xna.Framework.Color.White, -1);

           // The right edge of the box, used to right-align the yes option and to place its sword.
           int iEndOfBox = iCenter + ((iWindowWidth / 2) * 32);
           DrawString("Of course not!", new Vector2(iCenter - ((iWindowWidth / 2) * 32) + 16, 240), Microsoft.Xna.Framework.Color.White);
           
           // The no frame is 400x30 and starts at the box's left edge, while its text is indented
           // 16 pixels.
           ui_mouseFrame thisFrame = frameManager.AddClickFrame(iCenter - ((iWindowWidth / 2) * 32), 240, 400, 30, 2, "removeacademy_no", dmUICallbacks.MainMenu_RemoveAcademyDialog);
           // The selection changes only on hover; when neither option is hovered, the index from
           // earlier draws is kept.
           if (theGame.theInput.IsActiveFrame(thisFrame))
           {
               main_menu.iMainMenuSelect = 0;
           }

           string strYes = "^1Yes, that story is over.^7";
           Vector2 dimensions = MeasureString(strYes);
           // Yes is right-aligned so its text ends 16 pixels before the box's right edge.
           DrawString(strYes, new Vector2(iEndOfBox - 16 - dimensions.X, 240), Microsoft.Xna.Framework.Color.White);
           // The yes frame starts where the text would start without that 16-pixel indent.
           thisFrame = frameManager.AddClickFrame((int)(iEndOfBox - dimensions.X), 240, 400, 30, 2, "removeacademy_yes", dmUICallbacks.MainMenu_RemoveAcademyDialog);
           if (theGame.theInput.IsActiveFrame(thisFrame))
           {
               main_menu.iMainMenuSelect = 1;
           }

           if (main_menu.iMainMenuSelect == 0)
           {
               // For no, the sword sits 80 pixels left of the box, unflipped, bobbing with time.
               DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (iCenter - ((iWindowWidth / 2) * 32)) - 80 + (int)(8 * time), 250, 64, 20, false);
           }
           if (main_menu.iMainMenuSelect == 1)
           {
               // For yes, a mirrored sword sits just past the box's right edge.
               DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), iEndOfBox + 8 + (int)(8 * time), 250, 64, 20, true);  
           }
       }

       /// <summary>
       /// Draws the continue prompt: the hero's sprite and adventure summary in a fixed 640x320
       /// box, with To battle at selection 0 and Cancel at 1. No click frames are registered here.
       /// Once the load is ready, a fade overlay is drawn on top.
       /// </summary>
       public void DrawMainMenu_DialogLaunchSavedGame()
       {
           dmMainMenuInterface main_menu = theGame.mainMenu;

           // Requires a hero selected for loading; activeHero's sprite and summary string are read
           // directly.
           dmHero drawHero = theGame.selectedHeroToLoad.activeHero;

           double time = Math.Sin(theGame.dTotalGameSeconds * 6.28000020980835);
           spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

           // These shadow flags are fields and stay set after the method returns;
           // DrawPreparedUIRectangle reads bUI_DrawShadow for later boxes.
           bUI_DrawShadow = true;
           bForceDropShadows = true;
           DrawParchmentBox(320, 64, 20, 10);
           SetActiveFont(fontNyala30);
           DrawWordWrappedString("Continue this adventure?", new Vector2(510, 80), 960, false);

           theGame.theRenderer.DrawSpriteToScreenCoordinates(drawHero.sprite, 340, 140, 64, 64, true, Color.White);
           theGame.theRenderer.DrawWordWrappedString(drawHero.currentAdventureString, new Vector2(420, 140), 900, false);
          

           SetActiveFont(fontNyala30);

           // Selection 0 places an unflipped sword left of To battle; selection 1 places a
           // mirrored one right of Cancel.
           if (main_menu.iMainMenuSelect == 0)
           {
             DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 340 + (int)(8 * time), 290, 64, 20, false);
           }
           DrawString("To battle!", new Vector2(420, 290), Color.White);

           if (main_menu.iMainMenuSelect == 1)
           {
               DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 840 + (int)(8 * time), 290, 64, 20, true);
           }
            
           DrawString("^1Cancel^7", new Vector2(720, 290), Color.White);

           // After loading completes, fReadyToGoTimer drives the fade over a 3-second span; see
           // the overlay method below.
           if (theGame.mainMenu.bGameLoadedReadyToGo)
           {
               DrawMainMenu_FadedScreen(theGame.mainMenu.fReadyToGoTimer, 3);
           }

       }

       /// <summary>
       /// Black is the default fade colour.
       /// </summary>
       public void DrawMainMenu_FadedScreen(float fTime, float fMaxTime)
       {
           DrawMainMenu_FadedScreen(fTime, fMaxTime, Color.Black);
       }

       /// <summary>
       /// Draws a full-window overlay whose opacity falls linearly from 1 when fTime is 0 to 0 when
       /// fTime equals fMaxTime. Example: fTime 1 and fMaxTime 3 give 1 - 1/3 ≈ 0.67. Past fMaxTime
       /// the factor goes negative, and XNA's float Color constructor clamps it to 0.
       /// </summary>
       public void DrawMainMenu_FadedScreen(float fTime, float fMaxTime, Color basefadeColor)
       {
           float fFadeOutBy = 1.0f - (fTime / fMaxTime);
           // RGB is scaled by the same factor as alpha, keeping the colour premultiplied, so a red
           // base fades toward transparent rather than toward a brighter tint.
           Color fadeColor = new Color((basefadeColor.R / 255f) * fFadeOutBy, (basefadeColor.G / 255f) * fFadeOutBy, (basefadeColor.B / 255f) * fFadeOutBy, fFadeOutBy);
           spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), fadeColor);
       }


       /// <summary>
       /// Shows the rejection message naming the player in a fixed 640x384 box. A single 1280x800
       /// click frame makes any click in that area fire the reject-confirm callback.
       /// </summary>
       public void DrawMainMenu_CharacterRejected()
       {
           DrawParchmentBox(320, 64, 20, 12);

           string strRejectionMessage = "So few are those chosen by fate, but fewer still are they with the courage to accept the charge and rise to the occasion. Alas that ^5" + this.theGame.strPlayerName + "^7 was not made of sterner stuff.";
           strRejectionMessage += " What life is in store for ^5" + this.theGame.strPlayerName + "^7 we may never know. \n \n \n";
           strRejectionMessage += " Training at the Academy continues on! Why even now, another candidate braves the long path to the admissions office...";
           DrawWordWrappedString(strRejectionMessage, new Vector2(340, 80), 960, false);

           theGame.theUIFrames.AddClickFrame(0, 0, 1280, 800, 2, "rejectcandidate_accept", dmUICallbacks.MainMenu_RejectCandidateConfirm);
       }

       /// <summary>
       /// Draws class selection: a background, the stat line, and a list of classes grouped under
       /// difficulty headings. Each row gets a frame with the enter action; the highlighted row
       /// gets the sword and its description in the light box at right. The selection is clamped to
       /// the list after the loop.
       /// </summary>
       public void DrawMainMenu_ChooseClass()
       {
           dmUIMouseFrameManager frameManager = theGame.theUIFrames;
           bUI_DrawShadow = true;
           bForceDropShadows = true;
           DrawSpriteToScreenCoordinates(GetSpriteByName("academy_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize, false,
               Color.White);
           DrawLightBox((int)fWindowXSize - 670, 36, 670 / 32, 23);

           dmMainMenuInterface main_menu = theGame.mainMenu;

           double time = Math.Sin(theGame.dTotalGameSeconds * 6.28);

           SetActiveFont(fontNyala30);
           DrawString("Candidate ^5" + theGame.strPlayerName + "^7", new Vector2(16, 16), Microsoft.Xna.Framework.Color.White);

           SetActiveFont(fontNyala24);

           Vector2 drawPos = new Vector2(16, 48);
           DrawLineOfStatNames(drawPos);

           drawPos.X = 16;
           drawPos.Y = 72;
           // Four stat values from selectedStatsFromMenu, in 64-pixel columns starting at x 16.
           for (int i = 0; i < 4; i++)
           {
               DrawString(theGame.selectedStatsFromMenu[i].ToString(), drawPos, Microsoft.Xna.Framework.Color.White);
               drawPos.X += 64;
           }

           SetActiveFont(fontNyala30);

           drawPos = new Vector2(100, 100);
           theGame.theRenderer.DrawString("What is this hero's core study?", drawPos, Color.White);
           drawPos.Y += 36 / 2;

           // listBoxList is refilled with classes on every draw before it is iterated.
           theGame.FillListBoxWithCharacterClasses();

           drawPos.Y += 40;
           int iNum = 0;
           bool bFoundSelected = false;
           // Starts at -1 so the first entry differs from it and prints a heading, provided no
           // difficulty has that value. A heading prints whenever a row's difficulty differs from
           // the row before, so an unsorted list would repeat headings.
           CharacterClassDifficulty lastDiff = (CharacterClassDifficulty)(-1);
           foreach (dmCharacterClass currentClass in theGame.listBoxList)
           {
               if ((int)(currentClass.difficulty) != (int)lastDiff)
               {
                   string strLevel = "";
                   switch (currentClass.difficulty)
                   {
                       case CharacterClassDifficulty.basic:
                           strLevel = "^2Rookie^7";
                           break;
                       case CharacterClassDifficulty.normal:
                           strLevel = "Standard";
                           break;
                       case CharacterClassDifficulty.advanced:
                           strLevel = "^3Advanced^7";
                           break;
                       case CharacterClassDifficulty.professional:
                           strLevel = "^oProfessionals Only^7";
                           break;
                   }

                   // The heading is outdented 64 pixels and dropped 4 pixels; rows then resume 36
                   // pixels lower at the normal indent.
                   drawPos.X -= 64;
                   drawPos.Y += 4;
                   DrawString(strLevel, drawPos, Microsoft.Xna.Framework.Color.White);
                   drawPos.Y += 36;
                   drawPos.X += 64;
                   SetActiveFont(fontNyala30);
                   lastDiff = currentClass.difficulty;
               }
               // The row frame starts 64 pixels left of the name so it also covers the sword area;
               // it is named after the class.
               ui_mouseFrame thisFrame = frameManager.AddFrame((int)drawPos.X - 64, (int)drawPos.Y, 600, 30, 2, "perk_" + currentClass.strClassName);
               thisFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
               thisFrame.RemoveIfFalse = dmUICallbacks.MainMenu_ChooseClass;
               if (theGame.theInput.IsActiveFrame(thisFrame))
               {
                   main_menu.iMainMenuSelect = iNum;
               }
               if (main_menu.iMainMenuSelect == iNum && bFoundSelected == false)
               {
                   bFoundSelected = true;
                   // selectedClass is assigned during drawing, so it matches the highlighted row
                   // only after this method has run.
                   main_menu.selectedClass = currentClass;
                   DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)drawPos.X - 80 + (int)(10 * time), (int)drawPos.Y, 64, 20, false);
                   // There are three description layouts: not implemented (dark grey text and
                   // Coming soon), locked (a LOCKED banner and an unlock tip), and normal, which
                   // adds protips only when strProtips is set.
                   if (currentClass.bDisplayOnlyClassNotImplemented)
                   {
                       this.currentLineDrawColor = Color.DarkGray;
                       DrawWordWrappedString(currentClass.strClassDescription, new Vector2((int)fWindowXSize - 650, 54), 1240, false);
                       DrawString("Coming soon!", new Vector2(652 - 16, 300 + 16), EvlatroColor.Cyan);
                   }
                   else if (currentClass.bClassLocked)
                   {
                       this.currentLineDrawColor = Color.White;
                       DrawWordWrappedString("^1LOCKED^7", new Vector2((int)fWindowXSize - 650, 54), (int)fWindowXSize - 40, false);
                       DrawWordWrappedString(currentClass.strClassDescription, new Vector2((int)fWindowXSize - 650, 84), (int)fWindowXSize - 40, false);
                       DrawWordWrappedString("Protips: This class is ^1LOCKED^7, but you can unlock it! \n Grow the Academy to discover its secrets.", new Vector2(652 - 16, 300 + 16 + 34), 1240, false);
                   }
                   else
                   {
                       this.currentLineDrawColor = Color.White;
                       DrawWordWrappedString(currentClass.strClassDescription, new Vector2((int)fWindowXSize - 650, 54), (int)fWindowXSize - 40, false);
                       if (currentClass.strProtips != null)
                       {
                           DrawString("Protips:", new Vector2((int)fWindowXSize - 650, 300 + 16), EvlatroColor.Yellow);
                           DrawWordWrappedString(currentClass.strProtips, new Vector2((int)fWindowXSize - 650, 300 + 16 + 34), (int)fWindowXSize - 40, false);
                       }
                   }
               }

               // Unavailable and locked classes are listed in dark grey; others in white.
               if (currentClass.bDisplayOnlyClassNotImplemented)
               {
                   DrawString(currentClass.strClassName, drawPos, Microsoft.Xna.Framework.Color.DarkGray);
               }
               else if (currentClass.bClassLocked)
               {
                   DrawString(currentClass.strClassName, drawPos, Microsoft.Xna.Framework.Color.DarkGray);
               }
               else
               {
                   DrawString(currentClass.strClassName, drawPos, Microsoft.Xna.Framework.Color.White);
               }
               drawPos.Y += 32;
               iNum++;
           }

           int iMaxSelection = iNum;
           // The index is clamped: past the end it goes to the last row, and below 0 it goes to 0.
           // With an empty list, 0 >= 0 sets it to -1, and the else branch is skipped.
           if (main_menu.iMainMenuSelect >= iMaxSelection) { main_menu.iMainMenuSelect = iMaxSelection - 1; }
           else if (main_menu.iMainMenuSelect < 0) { main_menu.iMainMenuSelect = 0; }
       }


       /// <summary>
       /// Draws perk selection in the same layout as class selection. It lists listBoxList, which
       /// it does not refill, under a header showing how many perks are left. The highlighted perk
       /// becomes selectedPerk and its description is drawn at right; the selection is clamped
       /// after the loop.
       /// </summary>
       public void DrawMainMenu_ChoosePerks()
       {
           dmUIMouseFrameManager frameManager = theGame.theUIFrames;
           bUI_DrawShadow = true;
           bForceDropShadows = true;
           DrawSpriteToScreenCoordinates(GetSpriteByName("academy_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize, false,
               Color.White);
           DrawLightBox((int)fWindowXSize - 670, 36, 670 / 32, 23);

           dmMainMenuInterface main_menu = theGame.mainMenu;

           double time = Math.Sin(theGame.dTotalGameSeconds * 6.28);



           SetActiveFont(fontNyala30);
           DrawString("Candidate ^5" + theGame.strPlayerName + "^7, " + theGame.chosenClassName, new Vector2(16, 16), Microsoft.Xna.Framework.Color.White);

           SetActiveFont(fontNyala24);

           Vector2 drawPos = new Vector2(16, 48);
           DrawLineOfStatNames(drawPos);

           drawPos.X = 16;
           drawPos.Y = 72;
           for (int i = 0; i < 4; i++)
           {
               DrawString(theGame.selectedStatsFromMenu[i].ToString(), drawPos, Microsoft.Xna.Framework.Color.White);
               drawPos.X += 64;
           }

           SetActiveFont(fontNyala30);

           string strEverbodyWantsToSpeak = "";
           drawPos = new Vector2(100, 100);
           strEverbodyWantsToSpeak = "Tell us about yourself, ^5" + theGame.strPlayerName + "^7. ";
           // Counts above one use the plural wording; 1 or 0 uses the "more Perk" wording.
           if (main_menu.iPerksLeft > 1)
           {
               strEverbodyWantsToSpeak += "\n Choose ^3" + main_menu.iPerksLeft.ToString() + "^7 Perks";
           }
           else
           {
               strEverbodyWantsToSpeak += "\n Choose ^3" + main_menu.iPerksLeft.ToString() + " more^7 Perk.";
           }

           theGame.theRenderer.DrawWordWrappedString(strEverbodyWantsToSpeak, drawPos, 630, false); 

           // main menu choose perks ... draw the perks we've got moused over
           int iNum = 0;
           drawPos.Y = 200;
           bool bFoundSelected = false;
           // The foreach casts each entry to dmPerk, so any other entry type throws
           // InvalidCastException.
           foreach (dmPerk currentPerk in theGame.listBoxList)
           {
               string strName = "";
               string strDescription = "";
               currentPerk.GetNameAndDescription(ref strName, ref strDescription, true);
               // drawPos.X stays at 100, so every frame starts at x 36 and spans 600 pixels.
               ui_mouseFrame thisFrame = frameManager.AddFrame((int)drawPos.X - 64, (int)drawPos.Y, 600, 30, 2, "perk_" + strName);
               thisFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
               thisFrame.RemoveIfFalse = dmUICallbacks.MainMenu_ChoosePerks;
               if (theGame.theInput.IsActiveFrame(thisFrame))
               {
                   main_menu.iMainMenuSelect = iNum;
               }

               if (main_menu.iMainMenuSelect == iNum && bFoundSelected == false)
               {
                   bFoundSelected = true;
                   main_menu.selectedPerk = currentPerk;

                   DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)drawPos.X - 80 + (int)(10 * time), (int)drawPos.Y, 64, 20, false);
                   DrawWordWrappedString(strDescription, new Vector2((int)fWindowXSize - 650, 54), (int)fWindowXSize - 50, false);
               }

               DrawString(strName, drawPos, Microsoft.Xna.Framework.Color.White);
               // Perk rows are 38 pixels apart, 6 more than class rows.
               drawPos.Y += 32 + 6;
               iNum++;
           }
           int iMaxSelection = iNum;
           if (main_menu.iMainMenuSelect >= iMaxSelection) { main_menu.iMainMenuSelect = iMaxSelection - 1; }
           else if (main_menu.iMainMenuSelect < 0) { main_menu.iMainMenuSelect = 0; }
       }

       
       /// <summary>
       /// Draws the world-generation wait screen: a dark box of intro text (a verse in ironmans
       /// mode, prose otherwise) and a progress bar driven by iThreadCompleteNumber. The continue
       /// prompt appears only at exactly 100.
       /// </summary>
       public void DrawMainMenu_WaitForWorld()
       {
           bUI_DrawShadow = true;
           bForceDropShadows = true;
           
           int iCenter = (int)fWindowXSize / 2;
           // The box is 28 tiles = 896 pixels wide, so starting 448 pixels left of centre centres
           // it.
           int iBoxStartPoint = iCenter - (448);
            DrawDarkBox(iBoxStartPoint, 50, 28, 16);

            if (dmGazetteer.bIronmansMode)
            {
                SetActiveFont(fontNyala48);

                int lineheight = 48;
                string strLine = "A pallid world you strive to save, ";
                // lineheight is incremented before it is used, so the first line lands at y 98 and
                // each later one 50 lower; the eighth is at 448.
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "Bold Dungeonmans,";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "For you a cold and lonely grave, ";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "Doomed Dungeonmans.";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "No succor here, no friends to trust, ";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "Just lonely stone and wind that gusts, ";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "Your Academy is naught but dust, ";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
                strLine = "^1Last Dungeonmans.^7 ";
                DrawStringCentered(strLine, new Vector2(iCenter, lineheight += 50), Microsoft.Xna.Framework.Color.White, -1);
            }
            else
            {
                SetActiveFont(fontNyala30);
                string strManyLines = "This great hero, upon the shores of ^5" + theGame.strActiveWorldName + "^7 brought with him but one thing, the iron spirit of a ^3Dungeonmans!^7 ";
                strManyLines += "There is no greater force than the Order of Dungeonmens, each one a titan of monster crushing greatness, an unparalleled treasure hunter, and veteran of a thousand battles. ";
                strManyLines += " Here, one of eldest and greatest of their champions set out to spread the light of the Dungeonmens to a new land.";
                string strSecondLines = "The great hero set out to build a mighty ^3Dungeonmans Academy^7, an institution of higher learning and martial training, one that would serve as a beacon of civilization to the ";
                strSecondLines += "terrified native villagers, cowering in fear from what terror lurks outside their walls. The toil was not a small one, but eventually the academy began to accept its first students, ";
                strSecondLines += "bright eyed young hopefuls willing to take up the cause and bring war to those who'd prey upon the just.";
                string strLastLines = "So begins the story of one young candidate, ready to embark on the rigorous years of study required to be a true ^3Dungeonmans^7.";
                // The wrap limit is absolute: the box's left edge plus its 896-pixel width, minus
                // 36.
                DrawWordWrappedString(strManyLines, new Vector2(iBoxStartPoint + 16, 70), iBoxStartPoint + (28 * 32) - 36, false);
                DrawWordWrappedString(strSecondLines, new Vector2(iBoxStartPoint + 16, 255), iBoxStartPoint + (28 * 32) - 36, false);
                DrawWordWrappedString(strLastLines, new Vector2(iBoxStartPoint + 16, 475), iBoxStartPoint + (28 * 32) - 36, false);
            }
           
         
           Vector2 dungeonStatusDrawPos = new Vector2(iCenter - (320), 600);
           DrawDarkBox((int)dungeonStatusDrawPos.X, (int)dungeonStatusDrawPos.Y, 20, 3);

           // The 0–100 percentage becomes a fraction of the 608-pixel inner width, which is 20
           // tiles × 32 minus 16 pixels of padding on each side. Example: 45% gives (int)(608 ×
           // 0.45) = 273 pixels.
           float widthFraction = theGame.iThreadCompleteNumber / (float)100;
           spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle((int)dungeonStatusDrawPos.X + 16, (int)dungeonStatusDrawPos.Y + 16, (int)(608 * widthFraction), 64), new Color(0, 0, 128, 128));

           SetActiveFont(fontNyala48);
           DrawString(theGame.iThreadCompleteNumber.ToString() + "%", new Vector2(dungeonStatusDrawPos.X + 300, dungeonStatusDrawPos.Y + 30), Color.White);

           // The prompt needs exactly 100, so a value that never reaches 100 never shows it.
           if (theGame.iThreadCompleteNumber == 100)
           {
               SetActiveFont(fontNyala24);
               DrawString("[^3Press Enter^7 to continue]", new Vector2(dungeonStatusDrawPos.X + 220, dungeonStatusDrawPos.Y + 100), Color.White);
           }

       }

        // call after starting a frame batch
        public void DrawPreparedUIRectangle(int screenXLoc, int screenYLoc, int width, int height)
        {
            // Defaults to 32x32-pixel tiles.
            DrawPreparedUIRectangle(screenXLoc, screenYLoc, width, height, 32, 32);
        }

        /// <summary>
        /// Draws width × height tiles from ui_renderblocks, which must already be filled, in
        /// row-major order. Each tile is stretched to uiTileWidth by uiTileHeight, and its source
        /// is taken from ui_spritesheet in 66-pixel columns.
        /// </summary>
        public void DrawPreparedUIRectangle(int screenXLoc, int screenYLoc, int width, int height, int uiTileWidth, int uiTileHeight)
        {

            {
                int numBlocks = width * height;
                for (int i = 0; i < numBlocks; i++)
                {
                    // Tile i goes to column i % width and row i / width. Example: with width 10, i
                    // = 23 lands at column 3, row 2.
                    textureRect = GetCymeroDialogTileTextureSource((CymeroNewDialogBlock)(ui_renderblocks[i]));
                    screenPosRect.X = (screenXLoc + ((i % width) * uiTileWidth));
                    screenPosRect.Y = (screenYLoc + ((i / width) * uiTileHeight));
                    screenPosRect.Width = uiTileWidth;
                    screenPosRect.Height = uiTileHeight;
                    if (bUI_DrawShadow)
                    {
                        // The shadow uses the same tile four columns over on the sheet, drawn 8
                        // pixels down and right before the tile so the tile covers most of it.
                        Rectangle darkRect = textureRect;
                        darkRect.X += 66 * 4;
                        Rectangle screenShadowPosRect = screenPosRect;
                        screenShadowPosRect.X += 8;
                        screenShadowPosRect.Y += 8;
                        spriteBatch.Draw(ui_spritesheet.Texture, screenShadowPosRect, darkRect, Color.White);
                    }


                    // Columns below 9 get 0 or 1 added per tile from the static random sequence,
                    // varying the look. Columns of 9 and up are used as they are.
                    int randomXOffset = ui_dialog_textureSourceColumn;
                    if (randomXOffset < 9)
                    {
                        randomXOffset += (dmUtilities.GetNextStaticRandom() % 2);
                    }

                    textureRect.X += 66 * randomXOffset;
                    spriteBatch.Draw(ui_spritesheet.Texture, screenPosRect, textureRect, Color.White);

                }
            }
        }

       /// <summary>
       /// Draws a title banner sized to the text and kept inside the window, then writes the title
       /// centred on it. It moves yScreenPos below the banner, may move xScreenPos left, restores
       /// the previous font, and returns the banner width in tiles.
       /// </summary>
       public int DrawParchmentTitleBox(ref int xScreenPos, ref int yScreenPos, string strTitle, EvlatroSpriteFont useThisFont)
       {
           EvlatroSpriteFont prevFont = activeFont;

           int iHeightInSquares = 2;

           SetActiveFont(useThisFont);          
            // The banner tab height depends on the font: 30 by default, 44 for the 24 font and 84
            // for the 48 font.
            int iHeroGoldenTabHeight = 30;
            if (activeFont == fontNyala24)
            {
                iHeroGoldenTabHeight = 44; // 1.5 times
            }
            else if (activeFont == fontNyala48)
            {
                iHeroGoldenTabHeight = 84;
                iHeightInSquares = 2;
            }
            
            string tempstring = strTitle;
            // Removes each '^' together with the character after it, so codes do not count toward
            // the measured width. A trailing '^' makes Remove throw ArgumentOutOfRangeException.
            while (tempstring.IndexOf('^') != -1)
            {
                tempstring = tempstring.Remove(tempstring.IndexOf('^'), 2);
            }
            int iSize = (int)activeFont.MeasureString(tempstring).X;
            // The width is rounded down to whole tiles, padded by 2 tiles, and kept at no less
            // than 320. Example: 250 pixels gives 224 + 64 = 288, raised to 320 (10 tiles); 400
            // gives 384 + 64 = 448 (14 tiles).
            int iSideWidth = ((iSize) / 32) * 32 + 64; 
            iSideWidth = Math.Max(320, iSideWidth);
            // A banner that would overrun the window is shifted so it ends 16 pixels before the
            // right edge, and the caller's x changes through ref.
            if (xScreenPos + iSideWidth > fWindowXSize)
           {
               xScreenPos = (int)fWindowXSize - iSideWidth - 16;
           }
           int iStartRectVariant = 0;
            // The banner layout must be filled before DrawPreparedUIRectangle reads
            // ui_renderblocks.
            AddParchmentTitleBanner(iSideWidth / 32, ref iStartRectVariant);
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, iSideWidth / 32, iHeightInSquares, 32, iHeroGoldenTabHeight);
            int iCenter = (iSideWidth / 2);
            int iHalfTextWidth = (iSize / 2);
           // The text is centred using the code-stripped width and placed a fifth of the tab
           // height below the top.
           Vector2 drawPos = new Vector2(xScreenPos + iCenter - iHalfTextWidth, yScreenPos + (iHeroGoldenTabHeight / 5));
            DrawString("^7" + strTitle, drawPos, Microsoft.Xna.Framework.Color.Black);
            yScreenPos += iHeroGoldenTabHeight;
            SetActiveFont(prevFont);


            // Returns the tile count so callers can lay out content to match the banner width.
            return (iSideWidth / 32);
        }

       
       
    }
}
