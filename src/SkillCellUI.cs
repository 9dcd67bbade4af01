/*
 * One row of the skill shop. Initialize fills the name, description, level, cost and icon from
 * SkillData and the player's level, and hides the buy button at the level cap. Update enables the
 * button whenever food covers the cached cost. Buy spends food, upgrades the skill, reruns
 * Initialize and recalculates the stats of the skill's tab, then saves.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillCellUI : MonoBehaviour {
	[SerializeField] private Text    _name;
	[SerializeField] private Text    _info;
	[SerializeField] private Text    _cost;
	[SerializeField] private Text    _level;
	[SerializeField] private Image   _icon;
	[SerializeField] private Button  _button;
	[SerializeField] private GameObject  _max;
	
	private SKILL          _skillID;
	private SkillData      _data;
	/// <summary>
	/// The cost for the current level, cached by Initialize and compared with the food count every
	/// frame in Update.
	/// </summary>
	private long           _currentCost;
	
	public void Initialize(SkillData data)
	{
		_data = data;
		_skillID = (SKILL)(int)_data._id;
		
		int level = UserManager.GetSkillLevel(_skillID);
		
		_name.font = StringManager.GetFont();
		_name.text = StringManager.GetString("skill_" + ((int)_skillID).ToString());
		
		_level.font = StringManager.GetFont();
		_level.text = "Lv " + level.ToString();
		
		string info = StringManager.GetString("skill_info_" + ((int)_skillID).ToString());
		_info.font = StringManager.GetFont();
		// Formats the value with at most three decimals and no trailing zeros: 1.5 becomes "1.5"
		// and 2.0 becomes "2".
		_info.text = info.Replace("[a]", string.Format("{0:0.###}", _data.GetValue(level)));
		
		_currentCost = _data.GetCost(level);
		_cost.font = StringManager.GetFont();
		_cost.text = _currentCost.ToString();
		
		_icon.sprite = ResourceManager.LoadSprite("Icon/icon_" + _data._id.ToString());
		
		// A _max of 0 or less means no cap; otherwise the cap is reached once the level is at
		// least _max.
		if (_data._max > 0 && _data._max <= level) {
			_button.gameObject.SetActive(false);
			_max.gameObject.SetActive(true);
		}else {		
			_button.gameObject.SetActive(true);
			_max.gameObject.SetActive(false);
		}
	}
	
	private void Update () {
		if (UserManager.GetFood() >= _currentCost) {
			_button.interactable = true;
		}else {
			_button.interactable = false;
		}
	}

	public void Buy()
	{
		int level = UserManager.GetSkillLevel(_skillID);
		// The cost is recomputed from the current level instead of using the cached _currentCost.
		long cost = _data.GetCost(level);
		
		if (UserManager.UseFood(cost)) {
			UserManager.UpgradeSkill(_skillID);
			// Rerunning Initialize refreshes the level, value, cost and max state for the new
			// level.
			Initialize(_data);
			
			switch (_data._tab) {
			case SKILL_TAB.STATUS:
				int hp    = UserManager.GetSkillLevel(SKILL.PLAYER_HP);
				int power = UserManager.GetSkillLevel(SKILL.PLAYER_POWER);
				int sub   = UserManager.GetSkillLevel(SKILL.PLAYER_SUB);
				ObjectManager.GetPlayer().ResetStats(hp, power, 1, sub);
				
				UserManager.CheckEnergyMax();
				break;
			case SKILL_TAB.ACTIVE:
				UserManager.CalcActiveSkillValue();
				break;
			case SKILL_TAB.ALLIES:
				ObjectManager.ResetStatsAllies();
				break;
			case SKILL_TAB.ABILITY:
				UserManager.CalcWaveSpeed();
				break;
			}
		}
		
		// Save runs whether or not UseFood accepted the purchase.
		UserManager.Save();
	}
}
