/*
 * Declares an empty class that carries no data and has only a parameterless constructor.
 */
namespace Quanorix.API.Communication
{
    public class TriggeredMeasurementPoint
    {

        public TriggeredMeasurementPoint()
        { }
       

    }
}
