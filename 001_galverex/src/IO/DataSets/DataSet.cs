using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using galverex.Collections.Adaptors;
using galverex.IO.DataSets.Serializers;

namespace galverex.IO.DataSets
{
    /// <summary>
    /// Non-generic part of a data set: a folder on disk that holds item files and child data sets
    /// of any item type.
    /// </summary>
    public abstract class DataSetBase : IDisposable
    {
        /// <summary>
        /// Separators of a path of data set names, such as "Images/Raw".
        /// </summary>
        public static readonly char[] Sep = { '/', '\\' };

        protected readonly object _mutex = new object();
        protected readonly Dictionary<string, DataSetBase> _childs = new Dictionary<string, DataSetBase>();
        private bool _isSynced = true;

        /// <summary>
        /// A child is registered with its parent unless it is only a view (register false).
        /// </summary>
        protected DataSetBase(string location, string name, DataSetBase parent, List<Serializer> serializers, bool register)
        {
            Location = location;
            Name = name ?? string.Empty;
            Parent = parent;
            Serializers = serializers;
            if (parent != null)
            {
                _isSynced = parent.IsSynced;
                if (register)
                    lock (parent._mutex)
                        parent._childs[Name] = this;
            }
        }

        public List<Serializer> Serializers { get; }

        public DataSetBase Parent { get; }

        /// <summary>
        /// Folder of the top-level data set.
        /// </summary>
        public string Location { get; }

        public string Name { get; }

        /// <summary>
        /// Folder of this data set.
        /// </summary>
        public string Address => Parent == null ? Path.Combine(Location, Name) : Path.Combine(Parent.Address, Name);

        public bool IsAbsoluteAddressing => Path.IsPathRooted(Location);

        /// <summary>
        /// While true, every change is written to disk at once; setting it back to true writes the
        /// changes made meanwhile.
        /// </summary>
        public bool IsSynced
        {
            get => _isSynced;
            set
            {
                _isSynced = value;
                if (value)
                    PushAll();
            }
        }

        public IEnumerable<object> Childs => ChildSets;

        /// <summary>
        /// Name of a child data set, a path of names, or an item key; "" is this data set.
        /// </summary>
        public object this[string key]
        {
            get
            {
                if (string.IsNullOrEmpty(key))
                    return this;
                var pos = key.IndexOfAny(Sep);
                var first = pos < 0 ? key : key.Substring(0, pos);
                DataSetBase child;
                lock (_mutex)
                    _childs.TryGetValue(first, out child);
                if (child != null)
                    return pos < 0 ? child : child[key.Substring(pos + 1)];
                if (pos < 0 && TryGetItem(key, out var item))
                    return item;
                throw new KeyNotFoundException(key);
            }
        }

        /// <summary>
        /// Bytes of the values held in memory, of this data set and all below it.
        /// </summary>
        public long TotalSize => LoadedSize + ChildSets.Sum(c => c.TotalSize);

        /// <summary>
        /// Swaps out the least recently used values until at least size bytes are freed; returns
        /// the bytes freed. A size of zero or less frees nothing.
        /// </summary>
        public long TryReleaseMemory(long size, bool recursive)
        {
            if (size <= 0)
                return 0;
            var items = new List<KeyValuePair<DateTime, Func<long>>>();
            CollectLoadedItems(items, recursive);
            long freed = 0;
            foreach (var item in items.OrderBy(i => i.Key))
            {
                if (freed >= size)
                    break;
                freed += item.Value();
            }
            return freed;
        }

        public void FlattenDataSetHierarchy(List<object> dataSets, bool recursive)
        {
            dataSets.Add(this);
            foreach (var child in ChildSets)
            {
                if (recursive)
                    child.FlattenDataSetHierarchy(dataSets, true);
                else
                    dataSets.Add(child);
            }
        }

        protected DataSetBase[] ChildSets
        {
            get
            {
                lock (_mutex)
                    return _childs.Values.ToArray();
            }
        }

        protected abstract long LoadedSize { get; }

        protected abstract bool TryGetItem(string key, out object item);

        protected abstract void PushAll();

        /// <summary>
        /// Adds the last access time and the swap-out call of every value held in memory.
        /// </summary>
        protected abstract void CollectLoadedItems(List<KeyValuePair<DateTime, Func<long>>> items, bool recursive);

        internal void CollectLoadedChildItems(List<KeyValuePair<DateTime, Func<long>>> items)
        {
            foreach (var child in ChildSets)
                child.CollectLoadedItems(items, true);
        }

        public virtual void Dispose()
        {
            foreach (var child in ChildSets)
                child.Dispose();
        }
    }

    /// <summary>
    /// Data set of items of type T, each stored in the file Address/key.FileExtension.
    /// </summary>
    public class DataSet<T> : DataSetBase, IDataSet<T>
    {
        private readonly Dictionary<string, DataSetItem<T>> _items = new Dictionary<string, DataSetItem<T>>();

        public event EventHandler<ItemEventArgs<DataSetItem<T>>> ItemAdded;
        public event EventHandler<ItemChangedEventArgs<DataSetItem<T>>> ItemRenamed;
        public event EventHandler<ItemEventArgs<DataSetItem<T>>> ItemDeleted;
        public event EventHandler<ItemEventArgs<DataSetItem<T>>> ItemChanged;

