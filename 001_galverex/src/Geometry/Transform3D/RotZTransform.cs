namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// Rotation about Z; the matrix is rebuilt whenever the angle changes.
    /// </summary>
    public class RotZTransform : Transform3D
    {
        private double _angle;

        public RotZTransform(double angle)
            : base(_rotZ(angle))
        {
            _angle = angle;
        }

        /// <summary>
        /// In radians.
        /// </summary>
        public double Angle
        {
            get
            {
                return _angle;
            }

            set
            {
                Create(_rotZ(value));
                _angle = value;
            }
        }
    }
}
