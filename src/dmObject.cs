using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Steamworks;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// This is the base game object, holding identity, grid position, collision flags and save and
    /// load.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Arc:{ArchetypeName}")]
    public class dmObject
    {
        public int m_id;
        public string ArchetypeName;            //The string name of this object's archetype.  This allows inactive objects to be cleaned up safely

        public LocValue Location;				//the position (on the grid) of this object

        public int iTexture;                    //all objects have sprites

        public bool bDrawAsCharacter;			//some objects draw as characters rather than sprites
        public string drawChar;
        public Color characterColor;
        public bool bUseCharacterColorAnyway;

        public bool bFacingRight;               //objects can specify which direction they're facing for sprites that have that option.
        public bool bBlockTileEntry;			//a flag for collision detection
        public bool bBlockSameArchetype;        //to allow some objects to prevent other like-objects from entering their position
        public string Name;
        public bool bRemove;					//will be removed at the next clean-up interval

        public bool bSuspendGameWhileExists;

        public bool bNeedPostLoadCleanup;   

        public dmObject() { bRemove = false; bSuspendGameWhileExists = false; bNeedPostLoadCleanup = false; }

        public virtual  void  AssignSprite(dmSprite _sprite){}
        public virtual  void  AssignSprite(string strSprite)
        {
            dmSprite s = dmUtilities.theGame.theRenderer.GetSpriteByName(strSprite);
            AssignSprite(s);
        }

        /// <summary>
        /// These helpers write nothing for false, zero, or null and empty values, so readers must
        /// treat a missing element as the default.
        /// </summary>
        public virtual void WriteIfNotDefault(bool bValue, string strLabel, EvlatroWriter_XML w)
        {
            if (bValue) { w.WriteElementString(strLabel, "true"); }
        }
        public virtual void WriteIfNotDefault(int iValue, string strLabel, EvlatroWriter_XML w)
        {
            if (iValue != 0) { w.WriteElementString(strLabel, iValue.ToString()); }
        }
        public virtual void WriteIfNotDefault(float fValue, string strLabel, EvlatroWriter_XML w)
        {
            if (fValue != 0f) { w.WriteElementString(strLabel, fValue.ToString()); }
        }
        public virtual void WriteIfNotDefault(string strValue, string strLabel, EvlatroWriter_XML w)
        {
            if (!string.IsNullOrEmpty(strValue)) { w.WriteElementString(strLabel, strValue); }
        }

        public virtual void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmObject");
            // Invalid locations are skipped, so on load Location keeps whatever value it already
            // had.
            if (Location.IsValid()) //no reason to share this if it's invalid or null, and it'll save us space
            {
                writer.WriteElementString("loc", Location.X.ToString() + "," + Location.Y.ToString());
            }
            writer.WriteElementString("name", Name);

            writer.WriteEndElement();
        }

        public virtual void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmObject")
            {
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string strKey = reader.Name.ToLowerInvariant();

                    switch (strKey)
                    {
                        case "name": Name = reader.ReadElementContentAsString(); break;
                        //legacy support- we used to encode position as two separate strings, and now we do it with a single string
                        case "locationx": Location.X = dmUtilities.GetIntValue(reader.ReadElementContentAsString()); break;
                        case "locationy": Location.Y = dmUtilities.GetIntValue(reader.ReadElementContentAsString()); break;
                        // The value must be "x,y"; a missing comma or a bad number throws.
                        case "loc":
                            string[] s = reader.ReadElementContentAsString().Split(',');
                            Location.X = int.Parse(s[0]);
                            Location.Y = int.Parse(s[1]);
                            break;
                        // This uses Read, not ReadElementContent, so an unknown element that has
                        // children may not be skipped cleanly.
                        default: reader.Read(); break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        public virtual void PostCreateCleanup()
        {

        }
        public virtual void PostLoadCleanup(dmGame theGame)
        {

        }

        public virtual void InitFromArchetype(dmObject _arc)
        {
            Name = _arc.Name;
            ArchetypeName = _arc.ArchetypeName;
            bSuspendGameWhileExists = _arc.bSuspendGameWhileExists;
        }

        public virtual bool OnTouchHero(ref dmActor hero, dmGame theGame)
        {
            return true; //do nothing- override this function for objects that do respond to touches
        }

        public virtual void BuildFromEntityDef(dvDefInfo def)
        {
            // A name that is already set, for example from an archetype, wins over the one in the
            // def.
            Name = Name == null ? def.GetKey("name") : Name;
        }

        /// <summary>
        /// Returning true lets the encroacher move in, and returning false blocks it.
        /// </summary>
        public virtual bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            //kludge/special case: we re-push other objects of our "class" around instead of blocking them
            //a concrete example: dmStagePole has two parts: a door and a trigger to open the door.  In order to allow them to position themselves
            //    on neighboring squares, we have to block the tile entry and block same archetype
            //    when someone tries to move into our position, we return true anyway, since we're kinda going to move them there ourselves.  But, we still block tile entry-
            //    that stops them from being able to step on the stage pole at the beginning of the level, and makes both objects in the stage pole treat the other piece as a wall
            //    but, whenever someone encroaches on the pole, we just teleport the object (unblocked) so that they're the same archetype, and save us all the headache of path finding
            if (encroacher.bBlockSameArchetype == false && bBlockSameArchetype == false && encroacher.ArchetypeName == ArchetypeName) { return true; }

            //if the encroacher is a creature, it moves thru us, and we don't block creatures, sure, whatever
            if( encroacher.bMoveThruCreatures && ( this is dmCreature ) ) { return true; }

            //if we block tile entry, the encroachment is blocked
            return !bBlockTileEntry;
        }

        public virtual bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            return false; //we didn't actually move them or do anything
        }

        public virtual void RemoveMeFromGame(dmGame theGame)
        {
            // bRemove is set even when no remove list exists, so the object is flagged but never
            // queued.
            bRemove = true;
            if (theGame.objectsToRemove != null)
            {
                theGame.objectsToRemove.Add(this);
            }
        }

        public virtual void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true)
        {
            strName = Name;
            strDescription = "";
        }
    }
}
