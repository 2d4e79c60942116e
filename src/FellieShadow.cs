/*
 * Scales the shadow each frame by the body's height; at world y 2 it is 8 by 8, shrinking as the
 * body rises.
 */
using UnityEngine;

public class FellieShadow : MonoBehaviour
{
    [SerializeField]
    private Transform fellieBody;
    private Transform shadow;

    private void Awake()
    {
        shadow = GetComponent<Transform>();
    }

    private void Update()
    {
        shadow.localScale = new Vector3(10f - fellieBody.position.y, 10f - fellieBody.position.y, 1f);
    }
}
