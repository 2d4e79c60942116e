namespace Alvario.Modules.SaveLoad
{
    /// <summary>
    /// A save module that keeps a backup copy of its save file.
    /// </summary>
    public interface ISaveLoadAndBackupModule : ISaveLoadModule
    {
        bool DeleteSavegame();
    }
}
