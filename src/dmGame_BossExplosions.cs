using System;

namespace DungeonMans
{
    public partial class dmGame
    {
        /// <summary>
        /// A second boss dying in the same death cinematic: it rises, shakes and explodes along
        /// with songAndDance_dyingBoss until the cinematic ends.
        /// </summary>
        public void DoAdditionalExplosionsOnMonster(dmMonster otherBoss)
        {
            DeadBossSongAndDanceExplosions explosions = new DeadBossSongAndDanceExplosions();
            explosions.Initialize(otherBoss);
            additionalDeadBossExplosions.Add(explosions);
        }
    }
}
