using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public static partial class dmUtilities
	{
		/// <summary>
		/// One paint colour a pet bird's coat can be chromafied with. Text can show it with the
		/// "^Cnn" colour code, nn being the colour's two-digit index.
		/// </summary>
		public class dmPetChromaColor
		{
			public Color color;

			public dmPetChromaColor(Color _color)
			{
				color = _color;
			}
		}

		public const string strPetChromaColorFile = "Content/petchromacolors.txt";

		/// <summary>
		/// Reads the paint colours from Content/petchromacolors.txt, one "r,g,b" line per colour in
		/// index order (0 to 255 each); lines starting with '#' and blank lines are skipped. Called
		/// once at start-up and again by the "reloadpaintcolors" console command.
		/// </summary>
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

		/// <summary>
		/// The paint colour at this index. An index with no colour in the file draws as white.
		/// </summary>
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
