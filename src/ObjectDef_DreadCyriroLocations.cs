/*
 * Two empty marker actor types that inherit dmLocationOnlyActor's drawing unchanged.
 */
namespace DungeonMans
{
    public class dmDreadCyriroLocation_TeleportPlayer : dmLocationOnlyActor
    {
       
    }

    public class dmDreadCyriroLocation_SpawnMonster : dmLocationOnlyActor
    {
    }
}
