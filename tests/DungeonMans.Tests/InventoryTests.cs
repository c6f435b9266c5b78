using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace DungeonMans.Tests
{
    public class InventoryTests
    {
        const int slot = 8;
        readonly ITestOutputHelper output;
        public InventoryTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Probe()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Probemans");
                    game.Frames(3);
                    dmHero hero = game.dungeonMans;
                    output.WriteLine("level " + game.theCurrentLevel + " class " + hero.GetType());
                    foreach (dmItem it in hero.GetInventoryList())
                        output.WriteLine("inv " + it.ArchetypeName + " " + it.GetType().Name + " eq=" + (it is dmEquippable e && e.bEquipped) + " id=" + it.bIsIdentified);
                    for (int i = 0; i < (int)ESlot.ES_MAX; i++)
                        output.WriteLine("slot " + (ESlot)i + " " + hero.equippedItems[i]?.ArchetypeName);
                    CachedBattleData d = hero.GetBattleData();
                    output.WriteLine("armor " + d.iArmor + " hit " + d.iMeleeHit + " dmg " + d.iMainHandAverageDamage + " da " + d.iDefeatArmor);
                    foreach (dmSpecialPower p in hero.specialPowers)
                        output.WriteLine("power " + p?.ArchetypeName);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
