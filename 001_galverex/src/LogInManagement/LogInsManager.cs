/*
 * Tracks which user is logged in to each registered application and at which level, and routes
 * account creation and deletion through UsersManager with level checks. An application is first
 * registered with AddApplication, starting with an empty user and NOT_LOGGED. LogIn validates
 * credentials through UsersManager.IsLogInValid, stores the user and level for that application
 * and raises UserLoggedIn, while LogOut resets the entry and raises LoggedOut. Account changes are
 * judged against the level currently stored for the calling application.
 */
using galverex.Collections;
using galverex.Events;
using galverex.Log;
using System;
using System.Collections.Generic;

namespace galverex.LogInManagement
{
    public class LogInsManager
    {
        #region "UserLoggedIn event"
        /// <summary>
        /// Carries the user, application and level of a successful LogIn.
        /// </summary>
        public class UserLoggedInEventArgs : EventArgs
        {
            public string UserName { get; }
            public string ApplicationId { get; }
            public LogInLevels LogLevel { get; }
            public UserLoggedInEventArgs(string userName, string applicationId, LogInLevels logInLevel)
            {
                UserName = userName;
                ApplicationId = applicationId;
                LogLevel = logInLevel;
            }
        }
        public delegate void UserLoggedInEventHandler(object sender, UserLoggedInEventArgs e);
        public event UserLoggedInEventHandler UserLoggedIn;

        /// <summary>
        /// Exceptions thrown by subscribers are logged here instead of reaching LogIn, so the login
        /// stays recorded even if a handler fails.
        /// </summary>
        private void OnUserLoggedIn(object sender, UserLoggedInEventArgs e)
        {
            try
            {
                UserLoggedIn?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception in handling of UserLoggedIn event", LogItemCategory.PROGRAMMER);
            }
        }
        #endregion

        #region LoggedOut event
        public event EventHandler<ApplicationIdEventArgs> LoggedOut;

        /// <summary>
        /// Gives LoggedOut subscribers the same isolation, so a failing handler does not reach
        /// LogOut.
        /// </summary>
        private void OnLoggedOut(object sender, ApplicationIdEventArgs e)
        {
            try
            {
                LoggedOut?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception in handling of LoggedOut event", LogItemCategory.PROGRAMMER);
            }
        }
        #endregion

        private UsersManager _userManagerRef;
        /// <summary>
        /// Minimum password length for accounts created through CreateNewAccount. No upper bound is
        /// applied here.
        /// </summary>
        private readonly int _minNbOfPwdChars;
        private ILogger _logger;

        /// <summary>
        /// Returns the pair of user name and level stored for the application.
        /// </summary>
        public KeyValuePair<string, LogInLevels> this[string applicationID]
        {
            get => _currentLoggedApplications[applicationID];
        }

        /// <summary>First value is application ID, Second value is user name, Third value is login level</summary>
        private DictionaryTwoValues<string, string, LogInLevels> _currentLoggedApplications = new DictionaryTwoValues<string, string, LogInLevels>("ID", "UserName", "Log in level");

        /// <summary>
        /// Keeps the given UsersManager instance, so accounts added here are visible to every other
        /// holder of that instance.
        /// </summary>
        public LogInsManager(UsersManager usersManager, int minNbOfPwdChars)
        {
            _userManagerRef = usersManager;
            _minNbOfPwdChars = minNbOfPwdChars;
            _logger = new Logger(GetType().Name);
        }

        /// <summary>Adds an application to managed applications. Throw exception if applicationId is not unique</summary>
        public void AddApplication(string applicationId)
        {
            if (_currentLoggedApplications.ContainsKey(applicationId)) { throw new ArgumentException("Application is already listed", nameof(applicationId)); }
            _currentLoggedApplications.Add(new KeyValueTriplet<string, string, LogInLevels>(applicationId, string.Empty, LogInLevels.NOT_LOGGED));
            _logger.Info("Added application " + applicationId + ".", LogItemCategory.PROGRAMMER);
        }

        /// <summary>
        /// IsLogInValid returns true or throws for an unknown user, a level above the user's
        /// maximum, or a wrong password. Its exception propagates, so on failure nothing is stored
        /// and no event fires. A later LogIn on the same application replaces the previous user.
        /// </summary>
        public void LogIn(string applicationID, string userName, string password, LogInLevels logInLevel)
        {
            if (_userManagerRef.IsLogInValid(userName, password, logInLevel))
            {
                _currentLoggedApplications[applicationID] = new KeyValuePair<string, LogInLevels>(userName, logInLevel);
                _logger.Info("User \"" + userName + "\", is now logged in application " + applicationID + " with log level " + logInLevel.ToString(), LogItemCategory.PROGRAMMER);
                OnUserLoggedIn(this, new UserLoggedInEventArgs(userName, applicationID, logInLevel));
            }
        }

        public void LogOut(string applicationId)
        {
            // Resets the entry to an empty user name and NOT_LOGGED, the same state AddApplication
            // starts with.
            _currentLoggedApplications[applicationId] = new KeyValuePair<string, LogInLevels>(string.Empty, LogInLevels.NOT_LOGGED);
            _logger.Info($"Last user logged out of application {applicationId}", LogItemCategory.PROGRAMMER);
            OnLoggedOut(this, new ApplicationIdEventArgs(applicationId));
        }

        public void CreateNewAccount(string applicationID, string newAccountUserName, string newAccountPassword, LogInLevels newAccountLogLevel)
        {
            // Accounts can only be created at or below the level the application is currently
            // logged in at, compared in the enum's numeric order. A password shorter than
            // _minNbOfPwdChars is rejected before UsersManager, which then applies its own checks.
            if (newAccountLogLevel > _currentLoggedApplications[applicationID].Value) { throw new InvalidOperationException("You cannot create an account of loglevel higher than the current logged in level"); }
            if (newAccountPassword.Length < _minNbOfPwdChars) { throw new ArgumentException(string.Format("Password must have {0} cHaracters or more", _minNbOfPwdChars), nameof(newAccountPassword)); }
            _userManagerRef.AddUser(newAccountUserName, newAccountPassword, newAccountLogLevel);
            _logger.Info("Created user \"" + newAccountUserName + "\", with max log level " + newAccountLogLevel.ToString(), LogItemCategory.PROGRAMMER);
        }

        public void DeleteAccount(string applicationID, string accountNameToDelete)
        {
            // Scans every application's current user by index, so an account logged in anywhere
            // cannot be deleted.
            for (int i = 0; i < _currentLoggedApplications.Count; i++)
            {
                if (_currentLoggedApplications[i].Value1 == accountNameToDelete)
                {
                    throw new InvalidOperationException("Cannot delete an account whose user is currently logged");
                }
            }
            // The target account's level may not exceed the calling application's current level.
            // RemoveUser still refuses unknown names and the two built-in accounts.
            if (_userManagerRef.GetUserLogLevel(accountNameToDelete) > _currentLoggedApplications[applicationID].Value)
            {
                throw new InvalidOperationException("Cannot delete an account of higher level");
            }
            _userManagerRef.RemoveUser(accountNameToDelete);
        }
    }
}
