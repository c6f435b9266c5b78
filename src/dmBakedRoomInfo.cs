using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Xna.Framework;

namespace DungeonMans {
    //a baked room is one that exists in our resource files, and contains saved data about
    //the room's doors, general shape, or walkable locations:
    public class dmBakedRoomInfo : dmCryptAreaInfo 
    {
        public int iRoomWide;
        public int iRoomTall;

        public string strRoomName; //keyworded name of the room
        //the border location lists just define all of the locations of the 
        //unblocked room edges we can put doors on
        public List<int> iBorderLocationsN;
        public List<int> iBorderLocationsE;
        public List<int> iBorderLocationsS;
        public List<int> iBorderLocationsW;

        //gets the northwest-most corner in the room going in the direction that's 
        //being extended:
        public LocValue GetNWCornerIfRoomConnectorIsTouchingLocation(int iRoomConnector, LocValue touchLocation, CompassDirection dirFromLocationToRoom)
        {
            // iRoomConnector is a flat index into areaData, row-major; a connector of 23 in a
            // 10-wide room is the tile at X 3, Y 2.
            LocValue doorDist = new LocValue(iRoomConnector % iRoomWide, iRoomConnector / iRoomWide); 
            //so doordist is the X,Y of the door IN THE SPACE OF THE ROOM
            LocValue returnLoc = new LocValue(0, 0);

            // The result is the room's top-left tile so that the connector lands next to
            // touchLocation on the side facing back toward it; a direction outside the four
            // cardinals returns (0, 0).
            switch (dirFromLocationToRoom)
            {
                case CompassDirection.CD_E:
                    returnLoc.X = touchLocation.X + 1;
                    returnLoc.Y = touchLocation.Y - doorDist.Y;
                    break;
                case CompassDirection.CD_W:
                    // Going west the room sits entirely left of the touch tile, so its corner is a
                    // full room width back, e.g. touch X 20 in an 8-wide room gives X 12.
                    returnLoc.X = touchLocation.X - iRoomWide;
                    returnLoc.Y = touchLocation.Y - doorDist.Y;
                    break;
                case CompassDirection.CD_N:
                    returnLoc.X = touchLocation.X - doorDist.X;
                    returnLoc.Y = touchLocation.Y - iRoomTall;
                    break;
                case CompassDirection.CD_S:
                    returnLoc.X = touchLocation.X - doorDist.X;
                    returnLoc.Y = touchLocation.Y + 1;
                    break;
            }

            return returnLoc;
        }

        /// <summary>
        /// Scans column by column, so with several matches the one with the smallest X wins, and
        /// the smallest Y within that column.
        /// </summary>
        public LocValue GetLocationOfTileMarked(char target)
        {
            for (int x = 0; x < this.iRoomWide; x++)
            {
                for (int y = 0; y < this.iRoomTall; y++)
                {
                    if (this.areaData[y * this.iRoomWide + x] == target)
                        return new LocValue(x, y);
                }
            }
            
            //if the character isn't present then we return invalid:
            LocValue retVal = new LocValue();
            retVal.Invalidate();
            return retVal;
        }

        /// <summary>
        /// Results come out in the same column-major order as GetLocationOfTileMarked.
        /// </summary>
        public List<LocValue> GetListOfTilesMarked(char target)
        {
            List<LocValue> returnList = new List<LocValue>();
            

            for (int x = 0; x < this.iRoomWide; x++)
            {
                for (int y = 0; y < this.iRoomTall; y++)
                {
                    if (this.areaData[y * this.iRoomWide + x] == target)
                        returnList.Add(new LocValue(x,y));
                }
            }

            return returnList;
        }

        public char GetTileChar(int x, int y)
        {
            int iDist = (y * this.iRoomWide) + x;

            // Only the flat index is checked, so an X past the row end wraps onto the next row
            // instead of failing.
            if (iDist < 0 || iDist >= areaData.Length)
            {
                // A null char stands for "outside the room" to callers.
                return (char)0;
            }
            else
            {
                return this.areaData[iDist];
            }
        }

        /// <summary>
        /// Each list holds flat indices of '.' tiles on that edge; the S, E and W entries are
        /// stored as full indices, not offsets along the edge.
        /// </summary>
        public void BuildBorderLocations()
        {
            iBorderLocationsN = new List<int>();
            iBorderLocationsE = new List<int>();
            iBorderLocationsS = new List<int>();
            iBorderLocationsW = new List<int>();

            //get the locations along the north and south edge:
            for (int x = 0; x < iRoomWide; x++)
            {
                if (areaData[x] == '.') //north edge
                    iBorderLocationsN.Add(x);

                // The south row starts at iRoomWide * (iRoomTall - 1), e.g. 40 for a 10x5 room.
                if (areaData[x + (iRoomWide * (iRoomTall -1) )] == '.')
                    iBorderLocationsS.Add(x + (iRoomWide * (iRoomTall -1)));
            }

            //get the locations along the east and west edge:
            for (int y = 0; y < iRoomTall; y++)
            {
                if (areaData[y * iRoomWide] == '.')
                    iBorderLocationsW.Add(y * iRoomWide);

                if (areaData[y * iRoomWide + (iRoomWide -1) ] == '.')
                    iBorderLocationsE.Add(y * iRoomWide + (iRoomWide -1));
            }
        }

        //when we're working on setting up wall-relative distance, we toss out some locations as
        //not contributing (because they are north walls)
        public bool DontWorryAboutTileForRoomSpacing(int i)
        {
            return areaData[i] == 'x';
        }

        public bool IsEdgeTile(int i)
        {
            // Needs BuildBorderLocations to have run first or the lists are null.
            return (iBorderLocationsN.Contains(i) || iBorderLocationsE.Contains(i) || iBorderLocationsS.Contains(i) || iBorderLocationsW.Contains(i));
        }

        /// <summary>
        /// A door facing north from the existing map enters this room on its south edge, so each
        /// direction picks the opposite edge list.
        /// </summary>
        public int GetMatchingEdgeLocation(CompassDirection doorDirection)
        {
            List<int> potentialLocs = null;

            switch (doorDirection)
            {
                case CompassDirection.CD_N:
                    potentialLocs = iBorderLocationsS;
                    break;
                case CompassDirection.CD_S:
                    potentialLocs = iBorderLocationsN;
                    break;
                case CompassDirection.CD_E:
                    potentialLocs = iBorderLocationsW;
                    break;
                case CompassDirection.CD_W:
                    potentialLocs = iBorderLocationsE;
                    break;
            }

            // -1 means this room has no open tile on the needed edge.
            if (potentialLocs == null || potentialLocs.Count == 0)
                return -1;
            else
                return potentialLocs[dmUtilities.RandomInt() % potentialLocs.Count];
        }
    }
}
