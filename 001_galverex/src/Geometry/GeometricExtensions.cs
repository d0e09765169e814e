/*
 * Extension methods for System.Drawing points, rectangles and sizes. They provide named anchor
 * points on a rectangle, vector arithmetic on Point and PointF, rectangles centred on a point,
 * area and overlap measures, and conversion of unit-bearing sizes to a pixel Size. Integer
 * Rectangle versions find midpoints with integer division, while RectangleF versions keep
 * fractions, and conversions to integer go through RoundToInt. Each method is independent and
 * returns a new value without changing its arguments.
 */
using System.Drawing;
using System;
using galverex.Maths;
using galverex.Units;

namespace galverex.Geometry
{
    public static class GeometricExtensions
    {
        public static Point Center(this Rectangle rect)
        {
            // Integer division truncates. Rectangle(1, 1, 4, 3) has Right 5 and Bottom 4, so its
            // centre is (3, 2) rather than (3, 2.5).
            return new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
        }

        public static PointF Center(this RectangleF rect)
        {
            return new PointF((rect.Left + rect.Right) / 2.0F, (rect.Top + rect.Bottom) / 2.0F);
        }

        public static Point TopLeft(this Rectangle rect)
        {
            return new Point(rect.Left, rect.Top);
        }
        public static PointF TopLeft(this RectangleF rect)
        {
            return new PointF(rect.Left, rect.Top);
        }

        public static Point MiddleLeft(this Rectangle rect)
        {
            // Uses the same truncating midpoint as Center, on the vertical axis only.
            return new Point(rect.Left, (rect.Top + rect.Bottom) / 2);
        }

        public static PointF MiddleLeft(this RectangleF rect)
        {
            return new PointF(rect.Left, (rect.Top + rect.Bottom) / 2.0F);
        }

        public static Point MiddleRight(this Rectangle rect)
        {
            return new Point(rect.Right, (rect.Top + rect.Bottom) / 2);
        }

        public static PointF MiddleRight(this RectangleF rect)
        {
            return new PointF(rect.Right, (rect.Top + rect.Bottom) / 2.0F);
        }

        public static Point MiddleTop(this Rectangle rect)
        {
            // Uses the same truncating midpoint as Center, on the horizontal axis only.
            return new Point((rect.Left + rect.Right) / 2, rect.Top);
        }

        public static PointF MiddleTop(this RectangleF rect)
        {
            return new PointF((rect.Left + rect.Right) / 2.0F, rect.Top);
        }

        public static Point MiddleBottom(this Rectangle rect)
        {
            return new Point((rect.Left + rect.Right) / 2, rect.Bottom);
        }

        public static PointF MiddleBottom(this RectangleF rect)
        {
            return new PointF((rect.Left + rect.Right) / 2.0F, rect.Bottom);
        }

        public static Point TopRight(this Rectangle rect)
        {
            return new Point(rect.Right, rect.Top);
        }

        public static PointF TopRight(this RectangleF rect)
        {
            return new PointF(rect.Right, rect.Top);
        }

        public static Point BottomLeft(this Rectangle rect)
        {
            return new Point(rect.Left, rect.Bottom);
        }

        public static PointF BottomLeft(this RectangleF rect)
        {
            return new PointF(rect.Left, rect.Bottom);
        }

        public static Point BottomRight(this Rectangle rect)
        {
            return new Point(rect.Right, rect.Bottom);
        }

        public static PointF BottomRight(this RectangleF rect)
        {
            return new PointF(rect.Right, rect.Bottom);
        }

        public static float IoU(this RectangleF rect1, RectangleF rect2)
        {
            // RectangleF.Intersect returns an empty rectangle when the two do not overlap, so the
            // result is then 0. Two 2×2 squares offset by 1 along X give 2 / (4 + 4 − 2), about
            // 0.33. Two zero-area rectangles give 0/0, which is NaN.
            var inter = RectangleF.Intersect(rect1, rect2);
            var interArea = inter.Width * inter.Height;
            var unionArea = rect1.Width * rect1.Height + rect2.Width * rect2.Height - interArea;

            return interArea / unionArea;
        }

        public static Point ToIntPoint(this PointF pt)
        {
            // Rounds each coordinate through RoundToInt.
            return new Point(pt.X.RoundToInt(), pt.Y.RoundToInt());
        }

        public static double Norm(this PointF pt)
        {
            // The squares are summed in float, and only the square root is taken in double.
            return Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y);
        }

        public static double Norm2(this PointF pt)
        {
            // Returns the squared length without the square root, which is enough for comparing
            // lengths.
            return pt.X * pt.X + pt.Y * pt.Y;
        }

        public static double Distance(this PointF pt1, PointF pt2)
        {
            // For example, (0, 0) to (3, 4) gives 5.
            return Math.Sqrt((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y));
        }

        public static PointF Normalize(this PointF pt)
        {
            // A zero vector has norm 0, so both components become NaN (0/0).
            float norm = (float)(pt.Norm());
            return new PointF(pt.X / norm, pt.Y / norm);
        }

