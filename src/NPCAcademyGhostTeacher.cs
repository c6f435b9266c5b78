/*
 * Runs an academy teacher NPC built from a past hero's record, who may be a ghost, and gives the
 * current hero one reward on the first bump. EncroachedBy picks the reward by the record's best
 * mastery arc: a tossed hammer, a mastery point, or an offer of full mastery.
 * ProcessDialogResponse carries out that offer when the second reply is chosen. The
 * strCurrentConversation key ties each spawned dialog to the handling of its reply. Whether the
 * hero already learned is kept in a field and in a hero script variable keyed by the NPC's name.
 * The save code stores the record name, sprite and flags for reload.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml;


namespace DungeonMans
{
    public class NPCAcademyGhostTeacher : dmTownsmans
    {
        /// <summary>
        /// Set whenever a dialog is spawned and read in ProcessDialogResponse; an empty or
        /// unmatched key makes any reply do nothing.
        /// </summary>
        private string strCurrentConversation;

        /// <summary>
        /// When set, bumping this NPC shows a goodbye, and the next dialog reply removes the NPC
        /// from the game.
        /// </summary>
        public bool bInDungeonAfterBossVictory;
        public bool bHasTaughtKnowledge;
        /// <summary>
        /// Source of the name, sprite and best mastery arc; it is looked up again by name on load.
        /// </summary>
        public RecordOfPlayerCharacter myRecord;
        public bool bIsGhost;

        public NPCAcademyGhostTeacher()
        {
            bDontSwapWithHero = true;
        }

        #region save/load
        /// <summary>
        /// Writes this class's element before the base class's, the order ReadFromSaveGame expects.
        /// The sprite is stored as the record's hero sprite name, not as the current sprite object.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("NPCAcademyGhostTeacher");
            writer.WriteElementString("bindungeonafterbossvictory", this.bInDungeonAfterBossVictory.ToString().ToLowerInvariant());
            writer.WriteElementString("recordname", this.myRecord.strName.ToString());
            writer.WriteElementString("spritename", this.myRecord.strHeroSprite.ToString());
            writer.WriteElementString("hastaught", this.bHasTaughtKnowledge.ToString().ToLowerInvariant());
            writer.WriteElementString("isactuallyaghost", this.bIsGhost.ToString().ToLowerInvariant());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Reads this class's element only if the reader sits on it, walking its children until the
        /// end element. It then always hands off to the base reader. Unknown children are read and
        /// dropped so the loop still advances.
        /// </summary>
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                if (reader.Name == "NPCAcademyGhostTeacher")
                {
                    reader.Read();
                    while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                    {
                        // Names are lowered before matching, so a case label containing capitals
                        // can never be hit and its element falls to the default skip.
                        switch (reader.Name.ToLowerInvariant())
                        {
                            case "bindungeonafterbossvictory":
                                this.bInDungeonAfterBossVictory = reader.ReadElementContentAsBoolean();
                                break;
                            case "recordname":
                                // The stored name is the record's own name, without the
                                // "Professor " prefix; the base class's saved name, read after
                                // this, restores that prefix for the script variable key in
                                // DidHeroLearnFromUs. The record is looked up again by this name.
                                this.Name = reader.ReadElementContentAsString();
                                this.myRecord = dmGazetteer.GetRecordOfPlayerCharacter(this.Name);
                                break;
                            case "spritename":
                                String strSpriteName = reader.ReadElementContentAsString();
                                // Must precede isactuallyaghost, as the save writes it, because
                                // the ghost shift below moves whatever sprite is set at that
                                // point.
                                this.sprite = theGame.theRenderer.GetSpriteByName(strSpriteName);
                                break;
                            case "hastaught":
                                this.bHasTaughtKnowledge = reader.ReadElementContentAsBoolean();
                                break;
                            case "isactuallyaghost":
                                this.bIsGhost = reader.ReadElementContentAsBoolean();
                                if (this.bIsGhost)
                                    this.sprite.xLoc = this.sprite.xLoc + 320;
                                break;
                            default:
                                reader.ReadElementContentAsString();
                                break;
                        }
                    }
                    reader.ReadEndElement();
                }

            }

            base.ReadFromSaveGame(reader, theGame);
        }
        #endregion

        public override void Update(dmGame theGame)
        {
            if (this.bIsGhost == true)
            {
                // Ghosts bob on a sine wave. 6*sin(t*2π*0.25) has a four-second period, so the
                // offset swings between -28 and -16.
                this.iVerticalOffsetFromBottomOfSprite = -22 + (int)(6 * Math.Sin(theGame.dTotalGameSeconds * 2 * 3.14f * 0.25));
            }

            // Turns to face the hero; when both share an X, the current facing is kept.
            if (theGame.dungeonMans != null)
            {
                if (theGame.dungeonMans.GetWorldPosition().X > this.Location.X)
                {
                    this.bFacingRight = true;
                }
                else if (theGame.dungeonMans.GetWorldPosition().X < this.Location.X)
                {
                    this.bFacingRight = false;
                }
            }

            this.iCurrentAP = -100;
            
            base.Update(theGame);
        }

        /// <summary>
        /// Builds the NPC for a record. The ghost flag comes from the record's career status,
        /// ghosts get the 320 xLoc shift, and the name gets the "Professor " prefix that the
        /// learned_from_ script key includes.
        /// </summary>
        public void BuildFromPlayerCharacterRecord(RecordOfPlayerCharacter r)
        {
            dmGame theGame = dmUtilities.theGame;

            this.sprite = theGame.theRenderer.GetSpriteByName(r.strHeroSprite);

            this.bIsGhost = false;
            if (r.careerStatus == HeroCareerStatus.dead_and_ghost_teacher)
            {
                this.sprite.xLoc = this.sprite.xLoc + 320;
                this.bIsGhost = true;
            }


            this.myRecord = r;
            this.Name = "Professor " + r.strName;
        }

        /// <summary>
        /// Only the hero triggers dialog; any other actor goes to the base behavior. Every hero
        /// branch returns false after spawning its dialog.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher != theGame.dungeonMans)
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            dmHero pHero = (dmHero)encroacher;

            // The order matters. The post-victory goodbye wins over an unclaimed reward, and a
            // hero who already learned only gets small talk.
            if (this.bInDungeonAfterBossVictory == true)
            {
                ThankHeroAndLeave();
                
            }
            else if (this.DidHeroLearnFromUs() == false)
            {
                // Any arc other than hammer or wildcard is passed to OfferHeroTraining as a
                // mastery archetype name.
                if (this.myRecord.strBestMasteryArc == "hammer")
                {
                    TossRandomHammerItem();
                }
                else if (this.myRecord.strBestMasteryArc == "wildcard")
                {
                    OfferWildcardTraining();
                }
                else
                {
                    OfferHeroTraining(theGame);
                }

            }
            else
            {
                ChatWithDungeonmans();
            }

            return false;
        }

        /// <summary>
        /// Only sets the conversation key and spawns no dialog.
        /// </summary>
        private void SendHeroToAdventure(dmGame theGame)
        {

            this.strCurrentConversation = "off to adventure";
        }

        /// <summary>
        /// Nothing is granted here. Reply 1 is handled under the "offer training" key in
        /// ProcessDialogResponse. Reply 0 leaves the hero unmarked, so the offer returns on the
        /// next bump.
        /// </summary>
        private void OfferHeroTraining(dmGame theGame)
        {
            // offer to finish if hero's best arc (No MP)
            this.strCurrentConversation = "offer training";

            // The record's best arc name doubles as the archetype name and is cast straight to
            // dmMastery.
            dmMastery faveMastery = (dmMastery)theGame.GetGameSystemDataArchetype(this.myRecord.strBestMasteryArc);

            String myText = "Hello, " + theGame.dungeonMans.Name + "! You've worked hard to earn your graduation, and if you'd like I can offer you some special training. I can grant you complete mastery of ";
            myText += "^3" + faveMastery.strMasteryName + "^7, right here in the Academy, no monster crushing required. ";
            if (this.bIsGhost == true)
            {
                myText = myText + "Powerful stuff! You don't want to end up like me, right?";
            }
            else
            {
                myText = myText + "Get strong early, live long enough to retire into the lap of academic luxury like I did!";
            }
            dmDialogBox mastDialog = new dmDialogBox();
            mastDialog.dialogInstigator = this;
            mastDialog.strDialogText = myText;
            mastDialog.iNumResponses = 2;
            mastDialog.dialogResponses[0] = "Thank you, but I'm going to earn my mastery points the old fashioned way.";
            mastDialog.dialogResponses[1] = "I am all about being alive and strong! Please teach me.";

            
            theGame.SpawnDialog(mastDialog);

        }

        /// <summary>
        /// Grants the point before the dialog opens and clears the key, so the single reply only
        /// closes the box.
        /// </summary>
        private void OfferWildcardTraining()
        {
            dmGame theGame = dmUtilities.theGame;

            string stText = "Why hello, " + theGame.dungeonMans.Name + "! You may recall that I left the Dungeonmans life to go wander the wilds as an adventurer. And, I did... then, uh, ";
            stText = stText + "life ^1threw^7 some ^1exception^7al events at me, annnnnd now I'm a teacher. Just go with it. Here's a mastery point, run along now.";

            dmAudio.PlayFX("academy_turnin", 0);
            theGame.dungeonMans.iUnspentMasteryPoints = theGame.dungeonMans.iUnspentMasteryPoints + 1;

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = stText;
            dialog.iNumResponses = 1;
            dialog.dialogResponses[0] = "I feel so blessed.";

            this.SetHeroHasLearnedFromUs();


            theGame.SpawnDialog(dialog);

            this.strCurrentConversation = "";


        }


        /// <summary>
        /// The item is generated and thrown onto a nearby tile before the dialog shows. The hero is
        /// marked as taught at once, whether or not the item is picked up.
        /// </summary>
        private void TossRandomHammerItem()
        {
            dmGame theGame = dmUtilities.theGame;

            dmItem theLoot = dmArmory.GenerateHammerAtRandom();
            WorldTile tileToSpawn = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
            dmUtilities.TossLoot(this.Location, tileToSpawn.Location, theLoot);

            String myText = "Greetings, " + theGame.dungeonMans.Name + "! Congratulations on graduating from the Academy, I'm sure you'll live a very long time. I have something for you, ";
            myText += " something that might give you an edge against the unthinkably dangerous hordes ahead of you. Take it! Or don't, it's ok I won't get angry. Here, how about I just throw it on the ground?";
            dmDialogBox mastDialog = new dmDialogBox();
            mastDialog.dialogInstigator = this;
            mastDialog.strDialogText = myText;
            mastDialog.iNumResponses = 1;
            mastDialog.dialogResponses[0] = "What fine gift, thank you!";
            this.SetHeroHasLearnedFromUs();
            theGame.SpawnDialog(mastDialog);
            this.strCurrentConversation = "";


        }

        /// <summary>
        /// The "thanksbye" key makes any reply remove the NPC in ProcessDialogResponse.
        /// </summary>
        private void ThankHeroAndLeave()
        {
            dmGame theGame = dmUtilities.theGame;

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = "You did it! I could feel the shackles binding me to this place break instantly! Thank you so much. Now that I'm free, I think ^3I'm going to head back to the Academy^7 and see what I can do for future graduates.";
            dialog.iNumResponses = 1;
            dialog.dialogResponses[0] = "So noble! Well I'm sure they'll all be happy to see you.";
            theGame.SpawnDialog(dialog);

            this.strCurrentConversation = "thanksbye";
        }

        private void ChatWithDungeonmans()
        {
            dmGame theGame = dmUtilities.theGame;

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = "Hello " + theGame.dungeonMans.Name + ", how goes adventuring?";
            dialog.iNumResponses = 1;
            dialog.dialogResponses[0] = "Crushing monsters, getting loots, you know how it is.";
            theGame.SpawnDialog(dialog);

            this.strCurrentConversation = "";
            // Unlike the other dialogs from this NPC, this one also sets the hero's dialog reason.
            theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
        }





        /// <summary>
        /// Dispatches on the key left by the last spawned dialog.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            String cc = this.strCurrentConversation;
            if (cc == "thanksbye")
            {
                // The poof is placed at this NPC's location before the NPC is removed.
                theGame.SpawnEmitterFromArchetype("summoning_poof").Location = this.Location;

                this.RemoveMeFromGame(theGame);
                return;
            }
            else if (cc == "offer training")
            {
                // Reply index 1 is the accept button. Index 0 declines, keeps the key and marks
                // nothing.
                if (iResponseNum == 1)
                {
                    // give complete mastery
                    dmMastery bestMastery = (dmMastery)theGame.GetGameSystemDataArchetype(this.myRecord.strBestMasteryArc);
                    bool bAwardPointToMyMastery = true;

                    // Adds points one at a time until AddPointToMastery returns false, filling the
                    // hero's counterpart mastery as far as it goes. The counterpart is fetched
                    // again on each pass.
                    while (bAwardPointToMyMastery == true)
                    {
                        dmMastery counterpartMastery = theGame.dungeonMans.GetMasteryOrUseDefault(bestMastery);
                        bAwardPointToMyMastery = theGame.dungeonMans.AddPointToMastery(counterpartMastery, true);
                    }

                    dmDialogBox dialog = new dmDialogBox();
                    dialog.dialogInstigator = this;
                    dialog.strDialogText = "There you go! Take that knowledge, use it wisely. Remember: Careful, Cautious, and On Guard!";
                    dialog.iNumResponses = 1;
                    dialog.dialogResponses[0] = "I won't let you down!";
                    // The hero is marked and the key cleared, so the closing reply does nothing.
                    this.SetHeroHasLearnedFromUs();

                    dmAudio.PlayFX("academy_turnin", 0);
                    theGame.SpawnDialog(dialog);
                    this.strCurrentConversation = "";

                }

                
            }

        }

        /// <summary>
        /// Sets the local flag and a hero script variable named "learned_from_Professor " plus the
        /// record name. A newly built teacher with the same name therefore still sees the hero as
        /// taught.
        /// </summary>
        private void SetHeroHasLearnedFromUs()
        {
            this.bHasTaughtKnowledge = true;
            dmUtilities.theGame.dungeonMans.SetScriptVar_String("learned_from_" + this.Name, "true");

        }

        /// <summary>
        /// Checks the local flag first, then the hero's script variable; any stored string other
        /// than "true" counts as not learned.
        /// </summary>
        private bool DidHeroLearnFromUs()
        {
            if (this.bHasTaughtKnowledge == true) { return true; }
            if (dmUtilities.theGame.dungeonMans.GetScriptVar_String("learned_from_" + this.Name) == "true") { return true;}

            return false;
        }
        

    }
}
