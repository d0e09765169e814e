namespace galverex.Events
{
    /// <summary>
    /// Marker for events published through the EventHub; handlers are keyed by the event's type.
    /// </summary>
    public interface IEvent
    {
    }
}
