using System;
using System.Text.RegularExpressions;

namespace PortablePersonality.Protocol
{
    /// <summary>
    /// Formats of the Portable Personality protocol.
    /// </summary>
    public static class PpConverter
    {
        #region --<<class variables >>--

        // 8-16 alphanumeric characters, nothing else (\z: not even a final line break)
        private const string c_usernameFormat = @"^[a-zA-Z0-9]{8,16}\z";

        #endregion

        #region --<<Public Methods>>--

        /// <summary>
        /// Whether the text has the format of an account name (or password):
        /// 8-16 alphanumeric characters.
        /// </summary>
        public static bool IsValidUsernameFormat(string username)
        {
            return Regex.IsMatch(username, c_usernameFormat);
        }

        #endregion
    }
}
