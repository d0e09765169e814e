/*
 * Carries six pin frequencies read by list position, in the order A1, B1, I1, A2, B2, I2.
 */
using System;
using System.Collections.Generic;
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class ElectricalTestResult : BaseResult
    {
        List<double> _pinFrequencies = new List<double>();

        public ElectricalTestResult()
        { }
        public ElectricalTestResult(string message) : base(message)
        { }
        public ElectricalTestResult(ErrorMessage errorMessage) : base(errorMessage)
        { }
        public ElectricalTestResult(System.Exception ex) : base(ex)
        { }
        public ElectricalTestResult(List<double> pinFreq)
        {
            // The list is kept by reference, so later changes made by the caller show through the
            // getters.
            _pinFrequencies = pinFreq;
        }

        /// <summary>
        /// Each getter indexes the list directly. A list shorter than six, including the empty one
        /// left by the failure constructors, throws ArgumentOutOfRangeException.
        /// </summary>
        public double FreqA1 { get { return _pinFrequencies[0]; } }
        public double FreqB1 { get { return _pinFrequencies[1]; } }
        public double FreqI1 { get { return _pinFrequencies[2]; } }
        public double FreqA2 { get { return _pinFrequencies[3]; } }
        public double FreqB2 { get { return _pinFrequencies[4]; } }
        public double FreqI2 { get { return _pinFrequencies[5]; } }
    }
}
