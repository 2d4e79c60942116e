/*
 * Lazily fetches the save, load and backup module from ModuleManager on first access to Module,
 * then reuses that instance.
 */
using UnityEngine;
using Alvario.Modules.Core;
using Alvario.Modules.SaveLoad;

public static class SaveManager {

    static ISaveLoadAndBackupModule module;

    public static ISaveLoadAndBackupModule Module {
        get {
            if (module == null) {
                module = ModuleManager.GetModule<ISaveLoadAndBackupModule>();
            }

            return module;
        }
    }
}
