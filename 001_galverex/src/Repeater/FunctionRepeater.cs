/*
 * Wraps a Func of zero to four arguments so that each call runs through Repeater's retry loop and
 * returns a typed result. Each Execute boxes its arguments into an object array. The base invokes
 * the delegate until one try succeeds or MaxRetries tries are used, and the object it returns is
 * cast back to TResult. The implicit conversions let a repeater stand in for the matching Func
 * type, so every call goes through the same instance. Unlike Func, these classes list TResult
 * first and then the argument types.
 */
using System;

namespace galverex.Repeater
{
	public class FunctionRepeater<TResult> : Repeater
	{
		public FunctionRepeater(Func<TResult> fun) : base(fun)
		{
		}

		public FunctionRepeater(Func<TResult> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public FunctionRepeater(Func<TResult> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		/// <summary>
		/// If every try failed and ExceptionBehavior lets the base return null, a reference or
		/// nullable TResult gives null, while a value-type TResult makes the unboxing cast throw
		/// NullReferenceException.
		/// </summary>
		public TResult Execute()
		{
			return (TResult) base.Execute(null);
		}

		public static implicit operator Func<TResult>(FunctionRepeater<TResult> fr)
		{
			return fr.Execute;
		}
	}

	public class FunctionRepeater<TResult, T1> : Repeater
	{
		/// <summary>
		/// The delegate lists T1 before TResult, the reverse of this class's type parameter order,
		/// so FunctionRepeater&lt;int, string&gt; wraps a Func&lt;string, int&gt;.
		/// </summary>
		public FunctionRepeater(Func<T1, TResult> fun) : base(fun)
		{
		}

		public FunctionRepeater(Func<T1, TResult> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public FunctionRepeater(Func<T1, TResult> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public TResult Execute(T1 arg)
		{
			return (TResult) base.Execute(new object[] {arg});
		}

		public static  implicit operator Func<T1, TResult>(FunctionRepeater<TResult, T1> fr)
		{
			return fr.Execute;
		}
	}

	public class FunctionRepeater<TResult, T1, T2> : Repeater
	{
		public FunctionRepeater(Func<T1, T2, TResult> fun) : base(fun)
		{
		}

		public FunctionRepeater(Func<T1, T2, TResult> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public FunctionRepeater(Func<T1, T2, TResult> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public TResult Execute(T1 arg1, T2 arg2)
		{
			// This single array argument binds to the protected base Execute(params object[]) and
			// not back to this overload, so the call does not recurse.
			return (TResult) Execute(new object[] {arg1, arg2});
		}

		public static implicit operator Func<T1, T2, TResult>(FunctionRepeater<TResult, T1, T2> fr  )
		{
			return fr.Execute;
		}
	}

	public class FunctionRepeater<TResult, T1, T2, T3> : Repeater
	{
		public FunctionRepeater(Func<T1, T2, T3, TResult> fun) : base(fun)
		{
		}

		public FunctionRepeater(Func<T1, T2, T3, TResult> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public FunctionRepeater(Func<T1, T2, T3, TResult> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public TResult Execute(T1 arg1, T2 arg2, T3 arg3)
		{
			return (TResult) Execute(new object[] {arg1, arg2, arg3});
		}

		public static implicit operator Func<T1, T2, T3, TResult>(FunctionRepeater<TResult, T1, T2, T3> fr)
		{
			return fr.Execute;
		}
	}

	public class FunctionRepeater<TResult, T1, T2, T3, T4> : Repeater
	{
		public FunctionRepeater(Func<T1, T2, T3, T4, TResult> fun) : base(fun)
		{
		}

		public FunctionRepeater(Func<T1, T2, T3, T4, TResult> fun, int maxRetries, int waitTimeBetweenTries) : base(fun, maxRetries, waitTimeBetweenTries)
		{
		}

		public FunctionRepeater(Func<T1, T2, T3, T4, TResult> fun, int maxRetries, int waitTimeBetweenTries, ExceptionBehavior exceptionBehavior) : base(fun, maxRetries, waitTimeBetweenTries, exceptionBehavior)
		{
		}

		public TResult Execute(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			return (TResult) Execute(new object[] {arg1, arg2, arg3, arg4});
		}

		public static implicit operator Func<T1, T2, T3, T4, TResult>(FunctionRepeater<TResult, T1, T2, T3, T4> fr)
		{
			// Returns a delegate bound to this instance, so MaxRetries, the wait time and
			// ExceptionBehavior can still be changed after the conversion and will affect later
			// calls.
			return fr.Execute;
		}
	}
}
