/*
 * A static registry of everything a campaign has to remember across heroes and overworld rerolls.
 * It holds the overworld locations keyed by integer id, quests and menaces, records of past
 * heroes, dropped renown items, per-map script variables, the randomised names of unidentified
 * consumables, and academy and museum progress. It also stores hotkey bindings, class unlock flags
 * and a chroma bitmask. Most members are public static fields that other code reads and writes
 * directly. ClearGazetteer must run before most methods, because it stores the game reference they
 * use. Script variables and map-script save data go through the private scriptVarsByMap table,
 * which InitializeScriptVars creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans {
	public static class dmGazetteer {
		/// <summary>
		/// Location entries (towns and dungeons) keyed by id. Ids normally come from
		/// iLocationIDIndex. GenerateDungeonEntryForLocation can also insert an entry under a
		/// forced id, and UpdateGatewayStatusOnOverworldLoad deletes flagged dungeon entries.
		/// Inserts use Dictionary.Add, so a second entry under a key already in use throws.
		/// </summary>
		public static Dictionary<int, GazetteerLocationEntry> locationDictionary = new Dictionary<int, GazetteerLocationEntry> ();
		/// <summary>
		/// Next sequential location id. It is reset to 0 by ClearGazetteer and by
		/// TransferGazetteerToNewOverworldButKeepAcademy. Forced ids do not advance it, so callers
		/// that force an id must keep it clear of ids this counter will hand out later.
		/// </summary>
		public static int iLocationIDIndex;
		/// <summary>
		/// Records of every hero the campaign has produced. They are filtered by career status,
		/// academy acceptance and death location by the query methods near the end of the class.
		/// </summary>
		public static List<RecordOfPlayerCharacter> pcList = new List<RecordOfPlayerCharacter> ();
		public static List<dmQuest> questList = new List<dmQuest> ();
		/// <summary>
		/// Quests the current hero has accepted. Only this list is scanned when creatures die or
		/// items are collected; questList holds every quest whether or not it was accepted.
		/// </summary>
		public static List<dmQuest> heroCurrentQuestList = new List<dmQuest> ();
		/// <summary>
		/// Candidate menaces built by GenerateFreshUnusedMenacesList. Picking a menace copies it
		/// into usedMenaces but does not remove it from here, so the same menace can be picked
		/// again.
		/// </summary>
		public static List<dmMenace> unusedMenaces;
		public static List<dmMenace> usedMenaces;
		public static List<dmUnidentifiedItemDescriptor> allRandomItemIDs = new List<dmUnidentifiedItemDescriptor> ();
		/// <summary>
		/// Thirty slots are allocated in the static constructor, but the lists inside them are not
		/// created there.
		/// </summary>
		public static List<string>[] encounterListByDifficulty;
		/// <summary>
		/// Set only by ClearGazetteer. Every method that dereferences it needs ClearGazetteer to
		/// have run first. A few methods use dmUtilities.theGame instead.
		/// </summary>
		static dmGame theGame;

		public static int iGlobalNextActorID;
		public static int iGlobalNextItemID;
		public static int numberOfHeroDeaths;
		public static int iNumTimesDreadCyriroKilled;

		/// <summary>
		/// Experience totals indexed by level, filled in the static constructor.
		/// </summary>
		public static int[] RequiredExperienceToLevel;
		/// <summary>
		/// Base experience for killing a monster, indexed by monster level.
		/// GetXPValueForMonsterWhenKilledByKiller clamps the level into this array's range.
		/// </summary>
		public static int[] BaseXPRewardForMonsterLevel;
		public static AcademyProgressData academyProgress;
		public static Queue<string> academyRewardsInfo = new Queue<string>();
		/// <summary>
		/// Not created in this class. AddItemToAcademyAwardChest appends to it, so it must be
		/// assigned before academy rewards are generated.
		/// </summary>
		public static List<dmItem> itemsInAwardChest;
		public static bool bNecromansyUnlocked;
		public static bool bBannermansUnlocked;
		public static bool bSouthernGentlemansUnlocked;
		public static bool bStellarAnvilRevealed;
		public static bool bStarshardDiscovered;
		public static bool bGrimdarkDarkmansUnlocked;
		public static bool bDisintegralCalculusUnlocked;
		public static bool bKingOfBattleUnlocked;
		public static bool bDreadSpireRevealed;
		/// <summary>
		/// Used as a value. The static constructor calls Invalidate on it without ever creating an
		/// instance.
		/// </summary>
		public static LocValue stellarAnvilLocation;
		/// <summary>
		/// One entry per MonsterKnowledgeEnum value, indexed by the enum cast to int. The
		/// academy-wide fields (iKnowledgePoints, iCurrentKnowledgeRank) are kept apart from the
		/// hero's working copy (iHero_*).
		/// </summary>
		public static dmMonsterKnowledge[] academyMonsterKnowledge;
		/// <summary>
		/// Three tips per archetype, keyed by the lowercased first column of the tips file.
		/// </summary>
		public static Dictionary<string, string[]> protipsDictionary;
		public static Dictionary<MonsterKnowledgeEnum, string> monsterKnowledgeEnumToFriendlyName;
		public static bool bPricelessArtifactDroppedButNotTurnedIn;
		/// <summary>
		/// Five counters. Slot 0 corresponds to AcademyUnlocksEnum value 13, and slot 4 to value
		/// 17.
		/// </summary>
		public static int[] museumIdentifiedItemsCount;
		/// <summary>
		/// Cache for SortListOfMonsterKnowledges. Null means it must be rebuilt.
		/// </summary>
		public static List<dmMonsterKnowledge> sortedMonsterKnowledgeList;
		public static bool[] academyBookstandsLooted;
		public static bool bGatekeeperGurlakDead;
		public static bool bGatekeeperSqueekyDead;
		public static bool bGatekeeperCatastrophusDead;
		public static bool bGatekeeperAsramDead;
		/// <summary>
		/// Filled by TransferGazetteerToNewOverworldButKeepAcademy with the location entries
		/// flagged to survive a world wipe. Each call replaces the list.
		/// </summary>
		public static List<GazetteerLocationEntry> playerMadeTownsToSaveBetweenWorldRerolls;
		public static bool scroboss_bHasStartedQuest;
		public static int scroboss_iPoofsDelivered;
		public static bool scroboss_bHasFinishedQuest;
		public static bool bFiniteDungeonPortalCreated;
		public static bool bIronmansMode;
		/// <summary>
		/// Modifiers keyed by the id AddNewDungeonModifier picks. Dungeon entries refer to them
		/// through iModDataId.
		/// </summary>
		public static Dictionary<int, dmDungeonModifier> allDungeonModifiers;
		public static List<RecordOfDroppedRenownItem> allDroppedRenownItems;
		/// <summary>
		/// Written into every new dropped-renown record as the place the item was lost.
		/// </summary>
		public static int idOfLocationOfMostRecentDeath;
		public static List<dmBirdEgg> eggsStoredAtAcademy;


		/// <summary>
		/// Map save name, then variable name, then variable. It stays null until
		/// InitializeScriptVars runs; ClearGazetteer and ReadMapScriptVars both call it.
		/// </summary>
		private static Dictionary<string, Dictionary<string, dmScriptVar>> scriptVarsByMap;
		/// <summary>
		/// Discards every script variable of every map by replacing the whole table.
		/// </summary>
		public static void InitializeScriptVars() {
			scriptVarsByMap = new Dictionary<string, Dictionary<string, dmScriptVar>>();
		}

		/// <summary>
		/// Creates the per-map table and the variable on first use, so the result is never null.
		/// Setters use it; getters use GetWithoutCreateScriptVar_Internal so that a read never adds
		/// entries.
		/// </summary>
		private static dmScriptVar GetOrCreateMapVarInternal(string strMapSaveName, string strName) {
			if (!scriptVarsByMap.ContainsKey(strMapSaveName)) {
				scriptVarsByMap[strMapSaveName] = new System.Collections.Generic.Dictionary<string, dmScriptVar>();
			}

			Dictionary<string, dmScriptVar> varList = scriptVarsByMap[strMapSaveName];

			dmScriptVar desiredVar = null;
			varList.TryGetValue(strName, out desiredVar);
			if (desiredVar == null) {
				desiredVar = new dmScriptVar();
				varList[strName] = desiredVar;
			}

			return desiredVar;
		}

		/// <summary>
		/// A null or empty map name means the level currently loaded, taken from
		/// theGame.theCurrentLevel.saveName. The same default applies to every setter and getter
		/// below.
		/// </summary>
		public static void SetMapScriptVar_Int(string strName, int iValue, string strMapSaveName = null, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none) {
			if (string.IsNullOrEmpty(strMapSaveName)) {
				strMapSaveName = theGame.theCurrentLevel.saveName;
			}
			GetOrCreateMapVarInternal(strMapSaveName, strName).SetValue(iValue, action);
		}


		public static void SetMapScriptVar_Float(string strName, float fValue, string strMapSaveName = null, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none) {
			if (string.IsNullOrEmpty( strMapSaveName )) {
				strMapSaveName = theGame.theCurrentLevel.saveName;
			}
			GetOrCreateMapVarInternal(strMapSaveName, strName).SetValue(fValue, action);
		}


		public static void SetMapScriptVar_String(string strName, string sValue, string strMapSaveName = null, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none) {
			if (string.IsNullOrEmpty(strMapSaveName)) {
				strMapSaveName = theGame.theCurrentLevel.saveName;
			}
			GetOrCreateMapVarInternal(strMapSaveName, strName).SetValue(sValue, action);
		}

		/// <summary>
		/// Returns null in three cases: the map has no table, the variable is missing, or the
		/// variable's stored type differs from the requested one. A type mismatch also writes an
		/// error line to the game log using the log's ^ colour codes.
		/// </summary>
		private static object GetWithoutCreateScriptVar_Internal(string strMapSaveName, string strName, dmScriptVar.EVarFlags_Type e) {
			if (!scriptVarsByMap.ContainsKey( strMapSaveName)) {
				return null;
			}

			System.Collections.Generic.Dictionary<string, dmScriptVar> varList = scriptVarsByMap[strMapSaveName];

			dmScriptVar desiredVar = null;
			varList.TryGetValue(strName, out desiredVar);
			if (desiredVar == null) {
				return null;
			}

			if (desiredVar.flagType != e) {
				dmUtilities.theGame.AddStringToLog("^1SCRIPT ERROR: Requested map var '" + strName + "' from '" + strMapSaveName + "' as " + e.ToString() + ", but it is actually a " + desiredVar.flagType.ToString() + "^7");
				return null;
			}

			return desiredVar.GetValue();
		}

		/// <summary>
		/// A missing variable and a stored 0 both come back as 0. Callers that need to tell them
		/// apart have to use the string getter or track existence themselves.
		/// </summary>
		public static int GetMapScriptVar_Int(string strName, string strMapSaveName = null) {
			if ( string.IsNullOrEmpty(strMapSaveName)) {
				strMapSaveName = theGame.theCurrentLevel.saveName;
			}

			object obj = GetWithoutCreateScriptVar_Internal(strMapSaveName, strName, dmScriptVar.EVarFlags_Type.var_int);
			if (obj == null) {
				return 0;
			}

			return (int)obj;
		}

		/// <summary>
		/// A missing variable or a type mismatch returns 0.0f.
		/// </summary>
		public static float GetMapScriptVar_Float(string strName, string strMapSaveName = null) {
			if (string.IsNullOrEmpty(strMapSaveName)) {
				strMapSaveName = theGame.theCurrentLevel.saveName;
			}

			object obj = GetWithoutCreateScriptVar_Internal(strMapSaveName, strName, dmScriptVar.EVarFlags_Type.var_float);
			if (obj == null) {
				return 0.0f;
			}

			return (float)obj;
		}

		/// <summary>
		/// Unlike the numeric getters, there is no fallback value: a missing or wrongly typed
		/// variable returns null.
		/// </summary>
		public static string GetMapScriptVar_String(string strName, string strMapSaveName = null) {
			if (string.IsNullOrEmpty(strMapSaveName)) {
				strMapSaveName = theGame.theCurrentLevel.saveName;
			}

			object obj = GetWithoutCreateScriptVar_Internal(strMapSaveName, strName, dmScriptVar.EVarFlags_Type.var_string);
			return (string)obj;
		}

		/// <summary>
		/// Save layout: scriptvarbymapcount; then for map i, m_i (map name) and c_i (variable
		/// count); then for each variable j, key_j followed by the variable's own elements. For
		/// example, one map with two variables writes the count 1, m_0, c_0 = 2, key_0, the first
		/// variable's elements, key_1, and the second variable's elements.
		/// </summary>
		public static void WriteMapScriptVars(EvlatroWriter_XML w) {
			// A missing table and an empty table are saved the same way, so both load back as an
			// empty table.
			if (scriptVarsByMap == null || scriptVarsByMap.Count == 0) {
				w.WriteElementString("scriptvarbymapcount", "0");
				return;
			}

			int iCount = scriptVarsByMap.Count;
			w.WriteElementString("scriptvarbymapcount", iCount.ToString() );

			int iCountIter = 0;
			foreach (KeyValuePair<string, System.Collections.Generic.Dictionary<string, dmScriptVar>> keyValuePair in scriptVarsByMap) {
				// Write the map key name
				w.WriteElementString("m_" + iCountIter.ToString(), keyValuePair.Key);

				Dictionary<string, dmScriptVar> dictionary = keyValuePair.Value;

				// Write the count of keys
				w.WriteElementString("c_" + iCountIter.ToString(), dictionary.Count.ToString());

				// Write a key and dmScriptVar for each entry
				int iSubCountIter = 0;
				foreach (KeyValuePair<string, dmScriptVar> subPair in dictionary) {
					w.WriteElementString("key_" + iSubCountIter.ToString(), subPair.Key);
					subPair.Value.WriteToSaveGame(w);

					iSubCountIter++;
				}
				iCountIter++;
			}
		}

		/// <summary>
		/// Reads the elements strictly in the order WriteMapScriptVars wrote them. The element
		/// names m_, c_ and key_ are not checked, so the reader must be positioned on the map-count
		/// element. Every existing variable is discarded first, and a map name that appears twice
		/// keeps only its last table.
		/// </summary>
		public static void ReadMapScriptVars(XmlReader r) {
			InitializeScriptVars();

			int iMapCount = r.ReadElementContentAsInt();
			for(int iMapIter = 0; iMapIter < iMapCount;  iMapIter++) {
				string strMapKey = r.ReadElementContentAsString();
				int iCount = r.ReadElementContentAsInt();

				System.Collections.Generic.Dictionary<string, dmScriptVar> importedDictionary = new System.Collections.Generic.Dictionary<string, dmScriptVar>();
				for (int i = 0; i < iCount; i++) {
					string strKey = r.ReadElementContentAsString();
					dmScriptVar newVar = new dmScriptVar();
					// Each variable consumes its own elements from the reader. This must finish
					// before the next key is read, or the positions fall out of step.
					newVar.ReadFromSaveGame(r, theGame);
					importedDictionary[strKey] = newVar;
				}

				scriptVarsByMap[strMapKey] = importedDictionary;
			}
		}

		/// <summary>
		/// Console command form: the command word first, then the name, then the value. The value
		/// is always stored as a string in the current map.
		/// </summary>
		public static void Debug_SetVarForCurrentMap(string[] parsedCommands) {

			if (parsedCommands.Length < 3) {
				dmUtilities.theGame.AddStringToConsole("Please define a variable and a value.");
				return;
			}

			SetMapScriptVar_String(parsedCommands[1], parsedCommands[2]);
			dmUtilities.theGame.AddStringToConsole("Done");
		}

		/// <summary>
		/// A variable stored as an int or float logs a type error. The console then shows "Value: "
		/// followed by nothing, because concatenating a null string adds no text.
		/// </summary>
		public static void Debug_GetVarForCurrentMap(string[] parsedCommands) {
			if (parsedCommands.Length < 2) {
				dmUtilities.theGame.AddStringToConsole("Please define a variable.");
				return;
			}

			string val = GetMapScriptVar_String(parsedCommands[1]);

			dmUtilities.theGame.AddStringToConsole("Value: " + val);
		}


		/// <summary>
		/// Fifty archetype names, one per hotbar slot. Index = slot − 1, and an empty string means
		/// the slot is free.
		/// </summary>
		static string[] PowerHotkeys;
		/// <summary>
		/// Runs once before the class is first used. It fills the lookup tables and the collections
		/// that ClearGazetteer may not reset, such as the experience tables and the
		/// chroma-independent arrays.
		/// </summary>
		static dmGazetteer() {
			PowerHotkeys = new string[50];

			for (int i = 0; i < 50; i++) {
				PowerHotkeys[i] = "";
			}

			encounterListByDifficulty = new List<string>[30];
			academyProgress = new AcademyProgressData();

			// Sixteen totals for indices 0–15, strictly increasing from 0 to 99999999.
			RequiredExperienceToLevel = new int[16];
			RequiredExperienceToLevel[0] = 0;
			RequiredExperienceToLevel[1] = 120;
			RequiredExperienceToLevel[2] = 425;
			RequiredExperienceToLevel[3] = 1260;
			RequiredExperienceToLevel[4] = 3360;
			RequiredExperienceToLevel[5] = 7660;
			RequiredExperienceToLevel[6] = 14460;
			RequiredExperienceToLevel[7] = 25460;
			RequiredExperienceToLevel[8] = 48260;
			RequiredExperienceToLevel[9] = 88260;
			RequiredExperienceToLevel[10] = 120000;
			RequiredExperienceToLevel[11] = 200000;
			RequiredExperienceToLevel[12] = 350000;
			RequiredExperienceToLevel[13] = 600000;
			RequiredExperienceToLevel[14] = 1000000;
			RequiredExperienceToLevel[15] = 99999999;

			// Sixteen base rewards for monster levels 0–15. For example, level 5 gives 50 and
			// level 15 gives 1600.
			BaseXPRewardForMonsterLevel = new int[16];
			BaseXPRewardForMonsterLevel[0] = 0;
			BaseXPRewardForMonsterLevel[1] = 8;
			BaseXPRewardForMonsterLevel[2] = 17;
			BaseXPRewardForMonsterLevel[3] = 24;
			BaseXPRewardForMonsterLevel[4] = 36;
			BaseXPRewardForMonsterLevel[5] = 50;
			BaseXPRewardForMonsterLevel[6] = 68;
			BaseXPRewardForMonsterLevel[7] = 88;
			BaseXPRewardForMonsterLevel[8] = 114;
			BaseXPRewardForMonsterLevel[9] = 160;
			BaseXPRewardForMonsterLevel[10] = 225;
			BaseXPRewardForMonsterLevel[11] = 300;
			BaseXPRewardForMonsterLevel[12] = 400;
			BaseXPRewardForMonsterLevel[13] = 550;
			BaseXPRewardForMonsterLevel[14] = 800;
			BaseXPRewardForMonsterLevel[15] = 1600;


			allDungeonModifiers = new Dictionary<int, dmDungeonModifier>();
			stellarAnvilLocation.Invalidate();

			museumIdentifiedItemsCount = new int[] { 0, 0, 0, 0, 0 };
			academyBookstandsLooted = new bool[] { false, false, false, false };
			allDroppedRenownItems = new List<RecordOfDroppedRenownItem>();
			eggsStoredAtAcademy = new List<dmBirdEgg>();
		}

		/// <summary>
		/// No bounds check: idx must be between 0 and 49. SetPowerHotkey passes slot − 1, so slots
		/// 1–50 are valid.
		/// </summary>
		public static string GetActiveHotkey(int idx) {
			return PowerHotkeys[idx];
		}

		public static void SetActiveHotkey(int idx, string strNew) {
			PowerHotkeys[idx] = strNew;
		}

		/// <summary>
		/// Reads one comma-separated line per MonsterKnowledgeEnum value: the enum name, the
		/// friendly name, three rank thresholds and a sorting rank. All progress is reset to zero.
		/// Afterwards it loads the tab-separated protips file into protipsDictionary.
		/// </summary>
		public static void BuildCleanMonsterKnowledgeRecord() {
			System.IO.StreamReader infile = new System.IO.StreamReader( "Content/MonsterKnowledge/knowledgedata.txt");
			academyMonsterKnowledge = new dmMonsterKnowledge[(int)MonsterKnowledgeEnum.num_monster_knowledge_enums];
			// Clearing the cache makes the next SortListOfMonsterKnowledges call sort the new
			// records.
			sortedMonsterKnowledgeList = null;

			monsterKnowledgeEnumToFriendlyName = new Dictionary<MonsterKnowledgeEnum, string>();
			for (int i = 0; i < (int)MonsterKnowledgeEnum.num_monster_knowledge_enums; i++) {
				dmMonsterKnowledge newMK = new dmMonsterKnowledge();

				// The file needs at least num_monster_knowledge_enums lines, each with six fields.
				// A missing line makes ReadLine return null, and Split on null throws.
				string[] str = infile.ReadLine().Split(',');

				// Records are placed by the parsed name, not by line order, so lines may be in any
				// order. An unknown name throws from Enum.Parse, and a repeated name leaves some
				// other slot null.
				MonsterKnowledgeEnum enumKey = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), str[0]);

				newMK.iCurrentKnowledgeRank = 0;
				newMK.iKnowledgePoints = 0;
				newMK.iHero_KnowledgePoints = 0;
				newMK.iHero_KnowledgeRank = 0;
				newMK.iRequiredKnowledgeForRank = new int[4];
				newMK.strFriendlyName = str[1];

				monsterKnowledgeEnumToFriendlyName[enumKey] = newMK.strFriendlyName;

				newMK.iRequiredKnowledgeForRank[0] = dmUtilities.GetIntValue(str[2]);
				newMK.iRequiredKnowledgeForRank[1] = dmUtilities.GetIntValue(str[3]);
				newMK.iRequiredKnowledgeForRank[2] = dmUtilities.GetIntValue(str[4]);
				// The top threshold is int.MaxValue. ProcessAddedMonsterKnowledge needs points
				// strictly greater than the threshold, so a hero at rank 3 can never rank up
				// further.
				newMK.iRequiredKnowledgeForRank[3] = int.MaxValue;

				newMK.iSortingRank = dmUtilities.GetIntValue(str[5]);

				newMK.myEnum = enumKey;

				academyMonsterKnowledge[(int)enumKey] = newMK;
			}
			infile.Close();

			// Read the protips file
			infile = new System.IO.StreamReader( "Content/MonsterKnowledge/protips.txt");
			protipsDictionary = new Dictionary<string, string[]>();
			while (!infile.EndOfStream) {
				string strLine = infile.ReadLine();
				// Each line needs at least four tab-separated fields: the archetype key and three
				// tips. Keys are lowercased before insertion, so two lines differing only in case
				// throw from Add.
				string[] splitLine = strLine.Split('\t');

				const int NUM_TIPS = 3;

				string[] tipWithArchetypeName = new string[NUM_TIPS];
				for (int i = 0; i < NUM_TIPS; i++ ) {

					tipWithArchetypeName[i] = splitLine[1 + i];
				}

				protipsDictionary.Add(splitLine[0].ToLower(), tipWithArchetypeName);
			}
		}

		/// <summary>
		/// Resets the gazetteer for a brand-new campaign. The game reference is stored first
		/// because GenerateFreshUnusedMenacesList and BuildCleanMonsterKnowledgeRecord both go
		/// through theGame. The method ends by clearing the armory, cartography desk, renowned-item
		/// UI and all script variables.
		/// </summary>
		public static void ClearGazetteer(dmGame _theGame) {
			theGame = _theGame;

			locationDictionary = new Dictionary<int, GazetteerLocationEntry>();
			iLocationIDIndex = 0;

			questList = new List<dmQuest>();
			heroCurrentQuestList = new List<dmQuest>();
			GenerateFreshUnusedMenacesList();
			usedMenaces = new List<dmMenace>();
			allRandomItemIDs = new List<dmUnidentifiedItemDescriptor>();
			pcList = new List<RecordOfPlayerCharacter>();
			numberOfHeroDeaths = 0;

			// Academy unlocks and the unique treasure tables are reset through AcademyProgressData
			// rather than replaced, so the same instance from the static constructor stays in use.
			academyProgress.ResetUnlocks();
			academyProgress.ResetUniqueAcademyTreasureList();
			academyProgress.iUnspentProofsOfStremf = 0;
			bNecromansyUnlocked = false;
			bBannermansUnlocked = false;
			bSouthernGentlemansUnlocked = false;

			bStellarAnvilRevealed = false;
			bStarshardDiscovered = false;
			academyRewardsInfo = new Queue<string>();
			stellarAnvilLocation.Invalidate();

			// Reloads the knowledge data from disk, which also wipes all academy and hero
			// knowledge progress.
			BuildCleanMonsterKnowledgeRecord();
			museumIdentifiedItemsCount = new int[] { 0, 0, 0, 0, 0 };

			bGatekeeperGurlakDead = false;
			bGatekeeperSqueekyDead = false;
			bGatekeeperCatastrophusDead = false;
			bGatekeeperAsramDead = false;

			bKingOfBattleUnlocked = false;
			bGrimdarkDarkmansUnlocked = false;
			bDisintegralCalculusUnlocked = false;
			bDreadSpireRevealed = false;

			iGlobalNextItemID = 0;
			idOfLocationOfMostRecentDeath = 0;

			allDungeonModifiers = new Dictionary<int, dmDungeonModifier>();
			allDroppedRenownItems = new List<RecordOfDroppedRenownItem>();
			eggsStoredAtAcademy = new List<dmBirdEgg>();

			dmArmory.ClearArmory();
			dmCartographyDesk.Clear();
			dmRenownedItemUI.Clear();
			InitializeScriptVars();
		}

		/// <summary>
		/// The sorted list is cached on first call and rebuilt after the knowledge record is rebuilt.
		/// </summary>
		public static List<dmMonsterKnowledge> SortListOfMonsterKnowledges() {
			if( sortedMonsterKnowledgeList != null ) {
				return sortedMonsterKnowledgeList;
			}

			sortedMonsterKnowledgeList = new List<dmMonsterKnowledge>();
			for( int i = 0; i < academyMonsterKnowledge.Length; i++ ) {
				sortedMonsterKnowledgeList.Add( academyMonsterKnowledge[i] );
			}

			sortedMonsterKnowledgeList.Sort( dmUtilities.SortMonsterKnowledgeByRank );

			return sortedMonsterKnowledgeList;
		}
		/// <summary>
		/// Returns true only when every record's academy rank is exactly 3. Each call that returns
		/// true also reports the museum hero sprite as unlocked to the game.
		/// </summary>
		public static bool IsAllMonsterKnowledgeCollected() {

			for (int i = 0; i < academyMonsterKnowledge.Length; i++) {
				if (academyMonsterKnowledge[i].iCurrentKnowledgeRank != 3) {
					return false;
				}
			}

			theGame.AddUnlockedHeroSprite("museum");
			return true;
		}

		/// <summary>
		/// Starts from a random id and probes upward until it finds a free key, wrapping to 1 when
		/// the id reaches int.MaxValue or is below 1. For example, if 42 is rolled and 42 and 43
		/// are taken, the modifier gets 44. A first roll of 0 or less is kept if it is free,
		/// because the wrap only happens on a collision.
		/// </summary>
		public static int AddNewDungeonModifier(dmDungeonModifier newMod) {
			int id = dmUtilities.RandomInt();
			while (allDungeonModifiers.ContainsKey(id)) {
				if (id == int.MaxValue || id < 1) {
					id = 1;
				} else {
					id++;
				}
			}
			newMod.id = id;
			allDungeonModifiers[id] = newMod;
			return id;
		}

		/// <summary>
		/// Returns null for an unknown id.
		/// </summary>
		public static dmDungeonModifier GetDungeonModifier(int id) {
			dmDungeonModifier retVal = null;
			allDungeonModifiers.TryGetValue(id, out retVal);
			return retVal;
		}

		/// <summary>
		/// Wipes all overworld locations while keeping academy state. Player-made entries flagged
		/// to persist are copied to playerMadeTownsToSaveBetweenWorldRerolls before the wipe.
		/// </summary>
		public static void TransferGazetteerToNewOverworldButKeepAcademy() {
			playerMadeTownsToSaveBetweenWorldRerolls = new List<GazetteerLocationEntry>();
			foreach (var p in locationDictionary) {
				if (p.Value.bCreatedByPlayerAndShouldPersistBetweenOverworldWipes) {
					playerMadeTownsToSaveBetweenWorldRerolls.Add(p.Value);
				}
			}

			locationDictionary = new Dictionary<int, GazetteerLocationEntry>();
			iLocationIDIndex = 0;

			bStellarAnvilRevealed = false;
			bStarshardDiscovered = false;
			stellarAnvilLocation.Invalidate();

			// Marking every hero record as collected means GetUncollectedDungeonmansWhoDiedHere no
			// longer returns heroes who died in the discarded world.
			foreach (RecordOfPlayerCharacter rec in pcList) {
				rec.bHasBeenCollectedByFutureGraduate = true;
			}
		}

		/// <summary>
		/// Clears the stored names and then the UI hotbars. Powers keep their iKeyBind values; only
		/// ClearHotkey resets those.
		/// </summary>
		public static void ClearAllHotkeys() {
			for (int i = 0; i < PowerHotkeys.Length; i++) {
				PowerHotkeys[i] = "";
			}

			theGame.theUIFrames.ClearHotbars();
		}

		/// <summary>
		/// Every town loses one shop level, but never goes below 0. For example, a town at level 2
		/// drops to 1, and one at 0 stays at 0.
		/// </summary>
		public static void ReduceProsperityForDeadHero() {
			GazetteerTownEntry town = null;
			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				if (entry.Value is GazetteerTownEntry) {

					town = (GazetteerTownEntry)entry.Value;
					if (town.iShopLevel > 0) {
						town.iShopLevel--;
					}
				}
			}
		}

		/// <summary>
		/// Removes the doomtalker from every town, then makes up to 100 random picks for a
		/// replacement. A pick must be a different town from iIDOfTownToRemoveFrom and have a
		/// threat level of at least town_high_threat. If all 100 picks miss, no town has a
		/// doomtalker until the next shuffle.
		/// </summary>
		public static void ShuffleDoomtalkerLocation(int iIDOfTownToRemoveFrom) {
			List<GazetteerTownEntry> townList = new List<GazetteerTownEntry>();
			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				GazetteerTownEntry town = entry.Value as GazetteerTownEntry;
				if (town != null) {
					town.bHasDoomtalker = false;
					townList.Add(town);
				}
			}

			// With no towns and not on the main menu, a new overworld is created (on its own
			// thread) and no doomtalker is placed this time.
			if (townList == null || townList.Count == 0) {
				if (theGame.bShowMainMenu) {
					return;
				}
				theGame.CreateNewOverworldButKeepAcademy();
				return;
			}

			// The picks are bounded and random, so a valid town can still be missed if eligible
			// towns are rare.
			int iRolls = 100;
			while (iRolls > 0) {
				iRolls--;
				int index = dmUtilities.RandomInt() % townList.Count;
				GazetteerTownEntry town = townList[index];
				if (town.id != iIDOfTownToRemoveFrom && town.iThreatLevel >= (int)ETownThreat.town_high_threat) {
					town.bHasDoomtalker = true;
					return;
				}
			}
		}

		/// <summary>
		/// Moves research counts from academy unlock values 13–17 into museum slots 0–4 and zeroes
		/// the unlock counts. For example, a count of 3 under value 15 adds 3 to
		/// museumIdentifiedItemsCount[2].
		/// </summary>
		public static void ConvertMuseumResearchToItems() {
			// Convert unused research into specimens
			for (int i = 13; i <= 17; i++) {
				int iUnitResearched = academyProgress.GetUnlockCount((AcademyProgressData.AcademyUnlocksEnum)i);
				museumIdentifiedItemsCount[i - 13] += iUnitResearched;
				academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)i, 0);
			}
		}

		/// <summary>
		/// Writes one table per slot in array order. LoadUniqueAcademyTreasuresList reads them back
		/// in the same order.
		/// </summary>
		public static void WriteUniqueAcademyTreasureLists(EvlatroWriter_XML writer) {
			for (int i = 0; i < academyProgress.uniqueAcademyTreasuresList.Length; i++) {
				academyProgress.uniqueAcademyTreasuresList[i].WriteToSaveGame(writer);
			}
		}
		/// <summary>
		/// Replaces each slot with a fresh table read from the save. This relies on the array
		/// already having as many slots as were written.
		/// </summary>
		public static void LoadUniqueAcademyTreasuresList(XmlReader r) {
			for (int i = 0; i < academyProgress.uniqueAcademyTreasuresList.Length; i++) {
				academyProgress.uniqueAcademyTreasuresList[i] = new dmTable();
				academyProgress.uniqueAcademyTreasuresList[i].ReadFromSaveGame(r, theGame);
			}
		}
		/// <summary>
		/// Tries rank 1, then 2, up to iRank, and takes and removes the first treasure found. For
		/// example, with iRank 3, if rank 1 is empty and rank 2 has a treasure, that treasure is
		/// returned. It returns null when every rank up to iRank is empty or when iRank is 0 or
		/// less.
		/// </summary>
		public static string GetUniqueAcademyTreasureUpToRank(int iRank) {
			string picked = null;
			int iCurrentRank = 0;
			while (picked == null && iCurrentRank < iRank) {
				picked = academyProgress.GetAndRemoveUniqueTreasureFromRank(iCurrentRank + 1);
				if (picked == null) {
					iCurrentRank++;
				}
			}
			return picked;
		}

		/// <summary>
		/// iStartingValue is the count that has already been rewarded. The alchemist and library
		/// branches grant one reward tier for each step from that value up to the current count or
		/// rank. The FOOMWARDENS and POULTRY gifts are added on every call, whatever iStartingValue
		/// is.
		/// </summary>
		public static void GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum unlockType, int iStartingValue) {
			if (unlockType == AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) {
				AddItemToAcademyAwardChest("large_rejuv_potion_academy", 5);
				AddItemToAcademyAwardChest("mountain_destroy_item", 5);
			}

			// Professor Hatch's first gifts: the whistle that hatches and calls a bird, and an
			// egg to hatch.
			if (unlockType == AcademyProgressData.AcademyUnlocksEnum.POULTRY) {
				AddItemToAcademyAwardChest("bird_battle_pipes", 1);
				AddItemToAcademyAwardChest("default_bird_egg", 1);
			}

			if ( unlockType == AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST ) {
				int iCount = academyProgress.GetUnlockCount(unlockType);
				// For example, an alchemist count of 3 with a starting value of 1 runs case 1 and
				// case 2, giving 5 rejuv_potion_academy and 5 large_rejuv_potion_academy. Steps
				// above 2 grant nothing but still advance the loop.
				while (iStartingValue < iCount) {
					switch (iStartingValue) {
						case 0: {
								AddItemToAcademyAwardChest("small_rejuv_potion_academy", 5);
								iStartingValue++;
							}
							break;
						case 1: {
								AddItemToAcademyAwardChest("rejuv_potion_academy", 5);
								iStartingValue++;
							}
							break;
						case 2: {
								AddItemToAcademyAwardChest("large_rejuv_potion_academy", 5);
								iStartingValue++;
							}
							break;
						default:
							iStartingValue++;
							break;
					}
				}
			}

			// Library rewards follow GetLibraryRank rather than the raw library unlock count, so
			// donations that do not raise the rank grant nothing here.
			if (unlockType == AcademyProgressData.AcademyUnlocksEnum.LIBRARY) {
				int iLibraryRank = academyProgress.GetLibraryRank();
				while (iStartingValue < iLibraryRank) {
					switch (iStartingValue) {
						case 0: {
								AddItemToAcademyAwardChest("scroll_identify", 5);
								AddItemToAcademyAwardChest("scroll_eat_curse", 2);
								iStartingValue++;
							}
							break;
						case 1: {

								AddItemToAcademyAwardChest("scroll_identify", 5);
								AddItemToAcademyAwardChest("scroll_reflect_arrows", 3);
								AddItemToAcademyAwardChest("scroll_bolster_armor_01", 1);
								iStartingValue++;
							}
							break;
						case 2: {

								AddItemToAcademyAwardChest("scroll_identify", 5);
								AddItemToAcademyAwardChest("scroll_resist_fire", 3);
								AddItemToAcademyAwardChest("scroll_resist_ice", 3);
								AddItemToAcademyAwardChest("scroll_resist_poison", 3);
								iStartingValue++;
							}
							break;
						case 3: {
								AddItemToAcademyAwardChest("scroll_identify", 5);
								AddItemToAcademyAwardChest("scroll_resist_dark", 3);
								AddItemToAcademyAwardChest("scroll_resist_all", 3);
								AddItemToAcademyAwardChest("scroll_hop_scorch", 3);
								AddItemToAcademyAwardChest("scroll_bolster_armor_03", 1);
								iStartingValue++;
							}
							break;
						default:
							iStartingValue++;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Spawns iCount separate items, each created with -1 as the second argument, and appends
		/// them to itemsInAwardChest. An iCount of 0 or less adds nothing.
		/// </summary>
		public static void AddItemToAcademyAwardChest(string strItemName, int iCount) {

			for(int i = 0; i < iCount; i++) {
				dmItem item = theGame.SpawnItemFromArchetype(strItemName,-1);
				itemsInAwardChest.Add(item);
			}

		}

		/// <summary>
		/// iSlot is 1-based. The loop keeps the last power bound to the slot, and only that power's
		/// binding is reset to -1. The stored hotkey name is then cleared even when no hero exists.
		/// </summary>
		public static void ClearHotkey(int iSlot) {
			if (theGame.dungeonMans != null) {
				dmSpecialPower clearedPower = null;
				foreach (dmSpecialPower power in theGame.dungeonMans.specialPowers) {
					if (power.iKeyBind == iSlot) {
						clearedPower = power;
					}
				}
				if (clearedPower != null) {
					clearedPower.iKeyBind = -1;
				}
			}

			SetActiveHotkey(iSlot - 1, "");
		}

		/// <summary>
		/// A null power just clears the slot. Powers hidden from lists are refused, with a failure
		/// sound unless the game is still loading. Otherwise the slot is cleared, the power's name
		/// and binding are stored, and the hotbar UI is updated.
		/// </summary>
		public static void SetPowerHotkey(int iSlot, dmSpecialPower power) {
			if (power == null) {
				ClearHotkey(iSlot);
				return;
			}

			if( power.bHideFromLists ) {
				if (!theGame.bGameNotLoadedYet) {
					dmAudio.PlayUIFX("ui_failure");
				}
				return;
			}

			// Clearing first detaches whatever power held the slot before, so two powers never
			// keep the same iKeyBind.
			ClearHotkey(iSlot);

			SetActiveHotkey(iSlot - 1, power.ArchetypeName);
			power.iKeyBind = iSlot;

			dmUtilities.theGame.theUIFrames.SetPowerInHotbar(iSlot - 1, power);

			if (!theGame.bGameNotLoadedYet) {
				dmAudio.PlayUIFX("ui_decrease_02");
			}
		}

		/// <summary>
		/// Items get no iKeyBind and no null check, and the confirm sound plays even during
		/// loading.
		/// </summary>
		public static void SetPowerHotkey(int iSlot, dmItem item) {
			ClearHotkey(iSlot);

			SetActiveHotkey(iSlot - 1, item.ArchetypeName);

			dmUtilities.theGame.theUIFrames.SetItemInHotbar(iSlot - 1, item);

			dmAudio.PlayUIFX("ui_decrease_02");
		}

		/// <summary>
		/// Returns 0 unless the killer is a creature. The base reward comes from the monster's
		/// clamped level and is multiplied by the champion tier: ×2.5 for tier 1, ×5 for tier 2 and
		/// ×25 for higher tiers. It is then scaled by 0.6 for each level the killer is above the
		/// monster, or by 1.2 for each level below. A non-zero fXPMultiplier is applied last. Each
		/// multiplication truncates to an int.
		/// </summary>
		public static int GetXPValueForMonsterWhenKilledByKiller( dmCreature monster, dmActor akiller ) {
			if (!(akiller is dmCreature)) {
				return 0;
			}
			dmCreature creature = (dmCreature)akiller;

			int iMLevel = monster.iLevel;
			if (iMLevel >= BaseXPRewardForMonsterLevel.Length) {
				iMLevel = BaseXPRewardForMonsterLevel.Length - 1;
			}
			// A negative monster level is mapped to 1, not 0, so it earns the level-1 base of 8.
			if (iMLevel < 0) {
				iMLevel = 1;
			}

			int iBaseXP = BaseXPRewardForMonsterLevel[iMLevel];
			if (monster.iChampionTier == 1) {
				iBaseXP = (int)(iBaseXP * 2.5f);
			} else if (monster.iChampionTier == 2) {
				iBaseXP *= 5;
			} else if (monster.iChampionTier > 2) {
				iBaseXP *= 25;
			}


			// Example: a level-5 tier-1 monster gives 50 × 2.5 = 125. A level-7 killer then runs
			// two 0.6 steps: 125 becomes 75, then 45. The loop counts from the clamped iMLevel,
			// while the branch test uses the raw monster level.
			if (creature.iLevel > monster.iLevel) {
				for (int i = 0; i + iMLevel < creature.iLevel; i++) {
					iBaseXP = (int)(iBaseXP * 0.6f);
				}
			} else {
				// Example: a level-3 monster (base 24) killed by a level-1 hero takes two 1.2
				// steps: 24 becomes 28 (from 28.8), then 33 (from 33.6).
				for (int i = 0; i + creature.iLevel < monster.iLevel; i++) {
					iBaseXP = (int)(iBaseXP * 1.2f);
				}
			}


			if( monster is dmMonster ) {
				dmMonster mm = (dmMonster)monster;
				if( mm.fXPMultiplier != 0.0f ) {
					iBaseXP = (int)( iBaseXP * mm.fXPMultiplier );
				}
			}

			return iBaseXP;
		}

		/// <summary>
		/// Only counts once the museum is unlocked, and then changes only the hero's working
		/// knowledge. A normal kill gives 1 point, a tier-1 champion gives 5 in total, and any
		/// higher tier gives 15. Returns the hero's new point total.
		/// </summary>
		public static int AwardKnowledgeForKilledMonster(dmCreature victim) {
			if (!IsMuseumUnlocked()) {
				return 0;
			}

			dmMonsterKnowledge mk = academyMonsterKnowledge[(int)victim.monsterKnowledgeType];
			mk.iHero_KnowledgePoints++;

			if (victim.iChampionTier == 1) {
				mk.iHero_KnowledgePoints += 4;
			} else if (victim.iChampionTier > 1) {
				mk.iHero_KnowledgePoints += 14;
			}

			return ProcessAddedMonsterKnowledge(mk);
		}

		/// <summary>
		/// Gains at most one rank per call, even if the points pass several thresholds. For
		/// example, with thresholds 10, 30 and 60, a jump from 0 to 35 points at rank 0 raises the
		/// rank to 1 only; the next call with more than 30 points raises it to 2. Each rank-up
		/// gives the hero an item named academyitem_mk_&lt;enum&gt;_&lt;new rank&gt;.
		/// </summary>
		static int ProcessAddedMonsterKnowledge(dmMonsterKnowledge k) {
			if (k.iHero_KnowledgeRank <= (int)MonsterKnowledgeRank.iamonster_master - 1) {
				if (k.iHero_KnowledgePoints > k.iRequiredKnowledgeForRank[k.iHero_KnowledgeRank]) {
					// Rank up!
					k.iHero_KnowledgeRank++;
					string strMKEnum = k.myEnum.ToString();
					string strItemName = "academyitem_mk_" + strMKEnum + "_" + k.iHero_KnowledgeRank.ToString();
					dmItem newItem = theGame.SpawnItemFromArchetype(strItemName);
					theGame.dungeonMans.GiveItemToCharacter(newItem, 1);
				}
			}

			return k.iHero_KnowledgePoints;
		}

		/// <summary>
		/// Adds iAmount to the hero's points without the museum-unlock check that kill rewards
		/// apply.
		/// </summary>
		public static int AwardMonsterKnowledge(MonsterKnowledgeEnum mke, int iAmount) {
			dmMonsterKnowledge mk = academyMonsterKnowledge[(int)mke];
			mk.iHero_KnowledgePoints += iAmount;
			return ProcessAddedMonsterKnowledge(mk);
		}

		public static bool ReturnTrue() {
			return true;
		}

		/// <summary>
		/// Reports the class as unlocked without reading bNecromansyUnlocked.
		/// </summary>
		public static bool IsNecromansyUnlocked() {
			return true;
		}

		/// <summary>
		/// Reports the class as unlocked without reading bBannermansUnlocked.
		/// </summary>
		public static bool IsBannermansUnlocked() {
			return true;
		}

		/// <summary>
		/// Reports the class as unlocked without reading bSouthernGentlemansUnlocked.
		/// </summary>
		public static bool IsSouthernGentlemansUnlocked() {
			return true;
		}

		/// <summary>
		/// Once the flag is set, this only returns true. During loading or with no hero it returns
		/// false without checking. The first time the check passes, it also closes open dialogs,
		/// shows the unlock dialog, grants a mastery point and switches music. Calling this getter
		/// can therefore change game state.
		/// </summary>
		public static bool IsGrimdarkDarkmansUnlocked() {
			if (bGrimdarkDarkmansUnlocked) {
				return true;
			}

			if (theGame.bGameNotLoadedYet || theGame.dungeonMans == null) {
				// Still loading
				return false;
			}

			// The check sets the flag itself, so this branch runs once per campaign;
			// ClearGazetteer resets the flag.
			if (CheckUnlockForGrimdarkDarkmans()) {
				theGame.TurnOffAllDialogModes();
				dmDialogBox dialog = new dmDialogBox();
				dialog.iNumResponses = 1;
				dialog.strName = "Master's Class Unlocked!";
				dialog.strDialogText = "It has been a long campaign against the forces of evil. You've faced darkness head on, dominating the battlefield with a single massive weapon, and turning the foulest secrets of Necromansy into a weapon to destroy the wicked. ";
				dialog.strDialogText += " \n \n It is a tireless, thankless task. \n \n ";
				dialog.strDialogText += "Some may call you moody, or say it's just a phase. 'Lighten up,' they chide, 'kick around some Scrobolds and take it easy for a while!' They don't understand you. ";
				dialog.strDialogText += "No one understands the void inside you. Yours is the blackest, brutalest of roads, one you must travel alone. This is the burden of the ^6Grimdark Darkmans^7.";
				dialog.dialogResponses[0] = "I am the darkness!";
				dialog.dialogInstigator = theGame.dungeonMans;
				theGame.dungeonMans.AddPointToMastery("mastery_grimdark_darkmans", true);
				theGame.SpawnDialog(dialog, 0.0f);
				dmAudio.StopMusic();
				dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
				// The victory track plays first, then the level's own background track is queued
				// so the music resumes afterwards. Levels without generation data get no queued
				// track.
				if (theGame.theCurrentLevel.genData != null) {
					dmAudio.QueueTrack(theGame.theCurrentLevel.genData.trackBGM);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Sums the points the player spent in three masteries. A total of 9 or more sets the flag
		/// permanently; for example, 4 + 3 + 2 = 9 unlocks.
		/// </summary>
		private static bool CheckUnlockForGrimdarkDarkmans() {
			if (theGame.dungeonMans == null) {
				return false;
			}

			dmHero hero = theGame.dungeonMans;
			int totalSpentProfDMN = 0;
			foreach (dmMastery mastery in hero.masteries) {
				if (mastery.ArchetypeName == "mastery_deadcrafting" || mastery.ArchetypeName == "mastery_necronomics" || mastery.ArchetypeName == "mastery_legendary_armsman") {
					totalSpentProfDMN += mastery.iPointsSpentByPlayer;
				}
			}

			if (totalSpentProfDMN >= 9) {
				bGrimdarkDarkmansUnlocked = true;
			}

			return bGrimdarkDarkmansUnlocked;
		}

		/// <summary>
		/// Same flow as the Grimdark unlock: a cached flag, skipped during loading, and a one-time
		/// dialog, mastery point and music change on first success.
		/// </summary>
		public static bool IsDisintegralCalculusUnlocked() {
			if (bDisintegralCalculusUnlocked) {
				return true;
			}

			if (theGame.bGameNotLoadedYet || theGame.dungeonMans == null) {
				// Still loading
				return false;
			}

			if (CheckUnlockForDisintegralCalculus()) {
				theGame.TurnOffAllDialogModes();
				dmDialogBox dialog = new dmDialogBox();
				dialog.iNumResponses = 1;
				dialog.strName = "Master's Class Unlocked!";
				dialog.strDialogText = "Magic is a tricky business. Controlling the draw and pull of Cyriro is no easy task, requiring physical conditioning in addition to mental rigor. But raw power is clumsy, and even bandits can do it. ";
				dialog.strDialogText += "A professional understands that Cyriro is just the fuel, and the true vessel of discovery is Science. Great victories are won not through force alone but through the precise application of said force. ";
				dialog.strDialogText += "Through your calculations, power shifts and flows as effortlessly as breeze. Searing flames become soothing balm at your request. You understand the rules and logic that govern what we all are made of...";
				dialog.strDialogText += " \n \n ...and you understand how to take us all apart. Such is the power of ^6Disintegral Calculus^7.";
				dialog.dialogResponses[0] = "We are all just starstuff.";
				dialog.dialogInstigator = theGame.dungeonMans;
				theGame.dungeonMans.AddPointToMastery("mastery_disintegral_calculus", true);
				theGame.SpawnDialog(dialog, 0.0f);
				dmAudio.StopMusic();
				dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
				if (theGame.theCurrentLevel.genData != null) {
					dmAudio.QueueTrack(theGame.theCurrentLevel.genData.trackBGM);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Uses a different set of three masteries, with the same threshold of 9.
		/// </summary>
		private static bool CheckUnlockForDisintegralCalculus() {
			if (theGame.dungeonMans == null) {
				return false;
			}

			dmHero hero = theGame.dungeonMans;
			int totalSpentProfDMN = 0;
			foreach (dmMastery mastery in hero.masteries) {
				if (mastery.ArchetypeName == "mastery_foominology" || mastery.ArchetypeName == "mastery_cryoscience" || mastery.ArchetypeName == "mastery_tricksonometry") {
					totalSpentProfDMN += mastery.iPointsSpentByPlayer;
				}
			}

			if (totalSpentProfDMN >= 9) {
				bDisintegralCalculusUnlocked = true;
			}

			return bDisintegralCalculusUnlocked;
		}

		/// <summary>
		/// Same one-time unlock flow as the other master classes, for a different mastery.
		/// </summary>
		public static bool IsKingOfBattleUnlocked() {
			if (bKingOfBattleUnlocked) {
				return true;
			}

			if (theGame.bGameNotLoadedYet || theGame.dungeonMans == null) {
				// Still loading
				return false;
			}

			if (CheckUnlockForKingOfBattle()) {
				theGame.TurnOffAllDialogModes();
				dmDialogBox dialog = new dmDialogBox();
				dialog.iNumResponses = 1;
				dialog.strName = "Master's Class Unlocked!";
				dialog.strDialogText = "Wars are won and lost by the champion who take the field. Armies march and soldiers clash, but it is the effort of warrior titans,";
				dialog.strDialogText += " larger than life, that stand above the rest and truly decide who wins the day. The great generals know the battlefield like the back of their hand, and when";
				dialog.strDialogText += " they stand to arms they are a match for scores of foes while standing alone.";
				dialog.strDialogText += " \n \n From the darkest underground dungeon to the top of the tallest tower, you've sworn to bring victory to the Academy. This is the oath of the ^6King of Battle^7.";
				dialog.dialogResponses[0] = "Wrack and ruin to all who get in our way!";
				dialog.dialogInstigator = theGame.dungeonMans;
				theGame.dungeonMans.AddPointToMastery("mastery_king_of_battle", true);
				theGame.SpawnDialog(dialog, 0.0f);
				dmAudio.StopMusic();
				dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
				if (theGame.theCurrentLevel.genData != null) {
					dmAudio.QueueTrack(theGame.theCurrentLevel.genData.trackBGM);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// This class needs only 8 points across its three masteries; for example, 3 + 3 + 2 is
		/// enough.
		/// </summary>
		private static bool CheckUnlockForKingOfBattle() {
			if (theGame.dungeonMans == null) {
				return false;
			}

			dmHero hero = theGame.dungeonMans;
			int totalSpentProfDMN = 0;
			foreach (dmMastery mastery in hero.masteries) {
				if (mastery.ArchetypeName == "mastery_shieldcraft" || mastery.ArchetypeName == "mastery_polearms" || mastery.ArchetypeName == "mastery_cartography" ) {
					totalSpentProfDMN += mastery.iPointsSpentByPlayer;
				}
			}

			if (totalSpentProfDMN >= 8) {
				bKingOfBattleUnlocked = true;
			}

			return bKingOfBattleUnlocked;
		}

		/// <summary>
		/// Each crystal archetype glows once its matching gatekeeper is dead. Unknown archetypes
		/// never glow.
		/// </summary>
		public static bool ShouldThisCrystalBeGlowing(dmPurpleCrystalProp cryst) {
			switch (cryst.ArchetypeName) {
				case "pulsing_crystal_a":
					return bGatekeeperCatastrophusDead;
				case "pulsing_crystal_b":
					return bGatekeeperGurlakDead;
				case "pulsing_crystal_c":
					return bGatekeeperAsramDead;
				case "pulsing_crystal_d":
					return bGatekeeperSqueekyDead;
			}

			return false;
		}

		/// <summary>
		/// Boss archetype names that are not listed are ignored.
		/// </summary>
		public static void PurpleonianBossDied(string strArchName) {
			switch (strArchName) {
				case "gatekeeper_catastrophus":
					bGatekeeperCatastrophusDead = true;
					break;
				case "gatekeeper_gurlak":
					bGatekeeperGurlakDead = true;
					break;
				case "gatekeeper_asram":
					bGatekeeperAsramDead = true;
					break;
				case "gatekeeper_squeeky":
					bGatekeeperSqueekyDead = true;
					break;
			}
		}

		public static bool AreAllPurpleonianGatekeepersDead() {
			return bGatekeeperSqueekyDead && bGatekeeperGurlakDead && bGatekeeperCatastrophusDead && bGatekeeperAsramDead;
		}

		/// <summary>
		/// Rebuilds the descriptor list from the game-system archetypes. The archetype objects
		/// themselves are added and marked unidentified, so later flag changes write into those
		/// shared objects.
		/// </summary>
		public static void GenerateRandomInfoForNewGame() {
			allRandomItemIDs = new List<dmUnidentifiedItemDescriptor>();

			foreach (dmObject obj in theGame.gameSystemArchetypes) {
				if (obj is dmUnidentifiedItemDescriptor) {
					AddConsumableIDType((dmUnidentifiedItemDescriptor)obj);
				}
			}
		}


		/// <summary>
		/// Adds a town with no shop level yet and a maximum shop level one above its threat. For
		/// example, threat 3 gives iMaxShopLevel 4. Returns the id the town was stored under.
		/// </summary>
		public static int AddTownInfo(string townName, string townArc, LocValue location, int iTownThreat) {

			GazetteerTownEntry newEntry = new GazetteerTownEntry();
			newEntry.strMonsterMenace = "undefined";
			newEntry.strLocationName = townName;
			newEntry.townArchetype = townArc;
			newEntry.location = location;
			newEntry.bVisitedByHero = false;
			newEntry.iShopLevel = 0;
			newEntry.iMaxShopLevel = iTownThreat + 1;
			newEntry.iThreatLevel = iTownThreat;

			locationDictionary.Add(iLocationIDIndex, newEntry);
			newEntry.id = iLocationIDIndex;
			iLocationIDIndex++;

			return  iLocationIDIndex - 1;
		}

		/// <summary>
		/// Every consumable item archetype is given a freshly drawn unidentified name and sprite.
		/// The descriptor list must be rebuilt first so that descriptors claimed in an earlier game
		/// are free again.
		/// </summary>
		public static void ResetRandomItemDescriptions() {
			GenerateRandomInfoForNewGame();

			foreach (dmObject obj in theGame.itemArchetypes) {
				if (obj is dmConsumable) {
					dmConsumable testConsumable = (dmConsumable)obj;

					AssignConsumableToUnidentifiedItemDescriptor(testConsumable, testConsumable.itemType);
				}
			}
		}

		/// <summary>
		/// Resets per-hero state while keeping the world. It redraws consumable appearances and
		/// resets dungeon progress. It copies academy knowledge into the hero's working fields and
		/// rebuilds the hotbar from the hero's powers. It requires theGame.dungeonMans to be set.
		/// </summary>
		public static void PrepareGazetteerForNewHero(dmHero hero) {
			ResetRandomItemDescriptions();

			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				GazetteerDungeonEntry dungeon = entry.Value as GazetteerDungeonEntry;
				if (dungeon != null) {
					dungeon.bBossDefeated = false;
					dungeon.bAreaCleared = false;
					dungeon.bVisitedByHero = false;

					// Cleared and visited dungeons fall back to seen-but-unvisited; rumored,
					// undiscovered and other statuses are kept as they are.
					if ( dungeon.status == LocationStatus.cleared || dungeon.status == LocationStatus.visited ) {
						dungeon.status = LocationStatus.unvisited_but_seen;
					}
				}
			}

			academyProgress.iUnspentProofsOfStremf = academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);

			for (int i = 0; i < (int)MonsterKnowledgeEnum.num_monster_knowledge_enums; i++) {
				dmMonsterKnowledge k = academyMonsterKnowledge[i];
				k.iHero_KnowledgePoints = k.iKnowledgePoints;
				k.iHero_KnowledgeRank = k.iCurrentKnowledgeRank;
				// Restores each record's enum from its array index, which is what rank-up item
				// names are built from.
				k.myEnum = (MonsterKnowledgeEnum)i;
			}

			ClearAllHotkeys();
			theGame.theUIFrames.SwapToHotbar(0);
			List<dmSpecialPower> pwrs = theGame.dungeonMans.specialPowers;
			int idx = 1;
			// Visible powers fill slots 1, 2, 3 and so on in list order. Hidden powers are skipped
			// without leaving a gap.
			for (int pIdx = 0; pIdx < pwrs.Count; pIdx++) {
				// only show non-class abilities in the hotbar
				if (!pwrs[pIdx].bHideFromLists) {
					SetPowerHotkey(idx, pwrs[pIdx]);
					idx++;
				}
			}

			academyBookstandsLooted = new bool[] { false, false, false, false };
		}

		/// <summary>
		/// Reads the same five unlock values (13–17) as ConvertMuseumResearchToItems into slots
		/// 0–4, without changing them.
		/// </summary>
		private static int[] GetArrayOfIdentifiableItemsToUnwrap() {
			int[] iitems = new int[] { 0, 0, 0, 0, 0 };
			for (int i = 13; i <= 17; i++) {
				iitems[i - 13] = academyProgress.GetUnlockCount((AcademyProgressData.AcademyUnlocksEnum)i);
			}

			return iitems;
		}

		/// <summary>
		/// Matches the first descriptor whose assigned archetype equals the name. Names with no
		/// descriptor report false.
		/// </summary>
		public static bool AmISpideySensedYet(string strName) {
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == strName) {
					return desc.bHasBeenSpideySensed;
				}
			}

			return false;
		}

		public static bool AmIIdentifiedYet(string strName) {
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == strName) {
					return desc.bIdentified;
				}
			}

			return false;
		}

		/// <summary>
		/// A name with no descriptor returns false and sets bItemIsIdentified to true, so items
		/// outside the random-name system count as identified.
		/// </summary>
		public static bool CheckExistsInUIDescriptorTableAndIdentified(string strName, ref bool bItemIsIdentified) {
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == strName) {
					bItemIsIdentified = desc.bIdentified;
					return true;
				}
			}

			bItemIsIdentified = true;
			return false;
		}

		/// <summary>
		/// When a hero exists and a 1d100 roll is strictly below the consumable_no_id modifier, the
		/// item is identified poorly. In that case only this item is marked identified and its
		/// descriptor is left alone. Otherwise the item and its descriptor are both marked. The
		/// identify message is sent only the first time a descriptor becomes identified.
		/// </summary>
		public static void IdentifyMe(dmItem i) {
			if (theGame.dungeonMans != null && i != null && !i.bIsIdentified && dmUtilities.RollDice("1d100") < dmPay2Lose.GetModifier(EPay2LoseModifiers.consumable_no_id)) {
                theGame.dungeonMans.IdentifyItemPoorly(i);
                i.bIsIdentified = true;
				return;
			}

			i.bIsIdentified = true;

			string strName = i.Name;

			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == strName) {
					if (!desc.bIdentified) {
						theGame.SendIdentifyMessage(desc);
					}

					desc.bIdentified = true;
					return;
				}
			}
		}

		/// <summary>
		/// Only the first descriptor with that archetype name is reset.
		/// </summary>
		public static void UnidentifyMe(string strName) {
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == strName) {
					desc.bIdentified = false;
					return;
				}
			}
		}

		/// <summary>
		/// Makes up to 1000 random draws looking for an identified potion descriptor. A hit is
		/// marked unidentified again, logged, and its archetype name returned. Because the draws
		/// are random, this can return null even when such a potion exists.
		/// </summary>
		public static string FlayPotionFlavor() {
			const int kMaxLoops = 1000;

			int loopiq = 0;
			dmUnidentifiedItemDescriptor chosenDescriptor = null;
			string strFriendlyPotionName;
			while (loopiq < kMaxLoops && chosenDescriptor == null) {
				int iDescriptorIdx = dmUtilities.RandomInt() % allRandomItemIDs.Count;
				dmUnidentifiedItemDescriptor desc = allRandomItemIDs[iDescriptorIdx];
				if (desc.itemType == "potion" && desc.bIdentified) {
					chosenDescriptor = desc;
				}

				loopiq++;
			}

			if (chosenDescriptor == null) {
				return null;
			}

			strFriendlyPotionName = chosenDescriptor.assignedArc;
			chosenDescriptor.bIdentified = false;
			theGame.AddStringToLog(
				"^5" + theGame.dungeonMans.Name + "^7 seems to have forgotten what ^3" +
				strFriendlyPotionName + "^7 tastes like!"
			);
			return strFriendlyPotionName;
		}

		/// <summary>
		/// Only the first matching descriptor is marked.
		/// </summary>
		public static void SpideySenseMe(string strName) {
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == strName) {
					desc.bHasBeenSpideySensed = true;
					return;
				}
			}
		}

		/// <summary>
		/// Identifies every assigned descriptor of the given type whose rank is at most iRank. For
		/// example, iRank 2 covers ranks 0–2. The message is sent for each match, including
		/// descriptors that were already identified.
		/// </summary>
		public static void IdentifyRankOfConsumable(string consumableType, int iRank) {
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.itemType == consumableType && desc.itemRank <= iRank && desc.assignedArc != null) {
					theGame.SendIdentifyMessage(desc);
					desc.bIdentified = true;
				}
			}
		}

		public static void AddConsumableIDType(dmUnidentifiedItemDescriptor newConsumableType ) {
			newConsumableType.bIdentified = false;
			allRandomItemIDs.Add(newConsumableType);
		}

		/// <summary>
		/// Candidates are descriptors of the same item type that are either unassigned or flagged
		/// notUnique. If there are none, the consumable keeps its previous unidentified name and
		/// sprite. The rolled name and sprite are stored on the descriptor so that
		/// AssignConsumableToItemDescriptor can reapply them later.
		/// </summary>
		public static void AssignConsumableToUnidentifiedItemDescriptor(dmConsumable consumableArc, string consumableType) {
			List<dmUnidentifiedItemDescriptor> potentials = new List<dmUnidentifiedItemDescriptor>();
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.itemType == consumableType && (desc.assignedArc == null || desc.assignedArc == "" || desc.notUnique)) {
					potentials.Add(desc);
				}
			}

			if (potentials.Count == 0) {
				return;
			}

			int iDescriptorIdx = dmUtilities.RandomInt() % potentials.Count;
			dmUnidentifiedItemDescriptor desc2 = potentials[iDescriptorIdx];
			// A notUnique descriptor is copied, and the copy is claimed. The template stays
			// unassigned and can serve further consumables.
			if (desc2.notUnique) {
				desc2 = new dmUnidentifiedItemDescriptor(desc2);
				allRandomItemIDs.Add(desc2);
			}

            if (desc2.strUnidentifiedItemNameTable != null && desc2.strUnidentifiedItemNameTable != "")
            {
                string strRolledName = dmUtilities.RollOnTable(desc2.strUnidentifiedItemNameTable);
                consumableArc.unidName = strRolledName;
                desc2.strUnidName = strRolledName;
            }
            else
            {
                consumableArc.unidName = desc2.strUnidName;
            }

            if (desc2.strSpriteTable != null && desc2.strSpriteTable != "")
            {
                consumableArc.spriteName = dmUtilities.RollOnTable(desc2.strSpriteTable);
                desc2.strSprite = consumableArc.spriteName;
            }
            else
            {
			    consumableArc.spriteName = desc2.strSprite;
            }

            consumableArc.AssignSprite(theGame.theRenderer.GetSpriteByName(consumableArc.spriteName));
			consumableArc.bHasBeenSpiderSensed = false;

			desc2.assignedArc = consumableArc.Name;
			desc2.itemRank = consumableArc.itemRank;
			// Consumables flagged to always be identified start identified; all others start
			// unknown.
			desc2.bIdentified = consumableArc.bShouldAlwaysBeIdentified;
		}

		/// <summary>
		/// Picks a random menace of difficulty 1 or less and applies its dungeon type and menace
		/// name to the dungeon entry. There must be at least one such menace, or the modulo by zero
		/// throws.
		/// </summary>
		public static void GenerateMenaceForTown(GazetteerTownEntry gte, GazetteerDungeonEntry gde) {
			if (unusedMenaces == null) {
				GenerateFreshUnusedMenacesList();
			}

			List<dmMenace> easyOnes = new List<dmMenace>();
			foreach (dmMenace m in unusedMenaces) {
				if (m.iDifficulty <= 1) {
					easyOnes.Add(m);
				}
			}

			int index = dmUtilities.RandomInt() % easyOnes.Count;
			dmMenace mchosen = easyOnes[index];

			usedMenaces.Add(mchosen);

			gde.dungeonArchetype = mchosen.strDungeonType;
			gde.strMonsterMenace = mchosen.strMenaceName;

			// Reported through a static string rather than the log, for display by the game.
			dmGame.strConsoleStringFromThread = "Dungeon " + gde.strLocationName + " houses menace " + gde.strMonsterMenace;
		}

		/// <summary>
		/// Case-insensitive name match on towns only, in dictionary order. The town's id is written
		/// to the ref argument only on a match.
		/// </summary>
		public static GazetteerTownEntry GetGTEForTown(string townName, ref int id) {
			GazetteerTownEntry desiredEntry = null;

			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				if (entry.Value is GazetteerTownEntry) {

					desiredEntry = (GazetteerTownEntry)entry.Value;
					if (desiredEntry.strLocationName.ToLowerInvariant() == townName.ToLowerInvariant()) {
						id = desiredEntry.id;
						return desiredEntry;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Scans towns for the one whose stored id matches, so a non-town entry under that key
		/// gives null.
		/// </summary>
		public static GazetteerTownEntry GetGTEForTown(int id) {
			GazetteerTownEntry desiredEntry = null;

			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				if (entry.Value is GazetteerTownEntry) {

					desiredEntry = (GazetteerTownEntry)entry.Value;
					if (desiredEntry.id == id) {
						return desiredEntry;
					}
				}
			}

			return null;
		}

		public static GazetteerDungeonEntry GetGDEForDungeon( string dungeonName, ref int id ) {
			return GetLocationEntry<GazetteerDungeonEntry>(dungeonName, ref id);
		}

		/// <summary>
		/// Tries the caller's id first. If that entry's name matches, it is returned cast to T, or
		/// null if it is not a T, with no further search. Otherwise it scans all entries of type T
		/// for a case-insensitive name match and writes the found id back through the ref argument.
		/// </summary>
		public static T GetLocationEntry<T>(string locationName, ref int id) where T : GazetteerLocationEntry {
			string nameToLower = locationName.ToLowerInvariant();

			GazetteerLocationEntry locationEntry;
			if (locationDictionary.TryGetValue(id, out locationEntry) && locationEntry.strLocationName.ToLowerInvariant() == nameToLower) {
				return locationEntry as T;
			}

			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				T loc = entry.Value as T;
				if (loc != null && loc.strLocationName.ToLowerInvariant() == nameToLower) {
					id = loc.id;
					return loc;				
				}
			}

			return null;
		}

		/// <summary>
		/// Direct lookup by key. The cast throws InvalidCastException if the id belongs to a town,
		/// so callers must pass a dungeon id.
		/// </summary>
		public static GazetteerDungeonEntry GetGDEForDungeon(int id ) {
			if (locationDictionary == null) {
				return null;
			}

			GazetteerLocationEntry locationEntry;
			if (locationDictionary.TryGetValue(id, out locationEntry)) {
				return (GazetteerDungeonEntry)locationEntry;
			}
			return null;
		}

		/// <summary>
		/// Negative ids and an empty table both return null.
		/// </summary>
		public static GazetteerLocationEntry GetLocationEntry(int id) {
			if (id < 0 || locationDictionary == null || locationDictionary.Count == 0) {
				return null;
			}

			if (locationDictionary.ContainsKey(id)) {
				return locationDictionary[id];
			}

			return null;
		}

		/// <summary>
		/// Dungeon entries whose archetype contains one of three substrings are only flagged here.
		/// UpdateGatewayStatusOnOverworldLoad deletes them later. Gateway actors of the three
		/// matching archetypes are removed from the game immediately.
		/// </summary>
		public static void PurgeAllRoadblocksAndCamps() {
			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				if (entry.Value is GazetteerDungeonEntry) {
					GazetteerDungeonEntry gde = (GazetteerDungeonEntry)entry.Value;
					if (gde.dungeonArchetype.Contains("roadblock")) {
						gde.bNeedsToBeRemovedFromGame = true;
					} else if (gde.dungeonArchetype.Contains("enemy_camp")) {
						gde.bNeedsToBeRemovedFromGame = true;
					} else if (gde.dungeonArchetype.Contains("headsmans_boss_area")) {
						gde.bNeedsToBeRemovedFromGame = true;
					}
				}
			}

			foreach (dmActor a in theGame.allActors) {
				if (a.ArchetypeName == "gateway_roadblock") {
					a.RemoveMeFromGame(theGame);
				} else if (a.ArchetypeName == "gateway_camp") {
					a.RemoveMeFromGame(theGame);
				} else if (a.ArchetypeName == "gateway_headsmans") {
					a.RemoveMeFromGame(theGame);
				}
			}
		}

		/// <summary>
		/// An empty or null archetype skips the flagging step, but the gateway actors are still
		/// removed.
		/// </summary>
		public static void RemoveAllInstancesOfThisArchetypeFromHistory( string archetype, string gatewayArc ) {

			if (!string.IsNullOrEmpty( archetype )) {
				foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

					if (entry.Value is GazetteerDungeonEntry) {
						GazetteerDungeonEntry gde = (GazetteerDungeonEntry)entry.Value;
						if (gde.dungeonArchetype.Contains(archetype)) {
							gde.bNeedsToBeRemovedFromGame = true;
						}
					}
				}
			}

			foreach (dmActor a in theGame.allActors) {
				if (a.ArchetypeName == gatewayArc) {
					a.RemoveMeFromGame(theGame);
				}
			}
		}


		/// <summary>
		/// Runs against the freshly loaded overworld. It places dungeons waiting to be added,
		/// turning forest tiles under them into plains, and removes the gateways of dungeons
		/// flagged for removal.
		/// </summary>
		public static void UpdateGatewayStatusOnOverworldLoad( dmVoronoiOverworld overworld ) {
			List<int> dismissedIDs = new List<int>();

			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				if (entry.Value is GazetteerDungeonEntry) {
					GazetteerDungeonEntry gde = (GazetteerDungeonEntry)entry.Value;

					if (gde.bNeedsToBeAddedToOverworld) {
						WorldTile dungeonTile = overworld.GetTile(gde.location);
						overworld.GenerateDungeon(theGame, dungeonTile, gde);
						gde.bNeedsToBeAddedToOverworld = false;
						if (dungeonTile.iTerrain == TerrainType.TT_FOREST) {
							overworld.ChangeTileToArchetype(dungeonTile.iTileID, TerrainType.TT_PLAINS, true);
						}

					} else if (gde.bNeedsToBeRemovedFromGame) {
						dismissedIDs.Add(entry.Key);
						WorldTile dungeonTile = overworld.GetTile(gde.location);

						// When the stored location gives no tile, this named location falls back
						// to tile (49, 49).
						if (dungeonTile == null && gde.strLocationName == "Mountain Fortress West") {
							dungeonTile = overworld.GetTile(49, 49);
						}

						dmGateway gateway = null;
						// Only the gateway linked to this entry's id is removed; other objects on
						// the tile stay.
						foreach (dmActor actor in dungeonTile.ContainedObjects()) {
							if (actor is dmGateway) {
								dmGateway workingGateway = (dmGateway)actor;
								if (workingGateway.locationDataID == gde.id) {
									gateway = workingGateway;
									break;
								}
							}
						}

						if (gateway != null) {
							dungeonTile.RemoveObjectFromContainedList(gateway);
							gateway.RemoveMeFromGame(theGame);
						}
					}
				}
			}

			// Entries are deleted after the loop, because removing from a Dictionary while
			// enumerating it throws.
			foreach (int id in dismissedIDs) {
				locationDictionary.Remove(id);
			}
		}

		/// <summary>
		/// Picks the dungeon archetype from the tile and threat, then creates an unnamed entry with
		/// no modifier.
		/// </summary>
		public static int GenerateDungeonEntryForLocation( WorldTile dungeonTile, int iAdjustedThreat ) {
			string strMyArchetype = theGame.GetDungeonTypeForLocation(dungeonTile, iAdjustedThreat);
			return GenerateDungeonEntryForLocation(dungeonTile, iAdjustedThreat, strMyArchetype, (dmDungeonModifier)null);
		}

		/// <summary>
		/// A null archetype is chosen from the tile and threat, as in the two-argument overload.
		/// The name is left null so that it is rolled.
		/// </summary>
		public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat, string strArchetype, dmDungeonModifier modData = null) {
			if (strArchetype == null) {
				strArchetype = theGame.GetDungeonTypeForLocation(dungeonTile, iAdjustedThreat);
			}

			return GenerateDungeonEntryForLocation(dungeonTile, iAdjustedThreat, strArchetype, null, -1, modData);
		}

		public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat, string strArchetype, string strName, dmDungeonModifier modData = null) {
			if (strArchetype == null) {
				strArchetype = theGame.GetDungeonTypeForLocation(dungeonTile, iAdjustedThreat);
			}

			return GenerateDungeonEntryForLocation(dungeonTile, iAdjustedThreat, strArchetype, strName, -1,  modData);
		}

		/// <summary>
		/// Name precedence: the modifier's dungeon name, then the explicit name, then a roll on the
		/// archetype's naming table. A modifier also replaces the floor count and base threat. A
		/// negative iForcedDungeonID takes the next sequential id; otherwise the entry goes under
		/// the forced id without advancing the counter.
		/// </summary>
		public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat, string strArchetype, string strName,  int iForcedDungeonID, dmDungeonModifier modData = null) {

			GazetteerDungeonEntry gdeNewEntry = new GazetteerDungeonEntry();
			dmDungeonData datafile = (dmDungeonData)dmUtilities.theGame.GetNewGenerationDataArchetype(strArchetype);

			if (modData != null && !string.IsNullOrEmpty(modData.strDungeonName)) {
				gdeNewEntry.strLocationName = modData.strDungeonName;
			} else if (strName == null) {
				gdeNewEntry.strLocationName = dmUtilities.RollOnTable(datafile.strNamingTable, 0);
			} else {
				gdeNewEntry.strLocationName = strName;
			}
			gdeNewEntry.dungeonArchetype = strArchetype;
			gdeNewEntry.bAreaCleared = false;
			gdeNewEntry.bBossDefeated = false;
			gdeNewEntry.bVisitedByHero = false;
			gdeNewEntry.bCanBeClaimedByDmansKiller = true;
			gdeNewEntry.numFloors = dmUtilities.GetIntValue(datafile.numFloors);
			gdeNewEntry.strMonsterMenace = datafile.dungeonMenace;
			// A null tile gives the entry the invalid location (-1, -1).
			if (dungeonTile != null) {
				gdeNewEntry.location = dungeonTile.Location;
			} else {
				gdeNewEntry.location = new LocValue(-1, -1);
			}
			gdeNewEntry.status = LocationStatus.undiscovered;
			gdeNewEntry.baseThreat = iAdjustedThreat;

			if (modData != null) {
				gdeNewEntry.iModDataId = modData.id;
				gdeNewEntry.bDungeonHasBeenModdedByAdventureMap = true;
				gdeNewEntry.numFloors = modData.GetMaxFloorsViaRoll();
				gdeNewEntry.baseThreat = modData.GetStartingThreat();
			}


			// Sized after the modifier has had its say, so the array always matches the final
			// floor count.
			gdeNewEntry.downStairwaysOnFloor = new int[gdeNewEntry.numFloors];


			if (iForcedDungeonID < 0) {
				locationDictionary.Add(iLocationIDIndex, gdeNewEntry);
				gdeNewEntry.id = iLocationIDIndex;
				iLocationIDIndex++;

				return iLocationIDIndex - 1;
			}

			locationDictionary.Add(iForcedDungeonID, gdeNewEntry);
			gdeNewEntry.id = iForcedDungeonID;
			return iForcedDungeonID;
		}

		/// <summary>
		/// Makes up to 10000 attempts to find a tile offset from the centre by 10 to 39 on each
		/// axis, each with a random sign, when the random integer is non-negative. The tile must be
		/// unexplored, unclipped, empty, and desert, grassland, forest or badlands, and its threat
		/// must be at least the centre's. Returns null if no attempt succeeds.
		/// </summary>
		public static GazetteerDungeonEntry GenerateRumoredDungeonBasedOnLocation(LocValue centralLocation, string strForcedDungeonArc = null ) {
			const int kLoopMax = 10000;
			const int kMinBufferRange = 10;
			const int kMaxBufferRange = 40;

			int iLoop = 0;

			LocValue attemptedLoc;
			WorldTile chosenTile = null;
			var worldData = (dmVoronoiOverworld)theGame.theWorld;
			int iMyThreat = worldData.DetermineThreatFromLocation(centralLocation);

			// find a good dungeon tile
			bool foundASinglePass = false;
			int iNewDungeonThreat = 0;
			while (iLoop < kLoopMax && !foundASinglePass) {

				++iLoop;
				attemptedLoc = centralLocation;
				attemptedLoc.X += ((dmUtilities.RandomInt() % (kMaxBufferRange - kMinBufferRange)) + kMinBufferRange) * (dmUtilities.RandomDouble() <= 0.5 ? 1 : -1);
				attemptedLoc.Y += ((dmUtilities.RandomInt() % (kMaxBufferRange - kMinBufferRange)) + kMinBufferRange) * (dmUtilities.RandomDouble() <= 0.5 ? 1 : -1);

				chosenTile = worldData.GetTile(attemptedLoc);

				if (chosenTile == null || chosenTile.bExplored || chosenTile.bClipped || !chosenTile.IsEmpty()) {
					continue;
				}

				if (chosenTile.iTerrain != TerrainType.TT_DESERT && chosenTile.iTerrain != TerrainType.TT_GRASSLAND && chosenTile.iTerrain != TerrainType.TT_FOREST && chosenTile.iTerrain != TerrainType.TT_BADLANDS) {
					continue;
				}

				iNewDungeonThreat = worldData.DetermineThreatFromLocation(attemptedLoc);
				if (iNewDungeonThreat >= iMyThreat) {
					foundASinglePass = true;
				}
			}

			if (!foundASinglePass) {
				return null;
			}

			// set up forced dungeon type... other jazz will follow.
			if (strForcedDungeonArc == null) {
				strForcedDungeonArc = GetRumorDungeonTypeBasedOnAreaAndRoll(iNewDungeonThreat, chosenTile);
			}

			// Moment of Truth
			dmGateway newGateway = worldData.GenerateDungeon(theGame, chosenTile, strForcedDungeonArc);
			// The gateway is hidden, moved off the map and excluded from saving. The entry is
			// flagged rumored and pending, so UpdateGatewayStatusOnOverworldLoad creates the real
			// gateway on the next overworld load.
			newGateway.bDontSave = true;
			newGateway.Location = new LocValue( -1, -1 );

			// get and update the GazetteerLocationEntry, because while we hav location data, we don't know this place is a rumor yet
			newGateway.bDontDrawMe = true;
			GazetteerDungeonEntry newDungeonEntry = GetGDEForDungeon(newGateway.locationDataID);
			newDungeonEntry.status = LocationStatus.rumored;
			newDungeonEntry.bNeedsToBeAddedToOverworld = true;

			return newDungeonEntry;
		}

		/// <summary>
		/// A roll above 0.7 (a 30% chance) tries the variant types. Swamp needs a row above 35 and
		/// threat above 5; graveyard needs forest and threat above 4; the tower, temple and castle
		/// types need threat above 6. If no variant condition holds, it falls through to the
		/// standard caves: type e above threat 12, otherwise a, b or c about one third each.
		/// </summary>
		static string GetRumorDungeonTypeBasedOnAreaAndRoll(int iSelectedAreaThreat, WorldTile checkTile) {
			double kVariantRandRoll = 0.7;

			// 30% chance we generate a variant cave-type dungeon
			if (dmUtilities.RandomDouble() > kVariantRandRoll) {
				double dRoll = dmUtilities.RandomDouble();
				if (dRoll < 0.33f && checkTile.Location.Y > 35 && iSelectedAreaThreat > 5) {
					return "swamp_dungeon_data";
				} else if (dRoll < 0.66 && checkTile.iTerrain == TerrainType.TT_FOREST && iSelectedAreaThreat > 4) {
					return "graveyard_ruin_data";
				} else if (iSelectedAreaThreat > 6) {
					// Rarely, spawn a tower dungeon
					double dVariantRoll = dmUtilities.RandomDouble();
					
					// Example: at threat 8 on plains, a first roll of 0.8 and a dRoll of 0.5 skip
					// swamp and graveyard. A second roll of 0.7 then lands in the 0.66–0.77 band
					// and gives fallen_castle_bandit.
					if (dVariantRoll < 0.33) {
						return "tower_dungeon_data";
					} else if (dVariantRoll < 0.66) {
						return "temple_dungeon_data";
					} else if (dVariantRoll < 0.77f) {
						return "fallen_castle_bandit";
					} else if (dVariantRoll < 0.88f) {
						return "fallen_castle_orc";
					} else {
						return "fallen_castle_lizardmans";
					}
				}
			}

			// 70% chance of spawning a normal caving dungeon, or if faction is too low threat for the above anyway
			if (iSelectedAreaThreat > 12) {
				return "standard_dungeon_e";
			}

			double dDetailRoll = dmUtilities.RandomDouble();
			if (dDetailRoll <= 0.33f) {
				return "standard_dungeon_a";
			} else if (dDetailRoll <= 0.66f) {
				return "standard_dungeon_b";
			} else {
				return "standard_dungeon_c";
			}
		}

		/// <summary>
		/// The town must exist. An unknown name makes GetGTEForTown return null, and reading its
		/// location then throws.
		/// </summary>
		public static GazetteerDungeonEntry GetClosestDungeonToTown(string townName) {
			int dummyVar = 0;
			return GetClosestDungeonToTown(GetGTEForTown( townName, ref dummyVar ));
		}

		public static GazetteerDungeonEntry GetClosestDungeonToTown(GazetteerTownEntry gte) {
			int iDist = 0;
			return GetClosestDungeonToLocation(gte.location, ref iDist);
		}

		/// <summary>
		/// The distance returned through the ref argument is squared. It stays int.MaxValue when
		/// the table is empty, the test location is invalid, or there is no dungeon.
		/// </summary>
		public static GazetteerDungeonEntry GetClosestDungeonToLocation(LocValue testLoc, ref int iClosestDistance) {
			iClosestDistance = int.MaxValue;
			if (locationDictionary.Count == 0) {
				return null;
			}

			GazetteerDungeonEntry desiredEntry = null;
			if (!testLoc.IsValid()) {
				return null;
			}

			foreach (KeyValuePair<int, GazetteerLocationEntry> entry in locationDictionary) {

				if (entry.Value is GazetteerDungeonEntry) {
					int iSqDist = testLoc.SquareDistanceFrom(entry.Value.location);
					if (iSqDist < iClosestDistance) {
						desiredEntry = (GazetteerDungeonEntry)entry.Value;
						iClosestDistance = iSqDist;
					}
				}
			}

			return desiredEntry;
		}


		/// <summary>
		/// Orders entries by iTempSortingValue, smallest first.
		/// </summary>
		static int SortGLE(GazetteerLocationEntry x, GazetteerLocationEntry y) {
			if (x.iTempSortingValue < y.iTempSortingValue) {
				return -1;
			} else if (x.iTempSortingValue > y.iTempSortingValue) {
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Collects entries with valid locations inside the rectangle whose tile exists and is
		/// explored, or that are rumored even if unexplored. Each entry's distance to centerLoc,
		/// truncated to an int, is stored in iTempSortingValue, and the list is returned nearest
		/// first.
		/// </summary>
		public static List<GazetteerLocationEntry> GetKnownLocationsOnOverworldMap(int x, int y, int xSize, int ySize, LocValue centerLoc) {
			Rectangle subRect = new Rectangle(x, y, xSize, ySize);
			List<GazetteerLocationEntry> locReturn = new List<GazetteerLocationEntry>();

			wgWorldData theWorldData = dmGazetteer.theGame.theCurrentLevel;

			foreach (var gazetEntryKeyValue in dmGazetteer.locationDictionary) {
				GazetteerLocationEntry gazetEntry = gazetEntryKeyValue.Value;
				if (!gazetEntry.location.IsValid()) {
					continue;
				}

				// Rectangle.Contains includes the left and top edges but excludes the right and
				// bottom edges.
				if (subRect.Contains(gazetEntry.location.X, gazetEntry.location.Y)) {
					WorldTile tileCheck = theWorldData.GetTile(gazetEntry.location.X, gazetEntry.location.Y);
					if (tileCheck != null) {
						if (tileCheck.bExplored || gazetEntry.status == LocationStatus.rumored) {
							Vector2 diff = (Vector2)(gazetEntry.location - centerLoc);
							gazetEntry.iTempSortingValue = (int)diff.Length();
							locReturn.Add(gazetEntry);
						}
					}
				}
			}

			locReturn.Sort(SortGLE);
			return locReturn;
		}

		/// <summary>
		/// Also grants a mastery point and a starting polearm to the current hero, so a hero must
		/// be present.
		/// </summary>
		public static void UnlockBannermans() {
			bBannermansUnlocked = true;
			theGame.dungeonMans.AddPointToMastery("mastery_polearms", true);
			dmItem newWeapon = theGame.SpawnItemFromArchetype("weapon_polearm_t0");
			theGame.dungeonMans.GiveItemToCharacter(newWeapon, 1);
		}

		/// <summary>
		/// Returns the first quest for that area that has no quest giver yet, or null.
		/// </summary>
		public static dmQuest GetUnassignedQuestForTown( string levelName ) {
			dmQuest desiredQuest = null;

			for (int i = 0; i < questList.Count; i++) {
				if (questList[i].questGiverAreaName == levelName && questList[i].questGiver == null) {
					desiredQuest = questList[i];

					return desiredQuest;
				}
			}

			return desiredQuest;
		}

		public static dmQuest GetQuest( string strQuestName ) {
			dmQuest desiredQuest = null;

			for (int i = 0; i < questList.Count; i++) {
				if (questList[i].questName == strQuestName) {
					desiredQuest = questList[i];

					return desiredQuest;
				}
			}

			return desiredQuest;
		}

		/// <summary>
		/// No duplicate check: accepting the same quest twice makes it count twice on later kills.
		/// </summary>
		public static void HeroAcceptQuest( dmQuest acceptedQuest ) {
			heroCurrentQuestList.Add(acceptedQuest);
		}

		/// <summary>
		/// For kill quests, a creature tag matching the target counts one kill, capped at the goal,
		/// and completion is rechecked. For item quests, a match spawns a treasure holding the
		/// quest item; if several item quests match, only the last treasure is returned. For
		/// named-monster quests, the first target with the creature's name is marked crushed.
		/// </summary>
		public static dmTreasure UpdateQuestsBasedOnDeathOf( dmCreature dmCreature ) {
			dmTreasure newTreasure = null;
			foreach (dmQuest quest in heroCurrentQuestList) {
				if (quest.qtType == QuestType.QT_KILL) {
					// Search for tags
					foreach (string questTag in dmCreature.tags) {
						if (questTag == quest.targetMonster) {
							quest.iKillsMade++;
							if (quest.iKillsMade > quest.iGoalQuantity) {
								quest.iKillsMade = quest.iGoalQuantity;
							}
							quest.DetermineQuestCompletion();
							break;
						}
					}
				}

				if (quest.qtType == QuestType.QT_ITEM) {
					foreach (string questTag in dmCreature.tags) {
						if (questTag == quest.targetMonster) {
							dmTreasure questItemTreasure = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
							dmItem questItem = theGame.SpawnItemFromArchetype(quest.targetItemArc);
							questItemTreasure.AssignItem(questItem, new LocValue(-1, -1));
							newTreasure = questItemTreasure;
							break;
						}
					}
				}

				if (quest.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER) {
					for (int i = 0; i < quest.namedMonstersToCrush.Count; i++) {
						if( quest.namedMonstersToCrush[i].monsterName == dmCreature.Name ) {
							// The target is taken out, flagged and re-added, which moves it to the
							// end of the list. The break straight after keeps the loop from
							// reaching it again.
							QuestNamedMonsterTarget newVal = quest.namedMonstersToCrush[i];
							quest.namedMonstersToCrush.Remove( newVal );
							newVal.bCrushed = true;
							quest.namedMonstersToCrush.Add( newVal );
							break;
						}
					}
				}
			}

			return newTreasure;
		}

		/// <summary>
		/// Only the first unfinished item quest for that archetype gets credit for each pickup.
		/// </summary>
		public static void UpdateQuestsBasedOnCollectionOf( dmItem item ) {
			foreach (dmQuest quest in heroCurrentQuestList) {
				if (!quest.bReadyToTurnIn && quest.qtType == QuestType.QT_ITEM && quest.targetItemArc == item.ArchetypeName) {
					quest.iKillsMade++;
					quest.DetermineQuestCompletion();

					// Break to ensure two quests for the same item don't get counted
					break;
				}
			}
		}

		public static void GenerateFreshUnusedMenacesList() {
			unusedMenaces = new List<dmMenace>();

			foreach (dmGeneratorData generationData in theGame.generationArchetypes) {
				// The exact type is compared, so subclasses of dmMenace are not collected.
				if (generationData.GetType() == typeof(dmMenace)) {
					dmMenace newMenace = (dmMenace)generationData;
					unusedMenaces.Add(newMenace);
				}
			}
		}

		/// <summary>
		/// Same random easy-menace pick as GenerateMenaceForTown. The dungeon must already exist
		/// under that name, because its entry is looked up and overwritten before anything else is
		/// checked.
		/// </summary>
		public static dmMenace GenerateMenaceForDungeon( string dungeonName, LocValue location, dmGame theGame ) {
			if (unusedMenaces == null) {
				GenerateFreshUnusedMenacesList();
			}

			dmMenace desiredMenace;

			List<dmMenace> easyOnes = new List<dmMenace>();
			foreach (dmMenace m in unusedMenaces) {
				if (m.iDifficulty <= 1) {
					easyOnes.Add(m);
				}
			}

			int index = dmUtilities.RandomInt() % easyOnes.Count;
			desiredMenace = easyOnes[index];

			usedMenaces.Add(desiredMenace);

			int dummyVar = 0;
			GazetteerDungeonEntry gde = GetGDEForDungeon(dungeonName, ref dummyVar);
			gde.dungeonArchetype = desiredMenace.strDungeonType;
			gde.strMonsterMenace = desiredMenace.strMenaceName;

			if (desiredMenace == null) {
				throw new Exception("wtf null meance");
			}

			return desiredMenace;
		}

		/// <summary>
		/// The town must exist; an unknown name makes GetGTEForTown return null and reading menace
		/// then throws.
		/// </summary>
		public static dmMenace GetMenaceForTown( string townName ) {
			int dummyVar = 0;
			return GetGTEForTown(townName, ref dummyVar).menace;
		}

		/// <summary>
		/// The literal "none" means no menace. Otherwise used menaces are searched before unused
		/// ones.
		/// </summary>
		internal static dmMenace GetMenace(string p) {
			if (p == "none") {
				return null;
			}

			foreach (dmMenace m in usedMenaces) {
				if (p == m.strMenaceName) {
					return m;
				}
			}

			foreach (dmMenace m in unusedMenaces) {
				if (p == m.strMenaceName) {
					return m;
				}
			}

			return null;
		}

		/// <summary>
		/// Always creates a base dmPerk, whatever the archetype's own type is, and initialises it
		/// from the archetype.
		/// </summary>
		public static dmPerk GetPerk(dmPerk newPerk) {
			dmPerk newbie = (dmPerk) Activator.CreateInstance(typeof(dmPerk));
			newbie.InitFromArchetype(newPerk);
			return newbie;
		}

		public static dmPerk GetPerkReference(string _perkName) {
			return (dmPerk)theGame.GetGameSystemDataArchetype(_perkName);
		}

		/// <summary>
		/// Runs after a save is read. Each location finishes its own loading, then the chroma
		/// bitmask is restored from the academy unlock count.
		/// </summary>
		public static void PostLoadCleanup(dmGame theGame) {

			foreach (var entry in dmGazetteer.locationDictionary) {
				entry.Value.PostLoadCleanup(theGame);
			}

			chromaColorsUnlocked = academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.CHROMASUNLOCKED);
			// if old Gazetteer, unlock the starting chromas
			if (chromaColorsUnlocked < 0x3F) {
				chromaColorsUnlocked = 0x3F;
			}
		}

		public static dmAllegiance GetAlleigance(string strMyAllegiance) {
			return (dmAllegiance)theGame.GetGameSystemDataArchetype(strMyAllegiance);
		}

		/// <summary>
		/// Reapplies a saved appearance to a consumable archetype. The last descriptor with the
		/// consumable's name wins, and its name, sprite, identified flag and sensed flag are copied
		/// over. Consumables with no descriptor are left as they are.
		/// </summary>
		public static void AssignConsumableToItemDescriptor(dmConsumable consumableArc) {

			dmUnidentifiedItemDescriptor descriptor = null;
			foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs) {
				if (desc.assignedArc == consumableArc.Name) {
					descriptor = desc;
				}
			}

			if (descriptor == null) {
				return;
			}

			consumableArc.unidName = descriptor.strUnidName;
			consumableArc.spriteName = descriptor.strSprite;
			consumableArc.AssignSprite(theGame.theRenderer.GetSpriteByName(consumableArc.spriteName));
			consumableArc.bIsIdentified = descriptor.bIdentified;
			consumableArc.bHasBeenSpiderSensed = descriptor.bHasBeenSpideySensed;

			descriptor.assignedArc = consumableArc.Name;
		}

		/// <summary>
		/// Each library unlock adds 0.1; for example, 3 unlocks give 0.3.
		/// </summary>
		public static float GetSpideySenseBasedOnAcademyLibrary() {
			return academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY) * 0.1f;
		}

		public static bool IsMuseumUnlocked() {
			return academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE) > 0;
		}

		/// <summary>
		/// Creates the list on demand. Contains uses the record type's equality, so adding the same
		/// record twice keeps one copy.
		/// </summary>
		public static void AddRecordOfPlayerCharacter(RecordOfPlayerCharacter rec) {
			if (pcList == null) {
				pcList = new List<RecordOfPlayerCharacter>();
			}

			if (!pcList.Contains(rec)) {
				pcList.Add(rec);
			}
		}

		/// <summary>
		/// Looks up by name. When asked, it creates and registers a record from the current hero's
		/// name and sprite, which requires a hero to be present.
		/// </summary>
		public static RecordOfPlayerCharacter GetRecordOfPlayerCharacter(string rec, bool bCreateNewBasedOnCurrentDmansIfNull = false) {
			if (pcList == null) {
				return null;
			}

			foreach (RecordOfPlayerCharacter selected in pcList) {
				if (selected.strName == rec) {
					return selected;
				}
			}

			if (!bCreateNewBasedOnCurrentDmansIfNull) {
				return null;
			}

			RecordOfPlayerCharacter newRec = new RecordOfPlayerCharacter() { strName = theGame.dungeonMans.Name, strHeroSprite = theGame.dungeonMans.strHeroSprite };
			AddRecordOfPlayerCharacter(newRec);
			return newRec;
		}

		/// <summary>
		/// One entry per teacher record, so the same mastery can appear more than once.
		/// </summary>
		public static List<string> GetAllMasteriesTaughtAtAcademy() {
			List<string> retVal = new List<string>();
			foreach (RecordOfPlayerCharacter record in pcList) {
				if (record.bIsTeacher) {
					retVal.Add(record.strBestMasteryArc);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Alive heroes who were neither accepted by the academy nor placed in the world.
		/// </summary>
		public static List<RecordOfPlayerCharacter> GetUnusedNonHeroCharacters() {
			List<RecordOfPlayerCharacter> retVal = new List<RecordOfPlayerCharacter>();
			foreach (RecordOfPlayerCharacter selected in pcList) {
				if (!selected.bIsAlive) {
					continue;
				}

				if (selected.bWasAcceptedByAcademy || selected.bIsUsedInWorld) {
					continue;
				}

				retVal.Add(selected);
			}

			return retVal;
		}

		public static RecordOfPlayerCharacter GetFirstDeadAndForgottenDungeonmans() {
			return pcList.FirstOrDefault(r => r.careerStatus == HeroCareerStatus.dead_and_forgotten);
		}

		/// <summary>
		/// Keeps every record except those still adventuring, rejected by the academy, or dead and
		/// forgotten.
		/// </summary>
		public static List<RecordOfPlayerCharacter> GetDeadAndRetiredHeroCharacters() {
			List<RecordOfPlayerCharacter> retVal = new List<RecordOfPlayerCharacter>();
			foreach (RecordOfPlayerCharacter selected in pcList) {
				if (selected.careerStatus == HeroCareerStatus.adventuring ||
				    selected.careerStatus == HeroCareerStatus.rejected_from_academy ||
				    selected.careerStatus == HeroCareerStatus.dead_and_forgotten) {
					continue;
				}
				
				retVal.Add(selected);
			}

			return retVal;
		}

		/// <summary>
		/// Unlike GetUnusedNonHeroCharacters, this does not check bIsAlive; it excludes teachers
		/// instead.
		/// </summary>
		public static RecordOfPlayerCharacter GetRandomUnusedRejectedApplicant() {
			if (pcList == null || pcList.Count == 0) {
				return null;
			}

			List<RecordOfPlayerCharacter> unused = new List<RecordOfPlayerCharacter>();
			foreach (RecordOfPlayerCharacter rPC in pcList) {
				if (!rPC.bWasAcceptedByAcademy && !rPC.bIsUsedInWorld && !rPC.bIsTeacher) {
					unused.Add(rPC);
				}
			}

			if (unused.Count == 0) {
				return null;
			}

			int index = dmUtilities.RandomInt() % unused.Count;
			return unused[index];
		}

		/// <summary>
		/// Returns heroes buried or turned ghost teacher in this dungeon who have not been
		/// collected yet. A negative floor matches any floor. Infinite-dungeon mode always returns
		/// an empty list.
		/// </summary>
		public static List<RecordOfPlayerCharacter> GetUncollectedDungeonmansWhoDiedHere(GazetteerDungeonEntry gde, int iFloorNum = -1) {
			List<RecordOfPlayerCharacter> retVal = new List<RecordOfPlayerCharacter>();
			if (dmFiniteDungeon.bInfiniteDungeonMode) {
				return retVal;
			}

			int iDungeonID = gde.id;

			List<RecordOfPlayerCharacter> rejectedHeroes = GetDeadAndRetiredHeroCharacters();
			if (rejectedHeroes.Count == 0) {
				return retVal;
			}

			foreach (RecordOfPlayerCharacter selected in rejectedHeroes) {
				if (selected.careerStatus == HeroCareerStatus.dead_and_buried || selected.careerStatus == HeroCareerStatus.dead_and_ghost_teacher) {
					if (!selected.bHasBeenCollectedByFutureGraduate && selected.iDeathLocation_GDE_ID == iDungeonID) {
						if (iFloorNum < 0 || (iFloorNum >= 0 && selected.iDeathLocation_Floor == iFloorNum)) {
							retVal.Add(selected);
						}
					}
				}
			}

			return retVal;
		}
		// Scroboss stuff!

		public static void ScrobossDialog_QuestIsOver() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scrobold_berserker_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "'Oh Great ^1Scroboss!^7 You have returned to us, unworthy and tiny as we are. But we have nothing more for you, O leader. We are simply dirty and red.'";
			dialog.iNumResponses = 1;
			dialog.dialogResponses[0] = "You are all of those things, and worse. Much worse. And you smell.";

			hero.dialogReason = HeroDialogReason.HERODR_JustADialog;

			game.SpawnDialog(dialog, 0.0f);
		}

		/// <summary>
		/// Opening scene. It also marks the quest as started.
		/// </summary>
		public static void ScrobossDialog_StartQuest1() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scrobold_berserker_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "You approach the old familiar Warrens, this time adorned in the silly red costume of some sort of Scrobold leader. ";
			dialog.strDialogText += "Chittering and clanking noises echo from the entrance. Unusual behavior, normally they scamper as deep and far as possible. ";
			dialog.strDialogText += "One of the larger Scrobolds steps forward, squinting in the harsh sunlight. He looks at you, trembling, and can barely form the words. 'Are you... you ^1Scroboss^7? Great ^1Scroboss?^7'";
			dialog.iNumResponses = 1;
			dialog.dialogResponses[0] = "Y... Yes. Yes I am. Your ^1Scroboss^7 stands before you.";

			hero.dialogReason = HeroDialogReason.SCROBOSS_StartQuest01;

			game.SpawnDialog(dialog, 0.0f);

			scroboss_bHasStartedQuest = true;
		}

		public static void ScrobossDialog_StartQuest2() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scrobold_berserker_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "The crowd of Scrobolds chitters in fear and awe, and as a whole they drop to their dirty knees. The one who spoke earlier now scrapes even lower. ";
			dialog.strDialogText += "'Great ^1Scroboss^7, we have for you the gift, the ^9Bringer of the End^7, waiting for you to use your great power to unlock it. So great is your power!";
			dialog.iNumResponses = 1;
			dialog.dialogResponses[0] = "Hundreds of Dungeonmens have searched this place upsidedown and sideways, where the hell would you hide something called a ^9Bringer of the End^7?!";

			hero.dialogReason = HeroDialogReason.SCROBOSS_StartQuest02;

			game.SpawnDialog(dialog, 0.0f);
		}

		public static void ScrobossDialog_StartQuest3() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scrobold_berserker_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "'Oh! No great ^1Scroboss^7, please spare us your wrath! The magic is great! It is here but not here, beyond reach but safe within. Yes? You understand? Powerful magic to keep safe. ";
			dialog.strDialogText += "Summon it forth with your great power, great mighty! Bring forth ^1500 Poofs of Strimf^7'";
			dialog.iNumResponses = 1;
			dialog.dialogResponses[0] = "FIVE HUNDRED PROOFS? Get f-- wait, what did you say? P... Poofs? Strimf?";

			hero.dialogReason = HeroDialogReason.SCROBOSS_StartQuest03;

			game.SpawnDialog(dialog, 0.0f);
		}

		/// <summary>
		/// The dialog reason changes to the turn-in step only when the hero carries at least 500
		/// poofs. Otherwise the previous reason is left as it was.
		/// </summary>
		public static void ScrobossDialog_StartQuest4() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scrobold_berserker_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "'No not ^oProof of Stremf^7, who want that? No no: ^1Poof of Strimf^7, a true mark of big mighty strimf! Earned in the most legit possible fashion, farmed from crowds of the toughest and scariest of monsters. ";
			dialog.strDialogText += "When you have ^1500^7 of them, the call will be answered and the ^9Bringer of the End^7 will arrive for you! It is written! In dirt!'";
			dialog.iNumResponses = 1;

			int iPoofinatorsImHipToYourAct = hero.GetItemQuantity("poof_of_strimf");
			if (iPoofinatorsImHipToYourAct >= 500) {
				dialog.dialogResponses[0] = "Yes yes, I have here 500 Poofs of Strimf! Tiny and red, just like you. Now break the seal, your ^1Scroboss^7 commands it!";
				hero.dialogReason = HeroDialogReason.SCROBOSS_TurnInPoofs;
			} else if (iPoofinatorsImHipToYourAct > 0) {
				dialog.dialogResponses[0] = "I've got " + iPoofinatorsImHipToYourAct.ToString() + " right here, but that isn't quite 500, is it? Keep your filthy, ragged shorts on, you crimson bootlickers, I shall return.";
			} else {
				dialog.dialogResponses[0] = "I've never so much as seen a ^1Poof of Strimf^7, guess I've got some adventuring to do.";
			}

			game.SpawnDialog(dialog, 0.0f);
		}

		/// <summary>
		/// Shown when the hero returns mid-quest. It uses the same 500-poof check and responses as
		/// the fourth quest dialog.
		/// </summary>
		public static void ScrobossDialog_QuestUpdate() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("scrobold_berserker_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "'Great ^1Scroboss!^7 You have returned to us! Your gift awaits, in Hiding Beyond Reaching, please master break the seal with 500 ^1Poofs of Strimf^7!";
			dialog.iNumResponses = 1;

			int iPoofinatorsImHipToYourAct = hero.GetItemQuantity("poof_of_strimf");
			if (iPoofinatorsImHipToYourAct >= 500) {
				dialog.dialogResponses[0] = "Yes yes, I have here 500 Poofs of Strimf! Tiny and red, just like you. Now break the seal, your ^1Scroboss^7 commands it!";
				hero.dialogReason = HeroDialogReason.SCROBOSS_TurnInPoofs;
			} else if (iPoofinatorsImHipToYourAct > 0) {
				dialog.dialogResponses[0] = "I've got " + iPoofinatorsImHipToYourAct.ToString() + " right here, but that isn't quite 500, is it? Keep your filthy, ragged shorts on, you crimson bootlickers, I shall return.";
			} else {
				dialog.dialogResponses[0] = "I've never so much as seen a ^1Poof of Strimf^7, guess I've got some adventuring to do.";
			}

			game.SpawnDialog(dialog, 0.0f);
		}

		/// <summary>
		/// Spawns the reward weapon and tosses it onto a nearby tile, then removes one poof 500
		/// times. It also stops the music, plays a sound, adds 1000 to the camera shake, grants the
		/// achievement and marks the quest finished.
		/// </summary>
		public static void ScrobossDialog_TurnInProofs() {
			dmGame game = dmUtilities.theGame;
			dmHero hero = game.dungeonMans;

			dmDialogBox dialog = new dmDialogBox();

			dialog.dialogInstigator = hero;
			dialog.bUseInstigatorSpriteList = true;
			dialog.instigatorSprites.Add(game.theRenderer.GetSpriteByName("vedar_gal_sprite"));

			dialog.strName = "Legend of the Scroboss";
			dialog.strDialogText = "^9WE SHaLL SoON SEE WhO COMmANDS WHo HErE, DUNGeONMANS^7";
			dialog.iNumResponses = 1;
			dialog.dialogResponses[0] = "!!";

			game.SpawnDialog(dialog, 0.0f);

			// reward
			dmItem reward = game.SpawnItemFromArchetype("weapon_vedar_gal");
			WorldTile tileToGoBonkOn = dmUtilities.GetSuitableNearbyTileForLootToss(hero.Location);
			dmUtilities.TossLoot(hero.Location, tileToGoBonkOn.Location, reward, false);

			// take away the proofs
			for (int i = 0; i < 500; i++) {
				hero.RemoveItemFromInventory("poof_of_strimf", true);
			}

			// fun times rumble!
			dmAudio.StopMusic();
			dmAudio.PlayFX("vedar_gal_sound", 0.0f);
			game.camShakeTime += 1000;
			dmChievo.GrantAchievement(AchievementEnum.VEDAR_GAL_GET);

			scroboss_bHasFinishedQuest = true;
		}

		/// <summary>
		/// Exact, case-sensitive comparison, unlike the case-insensitive town and location lookups.
		/// </summary>
		public static bool IsNameInUse(string strDungeonName) {
			foreach (KeyValuePair<int, GazetteerLocationEntry> locationPair in locationDictionary) {
				if (locationPair.Value.strLocationName == strDungeonName) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A record whose item has the same name is reused and moved to the latest death location;
		/// otherwise a new record is made. Contains keeps a reused record from being listed twice.
		/// </summary>
		public static void CreateDroppedRenownItemRecordFor(dmEquippable renownedItem, dmHero hero) {
			RecordOfDroppedRenownItem record = allDroppedRenownItems.FirstOrDefault(r => r.droppedItem.GetName() == renownedItem.GetName()) ?? new RecordOfDroppedRenownItem();
			
			record.droppedItem = renownedItem;
			record.droppedLocationID = idOfLocationOfMostRecentDeath;
            record.nameOfHeroWhoDroppedIt = hero.GetHeroNameAndTitle(false);

			if (!allDroppedRenownItems.Contains(record)) {
				allDroppedRenownItems.Add(record);
			}
		}

		/// <summary>
		/// Refreshes the level's gazetteer id by name through the ref argument, then collects the
		/// items dropped at that id. An id of 0 or less returns null, so the location stored under
		/// id 0 is treated as having no id here.
		/// </summary>
		public static List<dmItem> GetAllDroppedRenownItemsAtThisLocation(wgWorldData levelIRuleOver) {
			// Do we have a non-stupid ID for the gazetteer
			GetLocationEntry<GazetteerLocationEntry>(levelIRuleOver.levelName, ref levelIRuleOver.myIDInGazetteer);
			if (levelIRuleOver.myIDInGazetteer <= 0) {
				return null;
			}

			List<dmItem> retVal = new List<dmItem>();
			foreach (RecordOfDroppedRenownItem record in allDroppedRenownItems) {
				if (record.droppedLocationID == levelIRuleOver.myIDInGazetteer) {
					retVal.Add(record.droppedItem);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Picks uniformly among unassigned records (location -1) with one pass: the nth candidate
		/// replaces the current pick with probability 1/n. With three candidates, the third wins
		/// with chance 1/3 and the first survives 1 × 1/2 × 2/3 = 1/3. The chosen item is handed to
		/// the creature if one is given, and every record of that item is removed.
		/// </summary>
		public static dmItem GetRandomLostRenownWeaponAndOptionallyAssignItToCreature(dmCreature creature = null ) {
			if (allDroppedRenownItems == null) {
				return null;
			}

			dmItem rolledItem = null;
			double chanceMod = 1;
			foreach( RecordOfDroppedRenownItem record in allDroppedRenownItems ) {
				// unassigned
				if( record.droppedLocationID == -1 ) {
					if( dmUtilities.RandomDouble() < 1.0 / chanceMod ) {
						rolledItem = record.droppedItem;
					}

					chanceMod += 1;
				}
			}

			// failed to get a valid number
			if( rolledItem == null ) {
				return null;
			}

			creature?.AddStolenItemToReturn( rolledItem );
			allDroppedRenownItems.RemoveAll( r => r.droppedItem == rolledItem );
			return rolledItem;
		}

		/// <summary>
		/// Other records at the same location are sent back to the unassigned pool (-1), and every
		/// record of the item the monster now holds is dropped.
		/// </summary>
		public static void RecordLostRenownItemAsAssignedToMonsterAndClearOtherLostItemsFromThisLocation(dmItem itemThatMonsterHas, int locationID) {
			if( allDroppedRenownItems == null ) {
				return;
			}
			foreach( RecordOfDroppedRenownItem record in allDroppedRenownItems ) {
                if( record.droppedLocationID != locationID ) {
                    continue;
                }

                // clear it on the same dungeon, if different inventories happen to have the same dropped item defined.
                if (record.droppedItem != itemThatMonsterHas) {
                    record.droppedLocationID = -1;
                }
            }

            allDroppedRenownItems.RemoveAll(r => r.droppedItem == itemThatMonsterHas);
        }

		/// <summary>
		/// Echoes depend on the overworld map's string variable being exactly "true"; a missing or
		/// non-string variable returns false.
		/// </summary>
		public static bool CanSpawnEchoes() {
			return dmGazetteer.GetMapScriptVar_String("renown_unlocked", "overworld") == "true";
		}

		/// <summary>
		/// Bit c set means chroma c is unlocked. It is loaded from the academy in PostLoadCleanup
		/// and saved back there by UnlockNewChroma.
		/// </summary>
		static int chromaColorsUnlocked;

		public static bool IsChromaUnlocked( int c ) {
			return ( chromaColorsUnlocked & ( 1 << c ) ) != 0;
		}

		/// <summary>
		/// The new mask is written straight into the academy unlock count so that it is saved with
		/// academy progress.
		/// </summary>
		public static void UnlockNewChroma( int c ) {
			chromaColorsUnlocked |= 1 << c;
			academyProgress.SetUnlockCountDuringGazetteerLoad( AcademyProgressData.AcademyUnlocksEnum.CHROMASUNLOCKED, chromaColorsUnlocked );
		}

		/// <summary>
		/// Starts at a random index from 1d30−1 and walks downward, wrapping to the top at
		/// num_chroma, for num_chroma checks. For example, starting at 4 with chromas 4 and 3
		/// unlocked, it returns 2 if 2 is locked. It returns -1 when every index checked is
		/// unlocked.
		/// </summary>
		public static int GetRandomLockedChroma() {
			const int kMax = (int)ChromaMaterial.num_chroma;

			int idx = dmUtilities.RollDice( "1d30-1" );
			for( int i = kMax; i > 0; --i ) {
				if( !IsChromaUnlocked( idx ) ) {
					return idx;
				}
				if( --idx < 0 ) {
					idx += kMax;
				}
			}

			return -1;
		}

		/// <summary>
		/// Counts the set bits by shifting right. For example, a mask of 0x3F gives 6.
		/// </summary>
		public static int GetNumberUnlockedChromas() {
			int sum = 0;
			for( int i = chromaColorsUnlocked; i > 0; i >>= 1 ) {
				if( ( i & 1 ) != 0 ) {
					++sum;
				}
			}

			return sum;
		}

		public static string GetAcademyGrowthString() {
			// Writes the label and count, and adds "/max" when max is positive. The ^3 highlight
			// is added only when a positive maximum has been reached. For example, an alchemy
			// count of 4 out of 4 is highlighted, while Books Donated, with a maximum of 0, never
			// shows a maximum. Each line ends with ^7^n.
			void AppendNameToStringBuilderWithDeco( System.Text.StringBuilder sb, string words, int unlockCount, int maxUnlocks ) {
				sb.Append( words );
				sb.Append( " " );

				if( unlockCount >= maxUnlocks && maxUnlocks > 0 ) {
					sb.Append( "^3" );
				}

				sb.Append( unlockCount.ToString() );

				if( maxUnlocks > 0 ) {
					sb.Append( "/" );
					sb.Append( maxUnlocks.ToString() );
				}

				sb.Append( "^7^n" );
			}

			int libCount = dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.LIBRARY );
			int iLibRank = dmGazetteer.academyProgress.GetLibraryRank();
			int alchemistCount = dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST );
			int poultryCount = dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.POULTRY );
			int pigCount = dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.PIGFARM );
			int cartographyCount = dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS );

			var academyText = new System.Text.StringBuilder();
			AppendNameToStringBuilderWithDeco( academyText, "Alchemy Lab", alchemistCount, 4 );
			AppendNameToStringBuilderWithDeco( academyText, "Library Rank", iLibRank, 4 );
			AppendNameToStringBuilderWithDeco( academyText, "Books Donated", libCount, 0 );

			// The three farm and desk lines appear only once their unlock count is above zero. The
			// cartography line is driven by the FOOMWARDENS count.
			if( poultryCount > 0 ) {
				academyText.Append( "^3" );
				academyText.Append( "Battle Poultry Unlocked" );
				academyText.Append( "^7^n" );
			}
				
			if( pigCount > 0 ) {
				academyText.Append( "^3" );
				academyText.Append( "Pig Farm Unlocked" );
				academyText.Append( "^7^n" );
			}
				
			if( cartographyCount > 0 ) {
				academyText.Append( "^3" );
				academyText.Append( "Cartography Desk Unlocked" );
				academyText.Append( "^7^n" );
			}

			return academyText.ToString();
		}
	}
}
