/*
 * Runs a fight against two bosses of this class that find each other through two static fields
 * filled on first activation. Once both are registered, the opening dialog and boss music start. A
 * killing blow on one boss while its partner still fights puts it in the taking_a_knee state at 1
 * health with a ten-round counter; a blow when the partner is already kneeling or gone starts the
 * boss-killed sequence. PushbackCooldowns makes a boss holding a big rock drop it on itself, and
 * RecoverFromKneelingState stands a kneeling boss back up with a heal.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
namespace DungeonMans {
    // Screw you I'm not making one script to do all this wrinkly logic. 
    public class dmScargiverGravesenderBoss : dmScriptedEventBoss
    {
        /// <summary>
        /// Shared by all instances; each boss fills one slot on activation, and Died clears both.
        /// </summary>
        public static dmScargiverGravesenderBoss scargiver;
        public static dmScargiverGravesenderBoss gravesender;
        /// <summary>
        /// Current phase of this boss, read by SetKilledFlag and PushbackCooldowns to choose what
        /// happens.
        /// </summary>
        public dmSpecialPower.EScargiverGravesenderStates myBossyBossBattleState;

        public override void OnFirstActivation(dmGame theGame)
        {
            base.OnFirstActivation(theGame);

            // A boss whose name contains "scargiver" in any case takes that slot; every other
            // instance of this class becomes gravesender.
            if (Name.ToLowerInvariant().Contains("scargiver")) { scargiver = this; }
            else { gravesender = this; }

            // The dialog waits until both slots are filled, so it starts on the activation of
            // whichever boss comes second.
            if (scargiver != null && gravesender != null)
            { 
                PlayOpeningBattleDialog(theGame);
            }
        }

        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();

            // Set after the base cleanup so these values replace whatever it set.
            baseAPGainPerTurn = 100;
            RemovePerk("perk_ultra_champion");
        }

        private void PlayOpeningBattleDialog(dmGame theGame)
        {
            dmDialogBox dungeonmans = new dmDialogBox();
            dungeonmans.dialogInstigator = this;
            dungeonmans.bUseInstigatorSpriteList = true;
            // Shown because bUseInstigatorSpriteList is set, so the box draws this combined sprite
            // for the instigator.
            dungeonmans.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("scargiver_and_gravesender_sprite"));
            dungeonmans.strName = "Gravesender and Scargiver";
            dungeonmans.strDialogText = "You've done well, villain, to make it this far. But here in the arena, your life ends, entertainment for the hardworking soldiers of ^9Mazzik the Grieving^7, high lord of this mountain. " +
                "^n^nWe, his loyal lieutenants, will break you here in these sands to the howling cheers of our compatriots. Know that your death will serve as a boon to the morale of those who need it most.";
            // Must match the number of responses filled in below, indices 0 to 2.
            dungeonmans.iNumResponses = 3;
            dungeonmans.dialogResponses[0] = "If death is entertainment I'm putting on a double feature with you clowns.";
            dungeonmans.dialogResponses[1] = "^1Gravesender^7 and ^1Scargiver^7 what the hell who named you two edgelords!?";
            dungeonmans.dialogResponses[2] = "Wait... which one of you said all that?";
            theGame.SpawnDialog(dungeonmans, 0f);

            dmAudio.StopEverything();
            dmAudio.PlayTrack(TrackListing.boss_big);
            strDialogPhase = "start";
            
        }



        // This is called by turnqueue.
        public override void PushbackCooldowns(int iPushbackRound)
        {
            base.PushbackCooldowns(iPushbackRound);

            // Only a boss in the holding_a_big_rock state reacts; any other state leaves this a
            // plain base call.
            if (myBossyBossBattleState == dmSpecialPower.EScargiverGravesenderStates.holding_a_big_rock)
            {
                dmGame game = dmUtilities.theGame;
                dmEmitter emit = game.SpawnEmitterFromArchetype("emitter_monster_explode_on_death");
                emit.SetExactLocation(Location);

                // A missing or non-object var gives null, so there may be no rock effect to
                // remove.
                dmEmitter rock = GetScriptVar_Object("rock_emitter") as dmEmitter;
                if (rock != null) { rock.RemoveMeFromGame(game); }

                {

                    // The self-hit is three times the glory damage bonus; a bonus of 20 gives a
                    // "ranged,60,0" modifier, with this boss as both attacker and defender.
                    int glory = GetGloryDamageBonus() * 3;
                    dmDamageModifier dmg = new dmDamageModifier("ranged," + glory + ",0");
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = this;
                    record.defenderActor = this;
                    dmUtilities.CreatureVsCreatureAttack(this, this, record, false, null, null, DamageTypes.DMG_RANGED, dmg);
                }
                // Leaving holding_a_big_rock means the drop happens once until that state is set
                // again.
                myBossyBossBattleState = dmSpecialPower.EScargiverGravesenderStates.clever_plan_foiled;
                game.AddStringToLog("^3" + Name + "^7 drops the giant rock he was holding ^3right on his own damn head!^7");
            }

        }


        public override void Died(dmActor killer)
        {
            base.Died(killer);

            // Clearing both slots means a surviving partner finds no co-boss in SetKilledFlag and
            // dies outright on its next killing blow.
            gravesender = null;
            scargiver = null;
            
        }

        public override void SetKilledFlag(dmActor killer)
        {
            // A boss already marked for death or in the death cinema ignores further killing
            // blows.
            if (bKilledAndNeedToHandleDeadEvent || bInSuspendedDeathCinemaState)
            {
                return;
            }

            // The partner is found by comparing against the static slots; after Died cleared them
            // it is null.
            dmScargiverGravesenderBoss other = (this == scargiver) ? gravesender : scargiver;      
            dmGame game = dmUtilities.theGame;

            // If we are taking a knee, our death is suspended until we've progressed past that. 
            if (myBossyBossBattleState == dmSpecialPower.EScargiverGravesenderStates.taking_a_knee)
            {
                // While kneeling the boss cannot die: every killing blow just resets health to 1.
                health = 1;
                return;
            }
            
            if (other == null) // No one to wait for - just die. 
            {
                // Credit goes to game.dungeonMans whatever killer was passed, and the monster turn
                // ends at once so the death sequence can take over.
                myKiller = game.dungeonMans;
                bInSuspendedDeathCinemaState = true;
                game.StartSongAndDance(SongAndDanceType.dungeon_boss_killed);
                game.songAndDance_dyingBoss = this;
                game.EndMonsterTurnImmediately();
            }
            else if (other.myBossyBossBattleState == dmSpecialPower.EScargiverGravesenderStates.taking_a_knee)
            {
                // The co-boss is already down. We both die.
                myKiller = game.dungeonMans;
                // Both bosses are credited and put in the death cinema, but only this one is
                // recorded as the dying boss; the partner gets the extra explosions.
                other.myKiller = game.dungeonMans;
                bInSuspendedDeathCinemaState = true;
                other.bInSuspendedDeathCinemaState = true;
                game.StartSongAndDance(SongAndDanceType.dungeon_boss_killed);
                game.songAndDance_dyingBoss = this;
                game.DoAdditionalExplosionsOnMonster(other);
                game.EndMonsterTurnImmediately();
            }
            else // Oh I didn't want this, Alexa, set this boss to take a knee for 10 rounds, and set health to 1.
            {
                // The counter uses action_decrement, so dmScriptVar.UpdateForEndOfRound lowers it
                // by one per call, e.g. 10 reaches 0 after ten rounds.
                myBossyBossBattleState = dmSpecialPower.EScargiverGravesenderStates.taking_a_knee;
                SetScriptVar_Int("taking_a_knee_rounds", 10, dmScriptVar.EVarFlags_Action.action_decrement);

                // Shifts the sprite frame by 80 to show kneeling; RecoverFromKneelingState shifts
                // it back by 80, so the two must stay paired.
                sprite.xLoc += 80;
                health = 1;
                
                dmDialogBox dungeonmans = new dmDialogBox();
                dungeonmans.strName = Name + " is wounded!";
                dungeonmans.strDialogText = "Arrrgh! Brother, I am wounded! Hold this villain off for ^310 Rounds^7 so I can catch my breath and I'll be back in the fight!";
                dungeonmans.dialogInstigator = this;
                dungeonmans.iNumResponses = 2;
                dungeonmans.dialogResponses[0] = "Play dead and I'll stop mauling you.";
                dungeonmans.dialogResponses[1] = "Spend those 10 rounds putting your dropped loot into a neat pile for me, thanks.";
                game.SpawnDialog(dungeonmans, 0f);
            }

        }


        public void RecoverFromKneelingState() // Called from turnqueue at 10 rounds
        {
            // Returns early unless kneeling, so the sprite is only shifted back after a matching
            // shift forward.
            if (myBossyBossBattleState != dmSpecialPower.EScargiverGravesenderStates.taking_a_knee)
            {
                return;
            }

            // Stand up!!! Yayyy!!
            sprite.xLoc -= 80;

            // Heals with a factor of 0.5f, then returns to doin_thangs so the next killing blow
            // goes through SetKilledFlag's checks again.
            dmSpecialPower.HealCreatureAndYellAndKnockEveryoneback(this, 0.5f);
            myBossyBossBattleState = dmSpecialPower.EScargiverGravesenderStates.doin_thangs;
        }
    }


}
