#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using galverex.Log;

#endregion

namespace galverex.IO.Stream
{
    using galverex.Collections;

    /// <summary>
    /// Two-stage pipeline: Push queues objects, the converter thread turns them into bytes, and the
    /// writer thread sends them in chunks no larger than the send buffer size.
    /// </summary>
    public abstract class AsyncObjectStreamWriter<T> : IDisposable
    {
        private System.IO.Stream _outputStream;
        private readonly Queue<T> _objectBuffer = new Queue<T>();
        private readonly Queue<byte[]> _writerBuffer = new Queue<byte[]>();
        private int _sendBufferSize = 1024 * 32; // 32kb
        private readonly Logger _logger = new Logger(typeof(AsyncObjectStreamWriter<T>).Name);
        private Thread _converterThread;
        private Thread _writerThread;
        private volatile bool _isWriterRunning;
        private volatile bool _isConverterRunning;

        private EventWaitHandle _blockWriter = new EventWaitHandle(false, EventResetMode.ManualReset);
        private EventWaitHandle _blockConverter = new EventWaitHandle(false, EventResetMode.ManualReset);

        // thrad to fire events asynchroniously
        private AsyncActionBuffer<Tuple<EventHandler<EventArgs>, EventArgs>> _asyncEventBuffer;

        #region control methods

        /// <summary>Initializes now instance of the object stream writer</summary>
        protected AsyncObjectStreamWriter()
        {
        }

        /// <summary>Initializes the object stream writer</summary>
        /// <param name="outputStream">The output stream, to write in.</param>
        /// <param name="sendBufferSize">Size of the send buffer.</param>
        protected AsyncObjectStreamWriter(System.IO.Stream outputStream, int sendBufferSize)
        {
            Init(outputStream, sendBufferSize);
        }

        /// <summary>Inits the <see cref="AsyncObjectStreamWriter{T}" /> with be sendBuffer-size and the output-stream.</summary>
        /// <param name="outputStream">The output stream, to send to.</param>
        /// <param name="sendBufferSize">Size of the send buffer.</param>
        public void Init(System.IO.Stream outputStream, int sendBufferSize)
        {
            _asyncEventBuffer = new AsyncActionBuffer<Tuple<EventHandler<EventArgs>, EventArgs>>(OnNewEvent);
            _sendBufferSize = sendBufferSize;
            _outputStream = outputStream;
        }

        private void OnNewEvent(Tuple<EventHandler<EventArgs>, EventArgs> eventToFire)
        {
            EventHandler<EventArgs> solution = eventToFire.Value1;
            if (solution == null) return;
            solution(this, eventToFire.Value2);
        }

        /// <summary>
        ///     Start the writer/converter threads using the current data. Note: If threads already running nothing happens. Use <see cref="Pause"/>/<see cref="Start"/> to start them inpause mode.
        /// </summary>
        public void Start()
        {
            if (_writerThread == null)
            {
                _isWriterRunning = true;
                _writerThread = new Thread(Writer)
                {
                    IsBackground = true
                };
                _writerThread.Start();
            }

            if (_converterThread == null)
            {
                _isConverterRunning = true;
                _converterThread = new Thread(ConverterInternal)
                {
                    IsBackground = true
                };
                _converterThread.Start();
            }

            // start pause=false
            _blockWriter.Set();
            _blockConverter.Set();
        }

        /// <summary>Pauses the Writer/Converter threads depending on the given parameters. Its NOT possible to modifie the output- or sendBufferSize while its pause mode!</summary>
        /// <param name="writer">if set to <c>true</c> pause the writer thread[writer-thread stops to send data to the output stream].</param>
        /// <param name="converter">if set to <c>true</c> pause the comverter thread [converter-thread stops to convert custom objects to byte-streams].</param>
        /// <exception cref="SystemException">When Calling with no Start implicit called before.</exception>
        public void Pause(bool writer, bool converter)
        {
            PauseWriter(writer);
            PauseConverter(converter);
        }

        /// <summary>
        /// Pauses the writer thread depending on the given parameters. Its NOT possible to modifie the outputbuffer sendBufferSize while its pause mode!
        /// </summary>
        /// <param name="writer">if set to <c>true</c> pause the writer thread[writer-thread stops to send data to the output stream].</param>
        /// <exception cref="SystemException">When Calling with no Start implicit called before.</exception>
        public void PauseWriter(bool writer)
        {
            if (_writerThread == null) throw new SystemException("Reader not started. Use Start first.");

            if (_isDisposed) // fix for when the reader thread active by EWH but the fd is already been closed
                return;

            if (writer)
            {
                _blockWriter.Reset();
                _logger.Debug("Pausing writer thread.");
            }
            else
            {
                _blockWriter.Set();
                _logger.Debug("Resuming writer thread.");
            }
        }

        /// <summary>
        /// Pauses the converter thread depending on the given parameters. Its NOT possible to modifie the outputbuffer sendBufferSize while its pause mode!
        /// </summary>
        /// <param name="converter">if set to <c>true</c> pause the comverter thread [converter-thread stops to convert custom objects to byte-streams].</param>
        /// <exception cref="SystemException">When Calling with no Start implicit called before.</exception>
        public void PauseConverter(bool converter)
        {
            if (_converterThread == null) throw new SystemException("Converter not started. Use Start first.");

            if (_isDisposed) // fix for when the reader thread active by EWH but the fd is already been closed
                return;

            if (converter)
            {
                _blockConverter.Reset();
                _logger.Debug("Pausing converter thread.");
            }
            else
            {
                _blockConverter.Set();
                _logger.Debug("Resuming converter thread.");
            }
        }

