using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance;

	public static bool BGMEnabled;
	public static bool EffectsEnabled;

	[SerializeField]AudioMixer SoundEffectsMixer;
	[SerializeField]AudioMixerGroup SoundEffectsGroup;
	[SerializeField]AudioMixerGroup WorldSoundEffectsGroup;
	[SerializeField]GameObject UIPlayerObject;
	AudioSource bgmPlayer;
	static AudioClip tempClip;
	static AudioSource tempSource;
	static float tempDuration;

	public AudioClip[] bgms;

	void Awake()
	{
		Instance = this;
		// Each handler is removed before it is added, so a second Awake never leaves it subscribed
		// twice and running twice per event.
		GameManager.OnSave -= SaveSoundSettings;
		GameManager.OnSave += SaveSoundSettings;
		GameManager.OnLoad -= LoadSoundSettings;
		GameManager.OnLoad += LoadSoundSettings;
		GameManager.OnInitialized -= Initialize;
		GameManager.OnInitialized += Initialize;
	}

	void Initialize()
	{
		// The music source is the one AudioSource on the UI object that StopAllUISounds keeps;
		// every other source there is a short-lived effect.
		bgmPlayer = UIPlayerObject.GetComponent<AudioSource>();

		// BGMEnabled and EffectsEnabled must already hold loaded values, so OnLoad has to fire
		// before OnInitialized.
		if (BGMEnabled)
		{
			EnableBGM();
		}
		else
		{
			StopBGM();
		}

		if (EffectsEnabled)
		{
			EnableSoundEffects();
		}
		else
		{
			StopSoundEffects();
		}
	}

	void OnDisable()
	{
		GameManager.OnInitialized -= Initialize;
		GameManager.OnSave -= SaveSoundSettings;
		GameManager.OnLoad -= LoadSoundSettings;
	}

	int counter;

	float duration;

  /// <summary>
  /// Plays the background music given the background music track number
  /// </summary>
  /// <param name="trackNumber">The track number of the background music to play</param>
	public static void PlayBGM(int trackNumber)
	{
		// The path joins "0" and the number, so track 3 loads "YI_BGM_03" but track 12 loads
		// "YI_BGM_012".
		Instance.bgmPlayer.clip = CachedResources.Load<AudioClip>("Sounds/BGM/YI_BGM_0" + trackNumber.ToString());
		Instance.bgmPlayer.Play();
	}

  /// <summary>
  /// Plays a UI sound effect
  /// </summary>
  /// <param name="soundTag">The name of the audio file to be played</param>
  /// <param name="volume">The playback volume of the audio file</param>
  public static void PlayUISound(string soundTag, float volume = 1)
  {
    // The volume argument is always overwritten here, so every UI sound plays at full volume.
    volume = 1;
    tempClip = CachedResources.Load<AudioClip>("Sounds/UI/" + soundTag);
    tempDuration = tempClip.length;
    // Each call adds its own AudioSource so overlapping sounds don't cut each other off; the
    // source is destroyed once the clip length has passed.
    tempSource = Instance.UIPlayerObject.AddComponent<AudioSource> ();
    tempSource.outputAudioMixerGroup = Instance.SoundEffectsGroup;
    tempSource.clip = tempClip;
    tempSource.volume = volume;
    tempSource.Play ();
    Destroy(tempSource, tempDuration);
	}

  /// <summary>
  /// Stops all of the ui sounds. With the exception of the bgmPlayer
  /// </summary>
  public static void StopAllUISounds()
	{
		AudioSource[] audioSources = Instance.UIPlayerObject.GetComponents<AudioSource>();
		for(int i = 0; i < audioSources.Length; i++)
		{
			if(audioSources[i] != Instance.bgmPlayer)
				Destroy(audioSources[i]);
		}
	}

  /// <summary>
  /// Plays the world sound in a gameobject via AudioSource
  /// </summary>
  /// <param name="callerObject">The gameobject with an attached AudioSource component</param>
  /// <param name="soundTag">The name of the audio file to be played</param>
  /// <param name="duration">How long in seconds do you want the file to play for? Use -1 if you want infinite looping</param>
  /// <param name="volume">Playback volume of the audio file</param>
  /// <param name="pitch">Playback pitch of the audio file</param>
  /// <param name="singularSource">Do you want to stop all other playing audio on the calling object?</param>
  /// <param name="rangeMultiplier">How loud do you want the audio file to be based on distance?</param>
  public static void PlayWorldSound(GameObject  callerObject, string soundTag, float duration = 0, float volume = 1, float pitch = 1, bool singularSource = true, float rangeMultiplier = 1) {
    // The volume argument is always overwritten here as well.
    volume = 1;
    if (singularSource) {
      // Old sources on the object fade out over a quarter second instead of stopping at once, and
      // this happens even when the new clip turns out to be missing.
      AudioSource [] sources = callerObject.GetComponents<AudioSource>();
      for (var v = 0; v < sources.Length; v++) {
        Instance.StartCoroutine (Instance.FadeToDestruction (sources[v]));
      }
    }

    tempClip = CachedResources.Load<AudioClip> ("Sounds/World/" + soundTag);
    if (tempClip == null) {
      return;
    }
    tempDuration = tempClip.length;
    tempSource = callerObject.AddComponent<AudioSource> ();
    tempSource.clip = tempClip;
    tempSource.volume = volume;
    tempSource.outputAudioMixerGroup = Instance.WorldSoundEffectsGroup;
    tempSource.pitch = pitch;
    tempSource.dopplerLevel = 0;
    // Fully 3D with doppler off, so pitch stays fixed when the object moves; at rangeMultiplier 2
    // the sound stays full volume out to 20 units and fades out by 26.
    tempSource.spatialBlend = 1;
    tempSource.minDistance = 10 * rangeMultiplier;
    tempSource.maxDistance = 13 * rangeMultiplier;

    // 0 plays the clip once, -1 loops until destroyed elsewhere, and any other value loops for
    // that many seconds.
    if (duration == 0) {
      Destroy (tempSource, tempDuration);
    } else if (duration == -1) {
      tempSource.loop = true;
    } else {
      tempSource.loop = true;
      Destroy (tempSource, duration);
    }
    tempSource.Play ();
	}

  /// <summary>
  /// Stops all world sounds from a gameobject
  /// </summary>
  /// <param name="callerObject">Gameobject with attached audiosource</param>
  public static void StopObjectWorldSounds(GameObject callerObject)
  {
    AudioSource[] sources = callerObject.GetComponents<AudioSource>();
    for (int v = 0; v < sources.Length; v++)
    {
      Destroy(sources[v]);
    }
  }

  /// <summary>
  /// Fades out and destroys all world audio sources passed into the coroutine
  /// </summary>
  IEnumerator FadeToDestruction(AudioSource source) { 
		float duration = 0.25f;
		float volume = source.volume;
		// Volume falls linearly from its starting value to zero over 0.25 s; the null check covers
		// a source destroyed by other code during the fade.
		while (duration > 0) {
			duration -= Time.deltaTime;
			var normalizedTime = duration / 0.25f;
			if (source != null)
			{
				source.volume = Mathf.Lerp(0, volume, normalizedTime);
			}

			yield return new WaitForEndOfFrame();
		}
		Destroy(source);
	}

	#region SAVELOAD

	private void SaveSoundSettings()
	{
		SoundSave save = new SoundSave()
		{
			BGMEnabled = SoundManager.BGMEnabled,
			EffectsEnabled = SoundManager.EffectsEnabled
		};

		SaveManager.Module.Set<string>("soundSettings", Newtonsoft.Json.JsonConvert.SerializeObject(save));
	}

	private void LoadSoundSettings()
	{
		// With no saved entry, both music and effects default to on.
		if (SaveManager.Module.Get<string>("soundSettings") != null)
		{
			SoundSave save = Newtonsoft.Json.JsonConvert.DeserializeObject<SoundSave>(SaveManager.Module.Get<string>("soundSettings"));

			SoundManager.BGMEnabled = save.BGMEnabled;
			SoundManager.EffectsEnabled= save.EffectsEnabled;
		}
		else
		{
			SoundManager.BGMEnabled = true;
			SoundManager.EffectsEnabled = true;
		}
	}

	#endregion

	#region SETTINGS

  /// <summary>
  /// Stops and mutes background music
  /// </summary>
	public static void StopBGM()
	{
		// -80 dB mutes the mixer group without stopping playback, so unmuting resumes the same
		// track.
		Instance.SoundEffectsMixer.SetFloat("BGMVolume", -80);
	}

  /// <summary>
  /// Enables and unmutes background music
  /// </summary>
	public static void EnableBGM()
	{
		Instance.SoundEffectsMixer.SetFloat("BGMVolume", 0);
	}

  /// <summary>
  /// Disables ui sounds
  /// </summary>
	public static void StopSoundEffects()
	{
		Instance.SoundEffectsMixer.SetFloat("SoundEffectsVolume", -80);
	}

	public static void EnableSoundEffects()
	{
		Instance.SoundEffectsMixer.SetFloat("SoundEffectsVolume", 0);
	}

  /// <summary>
  /// Stops all world sounds
  /// </summary>
  public static void StopWorldSoundEffects() { 
		Instance.SoundEffectsMixer.SetFloat("WorldSoundEffectsVolume", -80f);
	}

  /// <summary>
  /// Enables all world sound effects
  /// </summary>
  public static void EnableWorldSoundEffects() { 
		Instance.SoundEffectsMixer.SetFloat("WorldSoundEffectsVolume", 0f);
	}

	#endregion

	#region Classes
	class SoundSave
	{
		public bool BGMEnabled;
		public bool EffectsEnabled;
	}
	#endregion
}
