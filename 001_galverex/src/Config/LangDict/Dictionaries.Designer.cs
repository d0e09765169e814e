namespace galverex.Config.LangDict {
    /// <summary>
    ///   A strongly-typed resource class holding the .dic dictionaries of this assembly as strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Dictionaries {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Dictionaries() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("galverex.Config.LangDict.Dictionaries", typeof(Dictionaries).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
