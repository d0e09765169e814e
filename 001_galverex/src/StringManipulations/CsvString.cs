using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using galverex.StringManipulations.Separators;

namespace galverex.StringManipulations
{
    /// <summary>
    /// T picks the separator character. Parts are neither quoted nor escaped, so a value holding
    /// the separator splits into more parts when read back.
    /// </summary>
    public sealed class CsvString<T> where T : Separator, new()
    {
        T _separator = new T();
        string[] _parts = new string[0];

        CsvString() {}

        public CsvString(string str)
        {
            // Empty entries are kept: "a,,b" gives three parts, and "" gives one empty part.
            _parts = str.Split(_separator.SeparatorChar);
        }

        public CsvString(System.Collections.IEnumerable values)
        {
            List<string> l = new List<string>();
            foreach (var v in values)
            {
                // Values are formatted with the invariant culture, e.g. 1.5 is always written
                // "1.5".
                l.Add(Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            _parts = l.ToArray();
        }

        [Browsable(false)]
        public string this[int i]
        {
            get { return _parts[i]; }
        }

        public IReadOnlyCollection<string> Parts
        {
            get { return _parts; }
        }

        public static implicit operator string(CsvString<T> csv)
        {
            return csv.ToString();
        }

        public static implicit operator CsvString<T>(string s)
        {
            return new CsvString<T>(s);
        }

        public override string ToString()
        {
            return String.Join(_separator.SeparatorChar.ToString(), _parts);
        }
    }
}
