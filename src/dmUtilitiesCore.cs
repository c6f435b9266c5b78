/*
 * Rolls dice and evaluates small left-to-right formulas, looks up named tables, converts between
 * compass directions, vectors and angles, builds game text, orders game objects, tests 2D
 * segments, and manages the save folder, the error log and debug CSV exports. Dice requests from
 * RollDice, GetIntValue and the Max/Average/MinMax helpers all pass through TryEvaluateFormula and
 * RollDiceTerm. The roll mode comes from the shared flags bMaxRoll, bMinRoll and bAverageRoll. The
 * helpers set those flags for one evaluation and restore them in a finally block. Table calls
 * resolve names through GetTableIfExists, and failures across the class are reported through
 * LogError, which writes into the folder from GetBaseDirectory.
 */
#region --- USINGS ---

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

#endregion

namespace DungeonMans
{
	public static partial class dmUtilities
	{
		#region --- DICE AND FORMULAS ---

		/// <summary>
		/// How each die in a term is valued: a random face, every die on 1, every die on its top
		/// face, or the rounded-down mean of the term.
		/// </summary>
		private enum DiceRollMode
		{
			random,
			minimum,
			maximum,
			average
		}

		/// <summary>
		/// Picks the mode from the shared flags with precedence maximum, then minimum, then
		/// average. If several flags are set, the earliest in that order wins. For example, max and
		/// min together give maximum.
		/// </summary>
		private static DiceRollMode GetCurrentDiceRollMode()
		{
			if (bMaxRoll)
				return DiceRollMode.maximum;
			if (bMinRoll)
				return DiceRollMode.minimum;
			if (bAverageRoll)
				return DiceRollMode.average;
			return DiceRollMode.random;
		}

		/// <summary>
		/// Evaluates one XdY term under a mode. A zero or negative count or side number gives 0
		/// rather than an error.
		/// </summary>
		private static long RollDiceTerm(long iCount, long iSides, DiceRollMode mode)
		{
			if (iCount <= 0 || iSides <= 0)
				return 0;

			switch (mode)
			{
				case DiceRollMode.minimum:
					return iCount;
				case DiceRollMode.maximum:
					return iCount * iSides;
				case DiceRollMode.average:
					// Integer mean of the whole term, not per die, so rounding happens once: 3d6
					// gives (3 x 7) / 2 = 10, and 1d6 gives 7 / 2 = 3.
					return (iCount * (iSides + 1)) / 2;
			}

			// The world generator may not be seeded yet when the first dice are rolled.
			if (worldGenRandom == null)
				SeedWorldGenerator(Environment.TickCount);

			long iTotal = 0;
			for (long i = 0; i < iCount; i++)
			{
				// Each die adds 1..iSides from the shared generator, so rolls share one random
				// sequence with world generation.
				iTotal += (RandomInt() % iSides) + 1;
			}
			return iTotal;
		}

		// Numbers and XdY dice joined by + - x (or *), worked out left to right with no precedence:
		// "1d4-1x2+1" is ((1d4 - 1) x 2) + 1.
		private static bool TryEvaluateFormula(string strFormula, DiceRollMode mode, out double dResult)
		{
			// On any false return dResult may hold a partial total, so callers must check the
			// return value first.
			dResult = 0;

			if (strFormula == null)
				return false;

			// Whitespace is dropped and letters lowered, so "2 D6 + 1" reads the same as "2d6+1".
			StringBuilder sbClean = new StringBuilder(strFormula.Length);
			foreach (char c in strFormula)
			{
				if (!char.IsWhiteSpace(c))
					sbClean.Append(char.ToLowerInvariant(c));
			}
			string s = sbClean.ToString();

			if (s.Length == 0)
				return false;

			int i = 0;
			// The first term is added to the starting 0, so a lone term gives its own value.
			char op = '+';

			while (true)
			{
				// unary signs, e.g. "-3" or "1d6 * -1"
				double dSign = 1.0;
				while (i < s.Length && (s[i] == '+' || s[i] == '-'))
				{
					if (s[i] == '-')
						dSign = -dSign;
					i++;
				}

				int iStart = i;
				// Digits and dots make the count of a dice term or a plain number. An empty run is
				// allowed only before 'd', where "d6" means one die.
				while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
					i++;
				string strNumber = s.Substring(iStart, i - iStart);

				double dValue;
				if (i < s.Length && s[i] == 'd')
				{
					i++;
					int iSidesStart = i;
					while (i < s.Length && char.IsDigit(s[i]))
						i++;

					long iCount = 1;
					long iSides;
					// The count must be a plain whole number: "1.5d6" or a huge count fails the
					// parse, and the whole formula is rejected.
					if (strNumber.Length > 0 && !long.TryParse(strNumber, NumberStyles.None, CultureInfo.InvariantCulture, out iCount))
						return false;
					// The sides text is the digit run after 'd'. If it is empty, as in "2d" or
					// "2dx", parsing fails and the formula is rejected.
					if (!long.TryParse(s.Substring(iSidesStart, i - iSidesStart), NumberStyles.None, CultureInfo.InvariantCulture, out iSides))
						return false;

					dValue = RollDiceTerm(iCount, iSides, mode);
				}
				else
				{
					// Text that is neither a number nor dice, such as "abc" where strNumber is
					// empty, fails here. "1.2.3" fails too, since only one decimal point parses.
					if (!double.TryParse(strNumber, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dValue))
						return false;
				}

				dValue *= dSign;

				// Both 'x' and '*' fall to the default branch and multiply the running total.
				// Example in average mode: "2d6+3x2" is (7 + 3) x 2 = 20.
				switch (op)
				{
					case '+': dResult += dValue; break;
					case '-': dResult -= dValue; break;
					default: dResult *= dValue; break;
				}

				if (i >= s.Length)
					return true;

				op = s[i];
				// Any other character after a term, such as '/' in "1d6/2", makes the formula
				// unreadable.
				if (op != '+' && op != '-' && op != 'x' && op != '*')
					return false;

				i++;
				// a formula may not end on an operator
				if (i >= s.Length)
					return false;
			}
		}

