using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {
	private bool _initialized;
	private Vector2 _originSize;
	private Image _image;
	private float _rate = 1f;
	
	// Use this for initialization
	void Start () {
		// Initialization is also triggered lazily from SetRate, so a rate set before Start still
		// finds the Image.
		Initialize();
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Initialize(){
		if(!_initialized){
			_image = gameObject.GetComponent<Image>();
			// The size captured here is the full-bar width; later rates scale from it, not from
			// the current width.
			_originSize = _image.rectTransform.sizeDelta;
			_initialized = true;
		}
	}
	
	public void SetOriginSize(Vector2 size){
		Initialize();
		_originSize = size;
		// Re-applying the last rate makes the bar resize at once to the new origin size.
		SetRate( _rate );
	}

	public void SetRate( float rate ){
		Initialize();
		// The rate is clamped to 0..1, so the width stays between empty and full.
		if( 1f < rate ){
			rate = 1f;
		}
		if( rate < 0f ){
			rate = 0f;
		}
		_rate = rate;
		_image.rectTransform.sizeDelta = new Vector2( _originSize.x * rate, _originSize.y );
	}

	public void SetRate( float start, float end, float current ){
		// Maps current into the start-to-end range, for example start 10, end 20, current 15 gives
		// 0.5.
		current -= start;
		SetRate( current / (end - start) );
	}

}
