/*
 * Defines dungeon traps that sit on tiles, can be found through dungeon-sense rolls, and launch a
 * special power or hazard when a creature triggers them. Each trap's settings are read from an
 * entity definition by BuildFromEntityDef, copied onto spawned instances by InitFromArchetype, and
 * its live state is written to and read back from the XML save game in matching order. Each turn
 * Update runs UpdateTrapLogic once, during the trap-action phase, for detection, cooldown and
 * range or rectangle triggering. Triggering calls SpringTrap, which reveals the trap, fires its
 * power and then calls DisableTrap. dmThrowTrap also spawns a hazard from a nearby wall,
 * dmRotatingThrowTrap fires on a rotating timer, and dmOscillatingTrap switches on and off, firing
 * every round it is on.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Drawing;

namespace DungeonMans
{
    /// <summary>
    /// A trap that damages/hazes anyone who steps on it.
    /// </summary>
    public class dmTrap : dmUsableActor
    {
        /// <summary>
        /// The name of the sprite to use when the trap is armed.
        /// </summary>
        public string sprite_armed_name;
        /// <summary>
        /// The name of the sprite to use when the trap is sprung.
        /// </summary>
        public string sprite_sprung_name;

        /// <summary>
        /// The sprite to use when the trap is armed / waiting.
        /// </summary>
        private dmSprite sprite_armed;
        /// <summary>
        /// The sprite to use when the trap has been sprung.
        /// </summary>
        private dmSprite sprite_sprung;

        /// <summary>
        /// Should creatures that are not heroes or followers trigger this trap?
        /// </summary>
        public bool bTriggeredByNonHeroes;

        /// <summary>
        /// Should AI creatures that step on the trap alert (aggro) the heroes?
        /// </summary>
        public bool bAlertDialog;

        /// <summary>
        /// Can heroes disarm this trap?
        /// </summary>
        public bool bCanBeDisarmed;

        /// <summary>
        /// Is this trap hidden?
        /// </summary>
        public bool bHidden;

        /// <summary>
        /// Has the trap already been triggered (and the trigger is on cool down?)
        /// </summary>
        public bool bSprung;        
        
        /// <summary>
        /// Can this trap ever be retriggered?
        /// </summary>
        public bool bRepeatable;

        /// <summary>
        /// Rounds to wait after a retriggerable trap is sprung before its re-armed.
        /// </summary>
        public int iCooldown;
        /// <summary>
        /// Current cooldown (internal countdown)
        /// </summary>
        private int iCooldownLeft;

        /// <summary>
        /// What type of damage does this trap do?
        /// </summary>
        public string trapDamageString;

        /// <summary>
        /// Detection chance from 30 points away.  This will be affected by the heroes dungeon sense.
        /// </summary>
        public int iDetectChance;

        /// <summary>
        /// Read from the "detectdistance" key and copied from the archetype; the constructor sets
        /// it to 1.
        /// </summary>
        public int iDetectDistance;

        /// <summary>
        /// Name of the power to use when sprung.
        /// </summary>
        public string strPowerToUse;

        /// <summary>
        /// Is disarming an option in the trap dialog?
        /// </summary>
        private bool bDisarmInDialog;

        /// <summary>
        /// How far away does this trap trigger?
        /// </summary>
        public int iTrapTriggerRange;

        /// <summary>
        /// An optional rectangle to specify and area of effect for a more complex trap
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle rectTrapTrigger;

        /// <summary>
        /// Rounds to wait until the next trap detection attemp.  This reduces the likelihood that
        /// a player will find a trap by "hammering" on the detect key.  It emulates how a rogue
        /// search for traps.
        /// </summary>
        public int iRoundsUntilNextDetectionAttempt;

        /// <summary>
        /// Color to display.
        /// </summary>
        public Microsoft.Xna.Framework.Color            baseColor;

        /// <summary>
        /// CD_MAX means no forced direction. Any other value makes dmThrowTrap.SpringTrap search
        /// only that direction. It is saved as its integer value.
        /// </summary>
        public CompassDirection dirForcedDirection = CompassDirection.CD_MAX;

        /// <summary>
        /// Set once UpdateTrapLogic has run in the current trap-action phase and cleared by
        /// EndOfTurnRecovery, so the trap acts at most once per turn; UpdateComplete reports it.
        /// </summary>
        protected bool bHaveTakenTrapAction;

        /// <summary>
        /// Defaults give a hidden, disarmable trap that only heroes trigger and that neither blocks
        /// tile entry nor takes damage. With the detection counter at 4, the first roll comes on
        /// the fifth AttemptDetection call, as the counter goes 3, 2, 1, 0 and then -1.
        /// </summary>
        public dmTrap()
        {
            bHidden = true;
            bSprung = false;
            bTriggeredByNonHeroes = false;
            bAlertDialog = false;
            bCanBeDisarmed = true;
            iDetectChance = 100;
            iDetectDistance = 1;
            bCanTakeDamage = false;
            bRepeatable = false;
            iCooldown = 0;
            iCooldownLeft = 0;
            iRoundsUntilNextDetectionAttempt = 4;
            bBlockTileEntry = false;
        }

        /// <summary>
        /// Walks every key/value pair, lowercasing the key and, before parsing, the value. Keys not
        /// listed are ignored here, and the same definition is then handed to the base class.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string keyName = null, keyValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref keyName, ref keyValue) == true)
            {
                keyName = keyName.ToLowerInvariant();
                switch (keyName)
                {
                    case "starthidden":
                        {
                            bHidden = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                            // A trap that starts hidden is also left undrawn until RevealTrap
                            // clears both flags.
                            bDontDrawMe = bHidden;

                        }
                        break;


                    case "nonheroes":
                        {
                            bTriggeredByNonHeroes = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                        }
                        break;

                    case "alert":
                        {
                            bAlertDialog = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                        }
                        break;

                    case "candisarm":
                        {
                            bCanBeDisarmed = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                        }
                        break;

                    case "damage":
                        {
                            trapDamageString = keyValue.ToLowerInvariant();
                        }
                        break;

                    case "detectchance":
                        {
                            iDetectChance = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());
                        }
                        break;

                    case "detectdistance":
                        {
                            iDetectDistance = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());
                        }
                        break;

                    case "repeatable":
                        {
                            this.bRepeatable = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                        }
                        break;
                    case "cooldown":
                        {
                            iCooldown = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());
                        }
                        break;
                    case "sprite_armed":
                        {
                            sprite_armed_name = keyValue.ToLowerInvariant();
                            // The armed sprite also becomes the actor's initial sprite name.
                            spriteName = sprite_armed_name;
                        }
                        break;
                    case "sprite_sprung":
                        {
                            sprite_sprung_name = keyValue.ToLowerInvariant();

                        }
                        break;
                    case "power":
                        {
                            strPowerToUse = keyValue.ToLowerInvariant();
                        }
                        break;
                    case "triggerrange":
                        {
                            this.iTrapTriggerRange = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());
                        }
                        break;
                    case "drawcolor":
                        {
                            // Expects "r,g,b" or "r,g,b,a" in decimal bytes, so "255,128,0" gives
                            // opaque orange with alpha 255. byte.Parse throws on a part outside
                            // 0-255, and indexing throws if fewer than three parts are given.
                            string[] split = keyValue.ToLowerInvariant().Split(',');
                            baseColor = new Microsoft.Xna.Framework.Color();
                            baseColor.R = byte.Parse(split[0]);
                            baseColor.G = byte.Parse(split[1]);
                            baseColor.B = byte.Parse(split[2]);
                            if (split.Length > 3)
                                baseColor.A = byte.Parse(split[3]);
                            else
                                baseColor.A = 255;

                        }
                        break;
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// The cast requires the archetype to be a dmTrap. Configuration and the sprung flag are
        /// copied, and the sprite name is picked to match that sprung state. The remaining
        /// cooldown, detection counter and forced direction are not copied here.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmTrap archetype = (dmTrap)_arc;

            bTriggeredByNonHeroes = archetype.bTriggeredByNonHeroes;
            bAlertDialog = archetype.bAlertDialog;
            bCanBeDisarmed = archetype.bCanBeDisarmed;
            bRepeatable = archetype.bRepeatable;
            iCooldown = archetype.iCooldown;
            bHidden = archetype.bHidden;
            trapDamageString = archetype.trapDamageString;
            iDetectChance = archetype.iDetectChance;
            iDetectDistance = archetype.iDetectDistance;
            sprite_armed_name = archetype.sprite_armed_name;
            sprite_sprung_name = archetype.sprite_sprung_name;
            bSprung = archetype.bSprung;
            if (bSprung == true)
                this.spriteName = sprite_sprung_name;
            else
                spriteName = sprite_armed_name;
            strPowerToUse = archetype.strPowerToUse;
            iTrapTriggerRange = archetype.iTrapTriggerRange;
            rectTrapTrigger = archetype.rectTrapTrigger;
            baseColor = archetype.baseColor;

            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Writes this class's state as its own element before the base class writes its own, and
        /// ReadFromSaveGame expects exactly that order. Booleans use bool.ToString and the
        /// direction is stored as an integer.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmTrap");
            writer.WriteElementString("bHidden", bHidden.ToString());
            writer.WriteElementString("bSprung", bSprung.ToString());
            writer.WriteElementString("bRepeatable", bRepeatable.ToString());
            writer.WriteElementString("iCooldownLeft", iCooldownLeft.ToString());
            writer.WriteElementString("forced_direction", ((int)dirForcedDirection).ToString());
            writer.WriteElementString("rect", "1");
            writer.WriteElementString("rectx", rectTrapTrigger.X.ToString());
            writer.WriteElementString("recty", rectTrapTrigger.Y.ToString());
            writer.WriteElementString("rectw", rectTrapTrigger.Width.ToString());
            writer.WriteElementString("recth", rectTrapTrigger.Height.ToString());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Only consumes input when the reader sits on this class's element. Otherwise the
            // reader is left unmoved for the base class.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTrap")
            {
                // Moves from the start tag onto the first child element.
                reader.Read();
                string elementName;
                // Each case must consume exactly one whole element through a ReadElementContentAs
                // call, which also advances the reader; otherwise this loop would never reach the
                // end tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    elementName = reader.Name.ToLowerInvariant();

                    switch (elementName)
                    {
                        case "bhidden":
                            {
                                bHidden = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            }
                            break;
                        case "bsprung":
                            {
                                bSprung = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            }
                            break;
                        case "brepeatable":
                            {
                                bRepeatable = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());


                            }
                            break;
                        case "icooldownleft":
                            {
                                iCooldownLeft = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            }
                            break;
                        case "forced_direction":
                            {
                                int iTemp = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                                dirForcedDirection = (CompassDirection)iTemp;
                            }
                            break;
                        case "rectx":
                            {
                                rectTrapTrigger.X = reader.ReadElementContentAsInt();
                            }
                            break;
                        case "recty":
                            {
                                rectTrapTrigger.Y = reader.ReadElementContentAsInt();
                            }
                            break;
                        case "rectw":
                            {
                                rectTrapTrigger.Width = reader.ReadElementContentAsInt();
                            }
                            break;
                        case "recth":
                            {
                                rectTrapTrigger.Height = reader.ReadElementContentAsInt();
                            }
                            break;



                        // Unknown children are consumed and ignored, including the "rect" marker
                        // that WriteToSaveGame emits.
                        default:
                            {
                                // Read it and discard it
                                reader.ReadElementContentAsString();
                            }
                            break;


                    }
                }
                // Consumes the closing tag so the base class starts on its own element.
                reader.ReadEndElement();


                // Keeps drawing in step with the restored hidden state.
                bDontDrawMe = bHidden;


            }

            base.ReadFromSaveGame(reader, theGame);
        }


        /// <summary>
        /// Roll for a detection attempt when it's due, then wait 1d6+8 rounds before the next one.
        /// </summary>
        public virtual void AttemptDetection()
        {
            // Works on the global game and its hero rather than on parameters, so it assumes a
            // hero exists; UpdateTrapLogic checks for one before calling.
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;
            dmDungeonLevel level = (dmDungeonLevel)theGame.theCurrentLevel;

            iRoundsUntilNextDetectionAttempt--;
            if (iRoundsUntilNextDetectionAttempt < 0)
            {
                // Adding 9 to 14 rounds to the current -1 leaves 8 to 13, so the next roll comes 9
                // to 14 calls later.
                iRoundsUntilNextDetectionAttempt += dmUtilities.RollDice("1d6+8");
                int iDescionSense = hero.GetDungeonSenseScore();
                int iMyRoll = dmUtilities.RollDice("1d100");
                // The hero's dungeon-sense score is added to 1d100, and a total above 90 reveals
                // the trap. For example, a sense of 20 needs a roll of 71 or more.
                if (iDescionSense + iMyRoll > 90)
                    RevealTrap(hero, theGame);
            }

        }

        /// <summary>
        /// Let traps know they have the ability to act again.
        /// </summary>
        public override void EndOfTurnRecovery()
        {
            // Clearing the flag lets Update run the trap logic again in the next trap-action
            // phase.
            bHaveTakenTrapAction = false;
            base.EndOfTurnRecovery();
        }

        /// <summary>
        /// Done once the trap has taken its action this turn.
        /// </summary>
        /// <returns></returns>
        public override bool UpdateComplete()
        {
            return bHaveTakenTrapAction;

        }

        /// <summary>
        /// Detection success - remove the hide and show the trap.
        /// * Currently without a user interface or any type of sound effect.
        /// </summary>
        public virtual void RevealTrap(dmCreature viewer, dmGame theGame)
        {
            // Only the first successful reveal logs the message and shows the orange "!!" text;
            // later calls find bHidden false and do nothing.
            if (bHidden == true)
            {
                bHidden = false;
                bDontDrawMe = false;
                dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;
                theLevel.AddDungeonSenseMessage(viewer.Name + " detects " + this.Name, 1);
                theGame.CreateFloatingText("!!", false, EvlatroColor.Orange, this.Location, 3.0, 64);
            }
        }

        /// <summary>
        /// A permanent disable, which a successful disarm uses, removes the trap at once. Otherwise
        /// the trap is marked sprung only if it is not repeatable or has a cooldown. A repeatable
        /// trap with zero cooldown stays armed and can fire again, although it still shows the
        /// sprung sprite.
        /// </summary>
        public virtual void DisableTrap(dmCreature disarmer, dmGame theGame, bool bPermanently)
        {


            if (bPermanently == true)
            {
                RemoveMeFromGame(theGame);
                return;
            }

            // If it's not repeatable, were done, flag it
            if (bRepeatable == false || this.iCooldown > 0)
            {
                // UpdateTrapLogic then counts iCooldownLeft down and removes or resets the trap. A
                // non-repeatable trap with cooldown 0 goes from 0 to -1 on the next update and is
                // removed.
                bSprung = true;
            }

            //set the sprite to the sprung state
            sprite_sprung = theGame.theRenderer.GetSpriteByName(sprite_sprung_name);
            // The sprite is looked up by name each time rather than cached ahead of time.
            AssignSprite(sprite_sprung);

            // Start the cool down timer
            if (this.iCooldown > 0)
                iCooldownLeft = iCooldown;
        }


        /// <summary>
        /// Clears the sprung flag and the remaining cooldown and restores the armed sprite. After
        /// that, the range and rectangle checks in the same UpdateTrapLogic call can spring the
        /// trap again.
        /// </summary>
        public virtual void ResetTrap(dmGame theGame)
        {
            //set the sprite to the armed state
            bSprung = false;
            iCooldownLeft = 0;
            sprite_armed = theGame.theRenderer.GetSpriteByName(sprite_armed_name);
            AssignSprite(sprite_armed);

        }

        public void DoSpecialAttack(LocValue endLoc, string specialAttackArc, dmGame theGame)
        {

            // The name must refer to a special power archetype: a missing one makes this return
            // quietly, while a non-power archetype fails the cast. The power starts at the trap's
            // own location, with the trap as its source.
            dmSpecialPower    sp = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(specialAttackArc);
            if (sp == null)
                return;
            sp.LaunchSpecialPower(this, this.Location, endLoc, theGame);
   
            
        }



        /// <summary>
        /// Does the disarming creautre succeed in disarming the trap.
        /// </summary>
        private bool AttemptDisarm(dmHero disarmer, dmGame theGame)
        {

            // Rolls the hero's gadget value as a skill check, and success removes the trap from
            // the game through a permanent DisableTrap.
            int iGadget = disarmer.GetGadgetValue();
            bool success = dmUtilities.RollSkillCheck(disarmer, iGadget, theGame);

            if (success == true)
            {
                DisableTrap(disarmer, theGame, true);
                return true;
            }

            return false;

        }


        /// <summary>
        /// Jumping always succeeds.
        /// </summary>
        private bool AttemptJump(dmHero jumper, dmGame theGame)
        {
            // Because this always succeeds, the jump branch in ProcessDialogResponse always lands
            // past the trap.
            return true;
        }

        /// <summary>
        /// Show the disarm and/or jump dialog box.
        /// </summary>
        private void TrapDialog(dmHero victim, dmGame theGame)
        {
            // ProcessDialogResponse switches on the slot index, so the order of these three
            // responses matters.
            string[] dialogResponses = new string[3];

            // If the hero can't disarm, just give them the option to jump.
            if (victim.GetGadgetValue() <= 0 || bCanBeDisarmed == false)
            {
                dialogResponses[0] = "Just man your way through.";
                // Slot 0 has two meanings, and bDisarmInDialog records which one was offered.
                // ProcessDialogResponse reads it later to choose between disarming and walking
                // through.
                bDisarmInDialog = false;
            }
            else
            {
                dialogResponses[0] = "Disarm the trap.";
                bDisarmInDialog = true;
            }
            //setup the action
            dialogResponses[1] = "Jump over the trap.";
            dialogResponses[2] = "Wimp out and turn back.";

            dmDialogBox newDialog = new dmDialogBox(this, "^1TRAP: ^3" + this.Name + "^7", dialogResponses);
            newDialog.bUseSmallBox = true;

            dmUtilities.SpawnDialogBox(newDialog);

        }

        /// <summary>
        /// User chose something from the dialog menu.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            // Handles the choice made in the dialog that TrapDialog opened, always acting on the
            // game's hero.
            dmActor theHero = theGame.dungeonMans;
            WorldTile endTile;
            switch (iResponseNum)
            {
                case 0:// power through
                    {
                        if (bDisarmInDialog == true)
                        {
                            theGame.AddStringToLog("You disarm!", null, false);
                            if (AttemptDisarm(theGame.dungeonMans, theGame))
                            {
                                theGame.AddStringToLog("You successfully disarmed the ^3" + this.Name + "^7!", null, false);
                            }
                            else
                            {
                                // A failed disarm knocks the hero onto the trap's own tile.
                                theGame.AddStringToLog("You got too close and tripped it.", null, false);
                                WorldTile t = theGame.theCurrentLevel.GetTile(this.Location);
                                dmUtilities.CreatureSpecialMovement(theHero, t, 5.0f, theGame, SpecialMovementType.Knockback, false, theHero);


                            }

                        }
                        else
                        {
                            theGame.AddStringToLog("You power through!", null, false);

                    
                     

                            WorldTile t = theGame.theCurrentLevel.GetTile(this.Location);
                            // Without a disarm option, slot 0 dashes the hero straight onto the
                            // trap's tile.
                            dmUtilities.CreatureSpecialMovement(theHero, t, 5.0f, theGame, SpecialMovementType.Dash, false, theHero);



                        }


                        

                    }
                    break;

                case 1:// jump 
                    {
                        theGame.AddStringToLog("You jump!", null, false);
                        if (AttemptJump(theGame.dungeonMans, theGame))
                        {
                            // Doubles the step from the hero to the tile they tried to enter. With
                            // the hero at (5,5) moving to (6,5), the step (1,0) becomes (2,0), so
                            // the hero lands on (7,5), past the trap.
                            Vector2 movingToOver = theGame.dungeonMans.desiredLocation - theHero.Location;

                            movingToOver *= 2;
                            movingToOver = theHero.Location + movingToOver;

                            endTile = theGame.theCurrentLevel.GetTile(movingToOver);

                        }
                        else
                            endTile = theGame.theCurrentLevel.GetTile(this.Location);

                        dmUtilities.CreatureSpecialMovement(theHero, endTile, 5.0f, theGame, SpecialMovementType.Jump, false, theHero);
                    }
                    break;
                case 2:// flee 

                    // Fleeing only logs a message. The hero stays where they were, because
                    // EncroachedBy returned false.
                    theGame.AddStringToLog("You flee!", null, false);
                    break;
            }

            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        /// <summary>
        /// An armed, visible trap whose "alert" flag is set opens the dialog for a hero and returns
        /// false instead of asking the base class, and the chosen response then moves the hero.
        /// Hidden or sprung traps, non-heroes and traps without the flag get the base behaviour.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // If the trap is not hidden and not disarmed - alert the player and 
            // offer a chance to disarm or jump over it.
            if (bSprung == false && bHidden == false && encroacher is dmHero && bAlertDialog == true)
            {
                TrapDialog((dmHero)encroacher, theGame);
                return false;

            }
            else
                return base.EncroachedBy(encroacher, theGame);


        }

        public virtual void SpringTrap(dmCreature victim, dmGame theGame)
        {

            // The trap is revealed before its power fires, and DisableTrap runs last so the sprite
            // and cooldown reflect the firing.
            theGame.AddStringToLog("^3" + victim.Name + " has sprung a " + Name + "!^7");
            RevealTrap(victim, theGame);

            // If there's a special attack - do it.
            if (strPowerToUse != null)
            {
                // The power is aimed at the trap's own location, so its start and end points are
                // the same.
                DoSpecialAttack(this.Location, strPowerToUse, theGame);

            }

            DisableTrap(victim, theGame, false);

        }



        /// <summary>
        /// Heroes always set off an armed trap they stand on, while other creatures do so only when
        /// "nonheroes" is set. The base class is called in every case.
        /// </summary>
        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            if (bSprung == false && stander is dmCreature)
            {
                // SPRUNG

                if (stander is dmHero || this.bTriggeredByNonHeroes == true)
                    SpringTrap((dmCreature)stander, theGame);
            }





            return base.StandingOn(stander, theGame, vMoveDirection);
        }

        public override void SeenBy(dmCreature viewer, dmGame theGame)
        {

            base.SeenBy(viewer, theGame);
        }

        /// <summary>
        /// How a trap updates internal logic when time passes after 1 player movement
        /// </summary>
        public virtual void UpdateTrapLogic(dmGame theGame)
        {
            // judging if traps are seen should be per round...
            if (bHidden == true && theGame.dungeonMans != null)
            {
                // Detection is rolled only while the trap is hidden and a hero exists, and
                // AttemptDetection's own counter spaces the rolls out.
                AttemptDetection();

            }

            // COOLDOWN?
            if (bSprung == true)
            {
                // A trap sprung during this call's trigger checks only starts counting down on the
                // next call. With cooldown 3, it reads 2, 1 and then 0 over the next three
                // updates, when it is reset or removed.
                iCooldownLeft--;
                if (iCooldownLeft <= 0)
                {
                    if (bRepeatable == true)
                        ResetTrap(theGame);
                    else
                        RemoveMeFromGame(theGame);

                }

            }
            // SPRINGOO
            if (!bSprung)
            {

                // Look for anyone nearby (in LOS) that would trigger this trap
                if (iTrapTriggerRange > 0)
                {
                    // Only the first qualifying creature in line of sight and range springs the
                    // trap, which is why the loop breaks.
                    List<dmCreature> nearbyCrowd = dmUtilities.GetAllCreaturesInLOSAndRange(this.Location, iTrapTriggerRange);
                    foreach (dmCreature creature in nearbyCrowd)
                    {
                        if ((creature is dmHero || this.bTriggeredByNonHeroes == true))
                        {
                            SpringTrap(creature, theGame);
                            break;
                        }
                    }

                }


                // Look for anyone in our rect
                if (rectTrapTrigger != null)
                {
                    List<dmCreature> creaturesInRect = new List<dmCreature>();
                    // Right and Bottom are X+Width and Y+Height and both ends are inclusive. A
                    // rectangle at (3,4) with width 2 and height 1 scans x 3 to 5 and y 4 to 5,
                    // six tiles.
                    for (int x = rectTrapTrigger.Left; x <= rectTrapTrigger.Right; x++)
                    {
                        for (int y = rectTrapTrigger.Top; y <= rectTrapTrigger.Bottom; y++)
                        {
                            WorldTile t = theGame.theCurrentLevel.GetTile(x, y);
                            if (t != null)
                            {
                                foreach (dmObject obj in t.ContainedObjects())
                                {
                                    dmCreature c = obj as dmCreature;
                                    if (c != null)
                                    {

                                        // Stops a creature found on more than one scanned tile
                                        // from being listed twice.
                                        if (creaturesInRect.Contains(c) == false)
                                            creaturesInRect.Add(c);
                                    }
                                }
                            }

                        }
                    }

                    if (creaturesInRect.Count > 0)
                    {
                        foreach (dmCreature c2 in creaturesInRect)
                        {
                            // As with the range check, only the first qualifying creature springs
                            // the trap.
                            if (c2 is dmHero || this.bTriggeredByNonHeroes == true)
                            {
                                SpringTrap(c2, theGame);
                                break;
                            }
                        }


                    }
                }


            }





        }
        public override void Update(dmGame theGame)
        {
            // Runs the logic only on world-update ticks during the trap-action phase, and only
            // once until EndOfTurnRecovery clears the flag.
            if (theGame.bUpdateWorldThisTick == true && bHaveTakenTrapAction == false
                && theGame.gamePhase == GameTurnPhase.TrapAction)
            {
                UpdateTrapLogic(theGame);
                bHaveTakenTrapAction = true;
            }
            base.Update(theGame);
        }



        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            Microsoft.Xna.Framework.Color drawColor = new Microsoft.Xna.Framework.Color();
            // The brightness pulses from 0.7 to 1.3 over one cycle. Channels scaled above 255
            // are held at 255.
            glowEffectTimer += (float)theGame.GameUpdateFrameDeltaTime * 0.25f;
            // Multiplying by 6.28 makes one full sine cycle each time the timer advances by about
            // 1, which takes 4 units of frame delta time at the 0.25 rate. A red value of 200
            // ranges from 140 to 260, and the top of that range is held at 255.
            float baseGlow = (float)Math.Sin(glowEffectTimer * 6.28);
            baseGlow *= 0.30f;
            baseGlow += 1.0f;
            drawColor.R = (byte)Math.Min(255f, this.baseColor.R * baseGlow);
            drawColor.G = (byte)Math.Min(255f, this.baseColor.G * baseGlow);
            drawColor.B = (byte)Math.Min(255f, this.baseColor.B * baseGlow);
            drawColor.A = (byte)Math.Min(255f, this.baseColor.A * baseGlow);
            theRenderer.DrawActor(this, drawColor);

        }

    }

    /// <summary>
    /// this one throws something when it's sprung.
    /// </summary>
    public class dmThrowTrap : dmTrap
    {

        /// <summary>
        /// Name of the hazard to spawn when triggered.
        /// </summary>
        public string strHazardToThrow;

        /// <summary>
        /// Limits the random wall search to the direction values 2 and 6 instead of 0, 2, 4 and 6.
        /// </summary>
        public bool bHorizontalOnly;

        /// <summary>
        /// When set, the hazard always spawns at a wall tile within 10 tiles rather than at the
        /// spawn distance.
        /// </summary>
        public bool bSpawnAtWall;

        /// <summary>
        /// The distance from the trap at which the hazard spawns. When no direction is forced, 0 or
        /// less becomes 999, which in practice makes the search fall back to nearby walls.
        /// </summary>
        public int iSpawnDistance;

        public dmThrowTrap()
        {
            // nothing for now
        }

        /// <summary>
        /// Reads only the hazard keys, then passes the same definition to dmTrap for the shared
        /// trap keys.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string keyName = null, keyValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref keyName, ref keyValue) == true)
            {
                keyName = keyName.ToLowerInvariant();
                switch (keyName)
                {
                    case "hazard":
                        {
                            strHazardToThrow = keyValue.ToLowerInvariant();

                        }
                        break;
                    case "horizontalonly":
                        {
                            bHorizontalOnly = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());

                        }
                        break;
                    case "atwall":
                        {
                            bSpawnAtWall = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                        }
                        break;
                    case "spawndistance":
                        {
                            iSpawnDistance = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());

                        }
                        break;

                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmThrowTrap archetype = (dmThrowTrap)_arc;

            strHazardToThrow = archetype.strHazardToThrow;
            bHorizontalOnly = archetype.bHorizontalOnly;
            bSpawnAtWall = archetype.bSpawnAtWall;
            iSpawnDistance = archetype.iSpawnDistance;
            // dmTrap's copy skips the forced direction, so it is copied here for throw traps.
            dirForcedDirection = archetype.dirForcedDirection;
            base.InitFromArchetype(_arc);
        }

       
        /// <summary>
        /// Set the trap off by throwing it in 2 or 4 directions.
        /// </summary>
        public override void SpringTrap(dmCreature victim, dmGame theGame)
        {
            // Throw the hazard from a wall towards the trap.
            if (strHazardToThrow != null)
            {
                CompassDirection direction;
                CompassDirection bestDir = CompassDirection.CD_MAX;
                // iDistance keeps the configured value when a direction is forced, because the 999
                // substitution happens only in the random branch.
                int iTrapRange, iDistance = this.iSpawnDistance;
                LocValue wallTile, victim2;
                victim2 = default(LocValue);
                int iStepDirection = 0;
                // With a forced direction, both the step and the round count stay 0. The do-while
                // still tests that one direction once before exiting.
                int iRoundsToCheck = 0;

                // If we are forcing a wall - then just search for a wall
                if (this.dirForcedDirection != CompassDirection.CD_MAX)
                {
                    direction = dirForcedDirection;
                    bestDir = dirForcedDirection;
                }
                else
                {

                    if (bHorizontalOnly)
                    {
                        iStepDirection = 4;
                        iRoundsToCheck = 2;
                        // Picks 2 or 6 at random. The loop then steps by 4 and tests both.
                        direction = (CompassDirection)((2 + ((dmUtilities.RandomInt() % 2) * 4)));
                    }
                    else
                    {
                        iStepDirection = 2;
                        iRoundsToCheck = 4;
                        // Picks 0, 2, 4 or 6 at random, and four steps of 2 modulo 8 cover all
                        // four. Starting at 4, it tests 4, 6, 0 and 2.
                        direction = (CompassDirection)((dmUtilities.RandomInt() % 4) * 2);

                    }

                    if (iDistance <= 0)
                        iDistance = 999;

                }

                List<CompassDirection> vDirs = new List<CompassDirection>();
                List<LocValue> vwallTiles = new List<LocValue>();

                // Loop through the possible directions and find near walls
                do
                {
                    wallTile = dmUtilities.FindWallInDirection(this.Location, direction, theGame);
                    {
                        iTrapRange = this.Location.FlatTileDistanceFrom(wallTile);
                        // Found a direction that works for us - get the distance to that wall
                        if (!bSpawnAtWall && iTrapRange >= iDistance)
                        {
                            bestDir = direction;

                            Vector2 push = dmUtilities.GetVectorFromCompassDirection(direction);
                            victim2 = this.Location + (push * ((float)iDistance));
                            // Clearing the candidates stops the random wall pick below from
                            // overriding the spawn point just chosen.
                            vDirs.Clear();
                            break;
                        }



                        // Keep track of best 2 walsl hit
                        if (iTrapRange <= 10)
                        {
                            vDirs.Add(direction);
                            vwallTiles.Add(wallTile);

                        }
                    }


                    direction = (CompassDirection)(((int)direction + iStepDirection) % 8);
                    --iRoundsToCheck;



                }
                while (iRoundsToCheck > 0);

                // Not 2/4 direction trap and didn't find a wall at the target distance
                // Pick a random direction
                if (vDirs.Count > 0)
                {
                    // When candidates exist, one is chosen at random, and its wall tile replaces
                    // both the direction and the spawn point, even when a direction was forced.
                    int rBest = dmUtilities.RandomInt() % vDirs.Count;
                    bestDir = vDirs[rBest];
                    victim2 = vwallTiles[rBest];

                }

                // if we found a direction then throw a projectile
                if (bestDir != CompassDirection.CD_MAX)
                {
                    // Adding 4 modulo 8 turns the facing half way round the eight values. A hazard
                    // spawned in direction 6 therefore faces 2, back toward the trap.
                    bestDir = (CompassDirection)(((int)bestDir + 4) % 8);
                    ThrowHazard(strHazardToThrow, victim2, bestDir, theGame);
                }

            }
            base.SpringTrap(victim, theGame);
        }

        protected void ThrowHazard(string strHaz, LocValue spawnloc, CompassDirection cDir, dmGame theGame)
        {

            // The name must refer to a hazard archetype for the cast to hold. The hazard is placed
            // on its tile before its facing is set.
            dmHazard haz = (dmHazard)theGame.SpawnActorFromArchetype(strHaz);
            haz.Location = spawnloc;
            theGame.theCurrentLevel.AddObjectToTile(haz, spawnloc.X, spawnloc.Y);
            haz.cFacingDirection = cDir;



        }

    }

    /// <summary>
    /// This is a trap that cast a power at someone continuously.
    /// </summary>
    public class dmRotatingThrowTrap : dmThrowTrap
    {



        /// <summary>
        /// Should this trap be rotating clockwise or counter-clockwise?
        /// </summary>
        private bool bRotateClockwise;

        /// <summary>
        /// Speed of rotation.
        /// </summary>
        private int iRoundsUntilRotation;
        /// <summary>
        /// Counts down to the next rotation and is refilled from iRoundsUntilRotation each time it
        /// reaches zero.
        /// </summary>
        private int iRoundsCountdown;

        /// <summary>
        /// Should this throw a hazard or cast a power?
        /// </summary>
        private bool bShouldThrowHazard;

        /// <summary>
        /// Direction the trap currently faces.
        /// </summary>
        private CompassDirection currentFacing;

        /// <summary>
        /// How many of the eight compass values the facing moves per rotation; the default of 2
        /// skips every other value.
        /// </summary>
        private int iRotateSteps= 2;


        /// <summary>
        /// Rotating traps are always drawn after a load, whatever their hidden flag says.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            this.bDontDrawMe = false;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string keyName = null, keyValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref keyName, ref keyValue) == true)
            {
                keyName = keyName.ToLowerInvariant();
                switch (keyName)
                {
                    case "clockwise":
                        {
                            // These flag keys act by their presence alone and their values are
                            // ignored, so whichever of "clockwise" and "counterclockwise" comes
                            // last wins.
                            bRotateClockwise = true;

                        }
                        break;
                    case "counterclockwise":
                        {
                            bRotateClockwise = false;

                        }
                        break;
                    case "rotatespeed":
                        {
                            iRoundsUntilRotation = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());

                        }
                        break;
                    case "throwhazard":
                        {
                            bShouldThrowHazard = true;
                        }
                        break;
                    case "rotatesteps":
                        {
                            iRotateSteps = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());

                        }
                        break;


                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The facing and countdown are not copied; SetTrapStartingRotation is what sets them.
            dmRotatingThrowTrap archetype = (dmRotatingThrowTrap)_arc;

            iRoundsUntilRotation = archetype.iRoundsUntilRotation;
            bShouldThrowHazard = archetype.bShouldThrowHazard;
            bRotateClockwise = archetype.bRotateClockwise;
            iRotateSteps = archetype.iRotateSteps;
            base.InitFromArchetype(_arc);
        }

        public override void SpringTrap(dmCreature victim, dmGame theGame)
        {
            // Reached through dmTrap.StandingOn, because this class's UpdateTrapLogic never runs
            // the range or rectangle checks.
            base.SpringTrap(victim, theGame);

        }


        public void SetTrapStartingRotation(bool bClockwise, int iRounds, CompassDirection startDir)
        {
            // A round count of 0 or less leaves the direction, speed and countdown unchanged, and
            // only the facing is set.
            if (iRounds > 0)
            {
                bRotateClockwise = bClockwise;
                iRoundsUntilRotation = iRounds;
                iRoundsCountdown = iRoundsUntilRotation;

            }
            currentFacing = startDir;

        }

        /// <summary>
        /// Every round of player movement the trap updates.
        /// </summary>
        public override void UpdateTrapLogic(dmGame theGame)
        {
            // Replaces dmTrap's update completely, so this trap does no detection, cooldown or
            // triggering here. It is idle while the hero is more than 10 tiles away or its tile is
            // unexplored.
            if (theGame.dungeonMans.Location.FlatTileDistanceFrom(this.Location) > 10)
                return;

            // Check to see if we've been explored or not, do nothing if not.
            wgWorldData l = theGame.theCurrentLevel;
            if (l == null)
                return;
            WorldTile t = l.GetTile(Location);
            if (t == null)
                return;
            if (t.bExplored == false)
                return;

            // Timer for rotation speed.
            iRoundsCountdown--;
            if (iRoundsCountdown <= 0)
            {
                iRoundsCountdown = iRoundsUntilRotation;
                // The facing wraps by adding or subtracting 8. Facing 0 turned counter-clockwise
                // by 2 gives -2, which becomes 6.
                currentFacing = currentFacing + ((bRotateClockwise == true) ? iRotateSteps : -iRotateSteps);
                if ((int)currentFacing < 0)
                    currentFacing = currentFacing + 8;
                else if ((int)currentFacing >= (int)CompassDirection.CD_MAX)
                    currentFacing = currentFacing - 8;

                // The target is the adjacent tile in the new facing, so each rotation fires one
                // step outward.
                LocValue endLoc = this.Location + dmUtilities.GetVectorFromCompassDirection(currentFacing);

                if (bShouldThrowHazard)
                {
                    this.ThrowHazard(this.strHazardToThrow, endLoc, currentFacing, theGame);
                }
                else
                {
                    if (this.strPowerToUse != null)
                        DoSpecialAttack(endLoc, this.strPowerToUse, theGame);
                }

            }


        }


        /// <summary>
        /// Always draw this thing.
        /// </summary>
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // Drawn in plain white every frame, without the base class's glow or any hidden check.
            theRenderer.DrawActor(this, Microsoft.Xna.Framework.Color.White);

        }
    }


    /// <summary>
    /// This is a trap that turns off and on -\  /-
    /// </summary>
    public class dmOscillatingTrap : dmTrap
    {

        /// <summary>
        /// The current state, flipped by UpdateTrapLogic whenever the countdown runs out; the
        /// trap's power fires only while this is on.
        /// </summary>
        private bool bTrapIsOn;
        /// <summary>
        /// The starting state, applied in PostCreateCleanup.
        /// </summary>
        public bool bForceStartOn;

        private int iRoundsStayActive;
        private int iRoundsStayInactive;
        /// <summary>
        /// Rounds left in the current state. It starts at 0, so the first update flips the starting
        /// state at once: a trap that starts on turns off and waits the inactive round count.
        /// </summary>
        private int iRoundsCountdown;

        /// <summary>
        /// Animations played on the trap's sprite when it switches on and off.
        /// </summary>
        private string strExtendAnim;
        private string strRetractAnim;

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            this.bDontDrawMe = false;
        }

        /// <summary>
        /// Creation sets the starting state from the configured flag, while a load restores it from
        /// the save.
        /// </summary>
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();
            bTrapIsOn = bForceStartOn;
        }


        /// <summary>
        /// Mirrors UpdateTrapLogic, which decrements first and flips at zero or below. If the trap
        /// is on with a countdown of 2, it is still on next update, so this returns true. If it is
        /// on with a countdown of 1, it is about to switch off, so false. If it is off with a
        /// countdown of 1, it is about to switch on and fire, so true.
        /// </summary>
        public bool WillDamageIfEnterdThisTurn()
        {
            // If the trap is on currently and has 1 or more rounds left then damage is coming
            if (bTrapIsOn == true && iRoundsCountdown > 1)
                return true;
            // If the trap is off - and will turn on this round then damage is coming.
            if (bTrapIsOn == false && iRoundsCountdown == 1)
                return true;

            return false;
        }



        /// <summary>
        /// Reads the timing, animation and start-state keys, then passes the definition to dmTrap.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string keyName = null, keyValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref keyName, ref keyValue) == true)
            {
                keyName = keyName.ToLowerInvariant();
                switch (keyName)
                {
                    case "activerounds":
                        {
                            iRoundsStayActive = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());

                        }
                        break;
                    case "inactiverounds":
                        {
                            iRoundsStayInactive = dmUtilities.GetIntValue(keyValue.ToLowerInvariant());

                        }
                        break;
                    case "anim_extend":
                        {
                            strExtendAnim = keyValue.ToLowerInvariant();
                        }
                        break;
                    case "anim_retract":
                        {
                            strRetractAnim = keyValue.ToLowerInvariant();
                        }
                        break;
                    case "start_on":
                        {
                            bForceStartOn = dmUtilities.ParseBoolean(keyValue.ToLowerInvariant());
                        }
                        break;


                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmOscillatingTrap archetype = (dmOscillatingTrap)_arc;

            // Only configuration is copied; the current state and countdown come from creation or
            // a loaded save.
            iRoundsStayActive = archetype.iRoundsStayActive;
            iRoundsStayInactive = archetype.iRoundsStayInactive;
            strExtendAnim = archetype.strExtendAnim;
            strRetractAnim = archetype.strRetractAnim;
            bForceStartOn = archetype.bForceStartOn;
            base.InitFromArchetype(_arc);
        }


        /// <summary>
        /// Every round of player movement the trap updates.
        /// </summary>
        public override void UpdateTrapLogic(dmGame theGame)
        {

            // Replaces dmTrap's update completely, so this trap does no detection, cooldown or
            // triggering. With 2 active rounds and 3 inactive, it fires on two consecutive
            // updates, then stays quiet for three.
            iRoundsCountdown--;
            if (iRoundsCountdown <= 0)
            {
                // The animation is chosen from the state before the flip: an on trap retracts and
                // an off trap extends.
                string strAnim = (bTrapIsOn == true) ? strRetractAnim : strExtendAnim;
                bTrapIsOn = (bTrapIsOn == true) ? false : true;
                iRoundsCountdown = (bTrapIsOn == true) ? iRoundsStayActive : iRoundsStayInactive;
                sprite.PlayAnim(strAnim, theGame.theRenderer);


            }

            // Fires on every update while on, including the update where it has just switched on.
            if (bTrapIsOn == true)
            {
                // If there's a special attack - do it.
                DoSpecialAttack(this.Location, strPowerToUse, theGame);
            }
        }

        /// <summary>
        /// Save the trap state just like a door.
        /// </summary>
        public void ForceTrapState(bool bTrapActive, int iRoundCounter)
        {
            // Sets the state and countdown directly, skipping the animation.
            bTrapIsOn = bTrapActive;
            iRoundsCountdown = iRoundCounter;

        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmOscillatingTrap");
            writer.WriteElementString("roundcounter", iRoundsCountdown.ToString());
            // The value is lowercased because ReadElementContentAsBoolean accepts only XML boolean
            // text such as "true", not the "True" that bool.ToString produces.
            writer.WriteElementString("active", bTrapIsOn.ToString().ToLowerInvariant());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmOscillatingTrap")
            {
                reader.Read();
                // Elements are read by position, not by name, so the countdown must come before
                // the active flag, as written above.
                iRoundsCountdown = reader.ReadElementContentAsInt();
                bTrapIsOn = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();



            }

            base.ReadFromSaveGame(reader, theGame);

            // Overrides the hidden-flag drawing state that the base class restores, so this trap
            // is always drawn.
            this.bDontDrawMe = false;
        }

        /// <summary>
        /// Always draw this thing.
        /// </summary>
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            theRenderer.DrawActor(this, Microsoft.Xna.Framework.Color.White);

        }

        /// <summary>
        /// Left empty so this trap never posts a detection message or changes its hidden flag.
        /// </summary>
        public override void RevealTrap(dmCreature viewer, dmGame theGame)
        {
        }

        /// <summary>
        /// Left empty so stepping on the trap does nothing itself; damage comes only from the power
        /// fired while it is on.
        /// </summary>
        public override void SpringTrap(dmCreature victim, dmGame theGame)
        {
            // Do nothing - this trap when, it does damage it does it automatically.

        }
    }
}
