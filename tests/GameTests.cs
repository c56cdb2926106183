/*
 * Plays the card-matching game end to end by sending text commands to Host.Run and checking the
 * returned screen text, the captured console output, and the state of GameManager and the canvas.
 * The constructor gives each test its own prefs file and default settings, then starts the game.
 * Small helpers find cards on the board by their face numbers, so a test can play a matching pair
 * or a mismatch. Turn, ClearBoard and PlayToLevel build whole levels out of those turns. Tests
 * that change shared statics, such as Database.Texts, Application.platform or the translations
 * file, restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the game through the start's scenes and commands, on its own saved data. The
/// engine and the game's singletons outlive a test, so each starts from saved default settings.
/// </summary>
public class GameTests : IDisposable
{
	/// <summary>
	/// Expected multi-line screen texts are joined with this separator before they are compared
	/// with the game's output.
	/// </summary>
	static readonly string NL = Environment.NewLine;
	/// <summary>
	/// These are the keys the constructor writes as defaults, and they are the same keys the clear
	/// test expects to be deleted.
	/// </summary>
	static readonly string[] SavedKeys = { "soundsEnabled", "timerEnabled", "language", "highScoreEnabled", "highScoreEasy", "highScoreNormal", "highScoreHard" };
	/// <summary>
	/// Each test instance gets its own temp file, which is handed to the game through
	/// PLAYERPREFS_FILE and deleted in Dispose.
	/// </summary>
	readonly string prefsFile = Path.GetTempFileName();
	/// <summary>
	/// Holds everything the game prints to the console, so tests can search it for sound cues,
	/// store callbacks, log lines and opened links.
	/// </summary>
	readonly StringWriter output = new StringWriter();

	public GameTests()
	{
		// If an earlier test left a game running or over, it goes back to the menu first; the
		// timeout test shows that this returns Time.timeScale from 0 to 1.
		if (Host.canvas)
		{
			Host.Run("menu");
		}
		// Console output is redirected before Start, so anything printed at startup is captured as
		// well.
		Console.SetOut(output);
		// Fixes the system language to English, so the Auto language setting resolves to English
		// unless a test changes LANG.
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		// The prefs file is chosen before the defaults below are written.
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
		foreach (var key in SavedKeys)
		{
			// Sounds and timer are stored as "1" and every other key as "0", including all three
			// high scores.
			PlayerPrefs.SetString(key, key == "soundsEnabled" || key == "timerEnabled" ? "1" : "0");
		}
		// Starts the game against the defaults that were just written.
		Host.Start();
	}

	public void Dispose()
	{
		File.Delete(prefsFile);
	}

	/// <summary>
	/// Holds every dealt card, including cards already removed; a removed card has activeSelf
	/// false.
	/// </summary>
	static List<GameObject> Cards => Host.canvas.cards;

	/// <summary>
	/// deckNumbers runs parallel to Cards, so the same index gives a card's face number.
	/// </summary>
	static int Face(int card) => Host.canvas.deckNumbers[card];

	/// <summary>
	/// Returns the lowest index of an active card that passes the test, or -1 if there is none;
	/// with cards 0 and 1 gone and card 2 active, OnBoard(i =&gt; true) returns 2.
	/// </summary>
	static int OnBoard(Func<int, bool> fits) => Enumerable.Range(0, Cards.Count).FirstOrDefault(i => Cards[i].activeSelf && fits(i), -1);

	static int FirstOnBoard() => OnBoard(i => true);

	/// <summary>
	/// Every face is dealt exactly twice, so this finds the partner while the card is still on the
	/// board.
	/// </summary>
	static int MatchOf(int card) => OnBoard(i => i != card && Face(i) == Face(card));

	/// <summary>
	/// Returns -1 once only one pair is left on the board.
	/// </summary>
	static int OtherThan(int card) => OnBoard(i => Face(i) != Face(card));

	/// <summary>
	/// The one-second wait lets the game resolve the two face-up cards, turning them back or
	/// removing them, before the screen is returned.
	/// </summary>
	static string Turn(int first, int second)
	{
		Host.Run("click " + first);
		Host.Run("click " + second);
		return Host.Run("wait 1");
	}

	static void ClearBoard()
	{
		// Each turn removes one pair, so an easy board of 6 cards takes 3 turns. FirstOnBoard
		// gives the same card both times it is called because nothing changes between the calls.
		for (int pairs = Cards.Count / 2; pairs > 0; pairs--)
		{
			Turn(FirstOnBoard(), MatchOf(FirstOnBoard()));
		}
	}

	/// <summary>
	/// Saving is what makes the setting survive a later Host.Start.
	/// </summary>
	static void SetTimer(string onOrOff)
	{
		Host.Run("options open");
		Host.Run("timer " + onOrOff);
		Host.Run("save");
	}

	/// <summary>
	/// Clears and advances through levels 1 to level-1, then clears the last board without "next",
	/// leaving that level's end screen; for level 10 that is nine clear-and-next rounds and one
	/// final clear.
	/// </summary>
	static void PlayToLevel(string difficulty, int level)
	{
		Host.Run("start " + difficulty);
		for (int played = 1; played < level; played++)
		{
			ClearBoard();
			Host.Run("next");
		}
		ClearBoard();
	}

	[Fact]
	public void MenuComesUpInTheSavedLanguageWithTheSavedSettingsTheBannerAndThePrice()
	{
		// Writes the prefs directly before Start, so these values stand in for settings saved in
		// an earlier session.
		PlayerPrefs.SetInt("language", (int)GameLanguage.French);
		PlayerPrefs.SetInt("soundsEnabled", 0);
		Host.Start();
		Assert.StartsWith("Facile" + NL + "Normal" + NL + "Difficile", Host.Screen());
		Assert.EndsWith("[banner ad]", Host.Screen());
		var options = Host.Run("options open");
		Assert.Contains("[ ] Sons" + NL + "[x] Chrono" + NL + "< French >", options);
		Assert.Contains("Acheter (" + Host.Price + ")", Host.Run("high score"));
	}

	[Fact]
	public void OptionsAreSavedAndReadBackOnTheNextStart()
	{
		Host.Run("options open");
		Host.Run("sounds off");
		SetTimer("off");
		Host.Start();
		Assert.Contains("[ ] Sounds" + NL + "[ ] Timer", Host.Run("options open"));
		Host.Run("start easy");
		Assert.False(Host.canvas.scoreWithTimerPanel.activeSelf);
		Assert.True(Host.canvas.scoreWithoutTimerPanel.activeSelf);
		// A mismatched turn is played so that any sound would be printed; with sounds off, none
		// may appear.
		Turn(FirstOnBoard(), OtherThan(FirstOnBoard()));
		Assert.DoesNotContain("[sound]", output.ToString());
	}

	[Fact]
	public void LanguageRetranslatesTheMenuAtOnceIsKeptAndAutoFollowsTheSystem()
	{
		Assert.StartsWith("Leicht", Host.Run("language " + (int)GameLanguage.German));
		Host.Start();
		Assert.StartsWith("Leicht", Host.Screen());
		// Auto reads LANG at the moment the language is chosen, so switching to es_ES gives the
		// Spanish menu.
		Environment.SetEnvironmentVariable("LANG", "es_ES.UTF-8");
		Assert.StartsWith("Fácil", Host.Run("language " + (int)GameLanguage.Auto));
	}

	[Fact]
	public void AMissingTextOrLanguageFallsBackToEnglish()
	{
		// Database.Texts is shared by all tests, so the removed German entry is put back in
		// finally.
		var german = Database.Texts["German"];
		var easy = german["Easy"];
		german.Remove("Easy");
		try
		{
			Assert.StartsWith("Easy" + NL + "Normal" + NL + "Schwer", Host.Run("language " + (int)GameLanguage.German));
		}
		finally
		{
			german["Easy"] = easy;
		}
		// With Italian as the system language, Auto shows the English texts.
		Environment.SetEnvironmentVariable("LANG", "it_IT.UTF-8");
		Assert.StartsWith("Easy" + NL + "Normal" + NL + "Hard", Host.Run("language " + (int)GameLanguage.Auto));
		var file = Path.Combine(AppContext.BaseDirectory, "Resources", "translations.csv");
		var csv = File.ReadAllText(file);
		var texts = Database.Texts;
		try
		{
			// The file is rewritten with CRLF line ends and a trailing blank line, then loaded
			// into an empty table. It must produce the same table, so neither the line endings nor
			// the trailing newline may change the result.
			File.WriteAllText(file, csv.Replace("\n", "\r\n") + "\r\n");
			Database.Texts = new Dictionary<string, Dictionary<string, string>>();
			Database.Instance().AddTranslationsFromCSV();
			Assert.Equal(texts, Database.Texts);
		}
		finally
		{
			File.WriteAllText(file, csv);
			Database.Texts = texts;
		}
	}

	[Fact]
	public void EachDifficultyDealsItsCardsInColumnsEachFaceTwiceWithItsTime()
	{
		// Each tuple holds a difficulty, its card count, its column count and its level time in
		// seconds.
		var deals = new[] { ("easy", 6, 2, 120f), ("normal", 12, 3, 195f), ("hard", 20, 4, 270f) };
		foreach (var (difficulty, cards, columns, seconds) in deals)
		{
			var screen = Host.Run("start " + difficulty);
			Assert.Contains("Level: 1" + NL + "Score: 0", screen);
			Assert.Equal(cards, Cards.Count);
			// The number of columns is counted as the number of distinct x positions among the
			// cards.
			Assert.Equal(columns, Cards.Select(c => c.GetComponent<RectTransform>().anchoredPosition3D.x).Distinct().Count());
			Assert.All(Host.canvas.deckNumbers.GroupBy(face => face), face => Assert.Equal(2, face.Count()));
			Assert.Equal(seconds, GameManager.Instance().timeForLevel);
			Host.Run("menu");
		}
	}

	[Fact]
	public void APairScoresTenAndGoesWhileTwoDifferentCardsTurnBack()
	{
		Host.Run("start easy");
		int first = FirstOnBoard();
		int other = OtherThan(first);
		var screen = Turn(first, other);
		Assert.Contains(first + ":face down", screen);
		Assert.Contains(other + ":face down", screen);
		int match = MatchOf(first);
		screen = Turn(first, match);
		Assert.Contains(first + ":gone", screen);
		Assert.Contains(match + ":gone", screen);
		Assert.Contains("Score: 10", screen);
		Assert.Contains("[sound] pairFound", output.ToString());
	}

	[Fact]
	public void AFaceUpOrGoneCardOrAThirdCardWhileTwoAreTurnedIsNotCounted()
	{
		Host.Run("start hard");
		int first = FirstOnBoard();
		int match = MatchOf(first);
		// Clicking the same card twice counts as one card. Once a non-matching second card is up,
		// the match is a third click, so it stays face down and no score is given.
		Host.Run("click " + first);
		Host.Run("click " + first);
		Host.Run("click " + OtherThan(first));
		var screen = Host.Run("click " + match);
		Assert.Contains(match + ":face down", screen);
		Host.Run("wait 1");
		Assert.Equal(0, GameManager.Instance().currentScore);
		Turn(first, match);
		// A card that is already gone is rejected with a message, and the score stays at 10.
		Assert.Equal("card " + first + " is not on the board", Host.Run("click " + first));
		Assert.Equal(10, GameManager.Instance().currentScore);
	}

	[Fact]
	public void WhenTimeRunsOutTheGameIsLostAndTimeStandsUntilBackToTheMenu()
	{
		Host.Run("start easy");
		Turn(FirstOnBoard(), MatchOf(FirstOnBoard()));
		// After one pair, waiting out the whole level time ends the game, with the 10 points kept.
		var screen = Host.Run("wait " + GameManager.Instance().timeForLevel);
		Assert.StartsWith("Time is up" + NL + "Game Over" + NL + "Score" + NL + "10", screen);
		Assert.Equal(GameState.GameOver, GameManager.Instance()._gameState);
		Assert.Equal(0, Time.timeScale);
		Host.Run("menu");
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void ClearingTheBoardCountsTheTimeLeftThenNextLevelSavesTheHighScoreAndHasLessTime()
	{
		Host.Run("start easy");
		float time = GameManager.Instance().timeForLevel;
		ClearBoard();
		Assert.False(Host.canvas.wonPanel.activeSelf);
		// With the timer on, the won panel waits. After a tenth of the level time the time left
		// has been added, so the score passes the 30 earned by three pairs.
		var screen = Host.Run("wait " + time / 10);
		long score = GameManager.Instance().currentScore;
		Assert.True(score > 30);
		Assert.Contains("Level 1" + NL + "Completed" + NL + "Score" + NL + score, screen);
		Assert.Contains("Level: 2", Host.Run("next"));
		Assert.Equal(score.ToString(), PlayerPrefs.GetString("highScoreEasy"));
		Assert.True(GameManager.Instance().timeForLevel < time);
	}

	[Fact]
	public void WithoutTheTimerTheWonPanelComesAtOnce()
	{
		SetTimer("off");
		Host.Run("start easy");
		ClearBoard();
		Assert.True(Host.canvas.wonPanel.activeSelf);
		// Without the timer, three pairs give 3 × 10 = 30 with no time bonus.
		Assert.Equal(30, GameManager.Instance().currentScore);
	}

	[Fact]
	public void TheHighScoreRisesOnlyWhenTheRunBeatsIt()
	{
		Host.Run("start easy");
		ClearBoard();
		// The first run earns a time bonus. The second run, without the timer, scores only 30, so
		// the saved best must stay unchanged.
		Host.Run("wait " + GameManager.Instance().timeForLevel / 10);
		Host.Run("next");
		var best = PlayerPrefs.GetString("highScoreEasy");
		Host.Run("menu");
		SetTimer("off");
		Host.Run("start easy");
		ClearBoard();
		Host.Run("next");
		Assert.Equal(best, PlayerPrefs.GetString("highScoreEasy"));
	}

	[Fact]
	public void WinningLevelTenOnEasyCompletesTheGameWithTheScore()
	{
		SetTimer("off");
		PlayToLevel("easy", 10);
		Assert.Contains("Game" + NL + "Completed" + NL + "Score" + NL + GameManager.Instance().currentScore, Host.Screen());
	}

	[Fact]
	public void TheLastLevelIsTenOnNormalAndTwelveOnHard()
	{
		SetTimer("off");
		PlayToLevel("normal", 10);
		Assert.True(Host.canvas.gameCompletedPanel.activeSelf);
		Host.Run("menu");
		// On hard, level 10 is not the end, and two more levels lead to 12.
		PlayToLevel("hard", 10);
		Assert.False(Host.canvas.gameCompletedPanel.activeSelf);
		Host.Run("next");
		ClearBoard();
		Host.Run("next");
		ClearBoard();
		Assert.True(Host.canvas.gameCompletedPanel.activeSelf);
	}

	[Fact]
	public void BackToTheMenuResetsTheRunAndReplacesTheBannerAndManagers()
	{
		var ads = AdsManager.Instance;
		var shop = ShopManager.Instance;
		Host.Run("start easy");
		Turn(FirstOnBoard(), MatchOf(FirstOnBoard()));
		var screen = Host.Run("escape");
		Assert.StartsWith("Easy", screen);
		Assert.EndsWith("[banner ad]", screen);
		// Returning to the menu must create new ad and shop manager instances.
		Assert.NotSame(ads, AdsManager.Instance);
		Assert.NotSame(shop, ShopManager.Instance);
		Assert.Equal(0, GameManager.Instance().currentScore);
		Host.Run("start easy");
		Turn(FirstOnBoard(), MatchOf(FirstOnBoard()));
		// Two of the three easy pairs are cleared, so the run is still in the Playing state; this
		// shows the earlier run's progress was reset.
		Turn(FirstOnBoard(), MatchOf(FirstOnBoard()));
		Assert.Equal(GameState.Playing, GameManager.Instance()._gameState);
	}

	[Fact]
	public void TheHighScoreFeatureIsRefusedUnpaidAndUnlockedOnlyWhenTheStoreApproves()
	{
		Assert.Contains("High Score" + NL + "Keep your high scores", Host.Run("high score"));
		var screen = Host.Run("buy");
		Assert.Contains("OnPurchaseFailed", output.ToString());
		Assert.False(GameManager.Instance().highScoreEnabled);
		Assert.EndsWith("[banner ad]", screen);
		// Store.Approve simulates the store approving the purchase, which saves the unlock and
		// removes the banner.
		Store.Approve("high_score");
		screen = Host.Screen();
		Assert.Equal(1, PlayerPrefs.GetInt("highScoreEnabled"));
		Assert.DoesNotContain("[banner ad]", screen);
		Assert.Contains("High Score" + NL + "Easy" + NL + "0" + NL + "Normal", screen);
	}

	[Fact]
	public void RestoreIsNotSupportedOffAppleAndRunsTheStoreRestoreOnApple()
	{
		var platform = Application.platform;
		Host.Run("high score");
		try
		{
			// The platform is changed for this test and restored in finally.
			Application.platform = RuntimePlatform.Android;
			Host.Run("restore");
			Assert.Contains("Not supported on this platform", output.ToString());
			Application.platform = RuntimePlatform.IPhonePlayer;
			Host.Run("restore");
			Assert.Contains("RestorePurchases continuing: True", output.ToString());
		}
		finally
		{
			Application.platform = platform;
		}
	}

	[Fact]
	public void RateUsAndMoreGamesShowTheirPanelsAndOpenEachLink()
	{
		var menu = MainMenu.Instance;
		Assert.Contains("Rate Us", Host.Run("rate us"));
		Assert.DoesNotContain("Rate Us", Host.Run("later"));
		Host.Run("rate us");
		Assert.DoesNotContain("Rate Us", Host.Run("rate"));
		Assert.Contains("More Games", Host.Run("more games"));
		// Opens each of the five more-games links, numbered 0 to 4.
		for (int i = 0; i < 5; i++)
		{
			Host.Run("more game " + i);
		}
		Assert.DoesNotContain("More Games", Host.Run("more games"));
		var links = new[] { menu.rateUsLink, menu.firstGameLink, menu.secondGameLink, menu.thirdGameLink, menu.fourthGameLink, menu.fifthGameLink };
		// Every link opened on the test's starting platform prints its Android address.
		Assert.All(links, link => Assert.Contains("opens " + link.Android + NL, output.ToString()));
		var platform = Application.platform;
		try
		{
			// On iPhone, the Ios addresses are opened instead.
			Application.platform = RuntimePlatform.IPhonePlayer;
			Host.Run("rate");
			Host.Run("more game 4");
		}
		finally
		{
			Application.platform = platform;
		}
		Assert.Contains("opens " + menu.rateUsLink.Ios + NL, output.ToString());
		Assert.Contains("opens " + menu.fifthGameLink.Ios + NL, output.ToString());
	}

	[Fact]
	public void ClearingSavedDataDeletesEverySettingLanguageAndHighScore()
	{
		Host.Run("clear");
		Assert.All(SavedKeys, key => Assert.False(PlayerPrefs.HasKey(key)));
	}

	[Fact]
	public void DebugMessagesAreKeptAndHandedToOnLogWhenSetElseToTheLog()
	{
		var handed = new List<string>();
		// While onLog is set, messages go only to it; once it is null, they go to the console.
		// getMessages keeps both messages either way.
		MyDebug.Instance().onLog = handed.Add;
		MyDebug.Instance().Log("first message");
		MyDebug.Instance().onLog = null;
		MyDebug.Instance().Log("second message");
		Assert.Equal(new[] { "first message" }, handed);
		Assert.Contains("second message", output.ToString());
		Assert.DoesNotContain("first message", output.ToString());
		Assert.Equal(new[] { "first message", "second message" }, MyDebug.Instance().getMessages().TakeLast(2));
	}
}
