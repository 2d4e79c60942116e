using UnityEngine.UI;

/// <summary>
/// Underlying values are ten times the factor on a quest's experience share: 10 for Easy pays
/// the share once, 20 for Hard pays it twice (QuestManager.CalculateExpReward).
/// </summary>
public enum Questdifficulty
{
	Easy = 10,
	Medium = 15,
	Hard = 20,
	VERY_HARD = 25,
	PHENOMENAL = 30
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
