/*
 * Unit contracts: a non-generic base that holds an SI value and parses from a string, and a
 * generic form that adds an indexer and a MeasurementUnit of struct type T.
 */
using galverex.Serialization.ParameterNodes;
using System;

namespace galverex.Units
{
    public interface IUnit<T> : IComparable, IUnit
       where T : struct
    {
        double this[T unit] { get; set; } // direct indexer
        T MeasurementUnit { get; set; }

        string ToString(T unit);
        string ToString(string format, T unit);
    }

    public interface IUnit : IComparable
    {
        bool IsNan { get; }
        double ValueSI { get; set; }

        void FromString(string value);
    }
}
