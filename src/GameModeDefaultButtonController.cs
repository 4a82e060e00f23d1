/*
 * Shows the default mode's description on the level-select screen while the pointer is over this
 * button, and calls the parameterless overload when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameModeDefaultButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	LevelSelectButtonController LevelSelectButtonController;

	public void OnPointerEnter(PointerEventData eventData)
	{

		LevelSelectButtonController.UpdateGameModeDescription(typeof(GameModeDefault));
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		LevelSelectButtonController.UpdateGameModeDescription();
	}
}
