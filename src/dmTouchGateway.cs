using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Stepping on this gateway uses it right away, with no prompt.
    /// </summary>
    public class dmTouchGateway : dmGateway
    {
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            //if the hero steps on us, we instantly use the gateway to take them to the next area
            if (encroacher is dmHero)
            {
                theGame.currentActivatedGateway = this;
                theGame.bFakeUsingEnterAreaNextFrame = true;
                // Returning false blocks the move itself; the area change happens next frame.
                return false; //as a side effect of being used to enter a new area, we're removed from the master list.  Make sure we don't get removed twice.
            }

            //nobody else can use us
            return false;
        }
    }
}
