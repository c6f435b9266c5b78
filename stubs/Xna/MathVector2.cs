// Stand-in for XNA 4 (Microsoft.Xna.Framework.Vector2): see README.md
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Unlike XNA, no UnitX, unary minus, Distance or Transform here.
	/// </summary>
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		private static Vector2 _zero = new Vector2(0f, 0f);
		private static Vector2 _one = new Vector2(1f, 1f);
		private static Vector2 _unitY = new Vector2(0f, 1f);

		public static Vector2 Zero { get { return _zero; } }
		public static Vector2 One { get { return _one; } }
		public static Vector2 UnitY { get { return _unitY; } }

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public Vector2(float value)
		{
			X = value;
			Y = value;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y;
		}

		public void Normalize()
		{
			float inv = 1f / (float)Math.Sqrt(X * X + Y * Y);
			X *= inv;
			Y *= inv;
		}

		public static Vector2 Normalize(Vector2 value)
		{
			float inv = 1f / (float)Math.Sqrt(value.X * value.X + value.Y * value.Y);
			return new Vector2(value.X * inv, value.Y * inv);
		}

		public static float Dot(Vector2 value1, Vector2 value2)
		{
			return value1.X * value2.X + value1.Y * value2.Y;
		}

		public static Vector2 Lerp(Vector2 value1, Vector2 value2, float amount)
		{
			return new Vector2(value1.X + (value2.X - value1.X) * amount, value1.Y + (value2.Y - value1.Y) * amount);
		}

		public static Vector2 operator +(Vector2 value1, Vector2 value2)
		{
			return new Vector2(value1.X + value2.X, value1.Y + value2.Y);
		}

		public static Vector2 operator -(Vector2 value1, Vector2 value2)
		{
			return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
		}

		public static Vector2 operator *(Vector2 value1, Vector2 value2)
		{
			return new Vector2(value1.X * value2.X, value1.Y * value2.Y);
		}

		public static Vector2 operator *(Vector2 value, float scaleFactor)
		{
			return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
		}

		public static Vector2 operator *(float scaleFactor, Vector2 value)
		{
			return new Vector2(value.X * scaleFactor, value.Y * scaleFactor);
		}

		public static Vector2 operator /(Vector2 value1, float divider)
		{
			float inv = 1f / divider;
			return new Vector2(value1.X * inv, value1.Y * inv);
		}

		public static bool operator ==(Vector2 value1, Vector2 value2)
		{
			return value1.X == value2.X && value1.Y == value2.Y;
		}

		public static bool operator !=(Vector2 value1, Vector2 value2)
		{
			return value1.X != value2.X || value1.Y != value2.Y;
		}

		public bool Equals(Vector2 other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && Equals((Vector2)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{X:{0} Y:{1}}}", X.ToString(culture), Y.ToString(culture));
		}
	}
}
