/*
 * Keeps one persistent audio object that plays looping music with fades and one-shot or looping 2D
 * and 3D sound effects, and saves the music and sound volumes to PlayerPrefs. Each music track is
 * an AudioSource added to this object and tracked by an integer id. Callers set a target volume,
 * and Update moves each source toward it, destroys sources that have faded out, and then clamps
 * every track under a cap that eases toward the value FixedUpdate derives. Sound effects get their
 * own added components, kept in a list that is pruned before each new sound. The on/off flags and
 * volumes are static, and the static methods go through Instance, so Awake must run before any of
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour

{
	public delegate void ClipEventDelegate();

	/// <summary>
	/// The single surviving manager. Every static method dereferences it, so calling one before
	/// Awake has run throws.
	/// </summary>
	public static AudioManager Instance;

	[SerializeField]
	private AudioListener audioListener;

	public float FadeTime;

	/// <summary>
	/// Looping ambience sources owned elsewhere. Only their enabled state and volume are managed
	/// here, through ChangeSoundVolume.
	/// </summary>
	private List<AudioSource> ambientAudioSources;

	[SerializeField]
    private string playerPrefsSaveIndexMusic;

	[SerializeField]
	private string playerPrefsSaveIndexSound;

	/// <summary>
	/// Music tracks with their target volumes, in the order they were started. Ids are never
	/// reused, so a stale id simply fails to match.
	/// </summary>
	private List<AudioManagerSource> audioManagerSources;

	private List<SoundClipEvent> soundClipEvents;

    [Header("Some Sounds...")]
    [SerializeField]
    public AudioClip SoundCanTrain;
    public AudioClip SoundCoinsAdded;
    public AudioClip SoundMoneyAdded;
    public AudioClip SoundCounterMoneyIncreased;
    public AudioClip SoundXPAdded;
    public AudioClip SoundPopup;
    public AudioClip SoundWobble;
    public AudioClip SoundTimeCounter;

    /// <summary>
    /// These four are static, so they outlive the instance. musicActive and soundActive are false
    /// until LoadAudioSettings has run.
    /// </summary>
    private static bool musicActive;

	private static bool soundActive;

	private static float volumeMusic;

	private static float volumeSound;

	private int newId;

    /// <summary>
    /// Ceiling applied to every music source each frame. It eases toward newOverallMaxMusicVolume,
    /// which is derived from the forced value each physics step.
    /// </summary>
    private float overallMaxMusicVolume = 1f;
    private float newOverallMaxMusicVolume = 1f;

    private float forcedOverallMaxMusicVolume = 1f;

    public AudioClip SoundConfettiAdded;

    /// <summary>
    /// Sources created by PlaySound. Entries become null once Unity destroys the component a second
    /// after its clip ends.
    /// </summary>
    private List<AudioSource> soundAudioSources = new List<AudioSource>();

    [Header("Lower Music Volume when...")]
    [SerializeField]
    private bool NearbyCircusCharacterMusicLow = true;
    [SerializeField]
    private bool NearbyVisitorsMusicLow = true;

    /// <summary>
    /// Assigning a non-empty list immediately applies the current sound state to it. In the usual
    /// case the factor is 1, for example volumeSound 0.6 reapplied as 0.6, so the sources are only
    /// enabled or disabled.
    /// </summary>
    public static List<AudioSource> AmbientAudioSources
	{
		get
		{
			return Instance.ambientAudioSources;
		}
		set
		{
			Instance.ambientAudioSources = value;
			if (Instance.ambientAudioSources.Count > 0)
			{
				ChangeSoundVolume(soundActive ? volumeSound : 0f);
			}
		}
	}

	/// <summary>
	/// The lists are created before LoadAudioSettings because ChangeMusicVolume iterates
	/// audioManagerSources. The new empty ambient list has a count of 0, so its setter does not
	/// apply volumes.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			Object.DontDestroyOnLoad(base.gameObject);
			soundClipEvents = new List<SoundClipEvent>();
			audioManagerSources = new List<AudioManagerSource>();
			AmbientAudioSources = new List<AudioSource>();
			LoadAudioSettings();
		}
		else
		{
			// A duplicate created by a reloaded scene first prunes destroyed ambient sources from
			// the surviving instance's list, then removes itself.
			for (int i = AmbientAudioSources.Count - 1; i >= 0; i--)
			{
				if (AmbientAudioSources[i] == null)
				{
					AmbientAudioSources.RemoveAt(i);
				}
			}
			Object.Destroy(base.gameObject);
		}
	}

    /// <summary>
    /// Also sets the current target, but the next FixedUpdate recomputes the target from the forced
    /// value, so the forced value is what lasts.
    /// </summary>
    public static void ForceOverallMaxMusicVolume(float newForcedOverallMaxMusicVolume)
    {
        Instance.forcedOverallMaxMusicVolume = Instance.newOverallMaxMusicVolume = newForcedOverallMaxMusicVolume;
    }

    private void LoadAudioSettings()
	{
		// A missing key falls back to full volume 1. A saved 0 means the channel was switched off.
		volumeMusic = PlayerPrefs.GetFloat(playerPrefsSaveIndexMusic, 1f);
		volumeSound = PlayerPrefs.GetFloat(playerPrefsSaveIndexSound, 1f);
		ChangeMusicVolume(volumeMusic);
		// Music saved as off rescales from full volume when it is turned back on, not from 0.
		volumeMusic = (volumeMusic > 0f) ? volumeMusic : 1f;
		ChangeSoundVolume(volumeSound);
	}

	private void Update()
	{
        HandleSoundClipEvents();
		ChangeFadeVolume();
	}

    private void FixedUpdate()
    {
        UpdateOverallMusicVolume();
    }

    private void UpdateOverallMusicVolume()
    {
        // Until an AudioListener exists, the target cap is left unchanged.
        if (audioListener == null)
        {
            audioListener = FindObjectOfType<AudioListener>();
            if (audioListener == null)
            {
                return;
            }
        }

        bool isCircusCharacterNearby = false;

        Vector3 audioListenerPosition = CameraManager.Instance.transform.position;

        // Lowers the target to 0.2 only when the forced cap is above it; otherwise the target is
        // the forced cap itself.
        if (isCircusCharacterNearby && forcedOverallMaxMusicVolume > 0.2f)
        {
            newOverallMaxMusicVolume = 0.2f;
        }
        else
        {
            newOverallMaxMusicVolume = forcedOverallMaxMusicVolume;
        }
    }

    private void HandleSoundClipEvents()
    {
        // Each callback runs once, on the first frame its timer reaches zero, and is then cleared
        // so later frames skip it.
        for (int i = 0; i < soundClipEvents.Count; i++)
        {
            soundClipEvents[i].Timer -= Time.deltaTime;
            if (soundClipEvents[i].Timer <= 0f && soundClipEvents[i].ClipEvent != null)
            {
                soundClipEvents[i].ClipEvent();
                soundClipEvents[i].ClipEvent = null;
            }
        }
    }

    private void ChangeFadeVolume()
    {
        // Each frame moves a source by deltaTime / FadeTime × volumeMusic, so a fade from 0 to a
        // full track takes FadeTime seconds. For example, FadeTime 2 with volumeMusic 0.5 moves
        // 0.25 per second and reaches a target of 0.5 in 2 s. With FadeTime at zero or below, the
        // volume snaps to the target.
        for (int i = 0; i < audioManagerSources.Count; i++)
        {
            if (audioManagerSources[i].Source.volume < audioManagerSources[i].VolumeValue)
            {
                audioManagerSources[i].Source.volume += Time.deltaTime * (1f / FadeTime) * volumeMusic;
                if (audioManagerSources[i].Source.volume >= audioManagerSources[i].VolumeValue || FadeTime <= 0f)
                {
                    audioManagerSources[i].Source.volume = audioManagerSources[i].VolumeValue;
                }
            }
            else if (audioManagerSources[i].Source.volume > audioManagerSources[i].VolumeValue || audioManagerSources[i].DestroyAfterFading)
            {
                audioManagerSources[i].Source.volume -= Time.deltaTime * (1f / FadeTime) * volumeMusic;
                if (audioManagerSources[i].Source.volume <= audioManagerSources[i].VolumeValue || FadeTime <= 0f)
                {
                    audioManagerSources[i].Source.volume = audioManagerSources[i].VolumeValue;
                    if (audioManagerSources[i].DestroyAfterFading)
                    {
                        // Removes only the AudioSource component, not the manager's GameObject.
                        Destroy(audioManagerSources[i].Source);
                        audioManagerSources.RemoveAt(i);
                    }
                }
            }
        }

        // The cap moves 2 volume units per second, so dropping from 1 to 0.2 takes 0.4 s instead
        // of cutting instantly.
        if (newOverallMaxMusicVolume > overallMaxMusicVolume)
        {
            overallMaxMusicVolume += Time.deltaTime * 2f;
            if (overallMaxMusicVolume > newOverallMaxMusicVolume)
                overallMaxMusicVolume = newOverallMaxMusicVolume;
        }
        else if (newOverallMaxMusicVolume < overallMaxMusicVolume)
        {
            overallMaxMusicVolume -= Time.deltaTime * 2f;
            if (overallMaxMusicVolume < newOverallMaxMusicVolume)
                overallMaxMusicVolume = newOverallMaxMusicVolume;
        }

        // Runs after the fade, so the cap wins over any target above it.
        for (int i = 0; i < audioManagerSources.Count; i++)
        {
            if (audioManagerSources[i].Source.volume > overallMaxMusicVolume)
            {
                audioManagerSources[i].Source.volume = overallMaxMusicVolume;
            }
        }
    }

    /// <summary>
    /// Starts the looping clip at volume 0 and lets ChangeFadeVolume raise it; the returned id is
    /// needed to fade or cross-fade it later. When music is off the source is disabled until music
    /// is turned back on.
    /// </summary>
    public static int FadeInMusic(AudioClip audioClip, float volumeModification = 1f)
	{
		AudioSource audioSource = (AudioSource)Instance.gameObject.AddComponent(typeof(AudioSource));
		audioSource.clip = audioClip;
		audioSource.loop = true;
		audioSource.volume = 0f;
		audioSource.priority = 0;
		audioSource.Play();
		audioSource.enabled = musicActive;
		AudioManagerSource audioManagerSource = new AudioManagerSource();
		audioManagerSource.Id = Instance.newId;
		audioManagerSource.Source = audioSource;
		// The target is an absolute volume. For example, volumeModification 0.8 with volumeMusic
		// 0.5 gives 0.4, and ChangeMusicVolume later rescales it.
		audioManagerSource.VolumeValue = volumeModification * volumeMusic;
		audioManagerSource.DestroyAfterFading = false;
		Instance.audioManagerSources.Add(audioManagerSource);
		Instance.newId++;
		return audioManagerSource.Id;
	}

	public static void FadeOutMusic(int id)
	{
		// An unknown id gives -1 and the call does nothing, which makes fading out the initial id
		// of -1 harmless.
		int sourceIndex = Instance.audioManagerSources.FindIndex((AudioManagerSource obj) => obj.Id == id);
		if (sourceIndex >= 0 && sourceIndex < Instance.audioManagerSources.Count)
		{
			Instance.audioManagerSources[sourceIndex].DestroyAfterFading = true;
			Instance.audioManagerSources[sourceIndex].VolumeValue = 0f;
		}
	}

	public static int CrossFadeMusic(AudioClip audioClip, int id, float volumeModification = 1f)
	{
		// The old track keeps playing while it fades down, so both are audible during the
		// crossfade.
		FadeOutMusic(id);
		return FadeInMusic(audioClip, volumeModification);
	}

	public static void FadeMusic(int id, float volumeModification)
	{
		int sourceIndex = Instance.audioManagerSources.FindIndex((AudioManagerSource obj) => obj.Id == id);
		if (sourceIndex >= 0 && sourceIndex < Instance.audioManagerSources.Count)
		{
			// Unlike FadeOutMusic, the source is kept even when the target is 0.
			Instance.audioManagerSources[sourceIndex].VolumeValue = volumeModification * volumeMusic;
		}
	}

	public static AudioSource GetMusicAudioSource(int audioManagerID)
	{
		foreach (AudioManagerSource audioManagerSource in Instance.audioManagerSources)
		{
			// Returns null for an id whose source has been destroyed after fading out.
			if (audioManagerSource != null && audioManagerSource.Source != null && audioManagerSource.Source.clip != null && audioManagerSource.Id == audioManagerID)
			{
				return audioManagerSource.Source;
			}
		}
		return null;
	}

	public static void ChangeMusicVolume(float newVolume)
	{
		if (newVolume > 0f)
		{
			musicActive = true;
			// Rescales every track proportionally. For example, going from 0.5 to 1 gives a factor
			// of 2, so a target of 0.4 becomes 0.8. When the old volume is 0, the factor is 1.
			float volumeFactor = ((volumeMusic > 0f) ? (newVolume / volumeMusic) : 1f);
			for (int i = 0; i < Instance.audioManagerSources.Count; i++)
			{
				Instance.audioManagerSources[i].Source.enabled = true;
				Instance.audioManagerSources[i].VolumeValue *= volumeFactor;
				Instance.audioManagerSources[i].Source.volume *= volumeFactor;
			}
			volumeMusic = newVolume;
		}
		else
		{
			// volumeMusic is kept while music is off, so turning music back on rescales relative
			// to the last audible level.
			musicActive = false;
			for (int j = 0; j < Instance.audioManagerSources.Count; j++)
			{
				Instance.audioManagerSources[j].Source.enabled = false;
			}
		}
        // Saves the raw argument, so 0 is stored and reloaded as off.
        PlayerPrefs.SetFloat(Instance.playerPrefsSaveIndexMusic, newVolume);
    }

	public static void ChangeSoundVolume(float newVolume)
	{
		if (newVolume > 0f)
		{
			soundActive = true;
            // Effect sources are only re-enabled, not rescaled. Their volume was fixed when they
            // started; only ambient sources follow the new level.
            foreach (AudioSource soundAudioSource in Instance.soundAudioSources)
            {
                if (soundAudioSource != null)
                {
                    soundAudioSource.enabled = true;
                }
            }
            float volumeFactor = ((volumeSound > 0f) ? (newVolume / volumeSound) : 1f);
			foreach (AudioSource ambientAudioSource in AmbientAudioSources)
			{
				if (ambientAudioSource != null)
				{
					ambientAudioSource.enabled = true;
					ambientAudioSource.volume *= volumeFactor;
				}
			}
			volumeSound = newVolume;
		}
		else
		{
            soundActive = false;
            foreach (AudioSource soundAudioSource in Instance.soundAudioSources)
            {
                if (soundAudioSource != null)
                {
                    soundAudioSource.enabled = false;
                }
            }
            foreach (AudioSource ambientAudioSource in AmbientAudioSources)
            {
                if (ambientAudioSource != null)
                {
                    ambientAudioSource.enabled = false;
                }
            }
        }
        PlayerPrefs.SetFloat(Instance.playerPrefsSaveIndexSound, newVolume);
    }

    public static float GetMusicVolume()
	{
		return musicActive ? volumeMusic : 0f;
	}

	public static float GetSoundVolume()
	{
		return soundActive ? volumeSound : 0f;
	}

	public static void PlaySound(AudioClip audioClip, float volumeModificator = 1f, bool loop = false)
	{
		// Nothing is created while sound is off, and nothing is queued to play later.
		Instance.CleanSoundAudioSources();
		if (soundActive)
		{
			AudioSource audioSource = (AudioSource)Instance.gameObject.AddComponent(typeof(AudioSource));
			audioSource.priority = 1;
			audioSource.clip = audioClip;
			audioSource.loop = loop;
			audioSource.volume = volumeModificator * volumeSound;
			audioSource.Play();
			if (!loop)
			{
				// The extra second keeps the component alive past the clip's end. Looping sources
				// are never destroyed here and stay until stopped and removed elsewhere.
				Object.Destroy(audioSource, audioClip.length + 1f);
			}
			Instance.soundAudioSources.Add(audioSource);
		}
	}

	public void PlaySoundEffect(AudioClip audioClip)
	{
		PlaySound(audioClip);
	}

	public void PlayLoopingSoundEffect(AudioClip audioClip)
	{
		PlaySound(audioClip, 1f, true);
	}

	public static void PlaySound(AudioClip audioClip, ClipEventDelegate eventAfterPlaying, float volumeModificator = 1f, bool loop = false)
	{
		Instance.CleanSoundAudioSources();
		// The callback is queued even when sound is off, so it still fires after the clip's length
		// without any audio. Its timer uses the clip length whether or not the sound loops.
		SoundClipEvent soundClipEvent = new SoundClipEvent();
		soundClipEvent.Clip = audioClip;
		soundClipEvent.ClipEvent += eventAfterPlaying;
		soundClipEvent.Timer = audioClip.length;
		Instance.soundClipEvents.Add(soundClipEvent);
		if (soundActive)
		{
			AudioSource audioSource = (AudioSource)Instance.gameObject.AddComponent(typeof(AudioSource));
			audioSource.priority = 1;
			audioSource.clip = audioClip;
			audioSource.loop = loop;
			audioSource.volume = volumeModificator * volumeSound;
			audioSource.Play();
			if (!loop)
			{
				Object.Destroy(audioSource, audioClip.length + 1f);
			}
			Instance.soundAudioSources.Add(audioSource);
		}
	}

	public static void StopAll2DSounds()
	{
		// Stopping does not destroy the components. One-shot sources are still destroyed on their
		// original timer.
		foreach (AudioSource soundAudioSource in Instance.soundAudioSources)
		{
            if (soundAudioSource != null && soundAudioSource.clip != null)
            {
                soundAudioSource.Stop();
            }
        }
	}

    public static void Stop2DSound(string soundName)
    {
        foreach (AudioSource soundAudioSource in Instance.soundAudioSources)
        {
            // Matches by clip asset name, so every playing source with that name stops.
            if (soundAudioSource != null && soundAudioSource.clip != null && soundAudioSource.clip.name == soundName && soundAudioSource.isPlaying)
            {
                soundAudioSource.Stop();
            }
        }
    }

    public void StopAll2DSoundEffects()
	{
        StopAll2DSounds();
    }

    public static void PlaySound(AudioClip audioClip, float delay, float volumeModificator, bool loop = false)
	{
		Instance.CleanSoundAudioSources();
		if (soundActive)
		{
			AudioSource audioSource = (AudioSource)Instance.gameObject.AddComponent(typeof(AudioSource));
			audioSource.priority = 1;
			audioSource.clip = audioClip;
			audioSource.loop = loop;
			audioSource.volume = volumeModificator * volumeSound;
			// The destroy timer below includes the delay, so the component lives until a second
			// after the delayed clip ends.
			audioSource.PlayDelayed(delay);
			if (!loop)
			{
				Object.Destroy(audioSource, delay + audioClip.length + 1f);
			}
			Instance.soundAudioSources.Add(audioSource);
		}
	}

	public static void Play3DSound(AudioSource audioSource, AudioClip clip, bool loopSound = true, float maxDistance = 10f, float delay = 0f)
	{
		// Reuses the caller's source, so its spatial settings are left as they are; only range,
		// looping and clip are changed.
		if (clip != null && audioSource != null && GetSoundVolume() > 0f)
		{
			audioSource.Stop();
			audioSource.maxDistance = maxDistance;
			audioSource.loop = loopSound;
			audioSource.clip = clip;
			audioSource.PlayDelayed(delay);
		}
	}

	public static void Play3DSound(Transform transform, AudioClip clip, bool loopSound = true, float maxDistance = 10f, float delay = 0f, int priority = 1)
	{
		if (clip != null && GetSoundVolume() > 0f)
		{
			// Adds a new fully 3D, linear-rolloff component on each call. It is destroyed after
			// delay plus clip length plus one second, even when looping, so a looping 3D sound
			// plays for about one clip length.
			AudioSource audioSource = transform.gameObject.AddComponent<AudioSource>();
			audioSource.Stop();
			audioSource.maxDistance = maxDistance;
			audioSource.loop = loopSound;
			audioSource.clip = clip;
			audioSource.spatialBlend = 1f;
			audioSource.priority = priority;
			audioSource.rolloffMode = AudioRolloffMode.Linear;
			audioSource.PlayDelayed(delay);
			Object.Destroy(audioSource, clip.length + delay + 1f);
		}
	}

	public static bool IsSoundPlaying(string audioClipName)
	{
		foreach (AudioSource soundAudioSource in Instance.soundAudioSources)
		{
			if (soundAudioSource != null && soundAudioSource.clip != null && soundAudioSource.clip.name == audioClipName && soundAudioSource.isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	private void CleanSoundAudioSources()
	{
		List<AudioSource> deadSources = new List<AudioSource>();
		foreach (AudioSource soundAudioSource in soundAudioSources)
		{
			// Sources whose clip was cleared are dropped along with destroyed ones. Collecting
			// them first avoids modifying the list while enumerating it.
			if (soundAudioSource == null || soundAudioSource.clip == null)
			{
				deadSources.Add(soundAudioSource);
			}
		}
		foreach (AudioSource source in deadSources)
		{
			if (soundAudioSources.Contains(source))
			{
				soundAudioSources.Remove(source);
			}
		}
	}

	/// <summary>
	/// VolumeValue is the fade target, not the current volume. DestroyAfterFading makes
	/// ChangeFadeVolume remove the source once it reaches that target.
	/// </summary>
	private class AudioManagerSource
	{
		public int Id;

		public AudioSource Source;

		public float VolumeValue;

		public bool DestroyAfterFading;
	}

	private class SoundClipEvent
	{
		public AudioClip Clip;

		public ClipEventDelegate ClipEvent;

		public float Timer;
	}
}
