#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using galverex.CollectionExtensions;
using galverex.Log;

#endregion

namespace galverex.IO.Stream
{
    using galverex.Collections;

    /// <summary>
    ///     Base class for giving asynchronous receiving of custom object streams. This class should
    ///     be derived to handle a specific stream of object. An object needs to be implemented
    ///     derived from in general-type argument to return typed objects from the input stream.
    /// </summary>
    /// <typeparam name="T">The desired type of object that should asynchronously by received.</typeparam>
    public abstract class AsyncObjectStreamReader<T> : IDisposable
    {
        /// <summary>
        /// Half-open byte range within the processor's accumulated buffer: StartPosition is
        /// inclusive, EndPositon exclusive, so Range(0, 5) covers 5 bytes.
        /// </summary>
        protected struct Range
        {
            public Range(int start, int end)
            {
                StartPosition = start;
                EndPositon = end;
            }

            public int StartPosition { get; set; }

            public int EndPositon { get; set; }

            public int Length => EndPositon - StartPosition;
        }

        #region private properties

        private static readonly Logger _logger = new Logger(typeof(AsyncObjectStreamReader<T>).Name);
        /// <summary>
        /// Default used only when Init is never called; Init overwrites it with the caller's size.
        /// </summary>
        private int _rcvBufferSize = 1024 * 32; // 32 KB
        private AsyncActionBuffer<T> _objectBuffer;
        private Queue<byte[]> _rawInputBuffer = new Queue<byte[]>();
        private System.IO.Stream _inputStream;
        private Thread _readerThread;
        private Thread _processorThread;
        private volatile bool _isReaderRunning;
        private volatile bool _isProcessorRunning;

        // thrad to fire events asynchroniously
        private AsyncActionBuffer<Tuple<EventHandler<EventArgs>, EventArgs>> _asyncEventBuffer;

        /// <summary>
        /// Both gates start closed (non-signalled), so threads created in Start block until Start
        /// sets them.
        /// </summary>
        private EventWaitHandle _blockReader = new EventWaitHandle(false, EventResetMode.ManualReset);
        private EventWaitHandle _blockProcessor = new EventWaitHandle(false, EventResetMode.ManualReset);

        #endregion

        #region thread functions

