/*
 * Draws a pannable, zoomable map of the explored overworld tiles, with a pulsing hero marker,
 * numbered known places and a list of those places beside the map. Draw rebuilds its mouse frames
 * on every call and gives them handlers for the wheel, hovering and clicks. The public wheel,
 * mouseover and click methods set the zoom index, hover strings and view center that the next Draw
 * reads. Update closes the display once the game leaves area map mode, and HandleInput pans the
 * view by keys within the world bounds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	/// <summary>
	/// The map of the overworld, opened from the game menu or the map key while the hero is on the
	/// overworld. It draws the explored tiles of the world through the renderer's small map tiles
	/// at a chosen zoom, marks the hero, numbers the known places and lists them beside the map.
	/// The view pans with the movement keys and zooms with the mouse wheel or the buttons below
	/// it; pointing at a place in the list lights it up on the map.
	/// </summary>
	public class dmOverworldMapDisplay
	{
		bool bActive;
		Vector2 vViewCenter;			// tile at the middle of the map area
		/// <summary>
		/// Indexes kTileSizes. Init starts it at kDefaultZoomIndex and Zoom clamps it to 0..5.
		/// </summary>
		int iZoomIndex;
		string strHoveredButton;
		string strHoveredLocation;		// index in the list of the place pointed at, as text

		/// <summary>
		/// Pixels per map tile at each zoom step. The default index 3 gives 16 pixels.
		/// </summary>
		static readonly int[] kTileSizes = { 4, 8, 12, 16, 24, 32 };
		const int kDefaultZoomIndex = 3;
		/// <summary>
		/// Pixels kept at the right for the place list. The map width is the window width minus
		/// this and another 64.
		/// </summary>
		const int kListWidth = 276;
		/// <summary>
		/// The map area frame uses this layer; the list rows and buttons are added one layer above
		/// it.
		/// </summary>
		const int kFrameStack = 6;

		static readonly string[] kButtonIDs = { "zoom_in", "zoom_out", "center", "close" };
		static readonly string[] kButtonLabels = { "Zoom In", "Zoom Out", "Find Hero", "Close" };

		/// <summary>
		/// vViewCenter is not set here; ActivateMap sets it from the hero.
		/// </summary>
		public void Init()
		{
			bActive = false;
			iZoomIndex = kDefaultZoomIndex;
			strHoveredButton = null;
			strHoveredLocation = null;
		}

		public bool IsActive()
		{
			return bActive;
		}

		/// <summary>
		/// Hover state is cleared so a highlight left from the last time the map was open is not
		/// drawn.
		/// </summary>
		public void ActivateMap()
		{
			bActive = true;
			CenterOnHero();
			strHoveredButton = null;
			strHoveredLocation = null;
		}

		public void DeactivateMap()
		{
			bActive = false;
		}

		/// <summary>
		/// With no hero, the previous view center is kept.
		/// </summary>
		void CenterOnHero()
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			if (hero != null)
			{
				vViewCenter = new Vector2(hero.Location.X, hero.Location.Y);
			}
		}

		int TileSize
		{
			get { return kTileSizes[iZoomIndex]; }
		}

		/// <summary>
		/// The index is clamped and a sound plays only if it moved. At index 5, zooming in keeps 5
		/// and stays silent.
		/// </summary>
		void Zoom(int iSteps)
		{
			int iOld = iZoomIndex;
			iZoomIndex = (int)MathHelper.Clamp(iZoomIndex + iSteps, 0, kTileSizes.Length - 1);
			if (iOld != iZoomIndex)
			{
				dmAudio.PlayUIFX(iSteps > 0 ? "ui_increase_01" : "ui_decrease_01");
			}
		}

		public void Update()
		{
			// The map closes with the game's map mode, however that was left.
			if (bActive && !dmUtilities.theGame.bAreaMapMode)
			{
				DeactivateMap();
			}
		}

		public void HandleInput()
		{
			dmGame theGame = dmUtilities.theGame;
			List<ActionButton> actions = theGame.theInput.ExecutedActions;

			// These return before panning, so the press that closes the map doesn't also move the
			// view.
			if (actions.Contains(ActionButton.Close) || actions.Contains(ActionButton.ShowMap) || actions.Contains(ActionButton.OpenGameMenu))
			{
				theGame.TurnOffAllDialogModes();
				return;
			}

			Vector2 vPan = Vector2.Zero;
			// Each diagonal counts on both axes, and opposite directions pressed together cancel
			// out.
			if (actions.Contains(ActionButton.Up) || actions.Contains(ActionButton.UpLeft) || actions.Contains(ActionButton.UpRight))
			{
				vPan.Y--;
			}
			if (actions.Contains(ActionButton.Down) || actions.Contains(ActionButton.DownLeft) || actions.Contains(ActionButton.DownRight))
			{
				vPan.Y++;
			}
			if (actions.Contains(ActionButton.Left) || actions.Contains(ActionButton.UpLeft) || actions.Contains(ActionButton.DownLeft))
			{
				vPan.X--;
			}
			if (actions.Contains(ActionButton.Right) || actions.Contains(ActionButton.UpRight) || actions.Contains(ActionButton.DownRight))
			{
				vPan.X++;
			}
			// A keypress moves the view a few tiles, more when zoomed out.
			vViewCenter += vPan * Math.Max(1, 32 / TileSize);
			// The step is 32/TileSize tiles with integer division: 8 at size 4, 2 at 16, and 1 at
			// 24 or 32. Clamping then keeps the center inside the world.
			ClampView();

			// This runs after panning, so centering on the hero wins over a pan made in the same
			// frame.
			if (actions.Contains(ActionButton.Enter) || actions.Contains(ActionButton.Select))
			{
				CenterOnHero();
			}
		}

		/// <summary>
		/// With no world loaded, the center is left unclamped.
		/// </summary>
		void ClampView()
		{
			wgWorldData world = dmUtilities.theGame.theWorld;
			if (world == null)
			{
				return;
			}
			vViewCenter.X = MathHelper.Clamp(vViewCenter.X, 0, world.WorldSizeX - 1);
			vViewCenter.Y = MathHelper.Clamp(vViewCenter.Y, 0, world.WorldSizeY - 1);
		}

		/// <summary>
		/// Only the sign of the delta counts, so each wheel event moves exactly one zoom step. The
		/// frame argument is unused.
		/// </summary>
		public void ZoomMapWithWheel(ui_mouseFrame frame, int iDelta)
		{
			if (iDelta != 0)
			{
				Zoom(iDelta > 0 ? 1 : -1);
			}
		}

		public void ButtonStartMouseover(string strButton)
		{
			strHoveredButton = strButton;
		}

		/// <summary>
		/// The hover is cleared only if this button is still the hovered one. An end event that
		/// arrives late for an old button won't erase a newer hover.
		/// </summary>
		public void ButtonEndMouseover(string strButton)
		{
			if (strHoveredButton == strButton)
			{
				strHoveredButton = null;
			}
		}

		public void LocationStartMouseover(string strLocation)
		{
			strHoveredLocation = strLocation;
		}

		public void LocationEndMouseover(string strLocation)
		{
			if (strHoveredLocation == strLocation)
			{
				strHoveredLocation = null;
			}
		}

		/// <summary>
		/// Unknown ids do nothing. The zoom cases get their sound from Zoom.
		/// </summary>
		public void OptionButtonClicked(string strButton)
		{
			switch (strButton)
			{
				case "zoom_in":
					Zoom(1);
					break;
				case "zoom_out":
					Zoom(-1);
					break;
				case "center":
					dmAudio.PlayUIFX("ui_click_01");
					CenterOnHero();
					break;
				case "close":
					dmAudio.PlayUIFX("ui_back_01");
					dmUtilities.theGame.TurnOffAllDialogModes();
					break;
			}
		}

		public void Draw()
		{
			dmGame theGame = dmUtilities.theGame;
			wg2DRenderer tr = theGame.theRenderer;
			wgWorldData world = theGame.theWorld;
			dmHero hero = theGame.dungeonMans;
			dmUIMouseFrameManager frames = theGame.theUIFrames;
			// Returns before the sprite batch begins, so nothing is drawn and no frames are added.
			if (!bActive || world == null || hero == null)
			{
				return;
			}

			int iTile = TileSize;
			int iMapLeft = 32;
			int iMapTop = 32;
			// Example: a 1280-pixel-wide window gives 1280-276-64 = 940 pixels, which is 58 tiles
			// at size 16. The 112 pixels taken from the height leave room for the buttons.
			int iMapWidth = (int)tr.fWindowXSize - kListWidth - 64;
			int iMapHeight = (int)tr.fWindowYSize - 112;
			int iTilesAcross = iMapWidth / iTile;
			int iTilesDown = iMapHeight / iTile;
			// Puts the center tile in the middle of the area. Near the world's edges this can go
			// negative.
			int iLeftTile = (int)vViewCenter.X - iTilesAcross / 2;
			int iTopTile = (int)vViewCenter.Y - iTilesDown / 2;

			tr.BeginSpriteBatchPainfullyExplicit(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null);
			tr.DrawSpriteToScreenCoordinates(tr.GetSpriteByName("overworld_map_background"), 0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, false);

			// The whole map area zooms with the wheel.
			ui_mouseFrame mapFrame = frames.AddFrame(iMapLeft, iMapTop, iMapWidth, iMapHeight, kFrameStack, "overworldmap_area");
			mapFrame.funcOnMouseWheel = dmUICallbacks.OverworldMap_ZoomMapWithWheel;
			mapFrame.RemoveIfFalse = dmUICallbacks.OverworldMap_GameInMapMode;

			// Tiles, unexplored ones left blank
			dmSprite mapTiles = tr.GetSpriteByName("overworld_map_small_tiles");
			// Swings between 0 and 1. Since 6.28 is about 2π, it makes one full pulse per unit of
			// glowEffectTimer.
			float fGlow = 0.5f + 0.5f * (float)Math.Sin(hero.glowEffectTimer * 6.28f);
			for (int x = 0; x < iTilesAcross; x++)
			{
				for (int y = 0; y < iTilesDown; y++)
				{
					WorldTile tile = world.GetTile(iLeftTile + x, iTopTile + y);
					// Unexplored tiles stay blank unless debug mode is on.
					if (tile == null || (!tile.bExplored && !hero.bDebugMode))
					{
						continue;
					}
					// Each small tile is 16 pixels wide in the sheet, and the renderer's index
					// picks which one. It is then scaled to iTile.
					mapTiles.xLoc = tr.GetSpriteOffsetForOverworldMapTile(tile) * 16;
					mapTiles.yLoc = 0;
					tr.DrawSpriteToScreenCoordinates(mapTiles, iMapLeft + x * iTile, iMapTop + y * iTile, iTile, iTile, false);
				}
			}

			// The hero, pulsing
			int iHeroX = iMapLeft + (hero.Location.X - iLeftTile) * iTile;
			int iHeroY = iMapTop + (hero.Location.Y - iTopTile) * iTile;
			if (iHeroX >= iMapLeft && iHeroY >= iMapTop && iHeroX < iMapLeft + iMapWidth && iHeroY < iMapTop + iMapHeight)
			{
				// The marker grows by up to half a tile and shifts by half its growth to stay
				// centered. At size 16 with fGlow 1, iGrow is 8, so it is drawn 24×24 and moved 4
				// pixels up and left.
				int iGrow = (int)(fGlow * iTile * 0.5f);
				mapTiles.xLoc = 128;
				mapTiles.yLoc = 0;
				tr.DrawSpriteToScreenCoordinates(mapTiles, iHeroX - iGrow / 2, iHeroY - iGrow / 2, iTile + iGrow, iTile + iGrow, false, new Color(fGlow, fGlow, fGlow));
			}

			// Known places, numbered on the map and listed at the side
			tr.DrawParchmentBox((int)tr.fWindowXSize - kListWidth, 32, (kListWidth - 20) / 32, (int)(tr.fWindowYSize / 32) - 2);
			List<GazetteerLocationEntry> places = dmGazetteer.GetKnownLocationsOnOverworldMap(iLeftTile, iTopTile, iTilesAcross, iTilesDown, hero.Location);
			Vector2 vListPos = new Vector2(tr.fWindowXSize - kListWidth + 16, 48);
			tr.SetActiveFont(tr.fontNyala18);
			for (int i = 0; i < places.Count; i++)
			{
				GazetteerLocationEntry place = places[i];
				// This 1-based number serves as the map label, the list prefix and the frame's
				// var1, and it is the value compared with strHoveredLocation.
				string strIndex = (i + 1).ToString();
				bool bHovered = strHoveredLocation == strIndex;
				Color c = bHovered ? tr.GetLegendaryTextColor(Color.White) : Color.White;

				// The number sits 8 pixels above the top of its tile.
				Vector2 vOnMap = new Vector2(iMapLeft + (place.location.X - iLeftTile) * iTile, iMapTop + (place.location.Y - iTopTile) * iTile - 8);
				tr.DrawString(strIndex, vOnMap, c);
				if (bHovered)
				{
					tr.DrawHollowDebugLineBox((int)vOnMap.X - 4, (int)vOnMap.Y + 4, iTile + 8, iTile + 8, c);
				}

				string strName = strIndex + "  " + place.strLocationName + (place.status == LocationStatus.rumored ? " (rumored)" : "");
				int iLines = tr.DrawWordWrappedString(strName, vListPos, (int)tr.fWindowXSize - 20);
				// Each wrapped line gives 20 pixels of height, with a minimum of one line.
				int iHeight = 20 * Math.Max(1, iLines);
				ui_mouseFrame placeFrame = frames.AddFrame((int)vListPos.X, (int)vListPos.Y, kListWidth - 32, iHeight, kFrameStack + 1, "overworldmap_place_" + strIndex);
				placeFrame.var1 = strIndex;
				placeFrame.funcOnMouseOverStart = dmUICallbacks.OverworldMap_OnMapLocationMouseOverStart;
				placeFrame.funcOnMouseOverEnd = dmUICallbacks.OverworldMap_OnMapLocationMouseOverEnd;
				placeFrame.RemoveIfFalse = dmUICallbacks.OverworldMap_GameInMapMode;
				vListPos.Y += iHeight + 4;
				// Once a row starts past 64 pixels above the window bottom, the rest of the places
				// get no map number or list entry.
				if (vListPos.Y > tr.fWindowYSize - 64)
				{
					break;
				}
			}

			// Buttons under the map
			tr.SetActiveFont(tr.fontNyala24);
			int iButtonWidth = 160;
			int iButtonY = (int)tr.fWindowYSize - 64;
			for (int b = 0; b < kButtonIDs.Length; b++)
			{
				// Buttons are spaced 176 pixels apart, starting from the map's left edge.
				int iButtonX = iMapLeft + b * (iButtonWidth + 16);
				bool bHovered = strHoveredButton == kButtonIDs[b];
				tr.DrawLightBox(iButtonX, iButtonY, iButtonWidth / 32, 1);
				tr.DrawStringCentered(kButtonLabels[b], new Vector2(iButtonX + iButtonWidth / 2 - 16, iButtonY + 16), bHovered ? tr.GetLegendaryTextColor(Color.White) : Color.White);

				// The clickable width is 32 pixels less than the drawn 160.
				ui_mouseFrame buttonFrame = frames.AddFrame(iButtonX, iButtonY, iButtonWidth - 32, 32, kFrameStack + 1, "overworldmap_button_" + kButtonIDs[b]);
				buttonFrame.var1 = kButtonIDs[b];
				buttonFrame.funcOnClick = dmUICallbacks.OverworldMap_ClickOptionButton;
				buttonFrame.funcOnMouseOverStart = dmUICallbacks.OverworldMap_OnButtonMouseOverStart;
				buttonFrame.funcOnMouseOverEnd = dmUICallbacks.OverworldMap_OnButtonMouseOverEnd;
				buttonFrame.RemoveIfFalse = dmUICallbacks.OverworldMap_GameInMapMode;
			}

			tr.SetActiveFont(tr.fontNyala18);
			tr.EndSpriteBatch();

			// Drawn after the sprite batch has ended.
			if (hero.bDebugMode)
			{
				theGame.DrawDebugGameData();
			}
		}
	}
}
