using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvario.Modules.AdvancedEncryption
{
    /// <summary>
    /// Encrypts text into one line of base64: a random IV followed by the ciphertext. The key is
    /// the SHA256 hash of the password given to the call, or of the module's own key when
    /// usePassword is false.
    /// </summary>
    public class AdvancedEncryptionModule : IAdvancedEncryptionModule
    {
        public enum Cryptors
        {
            AES
        }

        private const int ivSize = 16;

        private readonly string key;

        /// <summary>
        /// AES is the only cryptor there is.
        /// </summary>
        public AdvancedEncryptionModule(string key, Cryptors cryptor)
        {
            this.key = key;
        }

        public string EncryptString(string plainText, string password, bool usePassword)
        {
            using (Aes aes = CreateCryptor(usePassword ? password : key))
            {
                aes.GenerateIV();
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] cipherBytes = aes.EncryptCbc(plainBytes, aes.IV);

                byte[] data = new byte[ivSize + cipherBytes.Length];
                Buffer.BlockCopy(aes.IV, 0, data, 0, ivSize);
                Buffer.BlockCopy(cipherBytes, 0, data, ivSize, cipherBytes.Length);
                return Convert.ToBase64String(data);
            }
        }

        public string DecryptString(string cipherText, string password, bool usePassword)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateCryptor(usePassword ? password : key))
            {
                byte[] iv = new byte[ivSize];
                Buffer.BlockCopy(data, 0, iv, 0, ivSize);
                byte[] plainBytes = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivSize, data.Length - ivSize), iv);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private Aes CreateCryptor(string password)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
            return aes;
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
