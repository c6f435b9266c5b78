/*
 * Drives a single sprite-based visual effect from creation to removal. Its settings come either
 * from a definition's key/value pairs or from an archetype copy, followed by optional Prepare/Set
 * calls from gameplay code. LaunchParticle then resolves every random and deferred value once:
 * speed dice, drift, spawn jitter, rotate distance, starting direction and size. Update advances
 * time in milliseconds and moves drawLoc by the chosen move style, firing OnParticleEnd when the
 * lifespan runs out, the destination is reached or the animation stops. OnParticleEnd spawns
 * follow-up emitters, items, chained copies, payloads and scripts, and hands any carried actor
 * back to the level. While an actor is carried, its hidden state, position and attached effects
 * belong to the particle until OnParticleEnd returns them.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DungeonMans
{
    public class dmParticleEffect : dmUpdateActor
    {
        /// <summary>
        /// Total life in milliseconds; every setter multiplies seconds by 1000. Update only ends on
        /// lifespan when this is above zero, so zero means no time limit.
        /// </summary>
        public double maxLifespan;
        /// <summary>
        /// Elapsed milliseconds, grown by Update each tick. SetStartDelay makes it negative, and
        /// the particle waits until it climbs back to zero.
        /// </summary>
        public double lifespan;
        /// <summary>
        /// Elapsed milliseconds after which Update scales the colour down towards zero at
        /// maxLifespan. The constructor's -1 switches fading off; 0 fades from the first frame.
        /// </summary>
        public double fadeAfterThisTime;
        public double fadeInTime;
        public ParticleEndCondition endCond;
        public ParticleMoveStyle moveStyle;
        public Vector2 moveDir;
        /// <summary>
        /// Dice text such as the value of a movespeed entry containing "d". It is rolled into speed
        /// at launch only when speed is still zero.
        /// </summary>
        public string strSpeedDieCode;
        public float speed;
        /// <summary>
        /// Target point in tiles, used by the pull, reach-destination and gather logic.
        /// LaunchParticle fills it itself for Gather, Meteor, Fall, Fountain and Rise.
        /// </summary>
        public Vector2 destination;
        public float pullSpeed;
        public float pullAccel;
        public float fDestinationTolerance; //How many tiles from the destination we can be before considering us AT the destination
        /// <summary>
        /// Half-width of the uniform random offset added to the destination at launch, so the
        /// result lies in [-fDestDrift, +fDestDrift] on each axis.
        /// </summary>
        public float fDestDrift;
        public float fOriginDrift;
        /// <summary>
        /// Half-width of a random sideways shift of the destination, measured at right angles to
        /// the start-to-destination line.
        /// </summary>
        public float fConeValue;
        /// <summary>
        /// Kept as text and parsed into sinePeriod at launch, trying a float first and an integer
        /// second.
        /// </summary>
        public string strSinePeriod;
        public float sinePeriod;
        public float amplitude;
        public dmActor anchorActor;
        /// <summary>
        /// Phase in the range 0..1, shared by the bob and rotate styles. Bob moves it forward and
        /// rotate moves it backward by frame time divided by sinePeriod.
        /// </summary>
        public float fCurrentBobValue;
        public Vector2 vAnchorOffset;
        /// <summary>
        /// Either a single number or a range understood by GetMinMaxFor; LaunchParticle turns it
        /// into fRotateDistance.
        /// </summary>
        public string strRotateDistance;
        public float fRotateDistance;
        public float fGatherRadius;
        /// <summary>
        /// Set once LaunchParticle has run from Update, so the one-time launch work never repeats.
        /// </summary>
        bool bLaunched;
        /// <summary>
        /// Maximum random spawn offset in pixels per axis; LaunchParticle divides by 64 to get
        /// tiles.
        /// </summary>
        public Vector2 spawnRange;
        public float shakeValue;
        public float screenShakeValue;
        public bool bOriginateFromEdge;
        public string animOnStart;
        public bool bNotReadyToDraw;
        /// <summary>
        /// Actor carried along with the effect. Update pins its location to drawLoc each tick, and
        /// OnParticleEnd drops it at consumedActorDest.
        /// </summary>
        public dmActor consumedActor;
        public LocValue consumedActorDest;
        public ESetActorFacingOnEnd facingOnEnd;
        public double spriteRotation;
        public Vector2 drawLoc;
        public Color drawColor;
        public Color originalDrawColor;
        public Vector2 originalDrawLoc;
        public bool bLockRotation;
        public bool bDrawMirrored;
        public double rotateSpeed;
        public string strInitialRotation;
        public float fSizeVariance;
        public float fSizeScale;
        public Rectangle spriteRenderRect;
        public float fChangeSize;
        public int iSpriteXVariance;
        public string strSpriteName;
        public Vector2 spriteOffset;
        public bool bDrawInExploredAreaOnly;
        /// <summary>
        /// Remaining chain targets. The queue object is passed from hop to hop, so every hop
        /// dequeues from the same instance.
        /// </summary>
        public Queue<dmActor> chainTargetQueue;
        public bool bIsDangerTargetIcon;
        public bool bDrawDuringDelay;
        /// <summary>
        /// Attack records delivered in insertion order when the effect ends; the list is created
        /// lazily on the first AddPayloadToDeliver.
        /// </summary>
        List<dmAttackRecord> payloadList;   //Override the payload for the effect; will be one payload delivered to each target
        /// <summary>
        /// Eight parallel slots: an emitter archetype name and an optional actor to place it on.
        /// OnParticleEnd walks slots 0..7 and skips null or empty names.
        /// </summary>
        protected string[] emittersOnEnd = new string[8];
        protected dmActor[] actorTargetsForEmittersOnEnd = new dmActor[8];
        /// <summary>
        /// Next free slot used by BuildFromEntityDef and by AddEmitterOnEnd when that call gives no
        /// slot.
        /// </summary>
        int iNumEmittersOnEnd;
        public string vfxEmitterArch;
        public dmVertexParticleEmitter boundVertexEmitter;
        public dmSprite vfxSprite;
        public bool bAssignSpriteToVertexEmitter;
        public string strSpriteToSendToVertexEmitter;
        public bool bPassColorsToVertexEmitter;
        public Color vfxMinColor;
        public Color vfxMaxColor;
        public bool bUseVfxOnly;
        public bool bLaunchDrawlocOverridden;
        public string strFxOnLaunch;
        public string strFxOnHitTarget;
        public string strFxOnLifeExpire;
        public string strFxLoop;
        float fMaximumJumpTime;
        /// <summary>
        /// Pivot, start and end vectors for the curved jump. The Toss style reuses vJumpLerp00 and
        /// vJumpLerp01 as its absolute start and end points.
        /// </summary>
        Vector2 vJumpLerpOrigin;
        Vector2 vJumpLerp00;
        Vector2 vJumpLerp01;
        float fJumpMagnitude;
        public dmActor script_actorInvoker;
        public dmActor script_actorTarget;
        public string script_runOnEnd;
        public string script_bannerDrop;
        public string script_archetypeOfPower;
        /// <summary>
        /// Starts at (-1, -1). The end script receives it as a fourth argument only when IsValid
        /// accepts it.
        /// </summary>
        public LocValue script_destLoc = new LocValue(-1, -1);
        public Action<dmParticleEffect> action_runOnEnd;
        /// <summary>
        /// Multiplied by the toss distance to get the toss duration in seconds, before clamping to
        /// vTossTimeMinMax.
        /// </summary>
        public float fTossTilesPerSecond;
        public Vector2 vTossTimeMinMax;
        public float fTossHeight;
        public dmItem spawnItemOnEnd;
        public LocValue itemSpawnDestination;
        public string spawnArchetypeOnEnd;
        public dmSprite shadowSprite;
        public string strShadowSprite;
        public Color shadowColor;
        /// <summary>
        /// Creature told through CompleteGrabAndCarryAction that the effect is over. While set,
        /// on-end emitters with no actor target appear half a tile above this creature.
        /// </summary>
        public dmCreature alertCreatureToFinishCatchAndCarryActionWhenImDone;
        public bool bUsePsychomanserGlow;
        public Dictionary<string, string> bouncyDebrisOnLaunch = new Dictionary<string, string>();
        public float fForcedDrawSortValue;

        //Constructors
        public dmParticleEffect()
        {
            // Defaults for a bare instance: white, unscaled, direct movement, no fade. The
            // tolerance is derived from speed at launch. Drawing stays off until LaunchParticle
            // clears bNotReadyToDraw.
            spriteOffset.X = 0;
            spriteOffset.Y = 0;
            drawColor = new Color(255, 255, 255, 255);
            moveStyle = ParticleMoveStyle.PMS_Direct;
            sinePeriod = 1;
            amplitude = 0.0f;
            fadeAfterThisTime = -1;
            bOriginateFromEdge = false;
            fDestinationTolerance = -0.1f;	//A negative value means "base this on current speed"

            spawnRange = new Vector2();

            // Effects are transient and are not written into saves.
            bDontSave = true;
            bNotReadyToDraw = true;
        }

        // Creates a particle
        public void Create(dmSprite spriteArch, Vector2 worldLocation, float maxLife, float fadeAfter, bool bSuspendGame, ParticleEndCondition endCondition)
        {
            // Seconds are converted to milliseconds, so maxLife 1.5 and fadeAfter 0.5 give 1500
            // and 500. With fadeAfter 0 the fade starts at once, because only -1 disables it.
            sprite = spriteArch;
            drawLoc = worldLocation;
            maxLifespan = maxLife * 1000.0f;
            lifespan = 0;
            fadeAfterThisTime = (fadeAfter * 1000.0f);
            endCond = endCondition;
            bSuspendGameWhileExists = bSuspendGame;
            drawColor = new Color(255, 255, 255, 255);

            // These replace the constructor's sinePeriod 1 and amplitude 0, so created particles
            // bob half a tile over two seconds if given the bob style.
            sinePeriod = 2;
            amplitude = 0.5f;

            // Picks a random horizontal frame index below iXVariance; sprites with no variance
            // always use frame 0.
            if (sprite.iXVariance > 0)
            {
                iSpriteXVariance = (dmUtilities.RandomInt() % sprite.iXVariance);
            }
            else
            {
                iSpriteXVariance = 0;
            }

            bOriginateFromEdge = false;

            bDontSave = true;

            // A fresh dictionary, so debris entries from any earlier setup are not spawned again
            // at launch.
            bouncyDebrisOnLaunch = new Dictionary<string, string>();
        }

        /// <summary>
        /// Attaches the dashing trail vertex emitter, using the carried actor's sprite when
        /// bHasActor is true. In that case ConsumeActor must already have set consumedActor. The
        /// game is suspended while the dash plays, and logic updating stops for the current tick.
        /// </summary>
        public void PrepareDashingParticle(bool bHasActor = true)
        {
            vfxEmitterArch = "vps_dashingtrail";
            if (bHasActor)
            {
                vfxSprite = consumedActor.sprite;
            }
            else
            {
                vfxSprite = sprite;
            }
            bAssignSpriteToVertexEmitter = true;

            bSuspendGameWhileExists = true;
            dmUtilities.theGame.StopGameLogicUpdatingThisTick();
        }

        /// <summary>
        /// Same pattern as the dash, with the knockback trail. consumedActor must already be set
        /// because its sprite feeds the trail.
        /// </summary>
        public void PrepareKnockbackParticle()
        {
            vfxEmitterArch = "vps_knockbacktrail";
            vfxSprite = consumedActor.sprite;

            bSuspendGameWhileExists = true;
            dmUtilities.theGame.StopGameLogicUpdatingThisTick();
        }

        /// <summary>
        /// Builds a circular arc from drawLoc to destination, so destination must be set first. The
        /// start direction is turned 45 degrees, with the sign flipped by which way the jump goes
        /// in X. The pivot is then placed L/sqrt(2) along it, where L is the jump length. That
        /// makes origin, pivot and destination a right isosceles triangle, so both endpoints lie at
        /// the same radius from the pivot. For a 4-tile jump the pivot sits about 2.83 tiles out.
        /// </summary>
        public void PrepareJumpingParticle(float jumpTime)
        {
            moveStyle = ParticleMoveStyle.PMS_CurvedJump;
            fMaximumJumpTime = jumpTime;
            maxLifespan = jumpTime * 1000.0f;

            Vector2 origin = drawLoc;
            Vector2 originToDest = destination - origin;
            fJumpMagnitude = originToDest.Length();
            Vector2 startHalfToDest = Vector2.Normalize(originToDest);
            float rotValue = originToDest.X > 0 ? 45 : -45;
            startHalfToDest = dmUtilities.RotateVector(startHalfToDest, dmUtilities.Deg2Rad(rotValue));

            float atan = fJumpMagnitude * fJumpMagnitude * 0.5f;
            atan = (float)Math.Sqrt(atan);
            vJumpLerpOrigin = origin + (startHalfToDest * atan);

            // Pivot-relative endpoints. Update blends between them by elapsed time over
            // fMaximumJumpTime, scales by the start radius and adds the pivot back.
            vJumpLerp00 = origin - vJumpLerpOrigin;
            vJumpLerp01 = destination - vJumpLerpOrigin;

            if (consumedActor != null)
            {
                // Converts the carried actor's vertical offset from pixels to tiles, at 64 pixels
                // per tile. The dust poof appears a quarter tile below the take-off point.
                drawLoc.Y += (consumedActor.iVerticalOffsetFromBottomOfSprite / 64.0f);

                dmEmitter emitterJump = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");

                Vector2 vLocForPoof = drawLoc;
                vLocForPoof.Y += 0.25f;

                emitterJump.SetExactLocation(vLocForPoof);
                emitterJump.endLocation = vLocForPoof;
            }

            bSuspendGameWhileExists = true;
            dmUtilities.theGame.StopGameLogicUpdatingThisTick();
        }

        /// <summary>
        /// Throws the caught actor upward and lets a strong pull drag it downward. For example,
        /// xDelta 2 gives moveDir (0.2, -1), which launch normalises and scales by speed 32 to
        /// about (6.3, -31.4) tiles per second. The destination sits 20 tiles below the catch
        /// point, with the pull accelerating by 120 tiles per second squared. Only the lifespan
        /// ends the effect, so maxLifespan must be positive for it to finish.
        /// </summary>
        public void PrepareGrabAndCarryParticle(float tossTime, Vector2 vCatchDest, int xDelta, dmCreature catcher)
        {
            destination = vCatchDest;
            moveStyle = ParticleMoveStyle.PMS_Gravity;
            destination.Y += 20;
            speed = 32;
            pullAccel = 60 * 2.0f;
            moveDir = new Vector2(xDelta * 0.1f, -1.0f);
            endCond = ParticleEndCondition.PEC_Lifespan;
            rotateSpeed = 720;

            alertCreatureToFinishCatchAndCarryActionWhenImDone = catcher;

            // Fills slot 0, so the poof appears above the catching creature when the effect ends.
            AddEmitterOnEnd("catch_monster_poof", null, 0);
        }

        /// <summary>
        /// A slot of zero or less falls back to iNumEmittersOnEnd. A slot of 8 or more is dropped
        /// without effect, because both slot arrays hold eight entries.
        /// </summary>
        public void AddEmitterOnEnd(string strEmitterName, dmActor optionalActorTarget, int iOptionalSlotNumber = 0)
        {
            if (iOptionalSlotNumber <= 0)
            {
                iOptionalSlotNumber = iNumEmittersOnEnd;
            }

            if (iOptionalSlotNumber >= emittersOnEnd.Length)
            {
                ///^WARNING TO THE DEVELOPER
                ///^You are trying to add emitters to a particle on a index outside its bounds, it may be necessary to add more or find out why this is happening and fix this
                return;
            }

            emittersOnEnd[iOptionalSlotNumber] = strEmitterName;
            actorTargetsForEmittersOnEnd[iOptionalSlotNumber] = optionalActorTarget;
        }

        /// <summary>
        /// Blanks every emitter name so OnParticleEnd spawns nothing; the actor target slots keep
        /// their values.
        /// </summary>
        public void ClearEmittersOnEnd()
        {
            for (int i = 0; i < emittersOnEnd.Length; i++)
            {
                emittersOnEnd[i] = "";
            }
        }

        public void AddPayloadToDeliver(dmAttackRecord record)
        {
            if (payloadList == null)
            {
                payloadList = new List<dmAttackRecord>();
            }

            payloadList.Add(record);
        }

        public void SetMoveStyle(ParticleMoveStyle pms)
        {
            moveStyle = pms;
        }

        /// <summary>
        /// Before launch, only the direction of moveDir matters. LaunchParticle normalises any
        /// non-zero moveDir and multiplies it by speed, so the final velocity is moveDirNormalized
        /// times tilesPerSecond.
        /// </summary>
        public void SetMoveVelocity(Vector2 moveDirNormalized, float tilesPerSecond)
        {
            moveDir = moveDirNormalized * tilesPerSecond;
            speed = tilesPerSecond;
        }

        /// <summary>
        /// Registers this effect in the anchor's anchoredEffects list, created on first use. Update
        /// removes the effect once the anchor is flagged bRemove.
        /// </summary>
        public void SetAnchorActor(dmActor anchor, Vector2 vOffset)
        {
            anchorActor = anchor;
            vAnchorOffset = vOffset;

            if (anchor.anchoredEffects == null)
            {
                anchor.anchoredEffects = new List<dmParticleEffect>();
            }

            anchor.anchoredEffects.Add(this);
        }

        public void SetSineInformation(float fSinePeriod, float fAmplitude)
        {
            sinePeriod = fSinePeriod;
            amplitude = fAmplitude;
        }

        public void SetDestination(Vector2 vDest, float pullTowardsDestTilesPerSecond, float accelTowardsDestTilesPerSecond) //Gravity style only, but you MUST call this before the particle launches
        {
            SetDestination(vDest, pullTowardsDestTilesPerSecond, accelTowardsDestTilesPerSecond, 0.75f);
        }

        /// <summary>
        /// pullSpeed is the starting pull in tiles per second and grows by pullAccel each second.
        /// The effect counts as arrived within destinationTolerance tiles. The three-argument
        /// overload uses 0.75.
        /// </summary>
        public void SetDestination(Vector2 vDest, float pullTowardsDestTilesPerSecond, float accelTowardsDestTilesPerSecond, float destinationTolerance) //Gravity style only, but you MUST call this before the particle launches
        {
            destination = vDest;
            pullSpeed = pullTowardsDestTilesPerSecond;
            pullAccel = accelTowardsDestTilesPerSecond;
            fDestinationTolerance = destinationTolerance;
        }

        /// <summary>
        /// With rotation locked, Update never changes spriteRotation, so rotToLockTo stays the
        /// drawn angle.
        /// </summary>
        public void SetLockRotation(bool bDoLockRotation, double rotToLockTo = 0, bool bMirrored = false)
        {
            bLockRotation = bDoLockRotation;
            spriteRotation = rotToLockTo;
            bDrawMirrored = bMirrored;
        }

        public void SetChainQueue(Queue<dmActor> targetingQueue)
        {
            chainTargetQueue = targetingQueue;
        }

        public void SetParticleOffsetAndRotationFromTile(WorldTile originTile, float fDistance, float fRotateDegrees, bool bUseCenterOfTile)
        {
            // A tile location is its corner as a whole number. Adding 0.5 to each axis moves the
            // origin to the tile centre.
            Vector2 vOrigin = (Vector2)originTile.Location;
            if (bUseCenterOfTile)
            {
                vOrigin += new Vector2(0.5f, 0.5f);
            }

            SetParticleOffsetAndRotationFromTile(vOrigin, fDistance, fRotateDegrees);
        }

        //Note: Assumes the orgin is in tiles and the draw is in world coordinates where 1 pixel is 1/64th of a tile
        public void SetParticleOffsetAndRotationFromTile(Vector2 vOrigin, float fDistance, float fRotateDegrees)
        {
            float rotateRadians = dmUtilities.Deg2Rad(fRotateDegrees);
            SetParticleOffsetAndRotationFromLocationWithRadians(vOrigin, fDistance, rotateRadians);
        }

        //Note: Assumes the orgin is in tiles and the draw is in world coordinates where 1 pixel is 1/64th of a tile
        public void SetParticleOffsetAndRotationFromLocationWithRadians(Vector2 vOrigin, float rotateDistance, float rotateRadians)
        {
            // Places the sprite on a circle: an angle of 0 gives an offset of (0, -distance), and
            // 90 degrees gives (distance, 0). The sprite is turned 90 degrees less than the
            // placement angle.
            Vector2 vDelta = Vector2.Zero;
            vDelta.X = (float)Math.Sin(rotateRadians);
            vDelta.Y = ((float)Math.Cos(rotateRadians)) * -1.0f;
            vDelta *= rotateDistance;

            spriteRotation = rotateRadians + dmUtilities.Deg2Rad(-90);
            drawLoc = vOrigin + vDelta;

            // Moves by half the sprite size in tiles so the sprite centres on the computed point;
            // a 64 by 32 sprite shifts by 0.5 and 0.25.
            drawLoc.X -= ((float)(sprite.Width / 64.0f)) * 0.5f;
            drawLoc.Y -= ((float)(sprite.Height / 64.0f)) * 0.5f;

            // Locked so the rotation chosen here survives Update's travel-direction facing.
            bLockRotation = true;
        }

        public override void AssignSprite(dmSprite _sprite)
        {
            sprite = _sprite;
            // Picks a random horizontal frame index when the sprite has more than one variant.
            if (_sprite.iXVariance > 1)
            {
                iSpriteXVariance = (dmUtilities.RandomInt() % sprite.iXVariance);
            }

            // The shadow is kept as a name until a sprite is assigned, then resolved through the
            // renderer for DrawActor.
            if (strShadowSprite != null)
            {
                shadowSprite = dmUtilities.theGame.theRenderer.GetSpriteByName(strShadowSprite);
            }
        }

        public override Vector2 GetWorldPosition()
        {
            return drawLoc;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            char[] delimiters = new char[] { ',' };
            string szKey = null;
            string szVal = null;

            // Each key/value pair is read from the definition's cursor. The loop only moves on
            // through def.Advance, so each early continue calls it first.
            def.ResetCounter();

            while (def.GetKeyAndValue(ref szKey, ref szVal))
            {
                szKey = szKey.ToLowerInvariant();

                // Substring match, so keys such as emitteronend1 and emitteronend2 each take the
                // next free slot in order.
                if (szKey.Contains("emitteronend"))
                {
                    emittersOnEnd[iNumEmittersOnEnd] = szVal.ToLowerInvariant();
                    iNumEmittersOnEnd++;
                    def.Advance();
                    continue;
                }

                // The value splits at the first comma into a debris name and a dice count. A
                // repeated name replaces the earlier count.
                if (szKey.Contains("gibs"))	//This'll look something like Scrap = 3d10
                {
                    string[] split = szVal.ToLowerInvariant().Split(',');
                    bouncyDebrisOnLaunch[split[0]] = split[1];

                    def.Advance();
                    continue;
                }

                switch (szKey)
                {
                    case "sprite": strSpriteName = szVal.ToLowerInvariant(); break;
                    case "drawoffset":
                        // Two comma-separated numbers in tiles, added to drawLoc at launch unless
                        // an anchor places the effect.
                        string[] offsets = szVal.ToLowerInvariant().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                        spriteOffset.X = dmUtilities.GetFloatValue(offsets[0]);
                        spriteOffset.Y = dmUtilities.GetFloatValue(offsets[1]);
                        break;
                    case "drawcolor":
                        // Expects "r,g,b" or "r,g,b,a" with each part from 0 to 255; alpha
                        // defaults to fully opaque. byte.Parse throws on anything else.
                        string[] colors = szVal.ToLowerInvariant().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                        drawColor = new Color();
                        drawColor.R = byte.Parse(colors[0]);
                        drawColor.G = byte.Parse(colors[1]);
                        drawColor.B = byte.Parse(colors[2]);
                        if (colors.Length > 3)
                        {
                            drawColor.A = byte.Parse(colors[3]);
                        }
                        else
                        {
                            drawColor.A = (byte)255;
                        }
                        break;
                    case "startanim": animOnStart = szVal.ToLowerInvariant(); break;
                    case "sineperiod": strSinePeriod = szVal.ToLowerInvariant(); break;
                    case "amplitude": amplitude = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    // Definitions give these times in seconds; they are stored as milliseconds to
                    // match lifespan.
                    case "lifespan": maxLifespan = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()) * 1000.0; break;
                    case "fadeafter": fadeAfterThisTime = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()) * 1000.0; break;
                    case "fadein": fadeInTime = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()) * 1000.0; break;
                    case "movespeed":
                        // Any value containing "d" is treated as a dice code and rolled at launch.
                        // Anything else becomes a fixed speed in tiles per second.
                        if (szVal.ToLowerInvariant().Contains("d"))
                        {
                            strSpeedDieCode = szVal.ToLowerInvariant();
                        }
                        else
                        {
                            speed = dmUtilities.GetFloatValue(szVal.ToLowerInvariant());
                        }
                        break;
                    // The pullspeed key fills pullAccel, the per-second growth of the pull, while
                    // pullSpeed itself starts at zero.
                    case "pullspeed": pullAccel = dmUtilities.GetFloatValue(szVal); break;
                    // Degrees per second. Zero makes Update face the sprite along its travel
                    // instead of spinning it.
                    case "rotatespeed": rotateSpeed = dmUtilities.GetIntValue(szVal); break;
                    case "sizevariance": fSizeVariance = dmUtilities.GetFloatValue(szVal); break;
                    case "sizescale": fSizeScale = dmUtilities.GetFloatValue(szVal); break;
                    case "changesize": fChangeSize = dmUtilities.GetFloatValue(szVal); break;
                    // Pixel amounts, converted to tiles at launch.
                    case "spawnrange_px_x": spawnRange.X = dmUtilities.GetIntValue(szVal); break;
                    case "spawnrange_px_y": spawnRange.Y = dmUtilities.GetIntValue(szVal); break;
                    case "dangertarget": bIsDangerTargetIcon = true; break;
                    case "destdrift": fDestDrift = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "origindrift": fOriginDrift = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "tossspeed": fTossTilesPerSecond = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "tossminmax":
                        string[] minmax = szVal.Split(',');
                        vTossTimeMinMax = new Vector2(dmUtilities.GetFloatValue(minmax[0].ToLowerInvariant()), dmUtilities.GetFloatValue(minmax[1].ToLowerInvariant()));
                        break;
                    case "tossheight": fTossHeight = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "conevalue": fConeValue = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    // Kept as text because it may hold a range; LaunchParticle resolves it.
                    case "rotatedistance": strRotateDistance = szVal.ToLowerInvariant(); break;
                    case "shake": shakeValue = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "screenshake": screenShakeValue = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "radius": fGatherRadius = dmUtilities.GetFloatValue(szVal.ToLowerInvariant()); break;
                    case "lockrotation": bLockRotation = dmUtilities.ParseBoolean(szVal.ToLowerInvariant()); break;
                    case "initialrotation": strInitialRotation = szVal.ToLowerInvariant(); break;
                    case "originfromedge": bOriginateFromEdge = dmUtilities.ParseBoolean(szVal.ToLowerInvariant()); break;

                    //Vertex Emitter Data
                    case "vfx_bindemitter": vfxEmitterArch = szVal.ToLowerInvariant(); break;
                    case "vfx_assignsprite": bAssignSpriteToVertexEmitter = dmUtilities.ParseBoolean(szVal.ToLowerInvariant()); break;
                    case "vfx_setsprite": bAssignSpriteToVertexEmitter = true; strSpriteToSendToVertexEmitter = szVal.ToLowerInvariant(); break;
                    // The SFX keys store sound names that LaunchParticle and Update play through
                    // dmAudio; sfx_launch and launch_sfx set the same field.
                    case "vfx_only": bUseVfxOnly = dmUtilities.ParseBoolean(szVal); break;

                    //SFX
                    case "sfx_launch": strFxOnLaunch = szVal.ToLowerInvariant(); break;
                    case "launch_sfx": strFxOnLaunch = szVal.ToLowerInvariant(); break;
                    case "hit_sfx": strFxOnHitTarget = szVal.ToLowerInvariant(); break;
                    case "end_sfx": strFxOnLifeExpire = szVal.ToLowerInvariant(); break;
                    case "loop_sfx": strFxLoop = szVal.ToLowerInvariant(); break;
                    case "script_end": script_runOnEnd = szVal.ToLowerInvariant(); break;
                    case "script_bannerdrop": script_bannerDrop = szVal.ToLowerInvariant(); break;

                    case "style":
                        // Maps style names onto move styles; unknown names leave the previous
                        // style. Fall, Fountain and Rise get further setup at launch, and Fountain
                        // and Rise become Gravity there.
                        switch (szVal.ToLowerInvariant())
                        {
                            case "direct": moveStyle = ParticleMoveStyle.PMS_Direct; break;
                            case "gravity": moveStyle = ParticleMoveStyle.PMS_Gravity; break;
                            case "sinebob": moveStyle = ParticleMoveStyle.PMS_BobAroundPoint; break;
                            case "static": moveStyle = ParticleMoveStyle.PMS_Static; break;
                            case "dest": moveStyle = ParticleMoveStyle.PMS_TowardsDest; break;
                            case "destination": moveStyle = ParticleMoveStyle.PMS_TowardsDest; break;
                            case "random": moveStyle = ParticleMoveStyle.PMS_Random; break;
                            case "fall": moveStyle = ParticleMoveStyle.PMS_Fall; break;
                            case "rise": moveStyle = ParticleMoveStyle.PMS_Rise; break;
                            case "rotate": moveStyle = ParticleMoveStyle.PMS_RotateAroundPoint; break;
                            case "fountain": moveStyle = ParticleMoveStyle.PMS_Fountain; break;
                            case "meteor": moveStyle = ParticleMoveStyle.PMS_Meteor; break;
                            case "toss": moveStyle = ParticleMoveStyle.PMS_Toss; break;
                            case "gather": moveStyle = ParticleMoveStyle.PMS_Gather; break;
                            default: break;
                        }
                        break;

                    case "endcondition":
                        // Unknown end condition names keep the current one.
                        switch (szVal.ToLowerInvariant())
                        {
                            case "lifespan": endCond = ParticleEndCondition.PEC_Lifespan; break;
                            case "destination": endCond = ParticleEndCondition.PEC_ReachDestination; break;
                            case "dest": endCond = ParticleEndCondition.PEC_ReachDestination; break;
                            case "none": endCond = ParticleEndCondition.PEC_NoEnd; break;
                            case "animover": endCond = ParticleEndCondition.PEC_AnimOver; break;
                            default: break;
                        }
                        break;
                    case "suspendgame": bSuspendGameWhileExists = dmUtilities.ParseBoolean(szVal.ToLowerInvariant()); break;
                    case "shadowcolor": shadowColor = dmUtilities.ParseColor(szVal.ToLowerInvariant()); break;
                    case "shadowsprite": strShadowSprite = szVal.ToLowerInvariant(); break;
                    case "psychosprite": bUsePsychomanserGlow = dmUtilities.ParseBoolean(szVal); break;
                    case "forceddrawsort": fForcedDrawSortValue = dmUtilities.GetFloatValue(szVal); break;
                    default: break;
                }

                def.Advance();
            }


            // Runs after the particle-specific keys have been read.
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);

            // The archetype must itself be a dmParticleEffect, or the cast throws.
            dmParticleEffect castArch = (dmParticleEffect)_arc;

            spriteOffset = castArch.spriteOffset;
            fDestDrift = castArch.fDestDrift;
            fOriginDrift = castArch.fOriginDrift;
            strSinePeriod = castArch.strSinePeriod;
            amplitude = castArch.amplitude;
            strSpriteName = castArch.strSpriteName;
            drawColor = castArch.drawColor;
            moveStyle = castArch.moveStyle;
            maxLifespan = castArch.maxLifespan;
            sprite = castArch.sprite;
            strShadowSprite = castArch.strShadowSprite;
            shadowColor = castArch.shadowColor;

            moveStyle = castArch.moveStyle;
            endCond = castArch.endCond;
            strSpeedDieCode = castArch.strSpeedDieCode;
            speed = castArch.speed;
            fRotateDistance = castArch.fRotateDistance;
            strRotateDistance = castArch.strRotateDistance;

            fSizeVariance = castArch.fSizeVariance;
            fSizeScale = castArch.fSizeScale;

            fTossTilesPerSecond = castArch.fTossTilesPerSecond;
            vTossTimeMinMax = castArch.vTossTimeMinMax;

            bSuspendGameWhileExists = castArch.bSuspendGameWhileExists;
            pullAccel = castArch.pullAccel;
            rotateSpeed = castArch.rotateSpeed;
            fConeValue = castArch.fConeValue;
            fadeAfterThisTime = castArch.fadeAfterThisTime;
            fadeInTime = castArch.fadeInTime;
            bOriginateFromEdge = castArch.bOriginateFromEdge;
            shakeValue = castArch.shakeValue;
            screenShakeValue = castArch.screenShakeValue;
            bLockRotation = castArch.bLockRotation;
            strInitialRotation = castArch.strInitialRotation;
            bDrawInExploredAreaOnly = castArch.bDrawInExploredAreaOnly;

            animOnStart = castArch.animOnStart;

            // Copied into a new array so slots changed on this instance leave the archetype's
            // array untouched. The actor target array is not copied and keeps its own eight empty
            // slots.
            if (castArch.emittersOnEnd != null)
            {
                int iCount = castArch.emittersOnEnd.Length;
                emittersOnEnd = new string[iCount];
                for (int i = 0; i < iCount; i++)
                {
                    emittersOnEnd[i] = castArch.emittersOnEnd[i];
                }
            }

            //Vfx
            vfxEmitterArch = castArch.vfxEmitterArch;
            bUseVfxOnly = castArch.bUseVfxOnly;
            bAssignSpriteToVertexEmitter = castArch.bAssignSpriteToVertexEmitter;
            strSpriteToSendToVertexEmitter = castArch.strSpriteToSendToVertexEmitter;

            //Randomize
            spawnRange = castArch.spawnRange;

            strFxOnLaunch = castArch.strFxOnLaunch;
            strFxLoop = castArch.strFxLoop;
            strFxOnHitTarget = castArch.strFxOnHitTarget;
            strFxOnLifeExpire = castArch.strFxOnLifeExpire;

            bIsDangerTargetIcon = castArch.bIsDangerTargetIcon;
            fTossHeight = castArch.fTossHeight;

            //Gather
            fGatherRadius = castArch.fGatherRadius;

            fChangeSize = castArch.fChangeSize;

            bUsePsychomanserGlow = castArch.bUsePsychomanserGlow;

            fForcedDrawSortValue = castArch.fForcedDrawSortValue;

            // A toss needs some arc height, so 0 becomes 3.
            if (fTossHeight == 0)
            {
                fTossHeight = 3;
            }

            //Look for a scriptToRun
            script_runOnEnd = castArch.script_runOnEnd;
            script_bannerDrop = castArch.script_bannerDrop;

            // Dictionary.Add throws on a repeated key, so this relies on the instance's dictionary
            // still being empty, as the field initializer leaves it.
            foreach (KeyValuePair<string, string> pair in castArch.bouncyDebrisOnLaunch)
            {
                bouncyDebrisOnLaunch.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Converts a total turn into degrees per second over the current lifespan: 360 degrees
        /// over 2000 ms gives 180. maxLifespan must already be non-zero. A Toss particle recomputes
        /// it at launch, after this call.
        /// </summary>
        public void RotateParticleThisManyDegreesOverLifetime(float fDesiredRotation)
        {
            rotateSpeed = fDesiredRotation / (maxLifespan / 1000.0);
            bLockRotation = false;
        }

        public void LaunchParticle(dmGame theGame)
        {
            //Pull speed die from a string
            if (speed == 0 && !string.IsNullOrEmpty(strSpeedDieCode))
            {
                speed = dmUtilities.RollDice(strSpeedDieCode);
            }

            // Spawns the rolled number of each debris type at the effect's tile, for example 3d10
            // scrap.
            foreach (KeyValuePair<string, string> pair in bouncyDebrisOnLaunch)
            {
                int iDrop = dmUtilities.RollDice(pair.Value);
                dmUtilities.SpawnGibs(pair.Key, (Vector2)this.Location, Vector2.Zero, iDrop);
            }

            // Each endpoint is shifted by a uniform offset in [-drift, +drift]. With drift 0.5 and
            // a random value of 0.8, the offset is -0.5 + 0.8 = 0.3.
            if (moveStyle == ParticleMoveStyle.PMS_Toss)
            {
                vJumpLerp00 = (Vector2)this.Location;
                vJumpLerp01 = destination;

                if (fOriginDrift > 0)
                {
                    vJumpLerp00.X += (fOriginDrift * -1.0f) + (float)(fOriginDrift * dmUtilities.RandomDouble() * 2);
                    vJumpLerp00.Y += (fOriginDrift * -1.0f) + (float)(fOriginDrift * dmUtilities.RandomDouble() * 2);
                }

                if (fDestDrift > 0)
                {
                    vJumpLerp01.X += (fDestDrift * -1.0f) + (float)(fDestDrift * dmUtilities.RandomDouble() * 2);
                    vJumpLerp01.Y += (fDestDrift * -1.0f) + (float)(fDestDrift * dmUtilities.RandomDouble() * 2);
                }


                // Duration is fTossTilesPerSecond times the distance. With a value of 0.1 over 5
                // tiles that gives 0.5, clamped to the min/max pair when its max is non-zero, then
                // stored as 500 ms.
                maxLifespan = fTossTilesPerSecond * (vJumpLerp01 - vJumpLerp00).Length();

                if (vTossTimeMinMax.Y != 0)
                {
                    maxLifespan = MathHelper.Clamp((float)maxLifespan, vTossTimeMinMax.X, vTossTimeMinMax.Y);
                }

                maxLifespan *= 1000.0f;
            }

            // Fading in Update scales from this launch colour, so later drawColor changes before
            // launch still count.
            originalDrawColor = drawColor;

            Vector2 measuringHelper = new Vector2(0.5f, 0.5f);

            //Launch the vertex emitter sustaining this effect
            if (vfxEmitterArch != null && vfxEmitterArch != "")
            {
                boundVertexEmitter = new dmVertexParticleEmitter();
                // The vertex system type is looked up by name in the DungeonMans namespace and
                // created through reflection. Its lifetime matches the particle's, in seconds.
                dmVertexParticleSystem system = (dmVertexParticleSystem)Activator.CreateInstance(null, "DungeonMans." + vfxEmitterArch).Unwrap();
                boundVertexEmitter.Initialize(system, ((float)maxLifespan) / 1000.0f, dmUtilities.theGame);

                // Offset of the emitter from this effect, in tiles. Unanchored it starts at 32 by
                // 32 pixels, which is half a tile. With a carried actor its Y becomes half the
                // larger sprite side minus half the height: a 64 by 32 sprite gives 32 - 16 = 16
                // pixels, or 0.25 tiles.
                if (anchorActor == null)
                {
                    measuringHelper = new Vector2(32, 32);

                    if (consumedActor != null)
                    {
                        int iMaxSpriteSize = Math.Max(sprite.Width, sprite.Height);
                        measuringHelper.Y = (iMaxSpriteSize / 2) - (sprite.Height / 2);
                    }

                    measuringHelper /= 64;

                    boundVertexEmitter.SetParent(this, measuringHelper);
                }
                else
                {
                    boundVertexEmitter.SetParent(this, measuringHelper);
                }

                // A named sprite overrides vfxSprite. vfxSprite must be non-null here, since its
                // TextureName is read. A sprite without a texture falls back to the carried
                // actor's sprite and facing, or to this effect's own sprite.
                if (bAssignSpriteToVertexEmitter)
                {
                    if (!string.IsNullOrEmpty(strSpriteToSendToVertexEmitter))
                    {
                        vfxSprite = theGame.theRenderer.GetSpriteByName(strSpriteToSendToVertexEmitter);
                    }

                    if (vfxSprite.TextureName != null)
                    {
                        if (consumedActor != null)
                        {
                            boundVertexEmitter.AssignSprite(vfxSprite, consumedActor.bFacingRight);
                        }
                        else
                        {
                            boundVertexEmitter.AssignSprite(vfxSprite, false);
                        }
                    }
                    else
                    {
                        if (consumedActor != null)
                        {
                            boundVertexEmitter.AssignSprite(consumedActor.sprite, consumedActor.bFacingRight);
                        }
                        else
                        {
                            boundVertexEmitter.AssignSprite(sprite, false);
                        }
                    }
                }

                if (bPassColorsToVertexEmitter)
                {
                    boundVertexEmitter.SetColorRange(vfxMinColor, vfxMaxColor);
                }

                dmUtilities.theGame.AddActorToGameLists(boundVertexEmitter);
            }

            if (strFxOnLaunch != null)
            {
                dmAudio.PlayParticleFX(strFxOnLaunch);
            }

            if (screenShakeValue > 0)
            {
                // Shake time accumulates, so several launching effects stack their shakes.
                theGame.camShakeTime += screenShakeValue;
            }

            // Tries a float first; if GetFloatValue throws, the same text is read as an integer.
            if (strSinePeriod != null && strSinePeriod != "")
            {
                try
                {
                    sinePeriod = dmUtilities.GetFloatValue(strSinePeriod);
                }
                catch
                {
                    sinePeriod = dmUtilities.GetIntValue(strSinePeriod);
                }
            }

            if (strRotateDistance != null && strRotateDistance != "")
            {
                try
                {
                    fRotateDistance = dmUtilities.GetFloatValue(strRotateDistance);
                }
                catch
                {
                    // Range form. Both ends are scaled by 100, and the remainder of a random
                    // integer picks a value at 0.01-tile steps. For "1-3", 100 + (random % 200)
                    // might give 137, or 1.37 tiles.
                    int iMin = 0;
                    int iMax = 0;

                    dmUtilities.GetMinMaxFor(strRotateDistance, out iMin, out iMax);

                    if (iMin != iMax)
                    {
                        //use new rand
                        iMin *= 100;
                        iMax *= 100;

                        float fResult = (float)dmUtilities.RandomInt() % (float)(iMax - iMin);
                        fResult += iMin;
                        fRotateDistance = fResult / 100.0f;
                    }
                    else
                    {
                        fRotateDistance = iMin;
                    }
                }
            }
            else
            {
                // Without text the distance resets to zero, replacing any value copied from the
                // archetype.
                fRotateDistance = 0;
            }

            bool bSkipSpriteOffset = false;

            // SetExactLocation blocks this placement. An anchor places the effect at the anchor
            // plus its offset and skips spriteOffset. A drawLoc of exactly (0,0) counts as unset
            // and takes the tile Location.
            if (!bLaunchDrawlocOverridden)
            {
                if (anchorActor != null)
                {
                    drawLoc.X = anchorActor.Location.X + vAnchorOffset.X;
                    drawLoc.Y = anchorActor.Location.Y + vAnchorOffset.Y;
                    bSkipSpriteOffset = true;
                }
                else if (drawLoc.X == 0 && drawLoc.Y == 0)
                {
                    drawLoc = (Vector2)Location;
                }
            }

            if (!bSkipSpriteOffset)
            {
                drawLoc += spriteOffset;
            }

            // The effect reaches its starting point from a random point on a circle of
            // fGatherRadius and moves inward along that radius. It ends within 0.15 tiles of the
            // centre.
            if (moveStyle == ParticleMoveStyle.PMS_Gather)
            {
                destination = drawLoc;
                Vector2 vCircle = new Vector2(fGatherRadius, 0.0f);

                vCircle = dmUtilities.RotateVector(vCircle, (float)dmUtilities.RandomDouble() * 6.28f);
                drawLoc += vCircle;

                endCond = ParticleEndCondition.PEC_ReachDestination;
                fDestinationTolerance = 0.15f;
                moveDir = vCircle * -1.0f;
            }

            if (moveStyle == ParticleMoveStyle.PMS_Meteor)
            {
                // Starts 12 plus 1d12-6 tiles up (7 to 18) with random X drift. It falls to half a
                // tile below its tile's corner, and sprites taller than 64 pixels aim higher by
                // the excess, so 128 pixels aims one tile higher.
                drawLoc.Y -= (12 + dmUtilities.RollDice("1d12-6"));
                drawLoc.X += ((float)dmUtilities.RandomDouble() * (fOriginDrift * 2.0f)) - fOriginDrift;
                destination = (Vector2)this.Location;
                destination.Y += 0.5f;

                if (sprite.Height > 64)
                {
                    destination.Y -= (float)((sprite.Height - 64) / 64.0);
                }
            }
            else
            {
                // Non-meteor styles drift the start on both axes; the meteor applied its own
                // X-only drift above.
                if (fOriginDrift != 0)
                {
                    drawLoc.X += ((float)dmUtilities.RandomDouble() * (fOriginDrift * 2.0f)) - fOriginDrift;
                    drawLoc.Y += ((float)dmUtilities.RandomDouble() * (fOriginDrift * 2.0f)) - fOriginDrift;
                }
            }

            // Fall pulls toward a point 20 tiles straight below the start.
            if (moveStyle == ParticleMoveStyle.PMS_Fall)
            {
                destination.X = drawLoc.X;
                destination.Y = drawLoc.Y + 20;
            }
            else if (moveStyle == ParticleMoveStyle.PMS_Fountain)
            {
                // Fountain becomes a gravity particle aimed almost straight up: X is at most 0.05
                // to either side and Y between -1 and 0, normalised before the speed is applied.
                moveStyle = ParticleMoveStyle.PMS_Gravity;
                destination.X = drawLoc.X;
                destination.Y = drawLoc.Y + 20;
                moveDir.X = ((float)dmUtilities.RandomDouble() - 0.5f) * 0.1f;
                moveDir.Y = (float)dmUtilities.RandomDouble() * -1.0f;
                moveDir.Normalize();
            }
            else if (moveStyle == ParticleMoveStyle.PMS_Rise)
            {
                moveStyle = ParticleMoveStyle.PMS_Gravity;
                destination.X = drawLoc.X;
                destination.Y = drawLoc.Y - 20;
            }

            if (moveStyle == ParticleMoveStyle.PMS_BobAroundPoint)
            {
                bLockRotation = true;
            }

            // Render size starts at the sprite's pixel size. A sprite with zero width or height
            // uses the shadow sprite's size, which requires shadowSprite to be assigned.
            spriteRenderRect = new Rectangle(0, 0, sprite.Width, sprite.Height);

            if (sprite.Width == 0 || sprite.Height == 0)
            {
                spriteRenderRect = new Rectangle(0, 0, shadowSprite.Width, shadowSprite.Height);
            }

            // One random value scales both sides so the shape keeps its proportions: width plus
            // w*v*(1 - 2s). For w 64, v 0.2 and s 0.25 that is 64 + (int)6.4 = 70. A non-zero
            // fSizeScale then replaces the result.
            if (fSizeVariance != 0)
            {
                float fScale = (float)dmUtilities.RandomDouble();
                spriteRenderRect.Width = sprite.Width + (int)((sprite.Width * fSizeVariance) - (sprite.Width * fSizeVariance * 2.0f * fScale));
                spriteRenderRect.Height = sprite.Height + (int)((sprite.Height * fSizeVariance) - (sprite.Height * fSizeVariance * 2.0f * fScale));
            }

            if (fSizeScale != 0)
            {
                spriteRenderRect.Width = (int)(sprite.Width * fSizeScale);
                spriteRenderRect.Height = (int)(sprite.Height * fSizeScale);
            }

            if (moveStyle == ParticleMoveStyle.PMS_Gravity)
            {
                // A gravity particle with no destination pulls toward its own start point.
                if (destination == Vector2.Zero)
                {
                    destination = drawLoc;	//Gravity to self? You're weird.
                }
            }

            if (fDestDrift != 0)
            {
                destination.X += ((float)dmUtilities.RandomDouble() * (fDestDrift * 2.0f)) - fDestDrift;
                destination.Y += ((float)dmUtilities.RandomDouble() * (fDestDrift * 2.0f)) - fDestDrift;
            }

            // Shifts the destination at right angles to the travel line. The compass is stepped
            // two positions and wrapped, and one random value drives both axes so the shift stays
            // on that line. A cone of 1 with a random value of 0.75 moves it +0.5 tiles sideways.
            if (fConeValue != 0)
            {
                CompassDirection compass = dmUtilities.GetDirectionFrom((LocValue)drawLoc, (LocValue)destination);
                compass += 2;	//turning right in 90 degrees
                if (compass >= CompassDirection.directional_CD_Num)
                {
                    compass -= (int)CompassDirection.directional_CD_Num;
                }
                double dCone = dmUtilities.RandomDouble();
                destination.X += (((float)dCone * (fConeValue * 2.0f) - fConeValue) * dmUtilities.GetVectorFromCompassDirection(compass).X);
                destination.Y += (((float)dCone * (fConeValue * 2.0f) - fConeValue) * dmUtilities.GetVectorFromCompassDirection(compass).Y);
            }

            if (!string.IsNullOrEmpty(strInitialRotation))
            {
                // The definition gives degrees; spriteRotation is kept in radians.
                spriteRotation = dmUtilities.GetIntValue(strInitialRotation) * (Math.PI / 180.0);
            }
            else if (bDrawDuringDelay && lifespan < 0)
            {
                //Rotate the sprite toward its destination on the first frame, since this one will never call update.
                Vector2 vRotatePointing = destination - drawLoc;

                // Atan of y/x, plus pi when x is negative, gives a full-circle angle. A zero
                // vector normalises to NaN and leaves the rotation alone.
                vRotatePointing.Normalize();

                if (!float.IsNaN(vRotatePointing.X))
                {
                    spriteRotation = Math.Atan(vRotatePointing.Y / vRotatePointing.X);

                    if (vRotatePointing.X < 0)
                        spriteRotation += Math.PI;
                }
            }

            // Moves the start one compass step toward the destination.
            if (bOriginateFromEdge)
            {
                CompassDirection compass = dmUtilities.GetDirectionFrom((LocValue)drawLoc, (LocValue)destination);
                drawLoc.X += dmUtilities.GetVectorFromCompassDirection(compass).X;
                drawLoc.Y += dmUtilities.GetVectorFromCompassDirection(compass).Y;
            }

            // With no preset direction the style chooses one. A preset direction is only
            // normalised, since speed is applied just below.
            if (moveDir.X == 0 && moveDir.Y == 0)
            {
                if (moveStyle == ParticleMoveStyle.PMS_TowardsDest || moveStyle == ParticleMoveStyle.PMS_Rise || moveStyle == ParticleMoveStyle.PMS_Meteor)	//Travel towards a specified destination. Use the rotation value to determine sprite orientation, but not motion.
                {
                    moveDir = destination - drawLoc;
                    moveDir.Normalize();
                }
                else if (moveStyle == ParticleMoveStyle.PMS_Random || moveStyle == ParticleMoveStyle.PMS_Gravity || moveStyle == ParticleMoveStyle.PMS_Fall)	//Travel randomly from point of origin. Literally, rain this on a player (or the ground at their feet)
                {
                    moveDir = dmUtilities.RandomNormalizedVector();
                }
                else if (moveStyle == ParticleMoveStyle.PMS_Direct)	//Travel in our initial direction (up, toward the right, so on)
                {
                    moveDir.X = (float)Math.Cos(spriteRotation);
                    moveDir.Y = (float)Math.Sin(spriteRotation);
                }
                else if ((moveStyle == ParticleMoveStyle.PMS_BobAroundPoint || moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint) && destination != Vector2.Zero)
                {
                    moveDir = destination - drawLoc;
                    moveDir.Normalize();
                }
            }
            else
            {
                moveDir.Normalize();
            }

            // Negative tolerances become one frame's travel; speed 10 gives 0.32 tiles.
            if (fDestinationTolerance < 0.0f)
            {
                fDestinationTolerance = speed * 0.032f;	//This magic value represents the distance this particle will move in one frame.
            }

            if (animOnStart != null && animOnStart != "")
            {
                sprite.PlayAnim(animOnStart, dmUtilities.theGame.theRenderer);
            }

            // From here on moveDir is a velocity in tiles per second, consumed by Update.
            moveDir *= speed;

            // Uniform in [-range, +range] pixels, divided by 64. A range of 32 with a random value
            // of 0.75 gives 0.5 * 32 / 64 = 0.25 tiles.
            float fRandSpawnX = ((float)((dmUtilities.RandomDouble() * 2) - 1) * spawnRange.X) / 64;    //Convert the X into tile range
            float fRandSpawnY = ((float)((dmUtilities.RandomDouble() * 2) - 1) * spawnRange.Y) / 64;    //Convert the Y into tile range

            drawLoc.X += fRandSpawnX;
            drawLoc.Y += fRandSpawnY;

            if (boundVertexEmitter != null)
            {
                boundVertexEmitter.SetFrameZeroPosition(drawLoc);
            }

            // RotateAroundPoint without an anchor returns to this point every tick.
            originalDrawLoc = drawLoc;
            bNotReadyToDraw = false;
        }

        /// <summary>
        /// Pushes lifespan below zero; 0.5 seconds gives -500 ms, and repeated calls add up.
        /// Without bDrawEvenWhenDelayed the effect neither launches nor draws until the delay has
        /// passed.
        /// </summary>
        public void SetStartDelay(float fSeconds, bool bDrawEvenWhenDelayed = false)
        {
            lifespan -= (int)(fSeconds * 1000);
            bDrawDuringDelay = bDrawEvenWhenDelayed;
        }

        //Update
        public override void Update(dmGame theGame)
        {
            // A delay-drawn effect launches on its first tick so it can show in place. Until the
            // delay runs out only time advances: no movement, fading or end checks.
            if (bDrawDuringDelay && lifespan < 0)
            {
                if (!bLaunched)
                {
                    LaunchParticle(theGame);
                    bLaunched = true;
                }

                lifespan += (int)(theGame.GameUpdateFrameDeltaTime * 1000);
                return;	//The first LaunchParticle will move away from its source, and this effect is only delayed in the direction the sprite points when launched.
            }
            else if ((lifespan >= 0) && (!bLaunched))
            {	//For normal (non-delay) effects, we will launch the particle the first chance we get to update.
                LaunchParticle(theGame);
                bLaunched = true;
            }

            // An anchor that is leaving takes its effects with it; the rest of this tick still
            // runs.
            if (anchorActor != null && anchorActor.bRemove)
            {
                RemoveMeFromGame(theGame);
            }

            double dCurrentFrameTime = theGame.GameUpdateFrameDeltaTime;
            // Frame time is truncated to whole milliseconds, so a 16.7 ms frame adds 16.
            lifespan += (int)(dCurrentFrameTime * 1000);

            // A delayed, undrawn effect has not launched yet and only counts down.
            if (!bLaunched)
                return;

            Vector2 vStartLoc = drawLoc;

            if (maxLifespan > 0 && lifespan >= maxLifespan)
            {
                // Timing out also ends reach-destination particles, so a missed target still
                // finishes, and the expiry sound plays.
                if (endCond == ParticleEndCondition.PEC_Lifespan || endCond == ParticleEndCondition.PEC_ReachDestination)
                {
                    if (strFxOnLifeExpire != null)
                    {
                        dmAudio.PlayParticleFX(strFxOnLifeExpire);
                    }

                    OnParticleEnd(theGame);
                    return;
                }
            }

            // Ends once the sprite has no animation playing.
            if (endCond == ParticleEndCondition.PEC_AnimOver && sprite.currentAnim == null)
            {
                OnParticleEnd(theGame);
                return;
            }

            //Do we fade?
            if (fadeAfterThisTime > -1 && lifespan > fadeAfterThisTime)
            {
                // Fades from the launch colour down to zero at maxLifespan. With maxLifespan 1000,
                // fadeAfter 600 and lifespan 800, the factor is 200 / 400 = 0.5, halving every
                // channel including alpha. Fade-out takes priority over fade-in.
                double dFadePercentage = (maxLifespan - lifespan) / (maxLifespan - fadeAfterThisTime);

                drawColor.R = (byte)(originalDrawColor.R * dFadePercentage);
                drawColor.G = (byte)(originalDrawColor.G * dFadePercentage);
                drawColor.B = (byte)(originalDrawColor.B * dFadePercentage);
                drawColor.A = (byte)(originalDrawColor.A * dFadePercentage);
            }
            else if (fadeInTime != 0 && lifespan < fadeInTime)
            {
                // Fade-in scales by lifespan / fadeInTime, so 100 ms into a 400 ms fade-in draws
                // at a quarter.
                double dFadePercentage = lifespan / fadeInTime;

                drawColor.R = (byte)(originalDrawColor.R * dFadePercentage);
                drawColor.G = (byte)(originalDrawColor.G * dFadePercentage);
                drawColor.B = (byte)(originalDrawColor.B * dFadePercentage);
                drawColor.A = (byte)(originalDrawColor.A * dFadePercentage);
            }

            drawLoc.X += (float)(moveDir.X * dCurrentFrameTime);
            drawLoc.Y += (float)(moveDir.Y * dCurrentFrameTime);

            if (moveStyle == ParticleMoveStyle.PMS_Gravity)
            {
                // An anchored gravity particle chases the anchor's current position plus offset,
                // not a fixed point.
                if (anchorActor != null)
                {
                    destination = anchorActor.GetWorldPosition();
                    destination += vAnchorOffset;
                }
            }

            if (moveStyle == ParticleMoveStyle.PMS_Gravity || moveStyle == ParticleMoveStyle.PMS_Gather || moveStyle == ParticleMoveStyle.PMS_Fall)
            {
                // pullSpeed keeps its value across ticks, so the pull grows by pullAccel each
                // second on top of the straight-line motion from moveDir.
                if (pullAccel != 0)
                {
                    pullSpeed += (float)(pullAccel * dCurrentFrameTime);
                }

                Vector2 vPullDirection = destination - drawLoc;
                vPullDirection.Normalize();
                vPullDirection *= (float)(pullSpeed * dCurrentFrameTime);

                drawLoc.X += vPullDirection.X;
                drawLoc.Y += vPullDirection.Y;
            }

            if (moveStyle == ParticleMoveStyle.PMS_Direct)
            {
                // An anchored direct particle is pinned to the anchor, overriding the motion just
                // applied.
                if (anchorActor != null)
                {
                    drawLoc = anchorActor.GetWorldPosition();
                    drawLoc += vAnchorOffset;
                }
            }

            if (moveStyle == ParticleMoveStyle.PMS_Gather)
            {
                // The scale is the squared distance over the squared radius. At the full radius it
                // draws at full size; at half the radius the ratio 0.25 is raised to the 0.5
                // minimum.
                float fCurrentDist = (drawLoc - destination).LengthSquared();
                float fSquaredGatherRadius = fGatherRadius * fGatherRadius;
                float fDistFromSource = fCurrentDist / fSquaredGatherRadius;

                fDistFromSource = (fDistFromSource < 0.5f) ? 0.5f : fDistFromSource;	//Set a minimum value for the scale

                spriteRenderRect.Width = (int)(sprite.Width * fDistFromSource);
                spriteRenderRect.Height = (int)(sprite.Height * fDistFromSource);
            }

            if (moveStyle == ParticleMoveStyle.PMS_BobAroundPoint)
            {
                // With sinePeriod 2 and a 16 ms frame, the phase moves 0.008 per tick and wraps at
                // 1. The Y offset is sin(2π·phase) times amplitude.
                fCurrentBobValue += (float)(dCurrentFrameTime / sinePeriod);

                if (fCurrentBobValue > 1.0f)
                {
                    fCurrentBobValue -= 1.0f;
                }

                if (anchorActor != null)
                {
                    drawLoc = anchorActor.GetWorldPosition();
                    drawLoc += vAnchorOffset;
                }

                drawLoc.Y += (float)Math.Sin(fCurrentBobValue * Math.PI * 2.0f) * amplitude;
            }

            if (moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint)
            {
                // The orbit centre is the anchor's position, raised by its juggle height and moved
                // by spriteOffset.
                if (anchorActor != null)
                {
                    drawLoc = anchorActor.GetWorldPosition();
                    drawLoc.Y -= anchorActor.juggle_fHeight;
                    drawLoc += spriteOffset;
                }
                else
                {
                    if (moveDir == Vector2.Zero)
                    {
                        drawLoc = originalDrawLoc;
                    }
                }

                // The phase runs backward and wraps into 0..1, so a negative sinePeriod runs it
                // forward. DrawActor flips the sprite for that case.
                fCurrentBobValue -= (float)(dCurrentFrameTime / sinePeriod);

                if (fCurrentBobValue > 1.0f)
                {
                    fCurrentBobValue -= 1.0f;
                }

                if (fCurrentBobValue < 0.0f)
                {
                    fCurrentBobValue += 1.0f;
                }

                // Converts the phase to an angle. The offset (d·sin, d·cos) is (0, d) at phase 0
                // and (d, 0) at phase 0.25.
                double dRadians = (fCurrentBobValue * 360.0f) * (Math.PI / 180.0);
                Vector2 vOrbitOffset = new Vector2();
                vOrbitOffset.X = ((float)(fRotateDistance * Math.Sin(dRadians)));
                vOrbitOffset.Y = ((float)(fRotateDistance * Math.Cos(dRadians)));

                if (anchorActor != null)
                {
                    // Adjusts for the anchor's vertical offset and for sprite height above 64
                    // pixels, so a 128-pixel anchor moves the orbit up one tile.
                    vOrbitOffset.Y += (anchorActor.iVerticalOffsetFromBottomOfSprite / 64.0f);
                    vOrbitOffset.Y -= ((anchorActor.sprite.Height - 64) / 64.0f);
                }

                drawLoc = drawLoc + vOrbitOffset;
            }

            if (moveStyle == ParticleMoveStyle.PMS_CurvedJump)
            {
                // Progress runs from 0 to 1 over fMaximumJumpTime seconds. The blended direction
                // is scaled by the start radius and added to the pivot, so the position follows
                // the arc built in PrepareJumpingParticle.
                Vector2 vRotated = dmUtilities.NLerp(vJumpLerp00, vJumpLerp01, ((float)lifespan / 1000.0f) / fMaximumJumpTime);
                vRotated *= vJumpLerp00.Length();
                drawLoc = vRotated + vJumpLerpOrigin;
            }

            if (moveStyle == ParticleMoveStyle.PMS_Toss)
            {
                Vector2 vIconFaceDir;
                // Position comes from elapsed over total milliseconds between the two toss
                // endpoints, lifted by fTossHeight.
                drawLoc = dmUtilities.GetWorldDrawLocForTossedObject(vJumpLerp00, vJumpLerp01, (float)lifespan, (float)maxLifespan, fTossHeight, out vIconFaceDir);
            }

            if (endCond == ParticleEndCondition.PEC_ReachDestination)
            {
                // Inside the tolerance the motion stops, the hit sound plays and the effect ends
                // at once.
                if ((drawLoc - destination).Length() < fDestinationTolerance)
                {
                    moveDir = new Vector2(0, 0);
                    speed = 0;

                    if (endCond == ParticleEndCondition.PEC_ReachDestination)
                    {
                        if (strFxOnHitTarget != null)
                        {
                            dmAudio.PlayParticleFX(strFxOnHitTarget);
                        }
                        OnParticleEnd(theGame);
                        return;
                    }
                }
            }


            if (!bLockRotation)
            {
                // With no spin, the sprite faces the direction it moved this tick. A zero move
                // normalises to NaN and keeps the previous angle.
                if (rotateSpeed == 0)
                {
                    Vector2 vRotatePointing = drawLoc - vStartLoc;

                    vRotatePointing.Normalize();

                    if (!float.IsNaN(vRotatePointing.X))
                    {
                        spriteRotation = Math.Atan(vRotatePointing.Y / vRotatePointing.X);

                        if (vRotatePointing.X < 0)
                            spriteRotation += Math.PI;
                    }
                }
                else
                {
                    // A spin of 720 degrees per second is 4π radians per second, so about 0.2
                    // radians in a 16 ms frame.
                    double dSpin = rotateSpeed * (Math.PI / 180.0);	//Convert our deg/sec to radians/sec
                    dSpin *= dCurrentFrameTime;
                    spriteRotation += dSpin;
                }

                if (double.IsNaN(spriteRotation))
                {
                    spriteRotation = 0;
                }
            }

            if (fChangeSize != 0)
            {
                // Changes the draw scale per second; DrawActor draws at (1 + fActorDrawScale)
                // times the render size.
                fActorDrawScale += fChangeSize * (float)theGame.GameUpdateFrameDeltaTime;
            }

            base.Update(theGame);

            //If we're holding on to a value keep it safe
            Location = (LocValue)drawLoc;
            if (consumedActor != null)
            {
                consumedActor.Location = (LocValue)drawLoc;
                consumedActor.smoothMovement.vCurrentPosition = drawLoc;

                if (anchoredEmitter != null)
                {
                    foreach (dmEmitter em in anchoredEmitter)
                    {
                        em.Location = (LocValue)drawLoc;
                    }
                }

                consumedActor.bDontDrawMe = true;
                consumedActor.objectConsumingMe = this;
                consumedActor.bInForcedMovement = true;
            }
        }

        //Draw Range Check
        public override bool InDrawRange(int iXCameraPos, int iYCameraPos, int iRange)
        {
            // A square test: the effect is drawn only when both axes lie within iRange of the
            // camera position.
            if (Math.Abs(iXCameraPos - drawLoc.X) > iRange)
            {
                return false;
            }
            else if (Math.Abs(iYCameraPos - drawLoc.Y) > iRange)
            {
                return false;
            }

            return true;
        }

        //Draw
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            if (bDontDrawMe || bNotReadyToDraw)
                return;

            // Effects limited to explored areas vanish over walls, unexplored tiles and positions
            // off the level.
            if (bDrawInExploredAreaOnly)
            {
                WorldTile tile = theGame.theCurrentLevel.GetTile((LocValue)drawLoc);

                if (tile == null || tile.IsWall() || !tile.bExplored)
                {
                    return;
                }
            }

            // Effects anchored to a creature hide while the hero has no line of sight to that
            // creature's tile.
            if (anchorActor != null)
            {
                if (anchorActor is dmCreature)
                {
                    wgWorldData level = theGame.theCurrentLevel;
                    if (level != null)
                    {
                        WorldTile anchorTile = level.GetTile(anchorActor.Location);

                        if (anchorTile != null && !anchorTile.bHasHeroLOS)
                        {
                            return;	//Bail since the hero can't really see this guy at the moment
                        }
                    }
                }
            }

            Vector2 vDrawLoc = drawLoc;

            // Shake jitters only the drawn position; drawLoc and movement are unchanged.
            if (shakeValue != 0)
            {
                vDrawLoc.X += ((float)dmUtilities.RandomDouble() * (shakeValue * 2.0f)) - shakeValue;
                vDrawLoc.Y += ((float)dmUtilities.RandomDouble() * (shakeValue * 2.0f)) - shakeValue;
            }

            bool bFlipHere = false;

            // A carried actor's sprite is drawn from its own anchor point. For a 128 by 128 sprite
            // the draw moves one tile up and half a tile left, plus the pixel offset, and takes
            // the actor's facing.
            if (consumedActor != null)
            {
                vDrawLoc.Y += (consumedActor.iVerticalOffsetFromBottomOfSprite / 64.0f);
                vDrawLoc.Y -= ((consumedActor.sprite.Height - 64.0f) / 64.0f);
                vDrawLoc.X -= ((consumedActor.sprite.Width / 2) - 32.0f) / 64.0f;

                bFlipHere = consumedActor.bFacingRight;
            }

            if (moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint && sinePeriod < 0.0f)
            {
                bFlipHere = true;
            }

            if (bDrawMirrored)
            {
                bFlipHere = true;
            }

            Rectangle renderRect = spriteRenderRect;
            // Draw size is the render rectangle times (1 + fActorDrawScale): 64 pixels at scale
            // 0.5 draws at 96. Sizes below zero clamp to 0.
            renderRect.Width = (int)(spriteRenderRect.Width + (spriteRenderRect.Width * fActorDrawScale));
            renderRect.Height = (int)(spriteRenderRect.Height + (spriteRenderRect.Height * fActorDrawScale));

            renderRect.Width = Math.Max(renderRect.Width, 0);
            renderRect.Height = Math.Max(renderRect.Height, 0);

            // Draws two enlarged copies in the glow batch behind the sprite. A white copy grows by
            // 8 pixels per side at sort value 0.9. A tinted copy grows by a fresh 1d6+8 pixels (9
            // to 14) per side at 0.89, so its size changes each frame. The normal batch and the
            // earlier sort value are restored afterwards.
            if (bUsePsychomanserGlow)
            {
                float forcedSortValue = theRenderer.fForcedDrawSortValue;
                theRenderer.EndSpriteBatch();
                theRenderer.BeginSpriteBatchForPsychomanserGlow(null);
                theRenderer.bUseForcedDrawSortValue = true;
                theRenderer.fForcedDrawSortValue = 0.9f;

                Rectangle fullSizeRect = new Rectangle(renderRect.X - 8, renderRect.Y - 8, renderRect.Width + 16, renderRect.Height + 16);
                theRenderer.DrawEffectInWorld(sprite, vDrawLoc.X, vDrawLoc.Y, fullSizeRect.Width, fullSizeRect.Height, spriteRotation, Color.White, iSpriteXVariance, bFlipHere, moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint);

                int iScale = dmUtilities.RollDice("1d6+8");
                fullSizeRect = new Rectangle(renderRect.X - iScale, renderRect.Y - iScale, renderRect.Width + iScale * 2, renderRect.Height + iScale * 2);
                theRenderer.fForcedDrawSortValue = 0.89f;

                theRenderer.DrawEffectInWorld(sprite, vDrawLoc.X, vDrawLoc.Y, fullSizeRect.Width, fullSizeRect.Height, spriteRotation, new Color(61, 252, 216, 0xFF), iSpriteXVariance, bFlipHere, moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint);

                theRenderer.EndSpriteBatch();
                theRenderer.BeginSpriteBatch();
                theRenderer.fForcedDrawSortValue = forcedSortValue;
                theRenderer.bUseForcedDrawSortValue = false;
            }


            // The shadow is drawn in the glow batch at sort value 0.9 with shadowColor. The normal
            // batch is then restarted and the effect drawn over it.
            if (strShadowSprite != null)
            {
                theRenderer.EndSpriteBatch();
                theRenderer.BeginSpriteBatchForPsychomanserGlow(null);
                theRenderer.bUseForcedDrawSortValue = true;
                theRenderer.fForcedDrawSortValue = 0.9f;
                theRenderer.DrawSpriteToGameCoordinates(shadowSprite, vDrawLoc.X, vDrawLoc.Y, renderRect.Width, renderRect.Height, false, shadowColor);
                theRenderer.EndSpriteBatch();
                theRenderer.BeginSpriteBatch();
                theRenderer.DrawEffectInWorld(sprite, vDrawLoc.X, vDrawLoc.Y, renderRect.Width, renderRect.Height, spriteRotation, drawColor, iSpriteXVariance, bFlipHere, moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint);
                theRenderer.fForcedDrawSortValue += 0.001f;
            }
            else	//Just a normal effect to draw
            {
                // A non-zero fForcedDrawSortValue from the definition sets this effect's draw
                // order, and the renderer's previous value is restored after.
                float oldSortValue = theRenderer.fForcedDrawSortValue;
                if (fForcedDrawSortValue != 0)
                {
                    theRenderer.bUseForcedDrawSortValue = true;
                    theRenderer.fForcedDrawSortValue = fForcedDrawSortValue;
                    theRenderer.DrawEffectInWorld(sprite, vDrawLoc.X, vDrawLoc.Y, renderRect.Width, renderRect.Height, spriteRotation, drawColor, iSpriteXVariance, bFlipHere, moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint || moveStyle == ParticleMoveStyle.PMS_CurvedJump);
                    theRenderer.bUseForcedDrawSortValue = false;
                    theRenderer.fForcedDrawSortValue = oldSortValue;
                }
                else
                {
                    theRenderer.DrawEffectInWorld(sprite, vDrawLoc.X, vDrawLoc.Y, renderRect.Width, renderRect.Height, spriteRotation, drawColor, iSpriteXVariance, bFlipHere, moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint || moveStyle == ParticleMoveStyle.PMS_CurvedJump);
                }
            }

            // In debug mode, a pink cross marks drawLoc for effects that carry a vertex emitter.
            if (theGame.dungeonMans.bDebugMode && boundVertexEmitter != null)
            {
                theGame.theRenderer.DrawDebugLine(new Vector2(drawLoc.X - 0.1f, drawLoc.Y - 0.1f), new Vector2(drawLoc.X + 0.1f, drawLoc.Y + 0.1f), 2, Color.HotPink);
                theGame.theRenderer.DrawDebugLine(new Vector2(drawLoc.X - 0.1f, drawLoc.Y + 0.1f), new Vector2(drawLoc.X + 0.1f, drawLoc.Y - 0.1f), 2, Color.HotPink);
            }

            // Forced sorting is switched off after every draw so later actors sort normally.
            theRenderer.bUseForcedDrawSortValue = false;
        }

        //And Set Exact Location
        public virtual void SetExactLocation(Vector2 exactLocation)
        {
            // Launch then keeps this drawLoc instead of snapping to an anchor or to Location;
            // spriteOffset, drift and spawn jitter still apply.
            Location = (LocValue)exactLocation;
            drawLoc = exactLocation;
            bLaunchDrawlocOverridden = true;
        }

        //On Particle End
        public virtual void OnParticleEnd(dmGame theGame)
        {
            // An effect already flagged for removal does nothing here. Ending a previous carrier
            // in ConsumeActor, or timing out after a removal, therefore cannot repeat the end
            // work.
            if (bRemove)
                return;

            if (boundVertexEmitter != null)
            {
                // The trail emitter shuts down here, while the effect itself is removed at the end
                // of this method.
                boundVertexEmitter.Shutdown();
            }

            //Launch all emitters
            for (int i = 0; i < 8; i++)
            {
                if (!string.IsNullOrEmpty(emittersOnEnd[i]))
                {
                    // Placement for each on-end emitter. A slot's actor target puts it on that
                    // actor, and the emitter is anchored there if it asks to be. Otherwise it goes
                    // half a tile above the catching creature, which also moves this effect's
                    // drawLoc there. Failing both, it appears where the effect ended.
                    dmEmitter emitter = theGame.SpawnEmitterFromArchetype(emittersOnEnd[i]);

                    if (actorTargetsForEmittersOnEnd[i] != null)
                    {
                        emitter.SetExactLocation((Vector2)actorTargetsForEmittersOnEnd[i].Location);
                        emitter.endLocation = (Vector2)actorTargetsForEmittersOnEnd[i].Location;

                        if (emitter.bShouldAnchorEffects)
                        {
                            emitter.SetAnchorActor(actorTargetsForEmittersOnEnd[i]);
                        }
                    }
                    else if (alertCreatureToFinishCatchAndCarryActionWhenImDone != null)
                    {
                        drawLoc = alertCreatureToFinishCatchAndCarryActionWhenImDone.GetWorldPosition();
                        drawLoc.Y -= 0.5f;
                        emitter.SetExactLocation(drawLoc);
                        emitter.endLocation = drawLoc;
                    }
                    else
                    {
                        emitter.SetExactLocation(this.drawLoc);
                        emitter.endLocation = this.drawLoc;
                    }
                }
            }

            // Places the item as treasure on the destination tile. If that tile is the hero's,
            // StandingOn runs at once so the pickup is not missed. A dust poof appears 0.15 tiles
            // above the spot.
            if (spawnItemOnEnd != null && itemSpawnDestination.IsValid())	//Save someone the trouble of making an item catch emitter and a neato poof for their item-placing projectile. Allow it to spawn an emitter at the target loc
            {
                dmTreasure treasureMade = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
                treasureMade.Location = itemSpawnDestination;
                treasureMade.AssignItem(spawnItemOnEnd, treasureMade.Location);
                theGame.theCurrentLevel.AddObjectToTile(treasureMade, treasureMade.Location.X, treasureMade.Location.Y);

                if (theGame.dungeonMans != null)
                {
                    if (itemSpawnDestination == theGame.dungeonMans.Location)
                    {
                        treasureMade.StandingOn(theGame.dungeonMans, theGame, Vector2.Zero);
                    }
                }

                dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                Vector2 vLocForPoof = (Vector2)itemSpawnDestination;
                vLocForPoof.Y -= 0.15f;

                emitter.SetExactLocation(vLocForPoof);
                emitter.endLocation = vLocForPoof;
            }

            if (!string.IsNullOrEmpty(spawnArchetypeOnEnd))
            {
                // The spawned archetype also uses itemSpawnDestination as its tile, with the same
                // poof.
                dmActor summoned = theGame.SpawnActorFromArchetype(spawnArchetypeOnEnd);
                summoned.Location = itemSpawnDestination;
                theGame.theCurrentLevel.AddObjectToTile(summoned, summoned.Location.X, summoned.Location.Y);

                dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                Vector2 vLocForPoof = (Vector2)itemSpawnDestination;
                vLocForPoof.Y -= 0.15f;

                emitter.SetExactLocation(vLocForPoof);
                emitter.endLocation = vLocForPoof;
            }

            if (consumedActor != null)
            {
                // Queued hero moves are dropped so input from before the carry does not play out
                // after landing.
                bool bDontBotherWithCatchPoofWhenDone = false;
                if (consumedActor is dmHero)
                {
                    theGame.theInput.ClearQueuedMovement();
                }
                if (consumedActor is dmCreature)
                {
                    dmCreature creature = consumedActor as dmCreature;
                    // A creature may ask to skip one landing. The flag is consumed here, and the
                    // creature keeps its hidden, carried state and location instead of being
                    // restored.
                    bDontBotherWithCatchPoofWhenDone = creature.GetScriptVar("dont_draw_next_landing_poof") == "true";
                    if (bDontBotherWithCatchPoofWhenDone)
                    {
                        creature.SetScriptVar_Old("dont_draw_next_landing_poof", "false");
                    }
                }

                if (!bDontBotherWithCatchPoofWhenDone)
                {
                    consumedActor.bDontDrawMe = false;
                    consumedActor.Location = consumedActorDest;
                    consumedActor.smoothMovement.vCurrentPosition = (Vector2)consumedActorDest;
                    consumedActor.objectConsumingMe = null;
                    consumedActor.bInForcedMovement = false;

                    // After the assignment the actor should be at consumedActorDest; any mismatch
                    // goes to the log as a warning.
                    if (consumedActor.Location != consumedActorDest)	//Force to consumed dest
                    {
                        theGame.AddStringToLog("^1WARNING: ConsumedActor " + consumedActor.Name + " being dropped in " + consumedActorDest + " but [his] location is " + consumedActor.Location, null);
                    }
                }

                if (facingOnEnd != ESetActorFacingOnEnd.asIs)
                {
                    consumedActor.bFacingRight = facingOnEnd == ESetActorFacingOnEnd.right;
                }

                // Attached effects and emitters go back to the actor and the actor rejoins its
                // destination tile. An actor flagged for removal is removed instead.
                if (!consumedActor.bRemove)
                {
                    consumedActor.anchoredEffects = anchoredEffects;
                    consumedActor.anchoredEmitter = anchoredEmitter;
                    theGame.theCurrentLevel.AddObjectToTile(consumedActor, theGame.theCurrentLevel.GetTile(consumedActorDest));
                }
                else // don't give objects back to the game that have been removed!
                {
                    consumedActor.RemoveMeFromGame(theGame);
                }

                anchoredEffects = null;
                anchoredEmitter = null;

                // A jump landing raises dust a quarter tile below the destination, unless the
                // landing poof was suppressed.
                if (moveStyle == ParticleMoveStyle.PMS_CurvedJump && !bDontBotherWithCatchPoofWhenDone)
                {
                    dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");

                    Vector2 vLocForPoof = (Vector2)consumedActorDest;
                    vLocForPoof.Y += 0.25f;

                    emitter.SetExactLocation(vLocForPoof);
                    emitter.endLocation = vLocForPoof;
                }
            }

            // Spawns the next hop from the same archetype. It starts at this effect's tile, aims
            // at the next queued target and shares the queue. A queue of three targets yields
            // three more hops.
            if (chainTargetQueue != null && chainTargetQueue.Count > 0)
            {
                dmParticleEffect thisIsAChain = theGame.SpawnParticleEffectFromArchetype(this.ArchetypeName);

                if (thisIsAChain != null)
                {
                    dmActor nextTarget = chainTargetQueue.Dequeue();

                    thisIsAChain.sprite.drawSort = 0;
                    thisIsAChain.destination = (Vector2)nextTarget.Location;
                    thisIsAChain.Location = (LocValue)drawLoc;
                    thisIsAChain.SetChainQueue(chainTargetQueue);

                    // During an update the new hop goes into the deferred lists; otherwise it
                    // joins the game lists directly.
                    if (theGame.bDuringUpdate)
                    {
                        theGame.objectsToAddAfterUpdate.Add(thisIsAChain);
                        theGame.actorsToAddAfterUpdate.Add(thisIsAChain);
                    }
                    else
                    {
                        theGame.allObjects.Add(thisIsAChain);
                        theGame.allActors.Add(thisIsAChain);
                        theGame.allUpdateActors.Add(thisIsAChain);
                    }
                }
            }

            if (payloadList != null)
            {
                foreach (dmAttackRecord record in payloadList)
                {
                    record.DeliverPayload(theGame);
                }
            }

            // see if we should run a stored script, if so find the archetype the script is being pulled from and execute the script from there
            if (action_runOnEnd != null)
            {
                action_runOnEnd(this);
            }

            // Adds the dmscript_ prefix when missing and calls that public method on
            // dmSpecialPower through reflection. It passes invoker, target and this effect, plus
            // script_destLoc when valid. The method's parameter count must match or Invoke throws.
            // The instance comes from script_archetypeOfPower when one is named.
            if (script_runOnEnd != null && script_runOnEnd != "")
            {
                string scriptToRun = script_runOnEnd;
                if (!scriptToRun.StartsWith("dmscript_"))
                {
                    scriptToRun = "dmscript_" + scriptToRun;
                }

                int iNumParams = 3;
                if (script_destLoc != null)
                {
                    if (script_destLoc.IsValid())
                    {
                        iNumParams = 4;
                    }
                }

                object[] theParams;
                theParams = new object[iNumParams];
                theParams[0] = script_actorInvoker;
                theParams[1] = script_actorTarget;
                theParams[2] = this;
                if (iNumParams == 4)
                {
                    theParams[3] = script_destLoc;
                }
                dmSpecialPower archPower = null;
                if (!string.IsNullOrEmpty(script_archetypeOfPower))
                {
                    archPower = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(script_archetypeOfPower);
                }
                else
                {
                    archPower = new dmSpecialPower();
                }
                typeof(dmSpecialPower).GetMethod(scriptToRun).Invoke(archPower, theParams);
            }

            // Always three arguments, on a new dmSpecialPower instance.
            if (script_bannerDrop != null && script_bannerDrop != "")
            {
                string scriptToRun = script_bannerDrop;
                if (!scriptToRun.StartsWith("dmscript_"))
                {
                    scriptToRun = "dmscript_" + scriptToRun;
                }

                object[] theParams;
                theParams = new object[3];
                theParams[0] = script_actorInvoker;
                theParams[1] = script_actorTarget;
                theParams[2] = this;

                MethodInfo m = typeof(dmSpecialPower).GetMethod(scriptToRun);
                dmSpecialPower power = new dmSpecialPower();

                m.Invoke(power, theParams);
            }

            // Drops actor references so an ended effect does not keep them alive.
            script_actorInvoker = null;
            script_actorTarget = null;

            if (alertCreatureToFinishCatchAndCarryActionWhenImDone != null)
            {
                alertCreatureToFinishCatchAndCarryActionWhenImDone.CompleteGrabAndCarryAction();
            }

            // The suspend flag is cleared before removal so the game resumes with this effect
            // gone.
            bSuspendGameWhileExists = false;
            RemoveMeFromGame(theGame);
        }

        //Consume Actor
        public virtual void ConsumeActor(dmActor consumeMe, LocValue destinationTile, dmGame theGame, bool bDontCareAboutOtherConsumingParticles = false)	//For catching enemies or items to move along with the impactor
        {
            if (consumeMe.objectConsumingMe != null)
            {
                if (bDontCareAboutOtherConsumingParticles == false)
                {
                    if (consumeMe.objectConsumingMe is dmParticleEffect)
                    {
                        dmParticleEffect effect = (dmParticleEffect)consumeMe.objectConsumingMe;
                        effect.OnParticleEnd(theGame);
                    }
                }
            }
            consumedActor = consumeMe;
            consumedActorDest = destinationTile;
            consumedActor.bDontDrawMe = true;
            WorldTile consumedTile = theGame.theCurrentLevel.GetTile(consumedActor.Location);
            if (consumedTile != null)
                consumedTile.RemoveObjectFromContainedList(consumedActor);

            bSuspendGameWhileExists = true;
            consumedActor.objectConsumingMe = this;

            anchoredEffects = consumedActor.anchoredEffects;
            consumedActor.anchoredEffects = null;
            anchoredEmitter = consumedActor.anchoredEmitter;
            consumedActor.anchoredEmitter = null;
        }
    }
}
