/*
 * Cooldown button for the skill chosen by the serialized id. Each frame it shows a lock while the
 * skill level is 0; otherwise it shows a shrinking overlay and a remaining-time label until the
 * cooldown has passed. The cooldown is counted in seconds from the last use time kept by
 * UserManager. UseSkill fires the skill only once that cooldown has passed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

//! 스킬 버튼 UI
public class SkillButtonUI : MonoBehaviour
{
    [SerializeField]
    private int _id;
    [SerializeField]
	private Image _progress;
    [SerializeField]
    private GameObject _timeObject;
    [SerializeField]
    private Text _timeText;
    [SerializeField]
	private GameObject _lock;
    private SkillData _data;
    
    void Start()
    {
        _data = DataManager.GetSkillData(_id);
        _timeText.font = StringManager.GetFont();
    }

    // Update is called once per frame
    void Update()
    {
        //잠겨있는지
        if (UserManager.GetSkillLevel((SKILL)_id) == 0)
        {
			if (!_progress.gameObject.activeInHierarchy)
				_progress.gameObject.SetActive(true);
			_progress.transform.localScale = new Vector3(1, 1, 1);
            if (_timeObject.activeInHierarchy)
                _timeObject.SetActive(false);
			if (!_lock.activeInHierarchy)
				_lock.SetActive(true);
            return;
        }
		if (_lock.activeInHierarchy)
			_lock.SetActive(false);

        long lastused = UserManager.GetSkillLastUsedTime((SKILL)_id);
        // Ticks are 100 ns units, so dividing by 10,000,000 gives whole seconds.
        long time = (DateTime.Now.Ticks / 10000000);
        long elapsedTime = time - lastused;
        long maxTime = (int)_data._time;
        //사용했는지
        if (elapsedTime >= maxTime)
        {
			if (_progress.gameObject.activeInHierarchy)
				_progress.gameObject.SetActive(false);
            if (_timeObject.activeInHierarchy)
                _timeObject.SetActive(false);
        }
        else
        {
			if (!_progress.gameObject.activeInHierarchy)
				_progress.gameObject.SetActive(true);
            if (!_timeObject.activeInHierarchy)
                _timeObject.SetActive(true);

            float per = (float)((double)elapsedTime / (double)maxTime);
            if (per < 0)
                per = 0;
            else if (per > 1)
                per = 1;
			// The overlay's width shrinks from full to zero as the cooldown passes; halfway
			// through, the scale is 0.5.
			_progress.transform.localScale = new Vector3(1 - per, 1, 1);

			elapsedTime = maxTime - elapsedTime;
			string s;
			// 3725 s remaining shows "1h 2m" and 125 s shows "2m 5s"; because the tests are
			// strict, exactly 3600 s shows "60m 0s" and exactly 60 s shows "60s".
			if (elapsedTime > 3600.0f)	//1시간 넘음
			{
				s = (elapsedTime / 3600L).ToString() + "h ";
				elapsedTime = elapsedTime % 3600;
				s += (elapsedTime / 60L).ToString() + "m";
			}
			else if (elapsedTime > 60.0f)	//1분 넘음
			{
				s = (elapsedTime / 60L).ToString() + "m ";
				elapsedTime = elapsedTime % 60;
				s += elapsedTime.ToString() + "s";
			}
			else
			{
				s = elapsedTime.ToString() + "s";
			}
			_timeText.text = s;
        }

    }

    //! 스킬 사용
    public void UseSkill()
    {
        // Repeats the readiness test from Update, so a press during the cooldown does nothing.
        long lastused = UserManager.GetSkillLastUsedTime((SKILL)_id);
        long time = (DateTime.Now.Ticks / 10000000);
        long elapsedTime = time - lastused;
        long maxTime = (int)_data._time;
        //사용했는지
        if (elapsedTime >= maxTime)
        {
            ObjectManager.UseSkill((SKILL)_id);
        }
    }
}
