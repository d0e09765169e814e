/*
 * Builds a registry of IConverter implementations marked with DefaultConverterAttribute by
 * scanning assemblies with reflection, keyed first by source type and then by destination type.
 * DefaultConverter keeps every marked converter it finds, while DefaultConverter<TSource> keeps
 * only those whose source type is TSource. Convert looks up the type pair and, when an entry is
 * missing, first scans the assembly of the source or destination type if it has not been scanned
 * yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace galverex.TypeConverters
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class DefaultConverterAttribute : Attribute
	{ }

	public sealed class DefaultConverter : DefaultConverterBase
	{
		public static DefaultConverter Instance { get; } = new DefaultConverter();

		private DefaultConverter() : base()
		{ }

		public TDest Convert<TDest, TSource>(TSource src) => base.Convert<TDest, TSource>(src);
	}

	public sealed class DefaultConverter<TSource> : DefaultConverterBase
	{
		public static DefaultConverter<TSource> Instance { get; } = new DefaultConverter<TSource>();

		private DefaultConverter() : base(typeof(TSource))
		{ }

		public TDest Convert<TDest>(TSource src) => base.Convert<TDest, TSource>(src);
	}

	public class DefaultConverterBase
	{
		/// <summary>
		/// The outer key is the source type and the inner key the destination type, with one
		/// converter for each pair.
		/// </summary>
		private readonly Dictionary<Type, Dictionary<Type, IConverter>> _converters = new Dictionary<Type, Dictionary<Type, IConverter>>();
		/// <summary>
		/// Records the assemblies already scanned, so AddRefAssembly keeps any assembly from being
		/// scanned twice.
		/// </summary>
		private readonly List<Assembly> _referencedAssemblies = new List<Assembly>();
		private readonly Type _sourceRestriction;

		protected DefaultConverterBase(Type sourceRestriction = null)
		{
			_sourceRestriction = sourceRestriction;
			// The calling and entry assemblies are scanned at construction, and a null entry
			// assembly is skipped by AddRefAssembly.
			AddRefAssembly(Assembly.GetCallingAssembly());
			AddRefAssembly(Assembly.GetEntryAssembly());
			if (sourceRestriction != null)
				AddRefAssembly(Assembly.GetAssembly(sourceRestriction));

			foreach (Assembly ass in _referencedAssemblies)
			{
				Create(ass);
			}
		}

		private bool AddRefAssembly(Assembly ass)
		{
			if (ass == null)
				return false;
			if (!_referencedAssemblies.Contains(ass))
			{
				_referencedAssemblies.Add(ass);
				return true;
			}
			return false;
		}

		private void Create(Assembly ass)
		{
			foreach (Type ty in ass.GetTypes().Where(ty => !ty.IsAbstract))
			{
				if (typeof(IConverter).IsAssignableFrom(ty))
				{
					// Only concrete types that carry the attribute are created, each through its
					// parameterless constructor.
					if (ty.GetCustomAttributes(typeof(DefaultConverterAttribute), false)?.Length > 0 == true)
					{
						IConverter conv = (IConverter)Activator.CreateInstance(ty);
						if (_sourceRestriction == null || conv.SourceType == _sourceRestriction)
						{
							if (!_converters.TryGetValue(conv.SourceType, out Dictionary<Type, IConverter> dict))
							{
								dict = new Dictionary<Type, IConverter>();
								_converters.Add(conv.SourceType, dict);
							}

							// Dictionary.Add throws if two marked converters have the same source
							// and destination types.
							dict.Add(conv.DestType, conv);
						}
					}
				}
			}
		}

		public bool CanConvert<TDest, TSource>() => CanConvert(typeof(TDest), typeof(TSource));

		public bool CanConvert(Type tDest, Type tSource)
		{
			return _converters.TryGetValue(tSource, out Dictionary<Type, IConverter> dict) && dict.ContainsKey(tDest);
		}

		protected TDest Convert<TDest, TSource>(TSource src)
		{
			// A scan only runs when AddRefAssembly reports the assembly as new, so later misses
			// cost a dictionary check rather than reflection.
			if (!_converters.ContainsKey(typeof(TSource)) && AddRefAssembly(typeof(TSource).Assembly))
				Create(typeof(TSource).Assembly);

			if (!_converters[typeof(TSource)].ContainsKey(typeof(TDest)) && AddRefAssembly(typeof(TDest).Assembly))
				Create(typeof(TDest).Assembly);

			return (TDest)_converters[typeof(TSource)][typeof(TDest)].Convert(src);
		}
	}
}
