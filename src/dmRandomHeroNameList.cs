using System;
using System.Collections.Generic;
using System.IO;

namespace DungeonMans
{
	/// <summary>
	/// The curated list of hero names offered on the naming screen. Names are read once at load
	/// from Content/randomheronames.txt, one per line; blank lines and lines starting with '#'
	/// are skipped. A missing file simply leaves the list empty, which hides the option.
	/// </summary>
	public class dmRandomHeroNameList
	{
		public const string strNameListFile = "Content/randomheronames.txt";

		List<string> names = new List<string>();

		public void LoadNameList()
		{
			names = new List<string>();
			if (!File.Exists(strNameListFile))
			{
				return;
			}

			foreach (string line in File.ReadAllLines(strNameListFile))
			{
				string name = line.Trim();
				if (name.Length == 0 || name.StartsWith("#"))
				{
					continue;
				}
				if (!names.Contains(name))
				{
					names.Add(name);
				}
			}
		}

		/// <summary>
		/// True while at least one listed name is not already taken by a hero in the gazetteer, so
		/// the naming screen's draw loop always ends.
		/// </summary>
		public bool AreNamesAvailable()
		{
			foreach (string name in names)
			{
				if (dmGazetteer.GetRecordOfPlayerCharacter(name, false) == null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Any listed name, taken or not; the caller draws again until it gets a free one. Returns
		/// "" when the list is empty.
		/// </summary>
		public string GetRandomName()
		{
			if (names.Count == 0)
			{
				return "";
			}
			return names[dmUtilities.RandomInt() % names.Count];
		}
	}
}
