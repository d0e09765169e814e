namespace galverex.Geometry.Transform3D
{
    /// <summary>
    /// The identity transform.
    /// </summary>
    public class EyeTransform : Transform3D
    {
        public EyeTransform()
            : base(_eye())
        { }
    }
}
