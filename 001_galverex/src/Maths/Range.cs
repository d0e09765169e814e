/*
 * Abstract generic range from From to To in StepSize steps, enumerable over its values. Subclasses
 * supply the step count, size, center, enumerator and indexer for their element type.
 */
namespace galverex.Maths
{
  using galverex.Maths.Integer;
  using System;
  using System.CodeDom.Compiler;
  using System.Collections;
  using System.Collections.Generic;
  using System.Globalization;

  using System.Linq;

  public abstract class Range<T> : IEnumerable<T>
  {
    public enum RangeType { Normal, All, OpenEnd }

    protected T _from;
    protected T _to;
    protected T _stepsize;
    protected RangeType _type;

    public abstract int StepCount { get; }
    public abstract T Size { get; }
    public abstract T Center { get; }

    public Range(T from, T to, T stepSize)
    {
      _from = from;
      _to = to;
      // The constructor leaves _type at its default, Normal, unless a subclass assigns it.
      _stepsize = stepSize;
    }

    public RangeType Type
    {
      get { return _type; }
    }

    public T From { get => _from; set => _from = value; }
    public T To { get => _to; set => _to = value; }
    public T StepSize { get => _stepsize; set => _stepsize = value; }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    public override string ToString()
    {
      // Invariant culture keeps number formatting independent of locale; from 0, step 2, to 10
      // gives "0:2:10".
      return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", _from, _stepsize, _to);
    }

    public abstract IEnumerator<T> GetEnumerator();

    public abstract T this[int i] { get; }
  }

}
