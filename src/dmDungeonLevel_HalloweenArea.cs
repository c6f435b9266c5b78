using System;

namespace DungeonMans
{
    /// <summary>
    /// The spooky area behind a Halloween adventure map. Its death gate leads to the boss; the
    /// souls the hero carries pay for the trip.
    /// </summary>
    public class dmDungeonLevel_HalloweenArea : dmDungeonLevel
    {
        /// <summary>
        /// Every soul carried sets health, mana and stamina to another 10% of their maximum (at
        /// most 100%) and is used up; without a soul the journey kills the hero. Then the hero goes
        /// to the gate's destination and its boss wakes. bWithoutSoulToll skips the toll.
        /// </summary>
        public void StartBossEncounter(bool bWithoutSoulToll)
        {
            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;

            dmHalloweenDeathGate gate = null;
            foreach (dmActor actor in game.allActors)
            {
                gate = actor as dmHalloweenDeathGate;
                if (gate != null)
                {
                    break;
                }
            }

            if (!bWithoutSoulToll)
            {
                int numSouls = hero.GetItemQuantity("halloween_gate_soul");
                if (numSouls == 0)
                {
                    hero.TakeDamage(new DamageData(hero.maxHealth * 5, DamageTypes.DMG_TYPELESS), gate);
                    return;
                }

                float fPercent = Math.Min(numSouls * 0.1f, 1.0f);
                hero.health = Math.Max(1, (int)(hero.maxHealth * fPercent));
                hero.mana = (int)(hero.maxMana * fPercent);
                hero.stamina = (int)(hero.maxStamina * fPercent);
                for (int i = 0; i < numSouls; i++)
                {
                    hero.RemoveItemFromInventory("halloween_gate_soul", true);
                }
            }

            if (gate != null)
            {
                game.TeleportHeroToLocation(gate.teleportDestination);
                if (gate.myBossMonster != null)
                {
                    gate.myBossMonster.bActivated = true;
                }
            }
        }
    }
}
