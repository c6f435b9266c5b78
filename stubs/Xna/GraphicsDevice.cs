// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics.GraphicsDevice): see README.md
// The back buffer is a System.Drawing bitmap that Game shows on its form after each Draw. Clear and SpriteBatch
// draw into the render target that is set, else into the back buffer. States, buffers and primitives are
// kept or accepted and draw nothing.
using System;
using System.Drawing;

namespace Microsoft.Xna.Framework.Graphics
{
	public class GraphicsDevice
	{
		private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
		private readonly TextureCollection textures = new TextureCollection();
		private Surface backBuffer;
		private int backBufferWidth;
		private int backBufferHeight;
		private RenderTarget2D renderTarget;
		private VertexBuffer vertexBuffer;

		internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
		{
			ResizeBackBuffer(backBufferWidth, backBufferHeight);
			BlendState = BlendState.AlphaBlend;
			DepthStencilState = DepthStencilState.Default;
			RasterizerState = RasterizerState.Initial;
		}

		// The whole render target or back buffer, as XNA sets it on SetRenderTarget.
		public Viewport Viewport
		{
			get
			{
				if (renderTarget != null)
					return new Viewport(renderTarget.Width, renderTarget.Height);
				return new Viewport(backBufferWidth, backBufferHeight);
			}
		}

		public SamplerStateCollection SamplerStates
		{
			get { return samplerStates; }
		}

		public TextureCollection Textures
		{
			get { return textures; }
		}

		public BlendState BlendState { get; set; }

		public DepthStencilState DepthStencilState { get; set; }

		public RasterizerState RasterizerState { get; set; }

		public IndexBuffer Indices { get; set; }

		public void SetVertexBuffer(VertexBuffer vertexBuffer)
		{
			this.vertexBuffer = vertexBuffer;
		}

		// null sets the back buffer again.
		public void SetRenderTarget(RenderTarget2D renderTarget)
		{
			this.renderTarget = renderTarget;
		}

		public void Clear(Color color)
		{
			CurrentSurface.Graphics.Clear(GdiColor.FromPremultiplied(color));
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
		{
		}

		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
		{
		}

		internal Surface CurrentSurface
		{
			get { return renderTarget != null ? renderTarget.Surface : backBuffer; }
		}

		internal Surface BackBuffer
		{
			get { return backBuffer; }
		}

		internal int BackBufferWidth
		{
			get { return backBufferWidth; }
		}

		internal int BackBufferHeight
		{
			get { return backBufferHeight; }
		}

		// A new back buffer starts black, as after a device reset.
		internal void ResizeBackBuffer(int width, int height)
		{
			width = Math.Max(1, width);
			height = Math.Max(1, height);
			if (backBuffer != null && width == backBufferWidth && height == backBufferHeight)
				return;
			Surface old = backBuffer;
			backBuffer = new Surface(width, height);
			backBuffer.Graphics.Clear(System.Drawing.Color.Black);
			backBufferWidth = width;
			backBufferHeight = height;
			if (old != null)
				old.Dispose();
		}
	}

	// XNA colours are premultiplied; System.Drawing's are straight alpha.
	internal static class GdiColor
	{
		internal static System.Drawing.Color FromPremultiplied(Color color)
		{
			int a = color.A;
			if (a == 0)
				return System.Drawing.Color.Transparent;
			if (a == 255)
				return System.Drawing.Color.FromArgb(255, color.R, color.G, color.B);
			return System.Drawing.Color.FromArgb(a, Math.Min(255, color.R * 255 / a), Math.Min(255, color.G * 255 / a), Math.Min(255, color.B * 255 / a));
		}

		internal static System.Drawing.Color FromStraight(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
