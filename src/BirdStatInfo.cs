using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DungeonMans
{
	/// <summary>
	/// Everything that makes one pet bird itself: its leanings on each stat axis, the power genes
	/// it has eaten and the powers it has learned (or had sealed away), its breeding generation,
	/// champion points, wound, and the chromafication of its coats. The egg keeps it while the bird
	/// is not out; the bird carries a copy while it is.
	/// </summary>
	public class BirdStatInfo
	{
		public int[] birdStats;                             // indexed by EBirdStatAxis, -100..100
		public Dictionary<string, int> powerGenesCollected; // power archetype -> genes eaten
		public List<string> powersUnlockedArchetypes;
		public List<string> powersSealedArchetypes;
		public int generation;
		public int championPointsEarned;
		public bool bWounded;

		public bool bEnableChromification;
		public int chromaTopCoat;
		public int chromaBottomCoat;
		public bool topCoatSheen;
		public bool bottomCoatSheen;

		public BirdStatInfo()
		{
			// One slot per axis value; some axes have a second name, so the highest value counts.
			birdStats = new int[Enum.GetValues(typeof(EBirdStatAxis)).Cast<int>().Max() + 1];
			powerGenesCollected = new Dictionary<string, int>();
			powersUnlockedArchetypes = new List<string>();
			powersSealedArchetypes = new List<string>();
		}

		public void CopyFrom(BirdStatInfo other)
		{
			birdStats = (int[])other.birdStats.Clone();
			powerGenesCollected = new Dictionary<string, int>(other.powerGenesCollected);
			powersUnlockedArchetypes = new List<string>(other.powersUnlockedArchetypes);
			powersSealedArchetypes = new List<string>(other.powersSealedArchetypes);
			generation = other.generation;
			championPointsEarned = other.championPointsEarned;
			bWounded = other.bWounded;
			bEnableChromification = other.bEnableChromification;
			chromaTopCoat = other.chromaTopCoat;
			chromaBottomCoat = other.chromaBottomCoat;
			topCoatSheen = other.topCoatSheen;
			bottomCoatSheen = other.bottomCoatSheen;
		}

		/// <summary>
		/// The bird forgets this power and can never learn it again.
		/// </summary>
		public void SealPower(string powerName)
		{
			powersUnlockedArchetypes.Remove(powerName);
			if (!powersSealedArchetypes.Contains(powerName))
			{
				powersSealedArchetypes.Add(powerName);
			}
		}

		/// <summary>
		/// The bird eats: each stat axis moves by the food's adjustment (kept within -100..100),
		/// the food's champion points add to the bird's, and its power gene is counted. Every gene
		/// eaten of a power adds that power's chance (birdpowerdata) to learn it; the power learned
		/// is returned, else null.
		/// </summary>
		public string EatFood(IBirdFood food)
		{
			foreach (EBirdStatAxis axis in new EBirdStatAxis[] { EBirdStatAxis.toughspeedy, EBirdStatAxis.rangedmelee })
			{
				birdStats[(int)axis] = Math.Max(-100, Math.Min(100, birdStats[(int)axis] + food.GetAdjustmentForBirdStat(axis)));
			}
			championPointsEarned += food.GetChampionPoints();

			string strGene = food.GetPowerGene();
			if (string.IsNullOrEmpty(strGene) || strGene == "none" || powersSealedArchetypes.Contains(strGene) || powersUnlockedArchetypes.Contains(strGene))
			{
				return null;
			}
			int iGenes;
			powerGenesCollected.TryGetValue(strGene, out iGenes);
			powerGenesCollected[strGene] = ++iGenes;

			PowerInfoForBirdStruct powerInfo;
			if (dmPoultryGuide.BirdPowerInformation != null && dmPoultryGuide.BirdPowerInformation.TryGetValue(strGene, out powerInfo)
				&& dmUtilities.RollDice("1d100") <= powerInfo.chanceToLearnPerGene * iGenes)
			{
				return strGene;
			}
			return null;
		}

		/// <summary>
		/// All of it as one line of "key=value" pairs joined by ';'. Lists are joined by '|', and
		/// genes are "power:count".
		/// </summary>
		public string GetSaveDataString()
		{
			StringBuilder sb = new StringBuilder();
			string[] stats = new string[birdStats.Length];
			for (int i = 0; i < birdStats.Length; i++)
			{
				stats[i] = birdStats[i].ToString();
			}
			sb.Append("stats=").Append(string.Join("|", stats));

			List<string> genes = new List<string>();
			foreach (KeyValuePair<string, int> kvp in powerGenesCollected)
			{
				genes.Add(kvp.Key + ":" + kvp.Value);
			}
			sb.Append(";genes=").Append(string.Join("|", genes.ToArray()));
			sb.Append(";powers=").Append(string.Join("|", powersUnlockedArchetypes.ToArray()));
			sb.Append(";sealed=").Append(string.Join("|", powersSealedArchetypes.ToArray()));
			sb.Append(";gen=").Append(generation);
			sb.Append(";champ=").Append(championPointsEarned);
			sb.Append(";wounded=").Append(bWounded ? "1" : "0");
			sb.Append(";chroma=").Append(bEnableChromification ? "1" : "0");
			sb.Append(";top=").Append(chromaTopCoat);
			sb.Append(";bottom=").Append(chromaBottomCoat);
			sb.Append(";topsheen=").Append(topCoatSheen ? "1" : "0");
			sb.Append(";bottomsheen=").Append(bottomCoatSheen ? "1" : "0");
			return sb.ToString();
		}

		public void LoadFromSaveDataString(string strData)
		{
			if (string.IsNullOrEmpty(strData))
			{
				return;
			}

			foreach (string pair in strData.Split(';'))
			{
				int eq = pair.IndexOf('=');
				if (eq < 0)
				{
					continue;
				}
				string key = pair.Substring(0, eq);
				string value = pair.Substring(eq + 1);
				string[] parts = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				switch (key)
				{
					case "stats":
						for (int i = 0; i < parts.Length && i < birdStats.Length; i++)
						{
							birdStats[i] = int.Parse(parts[i]);
						}
						break;
					case "genes":
						powerGenesCollected.Clear();
						foreach (string gene in parts)
						{
							int colon = gene.LastIndexOf(':');
							powerGenesCollected[gene.Substring(0, colon)] = int.Parse(gene.Substring(colon + 1));
						}
						break;
					case "powers": powersUnlockedArchetypes = new List<string>(parts); break;
					case "sealed": powersSealedArchetypes = new List<string>(parts); break;
					case "gen": generation = int.Parse(value); break;
					case "champ": championPointsEarned = int.Parse(value); break;
					case "wounded": bWounded = value == "1"; break;
					case "chroma": bEnableChromification = value == "1"; break;
					case "top": chromaTopCoat = int.Parse(value); break;
					case "bottom": chromaBottomCoat = int.Parse(value); break;
					case "topsheen": topCoatSheen = value == "1"; break;
					case "bottomsheen": bottomCoatSheen = value == "1"; break;
				}
			}
		}
	}
}
