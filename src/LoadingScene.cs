/*
 * Initializes the game's static managers, then waits for the logo animation to settle before
 * moving on. On a first run, a popup lets the player either pull save data from the cloud or save
 * locally. Every path ends by loading PlayScene asynchronously while a percentage is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Advertisements;

public class LoadingScene : MonoBehaviour {
    [SerializeField]
    private Text _process;
    [SerializeField]
    private Animator _ani;

    /// <summary>
    /// Managers are set up in Awake so they are ready before Start below uses SoundManager.
    /// </summary>
    private void Awake()
    {
        PlatformManager.Initialize();                
        SoundManager.Initialize();
        StringManager.Initialize();
        DataManager.Initialize();
        PopupManager.Initialize();
        UserManager.Initialize();
        AdManager.Initialize();
        PurchaseManager.Initialize();
    }

    private void Start()
    {
        SoundManager._listener = Camera.main.GetComponent<AudioListener>();
        StartCoroutine(LogoPlay());
    }

    IEnumerator LogoPlay()
    {
        _process.text = string.Empty;
            
        while (true)
        {
            AnimatorStateInfo info = _ani.GetCurrentAnimatorStateInfo(0);
            // Stops waiting once layer 0 is in the idle state or its current state has played
            // through once.
            if(info.IsName("idle") || info.normalizedTime >= 1.0f)
            {
                break;
            }
            yield return null;
        }

        if(UserManager._first)
        {            
            GameObject popupObject = ResourceManager.Load("UI/NewgameUI");
            popupObject.GetComponent<OkCancelUI>().Initialize(0, string.Empty, LoadPopupCallback);
            PopupManager.Popup(popupObject);
        }
        else
        {            
            StartCoroutine(LoadNewScene());            
        }
    }

    IEnumerator LoadNewScene()
    {        
        AsyncOperation async = SceneManager.LoadSceneAsync("PlayScene");
        
        while (!async.isDone)
        {
            // A progress of 0.45, for example, shows "45%".
            _process.text = ((int)(async.progress * 100)).ToString() + "%";
            yield return null;
        }
    }

    public void LoadPopupCallback(int id, string buttonName)
    {
        if(buttonName == "ok")
        {            
            // Subscribes before starting the cloud load so the result reaches LoadFinish, which
            // unsubscribes itself.
            UserManager.OnLoadFinish += LoadFinish;
            UserManager.LoadFromCloud();
        }
        else
        {      
            UserManager.Save();
            StartCoroutine(LoadNewScene());            
        }
    }

    public void LoadFinish(bool success)
    {
        // Detaching first keeps a later OnLoadFinish from running this handler again.
        UserManager.OnLoadFinish -= LoadFinish;
        if (success)
        {
            UserManager.Load();
            StartCoroutine(LoadNewScene());
        }
        else
        {
            // On a failed cloud load, local data is saved and PlayScene still loads.
            UserManager.Save();
            StartCoroutine(LoadNewScene());
        }
    }
}
