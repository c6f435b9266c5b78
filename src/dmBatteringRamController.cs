/*
 * Drives a battering ram actor that carries up to four escorting creatures toward higher X one
 * tile per step and, once it reaches its destination, rams a castle door again and again.
 * AssignRamsmens links the escorts to the ram. Each Update drops dead escorts, spends action
 * points as countdown rounds, and then rams, steps or idles. Stepping first clears the tiles ahead
 * through ClearFrontOfRam. The door and escorts are saved as actor ids and turned back into
 * references in PostLoadCleanup.
 */
using Microsoft.Xna.Framework;
using Steamworks;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans {
    public class dmBatteringRamController : dmMonster {

        public dmBatteringRamController(){
            this.bDontSwapWithHero = true;
            this.bCanNeverBeTossed = true;
        }

        int iRoundsUntilNextMove;
        dmCreature[] ramsmens;
        int[] iRamsmensIDs;
        int iMensAlive;
        public LocValue ramDestination;
        public dmCastleDoor mainDoorTarget;
        int iMainDoorTargetID;
        /// <summary>
        /// Slots are fixed: 0 NE, 1 SE, 2 SW, 3 NW, matching the offsets used when the ram moves in
        /// Update. The array is reused, so a null argument leaves whatever that slot already held,
        /// while iMensAlive counts only the non-null arguments; Update recounts from the array
        /// before using the count.
        /// </summary>
        public void AssignRamsmens(dmCreature NE, dmCreature SE, dmCreature SW, dmCreature NW) {
            iMensAlive = 0;
            if (ramsmens == null) {
                ramsmens = new dmCreature[4];
            }
            if (NE != null) {
                ramsmens[0] = NE;
                iMensAlive++;
            }
            if (SE != null) {
                ramsmens[1] = SE;
                iMensAlive++;
            }
            if (SW != null) {
                ramsmens[2] = SW;
                iMensAlive++;
            }
            if (NW != null) {
                ramsmens[3] = NW;
                iMensAlive++;
            }

            // Anchoring lets ClearFrontOfRam skip the escorts, and the flags keep them from
            // moving, swapping or being tossed, so they move only when the ram places them.
            for (int i = 0; i < 4; i++) {
                if (ramsmens[i] != null) {
                    ramsmens[i].anchorActor = this;
                    ramsmens[i].bNeverMoveUnlessToldToBySomeoneElse = true;
                    ramsmens[i].bCanNeverBeTossed = true;
                    ramsmens[i].bDontSwapWithHero = true;
                }
            }
        }

        public override void Update(dmGame theGame) {
            if (this.ramsmens == null) {
                this.bActivated = false;
                return;
            } else {
                this.bActivated = true;
            }
            // Escorts that are dead or flagged for removal are dropped from their slot for good,
            // so the count reflects living escorts only; a removed door target is cleared the same
            // way.
            iMensAlive = 0;
            for (int i = 0; i < 4; i++) {
                if (ramsmens[i] != null) {
                    if (ramsmens[i].bRemove || ramsmens[i].bDead) {
                        ramsmens[i] = null;
                    } else {
                        iMensAlive++;
                    }
                }
            }
            if(mainDoorTarget != null && mainDoorTarget.bRemove) {
                mainDoorTarget = null;
            }
            // Outside a world update tick, while waiting on input or a delay, or with zero action
            // points, only the common actor update runs.
            if (!theGame.bUpdateWorldThisTick || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate || this.iCurrentAP == 0) {
                UpdateActorUpdate(theGame);
                return;
            }
            int moveRight = 0;
            // Each 100 AP, or any part of it, burns one countdown round; e.g. 250 AP loops three
            // times, leaving -50 AP and three fewer rounds.
            while (this.iCurrentAP > 0) {
                iRoundsUntilNextMove--;
                this.iCurrentAP -= 100;
            }
            if (iRoundsUntilNextMove <= 0) {
                // At the destination with a door and living escorts, the door is rammed with 10
                // per escort (four escorts pass 40) and the wait is 2 rounds. Otherwise, if any
                // escort lives, the ram clears ahead and steps, waiting 7 minus the escort count
                // (3 rounds with four escorts, 6 with one). With no escorts the wait is 0.
                if(this.Location == this.ramDestination && mainDoorTarget != null && iMensAlive > 0) {
                    mainDoorTarget.BeRammed(iMensAlive * 10, this);
                    this.fActorShake = 0.5f;
                    iRoundsUntilNextMove = 2;
                } else if (iMensAlive > 0) {
                    moveRight++;
                    ClearFrontOfRam(new LocValue(this.Location.X + moveRight + 1, this.Location.Y));
                    iRoundsUntilNextMove = 7 - iMensAlive;
                } else {
                    iRoundsUntilNextMove = 0;
                }
                // The wait is charged as negative AP, e.g. 3 rounds gives -300, so AP must climb
                // above zero again before the countdown loop runs.
                this.iCurrentAP = iRoundsUntilNextMove * -100;
            }

            if(moveRight != 0) {
                // Escorts go to the diagonal tiles around the ram's location as read after its own
                // move call: NE and SE one column ahead, SW and NW one column behind.
                theGame.MoveActorToTile(this, this.Location.X + moveRight, this.Location.Y);
                if (ramsmens != null) {
                    if (ramsmens[0] != null) theGame.MoveActorToTile(ramsmens[0], this.Location.X + 1, this.Location.Y - 1);
                    if (ramsmens[1] != null) theGame.MoveActorToTile(ramsmens[1], this.Location.X + 1, this.Location.Y + 1);
                    if (ramsmens[2] != null) theGame.MoveActorToTile(ramsmens[2], this.Location.X - 1, this.Location.Y + 1);
                    if (ramsmens[3] != null) theGame.MoveActorToTile(ramsmens[3], this.Location.X - 1, this.Location.Y - 1);
                }
            }
        }

        /// <summary>
        /// The 5-by-3 box spans X-3..X+1 and Y-1..Y+1 around frontOfRam. Update passes the ram's
        /// X+2, so the box runs from one column behind the ram to three ahead. Walls, the ram, its
        /// anchored escorts and castle doors are skipped. Actors are gathered first and tossed
        /// afterwards, so moving them never changes the tile contents being iterated.
        /// </summary>
        public void ClearFrontOfRam(LocValue frontOfRam) {
            var theGame = dmUtilities.theGame;
            dmDungeonLevel theLevel = theGame.theCurrentLevel as dmDungeonLevel;

            var tiles = new List<dmActor>();
            for(int i = -3; i <= 1; i++) {
                for(int j = -1; j <= 1; j++) {
                    LocValue toTest = frontOfRam;
                    toTest.X += i;
                    toTest.Y += j;
                    WorldTile tile = theLevel.GetTile(toTest);
                    if (tile != null && !tile.IsWall()) {
                        foreach (dmActor a in tile.ContainedObjects()) {
                            if (a is dmCreature && ((dmCreature)a).anchorActor == this) {
                                continue;
                            }
                            if (a != this && !(a is dmCastleDoor)) {
                                tiles.Add(a);
                            }
                        }
                    }
                }
            }

            // Each gathered actor jumps to a destination found from its tile and the ram's
            // location. A blunt impact effect plays (the shaking variant only for the hero), and a
            // random bark goes to the log.
            foreach(dmActor a in tiles) {
                WorldTile toLoc = dmUtilities.FindJumpOrTossDestination(theLevel, theLevel.GetTile(a.Location), this.Location, 3, "1d3-2x3d4+5");
                dmEmitter e = null;
                if (a is dmHero) {
                    e = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter");
                } else {
                    e = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter_noshake");
                }
                e.Location = a.Location;
                dmUtilities.CreatureSpecialMovement(a, toLoc, 7.5f, theGame, SpecialMovementType.Jump, true, a);
                string s = dmUtilities.RollOnTable("ramsmans_move_actor_bark");
                theGame.AddStringToLog("Ramsmans shouts ^3'" + s + "'^7");
            }
        }


        /// <summary>
        /// Writes the door id (0 for none), the escort ids as r0 to r3 (-1 for an empty slot) and
        /// the destination, then the base actor's data after this element; ReadFromSaveGame reads
        /// in exactly this order.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer) {
            writer.WriteStartElement("dmBatteringRamController");
            if (this.mainDoorTarget != null) {
                writer.WriteElementString("mdt", mainDoorTarget.m_id.ToString());
            } else {
                writer.WriteElementString("mdt", "0");
            }
            for(int i = 0; i < 4; i++) {
                string s = (ramsmens != null && ramsmens[i] != null) ? ramsmens[i].m_id.ToString() : "-1";
                writer.WriteElementString("r" + i.ToString(), s);
            }

            ramDestination.WriteToXMLFile(ref writer);
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Steps into the element and reads back the sequence WriteToSaveGame wrote; the ids are
        /// only stored here and become actor references in PostLoadCleanup, where a door id of 0
        /// means no target.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame) {
            if (reader.NodeType == XmlNodeType.Element) {
                if (reader.Name == "dmBatteringRamController") {
                    reader.Read();
                    this.iMainDoorTargetID = reader.ReadElementContentAsInt();
                    iRamsmensIDs = new int[4];
                    for (int i = 0; i < 4; i++) {
                        iRamsmensIDs[i] = reader.ReadElementContentAsInt();
                    }
                    ramDestination.ReadFromXMLFile(reader);
                    reader.ReadEndElement();
                }
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame) {
            if(iRamsmensIDs != null) {
                AssignRamsmens(
                    dmUtilities.GetGameActorByID(iRamsmensIDs[0]) as dmCreature, 
                    dmUtilities.GetGameActorByID(iRamsmensIDs[1]) as dmCreature, 
                    dmUtilities.GetGameActorByID(iRamsmensIDs[2]) as dmCreature, 
                    dmUtilities.GetGameActorByID(iRamsmensIDs[3]) as dmCreature
                    );
                base.PostLoadCleanup(theGame);
            }
            if(iMainDoorTargetID != 0) {
                this.mainDoorTarget = dmUtilities.GetGameActorByID(iMainDoorTargetID) as dmCastleDoor;
            }
        }

    }
}
