using System;

namespace galverex.Events
{
    /// <summary>
    /// Names the application an event concerns.
    /// </summary>
    public class ApplicationIdEventArgs : EventArgs
    {
        public ApplicationIdEventArgs(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; }
    }
}
