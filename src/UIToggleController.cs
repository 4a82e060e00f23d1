/*
 * Passes its canvas to Platform.ToggleCanvasVisibility every frame.
 */
using UnityEngine;

public class UIToggleController : MonoBehaviour
{
	[SerializeField] private Canvas Canvas;

	private void Update()
	{
		Platform.ToggleCanvasVisibility(Canvas);
	}
}
