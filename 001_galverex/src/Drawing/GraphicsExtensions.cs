/*
 * GDI+ drawing helpers as Graphics extensions: rounded rectangles, circles, a shaded LED, crosses
 * and crosshairs, an extended line and aspect-aware image drawing. Most methods turn a center
 * point and size into the bounding box that Graphics expects and then call the matching built-in
 * draw or fill method.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using galverex.Geometry;
using D2D = galverex.Geometry;

namespace galverex.Drawing
{
	using System.ComponentModel;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class GraphicsExtensions
	{
		#region DrawRectangle
		/// <summary>
		/// Adds a RoundedRectangle around a pixel. Normal rectangles and this one will fit togever
		/// the exact way so that no pixel will be left or right over using both.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="p"></param>
		/// <param name="rect"></param>
		/// <param name="cornerRadius"></param>
		public static void DrawRectangle(this Graphics g, Pen p, Rectangle rect, int cornerRadius)
		{
			// Each corner arc is cornerRadius wide and high. GraphicsPath joins consecutive arcs
			// with straight edges, so a 20x10 rectangle at the origin with cornerRadius 4 has
			// corner boxes at (0,0), (16,0), (16,6) and (0,6).
			var path = new GraphicsPath();
			path.AddArc(rect.X, rect.Y, cornerRadius, cornerRadius, 180, 90);
			path.AddArc(rect.X + rect.Width - cornerRadius, rect.Y, cornerRadius, cornerRadius, 270, 90);
			path.AddArc(rect.X + rect.Width - cornerRadius, rect.Y + rect.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
			path.AddArc(rect.X, rect.Y + rect.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
			// Closes the left edge, running from the bottom-left arc back up toward the first arc.
			path.AddLine(rect.X, rect.Y + rect.Height - cornerRadius, rect.X, rect.Y + cornerRadius / 2);
			g.DrawPath(p, path);
		}

		/// <summary>
		/// Adds a RoundedRectangle around a pixel. Normal rectangles and this one will fit togever
		/// the exact way so that no pixel will be left or right over using both.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="b"></param>
		/// <param name="rect"></param>
		/// <param name="cornerRadius"></param>
		public static void FillRectangle(this Graphics g, Brush b, Rectangle rect, int cornerRadius)
		{
			// Builds the same outline as the rounded DrawRectangle, so a fill and a draw with
			// equal arguments line up.
			var path = new GraphicsPath();
			path.AddArc(rect.X, rect.Y, cornerRadius, cornerRadius, 180, 90);
			path.AddArc(rect.X + rect.Width - cornerRadius, rect.Y, cornerRadius, cornerRadius, 270, 90);
			path.AddArc(rect.X + rect.Width - cornerRadius, rect.Y + rect.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
			path.AddArc(rect.X, rect.Y + rect.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
			path.AddLine(rect.X, rect.Y + rect.Height - cornerRadius, rect.X, rect.Y + cornerRadius / 2);
			g.FillPath(b, path);
		}

		public static void DrawRectangle(this Graphics g, Pen pen, RectangleF rect)
		{
			g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
		}

		#endregion

		#region DrawCircle
		public static void DrawCircle(this Graphics g, Pen pen, Point pos, int radius)
		{
			// Converts center and radius to a bounding box: center (10,10) with radius 3 gives an
			// ellipse at (7,7) of size 6x6.
			g.DrawEllipse(pen, pos.X - radius, pos.Y - radius, 2 * radius, 2 * radius);
		}

		public static void DrawCircle(this Graphics g, Pen pen, PointF pos, float radius)
		{
			g.DrawEllipse(pen, pos.X - radius, pos.Y - radius, 2 * radius, 2 * radius);
		}

		public static void DrawCircle(this Graphics g, Pen pen, I2D<float> pos, float radius)
		{
			g.DrawEllipse(pen, pos.X - radius, pos.Y - radius, 2 * radius, 2 * radius);
		}

		public static void DrawCircle(this Graphics g, Pen pen, I2D<double> pos, double radius)
		{
			// Each value is cast to float before the arithmetic, because Graphics takes float
			// coordinates.
			g.DrawEllipse(pen, (float)pos.X - (float)radius, (float)pos.Y - (float)radius, 2f * (float)radius, 2f * (float)radius);
		}
		#endregion

		#region FillCircle
		public static void FillCircle(this Graphics g, Brush brush, PointF pos, float radius)
		{
			g.FillEllipse(brush, pos.X - radius, pos.Y - radius, 2 * radius, 2 * radius);
		}

		public static void FillCircle(this Graphics g, Brush brush, I2D<float> pos, float radius)
		{
			g.FillEllipse(brush, pos.X - radius, pos.Y - radius, 2 * radius, 2 * radius);
		}

		public static void FillCircle(this Graphics g, Brush brush, I2D<double> pos, double radius)
		{
			g.FillEllipse(brush, (float)pos.X - (float)radius, (float)pos.Y - (float)radius, 2f * (float)radius, 2f * (float)radius);
		}

		#endregion

		#region DrawLed

		public static void DrawLed(this Graphics g, PointF pos, float radius, Color color, bool state)
		{
			if (radius <= 0)
				return;

			// The inner color keeps the hue and saturation of the given color and passes a fixed
			// 0.5 as the third component.
			var hue = color.GetHue();
			var sat = color.GetSaturation();
			var innerColor = Utilities.ColorFromHSV(hue, sat, 0.5);

			// Sets smoothing on the caller's Graphics and leaves it set after return.
			g.SmoothingMode = SmoothingMode.AntiAlias;

			// The outline is one tenth of the radius wide, so a radius of 10 gives a 1-unit rim.
			using (var p = new Pen(innerColor, 0.1f * radius))
			using (var path = new GraphicsPath())
			{
				var rect = new RectangleF(pos.X - radius, pos.Y - radius, 2 * radius, 2 * radius);
				// A second early exit in case the computed rectangle is empty.
				if(rect.Width <= 0 || rect.Height <= 0)
					return; //Not enough space to draw anything.

				path.AddEllipse(rect);

				using (var brush = new PathGradientBrush(path))
				{
					// On: a whitish center fading to the given color. Off: the given color in the
					// center fading to the darker inner color.
					if (state)
					{
						brush.SurroundColors = new[] { color };
						brush.CenterColor = Color.AntiqueWhite;
					}
					else
					{
						brush.SurroundColors = new[] { innerColor };
						brush.CenterColor = color;
					}

					// Zero focus scales shrink the center color to a single point.
					brush.FocusScales = new PointF(0, 0);

					// Shifting the center up and left by 0.2 radius places the highlight
					// off-center; radius 10 moves it 2 units each way.
					brush.CenterPoint = new PointF(pos.X - 0.2f * radius, pos.Y - 0.2f * radius);

					g.FillEllipse(brush, rect);

					g.DrawCircle(p, pos, radius);
				}
			}
		}

		#endregion

		#region DrawCross
		/// <summary>
		/// Draws a cross in the center of the rectangle.
		/// </summary>
		public static void DrawCross(this Graphics g, Pen pen, RectangleF rect)
		{
			g.DrawLine(pen, rect.Left, rect.Y + rect.Height / 2, rect.Right, rect.Y + rect.Height / 2);
			g.DrawLine(pen, rect.Left + rect.Width / 2, rect.Top, rect.Left + rect.Width / 2, rect.Bottom);
		}

		public static void DrawCross(this Graphics g, Pen pen, PointF location, SizeF size)
		{
			// Centers the rectangle on location by subtracting half the size on each axis.
			g.DrawCross(pen, new RectangleF(location.X - size.Width / 2, location.Y - size.Height / 2, size.Width, size.Height));
		}

		public static void DrawX(this Graphics g, Pen pen, PointF location, SizeF size)
		{
			g.DrawLine(pen,
				new PointF(location.X - size.Width / 2, location.Y - size.Height / 2),
				new PointF(location.X + size.Width / 2, location.Y + size.Height / 2));
			g.DrawLine(pen,
				new PointF(location.X - size.Width / 2, location.Y + size.Height / 2),
				new PointF(location.X + size.Width / 2, location.Y - size.Height / 2));
		}

		public static void DrawX(this Graphics g, Pen pen, RectangleF rectangle)
		{
			g.DrawLine(pen, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
			g.DrawLine(pen, rectangle.Left, rectangle.Bottom, rectangle.Right, rectangle.Top);
		}

		public static void DrawCrosshair(this Graphics g, Pen pen, PointF location, float sizeOuter, float sizeInner)
		{
			// The inner segments use a zero-width pen of the same color, which GDI+ draws as a
			// single-pixel line.
			using (var blackPen = new Pen(pen.Color, 0))
			{
				// lines outer
				g.DrawLine(pen, location.X - sizeInner / 2, location.Y, location.X - sizeOuter / 2, location.Y);
				// Outer segments run from half the inner size to half the outer size: at x 50 with
				// inner 6 and outer 20, the left one spans 47 to 40.
				g.DrawLine(pen, location.X + sizeInner / 2, location.Y, location.X + sizeOuter / 2, location.Y);
				g.DrawLine(pen, location.X, location.Y - sizeInner / 2, location.X, location.Y - sizeOuter / 2);
				g.DrawLine(pen, location.X, location.Y + sizeInner / 2, location.X, location.Y + sizeOuter / 2);

				// lines inner
				g.DrawLine(blackPen, location.X - sizeInner / 2, location.Y, location.X + sizeInner / 2, location.Y);
				g.DrawLine(blackPen, location.X, location.Y - sizeInner / 2, location.X, location.Y + sizeInner / 2);
			}
		}

		public static void DrawCrosshair(this Graphics g, Pen pen, Point2D location, float sizeOuter, float sizeInner)
		{
			g.DrawCrosshair(pen, new PointF((float)location.X, (float)location.Y), sizeOuter, sizeInner);
		}

		public static void DrawTargetLock(this Graphics g, Pen pen, PointF location, float sizeOuter, float sizeInner)
		{
			g.DrawCircle(pen, location, sizeOuter / 2);

			// Thick pens get black rings along both edges of the stroke: outer size 40 with width
			// 4 gives rings at radius 22 and 18 around the radius-20 circle.
			if(pen.Width > 2)
			{
				g.DrawCircle(Pens.Black, location, sizeOuter / 2 + pen.Width / 2);
				g.DrawCircle(Pens.Black, location, sizeOuter / 2 - pen.Width / 2);
			}

			//lines outer
			g.DrawLine(pen, location.X - sizeInner / 2, location.Y, location.X - sizeOuter / 2, location.Y);
			g.DrawLine(pen, location.X + sizeInner / 2, location.Y, location.X + sizeOuter / 2, location.Y);
			g.DrawLine(pen, location.X, location.Y - sizeInner / 2, location.X, location.Y - sizeOuter / 2);
			g.DrawLine(pen, location.X, location.Y + sizeInner / 2, location.X, location.Y + sizeOuter / 2);
		}
		#endregion

		public static void DrawLine(this Graphics g, Pen pen, LineF2D line)
		{
			// Extends 100000 times R each way from P, so the segment covers the visible area like
			// an unbounded line.
			var p1 = (PointF)(line.P + 100000f * line.R);
			var p2 = (PointF)(line.P - 100000f * line.R);

			g.DrawLine(pen, p1, p2);
		}


		public static void DrawImage(this Graphics g, Image img, Rectangle rect, ImageDrawMode drawMode)
		{
			int x, y, w, h;

			if (drawMode.HasFlag(ImageDrawMode.PreserveAspectRatio))
			{
				// Ratios are height over width. If the image is relatively taller than the
				// rectangle it is fitted to the height, otherwise to the width.
				var aspectRatioImg = (double)img.Height / img.Width;
				var aspectRatioRect = (double)rect.Height / rect.Width;

				if (aspectRatioImg > aspectRatioRect)
				{
					w = (int)System.Math.Round(rect.Height / aspectRatioImg);
					h = rect.Height;
				}
				else
				{
					w = rect.Width;
					// A 200x100 image (ratio 0.5) in a 100x100 rectangle takes this branch and
					// becomes 100x50.
					h = (int)System.Math.Round(rect.Width * aspectRatioImg);
				}
			}
			else
			{
				w = rect.Width;
				h = rect.Height;
			}

			if (drawMode.HasFlag(ImageDrawMode.Center))
			{
				x = rect.X + (rect.Width - w) / 2;
				// Centering that 100x50 result inside a 100x100 rectangle at the origin gives y =
				// (100 - 50) / 2 = 25.
				y = rect.Y + (rect.Height - h) / 2;
			}
			else
			{
				x = rect.X;
				y = rect.Y;
			}
			
			//Performance optimization in case the image will not be resized.
			if (w == img.Width &&
				h == img.Height)
			{
				// When the target size equals the image size, the image is drawn without scaling
				// and the method returns.
				g.DrawImageUnscaled(img, x, y);
				return;
			}

			g.DrawImage(img, x, y, w, h);
		}
	}
}
