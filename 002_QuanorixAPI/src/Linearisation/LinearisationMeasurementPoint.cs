/*
 * Holds one pair of readings, the reference position and the encoder position, and derives the
 * error as their difference. Both values are set only by the constructor, and equality looks at
 * the encoder position alone.
 */
using System.Runtime.CompilerServices;

namespace Quanorix.API.Linearisation
{
    public class LinearisationMeasurementPoint : galverex.DataBinding.NotifyPropertyChanged
    {
        #region Members
        private double _refAbsPos;
        private double _quanorixPos;
        #endregion

        #region Properties
        public double ReferencePosition
        {
            get => _refAbsPos;
            private set => ChangeProperty(ref _refAbsPos, value);
        }
        public double QuanorixPosition
        {
            get => _quanorixPos;
            private set => ChangeProperty(ref _quanorixPos, value);
        }
        /// <summary>
        /// Encoder minus reference; 10.2 against 10.0 gives 0.2.
        /// </summary>
        public double NonLinearity => QuanorixPosition - ReferencePosition;
        #endregion

        public LinearisationMeasurementPoint(double refAbsPos, double quanorixPos)
        {
            ReferencePosition = refAbsPos;
            QuanorixPosition = quanorixPos;
        }

        #region Overrides
        /// <summary>
        /// Equality and hash use only QuanorixPosition, so in sets or dictionaries, points at the
        /// same encoder position with different references collide.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LinearisationMeasurementPoint lin)
            {
                if (QuanorixPosition == lin.QuanorixPosition)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return QuanorixPosition.GetHashCode();
        }
        #endregion
    }
}
