/*
 * Keeps one keyed value of a data set in memory and mirrors it to a file named from the key under
 * the container's folder and file extension. Reads go through Value, which loads the file with
 * Pull when nothing is held or the file is marked newer, then hands back a copy where it can.
 * Writes store the value, mark it ToBePushed and, when the container is synced, serialize it at
 * once with Push. SwapOut writes any unsaved value and drops it from memory, leaving ToBePulled so
 * the next read reloads it. All state changes run under one mutex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

using galverex.Log;
using galverex.Serialization.ParameterNodes;
using galverex.IO.DataSets.Serializers;
using galverex.TypeExtensions;
using galverex.StringExtensions;
using galverex.CollectionExtensions;

using System.Runtime.CompilerServices;
#pragma warning disable CS1591

namespace galverex.IO.DataSets
{
    /// <summary>
    /// Item of a data set that is identified by a unique key. Its value can be swapped out 
    /// to the disk to account for memory usage when it is not used for a long time.
    /// </summary>
    public class DataSetItem<T>
    {

        #region datamembers

        /// <summary>
        /// Sync state of the file against the in-memory value; ToBePushed and Unknown are the
        /// states Push accepts for writing.
        /// </summary>
        internal enum SyncStatus { Unknown = 0, UpToDate = 1, ToBePushed = 2, ToBePulled = 4, ToBeRemoved = 5, Removed = 6 }
        private object _value;
        private DataSet<T> _container;
        private SyncStatus _fileStatus;
        /// <summary>
        /// Guards _value and _fileStatus; C# lock is reentrant, so Pull, Push and the Status setter
        /// can take it again while Value or SwapOut already hold it.
        /// </summary>
        private readonly object _mutex = new object();
        /// <summary>
        /// Hex SHA-1 of the serialized bytes, refreshed on every Pull and successful Push.
        /// </summary>
        private string _sha1;
        private SHA1CryptoServiceProvider _sha1SP = new SHA1CryptoServiceProvider();
        private Logger _logger = new Logger(typeof(DataSetItem<T>).GetPrettyName());
        
        public Metadata MetaData { get; private set; } = new Metadata();

        /// <summary>
        /// Refreshed on each Value get and set, so it reflects the last use of the value rather
        /// than of the file.
        /// </summary>
        public DateTime LastAccessTime { get; private set; } = DateTime.Now;
        public class Metadata
        {

            internal Metadata() { }

            /// <summary>
            /// Reads the file's size and timestamps at construction time; the snapshot is not
            /// updated until a new Metadata is built.
            /// </summary>
            internal Metadata(string file)
            {
                FileInfo info = new FileInfo(file);
                LastAccessTime1 = info.LastAccessTime;
                LastWriteTime = info.LastWriteTime;
                Size = info.Length;
                FullName = info.FullName;
            }

            public long Size { get; }
            public DateTime LastWriteTime { get; }
            public DateTime LastAccessTime => LastWriteTime;
            public string FullName { get; }
            public DateTime LastAccessTime1 { get; }
        }
        #endregion

        #region construction
        /// <summary>
        /// AggregateCreation
        /// </summary>
        internal DataSetItem(string key, DataSet<T> container)
        {

            Key = key;
            _container = container;
            _logger.Suffix = key;
            
            // An existing file is marked ToBePulled, which also loads its Metadata, so the value
            // is read lazily on first access; otherwise the state stays Unknown.
            if (File.Exists(Address))
                Status = SyncStatus.ToBePulled;
            else
                Status = SyncStatus.Unknown;

            // create directory structure
            InitFileSystem();
        }

        /// <summary>
        /// AggregateCreation
        /// </summary>
        internal DataSetItem(string key, DataSet<T> container, T item)
        {
            Key = key;
            _container = container;
            _logger.Suffix = key;
            _value = item;
            // A value supplied at construction is dirty until written; with a synced container it
            // is written immediately.
            Status = SyncStatus.ToBePushed;

            // create directory structure
            InitFileSystem();

            if (_container.IsSynced)
                Push();
        }
        #endregion
        
        #region properties

        public bool IsUpToDate { get { return _fileStatus == SyncStatus.UpToDate; } }
        
        /// <summary>
        /// Setting UpToDate or ToBePulled re-reads Metadata from the file, and a request for
        /// ToBeRemoved is ignored once the item is already Removed.
        /// </summary>
        internal SyncStatus Status
        {
            get { return _fileStatus; }
            set
            {
                lock (_mutex)
                {
                    switch (value)
                    {
                        case SyncStatus.UpToDate:
                        case SyncStatus.ToBePulled:
                            MetaData = new Metadata(Address);
                            break;
                        case SyncStatus.ToBeRemoved:
                            if (_fileStatus == SyncStatus.Removed)
                                return;
                            break;
                        default:
                            break;
                    }
                    _fileStatus = value;
                }

            }
        }
        /// <summary>
        /// Size of the object
        /// </summary>
        public long Size => _value != null ? MetaData.Size : 0;

        /// <summary>
        /// Associated key with this item
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// File name of this item
        /// </summary>
        public string Address => Path.Combine(_container.Address, Key + "." + _container.FileExtension);

        /// <summary>
        /// SHA1 hash of the stored data
        /// </summary>
        public string SHA1 { 
            get {
                // Forces a load first when the hash may be stale, so the result matches the file;
                // without a synced container the last stored hash is returned.
                if ((_value == null || Status == SyncStatus.ToBePulled) && _container.IsSynced) 
                    Pull();
                return _sha1;
            } 
        }

        /// <summary>
        /// Container which holds this object
        /// </summary>
        public IDataSet<T> Container => _container;


        /// <summary>
        /// Prefers the runtime type of the held value, then of a freshly read Value (which may pull
        /// from disk), and falls back to typeof(T).
        /// </summary>
        public Type ItemType { get { return _value?.GetType() ?? ((object)Value)?.GetType() ?? typeof(T); } }
        
        /// <summary>
        /// Gets or Sets the value. The copy of its value is returned
        /// </summary>
        public T Value
        {
            get
            {
                T item;
                lock (_mutex)
                {
                    // A missing value or a newer file triggers a load, but only for a synced
                    // container; otherwise default(T) is returned and LastAccessTime is left
                    // unchanged.
                    if (_value == null || _fileStatus == SyncStatus.ToBePulled)
                    {
                        if (_container.IsSynced)
                            Pull();
                        else
                            return default(T);
                    }
                    LastAccessTime = DateTime.Now;

                    var t = _value.GetType();
                    // ICloneable values and value types reach the caller as copies, and
                    // IParameterNode values as a clone of their full configuration, so caller
                    // edits do not touch the stored value.
                    if (_value is ICloneable)
                    {
                        item = (T)((ICloneable)_value).Clone();
                    }
                    else if (t.IsValueType || t.IsPrimitive || t.IsEnum)
                    {
                        item = (T)_value;
                    }
                    else if (_value is IParameterNode)
                    {
                        item = ((_value as IParameterNode).GetConfigAll().Clone() as ParameterNode).GetValue<T>();
                    }
                    else
                    {
                        // Any other reference type is handed out as the stored instance itself, so
                        // the state drops to Unknown; Push and SwapOut treat Unknown as dirty and
                        // write it again in case the caller changed it.
                        Status = SyncStatus.Unknown;
                        item = (T)_value;
                    }
                }
                return item;
            }
            set
            {
                lock (_mutex)
                {
                    LastAccessTime = DateTime.Now;
                    // Stores the given reference without copying, then marks it dirty, writes it
                    // when synced and notifies the container, all inside the lock.
                    _value = value;
                    Status = SyncStatus.ToBePushed;
                    if (_container.IsSynced) Push();
                    _container.OnItemChanged(new Collections.Adaptors.ItemEventArgs<DataSetItem<T>>(this));
                }
            }
        }

        /// <summary>
        /// Returns the value of the item
        /// </summary>
        public static implicit operator T(DataSetItem<T> item) { return item.Value; }
        #endregion

        #region Methods
        /// <summary>
        /// Tries serializers in two passes and returns the first successful result; if every
        /// attempt fails, NotSupportedException is thrown.
        /// </summary>
        private T Deserialize(byte[] rawdata, string fileExtension)
        {
            int count = _container.Serializers.Count;
            int startfrom = 0;
            bool[] checkpoints = new bool[count];
            Serializer serializer;
            do
            {
                serializer = null;
                // First pass: serializers whose extension matches the file and that handle T, in
                // list order, resuming after the last one tried. For serializers [A json, B xml, C
                // json] and extension json, A is tried, then C if A throws.
                for (int i = startfrom; i < count; i++)
                {
                    if (_container.Serializers[i].Extension.CompareIgnoreCase(fileExtension) == 0 && _container.Serializers[i].CanSerialize(typeof(T)))
                    {
                        serializer = _container.Serializers[i];
                        startfrom = i + 1;
                        break;
                    }
                }
                if (serializer != null)
                {
                    using (MemoryStream ms = new MemoryStream(rawdata))
                    {
                        try
                        {
                            // startfrom is i + 1 here, so this marks serializer i as already
                            // tried.
                            checkpoints[(startfrom) - 1] = true;
                            return serializer.DeSerialize<T>(ms);
                        }
                        catch (Exception e) { _logger.Error(e, LogItemCategory.PROGRAMMER); }
                    }
                }
            } while(serializer != null);

            // Second pass: every untried serializer that handles T, regardless of extension, so B
            // in the example is tried last.
            for (int i = 0; i < count; i++)
            {
                if (!checkpoints[i])
                {
                    checkpoints[i] = true;
                    if (_container.Serializers[i].CanSerialize(typeof(T)))
                    {
                        using (MemoryStream ms = new MemoryStream(rawdata))
                        {
                            try { return _container.Serializers[i].DeSerialize<T>(ms); }
                            catch (Exception e) { _logger.Error(e, LogItemCategory.PROGRAMMER); }

                        }
                    }
                }
            }
            throw new NotSupportedException();
        }
        internal void Pull()
        {
            lock (_mutex)
            {
                byte[] rawdata;

                // The whole file is read into memory because the hash and the deserializer both
                // use the full raw bytes.
                using (FileStream fs = new FileStream(Address, FileMode.Open))
                {
                    rawdata = new byte[fs.Length];
                    fs.Read(rawdata, 0, rawdata.Length);
                }

                _sha1 = _sha1SP.ComputeHash(rawdata).ToHexString(0);
                _value = Deserialize(rawdata, _container.FileExtension);
                // Setting UpToDate also rebuilds Metadata from the file just read.
                Status = SyncStatus.UpToDate;
            }
        }

        internal void Push()
        {

            // Only dirty values are written; an UpToDate or ToBePulled item, or one with no value,
            // is left untouched.
            if ((_fileStatus == SyncStatus.ToBePushed || _fileStatus == SyncStatus.Unknown) && _value != null)
            {
                lock (_mutex)
                {
                    if (!Directory.Exists(Path.GetDirectoryName(Address)))
                        Directory.CreateDirectory(Path.GetDirectoryName(Address));

                    // Filters serializers on the runtime type of the value rather than T, so a
                    // derived type can pick a more specific serializer.
                    var serializers = _container.Serializers.Where(s => s.CanSerialize(_value.GetType()));

                    bool serialized = false;
                    foreach (var serializer in serializers)
                    {
                        try
                        {
                            using (var ms = new MemoryStream())
                            {
                                serializer.Serialize(ms, _value);
                                ms.Seek(0, SeekOrigin.Begin);
                                // Hashing reads the stream to its end, so afterwards Position
                                // equals the serialized length; that length limits the write
                                // because GetBuffer can return a larger buffer.
                                _sha1 = _sha1SP.ComputeHash(ms).ToHexString(0);

                                using (FileStream fs = new FileStream(Address, FileMode.Create))
                                    fs.Write(ms.GetBuffer(), 0, (int)ms.Position);

                                serialized = true;
                                // The first serializer that succeeds wins; a failing one is logged
                                // and the next is tried.
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, LogItemCategory.PROGRAMMER);
                        }
                    }
                    if(!serialized)
                        throw new NotSupportedException();

                    Status = SyncStatus.UpToDate;
                }
            }
        }

        internal long SwapOut()
        {
            lock (_mutex)
            {
                // Nothing is held in memory, so there is nothing to write or release.
                if (_value == null)
                    return 0;

                if (_fileStatus == SyncStatus.ToBePushed || _fileStatus == SyncStatus.Unknown)
                    Push();

                // Size is read before clearing the value because it returns 0 once _value is null.
                long size = this.Size;
                // Only instances that Value hands out as copies (value types and ICloneable) are
                // disposed, since callers never hold the stored one.
                if (_value is IDisposable idis && (typeof(T).IsValueType || _value is ICloneable))
                    idis.Dispose();
                _value = null;
                // Marking ToBePulled refreshes Metadata and makes the next read reload from the
                // file.
                Status = SyncStatus.ToBePulled;
                return size;
            }
        }

        /// <summary>
        /// Returns nothing; SwapOut writes unsaved data before releasing the value, so callers lose
        /// no changes.
        /// </summary>
        public void FreeMemory()
        {
            SwapOut();
        }

        internal void RemoveFromFilesystem()
        {
            lock (_mutex)
            {
                // Does nothing unless the item was first marked ToBeRemoved; once Removed, the
                // Status setter refuses ToBeRemoved again, so a second call is a no-op.
                if (_fileStatus == SyncStatus.ToBeRemoved)
                {
                    File.Delete(Address);
                    if (_value is IDisposable idis)
                        if(typeof(T).IsValueType || _value is ICloneable)
                            idis.Dispose();
                    _value = null;
                    Status = SyncStatus.Removed;
                }
            }
        }
        private void InitFileSystem()
        {
            lock (_mutex)
            {
                // Directories are only created for a synced container; Push creates them too
                // before writing.
                if (_container.IsSynced)
                {
                    if (!Directory.Exists(Path.GetDirectoryName(Address)))
                        Directory.CreateDirectory(Path.GetDirectoryName(Address));
                }
            }
        }
        #endregion
    }
}
