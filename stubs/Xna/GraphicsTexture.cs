// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics: Texture, Texture2D, RenderTarget2D): see README.md
// A Texture2D is blank (every pixel white) until SetData gives it real pixels; SpriteBatch draws a blank
// texture as the outline of its rectangle in the tint colour and copies the pixels of one that has them. A
// RenderTarget2D is a System.Drawing bitmap that SpriteBatch and GraphicsDevice.Clear draw into while it is set.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public abstract class Texture : IDisposable
	{
		private readonly GraphicsDevice graphicsDevice;
		private bool isDisposed;

		internal Texture(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return graphicsDevice; }
		}

		public bool IsDisposed
		{
			get { return isDisposed; }
		}

		public void Dispose()
		{
			if (isDisposed)
				return;
			isDisposed = true;
			ReleaseImage();
		}

		internal virtual void ReleaseImage()
		{
		}
	}

	public class Texture2D : Texture
	{
		private readonly int width;
		private readonly int height;
		// null while the texture is blank.
		private Color[] pixels;
		private Bitmap image;
		private bool imageStale;

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
			: this(graphicsDevice, width, height, false, SurfaceFormat.Color)
		{
		}

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
			: base(graphicsDevice)
		{
			if (width <= 0)
				throw new ArgumentOutOfRangeException("width");
			if (height <= 0)
				throw new ArgumentOutOfRangeException("height");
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

		public Rectangle Bounds
		{
			get { return new Rectangle(0, 0, width, height); }
		}

		// A picture file gives a blank texture of the picture's size: the stand-in shows no art.
		public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
		{
			using (Image picture = Image.FromStream(stream))
			{
				return new Texture2D(graphicsDevice, picture.Width, picture.Height);
			}
		}

		public void SetData<T>(T[] data) where T : struct
		{
			Color[] colors = (object)data as Color[];
			if (colors == null)
				throw new NotSupportedException("Texture2D.SetData takes Color[] only.");
			if (colors.Length != width * height)
				throw new ArgumentException("The array must hold Width * Height elements.", "data");
			if (pixels == null)
				pixels = new Color[width * height];
			Array.Copy(colors, pixels, pixels.Length);
			imageStale = true;
		}

		public void GetData<T>(T[] data) where T : struct
		{
			GetData(0, null, data, 0, data.Length);
		}

		// Pixels outside the texture read as blank (white), as every pixel of a blank texture does.
		public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
		{
			Color[] colors = (object)data as Color[];
			if (colors == null)
				throw new NotSupportedException("Texture2D.GetData takes Color[] only.");
			Rectangle area = rect.HasValue ? rect.Value : Bounds;
			if (area.Width <= 0 || area.Height <= 0 || elementCount != area.Width * area.Height)
				throw new ArgumentException("elementCount must match the rectangle's size.", "elementCount");
			Color[] source = ReadPixels();
			for (int i = 0; i < elementCount; i++)
			{
				int x = area.X + i % area.Width;
				int y = area.Y + i / area.Width;
				if (source != null && x >= 0 && y >= 0 && x < width && y < height)
					colors[startIndex + i] = source[x + y * width];
				else
					colors[startIndex + i] = Color.White;
			}
		}

		// null means blank.
		internal virtual Color[] ReadPixels()
		{
			return pixels;
		}

		// The picture SpriteBatch copies, or null for a blank texture (SpriteBatch fills it with the tint).
		internal virtual Bitmap GetImage()
		{
			if (pixels == null)
				return null;
			if (image == null)
			{
				image = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
				imageStale = true;
			}
			if (imageStale)
			{
				// XNA colours are premultiplied, as the PArgb layout wants; only R and B swap places.
				int[] argb = new int[pixels.Length];
				for (int i = 0; i < pixels.Length; i++)
				{
					Color c = pixels[i];
					argb[i] = (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
				}
				BitmapData locked = image.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
				try
				{
					for (int y = 0; y < height; y++)
						Marshal.Copy(argb, y * width, locked.Scan0 + y * locked.Stride, width);
				}
				finally
				{
					image.UnlockBits(locked);
				}
				imageStale = false;
			}
			return image;
		}

		internal override void ReleaseImage()
		{
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
		}
	}

	public class RenderTarget2D : Texture2D
	{
		private readonly Surface surface;

		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height)
			: base(graphicsDevice, width, height)
		{
			surface = new Surface(width, height);
		}

		internal Surface Surface
		{
			get { return surface; }
		}

		internal override Color[] ReadPixels()
		{
			int width = Width;
			int height = Height;
			int[] argb = new int[width * height];
			BitmapData locked = surface.Bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
			try
			{
				for (int y = 0; y < height; y++)
					Marshal.Copy(locked.Scan0 + y * locked.Stride, argb, y * width, width);
			}
			finally
			{
				surface.Bitmap.UnlockBits(locked);
			}
			Color[] colors = new Color[argb.Length];
			for (int i = 0; i < argb.Length; i++)
			{
				uint v = (uint)argb[i];
				colors[i] = new Color((int)((v >> 16) & 0xffu), (int)((v >> 8) & 0xffu), (int)(v & 0xffu), (int)(v >> 24));
			}
			return colors;
		}

		internal override Bitmap GetImage()
		{
			return surface.Bitmap;
		}

		internal override void ReleaseImage()
		{
			surface.Dispose();
		}
	}

	// A picture that is drawn into: the back buffer or a render target.
	internal sealed class Surface : IDisposable
	{
		private readonly Bitmap bitmap;
		private System.Drawing.Graphics graphics;

		internal Surface(int width, int height)
		{
			bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
		}

		internal Bitmap Bitmap
		{
			get { return bitmap; }
		}

		internal System.Drawing.Graphics Graphics
		{
			get
			{
				if (graphics == null)
				{
					graphics = System.Drawing.Graphics.FromImage(bitmap);
					// Cheap settings: nearest pixel when stretching, no smoothing.
					graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
					graphics.PixelOffsetMode = PixelOffsetMode.Half;
					graphics.SmoothingMode = SmoothingMode.None;
					graphics.CompositingQuality = CompositingQuality.HighSpeed;
				}
				return graphics;
			}
		}

		public void Dispose()
		{
			if (graphics != null)
			{
				graphics.Dispose();
				graphics = null;
			}
			bitmap.Dispose();
		}
	}
}
