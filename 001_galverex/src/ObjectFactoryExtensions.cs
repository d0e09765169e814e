using System;
using System.ComponentModel;
using System.Linq.Expressions;
using galverex.Extensions;

namespace galverex
{
	/// <summary>
	/// Object factory extensions.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class ObjectFactoryExtensions
	{
		/// <summary>
		/// Creates an instance of <paramref name="objectFactory"/> with specified type.
		/// </summary>
		/// <typeparam name="T">The type of object.</typeparam>
		/// <param name="objectFactory">The object factory.</param>
		/// <param name="args">The arguments to pass to the object constructor.</param>
		/// <returns>Returns an instance of object created by <paramref name="objectFactory"/>.</returns>
		public static T CreateInstance<T>(this IObjectFactory objectFactory, params object[] args)
		{
			// The cast throws InvalidCastException if the factory returns an object that is not a
			// T.
			return (T) objectFactory.CreateInstance(typeof(T), args);
		}
	}
}
