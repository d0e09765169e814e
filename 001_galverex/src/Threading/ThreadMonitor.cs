/*
 * Keeps a table of the process's operating-system threads, keyed by id, holding names bound by
 * SafeThread and CPU usage measured by a background poll thread. BindThreadName and the poll loop
 * both write the table under one lock, and ToString reads it under that same lock. The poll thread
 * is created in the static constructor but runs only once SetConfig starts it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;   
using System.Linq;
using System.Text;
using System.Threading;

namespace galverex.Threading
{
    public static class ThreadMonitor
    {
        private static readonly Dictionary<int, ThreadInfo> _threadInfo;
        private static readonly object _mutex;
        private static readonly SafeThread _pollThread;
        private static readonly Process _process;

        static ThreadMonitor()
        {
            _threadInfo = new Dictionary<int, ThreadInfo>();
            _mutex = new object();
            _process = Process.GetCurrentProcess();
            _pollThread = new SafeThread(_run, "ThreadMonitor");
            // Background, so the endless poll loop does not keep the process alive.
            _pollThread.InnerThread.IsBackground = true;
            _pollThread.InnerThread.Priority = ThreadPriority.BelowNormal;                       
        }

        public static void SetConfig()
        {           
            // The poll thread is not in loop mode, so a second call reaches Thread.Start again and
            // throws; call this only once.
            _pollThread.Start();
        }

        public static void BindThreadName(int id, string name)
        {
            lock (_mutex)
            {
                // The poll may already have added this id without a name, so an existing entry
                // only gets its name set.
                if (_threadInfo.ContainsKey(id))
                {                    
                    _threadInfo[id].Name = name;
                }
                else
                {
                    ThreadInfo info = new ThreadInfo(id, name);
                    // Marked not running, so the cleanup at the end of a poll leaves the entry
                    // alone until a poll has seen its thread.
                    info.Running = false;
                    _threadInfo.Add(id, info);
                }
            }
        }

        public static string ToString()
        {
            StringBuilder strb = new StringBuilder();
            // Produces one line per entry, taken from each ThreadInfo's own ToString.
            lock (_mutex)
            {
                foreach (var pair in _threadInfo)
                {
                    strb.AppendLine(pair.Value.ToString());
                }              
            }
            return strb.ToString();
        }

        private static void _run()
        {
            while(true)
            {
                // Started before the sleep, so its elapsed time spans the sleep plus the time up
                // to each thread's reading.
                Stopwatch sw = Stopwatch.StartNew();
                Thread.Sleep(1000);
                // Process.Threads is a snapshot, so it is refreshed on every poll. Entries seen by an
                // earlier poll whose thread is gone now are removed after the loop.
                _process.Refresh();
                var seen = new HashSet<int>();
                foreach (ProcessThread thread in _process.Threads)
                {
                    seen.Add(thread.Id);
                    try
                    {
                        if (thread.ThreadState != System.Diagnostics.ThreadState.Terminated)
                        {
                            lock (_mutex)
                            {
                                if (_threadInfo.ContainsKey(thread.Id))
                                {                                 
                                    ThreadInfo info = _threadInfo[thread.Id];
                                    // Divides the CPU milliseconds used since the last poll by the
                                    // wall milliseconds elapsed; for example, 250 ms of CPU over a
                                    // 1000 ms poll gives 0.25.
                                    info.CpuUsage = (thread.TotalProcessorTime.TotalMilliseconds - info.TotalCpuTime)/ sw.ElapsedMilliseconds;
                                    info.TotalCpuTime = thread.TotalProcessorTime.TotalMilliseconds;
                                    info.Running = true;
                                }
                                else
                                {
                                    // On a thread's first sighting, usage starts at 0 and the
                                    // total becomes the baseline for the next poll.
                                    ThreadInfo info = new ThreadInfo(thread.Id);
                                    info.CpuUsage = 0;
                                    info.TotalCpuTime = thread.TotalProcessorTime.TotalMilliseconds;
                                    info.Running = true;
                                    _threadInfo.Add(thread.Id, info); 
                                   
                                }                                
                            }
                        }
                        else if (thread.ThreadState == System.Diagnostics.ThreadState.Terminated)
                        {
                            lock (_mutex)
                            {
                                _threadInfo.Remove(thread.Id);
                            }
                        }
                    }                    
                    catch(Exception)
                    {
                        // A thread whose state or times cannot be read is dropped from the table.
                        lock (_mutex)
                        {
                            if (_threadInfo.ContainsKey(thread.Id))
                            {
                                _threadInfo.Remove(thread.Id);
                            }
                        }
                    }             
                }
                lock (_mutex)
                {
                    // Running entries whose thread was missing from this snapshot have exited.
                    // ToList copies their ids first, because the dictionary cannot be changed
                    // while it is being enumerated.
                    foreach (int id in _threadInfo.Where(p => p.Value.Running && !seen.Contains(p.Key)).Select(p => p.Key).ToList())
                        _threadInfo.Remove(id);
                }
            }
        }
    }
}
