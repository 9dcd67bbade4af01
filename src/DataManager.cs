/*
 * Reads the game's data tables for weapons, characters, skills, buildings, the shop and bosses
 * from XML text assets under Resources, and fills one dictionary per table on a single persistent
 * DataManager. Initialize finds or creates that instance and runs Load, and every static getter
 * reads through _instance, so Initialize must run before any lookup. Weapons are parsed first
 * because character and building rows look up their weapon names in the weapon table. Prefabs and
 * audio clips named by attributes are loaded with Resources.Load while parsing, and only when the
 * attribute text is not empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSecurity;

public class DataManager : MonoBehaviour
{
	/// <summary>
	/// Set only by Initialize. The static getters dereference it without a check, so calling one
	/// before Initialize throws a NullReferenceException.
	/// </summary>
	static DataManager _instance;

	/// <summary>
	/// Highest boss "num" seen by BossLoad. It starts at 0, and GetBossData uses it as the upper
	/// bound when wrapping a step.
	/// </summary>
	int _maxStep;

	/// <summary>
	/// Keyed by the weapon's "name" attribute. A later row with the same name replaces the earlier
	/// one, because rows are stored with the indexer rather than Add.
	/// </summary>
	Dictionary<string, WeaponData> _weaponDic = new Dictionary<string, WeaponData>();
	Dictionary<int, CharacterData> _characterDic = new Dictionary<int, CharacterData>();
	Dictionary<int, BuildingData> _buildingDic = new Dictionary<int, BuildingData>();
	Dictionary<int, BossData> _bossDic = new Dictionary<int, BossData>();
	Dictionary<int, SkillData> _skillDic = new Dictionary<int, SkillData>();
	Dictionary<int, ShopData> _shopDic = new Dictionary<int, ShopData>();

	// Use this for initialization
	public void Awake()
	{
		// Dont Destroy

		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Does work only while _instance is null. It reuses a DataManager already in the scene,
	/// otherwise it creates a GameObject carrying one, whose Awake marks it to survive scene loads.
	/// Load then runs once for that instance.
	/// </summary>
	public static void Initialize()
	{
		if(_instance == null)
		{
			_instance = FindObjectOfType(typeof(DataManager)) as DataManager;

			if(_instance == null)
			{
				_instance = new GameObject("DataManager", typeof(DataManager)).GetComponent<DataManager>();
			}

			_instance.Load();
		}
	}

	/// <summary>
	/// The order matters. WeaponLoad must come before CharacterLoad and BuildingLoad, or their
	/// weapon-name lookups find nothing and leave the weapon fields unassigned. A repeated Load
	/// overwrites entries that share a key.
	/// </summary>
	public void Load()
	{
		//주인공과 적 무기 데이터 로딩

		WeaponLoad();

		//캐릭터 로딩

		CharacterLoad();

		//스킬 로딩

		SkillLoad();

		//건물 로딩

		BuildingLoad();

		//상점 로딩

		ShopLoad();

		//보스 로딩

		BossLoad();
	}

	void WeaponLoad()
	{
		// If the asset is missing, the cast yields null and reading textAsset.text on the next
		// line throws.
		TextAsset textAsset = (TextAsset)Resources.Load("Data/weapon", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);
		NanoXMLNode rootNode = xml.RootNode;

		// Each child of the root element becomes one WeaponData.
		foreach(NanoXMLNode node in rootNode.SubNodes)
		{
			WeaponData data = new WeaponData ();
			data._name = node.GetAttributeText ("name");
			data._throw = node.GetAttributeBool ("throw");
			data._time = node.GetAttributeFloat ("time");
			data._radius = node.GetAttributeFloat ("radius");
			data._speed = node.GetAttributeInt ("speed");
			data._curve = node.GetAttributeFloat ("curve");
			data._count = node.GetAttributeInt ("count");

			//-----

			string strSpecial = node.GetAttributeText ("special");

			// Any value other than "multi", "flame" or "spear" maps to NONE.
			if(strSpecial.Equals("multi"))
			{
				data._special = WEAPON_SPECIAL.MULTI;
			}
			else if(strSpecial.Equals("flame"))
			{
				data._special = WEAPON_SPECIAL.FLAME;
			}
			else if(strSpecial.Equals("spear"))
			{
				data._special = WEAPON_SPECIAL.SPEAR;
			}
			else
			{
				data._special = WEAPON_SPECIAL.NONE;
			}

			//-----

			string strPrefab = node.GetAttributeText ("prefab");

			// An empty attribute skips the load and leaves the field at its default. Visual assets
			// are looked up under the "Prefabs/" folder.
			if(strPrefab.Length > 0)
			{
				data._prefab = Resources.Load("Prefabs/" + strPrefab );
			}

			//-----

			string strBullet = node.GetAttributeText ("bullet");

			if(strBullet.Length > 0)
			{
				data._bullet = Resources.Load("Prefabs/" + strBullet );
			}

			//-----

			string strStart = node.GetAttributeText ("start");

			if(strStart.Length > 0)
			{
				data._startEffect = Resources.Load("Prefabs/" + strStart );
			}

			//-----

			string strTrail = node.GetAttributeText ("trail");

			if(strTrail.Length > 0)
			{
				data._trail = Resources.Load("Prefabs/" + strTrail);
			}

			//-----

			string strDamage = node.GetAttributeText ("damage");

			if(strDamage.Length > 0)
			{
				data._damageEffect = Resources.Load("Prefabs/" + strDamage );
			}

			//-----

			string strSound = node.GetAttributeText ("shot_sound");

			if(strSound.Length > 0)
			{
				// Sound paths are used as written, relative to the Resources root, with no
				// "Prefabs/" prefix.
				data._shotSound = Resources.Load<AudioClip>(strSound);
			}

			//-----

			string strDSound = node.GetAttributeText ("damage_sound");

			if(strDSound.Length > 0)
			{
				data._damageSound = Resources.Load<AudioClip>(strDSound);
			}

			//-----

			_weaponDic[data._name] = data;	
		}
	}

	public static WeaponData GetWeaponData(string name)
	{
		// An unknown name returns null instead of throwing.
		if(!_instance._weaponDic.ContainsKey(name)) return null;

		return _instance._weaponDic[name];
	}

	void CharacterLoad()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Data/char", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);
		NanoXMLNode rootNode = xml.RootNode;

		foreach(NanoXMLNode node in rootNode.SubNodes)
		{
			CharacterData data = new CharacterData ();
			data._range = false;

			// The id text goes through Convert.ToByte, so it must be an integer from 0 to 255.
			// Values outside that range, or non-numeric text, make the conversion throw and stop
			// the load.
			data._id = (SInt32)Convert.ToByte (node.GetAttribute ("id").value);

			string strTeam = node.GetAttributeText ("team");

			// Any team value other than "enemy" becomes PLAYER.
			if(strTeam.Equals("enemy"))
			{
				data._team = TEAM.ENEMY;
			}
			else
			{
				data._team = TEAM.PLAYER;
			}

			data._range = node.GetAttributeBool ("range");
			data._ani = node.GetAttributeInt ("ani");

			//-----

			string strWeapon = node.GetAttributeText ("weapon");

			// A weapon name that matches no loaded weapon, including an empty name, leaves _weapon
			// unassigned.
			if(_weaponDic.ContainsKey(strWeapon))
			{
				data._weapon = _weaponDic[strWeapon];
			}

			//-----

			string strSubWeapon = node.GetAttributeText ("weapon_sub");

			if(_weaponDic.ContainsKey(strSubWeapon))
			{
				data._subWeapon = _weaponDic[strSubWeapon];
			}

			//-----

			string strSpecial = node.GetAttributeText ("special");

			if(strSpecial.Equals("dash"))
			{
				data._special = CHAR_SPECIAL.DASH;
			}
			else if(strSpecial.Equals("giant"))
			{
				data._special = CHAR_SPECIAL.GIANT;
			}
			else
			{
				data._special = CHAR_SPECIAL.NONE;
			}

			//-----

			data._name = node.GetAttribute ("name").value;

			// Status

			data.SetHP(node.GetAttributeInt ("hp"));
			data.SetPower(node.GetAttributeInt ("power"));
			data.SetSpeed(node.GetAttributeFloat ("speed"));

			// Stored under the id cast to int, and a duplicate id replaces the earlier row.
			_characterDic[(int)data._id] = data;
		}
	}

	/// <summary>
	/// Returns the live dictionary itself, so any change a caller makes to it changes the shared
	/// table.
	/// </summary>
	public static Dictionary<int, CharacterData> GetCharacterDic()
	{
		return _instance._characterDic;
	}

	public static CharacterData GetCharacterData(int id)
	{
		if(!_instance._characterDic.ContainsKey(id)) return null;

		return _instance._characterDic[id];
	}

	void BuildingLoad()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Data/building", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);
		NanoXMLNode rootNode = xml.RootNode;

		foreach(NanoXMLNode node in rootNode.SubNodes)
		{
			BuildingData data = new BuildingData ();

			// Same 0 to 255 limit as character ids, because of Convert.ToByte.
			data._id = (SInt32)Convert.ToByte (node.GetAttribute ("id").value);
			data._name = node.GetAttribute ("name").value;

			// Type

			string strType = node.GetAttributeText ("type");

			// Any type other than "break", "bomb" or "machine" becomes WALL.
			if(strType.Equals("break"))
			{
				data._type = BUILDING.BREAK;
			}
			else if(strType.Equals("bomb"))
			{
				data._type = BUILDING.BOMB;
			}
			else if(strType.Equals("machine"))
			{
				data._type = BUILDING.MACHINE;
			}
			else
			{
				data._type = BUILDING.WALL;
			}

			//-----

			data._round = node.GetAttributeInt ("round");
			data._size = node.GetAttributeFloat ("size");
			data._hp = (SInt32)node.GetAttributeInt ("hp");
			data._power = (SInt32)node.GetAttributeInt ("power");

			string strWeapon = node.GetAttributeText ("weapon");

			if(_weaponDic.ContainsKey(strWeapon))
			{
				data._weapon = _weaponDic[strWeapon];
			}

			//-----

			string strDieEffect = node.GetAttributeText ("die_effect");

			if(strDieEffect.Length > 0)
			{
				// Die effects load from "Prefabs/Effect/", a deeper folder than the weapon prefabs
				// use.
				data._dieEffect = Resources.Load("Prefabs/Effect/" + strDieEffect );
			}

			//-----

			string strSound = node.GetAttributeText ("die_sound");

			if(strSound.Length > 0)
			{
				data._dieSound = Resources.Load<AudioClip>(strSound);
			}

			//-----

			_buildingDic[(int)data._id] = data;
		}
	}

	public static Dictionary<int, BuildingData> GetBuildingDic()
	{
		return _instance._buildingDic;
	}

	public static BuildingData GetBuildingData(int id)
	{
		if(!_instance._buildingDic.ContainsKey(id)) return null;

		return _instance._buildingDic[id];
	}

	public void BossLoad()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Data/boss", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);
		NanoXMLNode rootNode = xml.RootNode;

		foreach(NanoXMLNode node in rootNode.SubNodes)
		{
			BossData data = new BossData ();
			// The "num" attribute is both the dictionary key and the value compared against
			// _maxStep.
			data._step = node.GetAttributeInt("num");

			data._boss[0] = node.GetAttributeInt ("boss_1");
			data._boss[1] = node.GetAttributeInt ("boss_2");
			data._boss[2] = node.GetAttributeInt ("boss_3");

			if(_maxStep < data._step)
			{
				_maxStep = data._step;
			}

			_bossDic[data._step] = data;
		}
	}

	/// <summary>
	/// Step 0 is treated as 1. A step above _maxStep is lowered by 21 until it is no longer above
	/// it: with _maxStep 30, step 50 becomes 29, and step 70 becomes 49 and then 28. Negative steps
	/// are not adjusted. Any step that ends up with no row returns null, and so does every positive
	/// step when no boss rows were loaded.
	/// </summary>
	public static BossData GetBossData(int step)
	{
		if(step == 0) step = 1;

		while(step > _instance._maxStep)
		{
			step -= 21;
		}

		if(!_instance._bossDic.ContainsKey(step)) return null;

		return _instance._bossDic[step];
	}

	void SkillLoad()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Data/skill", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);
		NanoXMLNode rootNode = xml.RootNode;

		foreach(NanoXMLNode node in rootNode.SubNodes)
		{
			SkillData data = new SkillData ();
			data._id = (SInt32)node.GetAttributeInt ("id");

			// Tab

			string strTab = node.GetAttributeText ("tab");

			// Any tab value other than "status", "active" or "allies" becomes ABILITY.
			if(strTab.Equals("status"))
			{
				data._tab = SKILL_TAB.STATUS;
			}
			else if(strTab.Equals("active"))
			{
				data._tab = SKILL_TAB.ACTIVE;
			}
			else if(strTab.Equals("allies"))
			{
				data._tab = SKILL_TAB.ALLIES;
			}
			else
			{
				data._tab = SKILL_TAB.ABILITY;
			}

			data._name = node.GetAttributeText ("name");
			data._time = (SInt32)node.GetAttributeInt ("time");
			data._max = (SInt32)node.GetAttributeInt ("max");
			data._start = (SFloat)node.GetAttributeFloat ("start");

			// Growth

			string strGrowth = node.GetAttributeText ("growth");

			// Any growth value other than "square" or "factorial" becomes LINEAR.
			if(strGrowth.Equals("square"))
			{
				data._growth = SKILL_GROWTH.SQUARE;
			}
			else if(strGrowth.Equals("factorial"))
			{
				data._growth = SKILL_GROWTH.FACTORIAL;
			}
			else
			{
				data._growth = SKILL_GROWTH.LINEAR;
			}

			data._add = (SFloat)node.GetAttributeFloat ("add");
			data._cost = (SInt32)node.GetAttributeInt ("cost");

			_skillDic[(int)data._id] = data;
		}
	}

	public static Dictionary<int, SkillData> GetSkillDic()
	{
		return _instance._skillDic;
	}

	public static SkillData GetSkillData(int id)
	{
		if(!_instance._skillDic.ContainsKey(id)) return null;

		return _instance._skillDic[id];
	}

	void ShopLoad()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Data/shop", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);
		NanoXMLNode rootNode = xml.RootNode;

		foreach(NanoXMLNode node in rootNode.SubNodes)
		{
			ShopData data = new ShopData();

			data._index = (SInt32)node.GetAttributeInt("index");
			data._cost = (SInt32)node.GetAttributeInt("cost");
			data._value = (SInt32)node.GetAttributeInt("value");
			data._bonus = (SInt32)node.GetAttributeInt("bonus");
			data._pID = node.GetAttributeText ("p_id");

			// Keyed by the "index" attribute, so a duplicate index replaces the earlier row.
			_shopDic[(int)data._index] = data;
		}
	}

	public static ShopData GetShopData(int index)
	{
		if(!_instance._shopDic.ContainsKey(index)) return null;

		return _instance._shopDic[index];
	}

	/// <summary>
	/// Scans every shop entry and returns the first whose _pID equals pID by string value, in the
	/// dictionary's enumeration order. It returns null when nothing matches.
	/// </summary>
	public static ShopData GetShopData(string pID)
	{
		foreach(ShopData data in _instance._shopDic.Values)
		{
			if(data == null) continue;

			if(data._pID == pID)
			{
				return data;
			}
		}

		return null;
	}
}
