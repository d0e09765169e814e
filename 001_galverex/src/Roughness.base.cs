using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace galverex
{
    public delegate void EventHandler<TSender, TEventArgs>(TSender source, TEventArgs e);

    public interface IObjectFactory
    {
        object CreateInstance(Type type, params object[] args);
    }

	internal interface IHighResClock
	{
		DateTime UtcNow { get; }
		DateTime Now { get; }
	}
}

namespace galverex.Delegates
{
    public delegate void ActionRef<T1>(ref T1 arg1);
}

namespace galverex.Drawing
{
    /// <summary>
    /// Flags type; Center and PreserveAspectRatio can be combined into one value as 0x3.
    /// </summary>
    [Flags]
    public enum ImageDrawMode
    {
        Center = 0x1,
        PreserveAspectRatio = 0x2,
    }
}

namespace galverex.DataProtection
{
    public interface IDataProtector
    {
        /// <summary>
        /// The iv argument is optional; passing null leaves the choice of initialization vector to
        /// the implementer.
        /// </summary>
        byte[] Protect(byte[] plaintext, byte[] iv = null);
        /// <summary>
        /// Needs the same iv that Protect was given, or null if Protect got null.
        /// </summary>
        byte[] Unprotect(byte[] ciphertext, byte[] iv = null);
    }
}

namespace galverex.Events
{
    public enum CallbackThread
    {
        /// <summary>
        /// Member name is spelled as it stands; renaming it breaks callers that use the default
        /// value of Subscribe.
        /// </summary>
        Backgrond,
        Current
    }

    public enum EventHandlerPriority
    {
        High,
        Normal,
        Low
    }

    public interface IEventHub
    {
        /// <summary>
        /// Returns a bool instead of throwing, so a caller can tell whether the handler was
        /// registered.
        /// </summary>
        bool Subscribe<T>(Action<T> handler, CallbackThread callbackThread = CallbackThread.Backgrond, EventHandlerPriority priority = EventHandlerPriority.Normal) where T : IEvent;
        bool Subscribe<T>(Action<T> handler, SynchronizationContext synchronizationContext, EventHandlerPriority priority = EventHandlerPriority.Normal) where T : IEvent;
        bool Subscribe<T>(Func<T, System.Threading.Tasks.Task> asyncHandler, CallbackThread callbackThread = CallbackThread.Backgrond, EventHandlerPriority priority = EventHandlerPriority.Normal) where T : IEvent;
        bool Subscribe<T>(Func<T, System.Threading.Tasks.Task> asyncHandle, SynchronizationContext synchronizationContext, EventHandlerPriority priority = EventHandlerPriority.Normal) where T : IEvent;
        bool Unsubscribe<T>(Action<T> handler) where T : IEvent;
        bool Unsubscribe<T>(Func<T, System.Threading.Tasks.Task> asyncHandler) where T : IEvent;
        /// <summary>
        /// Returns a Task, so the caller can await delivery to handlers, including asynchronous
        /// ones.
        /// </summary>
        System.Threading.Tasks.Task PublishAsync<T>(T @event) where T : IEvent;
    }
}

namespace galverex.IO.DataSets
{
    /// <summary>
    /// Enumerating the data set yields its keys as strings, not the items.
    /// </summary>
    public interface IDataSet<T> : IDisposable, System.Collections.Generic.IEnumerable<string>
	{
        event EventHandler<Collections.Adaptors.ItemEventArgs<DataSetItem<T>>> ItemAdded;
        event EventHandler<Collections.Adaptors.ItemChangedEventArgs<DataSetItem<T>>> ItemRenamed;
        event EventHandler<Collections.Adaptors.ItemEventArgs<DataSetItem<T>>> ItemDeleted;
        event EventHandler<Collections.Adaptors.ItemEventArgs<DataSetItem<T>>> ItemChanged;

		void Init();

