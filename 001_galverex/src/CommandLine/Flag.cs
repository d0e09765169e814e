/*
 * Optional valueless option: it defaults to false, and Parse sets it to true when one of its IDs
 * appears.
 */
using System.Collections.Generic;
using System.Linq;

namespace galverex.CommandLine
{
    public class Flag : Option
    {
        public Flag(string name, IEnumerable<string> ids) : base(name, ids.ToArray(), null, true, false)
        {
        }
    }
}
