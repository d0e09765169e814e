namespace galverex.Commands
{
    /// <summary>
    /// Marker for commands pushed to a command queue; handlers are chosen by the command's type.
    /// </summary>
    public interface ICommand
    {
    }
}
