/*
 * Compares measurement points by encoder position alone, matching the point's own Equals and
 * GetHashCode, for APIs that take an explicit comparer.
 */
using System.Collections.Generic;

namespace Quanorix.API.Linearisation
{
    public class LinearisationMeasurementPointQuanorixEqualityComparer : IEqualityComparer<LinearisationMeasurementPoint>
    {
        public bool Equals(LinearisationMeasurementPoint x, LinearisationMeasurementPoint y)
        {
            return x.QuanorixPosition == y.QuanorixPosition;
        }

        public int GetHashCode(LinearisationMeasurementPoint obj)
        {
            return obj.QuanorixPosition.GetHashCode();
        }
    }
}
