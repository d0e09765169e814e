/*
 * Extends BindingList so that removal notifications carry the removed item: the base removal runs
 * with events muted, then one ListChanged event is raised with the item and its former index.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace galverex.Collections
{
    public class AdvancedBindingList<T> : BindingList<T>
    {
        public AdvancedBindingList() { }
        public AdvancedBindingList(IList<T> list) : base(list) { }

        protected override void RemoveItem(int index)
        {
            // Captured first because base.RemoveItem drops it from the list.
            T item = this[index];

            bool raiseEvents = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                base.RemoveItem(index);
            }
            finally
            {
                RaiseListChangedEvents = raiseEvents;
            }

            OnListChanged(new ListChangedEventArgsWithRemovedItem<T>(item, index));
        }
    }
}
