/*
 * Wraps a root DataSet<DataSetInformation> as a dynamic, path-addressable database. Key lookups,
 * dynamic member access and child enumeration all forward to that root set. AddChild splits a
 * separator-delimited name into a parent path, found through the same indexer, and a leaf name for
 * the new DataSet<T>. Setting a positive MaxMemorySize starts one background thread that wakes
 * every MemoryWatcherPeriod, asks the root set to release memory above the limit and logs what was
 * freed. Setting zero or less clears the thread field, which the thread's loop polls to stop.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using galverex.IO.DataSets.Serializers;
using galverex.Log;

namespace galverex.IO.DataSets
{
    public class DataBase : DynamicObject
    {
        /// <summary>
        /// Guards MaxMemorySize writes so two callers cannot both see no watcher thread and each
        /// start one.
        /// </summary>
        private readonly object _mutex = new object();
        private readonly Logger _logger;
        /// <summary>
        /// -1 means no limit and no watcher; the setter starts the watcher only for values above
        /// zero.
        /// </summary>
        private long   _maxMemorySize = -1;
        private readonly DataSet<DataSetInformation> _topLevelDataSet;
        public Dictionary<String, object> Filters { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Filled once by the static constructor, in the order PNG, simple types, parameter-node
        /// serializable, binary.
        /// </summary>
        public static readonly List<Serializer> DefaultSerializers;
        /// <summary>
        /// Doubles as the watcher's stop flag: the loop runs only while this field is non-null.
        /// </summary>
        private Thread _memoryWatcherThread;

        static DataBase()
        {
            DefaultSerializers = new();
            DefaultSerializers.Add(new PngSerializer());

            DefaultSerializers.Add(new SimpleTypeSerializer());

            DefaultSerializers.Add(new ParameterNodeSerializableSerializer());

            DefaultSerializers.Add(new DefaultBinarySerializer());
        }

        /// <summary>
        /// The watcher reads this in milliseconds on every cycle, so a change takes effect from its
        /// next sleep.
        /// </summary>
        public Units.Duration MemoryWatcherPeriod { get; set; } = "1s";

        public DataBase(string location, string name)
        {
            _topLevelDataSet = new DataSet<DataSetInformation>(location, name, null);
            _logger = new Logger("DataBase:" + name);
        }

        public DataBase(string location)
        {
            _topLevelDataSet = new DataSet<DataSetInformation>(location, string.Empty, null);
            _logger          = new Logger("DataBase");
        }

        public string Name => _topLevelDataSet.Name;

        public string Location => _topLevelDataSet.Location;

        public Int64 MaxMemorySize
        {
            get => _maxMemorySize;
            set
            {
                lock (_mutex)
                {
                    _maxMemorySize = value;
                    if (_maxMemorySize > 0 && _memoryWatcherThread == null)
                    {
                        _memoryWatcherThread = new Thread(memoryWatcher)
                        {
                            IsBackground = true, 
                            Priority = ThreadPriority.BelowNormal
                        };
                        _memoryWatcherThread.Start();
                    }
                    else if (_maxMemorySize <= 0 && _memoryWatcherThread != null)
                    {
                        // Only the field is cleared; the running thread sees null at its next loop
                        // check, after its current sleep, and returns.
                        _memoryWatcherThread = null;
                    }
                }
            }
        }

        public DataSet<T> AddChild<T>(string name, bool init=true)
        {
            return AddChild<T>(name, null, init);
        }

        public DataSet<T> AddChild<T>(string name, string extension, bool init=true)
        {
            object parent;
            // Example: if Sep holds '/', "images/raw" gives parent this["images"] and leaf name
            // "raw"; a name without separators goes under this[string.Empty].
            var    pos    = name.LastIndexOfAny(DataSet<T>.Sep);
            if (pos >= 0)
            {
                var directoryName = name.Substring(0, pos);
                parent = this[directoryName];
                name   = name.Substring(pos + 1);
            }
            else
            {
                parent = this[string.Empty];
            }
            // The parent must come back from the indexer as a DataSetBase; any other object makes
            // this cast throw InvalidCastException.
            DataSet<T> child = new DataSet<T>((DataSetBase)parent, name, extension);
            // Pass init=false to get the child without calling Init, so the caller can call it
            // later.
            if (init) child.Init();
            return child;
        }

        /// <summary>
        /// Lets dynamic callers write db.images instead of db["images"]; it reports success
        /// whatever the indexer yields, so the binder raises no missing-member error of its own.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var name = binder.Name;
            result = this[name];
            return true;
        }

        public object this[string key]
        {
            get => _topLevelDataSet[key];
        }

        public IEnumerable<Object> Childs
        {
            get => _topLevelDataSet.Childs;
        }

        private void memoryWatcher()
        {
            while (_memoryWatcherThread != null)
            {
                // Sleeps first, so the first release attempt comes one full period after the
                // watcher starts.
                Thread.Sleep((int) MemoryWatcherPeriod[Units.Duration.Unit.msec]);
                var dsSize = _topLevelDataSet.TotalSize;
                // Bytes above the limit; this is zero or negative when the data already fits, and
                // is passed on unchanged.
                var size   = dsSize - _maxMemorySize;
                var freed = _topLevelDataSet.TryReleaseMemory(size, true);
                // Only a positive release is logged.
                if (freed > 0)
                {
                    var sFreed = string.Empty;
                    var sSize  = string.Empty;

                    // Units switch at 10 MiB and 10 KiB: 15,728,640 freed bytes print as "15.00
                    // MBytes", 20,480 as "20.00 KBytes" and 5,000 as "5000 Bytes".
                    if (freed >= 10 * 1024 * 1024)
                        sFreed = $"{freed / 1024.0 / 1024:0.00} MBytes";
                    else if (freed >= 10 * 1024)
                        sFreed = $"{freed / 1024.0:0.00} KBytes";
                    else
                        sFreed = $"{freed:0} Bytes";

                    // The reported size is the total measured before the release minus what was
                    // freed, formatted with the same thresholds.
                    if (dsSize - freed >= 10 * 1024 * 1024)
                        sSize = $"{(dsSize - freed) / 1024.0 / 1024:0.00} MBytes";
                    else if (dsSize - freed >= 10 * 1024)
                        sSize = $"{(dsSize - freed) / 1024.0:0.00} KBytes";
                    else
                        sSize = $"{dsSize - freed:0} Bytes";

                    _logger.Debug($"Freed {sFreed} of memory. Size is now: {sSize}.");
                }
            }
        }

        private List<object> _findDataSetsInDB()
        {
            var dataSets = new List<Object>();
            // Builds a new list on every call, filled by the root set's FlattenDataSetHierarchy.
            _topLevelDataSet.FlattenDataSetHierarchy(dataSets, true);
            return dataSets;
        }

    }
}
