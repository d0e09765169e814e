/*
 * Raises PropertyChanged for every public instance property of an object. It reads the event's
 * backing delegate through reflection and invokes each subscribed handler directly.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace galverex.DataBinding
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class INotifyPropertyChangedExtensions
	{
		public static void RaiseAllPropertiesChanged(this INotifyPropertyChanged source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			// Reading the field gives the current delegate. It is null when nobody has subscribed,
			// and then nothing is raised.
			var propertyChangedDelegate = (MulticastDelegate)GetEventDefinition(source, nameof(INotifyPropertyChanged.PropertyChanged)).GetValue(source);
			if (propertyChangedDelegate != null)
			{
				var handlers = propertyChangedDelegate.GetInvocationList();

				// Properties form the outer loop, so all handlers receive one property name before
				// the next property is raised.
				foreach (var p in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					var args = new object[] { source, new PropertyChangedEventArgs(p.Name) };
					foreach (var h in handlers)
					{
						h.DynamicInvoke(args);
					}
				}
			}
		}
		
		/// <summary>
		/// Walks up through the base types because GetField does not return private fields declared
		/// on a base class. Throws when no type has a field with the event's name.
		/// </summary>
		private static FieldInfo GetEventDefinition(object source, string eventName)
		{
			var type = source.GetType();
			do
			{
				var fieldInfo = type.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (fieldInfo != null) return fieldInfo;

				type = type.BaseType;
			} while (type != null);
			throw new ArgumentException(string.Format("Event '{0}' not found on type {1}", eventName, source.GetType()));
		}
	}
}
