/*
 * Draws the on-screen pointer, the HUD and the quest screens for the 2D renderer. It covers the
 * mouse cursor and gamepad pointer, the area title strip with its difficulty label, the scrolling
 * message log, the vitals and equipment views, the quest log and the quest accept and turn-in
 * dialogs. Most public draw methods begin and end their own spriteBatch batch. DrawBorderedBox,
 * DrawHollowDebugLineBox, DrawStat, DrawCharacterInfoBlock, DrawPaperDoll and DrawQuestDialogBox
 * draw into a batch the caller already has open. DrawActorSubmerged and DrawVitalsCrayon end the
 * caller's batch and leave a new one open. Shared fields such as bForceDropShadows,
 * bLockStringColor, currentLineDrawColor, activeFont, textureRect and currentSpriteBatchFX carry
 * state between calls.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        #region STUFF TO SHOW THE MOUSE
        // Draw the mouse. Should call this at the end of your rendering routine.
		public void DrawMouse()
		{
			// Called last
			// start
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
			// When the cursor is hidden nothing is drawn, but the batch is still begun above and
			// ended below, so the Begin/End pair stays balanced.
			if (!theGame.theInput.IsMouseHidden())
			{
				dmInput theInput = theGame.theInput;

                // Debug the UIMouse when debugging UI Frames
                if (theGame.bDebugUIFrames)
                {
                    // The UI frame debug overlay is drawn in this immediate-mode batch before the
                    // cursor, so the cursor lands on top of it.
                    theGame.theUIFrames.DrawDebug();
                }

				// Get mouse position
				int ixLoc = (int)(theInput.vMousePosition.X);
				int iyLoc = (int)(theInput.vMousePosition.Y);
				// The plain mouse sprite is the default; a held hotbar item swaps in its colored
				// hotbar sprite, so the cursor shows what is being carried.
				dmSprite useSprite = theInput.mouseSprite;
				if (theInput.mouseHeldHotbarable != null)
				{
					useSprite = theInput.mouseHeldHotbarable.GetHotbarSprite(EHotbarableSpriteCondition.Color);
				}

                // Cancel out the use of specific powers if we don't have that data exposed anymore (from summon killing, etc).
                if (!theGame.CheckExistsGenerationData(theInput.mouseHeldArchetypeOrID))
                {
                    // Clearing the flag before the branch below lets a power whose generation data
                    // has gone fall back to the normal cursor in this same frame.
                    theInput.bMouseHoldingSpecialPower = false;
                }

				// New special power code
                if (theInput.bMouseHoldingSpecialPower)
                {
					// With no held id the flag is dropped and no cursor is drawn this frame; the
					// normal cursor returns on the next call.
					if (theInput.mouseHeldArchetypeOrID == null)
					{
						theInput.bMouseHoldingSpecialPower = false;
					}
					else
					{
						dmSpecialPower itemWeAreHolding = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(theInput.mouseHeldArchetypeOrID);
						// The power icon is a 48x48 square centred on the pointer; a pointer at
						// (100, 200) gives a rectangle from (76, 176) to (124, 224).
						Rectangle destrect = new Rectangle(ixLoc - 24, iyLoc - 24, 48, 48);
						DrawPowerIconToScreen(destrect, itemWeAreHolding, true, false);
					}
				}
				else
				{
					// "Normal" mouse
					if (!theInput.InDragItemMode())
					{
						// The normal cursor is 32x32 with its top-left corner at the pointer, so
						// the hotspot is the sprite's top-left.
						DrawSpriteToScreenCoordinates(useSprite, ixLoc, iyLoc, 32, 32, false);
					}
					else
					{
						// In drag mode the sprite is drawn at native size and shifted up and left
						// by 32, which centres a 64x64 item sprite on the pointer.
						DrawSpriteToScreenCoordinates(useSprite, ixLoc - 32, iyLoc - 32, useSprite.Width, useSprite.Height, false);
					}
				}

                if (theGame.bDebugUIFrames)
                {
                    // Drop shadows are switched off for the debug text and stay off after this
                    // method returns.
                    bForceDropShadows = false;
                    // DEBUG
                    DrawString(theInput.GetMouseDebugString(), new Vector2(ixLoc, iyLoc + 32), Color.White);
                }
			}
			
			spriteBatch.End();
		}

		// Draw the gamepadIcon. Should call this at the end of your rendering routine.
		public void DrawGamepadIcon()
		{
			// Called last
			// start
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
			// The batch is begun and ended whether or not the icon is hidden, as with the mouse
			// cursor.
			if (!theGame.theInput.bHideGamepadIcon)
			{
				dmInput theInput = theGame.theInput;

				// The gamepad position goes to DrawSpriteToGameCoordinates, so it is in game-world
				// coordinates rather than the screen pixels the mouse path uses.
				float gmLoc = theInput.vGamepadMoveLoc.X;
				float gyLoc = theInput.vGamepadMoveLoc.Y;
				// No held-item override happens here, so the gamepad pointer always uses the plain
				// mouse sprite.
				dmSprite useSprite = theInput.mouseSprite;

				if (!theInput.InDragItemMode())
				{
					DrawSpriteToGameCoordinates(useSprite, gmLoc, gyLoc, 32, 32, false, Color.White, 16, 16);
				}
				else
				{
					DrawSpriteToGameCoordinates(useSprite, gmLoc, gyLoc, useSprite.Width, useSprite.Height, false, Color.White, 16, 16);
				}

                if (theGame.bDebugUIFrames)
                {
                    bForceDropShadows = false;
                    // DEBUG
                    DrawString(theInput.GetMouseDebugString(), new Vector2(gmLoc, gyLoc + 32f), Color.White);
                }
			}
			
			spriteBatch.End();
		}

		public void BeginSpriteBatch()
		{
			// The default Begin binds no effect, so the recorded effect is cleared to stay in step
			// with the batch.
			currentSpriteBatchFX = null;

			spriteBatch.Begin();

		}

        public void BeginSpriteBatchForPsychomanserGlow(Effect useThisEffect = null)
        {
            currentSpriteBatchFX = null;

            // Back-to-front additive batch with no effect bound, so currentSpriteBatchFX is reset
            // to null.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);

        }

		public void EndSpriteBatch()
		{
			// Ending the batch also clears the recorded effect, so no stale effect is reported
			// between batches.
			currentSpriteBatchFX = null;
			spriteBatch.End();
		}

		public void BeginSpriteBatchEdge(Effect fx)
		{

            // The effect is recorded before Begin, so anything that reads currentSpriteBatchFX
            // sees the effect this batch really uses.
            currentSpriteBatchFX = fx;

			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, fx);

		}

		public void BeginSpriteBatchPainfullyExplicit(SpriteSortMode ssm, BlendState bs, SamplerState ss, Effect fx)
		{
			currentSpriteBatchFX = fx;

			// Depth-stencil and rasterizer states are passed as null, so only sort mode, blend,
			// sampler and effect are chosen by the caller.
			spriteBatch.Begin(ssm, bs, ss, null, null, fx);
		}
        #endregion

		/// <summary>
		/// Copies the given region of a texture into a new render target of the same size.
		/// </summary>
		public Texture2D CropTexture(Texture2D originalTexture, Rectangle cropRect)
		{
			// The crop is drawn at the origin of a target that is exactly the crop's size;
			// cropping (64, 32, 16, 16) yields a 16x16 texture holding that region.
			Rectangle destRect = new Rectangle(0, 0, cropRect.Width, cropRect.Height);
			GraphicsDevice device = originalTexture.GraphicsDevice;
			// Each call allocates a new render target and sprite batch, and the returned render
			// target belongs to the caller.
			RenderTarget2D croppedTarget = new RenderTarget2D(originalTexture.GraphicsDevice, cropRect.Width, cropRect.Height);
			SpriteBatch cropBatch = new SpriteBatch(originalTexture.GraphicsDevice);

			device.SetRenderTarget(croppedTarget);
			// Clearing to transparent black keeps any source pixels that are transparent in the
			// region transparent in the result.
			device.Clear(new Color(0, 0, 0, 0));

			cropBatch.Begin();
			cropBatch.Draw(originalTexture, destRect, cropRect, Color.White);
			cropBatch.End();

			// Passing null returns drawing to the back buffer, not to whatever target was bound
			// before this call.
			device.SetRenderTarget(null);
			return croppedTarget;
		}

        /**********************************************
         * Begin UI
         **********************************************/

		/// <summary>
		/// Draws the title strip at the top of the screen with the area name and its difficulty rating.
		/// </summary>
		public void DrawLocationStrip()
		{
			spriteBatch.Begin();

			string strAreaName = theGame.theCurrentLevel.GetAreaStringForTitleBar();
			wgWorldData currentLevel = theGame.theCurrentLevel;
			string strDifficulty = "";

			if (currentLevel != null && !(currentLevel is dmTown) && !(currentLevel is dmAcademy))
			{
				int iAreaThreat = currentLevel.DetermineThreatFromLocation(theGame.dungeonMans.Location);
				// The delta compares the area's threat with the hero's level; positive means the
				// area is above the hero.
				int iThreatDelta = iAreaThreat - theGame.dungeonMans.iLevel;

				// A positive hide_area_difficulty modifier replaces every computed label with one
				// fixed label.
				if (dmPay2Lose.GetModifier(EPay2LoseModifiers.hide_area_difficulty) > 0)
				{
					strDifficulty = "^7No Problem!^7";
				}
				else
				{
					// The infinite dungeon rates by floor data instead of the threat delta, and
					// the high-threat override further down is skipped for it.
					if (dmFiniteDungeon.bInfiniteDungeonMode)
					{
						int iFloorThreat;
						int iUnleashedRank;
						dmFiniteDungeon.GetThreatAndUnleashedRankForCurrentFloor(out iFloorThreat, out iUnleashedRank);
						// A positive unleashed rank takes priority; otherwise the floor threat
						// number is shown.
						if (iUnleashedRank > 0)
						{
							strDifficulty = "^lGlorious " + iUnleashedRank.ToString() + "^7";
						}
						else
						{
							strDifficulty = "^oUnknowable " + iFloorThreat.ToString() + "^7";
						}
					}
					else if (iThreatDelta < -2)
					{
						// The ladder maps the delta: -3 or less Trivial, -2 Mundane, -1 and 0
						// Adventurous, 1 and 2 Dangerous, exactly 3 Heroic, 4 or more Legendary.
						// Threat 7 against level 5 gives delta 2 and reads Dangerous.
						strDifficulty = "^8Trivial^7";
					}
					else if (iThreatDelta < -1)
					{
						strDifficulty = "^2Mundane^7";
					}
					else if (iThreatDelta < 1)
					{
						strDifficulty = "Adventurous";
					}
					else if (iThreatDelta < 3)
					{
						strDifficulty = "^3Dangerous^7";
					}
					else if (iThreatDelta == 3)
					{
						strDifficulty = "^1Heroic^7";
					}
					else
					{
						strDifficulty = "^9Legendary^7";
					}

					// High threat areas never read as easy
					if (!dmFiniteDungeon.bInfiniteDungeonMode && iAreaThreat >= 13)
					{
						// At threat 13 or more the ladder is overridden: delta 0 or less reads
						// Dangerous, 1 Heroic, 2 or more Legendary. Threat 14 against level 20
						// gives delta -6, which reads Dangerous instead of Trivial.
						if (iThreatDelta <= 0)
						{
							strDifficulty = "^3Dangerous^7";
						}
						else if (iThreatDelta <= 1)
						{
							strDifficulty = "^1Heroic^7";
						}
						else
						{
							strDifficulty = "^9Legendary^7";
						}
					}
				}

				// The separator is added only in this branch, so towns, the academy and a null
				// level show the bare area name.
				strDifficulty = " | " + strDifficulty;
			}

			if (strAreaName == "overworld")
			{
				// The "overworld" area string is replaced by the active world's name before the
				// label is appended.
				strAreaName = theGame.strActiveWorldName;
			}
			strAreaName += strDifficulty;

			float fTextWidth = fontCourier.MeasureString(strAreaName).X;
			int iCenterX = (int)fWindowXSize / 2;

			// Width of the parchment in 32 pixel tiles, always even, with some padding
			int iTiles = (int)(fTextWidth / 32f);
			// The width is counted in 32 px tiles, rounded up to even, plus 4 for padding. 150 px
			// of text gives 4, stays 4, then 8 tiles (256 px). 170 px gives 5, then 6, then 10.
			if (iTiles % 2 == 1)
			{
				iTiles++;
			}
			iTiles += 4;

			// Because the tile count is even, the box starts half its width left of centre. Its
			// top at y -40 hangs off-screen, leaving only the lower part of the 2-row box visible.
			DrawParchmentBox(iCenterX - 32 * (iTiles / 2), -40, iTiles, 2);
			DrawStringCentered(strAreaName, new Vector2(iCenterX, -4f), Color.White, -1);

			// The clickable rectangle matches the parchment (tiles x 32 wide, 64 tall from y -40),
			// so clicks hit exactly what was drawn.
			theGame.theUIFrames.topMapButtonRect = new Rectangle(iCenterX - 32 * (iTiles / 2), -40, iTiles * 32, 64);

			spriteBatch.End();
		}

		/// <summary>
		/// Draws the message log, newest message at the bottom, older ones fading out above it.
		/// </summary>
		public bool DrawTextWindow(GameTime gameTime, logMessageInfo[] arrayOfMessages, int startingMessage = 0)
		{
			// The caller's font is saved here and put back at the end, since the log switches to a
			// chat font.
			EvlatroSpriteFont previousFont = activeFont;
			if (theGame.option_chatFontSizeLarge)
			{
				SetActiveFont(fontNyala24);
			}
			else
			{
				SetActiveFont(fontNyala18);
			}

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			Vector2 textLoc = new Vector2();
			textLoc.X = 64f;

			int iShownMessages = arrayOfMessages.Length;
			if (iShownMessages > kMaxStoredGlyphs)
			{
				// No more than kMaxStoredGlyphs messages count toward the starting height.
				iShownMessages = kMaxStoredGlyphs;
			}

			// The newest line starts at 95% of the window height plus 16 per message, clamped to
			// 48 px above the bottom. With a 720 px window and 10 messages, 844 clamps to 672, and
			// the bottom hotbar lowers it to 624.
			textLoc.Y = (int)(fWindowYSize * 0.95f) + iShownMessages * 16;
			if (textLoc.Y > (int)(fWindowYSize - 48f))
			{
				textLoc.Y = (int)(fWindowYSize - 48f);
			}
			if (dmUtilities.theGame.option_showBottomHotbar)
			{
				textLoc.Y -= 48f;
			}

			bool bOldMessage = false;
			bForceDropShadows = false;
			bLockStringColor = false;
			currentLineDrawColor = Color.White;

			// The fade factor starts at 0.4 when a dimmed window was requested and at 1 otherwise.
			// It scales the colour of older messages below.
			float fFade = bFadeTextWindow ? 0.4f : 1f;

			int iLineHeight = 16;
			if (activeFont == fontNyala24)
			{
				iLineHeight = 24;
			}

			// Scrolled back: tell the player there is more below
			if (startingMessage != 0)
			{
				// While scrolled back, the red marker sits one line below the lowest drawn
				// message.
				Vector2 moreLoc = textLoc;
				moreLoc.Y += iLineHeight;
				DrawString("vvv MORE vvv", moreLoc, Color.Red);
			}

			// Higher indexes are drawn higher up, with index 0 at the bottom. The loop stops at
			// the array end, at the first null entry, or once the line rises to 69% of the window
			// height.
			for (int i = startingMessage; i < arrayOfMessages.Length && arrayOfMessages[i] != null && textLoc.Y > (int)(fWindowYSize * 0.69f); i++)
			{
				// Verbose messages are skipped entirely unless the chat density option is on.
				if (arrayOfMessages[i].bVerbose && !theGame.option_chatLogDensity)
				{
					continue;
				}

				// A message is old when it predates both the current round and the last input.
				// Nothing is treated as old while scrolled back, so that view keeps full colour.
				bOldMessage = arrayOfMessages[i].msgTime < theGame.gameLogCurrentRoundStartTime && arrayOfMessages[i].msgTime < theGame.lastInputReceivedTime && startingMessage == 0;
				if (bOldMessage)
				{
					bLockStringColor = true;
					// The colour is locked so DrawString keeps it. The first old line turns slate
					// gray while fFade still holds its starting value; later lines keep the dimmed
					// colour set at the end of the previous pass.
					if (fFade == 1f || (bFadeTextWindow && fFade == 0.4f))
					{
						currentLineDrawColor = Color.SlateGray;
					}
				}

				// Measure first so that wrapped lines grow upwards
				string strLine = ">" + arrayOfMessages[i].strMessage;
				// The first pass only measures, and its result is used as the number of extra
				// wrapped lines. Raising the start by that many lines makes a 3-line message grow
				// upward, moving 32 px with 16 px lines.
				int iExtraLines = DrawWordWrappedString(strLine, textLoc, (int)(fWindowXSize * 0.75), true);
				if (iExtraLines != 0)
				{
					textLoc.Y -= iLineHeight * iExtraLines;
				}
				DrawWordWrappedString(strLine, textLoc, (int)(fWindowXSize * 0.75), false);

				// Each message moves the next one up by one line height.
				textLoc.Y -= iLineHeight;

				if (currentLineDrawColor == Color.White && bOldMessage)
				{
					currentLineDrawColor = Color.SlateGray;
				}
				else if (bOldMessage)
				{
					// The colour is reset to slate gray before scaling, so the factors do not
					// compound. Each further old line uses 0.07 less: 0.93, 0.86 and so on, down
					// to 0.02. Scaling all four channels fades it toward transparent under
					// premultiplied alpha blending.
					currentLineDrawColor = Color.SlateGray;
					fFade -= 0.07f;
					if (fFade < 0.02f)
					{
						fFade = 0.02f;
					}
					currentLineDrawColor.R = (byte)(currentLineDrawColor.R * fFade);
					currentLineDrawColor.G = (byte)(currentLineDrawColor.G * fFade);
					currentLineDrawColor.B = (byte)(currentLineDrawColor.B * fFade);
					currentLineDrawColor.A = (byte)(currentLineDrawColor.A * fFade);
				}
			}

			// The lock and colour are reset so later DrawString calls are not stuck in the log's
			// gray.
			bLockStringColor = false;
			currentLineDrawColor = Color.White;

			// The vitals are drawn inside this batch, anchored 264 px in from the right edge at
			// the bottom of the window.
			DrawCreatureVitals(theGame.dungeonMans, (int)fWindowXSize - 264, (int)fWindowYSize);

			// The dimming request is cleared, so it applies to one call only.
			bFadeTextWindow = false;
			activeFont = previousFont;

			try
			{
				// Any exception from End is discarded, and the method returns true either way.
				spriteBatch.End();
			}
			catch (Exception)
			{
			}

			return true;
		}

		private void DrawEquipmentManagerLine(string strPosition, string strItem, float yLoc, Color drawColor)
		{
			Vector2 lineLoc = new Vector2();
			// The slot label sits at x 45 and the item name at x 192 on the same row.
			lineLoc.X = 45f;
			lineLoc.Y = yLoc;
			DrawString(strPosition + ":", lineLoc, drawColor);

			lineLoc.X = 192f;
			DrawString(strItem, lineLoc, drawColor);
		}

		/// <summary>
		/// Draws a stat name and its current value; red when below the base value, cyan when above.
		/// </summary>
		public void DrawStat(int xLoc, int yLoc, int iSpace, CharacterStat cstat)
		{
			string strStatName = dmUtilities.GetStatName(cstat) + ":";
			int iCurrentValue = theGame.dungeonMans.currentStats[(int)cstat];
			int iBaseValue = theGame.dungeonMans.GetBaseStat(cstat);

			Color valueColor = Color.White;
			// A stat below its base value shows red and one above shows cyan; current 12 against
			// base 10 is cyan.
			if (iCurrentValue < iBaseValue)
			{
				valueColor = Color.Red;
			}
			else if (iCurrentValue > iBaseValue)
			{
				valueColor = EvlatroColor.Cyan;
			}

			Vector2 statLoc = new Vector2(xLoc, yLoc);
			DrawString(strStatName, statLoc, Color.White);
			statLoc.X += iSpace;
			DrawString(iCurrentValue.ToString(), statLoc, valueColor);
		}

		public void DrawEquipmentManager()
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// The inventory panel is anchored 838 px in from the right edge and 32 px down.
			cymero_ui_DrawInventory((int)fWindowXSize - 838, 32);

			spriteBatch.End();
		}

		/// <summary>
		/// Restarts the batch and draws the swamp ripple over an actor standing in water.
		/// </summary>
		public void DrawActorSubmerged(dmActor actor, Color color, Vector2 vPosition)
		{
			// The caller's batch is ended and a back-to-front batch is left open, so the caller
			// must end it afterward.
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

			// The 64x32 ripple is placed from the actor's own world position, 0.6 units below it.
			DrawSpriteToGameCoordinates(sprite_swampRipple, actor.GetWorldPosition().X, actor.GetWorldPosition().Y + 0.6f, 64, 32, false, Color.White, 0, 0);
		}

		private void DrawVitalsCrayon(Vector2 pixelLoc, Vector3 drawColor, float percent, string strText)
		{
			// The caller's batch is ended, so this must run inside an open batch. It returns with
			// a default batch open and drop shadows forced on.
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, vitalsShader);

			// Bar colour and fill fraction go to the shader before the 256x34 vitals texture is
			// drawn, and the Deferred batch applies them when it ends.
			vitalsShader.Parameters["barColor"].SetValue(new Vector4(drawColor, 1.0f));
			vitalsShader.Parameters["percentRemaining"].SetValue(percent);
			vitalsShader.CurrentTechnique.Passes[0].Apply();

			Rectangle drawHere = new Rectangle((int)pixelLoc.X, (int)pixelLoc.Y, 256, 34);

			spriteBatch.Draw(this.gameUI_vitals.Texture, drawHere, Color.White);

			spriteBatch.End();

			// A fresh default batch without the shader is used for the label text, offset 9 px
			// right and 13 px down from the bar.
			spriteBatch.Begin();
			// Draw the text above.
			this.bForceDropShadows = true;
			pixelLoc.X += 9;
			pixelLoc.Y += 13;
			DrawString(strText, pixelLoc, Color.White);
		}

		/// <summary>
		/// Draws the vital bars of the target.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="xCorner"></param>
		/// <param name="yCorner"></param>
		public void DrawCreatureVitals(dmCreature target, int xCorner, int yCorner)
		{
			// All work is done by cymero_ui_DrawCreatureVitals, with the corner packed into a
			// vector.
			cymero_ui_DrawCreatureVitals(target, new Vector2(xCorner, yCorner));
		}
		/// <summary>
		/// Frames a character info block on the in-game screen.
		/// </summary>
		/// <param name="xCorner">X corner.</param>
		/// <param name="yCorner">Y corner.</param>
		public void DrawCharacterInfoBlock(int xCorner, int yCorner)
		{
			// The portrait is 64x64, and text starts 70 px to its right and 10 px down, with three
			// lines spaced 18 px apart.
			DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, xCorner, yCorner, 64, 64, true);

			Vector2 charInfoLoc;
			charInfoLoc.X = xCorner + 70;
			charInfoLoc.Y = yCorner + 10;

			DrawString(theGame.strPlayerName, charInfoLoc, Color.White);
			charInfoLoc.Y += 18;
			DrawString("Level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName, charInfoLoc, Color.White);
			charInfoLoc.Y += 18;
			DrawString("Health " + theGame.dungeonMans.health.ToString() + " / " + theGame.dungeonMans.maxHealth.ToString(), charInfoLoc, Color.White);
		}

		public void DrawPaperDoll(int xCorner, int yCorner)
		{
			// The grid sprite is drawn at native size, then up to 13 slots are overlaid.
			dmSprite equipmentGridSprite = GetSpriteByName("equipment_grid");
			DrawSpriteToScreenCoordinates(equipmentGridSprite, xCorner, yCorner, equipmentGridSprite.Width, equipmentGridSprite.Height, false, Microsoft.Xna.Framework.Color.White);

			// equippedItems and dollPositions are indexed in parallel, so each needs at least 13
			// entries.
			for (int i = 0; i < 13; i++)
			{
				if (theGame.dungeonMans.equippedItems[i] != null)
				{
					DrawSpriteToScreenCoordinates(theGame.dungeonMans.equippedItems[i].sprite, xCorner + (int)dollPositions[i].vOffset.X, yCorner + (int)dollPositions[i].vOffset.Y, 64, 64, false);
				}
			}

			// The targeting marker is drawn over the currently selected doll slot.
			if (currentDollPosition != null)
			{
				DrawTargetingSpriteAtScreenLoc((int)(currentDollPosition.vOffset.X) + xCorner, (int)(currentDollPosition.vOffset.Y) + yCorner);
			}
		}

		public void DrawOldEquipmentManager(dmGame theGame)
		{
			spriteBatch.Begin();

			// The top offset is 10% of the window height.
			int yOffset = (int)(fWindowYSize * 0.10f);

			DrawBorderedBox(30, yOffset, 0.96f, 0.85f);

			DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, yOffset + 5, 40, 64, 64, true);

			Vector2 EquipmentSelectLoc;
			EquipmentSelectLoc.X = 110;
			EquipmentSelectLoc.Y = yOffset + 10;

			DrawString(theGame.strPlayerName, EquipmentSelectLoc, Color.White);
			EquipmentSelectLoc.Y += 18;
			DrawString("Level " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName, EquipmentSelectLoc, Color.White);
			EquipmentSelectLoc.Y += 18;
			DrawString("Health " + theGame.dungeonMans.health.ToString() + " / " + theGame.dungeonMans.maxHealth.ToString(), EquipmentSelectLoc, Color.White);

			// The divider lines span from x 34 to 25 px past 96% of the window width.
			DrawLine(34, (int)EquipmentSelectLoc.Y + 30, (int)(25 + (fWindowXSize * 0.96f)), (int)EquipmentSelectLoc.Y + 30, 2, Color.White);
			EquipmentSelectLoc.Y += 34;

			// Draw each equipped item
			EquipmentSelectLoc.X = 45;
			DrawString("Equipment Manager", EquipmentSelectLoc, Color.White);
			DrawLine(34, (int)EquipmentSelectLoc.Y + 20, (int)(25 + (fWindowXSize * 0.96f)), (int)EquipmentSelectLoc.Y + 20, 2, Color.White);

			EquipmentSelectLoc.Y += 24;

			string namestring;

			dmHero theHero = theGame.dungeonMans;

			// Column 0's index picks which of the four slot rows is highlighted: 0 right hand, 1
			// left hand, 2 helm, 3 chest. The highlighted row is white and bracketed, and the
			// others are gray.
			const short kEquipMenuColumn0 = 0;
			Color drawColor = Color.White;
			if (theHero.equippedItems[(int)ESlot.ES_RightHand] != null)
			{
				namestring = theHero.equippedItems[(int)ESlot.ES_RightHand].Name;
			}
			else
				namestring = "";

			if (theGame.iColumnIndex[kEquipMenuColumn0] == 0)
			{
				drawColor = Color.White;
				namestring = "[" + namestring + "]";
			}
			else
			{
				drawColor = Color.Gray;
			}
			DrawEquipmentManagerLine("Right Hand", namestring, EquipmentSelectLoc.Y, drawColor);
			EquipmentSelectLoc.Y += 18;

			if (theHero.equippedItems[(int)ESlot.ES_LeftHand] != null)
			{
				namestring = theHero.equippedItems[(int)ESlot.ES_LeftHand].Name;
			}
			else
			{
				// An empty left hand shows the right-hand weapon's name when that weapon needs
				// more than one hand, so both hand rows name it.
				if (theHero.equippedItems[(int)ESlot.ES_RightHand] != null && theHero.equippedItems[(int)ESlot.ES_RightHand] is dmWeapon && ((dmWeapon)theHero.equippedItems[(int)ESlot.ES_RightHand]).requiredEquipHands > 1)
				{
					namestring = theHero.equippedItems[(int)ESlot.ES_RightHand].Name;
				}
				else
					namestring = "";
			}

			if (theGame.iColumnIndex[kEquipMenuColumn0] == 1)
			{
				drawColor = Color.White;
				namestring = "[" + namestring + "]";
			}
			else
			{
				drawColor = Color.Gray;
			}
			DrawEquipmentManagerLine("Left Hand", namestring, EquipmentSelectLoc.Y, drawColor);
			EquipmentSelectLoc.Y += 18;

			if (theHero.equippedItems[(int)ESlot.ES_Head] != null)
			{
				namestring = theHero.equippedItems[(int)ESlot.ES_Head].Name;
			}
			else
				namestring = "";
			if (theGame.iColumnIndex[kEquipMenuColumn0] == 2)
			{
				drawColor = Color.White;
				namestring = "[" + namestring + "]";
			}
			else
			{
				drawColor = Color.Gray;
			}
			DrawEquipmentManagerLine("Helm", namestring, EquipmentSelectLoc.Y, drawColor);
			EquipmentSelectLoc.Y += 18;

			if (theHero.equippedItems[(int)ESlot.ES_Chest] != null)
			{
				namestring = theHero.equippedItems[(int)ESlot.ES_Chest].Name;
			}
			else
				namestring = "";
			if (theGame.iColumnIndex[kEquipMenuColumn0] == 3)
			{
				drawColor = Color.White;
				namestring = "[" + namestring + "]";
			}
			else
			{
				drawColor = Color.Gray;
			}
			DrawEquipmentManagerLine("Chest", namestring, EquipmentSelectLoc.Y, drawColor);
			EquipmentSelectLoc.Y += 18;

			// Draw each inventory item
			EquipmentSelectLoc.X = (int)(fWindowXSize / 2);
			// The inventory column starts at half the window width and y 134, and only unequipped
			// items are listed.
			EquipmentSelectLoc.Y = 136 - 2;
			for (int i = 0; i < theGame.displayInventoryList.Count; i++)
			{
				if (theGame.displayInventoryList[i].myItem.bEquipped == false)
				{
					Color drawHere = Color.Gray;
					string drawThis = theGame.displayInventoryList[i].myItem.GetName();
					// The highlight compares against the index in displayInventoryList, equipped
					// items included, not against the row number drawn.
					if ((theGame.iColumnIndex[1] == i) && (theGame.iCurrentEquipmentMenuColumn == 1))
					{
						drawHere = Color.White;
						drawThis = "[" + drawThis + "]";
					}
					DrawString(drawThis, EquipmentSelectLoc, drawHere);
					EquipmentSelectLoc.Y += 18;
				}
			}

			spriteBatch.End();
		}

        /// <summary>
        /// Draws the entire Quest Log.
        /// </summary>
        /// 
		public void DrawQuestLog()
		{
			spriteBatch.Begin();

			// The quests tab is selected before the top bar is drawn, so the bar highlights it.
			selectedTab = GameMenuTabInfo.GMTI_Quests;
			DrawGameMenuTopBar();

			Rectangle questListBorder;
			// The list panel spans 5% to 55% of the window width and the detail panel 55% to 95%,
			// both from 10% to 75% of the height.
			questListBorder.X = (int)(fWindowXSize * 0.05f);
			questListBorder.Y = (int)(fWindowYSize * 0.1f);
			questListBorder.Width = (int)(fWindowXSize * 0.5f);
			questListBorder.Height = (int)(fWindowYSize * 0.65f);

			Rectangle questTextBorder;
			questTextBorder.X = (int)(fWindowXSize * 0.55f);
			questTextBorder.Y = (int)(fWindowYSize * 0.1f);
			questTextBorder.Width = (int)(fWindowXSize * 0.4f);
			questTextBorder.Height = (int)(fWindowYSize * 0.65f);

			// Draw the boxes
			DrawBorderedBox(questTextBorder.X, questTextBorder.Y, 0.4f, 0.65f);
			DrawBorderedBox(questListBorder.X, questListBorder.Y, 0.5f, 0.65f);

			// We need to clamp iSelectedQuestInQuestLog
			if (theGame.iSelectedQuestInQuestLog >= dmGazetteer.heroCurrentQuestList.Count)
			{
				// Selection wraps around: with 3 quests, index 3 becomes 0 and index -1 becomes 2.
				theGame.iSelectedQuestInQuestLog = 0;
			}
			if (theGame.iSelectedQuestInQuestLog < 0)
			{
				theGame.iSelectedQuestInQuestLog = dmGazetteer.heroCurrentQuestList.Count - 1;
			}

			// Draw titles of each quest
			Vector2 QuestLocation = new Vector2(questListBorder.X + 64, questListBorder.Y + 32);
			foreach (dmQuest quest in dmGazetteer.heroCurrentQuestList)
			{
				// The selected entry is found by reference and drawn bracketed with the ^5 prefix.
				if (dmGazetteer.heroCurrentQuestList[theGame.iSelectedQuestInQuestLog] == quest)
				{
					DrawString("^5[" + quest.questName + "]", QuestLocation, Color.White);
				}
				else
				{
					DrawString(quest.questName, QuestLocation, Color.White);
				}
				if(quest.bReadyToTurnIn)
				{
					// Quests ready to turn in get a 32x32 marker 48 px to the left of their name,
					// and rows are 22 px apart.
					DrawSpriteToScreenCoordinates(GetSpriteByName("quest_ready"), (int)(QuestLocation.X - 48), (int)(QuestLocation.Y), 32, 32, false);
				}
				QuestLocation.Y += 22;
			}

			// Draw info on the highlighted quest
			if (dmGazetteer.heroCurrentQuestList.Count > 0)
			{
				// The count check keeps this index valid, since the clamp above can leave -1 when
				// the list is empty.
				dmQuest dispQ = dmGazetteer.heroCurrentQuestList[theGame.iSelectedQuestInQuestLog];

				Vector2 txtLoc = DrawQuestDialogBox(dispQ);

				currentLineDrawColor = Color.White;
				DrawWordWrappedString(dispQ.questPetition, txtLoc, (int)(txtLoc.X + (fWindowXSize * 0.37f)), false);

				if (dispQ.qtType == QuestType.QT_KILL_MONSTERS)
				{
					string readyTag = "";
					if (dispQ.bReadyToTurnIn)
					{
						readyTag = " Complete!";
					}
					// Progress is printed at 65% of the height, below the reward line that
					// DrawQuestDialogBox places at 60%.
					txtLoc.Y = fWindowYSize * 0.65f;
					DrawString(dispQ.targetMonster + "s killed: " + dispQ.iKillsMade + "/" + dispQ.iGoalQuantity + readyTag, txtLoc, EvlatroColor.Yellow);
				}
				else if (dispQ.qtType == QuestType.QT_ITEM)
				{

					string readyTag = "";
					if (dispQ.bReadyToTurnIn)
					{
						readyTag = " Complete!";
					}
					txtLoc.Y = fWindowYSize * 0.65f;
					// Item quests report their collected count from the same iKillsMade field that
					// kill quests use.
					DrawString(dispQ.targetItem + "s collected: " + dispQ.iKillsMade + "/" + dispQ.iGoalQuantity + readyTag, txtLoc, EvlatroColor.Yellow);
				}
				else if (dispQ.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER)
				{
					txtLoc.Y = fWindowYSize * 0.65f;
					// Each named target gets its own row, 18 px apart, showing whether it has been
					// crushed.
					foreach (QuestNamedMonsterTarget mon in dispQ.namedMonstersToCrush)
					{
						string killed = " Uncrushed.";
						if (mon.bCrushed)
						{
							killed = " ^1CRUSHED!";
						}
						DrawString(mon.monsterName + " status:" + killed, txtLoc, EvlatroColor.Yellow);
						txtLoc.Y += 18;
					}
				}
			}

			spriteBatch.End();
		}
        /// <summary>
        /// Displayed when accepting a quest.
        /// </summary>
        /// 
		public void DrawQuestAcceptDialog(dmGame theGame)
		{
			spriteBatch.Begin();

			//Draw the bordered box w/ portrait:
			Vector2 txtLoc = DrawQuestDialogBox(theGame.questInDialog);

			//Draw the quest accept dialog:
			currentLineDrawColor = Color.White;
			DrawWordWrappedString(theGame.questInDialog.questPetition, txtLoc, (int)(txtLoc.X + (fWindowXSize * 0.37f)), false);

			// The two options sit at 65% of the height, below the reward line at 60%.
			txtLoc.Y = fWindowYSize * 0.65f;
			DrawString("a) Accept quest.", txtLoc, Color.White);
			txtLoc.Y += 18;
			DrawString("b) Decline quest.", txtLoc, Color.White);

			spriteBatch.End();
		}
        /// <summary>
        /// Displayed when turning in a completed quest.
        /// </summary>
        /// 
		public void DrawQuestTurninDialog(dmGame theGame)
		{
			spriteBatch.Begin();

			//Draw the bordered box w/ portrait:
			Vector2 txtLoc = DrawQuestDialogBox(theGame.questInDialog);

			//Draw the quest turn-in dialog:
			currentLineDrawColor = Color.White;
			DrawWordWrappedString(theGame.questInDialog.questCompletion, txtLoc, (int)(txtLoc.X + (fWindowXSize * 0.37f)), false);

			// The finish options use the same 65% height as the accept dialog.
			txtLoc.Y = fWindowYSize * 0.65f;
			DrawString("a) Finish now.", txtLoc, Color.White);
			txtLoc.Y += 18;
			DrawString("b) Finish later.", txtLoc, Color.White);

			spriteBatch.End();
		}
        /// <summary>
        /// Generic quest dialog box for both in-progress and turning in quests; this handles the box, the rewards line and the sprite "mugshot" of the quest-giver.
        /// </summary>
        /// 
		public Vector2 DrawQuestDialogBox(dmQuest questToDraw)
		{
			// Draw the bordered box w/ portrait:
			Rectangle textBorder;
			// The rectangle matches the quest log's detail panel, so dialogs draw over the same
			// area.
			textBorder.X = (int)(fWindowXSize * 0.55f);
			textBorder.Y = (int)(fWindowYSize * 0.1f);
			textBorder.Width = (int)(fWindowXSize * 0.4f);
			textBorder.Height = (int)(fWindowYSize * 0.65f);
			DrawBorderedBox(textBorder.X, textBorder.Y, 0.4f, 0.65f);
			DrawSpriteToScreenCoordinates(questToDraw.questGiverSprite, textBorder.X + 32, textBorder.Y + 32, 64, 64, true);

			//Coin and XP reward:
			Vector2 txtLoc;
			txtLoc.X = textBorder.X + 32;
			// Rewards are printed at 60% of the window height, independent of the box's top.
			txtLoc.Y = fWindowYSize * 0.6f;
			string rewardStr = "Coin: " + dmUtilities.ConvertIntToCoinString(questToDraw.iCoinAward) + " | XP Award: ^9" + questToDraw.iXPAward;
			DrawString(rewardStr, txtLoc, Color.White);

			//Quest Name:
			txtLoc = new Vector2(textBorder.X + 112, textBorder.Y + 32);
			currentLineDrawColor = Color.White;
			DrawWordWrappedString(questToDraw.questName, txtLoc, (int)(txtLoc.X + (fWindowXSize * 0.29f)), false);

			// The returned point is 96 px below the name's top, back at the 32 px margin, so the
			// body text starts under the portrait.
			txtLoc.Y += 96;
			txtLoc.X = textBorder.X + 32;
			return txtLoc;
		}

		public void DrawHollowDebugLineBox(int xLoc, int yLoc, int iBoxXSize, int iBoxYSize, Color drawColor)
		{
			// Destination rectangle, including 2 pixels extra at the bottom + 5 padding from left and top
			textureRect.X = xLoc;
			// Sets the shared textureRect, though only the four lines below are drawn.
			textureRect.Y = yLoc;
			textureRect.Width = iBoxXSize;
			textureRect.Height = iBoxYSize;

			int clampedOffsetX = xLoc + 5;
			int clampedOffsetY = yLoc + 5;

			// Draw lines
			int unitWidthRectOffset = textureRect.Width - 10;
			int unitHeightRectOffset = textureRect.Height - 10;
			// The lines are inset 5 px and 2 px thick. A box at (100, 100) sized 200x50 gets edges
			// at x 105 and 295 and y 105 and 145, and the left edge runs 2 px lower.
			DrawLine(clampedOffsetX, clampedOffsetY, clampedOffsetX + unitWidthRectOffset, clampedOffsetY, 2, drawColor);
			DrawLine(clampedOffsetX, clampedOffsetY + unitHeightRectOffset, clampedOffsetX + unitWidthRectOffset, clampedOffsetY + unitHeightRectOffset, 2, drawColor);
			DrawLine(clampedOffsetX, clampedOffsetY, clampedOffsetX, clampedOffsetY + unitHeightRectOffset + 2, 2, drawColor);
			DrawLine(clampedOffsetX + unitWidthRectOffset, clampedOffsetY, clampedOffsetX + unitWidthRectOffset, clampedOffsetY + unitHeightRectOffset, 2, drawColor);
		}

		/// <summary>
		/// Blacks out a (crude) box with a border. It's soft.
		/// </summary>
		/// <param name="xLoc">X loc.</param>
		/// <param name="yLoc">Y loc.</param>
		/// <param name="iBoxXSize">I box X size.</param>
		/// <param name="iBoxYSize">I box Y size.</param>
		public void DrawBorderedBox(int xLoc, int yLoc, int iBoxXSize, int iBoxYSize)
		{
			textureRect.X = xLoc;
			textureRect.Y = yLoc;
			textureRect.Width = iBoxXSize;
			textureRect.Height = iBoxYSize;

			int clampedOffsetX = xLoc + 5;
			int clampedOffsetY = yLoc + 5;

			// The full rectangle is filled black with the debug texture before the border is drawn
			// over it.
			spriteBatch.Draw(this.m_DebugTexture.Texture, textureRect, Color.Black);

			// Draw lines
			int unitWidthRectOffset = textureRect.Width - 10;
			int unitHeightRectOffset = textureRect.Height - 10;
			// The white border is inset 5 px, using the same geometry as DrawHollowDebugLineBox.
			DrawLine(clampedOffsetX, clampedOffsetY, clampedOffsetX + unitWidthRectOffset, clampedOffsetY, 2, Color.White);
			DrawLine(clampedOffsetX, clampedOffsetY + unitHeightRectOffset, clampedOffsetX + unitWidthRectOffset, clampedOffsetY + unitHeightRectOffset, 2, Color.White);
			DrawLine(clampedOffsetX, clampedOffsetY, clampedOffsetX, clampedOffsetY + unitHeightRectOffset, 2, Color.White);
			DrawLine(clampedOffsetX + unitWidthRectOffset, clampedOffsetY, clampedOffsetX + unitWidthRectOffset, clampedOffsetY + unitHeightRectOffset, 2, Color.White);
		}

	}
}
