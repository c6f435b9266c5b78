using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// Actor that feeds one dmVertexParticleSystem from a moving point. It follows the particle
	/// effect it is bound to (the effect's drawLoc plus an offset, in tiles), emits the system's
	/// particlesPerSecond while it runs, and draws the system each frame. It runs for the lifespan
	/// it was given (the system's defaultLifespan when that is zero or less) or until Shutdown, and
	/// leaves the game once the last particles it made have died.
	/// </summary>
	public class dmVertexParticleEmitter : dmUpdateActor
	{
		dmVertexParticleSystem particleSystem;
		dmParticleEffect parentEffect;
		Vector2 vParentOffset;

		Vector2 vCurrentPosition;		// tiles
		Vector2 vPreviousPosition;		// tiles
		bool bHasPosition;

		float fEmitTime;				// seconds left to emit; below zero means no limit
		float fParticlesOwed;			// fraction of a particle carried to the next frame
		bool bShutdown;
		float fTimeSinceShutdown;

		// The longest a particle of any system lives (dmVertexParticleSettings.MaxLifetime's
		// default); after this long without emitting, every particle has retired.
		const float kMaxParticleLifetime = 5.0f;

		public dmVertexParticleEmitter()
		{
			bDontSave = true;
			bDontDrawMe = false;
		}

		public void Initialize(dmVertexParticleSystem system, float fLifespanSeconds, dmGame theGame)
		{
			particleSystem = system;
			particleSystem.Initialize(theGame, theGame.theRenderer);

			fEmitTime = fLifespanSeconds > 0 ? fLifespanSeconds : particleSystem.defaultLifespan;
			if (fEmitTime <= 0)
			{
				fEmitTime = -1;
			}

			fParticlesOwed = 0;
			bShutdown = false;
			fTimeSinceShutdown = 0;
			bHasPosition = false;
		}

		/// <summary>
		/// The emitter sits at the effect's drawLoc plus vOffset (tiles) for as long as it runs.
		/// </summary>
		public void SetParent(dmParticleEffect parent, Vector2 vOffset)
		{
			parentEffect = parent;
			vParentOffset = vOffset;
		}

		/// <summary>
		/// Puts the emitter where the effect launches, so the first frame does not draw a trail
		/// from wherever it was before.
		/// </summary>
		public void SetFrameZeroPosition(Vector2 vDrawLoc)
		{
			vCurrentPosition = vDrawLoc + vParentOffset;
			vPreviousPosition = vCurrentPosition;
			bHasPosition = true;
			Location = (LocValue)vCurrentPosition;
		}

		public void AssignSprite(dmSprite _sprite, bool bMirrored)
		{
			particleSystem.AssignSprite(_sprite, bMirrored);
		}

		public void SetColorRange(Color minColor, Color maxColor)
		{
			particleSystem.SetColorRange(minColor, maxColor);
		}

		/// <summary>
		/// Stops emitting. Particles already made play out, then the emitter removes itself.
		/// </summary>
		public void Shutdown()
		{
			bShutdown = true;
			parentEffect = null;
		}

		public override void Update(dmGame theGame)
		{
			if (particleSystem == null)
			{
				return;
			}

			float fDeltaTime = (float)theGame.GameUpdateFrameDeltaTime;

			if (parentEffect != null && parentEffect.bRemove)
			{
				Shutdown();
			}

			if (!bShutdown)
			{
				if (parentEffect != null && !parentEffect.bNotReadyToDraw)
				{
					vPreviousPosition = vCurrentPosition;
					vCurrentPosition = parentEffect.drawLoc + vParentOffset;
					if (!bHasPosition)
					{
						vPreviousPosition = vCurrentPosition;
						bHasPosition = true;
					}
					Location = (LocValue)vCurrentPosition;
				}

				if (bHasPosition)
				{
					EmitParticles(fDeltaTime);
				}

				if (fEmitTime > 0)
				{
					fEmitTime -= fDeltaTime;
					if (fEmitTime <= 0)
					{
						Shutdown();
					}
				}
			}
			else
			{
				fTimeSinceShutdown += fDeltaTime;
				if (fTimeSinceShutdown > kMaxParticleLifetime)
				{
					RemoveMeFromGame(theGame);
					return;
				}
			}

			particleSystem.Update(fDeltaTime);
		}

		/// <summary>
		/// Emits this frame's share of particlesPerSecond. Systems that lerp positions spread them
		/// along the path moved since the last frame, so fast effects leave an unbroken trail.
		/// </summary>
		void EmitParticles(float fDeltaTime)
		{
			if (fDeltaTime <= 0)
			{
				return;
			}

			fParticlesOwed += particleSystem.particlesPerSecond * fDeltaTime;
			int iCount = (int)fParticlesOwed;
			fParticlesOwed -= iCount;

			// Emitter velocity in pixels per second; the system scales it by its own sensitivity.
			Vector2 vVelocity = (vCurrentPosition - vPreviousPosition) * 64.0f / fDeltaTime;

			for (int i = 0; i < iCount; i++)
			{
				Vector2 vSpot = vCurrentPosition;
				if (particleSystem.bUsePositionLerp)
				{
					vSpot = Vector2.Lerp(vPreviousPosition, vCurrentPosition, (i + 1) / (float)iCount);
				}
				particleSystem.AddParticle(vSpot, vVelocity);
			}
		}

		public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
		{
			if (particleSystem == null || bRemove)
			{
				return;
			}
			particleSystem.Draw(theGame.GameUpdateFrameDeltaTime);
		}

		public override void RemoveMeFromGame(dmGame theGame)
		{
			if (particleSystem != null)
			{
				particleSystem.RemoveMeFromGame(theGame);
				particleSystem = null;
			}
			base.RemoveMeFromGame(theGame);
		}
	}
}
