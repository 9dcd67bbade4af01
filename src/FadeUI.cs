/*
 * Drives a full-screen loading image whose alpha is animated by coroutines. Initialize chooses
 * between fading from visible to clear and fading from clear to visible, and either run ends by
 * deactivating the whole object. Full shows an image at full opacity with no animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

//! 페이드 UI
public class FadeUI : MonoBehaviour
{
    [SerializeField]
    private Image _bg;
    private Sprite _currentSprite;
    private bool _in = true;

    //! 초기화
    public void Initialize(bool fadeIn)
    {
        // StartCoroutine needs this GameObject to be active, so callers must enable it before
        // calling this.
        _in = fadeIn;
        if (_in)
            StartCoroutine(FadeIn());
        else
            StartCoroutine(FadeOut());
    }

    //! 로딩
    public void Full()
    {
        if (_currentSprite == null)
        {
            // Random.Range with integer arguments excludes the upper bound, so one of images 1 to
            // 5 is chosen; an image that is already loaded is kept.
            _currentSprite = ResourceManager.LoadSprite("Loading/loading_" + Random.Range(1, 6));
            _bg.sprite = _currentSprite;
            
            _bg.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }
    //! 로딩
    private IEnumerator FadeIn()
    {
        if (_currentSprite == null)
        {
            _currentSprite = ResourceManager.LoadSprite("Loading/loading_" + Random.Range(1, 6));
            _bg.sprite = _currentSprite;
        }

		float alpha = 0.99f;

		while (alpha > 0)
		{
			// Halving deltaTime makes the fade take about two seconds.
			alpha -= Time.deltaTime / 2;
			if (alpha < 0) alpha = 0;
			_bg.color = new Color(1.0f, 1.0f, 1.0f, alpha);
			yield return new WaitForEndOfFrame ();
		}

        gameObject.SetActive(false);
    }

	//! 로딩
	private IEnumerator FadeOut()
	{
        _currentSprite = ResourceManager.LoadSprite("Loading/loading_" + Random.Range(1, 6));
        _bg.sprite = _currentSprite;

		float alpha = 0.0f;

		while (alpha < 1.0f)
		{
			alpha += Time.deltaTime / 2;
			if (alpha > 1) alpha = 1;
			_bg.color = new Color(1.0f, 1.0f, 1.0f, alpha);
			yield return new WaitForEndOfFrame ();
		}

        gameObject.SetActive(false);
    }
}
