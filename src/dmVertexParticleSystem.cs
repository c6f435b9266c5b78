/*
 * Runs a GPU particle system in which a shared vertex effect computes motion from each particle's
 * start position, velocity, random values and creation time. Tuning comes from
 * dmVertexParticleSettings, filled in by the vps_ subclasses. Particles live in a ring of quads
 * that four indices split into retired, active, new and free regions. AddParticle writes at
 * firstFreeParticle, Draw uploads the new range and draws active plus new, and Update retires
 * particles older than MaxLifetime and frees retired ones after three draws. Subclasses fill
 * settings and then call the base Initialize, which sizes the buffers from them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DungeonMans
{
	/// <summary>
	/// Tuning values copied into the effect by SetVFXParameters; each Min/Max pair is sent to the
	/// effect as a Vector2 range.
	/// </summary>
	public class dmVertexParticleSettings
	{
		/// <summary>
		/// Ring size in particles. One slot always stays empty, so at most MaxParticles - 1 are
		/// live; Initialize also sizes the buffers from it.
		/// </summary>
		public int MaxParticles = 100;
		
		/// <summary>
		/// Seconds before RetireActiveParticles moves a particle out of the active region; also
		/// sent to the effect as Duration.
		/// </summary>
		public float MaxLifetime = 5.0f;
		
		/// <summary>
		/// Scales the emitter velocity passed to AddParticle before the random component is added.
		/// </summary>
		public float EmitterVelocitySensitivity = 1;

		public Vector3 Gravity = Vector3.Zero;

		public float EndVelocity = 1;

		public Color MinColor = Color.White, MaxColor = Color.White;
		
		public string TextureName;
		
		
		public float DurationRandomness = 0.0f;
		
		public float MinHorizontalVelocity;
		public float MaxHorizontalVelocity;
		public float MinVerticalVelocity;
		public float MaxVerticalVelocity;
		
		public float MinRotateSpeed;
		public float MaxRotateSpeed;
		
		public float startRotation;
		
		public float MinStartSize = 100, MaxStartSize = 100;
		
		public float MinEndSize = 100, MaxEndSize = 100;
		
		/// <summary>
		/// Not a point: X and Y are the min and max offset added to the spawn X, and YOriginScatter
		/// does the same for the spawn Y.
		/// </summary>
		public Vector2 XOriginScatter = new Vector2(0.0f);
		public Vector2 YOriginScatter = new Vector2(0.0f);
		
		/// <summary>
		/// SetVFXParameters only copies this into particlesPerSecond; this class does not emit
		/// particles by itself.
		/// </summary>
		public int ParticlesPerSecond = 20;
		
		/// <summary>
		/// Set on the device only for this system's draw; Draw restores AlphaBlend afterwards.
		/// </summary>
		public BlendState BlendState = BlendState.NonPremultiplied;
		
	}
	
	public class dmVertexParticleSystem
	{

		
		protected dmVertexParticleSettings settings = new dmVertexParticleSettings();

		/// <summary>
		/// Slot k occupies entries 4k..4k+3, and its four vertices differ only in Corner.
		/// </summary>
		ParticleVertex[] particleVerts;
		/// <summary>
		/// SetVFXParameters overwrites this with settings.MaxParticles before Initialize builds the
		/// arrays, so 512 only holds before Initialize.
		/// </summary>
		int maxParticles = 512;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

		/// <summary>
		/// Ring boundaries, each wrapping at settings.MaxParticles: retired is
		/// [firstRetiredParticle, firstActiveParticle), active is [firstActiveParticle,
		/// firstNewParticle), new (written but not yet uploaded) is [firstNewParticle,
		/// firstFreeParticle), and free is the rest; all four equal means empty.
		/// </summary>
		private int firstActiveParticle;
		private int firstNewParticle;
		private int firstFreeParticle;
		private int firstRetiredParticle;
		
		/// <summary>
		/// Seconds since the last reset; AddParticle stamps it into creationTime and Draw passes it
		/// to the effect.
		/// </summary>
		private float currentTime;
		/// <summary>
		/// Counts Draw calls; retired particles are stamped with it so FreeRetiredParticles can
		/// wait a few frames before reuse.
		/// </summary>
		private int drawCounter;
		
		public int particlesPerSecond;
		
		//custom
		dmGame theGame;
		wg2DRenderer theRenderer;
		GraphicsDevice gDevice;
		
		/// <summary>
		/// Built by AssignSprite; when present it takes precedence over settings.TextureName.
		/// </summary>
		Texture2D dstTexture;	//custom texture made with assignsprite
		
		Effect vertexParticleFX;
		
		public float defaultLifespan;
		
		/// <summary>
		/// When true, AddParticle discards the emitter velocity so only the random range applies.
		/// </summary>
		protected bool ignoreEmitterVelocity;
		
		public bool bUsePositionLerp;
		
		/// <summary>
		/// LoadParticleEffect must run first, because it calls SetVFXParameters, which sets
		/// maxParticles from settings before the arrays are sized. For example, MaxParticles 2400
		/// gives 9600 vertices and 14400 indices. Ushort indices only reach vertex 65535, so
		/// MaxParticles above 16384 would not fit.
		/// </summary>
		public virtual void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{

			theGame = _theGame;
			theRenderer = _theRenderer;
			gDevice = (theGame.GraphicsDevice);
			firstNewParticle = 0;
			
			LoadParticleEffect();
			particleVerts = new ParticleVertex[maxParticles * 4];	//4 corners per particle
			for (int k = 0; k < maxParticles; k++)
			{
				particleVerts[k * 4 + 0].Corner = new Short2(-1, -1);
				particleVerts[k * 4 + 1].Corner = new Short2(1, -1);
				particleVerts[k * 4 + 2].Corner = new Short2(1, 1);
				particleVerts[k * 4 + 3].Corner = new Short2(-1, 1);
			}
			
			this.vertexBuffer = new DynamicVertexBuffer(gDevice, ParticleVertex.VertexDeclaration, maxParticles * 4, BufferUsage.WriteOnly);
			
			ushort[] indices = new ushort[maxParticles * 6];

        // Slot i uses vertices 4i..4i+3 as the triangles (0,1,2) and (0,2,3), matching the corner
        // order set above.
        for (int i = 0; i < maxParticles; i++)
        {
            indices[i * 6 + 0] = (ushort)(i * 4 + 0);
            indices[i * 6 + 1] = (ushort)(i * 4 + 1);
            indices[i * 6 + 2] = (ushort)(i * 4 + 2);

            indices[i * 6 + 3] = (ushort)(i * 4 + 0);
            indices[i * 6 + 4] = (ushort)(i * 4 + 2);
            indices[i * 6 + 5] = (ushort)(i * 4 + 3);
        }
			this.indexBuffer = new IndexBuffer(gDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
			this.indexBuffer.SetData(indices);
		}
		
		/// <summary>
		/// Disposes the vertex buffer and drops the other references. Draw dereferences
		/// vertexBuffer, so it must not be called afterwards; RetireActiveParticles returns early
		/// once settings is null.
		/// </summary>
		public void RemoveMeFromGame(dmGame theGame)
		{
			particleVerts = null;
			settings = null;
			indexBuffer = null;
			vertexBuffer.Dispose();
			vertexBuffer = null;
			vertexParticleFX = null;
			dstTexture = null;
		}
		
		private void LoadParticleEffect()
		{
			theGame.Content.Load<Effect>("FX\\vertexparticle");
			
			// Uses the effect held by the renderer; SetVFXParameters then writes this system's
			// settings into it.
			vertexParticleFX = dmUtilities.theGame.theRenderer.VPS_Effect;
			
			
			this.SetVFXParameters();
			
		}
		
		/// <summary>
		/// Pushes settings into the effect and syncs particlesPerSecond and maxParticles. Draw
		/// calls it every frame, so changes made by SetColorRange or AssignSprite show on the next
		/// Draw.
		/// </summary>
		public void SetVFXParameters()
		{
			EffectParameterCollection parameters = vertexParticleFX.Parameters;
            
	        parameters["Duration"].SetValue(settings.MaxLifetime);
	        parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
	        parameters["Gravity"].SetValue(settings.Gravity);
	        parameters["EndVelocity"].SetValue(settings.EndVelocity);
	        parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
	        parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
			
	        parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
			
			parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
			parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
			
			//fallback to data texture, if in place, otherwise sprite texture
			if (dstTexture != null)
				parameters["Texture"].SetValue(dstTexture);
	        else if (settings.TextureName != null)
	        	parameters["Texture"].SetValue(theRenderer.GetTextureByName(settings.TextureName).Texture);
			
			parameters["StartRotation"].SetValue(settings.startRotation);
			
			particlesPerSecond = settings.ParticlesPerSecond;
			// Buffers are sized only in Initialize, so settings.MaxParticles must not grow
			// afterwards, because the ring wraps at this value.
			maxParticles = settings.MaxParticles;
		}
		
		public void SetColorRange(Color minColor, Color maxColor)
		{
			settings.MinColor = minColor;
			settings.MaxColor = maxColor;
		}
		
		/// <summary>
		/// Copies one sprite from its atlas into a new square, transparent texture, centred and
		/// optionally flipped horizontally. It makes that texture the particle texture and sets
		/// every start and end size to half the square's side.
		/// </summary>
		public void AssignSprite(dmSprite _sprite, bool bMirrored)
		{
			// Example: a 16x24 sprite gives a 24x24 texture and sizes of 12.
			int square = Math.Max(_sprite.Width, _sprite.Height);
			
			Color[] colors = new Color[square * square];
			
			for (int i = 0; i < square * square; i++)
			{
				colors[i] = new Color(0, 0, 0, 0);
			}
			
			// Index of the destination's top-left sprite pixel: for 16x24 in 24, column 12-8 = 4
			// and row 12-12 = 0, giving 4.
			int cornerstart = ((square / 2) - (_sprite.Width / 2));
			cornerstart += (square * ((square / 2) - (_sprite.Height / 2)));
			
			Texture2D srcTex = theRenderer.GetTextureByName(_sprite.TextureName).Texture;
			int srcSize = srcTex.Width * srcTex.Height;
			Color[] srcData = new Color[srcSize];
			
			// Reads the whole atlas back from the GPU on every call.
			srcTex.GetData<Color>(srcData);
			
			//the y offset is multiplied by the atlas width
			int srcStartSpot = (_sprite.xLoc) + (_sprite.yLoc * srcTex.Width);
			if (srcStartSpot < 0)
				srcStartSpot = 0;
				
			
			int colorIterator = 0;
			for (int i = 0; i < _sprite.Width * _sprite.Height; i++)
			{
				// Walks the sprite row by row (column i % Width, row i / Width), stepping a full
				// atlas width per row; the modulo keeps the index inside the atlas data.
				int srcIt = srcStartSpot + (i % _sprite.Width) + ((i / _sprite.Width) * srcTex.Width);
				//must be within srcdata
				srcIt = srcIt % srcSize;
				
				Color srccolor = srcData[srcIt];
				
				//if mirrored or not
				if (!bMirrored)
					colorIterator = cornerstart + (i % _sprite.Width) + (square * (i / _sprite.Width));
				else
					colorIterator = cornerstart + (_sprite.Width - 1) - (i % _sprite.Width) + (square * (i / _sprite.Width));
				
				// When mirrored, source column c is stored at Width - 1 - c, so with Width 16
				// column 0 lands at destination column 15 past cornerstart.
				colors[colorIterator] = srccolor;
				
			}
			
			dstTexture = new Texture2D(gDevice, square, square);
			dstTexture.SetData<Color>(colors);
			
			// Integer division: an odd side of 25 gives 12.
			settings.MaxStartSize = square / 2;
			settings.MinStartSize = square / 2;
			settings.MaxEndSize = square / 2;
			settings.MinEndSize = square / 2;
			
	        // Applied immediately as well; later SetVFXParameters calls also prefer dstTexture.
	        vertexParticleFX.Parameters["Texture"].SetValue(dstTexture);
		}
		
		/// <summary>
		/// Uploads [firstNewParticle, firstFreeParticle) at byte offset particle * stride * 4 and
		/// then marks that range active. Draw only calls it when the range is non-empty; with equal
		/// indices the else branch would upload the whole ring.
		/// </summary>
		private void AddNewParticlesToVertexBuffer()
		{
			int stride = ParticleVertex.SizeInBytes;
			
            if (firstNewParticle < firstFreeParticle)
            {
                // If the new particles are all in one consecutive range,
                // we can upload them all in a single call.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particleVerts,
                                           firstNewParticle * 4,
                                           (firstFreeParticle - firstNewParticle) * 4,
                                           stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // If the new particle range wraps past the end of the queue
                // back to the start, we must split them over two upload calls.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particleVerts,
                                           firstNewParticle * 4,
                                           (settings.MaxParticles - firstNewParticle) * 4,
                                           stride, SetDataOptions.NoOverwrite);
                // Example: with MaxParticles 300, firstNew 290 and firstFree 5, the first call
                // writes 40 vertices at slot 290 and this one writes 20 at slot 0; the second call
                // is skipped when the range ends exactly at the ring's end.
                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particleVerts,
                                               0, firstFreeParticle * 4,
                                               stride, SetDataOptions.NoOverwrite);
                }
            }

            // Move the particles we just uploaded from the new to the active queue.
            firstNewParticle = firstFreeParticle;
		}
		
		/// <summary>
		/// Restores lost contents, uploads new particles, and reapplies settings and the clock. It
		/// then draws every slot from firstActiveParticle up to firstFreeParticle, so particles
		/// appear in the same frame they are uploaded.
		/// </summary>
		public void Draw(double deltaTime)
		{			
			if (vertexBuffer.IsContentLost)
				this.vertexBuffer.SetData<ParticleVertex>(particleVerts);
			//upload newly added particles before drawing
			if (firstNewParticle != firstFreeParticle)
			{
				AddNewParticlesToVertexBuffer();
			}
			
			this.SetVFXParameters();
			vertexParticleFX.Parameters["CurrentTime"].SetValue(currentTime);
			vertexParticleFX.Parameters["CamPosition"].SetValue(theRenderer.GetCameraPositionPixels());
			
			vertexParticleFX.Parameters["WindowWide"].SetValue(theRenderer.fWindowXSize);
			vertexParticleFX.Parameters["WindowTall"].SetValue(theRenderer.fWindowYSize);
			
			gDevice.BlendState = settings.BlendState;
			gDevice.DepthStencilState = DepthStencilState.DepthRead;
			gDevice.SetVertexBuffer(vertexBuffer);
			gDevice.Indices = (indexBuffer);
			
			foreach (EffectPass pass in vertexParticleFX.CurrentTechnique.Passes)
			{
				pass.Apply();
				// Equal indices mean nothing to draw; each particle starts at index slot * 6 and
				// is two triangles.
				if (firstActiveParticle < firstFreeParticle)
				{
					gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 4, (firstFreeParticle - firstActiveParticle) * 4, firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
				} else if (firstActiveParticle > firstFreeParticle)
				{
					// Wrapped range: firstActive 290, firstFree 5 and MaxParticles 300 draw 10
					// particles from index 1740, then 5 from index 0.
					gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 4, (settings.MaxParticles - firstActiveParticle) * 4, firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);
					if (firstFreeParticle > 0)
						gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFreeParticle * 4, 0, firstFreeParticle * 2);
				}
			}
			
			// Leaves the device in default depth and AlphaBlend state for later drawing.
			gDevice.DepthStencilState = DepthStencilState.Default;
			gDevice.BlendState = BlendState.AlphaBlend;
			// Frame stamp that RetireActiveParticles stores and FreeRetiredParticles compares
			// against.
			drawCounter++;
		}
		
		/// <summary>
		/// Walks the active region from its oldest end and stops at the first particle younger than
		/// MaxLifetime. Particles enter in clock order, and the clock resets only when nothing is
		/// active, so every later one is younger too. Only vertex 0 of each quad is read and
		/// restamped.
		/// </summary>
		private void RetireActiveParticles()
		{
			if (this.settings == null)
				return;
			
			float MaxAge = settings.MaxLifetime;
			float particleAge;
			
            while (firstActiveParticle != firstNewParticle)
            {
                // Is this particle old enough to retire?
                // We multiply the active particle index by four, because each
                // particle consists of a quad that is made up of four vertices.
                particleAge = currentTime - particleVerts[firstActiveParticle * 4].creationTime;

                if (particleAge < MaxAge)
                    break;

                // Remember the time at which we retired this particle.
                particleVerts[firstActiveParticle * 4].creationTime = drawCounter;

                // Move the particle from the active to the retired queue.
                firstActiveParticle++;

                // Wraps at the ring size.
                if (firstActiveParticle >= settings.MaxParticles)
                    firstActiveParticle = 0;
            }
        }
		
        /// <summary>
        /// Helper for checking when active particles have left the retirement queue.
        /// </summary>
        void FreeRetiredParticles()
        {
            // Here creationTime holds the drawCounter value stored at retirement, not a time in
            // seconds.
            while (firstRetiredParticle != firstActiveParticle)
            {
                // Has this particle been unused long enough that
                // the GPU is sure to be finished with it?
                // We multiply the retired particle index by four, because each
                // particle consists of a quad that is made up of four vertices.
                int age = drawCounter - (int)particleVerts[firstRetiredParticle * 4].creationTime;

                // The GPU is never supposed to get more than 2 frames behind the CPU.
                // We add 1 to that, just to be safe in case of buggy drivers that
                // might bend the rules and let the GPU get further behind.
                if (age < 3f)
                    break;

                // Move the particle from the retired to the free queue.
                firstRetiredParticle++;

                if (firstRetiredParticle >= settings.MaxParticles)
                    firstRetiredParticle = 0;
            }
        }
		
        /// <summary>
        /// Computers four random values that will be stored with each particle.
        /// These values are used by the vertex shader, to tranform each
        /// particle in a slightly different way using its unique random data.
        /// </summary>
        public virtual Color GenerateParticleRandomValues(Random random)
        {
            // Next(255) returns 0 to 254, so no channel reaches 255.
            return new Color((byte)random.Next(255),
                             (byte)random.Next(255),
                             (byte)random.Next(255),
                             (byte)random.Next(255));
        }
		
		
		/// <summary>
		/// Claims the slot at firstFreeParticle and writes it on the CPU side only, leaving the
		/// upload to Draw. It silently drops the particle when advancing would meet
		/// firstRetiredParticle.
		/// </summary>
		public void AddParticle(Vector2 position, Vector2 velocity)
		{
			//check to see that there are free partcile slots
            // If there are any free particles, claim one of them.
			Random random = theGame.rand;
			
			if (this.ignoreEmitterVelocity)
				velocity = Vector2.Zero;
			// The spawn position is scaled by 64 before scatter, so scatter and velocities are in
			// the scaled units.
			position *= 64;
			float difz = (settings.XOriginScatter.Y - settings.XOriginScatter.X);
			// The offset is uniform in [min, max): a bees scatter of (-1000, 1000) adds -1000 plus
			// up to 2000.
			position.X = position.X + (settings.XOriginScatter.X) + ((float)(random.NextDouble() * difz));
			
				difz = (settings.YOriginScatter.Y - settings.YOriginScatter.X);
			position.Y = position.Y + (settings.YOriginScatter.X) + ((float)(random.NextDouble() * difz));
				
			
			int nextFreeParticle = firstFreeParticle + 1;
			
			// Example: MaxParticles 300 and firstFree 299 give next 0; if firstRetired is also 0,
			// the ring is full.
			if (nextFreeParticle >= settings.MaxParticles)
				nextFreeParticle = 0;

            // If there are no free particles, we just have to give up.
            if (nextFreeParticle == firstRetiredParticle)
            	return;
			
			
			// Sensitivity scales only the emitter part; the random part below is added unscaled.
			velocity *= settings.EmitterVelocitySensitivity;
			
			
			float MinXVel = settings.MinHorizontalVelocity;
			float MaxXVel = settings.MaxHorizontalVelocity;
			float MinYVel = settings.MinVerticalVelocity;
			float MaxYVel = settings.MaxVerticalVelocity;
			
			
			// Lerp with a random t picks uniformly between the min and max velocity.
			velocity.X += MathHelper.Lerp(MinXVel, MaxXVel, (float)random.NextDouble());
			velocity.Y += MathHelper.Lerp(MinYVel, MaxYVel, (float)random.NextDouble());
			
			Color randomValues = GenerateParticleRandomValues(random);
			
			for(int i = 0; i < 4; i++)
			{
					// The creation time is the current clock, which RetireActiveParticles compares
					// against MaxLifetime.
					particleVerts[firstFreeParticle * 4 + i].pos = new Vector3(position, 0);
					particleVerts[firstFreeParticle * 4 + i].velocity = new Vector3(velocity, 0);
					particleVerts[firstFreeParticle * 4 + i].randomValues =(randomValues);
					particleVerts[firstFreeParticle * 4 + i].creationTime = currentTime;
			}
			// Move on to the next free particle, so the next time we are asked to add
            // a particle we won't overwrite the one we just created.
            firstFreeParticle = nextFreeParticle;
		}
		
        /// <summary>
        /// Advances the clock, then retires active particles before freeing retired ones. A
        /// particle retired in this call is stamped with the current drawCounter, so it still waits
        /// three draws before reuse.
        /// </summary>
        public void Update(float frameTime)
        {
            // If we let our timer go on increasing for ever, it would eventually
            // run out of floating point precision, at which point the particles
            // would render incorrectly. An easy way to prevent this is to notice
            // that the time value doesn't matter when no particles are being drawn,
            // so we can reset it back to zero any time the active queue is empty.

            currentTime += frameTime;

            RetireActiveParticles();
            // The clock resets when the active and new regions are empty, and the draw counter
            // resets when no retired particle still holds a stamp from it.
            FreeRetiredParticles();
			
			//bugfix
			if (firstActiveParticle == firstFreeParticle)
				currentTime = 0;
			
			//bugfix
			if (firstRetiredParticle == firstActiveParticle)
				drawCounter = 0;
        }
		
	}
	
	/// <summary>
	/// Settings must be filled before base.Initialize, which reads MaxParticles (300 here, so 1200
	/// vertices) to size the buffers.
	/// </summary>
	class vps_levelup_bees_fullscreen : dmVertexParticleSystem
	{
		
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			base.settings.TextureName = "textures/vfx_level_up_arrow";
			settings.MaxParticles = 300;
			settings.MaxLifetime = 2.5f;
			settings.DurationRandomness = 0.75f;
			
			settings.MinHorizontalVelocity = 0.0f;
			settings.MaxHorizontalVelocity = 0.0f;
			settings.MinVerticalVelocity = -300f;
			settings.MaxVerticalVelocity = 1200f;
			
			
			// Spawn X offset lies in [-1000, 1000) and Y in [-400, 800), added after the position
			// is scaled by 64.
			settings.XOriginScatter = new Vector2(-1000.0f, 1000.0f);
			settings.YOriginScatter = new Vector2(-400.0f, 800.0f);
			
			
			settings.Gravity = new Vector3(0, 1200, 0);
			
			settings.MinColor = new Color(255, 255, 255, 255);
			settings.MaxColor = new Color(255, 255, 255, 255);

			settings.MinRotateSpeed = 0.0f;
			settings.MaxRotateSpeed = 0.0f;

			settings.MinStartSize = 32 * 1;
			settings.MaxStartSize = 48 * 1;
			
			settings.MinEndSize = 48 * 1;
			settings.MaxEndSize = 128 * 1;
			
			settings.ParticlesPerSecond = 150;
			settings.BlendState = BlendState.NonPremultiplied;
			defaultLifespan = 4.0f;
			
			base.Initialize(_theGame, _theRenderer);
		}
	}
	
	/// <summary>
	/// Same texture as the fullscreen version on a small scale: a 64-unit scatter box, sizes from 4
	/// to 10, and 600 slots.
	/// </summary>
	public class vps_levelup_bird : dmVertexParticleSystem
	{
		
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			base.settings.TextureName = "textures/vfx_level_up_arrow";
			settings.MaxParticles = 600;
			settings.MaxLifetime = 2.5f;
			settings.DurationRandomness = 0.75f;
			
			settings.MinHorizontalVelocity = 0.0f;
			settings.MaxHorizontalVelocity = 0.0f;
			settings.MinVerticalVelocity = -3;
			settings.MaxVerticalVelocity = 16;
			
			
			settings.XOriginScatter = new Vector2(-32, 32);
			settings.YOriginScatter = new Vector2(-32, 32);
			
			
			settings.Gravity = new Vector3(0, (80), 0);
			
			// Alpha varies between 220 and 255 across the colour range.
			settings.MinColor = new Color(255, 255, 255, 220);
			settings.MaxColor = new Color(255, 255, 255, 255);

			settings.MinRotateSpeed = 0.0f;
			settings.MaxRotateSpeed = 0.0f;

			settings.MinStartSize = 4 * 1;
			settings.MaxStartSize = 6 * 1;
			
			settings.MinEndSize = 8 * 1;
			settings.MaxEndSize = 10 * 1;
			
			settings.ParticlesPerSecond = 40;
			settings.BlendState = BlendState.NonPremultiplied;
			defaultLifespan = 0.5f;
			
			base.Initialize(_theGame, _theRenderer);
		}
	}
	
	/// <summary>
	/// Feather effect with 2400 slots (9600 vertices), drawn alpha-blended.
	/// </summary>
	class vps_meteor_drop_feather : dmVertexParticleSystem
	{
		
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			base.settings.TextureName = "textures/vfx_feather";
			settings.MaxParticles = 2400;
			settings.MaxLifetime = 3.0f;
			settings.DurationRandomness = 1.0f;
			
			settings.MinHorizontalVelocity = -35.0f;
			settings.MaxHorizontalVelocity = 35.0f;
			settings.MinVerticalVelocity = 0.0f;
			settings.MaxVerticalVelocity = 120.0f;
			
			
			settings.XOriginScatter = new Vector2(-16, 16);
			settings.YOriginScatter = new Vector2(-16, 16);
			
			
			settings.Gravity = new Vector3(0, (-120), 0);
			
			// (int)(255*170.0f/255.0f) evaluates to 170, and the max alpha likewise to 220.
			settings.MinColor = new Color(255, 255, 255, (int)(255*170.0f/255.0f));
			settings.MaxColor = new Color(255, 255, 255, (int)(255*220.0f/255.0f));

			

			settings.MinStartSize = 6 * 1;
			settings.MaxStartSize = 8 * 1;
			
			settings.MinEndSize = 10 * 1;
			settings.MaxEndSize = 12 * 1;
			
			settings.ParticlesPerSecond = 240;
			
			// Rotation speed range of about plus or minus 2π, sent to the effect as RotateSpeed.
			settings.MinRotateSpeed = -6.28f;
			settings.MaxRotateSpeed = +6.28f;
			
			defaultLifespan = 3.0f;
			
			settings.BlendState = BlendState.AlphaBlend;
			
			base.Initialize(_theGame, _theRenderer);
		}
	}
	
	/// <summary>
	/// Additive star effect with no gravity, velocities within ±90 horizontally and ±40 vertically,
	/// and sizes growing from 1–6 to 14–16.
	/// </summary>
	class vps_meteor_drop_starlight : dmVertexParticleSystem
	{
		
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			base.settings.TextureName = "textures/vfx_star";
			settings.MaxParticles = 2400;
			settings.MaxLifetime = 2.0f;
			settings.DurationRandomness = 4.0f;
			
			settings.MinHorizontalVelocity = -90.0f;
			settings.MaxHorizontalVelocity = 90.0f;
			settings.MinVerticalVelocity = -40.0f;
			settings.MaxVerticalVelocity = 40.0f;
			
			
			settings.XOriginScatter = new Vector2(-24, 24);
			settings.YOriginScatter = new Vector2(-24, 24);
			
			
			settings.Gravity = new Vector3(0, (0), 0);
			
			// The min colour has a slight blue tint, and alpha ranges from 170 to 220.
			settings.MinColor = new Color(220,220,255, (int)(255*170.0f/255.0f));
			settings.MaxColor = new Color(255, 255, 255, (int)(255*220.0f/255.0f));

			
			settings.MinStartSize = 1 * 1;
			settings.MaxStartSize = 6 * 1;
			
			settings.MinEndSize = 14 * 1;
			settings.MaxEndSize = 16 * 1;
			
			settings.ParticlesPerSecond = 2400;
			
			settings.MinRotateSpeed = -360.0f;
			settings.MaxRotateSpeed = +360.0f;
			settings.BlendState = BlendState.Additive;
			defaultLifespan = 2.0f;
			

			
			base.Initialize(_theGame, _theRenderer);
		}
	}
	
	/// <summary>
	/// Green additive smoke; its rotation speeds stay at the settings default of 0.
	/// </summary>
	class vps_meteor_drop_poison : dmVertexParticleSystem
	{
		
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			base.settings.TextureName = "textures/vfx_smoke";
			settings.MaxParticles = 2400;
			settings.MaxLifetime = 2.0f;
			settings.DurationRandomness = 1.0f;
			
			settings.MinHorizontalVelocity = -15.0f;
			settings.MaxHorizontalVelocity = 15.0f;
			settings.MinVerticalVelocity = 0.0f;
			settings.MaxVerticalVelocity = 20.0f;
			
			
			settings.XOriginScatter = new Vector2(-16, 16);
			settings.YOriginScatter = new Vector2(-16, 16);
			
			
			settings.Gravity = new Vector3(0, (0), 0);
			
			settings.MinColor = new Color(0, 164, 0,((int)(255*170.0f/255.0f)));
			settings.MaxColor = new Color(32, 255, 32, (int)(255*220.0f/255.0f));
			
			settings.MinStartSize = 12 * 1;
			settings.MaxStartSize = 14 * 1;
			
			settings.MinEndSize = 24 * 1;
			settings.MaxEndSize = 28 * 1;
			
			settings.ParticlesPerSecond = 2400;
			
			settings.BlendState = BlendState.Additive;
			defaultLifespan = 3.0f;
			

			
			base.Initialize(_theGame, _theRenderer);
		}
	}
	
	/// <summary>
	/// Snowflake effect whose MinColor and MaxColor differ only in alpha, 170 versus 220.
	/// </summary>
	class vps_meteor_drop_ice : dmVertexParticleSystem
	{
		
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			base.settings.TextureName = "textures/vfx_snowflake";
			settings.MaxParticles = 2400;
			settings.MaxLifetime = 4.0f;
			settings.DurationRandomness = 1.0f;
			
			settings.MinHorizontalVelocity = -30.0f;
			settings.MaxHorizontalVelocity = 30.0f;
			settings.MinVerticalVelocity = -20.0f;
			settings.MaxVerticalVelocity = 20.0f;
			
			
			settings.XOriginScatter = new Vector2(-24, 24);
			settings.YOriginScatter = new Vector2(-24, 24);
			
			
			settings.Gravity = new Vector3(0, (0), 0);
			
			settings.MinColor = new Color(220,220,255, (int)(255*170.0f/255.0f));
			settings.MaxColor = new Color(220, 220, 255, (int)(255*220.0f/255.0f));
			
			settings.MinStartSize = 5 * 1;
			settings.MaxStartSize = 8 * 1;
			
			settings.MinEndSize = 10 * 1;
			settings.MaxEndSize = 15 * 1;
			
			settings.ParticlesPerSecond = 2400;
			
			settings.BlendState = BlendState.Additive;
			defaultLifespan = 4.0f;
			

			
			// Must stay last, for the same buffer-sizing reason as in the other subclasses.
			base.Initialize(_theGame, _theRenderer);
		}
	}
}
