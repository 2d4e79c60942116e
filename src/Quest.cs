using UnityEngine.UI;

/// <summary>
/// Underlying values run from 0 for EASY to 4 for PHENOMENAL.
/// </summary>
public enum Questdifficulty
{
	EASY,
	NORMAL,
	HARD,
	VERY_HARD,
	PHENOMENAL
}

public class Quest{
	public Questdifficulty Difficulty;
	public Quests QuestName;
	public string date;
	public int ExpReward;
	public int toProduce;
	public int GoalAmount;
	public int CountAmount;
	public bool Solved;
	public bool Collected;
	public bool Doubled;
	public bool SecondSolvableToday;
}
