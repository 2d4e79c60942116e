using UnityEngine;

public class LoadingCheckHelper : MonoBehaviour
{
    /// <summary>
    /// When true, Load does not refresh the backup file.
    /// </summary>
    public bool LoadingError; //error when loading savegame - false if no error occured (important for creating next backup)
    public string BackupPath;
}
