/*
 * Handles one line typed into the developer console. The line is pushed onto the front of the
 * consoleCommands history, split on single spaces, and the first token, lower-cased, picks a case
 * in one large switch. Each case reads its own arguments from the remaining tokens, most of them
 * through dmUtilities.GetIntValue, and then acts directly on shared game state such as the hero in
 * dungeonMans, theCurrentLevel, theWorld, dmGazetteer, dmArmory and the actor lists. Feedback goes
 * to the console through AddStringToConsole or to the game log through AddStringToLog. A few
 * commands call ParseConsoleCommand again with fixed text, so those lines also enter the history.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Linq;
using System.Reflection;
using System.Globalization;
using DungeonMans.VSMode;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
		/// <summary>
		/// Runs a single console command. strCmd is the raw line, for example "giveitem potion 3":
		/// its first word selects the action and the later words are its arguments. Many cases
		/// check the token count first, and when too few are given they print a usage line and
		/// return.
		/// </summary>
		public void ParseConsoleCommand(string strCmd)
    	{
            int iCmd;
    		// Shift our console history!
	    	for (iCmd = consoleCommands.Length-1; iCmd > 0; iCmd--)
		    {
			    consoleCommands[iCmd] = consoleCommands[iCmd-1];
		    }
		    consoleCommands[0] = strCmd;

    		// Splitting on a single space keeps empty tokens, so two spaces in a row produce an
    		// empty argument. For example, "giveitem  sword" yields "giveitem", "" and "sword",
    		// and the item name read from index 1 is the empty string.
    		string[] strInput = strCmd.Split(' ');
    		if (strInput.Length < 1)
    		{
    			return;
    		}
    		// Only the command word is lower-cased here. Arguments keep their case unless a case
    		// lower-cases them itself, so lookups that skip ToLowerInvariant depend on the user
    		// typing the exact case.
    		switch (strInput[0].ToLowerInvariant())
    		{
    			// The whole token array, command word included, is handed to the gazetteer, which
    			// reads its own arguments from it.
    			case "setmapvar":
    				dmGazetteer.Debug_SetVarForCurrentMap(strInput);
    				break;
    			case "getmapvar":
    				dmGazetteer.Debug_GetVarForCurrentMap(strInput);
    				break;
    			case "testlookup":
    				if (strInput.Length <= 1)
    				{
    					AddStringToConsole("archetype please <3");
    					return;
    				}
    				dungeonMans.TestDisplayItemsInLookupForArchetype(strInput[1]);
    				break;
    			case "testitemdata":
    				// Lists every equippable archetype, trinkets excluded, whose itemInfoFlags is
    				// still zero.
    				foreach(var itemArchetype in itemArchetypes)
    				{
    					if (itemArchetype is dmEquippable && !(itemArchetype is dmTrinket) && itemArchetype.itemInfoFlags == 0)
    					{
    						AddStringToConsole("No iteminfoflags set for " + itemArchetype.ArchetypeName);
    					}
    				}
    				break;
    			case "tossalluniquerings":
    				// Spawns one copy of each ring archetype marked unique and tosses each one
    				// onto a nearby tile that is chosen again for every ring.
    				foreach(var itemArchetype in itemArchetypes)
    				{
    					if (itemArchetype is dmRing && itemArchetype.bUniqueItem)
    					{
                    		var uniqueRing = SpawnItemFromArchetype(itemArchetype.ArchetypeName);
    						var ringTile = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
                    		dmUtilities.TossLoot(dungeonMans.Location,ringTile.Location,uniqueRing);
    					}
    				}
    				break;
    			case "testp2lbeatgame":
    				// Runs only when dmPay2Lose reports a purchase. The settings code is read as a
    				// hexadecimal string, so a code of "1A" becomes 26. That number is sent as the
    				// single detail value, with the current brutality as the score. The ironmans
    				// flag picks which of the two leaderboards receives the upload.
    				if (dmPay2Lose.IsPurchased())
    				{
    					int[] scoreDetails = new int[1];
    					scoreDetails[0] = Convert.ToInt32(dmPay2Lose.GetSettingsCode(),16);
    					AddStringToConsole("Turned " + dmPay2Lose.GetSettingsCode() + " into " + scoreDetails[0]);
    					if (dmGazetteer.bIronmansMode)
    					{
    						theLeaderboards.theSteamInterface.UploadScore(Leaderboard.highest_p2l_clear_ironmans,dmPay2Lose.GetCurrentBrutality(),scoreDetails);
    					}
    					else
    					{
					    	theLeaderboards.theSteamInterface.UploadScore(Leaderboard.highest_p2l_clear,dmPay2Lose.GetCurrentBrutality(),scoreDetails);
    					}
    					
    				}
    				break;
    			case "getint":
					// The roll case uses the same GetIntValue call; this case echoes the input
					// string next to its result so the two can be compared.
					int value = dmUtilities.GetIntValue(strInput[1]);
    				AddStringToConsole("Tried to getintvalue for " + strInput[1] + ", got " + value);
    				break;
    			case "testweeklogic":
    				//We're putting the year on the end of the file name, but
    				//we're going to test GetWeekOfYear.
    				//We need to determine weekly formation based on the monday start
    				//We need to transition from 0 through 6 due to clock rollover,
    				//ie if the year starts on a sunday, the first few hours need to put you
    				//in the 52nd week of the previous year.
    				int diceResults = 0;
    				// With one argument, the argument is rolled as dice and that many days are
    				// added to now. With two or more, the month and day are each rolled from their
    				// own argument and combined with the current year. With no argument the
    				// current time is used as it is.
    				DateTime dt = DateTime.Now;
    				var cal = DateTimeFormatInfo.CurrentInfo.Calendar;
    				string str_fileDateLabel = "";
    				if (strInput.Count() == 2)
    				{
    					diceResults = dmUtilities.RollDice(strInput[1]);
    					dt += new TimeSpan(diceResults,0,0,0);
    				}
    				else if (strInput.Count() >= 3)
    				{
    					dt = new DateTime(dt.Year,dmUtilities.RollDice(strInput[1]),dmUtilities.RollDice(strInput[2]));
    				}
    				
    				// Weeks start on Monday, and only a full week counts as week 1, so the days in
    				// early January before the first full Monday-started week belong to the
    				// previous year's last week. When that gives 52 for a January date, the date
    				// is moved back one year so the label carries the year the week belongs to, as
    				// in week_52_year_ followed by the previous year.
    				int weekNum = cal.GetWeekOfYear(dt, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
					if (weekNum == 52 && dt.Month == 1)
					{
						dt = new DateTime(dt.Year - 1, dt.Month, dt.Day);
					}
					str_fileDateLabel = "week_" + weekNum + "_year_" + dt.Year;
					AddStringToConsole("Setting date to " + dt.ToString() + " gives us weekstring: " + str_fileDateLabel);
    				break;
    			case "checkp2ldlc":
    				AddStringToConsole("Is P2L purchased: " + dmPay2Lose.IsPurchased());
    				break;
    			case "freezemonsters":
    				// Only this toggle changes the flag here, so monsters stay frozen until the
    				// command is run again.
    				bFreezeMonsters = !bFreezeMonsters;
    				break;
    			case "tossplottowermap":
					// Builds an adventure map forced to the purple plot tower dungeon and tosses
					// it next to the hero. It then sets three purpletower script vars on the hero
					// to empty strings.
					var purpleMapItem = SpawnItemFromArchetype("adventure_map") as dmAdventureMap;
					purpleMapItem.ForceSpecificDungeon("purple_plot_tower_dungeon_data","Anarosh-Cai, The Tower Imperiled",8);
					dmUtilities.TossLoot(dungeonMans.Location,dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location).Location,purpleMapItem);

					//Reset decision!
					dungeonMans.SetScriptVar_Old("purpletower_decision","",dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_Old("purpletower_floor2steps","",dmScriptVar.EVarFlags_Action.action_none);
					dungeonMans.SetScriptVar_Old("purpletower_floor2dialog","",dmScriptVar.EVarFlags_Action.action_none);
    			break;
    			case "setscriptvar_old":
    				if (strInput.Count() < 3)
    				{
    					AddStringToConsole("Requires a name and a value please <3");
    					return;
    				}
    				// Both name and value are stored exactly as typed, with no lower-casing or
    				// parsing.
    				string varName = strInput[1];
    				string varValue = strInput[2];
    				dungeonMans.SetScriptVar_Old(varName,varValue,dmScriptVar.EVarFlags_Action.action_none);
    			break;
    			case "getscriptvar_old":
    			if (strInput.Count() < 2)
    				{
    					AddStringToConsole("Requires a var name.");
    					return;
    				}
    				AddStringToConsole(dungeonMans.GetScriptVar(strInput[1]));
    			break;
    			case "setvar_string":
    				if (strInput.Count() < 3)
    				{
    					AddStringToConsole("Requires a name and a value please <3");
    					return;
    				}
    				varName = strInput[1];
    				string strValue = strInput[2];
    				dungeonMans.SetScriptVar_String(varName,strValue,dmScriptVar.EVarFlags_Action.action_none);
    			break;
    			case "setvar_int":
    				if (strInput.Count() < 3)
    				{
    					AddStringToConsole("Requires a name and a value please <3");
    					return;
    				}
    				varName = strInput[1];
    				int iValue = 0;
    				// int.TryParse leaves iValue at 0 when the text is not a whole number, so
    				// "setvar_int hp abc" stores 0 instead of failing.
    				int.TryParse(strInput[2],out iValue);
    				dungeonMans.SetScriptVar_Int(varName,iValue,dmScriptVar.EVarFlags_Action.action_none);
    			break;
    			case "setvar_float":
    				if (strInput.Count() < 3)
    				{
    					AddStringToConsole("Requires a name and a value please <3");
    					return;
    				}
    				varName = strInput[1];
    				float flValue = 0;
    				// float.TryParse reads the text with the current culture's number format, and
    				// text it cannot parse stores 0.
    				float.TryParse(strInput[2],out flValue);
    				dungeonMans.SetScriptVar_Float(varName,flValue,dmScriptVar.EVarFlags_Action.action_none);
    			break;
    			case "getvar_string":
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("Requires a value please <3");
    					return;
    				}
    				AddStringToConsole(dungeonMans.GetScriptVar_String(strInput[1]));
    			break;
    			case "getvar_int":
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("Requires a value please <3");
    					return;
    				}
    				int iVar = dungeonMans.GetScriptVar_Int(strInput[1]);
    				AddStringToConsole(iVar.ToString());
    			break;
    			case "getvar_float":
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("Requires a value please <3");
    					return;
    				}
    				float flVar = dungeonMans.GetScriptVar_Float(strInput[1]);
    				AddStringToConsole(flVar.ToString());
    			break;
				case "testuploadp2l":
				{
					TestUploadP2l();
				}
    			break;
    			case "testrequestp2l":
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("Requires a key value");
    					return;
    				}
    				RequestP2l(strInput[1]);
    			break;
    			case "removemountain":
    				// Casts the world to dmVoronoiOverworld and converts the mountain clump under
    				// the hero's tile into broken mountain.
    				dmVoronoiOverworld vworld = theWorld as dmVoronoiOverworld;
					vworld.ConvertMountainClumpToBrokenMountain(vworld.GetTile(dungeonMans.Location));
    			break;
    			case "addwound":
    				dungeonMans.P2L_AddWound();
    			break;
    			case "removewound":
    				dungeonMans.P2L_RemoveWound();
    			break;
    			case "testdeathbook":
    				// Tosses a death book onto a nearby tile, plays a bell and draws two lightning
    				// bolts, one indigo and one dark red. Each bolt starts 20 tiles above the
    				// landing tile and ends at its middle; the 0.5 offsets aim at the centre of
    				// the tile, not its corner.
    				var item = SpawnItemFromArchetype("book_death_book");
    				var suitableTile = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
    				dmUtilities.TossLoot(dungeonMans.Location,suitableTile.Location,item);
    				dmAudio.PlayUIFX("necro_bell");
    				dmUtilities.CreateLightningBolt(new Vector2(suitableTile.Location.X+0.5f,suitableTile.Location.Y-20),new Vector2(suitableTile.Location.X + 0.5f,suitableTile.Location.Y+0.5f),0.5f,Color.Indigo);
    				dmUtilities.CreateLightningBolt(new Vector2(suitableTile.Location.X+0.5f,suitableTile.Location.Y-20),new Vector2(suitableTile.Location.X + 0.5f,suitableTile.Location.Y+0.5f),0.5f,Color.DarkRed);

    			break;
    			case "testtext":
    				dialogTextBox.Activate("Here is a text box ya jerk! Feel it! Feel the multiple lines!","Oh ok cool");
    			break;
    			case "testshill":
    				dmZirconShill.StartCheckKSThread();
    			break;
    			case "showdeathlog":
    				bDrawDeathLog = true;
    				// The death log overlay is turned on and filled with RIP data built from the
    				// live hero, so it can be shown without the hero dying.
    				RIP_Data data = dmUtilities.GenerateRIPData(dungeonMans);
    				theDeathLog.SetRIPData(data);
    			break;
    			case "changehorselessarena":
    				// Works only on the headsman boss level. On any other level type the as-cast
    				// gives null, and the command stops with a message.
    				dmDungeonLevel_HeadsmanBoss headmanLevel = theCurrentLevel as dmDungeonLevel_HeadsmanBoss;
    				if (headmanLevel == null)
    				{
    					AddStringToConsole("Only works in a dmDungeonLevel_HeadsmansBoss level");
    					return;;
    				}
    				headmanLevel.BeginChangeArenas(0.05f);

    			break;
    			case "spawnscaleditem":
    				if (strInput.Count() < 3)
    				{
    					AddStringToConsole("Need an item to spawn and a threat level to tie it to");
    					return;;
    				}
    				// Spawns an item, scales it to the threat given as the second argument and
    				// tosses it near the hero. An unknown archetype returns null and is reported.
    				var scaledItem = SpawnItemFromArchetype(strInput[1]);
    				if (scaledItem == null)
    				{
    					AddStringToConsole("No item called " + strInput[1]);
    					return;
    				}
    				scaledItem.ScaleItem(dmUtilities.GetIntValue(strInput[2]));

    				var suitableTile2 = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
    				dmUtilities.TossLoot(dungeonMans.Location,suitableTile2.Location,scaledItem);
    			break;
    			case "calcresists":
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("Need an amount of resist to calculate derp");
    					return;;
    				}
    				float fltRetVal = 0.0f;
    				// Passes false as the second argument and discards the out value, so only the
    				// returned resist is printed. testnewresistcalc calls the two-argument
    				// overload with true instead.
    				float flt_resist = dungeonMans.GetModifiedElementalResistFromRating(float.Parse(strInput[1].ToLowerInvariant()),false,out fltRetVal);
    				AddStringToConsole("Resist rating " + strInput[1] + " == " + flt_resist + " elemental resist.");
    			break;
    			case "beesus":
					// Looks up the bolt of cyriro special power archetype and has it spawn its
					// beesus on the hero.
					var ss_boltoffoom = GetNewGenerationDataArchetype("sp_bolt_of_cyriro") as dmSpecialPower;
					ss_boltoffoom.SpawnBeesus(dungeonMans);
    			break;
    			case "roll":
    				int rollResult = dmUtilities.GetIntValue(strInput[1]);
    				AddStringToConsole(rollResult.ToString());
    			break;
    			case "revealall":
	    			// Marks every tile of the level explored by index. It then clears both hide
	    			// flags on each teleportal, so hidden portals are drawn too.
	    			for (int i = 0; i < theCurrentLevel.worldTileData.Count(); i++)
					{
						WorldTile t = theCurrentLevel.GetTile(i);
						theCurrentLevel.OnTileExplored(t);
					}

					for (int i = 0; i < allActors.Count; i++)
					{
						dmActor a = allActors[i];
						if (a is dmTeleportal)
						{
							(a as dmTeleportal).bDontDrawMe = false;
							(a as dmTeleportal).bHiddenUntilUsed = false;
						}
					}
    			break;
    			case "help":
    				ShowConsoleCommandHelp();
    			break;
    			case "?":
    			ShowConsoleCommandHelp();
    			break;
    			case "addperk":
    			{
					// The perk name is lower-cased before the lookup. A name with no archetype
					// gives null and stops with a message.
					string perkName = strInput[1].ToLowerInvariant();
					dmPerk perk = (dmPerk)GetGameSystemDataArchetype(perkName);
					if (perk == null)
					{
						AddStringToConsole("No perk titled " + perkName);
						return;
					}
					dungeonMans.AssignPerk(perk);
					AddStringToConsole("Added perk " + perk.Name);
    			}
    			break;
    			case "listmonsters":
    			{
    			CreateAndExportMonsterList();
    			break;
    			}
    			case "giveitem":
    			{
    				// Spawns the item once per requested copy and gives each with a count of 1, so
    				// "giveitem potion 3" makes three separate spawns. An unknown name makes the
    				// first spawn return null, so nothing is given. itemStr keeps the name of the
    				// last copy for the summary line.
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("usage: giveitem [archetype name]. Use 'giveall' to put one copy of each item in your inventory.");
    					return;
    				}
    				int iCount = 1;
    				if (strInput.Count() > 2)
    				{
    					iCount = dmUtilities.GetIntValue(strInput[2]);
    				}
    				string itemStr = null;
    				for (int i = 0; i < iCount; i++)
    				{
						dmItem itemGiven = SpawnItemFromArchetype(strInput[1].ToLowerInvariant());
						if (itemGiven == null)
						{
							AddStringToConsole("Error: No item named '" + strInput[1] + "' exists.");
							return;
						}
						itemStr = itemGiven.GetName();
						dungeonMans.GiveItemToCharacter(itemGiven, 1);
    				}

					AddStringToConsole("Added " + itemStr + " x " + iCount + " to inventory.");
    			}
    			break;
    			case "clearconsole":
    				ClearLog();
    			break;
    			case "clearlog":
    				ClearLog();
    			break;
    			case "givecoin":
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("usage: givecoin [value]. Gives [value] copper to the player.");
    					return;
    				}
    				// The amount is in copper, and ConvertIntToCoinString turns it into coin text
    				// for the message.
    				int amount = dmUtilities.GetIntValue(strInput[1].ToLowerInvariant());

    				dungeonMans.ChangeMoney(amount);
    				AddStringToConsole("Added " + dmUtilities.ConvertIntToCoinString(amount) + " to inventory.");
    			break;
    			case "giveall":
    			// Gives one of every item archetype except blueprint items and prints a line for
    			// each. madstremf also runs this through the console.
    			foreach(dmItem itemArchetype in itemArchetypes)
    			{
    				if (itemArchetype is dmBlueprintItem)
    				{
    					continue;
    				}
    				var itemGiven = SpawnItemFromArchetype(itemArchetype.ArchetypeName);
					dungeonMans.GiveItemToCharacter(itemGiven, 1);
					AddStringToConsole("Added " + itemGiven.Name + " to inventory.");
    			}
    			break;

    			case "setalch":
    			{
    				// byte.Parse accepts only whole numbers from 0 to 255 and throws on anything
    				// else, so the unlock counts set by these three cases stay in that range.
    				byte setNum = byte.Parse(strInput[1]);
    				// The count goes through the same setter used while the gazetteer loads, here
    				// for the alchemist unlock.
    				dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST,setNum);
    				AddStringToConsole("Alchemy level " + setNum);
    			}
    			break;
    			case "setlib":
    			{
    				byte setNum = byte.Parse(strInput[1]);
    				dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.LIBRARY,setNum);
    				AddStringToConsole("Library books returned: " + setNum);
    			}
    			break;
    			case "setnecro":
    			{
    				byte setNum = byte.Parse(strInput[1]);
    				dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.NECROMANSY,setNum);
    				AddStringToConsole("Necromansy Level " + setNum);
    			}
    			break;
    			// This case and the four after it each flip one debug drawing flag and report
    			// which flag changed.
    			case "showtileroomid":
    				bDebugShowTileRoomID = !bDebugShowTileRoomID;
    				AddStringToConsole("Toggling bDebugShowTileRoomID");
    			break;
    			case "showtileroomdepth":
    				bDebugShowTileRoomDepth = !bDebugShowTileRoomDepth;
    				AddStringToConsole("Toggling bDebugShowTileRoomDepth");
    			break;
    			case "showtilewilderness":
    				bDebugShowTileWilderness = !bDebugShowTileWilderness;
    				AddStringToConsole("Toggling bDebugShowTileWilderness");
    			break;
    			case "showtabtargetnumber":
    				bDebugShowCreatureTabTargetNumber = !bDebugShowCreatureTabTargetNumber;
    				AddStringToConsole("Toggling bDebugShowCreatureTabTargetNumber");
    			break;
    			case "drawcreatureap":
    				bDebugDrawCreatureAP = !bDebugDrawCreatureAP;
    				AddStringToConsole("Toggling bDebugDrawCreatureAP");
    			break;
    			case "quit":
    				// Game.Exit asks the framework's game loop to stop, which closes the game.
    				this.Exit();
    			break;
    			case "rolltable":
    			{
    				if (strInput.Count() < 2)
    				{
    					AddStringToConsole("rolltable requires a table to roll on.");
    					return;
    				}
    				string tableName = strInput[1].ToLowerInvariant();
    				// With only a table name, the table is rolled with 0 as the second argument,
    				// and a null result is reported as a missing table. With a third argument,
    				// that entry is read directly instead of rolled.
    				if (strInput.Count() == 2)
    				{
    					string result = dmUtilities.RollOnTable(tableName,0);
    					
    					if (result == null)
    					{
    						AddStringToConsole("No table or chart named " + tableName);
    						return;
    					}
    					AddStringToConsole("Rolled on " + tableName + ": result == " + result);
    					return;
    				}
    				int entry = dmUtilities.GetIntValue(strInput[2].ToLowerInvariant());
    				
    				string result2 = dmUtilities.GetTableEntry(tableName,entry);
    					
    					if (result2 == null)
    					{
    						AddStringToConsole("No table or chart named " + tableName);
    						return;
    					}
    					AddStringToConsole("Got entry " + entry + " from " + tableName + ": result == " + result2);
    					return;
    			}
    			break;
    			case "sdp":
    			if (strInput.Count() < 2)
					{
						AddStringToConsole("sdp SetDeadpulses: Needs a number to set.");
						return;
					}
					// The printed count is the value SetDeadpulses returns, not the number that
					// was typed; setverve works the same way.
					int setDP = dungeonMans.SetDeadpulses(dmUtilities.GetIntValue(strInput[1]));
					AddStringToConsole("sdp: Player has " + setDP + " Deadpulses.");
					break;
    			case "setverve":
    			if (strInput.Count() < 2)
					{
						AddStringToConsole("setverve SetVerve: Needs a number to set.");
						return;
					}
					int setVerve = dungeonMans.SetVerve(dmUtilities.GetIntValue(strInput[1]));
					AddStringToConsole("setverve: Player has " + setVerve + " Verve.");
					break;
    			// Without an amount, 100 mastery points are added; with one, the parsed amount is
    			// added to the unspent pool.
    			case "awardmp":
    				if (strInput.Count() < 2)
    				{
    					dungeonMans.iUnspentMasteryPoints += 100;
    					return;
    				}
    				dungeonMans.iUnspentMasteryPoints += dmUtilities.GetIntValue(strInput[1].ToLowerInvariant());
    			break;
    			// Without an amount the hero gets 9999999 XP. AwardXP receives false as its second
    			// argument in both paths.
    			case "awardxp":
    				if (strInput.Count() < 2)
    				{
    					dungeonMans.AwardXP(9999999,false);
    					return;
    				}
    				dungeonMans.AwardXP(dmUtilities.GetIntValue(strInput[1].ToLowerInvariant()),false);
    			break;
    			case "testrotation":
    			//Get vector of length 1.
    			Vector2 testVect = new Vector2(1.0f,0.0f);
    			// Rotates the unit vector (1,0) in 45 degree steps so the printed vectors can be
    			// checked against points on the unit circle. For example, 90 degrees should give
    			// about (0,1) or (0,-1), depending on the direction of rotation, and 360 about
    			// (1,0) again.
    			AddStringToConsole("Testing rotation of vector 1,0:");
    			AddStringToConsole("Rotate 45: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(45.0f)));
    			AddStringToConsole("Rotate 90: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(90.0f)));
    			AddStringToConsole("Rotate 135: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(135.0f)));
    			AddStringToConsole("Rotate 180: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(180.0f)));
    			AddStringToConsole("Rotate 225: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(225.0f)));
    			AddStringToConsole("Rotate 270: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(270.0f)));
    			AddStringToConsole("Rotate 315: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(315.0f)));
    			AddStringToConsole("Rotate 360: " + dmUtilities.RotateVector(testVect,dmUtilities.Deg2Rad(360.0f)));
    			break;
    			// The named actor is spawned by ConsoleDebugSpawnActor; without a name nothing
    			// happens.
    			case "spawnactor":
    				if (strInput.Count() <= 1)
					{
						break;
					}
					ConsoleDebugSpawnActor(strInput[1].ToLowerInvariant());
    			break;
    			case "spawn":
    				{
    				// The location defaults to the hero's tile. It is shifted only when both
    				// offsets are given, so "spawn goblin 2 -1" places the actor at hero X plus 2
    				// and Y minus 1.
    				Vector2 loc = dungeonMans.Location;
    				if (strInput.Count() > 3)
    				{
    					loc = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(strInput[2]),dungeonMans.Location.Y + dmUtilities.GetIntValue(strInput[3]));
    				}
					if (strInput.Count() <= 1)
					{
						break;
					}
					var actor = SpawnActorFromArchetype(strInput[1].ToLowerInvariant());
					if (actor == null)
					{
						AddStringToConsole("There's no actor called " + strInput[1]);
						return;
					}
					// Location is set first, and the same X and Y are passed to AddObjectToTile,
					// so the actor's position matches the tile that holds it.
					actor.Location = loc;
					theCurrentLevel.AddObjectToTile(actor,actor.Location.X,actor.Location.Y);
    			}
    			break;
    			case "spawnemitter":
    				// The third token either binds the emitter to the hero, as in "spawnemitter
    				// sparks bind", or is read with the fourth as an x and y offset from the hero.
    				// A bound emitter is still placed at locSpawn first and then anchored with
    				// SetAnchorActor.
    				Vector2 locSpawn = dungeonMans.Location;
    				
    				bool bindToHero = false;
    				if (strInput.Count() > 2)
    				{
    					if (strInput[2] == "bind")
    					{
    						bindToHero = true;
    					}
    					else
    					{
    						locSpawn = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(strInput[2]),dungeonMans.Location.Y + dmUtilities.GetIntValue(strInput[3]));					
    					}
    				}
					if (strInput.Count() <= 1)
					{
						break;
					}
					dmEmitter emitSpawn = SpawnEmitterFromArchetype(strInput[1].ToLowerInvariant());
					if (emitSpawn != null)
					{
						emitSpawn.Location = locSpawn;
					}
					else
					{
						AddStringToConsole("No emitter called '" + strInput[1].ToLowerInvariant() + "'");
					}

					if (bindToHero && emitSpawn != null)
					{
						emitSpawn.SetAnchorActor(dungeonMans,true);
					}

    			break;
    			case "spawnmonster":
    				if (strInput.Count() <= 1)
					{
						break;
					}
					// Arguments are an archetype, a rank word and an optional threat level. The
					// rank word is searched for substrings, so "champ", "king", "echo" and "boss"
					// can be combined in one word such as "champboss". The promotions then run in
					// that fixed order.
					var monster = (dmMonster)ConsoleDebugSpawnActor(strInput[1].ToLowerInvariant());

					if (monster == null || strInput.Count() <= 2)
					{
						return;
					}
					if (strInput.Count() > 3)
					{
						int thrt = dmUtilities.GetIntValue(strInput[3]);
						monster.ScaleMonsterToThreatLevel(thrt);
					}

					// The promotion level is the largest of the monster's level, the hero's level
					// and, on a dungeon level, its actual threat. For example, 5, 8 and 12 give
					// 12. Outside a dungeon level the third value counts as 0.
					int level = Math.Max(monster.iLevel,dungeonMans.iLevel);
					dmDungeonLevel dlevel = theCurrentLevel as dmDungeonLevel;
					level = Math.Max(level,dlevel != null ? dlevel.iActualThreat : 0);

					if (strInput[2].ToLowerInvariant().Contains("champ"))
					{
						monster.PromoteToChampion(this,true,level,theCurrentLevel as dmDungeonLevel);
					}
					if (strInput[2].ToLowerInvariant().Contains("king"))
					{
						monster.PromoteToUltraChampion(this,true,level,theCurrentLevel as dmDungeonLevel);
					}
					if (strInput[2].ToLowerInvariant().Contains("echo"))
					{
						monster.PromoteToOmegaChampion(this,true,level,theCurrentLevel as dmDungeonLevel);
					}
					if (strInput[2].ToLowerInvariant().Contains("boss"))
					{
						monster.PromoteToBossMonster(theCurrentLevel);
					}
    			break;
    			case "undying":
    				dungeonMans.bUndying = !dungeonMans.bUndying;
    				AddStringToConsole("Hero Undying: " + dungeonMans.bUndying);
    			break;
    			case "wargod":
    				dungeonMans.bWargod = !dungeonMans.bWargod;
    				AddStringToConsole("Hero wargod: " + dungeonMans.bWargod);
    			break;
    			case "showspriteborders":
    				theRenderer.bShowDebugSpriteBorder = !theRenderer.bShowDebugSpriteBorder;
    			break;
    			case "warp_stairsdown":
    				// Moves the hero onto the chosen stairs down, index 0 by default. The hero is
    				// removed from the old tile's contained list before being added to the new
    				// tile's, so it is not left listed on the old tile. currentActivatedGateway is
    				// then set to those stairs. Outside a dungeon level the command does nothing.
    				int whichStairs = 0;
    				if (strInput.Length > 1)
    				{
    					whichStairs = dmUtilities.GetIntValue(strInput[1]);
    				}
    				if (!(theCurrentLevel is dmDungeonLevel))
    				{
    					break;
    				}
    				dmDungeonLevel dgLevel = (dmDungeonLevel)theCurrentLevel; 
    				if (dgLevel.stairsDown == null)
    				{
    					AddStringToConsole("There are no stairs down!");
    					return;
    				}
    				

    				WorldTile tileToSpawnAt;
    				if (whichStairs >= dgLevel.stairsDown.Count)
    				{
    					AddStringToConsole("There are only " + dgLevel.stairsDown.Count + " stairs down, you asked for " + whichStairs);
						return;
    				}
    				dgLevel.GetTile(dungeonMans.Location).RemoveObjectFromContainedList(dungeonMans);
	    			tileToSpawnAt = dgLevel.GetTile(dgLevel.stairsDown[whichStairs].Location);
	    			dungeonMans.Location = tileToSpawnAt.Location;
	    			tileToSpawnAt.AddObjectToContainedList(dungeonMans);
	    			currentActivatedGateway = dgLevel.stairsDown[whichStairs];
	    		break;
				case "helpstuck":
				// Prefers the first stairs up. A dungeon level with no stairs up falls back to the
				// level's start location, as does every other level type.
				if (theCurrentLevel is dmDungeonLevel)
				{
					var dungLevel = theCurrentLevel as dmDungeonLevel;
					if (dungLevel.stairsUp == null || dungLevel.stairsUp.Count == 0)
					{
						AddStringToLog("^1Stuck: No stairs up available. How about the start location?^7");
						TeleportHeroToLocation(theCurrentLevel.GetStartLocation());
						return;
					}
					AddStringToLog("^1Stuck: Teleporting to stairs up.^7");
					TeleportHeroToLocation(dungLevel.stairsUp[0].Location);
				}
				else
				{
					AddStringToLog("^1Stuck: Teleporting to start location.^7");
					TeleportHeroToLocation(theCurrentLevel.GetStartLocation());
				}
				break;
    			case "warp_stairsup":
    				// Takes the same steps as warp_stairsdown but uses the stairs up list.
    				int whichStairs2 = 0;
    				if (strInput.Length > 1)
    				{
    					whichStairs2 = dmUtilities.GetIntValue(strInput[1]);
    				}
    				if (!(theCurrentLevel is dmDungeonLevel))
    				{
    					break;
    				}
    				dmDungeonLevel dgLevel2 = (dmDungeonLevel)theCurrentLevel; 
    				if (dgLevel2.stairsUp == null)
    				{
    					AddStringToConsole("There are no stairs up!");
    					return;
    				}
    				
    				WorldTile tileToSpawnAt2;
    				if (whichStairs2 >= dgLevel2.stairsUp.Count)
    				{
    					AddStringToConsole("There are only " + dgLevel2.stairsUp.Count + " stairs up, you asked for " + whichStairs2);
						return;
    				}
    				dgLevel2.GetTile(dungeonMans.Location).RemoveObjectFromContainedList(dungeonMans);
	    			tileToSpawnAt2 = dgLevel2.GetTile(dgLevel2.stairsUp[whichStairs2].Location);
	    			dungeonMans.Location = tileToSpawnAt2.Location;
	    			tileToSpawnAt2.AddObjectToContainedList(dungeonMans);
	    			currentActivatedGateway = dgLevel2.stairsUp[whichStairs2];

    			break;
    			case "takedamage":
					if (strInput.Length < 2)
					{
						AddStringToConsole("takedamage requires a number value to damage the player with");
						return;
					}
					// With "bird" as the second argument, the damage goes to the active pet
					// instead of the hero. Health is lowered directly, and DamagedBy is called
					// with null, so no attacker is involved.
					int amt = dmUtilities.GetIntValue(strInput[1].ToLowerInvariant());
					if (strInput.Length > 2 && strInput[2] == "bird")
					{
						var bird = dungeonMans.GetActivePet();
						if (bird == null)
						{
							AddStringToConsole("You don't have a pet active Jim.");
							return;
						}

						bird.health -= amt;
						bird.DamagedBy(null);
						return;
					}

					dungeonMans.health -= amt;
					dungeonMans.DamagedBy(null);
    			break;
    			case "hermithouse":
    				//For this test, bring the hermit house into the world!
					var hermitHouseActor = (dmGateway)SpawnActorFromArchetype("overworld_hermit_house"); //So we can set destination.
					hermitHouseActor.levelName = "Mysterious Hermit Hut";
					hermitHouseActor.areaGenerationData = "hermit_merchant";

					currentActivatedGateway = hermitHouseActor; //So we can set execution for on-load.
					hermitHouseActor.Location = dungeonMans.Location;
    				theWorld.AddObjectToTile(hermitHouseActor,hermitHouseActor.Location.X,hermitHouseActor.Location.Y);
    				dmGazetteer.AddTownInfo(hermitHouseActor.levelName,hermitHouseActor.areaGenerationData,hermitHouseActor.Location,theCurrentLevel.DetermineThreatFromLocation(hermitHouseActor.Location));
					string[] hermitOptions = new string[]{"Enter and check it out.","Leave it be, you can come back later."};
					dungeonMans.dialogReason = HeroDialogReason.HERODR_FoundOverworldLocation;
					dmDialogBox dialoger = new dmDialogBox(dungeonMans,"You see debug text telling you there's a place here.",hermitOptions);
				SpawnDialog(dialoger);
    			break;
    			case "test_statuscodes":
    				// Collects status effect archetypes whose status code is null or empty and
    				// prints one line per name.
    				List<string> missingStatusCodes = new List<string>();
    				foreach(dmStatusEffect ss in statusEffectArchetypes)
    				{
    					if (ss.strStatusCode == null || ss.strStatusCode == "")
    					{
    						missingStatusCodes.Add(ss.ArchetypeName);
    					}
    				}
    				foreach(string str_missing in missingStatusCodes)
    				{
    					AddStringToConsole(str_missing + " missing status");
    				}
    			break;
    			case "test_academytreasuretable":
    				// Asks the gazetteer for a unique academy treasure up to rank 1. A null result
    				// is reported as no treasures left.
    				string strUnique = dmGazetteer.GetUniqueAcademyTreasureUpToRank(1);
    				if (strUnique == null)
    				{
    					AddStringToConsole("No treasures left!");
    					return;
    				}
    				AddStringToConsole("Unique Treasure presented: " + strUnique);
    			break;
    			case "testtreasures":
    				// Checks each treasure table except enchantment tables and tables whose name
    				// contains "prefixes". Items are generated at threats 0 to 14, for up to 100
    				// passes. An exception during generation is swallowed and counts as a null
    				// item. The first null sets bSuccess, which also ends the outer loop, and
    				// prints a failure line. Every item that was made is removed from the game
    				// again.
    				foreach(var tbl in dmUtilities.allTables)
    				{
    					if (tbl.Value is dmTreasureTable)
    					{
    						var treasureTable = (dmTreasureTable)tbl.Value;
    						if (treasureTable.bIsEnchantmentTable || treasureTable.Name.Contains("prefixes"))
    						{
    							continue;
    						}
    						bool bSuccess = false;
    						for (int iThreat = 0; iThreat < 100 && !bSuccess; iThreat++)
    						{
	    						for (int jThreat = 0; jThreat < 15; jThreat++)
	    						{
		    						dmItem gen_item = null;
		    						try
		    						{
	    								gen_item = treasureTable.GenerateItem(jThreat);
    								}
    								catch {}

	    							if (gen_item == null)
	    							{
	    								bSuccess = true;
	    								AddStringToConsole("Failed roll at threat " + jThreat + " on table " + treasureTable.Name);
	    								break;
	    							}

	    							gen_item.RemoveMeFromGame(this);
	    						}
    						}
    					}
    				}
    			break;
				case "testteleportal":
					 // Places an automatic teleportal one tile along X from the hero. Its
					 // teleportLocation is built from that spot plus 2 on X. With "hide" as the
					 // argument, the portal stays hidden until used.
					 LocValue hm = dungeonMans.Location;
					hm.X += 1;
					LocValue hm2 = hm;
					hm2.X += 2;
					var porty = (dmTeleportal)SpawnActorFromArchetype("ground_teleportal");
					theCurrentLevel.AddObjectToTile(porty,hm.X,hm.Y);
					porty.bAutoPortal = true;
					porty.teleportLocation = hm2;
					if (strInput.Length >= 2 && strInput[1] == "hide")
					{
						porty.bHiddenUntilUsed = true;
						
					}
				break;
				case "rtt":
					if (strInput.Length < 2)
					{
						AddStringToConsole("rtt: requires a treasure table");
						return;
					}
					// Arguments are a table, a count and an optional "toss", which counts only as
					// the fourth token. So "rtt swords 5 toss" drops five items on the ground,
					// while "rtt swords 5" puts them in the inventory. Items use the threat at the
					// hero's location.
					bool bJustToss = strInput.Length > 3 && strInput[3] == "toss";
					var tableData = dmUtilities.GetTableIfExists(strInput[1]);
					if (tableData == null)
					{
						AddStringToConsole("rtt: There's no table named " + strInput[1]);
						return;
					}
					if ((tableData as dmTreasureTable) == null)
					{
						AddStringToConsole("rtt: " + tableData.Name + " is not a treasure table. The rules for parsing the entries are different.");
						return;
					}
					var treasureTable_DEBUG = tableData as dmTreasureTable;
					int iNumTimes = 1;
					if (strInput.Length > 2)
					{
						iNumTimes = dmUtilities.GetIntValue(strInput[2]);
					}
					for (int i = 0; i < iNumTimes; i++)
					{
						dmItem debugItem = treasureTable_DEBUG.GenerateItem(theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location));
						if (bJustToss)
						{
							var suitbaleTile = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
							dmUtilities.TossLoot(dungeonMans.Location,suitbaleTile.Location,debugItem);
						}
						else
						{
							dungeonMans.GiveItemToCharacter(debugItem,1);
							AddStringToConsole("Added " + debugItem.Name + " to inventory.");
						}
					}
				break;
				case "rumordungeon":
				// Outside the overworld, the dungeon is placed from the last overworld position
				// instead of the hero's dungeon coordinates.
				LocValue valueToStartAt = dungeonMans.Location;
				if (!dungeonMans.bIsInOverworld)
				{
					valueToStartAt = lastOverworldPosition;
				}
					var newDungeon = dmGazetteer.GenerateRumoredDungeonBasedOnLocation(valueToStartAt);
					if (newDungeon == null)
					{
						AddStringToConsole("rumordungeon: No dungeon was generated, tried 10000 times.");
						return;
					}
    				AddStringToConsole("rumordungeon: " + newDungeon.strLocationName + " generated at " + newDungeon.location);
				break;
				case "diststring":
					if (strInput.Length < 3)
					{
						AddStringToConsole("diststring: enter two digits to create a location value, console will return a distance string. No commas!");
						return;
					}
					// The two arguments form an absolute location, not an offset. int.Parse throws
					// on anything other than plain integers, which is why the usage hint asks for
					// no commas.
					AddStringToConsole("diststring: location is " + dmUtilities.GetConversationalDirectionString(dungeonMans.Location,new LocValue(int.Parse(strInput[1]),int.Parse(strInput[2]))) + " of here.");
				break;
				case "testphonehome":
					// Both flags are reset before GoPhoneHome, so the call is allowed and is not
					// treated as already sent.
					bAllowPhoneHome = true;
					bPhoneHomeSent = false;
					GoPhoneHome();
					AddStringToConsole("Attempted to PhoneHome()");
				break;
				case "duckaudio":
					dmAudio.DuckMusic(dmUtilities.GetFloatValue(strInput[1]));
				break;
				case "testechomusic":
					dmAudio.PlayTrack(TrackListing.echo_battle);
				break;
				case "fademusic":
					dmAudio.FadeOut(strInput.Length > 1 ? dmUtilities.GetFloatValue(strInput[1]) : 1.0f);
				break;
				case "crashme":
					int iZero = 0;
					// Dividing by a zero held in a variable compiles, but it throws
					// DivideByZeroException when this command runs.
					int crashMe = 1/iZero;
				break;
				case "printmonsternames":
					// The three list commands below share one filter: archetypes whose name
					// contains "obstacle" or "castle" are skipped, and only monsters are kept.
					// Results are sorted and written to the DungeonmansCSVs folder under the
					// user's Personal folder, which must already exist for StreamWriter to open
					// the file. An empty result writes no file.
					List<string> monsterNames = new List<string>();
					
					foreach(var entry in actorArchetypes.Values)
					{
						if (entry.ArchetypeName.Contains("obstacle") || entry.ArchetypeName.Contains("castle"))
						{
							continue;
						}
						//Skip players.
						if (!(entry is dmMonster))
						{
							continue;
						}
						monsterNames.Add(entry.Name);
					}
					if (monsterNames.Count == 0)
					{
						break;
					}
					monsterNames.Sort(dmUtilities.SortStringAlpha);
					StreamWriter writeFile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
    					+ "/DungeonmansCSVs/monsters_names.txt");
					foreach(string str in monsterNames)
					{
						writeFile.WriteLine(str);
					}
					writeFile.Close();
				break;
				case "checkbanters":
					// Lists a monster archetype when its banter tag is null or empty.
					List<string> monstersMissingBanter = new List<string>();
					foreach(var entry in actorArchetypes.Values)
					{
						if (entry.ArchetypeName.Contains("obstacle") || entry.ArchetypeName.Contains("castle"))
						{
							continue;
						}
						var monsterArch = entry as dmMonster;

						//Skip players.
						if (monsterArch != null && String.IsNullOrEmpty(monsterArch.strBanterTag))
						{
							AddStringToConsole("Banter may be null: " + entry.ArchetypeName);
							monstersMissingBanter.Add(entry.ArchetypeName);

						}
					}
					if (monstersMissingBanter.Count == 0)
					{
						break;
					}
					monstersMissingBanter.Sort(dmUtilities.SortStringAlpha);
					StreamWriter writeFile2 = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
    					+ "/DungeonmansCSVs/monsters_with_no_banter.txt");
					foreach(string str in monstersMissingBanter)
					{
						writeFile2.WriteLine(str);
					}
					writeFile2.Close();
				break;
				case "checkknowledge":
					// A monsterKnowledgeType of zero counts as missing here.
					List<string> monstersMissingKnowledge= new List<string>();
					foreach(var entry in actorArchetypes.Values)
					{
						if (entry.ArchetypeName.Contains("obstacle") || entry.ArchetypeName.Contains("castle"))
						{
							continue;
						}
						var monsterArch = entry as dmMonster;

						//Skip players.
						if (monsterArch != null && monsterArch.monsterKnowledgeType == 0)
						{
							AddStringToConsole("MK may be null: " + entry.ArchetypeName);
							monstersMissingKnowledge.Add(entry.ArchetypeName);
						}
					}
					if (monstersMissingKnowledge.Count == 0)
					{
						break;
					}
					monstersMissingKnowledge.Sort(dmUtilities.SortStringAlpha);
					StreamWriter writeFile3 = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
    					+ "/DungeonmansCSVs/monsters_with_no_mk.txt");
					foreach(string str in monstersMissingKnowledge)
					{
						writeFile3.WriteLine(str);
					}
					writeFile3.Close();
				break;
				case "checkstatusdescriptions":
					// An effect is listed when either its description or its status code is empty.
					// Each is written as name, code, description and a trailing comma, one row per
					// line.
					List<dmStatusEffect> missingStatusEffects = new List<dmStatusEffect>();
					foreach(var status in statusEffectArchetypes)
					{
						if (string.IsNullOrEmpty(status.GetDescriptionString()) || string.IsNullOrEmpty(status.strStatusCode))
						{
							missingStatusEffects.Add(status);
						}
					}
					if (missingStatusEffects.Count == 0)
					{
						AddStringToConsole("No effects without descriptions!");
						return;
					}
					List<string> statusInfos = new List<string>();
					foreach(var status in missingStatusEffects)
					{
						statusInfos.Add(status.ArchetypeName + "," + status.strStatusCode + "," + status.GetDescriptionString() + ",");
					}
					statusInfos.Sort(dmUtilities.SortStringAlpha);
					
					StreamWriter writeFile4 = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
    					+ "/DungeonmansCSVs/status_effects_with_no_desc.txt");
					foreach(string str in statusInfos)
					{
						writeFile4.WriteLine(str);
					}
					writeFile4.Close();
					AddStringToConsole("Wrote " + statusInfos.Count + " effects with a missing status code or description, you slacker.");
				break;
				case "checkencounters":
					// Runs the encounter check on four fixed master tables in turn and then
					// reports completion.
					Debug_CheckEncounterTable("generic_dungeon_master_table");
					Debug_CheckEncounterTable("graveyard_crypt_master_table");
					Debug_CheckEncounterTable("tower_master_table");
					Debug_CheckEncounterTable("table_adventure_map_replacement_squads");
					AddStringToConsole("Done checking!");
				break;
				case "checkmonsters":
				// Spawns every monster archetype onto the single tile to the right of the hero.
				// Any archetype that fails to spawn is logged by name.
				var suitableTile3 = theCurrentLevel.GetTile(dungeonMans.Location.X+1,dungeonMans.Location.Y);
				foreach(var ac in actorArchetypes.Values)
				{
					if (ac is dmMonster)
					{
						var mon = (dmMonster)SpawnActorFromArchetype(ac.ArchetypeName);
						if (mon == null)
						{
							AddStringToLog("^1Tcheckmonsters: Monster " + ac.ArchetypeName + " isn't spawning!");
						}
						else
						{
							mon.Location = suitableTile3.Location;
							suitableTile3.AddObjectToContainedList(mon);
						}
					}
				}
				break;
				case "purgeroadblocks":
				dmGazetteer.PurgeAllRoadblocksAndCamps();
				break;
				case "adsm":
				if (strInput.Length < 2)
				{
					AddStringToConsole("adsm: add dungeon sense message. Requires a second parameter for delay");
					return;
				}
				if (theCurrentLevel == null)
				{
					return;
				}
				theCurrentLevel.AddDungeonSenseMessage("Debug Dungeon Sense Message!",dmUtilities.GetIntValue(strInput[1]));
				break;
				case "tp":
				if (strInput.Length < 3)
				{
					AddStringToConsole("tp: teleport x y");
					return;
				}
				TeleportHeroToLocation(new LocValue(dmUtilities.GetIntValue(strInput[1]),dmUtilities.GetIntValue(strInput[2])));
				break;
				case "testpowers":
				List<string> myos = new List<string>();
				// Sets unspent mastery points to 9001, then gives three points to every game
				// system archetype whose name contains "mastery". The names are gathered into a
				// list first and the points are added afterwards.
				dungeonMans.iUnspentMasteryPoints = 9001;
				foreach(dmObject obj in gameSystemArchetypes)
				{
					if (obj.ArchetypeName.Contains("mastery"))
					{
						myos.Add(obj.ArchetypeName);
					}
				}
				foreach(string str in myos)
				{
					AddStringToLog("^oAdding 3 points to: " + str);
					dungeonMans.AddPointToMastery(str, true);
					dungeonMans.AddPointToMastery(str, true);
					dungeonMans.AddPointToMastery(str, true);
				}
				break;
				case "testboxes":
				// Three conjuring chests go two rows above the hero, at X minus 2, X and X plus 2.
				// They hold a sword item, a scrobold and a destroyer with champion rank 2. Each
				// box is linked to the other two, six links in all, one for each direction.
				LocValue valueToSpawn = dungeonMans.Location;
				valueToSpawn.Y -= 2;
				var box1 = (dmSingleUseConjuringBox)SpawnActorFromArchetype("single_use_fancy_chest");
				theCurrentLevel.AddObjectToTile(box1,valueToSpawn.X-2,valueToSpawn.Y);
				box1.strArchetypeOfThingToSpawn = "weapon_1h_sword_t3";
				box1.bIsItem = true;
				var box2 = (dmSingleUseConjuringBox)SpawnActorFromArchetype("single_use_fancy_chest");
				theCurrentLevel.AddObjectToTile(box2,valueToSpawn.X,valueToSpawn.Y);
				box2.strArchetypeOfThingToSpawn = "scrobold_normal";
				var box3 = (dmSingleUseConjuringBox)SpawnActorFromArchetype("single_use_fancy_chest");
				theCurrentLevel.AddObjectToTile(box3,valueToSpawn.X+2,valueToSpawn.Y);
				box3.strArchetypeOfThingToSpawn = "purpleated_goon_destroyer";
				box3.iChampionRank = 2;
				box1.LinkToBox(box2);
				box1.LinkToBox(box3);
				box2.LinkToBox(box1);
				box2.LinkToBox(box3);
				box3.LinkToBox(box1);
				box3.LinkToBox(box2);
				break;
				case "fstack":
				bDebugUIFrames = !bDebugUIFrames;
				break;
				case "cymero":
				bCymeroMode = !bCymeroMode;
				break;
				case "itemnewnesstest":
				foreach(var itm in dungeonMans.GetInventoryList())
				{
					// A remainder of 0 or 1 out of 10 marks the item new. Every other item has its
					// new flag cleared, so the flag of every inventory item is rewritten each
					// time.
					if ((dmUtilities.RandomInt() % 10) < 2)
					{
						itm.bNewItem = true;
					}
					else
					{
						itm.bNewItem = false;
					}
				}
				break;
				case "attachparticle":
				if (strInput.Length < 2)
				{
					AddStringToConsole("attachparticle [name]: attach a particle to the player");
					return;
				}
				string strName = strInput[1];
				var pEffect = SpawnParticleEffectFromArchetype(strName);
				// The particle is anchored at zero offset from the hero. A particle whose end
				// condition is not zero is switched to ending by lifespan, with a limit of 10000
				// and its age reset to 0.
				pEffect.SetAnchorActor(dungeonMans,new Vector2(0.0f,0.0f));
				if (pEffect.endCond != 0)
				{
					pEffect.endCond = ParticleEndCondition.PEC_Lifespan;
					pEffect.maxLifespan = 10000;
					pEffect.lifespan = 0;
				}
				break;
				case "spawnparticle":
				if (strInput.Length < 2)
				{
					AddStringToConsole("spawnparticle [name] [destx?] [desty?]: spawns a particle at the player location");
					return;
				}
				// Arguments are a name, x and y offsets for a destination, and a repeat count that
				// is read only when all four are present. So "spawnparticle spark 3 0 5" makes
				// five particles aimed 3 tiles along X from the hero.
				int times = 1;
				if (strInput.Count() > 4)
				{
					times = dmUtilities.GetIntValue(strInput[4]);
				}
				strName = strInput[1];
				for (int i = 0; i < times; i++)
				{
					var pTile = SpawnParticleEffectFromArchetype(strName);
					pTile.Location = dungeonMans.Location;
					if (strInput.Length > 2)
					{
						pTile.destination = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(strInput[2]),dungeonMans.Location.Y + dmUtilities.GetIntValue(strInput[3]));
					}
				}
				break;
				case "dropbanner":
				// The banner name comes first; two offsets after it move the banner away from the
				// hero's tile.
				Vector2 bannerLoc = dungeonMans.Location;
				if (strInput.Count() > 2)
				{
					bannerLoc = new Vector2(dungeonMans.Location.X + dmUtilities.GetIntValue(strInput[2]),dungeonMans.Location.Y + dmUtilities.GetIntValue(strInput[3]));
				}
				dmBattleBanner banner;
				dmUtilities.SpawnBannermansBanner(strInput[1],bannerLoc,theCurrentLevel,dungeonMans,out banner);
				break;
				case "test_giveui":
				// Opens the generic how-many dialog with the hero on both sides and the
				// weapon_1h_sword_t0 archetype.
				var uiGive = new ui_genericHowMany();
				uiGive.InitDialog(dungeonMans,dungeonMans,"weapon_1h_sword_t0");
    			SpawnDialog(uiGive);
				break;

				case "killall":
					// Removes every monster with the monster allegiance and adds 500 to the camera
					// shake time.
					dmUtilities.RemoveAllMonstersOfThisAllegiance("allegiance_monster");
					camShakeTime += 500.0f;
				break;
				case "detonate":
					try
					{
						// Each monster that is an enemy of the hero takes typeless damage equal to
						// its full max health, credited to the hero. Any exception ends the loop
						// early without a message.
						foreach(dmUpdateActor actr in allUpdateActors)
						{
							if (actr is dmMonster)
							{
								
								dmMonster holdmon = actr as dmMonster;
								if (holdmon.IsEnemyOf(dungeonMans.strMyAllegiance))
								{
									holdmon.TakeDamage(new DamageData(holdmon.maxHealth,DamageTypes.DMG_TYPELESS),dungeonMans);
								}
							}
						}
					}
					catch{}
				break;
				case "collectall":
					try
					{
						// Calls StandingOn for every treasure and coin actor as if the hero stood
						// on each. An exception stops the sweep without a message.
						foreach(dmUpdateActor actr in allUpdateActors)
						{
							if (actr is dmTreasure)
							{
								
								(actr as dmTreasure).StandingOn(dungeonMans,this,Vector2.Zero);
							}
							if (actr is dmCoins)
							{
								
								(actr as dmCoins).StandingOn(dungeonMans,this,Vector2.Zero);
							}
						}
					}
					catch{}
				break;
				case "scroboldseverywhere":
					// Covers a 201 by 201 square centred on the hero, up to 40401 tiles, and skips
					// missing, wall and clipped tiles. Each scrobold is left unactivated.
					for (int x = dungeonMans.Location.X-100; x <= dungeonMans.Location.X+100; x++)
					{
						for (int y = dungeonMans.Location.Y-100; y <= dungeonMans.Location.Y+100; y++)
						{
							var til = theCurrentLevel.GetTile(x,y);
							if (til == null || til.IsWall() || til.bClipped)
							{
								continue;
							}
							var mym = (dmMonster)theCurrentLevel.SpawnActorProp(til,"scrobold_normal");
							mym.bActivated = false;
						}
					}
				break;
				case "madstemf":
					// Spawns an activated boss warrior on each of the 21 tiles in the hero's row,
					// from X minus 10 to X plus 10.
					for (int x = dungeonMans.Location.X-10; x <= dungeonMans.Location.X+10; x++)
					{
						
							var til = theCurrentLevel.GetTile(x,dungeonMans.Location.Y);
							if (til == null)
							{
								continue;
							}
							var myms = (dmMonster)theCurrentLevel.SpawnActorProp(til,"boss_warrior");
							myms.bActivated  = true;
						
					}
				break;
				case "madstremf":
					// Makes the hero undying, runs the hero's madstremf debug routine and gives
					// every item through giveall and the bow perk through addperk. It then equips
					// a legendary one-handed weapon and a legendary bow, each with its legendary
					// enchantment. The nested ParseConsoleCommand calls also push "giveall" and
					// "addperk perk_bow_2" onto the console history.
					dungeonMans.bUndying = true;
					dungeonMans.DebugMadstremf();
					ParseConsoleCommand("giveall");
					var legend = SpawnItemFromArchetype("weapon_1h_legendary");
					legend.AddEnchantment("mm_legendary_1h");
					dungeonMans.GiveItemToCharacter(legend,1);
					dungeonMans.EquipItemInSlot(legend,ESlot.ES_RightHand);

					ParseConsoleCommand("addperk perk_bow_2");
					legend = SpawnItemFromArchetype("weapon_bow_legendary");
					legend.AddEnchantment("mm_legendary_bow");
					dungeonMans.GiveItemToCharacter(legend,1);
					dungeonMans.EquipItemInSlot(legend,ESlot.ES_Ranged);
				break;
				case "flayflavor":
				dmGazetteer.FlayPotionFlavor();
				break;
				case "testnewresistcalc":
					// Calls the two-argument overload with true, unlike calcresists.
					float resist = dungeonMans.GetModifiedElementalResistFromRating(dmUtilities.GetFloatValue(strInput[1]),true);
					AddStringToConsole("Resist score of " + strInput[1] + " means " + resist + " less elemental damage.");
				break;
				case "testbookmerchant":
					var newMerch = (dmShopkeeper)theCurrentLevel.SpawnActorProp(dungeonMans.Location.X+1,dungeonMans.Location.Y,"npc_dungeon_merchant_bookshop");
					// Rebuilds the book merchant's stock 100000 times, recalculating rank, filling
					// and then purging the inventory each round. Progress is logged every 100
					// rounds, 1000 lines in all.
					for (int i = 0; i < 100000; i++)
					{
						newMerch.CalculateShopRank();
						newMerch.PrepareShopInventory(this);
						newMerch.PurgeInventory();
						if ((i % 100) == 0)
						{
							AddStringToLog("^1ShopTest Round " + i + " complete.");							
						}
					}

				break;
				case "testerror":
				// Clears the main menu input text, then shows the error form modally with a
				// made-up SystemException.
				mainMenu.strCurrentInputText = "";
				dmErrorForm errForm = new dmErrorForm();
				errForm.thrownException = new SystemException("Test exception for big failures.");
				errForm.ShowDialog();
				break;
				case "testupload":
				// Writes a small text file named CRASH REPORT in the current working directory,
				// closing the writer and then the stream. It then posts the file as binary
				// octet-stream to the feedback script address from dmRecordBook.
				// WebClient.UploadFile blocks until the upload finishes.
				string filePath = "CRASH REPORT";
				FileStream stream = new FileStream(filePath, System.IO.FileMode.Create);
				StreamWriter writeCrash = new StreamWriter(stream);
				writeCrash.Write("Hello here is some fart words yooooo");
				writeCrash.Close();
				stream.Close();
				
				var client = new WebClient();
				client.Headers.Add("Content-Type", "binary/octet-stream");
				client.UploadFile(dmRecordBook.GetServerUrl("upload_feedback.php"), "POST", filePath);

				break;
				case "setarmoryupgrade":
				if (strInput.Length < 3)
				{
					AddStringToConsole("setarmoryupgrade: [upgradeenum] [count]");
					return;
				}
				// The first number is cast straight to the armory upgrade enum, so it must be the
				// enum's numeric value, not its name.
				dmArmory.SetUpgradeValue((dmArmory.ArmoryUpgradeItems)dmUtilities.GetIntValue(strInput[1]),dmUtilities.GetIntValue(strInput[2]));
				break;
				case "giveupgradehammer":
				// The hammer level defaults to the hero's level, and an argument replaces it. The
				// result is added straight to the inventory list.
				int hamLevel = dungeonMans.iLevel;
				if (strInput.Length == 2)
				{
					hamLevel = dmUtilities.GetIntValue(strInput[1]);
				}
				var hammerMan = dmUtilities.GenerateUpgradeHammerIfPossible(hamLevel);
				dungeonMans.AddItemToInventoryList(hammerMan);
				break;
				case "setwargearstorage":
				dmArmory.iNumArmoryStorageSlots = dmUtilities.GetIntValue(strInput[1]);
				break;
				case "cleararmoryhammer":
					dmArmory.DebugNukeHammerUpgradeList();
					AddStringToConsole("boosh!");
				break;
				case "unlockallarmoryhammer":
					dmArmory.DebugUnlockAllArmoryHammer();
					AddStringToConsole("Kabloooosh!");
				break;
				case "addrandomblueprinttoarmory":
				// A new blueprint is generated at the given level or, without one, at the hero's
				// level. It is then stored in the armory and logged with its item name.
				var newBprt = new dmBlueprintData();
				if (strInput.Length >= 2)
				{
					newBprt.GenerateBrandNewBlueprintData(dmUtilities.GetIntValue(strInput[1]));
				}
				else
				{
					newBprt.GenerateBrandNewBlueprintData(dungeonMans.iLevel);
				}
				
				dmArmory.AddBlueprintData(newBprt);
				AddStringToLog("Added Blueprint Data for " + newBprt.GetItemName(),dungeonMans);
				break;
				case "newoverworld":
				// Clears the actor lists and marks the game as building a new overworld before
				// theWorld is replaced; the gazetteer is moved over with its academy data kept.
				// The 80 by 80 world is prepared with a fresh random seed, kept in
				// iLastOverworldRandSeed, and generated on a separate thread. The thread
				// completion counters start from 0 for that run.
				bDuringUpdate = false;
				allActors.Clear();
				allObjects.Clear();
				allUpdateActors.Clear();
				bBuildingNewOverworldInGame = true;
				bGameNotLoadedYet = true;
				dmGazetteer.TransferGazetteerToNewOverworldButKeepAcademy();
				iThreadCompleteNumber = 0;
				iOldThreadCompleteNumber = 0;
    			theWorld = new dmVoronoiOverworld();
    			theWorld.InitializeWorld(80,80,"Overworld",strActiveWorldName,this);
				iLastOverworldRandSeed = dmUtilities.RandomInt();
				theWorld.PrepareForThread(iLastOverworldRandSeed,this,strActiveWorldName,0,"base_overworld",null);

				WorldGenThread = new System.Threading.Thread(theWorld.GenerateWorldViaThread);
				WorldGenThread.Start();
				break;
				case "edit_mountain":
				ToggleMountainEditMode();
				break;
				case "edit_savelevel":
				// Without a name, EditMode_SaveLevel receives null.
				if (strInput.Length < 2)
				{
					EditMode_SaveLevel(null);
				}
				else
				{
					EditMode_SaveLevel(strInput[1]);					
				}
				break;
				case "edit_loadlevel":
				if (strInput.Length < 2)
				{
					AddStringToConsole("Requires name of level to load!");
					return;
				}
				EditMode_LoadLevel(strInput[1],theCurrentLevel);
				break;
				case "edit_pulse":
				EditMode_PulseAllEditorActors();
				break;
				case "overworld":
					// Setting both flags asks for a change to the overworld on this frame without
					// going through a gateway.
					bChangeMapThisFrame = true;
					bTeleportingToOverworldWithNoGateway = true;
				break;
				case "mountainclimbgateway":
					// Places an entrance on the hero's tile that points at the handmade external
					// mountain map on floor 1 and loads the mountain climb dungeon level type.
					var climbEntrance = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location,"mountainclimb_dungeon");
					climbEntrance.iDestinationFloor = 1;
					climbEntrance.levelName = "Mountainclimb";
					climbEntrance.saveName = "mountainclimb";
					climbEntrance.strHandmadeMapToLoad = "mountain_external_01";
					climbEntrance.areaGenerationData = "mountainclimb_dungeon";
					climbEntrance.worldArchetypeToLoad = "dmDungeonLevel_MountainClimbDungeon";
				break;
				case "awardmk":
				if (strInput.Length < 3)
				{
					AddStringToConsole("awardmk [monster knowledge enum] [amount]");
					return;
				}
				MonsterKnowledgeEnum myEnum = MonsterKnowledgeEnum.MAX;
				Enum.TryParse(strInput[1],out myEnum);
				if (myEnum == MonsterKnowledgeEnum.MAX)
				{
					AddStringToConsole("No enum named " + strInput[1]);
					return;
				}
				dmGazetteer.AwardMonsterKnowledge(myEnum,dmUtilities.GetIntValue(strInput[2]));
				break;
				case "lightallmonsters":
				// Defaults to 10 rounds. Each creature in the update list gets that many rounds of
				// being revealed regardless of line of sight.
				int rounds = 10;
				if (strInput.Length >= 2)
				{
					rounds = dmUtilities.GetIntValue(strInput[1]);
				}
				foreach (dmUpdateActor actr in allUpdateActors)
				{
					if (actr is dmCreature)
					{
						(actr as dmCreature).iRevealedDespiteLOSRounds = rounds;
					}
				}
				break;
				case "apt":
				// Puts the hero into auto-pathing toward a goal offset by x and y from the hero's
				// current tile.
				LocValue ltee = new LocValue(dungeonMans.Location.X+dmUtilities.GetIntValue(strInput[1]),dungeonMans.Location.Y+dmUtilities.GetIntValue(strInput[2]));
				dungeonMans.bInAutoPathingMode = true;
				dungeonMans.goalLocation = ltee;
				break;
				case "givemetal":
				// With one number, that amount is added to each of the five metal tiers 0 to 4.
				// With two, the first picks the tier and the second is the amount, so "givemetal 2
				// 50" adds 50 to tier 2 only. With no number, only the usage line is shown.
				if (strInput.Length < 2)
				{
					AddStringToConsole("givemetal [tier] [amount]: Gives metal to the armory");
				}
				else if (strInput.Length == 2)
				{
					for (int i = 0; i < 5; i++)
					{
						int metalGiven = dmUtilities.GetIntValue(strInput[1]);
						dmArmory.currentMetal[i] += metalGiven;
					}
				}
				else
				{
					int metalTier = dmUtilities.GetIntValue(strInput[1]);
					int metalCount = dmUtilities.GetIntValue(strInput[2]);
					dmArmory.currentMetal[metalTier] += metalCount;
				}
				break;
				case "tossitem":
				if (strInput.Count() < 2)
				{
					AddStringToConsole("tossitem [item archetype]");
					return;
				}
                // The optional second number is passed to SpawnItemFromArchetype, and -1 is passed
                // when it is absent.
                var itemToToss = SpawnItemFromArchetype(strInput[1], strInput.Length > 2 ? dmUtilities.GetIntValue(strInput[2]) : -1);
                if (itemToToss == null)
				{
					AddStringToConsole("There is no item archetype called " + strInput[1]);
					return;
				}
                var suitableTile4 = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
                dmUtilities.TossLoot(dungeonMans.Location,suitableTile4.Location,itemToToss);
				break;
				case "spawnring":
				// The ring is generated for the hero's current level and tossed onto a nearby
				// tile.
				var ringToToss = dmUtilities.GenerateGenericRing(dungeonMans.iLevel);
                var suitableTile5 = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
                dmUtilities.TossLoot(dungeonMans.Location,suitableTile5.Location,ringToToss);
				break;
				case "spawngloryhealpotion":
				var consumable = dmUtilities.GenerateGloriousHealingPotion();
				var suitableTile6 = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
                dmUtilities.TossLoot(dungeonMans.Location,suitableTile6.Location,consumable);
				break;
				case "adddiestrings":
				if (strInput.Length < 2)
				{
					AddStringToConsole("adddiestrings: gimme some die strings lol");
					break;
				}
				List<string> inputDieStrings = new List<string>();
				string mystr = "";
				// Every token after the command goes both into a list for AddXdYStrings and into a
				// space-joined echo. The parsed results come back through the out list and are
				// printed one per line.
				for (int i = 1; i < strInput.Length; i++)
				{
					mystr += strInput[i] + " ";
					inputDieStrings.Add(strInput[i]);
				}
				List<string> parsed;
				dmUtilities.AddXdYStrings(inputDieStrings,out parsed);
				AddStringToConsole("added " + mystr);
				AddStringToConsole("results: ");
				foreach(string str in parsed)
				{
					AddStringToConsole(str);
				}
				break;
				case "rollcredits":
				StartSongAndDance(SongAndDanceType.credits);
				break;
				case "experiencebees":
				StartSongAndDance(SongAndDanceType.experience_bees);
				break;
				case "finitedungeon":
				// Flips the dungeon mode flag, optionally sets the floor number, and prints both.
				dmFiniteDungeon.bInfiniteDungeonMode = !dmFiniteDungeon.bInfiniteDungeonMode;
				if (strInput.Length > 1)
				{
					dmFiniteDungeon.iDungeonFloor = dmUtilities.GetIntValue(strInput[1]);
				}
				AddStringToConsole("Finite Dungeon Mode: " + dmFiniteDungeon.bInfiniteDungeonMode + " FloorNum " + dmFiniteDungeon.iDungeonFloor);
				break;
				case "disguisehero":
				// With a sprite name, the hero is disguised and the command returns; with none,
				// the disguise is cleared.
				if (strInput.Length > 1)
				{
					dungeonMans.SetDisguiseSprite(strInput[1],null);
					AddStringToConsole("Hero Disguise set to " + strInput[1]);
					return;
				}
				dungeonMans.ClearDisguiseSprite(true);
				AddStringToConsole("Hero Disguise cleared");
				break;
				case "spawnretiredclone":
				// A retired-adventurer monster copies the hero and is placed one step further
				// along Y, next to the hero instead of on the same tile.
				var retiredHero = (dmRetiredDungeonmansMonster)SpawnActorFromArchetype("default_retired_dungeonmans_adventurer");
				retiredHero.CopyFromHero(dungeonMans);
				retiredHero.Location = dungeonMans.Location;
				retiredHero.Location.Y += 1;
				theCurrentLevel.AddObjectToTile(retiredHero,retiredHero.Location.X,retiredHero.Location.Y);
				break;
				case "test_retiredairdrop":
				// The clone is placed at (1,1) first. The script method is then found by name with
				// reflection and invoked on a new dmSpecialPower, with the clone, its location and
				// a clear tile next to the hero as arguments. GetMethod with only a name finds
				// public methods only, so the method must stay public under that exact name.
				var retire2 = (dmRetiredDungeonmansMonster)SpawnActorFromArchetype("default_retired_dungeonmans_adventurer");
				retire2.CopyFromHero(dungeonMans);
				retire2.Location = new LocValue(1,1);
				theCurrentLevel.AddObjectToTile(retire2,retire2.Location.X,retire2.Location.Y);

				LocValue retiredDropTile = theCurrentLevel.FindClearSpaceAdjacentTo(dungeonMans.Location,false,true);
				object[] dropParams = new object[] {retire2,retire2.Location,retiredDropTile};
				MethodInfo retiredDrop = typeof(dmSpecialPower).GetMethod("dmscript_retired_adventurer_save_the_day");
				dmSpecialPower saveOurDay = new dmSpecialPower();
				
				retiredDrop.Invoke(saveOurDay,dropParams);
				break;
				case "test_banditsteal":
				// Needs a right-hand item. A hundred champion bandit kings are spawned three tiles
				// to the right of the hero. Each is given that item as a stolen item to return and
				// then killed with 99999 typeless damage from itself.
				var heldItem = dungeonMans.GetItemForSlot(ESlot.ES_RightHand);
				if (heldItem == null)
				{
					AddStringToConsole("Equip an item in your right hand first, champ.");
					return;
				}
				for (int i = 0; i < 100; i++)
				{
					var bandit = (dmMonster)SpawnActorFromArchetype("bandit_king");
					theCurrentLevel.AddObjectToTile(bandit,dungeonMans.Location.X+3,dungeonMans.Location.Y);
					bandit.PromoteToChampion(this,true,theCurrentLevel as dmDungeonLevel);
					bandit.AddStolenItemToReturn(heldItem);
					bandit.TakeDamage(new DamageData(99999,DamageTypes.DMG_TYPELESS),bandit);
				}
				break;
				case "setstat":
				if (strInput.Length < 3)
				{
					AddStringToConsole("setstat: [0-3][value], 0-3 represent str,skl,sci,cyriro ");
					return;
				}
				// The first number is cast to CharacterStat; the usage text lists 0 to 3 for the
				// four stats.
				dungeonMans.AssignBaseStat((CharacterStat)dmUtilities.GetIntValue(strInput[1]),dmUtilities.GetIntValue(strInput[2]));
				break;
				case "chievoreset":
				// Resets the Steam achievements and plays a sound. The chievoget case instead
				// calls SteamUserStats.RequestCurrentStats, whose answer arrives later through a
				// Steam callback.
				dmChievo.ResetAchievements();
				dmAudio.PlayUIFX("necro_spooky");
				AddStringToConsole("Steam chievos reset!");
				break;
				case "chievoget":
				AddStringToConsole("Stats requested from Steam!");
				SteamUserStats.RequestCurrentStats();
				break;
				case "hideui":
				bHideGameUI = !bHideGameUI;
				break;
				case "randomizer":
				dmGazetteer.ResetRandomItemDescriptions();
				break;
				case "addstatuseffect":
				if (strInput.Length < 2)
				{
					AddStringToConsole("addstatuseffect: need to have a status effect to add <3");
					return;
				}
				dungeonMans.AddNewStatusEffect(strInput[1],dungeonMans);
				break;
				case "bookspew":
				List<dmItem> createdBooks = new List<dmItem>();
				// Rolls one book on the new books table for each log message slot, iMaxLogMessages
				// in all.
				for (int i = 0; i < iMaxLogMessages; i++)
				{
					var makeBook = SpawnItemFromArchetype(dmUtilities.RollOnTable("table_new_books",0));
					createdBooks.Add(makeBook);
				}
				
				// Each toss is delayed 0.1 more than the one before, so three books fly at 0.0,
				// 0.1 and 0.2. A landing tile is picked separately for each book.
				float timeKeeper = 0.0f;
				
				for (int i = 0; i < createdBooks.Count; i++)
				{
					PrepareDelayedTreasureEvent(createdBooks[i],dungeonMans.Location,dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location).Location,timeKeeper);
					timeKeeper += 0.1f;
				}
				
				break;
				case "ironmans":
				dmGazetteer.bIronmansMode = !dmGazetteer.bIronmansMode;
				AddStringToConsole("Ironmans Mode: " + dmGazetteer.bIronmansMode);
				break;
				case "toss_cc_skull":
				var myIt = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
				// Tosses a sprite that spawns the candy corn skull actor where it lands.
				dmUtilities.TossSpriteToSpawnActor(dungeonMans.Location,myIt.Location,"candy_corn_skull","candy_corn_skull_sprite");
				break;
				case "coroutinetest":
				// Starts the steal-stat effect coroutine on the hero with the debug finish
				// callback, then marks it to hold gameplay until it finishes.
				var coro = StartCoroutine(dmSpecialPower.CoroutineStealStatFX(dungeonMans, null),Coroutine.Debug_TestOnFinishedCoroutine);
				coro.bDelayGameplayUntilFinished = true;
				break;
				case "renownrankup":
				// Gives 100 renown XP to the right-hand weapon and, if the left hand holds a
				// different item, to that item too. An item held in both slots is ranked only
				// once.
				var weaponToRankUp = dungeonMans.equippedItems[(int)ESlot.ES_RightHand];
				if (weaponToRankUp == null)
				{
					AddStringToConsole("You need a weapon for this, lol.");
					return;
				}
				weaponToRankUp.ChangeRenownXP(100,true);
				var weapon2RankUp = dungeonMans.equippedItems[(int)ESlot.ES_LeftHand];
				if (weapon2RankUp != weaponToRankUp && weapon2RankUp != null)
				{
					weapon2RankUp.ChangeRenownXP(100,true);
				}
				break;
				case "vsmenu":
				dmVSMode.OpenVSMenu();
				break;
				case "sendmsgtoserver":
				// Rejoins every token after the command with single spaces, so "sendmsgtoserver
				// hello there" sends "hello there".
				dmVSMode.SendMessageToServer(string.Join(" ",strInput,1,strInput.Length-1));
				break;
				case "begin_vsgame":
				// Sets up a versus run: infinite dungeon mode from the starting floor for level 1,
				// all four base stats at 20, base health 70, and level 1 with no XP. The battle
				// cache is dirtied and recalculated before health is set, so health is filled from
				// the recalculated maxHealth. The map change is requested for this frame.
				dmFiniteDungeon.bInfiniteDungeonMode = true;
				dmFiniteDungeon.SetStartingFloorForHeroOfLevel(1);
				dungeonMans.AssignBaseStat(CharacterStat.STAT_Stremf,20);
				dungeonMans.AssignBaseStat(CharacterStat.STAT_Skills,20);
				dungeonMans.AssignBaseStat(CharacterStat.STAT_Science,20);
				dungeonMans.AssignBaseStat(CharacterStat.STAT_Cyriro,20);
				dungeonMans.baseHealth = 70;
				dungeonMans.iCurrentXP = 0;
				dungeonMans.iLevel = 1;
				dungeonMans.DirtyBattleCache();
				dungeonMans.RequestBattleCacheRecalcIfNecessary();
				dungeonMans.health = dungeonMans.maxHealth;
				bChangeMapThisFrame = true;
				break;
				case "toggle2019halloweenrhymes":
				dmUtilities.Debug_ForceNewHalloweenRhymes = !dmUtilities.Debug_ForceNewHalloweenRhymes;
				AddStringToConsole("Force new Halloween rhymes: " + dmUtilities.Debug_ForceNewHalloweenRhymes);
				break;
				case "testrenownboons":
				// Lists every generation archetype registered under the dmRenownedItemBoon type.
				foreach(var boon in dictGenerationArchetypes[typeof(dmRenownedItemBoon)])
				{
					AddStringToConsole("Found " + boon.Value.ArchetypeName);
				}
				break;
				case "testorbabsorb":
				// Finds the first orb_of_crushination in the update list and creates an absorb
				// sprite particle from the orb, the hero's sprite and the hero's location. The orb
				// is stored on the hero as a script var that is not serialized and is given a 2
				// second duration, and then the absorb song-and-dance starts.
				dmUpdateActor orbOfCrushig = null;
				foreach(var actor in allUpdateActors)
				{
					if (actor.ArchetypeName == "orb_of_crushination")
					{
						orbOfCrushig = actor;
						break;
					}
				}
				if (orbOfCrushig == null)
				{
					AddStringToConsole("testorbabsorb: spawn an orb_of_crushination first please.");
					return;
				}
				dmUtilities.CreateAbsorbSpriteParticle(orbOfCrushig,dungeonMans.sprite,dungeonMans.Location);
				dungeonMans.SetScriptVar_Object_WillNotSerialize("sad_absorbsprite_actor",orbOfCrushig);
				orbOfCrushig.SetScriptVar_Float("sad_absorbsprite_duration",2.0f);
				StartSongAndDance(SongAndDanceType.absorb_sprite);
				break;
				case "testactorid":
				// Reports each actor whose id was already seen; the first holder of an id is not
				// listed, only the later ones. List.Contains makes the check quadratic in the
				// actor count.
				List<int> idList = new List<int>();
				
				foreach(var actor in allActors)
				{
					if (idList.Contains(actor.m_id))
					{
						AddStringToConsole("ID " + actor.m_id + " collides: " + actor.ArchetypeName + ", '" + actor.Name + "' ");
					}
					else
					{
						idList.Add(actor.m_id);
					}
				}
				AddStringToConsole("Done checking");
				break;

				case "writemonsterinfo":
				dmDefaultMonsterStats.WriteMonsterInfoFile();
				break;
				case "reloadsteakdata":
				dmPoultryGuide.LoadMonsterSteakData();
				AddStringToConsole("Hot reloaded monstersteakdata.txt");
				break;
				case "petpower":
				if (strInput.Count() < 2)
				{
					AddStringToConsole("petpower: grant a special power to your active pet");
					return;
				}
				// The grant is tried only when a pet is active. A missing pet and a failed grant
				// print the same failure message.
				var pet = dungeonMans.GetActivePet();
				bool bGranted = pet != null && pet.GrantPowerImmediately(strInput[1],false);
				if (bGranted)
				{
					AddStringToConsole("Success!");
				}
				else
				{
					AddStringToConsole("Failed? No power named " + strInput[1] + " maybe?");
				}
				break;
				case "petstats":
				if (strInput.Count() < 3)
				{
					AddStringToConsole("petstats [tough/swift] [melee/ranged]: change your pet's stats");
					return;
				}
				var petBird = dungeonMans.GetActivePet();
				if (petBird != null)
				{
					// Both arguments are read as integers with GetIntValue before being passed to
					// DebugSetStats.
					petBird.DebugSetStats(dmUtilities.GetIntValue(strInput[1]),dmUtilities.GetIntValue(strInput[2]));
					AddStringToConsole("Success!");
					
				}
				else
				{
					AddStringToConsole("No active pet!");
				}
				break;
				case "testbirdpowers":
				AddStringToConsole("Starting test ----");
				// For every bird steak entry, each power gene other than "none" is looked up.
				// Missing powers, empty tooltips and tooltips under 20 characters are reported.
				foreach(var steakData in dmPoultryGuide.BirdSteakMenu)
				{
					foreach(string strPower in steakData.Value.powerGene)
					{
						if (strPower == "none")
						{
							continue;
						}
						var powerData = ReadUniqueGenerationDataArchetype<dmSpecialPower>(strPower);
						if (powerData == null)
						{
							AddStringToConsole("ALART: Missing power for " + strPower);
							continue;
						}
						string strTooltip = powerData.GetPowerTooltip();
						if (string.IsNullOrEmpty(strTooltip))
						{
							AddStringToConsole("ALART: No description for " + strPower);
							continue;
						}
						if (strTooltip.Length < 20)
						{
							AddStringToConsole("ALART: Description too short for " + strPower);
						}
					}
				}
				break;
				case "birdshop":
				// The shopkeeper is built in code instead of spawned from an archetype, then named
				// and given its sprite. The opening_transaction script var picks selling meat when
				// "sell" is given and buying bird goods otherwise, and then the shop opens for the
				// hero.
				var birdHatcher = new dmEggShopkeeper();
				birdHatcher.sprite = theRenderer.GetSpriteByName("npc_academy_hatch");
				birdHatcher.Name = "Professor Hatch";
				if (strInput.Length > 1 && strInput[1] == "sell")
				{
					birdHatcher.SetScriptVar_Object_WillNotSerialize("opening_transaction",TransactionType.PlayerSellMeat);
				}
				else
				{
					birdHatcher.SetScriptVar_Object_WillNotSerialize("opening_transaction",TransactionType.BuyBirdStuff);
				}
				
				birdHatcher.OpenShop(this,dungeonMans);
				break;
				case "tossconquest":
				// The proof of conquest is unleashed to the given rank before it is tossed.
				dmItem poc = SpawnItemFromArchetype("proof_of_conquest");
				if (poc != null)
				{
					poc.UnleashItem(dmUtilities.GetIntValue(strInput[1]));
					var suiTile = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
					dmUtilities.TossLoot(dungeonMans.Location,suiTile.Location,poc);
				}
				break;
				case "tossskelebroscroll":
				// Rank -1 is passed when no argument is given.
				int userank = -1;
				if (strInput.Length >= 2)
				{
					userank = dmUtilities.GetIntValue(strInput[1]);
				}
				dmItem scroll_summon_skelebros = dmSpecialPower.CreateSummonSkelebroScroll(dungeonMans,userank);
					var suiTile_2 = dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location);
					dmUtilities.TossLoot(dungeonMans.Location,suiTile_2.Location,scroll_summon_skelebros);
				break;
				case "paintmenu":
				dmPetChromificationPanel.OpenMenu();
				break;
				case "reloadpaintcolors":
				dmUtilities.ReloadPetChromaColors();
				break;
				case "hotreload":
				AddStringToConsole("tryna reload everything!");
				LoadAllAssets();
				break;
				case "soe":
				if (strInput.Length < 2)
				{
					AddStringToConsole("soe: spawn outdoor encounter. Requires an encounter data");
					return;
				}
				// Checks that the generation data exists before anything is created. A hidden,
				// unsaved default gateway is set up on the hero's tile. When the area data leaves
				// a gateway on the map, a placed entrance with a gazetteer entry replaces it, and
				// its save name is the location name with spaces turned into underscores plus
				// "_f_1", so "Old Bog" saves as "Old_Bog_f_1". oe_LaunchNonUniqueOutdoorEncounter
				// is set to the opposite of that flag. The gateway becomes
				// currentActivatedGateway, and the map changes this frame.
				if (!CheckExistsGenerationData(strInput[1]))
				{
					AddStringToConsole("soe: there is no outdoor encounter named '" + strInput[1] + "'");
					return;
				}
				var newOutdoorGateway = (dmGateway)SpawnActorFromArchetype("default_gateway");

				dmOutdoorAreaData oaData = (dmOutdoorAreaData)GetNewGenerationDataArchetype(strInput[1]);
				newOutdoorGateway.levelName = dmUtilities.RollOnTable(oaData.strNamingTable,0);
				if (oaData.bLeaveGatewayOnMap)
				{
					newOutdoorGateway = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location,strInput[1]);
					var gdeData = dmGazetteer.GetGDEForDungeon(dmGazetteer.GenerateDungeonEntryForLocation(theCurrentLevel.GetTile(dungeonMans.Location),theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location),strInput[1],null));
					gdeData.bNeedsToBeAddedToOverworld = true;
					newOutdoorGateway.levelName = gdeData.strLocationName;
					newOutdoorGateway.saveName = newOutdoorGateway.levelName.Replace(' ','_');
					newOutdoorGateway.saveName += "_f_1";
					newOutdoorGateway.sprite = theRenderer.GetSpriteByName(oaData.strOverworldGatewaySprite);
				}

				oe_LaunchNonUniqueOutdoorEncounter = !oaData.bLeaveGatewayOnMap;
				newOutdoorGateway.Location = dungeonMans.Location;
				newOutdoorGateway.bDontSave = true;
				newOutdoorGateway.bDontDrawMe = true;
				newOutdoorGateway.areaGenerationData = strInput[1];
				newOutdoorGateway.iDestinationFloor = 1;
				newOutdoorGateway.nextAreaThreat = theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location);
				newOutdoorGateway.worldArchetypeToLoad = oaData.worldArchetype;
				newOutdoorGateway.direction = GatewayDirection.down;
				currentActivatedGateway = newOutdoorGateway;
				bChangeMapThisFrame = true;

				break;
				case "csvexport":
				if (strInput.Length < 4)
				{
					AddStringToConsole("csvexport: [type] [base file name without .txt] [export file name without.txt]");
					return;
				}
				string retString = "";
				// The second argument picks the parser; the third and fourth are the input and
				// output file names without .txt.
				switch(strInput[1])
				{
					case "rings":
						retString = "Parsed rings!";
						dmUtilities.Debug_ParseCSVForMagicModifiers(strInput[2],strInput[3]);
						break;
					case "walloftext":
						retString = "Parsed Wall of Text Backer Data!";
						dmUtilities.Debug_ParseCSVForWallOfText(strInput[2],strInput[3]);
						break;
					default:
						retString = "Didn't parse anything, don't recognize " + strInput[1] + " :(";
						break;
				}
				AddStringToConsole(retString);
				break;
				case "smd":
					if (strInput.Length < 2)
					{
						AddStringToConsole("smd: spawnmodifieddungeon, requires a threat level");
						return;
					}
					int iSmd = dmUtilities.GetIntValue(strInput[1]);
					dmAdventureMap myMap = null;
					// The second argument is the threat. If the third contains "hal", a Halloween
					// map is spawned instead. Modifier data is created before the optional dungeon
					// type is forced, and then the map is tossed near the hero.
					if (strInput.Count() > 2 && strInput[2].Contains("hal"))
					{
						myMap = SpawnItemFromArchetype("halloween_adventure_map") as dmHalloweenAdventureMap; 
					}
					else
					{
						myMap = SpawnItemFromArchetype("adventure_map") as dmAdventureMap; 
					}
					
					myMap.CreateModifierData(iSmd);
					if (strInput.Count() > 2)
					{
						myMap.ForceSpecificDungeon(strInput[2],"",iSmd);
					}
					dmUtilities.TossLoot(dungeonMans.Location,dmUtilities.GetSuitableNearbyTileForLootToss(dungeonMans.Location).Location,myMap);

				break;
				case "sd":
					if (strInput.Length < 2)
					{
						AddStringToConsole("sd: requires a dungeon type to spawn");
						return;
					}
					if (!CheckExistsGenerationData(strInput[1]))
					{
						AddStringToConsole("sd: there is no dungeon type named '" + strInput[1] + "'");
						return;
					}

					// A gazetteer entry is generated for the hero's tile at the local threat, and
					// the entrance takes its name and base threat. The save name replaces spaces
					// with underscores and adds "_F_1", so "Old Crypt" becomes "Old_Crypt_F_1".
					var gdEntry = dmGazetteer.GetGDEForDungeon(dmGazetteer.GenerateDungeonEntryForLocation(theCurrentLevel.GetTile(dungeonMans.Location),theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location),strInput[1],null));
					var newDungeonGateway = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location,strInput[1]);
					
					newDungeonGateway.iDestinationFloor = 1;
					newDungeonGateway.levelName = gdEntry.strLocationName;
					newDungeonGateway.saveName = newDungeonGateway.levelName.Replace(' ','_');
					newDungeonGateway.saveName = newDungeonGateway.saveName + "_F_1";
					newDungeonGateway.nextAreaThreat = gdEntry.baseThreat;
					newDungeonGateway.direction = GatewayDirection.down;
				break;
				case "st":
					//Just a basic town for testing.
					int townLocId = dmGazetteer.AddTownInfo("towm","town_generation_data",dungeonMans.Location,theCurrentLevel.DetermineThreatFromLocation(dungeonMans.Location));
					dmGazetteer.GetGTEForTown("towm",ref townLocId);

					var newTownGateway = theCurrentLevel.PlaceAreaEntranceForDataType(dungeonMans.Location,"town_generation_data");
					
					newTownGateway.iDestinationFloor = 1;
					newTownGateway.levelName = "towm";
					newTownGateway.saveName = newTownGateway.levelName.Replace(' ','_');
					newTownGateway.saveName = newTownGateway.saveName + "_F_1";
					newTownGateway.direction = GatewayDirection.down;
					newTownGateway.locationDataID = townLocId;

				break;
				case "spawnbraviantown":
					// Spawns the town gateway archetype on the hero's tile with a fixed name and
					// adds it to theWorld directly, unlike the sd and st cases, which place the
					// entrance through theCurrentLevel.
					var newTwn = (dmGateway)SpawnActorFromArchetype("bravian_town");
					newTwn.Location = dungeonMans.Location;
					newTwn.iDestinationFloor = 1;
					newTwn.levelName = "Wurmrest Ranch";
					newTwn.saveName = newTwn.levelName.Replace(' ','_');
					newTwn.areaGenerationData = "bravian_town_generation_data";
					theWorld.AddObjectToTile(newTwn,newTwn.Location.X,newTwn.Location.Y);
				break;
				case "spawnacademy":
					var newAcademy = (dmGateway)SpawnActorFromArchetype("overworld_academy");
					newAcademy.Location = dungeonMans.Location;
					newAcademy.iDestinationFloor = 1;
					// A 1d65536 roll is appended to the name, so repeated academies usually get
					// different level and save names.
					newAcademy.levelName = "DebugAcademy_" + dmUtilities.RollDice("1d65536");
					newAcademy.saveName = newAcademy.levelName.Replace(' ','_');
					newAcademy.areaGenerationData = "academy_data";
					theWorld.AddObjectToTile(newAcademy,newAcademy.Location.X,newAcademy.Location.Y);
				break;
				case "kirkdice":
				int numRolls = 0;
				// Counts every combination of four values from -1, 0 and 1, 81 in all, by their
				// sum. Adding 4 maps the sums -4 to 4 onto indexes 0 to 8. The printed counts are
				// 1, 4, 10, 16, 19, 16, 10, 4 and 1 out of 81.
				int[] kirkRolls = new int[9];
				for (int i = -1; i < 2; i++)
				{
					for (int j = -1; j < 2; j++)
					{
						for (int k = -1; k < 2; k++)
						{
							for (int l = -1; l < 2; l++)
							{
								int bucket = i + j + k + l;
								bucket += 4;
								kirkRolls[bucket]++;
								numRolls++;
							}
						}
					}
				}
				for (int i = 0; i < 9; i++)
				{
					AddStringToConsole(" " + (i-4) + ": " + kirkRolls[i] + " / " + numRolls);
				}
				break;
				case "reloadtextures":
				AddStringToConsole("Reloading textures:");
				theRenderer.LoadTextures();
				break;
				case "statuseffect":
				if (strInput.Length < 2)
				{
					AddStringToConsole("statuseffect [effect] : Applies that status effect to the player.");
					return;
				}
				dungeonMans.AddNewStatusEffect(strInput[1].ToLowerInvariant(),dungeonMans);
				break;
				case "testdamagestrings":
				// Logs five damage strings, one for each listed damage type, each with an amount
				// of RandomInt() % 400.
				AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt()%400,DamageTypes.DMG_FIRE)) + " damage!");
				AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt()%400,DamageTypes.DMG_ICE)) + " damage!");
				AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt()%400,DamageTypes.DMG_POISON)) + " damage!");
				AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt()%400,DamageTypes.DMG_STARLIGHT)) + " damage!");
				AddStringToLog("Test: " + dmUtilities.CreateDamageString(new DamageData(dmUtilities.RandomInt()%400,DamageTypes.DMG_PURPLE)) + " damage!");
				break;
				case "removecurse":
				// Only the right-hand slot is checked; without an item there, the usage line is
				// printed.
				if (dungeonMans.equippedItems[(int)ESlot.ES_RightHand] == null)
				{
					AddStringToConsole("removecurse: Removes any curses from the right hand weapon.");
					return;
				}
				dungeonMans.equippedItems[(int)ESlot.ES_RightHand].RemoveAllCurses();
				break;
				case "enchantequipped":
				if (strInput.Length < 2)
				{
					AddStringToConsole("enchantequipped [enchant] : Applies the enchant to all gear");
					return;
				}
				if (!CheckExistsGameSystemData(strInput[1]))
				{
					AddStringToConsole("enchantequipped [enchant] : Applies the enchant to all gear '" + strInput[1] + "'");
					return;
				}
				dmMagicModifier mod = (dmMagicModifier)GetGameSystemDataArchetype(strInput[1].ToLowerInvariant());
				List<dmItem> already = new List<dmItem>();
				// Walks the first 13 equipment slots and enchants each distinct item once. The
				// already list stops an item held in more than one slot from being enchanted
				// twice.
				for (int i = 0; i < 13; i++)
				{
					if (dungeonMans.equippedItems[i] != null)
					{
						if (!already.Contains(dungeonMans.equippedItems[i]))
						{
							already.Add(dungeonMans.equippedItems[i]);
							dungeonMans.equippedItems[i].AddEnchantment(mod);
						}
					}
				}
				break;
				case "unleash":
				if (strInput.Length < 2)
				{
					AddStringToConsole("unleash [rank] : Unleashes main hand weapon to rank [rank]");
					AddStringToConsole("unleash [lh|rh|rw] : Unleashes [left hand | right hand | ranged ] weapon to rank [rank]");
					return;
				}
				// With one argument, it is the rank for the right-hand item. With two, the first
				// names a slot from the list below and the second is the rank, so "unleash hat 4"
				// unleashes the head item to rank 4. An unknown slot word prints the help and
				// returns.
				dmEquippable unslot = dungeonMans.equippedItems[(int)ESlot.ES_RightHand];
				int newrank = 0;
				ESlot currentSlot = ESlot.ES_RightHand;
				if (strInput.Length > 2)
				{
					switch (strInput[1])
					{
						case "lh":
							currentSlot = ESlot.ES_LeftHand;
						break;
						case "rh":
							currentSlot = ESlot.ES_RightHand;
						break;
						case "rw":
							currentSlot = ESlot.ES_Ranged;
						break;
						case "chest":
							currentSlot = ESlot.ES_Chest;
						break;
						case "hat":
							currentSlot = ESlot.ES_Head;
						break;
						case "pants":
							currentSlot = ESlot.ES_Pants;
						break;
						case "gloves":
							currentSlot = ESlot.ES_Glove;
						break;
						case "glove":
							currentSlot = ESlot.ES_Glove;
						break;
						case "shoulders":
							currentSlot = ESlot.ES_Shoulders;
						break;
						case "shoulder":
							currentSlot = ESlot.ES_Shoulders;
						break;
						case "boots":
							currentSlot = ESlot.ES_Boots;
						break;
						case "lring":
							currentSlot = ESlot.ES_RingLeft;
						break;
						case "rring":
							currentSlot = ESlot.ES_RingRight;
						break;
						case "neck":
							currentSlot = ESlot.ES_Neck;
						break;
						default:
							AddStringToConsole("unleash [rank] : Unleashes main hand weapon to rank [rank]");
							AddStringToConsole("unleash [lh|rh|rw] : Unleashes [left hand | right hand | ranged weapon] to rank [rank]");
							AddStringToConsole("unleash [chest|hat|pants|gloves|shoulders|boots|lring|rring|neck] : Unleashes [armor in that slot] to rank [rank]");
						return;
					}
					unslot = dungeonMans.equippedItems[(int)currentSlot];
					newrank = dmUtilities.GetIntValue(strInput[2]);
				}
				else
				{
					newrank = dmUtilities.GetIntValue(strInput[1]);
					// When GetIntValue gives int.MaxValue, the rank falls back to the hero's
					// level.
					if (newrank == int.MaxValue)
					{
						newrank = dungeonMans.iLevel;
					}
				}
				

				if (unslot != null)
				{
					unslot.UnleashItem(newrank);
					AddStringToConsole("item " + unslot.Name + " unleashed to rank " + newrank + "!");
				}
				else
				{
					AddStringToConsole("There was no item to unleash in the requested slot");
				}
				
				break;
				case "legenditem":
				if (dungeonMans.equippedItems[(int)ESlot.ES_RightHand] == null)
				{
					return;
				}
				// Marks the right-hand item legendary and tints its sprite's magic effect gold.
				// With no right-hand item, nothing happens.
				dungeonMans.equippedItems[(int)ESlot.ES_RightHand].bLegendary = true;
				dungeonMans.equippedItems[(int)ESlot.ES_RightHand].sprite.magicEffectDrawColor = Color.Gold;
				break;
				case "purgeinventory":
				dungeonMans.PurgeInventory();
				break;
				case "enchantbow":
				if (strInput.Length < 2)
				{
					AddStringToConsole("enchantbow [enchant] : Applies a prefix or suffix to the ranged weapon");
					return;
				}
				if (!CheckExistsGameSystemData(strInput[1]))
				{
					AddStringToConsole("enchantbow [enchant] : No prefix or suffix named '" + strInput[1] + "'");
					return;
				}
				// The modifier is fetched before the ranged slot is checked and is then added to
				// whatever item sits in that slot.
				dmMagicModifier addBowMod = (dmMagicModifier)GetGameSystemDataArchetype(strInput[1].ToLowerInvariant());

				if (dungeonMans.equippedItems[(int)ESlot.ES_Ranged] == null)
				{
					AddStringToConsole("enchantbow [enchant] : Need a ranged weapon.");
					return;
				}
				//We don't check to make sure it's rangedweapon lol
				dungeonMans.equippedItems[(int)ESlot.ES_Ranged].AddEnchantment(addBowMod);
				AddStringToConsole("enchantbow [enchant] : Produced " + dungeonMans.equippedItems[(int)ESlot.ES_Ranged].GetName());
				break;
				case "enchantweapon":
				if (strInput.Length < 2)
				{
					AddStringToConsole("enchantweapon [enchant] : Applies a prefix or suffix to the righthand weapon");
					return;
				}
				if (!CheckExistsGameSystemData(strInput[1]))
				{
					AddStringToConsole("enchantweapon [enchant] : No prefix or suffix named '" + strInput[1] + "'");
					return;
				}
				// Works like enchantbow but for the right-hand slot.
				dmMagicModifier addMod = (dmMagicModifier)GetGameSystemDataArchetype(strInput[1].ToLowerInvariant());

				if (dungeonMans.equippedItems[(int)ESlot.ES_RightHand] == null)
				{
					AddStringToConsole("enchantweapon [enchant] : Need a weapon in the right hand.");
					return;
				}
				//We don't check to make sure it's a dmWeapon2H lol
				dungeonMans.equippedItems[(int)ESlot.ES_RightHand].AddEnchantment(addMod);
				AddStringToConsole("enchantweapon [enchant] : Produced " + dungeonMans.equippedItems[(int)ESlot.ES_RightHand].GetName());

				break;
				// The command is accepted and does nothing.
				case "monsterforge":
				break;
			default:
				// Prints the unknown command word in lower case. An empty first token, as from an
				// empty line, prints nothing.
				if (strInput != null && strInput.Count() != 0 && !String.IsNullOrEmpty(strInput[0]))
				{
					AddStringToConsole("No command '" + strInput[0].ToLowerInvariant() + "'");
				}
				break;
    		}
    	}
    }
}
