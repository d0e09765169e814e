using galverex;
using galverex.Serialization.ParameterNodes;

namespace Quanorix.API
{
    class LibraryInitializer : ModuleInitializer
    {
        /// <summary>
        /// Runs the registration when the assembly is loaded, before any of its types is used.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Run() => new LibraryInitializer().Initialize();

        protected override void OnInitialize()
        {
            // Registers every serializable parameter-node type in this assembly when the module
            // initializes.
            ParameterNode.RegisterAllSerializableTypes(Assembly);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Lets the compiler emit a module initializer on net48, which lacks this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
