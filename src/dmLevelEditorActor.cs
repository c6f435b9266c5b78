/*
 * Editor-placed marker actor. Its definition keys describe what to spawn at its spot: an actor
 * archetype, an encounter, a chest, treasure, a trap or a tree. It is drawn only in edit mode,
 * where a trap shows a red line in its facing direction. Champion rank and trap facing belong to
 * each instance: the editor helpers change them and they are saved. The definition fields come
 * from BuildFromEntityDef and are copied by InitFromArchetype, which leaves rank and facing alone.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmLevelEditorActor : dmActor
    {
        public string stractortospawnArc;
        public bool bShouldSpawnChest;
        public string strEncounterToSpawn;
        /// <summary>
        /// ChangeChampRank keeps this value between 0 and 2.
        /// </summary>
        public int iChampRank;

        public bool bTrapSpawner;
        /// <summary>
        /// ChangeTrapDirection keeps this value between 0 and 7.
        /// </summary>
        public CompassDirection dirTrapFacing;

        public bool bTreasureDrop;
        public string strTrapSprite;
        public bool bActorIsTree;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string eKey = null;
            string eValue = null;
            def.ResetCounter();

            while (def.GetKeyAndValue(ref eKey, ref eValue))
            {
                eKey = eKey.ToLowerInvariant();
                switch (eKey.ToLowerInvariant())
                {
                    // "actortospawn" and "trap_actor" write the same field, so whichever key comes
                    // later in the definition wins.
                    case "actortospawn":
                        stractortospawnArc = eValue.ToLowerInvariant();
                        break;                  
                    case "encounter":
                        strEncounterToSpawn = eValue.ToLowerInvariant();
                        break; 
                    // These flag keys are set by being present; their value is ignored.
                    case "spawnchest":
                        bShouldSpawnChest = true;
                        break; 
                    case "trap_actor":
                        bTrapSpawner = true;
                        stractortospawnArc = eValue.ToLowerInvariant();
                        break;
                    case "trap_sprite":
                        bTrapSpawner = true;
                        strTrapSprite = eValue.ToLowerInvariant();
                        break;
                    case "treasure":
                        bTreasureDrop = true;
                        break;
                    case "actoristree":
                        bActorIsTree = true;
                        break;
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmLevelEditorActor rhs = (dmLevelEditorActor)_arc;
            stractortospawnArc = rhs.stractortospawnArc;
            bShouldSpawnChest = rhs.bShouldSpawnChest;
            strEncounterToSpawn = rhs.strEncounterToSpawn;

            bTrapSpawner = rhs.bTrapSpawner;
            strTrapSprite = rhs.strTrapSprite;

            bTreasureDrop = rhs.bTreasureDrop;
            bActorIsTree = rhs.bActorIsTree;
            base.InitFromArchetype(_arc);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // Outside edit mode the marker is not drawn at all.
            if (theGame.InEditMode() == false)
                return;

            // Drawn under fog of war so the marker stays visible while editing.
            bDrawUnderFogOfWar = true;

            base.DrawActor(theGame, theRenderer);

            if (bTrapSpawner)
            {

                if(!string.IsNullOrEmpty(strTrapSprite))
                {
                    // With a trap sprite, the line runs to the last open tile before a wall and
                    // the sprite is drawn there at half opacity. Without a sprite, the line runs
                    // one direction vector from the tile centre.
                    WorldTile eFoundWall = FindFirstWallInDirection(dirTrapFacing);

                    theRenderer.DrawDebugLine(new Vector2(Location.X + 0.5f, Location.Y + 0.5f), new Vector2(eFoundWall.Location.X + 0.5f, eFoundWall.Location.Y + 0.5f), 2, Color.Red);
                    dmSprite eTrapSprite = theRenderer.GetSpriteByName(strTrapSprite);
                    theRenderer.DrawSpriteToGameCoordinates(eTrapSprite, eFoundWall.Location.X, eFoundWall.Location.Y, 64, 64, false, new Color(0.5f, 0.5f, 0.5f, 0.5f));
                }
                else
                {
                    Vector2 vSourcePoint = new Vector2(Location.X + 0.5f, Location.Y + 0.5f);
                    Vector2 vDestPoint = vSourcePoint + dmUtilities.GetVectorFromCompassDirection(dirTrapFacing);
                    theRenderer.DrawDebugLine(vSourcePoint, vDestPoint, 2, Color.Red);
                }


           }


        }

        /// <summary>
        /// Only champion rank and trap facing are saved; the other fields come from the archetype.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmLevelEditorActor");
            writer.WriteElementString("champrank", iChampRank.ToString());
            writer.WriteElementString("trapfacing", ((int)dirTrapFacing).ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "dmLevelEditorActor"))
            {
                reader.Read();
                // Children are matched by name until the end element, so their order does not
                // matter, and unknown elements are read and discarded.
                while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    string strName = reader.Name.ToLowerInvariant();

                    switch (strName)
                    {
                        case "champrank":
                           iChampRank = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;

                        case "trapfacing":
                            int iCompassDir = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            dirTrapFacing = (CompassDirection)iCompassDir;
                            break;

                        default:
                            reader.ReadElementContentAsString();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Steps from the actor's tile in cdir until the next tile is null, clipped or a wall. It
        /// returns the last open tile, which is the actor's own tile if the way is blocked at once.
        /// </summary>
        public WorldTile FindFirstWallInDirection(CompassDirection cdir)
        {
            wgWorldData eLevel = dmUtilities.theGame.theCurrentLevel;
            WorldTile eCurrentTile = eLevel.GetTile(Location);
            bool bWorking = true;

            while(bWorking)
            {
                WorldTile eNextTile = eLevel.GetTileNeighbor(eCurrentTile, cdir);
                if(eNextTile == null || eNextTile.bClipped || eNextTile.IsWall())
                {
                    bWorking = false;
                    // end with eCurrentTile
                }
                else
                {
                    eCurrentTile = eNextTile;
                }
            }
            return eCurrentTile;
        }

        public void ChangeTrapDirection(int iDelta)
        {
            // Each step moves two enum values, and the result wraps into 0–7. Example: facing 6
            // with delta +1 gives 8, and 8 % 8 = 0; facing 0 with delta -1 gives -2, plus 8 is 6.
            dirTrapFacing = dirTrapFacing + (iDelta * 2);

            while ((int)dirTrapFacing < 0)
            {
                dirTrapFacing = (CompassDirection)((int)dirTrapFacing + 8);
            }

            dirTrapFacing = (CompassDirection)((int)dirTrapFacing % 8);
        }

        /// <summary>
        /// Clamps the rank to 0–2 and sets the matching look. Rank 0 has no glow and a scale of 0.
        /// Rank 1 has a faint red glow. Rank 2 has a stronger purple glow and a scale of 0.25.
        /// </summary>
        public void ChangeChampRank(int iDelta)
        {
            iChampRank = iChampRank + iDelta;
            if (iChampRank <= 0)
            {
                iChampRank = 0;
                bChampionGlowEffect = false;
                glowEffectColor = Color.White;
                fActorDrawScale = 0f;
            }
            else if (iChampRank == 1)
            {
                bChampionGlowEffect = true;
                glowEffectColor = new Color(255, 0, 0, 64);
                fActorDrawScale = 0f;
            }
            else if(iChampRank >= 2)
            {
                bChampionGlowEffect = true;
                glowEffectColor = new Color(96, 0, 128, 192);
                fActorDrawScale = 0.25f;
                iChampRank = 2;
            }


        }
    }
}
