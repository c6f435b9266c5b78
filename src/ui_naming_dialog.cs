/*
 * Sizes, centres and draws a modal box for entering a name. InitDialog fits the box width to the
 * title, adds the sprite's height when one is given, and clears the main menu's shared input text.
 * Draw then reads that same text every frame. InitDialog must run before Draw, because drawRect
 * and the font-dependent layout are set only there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class ui_naming_dialog
    {
        public int iMaxCharacters;
        public string strTitleText;
        public dmSprite titleSprite;

        private bool bHasSprite;

        private Rectangle drawRect;

        public void InitDialog(string _titleString, int _maxCharacters, bool _bHasSprite = false)
        {
            bHasSprite = _bHasSprite;
            strTitleText = _titleString;
            iMaxCharacters = _maxCharacters;

            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer tr = theGame.theRenderer;

            // Measures the title in the 30-point font because Draw renders the title in that font.
            // The active font is then put back to the 18-point font.
            tr.SetActiveFont(tr.fontNyala30);

            Vector2 textMeasurement = tr.MeasureString(strTitleText);

            tr.SetActiveFont(tr.fontNyala18);

            drawRect = new Rectangle();

            // Rounds the title width down to whole 32-pixel tiles and adds 128 for margins. This
            // keeps Width a multiple of 32, which matters because Draw passes Width / 32 as a tile
            // count. A title measuring 200 px gives 6 * 32 + 128 = 320, which is 10 tiles.
            drawRect.Width = 128 + ((int)textMeasurement.X / 32) * 32;
            drawRect.Height = 192;

            // bHasSprite is only true when the sprite overload passes it in; any other call clears
            // it, so the height of an old sprite is not added again.
            if (bHasSprite)
            {
                drawRect.Height += titleSprite.Height;
            }

            // Centres the box in the window using the final width and height, so this must follow
            // the sprite height adjustment.
            drawRect.X = (int)(tr.fWindowXSize / 2) - (drawRect.Width / 2);
            drawRect.Y = (int)(tr.fWindowYSize / 2) - (drawRect.Height / 2);

            theGame.mainMenu.strCurrentInputText = "";
        }

        public void InitDialog(string _titleString, dmSprite sprite, int _maxCharacters)
        {
            titleSprite = sprite;
            // The sprite has to be stored before delegating, because the other overload reads its
            // Height to grow the box.
            InitDialog(_titleString, _maxCharacters, true);
        }

        public void Draw()
        {
            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer tr = theGame.theRenderer;
            tr.BeginSpriteBatch();
            tr.DimScreenAfterSpriteBatchHasBegun();
            tr.DrawLightBox(drawRect.X, drawRect.Y, drawRect.Width / 32, drawRect.Height / 32);

            tr.SetActiveFont(tr.fontNyala30);

            tr.DrawStringCentered(strTitleText, new Vector2(tr.fWindowXSize / 2, drawRect.Y + 32), Color.White);

            if (bHasSprite)
            {
                tr.DrawSpriteToScreenCoordinates(titleSprite, drawRect.Center.X - titleSprite.Width, drawRect.Center.Y - titleSprite.Height, titleSprite.Width, titleSprite.Height, false);
            }

            tr.DrawLine(drawRect.X + 32, drawRect.Bottom - 32, drawRect.Right - 32, drawRect.Bottom - 32, 2, Color.White);

            tr.DrawStringCentered(theGame.mainMenu.strCurrentInputText, new Vector2(tr.fWindowXSize / 2, drawRect.Bottom - 72), Color.White);

            tr.DrawBackButton(drawRect.X + 16, drawRect.Y + 16, 2, dmUICallbacks.GameInDialogMode);
            tr.EndSpriteBatch();
        }
    }
}
