/*
 * Status effect that also carries a message shown on consumption.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmFoodDrinkBuff : dmStatusEffect
    {
        public string strTextOnConsumption;
        
    }
}
