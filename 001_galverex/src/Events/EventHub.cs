using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using galverex.Extensions;
using galverex.Log;

namespace galverex.Events
{
    /// <summary>
    /// A an event hub that manages the subscription and publishment of events.
    /// The event hub can be accessed using the <see cref="Instance"/> property.
    /// </summary>
    public sealed class EventHub
        : MarshalByRefObject, IEventHub
    {
        private static readonly ILogger _logger = new Logger(nameof(EventHub));
        private readonly Dictionary<Type, HashSet<EventBroker>> _registry = new Dictionary<Type, HashSet<EventBroker>>();

        /// <summary>
        /// Gets the shared event hub.
        /// </summary>
        public static IEventHub Instance { get; } = new EventHub();

        /// <summary>
        /// Subscribes the specified handler to the event hub.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="callbackThread">The callback thread.</param>
        /// <param name="priority">The priority of thesubscription.</param>
        /// <returns>the subscription succeeded</returns>
        /// <remarks>
        /// If you use the <see cref="CallbackThread.Current"/> option, it will most likely result in no action performed,
        /// because this method is called on a background thread, unless you call it via the GUI thread.
        /// </remarks>
        public bool Subscribe<T>(
            Func<T, Task> asyncHandler,
            CallbackThread callbackThread = CallbackThread.Backgrond,
            EventHandlerPriority priority = EventHandlerPriority.Normal)
            where T : IEvent
            => Subscribe(asyncHandler, callbackThread == CallbackThread.Current ? GetOrCreateSynchronizationContext() : null, priority);

        /// <summary>
        /// Subscribes the specified handler to the event hub.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="synchronizationContext">The synchronization context where the event handler is invoked.</param>
        /// <param name="priority">The priority of thesubscription.</param>
        /// <returns>the subscription succeeded</returns>
        /// <remarks>
        /// If you use the <see cref="CallbackThread.Current"/> option, it will most likely result in no action performed,
        /// because this method is called on a background thread, unless you call it via the GUI thread.
        /// </remarks>
        public bool Subscribe<T>(
            Func<T, Task> asyncHandle,
            SynchronizationContext synchronizationContext,
            EventHandlerPriority priority = EventHandlerPriority.Normal)
            where T : IEvent
        {
            // Subscribing the same handler twice for the same T yields false rather than a second
            // registration.
            asyncHandle.ThrowIfNull(nameof(asyncHandle));
            return Subscribe(typeof(T), asyncHandle, priority, synchronizationContext);
        }

        /// <summary>
        /// Subscribes the specified handler to the event hub.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="callbackThread">The callback thread.</param>
        /// <param name="priority">The priority of the subscription.</param>
        /// <returns>the subscription succeeded</returns>
        /// <remarks>
        /// If you use the <see cref="CallbackThread.Current"/> option, it will most likely result in no action performed,
        /// because this method is called on a background thread, unless you call it via the GUI thread.
        /// </remarks>
        public bool Subscribe<T>(
            Action<T> handler,
            CallbackThread callbackThread = CallbackThread.Backgrond,
            EventHandlerPriority priority = EventHandlerPriority.Normal)
            where T : IEvent
            => Subscribe(handler, callbackThread == CallbackThread.Current ? GetOrCreateSynchronizationContext() : null, priority);

        /// <summary>
        /// Subscribes the specified handler to the event hub.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="synchronizationContext">The synchronization context where the event handler is invoked.</param>
        /// <param name="priority">The priority of the subscription.</param>
        /// <returns>the subscription succeeded.</returns>
        /// <remarks>
        /// If you use the <see cref="CallbackThread.Current"/> option, it will most likely result in no action performed,
        /// because this method is called on a background thread, unless you call it via the GUI thread.
        /// </remarks>
        public bool Subscribe<T>(
            Action<T> handler,
            SynchronizationContext synchronizationContext,
            EventHandlerPriority priority = EventHandlerPriority.Normal)
            where T : IEvent
        {
            handler.ThrowIfNull(nameof(handler));
            return Subscribe(typeof(T), handler, priority, synchronizationContext);
        }

        /// <summary>
        /// Removes the subscption for the specified handler from the event hub.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <returns>whether the subscription has been removed</returns>
        public bool Unsubscribe<T>(Func<T, Task> asyncHandler) where T : IEvent
        {
            asyncHandler.ThrowIfNull(nameof(asyncHandler));
            return Unsubscribe(typeof(T), asyncHandler);
        }

        /// <summary>
        /// Removes the subscption for the specified handler from the event hub.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <returns>whether the subscription has been removed.</returns>
        public bool Unsubscribe<T>(Action<T> handler)
            where T : IEvent
        {
            handler.ThrowIfNull(nameof(handler));
            return Unsubscribe(typeof(T), handler);
        }

        /// <summary>
        /// Publishes the specified event.
        /// </summary>
        /// <param name="event">The event that will be published.</param>
        /// <returns>an awaitable object representing the execution</returns>
        public async Task PublishAsync<T>(T @event) where T : IEvent
        {
            @event.ThrowIfNull(nameof(@event));
            await Task.Run(async () =>
            {
                // Subscriptions registered for any base type or interface of the runtime event
                // type also receive it, not only those for T.
                var groups = GetSuitableSubscriptions(@event.GetType())
                    .GroupBy(x => x.Priority)
                    .OrderBy(x => ((int)x.Key))
                    .ToArray();

                foreach (var group in groups)
                {
                    await Task.WhenAll(group.Select(async broker => await broker.InvokeAsync(@event).ConfigureAwait(false)).ToArray())
                        .ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }

        private bool Subscribe(Type t, Delegate handler, EventHandlerPriority priority, SynchronizationContext synchronizationContext)
        {
            var subscriptions = GetSubscriptions(t);
            var eventHandler = new EventBroker(subscriptions, handler, priority, synchronizationContext);

            // Each per-type set is locked on itself, separate from the registry lock. Add returns
            // false when an equal broker (same target and method) is already registered, and the
            // existing one keeps its priority and context.
            lock (subscriptions)
                return subscriptions.Add(eventHandler);
        }

        private bool Unsubscribe(Type t, Delegate handler)
        {
            var subscriptions = GetSubscriptions(t);
            // A lookup key only: equality and hash depend on target and method alone, so priority,
            // context and collection are irrelevant here and the key is never stored.
            var eventHandler = new EventBroker(default, handler, EventHandlerPriority.Normal, default);

            lock (subscriptions)
                return subscriptions.Remove(eventHandler);
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        private static SynchronizationContext GetOrCreateSynchronizationContext()
        {
            // When the calling thread has no context, a plain SynchronizationContext is installed
            // on it; that context's Send runs the handler inline on the publishing thread, not on
            // the subscribing thread.
            if (SynchronizationContext.Current is null)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }

            return SynchronizationContext.Current;
        }

        private HashSet<EventBroker> GetSubscriptions(Type subscriptionEventType)
        {
            lock (_registry)
            {
                if (!_registry.TryGetValue(subscriptionEventType, out var subscriptions))
                {
                    // An empty set is created even for Unsubscribe, so every type that was ever
                    // looked up stays in the registry.
                    _registry.Add(subscriptionEventType, subscriptions = new HashSet<EventBroker>());
                }

                return subscriptions;
            }
        }

        private EventBroker[] GetSuitableSubscriptions(Type eventType)
        {
            lock (_registry)
            {
                // The brokers are copied to an array under the registry lock, and each per-type
                // set under its own lock, the one Subscribe and Unsubscribe take.
                return _registry
                    .Where(x => x.Key.IsAssignableFrom(eventType))
                    .SelectMany(x => { lock (x.Value) return x.Value.ToArray(); })
                    .ToArray();
            }
        }

        private sealed class EventBroker
        {
            private readonly ICollection<EventBroker> _eventHandlerCollection;
            private readonly WeakReference<object> _target;
            private readonly object _closure;
            private readonly MethodInfo _method;
            private readonly int _hashCode;
            private SynchronizationContext _synchronizationContext;

            public EventBroker(ICollection<EventBroker> eventHandlerCollection, Delegate @delegate, EventHandlerPriority priority, SynchronizationContext synchronizationContext)
            {
                _eventHandlerCollection = eventHandlerCollection;
                // Holding the target weakly lets subscribed owners be garbage-collected; the
                // broker keeps only the method, so the delegate itself is not retained.
                _target = @delegate.Target is null ? default : new WeakReference<object>(@delegate.Target);
                // A closure made by the compiler for a lambda's captured locals is held by nothing
                // but the delegate, so it is kept strongly until the handler is unsubscribed.
                _closure = @delegate.Target?.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false) == true ? @delegate.Target : null;
                _method = @delegate.Method;
                // The hash uses the identity hash of the target, not its own GetHashCode, so it
                // matches the reference comparison in Equals and stays stable after the target is
                // collected. A null target hashes to 0.
                _hashCode = unchecked(RuntimeHelpers.GetHashCode(@delegate.Target) ^ _method.GetHashCode() * 367);
                Priority = priority;
                _synchronizationContext = synchronizationContext;
            }

            public EventHandlerPriority Priority { get; }

            public override int GetHashCode() => _hashCode;

            public override bool Equals(object obj) => Equals(obj as EventBroker);

            private bool Equals(EventBroker other)
            {
                if (other is null) { return false; }
                if (ReferenceEquals(this, other)) { return true; }
                if (!Equals(_method, other._method)) { return false; }
                // A broker built from a static method has no target; two such brokers match only
                // when both are static, and a static never equals an instance handler.
                if (_target is null || other._target is null) { return _target is null && other._target is null; }
                // Once either target has been collected the brokers compare unequal, so a dead
                // registration cannot be removed through Unsubscribe; it is dropped the next time
                // it is invoked instead.
                return _target.TryGetTarget(out var a) && other._target.TryGetTarget(out var b) && a == b;
            }

            public async Task InvokeAsync<T>(T arg)
            {
                await Task.Run(async () =>
                {
                    var instance = default(object);

                    if (_target is null || _target.TryGetTarget(out instance))
                    {
                        var task = default(Task);
                        var context = _synchronizationContext;

                        // Running on the captured context when already on it avoids a Send to the
                        // same context.
                        if (context is null || context == SynchronizationContext.Current)
                        {
                            task = Invoke();
                        }
                        else
                        {
                            try
                            {
                                // Send blocks until the handler has started and returned its task;
                                // only the synchronous part runs on the context, the returned task
                                // is awaited afterwards on the pool.
                                context.Send(_ => task = Invoke(), default);
                            }
                            catch (InvalidAsynchronousStateException ex)
                            {
                                // Clearing the context makes every later invocation of this
                                // handler run directly instead of retrying the failing context.
                                _synchronizationContext = default;
                                _logger.Error(ex, "InvalidAsynchronousStateException was thrown, removing synchronization context and trying invoke event handler directly.", LogItemCategory.PROGRAMMER);

                                try
                                {
                                    task = Invoke();
                                }
                                catch (Exception innerEx)
                                {
                                    // A failure of the direct retry is turned into a faulted task
                                    // so it reaches the logging below rather than escaping
                                    // InvokeAsync.
                                    task = Task.FromException(new AggregateException(ex, new Exception("Subsequent direct invokation of event handler failed.", innerEx)));
                                }
                            }
                        }

                        // Synchronous Action handlers return no Task, so task stays null and
                        // nothing is awaited.
                        if (task != default)
                        {
                            try
                            {
                                await task.ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // Handler failures are logged and swallowed, so one failing
                                // handler never faults PublishAsync or stops the rest of its
                                // group.
                                _logger.Error(ex, LogItemCategory.PROGRAMMER);
                            }
                        }

                        // A handler that throws gives a faulted task, so its failure is logged below
                        // like that of an async handler.
                        Task Invoke() { try { return _method.Invoke(instance, new object[] { arg }) as Task; } catch (TargetInvocationException ex) { return Task.FromException(ex.InnerException); } }
                    }
                    else
                    {
                        // Removal locks the same set that Subscribe and Unsubscribe lock. The
                        // broker may already be gone from the set; Remove then just returns false.
                        lock (_eventHandlerCollection)
                        {
                            _eventHandlerCollection.Remove(this);
                            _logger.Debug($"Remove registration of collected weak event handler '{_method}'.");
                        }
                    }
                }).ConfigureAwait(false);
            }
        }
    }
}
