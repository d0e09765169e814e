/*
 * Collects measured points, each a timestamp with four values, together with the measurement mode,
 * the encoder configuration and the reference encoder resolution.
 */
using System;
using System.Collections.Generic;
using Quanorix.API.Definitions;
using Quanorix.API.Hardware;
using Quanorix.API.Product;

namespace Quanorix.API.Results
{
    public class MeasurementResult : BaseResult
    {
        public MeasurementModeEnum MeasurementMode { get; set; }

        /// <summary>
        /// The private setter means callers add to this one list and cannot replace it.
        /// </summary>
        public List<Tuple<DateTime, double, double, double, double>> Points { get; private set; } = new List<Tuple<DateTime,double, double, double, double>>();

        public EncoderConfiguration Configuration { get; set; }

        public double ReferenceEncoderResolution { get; set; }

        public MeasurementResult()
        { }
    }
}
