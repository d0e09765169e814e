namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// Rotation about X; the matrix is rebuilt whenever the angle changes.
    /// </summary>
    public class RotXTransform : Transform3D
    {
        private double _angle;

        public RotXTransform(double angle)
            : base(_rotX(angle))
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
                Create(_rotX(value));
                _angle = value;
            }
        }
    }
}
