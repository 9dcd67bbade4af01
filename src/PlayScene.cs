/*
 * Scene controller that runs the game as a state machine over PLAY_MODE. Awake initializes the
 * managers and hands the option and shop panels to the main UI, and Start enters ROUND. SetMode
 * does each state's one-time setup, while Update checks every frame whether to move on. ROUND
 * shows the round banner, then goes to TUTORIAL or FADE_IN, and from there to PLAY. PLAY ends in
 * FADE_OUT when the stage is cleared or in DIE when the player dies. FADE_OUT resets the stage and
 * returns to ROUND.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayScene : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake; the static ViewBossUI reaches the live scene through it, so it must not
	/// be called before this Awake runs.
	/// </summary>
	private static PlayScene _instance = null;
	
	[SerializeField] private FadeUI _fadeUI;
	[SerializeField] private DieUI _dieUI;
	[SerializeField] private RoundUI _roundUI;
	[SerializeField] private MainUI _mainUI;
	[SerializeField] private ShopUI _shopUI;
	[SerializeField] private OptionUI _optionUI;
	
	public GameObject       _bossUI;
	
	private PLAY_MODE _mode;
	
	private SkillData _energySkill;

	/// <summary>
	/// Static, so it outlives a scene reload, and the house ad is shown only on the first Start in
	/// the process.
	/// </summary>
	private static bool _firstLoad = true;
	
	private void Awake() {
		_instance = this;
		
		Application.targetFrameRate = 50;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		if (Application.platform != RuntimePlatform.WindowsEditor) {
			Resolution device = Screen.currentResolution;
			
			// Downscales to a width of 720 while keeping the aspect ratio. For example, 1080×1920
			// gives a scale of 0.667 and a height of 1280, so the screen becomes 720×1280 full
			// screen.
			if (device.width > 720) {
				float scale = 720.0f / device.width;
				float height = device.height * scale;
				
				Screen.SetResolution(720, (int)height, true);
			}
		}

		// Runs in Awake, before any Start in the scene, so components can query these managers
		// from their own Start.
		PlatformManager.Initialize();
		SoundManager.Initialize();
		StringManager.Initialize();
		DataManager.Initialize();
		PopupManager.Initialize();
		UserManager.Initialize();
		AdManager.Initialize();
		PurchaseManager.Initialize();
		
		_mainUI._optionUI = _optionUI;
		_mainUI._shopUI = _shopUI;
	}
	
	private void Start() {
		SoundManager._listener = Camera.main.GetComponent<AudioListener>();
		
		SoundManager.PlayBGM("Sound/BGM", true);
		
		_energySkill = DataManager.GetSkillData((int)SKILL.V_ADD);
		
		_mainUI.EnableTutorial(false);
		_dieUI.gameObject.SetActive(false);
		_bossUI.gameObject.SetActive(false);
		
		SetMode(PLAY_MODE.ROUND);
		
		if (_firstLoad) {
            AdManager.ShowHouseAD();

			_firstLoad = false;
        }
	}
	
	private void OnHttpResult( int id, HttpManager.HttpParam result ) {
		Debug.Log( "result : " + result._www.text );
	}
	
	public  static void ViewBossUI() {
		// This guard stops a call made while the banner is already showing from starting a second
		// coroutine and alarm.
		if (!_instance._bossUI.activeInHierarchy) {
			_instance.StartCoroutine(_instance.EnableBossUI());
			SoundManager.PlayEffect("Sound/boss_alarm");
		}
	}
	
	private IEnumerator EnableBossUI() {
		_bossUI.SetActive(true);
		yield return new WaitForSeconds(5.0f);
		_bossUI.SetActive(false);
	}
	
	public void SetMode(PLAY_MODE mode) {
		_mode = mode;
		
		switch (_mode) {
		case PLAY_MODE.ROUND: 
			_fadeUI.gameObject.SetActive(true);
			_fadeUI.Full();
			_roundUI.gameObject.SetActive(true);
			_roundUI.Initialize(UserManager.GetRound());
			_mainUI.ResetInfo();
			ObjectManager.ChangeAllUnitStatus(UNIT_STATUS.READY);
			break;
		case PLAY_MODE.FADE_IN:
			_roundUI.gameObject.SetActive(false);
			_fadeUI.gameObject.SetActive(true);
			_fadeUI.Initialize(true);
			ObjectManager.ChangeAllUnitStatus(UNIT_STATUS.IDLE);
			break;
		case PLAY_MODE.TUTORIAL:
			_mainUI.EnableTutorial(true);
			
			_fadeUI.gameObject.SetActive(false);
			_roundUI.gameObject.SetActive(false);
			ObjectManager.RemoveAllAI();
			
			ObjectManager.ChangeAllUnitStatus(UNIT_STATUS.READY);
			
			// Energy starts just above 2, and Update ends the tutorial once it drops below 1. The
			// two enemies are spawned already dead at offsets from the player.
			UserManager.SetEnergy(2.01f);
			
			Unit enemy = ObjectManager.CreateEnemy();
			enemy.Initialize(3, 1, 1, 1, 1);
			enemy.SetPosition(ObjectManager.GetPlayer().transform.position + new Vector3(-2.0f, 0.0f, 5.0f));
			enemy.SetHP(0.0f);
			enemy.SetStatus(UNIT_STATUS.DIE);

			enemy = ObjectManager.CreateEnemy();
			enemy.Initialize(4, 1, 1, 1, 1);
			enemy.SetPosition(ObjectManager.GetPlayer().transform.position + new Vector3(3.0f, 0.0f, 6.0f));
			enemy.SetHP(0.0f);
			enemy.SetStatus(UNIT_STATUS.DIE);
			
			break;
		case PLAY_MODE.PLAY:
			// When PurchaseManager.Next returns true, the shop opens with the loading UI shown.
			if(PurchaseManager.Next()) {
				_mainUI.ShowShop();
				PopupManager.EnableLoadingUI();
			}
			
			_fadeUI.gameObject.SetActive(false);
			break;
		case PLAY_MODE.DIE:
			_dieUI.gameObject.SetActive(true);
			_dieUI.Initialize();
			break;
		case PLAY_MODE.FADE_OUT:
			_fadeUI.gameObject.SetActive(true);
			_fadeUI.Initialize(false);
			break;
		}
	}

	private void Back()
	{
		// Escape is handled first by popups, then by main UI panels, and is ignored while the
		// banner or fade is visible. Only otherwise does it ask to exit.
		if (PopupManager.Back())
			return;
		
		if (_mainUI.Back())
			return;
		
		if (_roundUI.gameObject.activeInHierarchy)
			return;

		if (_fadeUI.gameObject.activeInHierarchy)
			return;
		

		PopupManager.OKCancelPopup(0, "ask_exit", ExitPopupCallback);
	}
	
	public void ExitPopupCallback(int id, string buttonName)
	{
		if (buttonName != "ok")
			return;
		
		UserManager.Save();
		StartCoroutine(QuitGame());
	}
	
	private IEnumerator QuitGame()
	{
		// Data is already saved before this coroutine starts; it waits half a second and then the
		// end of the frame before quitting.
		yield return new WaitForSeconds(0.5f);
		yield return new WaitForEndOfFrame();
		Application.Quit();
	}
	
	private void Update () {
		if (Input.GetKeyUp(KeyCode.Escape))
			Back();
			
		switch (_mode)
		{
		case PLAY_MODE.ROUND: 
			if (_roundUI._isDone) {
				if (UserManager._tutorial)
					SetMode(PLAY_MODE.TUTORIAL);
				else
					SetMode(PLAY_MODE.FADE_IN);
			}
			break;
		case PLAY_MODE.FADE_IN:
			if (!_fadeUI.gameObject.activeInHierarchy)
				SetMode(PLAY_MODE.PLAY);
				
			UserManager.UpdateActiveSkillTime();
			break;
		case PLAY_MODE.TUTORIAL:
			// Units are held in READY every frame until the tutorial energy falls below 1. The
			// tutorial flag is then cleared and saved, so it does not run again.
			if (UserManager.GetEnergy() < 1.0f) {
				UserManager._tutorial = false;
				UserManager.Save();
				
				_mainUI.EnableTutorial(false);
				ObjectManager.ChangeAllUnitStatus(UNIT_STATUS.IDLE);
				SetMode(PLAY_MODE.PLAY);
			}else {
				ObjectManager.ChangeAllUnitStatus(UNIT_STATUS.READY);
			}
			break;
		case PLAY_MODE.PLAY:
			{
				UserManager.UpdateActiveSkillTime();
				
				if (ObjectManager.CheckFinish()) {
					int next = UserManager.GetRound() + 1;
					UserManager.SetRound(next);
					
					// The review prompt is asked once, when the round first passes 20, and the
					// flag is stored by the Save that follows.
					if (next > 20 && !UserManager._review) {
						UserManager._review = true;
						PopupManager.OKCancelPopup(1, "ask_review", ReviewCallback);
					}
					
					UserManager.Save();
					
					SetMode(PLAY_MODE.FADE_OUT);
				}else {
					if (!ObjectManager.GetPlayer().IsLive()) {
						UserManager.SetRound(UserManager.GetRound());
						UserManager.Save();
					
						SetMode(PLAY_MODE.DIE);
					}else {
						// Energy grows per second by the value of the V_ADD skill level, and the
						// ad gauge grows only while playing.
						float add =  _energySkill.GetValue(UserManager.GetSkillLevel(SKILL.V_ADD));
						
						UserManager.AddEnergy(Time.deltaTime * add);
						UserManager.AddAd(Time.deltaTime);
					}
				}
			}
			break;
		case PLAY_MODE.DIE:
			if (_dieUI.IsFinished())
				SetMode(PLAY_MODE.FADE_OUT);
			break;
		case PLAY_MODE.FADE_OUT:
			// FADE_OUT waits until the fade object has deactivated, then rebuilds the stage and
			// shows the next banner.
			if (!_fadeUI.gameObject.activeInHierarchy) {
				_dieUI.gameObject.SetActive(false);
				ObjectManager.InitStage();
				SetMode(PLAY_MODE.ROUND);
			}
			break;
		}
	}
	
	public void ReviewCallback(int id, string buttonName)
	{
		if (buttonName != "ok")
			return;
		
		Application.OpenURL("market://details?id=com.example.undeadrush");
	}
}
