/*
 * Holds one boolean per axis, X and Y, as a serializable value type. It supports value equality,
 * per-axis not, or and and, and two checks for whether both axes agree.
 */
using System;
using System.ComponentModel;

namespace galverex.Geometry
{
    [Serializable]
    [TypeConverter(typeof(Bool2DObjectConverter))]
    public struct Bool2D : I2D<bool>
    {
        public Bool2D(bool x, bool y)
        {
            this.X = x;
            this.Y = y;
        }

        public bool X { get; set; }

        public bool Y { get; set; }

        /// <summary>
        /// This is not the negation of IsAllFalse: a mixed pair such as (true,false) is neither all
        /// true nor all false.
        /// </summary>
        public bool IsAllTrue => X && Y;

        public bool IsAllFalse => !X && !Y;

        /// <summary>
        /// Null or any other type returns false before the unboxing cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Bool2D))
                return false;
            var type = (Bool2D)obj;
            return Equals(type);
        }

        public bool Equals(Bool2D b)
        {
            return X == b.X && Y == b.Y;
        }

        public static bool operator ==(Bool2D p1, Bool2D p2)
        {
            return p1.Equals(p2);
        }

        public static bool operator !=(Bool2D p1, Bool2D p2)
        {
            return !p1.Equals(p2);
        }
        /// <summary>
        /// Each axis flips on its own, so !(true,false) gives (false,true).
        /// </summary>
        public static Bool2D operator !(Bool2D p)
        {
            return new Bool2D(!p.X, !p.Y);
        }
        public static Bool2D operator |(Bool2D p1, Bool2D p2)
        {
            return new Bool2D(p1.X | p2.X, p1.Y | p2.Y);
        }
        /// <summary>
        /// Works per axis: (true,false) &amp; (true,true) gives (true,false).
        /// </summary>
        public static Bool2D operator &(Bool2D p1, Bool2D p2)
        {
            return new Bool2D((p1.X && p2.X), (p1.Y && p2.Y));
        }
        /// <summary>
        /// Bool hashes are 1 or 0, so mixed pairs hash to 1 and matching pairs hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("X={0} Y={1}", X, Y);
        }
    }
}
