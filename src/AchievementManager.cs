/*
 * Tracks levelled achievements, each tied to one TaskType counter, and stores them through the
 * game's save module. GameManager events drive it. On load, the saved JSON list is restored, or
 * level-one config rows seed a new list. On save, the whole list is written back. Game code
 * reports progress through the static counting method, which pays the reward and moves to the next
 * configured level once a target is crossed.
 */
using System;
using System.Collections.Generic;
using static ConfigSchemes;
using Newtonsoft.Json;
using Alvario.Modules.SaveLoad;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
	public enum TaskType
	{
		extendIsland,
		collectDifferentFellies,
		buildEnclosure,
		solveQuests,
		extendStorage,
		extendFellieStorage,
		serveXCustomers,
		activateDecos,
		levelXFellies,
		produceIce,
		produceCandy,
		produceMacaron,
		produceCandyCane,
		produceLolly,
		produceGummybear,
		produceLicorice,
		produceChocolate,
		produceCookies,
		buildBuildings
	}

	/// <summary>
	/// Holds the progress and current-level data for one achievement. The whole object is
	/// serialized into the save. CurrentAmount keeps counting across levels instead of restarting.
	/// </summary>
	public class Achievement
	{
		public int ID;

		public string Name;

		public int Level;

		public string LevelName;

		public TaskType Task;

		public int CurrentAmount;

		public int TargetAmount;

		public int RewardMoney;

		public int RewardPremium;

		public int RewardExp;
	}

	public static AchievementManager Instance;

	private List<Achievement> achievements = new List<Achievement>();

	/// <summary>
	/// Reads through Instance, so Awake must have run first.
	/// </summary>
	public static List<Achievement> Achievements
	{
		get
		{
			return Instance.achievements;
		}
	}

	private void Awake()
	{
		// Removing each handler before adding it keeps one subscription per handler if Awake runs
		// again.
		Instance = this;
		GameManager.OnInitialized -= Initialize;
		GameManager.OnInitialized += Initialize;
		GameManager.OnSave -= SaveAchievements;
		GameManager.OnSave += SaveAchievements;
		GameManager.OnLoad -= LoadAchievements;
		GameManager.OnLoad += LoadAchievements;
	}

	private void OnDisable()
	{
		GameManager.OnInitialized -= Initialize;
		GameManager.OnSave -= SaveAchievements;
		GameManager.OnLoad -= LoadAchievements;
	}

	private void Initialize()
	{
	}

	private void SaveAchievements()
	{
		SaveManager.Module.Set("achievements", JsonConvert.SerializeObject(achievements));
	}

	private void LoadAchievements()
	{
		// A missing key means no save exists yet, so the list is seeded from config instead.
		if (SaveManager.Module.Get<string>("achievements") != null)
		{
			achievements = JsonConvert.DeserializeObject<List<Achievement>>(SaveManager.Module.Get<string>("achievements"));
			CheckForNewAchievements();
		}
		else
		{
			SetInitialAchievements();
		}
	}

	public static void CountUpAchievementAndCheckOnFullfillment(TaskType type, int amount = 1)
	{
		// Find returns null when no achievement has this task, and then nothing is counted.
		// At most the first achievement with the task is counted.
		Achievement achievement = Instance.achievements.Find((Achievement obj) => obj.Task == type);
		if (achievement == null)
		{
			return;
		}
		achievement.CurrentAmount += amount;
		// Fires only on the call that crosses the target. With target 10, current 9 and amount 1,
		// current becomes 10 and the gap 0 is below 1, so the reward is paid. A later call
		// reaching 11 has a gap of 1, which is not below 1. After a level-up, the same running
		// count is compared with the new target.
		if (achievement.CurrentAmount >= achievement.TargetAmount && Mathf.Abs(achievement.TargetAmount - achievement.CurrentAmount) < amount)
		{
			WindowManager.OpenWindow<GUIAchievement>(false).SetAchievementWindow(achievement.Name, achievement.Level);
			Instance.GiveAchievementReward(achievement);
			Instance.SetNextAchievement(achievement);
		}
	}

	public static int GetCurrentAchievementCounter(string name)
	{
		Achievement achievement = Instance.achievements.Find((Achievement obj) => obj.Name == name);
		return achievement.CurrentAmount;
	}

	private void GiveAchievementReward(Achievement reward)
	{
		if (reward.RewardMoney > 0)
		{
			PlayerManager.AddMoney(reward.RewardMoney);
		}
		if (reward.RewardPremium > 0)
		{
			PlayerManager.AddPremium(reward.RewardPremium);
		}
		if (reward.RewardExp > 0)
		{
			PlayerManager.AddExperience(reward.RewardExp);
		}
	}

	private void SetNextAchievement(Achievement toSet)
	{
		// Looks for the config row one level above the current one. If none exists, the level and
		// target stay as they are, and the crossing check will not fire again for positive
		// amounts.
		List<DataAchievements> levels = ConfigManager.GetAchievement(toSet.Name);
		for (int i = 0; i < levels.Count; i++)
		{
			if (toSet.Level + 1 == levels[i].LEVEL)
			{
				toSet.Level++;
				toSet.LevelName = levels[i].LEVEL_NAME;
				toSet.TargetAmount = levels[i].AMOUNT;
				toSet.RewardMoney = levels[i].REWARD_MONEY;
				toSet.RewardPremium = levels[i].REWARD_PREMIUM;
				toSet.RewardExp = levels[i].REWARD_EXP;
				break;
			}
		}
	}

	/// <summary>
	/// Moves each loaded achievement that already meets its target up by at most one level, without
	/// paying a reward.
	/// </summary>
	private void CheckForNewAchievements()
	{
		for (int i = 0; i < achievements.Count; i++)
		{
			if (achievements[i].CurrentAmount >= achievements[i].TargetAmount)
			{
				SetNextAchievement(achievements[i]);
			}
		}
	}

	private void SetInitialAchievements()
	{
		// This local list shadows the field, which is reached through this.achievements below.
		List<DataAchievements> achievements = ConfigManager.GetAchievements();
		for (int i = 0; i < achievements.Count; i++)
		{
			// Only level-one rows start an achievement; SetNextAchievement reads the higher levels
			// later.
			if (achievements[i].LEVEL != 1)
			{
				continue;
			}
			Achievement achievement = new Achievement();
			achievement.ID = achievements[i].ID;
			achievement.Name = achievements[i].NAME;
			achievement.Level = 1;
			achievement.LevelName = achievements[i].LEVEL_NAME;
			// Enum.Parse throws if TASK does not exactly name a TaskType member.
			achievement.Task = (TaskType)Enum.Parse(typeof(TaskType), achievements[i].TASK);
			achievement.CurrentAmount = 0;
			achievement.TargetAmount = achievements[i].AMOUNT;
			achievement.RewardMoney = achievements[i].REWARD_MONEY;
			achievement.RewardPremium = achievements[i].REWARD_PREMIUM;
			achievement.RewardExp = achievements[i].REWARD_EXP;
			this.achievements.Add(achievement);
		}
	}
}