        #endregion

        #region threadfunctions

        /// <summary>
        /// Can be called before Start; objects wait in the queue until the converter runs.
        /// </summary>
        public void Push(T obj)
        {
            lock (_objectBuffer)
            {
                _objectBuffer.Enqueue(obj);
                Monitor.PulseAll(_objectBuffer);
            }
        }

        /// <summary>Implements the actual packet sending process. Note that once it started it stops only if a network error occured. If you want to stop it earlier please Dispose the instance.</summary>
        private void Writer()
        {
            try
            {
                while (_blockWriter.WaitOne() && _isWriterRunning)
                {
                    byte[] currentPacketData;
                    lock (_writerBuffer)
                    {
                        while (_writerBuffer.Count == 0)
                        {
                            if (!_isWriterRunning) return;
                            Monitor.Wait(_writerBuffer);
                        }
                        currentPacketData = _writerBuffer.Dequeue();
                    }

                    int remainingBytesToSend = currentPacketData.Length;
                    int bytesSent = 0;

                    // Sends one packet in pieces; for a 70,000-byte packet and a 32,768-byte
                    // buffer: 32,768 + 32,768 + 4,464.
                    while (remainingBytesToSend > 0)
                    {
                        var bytesToSendInCurrentBuffer = Math.Min(remainingBytesToSend, _sendBufferSize);
                        try
                        {
                            _outputStream.Write(currentPacketData, bytesSent, bytesToSendInCurrentBuffer);
                            // Flush after every piece pushes each chunk to the stream before the
                            // next is written.
                            _outputStream.Flush();
                            bytesSent += bytesToSendInCurrentBuffer;
                            remainingBytesToSend -= bytesToSendInCurrentBuffer;
                        }
                        catch (IOException)
                        {
                            PauseWriter(true);
                            _asyncEventBuffer.Push(
                                new Tuple<EventHandler<EventArgs>, EventArgs>(ConnectionLost,
                                                                              EventArgs.Empty));
                            // The rest of this packet is dropped; the writer is paused and the
                            // next packet is taken after resume.
                            break;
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
                _logger.Error(e, "Exception in WriterThread", LogItemCategory.PROGRAMMER);
                _asyncEventBuffer.Push(
                    new Tuple<EventHandler<EventArgs>, EventArgs>(StreamError, EventArgs.Empty));
            }
            finally
            {
                _logger.Debug("WriterThread finished.");
            }
        }

        /// <summary>Converts the queued objects to byte-streams and hands them over to the writer thread.</summary>
        private void ConverterInternal()
        {
            try
            {
                while (_blockConverter.WaitOne() && _isConverterRunning)
                {
                    T currentPacket;
                    lock (_objectBuffer)
                    {
                        while (_objectBuffer.Count == 0)
                        {
                            if (!_isConverterRunning) return;
                            Monitor.Wait(_objectBuffer);
                        }
                        currentPacket = _objectBuffer.Dequeue();
                    }
                    // Convert runs outside the lock so Push is not blocked by slow conversion; an
                    // exception from Convert ends the converter thread.
                    var data = Convert(currentPacket);

                    // enqueue data to WriterThread
                    lock (_writerBuffer)
                    {
                        _writerBuffer.Enqueue(data);
                        Monitor.PulseAll(_writerBuffer);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception in ConverterThread", LogItemCategory.PROGRAMMER);
            }
            finally
            {
                _logger.Debug("ConverterThread finished.");
            }
        }

        #endregion

        protected abstract byte[] Convert(T obj);

        #region IDisposable Members

        private bool _isDisposed;

        /// <summary>
        ///     Dispose the object.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                //
                // Dispose Converter
                //
                _logger.Debug("Disposing converter thread...");
                if (_converterThread != null)
                {
                    // stop thread
                    _isConverterRunning = false;
                    // Converter is stopped first so it adds nothing to the writer queue after the
                    // writer is shut down.
                    lock (_objectBuffer)
                    {
                        Monitor.PulseAll(_objectBuffer);
                    }
                    _blockConverter.Set(); // fix for when the Converter thread active by EWH but the fd is already been closed
                    // wait for thread to finish
                    _converterThread.Join();
                }

                _logger.Debug("Converter thread disposed");

                //
                // Dispose Writer
                //
                _logger.Debug("Disposing writer thread...");
                if (_writerThread != null)
                {
                    // stop thread
                    _isWriterRunning = false;
                    lock (_writerBuffer)
                    {
                        Monitor.PulseAll(_writerBuffer);
                    }
                    _blockWriter.Set(); // fix for when the writer thread active by EWH but the fd is already been closed
                    //wait for thread to finish
                    _writerThread.Join();
                }

                _logger.Debug("Writer thread disposed");

                StreamError = null;

                _blockWriter = null;
                _writerThread = null;

                _blockConverter = null;
                _converterThread = null;

                _logger.Debug("Disposing asyncEventBuffer thread...");
                // Objects still queued in either buffer are not sent once the threads have
                // stopped.
                _asyncEventBuffer.Kill();
                _logger.Debug("asyncEventBuffer disposed");
                _asyncEventBuffer = null;
            }
        }

        #endregion

        #region events

        /// <summary>Gets invoked when a network error occures.</summary>
        public event EventHandler<EventArgs> StreamError;

        /// <summary>
        /// Gets invoked when the output connection has been lost.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionLost;

        #endregion
    }
}
