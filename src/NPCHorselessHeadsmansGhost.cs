/*
 * An invulnerable floating ghost that runs a rhyme-and-reply conversation; conversationState holds
 * the current step. EncroachedBy picks the dialog to show when the hero bumps it, and
 * ProcessDialogResponse decides what the answer leads to. In the Academy, a first meeting runs
 * three rhymes in a row and then the ghost poofs away, while a returning hero gets one reminder
 * before it vanishes. In the boss level, PrepForArenaBattle sets up the arena opening, and
 * answering it starts an arena change. Each taunt answer then either raises
 * iNumPlayerCorrectAnswersThisBattle, with loot and another arena change, or punishes the hero;
 * the third correct answer starts the final battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// Saves store the state as its integer position, so reordering members, or adding any except
    /// at the end, changes what older saves load as. EncroachedBy and ProcessDialogResponse send
    /// None, ArenaCountingDown and the FinalConvo values to their default cases, which do nothing.
    /// </summary>
    public enum HorselessHeadsmansConversationState
    {
        None,
        FirstTimeInAcademy,
        RemoveMeOnDialogResponse,
        ArenaCountingDown,
        FirstConvo_01,
        FirstConvo_02,
        FinalConvo_00,
        FinalConvo_01,
        FinalConvo_02,
        Arena_FirstConvo,
        Arena_TauntingPlayer
    };

    public class NPCHorselessHeadsmansGhost : dmTownsmans
    {
        /// <summary>
        /// Set to the same index passed to SetCorrectResponse each time a rhyme dialog is built.
        /// </summary>
        public int iRhymeResponse = 0;
        /// <summary>
        /// Correct taunt answers in the current arena battle. The count picks the taunt, the tint
        /// and the bobbing speed, and at 3 it starts the final battle. PrepForArenaBattle resets it
        /// to 0 and saves keep it.
        /// </summary>
        public int iNumPlayerCorrectAnswersThisBattle = 0;
        /// <summary>
        /// A new ghost starts in FirstTimeInAcademy. EncroachedBy uses this state to choose between
        /// the Academy intro and the reminder.
        /// </summary>
        HorselessHeadsmansConversationState conversationState = HorselessHeadsmansConversationState.FirstTimeInAcademy;

        public NPCHorselessHeadsmansGhost() : base()
        {
            bDontSwapWithHero = true;
            // Any non-zero height turns on the sine bob in UpdateFloating.
            fFloatOffGroundHeight = 24f;
        }

        public void PrepForArenaBattle()
        {
            // Arena setup: clears the score, makes the next hero bump give the arena opening, pins
            // the ghost in place, and sets the visited flag so EncroachedBy skips the Academy
            // intro.
            iNumPlayerCorrectAnswersThisBattle = 0;
            conversationState = HorselessHeadsmansConversationState.Arena_FirstConvo;
            bNeverMoveUnlessToldToBySomeoneElse = true;
            wanderMode = NPCWanderMode.NWM_HOLD_STILL;

            dmGame theGame = dmUtilities.theGame;
            if (theGame.dungeonMans != null) theGame.dungeonMans.SetScriptVar_Old("has_visited_horseless_headsman", "yes");
        }

        protected override void UpdateFloating()
        {
            if (fFloatOffGroundHeight != 0)
            {
                // The offset is -40 plus a sine wave of amplitude 24, so at the default height it
                // swings between -64 and -16. The frequency is 0.25 cycles per unit of
                // dTotalGameSeconds times (correct answers + 1): one cycle every 4 units at 0,
                // every 2 at 1, and about every 1.33 at 2.
                iVerticalOffsetFromBottomOfSprite = -40 + (int) (  fFloatOffGroundHeight * Math.Sin(dmUtilities.theGame.dTotalGameSeconds * 6.28f * 0.25 * (iNumPlayerCorrectAnswersThisBattle + 1)));
            }
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            // These values are set again after base.Update on every call, so they hold whatever
            // the base update did.
            iGeneratedThreat = -10;
            bNeverMoveUnlessToldToBySomeoneElse = true;
            wanderMode = NPCWanderMode.NWM_HOLD_STILL;

            // The tint follows the score: orange after one correct answer, red after two. Other
            // counts leave whatever colour was last set.
            if (iNumPlayerCorrectAnswersThisBattle == 1)
            {
                characterColor = Color.Orange;
                bUseCharacterColorAnyway = true;
            }
            else if (iNumPlayerCorrectAnswersThisBattle == 2)
            {
                characterColor = Color.Red;
                bUseCharacterColorAnyway = true;
            }
        }

        protected override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            // Both damage overloads refill health and report 0 damage, so hits through either path
            // leave the ghost at full health.
            health = maxHealth;

            return 0;
        }

        public override int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            health = maxHealth;

            return 0;
        }

        public override void DamagedBy(dmActor attacker)
        {
            base.DamagedBy(attacker);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Non-hero encroachers get the base behaviour. For the hero the method returns false
            // after choosing a dialog.
            if (encroacher != theGame.dungeonMans)
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            dmHero hero = (dmHero) encroacher;
            // An empty visited flag means a first meeting: the intro plays, then the flag is set.
            // FirstTimeInAcademy_Convo itself moves the state on to FirstConvo_01.
            if (String.IsNullOrEmpty(hero.GetScriptVar("has_visited_horseless_headsman")))
            {
                FirstTimeInAcademy_Convo();
                hero.SetScriptVar_Old("has_visited_horseless_headsman", "yes");
            }
            else
            {
                switch (conversationState)
                {
                    // A ghost still in its starting state that meets a hero who already has the
                    // flag replays the intro if bNeverLeftAcademy is set. Otherwise it gives the
                    // reminder, whose answer removes the ghost. States without a case do nothing
                    // on a bump.
                    case HorselessHeadsmansConversationState.FirstTimeInAcademy:
                        if (hero.bNeverLeftAcademy)
                            FirstTimeInAcademy_Convo();
                        else
                            VisitingAcademy_Convo();
                        break;
                    case HorselessHeadsmansConversationState.Arena_FirstConvo:
                        SayFirstDialogInBattle();
                        break;
                    case HorselessHeadsmansConversationState.Arena_TauntingPlayer:
                        TauntPlayer();
                        break;
                    default:
                        break;
                }
            }

            return false;
        }

        private void FirstTimeInAcademy_Convo()
        {
            dmGame theGame = dmUtilities.theGame;
            // First link of the Academy chain. Each link stores its correct reply and the next
            // state: FirstConvo_01, then FirstConvo_02, then RemoveMeOnDialogResponse. Any reply
            // moves the chain on, whether or not it was the marked one.
            String sDialog = "Fear me, mans, and know dismay: \n\n ";
            sDialog += "I come to rule your holiday! \n\n ";
            sDialog += "Don't think to fight, or hope and pray,  \n\n ";

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = sDialog;

            dialog.iNumResponses = 3;

            dialog.dialogResponses[0] = "What the hell are you? Who let you in?";
            dialog.dialogResponses[1] = "A g-g-g-ghost!?";
            dialog.dialogResponses[2] = "Let's just fight and get this out of the way.";
            dialog.SetCorrectResponse(2);
            iRhymeResponse = 2;

            theGame.SpawnDialog(dialog);

            conversationState = HorselessHeadsmansConversationState.FirstConvo_01;
        }

        private void FirstTimeConvo_01()
        {
            dmGame theGame = dmUtilities.theGame;
            String sDialog = "My plans are vast, and are replete \n\n ";
            sDialog += "with tricksy tricks and simple treats! \n\n ";
            sDialog += "Challenge me, and face defeat!";

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = sDialog;

            dialog.iNumResponses = 3;
            dialog.dialogResponses[0] = "Well let's get it on then, less yappin' more scrappin'!";
            dialog.dialogResponses[1] = "You're probably not so hard to beat.";
            dialog.dialogResponses[2] = "Here? In the Academy? I mean the Headmaster is *right there*, have you seen him work?";
            dialog.SetCorrectResponse(1);
            iRhymeResponse = 1;

            theGame.SpawnDialog(dialog);
            conversationState = HorselessHeadsmansConversationState.FirstConvo_02;
        }

        private void FirstTimeConvo_02()
        {
            dmGame theGame = dmUtilities.theGame;
            String sDialog = "So much bravado you bring, \n\n ";
            sDialog += "but sucks for you: I've taken wing! \n\n ";
            // Last link of the intro chain; answering it sends ProcessDialogResponse down the
            // removal path.
            sDialog += "^3To find me you must face the King^7!";

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = sDialog;

            dialog.iNumResponses = 3;
            dialog.dialogResponses[0] = "I'll be there soon, it ain't no thing.";
            dialog.dialogResponses[1] = "Dungeonmens beat down royalty all the time, it's just what we do.";
            dialog.dialogResponses[2] = "You big translucent chicken! Where are you hiding and what loot do you drop?";
            dialog.SetCorrectResponse(0);
            iRhymeResponse = 0;

            theGame.SpawnDialog(dialog);
            conversationState = HorselessHeadsmansConversationState.RemoveMeOnDialogResponse;
        }

        private void VisitingAcademy_Convo()
        {
            dmGame theGame = dmUtilities.theGame;
            // Reminder for returning heroes; any reply removes this ghost from the level.
            String sDialog = "Hello again! I tell it true, \n\n ";
            sDialog += "a reminder of what you have to do: \n\n ";
            sDialog += "^3Find me 'fore this event is through!^7!";

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = sDialog;

            dialog.iNumResponses = 3;
            dialog.dialogResponses[0] = "Oh don't you worry your pretty little head. Which is all of you, I guess. A sort of full-body worry.";
            dialog.dialogResponses[1] = "Are you bored, hiding in your little monster hidey hole? Too bad!";
            dialog.dialogResponses[2] = "Won't be long before I crush you too!";
            dialog.SetCorrectResponse(2);
            iRhymeResponse = 2;

            theGame.SpawnDialog(dialog);
            conversationState = HorselessHeadsmansConversationState.RemoveMeOnDialogResponse;            
        }

        private void SayFirstDialogInBattle()
        {
            dmGame theGame = dmUtilities.theGame;
            // Arena opening. It goes through PrepareDelayedDialogBox with 10 instead of
            // SpawnDialog. It keeps the state at Arena_FirstConvo so the answer calls
            // StartArenaBattle, and it sets the visited flag again.
            String sDialog = "Oh ho! It seems you sang my song. \n\n ";
            sDialog += "I thought you daft, perhaps I'm wrong? \n\n ";
            sDialog += "But in my lair you won't last long!";

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = sDialog;

            dialog.iNumResponses = 3;
            dialog.dialogResponses[0] = "Step back ghost, I'm hella strong!";
            dialog.dialogResponses[1] = "Your evil ends this day, you translucent miscreant!";
            dialog.dialogResponses[2] = "Beesus? Seriously?";
            dialog.SetCorrectResponse(0);
            iRhymeResponse = 0;

            theGame.PrepareDelayedDialogBox(dialog, 10);
            conversationState = HorselessHeadsmansConversationState.Arena_FirstConvo;

            if (theGame.dungeonMans != null) theGame.dungeonMans.SetScriptVar_Old("has_visited_horseless_headsman", "yes");
        }

        /// <summary>
        /// Shared builder for taunts. The reply count comes from the list, the correct index goes
        /// to both the dialog and iRhymeResponse, and the state defaults to Arena_TauntingPlayer so
        /// the answer reaches HandlePlayerResponseToTaunt.
        /// </summary>
        private void CreateRhymeDialogBox(String rhymeText, List<String> responses, int correctResponse, HorselessHeadsmansConversationState newConversationState=HorselessHeadsmansConversationState.Arena_TauntingPlayer)
        {
            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = rhymeText;

            dialog.iNumResponses = responses.Count;
            for (int i = 0; i < responses.Count; i++)
            {
                dialog.dialogResponses[i] = responses[i];
            }
            dialog.SetCorrectResponse(correctResponse);
            iRhymeResponse = correctResponse;

            dmUtilities.theGame.SpawnDialog(dialog);
            conversationState = newConversationState;
        }

        private void TauntPlayer()
        {
            dmGame theGame = dmUtilities.theGame;

            // One and two correct answers get their own rhyme sets. Every other count, normally 0,
            // gets the opening taunt.
            if (iNumPlayerCorrectAnswersThisBattle == 1)
            {
                TauntPlayer_AfterOneSuccess();
            }
            else if (iNumPlayerCorrectAnswersThisBattle == 2)
            {
                TauntPlayer_AfterTwoSuccesses();
            }
            else
            {
                // A 1d20 roll below 11 (faces 1 to 10, half of them), or the debug flag, picks the
                // first set, with reply 0 correct. Otherwise the Ca-- set is used, with reply 2
                // correct. Both leave the state at Arena_TauntingPlayer.
                StringBuilder sbDialog = new StringBuilder();
                List<String> validResponses = new List<String>();

                // Starting rhyme, treating as opening lines
                if (dmUtilities.RollDice("1d20") < 11 || dmUtilities.Debug_ForceNewHalloweenRhymes)
                {
                    sbDialog.Append("Welcome to my sea of graves, \n\n ");
                    sbDialog.Append("this resting place of rogues and knaves, \n\n ");
                    sbDialog.Append("Now serve me as an undead slave: \n\n ");
                    sbDialog.Append("Ha-- ");

                    validResponses.Add("-- I hope your drops are worth this maze.");
                    validResponses.Add("-- I found you, now shut up and fight!");
                    validResponses.Add("* Say nothing, fold your arms and give your BEST Dungeonmans Stare *");

                    CreateRhymeDialogBox(sbDialog.ToString(), validResponses, 0);
                }
                // Alternate rhyme
                else
                {
                    sbDialog.Append("You've found me 'midst the crumbling gloom \n\n ");
                    sbDialog.Append("but now your soul I will consume! \n\n ");
                    sbDialog.Append("My final curse will seal your doom: \n\n ");
                    sbDialog.Append("Ca-- ");

                    dmDialogBox dialog = new dmDialogBox();
                    dialog.dialogInstigator = this;
                    dialog.strDialogText = sbDialog.ToString();

                    dialog.iNumResponses = 3;
                    dialog.dialogResponses[0] = "-- C-c-c-combo breaker!";
                    dialog.dialogResponses[1] = "-- you won't stand against my mighty Stremf!";
                    dialog.dialogResponses[2] = "-- shut your trap and get this Cyriro.";
                    dialog.SetCorrectResponse(2);
                    iRhymeResponse = 2;

                    theGame.SpawnDialog(dialog);
                    conversationState = HorselessHeadsmansConversationState.Arena_TauntingPlayer;
                }
            }
       }

        private void TauntPlayer_AfterOneSuccess()
        {
            dmGame theGame = dmUtilities.theGame;

            // Same even split as the opening taunt: the first set marks reply 2 correct and the
            // alternate marks reply 1.
            StringBuilder sbDialog = new StringBuilder();

            List<String> validResponses = new List<String>();

            // Second rhyme
            if (dmUtilities.RollDice("1d20") < 11 || dmUtilities.Debug_ForceNewHalloweenRhymes)
            {
                sbDialog.Append("You think you know my rhyming game? \n\n ");
                sbDialog.Append("You think you've got me figured out? \n\n ");
                sbDialog.Append("But no two poems are the same, \n\n ");
                sbDialog.Append("Ca-- \n\n ");

                validResponses.Add("-- I wanna fight, these words are lame.");
                validResponses.Add("-- shut up come here so I can hit you with my sword.");
                validResponses.Add("-- rhyming duels are what I'm about!");

                CreateRhymeDialogBox(sbDialog.ToString(), validResponses, 2);
            }
            // Alternate lines
            else
            {
                sbDialog.Append("It seems that you have got the jist, \n\n ");
                sbDialog.Append("and while that took me by surprise; \n\n ");
                sbDialog.Append("My tactics will begin to twist! \n\n ");
                sbDialog.Append("Ca-- \n\n ");

                dmDialogBox dialog = new dmDialogBox();
                dialog.dialogInstigator = this;
                dialog.strDialogText = sbDialog.ToString();

                dialog.iNumResponses = 3;
                dialog.dialogResponses[0] = "-- your vile plan has surely missed!";
                dialog.dialogResponses[1] = "-- are those TEARS I see within your eyes?";
                dialog.dialogResponses[2] = "-- your doom is finally nigh! ";
                dialog.SetCorrectResponse(1);
                iRhymeResponse = 1;

                theGame.SpawnDialog(dialog);
                conversationState = HorselessHeadsmansConversationState.Arena_TauntingPlayer;
            }
        }

        private void TauntPlayer_AfterTwoSuccesses()
        {
            dmGame theGame = dmUtilities.theGame;

            // Both sets mark reply 1 correct. A correct answer here is normally the third, which
            // starts the final battle.
            StringBuilder sbDialog = new StringBuilder();
            List<String> validResponses = new List<String>();

            // Third rhyme
            if (dmUtilities.RollDice("1d20") < 11 || dmUtilities.Debug_ForceNewHalloweenRhymes)
            {
                sbDialog.Append("You persist, you vile worm! \n\n ");
                sbDialog.Append("Insect! Vermin! Worthless germ! \n\n ");

                sbDialog.Append("Behold, my power nears it's peak, \n\n ");
                sbDialog.Append("You'll kneel to me, you'll beg and squirm, \n\n ");
                sbDialog.Append("For the touch of death you'll yearn, \n\n");
                sbDialog.Append("Wh-- \n\n ");

                validResponses.Add("-- your prattle makes my stomach churn.");
                validResponses.Add("-- your taunting game is rather weak.");
                validResponses.Add("-- you're just no good at slinging burns.");

                CreateRhymeDialogBox(sbDialog.ToString(), validResponses, 1);
            }
            // Alternates
            else
            {
                sbDialog.Append("Truly you have raised my ire! \n\n ");
                sbDialog.Append("Perhaps my planned approach was faulty? \n\n ");
                sbDialog.Append("But I'm a ghost, I never tire. \n\n ");
                sbDialog.Append("This curse will sear your soul with fire! \n\n ");
                sbDialog.Append("Ca-- ");

                dmDialogBox dialog = new dmDialogBox();
                dialog.dialogInstigator = this;
                dialog.strDialogText = sbDialog.ToString();

                dialog.iNumResponses = 3;
                dialog.dialogResponses[0] = "-- these pumpkins sure are ORANGE! Ha!";
                dialog.dialogResponses[1] = "-- 'truly', must you be so salty?";
                dialog.dialogResponses[2] = "-- your plans are trash you filthy liar! ";
                dialog.SetCorrectResponse(1);
                iRhymeResponse = 1;

                theGame.SpawnDialog(dialog);
                conversationState = HorselessHeadsmansConversationState.Arena_TauntingPlayer;
            }
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            // The state was set when the answered dialog was shown, so this switch decides what
            // the answer leads to. States without a case ignore the reply.
            switch (conversationState)
            {
                default:
                    break;

                case HorselessHeadsmansConversationState.RemoveMeOnDialogResponse:
                    {
                        // Removal path for both Academy chains: a poof appears at the ghost's
                        // location, then the ghost leaves the game.
                        dmEmitter poofEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
                        poofEmitter.Location = this.Location;
                        RemoveMeFromGame(theGame);
                    }
                    break;

                case HorselessHeadsmansConversationState.FirstConvo_01:
                    FirstTimeConvo_01();
                    break;

                case HorselessHeadsmansConversationState.FirstConvo_02:
                    FirstTimeConvo_02();
                    break;

                case HorselessHeadsmansConversationState.Arena_FirstConvo:
                    StartArenaBattle();
                    break;

                case HorselessHeadsmansConversationState.Arena_TauntingPlayer:
                    HandlePlayerResponseToTaunt();
                    break;
            }
        }

        private void StartArenaBattle()
        {
            dmGame theGame = dmUtilities.theGame;
            // The as cast gives null unless the current level is a dmDungeonLevel_HeadsmanBoss,
            // and the last call uses it, so this path expects that level.
            dmDungeonLevel_HeadsmanBoss bossLevel = theGame.theCurrentLevel as dmDungeonLevel_HeadsmanBoss;

            dmEmitter poofEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
            poofEmitter.Location = Location;

            // The ghost is hidden and switched to taunting before the arena change starts after
            // 0.05, so the first bump after the change gives a taunt.
            bDontDrawMe = true;
            conversationState = HorselessHeadsmansConversationState.Arena_TauntingPlayer;

            bossLevel.BeginChangeArenas(0.05f, true);
        }

        /// <summary>
        /// Public entry to the arena opening. It also sets the state back to Arena_FirstConvo and
        /// sets the visited flag.
        /// </summary>
        public void StartArenaDialog()
        {
            SayFirstDialogInBattle();
        }

        private void HandlePlayerResponseToTaunt()
        {
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel_HeadsmanBoss bossLevel = theGame.theCurrentLevel as dmDungeonLevel_HeadsmanBoss;

            // A correct answer raises the score; a wrong one never lowers it, but punishes the
            // hero and changes arenas with false instead of true.
            if (theGame.bLastDialogWasCorrect)
            {
                ++iNumPlayerCorrectAnswersThisBattle;
                // Third correct answer: the music fades out and four explosion emitters anchored
                // to the ghost start at delays 0, 0.25, 0.5 and 0.75. A bolt strikes from 20 units
                // above, and the ghost shakes and is juggled now and again later, before the final
                // battle begins.
                if (iNumPlayerCorrectAnswersThisBattle == 3)
                {
                    dmAudio.FadeOut();
                    for (float timer = 0; timer < 1; timer += 0.25f)
                    {
                        dmEmitter p = theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
                        p.Location = this.Location;
                        p.SetAnchorActor(this);
                        p.SetStartDelay(timer);
                    }
                    dmUtilities.CreateLightningBolt(new Vector2(Location.X, Location.Y - 20), Location, 0.5f, Color.OrangeRed);

                    fActorShake = 2;
                    JuggleMe(8);
                    theGame.PrepareDelayedJuggle(this, 30, "foomsplosion_impact_emitter", 0.5f);

                    bossLevel.BeginFinalBattle();
                }
                else
                {
                    // First and second correct answers: the second also fades the music. Each
                    // tosses five items rolled from tt_purple_recovery_items onto nearby tiles,
                    // then changes arenas after 1.5.
                    if (iNumPlayerCorrectAnswersThisBattle == 2)
                    {
                        dmAudio.FadeOut();
                    }
                    dmAudio.PlayFX("cosmic_upgrade");
                    for (int i = 0; i < 5; ++i)
                    {
                        String itemName = dmUtilities.RollOnTable("tt_purple_recovery_items", 0);
                        WorldTile tossDest = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
                        dmItem loot = theGame.SpawnItemFromArchetype(itemName);
                        dmUtilities.TossLoot(Location, tossDest.Location, loot);
                    }

                    dmEmitter poofEmitter = theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
                    poofEmitter.Location = this.Location;
                    poofEmitter.SetAnchorActor(this);

                    dmUtilities.CreateLightningBolt(new Vector2(Location.X, Location.Y - 20), Location, 0.5f, Color.OrangeRed);

                    fActorShake = 2;
                    JuggleMe(5);

                    bossLevel.BeginChangeArenas(1.5f, true);
                }
            }
            else
            {
                dmUtilities.Halloween_PunishPlayerForWrongAnswer();
                bossLevel.BeginChangeArenas(1.5f, false);
            }
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // The ghost's element is written before the base data, matching ReadFromSaveGame,
            // which reads its own element first and then calls the base reader. Only the state, as
            // an int, and the score are stored; iRhymeResponse is not.
            writer.WriteStartElement("NPCHorselessHeadsmansGhost");
            writer.WriteElementString("convostate", ((int)conversationState).ToString());
            writer.WriteElementString("correctsofar", iNumPlayerCorrectAnswersThisBattle.ToString());

            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // If the reader is not on this ghost's element, nothing is read here and the base
            // reader takes over. Otherwise children are read until the end tag, unknown ones are
            // skipped, and ReadEndElement moves past the element before the base reads.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "NPCHorselessHeadsmansGhost")
            {
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name.ToLowerInvariant())
                    {
                        case "convostate":
                            // The stored integer is cast straight back to the enum, so it only
                            // means the same state if the member order matches the one used at
                            // save time.
                            conversationState = (HorselessHeadsmansConversationState) dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "correctsofar":
                            iNumPlayerCorrectAnswersThisBattle = reader.ReadElementContentAsInt();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