		string Address { get; }
        string Name { get; }
#pragma warning disable CA1720 // Type name contains type name
#pragma warning disable CS0108
        long Size { get; }
#pragma warning restore CS0108
#pragma warning restore CA1720 // Type name contains type name
        int Count { get; }
		bool IsAbsoluteAddressing { get; }

		bool ContainsKey(string key);
        T GetValue(string key);
		/// <summary>
		/// With recursive false only the top level is filtered.
		/// </summary>
		IDataSet<T> FilterItems(Predicate<DataSetItem<T>> predicate, bool recursive = false);

		DataSetItem<T> GetItem(string key);
        IEnumerable<DataSetItem<T>> Items {	get; }

		void AddItem(string key, T item);
		void AddItem(T item);
		void UpdateItem(string key, T item);
        void RemoveItem(string key);
	}
}

namespace galverex.IO.Resources
{
    public interface IResourceExtractable
    {
        IEnumerable<ResourceExtractInfo> GetResourcesToExtract();
    }
}

namespace galverex.IO.Xml
{
    public interface ICustomXml
    {
        void SerializeCustomXML(XmlElement node);
    }
}

namespace galverex.Log
{
    #region LogLevel
    /// <summary>
    /// Log level s
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Order matters: members rise in severity, so a level compares below every level after it
        /// and _6_None is the highest.
        /// </summary>
        _0_All,
        _1_Debug,
        _2_Info,
        _3_Measurement,
        _4_Warning,
        _5_Error,
        _6_None
    }
    #endregion

    #region LogItemCategory
    /// <summary>
    /// Log item category
    /// </summary>
    public enum LogItemCategory
    {
        PROGRAMMER = 0,
        USER = 1,
        USER_GUI = 2,
        Exception = 3
    }
    #endregion

    #region ILogger
    /// <summary>
    /// Interface for Logger implementations
    /// </summary>
    public interface ILogger : IDisposable
    {
        #region Mehtods

        /// <summary>
        /// Something that shold be OK for programming but has no meaning to the USER
        /// </summary>
        /// <param name="msg"></param>
        void Debug(object msg);

        /// <summary>
        /// Messages the USER wants to know
        /// </summary>
        /// <param name="msg"></param>
        void Info(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER);
        void Warning(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER);
        void Error(object msg, LogItemCategory category = LogItemCategory.PROGRAMMER);

        void Error(Exception ex, LogItemCategory category = LogItemCategory.PROGRAMMER);
        void Warning(Exception ex, LogItemCategory category = LogItemCategory.PROGRAMMER);
        void Error(Exception ex, string startMessage, LogItemCategory category = LogItemCategory.PROGRAMMER);
        void Warning(Exception ex, string startMessage, LogItemCategory category = LogItemCategory.PROGRAMMER);

        /// <summary>
        /// Something that shold be OK for programming but has no meaning to the USER
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="tag"></param>
        void Debug(object msg, string tag);

        /// <summary>
        /// Messages the USER wants to know
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="tag"></param>
        void Info(object msg, string tag);
        void Warning(object msg, string tag);
        void Error(object msg, string tag);
        void Error(Exception ex, string tag, string startMessage);
        void Warning(Exception ex, string tag, string startMessage);

        void Info(object msg, ConsoleColor color);

        /// <summary>
        /// Logs a BookMark.
        /// BookMarks are Messages referencing a Position in a File where some ExtraInformation is Stored
        /// </summary>
        /// <param name="bm"></param>
        void LogBookMark(BookMark bm);

        /// <summary>
        /// Creates a new BookMark for specified File. 
        /// A File is opened where a Block is saved. 
        /// The Bookmark has a Reference to the FileName and the Position in File.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="maxSize"></param>
        /// <param name="logLevel"></param>
        BookMark CreateBookmark(string name, int maxSize, LogLevel logLevel);

        #endregion

        #region Properties

        /// <summary>
        /// Messages below this level are skipped for this logger; _0_All lets everything through
        /// and _6_None blocks all.
        /// </summary>
        LogLevel IndividualLogLevel { get; set; }
        String Prefix { get; set; }
        String Suffix { get; set; }

        #endregion
    }
    #endregion
}

