/*
 * Options panel that shows on/off objects for background music and sound effects and saves each
 * toggle through SoundManager.Save. It also asks for confirmation before saving user data locally
 * and to the cloud.
 */
using UnityEngine;

public class OptionUI : MonoBehaviour
{	
	[SerializeField] private GameObject _bgmOn;
	[SerializeField] private GameObject _bgmOff;
	[SerializeField] private GameObject _effectOn;
	[SerializeField] private GameObject _effectOff;
	

	private void Start()
	{
		_bgmOn.SetActive(SoundManager._enableBGM);
		_bgmOff.SetActive(!SoundManager._enableBGM);
		_effectOn.SetActive(SoundManager._enableEffect);
		_effectOff.SetActive(!SoundManager._enableEffect);
	}
	
	private void Update()
	{
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
	
	public void SaveToCloud()
	{
		PopupManager.OKCancelPopup(0, "ask_save", SaveCloudCallback);
	}

	public void ChangeBGM(bool enable)
	{
		SoundManager.EnableBGM(enable);
		SoundManager.Save();
		
		// Reads back SoundManager's flag rather than using enable, so the display matches whatever
		// EnableBGM stored.
		_bgmOn.SetActive(SoundManager._enableBGM);
		_bgmOff.SetActive(!SoundManager._enableBGM);
	}
	public void ChangeEffect(bool enable)
	{
		SoundManager.EnableEffect(enable);
		SoundManager.Save();

		_effectOn.SetActive(SoundManager._enableEffect);
		_effectOff.SetActive(!SoundManager._enableEffect);
	}
	
	public void SaveCloudCallback(int id, string buttonName)
	{
		// Any button other than "ok" cancels the save.
		if (buttonName != "ok")
			return;
		
		UserManager.Save();
		UserManager.SaveToCloud();
	}
}
