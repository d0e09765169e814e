using galverex.Maths.Integer;

namespace galverex.Storage2D
{
    public class Storage2DAdaptor<T> : Storage2D<T>
    {
        public Storage2DAdaptor(Storage2D<T> m)
            : base(m.Rows, m.Cols, m.Stride, m.Offset, m.StepSize, m.RawData)
        { }

        public Storage2DAdaptor(Storage2D<T> m, int row1, int col1, int row2, int col2)
            : base(row2 - row1 + 1, col2 - col1 + 1, m.Stride, row1 * m.StepSize + col1 * m.Stride + m.Offset, m.StepSize, m.RawData)
        { }

        public Storage2DAdaptor(Storage2D<T> m, Range rows, Range cols)
            : base(rows.StepCount, cols.StepCount, m.Stride * cols.StepSize, rows.From * m.StepSize + cols.From * m.Stride + m.Offset, m.StepSize * rows.StepSize, m.RawData)
        { }

        public static Storage2DAdaptor<T> ColumnAdaptor(Storage2D<T> m, int col)
        {
            return new Storage2DAdaptor<T>(m, 0, col, m.Rows - 1, col);
        }

        public static Storage2DAdaptor<T> RowAdaptor(Storage2D<T> m, int row)
        {
            return new Storage2DAdaptor<T>(m, row, 0, row, m.Cols - 1);
        }

        public override object Clone()
        {
            return new Storage2DAdaptor<T>((Storage2D<T>)base.Clone());
        }
    }
}
