using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// This is a wrapper class around SpriteFont, just so we can redefine some stuff if we need to.
	/// (For instance, to have a custom missing character sprite, as apparently the font file
	/// doesn't give you a way to set one).
	/// </summary>
    public class EvlatroSpriteFont
    {
        public SpriteFont font;

        public EvlatroSpriteFont(SpriteFont f)
        {
            font = f;
            // An unknown character passed straight to the font draws as a space instead of
            // throwing.
            font.DefaultCharacter = ' ';
        }

        public String ReplaceMissingCharsWithDefaults(String s)
        {
            string finalString = "";

            for (int i = 0; i < s.Length; i++)
            {
                // Characters the font lacks become '?', which must itself exist in the font.
                if (font.Characters.Contains(s[i]))
                    finalString += s[i];
                else
                    finalString += "?";
            }

            return finalString;
        }

        public Vector2 MeasureString(String str)
        {
			int iSpacing = dmUtilities.theGame.theRenderer.GetFontSpacingAdjustment (this);
			Vector2 measure;
			try
			{
				measure = font.MeasureString (str);
			}
			catch
			{
				measure = Vector2.Zero;
			}
			if(str.Length == 1){
				measure.X -= iSpacing;
			}else{
			// The renderer's spacing adjustment is removed once for the first character and twice
			// for every other one. For 4 characters with spacing 1, X shrinks by 1 + 3*2 = 7. A
			// failed measure starts from zero, so the result can go negative.
			measure.X -=  iSpacing + ((str.Length - 1) * iSpacing * 2);
			}
			measure.Y -= iSpacing * 2;
			return measure;
        }
    }
}
