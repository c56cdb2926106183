/*
 * Keeps the game's shared settings, scores and round state in one lazily created ScriptableObject
 * reached through Instance(), and copies the settings and three high scores to and from
 * PlayerPrefs. Init calls loadPlayerSettings, which overwrites a field only when its key exists,
 * so the field defaults stand on first run. savePlayerSettings writes every persisted key back.
 * Booleans are stored as ints 0 or 1 and high scores as decimal strings, because PlayerPrefs has
 * no long type.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : ScriptableObject {
	public bool soundsEnabled = true;
	public bool timerEnabled = true;
	public int currentLevel = 1;
	public bool canCardBeFlipped = true;
	public GameLanguage language;
	public Difficulty difficulty;
	public GameState _gameState;
	public float remainingTime;
	public float timeForLevel;
	public long highScoreEasy;
	public long highScoreNormal;
	public long highScoreHard;
	public long currentScore;
	public int cardsFlipped;
	public int pairsFound;

	public bool highScoreEnabled;
	public string localizedPriceString;

	GameManager() {}

	static class Nested {
		static Nested() {}
		/// <summary>
		/// The explicit static constructor on Nested makes this field initialize on the first
		/// access to Nested, which is the first Instance() call, so every caller after that gets
		/// the same object.
		/// </summary>
		internal static readonly GameManager instance = (GameManager) ScriptableObject.CreateInstance ("GameManager");
	}

	public static GameManager Instance() {
		return Nested.instance;
	}

	void Awake() {
		Object.DontDestroyOnLoad(this);
	}

	public void Init() {
		Debug.Log("GameManager Init Called!!");
		loadPlayerSettings();
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void loadPlayerSettings() {
		Debug.Log("GameManager: loadPlayerSettings() Called !!");
		if(PlayerPrefs.HasKey("soundsEnabled")) {
			soundsEnabled = System.Convert.ToBoolean(PlayerPrefs.GetInt("soundsEnabled"));
		}
		if(PlayerPrefs.HasKey("timerEnabled")) {
			timerEnabled = System.Convert.ToBoolean(PlayerPrefs.GetInt("timerEnabled"));
		}
		if(PlayerPrefs.HasKey("language")) {
			// The stored int is the enum ordinal, so a saved 2 becomes French; a number outside
			// the enum still casts without error.
			language = (GameLanguage) PlayerPrefs.GetInt("language");
		}
		if(PlayerPrefs.HasKey("highScoreEnabled")) {
			highScoreEnabled = System.Convert.ToBoolean(PlayerPrefs.GetInt("highScoreEnabled"));
		}
		if(PlayerPrefs.HasKey("highScoreEasy")) {
			// Parses the saved decimal string; a stored value that is not a valid Int64 makes
			// ToInt64 throw and stops loading the remaining keys.
			highScoreEasy = System.Convert.ToInt64(PlayerPrefs.GetString("highScoreEasy"));
		}
		if(PlayerPrefs.HasKey("highScoreNormal")) {
			highScoreNormal = System.Convert.ToInt64(PlayerPrefs.GetString("highScoreNormal"));
		}
		if(PlayerPrefs.HasKey("highScoreHard")) {
			highScoreHard = System.Convert.ToInt64(PlayerPrefs.GetString("highScoreHard"));
		}
	}

	public void savePlayerSettings() {
		Debug.Log("Called Save Player Settings()");
		PlayerPrefs.SetInt("soundsEnabled", System.Convert.ToInt32(soundsEnabled));
		PlayerPrefs.SetInt("timerEnabled", System.Convert.ToInt32(timerEnabled));
		// Saves the enum ordinal, for example German as 3, which the cast in loadPlayerSettings
		// and the dropdown index in MainMenu both rely on.
		PlayerPrefs.SetInt("language", System.Convert.ToInt32(language));
		PlayerPrefs.SetInt("highScoreEnabled", System.Convert.ToInt32(highScoreEnabled));
		PlayerPrefs.SetString("highScoreEasy", System.Convert.ToString(highScoreEasy));
		PlayerPrefs.SetString("highScoreNormal", System.Convert.ToString(highScoreNormal));
		PlayerPrefs.SetString("highScoreHard", System.Convert.ToString(highScoreHard));
	}

	public void GameOver () {
		_gameState = GameState.GameOver;
	}
}

public enum GameState {
	MainMenu,
	Playing,
	Paused, 
	GameOver, 
	Ended,
	LoadingNextLevel
}

public enum Side {
	Back, 
	Front,
	Middle
}

public enum Difficulty {
	Easy, 
	Normal, 
	Hard
}

public enum GameLanguage {
	Auto,
	English, 
	French, 
	German,
	Greek, 
	Russian,
	Spanish
}
