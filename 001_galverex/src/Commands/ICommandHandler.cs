/*
 * Handler contracts that let callers ask CanHandleCommandAsync before calling HandleCommandAsync,
 * in an untyped form and a form typed to one command type.
 */
using System.Threading;
using System.Threading.Tasks;

namespace galverex.Commands
{
	public interface ICommandHandler
	{
		Task<bool> CanHandleCommandAsync(ICommand command, CancellationToken cancellationToken = default);
		Task HandleCommandAsync(ICommand command, CancellationToken cancellationToken = default);
	}

	/// <summary>
	/// TCommand is constrained to ICommand, so a handler receives its concrete command type
	/// directly.
	/// </summary>
	public interface ICommandHandler<TCommand>
		where TCommand : ICommand
	{
		Task<bool> CanHandleCommandAsync(TCommand command, CancellationToken cancellationToken = default);
		Task HandleCommandAsync(TCommand command, CancellationToken cancellationToken = default);
	}
}
