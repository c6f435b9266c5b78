/*
 * A flurry attack in which the invoker picks an adjacent enemy, both creatures are juggled and
 * shaken, and a chain of delayed attacks is queued against the enemy. The continue variant re-runs
 * the same script from the invoker's position toward the defender.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        #region special effects triger fury

        public object dmscript_triger_fury(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            if (theLevel == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            if (theLevel.GetTile(endLoc) == null)
            {
                bScriptSucceeded = false;
                return false;
            }


            dmCreature creature = (dmCreature)invoker;
            if (creature == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // now find a sucker!
            dmCreature victim = null;
            WorldTile curTile = theLevel.GetTile(creature.Location);
            // Checks each neighbor that exists and is not clipped. The last creature found whose
            // allegiance the invoker counts as an enemy becomes the victim.
            for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir++)
            {
                WorldTile testTile = theLevel.GetTileNeighbor(curTile, dir);
                if (testTile != null && !testTile.bClipped)
                {
                    foreach (dmActor testActor in testTile.ContainedObjects())
                    {
                        if (testActor is dmCreature)
                        {
                            dmCreature testVictim = (dmCreature)testActor;
                            if (creature.IsEnemyOf(testVictim.strMyAllegiance))
                            {
                                victim = testVictim;
                            }
                        }
                    }
                }
            }


            //if we didn't find anyone, we can't hit!
            if (victim == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // get the damage
            List<DamageData> damList = creature.GetNaturalMeleeAttacks(false);
            // Only checks that a first natural melee attack exists.
            if (damList == null || damList.Count < 1 || damList[0] == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // Juggle values are 2 for the attacker and 3 for the victim, and only the victim's
            // call passes true.
            creature.JuggleMe(2, false);
            victim.JuggleMe(3, true);

            creature.fActorShake += 1;
            victim.fActorShake += 1;

            // The opening attack is queued with no delay and the fury emitter.
            theGame.PrepareDelayedAttack(creature, victim, false, false, null, "emitter_triger_fury", null, 0);
            
            //do additional attacks
            fDamageMod = -0.60f; //additional attacks are weaker, because we're delaying 1 second now.
            for (float f = 0.2f; f < 1.1f; f+=0.1f)
                theGame.PrepareDelayedAttack(creature, victim, true, false, null, null, null, f).power = this;

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_triger_fury_continue(dmActor invoker, dmActor defender, dmAttackRecord payload)
        {
            // Ignores the payload and passes the invoker's location as the start and the
            // defender's as the target; the main script still picks its victim from the neighbors
            // on its own.
            return dmscript_triger_fury(invoker, invoker.Location, defender.Location);
        }
        #endregion

    }
}
