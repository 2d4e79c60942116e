/*
 * Sets up one shared translation module on Awake, reusing one already in the scene or creating a
 * new one, configures it with the serialized key and version, registers it with the module
 * manager, and serves lookups through a static method.
 */
using UnityEngine;
using Alvario.Modules.Core;
using Alvario.Modules.Translation;

public class TranslationManager : MonoBehaviour {

  public static TranslationManager Instance;
  public static TranslationModule TranslationModuleInstance;

  [SerializeField] string apiKey = string.Empty;
  [SerializeField] string languageVersion = string.Empty;

  private void Awake () {
    Instance = this;
    TranslationModuleInstance = FindObjectOfType<TranslationModule>() ?? new GameObject().AddComponent<TranslationModule>();
    DontDestroyOnLoad(TranslationModuleInstance);
    TranslationModuleInstance.SetTranslationModule(apiKey, languageVersion);
    ModuleManager.RegisterModule<TranslationModule>(TranslationModuleInstance);
  }

  public static string GetTranslation(string key) {
    if (TranslationModuleInstance != null) {
      return TranslationModuleInstance.GetTranslation(key);
    } else {
      // Callers that run before Awake has set the module get this fixed text instead of a
      // translation.
      return "translationModule not ready yet";
    }
  }
}
