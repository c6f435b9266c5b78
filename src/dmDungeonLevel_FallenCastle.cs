using System;

namespace DungeonMans
{
    /// <summary>
    /// The ruins of a fallen castle. Sleep here is not broken the way it is in other dungeons,
    /// and creatures path through it as through an enemy fortress.
    /// </summary>
    public class dmDungeonLevel_FallenCastle : dmDungeonLevel
    {
    }
}
