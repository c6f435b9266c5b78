/*
 * Loads the game's data definitions from the Content folders into archetype registries held on the
 * game object, and serves lookups and spawning from those registries. Each loader has the parser
 * read a set of files into the shared entityDefs buffer, passes the buffer to a matching Build
 * method that turns each definition into a prototype object, and then clears the buffer for the
 * next loader. Spawn and GetNew methods create a fresh instance of a prototype's runtime type,
 * copy it with InitFromArchetype, give it an id and register it with the game's object lists,
 * queueing it instead while an update is running. Read and Get-archetype methods instead return
 * the stored prototype itself. The same partial class also keeps the tooltip, the danger-tile list
 * and floating damage text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Reflection;
using Steamworks;
using DungeonMans;

namespace DungeonMans
{
    public partial class dmGame : Game
    {

        /// <summary>
        /// Shows the tooltip for a mouse frame. The tooltip object is created on first use even
        /// when frame is null, but a null frame leaves its active flag and payload untouched. A
        /// drag-and-drop frame supplies its held hotbar entry as payload. A named special power is
        /// applied afterwards, so it replaces that payload when a frame has both.
        /// </summary>
        public void SetTooltip(ui_mouseFrame frame)
        {
            if (mainTooltip == null)
            {
                mainTooltip = new ui_tooltip();
            }

            if (frame == null)
            {
                return;
            }

            mainTooltip.bActive = true;
            ui_mouseFrame_DragAndDrop dragFrame = frame as ui_mouseFrame_DragAndDrop;
            if (dragFrame != null)
            {
                mainTooltip.SetPayload(dragFrame.GetContainedHotbarable() as ITooltippable);
                mainTooltip.bActive = true;
            }

            // The name is looked up among the stored generation archetypes and cast straight to
            // dmSpecialPower. The cast throws if the name belongs to another generation type. The
            // result is the shared prototype, which GetSpecialPowerOrUseDefault then maps before
            // it becomes the payload.
            if (!string.IsNullOrEmpty( frame.specialPowerToMakeIntoTooltip ) )
            {
                dmGame theGame = dmUtilities.theGame;
                dmSpecialPower p = (dmSpecialPower)theGame.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(frame.specialPowerToMakeIntoTooltip);
                if (p != null)
                {
                    p = theGame.dungeonMans.GetSpecialPowerOrUseDefault(p);
                    mainTooltip.SetPayload(p);
                }
            }
        }

        /// <summary>
        /// Creates the tooltip lazily, like SetTooltip, so the two can be called in either order.
        /// Clearing means turning it inactive and blanking its item text.
        /// </summary>
        public void ClearTooltip()
        {
            if (mainTooltip == null)
            {
                mainTooltip = new ui_tooltip();
            }

            mainTooltip.bActive = false;
            mainTooltip.strTooltipItem = "";
        }

        /// <summary>
        /// Keeps at most one DangerTile per WorldTile. A repeated call for the same tile refreshes
        /// its duration and inducer in place and returns the existing entry instead of adding a
        /// duplicate. The search is linear over dangerTiles, and tiles are matched by reference.
        /// </summary>
        public DangerTile SetDangerTile(WorldTile t, int duration, dmActor inducer)
        {
            foreach (DangerTile dt in dangerTiles)
            {
                if (dt.tile == t)
                {
                    dt.iDuration = duration;
                    dt.dangerInducer = inducer;
                    return dt;
                }
            }

            DangerTile newTile = new DangerTile();
            newTile.tile = t;
            newTile.iDuration = duration;
            newTile.dangerInducer = inducer;
            dangerTiles.Add(newTile);
            return newTile;
        }

        /// <summary>
        /// Drops every danger tile caused by the given actor. The null-conditional call makes this
        /// a no-op when dangerTiles has not been created.
        /// </summary>
        public void ClearDangerTilesFrom(dmActor inducer)
        {
            dangerTiles?.RemoveAll(d => d.dangerInducer == inducer);
        }

        /// <summary>
        /// Removes the entry for one tile, matched by reference. A tile with no entry, or a null
        /// list, changes nothing.
        /// </summary>
        public void ClearDangerTile(WorldTile wt)
        {
            dangerTiles?.RemoveAll(d => d.tile == wt);
        }

        /// <summary>
        /// Convenience overload that always places the text in world space.
        /// </summary>
        public dmFloatingText CreateFloatingText(string message, bool bUseCritSplash, Color color, Vector2 location, double lifeTime, int floatAwaySpeed = 64)
        {
            return CreateFloatingText( message, bUseCritSplash, color, location, lifeTime, floatAwaySpeed, false );
        }

        /// <summary>
        /// Builds a floating text actor with a full lifespan and the damage font, then places it
        /// and sets it drifting. In world space, location is a tile coordinate. In screen space, it
        /// is used as a pixel position unchanged.
        /// </summary>
        public dmFloatingText CreateFloatingText( string message, bool bUseCritSplash, Color color, Vector2 location, double lifeTime, int floatAwaySpeed, bool bUseScreenSpace)
        {
            dmFloatingText dft = new dmFloatingText();
            dft.maxLifespan = lifeTime;
            dft.lifespan = lifeTime;
            dft.strMessage = message;
            dft.AssignColor(color);
            dft.bDrawInScreenSpace = bUseScreenSpace;
            dft.drawFont = theRenderer.fontDamage;
            dft.bDisplayCritSplash = bUseCritSplash;

            int iMessageAsNumber;

            // In hex mode, purely numeric messages are shown in uppercase hexadecimal. For
            // example, "255" becomes "FF", and "-5" becomes "FFFFFFFB" because int formatting with
            // "X" uses two's complement. Non-numeric text is left as is.
            bool bCouldConvert = int.TryParse(message, out iMessageAsNumber);
            if (bCouldConvert && bHexMode)
            {
                dft.strMessage = iMessageAsNumber.ToString("X");
            }

            // Tiles are 64 pixels, so tile (3, 5) starts at pixel (192, 320) before a random
            // horizontal jitter and a random upward nudge from RollDice are applied.
            if (!bUseScreenSpace)
            {
                dft.drawLoc.X = location.X * 64;
                dft.drawLoc.Y = location.Y * 64;
                dft.drawLoc.X += -32 + dmUtilities.RollDice("1d96");
                dft.drawLoc.Y -= dmUtilities.RollDice("1d16 + 6");
            }
            else
            {
                dft.drawLoc = location;
            }
            // The movement is purely vertical with a negative Y, so the text rises at
            // floatAwaySpeed. With the default of 64, that is one tile's height per unit of
            // whatever time step the updater uses.
            dft.moveDir.X = 0;
            dft.moveDir.Y = -floatAwaySpeed;

            // While bDuringUpdate is set, the new actor is queued in actorsToAddAfterUpdate rather
            // than being put straight into allActors and allUpdateActors. Floating text is never
            // added to allObjects, unlike spawned actors and items.
            if (bDuringUpdate)
            {
                actorsToAddAfterUpdate.Add(dft);
            }
            else
            {
                allActors.Add(dft);
                allUpdateActors.Add(dft);
            }
            return dft;
        }

        /// <summary>
        /// Pattern shared by the definition loaders: the parser appends every file's definitions
        /// into entityDefs, the Build method converts the whole buffer, and Clear empties it.
        /// Without the Clear, the next loader's Build would also try to convert these tile
        /// definitions as its own kind.
        /// </summary>
        void LoadTileArchetypes()
        {
            tileArchetypes = new List<WorldTile>();

            // Directory.GetFiles is not recursive, so only files directly in this folder are read.
            string[] files = Directory.GetFiles("Content/TileData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }
            BuildWorldTileFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Actor definitions come from the folder itself and from exactly one level of subfolders.
        /// Deeper nesting is not scanned.
        /// </summary>
        void LoadActorArchetypes()
        {
            actorArchetypes = new Dictionary<string, dmActor>();
            string[] files = Directory.GetFiles("Content/ActorData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }

            var dirs = Directory.GetDirectories("Content/ActorData/");
            foreach (var dir in dirs)
            {
                string[] dirfiles = Directory.GetFiles(dir);
                foreach (string dirfile in dirfiles)
                {
                    parser.ReadAFile(dirfile, ref entityDefs);
                }
            }

            BuildActorFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Generator data and encounter definitions share one buffer and are built together, so
        /// both folders end up in the same generation registries.
        /// </summary>
        void LoadGenerationArchetypes()
        {
            generationArchetypes = new List<dmGeneratorData>();
            string[] files = Directory.GetFiles("Content/GeneratorData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }

            files = Directory.GetFiles("Content/Encounters/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }

            BuildGeneratorDataFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// The Sets subfolder must be read explicitly because GetFiles does not descend into it.
        /// </summary>
        void LoadItemArchetypes()
        {
            itemArchetypes = new List<dmItem>();
            string[] files = Directory.GetFiles("Content/ItemData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }

            files = Directory.GetFiles("Content/ItemData/Sets");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }

            BuildItemsFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        void LoadGameSystemArchetypes()
        {
            gameSystemArchetypes = new List<dmObject>();
            string[] files = Directory.GetFiles("Content/GameSystemData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }
            BuildGameSystemArchetypesFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Tables have no local list. BuildTablesFromLoadedEntityDefs replaces
        /// dmUtilities.allTables instead. As with actors, files in the folder and in its direct
        /// subfolders are read.
        /// </summary>
        void LoadTableAndChartArchetypes()
        {
            string[] files = Directory.GetFiles("Content/Tables/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }
            var dirs = Directory.GetDirectories("Content/Tables/");
            foreach( var dir in dirs )
            {
                string[] dirfiles = Directory.GetFiles(dir);
                foreach (string dirfile in dirfiles)
                {
                    parser.ReadAFile(dirfile, ref entityDefs);
                }
            }
            BuildTablesFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        void LoadParticleEffectArchetypes()
        {
            particleEffectArchetypes = new List<dmObject>();
            string[] files = Directory.GetFiles("Content/ParticleEffectData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }
            BuildParticleEffectsFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        void LoadSetBonusArchetypes()
        {
            setBonusArchetypes = new List<dmSetBonus>();
            string[] files = Directory.GetFiles("Content/SetBonuses/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }
            BuildSetBonusesFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        void LoadStatusEffectArchetypes()
        {
            statusEffectArchetypes = new List<dmStatusEffect>();
            string[] files = Directory.GetFiles("Content/StatusEffectData/");
            foreach (string file in files)
            {
                parser.ReadAFile(file, ref entityDefs);
            }
            BuildStatusEffectsFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Runs in two passes over the hero folder. Paths containing ".anim" are parsed first and
        /// built into animations by the renderer, and the buffer is cleared so that the second pass
        /// sees only hero definitions. That second pass reads ".hero" files both from Content and
        /// from the modcontent/heroskins folder under the base directory, which means mod skins are
        /// built in the same batch as the shipped heroes.
        /// </summary>
        void LoadHeroSpriteData()
        {
            string[] files = Directory.GetFiles("Content/HeroData/");
            foreach (string file in files)
            {
                if (file.Contains(".anim"))
                {
                    parser.ReadAFile(file, ref entityDefs);
                }
            }
            theRenderer.BuildAnimsFromLoadedEntityDefs();
            entityDefs.Clear();
            foreach (string file in files)
            {
                // The test is a substring match on the whole path, not an extension check.
                if (!file.Contains(".hero"))
                {
                    continue;
                }

                parser.ReadAFile(file, ref entityDefs);
            }

            files = Directory.GetFiles(dmUtilities.GetBaseDirectory() + "modcontent/heroskins/");
            foreach (var file in files)
            {
                if (!file.Contains(".hero"))
                {
                    continue;
                }

                parser.ReadAFile(file, ref entityDefs);
            }

            BuildHeroDataFromLoadedEntityDefs();
        }

        /// <summary>
        /// Unlike the town, tower and roadblock loaders, nothing in this method adds to
        /// cryptAreaBlocks. The list is only reset before each file is handed to the parser.
        /// </summary>
        void LoadCryptCreationBlocks()
        {
            cryptAreaBlocks = new List<dmCryptAreaInfo>();
            string[] files = Directory.GetFiles("Content/CryptAreaData/");
            foreach (string file in files)
            {
                parser.ParseCryptInfoFile(file);
            }
        }

        void LoadBuildingLayouts()
        {
            buildingLayouts = new List<dmTownBuildingInfo>();
            string[] files = Directory.GetFiles("Content/TownBuildingData/");
            foreach (string file in files)
            {
                parser.ParseTownBuildingInfoFile(file);
            }
        }

        /// <summary>
        /// Each file yields one layout, which is appended in the order GetFiles returns the files.
        /// </summary>
        void LoadTownLayouts()
        {
            townLayouts = new List<dmTownLayoutInfo>();
            string[] files = Directory.GetFiles("Content/TownLayoutData/");
            foreach (string file in files)
            {
                townLayouts.Add( parser.ParseTownLayoutInfoFile(file) );
            }
        }

        void LoadTowerLayouts()
        {
            towerLayouts = new List<dmTowerLayoutInfo>();
            string[] files = Directory.GetFiles("Content/TowerFloorData/");
            foreach (string file in files)
            {
                towerLayouts.Add(parser.ParseTowerLayoutInfoFile(file));
            }
        }

        void LoadRoadblockLayouts()
        {
            roadblockLayouts = new List<dmRoadblockLayoutInfo>();
            string[] files = Directory.GetFiles("Content/Roadblocks/");
            foreach (string file in files)
            {
                roadblockLayouts.Add(parser.ParseRoadblockLayoutInfoFile(file));
            }
        }

        /// <summary>
        /// The same baked-room parser serves both folders. The boolean tells it whether the file
        /// belongs to the special set, which GetSpecialBakedRoom searches by name.
        /// </summary>
        void LoadBakedRoomLayouts()
        {
            preBakedRooms = new List<dmBakedRoomInfo>();
            string[] files = Directory.GetFiles("Content/BakedRoomData/");
            foreach( string file in files )
            {
                parser.ParseBakedRoomFile(file, false);
            }

            specialPreBakedRooms = new List<dmBakedRoomInfo>();
            files = Directory.GetFiles("Content/SpecialBakedRoomData/");
            foreach (string file in files)
            {
                parser.ParseBakedRoomFile(file, true);
            }
        }

        /// <summary>
        /// Returns the first special room whose name matches exactly and case-sensitively, or null
        /// when none matches.
        /// </summary>
        public dmBakedRoomInfo GetSpecialBakedRoom(string strRoomName)
        {
            foreach( dmBakedRoomInfo info in specialPreBakedRooms )
            {
                if( info.strRoomName == strRoomName )
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared prototype tile itself, so changes to it affect every later
        /// CreateTileFromArchetype. Names are stored lower-cased by
        /// BuildWorldTileFromLoadedEntityDefs and compared exactly, so a mixed-case request throws
        /// here.
        /// </summary>
        public WorldTile GetTileArchetype(string tileArchetype)
        {
            for (int i = 0; i < tileArchetypes.Count; i++)
            {
                if (tileArchetypes[i].Archetype == tileArchetype)
                {
                    return tileArchetypes[i];
                }
            }
            throw new Exception("No tile archetype named '" + tileArchetype + "' available.");
        }

        /// <summary>
        /// Returns a new WorldTile copied from the matching prototype. A null name falls back to a
        /// fixed floor archetype. An unknown name throws rather than returning null.
        /// </summary>
        public WorldTile CreateTileFromArchetype(string tileArchetype)
        {
            WorldTile newTile = null;
            if( tileArchetype == null )
            {
                tileArchetype = "dungeon_floor_cymero_crypt";
            }
            for( int i = 0; i < tileArchetypes.Count; i++)
            {
                if (tileArchetypes[i].Archetype == tileArchetype)
                {
                    newTile = new WorldTile(tileArchetypes[i]);
                    // The variance picks one of iXVariance + 1 horizontally adjacent 64-pixel
                    // frames. For example, with a variance of 2, rand.Next() % 3 gives 0, 1 or 2,
                    // which shifts the texture X by 0, 64 or 128. The value from rand.Next() is
                    // never negative, so the offset is never negative.
                    if( newTile.iXVariance > 0 )
                    {
                        newTile.texCoords.X += 64 * ( rand.Next() % (newTile.iXVariance + 1) );
                    }
                    return newTile;
                }
            }
            throw new Exception("No tile archetype named '" + tileArchetype + "' available.");
        }

        /// <summary>
        /// Upper-cases the text and parses it as a TerrainType member name. For example,
        /// "tt_plains" gives TT_PLAINS. An unknown name makes Enum.Parse throw, and a null string
        /// throws on the ToUpperInvariant call.
        /// </summary>
        public TerrainType GetTerrainTypeFromString(string terrain)
        {
            terrain = terrain.ToUpperInvariant();
            return (TerrainType)Enum.Parse(typeof(TerrainType), terrain);
        }

        /// <summary>
        /// Walks each definition with its cursor: ResetCounter rewinds it, GetKeyAndValue reads the
        /// current pair, and Advance moves on. Keys are lower-cased, so they match in any case, and
        /// keys not listed are ignored. The archetype name is lower-cased too, which lookups rely
        /// on.
        /// </summary>
        public void BuildWorldTileFromLoadedEntityDefs()
        {
            string key = null;
            string value = null;
            Dictionary<string, dvDefInfo>.ValueCollection infos = entityDefs.Values;
            foreach (dvDefInfo info in infos)
            {
                info.ResetCounter();
                WorldTile working = new WorldTile();
                working.Archetype = info.entityName.ToLowerInvariant();

                while (info.GetKeyAndValue(ref key, ref value))
                {
                    key = key.ToLowerInvariant();
                    switch (key)
                    {
                        case "texturename":
                            // Texture paths are normalised to lower case and forward slashes
                            // before the renderer lookup, so "Tiles\\Floor.png" and
                            // "tiles/floor.png" resolve to the same texture id.
                            value = value.ToLowerInvariant();
                            value = value.Replace('\\', '/');
                            working.iTextureID = theRenderer.GetIDFromTexturePath(value);
                            break;
                        case "xloc":
                            working.texCoords.X = Int32.Parse(value);
                            break;
                        case "yloc":
                            working.texCoords.Y = Int32.Parse(value);
                            break;
                        case "xvariance":
                            working.iXVariance = Int32.Parse(value);
                            break;
                        case "terrain":
                            working.iTerrain = GetTerrainTypeFromString(value);
                            // Path terrain is not kept as the tile's main terrain. It moves to
                            // pathTerrain, and the main terrain becomes plains, so code that reads
                            // iTerrain sees a path tile as plains.
                            if( working.iTerrain == TerrainType.TT_PATH1 || working.iTerrain == TerrainType.TT_PATH2 )
                            {
                                working.pathTerrain = working.iTerrain;
                                working.iTerrain = TerrainType.TT_PLAINS;
                            }
                            break;
                        default:
                            break;
                    }

                    info.Advance();
                }
                tileArchetypes.Add(working);
            }

        }

        /// <summary>
        /// Reads pairs only until the first "class" key, then creates that type by name from this
        /// assembly. Here the key is compared case-sensitively, and the value must match the type
        /// name exactly after the "DungeonMans." namespace prefix. A definition without a class key
        /// aborts the whole load with FileLoadException.
        /// </summary>
        public void BuildItemsFromLoadedEntityDefs()
        {
            string key = null;
            string value = null;
            
            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                dmItem working = null;
                currentDef.ResetCounter();
                while (currentDef.GetKeyAndValue(ref key, ref value) && (working == null))
                {
                    if (key == "class")
                    {
                        // Activator.CreateInstance with a null assembly name looks in the
                        // executing assembly and returns a handle, which Unwrap turns into the
                        // object. A misspelled class name throws here.
                        working = (dmItem)Activator.CreateInstance(null, "DungeonMans." + value).Unwrap();
                        working.ArchetypeName = currentDef.entityName;
                    }
                    currentDef.Advance();
                }

                if (working == null)
                {
                    throw new FileLoadException("No class defined for def " + currentDef.entityName);
                }

                working.BuildFromEntityDef(currentDef);

                itemArchetypes.Add(working);
            }
        }

        /// <summary>
        /// Recreates the global table dictionary on every call. Entity names starting with "tt" (an
        /// ordinal, case-sensitive prefix check) become treasure tables, and all others become
        /// plain tables. Dictionary.Add throws if two definitions share an entity name.
        /// </summary>
        public void BuildTablesFromLoadedEntityDefs()
        {
            Dictionary<string, dvDefInfo>.ValueCollection defs = entityDefs.Values;
            dmUtilities.allTables = new Dictionary<string, dmTable>();
            foreach (dvDefInfo currentDef in defs )
            {
                dmTable newTable;
                if( currentDef.entityName.StartsWith( "tt" ) )
                {
                    newTable = new dmTreasureTable();
                }
                else
                {
                    newTable = new dmTable();
                }
                newTable.Name = currentDef.entityName;
                newTable.BuildFromEntityDef(currentDef);
                dmUtilities.allTables.Add(currentDef.entityName, newTable);

            }
        }

        /// <summary>
        /// Maps the lower-cased class value onto a fixed set of seven game-system types, each
        /// created directly rather than by reflection. Both ArchetypeName and Name are set from the
        /// entity name, and lookups use ArchetypeName.
        /// </summary>
        public void BuildGameSystemArchetypesFromLoadedEntityDefs()
        {
            string key = null;
            string value = null;

            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                currentDef.ResetCounter();
                dmObject working = null;
                while (currentDef.GetKeyAndValue(ref key, ref value) && (working == null))
                {
                    if (key == "class")
                    {
                        value = value.ToLowerInvariant();
                        switch( value )
                        {
                            case "dmperk":
                                working = new dmPerk();
                                break;
                            case "dmmastery":
                                working = new dmMastery();
                                break;
                            case "dmcharacterclass":
                                working = new dmCharacterClass();
                                break;
                            case "dmunidentifieditemdescriptor":
                                working = new dmUnidentifiedItemDescriptor();
                                break;
                            case "dmmagicmodifier":
                                working = new dmMagicModifier();
                                break;
                            case "dmallegiance":
                                working = new dmAllegiance();
                                break;
                            case "dmpowermodifier":
                                working = new dmPowerModifier();
                                break;
                            default:
                                break;
                        }
                        working.ArchetypeName = currentDef.entityName;
                    }
                    currentDef.Advance();
                }

                working.Name = currentDef.entityName;
                working.BuildFromEntityDef(currentDef);

                gameSystemArchetypes.Add(working);
            }
        }

        /// <summary>
        /// Fills two registries from the same objects: the flat generationArchetypes list, used by
        /// name searches, and a per-type dictionary keyed by each object's exact runtime type, used
        /// by the generic read and enumerate methods. In the dictionary, a later definition with
        /// the same name and type replaces the earlier one, while the list keeps both. The
        /// encounter index is built last because it reads the finished list.
        /// </summary>
        public void BuildGeneratorDataFromLoadedEntityDefs()
        {
            //Generating the dictionary for c# purposes, holds the dictionary of archetypes of the type T asked for 
            dictGenerationArchetypes = new Dictionary<Type, Dictionary<string, dmGeneratorData>>();
            
            string key = null;
            string value = null;
            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                dmGeneratorData working = null;
                currentDef.ResetCounter();
                while (currentDef.GetKeyAndValue(ref key, ref value) && working == null)
                {
                    if (key == "class")
                    {
                        working = (dmGeneratorData)Activator.CreateInstance(null, "DungeonMans." + value).Unwrap();
                        working.ArchetypeName = currentDef.entityName;
                    }
                    currentDef.Advance();
                }

                if (working == null)
                {
                    throw new FileLoadException("No class defined for def " + currentDef.entityName);
                }

                working.BuildFromEntityDef(currentDef);

                Dictionary<string, dmGeneratorData> dictList;
                // Objects are filed under GetType(), not any base class, so a subclass instance is
                // only reachable when that exact subclass is requested.
                if(!dictGenerationArchetypes.TryGetValue( working.GetType(),out dictList ) )
                {
                    dictList = new Dictionary<string, dmGeneratorData>();
                    dictGenerationArchetypes[working.GetType()] = dictList;
                }

                dictList[working.ArchetypeName] = working;
                generationArchetypes.Add(working);
            }
            BuildEncounterCollectionInGazeteer();
        }

        /// <summary>
        /// Groups encounter archetype names by their difficulty, which is used directly as an index
        /// into the gazetteer's array. Each difficulty must therefore fall within that array's
        /// bounds. Names containing "traproom" are left out. Slots are created on first use, and
        /// names are appended without de-duplication.
        /// </summary>
        public void BuildEncounterCollectionInGazeteer()
        {
            foreach (dmGeneratorData gd in generationArchetypes)
            {
                if (gd is dmEncounterData)
                {
                    dmEncounterData eD = (dmEncounterData)gd;
                    if (!eD.ArchetypeName.Contains("traproom"))
                    {
                        int iDifficulty = eD.iDifficulty;
                        if (dmGazetteer.encounterListByDifficulty[iDifficulty] == null)
                        {
                            dmGazetteer.encounterListByDifficulty[iDifficulty] = new List<string>();
                        }

                        dmGazetteer.encounterListByDifficulty[iDifficulty].Add(eD.ArchetypeName);
                    }
                }
            }
        }

        /// <summary>
        /// Like the item builder, except for how the class name is cased and how the result is
        /// stored. Results are kept in a dictionary by archetype name, so a later definition with
        /// the same name replaces the earlier one.
        /// </summary>
        public void BuildActorFromLoadedEntityDefs()
        {
            string key = null;
            string value = null;
            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                dmActor working = null;
                currentDef.ResetCounter();
                while (currentDef.GetKeyAndValue(ref key, ref value) && working == null)
                {
                    if (key == "class")
                    {
                        // Upper-cases the third character of the class value so that, for example,
                        // "dmfoo" becomes "dmFoo" before the type lookup. A value shorter than
                        // three characters throws here.
                        value = (value.Substring(0, 2) + char.ToUpperInvariant(value[2]) + value.Substring(3, value.Length - 3));
                        working = (dmActor)Activator.CreateInstance(null, "DungeonMans." + value).Unwrap();
                        working.ArchetypeName = currentDef.entityName;
                    }
                    currentDef.Advance();
                }

                if (working == null)
                {
                    throw new FileLoadException("No class defined for def " + currentDef.entityName);
                }

                working.BuildFromEntityDef(currentDef);
                actorArchetypes[working.ArchetypeName] = working;
            }
        }

        /// <summary>
        /// Only the lower-cased class value "dmstatuseffect" is recognised, so every status effect
        /// is a plain dmStatusEffect built from its own definition.
        /// </summary>
        public void BuildStatusEffectsFromLoadedEntityDefs()
        {
            string key = null;
            string value = null;
            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                dmStatusEffect working = null;
                currentDef.ResetCounter();
                while (currentDef.GetKeyAndValue(ref key, ref value) && working == null)
                {
                    if (key == "class")
                    {
                        value = value.ToLowerInvariant();
                        if (value == "dmstatuseffect")
                        {
                            working = new dmStatusEffect();
                        }
                        working.ArchetypeName = currentDef.entityName;
                    }
                    currentDef.Advance();
                }

                if (working == null)
                {
                    throw new FileLoadException("No class defined for def " + currentDef.entityName);
                }

                working.BuildFromEntityDef(currentDef);
                statusEffectArchetypes.Add(working);
            }
        }

        /// <summary>
        /// Set bonuses have no class key, so every buffered definition becomes a dmSetBonus. The
        /// cursor is rewound before each one is built.
        /// </summary>
        public void BuildSetBonusesFromLoadedEntityDefs()
        {
            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                dmSetBonus working = new dmSetBonus();

                currentDef.ResetCounter();
                working.BuildFromEntityDef(currentDef);
                setBonusArchetypes.Add(working);
            }
        }

        /// <summary>
        /// Recognises two lower-cased class values, for whole particle effects and for emitters.
        /// Both are kept in the same particleEffectArchetypes list.
        /// </summary>
        public void BuildParticleEffectsFromLoadedEntityDefs()
        {
            string key = null;
            string value = null;
            foreach (dvDefInfo currentDef in entityDefs.Values)
            {
                dmObject working = null;
                currentDef.ResetCounter();
                while (currentDef.GetKeyAndValue(ref key, ref value) && working == null)
                {
                    if (key == "class")
                    {
                        value = value.ToLowerInvariant();
                        switch( value )
                        {
                            case "dmparticleeffect":
                                working = new dmParticleEffect();
                                break;
                            case "dmemitter":
                                working = new dmEmitter();
                                break;
                        }
                        working.ArchetypeName = currentDef.entityName;
                    }
                    currentDef.Advance();
                }

                if (working == null)
                {
                    throw new FileLoadException("No class defined for def " + currentDef.entityName);
                }

                working.BuildFromEntityDef(currentDef);
                particleEffectArchetypes.Add(working);
            }
        }

        /// <summary>
        /// Rebuilds allHeroSpriteData with one dmHeroData for every buffered definition, whether it
        /// came from Content or from the mod skin folder. usableHeroSpriteData is reset to an empty
        /// list here and filled by no code in this method. The method always returns true.
        /// </summary>
        public bool BuildHeroDataFromLoadedEntityDefs()
        {
            Dictionary<string, dvDefInfo>.ValueCollection defs = entityDefs.Values;
            allHeroSpriteData  = new List<dmHeroData>();
            usableHeroSpriteData = new List<dmHeroData>();
            foreach (dvDefInfo currentDef in defs)
            {
                dmHeroData hsData = new dmHeroData();

                hsData.BuildFromEntityDef(currentDef);
                allHeroSpriteData.Add(hsData);
            }
            return true;
        }

        /// <summary>
        /// Linear search for the first set bonus tied to the given item set, or null when there is
        /// none.
        /// </summary>
        public dmSetBonus GetSetBonusFromEnum(eItemSet e)
        {
            foreach (dmSetBonus sb in setBonusArchetypes)
            {
                if (sb.mySet == e)
                {
                    return sb;
                }
            }
            return null;
        }

        public bool CheckExistsGenerationData(string _archetype)
        {
            return generationArchetypes.Any(gd => gd.ArchetypeName == _archetype);
        }

        /// <summary>
        /// Checks an encounter table by sampling rather than by listing it exhaustively. Each of
        /// the table's entries 1 to 20 names a sub-table, each sub-table is rolled 1000 times, and
        /// every result is checked for a missing encounter or a missing monster. Each distinct
        /// error is logged once. Entries that are rarely rolled can still slip through.
        /// </summary>
        public void Debug_CheckEncounterTable(string strTableName)
        {
            List<string> lMissingStuffs = new List<string>();
            string strError;
            for (int i = 1; i <= 20; ++i)
            {
                string strEncTable = dmUtilities.GetTableEntry(strTableName, i);
                for( int j = 0; j < 1000; ++j )
                { 
                    string strEncounter = dmUtilities.RollOnTable( strEncTable );
                    dmEncounterData data = (dmEncounterData)Debug_GetGenerationDataArchetype(strEncounter);
                    if( data == null )
                    {
                        strError = "^1Missing encounter " + strEncounter + " on table " + strEncTable + "!^7";

                        if( !lMissingStuffs.Contains(strError) )
                        {
                            AddStringToLog( strError );
                            lMissingStuffs.Add(strError);
                        }
                    }
                    else
                    { 
                        foreach( dmEncounterElement el in data.encounterElements )
                        {
                            if( GetActorArchetype( el.monster ) == null )
                            {
                                strError = "^1Missing monster " + el.monster + " in encounter " + strEncounter + " on table " + strEncTable + "!^7";

                                if ( !lMissingStuffs.Contains(strError) )
                                {
                                    AddStringToLog( strError );
                                    lMissingStuffs.Add(strError);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same copy logic as GetNewGenerationDataArchetype but silent when the name is missing,
        /// which suits the checker's own logging.
        /// </summary>
        public dmGeneratorData Debug_GetGenerationDataArchetype( string _archetype )
        {
            dmGeneratorData stored = generationArchetypes.Find(gd => gd.ArchetypeName == _archetype);

            if (stored == null)
            {
                return null;
            }
            dmGeneratorData gd = (dmGeneratorData)Activator.CreateInstance(stored.GetType());
            gd.ArchetypeName = _archetype;
            gd.InitFromArchetype(stored);
            return gd;
        }

        /// <summary>
        /// Returns a new object of the stored prototype's runtime type, copied from it by
        /// InitFromArchetype, so callers may modify it freely. Activator.CreateInstance(Type) needs
        /// a public parameterless constructor on that type. A missing name logs an error and
        /// returns null.
        /// </summary>
        public dmGeneratorData GetNewGenerationDataArchetype(string _archetype)
        {
            dmGeneratorData stored = generationArchetypes.Find(gd => gd.ArchetypeName == _archetype);

            if ( stored == null )
            {
                dmUtilities.LogError( "Tried to GetGenerationDataArchetype '" + _archetype + "', and that doesn't exist.", false );
                return null;
            }            
            dmGeneratorData gd = (dmGeneratorData)Activator.CreateInstance(stored.GetType());
            gd.ArchetypeName = _archetype;
            gd.InitFromArchetype(stored);
            return gd;
        }

        /// <summary>
        /// Returns the shared prototype, not a copy. The lookup is by exact type, so asking for a
        /// base class finds nothing even when subclasses are registered. Both an unknown type and
        /// an unknown name give null.
        /// </summary>
        public T ReadUniqueGenerationDataArchetype<T>( string archetypeName ) where T : dmGeneratorData
        {
            Dictionary<string, dmGeneratorData> dictList;
            if (!dictGenerationArchetypes.TryGetValue( typeof(T),out dictList ) )
            {
                return null;
            }
            dmGeneratorData data;
            if (!dictList.TryGetValue(archetypeName,out data ) )
            {
                return null;
            }
            return data as T;

        }

        /// <summary>
        /// A lazy iterator over the per-type dictionary, again by exact type. It yields the stored
        /// prototypes themselves. Adding archetypes while an enumeration is in progress makes the
        /// dictionary enumerator throw.
        /// </summary>
        public IEnumerable<T> EnumerateAllGeneratorData<T>() where T : dmGeneratorData
        {
            Dictionary<string, dmGeneratorData> dictList;
            if (!dictGenerationArchetypes.TryGetValue(typeof(T), out dictList))
            {
                yield break ;
            }

            foreach( var kvp in dictList )
            {
                yield return kvp.Value as T;
            }

        }

        /// <summary>
        /// Returns the stored prototype itself, not a copy, so changes made by the caller alter the
        /// archetype for everyone. SetTooltip depends on this method.
        /// </summary>
        public dmGeneratorData ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(string strArc)
        {
            dmGeneratorData stored = generationArchetypes.Find(gd => gd.ArchetypeName == strArc);
            if (stored == null)
            {
                return null;
            }
            return stored;
        }

        public bool CheckExistsGameSystemData(string _archetype)
        {
            return gameSystemArchetypes.Any(gd => gd.ArchetypeName == _archetype);
        }

        /// <summary>
        /// Copying variant: makes a new object of the stored runtime type and fills it with
        /// InitFromArchetype. It returns null for an unknown name.
        /// </summary>
        public dmObject GetGameSystemDataArchetype(string _archetype)
        {
            dmObject stored = gameSystemArchetypes.Find(gd => gd.ArchetypeName == _archetype);
            if (stored == null)
            {
                return null;
            }
            dmObject ud = (dmObject)Activator.CreateInstance(stored.GetType());
            ud.ArchetypeName = _archetype;
            ud.InitFromArchetype(stored);
            return ud;
        }

        /// <summary>
        /// Non-copying generic variant: returns the shared prototype, or null when the name is
        /// unknown or the object is not a T.
        /// </summary>
        public T GetGameSystemDataArchetype<T>(string archetypeName) where T : dmObject
        {
            return gameSystemArchetypes.Find(g => g.ArchetypeName == archetypeName) as T;
        }

        /// <summary>
        /// Unlike EnumerateAllGeneratorData, this filters with an "as" cast, so subclasses of T are
        /// included.
        /// </summary>
        public IEnumerable<T> EnumerateAllActorArchetypes<T>() where T : dmActor
        {
            foreach( var kvp in actorArchetypes )
            {
                var na = kvp.Value as T;
                if (na != null)
                {
                    yield return na;
                }
            }
        }

        /// <summary>
        /// Returns the shared prototype, or null for an unknown name. A null name makes the
        /// dictionary throw ArgumentNullException.
        /// </summary>
        public dmActor GetActorArchetype(string _archetype)
        {
            dmActor stored;
            actorArchetypes.TryGetValue(_archetype,out stored);
            return stored;
        }

        /// <summary>
        /// Get-or-create by handle. The list is created lazily, the first call for a handle adds a
        /// new ray, and later calls with the same handle return that same instance.
        /// </summary>
        public dmRay GetRay( string strRayHandle)
        {
            if (allRays == null)
            {
                allRays = new List<dmRay>();
            }

            dmRay newRay;
            foreach (dmRay r in allRays)
            {
                if (r.strRayHandle == strRayHandle)
                {
                    return r;
                }
            }
            newRay = (dmRay)Activator.CreateInstance(typeof(dmRay));
            newRay.strRayHandle = strRayHandle;
            allRays.Add(newRay);
            return newRay;
        }

        /// <summary>
        /// Default overloads: an id of -1 asks for the next global actor id, and a null template
        /// means the registry is used.
        /// </summary>
        public dmActor SpawnActorFromArchetype(string _archetype)
        {
            return SpawnActorFromArchetype(_archetype, -1, null);
        }

        public dmActor SpawnActorFromArchetype(string _archetype, int m_id)
        {
            return SpawnActorFromArchetype(_archetype, m_id, null);
        }

        /// <summary>
        /// With no template, the prototype is looked up by name, and an unknown name returns null
        /// before anything is registered. With a template, the copy is made from that object
        /// instead, and the name is only stamped onto the result.
        /// </summary>
        public dmActor SpawnActorFromArchetype(string _archetype, int m_id, dmActor existingArch)
        {
            dmActor ud = null;
            if (existingArch == null)
            {
                dmActor stored = GetActorArchetype(_archetype);
                if (stored != null)
                {
                    ud = (dmActor)Activator.CreateInstance(stored.GetType());
                }

                if (ud == null)
                {
                    return ud;
                }
               
                ud.InitFromArchetype(stored);
            }
            else
            {
                ud = (dmActor)Activator.CreateInstance(existingArch.GetType());
                ud.InitFromArchetype(existingArch);
            }

            ud.ArchetypeName = _archetype;
            if (!String.IsNullOrEmpty(ud.spriteName))
            {
                ud.AssignSprite( theRenderer.GetSpriteByName(ud.spriteName) );
            }

            // Outside an update, the actor goes into allActors and allObjects, and also into
            // allUpdateActors when it is a dmUpdateActor. During an update, it is queued in the
            // two after-update lists, with no separate queue for update actors.
            if (!bDuringUpdate)
            {
                allActors.Add(ud);
                allObjects.Add(ud);

                if( ud is dmUpdateActor )
                {
                    allUpdateActors.Add((dmUpdateActor)ud);
                }
            }
            else
            {
                actorsToAddAfterUpdate.Add(ud);
                objectsToAddAfterUpdate.Add(ud);
            }
            
            // An explicit id is kept and pushes the global counter past it. For example, with the
            // counter at 10, id 15 moves it to 16, while id 5 leaves it at 10. This keeps later
            // automatic ids from colliding with restored ones.
            if (m_id == -1)
            {
                ud.m_id = dmGazetteer.iGlobalNextActorID;
                dmGazetteer.iGlobalNextActorID++;
            }
            else
            {
                ud.m_id = m_id;

                if (m_id >= dmGazetteer.iGlobalNextActorID)
                {
                    dmGazetteer.iGlobalNextActorID = m_id + 1;
                }
            }

            // Cleanup runs after the id is assigned and before the genocide check, polymorphic
            // registration and load script, so those steps see a finished actor.
            ud.PostCreateCleanup();

            // When a genocide name is active on dungeonMans and ShouldGenocide matches this actor,
            // its health is forced to a fixed negative value right after creation.
            if (dungeonMans != null && !string.IsNullOrEmpty(dungeonMans.strGenocide) )
            {
                if(dmUtilities.ShouldGenocide( ud, dungeonMans.strGenocide ))
                {
                    ud.health = -666;
                }
            }

            // Polymorphic actors are registered with the current level and get a random number
            // only while a level exists. Actors spawned with no level skip both steps.
            if (ud.polymorphicSprite_bIsPolymorphic)
            {
                if (theCurrentLevel != null)
                {
                    theCurrentLevel.AddPolymorphicActorArcToUpdate(_archetype);
                    ud.polymorhpicSprite_randomNumber = dmUtilities.RandomInt();
                }
            }

            // The add-to-world script is skipped while bGameNotLoadedYet is set. Otherwise it is
            // found by name through reflection and invoked as a static method with the actor as
            // its only argument. GetMethod(string) only finds public methods and returns null for
            // an unknown name, so the stored name must match such a method exactly.
            if (!bGameNotLoadedYet && !string.IsNullOrEmpty(ud.script_runOnAddToWorld))
            {
                MethodInfo info = typeof(dmActorLoadUnloadScripts).GetMethod(ud.script_runOnAddToWorld);
                object[] paramaters = new object[1];
                paramaters[0] = ud;
                info.Invoke(null, paramaters);
            }

            return ud;
        }

        /// <summary>
        /// Linear search that returns the prototype's display name, or null for an unknown
        /// archetype.
        /// </summary>
        public string GetItemNameFromArchetype(string _archetype)
        {
            int i = 0;
            for (i = 0; i < itemArchetypes.Count; i++)
            {
                if (itemArchetypes[i].ArchetypeName == _archetype)
                {
                    return itemArchetypes[i].GetName();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared item prototype, not a copy, or null.
        /// </summary>
        public dmItem GetItemArchetype(string _archetype)
        {
            int i = 0;
            for (i = 0; i < itemArchetypes.Count; i++)
            {
                if (itemArchetypes[i].ArchetypeName == _archetype)
                {
                    return itemArchetypes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an item the same way actors are created, but with its own id counter and without
        /// any actor lists. The loop leaves i at the matching index, which the copy step reuses.
        /// iPowerLevel is only passed on to the creation script, with -1 meaning none was given.
        /// </summary>
        public dmItem SpawnItemFromArchetype(string _archetype, int iPowerLevel = -1 )
        {
            dmItem ud = null;
            int i = 0;
            for (i = 0; i < itemArchetypes.Count; i++)
            {
                if (itemArchetypes[i].ArchetypeName == _archetype)
                {
                    ud = (dmItem)Activator.CreateInstance(itemArchetypes[i].GetType());
                    break;
                }
            }
            if (ud == null)
            {
                return ud;
            }

            ud.ArchetypeName = _archetype;
            ud.InitFromArchetype(itemArchetypes[i]);
            // Unlike actors, the sprite is assigned even when spriteName is empty, and the result
            // of that lookup is passed through as is.
            ud.AssignSprite(theRenderer.GetSpriteByName(ud.spriteName));
            ud.m_id = dmGazetteer.iGlobalNextItemID;
            dmGazetteer.iGlobalNextItemID++;
            // Registration is skipped when either object list does not exist yet, so items created
            // that early get ids but are not tracked in allObjects.
            if( allObjects != null && objectsToAddAfterUpdate != null )
            {
                if( !bDuringUpdate )
                {
                    allObjects.Add(ud);
                }
                else
                {
                    objectsToAddAfterUpdate.Add(ud);
                }
            }

            // The creation script is a public static method on dmItemScripts that takes the item
            // and the power level. Unlike actors, items run this script before PostCreateCleanup,
            // and it is not suppressed while bGameNotLoadedYet is set.
            if(!String.IsNullOrEmpty(ud.script_onItemCreate))
            {
                MethodInfo info = typeof(dmItemScripts).GetMethod(ud.script_onItemCreate);
                Object[] paramaters = new Object[2];
                paramaters[0] = (System.Object)ud;
                paramaters[1] = (System.Object)iPowerLevel;
                info.Invoke(null, paramaters);
            }

            ud.PostCreateCleanup();

            return ud;
        }

        /// <summary>
        /// Returns the shared modifier prototype, or null when the name is missing or belongs to
        /// another game-system type.
        /// </summary>
        public dmMagicModifier GetMagicModifierInfo(string _archetype)
        {
            dmObject stored = gameSystemArchetypes.Find(gd => gd.ArchetypeName == _archetype);
            if (stored == null)
            {
                return null;
            }

            if (!(stored is dmMagicModifier))
            {
                return null;
            }
            return stored as dmMagicModifier;
        }
    }
}
