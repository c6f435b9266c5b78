/*
 * Bundles a damage modifier with an AP repeat interval and a countdown value.
 */
namespace DungeonMans
{
    public class RecurringDamage
    {
        public dmDamageModifier damage;
        public int iRepeatEveryAP;
        public int iCountdown;
    };
}
