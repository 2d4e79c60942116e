using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvario.Modules.ChecksumChecker
{
    /// <summary>
    /// Hashes text into one line of lowercase hex, the same for the same text every time.
    /// </summary>
    public class ChecksumCheckerModule : IChecksumCheckerModule
    {
        public string CreateHashFromString(string text, string algorithm)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            switch (algorithm)
            {
                case "SHA256":
                    return Convert.ToHexStringLower(SHA256.HashData(bytes));
                default:
                    throw new NotSupportedException("Hash algorithm not supported: " + algorithm);
            }
        }

        public void OnRegister()
        {
        }

        public void OnGameInitialized()
        {
        }

        public void Dispose()
        {
        }
    }
}
