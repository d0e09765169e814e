using System;

namespace galverex.Collections.Adaptors
{
    /// <summary>
    /// Event data naming the item concerned.
    /// </summary>
    public class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }

    /// <summary>
    /// Event data for an item that changed (e.g. was renamed); OldItem is its former state.
    /// </summary>
    public class ItemChangedEventArgs<T> : ItemEventArgs<T>
    {
        public ItemChangedEventArgs(T oldItem, T item) : base(item)
        {
            OldItem = oldItem;
        }

        public T OldItem { get; }
    }
}
