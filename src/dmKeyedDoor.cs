/*
 * Turns a door into a keyed one that only the hero can unlock, by spending a key item named by its
 * archetype. Definitions and archetypes supply the key archetype and an optional locked message.
 * While the door is locked, a hero walking into it gets a dialog, and choosing response 1 removes
 * the key, unlocks this door and its locked neighbors, and tries to open it. The key archetype is
 * saved in its own element ahead of the base door data.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmKeyedDoor : dmDoor
    {
        public string strKeyArchetype;
        public string strDoorMessage;

        public override void InitFromArchetype(dmObject _arc)
        {
            dmKeyedDoor arc = (dmKeyedDoor)_arc;

            strKeyArchetype = arc.strKeyArchetype;
            strDoorMessage = arc.strDoorMessage;

            base.InitFromArchetype(_arc);

            // Set after the base init so the archetype's door values cannot undo them. Keyed doors
            // start locked, uncrushable, untossable and blocking their tile, and Unlock clears all
            // four.
            bCanNeverBeTossed = true;
            bCantBeCrushed = true;
            bLocked = true;
            bBlockTileEntry = true;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            // we are unlocked, but we don't remember our key archetype in the save game.  
            // this can happen if someone had an old save game and tries to use dungeonmod quests with current build
            if (!bLocked)
            {
                // Unlock clears the blocking flags that InitFromArchetype set, so a door saved
                // unlocked does not stay impassable after loading.
                Unlock();
            }
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmKeyedDoor");
            // Written before the base element, which is the same order ReadFromSaveGame reads.
            writer.WriteElementString("keyarc", strKeyArchetype);
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmKeyedDoor")
            {
                reader.Read();
                strKeyArchetype = reader.ReadElementContentAsString();
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                switch (key)
                {
                    case "requiredkey":
                        strKeyArchetype = value.ToLower();
                        break;

                    case "lockedmessage":
                        // The message holds dialog text and one response separated by '|';
                        // "Sealed.|Leave" shows "Sealed." with the single response "Leave".
                        strDoorMessage = value;
                        break;
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Once unlocked, it behaves as a plain door.
            if(bLocked == false)
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            // if we get here, we are locked

            if(!bOpen && encroacher is dmHero)
            {
                dmHero asHero = (dmHero)encroacher;

                string keyName = theGame.GetItemNameFromArchetype(strKeyArchetype);
                int numKeys = asHero.GetItemQuantity(strKeyArchetype);

                dmDialogBox dbox = new dmDialogBox();

                dbox.dialogInstigator = this;
                dbox.instigatorSprites.Add(asHero.sprite);

                // There are three dialogs: no keys with a custom message, no keys with the stock
                // text, or keys in hand. Only the last offers response 1.
                if(numKeys == 0 && string.IsNullOrEmpty(strDoorMessage) == false)
                {
                    string[] splitArray = strDoorMessage.Split(new char[]{ '|' } );

                    dbox.strDialogText = splitArray[0];
                    dbox.iNumResponses = 1;
                    dbox.dialogResponses[0] = splitArray[1];
                }
                else if(numKeys == 0)
                {
                    dbox.strDialogText = "This door is super-ultra-mega locked and requires a " + keyName + " to open, of which you have none.";
                    dbox.iNumResponses = 1;
                    dbox.dialogResponses[0] = "You win this time, door. This time.";
                }
                else
                {
                    dbox.strDialogText = "This door is super-ultra-mega locked, but you can open it by using a " + keyName + ", of which you have " + numKeys.ToString();
                    dbox.iNumResponses = 2;
                    dbox.dialogResponses[0] = "Don't open the door.";
                    dbox.dialogResponses[1] = "Consume 1 " + keyName + " and destroy the lock on this door.";
                }

                theGame.SpawnDialog(dbox, 0.0f);
            }

            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// Response 0 goes to the base. Response 1 removes the key, unlocks the door and then
        /// attempts to open it, and that attempt can still roll the door as stuck for the hero.
        /// Other numbers do nothing.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            if(iResponseNum == 0)
            {
                base.ProcessDialogResponse(iResponseNum, theGame, null);
            }
            else if(iResponseNum == 1)
            {
                dmHero asHero = theGame.dungeonMans;

                asHero.RemoveItemFromInventory(strKeyArchetype, true);

                Unlock();

                TryOpenDoor(asHero);
            }
        }
    }
}
