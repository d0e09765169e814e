/*
 * Runs a work delegate on its own named thread, catching and logging exceptions from the work and
 * reporting success or failure to optional handlers that are raised asynchronously through
 * BeginInvoke. Start launches the thread, and Join waits on a finished handle that is set after
 * each pass. With LoopMode on, the thread stays alive between passes: after each pass it signals
 * the start handle and sleeps on the run handle until the next Start wakes it. Start in turn waits
 * on the start handle, so passes do not overlap. The generic subclasses repeat the same loop for
 * work that returns a result, or that takes a parameter handed over by Start(T).
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using galverex.Events;
using galverex.Log;

namespace galverex.Threading
{

    /// <summary>
    /// Carries no data; the base class raises it after a pass whose work returned without throwing.
    /// </summary>
    public class ThreadFinishedEventArgs : EventArgs { }

    /// <summary>
    /// Passes the value that a result-returning pass produced to the finished handler of
    /// SafeThread&lt;TResult&gt; and SafeThread&lt;T, TResult&gt;.
    /// </summary>
    public class ThreadFinishedEventArgs<T> : EventArgs
    {
        public ThreadFinishedEventArgs(T result)
        {
            this.Result = result;
        }

        public T Result { get; }
    }



    public class SafeThread
    {


        /// <summary>
        /// Named after the runtime type and suffixed with the thread name, so log lines from
        /// subclasses and from different threads can be told apart.
        /// </summary>
        protected readonly Logger _logger;

        /// <summary>
        /// The thread reads this at the end of each pass, so switching it on or off takes effect at
        /// the next loop check.
        /// </summary>
        public bool LoopMode 
        {
            get
            {
                return _loopMode;
            }
            set
            {
                lock (_mutex)
                {
                    // On a false-to-true switch the thread becomes a background thread, so a loop
                    // parked on the run handle does not keep the process alive; the protected
                    // constructors leave _thread unset until a subclass assigns InnerThread.
                    if (!_loopMode & value)
                    {
                        _thread.IsBackground = true;                     
                    }
                    _loopMode = value;
                } 
            }
        }

        /// <summary>
        /// The thread is created here but not started; nothing runs until Start.
        /// </summary>
        public SafeThread(Action work, string name)
        {
            this._workFun = work;
            _thread = new Thread(_run);
            _thread.Name = name;
            _logger = new Logger(this.GetType().Name);
            _logger.Suffix = name;
            _logger.Debug("Created");

        }



        public SafeThread(Action work, EventHandler<ExceptionEventArgs> ex_handler, string name)
        {
            this._workFun = work;
            _exeptionHandler = ex_handler;
            _thread = new Thread(_run);
            _thread.Name = name;
            _logger = new Logger(this.GetType().Name);
            _logger.Suffix = name;
            _logger.Debug("Created");

        }

        /// <summary>
        /// Either handler may be null; _run checks each one before raising it.
        /// </summary>
        public SafeThread(Action work, EventHandler<ExceptionEventArgs> ex_handler, EventHandler<ThreadFinishedEventArgs> finished_handler, string name)
        {
            this._workFun = work;
            _exeptionHandler = ex_handler;
            _finished_handler = finished_handler;
            _thread = new Thread(_run);
            _thread.Name = name;
            _logger = new Logger(this.GetType().Name);
            _logger.Suffix = name;
            _logger.Debug("Created");
        }

        /// <summary>
        /// Leaves the thread unset: subclasses create it around their own run method, assign it
        /// through InnerThread, and keep their own work delegate.
        /// </summary>
        protected SafeThread(EventHandler<ExceptionEventArgs> ex_handler, string name)
        {
            _exeptionHandler = ex_handler;
            _logger = new Logger(this.GetType().Name);
            _logger.Suffix = name;
            _logger.Debug("Created");
        }

        protected SafeThread(string name)
        {
            _logger = new Logger(this.GetType().Name);
            _logger.Suffix = name;
            _logger.Debug("Created");
        }

        /// <summary>
        /// In loop mode, blocks until the previous run has signalled the start handle, so a caller
        /// cannot start a second run while one is still working, and wakes a running thread through
        /// the run handle instead of starting it again. The thread signals that handle at each loop
        /// pass and when it ends.
        /// </summary>
        public virtual void Start()
        {
            if (_loopMode) _startWaitHandle.WaitOne();
            lock (_mutex)
            {
                // Cleared before the thread is started or woken, so a Join issued right after
                // Start waits for this pass rather than returning on the signal left by the
                // previous one.
                _finishedWaitHandle.Reset();
                if (_running && _loopMode)
                {
                    _runWaitHandle.Set();
                }
                else
                {                                 
                    _running = true;
                    // A Thread object can only be started once, so without loop mode a second
                    // Start throws from here.
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Returns at once if no pass is pending, since the handle starts signalled. The handle is
        /// auto-reset, so one finished pass releases only one waiting Join.
        /// </summary>
        public void Join()
        {
            _finishedWaitHandle.WaitOne();
        }

        /// <summary>
        /// True only while the last finished pass threw; during a pass it reads false, because each
        /// pass clears the exception before it runs the work.
        /// </summary>
        public bool Failed { get { return _lastException != null; } }

        public Exception Exception { get { return _lastException; } protected set { _lastException = value; } }

        public Thread InnerThread
        {
            get { return _thread; }
            protected set { _thread = value; }
        }

        protected EventHandler<ExceptionEventArgs> ExceptionHandler
        {
            get { return _exeptionHandler; }
        }

        /// <summary>
        /// Thread body of the base class; the subclasses run their own copy of this loop instead.
        /// </summary>
        private void _run()
        {
            // Bound on the thread itself, the only place its operating-system id is known.
            ThreadMonitor.BindThreadName(AppDomain.GetCurrentThreadId(), Thread.CurrentThread.Name);

            try
            {
                do
                {
                    lock (_mutex)
                    {
                        this.Exception = null;
                    }
                    try
                    {
                        _workFun();
                        if (_finished_handler != null)
                        {
                            // Raised on a pool thread and not awaited, so a slow handler does not
                            // hold up the next pass, and the handler may still be running after
                            // Join returns.
                            _finished_handler.BeginInvoke(this, new ThreadFinishedEventArgs(), null, null);
                        }
                    }
                    catch (Exception e)
                    {
                        lock (_mutex)
                        {
                            this._lastException = e;
                        }
                        this._logger.Error(e, "Exception during thread run", LogItemCategory.PROGRAMMER);

                        if (_exeptionHandler != null)
                        {
                            _exeptionHandler.BeginInvoke(this, new ExceptionEventArgs(this._lastException), null, null);
                        }
                    }

                    // Set before the loop waits on the run handle, so Join can return while a
                    // looping thread sleeps between passes.
                    _finishedWaitHandle.Set();
                    if (_loopMode)
                    {
                        // Releases one Start blocked on the start handle, then waits on the run
                        // handle, which that Start sets to begin the next pass.
                        WaitHandle.SignalAndWait(_startWaitHandle, _runWaitHandle);
                    }           
                    // Runs after the wait, so in loop mode the measured time includes the idle
                    // time between Starts.
                    _performanceMonitor();
                }
                while (_running && _loopMode);
            }
            catch (ThreadAbortException e)
            {
                // The runtime re-raises ThreadAbortException at the end of any catch block, so an
                // abort during the work or during the wait ends the loop and lands here.
                lock (_mutex)
                {
                    this.Exception = e;
                }
                this._logger.Error(e, "Exception during thread run", LogItemCategory.PROGRAMMER);

                if (ExceptionHandler != null)
                {
                    ExceptionHandler.BeginInvoke(this, new ExceptionEventArgs(e), null, null);
                }
            }
            finally
            {
                lock (_mutex)
                {
                    // Cleared on every exit so the next Start takes the thread-start branch, and
                    // the start handle is set so that a Start blocked in loop mode is released
                    // instead of waiting forever.
                    _running = false;
                    _startWaitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Warns when passes run too fast. Because _measCnt starts at 1, the first check comes on
        /// the 100th call and later checks every 100 calls after that; if that window took under
        /// 100 ms, meaning under about 1 ms per pass, a warning is logged. Reset stops and zeroes
        /// the watch, and the next call starts it again.
        /// </summary>
        protected void _performanceMonitor()
        {
            if (!_stopWatch.IsRunning)
            {
                _stopWatch.Start();
            }
            const int interval = 100; // perform check every X loop runs
            const int minimum_ms = 100; // minimum required time to fullfil the interval
            if (_measCnt % interval == 0)
            {
                if (_stopWatch.ElapsedMilliseconds < minimum_ms)
                {
                    this._logger.Warning("Fast threading interval -> can cause high cpu load", LogItemCategory.PROGRAMMER);
                }
                _stopWatch.Reset();                          
            }
            _measCnt++;
        }

        private Thread _thread;
        protected readonly object _mutex = new object();
        private EventHandler<ExceptionEventArgs> _exeptionHandler;
        private EventHandler<ThreadFinishedEventArgs> _finished_handler;
        private Exception _lastException;
        private Action _workFun;
        protected bool _running; // "external" state of thread, one iteration running
        private bool _loopMode; // enables continous operation, internal state, do not change
        /// <summary>
        /// Auto-reset and initially unsignalled: each Set from Start wakes one waiting loop pass.
        /// </summary>
        protected EventWaitHandle _runWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Initially signalled so the first loop-mode Start passes straight through; after that it
        /// is set at the end of each pass and when the thread exits.
        /// </summary>
        protected EventWaitHandle _startWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset);
        /// <summary>
        /// Initially signalled so a Join before any Start returns at once; Start resets it and each
        /// pass sets it.
        /// </summary>
        protected EventWaitHandle _finishedWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset);
        private Stopwatch _stopWatch = new Stopwatch();
        private int _measCnt = 1;
    }

    /// <summary>
    /// Same pass loop as the base class, but the work returns a value that is stored in Result and
    /// passed to the finished handler.
    /// </summary>
    public class SafeThread<TResult> : SafeThread
    {
        /// <summary>
        /// base(name) leaves the thread unset, so it is created here around this class's Run.
        /// </summary>
        public SafeThread(Func<TResult> work, string name) :
            base(name)
        {
            _workFun = work;
            this.InnerThread = new Thread(Run);
            this.InnerThread.Name = name;

        }

        public SafeThread(Func<TResult> work, EventHandler<ExceptionEventArgs> ex_handler, EventHandler<ThreadFinishedEventArgs<TResult>> finished_handler, string name) :
            base(ex_handler, name)
        {
            _workFun = work;
            this.InnerThread = new Thread(Run);
            this.InnerThread.Name = name;
            _finished_handler = finished_handler;

        }

        public SafeThread(Func<TResult> work, EventHandler<ExceptionEventArgs> ex_handler, string name) : 
            base(ex_handler, name)
        {
            _workFun = work;
            this.InnerThread = new Thread(Run);
            this.InnerThread.Name = name;
        }

        /// <summary>
        /// Holds the value of the last successful pass; a failing pass leaves the previous value in
        /// place.
        /// </summary>
        public TResult Result { get; private set; }

        protected void Run()
        {
            ThreadMonitor.BindThreadName(AppDomain.GetCurrentThreadId(), Thread.CurrentThread.Name);
            try
            {
                do {
                    lock (_mutex)
                    {
                        this.Exception = null;
                    }
                    try
                    {
                        var res = _workFun();
                        // Stored before the finished handler is raised, and the handler is given
                        // this same value, so it sees the result of this pass.
                        lock (_mutex)
                        {
                            this.Result = res;
                        }
                        if (_finished_handler != null)
                        {
                            _finished_handler.BeginInvoke(this, new ThreadFinishedEventArgs<TResult>(this.Result), null, null);
                        }
                    }
                    catch (Exception e)
                    {
                        lock (_mutex)
                        {
                            this.Exception = e;
                        }
                        this._logger.Error(e, "Exception during thread run", LogItemCategory.PROGRAMMER);

                        if (ExceptionHandler != null)
                        {
                            ExceptionHandler.BeginInvoke(this, new ExceptionEventArgs(e), null, null);
                        }
                    }

                    _finishedWaitHandle.Set();
                    // The LoopMode property reads the same field the base class loop uses.
                    if (LoopMode)
                    {
                        WaitHandle.SignalAndWait(_startWaitHandle, _runWaitHandle);
                    }
                    _performanceMonitor();
                }
                while (_running && LoopMode);
            }
            catch (ThreadAbortException e)
            {
                lock (_mutex)
                {
                    this.Exception = e;
                }
                this._logger.Error(e, "Exception during thread run", LogItemCategory.PROGRAMMER);

                if (ExceptionHandler != null)
                {
                    ExceptionHandler.BeginInvoke(this, new ExceptionEventArgs(e), null, null);
                }
            }          
            finally
            {
                lock (_mutex)
                {
                    _running = false;
                    _startWaitHandle.Set();
                }
            }
        }

        private readonly Func<TResult> _workFun;
        private EventHandler<ThreadFinishedEventArgs<TResult>> _finished_handler;

    }

    /// <summary>
    /// The work takes a parameter, so starting goes through Start(T), which stores the parameter
    /// for the thread to read on its next pass.
    /// </summary>
    public class SafeThread<T, TResult> : SafeThread
    {
        public SafeThread(Func<T, TResult> work, string name) :
            base(name)
        {
            _workFun = work;
            this.InnerThread = new Thread(Run);
            this.InnerThread.Name = name;
        }

        public SafeThread(Func<T, TResult> work, EventHandler<ExceptionEventArgs> ex_handler, string name) :
            base(ex_handler, name)
        {
            _workFun = work;
            this.InnerThread = new Thread(Run);
            this.InnerThread.Name = name;
        }

        public SafeThread(Func<T, TResult> work, EventHandler<ExceptionEventArgs> ex_handler, EventHandler<ThreadFinishedEventArgs<TResult>> finished_handler, string name) :
                base(ex_handler, name)
        {
            _workFun = work;
            this.InnerThread = new Thread(Run);
            this.InnerThread.Name = name;
            _finished_handler = finished_handler;

        }

        /// <summary>
        /// Overridden to throw, so even a call through a SafeThread reference cannot start a pass
        /// without a parameter.
        /// </summary>
        public override void Start()
        {
            string msg = "Shouldn't start a thread with parameters without giving the parameters!!!";
            this._logger.Warning(msg, LogItemCategory.PROGRAMMER);
            throw new InvalidOperationException(msg);
        }

        public void Start(T parameter)
        {

            if (LoopMode) _startWaitHandle.WaitOne();
            lock (_mutex)
            {
                _finishedWaitHandle.Reset();
                // Stored under the lock before the thread is started or woken, so the pass that
                // follows reads this parameter; in loop mode each Start can hand over a new one.
                this._parameters = parameter;
                if (_running && LoopMode)
                {
                    _runWaitHandle.Set();
                }
                else
                {
                    _running = true;
                    InnerThread.Start();
                }
            }
        }



        public TResult Result { get; private set; }

        protected void Run()
        {
            ThreadMonitor.BindThreadName(AppDomain.GetCurrentThreadId(), Thread.CurrentThread.Name);
            try
            {
                do
                {
                    lock (_mutex)
                    {
                        this.Exception = null;
                    }
                    try
                    {
                        var res = _workFun(this._parameters);
                        lock (_mutex)
                        {
                            this.Result = res;
                        }
                        if (_finished_handler != null)
                        {
                            _finished_handler.BeginInvoke(this, new ThreadFinishedEventArgs<TResult>(this.Result), null, null);
                        }
                    }
                    catch (Exception e)
                    {
                        lock (_mutex)
                        {
                            this.Exception = e;
                        }
                        this._logger.Error(e, "Exception during thread run", LogItemCategory.PROGRAMMER);

                        if (ExceptionHandler != null)
                        {
                            ExceptionHandler.BeginInvoke(this, new ExceptionEventArgs(e), null, null);
                        }
                    }
                    _finishedWaitHandle.Set();
                    if (LoopMode)
                    {
                        WaitHandle.SignalAndWait(_startWaitHandle, _runWaitHandle);
                    }
                    _performanceMonitor();
                }
                while (_running && LoopMode);
            }
            catch (ThreadAbortException e)
            {
                lock (_mutex)
                {
                    this.Exception = e;
                }
                this._logger.Error(e, "Exception during thread run", LogItemCategory.PROGRAMMER);

                if (ExceptionHandler != null)
                {
                    ExceptionHandler.BeginInvoke(this, new ExceptionEventArgs(e), null, null);
                }
            }
            finally
            {
                lock (_mutex)
                {
                    _running = false;
                    _startWaitHandle.Set();
                }
            }
        }

        private readonly Func<T, TResult> _workFun;
        private T _parameters;
        private EventHandler<ThreadFinishedEventArgs<TResult>> _finished_handler;

    }


}
