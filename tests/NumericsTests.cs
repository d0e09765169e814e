using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using galverex;
using galverex.Imaging;
using galverex.Maths;
using galverex.Matrices;
using Xunit;
using S2 = galverex.Storage2D;

namespace ProofsAndAlgorithms.Tests
{
    public class NumericsTests
    {
        // Typed matrix arithmetic, comparison masks, parsing and element-type conversion.
        [Fact]
        public void TypedMatrices_ArithmeticMasksParseAndConversion()
        {
            // Data is column-major: [1 2; 3 4].
            var a = new S2.Integer.Matrix(2, 2, new[] { 1, 3, 2, 4 });
            var sum = a + S2.Integer.Factory.Ones(2, 2);
            Assert.Equal(new[] { 2, 4, 3, 5 }, sum.ToArray());
            S2.Bool.Matrix mask = a > S2.Integer.Factory.Ones(2, 2);
            Assert.Equal(new[] { false, true, true, true }, mask.ToArray());

            var s = new S2.Short.Matrix(2, 2, new short[] { 1, 2, 3, 4 });
            Assert.Equal(new short[] { 2, 4, 6, 8 }, (s + s).ToArray());
            Assert.Equal(new short[] { 0, 0, 0, 0 }, (s - s).ToArray());
            var b = new S2.Byte.Matrix(2, 2, new byte[] { 1, 2, 3, 4 });
            Assert.Equal(new byte[] { 2, 4, 6, 8 }, (b + b).ToArray());
            Assert.Equal(new[] { true, true, true, true }, (b == new S2.Byte.Matrix(b)).ToArray());

            var p = S2.Float.Matrix.Parse("[1 2;3 4]'");
            Assert.Equal(1f, p[0, 0]);
            Assert.Equal(3f, p[0, 1]);
            Assert.Equal(2f, p[1, 0]);
            Assert.Empty(S2.Integer.Matrix.Parse("[5:2]").ToArray());

            var i = p.Convert<S2.Integer.Matrix>();
            Assert.Equal(new[] { 1, 2, 3, 4 }, i.ToArray());
            var d = p.Convert(v => v * 0.5);
            Assert.Equal(1.5, d[0, 1]);

            var wide = new S2.Matrix<double>(1, 3, new[] { 1.23456789, 16777217, 2.99999999 });
            Assert.Equal("1.23456789", wide.Convert<S2.Matrix<string>>()[0, 0]);
            Assert.Equal(new[] { 1, 16777217, 2 }, wide.Convert<S2.Integer.Matrix>().ToArray());
            Assert.Equal(new[] { 1, 16777217, 2 }, wide.Convert<S2.Matrix<int>>().ToArray());
            Assert.Equal(new short[] { 2, 2 }, new[] { wide.Convert<S2.Short.Matrix>()[0, 2], wide.Convert<S2.Matrix<short>>()[0, 2] });

            // Row vectors stay row vectors through arithmetic.
            var row = new S2.Double.Vector(new[] { 1.0, 2, 3 }, true);
            Assert.Equal(1, (row + row).Rows);
            Assert.Equal(1, (-new S2.Float.Vector(new[] { 1f, 2, 3 }, true)).Rows);
        }

        // Column statistics, a histogram, element-wise maths and LinReg.
        [Fact]
        public void Statistics_ColumnsHistogramAndLinReg()
        {
            // [1 10; 2 20; 3 30; 4 40]
            var m = new S2.Double.Matrix(4, 2, new double[] { 1, 2, 3, 4, 10, 20, 30, 40 });
            Assert.Equal(new[] { 2.5, 25.0 }, S2.Double.Stat.Mean(m).ToArray());
            Assert.Equal(new[] { 4.0, 40.0 }, S2.Double.Stat.Max(m).ToArray());

            var hist = S2.Float.Stat.Hist(Enumerable.Range(0, 10).Select(x => (float)x), 5);
            Assert.Equal(5, hist.Size);
            Assert.All(hist.PDF.ToArray(), v => Assert.Equal(0.2f, v, 5));
            Assert.Equal(0.9f, hist.BinCenters[0], 4);
            Assert.Equal(1f, hist.CDF[4], 4);
            // Equal values fill the first bin, and identical samples have no spread.
            Assert.Equal(1.0, S2.Double.Stat.Hist(new[] { 2.0, 2, 2 }, 4).PDF.ToArray()[0]);
            Assert.Equal(1f, S2.Float.Stat.Hist(new[] { 2f, 2, 2 }, 4).PDF.ToArray()[0]);
            Assert.Equal(0.0, S2.Double.Stat.Std(new S2.Double.Matrix(3, 1, new[] { 0.1, 0.1, 0.1 }))[0]);
            Assert.Equal(0f, S2.Float.Stat.Std(new[] { 1.1f, 1.1f, 1.1f }));

            var sin = S2.Double.MathFun.Sin(new S2.Double.Matrix(1, 2, new[] { 0.0, Math.PI / 2 }));
            Assert.Equal(1.0, sin[0, 1], 9);

            // y = 2x + 1 on x = 0..4; columns [x, 1].
            var design = new S2.Double.Matrix(5, 2, new double[] { 0, 1, 2, 3, 4, 1, 1, 1, 1, 1 });
            var y = new S2.Double.Vector(new double[] { 1, 3, 5, 7, 9 });
            var coeff = S2.Double.MathFun.LinReg(design, y);
            Assert.Equal(2.0, coeff[0], 6);
            Assert.Equal(1.0, coeff[1], 6);
        }

