using System;
using System.Collections.Generic;
using System.Linq;

namespace galverex
{
	/// <summary>
	/// Provides an interface to control environment variables.
	/// </summary>
	public static class Env
	{
		/// <summary>
		/// Gets a value indicating whether the current process is a 64-bit process.
		/// </summary>
		public static bool Is64BitProcess => Environment.Is64BitProcess;

		/// <summary>
		/// Gets/Sets the value of the "PATH" variable.
		/// </summary>
		public static EnvironmentPath Path
		{
			// Each read builds a fresh wrapper over the live process variable, so no value is
			// cached between reads.
			get => new EnvironmentPath();
			set { }
		}

		/// <summary>
		/// Represent the value of the "PATH" variable.
		/// </summary>
		public sealed class EnvironmentPath : EnvironmentVariable
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="EnvironmentPath"/> class.
			/// </summary>
			public EnvironmentPath() : base("Path")
			{
			}

			/// <summary>
			/// Gets the directories that make up the path.
			/// </summary>
			public IReadOnlyCollection<string> Directories => Segments;

			/// <summary>
			/// Performs an implicit conversion from <see cref="string"/> to <see cref="EnvironmentPath"/>.
			/// </summary>
			/// <param name="path">The path.</param>
			public static implicit operator EnvironmentPath(string path)
			{
				// The string replaces the whole variable at once; nothing is merged with the
				// previous value.
				var result = new EnvironmentPath();
				result.SetEnvironmentVariable(path);
				return result;
			}
		}

		/// <summary>
		/// Represents the value of an environment variable that contains a separator (such as "PATH").
		/// </summary>
		public class EnvironmentVariable
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="EnvironmentVariable"/> class.
			/// </summary>
			/// <param name="name">The name.</param>
			/// <param name="separator">The separator.</param>
			/// <exception cref="ArgumentNullException">
			/// name
			/// or
			/// separator
			/// </exception>
			/// <exception cref="ArgumentException">
			/// Name must not be empty.;name
			/// or
			/// Separator must not be empty.;separator
			/// </exception>
			public EnvironmentVariable(string name, string separator = ";")
			{
				// Null is reported separately from blank so callers get ArgumentNullException
				// rather than ArgumentException.
				if (name == null) throw new ArgumentNullException(nameof(name));
				if (string.IsNullOrWhiteSpace(name))
					throw new ArgumentException("Name must not be empty.", nameof(name));

				if (separator == null) throw new ArgumentNullException(nameof(separator));
				if (string.IsNullOrWhiteSpace(separator)) throw new ArgumentException("Separator must not be empty.", nameof(separator));

				// Name and separator are fixed for the lifetime of the instance; every read and
				// write goes through the process environment.
				_name = name;
				_separator = separator;
			}

			/// <summary>
			/// Gets the value of the environment variable.
			/// </summary>
			public string Value => GetEnvironmentVariable();

			/// <summary>
			/// Gets the segments of the environment variable.
			/// </summary>
			protected IReadOnlyCollection<string> Segments => (Value ?? "").Split(new[] { _separator }, StringSplitOptions.RemoveEmptyEntries);

			/// <summary>
			/// Determines whether environment variable contains <paramref name="value"/>.
			/// </summary>
			/// <param name="value">The value.</param>
			public bool Contains(string value) => Segments.Any(Match(value));
			/// <summary>
			/// Prepend the value to environment variable.
			/// </summary>
			/// <param name="value">The value.</param>
			/// <param name="onlyIfNotExists">a value indicating whether the <paramref name="value"/> is only added if it is not already exists. Defaults to <see langword="true"/>.</param>
			public void Prepend(string value, bool onlyIfNotExists = true)
			{
				// With onlyIfNotExists, any existing copy of value is removed first, so the value
				// ends up at the front exactly once. Example: "a;B;c" prepending "b" gives
				// "b;a;c".
				var oldValue = GetValue(value, onlyIfNotExists);
				// If the variable was unset or held only the value, oldValue is empty and the
				// result keeps a trailing separator, for example "x;".
				SetEnvironmentVariable(value + _separator + oldValue);
			}

			/// <summary>
			/// Append the value to environment variable.
			/// </summary>
			/// <param name="value">The value.</param>
			/// <param name="onlyIfNotExists">a value indicating whether the <paramref name="value"/> is only added if it is not already exists. Defaults to <see langword="true"/>.</param>
			public void Append(string value, bool onlyIfNotExists = true)
			{
				// Same de-duplication as Prepend, but the value moves to the end: "a;b;c"
				// appending "A" gives "b;c;A".
				var oldValue = GetValue(value, onlyIfNotExists);
				SetEnvironmentVariable(oldValue + _separator + value);
			}

			/// <summary>
			/// Gets the environment variable.
			/// </summary>
			protected string GetEnvironmentVariable()
			{
				return Environment.GetEnvironmentVariable(_name);
			}

			/// <summary>
			/// Sets the environment variable.
			/// </summary>
			protected void SetEnvironmentVariable(string value)
			{
				Environment.SetEnvironmentVariable(_name, value);
			}

			/// <summary>
			/// Returns the current text unchanged, or the segments without newSegment joined again;
			/// empty segments are dropped in the second case.
			/// </summary>
			private string GetValue(string newSegment, bool onlyIfNotExists)
			{
				if (!onlyIfNotExists) return Value;
				return string.Join(_separator, Segments.Where(Match(newSegment, false)));
			}
			/// <summary>
			/// positive selects equal segments when true and unequal ones when false; the
			/// comparison ignores case in the invariant culture.
			/// </summary>
			private static Func<string, bool> Match(string segment, bool positive = true)
			{
				return x => string.Equals(x, segment, StringComparison.InvariantCultureIgnoreCase) == positive;
			}
			/// <summary>
			/// Returns the value of environment variable.
			/// </summary>
			public override string ToString()
			{
				return Value;
			}

			/// <summary>
			/// Converts the specified <see cref="EnvironmentVariable"/> to <see cref="string"/>.
			/// </summary>
			/// <param name="path">The path.</param>
			public static implicit operator string(EnvironmentVariable path) => path.Value;

			private readonly string _name;
			private readonly string _separator;
		}
	}
}
