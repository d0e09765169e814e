/*
 * Value type holding three independent flags, with equality, hashing and component-wise logical
 * operators so it can be compared and combined like a small mask. Design-time tools handle it
 * through Bool3DObjectConverter.
 */
using System;

namespace galverex.Geometry
{
    /// <summary>
    ///  A 3D-structure with three bool-s. 
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(Bool3DObjectConverter))]
    public struct Bool3D : I2D<bool>, I3D<bool>
    {
        public Bool3D(bool x, bool y, bool z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Widens a Bool2D by appending a Z flag.
        /// </summary>
        public Bool3D(Bool2D p, bool z)
        {
            X = p.X;
            Y = p.Y;
            Z = z;
        }

        public bool X { get; set; }

        public bool Y { get; set; }

        public bool Z { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // An exact type check, so a boxed Bool2D or any other I3D<bool> is never equal, even
            // with matching flags.
            if (obj.GetType() != typeof(Bool3D)) return false;
            Bool3D p = (Bool3D)obj;
            return p.X == X && p.Y == Y && p.Z == Z;
        }

        /// <summary>
        /// Checks if all values are true.
        /// </summary>
        public bool IsAllTrue
        {
            get { return X && Y && Z; }
        }

        /// <summary>
        /// checks if all values are false.
        /// </summary>
        public bool IsAllFalse
        {
            get { return !X && !Y && !Z; }
        }

        public static bool operator ==(Bool3D p1, Bool3D p2)
        {
            // Equals(object) boxes p2, so the comparison goes through the type-checked path above.
            return p1.Equals(p2);
        }

        public static bool operator !=(Bool3D p1, Bool3D p2)
        {
            return !p1.Equals(p2);
        }

        /// <summary>
        /// Flips every flag; for example, !(T, F, F) gives (F, T, T).
        /// </summary>
        public static Bool3D operator !(Bool3D p)
        {
            return new Bool3D(!p.X, !p.Y, !p.Z);
        }

        public static Bool3D operator |(Bool3D p1, Bool3D p2)
        {
            // Component-wise OR with no short-circuit; for example, (T, F, F) | (F, F, T) gives
            // (T, F, T).
            return new Bool3D(p1.X | p2.X, p1.Y | p2.Y, p1.Z | p2.Z);
        }

        public static Bool3D operator &(Bool3D p1, Bool3D p2)
        {
            return new Bool3D(p1.X & p2.X, p1.Y & p2.Y, p1.Z & p2.Z);
        }

        public override int GetHashCode()
        {
            // XOR of the per-flag hashes, so equal values always hash alike, as Equals requires.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("X={0} Y={1} Z={2}", X, Y, Z);
        }
    }
}
