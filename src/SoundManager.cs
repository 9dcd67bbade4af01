using UnityEngine;

/// <summary>
/// Plays the music and the sound effects through two AudioSources on its own object, which
/// survives scene loads. The on/off flags are kept in their own file.
/// </summary>
public class SoundManager : MonoBehaviour {
	static SoundManager _instance = null;

	public static AudioListener _listener = null;

	public static bool _enableBGM = true;
	public static bool _enableEffect = true;

	static string SAVE_FILE = "sound.dat";

	AudioSource _bgmSource = null;
	AudioSource _effectSource = null;

	public void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public static void Initialize() {
		if (_instance == null) {
			_instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;

			if (_instance == null) {
				_instance = new GameObject("SoundManager", typeof(SoundManager)).GetComponent<SoundManager>();
			}

			_instance._bgmSource = _instance.gameObject.AddComponent<AudioSource>();
			_instance._effectSource = _instance.gameObject.AddComponent<AudioSource>();

			// With no file yet both stay on. The file holds one character per flag.
			string str = Util.ReadStringFromFile(SAVE_FILE);
			if (str != null && str.Length >= 2) {
				_enableBGM = str[0] == '1';
				_enableEffect = str[1] == '1';
			}
		}
	}

	public static void Save() {
		Util.WriteStringToFile((_enableBGM ? "1" : "0") + (_enableEffect ? "1" : "0"), SAVE_FILE);
	}

	/// <summary>
	/// Sets the music; it starts only while music is enabled, else EnableBGM(true) starts it.
	/// </summary>
	public static void PlayBGM(string path, bool loop) {
		_instance._bgmSource.clip = Resources.Load<AudioClip>(path);
		_instance._bgmSource.loop = loop;

		if (_enableBGM) {
			_instance._bgmSource.Play();
		}
	}

	public static void EnableBGM(bool enable) {
		_enableBGM = enable;

		if (enable) {
			if (_instance._bgmSource.clip != null && !_instance._bgmSource.isPlaying) {
				_instance._bgmSource.Play();
			}
		} else {
			_instance._bgmSource.Stop();
		}
	}

	public static void EnableEffect(bool enable) {
		_enableEffect = enable;
	}

	public static void PlayEffect(string path) {
		if (!_enableEffect) {
			return;
		}

		PlayEffect(Resources.Load<AudioClip>(path));
	}

	public static void PlayEffect(AudioClip clip) {
		if (!_enableEffect) {
			return;
		}

		_instance._effectSource.PlayOneShot(clip);
	}
}
