/*
 * A townsperson the hero can't swap places with; when the hero bumps it, the game enters armory
 * mode at the main menu, then the base encroachment runs and its result is returned.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class NPCAcademyCheater : dmTownsmans
    {
        public NPCAcademyCheater() : base()
        {
            bDontSwapWithHero = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                theGame.bArmoryMode = true;
                dmArmory.menuState = dmArmory.ArmoryMenuState.main;
            }

            return base.EncroachedBy(encroacher, theGame);
        }
    }
}
