using UnityEngine;

/// <summary>
/// Sits on a body model; the model's animation events call its methods by name and it passes
/// them on to the unit that set the callbacks.
/// </summary>
public class EventReceiver : MonoBehaviour {
	public EventCallback _hit;

	public void Hit() {
		if (_hit != null) {
			_hit();
		}
	}
}
