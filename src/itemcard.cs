/*
 * Holds the fixed pixel rectangles that split an item card frame into corners, walls, center
 * panels, separator pieces, flavor box pieces and star icons. The constructor sets the standard
 * frame. SetMultilineTitle swaps the three top pieces between their standard and taller variants,
 * so callers read the public rectangles after choosing the title mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class itemcard
    {
        public Rectangle topLeftCorner;
        public Rectangle topRightCorner;
        public Rectangle bottomLeftCorner;
        public Rectangle bottomRightCorner;
        public Rectangle leftWall;
        public Rectangle rightWall;
        public Rectangle topWall;
        public Rectangle bottomWall;
        public Rectangle centerBlock;
        public Rectangle glowyPart;
        public Rectangle itemBlock;

        public Rectangle nameBarExtendedFillerLeft; //is used for the inventory to extend the fog out to cover all name bar.
        public Rectangle nameBarExtendedFillerCenter; //is used for the inventory to extend the fog out to cover all name bar.
        public Rectangle nameBarExtendedFillerRight; //is used for the inventory to extend the fog out to cover all name bar.

        /// <summary>
        /// The separator pieces tile one row edge to edge: 0+49=49, 49+139=188, 188+42=230,
        /// 230+139=369 and 369+49=418, the same 418-pixel width as the card frame.
        /// </summary>
        public Rectangle leftSepEdge = new Rectangle(0, 312, 49, 13);
        public Rectangle leftSepBar = new Rectangle(49, 312, 139, 13);
        public Rectangle sepCenter = new Rectangle(188, 312, 42, 13);
        public Rectangle rightSepBar = new Rectangle(230, 312, 139, 13);
        public Rectangle rightSepEdge = new Rectangle(369, 312, 49, 13);

        public Rectangle flavorTopCorner = new Rectangle(0, 327, 49, 45);
        public Rectangle flavorLeft = new Rectangle(0, 372, 49, 33);
        public Rectangle flavorBottomCorner = new Rectangle(0, 405, 49, 17);
        public Rectangle flavorTop = new Rectangle(49, 327, 320, 45);
        public Rectangle flavorCenter = new Rectangle(49, 372, 320, 33);

        /// <summary>
        /// The standard and big top pieces share X and width but differ in height, 76 versus 98, so
        /// switching modes changes only how tall the title strip is.
        /// </summary>
        private Rectangle topLeftCorner_OriginalSize = new Rectangle(0, 0, 49, 76);
        private Rectangle topLeftCorner_BigSize = new Rectangle(0, 465, 49, 98);
        private Rectangle topRightCorner_OriginalSize = new Rectangle(369, 0, 49, 76);
        private Rectangle topRightCorner_BigSize = new Rectangle(369, 465, 49, 98);
        private Rectangle topWall_OriginalSize = new Rectangle(49, 0, 320, 76);
        private Rectangle topWall_BigSize = new Rectangle(49, 465, 320, 98);
        public Rectangle filledStar = new Rectangle(425, 96, 16, 16);
        public Rectangle emptyStar = new Rectangle(441, 96, 16, 16);

        public itemcard()
        {
            // The top row spans 0 to 49, 49 to 369 and 369 to 418, and the bottom row splits the
            // same width as 138, 142 and 138. The middle row is leftWall, centerBlock (49 to 188),
            // glowyPart (188 to 369) and rightWall.
            topLeftCorner = new Rectangle(0, 0, 49, 76);
            topRightCorner = new Rectangle(369, 0, 49, 76);
            bottomLeftCorner = new Rectangle(0, 233, 138, 76);
            bottomRightCorner = new Rectangle(280, 233, 138, 76);
            leftWall = new Rectangle(0, 76, 49, 157);
            rightWall = new Rectangle(369, 76, 49, 157);
            topWall = new Rectangle(49, 0, 320, 76);
            bottomWall = new Rectangle(138, 233, 142, 76);
            centerBlock = new Rectangle(49, 76, 139, 157);
            glowyPart = new Rectangle(188, 76, 181, 157);
            itemBlock = new Rectangle(420, 3, 88, 88);

            nameBarExtendedFillerLeft = new Rectangle(0, 443, 49, 22);
            nameBarExtendedFillerCenter = new Rectangle(0, 443, 49, 22);
            nameBarExtendedFillerLeft = new Rectangle(0, 443, 49, 22);
        }

        /// <summary>
        /// Passing false restores the sizes the constructor set, so the card can be switched back
        /// and forth between title modes.
        /// </summary>
        public void SetMultilineTitle(bool bYes)
        {
            topLeftCorner = bYes ? topLeftCorner_BigSize : topLeftCorner_OriginalSize;
            topRightCorner = bYes ? topRightCorner_BigSize : topRightCorner_OriginalSize;
            topWall = bYes ? topWall_BigSize : topWall_OriginalSize;
        }
    }
}
