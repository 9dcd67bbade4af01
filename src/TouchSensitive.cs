/*
 * On wake, converts a drag threshold in centimetres to pixels using the screen DPI and sets it on
 * the EventSystem on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchSensitive : MonoBehaviour
{
	private const float inchToCm = 2.54f;
	private EventSystem _eventSystem;
	
	[SerializeField] private float dragThresholdCM = 0.5f;
	
	private void SetDragThreshold()
	{
		if( _eventSystem != null )
			_eventSystem.pixelDragThreshold = (int)( dragThresholdCM * Screen.dpi / inchToCm );
	}

	private void Awake() {
		_eventSystem = GetComponent<EventSystem>();
		SetDragThreshold();
	}
}
