/*
 * Defines login levels and an interface that exposes a settable current level.
 */
using galverex.Log;

namespace galverex.LogInManagement
{
    #region definitions
    public interface ILogLevelInfo
    {
        LogInLevels CurrentLogLevel { get; set; }
    }

    /// <summary>
    /// NULL and NOT_LOGGED are negative, and user levels start at 0 with a gap between 1 and 9.
    /// </summary>
    public enum LogInLevels
    {
        NULL = -1000,
        NOT_LOGGED = -1,
        DEFAULT_USER = 0,
        ADVANCED_USER = 1,
        ADMIN = 9,
        PROGRAMMER = 10
    }
    #endregion
}
