/*
 * Holds the user name and password for game server login as two plain settable strings. Nothing
 * here validates them, so null or empty values pass through unchanged.
 */
namespace ObreFen.Common
{
    /// <summary>
    /// Game server login credentials.
    /// </summary>
    public class GameServerLoginCredentials
    {
        #region Properties

        /// <summary>
        /// User name.
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// User password.
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        #endregion Properties
    }
}
