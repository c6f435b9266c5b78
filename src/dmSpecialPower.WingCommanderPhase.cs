/*
 * Lists the phases of one multi-stage power; MAX, placed last, equals the phase count, four.
 */
using Steamworks;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {

        enum EWingCommanderPhase
        {
            NormalAttackMonstar,
            PrepareArenaForMelee,
            MeleeCrossRush,
            LayOutSomeSpikes,

            MAX
        };
    }
}
