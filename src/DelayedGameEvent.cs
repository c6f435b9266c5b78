/*
 * Holds the settings for one game event that fires after a delay: a countdown, the caster, start
 * and end locations, an optional power, and optional pieces such as a delayed attack, a status
 * effect, actor spawn or removal, a sound, music, treasure and follow-on events. Callers fill in
 * the public fields directly. The only behavior is appending follow-on events to a list that is
 * created on first use.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class DelayedGameEvent
    {
        public float fRemainingTime;

        public dmCreature caster;

        public int iChangeToThisTerrain = -1;

        public LocValue startLoc, endLoc;

        public dmSpecialPower power;

        public dmDialogBox dbox;

        public string script_runOnMovementEnd = null;

        public ESetActorFacingOnEnd facingOnEnd = ESetActorFacingOnEnd.noChangeToFacingOnEnd;

        public bool bSendDeathFlagToActors = false;

        // Get treasure when the action ends.
        public dmItem treasureToDrop;

        public bool bShouldMoveActor;
        public SpecialMovementType movementType;
        public float fMoveSpeed;

        // This is used for delayed attacks.  note that in a delayed attack event, the "caster" is the attacker, the "endLoc" is the target, and the power is null.

        public bool bIsDelayedAttack = false;
        public dmCreature delayedAttack_attacker;
        public dmCreature delayedAttack_defender;
        public dmAttackRecord delayedAttack_payload;
        public bool delayedAttack_isMelee = false;
        public bool delayedAttack_isRanged = false;

        public dmStatusEffect delayedAttack_statusToAddToDefender;

        public string delayedAttack_strEmitterToAddToDefender;

        public SongAndDanceType delayedSAD;

        public float juggleImpetus;
        public dmActor juggleActor;
        public string juggleEmitter;

        public dmSpecialPower powerToUseAsModifierForCreatureVsCreatureAttack;

        public TrackListing trackToStart = TrackListing.MAX_TRACKS;

        public string strSFX;

        public string strActorToSpawn;
        public dmActor actorToRemoveFromGame;
        /// <summary>
        /// Null until ChainCreatureSpawnedToEvent first runs, so readers must check for null before
        /// walking it.
        /// </summary>
        public List<DelayedGameEvent> chainEvents;

        public Action<dmActor> actionOnSpawnActor;

        public Action actionScriptToRun;

        public dmStatusEffect delayedStatusEffect_Effect = null;
        public dmCreature delayedStatusEffect_Victim = null;
        public dmCreature delayedStatusEffect_Inflictor = null;

        /// <summary>
        /// Creates the chain list on first use, so chainEvents stays null for events that never
        /// chain anything. Each call appends, so adding the same event twice stores it twice.
        /// </summary>
        public void ChainCreatureSpawnedToEvent(DelayedGameEvent dge)
        {
            if (chainEvents == null)
            {
                chainEvents = new List<DelayedGameEvent>();
            }

            chainEvents.Add(dge);
        }
    }
}
