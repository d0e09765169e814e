using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using galverex.StringExtensions;
using galverex.TypeConverters;

namespace galverex.Storage2D
{
    public abstract class MatrixTypeConverter<TItem, TMatrix> : TypeConverter where TMatrix : Matrix<TItem>
    {
        private string _itemEx;
        private Regex _checkSyntaxRegEx;

        protected abstract IEnumerable<TItem> ParseItem(string item);

        protected MatrixTypeConverter(string /*pure */itemRegEx, NamingConvention nc)
            : base(typeof(TMatrix), nc)
        {
            _itemEx = @"(" + itemRegEx + @")";
            _checkSyntaxRegEx = new Regex(string.Format(@"\[(?<data>(\s*{0}\s*[:,;]?)*)\](?<transpose>'?)", _itemEx),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public override object ConvertFromString(string value) /* matlab style */
        {
            value = value.ReplaceIgnoreCase("pi", Math.PI.ToString(System.Globalization.CultureInfo.InvariantCulture));
            

            var m = _checkSyntaxRegEx.Match(value);
            if (m.Success)
            {
                string[] rows = m.Groups["data"].Value.Split(';');
                int rowCount = rows.Length;
                int colCount = -1;

                List<TItem> entries = new List<TItem>();
                foreach (var row in rows)
                {
                    string[] lstring = thinning(row.Replace(',', ' '), ' ').Trim().Split(' ');
                    int prevCount = entries.Count;
                    foreach (var item in lstring)
                        entries.AddRange(ParseItem(item));
                    int currentCount = entries.Count;

                    if (colCount <= 0) colCount = currentCount - prevCount;
                    else if (colCount != currentCount - prevCount)
                        throw new ArgumentException("number of columns must not change.");
                }

                var mtx = (TMatrix)Activator.CreateInstance(typeof(TMatrix), colCount, rowCount, entries);
                if (m.Groups["transpose"].Value != "'")
                    mtx.Transpose();

                return mtx;
            }
            throw new ArgumentException("invalid syntax.");
        }

        private static string thinning(string input, char c)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var str in input.Split(new char[] { c }, System.StringSplitOptions.RemoveEmptyEntries))
                sb.Append(str + c);
            return sb.ToString();
        }

        public override string ConvertToString(object obj)
        {
            if (obj is TMatrix)
                return obj.ToString();
            else
                throw new ArgumentException(string.Format("{0} expected.", typeof(TMatrix)));
        }

    }
}
