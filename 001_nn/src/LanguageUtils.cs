using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// In-process language utilities that convert strings between identifiers
/// and localized text.
/// </summary>
public class LanguageUtils
{   
    //used to persist the player's selected langauge
    public const string PLAYER_PREFS_LANGUAGE_KEY = "PLAYERPREFS_LANGUAGE";
    //2-letter language codes per SystemLanguage
    public static readonly string[] LanguageCodes
        = { "af", "ar", "eu", "be", "bg", "ca", "zh", "cs", "da", "nl", "en", "et", "fo", "fi",
          "fr", "de", "el", "he", "hu", "is", "id", "it", "ja", "ko", "lv", "lt", "no", "pl", "pt",
          "ro", "ru", "sr", "sk", "sl", "es", "sv", "th", "tr", "uk", "vi", "zh", "zh", "??" };

    public static readonly string[] LanguageCodesReadable = { "Afrikaans", "Arabic", "Basque", "Belarusian", "Bulgarian",
        "Catalan", "Chinese", "Czech", "Danish", "Dutch", "English", "Estonian", "Faroese", "Finnish", "French",
        "German", "Greek", "Hebrew", "Hungarian", "Icelandic", "Indonesian", "Italian", "Japanese", "Korean", "Latvian",
        "Lithuanian", "Norwegian", "Polish", "Portuguese", "Romanian", "Russian", "SerboCroatian", "Slovak", "Slovenian",
        "Spanish", "Swedish", "Thai", "Turkish", "Ukrainian", "Vietnamese", "Unknown" };

    //how the language is displayed
    public static readonly string[] LanguageCodesNativeReadable = { "*Afrikaans", "*Arabic", "*Basque", "*Belarusian", "*Bulgarian",
        "*Catalan", "*Chinese", "*Czech", "*Danish", "*Dutch", "English", "*Estonian", "*Faroese", "*Finnish", "*French",
        "*German", "*Greek", "*Hebrew", "*Hungarian", "*Icelandic", "*Indonesian", "*Italian", "日本語", "*Korean", "*Latvian",
        "*Lithuanian", "*Norwegian", "*Polish", "*Portuguese", "*Romanian", "*Russian", "*SerboCroatian", "*Slovak", "*Slovenian",
        "*Spanish", "*Swedish", "*Thai", "*Turkish", "*Ukrainian", "*Vietnamese", "*Unknown" };

    //SystemLanguages that are currently supported
    public static readonly SystemLanguage[] SupportedLanguages = { SystemLanguage.English, SystemLanguage.French, 
           SystemLanguage.Italian, SystemLanguage.German, SystemLanguage.Spanish, SystemLanguage.Portuguese, SystemLanguage.Japanese };
    //determine which supported languages require a different font, must match indexing of supported languages      
    public static readonly bool[] FontOverrides = { false, false, false, false, false, false, true };

    //do not instantiate
    public LanguageUtils() { }

    // Subset of languages currently offered at runtime
    public static SystemLanguage[] RuntimeSupportedLanguages
    {
        // A new array is built on every call, so callers can change it without affecting anyone
        // else.
        get {
            return new SystemLanguage[] { SystemLanguage.English, SystemLanguage.Japanese };
        }
    }