		/// <summary>
		/// Clamps to the int range, then truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
		/// </summary>
		private static int FormulaResultToInt(double dResult)
		{
			if (dResult >= int.MaxValue)
				return int.MaxValue;
			if (dResult <= int.MinValue)
				return int.MinValue;
			return (int)dResult;
		}

		/// <summary>
		/// An empty or null string quietly gives 0. Only non-empty text that can't be read is
		/// logged, and it also gives 0.
		/// </summary>
		public static int RollDice(string strDice, WeightDamageRoll rollWeight = WeightDamageRoll.none)
		{
			if (string.IsNullOrEmpty(strDice))
				return 0;

			// The avg_roll weight forces average mode whatever the shared flags say.
			DiceRollMode mode = rollWeight == WeightDamageRoll.avg_roll ? DiceRollMode.average : GetCurrentDiceRollMode();

			double dResult;
			if (!TryEvaluateFormula(strDice, mode, out dResult))
			{
				LogError("RollDice can't read the dice string '" + strDice + "'.");
				return 0;
			}

			return FormulaResultToInt(dResult);
		}

		// Unreadable data gives int.MaxValue, which callers take as "no number".
		public static int GetIntValue(string strValue)
		{
			if (strValue == null)
				return 0;

			int iQuick;
			// Fast path for plain integers, with sign and surrounding spaces allowed: " -5 " gives
			// -5 without the formula parser.
			if (int.TryParse(strValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out iQuick))
				return iQuick;

			// A blank string counts as 0, not as unreadable.
			if (strValue.Trim().Length == 0)
				return 0;

			double dResult;
			// Anything else is read as a formula under the current flags. In max mode "1d6+2"
			// gives 8.
			if (!TryEvaluateFormula(strValue, GetCurrentDiceRollMode(), out dResult))
				return int.MaxValue;

			return FormulaResultToInt(dResult);
		}

