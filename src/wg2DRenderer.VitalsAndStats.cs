/*
 * Draws the player's vitals panel and the item cards shown over it. The panel is a tiled
 * background topped by a plate with the name, level and XP ribbon. Below that come health,
 * stamina, optional mana, ire and deadpulse rows, four groups of combat stats, coins, and in
 * inventory mode a paper doll of equipment slots. cymero_ui_DrawCreatureVitals lazily creates the
 * shared statsbag (vitalsBackpack) and records which optional bars exist, and the bar, stat and
 * doll helpers all read that statsbag, so it must run before them. Item cards are deferred:
 * CacheItemForDrawThisFrame stores one or two items during the frame, and
 * DrawCachedDisplayItemsThisFrame draws them in its own sprite batch, then clears the cache.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        ///---CALLED FROM EXTERN ENGINE CODE--------------------------

        //When drawing stats for an item via DrawCachedDisplayItemsThisFrame,
        //if the compare item == the primary item, only draw one card, since we're
        //not actually comparing
        public void DrawCachedDisplayItemsThisFrame()
        {
            // Opens its own batch and closes it below, so unlike the helpers further down it must
            // be called while no other batch is open.
            BeginSpriteBatch();
            //help players know what's going on if we're in a mode where they're trying to select target item for effect
            if (dmUtilities.theGame.bSelectInventoryItemForEffectMode && theGame.bSelectInventoryItemForEffectMode && !string.IsNullOrEmpty(theGame.strActiveEffectInfo))
            {
                // The banner is measured in 32-pixel tiles with a 32-pixel margin each side, e.g.
                // a 1280-wide window gives (1280 - 64) / 32 = 38 tiles, two tiles tall.
                DrawParchmentBox(32, 0, (int)(fWindowXSize - 64) / 32, 2);
                SetActiveFont(fontNyala24);
                DrawStringCentered(theGame.strActiveEffectInfo, new Vector2(fWindowXSize / 2, 16), Color.White);
            }

            //draw any cached items for this frame
            if (cachedDrawItem_Primary != null)
            {
                // DrawItemWithInfo returns the Y just below the card it drew, so a compare card
                // stacks directly under the primary card in the same column.
                int iDrawXLoc = GetXValueJustRightOfSkillBars();
                int iNextItemYValue = DrawItemWithInfo(iDrawXLoc, itemCardYDefault, cachedDrawItem_Primary, true, cachedDrawItem_Compare);
                // Reference comparison: when the same object was cached as both primary and
                // compare, only one card is drawn.
                if ((cachedDrawItem_Compare != null) && (cachedDrawItem_Compare != cachedDrawItem_Primary))
                {
                    DrawItemWithInfo(iDrawXLoc, iNextItemYValue, cachedDrawItem_Compare, true, cachedDrawItem_Primary);
                }
            }
            EndSpriteBatch();
            //reset
            cachedDrawItem_Primary = null;
            // Clearing after every draw means a card appears only on frames where some code caches
            // it again before this method runs.
            cachedDrawItem_Compare = null;
        }

        //create cached draw calls so we only make them when a message comes through while a card
        //is actively on-screen
        public void CacheItemForDrawThisFrame(dmItem primary)
        {
            // Leaves the compare slot as it is, so a compare item cached earlier in the same frame
            // is still drawn alongside this one.
            cachedDrawItem_Primary = primary;
        }

        /// <summary>
        /// Sets both slots; passing the same item twice draws a single card, per the reference
        /// check above.
        /// </summary>
        public void CacheItemForDrawThisFrame(dmItem primary, dmItem compare)
        {
            cachedDrawItem_Primary = primary;
            cachedDrawItem_Compare = compare;
        }

        //vitals backpack
        private void cymero_ui_DrawSingleStatOnBackpackBar(string strStatName, int iStatValue, Vector2 vDrawLoc,
            Color statDrawColor, bool bDrawFaded)
        {
            // Faded values are drawn at alpha 64; -1 is passed otherwise, the same value used as
            // the default forced alpha of the fancy-bar helper.
            int ialpha = (bDrawFaded) ? 64 : -1;
            // The "X" format prints uppercase hexadecimal, e.g. 255 becomes "FF"; the empty format
            // prints plain decimal.
            string strHexFormat = (theGame.bHexMode) ? "X" : "";
            SetActiveFont(fontStatsTextOutline);
            DrawString(strStatName, vDrawLoc, Color.Beige, false, ialpha);
            SetActiveFont(fontStatsNumbers);
            // The number uses a different font from the label and is nudged 6 pixels left and 4 up
            // from the label position.
            DrawString(iStatValue.ToString(strHexFormat), new Vector2(vDrawLoc.X - 6, vDrawLoc.Y - 4), statDrawColor, true, ialpha);
        }

        /// <summary>
        /// Draws four headed groups, HIT, DAMAGE, DEFENSE and STATS, with a left column 40 pixels
        /// in and a right column 150 pixels in. From a start Y of y0, headers land at y0, y0+48,
        /// y0+106 and y0+164. Value rows land at y0+22, y0+70/+90, y0+128/+148 and y0+190/+210.
        /// </summary>
        private void cymero_ui_DrawCoreStatsOnBackpackBar(Vector2 vStatStringStart)
        {
            statsbag vb = vitalsBackpack;
            dmCreature target = theGame.dungeonMans;
            CachedBattleData btlData = target.GetBattleData();
            SetActiveFont(fontStatsText);
            // Each header is centred (statbar width - 32) / 2 pixels right of the start, e.g. a
            // 300-wide empty statbar centres it 134 pixels in.
            cymero_ui_DrawFancyBarAroundString(vStatStringStart, new Vector2(vStatStringStart.X + (vb.spriteStatbarEmpty.Width - 32) / 2, vStatStringStart.Y), "HIT", Color.Black);
            Vector2 vLineUp = vStatStringStart;
            Vector2 vDrawLoc = vLineUp; vDrawLoc.X += 40; vDrawLoc.Y += 22;
            Vector2 vDrawLocB = vLineUp; vDrawLocB.X += 150; vDrawLocB.Y += 22;
            cymero_ui_DrawSingleStatOnBackpackBar("Melee", btlData.iMeleeHit, vDrawLoc, EvlatroColor.Orange, false);
            // Ranged hit is drawn faded when nothing is in the ranged slot.
            cymero_ui_DrawSingleStatOnBackpackBar("Ranged", btlData.iRangedHit, vDrawLocB, EvlatroColor.Orange, !(target.equippedItems[(int)ESlot.ES_Ranged] != null));
            vStatStringStart.Y += 48;
            SetActiveFont(fontStatsText);
            cymero_ui_DrawFancyBarAroundString(vStatStringStart, new Vector2(vStatStringStart.X + (vb.spriteStatbarEmpty.Width - 32) / 2, vStatStringStart.Y), "DAMAGE", Color.Black);
            vDrawLoc.Y += 48; vDrawLocB.Y += 48;
            cymero_ui_DrawSingleStatOnBackpackBar("Melee", btlData.iMainHandAverageDamage, vDrawLoc, Color.Crimson, false);
            // Off-hand damage is faded unless the off-hand slot holds a dmWeapon, so a non-weapon
            // there still counts as empty for this stat.
            cymero_ui_DrawSingleStatOnBackpackBar("Off Hand", btlData.iOffHandAverageDamage, vDrawLocB, Color.Crimson, !(target.equippedItems[(int)ESlot.ES_OffHand] != null && (target.equippedItems[(int)ESlot.ES_OffHand] is dmWeapon)));
            vDrawLoc.Y += 20; vDrawLocB.Y += 20;
            cymero_ui_DrawSingleStatOnBackpackBar("Spellpower", btlData.iSpellPower, vDrawLoc, Color.Crimson, false);
            cymero_ui_DrawSingleStatOnBackpackBar("Ranged", btlData.iRangedAverageDamage, vDrawLocB, Color.Crimson, !(target.equippedItems[(int)ESlot.ES_Ranged] != null));
            vStatStringStart.Y += 58;
            SetActiveFont(fontStatsText);
            cymero_ui_DrawFancyBarAroundString(vStatStringStart, new Vector2(vStatStringStart.X + (vb.spriteStatbarEmpty.Width - 32) / 2, vStatStringStart.Y), "DEFENSE", Color.Black);
            vDrawLoc.Y += 38; vDrawLocB.Y += 38;
            cymero_ui_DrawSingleStatOnBackpackBar("Dodge", btlData.iDodge, vDrawLoc, Color.ForestGreen, false);
            cymero_ui_DrawSingleStatOnBackpackBar("Armor", btlData.iArmor, vDrawLocB, Color.ForestGreen, false);
            vDrawLoc.Y += 20; vDrawLocB.Y += 20;
            // Block and parry are faded whenever the creature reports it cannot use them,
            // regardless of the numbers shown.
            cymero_ui_DrawSingleStatOnBackpackBar("Block", btlData.iBlock, vDrawLoc, Color.ForestGreen, !target.CanBlock());
            cymero_ui_DrawSingleStatOnBackpackBar("Parry", btlData.iParry, vDrawLocB, Color.ForestGreen, !target.CanParry());
            vStatStringStart.Y += 58;
            SetActiveFont(fontStatsText);
            cymero_ui_DrawFancyBarAroundString(vStatStringStart, new Vector2(vStatStringStart.X + (vb.spriteStatbarEmpty.Width - 32) / 2, vStatStringStart.Y), "STATS", Color.Black);
            vDrawLoc.Y += 42; vDrawLocB.Y += 42;
            // The four attribute values come from currentStats rather than from the cached battle
            // data used above.
            cymero_ui_DrawSingleStatOnBackpackBar("Stremf", target.currentStats[(int)CharacterStat.STAT_Stremf], vDrawLoc, Color.RoyalBlue, false);
            cymero_ui_DrawSingleStatOnBackpackBar("Cyriro", target.currentStats[(int)CharacterStat.STAT_Cyriro], vDrawLocB, Color.RoyalBlue, false);
            vDrawLoc.Y += 20; vDrawLocB.Y += 20;
            cymero_ui_DrawSingleStatOnBackpackBar("Skills", target.currentStats[(int)CharacterStat.STAT_Skills], vDrawLoc, Color.RoyalBlue, false);
            cymero_ui_DrawSingleStatOnBackpackBar("Science", target.currentStats[(int)CharacterStat.STAT_Science], vDrawLocB, Color.RoyalBlue, false);
        }

        /// <summary>
        /// Lays out the panel bottom-up from bottomLeft, then draws it top-down. Both modes run it,
        /// and in inventory or select-for-effect mode it stretches the panel and adds the paper
        /// doll. The previous active font is restored at the end.
        /// </summary>
        private void cymero_ui_DrawCreatureVitals(dmCreature target, Vector2 bottomLeft)
        {
            // Created on first use; every helper in this file reads vitalsBackpack, so they depend
            // on this having run at least once.
            if (vitalsBackpack == null)
            {
                vitalsBackpack = new statsbag();
            }
            bool bInventoryMode = false;
            if (theGame.bInventoryMode || theGame.bSelectInventoryItemForEffectMode)
                bInventoryMode = true;
            // The statsbag is reused across frames; its positions and bar flags are overwritten
            // here on every call.
            statsbag vb = vitalsBackpack;
            vb.bottomLeft = bottomLeft;
            vb.topLeft.X = bottomLeft.X;
            // The top starts at the bottom edge, then moves up 200 pixels (or is set to -2 in
            // inventory mode). It moves up further by the height of each optional bar below, even
            // in inventory mode.
            vb.topLeft.Y = bottomLeft.Y;//if the game is in inventory mode, fill the screen with the inventory
            EvlatroSpriteFont oldFont = activeFont;//set up fonts for drawing
            SetActiveFont(fontVerdana18);
            vb.topLeft.Y -= 200;
            if (bInventoryMode) vb.topLeft.Y = -2;
            int iVitalsPosOffset = 2;
            //expand from topleft... for now, leave all ranked bars present-- because they'll be easier to dynamically show and hide without shifting things around more
            if (target.maxMana != 0)
            {
                // These flags are what cymero_ui_DrawVitalBars checks, so they must be set before
                // that call later in this method.
                vb.bHasMana = true;
                vb.topLeft.Y -= vb.spriteMana.Height;
                iVitalsPosOffset++;
            }
            else
            {
                vb.bHasMana = false;
            }

            if (target.maxIre != 0)
            {
                vb.bHasIre = true;
                vb.topLeft.Y -= vb.spriteIre.Height;
                iVitalsPosOffset++;
            }
            else
            {
                vb.bHasIre = false;
            }
            // Unlike mana and ire, the deadpulse row depends on a method call rather than a
            // nonzero maximum.
            if (target.HasDeadpulses())
            {
                vb.bHasDeadpulses = true;
                vb.topLeft.Y -= vb.spriteDeadpulses.Height;
                iVitalsPosOffset++;
            }
            else
            {
                vb.bHasDeadpulses = false;
            }

            //draw backpack
            Rectangle destRect = new Rectangle((int)vb.topLeft.X, (int)vb.topLeft.Y + 40, vb.spriteBagBack.Width, (int)fWindowYSize - 70 - (int)vb.topLeft.Y);
            // The whole bag-back sprite is tiled over a rectangle starting 40 pixels below the top
            // and ending 70 pixels above the window bottom. For example, a 720-high window with
            // top 400 gives a 250-pixel-tall area starting at 440.
            Rectangle sourceRect = new Rectangle(vb.spriteBagBack.xLoc, vb.spriteBagBack.yLoc, vb.spriteBagBack.Width, vb.spriteBagBack.Height);
            Texture2D tex = texturesByID[vb.spriteBagBack.iTextureID].Texture;
            TileTextureOverArea(tex, sourceRect, destRect);

            Vector2 vStartingUpperBarPosition = vb.topLeft;
            Vector2 vStartingpCondPosition = vStartingUpperBarPosition;
            // Vital bars start 92 pixels below the top normally, or 468 in inventory mode, which
            // leaves room for the paper doll drawn between the plate and the bars.
            int iBottomAreaVerticalOffset = 92;
            if (bInventoryMode)
            {
                vStartingUpperBarPosition.Y = -2;
                iBottomAreaVerticalOffset = 468;
                // In inventory mode the condition text sits near the window bottom and is bounded
                // 12 pixels left of the panel. Otherwise it sits 18 pixels above the panel top and
                // is bounded 12 pixels from the window's right edge.
                vStartingpCondPosition.Y = (int)fWindowYSize - 12;
                cymero_ui_DrawConditionText(vStartingpCondPosition, (int)vStartingUpperBarPosition.X - 12);
            }
            else
            {
                vStartingpCondPosition.Y -= 18;
                cymero_ui_DrawConditionText(vStartingpCondPosition, (int)fWindowXSize - 12);
            }
            //upper bar representing core char data
            cymero_ui_DrawStatsBagTop(vStartingUpperBarPosition, theGame.dungeonMans, 300, vb);
            // The doll is drawn 18 pixels right of and 96 pixels below the top plate, after the
            // plate and before the bars.
            if (bInventoryMode)
            {
                //draw paper doll
                cymero_ui_DrawPaperDoll(new Vector2(vStartingUpperBarPosition.X + 18, vStartingUpperBarPosition.Y + 96), theGame.dungeonMans);
            }
            //set up for vitals bars
            SetActiveFont(fontStatsNumbers);
            // The returned point is just below the last bar drawn, so the stat groups follow
            // however many optional bars were shown.
            Vector2 vStatStartPos = cymero_ui_DrawVitalBars(theGame.dungeonMans, vb, iBottomAreaVerticalOffset);
            vStatStartPos.X += 16;

            //draw stats
            cymero_ui_DrawCoreStatsOnBackpackBar(vStatStartPos);
            // The bottom sprite is placed so its lower edge sits exactly on bottomLeft.Y.
            DrawSpriteToScreenCoordinates(vb.spriteBagBottom, (int)vb.bottomLeft.X, (int)vb.bottomLeft.Y - vb.spriteBagBottom.Height, vb.spriteBagBottom.Width, vb.spriteBagBottom.Height);
            //coins, just for players
            dmHero tgt2 = target as dmHero;
            // Coins are drawn only when the target is a dmHero; other creatures skip this block.
            if (tgt2 != null)
            {
                //get player's actual coin values
                int iCopperAmt = tgt2.GetCurrency(CoinType.CT_COPPER);
                int iSilverAmt = tgt2.GetCurrency(CoinType.CT_SILVER);
                int iGoldAmt = tgt2.GetCurrency(CoinType.CT_GOLD);
                string hexFormat = (dmUtilities.theGame.bHexMode) ? "X" : "";
                string ziCopperAmt = iCopperAmt.ToString(hexFormat);
                string ziSilverAmt = iSilverAmt.ToString(hexFormat);
                string ziGoldAmt = iGoldAmt.ToString(hexFormat);

                #region RightAlignedPlanB
                //draw currency, right-aligned, drawing the copper first
                Vector2 vCurrencyDrawPosition = new Vector2(vb.bottomLeft.X + 206, vb.bottomLeft.Y - 32);
                // Copper is drawn at a fixed spot 206 pixels right of the panel edge and 32 above
                // its bottom, with no coin icon here. Silver and gold are then placed leftward
                // from it.
                DrawString(ziCopperAmt, vCurrencyDrawPosition, Color.White); //we know copper will always be two digits at most
                //now draw silver, then gold, moving leftward every time
                if (iSilverAmt > 0)
                {
                    // Silver's icon goes 84 pixels left of the copper text and its number 26
                    // pixels right of the icon, so the silver number starts 58 pixels left of
                    // copper.
                    vCurrencyDrawPosition.X -= 84;
                    DrawSpriteToScreenCoordinates(vb.spriteSilverCoin, (int)vCurrencyDrawPosition.X, (int)vCurrencyDrawPosition.Y + 3, vb.spriteSilverCoin.Width, vb.spriteSilverCoin.Height);
                    vCurrencyDrawPosition.X += 26;
                    DrawString(ziSilverAmt, vCurrencyDrawPosition, Color.White);
                }
                if (iGoldAmt > 0)
                {
                    //measure the decimal string to know how wide the output is
                    string nonUniMSGOutput = iGoldAmt.ToString();
                    // Width is measured from the decimal string even in hex mode, so spacing does
                    // not change when hex is on.
                    Vector2 vOutMin = activeFont.MeasureString(nonUniMSGOutput);
                    // Gold moves left from wherever the previous amount was drawn (silver if
                    // shown, otherwise copper) by its width plus 32. For example, a 30-pixel-wide
                    // amount lands 62 pixels further left, with its icon 25 pixels left of that.
                    vCurrencyDrawPosition.X -= vOutMin.X + 32;
                    DrawString(ziGoldAmt, vCurrencyDrawPosition, Color.White);
                    DrawSpriteToScreenCoordinates(vb.spriteGoldCoin, (int)vCurrencyDrawPosition.X - 25, (int)vCurrencyDrawPosition.Y + 3, vb.spriteGoldCoin.Width, vb.spriteGoldCoin.Height);
                }
                #endregion
            }
            // Restores the font saved on entry; the calls above switch fonts several times.
            SetActiveFont(oldFont); //reset active font
        }

        private void cymero_ui_DrawConditionText(Vector2 vStartPos, int iXBoundary)
        {
            // Always describes the player, whatever creature the vitals panel was called for.
            DrawConditionText(theGame.dungeonMans, vStartPos, iXBoundary);
        }

        /// <summary>
        /// Draws the top plate: name, level, a partially filled XP ribbon with its numbers, and the
        /// unleashed rank when there is one.
        /// </summary>
        private void cymero_ui_DrawStatsBagTop(Vector2 vTopLeft, dmCreature target, int width, statsbag vb)
        {
            string strHexFormat = (dmUtilities.theGame.bHexMode) ? "X" : "";
            DrawSpriteToScreenCoordinates(vb.spriteBagTop, (int)vTopLeft.X, (int)vTopLeft.Y, vb.spriteBagTop.Width, vb.spriteBagTop.Height);
            //draw target name, centered on bag top's surface
            int iNameStringHorizCenter = (int)activeFont.MeasureString(target.Name).X / 2;
            DrawString(target.Name, new Vector2(vTopLeft.X + (vb.spriteBagBack.Width/2) - iNameStringHorizCenter, vTopLeft.Y + 24), Color.Black);

            //draw level underneath
            int iXOffsetUnleashedRank = (target.iLevel < kMaxStoredGlyphs)? 219 : 216;
            DrawString(target.iLevel.ToString(strHexFormat), vTopLeft + new Vector2(iXOffsetUnleashedRank, 61), Color.Black);

            //draw xp bar
            int currxp; int nextxp;
            float fPercentForBarWidth = theGame.GetPercentXPTowardNextLevel(out currxp, out nextxp);
            Rectangle bgRect = new Rectangle(vb.spriteXPRibbon.xLoc, vb.spriteXPRibbon.yLoc, vb.spriteXPRibbon.Width, vb.spriteXPRibbon.Height);
            int iBarMaxDim = vb.spriteXPRibbon.Width;
            // The source is the rightmost part of the ribbon sprite and is drawn left-aligned. For
            // example, a 200-wide ribbon at 25% uses source X + 150 with width 50 and draws 50
            // pixels at the plate's left offset of 22.
            bgRect.X += (int)((1.0f - fPercentForBarWidth) * iBarMaxDim);
            bgRect.Width = (int)(fPercentForBarWidth * iBarMaxDim);
            Rectangle destination2 = new Rectangle((int)vTopLeft.X + 22, (int)vTopLeft.Y + 40, vb.spriteXPRibbon.Width, vb.spriteXPRibbon.Height);
            destination2.Width = bgRect.Width;
            spriteBatch.Draw(texturesByID[vb.spriteXPRibbon.iTextureID].Texture, destination2, bgRect, Color.White);
            // Shows current and next-level XP in the same hex or decimal mode as the level.
            string strXPMinMax = currxp.ToString(strHexFormat) + "/" + nextxp.ToString(strHexFormat);
            iNameStringHorizCenter = (int)activeFont.MeasureString(strXPMinMax).X / 2;
            DrawString(strXPMinMax, new Vector2(vTopLeft.X + (vb.spriteBagBack.Width / 2) - iNameStringHorizCenter, vTopLeft.Y + 40), Color.White);

            //unleashed rank
            int iUnleashedRank = target.GetUnleashedRank();
            // Nothing is drawn for rank zero or below; when shown, the font is left as
            // fontStatsNumbers, which the caller sets again anyway before drawing bars.
            if (iUnleashedRank > 0)
            {
                SetActiveFont(fontStatsNumbers);
                string strAbovePrimaryPlane = "^U";
                DrawString(strAbovePrimaryPlane, vTopLeft + new Vector2(36, 58), Color.White);
                string strUnleashedNextRankRequirement = "^l" + iUnleashedRank.ToString() + "^7";
                DrawString(strUnleashedNextRankRequirement, vTopLeft + new Vector2(60, 54), Color.White);
            }
        }

        //VITALS-RELATED STUFF
        private Vector2 cymero_ui_DrawVitalBars(dmCreature target, statsbag vb, int iStartingYOffsetFromTop)
        {
            //expand downwards
            int ySizeHolder = iStartingYOffsetFromTop;
            float fPercentage = 1.0f;
            // The fraction is computed before the hide check so the normal branch can use it; the
            // hidden branch overwrites it with a full bar.
            fPercentage = target.health / (float)target.maxHealth;
            int iLocHolder = dmPay2Lose.GetModifier(EPay2LoseModifiers.hide_hero_health);
            // A positive modifier shows a full bar and passes -1/-1, which makes
            // cymero_ui_DrawSingleVitalsBar print replacement text instead of numbers.
            if (iLocHolder > 0)
            {
                fPercentage = 1.0f;
                cymero_ui_DrawSingleVitalsBar(vb.spriteHealth, new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + ySizeHolder), fPercentage, -1, -1);
            }
            else
            {
                // Shield data, if any, travels as a Vector2 whose X is the remaining shield and Y
                // the full shield.
                Vector2? a = target.GetHealthShieldValueAndMax();
                cymero_ui_DrawSingleVitalsBar(vb.spriteHealth, new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + ySizeHolder), fPercentage, target.health, target.maxHealth, a);
            }
            // Every row advances by the health sprite's height, not its own sprite's, so all rows
            // share one pitch.
            ySizeHolder += vb.spriteHealth.Height;
            fPercentage = target.stamina / (float)target.maxStamina;
            cymero_ui_DrawSingleVitalsBar(vb.spriteStamina, new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + ySizeHolder), fPercentage, target.stamina, target.maxStamina);
            ySizeHolder += vb.spriteHealth.Height;
            if (vb.bHasMana)
            {
                fPercentage = target.mana / (float)target.maxMana;
                cymero_ui_DrawSingleVitalsBar(vb.spriteMana, new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + ySizeHolder), fPercentage, target.mana, target.maxMana);
                ySizeHolder += vb.spriteHealth.Height;
            }
            if (vb.bHasIre)
            {
                fPercentage = target.ireValue / target.maxIre;
                // While raging, a translucent copy of the ire bar is drawn behind it with random
                // offsets each frame, making it shake.
                if (target.bIsRaging)
                {
                    dmSprite vitalSprite = vb.spriteIre;
                    Rectangle drawSourceA = new Rectangle(vitalSprite.xLoc, vitalSprite.yLoc, vitalSprite.Width, vitalSprite.Height);
                    Rectangle drawDestA = drawSourceA; drawDestA.X = (int)(vb.topLeft.X + 6); drawDestA.Y = (int)(vb.topLeft.Y + ySizeHolder);
                    // By dice notation these give 5 to 8 pixels horizontally and 5 to 12
                    // vertically.
                    int iXShake = dmUtilities.RollDice("1d4+4");
                    int iYShake = dmUtilities.RollDice("1d8+4");
                    drawDestA.X -= iXShake; drawDestA.Y -= iYShake;
                    // Width grows by twice the X shake, so the copy stays centred horizontally.
                    // Height grows by only the Y shake while the copy also moves up by it, so its
                    // bottom edge stays level with the bar. For example, 6 and 9 move it 6 left
                    // and 9 up and enlarge it by 12 and 9.
                    drawDestA.Width = drawSourceA.Width + iXShake * 2; drawDestA.Height = drawSourceA.Height + iYShake;
                    spriteBatch.Draw(texturesByID[vb.spriteIre.iTextureID].Texture, drawDestA, drawSourceA, new Color(192, 128, 128, 64));
                }
                cymero_ui_DrawSingleVitalsBar(vb.spriteIre, new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + ySizeHolder), fPercentage, (int)target.ireValue, (int)target.maxIre);
                ySizeHolder += vb.spriteHealth.Height;
            }
            if (vb.bHasDeadpulses)
            {
                // The frame shows six skull slots; skulls for the current count are drawn over it.
                DrawSpriteToScreenCoordinates(vb.spriteDeadpulses, (int)vb.topLeft.X + 6, (int)vb.topLeft.Y + ySizeHolder, vb.spriteDeadpulses.Width, vb.spriteDeadpulses.Height);
                //Draw a cover over one skull in the base frame to indicate that we're not starting with six
                if (target.GetMaxDeadpulses() < 6)
                {
                    // The cover at X+196 matches the sixth skull position, since 46 + 5 × 30 =
                    // 196.
                    DrawSpriteToScreenCoordinates(vb.spriteHideLastDeadpulse, (int)vb.topLeft.X + 196, (int)vb.topLeft.Y + ySizeHolder + 3, vb.spriteHideLastDeadpulse.Width, vb.spriteHideLastDeadpulse.Height);
                }
                for (int iPlaceholder = 0; iPlaceholder < target.GetDeadpulses(); iPlaceholder++)
                {
                    // Skulls run left to right 30 pixels apart, e.g. three deadpulses draw at
                    // X+46, X+76 and X+106.
                    DrawSpriteToScreenCoordinates(vb.spriteSkull, (int)vb.topLeft.X + 46 + (iPlaceholder * 30), (int)vb.topLeft.Y + ySizeHolder + 3, vb.spriteSkull.Width, vb.spriteSkull.Height);
                }
                ySizeHolder += vb.spriteHealth.Height;
            }
            // Returns the left edge of the bars and the Y just below the last row, which the
            // caller uses to start the stat groups.
            return new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + ySizeHolder);
        }

        //helper func to draw a given vitals bar in a custom frame 
        public void cymero_ui_DrawColoredVitalBarAnywhere(dmSprite vitalSprite, Rectangle drawRect, float fPercentage, int iCurrent, int iMax)
        {
            // Reads the shared statsbag, so it needs cymero_ui_DrawCreatureVitals to have run at
            // least once.
            statsbag vb = vitalsBackpack;
            //background
            Rectangle source = new Rectangle(vb.spriteStatbarEmpty.xLoc, vb.spriteStatbarEmpty.yLoc, vb.spriteStatbarEmpty.Width, vb.spriteStatbarEmpty.Height);
            // The background is stretched to fill drawRect, whatever the sprite's own size.
            spriteBatch.Draw(texturesByID[vb.spriteStatbarEmpty.iTextureID].Texture, drawRect, source, Color.White);
            //fill
            source.X = vitalSprite.xLoc; source.Y = vitalSprite.yLoc;
            source.Width = (int)(vitalSprite.Width * fPercentage);
            spriteBatch.Draw(texturesByID[vitalSprite.iTextureID].Texture, drawRect, source, Color.White);
            // foreground
            string outString = iCurrent.ToString() + "/" + iMax.ToString();
            // Values here are always decimal, unlike the backpack bars, which follow hex mode.
            DrawStringCentered(outString, new Vector2(drawRect.X + drawRect.Width / 2, drawRect.Y + drawRect.Height / 2), Color.White);
        }

        //helper func to draw a given vitals bar
        private void cymero_ui_DrawSingleVitalsBar(dmSprite vitalSprite, Vector2 vTopLeft, float fPercentage, int iCurrent, int iMax, Vector2? vShieldInfo = null)
        {
            // Draws three layers at the sprite's native size: the empty background, the fill, then
            // the frame, with the value text on top. Passing -1 for both current and max switches
            // the text to a hidden-health message.
            statsbag vb = vitalsBackpack;
            //background
            Rectangle source = new Rectangle(vb.spriteStatbarEmpty.xLoc, vb.spriteStatbarEmpty.yLoc, vb.spriteStatbarEmpty.Width, vb.spriteStatbarEmpty.Height);
            Rectangle dest = source;
            dest.X = (int)vTopLeft.X; dest.Y = (int)vTopLeft.Y;
            spriteBatch.Draw(texturesByID[vb.spriteStatbarEmpty.iTextureID].Texture, dest, source, Color.White);
            //fill
            source.X = vitalSprite.xLoc; source.Y = vitalSprite.yLoc;
            source.Width = (int)(vitalSprite.Width * fPercentage);
            // The destination is narrowed with the source, so the fill is clipped rather than
            // stretched, e.g. a 200-wide sprite at 0.4 shows 80 pixels.
            dest.Width = source.Width;
            spriteBatch.Draw(texturesByID[vitalSprite.iTextureID].Texture, dest, source, Color.White);
            //foreground
            source = new Rectangle(vb.spriteStatbarFrame.xLoc, vb.spriteStatbarFrame.yLoc, vb.spriteStatbarFrame.Width, vb.spriteStatbarFrame.Height);
            dest = source;
            dest.X = (int)vTopLeft.X; dest.Y = (int)vTopLeft.Y;
            spriteBatch.Draw(texturesByID[vb.spriteStatbarFrame.iTextureID].Texture, dest, source, Color.White);
            string strMasqueradeFaceThickShell;
            int iValueOut;
            // Both values must be -1 for the hidden path; any other pair is printed as numbers.
            if (iCurrent == -1 && iMax == -1)
            {
                // The message comes from the player's script variable, with a fixed fallback when
                // it is unset.
                strMasqueradeFaceThickShell = theGame.dungeonMans.GetScriptVar("hidden_health_string");
                if (strMasqueradeFaceThickShell == null)
                {
                    strMasqueradeFaceThickShell = "I'm good.";
                }
                // Text is centred on the vital sprite's width, not on the frame's.
                iValueOut = (int)activeFont.MeasureString(strMasqueradeFaceThickShell).X / 2;
                DrawString(strMasqueradeFaceThickShell, new Vector2(vTopLeft.X + (vitalSprite.Width / 2 - iValueOut), vTopLeft.Y), Color.White);
                return;
            }
            else
            {
                string strHexFormat = (dmUtilities.theGame.bHexMode) ? "X" : "";
                strMasqueradeFaceThickShell = iCurrent.ToString(strHexFormat) + "/" + iMax.ToString(strHexFormat);
                // Shield text is added only while shield remains, so an empty or absent shield
                // leaves the plain "current/max" text.
                if (vShieldInfo != null && vShieldInfo.Value.X > 0)
                {
                    string shieldLabelString = "^2";
                    int shieldArmorRemaining = (int)vShieldInfo.Value.X;
                    int shieldArmorFull = (int)vShieldInfo.Value.Y;
                    if(shieldArmorFull >= shieldArmorRemaining)
                    {
                        // Integer halving sets the label switch point, e.g. a full shield of 100
                        // switches below 50 and one of 101 also below 50.
                        if (shieldArmorRemaining < shieldArmorFull / 2)
                        {
                            shieldLabelString = "^l";
                        }
                        strMasqueradeFaceThickShell = shieldLabelString+"Shield: " + shieldArmorRemaining.ToString() +"/"+ shieldArmorFull.ToString() + "^7 HP: " + strMasqueradeFaceThickShell;
                    }
                    else
                    {
                        // When the remaining shield exceeds its full value, only the remaining
                        // amount is shown, with no maximum.
                        strMasqueradeFaceThickShell = shieldLabelString + "Shield: "+shieldArmorRemaining.ToString() + "^7 HP: " + strMasqueradeFaceThickShell;
                    }
                }
                iValueOut = (int)activeFont.MeasureString(strMasqueradeFaceThickShell).X / 2;
                DrawString(strMasqueradeFaceThickShell, new Vector2(vTopLeft.X + (vitalSprite.Width / 2 - iValueOut), vTopLeft.Y), Color.White);
            }
        }

        /// <summary>
        /// Draws a label centred on vDesiredBarCenter with an ornament on each side. It uses the
        /// paper-doll texture, which it loads if missing or disposed.
        /// </summary>
        private void cymero_ui_DrawFancyBarAroundString(Vector2 vBarStart, Vector2 vDesiredBarCenter, string strMsg, Color drawColor, int iForcedAlpha = -1)
        {
            statsbag vb = vitalsBackpack;
            if (vb.paperDollTex == null || vb.paperDollTex.IsDisposed)
            {
                vb.paperDollTex = GetTextureByName("textures/cymero_paper_doll").Texture;
            }
            // Twice the distance from the start to the centre, used to mirror the second ornament
            // about the centre.
            float fStringCenterX = (vDesiredBarCenter.X - vBarStart.X) * 2;
            // The X returned by DrawStringCentered, relative to the bar start, becomes the width
            // of both ornaments.
            float fBarRightX = DrawStringCentered(strMsg, vDesiredBarCenter, drawColor, iForcedAlpha).X - vBarStart.X;
            Rectangle dest = new Rectangle((int)vBarStart.X, (int)vBarStart.Y + 6, (int)fBarRightX, 12);
            Rectangle source = new Rectangle(3, 926, 90, 12);
            spriteBatch.Draw(vb.paperDollTex, dest, source, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
            // Places the flipped ornament so its right edge mirrors the bar start about the
            // centre. For example, with start 100, centre 234 and width 100, it spans 268 to 368,
            // and 368 mirrors 100 about 234.
            dest.X = (int)(vBarStart.X + fStringCenterX - fBarRightX);
            spriteBatch.Draw(vb.paperDollTex, dest, source, Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
        }

        /// <summary>
        /// Draws the body and every equipment slot. Each slot is registered as a drag-and-drop
        /// frame on every call, and the focused slot is highlighted, with its item queued as a
        /// card.
        /// </summary>
        private void cymero_ui_DrawPaperDoll(Vector2 vDollStart, dmCreature target)
        {
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;
            statsbag vb = vitalsBackpack;
            // Same lazy load as the fancy-bar helper; both share vb.paperDollTex.
            if (vb.paperDollTex == null || vb.paperDollTex.IsDisposed)
            {
                vb.paperDollTex = GetTextureByName("textures/cymero_paper_doll").Texture;
            }
            Rectangle dest = new Rectangle((int)vDollStart.X, (int)vDollStart.Y, vb.manRect.Width, vb.manRect.Height);
            spriteBatch.Draw(vb.paperDollTex, dest, vb.manRect, Color.White);

            // Cleared before the loop so it stays null unless the focused slot holds an item this
            // frame.
            theGame.ContextSensitiveMenu.mouseoveritem = null;

            for (int i = 0; i < (int)ESlot.kMaxItemLocations; i++)
            {
                Vector2 dollcord = dollPositions[i].vOffset + vDollStart;
                Vector2 vDrawingSize = dollPositions[i].vDrawSize;
                dest = new Rectangle((int)dollcord.X, (int)dollcord.Y, (int)vDrawingSize.X, (int)vDrawingSize.Y);
                spriteBatch.Draw(vb.paperDollTex, dest, vb.dollSlotRect, Color.White);
                // Slots are identified by name from the slot enum, giving one name per slot index.
                ui_mouseFrame_DragAndDrop dollslot = (ui_mouseFrame_DragAndDrop)theUIFrames.AddFrame((int)dollcord.X, (int)dollcord.Y, (int)vDrawingSize.X, (int)vDrawingSize.Y, 3, "paperdoll_" + ((ESlot)i).ToString(), true);
                dmItem item = (dmItem)theGame.dungeonMans.equippedItems[i];
                // Empty slots keep a frame for dropping onto but draw no icon; only filled slots
                // get an icon and the contained item.
                dollslot.bShouldDraw = false;
                dollslot.paperDollSlot = (ESlot)i;
                // The callback lets the frame manager drop these frames once the game leaves
                // inventory or item-on-item mode.
                dollslot.RemoveIfFalse = dmUICallbacks.GameInInventoryOrUseItemOnItemMode;
                dollslot.bIsPaperDollFrame = true;
                if (item != null)
                {
                    dollslot.SetContainedHotbarable(item);
                    dollslot.containedItem = item;
                    dollslot.icon = item.sprite;
                    dollslot.bShouldDraw = true;
                }
                // Focus is matched by reference against the slot's position entry, and only while
                // the doll itself has focus.
                if ((currentDollPosition == dollPositions[i]) && theGame.DoesPaperDollHaveFocus())
                {
                    Color color = new Color(255, 255, 255, 255);
                    spriteBatch.Draw(vb.paperDollTex, dest, new Rectangle(64, 940, 64, 64), color); // draws the box we highlighted in our paperdoll texture
                    if (item != null)
                    {
                        // Uses the single-item overload, so the card appears through
                        // DrawCachedDisplayItemsThisFrame later in the frame, keeping any compare
                        // item already cached.
                        CacheItemForDrawThisFrame(item);
                        theGame.ContextSensitiveMenu.mouseoveritem = item;
                    }
                }
            }
        }
    }
}
