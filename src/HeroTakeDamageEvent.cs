using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class HeroTakeDamageEvent
    {
        public int damageTaken;
        public float fPercentOfMaxHealth;
        public dmActor attacker;

        public int iTurnDamageWasTaken; //0 is ogre attacks in one turn, 1 is 2nd, etc.

    }
}
