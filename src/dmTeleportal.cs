/*
 * Models a tile-bound portal that moves the hero to a stored destination. When the hero steps on
 * it, EncroachedBy either teleports at once for auto portals, after resolving any surprise outcome
 * through P2l_ConsiderTeleportal, or opens a two-choice dialog whose answer comes back through
 * ProcessDialogResponse. A hidden portal stays undrawn until the hero stumbles onto it or a
 * detection roll in Update succeeds nearby. The surprise type is rolled once and then kept on the
 * portal and in the save, so a portal keeps the same behaviour afterwards. Save and load handle
 * this class's element before the base class's, and both sides must keep that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace DungeonMans
{
    public class dmTeleportal : dmUsableActor
    {
        public String strEntryDialogText;
        public String strResponse1;
        public String strResponse2;
        /// <summary>
        /// Destination used by every teleport path; saved under the "portaldest" element.
        /// </summary>
        public LocValue teleportLocation;
        public bool bHiddenUntilUsed;
        public bool bAutoPortal;

        /// <summary>
        /// Rounds left before the next detection roll; it starts at 0, so the first eligible update
        /// drops it below zero and rolls at once.
        /// </summary>
        public int iRoundsUntilNextDetectionAttempt;

        /// <summary>
        /// Marks the portal as the monster-party entrance, which changes the hero's dialog reason
        /// and what the two answers do.
        /// </summary>
        public bool bThisIsASuperAwesomeMonsterPartyPortal;

        public dmTeleportal()
            : base()
        {
            strEntryDialogText = "";
            strResponse1 = "";
            strResponse2 = "";
        }
        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // This class's element is written first and the base's afterwards; ReadFromSaveGame
            // reads them in the same order.
            writer.WriteStartElement("dmTeleportal");

            writer.WriteElementString("d", strEntryDialogText);
            writer.WriteElementString("r1", strResponse1);
            writer.WriteElementString("r2", strResponse2);
            writer.WriteElementString("bhidden", bHiddenUntilUsed.ToString());
            writer.WriteElementString("bauto", bAutoPortal.ToString());
            writer.WriteElementString("bismonsterparty", bThisIsASuperAwesomeMonsterPartyPortal.ToString());
            teleportLocation.WriteToXMLFile(ref writer, "portaldest");

            // The surprise type is stored as its integer value and cast back to the enum on load.
            writer.WriteElementString("portaltype", ((int)surpriseType).ToString());
            if (listMonstersToSpawn != null && listMonstersToSpawn.Count > 0)
            {
                for (int i = 0; i < listMonstersToSpawn.Count; i++)
                {
                    // Each spawn name gets an indexed element such as "portalmon_0",
                    // "portalmon_1"; the reader recognises them by the text "portalmon" in the
                    // name.
                    writer.WriteElementString("portalmon_" + i.ToString(), listMonstersToSpawn[i]);
                }
            }

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Data is only consumed when the reader is positioned on this class's element;
            // otherwise the reader goes straight to the base.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTeleportal")
            {
                reader.Read();

                // Each case reads its element's content, which moves the reader on; the loop stops
                // at this element's closing tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    String strr = reader.Name.ToLowerInvariant();
                    if(strr.Contains("portalmon")) {
                        // The list is created lazily, so it stays null for portals that saved no
                        // spawn names.
                        if (listMonstersToSpawn == null)
                            listMonstersToSpawn = new List<string>();
                        listMonstersToSpawn.Add(reader.ReadElementContentAsString());
                    }
                    switch (strr)
                    {
                        case "d":
                            strEntryDialogText = reader.ReadElementContentAsString();
                            break;
                        case "r1":
                            strResponse1 = reader.ReadElementContentAsString();
                            break;
                        case "r2":
                            strResponse2 = reader.ReadElementContentAsString();
                            break;
                        case "bhidden":
                            bHiddenUntilUsed = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        case "bauto":
                            bAutoPortal = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        case "bismonsterparty":
                            bThisIsASuperAwesomeMonsterPartyPortal = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        case "portaltype":
                            surpriseType = (ESurprisePortalType)reader.ReadElementContentAsInt();
                            break;
                        default:
                            teleportLocation.ReadFromXMLFile(reader);
                            break;
                    }
                }
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // Re-applies the hidden state to drawing after a load, so the portal does not show
            // before it is found.
            if (bHiddenUntilUsed)
                bDontDrawMe = true;
            base.PostLoadCleanup(theGame);
        }

        /// <summary>
        /// When this is unknown, the first auto use rolls a concrete outcome and stores it here, so
        /// later uses repeat that outcome.
        /// </summary>
        private ESurprisePortalType surpriseType;
        private List<String> listMonstersToSpawn;

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only heroes trigger the portal; any other actor goes straight to the base behaviour.
            if (encroacher is dmHero)
            {
                dmHero theHero = (dmHero)encroacher;
                bool bJustStumbled = false;
                // Stepping onto a hidden portal reveals it permanently and selects the "stumbles"
                // log message.
                if (bHiddenUntilUsed)
                {
                    bHiddenUntilUsed = false;
                    bDontDrawMe = false;
                    bJustStumbled = true;
                }

                if (bAutoPortal)
                {
                    if (bJustStumbled)
                    {
                        theGame.AddStringToLog("^3" + theHero.Name + " stumbles into a Teleportal!");
                    }
                    else
                    {
                        theGame.AddStringToLog("^3" + theHero.Name + " uses a Teleportal.");
                    }

                    WorldTile tTile = theGame.theCurrentLevel.GetTile(Location);
                    if (tTile != null)
                    {
                        // Treasure on the portal's tile is handed to the hero through StandingOn
                        // before any teleport, so it is not left behind.
                        foreach (dmActor stevemessiah in tTile.ContainedObjects())
                        {
                            if (stevemessiah is dmTreasure)
                            {
                                (stevemessiah as dmTreasure).StandingOn(theHero, theGame, Vector2.Zero);
                            }

                        }
                    }
                    // unknown lets P2l_ConsiderTeleportal roll the outcome and teleports only when
                    // it comes out normal; the two gear outcomes are handled wholly inside that
                    // method; any other value teleports directly.
                    switch (surpriseType)
                    {
                        case ESurprisePortalType.unknown:
                            if (P2l_ConsiderTeleportal(theHero))
                                theGame.TeleportHeroToLocation(teleportLocation);
                            break;
                        case ESurprisePortalType.send_only_gear:
                        case ESurprisePortalType.send_player_but_not_gear:
                            P2l_ConsiderTeleportal(theHero);
                            break;
                        default:
                            theGame.TeleportHeroToLocation(teleportLocation);
                            break;
                    }




                    // Returning false keeps the hero out of the portal's tile after an auto use.
                    return false;
                }
                // Only null texts get default wording; empty strings are kept as they are.
                if(strEntryDialogText == null) {
                    strEntryDialogText = "Enter the portal?";
                }
                if(strResponse1 == null) {
                    strResponse1 = "Yes!";
                }
                if(strResponse2 == null) {
                    strResponse2 = "What? No!";
                }

                // ProcessDialogResponse treats response 0 as strResponse1 and response 1 as
                // strResponse2.
                dmDialogBox db = new dmDialogBox();
                db.dialogInstigator = this;
                db.strDialogText = strEntryDialogText;
                db.iNumResponses = 2;
                db.dialogResponses[0] = strResponse1;
                db.dialogResponses[1] = strResponse2;

                if(bThisIsASuperAwesomeMonsterPartyPortal) {
                    theHero.dialogReason = HeroDialogReason.HERODR_EnterMonsterPartyPortal;
                } else {
                    theHero.dialogReason = HeroDialogReason.HERODR_JustADialog;
                }

                theGame.SpawnDialog(db);
            }

            // Non-auto portals and non-hero encroachers leave it to the base class whether the
            // tile can be entered.
            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// Returns true only when the outcome is normal, meaning the caller should teleport the
        /// hero itself; for either gear outcome it does all the work here and returns false. It
        /// uses the game from dmUtilities rather than a passed one.
        /// </summary>
        bool P2l_ConsiderTeleportal(dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;
            if (surpriseType == ESurprisePortalType.normal)
            {
                return true;
            }
            else if (surpriseType == ESurprisePortalType.unknown)
            {
                // The modifier acts as a percent chance: with 25, a 1d100 roll of 1 to 25 picks a
                // gear outcome, which a second 1d100 roll against 50 splits evenly. A chance of 0
                // or less always gives normal.
                int iP2LChance = dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_teleport_gear);
                if (iP2LChance > 0 && dmUtilities.RollDice("1d100") <= iP2LChance)
                {
                    surpriseType = (dmUtilities.RollDice("1d100") <= 50) ? ESurprisePortalType.send_only_gear : ESurprisePortalType.send_player_but_not_gear;
                }
                else
                {
                    surpriseType = ESurprisePortalType.normal;
                    return true;
                }
            }
            // Every equipped item except empty slots and dmFist items is removed from the hero's
            // inventory here, then re-spawned below as delayed treasure.
            List<dmItem> itemList = new List<dmItem>();
            for (int i = 0; i < hero.equippedItems.Length; i++)
            {
                dmItem theItem = hero.equippedItems[i];
                if (theItem == null)
                    continue;
                if (theItem is dmFist)
                    continue;
                hero.RemoveItemFromInventory(theItem, false);
                itemList.Add(theItem);
            }

            // The hero's position is captured before any teleport, so in the player-only case the
            // gear drops where the hero stood.
            LocValue itemLoc = hero.Location;
            if (surpriseType == ESurprisePortalType.send_player_but_not_gear)
            {
                theGame.TeleportHeroToLocation(teleportLocation);

                theGame.AddStringToLog("^1Teleportal:^7 ^3" + hero.Name + "^7 was teleported... but [his] equipped gear was not!");
            }
            else
            {
                // In the gear-only case the hero stays put and the items are sent to the portal's
                // destination instead.
                itemLoc = teleportLocation;
                theGame.AddStringToLog("^1Teleportal:^7 ^3" + hero.Name + "^7's gear was teleported off [his] body and elsewhere into the dungeon!");
            }
            float delayForItemSpawns = 0f;
            // Spawns are staggered by 0.1 each, so three items get delays of 0, 0.1 and 0.2; each
            // starts at itemLoc and lands on a nearby tile chosen for loot.
            for (int i = 0; i < itemList.Count; i++)
            {
                theGame.PrepareDelayedTreasureEvent(itemList[i], itemLoc, dmUtilities.GetSuitableNearbyTileForLootToss(itemLoc).Location, delayForItemSpawns);
                delayForItemSpawns += 0.1f;
            }

            // These effects use the hero's current location, which is the destination when the
            // hero was the one teleported.
            theGame.SpawnEmitterFromArchetype("summoning_poof").Location = hero.Location;
            theGame.SpawnEmitterFromArchetype("emitter_confused_one_shot").Location = hero.Location;
            hero.JuggleMe(4.5f); //If you're using a Teleportal, you're probably an idiot.
            return false;
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            // Response 0, the first answer, teleports; response 1 does nothing for an ordinary
            // portal.
            if (iResponseNum == 0)
            {
                theGame.TeleportHeroToLocation(teleportLocation);
            }
            // Only the monster-party portal uses the answer further: accepting sets the party
            // counter to 2, and declining grants the achievement.
            if(bThisIsASuperAwesomeMonsterPartyPortal)
            {
                if(iResponseNum==0)
                {
                    theGame.dungeonMans.iJustStartedMonsterPartyCounter = 2;
                }
                else
                {
                    dmChievo.GrantAchievement(AchievementEnum.DECLINE_MONSTER_PARTY);
                }
            }
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // Auto portals are drawn with a pulsing cyan tint in place of the base drawing.
            if (bAutoPortal)
            {
                Color colorToDraw = new Color(); //kind of annoying defining my own color, but since I'm just going to use alpha I have no problem.
                Color baseColor = EvlatroColor.Cyan;
                glowEffectTimer += (float)theGame.GameUpdateFrameDeltaTime * 0.25f;
                // Multiplying by 6.28 gives about one pulse per unit of glowEffectTimer, and the
                // timer advances at a quarter of the frame delta, so a full pulse takes about 4
                // units of delta time.
                float mul = (float)Math.Sin(glowEffectTimer * 6.28);
                colorToDraw.R = baseColor.R;
                colorToDraw.G = baseColor.G;
                colorToDraw.B = baseColor.B;
                // Alpha swings between 160 - 95 = 65 and 160 + 95 = 255, so it always fits in a
                // byte.
                colorToDraw.A = (byte)(160 + (95 * mul));
                theRenderer.DrawActor(this, colorToDraw);
                return;
            }

            base.DrawActor(theGame, theRenderer);
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            // The hidden state is reasserted on every update, after the base update has run.
            if (bHiddenUntilUsed)
            {
                bDontDrawMe = true;
            }

            // The ambient flag limits the detection check to once while it stays set, and only
            // hidden portals take part.
            if (!bProcessedAmbientUpdateThisGameRound && bHiddenUntilUsed)//for noticion
            {
                bProcessedAmbientUpdateThisGameRound = true;
                dmHero theHero = theGame.dungeonMans;
                if (theHero != null && theGame.theCurrentLevel is dmDungeonLevel)
                {
                    WorldTile selfTile = theGame.theCurrentLevel.GetTile(Location);

                    // Detection needs the hero within 6 flat tiles (distance below 7) and hero
                    // line of sight on this tile.
                    if (theHero.Location.FlatTileDistanceFrom(Location) < 7 && selfTile.bHasHeroLOS)
                    {
                        dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;
                        iRoundsUntilNextDetectionAttempt--;
                        if (iRoundsUntilNextDetectionAttempt < 0)
                        {
                            // The countdown is refilled with 1d6+12, so 13 to 18 rounds pass
                            // between rolls.
                            iRoundsUntilNextDetectionAttempt += dmUtilities.RollDice("1d6+12");
                            int iNose = theHero.GetDungeonSenseScore() + dmUtilities.RollDice("1d100");
                            // Example: a dungeon sense of 20 needs a 1d100 roll of 71 or more to
                            // pass 90, a 30% chance per roll; a score of 90 or more always
                            // succeeds.
                            if (iNose > 90)
                            {
                                theLevel.AddDungeonSenseMessage(theHero.Name + " detects a hidden portal!");
                                theGame.CreateFloatingText("!!", false, EvlatroColor.Orange, Location, 3.0, 64);
                                bHiddenUntilUsed = false;
                                bDontDrawMe = false;
                            }
                        }
                    }
                }
            }

        }
    }
}
