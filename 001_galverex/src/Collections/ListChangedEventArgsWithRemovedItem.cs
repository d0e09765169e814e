using System.ComponentModel;

namespace galverex.Collections
{
    /// <summary>
    /// ItemDeleted notification that also carries the removed item.
    /// </summary>
    public class ListChangedEventArgsWithRemovedItem<T> : ListChangedEventArgs
    {
        public ListChangedEventArgsWithRemovedItem(T item, int index) : base(ListChangedType.ItemDeleted, index)
        {
            RemovedItem = item;
        }

        public T RemovedItem { get; }
    }
}
