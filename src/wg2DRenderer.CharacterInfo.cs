/*
 * Draws the in-game character sheet, the monster knowledge sheet and a drifting starfield, and
 * sets up renderer state in the constructor. ui_DrawCharacterInformation lays out the columns row
 * by row. As each selectable row is drawn, it appends that row's payload to one of two lists and
 * registers a click frame, so a row's position in its list is its selection row index. The shared
 * ui_iCharacterSheetColumnIndex and ui_iCharacterSheetRowIndex pick the highlighted row and its
 * description panel, and click frames that report active rewrite them during the same draw.
 * OrganizeStarfield creates the star array that UpdateStarfield and DrawStarfield iterate, so it
 * has to run before either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Reflection;
using System.IO.Compression;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        public float fCameraAccelerationRate = 4f;
        public bool bFadeMode = true;
        public List<ui_scrollbox> activeScrollboxes = new List<ui_scrollbox>();

        public int backpackWidth = 250;
        public int backpackHeight = 220;

        /// <summary>
        /// Fixed at ten slots, so StoreSpriteAsGlyph only accepts ids 0 to 9; any other id throws
        /// IndexOutOfRangeException.
        /// </summary>
        StoredItemGlyph[] storedGlyphs = new StoredItemGlyph[10];

        /// <summary>
        /// Scales star movement in UpdateStarfield. It is set through SetStarfieldSpeedMultiplier,
        /// and the default of 1 leaves the base speed unchanged.
        /// </summary>
        private float fStarSpeedMultiplier = 1f;

        /// <summary>
        /// Stores the game and graphics manager, builds the particle manager, sizes the UI from the
        /// preferred back buffer, and allocates the scratch buffers that later drawing code fills.
        /// </summary>
        public wg2DRenderer(dmGame _theGame, GraphicsDeviceManager _graphics)
        {
            theGame = _theGame;
            graphics = _graphics;

            theVertexParticleManager = new dmVertexParticleManager();
            // Initialize receives this renderer before the constructor has finished, so every
            // field assigned below still holds its default value during that call.
            theVertexParticleManager.Initialize(theGame, this);

            fWindowXSize = (float)graphics.PreferredBackBufferWidth;      //Would much rather use viewport, but it hasn't been initialised inside a constructor.
            fWindowYSize = (float)graphics.PreferredBackBufferHeight;
            iNumberOfTextures = 0;

            dungeonBGColor = Color.Black;
            unlitColor = Color.SlateGray;

            // The array is created before SetupPaperDoll runs, so that call finds it already
            // allocated.
            dollPositions = new PaperDollPosition[13];
            SetupPaperDoll();
            SetupGameMenuTabs();

            // Menu bounds are fixed fractions of the window. At 1920x1080 this gives left 96,
            // right 1824, top 108 and bottom 1026.
            GAME_MENU_LEFT      = (int)(fWindowXSize * 0.05f);
            GAME_MENU_RIGHT     = (int)(fWindowXSize * 0.95f);
            GAME_MENU_TOP       = (int)(fWindowYSize * 0.1f);
            GAME_MENU_BOTTOM    = (int)(fWindowYSize * 0.95f);

            choppedString = new char[2048];                     //Needed for words getting chopped on the description screens.

            overworldTerrainTextureIDs = new int[42];

            // Holds one entry per 32-pixel cell of the window, using the float product truncated
            // once. At 1920x1080 that is 60 * 33.75 = 2025 entries.
            ui_renderblocks = new int[(int)(fWindowXSize / 32.0f * (fWindowYSize / 32.0f))];
            ui_itemInfoString = new string[128];

            orderedColorsForSuperGlowing = new List<Color>();
            orderedColorsForSuperGlowing.Add(Color.Red);
            orderedColorsForSuperGlowing.Add(Color.LightCyan);
            orderedColorsForSuperGlowing.Add(Color.Orange);
            orderedColorsForSuperGlowing.Add(Color.LightCoral);
            orderedColorsForSuperGlowing.Add(Color.Gold);

            // Both buffers hold exactly one Color per pixel of a 64x64 area.
            hackyItemSourceArray = new Color[64 * 64];
            hackyItemDestArray = new Color[64 * 64];
        }


        /// <summary>
        /// Draws the whole sheet in one pass. Column 0 rows add dmUICallbacks method names to
        /// listOfFeatureFunctions, and column 1 rows add raw description text to
        /// listOfItemFunctions. The right-hand menu is column 2. Each row passes the current list
        /// count as its row index, so that index equals the slot its entry occupies after the add.
        /// When everything is drawn, the entry at the selected row is turned into the description
        /// panel. bSkinny swaps the parchment frames for light boxes and shifts the content down by
        /// 64 px instead of 60.
        /// </summary>
        public void ui_DrawCharacterInformation(int xCorner, int yCorner, bool bSkinny)
        {
            dmHero theHero = theGame.dungeonMans;
            CachedBattleData theData = theHero.GetBattleData();

            dmUIMouseFrameManager theFrames = theGame.theUIFrames;

            List<string> listOfFeatureFunctions = new List<string>();
            List<string> listOfItemFunctions = new List<string>();

            // A negative index is reset here so that the row comparisons below, which use
            // zero-based list counts, can match.
            if (ui_iCharacterSheetRowIndex < 0) ui_iCharacterSheetRowIndex = 0;

            // Captured once, before any click frame on this pass can change the column. The four
            // core stat rows test this copy, while the helper reads the live field.
            bool bInFirstColumn = ui_iCharacterSheetColumnIndex == 0;

            SetActiveFont(fontNyala48);
            bForceDropShadows = true;
            string strHeroName = theHero.GetHeroNameAndTitle(false);
            Vector2 vRightColumnStart = new Vector2(xCorner+(40*14), yCorner);

            if(false == bSkinny)
            {
                DrawParchmentBox(xCorner, yCorner, 17, 23);

                SetActiveFont(fontNyala24);

                // Expects the name returned by GetHeroNameAndTitle(false) to contain at least one
                // comma. Without one, nameAndTown[1] throws IndexOutOfRangeException.
                string[] nameAndTown = strHeroName.Split(',');
                DrawString(nameAndTown[0], new Vector2(xCorner + 24, yCorner + 16), Color.White);
                DrawString(nameAndTown[1], new Vector2(xCorner + 16, yCorner + 40), Color.White);

                DrawParchmentBox((int)vRightColumnStart.X, (int)vRightColumnStart.Y, 9, 19);
            }

            if (true == bSkinny)
            {
                SetActiveFont(fontNyala18);
                DrawLightBox(xCorner + 288, yCorner, 6, 14);
                DrawLightBox(xCorner + 128, yCorner + (28 * 16), 11, 8);
                yCorner += 64;
            }
            else
            {
                SetActiveFont(fontNyala18);
                yCorner += 60;
            }

            Vector2 vLine1Loc = new Vector2(xCorner + 24, yCorner + 12);
            
            string statLine = "";
            int iLineOffset = 18;
            int extraLineSpace = 16;

            // Five vertical slots are reserved for resource lines, and each line drawn uses one.
            // The loop below skips the rest, so the stat block always starts 5 * 18 + 16 = 106 px
            // under the first line. With only health and stamina, 3 blank slots add 54 px.
            int statSlotsOpen = 5;

            // Health is always added, so listOfFeatureFunctions is never empty when the
            // description panel clamps against its count.
            statLine = "^1Health:^7 " + theHero.health.ToString() + " / " + theHero.maxHealth.ToString();
            ui_DrawIndividualStat(vLine1Loc, statLine, null, "ShowStatDescriptor_Health", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;
            statSlotsOpen--;

            if (theHero.maxStamina > 0)
            {
                statLine = "^3Stamina:^7 " + theHero.stamina.ToString() + " / " + theHero.maxStamina.ToString();
                ui_DrawIndividualStat(vLine1Loc, statLine, null, "ShowStatDescriptor_Stamina", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
                statSlotsOpen--;
            }

            if (theHero.maxMana > 0)
            {
                statLine = "^5Mana:^7 " + theHero.mana.ToString() + " / " + theHero.maxMana.ToString();
                ui_DrawIndividualStat(vLine1Loc, statLine, null, "ShowStatDescriptor_Mana", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
                statSlotsOpen--;
            }

            if (theHero.maxIre > 0)
            {
                // Ire values are cast to int, so a fraction is truncated: 7.9 shows as 7.
                statLine = "^oIre:^7 " + (int)theHero.ireValue + " / " + (int)theHero.maxIre;
                ui_DrawIndividualStat(vLine1Loc, statLine, null, "ShowStatDescriptor_Ire", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
                statSlotsOpen--;
            }

            // Deadpulses are shown only when the CAN_GAIN_DEADPULSES bit is set in
            // enabledClassFeatures.
            if ((theHero.enabledClassFeatures & (ulong)ClassFeatures.CAN_GAIN_DEADPULSES) != 0)
            {
                statLine = "^pDeadpulses:^7 " + theHero.GetDeadpulses() + " / " + theHero.GetMaxDeadpulses();
                ui_DrawIndividualStat(vLine1Loc, statLine, null, "ShowStatDescriptor_Deadpulses", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
                statSlotsOpen--;
            }


            for(int i = 0; i < statSlotsOpen; i++)
            {
                vLine1Loc.Y += iLineOffset;
            }
            vLine1Loc.Y += extraLineSpace;

            // The four core stats use DrawStat instead of ui_DrawIndividualStat, so this loop
            // repeats the helper's bookkeeping itself: list entry, sword and click frame. The
            // callback name is built from the enum name of CharacterStat values 0 to 3.
            for(int i = 0; i < 4; i++)
            {
                DrawStat((int)vLine1Loc.X, (int)vLine1Loc.Y, 115, (CharacterStat)i);
                listOfFeatureFunctions.Add("ShowStatDescriptor_" + ((CharacterStat)i).ToString());
                
                if (bInFirstColumn && ui_iCharacterSheetRowIndex == listOfFeatureFunctions.Count - 1)
                    DrawSelectSword(vLine1Loc, true, 0.6f);
                

                // The frame id uses the same row/column pattern as the helper's frames. Count - 1
                // is this stat's slot because its entry was added just above.
                ui_mouseFrame newFrame = theFrames.AddClickFrame((int)vLine1Loc.X, (int)vLine1Loc.Y, 128, 20, 2,
                    "mainingamemenu_row" + (listOfFeatureFunctions.Count - 1) + "_col" + 0,
                    dmUICallbacks.GameInMainGameMenu);

                if (theGame.theInput.IsActiveFrame(newFrame))
                {
                    ui_iCharacterSheetColumnIndex = 0;
                    ui_iCharacterSheetRowIndex = listOfFeatureFunctions.Count - 1;
                }

                vLine1Loc.Y += iLineOffset;
            }

            vLine1Loc.Y += extraLineSpace;

            string armorString = theData.iArmor.ToString();

            ui_DrawIndividualStat(vLine1Loc, "Armor Rating:", armorString, "ShowStatDescriptor_Armor",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            string dodgeString = theData.iDodge.ToString();
            ui_DrawIndividualStat(vLine1Loc, "Dodge Rating:", dodgeString, "ShowStatDescriptor_Dodge",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;
            
            string blockString = theData.iBlock.ToString();
            ui_DrawIndividualStat(vLine1Loc, "Block %:", blockString, "ShowStatDescriptor_Block",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            string parryString = theData.iParry.ToString();
            ui_DrawIndividualStat(vLine1Loc, "Parry %:", parryString, "ShowStatDescriptor_Parry",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            vLine1Loc.Y += extraLineSpace;


            ui_DrawIndividualStat(vLine1Loc, "Hit Rating:", theData.iMeleeHit.ToString(), "ShowStatDescriptor_Hit",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            vLine1Loc.Y += extraLineSpace;


            string attackString = theData.iDefeatArmor.ToString();
            ui_DrawIndividualStat(vLine1Loc, "Defeat Armor:", attackString, "ShowStatDescriptor_DefeatArmor",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            attackString = theData.iDefeatBlock.ToString();
            ui_DrawIndividualStat(vLine1Loc, "Defeat Block:", attackString, "ShowStatDescriptor_DefeatBlock",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            attackString = theData.iDefeatParry.ToString();
            // Saves the position of the Defeat Parry row. The bonus damage column starts at this
            // height.
            Vector2 vAttacklLoc = vLine1Loc;
            ui_DrawIndividualStat(vLine1Loc, "Defeat Parry:", attackString, "ShowStatDescriptor_DefeatParry",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            vLine1Loc.Y += extraLineSpace;

            ui_DrawIndividualStat(vLine1Loc, "Resist Fire:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_FIRE),
                "ShowStatDescriptor_ResistFire", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            ui_DrawIndividualStat(vLine1Loc, "Resist Cold:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_ICE),
                "ShowStatDescriptor_ResistIce", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            ui_DrawIndividualStat(vLine1Loc, "Resist Poison:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_POISON),
                "ShowStatDescriptor_ResistPoison", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            ui_DrawIndividualStat(vLine1Loc, "Resist Purple:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_PURPLE),
                "ShowStatDescriptor_ResistPurple", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            ui_DrawIndividualStat(vLine1Loc, "Resist Starlight:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_STARLIGHT),
                "ShowStatDescriptor_ResistStarlight", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            ui_DrawIndividualStat(vLine1Loc, "Resist Bleeding:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_BLEED),
                "ShowStatDescriptor_ResistBleed", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            
            // Melee and ranged resistance rows appear only when their totals are nonzero, so the
            // rows after them shift up when they are absent.
            if(theHero.GetTotalResistForElement(DamageTypes.DMG_MELEE) != 0.0f)
            {
                ui_DrawIndividualStat(vLine1Loc, "Ignore Melee:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_MELEE),
                    "ShowStatDescriptor_ResistMelee", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
            }

            if(theHero.GetTotalResistForElement(DamageTypes.DMG_RANGED) != 0.0f)
            {
                ui_DrawIndividualStat(vLine1Loc, "Ignore Ranged:", theHero.GetTotalResistForElementAsString(DamageTypes.DMG_RANGED),
                    "ShowStatDescriptor_ResistRanged", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
            }

            int wardingRank = theHero.GetWardingRank();
            if (wardingRank > 0)
            {
                ui_DrawIndividualStat(vLine1Loc, "^oWarding:", wardingRank.ToString(),
                    "ShowStatDescriptor_Warding", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
                vLine1Loc.Y += iLineOffset;
            }

            vLine1Loc.Y += extraLineSpace;

            // Shown as a percentage of a 100 baseline, so an iAPBonus of 15 displays as 115.
            int apGain = theHero.GetBattleData().iAPBonus + 100;
            ui_DrawIndividualStat(vLine1Loc, "AP Gain:", apGain.ToString(), "ShowStatDescriptor_AP",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            int critValue = theHero.GetCritValue();
            string tempString = critValue.ToString() + "%";

            ui_DrawIndividualStat(vLine1Loc, "Critical Hit:", tempString, "ShowStatDescriptor_CritChance", 
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            // The multiplier is shown as a percentage with two decimals: 1.5 becomes "150.00%".
            float critMult = theHero.GetCritDamageMultiplier() * 100.0f;
            ui_DrawIndividualStat(vLine1Loc, "Critical Damage:", critMult.ToString("F2") + "%", "ShowStatDescriptor_CritDamage",
                listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, false);
            vLine1Loc.Y += iLineOffset;

            //Second column, offensive index.
            vLine1Loc = vAttacklLoc;
            // Moves 180 px right of the first column.
            vLine1Loc.X += (4.5f * 40);

            // This header is plain text. It adds no list entry, so it is not a selectable row.
            DrawString("Bonus Damage:", vLine1Loc, Color.White);
            vLine1Loc.Y += extraLineSpace;

            vLine1Loc.Y += iLineOffset;

            int numStatsMoved = 0;
            // With bDontDrawIfZero set, the helper returns 0 for a value that is empty or starts
            // with '0'. Such a row gets no list entry and the cursor does not move. For example, a
            // fire bonus of "0" leaves Y unchanged and the cold row takes its place.
            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Fire:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_FIRE),
                "ShowBonusDamage_Fire", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Cold:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_ICE),
                "ShowBonusDamage_Ice", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Poison:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_POISON),
                "ShowBonusDamage_Poison", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Purple:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_PURPLE),
                "ShowBonusDamage_Dark", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Starlight:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_STARLIGHT),
                "ShowBonusDamage_Starlight", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Bleed:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_BLEED),
                "ShowBonusDamage_Bleed", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Melee:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_MELEE),
                "ShowBonusDamage_Melee", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);

            numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "+Ranged:", theHero.GetBonusDamageForElementAsString(DamageTypes.DMG_RANGED),
                "ShowBonusDamage_Ranged", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
            vLine1Loc.Y += (iLineOffset * numStatsMoved);


            // Adds one row per monster type whose bonus text does not start with '0'. Indexing [0]
            // assumes the returned string is never empty. All of these rows share the callback
            // name ShowBonusDamage_MonsterAll, so each one shows the same description.
            foreach (dmMonsterKnowledge mon in dmGazetteer.SortListOfMonsterKnowledges())
            {
                string monsterDmg = theHero.GetBonusDamageAgainstMonsterTypeAsString(mon.myEnum);
                if (monsterDmg[0] != '0')
                {
                    numStatsMoved = ui_DrawIndividualStat(vLine1Loc, "vs " + mon.strFriendlyName + ":", monsterDmg,
                        "ShowBonusDamage_MonsterAll", listOfFeatureFunctions, listOfFeatureFunctions.Count, 0, true);
                    vLine1Loc.Y += (iLineOffset * numStatsMoved);
                }
            }
            
            //Second column, ending.

            //Third column, start
            //Perks and things
            
            SetActiveFont(fontNyala18);

            // Only Y is reset here, to 120 px under yCorner. X keeps the bonus damage column's
            // value.
            vLine1Loc.Y = yCorner + (5 * 24);
            
            // Each entry is "title|description", and Contains rejects exact duplicates, so a perk
            // and a class feature with identical text appear only once.
            List<string> perksAndTheirDescs = new List<string>();

            // Only perks flagged bPickableAtCreation are listed.
            foreach(dmPerk perk in theHero.GetPerks())
            {
                if(perk.bPickableAtCreation)
                {
                    string title = null;
                    string desc = null;
                    perk.GetNameAndDescription(ref title, ref desc, true);
                    string combo = title + "|" + perk.strCharacterSheetDescription;

                    if(!perksAndTheirDescs.Contains(combo))
                    {
                        perksAndTheirDescs.Add(combo);
                    }
                }
            }

            // Tests each of the 64 bits of enabledClassFeatures as its own ClassFeatures value.
            // Features with no short description are left out.
            for (int i = 0; i < 32 * 2; i++)
            {
                ClassFeatures enumFeat = (ClassFeatures)(1UL << i);

                if ((theHero.enabledClassFeatures & (ulong)enumFeat) != 0)
                {
                    string description = null;
                    string shortDesc = null;

                    dmUtilities.GetTextDescriptionForClassFeature(enumFeat, ref description, ref shortDesc);

                    if (shortDesc != null){
                        string combo = description + "|" + shortDesc;

                        if(!perksAndTheirDescs.Contains(combo))
                        {
                            perksAndTheirDescs.Add(combo);
                        }
                    }
                }
            }

            // The sort runs on the whole combined string, so titles at the front decide the order.
            perksAndTheirDescs.Sort(dmUtilities.SortStringAlpha);
            foreach(string onePerk in perksAndTheirDescs)
            {
                // descSplit[0] is the text before the first bar and descSplit[1] the text after
                // it.
                string[] descSplit = onePerk.Split('|');
                // Column 1 rows store the description text itself as the payload. The panel below
                // draws it directly instead of resolving a method.
                ui_DrawIndividualStat(vLine1Loc, descSplit[0], null, descSplit[1], listOfItemFunctions, listOfItemFunctions.Count, 1);
                vLine1Loc.Y += iLineOffset;
            }
            vLine1Loc.Y += extraLineSpace;


            // The list is reused for status effects. They are sorted separately and drawn after
            // the perks, so perks always stay above effects.
            perksAndTheirDescs.Clear();

            foreach (dmStatusEffect statEff in theHero.statusEffects)
            {
                // Falls back to the archetype name when no status code is set. Effects whose
                // resulting name is "none" are not listed.
                string displayName = statEff.strStatusCode;
                if (displayName == null || displayName == "")
                {
                    displayName = statEff.ArchetypeName;
                }
                if (displayName == "none") continue;

                string weirdString = null;
                if (!statEff.bEndlessDuration)
                {
                    // Integer division by 100, so 250 remaining shows as "(2)" and anything under
                    // 100 shows as "(0)". Endless effects get no suffix.
                    int multipliedDuration = statEff.iDurationRemaining / 100;
                    weirdString = multipliedDuration.ToString();
                    displayName += " (" + weirdString + ")";
                }
                perksAndTheirDescs.Add(displayName + "|" + statEff.GetDescriptionString());
            }

            perksAndTheirDescs.Sort(dmUtilities.SortStringAlpha);
            foreach (string finalDescString in perksAndTheirDescs)
            {
                string[] descSplit = finalDescString.Split('|');
                ui_DrawIndividualStat(vLine1Loc, descSplit[0], null, descSplit[1], listOfItemFunctions, listOfItemFunctions.Count, 1);
                vLine1Loc.Y += iLineOffset;
            }



            //Game Menu Options in Column 4
            vLine1Loc.X = vRightColumnStart.X + 32;
            // The menu starts 32 px inside the right-hand box. Option i is drawn at Y + 38 * i.
            vLine1Loc.Y = vRightColumnStart.Y + 32;
            SetActiveFont(fontNyala30);
             
            int distance = 38;
            int numOptions = 9;
            string[] menuOptions = new string[numOptions];
            menuOptions[0] = "^5(I)^7nventory";
            menuOptions[1] = "^5(M)^7ap";
            menuOptions[2] = "M^5(A)^7steries";
            menuOptions[3] = "^5(S)^7kills and Powers";
            menuOptions[4] = "System";
            menuOptions[5] = "Send Feedback";
            menuOptions[6] = "Leaderboards!";
            menuOptions[7] = "Combat ^5(Ctrl-L)^7og";
            // The empty last option is rendered as a logo sprite instead of text, but it is still
            // a selectable row with its own click frame.
            menuOptions[8] = "";

            for (int i = 0; i < menuOptions.Length; i++)
            {
                if(false == string.IsNullOrEmpty(menuOptions[i]))
                    DrawString(menuOptions[i], new Vector2(vLine1Loc.X, vLine1Loc.Y + (distance * i)), Color.White);

                if (menuOptions[i] == "")
                {
                    dmSprite spriteForThisHoliday = GetSpriteByName("p2l_logo_text");
                    // The sprite is drawn at 75% size, offset 8 px up and left of the text
                    // position.
                    DrawSpriteToScreenCoordinates(spriteForThisHoliday, (int)vLine1Loc.X - 8, (int)(vLine1Loc.Y + (distance * i) - 8), 
                        (int)(spriteForThisHoliday.Width * 0.75f), (int)(spriteForThisHoliday.Height * 0.75f), false);
                }

                // Frames are 36 px tall, two less than the 38 px spacing, so neighbouring options
                // never overlap.
                ui_mouseFrame newFrame = theFrames.AddClickFrame((int)vLine1Loc.X, (int)(vLine1Loc.Y + (distance * i)), 192, distance-2, 3,
                        "mainingamemenu_col3_" + i,
                        dmUICallbacks.GameInMainGameMenu);

                if (theGame.theInput.IsActiveFrame(newFrame))
                {
                    ui_iCharacterSheetColumnIndex = 2;
                    ui_iCharacterSheetRowIndex = i;
                }
            }

            if (ui_iCharacterSheetColumnIndex == 2)
            {
                // Clamps the row to the nine menu options (0 to 8), because the row may have been
                // set while another column with more rows was selected.
                if (ui_iCharacterSheetRowIndex > numOptions - 1)
                    ui_iCharacterSheetRowIndex = numOptions - 1;
                else if (ui_iCharacterSheetRowIndex < 0)
                    ui_iCharacterSheetRowIndex = 0;

                string tempOption = menuOptions[ui_iCharacterSheetRowIndex];
                // Redraws the selected option over its normal text. Every "^7" is swapped for "^3"
                // and the whole string is wrapped in "^3" ... "^7". For the logo entry this gives
                // "^3^7", which draws no visible text, so only the sword marks it.
                tempOption = tempOption.Replace("^7", "^3");
                tempOption = "^3" + tempOption + "^7";

                DrawString(tempOption, new Vector2(vLine1Loc.X, vLine1Loc.Y + (distance * ui_iCharacterSheetRowIndex)), Color.White);
                DrawSelectSword(new Vector2(vLine1Loc.X - 8, vLine1Loc.Y + (distance * ui_iCharacterSheetRowIndex) + 8), true);
            }

            //Holidays
            Vector2 vHolidayLoc = vLine1Loc;
            vHolidayLoc.X -= 16;
            // Starts 9 * 40 + 40 = 400 px below the menu top. Each active holiday pushes the next
            // one down by another 40 px.
            vHolidayLoc.Y += (menuOptions.Length * 40) + 40;
            SetActiveFont(fontNyala18);

            foreach (string strHoliday in kstrHolidayVarNames)
            {
                if (DrawHolidayInfoIfActive(strHoliday, vHolidayLoc))
                {
                    vHolidayLoc.Y += 40;
                }

            }


            //Function descriptions
            vLine1Loc = new Vector2(xCorner + 204, yCorner + 12);
            SetActiveFont(fontNyala18);

            if (ui_iCharacterSheetColumnIndex == 0)
            {
                // Clamps to the rows actually drawn this pass, which can be fewer than last frame
                // when zero-valued rows were skipped.
                ui_iCharacterSheetRowIndex = (int)MathHelper.Clamp(ui_iCharacterSheetRowIndex, 0, listOfFeatureFunctions.Count - 1);
                // Looks up a public static method by the stored name, invokes it with no arguments
                // and expects a string[] back. If no method matches, the name itself is drawn as
                // text and the method returns.
                MethodInfo functionInfo = typeof(dmUICallbacks).GetMethod(listOfFeatureFunctions[ui_iCharacterSheetRowIndex]);
                string[] concatDesc = null;
                if (functionInfo != null)
                    concatDesc = (string[])functionInfo.Invoke(null, null);
                else
                {
                    //No method attached for this description.
                    DrawWordWrappedString(listOfFeatureFunctions[ui_iCharacterSheetRowIndex], vLine1Loc, (int)vLine1Loc.X + 256);
                    return;
                }

                // Each non-empty line is wrapped to 340 px and moves the cursor down 20 px. Null
                // or empty entries add no space.
                for (int i = 0; i < concatDesc.Length; i++)
                {
                    if (false == string.IsNullOrEmpty(concatDesc[i]))
                    {
                        DrawWordWrappedString(concatDesc[i], vLine1Loc, (int)vLine1Loc.X + 340);
                        vLine1Loc.Y += 20;
                    }
                }
            }
            else if (ui_iCharacterSheetColumnIndex == 1 && listOfItemFunctions.Count > 0)
            {
                // The Count > 0 check keeps the clamp range valid. With no perks or effects the
                // panel stays empty.
                ui_iCharacterSheetRowIndex = (int)MathHelper.Clamp(ui_iCharacterSheetRowIndex, 0, listOfItemFunctions.Count - 1);

                DrawWordWrappedString(listOfItemFunctions[ui_iCharacterSheetRowIndex], vLine1Loc, (int)vLine1Loc.X + 256);
            }
        }

        /// <summary>
        /// Returns true only when the script variable "is_&lt;name&gt;" is exactly "true", and then
        /// draws the "holiday_info_&lt;name&gt;" text wrapped to 600 px. The caller advances its Y
        /// only on true.
        /// </summary>
        private bool DrawHolidayInfoIfActive(string strHoliday, Vector2 vDrawLoc)
        {
            if (theGame.dungeonMans.GetScriptVar_String("is_" + strHoliday) != "true") return false;

            DrawWordWrappedString(theGame.dungeonMans.GetScriptVar_String("holiday_info_" + strHoliday), vDrawLoc, (int)vDrawLoc.X + 600);
            return true;
        }

        /// <summary>
        /// Draws one labelled row and returns how many rows it used, 0 or 1. iReqSwordRow is the
        /// list count before this row's entry is added, so it equals the slot the entry receives.
        /// It is used for the sword highlight, the click frame id, and the selection written back
        /// when the frame is active.
        /// </summary>
        private int ui_DrawIndividualStat(Vector2 vTextLoc, string strStat1, string strStat2, string strFunctionToCall,
            List<string> listToAddFunctionTo, int iReqSwordRow, int iReqSwordColumn, bool bDontDrawIfZero = false)
        {
            if (bDontDrawIfZero)
            {
                // Rows are skipped for any value starting with '0', which covers "0", "0%" and
                // also "0.5".
                if (string.IsNullOrEmpty(strStat2) || strStat2[0] == '0')
                    return 0;
            }

            DrawString(strStat1, vTextLoc, Color.White);
            if (false == string.IsNullOrEmpty(strStat2))
            {
                // The value is drawn 115 px right of the label, the same width DrawStat is given
                // for the core stats.
                vTextLoc.X += (40 * 2.875f);
                DrawString(strStat2, vTextLoc, Color.White);

                // X is restored so that the sword and the click frame line up with the label
                // instead of the value.
                vTextLoc.X -= (40 * 2.875f);
            }

            listToAddFunctionTo.Add(strFunctionToCall);

            if (ui_iCharacterSheetRowIndex == iReqSwordRow && ui_iCharacterSheetColumnIndex == iReqSwordColumn)
                DrawSelectSword(vTextLoc, true, 0.6f);

            ui_mouseFrame newFrame = theGame.theUIFrames.AddClickFrame((int)vTextLoc.X, (int)vTextLoc.Y, 128, 20, 2,
                    "mainingamemenu_row" + iReqSwordRow + "_col" + iReqSwordColumn,
                    dmUICallbacks.GameInMainGameMenu);

            if (theGame.theInput.IsActiveFrame(newFrame))
            {
                ui_iCharacterSheetColumnIndex = iReqSwordColumn;
                ui_iCharacterSheetRowIndex = iReqSwordRow;
            }

            return 1;
        }

        /// <summary>
        /// Draws three parallel lines: a darker 2 px line at xLoc, a lighter 2 px line two pixels
        /// left, and a lighter 3 px line three pixels right. DrawDividingLineHorizontal applies the
        /// same offsets along Y.
        /// </summary>
        public void DrawDividingLineVertical(int xLoc, int yStart, int yEnd)
        {
            DrawLine(xLoc, yStart, xLoc, yEnd, 2, new Color(120, 82, 45));
            DrawLine(xLoc - 2, yStart, xLoc - 2, yEnd, 2, new Color(136, 101, 54));
            DrawLine(xLoc + 3, yStart, xLoc + 3, yEnd, 3, new Color(136, 101, 54));
        }
        public void DrawDividingLineHorizontal(int yLoc, int xStart, int xEnd)
        {
            DrawLine(xStart, yLoc, xEnd, yLoc, 2, new Color(120, 82, 45));
            DrawLine(xStart, yLoc - 2, xEnd, yLoc - 2, 2, new Color(136, 101, 54));
            DrawLine(xStart, yLoc + 3, xEnd, yLoc + 3, 3, new Color(136, 101, 54));
        }

        /// <summary>
        /// Looks up the slider and checkbox sprites by name once and keeps them in fields for later
        /// slider drawing.
        /// </summary>
        public void InitSliderUI()
        {
            slider_leftCap = GetSpriteByName("ui_slider_left_cap");
            slider_rightCap = GetSpriteByName("ui_slider_right_cap");
            slider_base = GetSpriteByName("ui_slider_base");
            slider_marker = GetSpriteByName("ui_slider_marker");
            slider_checkbox_no = GetSpriteByName("ui_slider_checkbox_no");
            slider_checkbox_yes = GetSpriteByName("ui_slider_checkbox_yes");
            slider_checkbox_yes_blood = GetSpriteByName("ui_slider_checkbox_yes_blood");
            slider_checkbox_locked = GetSpriteByName("ui_slider_checkbox_locked");
        }

        /// <summary>
        /// Calls spriteBatch.Begin and End itself, so it must not run inside another Begin/End
        /// pair; XNA throws on a second Begin. The grid is 4 columns of 5 blocks, 288 px apart
        /// horizontally and 136 px vertically. At most 20 knowledges are shown.
        /// </summary>
        public void DrawMonsterKnowledgeSheet()
        {
            spriteBatch.Begin();
            DrawLightBox(32, 32, (int)(fWindowXSize / 32) - 2, (int)(fWindowYSize / 32)-2);
            Vector2 vTopLeft = new Vector2(64, 48);

            List<dmMonsterKnowledge> sortedKnowledges = dmGazetteer.SortListOfMonsterKnowledges();

            Vector2 vCurrent = vTopLeft;

            int toppedOut = 0;

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    // Once every knowledge has been placed, the remaining grid slots are left
                    // empty.
                    if (toppedOut < (sortedKnowledges.Count))
                    {
                        DrawMonsterKnowledgeBlock(vCurrent, sortedKnowledges[toppedOut]);

                        vCurrent.Y += 136;
                        toppedOut++;
                    }
                }
                vCurrent.X += 288;
                vCurrent.Y = vTopLeft.Y;
            }
            spriteBatch.End();
        }


        public void DrawMonsterKnowledgeBlock(Vector2 vDrawVector, dmMonsterKnowledge mk)
        {
            string name = mk.myEnum.ToString();

            dmSprite memorialBase = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_base_sprite");
            DrawSpriteToScreenCoordinates(memorialBase, (int)vDrawVector.X, (int)vDrawVector.Y + 76, 64, 64, false);

            activeFont = fontNyala24;
            // Uses the larger of the two knowledge counts and the larger of the two ranks, so
            // progress recorded in either source shows.
            int knows = Math.Max(mk.iKnowledgePoints, mk.iHero_KnowledgePoints);
            int rank = Math.Max(mk.iCurrentKnowledgeRank, mk.iHero_KnowledgeRank);
            if (knows > 0)
            {
                
                dmSprite sprite = dmUtilities.theGame.theRenderer.GetSpriteByName("monster_statue_" + name);
                switch (rank)
                {
                    case 1: sprite.xLoc += 160; break;      //Second statue
                    case 2: sprite.xLoc += 80; break;       //Third statue
                }
                // Rank 0 still shows the name but no statue. Ranks 1 and 2 shift the sprite's xLoc
                // to pick another image, while ranks 0 and 3 keep the default.
                if (rank > 0)
                {
                    DrawSpriteToScreenCoordinates(sprite, (int)vDrawVector.X - 8, (int)vDrawVector.Y, 80, 128, false);
                }
                vDrawVector.X += 80;
                vDrawVector.Y += 40;

                DrawString(mk.strFriendlyName, vDrawVector, Color.White);
            }
            else
            {
                vDrawVector.X += 80;
                vDrawVector.Y += 40;
                DrawString("?????", vDrawVector, Color.Gray);
            }

            activeFont = fontNyala18;
            if (knows > 0)
            {
                // Shows progress toward the next rank, for example "12 / 20" when rank 1 needs 20.
                // At rank 3 this is replaced by the max message, and a rank above 3 leaves "12 / "
                // with no target.
                string curRank = knows + " / ";
                switch (rank)
                {
                    case 0: curRank += mk.iRequiredKnowledgeForRank[0]; break;
                    case 1: curRank += mk.iRequiredKnowledgeForRank[1]; break;
                    case 2: curRank += mk.iRequiredKnowledgeForRank[2]; break;
                    case 3: curRank = "^lMax Knowledge!^7"; break;
                }
                vDrawVector.Y += 24;

     
                DrawString("Rank " + rank, vDrawVector, Color.White);
                vDrawVector.Y += 20;

                DrawString(curRank, vDrawVector, Color.White);
            }
        }

        public EvlatroSpriteFont GetActiveFont()
        {
            return activeFont;
        }

        public void StoreSpriteAsGlyph(string strName, int id, int width, int height, int xoffset, int yoffset, int spaceToNextLetter)
        {
            // id indexes the ten-slot storedGlyphs array directly.
            storedGlyphs[id].Init(strName, width, height, xoffset, yoffset, spaceToNextLetter);
        }

        /// <summary>
        /// Builds 600 stars that all share one random direction: each component is drawn from -1 to
        /// 1 and the vector is normalized. X is rolled in 1 to 2000 and Y in 1 to 1400. Z, from
        /// 0.25 to 36.25, serves as both speed and size.
        /// </summary>
        public void OrganizeStarfield()
        {
            int number = 600;

            starfield = new StarfieldStar[number];

            vStarfieldDirection = new Vector3((-1.0f + (2.0f * (float)dmUtilities.RandomDouble())), (-1.0f + (2.0f * (float)dmUtilities.RandomDouble())), 0f);
            vStarfieldDirection.Normalize();

            for (int i = 0; i < number; i++)
            {
                StarfieldStar star = new StarfieldStar();
                star.vLocation = new Vector3((float)dmUtilities.RollDice("1d" + (1800 + 200)), (float)dmUtilities.RollDice("1d" + (1200 + 200)), 0.25f + ((float)dmUtilities.RandomDouble() * (36)));
                star.vDirection = vStarfieldDirection;
                starfield[i] = star;
            }
        }

        public void UpdateStarfield()
        {
            Rectangle screenRect = new Rectangle(-100, -100, 2100, 1500);

            for (int i = 0; i < starfield.Length; i++)
            {
                StarfieldStar star = starfield[i];
                // Displacement is direction * Z * frame delta * 48 * multiplier. A star with Z =
                // 10 at a delta of 0.016 s moves 7.68 px per frame at multiplier 1.
                starfield[i].vLocation += star.vDirection * star.vLocation.Z * (float)theGame.RenderUpdateFrameDeltaTime * 48 * this.fStarSpeedMultiplier;
                // The test rectangle spans -100 to 2000 on X and -100 to 1400 on Y.
                if (false == screenRect.Contains(new Point((int)(starfield[i].vLocation.X), (int)(starfield[i].vLocation.Y))))
                {
                    // A star that leaves the region is shifted by one full width (2000) and/or one
                    // full height (1400) towards the other side, on each axis it left by.
                    if (starfield[i].vLocation.X < screenRect.Left)
                        starfield[i].vLocation.X += 1800 + 200;
                    else if (starfield[i].vLocation.X >= screenRect.Right)
                        starfield[i].vLocation.X -= 1800 + 200;

                    if (starfield[i].vLocation.Y < screenRect.Top)
                        starfield[i].vLocation.Y += 1200 + 200;
                    else if (starfield[i].vLocation.Y >= screenRect.Bottom)
                        starfield[i].vLocation.Y -= 1200 + 200;
                }
            }
        }

        public void DrawStarfield()
        {
            for (int i = 0; i < starfield.Length; i++)
            {
                StarfieldStar star = starfield[i];
                Point p = new Point((int)star.vLocation.X, (int)star.vLocation.Y);
                // Size grows by 1 px per 5 units of Z: Z = 12 gives 3 px, and any Z of 15 or more
                // hits the 4 px cap.
                int size = 1 + (int)(star.vLocation.Z / 5f);
                if (size > 4) size = 4;       //Let's not go too nuts
                DrawDebugTexture(new Rectangle(p.X, p.Y, size, size), Color.White);
            }
        }

        /// <summary>
        /// Takes effect on the next UpdateStarfield. A value of 0 freezes the stars in place, and a
        /// negative value reverses their drift.
        /// </summary>
        public void SetStarfieldSpeedMultiplier(float fNewStarSpeedMult)
        {
            this.fStarSpeedMultiplier = fNewStarSpeedMult;
        }
    }
}
