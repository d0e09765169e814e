/*
 * Contracts for a command queue that takes commands by Push and streams them out asynchronously,
 * and for a push-only sink.
 */
using System.Collections.Generic;
using System.Threading;

namespace galverex.Commands
{
	public interface ICommandQueue
	{
		void Push(ICommand command);
		IAsyncEnumerable<ICommand> ReceiveAsync(CancellationToken cancellationToken = default);
	}

	public interface ICommandSink
	{
		void Push(ICommand command);
	}
}
