namespace Alvario.Modules.Core
{
    /// <summary>
    /// A module that the ModuleManager holds: told when it is registered, when the game has
    /// finished loading, and disposed when all modules are unregistered.
    /// </summary>
    public interface IModule
    {
        void OnRegister();

        void OnGameInitialized();

        void Dispose();
    }
}
