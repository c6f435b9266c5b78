/*
 * Draws a named debug box: a filled rectangle in color, half-transparent black by default, then
 * boxData word-wrapped inside an 8-pixel inset in the stats font, restoring the previous font
 * afterward.
 */
using Microsoft.Xna.Framework;


namespace DungeonMans
{
	//Non savable info on debug Text
	public class ui_debug_text
	{
		public string boxName;
		public Rectangle boxRect;
		public string boxData;
		public bool bActive;
        public Color color = new Color(0,0,0,0.5f);


		public void Draw( wg2DRenderer tr )
		{
			tr.DrawDebugTexture( boxRect, color );

			EvlatroSpriteFont prevFont = tr.GetActiveFont();
			tr.SetActiveFont( tr.fontStatsNumbers );
			tr.DrawWordWrappedString( boxData, new Vector2( boxRect.X + 8, boxRect.Y + 8 ), boxRect.Right - 8 );
			tr.SetActiveFont( prevFont );
		}
	}
}
