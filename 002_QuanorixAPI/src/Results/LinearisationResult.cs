/*
 * Measurement result used for linearisation; it adds no members of its own.
 */
using Quanorix.API.Hardware;

namespace Quanorix.API.Results
{
    public class LinearisationResult : MeasurementResult
    {
        public LinearisationResult()
        { }
    }
}
