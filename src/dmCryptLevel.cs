using System;
using Microsoft.Xna.Framework;
using System.Windows.Forms;

namespace DungeonMans
{
	/// <summary>
	/// Tile data and exit links for one area of a crypt.
	/// </summary>
	public class dmCryptAreaInfo
	{
		/// <summary>
		/// 
		/// </summary>
		protected int		zoneAreaLink;
		/// <summary>
		/// 
		/// </summary>
		public	char[]		areaData;

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public int GetAreaLinkFlags() { return zoneAreaLink; }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="mustHave"></param>
		/// <param name="cantHave"></param>
		/// <returns></returns>
		public bool MatchesConditions(int mustHave, int cantHave)
		{
			// Every bit in mustHave must be set and no bit in cantHave may be; empty masks always
			// pass.
			if ((zoneAreaLink & mustHave) != mustHave)
				return false;
			if ((zoneAreaLink & cantHave) != 0)
				return false;
			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		public virtual void ParseAreaData(char[] data)
		{
			// maintain a copy of tile data in a separate array for zone connectivity testing.
			areaData = data;
			// set a flag for every potential opening in the area.
			zoneAreaLink = (int)areaData[0];
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="cd"></param>
		/// <returns></returns>
		public int GetAreaLinkStatus(CompassDirection cd)
		{
			switch (cd)
			{
				case CompassDirection.CD_N:
					// Returns the masked bit value, 0 or the power of two, not a bool.
					return (zoneAreaLink & 1);
				case CompassDirection.CD_E:
					return (zoneAreaLink & 2);
				case CompassDirection.CD_S:
					return (zoneAreaLink & 4);
				case CompassDirection.CD_W:
					return (zoneAreaLink & 8);
				default:
					throw new Exception("Can't pass a direction into AreaLinkStatus that isn't N,E,S or W.");
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public char[] GetTileData()
		{
			return areaData; 
		}
	}

	/// <summary>
	/// 
	/// </summary>
	public class dmCryptBlock
	{
		/// <summary>
		/// 
		/// </summary>
		public	dmCryptAreaInfo	areaInfo;
		/// <summary>
		/// 
		/// </summary>
		public		int				unusedExits;
		/// <summary>
		/// 
		/// </summary>
		public		int				blockedExits;
		/// <summary>
		/// 
		/// </summary>
		public		int				openedExits;
		/// <summary>
		/// 
		/// </summary>
		public		LocValue		nwCorner;
		/// <summary>
		/// 
		/// </summary>
		public		int				iBlockID;
		/// <summary>
		/// 
		/// </summary>
		public		bool			bAwake;
		/// <summary>
		/// 
		/// </summary>
		public		bool			bClaimedAndUnchangeable;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="id"></param>
		public dmCryptBlock(int id, LocValue corner)
		{
			areaInfo = null;
			// 15 marks all four exits (N, E, S and W) as unused.
			unusedExits = 15;
			blockedExits = 0;
			openedExits = 0;
			nwCorner = corner;
			// The stored ID is the negated id.
			iBlockID = -id;
			bAwake = false;
			bClaimedAndUnchangeable = false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="cd"></param>
		/// <param name="bBlocked"></param>
		public void SetEntranceOpenOrBlocked(CompassDirection cd, bool bBlocked)
		{
			// directions are powers of two from 0, 1, 2 and 3, but are enumerated from N=0;
			int cdValue = (int)Math.Pow(2, (int)cd/2);
			if (bBlocked)
			{
				blockedExits |= cdValue;
				openedExits &= ~cdValue;
			}
			else
			{
				openedExits |= cdValue;
				blockedExits &= ~cdValue;
			}
			// Once an exit is set either way it is no longer unused, and opened and blocked are
			// kept mutually exclusive.
			unusedExits &= ~cdValue;
		}
	}
}
