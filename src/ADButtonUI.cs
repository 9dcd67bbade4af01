/*
 * Drives an ad-reward button from a progress rate that is read every frame. The rate sets the fill
 * gauge and the percentage text, and once it reaches 1 the "on" object replaces the "off" object.
 * The reward text is recomputed only when the round changes. ShowAD requests an ad only when the
 * rate is full and no ad is pending. AdCallback or ErrorPopupCallback then hides the loading UI
 * and clears the pending flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ADButtonUI : MonoBehaviour
{
	[SerializeField] private GameObject     _on;
	[SerializeField] private GameObject     _off;
	[SerializeField] private Image          _progress;
	[SerializeField] private Text           _value;
	[SerializeField] private Text           _reward;

    private int             _currentRound;
	/// <summary>
	/// Starts at -1 so the first Update sees a different rate and fills in the text and gauge.
	/// </summary>
	private float           _currentPer = -1.0f;
    
    /// <summary>
    /// Set while an ad request is in flight, so repeated taps are ignored until a callback clears
    /// it.
    /// </summary>
    private bool            _showAd;

    private void Start()
    {
        _off.SetActive(true);
        _on.SetActive(false);
    }

	private void Update()
	{
        if (_currentRound != UserManager.GetRound())
        {
            _currentRound = UserManager.GetRound();
            // The multiplier is round × 0.3, clamped to at least 1. Round 2 gives 0.6, raised to
            // 1. Round 10 gives 3, so the reward is 10 × 150 × 3 = 4500.
            float gauge = UserManager.GetRound() * 0.3f;
            
            if (gauge < 1.0f)
                gauge = 1.0f;
            
			_reward.text = Util.IntToCommaString((int)(UserManager.GetRound() * 150 * gauge));
        }
        float per = UserManager.GetAdRate();
		
		if (_currentPer != per) {
            _currentPer = per;
            
            _value.text = ((int)(per * 100.0f)).ToString() + "%";
			_progress.fillAmount = per;
		}
		
		// Toggles only when the shown state is wrong, so SetActive is not called every frame.
		if (per >= 1.0f) {
			if (_off.activeInHierarchy) {
				_off.SetActive(false);
				_on.SetActive(true);
			}
		}else {
			if (_on.activeInHierarchy) {
				_off.SetActive(true);
				_on.SetActive(false);
			}
		}
	}

	public void ShowAD()
	{
        if (_showAd)
            return;
        
		if (UserManager.GetAdRate() >= 1.0f) {
            _showAd = true;
			PopupManager.EnableLoadingUI();
			// When ShowAd returns false, the error popup's callback is what clears _showAd and the
			// loading UI.
			if (!AdManager.ShowAd(AdCallback)) {
				PopupManager.OKPopup(0, "ad_error", ErrorPopupCallback);
			}
        }
	}
    
    public void AdCallback(bool success)
	{
        SkillData skillData = DataManager.GetSkillData((int)SKILL.AD_BONUS);
        // The AD_BONUS value is a percentage: a value of 20 makes add 1.2, so round 10 pays 4500 ×
        // 1.2 = 5400.
        float add = 1.0f + skillData.GetValue(UserManager.GetSkillLevel(SKILL.AD_BONUS)) / 100.0f;
        float gauge = UserManager.GetRound() * 0.3f;
        
        if (gauge < 1.0f)
            gauge = 1.0f;
        
		if (success) {
			UserManager.AddFood((int)(UserManager.GetRound() * 150 * gauge * add));
			// The rate is reset only on success, so after a failed ad the button stays on for a
			// retry.
			UserManager.ResetAD();
			UserManager.Save();
		}
		
		PopupManager.DisableLoadingUI();
        _showAd = false;
	}
    
    public void ErrorPopupCallback(int id, string buttonName)
	{
        _showAd = false;
        
		PopupManager.DisableLoadingUI();
	}
}
