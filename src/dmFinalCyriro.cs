/*
 * Final boss that shows a headline message across the screen and draws a wavy entrance. On death
 * it settles the run: achievements and counters, damage to every Stremf-stealing crystal, a
 * staggered shower of loot, five fixed items sent to the hero, a game-ending portal, and a
 * leaderboard upload when Pay2Lose is purchased. SetNewCyriroMessage sets the text and its timer,
 * Update counts the timer down, and DrawActor shows the text while the timer is positive.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans {
    public class dmFinalCyriro : dmScriptedEventBoss {

        public List<int> list_ProtectedFireballColumns;

        public enum LastCyriroAction {
            none,
            plant_deadpulses,
            prepare_obliteration,
            spawn_monsters,
            prepare_fireballs,
            MAX
        }


        public LastCyriroAction lastAction;
        public bool bHasExecutedStealStremf;
        public int iRoundsUntilNextSpecial;
        public dmParticleEffect lightShieldParticle;

        string strLastFinalCyriroMessage;
        double dLastMessageTimer;
        double dMaxMessageDisplayTime = 5;

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer) {
            base.DrawActor(theGame, theRenderer);
            // PostCreateCleanup sets the wavy time to 12; counting down at 2.75 per unit of frame
            // time, it lasts about 4.4 units, with a slight shake meanwhile.
            if (fWaveyDrawTime > 0) {
                fWaveyDrawTime -= (float)theGame.GameUpdateFrameDeltaTime * 2.75f;
                fActorShake = 0.1f;
            }
            if (dLastMessageTimer > 0 && !string.IsNullOrEmpty(strLastFinalCyriroMessage)) {
                // The message is centered horizontally, 64 pixels from the top, in the Nyala 48
                // font and wrapped at 80% of the window width. The previous font is restored
                // afterwards so later drawing is unaffected.
                var plum = theRenderer.fWindowXSize / 2.0f;
                var theFont = theRenderer.GetActiveFont();
                theRenderer.SetActiveFont(theRenderer.fontNyala48);
                Vector2 v = new Vector2(plum, 64);
                // SetNewCyriroMessage starts the timer at dMaxMessageDisplayTime + 3 (8 seconds), so
                // the text jitters by up to one pixel for the first second and then holds still
                // until the timer reaches zero.
                if (dLastMessageTimer > 7) {
                    v.X += (float)(-1 + dmUtilities.RandomDouble() * 2.0);
                    v.Y += (float)(-1 + dmUtilities.RandomDouble() * 2.0);
                }
                var fMaxWidth = theRenderer.fWindowXSize * 0.80f;
                theRenderer.DrawStringCenteredMultiLine(strLastFinalCyriroMessage, v, Color.White, -1, fMaxWidth);
                theRenderer.SetActiveFont(theFont);
            }
        }

        public void SetNewCyriroMessage(string s) {
            this.strLastFinalCyriroMessage = s;
            this.dLastMessageTimer = dMaxMessageDisplayTime + 3;
        }

        public override void PostCreateCleanup() {
            base.PostCreateCleanup();
            fWaveyDrawTime = 12.0f;
            this.baseAPGainPerTurn = 100;
            this.bClearAllMonstersWhenIDie = true;
        }

        public override void Update(dmGame theGame) {
            base.Update(theGame);
            dLastMessageTimer -= theGame.GameUpdateFrameDeltaTime;
        }

        public override void DropTreasureAndAwardXP(dmActor killer) {
            dmGame theGame = dmUtilities.theGame;

            // The IRONMANS achievement and the headmaster sprite unlock only when the hero has
            // never died; the clear achievement and kill counter always advance.
            if (dmGazetteer.numberOfHeroDeaths == 0) {
                dmChievo.GrantAchievement(AchievementEnum.IRONMANS);
                theGame.AddUnlockedHeroSprite("headmaster");
            }
            dmChievo.GrantAchievement(AchievementEnum.CLEAR_GAME);
            dmGazetteer.iNumTimesDreadCyriroKilled += 1;

            base.DropTreasureAndAwardXP(killer);


            float fTriggerTimer = 0;

            // Every Stremf-stealing crystal still in the update list takes 9001 typeless damage
            // credited to the hero.
            var stremfstealers = theGame.allUpdateActors.Select(x => x as dmStremfStealingCrystal).Where(x => x != null);
            foreach (var x in stremfstealers) {
                x.TakeDamage(new DamageData(9001, DamageTypes.DMG_TYPELESS), theGame.dungeonMans);
            }

            // Exactly 100 drops are queued: indexes 0 to 90 use the generic table (91 items) and
            // 91 to 99 the epic table (9 items). A random point in X 23..36, Y 26..35 is shifted
            // to a nearby tile and checked; when the check fails, i is decremented so that slot is
            // retried. Each drop fires 0.1 after the last, so the shower spans 0 to 9.9.
            for (int i = 0; i < 100; i++) {
                dmItem i1 = null;
                if (i > 90)
                    i1 = dmUtilities.GenerateItemFromMasterTable("epic_loot_master_treasure_table", 15, null, null, null, theGame.theCurrentLevel as dmDungeonLevel, null);
                else
                    i1 = dmUtilities.GenerateItemFromMasterTable("generic_master_treasure_table", 15, null, null, null, theGame.theCurrentLevel as dmDungeonLevel, null);
                WorldTile dest = dmUtilities.GetSuitableNearbyTileForLootToss(new LocValue(dmUtilities.RollDice("1d14 + 22"), dmUtilities.RollDice("1d10 + 25")));
                dest = dmUtilities.IsThisLocationGoodForLootTossing(dest.Location.X, dest.Location.Y, Location, false, false, false);

                if (dest == null) {
                    i--;
                    continue;
                }


                theGame.PrepareDelayedTreasureEvent(i1, this.Location, dest.Location, fTriggerTimer);
                fTriggerTimer += 0.1f;
            }

            fTriggerTimer += 1.0f; // add a little pause before we drop the BIS loot

            // After the pause the timer is 11.0, so the four set pieces and the journal reach the
            // hero's location at 11.0, 11.1, 11.2, 11.3 and 11.4.
            dmItem scro_helmet = theGame.SpawnItemFromArchetype("scroboss_neck", -1);
            theGame.PrepareDelayedTreasureEvent(scro_helmet, this.Location, theGame.dungeonMans.Location, fTriggerTimer);
            fTriggerTimer += 0.1f;

            scro_helmet = theGame.SpawnItemFromArchetype("scroboss_pants", -1);
            theGame.PrepareDelayedTreasureEvent(scro_helmet, this.Location, theGame.dungeonMans.Location, fTriggerTimer);
            fTriggerTimer += 0.1f;

            scro_helmet = theGame.SpawnItemFromArchetype("scroboss_helm", -1);
            theGame.PrepareDelayedTreasureEvent(scro_helmet, this.Location, theGame.dungeonMans.Location, fTriggerTimer);
            fTriggerTimer += 0.1f;

            scro_helmet = theGame.SpawnItemFromArchetype("scroboss_polearm", -1);
            theGame.PrepareDelayedTreasureEvent(scro_helmet, this.Location, theGame.dungeonMans.Location, fTriggerTimer);
            fTriggerTimer += 0.1f;

            scro_helmet = theGame.SpawnItemFromArchetype("scroll_renown_journal", -1);
            theGame.PrepareDelayedTreasureEvent(scro_helmet, this.Location, theGame.dungeonMans.Location, fTriggerTimer);

            // The portal on the boss's tile sends the hero to the overworld and ends the game; the
            // credits flag and the cleared_spire script variable are set alongside it.
            dmGateway g = theGame.SpawnActorFromArchetype("post_boss_portal") as dmGateway;
            g.bSendToOverworld = true;
            g.bThisEndsTheGame = true;
            theGame.dungeonMans.bRollCreditsNow = true;

            theGame.theCurrentLevel.AddObjectToTile(g, this.Location.X, this.Location.Y);
            theGame.dungeonMans.SetScriptVar_Old("cleared_spire", "true");


            if(dmPay2Lose.IsPurchased()) {
                // upload steam score for P2L clears and ironmans clears
            string settingsCode = dmPay2Lose.GetSettingsCode(true);
                // The settings code is parsed as hexadecimal into the score's single detail value,
                // e.g. "1F" becomes 31, and an empty code gives 0. The score is the current
                // brutality, posted to the ironmans board when that mode is on.
                int[] arrChievo = new int[1];
                if(!string.IsNullOrEmpty(settingsCode)) {
                    arrChievo[0] = Convert.ToInt32(settingsCode, 16);
                    theGame.AddStringToConsole("Turned " + settingsCode + " into " + arrChievo[0].ToString());
                } else {
                    arrChievo[0] = 0;
                }
                if (dmGazetteer.bIronmansMode) {
                    theGame.theLeaderboards.theSteamInterface.UploadScore(Leaderboard.highest_p2l_clear_ironmans, dmPay2Lose.GetCurrentBrutality(), arrChievo);

                } else {
                    theGame.theLeaderboards.theSteamInterface.UploadScore(Leaderboard.highest_p2l_clear, dmPay2Lose.GetCurrentBrutality(), arrChievo);

                }
            }
        }

        public override void PromoteToUltraChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel, dmDungeonLevel theLevel) {
            // The base promotion is not called; only the purple glow, a 0.25 draw scale and
            // champion tier 2 are set.
            glowEffectColor = new Color(96, 0, 128, 192);
            fActorDrawScale = 0.25f;
            this.iChampionTier = 2;
        }

    }
}
