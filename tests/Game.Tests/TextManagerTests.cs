using System.IO;
using UnityEngine;
using Xunit;

public class TextManagerTests
{
    [Fact]
    public void KeysAnswerInTheDeviceLanguageAndFallBackToEnglish()
    {
        TestGame.NewDevice();
        string lRoot = Path.Combine(Application.persistentDataPath, "Resources");
        Directory.CreateDirectory(Path.Combine(lRoot, "Localization"));
        File.WriteAllText(Path.Combine(lRoot, "Localization", "Localization.csv"),
            "Key,English,Russian\nStart,Start,Старт\nQuote,\"Say \"\"hi\"\",\\nthen go\",\nEnglishOnly,Only English,\n");
        Resources.root = lRoot;
        try
        {
            Application.systemLanguage = SystemLanguage.Ukrainian;
            TextManager.Initialize();
            Assert.Equal("Старт", TextManager.GetText("Start"));
            Assert.Equal("Only English", TextManager.GetText("EnglishOnly"));
            Assert.Equal("Say \"hi\",\r\nthen go", TextManager.GetText("Quote"));

            Application.systemLanguage = SystemLanguage.German;
            TextManager.Initialize();
            Assert.Equal("Start", TextManager.GetText("Start"));
            Assert.Equal("Missing_Key", TextManager.GetText("Missing_Key"));
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
            Resources.root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            TextManager.Initialize();
        }
    }
}
