/*
 * Represents an integer tile coordinate as a mutable value type, with distance measures, adjacency
 * tests, arithmetic, conversion to and from an XNA Vector2, and XML save support. Coordinates at
 * or above zero count as valid, and Invalidate sets both to -1 to mark a missing location. Saving
 * writes an X element and then a Y element, and loading reads two elements in that same order.
 */
using System;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    public struct LocValue
    {
        public int X, Y;

        public LocValue(int x, int y)
        {
            X = x;
            Y = y;
        }

        public LocValue(LocValue copyFrom, int x, int y)
        {
            X = copyFrom.X + x;
            Y = copyFrom.Y + y;
        }

        /// <summary>
        /// Straight-line distance truncated to an int. For example, (0,0) to (3,4) gives 5, while
        /// (0,0) to (1,1) gives 1 because the square root of 2 is cut down.
        /// </summary>
        public int DistanceFrom(LocValue other)
        {
            return (int)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }

        /// <summary>
        /// Same sum as DistanceFrom but without the square root, for comparing distances. For
        /// example, (0,0) to (3,4) gives 25.
        /// </summary>
        public int SquareDistanceFrom(LocValue other)
        {
            return (X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y);
        }

        //finds the distance two tiles, disregarding walls
        public int FlatTileDistanceFrom(LocValue other)
        {
            int xDist = 0;
            int yDist = 0;

            // Returns the larger axis difference, so a diagonal step counts as one: (0,0) to (3,5)
            // gives 5. Math.Abs throws OverflowException on int.MinValue, which a wrapped
            // subtraction can produce, and that case is reported as int.MaxValue.
            try
            {
                xDist = Math.Abs(X - other.X);
                yDist = Math.Abs(Y - other.Y);
            }
            catch
            {
                return int.MaxValue;
            }

            return Math.Max(xDist, yDist);
        }

        public bool IsAdjacentTo(LocValue otherLoc, bool bAllowDiagonals)
        {
            // A tile is never adjacent to itself. Without diagonals, only the four orthogonal
            // neighbours pass: (2,2) and (3,3) are adjacent only when bAllowDiagonals is true.
            if (otherLoc.X == X && otherLoc.Y == Y)
                return false;

            int xDist = Math.Abs(otherLoc.X - X);
            int yDist = Math.Abs(otherLoc.Y - Y);

            if (xDist > 1 || yDist > 1)
                return false;

            if (bAllowDiagonals)
                return true;

            if (xDist == 0 && yDist == 1)
            {
                return true;
            }

            if (yDist == 0 && xDist == 1)
                return true;

            return false;
        }

        public void Invalidate()
        {
            X = Y = -1;
        }

        public bool IsValid()
        {
            // Valid only when both coordinates are non-negative, so (-1,5) is invalid as well as
            // the (-1,-1) left by Invalidate.
            if (X >= 0 && Y >= 0)
                return true;

            return false;
        }

        public void SetVal(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(LocValue self, LocValue other)
        {
            if (other.X == self.X && other.Y == self.Y)
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator !=(LocValue self, LocValue other)
        {
            if (other.X == self.X && other.Y == self.Y)
                return false;

            return true;
        }



        public static LocValue operator +(LocValue self, LocValue other)
        {
            LocValue retVal;

            retVal.X = self.X + other.X;
            retVal.Y = self.Y + other.Y;

            return retVal;
        }

        public static LocValue operator +(LocValue self, Microsoft.Xna.Framework.Vector2 other)
        {
            LocValue retVal;

            retVal.X = self.X + (int)other.X;
            retVal.Y = self.Y + (int)other.Y;

            return retVal;
        }

        public static LocValue operator -(LocValue self, LocValue other)
        {
            LocValue retVal;

            retVal.X = self.X - other.X;
            retVal.Y = self.Y - other.Y;

            return retVal;
        }

        public static LocValue operator -(LocValue self, Microsoft.Xna.Framework.Vector2 other)
        {
            LocValue retVal;

            retVal.X = self.X - (int)other.X;
            retVal.Y = self.Y - (int)other.Y;

            return retVal;
        }

        public static implicit operator Microsoft.Xna.Framework.Vector2(LocValue lv)
        {
            return new Microsoft.Xna.Framework.Vector2((float)lv.X, (float)lv.Y);
        }

        /// <summary>
        /// Casting to int truncates toward zero, so Vector2(2.7, -0.5) becomes (2,0). The Vector2
        /// operators above truncate the same way.
        /// </summary>
        public static implicit operator LocValue(Microsoft.Xna.Framework.Vector2 v)
        {
            LocValue retVal;

            retVal.X = (int)v.X;
            retVal.Y = (int)v.Y;

            return retVal;
        }

        public void WriteToXMLFile(ref EvlatroWriter_XML writer)
        {
            WriteToXMLFile(ref writer, "");
        }

        /// <summary>
        /// Element names are the prefix plus _x and _y. The one-argument overload passes an empty
        /// prefix.
        /// </summary>
        public void WriteToXMLFile(ref EvlatroWriter_XML writer, string elementName)
        {
            writer.WriteElementString(elementName + "_x", X.ToString());
            writer.WriteElementString(elementName + "_y", Y.ToString());
        }

        /// <summary>
        /// Reads the next two elements as X then Y without checking their names, so the reader must
        /// be positioned on the X element written by WriteToXMLFile.
        /// </summary>
        public void ReadFromXMLFile(XmlReader reader)
        {
            X = reader.ReadElementContentAsInt();
            Y = reader.ReadElementContentAsInt();
        }

        public override string ToString()
        {
            return "(" + X.ToString() + "," + Y.ToString() + ")";
        }
    }
}
