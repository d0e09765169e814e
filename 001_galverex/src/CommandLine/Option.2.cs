/*
 * Typed option constructors: ValueType is T, so Parse converts the following argument to T.
 * Supplying a default makes the option optional, and omitting IDs makes it unnamed, so it is
 * filled by position.
 */
using System.Collections.Generic;
using System.Linq;

namespace galverex.CommandLine
{
    public class Option<T> : Option
    {
        public Option(string name, T defaultValue, IEnumerable<string> ids) : base(name, ids.ToArray(),typeof(T), true, defaultValue)
        {
        }

        public Option(string name, IEnumerable<string> ids) : base(name, ids.ToArray(), typeof(T), false, null)
        {

        }

        public Option(string name, T defaultValue) : base(name, null, typeof(T), true, defaultValue)
        {

        }

        public Option(string name) : base(name, null, typeof(T), false, null)
        {

        }
    }
}
