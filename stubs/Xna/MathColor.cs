// Stand-in for XNA 4 (Microsoft.Xna.Framework.Color): see README.md
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
	// Like XNA 4: four bytes R, G, B, A packed into one uint (R in the lowest byte), meant as premultiplied alpha.
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		/// <summary>
		/// Private here, while XNA exposes this packed value as the public PackedValue property,
		/// which this stub lacks.
		/// </summary>
		private uint packedValue;

		public Color(int r, int g, int b)
		{
			packedValue = PackInts(r, g, b, 255);
		}

		public Color(int r, int g, int b, int a)
		{
			packedValue = PackInts(r, g, b, a);
		}

		public Color(float r, float g, float b)
		{
			packedValue = PackFloats(r, g, b, 1f);
		}

		public Color(float r, float g, float b, float alpha)
		{
			packedValue = PackFloats(r, g, b, alpha);
		}

		private static uint ClampByte(int value)
		{
			return value < 0 ? 0u : (value > 255 ? 255u : (uint)value);
		}

		private static uint PackInts(int r, int g, int b, int a)
		{
			return ClampByte(r) | (ClampByte(g) << 8) | (ClampByte(b) << 16) | (ClampByte(a) << 24);
		}

		// XNA packs a float channel as round(clamp(value * 255, 0, 255)).
		private static uint PackUNorm(float value)
		{
			value *= 255f;
			if (float.IsNaN(value))
				return 0u;
			if (value < 0f)
				return 0u;
			if (value > 255f)
				return 255u;
			return (uint)Math.Round((double)value);
		}

		private static uint PackFloats(float r, float g, float b, float a)
		{
			return PackUNorm(r) | (PackUNorm(g) << 8) | (PackUNorm(b) << 16) | (PackUNorm(a) << 24);
		}

		public byte R
		{
			get { return (byte)packedValue; }
			set { packedValue = (packedValue & 0xffffff00u) | value; }
		}

		public byte G
		{
			get { return (byte)(packedValue >> 8); }
			set { packedValue = (packedValue & 0xffff00ffu) | ((uint)value << 8); }
		}

		public byte B
		{
			get { return (byte)(packedValue >> 16); }
			set { packedValue = (packedValue & 0xff00ffffu) | ((uint)value << 16); }
		}

		public byte A
		{
			get { return (byte)(packedValue >> 24); }
			set { packedValue = (packedValue & 0x00ffffffu) | ((uint)value << 24); }
		}

		public Vector4 ToVector4()
		{
			return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
		}

		// As XNA: amount is clamped to [0, 1] and applied in 16.16 fixed point per channel.
		public static Color Lerp(Color value1, Color value2, float amount)
		{
			int f = (int)LerpFactor(amount);
			Color result = new Color();
			result.packedValue =
				LerpByte(value1.R, value2.R, f) |
				(LerpByte(value1.G, value2.G, f) << 8) |
				(LerpByte(value1.B, value2.B, f) << 16) |
				(LerpByte(value1.A, value2.A, f) << 24);
			return result;
		}

		private static uint LerpFactor(float amount)
		{
			float value = amount * 65536f;
			if (float.IsNaN(value) || value < 0f)
				return 0u;
			if (value > 65536f)
				return 65536u;
			return (uint)Math.Round((double)value);
		}

		private static uint LerpByte(int from, int to, int factor)
		{
			return (uint)(from + ((to - from) * factor >> 16)) & 0xffu;
		}

		// As XNA: every channel (alpha too) is scaled in 16.16 fixed point and clamped to 255.
		public static Color operator *(Color value, float scale)
		{
			uint factor;
			float s = scale * 65536f;
			if (s < 0f)
				factor = 0u;
			else if (s > 16777215f)
				factor = 16777215u;
			else
				factor = (uint)s;
			Color result = new Color();
			result.packedValue =
				ScaleByte(value.R, factor) |
				(ScaleByte(value.G, factor) << 8) |
				(ScaleByte(value.B, factor) << 16) |
				(ScaleByte(value.A, factor) << 24);
			return result;
		}

		private static uint ScaleByte(uint channel, uint factor)
		{
			ulong v = ((ulong)channel * factor) >> 16;
			return v > 255ul ? 255u : (uint)v;
		}

		public static bool operator ==(Color a, Color b)
		{
			return a.packedValue == b.packedValue;
		}

		public static bool operator !=(Color a, Color b)
		{
			return a.packedValue != b.packedValue;
		}

		public bool Equals(Color other)
		{
			return packedValue == other.packedValue;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && ((Color)obj).packedValue == packedValue;
		}

		public override int GetHashCode()
		{
			return packedValue.GetHashCode();
		}

		public override string ToString()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			return string.Format(culture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
		}

		public static Color Beige { get { return new Color(245, 245, 220, 255); } }
		public static Color Black { get { return new Color(0, 0, 0, 255); } }
		public static Color Blue { get { return new Color(0, 0, 255, 255); } }
		public static Color Coral { get { return new Color(255, 127, 80, 255); } }
		public static Color Crimson { get { return new Color(220, 20, 60, 255); } }
		public static Color Cyan { get { return new Color(0, 255, 255, 255); } }
		public static Color DarkBlue { get { return new Color(0, 0, 139, 255); } }
		public static Color DarkGoldenrod { get { return new Color(184, 134, 11, 255); } }
		public static Color DarkGray { get { return new Color(169, 169, 169, 255); } }
		public static Color DarkMagenta { get { return new Color(139, 0, 139, 255); } }
		public static Color DarkRed { get { return new Color(139, 0, 0, 255); } }
		public static Color ForestGreen { get { return new Color(34, 139, 34, 255); } }
		public static Color Gold { get { return new Color(255, 215, 0, 255); } }
		public static Color Goldenrod { get { return new Color(218, 165, 32, 255); } }
		public static Color Gray { get { return new Color(128, 128, 128, 255); } }
		public static Color Green { get { return new Color(0, 128, 0, 255); } }
		public static Color GreenYellow { get { return new Color(173, 255, 47, 255); } }
		public static Color HotPink { get { return new Color(255, 105, 180, 255); } }
		public static Color IndianRed { get { return new Color(205, 92, 92, 255); } }
		public static Color Indigo { get { return new Color(75, 0, 130, 255); } }
		public static Color LightBlue { get { return new Color(173, 216, 230, 255); } }
		public static Color LightCoral { get { return new Color(240, 128, 128, 255); } }
		public static Color LightCyan { get { return new Color(224, 255, 255, 255); } }
		public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
		public static Color LightGreen { get { return new Color(144, 238, 144, 255); } }
		public static Color LightSkyBlue { get { return new Color(135, 206, 250, 255); } }
		public static Color LightYellow { get { return new Color(255, 255, 224, 255); } }
		public static Color MediumPurple { get { return new Color(147, 112, 219, 255); } }
		public static Color MidnightBlue { get { return new Color(25, 25, 112, 255); } }
		public static Color Orange { get { return new Color(255, 165, 0, 255); } }
		public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
		public static Color Pink { get { return new Color(255, 192, 203, 255); } }
		public static Color Purple { get { return new Color(128, 0, 128, 255); } }
		public static Color Red { get { return new Color(255, 0, 0, 255); } }
		public static Color RoyalBlue { get { return new Color(65, 105, 225, 255); } }
		public static Color Silver { get { return new Color(192, 192, 192, 255); } }
		public static Color SlateGray { get { return new Color(112, 128, 144, 255); } }
		public static Color Tomato { get { return new Color(255, 99, 71, 255); } }
		public static Color Wheat { get { return new Color(245, 222, 179, 255); } }
		public static Color White { get { return new Color(255, 255, 255, 255); } }
		public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
	}
}
