/*
 * Draws a textured four-corner quad as a two-triangle strip through the renderer's
 * quadLaserEffect. Update advances lifespan, removes the actor once maxLifespan is passed, turns
 * the ray direction, recomputes widths for the pulse and shrink modes, and recolours the vertices
 * by the fade. Unless corners were given in screen pixels, DrawActor rebuilds them every frame
 * from the world points, so moving worldOrigin or worldDestination between frames moves the beam.
 * Device blend and rasterizer state are swapped in for the draw and put back afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// A textured quad drawn with the renderer's quadLaserEffect: a beam between two world points,
	// a turning cone (ray mode), or a plain screen quad on the menus. Times are in seconds.
	// The first two corners are the origin end, the last two the destination end; U runs across
	// the beam, V along it.
	public class dmVertex_QuadBeam : dmUpdateActor
	{
		public Texture2D texture;
		public Color beamColor;

		public Vector2 worldOrigin;
		public Vector2 worldDestination;
		public int iWidthAtOrigin;
		public int iWidthAtDestination;

		public bool bUseExpandingTurningRayValues;
		public Vector2 vRayDirection;
		public float fRayDistance;			// tiles
		public float fRayWidthInDegrees;
		public float fRotRadsPerSecond;

		/// <summary>
		/// Counts up from zero. Fade-in runs from fadeUpStart to fadeUpEnd and fade-out from
		/// fadeAfter to maxLifespan; a maxLifespan of zero or less means the beam never expires on
		/// its own.
		/// </summary>
		public float lifespan;
		public float maxLifespan;
		public float fadeAfter;
		public float fadeUpStart;
		public float fadeUpEnd;

		/// <summary>
		/// Keeps bSuspendGameWhileExists set until lifespan reaches fadeAfter, so play resumes as
		/// soon as the fade-out begins.
		/// </summary>
		public bool bSuspendWhileNotFading;

		QuadBeamUpdateType updateType;
		int iSpecialMinWidth;
		int iSpecialMaxWidth;
		float fPulseTime;

		VertexPositionColorTexture[] vertices;
		BlendState blendState;
		bool bScreenSpaceQuad;		// corners were given in screen pixels, not computed from the world

		const float kPixelsPerTile = 64.0f;

		public dmVertex_QuadBeam()
		{
			bDontSave = true;
			Initialize();
		}

		// In ray mode the destination width is worked out from the ray's angle.
		public void Initialize()
		{
			vertices = new VertexPositionColorTexture[4];
			vertices[0].TextureCoordinate = new Vector2(0, 0);
			vertices[1].TextureCoordinate = new Vector2(1, 0);
			vertices[2].TextureCoordinate = new Vector2(0, 1);
			vertices[3].TextureCoordinate = new Vector2(1, 1);

			beamColor = Color.White;
			blendState = BlendState.AlphaBlend;
			bScreenSpaceQuad = false;

			lifespan = 0;
			maxLifespan = 0;
			fadeAfter = 0;
			fadeUpStart = 0;
			fadeUpEnd = 0;

			updateType = QuadBeamUpdateType.none;
			fRotRadsPerSecond = 0;

			// The constructor runs this while the flag is still false, so both widths start at 4.
			// Calling it again after setting the flag zeroes the ray's angle and distance instead.
			if (bUseExpandingTurningRayValues)
			{
				iWidthAtOrigin = 4;
				iWidthAtDestination = 0;
				fRayWidthInDegrees = 0;
				fRayDistance = 0;
			}
			else
			{
				iWidthAtOrigin = 4;
				iWidthAtDestination = 4;
			}

			UpdateVertexColors();
		}

		// fPulse is the pulse period in seconds.
		public void SetSpecialUpdateType(int iMinWidthPX, int iMaxWidthPX, QuadBeamUpdateType _type, float fPulse)
		{
			updateType = _type;
			iSpecialMinWidth = iMinWidthPX;
			iSpecialMaxWidth = iMaxWidthPX;
			fPulseTime = fPulse;
			ApplySpecialWidth();
		}

		public void SetColor(Color c)
		{
			beamColor = c;
			UpdateVertexColors();
		}

		public void SetBlendState(BlendState bs)
		{
			blendState = bs;
		}

		// For a menu picture: top left, top right, bottom left, bottom right.
		public void ConvertScreenVectorsToIndices(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
		{
			bScreenSpaceQuad = true;
			SetCorners(v0, v1, v2, v3);
		}

		void SetCorners(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
		{
			vertices[0].Position = new Vector3(v0, 0);
			vertices[1].Position = new Vector3(v1, 0);
			vertices[2].Position = new Vector3(v2, 0);
			vertices[3].Position = new Vector3(v3, 0);
		}

		float GetFadeValue()
		{
			float fValue = 1.0f;

			// Fully transparent before fadeUpStart. The equality guards below also keep both
			// divisions off zero.
			if (lifespan < fadeUpStart)
			{
				return 0.0f;
			}
			if (fadeUpEnd > fadeUpStart && lifespan < fadeUpEnd)
			{
				fValue = (lifespan - fadeUpStart) / (fadeUpEnd - fadeUpStart);
			}
			if (maxLifespan > fadeAfter && lifespan > fadeAfter)
			{
				// Example: maxLifespan 2, fadeAfter 1.5, lifespan 1.75 gives 0.25 / 0.5 = 0.5.
				fValue *= (maxLifespan - lifespan) / (maxLifespan - fadeAfter);
			}

			return MathHelper.Clamp(fValue, 0.0f, 1.0f);
		}

		public void UpdateVertexColors()
		{
			// Multiplying a Color scales all four channels, alpha included, so the fade works
			// under alpha and additive blending alike.
			Color c = beamColor * GetFadeValue();
			for (int i = 0; i < 4; i++)
			{
				vertices[i].Color = c;
			}
		}

		void ApplySpecialWidth()
		{
			int iWidth;
			switch (updateType)
			{
				case QuadBeamUpdateType.pulse:
					if (fPulseTime <= 0)
					{
						return;
					}
					// Maps the sine onto 0..1. With a period of 1, min 2 and max 10, lifespan 0.25
					// gives width 10 and lifespan 0.75 gives width 2.
					float fWave = 0.5f + 0.5f * (float)Math.Sin(lifespan / fPulseTime * MathHelper.TwoPi);
					iWidth = (int)MathHelper.Lerp(iSpecialMinWidth, iSpecialMaxWidth, fWave);
					break;
				case QuadBeamUpdateType.shrink_during_fade:
					float fShrink = 0.0f;
					if (maxLifespan > fadeAfter && lifespan > fadeAfter)
					{
						// Example: max 8, min 0, fadeAfter 1, maxLifespan 3, lifespan 2 gives
						// fShrink 0.5 and a width of 4.
						fShrink = MathHelper.Clamp((lifespan - fadeAfter) / (maxLifespan - fadeAfter), 0.0f, 1.0f);
					}
					iWidth = (int)MathHelper.Lerp(iSpecialMaxWidth, iSpecialMinWidth, fShrink);
					break;
				default:
					return;
			}

			// Overwrites both widths every update. In ray mode the destination width is replaced
			// again at draw time.
			iWidthAtOrigin = iWidth;
			iWidthAtDestination = iWidth;
		}

		public override void Update(dmGame theGame)
		{
			float fDeltaTime = (float)theGame.GameUpdateFrameDeltaTime;
			lifespan += fDeltaTime;

			if (maxLifespan > 0 && lifespan >= maxLifespan)
			{
				// Cleared before removal so the game is not left suspended by an actor that no
				// longer exists.
				bSuspendGameWhileExists = false;
				RemoveMeFromGame(theGame);
				return;
			}

			if (bSuspendWhileNotFading)
			{
				bSuspendGameWhileExists = lifespan < fadeAfter;
			}

			if (bUseExpandingTurningRayValues && fRotRadsPerSecond != 0)
			{
				float fTurn = fRotRadsPerSecond * fDeltaTime;
				float fCos = (float)Math.Cos(fTurn);
				float fSin = (float)Math.Sin(fTurn);
				// Standard 2D rotation by fTurn radians, which keeps the vector's length.
				vRayDirection = new Vector2(vRayDirection.X * fCos - vRayDirection.Y * fSin, vRayDirection.X * fSin + vRayDirection.Y * fCos);
			}

			ApplySpecialWidth();
			UpdateVertexColors();
		}

		void PlaceWorldBeamOnScreen(wg2DRenderer theRenderer)
		{
			float fOriginHalfWidth = iWidthAtOrigin * 0.5f;
			float fDestHalfWidth = iWidthAtDestination * 0.5f;

			if (bUseExpandingTurningRayValues)
			{
				Vector2 vDir = vRayDirection;
				if (vDir == Vector2.Zero)
				{
					vDir = new Vector2(1, 0);
				}
				vDir.Normalize();
				// worldDestination is overwritten here on every draw, so in ray mode it cannot be
				// set from outside.
				worldDestination = worldOrigin + vDir * fRayDistance;
				// The cone widens by tan(half angle) on each side for every pixel of length.
				float fHalfAngle = MathHelper.ToRadians(fRayWidthInDegrees) * 0.5f;
				// Example: origin width 4 (half 2), 3 tiles (192 px), 30 degrees: 2 + 192 × tan
				// 15° ≈ 53.4, so about 107 px wide at the end.
				fDestHalfWidth = fOriginHalfWidth + fRayDistance * kPixelsPerTile * (float)Math.Tan(fHalfAngle);
			}

			Vector2 vOrigin = theRenderer.GetScreenSpaceFromWorldLocation(worldOrigin);
			Vector2 vDest = theRenderer.GetScreenSpaceFromWorldLocation(worldDestination);

			Vector2 vAlong = vDest - vOrigin;
			Vector2 vSide;
			if (vAlong == Vector2.Zero)
			{
				vSide = new Vector2(0, 1);
			}
			else
			{
				// Perpendicular to the beam on screen. A zero-length beam uses a vertical side so
				// the corners are still defined.
				vSide = new Vector2(-vAlong.Y, vAlong.X);
				vSide.Normalize();
			}

			// Corner order matches the texture coordinates set in Initialize: U runs across each
			// end, V from origin to destination.
			SetCorners(vOrigin + vSide * fOriginHalfWidth, vOrigin - vSide * fOriginHalfWidth,
				vDest + vSide * fDestHalfWidth, vDest - vSide * fDestHalfWidth);
		}

		public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
		{
			if (texture == null || bDontDrawMe)
			{
				return;
			}

			if (!bScreenSpaceQuad)
			{
				PlaceWorldBeamOnScreen(theRenderer);
			}

			GraphicsDevice gDevice = theGame.GraphicsDevice;
			BasicEffect fx = theRenderer.quadLaserEffect;

			// Saved so the sprite drawing that follows sees the device state it expects.
			BlendState oldBlend = gDevice.BlendState;
			RasterizerState oldRasterizer = gDevice.RasterizerState;

			// The corners can come in either winding, so nothing is culled.
			gDevice.BlendState = blendState;
			gDevice.RasterizerState = RasterizerState.CullNone;
			fx.Texture = texture;

			foreach (EffectPass pass in fx.CurrentTechnique.Passes)
			{
				pass.Apply();
				gDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vertices, 0, 2);
			}

			gDevice.BlendState = oldBlend;
			gDevice.RasterizerState = oldRasterizer;
		}
	}
}
