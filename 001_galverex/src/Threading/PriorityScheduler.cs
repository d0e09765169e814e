using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using galverex.CollectionExtensions;

namespace galverex.Threading
{
	/// <summary>
	/// The priority scheduler. This is a drop in replacement for the default
	/// TaskScheduler, with the difference that concurrent tasks are executed
	/// at a certain priority. Since the TaskScheduler priority is respected
	/// all tasks still execute synchrously among each other.
	/// 
	/// The intended use is as follows, set a default scheduler for a specific
	/// thread (such as the UI thread at the highest priority) where you want
	/// to prioritize the responses.
	/// </summary>
	public class PriorityScheduler : TaskScheduler
	{
		/// <summary>
		/// One worker thread per processor and at least one.
		/// </summary>
		private static readonly int _maximumConcurrencyLevel = Math.Max(1, Environment.ProcessorCount);

		/// <summary>
		/// Each of these static instances starts its own worker threads, and all five are created
		/// together when the class is first used.
		/// </summary>
		public static PriorityScheduler Highest { get; } = new PriorityScheduler(ThreadPriority.Highest);

		public static PriorityScheduler AboveNormal { get; } = new PriorityScheduler(ThreadPriority.AboveNormal);

		public static PriorityScheduler Normal { get; } = new PriorityScheduler(ThreadPriority.Normal);

		public static PriorityScheduler BelowNormal { get; } = new PriorityScheduler(ThreadPriority.BelowNormal);

		public static PriorityScheduler Lowest { get; } = new PriorityScheduler(ThreadPriority.Lowest);

		private readonly ThreadPriority _priority;
		private readonly Thread[] _threads;
		private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();

		public PriorityScheduler(ThreadPriority priority)
		{
			_priority = priority;
			_threads = new Thread[_maximumConcurrencyLevel];

			for (var i = 0; i < _maximumConcurrencyLevel; i++)
			{
				// The collection is never completed, so these background threads wait for tasks
				// for the life of the process.
				var thread = new Thread(() => _tasks.GetConsumingEnumerable().ForEach(t => TryExecuteTask(t)))
				{
					Name = $"PriorityScheduler: {i}",
					Priority = _priority,
					IsBackground = true
				};

				thread.Start();
				_threads[i] = thread;
			}
		}

		public override int MaximumConcurrencyLevel => _maximumConcurrencyLevel;

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			// This returns the live queue instead of a snapshot.
			return _tasks;
		}

		protected override void QueueTask(Task task)
		{
			_tasks.Add(task);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
		{
			// Inlining is always refused, so every task runs on this scheduler's threads at its
			// priority.
			return false;
		}
	}
}
