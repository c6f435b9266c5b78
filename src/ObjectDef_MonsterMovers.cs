/*
 * Tile-changing actors are defined here: dmChangeTileOnEventActor remembers a target terrain and a
 * trigger tag, and its four subclasses preset that terrain and an event flag. When the hero
 * encroaches on a dmTriggerChangeWalls, it collects each dmChangeTileOnEventActor in the game
 * whose tag equals its own and calls ChangeWhenTriggered on it, which converts the tile under that
 * actor only if the tile is not already the target terrain. Each conversion re-applies terrain and
 * render tiles in the surrounding 3x3 block, and if any actor changed, the trigger rebuilds the
 * level's tile render data. dmLocationOnlyActor's DrawActor only marks the actor as not drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmChangeTileOnEventActor : dmActor
    {
        public string strChangeEmitter = "summoning_poof";
        public TerrainType ttChangeTo;
        public bool bChangeOnBossDeath;
        public bool bChangeOnBossActive;
        public bool bChangeWhenTriggerSteppedUpon;

        // trigger mechanic information
        public string strTriggerTag;
        /// <summary>
        /// Only strTriggerTag comes from the archetype; ttChangeTo and the event flags are set by
        /// the concrete subclass's constructor. The archetype must be a dmChangeTileOnEventActor,
        /// since the result of the as cast is dereferenced directly.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmChangeTileOnEventActor arch = _arc as dmChangeTileOnEventActor;
            strTriggerTag = arch.strTriggerTag;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // init from def
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                // Lowering the key makes the match case-insensitive; if triggertag appears more
                // than once, the last value wins.
                strKey = strKey.ToLowerInvariant();
                if (strKey == "triggertag")
                {
                    strTriggerTag = strValue;
                }

                // onwards!
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // The actor's own sprite is never drawn: the flag is set and base.DrawActor is not
            // called, so only the editor label below can appear.
            bDontDrawMe = true;

            // draw our trigger tag, if we have one, in the editor render                       
            if (theGame.InEditMode() == true && string.IsNullOrEmpty(strTriggerTag) == false)
            {
                theRenderer.DrawString(strTriggerTag, new Vector2(Location.X, Location.Y + 4), Color.White);
            }
        }

        public void ChangeTileWithPoof()
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theMap = theGame.theCurrentLevel;
            if (string.IsNullOrEmpty(strChangeEmitter) == false)
            {
                // strChangeEmitter defaults to summoning_poof; a null or empty name skips the
                // emitter, but the tile still changes.
                theGame.SpawnEmitterFromArchetype(strChangeEmitter).Location = Location;               
            }

            WorldTile theTile = theMap.GetTile(Location);
            theMap.ChangeTileToArchetype(ref theTile, ttChangeTo, false);
            // mark neighbors for update as well
            int iMinY = theTile.iTileID - theMap.WorldSizeX;
            int iMaxY = theTile.iTileID + theMap.WorldSizeX;

            int iStride = theMap.WorldSizeX;
            WorldTile copyTile;            
            for (int i = iMinY; i <= iMaxY; i += iStride)
            {
                copyTile = null;
                copyTile = theMap.GetTile(i - 1);
                if (copyTile != null)
                {
                    // Each tile in the block, centre included, is passed its own current terrain
                    // with the flag true, so its terrain type stays the same while
                    // ChangeTileToArchetype runs on it again.
                    theMap.ChangeTileToArchetype(copyTile.iTileID, copyTile.iTerrain, true);
                }
                copyTile = theMap.GetTile(i);
                if (copyTile != null)
                {
                    theMap.ChangeTileToArchetype(copyTile.iTileID, copyTile.iTerrain, true);
                }
                copyTile = theMap.GetTile(i + 1);
                if (copyTile != null)
                {
                    theMap.ChangeTileToArchetype(copyTile.iTileID, copyTile.iTerrain, true);
                }
            }
            // locate and update the rows to either side
            for (int i = iMinY; i <= iMaxY; i += iStride)
            {
                theMap.CreateSingleRenderTile(i - 1);
                theMap.CreateSingleRenderTile(i);
                theMap.CreateSingleRenderTile(i + 1);
            }
        }

        public bool ChangeWhenTriggered()
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theMap = theGame.theCurrentLevel;
            WorldTile theTile = theMap.GetTile(Location);
            // Returns false when the tile already has the target terrain, so a repeated trigger
            // neither replays the emitter nor touches the tiles.
            if (theTile.iTerrain != ttChangeTo)
            {
                ChangeTileWithPoof();
                return true;
            }
            // no change
            return false;
        }
    }

    public class dmChangeWallToFloorActor : dmChangeTileOnEventActor
    {
        public dmChangeWallToFloorActor()
        {
            ttChangeTo = TerrainType.TT_FLOOR;
            bChangeOnBossDeath = true;
        }
    }

    public class dmChangeFloorToWallActor : dmChangeTileOnEventActor
    {
        public dmChangeFloorToWallActor()
        {
            ttChangeTo = TerrainType.TT_WALL;
            bChangeOnBossActive = true;
        }
    }

    /// <summary>
    /// The two WhenTriggered subclasses are the ones that set bChangeWhenTriggerSteppedUpon;
    /// dmTriggerChangeWalls matches on the tag alone and does not read that flag.
    /// </summary>
    public class dmChangeWallToFloorWhenTriggeredActor : dmChangeTileOnEventActor
    {
        public dmChangeWallToFloorWhenTriggeredActor()
        {
            ttChangeTo = TerrainType.TT_FLOOR;
            bChangeWhenTriggerSteppedUpon = true;
        }
    }

    public class dmChangeFloorToWallWhenTriggeredActor : dmChangeTileOnEventActor
    {
        public dmChangeFloorToWallWhenTriggeredActor()
        {
            ttChangeTo = TerrainType.TT_WALL;
            bChangeWhenTriggerSteppedUpon = true;
        }
    }

    public class dmTriggerChangeWalls : dmUsableActor
    {
        public string strTriggerTag;
        public TerrainType ttChangeBackToOnEditorPulse;

        public override void InitFromArchetype(dmObject _arc)
        {
            dmTriggerChangeWalls arch = _arc as dmTriggerChangeWalls;
            strTriggerTag = arch.strTriggerTag;
            base.InitFromArchetype(_arc);
        }
        
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // init from def
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                if (strKey == "triggertag")
                {
                    strTriggerTag = strValue;
                }

                // onwards!
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
        
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            bDontDrawMe = true;

            // draw our trigger tag, if we have one, in the editor render                       
            if (theGame.InEditMode() == true && string.IsNullOrEmpty(strTriggerTag) == false)
            {
                theRenderer.DrawString(strTriggerTag, new Vector2(Location.X, Location.Y + 4), Color.White);
            }
        }
        
        /// <summary>
        /// Only a dmHero causes any change, yet the method returns true for every encroacher.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // first; only the player can trigger this
            if (encroacher is dmHero)
            {
                dmHero theHero = encroacher as dmHero;
                bool bActivatedAtLeastOnce = false;
                // iterate over all actors, see if their trigger tags match
                List<dmChangeTileOnEventActor> actorsToProcess = new List<dmChangeTileOnEventActor>();
                foreach (dmActor thing in theGame.allActors)
                {
                    dmChangeTileOnEventActor thingAsChange = thing as dmChangeTileOnEventActor;
                    if (thingAsChange != null && thingAsChange.strTriggerTag == strTriggerTag)
                    {
                        actorsToProcess.Add(thingAsChange);
                    }
                }
                // if they do, call their ChangeWhenTriggered method
                foreach (dmChangeTileOnEventActor thing in actorsToProcess)
                {
                    // Using |= rather than || calls ChangeWhenTriggered on every matched actor,
                    // even after one has already returned true.
                    bActivatedAtLeastOnce |= thing.ChangeWhenTriggered();
                }
                if (bActivatedAtLeastOnce)
                {
                    // The whole level's tile render data is regenerated once, and only if at least
                    // one actor changed its tile.
                    theGame.theCurrentLevel.CreateCymeroRenderDataForTiles();
                    theGame.theCurrentLevel.GenerateRenderTiles();
                }
            }
            return true;
        }
    }

    public class dmLocationOnlyActor : dmActor
    {
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            bDontDrawMe = true;
            
        }
    }
}
