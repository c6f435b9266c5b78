/*
 * Holds three fixed opaque RGBA colors as static fields that drawing code shares.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public static class EvlatroColor
    {
        public static Color Cyan = new Color(29, 221, 247, 255);
        public static Color Yellow = new Color(239, 197, 27, 255);
        public static Color Orange = new Color(245, 125, 31, 255);
    }
}
