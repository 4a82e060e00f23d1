/*
 * Empty base type that UIHighlightAlphaBlinkController derives from.
 */
using UnityEngine;

public class UIHighlight : MonoBehaviour
{

}