        private void Read()
        {
            try
            {
                var buffer = new byte[_rcvBufferSize];
                int numberOfReceivedBytes = 0;
                // WaitOne blocks while paused; the running flag is checked after waking so Dispose
                // can release the gate and let the loop end.
                while (_blockReader.WaitOne() && _isReaderRunning)
                {
                    numberOfReceivedBytes = 0;

                    try
                    {
                        // read the incoming data
                        var sw = new System.Diagnostics.Stopwatch();
                        sw.Start();
                        // Reads at most _rcvBufferSize bytes; the same buffer is reused, so only
                        // the first numberOfReceivedBytes are valid.
                        numberOfReceivedBytes = _inputStream.Read(buffer, 0, _rcvBufferSize);
                        sw.Stop();
                        // A read of zero bytes that did not run into the timeout means the connection has been closed
                        if (numberOfReceivedBytes == 0)
                        {
                            // A zero-byte read that returned well before half the timeout (or with
                            // no timeout) is treated as a closed connection; a slower empty read
                            // counts as an expired timeout and the loop just continues.
                            if (_inputStream.ReadTimeout < 0 || sw.ElapsedMilliseconds < _inputStream.ReadTimeout / 2)
                                throw new SocketException(-1);
                        }
                    }
                    catch (IOException)
                    {
                        // Fix for pause-reading of blocking-Mode
                        PauseReader(true);
                        // The reader pauses itself first, so it does not spin on a dead stream
                        // while ConnectionLost is delivered on the event thread.
                        _asyncEventBuffer.Push(
                            new Tuple<EventHandler<EventArgs>, EventArgs>(ConnectionLost,
                                                                          EventArgs.Empty));
                    }
                    catch (SocketException)
                    {
                        // Fix for pause-reading of blocking-Mode
                        PauseReader(true);
                        _asyncEventBuffer.Push(
                            new Tuple<EventHandler<EventArgs>, EventArgs>(ConnectionLost,
                                                                          EventArgs.Empty));
                    }

                    // Bytes are copied out because the receive buffer is overwritten by the next
                    // Read.
                    if (numberOfReceivedBytes > 0)
                    {
                        // Extract data
                        byte[] rawInput = buffer.Take(numberOfReceivedBytes).ToArray();

                        // The enqueue and pulse happen under the same lock that Process waits on,
                        // so no wake-up is lost.
                        lock (_rawInputBuffer)
                        {
                            // queue raw input
                            _rawInputBuffer.Enqueue(rawInput);
                            // Pulse raw input buffer
                            Monitor.PulseAll(_rawInputBuffer);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // because of socket close(), handel the exception internally
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception in ReaderThread", LogItemCategory.PROGRAMMER);
                _asyncEventBuffer.Push(
                    new Tuple<EventHandler<EventArgs>, EventArgs>(StreamError, EventArgs.Empty));
            }
            finally
            {
                _logger.Debug("ReaderThread finished");
            }
        }

        /// <summary>
        /// Accumulates raw chunks and repeatedly asks LocateMatch for complete objects; bytes left
        /// after the last match stay in the buffer for the next chunk.
        /// </summary>
        private void Process()
        {
            try
            {
                // catch the non null bytes of transfered bytes
                var buffer = new List<byte>();
                Range[] ranges = null;
                while (_blockProcessor.WaitOne() && _isProcessorRunning)
                {
                    // A new chunk is pulled only when the previous pass found nothing, so a buffer
                    // holding several objects is drained before blocking again.
                    if ((ranges == null || ranges.Length == 0))
                    {
                        lock (_rawInputBuffer)
                        {
                            while (_rawInputBuffer.Count == 0)
                            {
                                // Checked inside the wait loop so Dispose's PulseAll can end the
                                // thread even with an empty queue.
                                if (!_isProcessorRunning) return;
                                Monitor.Wait(_rawInputBuffer);
                            }
                            buffer.AddRange(_rawInputBuffer.Dequeue());
                        }
                    }

                    try
                    {
                        // If LocateMatch throws, ranges is cleared and the next chunk is awaited.
                        ranges = LocateMatch(buffer.ToArray());
                    }
                    catch (Exception e)
                    {
                        ranges = null;
                        _logger.Error(e, "LocateMatch throw an exception...ignoring!", LogItemCategory.PROGRAMMER);
                    }
                    if (ranges != null)
                    {
                        // extract Object
                        int removed = 0;
                        foreach (Range range in ranges)
                        {
                            // An empty or inverted range discards the bytes before StartPosition
                            // without producing an object.
                            if (range.EndPositon <= range.StartPosition)
                            {
                                // remove cr lf from stream
                                buffer.RemoveRange(0, range.StartPosition - removed);
                                removed = range.StartPosition;
                            }
                            else
                            {
                                // Positions are relative to the original buffer start, and each
                                // range removes bytes from the front, so positions are shifted by
                                // the number of bytes already removed.
                                List<byte> rawInput = buffer.Cut<byte, List<byte>>(range.StartPosition - removed, range.Length);
                                try
                                {
                                    // delegate cutout to Object Observers
                                    var rcvObj = ParseRawInputData(rawInput.ToArray());
                                    // Objects are handed to a separate buffer so ObjectReceived
                                    // handlers run off the processor thread.
                                    _objectBuffer.Push(rcvObj);
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e, "Stream parsing error", LogItemCategory.PROGRAMMER);

#pragma warning disable CS0618 // Type or member is obsolete
                                    ParseError?.Invoke(this, EventArgs.Empty);
#pragma warning restore CS0618 // Type or member is obsolete
                                }

                                // remove current item from stream
                                buffer.RemoveRange(0, range.EndPositon - removed);
                                removed = range.EndPositon;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception in ProcessorThread", LogItemCategory.PROGRAMMER);
            }
            finally
            {
                _logger.Debug("ProcessorThread finished.");
            }
        }

        #endregion

        #region public methods

        /// <summary>
        ///     Implementation of the match locating algorithem
        /// </summary>
        /// <param name="rawInput">The unchecked input data</param>
        /// <returns>The ranges of the objects found in the given input, or null if there are none</returns>
        protected abstract Range[] LocateMatch(byte[] rawInput);

        /// <summary>
        /// Converts exactly one cut-out range into an object; an exception here is logged, raises
        /// ParseError, and the bytes are still dropped.
        /// </summary>
        protected abstract T ParseRawInputData(byte[] cutInput);

        #endregion

        #region control methods

        /// <summary>Initializes a new instance of the <see cref="AsyncObjectStreamReader{T}" /> class. Call <see cref="Init"/> before starting it.</summary>
        public AsyncObjectStreamReader()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="AsyncObjectStreamReader{T}" /> class.</summary>
        /// <param name="inputStream">The input stream, to read from.</param>
        /// <param name="rcvBufferSize">Size of the rcv buffer.</param>
        public AsyncObjectStreamReader(System.IO.Stream inputStream, int rcvBufferSize)
        {
            Init(inputStream, rcvBufferSize);
        }

        /// <summary>
        /// Must be called before Start; it creates the event and object dispatch buffers that the
        /// threads use.
        /// </summary>
        public void Init(System.IO.Stream inputStream, int rcvBufferSize)
        {
            _asyncEventBuffer = new AsyncActionBuffer<Tuple<EventHandler<EventArgs>, EventArgs>>(OnNewEvent);
            _rcvBufferSize = rcvBufferSize;
            _inputStream = inputStream;
            _objectBuffer = new AsyncActionBuffer<T>(OnObjectReceived);
        }

        private void OnNewEvent(Tuple<EventHandler<EventArgs>, EventArgs> eventToFire)
        {
            EventHandler<EventArgs> solution = eventToFire.Value1;
            if (solution == null) return;
            solution(this, eventToFire.Value2);
        }

        /// <summary>Starts the reader/processor threads using the current data.
        /// If threads already running nothing happens. Use <see cref="Pause"/>/<see cref="Start"/> to start them inpause mode.</summary>
        public void Start()
        {
            // Threads are created once; a second Start only reopens the pause gates.
            if (_readerThread == null)
            {
                _isReaderRunning = true;
                _readerThread = new Thread(Read)
                {
                    IsBackground = true
                };
                _readerThread.Start();
            }

            if (_processorThread == null)
            {
                _isProcessorRunning = true;
                _processorThread = new Thread(Process)
                {
                    IsBackground = true
                };
                _processorThread.Start();
            }

            // start thread paused = false
            _blockProcessor.Set();
            _blockReader.Set();
        }

        /// <summary>Pauses the Reader/Processor threads depending on the given parameters. Its NOT possible to modifie the input- or rcvBufferSize while its pause mode!</summary>
        /// <param name="reader">if set to <c>true</c> pause the reader thread[reader-thread stops to receive data from the input stream].</param>
        /// <param name="processor">if set to <c>true</c> pause the processor thread [processor-thread stops to proccess of raw input data].</param>
        /// <exception cref="SystemException">When Calling with no Start implicit called before.</exception>
        public void Pause(bool reader, bool processor)
        {
            PauseReader(reader);
            PauseProcessor(processor);
        }

        /// <summary>
        /// Pauses the reader thread depending on the given parameters. Its NOT possible to modifie the inputbuffer rcvBufferSize while its pause mode!
        /// </summary>
        /// <param name="reader">if set to <c>true</c> pause the reader thread[reader-thread stops to receive data from the input stream].</param>
        /// <exception cref="SystemException">When Calling with no Start implicit called before.</exception>
        public void PauseReader(bool reader)
        {
            // Pausing before Start throws because the thread field is still null.
            if (_readerThread == null) throw new SystemException("Reader not started. Use Start first.");

            // After Dispose the wait handles are null, so a late PauseReader(true) from the
            // reader's catch path must return here.
            if (_isDisposed) // fix for when the reader thread active by EWH but the fd is already been closed
                return;

            if (reader)
            {
                _blockReader.Reset();
                _logger.Debug("Pausing reader thread.");
            }
            else
            {
                _blockReader.Set();
                _logger.Debug("Resuming reader thread.");
            }
        }

        /// <summary>
        /// Pauses the processor thread depending on the given parameters. Its NOT possible to modifie the inputbuffer rcvBufferSize while its pause mode!
        /// </summary>
        /// <param name="processor">if set to <c>true</c> pause the processor thread [processor-thread stops to proccess of raw input data].</param>
        /// <exception cref="SystemException">When Calling with no Start implicit called before.</exception>
        public void PauseProcessor(bool processor)
        {
            if (_processorThread == null) throw new SystemException("Processor not started. Use Start first.");

            if (_isDisposed) // fix for when the reader thread active by EWH but the fd is already been closed
                return;

            if (processor)
            {
                _blockProcessor.Reset();
                _logger.Debug("Pausing processing thread.");
            }
            else
            {
                _blockProcessor.Set();
                _logger.Debug("Resuming processing thread.");
            }
        }

        #endregion

        #region IDisposable Members

        private bool _isDisposed;

        /// <summary>
        ///     Release all resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose runs once; the second call would find null handles.
            if (_isDisposed) return;
            _isDisposed = true;

            // dispose reader thread
            _logger.Debug("Disposing reader thread...");
            if (_readerThread != null)
            {
                // shutdown thread
                _isReaderRunning = false;
                // The gate is opened so a paused reader wakes, sees the cleared flag and exits
                // before Join; a reader blocked inside Read still holds Join until the stream
                // returns or is closed.
                _blockReader.Set();
                // wait for thread to finish
                _readerThread.Join();
            }

            _logger.Debug("Reader thread disposed");

            // dispose processor thread
            _logger.Debug("Processor reader thread...");
            if (_processorThread != null)
            {
                _isProcessorRunning = false;
                // notify processor if he waits that he is looped in vain
                lock (_rawInputBuffer)
                {
                    // Wakes a processor waiting for data so it sees the cleared flag; setting the
                    // gate covers the paused case.
                    Monitor.PulseAll(_rawInputBuffer);
                }
                _blockProcessor.Set();
                _processorThread.Join();
            }
            _logger.Debug("Processor thread disposed");

            // dispose object buffer
            _logger.Debug("Disposing ObjectBuffer...");
            if (_objectBuffer != null)
            {
                _objectBuffer.Kill();
            }
            _logger.Debug("Object Buffer disposed");

            // after this line each access on disposed objects returns nullpointerreferenceexception
            _readerThread = null;
            _processorThread = null;
            // Handles and buffers are nulled only after both threads are joined, because the
            // threads dereference them.
            _blockProcessor = null;
            _blockReader = null;
            _rawInputBuffer = null;
            _objectBuffer = null;

            StreamError = null;
        }

        #endregion

        #region events

        /// <summary>
        /// This event is kept only to maintain compatibility with former versions; it is invoked when raw input data could not be parsed.
        /// </summary>
        [Obsolete]
        public event EventHandler ParseError;

        /// <summary>Gets invoked when exceptions occures in the underlaying reader thread.</summary>
        public event EventHandler<EventArgs> StreamError;

        /// <summary>
        ///     Occures when a Raw Input data string could be extracted into a object.
        /// </summary>
        public event EventHandler<SingelObjectEventArgs<T>> ObjectReceived;

        /// <summary>Occures when the underlying network connection has been lost.</summary>
        public event EventHandler<EventArgs> ConnectionLost;

        /// <summary>
        /// Runs on the object buffer's thread, not the processor thread.
        /// </summary>
        protected virtual void OnObjectReceived(T rcvObj)
        {
            ObjectReceived?.Invoke(this, new SingelObjectEventArgs<T>(rcvObj));
        }

        #endregion
    }
}