        // MatrixD from text with a range, string indexing, inversion and conv2.
        [Fact]
        public void MatrixD_RangeTextIndexInvertConv2()
        {
            var m = new MatrixD("[0:2, 5]");
            Assert.Equal(new[] { 0.0, 1, 2, 5 }, m.ToArray());
            Assert.Equal(new[] { 1.0, 2, 5 }, m["0", "1:3"].ToArray());
            // A range whose end lies against its step is empty.
            Assert.Empty(new MatrixD("[5:2]").ToArray());
            Assert.Empty(new MatrixD("[5:1:4.5]").ToArray());
            Assert.Equal(new[] { 3.0, 9 }, new MatrixD("[3 5:2 9]").ToArray());
            Assert.Equal(new[] { 5.0, 4, 3, 2 }, new MatrixD("[5:-1:2]").ToArray());

            MatrixD a = "[4 7;2 6]";
            Assert.True(a.Inv());
            Assert.Equal(0.6, a[0, 0], 9);
            Assert.Equal(-0.7, a[0, 1], 9);
            Assert.Equal(-0.2, a[1, 0], 9);
            Assert.Equal(0.4, a[1, 1], 9);

            // The separable conv2 must equal the full conv2 with the outer-product kernel.
            MatrixD img = "[1 2 3;4 5 6]";
            VectorD r = new VectorD(1.0, 1.0);
            VectorD c = new VectorD(1.0, 2.0);
            var sep = MathFunc.conv2(r, c, img);
            var full = MathFunc.conv2(img, (MatrixD)"[1 1;2 2]");
            Assert.Equal(3, sep.Rows);
            Assert.Equal(4, sep.Cols);
            Assert.Equal(full.ToArray(), sep.ToArray());
        }

        // A formula with two variables through each parser, and a syntax error.
        [Fact]
        public void Formulas_TwoVariablesEachParserAndSyntaxError()
        {
            var simple = new SimpleFormularParser("x*y+2");
            simple.AddVariable("x", 3);
            simple.AddVariable("y", 4);
            // Started from another folder, the compiler must still find galverex.
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try { Assert.Equal(14.0, simple.Calculate()); }
            finally { Environment.CurrentDirectory = cwd; }
            simple.SetVariable("y", 5);
            Assert.Equal(17.0, simple.Calculate());

            var formular = new FormularParser("x^2+y");
            formular.AddVariable("x", 3.0);
            formular.AddVariable("y", 1.5);
            Assert.Equal(10.5, (double)formular.Calculate());

            var expression = new ExpressionParser("a-b");
            expression["a"] = 10.0;
            expression["b"] = 4.0;
            Assert.Equal(6.0, (double)(dynamic)expression.Execute());

            // A minus after the power sign belongs to the exponent, a comma ends a power inside
            // a call, digits stay inside a name, and a large factorial does not wrap.
            var negative = new FormularParser("x^-1");
            negative.AddVariable("x", 2.0);
            Assert.Equal(0.5, (double)negative.Calculate());
            var inCall = new ExpressionParser("max(1.0,a^2)");
            inCall["a"] = 3.0;
            Assert.Equal(9.0, (double)(dynamic)inCall.Execute());
            var digits = new SimpleFormularParser("x12*2");
            digits.AddVariable("x12", 3);
            Assert.Equal(6.0, digits.Calculate());
            Assert.Equal(51090942171709440000.0, (double)new FormularParser("fac(21)").Calculate());

            var bad = new SimpleFormularParser("x*+)");
            bad.AddVariable("x", 1);
            Assert.Equal("Syntax Error in formular.", Assert.Throws<Exception>(() => bad.Calculate()).Message);

            // Names other than variables and the calculator's and Math's functions are refused,
            // so a formula runs no other code.
            Assert.Equal(3.0, new SimpleFormularParser("Math.Sqrt(9)").Calculate());
            foreach (var run in new Func<object>[] {
                () => new SimpleFormularParser("Environment.ProcessorCount").Calculate(),
                () => new FormularParser("Environment.ProcessorCount").Calculate(),
                () => new ExpressionParser("Environment.ProcessorCount").Execute() })
                Assert.Equal("Syntax Error in formular.", Assert.Throws<Exception>(run).Message);
        }

