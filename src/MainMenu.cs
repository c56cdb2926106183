/*
 * Drives the main menu scene: it loads saved settings and translations in Awake, then labels the
 * UI and syncs the option controls in Start. Button handlers open and close panels, write option
 * changes into the GameManager singleton, open store links and start a game by loading scene 1.
 * The highScoreEnabled flag doubles as the purchase state: when set, ads are not initialized, the
 * remove-ads button is hidden and the scores button shows high scores. ShopManager calls
 * HighScoreFeatureBought through the static Instance when that purchase completes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class Link
{
	public string Android;
	public string Ios;

	/// <summary>
	/// Returns the Ios link only on an iPhone player; every other platform, the editor included,
	/// gets the Android link.
	/// </summary>
	public string ForPlatform()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? Ios : Android;
	}
}

public class MainMenu : MonoBehaviour {
	public static MainMenu Instance;
	public GameObject mainMenuPanel;
	public GameObject moreGamesPanel;
	public Text moreGamesTitleText;
	public Link firstGameLink;
	public Link secondGameLink;
	public Link thirdGameLink;
	public Link fourthGameLink;
	public Link fifthGameLink;
	public GameObject rateUsPanel;
	public Link rateUsLink;
	public GameObject removeAdsButton;
	public GameObject removeAdsPanel;
	public Text removeAdsTitleText;
	public Text removeAdsMainText;
	public GameObject removeAdsBuyButton;
	public GameObject removeAdsRestorePurchasesButton;
	public GameObject highScorePanel;
	public Text highScoreTitleText;
	public Text highScoreEasyText;
	public Text highScoreEasyScoreText;
	public Text highScoreNormalText;
	public Text highScoreNormalScoreText;
	public Text highScoreHardText;
	public Text highScoreHardScoreText;
	public GameObject optionsPanel;
	public Toggle soundsToggle;
	public Toggle timerToggle;
	public Dropdown languageDropdown;

	string buyPrice;

	// Use this for initialization
	void Awake () {
		if(Instance == null) {
			Instance = this;
		}
		// Done in Awake so settings and translations are loaded before Start reads them in
		// TranslateTexts and UpdateSettings.
		Database.Instance().Init();
		GameManager.Instance().Init();
	}

	void Start() {
		buyPrice = "$1.72";
		CheckForPurchase();
		TranslateTexts();
		UpdateSettings();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// When the feature is already bought the ad system is never initialized here; otherwise
	/// AdsManager starts and the remove-ads button stays visible.
	/// </summary>
	void CheckForPurchase() {
		if(GameManager.Instance().highScoreEnabled == true) {
			removeAdsButton.SetActive(false);
		}else {
			AdsManager.Instance.Init();
		}
	}

	/// <summary>
	/// Each label is found by fixed child names; if a child is renamed, Find returns null and the
	/// chained call throws. Call again after any language change.
	/// </summary>
	void TranslateTexts() {
		mainMenuPanel.transform.Find("Panel").Find("easyButton").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Easy");
		mainMenuPanel.transform.Find("Panel").Find("normalButton").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Normal");
		mainMenuPanel.transform.Find("Panel").Find("hardButton").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Hard");
		mainMenuPanel.transform.Find("removeAdsButton").Find("mainText").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("RemoveAds");

		moreGamesTitleText.text = Database.Instance().GetTranslatedOrDefaultText("MoreGames");

		optionsPanel.transform.Find("Panel").Find("titleText").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Options");
		optionsPanel.transform.Find("Panel").Find("saveButton").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Save");
		soundsToggle.transform.Find("Label").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Sounds");
		timerToggle.transform.Find("Label").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Timer");

		rateUsPanel.transform.Find("Panel").Find("titleText").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("RateUs");
		rateUsPanel.transform.Find("Panel").Find("rateText").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("RateText");
		rateUsPanel.transform.Find("Panel").Find("rateButton").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Rate");
		rateUsPanel.transform.Find("Panel").Find("laterButton").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Later");

		removeAdsTitleText.text = Database.Instance().GetTranslatedOrDefaultText("HighScore");
		removeAdsMainText.text = Database.Instance().GetTranslatedOrDefaultText("RemoveAdsFullText");
		// localizedPriceString is set only once ShopManager finishes initializing; before that it
		// is null and the label reads like "Buy ()".
		removeAdsBuyButton.transform.Find("Text").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Buy") + " (" + GameManager.Instance().localizedPriceString + ")";
		removeAdsRestorePurchasesButton.transform.Find("Text").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("RestorePurchases");

		highScoreTitleText.text = Database.Instance().GetTranslatedOrDefaultText("HighScore");
		highScoreEasyText.text = Database.Instance().GetTranslatedOrDefaultText("Easy");
		highScoreNormalText.text = Database.Instance().GetTranslatedOrDefaultText("Normal");
		highScoreHardText.text = Database.Instance().GetTranslatedOrDefaultText("Hard");
	}

	/// <summary>
	/// Assigning isOn and value through these setters fires the controls' change events when the
	/// value differs, so any handlers wired to them run here too.
	/// </summary>
	void UpdateSettings() {
		soundsToggle.isOn = GameManager.Instance().soundsEnabled;
		timerToggle.isOn = GameManager.Instance().timerEnabled;
		// The dropdown index equals the GameLanguage ordinal, so options must be listed in enum
		// order: 0 Auto, 1 English, 2 French and so on.
		languageDropdown.value = System.Convert.ToInt32(GameManager.Instance().language);
	}

	public void DebugClick(string message) {
		Debug.Log(message);
	}

	public void ToggleRateUsPanel(bool show) {
		rateUsPanel.SetActive(show);
	}

	public void RateUsClick() {
		ToggleRateUsPanel(false);
		Application.OpenURL(rateUsLink.ForPlatform());
	}

	public void ToggleOptionsPanel(bool show) {
		optionsPanel.SetActive(show);
	}

	/// <summary>
	/// Toggle changes only update GameManager in memory; they reach PlayerPrefs only when this
	/// runs.
	/// </summary>
	public void SaveSettings() {
		ToggleOptionsPanel(false);
		GameManager.Instance().savePlayerSettings();
	}

	public void SoundsToggleChanged(bool enabled) {
		Debug.Log("SoundsToggleChanged called with enabled = " + enabled);
		GameManager.Instance().soundsEnabled = enabled;
	}

	public void TimerToggleChanged(bool enabled) {
		Debug.Log("TimerToggleChanged called with enabled = " + enabled);
		GameManager.Instance().timerEnabled = enabled;
	}

	/// <summary>
	/// Unlike the toggles, a language change is saved at once, and the language is set before
	/// Database rechecks it and every label is translated again.
	/// </summary>
	public void LanguageChanged(int value) {
		GameManager.Instance().language = (GameLanguage)value;
		GameManager.Instance().savePlayerSettings();
		Database.Instance().CheckLanguage();
		TranslateTexts();
	}

	/// <summary>
	/// The int maps to Difficulty by ordinal (0 Easy, 1 Normal, 2 Hard); state and level are set
	/// before build index 1 loads so the next scene reads them.
	/// </summary>
	public void StartGame(int difficulty) {
		GameManager.Instance().difficulty = (Difficulty)difficulty;
		GameManager.Instance()._gameState = GameState.Playing;
		GameManager.Instance().currentLevel = 1;
		SceneManager.LoadScene(1);
	}

	public void ToggleMoreGames() {
		moreGamesPanel.SetActive(!moreGamesPanel.activeSelf);
	}

	/// <summary>
	/// IDs 0 to 4 choose one of the five links; any other ID does nothing.
	/// </summary>
	public void MoreGamesClick(int buttonID) {
		switch (buttonID) {
		case 0:
			Application.OpenURL(firstGameLink.ForPlatform());
			break;
		case 1:
			Application.OpenURL(secondGameLink.ForPlatform());
			break;
		case 2:
			Application.OpenURL(thirdGameLink.ForPlatform());
			break;
		case 3:
			Application.OpenURL(fourthGameLink.ForPlatform());
			break;
		case 4:
			Application.OpenURL(fifthGameLink.ForPlatform());
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// The price label is refreshed on every toggle because the store price can arrive after Start
	/// has already labelled the button.
	/// </summary>
	public void ToggleRemoveAds() {
		removeAdsBuyButton.transform.Find("Text").GetComponentInChildren<Text>().text = Database.Instance().GetTranslatedOrDefaultText("Buy") + " (" + GameManager.Instance().localizedPriceString + ")";
		removeAdsPanel.SetActive(!removeAdsPanel.activeSelf);
	}

	public void BuyHighScoreFeature() {
		ShopManager.Instance.Buy("high_score");
	}

	public void RestorePurchases() {
		ShopManager.Instance.RestorePurchases();
	}

	/// <summary>
	/// Called by ShopManager after the flag is saved; hides and destroys the banner, then removes
	/// the AdsManager object. If the purchase panel is open, it is closed and the high-score panel
	/// is flipped open.
	/// </summary>
	public void HighScoreFeatureBought() {
		removeAdsButton.SetActive(false);
		if(AdsManager.Instance != null) {
			if(AdsManager.Instance.bannerView != null) {
				AdsManager.Instance.bannerView.Hide();
				AdsManager.Instance.bannerView.Destroy();
			}
			GameObject.Destroy(AdsManager.Instance.gameObject);
		}
		if(removeAdsPanel.activeSelf == true) {
			ToggleRemoveAds();
			ToggleHighScore();
		}
	}

	/// <summary>
	/// One menu button serves both cases: high scores once the feature is bought, the purchase
	/// panel otherwise.
	/// </summary>
	public void ToggleHighScoreOrRemoveAds() {
		if(GameManager.Instance().highScoreEnabled == true) {
			ToggleHighScore();
		}else {
			ToggleRemoveAds();
		}
	}

	/// <summary>
	/// Scores are written before the panel flips, so opening it always shows the current values.
	/// </summary>
	public void ToggleHighScore() {
		highScoreEasyScoreText.text = GameManager.Instance().highScoreEasy.ToString();
		highScoreNormalScoreText.text = GameManager.Instance().highScoreNormal.ToString();
		highScoreHardScoreText.text = GameManager.Instance().highScoreHard.ToString();
		highScorePanel.SetActive(!highScorePanel.activeSelf);
	}
}
