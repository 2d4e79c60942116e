/*
 * Module contract for encrypting and decrypting strings with a given password or the module's key.
 */
using Alvario.Modules.Core;

namespace Alvario.Modules.AdvancedEncryption
{
    public interface IAdvancedEncryptionModule : IModule
    {
        string EncryptString(string plainText, string password, bool usePassword);

        string DecryptString(string cipherText, string password, bool usePassword);
    }
}
