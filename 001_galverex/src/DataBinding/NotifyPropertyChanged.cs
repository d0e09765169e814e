using galverex.CollectionExtensions;
using galverex.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace galverex.DataBinding
{
    /// <summary>
    /// Specialized version of <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Specifies when and how PropertyChanged events are supposed to raised.
        /// </summary>
        public enum NotifyEventRaiseMode
        {
            /// <summary>
            /// PropertyChanged events are not raised.
            /// </summary>
            None,

            /// <summary>
            /// PropertyChanged events are raised for all property changes.
            /// </summary>
            All,

            /// <summary>
            /// PropertyChanged events are merged.
            /// </summary>
            Merged,

            /// <summary>
            /// PropertyChanged event is only raised for the last property change.
            /// </summary>
            Last,

            /// <summary>
            /// PropertyChanged event is only raised for the first property change.
            /// </summary>
            First,

            /// <summary>
            /// PropertyChanged events are raised for all property changes.
            /// However, for each property the corresponding event is raised only once.
            /// </summary>
            OneForEachProperty,
        }

        private readonly SynchronizationContext _synchronizationContext;
        private readonly Dictionary<string, PropertyChangedEventHandler> _propertyCallbacks = new Dictionary<string, PropertyChangedEventHandler>();
        private readonly Dictionary<string, object> _propertyValues = new Dictionary<string, object>();
        private readonly List<(string PropertyName, object OldValue, object NewValue)> _updatedProperties = new List<(string PropertyName, object OldValue, object NewValue)>();
        private bool _isUpdating;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        protected NotifyPropertyChanged(SynchronizationContext synchronizationContext = null)
        {
            _synchronizationContext = synchronizationContext;
            // Per-property callbacks are driven through PropertyChanged itself. They therefore
            // follow batching and the synchronization context, and this handler runs before any
            // handler added later.
            PropertyChanged += NotifyPropertyChanged_PropertyChanged;
        }

        private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (_propertyCallbacks)
            {
                if (_propertyCallbacks.TryGetValue(e.PropertyName, out var callback))
                {
                    // This runs while the lock is held, so Subscribe or Unsubscribe from another
                    // thread waits until the callback returns.
                    callback(this, e);
                }
            }
        }

        /// <summary>
        /// Subscribes a callback function to run when a property has changed.
        /// </summary>
        /// <param name="propertyName">The property name of the property to wiatch for.</param>
        /// <param name="callback"></param>
        public void Subscribe(string propertyName, PropertyChangedEventHandler callback)
        {
            AssertPropertyNameNotNull(propertyName);

            lock (_propertyCallbacks)
            {
                if (!_propertyCallbacks.TryGetValue(propertyName, out var callbacks))
                {
                    // This seeds the entry with an empty handler, so the stored delegate never
                    // becomes null after every real callback is removed, and the call in the
                    // handler above needs no null check.
                    callbacks = (sender, e) => { };
                }

                // Combining builds a new delegate. The same callback added twice runs twice, and a
                // single Unsubscribe removes one occurrence.
                _propertyCallbacks[propertyName] = callbacks + callback;
            }
        }

        /// <summary>
        /// Unsubscribes a callback function from running when a property has changed.
        /// </summary>
        /// <param name="propertyName">The property name of the property to wiatch for.</param>
        /// <param name="callback"></param>
        public void Unsubscribe(string propertyName, PropertyChangedEventHandler callback)
        {
            AssertPropertyNameNotNull(propertyName);

            lock (_propertyCallbacks)
            {
                // The property must have been subscribed before, because reading the indexer
                // throws for a missing key.
                _propertyCallbacks[propertyName] -= callback;
            }
        }

        /// <inheritdoc cref="Subscribe(string, PropertyChangedEventHandler)"/>
        public void RegisterForPropertyChanged(string propertyName, PropertyChangedEventHandler callback)
        {
            AssertPropertyNameNotNull(propertyName);

            // The wrapping lambda is not kept, so this registration cannot be undone. Use
            // Subscribe where Unsubscribe is needed.
            PropertyChanged += (s, a) =>
            {
                if (string.Equals(a.PropertyName, propertyName))
                {
                    callback(s, a);
                }
            };
        }

        /// <summary>
        /// Marks the beginning of muliple updates to properties.
        /// No PropertyChanged events are raised within the update process.
        /// </summary>
        public void BeginUpdate()
        {
            // Batches do not nest. A second BeginUpdate drops what the first collected, and the
            // first EndUpdate ends the batch.
            _updatedProperties.Clear();
            _isUpdating = true;
        }

        /// <summary>
        /// Marks the end of muliple updates to properties.
        /// PropertyChanged events are raised after the update process has finished.
        /// </summary>
        public void EndUpdate(NotifyEventRaiseMode evtMode = NotifyEventRaiseMode.All)
        {
            // The flag is cleared before dispatch, so changes made by listeners while the batch is
            // being raised go out immediately instead of being queued.
            _isUpdating = false;

            IEnumerable<PropertyChangedEventArgs> argsToRaise = null;

            lock (_updatedProperties)
            {
                // An empty batch raises nothing in any mode, and an unknown mode only throws when
                // something was recorded.
                if (_updatedProperties.Count > 0)
                {
                    switch (evtMode)
                    {
                        case NotifyEventRaiseMode.None:
                            break;
                        case NotifyEventRaiseMode.All:
                            // There is one event per recorded change, in order, with duplicates
                            // kept. Setting A twice and B once gives A, A, B. Changes recorded
                            // with no values still get value-carrying args here.
                            argsToRaise = _updatedProperties.Select(x => new PropValueChangedEventArgs(x.PropertyName, x.OldValue, x.NewValue)).ToList();
                            break;
                        case NotifyEventRaiseMode.Merged:
                            // There is a single event whose name list keeps duplicates and order,
                            // so A, A, B is passed as A, A, B.
                            argsToRaise = new[] { new MultiplePropertyChangedEventArgs(_updatedProperties.Select(v => v.PropertyName).ToList()) };
                            break;
                        case NotifyEventRaiseMode.Last:
                            // Only the last change is raised, with the old value of that change,
                            // not the value from before the batch. The sequence A, B gives only B.
                            var last = _updatedProperties.Last();
                            argsToRaise = new[] { new PropValueChangedEventArgs(last.PropertyName, last.OldValue, last.NewValue) };
                            break;
                        case NotifyEventRaiseMode.First:
                            var first = _updatedProperties.First();
                            argsToRaise = new[] { new PropValueChangedEventArgs(first.PropertyName, first.OldValue, first.NewValue) };
                            break;
                        case NotifyEventRaiseMode.OneForEachProperty:
                            // These are plain args without values, one per name, in order of first
                            // occurrence. The sequence A, B, A gives A, B.
                            argsToRaise = _updatedProperties.GroupBy(x => x.PropertyName).Select(g => g.Key).Select(x => new PropertyChangedEventArgs(x)).ToList();
                            break;
                        default:
                            throw new NotSupportedException($"Unsupported event mode '{evtMode}'");
                    }
                }

                // Unless an unsupported mode threw above, the list is emptied so the next batch
                // starts clean. The events are raised after the lock is released.
                _updatedProperties.Clear();
            }

            if (argsToRaise?.Any() == true)
            {
                var propertyChanged = GetPropertyChangedEvent();
                argsToRaise?.ForEach(x => propertyChanged?.Invoke(this, x));
            }
        }

        private Action<object, PropertyChangedEventArgs> GetPropertyChangedEvent()
        {
            // The delegate is copied once, so a listener removed between the check and the call
            // cannot make it null. Listeners added later are not included.
            var propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                // Send is synchronous. The raising thread waits until the handlers have run on the
                // context, once per event.
                return _synchronizationContext != null ?
                    ((sender, args) => _synchronizationContext.Send(_ => propertyChanged(sender, args), null)) :
                    new Action<object, PropertyChangedEventArgs>(propertyChanged);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the value for a named property.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="value">The value to set this property to.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>Returns if the property was set or if the value was the same.</returns>
        protected bool SetPropertyValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            // Reading an unset property stores default(T) and compares against it. So setting an
            // unset int property to 0 returns false and raises nothing.
            var oldValue = GetPropertyValue<T>(propertyName);

            // The value stored here is what persists. The local oldValue updated by ChangeProperty
            // below is discarded.
            _propertyValues[propertyName] = value;

            return ChangeProperty(ref oldValue, value, propertyName);
        }

        /// <summary>
        /// Gets the value of a named property.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>Returns the current value of the property if it is set.
        /// Otherwise the default value for the property type is returned.</returns>
        protected T GetPropertyValue<T>([CallerMemberName] string propertyName = null)
        {
            return GetPropertyValue(() => default(T), propertyName);
        }

        /// <summary>
        /// Gets the value of a named property.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="defaultValue">The value that is returned if the property is not set.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>Returns the current value of the property if it is set.
        /// Otherwise the <paramref name="defaultValue"/> is returned.</returns>
        protected T GetPropertyValue<T>(T defaultValue, [CallerMemberName] string propertyName = null)
        {
            return GetPropertyValue(() => defaultValue, propertyName);
        }

        /// <summary>
        /// Gets the value of a named property.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="defaultValueProvider">The provider to calculate the default value.
        /// This return value is used if the property is not set.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>Returns the current value of the property if it is set.
        /// Otherwise the value calculated by the <paramref name="defaultValueProvider"/> is returned.</returns>
        protected T GetPropertyValue<T>(Func<T> defaultValueProvider, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            if (_propertyValues.TryGetValue(propertyName, out var value))
            {
                // A stored value of another type is converted. For example, a stored int 5 read as
                // double gives 5.0. Types that Convert cannot handle throw.
                return value is T || value == null ? (T)value : (T)Convert.ChangeType(value, typeof(T));
            }
            else
            {
                // A default is cached on first read, so the provider runs at most once per
                // property, and HasPropertyValue then reports true although nothing was set.
                var defaultValue = defaultValueProvider();

                _propertyValues[propertyName] = defaultValue;

                return defaultValue;
            }
        }

        /// <summary>
        /// Returns if a property was previously set.
        /// </summary>
        /// <param name="propertyName">The name of the property to check.</param>
        /// <returns></returns>
        protected bool HasPropertyValue(string propertyName)
        {
            return _propertyValues.ContainsKey(AssertPropertyNameNotNull(propertyName));
        }

        /// <summary>
        /// Changes a reference withour a certain value by another value
        /// and raisees an appropriate PropertyChanged event.
        /// 
        /// The value of the referenced variable will be kept synchronized with the value of the given property.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="oldValue">Referenced variable containing the value of the given property.</param>
        /// <param name="newValue">The value to set the reference (and therefore the maintained property) to.</param>
        /// <param name="propertyName">[Optional] The callers property name. (Automatically inserted by compiler.)</param>
        /// <returns>Returns if the values were swapped, i.e. when <paramref name="oldValue"/> and <paramref name="newValue"/> are NOT equal.</returns>
        protected bool ChangeProperty<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            // object.Equals is null-safe and uses the type's Equals override. Reference types
            // without an override compare by identity.
            if (Equals(oldValue, newValue))
            {
                return false;
            }

            // A copy is needed because oldValue aliases the caller's field and is overwritten
            // before the changed hook runs.
            var oldValueTmp = oldValue;

            // The changing hook sees the field still holding the old value, and the changed hook
            // sees the new one.
            OnPropertyChangingCore(oldValueTmp, newValue, propertyName);

            oldValue = newValue;

            OnPropertyChangedCore(oldValueTmp, newValue, propertyName);

            return true;
        }

        /// <summary>
        /// Changes a reference withour a certain value by another value
        /// and raisees an appropriate PropertyChanged event.
        /// 
        /// The value of the referenced variable will be kept synchronized with the value of the given property.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="oldValue">Referenced variable containing the value of the given property.</param>
        /// <param name="newValue">The value to set the reference (and therefore the maintained property) to.</param>
        /// <param name="validator">A validation function to check if the value in <paramref name="newValue"/> is valid.</param>
        /// <param name="propertyName">[Optional] The callers property name. (Automatically inserted by compiler.)</param>
        /// <returns>Returns if the values were swapped, i.e. when <paramref name="oldValue"/> and <paramref name="newValue"/> are NOT equal.</returns>
        /// <exception cref="ArgumentException">Thrown when the <paramref name="validator"/> function fails.</exception>
        protected bool ChangeProperty<T>(ref T oldValue, T newValue, Func<T, bool> validator, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            if (Equals(oldValue, newValue))
            {
                return false;
            }

            // The validator only runs for an actual change, so an equal value returns false
            // without validation. When validation fails, the field is left unchanged and no hook
            // runs.
            if (!validator(newValue))
            {
                throw new ArgumentException($"The given value for '{propertyName}' is invalid");
            }

            var oldValueTmp = oldValue;

            OnPropertyChangingCore(oldValueTmp, newValue, propertyName);

            oldValue = newValue;

            OnPropertyChangedCore(oldValueTmp, newValue, propertyName);

            return true;
        }

        /// <summary>
        /// Changes a field withour a certain value by another value
        /// and raisees an appropriate PropertyChanged event.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="oldValue">Value to check if it is the same as the <paramref name="newValue"/> parameter containing the property value.</param>
        /// <param name="newValue">The value to set the property (and the field) to.</param>
        /// <param name="setter">The function which actually sets the field.</param>
        /// <param name="propertyName">[Optional] The callers property name. (Automatically inserted by compiler.)</param>
        /// <returns>Returns if the values were swapped, i.e. when <paramref name="oldValue"/> and <paramref name="newValue"/> are NOT equal.</returns>
        protected bool ChangeProperty<T>(T oldValue, T newValue, Action<T> setter, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            if (Equals(oldValue, newValue))
            {
                return false;
            }

            OnPropertyChangingCore(oldValue, newValue, propertyName);

            // If the setter throws, the changing hook has already run but no change is reported.
            setter(newValue);

            OnPropertyChangedCore(oldValue, newValue, propertyName);

            return true;
        }

        /// <summary>
        /// Changes a field withour a certain value by another value
        /// and raisees an appropriate PropertyChanged event.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="oldValue">Value to check if it is the same as the <paramref name="newValue"/> parameter containing the property value.</param>
        /// <param name="newValue">The value to set the property (and the field) to.</param>
        /// <param name="setter">The function which actually sets the field.</param>
        /// <param name="validator">A validation function to check if the value in <paramref name="newValue"/> is valid.</param>
        /// <param name="propertyName">[Optional] The callers property name. (Automatically inserted by compiler.)</param>
        /// <returns>Returns if the values were swapped, i.e. when <paramref name="oldValue"/> and <paramref name="newValue"/> are NOT equal.</returns>
        /// <exception cref="ArgumentException">Thrown when the <paramref name="validator"/> function fails.</exception>
        protected bool ChangeProperty<T>(T oldValue, T newValue, Action<T> setter, Func<T, bool> validator, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            if (Equals(oldValue, newValue))
            {
                return false;
            }

            if (!validator(newValue))
            {
                throw new ArgumentException($"The given value for '{propertyName}' is invalid");
            }

            OnPropertyChangingCore(oldValue, newValue, propertyName);

            setter(newValue);

            OnPropertyChangedCore(oldValue, newValue, propertyName);

            return true;
        }

        /// <summary>
        /// Manually raise a PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">[Optional] The callers property name. (Automatically inserted by compiler.)</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Without values, the event outside a batch uses plain PropertyChangedEventArgs.
            OnPropertyChangedCore(null, null, propertyName);
        }

        /// <summary>
        /// Manually raise a PropertyChanged event.
        /// </summary>
        /// <param name="old">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        /// <param name="propertyName">[Optional] The callers property name. (Automatically inserted by compiler.)</param>
        protected void RaisePropertyChanged<T>(T old, T newValue, [CallerMemberName] string propertyName = null)
        {
            OnPropertyChangedCore(old, newValue, propertyName);
        }

        /// <summary>
        /// Manually raise PropertyChanged events for a list of property names.
        /// </summary>
        /// <param name="propertyNames">The names of the properties to raise the events for.</param>
        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            RaisePropertiesChanged(0, propertyNames);
        }

        /// <summary>
        /// Manually raise PropertyChanged events for a list of property names.
        /// </summary>
        /// <param name="delay">The delay in ms before raising the events.</param>
        /// <param name="propertyNames">The names of the properties to raise the events for.</param>
        protected void RaisePropertiesChanged(int delay, params string[] propertyNames)
        {
            RunWithOptionalDelay(delay, () =>
            {
                if (propertyNames == null)
                {
                    throw new ArgumentNullException(nameof(propertyNames));
                }

                propertyNames.ForEach(RaisePropertyChanged);
            });
        }

        /// <summary>
        /// Manually raise PropertyChanged events for all properties.
        /// 
        /// Should only be called once.
        /// </summary>
        /// <param name="delay">[Optional] The delay in ms before raising the events.</param>
        protected void RaiseAllPropertiesChanged(int? delay = default)
        {
            RunWithOptionalDelay(delay, () =>
            {
                // The same name can be listed more than once, for example when a derived class
                // hides a property with new. Every public instance property is raised, including
                // those not kept in the value store.
                GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Select(x => x.Name)
                    .Distinct()
                    .ForEach(RaisePropertyChanged);
            });
        }

        private void RunWithOptionalDelay(int? delay, Action action)
        {
            // An int? that is null or not positive makes this comparison false, so the action runs
            // synchronously on the caller's thread. A positive delay runs it on a thread pool
            // continuation, so events are raised off the caller's thread unless a context was
            // given.
            if (delay > 0)
            {
                Task.Delay(delay.Value).ContinueWith(_ => action());
            }
            else
            {
                action();
            }
        }

        #region Overrides

        protected virtual void OnPropertyChanging(string propertyName, object oldValue, object newValue)
        {
        }

        protected virtual void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
        }

        #endregion

        #region Private stuff - Event Invocation

        private void OnPropertyChangingCore(object oldValue, object newValue, string propertyName)
        {
            OnPropertyChanging(propertyName, oldValue, newValue);
        }

        private void OnPropertyChangedCore(object oldValue, object newValue, string propertyName)
        {
            AssertPropertyNameNotNull(propertyName);

            OnPropertyChanged(propertyName, oldValue, newValue);

            // During a batch, the OnPropertyChanged hook still runs immediately. Only the event is
            // deferred.
            if (_isUpdating)
            {
                _updatedProperties.Add((propertyName, oldValue, newValue));
            }
            else
            {
                var propertyChanged = GetPropertyChangedEvent();

                // A null old value together with a null new value produces plain args. Any other
                // pair carries the values.
                propertyChanged?.Invoke(this, (oldValue == null && newValue == null) ?
                    new PropertyChangedEventArgs(propertyName) :
                    new PropValueChangedEventArgs(propertyName, oldValue, newValue));
            }
        }

        #endregion

        #region Private stuff

        /// <summary>
        /// The changing hook runs even when the value turns out equal. The change event compares
        /// the old value with what the getter returns after setting, not with newValue. For
        /// example, if the setter clamps to 100 and the old value is 100, setting 150 raises no
        /// change event.
        /// </summary>
        protected void SetProperty<T>(Func<T> getValue, Action<T> setValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            AssertPropertyNameNotNull(propertyName);

            T old = getValue();

            OnPropertyChangingCore(old, newValue, propertyName);
            setValue(newValue);

            var changedValue = getValue();
            if (!Equals(changedValue, old))
            {
                OnPropertyChangedCore(old, changedValue, propertyName);
            }
        }
        
        /// <summary>
        /// The name is returned so the check can be used inline, as HasPropertyValue does.
        /// </summary>
        private static string AssertPropertyNameNotNull(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            return propertyName;
        }

        #endregion
    }
}