        // A range "1:2:9" and numeric extensions.
        [Fact]
        public void RangesAndNumericExtensions()
        {
            var range = galverex.Maths.Integer.Range.Parse("1:2:9");
            Assert.Equal(new[] { 1, 3, 5, 7, 9 }, range.ToArray());
            Assert.Equal("1:2:9", range.ToString());
            Assert.Empty(galverex.Maths.Integer.Range.Parse("5:2"));
            Assert.Empty(galverex.Maths.Double.Range.Parse("5:2"));
            Assert.False(galverex.Maths.Float.Range.Parse("5:2").Contains(3f));

            Assert.Equal("0000 0101", ((byte)5).ToBinaryString());
            Assert.Equal(12, 8.SetBit(2));
            Assert.Equal(1, 6.GetBit(1));
            Assert.Equal(1, int.MinValue.GetBit(31));
            Assert.Equal(2, new[] { 1.0, 3.0, 7.0, 2.0 }.MaxIndex());
            Assert.Equal(5.0, new[] { 3.0, 4.0 }.Norm(), 9);
        }

        // Colour-map lookup and an image resize.
        [Fact]
        public void ColorMapAndImageResize()
        {
            var map = new ColorMap(3, Color.FromArgb(0, 0, 0), Color.FromArgb(200, 100, 50));
            map.SetValRange(0f, 10f);
            Assert.Equal(Color.FromArgb(100, 50, 25).ToArgb(), map.GetColor(5f).ToArgb());
            Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), map.GetColor(99f).ToArgb());
            using (var strip = new Bitmap(40, 10))
            {
                using (var g = Graphics.FromImage(strip))
                    map.DrawColorMap(g, new Rectangle(0, 0, 40, 10), true);
                Assert.Equal(map.GetColor(1).ToArgb(), strip.GetPixel(20, 5).ToArgb());
            }

            using (var bmp = new Bitmap(40, 20))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(Color.Red);
                using (var small = (Bitmap)bmp.Resize(10, 5))
                {
                    Assert.Equal(10, small.Width);
                    Assert.Equal(5, small.Height);
                    Assert.Equal(Color.Red.ToArgb(), small.GetPixel(5, 2).ToArgb());
                }
            }
        }

        // Profiler statistics after timed sections, and the high-resolution clock.
        [Fact]
        public void ProfilerStatisticsAndHighResClock()
        {
            var profiler = new ExecutionTimeProfiler();
            for (int i = 0; i < 3; i++)
            {
                using (profiler.CreateTimer())
                    Thread.Sleep(20);
            }
            var stat = profiler.GetStatistic();
            Assert.Equal(3, stat.TotalCount);
            Assert.InRange(stat.Min.ValueSI, 0.015, 1.0);
            Assert.InRange(stat.Mean.ValueSI, stat.Min.ValueSI, stat.Max.ValueSI);
            using (profiler.CreateTimer())
                profiler.Reset();

            var diff = HighResClock.UtcNow - DateTime.UtcNow;
            Assert.InRange(Math.Abs(diff.TotalMilliseconds), 0, 100);
        }
        // Invalid matrix text is rejected, and fields after a range keep their place.
        [Fact]
        public void MatrixText_InvalidRejectedAndRangesKeepLaterFields()
        {
            Assert.Throws<ArgumentException>(() => S2.Float.Matrix.Parse("1 2"));
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var withPi = S2.Double.Matrix.Parse("[pi 1]");
                Assert.Equal(2, withPi.Cols);
                Assert.Equal(Math.PI, withPi[0, 0], 10);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // A clone of a row view owns its data.
            var source = new S2.Integer.Matrix(2, 2, new[] { 1, 3, 2, 4 });
            var clone = (S2.Storage2DAdaptor<int>)source.RowAdaptor(0).Clone();
            clone[0, 0] = 99;
            Assert.Equal((1, 99), (source[0, 0], clone[0, 0]));

            Assert.Equal(new[] { 0.0, 1, 5, 6, 9 }, new MatrixD("[0:1 5:6 9]").ToArray());
            var f = new MatrixF("[0:1 5:6 9]");
            Assert.Equal(5, f.Cols);
            Assert.Equal(new[] { 0f, 1, 5, 6, 9 }, Enumerable.Range(0, 5).Select(i => f[0, i]).ToArray());

            MatrixF row = "[1 2]";
            MatrixF longer = "[1 2 3]";
            Assert.False(row == longer);
            Assert.True(row == (MatrixF)"[1 2]");
        }

        // Converting a row vector, and the first element in the max helpers.
        [Fact]
        public void RowVectorConvertAndMaxHelpersSeeFirstElement()
        {
            var rowVec = new S2.Vector<int>(new[] { 1, 2, 3 }, true);
            var converted = rowVec.Convert(x => x * 2);
            Assert.Equal(new[] { 2, 4, 6 }, converted.ToArray());
            Assert.Equal(1, converted.Rows);

            Assert.Equal(9.0, galverex.Maths.Utilities.GetMaxWithoutInfinity(9, 1, double.PositiveInfinity));
            Assert.Equal(0, galverex.Maths.Utilities.GetIndexOfMaxWithoutInfinity(9, 1, double.PositiveInfinity));
        }
    }
}
