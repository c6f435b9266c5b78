// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics.SpriteBatch): see README.md
// Draws with System.Drawing into the device's current surface (the render target that is set, else the back
// buffer), at End, in the order the sort mode asks for (Immediate: at once). A blank texture is drawn as the
// one-pixel outline of its destination in the tint colour, so text drawn over it can be read; a texture with
// pixels (SetData, a render target) is copied, stretched by nearest pixel. Text is written with SpriteFont's
// placeholder glyphs in the tint colour. Rotation, origin and flips place the sprite as in XNA; the sampler,
// depth, rasterizer states and the effect change nothing. Opaque replaces the target's pixels, every other blend
// state draws over them (Additive too).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Microsoft.Xna.Framework.Graphics
{
	public class SpriteBatch
	{
		private const int MaxCachedPens = 1024;

		private struct Item
		{
			public Texture2D Texture;
			public SpriteFont Font;
			public string Text;
			// The point the origin lands on, the size drawn, and the origin in drawn pixels.
			public float X;
			public float Y;
			public float Width;
			public float Height;
			public float OriginX;
			public float OriginY;
			public Rectangle Source;
			public Color Color;
			public float Rotation;
			public SpriteEffects Effects;
			public float Depth;
			public int Order;
		}

		private readonly GraphicsDevice graphicsDevice;
		private readonly List<Item> items = new List<Item>();
		private readonly Dictionary<int, Pen> pens = new Dictionary<int, Pen>();
		private readonly PointF[] corners = new PointF[4];
		private readonly PointF[] imageCorners = new PointF[3];
		private bool begun;
		private SpriteSortMode sortMode;
		private BlendState blendState;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}

		public void Begin()
		{
			Begin(SpriteSortMode.Deferred, null, null, null, null, null);
		}

		public void Begin(SpriteSortMode sortMode, BlendState blendState)
		{
			Begin(sortMode, blendState, null, null, null, null);
		}

		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState)
		{
			Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, null);
		}

		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect)
		{
			if (begun)
				throw new InvalidOperationException("End must be called before Begin can be called again.");
			begun = true;
			this.sortMode = sortMode;
			this.blendState = blendState ?? BlendState.AlphaBlend;
		}

		public void End()
		{
			if (!begun)
				throw new InvalidOperationException("Begin must be called before End can be called.");
			begun = false;
			if (items.Count == 0)
				return;
			if (sortMode == SpriteSortMode.BackToFront)
				items.Sort(BackToFront);
			else if (sortMode == SpriteSortMode.FrontToBack)
				items.Sort(FrontToBack);
			System.Drawing.Graphics target = PrepareTarget();
			for (int i = 0; i < items.Count; i++)
				Render(target, items[i]);
			items.Clear();
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
			Draw(texture, destinationRectangle, null, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			Draw(texture, destinationRectangle, sourceRectangle, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
		}

		// The origin is in source pixels and lands on the rectangle's top-left corner.
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
		{
			CheckDraw(texture);
			Item item = new Item();
			item.Texture = texture;
			item.Source = sourceRectangle.HasValue ? sourceRectangle.Value : texture.Bounds;
			item.X = destinationRectangle.X;
			item.Y = destinationRectangle.Y;
			item.Width = destinationRectangle.Width;
			item.Height = destinationRectangle.Height;
			if (origin.X != 0f || origin.Y != 0f)
			{
				item.OriginX = item.Source.Width == 0 ? 0f : origin.X * item.Width / item.Source.Width;
				item.OriginY = item.Source.Height == 0 ? 0f : origin.Y * item.Height / item.Source.Height;
			}
			item.Color = color;
			item.Rotation = rotation;
			item.Effects = effects;
			item.Depth = layerDepth;
			Add(item);
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			CheckDraw(texture);
			Item item = new Item();
			item.Texture = texture;
			item.Source = sourceRectangle.HasValue ? sourceRectangle.Value : texture.Bounds;
			item.X = position.X;
			item.Y = position.Y;
			item.Width = Math.Abs(item.Source.Width) * scale;
			item.Height = Math.Abs(item.Source.Height) * scale;
			item.OriginX = origin.X * scale;
			item.OriginY = origin.Y * scale;
			item.Color = color;
			item.Rotation = rotation;
			item.Effects = effects;
			item.Depth = layerDepth;
			Add(item);
		}

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
		{
			DrawString(spriteFont, text, position, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
		}

		// The text is written upright at its size; origin, rotation, scale and effects do not change it.
		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			if (spriteFont == null)
				throw new ArgumentNullException("spriteFont");
			if (text == null)
				throw new ArgumentNullException("text");
			if (!begun)
				throw new InvalidOperationException("Begin must be called before DrawString.");
			Item item = new Item();
			item.Font = spriteFont;
			item.Text = text;
			item.X = position.X;
			item.Y = position.Y;
			item.Color = color;
			item.Depth = layerDepth;
			Add(item);
		}

		private void CheckDraw(Texture2D texture)
		{
			if (texture == null)
				throw new ArgumentNullException("texture");
			if (!begun)
				throw new InvalidOperationException("Begin must be called before Draw.");
		}

		private void Add(Item item)
		{
			if (sortMode == SpriteSortMode.Immediate)
			{
				Render(PrepareTarget(), item);
				return;
			}
			item.Order = items.Count;
			items.Add(item);
		}

		// Equal depths keep the order they were drawn in.
		private static int BackToFront(Item a, Item b)
		{
			int byDepth = b.Depth.CompareTo(a.Depth);
			return byDepth != 0 ? byDepth : a.Order.CompareTo(b.Order);
		}

		private static int FrontToBack(Item a, Item b)
		{
			int byDepth = a.Depth.CompareTo(b.Depth);
			return byDepth != 0 ? byDepth : a.Order.CompareTo(b.Order);
		}

		private System.Drawing.Graphics PrepareTarget()
		{
			System.Drawing.Graphics target = graphicsDevice.CurrentSurface.Graphics;
			target.CompositingMode = blendState.Kind == BlendKind.Opaque ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
			return target;
		}

		private void Render(System.Drawing.Graphics target, Item item)
		{
			bool straight = blendState.Kind == BlendKind.NonPremultiplied;
			System.Drawing.Color color = straight ? GdiColor.FromStraight(item.Color) : GdiColor.FromPremultiplied(item.Color);
			if (color.A == 0 && blendState.Kind != BlendKind.Opaque)
				return;

			if (item.Font != null)
			{
				item.Font.Draw(target, item.Text, item.X, item.Y, color);
				return;
			}

			Bitmap image = item.Texture.GetImage();
			if (image == null)
			{
				Outline(target, item, color);
				return;
			}

			// A negative source size flips the picture, as it does in XNA.
			Rectangle source = item.Source;
			SpriteEffects effects = item.Effects;
			if (source.Width < 0)
			{
				source.X += source.Width;
				source.Width = -source.Width;
				effects ^= SpriteEffects.FlipHorizontally;
			}
			if (source.Height < 0)
			{
				source.Y += source.Height;
				source.Height = -source.Height;
				effects ^= SpriteEffects.FlipVertically;
			}
			if (source.Width == 0 || source.Height == 0)
				return;

			ImageAttributes tint = null;
			if (item.Color != Color.White)
			{
				tint = new ImageAttributes();
				tint.SetColorMatrix(new ColorMatrix(new float[][]
				{
					new float[] { color.R / 255f, 0f, 0f, 0f, 0f },
					new float[] { 0f, color.G / 255f, 0f, 0f, 0f },
					new float[] { 0f, 0f, color.B / 255f, 0f, 0f },
					new float[] { 0f, 0f, 0f, color.A / 255f, 0f },
					new float[] { 0f, 0f, 0f, 0f, 1f }
				}));
			}
			try
			{
				if (item.Rotation == 0f && effects == SpriteEffects.None)
				{
					System.Drawing.Rectangle destination = new System.Drawing.Rectangle(
						(int)Math.Round(item.X - item.OriginX), (int)Math.Round(item.Y - item.OriginY),
						(int)Math.Round(item.Width), (int)Math.Round(item.Height));
					target.DrawImage(image, destination, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, tint);
					return;
				}
				PlaceCorners(item);
				// Upper-left, upper-right and lower-left of the picture; a flip swaps them.
				int upperLeft = 0, upperRight = 1, lowerLeft = 2;
				if ((effects & SpriteEffects.FlipHorizontally) != 0)
				{
					upperLeft ^= 1;
					upperRight ^= 1;
					lowerLeft ^= 1;
				}
				if ((effects & SpriteEffects.FlipVertically) != 0)
				{
					upperLeft ^= 2;
					upperRight ^= 2;
					lowerLeft ^= 2;
				}
				imageCorners[0] = corners[upperLeft];
				imageCorners[1] = corners[upperRight];
				imageCorners[2] = corners[lowerLeft];
				target.DrawImage(image, imageCorners, new RectangleF(source.X, source.Y, source.Width, source.Height), GraphicsUnit.Pixel, tint);
			}
			finally
			{
				if (tint != null)
					tint.Dispose();
			}
		}

		// A pen of width 1 draws on the right and bottom edges too, so the outline keeps inside the destination.
		private void Outline(System.Drawing.Graphics target, Item item, System.Drawing.Color color)
		{
			Pen pen = Pen(color);
			if (item.Rotation == 0f)
			{
				target.DrawRectangle(pen, item.X - item.OriginX, item.Y - item.OriginY, item.Width - 1f, item.Height - 1f);
				return;
			}
			PlaceCorners(item);
			// Around the rectangle: top-left, top-right, bottom-right, bottom-left.
			PointF bottomRight = corners[3];
			corners[3] = corners[2];
			corners[2] = bottomRight;
			target.DrawPolygon(pen, corners);
		}

		// corners: top-left, top-right, bottom-left, bottom-right, turned about the origin.
		private void PlaceCorners(Item item)
		{
			float cos = (float)Math.Cos(item.Rotation);
			float sin = (float)Math.Sin(item.Rotation);
			float left = -item.OriginX;
			float top = -item.OriginY;
			float right = left + item.Width;
			float bottom = top + item.Height;
			corners[0] = Turn(item, left, top, cos, sin);
			corners[1] = Turn(item, right, top, cos, sin);
			corners[2] = Turn(item, left, bottom, cos, sin);
			corners[3] = Turn(item, right, bottom, cos, sin);
		}

		private static PointF Turn(Item item, float x, float y, float cos, float sin)
		{
			return new PointF(item.X + x * cos - y * sin, item.Y + x * sin + y * cos);
		}

		private Pen Pen(System.Drawing.Color color)
		{
			int key = color.ToArgb();
			Pen pen;
			if (!pens.TryGetValue(key, out pen))
			{
				if (pens.Count >= MaxCachedPens)
				{
					foreach (Pen old in pens.Values)
						old.Dispose();
					pens.Clear();
				}
				pen = new Pen(color);
				pens[key] = pen;
			}
			return pen;
		}
	}
}
