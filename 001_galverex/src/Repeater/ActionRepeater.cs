/*
 * Wraps an Action of zero to three arguments so that each call runs through Repeater's retry loop.
 * Execute packs the arguments into an object array and hands it to the base Execute, which invokes
 * the stored delegate up to MaxRetries times. The implicit conversions return the bound Execute
 * method, so a repeater can be passed wherever the plain Action type is expected. Every call
 * through that delegate uses the same instance and its LastExceptions.
 */
using System;

namespace galverex.Repeater
{
	public class ActionRepeater : Repeater
	{
		public ActionRepeater(Action fun) : base(fun)
		{
		}

		public ActionRepeater(Action fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public ActionRepeater(Action fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		/// <summary>
		/// Any value the base returns is discarded, so failures show up only as exceptions chosen
		/// by ExceptionBehavior or in LastExceptions.
		/// </summary>
		public void Execute()
		{
			// Passing null gives DynamicInvoke no argument array, which matches the parameterless
			// Action.
			base.Execute(null);
		}

		public static implicit operator Action(ActionRepeater ar)
		{
			return ar.Execute;
		}
	}

	public class ActionRepeater<T1> : Repeater
	{
		public ActionRepeater(Action<T1> fun) : base(fun)
		{
		}

		public ActionRepeater(Action<T1> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public ActionRepeater(Action<T1> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public void Execute(T1 arg)
		{
			base.Execute(new object[] {arg});
		}

		public static implicit operator Action<T1>(ActionRepeater<T1> ar)
		{
			return ar.Execute;
		}
	}

	public class ActionRepeater<T1, T2> : Repeater
	{
		public ActionRepeater(Action<T1, T2> fun) : base(fun)
		{
		}

		public ActionRepeater(Action<T1, T2> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public ActionRepeater(Action<T1, T2> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public void Execute(T1 arg1, T2 arg2)
		{
			// With a single array argument, overload resolution picks the protected base
			// Execute(params object[]) rather than this two-argument method.
			Execute(new object[] {arg1, arg2});
		}

		public static implicit operator Action<T1,T2>(ActionRepeater<T1,T2> ar)
		{
			return ar.Execute;
		}
	}

	public class ActionRepeater<T1, T2, T3> : Repeater
	{
		public ActionRepeater(Action<T1, T2, T3> fun) : base(fun)
		{
		}

		public ActionRepeater(Action<T1, T2, T3> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public ActionRepeater(Action<T1, T2, T3> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public void Execute(T1 arg1, T2 arg2, T3 arg3)
		{
			Execute(new object[] {arg1, arg2, arg3});
		}

		public static implicit operator Action<T1, T2, T3>(ActionRepeater<T1, T2, T3> ar)
		{
			return ar.Execute;
		}
	}
}
