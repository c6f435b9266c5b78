/*
 * Shoulders are a kind of armour with no behaviour of their own beyond dmArmor.
 */
namespace DungeonMans
{
    public class dmShoulders : dmArmor
    {
       
    }
}
