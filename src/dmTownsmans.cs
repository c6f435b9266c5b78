/*
 * Defines three kinds of game object used around town: a holder that pairs an inventory item with
 * its list state, coin piles on the ground, and the base class for non-hostile town creatures. A
 * coin pile is picked up, logged and removed when an actor who can take it stands on it. A
 * townsman's Update throttles movement with a tick countdown, then hands off to waypoint, random
 * or anchor movement according to wanderMode. On every world tick it also keeps a bobbing quest
 * marker in step with the quest it offers. Entity definitions, archetypes and saves feed the same
 * fields, and each save element is written before the base class data and read back in the same
 * order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml;


// Called a Townsmans, since true NPCs will need to be coded up for towns
// also we want an elwynn forest reference. THIS SOFTWARE HAS LORE

namespace DungeonMans {
    /// <summary>
    /// An inventory list entry: the item, whether it is selected or locked, a quantity, and the
    /// integer ids it represents.
    /// </summary>
    public class dmInventoryListItemHolder {
        public dmItem myItem;
        public bool bSelected;
        public int iQuantity;
        public bool bIsLocked;
        public List<int> listItemIDsIRepresent;

        /// <summary>
        /// The id list starts empty, never null, so callers can add to it directly.
        /// </summary>
        public dmInventoryListItemHolder() {
            listItemIDsIRepresent = new List<int>();
        }
    }

    // This handles coins lying on the ground in tiles, not coins stored in a pocket or "purse".
    // those are handled by the liquid money modifier.
    public class dmCoins: dmUpdateActor {
        public int iQuantity;         // value of coins/card/etc if a treasure
        public CoinType ctType;       // type of coins. Card is a coin.
        public string strTypeName;        // pre-computed on init (no need to recompute per pickup)..

        public dmCoins() {
        }

        /// <summary>
        /// drawSort is set after the base assigns the sprite, so the value applies to the new one.
        /// </summary>
        public override void AssignSprite(dmSprite _sprite) {
            base.AssignSprite(_sprite);
            sprite.drawSort = 0.8f;
        }

        /// <summary>
        /// Copies only the coin type from the archetype; the display word is derived after the base
        /// copy finishes.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc) {
            dmCoins arc = (dmCoins)_arc;
            ctType = arc.ctType;

            base.InitFromArchetype(_arc);

            // copy info
            SetTypeName();
        }

        /// <summary>
        /// Writes the quantity and then the type as an int; ReadFromSaveGame reads them back in
        /// this order and casts the int to CoinType.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer) {
            writer.WriteStartElement("dmCoins");
            writer.WriteElementString("quantity", iQuantity.ToString());
            writer.WriteElementString("type", ((int)ctType).ToString());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame) {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmCoins") {
                reader.Read();
                iQuantity = reader.ReadElementContentAsInt();
                ctType = (CoinType)reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Maps each of the four coin types to its display word; any other value leaves strTypeName
        /// as it was.
        /// </summary>
        private void SetTypeName() {
            switch (ctType) {
                case CoinType.CT_COPPER:
                    strTypeName = "copper";
                    break;
                case CoinType.CT_SILVER:
                    strTypeName = "silver";
                    break;
                case CoinType.CT_GOLD:
                    strTypeName = "gold";
                    break;
                case CoinType.CT_PLATINUM:
                    strTypeName = "platinum";
                    break;
            }
        }

        /// <summary>
        /// The coins move to the actor only if PickupCoins accepts them; the pile then logs and
        /// removes itself. For example, 1 copper logs "1 lousy copper piece.", 3 logs "3 lousy
        /// copper pieces.", and 5 or more use ConvertIntToCoinString. Refused coins stay where they
        /// are, and true is returned either way.
        /// </summary>
        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection) {
            if (stander.PickupCoins(this)) {
                string plural = "s";
                string strDiss = "";
                if (iQuantity == 1) {
                    plural = "";
                }
                if (iQuantity < 5) {
                    strDiss = " lousy";
                    theGame.AddStringToLog(stander.Name + " picks up " + iQuantity + strDiss + " " + strTypeName + " piece" + plural + ".");
                } else {
                    theGame.AddStringToLog(stander.Name + " picks up " + dmUtilities.ConvertIntToCoinString(iQuantity));
                }
                RemoveMeFromGame(theGame);
            }
            return true;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the lowercase names; anything else, including
        /// null or an upper-case spelling, falls back to copper.
        /// </summary>
        public CoinType ConvertStringToCoinType(string _type) {
            CoinType iVal = CoinType.CT_COPPER;
            switch (_type) {
                case "ct_copper":
                    iVal = CoinType.CT_COPPER;
                    break;
                case "ct_silver":
                    iVal = CoinType.CT_SILVER;
                    break;
                case "ct_gold":
                    iVal = CoinType.CT_GOLD;
                    break;
                case "ct_platinum":
                    iVal = CoinType.CT_PLATINUM;
                    break;
            }
            return iVal;
        }

        /// <summary>
        /// Only the cointype key is handled here; its value is passed through unchanged, so it must
        /// already be lowercase.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def) {
            string strKeyName = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKeyName, ref val)) {
                strKeyName = strKeyName.ToLowerInvariant();
                switch (strKeyName) {
                    case "cointype":
                        ctType = ConvertStringToCoinType(val);
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// The name is built from the quantity only while Name is empty and is then kept, so later
        /// changes to the quantity do not alter it; the description is always empty.
        /// </summary>
        public override void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true) {
            if (string.IsNullOrEmpty(Name)) {
                Name = dmUtilities.ConvertIntToCoinString(iQuantity);
            }
            strName = Name;
            strDescription = "";
        }
    }

    // Townsmans are dmCreature. Townsmans come in a variety of types to handle the different town encounter types.
    public class dmTownsmans : dmCreature {
        /// <summary>
        /// Fixed array of 255 slots; only the first numWaypoints are filled, and the rest stay
        /// invalidated from the constructor.
        /// </summary>
        public LocValue[] waypointList;
        /// <summary>
        /// Index of the waypoint being walked to; it wraps back to 0 at the end of the route.
        /// </summary>
        public int activeWaypointIdx;
        public int numWaypoints;
        /// <summary>
        /// Consecutive ticks with bCantFindPath set; reset to 0 on any tick with a path.
        /// </summary>
        public int iFramesWithBlockedPath;              // number of tick is without path
        public NPCWanderMode wanderMode;
        /// <summary>
        /// Ticks to wait between moves: with value N a townsman moves once every N + 1 eligible
        /// world ticks.
        /// </summary>
        public int iTicksToMove;
        protected int iMoveTickCountdown;
        public bool bCanGiveQuest;
        public bool bQuestParticleActive;
        public string questToGive;
        public QuestGiverState questGiverStatus;
        public dmParticleEffect questParticle;

        /// <summary>
        /// Starts with an empty route, no quest, no damage taken, and the countdown at 0, so the
        /// first eligible tick moves straight away.
        /// </summary>
        public dmTownsmans() {
            // the intent here is to have these patrol the town around specific waypoints.
            // townsmans enter the town and make their way to a waypoint. When they get there, they 
            // pick the next waypoint. When they run out of waypoints, they leave as long as they haven't been blocked for a few turns.
            // can still chat with them if they're blocked
            waypointList = new LocValue[255];
            for (int i = 0; i < 255; i++) {
                // Every slot starts invalid, so the route walker can skip unused or unset entries.
                waypointList[i].Invalidate();
            }
            numWaypoints = 0;
            goalLocation.Invalidate();
            questToGive = null;
            bCanGiveQuest = true;
            bQuestParticleActive = false;
            bCanTakeDamage = false;
            iTicksToMove = 1;
            iMoveTickCountdown = 0;

            
        }

        /// <summary>
        /// Wraps Name in the ^5 and ^7 markers and gives every townsman the same fixed description.
        /// </summary>
        public override void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true) {
            strName = "^5" + Name + "^7";
            strDescription = "Friendly Townsmans";
        }

        /// <summary>
        /// Walks the route. After more than 5 blocked ticks in a row the current waypoint is
        /// skipped. Then an invalid goal is replaced by later entries, a goal already reached moves
        /// on to the next entry, and an index at or past numWaypoints wraps to 0. Only goalLocation
        /// and the index are changed here.
        /// </summary>
        public void UpdateWaypointMovement(dmGame theGame) {
            if (bCantFindPath) {
                iFramesWithBlockedPath++;

                // The 6th blocked tick in a row triggers the skip, and the counter then starts
                // again.
                if (iFramesWithBlockedPath > 5) {
                    // just skip this waypoint
                    activeWaypointIdx++;
                    if (activeWaypointIdx > numWaypoints) {
                        activeWaypointIdx = 0;
                    }
                    goalLocation = waypointList[activeWaypointIdx];
                    iFramesWithBlockedPath = 0;
                }
            } else {
                iFramesWithBlockedPath = 0;
            }


            // skip over any invalid points (in case a townsmans was spawned on a waypoint)
            while (!goalLocation.IsValid()) {
                // Stops once the list is used up, leaving the goal invalid for this tick.
                if (activeWaypointIdx >= numWaypoints) {
                    break;
                } else {
                    goalLocation = waypointList[activeWaypointIdx];
                    activeWaypointIdx++;
                }
            }

            // Moves past each waypoint the townsman already stands on, so it does not stop at a
            // point it has already reached.
            while (Location == goalLocation && activeWaypointIdx < numWaypoints) {
                activeWaypointIdx++;
                goalLocation = waypointList[activeWaypointIdx];
            }


            // Wrapping here makes the route loop back to its first waypoint.
            if (activeWaypointIdx >= numWaypoints) {
                activeWaypointIdx = 0;
            }
        }

        /// <summary>
        /// Picks one of the 8 neighboring tiles at random as desiredLocation. A townsman with an
        /// assigned room (not -1) is held in place when that tile belongs to another room. The goal
        /// location and goal object are cleared, so no earlier target stays set alongside this
        /// step.
        /// </summary>
        public virtual void UpdateRandomMovement(dmGame theGame) {
            LocValue randomDest = (LocValue)dmUtilities.GetVectorFromCompassDirection((CompassDirection)(dmUtilities.RandomInt() % 8));
            randomDest += Location;
            if(assignedRoom != -1 && theGame.theCurrentLevel.GetTile(randomDest).iOwningRoom != assignedRoom) {
                randomDest = Location; // this blocks the move
            }

            desiredLocation = randomDest;
            goalLocation.Invalidate();
            goalObject = null;

        }

        /// <summary>
        /// Both overloads switch the townsman to anchor-following once an anchor is set.
        /// </summary>
        public override void SetAnchorLocation(LocValue newAnchor, int iLeash) {
            base.SetAnchorLocation(newAnchor, iLeash);
            wanderMode = NPCWanderMode.NWM_STAY_NEAR_ANCHOR;
        }

        public override void SetAnchorLocation(dmActor newAnchor, int iLeash) {
            base.SetAnchorLocation(newAnchor, iLeash);
            wanderMode = NPCWanderMode.NWM_STAY_NEAR_ANCHOR;
        }

        /// <summary>
        /// Climbing tiles and walls are never pathable. A blocking townsman only sets an extra cost
        /// of 10, since it can be bumped aside, and the current goal object and monsters are
        /// allowed. Any other blocking object makes the tile unpathable. fExtraCost is assigned,
        /// not added, so several townsmans in one tile still cost 10.
        /// </summary>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost) {
            if (tile.bClipped) { 
                return false; // don't even consider climbing tiles
            }
            if (tile.IsWall()) {
                return false; // Townsmans shouldn't go through walls.
            }
            foreach (dmObject containedX in tile.ContainedObjects()) {
                if (containedX.bBlockTileEntry) {
                    if (containedX as dmTownsmans != null) {
                        // a small extra cost when moving by other NPCs since we can just "bump" them around
                        fExtraCost = 10f;
                    }
                    else if(containedX != goalObject && containedX as dmMonster == null) {
                        // Townsmans (other than the one we're talking to)  or monsters shouldn't be pathing through other game objects generally
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Every townsman gets the same fixed base stats, and the cached combat stats are then
        /// rebuilt from them.
        /// </summary>
        public override void RecalculateStats() {
            // Townsmans are boring - no stats
            baseStats[(int)CharacterStat.STAT_Stremf] = 0;
            baseStats[(int)CharacterStat.STAT_Cyriro] = 0;
            baseStats[(int)CharacterStat.STAT_Science] = 12;
            baseStats[(int)CharacterStat.STAT_Skills] = 16;

            RecalculateAndCacheCombatStats();

        }

        /// <summary>
        /// Order matters. A carried townsman loses its AP and runs only the base update, and on
        /// ticks where the world does not update the townsman logic is skipped. Otherwise the
        /// countdown and wander mode run unless an AP action already happened this round. The quest
        /// marker is then synced, and the base update runs last. NWM_HOLD_STILL has no case, so it
        /// never moves here. With iTicksToMove 2, moves happen on ticks 1, 4 and 7, as the
        /// countdown steps 2, 1, 0 between them.
        /// </summary>
        public override void Update(dmGame theGame) {
            // no moving if being carried
            if (bBeingCarried) {
                iCurrentAP = 0;
                base.Update(theGame);
                return;
            }

            if (!theGame.bUpdateWorldThisTick) {
                base.Update(theGame);
                return;
            }

            // base.Update is going to manage our weapon cooldown and AP. Don't do anything as Townsmans if we've already taken an AP action this game round.
            if (!bProcessedAmbientUpdateThisGameRound) {
                if (iMoveTickCountdown <= 0) {
                    iMoveTickCountdown = iTicksToMove;
                    switch (wanderMode) {
                        case NPCWanderMode.NWM_WAYPOINTS:
                            UpdateWaypointMovement(theGame);
                            break;
                        case NPCWanderMode.NWM_RANDOM:
                            UpdateRandomMovement(theGame);
                            break;
                        case NPCWanderMode.NWM_STAY_NEAR_ANCHOR:
                            UpdateStayNearAnchor(theGame);
                            break;
                    }
                } else {
                    iMoveTickCountdown--;
                }
            }

            
            // Runs on every world tick, even when movement was skipped.
            UpdateQuestGiverStatus(theGame);

            base.Update(theGame);
        }

        /// <summary>
        /// Spawns the marker once; the flag turns repeat calls into no-ops until
        /// ClearQuestGiverParticle resets it. Any giver state other than the three handled throws,
        /// so call it only while questGiverStatus is one of them.
        /// </summary>
        public void SpawnQuestGiverParticle(dmGame theGame) {
            if (bQuestParticleActive) {
                return;
            }
            bQuestParticleActive = true;
            string strSpriteName;

            switch (questGiverStatus) {
                case QuestGiverState.QGS_ReadyToGiveQuest:
                    strSpriteName = "quest_available";
                    break;
                case QuestGiverState.QGS_WantToAcceptTurnInButNotComplete:
                    strSpriteName = "quest_notready";
                    break;
                case QuestGiverState.QGS_QuestComplete:
                    strSpriteName = "quest_ready";
                    break;
                default:
                    throw (new System.SystemException("Unknown QuestGiver state")); // bad
            }

            questParticle = theGame.SpawnParticle(theGame.theRenderer.GetSpriteByName(strSpriteName), (Vector2)Location);
            questParticle.SetMoveStyle(ParticleMoveStyle.PMS_BobAroundPoint);
            // Anchored to the townsman at an offset of (0.5, -0.5), so the marker follows it while
            // it bobs.
            questParticle.SetAnchorActor(this, new Vector2(0.5f, -0.5f));
            questParticle.SetSineInformation(4.0f, 0.25f);
        }

        /// <summary>
        /// Removes the marker from the game and from anchoredEffects. The list removal waits until
        /// after the foreach, because changing a List while it is being enumerated throws. The flag
        /// is cleared even if the particle was not found.
        /// </summary>
        public void ClearQuestGiverParticle(dmGame theGame) {
            if (!bQuestParticleActive) {
                return;
            }
            dmParticleEffect foundParticle = null;
            foreach (dmParticleEffect anchoredFx in anchoredEffects) {
                // remove the old sprite..
                if (anchoredFx == questParticle) {
                    anchoredFx.RemoveMeFromGame(theGame);
                    foundParticle = anchoredFx;
                    break;
                }

            }

            if (foundParticle != null) {
                anchoredEffects.Remove(foundParticle);
            }
            bQuestParticleActive = false;

        }

        /// <summary>
        /// Copies the quest's giver state on each call; a change clears the marker so that the
        /// spawn below picks the sprite for the new state. With no quest, the marker is removed.
        /// </summary>
        public virtual void UpdateQuestGiverStatus(dmGame theGame) {

            if (questToGive != null) {
                dmQuest theQuest = dmGazetteer.GetQuest(questToGive);
                QuestGiverState oldStatus = questGiverStatus;
                questGiverStatus = theQuest.giverState;
                if (oldStatus != questGiverStatus) {
                    ClearQuestGiverParticle(theGame); // this makes it refresh
                }
                if (!bQuestParticleActive) {
                    SpawnQuestGiverParticle(theGame);
                }
            } else {
                ClearQuestGiverParticle(theGame);
            }
        }

        /// <summary>
        /// Copies the wander mode, quest permission and move rate before the base copy runs.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc) {
            dmTownsmans arc = (dmTownsmans)_arc;

            wanderMode = arc.wanderMode;
            bCanGiveQuest = arc.bCanGiveQuest;
            iTicksToMove = arc.iTicksToMove;

            base.InitFromArchetype(_arc);
            // copy info
        }

        /// <summary>
        /// Writes the quest name, the wander mode as an int, the waypoint count, and then one
        /// element per waypoint; ReadFromSaveGame reads these by position in the same order.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer) {
            writer.WriteStartElement("dmTownsmans");
            writer.WriteElementString("questToGive", questToGive);
            writer.WriteElementString("wanderMode", ((int)wanderMode).ToString());
            writer.WriteElementString("numWaypoints", numWaypoints.ToString());
            for (int i = 0; i < numWaypoints; i++) {
                waypointList[i].WriteToXMLFile(ref writer, "waypoint_" + i);
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame) {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTownsmans") {
                reader.Read();
                questToGive = reader.ReadElementContentAsString();
                // An empty quest name is read back as null, which means no quest.
                if (questToGive == "") { questToGive = null; }
                wanderMode = (NPCWanderMode)reader.ReadElementContentAsInt();
                numWaypoints = reader.ReadElementContentAsInt();
                // The waypoints fill slots 0 to numWaypoints - 1 in saved order.
                for (int i = 0; i < numWaypoints; i++) {
                    waypointList[i].ReadFromXMLFile(reader);
                }

                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Only an exact dmHero triggers anything, since subclasses do not match GetType. With a
        /// quest, a ready giver opens the accept dialog and a completed one opens the turn-in
        /// dialog; other states do nothing. Without a quest the hero swaps places unless
        /// bDontSwapWithHero is set. Base handling runs in every case.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame) {

            // Hero does dialog if there's a quest
            if (encroacher.GetType() == typeof(dmHero) && questToGive != null) {
                if (questGiverStatus == QuestGiverState.QGS_ReadyToGiveQuest) {
                    theGame.EnableQuestAcceptDialog(this, questToGive);
                } else if (questGiverStatus == QuestGiverState.QGS_QuestComplete) {
                    theGame.EnableQuestTurninDialog(this, questToGive);
                }
            } else if (encroacher.GetType() == typeof(dmHero) && !bDontSwapWithHero) {
                theGame.ForceSwapActors(encroacher, this);
            }
            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// Depends only on bDontSwapWithHero; the quest check in EncroachedBy is not taken into
        /// account here.
        /// </summary>
        public override MouseActionState GetMouseActionForFriendlyMouseover() {
            if (bDontSwapWithHero) {
                return MouseActionState.jibba; // block red
            } else {
                return MouseActionState.swap_position;
            }
        }

        /// <summary>
        /// Keys are case-insensitive, but wandertype values must match exactly: "random",
        /// "holdstill" or "still"; anything else leaves the mode unchanged. tickstomove uses
        /// int.Parse, which throws on non-numeric text.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def) {

            string strKeyName = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKeyName, ref val)) {
                strKeyName = strKeyName.ToLowerInvariant();
                switch (strKeyName) {
                    case "wandertype":
                        switch (val) {
                            case "random":
                                wanderMode = NPCWanderMode.NWM_RANDOM;
                                break;
                            case "holdstill":
                            case "still":
                                wanderMode = NPCWanderMode.NWM_HOLD_STILL;
                                break;
                        }
                        break;

                    case "bcangivequest":
                        bCanGiveQuest = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;

                    case "tickstomove":
                        iTicksToMove = int.Parse(val);
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Appends at the next free slot; the array holds 255 entries, so routes must stay within
        /// that.
        /// </summary>
        public void AddWaypoint(LocValue newPoint) {
            waypointList[numWaypoints] = newPoint;
            numWaypoints++;
        }

        public override bool CanOpenDoor(dmDoor door) {
            return true; // townsmans can open doors
        }

        /// <summary>
        /// Only logs the opening; no base call is made here.
        /// </summary>
        public override void OpenDoor(dmDoor door, dmGame theGame) {
            theGame.AddStringToLog(Name + " opens a door.");
        }

    }
}
