/*
 * Carries a timestamp with a set of named values, and an EventArgs type that hands one such item
 * to event handlers.
 */
using System;
using System.Collections.Generic;

namespace galverex.Log
{
    public class DataLoggerEventArgs : EventArgs
    {
        public DataLoggerEventArgs(DataLogItem dlogItem)
        {
            this.LogItem = dlogItem;
        }
        public DataLogItem LogItem { get; }
    }
    public class DataLogItem
    {
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        public DateTime Time;

        public DataLogItem(DateTime time, string[] names, object[] values)
        {
            int n = names.Length;
            // Names and values pair by index, so values needs at least as many entries as names; a
            // repeated name makes Dictionary.Add throw.
            for (int i = 0; i < n; i++)
                Values.Add(names[i], values[i]);
            this.Time = time;
        }
        public DataLogItem(DateTime time, Dictionary<string, object> values)
        {
            this.Values = values;
            this.Time = time;
        }
    }
}
