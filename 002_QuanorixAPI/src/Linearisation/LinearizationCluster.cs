/*
 * Groups the measurement points taken at one encoder position and keeps running means of their
 * reference positions and errors. AddPoint is the only path that updates those means, recomputing
 * them over the whole bag after each add, while the Min and Max properties are computed on demand.
 * Equality and hash use only QuanorixPosition, matching the key under which clusters sit in
 * MeasurementClusters.
 */
using galverex.DataBinding;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Quanorix.API.Linearisation
{
    public class LinearizationCluster : NotifyPropertyChanged
    {
        #region Members
        private int _index = 0;
        private double _quanorixPos;
        private double _refPos;
        private double _refAbsPos;
        private double _nonLin;
        #endregion

        #region Properties
        /// <summary>
        /// Stays 0 unless a caller sets it; clusterMeasurementPoint assigns a 1-based value, while
        /// ManualLinearisation's reading path does not.
        /// </summary>
        public int Index
        {
            get => _index;
            set => ChangeProperty(ref _index, value);
        }
        public double QuanorixPosition
        {
            get => _quanorixPos;
            private set => ChangeProperty(ref _quanorixPos, value);
        }
        public double ReferencePosition
        {
            get => _refPos;
            set => ChangeProperty(ref _refPos, value);
        }
        public double ReferenceAbsPosition
        {
            get => _refAbsPos;
            set => ChangeProperty(ref _refAbsPos, value);
        }
        public double ReferencePositionMax => Points.Select(p => p?.ReferencePosition ?? 0).Max();
        public double ReferencePositionMin => Points.Select(p => p?.ReferencePosition ?? 0).Min();
        public double NonLinearity
        {
            get => _nonLin;
            set => ChangeProperty(ref _nonLin, value);
        }
        /// <summary>
        /// Both throw InvalidOperationException on an empty bag; clusters built by the shown code
        /// always receive a point first.
        /// </summary>
        public double NonLinearityMin => Points.Select(p => p.NonLinearity).Min();
        public double NonLinearityMax => Points.Select(p => p.NonLinearity).Max();
        internal ConcurrentBag<LinearisationMeasurementPoint> Points { get; private set; } = new ConcurrentBag<LinearisationMeasurementPoint>();
        #endregion

        public LinearizationCluster(double quanorixPosition)
        {
            QuanorixPosition = quanorixPosition;
        }

        public void AddPoint(LinearisationMeasurementPoint lp)
        {
            Points.Add(lp);

            // Null entries count as 0 in each average. Each add walks all points, so the cost
            // grows with cluster size.
            ReferencePosition = Points.Select(p => p?.ReferencePosition ?? 0).Average();
            ReferenceAbsPosition = Points.Select(p => p?.ReferencePosition ?? 0).Average();
            NonLinearity = Points.Select(p => p?.NonLinearity ?? 0).Average();
        }

        public override bool Equals(object obj)
        {
            if (obj is LinearizationCluster c)
            {
                if (QuanorixPosition == c.QuanorixPosition)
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
    }
}
