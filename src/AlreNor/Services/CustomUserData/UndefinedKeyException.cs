/*
 * Declares an exception that reports an undefined key by name.
 */
using System;

namespace AlreNor.Services.CustomUserData
{
    public class UndefinedKeyException : Exception
    {
        /// <summary>
        /// A null key leaves only the fixed text.
        /// </summary>
        public UndefinedKeyException(string key)
            : base("YOU ARE TRYING TO ACCESS A KEY THAT DOESN'T EXIST THE SHAMEFUL KEY IS → " + key)
        {
        }
    }
}
