/*
 * Part of the game class that plays timed full-screen sequences (a level-up banner, a death or
 * retirement screen and a new-dungeon title card), opens dialog boxes and routes their input,
 * records the selected inventory item, and loads the world gazetteer. Each SongAndDance method is
 * called repeatedly while its sequence plays, draws one frame per call and reads
 * dSongAndDanceTimer, which nothing here advances, to choose what to draw and when to stop. The
 * level-up and death sequences use a started flag so their one-time setup runs only on the first
 * call. Sequences return control by clearing bSongAndDanceMode and setting gamePhase, or by
 * switching to another mode. The SpawnDialog overloads set the mode flags and clear pending input
 * that HandleDialogBoxInput then reads, and LoadGazetteerData works through fallback file paths
 * until one loads.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Security.Cryptography;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Construction;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Stores both the item and the screen position where its context menu should open, then
        /// returns the stored item so callers can chain on it.
        /// </summary>
        public dmItem SetCurrentSelectedInventoryItem(dmItem thisItam, int xContextMenuPos, int yContextMenuPos)
        {
            vCymeroContextMenuPos = new Vector2((float)xContextMenuPos, (float)yContextMenuPos);
            cymeroCurrentSelectedInventoryItem = thisItam;
            return cymeroCurrentSelectedInventoryItem;
        }

        private void SongAndDance_LevelUp()
        {
            // Past 5.5 seconds the sequence ends: music is restored and the emitter, banner and
            // sound names go back to their defaults, so a later level-up uses the defaults unless
            // they are changed again.
            if (dSongAndDanceTimer > 5.5)
            {
                bSongAndDanceMode = false;
                dmAudio.UnDuckMusic(2.5f);
                bLevelUpSongAndDanceStarted = false;
                strLevelUpEmitter = "levelup_emitter";
                strLevelUpBannerSprite = "ui_levelup";
                strLevelUpSFX = "level_up";
                gamePhase = GameTurnPhase.RecoverAP;
                return;
            }


            // In the window from 2.8 to 2.9 seconds the turn phase is released from the pause set
            // on the first call, so play resumes while the banner is still fading. Only a frame
            // that lands inside this 0.1 second window does it; the 5.5 second exit sets RecoverAP
            // regardless.
            if (dSongAndDanceTimer > 2.8f && dSongAndDanceTimer < 2.9f)
            {
                if (gamePhase == GameTurnPhase.PauseGamePhase)
                {
                    gamePhase = GameTurnPhase.RecoverAP;
                    theInput.ClearQueuedMovement();
                }
            }


            // These timer checks run before the null-level check, so the sequence can still end
            // normally with no level loaded. With no level it stops immediately and drops any
            // movement that was queued during the pause.
            if (theCurrentLevel == null)
            {
                bSongAndDanceMode = false;
                bLevelUpSongAndDanceStarted = false;
                theInput.ClearQueuedMovement();
                gamePhase = GameTurnPhase.RecoverAP;
                return;
            }

            // One-time setup on the first call: duck the music, play the sound, place the emitter
            // on the hero and pause the turn phase until the 2.8 second release.
            if (!bLevelUpSongAndDanceStarted)
            {
                bLevelUpSongAndDanceStarted = true;

                dmAudio.DuckMusic(0.5f);
                dmAudio.PlayFX(strLevelUpSFX, 0);
                dmUtilities.theGame.SpawnEmitterFromArchetype(strLevelUpEmitter).SetExactLocation((Vector2)dungeonMans.Location);

                

                gamePhase = GameTurnPhase.PauseGamePhase;

                // When a pet is active it gets its own emitter, four juggles scheduled with
                // PrepareDelayedJuggle and a delayed sound effect.
                dmPetBird pet = dungeonMans.GetActivePet();
                if (pet != null)
                {
                    dmUtilities.theGame.SpawnEmitterFromArchetype("levelup_bird_emitter").Location = pet.Location;
                    PrepareDelayedJuggle(pet, 3f, null, .2f);
                    PrepareDelayedJuggle(pet, 2f, null, .3f);
                    PrepareDelayedJuggle(pet, 3f, null, .5f);
                    PrepareDelayedJuggle(pet, 5f, null, 1.2f);
                    PrepareDelayedSFX("poultry_excite", 3.2f);
                }
            }
            theRenderer.BeginSpriteBatch();

            theCurrentLevel.GetAreaDungeonData();

            dmSprite bannerSprite = theRenderer.GetSpriteByName(strLevelUpBannerSprite);
            int yPos = 0;

            Color colorForBanner = Color.White;

            // After 3.5 seconds the banner fades out over two seconds by scaling every color
            // channel together. At 3.5 the value is (5.5 - 3.5) / 2 * 255 = 255, at 4.5 it is 127,
            // and at 5.5 it is 0.
            if (dSongAndDanceTimer > 3.5)
            {

                float fPerc = (5.5f - (float)dSongAndDanceTimer) / 2f;
                fPerc *= 255f;
                colorForBanner.R = (byte)fPerc;
                colorForBanner.G = (byte)fPerc;
                colorForBanner.B = (byte)fPerc;
                colorForBanner.A = (byte)fPerc;

            }


            // For the first quarter second the banner slides up from below. At 0 yPos is 200 + 800
            // = 1000, at 0.125 it is 200 + 400 = 600, and at 0.25 it reaches 200. This draw passes
            // no color, so the banner is never faded during the slide.
            if (dSongAndDanceTimer < 0.25)
            {
                float interpolant = (float)dSongAndDanceTimer / 0.25f;
                yPos = 200 + (800 - (int)(800 * interpolant));

                theRenderer.DrawSpriteToScreenCoordinates(bannerSprite, (int)(theRenderer.fWindowXSize * .5f) - bannerSprite.Width / 2, yPos, bannerSprite.Width, bannerSprite.Height, false);

            }
            else
            {
                // After the slide the banner keeps drifting upward slowly, 40 pixels per 4
                // seconds. At 4.25 seconds yPos is 160, and at the 5.5 second end it is 200 - 52 =
                // 148.
                float fPerc = ((float)dSongAndDanceTimer - .25f) / 4f;


                yPos = 200 - (int)(40 * fPerc);

                theRenderer.DrawSpriteToScreenCoordinates(bannerSprite, (int)(theRenderer.fWindowXSize * .5f) - bannerSprite.Width / 2, yPos, bannerSprite.Width, bannerSprite.Height, false, colorForBanner);
            }



            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            theRenderer.EndSpriteBatch();
        }

        /// <summary>
        /// Draws the death or retirement screen. The phase is forced to paused on every call, so
        /// the world stays frozen until a menu choice leaves the sequence.
        /// </summary>
        private void SongAndDance_PlayerDied()
        {
            gamePhase = GameTurnPhase.PauseGamePhase;

            theRenderer.BeginSpriteBatch();


            // A hero killed by an unkillable monster has the script var "annihilated" set to
            // "true". In that case the hero sprite is not drawn walking off.
            bool annihilatedByUnkillableMonster = dungeonMans.GetScriptVar_String("annihilated") == "true";

            dmSprite deadTitleSprite;

            // The title sprite is chosen in priority order: ironmans mode first, then the three
            // retirement flags, and otherwise the standard death title.
            if (dmGazetteer.bIronmansMode)
            {
                deadTitleSprite = theRenderer.GetSpriteByName("regret_ironmans");
            }
            else if (bPlayerRetiredToTavern == true)
            {
                deadTitleSprite = theRenderer.GetSpriteByName("retire_tavern");
            }
            else if (bPlayerRetiredToTeach == true)
            {
                deadTitleSprite = theRenderer.GetSpriteByName("retire_teach");
            }
            else if (bPlayerRetiredToAdventure == true)
            {
                deadTitleSprite = theRenderer.GetSpriteByName("retire_adventure");
            }
            else
            {
                deadTitleSprite = theRenderer.GetSpriteByName("regret");
            }

            // The title is centered horizontally at the top of the screen, and the hero's walk
            // ends at a fixed offset from the title's corner.
            Vector2 deadSpritePosition = new Vector2(theRenderer.fWindowXSize / 2 - deadTitleSprite.Width / 2, 0);
            Vector2 deadCharacterTargetPosition = new Vector2(deadSpritePosition.X + 280, deadSpritePosition.Y + 111);


            // First-call setup. The flag is cleared only when menu option 1 or 2 is chosen, so it
            // must be reset before another death can replay this setup.
            if (bPlayerDeadSongAndDanceStarted == false)
            {
                bPlayerDeadSongAndDanceStarted = true;
                dmAudio.StopMusic();

                if (bPlayerRetiredToTavern == true || bPlayerRetiredToTeach == true || bPlayerRetiredToAdventure == true)
                {
                    dmAudio.PlayFX("retire");
                }
                else
                {
                    dmAudio.PlayTrack(TrackListing.player_died);
                }


                // The hero is hidden from the world drawing, and its sprite is drawn in screen
                // space by this method instead.
                dungeonMans.bDontDrawMe = true;

                // The hero's screen position is taken once, then shifted by its vertical offset
                // and by any sprite height above 64 pixels, so the sprite's bottom lines up with
                // where it stood.
                playerSpriteInPixelSpace = theRenderer.GetScreenSpaceFromWorldLocation(dungeonMans);

                playerSpriteInPixelSpace.Y += dungeonMans.iVerticalOffsetFromBottomOfSprite;
                playerSpriteInPixelSpace.Y -= dungeonMans.sprite.Height - 64;


                // The distance to the target is divided by 3 because movement runs only between
                // timer 2 and 5, which is three seconds of per-second steps. For example, a
                // distance of (300, -90) becomes (100, -30) per second, and after three seconds
                // the full distance is covered.
                vDeadCharacterMoveDirection = deadCharacterTargetPosition - playerSpriteInPixelSpace;
                vDeadCharacterMoveDirection /= (3);

                bHideGameUI = true;
                theRenderer.ui_iMainGameMenuSelectedBox = 0;
            }

            //fade out the dungeon
            float percInto = (float)dSongAndDanceTimer / 5f;
            // The dungeon fades over five seconds: at 2.5 seconds the first argument is 0.5, and
            // from 5 seconds on it stays 0.
            if (percInto > 1f)
                percInto = 1f;

            theRenderer.DrawMainMenu_FadedScreen((1f - percInto), 1f);

            // From 5 seconds the title fades in over two seconds: alpha 0.5 at 6 seconds and fully
            // opaque from 7 seconds.
            if (dSongAndDanceTimer >= 5)
            {
                percInto = (float)(dSongAndDanceTimer - 5f) * .5f;
                percInto = MathHelper.Clamp(percInto, 0, 1.0f);
                Color colorRegret = new Color(percInto, percInto, percInto, percInto);
                theRenderer.DrawSpriteToScreenCoordinates(deadTitleSprite, (int)deadSpritePosition.X, (int)deadSpritePosition.Y, deadTitleSprite.Width, deadTitleSprite.Height, false, colorRegret);
            }

            //draw the player walk off the screen
            if (!dmGazetteer.bIronmansMode && !annihilatedByUnkillableMonster)
            {
                // The hero's opacity uses the same five-second ramp as the dungeon fade. Retired
                // heroes keep percInto at 0, so they stay fully visible and the second draw below
                // is invisible.
                percInto = (float)(dSongAndDanceTimer / 5f);
                if (percInto > 1f)
                    percInto = 1f;

                if (bPlayerRetiredToTavern == true || bPlayerRetiredToTeach == true || bPlayerRetiredToAdventure == true)
                {
                    percInto = 0;
                }

                float opacity = 1f - percInto;

                Color greyFade = new Color(opacity, opacity, opacity, opacity);

                // The sprite is drawn twice with complementary opacity, the second time with xLoc
                // moved forward by three sprite widths, so the two draws cross-fade as the timer
                // runs.
                theRenderer.DrawSpriteToScreenCoordinates(dungeonMans.sprite, (int)playerSpriteInPixelSpace.X, (int)playerSpriteInPixelSpace.Y, dungeonMans.sprite.Width, dungeonMans.sprite.Height, true, greyFade);

                int playerWidth = dungeonMans.sprite.Width;

                opacity = 1f - opacity;
                greyFade = new Color(opacity, opacity, opacity, opacity);

                dungeonMans.sprite.xLoc += playerWidth * 3;
                theRenderer.DrawSpriteToScreenCoordinates(dungeonMans.sprite, (int)playerSpriteInPixelSpace.X, (int)playerSpriteInPixelSpace.Y, dungeonMans.sprite.Width, dungeonMans.sprite.Height, true, greyFade);

                //reset the sprite to move elsewhere or die again and cause this to always happen.
                dungeonMans.sprite.xLoc -= playerWidth * 3;

                // From 2 to 5 seconds the position advances by the per-second direction times this
                // frame's delta time. At 5 seconds and beyond it snaps to the target, so
                // frame-time rounding cannot leave the sprite short of it.
                if (dSongAndDanceTimer >= 2 && dSongAndDanceTimer <= 5)
                {
                    playerSpriteInPixelSpace += vDeadCharacterMoveDirection * (float)RenderUpdateFrameDeltaTime;
                }
                else if (dSongAndDanceTimer >= 5)
                {
                    playerSpriteInPixelSpace = deadCharacterTargetPosition;
                }
            }

            // The epitaph sits at 80 percent of the title's height, centered on the window, and
            // fades in from 6 to 8 seconds.
            Vector2 vEpitaphPos = deadSpritePosition;
            vEpitaphPos.Y += deadTitleSprite.Height * .80f;
            vEpitaphPos.X = theRenderer.fWindowXSize / 2f;
            percInto = (float)(dSongAndDanceTimer - 6f) * .5f;
            percInto = MathHelper.Clamp(percInto, 0, 1.0f);

            Color colorTextFade = new Color(percInto, percInto, percInto, percInto);

            theRenderer.SetActiveFont(theRenderer.fontNyala24);
            theRenderer.currentLineDrawColor = colorTextFade;
            // The converted text is written back into strEpitaph, so every later frame converts
            // the already converted string again.
            strEpitaph = dmUtilities.ConvertStringMarkupToWords(strEpitaph, dungeonMans);
            theRenderer.DrawStringCenteredMultiLine(strEpitaph, vEpitaphPos, colorTextFade, -1, theRenderer.fWindowXSize * .75f);

            //print final XP total
            int finalXP = 0;
            // With no hero, the XP shown defaults to 0.
            if (dungeonMans != null)
            {
                finalXP = dungeonMans.iCurrentXP;
            }

            theRenderer.SetActiveFont(theRenderer.fontNyala30);
            theRenderer.DrawStringCentered("Final XP Total: " + finalXP.ToString(), new Vector2(theRenderer.fWindowXSize / 2, 64), colorTextFade);

            // The rank line is drawn only when the unleashed rank is above zero, 30 pixels below
            // the XP line.
            if (dungeonMans.GetUnleashedRank() > 0)
            {
                theRenderer.DrawStringCentered("Final Glorious Rank: ^U" + dungeonMans.GetUnleashedRank().ToString(), new Vector2(theRenderer.fWindowXSize / 2, 64 + 30), colorTextFade);
            }

            theRenderer.SetActiveFont(theRenderer.fontNyala24);

            // The end menu becomes active after 8 seconds. It has three entries, indexed 0 to 2,
            // and it neither reads input nor draws while feedback mode or the death log is open.
            if (dSongAndDanceTimer > 8)
            {
                int clampValueMin = 0;
                int clampValueMax = 2;

                if (bSendFeedbackMode == false && bDrawDeathLog == false)
                {
                    if (theInput.ExecutedActions.Contains(ActionButton.Up))
                    {
                        theRenderer.ui_iMainGameMenuSelectedBox--;
                    }
                    else if (theInput.ExecutedActions.Contains(ActionButton.Down))
                    {
                        theRenderer.ui_iMainGameMenuSelectedBox++;
                    }

                    if (theRenderer.ui_iMainGameMenuSelectedBox < clampValueMin)
                    {
                        theRenderer.ui_iMainGameMenuSelectedBox = clampValueMin;
                    }

                    // Up and Down move the index and the index is clamped to 0 to 2. Because of
                    // the else, Select or Enter is read only on a frame where the index was not
                    // clamped down from above 2.
                    if (theRenderer.ui_iMainGameMenuSelectedBox > clampValueMax)
                    {
                        theRenderer.ui_iMainGameMenuSelectedBox = clampValueMax;
                    }
                    else if (theInput.ExecutedActions.Contains(ActionButton.Select) || (theInput.ExecutedActions.Contains(ActionButton.Enter)))
                    {
                        theRenderer.ui_bEndGameFeedback = true;
                        // Option 0 opens the death log and leaves the death sequence running
                        // behind it, so returning from the log shows this menu again.
                        if (theRenderer.ui_iMainGameMenuSelectedBox == 0)
                        {
                            bDrawDeathLog = true;
                        }

                        // Option 1 leaves the sequence for the feedback window, starting at page 1
                        // with empty input, and resets the started and retirement flags so a later
                        // death runs its setup again.
                        if (theRenderer.ui_iMainGameMenuSelectedBox == 1)
                        {
                            mainMenu.strCurrentInputText = "";
                            theRenderer.ui_iFeedbackWindowPage = 1;
                            bSongAndDanceMode = false;
                            bSendFeedbackMode = true;
                            bPlayerDeadSongAndDanceStarted = false;
                            bPlayerRetiredToTavern = false;
                            bPlayerRetiredToTeach = false;
                            bPlayerRetiredToAdventure = false;
                        }
                        else if (theRenderer.ui_iMainGameMenuSelectedBox == 2)  //insert title screen 
                        {
                            bShowMainMenu = true;
                            bSongAndDanceMode = false;
                            bPlayerDeadSongAndDanceStarted = false;
                            bPlayerRetiredToTavern = false;
                            bPlayerRetiredToTeach = false;
                            bPlayerRetiredToAdventure = false;
                            bHideGameUI = false;
                            SendFeedbackMessage(true);
                        }
                    }

                    // The menu is anchored 150 pixels above the bottom of the window, at the same
                    // centered x as the epitaph.
                    vEpitaphPos.Y = theRenderer.fWindowYSize - 150;
                    theRenderer.Dialog_GameOver(vEpitaphPos, (int)vEpitaphPos.X + deadTitleSprite.Width);
                }
            }

            theRenderer.EndSpriteBatch();
        }

        private void SongAndDance_NewDungeon()
        {
            // After 12 seconds the title card ends: a queued follow-up sequence starts next,
            // otherwise control passes to the hero. The queue is cleared after starting it so the
            // follow-up is not started again.
            if (dSongAndDanceTimer > 12)
            {
                theInput.ClearQueuedMovement();
                bSongAndDanceMode = false;
                if (nextQueuedSongAndDance != SongAndDanceType.none)
                {
                    StartSongAndDance(nextQueuedSongAndDance);
                    nextQueuedSongAndDance = SongAndDanceType.none;
                }
                else
                {
                    gamePhase = GameTurnPhase.WaitForHeroAction;
                }
            }
            else if (theCurrentLevel != null)
            {
                theRenderer.BeginSpriteBatch();
                dmDungeonData ddd = theCurrentLevel.GetAreaDungeonData();

                // The title fades in over 2 seconds and holds. From 8 seconds it fades out and
                // reaches 0 at 10 seconds (0.5 at 9 seconds), going negative after that.
                float fPerc = Math.Min((float)dSongAndDanceTimer * 0.5f, 1f);
                if (dSongAndDanceTimer > 8)
                {
                    fPerc = (10f - (float)dSongAndDanceTimer) * 0.5f;
                }

                Color colorForDungeonTitle = new Color(fPerc, fPerc, fPerc, fPerc);

                string dungeonName = theCurrentLevel.levelName;

                theRenderer.SetActiveFont(theRenderer.fontNyala48);
                Vector2 measuredSize = theRenderer.MeasureString(dungeonName);
                float targetX = theRenderer.fWindowXSize * .5f - measuredSize.X * .5f;
                // The name slides in from the right edge to its centered x over 1.5 seconds. With
                // a window 1280 wide and targetX 500, at 0.75 seconds xPos is 1280 - 780 * 0.5 =
                // 890.
                float percInto = (float)dSongAndDanceTimer / 1.5f;
                if (percInto > 1)
                    percInto = 1;

                // Between 2.5 and 7.5 seconds the title rises 150 pixels from just above
                // mid-screen. The underline, 48 pixels below it, grows with the same 1.5 second
                // ramp as the slide.
                float percIntoHbar = ((float)dSongAndDanceTimer - 2.5f) / 5f;
                percIntoHbar = Math.Max(0f, percIntoHbar);
                percIntoHbar = Math.Min(1f, percIntoHbar);
                
                float xPos = theRenderer.fWindowXSize - (theRenderer.fWindowXSize - targetX) * percInto;
                float yPos = theRenderer.fWindowYSize * .5f - 48 * .5f - 150 * percIntoHbar;
                Vector2 pos = new Vector2(xPos, yPos);
                theRenderer.DrawString(dungeonName, pos, colorForDungeonTitle);
                theRenderer.DrawLine(180, (int)(yPos + 48), (int)((theRenderer.fWindowXSize - 180) * percInto), (int)(yPos + 48), 2, colorForDungeonTitle);
                  

                bool isHeroKillTower = false;
                string writtenOut = "";



                // theCurrentLevel must be a dmDungeonLevel here; otherwise the as-cast gives null
                // and reading myGDE throws. A level with no gazetteer entry gets a generic line.
                GazetteerDungeonEntry matchingGDE = (theCurrentLevel as dmDungeonLevel).myGDE;
                int defeatedCount = matchingGDE == null ? 0 : matchingGDE.NumDefeatedDungeonmens();

                if (matchingGDE == null)
                {
                    writtenOut = "Take to the field and crush your foes!";
                }
                else if (matchingGDE.dungeonArchetype == "tower_dungeon_data" && defeatedCount > 0)
                {
                    writtenOut = dungeonName + " looms tall, an grim monument to the defeat of ^3" + matchingGDE.GetDefeatedDungeonmansByIdx(0);
                    if (defeatedCount > 1)
                    {
                        for (int i = 1; i < defeatedCount; i++)
                        {
                            if (i == defeatedCount - 1)
                            {
                                writtenOut += " and";
                            }
                            else
                            {
                                writtenOut += ",";
                            }
                            writtenOut += " " + matchingGDE.GetDefeatedDungeonmansByIdx(i);
                        }
                    }
                    writtenOut += "^7. Does " + dungeonMans.Name + " have the stremf to bring justice to ^1" + (matchingGDE.strNameOfDungeonBoss) + "^7?";
                }
                else if (matchingGDE.dungeonArchetype == "space_lair")
                {
                    
                }
                else if (!String.IsNullOrEmpty(matchingGDE.strArchetypeOfDungeonBoss) && !matchingGDE.bBossDefeated)
                {
                    //And so Mr. Wrecks descends into the Swimpool of Death. Here is the lair of Barracuda Betty. It falls on Mr. Wrecks to defeat Barracuda Betty and avenge those who have gone before.
                    writtenOut = "And so " + dungeonMans.Name + " descends into " + dungeonName + ". ";

                    // In a boss lair with defeated heroes, each hero gets a title from the
                    // boss_titles_for_hero_kills table, looked up by that hero's index with the
                    // hero's name substituted, and ", and " goes before the last one. With no
                    // defeated heroes only the opening sentence is shown.
                    if (defeatedCount > 0)
                    {
                        String[] strReplaceArray = new String[1];

                        writtenOut += "Here is the lair of ^3" + matchingGDE.strNameOfDungeonBoss + "^7";
                        for (int i = 0; i < defeatedCount; i++)
                        {
                            strReplaceArray[0] = matchingGDE.GetDefeatedDungeonmansByIdx(i);
                            string str1 = ", ";
                            if (i == defeatedCount - 1)
                            {
                                str1 = ", and ";
                            }

                            writtenOut += str1 + dmUtilities.GetTableEntry("boss_titles_for_hero_kills", i, strReplaceArray);
                        }

                        writtenOut += ". It falls on ^5" + dungeonMans.Name + "^7 to defeat ^3" + matchingGDE.strNameOfDungeonBoss + "^7 and avenge those who have gone before.";
                    }
                }
                else
                {
                    //pick a new combat / non combat tidbit
                    if (matchingGDE.id == 30000)
                    {
                        matchingGDE.strEntryFlavorText = "In the jagged wilds of the Badlands, hardened bandits have forged an uneasy alliance with wild Mountain Scrobolds, creating a fortress in which to hoard ill gained wealth and serve as headquarters for an army of dark conquest.";
                    }
                    else if (matchingGDE.id > 30000 && matchingGDE.id < 39999)
                    {
                        matchingGDE.strEntryFlavorText = "";
                        isHeroKillTower = true;
                    }
                    else if (matchingGDE.id == 10001)
                    {
                        matchingGDE.strEntryFlavorText = "Strange lights twist and dance across impossibly purple angles. Sound echoes and swallows itself all the same. So close to the end, but still very far away. Remember: Careful, Cautious, On guard.";
                    }
                    else if (matchingGDE.id > 20000 && matchingGDE.id < 29999)
                    {
                        matchingGDE.strEntryFlavorText = "";
                        isHeroKillTower = true;
                    }
                    else if (matchingGDE.dungeonArchetype == "scrobold_warren")
                    {
                        matchingGDE.strEntryFlavorText = "Foolish red creatures, setting up their squalid home not a stone's throw from the Dungeonmans Academy. It is as if they want to be crushed! " + dungeonMans.Name + " keeps a watchful eye: careful, cautious, on guard.";
                    }

                    // Flavor text is rolled from the level's table only while the entry's stored
                    // text is empty. Because the result is saved on the entry, the same text is
                    // shown on every later visit. With no table, a fixed fallback line is used and
                    // nothing is stored.
                    if (!isHeroKillTower && String.IsNullOrEmpty(matchingGDE.strEntryFlavorText))
                    {
                        dmTable levelDescriptionTable = dmUtilities.GetTableIfExists(ddd.strEntryFlavorTextTable);
                        if (levelDescriptionTable != null)
                        {
                            string[] strReplaceArray = { dungeonMans.Name };
                            matchingGDE.strEntryFlavorText = levelDescriptionTable.RollOnTable(0, strReplaceArray);
                        }
                        else
                        {
                            writtenOut = "The Academy is counting on you, Dungeonmans!";
                        }
                    }

                    // Stored flavor text replaces whatever was built above. For flagged ids
                    // writtenOut becomes empty, which also keeps it out of the log.
                    if (!String.IsNullOrEmpty(matchingGDE.strEntryFlavorText) || isHeroKillTower)
                    {
                        writtenOut = matchingGDE.strEntryFlavorText;
                    }
                }



                // The description fades in from 3.5 to 5.5 seconds. From 8 seconds it follows (12
                // - t) / 3, which gives 1.33 just after 8, 0.5 at 10.5 and 0 at 12.
                fPerc = Math.Min((float)(dSongAndDanceTimer - 3.5) * 0.5f, 1f);
                fPerc = Math.Max(0, fPerc);
                if (dSongAndDanceTimer > 8)
                {
                    fPerc = (12f - (float)dSongAndDanceTimer) / 3f;
                }
                if (dSongAndDanceTimer > 3.5 && !isHeroKillTower)
                {
                    colorForDungeonTitle = new Color(fPerc, fPerc, fPerc, fPerc);

                    theRenderer.SetActiveFont(theRenderer.fontNyala24);
                    theRenderer.currentLineDrawColor = colorForDungeonTitle;
                    // The text starts at 0.234375 of the window width and wraps at 0.78125 of it,
                    // which is x 300 and a width of 1000 on a window 1280 wide.
                    theRenderer.DrawWordWrappedString(writtenOut, new Vector2(theRenderer.fWindowXSize * 0.234375f, (int)yPos + 96), (int)(theRenderer.fWindowXSize * 0.78125f), false);
                    String strTempLastPrinted = dungeonName + ": " + writtenOut;
                    // This code runs on every frame, so the comparison with
                    // strLastPrintedTextInLog is what keeps the same line from being logged each
                    // frame. It relies on that field holding the last logged text.
                    if (!string.IsNullOrEmpty(writtenOut) && strLastPrintedTextInLog != strTempLastPrinted)
                    {
                        AddStringToLog(strTempLastPrinted, dungeonMans);
                    }
                }

                theRenderer.SetActiveFont(theRenderer.fontNyala18);
                theRenderer.EndSpriteBatch();
            }


        }

        public void HandleDialogBoxInput()
        {
            // While the dialog delay is positive all input is ignored, so a key held down when the
            // dialog opened cannot answer it.
            if (fDialogDelay > 0)
            {
                return;
            }
            // When the hero is asked to rest, the rest action also picks response 0. This is a
            // separate if from the letter keys, so pressing both on one frame processes response 0
            // twice.
            if (theInput.ExecutedActions.Contains(ActionButton.RestUntilHealed) && dungeonMans.dialogReason == HeroDialogReason.HERODR_AskForRest)
            {
                currentDialogBox.ProcessDialogResponse(0, this);
            }
            // The letter actions map straight to response indexes 0 to 4, and only the first one
            // found on this frame is used.
            if (theInput.ExecutedActions.Contains(ActionButton.DialogA))
            {
                currentDialogBox.ProcessDialogResponse(0, this);
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.DialogB))
            {
                currentDialogBox.ProcessDialogResponse(1, this);
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.DialogC))
            {
                currentDialogBox.ProcessDialogResponse(2, this);
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.DialogD))
            {
                currentDialogBox.ProcessDialogResponse(3, this);
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.DialogE))
            {
                currentDialogBox.ProcessDialogResponse(4, this);
            }


            // Up and Down only move the highlighted index here, with no clamping. Select then
            // submits whichever index is highlighted.
            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                theRenderer.ui_iSelectedDialogResponseIndex--;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                theRenderer.ui_iSelectedDialogResponseIndex++;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                currentDialogBox.ProcessDialogResponse(theRenderer.ui_iSelectedDialogResponseIndex, this);
            }


        }

        /// <summary>
        /// Each SpawnDialog overload stops the world update, clears dialog select boxes, and
        /// empties executed actions so that the action that opened the dialog is not read as an
        /// answer. It also sets a half-second stick delay.
        /// </summary>
        public void SpawnDialog(ui_genericHowMany newBox)
        {
            dmAudio.PlayUIFX("open_dialog");
            genericHowManyDialog = newBox;
            bGenericHowManyMode = true;
            bUpdateWorldThisTick = false;
            theUIFrames.ClearDialogSelectBoxes();
            theInput.ExecutedActions.Clear();
            theInput.stickMovementDelayTimer = .5;
        }


        /// <summary>
        /// The delay is written through dmUtilities.theGame, and HandleDialogBoxInput checks it
        /// before reading any input. Any naming dialog is dropped because the two share
        /// bDialogBoxMode.
        /// </summary>
        public void SpawnDialog(dmDialogBox newBox, float fDelay = 0)
        {
            dmAudio.PlayUIFX("open_dialog");
            currentDialogBox = newBox;
            currentDialogBox.CleanUpResponses();
            namingDialogBox = null;
            bDialogBoxMode = true;
            bUpdateWorldThisTick = false;
            dmUtilities.theGame.fDialogDelay = fDelay;
            theUIFrames.ClearDialogSelectBoxes();
            theInput.ExecutedActions.Clear();
            theInput.stickMovementDelayTimer = .5;
        }
        /// <summary>
        /// The naming dialog clears currentDialogBox, so only one of the two dialog kinds is held
        /// at a time under bDialogBoxMode.
        /// </summary>
        public void SpawnDialog(ui_naming_dialog newBox)
        {
            dmAudio.PlayUIFX("open_dialog");
            namingDialogBox = newBox;
            currentDialogBox = null;
            bDialogBoxMode = true;
            bUpdateWorldThisTick = false;
            theUIFrames.ClearDialogSelectBoxes();
            theInput.ExecutedActions.Clear();
            theInput.stickMovementDelayTimer = .5;
        }

        public bool LoadGazetteerData()
        {
            // The gazetteer is cleared before every read so that a failed or partial load does not
            // mix with earlier data.
            dmGazetteer.ClearGazetteer(this); //must clear first!!

            // The primary path lowercases only the file name, not the world folder. For a world
            // named Oakvale it ends in worlds/Oakvale/oakvale_gazetteer.xml, using the platform
            // separator from wgUtilities.
            string _strSaveDirectory = dmUtilities.GetSaveDirectory(iSaveSlot);
            _strSaveDirectory += "worlds" + wgUtilities.strFileLocationSeperator + strActiveWorldName + wgUtilities.strFileLocationSeperator;
            _strSaveDirectory += (strActiveWorldName + "_gazetteer.xml").ToLowerInvariant();
            bool bSuccess = false;
            
            try
            {
                bSuccess = LoadGazetteerData_Internal(_strSaveDirectory);
            }
            catch (Exception)
            {
                //try the backup
                try
                {
                    // If the primary file throws, the .bak beside it is tried. If that also
                    // throws, the exception is rethrown and none of the later fallbacks run.
                    _strSaveDirectory = _strSaveDirectory.Replace(".xml", ".bak");
                    bSuccess = LoadGazetteerData_Internal(_strSaveDirectory);
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1);
                    throw;
                }
            }
            // A load that returns false without throwing tries a path with a space before
            // _gazetteer.xml and no lowercasing. Any exception there is swallowed.
            if (!bSuccess)
            {
                Debugger.Log((int)boLogChannel.WARNING, "Save/Load", "Coudn't load gazetter data '" + _strSaveDirectory + "' trying for Space Repair TM");
                _strSaveDirectory = dmUtilities.GetSaveDirectory(iSaveSlot);
                _strSaveDirectory += "worlds" + wgUtilities.strFileLocationSeperator + strActiveWorldName + wgUtilities.strFileLocationSeperator;
                _strSaveDirectory += strActiveWorldName + " _gazetteer.xml";
                try
                {
                    bSuccess = LoadGazetteerData_Internal(_strSaveDirectory);
                }      
                catch (Exception) {}
            }
            // The last attempt rebuilds the primary path, clears the gazetteer again and loads its
            // .bak. If that fails the method returns false instead of throwing.
            if (!bSuccess)
            {
                _strSaveDirectory = dmUtilities.GetSaveDirectory(iSaveSlot);
                _strSaveDirectory += "worlds" + wgUtilities.strFileLocationSeperator + strActiveWorldName + wgUtilities.strFileLocationSeperator;
                _strSaveDirectory += (strActiveWorldName + "_gazetteer.xml").ToLowerInvariant();
                dmGazetteer.ClearGazetteer(this);
                _strSaveDirectory = _strSaveDirectory.Replace(".xml", ".bak");
                try
                {

                    bSuccess = LoadGazetteerData_Internal(_strSaveDirectory);
                }
                catch
                {
                    
                }
                if (!bSuccess)
                {
                    Debugger.Log((int)boLogChannel.WARNING, "Save/Load", "Coudn't load gazetter data for '"+ strActiveWorldName+"' in slot " + iSaveSlot);
                    return false;
                }
            } else
            {
                // A backup is made only when one of the first two stages succeeds, using whichever
                // path last loaded, which can be the .bak or the space-named path. Success in the
                // last stage makes no backup.
                TrySaveBackupFile(_strSaveDirectory,".xml");
            }

            return true;            
        }
    }
}
