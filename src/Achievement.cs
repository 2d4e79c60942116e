/*
 * Declares an empty Achievement class with no fields or methods.
 */
using UnityEngine.UI;

public class Achievement{
 
}
