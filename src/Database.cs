/*
 * Loads per-language text tables from a CSV resource into a shared static dictionary and returns
 * strings in the chosen language, falling back to English. Instance() creates the single object
 * lazily. Init calls CheckLanguage, which reads the saved "language" preference to pick a language
 * name and, the first time on this instance, fills Texts from the CSV. Init must run before any
 * lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Database : ScriptableObject
{
	/// <summary>
	/// Keyed by the nameof(GameLanguage...) names; each value maps a text key to its translation.
	/// Static, so every instance shares it.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>();

	bool alreadyInitialized = false;
	GameLanguage language;
	string gameLanguage = "English";

	// Singleton
	static class Nested
	{
		internal static readonly Database instance;

		/// <summary>
		/// Runs on the first read of Nested.instance, so the object is built on the first
		/// Instance() call.
		/// </summary>
		static Nested()
		{
			instance = (Database)CreateInstance(nameof(Database));
		}
	}

	void Awake()
	{
		DontDestroyOnLoad(this);	
	}

	public void Init()
	{
		Debug.Log("Database Init Called!!");

		CheckLanguage();
	}

	public void CheckLanguage()
	{
		if (PlayerPrefs.HasKey("language"))
		{
			language = (GameLanguage)PlayerPrefs.GetInt("language");
		}

		// For Auto, a device language such as "German" matches a table key; other names have no
		// table, so lookups use English.
		switch (language)
		{
			case GameLanguage.Auto:
				gameLanguage = Application.systemLanguage.ToString();
				break;
			case GameLanguage.English:
				gameLanguage = "English";
				break;
			case GameLanguage.Greek:
				gameLanguage = "Greek";
				break;
			case GameLanguage.German:
				gameLanguage = "German";
				break;
			case GameLanguage.Spanish:
				gameLanguage = "Spanish";
				break;
			case GameLanguage.French:
				gameLanguage = "French";
				break;
			case GameLanguage.Russian:
				gameLanguage = "Russian";
				break;
		}

		// Dictionary.Add rejects repeated language keys, so the tables are added only once.
		if (!alreadyInitialized)
		{
			AddTranslationsFromCSV();
		}
	}

	/// <summary>
	/// Gets the text
	/// In Selected Language
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public string GetTranslatedOrDefaultText(string key)
	{
		string returnText = string.Empty;

		if (Texts.ContainsKey(gameLanguage))
		{
			if (Texts[gameLanguage].ContainsKey(key))
			{
				returnText = Texts[gameLanguage][key];
			}
			else
			{
				returnText = Texts["English"][key];
			}
		}
		else
		{
			returnText = Texts["English"][key];
		}

		return returnText;
	}

	/// <summary>
	/// Adds the translations from CSV
	/// </summary>
	public void AddTranslationsFromCSV()
	{
		var english = new Dictionary<string, string>();
		var greek = new Dictionary<string, string>();
		var german = new Dictionary<string, string>();
		var spanish = new Dictionary<string, string>();
		var french = new Dictionary<string, string>();
		var russian = new Dictionary<string, string>();

		var file = Resources.Load("translations") as TextAsset;

		if (file == null)
		{
			return;
		}
		// Splits on both line-ending styles and drops blank lines.
		var rows = file.text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		// Ignore first line because it says what is each column
		for (int i = 1; i < rows.Length; i++)
		{
			// Column 0 is the key, 1 English, and 2 to 6 Greek, German, Spanish, French and
			// Russian.
			var column = rows[i].Split(',');

			// A literal backslash-n in a cell becomes a real line break.
			var englishText = column[1].Replace("\\n", Environment.NewLine);
			english.Add(column[0], englishText);

			// An empty cell adds no entry, so that key falls back to English.
			if (column[2] != "")
			{
				var greekText = column[2].Replace("\\n", Environment.NewLine);
				greek.Add(column[0], greekText);
			}

			if (column[3] != "")
			{
				var germanText = column[3].Replace("\\n", Environment.NewLine);
				german.Add(column[0], germanText);
			}

			if (column[4] != "")
			{
				var spanishText = column[4].Replace("\\n", Environment.NewLine);
				spanish.Add(column[0], spanishText);
			}

			if (column[5] != "")
			{
				var frenchText = column[5].Replace("\\n", Environment.NewLine);
				french.Add(column[0], frenchText);
			}

			if (column[6] != "")
			{
				var russianText = column[6].Replace("\\n", Environment.NewLine);
				russian.Add(column[0], russianText);
			}
		}

		Texts.Add(nameof(GameLanguage.English), english);
		Texts.Add(nameof(GameLanguage.Greek), greek);
		Texts.Add(nameof(GameLanguage.German), german);
		Texts.Add(nameof(GameLanguage.Spanish), spanish);
		Texts.Add(nameof(GameLanguage.French), french);
		Texts.Add(nameof(GameLanguage.Russian), russian);

		alreadyInitialized = true;
	}

	public static Database Instance()
	{
		return Nested.instance;
	}
}
