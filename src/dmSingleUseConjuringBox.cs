/*
 * Runs a one-shot pedestal that spawns something when a hero steps on it. It spawns either an
 * item, wrapped in a treasure actor on its tile, or a creature that may be promoted to a champion
 * tier. It then removes itself and every linked box without spawning their contents, so only one
 * box of a linked group ever pays out. Links are saved as actor IDs, collected into
 * load_id_linkedBoxes while reading, and rebuilt through LinkToBox in PostLoadCleanup. The spawn
 * settings are copied from the archetype in InitFromArchetype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    public class dmSingleUseConjuringBox : dmUsableActor
    {

        /// <summary>
        /// Stays null until LinkToBox is first called, which is why every use of it falls back to
        /// an empty sequence.
        /// </summary>
        List<dmSingleUseConjuringBox> linkedBoxes;
        public string strArchetypeOfThingToSpawn;
        public string strItemEnchant;
        /// <summary>
        /// 0 or less spawns a plain creature, 1 a champion, and 2 or more an ultra champion.
        /// </summary>
        public int iChampionRank;
        public bool bIsItem;
        /// <summary>
        /// Filled only by ReadFromSaveGame and used in PostLoadCleanup to turn IDs back into
        /// references.
        /// </summary>
        List<int> load_id_linkedBoxes;
        

        public override void InitFromArchetype(dmObject _arc)
        {
            // Spawn settings come from the archetype, but links do not; each placed box is linked
            // on its own.
            dmSingleUseConjuringBox src = (dmSingleUseConjuringBox)_arc;
            strArchetypeOfThingToSpawn = src.strArchetypeOfThingToSpawn;
            strItemEnchant = src.strItemEnchant;
            iChampionRank = src.iChampionRank;
            bIsItem = src.bIsItem;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {

            writer.WriteStartElement("dmSingleUseConjuringBox");
            // The count comes first so the reader knows how many ID elements follow. The ID in
            // each element name is ignored on load, because the values are read by position.
            writer.WriteElementString("num_linked", (linkedBoxes != null ? linkedBoxes.Count : 0).ToString());
            foreach (dmSingleUseConjuringBox box in linkedBoxes ?? Enumerable.Empty<dmSingleUseConjuringBox>())
            {
                writer.WriteElementString("id_" + box.m_id.ToString(), box.m_id.ToString());
            }
            writer.WriteElementString("thing", strArchetypeOfThingToSpawn);
            writer.WriteElementString("enchant", strItemEnchant);
            writer.WriteElementString("champrank", iChampionRank.ToString());
            writer.WriteElementString("isitem", bIsItem.ToString());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmSingleUseConjuringBox")
            {
                reader.Read();
                int iNumLinked = reader.ReadElementContentAsInt();
                load_id_linkedBoxes = new List<int>();
                for (int i = 0; i < iNumLinked; i++)
                {
                    load_id_linkedBoxes.Add(reader.ReadElementContentAsInt());
                }
                strArchetypeOfThingToSpawn = reader.ReadElementContentAsString();
                strItemEnchant = reader.ReadElementContentAsString();
                iChampionRank = reader.ReadElementContentAsInt();
                bIsItem = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
        public override void PostLoadCleanup(dmGame theGame)
        {
            if (load_id_linkedBoxes != null)
            {
                foreach (int id in load_id_linkedBoxes)
                {
                    dmSingleUseConjuringBox otherBox =
                        (dmSingleUseConjuringBox)dmUtilities.GetGameActorByID(id);

                    // LinkToBox ignores repeated IDs, so a box is never linked twice.
                    LinkToBox(otherBox);
                }
            }
            base.PostLoadCleanup(theGame);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                dmHero theHero = (dmHero)encroacher;
                dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;
                if (bIsItem == true)
                {
                    dmTreasure newTreasure = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");

                    dmItem theItem = theGame.SpawnItemFromArchetype(strArchetypeOfThingToSpawn);
                    // A non-empty strItemEnchant is taken as a treasure table name. The item is
                    // replaced by that table's enchanted version, scaled to the hero's level.
                    if (strItemEnchant != null && strItemEnchant != "")
                    {
                        theItem = ((dmTreasureTable)dmUtilities.GetTableIfExists(strItemEnchant)).EnchantItem(theItem, theHero.iLevel);
                    }
                    newTreasure.AssignItem(theItem, Location);
                    theLevel.AddObjectToTile(newTreasure, theLevel.GetTile(Location));
                }
                else
                {
                    dmCreature theMonster = theLevel.SpawnCreature(Location, strArchetypeOfThingToSpawn);

                    // Example: level threat 8 and hero level 10 give 10. With rank 2 and a stored
                    // counter of 2, this becomes 12 and the counter becomes 3. The ultra champion
                    // then gets level 13.
                    int iChampLevel = Math.Max(theLevel.iActualThreat, theHero.iLevel);

                    // The counter is kept on the hero, so each ultra-rank box opened in a run
                    // makes the next one stronger.
                    int i_aks_from_reaper = theHero.GetScriptVar_Int("aks_from_reaper");
                    
                    if (iChampionRank > 1)
                    {
                        iChampLevel += i_aks_from_reaper;
                        i_aks_from_reaper++;
                        theHero.SetScriptVar_Int("aks_from_reaper", i_aks_from_reaper, dmScriptVar.EVarFlags_Action.action_none);
                    }


                    // This archetype ignores iChampionRank when picking a promotion, but the
                    // counter step above still ran if the rank is above 1. It becomes an omega
                    // champion at +5 when echoes can spawn, and an ultra champion at +3 otherwise.
                    if (strArchetypeOfThingToSpawn == "ultimate_purpleated_jibbasnap")
                    {
                        dmAudio.StopEverything();
                        // SPECAL BLING SCRIPT
                        if (dmGazetteer.CanSpawnEchoes())
                        {
                            dmAudio.PlayTrack(TrackListing.echo_battle);
                            theMonster.PromoteToOmegaChampion(theGame, true, iChampLevel + 5, theLevel);
                        }
                        else
                        {
                            dmAudio.PlayTrack(TrackListing.boss_02);
                            theMonster.PromoteToUltraChampion(theGame, true, iChampLevel + 3, theLevel);
                        }
                        
                        

                        // Five attempts; if a scroll fails to spawn, that toss is skipped.
                        for (int i = 0; i < 5; i++)
                        {
                            dmItem toss = theGame.SpawnItemFromArchetype("scroll_carefully_escape_dungeon");
                            if (toss != null)
                            {
                                WorldTile targetTile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                                dmUtilities.TossLoot(Location, targetTile.Location, toss, false);
                            }
                        }

                        dmDialogBox oof = new dmDialogBox();
                        oof.dialogInstigator = theGame.dungeonMans;
                        oof.bUseInstigatorSpriteList = true;
                        oof.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("bling_statue_sprite"));
                        oof.strDialogText = "Oooooh, tough draw there, Champ. I'll get on with letting the Academy know they're gonna need to start prepping another graduation ceremony, you go ahead and die to this crazy strong monster. ";
                        oof.strDialogText += "For kicks I tossed some ^3Carefully Escape Dungeon^7 scrolls around too, but chances are I'm just gonna use them to mop up whatever bits of you that ol' Snappy here coughs up when he's done feasting. Sorry!";
                        oof.iNumResponses = 1;
                        oof.dialogResponses[0] = "Alas! If I only I hadn't gambled with a golden statue carved in the likeness of Death!";
                        theGame.SpawnDialog(oof, 0.0f);

                    }
                    else if (iChampionRank > 1)
                    {
                        theMonster.PromoteToUltraChampion(theGame, true, iChampLevel + 1, theLevel);
                    }
                    else if (iChampionRank > 0)
                    {
                        theMonster.PromoteToChampion(theGame, true, iChampLevel + 1, theLevel);
                    }
                }

                dmEmitter newEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
                newEmitter.Location = Location;

                // Linked boxes vanish with only a poof, so their contents are never spawned.
                foreach (dmSingleUseConjuringBox box in linkedBoxes ?? Enumerable.Empty<dmSingleUseConjuringBox>())
                {
                    box.RemoveWithoutRevealingContents();
                }
                RemoveMeFromGame(theGame);
            }
            return base.EncroachedBy(encroacher, theGame);
        }


        /// <summary>
        /// Links go one way only: the other box does not link back. The method always returns true.
        /// </summary>
        public bool LinkToBox(dmSingleUseConjuringBox otherBox)
        {
            if (linkedBoxes == null) linkedBoxes = new List<dmSingleUseConjuringBox>();

            if (!linkedBoxes.Contains(otherBox))
            {
                linkedBoxes.Add(otherBox);
            }

            return true;
        }
        /// <summary>
        /// Lets a box leave the level without spawning what it holds.
        /// </summary>
        public void RemoveWithoutRevealingContents()
        {
            dmGame theGame = dmUtilities.theGame;
            dmEmitter newEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
            newEmitter.Location = Location;
            RemoveMeFromGame(theGame);
        }

    }
}