    /// <summary>
    /// Determines whether a string is a 2 letter language code
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the specified code is a language code; otherwise, <c>false</c>.
    /// </returns>
    /// <param name="code">Code.</param>
    public static bool IsLanguageCode(string code)
    {
        for (int i = 0; i < LanguageCodes.Length; i++) {
            if (LanguageCodes[i] == code) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gets 2 letter code from system language.
    /// </summary>
    /// <returns>The code from system language.</returns>
    /// <param name="language">Language.</param>
    public static string GetCodeFromSystemLanguage(SystemLanguage language)
    {
        // LanguageCodes is indexed by the numeric SystemLanguage value. For example,
        // SystemLanguage.English is 10, which gives "en". Values past the end of the array give an
        // empty string.
        int index = (int)language;
        if (index < LanguageCodes.Length) {
            return LanguageCodes[index];
        }
        return String.Empty;
    }

    /// <summary>
    /// Gets the system language from code.
    /// </summary>
    /// <returns>The system language from code.</returns>
    /// <param name="code">Code.</param>
    public static SystemLanguage? GetSystemLanguageFromCode(string code)
    {
        // The first match wins, so "zh" maps to SystemLanguage.Chinese (6), not to the later "zh"
        // entries.
        for (int i = 0; i < LanguageCodes.Length; i++) {
            if (LanguageCodes[i] == code) {
                return (SystemLanguage)i;
            }
        }
        return null;
    }

    /// <summary>
    /// Determines whether the given language is supported (shipped in game).
    /// </summary>
    /// <returns><c>true</c> if the specified language is supported; otherwise, <c>false</c>.</returns>
    /// <param name="language">Language.</param>
    public static bool IsLanguageSupported(SystemLanguage language)
    {
        for (int i = 0; i < SupportedLanguages.Length; i++) 
        {
            if (language == SupportedLanguages[i]) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Determines whether the language for this language code is supported.
    /// </summary>
    /// <returns><c>true</c> if the specified language is supported; otherwise, <c>false</c>.</returns>
    /// <param name="code">Code.</param>
    public static bool IsLanguageSupported(string code)
    {
        SystemLanguage? systemLanguage = GetSystemLanguageFromCode(code);
        if (systemLanguage != null) {
            return IsLanguageSupported((SystemLanguage)systemLanguage);
        }
        return false;
    }

    /// <summary>
    /// Determines whether the specified language requires a font override.
    /// </summary>
    /// <returns><c>true</c> if the specified language requires a font override; otherwise, <c>false</c>.</returns>
    /// <param name="language">Language.</param>
    public static bool LanguageRequiresFontOverride(SystemLanguage language)
    {
        // FontOverrides is read at the same index as SupportedLanguages. Languages that are not
        // supported never get an override.
        for (int i = 0; i < SupportedLanguages.Length; i++) 
        {
            if (language == SupportedLanguages[i]) {
                return FontOverrides[i];
            }
        }
        return false;
    }

    public static string GetLocalizationResourceName(SystemLanguage language)
    {
        // For English this gives "Localizationen", and the path becomes "Data/Localizationen".
        // LanguageCodes is indexed directly, so an enum value past its end throws
        // IndexOutOfRangeException.
        return "Localization" + LanguageCodes[(int)language];
    }
    public static string GetLocalizationResourcePath(SystemLanguage language)
    {
        return "Data/" + GetLocalizationResourceName(language);
    }
    /// Get the font override. This will only return a font if one for the current languge exists and is set
    public static Font FontOverride
    {
        get { return fontOverride; }
    }
    /// Get the default system font
    public static Font DefaultFont
    {
        get { return defaultFont; }
    }
    /// Get the language currently specified for the application
    public static SystemLanguage CurrentLanguage
    {
        get { return currentLanguage; }
        set {
            //fallback on English as needed
            if (!IsLanguageSupported(value)) {
                Debug.LogError("The language: \"" + value.ToString() + "\" [" + LanguageCodes[(int)value] + "] is not supported. Defaulting to English");
                value = SystemLanguage.English;
            }
            // selectedLanguage changes only here, and is recorded even when the value matches
            // currentLanguage, so an explicit choice of English is kept by DetectLanguage.
            selectedLanguage = value;
            if (currentLanguage != value) {
                currentLanguage = value;
                // Phrases are not reloaded here. Listeners are notified only after the first
                // successful load, and only when the language actually changes.
                if (loaded && OnLanguageChanged != null) {
                    OnLanguageChanged(value, LanguageCodes[(int)value]);                    
                }
            }
        }
    }
    /// Get the phrase count for what is currently loaded
    public static int PhraseCount
    {
        get {
            // Throws NullReferenceException until phrases have been split at least once.
            return phrases.Length;
        }
    } 

    //Phrases values for the current language 
    private static string[] phrases;

    //private bool to ensure we don't reload the localized resources unless we have to
    private static bool loaded = false;

    //constants for not found texts
    private const string DefaultText = "Lorem ipsum dolor sit amet";

    //set the value of the phrases that we should have 
    private static SystemLanguage currentLanguage = SystemLanguage.English;
    //selected language 
    private static SystemLanguage selectedLanguage = SystemLanguage.Unknown;
    //language changed delegate
    public delegate void LanguageChangedDelegate(SystemLanguage lang, string code);
    //language changed event
    public static LanguageChangedDelegate OnLanguageChanged;
    //language override font - use LoadFontOverride to load arbitrary languages
    private static Font fontOverride = null;
    public static Font defaultFont;

    public static void ApplyOverrideFont(Font forceFont, params Text[] texts) {
        // This local shadows the static fontOverride, so the stored override is left unchanged.
        Font fontOverride=forceFont;
        int count = texts.Length;
        if (count > 0) {
            // The default font is captured once, from the first text passed in. The first call
            // should therefore pass texts that still use the default font.
            if (defaultFont == null) {
                defaultFont = texts[0].font;
            }
            for (int i = 0; i < count; i++) {
                Text text = texts[i];
                if (fontOverride != null && text.font != fontOverride) {
                    text.font = fontOverride;
                } else if (fontOverride == null && defaultFont != null && text.font != defaultFont) {
                    text.font = defaultFont;
                }
            }
        }
    }
    public static void ApplyOverrideFont(params Text[] texts)
    {
        ApplyOverrideFont(FontOverride, texts);
    }

    /// <summary>
    /// Loads the font override based on language provided.
    /// </summary>
    /// <returns>The font override.</returns>
    /// <param name="language">Language.</param>
    public static Font LoadFontOverride(SystemLanguage language)
    {
        Font font = null;
        // Returns null for languages without an override, which ApplyOverrideFont treats as
        // "restore the default font". For Japanese the resource loaded is
        // "Fonts/Font_Override_ja".
        if (LanguageRequiresFontOverride(language)) 
        {
            //load it
            font = Resources.Load<Font>("Fonts/Font_Override_" + LanguageCodes[(int)language]);
            if (font == null)
            {
                Debug.LogWarning("Unable to load override font Font_Override_" + LanguageCodes[(int)language] + " using Arial");
                font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
        }
        return font;
    } 

    /// <summary>
    /// Loads the phrases into memory from the Localization file as noted by the current language.
    /// </summary>
    /// <param name="text">Text.</param>
    /// <param name="forceReload">If set to <c>true</c> force reload.</param>
    public static void LoadPhrases(string text = "", bool forceReload = false) {
        if (!loaded || forceReload) {
            // DetectLanguage runs first so that CurrentLanguage is settled before the resource
            // path is built from it.
            DetectLanguage();//choose default language based on current selection and system language
            string textToSplit = text; //prefer user specified text
            if (string.IsNullOrEmpty(textToSplit)) {

                TextAsset languageText = AssetBundleUtils.LoadAsset<TextAsset>(GetLocalizationResourcePath(CurrentLanguage), ".txt");
                if (languageText == null) {
                    Debug.LogError("Failed to load localization resource at " + GetLocalizationResourcePath(CurrentLanguage));
                    // loaded stays false on this path, so the next lookup tries the load again.
                    // Phrases from any earlier load are kept.
                    return;
                } else {
                    textToSplit = languageText.text;
                }
            }
            if (!string.IsNullOrEmpty(textToSplit)) {
                // One phrase per line, and the line index is the PhraseID value.
                phrases = textToSplit.Split('\n');
                //replace instances of escape text
                for (int i = 0; i < phrases.Length; i++) {
                    //escape characters and replacements
                    phrases[i] = phrases[i].Replace("<tab>", "\t").Replace("<newline>  ", "\n").Replace("<newline> ", "\n").Replace("<newline>", "\n");
                }
            } else {
                Debug.LogError("Unable to read text asset \"Localization" + LanguageCodes[(int)CurrentLanguage] + "\"");
            }
            //set the override font as needed
            fontOverride = LoadFontOverride(currentLanguage);
            // Set even when the text was empty, so an empty file is not retried unless forceReload
            // is passed.
            loaded = true;
        }
    }

    /// <summary>
    /// Determines the target language based on the system language and the selected language
    /// </summary>
    public static void DetectLanguage() {
        //determine the default language
        SystemLanguage sysLang = Application.systemLanguage;
        // An explicit player selection takes priority over the device language.
        if (selectedLanguage != SystemLanguage.Unknown) 
        {
            sysLang = selectedLanguage;
        }
        //set the current language
        CurrentLanguage = sysLang;
    }

    public static string GetTranslation(PhraseID id)
    {
        if (!loaded) {
            LoadPhrases();
        }        
        return GetTranslation(id, CurrentLanguage);
    }

    public static string GetTranslation(string id)
    {
        if (!loaded) {
            LoadPhrases();
        }
        if (id == String.Empty) {
            // An empty id gives "!" and an unknown id gives "*" plus the id, so missing keys stand
            // out on screen.
            return "!";
        }

        PhraseID phraseID = PhraseID.LastPhrase;

        // The match is case-insensitive, because EnumHelpers uses OrdinalIgnoreCase.
        if (EnumHelpers<PhraseID>.TryConvert(id, out phraseID)) {
            return GetTranslation(phraseID);
        } else {
            return "*" + id;
        }
    }

    /// <summary>
    /// Returns the specified translation. 
    /// If that data cannot be found, the default text is returned.
    /// </summary>
    /// <returns>The translation.</returns>
    /// <param name="id">ID.</param>
    /// <param name="defaultText">Default text.</param>
    public static string GetTranslation(string id, string defaultText)
    {
        if (!loaded) {
            LoadPhrases();
        }
       
        if (id == String.Empty) {            
            return "!" + defaultText;
        }
        PhraseID phraseID = PhraseID.LastPhrase;
        //try and convert the id to an enum
        if (EnumHelpers<PhraseID>.TryConvert(id, out phraseID)) {            
            return GetTranslation(phraseID);
        } else {            
            return "*" + defaultText;
        }
    }

    /// <summary>
    /// Returns the translated value.
    /// </summary>
    /// <returns>The translation.</returns>
    /// <param name="id">ID.</param>
    /// <param name="lang">Lang.</param>
    public static string GetTranslation(PhraseID id, SystemLanguage lang)
    {
        if (!loaded) {
            LoadPhrases();
        }
        if (phrases == null) {
            return DefaultText;
        }
        // Indexes phrases by the enum value, so the loaded file needs at least (int)id + 1 lines.
        return phrases[(int)id];
    }

    /// <summary>
    /// Determines whether a translation exists for the specified id.
    /// </summary>
    /// <returns><c>true</c> if a translation exists for the specified id; otherwise, <c>false</c>.</returns>
    /// <param name="id">Identifier.</param>
    public static bool HasTranslation(string id)
    {
        if (!loaded) {
            LoadPhrases();
        }
        PhraseID phraseID = PhraseID.LastPhrase;
        // Only checks that id names a PhraseID, ignoring case. It does not check how many lines
        // were loaded.
        return EnumHelpers<PhraseID>.TryConvert(id, out phraseID);
    }

    /// <summary>
    /// Formats the translation.
    /// </summary>
    /// <returns>The translation.</returns>
    /// <param name="id">Identifier.</param>
    /// <param name="values">Values.</param>
    public static string FormatTranslation(PhraseID id, params ValueType[] values)
    {
        if (!loaded) {
            LoadPhrases();
        }
        string response = GetTranslation(id, CurrentLanguage);
        string resultString = String.Empty;
        try {
            // If formatting fails, the error is logged and the unformatted phrase is returned
            // instead of throwing.
            resultString = String.Format(response, values);
        } catch {
            Debug.LogError("Unable to format the string: " + response + " with the argument count of: " + values.Length);
            return response;
        }

        return resultString;
    }
}

//class to convert enums from strings to their respective values
public static class EnumHelpers<TTarget> {
	/// <summary>
	/// Built once per enum type, keyed by member name without regard to case.
	/// </summary>
	private static readonly Dictionary<string, TTarget> Dict;

    static EnumHelpers() {
        var names = Enum.GetNames(typeof(TTarget));
        var values = Enum.GetValues(typeof(TTarget));
        Dict = new Dictionary<string, TTarget>(names.Length, StringComparer.OrdinalIgnoreCase);
        var enumNameEnumerator = names.GetEnumerator();
        var enumValueEnumerator = values.GetEnumerator();
        // GetNames and GetValues list members in the same order, so each name is paired with its
        // own value. Two names that differ only by case would make Add throw.
        while (enumNameEnumerator.MoveNext() && enumValueEnumerator.MoveNext())
            Dict.Add(enumNameEnumerator.Current as string, (TTarget)enumValueEnumerator.Current);
    }

    public static TTarget Convert(string value) {
        // Throws KeyNotFoundException for an unknown name. Use TryConvert when the name may be
        // missing.
        return Dict[value];
    }

    public static bool TryConvert(string value, out TTarget target) {
        return Dict.TryGetValue(value, out target);
    }
}
