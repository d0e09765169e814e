namespace galverex.Geometry
{
    /// <summary>
    /// Abstract interface 0f TwoDimensionals objects like Rectangle and Ellipsis
    /// </summary>
    public interface I2D<T>
    {
        /// <summary>
        /// Position that both rectangles and points share, which is what lets Contains take a point
        /// as I2D.
        /// </summary>
        T X { get; set; }
        T Y { get; set; }
    }

    public interface I3D<T> : I2D<T>
    {
        T Z { get; set; }
    }

    public interface IRectangle<T> : I2D<T>
    {
        // properties
        T Width { get; set; }
        T Height { get; set; }

        // methods
        bool IntersectsWith(IRectangle<T> rect);
        /// <summary>
        /// Takes I2D, so any point or other rectangle can be tested by position alone.
        /// </summary>
        bool Contains(I2D<T> p);
    }
}
