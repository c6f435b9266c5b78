using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    // An image representing an item on display on a dustracks record in the overworld.
    public class RecordOfDroppedRenownItem
    {
        // The location where the player dropped the item.
        public int droppedLocationID;

        // The renown item they dropped.
        public dmItem droppedItem;

        // The player's name at the time they dropeed it. This matters because they can choose the player name
        // at the start and change it in the party menu.
        public string nameOfHeroWhoDroppedIt;

        // Write this data to a save game.
        public void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // The element name is what ReadFromSaveGame checks before reading anything, so both
            // must change together.
            writer.WriteStartElement("RecordOfDroppedRenownItem");
            writer.WriteElementString("location", droppedLocationID.ToString());
            writer.WriteElementString("dropper_name", nameOfHeroWhoDroppedIt);

            // We save this item whole. 
            if (droppedItem != null)
            {
                // The archetype is written before the item body because the reader needs it to
                // spawn the item before the item can read its own fields.
                writer.WriteElementString("item_archetype", droppedItem.ArchetypeName);
                droppedItem.WriteToSaveGame(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Does nothing unless the reader sits on a RecordOfDroppedRenownItem element. Child
        /// elements may come in any order and unknown ones are skipped.
        /// </summary>
        public void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "RecordOfDroppedRenownItem"))
            {
                reader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string queryName = reader.Name;
                    switch (queryName)
                    {
                        case "location":
                            droppedLocationID = reader.ReadElementContentAsInt();
                            break;
                        case "dropper_name":
                            nameOfHeroWhoDroppedIt = reader.ReadElementContentAsString();
                            break;
                        // This case also consumes the item's own XML right after the archetype
                        // element, so the writer's order must hold.
                        case "item_archetype":
                            string itemArchName = reader.ReadElementContentAsString();
                            droppedItem = theGame.SpawnItemFromArchetype(itemArchName, -1);
                            droppedItem.ReadFromSaveGame(reader, theGame);
                            // Runs as soon as the item has read its own fields, not after the
                            // whole save has loaded.
                            droppedItem.PostLoadCleanup(theGame);
                            break;

                        // Unknown elements are read and thrown away so that older or newer saves
                        // still load.
                        default:
                            reader.ReadElementContentAsString();
                            break;
                    }
                }

                // Consumes the closing tag, leaving the reader on whatever follows this record.
                reader.ReadEndElement();
            }
        }
    }

    // Location data is mostly the same for all locations. Create based on LocValues.
    [System.Diagnostics.DebuggerDisplay("{strLocationName}:{id}:{location}")]
    public class GazetteerLocationEntry
    {
        // This is the user-facing name that should be displayed in the Gazetteer Menu.
        public string strLocationName;

        // Where this is located in the overworld.
        public LocValue location;

        // Whether the character has visited this area before! For the Gazetteer.
        public bool bVisitedByHero;

        // This is how characters recall seeing this town.
        public LocationStatus status;

        // Used to store sorting orders and then later obliterate them, mostly in OverworldMapState.
        public int iTempSortingValue;

        // used for monster group creation, would be better to put them on the menus
        public int iThreatLevel;

        // Whether this loation has never been in this game. For story quests.
        public bool bNeedsToBeAddedToOverworld;

        // A way to delete the location. Ideally this is an event. Because lazy.
        public bool bNeedsToBeRemovedFromGame;

        // A unique identifier to help when debugging things.
        public int id;

        // Map notes that are added by the player.
        public List<string> strMapNotes;

        // Some locations, like all-vendor equipment shops and monster statues, can be added by the player.
        // We want to save those locations through overworld wipes.
        public bool bCreatedByPlayerAndShouldPersistBetweenOverworldWipes;

        // Write this data to a save game.
        public virtual void WriteToSaveGame(EvlatroWriter_XML writer, dmGame theGame)
        {
            // A subclass writes its own element first and then calls this, so a location is saved
            // as two sibling elements.
            writer.WriteStartElement("GazetteerLocationEntry");
            writer.WriteElementString("id", id.ToString());
            // Throws if the name is null, so every entry needs a name before it is saved.
            writer.WriteElementString("strName", strLocationName.ToString());
            // The reader matches "_x" and "_y" in its switch, so the coordinate elements written
            // here must use those names.
            location.WriteToXMLFile(ref writer);
            // Booleans are written in lower case to match the lower-case values the reader parses.
            writer.WriteElementString("bVisited", bVisitedByHero.ToString().ToLowerInvariant());
            writer.WriteElementString("status", status.ToString());
            writer.WriteElementString("needstobeaddedtooverworld",
                bNeedsToBeAddedToOverworld.ToString().ToLowerInvariant());
            writer.WriteElementString("needstoberemoved", bNeedsToBeRemovedFromGame.ToString().ToLowerInvariant());
            writer.WriteElementString("threatlevel", iThreatLevel.ToString());
            writer.WriteElementString("playermade", bCreatedByPlayerAndShouldPersistBetweenOverworldWipes.ToString().ToLowerInvariant());
            
            // A null or empty note list writes nothing; on load the list then stays null rather
            // than empty.
            if (strMapNotes != null && strMapNotes.Count > 0)
            {
                // The count comes first so the reader knows how many note elements follow. The
                // "mn_" names are never checked on read, only their order.
                writer.WriteElementString("permanent_mapnotes", strMapNotes.Count.ToString());
                for (int i = 0; i < strMapNotes.Count; i++)
                {
                    writer.WriteElementString("mn_" + i.ToString(), strMapNotes[i]);
                }
            }
            
            writer.WriteEndElement();
            
        }

        // We assume here that we've already made sure we're dealing with the proper type of object.
        public virtual void ReadFromSaveGame(XmlReader reader, dmGame theGame, DungeonmansGazetteerVersions saveVersion)
        {
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "GazetteerLocationEntry"))
            {
                reader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    // Names are lowered before the switch, so matching ignores case, but only for
                    // this class's own elements.
                    string queryName = reader.Name.ToLowerInvariant();
                    switch (queryName)
                    {
                        case "id":
                            id = reader.ReadElementContentAsInt();
                            break;
                        case "_x":
                            location.X = reader.ReadElementContentAsInt();
                            break;
                        case "_y":
                            location.Y = reader.ReadElementContentAsInt();
                            break;
                        case "strname":
                            strLocationName = reader.ReadElementContentAsString();
                            break;
                        case "bvisited":
                            string strIsVisited = reader.ReadElementContentAsString();
                            bVisitedByHero = dmUtilities.ParseBoolean(strIsVisited);
                            break;
                        case "status":
                            string _tempStatus = reader.ReadElementContentAsString();
                            // Throws if the saved text is not a LocationStatus name.
                            status = (LocationStatus)System.Enum.Parse(typeof(LocationStatus), _tempStatus);
                            break;
                        case "needstobeaddedtooverworld":
                            string _strNTA = reader.ReadElementContentAsString();
                            bNeedsToBeAddedToOverworld = dmUtilities.ParseBoolean(_strNTA);
                            break;
                        case "needstoberemoved":
                            string _strNTR = reader.ReadElementContentAsString();
                            bNeedsToBeRemovedFromGame = dmUtilities.ParseBoolean(_strNTR);
                            break;
                        case "threatlevel":
                            iThreatLevel = reader.ReadElementContentAsInt();
                            break;
                        case "playermade":
                            string _strPlayerMade = reader.ReadElementContentAsString();
                            bCreatedByPlayerAndShouldPersistBetweenOverworldWipes = dmUtilities.ParseBoolean(_strPlayerMade);
                            break;
                        // Reads exactly the stored count of following elements whatever their
                        // names. A count larger than the notes present would consume the next
                        // fields.
                        case "permanent_mapnotes":
                            int notes = reader.ReadElementContentAsInt();
                            strMapNotes = new List<string>();
                            for (int i = 0; i < notes; i++)
                            {
                                strMapNotes.Add(reader.ReadElementContentAsString());
                            }
                            break;

                        default:
                            string _s = reader.ReadElementContentAsString();
                            break;
                    }
                }

                // Leaves the reader after this entry's closing tag.
                reader.ReadEndElement();
            }
        }

        // This is for cleanup that need to happen after loading is complete, usually by virtue of being in a specific order.
        public virtual void PostLoadCleanup(dmGame theGame)
        {
            
        }

        // Add a map note to this entry.
        public virtual void AddMapNote(string strNote)
        {
            // The list is created lazily because it can be null after load or construction.
            if (strMapNotes == null)
            {
                strMapNotes = new List<string>();
            }

            // Notes that are already present are ignored, so the list holds no duplicates.
            if (!strMapNotes.Contains(strNote))
            {
                strMapNotes.Add(strNote);
            }
        }

        // Remove a map note from this entry.
        public virtual void RemoveMapNote(string strNote)
        {
            if (strMapNotes != null)
            {
                // Removes every copy of the note and does nothing if the list is null.
                strMapNotes.RemoveAll(s => s == strNote);
            }
        }

        // Return notes about this location.
        public virtual IList<string> GetMapNotes()
        {
            // Returns null, not an empty list, when no notes have been added. Callers get a
            // read-only view.
            return strMapNotes == null ? null : strMapNotes.AsReadOnly();
        }

        // Return a string describing this location's status.
        public virtual string GetExplorationStatusString()
        {
            // Returns null for any status not listed below. The caret codes look like inline
            // markup; each string ends with "^7".
            string strRet = null;
            switch (status)
            {
                case LocationStatus.undiscovered:
                    strRet = "^1(Undiscovered!)^7";
                    break;
                case LocationStatus.rumored:
                    strRet = "^5(Rumored)^7";
                    break;
                case LocationStatus.unvisited_but_seen:
                    strRet = "^o(New!)^7";
                    break;
                case LocationStatus.cleared:
                    strRet = "^2(Cleared)^7";
                    break;
                case LocationStatus.unavenged:
                    strRet = "^1(Unavenged!)^7";
                    break;
                case LocationStatus.visited:
                    strRet = "^3(In Progress)^7";
                    break;
            }
            return strRet;
        }
    }
}
