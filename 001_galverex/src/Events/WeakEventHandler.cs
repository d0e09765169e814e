using System;
using System.Collections.Concurrent;
using System.Linq;

namespace galverex.Events
{
	/// <summary>
	/// Provides an mechanism to prevent an object that handles an event
	/// from being known by the object that publishes that event by using
	/// weak references.
	/// </summary>
	/// <typeparam name="TEventArgs">The type of event argument that is being passed along the event.</typeparam>
	/// <remarks>
	/// This implementation uses weak references.  Which means that the object that is subscribing to
	/// another object will not be protected from being garbage collected and will not cause memory
	/// leaks automatically.
	/// </remarks>
	public static class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
		/// <summary>
		/// forwarderAction should reach the listener only through its first parameter; capturing
		/// the listener would keep it alive through the sender's handler list.
		/// </summary>
		public static WeakEventHandler Register<TEventSource, TEventListener>(
			TEventSource senderObject, Action<TEventSource, EventHandler<TEventArgs>> registerEvent,
			Action<TEventSource, EventHandler<TEventArgs>> deregisterEvent, TEventListener listeningObject,
			Action<TEventListener, object, TEventArgs> forwarderAction)
			where TEventSource : class where TEventListener : class
		{
			if (senderObject == null)
			{
				throw new ArgumentNullException(nameof(senderObject));
			}

			if (listeningObject == null)
			{
				throw new ArgumentNullException(nameof(listeningObject));
			}

			WeakEventHandler.VerifyDelegate(registerEvent, nameof(registerEvent));
			WeakEventHandler.VerifyDelegate(deregisterEvent, nameof(deregisterEvent));
			WeakEventHandler.VerifyDelegate(forwarderAction, nameof(forwarderAction));

			var result = new WeakEventHandler(listeningObject);

			var eventDelegate = MakeDeregisterCodeAndWeakEventHandler(result, senderObject, deregisterEvent, forwarderAction);

			// Registration happens after the deregister code is set, so Deregister works even if
			// the event fires immediately.
			registerEvent(senderObject, eventDelegate);

			return result;
		}

		private static EventHandler<TEventArgs> MakeDeregisterCodeAndWeakEventHandler<TEventSource, TEventListener>(
			WeakEventHandler weh, 
			TEventSource senderObject, 
			Action<TEventSource, EventHandler<TEventArgs>> deregisterEvent,
			Action<TEventListener, object, TEventArgs> forwarderAction)
			where TEventSource : class where TEventListener : class
		{
			// Once the listener is collected, the next raise unsubscribes this handler; until then
			// the handler and its closure stay in the sender's list.
			EventHandler<TEventArgs> eventHandler = (sender, args) =>
			{
				var target = (TEventListener)weh._listeningReference.Target;
				if (target != null)
				{
					forwarderAction(target, sender, args);
				}
				else
				{
					weh.Deregister();
				}
			};

			// Captures the exact delegate instance that was registered, because removal needs that
			// same instance.
			weh._deregisterCode = () =>
			{
				deregisterEvent(senderObject, eventHandler);
			};

			return eventHandler;
		}
	}
}
