/*
 * Sets the sibling CanvasScaler's reference resolution to 2048×1536 on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class WebGLScaler : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<CanvasScaler>().referenceResolution = new Vector2(2048, 1536);
    }
}
