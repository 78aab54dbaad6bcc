/*
 * Writes a small localization table into the device folder and points Resources at it. It checks
 * which column TextManager.GetText answers from for several system languages, then repeats the
 * checks against the built Resources. Initialize is called again after every change of language or
 * root, before any lookup.
 */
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
        // In the Quote cell, doubled quotes become one quote and the quoted comma stays in the
        // text. The two characters backslash and n come back as a CR LF line break. Empty Russian
        // cells fall back to the English text.
        File.WriteAllText(Path.Combine(lRoot, "Localization", "Localization.csv"),
            "Key,English,Russian\nStart,Start,Старт\nQuote,\"Say \"\"hi\"\",\\nthen go\",\nEnglishOnly,Only English,\n");
        Resources.root = lRoot;
        try
        {
            // Ukrainian has no column of its own, yet it answers from the Russian one.
            Application.systemLanguage = SystemLanguage.Ukrainian;
            TextManager.Initialize();
            Assert.Equal("Старт", TextManager.GetText("Start"));
            Assert.Equal("Only English", TextManager.GetText("EnglishOnly"));
            Assert.Equal("Say \"hi\",\r\nthen go", TextManager.GetText("Quote"));

            Application.systemLanguage = SystemLanguage.German;
            TextManager.Initialize();
            Assert.Equal("Start", TextManager.GetText("Start"));
            // An unknown key comes back unchanged rather than failing.
            Assert.Equal("Missing_Key", TextManager.GetText("Missing_Key"));

            Resources.root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            Application.systemLanguage = SystemLanguage.Russian;
            TextManager.Initialize();
            Assert.Equal("Проведи влево или вправо, чтобы сменить полосу", TextManager.GetText("Tutorial_ControlsIntro"));

            Application.systemLanguage = SystemLanguage.ChineseSimplified;
            TextManager.Initialize();
            Assert.Equal("发现一份较早的已保存进度：\r\n", TextManager.GetText("Popup_CloudSaveOld"));
        }
        finally
        {
            // Restores English and the built Resources so later tests start from the default text
            // table.
            Application.systemLanguage = SystemLanguage.English;
            Resources.root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            TextManager.Initialize();
        }
    }
}
