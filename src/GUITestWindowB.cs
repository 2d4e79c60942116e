/*
 * Declares a second window type with no members beyond GUIBaseWindow.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUITestWindowB : GUIBaseWindow
{
}
