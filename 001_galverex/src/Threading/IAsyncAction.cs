/*
 * Contracts for asynchronous actions, with or without one argument, each cancellable through an
 * optional token.
 */
using galverex.Threading;
using System.Threading;
using System.Threading.Tasks;

namespace galverex.Threading
{
    public interface IAsyncAction
    {
        Task InvokeAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// T is the type of the argument passed to each invocation.
    /// </summary>
    public interface IAsyncAction<T>
    {
        Task InvokeAsync(T args, CancellationToken cancellationToken = default);
    }
}
