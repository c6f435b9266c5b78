using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// This gateway stays hidden and does nothing when touched until every Purpleonian Gatekeeper
    /// is dead.
    /// </summary>
    public class dmSpireSanctumLockedGateway : dmGateway
    {
        public override bool OnTouchHero(ref dmActor hero, dmGame theGame)
        {
            if (dmGazetteer.AreAllPurpleonianGatekeepersDead() == false)
            {
                return true; //touching us does nothing until we're accessible
            }

			return base.OnTouchHero(ref hero, theGame);
        }

        public override void Update(dmGame theGame)
        {
            //if all the Purpleonian Gatekeepers are dead, then display the gate/enable the connection
            if (dmGazetteer.AreAllPurpleonianGatekeepersDead() == false)
            {
                // bDontDrawMe is set every frame, so the gate shows up the first frame after the
                // last gatekeeper dies.
                bDontDrawMe = true;
            }
            else
            {
                bDontDrawMe = false;
            }
            base.Update(theGame);
        }
    }
}