        /// <summary>
        /// Top-level data set in the folder location/name. With no extension, the one of the first
        /// serializer that can handle T is used.
        /// </summary>
        public DataSet(string location, string name, string ext)
            : this(location, name, ext, null, new List<Serializer>(DataBase.DefaultSerializers), true)
        {
        }

        /// <summary>
        /// Child data set in the folder parent.Address/name, using the parent's serializers.
        /// </summary>
        public DataSet(DataSetBase parent, string name, string ext)
            : this(parent.Location, name, ext, parent, parent.Serializers, true)
        {
        }

        private DataSet(string location, string name, string ext, DataSetBase parent, List<Serializer> serializers, bool register)
            : base(location, name, parent, serializers, register)
        {
            FileExtension = ext ?? serializers.First(s => s.CanSerialize(typeof(T))).Extension;
        }

        public string FileExtension { get; }

        /// <summary>
        /// Adds the items stored in the folder, to be read when first used.
        /// </summary>
        public void Init()
        {
            if (IsSynced)
                Directory.CreateDirectory(Address);
            if (!Directory.Exists(Address))
                return;
            foreach (var file in Directory.GetFiles(Address))
            {
                if (!string.Equals(Path.GetExtension(file), "." + FileExtension, StringComparison.OrdinalIgnoreCase))
                    continue;
                var key = Path.GetFileNameWithoutExtension(file);
                lock (_mutex)
                {
                    if (!_items.ContainsKey(key))
                        _items.Add(key, new DataSetItem<T>(key, this));
                }
            }
        }

        /// <summary>
        /// Bytes of the values of this data set held in memory.
        /// </summary>
        public long Size => Items.Sum(i => i.Size);

        public int Count
        {
            get
            {
                lock (_mutex)
                    return _items.Count;
            }
        }

        public IEnumerable<DataSetItem<T>> Items
        {
            get
            {
                lock (_mutex)
                    return _items.Values.ToArray();
            }
        }

        public bool ContainsKey(string key)
        {
            lock (_mutex)
                return _items.ContainsKey(key);
        }

        public DataSetItem<T> GetItem(string key)
        {
            lock (_mutex)
                return _items[key];
        }

        public T GetValue(string key)
        {
            return GetItem(key).Value;
        }

        public void AddItem(string key, T item)
        {
            DataSetItem<T> dataSetItem;
            lock (_mutex)
            {
                if (_items.ContainsKey(key))
                    throw new ArgumentException($"An item with the key '{key}' already exists.", nameof(key));
                dataSetItem = new DataSetItem<T>(key, this, item);
                _items.Add(key, dataSetItem);
            }
            ItemAdded?.Invoke(this, new ItemEventArgs<DataSetItem<T>>(dataSetItem));
        }

        /// <summary>
        /// Adds the item under the lowest free number as key.
        /// </summary>
        public void AddItem(T item)
        {
            lock (_mutex)
            {
                var n = _items.Count;
                while (_items.ContainsKey(n.ToString()))
                    n++;
                AddItem(n.ToString(), item);
            }
        }

        public void UpdateItem(string key, T item)
        {
            GetItem(key).Value = item;
        }

        public void RemoveItem(string key)
        {
            DataSetItem<T> item;
            lock (_mutex)
            {
                item = _items[key];
                _items.Remove(key);
            }
            item.Status = DataSetItem<T>.SyncStatus.ToBeRemoved;
            item.RemoveFromFilesystem();
            ItemDeleted?.Invoke(this, new ItemEventArgs<DataSetItem<T>>(item));
        }

        /// <summary>
        /// A view holding the items that match; with recursive set, child data sets of the same
        /// item type are filtered too.
        /// </summary>
        public IDataSet<T> FilterItems(Predicate<DataSetItem<T>> predicate, bool recursive = false)
        {
            var filtered = new DataSet<T>(Location, Name, FileExtension, Parent, Serializers, false);
            foreach (var item in Items.Where(i => predicate(i)))
                filtered._items.Add(item.Key, item);
            foreach (var child in ChildSets)
                filtered._childs.Add(child.Name, recursive && child is DataSet<T> c ? (DataSetBase)c.FilterItems(predicate, true) : child);
            return filtered;
        }

        internal void OnItemChanged(ItemEventArgs<DataSetItem<T>> e)
        {
            ItemChanged?.Invoke(this, e);
        }

        protected override long LoadedSize => Size;

        protected override bool TryGetItem(string key, out object item)
        {
            lock (_mutex)
            {
                var found = _items.TryGetValue(key, out var dataSetItem);
                item = dataSetItem;
                return found;
            }
        }

        protected override void PushAll()
        {
            foreach (var item in Items)
                item.Push();
            foreach (var child in ChildSets)
                child.IsSynced = true;
        }

        protected override void CollectLoadedItems(List<KeyValuePair<DateTime, Func<long>>> items, bool recursive)
        {
            foreach (var item in Items.Where(i => i.Size > 0))
                items.Add(new KeyValuePair<DateTime, Func<long>>(item.LastAccessTime, item.SwapOut));
            if (recursive)
                CollectLoadedChildItems(items);
        }

        public IEnumerator<string> GetEnumerator()
        {
            lock (_mutex)
                return _items.Keys.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
