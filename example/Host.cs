/*
 * Runs the game from a console in place of Unity's player and renderer. Start registers BuildMenu
 * and BuildLevel as the builders of scenes 0 and 1, sets the store price and loads scene 0. Engine
 * then calls a builder whenever its scene loads, and the builder creates that scene's object tree
 * and fills the scripts' fields. Run turns a typed command into the call that the matching button,
 * toggle, dropdown or key would make, most of them allowed only in their own scene, then advances
 * time in frames of Step seconds and returns Screen's text. Screen walks the live menu or level
 * tree, then adds the card rows and a banner marker, reaching the level through the static canvas
 * field that BuildLevel sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the game's scripts: builds the menu (scene 0) and a level (scene 1) as the
/// scenes hold them, runs frames, takes typed commands and prints the screen as text.
/// </summary>
public static class Host
{
	/// <summary>
	/// Seconds in each frame; Frames rounds a wait divided by it, so 0.5 seconds runs 5 frames and
	/// 1.5 runs 15.
	/// </summary>
	public const float Step = 0.1f;
	public const string Price = "$0.99";
	/// <summary>
	/// Once the level's objects are destroyed, the Unity-style bool test on this gives false, which
	/// is how Run and Screen tell that the level is gone.
	/// </summary>
	public static GameCanvas canvas;
	static DeveloperTools developerTools;

	public static void Main()
	{
		Start();
		Console.WriteLine(Screen());
		// Stops at end of input, where ReadLine gives null, or at "quit" with any spaces around
		// it.
		for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
		{
			Console.WriteLine("> " + line);
			Console.WriteLine(Run(line));
		}
	}

	/// <summary>Starts the game as Unity does: the menu scene first.</summary>
	public static void Start()
	{
		Engine.AddScene(0, BuildMenu);
		Engine.AddScene(1, BuildLevel);
		// Set before scene 0 is built, since the purchasing stub reads a product's price from this
		// table when the product is added.
		Store.Prices["high_score"] = Price;
		Engine.Start(0);
		// The first screen thus shows the menu after its scripts' Awake, Start and five Updates.
		Frames(0.5f);
	}

	/// <summary>Does what the button, toggle, dropdown or key on the screen does, runs frames and returns the screen.</summary>
	public static string Run(string line)
	{
		// A trailing number becomes the argument: "click 3" is matched as "click" with n 3, while
		// a lone "5" is matched whole and rejected.
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		double number = 0;
		// Parsed in the invariant culture; n truncates, so "click 2.7" picks card 2, and with no
		// number n stays 0.
		bool numbered = words.Length > 1 && double.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		int n = (int)number;
		var menu = MainMenu.Instance;
		// The bool test is false for a null or destroyed menu, so inMenu holds only while the menu
		// scene is live.
		bool inMenu = menu;
		bool inLevel = canvas && !inMenu;
		float seconds = 0.5f;
		var key = KeyCode.None;
		// Guards are tried in order: a click on a card that is out of range or not active in the
		// hierarchy falls to the next click case, and an empty line reaches default.
		switch (string.Join(" ", numbered ? words[..^1] : words))
		{
			case "start easy" when inMenu:
				menu.StartGame((int)Difficulty.Easy);
				break;
			case "start normal" when inMenu:
				menu.StartGame((int)Difficulty.Normal);
				break;
			case "start hard" when inMenu:
				menu.StartGame((int)Difficulty.Hard);
				break;
			case "options open" when inMenu:
				menu.ToggleOptionsPanel(true);
				break;
			case "options close" when inMenu:
				menu.ToggleOptionsPanel(false);
				break;
			case "sounds on" when inMenu:
			case "sounds off" when inMenu:
				// The toggle's value is set first, as a click would set it, and the handler then
				// gets the new value.
				menu.soundsToggle.isOn = words[1] == "on";
				menu.SoundsToggleChanged(menu.soundsToggle.isOn);
				break;
			case "timer on" when inMenu:
			case "timer off" when inMenu:
				menu.timerToggle.isOn = words[1] == "on";
				menu.TimerToggleChanged(menu.timerToggle.isOn);
				break;
			// A bare "language" is tried with n 0, since number stays 0 when nothing parses.
			case "language" when inMenu && Enum.IsDefined(typeof(GameLanguage), n):
				menu.languageDropdown.value = n;
				menu.LanguageChanged(n);
				break;
			case "save" when inMenu:
				menu.SaveSettings();
				break;
			case "more games" when inMenu:
				menu.ToggleMoreGames();
				break;
			case "more game" when inMenu && numbered:
				menu.MoreGamesClick(n);
				break;
			case "rate us" when inMenu:
				menu.ToggleRateUsPanel(true);
				break;
			case "rate" when inMenu:
				menu.RateUsClick();
				break;
			case "later" when inMenu:
				menu.ToggleRateUsPanel(false);
				break;
			case "high score" when inMenu:
				menu.ToggleHighScoreOrRemoveAds();
				break;
			case "buy" when inMenu:
				menu.BuyHighScoreFeature();
				break;
			case "restore" when inMenu:
				menu.RestorePurchases();
				break;
			case "clear" when inMenu:
				developerTools.ClearPlayerPrefs();
				break;
			case "click" when inLevel && numbered && n >= 0 && n < canvas.cards.Count && canvas.cards[n].activeInHierarchy:
				canvas.cards[n].GetComponent<Card>().OnCardClicked();
				break;
			case "click" when inLevel:
				// Rejected commands return before Frames, so time does not move.
				return "card " + words[^1] + " is not on the board";
			case "next" when inLevel && canvas.wonPanel.activeSelf:
				canvas.NextLevel();
				seconds = 1.5f;
				break;
			case "menu" when inLevel:
				canvas.GoBackToMenu();
				break;
			// No scene guard; the key is held only in the first of the frames that follow.
			case "escape":
				key = KeyCode.Escape;
				break;
			case "wait" when numbered:
				seconds = (float)number;
				break;
			default:
				return "'" + line + "' is not on this screen";
		}
		Frames(seconds, key);
		return Screen();
	}

	static void Frames(float seconds, KeyCode key = KeyCode.None)
	{
		for (int i = 0; i < Math.Round(seconds / Step); i++)
		{
			// Only the first frame gets the key, so Input.GetKeyDown reports it once per command.
			Engine.Frame(Step, i == 0 ? key : KeyCode.None);
		}
	}

	/// <summary>The renderer's part: the texts shown, the toggles, the dropdown, the board and the banner.</summary>
	public static string Screen()
	{
		var lines = new List<string>();
		Print(MainMenu.Instance ? MainMenu.Instance.transform : canvas.transform, lines);
		if (canvas && canvas.cardsHolder.activeInHierarchy)
		{
			// Each distinct vertical position becomes a row, in the order its first card has in
			// canvas.cards; cards in a row keep list order, three spaces apart.
			foreach (var row in canvas.cards.GroupBy(c => c.GetComponent<RectTransform>().anchoredPosition3D.y))
			{
				lines.Add(string.Join("   ", row.Select(CardFace)));
			}
		}
		// The banner line shows while an AdsManager lives and its banner reports showing.
		if (AdsManager.Instance && AdsManager.Instance.bannerView != null && AdsManager.Instance.bannerView.showing)
		{
			lines.Add("[banner ad]");
		}
		return string.Join(Environment.NewLine, lines);
	}

	static string CardFace(GameObject card)
	{
		var face = card.GetComponent<Card>();
		// Gives e.g. "3:face down"; an inactive card is "gone", a face-up one shows its front
		// sprite's name, and any other side is "turning".
		return face.index + ":" + (!card.activeSelf ? "gone" : face.side == Side.Front ? face.frontSprite.name : face.side == Side.Back ? "face down" : "turning");
	}

	static void Print(Transform node, List<string> lines)
	{
		// An inactive node hides its whole subtree; parents were checked on the way down, so
		// activeSelf is enough here.
		if (!node.gameObject.activeSelf)
		{
			return;
		}
		if (node.GetComponent<Toggle>() is Toggle toggle)
		{
			// The label is the first Text on the toggle or below it; returning keeps the walk from
			// printing that label a second time.
			lines.Add((toggle.isOn ? "[x] " : "[ ] ") + toggle.GetComponentInChildren<Text>().text);
			return;
		}
		if (node.GetComponent<Text>() is Text text && text.text != "")
		{
			lines.Add(text.text);
		}
		if (node.GetComponent<Dropdown>() is Dropdown dropdown)
		{
			// An index that names no GameLanguage member prints as its number.
			lines.Add("< " + (GameLanguage)dropdown.value + " >");
		}
		// Children print in the order they were parented, so the builders' order of creation sets
		// the order of lines.
		foreach (Transform child in node)
		{
			Print(child, lines);
		}
	}

	static GameObject Make(string name, Transform parent, bool active = true)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// T goes on a new child object, not on parent, so one node can hold several Texts.
	/// </summary>
	static T Add<T>(string name, Transform parent) where T : Component, new()
	{
		return Make(name, parent).AddComponent<T>();
	}

	static Link Link(string page)
	{
		return new Link { Android = "https://play.example.com/" + page, Ios = "https://apps.example.com/" + page };
	}

	static void BuildMenu()
	{
		// Every panel but mainMenuPanel starts inactive, so Screen shows only the main panel until
		// one is opened.
		var menu = new GameObject("Canvas").AddComponent<MainMenu>();
		menu.mainMenuPanel = Make("mainMenuPanel", menu.transform);
		var buttons = Make("Panel", menu.mainMenuPanel.transform).transform;
		foreach (var button in new[] { "easyButton", "normalButton", "hardButton" })
		{
			Add<Text>("Text", Make(button, buttons).transform);
		}
		menu.removeAdsButton = Make("removeAdsButton", menu.mainMenuPanel.transform);
		Add<Text>("mainText", menu.removeAdsButton.transform);

		menu.moreGamesPanel = Make("moreGamesPanel", menu.transform, false);
		menu.moreGamesTitleText = Add<Text>("titleText", menu.moreGamesPanel.transform);
		menu.firstGameLink = Link("game1");
		menu.secondGameLink = Link("game2");
		menu.thirdGameLink = Link("game3");
		menu.fourthGameLink = Link("game4");
		menu.fifthGameLink = Link("game5");

		menu.rateUsPanel = Make("rateUsPanel", menu.transform, false);
		menu.rateUsLink = Link("memory");
		var rate = Make("Panel", menu.rateUsPanel.transform).transform;
		Add<Text>("titleText", rate);
		Add<Text>("rateText", rate);
		Add<Text>("Text", Make("rateButton", rate).transform);
		Add<Text>("Text", Make("laterButton", rate).transform);

		menu.removeAdsPanel = Make("removeAdsPanel", menu.transform, false);
		var removeAds = menu.removeAdsPanel.transform;
		menu.removeAdsTitleText = Add<Text>("titleText", removeAds);
		menu.removeAdsMainText = Add<Text>("mainText", removeAds);
		menu.removeAdsBuyButton = Make("buyButton", removeAds);
		Add<Text>("Text", menu.removeAdsBuyButton.transform);
		menu.removeAdsRestorePurchasesButton = Make("restorePurchasesButton", removeAds);
		Add<Text>("Text", menu.removeAdsRestorePurchasesButton.transform);

		menu.highScorePanel = Make("highScorePanel", menu.transform, false);
		var highScore = menu.highScorePanel.transform;
		menu.highScoreTitleText = Add<Text>("titleText", highScore);
		menu.highScoreEasyText = Add<Text>("easyText", highScore);
		menu.highScoreEasyScoreText = Add<Text>("easyScoreText", highScore);
		menu.highScoreNormalText = Add<Text>("normalText", highScore);
		menu.highScoreNormalScoreText = Add<Text>("normalScoreText", highScore);
		menu.highScoreHardText = Add<Text>("hardText", highScore);
		menu.highScoreHardScoreText = Add<Text>("hardScoreText", highScore);

		menu.optionsPanel = Make("optionsPanel", menu.transform, false);
		var options = Make("Panel", menu.optionsPanel.transform).transform;
		Add<Text>("titleText", options);
		menu.soundsToggle = Add<Toggle>("soundsToggle", options);
		Add<Text>("Label", menu.soundsToggle.transform);
		menu.timerToggle = Add<Toggle>("timerToggle", options);
		Add<Text>("Label", menu.timerToggle.transform);
		menu.languageDropdown = Add<Dropdown>("languageDropdown", options);
		Add<Text>("Text", Make("saveButton", options).transform);

		// AdsManager's Awake keeps its object through scene loads, so its banner can still show in
		// the level.
		var shop = new GameObject("ShopManager").AddComponent<ShopManager>();
		shop.NonConsumableProducts.Add(new MyProduct { name = "high_score", androidName = "high_score", iosName = "high_score" });
		new GameObject("AdsManager").AddComponent<AdsManager>().bannerAdUnitId = "example-banner";
		developerTools = new GameObject("DeveloperTools").AddComponent<DeveloperTools>();
	}

	static void BuildLevel()
	{
		canvas = new GameObject("Canvas").AddComponent<GameCanvas>();
		canvas.playingPanel = Make("playingPanel", canvas.transform);
		canvas.scoreWithTimerPanel = Make("scoreWithTimerPanel", canvas.playingPanel.transform);
		var timer = canvas.scoreWithTimerPanel.transform;
		canvas.scoreWithTimerLevelText = Add<Text>("levelText", timer);
		canvas.scoreWithTimerScoreText = Add<Text>("scoreText", timer);
		canvas.scoreWithTimerText = Add<Text>("timeText", timer);
		canvas.scoreWithTimerSlider = Add<Slider>("slider", timer);
		// Adding a RectTransform replaces the Fill object's Transform; the Image goes on that same
		// object.
		canvas.scoreWithTimerSlider.fillRect = Make("Fill", canvas.scoreWithTimerSlider.transform).AddComponent<RectTransform>();
		canvas.scoreWithTimerSlider.fillRect.gameObject.AddComponent<Image>();
		canvas.scoreWithoutTimerPanel = Make("scoreWithoutTimerPanel", canvas.playingPanel.transform);
		canvas.scoreWithoutTimerLevelText = Add<Text>("levelText", canvas.scoreWithoutTimerPanel.transform);
		canvas.scoreWithoutTimerScoreText = Add<Text>("scoreText", canvas.scoreWithoutTimerPanel.transform);
		canvas.cardsHolder = Make("cardsHolder", canvas.playingPanel.transform);

		canvas.wonPanel = Make("wonPanel", canvas.transform, false);
		var won = canvas.wonPanel.transform;
		canvas.wonRoundImage = Add<Image>("roundImage", won);
		canvas.wonLevelText = Add<Text>("levelText", won);
		canvas.wonCompleteText = Add<Text>("completeText", won);
		canvas.wonScoreText = Add<Text>("scoreText", won);
		canvas.wonScorePointsText = Add<Text>("scorePointsText", won);

		canvas.lostPanel = Make("lostPanel", canvas.transform, false);
		var lost = canvas.lostPanel.transform;
		canvas.lostRoundImage = Add<Image>("roundImage", lost);
		canvas.lostTimeIsUpText = Add<Text>("timeIsUpText", lost);
		canvas.lostGameOverText = Add<Text>("gameOverText", lost);
		canvas.lostScoreText = Add<Text>("scoreText", lost);
		canvas.lostScorePointsText = Add<Text>("scorePointsText", lost);

		canvas.gameCompletedPanel = Make("gameCompletedPanel", canvas.transform, false);
		var completed = canvas.gameCompletedPanel.transform;
		canvas.gameCompletedRoundImage = Add<Image>("roundImage", completed);
		canvas.gameCompletedGameText = Add<Text>("gameText", completed);
		canvas.gameCompletedCompletedText = Add<Text>("completedText", completed);
		canvas.gameCompletedScoreText = Add<Text>("scoreText", completed);
		canvas.gameCompletedScorePointsText = Add<Text>("scorePointsText", completed);

		canvas.colorsList.AddRange(new[] { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.6f, 0.9f), new Color(0.4f, 0.8f, 0.4f) });

		// The prefab is a live root object of the scene, not under the canvas; the Image and its
		// sprite come before the Card, since Card.Awake keeps that sprite as the back face.
		canvas.cardPrefab = new GameObject("Card");
		canvas.cardPrefab.AddComponent<RectTransform>();
		canvas.cardPrefab.AddComponent<Image>().sprite = new Sprite { name = "back" };
		canvas.cardPrefab.AddComponent<Card>();

		// The sound stub prints a clip's name, so these names are what a played sound shows.
		canvas.scoreCountingAudioClip = new AudioClip { name = "scoreCounting" };
		canvas.pairFoundAudioClip = new AudioClip { name = "pairFound" };
		canvas.pairNotFoundAudioClip = new AudioClip { name = "pairNotFound" };
		canvas.levelWonAudioClip = new AudioClip { name = "levelWon" };
		canvas.gameWonAudioClip = new AudioClip { name = "gameWon" };
		canvas.gameLostAudioClip = new AudioClip { name = "gameLost" };
	}
}
