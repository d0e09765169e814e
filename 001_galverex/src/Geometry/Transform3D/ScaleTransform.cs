/*
 * A 4x4 scaling matrix that also remembers its scale vector. Every setter stores the new value in
 * _scaleProperty first and then rebuilds all sixteen entries through _scale and Create, so vector
 * and matrix stay in step. A NaN component makes _scale throw ArgumentException.
 */
using System.ComponentModel;

namespace galverex.Geometry.Transform3D
{
    public class ScaleTransform : Transform3D
    {
        /// <summary>
        /// Starts at (1,1,1) so it agrees with the matrix the parameterless constructor builds from
        /// _scale(1,1,1).
        /// </summary>
        private VectorD3D _scaleProperty = new VectorD3D(1, 1, 1);

        public ScaleTransform()
            : base(_scale(1, 1, 1))
        { }

        public ScaleTransform(VectorD3D scale)
            : base(_scale(scale))
        {
            _scaleProperty = scale;
        }

        [Browsable(false)]
        public VectorD3D Scaling
        {
            get
            {
                return _scaleProperty;
            }

            set
            {
                _scaleProperty = value;
                Create(_scale(_scaleProperty));
            }
        }

        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double X
        {
            get
            {
                return _scaleProperty.X;
            }

            set
            {
                // Changing one factor rebuilds the whole matrix from the stored vector, so the
                // other two factors are kept.
                _scaleProperty.X = value;
                Create(_scale(_scaleProperty));
            }
        }

        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double Y
        {
            get
            {
                return _scaleProperty.Y;
            }

            set
            {
                _scaleProperty.Y = value;
                Create(_scale(_scaleProperty));
            }
        }

        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double Z
        {
            get
            {
                return _scaleProperty.Z;
            }

            set
            {
                _scaleProperty.Z = value;
                Create(_scale(_scaleProperty));
            }
        }
    }
}
