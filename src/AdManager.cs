/*
 * Keeps a per-day count of finished rewarded videos, checks it against the configured video_limit
 * and sets NoMoreVideos for callers. The count is loaded from the save module on GameManager's
 * load event. It is reset when the saved timestamp is before today, and it is rewritten with the
 * current time after each finished view.
 */
using System;
using Newtonsoft.Json;
using Alvario.Modules.SaveLoad;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;

public class AdManager : MonoBehaviour
{
	private class WatchCountData
	{
		public string Date;

		public int WatchCount;
	}

	public static AdManager Instance;

	public static GameObject AlvarioVideoAdHandler;

	private bool onlyOnce = true;

	private int daylyWatchCount;

	public bool NoMoreVideos;

	private int maxWatchCount;

	public UnityAction succedMethod;

	private void Awake()
	{
		Instance = this;
		GameManager.OnLoad -= LoadWatchCount;
		GameManager.OnLoad += LoadWatchCount;
	}

	private void OnDisable()
	{
		GameManager.OnLoad -= LoadWatchCount;
	}

	public void ShowRewardedAd()
	{
		// The prefab is moved to last among its siblings so it draws above them in the UI.
		AlvarioVideoAdHandler = UnityEngine.Object.Instantiate(CachedResources.Load<GameObject>("AlvarioVideoAds/AlvarioVideoAd"));
		AlvarioVideoAdHandler.transform.SetAsLastSibling();
	}

	private void HandleShowResult(ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			onlyOnce = true;
			daylyWatchCount++;
			SaveManager.Module.Set<string>("watchCount", JsonConvert.SerializeObject(new WatchCountData { Date = DateTime.Now.ToString(), WatchCount = daylyWatchCount }));
			// Uses the same limit check as loading: with a limit of 3, the third finished view
			// sets NoMoreVideos.
			if (daylyWatchCount < maxWatchCount)
			{
				NoMoreVideos = false;
			}
			else
			{
				NoMoreVideos = true;
			}
			Debug.Log(NoMoreVideos);
			break;
		case ShowResult.Skipped:
			Debug.Log("The ad was skipped before reaching the end.");
			break;
		case ShowResult.Failed:
			Debug.LogError("The ad failed to be shown.");
			break;
		}
	}

	private void LoadWatchCount()
	{
		// The cast truncates, so a configured "5.9" gives a limit of 5.
		maxWatchCount = (int)float.Parse(ConfigManager.GetGlobalValue("video_limit"));
		if (SaveManager.Module.Get<string>("watchCount") != null)
		{
			WatchCountData watchCountData = JsonConvert.DeserializeObject<WatchCountData>(SaveManager.Module.Get<string>("watchCount"));
			DateTime savedDate;
			if (DateTime.TryParse(watchCountData.Date, out savedDate))
			{
				// Compares the saved timestamp with today's midnight. A value from yesterday at
				// 23:00 is earlier and resets the count, while one from earlier today keeps it. An
				// unparsable date leaves the count unchanged.
				if (DateTime.Compare(savedDate, DateTime.Now.Date) < 0)
				{
					daylyWatchCount = 0;
				}
				else
				{
					daylyWatchCount = watchCountData.WatchCount;
				}
			}
		}
		if (daylyWatchCount < maxWatchCount)
		{
			NoMoreVideos = false;
		}
		else
		{
			NoMoreVideos = true;
		}
	}
}
