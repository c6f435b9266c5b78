using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Brings a handmade map to life: every level editor marker on it spawns what it stands
        /// for on its tile (its actor or trap, its encounter, a chest, a piece of treasure). The
        /// markers stay on the map, unseen outside edit mode, so a later pulse spawns again.
        /// A null level means the current one.
        /// </summary>
        public void EditMode_PulseAllEditorActors(wgWorldData level = null)
        {
            if (level == null)
            {
                level = theCurrentLevel;
            }
            dmDungeonLevel dungeonLevel = level as dmDungeonLevel;

            // The markers are gathered first, because spawning adds objects to the same tiles.
            List<dmLevelEditorActor> markers = new List<dmLevelEditorActor>();
            for (int i = 0; i < level.WorldSizeX * level.WorldSizeY; i++)
            {
                foreach (dmObject obj in level.GetTile(i).ContainedObjects())
                {
                    if (obj is dmLevelEditorActor)
                    {
                        markers.Add((dmLevelEditorActor)obj);
                    }
                }
            }

            foreach (dmLevelEditorActor marker in markers)
            {
                WorldTile tile = level.GetTile(marker.Location);
                int iThreat = level.DetermineThreatFromLocation(marker.Location);

                if (!string.IsNullOrEmpty(marker.stractortospawnArc))
                {
                    dmActor spawned = SpawnActorFromArchetype(marker.stractortospawnArc);
                    if (spawned == null)
                    {
                        AddStringToConsole("^1Editor marker wants a '" + marker.stractortospawnArc + "' but there is no such thing.^7");
                    }
                    else
                    {
                        // A trap marker faces its trap the way it was turned in the editor.
                        if (marker.bTrapSpawner && spawned is dmTrap)
                        {
                            ((dmTrap)spawned).dirForcedDirection = marker.dirTrapFacing;
                        }
                        level.AddObjectToTile(spawned, tile);
                        if (spawned is dmMonster)
                        {
                            SetUpEditorSpawnedMonster((dmMonster)spawned, marker, iThreat, dungeonLevel);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(marker.strEncounterToSpawn))
                {
                    dmEncounterData encData = GetNewGenerationDataArchetype(marker.strEncounterToSpawn) as dmEncounterData;
                    if (encData == null)
                    {
                        AddStringToConsole("^1Missing encounter " + marker.strEncounterToSpawn + "!^7");
                    }
                    else
                    {
                        // The first monster stands on the marker, the rest around it.
                        for (int j = 0; j < encData.encounterElements.Count; j++)
                        {
                            dmMonster monster = SpawnActorFromArchetype(encData.encounterElements[j].monster) as dmMonster;
                            if (monster == null)
                            {
                                continue;
                            }
                            WorldTile monsterTile = j == 0 ? tile : level.GetEmptyTileSortOfNearHere(marker.Location, 0);
                            level.AddObjectToTile(monster, monsterTile != null ? monsterTile : tile);
                            SetUpEditorSpawnedMonster(monster, marker, iThreat, dungeonLevel);
                        }
                    }
                }

                if (marker.bShouldSpawnChest && dungeonLevel != null)
                {
                    dungeonLevel.CreateTreasureChestAtLocation(marker.Location, null, null);
                }

                if (marker.bTreasureDrop && level.genData != null)
                {
                    dmItem treasure = dmUtilities.GenerateItemFromMasterTable(level.genData.masterAreaTreasureTable, iThreat, null, null, tile, dungeonLevel);
                    if (treasure != null)
                    {
                        dmUtilities.TossLoot(marker.Location, marker.Location, treasure);
                    }
                }
            }
        }

        /// <summary>
        /// Scales a monster from an editor marker to the threat of its spot and gives it the
        /// marker's champion rank: 1 a champion, 2 an ultra champion.
        /// </summary>
        void SetUpEditorSpawnedMonster(dmMonster monster, dmLevelEditorActor marker, int iThreat, dmDungeonLevel dungeonLevel)
        {
            monster.ScaleMonsterToThreatLevel(iThreat, false);
            if (marker.iChampRank == 1)
            {
                monster.PromoteToChampion(this, true, iThreat + 1, dungeonLevel);
            }
            else if (marker.iChampRank >= 2)
            {
                monster.PromoteToUltraChampion(this, true, iThreat + 2, dungeonLevel);
            }
        }
    }
}
