/*
 * Timer event arguments that expose a read-only StopTimer flag.
 */
namespace galverex.Threading
{
    public interface ICooperativeTimerEventArgs
    {
        bool StopTimer { get; }
    }
}
