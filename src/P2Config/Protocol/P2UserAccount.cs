using System;

namespace PortablePersonality.Protocol
{
    /// <summary>
    /// An account of Portable Personality: its name and its password.
    /// </summary>
    public class P2UserAccount
    {
        #region --<<class variables >>--

        private string m_accountName;
        private string m_password;

        #endregion

        #region --<<Contructors and Destructors>>--

        public P2UserAccount(string accountName, string password)
        {
            m_accountName = accountName;
            m_password = password;
        }

        #endregion

        #region --<<Properties>>--

        /// <summary>
        /// Name of the account
        /// </summary>
        public string AccountName
        {
            get
            {
                return m_accountName;
            }
        }

        /// <summary>
        /// Password of the account
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }
        }

        #endregion

        #region --<<Public Methods>>--

        /// <summary>
        /// An account equals an account of the same name, and its name as a string.
        /// </summary>
        public override bool Equals(object obj)
        {
            P2UserAccount account = obj as P2UserAccount;
            return m_accountName == ((account != null) ? account.m_accountName : obj as string);
        }

        /// <summary>
        /// Hash code of the account name, as accounts of the same name are equal.
        /// </summary>
        public override int GetHashCode()
        {
            return m_accountName.GetHashCode();
        }

        #endregion
    }
}