namespace galverex.Model
{
    public interface IName
    {
        string Name { get; }
    }

    public interface IReadOnly
    {
        bool IsReadOnly { get; set; }
    }
}

namespace galverex.Repeater
{
	/// <summary>
	/// Defines the behavior of a IRepeater if an exception occures during the list's loop
	/// </summary>
	/// <remarks>
	/// <para>Several exceptions occured during one loop cycle --> IsRecordInsertError = true.
	/// In the case of Repeater.LoopExceptions<see cref="Repeater.LoopExceptions"/> throws an exception the following behaviors are possible:
	/// </para>
	/// </remarks>
	public enum ExceptionBehavior
	{
		/// <summary>
		/// Sums up the ecxeptions and throws a multiple exception of all the exceptions occured during the loop
		/// </summary>
		ThrowMultipleException,

		/// <summary>
		/// Only the first exception that occured during the loop is thrown
		/// </summary>
		ThrowFirstException,

		/// <summary>
		/// Only the last exception that occured during the loop is thrown
		/// </summary>
		ThrowLastException,

		/// <summary>
		/// No exception is thrown
		/// </summary>
		/// <remarks>
		/// Also no exception is written to log, this is the responsability of the recordset.
		/// </remarks>
		DoNotThrowExceptions
	}
}

namespace galverex.Storage2D
{
    using galverex.Maths.Integer;

	/// <summary>
	/// Elements can be reached by row and column or by one flat index; Size is the total count of
	/// elements.
	/// </summary>
	public interface IStorage2D<T> : System.Collections.Generic.IEnumerable<T>, ICloneable
	{
		T this[int row, int col]{ get; set; }
		IEnumerable<T> this[Range rows, Range cols] { get; set; }
		T this[int index] { get; set; }
		IEnumerable<T> Row(int row);
		IEnumerable<T> Column(int col);
        Storage2D.Storage2DAdaptor<T> RowAdaptor(int row);
        Storage2D.Storage2DAdaptor<T> ColumnAdaptor(int col);
        int Rows { get; }
		int Cols { get; }
		int Size { get; }

		void Transpose();

		void FlipLR();
		void FlipUD();

		void Set(Func<int, int, T> fun);
		void Set(Func<T, T> fun);
		void Set(IEnumerable<T> vals);
	}
}

namespace galverex.StringManipulations
{
    public static class RegexPatterns
    {
        public const string IpAddress = @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
        /// <summary>
        /// Matches "COM" followed by one to three digits, such as "COM3" or "COM123", but not
        /// "COM1234".
        /// </summary>
        public const string ComPort = @"^COM\d{1,3}$";
    }

}

namespace galverex.Translator
{
	public enum Language
	{
		Unknown = 0,
		English,
		German,
	}
}

namespace galverex.Geometry
{
	/// <summary>
	/// Single axes are distinct bits, so combined members such as XYZ = 1|2|4 = 7 are plain unions
	/// of them.
	/// </summary>
	[Flags]
	public enum AxisName
	{
		NO_AXIS = 0,
		X = 1,
		Y = 2,
		Z = 4,
		ROT_X = 8,
		ROT_Y = 16,
		ROT_Z = 32,
		/// <summary>
		/// Not part of ALL, so ALL (63) leaves X_SLAVE (64) out.
		/// </summary>
		X_SLAVE = 64,

		XYZ = X | Y | Z,
		XYZRotZ = X | Y | Z | ROT_Z,
		XY = X | Y,
		XZ = X | Z,
		YZ = Y | Z,
		RxRyRz = ROT_X | ROT_Y | ROT_Z,
		ALL = X | Y | Z | ROT_X | ROT_Y | ROT_Z,
	}

	/// <summary>
	/// The axes argument may name several axes at once, since AxisName is a flags type.
	/// </summary>
	public delegate Coordinate CoordinateGetter(AxisName axes);
}
