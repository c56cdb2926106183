/*
 * Runs one level of a pair-matching card game. Awake prepares the sprites, translations and game
 * state. Start builds a shuffled board sized by difficulty and sets the level time. Each card
 * reports clicks and flips back to this class, which collects up to two card indices. Every
 * Playing frame, Update counts the timer down and calls CheckPairs, which compares the two cards'
 * sprite numbers after a one-second delay. When all pairs are found, leftover seconds become
 * points, then a won or game-completed panel appears. Running out of time freezes the game and
 * shows the lost panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GameCanvas : MonoBehaviour
{
	[Header("Playing")]
	public GameObject playingPanel;

	public GameObject scoreWithTimerPanel;
	public Slider scoreWithTimerSlider;
	public Text scoreWithTimerText;
	public Text scoreWithTimerLevelText;
	public Text scoreWithTimerScoreText;

	public GameObject scoreWithoutTimerPanel;
	public Text scoreWithoutTimerLevelText;
	public Text scoreWithoutTimerScoreText;

	[Header("Sound Effects")]
	public AudioClip scoreCountingAudioClip;
	public AudioClip pairFoundAudioClip;
	public AudioClip pairNotFoundAudioClip;
	public AudioClip levelWonAudioClip;
	public AudioClip gameWonAudioClip;
	public AudioClip gameLostAudioClip;
	public float scoreCountingAudioClipVolume = 0.5f;
	public float pairFoundAudioClipVolume = 0.5f;
	public float pairNotFoundAudioClipVolume = 0.5f;
	public float levelWonAudioClipVolume = 0.5f;
	public float gameWonAudioClipVolume = 0.5f;
	public float gameLostAudioClipVolume = 0.5f;

	[Header("Colors")]
	public List<Color> colorsList = new List<Color>();

	public Color randomColor;

	[Header("Cards")]
	public GameObject cardsHolder;

	public GameObject cardPrefab;
	public List<GameObject> cards = new List<GameObject>();
	public Sprite[] cardsSprites;
	public List<Sprite> deck = new List<Sprite>();
	public List<int> deckNumbers = new List<int>();
	public List<int> cardsPairsToCheck = new List<int>();
	public List<GameObject> cardsToHide = new List<GameObject>();
	int howManyCardsTotal = 0;
	bool checkingPairs = false;

	[Header("Game Won")]
	public GameObject wonPanel;
	public Image wonRoundImage;
	public Text wonLevelText;
	public Text wonCompleteText;
	public Text wonScoreText;
	public Text wonScorePointsText;

	[Header("Game Lost")]
	public GameObject lostPanel;
	public Image lostRoundImage;
	public Text lostTimeIsUpText;
	public Text lostGameOverText;
	public Text lostScoreText;
	public Text lostScorePointsText;

	[Header("Game Completed")]
	public GameObject gameCompletedPanel;
	public Image gameCompletedRoundImage;
	public Text gameCompletedGameText;
	public Text gameCompletedCompletedText;
	public Text gameCompletedScoreText;
	public Text gameCompletedScorePointsText;

	System.Random rng = new System.Random();

	/// <summary>
	/// Database and GameManager must be initialised here, before Start reads translations,
	/// difficulty and timer settings.
	/// </summary>
	void Awake()
	{
		LoadCardSpritesFromResources();
		Database.Instance().Init();
		GameManager.Instance().Init();
		GameManager.Instance()._gameState = GameState.Playing;
	}

	void Start()
	{
		// One colour is picked per level and reused for the slider, the panels and every card.
		randomColor = colorsList[Random.Range(0, colorsList.Count)];
		ApplyRandomColor();
		CheckTimerOrNot();
		TranslateTexts();
		CheckDifficulty();
	}

	private void ApplyRandomColor()
	{
		scoreWithTimerSlider.fillRect.gameObject.GetComponent<Image>().color = randomColor;
		scoreWithTimerText.color = randomColor;

		wonRoundImage.color = randomColor;
		wonCompleteText.color = randomColor;

		lostRoundImage.color = randomColor;
		lostGameOverText.color = randomColor;

		gameCompletedRoundImage.color = randomColor;
		gameCompletedCompletedText.color = randomColor;
	}

	private void CheckTimerOrNot()
	{
		if (GameManager.Instance().timerEnabled)
		{
			scoreWithTimerPanel.SetActive(true);
			scoreWithoutTimerPanel.SetActive(false);
		}
		else
		{
			scoreWithTimerPanel.SetActive(false);
			scoreWithoutTimerPanel.SetActive(true);
		}
	}

	private void TranslateTexts()
	{
		scoreWithTimerLevelText.text = Database.Instance().GetTranslatedOrDefaultText("Level") + ": " + GameManager.Instance().currentLevel.ToString();
		scoreWithTimerScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score") + ": " + GameManager.Instance().currentScore.ToString();

		scoreWithoutTimerLevelText.text = Database.Instance().GetTranslatedOrDefaultText("Level") + ": " + GameManager.Instance().currentLevel.ToString();
		scoreWithoutTimerScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score") + ": " + GameManager.Instance().currentScore.ToString();

		wonLevelText.text = Database.Instance().GetTranslatedOrDefaultText("Level") + " " + GameManager.Instance().currentLevel.ToString();
		wonCompleteText.text = Database.Instance().GetTranslatedOrDefaultText("Completed");
		wonScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score");

		lostTimeIsUpText.text = Database.Instance().GetTranslatedOrDefaultText("TimeIsUp");
		lostGameOverText.text = Database.Instance().GetTranslatedOrDefaultText("GameOver");
		lostScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score");

		gameCompletedGameText.text = Database.Instance().GetTranslatedOrDefaultText("Game");
		gameCompletedCompletedText.text = Database.Instance().GetTranslatedOrDefaultText("Completed");
		gameCompletedScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score");
	}

	private void CheckDifficulty()
	{
		switch (GameManager.Instance().difficulty)
		{
			case Difficulty.Easy:
				// Time shrinks with each level. For example, Easy at level 3 gets 130 - 30 = 100
				// seconds, and Hard at level 12 gets 290 - 240 = 50.
				GameManager.Instance().timeForLevel = 130f - (GameManager.Instance().currentLevel * 10f);
				CreateCardsFor(Difficulty.Easy);
				break;

			case Difficulty.Normal:
				GameManager.Instance().timeForLevel = 210f - (GameManager.Instance().currentLevel * 15f);
				CreateCardsFor(Difficulty.Normal);
				break;

			case Difficulty.Hard:
				GameManager.Instance().timeForLevel = 290f - (GameManager.Instance().currentLevel * 20f);
				CreateCardsFor(Difficulty.Hard);
				break;
		}

		// The countdown starts full so the slider begins at its maximum.
		GameManager.Instance().remainingTime = GameManager.Instance().timeForLevel;
	}

	/// <summary>
	/// Fisher–Yates shuffle in place. Each step swaps position n with a random index from 0 to n
	/// inclusive.
	/// </summary>
	public void ShuffleTheNumbers(List<int> list)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = rng.Next(n + 1);
			var value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	/// <summary>
	/// deckNumbers[i] is the sprite index of card i, and card i is also cards[i]. CheckPairs
	/// depends on both to compare two clicked cards.
	/// </summary>
	public void CreateCardsFor(Difficulty difficulty)
	{
		// These defaults are all replaced by the difficulty switch.
		float firstColumnX = 34f;
		float columnSpacing = 34f;
		float firstRowY = -30f;
		float rowSpacing = -35f;

		int columnsCounter = 0;
		int rowsCounter = 0;
		int howManyColumns = 0;
		float imageSizeX = 0f;
		float imageSizeY = 0f;

		// Difficulty
		switch (difficulty)
		{
			case Difficulty.Easy:
				howManyCardsTotal = 6;
				howManyColumns = 2;
				imageSizeX = 220f;
				imageSizeY = 220f;
				firstColumnX = -115f;
				columnSpacing = 115f;
				rowSpacing = 230f;
				// With the timer panel shown, the grid starts lower to leave room for it.
				if (GameManager.Instance().timerEnabled)
				{
					firstRowY = 220f;
				}
				else
				{
					firstRowY = 280f;
				}
				break;
			case Difficulty.Normal:
				howManyCardsTotal = 12;
				howManyColumns = 3;
				imageSizeX = 162.5f;
				imageSizeY = 162.5f;
				firstColumnX = -167.5f;
				columnSpacing = 167.5f;
				rowSpacing = 167.5f;
				if (GameManager.Instance().timerEnabled)
				{
					firstRowY = 250f;
				}
				else
				{
					firstRowY = 310f;
				}
				break;
			case Difficulty.Hard:
				howManyCardsTotal = 20;
				howManyColumns = 4;
				imageSizeX = 120f;
				imageSizeY = 120f;
				firstColumnX = -187.5f;
				columnSpacing = 125f;
				rowSpacing = 125f;
				if (GameManager.Instance().timerEnabled)
				{
					firstRowY = 275f;
				}
				else
				{
					firstRowY = 335f;
				}
				break;
		}

		// Picks howManyCardsTotal / 2 distinct sprite indices. The loop can only finish if
		// cardsSprites holds at least that many sprites, for example 3 on Easy or 10 on Hard.
		int randomNumber = Random.Range(0, cardsSprites.Length);

		deckNumbers.Add(randomNumber);

		// Create numbers
		while (deckNumbers.Count < howManyCardsTotal / 2)
		{
			randomNumber = Random.Range(0, cardsSprites.Length);
			if (!deckNumbers.Contains(randomNumber))
			{
				deckNumbers.Add(randomNumber);
			}
		}

		// Duplicate each number so that every card has a pair
		for (int i = 0; i < howManyCardsTotal / 2; i++)
		{
			deckNumbers.Add(deckNumbers[i]);
		}
		ShuffleTheNumbers(deckNumbers);

		// Create cards
		for (int i = 0; i < howManyCardsTotal; i++)
		{
			var card = Instantiate(cardPrefab);
			// Passing false keeps the prefab's local layout, so the anchored position set below is
			// relative to cardsHolder.
			card.transform.SetParent(cardsHolder.transform, false);

			Vector3 cardAnchorPosition = Vector3.zero;

			// Cards fill left to right and wrap after howManyColumns. On Normal with the timer,
			// card 4 lands at column 1, row 1: x = -167.5 + 167.5 = 0 and y = 250 - 167.5 = 82.5.
			cardAnchorPosition.x = (columnsCounter == 0) ? firstColumnX : firstColumnX + (columnSpacing * columnsCounter);
			cardAnchorPosition.y = (rowsCounter == 0) ? firstRowY : firstRowY - (rowSpacing * rowsCounter);

			// With two columns, the second column is placed at two spacings: -115 + 230 = 115.
			// This mirrors the first column around the centre.
			if (columnsCounter != 0 && howManyColumns == 2)
			{
				cardAnchorPosition.x = firstColumnX + (columnSpacing * 2);
			}

			card.GetComponent<RectTransform>().anchoredPosition3D = cardAnchorPosition;

			Vector2 cardSizeDelta = card.GetComponent<RectTransform>().sizeDelta;
			cardSizeDelta.x = imageSizeX;
			cardSizeDelta.y = imageSizeY;
			card.GetComponent<RectTransform>().sizeDelta = cardSizeDelta;

			card.GetComponent<Image>().color = randomColor;
			// The index is what the card passes back through onClick, and it points into both
			// cards and deckNumbers.
			card.GetComponent<Card>().index = i;
			card.GetComponent<Card>().frontSprite = cardsSprites[deckNumbers[i]];

			card.GetComponent<Card>().onClick += onCardClicked;
			card.GetComponent<Card>().onCardFlippedBack += onCardFlippedBack;
			card.GetComponent<Card>().onCardFlippedFront += onCardFlippedFront;
			cards.Add(card);

			columnsCounter++;

			if (columnsCounter >= howManyColumns)
			{
				rowsCounter++;
				columnsCounter = 0;
			}
		}
	}

	public void onCardClicked(Card card)
	{
		// Only the first two clicks are recorded. At two, canCardBeFlipped goes false until the
		// pair is resolved.
		if (GameManager.Instance().cardsFlipped < 2)
		{
			GameManager.Instance().cardsFlipped++;
			cardsPairsToCheck.Add(card.index);
		}

		if (GameManager.Instance().cardsFlipped == 2)
		{
			GameManager.Instance().canCardBeFlipped = false;
		}
	}

	public void CheckPairs()
	{
		// Update calls this every frame. The flag stops a second PairFound coroutine from starting
		// during its one-second wait.
		if (checkingPairs)
		{
			return;
		}

		if (GameManager.Instance().cardsFlipped == 2)
		{
			// Two cards match when their deckNumbers entries, their sprite indices, are equal.
			if (deckNumbers[cardsPairsToCheck[0]] == deckNumbers[cardsPairsToCheck[1]])
			{
				StartCoroutine(PairFound(true));
			}
			else
			{
				StartCoroutine(PairFound(false));
			}
		}
	}

	/// <summary>
	/// The one-second delay lets the player see both faces. A match adds 10 points, hides both
	/// cards and clears the state here. A miss flips both cards back, and onCardFlippedBack clears
	/// the state once cardsFlipped reaches zero.
	/// </summary>
	private IEnumerator PairFound(bool found)
	{
		checkingPairs = true;
		yield return new WaitForSeconds(1f);
		if (found)
		{
			GameManager.Instance().currentScore += 10;
			GameManager.Instance().pairsFound++;

			if (cardsPairsToCheck.Count > 0)
			{
				cards[cardsPairsToCheck[0]].SetActive(false);
			}
			if (cardsPairsToCheck.Count > 1)
			{
				cards[cardsPairsToCheck[1]].SetActive(false);
			}

			if (GameManager.Instance().soundsEnabled && pairFoundAudioClip != null)
			{
				AudioSource.PlayClipAtPoint(pairFoundAudioClip, Camera.main.transform.position, pairFoundAudioClipVolume);
			}

			GameManager.Instance().cardsFlipped = 0;
			cardsPairsToCheck.Clear();
			checkingPairs = false;
			GameManager.Instance().canCardBeFlipped = true;
		}
		else
		{
			if (cardsPairsToCheck.Count > 0)
			{
				cards[cardsPairsToCheck[0]].GetComponent<Card>().FlipToBack();
			}
			if (cardsPairsToCheck.Count > 1)
			{
				cards[cardsPairsToCheck[1]].GetComponent<Card>().FlipToBack();
			}

			if (GameManager.Instance().soundsEnabled && pairNotFoundAudioClip != null)
			{
				AudioSource.PlayClipAtPoint(pairNotFoundAudioClip, Camera.main.transform.position, pairNotFoundAudioClipVolume);
			}
		}

		// The level ends when every pair is gone, for example 10 pairs on Hard.
		if (GameManager.Instance().pairsFound == howManyCardsTotal / 2)
		{
			GameManager.Instance()._gameState = GameState.Ended;
		}
	}

	public void onCardFlippedFront()
	{
	}

	public void onCardFlippedBack()
	{
		// Runs once for each card turned back. Only after the second card does it clear the pair
		// and allow new flips.
		GameManager.Instance().cardsFlipped--;
		if (GameManager.Instance().cardsFlipped == 0)
		{
			cardsPairsToCheck.Clear();
			checkingPairs = false;
			GameManager.Instance().canCardBeFlipped = true;
		}
	}

	private IEnumerator HideCards()
	{
		yield return new WaitForSeconds(.50f);
		foreach (var card in cardsToHide)
		{
			card.SetActive(false);
		}
		cardsToHide.Clear();
	}

	void Update()
	{
		// Go back to the menu when escape is pressed
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			GoBackToMenu();
		}

		if (GameManager.Instance()._gameState == GameState.Playing)
		{
			if (GameManager.Instance().timerEnabled)
			{
				// The countdown is clamped at 0 so that the equality check below catches it.
				if (GameManager.Instance().remainingTime > 0)
				{
					GameManager.Instance().remainingTime -= Time.deltaTime;
					if (GameManager.Instance().remainingTime < 0)
					{
						GameManager.Instance().remainingTime = 0;
					}
				}
				if (GameManager.Instance().remainingTime == 0)
				{
					// Setting the time to -0.1 keeps both timer branches from firing again before
					// the state change takes effect. GameOver then starts once.
					GameManager.Instance().remainingTime = -0.1f;
					GameManager.Instance()._gameState = GameState.GameOver;
					StartCoroutine(GameOver());
				}
			}
			CheckPairs();
		}

		if (GameManager.Instance()._gameState == GameState.Ended)
		{
			// Each frame turns one remaining second into one point. For example, 37.4 seconds left
			// takes 38 frames and adds 38 points before the time goes to 0 or below.
			if (GameManager.Instance().timerEnabled)
			{
				if (GameManager.Instance().soundsEnabled && scoreCountingAudioClip != null)
				{
					AudioSource.PlayClipAtPoint(scoreCountingAudioClip, Camera.main.transform.position, scoreCountingAudioClipVolume);
				}
				GameManager.Instance().currentScore += 1;
				GameManager.Instance().remainingTime -= 1;

				if (GameManager.Instance().remainingTime <= 0)
				{
					// Leaving Ended first keeps YouWon from running again on the next frame.
					GameManager.Instance()._gameState = GameState.LoadingNextLevel;
					YouWon();
				}
			}
			else
			{
				GameManager.Instance()._gameState = GameState.LoadingNextLevel;
				YouWon();
			}
		}

		UpdateSliderAndText();
		UpdateScoreText();
	}

	private void UpdateSliderAndText()
	{
		scoreWithTimerSlider.maxValue = GameManager.Instance().timeForLevel;
		scoreWithTimerSlider.value = GameManager.Instance().remainingTime;
		// The remaining time is shown as a whole number padded to three digits, such as 045.
		scoreWithTimerText.text = GameManager.Instance().remainingTime.ToString("000");
	}

	private void UpdateScoreText()
	{
		if (GameManager.Instance().timerEnabled)
		{
			scoreWithTimerScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score") + ": " + GameManager.Instance().currentScore.ToString();
		}
		else
		{
			scoreWithoutTimerScoreText.text = Database.Instance().GetTranslatedOrDefaultText("Score") + ": " + GameManager.Instance().currentScore.ToString();
		}
	}

	private IEnumerator GameOver()
	{
		Debug.Log("GameOver!!");

		// Show gameOver panel here
		playingPanel.SetActive(false);
		// This wait happens before timeScale is set to 0. WaitForSeconds uses scaled time, so it
		// would not finish after the freeze.
		yield return new WaitForSeconds(0.25f);

		if (GameManager.Instance().soundsEnabled && gameLostAudioClip != null)
		{
			AudioSource.PlayClipAtPoint(gameLostAudioClip, Camera.main.transform.position, gameLostAudioClipVolume);
		}

		// Freezes gameplay while the lost panel is shown. GoBackToMenu sets it back to 1.
		Time.timeScale = 0;
		GameManager.Instance().GameOver();
		lostScorePointsText.text = GameManager.Instance().currentScore.ToString();
		lostPanel.SetActive(true);
	}

	public void YouWon()
	{
		// Resets the per-level counters so the next level starts from zero. currentScore is kept
		// and carries over.
		GameManager.Instance().pairsFound = 0;

		GameManager.Instance().cardsFlipped = 0;

		bool isLastLevel = false;

		// The last level is 10 on Easy and Normal, and 12 on Hard. On that level the
		// game-completed panel replaces the level-won panel.
		switch (GameManager.Instance().difficulty)
		{
			case Difficulty.Easy:
				if (GameManager.Instance().currentLevel == 10)
				{
					isLastLevel = true;
				}
				break;
			case Difficulty.Normal:
				if (GameManager.Instance().currentLevel == 10)
				{
					isLastLevel = true;
				}
				break;
			case Difficulty.Hard:
				if (GameManager.Instance().currentLevel == 12)
				{
					isLastLevel = true;
				}
				break;
		}

		if (isLastLevel)
		{
			if (GameManager.Instance().soundsEnabled && gameWonAudioClip != null)
			{
				AudioSource.PlayClipAtPoint(gameWonAudioClip, Camera.main.transform.position, gameWonAudioClipVolume);
			}
			gameCompletedPanel.SetActive(true);
			gameCompletedScorePointsText.text = GameManager.Instance().currentScore.ToString();
		}
		else
		{
			if (GameManager.Instance().soundsEnabled && levelWonAudioClip != null)
			{
				AudioSource.PlayClipAtPoint(levelWonAudioClip, Camera.main.transform.position, levelWonAudioClipVolume);
			}
			wonPanel.SetActive(true);
			wonLevelText.text = Database.Instance().GetTranslatedOrDefaultText("Level") + " " + GameManager.Instance().currentLevel.ToString();
			wonScorePointsText.text = GameManager.Instance().currentScore.ToString();
		}
	}

	public void NextLevel()
	{
		StartCoroutine(LoadNextLevel());
	}

	private IEnumerator LoadNextLevel()
	{
		Debug.Log("Starting Next Level");

		switch (GameManager.Instance().difficulty)
		{
			case Difficulty.Easy:
				// The high score is kept separately for each difficulty and only grows. It is
				// saved by savePlayerSettings below.
				if (GameManager.Instance().highScoreEasy < GameManager.Instance().currentScore)
				{
					GameManager.Instance().highScoreEasy = GameManager.Instance().currentScore;
				}
				break;
			case Difficulty.Normal:
				if (GameManager.Instance().highScoreNormal < GameManager.Instance().currentScore)
				{
					GameManager.Instance().highScoreNormal = GameManager.Instance().currentScore;
				}
				break;
			case Difficulty.Hard:
				if (GameManager.Instance().highScoreHard < GameManager.Instance().currentScore)
				{
					GameManager.Instance().highScoreHard = GameManager.Instance().currentScore;
				}
				break;
		}

		GameManager.Instance().cardsFlipped = 0;
		GameManager.Instance().canCardBeFlipped = true;
		GameManager.Instance().savePlayerSettings();

		// Wait a second
		yield return new WaitForSeconds(1f);

		Resources.UnloadUnusedAssets();
		// The level number rises before scene 1 reloads. Awake and Start then build the next board
		// from it.
		GameManager.Instance().currentLevel++;
		SceneManager.LoadScene(1);
	}

	public void GoBackToMenu()
	{
		// These shared counters survive scene loads, so they are cleared before returning to scene
		// 0.
		GameManager.Instance().currentScore = 0;
		GameManager.Instance().cardsFlipped = 0;
		GameManager.Instance().pairsFound = 0;
		GameManager.Instance().canCardBeFlipped = true;
		GameManager.Instance()._gameState = GameState.MainMenu;
		// This undoes the freeze set by GameOver. Otherwise the menu would stay paused.
		Time.timeScale = 1;
		Resources.UnloadUnusedAssets();

		// The ad banner is destroyed before its owner object, and both the ads and shop objects
		// are removed before the menu scene loads.
		if (AdsManager.Instance)
		{
			if (AdsManager.Instance.bannerView != null)
			{
				AdsManager.Instance.bannerView.Destroy();
			}
			Destroy(AdsManager.Instance.gameObject);
		}
		if (ShopManager.Instance)
		{
			Destroy(ShopManager.Instance.gameObject);
		}

		SceneManager.LoadScene(0);
	}

	public void LoadCardSpritesFromResources()
	{
		// Loads every sprite under Resources/cards. A sprite's position in this array is the
		// number stored in deckNumbers.
		cardsSprites = Resources.LoadAll<Sprite>("cards/");
	}
}
