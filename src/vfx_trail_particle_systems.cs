/*
 * Two trail effects for moving actors. Each Initialize fills the inherited settings and only then
 * calls base.Initialize, so every value is assigned before the base class sets itself up. The
 * dashing trail has no velocity, scatter or gravity and one fixed size, so each copy holds its
 * place and size. The knockback trail drifts and grows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    // After-images of a dashing actor: the particle effect assigns the actor's sprite to this
    // system (bAssignSpriteToVertexEmitter), and each copy stays where it was laid and fades.
    class vps_dashingtrail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            bUsePositionLerp = true;

            settings.TextureName = "textures/vfx_smoke";
            settings.EmitterVelocitySensitivity = 0;
            settings.MaxParticles = 400;
            // With DurationRandomness 0 the lifetime is fixed. At 400 particles per second for 0.4
            // s, about 160 are alive at once, under the cap of 400.
            settings.MaxLifetime = 0.4f;
            settings.DurationRandomness = 0.0f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);
            settings.Gravity = new Vector3(0, 0, 0);
            // Alpha 96 to 128 of 255 keeps each copy between about 38% and 50% opaque.
            settings.MinColor = new Color(255, 255, 255, 96);
            settings.MaxColor = new Color(255, 255, 255, 128);
            settings.MinStartSize = 64;
            settings.MaxStartSize = 64;
            settings.MinEndSize = 64;
            settings.MaxEndSize = 64;
            settings.ParticlesPerSecond = 400;
            settings.BlendState = BlendState.NonPremultiplied;

            defaultLifespan = 1.0f;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // A knocked-back actor leaves a short trail of dust behind it.
    class vps_knockbacktrail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            bUsePositionLerp = true;

            settings.TextureName = "textures/vfx_smoke";
            settings.EmitterVelocitySensitivity = 0;
            settings.MaxParticles = 400;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 1.0f;
            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;
            // Puffs start up to 8 off the emitter on each axis and move at up to 10 either way, so
            // they spread loosely round the path.
            settings.XOriginScatter = new Vector2(-8, 8);
            settings.YOriginScatter = new Vector2(-8, 8);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(200, 190, 170, 160);
            settings.MaxColor = new Color(230, 220, 200, 200);
            // Size grows from 8–12 at birth to 16–24 at the end, so the dust swells as it ages.
            settings.MinStartSize = 8;
            settings.MaxStartSize = 12;
            settings.MinEndSize = 16;
            settings.MaxEndSize = 24;
            settings.ParticlesPerSecond = 200;
            settings.BlendState = BlendState.AlphaBlend;

            defaultLifespan = 1.0f;

            base.Initialize(_theGame, _theRenderer);
        }
    }
}
