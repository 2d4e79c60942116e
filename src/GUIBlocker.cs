using UnityEngine;

/// <summary>
/// blocker UI element for blocking player input while gui windows are open. ensures that only one window can be opened at once
/// </summary>
public class GUIBlocker : MonoBehaviour {
	
}
