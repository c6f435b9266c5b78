using System;

namespace DungeonMans.Scripts.Dev
{
    /// <summary>
    /// The plot tower of the "tossplottowermap" debug map. Its story is kept in the hero's script
    /// vars "purpletower_decision" and "purpletower_floor2dialog", which that command clears.
    /// </summary>
    public class dmDungeonLevel_PurplePlotTower : dmDungeonLevel_StructuredPurple
    {
        /// <summary>
        /// The hero's answer to the welcome on floor 2: kept as the floor 2 dialog answered and,
        /// the first time, as the hero's decision for the tower.
        /// </summary>
        public static void UpdateFloor2WelcomePlot(int iResponseNum, dmActor additionalActor)
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;
            hero.SetScriptVar_Old("purpletower_floor2dialog", iResponseNum.ToString());
            if (string.IsNullOrEmpty(hero.GetScriptVar("purpletower_decision")))
            {
                hero.SetScriptVar_Old("purpletower_decision", iResponseNum.ToString());
            }
        }
    }
}