		// Dice and other non-numbers throw; callers catch that and read the value as an int formula or a range.
		public static float GetFloatValue(string strValue)
		{
			if (strValue == null)
				return 0f;

			string strTrimmed = strValue.Trim();
			if (strTrimmed.Length == 0)
				return 0f;

			// A trailing 'f' or 'F' suffix is accepted, so "1.5f" reads as 1.5. A lone "f" is kept
			// and fails the parse.
			if (strTrimmed.Length > 1 && (strTrimmed.EndsWith("f") || strTrimmed.EndsWith("F")))
				strTrimmed = strTrimmed.Substring(0, strTrimmed.Length - 1);

			return float.Parse(strTrimmed, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Only bMaxRoll is set. It has top precedence in GetCurrentDiceRollMode, so the other
		/// flags need no clearing. The finally block restores the caller's flag even if evaluation
		/// throws.
		/// </summary>
		public static int MaxIntValueFrom(string strFormula)
		{
			bool bOldMax = bMaxRoll;
			bMaxRoll = true;
			try
			{
				return GetIntValue(strFormula);
			}
			finally
			{
				bMaxRoll = bOldMax;
			}
		}

		/// <summary>
		/// Max and min are cleared because either would outrank average. All three flags are
		/// restored afterwards.
		/// </summary>
		public static int AverageIntValueFrom(string strFormula)
		{
			bool bOldAverage = bAverageRoll;
			bool bOldMax = bMaxRoll;
			bool bOldMin = bMinRoll;
			bAverageRoll = true;
			bMaxRoll = false;
			bMinRoll = false;
			try
			{
				return GetIntValue(strFormula);
			}
			finally
			{
				bAverageRoll = bOldAverage;
				bMaxRoll = bOldMax;
				bMinRoll = bOldMin;
			}
		}

		/// <summary>
		/// Min must be set with max cleared, since max is checked first. Example: "2d6+1" gives
		/// iMin 3 and iMax 13.
		/// </summary>
		public static void GetMinMaxFor(string strFormula, out int iMin, out int iMax)
		{
			bool bOldMax = bMaxRoll;
			bool bOldMin = bMinRoll;
			try
			{
				bMaxRoll = false;
				bMinRoll = true;
				iMin = GetIntValue(strFormula);
				bMinRoll = false;
				bMaxRoll = true;
				iMax = GetIntValue(strFormula);
			}
			finally
			{
				bMaxRoll = bOldMax;
				bMinRoll = bOldMin;
			}
		}

		// Dice of one size are added up ("2d6", "1d6" give "3d6"); plain numbers are summed and come last.
		public static void AddXdYStrings(List<string> inputStrings, out List<string> outputStrings)
		{
			// dieSizes keeps the order in which each size first appears, and the dictionary holds
			// the running count per size.
			outputStrings = new List<string>();

			List<int> dieSizes = new List<int>();
			Dictionary<int, int> diceCountBySize = new Dictionary<int, int>();
			List<string> otherTerms = new List<string>();
			int iFlatTotal = 0;
			bool bHasFlat = false;

			if (inputStrings != null)
			{
				foreach (string strRaw in inputStrings)
				{
					if (strRaw == null)
						continue;

					string strTerm = strRaw.Trim().ToLowerInvariant();
					if (strTerm.Length == 0)
						continue;

					int iNumber;
					// Whole numbers, signed or not, go into a single flat total.
					if (int.TryParse(strTerm, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out iNumber))
					{
						iFlatTotal += iNumber;
						bHasFlat = true;
						continue;
					}

					int iD = strTerm.IndexOf('d');
					int iCount = 1;
					int iSides;
					// Matches only a bare [count]d[sides]: "d8" is 1d8. Terms such as "1d6+1",
					// "-1d6" or "2d" fail a parse and are passed through unchanged as other terms.
					if (iD >= 0
						&& (iD == 0 || int.TryParse(strTerm.Substring(0, iD), NumberStyles.None, CultureInfo.InvariantCulture, out iCount))
						&& int.TryParse(strTerm.Substring(iD + 1), NumberStyles.None, CultureInfo.InvariantCulture, out iSides))
					{
						if (!diceCountBySize.ContainsKey(iSides))
						{
							diceCountBySize[iSides] = 0;
							dieSizes.Add(iSides);
						}
						diceCountBySize[iSides] += iCount;
						continue;
					}

					otherTerms.Add(strTerm);
				}
			}

			foreach (int iSides in dieSizes)
			{
				outputStrings.Add(diceCountBySize[iSides].ToString() + "d" + iSides.ToString());
			}

			outputStrings.AddRange(otherTerms);

			// Example: ["2d6","1d4","3","1d6","-1"] gives ["3d6","1d4","2"]. A zero flat total is
			// dropped unless nothing else is left, so ["2","-2"] gives ["0"].
			if (bHasFlat && (iFlatTotal != 0 || outputStrings.Count == 0))
			{
				outputStrings.Add(iFlatTotal.ToString());
			}
		}

		/// <summary>
		/// Fills the three numeric placeholders, so "[var1]d6" with 3 becomes "3d6" for later
		/// reading as a formula.
		/// </summary>
		public static string ReplaceVariablesInStringNumber(string strText, int iVar1, int iVar2, int iVar3)
		{
			if (string.IsNullOrEmpty(strText))
				return strText;

			return strText.Replace("[var1]", iVar1.ToString())
				.Replace("[var2]", iVar2.ToString())
				.Replace("[var3]", iVar3.ToString());
		}

		#endregion

		#region --- TABLES ---

		/// <summary>
		/// Tries the name as given, then trimmed and lowered. A null or missing table dictionary
		/// gives null rather than throwing.
		/// </summary>
		public static dmTable GetTableIfExists(string strTableName)
		{
			if (string.IsNullOrEmpty(strTableName) || allTables == null)
				return null;

			dmTable table;
			if (allTables.TryGetValue(strTableName, out table))
				return table;

			string strLower = strTableName.Trim().ToLowerInvariant();
			if (allTables.TryGetValue(strLower, out table))
				return table;

			return null;
		}

		// iBoost skips the lowest slice of a random table, or picks the entry of a sorted one.
		public static string RollOnTable(string strTableName, int iBoost = 0, params string[] seedStrings)
		{
			// Null or empty names return null without logging. Unknown names are logged to the
			// error file but not shown in the game console.
			if (string.IsNullOrEmpty(strTableName))
				return null;

			dmTable table = GetTableIfExists(strTableName);
			if (table == null)
			{
				LogError("Tried to roll on table '" + strTableName + "', and that doesn't exist.", false);
				return null;
			}

			return table.RollOnTable(iBoost, seedStrings);
		}

		// For a sorted table, the entry whose number is iEntry, or the one below the next larger number.
		public static string GetTableEntry(string strTableName, int iEntry, string[] seedStrings = null)
		{
			dmTable table = GetTableIfExists(strTableName);
			if (table == null)
			{
				LogError("Tried to get entry " + iEntry + " of table '" + strTableName + "', and that doesn't exist.", false);
				return null;
			}

			// Empty tables give null before the table is asked for an entry.
			if (table.IsEmpty())
				return null;

			return table.GetEntry(iEntry, seedStrings);
		}

		// The generator goes unused: every table roll uses the shared one.
		public static string GetTableEntry(string strTableName, int iEntry, Random rand, string[] seedStrings = null)
		{
			return GetTableEntry(strTableName, iEntry, seedStrings);
		}

		public static int GetNumberOfTableEntries(string strTableName)
		{
			dmTable table = GetTableIfExists(strTableName);
			// Unknown and empty tables both count as 0 entries.
			if (table == null || table.IsEmpty())
				return 0;

			return table.NumberOfEntries();
		}

		#endregion

		#region --- DIRECTIONS ---

		// Map coordinates: north is -Y.
		public static Vector2 GetVectorFromCompassDirection(CompassDirection dir)
		{
			// Unknown values give Vector2.Zero, which the bounce code treats as having no heading.
			switch (dir)
			{
				case CompassDirection.CD_N: return new Vector2(0, -1);
				case CompassDirection.CD_NE: return new Vector2(1, -1);
				case CompassDirection.CD_E: return new Vector2(1, 0);
				case CompassDirection.CD_SE: return new Vector2(1, 1);
				case CompassDirection.CD_S: return new Vector2(0, 1);
				case CompassDirection.CD_SW: return new Vector2(-1, 1);
				case CompassDirection.CD_W: return new Vector2(-1, 0);
				case CompassDirection.CD_NW: return new Vector2(-1, -1);
			}
			return Vector2.Zero;
		}

		public static CompassDirection GetDirectionFromNormalizedVector(Vector2 vDir)
		{
			// A zero vector has no heading and defaults to north.
			if (vDir.X == 0 && vDir.Y == 0)
				return CompassDirection.CD_N;

			// clockwise angle from north, with north being -Y
			double dAngle = Math.Atan2(vDir.X, -vDir.Y);
			// Works for any length, since the angle ignores scale. North is octant 0, east (1,0)
			// gives pi/2 and octant 2, and west (-1,0) gives octant -2.
			int iOctant = (int)Math.Round(dAngle / (Math.PI / 4.0));
			// Wraps negative octants into 0..7: -2 becomes 6. The cast then takes octant k,
			// counted clockwise from north, as the kth CompassDirection value.
			iOctant = ((iOctant % 8) + 8) % 8;
			return (CompassDirection)iOctant;
		}

		public static CompassDirection GetDirectionFrom(LocValue startLoc, LocValue endLoc)
		{
			return GetDirectionFromNormalizedVector(new Vector2(endLoc.X - startLoc.X, endLoc.Y - startLoc.Y));
		}

		public static string GetDirectionAsStringFrom(LocValue startLoc, LocValue endLoc)
		{
			// Indexes strDirections by the direction's numeric value, so that array must follow
			// the enum order.
			return strDirections[(int)GetDirectionFrom(startLoc, endLoc)];
		}

		public static string GetConversationalDirectionString(LocValue startLoc, LocValue endLoc)
		{
			string strDirection = GetDirectionAsStringFrom(startLoc, endLoc);
			int iDistance = startLoc.DistanceFrom(endLoc);

			// Distance bands: up to 10 is "just to the", 11 to 30 is "to the", and beyond 30 is
			// "far to the".
			if (iDistance <= 10)
				return "just to the " + strDirection;
			if (iDistance <= 30)
				return "to the " + strDirection;
			return "far to the " + strDirection;
		}

		// Clockwise from east on screen (the emitter convention): south is pi/2.
		public static float GetAngleFromCompassDirection(CompassDirection dir)
		{
			Vector2 v = GetVectorFromCompassDirection(dir);
			// Atan2 of the heading vector: north (0,-1) gives -pi/2, east gives 0 and west gives
			// pi.
			return (float)Math.Atan2(v.Y, v.X);
		}

		// A diagonal bounces off the blocked side; a straight heading, or a corner, turns it around.
		public static CompassDirection GetBounceBasedOnCompassDirections(CompassDirection dir, wgWorldData level, WorldTile tile)
		{
			Vector2 v = GetVectorFromCompassDirection(dir);
			int iX = (int)v.X;
			int iY = (int)v.Y;

			if (iX == 0 && iY == 0)
				return dir;

			// For a diagonal, checks the orthogonal neighbour in the X step and the one in the Y
			// step. Example NE (1,-1): if only the east tile is blocked, X flips to NW. If only
			// the north tile is blocked, Y flips to SE. If both or neither are blocked, it
			// reverses to SW.
			if (iX != 0 && iY != 0 && level != null && tile != null)
			{
				bool bSideBlocked = IsTileBlockedForBounce(level.GetTile(tile.Location.X + iX, tile.Location.Y));
				bool bUpDownBlocked = IsTileBlockedForBounce(level.GetTile(tile.Location.X, tile.Location.Y + iY));

				if (bSideBlocked && !bUpDownBlocked)
					iX = -iX;
				else if (bUpDownBlocked && !bSideBlocked)
					iY = -iY;
				else
				{
					iX = -iX;
					iY = -iY;
				}
			}
			else
			{
				// Straight headings, or diagonals without a level or tile to test, simply reverse.
				iX = -iX;
				iY = -iY;
			}

			return GetDirectionFromNormalizedVector(new Vector2(iX, iY));
		}

		private static bool IsTileBlockedForBounce(WorldTile t)
		{
			// Off-map (null) tiles count as blocked, so bounces at the map edge turn back inward.
			return t == null || t.bClipped || t.IsWall();
		}

		#endregion

		#region --- STRINGS ---

		public static string Pluralize(string strWord, int iCount)
		{
			// A count of 1 keeps the word, while 0 or any other count is plural.
			if (string.IsNullOrEmpty(strWord) || iCount == 1)
				return strWord;

			string strLower = strWord.ToLowerInvariant();

			// Suffixes are tested on a lowered copy, but the original letters are kept: "Box"
			// gives "Boxes" and "church" gives "churches".
			if (strLower.EndsWith("s") || strLower.EndsWith("x") || strLower.EndsWith("z") || strLower.EndsWith("ch") || strLower.EndsWith("sh"))
				return strWord + "es";

			// A consonant before 'y' swaps it for "ies" ("city" to "cities"), while "day" becomes
			// "days".
			if (strLower.Length > 1 && strLower.EndsWith("y") && "aeiou".IndexOf(strLower[strLower.Length - 2]) < 0)
				return strWord.Substring(0, strWord.Length - 1) + "ies";

			return strWord + "s";
		}

		// 100 copper make a silver, 100 silver a gold; ^g ^s ^c are the coin icons.
		public static string ConvertIntToCoinString(int iCoppers)
		{
			// Widening to long before Math.Abs keeps int.MinValue from overflowing. Example: 12345
			// splits into 1 gold, 23 silver and 45 copper.
			long lValue = Math.Abs((long)iCoppers);
			long lGold = lValue / 10000;
			long lSilver = (lValue / 100) % 100;
			long lCopper = lValue % 100;

			List<string> parts = new List<string>();
			if (lGold > 0)
				parts.Add("^g" + lGold.ToString());
			if (lSilver > 0)
				parts.Add("^s" + lSilver.ToString());
			// Zero coins still shows "^c0". Denominations that are zero are skipped, so 10000
			// gives "^g1" and -250 gives "-^s2 ^c50".
			if (lCopper > 0 || parts.Count == 0)
				parts.Add("^c" + lCopper.ToString());

			string strCoins = string.Join(" ", parts.ToArray());
			if (iCoppers < 0)
				strCoins = "-" + strCoins;
			return strCoins;
		}

		// '&' is the separator dmDamageModifier.ParseFromString splits on.
		public static void ParseFlagWithString(DamageTypes flag, DamageTypes flagsToCheck, string strName, ref string strOutput)
		{
			if ((flagsToCheck & flag) == 0)
				return;

			if (strOutput == null)
				strOutput = "";

			// A name already in the list is not added twice. Adding "cold" to "fire" gives
			// "fire&cold", and an empty output gets no leading '&'.
			if (strOutput.Split('&').Contains(strName))
				return;

			strOutput = strOutput.Length == 0 ? strName : strOutput + "&" + strName;
		}

		public static int CompareStringsAlphabetic(string a, string b)
		{
			int iResult = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
			// Ordinal, case-insensitive order, reduced to -1, 0 or 1.
			return Math.Sign(iResult);
		}

		// Pronoun markup: [he] [his] [him] [himself] and [He]..., for the subject or else the hero.
		public static string ConvertStringMarkupToWords(string strText, dmCreature subject = null)
		{
			// Text with no '[' is returned untouched without looking up a subject.
			if (string.IsNullOrEmpty(strText) || strText.IndexOf('[') < 0)
				return strText;

			if (subject == null && theGame != null)
				subject = theGame.dungeonMans;

			string strHe, strHis, strHim, strHimself;
			// With no subject and no hero, the neutral "they" forms are used.
			CreatureGender gender = subject != null ? subject.gender : CreatureGender.other;
			switch (gender)
			{
				case CreatureGender.male:
					strHe = "he"; strHis = "his"; strHim = "him"; strHimself = "himself";
					break;
				case CreatureGender.female:
					strHe = "she"; strHis = "her"; strHim = "her"; strHimself = "herself";
					break;
				case CreatureGender.creature:
					strHe = "it"; strHis = "its"; strHim = "it"; strHimself = "itself";
					break;
				default:
					strHe = "they"; strHis = "their"; strHim = "them"; strHimself = "themselves";
					break;
			}

			// Only all-lowercase tags and their first-letter-capital forms are replaced. Something
			// like "[HE]" stays as written.
			strText = strText.Replace("[himself]", strHimself).Replace("[Himself]", CapitalizeFirst(strHimself));
			strText = strText.Replace("[his]", strHis).Replace("[His]", CapitalizeFirst(strHis));
			strText = strText.Replace("[him]", strHim).Replace("[Him]", CapitalizeFirst(strHim));
			strText = strText.Replace("[he]", strHe).Replace("[He]", CapitalizeFirst(strHe));
			return strText;
		}

		private static string CapitalizeFirst(string str)
		{
			if (string.IsNullOrEmpty(str))
				return str;
			return char.ToUpperInvariant(str[0]) + str.Substring(1);
		}

		// Area data colours: "r,g,b", "r,g,b,a" or an XNA colour name.
		public static Color ConvertStringToColor(string strColor)
		{
			if (string.IsNullOrEmpty(strColor))
				return Color.Black;

			// Commas and spaces both separate, so "255,128,0" and "255 128 0 128" are both read as
			// numbers. Any other count of parts goes to the name lookup.
			string[] parts = strColor.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 3 || parts.Length == 4)
			{
				int[] values = new int[parts.Length];
				bool bAllNumbers = true;
				for (int i = 0; i < parts.Length; i++)
				{
					if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
					{
						bAllNumbers = false;
						break;
					}
				}

				if (bAllNumbers)
				{
					if (values.Length == 3)
						return new Color(values[0], values[1], values[2]);
					return new Color(values[0], values[1], values[2], values[3]);
				}
			}

			// Looks up a public static Color property by name, ignoring case, so "cornflowerblue"
			// finds Color.CornflowerBlue.
			PropertyInfo namedColor = typeof(Color).GetProperty(strColor.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (namedColor != null && namedColor.PropertyType == typeof(Color))
				return (Color)namedColor.GetValue(null, null);

			// Unknown colours are logged and fall back to black.
			LogError("Can't read the color '" + strColor + "'.");
			return Color.Black;
		}

		public static string GetPositionNumStNdRdTh(int iNumber)
		{
			// Uses the last two digits of the absolute value: 11, 12, 13 and 111 take "th", while
			// 21 gives "21st", 102 gives "102nd" and -1 gives "-1st".
			int iLastTwo = Math.Abs(iNumber) % 100;
			string strSuffix;

			if (iLastTwo >= 11 && iLastTwo <= 13)
				strSuffix = "th";
			else
			{
				switch (iLastTwo % 10)
				{
					case 1: strSuffix = "st"; break;
					case 2: strSuffix = "nd"; break;
					case 3: strSuffix = "rd"; break;
					default: strSuffix = "th"; break;
				}
			}

			return iNumber.ToString() + strSuffix;
		}

		public static string GetStatName(CharacterStat stat)
		{
			switch (stat)
			{
				case CharacterStat.STAT_Stremf: return "Stremf";
				case CharacterStat.STAT_Skills: return "Skills";
				case CharacterStat.STAT_Science: return "Science";
				case CharacterStat.STAT_Cyriro: return "Cyriro";
			}
			// Stats without a name here show their enum name.
			return stat.ToString();
		}

		// The selector steps through 0..4, so a value past the named ones shows as "Other".
		public static string GetGenderDescription(CreatureGender gender)
		{
			switch (gender)
			{
				case CreatureGender.male: return "Male";
				case CreatureGender.female: return "Female";
				case CreatureGender.creature: return "Creature";
			}
			return "Other";
		}

		public static string GetPsychomansyStringsFromRank(int iRank)
		{
			// Rank bands: 0 or below, 1 to 3, 4 to 7, 8 to 11, 12 to 15, and 16 or more.
			if (iRank <= 0)
				return "Dabbler";
			if (iRank < 4)
				return "Novice";
			if (iRank < 8)
				return "Adept";
			if (iRank < 12)
				return "Mentalist";
			if (iRank < 16)
				return "Mindbender";
			return "Psychomanser Supreme";
		}

		public static string GetGentlemansStringsFromRank(int iRank)
		{
			// Same bands as the psychomansy ranks.
			if (iRank <= 0)
				return "Ruffian";
			if (iRank < 4)
				return "Polite Company";
			if (iRank < 8)
				return "Dapper Gentlemans";
			if (iRank < 12)
				return "Distinguished Gentlemans";
			if (iRank < 16)
				return "Southern Gentlemans";
			return "Gentlemans Supreme";
		}

		// With no perk of the hero granting the feature, shortDesc stays null and the sheet leaves it out.
		public static void GetTextDescriptionForClassFeature(ClassFeatures feature, ref string description, ref string shortDesc)
		{
			// An undefined value leaves both refs as the caller passed them.
			if (!Enum.IsDefined(typeof(ClassFeatures), feature))
				return;

			// The feature's value is used as a bit mask against each perk's granted features.
			ulong ulBit = (ulong)feature;
			description = SplitNameIntoWords(feature.ToString());

			if (theGame == null || theGame.dungeonMans == null)
				return;

			foreach (dmPerk perk in theGame.dungeonMans.GetPerks())
			{
				// Perks are scanned in order. A granting perk's sheet name overwrites the
				// description, and the first granting perk with a sheet description ends the scan.
				if ((perk.classFeaturesGranted & ulBit) == 0)
					continue;

				if (!string.IsNullOrEmpty(perk.strCharacterSheetName))
					description = perk.strCharacterSheetName;

				if (!string.IsNullOrEmpty(perk.strCharacterSheetDescription))
				{
					shortDesc = perk.strCharacterSheetDescription;
					return;
				}
			}
		}

		/// <summary>
		/// Splits on underscores and capitalises each word: "SOME_FEATURE" gives "Some Feature".
		/// </summary>
		private static string SplitNameIntoWords(string strName)
		{
			string[] words = strName.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < words.Length; i++)
			{
				words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1).ToLowerInvariant();
			}
			return string.Join(" ", words);
		}

