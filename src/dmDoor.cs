/*
 * Models a door on the level grid that can be locked, stuck ("spiked") and broken down, and that
 * keeps neighboring doors in step. A creature walking into a closed door goes through
 * EncroachedBy, which either unlocks it or calls TryOpenDoor. On a spiked door that attempt
 * becomes an attack, and damage through TakeDamage ends in CrushDoor. OpenDoor and Unlock spread
 * to doors on nearby tiles. Orientation is worked out lazily from the surrounding walls, cached in
 * myOrientation, and also picks the sprite row. Saving writes owner IDs that PostLoadCleanup later
 * turns back into actors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmDoor : dmUpdateActor
    {
        public bool bLocked;
        public bool bOpen;
        /// <summary>
        /// Set when the stuck roll succeeds or when restored from a save. While it is true and the
        /// door is closed, opening attempts become attacks, the hero may target the door, and a
        /// lock icon is drawn. CrushDoor clears it.
        /// </summary>
        public bool bSpiked;
        /// <summary>
        /// Starts unassigned. The first opening attempt by a hero rolls once and sets it to yes or
        /// no, so the door is never rolled again.
        /// </summary>
        public EDoorStuckState stuckState;
        /// <summary>
        /// Actors told through AlertDoorOpen when a real opener opens this door; a null opener
        /// skips them. They are saved as IDs.
        /// </summary>
        public List<dmActor> actorsToAlertWhenIAmOpened;
        /// <summary>
        /// Filled by ReadFromSaveGame and resolved into actorsToAlertWhenIAmOpened by
        /// PostLoadCleanup.
        /// </summary>
        public List<int> iOwningActorIDs; // used for loading/saving, to serialize the owning actors

        /// <summary>
        /// Stops both MarkForCrushing and CrushDoor; Unlock clears it.
        /// </summary>
        public bool bCantBeCrushed;

        /// <summary>
        /// Cached result of GetDoorOrientation; we_just_dont_know means it has not been computed
        /// yet, and Update keeps retrying until a level exists.
        /// </summary>
        private DoorOrientation myOrientation;

        /// <summary>
        /// Base texture row, captured in PostLoadCleanup before any orientation offset, so the e_w
        /// offset is added to this base rather than stacked on earlier offsets.
        /// </summary>
        private int defaultSpriteTextureYLoc;

        public dmDoor()
        {
            bLocked = false;
            bOpen = false;
            actorsToAlertWhenIAmOpened = new List<dmActor>();
        }

        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);
            // Set after the base assignment so this fixed depth wins over whatever the base sets.
            sprite.drawSort = 0.90f;
        }

        /// <summary>
        /// Only flags the door; Update performs the crush once a particle effect reaches the door's
        /// location.
        /// </summary>
        public override bool MarkForCrushing(dmActor crusher)
        {
            if (bCantBeCrushed)
            {
                return false;
            }

            bMarkedForCrushing = true;

            return true;
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmDoor or the cast throws; the lock state is copied before
            // the base init runs.
            dmDoor arc = (dmDoor)_arc;

            // default clientside is unlocked
            bLocked = arc.bLocked;

            base.InitFromArchetype(_arc);
        }

        public override bool OnTouchHero(ref dmActor hero, dmGame theGame)
        {
            if (bLocked)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the cached value when known, otherwise reads the tiles around the door. Walls on
        /// both east and west give n_s. Otherwise, open tiles both north and south give n_s, unless
        /// either of them holds another door, in which case e_w is kept. Any other layout, or no
        /// tile, stays at e_w. Example: floor on the north and south tiles with no doors on them
        /// gives n_s.
        /// </summary>
        public DoorOrientation GetDoorOrientation(wgWorldData area)
        {
            if (myOrientation != DoorOrientation.we_just_dont_know)
            {
                return myOrientation;
            }

            WorldTile myTile = area.GetTile(Location);
            myOrientation = DoorOrientation.e_w; // default

            if (myTile != null)
            {
                WorldTile eastTile = area.GetTileNeighbor(myTile, CompassDirection.CD_E);
                WorldTile westTile = area.GetTileNeighbor(myTile, CompassDirection.CD_W);

                if (eastTile != null && eastTile.IsWall() && westTile != null && westTile.IsWall())
                {
                    myOrientation = DoorOrientation.n_s;
                }
                else
                {
                    WorldTile northTile = area.GetTileNeighbor(myTile, CompassDirection.CD_N);
                    WorldTile southTile = area.GetTileNeighbor(myTile, CompassDirection.CD_S);

                    if (northTile != null && southTile != null && !northTile.IsWall() && !southTile.IsWall())
                    {
                        bool bOtherDoor = false;

                        foreach(dmObject arObj in northTile.ContainedObjects())
                        {
                            if (arObj is dmDoor)
                            {
                                bOtherDoor = true;
                            }
                        }

                        foreach (dmObject arObj in southTile.ContainedObjects())
                        {
                            if (arObj is dmDoor)
                            {
                                bOtherDoor = true;
                            }
                        }

                        if (bOtherDoor) // we are in a corner behind another door, by default orient us properly
                        {
                            myOrientation = DoorOrientation.e_w;
                        }
                        else
                        {
                            myOrientation = DoorOrientation.n_s;
                        }
                    }
                }
            }

            // e_w doors draw from a row two tiles below the base row, so with a 32-pixel tile
            // height yLoc becomes the base plus 64; since the base is fixed, repeated calls do not
            // drift.
            if (myOrientation == DoorOrientation.e_w)
            {
                sprite.yLoc = defaultSpriteTextureYLoc + dmTextureTileSize.y * 2;
            }

            return myOrientation;
        }

        /// <summary>
        /// Only a closed door meeting a creature is handled here. A locked door is unlocked if the
        /// creature can do it but stays closed this time; otherwise a message is logged. For an
        /// unlocked door the creature can open, TryOpenDoor runs, the creature's OpenDoor follows
        /// only on success, and that result is returned without calling the base. Every other case
        /// falls through to the base.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if(!bOpen)
            {
                if(encroacher is dmCreature)
                {
                    dmCreature creature = (dmCreature)encroacher;
                    if(bLocked)
                    {
                        if (creature.CanUnlockDoor(this, theGame))
                        {
                            bLocked = false;
                        }
                        else
                        {
                            theGame.AddStringToLog("The door is locked!");
                        }
                    }
                    else
                    {
                        if (!bLocked && creature.CanOpenDoor(this))
                        {
                            bool bDoorWasOpened = TryOpenDoor(encroacher);
                            if (bDoorWasOpened)
                            {
                                creature.OpenDoor(this, theGame);
                            }

                            return bDoorWasOpened;
                        }

                    }

                }
            }

            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// Returns true when the door opens and false when the attempt turned into an attack on a
        /// spiked door.
        /// </summary>
        public bool TryOpenDoor(dmActor opener)
        {
            // if we are a hero, roll for whether this door is stuck
            if(stuckState == EDoorStuckState.unassigned && opener is dmHero)
            {
                // The stuck chance comes from a modifier, and zero or less never sticks. With a
                // chance of 10, a d100 roll of 9 sticks and a roll of 10 does not.
                int iChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_door_stuck);

                if (iChance > 0 && dmUtilities.RollDice("1d100") < iChance)
                {
                    stuckState = EDoorStuckState.yes;
                    // A stuck door's health scales with the hero, so a hero with 80 max health
                    // faces a door with 60.
                    maxHealth = (int)((float)opener.maxHealth * 0.75f);
                    health = maxHealth;

                    bSpiked = true;
                    dmUtilities.theGame.AddStringToLog("^1The door is stuck! You'll have to break it down.^7");
                }
                else
                {
                    stuckState = EDoorStuckState.no;
                }

            }

            // A spiked door is never opened here. The opener attacks it instead, and only breaking
            // it through TakeDamage clears the way.
            if (bSpiked)
            {
                dmAttackRecord theAtkRecord = new dmAttackRecord();
                theAtkRecord.attackerActor = opener;
                theAtkRecord.defenderActor = this;

                dmCreature creatureOpener = opener as dmCreature;
                dmWeapon weaponToUse = null;
                if (opener is dmHero)
                {
                    // Uses the right-hand item only if it is a dmWeapon; any other item gives
                    // null.
                    weaponToUse = ((opener as dmHero).equippedItems[(int)ESlot.ES_RightHand] as dmWeapon);
                }
                else if(creatureOpener != null) // opener is a enemy.
                {
                    creatureOpener.SetScriptVar_Old("keeppath_door", "true");

                    // the door is stuck and being banged on by an enemy, wake up the hero if and only if they are nearby and asleep
                    dmHero hero = dmUtilities.theGame.dungeonMans;
                    // The hero is woken only when closer than 6 tiles to the door and asleep.
                    if (dmUtilities.theGame.dungeonMans != null &&
                        dmUtilities.theGame.dungeonMans.Location.FlatTileDistanceFrom(this.Location) < 6 &&
                        hero.tirednessState == ETirednessState.asleep)
                    {
                        dmUtilities.theGame.AddStringToLog("^lMonsters pounding on spiked doors would wake anyone up!^7");
                        dmUtilities.theGame.dungeonMans.EndSleepState();
                    }
                }
                dmUtilities.AttackVsNonCreature(opener as dmCreature, this, theAtkRecord, false, 0, weaponToUse);

                if (creatureOpener != null)
                {
                    // Each bash costs a creature opener 100 action points.
                    creatureOpener.iCurrentAP -= 100;
                }

                return false;
            }

            OpenDoor(opener);
            return true;

        }

        /// <summary>
        /// Opens with no opener, so alert listeners are not told, though doors on neighboring tiles
        /// still open.
        /// </summary>
        public void SetOpenDoor()
        {
            OpenDoor(null);
        }

        /// <summary>
        /// Returns at once on an open door. Otherwise it shifts sprite.xLoc by 64, which CloseDoor
        /// undoes, clears the lock and opens the door.
        /// </summary>
        private void OpenDoor(dmActor pOpener)
        {
            if(bOpen)
            {
                return;
            }

            sprite.xLoc += 64;
            bLocked = false;
            // bOpen must be set before the neighbor scan, so that when a neighbor's OpenDoor comes
            // back to this door it returns at once instead of recursing forever.
            bOpen = true;

            dmAudio.PlayFX("open_door", 0f);

            // Listeners are alerted only for a real opener; opens caused by SetOpenDoor or by
            // alerts pass null.
            if(pOpener != null)
            {
                foreach (dmActor actor in actorsToAlertWhenIAmOpened)
                {
                    actor.AlertDoorOpen(this, pOpener);
                }
            }

            wgWorldData area = dmUtilities.theGame.theCurrentLevel;

            if (area == null)
            {
                return;
            }

            WorldTile myTile = area.GetTile(Location);
            if (myTile == null)
            {
                return;
            }

            // check to see if we are double door, if so we need to open every door in the area.
            for (CompassDirection iCurrentDir = CompassDirection.CD_N; iCurrentDir < CompassDirection.CD_MAX; iCurrentDir = (CompassDirection)((int)iCurrentDir + 2))
            {
                // The loop visits every second CompassDirection value from CD_N up to below
                // CD_MAX. Each door found there is opened with the same opener, and its own
                // OpenDoor spreads further along a row of doors.
                WorldTile neighbor = area.GetTileNeighbor(myTile, iCurrentDir);
                if(neighbor != null)
                {
                    IEnumerable<dmObject> neighborObjects = neighbor.ContainedObjects();

                    foreach(dmObject neighborObject in neighborObjects)
                    {
                        if(neighborObject is dmDoor)
                        {
                            dmDoor theDoorLol = (dmDoor)neighborObject;
                            theDoorLol.OpenDoor(pOpener);
                        }
                    }
                }
            }
        }

        public bool TryCloseDoor(dmActor pCloser)
        {
            CloseDoor(pCloser);
            return true;
        }

        /// <summary>
        /// Follows another door only when the hero opened it; passing null stops this door from
        /// alerting its own listeners in turn.
        /// </summary>
        public override void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
            if (pOpener is dmHero)
            {
                OpenDoor(null);
            }

            base.AlertDoorOpen(dmDoor, pOpener);
        }

        /// <summary>
        /// Only reverses the open flag and the sprite shift; the lock state and neighboring doors
        /// are left as they are.
        /// </summary>
        private void CloseDoor(dmActor pCloser)
        {
            if(!bOpen)
            {
                return;
            }

            bOpen = false;
            sprite.xLoc -= 64;
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            // Orientation needs the level grid, so it is retried on each update until a level is
            // present.
            if(myOrientation == DoorOrientation.we_just_dont_know && theGame.theCurrentLevel != null)
            {
                GetDoorOrientation(theGame.theCurrentLevel);
            }

            // A crush flagged by MarkForCrushing waits until some particle effect is drawn within
            // one unit of the door's location (squared length below 1), then crushes once and
            // stops scanning.
            if(bMarkedForCrushing)
            {
                foreach(dmActor actor in theGame.allActors)
                {
                    if (actor is dmParticleEffect)
                    {
                        if((((dmParticleEffect)actor).drawLoc - (Vector2)Location).LengthSquared() < 1)
                        {
                            CrushDoor();
                            break;
                        }
                    }
                }
            }

            // Guarded by bProcessedAmbientUpdateThisGameRound, so the orientation check and the
            // reapplied e_w sprite row run at most once while that flag stays set.
            if(!bProcessedAmbientUpdateThisGameRound)
            {
                if (myOrientation == DoorOrientation.we_just_dont_know && theGame.theCurrentLevel != null)
                {
                    GetDoorOrientation(theGame.theCurrentLevel);
                }

                if (myOrientation == DoorOrientation.e_w)
                {
                    sprite.yLoc = defaultSpriteTextureYLoc + dmTextureTileSize.y * 2;
                }

                bProcessedAmbientUpdateThisGameRound = true;
            }
        }

        /// <summary>
        /// Does nothing on an uncrushable door. Otherwise it clears the spike and crush flags,
        /// plays the break sound, puts a dust emitter on the door's location and removes the door
        /// from the game.
        /// </summary>
        public void CrushDoor()
        {
            if(bCantBeCrushed == true)
            {
                return;
            }

            dmGame game = dmUtilities.theGame;

            bSpiked = false;
            bMarkedForCrushing = false;
            dmAudio.PlayFX("wooden_break", 0f);
            dmEmitter emitter = game.SpawnEmitterFromArchetype("crypt_dust_emitter");
            emitter.Location = Location;

            RemoveMeFromGame(game);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                switch (key)
                {
                    
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {            
            base.DrawActor(theGame, theRenderer);

            // Highlights the door when its tile ID is in the current target range list.
            WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);
            if (myTile != null && theGame.listWorldTilesInTargetRange != null && theGame.listWorldTilesInTargetRange.Contains(myTile.iTileID))
            {
                Color drawColor = EvlatroColor.Cyan;
                // Pulses each color channel by up to 32 either way. The factor 6.28 gives one full
                // sine cycle per unit of glowEffectTimer, so a timer of 0.25 adds about 32.
                float drawColorOffset = 32.0f * (float)Math.Sin(theGame.dungeonMans.glowEffectTimer * 6.28f);
                drawColor = new Color(EvlatroColor.Cyan.R + (int)drawColorOffset, EvlatroColor.Cyan.G + (int)drawColorOffset, EvlatroColor.Cyan.B + (int)drawColorOffset, 255);

                Vector2 drawLoc = theRenderer.GetScreenSpaceFromWorldLocation(Location);
                // The sort value is nudged for the rectangle only and then put back, so later
                // draws are unaffected.
                theRenderer.fForcedDrawSortValue -= 0.05f;
                theRenderer.DrawRectangle(new Rectangle((int)drawLoc.X, (int)drawLoc.Y, dmTextureTileSize.x, dmTextureTileSize.y), drawColor, 1);
                theRenderer.fForcedDrawSortValue += 0.05f;
            }

            if (bSpiked && !bOpen)
            {
                dmSprite theOpenSprite = theRenderer.GetSpriteByName("ui_lock");
                // The lock icon is drawn at half tile size, shifted a quarter tile down for n_s
                // doors and a quarter tile up otherwise.
                int iYOffset = myOrientation == DoorOrientation.n_s ? (dmTextureTileSize.y / 4) : (-dmTextureTileSize.y / 4);
                theRenderer.DrawSpriteToGameCoordinates(theOpenSprite, Location.X, Location.Y, dmTextureTileSize.x / 2, dmTextureTileSize.y / 2, false, Color.White, dmTextureTileSize.y / 4, iYOffset);
            }
        }

        /// <summary>
        /// Only spiked doors can be attacked by the hero.
        /// </summary>
        public override bool CanBeTargetedAndDamagedByHero()
        {
            return bSpiked;
        }

        /// <summary>
        /// Fire doubles the damage, poison and bleed do nothing, and other types pass unchanged; 7
        /// fire damage becomes 14.
        /// </summary>
        public override int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            int damageToActuallyTake = incomingDamage.iAmountOfDamage;

            if (incomingDamage.typeOfDamage == DamageTypes.DMG_FIRE)
            {
                damageToActuallyTake *= 2;
            }
            else if(incomingDamage.typeOfDamage == DamageTypes.DMG_POISON || incomingDamage.typeOfDamage == DamageTypes.DMG_BLEED)
            {
                damageToActuallyTake = 0;
            }

            return TakeDamage(damageToActuallyTake, theAttacker);
        }

        /// <summary>
        /// Takes the damage from health. At zero or below, the door is crushed and 9 to 14 wood
        /// gibs are spawned. The damage is returned as given, not capped at the remaining health.
        /// </summary>
        protected override int TakeDamage(int incomingDamage, dmActor theAttacker)
        {
            // the door is destroyed, open it up
            health -= incomingDamage;
            if(health <= 0)
            {
                 CrushDoor();

                int iNumGibs = dmUtilities.RollDice("1d6+8");
                Vector2 knockback = new Vector2(0,0);

               // not checking these for null because sometimes the attacker might die before the door registers damage. (like, if he steps into a pit or something)
                if(theAttacker != null)
                {
                    // Knockback points from the attacker toward the door; with no attacker it
                    // stays zero.
                    knockback = Location - theAttacker.Location;
                }

                dmUtilities.SpawnGibs("wood_gibs", Location, knockback, iNumGibs);
            }
            else
            {
                // A surviving door shakes a little more with each hit.
                fActorShake += 0.25f;
            }

            return incomingDamage;
        }

        /// <summary>
        /// Element order here must match ReadFromSaveGame, which reads the values by position, not
        /// by name.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmDoor");

            writer.WriteElementString("open", bOpen.ToString());
            writer.WriteElementString("locked", bLocked.ToString());
            writer.WriteElementString("cantbecrushed", bCantBeCrushed.ToString());
            
            // get all the actors & store these vars for post load cleanup
            writer.WriteElementString("numActorsWhoOwn", actorsToAlertWhenIAmOpened.Count.ToString());
            foreach(dmActor actor in actorsToAlertWhenIAmOpened)
            {
                // Each owner is written as its ID; the element name is never read back.
                writer.WriteElementString("owningactor" + actor.m_id.ToString(), actor.m_id.ToString());
            }
            writer.WriteElementString("spiked", bSpiked.ToString());

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmDoor")
            {
                reader.Read();
                bOpen = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bLocked = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bCantBeCrushed = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                // Flags the door so PostLoadCleanup later turns the stored IDs back into actors.
                bNeedPostLoadCleanup = true;

                iOwningActorIDs = new List<int>();
                int iNumOwningActors = reader.ReadElementContentAsInt();
                for(int i = 0; i < iNumOwningActors; ++i)
                {
                    iOwningActorIDs.Add(reader.ReadElementContentAsInt());
                }
                // Saves with an actor version below 6 have no spiked element, so bSpiked is left
                // as it was.
                if((int)theGame.Global_ActorVersionInSaveFile >= 6)
                {
                    bSpiked = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                }

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Stored IDs that match no actor are skipped.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            if(iOwningActorIDs != null)
            {
                foreach(int iOwningID in iOwningActorIDs)
                {
                    dmActor owningActor = dmUtilities.GetGameActorByID(iOwningID);
                    if(owningActor != null)
                    {
                        actorsToAlertWhenIAmOpened.Add(owningActor);
                    }
                }
            }

            // if we are open, we started at 0 and closed, romba style
            if(bOpen)
            {
                sprite.xLoc += 64;
            }

            // The base row must be captured before the orientation is recomputed, because that
            // adds the e_w offset on top of it.
            defaultSpriteTextureYLoc = sprite.yLoc;
            myOrientation = DoorOrientation.we_just_dont_know; // have to do this after read from save game finishes
            GetDoorOrientation(theGame.theCurrentLevel);
            bNeedPostLoadCleanup = false;
        }

        /// <summary>
        /// Clears the toss, crush and tile-blocking flags along with the lock, then unlocks
        /// neighboring locked doors. The recursion ends because this door is already unlocked and
        /// only locked neighbors are visited. Unlike OpenDoor, it opens nothing.
        /// </summary>
        public void Unlock()
        {
            bCanNeverBeTossed = false;
            bCantBeCrushed = false;
            bBlockTileEntry = false;

            bLocked = false;

            wgWorldData area = dmUtilities.theGame.theCurrentLevel;

            if (area == null)
            {
                return;
            }

            WorldTile myTile = area.GetTile(Location);
            if (myTile == null)
            {
                return;
            }

            // check to see if we are double door, if so we need to open every door in the area.
            for (CompassDirection iCurrentDir = CompassDirection.CD_N; iCurrentDir < CompassDirection.CD_MAX; iCurrentDir = (CompassDirection)((int)iCurrentDir + 2))
            {
                WorldTile neighbor = area.GetTileNeighbor(myTile, iCurrentDir);
                if (neighbor != null)
                {
                    IEnumerable<dmObject> neighborObjects = neighbor.ContainedObjects();

                    foreach (dmObject neighborObject in neighborObjects)
                    {
                        if (neighborObject is dmDoor)
                        {
                            dmDoor theDoorLol = (dmDoor)neighborObject;

                            if(theDoorLol.bLocked)
                            {
                                theDoorLol.Unlock();
                            }
                        }
                    }
                }
            }
        }
        
    }
}
