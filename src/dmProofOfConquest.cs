/*
 * A glory-upgrade consumable whose name and info text both show its unleashed rank, which the
 * constructor keeps at 1 or more.
 */
using System;
using System.Linq;

namespace DungeonMans
{
    public class dmProofOfConquest : dmConsumable
    {

        public dmProofOfConquest()
        {
            // Raises a rank below 1 to 1, e.g. 0 becomes 1; higher ranks stay as they are.
            this.iUnleashedRank = Math.Max(1, this.iUnleashedRank);
        }


        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "Glorious Upgrade";
            strData = "Unleash Glorious power on an item of your choice raising (or lowering!) its Glory Rank to ^U" + this.iUnleashedRank.ToString() + "^7.";

            int linesUsed = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData, new Microsoft.Xna.Framework.Vector2(0f, 0f), 160, true);
            if (linesUsed <= 3)
            {
                return 0;
            }

            return (linesUsed - 3);
        }

        /// <summary>
        /// Always shows the rank-based name, bypassing the identification logic in
        /// dmConsumable.GetName.
        /// </summary>
        public override string GetName()
        {
            return "^lProof of Conquest ^U" + this.iUnleashedRank.ToString();
        }

    }
}
