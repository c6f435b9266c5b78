// Stand-in for XNA 4 (Microsoft.Xna.Framework.Rectangle): see README.md
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Unlike XNA, no Empty, Location, Offset or Inflate here.
	/// </summary>
	[Serializable]
	public struct Rectangle : IEquatable<Rectangle>
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public int Left { get { return X; } }
		public int Right { get { return X + Width; } }
		public int Top { get { return Y; } }
		public int Bottom { get { return Y + Height; } }

		public Point Center
		{
			get { return new Point(X + Width / 2, Y + Height / 2); }
		}

		public bool Contains(int x, int y)
		{
			return X <= x && x < X + Width && Y <= y && y < Y + Height;
		}

		public bool Contains(Point value)
		{
			return X <= value.X && value.X < X + Width && Y <= value.Y && value.Y < Y + Height;
		}

		public bool Intersects(Rectangle value)
		{
			return value.X < X + Width && X < value.X + value.Width && value.Y < Y + Height && Y < value.Y + value.Height;
		}

		public static bool operator ==(Rectangle a, Rectangle b)
		{
			return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		}

		public static bool operator !=(Rectangle a, Rectangle b)
		{
			return !(a == b);
		}

		public bool Equals(Rectangle other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Rectangle && this == (Rectangle)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Width.GetHashCode() + Height.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X.ToString(culture), Y.ToString(culture), Width.ToString(culture), Height.ToString(culture));
		}
	}
}
