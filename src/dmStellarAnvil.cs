/*
 * Runs the Stellar Anvil, which draws its power from a nearby starshard orb. Each DisplayDialog
 * method stores in dialogState what the reply to its dialog should do, and ProcessDialogResponse
 * acts on that stored state. The first-visit dialog leads to the empty or ready dialog. A "yes" to
 * the ready dialog opens inventory item selection with the sp_stellar_anvil power.
 * prepare_legendary, set from outside through PrepareToBestowLegendaryWeapon, turns the chosen
 * response into a legendary weapon that costs two shards. The orb is saved as its actor ID and
 * resolved after loading.
 */
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmStellarAnvil : dmUsableActor
    {
        enum AnvilDialogState
        {
            never_been_used,
            orb_is_empty,
            orb_has_charges,
            use_or_not,
            none,
            prepare_legendary
        }
        /// <summary>
        /// Starts as never_been_used, the first enum value. Every DisplayDialog method and both
        /// public setters overwrite it.
        /// </summary>
        AnvilDialogState dialogState;

        public dmStarshardOrb myOrb;
        /// <summary>
        /// Saved orb ID, used until PostLoadCleanup resolves it. 0 means no orb.
        /// </summary>
        int iLoadOrbID;

        /// <summary>
        /// Picks the first-visit dialog. Every DisplayDialog method sets it.
        /// </summary>
        bool bBeenUsedAtLeastOnce;

        public override void InitFromArchetype(dmObject _arc)
        {
            this.Name = "Stellar Anvil";
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmStellarAnvil");
            // If the orb was never resolved, the loaded ID is written back so the link carries
            // over. With no orb at all, it stays 0.
            if (myOrb == null)
            {
                writer.WriteElementString("orbid", iLoadOrbID.ToString());
            }
            else
            {
                writer.WriteElementString("orbid", myOrb.m_id.ToString());
            }
            writer.WriteEndElement();


            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmStellarAnvil")
            {
                reader.Read();
                iLoadOrbID = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // Looked up only for positive IDs, because 0 means no orb was linked.
            if (iLoadOrbID > 0)
            {
                this.myOrb = (dmStarshardOrb)dmUtilities.GetGameActorByID(iLoadOrbID);
            }
        }

        public void CancelUse()
        {
            dialogState = AnvilDialogState.none;
        }

        public void PrepareToBestowLegendaryWeapon()
        {
            dialogState = AnvilDialogState.prepare_legendary;
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            switch (dialogState)
            {
                // The reply to the first-visit dialog moves on to whichever follow-up
                // NeverBeenUsed chose from the orb's shard count.
                case AnvilDialogState.orb_has_charges:
                    DisplayDialog_ReadyToUse();
                    break;
                case AnvilDialogState.orb_is_empty:
                    DisplayDialog_OrbIsEmpty();
                    break;
                case AnvilDialogState.use_or_not:
                    // Response 0 is the "yes". It puts the game into item-selection mode using the
                    // anvil power, with this anvil as the active actor. Response 1 does nothing.
                    if (iResponseNum == 0)
                    {
                        theGame.bShouldShowEquippedItemsInInventoryList = true;
                        theGame.bSelectInventoryItemForEffectMode = true;
                        theGame.powerToUseOnSelectedItem = (dmSpecialPower)theGame.GetNewGenerationDataArchetype("sp_stellar_anvil");
                        theGame.spriteOfPowerToUseOnSelectedItem = this.sprite;
                        theGame.strNameOfItemToUseOnSelectedItem = this.Name;
                        theGame.typesOfItemToDrawInInventoryList = theGame.powerToUseOnSelectedItem.GetItemTypesPowerShouldTarget();
                        theGame.bOnlyShowUnidItemsInInventoryList = false;
                        theGame.actorBeingUsedInActiveEffect = this;
                        theGame.strActiveEffectInfo = "Place which item on ^lThe Stellar Anvil^7?";
                        theGame.FillAndSortCurrentInventoryTab();
                    }
                    break;
                case AnvilDialogState.prepare_legendary:
                    // Shards and music change only when a weapon was actually made. Any response
                    // outside 0–3 costs nothing.
                    if (GiveLegendaryWeapon(iResponseNum))
                    {
                        dmAudio.StopMusic();
                        dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
                        myOrb.ConsumeShards(2);
                    }
                    break;

                default:

                    break;
            }

            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        /// <summary>
        /// Response 0 gives a one-handed weapon, 1 a two-handed one, 2 a bow and 3 a staff. Each
        /// weapon is paired with its matching magic modifier archetype.
        /// </summary>
        bool GiveLegendaryWeapon(int iResponseNumber)
        {
            dmGame theGame = dmUtilities.theGame;
            dmWeapon weapon = null;
            string magicString = null;
            switch (iResponseNumber)
            {
                case 0:
                    weapon = (dmWeapon)theGame.SpawnItemFromArchetype("weapon_1h_legendary");
                    magicString = "mm_legendary_1h";
                    break;
                case 1:
                    weapon = (dmWeapon)theGame.SpawnItemFromArchetype("weapon_2h_legendary");
                    magicString = "mm_legendary_2h";
                    break;
                case 2:
                    weapon = (dmWeapon)theGame.SpawnItemFromArchetype("weapon_bow_legendary");
                    magicString = "mm_legendary_bow";
                    break;
                case 3:
                    weapon = (dmWeapon)theGame.SpawnItemFromArchetype("weapon_staff_legendary");
                    magicString = "mm_legendary_staff";
                    break;
                default:
                    break;
            }

            // An unmapped response leaves weapon null, so nothing is spawned and the caller
            // consumes no shards.
            if (weapon == null) return false;

            dmMagicModifier modifier = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(magicString);
            weapon.AddEnchantment(modifier);
            
            // The weapon is forged already identified, at +10, marked legendary and tinted gold.
            weapon.bIsIdentified = true;
            weapon.iMagicPlusToItem = 10;
            weapon.bLegendary = true;
            weapon.sprite.magicEffectDrawColor = Color.Gold;

            // Tossed onto a suitable tile near the hero, not onto the anvil.
            WorldTile spawnTile = dmUtilities.GetSuitableNearbyTileForLootToss(theGame.dungeonMans.Location);
            dmUtilities.TossLoot(theGame.dungeonMans.Location, spawnTile.Location, weapon, false);
            return true;
        }


        void DisplayDialog_NeverBeenUsed()
        {
            dmDialogBox anvilDialog = new dmDialogBox();
            anvilDialog.dialogInstigator = this;
            anvilDialog.strDialogText = "What a sight! A Stellar Anvil, long thought to be only a rumor or gross mistranslation of ancient texts. Not so much, it would seem. ";
            anvilDialog.strDialogText += "The entire anvil appears to be a window into a starry sky, twinkling and moving as you do. Though you've never spent much time hammering on weapons and armor, ";
            anvilDialog.strDialogText += "you feel as if you know exactly what to do here... if the anvil is powered.";
            anvilDialog.iNumResponses = 1;
            anvilDialog.dialogResponses[0] = "Awesome, I don't even need a hammer!";

            bBeenUsedAtLeastOnce = true;
            // If no orb is linked yet, one is spawned on the tile one step lower in Y than the
            // anvil, so later visits can rely on myOrb.
            if (myOrb == null)
            {
                LocValue spawnLoc = this.Location;
                spawnLoc.Y--;
                dmStarshardOrb newOrb = (dmStarshardOrb)dmUtilities.theGame.theCurrentLevel.SpawnActorProp(spawnLoc, "temple_star_orb");
                myOrb = newOrb;
            }
            // The state is chosen from the orb's shards, so the reply to this dialog shows the
            // empty or ready follow-up.
            if (myOrb.GetContainedShards() <= 0)
            {
                dialogState = AnvilDialogState.orb_is_empty;
            }
            else
            {
                dialogState = AnvilDialogState.orb_has_charges;
            }
            dmUtilities.theGame.SpawnDialog(anvilDialog);
        }
        void DisplayDialog_ReadyToUse()
        {
            dmDialogBox anvilDialog = new dmDialogBox();
            anvilDialog.dialogInstigator = this;
            anvilDialog.strDialogText = "Powered by the ^oRadiant Starshards^7 placed in the orb, the Stellar Anvil is ready to go to work! ";
            anvilDialog.strDialogText += "Your mind races with sudden knowledge, ways to improve and refine the myriad instruments of war you carry on your person. ";
            anvilDialog.strDialogText += "\n\n Do you dare to wield the power of Ancient Kings?";
            anvilDialog.iNumResponses = 2;
            anvilDialog.dialogResponses[0] = "YES yes let's yes, ok I'll do it. Yes.";
            anvilDialog.dialogResponses[1] = "No, I like my weapons and armor just fine as they are.";

            bBeenUsedAtLeastOnce = true;
            // Sets use_or_not so the reply to this dialog decides whether item selection opens.
            dialogState = AnvilDialogState.use_or_not;
            dmUtilities.theGame.SpawnDialog(anvilDialog);
        }
        void DisplayDialog_OrbIsEmpty()
        {
            dmDialogBox anvilDialog = new dmDialogBox();
            anvilDialog.dialogInstigator = this;
            anvilDialog.strDialogText = "While the magic and power here are obvious, you sense that the true function of the Stellar Anvil remains dormant. Nearby there is a ";
            anvilDialog.strDialogText += "cloudy, sparkling orb; you get the sense that it is a vessel of some type. Maybe a power source?";
            anvilDialog.iNumResponses = 1;
            anvilDialog.dialogResponses[0] = "Hmm, interesting.";

            bBeenUsedAtLeastOnce = true;
            // Set to none so the reply to this dialog does nothing extra.
            dialogState = AnvilDialogState.none;
            dmUtilities.theGame.SpawnDialog(anvilDialog);
        }
        void DisplayDialog_NoAnswer()
        {
            dmDialogBox anvilDialog = new dmDialogBox();
            anvilDialog.dialogInstigator = this;
            anvilDialog.strDialogText = "The anvil is nothing but a dull husk, powerless and silent. Whatever power was once connected to this has long since fled.";
            anvilDialog.iNumResponses = 1;
            anvilDialog.dialogResponses[0] = "Oh no.";
            
            bBeenUsedAtLeastOnce = true;
            dialogState = AnvilDialogState.none;
            dmUtilities.theGame.SpawnDialog(anvilDialog);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero == false)
            {
                return false;
            }

            dmHero theHero = theGame.dungeonMans;

            // A hero with this script var set to "true" only ever gets the dead-anvil dialog,
            // whatever the orb holds.
            if (theHero.GetScriptVar_String("punished_for_swearing") == "true")
            {
                DisplayDialog_NoAnswer();
                return base.EncroachedBy(encroacher, theGame);
            }

            if (bBeenUsedAtLeastOnce == false)
            {
                DisplayDialog_NeverBeenUsed();
            }
            else
            {
                // Later visits skip the intro and pick the dialog from the orb's current shards.
                // This relies on the first-visit dialog having linked or spawned myOrb.
                if (myOrb.GetContainedShards() <= 0)
                {
                    DisplayDialog_OrbIsEmpty();
                }
                else
                {
                    DisplayDialog_ReadyToUse();
                }
            }

            return base.EncroachedBy(encroacher, theGame);
        }
    }
}
