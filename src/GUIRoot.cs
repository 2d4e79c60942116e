/*
 * Exposes the last awakened instance statically, and its x scale once Start has run.
 */
using UnityEngine;

public class GUIRoot : MonoBehaviour
{
    public static GUIRoot instance;
    public static float scale;

    #region Unity Methods

    private void Awake()
    {
        instance = this;

    }

    private void Start()
    {
        scale = transform.localScale.x;
    }

    #endregion
}
