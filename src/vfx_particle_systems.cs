/*
 * Builds a catalog of particle-effect presets. Each one is a subclass of dmVertexParticleSystem
 * and differs from the others only in the values it writes during Initialize. Every override fills
 * the inherited settings object field by field, sometimes also setting defaultLifespan,
 * bUsePositionLerp, rotation or emitter-velocity fields, and then calls base.Initialize with the
 * same game and renderer it received. Because the base call always comes last, anything the base
 * reads from settings or defaultLifespan during its own setup sees the preset's values. Presets
 * share no state with one another, and three of them draw a random tint once at setup, so that
 * tint stays fixed for the life of each instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Large, bright burst of white additive flame with a 2400-particle cap and 2400 per second
    /// emission, spawned across a 32-unit square around the origin.
    /// </summary>
    class vps_meteor_drop : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // TextureName is a content path. vps_gout_of_flame reuses the same path, so both
            // presets draw one image with different motion and blend settings.
            settings.TextureName = "textures/vfx_hotfire";
            settings.MaxParticles = 2400;
            settings.MaxLifetime = 2.0f;
            settings.DurationRandomness = 1.0f;
            // The horizontal bounds are symmetric, -15 to 15, so sideways drift has no preferred
            // side. The vertical bounds below run from 0 to 20 and admit no negative value.
            settings.MinHorizontalVelocity = -15;
            settings.MaxHorizontalVelocity = 15;
            settings.MinVerticalVelocity = 0; 
            settings.MaxVerticalVelocity = 20;
            // Each scatter Vector2 holds the low and high ends for one axis. Here -16 to 16 gives
            // a 32-unit band on X and the same on Y.
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-16, 16);
            // All three gravity components are zero here, unlike the smoke and grimdark presets,
            // which set a Y component.
            settings.Gravity = new Vector3(0, 0, 0);
            // RGB stays white while alpha spans 170 to 220. Under the additive blend set below,
            // each texel's color is scaled by that alpha before being added, so alpha alone sets
            // how strongly the glow stacks.
            settings.MinColor = new Color(255, 255, 255, 170);
            settings.MaxColor = new Color(255, 255, 255, 220);
            // Start size 12–14 and end size 24–28 roughly double each particle between the two
            // ends of its life.
            settings.MinStartSize = 12;
            settings.MaxStartSize = 14;
            settings.MinEndSize = 24;
            settings.MaxEndSize = 28;
            settings.ParticlesPerSecond = 2400;
            // defaultLifespan is a separate field from settings.MaxLifetime, and this preset gives
            // them different values, 3.0 and 2.0.
            defaultLifespan = 3.0f;
            // In XNA's Additive state, the source is multiplied by its alpha and added to what is
            // already drawn. Overlapping particles therefore brighten toward white instead of
            // covering one another.
            settings.BlendState = BlendState.Additive;

            // The base runs after every assignment above, so it receives the finished preset.
            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Pale blue snowflake spray: velocities are symmetric on both axes (-20 to 20), and the
    /// scatter is an 8-unit square, so particles start close together and spread evenly in all
    /// directions.
    /// </summary>
    class vps_bolt_of_cyriro_ice : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_snowflake";
            settings.MaxParticles = 1200;
            settings.MaxLifetime = 1.25f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -20;
            settings.MaxHorizontalVelocity = 20;
            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;
            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(-4, 4);
            settings.Gravity = new Vector3(0, 0, 0);
            // RGB 220,220,255 keeps blue at full and trims red and green to give a pale blue tint.
            // Alpha spans 170 to 220, the same as the meteor preset.
            settings.MinColor = new Color(220, 220, 255, 170);
            settings.MaxColor = new Color(220, 220, 255, 220);
            settings.MinStartSize = 5;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 10;
            settings.MaxEndSize = 15;
            // Emits 400 per second with a cap of 1200 particles.
            settings.ParticlesPerSecond = 400;
            // defaultLifespan 3.0 matches the meteor preset.
            defaultLifespan = 3.0f;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // DON'T HURT ME FOR DESPAIR :'(
    // DON'T IT MAKE ME FEEL WORTHLESS :'(
    class vps_despair : dmVertexParticleSystem
    {
        /// <summary>
        /// Twelve-particle status indicator using the vfx_down texture. The low rate of 6 per
        /// second and a lifetime randomness of only 0.1 give a slow, even stream in purple tones.
        /// </summary>
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_down";
            settings.MaxParticles = 12;
            settings.MaxLifetime = 1.5f;
            settings.DurationRandomness = 0.1f;
            settings.MinHorizontalVelocity = -2;
            settings.MaxHorizontalVelocity = 2;
            // Vertical speed runs from -4 to 0, so particles start either still or moving in
            // negative Y. The gravity set below is also negative Y, so both push the same way.
            settings.MinVerticalVelocity = -4;
            settings.MaxVerticalVelocity = 0;
            settings.XOriginScatter = new Vector2(-32, 32);
            // Both ends of the Y scatter are negative, so spawn points lie entirely on the
            // negative-Y side of the origin, between 32 and 64 units out, while X spreads 64 units
            // across.
            settings.YOriginScatter = new Vector2(-32, -64);
            settings.Gravity = new Vector3(0, -10, 0);
            // Both color bounds are purple (75,0,130 and 160,32,240), and alpha 220 to 255 keeps
            // the particles nearly opaque.
            settings.MinColor = new Color(75, 0, 130, 220);
            settings.MaxColor = new Color(160, 32, 240, 255);
            settings.MinStartSize = 6;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 18;
            settings.ParticlesPerSecond = 6;
            // AlphaBlend is XNA's premultiplied-alpha state: the source is added in full and the
            // destination is scaled by one minus the source alpha.
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // FEAR.
    class vps_haunted : dmVertexParticleSystem
    {
        /// <summary>
        /// Same counts, lifetime, scatter, sizes and rate as vps_despair, with the ghost texture.
        /// Vertical speed is symmetric (-2 to 2) and gravity is zero, so there is no shared push
        /// toward negative Y.
        /// </summary>
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_ghost";
            settings.MaxParticles = 12;
            settings.MaxLifetime = 1.5f;
            settings.DurationRandomness = 0.1f;
            settings.MinHorizontalVelocity = -2;
            settings.MaxHorizontalVelocity = 2;
            settings.MinVerticalVelocity = -2;
            settings.MaxVerticalVelocity = 2;
            settings.XOriginScatter = new Vector2(-32, 32);
            settings.YOriginScatter = new Vector2(-32, -64);
            settings.Gravity = new Vector3(0, 0, 0);
            // White RGB with alpha 128 to 255 lets the particles vary from half to fully opaque.
            settings.MinColor = new Color(255, 255, 255, 128);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 6;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 18;
            settings.ParticlesPerSecond = 6;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // QUESTIONNNNNNNNNS!
    class vps_confused : dmVertexParticleSystem
    {
        /// <summary>
        /// Question-mark markers with every velocity bound and all of gravity at zero. Within these
        /// settings, position comes only from the origin scatter.
        /// </summary>
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_question";
            settings.MaxParticles = 12;
            settings.MaxLifetime = 1.0f;
            settings.DurationRandomness = 0.1f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.XOriginScatter = new Vector2(-32, 32);
            // The Y scatter reaches -96, which is 32 units further out than despair, haunted and
            // charmed.
            settings.YOriginScatter = new Vector2(-32, -96);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(1, 1, 1, 255);
            // Each RGB channel is RandomInt() % 255, which lies in 0..254 for a non-negative draw.
            // It is evaluated once per Initialize call, so one instance keeps a single random
            // upper tint, and separate instances may differ. For example, draws of 1000, 7 and 510
            // give Color(235, 7, 0, 255).
            settings.MaxColor = new Color(dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, 255);
            settings.MinStartSize = 6;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 18;
            // Emits 12 per second, double the rate of despair, haunted and charmed, with the same
            // cap of 12.
            settings.ParticlesPerSecond = 12;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // S3XYYYYYYY!
    class vps_charmed : dmVertexParticleSystem
    {
        /// <summary>
        /// Heart markers set up like vps_confused: stationary, same lifetime and sizes, additive
        /// blend. The color range is fixed red (255,0,0 to 255,32,32), the Y scatter stops at -64,
        /// and emission is half the rate, 6 per second.
        /// </summary>
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_heart";
            settings.MaxParticles = 12;
            settings.MaxLifetime = 1.0f;
            settings.DurationRandomness = 0.1f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.XOriginScatter = new Vector2(-32, 32);
            settings.YOriginScatter = new Vector2(-32, -64);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(255, 0, 0, 255);
            settings.MaxColor = new Color(255, 32, 32, 255);
            settings.MinStartSize = 6;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 18;
            settings.ParticlesPerSecond = 6;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Short, violent grey burst: horizontal speed up to 250 either way, vertical speed from -80 to
    /// 160, a Y gravity of 80, and a lifetime of at most 0.75 s with a randomness of only 0.15.
    /// </summary>
    class vps_grimdark_explosion : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_grimdark_fire";
            settings.MaxParticles = 1000;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 0.15f;
            settings.MinHorizontalVelocity = -250;
            settings.MaxHorizontalVelocity = 250;
            settings.MinVerticalVelocity = -80;
            settings.MaxVerticalVelocity = 160;
            settings.XOriginScatter = new Vector2(-8, 8);
            // Y scatter -24 to -16 puts spawns in an 8-unit band on the negative-Y side, while X
            // spreads 16 units across.
            settings.YOriginScatter = new Vector2(-24, -16);
            settings.Gravity = new Vector3(0, 80, 0);
            // Light grey between 192 and 220 on every RGB channel, fully opaque.
            settings.MinColor = new Color(192, 192, 192, 255);
            settings.MaxColor = new Color(220, 220, 220, 255);
            settings.MinStartSize = 2;
            settings.MaxStartSize = 4;
            settings.MinEndSize = 4;
            settings.MaxEndSize = 8;
            settings.ParticlesPerSecond = 1000;
            settings.BlendState = BlendState.AlphaBlend;
            // At 0.1, this is the smallest defaultLifespan in the file. It is set after
            // BlendState, which makes no difference because the base call still follows it.
            defaultLifespan = 0.1f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Rising smoke column: vertical bounds of 20 to 200 combined with the file's strongest Y
    /// gravity, 300, and a low rate of 32 per second against a 200-particle cap.
    /// </summary>
    class vps_grimdark_fire_column : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 200;
            settings.MaxLifetime = 1.5f;
            // A lifetime randomness of 0.75 lets lives vary much more than in vps_grimdark_fire,
            // which uses 0.1.
            settings.DurationRandomness = 0.75f;
            settings.MinHorizontalVelocity = -12;
            settings.MaxHorizontalVelocity = 12;
            settings.MinVerticalVelocity = 20;
            settings.MaxVerticalVelocity = 200; 
            settings.XOriginScatter = new Vector2(-12, 12);
            settings.YOriginScatter = new Vector2(-12, 12);
            settings.Gravity = new Vector3(0, 300, 0);
            // MinColor and MaxColor are identical, so any value chosen between them is the same
            // blue-grey at alpha 128.
            settings.MinColor = new Color(80, 100, 125, 128);
            settings.MaxColor = new Color(80, 100, 125, 128);
            settings.MinStartSize = 16;
            settings.MaxStartSize = 24;
            settings.MinEndSize = 30;
            settings.MaxEndSize = 40;
            settings.ParticlesPerSecond = 32;
            settings.BlendState = BlendState.AlphaBlend;

            defaultLifespan = 1.0f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Wide, slow smoke bed: 48-unit X scatter, 24-unit Y scatter, a gentle Y gravity of 20 and
    /// only 8 particles per second. No defaultLifespan is set, so the base's value stands.
    /// </summary>
    class vps_grimdark_fire : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 300;
            settings.MaxLifetime = 1.75f;
            settings.DurationRandomness = 0.1f;
            settings.MinHorizontalVelocity = -24;
            settings.MaxHorizontalVelocity = 24;
            settings.MinVerticalVelocity = 5;
            settings.MaxVerticalVelocity = 30;
            settings.XOriginScatter = new Vector2(-24, 24);
            settings.YOriginScatter = new Vector2(-12, 12);
            settings.Gravity = new Vector3(0, 20, 0);
            // Two close light-blue tones, both at alpha 128.
            settings.MinColor = new Color(160, 200, 250, 128);
            settings.MaxColor = new Color(169, 212, 254, 128);
            settings.MinStartSize = 12;
            settings.MaxStartSize = 16;
            settings.MinEndSize = 36;
            settings.MaxEndSize = 32;
            settings.ParticlesPerSecond = 8;
            settings.BlendState = BlendState.AlphaBlend;
            
            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// White snowflake puff drawn with NonPremultiplied, XNA's straight-alpha state: the source is
    /// scaled by its alpha and the destination by one minus that alpha, so color and alpha values
    /// are used as written.
    /// </summary>
    class vps_gout_of_frost : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_snowflake";
            settings.MaxParticles = 400;
            settings.MaxLifetime = 1.25f;
            settings.DurationRandomness = 0.75f;
            settings.MinHorizontalVelocity = -12;
            settings.MaxHorizontalVelocity = 12;
            settings.MinVerticalVelocity = -12;
            settings.MaxVerticalVelocity = 12; 
            settings.XOriginScatter = new Vector2(-12, 12);
            settings.YOriginScatter = new Vector2(-12, 12);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(230, 230, 230, 230);
            settings.MaxColor = new Color(255, 255, 255, 255);
            // Start size spans 4 to 16, so some flakes begin four times larger than others. End
            // sizes run from 16 to 30.
            settings.MinStartSize = 4;
            settings.MaxStartSize = 16;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 30;
            settings.ParticlesPerSecond = 200;
            settings.BlendState = BlendState.NonPremultiplied;
            // Here defaultLifespan equals settings.MaxLifetime, both 0.75.
            defaultLifespan = 0.75f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Flame counterpart of vps_gout_of_frost, with the same -12 to 12 velocity and scatter bands,
    /// zero gravity and straight-alpha blending. It uses the hotfire texture, a 0.75 s lifetime,
    /// 110 particles per second and a defaultLifespan of 0.5.
    /// </summary>
    class vps_gout_of_flame : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_hotfire";
            settings.MaxParticles = 200;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 0.75f;
            settings.MinHorizontalVelocity = -12;
            settings.MaxHorizontalVelocity = 12;
            settings.MinVerticalVelocity = -12;
            settings.MaxVerticalVelocity = 12;
            settings.XOriginScatter = new Vector2(-12, 12);
            settings.YOriginScatter = new Vector2(-12, 12);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(210, 210, 210, 210);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 12;
            settings.MaxStartSize = 16;
            settings.MinEndSize = 24;
            settings.MaxEndSize = 30;
            settings.ParticlesPerSecond = 110;
            settings.BlendState = BlendState.NonPremultiplied;
            defaultLifespan = 0.5f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    class vps_deadpulse_powerup : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // Skull texture shared with vps_deadpulse_powerup_launch.
            settings.TextureName = "textures/vfx_skull";
            settings.MaxParticles = 16;
            settings.MaxLifetime = 1.0f;
            settings.DurationRandomness = 0.2f;
            // Horizontal speed is pinned at zero, and the start and end sizes share the same 8–24
            // range.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 200;
            settings.MaxVerticalVelocity = 10;
            settings.XOriginScatter = new Vector2(-32, 32);
            // Y scatter 30 to 32 is a 2-unit band on the positive-Y side, unlike the negative-Y
            // bands used by the status markers above.
            settings.YOriginScatter = new Vector2(30, 32);
            settings.Gravity = new Vector3(0, 0, 0);
            // Dark red at partial alpha, 128 to 192, blended with straight alpha.
            settings.MinColor = new Color(128, 32, 32, 128);
            settings.MaxColor = new Color(192, 32, 32, 192);
            settings.MinStartSize = 8;
            settings.MaxStartSize = 24;
            settings.MinEndSize = 8;
            settings.MaxEndSize = 24;
            settings.ParticlesPerSecond = 16;
            settings.BlendState = BlendState.NonPremultiplied;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Companion to vps_deadpulse_powerup with the same texture and zero horizontal speed. It uses
    /// twice the cap (32), ten times the rate (160 per second), a fixed start size of 18 and a
    /// brighter, nearly opaque red.
    /// </summary>
    class vps_deadpulse_powerup_launch : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_skull";
            settings.MaxParticles = 32;
            settings.MaxLifetime = 1.0f;
            settings.DurationRandomness = 0.2f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 100;
            settings.MaxVerticalVelocity = 80;
            settings.XOriginScatter = new Vector2(-32, 32);
            // Y scatter 28 to 34 widens the spawn band to 6 units on the positive-Y side.
            settings.YOriginScatter = new Vector2(28, 34);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(255, 0, 0, 220);
            settings.MaxColor = new Color(255, 0, 0, 255);
            settings.MinStartSize = 18;
            settings.MaxStartSize = 18;
            settings.MinEndSize = 30;
            settings.MaxEndSize = 32;
            settings.ParticlesPerSecond = 160;
            settings.BlendState = BlendState.NonPremultiplied;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Spinning star impact: RotateSpeed bounds of -360 to 360 appear only in the two
    /// random_element presets, and the others leave the rotation fields at whatever the base holds.
    /// </summary>
    class vps_random_element_impact : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 300;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -50;
            settings.MaxHorizontalVelocity = 50;
            settings.MinVerticalVelocity = -50;
            settings.MaxVerticalVelocity = 50;
            settings.XOriginScatter = new Vector2(-8, 8);
            settings.YOriginScatter = new Vector2(-8, 8);
            // A Y gravity of 60 and a 16-unit scatter separate this preset from
            // vps_random_element_blast, which has zero gravity and an 8-unit scatter.
            settings.Gravity = new Vector3(0, 60, 0);
            // MinColor is black at alpha 220. MaxColor takes random channels as in vps_confused,
            // drawn once per instance, so the tint range runs from black up to that one color.
            settings.MinColor = new Color(0, 0, 0, 220);
            settings.MaxColor = new Color(dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, 220);
            settings.MinStartSize = 5;
            settings.MaxStartSize = 8;
            settings.MinRotateSpeed = -360;
            settings.MaxRotateSpeed = 360;
            settings.MinEndSize = 8;
            settings.MaxEndSize = 10;
            settings.ParticlesPerSecond = 300;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Same as vps_random_element_impact except for the tighter -4 to 4 scatter and zero gravity.
    /// </summary>
    class vps_random_element_blast : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 300;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -50;
            settings.MaxHorizontalVelocity = 50;
            settings.MinVerticalVelocity = -50;
            settings.MaxVerticalVelocity = 50;
            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(-4, 4);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(0, 0, 0, 220);
            // Drawn separately from the impact preset's color, so the two instances need not share
            // a tint.
            settings.MaxColor = new Color(dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, 220);
            settings.MinStartSize = 5;
            settings.MaxStartSize = 8;
            settings.MinRotateSpeed = -360;
            settings.MaxRotateSpeed = 360;
            settings.MinEndSize = 8;
            settings.MaxEndSize = 10;
            settings.ParticlesPerSecond = 300;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Dense power-dot trail: sets bUsePositionLerp before touching settings and sets
    /// EmitterVelocitySensitivity to 0. Both assignments appear only in the two power-dot trail
    /// classes.
    /// </summary>
    class vps_small_power_dot_trail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            bUsePositionLerp = true;

            settings.TextureName = "textures/vfx_powerdot";
            settings.EmitterVelocitySensitivity = 0;
            settings.MaxParticles = 1600;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;
            settings.MinVerticalVelocity = 10;
            // Vertical min and max are both 10, so vertical speed is a fixed 10 while horizontal
            // speed varies from -10 to 10.
            settings.MaxVerticalVelocity = 10;
            // Both scatter bands have zero width, so any spawn offset comes from outside these
            // settings.
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(225, 225, 225, 255);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 8;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 12;
            settings.MaxEndSize = 12;
            // Emits 1600 per second, equal to the 1600-particle cap.
            settings.ParticlesPerSecond = 1600;
            settings.BlendState = BlendState.AlphaBlend;

            defaultLifespan = 1.0f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Tiny variant of the power-dot trail: zero velocity, scatter and gravity, and a constant size
    /// of 2 with a 1.5 s lifetime. The only variation left is color between 225 and 255 and full
    /// lifetime randomness.
    /// </summary>
    class vps_tiny_power_dot_trail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            bUsePositionLerp = true;

            settings.TextureName = "textures/vfx_powerdot";
            settings.EmitterVelocitySensitivity = 0;
            settings.MaxParticles = 1600;
            settings.MaxLifetime = 1.5f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(225, 225, 225, 255);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 2;
            settings.MaxStartSize = 2;
            settings.MinEndSize = 2;
            settings.MaxEndSize = 2;
            settings.ParticlesPerSecond = 1600;
            settings.BlendState = BlendState.AlphaBlend;

            defaultLifespan = 1.0f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Small dark-smoke emitter: a cap of 16 at 8 per second, lifetimes up to 2.5 s with full
    /// randomness, a Y gravity of 40, and growth from 4–8 to a fixed 16.
    /// </summary>
    class vps_dark_smoke_burn : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 16;
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-16, 16);
            settings.Gravity = new Vector3(0, 40, 0);
            // Near-black greys from 16 to 48 at full alpha. All four dark_smoke presets share
            // these colors and AlphaBlend.
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);
            settings.MinStartSize = 4;
            settings.MaxStartSize = 8;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 16;
            settings.ParticlesPerSecond = 8;
            settings.BlendState = BlendState.AlphaBlend;
            // The base call follows the settings directly, and no defaultLifespan is assigned.
            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Fast dark puff: a 0.5 s lifetime, speeds up to 40 either way on both axes, a Y gravity of 80
    /// and a fixed 12-to-20 size.
    /// </summary>
    class vps_dark_smoke_quick : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 16;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -40;
            settings.MaxHorizontalVelocity = 40;
            settings.MinVerticalVelocity = -40;
            settings.MaxVerticalVelocity = 40;
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-16, 16);
            settings.Gravity = new Vector3(0, 80, 0);
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);
            settings.MinStartSize = 12;
            settings.MaxStartSize = 12;
            settings.MinEndSize = 20;
            settings.MaxEndSize = 20;
            settings.ParticlesPerSecond = 1600;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Keeps the burn preset's 2.5 s lifetime and slow -10 to 10 speeds, but with a 200 cap, 1600
    /// per second, a fixed 12-to-20 size and a weaker Y gravity of 20.
    /// </summary>
    class vps_dark_smoke_impact : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 200;
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-16, 16);
            settings.Gravity = new Vector3(0, 20, 0);
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);
            settings.MinStartSize = 12;
            settings.MaxStartSize = 12;
            settings.MinEndSize = 20;
            settings.MaxEndSize = 20;
            settings.ParticlesPerSecond = 1600;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// Dark smoke trail with a tight -4 to 4 scatter, zero gravity, 200 per second and a 1600 cap.
    /// </summary>
    class vps_dark_smoke_trail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 1600;
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;
            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(-4, 4);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);
            settings.MinStartSize = 12;
            settings.MaxStartSize = 12;
            settings.MinEndSize = 20;
            settings.MaxEndSize = 20;
            settings.ParticlesPerSecond = 200;
            settings.BlendState = BlendState.AlphaBlend;
            // At 4.0, this is the largest defaultLifespan in the file.
            defaultLifespan = 4.0f;

            base.Initialize(_theGame, _theRenderer);
        }
    }
}
