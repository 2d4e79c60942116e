/*
 * Keeps char, bool, int, float and string values in an in-memory key-value store and persists it
 * to a file under the persistent data path, optionally encrypted by the injected cryptor and with
 * keys hashed by the injected hasher. Set and Get load the file lazily on first use. Save writes
 * each entry as four lines (key, type name, value, blank). When the written file is at least 15000
 * bytes and re-parses in ControlLoad, Save also copies it to a backup path and triggers a cloud
 * save. Load reads the same format, falling back to a cloud copy when no local file exists, and
 * then CheckSave may replace the local file with the cloud copy and reload. UseEncryption and
 * UseKeyHashing should be called before the first load or save, because they change how the file
 * text and the keys are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Alvario.Modules.Core;
using Alvario.Modules.AdvancedEncryption;
using Alvario.Modules.ChecksumChecker;
using Alvario.Modules;
using System.Threading;

namespace Alvario.Modules.SaveLoad
{
    public class SaveLoadModule : ISaveLoadModule
    {
        public delegate void SaveLoadEvent();

        public static bool UnityThread = true;

        /// <summary>
        /// Passed on every key hash, so the same plain key always maps to the same stored key in
        /// Set, Get and CheckSave.
        /// </summary>
        private const string hashAlgorithm = "SHA256";
        private string password;
        private string fileName;
        private IAdvancedEncryptionModule cryptor;
        private IChecksumCheckerModule hasher;

        /// <summary>
        /// Keys are stored as hashes when key hashing is on, and values are boxed instances of the
        /// supported types.
        /// </summary>
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Scratch table filled only by ControlLoad while it re-parses a file that was just
        /// written; it never feeds values.
        /// </summary>
        private Dictionary<string, object> checkValues = new Dictionary<string, object>();

        private int noiseSize;

        /// <summary>
        /// Set by Set and Add and cleared after a load or successful parse, so Save only rewrites
        /// the file when something changed.
        /// </summary>
        private bool isDirty;
        private bool isLoaded;
        /// <summary>
        /// True while Load is parsing, so the Add calls it makes do not trigger another Load.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Set when Clear runs before any load, so the next Load discards the file contents instead
        /// of restoring values the caller meant to wipe.
        /// </summary>
        private bool needsToClearAfterLoad;

        public event SaveLoadEvent OnSaved;

        /// <summary>
        /// Whitelist checked by CheckType; Save writes Type.ToString() names such as
        /// "System.Int32", and the loaders accept only these names.
        /// </summary>
        private readonly List<Type> supportedTypes = new List<Type>(new[]
        {
            typeof(char),
            typeof(bool),
            typeof(int),
            typeof(float),
            typeof(string)
        });

        /// <summary>
        /// Only stores the name and password; no file is touched until the first Load or Save.
        /// </summary>
        public SaveLoadModule(string fileName, string password = "YOUR_SAVE_PASSWORD")
        {
            this.fileName = fileName;
            this.password = password;
        }

        public bool UsesEncryption
        {
            get { return cryptor != null; }
        }

        public bool UsesKeyHashing
        {
            get { return hasher != null; }
        }

        /// <summary>
        /// On the main thread the path is built from Application.persistentDataPath, a Unity API
        /// meant for the main thread; on other threads the path prepared by GameManager.SavingTask
        /// is used instead.
        /// </summary>
        protected string path
        {
            get
            {
                if(Thread.CurrentThread == GameManager.MainThread)
                    return Application.persistentDataPath + "/" + fileName;
                else
                    return GameManager.SavingTask.PersistentDataPath;
            }
        }

        /// <summary>
        /// Same directory and file name with a "cloud" suffix; WriteSaveFromByteArray writes here,
        /// and Load and CheckSave read it.
        /// </summary>
        protected string cloudPath
        {
            get { return Application.persistentDataPath + "/" + fileName + "cloud"; }
        }
        public bool ExistsSavegame()
        {
            return System.IO.File.Exists(path);
        }	


        //Clear all data in memory
        public void Clear()
        {
            // Clear before the first load would otherwise be undone when the lazy Load later fills
            // values from disk.
            if (!isLoaded)
            {
                needsToClearAfterLoad = true;
            }
            values.Clear();
        }

        public void UseEncryption(IAdvancedEncryptionModule cryptor)
        {
            this.cryptor = cryptor;
        }

        public void UseKeyHashing(IChecksumCheckerModule hasher)
        {
            this.hasher = hasher;
        }

        /// <summary>
        /// Loads first so that a later Save writes the existing entries along with this one. An
        /// existing key is removed before the add, so this overwrites, and the key is hashed before
        /// use.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            if (!isLoaded && !isLoading)
                Load();
            CheckType<T>();
            if (UsesKeyHashing)
                key = hasher.CreateHashFromString(key, hashAlgorithm);
            if (values.ContainsKey(key))
            {
                values.Remove(key);
            }
            values.Add(key, value);
            isDirty = true;
        }

        /// <summary>
        /// Used by Load with keys read from the file, which are already in stored form, so no
        /// hashing is done here. During Load, isLoading is true, so the Load guard is skipped.
        /// </summary>
        private void Add<T>(string hash, T value)
        {
            if (!isLoaded && !isLoading)
                Load();

            CheckType<T>();
            
            if (values.ContainsKey(hash))
            {
                values.Remove(hash);
            }
            values.Add(hash, value);
            isDirty = true;
        }

        /// <summary>
        /// A missing key returns default(T), for example 0 for int. A present key must hold exactly
        /// T: a value saved as int read with Get&lt;float&gt; throws SaveLoadException.
        /// </summary>
        public T Get<T>(string key)
        {
            if (!isLoaded && !isLoading)
                Load();
            CheckType<T>();
            if (UsesKeyHashing)
                key = hasher.CreateHashFromString(key, hashAlgorithm);

            if (!values.ContainsKey(key))
            {
                return default(T);
            }

            object value = values[key];
            if (!(value is T))
                throw new SaveLoadException("Value with key = '" + key + "' is not of type '" + typeof(T) + "'!");
            return (T) value;

        }

        /// <summary>
        /// Same lookup as the one-argument Get, except that a missing key returns the caller's
        /// fallback instead of default(T).
        /// </summary>
        public T Get<T>(string key, T fallback)
        {
            if (!isLoaded && !isLoading)
                Load();
            
            if (!isLoaded)
                Load();
            CheckType<T>();
            if (UsesKeyHashing)
                key = hasher.CreateHashFromString(key, hashAlgorithm);
            if (!values.ContainsKey(key))
                return fallback;

            var value = values[key];
            if (!(value is T))
                throw new SaveLoadException("Value with key = '" + key + "' is not of type '" + typeof(T) + "'!");
            return (T) value;
        }

        //this only works for static data - if you use playerprefs to store count(i.e. 7) and have a loop of 0-7 it will be stored like that, so if you change the
        //remove some "i" from the loop, they will not be saved - so try to use keys fully dynamic
        public virtual void Save()
        {
            // Returns without writing while a tutorial runs; isDirty stays set, so the next Save
            // after the tutorial writes the changes.
            if(TutorialManager.tutorialRunning)
                return;

            if (isDirty && !isLoading)
            {
                StringBuilder dataBuilder = new StringBuilder();

                foreach (var item in values)
                {
                    dataBuilder.AppendLine(item.Key);
                    dataBuilder.AppendLine(item.Value.GetType().ToString());
                    // Line breaks are stripped so every entry stays exactly four lines; a string
                    // containing newlines comes back joined into one line.
                    dataBuilder.AppendLine(item.Value.ToString().Replace("\n", string.Empty).Replace("\r", string.Empty));
                    // Blank separator line: n entries give 4n lines, which the unencrypted readers
                    // check with a modulo of 4.
                    dataBuilder.AppendLine();
                }

                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);

                // When encryption is on, the whole text is encrypted as one string with the
                // password, so no line structure is visible in the file.
                if (UsesEncryption)
                {
                    string encryptedString = cryptor.EncryptString(dataBuilder.ToString(), password, true);
                    
                    System.IO.File.WriteAllText(path, encryptedString);

                }
                else
                {
                    System.IO.File.WriteAllText(path, dataBuilder.ToString());
                }

                System.IO.FileInfo fi = new System.IO.FileInfo(path);
            
                // PlayerPrefs is a Unity API, so the saved file length is recorded only when
                // saving on the main thread.
                if (GameManager.MainThread == Thread.CurrentThread)
                    PlayerPrefs.SetString("LASTSAVE", fi.Length.ToString());
            
                if (OnSaved != null)
                {
                    OnSaved();
                }

                System.IO.FileInfo savedFileInfo = new System.IO.FileInfo(path);
                // A file under 15000 bytes, or one that fails the ControlLoad re-parse, keeps the
                // local write but is neither backed up nor uploaded.
                if (savedFileInfo.Length < 15000 || !ControlLoad())
                    return;
                
                // Overwrites any previous backup with the file just written.
                System.IO.File.Copy(path, GameManager.SOSave.BackupPath, true);

                if (GoogleCloudSaver.Instance != null)
                    GoogleCloudSaver.Save();
            }
        }

        /// <summary>
        /// Returns the file bytes exactly as stored, encrypted when encryption is on, or null when
        /// no save file exists.
        /// </summary>
        public byte[] GetEncryptedSaveFileForCloudSave()
        {
            if (System.IO.File.Exists(path))
            {
                return System.IO.File.ReadAllBytes(path);
            }

            return null;
        }

        /// <summary>
        /// Writes to cloudPath rather than the live save; Load uses it when no local file exists,
        /// and CheckSave compares it with the local data.
        /// </summary>
        public void WriteSaveFromByteArray(byte[] save)
        {
            System.IO.File.WriteAllBytes(cloudPath, save);
        }
        
        /// <summary>
        /// Re-reads the file just written with the same parsing as Load, but into checkValues. It
        /// then runs each parsed value through a JSON reader. Any exception in that pass is logged,
        /// pauses the editor and makes it return false, which stops Save from backing up or
        /// uploading.
        /// </summary>
        private bool ControlLoad()
		{
			checkValues.Clear();
			string[] lines;
			if (UsesEncryption)
			{
				string decryptedString = cryptor.DecryptString(System.IO.File.ReadAllText(path), password, true);
				decryptedString = decryptedString.Replace("\r", string.Empty);
				// The encrypted branch skips the modulo-4 check; the i + 3 guard below covers the
				// trailing empty element that Split leaves.
				lines = decryptedString.Split('\n');
			}
			else
			{
				lines = System.IO.File.ReadAllLines(path);
				if (lines.Length%4 != 0)
				{
					isLoaded = false;
					isLoading = false;
					throw new SaveLoadException("Corrupted save file!\n" + string.Join("\n", lines));
				}
			}

			string[] supportedTypeStrings = supportedTypes.Select(t => t.ToString()).ToArray();
			// Example with 2 entries split from text ending in a newline: 9 elements. i = 0 and i
			// = 4 are parsed; at i = 8, i + 3 = 11 is not below 9, so the loop breaks on the
			// leftover blank.
			for (int i = 0; i < lines.Length; i += 4)
            {
                if (i + 3 >= lines.Length)
                    break;

                string key = lines[i];
                string type = lines[i + 1];

                // An unknown type line is logged and its whole four-line entry is skipped.
                if (!supportedTypeStrings.Contains(type))
                {
                    Debug.LogError("Unsupported type '" + type + "' in line " + (i + 1));
                    continue;
                }

                Type t = FindType(type);
                if (t == null) Debug.LogError("Unable to find type for '" + key + "'!");

                switch (Type.GetTypeCode(t))
                {
                    case TypeCode.Boolean:
                        checkValues.Add(key, Boolean.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Char:
                        checkValues.Add(key, Char.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        // All integer type codes are parsed with Int32.Parse.
                        checkValues.Add(key, Int32.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Single:
                        checkValues.Add(key, Single.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Double:
                        checkValues.Add(key, Double.Parse(lines[i + 2]));
                        break;
                    case TypeCode.String:
                        checkValues.Add(key, lines[i + 2]);
                        break;
                    default:
                        Debug.Log("Unexpected TypeCode " + Type.GetTypeCode(t) + " for key = " + key);
                        break;
                }
            }
			try
			{
				foreach (var kvp in checkValues)
				{
					StringReader sr = new StringReader((string)kvp.Value);
					JsonReader jsonReader = new JsonTextReader(sr);
					jsonReader.SupportMultipleContent = true;
					while (jsonReader.Read()){}
				}
			}
			catch (Exception e)
			{
				Debug.Log("GOTCHA: " + e);
				// Debug.Break pauses play mode in the editor.
				Debug.Break();
				return false;
			}
			return true;
		}
		
        /// <summary>
        /// Runs only once until isLoaded is reset. It reads the local file, or the cloud copy when
        /// there is none, rebuilds values, and finally runs CheckSave.
        /// </summary>
        public virtual void Load()
        {
            // A loading error reported by GameManager.SOSave clears isLoading, so the body below
            // can run again after an earlier load threw partway.
            if (GameManager.SOSave.LoadingError)
            {
                isLoading = false;
            }
            if (!isLoaded && !isLoading)
            {
                isLoading = true;
                // Any values set before this point are discarded, because the file contents
                // replace them.
                values.Clear();
                if (needsToClearAfterLoad)
                {
                    isLoaded = true;
                    isDirty = false;
                    isLoading = false;
                    return;
                }
                // With neither file present, or a cloud copy under 15000 bytes, the store starts
                // empty and counts as loaded.
                if (!System.IO.File.Exists(path))
                {
                    if (!System.IO.File.Exists(cloudPath))
                    {
                        isLoaded = true;
                        isDirty = false;
                        isLoading = false;
                        Debug.LogWarning("Unable to find save file! " + path);
                        return;
                    }
                    System.IO.FileInfo fi = new System.IO.FileInfo(cloudPath);
                    if (fi.Length < 15000)
                    {
                        isLoaded = true;
                        isDirty = false;
                        isLoading = false;
                        return;
                    }
                    // Copies the cloud copy into the local save path, which the check above showed
                    // does not exist yet, so it is parsed like a local save.
                    System.IO.File.Copy(cloudPath, path);
                }
                
                string[] lines;
                if (UsesEncryption)
                {
                    
                    string decryptedString = cryptor.DecryptString(System.IO.File.ReadAllText(path), password, true);
                    decryptedString = decryptedString.Replace("\r", string.Empty);
                    lines = decryptedString.Split('\n');
                }
                else
                {
                    lines = System.IO.File.ReadAllLines(path);
                    // A missing or extra line in an unencrypted file throws and leaves both flags
                    // false, so a later call tries again.
                    if(lines.Length%4 != 0)
                    {
                        isLoaded = false;
                        isLoading = false;
                        throw new SaveLoadException("Corrupted save file!\n" + string.Join("\n", lines));
                    }
                }

                string[] supportedTypeStrings = supportedTypes.Select(t => t.ToString()).ToArray();
                for (int i = 0; i < lines.Length; i += 4)
                {
                    if (i + 3 >= lines.Length)
                        break;

                    string key = lines[i];
                    string type = lines[i + 1];

                    if (!supportedTypeStrings.Contains(type))
                    {
                        Debug.LogError("Unsupported type '" + type + "' in line " + (i + 1));
                        continue;
                    }

                    Type t = FindType(type);
                    if (t == null) Debug.LogError("Unable to find type for '" + key + "'!");

                    switch (Type.GetTypeCode(t))
                    {
                        case TypeCode.Boolean:
                            // Add keeps the key exactly as read from the file, so hashed keys stay
                            // hashed.
                            Add<bool>(key, Boolean.Parse(lines[i + 2]));
                            break;
                        case TypeCode.Char:
                            Add(key, Char.Parse(lines[i + 2]));
                            break;
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                            Add(key, Int32.Parse(lines[i + 2]));
                            break;
                        case TypeCode.Single:
                            Add(key, Single.Parse(lines[i + 2]));
                            break;
                        case TypeCode.Double:
                            Add(key, Double.Parse(lines[i + 2]));
                            break;
                        case TypeCode.String:
                            Add(key, lines[i + 2]);
                            break;
                        default:
                            Debug.Log("Unexpected TypeCode " + Type.GetTypeCode(t) + " for key = " + key);
                            break;
                    }
                }
                isLoaded = true;
                // Cleared after parsing because every Add set isDirty; without this, freshly
                // loaded data would be rewritten on the next Save.
                isDirty = false;
                isLoading = false;

                // Runs only after the flags are final, because CheckSave may reset isLoaded and
                // call Load again.
                CheckSave();
            }
        }

        /// <summary>
        /// Parses the cloud copy into a local table and compares its PlaytimeStart value with the
        /// local one. When the local start time is later, or the two are equal and the cloud
        /// lastOpen is newer, the cloud file overwrites the local save and is reloaded.
        /// </summary>
        private void CheckSave()
        {
            
            if (!System.IO.File.Exists(cloudPath))
            {
                return;
            }
            // Cloud copies under 15000 bytes are ignored, matching the size check used in Load and
            // Save.
            System.IO.FileInfo fi = new System.IO.FileInfo(cloudPath);
            if (fi.Length < 15000)
            {
                return;
            }

            string[] lines;
            if (UsesEncryption)
            {
                string decryptedString = cryptor.DecryptString(System.IO.File.ReadAllText(cloudPath), password, true);
                decryptedString = decryptedString.Replace("\r", string.Empty);
                lines = decryptedString.Split('\n');
            }
            else
            {
                lines = System.IO.File.ReadAllLines(cloudPath);
                if(lines.Length%4 != 0)
                {
                    isLoaded = false;
                    isLoading = false;
                    throw new SaveLoadException("Corrupted save file!\n" + string.Join("\n", lines));
                }
            }

            string[] supportedTypeStrings = supportedTypes.Select(t => t.ToString()).ToArray();
            Type type;
            Dictionary<string, object> cloudValues = new Dictionary<string, object>();
            for (int i = 0; i < lines.Length; i += 4)
            {
                if (i + 3 >= lines.Length)
                    break;

                string key = lines[i];
                string typeString = lines[i + 1];

                if (!supportedTypeStrings.Contains(typeString))
                {
                    Debug.LogError("Unsupported type '" + typeString + "' in line " + (i + 1));
                    continue;
                }

                type = FindType(typeString);
                if (type == null) Debug.LogError("Unable to find type for '" + key + "'!");

                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean:
                        cloudValues.Add(key, Boolean.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Char:
                        cloudValues.Add(key, Char.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        cloudValues.Add(key, Int32.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Single:
                        cloudValues.Add(key, Single.Parse(lines[i + 2]));
                        break;
                    case TypeCode.Double:
                        cloudValues.Add(key, Double.Parse(lines[i + 2]));
                        break;
                    case TypeCode.String:
                        cloudValues.Add(key, lines[i + 2]);
                        break;
                    default:
                        Debug.Log("Unexpected TypeCode " + Type.GetTypeCode(type) + " for key = " + key);
                        break;
                }
            }

            string playtimeStartKey = "PlaytimeStart";
            // Hashed the same way as Set, so the lookup matches keys stored with hashing on.
            if(UsesKeyHashing)
                playtimeStartKey = hasher.CreateHashFromString(playtimeStartKey, hashAlgorithm);
            if (!cloudValues.ContainsKey(playtimeStartKey))
                return;
            
            object value = cloudValues[playtimeStartKey];
            // Only string values are compared; any other stored type leaves the local save
            // untouched.
            if (value is string)
            {
                // Reads through Get, which hashes the key, while the cloud lookup above used playtimeStartKey
                // directly.
                string playtimestart = Get<string>("PlaytimeStart");
                DateTime local;

                if(playtimestart[0].Equals(@"\"))
                    local = DateTime.Parse(JsonConvert.DeserializeObject<string>(playtimestart));
                else
                    return;
                
                
                    
                DateTime cloud = DateTime.Parse(value as string);
				
                // Local start later than cloud start: the cloud file replaces the local one,
                // isLoaded is cleared so Load parses it, and that Load runs CheckSave again on the
                // new data.
                if (DateTime.Compare(local, cloud) > 0)
                {
                    System.IO.File.Copy(cloudPath, path, true);
                    isLoaded = false;

                    Load();
                }
                
                else if (DateTime.Compare(local, cloud) == 0 && cloudValues.ContainsKey("lastOpen"))
                {
					// lastOpen is stored as a JSON-encoded string, so it is unwrapped with
					// DeserializeObject<string> before DateTime.Parse.
					if (JsonConvert.DeserializeObject<string>(Get<string>("lastOpen")) != null)
					{
						DateTime localLastOpened = DateTime.Parse(JsonConvert.DeserializeObject<string>(Get<string>("lastOpen")));
						DateTime cloudLastOpened = DateTime.Parse(JsonConvert.DeserializeObject<string>(cloudValues["lastOpen"] as string));
						if (DateTime.Compare(localLastOpened, cloudLastOpened) < 0)
						{
							System.IO.File.Copy(cloudPath, path, true); 
							isLoaded = false;

							Load();
						}
					}
                }
                
            }
        }
        
        /// <summary>
        /// Throws SaveLoadException for any T outside supportedTypes, for example Get&lt;long&gt;,
        /// before any key is hashed or read.
        /// </summary>
        private void CheckType<T>()
        {
            if (!IsSupportedType<T>())
                throw new SaveLoadException("Type is not supported! " + typeof(T));
        }

        private bool IsSupportedType<T>()
        {
            return supportedTypes.Contains(typeof(T));
        }
        
        /// <summary>
        /// Matches by the Type.ToString() name that Save writes and returns null when no supported
        /// type has that name.
        /// </summary>
        private Type FindType(string type)
        {
            foreach (var supportedType in supportedTypes)
            {
                if (supportedType.ToString().Equals(type))
                    return supportedType;
            }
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

        /// <summary>
        /// Thrown for type mismatches, unsupported types and unencrypted files whose line count is
        /// not a multiple of four.
        /// </summary>
        internal class SaveLoadException : Exception
        {
            public SaveLoadException(string message) : base(message)
            {
            }
        }

    }
}
