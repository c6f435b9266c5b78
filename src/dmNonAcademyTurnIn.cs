/*
 * Turn-in item for valuables not tied to the Academy. Its name is wrapped in display codes, and
 * its tooltip type uses a fixed label when itemType is empty. Its definition can supply turn-in
 * flavor and reward text, which archetype copies pass along.
 */
using System;

namespace DungeonMans
{
    public class dmNonAcademyTurnIn : dmTurnIn
    {
        public string strTurnInText;
        public string strFlavorTurnIn;

        /// <summary>
        /// Returns the flavorText field as it is, with no other processing.
        /// </summary>
        public override string  GetFlavorText()
        {
            return flavorText;
        }

        public override string GetName()
        {
            return "^3" + Name + "^7";
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            // An item type from the data takes precedence; otherwise the fixed label is shown.
            if (!string.IsNullOrEmpty(itemType))
            {
                strType = itemType;
            }
            else
            {
                strType = "^3Valuable Item^7";
            }
            strData = strFlavorTurnIn;

            return 0;
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmNonAcademyTurnIn rhs = (dmNonAcademyTurnIn)_arc;

            strTurnInText = rhs.strTurnInText;
            strFlavorTurnIn = rhs.strFlavorTurnIn;
            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Keys are case-insensitive, but values keep their original case.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string eKey = null;
            string eValue = null;
            def.ResetCounter();

            while (def.GetKeyAndValue(ref eKey, ref eValue))
            {
                eKey = eKey.ToLowerInvariant();
                switch(eKey)
                {
                    case "turninflavor":
                        strFlavorTurnIn = eValue;
                        break;
                    case "rewardtext":
                        strTurnInText = eValue;
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
    }
}
