using System;
using Microsoft.Xna.Framework;

// This class is just the loveable mistake dude.

namespace DungeonMans {
public class dmClumsyTrainee : dmTownsmans {
    /// <summary>
    /// Bumping into another trainee also knocks this one toward it.
    /// </summary>
    public override void Encroach(dmObject target, dmGame theGame) {
        base.Encroach(target, theGame);
        
                // bump another trainee into a new position
        dmClumsyTrainee targetAsTrainee = target as dmClumsyTrainee;
        if (targetAsTrainee != null) {
            Vector2 vDir = (Vector2)target.Location - (Vector2)Location;
            vDir.Normalize();
            BoopTowards(dmUtilities.GetDirectionFromNormalizedVector(vDir));
        }

    }

    // Clumsy trainees should mill around together, occasionally getting into slapstick friendly contact with one another
    public override void UpdateStayNearAnchor(dmGame theGame) {
        // Checks all 8 neighbours. The first adjacent trainee that passes a 1d100 < 50 roll gets a
        // swing, and then the method returns without anchor wandering.
        for (CompassDirection iDir = CompassDirection.CD_N; (int)iDir < 8; iDir++) {
            WorldTile dirTile = theGame.theCurrentLevel.GetTileNeighbor(Location, iDir);

            foreach (dmObject containedObj in dirTile.ContainedObjects()) {
                dmClumsyTrainee otherTrainee = containedObj as dmClumsyTrainee;
                if (otherTrainee != null && dmUtilities.RollDice("1d100") < 50) {
                    // 50% chance to try hitting into the other dude, occasionally with a misfire
                    // depending on direction, fix facing to the trainee
                    if ((int)iDir > 4) {
                        bFacingRight = false;
                    } else if((int)iDir > 0 && (int)iDir < 4) {
                        bFacingRight = true;
                    }
                    // boop towards the trainee
                    BoopTowards(iDir);

                    // do they miss?
                    bool bPlayMissSFX = false;
                    dmHero hero = theGame.dungeonMans;
                    if (hero != null) {
                        // Sound and impact effects play only when the hero is within 4 tiles.
                        if (hero.Location.FlatTileDistanceFrom(Location) < 5) {
                            bPlayMissSFX = true;
                        }
                    }


                    // A 1d100 roll below 60 is a miss, a dodge with no damage; otherwise the
                    // target is juggled.
                    if (dmUtilities.RollDice("1d100") < 60) {
                        //miss..
                        otherTrainee.Juke(16f, CompassDirection.CD_MAX);
                        if (bPlayMissSFX) {
                            dmAudio.PlayFX("weapon_miss");
                        }
                    } else {
                        // hit!.
                        otherTrainee.JuggleMe(3.0f);
                        if (bPlayMissSFX) {
                            dmAudio.PlayFX("weapon_1h_blunt_hit");
                            theGame.SpawnEmitterFromArchetype("blunt_impact_emitter").Location = otherTrainee.Location;
                        }
                    }
                    return; // just try one of these then.
                }
            }

        }
        base.UpdateStayNearAnchor(theGame);
    }
}

}
