/*
 * Keeps the user table (name, password and maximum login level) and persists it through the
 * parameter-node interfaces as one encrypted string. GetConfig writes the user count and one node
 * per user (User0 to UserN-1) into an inner node, encrypts its text with StringEncrypter and
 * stores the result under CryptedContent. SetConfig reverses this, replaces the whole table, then
 * adds the two built-in accounts if the loaded data lacks them. Every change to the table raises
 * UserListModified, with handler exceptions logged rather than thrown, and lookups of unknown
 * names throw UserManagerException.
 */
using galverex.Collections;
using galverex.Log;
using galverex.Serialization.ParameterNodes;
using galverex.StringManipulations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace galverex.LogInManagement
{
    public class UsersManager : IParameterNode, IParameterNodeSerializable
    {
        private readonly Logger _logger;

        #region "ListModified event"
        public event EventHandler UserListModified;

        /// <summary>
        /// Subscriber exceptions are caught and logged, so a failing handler does not abort the
        /// change that raised the event.
        /// </summary>
        private void OnUserListModified(object sender, EventArgs e)
        {
            try
            {
                UserListModified?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception in handling of UserListModified event", LogItemCategory.PROGRAMMER);
            }
        }
        #endregion

        /// <summary>First value is user name, second value is password, third value is log level</summary>
        private readonly DictionaryTwoValues<string, string, LogInLevels> _usersDico = new DictionaryTwoValues<string, string, LogInLevels>("User Name", "Password", "Log Level");

        /// <summary>
        /// Built-in account that SetConfig re-adds when it is missing and that RemoveUser refuses
        /// to delete; the next field is treated the same way.
        /// </summary>
        public static readonly KeyValueTriplet<string, string, LogInLevels> DEFAULT_USER = new KeyValueTriplet<string, string, LogInLevels>("DefaultUser", "default", LogInLevels.DEFAULT_USER);
        static readonly KeyValueTriplet<string, string, LogInLevels> GALVEREX_PROGRAMMER = new KeyValueTriplet<string, string, LogInLevels>("galverex", "<programmer-password>", LogInLevels.PROGRAMMER);
        /// <summary>
        /// Key passed to StringEncrypter in both directions, so GetConfig and SetConfig must use
        /// the same value for a round trip.
        /// </summary>
        internal string CRYPTING_PWD => "<crypting-password>";

        /// <summary> Constructor </summary>
        public UsersManager()
        {
            _logger = new Logger(GetType().Name);
        }

        #region "ParameterContainer Interface"
        /// <summary>
        /// Expects a CryptedContent string. The first node of the decrypted text holds NbOfUsers
        /// and entries User0 to User(NbOfUsers-1), all of which must exist. The table is cleared
        /// first, so the loaded list replaces the current one instead of merging with it.
        /// </summary>
        void IParameterNodeSerializable.SetConfig(ParameterNode node)
        {
            string cryptedContent = node.GetValue<string>("CryptedContent");
            ParameterNode uncryptedNode = ParameterNode.FromString(StringEncrypter.DecryptString(cryptedContent, CRYPTING_PWD, Encoding.UTF8))[0];
            _usersDico.Clear();
            int nbOfUsers = uncryptedNode.GetValue<int>("NbOfUsers");
            for (int i = 0; i < nbOfUsers; i++)
            {
                ParameterNode user = uncryptedNode.GetValue<ParameterNode>("User" + i.ToString());
                string userName = user.GetValue<string>("UserName");
                string password = user.GetValue<string>("Password");
                LogInLevels logLevel = LogInLevels.NOT_LOGGED;
                logLevel = user.GetValue<LogInLevels>("LogLevel");
                _usersDico.Add(new KeyValueTriplet<string, string, LogInLevels>(userName, password, logLevel));
            }
            if (!_usersDico.ContainsKey(DEFAULT_USER.Key)) { _usersDico.Add(DEFAULT_USER); }  //if config does not have the default user, add the manually
            if (!_usersDico.ContainsKey(GALVEREX_PROGRAMMER.Key)) { _usersDico.Add(GALVEREX_PROGRAMMER); }  //if config does not have the programmer user, add it manually
            OnUserListModified(this, EventArgs.Empty);
        }
        ParameterNode IParameterNodeSerializable.GetConfig()
        {
            // Names the inner node CryptedNode and numbers users by their position in the table,
            // which is the layout SetConfig reads back.
            ParameterNode node = new ParameterNode(GetType().Name, false);
            //encrypted node
            ParameterNode uncryptedNode = new ParameterNode("CryptedNode", false) { { "NbOfUsers", _usersDico.Count } };
            for (int i = 0; i < _usersDico.Count; i++)
            {
                ParameterNode user = new ParameterNode
                    {
                        { "UserName", _usersDico[i].Key },
                        { "Password", _usersDico[i].Value1 },
                        { "LogLevel", _usersDico[i].Value2}
                    };
                uncryptedNode.Add(string.Format("User{0}", i), user);
            }
            string cryptedContent = StringEncrypter.EncryptString(uncryptedNode.ToString(), CRYPTING_PWD, Encoding.UTF8);
            node.Add("CryptedContent", cryptedContent);
            return node;
        }
        #endregion

        /// <summary>Adds a new user to the list. Throws execption if userName is not unique</summary>
        public void AddUser(string userName, string password, LogInLevels logLevel)
        {
            // Checks run in this order: empty name, duplicate name, empty password. If one fails,
            // nothing is added and no event fires.
            if (string.IsNullOrEmpty(userName)) { throw new UserManagerException("UserName cannot be null or empty string"); }
            if (_usersDico.ContainsKey(userName)) { throw new UserManagerException("User name \"" + userName + "\" already exist, account was not created"); }
            if (string.IsNullOrEmpty(password)) { throw new UserManagerException("Password cannot be null or empty string"); }
            _usersDico.Add(new KeyValueTriplet<string, string, LogInLevels>(userName, password, logLevel));
            OnUserListModified(this, EventArgs.Empty);
            _logger.Info("Added user \"" + userName + "\", with max log level " + logLevel.ToString(), LogItemCategory.PROGRAMMER);
        }

        /// <summary>Removes the specified user. Throws an exception if userName not exists</summary>
        public void RemoveUser(string userName)
        {
            // Unknown names are rejected before the built-in account checks, so removing a missing
            // user always reports Unknown user name.
            if (!_usersDico.ContainsKey(userName)) { throw new UserManagerException("Unknown user name"); }
            if (userName == DEFAULT_USER.Key) { throw new InvalidOperationException("You cannot delete the default user!"); }
            if (userName == GALVEREX_PROGRAMMER.Key) { throw new InvalidOperationException("You cannot delete the main programmer user!"); }
            _ = _usersDico.Remove(userName);
            OnUserListModified(this, EventArgs.Empty);
            _logger.Info("Removed user \"" + userName + "\".", LogItemCategory.PROGRAMMER);
        }

        /// <summary>Tests for a valid user password, given the user name. Throws an exception if user does not exist</summary>
        public bool IsPasswordValid(string userName, string password)
        {
            if (!_usersDico.ContainsKey(userName)) { throw new UserManagerException("Unknown user name"); }
            // The string indexer yields a pair whose Key is the stored password and whose Value is
            // the level, following the column order above.
            return _usersDico[userName].Key == password;
        }

        /// <summary>Test if given user can log in for given log in level. Throws en exception if user does not exist of not sufficient access right for requested log level</summary>
        public bool IsLogInValid(string userName, string password, LogInLevels logLevel)
        {
            // Never returns false, because each failure throws, checked in the order unknown user,
            // level too high, wrong password. A user stored at level L passes for any requested
            // level not above L in the enum's order.
            if (!_usersDico.ContainsKey(userName)) { throw new UserManagerException("Unknown user name"); }
            if (_usersDico[userName].Value < logLevel) { throw new UserManagerException("User cannot log in at this level"); }
            if (_usersDico[userName].Key != password) { throw new UserManagerException("Invalid password"); }
            return true;
        }

        /// <summary>Returns user log level, Throws an exception if user does not exist</summary>
        public LogInLevels GetUserLogLevel(string userName)
        {
            if (!_usersDico.ContainsKey(userName)) { throw new UserManagerException("Unknown user name"); }
            return _usersDico[userName].Value;
        }

        /// <summary>Returns a enumeration of pair of username with its associated log in level</summary>
        public KeyValuePair<string, LogInLevels>[] GetUsersList()
        {
            // Copies the table and drops the passwords, returning only name and level pairs.
            KeyValueTriplet<string, string, LogInLevels>[] array = _usersDico.ToArray();
            Dictionary<string, LogInLevels> dico = new Dictionary<string, LogInLevels>();
            for (int i = 0; i < array.Length; i++)
            {
                dico.Add(array[i].Key, array[i].Value2);
            }
            return dico.ToArray();
        }
    }
}