		// Word chains: each word maps to the words seen after it; "" keys the words that start a text.
		public static void MakeComedyMarkovFromList(List<string> flavorTexts, List<string> descriptionTexts)
		{
			// Both chains are rebuilt from scratch, replacing whatever the previous call built.
			allFlavorTextAsMarkovDictionary = BuildMarkovDictionary(flavorTexts);
			allItemDescriptionsAsMarkovDictionary = BuildMarkovDictionary(descriptionTexts);
		}

		private static Dictionary<string, List<string>> BuildMarkovDictionary(List<string> texts)
		{
			Dictionary<string, List<string>> chain = new Dictionary<string, List<string>>();
			if (texts == null)
				return chain;

			foreach (string strText in texts)
			{
				if (string.IsNullOrEmpty(strText))
					continue;

				// Repeated followers are kept, so a follower picked at random comes up as often as
				// it appeared. Example: "a b a c" gives "" to [a], a to [b, c] and b to [a].
				string[] words = strText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				string strPrevious = "";
				foreach (string strWord in words)
				{
					List<string> followers;
					if (!chain.TryGetValue(strPrevious, out followers))
					{
						followers = new List<string>();
						chain[strPrevious] = followers;
					}
					followers.Add(strWord);
					strPrevious = strWord;
				}
			}

			return chain;
		}

