/*
 * Runs the bartender's conversation. A hero who uses or bumps into a bartender opens a main menu,
 * and each later pick reaches ProcessDialogResponse, which routes it by the state number the last
 * dialog left in iBartenderDialogState. Rumors cost coins scaled by the overworld threat at the
 * hero's last position, and each bartender caps them with a dice roll made from its archetype's
 * maxrumors text. A room costs coins scaled by the current level's base threat, and a rest starts
 * once it is paid for. The rumor counts are saved in an element written ahead of the base class
 * data, and a subclass also saves and restores a sprite name.
 */
using System;
using System.Xml;
namespace DungeonMans {
    public class dmBartender : dmTownsmans {
        /// <summary>
        /// Chooses which greeting StartBartenderDialog shows; it becomes true as soon as the first
        /// menu has been built.
        /// </summary>
        public bool bHasBeenVisited;
        /// <summary>
        /// Cap on rumors this bartender sells; replaced by the dice roll in InitFromArchetype and
        /// by the saved value on load.
        /// </summary>
        public int maxRumors = 1;
        /// <summary>
        /// Counts rumors actually paid for; it rises only when a rumor is found and charged, and
        /// once above zero it changes the menu wording.
        /// </summary>
        public int rumorsDispensed;
        public string rumorString;            // use this for "rumors per level".

        /// <summary>
        /// Tells ProcessDialogResponse what a response index means: 0 main menu, 11 out of rumors,
        /// 12 rumor offer, 13 rumor result, 31 room offer. Each dialog builder sets it before
        /// spawning its box.
        /// </summary>
        public int iBartenderDialogState;

        /// <summary>
        /// Using the bartender always reports false; when the user is the hero it opens the main
        /// dialog as a side effect, and a dead bartender does nothing.
        /// </summary>
        public override bool AllowObjectToBeUsed(dmUsableActor usableActor, dmActor user, dmGame theGame) {
            if (bDead) { return false; }

            if (user == theGame.dungeonMans) {
                StartBartenderDialog();
                return false;
            }

            return false;
        }

        /// <summary>
        /// Builds the three-choice main menu and resets the state to 0, so the next response is
        /// read as a menu pick: 0 asks for rumors, 1 for a room, 2 leaves. The other dialogs return
        /// here by calling it again.
        /// </summary>
        public void StartBartenderDialog() {
            iBartenderDialogState = 0;
            string strWelcome = "";
            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;

            if (bHasBeenVisited) {
                strWelcome = "Welcome back, " + hero.Name + "! \n What can I do for you?";
            } else {
                strWelcome = GetWelcomeDungeonmansForFirstTime();
            }

            dmDialogBox dbox = new dmDialogBox();
            dbox.strDialogText = strWelcome;
            dbox.dialogInstigator = this;
            dbox.iNumResponses = 3;
            if (rumorsDispensed == 0) {
                dbox.dialogResponses[0] = "Heard any news around town? Monsters that need crushing? Gleaming loot piles, harmless and unattended?";
            } else {
                dbox.dialogResponses[0] = "Heard any OTHER news around town? I really like news.";
            }
            dbox.dialogResponses[1] = "I'd like a meal, a horn of your frothiest ale, and a room for the night. Monsters just crush better after a good night's sleep.";
            dbox.dialogResponses[2] = "Nothing right now, I'll be going.";

            // Set only after the welcome text is chosen, so the first call still gets the
            // first-visit greeting.
            bHasBeenVisited = true;

            game.SpawnDialog(dbox);

        }

