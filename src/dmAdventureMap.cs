/*
 * Implements an adventure map item that points to a dungeon goal tile in the overworld, plus a
 * seasonal variant. CreateModifierData turns a threat level into a tier and builds a random
 * dungeon modifier unless a specific dungeon is forced. It then registers the modifier with
 * dmGazetteer by ID and picks a goal tile, removing the item from the game if none is found.
 * Later, TryGetModifier looks the modifier up again by ID to set the name and info text. The save
 * and load methods carry the ID, the goal tile and the forced-dungeon fields.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace DungeonMans
{
    public class dmAdventureMap : dmConsumable
    {

        protected dmDungeonModifier myModifier;        // Used to describe some unique features of the dungeon.

        /// <summary>
        /// Key returned by dmGazetteer.AddNewDungeonModifier. It is what gets saved, and
        /// TryGetModifier uses it to find the modifier again when myModifier is null.
        /// </summary>
        protected int iModifierID;

        public LocValue goalLocation;       // Where your adventure awaits!

        public bool bForceSpecificDungeon;
        public string strForcedArc;
        public string strForcedName;
        public int iForcedThreat;

        public dmAdventureMap()
        {
            this.bAlwaysUseSmallFontInItemList = true;
        }

        public override bool IsBulkItem()
        {
            return false;
        }

        public override bool CanBeSortedInItemBucket()
        {
            return false;
        }

        public dmDungeonModifier GetModifier()
        {
            return myModifier;
        }

        public override void ScaleItem(int iScaleLevel)
        {
            CreateModifierData(iScaleLevel);
        }

        public void ForceSpecificDungeon(string strDunArc, string strDunName, int iThreat)
        {
            // Forcing a dungeon skips the random modifier, so myModifier stays null and nothing is
            // registered in the gazetteer. The tier and rank of 3 set here are replaced by the
            // tier CreateModifierData derives from iThreat. With no name given, one is rolled from
            // the archetype's naming table.
            bForceSpecificDungeon = true;
            itemRank = 3;
            itemTier = 3;
            if (String.IsNullOrEmpty(strDunName))
                strDunName = dmUtilities.RollOnTable((((dmDungeonData)dmUtilities.theGame.GetNewGenerationDataArchetype(strDunArc)).strNamingTable), 0);

            SetSpriteFromTier();
            this.Name = "Map To " + strDunName;

            iForcedThreat = iThreat;
            strForcedArc = strDunArc;
            strForcedName = strDunName;

            CreateModifierData(iForcedThreat);
        }

        public virtual void CreateModifierData(int iThreatLevel)
        {
            // Threat is clamped to at least 8 and then mapped to a tier: 8 gives 1, 9 to 12 give
            // 2, 13 to 15 give 3, 16 to 18 give 4, and above 18 gives 5. For example, threat 14
            // yields tier 3, and rank is set to the same value.
            if (iThreatLevel < 8)
                iThreatLevel = 8;

            iForcedThreat = iThreatLevel;

            if (iThreatLevel > 18)
                itemTier = 5;
            else if (iThreatLevel > 15)
                itemTier = 4;
            else if (iThreatLevel > 12)
                itemTier = 3;
            else if (iThreatLevel > 8)
                itemTier = 2;
            else
                itemTier = 1;

            itemRank = itemTier;

            SetSpriteFromTier();

            if (!bForceSpecificDungeon)
            {
                myModifier = new dmDungeonModifier();
                myModifier.BuildModifierAtRandom(iThreatLevel);

                this.Name = "Map to " + myModifier.strDungeonName;
            }

            if (myModifier != null)
                iModifierID = dmGazetteer.AddNewDungeonModifier(myModifier);

            dmGame theGame = dmUtilities.theGame;

            // A map with no goal tile found is removed from the game instead of being kept.
            if (!GenerateGoalLocation())
                RemoveMeFromGame(theGame);
        }

        /// <summary>
        /// The tier picks the map size from iSizes, from 45 tiles at tier 1 to 79 at tier 5.
        /// Coordinates are rerolled while they fall inside the square from 0 to size minus 13, so
        /// at least one of them lies in the last 12 rows or columns; for size 45, X or Y is between
        /// 33 and 44. Random dungeons accept grassland, forest or badlands, and forced ones only
        /// grassland. Returns false if the world is missing or 10000 tries find nothing, leaving
        /// goalLocation unchanged.
        /// </summary>
        private bool GenerateGoalLocation()
        {
            dmGame theGame = dmUtilities.theGame;

            if (theGame.theWorld == null)
                return false;

            int[] iSizes = new int[] { 45, 50, 58, 69, 79 };

            int iNumTiles = iSizes[itemTier - 1];

            Rectangle borderBounds = new Rectangle(0, 0, iNumTiles - 12, iNumTiles - 12);

            int iTries = 10000;
            bool bValidLocationFound = false;

            while (iTries > 0 && !bValidLocationFound)
            {
                iTries--;

                LocValue thisLocation = new LocValue(dmUtilities.RandomInt() % iNumTiles, dmUtilities.RandomInt() % iNumTiles);

                while (borderBounds.Contains(thisLocation.X, thisLocation.Y))
                    thisLocation = new LocValue(dmUtilities.RandomInt() % iNumTiles, dmUtilities.RandomInt() % iNumTiles);

                WorldTile wt = theGame.theWorld.GetTile(thisLocation);

                if (!bForceSpecificDungeon || wt.iTerrain == TerrainType.TT_GRASSLAND)
                {
                    if ((wt.iTerrain == TerrainType.TT_GRASSLAND || wt.iTerrain == TerrainType.TT_FOREST || wt.iTerrain == TerrainType.TT_BADLANDS))
                    {
                        goalLocation = thisLocation;
                        bValidLocationFound = true;
                    }
                }
            }

            return bValidLocationFound;
        }

        public override void OnNewOverworld()
        {
            // Picks a fresh goal tile on the new overworld, keeping the old tile if none is found.
            GenerateGoalLocation();
        }

        protected virtual void SetSpriteFromTier()
        {
            // The tier is clamped to 1 through 5 to choose sprite suffix _01 to _05.
            int iSprite = (int)(MathHelper.Clamp((float)GetItemTier(), 1, 5));

            spriteName = "adventuremap_scroll_sprite_0" + iSprite.ToString();

            this.AssignSprite(spriteName);
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = @"^oAdventure Map^7";

            strData = @"Use this item in The Overworld to discover a long lost location of adventure and danger!";

            return 0;
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] infoStrings, int idx)
        {
            // Fills info lines starting at idx and returns the next free index. A forced map shows
            // a single hint line, and other maps show the modifier's lines.
            if (this.bForceSpecificDungeon)
            {
                infoStrings[idx++] = @"Keep looking, when you're close enough you'll find it!";
                return idx;
            }
            TryGetModifier();

            if (this.myModifier == null)
            {
                infoStrings[idx++] = @"This item is broken!";
                return idx;
            }
            for (int a = 0; a < myModifier.listOfMapInformationToDisplay.Count; a++)
            {
                infoStrings[idx++] = myModifier.listOfMapInformationToDisplay[a];
            }

            return idx;
        }

        /// <summary>
        /// Resolves the dungeon modifier lazily and sets the display name. If the gazetteer has no
        /// modifier for the saved ID and a game with a hero is loaded, ScaleItem rebuilds one at
        /// the hero's level, which also registers a new ID and rolls a new goal tile.
        /// </summary>
        void TryGetModifier()
        {
            if (this.bForceSpecificDungeon)
            {
                this.Name = "Map to " + strForcedName;
                return;
            }

            dmGame theGame = dmUtilities.theGame;

            if (myModifier == null)
            {
                myModifier = dmGazetteer.GetDungeonModifier(iModifierID);

                if (myModifier == null &&
                    !theGame.bGameNotLoadedYet &&
                    theGame.dungeonMans != null)
                    this.ScaleItem(theGame.dungeonMans.iLevel);
            }

            if (myModifier == null)
            {
                this.Name = "Map to A Forgotten Dungeon";
                return;
            }

            this.Name = "Map to " + myModifier.strDungeonName;
        }

        public override string GetName()
        {
            // Refreshes Name from the modifier before the base class reads it.
            TryGetModifier();

            return base.GetName();
        }

        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmAdventureMap");

            writer.WriteElementString("modid", iModifierID.ToString());

            writer.WriteElementString("goal_x", this.goalLocation.X.ToString());
            writer.WriteElementString("goal_y", this.goalLocation.Y.ToString());
			
			// Forced fields are written only for forced maps. On load, finding any one of them is
			// what marks the map as forced again.
			if (bForceSpecificDungeon)
			{
				writer.WriteElementString("forcedname", strForcedName);
				writer.WriteElementString("forcedarc", strForcedArc);
				writer.WriteElementString("forcedthreat", iForcedThreat.ToString());
			}

            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmAdventureMap")
            {
                reader.Read();

                // Loops over child elements until the closing tag. The default case reads and
                // discards unknown elements so the reader keeps moving forward.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "modid":
                            iModifierID = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;

                        case "goal_x":
                            goalLocation.X = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "goal_y":
                            goalLocation.Y = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
						case "forcedname":
							bForceSpecificDungeon = true;
							strForcedName = reader.ReadElementContentAsString();
							break;
						case "forcedarc":
							bForceSpecificDungeon = true;
							strForcedArc = reader.ReadElementContentAsString();
							break;
						case "forcedthreat":
							bForceSpecificDungeon = true;
							iForcedThreat = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
							break;
                        default:
                            reader.ReadElementContentAsString();
                            break;
                    }
                }

                reader.ReadEndElement();
            }

            // This class's element comes before the base class's data, matching the order in which
            // WriteItemToSaveGame writes them.
            base.ReadItemFromSaveGame(reader, theGame);
        }

        public override bool CanStackWith(dmItem otherItem)
        {
            return false;           // You don't want to re-draw those yet, do you?
        }



        public override void PostLoadCleanup(dmGame theGame)
        {
            SetSpriteFromTier();

            base.PostLoadCleanup(theGame);
        }

        public override bool OnPickedUp(dmCreature pickerUpper)
        {
            // Sets the received_starter_map script variable on the hero whenever any adventure map
            // is picked up.
            dmUtilities.theGame.dungeonMans.SetScriptVar_Old("received_starter_map",
                    "true", dmScriptVar.EVarFlags_Action.action_none);

            return base.OnPickedUp(pickerUpper);
        }


        // Halloween.
    }

    public class dmHalloweenAdventureMap : dmAdventureMap
    {
        protected override void SetSpriteFromTier()
        {
            spriteName = "adventuremap_scroll_sprite_halloween";

            this.AssignSprite(spriteName);
        }

        public override void CreateModifierData(int iThreatLevel)
        {
            // Builds a holiday modifier and passes it through the base CreateModifierData with
            // bForceSpecificDungeon set. That way the base keeps this modifier instead of rolling
            // a random one, still registers it with the gazetteer, and restricts the goal to
            // grassland. The flag is then cleared, so name lookups and saving treat the map as an
            // ordinary one whose modifier is found by ID.
            this.iForcedThreat = iThreatLevel;
            this.strForcedArc = "halloween_adventure_map_area";

            myModifier = new dmDungeonModifier();
            myModifier.BuildHalloweenModifier(iThreatLevel);

            this.strForcedName = this.myModifier.strDungeonName;
            this.myModifier.strForcedArchetype = this.strForcedArc;

            this.bForceSpecificDungeon = true;

            base.CreateModifierData(iForcedThreat);

            this.bForceSpecificDungeon = false;

            this.Name = "Spooky Map to " + myModifier.strDungeonName;
        }
    }
}
