using Microsoft.Xna.Framework;
using System.Xml;
namespace DungeonMans
{
    public class dmTreasure : dmUpdateActor
    {
        public dmItem containedItem;
        public dmEmitter mySparkle;
        public bool bAmSparkling = false;
        bool bAmDecaying = false;

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmTreasure");
            writer.WriteElementString("item", containedItem.ArchetypeName);
            containedItem.WriteToSaveGame(writer);        
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTreasure")
            {
                // Steps past the dmTreasure start tag onto the "item" element. The read order must
                // match WriteToSaveGame: archetype name, then the item's own data, then the end
                // tag.
                reader.Read();
                string itemName = reader.ReadElementString();
                if (itemName != "nothing")
                {
                    dmItem newItem = theGame.SpawnItemFromArchetype(itemName, -1);
                    newItem.ReadFromSaveGame(reader, theGame);
                    //it's lazy that I assign an item like this...
                    AssignItem(newItem, new LocValue(-1, -1));
                }
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public void AssignItem(dmItem assignMe, LocValue loc)
        {
            dmGame myGame = dmUtilities.theGame;

            // Logs and reports a null item, then substitutes a fallback item so containedItem is
            // never null after this call.
            if (assignMe == null)
            {
                string strErrorMessage = "Error! A null item was passed into AssignItem";
                myGame.AddStringToLog("^1" + strErrorMessage + "^7", null, false);
                dmRecordBook.SendErrorMessageHome(strErrorMessage);
                assignMe = myGame.SpawnItemFromArchetype("academyitem_proof_of_stremf", -1);
            }

            containedItem = assignMe;
            this.sprite = assignMe.sprite;
            this.spriteName = assignMe.spriteName;
            this.spriteXVariance = assignMe.spriteXVariance;
            sprite.drawSort = 0.7f;

            //during the loading process, levels might not yet been initialized so we have to make sure we cna actually
            //lookup information about the levels before doing so.
            if (myGame.theCurrentLevel == null){ return; }

            WorldTile myTile = myGame.theCurrentLevel.GetTile(loc);
            // A sparkle and sound are only spawned when the hero can currently see an explored
            // tile.
            if (myTile == null || myTile.bExplored == false || myTile.bHasHeroLOS == false){ return; }

            if(containedItem is dmTurnIn)
            {
                mySparkle = myGame.SpawnEmitterFromArchetype("emitter_loot_static_academy");
                dmAudio.PlayUIFX("magic_loot_drop");
            }
            else if (containedItem.bIsMagic)
            {
                mySparkle = myGame.SpawnEmitterFromArchetype("emitter_loot_static_magic");
                dmAudio.PlayUIFX("magic_loot_drop");
            }

            StartSparkling();
        }

        void StartSparkling()
        {
            // bAmSparkling keeps the emitter from being repositioned again once started.
            if (mySparkle != null && bAmSparkling == false)
            {
                mySparkle.Location = this.Location;
                Vector2 raiseCenter = (Vector2)Location;
                // Raises the sparkle a quarter tile above the pile's location.
                raiseCenter.Y += 0.25f;
                mySparkle.SetExactLocation(raiseCenter);
                mySparkle.endLocation = raiseCenter;        //If the treasure moved (like an invincibility potion dropped by an orc), we need to update this
                bAmSparkling = true;
            }
        }

        //Returns true if you keep going after picking something up, false for a gauntlet picking up keys and placing them in the gauntlet.
        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            if(containedItem == null)
            {
                RemoveMeFromGame(theGame);
                return true;
            }

            // At 0 or less the loop never runs, nothing is picked up and the pile stays.
            int numTimesToPickUp = containedItem.GetQuantityOnPickup();
            int pickupsSoFar = 0;
            bool bActuallyPickedSomethingUp = false;
            while(pickupsSoFar < numTimesToPickUp)
            {
                // Only the first pickup offers the full quantity and the rest offer 0. With
                // GetQuantityOnPickup() of 3, the calls offer 3, 0 and 0, and the last two use
                // freshly spawned items of the same archetype.
                int pickupQuantityOffering = (pickupsSoFar == 0) ? numTimesToPickUp : 0;
                bActuallyPickedSomethingUp = stander.TryPickupItem(containedItem, pickupQuantityOffering) || bActuallyPickedSomethingUp;
                pickupsSoFar++;
                if(pickupsSoFar < numTimesToPickUp)
                {
                    containedItem = theGame.SpawnItemFromArchetype(containedItem.ArchetypeName, -1);
                }
            }

            // The pile is removed only if at least one pickup succeeded. Otherwise it stays with
            // the last item offered.
            if (bActuallyPickedSomethingUp)
            {
                // Cleared before removal so that RemoveMeFromGame does not also remove the item
                // the stander now holds, and so a decaying pile that was picked up never explodes.
                containedItem = null;
                RemoveMeFromGame(theGame);
            }

            return true;
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            if(theGame.theCurrentLevel != null)
            {
                WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);
                if (myTile != null && myTile.bExplored == true && myTile.bHasHeroLOS == true)
                {
                    if (mySparkle != null && bAmSparkling == false) { StartSparkling(); }

                    int vanishValue = dmPay2Lose.GetModifier(EPay2LoseModifiers.treasure_vanish);
                    // The vanish timer is armed once, the first time the hero sees the tile. A
                    // modifier value of -1 or lower leaves it off.
                    if (!bAmDecaying && vanishValue > -1)
                    {
                        iSelfDecayTimer = vanishValue;
                        bAmDecaying = true;
                    }
                }
            }
        }
        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            if (mySparkle != null)
            {
                // Re-anchors the sparkle to the location restored from the save.
                mySparkle.Location = this.Location;
                Vector2 raiseCenter = (Vector2)Location;
                raiseCenter.Y += 0.25f;
                mySparkle.SetExactLocation(raiseCenter);
                mySparkle.endLocation = raiseCenter;        //If the treasure moved (like an invincibility potion dropped by an orc), we need to update this
            }
            if(containedItem != null)
            {
                containedItem.PostLoadCleanup(theGame);
            }
        }


        public override void RemoveMeFromGame(dmGame theGame)
        {
            //Always remove the sparkle if that exists, even if you're coming from a save game load.
            if(mySparkle != null)
            {
                mySparkle.bCleanOnEnd = true;
                mySparkle.RemoveMeFromGame(theGame);
                mySparkle = null;
            }
            //Since we directly remove our containedItem from theGame.actors, we have to make sure we get rid of any savegame "backups"
            //that might be locked away somewhere and still have a reference to them in order to avoid loading them again.
            if (containedItem != null)
            {
                containedItem.RemoveMeFromGame(theGame);
                // This only happens while the pile still holds its item, so it fires on vanishing
                // and not after a pickup.
                if (bAmDecaying){
                    if (dmPay2Lose.GetModifier(EPay2LoseModifiers.treasure_explode_on_vanish) > 0)
                    {
                        dmUtilities.ItemExplodeOnRemoval(this.Location);
                    }
                }
            }
            base.RemoveMeFromGame(theGame);
        }

        public override void GetNameAndDescription(ref string strName, ref string strDescription, bool bUseStringColoring = true)
        {
            // Requires containedItem to be non-null.
            containedItem.GetNameAndDescription(ref strName, ref strDescription, bUseStringColoring);
        }

        
    }
}
