/*
 * A deed consumable whose info panel always shows the type 'Deed' and a fixed retirement text,
 * returning how many wrapped lines past 3 that text needs. Its secondary lines come from
 * dmConsumable unchanged.
 */
using Microsoft.Xna.Framework;
using System.Linq;

namespace DungeonMans
{
    public class dmDeedOfInnsmanship:   dmConsumable
    {
        public string strInnName;


        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "Deed";            
            strData = "Use this deed in the Overworld to ^1retire from adventuring^7 and open your own little inn!";
     
            // Same measure as in dmConsumable: only lines beyond the first 3 are counted.
            int linesUsed = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData, new Vector2(0f, 0f), 160, true);
            if (linesUsed <= 3)
            {
                return 0;
            }

            return (linesUsed - 3);
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            return (base.GetItemDataSecondaryStrings_Internal(ref strData, index));
        }
    }
}
