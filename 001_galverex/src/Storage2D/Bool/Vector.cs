namespace galverex.Storage2D.Bool
{
    public class Vector : galverex.Storage2D.Vector<bool>
    {
        public Vector(bool[] v, bool transpose = false) : base(v, transpose) { }
        public Vector(Vector v) : base(v) { }

        public override object Clone()
        {
            // Cloning goes through the copy constructor so the clone is typed as this Vector.
            return new Vector(this);
        }
    }
}
