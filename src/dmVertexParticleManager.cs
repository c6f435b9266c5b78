/*
 * Renders a fixed test batch of GPU-animated particles. Initialize builds the quad vertex array
 * and a static index buffer. MakeFakeoParticleTest then loads the particle effect and fills every
 * test quad with a start position and velocity near a location scaled by 64. Draw advances a clock
 * and passes it to the effect along with the camera and projection. Calls must come in that order,
 * and Draw does nothing until the test setup sets bInitAndReady. Vertex data is uploaded once, and
 * again only when the device reports the buffer's contents lost.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DungeonMans
{
	public class dmVertexParticleManager
	{
		/// <summary>
		/// Sizes every buffer at 4 vertices and 6 indices per particle, so 512 gives 2048 vertices
		/// and 3072 ushort indices.
		/// </summary>
		int maxParticles = 512;
		//Single set of Particle Data
		ParticleVertex[] particleVerts;
		DynamicVertexBuffer vertexBuffer;	//will be 4x maxParticles
		IndexBuffer indexBuffer;			//will be 6x maxParticles
		
		dmGame theGame;
		wg2DRenderer theRenderer;
		GraphicsDevice gDevice;
		Effect fancyVertexParticleEffect;
		float currentTime;
		/// <summary>
		/// Number of quads filled by the test and drawn each frame; it must not exceed maxParticles
		/// or the fill loop runs past the vertex array.
		/// </summary>
		int iNumFakeParticlesCreated = 512;	//test hack
		
		/// <summary>
		/// Stays false until MakeFakeoParticleTest has loaded the effect, so Draw cannot touch a
		/// null effect.
		/// </summary>
		bool bInitAndReady;
		
		public dmVertexParticleManager()
		{
			this.bInitAndReady = false;
			
		}
		
		public void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			// Corner is the only field that differs among a particle's four vertices; the other
			// fields are written identically for the whole quad.
			particleVerts = new ParticleVertex[maxParticles * 4];	//4 corners per particle
			for (int k = 0; k < maxParticles; k++)
			{
				particleVerts[k * 4 + 0].Corner = new Short2(-1, -1);
				particleVerts[k * 4 + 1].Corner = new Short2(1, -1);
				particleVerts[k * 4 + 2].Corner = new Short2(1, 1);
				particleVerts[k * 4 + 3].Corner = new Short2(-1, 1);
			}
			
			theGame = _theGame;
			theRenderer = _theRenderer;
			gDevice = (theGame.GraphicsDevice);
			
			this.vertexBuffer = new DynamicVertexBuffer(gDevice, ParticleVertex.VertexDeclaration, maxParticles * 4, BufferUsage.WriteOnly);
			
			
			ushort[] indices = new ushort[maxParticles * 6];

        // Two triangles per quad share the 0-2 diagonal: particle 1 uses vertices 4..7 with
        // indices 4,5,6 and 4,6,7.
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
		/// Must follow Initialize, since it writes into particleVerts and vertexBuffer.
		/// </summary>
		public void MakeFakeoParticleTest(Texture2D tex)
		{
			fancyVertexParticleEffect = theGame.Content.Load<Effect>("FX\\vertexparticle");
			
			Vector2 orig = (Vector2)theGame.dungeonMans.Location;
			orig *= 64;
			
			for(int k = 0; k < iNumFakeParticlesCreated; k++)
			{
				// Positions fall within 50 units either side of orig on X and Y, X velocity lies
				// in (-20, 20] and Y velocity in [20, 60).
				Vector3 pos = new Vector3(orig.X + (float)(theGame.rand.NextDouble() * 100) - 50.0f, orig.Y + (float)(theGame.rand.NextDouble() * 100) - 50.0f, 0.5f);
				Vector3 vel = new Vector3(20 - (float)(theGame.rand.NextDouble() * 40), 20 + (float)(theGame.rand.NextDouble() * 40), 0.0f);
				
				for(int i = k * 4; i < (k + 1) * 4; i++)
				{
						// A creation time of 0 matches the clock's starting value, so every test
						// particle's age counts from the first Draw.
						particleVerts[i].creationTime = 0.0f;
						particleVerts[i].pos = pos;
						particleVerts[i].velocity = vel;
						particleVerts[i].randomValues = new Color(1, 1, 1, 1);
				}
				
			}
			int datasize = ParticleVertex.SizeInBytes;
			// Uploads only the filled quads (count * 4 vertices), starting at the buffer's first
			// byte.
			this.vertexBuffer.SetData<ParticleVertex>(0, particleVerts, 0, iNumFakeParticlesCreated * 4, datasize, SetDataOptions.NoOverwrite);
			fancyVertexParticleEffect.Parameters["Texture"].SetValue(tex);
			
			bInitAndReady = true;
		}
		
		public void Draw(float deltaTime)
		{
			if (!bInitAndReady)
				return;
			
			currentTime += deltaTime;
			
			// A dynamic buffer can lose its contents when the device is lost, so the whole
			// CPU-side array is sent again.
			if (vertexBuffer.IsContentLost)
				this.vertexBuffer.SetData<ParticleVertex>(particleVerts);
			fancyVertexParticleEffect.Parameters["CurrentTime"].SetValue(currentTime);
			fancyVertexParticleEffect.Parameters["CamPosition"].SetValue(theRenderer.GetCameraPositionPixels());
			
			gDevice.BlendState = BlendState.AlphaBlend;
			gDevice.DepthStencilState = DepthStencilState.DepthRead;
			gDevice.SetVertexBuffer(vertexBuffer);
			gDevice.Indices = (indexBuffer);
			
			// Top is 0 and bottom is the window height, so Y grows downward in pixel units.
			Matrix proj = Matrix.CreateOrthographicOffCenter(0, theRenderer.fWindowXSize, theRenderer.fWindowYSize, 0, 0.1f, 1000);
			
			// In XNA's row-vector convention off * proj applies this half-pixel shift before the
			// projection.
			Matrix off = (Matrix.CreateTranslation(-0.5f, -0.5f, 0)); // pixel format offset
			
			fancyVertexParticleEffect.Parameters["View"].SetValue(Matrix.Identity);
			fancyVertexParticleEffect.Parameters["Projection"].SetValue(off * proj);
			fancyVertexParticleEffect.Parameters["World"].SetValue(Matrix.Identity);
			fancyVertexParticleEffect.Parameters["WindoWide"].SetValue(theRenderer.fWindowXSize);
			fancyVertexParticleEffect.Parameters["WindowTall"].SetValue(theRenderer.fWindowYSize);
			foreach (EffectPass pass in fancyVertexParticleEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				
				// Draws two triangles per filled quad, starting from vertex 0.
				gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, iNumFakeParticlesCreated * 4, 0, iNumFakeParticlesCreated * 2);	//TEST
				                              
			}
			
			// Puts the depth state back for later drawing; the blend state is left as AlphaBlend.
			gDevice.DepthStencilState = DepthStencilState.Default;
			
		}
	}
}
