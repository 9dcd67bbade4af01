/*
 * Pairs a GameObject with a float time. It holds data only.
 */
using UnityEngine;

public class ResourceReleaseTimer {
	public GameObject _object;
	public float _time;
}
