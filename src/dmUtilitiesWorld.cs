/*
 * Static helpers for world play, all working through the shared theGame object and its current
 * level: tossing loot on arcs, picking and placing encounters, traps and hazards, generating items
 * from tables, spawning gibs, banners, coins and portals, looking up actors and items, changing
 * terrain during play, Halloween extras, death records and inventory sorting. Table lookups go
 * through allTables, where a master table chooses another table by threat, either by indexing it
 * or by rolling on it. For loot, GetSuitableNearbyTileForLootToss picks a landing tile by testing
 * candidates with IsThisLocationGoodForLootTossing. TossLoot then launches a particle that carries
 * the item to that tile. For encounters, PickEncounter resolves a name, and each element of the
 * encounter goes to SpawnEncounterCreature, which adds the creature to the level, records it and
 * scales it.
 */
#region --- USINGS ---

using System;
using Microsoft.Xna.Framework;
using System.Text;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace DungeonMans
{
	public static partial class dmUtilities
	{
		#region --- LOOT TOSSING ---

		// The treasure pile appears where it lands; a live toss holds the game until then.
		public static void TossLoot(LocValue from, LocValue to, dmItem item, bool bLiveToss = true)
		{
			if (item == null)
				return;

			// The particle carries the item as spawnItemOnEnd, so the item only enters the world
			// when the particle's lifespan ends.
			dmParticleEffect toss = LaunchTossParticle(item.sprite, from, to, bLiveToss);
			toss.iSpriteXVariance = item.spriteXVariance;
			toss.spawnItemOnEnd = item;
		}

		public static void TossSpriteToSpawnActor(LocValue from, LocValue to, string strArchetype, string strSpriteName, float fDelay = 0f)
		{
			// Never suspends the game. The actor is created from strArchetype when the particle
			// ends, and the sprite is only for the flight.
			dmParticleEffect toss = LaunchTossParticle(theGame.theRenderer.GetSpriteByName(strSpriteName), from, to, false);
			toss.spawnArchetypeOnEnd = strArchetype;
			// A delay of zero or less leaves the particle starting at once.
			if (fDelay > 0f)
			{
				toss.SetStartDelay(fDelay, false);
			}
		}

		private static dmParticleEffect LaunchTossParticle(dmSprite sprite, LocValue from, LocValue to, bool bSuspendGame)
		{
			// The particle ends on its lifespan (PEC_Lifespan), and bSuspendGame decides whether
			// play waits for it.
			dmParticleEffect toss = theGame.SpawnParticle(sprite, (Vector2)from, 1f, -1f, bSuspendGame, 0.7f, ParticleEndCondition.PEC_Lifespan);
			toss.Location = from;
			// The Vector2 destination steers the arc, and itemSpawnDestination keeps the tile
			// location where the spawned item or actor is placed.
			toss.destination = (Vector2)to;
			toss.moveStyle = ParticleMoveStyle.PMS_Toss;
			// A tenth of a second per tile, kept between 0.3 and 0.8 seconds in the air.
			toss.fTossTilesPerSecond = 0.1f;
			toss.vTossTimeMinMax = new Vector2(0.3f, 0.8f);
			toss.fTossHeight = 3f;
			toss.bLockRotation = true;
			toss.itemSpawnDestination = to;
			return toss;
		}

		// The arc rises by a quarter of fTossHeight at the middle; vIconFaceDir is the direction of travel.
		public static Vector2 GetWorldDrawLocForTossedObject(Vector2 vStart, Vector2 vEnd, float fLifespan, float fMaxLifespan, float fTossHeight, out Vector2 vIconFaceDir)
		{
			// t is the flight progress from 0 to 1. A zero or negative max lifespan gives t = 1,
			// so the object is drawn at its end point.
			float t = (fMaxLifespan > 0f) ? MathHelper.Clamp(fLifespan / fMaxLifespan, 0f, 1f) : 1f;

			Vector2 vLoc = Vector2.Lerp(vStart, vEnd, t);
			// Subtracting from Y lifts the object on screen. Example: start (0,0), end (4,0),
			// height 3, t = 0.5 gives the location (2, -0.75).
			vLoc.Y -= fTossHeight * t * (1f - t);

			// This is the derivative of the arc, so the icon faces along its motion. With the same
			// numbers, t = 0 gives (4,-3), normalized to (0.8,-0.6), which points up and forward;
			// t = 0.5 gives (1,0).
			vIconFaceDir = (vEnd - vStart) - new Vector2(0f, fTossHeight * (1f - 2f * t));
			// A zero vector is left as it is, because normalizing it would divide by zero.
			if (vIconFaceDir != Vector2.Zero)
			{
				vIconFaceDir.Normalize();
			}
			return vLoc;
		}

		public static WorldTile GetSuitableNearbyTileForLootToss(LocValue origin)
		{
			// Pass 0 rejects tiles that already hold treasure or coins. Pass 1 accepts them, so
			// the nearby floor is tried clear first and then shared.
			for (int iPass = 0; iPass < 2; iPass++)
			{
				// Rings grow outward from radius 1 to 3, and each radius gets 8 × radius random
				// picks. That is 8 + 16 + 24 = 48 tries per pass and 96 at most in all.
				for (int iRadius = 1; iRadius <= 3; iRadius++)
				{
					for (int i = 0; i < 8 * iRadius; i++)
					{
						// A random offset from -iRadius to +iRadius on each axis samples the
						// square of side 2·iRadius+1 around the origin, not only its outer ring.
						int x = origin.X + (RandomInt() % (2 * iRadius + 1)) - iRadius;
						int y = origin.Y + (RandomInt() % (2 * iRadius + 1)) - iRadius;

						// The origin tile is excluded and line of sight is required, so loot never
						// lands on the thrower's own tile or behind a wall.
						WorldTile tile = IsThisLocationGoodForLootTossing(x, y, origin, false, iPass > 0, false);
						if (tile != null)
							return tile;
					}
				}
			}

			// If every try fails, the loot falls back to the origin tile itself.
			return theGame.theCurrentLevel.GetTile(origin);
		}

		/// <summary>
		/// Returns the tile when it is a usable landing spot, and null otherwise.
		/// </summary>
		public static WorldTile IsThisLocationGoodForLootTossing(int x, int y, LocValue origin, bool bAllowOriginTile, bool bAllowTilesWithLoot, bool bIgnoreLineOfSight)
		{
			wgWorldData level = theGame.theCurrentLevel;
			WorldTile tile = level.GetTile(x, y);

			// A missing tile, or a clipped, wall or sky tile, can't hold loot.
			if (tile == null || tile.bClipped || tile.IsWall() || tile.IsSky())
				return null;

			if (!bAllowOriginTile && tile.Location == origin)
				return null;

			foreach (dmObject obj in tile.ContainedObjects())
			{
				// Tiles with doors or gateways are refused, so dropped loot never sits on a
				// transition.
				if (obj is dmDoor || obj is dmGateway)
					return null;
				// Creatures are exempt from the blocking check, so loot may land under a monster
				// but not on a blocking prop.
				if (obj.bBlockTileEntry && !(obj is dmCreature))
					return null;
				if (!bAllowTilesWithLoot && (obj is dmTreasure || obj is dmCoins))
					return null;
			}

			// Sight is measured from the origin to the candidate tile.
			if (!bIgnoreLineOfSight && !level.LineOfSightBetween(origin, tile.Location))
				return null;

			return tile;
		}

		public static void SpawnAndTossLootNear(string strItemArchetype, LocValue location)
		{
			dmItem item = theGame.SpawnItemFromArchetype(strItemArchetype);
			if (item == null)
				return;

			// Uses the default live toss, so play pauses until the item lands.
			TossLoot(location, GetSuitableNearbyTileForLootToss(location).Location, item);
		}

		#endregion

		#region --- ENCOUNTERS, TRAPS, HAZARDS ---

		public static string GetEncounterForThisFloor(dmDungeonLevel level, int iThreatBonus, bool bIgnoreAdventureMapEncounters)
		{
			// The floor's threat is taken at (0,0) and offset by iThreatBonus, not taken from any
			// particular room.
			return PickEncounter(level, level.dunData.strEncounterTable, level.DetermineThreatFromLocation(0, 0) + iThreatBonus, bIgnoreAdventureMapEncounters);
		}

		private static string PickEncounter(dmDungeonLevel level, string strEncounterTable, int iThreat, bool bIgnoreAdventureMapEncounters)
		{
			// An adventure-map modifier can swap the whole encounter table, but only when its
			// replacement names a table that exists in allTables.
			if (!bIgnoreAdventureMapEncounters && level.myGDE != null && level.myGDE.bDungeonHasBeenModdedByAdventureMap)
			{
				dmDungeonModifier modifier = level.myGDE.GetDungeonModifier();
				if (modifier != null && !string.IsNullOrEmpty(modifier.strTableToReplaceEncountersWith) && allTables.ContainsKey(modifier.strTableToReplaceEncountersWith))
				{
					strEncounterTable = modifier.strTableToReplaceEncountersWith;
				}
			}

			// A master table names, by threat, a table to roll; rolling goes on while the result names a table.
			string strResult = strEncounterTable;
			dmTable table;
			// At most 8 lookups are made. The loop stops when a result is null or isn't a table
			// name, and that result is the encounter. If strEncounterTable isn't a known table,
			// its name comes back unchanged.
			for (int i = 0; i < 8 && strResult != null && allTables.TryGetValue(strResult, out table); i++)
			{
				// Example: master table A is not random, so GetEntry(5) at threat 5 returns table
				// B. Rolling B returns C, which names no table, so C is returned.
				strResult = table.bNotRandom ? table.GetEntry(iThreat) : table.RollOnTable(0);
			}
			return strResult;
		}

		public static List<dmCreature> PlaceEncounterInArea(string strEncounterTable, WorldTile centerTile, int iXRange, int iYRange, dmDungeonLevel level, LocValue? threatLocation = null, int iForcedLevel = -1)
		{
			// The same threat location is used for choosing the encounter and for scaling its
			// creatures.
			LocValue threatLoc = threatLocation ?? centerTile.Location;
			string strEncounter = PickEncounter(level, strEncounterTable, level.DetermineThreatFromLocation(threatLoc), false);
			return PlaceSpecifcEncounterInArea(strEncounter, centerTile, iXRange, iYRange, level, threatLoc, iForcedLevel);
		}

		public static List<dmCreature> PlaceSpecifcEncounterInArea(string strEncounter, WorldTile centerTile, int iXRange, int iYRange, dmDungeonLevel level, LocValue? threatLocation = null, int iForcedLevel = -1)
		{
			// The list is returned even when empty: a null center or an unknown encounter gives no
			// creatures.
			List<dmCreature> placed = new List<dmCreature>();
			if (centerTile == null)
				return placed;

			dmEncounterData encData = theGame.GetNewGenerationDataArchetype(strEncounter) as dmEncounterData;
			if (encData == null)
			{
				theGame.AddStringToLog("^1WARNING: Missing encounter '" + strEncounter + "'.", null, false);
				return placed;
			}

			int iThreat = level.DetermineThreatFromLocation(threatLocation ?? centerTile.Location);
			foreach (dmEncounterElement element in encData.encounterElements)
			{
				// Each element spawns a number of creatures taken from its quantity value, so
				// counts can vary per placement.
				int iCount = GetIntValue(element.quantity);
				for (int n = 0; n < iCount; n++)
				{
					WorldTile spawnTile = null;
					// Up to 100 random tiles within ±iXRange, ±iYRange of the center are tried for
					// each creature. A range of 0 tests only the center tile.
					for (int iTry = 0; iTry < 100 && spawnTile == null; iTry++)
					{
						WorldTile check = level.GetTile(centerTile.Location.X + (RandomInt() % (2 * iXRange + 1)) - iXRange,
														centerTile.Location.Y + (RandomInt() % (2 * iYRange + 1)) - iYRange);
						// Tiles marked bMonsterClip are refused here as well as clipped, wall, sky
						// and occupied tiles.
						if (check != null && !check.bClipped && !check.bMonsterClip && !check.IsWall() && !check.IsSky() && check.IsEmpty())
							spawnTile = check;
					}
					// A creature with no free tile is skipped quietly, so fewer creatures may be
					// placed than the quantity asks for.
					if (spawnTile == null)
						continue;

					dmCreature creature = SpawnEncounterCreature(element.monster, spawnTile, level, level.myGDE, iThreat, iForcedLevel);
					if (creature != null)
						placed.Add(creature);
				}
			}
			return placed;
		}

		public static void PlaceEncounterInThisRoom(dmDungeonRoom room, dmDungeonLevel level, GazetteerDungeonEntry gde, string strEncounter = null, bool bEmptySpaceOnly = false)
		{
			// With no encounter named, one is picked from the floor's own table with no threat
			// bonus.
			if (string.IsNullOrEmpty(strEncounter))
			{
				strEncounter = GetEncounterForThisFloor(level, 0, false);
			}

			dmEncounterData encData = theGame.GetNewGenerationDataArchetype(strEncounter) as dmEncounterData;
			if (encData == null)
			{
				theGame.AddStringToLog("^1WARNING: Missing encounter '" + strEncounter + "'.", null, false);
				return;
			}

			// Every creature in the room is scaled to the threat at the room's center.
			int iThreat = level.DetermineThreatFromLocation(room.roomCenter);
			foreach (dmEncounterElement element in encData.encounterElements)
			{
				int iCount = GetIntValue(element.quantity);
				for (int n = 0; n < iCount; n++)
				{
					// bEmptySpaceOnly is passed to the room's own free-space search. An invalid
					// location skips that creature.
					LocValue spawnLoc = room.GetFreeSpaceInRoom(level, bEmptySpaceOnly);
					if (spawnLoc.IsValid())
					{
						// Unlike PlaceSpecifcEncounterInArea, the spawned creatures are not
						// collected or returned.
						SpawnEncounterCreature(element.monster, level.GetTile(spawnLoc), level, gde, iThreat, -1);
					}
				}
			}
		}

		private static dmCreature SpawnEncounterCreature(string strMonster, WorldTile tile, dmDungeonLevel level, GazetteerDungeonEntry gde, int iThreat, int iForcedLevel)
		{
			dmCreature creature = theGame.SpawnActorFromArchetype(strMonster) as dmCreature;
			if (creature == null)
			{
				theGame.AddStringToLog("^1WARNING: Tried to spawn a '" + strMonster + "' from an encounter but there is no such thing.", null, false);
				return null;
			}

			// The creature is added to the tile before perks and scaling are applied.
			level.AddObjectToTile(creature, tile);
			// Recorded so the generator can promote some of them to champions afterwards.
			level.listOfCreaturesDuringSpawning.Add(creature);

			dmMonster monster = creature as dmMonster;
			if (monster != null)
			{
				// Perks come from the dungeon entry passed in, which may differ from level.myGDE.
				if (gde != null)
				{
					gde.AddPerksToSpawnedCreature(monster);
				}

				// A positive forced level takes the place of threat scaling. The modded flag only
				// reaches the threat path.
				if (iForcedLevel > 0)
					AdjustMonsterStatsForLevel(monster, iForcedLevel);
				else
					monster.ScaleMonsterToThreatLevel(iThreat, gde != null && gde.bDungeonHasBeenModdedByAdventureMap);
			}
			return creature;
		}

		public static void PlaceTrapsInThisRoom(string strTrapTable, ref dmDungeonRoom room, dmGame game, ref dmDungeonLevel level)
		{
			// Places at most one trap per call.
			string strTrap = RollTrap(strTrapTable);
			if (strTrap == null)
				return;

			LocValue trapLoc = room.GetFreeSpaceInRoom(level, true);
			if (trapLoc.IsValid())
			{
				level.SpawnActorProp(trapLoc, strTrap);
			}
		}

		public static void PlaceTrapsInThisHall(string strTrapTable, dmDungeonHall hall, dmGame game, ref dmDungeonLevel level)
		{
			string strTrap = RollTrap(strTrapTable);
			if (strTrap == null)
				return;

			// The corners are inclusive. Example: NW (2,5) and SE (6,5) give width 5 and height 1,
			// so tiles x 2–6 on row 5 are sampled.
			int iWidth = hall.SECorner.X - hall.NWCorner.X + 1;
			int iHeight = hall.SECorner.Y - hall.NWCorner.Y + 1;
			if (iWidth < 1 || iHeight < 1)
				return;

			// Up to 20 random tiles are tried. If all are unsuitable, the hall gets no trap.
			for (int iTry = 0; iTry < 20; iTry++)
			{
				WorldTile tile = level.GetTile(hall.NWCorner.X + RandomInt() % iWidth, hall.NWCorner.Y + RandomInt() % iHeight);
				if (tile != null && !tile.bClipped && !tile.IsWall() && !tile.IsSky() && tile.IsEmpty())
				{
					level.SpawnActorProp(tile, strTrap);
					return;
				}
			}
		}

		private static string RollTrap(string strTrapTable)
		{
			dmTable table;
			if (string.IsNullOrEmpty(strTrapTable) || !allTables.TryGetValue(strTrapTable, out table))
				return null;

			string strTrap = table.RollOnTable(0);
			// An empty roll or the entry "none" means no trap is placed.
			return (string.IsNullOrEmpty(strTrap) || strTrap == "none") ? null : strTrap;
		}

		public static void PlaceElementalHazardInArea(LocValue center, List<WorldTile> tiles, string strDamage, dmCreature caster, int iLifetime, string strEmitter, string strHazardArchetype)
		{
			// One hazard is made for each tile, each tied to the caster and carrying the damage
			// string.
			foreach (WorldTile tile in tiles)
			{
				dmHazard hazard = theGame.SpawnActorFromArchetype(strHazardArchetype) as dmHazard;
				// A failed spawn ends the whole call, so later tiles and the emitter are skipped.
				if (hazard == null)
					return;

				hazard.spawningCreature = caster;
				hazard.strDamageStringToPassToHazard = strDamage;
				// A lifetime of zero or less leaves the hazard's archetype settings untouched.
				if (iLifetime > 0)
				{
					hazard.iLifeTime = iLifetime;
					hazard.bUseLifeTime = true;
				}
				theGame.theCurrentLevel.AddObjectToTile(hazard, tile);
			}

			if (!string.IsNullOrEmpty(strEmitter))
			{
				// A single emitter is placed at the center, not one per tile.
				dmEmitter emitter = theGame.SpawnEmitterFromArchetype(strEmitter);
				if (emitter != null)
				{
					emitter.Location = center;
				}
			}
		}

		#endregion

		#region --- ITEM GENERATION ---

		// A master table names, by threat, the treasure table to roll. sourceActor and sourceTile
		// go unused: the threat is passed in.
		public static dmItem GenerateItemFromMasterTable(string strMasterTable, int iThreatLevel, WorldTile placeOnTile, dmActor sourceActor, WorldTile sourceTile, dmDungeonLevel level, GazetteerDungeonEntry gde = null)
		{
			dmTable master;
			if (string.IsNullOrEmpty(strMasterTable) || !allTables.TryGetValue(strMasterTable, out master))
				return null;

			// A master table that is not random is indexed by threat, and one that is random is
			// simply rolled.
			string strTable = master.bNotRandom ? master.GetEntry(iThreatLevel) : master.RollOnTable(0);

			// Without an explicit dungeon entry, the level's own entry decides whether modifier
			// enchants are added.
			if (gde == null && level != null)
			{
				gde = level.myGDE;
			}

			dmItem item = GenerateItemFromSpecificTable(strTable, iThreatLevel, gde);
			if (item == null)
				return null;

			// With a tile given, the item is also wrapped in a treasure pile on it. The item is
			// returned either way.
			if (placeOnTile != null)
			{
				dmTreasure treasure = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
				treasure.AssignItem(item, placeOnTile.Location);
				((wgWorldData)level ?? theGame.theCurrentLevel).AddObjectToTile(treasure, placeOnTile);
			}
			return item;
		}

		public static dmItem GenerateItemFromSpecificTable(string strTable, int iThreatLevel, GazetteerDungeonEntry gde = null)
		{
			dmTable table;
			// The table must exist and be a treasure table. Any other kind of table yields null.
			if (string.IsNullOrEmpty(strTable) || !allTables.TryGetValue(strTable, out table) || !(table is dmTreasureTable))
				return null;

			dmItem item = ((dmTreasureTable)table).GenerateItem(iThreatLevel);
			// Extra enchants are added only for dungeons modded by the adventure map.
			if (item != null && gde != null && gde.bDungeonHasBeenModdedByAdventureMap)
			{
				gde.AddModifierEnchantsToItem(item);
			}
			return item;
		}

		public static void AbortItemCreation(dmItem item)
		{
			if (item != null)
			{
				// Used for an item that was generated but won't be placed, so it is removed from
				// the game.
				item.RemoveMeFromGame(theGame);
			}
		}

		public static dmItem GenerateSpecificUpgradeHammer(HammerUnlockData hud)
		{
			dmUpgradeHammer hammer = theGame.SpawnItemFromArchetype(kUpgradeHammerArchetype) as dmUpgradeHammer;
			if (hammer == null)
				return null;

			// The hammer's type, archetype and tier all come from the unlock data instead of being
			// rolled.
			hammer.GenerateEnchant(hud.hammerType, hud.strArchetype, hud.iTier);
			return hammer;
		}

		public static dmItem GenerateUpgradeHammerIfPossible(int iLevel)
		{
			dmUpgradeHammer hammer = theGame.SpawnItemFromArchetype(kUpgradeHammerArchetype) as dmUpgradeHammer;
			if (hammer == null)
				return null;

			// RandomInt() % 3 selects among the enum values 0, 1 and 2, and iLevel sets the
			// enchant strength.
			hammer.GenerateEnchantAtRandom((UpgradeHammerType)(RandomInt() % 3), iLevel);
			return hammer;
		}

		private const string kUpgradeHammerArchetype = "upgrade_hammer";

		public static dmItem GenerateGloriousHealingPotion()
		{
			int iThreat, iUnleashedRank;
			dmFiniteDungeon.GetThreatAndUnleashedRankForCurrentFloor(out iThreat, out iUnleashedRank);

			dmItem potion = theGame.SpawnItemFromArchetype("glorious_healing_potion");
			if (potion != null)
			{
				// The unleash rank is at least 1. A floor rank of 0 still gives rank 1.
				potion.UnleashItem(Math.Max(1, iUnleashedRank));
			}
			return potion;
		}

		public static dmItem GenerateGenericRing(int iThreatLevel)
		{
			dmRing ring = theGame.SpawnItemFromArchetype("base_ring") as dmRing;
			if (ring != null)
			{
				ring.GenerateRingStats(iThreatLevel);
			}
			return ring;
		}

		public static void CopyDisguiseFromOneItemToAnother(dmItem from, dmItem to)
		{
			if (from == null || to == null)
				return;

			to.bCausesDisguise = from.bCausesDisguise;
			to.strDisguiseSprite = from.strDisguiseSprite;
			to.strDisguiseSpriteIdleAnim = from.strDisguiseSpriteIdleAnim;
		}

		public static string GetFakeItemName()
		{
			// Only archetypes with a non-empty name take part.
			List<dmItem> named = theGame.itemArchetypes.FindAll(i => !string.IsNullOrEmpty(i.Name));
			if (named.Count == 0)
				return "Thing";

			string[] first = named[RandomInt() % named.Count].Name.Split(' ');
			string[] second = named[RandomInt() % named.Count].Name.Split(' ');
			// The front part is every word but the last of the first name, and the back part is
			// the last word of the second. Example: "Rusty Iron Sword" and "Cloak of Shadows" give
			// "Rusty Iron Shadows". A one-word name such as "Dagger" is kept whole, giving "Dagger
			// Shadows".
			string strFront = first.Length > 1 ? string.Join(" ", first, 0, first.Length - 1) : first[0];
			return strFront + " " + second[second.Length - 1];
		}

		public static string GetFakeFlavorText()
		{
			return WalkMarkovChain(allFlavorTextAsMarkovDictionary);
		}

		public static string GetFakeDescription()
		{
			return WalkMarkovChain(allItemDescriptionsAsMarkovDictionary);
		}

		private static string WalkMarkovChain(Dictionary<string, List<string>> chain)
		{
			StringBuilder sb = new StringBuilder();
			if (chain == null)
				return "";

			string key = "";
			List<string> next;
			// Each chosen word becomes the next key. The walk stops after 40 words, when a word
			// has no followers, or at a word ending in '.', '!' or '?'.
			for (int i = 0; i < 40 && chain.TryGetValue(key, out next) && next.Count > 0; i++)
			{
				// Words are joined with single spaces, so the text reads as one sentence.
				key = next[RandomInt() % next.Count];
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(key);

				if (key.EndsWith(".") || key.EndsWith("!") || key.EndsWith("?"))
					break;
			}
			return sb.ToString();
		}

		#endregion

		#region --- GIBS, BANNERS ---

		public static void SpawnGibs(string strGibArchetype, Vector2 vOrigin, Vector2 vDirection, int iNumGibs)
		{
			if (string.IsNullOrEmpty(strGibArchetype) || theGame.theCurrentLevel == null)
				return;

			// A zero direction is left as it is, so the gibs then scatter only by the random
			// spread.
			if (vDirection != Vector2.Zero)
			{
				vDirection.Normalize();
			}

			for (int i = 0; i < iNumGibs; i++)
			{
				dmBouncyDebris gib = theGame.SpawnActorFromArchetype(strGibArchetype) as dmBouncyDebris;
				// The first failed spawn stops the loop, so fewer than iNumGibs may appear.
				if (gib == null)
					return;

				Vector2 vSpread = RandomNormalizedVector() * 0.75f;
				// Each gib's direction is the normalized push plus a spread of length 0.75. Its
				// upward part is 1 plus RandomDouble().
				Vector3 vDir = new Vector3(vDirection.X + vSpread.X, vDirection.Y + vSpread.Y, 1f + (float)RandomDouble());
				// The start point is the tile's center (+0.5 on X and Y) at height 0.5, with an
				// impulse of 2 plus 3 × RandomDouble().
				gib.SetWorldLocAndImpetus(new Vector3(vOrigin.X + 0.5f, vOrigin.Y + 0.5f, 0.5f), 2f + (float)RandomDouble() * 3f, vDir);
				// The gib is added at the tile its location was just set to.
				theGame.theCurrentLevel.AddObjectToTile(gib, gib.Location.X, gib.Location.Y);
			}
		}

		// On landing, the banner drop script makes the owner's banner active.
		public static dmParticleEffect SpawnBannermansBanner(string strBannerArchetype, LocValue location, wgWorldData level, dmActor owner, out dmBattleBanner banner, string strSpriteOverride = null)
		{
			// If the archetype fails, banner is null and so is the result.
			banner = theGame.SpawnActorFromArchetype(strBannerArchetype) as dmBattleBanner;
			if (banner == null)
				return null;

			if (!string.IsNullOrEmpty(strSpriteOverride))
			{
				banner.spriteName = strSpriteOverride;
				banner.AssignSprite(theGame.theRenderer.GetSpriteByName(strSpriteOverride));
			}
			banner.bannerOwner = owner as dmCreature;
			// The banner stays hidden while the drop particle carries its sprite down.
			banner.bDontDrawMe = true;
			level.AddObjectToTile(banner, location.X, location.Y);

			if (!string.IsNullOrEmpty(banner.strSummonEffect))
			{
				dmEmitter summon = theGame.SpawnEmitterFromArchetype(banner.strSummonEffect);
				if (summon != null)
				{
					summon.Location = location;
				}
			}
			if (!string.IsNullOrEmpty(banner.strDropAudio))
			{
				dmAudio.PlayFX(banner.strDropAudio);
			}

			dmParticleEffect drop = theGame.SpawnParticleEffectFromArchetype("particle_test_banner");
			if (drop == null)
			{
				// With no drop particle, the banner is activated at once and null is returned, so
				// callers must handle a banner without an effect.
				banner.ActivateBanner();
				return null;
			}
			drop.sprite = banner.sprite;
			drop.Location = location;
			drop.script_actorInvoker = owner;
			drop.script_actorTarget = banner;
			drop.script_bannerDrop = "summon_banner";
			// The drop starts half a second after the summon effect and sound.
			drop.SetStartDelay(0.5f, false);
			return drop;
		}

		#endregion

		#region --- LOOKUPS, COINS, PORTALS, TILES ---

		public static dmActor GetGameActorByID(int id)
		{
			// Actors still waiting to be added after this update are searched too, so an ID can be
			// found on the same frame it was spawned.
			foreach (dmActor actor in theGame.allActors)
			{
				if (actor.m_id == id)
					return actor;
			}
			foreach (dmActor actor in theGame.actorsToAddAfterUpdate)
			{
				if (actor.m_id == id)
					return actor;
			}
			return null;
		}

		public static dmItem GetItemByUniqueTag(string strTag)
		{
			if (string.IsNullOrEmpty(strTag))
				return null;

			foreach (dmObject obj in theGame.allObjects)
			{
				dmItem item = obj as dmItem;
				// Items flagged for removal are skipped.
				if (item != null && !item.bRemove && item.GetUniqueItemTag() == strTag)
					return item;
			}
			return null;
		}

		public static dmItem GetItemByID(int id)
		{
			// The hero's own lookup is tried first, then every object in the game.
			dmItem found = (theGame.dungeonMans != null) ? theGame.dungeonMans.GetItemByID(id) : null;
			if (found != null)
				return found;

			foreach (dmObject obj in theGame.allObjects)
			{
				dmItem item = obj as dmItem;
				if (item != null && !item.bRemove && item.m_id == id)
					return item;
			}
			return null;
		}

		public static dmCoins CreateCoinActorForMoney(int iCoppers)
		{
			string strCoin = "copper";
			int iCoins = iCoppers;
			// The coin type only picks the pile's look. iQuantity always keeps the full copper
			// value. Example: 25,000 gives gold with 2 coins, so "gold_coins_small" with quantity
			// 25,000.
			if (iCoppers >= 10000)
			{
				strCoin = "gold";
				iCoins = iCoppers / 10000;
			}
			else if (iCoppers >= 100)
			{
				strCoin = "silver";
				iCoins = iCoppers / 100;
			}

			// Under 30 coins is small, under 100 medium, and anything more large. Example: 5,000
			// coppers is 50 silver, so the pile is medium.
			string strSize = (iCoins < 30) ? "small" : (iCoins < 100) ? "medium" : "large";
			dmCoins coins = (dmCoins)theGame.SpawnActorFromArchetype(strCoin + "_coins_" + strSize);
			coins.iQuantity = iCoppers;
			return coins;
		}

		public static dmCoins FindNearestCoinPile(LocValue center, int iRange)
		{
			dmCoins nearest = null;
			int iNearest = int.MaxValue;
			foreach (WorldTile tile in theGame.theCurrentLevel.GetTilesInRadius(center, iRange))
			{
				foreach (dmObject obj in tile.ContainedObjects())
				{
					dmCoins coins = obj as dmCoins;
					// Distance is the flat tile distance. The strict less-than keeps the first
					// pile found on a tie. Null comes back if there are no piles in range.
					if (coins != null && !coins.bRemove && coins.Location.FlatTileDistanceFrom(center) < iNearest)
					{
						nearest = coins;
						iNearest = coins.Location.FlatTileDistanceFrom(center);
					}
				}
			}
			return nearest;
		}

		public static void MakePortalToOverworldNearLocation(LocValue location, dmDungeonLevel level)
		{
			if (level == null)
				return;

			dmGateway portal = theGame.SpawnActorFromArchetype("post_boss_portal") as dmGateway;
			if (portal == null)
				return;

			portal.bSendToOverworld = true;
			portal.direction = GatewayDirection.portal;
			// The portal goes on a clear space next to the location, not on the location itself.
			LocValue portalLoc = level.FindClearSpaceAdjacentTo(location, false, true);
			level.AddObjectToTile(portal, portalLoc.X, portalLoc.Y);
		}

		public static void ChangeTileDuringGameplay(LocValue location, TerrainType terrain)
		{
			wgWorldData level = theGame.theCurrentLevel;
			WorldTile tile = level.GetTile(location);
			if (tile == null)
				return;

			// The terrain is changed first and its neighbors updated before any render data is
			// rebuilt from them.
			level.ChangeTileToArchetype(ref tile, terrain, true);
			level.UpdateTileNeighborsAfterGameplayTerrainChange(tile);

			// Render tiles are rebuilt for the 3×3 block around the tile, using linear IDs where
			// ±1 is a column and ±WorldSizeX a row. Example: WorldSizeX 50 and tile 120 give IDs
			// 69–71, 119–121 and 169–171.
			for (int i = tile.iTileID - 1; i <= tile.iTileID + 1; i++)
			{
				level.CreateSingleRenderTile(i - level.WorldSizeX);
				level.CreateSingleRenderTile(i);
				level.CreateSingleRenderTile(i + level.WorldSizeX);
			}
			// This second pass over the same nine tiles runs only after all their render tiles are
			// rebuilt.
			for (int i = tile.iTileID - 1; i <= tile.iTileID + 1; i++)
			{
				level.CreateCymeroRenderDataForThisOneTileHereOnly(level.GetTile(i - level.WorldSizeX));
				level.CreateCymeroRenderDataForThisOneTileHereOnly(level.GetTile(i));
				level.CreateCymeroRenderDataForThisOneTileHereOnly(level.GetTile(i + level.WorldSizeX));
			}
		}

		// A trivial dungeon is skipped: it counts as cleared and its loot is tossed around the hero.
		public static void AutoLootTrivialDungeon(GazetteerLocationEntry entry, wgWorldData level, LocValue heroLocation)
		{
			GazetteerDungeonEntry gde = entry as GazetteerDungeonEntry;
			if (gde == null)
				return;

			// The entry is marked visited, cleared and boss-defeated before any loot is made.
			gde.bVisitedByHero = true;
			gde.status = LocationStatus.cleared;
			gde.bBossDefeated = true;
			gde.bAreaCleared = true;

			dmAreaData areaData = theGame.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(gde.dungeonArchetype) as dmAreaData;
			// Without area data or a master table, the generic master treasure table is used.
			string strTable = (areaData != null && !string.IsNullOrEmpty(areaData.masterAreaTreasureTable)) ? areaData.masterAreaTreasureTable : "generic_master_treasure_table";

			// Example: 3 floors and a roll of 2 give 5 items.
			int iNumItems = RollDice("1d4") + gde.numFloors;
			float fDelay = 0f;
			for (int i = 0; i < iNumItems; i++)
			{
				// No level or dungeon entry is passed, so these items get no adventure-map
				// enchants.
				dmItem item = GenerateItemFromMasterTable(strTable, gde.baseThreat, null, null, null, null);
				if (item != null)
				{
					theGame.PrepareDelayedTreasureEvent(item, heroLocation, GetSuitableNearbyTileForLootToss(heroLocation).Location, fDelay);
					// Each item lands 0.1 s after the one before. With 5 items the delays are 0,
					// 0.1, 0.2, 0.3 and 0.4.
					fDelay += 0.1f;
				}
			}

			theGame.AddStringToLog("^3" + gde.strLocationName + "^7 is crushed and its loot scooped up!");
			// The change to the gazetteer is saved after this update.
			theGame.bSaveGameDataAfterUpdate = true;
		}

		#endregion

		#region --- HALLOWEEN ---

		// During Halloween a Headless Headsmans joins the champion.
		public static void Halloween_AddHeadsmans(LocValue location, int iLevel)
		{
			dmHero hero = theGame.dungeonMans;
			// Runs only when the hero's script variable "is_halloween" is the string "true".
			if (hero == null || hero.GetScriptVar_String("is_halloween") != "true")
				return;

			WorldTile tile = theGame.theCurrentLevel.GetEmptyTileSortOfNearHere(location, 1);
			dmMonster headsmans = theGame.SpawnActorFromArchetype("headless_headsmans") as dmMonster;
			if (tile == null || headsmans == null)
				return;

			theGame.theCurrentLevel.AddObjectToTile(headsmans, tile);
			// The headsmans is always scaled as if in a modded dungeon.
			headsmans.ScaleMonsterToThreatLevel(iLevel, true);
		}

		public static dmDialogBox Halloween_BuildRiddle()
		{
			dmDialogBox riddle = new dmDialogBox();
			riddle.strName = "A Spooky Scroll";
			riddle.strDialogText = "Beneath the moon the pumpkins glow, \n\n and headless riders come and go. \n\n To find the Hollow, speak it so: \n\n Ho-- ";

			List<string> answers = new List<string>();
			answers.Add("-- Horseless Headsman, show your face!");
			answers.Add("-- Horseless Headsman, off we go!");
			answers.Add("-- Horseless Headsman, I'm hungry. Got snacks?");
			const string strCorrect = "-- Horseless Headsman, off we go!";

			// The answers are shuffled so the right one is not always in the same place.
			answers = answers.OrderBy(a => RandomInt()).ToList();
			riddle.iNumResponses = answers.Count;
			for (int i = 0; i < answers.Count; i++)
			{
				// The dialog's response array must hold at least three entries.
				riddle.dialogResponses[i] = answers[i];
			}
			// The correct index is looked up after shuffling, so it matches the entry's new place.
			riddle.SetCorrectResponse(answers.IndexOf(strCorrect));
			return riddle;
		}

		public static void Halloween_PunishPlayerForWrongAnswer()
		{
			dmHero hero = theGame.dungeonMans;
			if (hero == null)
				return;

			// The bolt starts 20 tiles above the hero and strikes the hero's tile.
			CreateLightningBolt(new Vector2(hero.Location.X, hero.Location.Y - 20), hero.Location, 0.5f, Color.OrangeRed);
			dmEmitter boom = theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
			if (boom != null)
			{
				boom.Location = hero.Location;
			}
			theGame.camShakeTime += 500.0f;

			// The damage is a quarter of max health but never enough to kill. Example: max 100 and
			// health 10 give min(25, 9) = 9, leaving 1. At health 1 nothing is dealt.
			int iDamage = Math.Min(hero.maxHealth / 4, hero.health - 1);
			if (iDamage > 0)
			{
				hero.TakeDamage(new DamageData(iDamage, DamageTypes.DMG_FIRE), null);
			}
		}

		public static void Halloween_SpawnOverworldGateway(LocValue location)
		{
			const string strAreaArchetype = "headsmans_boss_area";
			wgWorldData world = theGame.theCurrentLevel;
			WorldTile tile = world.GetTile(world.FindClearSpaceAdjacentTo(location, false, false));

			dmGateway gate = theGame.SpawnActorFromArchetype("gateway_headsmans") as dmGateway;
			dmAreaData areaData = theGame.GetNewGenerationDataArchetype(strAreaArchetype) as dmAreaData;
			if (tile == null || gate == null || areaData == null)
				return;

			// A gazetteer dungeon entry is made for this tile at its threat. The gateway then
			// links to it through its ID.
			int iThreat = world.DetermineThreatFromLocation(tile.Location);
			int id = dmGazetteer.GenerateDungeonEntryForLocation(tile, iThreat, strAreaArchetype);
			GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(id);

			gate.levelName = gde.strLocationName;
			// Spaces become underscores and "_f_1" is added. Example: "Hollow Keep" gives
			// "Hollow_Keep_f_1".
			gate.saveName = gate.levelName.Replace(' ', '_') + "_f_1";
			gate.areaGenerationData = strAreaArchetype;
			gate.worldArchetypeToLoad = areaData.worldArchetype;
			gate.iDestinationFloor = 1;
			gate.nextAreaThreat = iThreat;
			gate.locationDataID = id;
			// The gateway leads down to floor 1 of the new area at the threat of the tile.
			gate.direction = GatewayDirection.down;
			world.AddObjectToTile(gate, tile);
		}

		#endregion

		#region --- RECORDS, LOOK AT, SORTING, ITEM INFO ---

		public static RIP_Data GenerateRIPData(dmHero victim, dmActor killer = null)
		{
			// With no current level, the location string is empty.
			string strLocation = (theGame.theCurrentLevel != null) ? theGame.theCurrentLevel.GetAreaStringForTitleBar() : "";
			string strReason;
			// The "[his]" token is kept as it is, inside the reason string.
			if (killer == null)
				strReason = "Slain by forces unknown";
			else if (killer == victim)
				strReason = "Slain by [his] own hand";
			else
				strReason = "Slain by " + killer.Name;

			RIP_Data rip = new RIP_Data();
			rip.ConvertCharacterToRIPData(victim, strLocation, strReason, killer);
			return rip;
		}

		public static void OnLookatThisActor(dmActor actor)
		{
			// The callback fires only when the hovered actor changes. Hovering nothing sets the
			// field to null without a call.
			if (actor == lastLookedAtActor)
				return;

			lastLookedAtActor = actor;
			if (actor != null)
			{
				actor.OnChosenForLookAtViaMouseOver();
			}
		}

		// Only the members the game names; each shares its value with ESlot.
		public enum EquipSlots
		{
			chest = (int)ESlot.ES_Chest,
			mainHand = (int)ESlot.ES_RightHand
		}

		public static Int32 SortInventoryItems(dmInventoryListItemHolder x, dmInventoryListItemHolder y)
		{
			// An item holder with no item sorts after one with an item, because false comes before
			// true. Two empty holders compare equal.
			if (x.myItem == null || y.myItem == null)
				return (x.myItem == null).CompareTo(y.myItem == null);

			// Items sort by ascending sorting score, and equal scores fall back to comparing
			// names.
			if (x.myItem.iSortingScore != y.myItem.iSortingScore)
				return x.myItem.iSortingScore.CompareTo(y.myItem.iSortingScore);

			return String.Compare(x.myItem.Name, y.myItem.Name);
		}

		// Locked items can't be sold, so they go last.
		public static Int32 SortPlayerItemsForSale(dmInventoryListItemHolder x, dmInventoryListItemHolder y)
		{
			if (x.bIsLocked != y.bIsLocked)
				return x.bIsLocked ? 1 : -1;

			return SortInventoryItems(x, y);
		}

		/// <summary>
		/// Checks run in order and the first match wins, so a type that passes an earlier test
		/// never reaches a later one. Example: a ring gives 10000, and a type matching none of
		/// these gives 14000.
		/// </summary>
		public static int GetItemCategorySortScore(dmItem item)
		{
			if (item is dmWeapon) return 1000;
			if (item is dmShield) return 2000;
			if (item is dmHelm) return 4000;
			if (item is dmShoulders) return 5000;
			if (item is dmGlove) return 6000;
			if (item is dmPants) return 7000;
			if (item is dmBoots) return 8000;
			if (item is dmArmor) return 3000;
			if (item is dmCloak) return 9000;
			if (item is dmRing) return 10000;
			if (item is dmTrinket) return 11000;
			if (item is dmEquippable) return 12000;
			if (item is dmConsumable) return 13000;
			return 14000;
		}

		public static ItemInformation GetItemInfoFromString(string strInfo)
		{
			ItemInformation info;
			// Trimmed, case-insensitive parsing, so " melee " or "it_melee" both work if they name
			// a member. Numeric text also parses.
			if (strInfo != null && Enum.TryParse(strInfo.Trim(), true, out info))
				return info;

			theGame.AddStringToLog("^1WARNING: Unknown item information '" + strInfo + "'.", null, false);
			// Null or unknown text is logged and gives 0, meaning no flags.
			return 0;
		}

		/// <summary>
		/// The order here fixes the order in which names appear in the joined string.
		/// </summary>
		private static readonly KeyValuePair<ItemInformation, string>[] itemInfoNames =
		{
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_MELEE, "Melee"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_RANGED, "Ranged"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_1H, "1H"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_2H, "2H"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_SWORD, "Sword"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_AXE, "Axe"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_HAMMER, "Hammer"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_BOW, "Bow"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_MAGIC_STAFF, "Staff"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.INFO_POLEARM, "Polearm"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_SHIELD, "Shield"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_LIGHTARMOR, "Light Armor"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_MEDARMOR, "Medium Armor"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_HEAVYARMOR, "Heavy Armor"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.IT_CLOTHING, "Clothing"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.II_Gloves, "Gloves"),
			new KeyValuePair<ItemInformation, string>(ItemInformation.II_BLOCKMAGIC, "Magic Blocking")
		};

		public static string GetItemInfoStringFromEnum(ulong flags)
		{
			List<string> names = new List<string>();
			foreach (KeyValuePair<ItemInformation, string> pair in itemInfoNames)
			{
				// Every flag that is set adds its name. Example: IT_MELEE with INFO_SWORD gives
				// "Melee, Sword", and zero gives an empty string.
				if ((flags & (ulong)pair.Key) != 0)
					names.Add(pair.Value);
			}
			return string.Join(", ", names);
		}

		#endregion
	}
}
