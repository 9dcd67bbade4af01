// The host's part of the engine: builds the two scenes and the prefabs the scripts load, with every serialized
// field set as the scripts read it. Missing art (effects, sounds, sprites, fonts, models) is a blank placeholder.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Engine.LoadScene looks each builder up by name in Engine.Scenes, so this must run before the
	/// first scene is loaded; the asset hook serves the Resources paths the scripts load.
	/// </summary>
	public static void Register()
	{
		Engine.Scenes["LoadingScene"] = LoadingScene;
		Engine.Scenes["PlayScene"] = PlayScene;
		Engine.Assets = Asset;
	}

	/// <summary>
	/// Engine.LoadScene runs every builder with build mode raised, so no Awake runs until the whole
	/// scene exists; the Set calls after each Make are therefore in place before any script's Awake
	/// or Start reads them.
	/// </summary>
	static void LoadingScene()
	{
		MainCamera();
		LoadingScene scene = Make("LoadingScene", null, typeof(LoadingScene)).GetComponent<LoadingScene>();
		Set(scene, "_process", Label("Process", scene.transform, ""));
		Animator logo = Make("Logo", scene.transform, typeof(Animator)).GetComponent<Animator>();
		logo.AddState("logo", 1f, null);
		Set(scene, "_ani", logo);
		Make("EventSystem", null, typeof(EventSystem), typeof(TouchSensitive));
	}

	static void PlayScene()
	{
		GameObject camera = MainCamera();

		ObjectManager objects = Make("ObjectManager", null, typeof(ObjectManager)).GetComponent<ObjectManager>();
		// The player is built like the pooled units but stays active, and its body model is a
		// child made here; UnitObject itself sets no _body, so the units from Prefabs/Enemy and
		// Prefabs/AI get none from it.
		GameObject player = UnitObject("Player", TEAM.PLAYER);
		Set(player.GetComponent<Unit>(), "_body", Body("Player", player.transform));
		Set(objects, "_player", player.GetComponent<Unit>());
		Set(objects, "_camera", camera);
		Set(objects, "_mapRoot", Make("MapRoot", null));
		// One object per time of day, stored in the fields _light6AM to _light10PM; the map groups
		// in Asset use the same five names.
		foreach (string time in new string[] { "6AM", "10AM", "2PM", "6PM", "10PM" })
			Set(objects, "_light" + time, Make("Light" + time, null));

		Transform canvas = Make("Canvas", null, typeof(Canvas)).transform;
		MainUI main = Make("MainUI", canvas, typeof(MainUI)).GetComponent<MainUI>();
		Set(main, "_round", Label("Day", main.transform, ""));
		Set(main, "_energyBar", Make("EnergyBar", main.transform, typeof(Image)));
		Set(main, "_energyValue", Label("Energy", main.transform, ""));
		Set(main, "_food", Label("Food", main.transform, ""));
		Set(main, "_tutorial", Make("Tutorial", main.transform));
		// Four parallel arrays indexed by tab: tab i, its On marker and its Off marker all sit at
		// index i, and the tab gets the SKILL_TAB whose value is i, so tabNames must stay in that
		// enum's order.
		GameObject[] tabs = new GameObject[4], on = new GameObject[4], off = new GameObject[4];
		string[] tabNames = { "Status", "Active", "Allies", "Ability" };
		for (int i = 0; i < 4; i++) {
			tabs[i] = Make(tabNames[i] + "Tab", main.transform, typeof(SkillTabUI));
			Set(tabs[i].GetComponent<SkillTabUI>(), "_cell", Resources.Load("UI/SkillCell"));
			Set(tabs[i].GetComponent<SkillTabUI>(), "_tab", (SKILL_TAB)i);
			ScrollRect scroll = Make("Scroll", tabs[i].transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
			// Every GameObject here is given a RectTransform, so this cast holds.
			scroll.content = (RectTransform)Make("Content", scroll.transform).transform;
			on[i] = Make(tabNames[i] + "On", main.transform);
			off[i] = Make(tabNames[i] + "Off", main.transform);
		}
		Set(main, "_tabUI", tabs);
		Set(main, "_onUI", on);
		Set(main, "_offUI", off);

		// The ids 101 to 105 are the SKILL values HEAL to HARD_SKIN; the objects are named
		// Skill101 to Skill105, the names the host taps.
		for (int id = 101; id <= 105; id++) {
			SkillButtonUI skill = Make("Skill" + id, canvas, typeof(SkillButtonUI), typeof(Button)).GetComponent<SkillButtonUI>();
			Set(skill, "_id", id);
			Set(skill, "_progress", Make("Progress", skill.transform, typeof(Image)).GetComponent<Image>());
			GameObject time = Make("Time", skill.transform);
			Set(skill, "_timeObject", time);
			Set(skill, "_timeText", Label("Cooldown", time.transform, ""));
			Set(skill, "_lock", Label("Lock", skill.transform, "LOCK").gameObject);
		}

		ADButtonUI ad = Make("ADButton", canvas, typeof(ADButtonUI), typeof(Button)).GetComponent<ADButtonUI>();
		Set(ad, "_on", Label("AdOn", ad.transform, "AD ON").gameObject);
		Set(ad, "_off", Label("AdOff", ad.transform, "AD").gameObject);
		Set(ad, "_progress", Make("AdProgress", ad.transform, typeof(Image)).GetComponent<Image>());
		Set(ad, "_value", Label("AdPercent", ad.transform, ""));
		Set(ad, "_reward", Label("AdReward", ad.transform, ""));
		Set(main, "_ad", ad.gameObject);

		ShopUI shop = Make("ShopUI", canvas, typeof(ShopUI)).GetComponent<ShopUI>();
		// Index i holds the texts named Price(i+1) and Amount(i+1): index 0 is Price1 and Amount1.
		Text[] price = new Text[3], value = new Text[3];
		for (int i = 0; i < 3; i++) {
			price[i] = Label("Price" + (i + 1), shop.transform, "");
			value[i] = Label("Amount" + (i + 1), shop.transform, "");
		}
		Set(shop, "_price", price);
		Set(shop, "_value", value);

		OptionUI option = Make("OptionUI", canvas, typeof(OptionUI)).GetComponent<OptionUI>();
		Set(option, "_bgmOn", Label("MusicOn", option.transform, "MUSIC ON").gameObject);
		Set(option, "_bgmOff", Label("MusicOff", option.transform, "MUSIC OFF").gameObject);
		Set(option, "_effectOn", Label("SoundOn", option.transform, "SOUND ON").gameObject);
		Set(option, "_effectOff", Label("SoundOff", option.transform, "SOUND OFF").gameObject);

		DieUI die = Make("DieUI", canvas, typeof(DieUI), typeof(CanvasGroup)).GetComponent<DieUI>();
		Set(die, "_progress", Label("DieProgress", die.transform, ""));
		RoundUI round = Make("RoundUI", canvas, typeof(RoundUI), typeof(CanvasGroup)).GetComponent<RoundUI>();
		Set(round, "_round", Label("RoundDay", round.transform, ""));
		Set(round, "_count", Label("RoundCount", round.transform, ""));
		FadeUI fade = Make("FadeUI", canvas, typeof(FadeUI)).GetComponent<FadeUI>();
		Set(fade, "_bg", Make("FadeImage", fade.transform, typeof(Image)).GetComponent<Image>());

		PlayScene scene = Make("PlayScene", null, typeof(PlayScene)).GetComponent<PlayScene>();
		Set(scene, "_fadeUI", fade);
		Set(scene, "_dieUI", die);
		Set(scene, "_roundUI", round);
		Set(scene, "_mainUI", main);
		Set(scene, "_shopUI", shop);
		Set(scene, "_optionUI", option);
		// Assigned directly, so this field is accessible from here; the others go through Set,
		// which also reaches non-public fields.
		scene._bossUI = Label("BossUI", canvas, "BOSS").gameObject;
		Make("EventSystem", null, typeof(EventSystem), typeof(TouchSensitive));
	}

	/// <summary>The assets the scripts load by path: prefabs, else a blank placeholder of the asked type.</summary>
	static UnityEngine.Object Asset(string path, Type type)
	{
		// The last path segment names the object: for Prefabs/Building/X it is X. A path with no
		// slash is used whole, because LastIndexOf gives -1 and the substring starts at 0.
		string name = path.Substring(path.LastIndexOf('/') + 1);
		// Art requests get a fresh empty object of that type, named after the path.
		if (type == typeof(AudioClip)) return new AudioClip { name = name };
		if (type == typeof(Sprite)) return new Sprite { name = name };
		if (type == typeof(Font)) return new Font { name = name };
		// Any other typed request gets null. Only untyped or GameObject requests get past here,
		// and they build prefabs.
		if (type != typeof(UnityEngine.Object) && type != typeof(GameObject)) return null;

		if (path == "Prefabs/Enemy" || path == "Prefabs/AI") {
			GameObject unit = UnitObject(name, path == "Prefabs/Enemy" ? TEAM.ENEMY : TEAM.PLAYER);
			// Instantiate copies the inactive flag, so a copy made from these unit prefabs starts
			// inactive too.
			unit.SetActive(false);
			return unit;
		}
		// Body models come unparented and get the same three animation states as the player's.
		if (path.StartsWith("Prefabs/Person/") || path.StartsWith("Prefabs/Zombie/")) return Body(name, null);
		if (path == "Prefabs/Bullet") return Make("Bullet", null, typeof(Bullet));
		if (path.StartsWith("Prefabs/Building/")) return Building(name);
		if (path == "Prefabs/Effect/Flame") {
			GameObject flame = Make(name, null, typeof(ParticleSystem), typeof(Flame));
			flame.GetComponent<ParticleSystem>().emissionRate = 30f;
			return flame;
		}
		if (path.StartsWith("Prefabs/Map/")) {
			Map map = Make(name, null, typeof(Map)).GetComponent<Map>();
			// Children 6AM to 10PM under the map, stored in _group6AM to _group10PM.
			foreach (string time in new string[] { "6AM", "10AM", "2PM", "6PM", "10PM" })
				Set(map, "_group" + time, Make(time, map.transform));
			return map.gameObject;
		}
		if (path == "UI/OkUI" || path == "UI/OkCancelUI" || path == "UI/NewgameUI") {
			OkCancelUI popup = Make(name, null, typeof(Canvas), typeof(OkCancelUI)).GetComponent<OkCancelUI>();
			// The new-game popup's question is part of its prefab: it gets no message from the scripts.
			Text message = Label("Message", popup.transform, path == "UI/NewgameUI" ? "Load your saved game from the cloud? CANCEL starts a new game." : "");
			if (path != "UI/NewgameUI") popup._msgText = message;
			popup._okText = Label("OK", popup.transform, "OK");
			// The OK popup has no cancel label, so _cancelText keeps its default there.
			if (path != "UI/OkUI") popup._cancelText = Label("Cancel", popup.transform, "CANCEL");
			return popup.gameObject;
		}
		if (path == "UI/LoadingUI") {
			GameObject loading = Make(name, null, typeof(Canvas));
			Label("Loading", loading.transform, "LOADING...");
			return loading;
		}
		if (path == "UI/SkillCell") {
			SkillCellUI cell = Make("SkillCell", null, typeof(SkillCellUI)).GetComponent<SkillCellUI>();
			// Field names come from the label names in lower case: Cost becomes _cost.
			foreach (string field in new string[] { "Name", "Info", "Cost", "Level" })
				Set(cell, "_" + field.ToLower(), Label(field, cell.transform, ""));
			Set(cell, "_icon", Make("Icon", cell.transform, typeof(Image)).GetComponent<Image>());
			// The Button sits on the child BuyButton. A host tap on it checks that Button's
			// interactable flag, then climbs to this SkillCellUI to find the method.
			Set(cell, "_button", Make("BuyButton", cell.transform, typeof(Button)).GetComponent<Button>());
			Set(cell, "_max", Label("Max", cell.transform, "MAX").gameObject);
			return cell.gameObject;
		}
		// Any other path gets an empty object named after its last segment, so a GameObject
		// request never comes back null here.
		return new GameObject(name);
	}

	static GameObject MainCamera()
	{
		GameObject camera = Make("Main Camera", null, typeof(Camera), typeof(AudioListener));
		camera.tag = "MainCamera";
		return camera;
	}

	/// <summary>A unit with its team, agent, collider and hp bar (the pooled ones are stored inactive).</summary>
	static GameObject UnitObject(string name, TEAM team)
	{
		GameObject go = Make(name, null, typeof(Unit), typeof(NavMeshAgent), typeof(SphereCollider));
		// The unit's collider has radius 2. The hp UI rides 2.5 above the unit's origin and holds
		// the bar as its child.
		go.GetComponent<SphereCollider>().radius = 2f;
		Unit unit = go.GetComponent<Unit>();
		unit._team = team;
		unit._hpUI = Make("HpUI", go.transform);
		unit._hpUI.transform.localPosition = new Vector3(0, 2.5f, 0);
		unit._hpBar = Make("HpBar", unit._hpUI.transform);
		return go;
	}

	/// <summary>A body model: the Animator's melee attack calls EventReceiver.Hit halfway through each swing.</summary>
	static GameObject Body(string name, Transform parent)
	{
		GameObject go = Make(name, parent, typeof(Animator), typeof(EventReceiver));
		Animator animator = go.GetComponent<Animator>();
		animator.AddState("die", 1f, a => a.GetBool("Death_b"));
		animator.AddState("attack", 1f, a => a.GetBool("Shoot_b") && a.GetInteger("WeaponType_int") == 12, 0.5f, "Hit");
		animator.AddState("idle", 1f, null);
		Make("Hand_Right_jnt", go.transform).transform.localPosition = new Vector3(0.4f, 1.2f, 0.4f);
		Make("SOC_Bullet", go.transform).transform.localPosition = new Vector3(0, 1.5f, 0.6f);
		return go;
	}

	static GameObject Building(string name)
	{
		Building building = Make(name, null, typeof(Building)).GetComponent<Building>();
		// Offsets stack through the parents. The shot point is 1.5 forward of the head, and the
		// head is 1.5 above the building, so with no rotation or scale the shot point sits at (0,
		// 1.5, 1.5) from the building's origin. The hp bar sits 3 above it.
		GameObject hp = Make("HpUI", building.transform);
		hp.transform.localPosition = new Vector3(0, 3f, 0);
		building._hpBar = Make("HpBar", hp.transform);
		building._head = Make("Head", building.transform);
		building._head.transform.localPosition = new Vector3(0, 1.5f, 0);
		building._shotPoint = Make("ShotPoint", building._head.transform);
		building._shotPoint.transform.localPosition = new Vector3(0, 0, 1.5f);
		return building.gameObject;
	}

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		// The GameObject constructor lists the object in Engine.Objects and adds the components in
		// the given order after its RectTransform; while a scene is being built, their Awake waits
		// until the scene is finished.
		GameObject go = new GameObject(name, components);
		// SetParent with false keeps the local position, so offsets set afterwards are relative to
		// the parent.
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static Text Label(string name, Transform parent, string text)
	{
		Text label = Make(name, parent, typeof(Text)).GetComponent<Text>();
		label.text = text;
		return label;
	}

	/// <summary>Sets a serialized field, as the scene file would.</summary>
	static void Set(object target, string field, object value)
	{
		// GetField with NonPublic still misses private fields declared in a base class. A missing
		// or misspelt name gives null, so SetValue throws NullReferenceException and the scene
		// build stops there.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
