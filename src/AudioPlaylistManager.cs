/*
 * Plays a persistent, ordered music playlist through AudioManager, loading each track by name from
 * Resources. An enabled/disabled flag per track is stored in PlayerPrefs under the key prefix
 * followed by the track name, and a missing key counts as enabled. FixedUpdate watches the playing
 * track and, one FadeTime before it ends, advances to the next enabled track, which crossfades
 * from the previous one. musicNames and musicVolumeModification are parallel lists indexed
 * together.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioPlaylistManager : MonoBehaviour

{
    public static AudioClip ActualPlayedClip { get; private set; }
    public static int ActualPlayedClipIndex { get; private set; }

	private static AudioPlaylistManager instance;

    [SerializeField]
    private string playerPrefsPlaylistIndex;

    [SerializeField]
    private string filePath;

	[SerializeField]
	private List<string> musicNames;

	[SerializeField]
	private List<float> musicVolumeModification;

	/// <summary>
	/// Id of the current AudioManager track, replaced on every crossfade. -1 matches nothing, so
	/// the first crossfade has nothing to fade out.
	/// </summary>
	private static int actualPlayedClipAudioManagerID = -1;

	public static List<string> MusicNames
	{
		get
		{
            return instance.musicNames;
        }
	}

    /// <summary>
    /// Reports whether the component is enabled. It is turned off when advancing ends without a
    /// loaded clip.
    /// </summary>
    public static bool IsPlayingClip
    {
        get
        {
            return instance.enabled;
        }
    }

	private void Start()
	{
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(base.gameObject);

            ActualPlayedClipIndex = 0;
            // Starts the first enabled track. If none are enabled, nothing plays and the index
            // stays 0.
            for (int i = 0; i < musicNames.Count; i++)
            {
                if (!PlayerPrefs.HasKey(instance.playerPrefsPlaylistIndex + instance.musicNames[i]) ||
                    PlayerPrefs.GetInt(instance.playerPrefsPlaylistIndex + instance.musicNames[i], 1) == 1)
                {
                    ActualPlayedClipIndex = i;
                    SetNewClip(i);
                    break;
                }
            }
		}
		else
		{
			Destroy(base.gameObject);
		}
	}

	private void FixedUpdate()
	{
		// Triggers once the playback time passes clip length minus FadeTime. For example, a 180 s
		// clip with a FadeTime of 3 switches at 177 s.
		if (AudioManager.GetMusicAudioSource(actualPlayedClipAudioManagerID) != null && AudioManager.GetMusicAudioSource(actualPlayedClipAudioManagerID).time > AudioManager.GetMusicAudioSource(actualPlayedClipAudioManagerID).clip.length - AudioManager.Instance.FadeTime)
		{
			GetNewClip();
		}
    }

    private void GetNewClip()
    {
        int newClip = ActualPlayedClipIndex + 1;
        // SetNewClip sets ActualPlayedClipIndex to the chosen index, which ends the loop. For
        // example, with 3 tracks, current track 1 and track 2 disabled, the search goes 2, then 3
        // which wraps to 0, then starts track 0. If every other track is disabled, it comes back
        // to the current index and stops without changing tracks.
        while (newClip != ActualPlayedClipIndex)
        {
            if (newClip >= musicNames.Count)
            {
                newClip = 0;
            }
            else
            {
                if (!PlayerPrefs.HasKey(instance.playerPrefsPlaylistIndex + instance.musicNames[newClip]) ||
                    PlayerPrefs.GetInt(instance.playerPrefsPlaylistIndex + instance.musicNames[newClip], 1) == 1)
                {
                    SetNewClip(newClip);
                }
                else
                {
                    newClip++;
                }
            }
        }
        this.enabled &= ActualPlayedClip != null;
    }

    private void SetNewClip(int index)
    {
        ActualPlayedClipIndex = index;
        // Frees the previously loaded track before loading the next one. If the load fails, the
        // index still changes but nothing new plays.
        Resources.UnloadUnusedAssets();
        ActualPlayedClip = Resources.Load(this.filePath + musicNames[index]) as AudioClip;
        if (ActualPlayedClip != null)
        {
            actualPlayedClipAudioManagerID = AudioManager.CrossFadeMusic(ActualPlayedClip, actualPlayedClipAudioManagerID, musicVolumeModification[index]);
            this.enabled = true;
        }
	}

    public static void PlayClip(string musicName)
    {
        // An unknown name gives -1, which the range check below ignores.
        PlayClip(MusicNames.FindIndex(obj => obj == musicName));
    }

	public static void PlayClip(int musicIndex)
	{
		if (musicIndex >= 0 && musicIndex < MusicNames.Count)
		{
            instance.SetNewClip(musicIndex);
		}
	}

    public static void PlayClip()
    {
        // Replays the current track if it is still enabled; otherwise it advances to the next
        // enabled one.
        if (PlayerPrefs.GetInt(instance.playerPrefsPlaylistIndex + instance.musicNames[ActualPlayedClipIndex], 1) == 1)
        {
            PlayClip(ActualPlayedClipIndex);
        }
        else
        {
            instance.GetNewClip();
        }
	}

	public static void ChangeClipStatus(int musicIndex, bool active)
	{
        if (musicIndex < instance.musicNames.Count)
        {
            ChangeClipStatus(instance.musicNames[musicIndex], active);
        }
    }

	public static void ChangeClipStatus(string musicName, bool active)
    {
        PlayerPrefs.SetInt(instance.playerPrefsPlaylistIndex + musicName, active ? 1 : 0);
        // Disabling the track that is playing moves straight on to the next enabled track.
        if (!active && ActualPlayedClip != null && musicName == ActualPlayedClip.name)
        {
            instance.GetNewClip();
        }
    }

    public static bool GetClipStatus(int musicIndex)
    {
        // An index at or beyond the list's length gives false, not an error.
        return musicIndex < instance.musicNames.Count && GetClipStatus(instance.musicNames[musicIndex]);
    }

    public static bool GetClipStatus(string musicName)
    {
        return PlayerPrefs.GetInt(instance.playerPrefsPlaylistIndex + musicName, 1) == 1;
    }
}
