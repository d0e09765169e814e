using System;

namespace galverex.LogInManagement
{
    /// <summary>
    /// Raised by UsersManager for an invalid or refused account operation.
    /// </summary>
    public class UserManagerException : Exception
    {
        public UserManagerException(string message)
            : base(message)
        {
        }
    }
}
