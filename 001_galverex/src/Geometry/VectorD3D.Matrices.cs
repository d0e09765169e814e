using galverex.Matrices;

namespace galverex.Geometry
{
    public partial struct VectorD3D
    {
        /// <summary>
        /// Reads X, Y, Z and W from the first four entries, e.g. the product of a Transform3D and
        /// a vector.
        /// </summary>
        public VectorD3D(VectorD v)
        {
            X = v[0];
            Y = v[1];
            Z = v[2];
            W = v[3];
        }

        /// <summary>
        /// A 4x1 column (x, y, z, w), ready to be multiplied by a Transform3D.
        /// </summary>
        public static implicit operator VectorD(VectorD3D v)
        {
            return new VectorD(v.X, v.Y, v.Z, v.W);
        }
    }
}
