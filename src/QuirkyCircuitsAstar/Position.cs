using System;
using System.Collections.Generic;

namespace QuirkyCircuitsAstar
{
    /// <summary>
    /// A grid cell; X grows to the East, Y grows to the South. Fields, so JsonUtility writes them.
    /// </summary>
    [Serializable]
    public class Position
    {
        public int X;
        public int Y;

        public Position() { }

        public Position(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int ManhattenDistanceTo(Position other)
        {
            return Math.Abs(X - other.X) + Math.Abs(Y - other.Y);
        }

        /// <summary>
        /// The cells strictly between this cell and the other one when both lie on one row or one
        /// column; empty otherwise.
        /// </summary>
        public List<Position> GetPositionsInBetween(Position other)
        {
            var between = new List<Position>();
            if (X == other.X)
            {
                for (int y = Math.Min(Y, other.Y) + 1; y < Math.Max(Y, other.Y); y++)
                {
                    between.Add(new Position(X, y));
                }
            }
            else if (Y == other.Y)
            {
                for (int x = Math.Min(X, other.X) + 1; x < Math.Max(X, other.X); x++)
                {
                    between.Add(new Position(x, Y));
                }
            }
            return between;
        }

        public override bool Equals(object obj)
        {
            return obj is Position other && X == other.X && Y == other.Y;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y);
        }

        public static bool operator ==(Position a, Position b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(Position a, Position b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return $"({X}, {Y})";
        }
    }
}
