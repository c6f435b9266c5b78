/*
 * Gathers the sprites and fixed rectangles used to draw the stats bag panel, with its resource
 * bars, experience ribbon, coins and paper doll pieces. The constructor reads the shared game and
 * renderer from dmUtilities.theGame and looks up each sprite by name. It must therefore run after
 * the game and its renderer exist. The bHas flags start false and are not set here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static DungeonMans.ui_mouseFrame;

//Everything to do with the ui_statsbag (no. inventory)

namespace DungeonMans
{
    public class statsbag
    {
        public Vector2 topLeft, bottomLeft;
        public Rectangle bagBottomRect, bagTopRect, bagBackgroundRect;

        public dmSprite spriteBagBack; //the blank, empty bag. drawn last always
        public dmSprite spriteBagTop;
        public dmSprite spriteBagBottom;
        public dmSprite spriteStamina;
        public dmSprite spriteHealth;
        public dmSprite spriteMana;
        public dmSprite spriteIre;
        public dmSprite spriteDeadpulses;
        public dmSprite spriteSkull;
        public dmSprite spriteHideLastDeadpulse;
        public dmSprite spriteStatbarEmpty;
        public dmSprite spriteStatbarFrame;
        public dmSprite spriteXPRibbon;
        public dmSprite spriteXPClip;
        public dmSprite spriteSilverCoin;
        public dmSprite spriteGoldCoin;

        /// <summary>
        /// These are cached once in the constructor, so later changes to dmUtilities.theGame are
        /// not picked up by this instance.
        /// </summary>
        dmGame theGame;
        wg2DRenderer theRenderer;

        /// <summary>
        /// This is not assigned in the constructor, so it stays null until other code sets it.
        /// </summary>
        public Texture2D paperDollTex;
        public Rectangle manRect = new Rectangle(1, 2, 232, 347);
        public Rectangle ladyRect = new Rectangle(1, 2, 232, 347);
        public Rectangle dollBackgroundRect = new Rectangle(2, 699, 222, 223);
        /// <summary>
        /// The three frill pieces sit side by side at 2 to 29, 29 to 67 and 67 to 94, and all are
        /// 13 pixels tall.
        /// </summary>
        public Rectangle statFrillLeft = new Rectangle(2, 925, 27, 13);
        public Rectangle statFrillMid = new Rectangle(29, 925, 38, 13);
        public Rectangle statFrillRight = new Rectangle(67, 925, 27, 13);
        public Rectangle dollSlotRect = new Rectangle(2, 942, 56, 56);

        /// <summary>
        /// These flags default to false, and nothing in this class sets them.
        /// </summary>
        public bool bHasHealth;
        public bool bHasStamina;
        public bool bHasMana;
        public bool bHasIre;
        public bool bHasDeadpulses;

        public statsbag()
        {
            theGame = dmUtilities.theGame;
            theRenderer = theGame.theRenderer;

            // Each lookup uses a fixed sprite name, and whatever GetSpriteByName returns for a
            // missing name is stored as is.
            spriteBagBack = theRenderer.GetSpriteByName("cymero_ui_bag_back");
            spriteBagTop = theRenderer.GetSpriteByName("cymero_ui_bag_top");
            spriteBagBottom = theRenderer.GetSpriteByName("cymero_ui_bag_bottom");
            spriteStamina = theRenderer.GetSpriteByName("cymero_ui_bag_staminabar");
            spriteHealth = theRenderer.GetSpriteByName("cymero_ui_bag_healthbar");
            spriteMana = theRenderer.GetSpriteByName("cymero_ui_bag_manabar");
            spriteIre = theRenderer.GetSpriteByName("cymero_ui_bag_irebar");
            spriteDeadpulses = theRenderer.GetSpriteByName("cymero_ui_bag_deadpulses");
            spriteXPRibbon = theRenderer.GetSpriteByName("cymero_ui_bag_xp_ribbon");
            spriteXPClip = theRenderer.GetSpriteByName("cymero_ui_bag_xp_clip");
            spriteSkull = theRenderer.GetSpriteByName("cymero_ui_bag_skull");
            spriteHideLastDeadpulse = theRenderer.GetSpriteByName("cymero_ui_bag_hide_last_deadpulse");

            spriteStatbarFrame = theRenderer.GetSpriteByName("cymero_ui_bag_statbar_frame");
            spriteStatbarEmpty = theRenderer.GetSpriteByName("cymero_ui_bag_statbar_empty");

            spriteSilverCoin = theRenderer.GetSpriteByName("cymero_ui_bag_silver_coin");
            spriteGoldCoin = theRenderer.GetSpriteByName("cymero_ui_bag_gold_coin");
        }
    }
}
