using System;
using System.ComponentModel;
using galverex.TypeConverters;

namespace galverex
{
	/// <summary>
	/// This structure represents a string that contains default value.
	/// </summary>
	[TypeConverter(typeof(StringWithDefaultConverter))]
	public struct StringWithDefault
	{
		private readonly Func<string> _defaultGetter;

		/// <summary>
		/// Initializes a new instance of the <see cref="StringWithDefault"/> structure.
		/// </summary>
		/// <param name="value">The value of the string.</param>
		/// <param name="defaultGetter">The default string getter.</param>
		public StringWithDefault(string value, Func<string> defaultGetter = null)
		{
			Value = value;
			// A null getter becomes one that returns null, so ToString then falls back to the
			// empty string.
			_defaultGetter = defaultGetter ?? (() => null);
		}

		/// <summary>
		/// Value of the string.
		/// </summary>
		public string Value { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			// The default(StringWithDefault) struct has a null getter, which the ?. operator
			// handles.
			return (string.IsNullOrEmpty(Value)) ? (_defaultGetter?.Invoke() ?? string.Empty) : Value;
		}

		/// <summary>
		/// Converts the specified <paramref name="v"/> to <see cref="string"/>.
		/// </summary>
		/// <param name="v">The value.</param>
		/// <returns>Returns string that it represented by <paramref name="v"/>.</returns>
		public static implicit operator string(StringWithDefault v) => v.ToString();
		/// <summary>
		/// Converts the specified <paramref name="s"/> to <see cref="StringWithDefault"/>.
		/// </summary>
		/// <param name="s">The string to convert.</param>
		/// <returns>Returns <see cref="StringWithDefault"/> initialized with the string.</returns>
		public static implicit operator StringWithDefault(string s) => new StringWithDefault(s);
	}
}
