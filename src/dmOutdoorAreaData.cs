using System;
using Microsoft.Xna.Framework;	//required for input
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// This holds data related to outdoor map encounters, does not differ much from the base version.
	/// but can override stuff if it feels like it.
	/// </summary>
	public class dmOutdoorAreaData : dmDungeonData
	{
		/// <summary>
		/// Checked against the dialog keys, which are matched case-insensitively because the key is
		/// lowercased before the switch.
		/// </summary>
		public int iAmbushChance;//lower is more likely, 1 in x
		public bool bLeaveGatewayOnMap;
		public string strDialogNormal;
		public string strDialogAmbush;
		public string strSpriteForDialog;


		public override void BuildFromEntityDef( dvDefInfo def )
		{
			string strKey = null;
			string strDecl = null;
			// Keys this class does not know fall through the switch unchanged and are still passed
			// on to the base class afterwards.
			def.ResetCounter();
			while ( def.GetKeyAndValue( ref strKey, ref strDecl ) )
			{
				strKey = strKey.ToLowerInvariant();
				switch ( strKey )
				{
					case "ambushchance":
						iAmbushChance = dmUtilities.GetIntValue( strDecl );
						break;
					case "leavegateway":
						bLeaveGatewayOnMap = dmUtilities.ParseBoolean( strDecl );
						break;
					case "dialog_normal":
						strDialogNormal = strDecl;
						break;
					case "dialog_ambush":
						strDialogAmbush = strDecl;
						break;
					case "dialog_sprite":
						// The sprite name is stored lowercased, unlike the dialog text, which is
						// kept exactly as written.
						strSpriteForDialog = strDecl.ToLowerInvariant();
						break;

				}
				def.Advance();
			}
			base.BuildFromEntityDef( def );

		}

		/// <summary>
		/// This takes whatever data archetype this was created from and copies the necessary information.
		/// </summary>
		public override void InitFromArchetype( dmGeneratorData _arc )
		{
			// The archetype must itself be outdoor area data, or the cast throws.
			dmOutdoorAreaData arc = (dmOutdoorAreaData)_arc;
			iAmbushChance = arc.iAmbushChance;
			bLeaveGatewayOnMap = arc.bLeaveGatewayOnMap;
			strSpriteForDialog = arc.strSpriteForDialog;
			strDialogAmbush = arc.strDialogAmbush;
			strDialogNormal = arc.strDialogNormal;


			base.InitFromArchetype( _arc );
		}
	}
}
