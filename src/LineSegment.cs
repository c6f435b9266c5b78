/*
 * Holds a 2D line segment; the constructor copies the X and Y of each given point into Start and
 * End.
 */
namespace DungeonMans
{
    using Microsoft.Xna.Framework;
    public class LineSegment
    {
        public Vector2 Start;
        public Vector2 End;

        public LineSegment(Vector2 _Start, Vector2 _End)
        {
            Start.X = _Start.X;
            Start.Y = _Start.Y;
            End.X = _End.X;
            End.Y = _End.Y;
        }
    }

}
