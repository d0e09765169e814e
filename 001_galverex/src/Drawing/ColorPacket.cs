using System;
using System.Collections.Generic;

namespace galverex.Drawing
{
	using System.Drawing;
	using CollectionExtensions;

	/// <summary>
	/// A lookup of pens in different colors.
	/// </summary>
	public class ColorPacket : Disposable
	{
		private readonly Imaging.ColorMap _colorMap;
		private readonly float _penSize;
		private readonly Pen _defaultPen;

		/// <summary>
		/// Constructs a new color packet.
		/// </summary>
		/// <param name="cmap">Must not be NULL.</param>
		/// <param name="size"></param>
		public ColorPacket(Imaging.ColorMap cmap, float size)
		{
			_colorMap = cmap ?? throw new ArgumentNullException(nameof(cmap));
			_penSize = size;
			_defaultPen = new Pen(Color.Red, size);

			InitPens(cmap, size);
		}

		private readonly SortedDictionary<int, Pen> _penDict = new SortedDictionary<int, Pen>();

		private void InitPens(Imaging.ColorMap cmap, float size)
		{
			var j = 0;
			// Pens are keyed 0..n-1 whatever cmap.MinIndex is. MinIndex 5 and MaxIndex 9 give keys
			// 0..4.
			for (var i = cmap.MinIndex; i <= cmap.MaxIndex; ++i)
			{
				_penDict.Add(j++, new Pen(cmap[i], size));
			}
		}

		/// <summary>
		/// Gets a pen for the given index. If the index exceeds the number
		/// of available colors, the index modulus the number of colors is used.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">If negative index was passed.</exception>
		public Pen this[int index]
		{
			get
			{
				if (index < 0)
					throw new ArgumentException("Color Packet: Index must be a positive number", nameof(index));

				if (_penDict.TryGetValue(index, out var pen))
					return pen;

				// Indices past the end wrap around: with 5 pens, index 7 uses key 2. An empty map
				// leaves Count at 0, and the modulo throws DivideByZeroException.
				var i = index % _penDict.Keys.Count;

				return _penDict.TryGetValue(i, out pen) ? pen : _defaultPen;
			}
		}

		/// <summary>
		/// Gets a color for the given index based of the color map defined in the constructor.
		/// </summary>
		/// <param name="index">Position in the color map.</param>
		/// <returns>The color for the specified index.</returns>
		/// <exception cref="ArgumentException">If negative index was passed.</exception>
		public Color GetColor(int index) => this[index].Color;

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				// Pens returned by the indexer are owned here and become invalid once this object
				// is disposed.
				_defaultPen.Dispose();

				_penDict.Values.ForEach(x => x.Dispose());
			}
		}
		#endregion
	}
}
