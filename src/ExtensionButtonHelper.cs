using UnityEngine;

/// <summary>
/// Sits on an island extension arrow: the module it belongs to and the side it extends
/// (0 +x, 1 +z, 2 -x, 3 -z).
/// </summary>
public class ExtensionButtonHelper : MonoBehaviour
{
    public BigCellV2 parentCell;
    public int Orientation;
}
