// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics.PackedVector): see README.md
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
	// Two signed 16-bit integers packed into one uint (X in the low half), as XNA.
	[Serializable]
	public struct Short2
	{
		private uint packedValue;

		public Short2(float x, float y)
		{
			packedValue = PackShort(x) | (PackShort(y) << 16);
		}

		// Rounded and clamped to the range of a short.
		private static uint PackShort(float value)
		{
			double v;
			if (float.IsNaN(value))
				v = 0.0;
			else if (value < -32768f)
				v = -32768.0;
			else if (value > 32767f)
				v = 32767.0;
			else
				v = Math.Round((double)value);
			return (uint)(int)v & 0xffffu;
		}
	}
}