		public static void UpdateStringViaPlayerInput(ref string strText)
		{
			if (strText == null)
				strText = "";

			dmInput input = theGame.theInput;

			// Backspace takes the whole update: no character is added in the same call, and an
			// empty string stays empty without a sound.
			if (input.ExecutedActions.Contains(ActionButton.Backspace))
			{
				if (strText.Length > 0)
				{
					strText = strText.Substring(0, strText.Length - 1);
					dmAudio.PlayUIFX("textbox_remove");
				}
				return;
			}

			char ch = input.GetSingleCharacter();
			// '\0' means no character was typed this call.
			if (ch != '\0')
			{
				strText += ch.ToString();
				dmAudio.PlayUIFX("textbox_add");
			}
		}

		#endregion

		#region --- SORTING ---

		public static Int32 SortBlueprints(dmBlueprintData x, dmBlueprintData y)
		{
			// Null names sort as empty strings, so they come first.
			return CompareStringsAlphabetic(x.strNameOfCraftedItem ?? "", y.strNameOfCraftedItem ?? "");
		}

		public static Int32 SortHammerUnlocksByFriendlyName(HammerUnlockData x, HammerUnlockData y)
		{
			return CompareStringsAlphabetic(x.strFriendlyName ?? "", y.strFriendlyName ?? "");
		}

