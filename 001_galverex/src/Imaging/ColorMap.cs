/*
 * Maps integer indices or float values to colors through a lookup table that is filled by linear
 * interpolation between sorted key colors. Key colors sit in a sorted dictionary keyed by table
 * index, and every change to them rebuilds the whole table, so reads are plain array lookups. A
 * float is first turned into an index by scaling it across the MinVal..MaxVal range. Static
 * properties build preset gradients, and DrawColorMap renders the gradient into a bitmap that is
 * cached until the target size changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace galverex.Imaging
{
    public sealed class ColorMap
    {
        /// <summary>
        /// Lookup table of _size entries, one color per index, refilled by UpdateColorLookUpTable.
        /// </summary>
        Color[] _colors;
        int _size;
        float _minVal;
        float _maxVal;
        /// <summary>
        /// Cached as max minus min. It must be refreshed whenever either end changes, which MinVal,
        /// MaxVal and SetValRange each do; with min equal to max, ValueToIndex divides by zero.
        /// </summary>
        float _range;
        /// <summary>
        /// Last rendered gradient, reused by DrawColorMap while the requested size stays the same.
        /// </summary>
        Bitmap _visualizationImage;

        /// <summary>
        /// Key colors by table index. SortedDictionary enumerates keys in ascending order, and
        /// UpdateColorLookUpTable relies on that to fill each gap from left to right.
        /// </summary>
        readonly SortedDictionary<int, Color> _orderedColorKeys = new SortedDictionary<int, Color>();

        public ColorMap()
        {
            _colors = new Color[256];
            _size = 256;

            _minVal = 0.0f;
            _maxVal = 1.0f;
            _range = _maxVal - _minVal;

            // Black at both ends, so the whole default table is black.
            _orderedColorKeys.Add(0, Color.FromArgb(0, 0, 0));
            _orderedColorKeys.Add(255, Color.FromArgb(0, 0, 0));
            UpdateColorLookUpTable();
        }

        public ColorMap(int size)
        {
            _colors = new Color[size];
            _size = size;

            _minVal = 0.0f;
            _maxVal = 1.0f;
            _range = _maxVal - _minVal;

            _orderedColorKeys.Add(0, Color.FromArgb(0, 0, 0));
            // size - 1 is the last table slot. With size 1 both keys are 0, and the second Add
            // throws on the duplicate key.
            _orderedColorKeys.Add(size - 1, Color.FromArgb(0, 0, 0));
            UpdateColorLookUpTable();
        }

        public ColorMap(int size, Color firstColor, Color lastColor)
        {
            _colors = new Color[size];
            _size = size;
            _minVal = 0.0f;
            _maxVal = 1.0f;
            _range = _maxVal - _minVal;

            _orderedColorKeys.Add(0, firstColor);
            _orderedColorKeys.Add(size - 1, lastColor);
            UpdateColorLookUpTable();
        }

        public ColorMap(int size, params Color[] colors)
        {
            if (colors.Length < 2)
                throw new ArgumentException("ColorMap needs at least two colors");

            _colors = new Color[size];
            _size = size;
            // SetValRange sets _range as well, here to 1.
            SetValRange(0.0f, 1.0f);

            int cLen = colors.Length;

            for (int c = 0; c < cLen; c++)
            {
                // Spreads the colors evenly across the table. With size 256 and three colors, the
                // keys land at 0, round(127.5) = 128 (Math.Round rounds half to even) and 255.
                double index = Math.Round(c * (size - 1) / (double)(cLen - 1));
                // Each AddKeyColor call already rebuilds the table, so the final rebuild below is
                // repeated work on the same keys.
                AddKeyColor((int)index, colors[c]);
            }

            UpdateColorLookUpTable();
        }

        public void AddKeyColor(int index, Color color)
        {
            // Replaces an existing key instead of letting Add throw. The index is not
            // range-checked, so a key outside 0..size-1 makes the rebuild throw
            // IndexOutOfRangeException.
            if (_orderedColorKeys.ContainsKey(index))
                _orderedColorKeys.Remove(index);
            _orderedColorKeys.Add(index, color);
            UpdateColorLookUpTable();
        }

        public void AddKeyColor(float val, Color color)
        {
            // The float is scaled by the current value range; for example, with range 0..1 and
            // size 256, 0.5 gives round(127.5) = 128.
            int key = ValueToIndex(val);
            if (_orderedColorKeys.ContainsKey(key))
                _orderedColorKeys.Remove(key);
            _orderedColorKeys.Add(key, color);
            UpdateColorLookUpTable();
        }

        public void SetValRange(float min, float max)
        {
            _minVal = min;
            _maxVal = max;
            _range = max - min;
        }

        float IndexToValue(int index)
        {
            // Inverse of ValueToIndex; with size 256, index 255 gives exactly MaxVal and index 0
            // gives MinVal.
            return ((float)index) / (_size - 1) * _range + _minVal;
        }

        int ValueToIndex(float val)
        {
            // No clamping is applied, so values outside MinVal..MaxVal give indices outside the
            // table; range 0..1 with size 256 maps -0.1 to -26.
            return (int)Math.Round(((val - _minVal) / _range) * (_size - 1));
        }

        void UpdateColorLookUpTable()
        {
            // prevKey starts at 0, so if the first key is above 0, the slots before it blend from
            // whatever _colors[0] already holds toward that key.
            int prevKey = 0;

            foreach (KeyValuePair<int, Color> pair in _orderedColorKeys)
            {
                var index = pair.Key;
                var color = pair.Value;
                // The key slot is written first, so when the first key is at 0, the blend's start
                // color below is that key's own color.
                _colors[index] = color;

                Color col1 = _colors[prevKey];
                var r1 = (float)(col1.R);
                var g1 = (float)(col1.G);
                var b1 = (float)(col1.B);
                var a1 = (float)(col1.A);

                var r2 = (float)(color.R);
                var g2 = (float)(color.G);
                var b2 = (float)(color.B);
                var a2 = (float)(color.A);

                // delta is zero only when index equals prevKey, and then the loop does not run, so
                // no division by zero occurs.
                float delta = (float)(index - prevKey);

                for (var col = prevKey; col < index; col++)
                {
                    // f runs from 0 to just under 1, so the start slot gets col1 and the key slot
                    // keeps its exact color. For example, with black at key 0 and white at key 4,
                    // slot 2 has f = 0.5 and each RGB channel becomes round(127.5) = 128.
                    float f = ((float)(col - prevKey)) / delta;
                    float _f = 1.0f - f;
                    var r = (int)Math.Round(r1 * (_f) + r2 * f);
                    var g = (int)Math.Round(g1 * (_f) + g2 * f);
                    var b = (int)Math.Round(b1 * (_f) + b2 * f);
                    var a = (int)Math.Round(a1 * (_f) + a2 * f);
                    // Alpha is interpolated as well; FromArgb takes it first, and every blended
                    // channel stays within 0..255.
                    _colors[col] = Color.FromArgb(a, r, g, b);
                }
                prevKey = index;
            }
        }

        public Color this[int index]
        {
            get
            {
                // Unchecked: an index outside 0..Size-1 throws IndexOutOfRangeException, whereas
                // GetColor clamps instead.
                return _colors[index];
            }

            set
            {
                // Assigning through the indexer adds or replaces a key color and rebuilds the
                // table, rather than writing a single slot.
                AddKeyColor(index, value);
            }
        }

        public Color this[float val]
        {
            get
            {
                // Unclamped, like the integer indexer; a value past the range throws, while
                // GetColor(float) clamps.
                int index = ValueToIndex(val);
                return _colors[index];
            }

            set
            {
                AddKeyColor(val, value);
            }
        }

        /// <summary>
        /// Out-of-range indices clamp to the ends: -5 gives slot 0, and Size + 3 gives the last
        /// slot.
        /// </summary>
        public Color GetColor(int index)
        {
            if (index < 0)
                index = 0;
            if (index >= _size)
                index = _size - 1;
            return _colors[index];
        }

        public Color GetColor(float val)
        {
            // With range 0..1 and size 256, a value of 2.0 maps to index 510 and clamps to 255.
            int index = ValueToIndex(val);
            if (index < 0)
                index = 0;
            if (index >= _size)
                index = _size - 1;
            return _colors[index];
        }

        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Gets or sets value to be mapped to first color in color map. 
        /// </summary>
        public float MinVal
        {
            get { return _minVal; }
            set
            {
                // Changing either end leaves the key colors at their indices; it only changes how
                // floats map onto the existing table.
                _minVal = value;
                _range = _maxVal - _minVal;
            }
        }

        /// <summary>
        /// Gets or sets value to be mapped to the last color in color map. 
        /// </summary>
        public float MaxVal
        {
            get { return _maxVal; }
            set
            {
                _maxVal = value;
                _range = _maxVal - _minVal;
            }
        }

        /// <summary>
        /// Gets the lowest index of the key colors. 
        /// </summary>
        public int MinIndex
        {
            get { return _orderedColorKeys.Keys.Min(); }
        }

        /// <summary>
        /// Gets the highest index of the key colors. 
        /// </summary>
        public int MaxIndex
        {
            get { return _orderedColorKeys.Keys.Max(); }
        }

        public override string ToString()
        {
            var sb = string.Empty;
            foreach (var pair in _orderedColorKeys)
                sb += string.Format("[{0}]: {1}\n", pair.Key, pair.Value);
            return sb;
        }

        public ColorMap Clone()
        {
            // ColorMap(size) adds black keys at 0 and size-1, which are cleared next so that only
            // this map's keys remain. The cached bitmap is not carried over and is built on the
            // clone's first draw.
            ColorMap clone = new ColorMap(_size) { _maxVal = _maxVal, _minVal = _minVal, _range = _range };
            clone._orderedColorKeys.Clear();
            foreach (var pair in _orderedColorKeys)
                clone._orderedColorKeys.Add(pair.Key, pair.Value);
            clone.UpdateColorLookUpTable();
            return clone;
        }

        #region Predefined Color Maps

        /// <summary>
        /// Each preset is built new on every get, so callers can change the returned map freely.
        /// This one is black at 0 and white at 255, set through the indexer, giving a linear gray
        /// ramp where index 128 is RGB 128.
        /// </summary>
        public static ColorMap Gray { get { return new ColorMap(256) { [255] = Color.FromArgb(255, 255, 255) }; } }

        public static ColorMap Temperature
        {
            get
            {
                // The end colors passed here become keys 0 and 255, and the calls below add the
                // inner keys one by one, rebuilding the table each time.
                ColorMap temperatureColorMap = new ColorMap(256, Color.FromArgb(0, 0, 0), Color.FromArgb(255, 255, 255));
                temperatureColorMap.AddKeyColor(45, Color.FromArgb(0, 62, 35));
                temperatureColorMap.AddKeyColor(73, Color.FromArgb(0, 67, 90));
                temperatureColorMap.AddKeyColor(101, Color.FromArgb(0, 0, 123));
                temperatureColorMap.AddKeyColor(128, Color.FromArgb(117, 0, 152));
                temperatureColorMap.AddKeyColor(154, Color.FromArgb(191, 0, 93));
                temperatureColorMap.AddKeyColor(167, Color.FromArgb(206, 25, 47));
                temperatureColorMap.AddKeyColor(181, Color.FromArgb(220, 54, 0));
                temperatureColorMap.AddKeyColor(212, Color.FromArgb(250, 250, 0));
                return temperatureColorMap;
            }
        }

        public static ColorMap Jet
        {
            get
            {
                ColorMap jetColorMap = new ColorMap(256, Color.FromArgb(0, 0, 131), Color.FromArgb(128, 0, 0));
                jetColorMap.AddKeyColor(31, Color.FromArgb(0, 0, 255));
                jetColorMap.AddKeyColor(95, Color.FromArgb(0, 255, 255));
                jetColorMap.AddKeyColor(159, Color.FromArgb(255, 255, 0));
                jetColorMap.AddKeyColor(223, Color.FromArgb(255, 0, 0));
                return jetColorMap;
            }
        }

        public static ColorMap RYG
        {
            get
            {
                ColorMap jetColorMap = new ColorMap(256, Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0));
                jetColorMap.AddKeyColor(127, Color.FromArgb(255, 255, 0));
                return jetColorMap;

            }
        }

        public static ColorMap Hot
        {
            get
            {
                ColorMap jetColorMap = new ColorMap(256, Color.FromArgb(3, 0, 0), Color.FromArgb(255, 255, 255));
                jetColorMap.AddKeyColor(95, Color.FromArgb(255, 0, 0));
                jetColorMap.AddKeyColor(191, Color.FromArgb(255, 255, 0));
                return jetColorMap;

            }
        }

        public static ColorMap HSV
        {
            get
            {
                ColorMap hsvColorMap = new ColorMap(256, Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 6));
                hsvColorMap.AddKeyColor(102, Color.FromArgb(0, 255, 99));
                hsvColorMap.AddKeyColor(204, Color.FromArgb(199, 0, 255));
                return hsvColorMap;
            }
        }
        
        /// <summary>
        /// Gets a color map of 19 distinct basic colors, one per index.
        /// </summary>
        public static ColorMap ColorList
        {
            get
            {
                // Every index from 0 to 18 becomes a key, overwriting the two default black ends,
                // so adjacent keys are one slot apart and no blending occurs.
                ColorMap clrList = new ColorMap(19);
                clrList.AddKeyColor(0, Color.Blue);
                clrList.AddKeyColor(1, Color.Red);
                clrList.AddKeyColor(2, Color.Green);
                clrList.AddKeyColor(3, Color.Yellow);
                clrList.AddKeyColor(4, Color.Orange);
                clrList.AddKeyColor(5, Color.BlueViolet);
                clrList.AddKeyColor(6, Color.BurlyWood);
                clrList.AddKeyColor(7, Color.Coral);
                clrList.AddKeyColor(8, Color.Cyan);
                clrList.AddKeyColor(9, Color.DarkGoldenrod);
                clrList.AddKeyColor(10, Color.DarkSalmon);
                clrList.AddKeyColor(11, Color.Fuchsia);
                clrList.AddKeyColor(12, Color.Gold);
                clrList.AddKeyColor(13, Color.GreenYellow);
                clrList.AddKeyColor(14, Color.HotPink);
                clrList.AddKeyColor(15, Color.Indigo);
                clrList.AddKeyColor(16, Color.LightSeaGreen);
                clrList.AddKeyColor(17, Color.OrangeRed);
                clrList.AddKeyColor(18, Color.Turquoise);
                return clrList;
            }
        }

        #endregion

        #region Visualization

        /// <summary>
        /// Draws the colour gradient with a black frame and tick marks. The result is
        /// cached in _visualizationImage.
        /// </summary>
        void UpdateVisualization(Rectangle rect, bool horizontal)
        {
            Bitmap image = null;
            if (horizontal)
            {
                int h = rect.Height;
                int w = rect.Width;
                image = new Bitmap(w, h);
                Graphics g = Graphics.FromImage(image);
                // Column x reads index x * _size / w with integer division, so the table is
                // stretched across the width; with width 512 and size 256, each color fills two
                // columns.
                for (int x = 0; x < w; x++)
                    using (var pen = new Pen(GetColor(x * _size / w)))
                        g.DrawLine(pen, x, 0, x, h - 1);
                g.DrawRectangle(Pens.Black, 0, 0, w - 1, h - 1);

                // One tick section per 40 pixels: width 200 gives 5 sections with ticks at 40, 80,
                // 120 and 160. A width under 40 gives 0 sections, so no ticks are drawn.
                int numNots = w / 40;
                float spaces = ((float)w) / numNots;
                for (int i = 1; i < numNots; i++)
                {
                    int x = (int)(i * spaces);
                    g.DrawLine(Pens.Black, x, 0, x, 5);
                    g.DrawLine(Pens.Black, x, h - 6, x, h - 1);
                }
            }
            else
            {
                int w = rect.Width;
                int h = rect.Height;
                image = new Bitmap(w, h);
                Graphics g = Graphics.FromImage(image);
                for (int y = 0; y < h; y++)
                    using (var pen = new Pen(GetColor((h - 1 - y) * _size / h)))
                        g.DrawLine(pen, 0, y, w - 1, y);
                g.DrawRectangle(Pens.Black, 0, 0, w - 1, h - 1);

                // One extra section keeps the count at least 1 even for short bars. Height 200
                // gives 6 sections, with ticks at about 33, 66, 100, 133 and 166.
                int numNots = (h / 40) + 1;
                float spaces = ((float)h) / numNots;
                for (int i = 1; i < numNots; i++)
                {
                    int y = (int)(i * spaces);
                    g.DrawLine(Pens.Black, 0, y, 5, y);
                    g.DrawLine(Pens.Black, w - 5, y, w, y);
                }
            }
            _visualizationImage = image;
        }

        public void DrawColorMap(Graphics g, Rectangle rect, bool horizontal)
        {
            // The bitmap is rebuilt only when the rectangle size differs; orientation and
            // key-color changes are not part of this check.
            if (_visualizationImage == null || _visualizationImage.Size != rect.Size)
                UpdateVisualization(rect, horizontal);
            g.DrawImage(_visualizationImage, rect);
        }

        #endregion

        #region Color Map Overrides and safeguards

        public ColorMap Invert()
        {
            // Keys keep their positions while the colors are collected in reverse order through
            // Insert at 0. When they are paired back up, the first key gets the last color: black
            // at 0 and white at 255 become white at 0 and black at 255. This map is changed in
            // place and also returned.
            List<int> idx = new List<int>();
            var clr = new List<Color>();

            foreach (var pair in _orderedColorKeys)
            {
                idx.Add(pair.Key);
                clr.Insert(0, pair.Value);
            }

            var cnt = _orderedColorKeys.Count;

            _orderedColorKeys.Clear();

            for (var i = 0; i < cnt; i++)
                _orderedColorKeys.Add(idx[i], clr[i]);

            UpdateColorLookUpTable();

            return this;
        }

        #endregion
    }
}