        public static Point Add(this Point pt, Point pt2)
        {
            return new Point(pt.X + pt2.X, pt.Y + pt2.Y);
        }

        public static Point AddWeighted(this Point pt, Point pt2, int alpha)
        {
            // Adds pt2 scaled by alpha; alpha = -1 gives the same result as Sub.
            return new Point(pt.X + pt2.X * alpha, pt.Y + pt2.Y * alpha);
        }

        public static Point Sub(this Point pt, Point pt2)
        {
            return new Point(pt.X - pt2.X, pt.Y - pt2.Y);
        }

        public static Rectangle GetRectangle(this Point pt, Size size)
        {
            // Centres a rectangle of the given size on pt. The top-left corner is pt minus half
            // the size, computed in double and then rounded, while width and height stay exact; pt
            // (10, 10) with size 4×4 gives (8, 8, 4, 4).
            return new Rectangle((pt.X - size.Width / 2.0).RoundToInt(), (pt.Y - size.Height / 2.0).RoundToInt(), size.Width, size.Height);
        }

        public static PointF Add(this PointF pt, PointF pt2)
        {
            return new PointF(pt.X + pt2.X, pt.Y + pt2.Y);
        }

        public static PointF AddWeighted(this PointF pt, PointF pt2, float alpha)
        {
            return new PointF(pt.X + pt2.X * alpha, pt.Y + pt2.Y * alpha);
        }

        public static PointF SubWeighted(this PointF pt, PointF pt2, float alpha)
        {
            return new PointF(pt.X - pt2.X * alpha, pt.Y - pt2.Y * alpha);
        }

        public static PointF Sub(this PointF pt, PointF pt2)
        {
            return new PointF(pt.X - pt2.X, pt.Y - pt2.Y);
        }

        public static RectangleF GetRectangle(this PointF pt, SizeF size)
        {
            // Float version of the same centring, without rounding.
            return new RectangleF(pt.X - size.Width / 2, pt.Y - size.Height / 2, size.Width, size.Height);
        }

        public static bool Contains(this Rectangle rect, PointF pt)
        {
            // Rounds the point first and then tests it with Rectangle.Contains, which includes the
            // left and top edges but excludes Right and Bottom.
            return rect.Contains(pt.X.RoundToInt(), pt.Y.RoundToInt());
        }

        public static bool Contains(this Rectangle rect, Point2D pt)
        {
            return rect.Contains(pt.X.RoundToInt(), pt.Y.RoundToInt());
        }

        public static Point[] GetCorners(this Rectangle rect)
        {
            // Lists the corners as top-left, top-right, bottom-right, bottom-left, which runs
            // clockwise on screen where Y grows downward.
            return new[]
            {
                rect.TopLeft(),
                rect.TopRight(),
                rect.BottomRight(),
                rect.BottomLeft()
            };
        }

        public static int Area(this Rectangle rect)
        {
            return rect.Width * rect.Height;
        }

        /// <summary>
        /// Returns whether a rectangle is not at least 1 px wide and 1 px high.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <returns>True - if it is not an rectangle at least 1 px wide and 1 px high. False - at least 1px by 1px.</returns>
        public static bool IsEmptyArea(this Rectangle rect)
        {
            // Zero in either dimension, or exactly one negative dimension, gives a product of zero
            // or less.
            return rect.Width * rect.Height <= 0;
        }

        public static bool FitInside(this Rectangle rect, Size checkSize)
        {
            // Tests only the right and bottom edges, and strictly. A rect with X = 0 and Width =
            // 10 against checkSize.Width = 10 gives 10 < 10, which is false.
            return rect.X + rect.Width < checkSize.Width && rect.Y + rect.Height < checkSize.Height;
        }

        public static PointF[] GetCorners(this RectangleF rect)
        {
            return new[]
            {
                rect.TopLeft(),
                rect.TopRight(),
                rect.BottomRight(),
                rect.BottomLeft()
            };
        }


        #region Size-specific operations

        public static Size SystemSize(this Size<galverex.Units.Distance> uSize, galverex.Units.Distance.Unit unit)
        {
            // Reads each dimension in the requested unit through its indexer and rounds it to int
            // with RoundToInt.
            return new Size(uSize.Width[unit].RoundToInt(), uSize.Height[unit].RoundToInt());
        }
        public static Size SystemSize(this Size<galverex.Units.Force> uSize, galverex.Units.Force.Unit unit)
        {
            return new Size(uSize.Width[unit].RoundToInt(), uSize.Height[unit].RoundToInt());
        }
        public static Size SystemSize(this Size<galverex.Units.Speed> uSize, galverex.Units.Speed.Unit unit)
        {
            return new Size(uSize.Width[unit].RoundToInt(), uSize.Height[unit].RoundToInt());
        }
        public static bool IsEmptyArea(this Size size)
        {
            // Applies the same product rule as IsEmptyArea for rectangles.
            return size.Width * size.Height <= 0;
        }
        public static bool IsEmptyArea(this SizeF size)
        {
            return size.Width * size.Height <= 0;
        }
        #endregion
    }
}