		public static Int32 SortMonsterKnowledgeByRank(dmMonsterKnowledge x, dmMonsterKnowledge y)
		{
			// Lower rank first, and names break ties.
			if (x.iSortingRank < y.iSortingRank)
				return -1;
			else if (x.iSortingRank > y.iSortingRank)
				return 1;

			return CompareStringsAlphabetic(x.strFriendlyName ?? "", y.strFriendlyName ?? "");
		}

		public static Int32 SortCharacterClasses(dmObject a, dmObject b)
		{
			dmCharacterClass x = a as dmCharacterClass;
			dmCharacterClass y = b as dmCharacterClass;

			// Objects that aren't classes go last. Two of them compare equal.
			if (x == null || y == null)
				return (x == null ? 1 : 0) - (y == null ? 1 : 0);

			// Display-only classes sort after playable ones, then lower difficulty comes first,
			// then by name, falling back to the object's Name.
			if (x.bDisplayOnlyClassNotImplemented != y.bDisplayOnlyClassNotImplemented)
				return x.bDisplayOnlyClassNotImplemented ? 1 : -1;

			if (x.difficulty != y.difficulty)
				return x.difficulty < y.difficulty ? -1 : 1;

			return CompareStringsAlphabetic(x.strClassName ?? x.Name ?? "", y.strClassName ?? y.Name ?? "");
		}

