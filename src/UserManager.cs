/*
 * Keeps the player's progress (food, round, skill levels and skill use times, active-skill timers,
 * tutorial and review flags) in a single persistent component reached through static methods, and
 * saves it as XML to a local file. Initialize must run before any other static member, since every
 * accessor dereferences _instance. Initialize loads the file or falls back to Clear, then derives
 * energy maximum, wave speed and active-skill values from the loaded skill levels. Cloud sync runs
 * as coroutines that copy the local save file to or from PlatformManager and report back through
 * popups and OnLoadFinish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GameSecurity;

public class UserManager : MonoBehaviour {
	private static UserManager _instance;
	public static bool _tutorial;

	private SInt64 	_food;
	private SInt32 	_round;
	private SInt64 	_lastADTime;
	
	private SFloat 	_hardSkinTime;
	private SFloat 	_berserkerTime;
	private SFloat 	_moreFoodTime;

	private SFloat 	_energyMax;
	private SFloat 	_energy;
	private SFloat 	_ad;

	private SFloat 	_berserkerValue;
	private SFloat 	_moreFoodValue;

	private Dictionary<SKILL, SInt32>	_skillLevel = new Dictionary<SKILL, SInt32>();
	private Dictionary<SKILL, SInt64>	_skillUsedTime = new Dictionary<SKILL, SInt64>();

	private float _waveSpeed = 5.0f;

	public static bool _review;

	public static bool _first = false;

	private static string KEY = "com.ixlara.iamzombie.key";
	private static string SAVE_FILE = "save.dat";

	public static System.Action<bool> OnLoadFinish;

	/// <summary>
	/// Keeps the object alive across scene loads so the singleton and its in-memory progress
	/// survive scene changes.
	/// </summary>
	public void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public static void Initialize() {
		if(_instance == null) {
			// Reuses a component already in the scene before creating a new GameObject, so only
			// one instance is used.
			_instance = FindObjectOfType(typeof(UserManager)) as UserManager;
			if(_instance == null) {
				_instance = new GameObject ("UserManager", typeof(UserManager)).GetComponent<UserManager>();
			}

			if(!Load()) {
				_first = true;
				Clear ();
			}

            // These derived values read skill levels, so they must run after Load or Clear has
            // filled _skillLevel.
            CheckEnergyMax();
			CalcWaveSpeed();
			CalcActiveSkillValue();
		}
	}

	void Start () {
		// Energy and the ad meter are not saved, so they start at zero in each session.
		_energy = 0.0f;
		_ad = 0.0f;
	}

	/// <summary>
	/// Resets only the saved progress and default skill levels; _lastADTime, _skillUsedTime and
	/// _review keep their current values.
	/// </summary>
	public static void Clear() {
		_tutorial = true;

		_instance._food = 0;
		_instance._round = 1;
		_instance._hardSkinTime = 0;
		_instance._moreFoodTime = 0;
		_instance._berserkerTime = 0;
        _instance._skillLevel.Clear();
        SetSkillLevel ( SKILL.PLAYER_HP, 		1 );
        SetSkillLevel ( SKILL.PLAYER_POWER, 	1 );
        SetSkillLevel ( SKILL.PLAYER_SUB, 		1 );
        SetSkillLevel ( SKILL.V_ADD,			1 );
        SetSkillLevel ( SKILL.V_MAX,			1 );

        SetSkillLevel ( SKILL.AI_HP,			1 );
        SetSkillLevel ( SKILL.AI_POWER, 		1 );
        SetSkillLevel ( SKILL.TYPE_RANGE, 		1 );
        SetSkillLevel ( SKILL.TYPE_DASH, 		1 );
        SetSkillLevel ( SKILL.TYPE_GIANT, 		1 );
    }
	
	public static bool Load() {
		// Clearing first means any attribute missing from the file keeps its default value.
		Clear();
		
		string str = Util.ReadStringFromFile(SAVE_FILE);
		if(str == null) {
			Debug.Log("load fail");
			return false;
		}
		
		Debug.Log("load : " + str);
		
		XmlDocument xml = new XmlDocument();
		// With no resolver, external entities and DTDs referenced by the XML are not fetched.
		xml.XmlResolver = null;
		xml.LoadXml(str);
		
		XmlElement saveElement = xml["save"];
		
		XmlElement infoElement = saveElement["info"];
		_instance._food = System.Convert.ToInt64(infoElement.GetAttribute("food"));
		_instance._round = System.Convert.ToInt32(infoElement.GetAttribute("round"));
		_instance._lastADTime = System.Convert.ToInt64(infoElement.GetAttribute("ad_time"));
		// These attributes are optional, so older save files without them still load.
		if(infoElement.HasAttribute("more_food"))
			_instance._moreFoodTime = (float)System.Convert.ToDouble(infoElement.GetAttribute("more_food"));
		if(infoElement.HasAttribute("berserker"))
			_instance._berserkerTime = (float)System.Convert.ToDouble(infoElement.GetAttribute("berserker"));
		if(infoElement.HasAttribute("hard_skin"))
			_instance._hardSkinTime = (float)System.Convert.ToDouble(infoElement.GetAttribute("hard_skin"));
		if(infoElement.HasAttribute("tut"))
			_tutorial = System.Convert.ToBoolean(infoElement.GetAttribute("tut"));
		if ( infoElement.HasAttribute ("review") )
			_review = System.Convert.ToBoolean(infoElement.GetAttribute("review"));

		// Drops the defaults set by Clear, so a skill not listed in the file reads as level 0
		// through GetSkillLevel.
		_instance._skillLevel.Clear();
		XmlElement skillListElement = saveElement["skill_list"];
		if(skillListElement != null) {
			foreach(XmlElement so in skillListElement.ChildNodes) {
				int id = System.Convert.ToInt32(so.GetAttribute("id"));
				int lv = System.Convert.ToInt32(so.GetAttribute("lv"));
				long time = 0;
				if(so.HasAttribute("time"))
					time = System.Convert.ToInt64(so.GetAttribute("time"));

                // A stored level of zero or below is raised to 1, so a listed skill is never
                // locked after loading.
                if ( lv <= 0 )
                    lv = 1;

				// Entries with id 0 or below are skipped; a use time is stored only when positive,
				// which ignores the 0 that Save writes for unused skills.
				if(id > 0) {
					_instance._skillLevel[(SKILL)id] = lv;
					if(time > 0)
						_instance._skillUsedTime[(SKILL)id] = time;
				}
			}
		}
		
		Debug.Log("load success");
		return true;
	}
	
	public static void Save() {
		XmlDocument xml = new XmlDocument();
	
		XmlElement saveElement = xml.CreateElement("save");
		xml.AppendChild(saveElement);
		
		XmlElement infoElement = (XmlElement)saveElement.AppendChild(xml.CreateElement("info"));
		infoElement.SetAttribute("food", _instance._food.ToString());
		infoElement.SetAttribute("round", _instance._round.ToString());
		infoElement.SetAttribute("ad_time", _instance._lastADTime.ToString());
		infoElement.SetAttribute("more_food", _instance._moreFoodTime.ToString());
		infoElement.SetAttribute("berserker", _instance._berserkerTime.ToString());
		infoElement.SetAttribute("hard_skin", _instance._hardSkinTime.ToString());
		infoElement.SetAttribute("tut", _tutorial.ToString());
		infoElement.SetAttribute("review", _review.ToString());
		
		XmlElement skillListElement = (XmlElement)saveElement.AppendChild(xml.CreateElement("skill_list"));
        {
            foreach (var Pair in _instance._skillLevel)
            {
                SKILL id = Pair.Key;
                int lv = Pair.Value;

                // Skills at level 0 or below are left out, matching Load, which would raise them
                // to 1.
                if (lv <= 0)
                    continue;

                XmlElement skillElement = (XmlElement)skillListElement.AppendChild(xml.CreateElement("skill"));
                skillElement.SetAttribute("id", ((int)id).ToString());
                skillElement.SetAttribute("lv", lv.ToString());

                // 0 marks a skill that has never been used; Load skips it when reading back.
                long time = 0;
                if (_instance._skillUsedTime.ContainsKey(id))
                    time = _instance._skillUsedTime[id];
                skillElement.SetAttribute("time", time.ToString());
            }
        }
		
		Debug.Log("save : " + xml.OuterXml);
		Util.WriteStringToFile(xml.OuterXml, SAVE_FILE);
	}

    public static void CheckEnergyMax()
    {
        SkillData data = DataManager.GetSkillData((int)SKILL.V_MAX);
        int lv = UserManager.GetSkillLevel(SKILL.V_MAX);

        if (data != null)
        {
            // The maximum comes from the V_MAX skill table at the current level; 100 is used when
            // that table entry is missing.
            _instance._energyMax = data.GetValue(lv);
        }
        else
        {
            _instance._energyMax = 100.0f;
        }
    }
	
	public static void SetFood(long v) {
		_instance._food = v;
	}
	
	public static long GetFood() {
		return _instance._food;
	}

	public static bool UseFood(long v) {
		// Deducts only when the whole amount is available: with food 50, UseFood(80) returns false
		// and leaves food at 50.
		if(_instance._food >= v) {
			_instance._food -= v;
			return true;
		}
		return false;
	}

	public static void AddFood(long v) {
		_instance._food += v;
	}
	
	public static void SetRound(int r) {
		_instance._round = r;
	}
	
	public static int GetRound() {
		return _instance._round;
	}

	public static float GetEnergy() {
		return _instance._energy;
	}
	
	public static float GetEnergyMax() {
		return _instance._energyMax;
	}

	public static void AddEnergy(float v) {
		// Adding caps at _energyMax, but SetEnergy does not clamp.
		_instance._energy += v;
		if(_instance._energy > _instance._energyMax)
			_instance._energy = _instance._energyMax;
	}

	public static void SetEnergy(float v) {
		_instance._energy = v;
	}

	public static bool UseEnergy(float v) {
		if(_instance._energy >= v) {
			_instance._energy -= v;
			return true;
		}
		return false;
	}

	public static void ResetAD() {
		_instance._ad = 0.0f;
	}

	public static void AddAd(float v) {
		_instance._ad += v;
		// The ad meter is capped at 300, which GetAdRate maps onto 0 to 1: a value of 150 gives
		// 0.5.
		if(_instance._ad > 300) {
			_instance._ad = 300;
		}
	}

	public static float GetAdRate() {
		return _instance._ad / 300.0f;
	}

	public static void SetBerserkerTime(float t) {
		_instance._berserkerTime = t;
	}

	public static void SetMoreFoodTime(float t) {
		_instance._moreFoodTime = t;
	}
	
	public static void SetHardSkinTime(float t) {
		_instance._hardSkinTime = t;
	}

	public static float GetBerserkerTime() {
		return _instance._berserkerTime;
	}
	
	public static float GetMoreFoodTime() {
		return _instance._moreFoodTime;
	}
	
	public static float GetHardSkinTime() {
		return _instance._hardSkinTime;
	}

	public static float GetBerserkerValue() {
		return _instance._berserkerValue;
	}

	public static float GetMoreFoodValue() {
		return _instance._moreFoodValue;
	}

	/// <summary>
	/// Counts each active timer down by the frame time in seconds. A timer stops once it reaches
	/// zero or below and may end slightly negative.
	/// </summary>
	public static void UpdateActiveSkillTime() {
		if(_instance._berserkerTime > 0)
			_instance._berserkerTime -= Time.deltaTime;
		if(_instance._moreFoodTime > 0)
			_instance._moreFoodTime -= Time.deltaTime;
		if(_instance._hardSkinTime > 0)
			_instance._hardSkinTime -= Time.deltaTime;
	}

	/// <summary>
	/// Both values are looked up from the skill table at the current level. Call this again after
	/// upgrading these skills.
	/// </summary>
	public static void CalcActiveSkillValue() {
		SkillData data = DataManager.GetSkillData((int)SKILL.BERSERKER);
		_instance._berserkerValue = data.GetValue(GetSkillLevel(SKILL.BERSERKER));

		SkillData data2 = DataManager.GetSkillData((int)SKILL.MORE_FOOD);
		_instance._moreFoodValue = data2.GetValue(GetSkillLevel(SKILL.MORE_FOOD));
	}

	public static int GetSkillLevel(SKILL s) {
		if(_instance._skillLevel.ContainsKey(s))
			return _instance._skillLevel[s];
		return 0;
	}

	public static void SetSkillLevel(SKILL s, int lv) {
		_instance._skillLevel[s] = lv;
	}

	/// <summary>
	/// A skill with no entry starts from 0, so the first upgrade sets it to level 1.
	/// </summary>
	public static void UpgradeSkill(SKILL s) {
		int lv = 0;
		if(_instance._skillLevel.ContainsKey(s))
			lv = _instance._skillLevel[s];
		lv++;
		_instance._skillLevel[s] = lv;
	}

	public static void UseSkill(SKILL s) {
		// DateTime ticks are 100-nanosecond units, so dividing by 10,000,000 stores local time in
		// whole seconds.
		_instance._skillUsedTime[s] = System.DateTime.Now.Ticks / 10000000;
	}
	
	public static long GetSkillLastUsedTime(SKILL s) {
		if(_instance._skillUsedTime.ContainsKey(s))
			return _instance._skillUsedTime[s];
		return 0;
	}

	public static void CalcWaveSpeed() {
		SkillData data = DataManager.GetSkillData((int)SKILL.FAST_READY);
		// The skill value is a percentage bonus on the base speed of 5: a value of 20 gives 5 ×
		// 1.2 = 6.0.
		_instance._waveSpeed = 5.0f * (1.0f + data.GetValue(GetSkillLevel(SKILL.FAST_READY)) / 100.0f);
	}

	public static float GetWaveSpeed() {
		return _instance._waveSpeed;
	}

	public static void SaveToCloud() {
		_instance.StartCoroutine(_instance.WaitForCloudSave());
	}

	public static void LoadFromCloud() {
		_instance.StartCoroutine(_instance.WaitForCloudLoad());
	}

	IEnumerator WaitForCloudLoad() {
		PopupManager.EnableLoadingUI();
		// The loading UI stays up for three seconds before the request starts. The handler is
		// subscribed before calling Load so that a result raised during the call is not missed.
		yield return new WaitForSeconds(3.0f);
		yield return new WaitForEndOfFrame();
		PlatformManager.LoadResult += CloudLoadResult;
		PlatformManager.Load(KEY);
	}

	void CloudLoadResult(string key, string data, bool error) {
		Debug.Log("CloudLoadResult : " + !error);
		PopupManager.DisableLoadingUI();
		// Unsubscribes on every result so that repeated cloud loads do not stack handlers.
		PlatformManager.LoadResult -= CloudLoadResult;
		if(!error) {
			if(key.Equals(KEY)) {
				// Only the local file is overwritten here; in-memory progress is unchanged until
				// something calls Load again, which OnLoadFinish listeners can do.
				Util.WriteEncryToFile (data, SAVE_FILE);
			}

			PopupManager.OKPopup(1, "cloud_load_success", LoadSuccessPopupCallback);
		} else {
			PopupManager.OKCancelPopup(0, "cloud_load_failure", LoadFailurePopupCallback);
		}
	}

	IEnumerator WaitForCloudSave() {
		PopupManager.EnableLoadingUI();
		yield return new WaitForEndOfFrame();
		PlatformManager.SaveResult += CloudSaveResult;
		// Sends the local save file as Util.ReadEncryFromFile returns it, so anything not yet
		// written by Save is not uploaded.
		PlatformManager.Save(KEY, Util.ReadEncryFromFile(SAVE_FILE));
	}
	
	void CloudSaveResult(bool success) {
		Debug.Log ("CloudSaveResult : " + success);
		PopupManager.DisableLoadingUI();
		// Removes the handler so the next cloud save subscribes it only once.
		PlatformManager.SaveResult -= CloudSaveResult;

		if(success) {
			PopupManager.OKPopup (-1, "cloud_save_complete_message", null);
		} else {
			PopupManager.OKPopup (-1, "cloud_save_failed_message", null);
		}
	}

	void LoadSuccessPopupCallback(int id, string buttonName) {
		if(OnLoadFinish != null)
			OnLoadFinish(true);
	}
	
	void LoadFailurePopupCallback(int id, string buttonName) {
		// Pressing "ok" on the failure popup starts another cloud load. Any other button ends the
		// attempt and reports false to listeners.
		if(buttonName == "ok") {
			LoadFromCloud();
		} else {
			if(OnLoadFinish != null)
				OnLoadFinish(false);
		}
	}
}
