/*
 * A paid gamble encounter. When the hero steps onto this actor, a dialog offers the stakes the
 * hero can afford. The chosen answer takes the money, fills three linked single-use chests at
 * stored treasure locations and teleports the hero to a stored destination. Each chest's contents
 * come from its own d20 roll, and the stake decides between two table ranks. The locations and the
 * destination go through the save game in a fixed order, and the read and write methods must keep
 * that order in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmBlingReaper : dmUsableActor
    {
        /// <summary>
        /// Tile spots for the chests, filled by AddTreasureLocation and read at indexes 0 to 2 in
        /// PrepareTreasureChestsRank. It must hold at least three entries before a paid answer is
        /// processed.
        /// </summary>
        List<LocValue> treasureLocs;

        /// <summary>
        /// Where the hero is sent after paying; saved and restored together with the locations.
        /// </summary>
        public LocValue teleportDestination;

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
            // Creates an empty list so that a reaper with no locations still saves a count of 0.
            if(this.treasureLocs == null)
                this.treasureLocs = new List<LocValue>();

            // The layout is the element, the count, each location, then the destination, followed
            // by the base data. ReadFromSaveGame reads them back in this same order.
            writer.WriteStartElement("dmBlingReaper");
            writer.WriteElementString("count", this.treasureLocs.Count.ToString());
            foreach (var l in treasureLocs)
                l.WriteToXMLFile(ref writer);
            this.teleportDestination.WriteToXMLFile(ref writer);
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // Reset first so a load never keeps earlier locations. If the element is absent, the
            // list stays empty and only the base data is read.
            this.treasureLocs = new List<LocValue>();
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmBlingReaper")
            {
                // Steps past the start tag onto the count element.
                reader.Read();
                int iLocListCount = reader.ReadElementContentAsInt();
                for (int i = 0; i < iLocListCount; ++i)
                {
                    LocValue l = new LocValue();
                    l.ReadFromXMLFile(reader);
                    treasureLocs.Add(l);
                }
                this.teleportDestination = new LocValue();
                teleportDestination.ReadFromXMLFile(reader);

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if(encroacher is dmHero)
            {
                dmHero theHero = (dmHero)encroacher;
                dmDialogBox ddb_PayMe = new dmDialogBox();
                ddb_PayMe.dialogInstigator = this;
                // Checks the larger stake first. A hero who can afford 10,000,000 gets all three
                // answers, one with at least 1,000,000 gets two, and anyone poorer gets only the
                // refusal, which comes back as response 0.
                if (theHero.CanAfford( 10000000 ))
                {
                    ddb_PayMe.strDialogText = "You feelin' lucky, champ?";
                    ddb_PayMe.iNumResponses = 3;
                    ddb_PayMe.dialogResponses[0] = "No, actually. Sorry.";
                    ddb_PayMe.dialogResponses[1] = "Oh I'm feeling " + dmUtilities.ConvertIntToCoinString(1000000) + " lucky.";
                    ddb_PayMe.dialogResponses[2] = "I'm gonna drop " + dmUtilities.ConvertIntToCoinString(10000000) + " on you without even noticing it.";
                }
                else if (theHero.CanAfford( 1000000 ))
                {
                    ddb_PayMe.strDialogText = "You feelin' lucky, champ?";
                    ddb_PayMe.iNumResponses = 2;
                    ddb_PayMe.dialogResponses[0] = "No, actually. Sorry.";
                    ddb_PayMe.dialogResponses[1] = "Oh I'm feeling " + dmUtilities.ConvertIntToCoinString(1000000) + " lucky.";
                }
                else
                {
                    ddb_PayMe.strDialogText = "Listen chump, you wanna roll with the big dawgs you come back here with at least " + dmUtilities.ConvertIntToCoinString(1000000) + " janglin' around in those vendor pants of yours.";
                    ddb_PayMe.iNumResponses = 1;
                    ddb_PayMe.dialogResponses[0] = "I don't appreciate that! Do you even know the cost of tuition nowadays?";
                }
                // The dialog is shown, and the base encroach handling still runs below.
                theGame.SpawnDialog(ddb_PayMe);

            }
            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// Adds the location only if an equal one is not already listed. It returns the argument
        /// either way.
        /// </summary>
        public LocValue AddTreasureLocation( LocValue l )
        {
            if(this.treasureLocs == null)
            {
                this.treasureLocs = new List<LocValue>();
            }
            if(!this.treasureLocs.Contains(l))
                this.treasureLocs.Add(l);

            return l;
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            dmHero theHero = theGame.dungeonMans;
            // Answer indexes match the dialog built in EncroachedBy: 0 declines, 1 pays 1,000,000
            // and 2 pays 10,000,000.
            switch(iResponseNum)
            {
                // Declining returns before the chest setup, the teleport and the base response
                // handling.
                case 0: 
                    return; //She doesn't take money
                case 1:
                    this.TakeMoneyFromPlayer(theHero, 1000000);
                    break;
                case 2:
                    this.TakeMoneyFromPlayer(theHero, 10000000);
                    break;
            }

            // Answer 1 becomes rank 0 and answer 2 becomes rank 1.
            // DecideWhatTheHellToPutInTheChest uses the rank to choose between the lower and
            // higher loot tables.
            this.PrepareTreasureChestsRank(iResponseNum - 1);

            theGame.TeleportHeroToLocation(this.teleportDestination, false);
            theGame.AddStringToLog("^oChoose wisely...^7");

            base.ProcessDialogResponse(iResponseNum, theGame, null);
        }

        /// <summary>
        /// Deducts the stake and plays the coin sound. Affordability was already checked when the
        /// dialog was built.
        /// </summary>
        private void TakeMoneyFromPlayer(dmHero hero, int iMoney)
        {
            hero.ChangeMoney(-iMoney);
            dmAudio.PlayFX("pickup_coin");
        }

        /// <summary>
        /// Spawns three fancy single-use chests at the first three treasure locations and rolls
        /// each chest's contents separately. Then it links every chest to the other two.
        /// </summary>
        private void PrepareTreasureChestsRank(int iChestRank)
        {
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;
            dmSingleUseConjuringBox chest = (dmSingleUseConjuringBox)theGame.SpawnActorFromArchetype("single_use_fancy_chest");
            theLevel.AddObjectToTile(chest, this.treasureLocs[0].X, this.treasureLocs[0].Y);
            this.DecideWhatTheHellToPutInTheChest(chest, iChestRank);

            dmSingleUseConjuringBox chest2 = (dmSingleUseConjuringBox)theGame.SpawnActorFromArchetype("single_use_fancy_chest");
            theLevel.AddObjectToTile(chest2, this.treasureLocs[1].X, this.treasureLocs[1].Y);
            this.DecideWhatTheHellToPutInTheChest(chest2, iChestRank);

            dmSingleUseConjuringBox chest3 = (dmSingleUseConjuringBox)theGame.SpawnActorFromArchetype("single_use_fancy_chest");
            theLevel.AddObjectToTile(chest3, this.treasureLocs[2].X, this.treasureLocs[2].Y);
            this.DecideWhatTheHellToPutInTheChest(chest3, iChestRank);

            // Each chest gets a link to both of the others, six links in all, so the three boxes
            // are tied together as a set.
            chest.LinkToBox(chest2);
            chest.LinkToBox(chest3);

            chest2.LinkToBox(chest);
            chest2.LinkToBox(chest3);

            chest3.LinkToBox(chest);
            chest3.LinkToBox(chest2);
        }

        /// <summary>
        /// Rolls 1d20 and sets the box to spawn either an item or a champion monster. A 1 gives a
        /// star shard, 2 an epic weapon, 3 epic armor, 4 to 9 a weapon-rack weapon, 10 to 17 a rank
        /// 1 boss, 18 and 19 a rank 2 boss, and 20 a fixed rank 2 archetype. Each branch returns,
        /// so later checks only see higher rolls.
        /// </summary>
        private void DecideWhatTheHellToPutInTheChest(dmSingleUseConjuringBox box, int iChestRank)
        {
            int iDieRoll = dmUtilities.RollDice("1d20");
            dmGame theGame = dmUtilities.theGame;

            //1 Star Shard!
            if(iDieRoll == 1)
            {
                box.strItemEnchant = "";
                box.strArchetypeOfThingToSpawn = "academyitem_star_shard";
                box.bIsItem = true;
                return;
            }
            // For rolls 2, 3 and 4 to 9, rank 0 draws from the lower tables and any other rank
            // draws from the higher ones. The matching enchant table is set alongside.
            if(iDieRoll == 2)
            {
                box.strItemEnchant = "tt_epic_loot_weapon_prefixes_master";
                if (iChestRank == 0)
                {
                    box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable("tt_epic_loot_treasure_weapons_1");
                }
                else
                {
                    box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable("tt_epic_loot_treasure_weapons_2");
                }
                box.bIsItem = true;
                return;
            }
            if(iDieRoll == 3)
            {
                box.strItemEnchant = "tt_epic_loot_armor_prefixes_master";
                if (iChestRank == 0)
                {
                    box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable("tt_epic_loot_treasure_armor_1");
                }
                else
                {
                    box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable("tt_epic_loot_treasure_armor_2");
                }

                box.bIsItem = true;
                return;
            }

            // Rolls 4 to 9 land here, 6 of the 20 outcomes.
            if (iDieRoll < 10)
            {
                box.strItemEnchant = "tt_weapon_rack_prefixes_03";
                if (iChestRank == 0)
                {
                    box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable("tt_weapons_6");
                }
                else
                {
                    box.strArchetypeOfThingToSpawn = dmUtilities.RollOnTable("tt_weapons_9");
                }
                box.bIsItem = true;
                return;
            }

            if(iDieRoll < 18)
            {
                // The monster branches do not set bIsItem. They take the boss table entry for
                // three levels above the hero, so a level 5 hero gets the entry for 8.
                box.strArchetypeOfThingToSpawn = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 3);
                box.iChampionRank = 1;
                return;
            }
            if (iDieRoll < 20)
            {
                box.strArchetypeOfThingToSpawn = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 3);
                box.iChampionRank = 2;
                return;
            }
            // Only a roll of 20 can remain at this point.
            if(iDieRoll == 20)
            {
                box.strArchetypeOfThingToSpawn = "ultimate_purpleated_jibbasnap";
                box.iChampionRank = 2;
            }
        }
    }
}
