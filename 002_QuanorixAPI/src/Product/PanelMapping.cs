/*
 * Holds a panel layout: an X/Y/Z offset from zero, the step between neighbouring chips, and the
 * chip count along X and Y. Each setter goes through ChangeProperty, so property changes are
 * reported through the NotifyPropertyChanged base. The Category, DisplayName and Description
 * attributes from System.ComponentModel group and label the values in UI that reads those
 * attributes.
 */
using galverex.DataBinding;
using System.ComponentModel;
using System.Linq;

namespace Quanorix.API.Product
{
    public class PanelMapping : NotifyPropertyChanged
    {
        #region Private Parameters

        /// <summary>
        /// The backing fields start at 0, so a new panel has no offset, no step and zero pieces.
        /// </summary>
        private double _x;
        private double _y;
        private double _z;
        private double _dx;
        private double _dy;
        private int _nx;
        private int _ny;

        #endregion
        #region Public Parameters
        [Category("Offset")]
        [DisplayName("X [mm]")]
        [Description("X offset from zero position")]
        public double X
        {
            get => _x;
            set => ChangeProperty(ref _x, value);
        }

        [Category("Offset")]
        [DisplayName("Y [mm]")]
        [Description("Y offset from zero position")]
        public double Y
        {
            get => _y;
            set => ChangeProperty(ref _y, value);
        }

        [Category("Offset")]
        [DisplayName("Z [mm]")]
        [Description("Z offset from zero position")]
        public double Z
        {
            get => _z;
            set => ChangeProperty(ref _z, value);
        }

        /// <summary>
        /// DX and DY, in millimetres, are the distance between two adjacent chips, not the total
        /// panel size.
        /// </summary>
        [Category("Step")]
        [DisplayName("dX [mm]")]
        [Description("dX stepsize between two chips on panel")]
        public double DX
        {
            get => _dx;
            set => ChangeProperty(ref _dx, value);
        }

        [Category("Step")]
        [DisplayName("dY [mm]")]
        [Description("dY stepsize between two chips on panel")]
        public double DY
        {
            get => _dy;
            set => ChangeProperty(ref _dy, value);
        }

        /// <summary>
        /// No range check is made; NX and NY accept any int, including zero or negative values.
        /// </summary>
        [Category("Pieces")]
        [DisplayName("nX [pieces]")]
        [Description("No. of chips in X direction")]
        public int NX
        {
            get => _nx;
            set => ChangeProperty(ref _nx, value);
        }

        [Category("Pieces")]
        [DisplayName("nY [pieces]")]
        [Description("No. of chips in Y direction")]
        public int NY
        {
            get => _ny;
            set => ChangeProperty(ref _ny, value);
        }
        #endregion
        #region Constructors

        /// <summary>
        /// The base constructor receives null.
        /// </summary>
        public PanelMapping() : base(null)
        {

        }
        #endregion
    }
}
