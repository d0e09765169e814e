/*
 * Defines typed one-way converters whose generic interface also extends a non-generic one, so
 * converters with different source and destination types can be stored and called through one
 * IConverter reference.
 */
using System;

namespace galverex.TypeConverters
{
	public interface IConverter<in TSource, out TDest> : IConverter
	{
		TDest Convert(TSource src);
	}

	public interface IConverter
	{
		Type SourceType { get; }
		Type DestType { get; }
		object Convert(object src);
	}

	public abstract class Converter<TSource, TDest> : IConverter<TSource, TDest>
	{
		public abstract TDest Convert(TSource src);

		public Type SourceType => typeof(TSource);

		public Type DestType => typeof(TDest);

		public object Convert(object src)
		{
			// The non-generic entry point checks the runtime type and forwards to the typed
			// overload, and a mismatch throws ArgumentException naming both types.
			if (src is TSource tsrc)
				return Convert(tsrc);
			throw new ArgumentException(string.Format("Source object must be of type: {0} but is of type: {1}", typeof(TSource), src.GetType()));
		}

	}
}
