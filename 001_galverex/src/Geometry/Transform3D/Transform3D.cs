/*
 * A 4x4 homogeneous transformation matrix built on MatrixD. Protected helpers produce the standard
 * matrices, and public factories wrap them in named subclasses. Subclasses pass a helper result to
 * the base constructor and call Create again from their setters, so Create is where entries are
 * overwritten and the 4x4 size is enforced. Matrices act on a vector placed to their right, so in
 * a product the rightmost factor is applied first.
 */
using System;
using galverex.Matrices;
using System.ComponentModel;
using galverex.Maths;

namespace galverex.Geometry.Transform3D
{
    // homogenous transformation matrix

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Transform3D : MatrixD
    {
        /// <summary>
        /// Sets the four diagonal entries to 1. The helpers below start from this instance and
        /// assign only the entries their matrix needs.
        /// </summary>
        public Transform3D()
            : base(4, 4)
        {
            this[0, 0] = 1;
            this[1, 1] = 1;
            this[2, 2] = 1;
            this[3, 3] = 1;
        }

        public Transform3D(MatrixD m)
            : base(4, 4)
        {
            Create(m);
        }

        #region helpers

        /// <summary>
        /// Copies all sixteen entries from m in place, so a subclass can replace its matrix without
        /// creating a new object. Any size other than 4x4 throws ArgumentException before anything
        /// is written.
        /// </summary>
        protected void Create(MatrixD m)
        {
            if (m.Rows != 4 || m.Cols != 4)
                throw new ArgumentException("Dimensions must agree (4x4)");

            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    this[row, col] = m[row, col];
        }

        /// <summary>
        /// The inverse from MathFunc.Inv is copied into a new plain Transform3D, so subclass values
        /// such as Scaling are not carried over.
        /// </summary>
        public static Transform3D Inv(Transform3D t)
        {
            return new Transform3D(MathFunc.Inv(t));
        }

        protected static Transform3D _eye()
        {
            return new Transform3D { [0, 0] = 1, [1, 1] = 1, [2, 2] = 1, [3, 3] = 1 };
        }

        /// <summary>
        /// Rotates about the x axis by angle radians: y' = cos*y - sin*z, z' = sin*y + cos*z, while
        /// x and w are kept.
        /// </summary>
        protected static Transform3D _rotX(double angle)
        {
            if (angle.IsNaN())
                throw new ArgumentException("angle must not be NaN");

            var sin = Math.Sin(angle);
            var cos = Math.Cos(angle);

            return new Transform3D { [0, 0] = 1, [1, 1] = cos, [1, 2] = -sin, [2, 1] = sin, [2, 2] = cos, [3, 3] = 1 };
        }

        protected static Transform3D _rotY(double angle)
        {
            if (angle.IsNaN())
                throw new ArgumentException("angle must not be NaN");

            var sin = Math.Sin(angle);
            var cos = Math.Cos(angle);

            return new Transform3D { [0, 0] = cos, [0, 2] = sin, [1, 1] = 1, [2, 0] = -sin, [2, 2] = cos, [3, 3] = 1 };
        }

        /// <summary>
        /// Example: angle pi/2 gives cos 0 and sin 1, so (1,0,0) maps to (0,1,0).
        /// </summary>
        protected static Transform3D _rotZ(double angle)
        {
            if (angle.IsNaN())
                throw new ArgumentException("angle must not be NaN");

            var sin = Math.Sin(angle);
            var cos = Math.Cos(angle);

            return new Transform3D { [0, 0] = cos, [0, 1] = -sin, [1, 0] = sin, [1, 1] = cos, [2, 2] = 1, [3, 3] = 1 };
        }

        /// <summary>
        /// W is checked for NaN as well, though only X, Y and Z reach the matrix.
        /// </summary>
        protected static Transform3D _trans(VectorD3D v)
        {
            if (v.X.IsNaN() || v.Y.IsNaN() || v.Z.IsNaN() || v.W.IsNaN())
                throw new ArgumentException("Vector must not contain any NaN values.");
            return _trans(v.X, v.Y, v.Z);
        }

        protected static Transform3D _trans(double x, double y, double z)
        {
            if (x.IsNaN() || y.IsNaN() || z.IsNaN())
                throw new ArgumentException("Displacement must not contain any NaN values.");

            // The displacement sits in the last column, so each shift is multiplied by the
            // vector's W: it is added in full when W is 1 and has no effect when W is 0.
            return new Transform3D { [0, 0] = 1, [1, 1] = 1, [2, 2] = 1, [3, 3] = 1, [0, 3] = x, [1, 3] = y, [2, 3] = z };
        }

        protected static Transform3D _scale(double x, double y, double z)
        {
            if (x.IsNaN() || y.IsNaN() || z.IsNaN())
                throw new ArgumentException("Scale must not contain any NaN values.");

            return new Transform3D { [0, 0] = x, [1, 1] = y, [2, 2] = z, [3, 3] = 1 };
        }

        protected static Transform3D _scale(VectorD3D v)
        {
            if (v.X.IsNaN() || v.Y.IsNaN() || v.Z.IsNaN() || v.W.IsNaN())
                throw new ArgumentException("Scale must not contain any NaN values.");

            return _scale(v.X, v.Y, v.Z);
        }

        protected static Transform3D _perspective(double d)
        {
            if (d.IsNaN() || d == 0)
                throw new ArgumentException("Perspective must not be NaN or zero.");

            // [3,3] is set to zero, so a point's new W is z/d; dividing by W projects it. Zero d
            // would divide by zero and is refused.
            return new Transform3D { [0, 0] = 1, [1, 1] = 1, [3, 2] = (1 / d), [3, 3] = 0 };
        }

        #endregion helpers

        public static EyeTransform Eye()
        {
            return new EyeTransform();
        }

        public static TranslateTransform Trans(VectorD3D v)
        {
            return new TranslateTransform(v);
        }

        public static TranslateTransform Trans(double x, double y, double z)
        {
            return new TranslateTransform(new VectorD3D(x, y, z));
        }

        public static ScaleTransform Scale(double x, double y, double z)
        {
            return new ScaleTransform(new VectorD3D(x, y, z));
        }

        public static ScaleTransform Scale(VectorD3D v)
        {
            return new ScaleTransform(v);
        }

        public static RotXTransform RotX(double angle)
        {
            return new RotXTransform(angle);
        }

        public static RotYTransform RotY(double angle)
        {
            return new RotYTransform(angle);
        }

        public static RotZTransform RotZ(double angle)
        {
            return new RotZTransform(angle);
        }

        public static PerspectiveTransform Perspective(double d)
        {
            return new PerspectiveTransform(d);
        }

        /// <summary>
        /// Returns translation times RotX times RotY times RotZ, so a vector is rotated about z,
        /// then y, then x, and then shifted. Each NaN component becomes 0, meaning no shift or no
        /// rotation on that axis; only all six NaN throws. Example: X=NaN, Y=NaN, Z=5 and all
        /// rotations NaN give a pure shift of 5 along z.
        /// </summary>
        public static Transform3D Full(Coordinate transformationParams)
        {
            var tp = new Coordinate(transformationParams);   // Make a copy of it so that we can safely change some NANs to zero without any negtive side effects.
            var numberOfNans = 0;
            if (double.IsNaN(tp.X))
            {
                tp.X = 0;
                numberOfNans++;
            }
            if (double.IsNaN(tp.Y))
            {
                tp.Y = 0;
                numberOfNans++;
            }
            if (double.IsNaN(tp.Z))
            {
                tp.Z = 0;
                numberOfNans++;
            }
            if (double.IsNaN(tp.RotX))
            {
                tp.RotX = 0;
                numberOfNans++;
            }
            if (double.IsNaN(tp.RotY))
            {
                tp.RotY = 0;
                numberOfNans++;
            }
            if (double.IsNaN(tp.RotZ))
            {
                tp.RotZ = 0;
                numberOfNans++;
            }

            if (numberOfNans == 6)
                throw new ArgumentException("All components of transformationParams are NaN.");

            return Trans(tp.X, tp.Y, tp.Z) * (RotX(tp.RotX) * RotY(tp.RotY) * RotZ(tp.RotZ));
        }

        /// <summary>
        /// The product passes through Create, so a non-4x4 result throws, and the result is always
        /// a plain Transform3D even when both operands share a subclass.
        /// </summary>
        public static Transform3D operator *(Transform3D t1, Transform3D t2)
        {
            return new Transform3D((MatrixD)t1 * (MatrixD)t2);
        }

        public static VectorD3D operator *(Transform3D t1, VectorD3D v)
        {
            return new VectorD3D(((MatrixD)t1 * (MatrixD)v).ToVector());
        }

        /// <summary>
        /// Uses the converter registered for the runtime type and prefixes the type name without
        /// "Transform"; a ScaleTransform starts with "Scale: ". Without a registered converter it
        /// falls back to the MatrixD text.
        /// </summary>
        public override string ToString()
        {
            var tc = Serialization.ParameterNodes.ParameterNode.GetTypeConverter(GetType());
            return tc == null
                ? base.ToString()
                : String.Format("{0}: {1}", GetType().Name.Replace("Transform", String.Empty), tc.ConvertToString(this));
        }
    }
}
