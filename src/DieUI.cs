/*
 * Shows a death screen as a state machine that advances every frame: the canvas group fades in
 * over one second, then a percentage counter runs for three seconds, after which IsFinished
 * reports true. Initialize resets both timers and hides the canvas, so calling it again replays
 * the whole sequence.
 */
using UnityEngine;
using UnityEngine.UI;

public class DieUI : MonoBehaviour
{
	[SerializeField]
	private Text _progress;
    private float _progressTime;
    private float _fadeTime;
    private DIE_PROCESS _process;

	// Use this for initialization
	void Start()
	{
		_progress.font = StringManager.GetFont();
        Initialize();
	}

    public void Initialize()
    {
        _fadeTime = 0;
        _progressTime = 0;
        _process = DIE_PROCESS.FADE_OUT;
        CanvasGroup canvas = gameObject.GetComponent<CanvasGroup>();
        canvas.alpha = 0.0f;
    }

    public bool IsFinished()
    {
        return (_process == DIE_PROCESS.FINISH);
    }

    void Update()
    {
        switch (_process)
        {
            case DIE_PROCESS.FADE_OUT:
                // Alpha equals the elapsed seconds, so 0.25 s gives alpha 0.25; once a full second
                // has passed it is pinned to fully opaque.
                _fadeTime += Time.deltaTime;
                if (_fadeTime >= 1.0f)
                {
                    CanvasGroup canvas = gameObject.GetComponent<CanvasGroup>();
                    canvas.alpha = 1.0f;
                    _process = DIE_PROCESS.PROGRESS;
                }
                else
                {
                    CanvasGroup canvas = gameObject.GetComponent<CanvasGroup>();
                    canvas.alpha = _fadeTime / 1.0f;
                }
                break;
            case DIE_PROCESS.PROGRESS:
                _progressTime += Time.deltaTime;
                if (_progressTime >= 3.0f)
                {
                    _process = DIE_PROCESS.FINISH;
                    return;
                }
                break;
        }
        // During the fade the counter stays at 0; for example, 1.5 s into PROGRESS gives per 0.5,
        // which replaces "[a]" with 50.
        float per = _progressTime / 3.0f;
        string s = StringManager.GetString("die_progress");
        s = s.Replace("[a]", ((int)(per * 100)).ToString());
        _progress.text = s;
    }
}
