/// <summary>
/// The shop window's tabs, numbered as the config's SHOP_CATEGORY.
/// </summary>
public enum shopCategory
{
    Fellies,
    Food,
    Production,
    Decoration
}
