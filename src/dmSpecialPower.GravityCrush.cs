/*
 * Gravity crush powers that take a fixed share of the victim's current health. The three entry
 * points resolve caster and victim the same way and differ only in the share they pass to
 * GravityCrush. GravityCrush attaches a typeless attack record to a crush emitter at the victim
 * and writes the cast line and the damage line to the log.
 */
using System;
using Microsoft.Xna.Framework;

//special scripts for various non-player characters

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        private void GravityCrush(dmCreature invoker, dmCreature victim, float fPercent)
        {
            // A share of current health, truncated: 90 health at 0.25 gives 22. Because it uses
            // current health, repeated crushes take smaller amounts.
            int iDamage = (int)((float)victim.health * fPercent);
            dmAudio.PlayFX("magic_purple_charge");

            dmEmitter e = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_gravity_crush");
            e.Location = victim.Location;


            dmAttackRecord r = new dmAttackRecord();
            r.attackerActor = invoker;
            r.defenderActor = victim;
            // Typeless damage with no attack roll. The record is handed to the emitter as its
            // payload rather than applied here.
            r.damageToDefender.Add(new DamageData(iDamage, DamageTypes.DMG_TYPELESS));

            e.SetParticlePayload(r);

            // Fills the [attacker], [power] and [victim] placeholders of the power's casting
            // string with color-coded names.
            string strCastString = strCastingString;
            strCastString = strCastString.Replace("[attacker]", "^3" + invoker.Name + "^7");
            strCastString = strCastString.Replace("[power]", "^3" + strPowerName + "^7");
            
            if (victim != null)
            {
                strCastString = strCastString.Replace("[victim]", "^3" + victim.Name + "^7");
            }


            dmUtilities.theGame.AddStringToLog(strCastString);
            // The second log line reports the damage amount and is tied to the victim.
            dmUtilities.theGame.AddStringToLog(victim.Name + " loses ^3" + iDamage.ToString() + "^5 health!", victim);
        }

        public object dmscript_gravity_crush_25(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            
            bScriptSucceeded = false;

            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            WorldTile middleTile = null;
            dmCreature theCaster = null;
            dmCreature theVictim = null;
            // A failed lookup or a missing victim ends the script before any damage.
            if (!GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref middleTile, ref theCaster, ref theVictim, invoker, endLoc))
            {
                return false;
            }

            if (theVictim == null)
            {
                return false;
            }
            // A quarter of current health.
            GravityCrush(theCaster, theVictim, .25f);


            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_gravity_crush_50(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            
            bScriptSucceeded = false;

            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            WorldTile middleTile = null;
            dmCreature theCaster = null;
            dmCreature theVictim = null;
            if (!GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref middleTile, ref theCaster, ref theVictim, invoker, endLoc))
            {
                return false;
            }

            if (theVictim == null)
            {
                return false;
            }
            // Half of current health.
            GravityCrush(theCaster, theVictim, .50f);


            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_gravity_crush_75(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            
            bScriptSucceeded = false;

            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            WorldTile middleTile = null;
            dmCreature theCaster = null;
            dmCreature theVictim = null;
            if (!GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref middleTile, ref theCaster, ref theVictim, invoker, endLoc))
            {
                return false;
            }

            if (theVictim == null)
            {
                return false;
            }
            // Three quarters of current health.
            GravityCrush(theCaster, theVictim,.75f);

            bScriptSucceeded = true;
            return true;
        }

    }
}
