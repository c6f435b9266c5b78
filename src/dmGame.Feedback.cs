/*
 * Handles game-wide tasks: returning to the main menu, uploading player feedback and stats on a
 * background thread, the scroboss quest dialog branch, leaderboard uploads, console warnings,
 * gamepad smart-attack aiming and battle-banner tile effects. PhoneHomeThread is shared state:
 * GoPhoneHome and SendFeedbackMessage each store their worker there, and QuitGame waits on
 * whichever was stored last. Banners register into a list and mark a dirty flag, and
 * GetTilesUnderSpecialBannerEffects rebuilds its cached tile lists only when that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// stops the UI thread until the game can refresh itself. Harmless if game doesn't exist yet.
        /// </summary>
        public void QuitGame()
        {
            // this blocks while waiting for the phone home thread
            if (PhoneHomeThread != null)
            {
                // Polls every 100 ms until the stored upload thread leaves the Running state, so a
                // pending upload gets time to finish before audio and menu state are reset.
                while (PhoneHomeThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            dmPay2Lose.CleanUpOnQuitGame();
            dmAudio.StopEverything();
            
            // Hands control back to the main menu and clears any fade, so the menu is not drawn
            // through a half-finished fade and the cursor is the UI pointer again.
            this.bShowMainMenu = true;
            this.bGameNotLoadedYet = true;
            fadeState = ScreenFadeState.no_fade;
            this.theRenderer.bFadeMode = false;
            this.theInput.SetMouseIconState(MouseActionState.uipointer);
        }

        /// <summary>
        /// starts the gameserver phone-home thread.
        /// </summary>
        public void GoPhoneHome()
        {
            // bPhoneHomeSent is set before the thread starts and nothing here clears it, so only
            // the first allowed call starts a thread.
            if (!bAllowPhoneHome || bPhoneHomeSent)
                return;

            bPhoneHomeSent = true;
            // Stored in PhoneHomeThread so QuitGame can wait for it.
            PhoneHomeThread = new System.Threading.Thread(dmRecordBook.ExecutePhoneHome);
            PhoneHomeThread.Start();
        }

        public void SendFeedbackMessage(bool bSilent)
        {
            // Settings are saved before the upload starts. Reassigning PhoneHomeThread replaces
            // the reference QuitGame waits on.
            WriteSettingsToDisk();
            PhoneHomeThread = new System.Threading.Thread(ThreadSendFeedback);
            PhoneHomeThread.Start();
            // bSilent only suppresses the log line and sound; the upload runs either way.
            if (!bSilent)
            {
                AddStringToLog("^3Feedback Sent via fastest possible bird. Thank you!^7", null, false);
                dmAudio.PlayFX("feedback_bird", 0f);
            }
        }

        /// <summary>
        /// Runs on a background thread and reads all its input from the global game instance and
        /// renderer UI fields. It builds a text report in a local file named after the feedback
        /// type, POSTs that file to the server and deletes it. Any exception is caught and reported
        /// to the console instead of escaping the thread.
        /// </summary>
        public static void ThreadSendFeedback()
        {
            try
            {
                dmGame theGame = dmUtilities.theGame;
                wg2DRenderer r = dmUtilities.theGame.theRenderer;

                Dictionary<string, string> extraData = new Dictionary<string, string>();

                // no ui_strFeedbackCategories entry for endgame, have to make it ourselves
                string feedbackType = null;
                // End-game feedback gets a fixed type name. Otherwise the selected index picks an
                // entry from the category array.
                if (r.ui_bEndGameFeedback)
                {
                    feedbackType = "Endgame";
                }
                else
                {
                    feedbackType = r.ui_strFeedbackCategories[r.ui_iSelectedFeedbackType];
                }

                // write it to disk
                System.IO.FileStream s = new System.IO.FileStream(feedbackType, System.IO.FileMode.Create);
                // The file name is the feedback type, created in the working directory.
                // FileMode.Create truncates an existing file of that name. The same name is later
                // passed to UploadFile and File.Delete.
                System.IO.StreamWriter writer = new System.IO.StreamWriter(s);
                // The message and email lines are written only for a non-empty message, so an
                // empty message also drops the email.
                if (theGame.mainMenu.strFeedbackMessage != null && theGame.mainMenu.strFeedbackMessage != "")
                {
                    writer.Write(theGame.mainMenu.strFeedbackMessage + "\n");
                    writer.Write("Email: " + theGame.mainMenu.strFeedbackEmail + "\n\n");
                }

                // write game data to the file as well
                writer.Write("Player Data: ============== \n");
                // With no hero, the report holds only the header line and the trailing version
                // line.
                if (theGame.dungeonMans != null)
                {
                    dmHero h = theGame.dungeonMans;
                    writer.Write("Name: " + h.GetHeroNameAndTitle(false) + "\n");
                    // The location line is skipped when no level is loaded.
                    if (theGame.theCurrentLevel != null)
                    {
                        writer.Write("Location: " + theGame.theCurrentLevel.levelName + "\n");
                    }
                    writer.Write("Sprite, yloc: " + h.sprite.Name + ", " + h.sprite.yLoc.ToString() + "\n\n");

                    // write out all game data, too
                    string gameData = dmRecordBook.GetGamedataFromHero(h, extraData);
                    // extraData is filled by GetGamedataFromHero but not written to the report
                    // here.
                    writer.Write(gameData);

                    // academy data as well
                    writer.Write("\nAcademy Data: ============== \n");
                    // The generation number is the count of hero deaths.
                    writer.Write("Generation: " + dmGazetteer.numberOfHeroDeaths.ToString() + "\n");
                    writer.Write("Alchemy: " + dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST).ToString() + "\n");
                    writer.Write("Library: " + dmGazetteer.academyProgress.GetLibraryRank().ToString() + "\n");
                    writer.Write("Necromansy: " + dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.NECROMANSY).ToString() + "\n");
                    writer.Write("Proofs: " + dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF).ToString() + "\n");

                    // stats
                    string statsString = "Stats: ";
                    // Writes the first four entries of currentStats, space-separated, e.g. "Stats:
                    // 10 12 8 9 ".
                    for (int i = 0; i < 4; ++i)
                    {
                        statsString += h.currentStats[i].ToString() + " ";
                    }
                    writer.Write(statsString + "\n");
                }

                writer.Write("\n\n Version 1.12.2");
                // The writer must be closed before the upload so the buffered text is flushed into
                // the file.
                writer.Close();
                s.Close();

                // send it to the gameserver
                System.Net.WebClient client = new System.Net.WebClient();
                client.Headers.Add("Content-Type", "binary/octet-stream");
                // If the upload throws, the delete and the flag reset below are skipped and the
                // file stays on disk.
                client.UploadFile(dmRecordBook.GetServerUrl("upload_feedback.php"), "POST", feedbackType);

                // delete the file
                System.IO.File.Delete(feedbackType);

                // The end-game flag is cleared only after a successful upload.
                theGame.theRenderer.ui_bEndGameFeedback = false;
            }
            catch
            {
                dmUtilities.theGame.AddStringToConsole("ThreadSendFeedback failed :( ");
            }
        }

        /// <summary>
        /// Flag order matters: the started flag is checked first, so a quest that was never started
        /// always gets the opening dialog.
        /// </summary>
        void BeginScrobossDiscussion()
        {
            // first time talking to scroboss triggers the quest; several messages in a row
            if (!dmGazetteer.scroboss_bHasStartedQuest)
            {
                dmGazetteer.ScrobossDialog_StartQuest1();
                return;
            }

            // if a player has already completed the quest, they only get one message each time
            if (dmGazetteer.scroboss_bHasFinishedQuest)
            {
                dmGazetteer.ScrobossDialog_QuestIsOver();
                return;
            }

            // otherwise, the player has started the quest, and has not yet finished it, so there is a random chance of several messages
            dmGazetteer.ScrobossDialog_QuestUpdate();
        }

        public void UploadScoreToLeaderboards(Leaderboard board, int iValue)
        {
            theLeaderboards.theSteamInterface.UploadScore(board, iValue);
        }

        /// <summary>
        /// A disposed external window falls back to the in-game console.
        /// </summary>
        public void ConsoleWarning(string s)
        {
            // With the external console open the warning goes there, in red.
            if (externalConsole != null && !externalConsole.IsDisposed)
            {
                externalConsole.PrintWarning(s);
            }
            else
            {
                this.AddStringToConsole(s);
            }
        }

        /// <summary>
        /// Returns the offset from the hero to a chosen adjacent enemy, or a zero vector when there
        /// is no hero or no target. For example, a hero at (5,5) and a target at (6,4) give (1,-1).
        /// </summary>
        public Vector2 GetDirectionForGamepadSmartAttack()
        {
            Vector2 vec = new Vector2(0.0f, 0.0f);
            if (this.dungeonMans == null)
            {
                return vec;
            }

            // find LoS creatures
            List<dmCreature> lCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(this.dungeonMans.Location, 1);
            // remove heroes
            lCreatures.RemoveAll(c => c is dmHero);
            // remove allies
            lCreatures.RemoveAll(c => c.IsFriendOf("allegiance_dungeonmans"));

            if (lCreatures.Count == 0)
                return vec;

            // first, prioritize Hero's last target
            dmCreature enemyToAttack = null;
            // The last target wins if it survived the filters, even if it is dangerous to attack.
            if (lCreatures.Contains<dmActor>(this.dungeonMans.lastTargetedActor))
            {
                enemyToAttack = this.dungeonMans.lastTargetedActor as dmCreature;
            }

            // now prioritize weakest badguys
            if (enemyToAttack == null)
            {
                // Picks the lowest-health creature that is not dangerous to attack. The comparison
                // is strict, so on ties the first one found is kept.
                int weakHealth = int.MaxValue;
                foreach (dmCreature c in lCreatures)
                {
                    if (c.AmIDangerousToAttack())
                        continue;

                    if (c.health < weakHealth)
                    {
                        weakHealth = c.health;
                        enemyToAttack = c;
                    }
                }
            }

            // Reached when every candidate was skipped as dangerous.
            if (enemyToAttack == null)
            {
                return vec;
            }

            vec = (Vector2)(enemyToAttack.Location - this.dungeonMans.Location);
            return vec;
        }

        public void RegisterBattleBanner(dmBattleBanner registerMe)
        {
            // Duplicate registrations are ignored, and the cache is marked dirty only on a real
            // add.
            if (!registeredBannerList.Contains(registerMe))
            {
                registeredBannerList.Add(registerMe);
                this.bBannerTilesDirty = true;
            }
        }

        public void UnregisterBattleBanner(dmBattleBanner removeMe)
        {
            // The cache is marked dirty even if the banner was not registered.
            this.registeredBannerList.Remove(removeMe);
            this.bBannerTilesDirty = true;
        }

        public void GetTilesUnderSpecialBannerEffects(ref List<WorldTile> blockSpawn, ref List<WorldTile> blockTeleport)
        {
            // Both lists are rebuilt from every registered banner only after a register or
            // unregister. Otherwise the cached lists are returned unchanged.
            if (bBannerTilesDirty)
            {
                bannerNoSpawnTiles.Clear();
                bannerNoTeleportTiles.Clear();
                bBannerTilesDirty = false;
                foreach (dmBattleBanner banner in registeredBannerList)
                {
                    if (banner.bPreventSpawning)
                    {
                        dmUtilities.AddAllItemsFrom(bannerNoSpawnTiles, banner.affectedTiles);
                    }

                    if (banner.bPreventTeleporting)
                    {
                        dmUtilities.AddAllItemsFrom(bannerNoTeleportTiles, banner.affectedTiles);
                    }
                }
            }

            // The caller receives the cached list objects themselves, not copies, so their
            // contents are cleared and refilled on the next rebuild.
            blockSpawn = bannerNoSpawnTiles;
            blockTeleport = bannerNoTeleportTiles;
        }
    }
}
