using galverex;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API
{
    class LibraryInitializer : ModuleInitializer
    {
        protected override void OnInitialize()
        {
            // Registers every serializable parameter-node type in this assembly when the module
            // initializes.
            ParameterNode.RegisterAllSerializableTypes(Assembly);
        }
    }
}
