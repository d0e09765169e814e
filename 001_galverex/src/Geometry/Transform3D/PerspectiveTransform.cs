namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// Perspective projection with the distance d; a point's new W is z/d.
    /// </summary>
    public class PerspectiveTransform : Transform3D
    {
        public PerspectiveTransform(double d)
            : base(_perspective(d))
        {
            D = d;
        }

        public double D { get; }
    }
}
