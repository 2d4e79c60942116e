using UnityEngine;

/// <summary>
/// Loads sprites by resource path. A missing icon gives the placeholder sprite "Icon_X".
/// </summary>
public static class SpriteTool
{
    public static Sprite GetSprite(string path)
    {
        Sprite sprite = CachedResources.Load<Sprite>(path);
        if (sprite == null)
        {
            sprite = CachedResources.Load<Sprite>("UI/Canvas Space/ProductionWindowIcons/Icon_X");
        }
        return sprite;
    }

    public static Sprite GetItemSprite(int itemID)
    {
        return GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + itemID);
    }
}
