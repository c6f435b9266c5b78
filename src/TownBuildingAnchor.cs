using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class TownBuildingAnchor
    {
        public int iTileID; //which building does this anchor belong to?
        public CompassDirection directionOfProperty;   //we won't include the up/down directions in this enum
        /// <summary>
        /// Coordinates are in level tiles, with y growing southward.
        /// </summary>
        public LocValue propertyNWCorner;   //xy in level coordinates of NW (upper left) corner of this property, north = negative y
    }
}
