/*
 * Level editor marker that adds nothing to dmLevelEditorActor's behavior.
 */
namespace DungeonMans
{
    public class dmForceStartLocation : dmLevelEditorActor
    {
    }
}
