/*
 * Runs the game's scripted sequences one frame at a time. Each SongAndDance_ method is called over
 * and over while its sequence is active. Most use a started flag to do their setup on the first
 * call, then read dSongAndDanceTimer to decide when to stop. Most pause the turn loop with
 * PauseGamePhase, and several hand it back with RecoverAP on exit. Each exit clears the sequence's
 * own state and then calls FinishSongAndDance, which leaves the mode and starts any queued
 * sequence. The two counter sequences share BeginCounterPairSwell and UpdateCounterPairSwell,
 * which pulse actor sizes from a saved base.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    // Scripted sequences run by UpdateSongAndDance; dSongAndDanceTimer counts seconds.
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Set on the first frame of the highlight sequence so the floating names spawn once, and
        /// cleared when it ends so the next run starts over.
        /// </summary>
        private bool bHighlightSongAndDanceStarted = false;

        // A level-up or death held back while a sequence ran starts next.
        private void FinishSongAndDance()
        {
            // Cleared before the queued sequence is started, so that start happens after this
            // sequence has fully ended.
            bSongAndDanceMode = false;
            if (nextQueuedSongAndDance != SongAndDanceType.none)
            {
                SongAndDanceType queued = nextQueuedSongAndDance;
                // The slot is emptied before the call, so a sequence started here does not find
                // itself still queued when it finishes.
                nextQueuedSongAndDance = SongAndDanceType.none;
                StartSongAndDance(queued);
            }
        }

        /// <summary>
        /// Scrolls the credits table up over a dimmed background, from the title menu's credits
        /// screen or at the end of a game. A line is spawned every 0.6 seconds and each moves up at
        /// 60 pixels per second. The roll ends once every line has been spawned and all have left
        /// the top of the screen.
        /// </summary>
        private void SongAndDance_EndingSequence()
        {
            // Leaving the title menu's credits screen stops them, so they don't carry into the next game.
            if (bShowMainMenu && mainMenu.eMainMenuState != dmMainMenuInterface.MainMenuState.MMS_Credits)
            {
                bEndingSequenceStarted = false;
                creditObjects = null;
                FinishSongAndDance();
                return;
            }

            dmTable creditsTable = dmUtilities.GetTableIfExists("credits");
            // With no credits table the array is empty, so no line spawns and the roll ends on its
            // first frame.
            string[] creditLines = creditsTable != null ? creditsTable.GetAllEntriesAsArray() : new string[0];

            if (!bEndingSequenceStarted)
            {
                bEndingSequenceStarted = true;
                creditObjects = new List<CreditScrollObject>();
                sad_credits_background = theRenderer.GetSpriteByName("academy_background");
                sad_credits_min = (bShowMainMenu && creditLines.Length > sad_start_marker_only_credits) ? sad_start_marker_only_credits : 0;
                sad_credits_idx = sad_credits_min;
                sad_fTickToNextCredit = 0f;
                if (!bShowMainMenu)
                {
                    // In a game, the turn loop stays paused for the whole roll.
                    gamePhase = GameTurnPhase.PauseGamePhase;
                }
            }

            float fDelta = (float)GameUpdateFrameDeltaTime;

            // The next line enters at the bottom edge each time the tick runs out.
            sad_fTickToNextCredit -= fDelta;
            // Resetting to 0.6 allows at most one new line per frame. Once the lines run out, the
            // tick keeps counting down but nothing is added.
            if (sad_fTickToNextCredit <= 0f && sad_credits_idx < creditLines.Length)
            {
                sad_fTickToNextCredit = 0.6f;
                CreditScrollObject credit = new CreditScrollObject();
                credit.strText = creditLines[sad_credits_idx];
                // The first line of each block is a heading, written in the large face.
                credit.font = (sad_credits_idx == sad_credits_min || creditLines[sad_credits_idx - 1].Length == 0) ? theRenderer.fontNyala30 : theRenderer.fontNyala24;
                // Lines start centred across the window, at its bottom edge.
                credit.vScreenPos = new Vector2(theRenderer.fWindowXSize / 2f, theRenderer.fWindowYSize);
                // Example: in a 720 pixel high window, a line needs (720 + 64) / 60, about 13
                // seconds, to reach the removal cutoff.
                credit.vMoveSpeed = new Vector2(0f, -60f);
                creditObjects.Add(credit);
                sad_credits_idx++;
            }

            theRenderer.BeginSpriteBatch();
            theRenderer.DrawSpriteToScreenCoordinates(sad_credits_background, 0, 0, (int)theRenderer.fWindowXSize, (int)theRenderer.fWindowYSize, false, new Color(64, 64, 64, 255));
            foreach (CreditScrollObject credit in creditObjects)
            {
                // Positions advance inside the draw loop, so each line moves and is drawn in the
                // same pass with this frame's delta.
                credit.vScreenPos += credit.vMoveSpeed * fDelta;
                theRenderer.SetActiveFont(credit.font);
                // Blank lines still take a slot and scroll, so they space the blocks apart, but
                // nothing is drawn for them.
                if (!string.IsNullOrEmpty(credit.strText))
                {
                    theRenderer.DrawStringCentered(credit.strText, credit.vScreenPos, Color.White);
                }
            }
            // Puts back the small face, since the loop leaves the last credit's font active.
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            theRenderer.EndSpriteBatch();

            // Lines are dropped after drawing, once they are 64 pixels above the top edge.
            creditObjects.RemoveAll(c => c.vScreenPos.Y < -64f);

            if (sad_credits_idx >= creditLines.Length && creditObjects.Count == 0)
            {
                bEndingSequenceStarted = false;
                creditObjects = null;
                if (bShowMainMenu)
                {
                    mainMenu.eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_MainTitle;
                }
                else
                {
                    // The credits took the place of the fade-up after the final map change.
                    if (dungeonMans != null)
                    {
                        dungeonMans.bRollCreditsNow = false;
                    }
                    // After the credits, the game comes back through a two second fade-up with the
                    // resume_game fade event.
                    StartFadeUpFromBlack(2.0f, true);
                    eventOnFade = FadeEvents.resume_game;
                }
                FinishSongAndDance();
            }
        }

        /// <summary>
        /// On the first frame this interrupts every creature's turn, shakes the tiles, plays the
        /// crash and logs it. It then holds the game paused for two seconds.
        /// </summary>
        private void SongAndDance_CastleGateDown()
        {
            if (!bCastleGateDownSongAndDanceStarted)
            {
                bCastleGateDownSongAndDanceStarted = true;
                InterruptAndEndAllCreaturesTurn();
                gamePhase = GameTurnPhase.PauseGamePhase;
                fTileShake = 1500f;
                dmAudio.PlayFX("meteor_drop");
                AddStringToLog("^3The castle gate comes crashing down!^7");
            }

            // Movement queued during the pause is thrown away every frame, so it is not acted on
            // when play resumes.
            theInput.ClearQueuedMovement();

            if (dSongAndDanceTimer > 2.0)
            {
                bCastleGateDownSongAndDanceStarted = false;
                gamePhase = GameTurnPhase.RecoverAP;
                FinishSongAndDance();
            }
        }

        /// <summary>
        /// The end check comes before the setup, so if the timer is already past 2.0 on the first
        /// call, the names are never spawned.
        /// </summary>
        private void SongAndDance_HighlightCharacters()
        {
            if (dSongAndDanceTimer > 2.0)
            {
                bHighlightSongAndDanceStarted = false;
                gamePhase = GameTurnPhase.RecoverAP;
                FinishSongAndDance();
                return;
            }
            if (!bHighlightSongAndDanceStarted)
            {
                bHighlightSongAndDanceStarted = true;
                gamePhase = GameTurnPhase.PauseGamePhase;
                CreateFloatingText(dungeonMans.Name, false, Color.Gold, (Vector2)dungeonMans.Location, 2.0, 32);
                dmPetBird pet = dungeonMans.GetActivePet();
                if (pet != null)
                {
                    CreateFloatingText(pet.Name, false, Color.Gold, (Vector2)pet.Location, 2.0, 32);
                }
            }
        }

        private void SongAndDance_BlueLightExplosion()
        {
            // The rays fan out from half a tile right of the hero's location.
            Vector2 vOrigin = new Vector2(dungeonMans.Location.X + 0.5f, dungeonMans.Location.Y);

            if (!bBlueLightSongAndDanceStarted)
            {
                bBlueLightSongAndDanceStarted = true;
                blueBeams = new List<dmVertex_QuadBeam>();
                gamePhase = GameTurnPhase.PauseGamePhase;
                dmAudio.PlayFX("cosmic_upgrade");
            }

            // A new ray joins every tenth of a second for the first two seconds.
            if (dSongAndDanceTimer < 2.0 && blueBeams.Count < (int)(dSongAndDanceTimer * 10) + 1)
            {
                // Example: at timer 0.35 the target count is (int)3.5 + 1 = 4. A ray is added only
                // if fewer exist, and at most one per frame, so at low frame rates the count
                // trails the target.
                dmVertex_QuadBeam beam = GenerateRandomBossDeathBeam(vOrigin);
                beam.beamColor = new Color(64, 128, 255, 255);
                // Each ray turns at 0.05 radians per second, one way or the other with even odds.
                beam.fRotRadsPerSecond = 0.05f * (dmUtilities.RandomDouble() > 0.5 ? 1 : -1);
                blueBeams.Add(beam);
            }

            // Ray spawning stops at two seconds, and the existing rays stay for one more second
            // before the list is dropped.
            if (dSongAndDanceTimer > 3.0)
            {
                bBlueLightSongAndDanceStarted = false;
                blueBeams = null;
                gamePhase = GameTurnPhase.RecoverAP;
                FinishSongAndDance();
            }
        }

        private void SongAndDance_CounterAttack()
        {
            if (!bCounterSongAndDanceStarted)
            {
                bCounterSongAndDanceStarted = true;
                BeginCounterPairSwell();
                if (sad_counter_Attacker != null)
                {
                    CreateFloatingText("Counter!", true, Color.Orange, (Vector2)sad_counter_Attacker.Location, 1.0, 48);
                }
            }

            // Only the attacker swells: up to 0.33 at the midpoint of 0.75 seconds.
            if (UpdateCounterPairSwell(0.75, 0.33f, false))
            {
                bCounterSongAndDanceStarted = false;
                FinishSongAndDance();
            }
        }

        private void SongAndDance_RefreshmentsCounter()
        {
            if (!bRefreshmentsSongAndDanceStarted)
            {
                bRefreshmentsSongAndDanceStarted = true;
                BeginCounterPairSwell();
                if (sad_counter_Attacker != null)
                {
                    CreateFloatingText("Refreshments!", false, Color.LightGreen, (Vector2)sad_counter_Attacker.Location, 1.0, 48);
                }
            }

            // Over one second with a peak of 0.25, and the defender swells along with the
            // attacker.
            if (UpdateCounterPairSwell(1.0, 0.25f, true))
            {
                bRefreshmentsSongAndDanceStarted = false;
                FinishSongAndDance();
            }
        }

        /// <summary>
        /// Each actor's draw scale when the swell began. Every frame sets the scale from this base,
        /// so the swell does not build up, and the last frame puts the base back exactly.
        /// </summary>
        private float sad_counter_fAttackerScale;
        private float sad_counter_fDefenderScale;

        private void BeginCounterPairSwell()
        {
            // A missing actor gets a base of 0, which is never applied because the update skips
            // null actors.
            sad_counter_fAttackerScale = sad_counter_Attacker != null ? sad_counter_Attacker.fActorDrawScale : 0f;
            sad_counter_fDefenderScale = sad_counter_Defender != null ? sad_counter_Defender.fActorDrawScale : 0f;
        }

        /// <summary>
        /// Returns true on the frame the sequence should end. Example with 0.75 and 0.33: at timer
        /// 0.375, sin(0.5π) = 1, so the scale is base + 0.33. Past 0.75, bDone sets the extra to 0
        /// and the base is restored.
        /// </summary>
        private bool UpdateCounterPairSwell(double dDuration, float fSwell, bool bBoth)
        {
            // A missing attacker ends the swell at once, even when bBoth is set.
            bool bDone = dSongAndDanceTimer > dDuration || sad_counter_Attacker == null;
            float fExtra = bDone ? 0f : (float)Math.Sin(dSongAndDanceTimer / dDuration * Math.PI) * fSwell;
            if (sad_counter_Attacker != null)
            {
                sad_counter_Attacker.fActorDrawScale = sad_counter_fAttackerScale + fExtra;
            }
            if (bBoth && sad_counter_Defender != null)
            {
                sad_counter_Defender.fActorDrawScale = sad_counter_fDefenderScale + fExtra;
            }
            if (bDone)
            {
                // Both references are cleared so no later frame touches these actors.
                sad_counter_Attacker = null;
                sad_counter_Defender = null;
            }
            return bDone;
        }

        /// <summary>
        /// The absorbing actor and the duration come from script variables stored on the hero. That
        /// actor shakes every frame until the timer passes the duration. With no actor stored, the
        /// sequence ends on its first call.
        /// </summary>
        private void SongAndDance_AbsorbSprite()
        {
            dmActor absorber = dungeonMans.GetScriptVar_Object("sad_absorbsprite_actor") as dmActor;
            float fDuration = absorber != null ? absorber.GetScriptVar_Float("sad_absorbsprite_duration") : 0f;

            if (absorber == null || dSongAndDanceTimer > fDuration)
            {
                if (absorber != null)
                {
                    absorber.fActorShake = 0f;
                }
                // The stored actor is cleared so a later run does not pick up this one.
                dungeonMans.SetScriptVar_Object_WillNotSerialize("sad_absorbsprite_actor", null);
                gamePhase = GameTurnPhase.RecoverAP;
                FinishSongAndDance();
                return;
            }

            // Pause, cleared movement and shake are applied again every frame, since there is no
            // started flag.
            gamePhase = GameTurnPhase.PauseGamePhase;
            theInput.ClearQueuedMovement();
            absorber.fActorShake = 0.1f;
        }

        private void SongAndDance_ShatterWorld()
        {
            // Copies the sequence timer for the renderer each frame.
            sad_ShatterWorldTimer = (float)dSongAndDanceTimer;

            // Cleanup resets the renderer mode and the per-tile value on all width × height tiles
            // of the level.
            if (dSongAndDanceTimer > 7.0)
            {
                theRenderer.bShatterWorldMode = false;
                sad_iTileModNumberToShatter = 0;
                sad_ShatterWorldTimer = 0f;
                // The renderer keeps each tile's flight time in fExtraFlavorCost; it is put back.
                for (int i = 0; i < theCurrentLevel.WorldSizeX * theCurrentLevel.WorldSizeY; i++)
                {
                    theCurrentLevel.GetTile(i).fExtraFlavorCost = 0f;
                }
                gamePhase = GameTurnPhase.RecoverAP;
                FinishSongAndDance();
                return;
            }

            if (!theRenderer.bShatterWorldMode)
            {
                theRenderer.bShatterWorldMode = true;
                gamePhase = GameTurnPhase.PauseGamePhase;
                fTileShake = 1000f;
                dmAudio.PlayFX("big_woosh");
            }

            // Every seventh tile shatters in the first two seconds, every third until four
            // seconds, then every tile. Example: at timer 3.0, tile 9 shatters (9 % 3 == 0) and
            // tile 10 does not.
            sad_iTileModNumberToShatter = dSongAndDanceTimer < 2.0 ? 7 : (dSongAndDanceTimer < 4.0 ? 3 : 1);
        }

        public bool ShatterWorldSad_ShouldTileShatter(int iTileNum)
        {
            // A value of 0 means no shatter is running, and the > 0 test keeps the modulo from
            // dividing by zero.
            return sad_iTileModNumberToShatter > 0 && iTileNum % sad_iTileModNumberToShatter == 0;
        }

        /// <summary>
        /// Fades the sound and the screen to black over two seconds, with the wake_up_inn fade
        /// event set, then refills the hero.
        /// </summary>
        private void SongAndDance_RestAtInn()
        {
            if (!bSAD_RestAtInnStarted)
            {
                bSAD_RestAtInnStarted = true;
                gamePhase = GameTurnPhase.PauseGamePhase;
                dmAudio.FadeOut(2.0f);
                StartFadeToBlack(2.0f);
                eventOnFade = FadeEvents.wake_up_inn;
            }

            theInput.ClearQueuedMovement();

            if (dSongAndDanceTimer > 2.0)
            {
                // Health, mana and stamina are filled once the timer passes two seconds, the same
                // length as both fades.
                dungeonMans.GiveHealth(dungeonMans.maxHealth, false);
                dungeonMans.GiveMana(dungeonMans.maxMana);
                dungeonMans.GiveStamina(dungeonMans.maxStamina);
                bSAD_RestAtInnStarted = false;
                FinishSongAndDance();
            }
        }
    }
}
