/*
 * Spins a planet each frame while the left button is held off UI, by the pointer's offset from the
 * press point.
 */
using UnityEngine;

public class PlanetController : MonoBehaviour
{
	[SerializeField]
	private Transform CameraPosition;
	[SerializeField]
	private Transform PlanetTransform;
	[SerializeField]
	private float CameraMoveTimes = 3.0f;//摄像机拖动速度
	Vector3 MouseDownPosition;//按下时的位置

	void Update()
	{
		RotatePlanet();
	}

	void RotatePlanet()
	{
        if (PlanetTransform == null)
			return;
		//判断当前鼠标是否在UI上
		if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
		{
			//手势滑动移动摄像机
			if (Input.GetMouseButtonDown(0))
			{
				//按下时记录位置 
				MouseDownPosition = Input.mousePosition;
			}
			if (Input.GetMouseButton(0))
			{
				Vector3 distance = Input.mousePosition - MouseDownPosition;
				// The offset is not per-frame, so a pointer held still keeps spinning; with
				// CameraMoveTimes 3, 60 pixels to the right gives 10 degrees per frame about y.
				PlanetTransform.Rotate(new Vector3(distance.y, distance.x, distance.y) / CameraMoveTimes * 0.5f);
			}
		}
	}
}
