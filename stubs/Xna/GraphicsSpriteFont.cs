// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics.SpriteFont): see README.md
// A placeholder font: the system's sans-serif face, its pixel size the number in the asset name ("nyala18" is
// 18 px, a name without a number 18 px). Each character takes a cell as big as its glyph plus 5 px on every
// side (as glyphs with a baked-in outline or shadow margin do), and a line is one cell high (LineSpacing);
// MeasureString adds up the cells and SpriteBatch.DrawString draws each glyph in its cell, so measuring and
// drawing agree.
// The characters are printable ASCII and Latin-1 (32-126, 160-255); any other character is drawn and measured
// as DefaultCharacter, or throws ArgumentException while it is null, as in XNA.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class SpriteFont
	{
		private const int CellMargin = 5;
		private const int MaxCachedGlyphs = 4096;

		private static readonly ReadOnlyCollection<char> characters = MakeCharacters();
		private static readonly System.Drawing.Graphics measurer = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));
		private static readonly StringFormat format = MakeFormat();

		private readonly Font font;
		private readonly int lineSpacing;
		private readonly Dictionary<char, int> cellWidths = new Dictionary<char, int>();
		// Drawn glyphs, by character and colour.
		private readonly Dictionary<long, Bitmap> glyphs = new Dictionary<long, Bitmap>();

		// Made by ContentManager.Load<SpriteFont>(name).
		internal SpriteFont(string name)
		{
			int size = 18;
			Match digits = Regex.Match(name, "[0-9]+");
			if (digits.Success)
				size = Math.Max(6, int.Parse(digits.Value));
			font = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel);
			lineSpacing = (int)Math.Ceiling(font.GetHeight()) + 2 * CellMargin;
		}

		public ReadOnlyCollection<char> Characters
		{
			get { return characters; }
		}

		public char? DefaultCharacter { get; set; }

		public Vector2 MeasureString(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			if (text.Length == 0)
				return Vector2.Zero;
			int width = 0;
			int lineWidth = 0;
			int lines = 1;
			foreach (char c in text)
			{
				if (c == '\r')
					continue;
				if (c == '\n')
				{
					lineWidth = 0;
					lines++;
					continue;
				}
				lineWidth += CellWidth(Resolve(c));
				width = Math.Max(width, lineWidth);
			}
			return new Vector2(width, lines * lineSpacing);
		}

		// Draws the text with its top-left corner at (x, y).
		internal void Draw(System.Drawing.Graphics target, string text, float x, float y, System.Drawing.Color color)
		{
			float cellX = x;
			foreach (char c in text)
			{
				if (c == '\r')
					continue;
				if (c == '\n')
				{
					cellX = x;
					y += lineSpacing;
					continue;
				}
				char shown = Resolve(c);
				if (shown != ' ')
					target.DrawImageUnscaled(Glyph(shown, color), (int)Math.Round(cellX), (int)Math.Round(y));
				cellX += CellWidth(shown);
			}
		}

		private char Resolve(char c)
		{
			if (IsCharacter(c))
				return c;
			if (DefaultCharacter.HasValue)
				return DefaultCharacter.Value;
			throw new ArgumentException("The font has no character '" + c + "' and no DefaultCharacter.", "text");
		}

		private static bool IsCharacter(char c)
		{
			return (c >= 32 && c <= 126) || (c >= 160 && c <= 255);
		}

		private int CellWidth(char c)
		{
			int width;
			if (!cellWidths.TryGetValue(c, out width))
			{
				SizeF glyphSize = measurer.MeasureString(c.ToString(), font, PointF.Empty, format);
				width = (int)Math.Ceiling(glyphSize.Width) + 2 * CellMargin;
				cellWidths[c] = width;
			}
			return width;
		}

		private Bitmap Glyph(char c, System.Drawing.Color color)
		{
			long key = ((long)(uint)color.ToArgb() << 16) | c;
			Bitmap glyph;
			if (glyphs.TryGetValue(key, out glyph))
				return glyph;
			if (glyphs.Count >= MaxCachedGlyphs)
			{
				foreach (Bitmap old in glyphs.Values)
					old.Dispose();
				glyphs.Clear();
			}
			glyph = new Bitmap(CellWidth(c), lineSpacing, PixelFormat.Format32bppPArgb);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(glyph))
			using (SolidBrush brush = new SolidBrush(color))
			{
				g.TextRenderingHint = TextRenderingHint.AntiAlias;
				g.DrawString(c.ToString(), font, brush, CellMargin, CellMargin, format);
			}
			glyphs[key] = glyph;
			return glyph;
		}

		private static ReadOnlyCollection<char> MakeCharacters()
		{
			List<char> list = new List<char>();
			for (char c = (char)32; c <= (char)255; c++)
			{
				if (IsCharacter(c))
					list.Add(c);
			}
			return new ReadOnlyCollection<char>(list);
		}

		private static StringFormat MakeFormat()
		{
			StringFormat result = (StringFormat)StringFormat.GenericTypographic.Clone();
			result.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return result;
		}
	}
}
