using System;

namespace galverex
{
    /// <summary>
    /// Holds the factory used to create objects while deserializing; the default one also uses
    /// non-public constructors.
    /// </summary>
    public static class ObjectFactoryRegistry
    {
        private static readonly IObjectFactory DefaultFactory = new DefaultObjectFactory();

        public static IObjectFactory Current { get; private set; } = DefaultFactory;

        public static bool IsDefaultObjectFactoryActive => Current == DefaultFactory;

        /// <summary>
        /// Replaces the current factory; null restores the default one.
        /// </summary>
        public static void Register(IObjectFactory factory)
        {
            Current = factory ?? DefaultFactory;
        }

        private sealed class DefaultObjectFactory : IObjectFactory
        {
            public object CreateInstance(Type type, params object[] args)
            {
                if (args == null || args.Length == 0)
                    return Activator.CreateInstance(type, true);
                return Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic, null, args, null);
            }
        }
    }
}
