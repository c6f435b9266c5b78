/*
 * A contract consumable that carries a text read from its definition, copies it into new
 * instances, and shows it as the info-panel text under the type 'Contract'.
 */
using Microsoft.Xna.Framework;
using System;

namespace DungeonMans
{
    public class dmMercenaryContract : dmConsumable
    {
        public string strContractText;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                // The contract text keeps its original case, unlike most values dmConsumable
                // lowercases. dmConsumable then gets the same definition and rewinds it to read
                // every key again.
                if (key == "contracttext")
                {
                    this.strContractText = value;
                }

                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }


        public override void InitFromArchetype(dmObject _arc)
        {
            dmMercenaryContract contractArchetype = (dmMercenaryContract)_arc;
            this.strContractText = contractArchetype.strContractText;

            // Copied before the base call; the archetype must be a dmMercenaryContract.
            base.InitFromArchetype(_arc);
        }


        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "Contract";            
            strData = this.strContractText;
     
            // Returns the wrapped lines beyond the first 3, e.g. 4 lines give 1.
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