		public static Int32 SortMasteriesByProgression(dmObject a, dmObject b)
		{
			dmMastery x = a as dmMastery;
			dmMastery y = b as dmMastery;

			if (x == null || y == null)
				return (x == null ? 1 : 0) - (y == null ? 1 : 0);

			// More points spent comes first, then masteries whose prerequisites are met, then by
			// name.
			if (x.iPointsSpentByPlayer != y.iPointsSpentByPlayer)
				return x.iPointsSpentByPlayer > y.iPointsSpentByPlayer ? -1 : 1;

			if (x.bPrerequisitesMet != y.bPrerequisitesMet)
				return x.bPrerequisitesMet ? -1 : 1;

			return CompareStringsAlphabetic(x.strMasteryName ?? x.Name ?? "", y.strMasteryName ?? y.Name ?? "");
		}

		#endregion

		#region --- GEOMETRY ---

		// A tile that only sets X and Y of its rectangle keeps this 64x64 size.
		public static readonly Rectangle texRectEmptyDefault = new Rectangle(0, 0, 64, 64);

		public static Rectangle Vec2TileRect(Vector2 vTopLeft)
		{
			// Float coordinates are truncated toward zero, and the size is always 64x64.
			return new Rectangle((int)vTopLeft.X, (int)vTopLeft.Y, 64, 64);
		}

		public static float Deg2Rad(float fDegrees)
		{
			// 180 degrees gives pi.
			return fDegrees * (float)(Math.PI / 180.0);
		}

		// Y points down the screen, so a positive angle turns clockwise.
		public static Vector2 RotateVector(Vector2 v, float fRadians)
		{
			// Example: (1,0) turned by pi/2 gives (0,1), which points down the screen.
			double dCos = Math.Cos(fRadians);
			double dSin = Math.Sin(fRadians);
			return new Vector2((float)(v.X * dCos - v.Y * dSin), (float)(v.X * dSin + v.Y * dCos));
		}

		public static Vector2 NLerp(Vector2 a, Vector2 b, float t)
		{
			Vector2 vBlend = Vector2.Lerp(a, b, t);
			// A zero blend, as between opposite unit vectors at t 0.5, is returned as is, since
			// normalising a zero vector divides by zero.
			if (vBlend.X == 0 && vBlend.Y == 0)
				return vBlend;
			return Vector2.Normalize(vBlend);
		}

		public static Vector2 ConvertVectorToTileMovementVector(Vector2 v)
		{
			// Rounds each axis to whole steps: a unit diagonal (0.707,-0.707) gives (1,-1).
			// Math.Round sends exact halves to even, so 0.5 gives 0.
			return new Vector2((float)Math.Round(v.X), (float)Math.Round(v.Y));
		}

		public static bool SegmentIntersectSegment(LineSegment a, LineSegment b, ref Vector2 vIntersection)
		{
			Vector2 r = a.End - a.Start;
			Vector2 s = b.End - b.Start;
			// Parallel or collinear segments give a near-zero cross product and count as no hit.
			// vIntersection is only written on a hit.
			float fDenominator = r.X * s.Y - r.Y * s.X;

			if (Math.Abs(fDenominator) < PRETTY_MUCH_ZERO)
				return false;

			Vector2 qp = b.Start - a.Start;
			// t is the fraction along a and u the fraction along b. Both must lie in 0..1.
			// Example: a (0,0)-(2,0) and b (1,-1)-(1,1) give t = u = 0.5, hitting at (1,0).
			float t = (qp.X * s.Y - qp.Y * s.X) / fDenominator;
			float u = (qp.X * r.Y - qp.Y * r.X) / fDenominator;

			if (t < 0 || t > 1 || u < 0 || u > 1)
				return false;

			vIntersection = a.Start + r * t;
			return true;
		}

		public static bool SegmentIntersectRectangle(ref Vector2 vMin, ref Vector2 vMax, LineSegment ls)
		{
			// The corners may come in either order. The ref parameters are only read.
			float fMinX = Math.Min(vMin.X, vMax.X);
			float fMaxX = Math.Max(vMin.X, vMax.X);
			float fMinY = Math.Min(vMin.Y, vMax.Y);
			float fMaxY = Math.Max(vMin.Y, vMax.Y);

			float dx = ls.End.X - ls.Start.X;
			float dy = ls.End.Y - ls.Start.Y;
			float tEnter = 0f;
			float tExit = 1f;

			// Clips the segment's 0..1 range against each edge in turn: negative p marks an
			// entering edge, positive p an exiting one.
			float[] p = { -dx, dx, -dy, dy };
			float[] q = { ls.Start.X - fMinX, fMaxX - ls.Start.X, ls.Start.Y - fMinY, fMaxY - ls.Start.Y };

			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					// parallel to this edge: outside it means no hit at all
					if (q[i] < 0)
						return false;
				}
				else
				{
					float t = q[i] / p[i];
					if (p[i] < 0)
					{
						if (t > tExit)
							return false;
						if (t > tEnter)
							tEnter = t;
					}
					else
					{
						if (t < tEnter)
							return false;
						if (t < tExit)
							tExit = t;
					}
				}
			}

