/// <summary>
/// Kinds of daily quests. The names are translation keys and the values are saved. The medium
/// quests sit at 2-4, because QuestManager picks them as (Quests)(version + 2).
/// </summary>
public enum Quests
{
    produceX = 0,
    activateDeco = 1,
    serveCustomers = 2,
    summonFellies = 3,
    buyDecos = 4,
    summonSpecificFellie = 5,
    buildSpecificEnclosure = 6,
    buildSpecificBuilding = 7
}
