using Alvario.Modules.Core;

namespace Alvario.Modules.SaveLoad
{
    /// <summary>
    /// Reads saved data from the game's backend. No backend server is part of this project, so there
    /// is no saved data to read and GetSavedData gives null.
    /// </summary>
    public class BackendModule : IModule
    {
        public string GetSavedData(string key)
        {
            return null;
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
