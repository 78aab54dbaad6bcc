/*
 * Serves localized strings from a CSV table kept in Resources. Initialize maps the system language
 * onto a column name, reads the whole CSV into rows, and builds one key-to-text dictionary for
 * that column with the English column as backup; GetText then answers from that dictionary. Until
 * Initialize has run, GetText returns an empty string.
 */
using System.Collections.Generic;
using System.IO;

using Mono.Csv;
using UnityEngine;

public static class TextManager
{
    private const string LocalizationFileLocation = "Localization/Localization";
    private const string DefaultLanguage = "English";
    private static bool mInitialized = false;
    private static Dictionary<string, string> mActiveDictionary;

    public static SystemLanguage systemLanguage
    {
        get; private set;
    }

    private static bool isDebugModeEnabled { get { return Debug.isDebugBuild; } }

    public static void Initialize()
    {
        // language override
        SystemLanguage lLanguage = Application.systemLanguage;
        // Both Chinese variants share the Chinese column, and Ukrainian and Belarusian share
        // Russian; the enum name, e.g. Russian, is the header text matched in the CSV.
        if (lLanguage == SystemLanguage.ChineseSimplified || lLanguage == SystemLanguage.ChineseTraditional)
        {
            lLanguage = SystemLanguage.Chinese;
        }
        if (lLanguage == SystemLanguage.Ukrainian || lLanguage == SystemLanguage.Belarusian)
        {
            lLanguage = SystemLanguage.Russian;
        }
        systemLanguage = lLanguage;

        string lLanguageString = lLanguage.ToString();
        mActiveDictionary = LoadDictionary(lLanguageString);
    }

    private static Dictionary<string, string> LoadDictionary(string iLanguage)
    {
        List<List<string>> lLocalizationData = LoadLocalizationDataGrid();

        Dictionary<string, string> lResultDictionary = new Dictionary<string, string>(lLocalizationData.Count);

        // Get default language as safe backup
        int lLangDefaultIndex = 0;
        // Row 0 holds language names and column 0 holds keys; if no English column exists the
        // index stays 0, so fallbacks return the key itself.
        for (int i = 0; i < lLocalizationData[0].Count; i++)
        {
            string lLanguageString = lLocalizationData[0][i];
            if (!string.IsNullOrEmpty(lLanguageString) && lLanguageString.Equals(DefaultLanguage))
            {
                lLangDefaultIndex = i;
                break;
            }
        }

        // Get requested language
        bool lLangExist = false;
        int lLangColumnIndex = 0;
        for (int i = 0; i < lLocalizationData[0].Count; i++)
        {
            string lLanguageString = lLocalizationData[0][i];
            if (!string.IsNullOrEmpty(lLanguageString) && lLanguageString.Equals(iLanguage))
            {
                lLangExist = true;
                lLangColumnIndex = i;
                break;
            }
        }

        if (lLangExist == false)
        {
            // An unknown language uses the English column for every row.
            lLangColumnIndex = lLangDefaultIndex;
        }

        // Iterate through all entries and add them to the dictionary
        for (int i = 0; i < lLocalizationData.Count; i++)
        {
            // The loop starts at row 0, so the header row is added too, keyed by its first cell,
            // unless that cell is empty.
            string lKey = lLocalizationData[i][0];

            if (string.IsNullOrEmpty(lKey))
            {
                continue;
            }

            // The first row for a key wins; later duplicates are logged and skipped.
            if (lResultDictionary.ContainsKey(lKey))
            {
                Debug.LogError("TextManager: Duplicate row. Key (" + lKey + ") already exist in dictionary");
                continue;
            }

            string lValue = lLocalizationData[i][lLangColumnIndex];

            // If there is no requested language, use default as safe backup
            if (string.IsNullOrEmpty(lValue))
            {
                lValue = lLocalizationData[i][lLangDefaultIndex];
            }

            // Replace line break substitution with line break
            string lValueStringFixed = lValue.Replace("\\n", "\r\n");

            // The CSV stores line breaks as the two characters backslash and n; each becomes CRLF,
            // so Hello\nWorld turns into two lines.
            lResultDictionary.Add(lKey, lValueStringFixed);
        }

        return lResultDictionary;
    }

    private static List<List<string>> LoadLocalizationDataGrid()
    {
        string localizationFileString = LoadLocalizationFileString();
        Stream lLocalizationFileStream = GenerateStreamFromString(localizationFileString);

        // Blank lines are skipped by the reader; ReadAll fills resultData with one string list per
        // row.
        CsvFileReader lCSVReader = new CsvFileReader(lLocalizationFileStream, EmptyLineBehavior.Ignore);
        List<List<string>> resultData = new List<List<string>>();

        lCSVReader.ReadAll(resultData);

        return resultData;
    }

    public static string GetText(string iKey)
    {
        if (mActiveDictionary == null)
        {
            Debug.LogError("TextManager: String request while language dictionary is not initialized");
            return string.Empty;
        }

        if (mActiveDictionary.ContainsKey(iKey))
        {
            return mActiveDictionary[iKey];
        }

        // A missing key returns the key itself in release builds and, in debug builds, the key
        // between ## marks in pink rich-text color tags, so gaps stand out on screen.
        if (!isDebugModeEnabled)
        {
            return iKey;
        }

        return "<color=pink>## " + iKey + " ##</color>";
    }

    private static string LoadLocalizationFileString()
    {
        TextAsset lFilePath = Resources.Load(LocalizationFileLocation) as TextAsset;

        if (lFilePath == null)
        {
            Debug.LogError("Text Manager: Unable to load localization csv at " + LocalizationFileLocation);
            return null;
        }

        return lFilePath.text;
    }

    private static Stream GenerateStreamFromString(string iString)
    {
        MemoryStream lMemoryStream = new MemoryStream();

        StreamWriter lStreamWriter = new StreamWriter(lMemoryStream);
        lStreamWriter.Write(iString);

        // Flush pushes the buffered text into the memory stream and the position is rewound to 0
        // so the CSV reader starts at the beginning; the writer is not disposed, since disposing
        // it would also close the memory stream.
        lStreamWriter.Flush();
        lMemoryStream.Position = 0;

        return lMemoryStream;
    }
}
