/*
 * Keeps a hidden door on a tile until it is found, then turns that tile into floor. A hero
 * stepping on it, or the removal of a parent door it is attached to, calls Reveal. Reveal logs
 * messages, may run a named script, and calls PoofAwayWithoutDoingFullTileUpdate to swap the tile
 * to floor before rebuilding the level's render data. Separately, each round Update lets a nearby
 * hero's dungeon sense build up detection levels. At three levels the door is marked revealed, and
 * DrawActor then shows it as an orange question mark. The parent link is saved as an actor ID and
 * turned back into a reference in PostLoadCleanup.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;

namespace DungeonMans
{
    public class dmSecretDoor : dmUsableActor
    {
        /// <summary>
        /// Gates the per-round detection rolls in Update. Doors without it can only be found by
        /// stepping on them or through a parent.
        /// </summary>
        public bool bCanBeDetected;
        /// <summary>
        /// Means the hero has sensed the door and it is drawn. It does not mean removed; removal is
        /// tracked by bRemove.
        /// </summary>
        public bool bRevealed;
        public int iRoundsUntilNextDetectionAttempt;
        /// <summary>
        /// Detection level built up by Update: 1 and 2 only give hints, and 3 or more reveals the
        /// door.
        /// </summary>
        int iNumberOfTimesDetected;
        public bool bAttachedToParentDoor;
        public dmSecretDoor parentDoor;
        /// <summary>
        /// Holds the saved parent ID only between ReadFromSaveGame and PostLoadCleanup.
        /// </summary>
        int iParentDoorID;
        public string strOnOpening;

        /// <summary>
        /// When set, removing this door also removes secret doors on every neighbouring tile. The
        /// chain continues past any neighbour that has this flag set too.
        /// </summary>
        public bool bOnRevealExposeAllNeighbors;

        public string actionOnOpening;
        public dmSecretDoor()
        {
            // Hidden until bRevealed; DrawActor clears this flag once the door is detected.
            bDontDrawMe = true;
        }

        public override void InitFromArchetype(dmObject _arc) { base.InitFromArchetype(_arc); }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }
        /// <summary>
        /// ReadFromSaveGame reads these elements by position, so their order must stay the same.
        /// pdoorid is 0 when there is no parent. actiononopen is left out when empty, and the
        /// reader checks for it by name.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmSecretDoor");
            writer.WriteElementString("bcanbedetected", bCanBeDetected.ToString());
            writer.WriteElementString("revealed", bRevealed.ToString());
            writer.WriteElementString("battached", bAttachedToParentDoor.ToString());
            if (parentDoor != null)
            {
                writer.WriteElementString("pdoorid", parentDoor.m_id.ToString());
            }
            else
            {
                writer.WriteElementString("pdoorid", "0");
            }
            writer.WriteElementString("openstring", strOnOpening);
            if (!String.IsNullOrEmpty(actionOnOpening))
            {
                writer.WriteElementString("actiononopen", actionOnOpening);
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmSecretDoor")
            {
                reader.Read();
                bCanBeDetected = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bRevealed = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bAttachedToParentDoor = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                iParentDoorID = reader.ReadElementContentAsInt();
                strOnOpening = reader.ReadElementContentAsString();
                // The optional element is only present when an opening action was saved.
                if (reader.Name == "actiononopen")
                {
                    actionOnOpening = reader.ReadElementContentAsString();
                }
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);

        }
        public override void PostLoadCleanup(dmGame theGame)
        {
            // Only doors flagged as attached resolve their ID, so an ID of 0 for unattached doors
            // is never looked up.
            if (bAttachedToParentDoor == true)
            {
                parentDoor = (dmSecretDoor)(dmUtilities.GetGameActorByID(iParentDoorID));
            }
            base.PostLoadCleanup(theGame);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                Reveal((dmHero)encroacher);
            }
 	         return base.EncroachedBy(encroacher, theGame);
        }


        /// <summary>
        /// The bRemove guard makes repeat calls do nothing. Log messages and the script run only
        /// when there is a revealer. Update passes null, so doors that vanish with their parent do
        /// so silently.
        /// </summary>
        public void Reveal(dmCreature revealer)
        {
            if (bRemove == true) return;

            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;
            if (revealer != null)
            {
                theGame.AddStringToLog("^o" + revealer.Name + " discovers a secret door!^7");
                if (!String.IsNullOrEmpty(strOnOpening))
                {
                    theGame.AddStringToLog("^o" + strOnOpening + "^7");
                }
                if (!String.IsNullOrEmpty(actionOnOpening))
                {
                    // Looks up a public static dmUtilities method named "dmscript_" plus
                    // actionOnOpening, and calls it with this door and the revealer as its two
                    // arguments.
                    System.Reflection.MethodInfo theMethod = typeof(dmUtilities).GetMethod("dmscript_" + actionOnOpening);
                    object[] parameters = new object[2] { this, revealer };
                    theMethod.Invoke(null, parameters);
                    
                }
            }
            // The poof only rebuilds render tiles near each removed door. The full regeneration
            // after it covers the whole level, including doors removed through the neighbour
            // chain, before this actor is taken out.
            PoofAwayWithoutDoingFullTileUpdate();
            theLevel.CreateCymeroRenderDataForTiles();
            theLevel.GenerateRenderTiles();
            RemoveMeFromGame(theGame);

            parentDoor = null;
        }

        /// <summary>
        /// Turns the tile into floor, spawns a poof effect and rebuilds the render tiles around it.
        /// It then marks itself removed and, if asked, chains into neighbouring secret doors.
        /// </summary>
        public void PoofAwayWithoutDoingFullTileUpdate()
        {
            if (bRemove == true) return;

            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;

            dmEmitter newEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
            newEmitter.Location = Location;

            WorldTile theTile = theLevel.GetTile(Location);

            theLevel.ChangeTileToArchetype(ref theTile, TerrainType.TT_FLOOR);
            // Tile IDs are row-major, so ±1 steps one column and ±WorldSizeX steps one row. For
            // width 80 and tile 405, this rebuilds 324–326, 404–406 and 484–486, a 3×3 block.
            for (int i = theTile.iTileID - 1; i <= theTile.iTileID + 1; i++)
            {
                theLevel.CreateSingleRenderTile(i - theLevel.WorldSizeX);
                theLevel.CreateSingleRenderTile(i);
                theLevel.CreateSingleRenderTile(i + theLevel.WorldSizeX);
            }

            // bRemove is set before the neighbour pass, so when a chained neighbour reaches back
            // to this door it stops at the guard instead of recursing forever.
            bRemove = true;

            if (bOnRevealExposeAllNeighbors == true)
            {
                // Walks every compass direction from CD_N up to CD_MAX, skipping missing or
                // clipped tiles.
                for (CompassDirection eDir = CompassDirection.CD_N; eDir < CompassDirection.CD_MAX; eDir++)
                {
                    WorldTile neighborTile = theLevel.GetTileNeighbor(Location, eDir);
                    if (neighborTile != null && neighborTile.bClipped == false)
                    {
                        foreach (dmActor neighborObject in neighborTile.CopyContainedObjects())
                        {
                            if (neighborObject is dmSecretDoor)
                            {
                                // make all neighbor doors (and their neighbors) open
                                ((neighborObject as dmSecretDoor)).PoofAwayWithoutDoingFullTileUpdate();
                            }
                        }
                    }
                }
            }
        }


        public override void Update(dmGame theGame)
        {
            base.Update(theGame);
            

            // An attached door vanishes as soon as its parent is removed. The flag is cleared
            // first so this runs only once.
            if (bAttachedToParentDoor == true
                && parentDoor != null
                && parentDoor.bRemove == true)
            {
                bAttachedToParentDoor = false;
                Reveal(null);
                
            }

            // Runs at most once per game round, and only while the door is detectable and not yet
            // revealed.
            if (bProcessedAmbientUpdateThisGameRound == false
                && bCanBeDetected == true
                && bRevealed == false)
            {
                bProcessedAmbientUpdateThisGameRound = true;

                dmHero hero = theGame.dungeonMans;
                // Attempts only count down while the hero is on a dungeon level and closer than 5
                // tiles.
                if (hero != null
                    && theGame.theCurrentLevel is dmDungeonLevel
                    && hero.Location.FlatTileDistanceFrom(Location) < 5)
                {
                    dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;

                    iRoundsUntilNextDetectionAttempt--;
                    // When the counter goes below 0, it is pushed up by 1d12+20, so the next roll
                    // comes 21–32 counted rounds later. Example: counter -1 plus a roll of 25
                    // gives 24.
                    if (iRoundsUntilNextDetectionAttempt < 0)
                    {
                        iRoundsUntilNextDetectionAttempt += dmUtilities.RollDice("1d12+20");
                        int iPreviousDetectLevel = iNumberOfTimesDetected;

                        // Example: dungeon sense 30 plus a d100 of 45 gives 75, which adds one
                        // level. A total of 100 or more adds three, which takes a fresh door
                        // straight to revealed.
                        int iDetectRoll = hero.GetDungeonSenseScore() + dmUtilities.RollDice("1d100");
                        if (iDetectRoll >= 100)
                        {
                            iNumberOfTimesDetected += 3;
                        }
                        else if (iDetectRoll >= 60)
                        {
                            iNumberOfTimesDetected++;
                        }

                        // Messages only appear when the level changed. Any level of 3 or more
                        // gives the final message and sets bRevealed.
                        if (iPreviousDetectLevel != iNumberOfTimesDetected)
                        {
                            if (iNumberOfTimesDetected == 1)
                            {
                                theLevel.AddDungeonSenseMessage(hero.Name + " gets the feeling there's something secret around here...", 1);
                            }
                            else if (iNumberOfTimesDetected == 2)
                            {
                                theLevel.AddDungeonSenseMessage(hero.Name + " is almost certain there's a secret door around here somewhere", 1);
                            }
                            else if (iNumberOfTimesDetected >= 3)
                            {
                                theLevel.AddDungeonSenseMessage(hero.Name + " totally knows where you are, Secret Door! Nice try.", 1);
                                theGame.CreateFloatingText("!!", false, EvlatroColor.Orange, Location, 12, 64);
                                bRevealed = true;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Once revealed, the door is forced visible as an orange "?" character and skips the base
        /// drawing.
        /// </summary>
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            if (bRevealed)
            {
                bDontDrawMe = false;
                drawChar = "?";
                bDrawAsCharacter = true;
                characterColor = EvlatroColor.Orange;
                theRenderer.DrawActor(this, characterColor);
                return;
            }
            base.DrawActor(theGame, theRenderer);
        }
    }
}
