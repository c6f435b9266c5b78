using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public static partial class dmUtilities
	{
		// Text shows a paint colour with the "^Cnn" code, nn being its two-digit index.
		public class dmPetChromaColor
		{
			public Color color;

			public dmPetChromaColor(Color _color)
			{
				color = _color;
			}
		}

		public const string strPetChromaColorFile = "Content/petchromacolors.txt";

		// One "r,g,b" line per colour, in index order; '#' lines are comments.
		// Also run by the "reloadpaintcolors" console command.
		public static void ReloadPetChromaColors()
		{
			allChromaColors = new List<dmPetChromaColor>();
			if (!File.Exists(strPetChromaColorFile))
			{
				return;
			}

			foreach (string line in File.ReadAllLines(strPetChromaColorFile))
			{
				string s = line.Trim();
				if (s.Length == 0 || s.StartsWith("#"))
				{
					continue;
				}
				string[] rgb = s.Split(',');
				allChromaColors.Add(new dmPetChromaColor(new Color(int.Parse(rgb[0].Trim()), int.Parse(rgb[1].Trim()), int.Parse(rgb[2].Trim()))));
			}
		}

		public static dmPetChromaColor GetPetChromaColor(int iColorIndex)
		{
			if (allChromaColors == null || iColorIndex < 0 || iColorIndex >= allChromaColors.Count)
			{
				return new dmPetChromaColor(Color.White);
			}
			return allChromaColors[iColorIndex];
		}
	}
}
