/*
 * Models a lootable, breakable container actor. An unopened container fills a list of items from a
 * treasure table only at the moment it is opened or broken, gives them to the opener or tosses
 * them onto nearby tiles, and then switches to an exhausted state. Opening happens either through
 * use (UsedByActor) or through damage that brings health to zero (TakeDamage); both run
 * GenerateContents, then OpenMe, which ends in Exhaust. bExhausted is the shared state: it is
 * saved as the "open" element, blocks repeat opening and crushing, and decides in PostLoadCleanup
 * whether the open or the idle look is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace DungeonMans
{
    public class dmContainer : dmUsableActor
    {
        /// <summary>
        /// Name of the master table GenerateContents draws from; null or empty means the container
        /// yields no items. It is lowercased when read from an entity def.
        /// </summary>
        public string treasureTable;
        /// <summary>
        /// Number of draws GenerateContents makes. Null results are skipped, so the container can
        /// end up with fewer items, and zero or a negative value gives none.
        /// </summary>
        public int numItems = 1;
        public int iTreasureRank;
        /// <summary>
        /// Holds generated items only between GenerateContents and Exhaust, which clears it. It is
        /// not written to the save game; items are created only when the container opens.
        /// </summary>
        private List<dmItem> Contents;
        /// <summary>
        /// True once opened or broken. While true, use, crushing and damage no longer open the
        /// container.
        /// </summary>
        public bool bExhausted;
        public bool bBlockWhenOpen;
        public string strEmitterOnOpen;
        public string strExhaustAnim;
        public string strSfxBreak;
        public string strSfxOpen;
        /// <summary>
        /// A nonzero value marks the container as an academy bookstand. OpenMe uses it as a
        /// one-based index, so ID 3 sets academyBookstandsLooted[2].
        /// </summary>
        public int iBookstandID;
        public bool bSpawnContentsOnLocation;
        public string strLoopingUnopenedEmitter;


        public dmContainer()
        {
            Contents = new List<dmItem>();
        }

        /// <summary>
        /// Copies the archetype's settings after the base copy, and the cast assumes the archetype
        /// is a dmContainer. numItems, iTreasureRank and iBookstandID are not copied here, so they
        /// keep their current values.
        /// </summary>
        public override void InitFromArchetype( dmObject _arc )
        {
            base.InitFromArchetype( _arc );
            dmContainer arc = ( dmContainer )_arc;
            bExhausted = arc.bExhausted;
            treasureTable = arc.treasureTable;
            strEmitterOnOpen = arc.strEmitterOnOpen;
            strExhaustAnim = arc.strExhaustAnim;
            bSpawnContentsOnLocation = arc.bSpawnContentsOnLocation;
            strSfxBreak = arc.strSfxBreak;
            strSfxOpen = arc.strSfxOpen;
            strLoopingUnopenedEmitter = arc.strLoopingUnopenedEmitter;
            bBlockWhenOpen = arc.bBlockWhenOpen;
            // A missing or empty sound name falls back to a default effect name, so the later
            // PlayFX calls always get a name.
            if ( strSfxBreak == null || strSfxBreak == "" )
            {
                strSfxBreak = "generic_break";
            }
            if ( string.IsNullOrEmpty( strSfxOpen ) )
            {
                strSfxOpen = "open_chest";
            }
        }

        /// <summary>
        /// Writes this class's block first and the base block after it; ReadFromSaveGame consumes
        /// them in the same order.
        /// </summary>
        public override void WriteToSaveGame( EvlatroWriter_XML writer )
        {
            writer.WriteStartElement( "dmContainer" );
            writer.WriteElementString( "treasuretable", treasureTable );
            // bool.ToString gives "True" or "False", and this lowercases it to "true" or "false".
            writer.WriteElementString( "open", bExhausted.ToString().ToLowerInvariant() );
            writer.WriteElementString( "bookstandid", iBookstandID.ToString() );
            writer.WriteElementString( "treasurerank", iTreasureRank.ToString() );
            writer.WriteElementString( "numitems", numItems.ToString() );

            writer.WriteEndElement();
            base.WriteToSaveGame( writer );
        }

        /// <summary>
        /// Reads the dmContainer block only if the reader is positioned on it; otherwise it leaves
        /// the reader alone and goes straight to the base reader. Children are matched by name, so
        /// their order inside the block doesn't matter.
        /// </summary>
        public override void ReadFromSaveGame( XmlReader reader, dmGame theGame )
        {
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "dmContainer" )
            {
                // Steps past the start tag onto the first child.
                reader.Read();
                while ( reader.NodeType != XmlNodeType.EndElement )
                {
                    switch ( reader.Name )
                    {
                        case "treasuretable":
                            treasureTable = reader.ReadElementContentAsString();
                            break;
                        case "open":
                            bExhausted = dmUtilities.ParseBoolean( reader.ReadElementContentAsString() );
                            break;
                        case "bookstandid":
                            iBookstandID = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "treasurerank":
                            iTreasureRank = dmUtilities.GetIntValue( reader.ReadElementContentAsString() );
                            break;
                        case "numitems":
                            numItems = dmUtilities.GetIntValue( reader.ReadElementContentAsString() );
                            break;
                        default:
                            // Unknown children are read and discarded so the loop keeps advancing;
                            // otherwise an unrecognised element would never be consumed.
                            reader.ReadElementContentAsString();
                            break;

                    }
                }
                // Consumes the closing tag so the base class starts reading at its own block.
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame( reader, theGame );
        }

        /// <summary>
        /// Returns false whenever the base refuses. Otherwise it returns true, even for an
        /// exhausted container, in which case nothing more happens. The contents must be generated
        /// before OpenMe hands them out.
        /// </summary>
        public override bool UsedByActor( dmActor user, dmGame theGame )
        {
            if ( !base.UsedByActor( user, theGame ) )
            {
                return false;
            }
            if ( !bExhausted )
            {
                GenerateContents();
                this.OpenMe( user, theGame );
                dmAudio.PlayFX( strSfxOpen, 0.0f );
            }
            return true;
        }

        /// <summary>
        /// Only an unopened container that can take damage gets flagged; Update later finds the
        /// matching particle effect and applies the damage.
        /// </summary>
        public override bool MarkForCrushing( dmActor crusher )
        {
            if ( bExhausted )
                return false;

            if ( !bCanTakeDamage )
            {
                return false;
            }
            bMarkedForCrushing = true;
            return true;
        }

        /// <summary>
        /// Uses the global game and the tile under the container, which stays null when there is no
        /// current level, and appends each generated item to Contents. Example: numItems 3 with one
        /// null draw leaves two items.
        /// </summary>
        private void GenerateContents()
        {
            if ( treasureTable == null || treasureTable == "" )
            {
                return;
            }

            dmGame theGame = dmUtilities.theGame;

            wgWorldData worldData = theGame.theCurrentLevel;
            WorldTile tile = null;
            if ( worldData != null )
            {
                tile = worldData.GetTile( Location );
            }

            for ( int i = 0; i < numItems; ++i )
            {
                dmItem item = dmUtilities.GenerateItemFromMasterTable( treasureTable, iTreasureRank, null, null, tile, theGame.theCurrentLevel as dmDungeonLevel );
                if ( item != null )
                {
                    Contents.Add( item );
                }
            }
        }

        /// <summary>
        /// Walks Contents backwards so RemoveAt doesn't shift items that are still to be visited.
        /// It either schedules every item as a delayed toss to a nearby tile, or offers each item
        /// to the user. Items the user can't take stay in Contents until Exhaust clears the list.
        /// Afterwards it exhausts the container, spawns the open emitter and records a looted
        /// bookstand.
        /// </summary>
        public virtual void OpenMe( dmActor user, dmGame theGame )
        {
            if ( Contents != null )
            {
                float fDelayTime = 0.0f;
                for ( int i = Contents.Count - 1; i >= 0; --i )
                {
                    if ( bSpawnContentsOnLocation )
                    {
                        WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( Location );
                        theGame.PrepareDelayedTreasureEvent( Contents[i], Location, tile.Location, fDelayTime );
                        // Staggers the tosses: with three items the delays are 0.0, 0.1 and 0.2,
                        // and the last item in the list goes first.
                        fDelayTime += 0.1f;
                    }
                    else
                    {
                        // We do it this way so character weight can be checked.
                        if ( user != null && user.TryPickupItem( Contents[i], 1 ) )
                        {
                            // The item is removed only after a successful pickup, so the log names
                            // an item that was actually received.
                            theGame.AddStringToLog( user.Name + " receives ^3" + Contents[i].GetName() + "^7 from the " + Name );
                            Contents.RemoveAt( i );
                        }
                    }
                }
            }
            // Runs even when Contents is empty, so an empty container still ends up exhausted.
            this.Exhaust( user, theGame );
            if ( strEmitterOnOpen != null )
            {
                dmEmitter emitter = theGame.SpawnEmitterFromArchetype( strEmitterOnOpen );
                emitter.Location = Location;
            }
            if ( iBookstandID != 0 )
            {
                // Converts the one-based ID to an array index, then saves all game data straight
                // away so the looted flag is stored.
                dmGazetteer.academyBookstandsLooted[iBookstandID - 1] = true;
                theGame.SaveAllGameData();
            }
        }

        /// <summary>
        /// Marks the container spent and drops any remaining items. A hero whose
        /// enabledClassFeatures has the 0x40000000 bit set may throw the container. If the throw
        /// succeeds, the container is removed from the game and the return skips the visual change
        /// and the blocking update below.
        /// </summary>
        public virtual void Exhaust( dmActor user, dmGame theGame )
        {
            bExhausted = true;
            Contents.Clear();

            // If the actor who opened this is capable of tossing it at others...
            if ( user != null && user is dmHero )
            {
                dmHero usingHero = user as dmHero;
                if ( ( usingHero.enabledClassFeatures & 0x40000000UL ) != 0 )
                {
                    bool bSuccess = usingHero.TossUsedBreakableObjectAtNearbyTarget( this );
                    if ( bSuccess )
                    {
                        RemoveMeFromGame( theGame );
                        return;
                    }
                }
            }

            if ( strExhaustAnim != null )
            {
                sprite.PlayAnim( strExhaustAnim, theGame.theRenderer );
            }
            else
            {
                // Without an exhaust animation, the sprite's xLoc moves 64 further to give the
                // opened look; PostLoadCleanup repeats the same step after a load.
                sprite.xLoc = sprite.xLoc + 64;
            }
            // An open container blocks its tile only if bBlockWhenOpen is set.
            bBlockTileEntry = bBlockWhenOpen;
        }

        /// <summary>
        /// Matches entity-def keys case-insensitively and lowercases every value, so table,
        /// emitter, animation and sound names are stored in lowercase. Unknown keys are ignored.
        /// ResetCounter makes the loop start at the first pair, and the base def is read after the
        /// loop.
        /// </summary>
        public override void BuildFromEntityDef( dvDefInfo def )
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while ( def.GetKeyAndValue( ref strKey, ref strValue ) )
            {
                strKey = strKey.ToLowerInvariant();
                switch ( strKey )
                {
                    case "bexhausted":
                        bExhausted = dmUtilities.ParseBoolean( strValue.ToLowerInvariant() );
                        break; 
                    case "block_when_open":
                        bBlockWhenOpen = dmUtilities.ParseBoolean( strValue.ToLowerInvariant() );
                        break;
                    case "open_emitter":
                        strEmitterOnOpen = strValue.ToLowerInvariant();
                        break;
                    case "open_anim":
                        strExhaustAnim = strValue.ToLowerInvariant();
                        break;
                    case "treasuretable":
                        treasureTable = strValue.ToLowerInvariant();
                        break;
                    case "spawnlootonlocation":
                        bSpawnContentsOnLocation = dmUtilities.ParseBoolean( strValue.ToLowerInvariant() );
                        break;
                    case "sfx_break":
                        strSfxBreak = strValue.ToLowerInvariant();
                        break;
                    case "sfx_open":
                        strSfxOpen = strValue.ToLowerInvariant();
                        break;
                }
                // Moves to the next pair; without it the loop would not progress.
                def.Advance();
            }
            base.BuildFromEntityDef( def );
        }

        /// <summary>
        /// For a container flagged by MarkForCrushing, each update searches all actors for a
        /// particle effect drawn within one unit of the container. On the first match the flag is
        /// cleared, so the damage is applied only once. The damage equals current health plus a 3d6
        /// roll, and the effect's consumed actor is passed as the attacker.
        /// </summary>
        public override void Update( dmGame theGame )
        {
            base.Update( theGame );
            if ( bMarkedForCrushing )
            {
                foreach ( dmActor act in theGame.allActors )
                {
                    if ( act is dmParticleEffect )
                    {
                        dmParticleEffect effect = ( dmParticleEffect )act;
                        // A squared length under 1 is the same test as a distance under 1, without
                        // a square root.
                        Vector2 diff = effect.drawLoc - ( Vector2 )Location;
                        if ( diff.LengthSquared() < 1.0f )
                        {
                            bMarkedForCrushing = false;
                            // Cheating some damage here, since we're inside the mimic :(
                            TakeDamage( health + dmUtilities.RollDice( "3d6" ), effect.consumedActor );
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lowers health and, once it reaches zero or below, opens the container with the attacker
        /// as the user, so the attacker can receive the loot. Example: health 5 and a hit of 7
        /// leave -2 and open it. An exhausted container loses no health. The full damage amount is
        /// returned in every case.
        /// </summary>
        public override int TakeDamage( DamageData incomingDamage, dmActor theAttacker )
        {
            if ( bExhausted )
                return incomingDamage.iAmountOfDamage;

            health -= incomingDamage.iAmountOfDamage;
            if ( health <= 0 )
            {
                GenerateContents();
                OpenMe( theAttacker, dmUtilities.theGame );
                dmAudio.PlayFX( strSfxBreak, 0.0f );
                // After breaking, the container can no longer be targeted by player powers.
                bCanBeTargetedByPlayerPowers = false;
            }
            return incomingDamage.iAmountOfDamage;
        
        }

        /// <summary>
        /// Restores the look after a load from the saved bExhausted flag alone. An opened container
        /// gets the open animation or the xLoc shift, plus the blocking rule, as in Exhaust; an
        /// unopened one gets its idle animation. Unlike Exhaust, an empty animation name here also
        /// takes the xLoc fallback.
        /// </summary>
        public override void PostLoadCleanup( dmGame theGame )
        {
            base.PostLoadCleanup( theGame );
            if ( bExhausted )
            {
                if ( strExhaustAnim != null && strExhaustAnim != "" )
                {
                    sprite.PlayAnim( strExhaustAnim, theGame.theRenderer );
                }
                else
                {
                    sprite.xLoc = sprite.xLoc + 64;
                }
                bBlockTileEntry = bBlockWhenOpen;
            }
            else
            {
                if ( strIdleAnimation != null && strIdleAnimation != "" )
                {
                    sprite.PlayAnim( strIdleAnimation, theGame.theRenderer );
                }
            }
        }
    }
}
