using System;

namespace DungeonMans
{
    public partial class dmEquippable
    {
        /// <summary>
        /// Item flag bits that ItemInformation has no name for. An item carrying an unmask bit
        /// (right hand, left hand or both) is equippable without the matching proficiency.
        /// </summary>
        [Flags]
        public enum ItemInfoFlags : ulong
        {
            UnMaskRight = 1UL << 40,
            UnMaskLeft = 1UL << 41,
            UnMaskBoth = 1UL << 42
        }
    }
}
