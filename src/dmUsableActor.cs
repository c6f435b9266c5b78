/*
 * Base for map objects that creatures can use; the only use built in here is an inn bed that
 * restores health. Use goes through UsedByActor, which first asks every owning actor for
 * permission, and EncroachedBy calls it, or starts a melee attack when the object is targetable,
 * when a hero bumps into it. Owners are saved as actor IDs and only turned back into actor
 * references in PostLoadCleanup, so bNeedPostLoadCleanup is raised when the data is loaded and
 * cleared once the references are resolved.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmUsableActor : dmUpdateActor
    {
        /// <summary>
        /// Live owner references; after a load they are rebuilt from iOwningActorIDs.
        /// </summary>
        public List<dmActor> actorsWhoOwnMe;
        /// <summary>
        /// Holds the IDs read from a save until PostLoadCleanup resolves them; it stays null when
        /// nothing was loaded.
        /// </summary>
        public List<int> iOwningActorIDs;
        public bool bInnBed;
        public bool bCanBeTargetedByPlayerPowers;

        public dmUsableActor() : base()
        {
            actorsWhoOwnMe = new List<dmActor>();
            bNeedPostLoadCleanup = false;
        }


        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmUsableActor");

            // The count comes first so the reader knows how many ID elements follow; the per-owner
            // element names are never checked when reading, only their order.
            writer.WriteElementString("numActorsWhoOwn", actorsWhoOwnMe.Count.ToString());

            foreach (dmActor ownerActor in actorsWhoOwnMe)
            {
                writer.WriteElementString("owningactor" + ownerActor.m_id.ToString(), ownerActor.m_id.ToString());
            }

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmUsableActor")
            {
                reader.Read();

                bNeedPostLoadCleanup = true;
                iOwningActorIDs = new List<int>();
                // Elements are read strictly in order: the count, then exactly that many IDs.
                int iNumActorsOwned = reader.ReadElementContentAsInt();

                for (int i = 0; i < iNumActorsOwned; i++)
                {
                    iOwningActorIDs.Add(reader.ReadElementContentAsInt());
                }

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public virtual bool UsedByActor(dmActor user, dmGame theGame)
        {
            bool okayToUse = true;
            // A single owner refusing stops the check, and the use fails with false.
            foreach (dmActor owner in actorsWhoOwnMe)
            {
                if (!owner.AllowObjectToBeUsed(this, user, theGame))
                {
                    okayToUse = false;
                    break;
                }
            }
            if (!okayToUse)
                return false;

            if (bInnBed)
            {
                // An inn bed restores the user to full health, but only the player hero gets the
                // rest dialog.
                user.health = user.maxHealth;
                if (user == theGame.dungeonMans)
                {
                    dmDialogBox okayIllBeOnMyWay = new dmDialogBox(this, "And so " + theGame.strPlayerName + " gets some rest, and restores to full health.");
                    theGame.SpawnDialog(okayIllBeOnMyWay);
                }
            }
            return true;
        }

        public override bool CanBeTargetedAndDamagedByHero()
        {
            return bCanBeTargetedByPlayerPowers;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            if (iOwningActorIDs != null)
            {
                foreach (int iID in iOwningActorIDs)
                {
                    // IDs that no longer match an actor are skipped silently, so the owner list
                    // can shrink across a save and load.
                    dmActor foundActor = dmUtilities.GetGameActorByID(iID);
                    if (foundActor != null)
                    {
                        actorsWhoOwnMe.Add(foundActor);
                    }
                }
            }

            base.PostLoadCleanup(theGame);
            bNeedPostLoadCleanup = false;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // A blocking object never lets a hero in: a targetable one is attacked with the
            // right-hand weapon if that is a dmWeapon and unarmed otherwise, and a non-targetable
            // one is used instead.
            if (encroacher is dmHero && bBlockTileEntry)
            {
                dmHero heroEncroacher = (dmHero)encroacher;

                if (bCanBeTargetedByPlayerPowers)
                {
                    if (heroEncroacher.equippedItems[(int)ESlot.ES_RightHand] != null && heroEncroacher.equippedItems[(int)ESlot.ES_RightHand] is dmWeapon)
                    {
                        dmUtilities.MeleeAttack(heroEncroacher, this, theGame, null, (dmWeapon)heroEncroacher.equippedItems[(int)ESlot.ES_RightHand]);
                    }
                    else
                    {
                        dmUtilities.MeleeAttack((dmCreature)encroacher, this, theGame, null);
                    }
                }
                else
                {
                    this.UsedByActor(encroacher, theGame);
                }
                return false; // don't let hero in the tile
            }
            else if (encroacher is dmHero && !bBlockTileEntry && bInnBed)
            {
                // A non-blocking inn bed is used on entry, and the base still decides whether the
                // hero may step in.
                this.UsedByActor(encroacher, theGame);
            }


            return base.EncroachedBy(encroacher, theGame);
        }

        public override void SeenBy(dmCreature viewer, dmGame theGame)
        {
            base.SeenBy(viewer, theGame);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String strKey = null;
            String strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                // Only the inn bed flag is read here; every other key is left for the base pass.
                if (strKey == "innbed")
                {
                    bInnBed = dmUtilities.ParseBoolean(strValue.ToLowerInvariant());
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmUsableActor tempUsableActor = (dmUsableActor)_arc;
            bInnBed = tempUsableActor.bInnBed;
            // Targetability is taken from the archetype's bCanTakeDamage field, not from its
            // bCanBeTargetedByPlayerPowers.
            bCanBeTargetedByPlayerPowers = tempUsableActor.bCanTakeDamage;

            base.InitFromArchetype(_arc);
        }
    }
}
