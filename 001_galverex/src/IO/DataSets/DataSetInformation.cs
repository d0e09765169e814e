/*
 * Carries no settings: SetConfig ignores its node, and GetConfig returns a fresh node tagged with
 * this type.
 */
using galverex.Serialization.ParameterNodes;

namespace galverex.IO.DataSets
{
    public class DataSetInformation : IParameterNode, IParameterNodeSerializable
    {
        public void SetConfig(ParameterNode node)
        {
        }

        public ParameterNode GetConfig()
        {
            return new ParameterNode(typeof(DataSetInformation), false);
        }
    }
}
