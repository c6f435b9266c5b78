/*
 * A pickup actor that bobs on the floor, carries an anchored gather effect, and decays on its own
 * after 20. When the hero stands on it, the hero tries to gather it, at most once per turn.
 * Success removes it; a refusal plays a "full" sound and leaves it in place. The per-turn flag is
 * cleared at end-of-turn recovery.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmDeadpulse : dmUpdateActor
    {
        private dmEmitter myEmitter;
        private bool bGatherAttempted;
        public bool bMarkedForExplosion;

        /// <summary>
        /// Must run after Location is set, since the emitter is placed at this actor's Location and
        /// anchored to it.
        /// </summary>
        public void OnCreate()
        {
            myEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_gather_dead");
            myEmitter.Location = Location;
            myEmitter.anchorActor = this;
            myEmitter.vAnchorOffset = new Vector2(-.5f, -.5f);
            strSelfDecay = "20";
            iSelfDecayTimer = 20;
        }

        public override void PlayDespawnPoof()
        {
            //ignore me silly
        }

        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            // The flag blocks repeat gathers within one turn, and the actor still returns true.
            if (bGatherAttempted) {
                return true; // trying again wont reset ur count
            }
            bGatherAttempted = true;
            if (stander != null && stander == theGame.dungeonMans)
            {
                // Only the hero can gather; any other stander just uses up this turn's attempt.
                if(((dmHero)stander).GatherDeadpulse(this))
                    {
                    dmAudio.PlayFX("pickup_deadpulse", 0);
                    RemoveMeFromGame(theGame);
                }
                else {
                    dmAudio.PlayFX("pickup_deadpulse_full", 0);
                }
            }
            return true;
        }

        public override void Update(dmGame theGame)
        {
            // The sprite bobs on a 4-second sine cycle (0.25 Hz), moving the offset between -28
            // and -16 around a centre of -22.
            iVerticalOffsetFromBottomOfSprite = -22 + (int)(6 * Math.Sin(theGame.dTotalGameSeconds * 6.28f * 0.25));
            base.Update(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            base.EndOfTurnRecovery();
            // The base recovery runs first, then the flag reopens so the hero can try again next
            // turn.
            bGatherAttempted = false;
        }

        public override void RemoveMeFromGame(dmGame theGame)
        {
            // Removes the anchored emitter too, so the effect does not outlive the actor.
            if (myEmitter != null) {
                myEmitter.RemoveMeFromGame(theGame);
            }
            
            base.RemoveMeFromGame(theGame);
        }
    }
}
