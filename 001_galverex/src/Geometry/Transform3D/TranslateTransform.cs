/*
 * A 4x4 translation matrix that also remembers its displacement vector. Each setter stores the new
 * value in _displacement first and then rebuilds all entries with _trans and Create, so vector and
 * matrix stay in step. A NaN component makes _trans throw ArgumentException.
 */
using System.ComponentModel;

namespace galverex.Geometry.Transform3D
{
    public class TranslateTransform : Transform3D
    {
        /// <summary>
        /// Starts at (0,0,0), matching the matrix the parameterless constructor builds from
        /// _trans(0,0,0).
        /// </summary>
        private VectorD3D _displacement = new VectorD3D(0, 0, 0);

        public TranslateTransform()
            : base(_trans(0, 0, 0))
        { }

        public TranslateTransform(VectorD3D displacement)
            : base(_trans(displacement))
        {
            _displacement = displacement;
        }

        [Browsable(false)]
        public VectorD3D Displacement
        {
            get
            {
                return _displacement;
            }

            set
            {
                _displacement = value;
                Create(_trans(_displacement));
            }
        }

        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double X
        {
            get
            {
                return _displacement.X;
            }

            set
            {
                // Changing one axis rebuilds the whole matrix from the stored vector, so the other
                // two shifts are kept.
                _displacement.X = value;
                Create(_trans(_displacement));
            }
        }

        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double Y
        {
            get
            {
                return _displacement.Y;
            }

            set
            {
                _displacement.Y = value;
                Create(_trans(_displacement));
            }
        }

        [TypeConverter(typeof(TypeConverters.FormularTypeConverter))]
        public double Z
        {
            get
            {
                return _displacement.Z;
            }

            set
            {
                _displacement.Z = value;
                Create(_trans(_displacement));
            }
        }
    }
}
