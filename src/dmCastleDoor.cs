using System.Collections.Generic;

namespace DungeonMans
{
	/// <summary>
	/// One segment of a fortress gate. The segments of a gate know each other and stand or fall
	/// as one: when any segment is destroyed, by the battering ram or by blows, the rest fall with
	/// it and the fortress is told its gate is down. A door never acts.
	/// </summary>
	public class dmCastleDoor : dmObstacleCreature
	{
		public List<dmCastleDoor> allDoors;     // every segment of this gate, this one included

		public dmCastleDoor() : base()
		{
			allDoors = new List<dmCastleDoor>();
		}

		/// <summary>
		/// A blow from the ram: the damage lands on this segment and the gate shakes.
		/// </summary>
		public void BeRammed(int iDamage, dmBatteringRamController ram)
		{
			dmGame theGame = dmUtilities.theGame;

			dmEmitter impact = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter");
			impact.Location = Location;

			foreach (dmCastleDoor door in allDoors)
			{
				door.fActorShake = 0.5f;
			}
			fActorShake = 0.5f;

			TakeDamage(new DamageData(iDamage, DamageTypes.DMG_MELEE), ram);
		}

		public override void Died(dmActor killer)
		{
			bool bFirstDeath = !bDead;
			base.Died(killer);
			if (!bFirstDeath)
			{
				return;
			}

			// The whole gate comes down with this segment.
			foreach (dmCastleDoor door in allDoors)
			{
				if (door != this && !door.bDead && !door.bKilledAndNeedToHandleDeadEvent)
				{
					door.health = 0;
					door.SetKilledFlag(killer);
				}
			}

			dmEnemyFortress fortress = dmUtilities.theGame.theCurrentLevel as dmEnemyFortress;
			if (fortress != null)
			{
				fortress.CastleGateDestroyed();
			}
		}
	}
}
