// Stand-in for XNA 4 (Microsoft.Xna.Framework.Vector3): see README.md
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Unlike XNA, only + and scalar *; no -, Length, Dot or Cross.
	/// </summary>
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		private static Vector3 _zero = new Vector3(0f, 0f, 0f);

		public static Vector3 Zero { get { return _zero; } }

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 value, float z)
		{
			X = value.X;
			Y = value.Y;
			Z = z;
		}

		public void Normalize()
		{
			float inv = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z);
			X *= inv;
			Y *= inv;
			Z *= inv;
		}

		public static Vector3 operator +(Vector3 value1, Vector3 value2)
		{
			return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
		}

		public static Vector3 operator *(Vector3 value, float scaleFactor)
		{
			return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor);
		}

		public static bool operator ==(Vector3 value1, Vector3 value2)
		{
			return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;
		}

		public static bool operator !=(Vector3 value1, Vector3 value2)
		{
			return !(value1 == value2);
		}

		public bool Equals(Vector3 other)
		{
			return X == other.X && Y == other.Y && Z == other.Z;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && Equals((Vector3)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{X:{0} Y:{1} Z:{2}}}", X.ToString(culture), Y.ToString(culture), Z.ToString(culture));
		}
	}
}
