using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// A textured quad drawn with the renderer's quadLaserEffect. In the world it is a beam from
	/// worldOrigin to worldDestination, iWidthAtOrigin pixels wide at one end and
	/// iWidthAtDestination at the other; in ray mode (bUseExpandingTurningRayValues) it is a cone
	/// from worldOrigin along vRayDirection for fRayDistance tiles, fRayWidthInDegrees wide, that
	/// turns by fRotRadsPerSecond. On the menus it is a plain screen quad whose four corners are
	/// given by ConvertScreenVectorsToIndices.
	/// Times are in seconds: it fades in between fadeUpStart and fadeUpEnd, fades out from
	/// fadeAfter to maxLifespan and is removed once lifespan reaches maxLifespan.
	/// The texture runs across the beam in U and along it in V: the first two corners are the
	/// origin end, the last two the destination end.
	/// </summary>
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

		public float lifespan;
		public float maxLifespan;
		public float fadeAfter;
		public float fadeUpStart;
		public float fadeUpEnd;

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

		/// <summary>
		/// Resets the quad to a fresh white beam that never fades. In ray mode the destination
		/// width is left at zero, because it is worked out from the ray's angle.
		/// </summary>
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

		/// <summary>
		/// pulse: the width swings between the two widths once every fPulse seconds.
		/// shrink_during_fade: the beam stays at the max width and narrows to the min width while
		/// it fades out.
		/// </summary>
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

		/// <summary>
		/// Places the quad on the screen: the first two points are the origin end, the last two the
		/// destination end (for a menu picture: top left, top right, bottom left, bottom right).
		/// </summary>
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

		/// <summary>
		/// Brightness from the fade-in and fade-out windows, 0 to 1.
		/// </summary>
		float GetFadeValue()
		{
			float fValue = 1.0f;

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
				fValue *= (maxLifespan - lifespan) / (maxLifespan - fadeAfter);
			}

			return MathHelper.Clamp(fValue, 0.0f, 1.0f);
		}

		public void UpdateVertexColors()
		{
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
					float fWave = 0.5f + 0.5f * (float)Math.Sin(lifespan / fPulseTime * MathHelper.TwoPi);
					iWidth = (int)MathHelper.Lerp(iSpecialMinWidth, iSpecialMaxWidth, fWave);
					break;
				case QuadBeamUpdateType.shrink_during_fade:
					float fShrink = 0.0f;
					if (maxLifespan > fadeAfter && lifespan > fadeAfter)
					{
						fShrink = MathHelper.Clamp((lifespan - fadeAfter) / (maxLifespan - fadeAfter), 0.0f, 1.0f);
					}
					iWidth = (int)MathHelper.Lerp(iSpecialMaxWidth, iSpecialMinWidth, fShrink);
					break;
				default:
					return;
			}

			iWidthAtOrigin = iWidth;
			iWidthAtDestination = iWidth;
		}

		public override void Update(dmGame theGame)
		{
			float fDeltaTime = (float)theGame.GameUpdateFrameDeltaTime;
			lifespan += fDeltaTime;

			if (maxLifespan > 0 && lifespan >= maxLifespan)
			{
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
				vRayDirection = new Vector2(vRayDirection.X * fCos - vRayDirection.Y * fSin, vRayDirection.X * fSin + vRayDirection.Y * fCos);
			}

			ApplySpecialWidth();
			UpdateVertexColors();
		}

		/// <summary>
		/// World beams work out their corners from the camera each draw; screen quads keep the
		/// corners they were given.
		/// </summary>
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
				worldDestination = worldOrigin + vDir * fRayDistance;
				// The cone widens by tan(half angle) on each side for every pixel of length.
				float fHalfAngle = MathHelper.ToRadians(fRayWidthInDegrees) * 0.5f;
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
				vSide = new Vector2(-vAlong.Y, vAlong.X);
				vSide.Normalize();
			}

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
