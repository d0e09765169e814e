/*
 * Adapts a collection to IBindingList so data-binding consumers see its changes as ListChanged
 * events. A collection that raises CollectionChanged is wrapped: writable lists by ListWrapper,
 * which reads and writes the list itself, and others by ReadonlyCollectionWrapper, which keeps its
 * own copy. Any other collection goes into a plain BindingList. Both wrappers share
 * CollectionWrapper, which answers reads from a tracker list and turns CollectionChanged, and item
 * PropertyChanged when supported, into ListChanged; disposing detaches those subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace galverex.CollectionExtensions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class BindingListWrapper
    {
        /// <summary>
        /// Returns null for a null source. Without change notification an IList&lt;TItem&gt; is
        /// handed to BindingList as is, while any other enumerable is copied into a read-only list
        /// first, so its later changes are not seen.
        /// </summary>
        public static IBindingList AsBindingList<TSourceCollection, TItem>(this TSourceCollection source)
            where TSourceCollection : IEnumerable<TItem>
        {
            if (source is null) return null;

            if (source is INotifyCollectionChanged)
            {
                // A list reporting IsReadOnly gets the read-only wrapper, so AllowEdit, AllowNew
                // and AllowRemove report false.
                if (source is IList<TItem> list && !list.IsReadOnly) return CreatListWrapper(source);
                else return CreatReadonlyCollectionWrapper(source);
            }
            else
                return new BindingList<TItem>(source as IList<TItem> ?? source.ToList().AsReadOnly());
        }
        private static IBindingList CreatReadonlyCollectionWrapper<TItem>(IEnumerable<TItem> source)
        {
            // The type is closed over the source's runtime type, because the static
            // TSourceCollection is not constrained to INotifyCollectionChanged.
            return (IBindingList)Activator.CreateInstance(
                typeof(ReadonlyCollectionWrapper<,>).MakeGenericType(source.GetType(), typeof(TItem)), source);
        }
        private static IBindingList CreatListWrapper<TItem>(IEnumerable<TItem> source)
        {
            return (IBindingList)Activator.CreateInstance(
                typeof(ListWrapper<,>).MakeGenericType(source.GetType(), typeof(TItem)), source);
        }
        /// <summary>
        /// The indexer, Count, Contains, IndexOf and CopyTo read _tracker, while enumeration reads
        /// _source. The tracker is either the source itself or a copy kept in step by
        /// Source_CollectionChanged.
        /// </summary>
        private abstract class CollectionWrapper<TSourceCollection, TItem> : Disposable, IEnumerable,
            IEnumerable<TItem>, IReadOnlyCollection<TItem>,
            ICollection, IList, IBindingList, IRaiseItemChangedEvents
            where TSourceCollection : IEnumerable<TItem>, INotifyCollectionChanged
        {
            /// <summary>
            /// Null unless TItem implements INotifyPropertyChanged; keeps each observed item's
            /// handler so that exact delegate can be detached later.
            /// </summary>
            private readonly Dictionary<TItem, PropertyChangedEventHandler> _propertyChangedHandlers;
            protected readonly TSourceCollection _source;
            private IList<TItem> _tracker;

            public abstract bool IsReadOnly { get; }
            public abstract bool IsSynchronized { get; }
            public abstract object SyncRoot { get; }
            public abstract int Add(object value);
            public abstract object AddNew();
            public abstract void Clear();
            public abstract void Insert(int index, object value);
            public abstract void Remove(object value);
            public abstract void RemoveAt(int index);

            protected CollectionWrapper(TSourceCollection source, IList<TItem> tracker)
            {
                SupportsChangeNotification = true;

                if (source is null)
                    throw new ArgumentNullException(nameof(source));
                _source = source;

                _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));

                // The test is on the declared TItem, so derived items that implement
                // INotifyPropertyChanged are not observed when TItem does not.
                if (typeof(INotifyPropertyChanged).IsAssignableFrom(typeof(TItem)))
                {
                    RaisesItemChangedEvents = true;
                    _propertyChangedHandlers = CreateEventHandlerTracker(typeof(TItem));
                    // Existing items are subscribed before CollectionChanged is hooked; an item
                    // held twice gets one handler because RegisterObserver skips known keys.
                    source.ForEach(RegisterObserver);
                }

                source.CollectionChanged += Source_CollectionChanged;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                // Unsubscribing lets the source and the items stop referencing this wrapper.
                try { _source.CollectionChanged -= Source_CollectionChanged; } catch { }
                // The keys are copied first because UnregisterObserver removes dictionary entries,
                // which would break enumeration of the live key collection.
                _propertyChangedHandlers?.Keys.ToArray().ForEach(UnregisterObserver);
            }

            private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Serialises tracker updates across raising threads. ListWrapper's SyncRoot casts
                // the source to ICollection, so that source must implement it.
                lock (SyncRoot)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                        case NotifyCollectionChangedAction.Remove:
                            {
                                // A source that is its own tracker already holds the change, so the
                                // event's own items and indices are reported.
                                if (ReferenceEquals(_tracker, _source))
                                {
                                    e.OldItems?.Cast<TItem>().ForEach(x => { if (RaisesItemChangedEvents) UnregisterObserver(x); ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, e.OldStartingIndex)); });
                                    // Item i of the batch is reported at NewStartingIndex + i,
                                    // e.g. two items inserted at 4 give ItemAdded 4 and then 5.
                                    e.NewItems?.Cast<TItem>().ForEach((x, i) => { if (RaisesItemChangedEvents) RegisterObserver(x); ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemAdded, e.NewStartingIndex + i)); });
                                    break;
                                }
                                // The event's own items are the differences, so an item equal to
                                // another one is added or removed once for each time it changed.
                                var newItems = e.NewItems?.Cast<TItem>().ToArray() ?? new TItem[0];

                                var removed = e.OldItems?.Cast<TItem>().ToArray() ?? new TItem[0];
                                removed.ForEach(x =>
                                {
                                    if (RaisesItemChangedEvents) UnregisterObserver(x);

                                    // IndexOf finds the first equal entry in the copy, and that
                                    // position is reported, whatever OldStartingIndex said.
                                    var idx = _tracker.IndexOf(x);
                                    _tracker.RemoveAt(idx);

                                    ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, idx));
                                });

                                newItems.ForEach(x =>
                                {
                                    // New items are appended, not placed at NewStartingIndex: with
                                    // a copy [a, b, c] and x inserted at source index 0, the copy
                                    // becomes [a, b, c, x] and ItemAdded reports 3.
                                    _tracker.Add(x);

                                    if (RaisesItemChangedEvents) RegisterObserver(x);

                                    ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemAdded, _tracker.Count - 1));
                                });
                                break;
                            }
                        default:
                            // Replace, Move and Reset rebuild a copied tracker afresh (a source that
                            // is its own tracker stays so) and report one Reset.
                            if (!ReferenceEquals(_tracker, _source)) _tracker = new List<TItem>(_source);
                            ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
                            break;
                    }
                }
            }

            private void RegisterObserver(TItem item)
            {
                if (_propertyChangedHandlers.ContainsKey(item)) return;

                // The index is looked up when the handler fires, so it reports the current
                // position of the first entry equal to the item, not its position at registration.
                PropertyChangedEventHandler handler = (_, __) =>
                {
                    ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemChanged, IndexOf(item)));
                };

                _propertyChangedHandlers.Add(item, handler);

                ((INotifyPropertyChanged)item).PropertyChanged += handler;
            }
            private void UnregisterObserver(TItem item)
            {
                if (_propertyChangedHandlers.TryGetValue(item, out var handler))
                {
                    _propertyChangedHandlers.Remove(item);

                    ((INotifyPropertyChanged)item).PropertyChanged -= handler;
                }
            }

            public event ListChangedEventHandler ListChanged;

            public object this[int index]
            {
                get => _tracker[index];
                set
                {
                    // On ListWrapper the tracker is the source list, so the write lands in the
                    // source and its own CollectionChanged produces the ListChanged event.
                    if (IsReadOnly) throw ReadonlyException;

                    _tracker[index] = (TItem)value;
                }
            }
            public virtual bool AllowEdit => !IsReadOnly;
            public virtual bool AllowNew => !IsReadOnly;
            public virtual bool AllowRemove => !IsReadOnly;
            /// <summary>
            /// IsSorted, SupportsSearching, SupportsSorting and IsFixedSize are get-only and never
            /// set here, so they report false; the sort and index members throw.
            /// </summary>
            public virtual bool IsSorted { get; }
            public virtual ListSortDirection SortDirection => throw NotImplementedException;
            public virtual PropertyDescriptor SortProperty => throw NotImplementedException;
            public bool SupportsChangeNotification { get; }
            public virtual bool SupportsSearching { get; }
            public virtual bool SupportsSorting { get; }
            public virtual bool IsFixedSize { get; }
            public int Count => _tracker.Count;
            public bool RaisesItemChangedEvents { get; }
            public virtual void AddIndex(PropertyDescriptor property) => throw NotImplementedException;
            public virtual void ApplySort(PropertyDescriptor property, ListSortDirection direction) => throw NotImplementedException;
            public bool Contains(object value) => ((IList)_tracker).Contains(value);
            public void CopyTo(Array array, int index) => ((ICollection)_tracker).CopyTo(array, index);
            public virtual int Find(PropertyDescriptor property, object key) => throw NotImplementedException;
            public IEnumerator<TItem> GetEnumerator() => _source.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public int IndexOf(object value) => ((IList)_tracker).IndexOf(value);
            public virtual void RemoveIndex(PropertyDescriptor property) => throw NotImplementedException;
            public virtual void RemoveSort() => throw NotImplementedException;

            /// <summary>
            /// Each access builds a new exception, so throw sites never share one instance.
            /// </summary>
            protected static NotImplementedException NotImplementedException => new NotImplementedException();
            protected static InvalidOperationException ReadonlyException => new InvalidOperationException();

            /// <summary>
            /// Built by reflection from the item type, with the comparer handed to the Dictionary
            /// constructor so key lookups use it instead of the default comparer.
            /// </summary>
            private static Dictionary<TItem, PropertyChangedEventHandler> CreateEventHandlerTracker(Type itemType)
            {
                var comparer = Activator.CreateInstance(typeof(ObjectReferenceEqualityComparer<>).MakeGenericType(itemType));

                return (Dictionary<TItem, PropertyChangedEventHandler>)
                    Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(itemType, typeof(PropertyChangedEventHandler)), comparer);
            }
        }

        private sealed class ReadonlyCollectionWrapper<TSourceCollection, TItem> : CollectionWrapper<TSourceCollection, TItem>
            where TSourceCollection : IEnumerable<TItem>, INotifyCollectionChanged
        {
            /// <summary>
            /// The tracker is a copy of the source taken at construction and later kept in step by
            /// the base class.
            /// </summary>
            public ReadonlyCollectionWrapper(TSourceCollection source)
                : base(source, new List<TItem>(source))
            {
                IsSynchronized = (source as ICollection)?.IsSynchronized ?? false;
                // Without an ICollection source a private lock object is created, so only this
                // wrapper's handler locks on it.
                SyncRoot = (source as ICollection)?.SyncRoot ?? new object();
            }

            public override bool IsReadOnly => true;
            public override bool IsSynchronized { get; }
            public override object SyncRoot { get; }
            public override int Add(object value) => throw ReadonlyException;
            public override object AddNew() => throw ReadonlyException;
            public override void Insert(int index, object value) => throw ReadonlyException;
            public override void Clear() => throw ReadonlyException;
            public override void Remove(object value) => throw ReadonlyException;
            public override void RemoveAt(int index) => throw ReadonlyException;
        }
        private sealed class ListWrapper<TSourceCollection, TItem> : CollectionWrapper<TSourceCollection, TItem>
            where TSourceCollection : IList<TItem>, INotifyCollectionChanged
        {
            /// <summary>
            /// Passing source as both arguments makes tracker and source the same object, which
            /// selects the report-only branch in Source_CollectionChanged.
            /// </summary>
            public ListWrapper(TSourceCollection source) : base(source, source) { }

            public override bool IsReadOnly => false;
            public override bool IsSynchronized => ((ICollection)_source).IsSynchronized;
            public override object SyncRoot => ((ICollection)_source).SyncRoot;
            /// <summary>
            /// Mutators only change the source; its CollectionChanged then drives ListChanged. The
            /// non-generic IList casts need the source to implement IList too.
            /// </summary>
            public override int Add(object value) => ((IList)_source).Add(value);
            public override object AddNew()
            {
                // A reference-type TItem needs a public parameterless constructor, or
                // CreateInstance throws.
                var result = Activator.CreateInstance(typeof(TItem));
                Add(result);
                return result;
            }
            public override void Clear() => _source.Clear();
            public override void Insert(int index, object value) => ((IList)_source).Insert(index, value);
            public override void Remove(object value) => ((IList)_source).Remove(value);
            public override void RemoveAt(int index) => _source.RemoveAt(index);
        }
    }
}
