using System;
using System.IO;
using UnityEngine;
using Xunit;

public class LanguageTests
{
	[Fact]
	public void TextsComeFromTheTableInTheChosenLanguageOrEnglish()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
		PlayerPrefs.SetInt("language", (int)GameLanguage.German);
		Database.Instance().Init();
		Assert.Equal("Leicht", Database.Instance().GetTranslatedOrDefaultText("Easy"));

		Environment.SetEnvironmentVariable("LANG", "it_IT.UTF-8");
		PlayerPrefs.SetInt("language", (int)GameLanguage.Auto);
		Database.Instance().CheckLanguage();
		Assert.Equal("Easy", Database.Instance().GetTranslatedOrDefaultText("Easy"));
	}
}
