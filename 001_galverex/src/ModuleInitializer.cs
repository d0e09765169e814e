using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using galverex.Log;

namespace galverex
{
    public abstract class ModuleInitializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleInitializer"/> class.
        /// </summary>
        protected ModuleInitializer()
        {
            var type = this.GetType();
            Assembly = type.Assembly;
            // The logger name has the form "[AssemblyName]::Full.Type.Name".
            Logger = new Logger("[" + Assembly.GetName().Name + "]::" + type.FullName);
        }

        /// <summary>
        /// A function that being called to initialize the module.
        /// </summary>
        protected abstract void OnInitialize();

        /// <summary>
        /// Gets the logger instance.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// Gets the assembly instance.
        /// </summary>
        protected Assembly Assembly { get; }

        /// <summary>
        /// Initializes the module.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void Initialize()
        {
            // One static lock covers all subclasses, so initializations run one at a time across
            // modules.
            lock (_isInitialized)
            {
                var type = GetType();

                // Tracking is per concrete type, so each subclass runs OnInitialize at most once
                // per process.
                if (!_isInitialized.TryGetValue(type, out var isInilialized) || !isInilialized)
                {
                    var assembly = type.Assembly;
                    var moduleName = assembly.GetName().Name;
                    try
                    {
                        OnInitialize();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, string.Format("Library initialization failure \"{0}\", assembly version: {1}, file version: {2}, last write time: {3}", moduleName,
                                assembly.GetName().Version,
                                FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion,
                                File.GetLastWriteTime(assembly.Location))
                            , LogItemCategory.PROGRAMMER);
                        // The type is not recorded on failure, so a later Initialize call tries
                        // OnInitialize again.
                        throw;
                    }
                    // Reaching this line means OnInitialize succeeded; the TryGetValue check above
                    // keeps Add from receiving a duplicate key.
                    _isInitialized.Add(type, true);
                    Logger.Info(string.Format("Initialized library \"{0}\", assembly version: {1}, file version: {2}, last write time: {3}", moduleName,
                            assembly.GetName().Version,
                            FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion,
                            File.GetLastWriteTime(assembly.Location)),
                        LogItemCategory.PROGRAMMER);
                }
            }
        }

        /// <summary>
        /// Forces a static class registration. 
        /// Using <see cref="ForceLoadingType{T}"/> explicitly not optimized by Release build.
        /// All static initialization procedures will be performed normally.
        /// <example>Unity3D IL2CPP required explicitly call static constructors otherwise initialization will missed.
        /// </example>
        /// </summary>
        /// <typeparam name="T">Type that require a static initialization.</typeparam>
        /// <returns>Returns the <see langword="typeof"/> the specified type.</returns>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static Type ForceLoadingType<T>()
        {
            return typeof(T);
        }

        /// <summary>
        /// Forces a static class registration. 
        /// Using <see cref="ForceLoadingType(Type)"/> explicitly not optimized by Release build.
        /// All static initialization procedures will be performed normally.
        /// <example>Unity3D IL2CPP required explicitly call static constructors otherwise initialization will missed.
        /// </example>
        /// </summary>
        /// <param name="t">A type that require a static initialization.</param>
        /// <returns>Returns the specified type <paramref name="t"/>.</returns>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static Type ForceLoadingType(Type t)
        {
            return t;
        }

        private static readonly Dictionary<Type, bool> _isInitialized = new Dictionary<Type, bool>();
    }
}
