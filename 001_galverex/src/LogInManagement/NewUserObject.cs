/*
 * Holds the fields of a new-account form, with both password properties marked by
 * PasswordPropertyText so property grids mask them.
 */
using System.ComponentModel;

namespace galverex.LogInManagement
{
    public class NewUserObject
    {
        public string UserName { get; set; } = string.Empty;
        [PasswordPropertyText(true)]
        public string Password { get; set; } = string.Empty;
        [PasswordPropertyText(true)]
        public string PasswordRepeat { get; set; } = string.Empty;
        public LogInLevels LogLevel { get; set; }

        public NewUserObject()
        {
        }

        public void Clear()
        {
            UserName = Password = PasswordRepeat = string.Empty;
            // Clear resets the level to DEFAULT_USER, whereas a fresh instance starts at the
            // enum's default value.
            LogLevel = LogInLevels.DEFAULT_USER;
        }
    }
}
