// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics: render states, enums, Viewport, GraphicsAdapter): see README.md
// The states are named markers. SpriteBatch reads only how a BlendState blends (Opaque replaces the target's
// pixels, NonPremultiplied takes colours as straight alpha, the others as premultiplied); the rest draws nothing.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteSortMode
	{
		Deferred = 0,
		Immediate = 1,
		BackToFront = 3,
		FrontToBack = 4
	}

	[Flags]
	public enum SpriteEffects
	{
		None = 0,
		FlipHorizontally = 1,
		FlipVertically = 2
	}

	public enum SurfaceFormat
	{
		Color = 0
	}

	public enum PrimitiveType
	{
		TriangleList = 0,
		TriangleStrip = 1
	}

	public enum BufferUsage
	{
		WriteOnly = 1
	}

	public enum SetDataOptions
	{
		NoOverwrite = 2
	}

	internal enum BlendKind
	{
		AlphaBlend,
		Additive,
		NonPremultiplied,
		Opaque
	}

	public class BlendState
	{
		internal readonly BlendKind Kind;

		private BlendState(BlendKind kind)
		{
			Kind = kind;
		}

		public static readonly BlendState AlphaBlend = new BlendState(BlendKind.AlphaBlend);
		public static readonly BlendState Additive = new BlendState(BlendKind.Additive);
		public static readonly BlendState NonPremultiplied = new BlendState(BlendKind.NonPremultiplied);
		public static readonly BlendState Opaque = new BlendState(BlendKind.Opaque);
	}

	public class SamplerState
	{
		private SamplerState()
		{
		}

		public static readonly SamplerState LinearClamp = new SamplerState();
		public static readonly SamplerState LinearWrap = new SamplerState();
		public static readonly SamplerState PointClamp = new SamplerState();
		public static readonly SamplerState AnisotropicClamp = new SamplerState();
	}

	public class RasterizerState
	{
		private RasterizerState()
		{
		}

		public static readonly RasterizerState CullNone = new RasterizerState();
		// The device's starting state (XNA's CullCounterClockwise); not named by the game.
		internal static readonly RasterizerState Initial = new RasterizerState();
	}

	public class DepthStencilState
	{
		private DepthStencilState()
		{
		}

		public static readonly DepthStencilState Default = new DepthStencilState();
		public static readonly DepthStencilState DepthRead = new DepthStencilState();
	}

	// GraphicsDevice.SamplerStates: 16 slots, all LinearWrap at start as in XNA.
	public sealed class SamplerStateCollection
	{
		private readonly SamplerState[] states = new SamplerState[16];

		internal SamplerStateCollection()
		{
			for (int i = 0; i < states.Length; i++)
				states[i] = SamplerState.LinearWrap;
		}

		public SamplerState this[int index]
		{
			get { return states[index]; }
			set { states[index] = value; }
		}
	}

	// GraphicsDevice.Textures: 16 slots.
	public sealed class TextureCollection
	{
		private readonly Texture[] textures = new Texture[16];

		internal TextureCollection()
		{
		}

		public Texture this[int index]
		{
			get { return textures[index]; }
			set { textures[index] = value; }
		}
	}

	public struct Viewport
	{
		private int width;
		private int height;

		internal Viewport(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public int Width
		{
			get { return width; }
		}

		public int Height
		{
			get { return height; }
		}
	}

	// The display mode is the size of the primary screen (the Xvfb screen under test).
	public sealed class DisplayMode
	{
		internal DisplayMode()
		{
		}

		public int Width
		{
			get { return Screen.PrimaryScreen.Bounds.Width; }
		}

		public int Height
		{
			get { return Screen.PrimaryScreen.Bounds.Height; }
		}
	}

	public sealed class GraphicsAdapter
	{
		private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
		private readonly DisplayMode currentDisplayMode = new DisplayMode();

		private GraphicsAdapter()
		{
		}

		public static GraphicsAdapter DefaultAdapter
		{
			get { return defaultAdapter; }
		}

		public DisplayMode CurrentDisplayMode
		{
			get { return currentDisplayMode; }
		}
	}
}
