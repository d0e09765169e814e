namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// Rotation about Y; the matrix is rebuilt whenever the angle changes.
    /// </summary>
    public class RotYTransform : Transform3D
    {
        private double _angle;

        public RotYTransform(double angle)
            : base(_rotY(angle))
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
                Create(_rotY(value));
                _angle = value;
            }
        }
    }
}
