/*
 * Gateway subclass that adds no members of its own to dmGateway.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmGatewayToFiniteDungeon : dmGateway
    {

        
    }
}
