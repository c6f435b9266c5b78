/*
 * Holds one line of condition text with its color, an optional rounds-remaining suffix and a link
 * to a status effect. It measures the text's pixel width with the renderer's fontNyala18 each time
 * the text is set.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmConditionText
    {
        int iStrWidth;
        string _strText;
        public Color drawColor;
        public int iRoundsRemaining;
        public bool bDrawRoundsRemaining;
        public dmStatusEffect relatedEffect;

        public int width
        {
            get
            {
                return iStrWidth;
            }
        }
        /// <summary>
        /// When rounds are shown, the count is appended in parentheses, for example Slow(3).
        /// </summary>
        public string strText
        {
            get
            {
                if (bDrawRoundsRemaining == false)
                {
                    return _strText;
                }
                return _strText + "(" + iRoundsRemaining.ToString() + ")";
            }
        }

        //strips the two-character color codes that start with a caret
        static string StripColorCodes(string s)
        {
            // Each pass removes the first caret and the character after it until no caret is left,
            // so ^rHit becomes Hit; null is returned unchanged.
            bool bFoundCode = true;
            while (bFoundCode == true && s != null)
            {
                bFoundCode = false;
                if (s.Contains("^"))
                {
                    bFoundCode = true;
                    s = s.Remove(s.IndexOf('^'), 2);
                }
            }
            return s;
        }

        public void SetConditionText(string s, Color color, dmStatusEffect related = null)
        {
            bDrawRoundsRemaining = false;
            _strText = StripColorCodes(s);
            Vector2 textSize = dmUtilities.theGame.theRenderer.fontNyala18.MeasureString(_strText);
            iStrWidth = (int)textSize.X;
            drawColor = color;
            relatedEffect = related;
        }
        public void SetConditionText(string s, int rounds, Color color, dmStatusEffect related = null)
        {
            bDrawRoundsRemaining = true;
            iRoundsRemaining = rounds;
            _strText = StripColorCodes(s);
            // The width includes the rounds suffix as measured at this moment; changing
            // iRoundsRemaining later changes strText but not width.
            Vector2 textSize = dmUtilities.theGame.theRenderer.fontNyala18.MeasureString(_strText + "(" + iRoundsRemaining.ToString() + ")");
            iStrWidth = (int)textSize.X;
            drawColor = color;
            relatedEffect = related;
        }
    }
}
