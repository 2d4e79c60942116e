using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvario.Crypto
{
    public static class CryptoHelper
    {
        private const string randomChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// A random string of letters and digits.
        /// </summary>
        public static string GetRandomString(int length)
        {
            return RandomNumberGenerator.GetString(randomChars, length);
        }

        /// <summary>
        /// The MD5 hash of the UTF-8 text as 32 lowercase hex digits.
        /// </summary>
        public static string CreateMD5(string input)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
