/*
 * Saves the Graphics state on construction and restores it on dispose, so a using block undoes
 * transforms and clipping changes made inside it.
 */
namespace galverex.Drawing
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;

	public class LocalGraphicState : Disposable
	{
		private readonly GraphicsState _state;
		private readonly Graphics _g;

		public LocalGraphicState(Graphics g)
		{
			_g = g;
			_state = g.Save();
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			try
			{
				// Restoring runs whatever the disposing flag is, and any exception from it is
				// swallowed.
				_g.Restore(_state);
			} catch (Exception)
			{
			}
		}
		#endregion
	}
}
