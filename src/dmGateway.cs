using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Steamworks;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A gateway ties a spot on the current map to a destination area, naming it for the hero and
    /// carrying the settings needed to build or reload it.
    /// </summary>
    public class dmGateway : dmUpdateActor
    {
        public string worldArchetypeToLoad;		//basically, the type of worldgen to run to create the new area when the hero goes thru this gateway.
        public int iWorldSeed;					//if the same seed gets passed in twice to world_Create, it will produce the same area both times
        public bool bSendToOverworld;			//used to send us to the overworld when we go thru a staircase up
        public int iDestinationFloor;			//if > 1, the dungeon we generate will start at this floor number 
        public string areaGenerationData;		//when we generate the area for this staircase, read the settings from this file instead of using hardcoded settings

        public string levelName;				//name to use for the new dungeon (to display on gateway when we're standing near it), also passed to maze manager to help init
        public string saveName;					//a unique name to save/reload areas if the hero exits and then returns 
        public WorldGenMazeMan_Manager mazeMan;
        public WorldTile[] adjacentTiles = new WorldTile[8]; //used by some gateways to oblige the world gen code to carve into specific areas

        public int nextAreaThreat;
        public int gatewayIdForLevel;			//unqiue ID for even- if there are multiple gateways on the way back up to the overworld, all but the best matching gateway will be removed
        public GatewayDirection direction;
        private string gatewaySpriteName;
        public bool bIsPortal;                  //portals don't have up/down stairs- instead, they have a cooler graphic and a different verb
        public string strOverworldGatewayEffect;    //an overworld gateway might have a particle effect associated with it (ie, fire & smoke) to indicate the old dungeon isn't cleared
        public LocationStatus dungeonClearedStatus; //we switch our overworld effect when the dungeon in our destination area is cleared
        public string strHandmadeMapToLoad;     //if dest area contains a hand-designed map, the path to load it from
        public string strHandmadeEntryObject;   //or, for things like towns with headers, use this int to pick which entrance we use
        public string strHandmadeDestinationName;   //some gateways, like the Purpleonian tower entry, need consistent names even though their destinations are procedurally generated
        public int locationDataID;   //if the thing we're trying to load in exists in the gazetteer, this is the index into dmGazetteer.everyLocation
        public bool bDreadSpireOverworldGateway;    //don't draw me if the dreadspire isn't revealed
        public bool bThisEndsTheGame;               //if false, add a yes/no prompt before taking the exit
        public bool bSingleUse;                 //if true, we'll destroy ourselves after one use.  currently only used in Dread Mountain

        public dmGateway()
        {
            bSendToOverworld = false;
        }

        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);

            // Draw sort is fixed here, so every gateway sprite gets the same layer whatever the
            // base class sets.
            sprite.drawSort = 0.9f;
        }

        /// <summary>
        /// The gateway block is written before the dmObject block, and ReadFromSaveGame expects
        /// them in that same order.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmGateway");

            writer.WriteElementString("worldArchetype", worldArchetypeToLoad);
            writer.WriteElementString("iWorldSeed", iWorldSeed.ToString());
            writer.WriteElementString("bSendToOverworld", bSendToOverworld.ToString());
            writer.WriteElementString("levelname", levelName);
            writer.WriteElementString("savename", saveName);
            writer.WriteElementString("destinationFloor", iDestinationFloor.ToString());
            writer.WriteElementString("generationDataArchetype", areaGenerationData);
            writer.WriteElementString("threat", nextAreaThreat.ToString());
            writer.WriteElementString("gatewayID", gatewayIdForLevel.ToString());
            writer.WriteElementString("gatewaydir", ((int)direction).ToString());
            // This needs a sprite to be assigned, or saving throws.
            writer.WriteElementString("sprite", sprite.Name);
            writer.WriteElementString("locationDataID", locationDataID.ToString());
            writer.WriteElementString("handcrafted_map", strHandmadeMapToLoad);
            writer.WriteElementString("handcrafted_entryobject", strHandmadeEntryObject);
            writer.WriteElementString("destination_name", strHandmadeDestinationName);
            writer.WriteElementString("isdreadspire", bDreadSpireOverworldGateway.ToString());

            
            writer.WriteEndElement();

            base.WriteToSaveGame(writer); //write out the dmObject stuff
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // If the next element isn't our block, nothing is consumed and reading falls through
            // to the base class.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmGateway")
            {
                reader.Read();
                // Each case must consume its whole element, or this loop never reaches the end
                // element.
                while (reader.NodeType != XmlNodeType.EndElement) 
                {
                    string strKey = reader.Name.ToLowerInvariant();

                    switch (strKey)
                    {
                        case "worldarchetype": worldArchetypeToLoad = reader.ReadElementContentAsString(); break;
                        case "iworldseed": iWorldSeed = dmUtilities.GetIntValue(reader.ReadElementContentAsString()); break;
                        case "bsendtooverworld": bSendToOverworld = dmUtilities.ParseBoolean(reader.ReadElementContentAsString()); break;
                        case "levelname": levelName = reader.ReadElementContentAsString(); break;
                        case "savename": saveName = reader.ReadElementContentAsString(); break;
                        // Unlike the seed above, these are read with the strict XML int parse, so
                        // a non-numeric value throws here.
                        case "destinationfloor": iDestinationFloor = reader.ReadElementContentAsInt(); break;
                        case "generationdataarchetype": areaGenerationData = reader.ReadElementContentAsString(); break;
                        case "threat": nextAreaThreat = reader.ReadElementContentAsInt(); break;
                        case "gatewayid": gatewayIdForLevel = reader.ReadElementContentAsInt(); break;
                        case "gatewaydir": direction = (GatewayDirection)reader.ReadElementContentAsInt(); break;
                        // The name is only stored now; the sprite is attached in PostLoadCleanup,
                        // once loading is finished.
                        case "sprite": gatewaySpriteName = reader.ReadElementContentAsString(); break;
                        case "locationdataid": locationDataID = reader.ReadElementContentAsInt(); break;
                        case "handcrafted_map": strHandmadeMapToLoad = reader.ReadElementContentAsString(); break;
                        case "handcrafted_entryobject": strHandmadeEntryObject = reader.ReadElementContentAsString(); break;
                        case "destination_name": strHandmadeDestinationName = reader.ReadElementContentAsString(); break;
                        case "isdreadspire": bDreadSpireOverworldGateway = dmUtilities.ParseBoolean(reader.ReadElementContentAsString()); break;
                        // "singleuse" is read here, but WriteToSaveGame never writes it, so after
                        // a reload it keeps its default unless an archetype sets it.
                        case "singleuse": bSingleUse = dmUtilities.ParseBoolean(reader.ReadElementContentAsString()); break;


                        // Unknown elements are read and dropped, so older or newer saves with
                        // extra fields still load.
                        default: reader.ReadElementContentAsString(); break;
                    }
                }
                reader.ReadEndElement();
            }

			//tell the game we have to do some more work when we're done loading this level
            bNeedPostLoadCleanup = true;

			//call the base ReadFromSaveGame
			base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// The sprite is looked up by name only now, and "none" or a missing name leaves the sprite
        /// unassigned.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            if (gatewaySpriteName != null && gatewaySpriteName != "none")
            {
                AssignSprite(gatewaySpriteName);
            }

            AdjustOverworldEmitterForDungeonStatus();

            base.PostLoadCleanup(theGame);
        }

        public override void PostCreateCleanup()
        {
            AdjustOverworldEmitterForDungeonStatus();
            base.PostCreateCleanup();
        }

        public override void Update(dmGame theGame)
        {
            //are we supposed to be drawn?
            if (bDreadSpireOverworldGateway)
            {
                bDontDrawMe = !dmGazetteer.bDreadSpireRevealed;
            }

            //see if we need to adjust our overworld emitter (ie, put new smoke effect on it if our song dungeon wasn't cleared)
            AdjustOverworldEmitterForDungeonStatus();

            // This stays empty for non-towns, and the script var is still set, so a stale value
            // never lingers.
            string strProsperityToDisplay = "";
            if (worldArchetypeToLoad == "dmTown")
            {
                GazetteerTownEntry t = dmGazetteer.GetLocationEntry(locationDataID) as GazetteerTownEntry;
                if (t != null)
                {
                    // The text shows only when both levels are positive, for example 2 of 5 gives
                    // "^g2/5".
                    if (t.iMaxShopLevel > 0 && t.iShopLevel > 0)
                    {
                        strProsperityToDisplay = "^g" + t.iShopLevel.ToString() + "/" + t.iMaxShopLevel.ToString();
                    }
                }
            }
            // The var is cleared on map change, so DrawActor never shows a value from a town we've
            // left.
            SetScriptVar_String("town_prosperity_to_display", strProsperityToDisplay, dmScriptVar.EVarFlags_Action.action_clearonmapchange);

            base.Update(theGame);
        }
    
        
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            base.DrawActor(theGame, theRenderer);

            //if we're the gateway the hero is standing on, should we add our prosperity
            if (theGame.currentActivatedGateway == this)
            {
                // The value is read back from the script var that Update set on this same gateway.
                string strProsperityToDisplay = GetScriptVar_String("town_prosperity_to_display");
                if (!string.IsNullOrEmpty(strProsperityToDisplay))
                {
                    theRenderer.SetActiveFont(theRenderer.fontNyala24);
                    Vector2 pos = GetWorldPosition();
                    // The label sits a little right of the gateway and three quarters of a tile
                    // above it in world units, and only then is converted to screen space.
                    pos.X += 0.05f;
                    pos.Y -= 0.75f;
                    pos = theRenderer.GetScreenSpaceFromWorldLocation(pos);
                    theRenderer.DrawString("^l" + strProsperityToDisplay + "^7", pos, Color.White);
                    // The font goes back to the 18-point face afterwards, since the other draw
                    // code uses that as the active font.
                    theRenderer.SetActiveFont(theRenderer.fontNyala18);
                }
            }
        }

        /// <summary>
        /// This keeps the particle effect over a dungeon entrance in step with that dungeon's
        /// status in the gazetteer, and it is called every Update.
        /// </summary>
        public void AdjustOverworldEmitterForDungeonStatus()
        {
            dmGame theGame = dmUtilities.theGame;

            //for now, we only do this on gateways that are dungeon entrances
            if (locationDataID <= 0) { return; }
            GazetteerDungeonEntry d = dmGazetteer.GetLocationEntry(locationDataID) as GazetteerDungeonEntry;
            if (d == null) { return; }

            //if the hero is not in the overworld, don't draw effects
            if (theGame.theCurrentLevel == null || theGame.theCurrentLevel != theGame.theWorld)
            {
                //get rid of any old overworld effect we have
                if (anchoredEffects == null)
                {
                    anchoredEffects = new List<dmParticleEffect>();
                    return;
                }
                else
                {
                    foreach (dmParticleEffect pe in anchoredEffects)
                    {
                        pe.RemoveMeFromGame(theGame);
                    }
                    anchoredEffects.Clear();
                    return;
                }
            }

            // Effects are only rebuilt when the status changes, so calling this every frame
            // doesn't spawn duplicates.
            if (d.status != dungeonClearedStatus)  //if we need to change our emitter
            {
                //remember what the current cleared status is
                dungeonClearedStatus = d.status;

                //get rid of any old effect we have
                if (anchoredEffects == null)
                {
                    anchoredEffects = new List<dmParticleEffect>();
                }
                else
                {
                    foreach (dmParticleEffect pe in anchoredEffects)
                    {
                        pe.RemoveMeFromGame(theGame);
                    }
                    anchoredEffects.Clear();
                }

                //reset the effect we use
                strOverworldGatewayEffect = "";
                switch (dungeonClearedStatus)
                {
                    case LocationStatus.cleared: strOverworldGatewayEffect = "particle_overworld_dungeon_cleared"; break;
                    case LocationStatus.unavenged: strOverworldGatewayEffect = "particle_overworld_dungeon_unavenged"; break;
                    case LocationStatus.visited: strOverworldGatewayEffect = "particle_overworld_dungeon_visited"; break;
                    // Any other status gets no effect at all.
                    default: break;
                }

                //if we have a new one to apply, do it
                if (strOverworldGatewayEffect != "")
                {
                    dmParticleEffect myParticleEffect = theGame.SpawnParticleEffectFromArchetype(strOverworldGatewayEffect);
                    // The new effect is anchored half a tile above the gateway.
                    myParticleEffect.SetAnchorActor(this, new Vector2(0f, -0.5f));
                }
            }
        }

        /// <summary>
        /// This copies the destination settings from the archetype. Seed, threat, gateway ID and
        /// the dreadspire flag are not copied, so they keep their defaults until something else
        /// sets them.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmGateway _gate = (dmGateway)_arc;
            bSendToOverworld = _gate.bSendToOverworld;
            worldArchetypeToLoad = _gate.worldArchetypeToLoad;
            bIsPortal = _gate.bIsPortal;
            areaGenerationData = _gate.areaGenerationData;
            levelName = _gate.levelName;
            strHandmadeMapToLoad = _gate.strHandmadeMapToLoad;
            strHandmadeEntryObject = _gate.strHandmadeEntryObject;
            saveName = _gate.saveName;
            iDestinationFloor = _gate.iDestinationFloor;
            direction = _gate.direction;
            locationDataID = _gate.locationDataID;
            strHandmadeDestinationName = _gate.strHandmadeDestinationName;
            bSingleUse = _gate.bSingleUse;
            base.InitFromArchetype(_arc);
        }

        public override bool OnTouchHero(ref dmActor hero, dmGame theGame)
        {
            //are we accessible yet?
            if (bDreadSpireOverworldGateway)
            {
                if (dmGazetteer.bDreadSpireRevealed == false)
                {
                    // Returning true with no log line means a hidden dreadspire gateway does
                    // nothing when touched.
                    return true; //touching us does nothing until we're accessible
                }
            }


            //remember that the hero is standing on us
            hero.standingOnGateway = this;
            theGame.currentActivatedGateway = this;

            string strPreviousAreaName = "";

            // The floor name comes from the current level, and a null result falls back to
            // levelName.
            if (direction == GatewayDirection.down)
            {
                strPreviousAreaName = theGame.theCurrentLevel.GetNameOfNextFloor();
            }
            else if (direction == GatewayDirection.up)
            {
                strPreviousAreaName = theGame.theCurrentLevel.GetNameOfPreviousFloor();
            }

            if (strPreviousAreaName == null) { strPreviousAreaName = levelName; }
            // A handmade destination name, checked below, overrides even this overworld name.
            if (bSendToOverworld && bIsPortal) { strPreviousAreaName = "The Overworld"; }


   
            //if we have a hand-specified destination name, use that
            if (!string.IsNullOrEmpty(strHandmadeDestinationName))
            {
                strPreviousAreaName = strHandmadeDestinationName;
            }
            

            if (bIsPortal)
            {
                theGame.AddStringToLog("You are standing near a magical portal to ^5" + strPreviousAreaName + "^D.", null, false);
            }
            else
            {
                theGame.AddStringToLog("You are standing outside ^5" + strPreviousAreaName + "^D.", null, false);
            }
            return true; 
        }

        /// <summary>
        /// Name priority runs handmade name first, then levelName on the overworld, then the next
        /// or previous floor name, then levelName.
        /// </summary>
        public override void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true)
        {
            dmGame theGame = dmUtilities.theGame;			

            if (!string.IsNullOrEmpty(strHandmadeDestinationName))
            {
                strName = strHandmadeDestinationName;
            }
            else if (dmUtilities.theGame.dungeonMans != null && dmUtilities.theGame.dungeonMans.bIsInOverworld)
            {
                //kludge: if we're in the overworld, always display our default name
                strName = levelName;
            }
            else
            {
                if (direction == GatewayDirection.down)
                {
                    strName = theGame.theCurrentLevel.GetNameOfNextFloor();
                }
                else if (direction == GatewayDirection.up)
                {
                    strName = theGame.theCurrentLevel.GetNameOfPreviousFloor();
                }

                if (strName == null)
                {
                    strName = levelName;
                }

                if (bSendToOverworld && bIsPortal) { strName = "A portal to the Overworld"; }
            }

                if (theGame.dungeonMans != null && bUseStringColoring)
                {
                    // The colour comes from how far the area's threat is above or below the hero's
                    // level, for example threat 7 at level 5 gives +2.
                    strName = dmUtilities.ConvertStringToColoredThreatString(strName, nextAreaThreat - theGame.dungeonMans.iLevel);
                }
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();

                switch (strKey)
                {
                    case "gatewayclass": worldArchetypeToLoad = strValue; break;
                    case "bsendtooverworld": bSendToOverworld = dmUtilities.ParseBoolean(strValue); break;
                    case "isportal": bIsPortal = dmUtilities.ParseBoolean(strValue); break;
                    case "areagen": areaGenerationData = strValue; break;
                    case "mapname": levelName = strValue; break;
                    case "handmade_map": strHandmadeMapToLoad = strValue; break;
                    case "handmade_dest": strHandmadeEntryObject = strValue; break;
                    case "savename": saveName = strValue; break;
                    case "destfloornum": iDestinationFloor = dmUtilities.GetIntValue(strValue); break;
                    // Any direction value other than "up" or "down" leaves direction as it was.
                    case "direction": if (strValue.ToLower() == "down") { direction = GatewayDirection.down; } else if (strValue.ToLower() == "up") { direction = GatewayDirection.up; } break;
                    case "location_id": locationDataID = dmUtilities.GetIntValue(strValue); break;
                    case "destination_name": strHandmadeDestinationName = strValue; break;
                }
                // Keys not listed here are skipped, and the base class reads the name from the
                // same def.
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }
    }
}
