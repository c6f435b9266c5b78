/*
 * Runs a timed boss-death cinematic, a short item-reveal progress bar, a keyed set of debug text
 * boxes, and the tabbed inventory panel with its paper doll. SongAndDance_DeadBoss reads
 * dSongAndDanceTimer on each call. It sets up once, then shakes, grows and flips the boss while
 * spawning explosions and rotating beams. After 4.8 it hides the boss, and after 7.0 it restores
 * music, counts the kill, shows a dialog and hands off to a queued sequence or the hero's turn.
 * Opening the inventory builds the tab table; tab changes and unequips refill displayInventoryList
 * through FillAndSortCurrentInventoryTab, driven by HandleCymeroInventoryInput.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using System.Reflection;
using Microsoft.Build.Evaluation;
using System.Linq;

namespace DungeonMans
{
    public partial class dmGame : Game 
    {
        /// <summary>
        /// Each call advances the death sequence by reading dSongAndDanceTimer. Below 4.8 the boss
        /// rises, shakes and grows; from 4.8 it is hidden and its dead-event flags are raised; past
        /// 7.0 the sequence is torn down. Progress lives in game fields
        /// (bDeadBossSongAndDanceStarted, songAndDance_flipTimer, deathBeams, explosionCores), so
        /// songAndDance_dyingBoss must stay set until a closing branch clears it.
        /// </summary>
        private void SongAndDance_DeadBoss()
        {
            // The boss counts as real for any value other than the exact string "true". A boss
            // that is not real skips the victory track, the kill count and the dialog.
            bool bReallyBoss = songAndDance_dyingBoss.GetScriptVar("sad_dialog_not_really_boss") != "true";

            // The cast throws if the current level is not a dmDungeonLevel. Its dunData supplies
            // the background track queued at the end.
            dmDungeonLevel theDungeonLevel = (dmDungeonLevel)(theCurrentLevel);
            
            // Queued movement is dropped on every call, so no step stays queued while the sequence
            // runs.
            theInput.ClearQueuedMovement();

            // Final phase. It is reached after the 4.8-second branch below has already hidden the
            // boss and raised its death flags.
            if (dSongAndDanceTimer > 7.0)
            {
                //our song and dance is done
                //but let's check first
                if (songAndDance_dyingBoss is dmFinalCyriro)
                {
                    //and we avoid going back to gameplay.
                    dmAudio.StopMusic();
                    // The final form skips the victory track, the kill count, the dialog and any
                    // queued sequence. Only the mode flags and the boss reference are cleared
                    // before the turn goes to the hero; additionalDeadBossExplosions and
                    // songAndDance_boss_shouldShowDialog are left as they are.
                    bSongAndDanceMode = false;
                    bDeadBossSongAndDanceStarted = false;
                    songAndDance_dyingBoss = null;
                    gamePhase = GameTurnPhase.WaitForHeroAction;

                    return;
                }

                // For every other boss the music stops, and the victory track plays only for a
                // real boss. The level's own track is then queued after it.
                dmAudio.StopMusic();
                if (bReallyBoss)
                {
                    dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
                }

                dmAudio.QueueTrack(theDungeonLevel.dunData.trackBGM);

                bSongAndDanceMode = false;
                bDeadBossSongAndDanceStarted = false;
                // The dialog needs both the per-boss flag, which is reset to true below, and a
                // real boss.
                if (songAndDance_boss_shouldShowDialog && bReallyBoss)
                {
                    //the boss has been slain


                    int numBossesSlain = dungeonMans.GetScriptVar_Int("bosses_slain");
                    // Pre-increment stores and returns the new count. After the first kill
                    // numBossesSlain is 1, so the first-time tables are chosen below.
                    dungeonMans.SetScriptVar_Int("bosses_slain", ++numBossesSlain);


                    dmDialogBox newDialog = new dmDialogBox();


                    // A boss with its own message table supplies text, title, portrait sprite and
                    // replies through its script variables; otherwise the generic tables are used.
                    // Only entry 1 of the custom message table is read.
                    string msgTable = songAndDance_dyingBoss.GetScriptVar_String("sad_dialog_message_table");
                    if (!string.IsNullOrEmpty(msgTable))
                    {
                        //custom delivered message
                        newDialog.strDialogText = dmUtilities.GetTableEntry(msgTable, 1);
                        newDialog.dialogInstigator = dungeonMans;

                        newDialog.strName = songAndDance_dyingBoss.GetScriptVar_String("sad_dialog_title");

                        newDialog.bUseInstigatorSpriteList = true;
                        newDialog.instigatorSprites.Add(theRenderer.GetSpriteByName(songAndDance_dyingBoss.GetScriptVar_String("sad_dialog_sprite_name")));

                        dmTable tblResponses = dmUtilities.GetTableIfExists(songAndDance_dyingBoss.GetScriptVar_String("sad_dialog_reply_table"));
                        // The reply count and the reply array are both taken from the same table.
                        newDialog.iNumResponses = tblResponses.NumberOfEntries();
                        newDialog.dialogResponses = tblResponses.GetAllEntriesAsArray();
                    }
                    else
                    {
                        string msg = "defeat_boss_message";
                        string reply = "defeat_boss_reply";
                        if (numBossesSlain == 1)
                        {
                            msg = "defeat_boss_message_first_time";
                            reply = "defeat_boss_reply_first_time";
                        }

                        // The roll picks a 1-based entry, and the same index is used for the reply
                        // table, so message and reply stay paired. With 3 message entries the dice
                        // string is "1d3", and a roll of 2 shows message entry 2 with reply entry
                        // 2. The reply table therefore needs at least as many entries as the
                        // message table.
                        int numBosses = dmUtilities.GetNumberOfTableEntries(msg);
                        int dice = dmUtilities.RollDice("1d" + numBosses.ToString());

                        newDialog.strDialogText = dmUtilities.GetTableEntry(msg, dice);
                        newDialog.dialogInstigator = dungeonMans;
                        newDialog.iNumResponses = 1;
                        // Only slot 0 is written, so a new dmDialogBox must already hold a
                        // dialogResponses array for this index to succeed.
                        newDialog.dialogResponses[0] = dmUtilities.GetTableEntry(reply, dice);
                    }

                    dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                    SpawnDialog(newDialog);
                }
                // Reset for the next boss death: no boss, dialog on by default, and no leftover
                // extra explosions.
                songAndDance_dyingBoss  = null;
                songAndDance_boss_shouldShowDialog = true;
                additionalDeadBossExplosions.Clear();

                // A sequence queued during this one starts now, and then the queue is emptied. The
                // hero's turn resumes here only when nothing was queued.
                if (nextQueuedSongAndDance != SongAndDanceType.none)
                {
                    StartSongAndDance(nextQueuedSongAndDance);
                    nextQueuedSongAndDance = SongAndDanceType.none;
                }
                else
                {
                    gamePhase = GameTurnPhase.WaitForHeroAction;
                }
                return;
            }


            // One-time setup for this sequence: fresh beam and core lists, the first flip time, a
            // two-second music fade, every creature's turn ended and the game paused. The started
            // flag keeps this block from running again until a closing branch clears it.
            if (!bDeadBossSongAndDanceStarted)
            {

                deathBeams = new List<dmVertex_QuadBeam>();
                explosionCores = new List<dmVertex_QuadBeam>();

                // The first flip lands between 0 and 0.4 seconds into the sequence.
                songAndDance_flipTimer = (float)(dmUtilities.RandomDouble() * 0.4f);

                dmAudio.FadeOut(2.0f);
                bDeadBossSongAndDanceStarted = true;

                InterruptAndEndAllCreaturesTurn();
                gamePhase = GameTurnPhase.PauseGamePhase;

                //steamworks hack. key off one single boss.
                if (songAndDance_dyingBoss is dmDreadCyriro)
                {
                    // Which boss died is recorded once at setup. The 4.8-second branch reads it
                    // and hands this boss to its final form instead of finishing the death.
                    bDreadCyriroDeath = true;
                }
                else
                {
                    bDreadCyriroDeath = false;
                }
            }

            // From 4.8 seconds on, this branch runs on every call.
            if (dSongAndDanceTimer > 4.8)
            {
                if (bDreadCyriroDeath)
                {
                    // Dread Cyriro's sequence ends here. The timer is reset to 0, the mode flags
                    // are cleared, and PrepareFinalForm runs on the boss before the reference is
                    // dropped. This method leaves gamePhase as it was set at setup and raises no
                    // dead-event flags for this boss.
                    dmAudio.StopMusic();
                    bSongAndDanceMode = false;
                    bDeadBossSongAndDanceStarted = false;
                    dSongAndDanceTimer = 0.0;
                    (songAndDance_dyingBoss as dmDreadCyriro).PrepareFinalForm();
                    songAndDance_dyingBoss = null;
                    return;
                }

                // bDontDrawMe doubles as a once-only guard. The dead event is requested and the
                // suspended death state is cleared only on the first call past 4.8.
                if (!songAndDance_dyingBoss.bDontDrawMe)
                {
                    songAndDance_dyingBoss.bDontDrawMe = true;
                    songAndDance_dyingBoss.bKilledAndNeedToHandleDeadEvent = true;
                    songAndDance_dyingBoss.bInSuspendedDeathCinemaState = false;
                }

                // The extra explosions are told to end on every call past 4.8, and they still
                // receive Update below.
                foreach (DeadBossSongAndDanceExplosions cineExplosions in additionalDeadBossExplosions)
                {
                    cineExplosions.EndRoutine();
                }
            }

            else
            {
                // Before 4.8 the boss rises and grows with time. At timer 2.0 the offset is
                // (int)(16 + 16) * -1 = -32 and the draw scale is 0.4; at 4.0 they are -48 and
                // 0.8.
                songAndDance_dyingBoss.iVerticalOffsetFromBottomOfSprite = (int)(16.0+(8.0*dSongAndDanceTimer))*-1;
                songAndDance_dyingBoss.fActorShake = 0.1f;
                songAndDance_dyingBoss.fActorDrawScale = (float)dSongAndDanceTimer * 0.2f;

            }

            foreach (DeadBossSongAndDanceExplosions cineExplosions in additionalDeadBossExplosions)
            {
                cineExplosions.Update((float)dSongAndDanceTimer);
            }


            // Shifts beam and emitter origins so they follow the raised, scaled sprite. With
            // offset -32 and scale 0.4 this is (-32 / 64) * 0.4 = -0.2 on Y. Past 4.8 this method
            // stops changing offset and scale, so the last values hold.
            float fAdjustOriginForBossScale = (songAndDance_dyingBoss.iVerticalOffsetFromBottomOfSprite / 64.0f) * songAndDance_dyingBoss.fActorDrawScale;

            // Each time the timer passes songAndDance_flipTimer, and only before 5 seconds, the
            // boss flips facing. One explosion emitter and one death beam are spawned, and the
            // next flip time is set.
            if (dSongAndDanceTimer > songAndDance_flipTimer  && dSongAndDanceTimer < 5)
            {
                songAndDance_dyingBoss.bFacingRight = !songAndDance_dyingBoss.bFacingRight;
                // Flip gaps shrink as the sequence nears 5 seconds, with a 0.15-second floor. At
                // timer 3.0 the maximum gap is 2 * r * 0.15, at most 0.3. With r = 0.2 it is 0.06,
                // which is raised to 0.15, so the next flip is at 3.15.
                float flipTimeMax = ((float)(5 - (float)dSongAndDanceTimer)) * (float)dmUtilities.RandomDouble() * 0.15f;
                if (flipTimeMax < 0.15f)
                {
                    flipTimeMax = 0.15f;
                }
                songAndDance_flipTimer = (float)dSongAndDanceTimer + flipTimeMax;

                dmEmitter emitterBoom;

                // A 1d8 roll of 1 to 4 picks the boss-kill explosion and 5 to 8 picks the impact
                // emitter, an even split.
                if (dmUtilities.RollDice("1d8") < 5)
                {
                    emitterBoom = SpawnEmitterFromArchetype("explosion_emitter_boss_kill");
                }
                else
                {
                    emitterBoom = SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
                }


                emitterBoom.Location = songAndDance_dyingBoss.Location;
                // The emitter starts at the boss location and is then offset, for random values
                // from 0 to 1, by an X of -1.4 to 1.2 and a Y of -1.2 to 0.8, plus the scale
                // adjustment.
                emitterBoom.SetExactLocation(new Vector2(emitterBoom.Location.X + (float)(-1.4 + (dmUtilities.RandomDouble() * 2.6)), emitterBoom.Location.Y + (float)(-1.2 + (dmUtilities.RandomDouble() * 2)) + fAdjustOriginForBossScale));
                emitterBoom.bCleanOnEnd = true;

                // Beams start half a tile right of the boss location, at the boss's Y.
                Vector2 explosionOrigin = new Vector2(songAndDance_dyingBoss.Location.X + 0.5f, (float)songAndDance_dyingBoss.Location.Y);
                dmVertex_QuadBeam deathBeam = GenerateRandomBossDeathBeam(explosionOrigin);
                // Each beam turns at 0.02 radians per second in a random direction. A 2d4 width of
                // 2 to 8 degrees replaces the width chosen in GenerateRandomBossDeathBeam.
                deathBeam.fRotRadsPerSecond = 0.02f;
                deathBeam.fRotRadsPerSecond *= dmUtilities.RandomDouble() > 0.5 ? 1 : -1;
                deathBeam.fRayWidthInDegrees = dmUtilities.RollDice("2d4");

                deathBeams.Add(deathBeam);

                //explosionCore

                if (explosionCores.Count == 0)
                {
                    // The two explosion cores are created only once, on the first flip; this
                    // method fills the list here and never empties it. Their first size depends on
                    // the timer at that flip. At 0.2 seconds the extend is -51.2, giving a width
                    // of 128 + (int)(-25.6) = 103 and a half-span of 1 - 0.4 = 0.6. Later calls
                    // resize them anyway.
                    for (int iCore=0; iCore < 2; iCore++)
                    {
                        dmVertex_QuadBeam vcore;
                        vcore = (dmVertex_QuadBeam)(SpawnActorFromArchetype("quad_beam"));
                        float explosionCoreExtend = ((float)dSongAndDanceTimer-1.0f) * 64.0f;
                        vcore.Initialize();
                        vcore.iWidthAtOrigin = (128) + (int)(explosionCoreExtend * 0.5f);
                        vcore.iWidthAtDestination = (128) + (int)(explosionCoreExtend * 0.5f);
                        vcore.worldOrigin = explosionOrigin;
                        vcore.worldDestination = explosionOrigin;
                        vcore.worldDestination.X += 1.0f + ((explosionCoreExtend * 0.5f) / 64.0f);
                        vcore.worldOrigin.X -= 1.0f + ((explosionCoreExtend * 0.5f) / 64.0f);
                        vcore.texture = theRenderer.texExplosionCore;
                        vcore.fadeAfter = 10.0f;
                        explosionCores.Add(vcore);
                    }
                }
            }

            // Until 5 seconds, beams and cores are re-anchored on every call, not only on flips.
            if (deathBeams != null && dSongAndDanceTimer <= 5)
            {
                foreach (dmVertex_QuadBeam deathBeam in deathBeams)
                {
                    // Beams follow the boss location plus the scale adjustment, so they stay
                    // attached to the rising sprite.
                    deathBeam.worldOrigin = new Vector2(songAndDance_dyingBoss.Location.X + 0.5f, songAndDance_dyingBoss.Location.Y + fAdjustOriginForBossScale);


                    // Past 4.8, each beam's lifespan is pinned to the sequence clock with
                    // fadeAfter 4.8 and maxLifespan 5.0. Every beam, whenever it was spawned, then
                    // shares the same end points instead of its own random life from
                    // GenerateRandomBossDeathBeam.
                    if (dSongAndDanceTimer > 4.8f)
                    {
                        deathBeam.lifespan = (float)dSongAndDanceTimer;
                        deathBeam.fadeAfter = 4.8f;
                        deathBeam.maxLifespan = 5.0f;
                    }
                }

                if (explosionCores.Count > 0)
                {
                    // Core length in pixels grows slowly until 4.8, then 18 times faster per
                    // second. At 2.0 it is 2 * 0.75 * 128 = 192; at 4.8 both formulas give 460.8;
                    // at 5.0 it is (3.75 + 0.2 * 18) * 128 = 940.8.
                    float explosionCoreExtend = 0.0f;

                    if (dSongAndDanceTimer < 4.8f)
                    {
                        explosionCoreExtend = (float)dSongAndDanceTimer * 0.75f * 128.0f;
                    }
                    else
                    {
                        explosionCoreExtend = ((((float)dSongAndDanceTimer * 0.75f) + ((float)(dSongAndDanceTimer - 4.8f) * 18.0f)) * 128.0f);
                    }

                    // The first core's axis turns at 0.55 radians per second of sequence time.
                    // After that core is placed, the loop recomputes the direction at -0.15
                    // radians per second for the second core, so the two bars rotate in opposite
                    // directions.
                    Vector2 vRotationalDirection = dmUtilities.RotateVector(new Vector2(1, 0), (float)dSongAndDanceTimer * 0.55f);



                   for (int iCore = 0; iCore < 2; iCore++)
                    {
                        // deathBeams always holds an entry here, since both lists are created
                        // together at setup and cores are only added right after a beam.
                        explosionCores[iCore].worldOrigin = deathBeams[0].worldOrigin;
                        explosionCores[iCore].worldDestination = deathBeams[0].worldOrigin;
                        // Each end sits half the length from the centre, converted from pixels at
                        // 64 per tile. A length of 192 puts the ends 1.5 either side, and both
                        // widths are set to the same 192.
                        explosionCores[iCore].worldDestination += (vRotationalDirection) * (explosionCoreExtend * 0.5f / 64.0f);
                        explosionCores[iCore].worldOrigin -= (vRotationalDirection) * (explosionCoreExtend * 0.5f / 64.0f);
                        explosionCores[iCore].iWidthAtOrigin = (int)explosionCoreExtend;
                        explosionCores[iCore].iWidthAtDestination = (int)explosionCoreExtend;
                        // Cores are pinned to the sequence clock like the beams, but with a
                        // maxLifespan of 5.2.
                        explosionCores[iCore].lifespan = (float)dSongAndDanceTimer;
                        explosionCores[iCore].fadeAfter = 4.8f;
                        explosionCores[iCore].maxLifespan = 5.2f;
                        explosionCores[iCore].beamColor = Color.White;

                        vRotationalDirection = dmUtilities.RotateVector(new Vector2(1, 0), (float)dSongAndDanceTimer * -0.15f);

                    }
                }
            }
        }

        /// <summary>
        /// Spawns one quad-beam actor as a turning, expanding ray from the given world point. It is
        /// 4 pixels wide at the origin, 8 long, with a random 2 to 16 degree spread and a random
        /// direction. Its life is 1.8 to 2.8 seconds, with fadeAfter one second before that end.
        /// SongAndDance_DeadBoss overrides the spread and rotation and, past 4.8 seconds, the life
        /// values.
        /// </summary>
        public dmVertex_QuadBeam GenerateRandomBossDeathBeam(Vector2 originWorldLoc)
        {
            dmVertex_QuadBeam deathBeam;
            deathBeam = (dmVertex_QuadBeam)(SpawnActorFromArchetype("quad_beam"));
            deathBeam.bUseExpandingTurningRayValues = true;
            deathBeam.Initialize();
            deathBeam.iWidthAtOrigin = 4;
            deathBeam.worldOrigin = originWorldLoc;
            deathBeam.fRayDistance = 8.0f;
            deathBeam.fRayWidthInDegrees = 2.0f + (float)(dmUtilities.RandomDouble() * 14.0f);
            // The direction is not normalised here; each component is drawn separately from -1 to
            // 1.
            deathBeam.vRayDirection = new Vector2(-1.0f + (float)(dmUtilities.RandomDouble() * 2.0f), -1.0f + (float)(dmUtilities.RandomDouble() * 2.0f));
            deathBeam.texture = theRenderer.texQuadExplosionRay;
            deathBeam.maxLifespan = 1.8f + (float)(dmUtilities.RandomDouble() * 1.0f);
            deathBeam.fadeAfter = deathBeam.maxLifespan - 1.0f;
            deathBeam.beamColor = Color.White;

            return deathBeam;
        }

        /// <summary>
        /// Same beam setup as GenerateRandomBossDeathBeam, but every value comes from the caller
        /// and the texture is looked up by name through the renderer.
        /// </summary>
        private dmVertex_QuadBeam GenerateRayOfLight(Vector2 originWorldLoc, string strTexName, int iOriginWidth, float fDistanceInTiles, float fWidthInDegrees, Vector2 vRayDirection, float fMaxLifespan, float fFadeAfter, float fRadsPerSecondRotation)
        {
            dmVertex_QuadBeam deathBeam;
            deathBeam = (dmVertex_QuadBeam)(SpawnActorFromArchetype("quad_beam"));
            deathBeam.bUseExpandingTurningRayValues = true;
            deathBeam.Initialize();
            deathBeam.iWidthAtOrigin = iOriginWidth;
            deathBeam.worldOrigin = originWorldLoc;
            deathBeam.fRayDistance = fDistanceInTiles;
            deathBeam.fRayWidthInDegrees = fWidthInDegrees;
            deathBeam.vRayDirection = vRayDirection;
            deathBeam.texture = theRenderer.GetTextureByName(strTexName).Texture;
            deathBeam.maxLifespan = fMaxLifespan;
            deathBeam.fadeAfter = fFadeAfter;
            deathBeam.beamColor = Color.White;
            deathBeam.fRotRadsPerSecond = fRadsPerSecondRotation;
            

            return deathBeam;
        }

        /// <summary>
        /// Draws the item-reveal overlay on each call: a light box, an optional caption, and a
        /// progress bar that fills over sad_ri_BarFillTime seconds. After 2 seconds it ends
        /// song-and-dance mode and, if the game was paused, moves on to RecoverAP.
        /// </summary>
        private void SongAndDance_RevealItem()
        {
            // The hammer sound plays once within the first 0.1 seconds. The flag resets once the
            // timer passes 0.1, so the next reveal can play it again.
            if (dSongAndDanceTimer <= 0.1f  && !sad_ri_PlayedSound)
            {
                dmAudio.PlayUIFX("blacksmith_hammer");
                sad_ri_PlayedSound = true;
            }
            else if (dSongAndDanceTimer > 0.1f)
            {
                sad_ri_PlayedSound = false;
            }

            float progress = 1.0f;

            // With a fill time of 1.5, a timer of 0.75 gives 0.5. At or past the fill time the bar
            // stays full at 1.0.
            if (dSongAndDanceTimer < sad_ri_BarFillTime)
            {
                progress = (float)(dSongAndDanceTimer / sad_ri_BarFillTime);
            }

            // This batch is ended before the fill bar is drawn, so DrawBigFillBar runs outside it.
            theRenderer.BeginSpriteBatch();

            // The box is anchored 320 pixels left of and 96 above screen centre, and the caption
            // is centred 64 pixels above centre.
            theRenderer.DrawLightBox((int)(theRenderer.fWindowXSize / 2) - 320, (int)(theRenderer.fWindowYSize / 2) - 96, 20, 6);
            theRenderer.SetActiveFont(theRenderer.fontNyala30);
            if (sad_ri_DisplayString != null)
            {
                theRenderer.DrawStringCentered(sad_ri_DisplayString, new Vector2((int)((theRenderer.fWindowXSize) / 2), ((int)(theRenderer.fWindowYSize / 2)) - 64), Color.White);
            }
            theRenderer.SetActiveFont(theRenderer.fontNyala18);

            theRenderer.EndSpriteBatch();

            // The bar is 512 by 64 pixels, centred horizontally, with its top 32 pixels above the
            // screen centre.
            Rectangle rectBar = new Rectangle((int)(theRenderer.fWindowXSize / 2) - 256, (int)(theRenderer.fWindowYSize / 2) - 32, 512, 64);
            theRenderer.DrawBigFillBar(rectBar, progress);

            // The phase changes only if it is still paused, so a phase set elsewhere is left
            // alone. Queued movement is cleared as play resumes.
            if (dSongAndDanceTimer > 2.0f)
            {
                if (gamePhase == GameTurnPhase.PauseGamePhase)
                {
                    gamePhase = GameTurnPhase.RecoverAP;
                    theInput.ClearQueuedMovement();
                }
                bSongAndDanceMode = false;
            }
        }

        /// <summary>
        /// Adds or updates the debug box keyed by name. An existing entry is reused and its
        /// rectangle and text replaced, so repeated calls with one name never create duplicates.
        /// The stored box is returned for further changes.
        /// </summary>
        public ui_debug_text AddDebugTextBox(string name, Rectangle rect, string data)
        {
            ui_debug_text newBox;
            if (!allDebugBoxes.TryGetValue(name, out newBox))
            {
                newBox = new ui_debug_text();
            }
            newBox.boxName = name;
            newBox.boxRect = rect;
            newBox.boxData = data;
            allDebugBoxes[name] = newBox;
            return newBox;
        }

        /// <summary>
        /// Removing a name that is not present does nothing; Dictionary.Remove just returns false.
        /// </summary>
        public void RemoveDebugTextBox(string name)
        {
            allDebugBoxes.Remove(name);

        }

        /// <summary>
        /// All boxes share one sprite batch. Their draw order follows dictionary enumeration, which
        /// is not a guaranteed order.
        /// </summary>
        public void DrawAllDebugTextBoxen()
        {
            theRenderer.BeginSpriteBatch();
            foreach (KeyValuePair<string, ui_debug_text> box in allDebugBoxes)
            {
                box.Value.Draw(theRenderer);
            }
            theRenderer.EndSpriteBatch();

        }

        /// <summary>
        /// Tabs are built on the first open only, and only then is the starting tab set to 11, the
        /// "All" tab. Later opens keep the last tab used.
        /// </summary>
        public void OpenInventoryPanel()
        {
            if (inventoryTabs == null)
            {
                CreateInventoryTabs();
                iCymeroInvCurrentTab = 11;
            }



            TurnOffAllDialogModes();
            bInventoryMode = true;
            // The paper-doll cursor restarts at dollPositions[7] on every open.
            theRenderer.currentDollPosition = theRenderer.dollPositions[7];

            SetFocusToInventoryPanel();
            bGameMenuIsOpen = true;

            // The page object is created once and kept on the renderer. Its button rectangles are
            // copied to the scroll buttons on every open, and the buttons are wired to the scroll
            // callbacks.
            if (theRenderer.cymeroInventoryPage == null)
            {
                theRenderer.cymeroInventoryPage = new inventoryPage();
            }
            inventoryPage thePage;
            thePage = theRenderer.cymeroInventoryPage;

            theUIFrames.inventoryButtonDown.mousedownRect = thePage.downButtonMousedown;
            theUIFrames.inventoryButtonDown.mouseoverRect = thePage.downButtonMouseover;
            theUIFrames.inventoryButtonUp.mousedownRect = thePage.upButtonMousedown;
            theUIFrames.inventoryButtonUp.mouseoverRect = thePage.upButtonMouseover;
            theUIFrames.inventoryButtonDown.onPulse = dmUICallbacks.MoveInventoryScrollbarDown;
            theUIFrames.inventoryButtonUp.onPulse = dmUICallbacks.MoveInventoryScrollbarUp;

            // The list is rebuilt last, after focus and buttons are set.
            FillAndSortCurrentInventoryTab();
        }

        /// <summary>
        /// Rebuilds displayInventoryList for the current tab, or for item-selection mode,
        /// optionally runs a one-shot script on it, and then sorts it. A pending
        /// bDontResortItemsNextSortCall skips one entire call, including the sort, and is cleared.
        /// </summary>
        public void FillAndSortCurrentInventoryTab()
        {
            if (inventoryTabs == null)
            {
                CreateInventoryTabs();
            }
            dmGame theGame = dmUtilities.theGame;
            if (theGame.bDontResortItemsNextSortCall)
            {
                theGame.bDontResortItemsNextSortCall = false;
                return;
            }
            // These two lists are used only by the two consumable tabs: adventure maps, bird eggs
            // and bird steak are excluded, and consumables are always included.
            List<Type> typesToExclude = new List<Type>();
            typesToExclude.Add(typeof(dmAdventureMap));
            typesToExclude.Add(typeof(dmBirdEgg));
            typesToExclude.Add(typeof(dmEnemyBirdSteak));

            List<Type> typesAlwaysInc = new List<Type>();
            typesAlwaysInc.Add(typeof(dmConsumable));

            // Selection mode ignores the tabs. The caller's type list, the equipped-item setting
            // and the validity check decide what the list holds.
            if (theGame.bSelectInventoryItemForEffectMode)
            {
                List<Type> overridenTypesToAlwaysInc = new List<Type>();
                foreach (Type ty in theGame.typesOfItemToDrawInInventoryList)
                {
                    overridenTypesToAlwaysInc.Add(ty);
                }


                theGame.FillInventoryListWithItems(overridenTypesToAlwaysInc,null, !theGame.bShouldShowEquippedItemsInInventoryList, false, false, dmUtilities.theGame.funcCheckItemValidityForAddToInventoryList);


                // Removal order matters: null holders go first, so the identification test never
                // reads a null item. What remains are unidentified items that are consumables, are
                // magic, or belong to an item set.
                if (theGame.bOnlyShowUnidItemsInInventoryList == true)
                {
                    //display inventory list has been loaded
                    //remove all items are already identified
                    theGame.displayInventoryList.RemoveAll(i => i.myItem == null);
                    theGame.displayInventoryList.RemoveAll(i => i.myItem.bIsIdentified == true);
                    theGame.displayInventoryList.RemoveAll(i => !(i.myItem is dmConsumable) && (i.myItem.bIsMagic == false && i.myItem.itemSet == eItemSet.none));
                }

                // Keeps the selection inside the possibly shorter list; an index past the end
                // returns to 0.
                if (theGame.iSelectedInventoryItemIndex >= theGame.displayInventoryList.Count)
                {
                    theGame.iSelectedInventoryItemIndex = 0;
                }
            }

            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.id_consumables)
            {

                // The two consumable tabs differ only in the last two flags passed.
                FillInventoryListWithItems(typesAlwaysInc, typesToExclude, true, true, false);

            }
            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.mystery_consumables)
            {
                FillInventoryListWithItems(typesAlwaysInc, typesToExclude, true, false, true);
            }
            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.academy_items)
            {
                FillInventoryListWithItems(typeof(dmAcademyItem));
            }
            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.trinkets)
            {
                FillInventoryListWithItems(typeof(dmTrinket));
            }
            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.favorites)
            {
                FillInventoryListWithFavoritedItems();
            }
            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.research)
            {
                FillInventoryListWithResearchItems();
            }
            else if (inventoryTabs[iCymeroInvCurrentTab].specialTabType == cymeroInventoryTab.ESpecialTabTypes.poultry)
            {
                FillInventoryListWithPoultryItems();
            }
            else
            {
                // Ordinary tabs filter by the tab's itemFlags. The "All" tab stores int.MaxValue,
                // which equals 0x7FFFFFFF, and so takes the branch with the extra argument.
                int iEquipmentFlags = inventoryTabs[iCymeroInvCurrentTab].itemFlags;
                if (iEquipmentFlags == 0x7FFFFFFF)
                {
                    //we're loading 'all'. Include potions and scrolls.
                    FillInventoryListWithItems(iEquipmentFlags, true, true);
                }

                else
                {
                    FillInventoryListWithItems(iEquipmentFlags, true);
                }


            }
            // A named method on dmItemScripts is found by reflection and invoked with the filled
            // list as its only argument. The name is then cleared, so the script runs once.
            // GetMethod returns null for an unknown name, and calling Invoke on that null throws.
            if (!string.IsNullOrEmpty(theGame.strScriptToRunAfterDisplayInventoryListIsFilled))
            {
                object[] parms = { displayInventoryList };
                typeof(dmItemScripts).GetMethod(theGame.strScriptToRunAfterDisplayInventoryListIsFilled).Invoke(this, parms);
                theGame.strScriptToRunAfterDisplayInventoryListIsFilled = null;

            }

            // Sorting comes last, after any script, and marks the list as sorted. Tab changes
            // clear that flag.
            displayInventoryList.Sort(dmUtilities.SortInventoryItems);
            bInventoryIsSorted = true;

        }

        /// <summary>
        /// Builds kMaxInventoryTabs empty tabs and configures indices 0 to 11, so kMaxInventoryTabs
        /// must be at least 12. Array order is the order stepped through by left and right input.
        /// Special tabs are told apart by specialTabType, equipment tabs by itemFlags. Index 11,
        /// "All", is the tab opened first and returned to when input runs past the end.
        /// </summary>
        public void CreateInventoryTabs()
        {
            inventoryTabs = new cymeroInventoryTab[kMaxInventoryTabs];
            for (int i = 0; i < kMaxInventoryTabs; i++)
            {
                inventoryTabs[i] = new cymeroInventoryTab();
            }

            inventoryTabs[0].strTabTitle = "Poultry";
            inventoryTabs[0].specialTabType = cymeroInventoryTab.ESpecialTabTypes.poultry;
            inventoryTabs[1].strTabTitle = "Research";
            inventoryTabs[1].specialTabType = cymeroInventoryTab.ESpecialTabTypes.research;           
            inventoryTabs[2].strTabTitle = "Academy";
            inventoryTabs[2].specialTabType = cymeroInventoryTab.ESpecialTabTypes.academy_items;
            inventoryTabs[3].strTabTitle = "Trinkets";
            inventoryTabs[3].specialTabType = cymeroInventoryTab.ESpecialTabTypes.trinkets;          
            inventoryTabs[7].strTabTitle = "1H Weapons";
            inventoryTabs[7].itemFlags = 32;
            inventoryTabs[6].strTabTitle = "2H Weapons";
            inventoryTabs[6].itemFlags = 2112;
            inventoryTabs[5].strTabTitle = "Ranged";
            inventoryTabs[5].itemFlags = 18448;
            inventoryTabs[4].strTabTitle = "Armor";
            inventoryTabs[4].itemFlags = 722816;
            inventoryTabs[9].strTabTitle = "ID'd Consumables";
            inventoryTabs[9].specialTabType = cymeroInventoryTab.ESpecialTabTypes.id_consumables;
            inventoryTabs[8].strTabTitle = "??? Consumables";
            inventoryTabs[8].specialTabType = cymeroInventoryTab.ESpecialTabTypes.mystery_consumables;
            inventoryTabs[10].strTabTitle = "Favorites";
            inventoryTabs[10].specialTabType = cymeroInventoryTab.ESpecialTabTypes.favorites;
            inventoryTabs[11].strTabTitle = "All";
            inventoryTabs[11].itemFlags = int.MaxValue;

        }

        /// <summary>
        /// Handles inventory input for one call. An equipment dialog box takes all input first.
        /// Otherwise a context-menu request builds the item menu. Focus decides whether direction
        /// keys move the list cursor and tab or the paper-doll cursor. Finally,
        /// GetEquipmentManagerKeyPresses decides whether the panel closes or a close, lock or
        /// select action is applied.
        /// </summary>
        public void HandleCymeroInventoryInput(GameTime gameTime)
        {
            dmGame theGame = dmUtilities.theGame;



            if (bDialogBoxMode && currentDialogBox != null && currentDialogBox.bUseInventoryEquipmentDialogBox)
            {

                HandleDialogBoxInput();

                return;
            }

            // The menu opens at the mouse when the mouse is visible, and otherwise at the last
            // stored position, so gamepad use reuses it. The target is the item under the menu's
            // mouse-over, or else the selected item.
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.ContextMenu_ViaRClick) || theGame.theInput.ExecutedActions.Contains(ActionButton.ContextMenu_ViaGamepad))
            {
                if (theGame.cymeroCurrentSelectedInventoryItem == null)
                {
                    return;
                }
                if (!theGame.theInput.IsMouseHidden())
                {
                    theGame.vCymeroContextMenuPos = theGame.theInput.vMousePosition;
                }
                var contextMenu = theGame.OpenContextMenu(theGame.vCymeroContextMenuPos);

                dmItem targetItem = contextMenu.mouseoveritem;

                if (targetItem == null)
                {
                    targetItem = theGame.cymeroCurrentSelectedInventoryItem;
                }

                if (targetItem == null)
                {
                    dmAudio.PlayUIFX("ui_failure");
                    return;
                }

                // Items that cannot be identified by click get a menu line with no action.
                if (targetItem.CanBeIdentifiedViaClick() == false)
                {
                    contextMenu.AddMessageAndAction("^8Already Identified^7", null);


                }
                else
                {
                    // A working identify option needs a scroll_identify item in the inventory that
                    // is itself identified, and a quantity of at least 1.
                    int numScrolls = dungeonMans.GetItemQuantity("scroll_identify");

                    dmItem scroll = dungeonMans.GetItemInInventoryOfThisArchetype("scroll_identify");

                    if (scroll == null || scroll.bIsIdentified == false)
                    {
                        contextMenu.AddMessageAndAction("^8Can't Identify", null);
                    }
                    else if (numScrolls < 1)
                    {
                        contextMenu.AddMessageAndAction("^8Can't Identify: 0 Scrolls^7", null);
                    }
                    else
                    {
                        contextMenu.AddMessageAndAction("Identify item? Scrolls Remaining: " + numScrolls + "^7", dmUICallbacks.IdentifyItemViaContextMenu);
                    }
                }
                // The lock entry's label follows the item's current state, and both labels use the
                // same toggle callback.
                if (targetItem.bInventoryLocked == true)
                {                    
                    contextMenu.AddMessageAndAction("Unlock Item", dmUICallbacks.ToggleItemLock);
                    
                }
                else
                {
                    contextMenu.AddMessageAndAction("Lock Item", dmUICallbacks.ToggleItemLock);                    
                }
                contextMenu.AddMessageAndAction("Destroy Item", dmUICallbacks.DestroyItem);
            }

            // The tab at the start of the call is kept, so the list is refilled only when the tab
            // actually changes.
            int iPrevCurrentTab;

            iPrevCurrentTab = iCymeroInvCurrentTab;

            if (DoesInventoryPanelHaveFocus())
            {

                // The index may leave the list bounds here. The reads below check it against the
                // list bounds.
                if (theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    iCymeroInvItemIdx--;
                }
                if (theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    iCymeroInvItemIdx++;
                }

                // Fast scroll moves 5 entries and the combat-log keys move 20. Several keys
                // pressed in one call add up.
                if (theInput.ExecutedActions.Contains(ActionButton.InventoryScrollUpFast))
                {
                    iCymeroInvItemIdx -= 5;
                }
                if (theInput.ExecutedActions.Contains(ActionButton.InventoryScrollDownFast))
                {
                    iCymeroInvItemIdx += 5;
                }

                if (theInput.ExecutedActions.Contains(ActionButton.CombatLogUp))
                {
                    iCymeroInvItemIdx -= 20;
                }
                if (theInput.ExecutedActions.Contains(ActionButton.CombatLogDown))
                {
                    iCymeroInvItemIdx += 20;
                }
                // Tab switching is disabled while choosing an item for an effect, so the filtered
                // list is not replaced by a tab's list.
                if (this.bSelectInventoryItemForEffectMode == false)
                {
                    if (theInput.ExecutedActions.Contains(ActionButton.Left))
                    {
                        iCymeroInvCurrentTab--;
                        bInventoryIsSorted = false;
                    }
                    if (theInput.ExecutedActions.Contains(ActionButton.Right))
                    {
                        iCymeroInvCurrentTab++;
                        // Moving right past the last tab hands focus to the paper doll. The clamp
                        // below then resets the tab to 11, "All".
                        if (iCymeroInvCurrentTab >= kMaxInventoryTabs)
                        {
                            SetFocusToPaperDoll();
                        }
                        bInventoryIsSorted = false;
                    }
                }
                // Moving left from tab 0 stays at 0.
                if (iCymeroInvCurrentTab < 0)
                {
                    iCymeroInvCurrentTab = 0;
                }
                if (iCymeroInvCurrentTab >= kMaxInventoryTabs)
                {

                    bOnLeftSideOfShopWindow = false;
                    iCymeroInvCurrentTab = 11;
                }

                if (iPrevCurrentTab != iCymeroInvCurrentTab)
                {

                    FillAndSortCurrentInventoryTab();
                }

                //the power hotkey checker
                for (int powerhotkeyidx = 0; powerhotkeyidx < 10; powerhotkeyidx++)
                {
                    // The key for index i is read as Power_01 + i. With the cursor on an item, the
                    // key assigns that item to a hotkey. Ctrl adds 10, Shift 20 and Alt 30,
                    // checked in that order, and 1 is added at the end. Shift with the third key
                    // gives 2 + 20 + 1 = 23; Ctrl and Shift together count as Ctrl.
                    if (!bShowMasteriesMode && theInput.ExecutedActions.Contains(ActionButton.Power_01 + powerhotkeyidx) == true)
                    {
                        if (displayInventoryList != null && iCymeroInvItemIdx >= 0 && iCymeroInvItemIdx < displayInventoryList.Count)
                        {
                            int thehotkey = powerhotkeyidx;

                            if (theInput.bCtrlIsDown == true)
                            {
                                thehotkey += 10;
                            }
                            else if (theInput.bShiftIsDown == true)
                            {
                                thehotkey += 20;
                            }
                            else if (theInput.bAltIsDown == true)
                            {
                                thehotkey += 30;
                            }

                            dmItem thePowerItem = displayInventoryList[iCymeroInvItemIdx].myItem;
                            if (thePowerItem != null)
                            {
                                dmGazetteer.SetPowerHotkey(thehotkey + 1, thePowerItem);
                            }
                        }
                    }
                }

            }
            else if (DoesPaperDollHaveFocus())
            {
                // Each doll position links to its neighbours, and a key moves to the neighbour in
                // that direction. A null current position starts at dollPositions[3]. Only the
                // first matching direction, in the listed order, is applied.
                List<ActionButton> moveKeysPressed = theInput.ExecutedActions;

                var moveByQueue = theRenderer.currentDollPosition;
                if (moveByQueue == null)
                {
                    theRenderer.currentDollPosition = theRenderer.dollPositions[3];
                    moveByQueue = theRenderer.currentDollPosition;
                }
                bool bAttemptedToMoveLeft = false;
                if (moveKeysPressed.Contains(ActionButton.UpLeft))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveUpLeft;
                }
                else if (moveKeysPressed.Contains(ActionButton.Up))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveUp;
                }
                else if (moveKeysPressed.Contains(ActionButton.UpRight))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveUpRight;
                }
                else if (moveKeysPressed.Contains(ActionButton.Right))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveRight;
                }
                else if (moveKeysPressed.Contains(ActionButton.DownRight))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveDownRight;
                }
                else if (moveKeysPressed.Contains(ActionButton.Down))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveDown;
                }
                else if (moveKeysPressed.Contains(ActionButton.DownLeft))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveDownLeft;
                }
                else if (moveKeysPressed.Contains(ActionButton.Left))
                {
                    theRenderer.currentDollPosition = moveByQueue.moveLeft;
                    bAttemptedToMoveLeft = true;
                }
                // A missing neighbour restores the old position. Moving left off a position marked
                // bOnLeftGiveFocusToInventory returns focus to the list; any other blocked move
                // plays the failure sound.
                if (theRenderer.currentDollPosition == null)
                {
                    theRenderer.currentDollPosition = moveByQueue;
                    if (bAttemptedToMoveLeft == true && theRenderer.currentDollPosition.bOnLeftGiveFocusToInventory == true)
                    {
                        SetFocusToInventoryPanel();
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_failure");
                    }
                }

            }

            bool bSelectPressed = false;

            // A false result closes the panel and clears new-item markers. In selection mode it
            // also calls FizzleChamberedItemPower(true).
            if (!GetEquipmentManagerKeyPresses(ref bSelectPressed))
            {
                bInventoryMode = false;
                this.ClearInventoryNewItemState();
                if (bSelectInventoryItemForEffectMode)
                {
                    FizzleChamberedItemPower(true);
                }
            }
            else
            {

                //time to close inventory now?
                if (theInput.ExecutedActions.Contains(ActionButton.ShowEquipment))
                {
                    // Closing through ShowEquipment also drops both focus flags and returns before
                    // lock or select are handled.
                    bInventoryMode = false;
                    bPaperDollHasFocus = false;
                    bInventoryPanelHasFocus = false;
                    this.ClearInventoryNewItemState();
                    return;
                }

                if (theInput.ExecutedActions.Contains(ActionButton.LockInventoryItem))
                {
                    if (DoesInventoryPanelHaveFocus())
                    {
                        // Lock toggling acts only on an index inside the list. A holder without an
                        // item plays the failure sound.
                        if (iCymeroInvItemIdx < displayInventoryList.Count && iCymeroInvItemIdx >= 0)
                        {
                            dmInventoryListItemHolder itemHolder = displayInventoryList[iCymeroInvItemIdx];
                            if (itemHolder?.myItem != null)
                            {
                                theGame.dungeonMans.ToggleLockStatusForItem(itemHolder, !itemHolder.myItem.bInventoryLocked);
                                dmAudio.PlayUIFX("ui_back_01");
                            }
                            else
                            {
                                dmAudio.PlayUIFX("ui_failure");
                            }
                        }
                    }
                }

                if (bSelectPressed)
                {
                    if (DoesInventoryPanelHaveFocus())
                    {
                        // The cursor is clamped into the list before use. With 10 items and index
                        // 14 it becomes 9. With an empty list, Min gives -1 and Max raises it to
                        // 0, so the next check skips the action.
                        iCymeroInvItemIdx = Math.Max(0, Math.Min(iCymeroInvItemIdx, (displayInventoryList.Count - 1)));
                        if (iCymeroInvItemIdx < displayInventoryList.Count)
                        {
                            dmItem theItem = displayInventoryList[iCymeroInvItemIdx].myItem;

                            // In selection mode the chosen item goes to the pending effect, and
                            // input handling ends.
                            if (bSelectInventoryItemForEffectMode)
                            {
                                theItem = displayInventoryList[iCymeroInvItemIdx].myItem;

                                ExecuteEffectOnThisItem(theItem);
                                return;
                            }
                            else if (theItem is dmEquippable)
                            {
                                // Holding Alt equips the item to the secondary slot.
                                bool bEquipOnSecondarySlot = theInput.bAltIsDown;
                                EquipHeroItemBasedOnSelectionInEquipmentManager(bEquipOnSecondarySlot);
                            }
                            else if (theItem is dmConsumable)
                            {
                                // Using a consumable closes both the inventory and the game menu.
                                dungeonMans.UseConsumable((dmConsumable)theItem, this);
                                bInventoryMode = false;
                                this.bGameMenuIsOpen = false;
                                return;
                            }


                        }

                    }
                    else
                    {
                        // With the paper doll focused, select removes the item in the highlighted
                        // slot and then refills the list so it reflects the change.
                        if (theRenderer.currentDollPosition != null)
                        {
                            dungeonMans.RemoveItemFromSlot(theRenderer.currentDollPosition.positionName, this);
                            FillAndSortCurrentInventoryTab();
                        }
                    }

                }


            }
        }



    }
}
