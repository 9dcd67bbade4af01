/*
 * Confirmation popup that reports the pressed button to a callback along with its id, then hides
 * itself. Initialize treats msg as a string key to look up, while SetMsg shows its text as given.
 */
using UnityEngine;
using UnityEngine.UI;

//! 확인
public class OkCancelUI : MonoBehaviour
{
    private int _id;
    private PopupCallback _callback;
    public Text _okText;
    public Text _cancelText;
    public Text _msgText;
    public Animator _animator;

    // Use this for initialization
    public void Initialize(int id, string msg, PopupCallback callback)
    {
        _id = id;
        _callback = callback;
        
        SetMsg(StringManager.GetString(msg));
    }

    public void SetMsg(string msg)
    {
        if (_msgText != null)
        {
            _msgText.font = StringManager.GetFont();
            _msgText.text = msg;
        }
    }

    //! 팝업 대상 지정
    public void SetTarget(int id, PopupCallback callback)
    {
        _id = id;
        _callback = callback;
    }

    //! 확인 버튼
    public void OnClickOK()
    {
        // The callback receives the stored id and either "ok" or "cancel"; with no callback set,
        // the popup just closes.
        if (_callback != null)
            _callback(_id, "ok");

        gameObject.SetActive(false);
        // Clearing input for this frame keeps the same click from reaching whatever is underneath
        // the popup.
        Input.ResetInputAxes();
    }

    //! 취소 버튼
    public void OnClickCancel()
    {
        if (_callback != null)
            _callback(_id, "cancel");

        gameObject.SetActive(false);
        Input.ResetInputAxes();
    }
}
