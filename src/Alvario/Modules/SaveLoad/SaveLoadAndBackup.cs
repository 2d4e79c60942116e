using UnityEngine;

namespace Alvario.Modules.SaveLoad
{
    /// <summary>
    /// Save module that keeps a copy of the save file in persistentDataPath and can fall back to it
    /// or to the cloud file.
    /// </summary>
    public class SaveLoadAndBackup : SaveLoadModule, ISaveLoadAndBackupModule
    {
        private string fileNameBackup;

        public SaveLoadAndBackup(string fileName, string backupFilename, string password = "PASSWORD_PLACEHOLDER") : base(fileName, password)
        {
            fileNameBackup = backupFilename;
        }
// MODUL THAT CONTROLS A SAVEGFILE WITH ENCRYPTION AND DECRYPTION - WITH A BACKUP FILE

        //LOADS SAVE FILE, IF THERE IS AN EXCEPTION IT LOADS THE BACKUP, WORKS ON START

        private string pathBackup
        {
            get { return Application.persistentDataPath + "/" + fileNameBackup; }
        }

        /// <summary>
        /// With LASTSAVE set, a save under 15000 bytes counts as unusable. A replacement is used
        /// only above 15000 bytes, so a backup of exactly 15000 bytes is skipped.
        /// </summary>
        public override void Load()
        {
            GameManager.SOSave.BackupPath = pathBackup;
            if (PlayerPrefs.HasKey("LASTSAVE")) //IF CLOUD DATA HAS BEEN COPIED
            {//CHECK IF SAVEGAME IS MORE THEN 15KB - OTHERWISE FALLBACK TO BACKUP OR CLOUD SAVE
                if (System.IO.File.Exists(path))
                {
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(path);
                    // If neither backup nor cloud file is large enough, the small save stays and
                    // is loaded as it is.
                    if (fInfo.Length < 15000) //15.000 bytes
                    {
                        //IF I file is smaller then 15k bytes - it might be corrupted - load backup or cloud savegame if backup is no good
                        if (System.IO.File.Exists(pathBackup))
                        {
                            System.IO.FileInfo fInfoBackup = new System.IO.FileInfo(pathBackup);
                            if (fInfoBackup.Length > 15000) //15.000 bytes
                            {
                                //backup file is valid
                                System.IO.File.Copy(pathBackup, path, true);
                            }
                            else
                            {//otherwise cloud savegame
                                if (System.IO.File.Exists(cloudPath))
                                {
                                    System.IO.FileInfo fInfoCloud = new System.IO.FileInfo(cloudPath);
                                    if (fInfoCloud.Length > 15000) //15.000 bytes
                                    {
                                        System.IO.File.Copy(cloudPath, path, true);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //NO SAVEGAME - USE CLOUD DATA
                    if (System.IO.File.Exists(cloudPath))
                    {
                        System.IO.FileInfo fInfoCloud = new System.IO.FileInfo(cloudPath);
                        // If the cloud file is too small and there is no backup, the code falls
                        // through to base.Load.
                        if (fInfoCloud.Length < 15000) //15.000 bytes
                        {
                            {//cloud savegame too small - use backup
                                if (System.IO.File.Exists(pathBackup))
                                {
                                    Debug.LogError("savegame not found (" + path + ") - loading backup...");
                                    // Returning here skips SaveBackup.
                                    LoadBackup();
                                    return;
                                }
                            }
                        }
                        else
                        {//otherwise use cloud savegame
                            System.IO.File.Copy(cloudPath, path, true);
                            // Deleted only after the cloud copy is adopted.
                            PlayerPrefs.DeleteKey("LASTSAVE");
                        }
                    }
                    else
                    {
                        if (System.IO.File.Exists(pathBackup))
                        {
                            Debug.LogError("savegame not found (" + path + ") - loading backup...");
                            LoadBackup();
                            return;
                        }
                    }
                }
            }
            try
            {
                base.Load(); //load savegame file
            }
            catch (System.Exception e)
            {
                Debug.LogError("exception when loading savegame - loading backup...");
                Debug.LogError(e);
                // Set before LoadBackup, which falls back to the cloud file only while this flag
                // is true. Nothing here sets it back to false.
                GameManager.SOSave.LoadingError = true;
                LoadBackup();
            }
            if (!GameManager.SOSave.LoadingError) //SAVE BACKUP ONLY WHEN LOADING TRIGGERED NO ERROR
            {
                // Backup is refreshed only after an error-free load, so a failed save never
                // overwrites it.
                SaveBackup();
            }
        }
        //### DELETE
        public bool DeleteSavegame()
        {
            bool returnValue = false;
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
                if (System.IO.File.Exists(pathBackup))
                {
                    System.IO.File.Delete(pathBackup);
                }
                PlayerPrefs.DeleteKey("LASTSAVE"); //WHEN DELETING GAME IS FINSIHED - STOP CHECKING CLOUD FOR NEW SAVEGAMES, EVERYTHING IS DELETED
                return true;
            }
            return returnValue;
        }

        private void SaveBackup()
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Copy(path, pathBackup, true);
            }
        }

        /// <summary>
        /// Order is the backup, then the cloud file (only after a load error and at 15000 bytes or
        /// more), otherwise SaveLoadException.
        /// </summary>
        public void LoadBackup()
        {
            if (System.IO.File.Exists(pathBackup))
            {
                System.IO.File.Copy(pathBackup, path, true);
            }
            else
            {//check cloud backup - only on error
                if (System.IO.File.Exists(cloudPath) && GameManager.SOSave.LoadingError)
                {
                    System.IO.FileInfo fInfoCloud = new System.IO.FileInfo(cloudPath);
                    if (fInfoCloud.Length < 15000) //15.000 bytes
                    {
                        // A cloud file that is too small ends the method without loading anything.
                        return;
                    }
                    System.IO.File.Copy(cloudPath, path, true);
                }
                else
                {
                    throw new SaveLoadException("No Backup File found!");
                }
            }
            // Exceptions here are not caught in this class.
            base.Load();
        }
    }
}
