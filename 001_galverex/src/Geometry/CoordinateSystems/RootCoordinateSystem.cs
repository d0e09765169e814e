namespace galverex.Geometry.CoordinateSystems
{
    /// <summary>
    /// The top frame of a CoordinateSystemGraph: it has no parent, so its transform is the
    /// identity and its stack is empty.
    /// </summary>
    public class RootCoordinateSystem : BaseCoordinateSystem
    {
        public RootCoordinateSystem() { }

        public RootCoordinateSystem(string name) : base(name) { }

        public override string TransfoDescription => string.Empty;

        public override Transform3D.Transform3D ToParentTransform => new Transform3D.Transform3D();

        public override Transform3D.Transform3D[] ToParentTransformStack => new Transform3D.Transform3D[0];
    }
}
