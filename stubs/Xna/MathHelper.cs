// Stand-in for XNA 4 (Microsoft.Xna.Framework.MathHelper): see README.md
using System;

namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public const float TwoPi = 6.28318548f;

		public static float Clamp(float value, float min, float max)
		{
			value = (value > max) ? max : value;
			value = (value < min) ? min : value;
			return value;
		}

		public static float Lerp(float value1, float value2, float amount)
		{
			return value1 + (value2 - value1) * amount;
		}

		public static float Min(float value1, float value2)
		{
			return Math.Min(value1, value2);
		}

		public static float Max(float value1, float value2)
		{
			return Math.Max(value1, value2);
		}

		public static float ToRadians(float degrees)
		{
			return degrees * 0.0174532924f;
		}
	}
}
