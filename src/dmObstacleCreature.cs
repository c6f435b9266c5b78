namespace DungeonMans
{
    /// <summary>
    /// Obstacle creatures exist on the board but never act; bBlockingAPathSomewhere is only
    /// declared here.
    /// </summary>
    public class dmObstacleCreature : dmCreature
    {
        public bool bBlockingAPathSomewhere = false;
        public override void Update(dmGame theGame )
        {
            // Pushed boulders and destructible objects can't get actions.
            iCurrentAP = 0;
            // AP is zeroed before the base update so that update never sees any action points for
            // this creature.
            base.Update(theGame);

        }
        public dmObstacleCreature() : base() { }
    }
}
