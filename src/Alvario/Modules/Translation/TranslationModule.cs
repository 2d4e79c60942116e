/*
 * Loads translation tables for all languages and exposes the table for the device language through
 * GetTranslation. On registration it first asks the translation service for its version list and
 * takes the last-modified time of the configured active version. It then loads a cached copy from
 * persistentDataPath or a bundled resource, downloads all translations, selects the current
 * language, and writes the result back to the cache file. allData is static, so all instances
 * share it, and the loadingData flag makes download and save coroutines wait for one another.
 * OnLanguageLoaded subscribers are invoked and then the event is cleared, so each subscription
 * fires at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Alvario.Languages;
using Alvario.Modules.Core;

namespace Alvario.Modules.Translation
{
    [ExecuteInEditMode]
    public class TranslationModule : MonoBehaviour, ITranslationModule
    {
        /// <summary>
        /// JSON shape of the whole data set: content maps a language code to that language's
        /// key-to-text table.
        /// </summary>
        private class AllLanguageData
        {
            public LastMod last_modified;

            // ReSharper disable once InconsistentNaming
            private string used_branches;

            public string lastLanguageCode;
            public Dictionary<string, Dictionary<string, string>> content = new Dictionary<string, Dictionary<string, string>>();
        }

        public class LastMod
        {
            public string date;
            public string timezone;
            public string timezone_type;
        }

        /// <summary>
        /// One entry of the service's version list, matched against the configured version and
        /// active flag.
        /// </summary>
        private class TranslationVersion
        {
            public string id;
            public string version;
            public bool active;
            public LastMod last_translation_modification;
        }

        /// <summary>
        /// Static and shared by all instances; it is replaced wholesale each time cached, bundled
        /// or downloaded data is parsed.
        /// </summary>
        private static AllLanguageData allData = new AllLanguageData();
        
        public delegate void languageLoaded();
        
        public static event languageLoaded OnLanguageLoaded;
        
        DateTime savedModificationTime = new DateTime();
        DateTime serverLastModified = new DateTime();
        /// <summary>
        /// Unix seconds of serverLastModified, appended to the download request; it stays 0 when no
        /// active version matches.
        /// </summary>
        private int serverLastModifiedUnixTime;
        
        private string apiKey;

        public Dictionary<string, string> currentLanguage;
        private string languageCode;
        private TextAsset translationDataAsset;
        private string translationDataString;
        private bool loadingData;

        private string url;
        private string version;
        
        bool dataLoaded = false;
        
        public bool Done;

        public TranslationModule(string apikey, string version)
        {
            apiKey = apikey;
            this.version = version;
            url = "https://translation-service.example";
        }

        public void SetTranslationModule(string apiKey, string version)
        {
            this.apiKey = apiKey;
            this.version = version;
            url = "https://translation-service.example";
        }

        /// <summary>
        /// An unknown code leaves the current table unchanged. Keys are lowercased to match the
        /// lowercased lookups in GetTranslation. languageCode is not updated here.
        /// </summary>
        public void ChangeLanguage(string languageCode)
        {
            if (allData.content.ContainsKey(languageCode))
            {
                // Creates the table here when no language has been loaded yet.
                if (currentLanguage == null)
                    currentLanguage = new Dictionary<string, string>();
                currentLanguage.Clear();
                foreach (var trans in allData.content[languageCode])
                    currentLanguage.Add(trans.Key.ToLower(), trans.Value);
            }
        }
        
        public void Dispose()
        {
            
        }

        /// <summary>
        /// The key is trimmed and lowercased first, so " Menu_Play " looks up "menu_play". Missing
        /// data or keys return a readable placeholder text instead of null.
        /// </summary>
        public string GetTranslation(string key)
        {
            key = key.Trim();
            key = key.ToLower();
            if (allData == null || currentLanguage == null)
                return "translation not found for " + key;

            // Distinguishes a table that is still empty before any load from a key that is simply
            // absent.
            if (!dataLoaded && currentLanguage.Count == 0)
                return "translation not loaded yet";

            string translatedText;
            if (currentLanguage.TryGetValue(key, out translatedText))
                return translatedText;

            return "translation not found for " + key;
        }

        public void OnGameInitialized()
        {
            
        }

        public List<string> GetAvailableLanguages()
        {
            var languages = new List<string>();
            foreach (var language in allData.content)
            {
                languages.Add(language.Key);
            }
            return languages;
        }

        public void OnRegister()
        {
            StartCoroutine(GetLastModificationTimestamp());
        }

        public IEnumerator GetLastModificationTimestamp()
        {
            var metaData = new WWW(url + "/api/project/" +  apiKey + "/versions");
            
            yield return metaData;
            
            if (metaData.error != null && metaData.error != string.Empty)
                Debug.Log(metaData.error);
            else
            {
                var allVersions = JsonConvert.DeserializeObject<List<TranslationVersion>>(metaData.text);

                // Every active entry with the configured version overwrites the timestamp, so the
                // last match in the list wins.
                foreach (var currentVersion in allVersions)
                {
                    if (currentVersion.version == version && currentVersion.active)
                    {
                        DateTime.TryParse(currentVersion.last_translation_modification.date, out serverLastModified);
                        // Seconds since the 1970 epoch in UTC, truncated to an int.
                        serverLastModifiedUnixTime = (int)(serverLastModified.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                    }
                }
            }
            // Runs whether or not the metadata request failed; in that case the timestamp stays at
            // its previous value.
            LoadLanguageData();
            StartCoroutine(GetAllTranslationData());
        }

        /// <summary>
        /// Falls back to "en" when the device language is not in the loaded data.
        /// </summary>
        public void CheckProjectLanguages()
        {
            if (allData == null)
            {
                return;
            }
            if(!allData.content.ContainsKey(languageCode))
                languageCode = "en";
        }
        
        public IEnumerator GetAllTranslationData()
        {
            translationDataAsset = new TextAsset();
            languageCode = LanguageHelper.GetLanguageCode(Application.systemLanguage).ToLower();

            // Polls once a second while another download is running; LoadLanguageData can start
            // one before OnRegister's own call does.
            while (loadingData)
            {
                yield return new WaitForSeconds(1f);
            }

            loadingData = true;

            var translationData = new WWW(url + "/api/project/all/" + apiKey + "/" + version + "$" + serverLastModifiedUnixTime);

            yield return translationData;

            if (translationData.error != null && translationData.error != string.Empty)
            {
                Debug.Log(translationData.error);
                loadingData = false;
                yield break;
            }

            // A body of exactly "[]" keeps the current allData, so cached or bundled data stays in
            // use.
            if (translationData.text != "[]")
            {
                allData = JsonConvert.DeserializeObject<AllLanguageData>(translationData.text);
            }
            
            CheckProjectLanguages();
            LoadCurrentLanguage();

            loadingData = false;
            // Started after loadingData is cleared, so the save coroutine writes immediately.
            StartCoroutine(SaveAfterLoadingAndChecking());

            if (OnLanguageLoaded != null)
            {
                Done = true;
                OnLanguageLoaded();
                OnLanguageLoaded = null;
                dataLoaded = true;
            }
        }

        /// <summary>
        /// Rebuilds the table with lowercased keys when the language exists; otherwise the previous
        /// table is kept. The code is recorded in allData so that it goes into the cache file.
        /// </summary>
        private void LoadCurrentLanguage()
        {
            if (allData != null)
            {
                if (allData.content.ContainsKey(languageCode))
                {
                    currentLanguage = new Dictionary<string, string>();
                    foreach (var trans in allData.content[languageCode])
                        currentLanguage.Add(trans.Key.ToLower(), trans.Value);
                }

                allData.lastLanguageCode = languageCode;
                
                if(OnLanguageLoaded != null && currentLanguage!=null)
                {
                    Debug.Log("Language Loaded");
                    OnLanguageLoaded();
                    OnLanguageLoaded = null;
                }
                dataLoaded = true;
            }
        }

        /// <summary>
        /// Tries the cache file first, then the bundled resource, and only downloads when neither
        /// exists; the resource result is assigned inside the condition.
        /// </summary>
        public void LoadLanguageData()
        {
            translationDataAsset = new TextAsset();
            languageCode = LanguageHelper.GetLanguageCode(Application.systemLanguage).ToLower();
            Debug.Log("Load language lata");
            if (System.IO.File.Exists(Application.persistentDataPath + "/translationData.txt"))
            {
                Debug.Log("Loading local language data");
                translationDataString = System.IO.File.ReadAllText(Application.persistentDataPath + "/translationData.txt");
                allData = JsonConvert.DeserializeObject<AllLanguageData>(System.IO.File.ReadAllText(Application.persistentDataPath + "/translationData.txt"));
                CheckProjectLanguages();
                LoadCurrentLanguage();
            }
            else if ((translationDataAsset = Resources.Load("LanguageData/translationData") as TextAsset) != null)
            {
                Debug.Log("Loading resource language data");
                translationDataString = translationDataAsset.text;
                allData = JsonConvert.DeserializeObject<AllLanguageData>(translationDataAsset.text);
                CheckProjectLanguages();
                LoadCurrentLanguage();
            }
            else
            {
                StartCoroutine(GetAllTranslationData());
            }
        }

        /// <summary>
        /// Serializes the whole shared data set into the cache file that LoadLanguageData reads
        /// first on the next launch.
        /// </summary>
        public IEnumerator SaveAfterLoadingAndChecking()
        {
            while (loadingData)
            {
                yield return new WaitForSeconds(1f);
            }
            translationDataString = JsonConvert.SerializeObject(allData);
            System.IO.File.WriteAllText(Application.persistentDataPath + "/translationData.txt", translationDataString);
        }
    }
}
