/// <summary>
/// Shop categories as the int BaseBuilding.ShopCategory holds them.
/// </summary>
public static class ShopCategories
{
    public const int Deco = 3;
}
