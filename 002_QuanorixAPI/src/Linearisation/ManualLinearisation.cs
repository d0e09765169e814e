/*
 * Runs a linearisation in which the caller triggers each reading. Start sets Status to STARTING,
 * clears the clusters and turns off index resets on the interface board. For a new linearisation
 * it also loads the default LUT file into the chip's configuration RAM; a verification keeps the
 * current LUT. It then marks the run READY. Each ReadNextMeasurementPoint call adds one point to
 * MeasurementClusters, after which the base CalculateLUT can fit the data. Cancel does nothing.
 */
using galverex.Serialization.ParameterNodes;
using Quanorix.API.Definitions;
using Quanorix.API.Hardware;
using Quanorix.API.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quanorix.API.Linearisation
{
    public class ManualLinearisation : LinearisationBase
    {
        public double AbsoluteRefPosition { get; private set; }
        public double ReferencePosition { get; private set; }

        public ManualLinearisation() : base()
        {

        }

        #region Overrides
        public override void Start()
        {
            Status = LinearisationStatus.STARTING;

            MeasurementClusters.Clear();
            InterfaceBoard.Instance.ResetUponIndex = false;

            switch (Configuration.Goal)
            {
                case LinearisationConfiguration.GoalEnum.NEW_LINEARISATION:

                    var lut = new EncoderLUT(ConfigurationLocation.RAM);
                    lut.FromFile("ConfigurationFiles/DefaultLUT.xml");


                    // The copy runs only when the RAM LUT differs from the file contents.
                    if (!EncoderManager.Instance.ActiveChip.MemoryMap.ConfigurationRAM.LUT.Equals(lut))
                    {
                        EncoderManager.Instance.ActiveChip?.MemoryMap?.ConfigurationRAM.LUT.CopyFrom(lut);
                    }

                    break;

                case LinearisationConfiguration.GoalEnum.VERIFICATION:
                    break;

                default:
                    // Reached only for a value outside the defined goals; it returns with Status
                    // left at STARTING.
                    return;
            }


            Status = LinearisationStatus.READY;
        }

        public override void Cancel()
        {
        }
        #endregion

        #region Public
        /// <summary>
        /// Reads the next measurement point from the encoder.
        /// </summary>
        public void ReadNextMeasurementPoint()
        {
            //Read single measurement
            var res = InterfaceBoard.Instance.ReadSingleMeasurement() as CounterRefResult;

            // The encoder position in display units keys the cluster; the reference counter gives
            // the reference position.
            double quanorixPos = InterfaceBoard.Instance.ActiveConfiguration.Core.CalculateDisplayUnitFromCount(res.ABCounter);
            // Codewheel targets scale counts by 360 / ReferenceEncoderResolution, giving degrees
            // (resolution 3600 turns 500 counts into 50); other targets multiply by
            // ReferenceEncoderResolution directly.
            ReferencePosition = res.ABCounterRef * (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Product.Codewheel ? 360.0 / InterfaceBoard.Instance.ReferenceEncoderResolution : InterfaceBoard.Instance.ReferenceEncoderResolution);

            var cluster = new LinearizationCluster(quanorixPos);
            var point = new LinearisationMeasurementPoint(ReferencePosition, quanorixPos);

            cluster.AddPoint(point);

            // Same insert-or-append logic as clusterMeasurementPoint, but no ClusterAdded event is
            // raised and a new cluster's Index stays 0.
            if (!MeasurementClusters.TryAdd(point.QuanorixPosition, cluster))
            {
                MeasurementClusters[point.QuanorixPosition].AddPoint(point);
            }
        }
        #endregion
    }
}
