/*
 * While the pointer is over this button, the level select panel shows the survival mode
 * description; on exit it calls the overload with no argument.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameModeSurvivalButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	LevelSelectButtonController LevelSelectButtonController;

	public void OnPointerEnter (PointerEventData eventData)
	{
		LevelSelectButtonController.UpdateGameModeDescription (typeof (GameModeSurvival));
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		LevelSelectButtonController.UpdateGameModeDescription ();
	}
}
