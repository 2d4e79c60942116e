using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Alvario.Modules.Core;

namespace Alvario.Modules.SaveLoad
{
    /// <summary>
    /// Keeps typed values under string keys and writes them to a save file.
    /// </summary>
    public interface ISaveLoadModule : IModule
    {
        bool ExistsSavegame();

        void UseEncryption(IAdvancedEncryptionModule cryptor);

        void UseKeyHashing(IChecksumCheckerModule hasher);

        void Set<T>(string key, T value);

        T Get<T>(string key);

        void Save();

        void Load();
    }
}
