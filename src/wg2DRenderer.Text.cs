/*
 * Draws game text and actor sprites into the shared spriteBatch for wg2DRenderer, converting world
 * tile positions to screen pixels with the per-frame camera values fXScreenPosThisFrame,
 * fYScreenPosThisFrame and fTileSizeThisFrame. Text goes through DrawString, which walks the
 * string one character at a time, reads caret markup (colour changes, font size steps, inline
 * coin, key, attack and stored-glyph sprites), and advances by each glyph's width minus the active
 * font's spacing adjustment. The wrapping and centering helpers measure strings with markup
 * removed, then hand the raw string to DrawString. Several fields carry state between calls:
 * activeFont and spriteFont_SpacingAdjustment, currentLineDrawColor, the forced sort value and its
 * flag, the choppedString buffer, and iXModToStringFromCoinSprite, which reports how far inline
 * sprites moved the pen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Draws one actor at a fractional tile position. Sprite actors go through DrawTile with a
        /// sub-tile pixel offset, an optional glow and optional gold tint. Creatures carrying
        /// another actor then draw that actor beside them. Actors flagged bDrawAsCharacter are
        /// drawn as a single text glyph instead.
        /// </summary>
        public void DrawActor(dmActor pActor, Color tintColor, Vector2 vWorldPosition)
        {
            // Recorded before the bDontDrawMe check, so it is updated even for actors that are
            // skipped.
            lastDrawActorPosition = vWorldPosition;
            if (pActor.bDontDrawMe)
            {
                return;
            }
            bool bDrawBorderOnly = pActor.bDrawOnlyBorder;
            if (!pActor.bDrawAsCharacter)
            {
                int iTileY = (int)(vWorldPosition.Y);
                // Only the fractional part of the tile coordinate becomes a pixel offset within a
                // 64-pixel tile. For example, Y = 5.25 gives iTileY 5 and iPixelY 16, before the
                // sprite's own offsets are added.
                int iPixelY = (int)((vWorldPosition.Y - iTileY) * 64);
                int iPixelX = (int)((vWorldPosition.X - (int)(vWorldPosition.X)) * 64);
                iPixelY += pActor.iVerticalOffsetFromBottomOfSprite;
                iPixelX += pActor.iHorizontalOffsetFromLeftOfTile;
                
                float drawOverlaySortValue = 1f;
                if (bUseForcedDrawSortValue)
                {
                    // The sprite's drawSort nudges the forced layer by hundredths. For example, a
                    // forced value of 0.3 with drawSort 5 gives 0.35, so sprites sharing one
                    // forced layer still keep a stable order.
                    drawOverlaySortValue = fForcedDrawSortValue + (pActor.sprite.drawSort * 0.01f);
                }

                // The glow is skipped for invisible actors and while fDrawWithWaveyTiems is
                // positive. It is drawn from GetWorldPosition rather than vWorldPosition.
                if (pActor.bChampionGlowEffect && !pActor.bInvisible && fDrawWithWaveyTiems <= 0f)
                {
                    DrawGlowyTileEffect(pActor, pActor.GetWorldPosition().X, pActor.GetWorldPosition().Y, pActor.spriteXVariance, pActor.bFacingRight, pActor.glowEffectTimer, pActor.glowEffectColor, false, drawOverlaySortValue);
                }
            

                if (pActor.bUseCharacterColorAnyway)
                {
                    tintColor = pActor.characterColor;
                }
                // Border-only drawing overrides any character colour chosen just above, because it
                // is checked second.
                if(bDrawBorderOnly)
                {
                    tintColor = pActor.edgeShaderColor;
                }

                bool bDrawSuperSaiyanEffect = pActor.sprite.bDrawSuperSaiyanEffect;
                // A hero whose magic effect colour is exactly Color.Gold, or the "beesus"
                // archetype, is forced into the gold tint with the effect flag on. This overrides
                // both the border colour and the character colour.
                if (pActor is dmHero && pActor.sprite.magicEffectDrawColor == Color.Gold)
                {
                    bDrawSuperSaiyanEffect = true;
                    tintColor = Color.Gold;
                }
                else if (pActor.ArchetypeName == "beesus")
                {
                    bDrawSuperSaiyanEffect = true;
                    tintColor = Color.Gold;
                }
                DrawTile(pActor.iTexture, pActor.sprite, (int)(vWorldPosition.X), (int)(vWorldPosition.Y), iPixelX, iPixelY, pActor.spriteXVariance, pActor.bFacingRight, tintColor, drawOverlaySortValue, bDrawBorderOnly, pActor.spriteRotationRads, bDrawSuperSaiyanEffect);

                // Debug overlay that prints the creature's current AP at its tile's top-left
                // corner, computed from Location rather than the smoothed draw position.
                if (theGame.bDebugDrawCreatureAP)
                {
                    if (pActor is dmCreature)
                    {
                        Vector2 drawAtPlayerAP = new Vector2();
                        drawAtPlayerAP.X = (int)((pActor.Location.X - fXScreenPosThisFrame) * fTileSizeThisFrame);
                        drawAtPlayerAP.Y = (int)((pActor.Location.Y - fYScreenPosThisFrame) * fTileSizeThisFrame);
                        DrawString(((dmCreature)pActor).iCurrentAP.ToString(), drawAtPlayerAP, Color.Tomato);
                    }
                }
                dmCreature thisCreature = pActor as dmCreature;
                if(thisCreature!= null)
                {
                    if(thisCreature.actorImCarrying != null && !thisCreature.bDontDrawCarriedActor)
                    {
                        // Screen position of the carrier, built from its world position minus the
                        // camera and then scaled by tile size, plus the actor's own pixel offsets.
                        int xloc = (int)((pActor.GetWorldPosition().X - fXScreenPosThisFrame) * fTileSizeThisFrame) + pActor.iHorizontalOffsetFromLeftOfTile;
                        int yloc = (int)((pActor.GetWorldPosition().Y - fYScreenPosThisFrame) * fTileSizeThisFrame) + pActor.iVerticalOffsetFromBottomOfSprite;
                        // Shifts right by half the carried sprite's height plus three quarters of
                        // the carrier's width, and up 56 pixels. The carried sprite is drawn with
                        // a rotation argument of 90.
                        xloc += thisCreature.actorImCarrying.sprite.Height / 2;
                        xloc += (int)(pActor.sprite.Width * 0.75f);
                        yloc -= 56;

                        // Draws the carried actor at a forced sort value, then restores the
                        // flag and the sort value and returns early.
                        bool origUseForced = bUseForcedDrawSortValue;
                        bUseForcedDrawSortValue = true;
                        float origSortVal = fForcedDrawSortValue;
                        fForcedDrawSortValue = 0f;
                        DrawSpriteToScreenCoordinates(thisCreature.actorImCarrying.sprite, xloc, yloc, thisCreature.actorImCarrying.sprite.Width, thisCreature.actorImCarrying.sprite.Height, false, Color.White, 90f);
                        fForcedDrawSortValue = origSortVal;
                        bUseForcedDrawSortValue = origUseForced;
                        // The early return ends the method here for a carrying creature. Any code
                        // added after this block would not run in that case.
                        return;
                    }
                }
            }
            else
            {
                // Character-mode actors are drawn with fontDamage at their Location's tile corner.
                // No sort value, border or glow applies to them.
                Vector2 drawAtPlayer = new Vector2();
                drawAtPlayer.X = (int)((pActor.Location.X - fXScreenPosThisFrame) * fTileSizeThisFrame);
                drawAtPlayer.Y = (int)((pActor.Location.Y - fYScreenPosThisFrame) * fTileSizeThisFrame);
                spriteBatch.DrawString(fontDamage.font, pActor.drawChar, drawAtPlayer, pActor.characterColor);
            }

        }

        /// <summary>
        /// Draws msg in black, offset 2 pixels right and down, with the given alpha. When a forced
        /// sort value is active, its layer is that value plus 0.05; otherwise it uses the fixed
        /// layer 0.1.
        /// </summary>
        public void DrawDropShadow(EvlatroSpriteFont font, String msg, Vector2 strLoc, byte alpha)
        {
            Color shadowColor = Color.Black;
            shadowColor.A = alpha;
            float fShadowDrawLayer = bUseForcedDrawSortValue ? fForcedDrawSortValue + 0.05f : 0.1f;
            spriteBatch.DrawString(font.font, msg, new Vector2(strLoc.X + 2, strLoc.Y + 2), shadowColor, 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, fShadowDrawLayer);
        }

        /// <summary>
        /// Draws one floating text message, optionally with a crit splash sprite and a drop shadow.
        /// It forces the sort value to 0.02 for the splash and 0.01 for the text, then restores the
        /// saved sort value and always ends with bUseForcedDrawSortValue cleared, whatever it was
        /// on entry.
        /// </summary>
        public void DrawFloatingText(dmFloatingText fText)
        {
            Vector2 drawLocation = new Vector2();
            if (fText.bDrawInScreenSpace)
            {
                drawLocation = fText.drawLoc;
            }
            else
            {
                // World-space text subtracts the camera offset already scaled by tile size, so
                // drawLoc is treated as a pixel position in world space.
                drawLocation.X = (int)(fText.drawLoc.X - fXScreenPosThisFrame * fTileSizeThisFrame);
                drawLocation.Y = (int)(fText.drawLoc.Y - fYScreenPosThisFrame * fTileSizeThisFrame);
            }
            float origSortVal = fForcedDrawSortValue;
            fForcedDrawSortValue = 0.02f;
            bUseForcedDrawSortValue = true;
            
            if (fText.bDisplayCritSplash)
            {
                // The splash is a 64x64 square starting 32 pixels left and 16 up from the text
                // origin, then moved right by half the string's measured width. For example, a
                // 40-pixel-wide string moves it 20 pixels right.
                Rectangle critRect = new Rectangle((int)drawLocation.X - 32, (int)drawLocation.Y - 16, 64, 64);
                float halfWidthOfString = fText.drawFont.MeasureString(fText.strMessage).X / 2f;
                critRect.X += (int)halfWidthOfString;
                DrawSpriteToScreenCoordinates(fText.critSprite, critRect.X, critRect.Y, critRect.Width, critRect.Height, false, Color.White);
                // Setting bUseDropShadow here changes the fText object itself, so the shadow flag
                // stays on for later frames of the same text.
                fText.bUseDropShadow = true;
            }
            fForcedDrawSortValue = 0.02f;
            fForcedDrawSortValue = 0.01f;
            // The text's own font is swapped in only for this DrawString call, and the caller's
            // font is put back right after.
            EvlatroSpriteFont origFont = GetActiveFont();
            
            SetActiveFont(fText.drawFont);
            DrawString(fText.strMessage, drawLocation, fText.drawColor);
            SetActiveFont(origFont);

            // No drop shadow when the string holds attack icon markup, unless a crit splash is shown
            if (fText.bUseDropShadow && !fText.strMessage.Contains("^A") || fText.bDisplayCritSplash)
            {
                DrawDropShadow(fText.drawFont, fText.strMessage, drawLocation, fText.drawColor.A);
            }
            fForcedDrawSortValue = origSortVal;
            bUseForcedDrawSortValue = false;
        }

        /// <summary>
        /// Centers str horizontally on vCenter.X by measuring a copy with every caret and the
        /// character after it removed. For example, "^1Hi" is measured as "Hi"; a 30-pixel width
        /// moves X left by 15. Returns the adjusted left edge. forcedAlpha is accepted but not
        /// passed on.
        /// </summary>
        public Vector2 DrawStringCentered(String str, Vector2 vCenter, Color drawColor, int forcedAlpha = -1)
        {

            StringBuilder totalString = new StringBuilder();
            {
                // The copy goes into the shared choppedString buffer, which DrawString also
                // overwrites, so this loop finishes before DrawString is called.
                int length = CopyStringToChoppedStringArray(str);
                for (int i = 0; i < length; i++)
                {
                    char ch = choppedString[i];

                    if (ch == '^')
                    {
                        i++;
                    }
                    else
                    {
                        totalString.Append(ch);
                    }
                }
            }

            Vector2 strLen = activeFont.MeasureString(totalString.ToString());
            vCenter.X -= (int)(strLen.X / 2f);
            // The unstripped string is passed on, so DrawString still applies the markup that was
            // left out of the measurement.
            DrawString(str, vCenter, drawColor, false, -1);
            return vCenter;
        }

        /// <summary>
        /// Greedy word wrap that draws each line centered. Words are split on single spaces and
        /// added to sbLine until adding the next word would pass fMaxLineLength; then the gathered
        /// line is drawn and Y advances by the measured height. Returns the center point of the
        /// last line.
        /// </summary>
        public Vector2 DrawStringCenteredMultiLine(String str, Vector2 vCenter, Color drawColor, int forcedAlpha = -1, float fMaxLineLength = 400)
        {
            String[] strLines = str.Split(' ');
            // Seeds the line colour so that a '^D' code, or a colour carried over by
            // ChangeStringDrawColor, is used for the following lines.
            currentLineDrawColor = drawColor;

            StringBuilder sbLine = new StringBuilder();
            for (int i = 0; i < strLines.Length; i++)
            {
                // A word that contains "\n" forces a line break. That word itself is not appended,
                // so any text sharing its token is not drawn.
                bool bContainsReturnChar = strLines[i].Contains("\n");
                Vector2 dimesions = activeFont.MeasureString(sbLine.ToString() + (bContainsReturnChar ? "" : strLines[i]));
                if (dimesions.X > fMaxLineLength || bContainsReturnChar)
                {
                    DrawStringCentered(sbLine.ToString(), vCenter, currentLineDrawColor, forcedAlpha);
                    sbLine.Clear();
                    // The height added comes from measuring the pending line plus the candidate
                    // word (or just the line, at a newline break).
                    vCenter.Y += dimesions.Y + 0f;

                }
                if (!bContainsReturnChar)
                {
                    sbLine.Append(strLines[i]);
                    sbLine.Append(" ");
                }

            }
            // Whatever remains, including a trailing space, is drawn as the final line. An empty
            // input draws a single space.
            DrawStringCentered(sbLine.ToString(), vCenter, currentLineDrawColor, forcedAlpha);
            return vCenter;
        }

        /// <summary>
        /// Draws str word by word from startLoc, starting a new line at startLoc.X when a word
        /// would pass xWrapPoint or ends in a line break. Returns the number of line breaks
        /// counted, which is one less than the number of lines shown. With bPredictOnly it only
        /// counts. In section mode it draws only a window of lines starting at theGame.iReadMeLine.
        /// </summary>
        public int DrawWordWrappedString(String str, Vector2 startLoc, int xWrapPoint, bool bPredictOnly = false)
        {
            if (String.IsNullOrEmpty(str))
                return 0;

            Vector2 DrawAt = startLoc;
            int totalNumLines = 0;
            iXModToStringFromCoinSprite = 0;
            // The section window covers lines iReadMeLine through iReadMeLine + 24, 25 lines in
            // all.
            int iCapLine = theGame.iReadMeLine + 24;

            // Carriage returns and "^n" both become a newline followed by a space. After splitting
            // on spaces, the newline ends the token before it, so that token sets hasRetChar.
            str = str.Replace("\r", "\n ");
            str = str.Replace("^n", "\n ");
            string[] strLines = str.Split(' ');

            int repeatBlanks = 0;

            foreach (String s in strLines)
            {
                bool hasRetChar = false;
                // The space re-added to each token is kept in thissStr. Its width is counted in
                // the measurement, so it produces the visible gap between words.
                String thissStr = s + " ";

                StringBuilder totalString = new StringBuilder();
                {
                    int length = CopyStringToChoppedStringArray(thissStr);
                    for (int i = 0; i < length; i++)
                    {
                        char ch = choppedString[i];

                        switch (ch)
                        {
                            case ('^'):
                                // Looks one character past the caret. A caret at the end of the
                                // token reads the buffer's '\0' terminator.
                                if (choppedString[i + 1] == 't')
                                {
                                    // "^t" jumps the pen to 300 pixels right of startLoc and
                                    // removes the code from the drawn text. choppedString is not
                                    // refreshed after this removal.
                                    DrawAt.X = startLoc.X + 300;
                                    thissStr = thissStr.Remove(i, 2);
                                }
                                if (choppedString[i + 1] == 'C') // Pet color
                                {
                                    // "^C" plus two digits is a pet colour code, so three
                                    // characters after the caret are skipped here; DrawString
                                    // reads them.
                                    i += 2;
                                }
                                i++;
                                break;
                            case ('\n'):
                                hasRetChar = true;
                                // Removes the break character, refreshes the buffer, and steps i
                                // back so the character that moved into slot i is examined next.
                                // The repeatBlanks counter only cycles between 0 and 1 in this
                                // method.
                                thissStr = thissStr.Remove(i, 1);
                                length = CopyStringToChoppedStringArray(thissStr);
                                ch = choppedString[i];
                                i--;
                                repeatBlanks++;
                                if (repeatBlanks == 2)
                                {
                                    repeatBlanks = 0;
                                }
                                break;
                            case ('\r'):
                                hasRetChar = true;
                                thissStr = thissStr.Remove(i, 1);
                                length = CopyStringToChoppedStringArray(thissStr);
                                ch = choppedString[i];
                                i--;
                                repeatBlanks++;
                                if (repeatBlanks == 2)
                                {
                                    repeatBlanks = 0;
                                }
                                break;
                            case ('\t'):
                                thissStr = thissStr.Remove(i, 1);
                                length = CopyStringToChoppedStringArray(thissStr);
                                // Moves the pen right by 64 and rounds down to a multiple of 100
                                // with integer division. For example, X = 250 becomes 314 and then
                                // 300.
                                DrawAt.X = (int)(DrawAt.X + 64) / 100 * 100;
                                ch = choppedString[i];
                                i--;
                                break;
                            default:
                                totalString.Append(ch);
                                break;
                        }
                    }
                }

                // Measurement uses the markup-free text, converted to words by
                // ConvertStringMarkupToWords, while drawing later uses the full thissStr.
                string wordsToDraw = dmUtilities.ConvertStringMarkupToWords(totalString.ToString());

                Vector2 dimesions = activeFont.MeasureString(wordsToDraw);
                dimesions.X += iXModToStringFromCoinSprite;
                iXModToStringFromCoinSprite = 0;
                // A word wider than the whole wrap width still moves to a new line and is drawn
                // there unbroken.
                if (DrawAt.X + dimesions.X > xWrapPoint)
                {
                    DrawAt.X = startLoc.X;
                    DrawAt.Y += dimesions.Y;
                    totalNumLines++;
                }
                // In section mode each visible line is placed from startLoc.Y by its index within
                // the window. Lines outside the window are laid out but not drawn, so
                // totalNumLines still counts the whole text.
                if (bUseSectionOfWordWrappedString)
                {
                    if (totalNumLines >= theGame.iReadMeLine && totalNumLines <= iCapLine)
                    {
                        DrawAt.Y = startLoc.Y;
                        DrawAt.Y += ((totalNumLines - theGame.iReadMeLine) * dimesions.Y);
                        DrawString(thissStr, DrawAt, currentLineDrawColor);
                    }
                }
                else if (!bPredictOnly)
                {
                    DrawString(thissStr, DrawAt, currentLineDrawColor);
                }
                // DrawString added the widths of any inline sprites it drew, so the pen advance
                // includes them. In predict-only mode nothing is drawn and this adds zero.
                dimesions.X += iXModToStringFromCoinSprite;
                iXModToStringFromCoinSprite = 0;
                DrawAt.X += dimesions.X - spriteFont_SpacingAdjustment;
                if (hasRetChar)
                {
                    DrawAt.X = startLoc.X;
                    DrawAt.Y += dimesions.Y;
                    totalNumLines++;
                }
                
            }
            // Section mode is a one-shot flag, cleared after each use. The scroll line is clamped
            // to 0..totalNumLines-1.
            if (bUseSectionOfWordWrappedString)
            {
                bUseSectionOfWordWrappedString = false;
                if (theGame.iReadMeLine > totalNumLines)
                {
                    theGame.iReadMeLine = totalNumLines - 1;
                }
                if (theGame.iReadMeLine < 0)
                {
                    theGame.iReadMeLine = 0;
                }
            }
            return totalNumLines;
        }

        /// <summary>
        /// Copies str into the shared choppedString buffer and writes '\0' after it, returning the
        /// length. The buffer must hold at least str.Length + 1 characters. Callers that read one
        /// or two characters ahead of the last index therefore see the terminator or stale data,
        /// not an exception.
        /// </summary>
        public int CopyStringToChoppedStringArray(String str)
        {
            int length = str.Length;
            for (int i = 0; i < length; i++)
            {
                choppedString[i] = str[i];
            }
            choppedString[length] = '\0';

            return length;
        }

        /// <summary>
        /// Font width reduced by fJiveSpacing per character. For example, a 100-pixel string of 10
        /// characters with spacing 4 measures 60.
        /// </summary>
        public Vector2 MeasureStringWithJive(string str, SpriteFont font, float fJiveSpacing)
        {
            Vector2 extents = font.MeasureString(str);
            extents.X -= (fJiveSpacing*str.Length);
            return extents;

        }

        /// <summary>
        /// Steps activeFont through the four Nyala sizes by delta, clamped at each end: 48 with +1
        /// stays at 48. If the active font is not one of the four, the index stays 0 and the result
        /// is fontNyala18 whatever delta is. activeFont is assigned directly, so
        /// spriteFont_SpacingAdjustment is not updated here.
        /// </summary>
        public void IncrementFont(int delta)
        {
            List<EvlatroSpriteFont> fonts = new List<EvlatroSpriteFont>();
            fonts.Add(fontNyala18);
            fonts.Add(fontNyala24);
            fonts.Add(fontNyala30);
            fonts.Add(fontNyala48);
            int fontIndex = 0;
            
            for(int i = 0; i < fonts.Count; i++)
            {
                if (fonts[i] == activeFont)
                {
                    fontIndex = i + delta;
                    break;
                }
            }

            if (fontIndex < 0)
            {
                fontIndex = 0;
            }
            else if (fontIndex >= fonts.Count)
            {
                fontIndex = fonts.Count - 1;
            }

            activeFont = fonts[fontIndex];
            
        }
        /// <summary>
        /// Left-aligned draw with no forced alpha.
        /// </summary>
        public void DrawString(string str, Vector2 loc, Color drawColor)
        {
            DrawString(str, loc, drawColor, false, -1);
        }

        /// <summary>
        /// Draws str with markup, one character at a time, starting at loc, or ending at loc when
        /// right-justified. Markup is first converted by ConvertStringMarkupToWords; the remaining
        /// caret codes are handled in the loop. Inline sprites advance the pen and add their
        /// advance to iXModToStringFromCoinSprite, which callers read and reset.
        /// </summary>
        public void DrawString(string str, Vector2 loc, Color drawColor, bool bRightJustified, int forcedAlphaValue = -1)
        {
            if (str == null)
                return;
            str = dmUtilities.ConvertStringMarkupToWords(str);
            if (theGame.bLeaderboardsMode)
            {
                str = activeFont.ReplaceMissingCharsWithDefaults(str);
            }
            Vector2 DrawAt = loc;
            if (bRightJustified)
            {
                // Right-justified width adds each character's width minus the spacing adjustment
                // and skips each caret together with the next character. Inline sprite widths and
                // multi-character codes are not counted.
                int width = 0;
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == '^')
                    {
                        i++;
                    }
                    else
                    {
                        width += (int)activeFont.MeasureString(str[i].ToString()).X;
                        width -= (int)spriteFont_SpacingAdjustment;
                    }
                }
                DrawAt.X -= width;
            }
            // Forced alpha also scales RGB by the same fraction, giving premultiplied colour. For
            // example, 128 gives a factor of about 0.502, so red 255 becomes 128.
            if (forcedAlphaValue > 0)
            {
                drawColor.A = (byte)forcedAlphaValue;
                float fAsPercentOfTotal = forcedAlphaValue / 255f;
                drawColor.R = (byte)(drawColor.R * fAsPercentOfTotal);
                drawColor.G = (byte)(drawColor.G * fAsPercentOfTotal);
                drawColor.B = (byte)(drawColor.B * fAsPercentOfTotal);

            }

            {
                int length = CopyStringToChoppedStringArray(str);
                for (int i = 0; i < length; i++)
                {
                    char ch = choppedString[i];
                    if (ch == '\t')
                    {
                        // A tab becomes five spaces. i steps back and the buffer is refreshed so
                        // the first inserted space is drawn on the next pass.
                        str = str.Remove(i, 1);
                        str = str.Insert(i, "     ");
                        i--;
                        length = CopyStringToChoppedStringArray(str);
                        continue;
                    }
                    if (ch == '^')
                    {
                        i++;
                        if (i < length)
                        {
                            // Colour codes are tried first. A true result means the code was
                            // handled and nothing is drawn for it.
                            bool bCancelDrawingOverDrawWithChangeColorCode = ChangeStringDrawColor(choppedString[i], ref drawColor);
                            if (choppedString[i] == 'C') // Pet color
                            {
                                // Reads the two characters after 'C' as a decimal index. For
                                // example, "^C07" gives 7. Both the draw colour and
                                // currentLineDrawColor take the pet colour.
                                int iColorIndex = int.Parse(choppedString[i + 1].ToString() + choppedString[i + 2].ToString());
                                i += 2;
                                dmUtilities.dmPetChromaColor gotColor = dmUtilities.GetPetChromaColor(iColorIndex);
                                drawColor = gotColor.color;
                                currentLineDrawColor = gotColor.color;
                                bCancelDrawingOverDrawWithChangeColorCode = true;
                            }

                            if (bCancelDrawingOverDrawWithChangeColorCode)
                            {
                                continue;
                            }

                            // Default to null, don't draw at all
                            string sprite_name = null;
                            int sm_height = kMaxStoredGlyphs;
                            int sm_width = 64;
                            int sm_height_2nd = 64;
                            int xOffset = 0;
                            int yOffset = 0;

                            // "^K" plus one character draws a 48x48 key cap 6 pixels above the
                            // line with that character in white, 14 pixels in. The pen then
                            // advances 50 pixels.
                            if (choppedString[i] == 'K')
                            {
                                sprite_name = "ui_keyboard_key";
                                DrawSpriteToScreenCoordinates(GetSpriteByName(sprite_name), (int)DrawAt.X, (int)DrawAt.Y - 6, 48, 48, false);

                                i++;
                                DrawString(choppedString[i].ToString(), new Vector2((int)DrawAt.X + 14, DrawAt.Y), Color.White);
                                DrawAt.X += 48 + 2;
                                iXModToStringFromCoinSprite += 48 + 2;
                                continue;
                            }

                            // "^F+" or "^F-" steps the font size through IncrementFont for the
                            // rest of the string. Any other character after 'F' is consumed with
                            // no effect.
                            if (choppedString[i] == 'F') //Change font color
                            {
                                i++;
                                // Font size
                                switch (choppedString[i])
                                {
                                    case '+':
                                        IncrementFont(1);
                                        break;
                                    case '-':
                                        IncrementFont(-1);
                                        break;
                                    default:
                                        break;
                                }
                                continue;
                            }

                            // For inline sprites, sm_height_2nd is passed as the drawn width,
                            // sm_width as the drawn height, and sm_height as the pen advance. An
                            // attack icon defaults to 64 wide, 32 tall and a 64-pixel advance; '7'
                            // is 128x64 and 'R' is 54x36.
                            if (choppedString[i] == 'A') //Draw attack icon
                            {
                                i++;
                                sm_width = 32;
                                sm_height = 64;

                                // A digit or letter not listed leaves sprite_name null. The code
                                // then falls through and draws the caret character itself, having
                                // skipped both the 'A' and the following character.
                                switch (choppedString[i])
                                {
                                    case '1':
                                        sprite_name = "ui_attack_dodge";
                                        break;
                                    case '2':
                                        sprite_name = "ui_attack_parry";
                                        break;
                                    case '3':
                                        sprite_name = "ui_attack_block";
                                        break;
                                    case '4':
                                        sprite_name = "ui_attack_armor_01";
                                        break;
                                    case '5':
                                        sprite_name = "ui_attack_armor_02";
                                        break;
                                    case '6':
                                        sprite_name = "ui_attack_armor_03";
                                        break;
                                    case '7':
                                        sprite_name = "ui_attack_counter";
                                        sm_height_2nd = 128;
                                        sm_width = 64;
                                        break;
                                    case 'R':
                                        sprite_name = "ui_resist_stun";
                                        sm_height_2nd = 54;
                                        sm_width = 36;
                                        break;
                                }
                            }
                            else if (choppedString[i] == 'c') //Draw copper coin
                            {
                                // Coin and star icons pick the small sprite and a 14-pixel advance
                                // only for fontNyala18; every other font gets the large sprite and
                                // a 22-pixel advance. The drawn box stays 64x64.
                                if (activeFont != fontNyala18)
                                {
                                    sprite_name = "single_copper_font_large";
                                    sm_height = 22;
                                }
                                else
                                {
                                    sprite_name = "single_copper_font";
                                    sm_height = 14;
                                }
                            }
                            else if (choppedString[i] == 's') //Draw silver coin
                            {
                                if (activeFont != fontNyala18)
                                {
                                    sprite_name = "single_silver_font_large";
                                    sm_height = 22;
                                }
                                else
                                {
                                    sprite_name = "single_silver_font";
                                    sm_height = 14;
                                }
                            }
                            else if (choppedString[i] == 'g') //Draw gold coin
                            {
                                if (activeFont != fontNyala18)
                                {
                                    sprite_name = "single_gold_font_large";
                                    sm_height = 22;
                                }
                                else
                                {
                                    sprite_name = "single_gold_font";
                                    sm_height = 14;
                                }
                            }
                            else if (choppedString[i] == 'U') //Draw soul star
                            {
                                if (activeFont != fontNyala18)
                                {
                                    sprite_name = "single_star_font_large";
                                    sm_height = 22;
                                }
                                else
                                {
                                    sprite_name = "single_star_font";
                                    sm_height = 14;
                                }
                            }
                            else if (choppedString[i] == '*') //Draw stored glyph
                            {
                                i++;
                                // The stored glyph index comes from one character. Its sprite
                                // name, draw size, offsets and advance all come from the
                                // storedGlyphs entry.
                                int storedGlyphIndex = dmUtilities.GetIntValue(choppedString[i].ToString());
                                StoredItemGlyph thisGlyph = storedGlyphs[storedGlyphIndex];
                                sprite_name = thisGlyph.storeddrawsprite_name;
                                sm_height_2nd = thisGlyph.storeddrawsprite_height;
                                sm_width = thisGlyph.storeddrawsprite_width;
                                xOffset = thisGlyph.storeddrawsprite_xoffset;
                                yOffset = thisGlyph.storeddrawsprite_yoffset;
                                sm_height = thisGlyph.storeddrawsprite_nextletterspace;
                            }

                            // When no sprite was chosen, the loop falls through and draws the
                            // caret character, while the code letter it consumed is not drawn.
                            if (sprite_name != null)
                            {
                                DrawSpriteToScreenCoordinates(GetSpriteByName(sprite_name), (int)DrawAt.X + xOffset, (int)DrawAt.Y + yOffset, sm_height_2nd, sm_width, false);
                                DrawAt.X += sm_height;
                                iXModToStringFromCoinSprite += sm_height;
                                continue;
                            }
                        }
                        else
                        {
                            // A caret as the last character steps back so the caret itself is
                            // drawn as a normal character.
                            i--;
                        }
                    }

                    m_drawStringChar = ch.ToString();
                    Vector2 dimesions = activeFont.MeasureString(m_drawStringChar);
                    // Automatic shadows are drawn only for fonts whose spacing adjustment is zero.
                    if (bForceDropShadows && spriteFont_SpacingAdjustment == 0f)
                    {
                        DrawDropShadow(activeFont, m_drawStringChar, DrawAt, drawColor.A);                    
                    }
                    if (bUseForcedDrawSortValue)
                    {
                        spriteBatch.DrawString(activeFont.font, m_drawStringChar, DrawAt, drawColor, 0, Vector2.Zero, 1, SpriteEffects.None, fForcedDrawSortValue);
                    }
                    else
                    {
                        spriteBatch.DrawString(activeFont.font, m_drawStringChar, DrawAt, drawColor);
                    }

                    // Each glyph's advance is tightened by the active font's spacing adjustment,
                    // for example 4 pixels for fontNyala24.
                    DrawAt.X += dimesions.X - spriteFont_SpacingAdjustment;
                    
                }
            }
        }

        /// <summary>
        /// Picks fontNyala18 when the string is longer than iUseSmallerFontIfSizeIsGreater
        /// characters and fontNyala24 otherwise, both set through SetActiveFont. It then clips to
        /// iMaxSize characters. The active font stays changed for the caller.
        /// </summary>
        public string SetFontAndClipNameForLongString(string strCheckString, int iUseSmallerFontIfSizeIsGreater, int iMaxSize)
        {
            if (strCheckString.Length > iUseSmallerFontIfSizeIsGreater)
            {
                SetActiveFont(fontNyala18);
            }
            else
            {
                SetActiveFont(fontNyala24);
            }

            return ClipStringIfTooLong(strCheckString, iMaxSize);
        }
        /// <summary>
        /// Cuts to iMaxSize characters and appends "...". If the cut leaves a caret as the last
        /// character, that caret is dropped too, so no code is split from its argument. For
        /// example, "Hello^1World" with 6 becomes "Hello...". Lengths are counted in characters,
        /// markup included.
        /// </summary>
        public string ClipStringIfTooLong(string strCheckString, int iMaxSize)
        {
            string strUseName = strCheckString;
            if (strUseName.Length > iMaxSize)
            {
                strUseName = strUseName.Substring(0, iMaxSize);
                if (strUseName.LastIndexOf("^") == strUseName.Length - 1)
                {
                    strUseName = strUseName.Substring(0, (iMaxSize - 1));
                }
                strUseName += "...";
            }
            return strUseName;
        }

        /// <summary>
        /// Applies one colour code character to drawColor and returns whether it was a colour code.
        /// Unknown characters return false and leave the colour untouched. On success the new
        /// colour is scaled by the alpha the colour had before the change, and it becomes
        /// currentLineDrawColor.
        /// </summary>
        public bool ChangeStringDrawColor(char chSelect, ref Color drawColor)
        {
            Color origColor = drawColor;
            float fAlpha = drawColor.A / 255f;
            switch (chSelect)
            {
                case '0':
                    drawColor = Color.Black;
                    break;
                case '1':
                    drawColor = Color.Red;
                    break;
                case '2':
                    drawColor = Color.LightGreen;
                    break;
                case '3':
                    drawColor = EvlatroColor.Yellow;
                    break;
                case '4':
                    drawColor = Color.Blue;
                    break;
                case '5':
                    drawColor = EvlatroColor.Cyan;
                    break;
                case '6':
                    drawColor = Color.Pink;
                    break;
                case '7':
                    drawColor = Color.White;
                    break;
                case '8':
                    drawColor = Color.Gray;
                    break;
                case '9':
                    drawColor = Color.MediumPurple;
                    break;
                case 'p':
                    drawColor = Color.GreenYellow;
                    break;
                case 'l':
                    drawColor = GetLegendaryTextColor(drawColor);
                    break;
                case 'o':
                    drawColor = EvlatroColor.Orange;
                    break;
                case '+':
                    // '+' and '-' move each RGB channel by 16, clamped to 0..255, rather than
                    // picking a fixed colour.
                    drawColor.R = (byte)Math.Min(drawColor.R + 16, 255);
                    drawColor.G = (byte)Math.Min(drawColor.G + 16, 255);
                    drawColor.B = (byte)Math.Min(drawColor.B + 16, 255);
                    break;
                case '-':
                    drawColor.R = (byte)Math.Max(drawColor.R - 16, 0);
                    drawColor.G = (byte)Math.Max(drawColor.G - 16, 0);
                    drawColor.B = (byte)Math.Max(drawColor.B - 16, 0);
                    break;
                case 'S':
                    // Changes the color while keeping alpha
                    drawColor.R = (byte)195;
                    drawColor.G = (byte)179;
                    drawColor.B = (byte)205;
                    break;
                case 'D':
                    // 'D' restores the colour recorded by the last successful code or by the
                    // caller. It is then scaled again by the current alpha below.
                    drawColor = currentLineDrawColor;
                    break;
                case 'R':
                    drawColor = Color.LightCoral;
                    break;
                default:
                    return false;
            }
            // While bLockStringColor is set, every code except 'o' is consumed but the colour is
            // left as it was. Returning true still stops DrawString from drawing the code.
            if(bLockStringColor && chSelect != 'o')
            {
                drawColor = origColor;
                return true;
            }
            // Multiplying a Color by a float scales all four channels. For example, red drawn at
            // alpha 128 becomes (128, 0, 0, 128).
            drawColor = drawColor * fAlpha;
            currentLineDrawColor = drawColor;
            return true;
        }

        /// <summary>
        /// Returns a gold that pulses with game time, keeping the input's alpha. Red moves around
        /// 223 and green around 184 by up to 32, and blue is 0. The sine argument advances by about
        /// 6.28 per second, so one pulse takes roughly a second.
        /// </summary>
        public Color GetLegendaryTextColor(Color colorWithAlpha)
        {
            float noise = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            // E0B800
            colorWithAlpha.R = (byte)Math.Min(224 - 1 + (int)(noise * 32), 255);
            colorWithAlpha.G = (byte)Math.Min(180 + 4 + (int)(noise * 32), 255);
            colorWithAlpha.B = (byte)Math.Min(0, 255);
            return colorWithAlpha;
        }

        /// <summary>
        /// The only path here that keeps spriteFont_SpacingAdjustment in step with the font.
        /// DrawString and the right-justify width both depend on that value.
        /// </summary>
        public void SetActiveFont(EvlatroSpriteFont f)
        {
            activeFont = f;
            spriteFont_SpacingAdjustment = GetFontSpacingAdjustment(activeFont);
        }

        /// <summary>
        /// Returns 5 for the 30 and 48 point Nyala fonts, 4 for the other fonts listed, and 0 for
        /// any font not listed. A font with 0 gets no tightening, and it is the only case in which
        /// bForceDropShadows draws shadows.
        /// </summary>
        public int GetFontSpacingAdjustment(EvlatroSpriteFont ssf)
        {
            int spacingAdj = 0;

            if(ssf==fontNyala18)
            {
                spacingAdj = 4;
            }
            else if (ssf == fontNyala24)
            {
                spacingAdj = 4;
            }
            else if (ssf == fontNyala30)
            {
                spacingAdj = 5;
            }
            else if (ssf == fontNyala48)
            {
                spacingAdj = 5;
            }
            else if (ssf == fontXarHighlight30)
            {
                spacingAdj = 4;
            }
            else if (ssf == fontXarNormal30)
            {
                spacingAdj = 4;
            }
            else if (ssf == fontStatsNumbers)
            {
                spacingAdj = 4;
            }
            else if (ssf == fontStatsTextOutline)
            {
                spacingAdj = 4;
            }
            else if (ssf == fontStatsText)
            {
                spacingAdj = 4;
            }

            return spacingAdj;
        }

        /// <summary>
        /// Draws the 96x96 shift-move marker 16 pixels up and left of the hero's smoothed position,
        /// so it spills 16 pixels beyond a 64-pixel tile on each side.
        /// </summary>
        public void DrawShiftArrows()
        {
            dmHero p = theGame.dungeonMans;
            int xDrawLocation = (int)((p.smoothMovement.vCurrentPosition.X - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int yDrawLocation = (int)((p.smoothMovement.vCurrentPosition.Y - fYScreenPosThisFrame) * fTileSizeThisFrame);
            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_shift_move"), xDrawLocation - 16, yDrawLocation - 16, 96, 96, false);
        }

        /// <summary>
        /// Draws the actor's sprite frame stretched by a padding that is rolled again on every
        /// call, plus iPulseBonus. The result is a border that jitters from frame to frame, and its
        /// brightness is also scaled by a random factor.
        /// </summary>
        public void DrawShimmeringBorderAroundActor(dmActor a, float xLocation, float yLocation, int iXVariance, int iPulseBonus, bool bReversed, Color drawColor)
        {
            dmSprite s = a.sprite;

            int paddingX = dmUtilities.RollDice("1d3+4") + iPulseBonus;
            int paddingY = dmUtilities.RollDice("1d3+4") +iPulseBonus;
            int xDrawLocation = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int yDrawLocation = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame);
            yDrawLocation += a.iVerticalOffsetFromBottomOfSprite;

            screenPosRect.X = xDrawLocation - paddingX;
            // The padded box is anchored to the bottom of the 64-pixel tile: the top is 64 minus
            // the sprite height above the tile's Y, then raised by the padding.
            screenPosRect.Y = yDrawLocation + 64 - s.Height - paddingY;
            screenPosRect.Width = s.Width;
            screenPosRect.Height = s.Height;
            screenPosRect.Width += paddingX * 2;
            screenPosRect.Height += paddingY * 2;

            textureRect.X = s.xLoc;
            textureRect.Y = s.yLoc;
            // iXVariance selects a frame to the right in the sheet, each one sprite width apart.
            textureRect.X += iXVariance * s.Width;
            textureRect.Width = s.Width;
            textureRect.Height = s.Height;

            drawColor *= (float)(dmUtilities.RandomDouble() * 0.2) + 0.8f;

            if (bReversed)
            {
                // Mirroring uses a negative source width starting 64 pixels further right, rather
                // than SpriteEffects.
                textureRect.X += 64;
                textureRect.Width *= -1;
            }


            float ffDepthLayer = 1f;
            if (bUseForcedDrawSortValue)
            {
                // Any forced sort value is ignored here; the border only switches from depth 1 to
                // 0.99.
                ffDepthLayer = 0.99f;
            }
            Vector2 texturePivot = new Vector2(0f, 0f);
            spriteBatch.Draw(texturesByID[s.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0f, texturePivot, SpriteEffects.None, ffDepthLayer); ;
        }


        /// <summary>
        /// Draws an enlarged copy of the actor's sprite that breathes with a sine of fSinVal, and
        /// draws it a second time after applying the shader pass when echoMonsterGlowEffect is the
        /// current effect. The glow depth is 0.002 above the given layer.
        /// </summary>
        public void DrawGlowyTileEffect(dmActor a, float xLocation, float yLocation, int iXVariance, bool bReversed, float fSinVal, Color drawColor, bool bMagic, float depthLayer)
        {
            int bUnderActor = 0;

            dmSprite s = a.sprite;

            depthLayer += 0.002f;
            // The base growth is 20% of the sprite's screen size, or a fixed 8 pixels for magic
            // glows. A non-zero fForcedGlowEffectScale replaces it and also dims the colour
            // slightly over the cycle.
            float fSizeBonusX = bMagic ? 8 : s.ScreenWidth * 0.2f;
            float fSizeBonusY = bMagic ? 8 : s.ScreenHeight * 0.2f;
            if(a.fForcedGlowEffectScale!=0)
            {
                fSizeBonusX = s.ScreenWidth * a.fForcedGlowEffectScale;
                fSizeBonusY = s.ScreenHeight * a.fForcedGlowEffectScale;
                drawColor = Color.Lerp(drawColor, drawColor * 0.9f, fSinVal % 6.28f);
            }

            int xDrawLocation = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int yDrawLocation = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame);
            // fSinVal is in cycles: 0.25 gives a sine of 1 and full growth, and 0.75 gives -1,
            // which shrinks the sprite below its normal size.
            float fSizePart = (float)Math.Sin(fSinVal * Math.PI * 2f);
            if (bUnderActor != 0)
            {
                fSizePart = 1f;
                depthLayer += 0.01f;
                yDrawLocation -= s.ScreenHeight / 2;
                yDrawLocation += a.iVerticalOffsetFromBottomOfSprite;
                yDrawLocation -= (int)fSizeBonusY;
            }

            float fSizeBonus = fSizePart * fSizeBonusX;
            // Keeps the glow centered on the tile. For example, with a 64-pixel sprite and a bonus
            // of 12, the X offset is 32 - 32 - 6 = -6.
            xDrawLocation += 32 - (int)(s.ScreenWidth * .5f) - (int)(fSizeBonus * .5f);

            if (bUnderActor == 0)
            {
                // The top edge rises by the same amount the height grows, so the glow stays
                // anchored to the tile bottom and the actor's vertical offset.
                yDrawLocation -= (int)(fSizeBonusY + fSizePart * fSizeBonusY);
                yDrawLocation += a.iVerticalOffsetFromBottomOfSprite;
                yDrawLocation += 64 - s.ScreenHeight;
            }

            screenPosRect.X = xDrawLocation;
            screenPosRect.Y = yDrawLocation;
            screenPosRect.Width = s.ScreenWidth + (int)fSizeBonus;
            screenPosRect.Height = s.ScreenHeight;
            screenPosRect.Height += (int)(fSizeBonusY + fSizePart * fSizeBonusY);

            textureRect.X = s.xLoc;
            textureRect.Y = s.yLoc;
            textureRect.X += iXVariance * s.Width;
            textureRect.Width = s.Width;
            textureRect.Height = s.Height;
            if (bReversed)
            {
                textureRect.X += s.Width;
                textureRect.Width *= -1;
            }

            Vector2 texturePivot = new Vector2(0f, 0f);
            spriteBatch.Draw(texturesByID[s.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0f, texturePivot, SpriteEffects.None, depthLayer);

            if( currentSpriteBatchFX == echoMonsterGlowEffect)
            {
                // The edge colour is set from the actor's glowEffectColor, not the drawColor
                // argument, before the pass is applied for the second draw.
                currentSpriteBatchFX.Parameters["edgeColor"].SetValue(a.glowEffectColor.ToVector4());
                currentSpriteBatchFX.CurrentTechnique.Passes[0].Apply();
            }
            spriteBatch.Draw(texturesByID[s.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0f, texturePivot, SpriteEffects.None, depthLayer);

        }

        /// <summary>
        /// Draws a terrain texture region at a caller-chosen sort value. While a menu is active,
        /// the caller's colour is replaced with one fixed opaque warm tint.
        /// </summary>
        public void DrawTerrainTextureToScrenCoordinates(int iTexture, Rectangle screenPosRect, Rectangle textureRect, float drawSortValue, Color _drawColor)
        {
            Color drawColor = bMenuActive ? new Color(224, 168, 148, 255) : _drawColor;
            Vector2 texturePivot = new Vector2(0f, 0f);

            spriteBatch.Draw(texturesByID[iTexture].Texture, screenPosRect, textureRect, drawColor, 0, texturePivot, SpriteEffects.None, drawSortValue);
            
        }
    }
}
