using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using galverex.Exceptions;
using galverex.Geometry;
using galverex.Geometry.CoordinateSystems;
using galverex.Geometry.Transform2D;
using galverex.Geometry.Transform3D;
using galverex.Serialization.ParameterNodes;
using galverex.Units;
using Xunit;
using Coordinate = galverex.Geometry.Coordinate;
using T3 = galverex.Geometry.Transform3D.Transform3D;

namespace ProofsAndAlgorithms.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void UnitsParseConvertAndPrint()
        {
            // Parsing reads the unit, and ValueSI is in base units: 3 mm gives 0.003 m and 0.3 cm.
            Distance d = "3 mm";
            Assert.Equal(0.003, d.ValueSI, 12);
            Assert.Equal(0.3, d[Distance.Unit.cm], 12);
            Assert.Equal("3 mm", d.ToString());

            Angle a = "90°";
            Assert.Equal(Math.PI / 2, a.ValueSI, 12);

            // 36 km/h is 36000 m per 3600 s, which is 10 m/s.
            Speed s = "36 km/h";
            Assert.Equal(10, s.ValueSI, 12);
            Assert.Equal("10 m/s", s.ToString(Speed.Unit.m_per_sec));

            Duration t = "1.5 ms";
            Assert.Equal(0.0015, t.ValueSI, 12);
            // Parsing accepts "ms", but printing writes "msec".
            Assert.Equal("1.5 msec", t.ToString());
            Assert.Equal(TimeSpan.FromMilliseconds(1500), (TimeSpan)(Duration)"1500 ms");
            Assert.Equal(TimeSpan.FromMilliseconds(2300), (TimeSpan)(Duration)"2.3 s");
            // The per-mille sign divides by 1000, so 7‰ gives 0.007.
            Assert.Equal(0.007, ((Ratio)"7‰").ValueSI, 12);
            Duration n = "12 ns";
            Assert.Equal(12e-9, n.ValueSI, 15);

            // A number with no unit is taken as the SI value.
            AngularSpeed w = "2";
            Assert.Equal(2, w.ValueSI, 12);
            // NaN printed and parsed back stays NaN.
            AngularSpeed nan = new AngularSpeed(double.NaN).ToString();
            Assert.True(nan.IsNan);

            // An unknown unit is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => { Distance bad = "3 parsec"; });
        }

        [Fact]
        public void PointAndSizeArithmeticWithUnits()
        {
            var p1 = new Point<Distance>("5 mm", "2 mm", "1 mm");
            var p2 = new Point<Distance>("1 mm", "1 mm", "1 mm");
            var diff = p1 - p2;
            Assert.Equal(0.004, diff.X.ValueSI, 12);
            // p1 + 2·p2 - p2 - p2 is p1 again, so Y is 2 mm = 0.002, and 0.002 - 0.001 leaves
            // 0.001.
            Assert.Equal(0.001, (p1 + p2 * 2 - p2 - p2).Y.ValueSI - 0.001, 12);
            Assert.Equal(-0.0025, (-p1 / 2).X.ValueSI, 12);
            var conv = new galverex.Units.PointTypeConverter<Distance>();
            // Z is 1 mm - 1 mm and prints as "0 mm", not blank.
            Assert.Equal("X=4 mm Y=1 mm Z=0 mm", conv.ConvertToString(diff));
            // Text without Z still parses.
            var back = (Point<Distance>)conv.ConvertFromString("X=4 mm Y=1 mm");
            Assert.Equal(0.004, back.X.ValueSI, 12);

            var s = new galverex.Units.Size<Distance>("3 mm", "1 mm") - new galverex.Units.Size<Distance>("1 mm", "1 mm");
            Assert.Equal(0.002, s.Width.ValueSI, 12);
            Assert.Equal("Width=2 mm Height=0 mm", new galverex.Units.SizeTypeConverter<Distance>().ConvertToString(s));
        }

        [Fact]
        public void CoordinateArithmeticBoundsAndNaN()
        {
            // The first coordinate gives no rotation, and the test expects the sum's RotZ to be
            // NaN even though the second one gives 0.5.
            var c = new Coordinate(1, 2, 3) + new Coordinate(1, 1, 1, 0, 0, 0.5);
            Assert.Equal(2, c.X);
            Assert.True(double.IsNaN(c.RotZ));
            Assert.Equal(new Coordinate(1, 0, 0), new Coordinate(3, 2, 3) - new Coordinate(2, 2, 3));
            // (3, 4) lies 5 from the origin, so a bound of 5.01 holds it and 4.99 does not. The
            // NaN Z does not make the first check fail.
            Assert.True(new Coordinate(3, 4, double.NaN).IsInBounds(new Coordinate(0, 0, 0), 5.01, 1));
            Assert.False(new Coordinate(3, 4, 0).IsInBounds(new Coordinate(0, 0, 0), 4.99, 1));
            // Axes left out of the text stay NaN and are left out again when printing.
            var parsed = (Coordinate)new CoordinateTypeConverter().ConvertFromString("X=1 RotZ=90");
            Assert.True(double.IsNaN(parsed.Y));
            Assert.Equal("X=1 RotZ=90", parsed.ToString());
        }

        [Fact]
        public void Transform3DCompositionOnPointAndDirection()
        {
            // The right-hand factor acts first. (1,0,0) turns to (0,1,0) and then moves to
            // (1,3,3).
            var t = T3.Trans(1, 2, 3) * T3.RotZ(Math.PI / 2);
            var p = t * new VectorD3D(1, 0, 0);
            Assert.Equal(1, p.X, 9);
            Assert.Equal(3, p.Y, 9);
            Assert.Equal(3, p.Z, 9);
            // W = 0 marks a direction, so the translation drops out and only the rotation is left.
            var d = t * new VectorD3D(1, 0, 0) { W = 0 };
            Assert.Equal(0, d.X, 9);
            Assert.Equal(1, d.Y, 9);
            Assert.Equal(0, d.Z, 9);
            var back = T3.Inv(t) * p;
            Assert.Equal(1, back.X, 9);
            Assert.Equal(2, (T3.Perspective(2) * new VectorD3D(1, 2, 4)).W, 9);
        }

        [Fact]
        public void CoordinateSystemGraphTransformsBothWays()
        {
            var graph = new CoordinateSystemGraph();
            graph.Add(null, new RootCoordinateSystem("world"));
            var a = new StaticCoordinateSystem("a");
            var b = new StaticCoordinateSystem("b");
            graph.Add("world", a);
            graph.Add("a", b);
            graph.LinkCoordinateSystems();
            graph.SetTransformStack("a", true, T3.Trans(10, 0, 0));
            graph.SetTransformStack("b", true, T3.RotZ(Math.PI / 2));

            // b's (1,0,0) turns to (0,1,0) in a, then a's shift gives (10,1,0) in world.
            var w = graph.TransformPoint("b", new Point3D(1, 0, 0), "world", true);
            Assert.Equal(10, w.X, 9);
            Assert.Equal(1, w.Y, 9);
            var p = graph.TransformPoint("world", w, "b", true);
            Assert.Equal(1, p.X, 9);
            Assert.Equal(0, p.Y, 9);

            graph.SetTransformStack("b", false, T3.RotZ(Math.PI / 2));
            Assert.Throws<SystemException>(() => graph.TransformPoint("b", new Point3D(1, 0, 0), "world", true));
            graph.Remove("b");
            // Removing a frame leaves the graph unlinked until LinkCoordinateSystems runs again.
            Assert.False(graph.IsLinked);

            // Frames whose parents name each other are reported instead of linked for ever.
            graph.Add("d", new StaticCoordinateSystem("c"));
            graph.Add("c", new StaticCoordinateSystem("d"));
            // Wait(5000) makes a linking loop fail the test rather than hang the run.
            Assert.True(Task.Run(() => Assert.Throws<MultipleException>(() => graph.LinkCoordinateSystems())).Wait(5000));
        }

        [Fact]
        public void AffineRotationAboutCentreAndInverse()
        {
            // (2,1) sits (1,0) from the centre (1,1). A quarter turn makes that (0,1), which gives
            // (1,2).
            var r = new Rotation(Math.PI / 2, new PointF(1, 1));
            var p = r * new PointF(2, 1);
            Assert.Equal(1, p.X, 5);
            Assert.Equal(2, p.Y, 5);
            var q = r.Inv() * p;
            Assert.Equal(2, q.X, 5);
            Assert.Equal(1, q.Y, 5);
        }

        [Fact]
        public void QuadTreeGrowsRootAndQueries()
        {
            // An item at or past the right or bottom edge asks the tree to grow toward the bottom
            // right. Root items are the 10×10 square at the origin; the test expects 40 wide after
            // the items at 15 and 25.
            var tree = new QuadTree<RectF>((r, item) => r.IntersectsWith(item), new RectF(0, 0, 10, 10), 1,
                (r, item) => item.X >= r.X + r.Width || item.Y >= r.Y + r.Height ? QuadTree<RectF>.Direction.BOTTOM_RIGHT : QuadTree<RectF>.Direction.INSIDE);
            tree.Add(new RectF(1, 1, 1, 1));
            tree.Add(new RectF(15, 15, 1, 1));
            tree.Add(new RectF(25, 3, 1, 1));

            Assert.Equal(40, tree._rootNode.Region.Width);
            // After growing, the children must point back to the new root, not to the old one.
            Assert.All(tree._rootNode.ChildNodes, child => Assert.Same(tree._rootNode, child.ParentNode));
            var found = tree.NodeItems(new RectF(14, 14, 3, 3));
            Assert.Equal(new RectF(15, 15, 1, 1), Assert.Single(found));
            Assert.Equal(3, tree.Count());
        }

        [Fact]
        public void ConvertersRoundTripThroughParameterNode()
        {
            void RoundTrip<T>(T value, string text)
            {
                // Printing, parsing and printing again must give the same text, so the parser
                // takes the printer's format.
                Assert.Equal(text, ParameterNode.ConvertToString(value));
                Assert.Equal(text, ParameterNode.ConvertToString(ParameterNode.ConvertFromString<T>(text)));
            }

            RoundTrip(new Point3D(1, -2.5, 3), "(1,-2.5,3)");
            RoundTrip(new VectorD3D(1, 2, 3), "1; 2; 3");
            RoundTrip(new RectD(-1, 2, 3, 4), "(-1,2)[3x4]");
            RoundTrip(new IntCoordinate(1, 2, 3, 4, 5, 6), "X=1 Y=2 Z=3 RotX=4 RotY=5 RotZ=6");
            RoundTrip(new Rectangle(-5, -6, 7, 8), "(-5,-6)[7x8]");
            // A pure rotation prints as its angle only.
            RoundTrip(T3.RotX(Math.PI / 2), "90°");
            RoundTrip(new Point<Distance>("1 mm", "2 mm", "3 mm"), "X=1 mm Y=2 mm Z=3 mm");
            // A Version keeps the number of parts it was given.
            RoundTrip(new Version(2, 1), "2.1");
            RoundTrip(new Version(2, 1, 0), "2.1.0");
            RoundTrip(new Version(2, 1, 0, 5), "2.1.0.5");
        }
    }
}