			// True if any part of the segment lies in or on the rectangle. Example: (-1,1)-(3,1)
			// against (0,0)-(2,2) clips to 0.25..0.75 and hits.
			return tEnter <= tExit;
		}

		#endregion

		#region --- DIRECTORIES AND FILES ---

		// Holds settings.ini, keybinds.txt, content_errors.txt, modcontent/ and the save0..save9 slots.
		public static string GetBaseDirectory()
		{
			// The "Dungeonmans" folder under the user's Personal folder is created on demand. The
			// trailing separator lets callers append file names directly.
			string strBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dungeonmans") + Path.DirectorySeparatorChar;

			if (!Directory.Exists(strBase))
				Directory.CreateDirectory(strBase);

			return strBase;
		}

		public static string GetSaveDirectory(int iSaveSlot)
		{
			// Slot 3 gives ".../Dungeonmans/save3/", created if missing.
			string strSlot = GetBaseDirectory() + "save" + iSaveSlot.ToString() + Path.DirectorySeparatorChar;

			if (!Directory.Exists(strSlot))
				Directory.CreateDirectory(strSlot);

			return strSlot;
		}

		public static bool IsFileLocked(FileInfo file)
		{
			FileStream stream = null;
			try
			{
				// Asks for exclusive read-write access, so any other open handle makes the open
				// fail.
				stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (FileNotFoundException)
			{
				return false;
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
			return false;
		}

		public static void LogError(string strError, bool bShowInConsole = true)
		{
			if (strError == null)
				strError = "(null error)";

			// Each distinct message is logged once, and repeats of a text already in
			// uniqueLoggedErrors stop here.
			if (!uniqueLoggedErrors.Add(strError))
				return;

			Console.WriteLine("ERROR: " + strError);

			try
			{
				// The line gets a sortable invariant timestamp. Disk errors are swallowed so that
				// logging itself doesn't throw.
				File.AppendAllText(GetBaseDirectory() + "content_errors.txt", DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + strError + Environment.NewLine);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}

			if (bShowInConsole && theGame != null && theGame.consoleMessages != null)
			{
				try
				{
					theGame.AddStringToConsole("^1" + strError + "^7");
				}
				catch (NullReferenceException)
				{
					// before the first frame there is no game time to stamp the console line with
				}
			}
		}

		// Debug: a CSV whose first row holds the def keys and first column the modifier names.
		public static void Debug_ParseCSVForMagicModifiers(string strBaseFileName, string strExportFileName)
		{
			// Fewer than two rows means there is no data below the header, and nothing is written.
			List<string[]> rows = Debug_ReadCSV(GetBaseDirectory() + strBaseFileName + ".txt");
			if (rows.Count < 2)
				return;

			string[] header = rows[0];
			StringBuilder sb = new StringBuilder();

			for (int r = 1; r < rows.Count; r++)
			{
				string[] row = rows[r];
				if (row.Length == 0 || string.IsNullOrEmpty(row[0].Trim()))
					continue;

				sb.AppendLine(row[0].Trim().ToLowerInvariant());
				sb.AppendLine("{");
				sb.AppendLine("\tclass dmMagicModifier");
				// Cells past the header width are ignored, and empty keys or values are skipped.
				// Example: header "name,element" and row "Flaming,fire" give a "flaming" block
				// with the line element "fire".
				for (int c = 1; c < row.Length && c < header.Length; c++)
				{
					string strKey = header[c].Trim().ToLowerInvariant();
					string strValue = row[c].Trim();
					if (strKey.Length == 0 || strValue.Length == 0)
						continue;
					// Double quotes in values become apostrophes so they can't end the quoted
					// value early.
					sb.AppendLine("\t" + strKey + " \"" + strValue.Replace("\"", "'") + "\"");
				}
				sb.AppendLine("}");
				sb.AppendLine();
			}

			File.WriteAllText(GetBaseDirectory() + strExportFileName + ".txt", sb.ToString());
		}

		// Debug: a CSV of backer texts, one per row, made into a chart of weight-1 entries.
		public static void Debug_ParseCSVForWallOfText(string strBaseFileName, string strExportFileName)
		{
			List<string[]> rows = Debug_ReadCSV(GetBaseDirectory() + strBaseFileName + ".txt");

			StringBuilder sb = new StringBuilder();
			HashSet<string> seenTexts = new HashSet<string>();

			sb.AppendLine(strExportFileName.ToLowerInvariant());
			sb.AppendLine("{");
			foreach (string[] row in rows)
			{
				// Every row, the first included, is joined into one text: the cells "Hello" and "
				// world" give "Hello world".
				string strText = string.Join(" ", row.Select(cell => cell.Trim()).Where(cell => cell.Length > 0).ToArray());
				strText = strText.Replace("\"", "'");
				// a def can't hold the same key twice
				if (strText.Length == 0 || !seenTexts.Add(strText))
					continue;
				sb.AppendLine("\t\"" + strText + "\" 1");
			}
			sb.AppendLine("}");

			File.WriteAllText(GetBaseDirectory() + strExportFileName + ".txt", sb.ToString());
		}

		private static List<string[]> Debug_ReadCSV(string strPath)
		{
			List<string[]> rows = new List<string[]>();

			foreach (string strLine in File.ReadAllLines(strPath))
			{
				List<string> cells = new List<string>();
				StringBuilder sbCell = new StringBuilder();
				bool bInQuotes = false;

				// Each line is split on its own, so a quoted field can't span lines. Commas inside
				// quotes stay in the cell, and a doubled quote inside quotes yields one quote:
				// a,"b,c","d""e" gives a, then b,c, then d"e.
				for (int i = 0; i < strLine.Length; i++)
				{
					char c = strLine[i];
					if (c == '"')
					{
						if (bInQuotes && i + 1 < strLine.Length && strLine[i + 1] == '"')
						{
							sbCell.Append('"');
							i++;
						}
						else
							bInQuotes = !bInQuotes;
					}
					else if (c == ',' && !bInQuotes)
					{
						cells.Add(sbCell.ToString());
						sbCell.Length = 0;
					}
					else
						sbCell.Append(c);
				}
				cells.Add(sbCell.ToString());

				rows.Add(cells.ToArray());
			}

			return rows;
		}

		#endregion
	}
}
