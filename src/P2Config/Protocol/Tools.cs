using System;

namespace PortablePersonality.Protocol
{
    /// <summary>
    /// Helpers for the data of the Portable Personality protocol.
    /// </summary>
    public static class Tools
    {
        #region --<<Public Methods>>--

        /// <summary>
        /// Whether both lists hold equal accounts in the same order; with comparePasswords
        /// their passwords must be the same too.
        /// </summary>
        public static bool IsEqual(P2UserAccount[] accounts, P2UserAccount[] others, bool comparePasswords)
        {
            if (accounts.Length != others.Length)
                return false;

            for (int i = 0; i < accounts.Length; i++)
            {
                if (!accounts[i].Equals(others[i])
                    || (comparePasswords && accounts[i].Password != others[i].Password))
                    return false;
            }
            return true;
        }

        #endregion
    }
}
