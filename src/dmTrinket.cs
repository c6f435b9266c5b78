namespace DungeonMans
{
    public class dmTrinket : dmEquippable
    {
        /// <summary>
        /// Four stats indexed by CharacterStat: 0 and 1 strength and skill, 2 science, 3 cyriro,
        /// going by ForceRingStats.
        /// </summary>
        public int[] statBonuses;

        public dmTrinket()
            : base()
        {
            statBonuses = new int[4];
        }
    }
}
