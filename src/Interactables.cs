/*
 * Defines the interactive dungeon objects a hero can bump into: a bookshelf that may hand over an
 * item, a chest that summons champions and pays out loot once they are all down, a soul-gated
 * portal to a boss fight, a one-use magic pool, a memorial statue, a desk that opens the
 * cartography menu, and a manager that raises and lowers groups of wall tiles. Five of the six
 * usable objects react in EncroachedBy by spawning a dmDialogBox. The chosen answer comes back
 * through ProcessDialogResponse, or through an onReceiveInput callback for the portal. The classes
 * that persist state write their own XML element and then call the base writer, and their readers
 * consume those children in the written order before handing the reader to the base. The wall
 * manager only flips group states when triggered and applies the tile changes and render rebuild
 * on its next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Bookshelf that shows a message when the hero bumps it and may offer an item once. It offers
    /// either a fixed item or, with iChanceOfItem percent probability, one rolled from
    /// strItemTable. The offered item stays on the shelf until the hero takes it.
    /// </summary>
    public class dmBookshelf : dmUsableActor
    {
        /// <summary>
        /// The thing this bookshelf has to say.
        /// </summary>
        public string strReading;
        /// <summary>
        /// The name of an arbitrary results chart whose texts all work for reading off the this shelf.
        /// </summary>
        public string strReadChart;
        /// <summary>
        /// An item that this bookshelf is always willing to give away if the hero digs it.
        /// </summary>
        public string strItemToGive;
        /// <summary>
        /// A treasure table that defines what item's a Bobby Bookshelf might give away.
        /// </summary>
        public string strItemTable;
        /// <summary>
        /// Percentage chance (0-100) that this shelf will be willing to give away an item, if it has one to give.
        /// </summary>
        public int iChanceOfItem;


        /// <summary>
        /// (Non-persistent) Whether or not the bookshelf has an item available to give away.
        /// </summary>
        public dmItem itemOnShelf;

        /// <summary>
        /// Saved and restored with the shelf but not read anywhere else in this class.
        /// </summary>
        public int iThreatModifier;

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmBookshelf, otherwise this cast throws an
            // InvalidCastException.
            dmBookshelf arc = (dmBookshelf)_arc;

            this.strReadChart = arc.strReadChart;
            this.strReading = arc.strReading;
            this.strItemToGive = arc.strItemToGive;
            this.iChanceOfItem = arc.iChanceOfItem;
            this.strItemTable = arc.strItemTable;

            base.InitFromArchetype(_arc);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // The element order written here is the order ReadFromSaveGame consumes, so the two
            // methods must change together.
            writer.WriteStartElement("dmBookshelf");
            {
                writer.WriteElementString("strReading", this.strReading);
                writer.WriteElementString("strReadChart", this.strReadChart);
                writer.WriteElementString("strItemToGive", this.strItemToGive);
                // Stored as text and read back with ReadElementContentAsInt. A shelf that has
                // already rolled saves -1 here, which keeps it from rolling again after a load.
                writer.WriteElementString("chanceofitem", this.iChanceOfItem.ToString());
                writer.WriteElementString("threatmod", this.iThreatModifier.ToString());

                // This flag tells the reader whether an itemArchetype element and the item's own
                // saved block follow.
                writer.WriteElementString("hasitem", this.itemOnShelf == null ? "false" : "true");

                if (this.itemOnShelf != null)
                {
                    // The archetype name is written first so the loader can spawn a matching item
                    // before letting it read its own state.
                    writer.WriteElementString("itemArchetype", this.itemOnShelf.ArchetypeName);
                    this.itemOnShelf.WriteToSaveGame(writer);
                }
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {

            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmBookshelf")
            {
                // Steps past the dmBookshelf start tag onto the first child. Every following read
                // takes the next element in sequence, because elements are not looked up by name.
                reader.Read();

                this.strReading = reader.ReadElementContentAsString();
                this.strReadChart = reader.ReadElementContentAsString();
                this.strItemToGive = reader.ReadElementContentAsString();
                this.iChanceOfItem = reader.ReadElementContentAsInt();
                this.iThreatModifier = reader.ReadElementContentAsInt();

                // Compares against the exact lowercase text the writer emits for hasitem.
                bool bHasItem = reader.ReadElementContentAsString() == "true";
                if (bHasItem)
                {
                    string itmArch = reader.ReadElementContentAsString();
                    // A fresh item is spawned from the saved archetype and then overwritten by its
                    // saved state on the next line.
                    this.itemOnShelf = theGame.SpawnItemFromArchetype(itmArch, -1);
                    this.itemOnShelf.ReadFromSaveGame(reader, theGame);
                }


                // Consumes the closing dmBookshelf tag so the base class starts on its own
                // element.
                reader.ReadEndElement();
            }

            // Called whether or not the dmBookshelf element was found, so the base data is still
            // read when this element is absent.
            base.ReadFromSaveGame(reader, theGame);
        }

       
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;

            // Rewinds the definition's key cursor so every key is seen from the start.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                // Keys are matched case-insensitively. Text values are lowercased before being
                // stored, and unrecognised keys are skipped.
                key = key.ToLowerInvariant();

                switch (key)
                {

                    case "readchart":
                        {
                            this.strReadChart = val.ToLowerInvariant();
                            break;
                        }
                    case "message":
                        {
                            this.strReading = val.ToLowerInvariant();
                            break;
                        }
                    case "itemtogive":
                        {
                            this.strItemToGive = val.ToLowerInvariant();
                            break;
                        }
                    case "itemtable":
                        {
                            this.strItemTable = val.ToLowerInvariant();
                            break;
                        }
                    case "chanceofitem":
                        {
                            // Parsed with dmUtilities.GetIntValue and treated by EncroachedBy as a
                            // percentage.
                            this.iChanceOfItem = dmUtilities.GetIntValue(val);
                            break;
                        }
                }

               def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

       
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only the hero triggers the shelf, and only while the shelf blocks entry to its tile.
            if (encroacher is dmHero && this.bBlockTileEntry == true)
            {
                if (this.itemOnShelf != null)
                {
                        // Reached when the hero declined the item on an earlier visit, because the
                        // item is kept in itemOnShelf.
                        strReading = "That " + itemOnShelf.GetName() + " you left on the shelf is still here.";
                }
                else
                {
                    // no item. Either give one or decide whether we're giving one
                    if (this.strItemToGive != null && this.strItemToGive != "")
                    {
                        // A fixed item always wins over the random roll. Clearing strItemToGive
                        // and setting iChanceOfItem to -1 makes this a one-time gift.
                        itemOnShelf = theGame.SpawnItemFromArchetype(strItemToGive, -1);
                        strReading = "Well this is interesting. This shelf contains a " + GetFlavorStringModifier(itemOnShelf) + "^5" + itemOnShelf.GetName() + "^7";
                        // do not allow a further roll
                        strItemToGive = null;
                        iChanceOfItem = -1;
                    }
                    else if (iChanceOfItem > 0)
                    {
                        // Percent roll, assuming a non-negative RandomInt: with iChanceOfItem 30,
                        // a remainder of 29 gives an item and 30 does not.
                        if ((dmUtilities.RandomInt() % 100) < iChanceOfItem)
                        {
                                // strItemToGive briefly holds the rolled archetype name only so it
                                // can be spawned, and it is cleared again afterwards.
                                strItemToGive = dmUtilities.RollOnTable(strItemTable);
                                itemOnShelf = theGame.SpawnItemFromArchetype(strItemToGive, -1);
                                strReading = "Well this is interesting. This shelf contains a " + GetFlavorStringModifier(itemOnShelf) + "^5" + itemOnShelf.GetName() + "^7";
                                // do not allow a further roll
                                strItemToGive = null;
                        }

                        // Set whether the roll succeeded or failed, so each shelf gets at most one
                        // random roll.
                        iChanceOfItem = -1;
                    }
                   
                    // Item text or the purged message takes priority. Only a shelf with no text
                    // yet rolls a line from strReadChart.
                    if(strReading == null || strReading == "")
                    {
                        strReading = dmUtilities.RollOnTable(strReadChart);
                    }
                }


                dmDialogBox box = null;

                // With an item present the dialog offers take or leave. Response 0 is handled by
                // ProcessDialogResponse.
                if (itemOnShelf != null)
                {
                    string[] responses =
                    {
                        "I'll take that!",
                        "Best to leave it here."
                    };

                    box = new dmDialogBox(this, strReading, responses);

                }
                else
                {
                    box = new dmDialogBox(this, strReading);
                }

                theGame.SpawnDialog(box);
            }

            // The dialog is queued first, and the base handler still decides the return value.
            return base.EncroachedBy(encroacher, theGame);
        }


        /// <summary>
        /// Returns a prefix for book consumables, so a book reads as a copy of its name and not as
        /// a bare title. Any other item gets an empty prefix.
        /// </summary>
        string GetFlavorStringModifier(dmItem item)
        {
            if(item is dmConsumable)
            {
                if(((dmConsumable)item).itemType == "book")
                {
                    return "copy of ";
                }
            }

            return "";
        }
        /// <summary>
        /// Only response 0 while an item is present hands it over. Any other choice leaves the item
        /// for a later visit.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            if (itemOnShelf != null && iResponseNum == 0)
            {
                theGame.dungeonMans.GiveItemToCharacter(this.itemOnShelf);
                itemOnShelf = null;
                // Replaces the message so later visits show the emptied shelf and not the stale
                // item text.
                strReading = "It appears you've purged everything useful from this bookshelf.";
            }

        }
    }

    /// <summary>
    /// Chest that summons three encounters' worth of monsters, some of them promoted to champions.
    /// It scatters treasure and removes itself once every champion is dead, removed or missing.
    /// </summary>
    public class dmExileChest : dmUsableActor
    {
        /// <summary>
        /// Live champion references. After a load they are rebuilt from id_championList in
        /// PostLoadCleanup.
        /// </summary>
        public List<dmMonster> championList;
        /// <summary>
        /// Saved actor ids that are kept only between ReadFromSaveGame and PostLoadCleanup.
        /// </summary>
        public List<int> id_championList;
        public bool bEncounterSpawned;
        public int iRewardLevel;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmExileChest");
            {
                // Lowercased to match the text dmUtilities.ParseBoolean reads back.
                writer.WriteElementString("spawned", this.bEncounterSpawned.ToString().ToLowerInvariant());
                // Counts only non-null champions, which equals the number of mon_ elements written
                // below. The reader relies on this count to know how many ids to read.
                writer.WriteElementString("numchamps", this.championList.Count(c => c != null).ToString());

                for (int i = 0; i < this.championList.Count; i++)
                {
                    if (this.championList[i] != null)
                    {
                        // The suffix keeps the list index, so names can skip numbers where a
                        // champion was null. The reader ignores these names and reads the values
                        // in order.
                        writer.WriteElementString("mon_" + i.ToString(), this.championList[i].m_id.ToString());
                    }
                }
                
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {

            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmExileChest")
            {
                reader.Read();

                // Reads children by name until the closing tag. Any unrecognised node is stepped
                // over one node at a time.
                while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    switch (reader.Name.ToLowerInvariant())
                    {
                        case "spawned":
                            {
                                this.bEncounterSpawned = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                                break;
                            }
                        case "numchamps":
                            {
                                int numChamps = reader.ReadElementContentAsInt();
                                this.id_championList = new List<int>();

                                for (int i = 0; i < numChamps; i++)
                                {
                                    // Each call consumes the next mon_ element regardless of its
                                    // name, exactly numChamps times.
                                    this.id_championList.Add(reader.ReadElementContentAsInt());
                                }
                                
                                break;
                            }
                        default:
                            {
                                reader.Read();
                                break;
                            }
                    }
                    
                }

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        
        public override void PostLoadCleanup(dmGame theGame)
        {
            // Resolves saved ids to actors after all actors are loaded. Ids that no longer match
            // an actor are dropped, so the rebuilt list can be shorter than the saved one.
            foreach (int iD in this.id_championList)
            {
                dmActor lookup = dmUtilities.GetGameActorByID(iD);
                if (lookup != null)
                {
                    this.championList.Add(lookup as dmMonster);
                }
            }      
            base.PostLoadCleanup(theGame);
        }

        public override void PostCreateCleanup()
        {
            // do any cleanup after this object is spawned and initialized
            this.bChampionGlowEffect = true;
            // Red glow at about a quarter opacity marks the chest as a champion-style object.
            this.glowEffectColor = new Color(255, 0, 0, 64);
            // Created here so Update and PostLoadCleanup have a list to read and append to.
            this.championList = new List<dmMonster>();
            base.PostCreateCleanup();
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // The warning appears only until the encounter has been started. Afterwards bumping
            // falls through to the base behaviour.
            if (encroacher is dmHero && this.bEncounterSpawned == false)
            {
                dmDialogBox box = new dmDialogBox();
                box.dialogInstigator = this;
                box.strDialogText = "Though the rewards may be great, act with caution: disturbing this chest will summon powerful champions, long in exile. You must defeat them all to claim the rewards.";
                
                box.iNumResponses = 2;
                box.dialogResponses[0] = "Yes, I will challenge these long exiled champions!";
                box.dialogResponses[1] = "No, they were likely exiled for a reason and I don't want to get involved in monster politics.";

                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;

                theGame.SpawnDialog(box);

                
                // Returns true after queuing the warning, not the base result.
                return true;
            }

            return base.EncroachedBy(encroacher, theGame);
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            // Response 0 is the accept line of the warning dialog.
            if (iResponseNum == 0)
            {
                this.SpawnExiledMonsters();  
            }
            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        public override void Update(dmGame theGame)
        {
            // Counts a champion as finished when it is null, flagged for removal, or at zero or
            // less health. The reward fires when that count reaches the list size.
            if (bEncounterSpawned == true)
            {
                // has every threat been dispatched?
                int deadCount = 0;
                foreach (dmMonster champ in championList)
                {
                    if (champ != null)
                    {
                        if (champ.bRemove == true || champ.health <= 0)
                        {
                            deadCount++;
                        }
                    }
                    else
                    {
                        deadCount++;
                    }
                }

                // With an empty championList, 0 of 0 satisfies this test on the first Update after
                // the encounter is marked spawned.
                if (deadCount >= championList.Count)
                {
                    // spawn the reward
                    dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
                    string treasureTable = level.treasureTable;

                    if (String.IsNullOrEmpty(treasureTable))
                    {
                        // Falls back to a fixed master table when the level names none.
                        treasureTable = "generic_master_treasure_table";
                    }
                    // Reward level is the location's threat plus one. For example, a threat of 10
                    // gives reward level 11.
                    iRewardLevel = level.DetermineThreatFromLocation(this.Location)+1;

                    float eventOffset = 0.0f;
                    dmItem result = null;
                    // Ten generation attempts. Only successful ones are queued, each 0.1 later
                    // than the last, so ten successes use offsets 0.0 to 0.9.
                    for (int i = 0; i < 10; i++)
                    {
                        // Every roll uses the chest's own tile and level for context, while each
                        // item lands on its own nearby toss tile.
                        result = dmUtilities.GenerateItemFromMasterTable(treasureTable, iRewardLevel, null, null, level.GetTile(this.Location), theGame.theCurrentLevel as dmDungeonLevel);
                        if (result != null)
                        {
                            // spawn each item a little later than the last
                            WorldTile lootTile = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
                            theGame.PrepareDelayedTreasureEvent(result, this.Location, lootTile.Location, eventOffset);
                            eventOffset += 0.1f;
                        }

                    }



                    // one MORE epic item goes last
                    result = dmUtilities.GenerateItemFromMasterTable("epic_loot_master_treasure_table", iRewardLevel, null, null, level.GetTile(this.Location), theGame.theCurrentLevel as dmDungeonLevel);
                    if (result != null)
                    {
                        WorldTile lootTile = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
                        theGame.PrepareDelayedTreasureEvent(result, this.Location, lootTile.Location, eventOffset);
                        eventOffset += 0.1f;                       
                    }
                    
                    


                    // The chest removes itself once the reward has been queued.
                    this.RemoveMeFromGame(theGame);
                }
            }

            base.Update(theGame);
        }

        /// <summary>
        /// Marks the encounter as started and then spawns three random encounters around the chest.
        /// The first creature of each encounter element is promoted until three champions exist.
        /// </summary>
        void SpawnExiledMonsters()
        {
            // Set before the level check, so the chest counts as triggered even if nothing is
            // spawned.
            bEncounterSpawned = true;
            dmGame game = dmUtilities.theGame;
            dmDungeonLevel level = game.theCurrentLevel as dmDungeonLevel;

            this.championList = new List<dmMonster>();

            if (level == null)
            {
                return;
            }

            // Same reward level formula as Update, used here for the champion promotions.
            iRewardLevel = level.DetermineThreatFromLocation(this.Location)+1;

            int champCount = 0;

            // three enemy encounters, and for each one, the first instance of this enemy will be elevated to be a champion
            for (int i = 0; i < 3; i++)
            {
                // first choose an enemy encounter -- retrieve the monsters involved
                string choice = dmUtilities.GetEncounterForThisFloor(level, 1, false);
                dmEncounterData encounterData = (dmEncounterData)(dmUtilities.theGame.GetNewGenerationDataArchetype(choice));
                foreach (dmEncounterElement el in encounterData.encounterElements)
                {
                    // The quantity text is parsed again on each loop test, and each creature gets
                    // its own spot near the chest.
                    for (int n = 0; n < dmUtilities.GetIntValue(el.quantity); n++)
                    {
                        // save off a new tile for each creature this encounter normally spawns
                        WorldTile spawnTile = level.GetEmptyTileSortOfNearHere(Location);


                        // spawn the creature
                        dmMonster mon = level.SpawnCreature(spawnTile.Location, el.monster) as dmMonster;

                        if (mon != null)
                        {
                            // If needed, do some tier adjustment just like your first visit
                            if (level.myGDE != null)
                            {
                                if (level.myGDE.bDungeonHasBeenModdedByAdventureMap == true)
                                {
                                    // Mirrors the scaling and perks the level applies when
                                    // adventure-map modding is on, so summoned monsters match the
                                    // floor.
                                    mon.ScaleMonsterToThreatLevel(level.DetermineThreatFromLocation(spawnTile.Location), true);
                                    level.myGDE.AddPerksToSpawnedCreature(mon);
                                }
                            }


                            // check desired quantity for championing
                            if (champCount < 3 && n == 0)
                            {
                                // Only the very first champion can become an ultra champion, and
                                // only when the reward level is at least 11.
                                if (this.iRewardLevel >= 11 && i == 0 && champCount == 0)
                                {
                                    // promote the first enemy of the first champion type to an ultra Champion if iRewardLevel is 11+
                                    mon.PromoteToUltraChampion(game, true, iRewardLevel, level);
                                }
                                else
                                {
                                    // all other first instances become regular champions
                                    mon.PromoteToChampion(game, true, iRewardLevel, level);
                                }

                                // Only promoted monsters are tracked, so ordinary summons do not
                                // block the reward.
                                championList.Add(mon);
                                champCount++;
                            }

                            // play the summon effect
                            game.SpawnEmitterFromArchetype("summoning_poof").Location = spawnTile.Location;
                        }
                    }
                }

            }

            // shake the screen
            game.camShakeTime += 250.0;
        }
    }

    /// <summary>
    /// Portal that warns the hero about the souls they carry and starts the area's boss encounter
    /// on confirmation. While it stands, it keeps some neighbouring tiles clipped.
    /// </summary>
    public class dmHalloweenDeathGate : dmUsableActor
    {
        public LocValue teleportDestination;
        public dmMonster myBossMonster;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

       

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero )
            {

                dmHero theHero = (dmHero)(encroacher);
                // Souls are counted from the hero's halloween_gate_soul item quantity each time
                // the gate is bumped.
                int numSouls = GetNumWardingSoulsOnHero();

                //first build a dialog box with the necessary options
                dmDialogBox gateWarning = new dmDialogBox();
                gateWarning.dialogInstigator = this;
                gateWarning.bUseInstigatorSpriteList = true;
                gateWarning.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("pumpkin_sprite"));
                gateWarning.strDialogText = "Before you is a swirling portal of spookified cyriro, ready to whisk you off to parts unknown.\n\n ^1HOWEVER!^7\n\n ";
                gateWarning.strDialogText += "The energy of the journey will surely tear any mortal soul to pieces... unless they have some convenient lesser souls to bear the burden.\n\n ";
                gateWarning.strDialogText += "You are carrying ^o"+numSouls+" "+ dmUtilities.Pluralize("soul", numSouls) + "^7 and if you use the portal, \n\n ";
                if (numSouls == 0)
                {
                    gateWarning.strDialogText += "^1You will die, immediately and without question.^7";
                    gateWarning.iNumResponses = 2;
                    gateWarning.dialogResponses[0] = "Nice try Spooky Portal, but you can't trick me! I got this.";
                    gateWarning.dialogResponses[1] = "Guess I'll get me some souls from around here somewhere!";
                }
                else
                {
                    // Ten percent per soul, capped at 100. For example, 4 souls gives 40% and 12
                    // souls gives 120, which is capped to 100.
                    int healthMult = numSouls * 10;
                    if (healthMult > 100)
                    {
                        healthMult = 100;
                    }
                    gateWarning.strDialogText += "Your health, mana, and stamina will be set at " + healthMult + "% of their maximum when the battle begins.";
                    gateWarning.iNumResponses = 2;
                    // Uses the uncapped soul fraction. With 4 souls and 200 max health the
                    // threshold is 80, so a hero on 79 health sees the bonus line.
                    if (theHero.health < theHero.maxHealth*(numSouls*0.1f) )
                    {
                        gateWarning.dialogResponses[0] = "That's more health than I have right now! Sweet deal, let's do this.";
                    }
                    else
                    {
                        gateWarning.dialogResponses[0] = "I'm ready! Let's do this.";
                    }

                    gateWarning.dialogResponses[1] = "Hmmm... not yet. I'll get me some souls from around here somewhere!";
                    
                }

                // Responses are routed to this callback instead of ProcessDialogResponse.
                gateWarning.onReceiveInput = OnPlayerChooseEnterOrExit;

                theGame.SpawnDialog(gateWarning);
                // Returns false after queuing the dialog and does not fall through to the base
                // handler.
                return false;
            }

            return base.EncroachedBy(encroacher, theGame);
        }

        int GetNumWardingSoulsOnHero()
        {
            
            return dmUtilities.theGame.dungeonMans.GetItemQuantity("halloween_gate_soul");
        }

        public void OnPlayerChooseEnterOrExit(int iResponseNum, dmDialogBox oldbox)
        {
            // Any answer other than the first leaves the gate in place.
            if (iResponseNum != 0)
            {
                return;
            }

            dmDungeonLevel_HalloweenArea level = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel_HalloweenArea;

            // Starting the encounter needs the current level to be a dmDungeonLevel_HalloweenArea,
            // because the cast result is used without a null check.
            level.StartBossEncounter(false);

            this.RemoveMeFromGame(dmUtilities.theGame);
        }

        /// <summary>
        /// Re-applies the neighbour clipping at the end of every turn as long as the gate has not
        /// been removed.
        /// </summary>
        public override void EndOfTurnRecovery()
        {
            base.EndOfTurnRecovery();

            // make sure nobody can walk through the neighboring tiles
            if (this.bRemove == false)
            {
                ToggleNeighborClipStatus(true);
            }
        }

        /// <summary>
        /// Base removal runs first, and then the neighbour clipping is lifted.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            base.RemoveMeFromGame(theGame);
            ToggleNeighborClipStatus(false);
        }

        /// <summary>
        /// Sets bClipped on the neighbours in a subset of directions. Only directions ordered
        /// before CD_NE or after CD_S in the CompassDirection enum are touched.
        /// </summary>
        private void ToggleNeighborClipStatus(bool bDoClip)
        {
            dmDungeonLevel level = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;
            if (level != null)
            {
                for (CompassDirection iDir = CompassDirection.CD_N; iDir < CompassDirection.NOT_SET; ++iDir)
                {
                    if (iDir < CompassDirection.CD_NE || iDir > CompassDirection.CD_S)
                    {
                        level.GetTileNeighbor(this.Location, iDir).bClipped = bDoClip;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-use pool. On first contact it secretly becomes good or bad and applies a status effect
    /// to whoever drinks from it.
    /// </summary>
    public class dmMagicPool : dmUsableActor
    {
        public bool bPoolIsBad;
        public bool bPoolInitialized;
        public bool bEmpty;
        public string strPoolResultArchetype;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// No keys are used. The loop only walks the definition, and the base class still receives
        /// it.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                // base Magic Pool requires nothing special
                
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmMagicPool");
            {
                // Booleans are lowercased because XmlReader.ReadElementContentAsBoolean accepts
                // only XML boolean text such as true and false.
                writer.WriteElementString("bad", this.bPoolIsBad.ToString().ToLowerInvariant());
                writer.WriteElementString("empty", this.bEmpty.ToString().ToLowerInvariant());
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {

            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmMagicPool")
            {
                reader.Read();

                // Read in the same order they were written: bad, then empty.
                this.bPoolIsBad = reader.ReadElementContentAsBoolean();
                this.bEmpty = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            if (this.bEmpty == true)
            {
                // Applies the same 64 shift to the sprite's xLoc as UsedByActor, so a drained pool
                // keeps its spent look after a load.
                this.sprite.xLoc += 64;
            }
            base.PostLoadCleanup(theGame);
        }

        

        /// <summary>
        /// One in four pools are bad, because RandomDouble at or below 0.25 selects the bad table.
        /// The effect archetype is rolled once and kept.
        /// </summary>
        private void InitializePool()
        {
            if (dmUtilities.RandomDouble() <= 0.25)
            {
                this.strPoolResultArchetype = dmUtilities.RollOnTable("pool_effects_bad");
                this.bPoolIsBad = true;
            }
            else
            {
                this.strPoolResultArchetype = dmUtilities.RollOnTable("pool_effects_good");
            }

            this.bPoolInitialized = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // The pool is set up lazily on the first contact from any actor, not only the hero.
            if (this.bPoolInitialized == false)
            {
                InitializePool();
            }

            if (encroacher == theGame.dungeonMans)
            {
                if (this.bEmpty == true)
                {
                    theGame.AddStringToLog("The magic of this pool has been spent, and the water is inert.");
                }
                else
                {
                    dmAudio.PlayFX("drink_pool");

                    dmDialogBox box = new dmDialogBox();
                    box.dialogInstigator = this;
                    box.strDialogText = "The pool infront of you swirls with water laced with a mysterious magic. Who knows how long it's been here?";
                    // Dungeon sense plus 1d100 must exceed 95 for a hint. For example, a score of
                    // 10 needs a roll of 86 or more, and the hint then reflects whether the pool
                    // is good or bad.
                    int dungeonSenseScore = theGame.dungeonMans.GetDungeonSenseScore() + dmUtilities.RollDice("1d100");
                    if (dungeonSenseScore > 95 && this.bPoolIsBad == false)
                    {
                        box.strDialogText += " \n\n ^3Dungeon Sense:^7 You can never be sure, but you have a good feeling about this pool.";
                    }
                    else if (dungeonSenseScore > 95 && this.bPoolIsBad == true)
                    {
                        box.strDialogText += " \n\n ^3Dungeon Sense:^7 Something isn't right, and you get the feeling this is all bad news.";
                    }

                    // Response 0 drinks, and it is handled by ProcessDialogResponse.
                    box.dialogResponses[0] = "Drink from the pool.";
                    box.dialogResponses[1] = "Leave it be for now.";
                    box.iNumResponses = 2;

                    theGame.SpawnDialog(box);
                }
            }
            // Always returns false and skips the base handler.
            return false;
        }
        public override bool UsedByActor(dmActor user, dmGame theGame)
        {

            ((dmCreature)user).AddNewStatusEffect(this.strPoolResultArchetype, this);

            // Marks the pool as spent and shifts the sprite's xLoc by 64, the same shift
            // PostLoadCleanup repeats after a load.
            this.bEmpty = true;
            this.sprite.xLoc += 64;
            if (this.bPoolIsBad == true)
            {
                dmAudio.PlayFX("debuff_generic");
            }
            else
            {
                dmAudio.PlayFX("buff_generic");
            }

            return base.UsedByActor(user, theGame);
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            if (iResponseNum == 0)
            {
                // Response 0 makes the hero the drinker.
                UsedByActor(theGame.dungeonMans, theGame);
            }
        }
    }

    /// <summary>
    /// Memorial statue with a plaque. Its text and sprites come from one of three generators, and
    /// the text is shown in a small dialog when the hero bumps it.
    /// </summary>
    public class dmMemorialStone : dmUsableActor
    {
        public dmSprite heroSprite;
        public dmSprite plaqueSprite;
        public bool bDontDrawStatue;


        /// <summary>
        /// Filled in by one of the Generate methods. EncroachedBy shows whatever was set last.
        /// </summary>
        string strMemorialText;
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            
            base.DrawActor(theGame, theRenderer);

            // Forced draw sorting is switched off only for the statue sprite and is then restored
            // to the caller's setting.
            bool bSort = theRenderer.bUseForcedDrawSortValue;
            theRenderer.bUseForcedDrawSortValue = false;

            
            if (!bDontDrawStatue)
            {
                this.heroSprite.drawSort = 0.0f;

                // Centres the sprite on the tile and lifts it by its extra height, in tile units
                // of 64 pixels. For example, a sprite 128 wide and 128 high is shifted half a tile
                // left and one tile up.
                theRenderer.DrawSpriteToGameCoordinates(this.heroSprite,
                    this.Location.X - ((this.heroSprite.Width * 0.5f) - 32.0f) / 64.0f,
                    this.Location.Y - ((this.heroSprite.Height - 64) / 64),
                     this.heroSprite.Width, this.heroSprite.Height, true, Microsoft.Xna.Framework.Color.White, 0, -16);
            }

            theRenderer.bUseForcedDrawSortValue = bSort;
        }

        public string GenerateCrushfeldMemorial()
        {
            this.strMemorialText = "The Grand Dungeonmans Academy, founded by Sir Winnington Crushfeld III, legendary champion across a distant horizon.";
            this.heroSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("headmaster_statue_sprite");
            this.plaqueSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_plaque_sprite");
            return this.strMemorialText;
        }

        public string GenerateMemorial(RecordOfPlayerCharacter rec )
        {
            if (rec.careerStatus != HeroCareerStatus.dead_and_forgotten)
            {
                // Builds the inscription from the saved hero record, using an ordinal suffix for
                // the final level.
                this.strMemorialText = "Brave " + rec.strName + ", " + rec.strClassName + " of the " + dmUtilities.GetPositionNumStNdRdTh(rec.iFinalLevel) + " level of power.";
                this.strMemorialText += "\n \n Slain in " + rec.strDeathLocation;

                this.heroSprite = dmUtilities.theGame.theRenderer.GetSpriteByName(rec.strHeroSprite);

                // "Dead hero sprite" is actually a full statue that justs needs cropping to its left facing front.
                this.heroSprite.xLoc += this.heroSprite.Width * 3;
            }
            else
            {
                // special case for "forgotten" heroes that died before the game remembered stuff about heroes
                this.strMemorialText = "A monument to forgotten heroes. They were probably brave too.";
            }

            this.plaqueSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_plaque_sprite");

            return strMemorialText;
        }

        public string GenerateMarketingMemorial()
        {
            this.strMemorialText = "lol";
            // For a non-negative RandomInt this gives 1 to 9, so the zero-padded name is used. For
            // example, 4 becomes hero_sprite_04.
            int heroChoice = dmUtilities.RandomInt() % 9 + 1;

            string spriteName = (heroChoice < 10) ? "hero_sprite_0" + heroChoice : "hero_sprite_" + heroChoice;

            this.heroSprite = dmUtilities.theGame.theRenderer.GetSpriteByName(spriteName);

            // "Dead hero sprite" is actually a full statue that justs needs cropping to its left facing front.
            this.heroSprite.xLoc += 192;


            this.plaqueSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_plaque_sprite");

            return strMemorialText;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only the hero triggers the plaque, and only while the stone blocks entry to its
            // tile.
            if (encroacher is dmHero && bBlockTileEntry == true)
            {
                //first build a dialog box with the necessary options
                dmDialogBox message = new dmDialogBox();
                message.strDialogText = this.strMemorialText;
                message.iNumResponses = 1;
                message.dialogResponses[0] = "...";
                message.bUseSmallBox = true;
                message.dialogInstigator = this;

                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;

                theGame.SpawnDialog(message);
            }

            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// Supplies the plaque as the image shown in the dialog box.
        /// </summary>
        public override List<dmSprite> SpritesToDrawInDialogBox()
        {
            return new List<dmSprite>() { this.plaqueSprite };
        }
    }

    public class dmUsableResearchDesk : dmUsableActor
    {
        /// <summary>
        /// Any hero contact opens the cartography menu, and contact always returns false.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                dmCartographyDesk.OpenMenu();
                return false;
            }
            return false;
        }

    }

   
    /// <summary>
    /// Represents a group of WorldTile indexes that should be raised or lowered in unison.
    /// This class exists so that each chunk of a wall system can collapse and uncollapse one at a time to cause a cool roll.
    /// </summary>
    public class WallGroup
    {
        /// <summary>
        /// Tile indexes into the level's tile array.
        /// </summary>
        public List<int> wallTiles;
        /// <summary>
        /// Target state for the group. The manager's Update brings the tiles in line with it.
        /// </summary>
        public bool bIsWallUp;

        public WallGroup()
        {
            wallTiles = new List<int>();
        }
    }

    /// <summary>
    /// Cycles a set of wall groups. Each trigger flips the current group and the next one, and the
    /// following Update rewrites the affected tiles and their render data.
    /// </summary>
    public class dmMovingWallManager : dmUpdateActor
    {
        /// <summary>
        /// The list of WallGroups this manager has been told to manage.
        /// </summary>
        List<WallGroup> listWallGroups;

        /// <summary>
        /// The level we are operating on. Duh.
        /// </summary>
        private dmDungeonLevel level;

        /// <summary>
        /// Convenience copy of the game
        /// </summary>
        private dmGame theGame;

        /// <summary>
        /// The active wallgroup that we are going to be flipping the wall state of on our next player move.
        /// </summary>
        private int iActiveSectionIndex;

        /// <summary>
        /// If our active group changes wall state, this bool will notify us to BatchUpdateTileRenderData and create new WorldTile objects for it so things render correctly.
        /// </summary>
        private bool bNeedToUpdate;

        /// <summary>
        /// List of tile indexes for which we should call CreateCymeroRenderDataForThisOneTileHereOnly after the batch function call.
        /// </summary>
        private List<int> batchUpdateList;

        /// <summary>
        /// When set, the first Update pass changes tiles without spawning the puff emitters. The
        /// flag is then cleared.
        /// </summary>
        public bool bDontPlayFXOnSwitchFirstTime;

        /// <summary>
        /// Start off the manager actor with a reference to the game and the florr.
        /// </summary>
        /// <param name="_game">The game object.</param>
        public void Initialize(dmGame _game, dmDungeonLevel _level)
        {
            level = _level;
            theGame = _game;
            batchUpdateList = new List<int>();

        }

        /// <summary>
        /// Add a list of tiles that should change states in unison.
        /// </summary>
        /// <param name="tileIDList">The list of tile indexes on the map which should be treated as one unit.</param>
        /// <returns>The index of the group you just added, so if you want to keep track of it you can.</returns>
        public int AddNewWallSection(List<int> tileIDList, bool bDesiredState)
        {
            WallGroup theNewGroup = new WallGroup();
            dmUtilities.AddAllItemsFrom<int>(theNewGroup.wallTiles, tileIDList);
            theNewGroup.bIsWallUp = bDesiredState;

            if (listWallGroups == null)
            {
                listWallGroups = new List<WallGroup>();
            }

            listWallGroups.Add(theNewGroup);

            // Makes the next Update apply this group's starting state.
            bNeedToUpdate = true;

            return listWallGroups.Count;
        }

        /// <summary>
        /// Do the thang!
        /// </summary>
        /// <param name="trigger"></param>
        public override void TriggeredBy(dmActor trigger)
        {
            FireTrigger();
        }

        /// <summary>
        /// Turns off the active group, advances the index with wrap-around, and flips the new
        /// active group. With states up, down, down and index 0, one trigger gives down, up, down
        /// with index 1, and a third trigger wraps back to up, down, down.
        /// </summary>
        public void FireTrigger()
        {
            // Cleared before the early return, so the list only ever holds tiles queued since the
            // last trigger.
            batchUpdateList.Clear();

            if (listWallGroups == null || listWallGroups.Count == 0)
            {
                // if we haven't been told to manage anything for there is nothing to do.
                return;
            }

            // switch off whatever wall is currentl up, and go to the next group
            listWallGroups[iActiveSectionIndex].bIsWallUp = !listWallGroups[iActiveSectionIndex].bIsWallUp;

            iActiveSectionIndex++;
            // Wraps the index back to 0 after the last group.
            iActiveSectionIndex %= listWallGroups.Count;

            // swap the group we're about to do stuff with
            listWallGroups[iActiveSectionIndex].bIsWallUp = !listWallGroups[iActiveSectionIndex].bIsWallUp;

            bNeedToUpdate = true;
        }



        public override void Update(dmGame theGame)
        {
            // The flag is only set after a group exists, so listWallGroups is non-null whenever
            // this block runs.
            if (bNeedToUpdate == true)
            {
                foreach(WallGroup wg in listWallGroups)
                {
                    foreach (int iMasterTileIndex in wg.wallTiles)
                    {
                        WorldTile updateMe = level.GetTile(iMasterTileIndex);
                        
                        // make sure we don't accidentally do this to a dying or deleted tile.
                        if (updateMe == null || updateMe.bClipped == true )
                        {
                            continue;
                        }

                        // Only floor becomes wall and only wall becomes floor, so tiles already in
                        // the target state, or of other terrain, are left alone.
                        if (wg.bIsWallUp == true && updateMe.iTerrain == TerrainType.TT_FLOOR)
                        {
                            // defenses should be raised 
                            
                            // note, this does createbaserender, but not createOokrenderdata for that one single tile, so we will need to do that for these tiles
                            // and for all the surrounding tiles, since neighbor rules may have changed.


                            level.ChangeTileToArchetype(iMasterTileIndex, TerrainType.TT_WALL, true);
                            // Queues the tile and its eight surrounding indexes for rendering,
                            // because neighbouring wall shapes depend on this tile.
                            BatchThisTile(iMasterTileIndex);

                            if (!this.bDontPlayFXOnSwitchFirstTime)
                            {
                                dmEmitter emit = theGame.SpawnEmitterFromArchetype("summoning_poof");
                                WorldTile emitTile = level.GetTile(iMasterTileIndex);
                                emit.Location = emitTile.Location;
                            }
                        }
                        else if (wg.bIsWallUp == false && updateMe.IsWall())
                        {
                            level.ChangeTileToArchetype(iMasterTileIndex, TerrainType.TT_FLOOR, true);
                            BatchThisTile(iMasterTileIndex);

                            if (!this.bDontPlayFXOnSwitchFirstTime)
                            {
                                dmEmitter emit = theGame.SpawnEmitterFromArchetype("summoning_poof");
                                WorldTile emitTile = level.GetTile(iMasterTileIndex);
                                emit.Location = emitTile.Location;
                            }
                        }
                        
                    }
                }

                // this does a bunch of createBaserender and createooks at the end
                BatchUpdateChangedWalls();

                // dead flag
                bNeedToUpdate = false;
                // Effects are suppressed only on the first pass.
                this.bDontPlayFXOnSwitchFirstTime = false;
            }

            base.Update(theGame);
        }


        /// <summary>
        /// Queues the 3 by 3 block of indexes around a tile, with a row step of WorldSizeX. With
        /// WorldSizeX 100 and tile 250 it adds 149, 249, 349, 150, 250, 350, 151, 251 and 351.
        /// </summary>
        private void BatchThisTile(int iTileIdx )
        {
            // add all cols with this one
            for (int i = iTileIdx - 1; i <= iTileIdx + 1; i++)
            {
                // add up and down so we have 009 on both sides of the wall
                batchUpdateList.Add(i - level.WorldSizeX);
                batchUpdateList.Add(i);
                batchUpdateList.Add(i + level.WorldSizeX);

            }
        }

        /// <summary>
        /// All base renders are rebuilt before any cymero data, so the cymero pass sees every neighbor
        /// already updated.
        /// </summary>
        private void BatchUpdateChangedWalls()
        {
            // create base renders
            foreach (int iMasterIdx in batchUpdateList)
            {
                // Overlapping blocks from adjacent tiles put repeated indexes in the list, and
                // each repeat is rebuilt again.
                level.CreateSingleRenderTile(iMasterIdx);
            }

            // then create cymero renderdata

            foreach (int iMasterIdx in batchUpdateList)
            {
                // Runs only after the first loop has finished for every queued index.
                level.CreateCymeroRenderDataForThisOneTileHereOnly(level.GetTile(iMasterIdx));
            }
        }
    }
}
