/*
 * Collects encoder readings into clusters keyed by encoder position. It fits a harmonic error
 * model to the cluster non-linearities and turns that model into a correction look-up table.
 * Subclasses implement Start and Cancel and feed points in, either through clusterMeasurementPoint
 * or by writing MeasurementClusters directly. CalculateLUT fits FitFun to the cluster means with a
 * Levenberg–Marquardt solver, keeps the result in _fitRes and Parameters, appends fitted values to
 * Fits and fills one angle per LUT entry. NonLinearityPrior reads the raw clusters at any time,
 * while NonLinearityPost switches to residuals once CalculateLUT has set _fitRes.
 */
using galverex.Events;
using galverex.Serialization.ParameterNodes;
using LMDotNet;
using Quanorix.API.Definitions;
using Quanorix.API.Hardware;
using Quanorix.API.Results;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Quanorix.API.Linearisation
{
    public abstract class LinearisationBase : galverex.DataBinding.NotifyPropertyChanged
    {
        #region Members
        internal galverex.Log.Logger Logger;

        /// <summary>
        /// Set only by CalculateLUT; until then NonLinearityPost reports the raw, unfitted
        /// non-linearity.
        /// </summary>
        private OptimizationResult _fitRes;
        private LinearisationStatus _status;
        private double _progress;
        #endregion

        #region Abstracts
        public abstract void Start();
        public abstract void Cancel();
        #endregion

        #region Properties
        public LinearisationConfiguration Configuration { get; set; } = new LinearisationConfiguration();
        public LinearisationResult Result { get; set; } = new LinearisationResult();
        public LinearisationStatus Status
        {
            get => _status;
            protected set => ChangeProperty(ref _status, value);
        }
        /// <summary>
        /// Appended once per cluster on every CalculateLUT call and never cleared here, so repeated
        /// calls accumulate entries; each pairs a cluster Index with the fitted value at that
        /// cluster.
        /// </summary>
        public ObservableCollection<Tuple<int, double>> Fits { get; set; } = new ObservableCollection<Tuple<int, double>>();
        /// <summary>
        /// Keyed by exact encoder position, so only readings with identical double values share a
        /// cluster.
        /// </summary>
        public ConcurrentDictionary<double, LinearizationCluster> MeasurementClusters { get; private set; } = new ConcurrentDictionary<double, LinearizationCluster>();
        public double Progress
        {
            get => _progress;
            protected set => ChangeProperty(ref _progress, value);
        }
        /// <summary>
        /// Seventeen values to match FitFun: a constant offset followed by an amplitude and a phase
        /// for each of eight harmonics. They seed the solver and are replaced by the fitted values
        /// after each CalculateLUT, so a later fit starts from the previous result.
        /// </summary>
        public double[] Parameters { get; private set; } = new double[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        /// <summary>
        /// Half the peak-to-peak spread of cluster mean errors (encoder minus reference); for means
        /// -2, 1 and 4 it returns (4 - -2) / 2 = 3. With no clusters, Max throws
        /// InvalidOperationException.
        /// </summary>
        public double NonLinearityPrior
        {
            get
            {
                var clusterMeans = new List<double>();

                foreach (var each_cluster in MeasurementClusters.Values.OrderBy(x => x.QuanorixPosition))
                {
                    var nonLins = new List<double>();

                    foreach (var each_pnt in each_cluster.Points.OrderBy(x => x.ReferencePosition))
                    {
                        nonLins.Add(each_pnt.QuanorixPosition - each_pnt.ReferencePosition);
                    }

                    clusterMeans.Add(nonLins.Average());
                }

                return (clusterMeans.Max() - clusterMeans.Min()) / 2;
            }
        }
        /// <summary>
        /// Same half peak-to-peak measure as NonLinearityPrior, but once a fit exists each point's
        /// error has the fitted model subtracted, evaluated at its position in periods; before any
        /// fit it gives the same value as NonLinearityPrior.
        /// </summary>
        public double NonLinearityPost
        {
            get
            {
                List<double> clusterMeans = new List<double>();

                foreach (var each_cluster in MeasurementClusters.Values.OrderBy(x => x.QuanorixPosition))
                {
                    List<double> nonLins = new List<double>();

                    foreach (var each_pnt in each_cluster.Points.OrderBy(x => x.ReferencePosition))
                    {
                        double nonLin = 0;

                        // linearised non-lin = quanorix position - polynomial function - reference position
                        if (_fitRes != null)
                        {
                            nonLin = each_pnt.QuanorixPosition - FitFun(each_pnt.QuanorixPosition / EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength, _fitRes.OptimizedParameters) - each_pnt.ReferencePosition;
                        }
                        // unlinearised non-lin = quanorix position - reference position
                        else
                        {
                            nonLin = each_pnt.QuanorixPosition - each_pnt.ReferencePosition;
                        }

                        nonLins.Add(nonLin);
                    }

                    clusterMeans.Add(nonLins.Average());
                }

                return (clusterMeans.Max() - clusterMeans.Min()) / 2;
            }
        }
        #endregion

        public LinearisationBase()
        {
            Logger = new galverex.Log.Logger("Linearisation");
        }

        #region Events
        public event EventHandler<ValueChangedEventArgs<LinearizationCluster>> ClusterAdded;
        #endregion

        /// <summary>
        /// Adds a point to the cluster at its exact encoder position. TryAdd inserts a new cluster
        /// already holding the point; if a cluster exists, the point is appended there instead. New
        /// clusters get a 1-based Index equal to the dictionary count just after the insert, and
        /// only they raise ClusterAdded.
        /// </summary>
        protected void clusterMeasurementPoint(LinearisationMeasurementPoint mp)
        {
            var cluster = new LinearizationCluster(mp.QuanorixPosition);
            cluster.AddPoint(mp);

            if (MeasurementClusters.TryAdd(mp.QuanorixPosition, cluster))
            {
                cluster.Index = MeasurementClusters.Count;

                ClusterAdded?.Invoke(this, new ValueChangedEventArgs<LinearizationCluster>(cluster));
            }
            else
            {
                MeasurementClusters[mp.QuanorixPosition].AddPoint(mp);
            }
        }

        /// <summary>
        /// Constant plus eight sine harmonics of x, where x is position in periods (1.0 is one full
        /// period); p[2k-1] is the amplitude and p[2k] the phase shift, in periods, of harmonic k.
        /// Needs at least 17 entries in p.
        /// </summary>
        private double FitFun(double x, double[] p)
        {
            return p[0]
                    + p[1] * Math.Sin(2 * Math.PI * (x + p[2]))
                    + p[3] * Math.Sin(4 * Math.PI * (x + p[4]))
                    + p[5] * Math.Sin(6 * Math.PI * (x + p[6]))
                    + p[7] * Math.Sin(8 * Math.PI * (x + p[8]))
                    + p[9] * Math.Sin(10 * Math.PI * (x + p[10]))
                    + p[11] * Math.Sin(12 * Math.PI * (x + p[12]))
                    + p[13] * Math.Sin(14 * Math.PI * (x + p[14]))
                    + p[15] * Math.Sin(16 * Math.PI * (x + p[16]));
        }

        /// <summary>
        /// Returns the interface board to normal measurement mode.
        /// </summary>
        protected void Stop()
        {
           InterfaceBoard.Instance.MeasurementMode = MeasurementModeEnum.NORMAL;
        }

        /// <summary>
        /// Copy of Parameters with the constant term zeroed, so LUT angles carry only the periodic
        /// error and no overall offset.
        /// </summary>
        private double[] _parametersNoOffset
        {
            get
            {
                var res = new double[Parameters.Length];

                res[0] = 0;

                for (var i = 1; i < Parameters.Length; i++)
                {
                    res[i] = Parameters[i];
                }

                return res;
            }
        }

        #region Private
        /// <summary>
        /// Fits the model and builds a RAM look-up table. Any exception is logged and a new,
        /// unfilled EncoderLUT is returned instead, though Parameters and _fitRes may already hold
        /// the new fit by then.
        /// </summary>
        public EncoderLUT CalculateLUT()
        {
            try
            {
                var res = new EncoderLUT(ConfigurationLocation.RAM);
                res.LUTOption = EncoderManager.Instance.GetLUTOption(8, EncoderManager.Instance.DefaultActiveChipIndex);

                // Fit inputs: cluster positions in periods (key divided by PeriodLength) and each
                // cluster's mean error.
                var x = new List<double>(MeasurementClusters.Select(p => p.Key / EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength));
                var y = new List<double>(MeasurementClusters.Select(p => p.Value.NonLinearity));

                LMSolver solver = new LMSolver(6.661338147750939e-15,
                                               6.661338147750939e-15,
                                               6.661338147750939e-15,
                                               6.661338147750939e-15);

                // FitFun is the model and Parameters the starting guess.
                _fitRes = solver.FitCurve(FitFun, Parameters, x.ToArray(), y.ToArray());
                Parameters = _fitRes.OptimizedParameters;

                foreach (var cluster in MeasurementClusters.Values)
                {
                    Fits.Add(new Tuple<int, double>(cluster.Index, FitFun(cluster.QuanorixPosition / EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength, _fitRes.OptimizedParameters)));
                }

                // Base shift of LUT sampling positions, one index spacing of PeriodLength /
                // IndexCount, scaled below by mode, direction and chip version only when the index
                // is connected. PeriodLength 1000 and IndexCount 4 give 250, and a continuous
                // positive run on a chip below ICMicroPX21 makes it 625. An UNDEFINED direction
                // leaves it unscaled.
                var offset = EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength / EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.IndexCount;

                if (Configuration.IndexConnection == LinearisationConfiguration.IndexConnectionEnum.CONNECTED)
                {
                    if (Configuration.Mode == LinearisationConfiguration.ModeEnum.CONTINUOUS)
                    {
                        if (EncoderManager.Instance.ActiveProduct.ChipVersion < ChipVersion.ICMicroPX21)
                        {
                            switch (Configuration.Direction)
                            {
                                case LinearisationConfiguration.LinearisationDirectionEnum.POSITIVE:
                                    offset *= 2.5;
                                    break;
                                case LinearisationConfiguration.LinearisationDirectionEnum.NEGATIVE:
                                    offset *= 1.5;
                                    break;
                            }
                        }
                        else
                        {
                            switch (Configuration.Direction)
                            {
                                case LinearisationConfiguration.LinearisationDirectionEnum.POSITIVE:
                                    offset *= 1.5;
                                    break;
                                case LinearisationConfiguration.LinearisationDirectionEnum.NEGATIVE:
                                    offset *= 0.5;
                                    break;
                            }
                        }
                    }
                    else if (Configuration.Mode == LinearisationConfiguration.ModeEnum.TRIGGERED)
                    {
                        if (EncoderManager.Instance.ActiveProduct.ChipVersion < ChipVersion.ICMicroPX21)
                        {
                            offset *= 0;
                        }
                        else
                        {
                            offset *= -1;
                        }
                    }
                }
                else
                {
                    // Without an index connection, LUT entries are sampled with no shift.
                    offset = 0;
                }
                var lut = InterfaceBoard.Instance.ActiveConfiguration.LUT;
                // Reset before the loop; any entry outside ±45 degrees sets it below.
                res.LutSaturatedAtLinearization = false;
                //Fit LUT to the data:
                for (int i = 0; i < lut.Entries.Length; i++)
                {
                    //Set reading position

                    double position = i * EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength / lut.Entries.Length - offset;


                    // Wraps a shifted position back into one period, once; with PeriodLength 1000,
                    // 64 entries and offset 625, entry 0 lands at -625 and becomes 375.
                    if (position < 0)
                    {
                        position = EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength + position;
                    }
                    else if (position > EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength)
                    {
                        position -= EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength;
                    }

                    //Add non-linearity to reading position - TAKE NEGATIVE in case user wants to invert LUT
                    double angle = ((-FitFun(position / EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength, _parametersNoOffset)) / EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength) * 360;

                    // angle is the negated model error expressed as degrees of one period (error 5
                    // with PeriodLength 1000 gives -1.8); beyond ±45 the table is flagged as
                    // saturated, but the value is still stored.
                    if (angle < -45 || angle > 45)
                    {
                        res.LutSaturatedAtLinearization = true;
                    }

                    res.Entries[i].Angle = (float)angle;
                }

                return res;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                return new EncoderLUT(ConfigurationLocation.RAM);
            }
        }
        #endregion

        #region Enumerations
        public enum LinearisationStatus
        {
            IDLE,
            INITIALPOSITION,
            STARTING,
            READY,
            ONGOING,
            FINISHING,
            DONE,
            CANCELING,
            CANCELED
        }
        #endregion
    }
}
