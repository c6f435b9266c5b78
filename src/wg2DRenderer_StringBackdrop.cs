using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Writes a string over a dark backdrop, so it stays readable on top of art. The backdrop
        /// is width pixels wide, or as wide as the text when width is -1. Draws into an open
        /// sprite batch.
        /// </summary>
        public void DrawString(string str, Vector2 loc, Color drawColor, int width, bool bBackdrop)
        {
            if (str == null)
                return;
            if (bBackdrop)
            {
                Vector2 vSize = MeasureString(str);
                int iWidth = width > 0 ? width : (int)vSize.X;
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle((int)loc.X - 4, (int)loc.Y - 2, iWidth + 8, (int)vSize.Y + 4), new Color(0, 0, 0, 160));
            }
            DrawString(str, loc, drawColor, false, -1);
        }
    }
}
