/*
 * Reads the game's text data into objects. ReadAFile loads a def file, decoding .dmf files through
 * defCompiler and reading any other file as text, and ParseDefString splits it into dvDefInfo
 * entries keyed by entity name. Nested braces become child entities through recursive ReadEntity
 * calls. The other Parse methods read fixed-size character grids for baked rooms, roadblocks,
 * towns, towers, town buildings and crypt blocks. They strip CR and LF, then hand a char buffer to
 * the matching type's ParseAreaData or add the result to lists on dmUtilities.theGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DungeonMans
{
    //this class handles the parsing of a "def" file into something our game can understand.
    public class dvDefParser
    {
        #region Constants
        private const char QUOTE_MARK = '"';
        private const char CARRIAGE_RETURN = '\r';
        private const char TAB = '\t';
        private const char NEW_LINE = '\n';
        #endregion

        #region Fields
        private enum ENUM_COMMENT_FLAG
        {
            FLAG_NO_COMMENT,
            FLAG_BEGIN_LINECOMMENT,
            FLAG_END_LINECOMMENT,
            FLAG_BEGIN_BLOCKCOMMENT,
            FLAG_END_BLOCKCOMMENT
        };
        private enum ENUM_PARSER_STATES
        {
            STATE_NULL,
            STATE_ENTITY,
            STATE_DATA
        };
        private ENUM_COMMENT_FLAG commentState;
        #endregion

        public void WriteAFile(string strFilename, ref Dictionary<string,dvDefInfo> entityDefs)
        {
            using (StreamWriter outfile = File.CreateText(strFilename))
            {
                foreach (KeyValuePair<string, dvDefInfo> s in entityDefs)
                {
                }
            }
        }

        /// <summary>
        /// Both branches parse into the caller's dictionary, so entries from several files collect
        /// in one map.
        /// </summary>
        public void ReadAFile(string strFilename, ref Dictionary<string,dvDefInfo> entityDefs)
        {
            if (strFilename.EndsWith(".dmf"))
            {
                string theStringContents = dmUtilities.theGame.defCompiler.GetDecodedStringFromFile(strFilename);
                ParseDefString(theStringContents, ref entityDefs);
            }
            else
            {
                StreamReader fs = new StreamReader(strFilename);
                string fileString = fs.ReadToEnd();
                fs.Close();
                ParseDefString(fileString, ref entityDefs);
            }
        }

		/// <summary>
		/// Expects "width,height,tiles", where tiles holds width*height characters that may be
		/// broken by CR/LF. For example, "3,2,abc\r\ndef" yields areaData "abcdef".
		/// </summary>
		public void ParseBakedRoomFile(string strFileName, bool bIsSpecialRoom = false) {
			StreamReader fs = new StreamReader(strFileName);
			string fileString = fs.ReadToEnd();
			fs.Close();
            int iLetterPtr = 0;

			string[] strList = fileString.Split (',');
			dmBakedRoomInfo tempRoom = new dmBakedRoomInfo ();
			tempRoom.iRoomWide = dmUtilities.GetIntValue(strList[0]);
			tempRoom.iRoomTall = dmUtilities.GetIntValue(strList[1]);

			int roomSize = tempRoom.iRoomWide * tempRoom.iRoomTall;
			tempRoom.areaData = new char[roomSize];
			int roomIndex = 0;
			// Characters beyond roomSize are ignored. Too few characters make the string indexer
			// throw inside this loop.
			while (roomIndex < roomSize) {
				while (iLetterPtr < strList [2].Length &&
				       (strList [2] [iLetterPtr] == '\r' || strList [2] [iLetterPtr] == '\n')) {
					iLetterPtr ++ ;
				}
				tempRoom.areaData [roomIndex] = strList [2] [iLetterPtr];
				roomIndex ++ ;
				iLetterPtr ++ ;
			} 
			if (roomIndex != roomSize) {
				throw new Exception ("loaded " + strFileName + ", read " + roomIndex + " tiles but there should be " + roomSize);
			}

			// Runs only after areaData holds every tile.
			tempRoom.BuildBorderLocations ();

			if (bIsSpecialRoom == true) {
				// A special room is named from the third '/'-separated path segment minus its last
				// four characters, so "a/b/arena.txt" gives "arena". A path with fewer than three
				// segments throws here.
				string [] sizerParse = strFileName.Split('/');
				string sRoomName = sizerParse[2];
				sRoomName = sRoomName.Substring(0, sRoomName.Length - 4);
				tempRoom.strRoomName = sRoomName;
			}

			if (bIsSpecialRoom == true) {
				dmUtilities.theGame.specialPreBakedRooms.Add(tempRoom);
			} else {
				dmUtilities.theGame.preBakedRooms.Add(tempRoom);
			}
		}

        /// <summary>
        /// Copies every character except CR and LF into a fixed 280-slot buffer for ParseAreaData.
        /// Slots past the file's content stay '\0', and more than 280 such characters throws.
        /// </summary>
        public dmRoadblockLayoutInfo ParseRoadblockLayoutInfoFile(string strFileName)
        {
            StreamReader fs = new StreamReader(strFileName);
            string fileString = fs.ReadToEnd();
            int persistentAffinePointer = 0;
            bool reachedEndOfFile = false;
            dmRoadblockLayoutInfo newInfo = new dmRoadblockLayoutInfo();
            char[] roomParseBuffer = new char[280];

            int bufferPointer = 0;
            while (reachedEndOfFile == false)
            {
                while (persistentAffinePointer < fileString.Length &&
                    (fileString[persistentAffinePointer] == '\r' || fileString[persistentAffinePointer] == '\n'))
                {
                    persistentAffinePointer++;
                }
                if (persistentAffinePointer >= fileString.Length)
                {
                    reachedEndOfFile = true;
                }
                else
                {
                    roomParseBuffer[bufferPointer] = fileString[persistentAffinePointer];
                    persistentAffinePointer++;
                    bufferPointer++;
                }
            }
            fs.Close();
            newInfo.ParseAreaData(roomParseBuffer);
            return newInfo;
        }

        /// <summary>
        /// Same scheme as the roadblock reader, with a 1600-slot buffer.
        /// </summary>
        public dmTownLayoutInfo ParseTownLayoutInfoFile(string strFileName)
        {
            StreamReader fs = new StreamReader(strFileName);
            string fileString = fs.ReadToEnd();
            int persistentAffinePointer = 0;
            bool reachedEndOfFile = false;
            dmTownLayoutInfo newInfo = new dmTownLayoutInfo();
            char[] roomParseBuffer = new char[1600];

            int bufferPointer = 0;
            while (reachedEndOfFile == false)
            {
                while (persistentAffinePointer < fileString.Length &&
                    (fileString[persistentAffinePointer] == '\r' || fileString[persistentAffinePointer] == '\n'))
                {
                    persistentAffinePointer++;
                }
                if (persistentAffinePointer >= fileString.Length)
                {
                    reachedEndOfFile = true;
                }
                else
                {
                    roomParseBuffer[bufferPointer] = fileString[persistentAffinePointer];
                    persistentAffinePointer++;
                    bufferPointer++;
                }
            }
            fs.Close();
            newInfo.ParseAreaData(roomParseBuffer);
            return newInfo;
        }

		/// <summary>
		/// Same scheme again, also with a 1600-slot buffer.
		/// </summary>
		public dmTowerLayoutInfo ParseTowerLayoutInfoFile(string strFileName)
		{
			StreamReader fs = new StreamReader(strFileName);
			string fileString = fs.ReadToEnd();
			int persistentAffinePointer = 0;
			bool reachedEndOfFile = false;
			dmTowerLayoutInfo newInfo = new dmTowerLayoutInfo();
			char[] roomParseBuffer = new char[1600];

			int bufferPointer = 0;
			while (reachedEndOfFile == false)
			{
				while (persistentAffinePointer < fileString.Length &&
					(fileString[persistentAffinePointer] == '\r' || fileString[persistentAffinePointer] == '\n'))
				{
					persistentAffinePointer++;
				}
				if (persistentAffinePointer >= fileString.Length)
				{
					reachedEndOfFile = true;
				}
				else
				{
					roomParseBuffer[bufferPointer] = fileString[persistentAffinePointer];
					persistentAffinePointer++;
					bufferPointer++;
				}
			}
			fs.Close();
			newInfo.ParseAreaData(roomParseBuffer);
			return newInfo;
		}

        /// <summary>
        /// Skips leading line breaks, parses a single building from that point and stops, so each
        /// file yields at most one building. An empty file, or one that holds only line breaks,
        /// adds nothing.
        /// </summary>
        public void ParseTownBuildingInfoFile(string strFileName)
		{
			StreamReader fs = new StreamReader(strFileName);
            string fileString = fs.ReadToEnd();
            int persistentAffinePointer = 0;
            bool reachedEndOfFile = false;
            while (reachedEndOfFile == false)
            {
                while (persistentAffinePointer < fileString.Length && 
                    (fileString[persistentAffinePointer] == '\r' || fileString[persistentAffinePointer] == '\n' ) )
                {
                    persistentAffinePointer++;
                }
                if (persistentAffinePointer >= fileString.Length)
                {
                    reachedEndOfFile = true;
                }
                else
                {
                    dmTownBuildingInfo newInfo = ParseTownBuildingInfo(fileString, persistentAffinePointer);
                    dmUtilities.theGame.buildingLayouts.Add(newInfo);
                    reachedEndOfFile = true;
                }
            }
            fs.Close();
		}

        /// <summary>
        /// Reads consecutive crypt blocks. After skipping line breaks, each block spans 69 raw
        /// characters from its start, line breaks included, and the pointer then jumps past them.
        /// </summary>
        public void ParseCryptInfoFile(string strFileName)
        {
            StreamReader fs = new StreamReader(strFileName);
            string fileString = fs.ReadToEnd();
            int persistentAffinePointer = 0;
            bool reachedEndOfFile = false;
            while (reachedEndOfFile == false)
            {
                while (persistentAffinePointer < fileString.Length &&
                    (fileString[persistentAffinePointer] == '\r' || fileString[persistentAffinePointer] == '\n'))
                {
                    persistentAffinePointer++;
                }
                if (persistentAffinePointer >= fileString.Length)
                {
                    reachedEndOfFile = true;
                }
                else
                {
                    dmUtilities.theGame.cryptAreaBlocks.Add(ParseCryptInfo(fileString, persistentAffinePointer));
                    persistentAffinePointer += 69;
                }
            }
            fs.Close();
        }

        public dmCryptAreaInfo ParseCryptInfo(string strFile, int iStartIndex)
        {
            dmCryptAreaInfo newCryptInfo = new dmCryptAreaInfo();
            char[] infoParseBuffer = new char[50];
            // The first four characters are binary digits read least significant first. For
            // example, "1011" gives 1+0+4+8 = 13, which is stored as char 13 in slot 0.
            int controlChar = (strFile[iStartIndex + 0] - '0');
            controlChar |= (ushort)(strFile[iStartIndex + 1] - '0') << 1;
            controlChar |= (ushort)(strFile[iStartIndex + 2] - '0') << 2;
            controlChar |= (ushort)(strFile[iStartIndex + 3] - '0') << 3;

            infoParseBuffer[0] = (char)controlChar;
            int bufferIndex = 1;
            // The block's remaining 65 raw characters, minus line breaks, fill the buffer from
            // slot 1. With 50 slots, more than 49 non-break characters throws. A block cut short
            // by the end of the file just leaves later slots '\0'.
            for (int i = iStartIndex + 4; i < iStartIndex + 69 && i < strFile.Length; i++)
            {
                if (strFile[i] != '\r' && strFile[i] != '\n')
                {
                    infoParseBuffer[bufferIndex] = strFile[i];
                    bufferIndex++;
                }
            }
            newCryptInfo.ParseAreaData(infoParseBuffer);
            return newCryptInfo;
        }

		public dmTownBuildingInfo ParseTownBuildingInfo (string strFile, int iStartIndex)
		{
			dmTownBuildingInfo newBuildingInfo = new dmTownBuildingInfo ();
            // Width and height are two-digit decimals, so "0812..." gives width 8 and height 12.
            int newX = (strFile[iStartIndex + 0] - '0') * 10 + (strFile[iStartIndex + 1] - '0');
            int newY = (strFile[iStartIndex + 2] - '0') * 10 + (strFile[iStartIndex + 3] - '0');
            char doorLocation = strFile[iStartIndex + 6];

			newBuildingInfo.width = newX;
			newBuildingInfo.height = newY;
			// The buffer holds slot 0 (set to 'x') plus width*height+1 more. Copying starts right
			// after the four size digits and runs to the end of the file, so the character read as
			// doorLocation is copied too. Any surplus beyond the buffer throws.
			char[] infoParseBuffer = new char[newX * newY + 2];
			infoParseBuffer [0] = 'x';
			int bufferIndex = 1;
			for (int i = iStartIndex + 4; i < strFile.Length; i++) {
				if (strFile [i] != '\r' && strFile [i] != '\n') {
					infoParseBuffer [bufferIndex] = strFile [i];
					bufferIndex ++;
				}
			}
			newBuildingInfo.ParseAreaData (infoParseBuffer);
			return newBuildingInfo;
		}

        /// <summary>
        /// Skips tokens until one equals "entitydef", ignoring case, then reads the entity that
        /// follows. A repeated name replaces the earlier entry and is logged via WriteToConsole. If
        /// ReadEntity returns null because input ended, the resulting exception is caught and
        /// nothing is added.
        /// </summary>
        public void ParseDefString(string defstring, ref Dictionary<string,dvDefInfo> entityDefs)
        {
            int strLength = defstring.Length;
            string strValue = "";
            StringReader sRead = new StringReader(defstring);
            char chGoalChar = ' ';
            while (GetNextToken(sRead, chGoalChar, ref strValue))
            {
                // Only this keyword test ignores case; names and values are read by ReadEntity and
                // keep theirs.
                strValue = strValue.ToLowerInvariant();
                if (strValue == "entitydef")
                {
                    dvDefInfo myDefInfo = ReadEntity(sRead);
                    try
                    {
                        entityDefs.Add(myDefInfo.entityName, myDefInfo);
                    }
                    catch (System.Exception underE)
                    {
                        //try to see what the deal is:
                        if (myDefInfo != null)
                        {
                            entityDefs.Remove(myDefInfo.entityName);
                            entityDefs.Add(myDefInfo.entityName, myDefInfo);
                            myDefInfo.WriteToConsole();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Top-level form: a name, then one token consumed without checking (normally "{"), then
        /// key/value pairs.
        /// </summary>
        private dvDefInfo ReadEntity(StringReader sRead)
        {
            return ReadEntity(sRead, null);
        }
        /// <summary>
        /// When entityName is given, the caller has already consumed the key and its "{", so the
        /// key becomes the child's name and reading starts with its pairs.
        /// </summary>
        private dvDefInfo ReadEntity(StringReader sRead, string entityName)
        {
            string strValue = "";
            char chGoalChar = ' ';
            string strUnderKey = "";
            string strUnderValue = "";
            dvDefInfo newDefInfo = new dvDefInfo();
            if (entityName == null)
            {
                if (GetNextToken(sRead, chGoalChar, ref strValue))
                {
                    newDefInfo.entityName = strValue;
                }
                else
                {
                    return null;
                }
                // If input ends right after the name, the entity is returned with a name and no
                // keys.
                if (!GetNextToken(sRead, chGoalChar, ref strValue))
                {
                    return newDefInfo;
                }
            }
            else
            {
                newDefInfo.entityName = entityName;
            }
            // Each pass reads a key and then its value. A "}" as key ends the entity, and a "{" as
            // value reads a child entity recursively. For example, "entitydef goblin { hp 10 }"
            // yields name goblin with hp = 10.
            while (true)
            {
                if (GetNextToken(sRead, chGoalChar, ref strValue))
                {
                    if (strValue == "}")
                    {
                        return newDefInfo;
                    }
                    StoreToken(ref strUnderKey, strValue);
                }
                else
                {
                    // Input ended where a key was expected, so the entity is returned as read so
                    // far.
                    StoreToken(ref strUnderKey, strValue);
                    return newDefInfo;
                }
                if (!GetNextToken(sRead, chGoalChar, ref strValue))
                {
                    break;
                }
                if (strValue != "}")
                {
                    if (strValue == "{" )
                    {
                        newDefInfo.SetEntity(ReadEntity(sRead, strUnderKey));
                    }
                    else
                    {
                        strUnderValue = strValue;
                        newDefInfo.SetKey(strUnderKey, strUnderValue);
                    }
                }
            }
            // GetNextToken returns false at end of input but keeps the characters it read. So
            // input ending in "hp 10" with no trailing space still stores hp = 10 here.
            if (StoreToken(ref strUnderValue, strValue))
            {
                newDefInfo.SetKey(strUnderKey, strUnderValue);
            }
            return newDefInfo;
        }

        /// <summary>
        /// Copies only a non-empty token and reports whether it did; an empty token leaves the
        /// target unchanged.
        /// </summary>
        bool StoreToken(ref string strValue, string strToken)
        {
            if (strToken.Length > 0)
            {
                strValue = strToken;
                return true;
            }
            return false;
        }

        void ShowToken(string strToken)
        {
            int i = strToken.Length;
        }

        /// <summary>
        /// Reads one character at a time. Outside quotes, CR, tab and LF count as spaces; spaces
        /// before a token are skipped and the first space after one ends it. A '"' switches this
        /// call to quoted mode, where only another '"' ends the token, so name "big rat" gives the
        /// tokens name and big rat. An empty pair of quotes returns true with an empty token.
        /// </summary>
        bool GetNextToken( System.IO.StringReader sRead, char chGoalChar, ref string strToken)
        {
            int intForChar = 0;
            strToken = "";
            while (true)
            {
                intForChar = sRead.Read();
                // End of input returns false, leaving any partly read token in strToken for the
                // caller.
                if (intForChar == -1)
                {
                    return false;
                }
                else
                {
                    
                    char c = (char)intForChar;
                        if (c == '\r' || c == '\t' || c == '\n')
                        {
                            // Inside quotes, line breaks and tabs are kept as they are.
                            if (chGoalChar != '"')
                                c = ' ';
                        }
                        if (c == chGoalChar)
                        {
                            if (strToken.Length > 0)
                            {
                                return true;
                            }
                            else if (chGoalChar != '"') // skip separators before a token
                                continue;
                            else
                                return true;
                        }
                        else if (c == '"')
                        {
                            if (chGoalChar == '"')
                                return true;
                            else
                                chGoalChar = '"';
                        }
                        else
                        {
                            strToken = strToken + c.ToString();
                        }
                }
            }
        }

        bool CheckTokenForComments(ref string sToken)
        {
            if (commentState == ENUM_COMMENT_FLAG.FLAG_NO_COMMENT)
            {
                if (sToken.StartsWith("//"))
                {
                    commentState = ENUM_COMMENT_FLAG.FLAG_BEGIN_LINECOMMENT;
                    return true;
                }
                else if (sToken.StartsWith("/*"))
                {
                    commentState = ENUM_COMMENT_FLAG.FLAG_BEGIN_BLOCKCOMMENT;
                    return true;
                }
            }
            if (commentState == ENUM_COMMENT_FLAG.FLAG_BEGIN_BLOCKCOMMENT && sToken.Contains("*/"))
            {
                string[] theSplit = sToken.Split("/*".ToCharArray());
            }
            return false;
        }
    }
}
