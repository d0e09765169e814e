/*
 * Runs a stored delegate by reflection, retrying when the delegate itself throws, and at the end
 * decides whether to swallow or rethrow what it collected. Each failed try adds the inner
 * exception to LastExceptions, logs a warning and sleeps WaitTimeBetweenTries milliseconds.
 * Reflection errors and any other exception are logged and rethrown at once. The typed subclasses
 * supply the delegate and call Execute with an argument array.
 */
using System;
using System.Reflection;
using System.Threading;
using galverex.Exceptions;
using galverex.Log;

namespace galverex.Repeater
{
	public class Repeater
	{
		private Logger _logger;
		private Delegate _func;

		public int MaxRetries { get; set; } = 3;
		public MultipleException LastExceptions { get; private set; } = new MultipleException();
		public ExceptionBehavior ExceptionBehavior { get; set; }
		public int WaitTimeBetweenTries { get; set; }

		/// <summary>
		/// func must not be null, because its Method is read for the logger name; ExceptionBehavior
		/// stays at the enum's default value and WaitTimeBetweenTries stays at 0.
		/// </summary>
		protected Repeater(Delegate func)
		{
			_func = func;
			this._logger = new Logger($"FunctionRepeater for {_func.Method.Name} @ {_func.Method.DeclaringType}");
		}

		protected Repeater(Delegate fun, int maxRetries, int waitTimeBetweenTries)
		{
			_func = fun;
			MaxRetries = maxRetries;
			WaitTimeBetweenTries = waitTimeBetweenTries;
			this._logger = new Logger($"FunctionRepeater for {_func.Method.Name} @ {_func.Method.DeclaringType}");
		}

		protected Repeater(Delegate fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior)
		{
			_func = fun;
			MaxRetries = maxRetries;
			WaitTimeBetweenTries = waitTimeBetweenTries;
			this.ExceptionBehavior = exceptionBehavior;
			this._logger = new Logger($"FunctionRepeater for {_func.Method.Name} @ {_func.Method.DeclaringType}");
		}

		protected object Execute(params object[] args)
		{
			LastExceptions = null;
			// MaxRetries counts total tries, not retries after the first: with 3 tries and a wait
			// of 100, three failures mean three calls and three 100 ms sleeps, the last one coming
			// before the outcome is decided.
			for (int i = 0; i < MaxRetries; i++)
			{
				try
				{
					return _func.DynamicInvoke(args);
				}
				catch (TargetInvocationException e)
				{
					LastExceptions ??= new MultipleException();
					LastExceptions.AddException(e.InnerException);
					_logger.Warning(e.InnerException, $"Error in execution: {i}\nTrying again in {WaitTimeBetweenTries}ms", LogItemCategory.PROGRAMMER);
				}
				catch (MemberAccessException e)
				{
					_logger.Error(e, LogItemCategory.PROGRAMMER);
					throw;
				}
				catch (TargetException e)
				{
					_logger.Error(e, LogItemCategory.PROGRAMMER);
					throw;
				}
				catch (Exception e)
				{
					_logger.Error(e, LogItemCategory.PROGRAMMER);
					throw;
				}

				if (WaitTimeBetweenTries > 0) Thread.Sleep(WaitTimeBetweenTries);
			}

			// LastExceptions is null here only when the loop never ran, meaning MaxRetries is zero
			// or negative, because a success returns early and every failure fills it.
			if (LastExceptions != null)
			{
				_logger.Error(LastExceptions, LogItemCategory.PROGRAMMER);
				switch (ExceptionBehavior)
				{
					case ExceptionBehavior.DoNotThrowExceptions:
						break;
					case ExceptionBehavior.ThrowMultipleException:
						throw LastExceptions;
					case ExceptionBehavior.ThrowFirstException:
						throw LastExceptions.InnerException[0];
					case ExceptionBehavior.ThrowLastException:
						throw LastExceptions.InnerException[LastExceptions.Count - 1];
					default:
						break;
				}
			}
			else
			{
				_logger.Error("should never happen", LogItemCategory.PROGRAMMER);
				throw new SystemException("should never happen");
			}
			return null;
			
		}
	}
}
