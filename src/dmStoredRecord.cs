/*
 * Holds the statistics of one run: steps, money, attacks and kills per level, final level and XP,
 * class, outcome, chosen perks and mastery points. Each per-level array has 30 slots. The
 * constructor puts an empty dictionary in every slot, so entries can be added by level index
 * without null checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
	public class dmStoredRecord
	{
		public long stepsTaken;
		public long[] stepsTakenPerLevel;
		public String strPlayerName;

		public Dictionary<string,List<dmAttackRecord>>[] heroAttackMonsterCollection;
		public Dictionary<string,List<dmAttackRecord>>[] monsterAttackHeroCollection;
		public Dictionary<string,int>[] monsterKills;
		public int iTotalMoneyEarned;
		public int[] iMoneyPerLevel;

		public int iFinalLevel;
		public int iFinalXPTotal;
		public string strClass;
		public bool bVictory;
		public string strMonsterThatKilledYou;
		public Dictionary<String,int> masteryPoints;
		public List<String> perksSelected;

		public dmStoredRecord()
		{ 
			// Valid level indices are 0 to 29; indexing any of these arrays with 30 or more throws
			// IndexOutOfRangeException.
			stepsTakenPerLevel = new long[30];

			heroAttackMonsterCollection = new Dictionary<string,List<dmAttackRecord>>[30];
			monsterAttackHeroCollection = new Dictionary<string,List<dmAttackRecord>>[30];
			monsterKills = new Dictionary<string,int>[30];
			iMoneyPerLevel = new int[30];

			masteryPoints = new Dictionary<string,int>();
			perksSelected = new List<string>();

			for ( int i = 0; i < 30; ++i )
			{
				heroAttackMonsterCollection[i] = new Dictionary<string,List<dmAttackRecord>>();
				monsterAttackHeroCollection[i] = new Dictionary<string,List<dmAttackRecord>>();
				monsterKills[i] = new Dictionary<string,int>();
			}
		}
	}
}
