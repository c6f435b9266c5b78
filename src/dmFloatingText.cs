/*
 * A short-lived, unsaved text actor that drifts and fades. Update counts lifespan and fadeClock
 * down by the frame time, moves drawLoc by moveDir each second, and scales color and alpha toward
 * zero over the last 0.3 of fadeClock. Drawing is handed to the renderer, and the text counts as
 * always in draw range.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmFloatingText : dmUpdateActor
    {
        public double maxLifespan;
        public double lifespan;

        public Vector2 drawLoc;
        public Color drawColor;
        public double fadeClock = 1.2; // starts at 1.2 so we don't have to ease into it
        private Color ogDrawColor;
        public string strMessage;
        public Vector2 moveDir;
        public bool bIsSymbol;
        public bool bDrawInScreenSpace;
        public bool bUseDropShadow;
        public bool bDisplayCritSplash;

        public EvlatroSpriteFont drawFont;

        public dmSprite critSprite;

        public dmFloatingText()
        {
            bDontSave = true;
            critSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("crit_splash");
        }

        public override void Update(dmGame theGame)
        {
            lifespan -= theGame.GameUpdateFrameDeltaTime;
            fadeClock -= theGame.GameUpdateFrameDeltaTime;


            // Removed when lifespan runs out or fadeClock drops below -1; from 1.2, fading starts
            // after 0.9.
            if (lifespan <= 0 || fadeClock < -1)
            {
                bRemove = true;
            }

            if (fadeClock < 0)
            {
                drawColor = Color.Black;
                drawColor.A = 0;
            }

            else if (fadeClock <= 0.3f)
            {
                // At fadeClock 0.15, alpha is 127 and each channel is half of the original color.
                drawColor.A = (byte)(255.0f * (fadeClock / 0.3f));
                drawColor.R = (byte)((float)ogDrawColor.R * (fadeClock / 0.3f));
                drawColor.G = (byte)((float)ogDrawColor.G * (fadeClock / 0.3f));
                drawColor.B = (byte)((float)ogDrawColor.B * (fadeClock / 0.3f));
            }

            drawLoc += moveDir * (float)theGame.GameUpdateFrameDeltaTime;

        }

        /// <summary>
        /// Must be used to set the color, since the fade scales from ogDrawColor.
        /// </summary>
        public void AssignColor(Color _color)
        {
            drawColor = _color;
            ogDrawColor = _color;
        }

        public override bool InDrawRange(int iXCameraPos, int iYCameraPos, int iRange)
        {
            return true;
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            theRenderer.DrawFloatingText(this);
        }
    }
}
