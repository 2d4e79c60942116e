/*
 * Module contract for hashing a string with a named algorithm into text.
 */
using Alvario.Modules.Core;

namespace Alvario.Modules.ChecksumChecker
{
    public interface IChecksumCheckerModule : IModule
    {
        string CreateHashFromString(string text, string algorithm);
    }
}
