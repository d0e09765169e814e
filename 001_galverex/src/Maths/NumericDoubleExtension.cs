using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using galverex.Maths.Double;

namespace galverex.Maths;
/// <summary>
/// Defines common double values extension methods and properties.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class NumericDoubleExtension
{
	/// <summary>
	/// Gets the square root of the value.
	/// </summary>
	/// <returns>The square root of the value.</returns>
	public static double Sqrt(this double val)
	{
		return Math.Sqrt(val);
	}

	/// <summary>
	/// Gets the power.
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <param Name="power">The power.</param>
	/// <returns>The power.</returns>
	public static double Pow(this double val, double power)
	{
		return Math.Pow(val, power);
	}

	/// <summary>
	/// Determines whether the value is a number.
	/// </summary>
	/// <param Name="val">The double value.</param>
	/// <returns></returns>
	public static bool IsNumber(this double val)
	{
		// False for NaN and for both infinities.
		return (!val.IsInfinity() && !val.IsNaN());
	}

	/// <summary>
	/// Determines whether the specified value is not a number.
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>
	/// 	<c>true</c> if the specified value is not a number; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsNaN(this double val)
	{
		return double.IsNaN(val);
	}

	/// <summary>
	/// Determines whether the specified value is infinity.
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>
	/// 	<c>true</c> if the specified value is infinity; otherwise, <c>false</c>.
	/// </returns>
	public static bool IsInfinity(this double val)
	{
		return double.IsInfinity(val);
	}

	/// <summary>
	/// Floors a value
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>The integer value of the floored value.</returns>
	public static int FloorToInt(this double val)
	{
		return (int)Math.Floor(val);
	}

	/// <summary>
	/// Caps a value
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>The integer value of the capped value.</returns>
	public static int CeilToInt(this double val)
	{
		return (int)Math.Ceiling(val);
	}

	/// <summary>
	/// Rounds a value
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>The integer value of the rounded val.</returns>
	public static int RoundToInt(this double val)
	{
		// Math.Round rounds halves to even by default: 2.5 gives 2, 3.5 gives 4.
		return (int)Math.Round(val);
	}

	/// <summary>
	/// Floors the specified value to the closest integer.
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>The double value of the floored value</returns>
	public static double Floor(this double val)
	{
		return Math.Floor(val);
	}

	/// <summary>
	/// Caps the specified value to the closest integer.
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>The double value of the capped value</returns>
	public static double Ceil(this double val)
	{
		return Math.Ceiling(val);
	}

	/// <summary>
	/// Ronds the specified value to the closest integer.
	/// </summary>
	/// <param Name="val">The value.</param>
	/// <returns>The double value of the rounded val.</returns>
	public static double Round(this double val)
	{
		// Uses the same half-to-even rule as RoundToInt.
		return Math.Round(val);
	}

	/// <summary>
	/// Gets the product of the enumeration.
	/// </summary>
	/// <param Name="items">An enumeration of doubles to multiply.</param>
	/// <returns>The product of the sequence</returns>
	public static double Prod(this IEnumerable<double> items)
	{
		// An empty sequence yields 1.
		var accumulator = 1.0;
		foreach (var item in items)
			accumulator *= item;
		return accumulator;
	}

	/// <summary>
	/// Gets the range of the specified enumeration.
	/// </summary>
	/// <param Name="items">The enumeration of values to get the range of.</param>
	/// <returns>
	/// A <see cref="Range"/> structure with the minimum and maximum values.
	/// </returns>
	/// <exception cref="ArgumentException">Occurs when then enumeration is empty</exception>
	public static Range MinMax(this IEnumerable<double> items)
	{
		// items is enumerated several times (Any, First and the loop), so a lazy sequence is
		// evaluated repeatedly.
		if (!items.Any())
		{
			throw new ArgumentException("The enumeration must not be empty");
		}

		var min = items.First();
		var max = min;
		foreach (var i in items)
		{
			// min and max both start at the first element, so the else-if cannot miss a value. NaN
			// never compares greater or smaller, so it appears in the result only when it comes
			// first.
			if (i > max)
				max = i;
			else if (i < min)
				min = i;
		}

		return new Range(min, max);
	}

	/// <summary>
	/// Gets the index of the max value in the enumeration.
	/// </summary>
	/// <param Name="items">The enumeration of values to get the range of.</param>
	/// <returns>
	/// The index of the max value.
	/// </returns>
	/// <exception cref="ArgumentException">Occurs when then enumeration is empty</exception>
	public static int MaxIndex(this IEnumerable<double> items)
	{
		if (!items.Any())
		{
			throw new ArgumentException("The enumeration must not be empty");
		}

		var maxIndex = 0;
		var max = items.First();
		var n = 0;
		foreach (var i in items)
		{
			// The strict comparison keeps the first index on ties: {1,3,3} gives 1.
			if (i > max)
			{
				max = i;
				maxIndex = n;
			}
			n++;
		}

		return maxIndex;
	}

	/// <summary>
	/// Gets the index of the min value in the enumeration.
	/// </summary>
	/// <param Name="items">The enumeration of values to get the range of.</param>
	/// <returns>
	/// The index of the min value.
	/// </returns>
	/// <exception cref="ArgumentException">Occurs when then enumeration is empty</exception>
	public static int MinIndex(this IEnumerable<double> items)
	{
		if (!items.Any())
		{
			throw new ArgumentException("The enumeration must not be empty");
		}

		var minIndex = 0;
		var min = items.First();
		var n = 0;
		foreach (var i in items)
		{
			// The strict comparison keeps the first index on ties.
			if (i < min)
			{
				min = i;
				minIndex = n;
			}
			n++;
		}

		return minIndex;
	}

	/// <summary>
	/// Gets the norm (amplitude) of a sequence of values.
	/// </summary>
	/// <param Name="items">The enumeration of values to get the norm of.</param>
	/// <returns>The norm of the enumeration</returns>
	/// <exception cref="ArgumentException">Occurs when then enumeration is empty</exception>
	public static double Norm(this IEnumerable<double> items)
	{
		// An empty sequence throws rather than returning 0.
		if (!items.Any())
			throw new ArgumentException("The enumeration must not be empty");

		var total = 0.0;
		foreach (var s in items)
			total += s * s;
		// Euclidean norm: {3,4} gives 5.
		return Math.Sqrt(total);
	}
}