        /// <summary>
        /// Virtual so subclasses can replace the first greeting; here the text depends on whether
        /// the shop_no_enter modifier is above zero.
        /// </summary>
        public virtual string GetWelcomeDungeonmansForFirstTime() {
            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.shop_no_enter) > 0) {
                return "A Dungeonmans! Look I know all the other merchant types are giving you the cold shoulder, but you can always count on me. \n What can I do for you?";
            } else {
                return "A Dungeonmans! Well that settles it, this bar is officially fancy. Time to break out the good copperware! \n What can I do for you?";
            }
        }

        #region BartenderDialogHandling


        /// <summary>
        /// Answers the rumor request without charging: it either says the bartender is tapped out
        /// (state 11) or quotes a price with pay or decline choices (state 12).
        /// </summary>
        private void HandleGiveRumors() {

            iBartenderDialogState = 1;
            dmDialogBox dbox = new dmDialogBox();
            dbox.dialogInstigator = this;

            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;
            // With maxRumors at 1, this branch is taken once a single rumor has been bought.
            if (rumorsDispensed >= maxRumors) {
                dbox.strDialogText = "Well I'm afraid I'm tapped out. I don't have much else interesting to tell you, sorry!";
                dbox.iNumResponses = 1;
                dbox.dialogResponses[0] = "No worries! Poor monsters can't help but run and hide when they hear about me.";
                iBartenderDialogState = 11;
            } else {
                // compute a price based on current dungeon threat
                int threat = game.theWorld.DetermineThreatFromLocation(game.lastOverworldPosition);
                if (threat < 1) {
                    threat = 1;
                }
                // Quadratic in threat, with threat floored at 1 above: threat 1 gives 750, and
                // threat 3 gives 3 * 3 * 750 = 6750. CreateAndDispenseRumor repeats this formula
                // to charge, so both must change together.
                int price = threat * threat * 750;

                dbox.strDialogText = "Word did come by of something interesting out yonder. Might be a pretty good haul for someone like you, assuming the monsters don't get the best of you. Wanna hear about it?";
                dbox.dialogResponses[0] = "Here's a location-appropriate " + dmUtilities.ConvertIntToCoinString(price) + " tip to keep you talking.";
                dbox.dialogResponses[1] = "Keep your secrets, bartender. I'll find my own way!";
                dbox.iNumResponses = 2;
                iBartenderDialogState = 12;
            }

            game.SpawnDialog(dbox);
        }

        private void HandleBuyFood() {

        }

        /// <summary>
        /// Quotes a room price and offers accept or decline; the state ends at 31, so
        /// ProcessDialogResponse treats response 0 as payment.
        /// </summary>
        private void HandleRentRoom() {
            iBartenderDialogState = 3;
            dmDialogBox dbox = new dmDialogBox();
            dbox.dialogInstigator = this;

            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;

            int threat = game.theCurrentLevel.baseThreat;
            // The price is (threat * 10) squared plus 1500: base threat 2 gives 20 * 20 + 1500 =
            // 1900. The payment in ProcessDialogResponse recomputes the same expression, so keep
            // the two equal.
            string strPrice = dmUtilities.ConvertIntToCoinString((threat * 10 * (threat * 10)) + 1500);

            dbox.strDialogText = "Can do! You can get a good night's sleep for only " + strPrice + ". Always easier to do the hard work after a good night's sleep.";
            dbox.dialogResponses[0] = "Great. " + strPrice + " inbound!";
            dbox.dialogResponses[1] = "On second thought, I saw a really shady tree on the way over and might try my luck there.";
            dbox.iNumResponses = 2;
            iBartenderDialogState = 31;
            game.SpawnDialog(dbox);
        }

        /// <summary>
        /// Reached when the hero accepts the offer. It recomputes the quoted price, checks the hero
        /// can afford it, then asks the gazetteer for a dungeon near the last overworld position.
        /// The state becomes 13 in every case, so any response returns to the main menu.
        /// </summary>
        private void CreateAndDispenseRumor() {
            dmDialogBox dbox = new dmDialogBox();
            dbox.dialogInstigator = this;

            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;

            iBartenderDialogState = 13;

            // compute a price based on current dungeon threat
            int threat = game.theWorld.DetermineThreatFromLocation(game.lastOverworldPosition);
            if (threat < 1) {
                threat = 1;
            }

            int price = threat * threat * 750;
            string strPrice = dmUtilities.ConvertIntToCoinString(price);

            // Nothing is charged on this path, and rumorsDispensed stays the same.
            if (!hero.CanAfford(price)) {
                SetDialogForCantAffordRumor(dbox, strPrice);

            } else {
                GazetteerLocationEntry rumor = dmGazetteer.GenerateRumoredDungeonBasedOnLocation(game.lastOverworldPosition);
                // Money is taken and the count raised only when a rumor location exists; a null
                // result costs nothing.
                if (rumor != null) {
                    string strConvoLoc = dmUtilities.GetConversationalDirectionString(game.lastOverworldPosition, rumor.location);
                    dbox.strDialogText = "Thank you kindly! So I heard someone going on about ^3" +
                        rumor.strLocationName + ", " + strConvoLoc + " of here^7. Just a rumor, of course, but I'll mark it on your map anyway. \n";
                    dbox.dialogResponses[0] = "Wonderful! I'll have that place cleared out in no time.";
                    hero.ChangeMoney(-price);
                    rumorsDispensed++;

                } else {
                    dbox.strDialogText = "Come to think of it, I can't think of any valid dungeons nearby. That's rather uncommon! Sorry about that.\n";
                    dbox.dialogResponses[0] = "No worries! At least the game didn't crash.";
                }
            }
            // Every branch offers exactly one response.
            dbox.iNumResponses = 1;
            game.SpawnDialog(dbox);
        }

        /// <summary>
        /// Fills in only the text and the first response, because the caller sets the count. It is
        /// virtual so subclasses can change the wording.
        /// </summary>
        public virtual void SetDialogForCantAffordRumor(dmDialogBox dbox, string strCost) {
            dbox.strDialogText = "That's great and all, but you don't actually have " + strCost + " on hand, do you? " +
                "If you don't have that kind of coin, you're probably not ready for this dungeon anyway.";
            dbox.dialogResponses[0] = "What? I'm ready for anything! You just wait and see how much coin I come back with!";
        }


        /// <summary>
        /// Routes a picked response by the current state; any response index without a case, and
        /// response 2 in the main menu, does nothing further here.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null) {

            // Read from the current level, the same source HandleRentRoom used for its quote, so
            // the charge matches what was shown.
            int threat = theGame.theCurrentLevel.baseThreat;
            switch (iBartenderDialogState) {
                case 0: // main dialog
                    switch (iResponseNum) {
                        case 0:
                            HandleGiveRumors();
                            break;
                        case 1:
                            HandleRentRoom();
                            break;
                        case 2:

                            break;
                        case 3: // end convo.

                            break;
                    }
                    break;


                case 11: // used up your rumors already
                    StartBartenderDialog();
                    break;

                case 12:
                    switch (iResponseNum) {
                        case 0:
                            CreateAndDispenseRumor();
                            break;
                        case 1:
                            StartBartenderDialog();
                            break;
                    }
                    break;
                case 13:
                    // your dunno any valid dungeons dialog.
                    StartBartenderDialog();
                    break;
                case 31: // inn dialog                    
                    switch (iResponseNum) {
                        case 0:
                            // A hero who can't pay the price gets no room.
                            if (theGame.TransactionBetween(theGame.dungeonMans, this, (threat * 10 * (threat * 10)) + 1500, "a room for the night")) {
                                theGame.StartHeroRestAtInn();
                            }
                            break;
                        case 1:
                            StartBartenderDialog();
                            break;
                    }
                    break;
            }


        }

        #endregion DialogHandling

        /// <summary>
        /// Only the hero opens the menu by bumping, and the result is always false. Base
        /// EncroachedBy is not called, so the townsman position swap and quest dialogs do not apply
        /// to bartenders.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame) {
            if (encroacher == theGame.dungeonMans) {
                StartBartenderDialog();
            }

            return false;
        }

        /// <summary>
        /// The maxrumors key holds a dice expression kept as text in rumorString; it is not rolled
        /// here, because each instance rolls its own count in InitFromArchetype.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def) {
            string strKeyName = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKeyName, ref val)) {
                strKeyName = strKeyName.ToLowerInvariant();
                switch (strKeyName) {
                    case "maxrumors":
                        rumorString = val;
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc) {
            dmBartender arc = (dmBartender)_arc;

            rumorString = arc.rumorString;
            // Each instance rolls separately from the archetype's dice text; a result below 1 is
            // raised to 1.
            maxRumors = dmUtilities.RollDice(rumorString);
            if (maxRumors < 1) { maxRumors = 1; }

            base.InitFromArchetype(_arc);
            // copy info
        }

        /// <summary>
        /// Writes the bartender element before the base data; ReadFromSaveGame reads max and then
        /// spent, in this exact order.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer) {
            writer.WriteStartElement("dmBartender");
            writer.WriteElementString("maxrumors", maxRumors.ToString());
            writer.WriteElementString("spentrumors", rumorsDispensed.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Reads the two counts by position without checking element names, then passes the reader,
        /// now past this element, to the base class. If the current node is not this element,
        /// nothing is consumed and the counts are left unchanged.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame) {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmBartender") {
                reader.Read();
                maxRumors = reader.ReadElementContentAsInt();
                rumorsDispensed = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }

    /// <summary>
    /// A bartender whose sprite name is saved and restored, so its look survives loading.
    /// </summary>
    public class dmRetiredDungeonmansBartender : dmBartender {

        /// <summary>
        /// Its own element is written first, ahead of the dmBartender element that the base writes.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer) {
            writer.WriteStartElement("dmRetiredDungeonmansBartender");
            writer.WriteElementString("clone_spritename", spriteName);
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame) {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmRetiredDungeonmansBartender") {
                reader.Read();
                // Reads child elements until the end tag, keeping clone_spritename and reading
                // past any other element as text, so extra elements are skipped rather than
                // stopping the load.
                while(reader.NodeType != XmlNodeType.EndElement) {
                    string elm_name = reader.Name.ToLowerInvariant();
                    if (elm_name == "clone_spritename") {
                        spriteName = reader.ReadElementContentAsString();
                    } else {
                        reader.ReadElementContentAsString();
                    }
                }
                reader.ReadEndElement();
            }
            // Set whether or not the element was found, so PostLoadCleanup runs and assigns the
            // sprite from whatever name is held.
            bNeedPostLoadCleanup = true;
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// After loading, turns the saved sprite name back into an assigned sprite.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame) {
            AssignSprite(spriteName);
            base.PostLoadCleanup(theGame);
        }

    }
}
