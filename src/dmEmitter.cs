/*
 * Runs timed visual effects. A definition's key/value pairs build an archetype, and instances copy
 * it in InitFromArchetype. Each Update advances a millisecond clock and fires every event whose
 * time has passed. An event names either another emitter archetype or a particle effect; a
 * particle takes the emitter's position, destination, sprite, colors, payload, rotation and
 * anchor. Repeating emitters reset their events and clock. An expired emitter is removed, which
 * spawns its end emitters, optionally removes its particles and runs an impact power held in
 * script vars. Target-list emitters skip all of this and instead launch a special power at random
 * targets on a fixed interval.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmEmitter : dmUpdateActor
    {
        #region Members
        // Emitter event will store a string that gets turned into an effect and a time that 
        // determines how long after the emitter starts the effect will fire.
        public List<EmitterEvent> emitterEvents;

        /// <summary>
        /// Milliseconds since the emitter started or last repeated. It is negative while a delay
        /// set by SetStartDelay is pending.
        /// </summary>
        public int iRunningTime;

        /// <summary>
        /// Run length in milliseconds. When it is zero or less, time alone never removes the
        /// emitter in Update.
        /// </summary>
        public int iMaxRunTime;

        // These are the particles that reference this emitter.
        public List<dmParticleEffect> myParticles;

        // If an emitter ends but some of its particle effects last longer (ex. lingering lights), then we want
        // to be able to clean up the particles.
        public bool bCleanOnEnd;

        // Something that repeats
        public bool bRepeat;

        /// <summary>
        /// Zero means repeat without limit. A positive value is the number of resets before
        /// repetition stops.
        /// </summary>
        public int iMaxRepeats;
        /// <summary>
        /// Countdown set from iMaxRepeats in InitFromArchetype and decremented on each reset.
        /// </summary>
        int iNumRepeats;

        // If that thing repeats, when should it start repeating.
        public int iRepeatTime;

        // The destination of your particles (pretty much always specified in the .def file)
        public Vector2 endLocation;

        // Or if you want to lock the destination to a dmActor
        public dmActor endActorTarget = null;

        /// <summary>
        /// When set, FireEmitterEvent anchors each new particle to anchorActor.
        /// </summary>
        public bool bShouldAnchorEffects;

        /// <summary>
        /// Set by AssignSpriteForVFX; FireEmitterEvent then hands spriteToPassToParticle to each
        /// particle's vertex emitter.
        /// </summary>
        bool bPassSpriteToVertexEmitter;

        /// <summary>
        /// Set by AssignSpriteToAllParticles; that sprite then replaces each spawned particle's own
        /// sprite.
        /// </summary>
        bool bPassSpriteToAllParticles;

        dmSprite spriteToPassToParticle;

        /// <summary>
        /// Set by ModifyVFXColors; the min/max color range is copied to every spawned particle.
        /// </summary>
        bool bPassColorsToVertexEmitter;
        Color vfxMinColor;
        Color vfxMaxColor;

        public bool bShouldAnchorToConsumedActor;

        /// <summary>
        /// When set, Update moves the emitter onto this actor each frame. FireEmitterEvent may take
        /// the actor's sprite or, if the actor is a particle effect, its draw location.
        /// </summary>
        public dmActor anchorActor = null;

        public Vector2 vAnchorOffset;

        public bool bDirectional;
        /// <summary>
        /// Used as radians by the trig in FireEmitterEvent. It rotates event offsets and, for
        /// directional emitters, each particle's sprite.
        /// </summary>
        double emitterRotation;

        bool bParticleShouldLockToEmitterRotation;

        dmAttackRecord particlePayload = null;

        // The number of payloads to deliver (-1 for unlimited)
        int iNumPayloadsToDeliver;
        
        // Does this emitter result in other emitters after it's gone?
        public List<string> endEmitters;
        /// <summary>
        /// The point events spawn from. Vector2.Zero counts as unset and is replaced by Location on
        /// the first fired event.
        /// </summary>
        public Vector2 emitterSpawnCenter;

        public dmActor emitterLauncher = null;

        public string sfx_launch;
        /// <summary>
        /// Reset on each repeat so that the launch sound and the status effects fire again.
        /// </summary>
        bool bPlayedLaunchSFX;

        /// <summary>
        /// When set, Update hands off to UpdateTargetListStyleEmitter, which uses targetList,
        /// powerToFire and emitterLauncher, and returns before any event processing.
        /// </summary>
        public bool bIsTargetListEmitter;
        public List<dmActor> targetList;
        public List<dmActor> alreadyTargeted;
        /// <summary>
        /// Seconds between shots; also the value the shot countdown is reloaded with.
        /// </summary>
        public float fTimeBetweenTargetShots;
        float m_fRemainingTimeBetweenTargetShots;
        /// <summary>
        /// A negative value means no shot limit; each target is then shot once and removed from
        /// targetList.
        /// </summary>
        public int iMaxShotsToFire;
        int m_iTargetShotsFired;
        public dmSpecialPower powerToFire;

        /// <summary>
        /// Status effects are applied once per launch, at the same point as the launch sound. One
        /// applier and one victim serve every effect in the list.
        /// </summary>
        public dmCreature statusEffectApplier; 
        public dmCreature statusEffectVictim; 
        public List<string> statusEffectsToApply; 
        #endregion

        #region Constructor
        public dmEmitter()
        {
            Init();
        }

        public dmEmitter( LocValue endLoc )
        {
            Init();

            endLocation = (Vector2)endLoc;
        }

        /// <summary>
        /// Shared by both constructors. Sets the bDontDrawMe and bDontSave flags and creates the
        /// lists that BuildFromEntityDef and InitFromArchetype append to.
        /// </summary>
        void Init()
        {
            emitterEvents = new List<EmitterEvent>();

            endEmitters = new List<string>();
            bDontDrawMe = true;
            bDontSave = true;

            myParticles = new List<dmParticleEffect>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Keys are lowercased before matching, so keys are case-insensitive; values keep their
        /// case unless a case lowercases them. Times given in seconds are stored in milliseconds
        /// (times 1000).
        /// </summary>
        public override void BuildFromEntityDef( dvDefInfo def )
        {
            char[] delimiters = new char[] { ',' };

            string key = null;
            string value = null;

            def.ResetCounter();

            while ( def.GetKeyAndValue( ref key, ref value ) )
            {
                key = key.ToLowerInvariant();

                // This method allows us to specify items in the game data doc (like effects and particles and stuff) in the entity definition.
                if ( key.Length >=5 && key.Substring( 0, 5 ) == "event" )
                {
                    // An event value has the form "effect [seconds [x,y]]". For example, "spark
                    // 0.25 1,0" yields effect spark, iTimeToPlay 250 and offset (1, 0). A bare
                    // "spark" plays at time 0.
                    EmitterEvent eventToAdd = new EmitterEvent();

                    string[] eventInfo = value.Split( ' ' );
                    eventToAdd.effect = eventInfo[ 0 ];

                    if ( eventInfo.Length > 1)
                    {
                        eventToAdd.iTimeToPlay = (int)( 1000.0f * dmUtilities.GetFloatValue( eventInfo[ 1 ] ) );

                        if ( eventInfo.Length > 2 )
                        {
                            // We have an additional offset vector!
                            string[] offsetVector = eventInfo[ 2 ].Split( ',' );
                            eventToAdd.offsetFromEmitter = new Vector2( dmUtilities.GetFloatValue( offsetVector[ 0 ] ), dmUtilities.GetFloatValue( offsetVector[ 1 ] ) );
                        }
                    }
                    else
                    {
                        eventToAdd.iTimeToPlay = 0;
                    }

                    emitterEvents.Add( eventToAdd );
                }

                // Every key with this prefix, such as endemitter1 and endemitter2, adds one more
                // entry, so several end emitters can be listed.
                if ( key.Length >= 10 && key.Substring( 0, 10 ) == "endemitter" )
                {
                    endEmitters.Add( value.ToLowerInvariant() );
                }

                // The prefix checks above don't stop this switch from running; a key like event1
                // simply matches no case.
                switch ( key )
                {
                    case "target_istargetemitter":
                        bIsTargetListEmitter = true;
                        break;

                    case "target_timebetweenshots":
                        fTimeBetweenTargetShots = dmUtilities.GetFloatValue( value.ToLowerInvariant() );
                        break;

                    case "sfx_launch":
                        sfx_launch = value.ToLowerInvariant();
                        break;

                    case "runtime":
                        iMaxRunTime = (int)( 1000.0f * dmUtilities.GetFloatValue( value.ToLowerInvariant() ) );
                        break;

                    case "repeat":
                        bRepeat = dmUtilities.ParseBoolean( value );
                        break;

                    case "repeattime":
                        iRepeatTime = (int)( 1000.0f * dmUtilities.GetFloatValue( value.ToLowerInvariant() ) );
                        break;

                    case "anchor":
                        bShouldAnchorEffects = dmUtilities.ParseBoolean( value );
                        break;

                    // Turns on both anchoring of the emitter to the consumed actor and anchoring
                    // of its particles.
                    case "anchortoeffect":
                        bShouldAnchorToConsumedActor = dmUtilities.ParseBoolean( value );
                        bShouldAnchorEffects = dmUtilities.ParseBoolean( value );
                        break;

                    case "suspendgame":
                        bSuspendGameWhileExists = dmUtilities.ParseBoolean( value );
                        break;

                    case "directional":
                        bDirectional = dmUtilities.ParseBoolean( value );
                        break;

                    case "anchoroffset":
                        // Expects "x,y". Empty pieces are dropped, so "1,,2" still gives (1, 2).
                        string[] vectorInfo = value.ToLowerInvariant().Split( delimiters, StringSplitOptions.RemoveEmptyEntries );
                        vAnchorOffset.X = dmUtilities.GetFloatValue( vectorInfo[ 0 ] );
                        vAnchorOffset.Y = dmUtilities.GetFloatValue( vectorInfo[ 1 ] );
                        break;

                    case "cleanonend":
                        bCleanOnEnd = dmUtilities.ParseBoolean( value );
                        break;

                    case "repeatcount":
                        iMaxRepeats = dmUtilities.GetIntValue( value );
                        break;
                }

                def.Advance();
            }

            base.BuildFromEntityDef( def );
        }

        /// <summary>
        /// Copies settings from the archetype. Events are copied into new objects with bFired
        /// cleared, so each instance fires its events independently of the archetype and of other
        /// instances.
        /// </summary>
        public override void InitFromArchetype( dmObject _arc )
        {
            dmEmitter arc = (dmEmitter)_arc;

            iMaxRunTime = arc.iMaxRunTime;
            bRepeat = arc.bRepeat;
            iRepeatTime = arc.iRepeatTime;
            bDirectional = arc.bDirectional;
            bShouldAnchorEffects = arc.bShouldAnchorEffects;
            bShouldAnchorToConsumedActor = arc.bShouldAnchorToConsumedActor;
            vAnchorOffset = arc.vAnchorOffset;
            bCleanOnEnd = arc.bCleanOnEnd;
            sfx_launch = arc.sfx_launch;
            iMaxRepeats = arc.iMaxRepeats;

            // Gives this instance a fresh repeat countdown.
            iNumRepeats = iMaxRepeats;

            foreach ( EmitterEvent evt in arc.emitterEvents )
            {
                EmitterEvent evtToAdd = new EmitterEvent();
                evtToAdd.bFired = false;
                evtToAdd.effect = evt.effect;
                evtToAdd.iTimeToPlay = evt.iTimeToPlay;
                evtToAdd.offsetFromEmitter = evt.offsetFromEmitter;

                emitterEvents.Add( evtToAdd );
            }

            foreach ( string emitter in arc.endEmitters )
            {
                endEmitters.Add( emitter );
            }

            bIsTargetListEmitter = arc.bIsTargetListEmitter;
            fTimeBetweenTargetShots = arc.fTimeBetweenTargetShots;

            // If an emitter has no explicit repeat time AND it repeats, we assume that it should repeat its max runtime.
            if ( iRepeatTime == 0 && bRepeat )
            {
                // Example: repeat on, runtime 2 and no repeattime gives iRepeatTime 2000, so
                // events restart each time the clock passes 2000 ms.
                iRepeatTime = iMaxRunTime;
            }

            base.InitFromArchetype( _arc );
        }

        /// <summary>
        /// Rewinds the emitter for another pass: clears the particle list, marks all events unfired
        /// and sets the clock to 0. Update calls it on each repeat. Particles from earlier passes
        /// are then no longer in myParticles, so bCleanOnEnd does not reach them.
        /// </summary>
        public void PrepareEmitter()
        {
            myParticles.Clear();

            for ( int i = 0; i < emitterEvents.Count; i++ )
            {
                emitterEvents[ i ].bFired = false;
            }

            iRunningTime = 0;
        }

        /// <summary>
        /// Queues a status effect to apply when the emitter launches. Duplicate names are ignored.
        /// Applier and victim are overwritten on every call, so the last caller's pair applies to
        /// all queued effects.
        /// </summary>
        public void AddStatusEffectOnFire( string strEffect, dmCreature caster, dmCreature victim )
        {
            if ( statusEffectsToApply == null )
            {
                statusEffectsToApply = new List<string>();
            }

            if ( !statusEffectsToApply.Contains( strEffect ) )
            {
                statusEffectsToApply.Add( strEffect );
            }

            statusEffectApplier = caster;
            statusEffectVictim = victim;
        }

        public virtual void ModifyVFXColors( Color minColor, Color maxColor )
        {
            bPassColorsToVertexEmitter = true;
            vfxMinColor = minColor;
            vfxMaxColor = maxColor;
        }

        /// <summary>
        /// Sets both Location and the spawn center, so events fire from this exact point instead of
        /// falling back to Location.
        /// </summary>
        public virtual void SetExactLocation( Vector2 exactLocation )
        {
            Location = (LocValue)exactLocation;
            emitterSpawnCenter = exactLocation;
        }

        public void SetParticlePayload( dmAttackRecord payload )
        {
            particlePayload = payload;
            iNumPayloadsToDeliver = -1; // Unlimited payloads!
        }

        /// <summary>
        /// A positive count limits how many spawned particles get the payload, and zero gives none.
        /// The one-argument overload uses -1 for no limit.
        /// </summary>
        public void SetParticlePayload( dmAttackRecord payload, int iNumTimesToFire )
        {
            particlePayload = payload;
            iNumPayloadsToDeliver = iNumTimesToFire;
        }

        public void AssignSpriteForVFX( dmSprite _sprite )
        {
            spriteToPassToParticle = _sprite;
            bPassSpriteToVertexEmitter = true;
        }

        /// <summary>
        /// Shares spriteToPassToParticle with AssignSpriteForVFX. Calling both leaves both flags
        /// on, with whichever sprite was assigned last.
        /// </summary>
        public void AssignSpriteToAllParticles( dmSprite _sprite )
        {
            spriteToPassToParticle = _sprite;
            bPassSpriteToAllParticles = true;
        }

        /// <summary>
        /// This allows you to specify a vertex emitter that runs from/to something specific.
        /// </summary>
        /// <param name="vStartOffset"></param>
        /// <param name="vEndOffset"></param>
        public void AdjustStartAndEndLocationsByPixels( Vector2 vStartOffset, Vector2 vEndOffset )
        {
            // Pixel offsets are divided by 64 to get location units. A start offset of (32, -64)
            // moves the emitter by (0.5, -1).
            Vector2 vConvertedStart = vStartOffset / 64.0f;
            Vector2 vConvertedEnd = vEndOffset / 64.0f;

            SetExactLocation( (Vector2)Location + vConvertedStart );
            endLocation += vConvertedEnd;
        }

        /// <summary>
        /// Pushes the clock negative. A 1.5 s delay on a fresh emitter gives -1500 ms, so the
        /// launch sound waits until the clock reaches 0. Repeated calls add up.
        /// </summary>
        public void SetStartDelay( float fSeconds )
        {
            // decrement the run timer to extend the duration

            iRunningTime -= (int)( fSeconds * 1000.0f );
        }

        public override void Update( dmGame theGame )
        {
            // Because emitters no longer update the same time as the game now (they can be "updated" multiple times) we need
            // to handle emitters differently.
            double dTimeToCountDown;

            // Checked before the clock advances, so on a delayed emitter this runs on the first
            // Update after the clock has reached 0.
            if ( iRunningTime >= 0 && !bPlayedLaunchSFX )
            {
                if ( sfx_launch != null )
                {
                    dmAudio.PlayParticleFX( sfx_launch );
                }
                bPlayedLaunchSFX = true;

                if ( statusEffectsToApply != null )
                {
                    // Let's go ahead and spawn these effects on the victim.
                    foreach ( string effect in statusEffectsToApply )
                    {
                        if ( !string.IsNullOrEmpty( effect ) )
                        {
                            // Assumes statusEffectVictim is set; AddStatusEffectOnFire sets it
                            // together with the list.
                            statusEffectVictim.AddNewStatusEffect( effect, statusEffectApplier );
                        }
                    }
                }
            }

            // Target-list emitters return here, so they skip the clock, anchoring, repeats, events
            // and base.Update.
            if ( bIsTargetListEmitter  )
            {
                UpdateTargetListStyleEmitter( theGame );
                return;
            }

            dTimeToCountDown = theGame.GameUpdateFrameDeltaTime;

            // The frame delta is scaled by 1000 like the definition times, then truncated to whole
            // milliseconds.
            iRunningTime += (int)( dTimeToCountDown * 1000.0f );

            if ( anchorActor != null )
            {
                Location = anchorActor.Location;
                // Placed at the anchor's world position plus vAnchorOffset, lifted by the anchor's
                // juggle height so the effect follows the actor while it is raised.
                SetExactLocation( anchorActor.GetWorldPosition() + vAnchorOffset - new Vector2( 0, anchorActor.juggle_fHeight ) );

                // Anchor actor has probably moved, so let's restart its smooth movement for this turn
                anchorActor.DoneSmoothMoving();
            }

            // Example: iMaxRepeats 3 sets the countdown to 3. Each time the clock passes
            // iRepeatTime the emitter resets, and after the third reset bRepeat turns off so the
            // run-time check below can remove it. With iMaxRepeats 0 the emitter never stops
            // repeating.
            if ( bRepeat )
            {
                // We need to repeat a certain number of times, but not longer than iMaxRunTime
                if ( iRunningTime > iRepeatTime )
                {
                    // Allows certain (specified in the .def) effects to repeat
                    PrepareEmitter();

                    if ( iMaxRepeats != 0 )
                    {
                        iNumRepeats--;

                        if ( iNumRepeats <= 0 )
                        {
                            bRepeat = false;
                        }
                    }

                    // Lets the launch sound and status effects play again on the new pass.
                    bPlayedLaunchSFX = false;
                }
            }

            // Removal needs repetition to be over and a positive run time. The event loop still
            // runs this frame, but FireEmitterEvent returns early once bRemove is set.
            if ( !bRepeat && iRunningTime > iMaxRunTime && iMaxRunTime > 0 )
            {
                RemoveMeFromGame( theGame );
            }

            // Defines effects this emitter has.
            for ( int i = 0; i < emitterEvents.Count; i++ )
            {
                EmitterEvent evt = emitterEvents[ i ];

                // The comparison is strict, so an event at time 0 fires only on a frame where the
                // clock is above 0. Right after a reset the clock is 0, so such events wait one
                // more frame.
                if ( !evt.bFired && evt.iTimeToPlay < iRunningTime )
                {
                    FireEmitterEvent( evt, theGame );
                    evt.bFired = true;
                }
            }

            base.Update( theGame );
        }

        /// <summary>
        /// Counts down in seconds. The countdown starts at 0, so the first shot goes out on the
        /// first update. Adding the interval back, rather than assigning it, keeps leftover time.
        /// Example: interval 0.2 s with iMaxShotsToFire 3 fires at about 0, 0.2 and 0.4 s, then
        /// removes the emitter.
        /// </summary>
        private void UpdateTargetListStyleEmitter( dmGame theGame )
        {
            double dTimeToCountDown = theGame.GameUpdateFrameDeltaTime;
            m_fRemainingTimeBetweenTargetShots -= (float)dTimeToCountDown;

            if ( m_fRemainingTimeBetweenTargetShots <= 0.0f )
            {
                m_fRemainingTimeBetweenTargetShots += fTimeBetweenTargetShots;

                // Dead targets are dropped before each pick.
                targetList.RemoveAll( a => a.health <= 0 );

                if ( alreadyTargeted == null )
                {
                    alreadyTargeted = new List<dmActor>();
                }

                // Once every remaining target has been hit, the history is cleared so targets can
                // be chosen again.
                if ( alreadyTargeted.Count >= targetList.Count )
                {
                    alreadyTargeted.Clear();
                }

                if ( targetList.Count == 0 )
                {
                    // With no targets left, the shot count is set to the maximum, and the Count
                    // check below removes the emitter.
                    m_iTargetShotsFired = iMaxShotsToFire;
                }
                else
                {
                    int iTries = 0;

                    dmActor a = targetList[ ( dmUtilities.RandomInt() % targetList.Count ) ];

                    // Rerolls up to ten times to find a target not yet shot this cycle; after
                    // that, a repeat target is accepted.
                    while ( iTries < 10 && alreadyTargeted.Contains( a ) )
                    {
                        iTries++;

                        a = targetList[ ( dmUtilities.RandomInt() % targetList.Count ) ];
                    }

                    if ( a != null )
                    {
                        // With no shot limit, each target leaves the list once hit, so the emitter
                        // ends when the list empties.
                        if ( iMaxShotsToFire < 0 )
                        {
                            targetList.Remove( a );
                        }
                        else
                        {
                            alreadyTargeted.Add( a );
                        }

                        // Each shot launches a fresh power copied from powerToFire, from the
                        // emitter's location to the target's.
                        dmSpecialPower power = new dmSpecialPower();
                        power.InitFromArchetype( powerToFire );
                        power.bLaunchEffectHasBeenPlayed = false;

                        power.LaunchSpecialPower( emitterLauncher, Location, a.Location, theGame );
                    }
                }

                // Counted even when no target was available.
                m_iTargetShotsFired++;

                if ( ( iMaxShotsToFire >= 0 && m_iTargetShotsFired >= iMaxShotsToFire ) || targetList.Count == 0 )
                {
                    RemoveMeFromGame( theGame );
                }
            }

        }

        /// <summary>
        /// The emitter defines several new effects that may be generated.
        /// </summary>
        /// <param name="e"></param>
        public void FireEmitterEvent( EmitterEvent e, dmGame theGame )
        {
            // Stops events from spawning after the emitter has been marked for removal.
            if ( bRemove )
            {
                return;
            }

            if ( emitterSpawnCenter == Vector2.Zero )
            {
                emitterSpawnCenter = (Vector2)Location;
            }

            // A particle effect used as the anchor supplies its draw location as the spawn center.
            if ( anchorActor != null && anchorActor is dmParticleEffect )
            {
                emitterSpawnCenter = ( (dmParticleEffect)anchorActor ).drawLoc;
            }

            if ( e.offsetFromEmitter != Vector2.Zero )
            {
                // Apply the offset by the rotation of the emitter first and then add that to the spawn center
                Vector2 originalSpawnCenter = emitterSpawnCenter;

                Vector2 rotationVector = Vector2.Zero;
                // rotationVector works out to (cos r, sin r) for emitterRotation r, a unit vector
                // along the rotation. Only the offset's length is used, so with rotation 0 an
                // offset of (0, 2) becomes (2, 0) before ConvertVectorToTileMovementVector.
                float fAnglePlus90 = (float)emitterRotation + (float)( Math.PI * 0.5 );
                rotationVector.X = (float)Math.Sin( fAnglePlus90 );
                rotationVector.Y = (float)Math.Cos( fAnglePlus90 ) * -1.0f;

                emitterSpawnCenter += dmUtilities.ConvertVectorToTileMovementVector( rotationVector * e.offsetFromEmitter.Length() );

                // The shifted center is kept only if it lands on an existing, non-wall tile with
                // no non-creature actor that blocks line of sight. Otherwise the unshifted center
                // is restored.
                if ( theGame.theCurrentLevel != null )
                {
                    WorldTile t = theGame.theCurrentLevel.GetTile( (int)emitterSpawnCenter.X, (int)( emitterSpawnCenter.Y + 0.126f ) );

                    if ( t == null || t.IsWall() )
                    {
                        emitterSpawnCenter = originalSpawnCenter;
                    }
                    else
                    {
                        foreach ( dmActor actor in t.ContainedObjects() )
                        {
                            if ( actor.bBlockLOS && !( actor is dmCreature ) )
                            {
                                emitterSpawnCenter = originalSpawnCenter;
                            }
                        }
                    }
                }
            }

            // This is for strings that result in emitters
            dmEmitter emitter = theGame.SpawnEmitterFromArchetype( e.effect );

            if ( emitter != null )
            {
                emitter.SetExactLocation( emitterSpawnCenter );
                // The spawned emitter's destination is its own start point.
                emitter.endLocation = emitterSpawnCenter;
                return;
            }

            dmParticleEffect particle = theGame.SpawnParticleEffectFromArchetype( e.effect );

            // For particle effects
            if ( particle != null )
            {
                // && binds tighter than ||, so an empty sprite name alone is enough to enter this
                // branch. Otherwise the particle must not be VFX-only, the emitter must have no
                // end actor, and the sprite name must be null. The particle then borrows the
                // anchor actor's sprite, if there is an anchor.
                if ( !particle.bUseVfxOnly  && endActorTarget == null && particle.strSpriteName == null || particle.strSpriteName == "" )
                {
                    if ( anchorActor != null )
                    {
                        dmActor actorGiveMeVFX = anchorActor;

                        particle.AssignSprite( actorGiveMeVFX.sprite );
                    }
                }

                // Applied after the anchor sprite, so this sprite wins when both apply.
                if ( bPassSpriteToAllParticles )
                {
                    particle.AssignSprite( spriteToPassToParticle );
                }

                particle.sprite.drawSort = 0.0f;

                // For adding sprites to vertex emitters
                if ( bPassSpriteToVertexEmitter )
                {
                    particle.vfxSprite = spriteToPassToParticle;
                    particle.bAssignSpriteToVertexEmitter = true;
                }

                if ( bPassColorsToVertexEmitter )
                {
                    particle.bPassColorsToVertexEmitter = true;
                    particle.vfxMinColor = vfxMinColor;
                    particle.vfxMaxColor = vfxMaxColor;
                }

                // A locked end actor overrides endLocation as the destination.
                if ( endActorTarget == null )
                {
                    particle.destination = endLocation;
                }
                else
                {
                    particle.destination = (Vector2)( endActorTarget.Location );
                }

                particle.SetExactLocation( emitterSpawnCenter );
                particle.fActorDrawScale = this.fActorDrawScale;

                // Example: SetParticlePayload(p, 2) gives the payload to the first two particles
                // and to none after them. The one-argument form gives it to every particle.
                if ( particlePayload != null )
                {
                    if ( iNumPayloadsToDeliver == -1 || iNumPayloadsToDeliver > 0 )
                    {
                        particle.AddPayloadToDeliver( particlePayload );
                        if ( iNumPayloadsToDeliver > 0 )
                        {
                            iNumPayloadsToDeliver--;
                        }
                    }
                }

                if ( bDirectional || bSpriteShouldRotate )
                {
                    particle.spriteRotation += emitterRotation;
                }

                if ( bShouldAnchorEffects && anchorActor != null )
                {
                    particle.SetAnchorActor( anchorActor, new Vector2( 0.5f, 0.5f ) + vAnchorOffset );
                }

                particle.fCurrentBobValue = (float)emitterRotation;
                myParticles.Add( particle );
            }
        }

        public void SetEmitterRotation( double dValue )
        {
            emitterRotation = dValue;
        }

        /// <summary>
        /// Also sets bSpriteShouldRotate, which FireEmitterEvent reads to decide whether particles
        /// take the emitter's rotation, and stores the particle lock flag.
        /// </summary>
        public void SetEmitterRotation(double dValue, bool bRotateSprite, bool bAlsoLockParticles)
        {
            emitterRotation = dValue;
            bSpriteShouldRotate = bRotateSprite;
            bParticleShouldLockToEmitterRotation = bAlsoLockParticles;
        }

        /// <summary>
        /// Runs the emitter's end actions before the base removal. Each end emitter is spawned at
        /// endLocation with that same point as its destination. With bCleanOnEnd, tracked particles
        /// are removed after their bound vertex emitters are shut down. A power stored in the
        /// power_on_impact script var is then executed, using the attacker and locations from the
        /// other power_ script vars.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            foreach ( string emitter in endEmitters )
            {
                dmEmitter emitterToAdd = theGame.SpawnEmitterFromArchetype( emitter );

                emitterToAdd.Location = (LocValue)endLocation;
                emitterToAdd.endLocation = endLocation;
            }

            if ( bCleanOnEnd )
            {
                foreach ( dmParticleEffect p in myParticles )
                {
                    // Do this in case we have a machine-gun style emitter result that needs this to complete not attaching to a new emitter
                    if ( p.boundVertexEmitter != null )
                    {
                        p.boundVertexEmitter.Shutdown();
                    }

                    p.RemoveMeFromGame( theGame );
                }
            }

            dmSpecialPower spOnImpact = GetScriptVar_Object( "power_on_impact" ) as dmSpecialPower;

            if ( spOnImpact != null )
            {
                dmActor attackerActor = GetScriptVar_Object( "power_attacker" ) as dmActor;

                // Cast directly, so whenever power_on_impact is set, these script vars must hold
                // LocValue values.
                LocValue startLoc = (LocValue)GetScriptVar_Object( "power_startloc" );
                LocValue endLoc = (LocValue)GetScriptVar_Object( "power_endloc" );

                spOnImpact.ExecuteSpecialPower( attackerActor, startLoc, endLoc, theGame );
            }

            base.RemoveMeFromGame( theGame );
        }

        public void SetAnchorActor( dmActor anchor )
        {
            SetAnchorActor( anchor, false );
        }

        /// <summary>
        /// Links both ways: the emitter follows the anchor, and the anchor lists the emitter in
        /// anchoredEmitter, which is created on first use. A null anchor leaves anchorActor
        /// unchanged. Passing false never clears an anchoring flag set earlier.
        /// </summary>
        public void SetAnchorActor( dmActor anchor, bool bAnchorParticlesToo )
        {
            if ( anchor != null )
            {
                anchorActor = anchor;

                dmActor a = anchor;

                if ( a.anchoredEmitter == null )
                {
                    a.anchoredEmitter = new List<dmEmitter>();
                }

                a.anchoredEmitter.Add( this );
            }

            if ( bAnchorParticlesToo )
            {
                bShouldAnchorEffects = bAnchorParticlesToo;
            }
        }
        #endregion

    }
}
