/*
 * While the pointer is over this button, the level select panel shows the relax mode description;
 * on exit it calls the overload with no argument.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameModeRelaxButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	LevelSelectButtonController LevelSelectButtonController;

	public void OnPointerEnter (PointerEventData eventData)
	{
		LevelSelectButtonController.UpdateGameModeDescription (typeof (GameModeRelax));
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		LevelSelectButtonController.UpdateGameModeDescription ();
	}
}
