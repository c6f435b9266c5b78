/*
 * Two-handed weapon that can use a separate particle for attacks at range. A definition key sets
 * that particle, archetype copies pass it on, and GetAttackEffectString chooses between it and the
 * base effect according to attack range.
 */
using System;

namespace DungeonMans
{
    public class dmPolearm : dmWeapon
    {
        string strRangedAttackParticle;

        public dmPolearm() : base()
        {
            requiredEquipHands = 2;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string eKey = null;
            string eValue = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref eKey, ref eValue))
            {
                eKey = eKey.ToLowerInvariant();
                if (eKey == "rangedattackparticle")
                {
                    strRangedAttackParticle = eValue;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmPolearm rhs = _arc as dmPolearm;
            strRangedAttackParticle = rhs.strRangedAttackParticle;
            base.InitFromArchetype(_arc);
        }

        public override string GetAttackEffectString(int attackRange = 1)
        {
            // Uses the base range-1 effect when no ranged particle is set or the attack is at
            // range 1 or less. For example, range 2 with a particle set returns the ranged
            // particle.
            if (string.IsNullOrEmpty(strRangedAttackParticle) || attackRange <= 1)
            {
                return base.GetAttackEffectString(1);
            }

            return strRangedAttackParticle;
        }
    }
}
