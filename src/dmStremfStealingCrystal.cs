/*
 * Stationary monster holding Stremf taken from the hero. Update zeroes its action points before
 * the base update and keeps its threat at 3. On death it permanently adds iStolenStremf back to
 * the hero's base Stremf, recalculates stats, and shows a light-blue effect and a log line.
 */
using Microsoft.Xna.Framework;
using System;

namespace DungeonMans {
    public class dmStremfStealingCrystal : dmMonster {

        public int iStolenStremf;

        public override void Update(dmGame theGame) {
            this.iCurrentAP = 0;
            this.iGeneratedThreat = 3;
            base.Update(theGame);
        }

        public override void DropTreasureAndAwardXP(dmActor killer) {
            base.DropTreasureAndAwardXP(killer);
            dmGame theGame = dmUtilities.theGame;
            var dm = theGame.dungeonMans;
            dm.PermanentlyAdjustBaseStat(CharacterStat.STAT_Stremf, iStolenStremf);
            dm.RecalculateStats();
            var e= theGame.SpawnEmitterFromArchetype("power_up_emitter");
            e.Location = dm.Location;
            e.ModifyVFXColors(Color.LightBlue, Color.LightBlue);
            theGame.AddStringToLog("^5"+dm.Name+"^7 has recovered ^3"+iStolenStremf+" points of stolen Stremf^7!");
        }

        /// <summary>
        /// The base draw uses sprite column 128. When the tile passes the visibility checks, or
        /// debug or fog-of-war drawing bypasses them, the column-64 sprite is drawn one tile above
        /// with a tint that pulses over a cycle of 2 units of glowEffectTimer.
        /// </summary>
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer) {
            sprite.xLoc = 128;
            base.DrawActor(theGame, theRenderer);
            var curtile = theGame.theCurrentLevel.GetTile(Location);
            if (curtile == null){
                return;
            }
            if (!theGame.dungeonMans.bDebugMode && !bDrawUnderFogOfWar) {
                if (!curtile.bExplored) {
                    return;
                }
                if (!curtile.bIsLit) {
                    return;
                }
                if (!curtile.bHasHeroLOS && !curtile.IsWall()) {
                    if (!curtile.bIsLit || !CanDrawInOutOfLOSAsMemory()) {
                        return;
                    }
                }
            }
           
            sprite.xLoc = 64;
            byte alpha = (byte)(127 * Math.Sin(glowEffectTimer * 6.28f * 0.5f));
            alpha += 128;
            Color tint = new Color((int)alpha, (int)alpha, (int)alpha, (int)alpha);
            theRenderer.DrawSpriteToGameCoordinates(sprite, Location.X, Location.Y - 1, sprite.Width, sprite.Height,false,tint);

        }
    }
}
