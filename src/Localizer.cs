/*
 * Loads every language's string tables once, at Initialize, into a static map from language to
 * key-value table, and answers lookups from it. Lookups given no language use the configured UI
 * language, and fall back to the English table only when that language has no table at all.
 * GetFriendlyInputString turns input binding names into display text without using the tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Localizer
{
    private static string[] _availableLanguages;
    /// <summary>
    /// Must be filled by Initialize before HasString or GetString is called.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> _localizedStrings;

    public static string[] AvailableLanguages => _availableLanguages;

    public static void Initialize()
    {
        // Splitting on both CR and LF with empty entries removed gives one name per line under
        // Windows or Unix line endings.
        _availableLanguages = Resources.Load<TextAsset>("languages").text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        _localizedStrings = new Dictionary<string, Dictionary<string, string>>();

        foreach (string languageName in _availableLanguages)
        {
            Dictionary<string, string> localizedStrings = new Dictionary<string, string>();

            try
            {
                TextAsset[] textAssets = Resources.LoadAll<TextAsset>("Localization/" + languageName + "/Strings");

                foreach (TextAsset textAsset in textAssets)
                {
                    UJeli stringJeli = UJeli.Parse(textAsset.text);

                    foreach (UJeli child in stringJeli.Children)
                    {
                        // Turns the two-character sequence backslash n into a newline; when
                        // several assets share a key, the last one loaded wins.
                        localizedStrings[child.Name] = child.Value.Replace("\\n", "\n");
                    }
                }

                // Reached only if every asset of the language loaded and parsed. Any exception
                // drops that language, and its lookups then fall back to English; a repeated
                // language name keeps its first table.
                _localizedStrings.Add(languageName, localizedStrings);
            }
            catch { }
        }
    }

    public static bool HasString(string key, string language = null)
    {
        if (string.IsNullOrEmpty(language))
        {
            language = Game.Instance.Config.UI.Language;
        }

        Dictionary<string, string> localizedStrings = null;

        // Fallback is per language, not per key: a key missing from a loaded non-English table is
        // reported absent even if English has it.
        if (!_localizedStrings.TryGetValue(language, out localizedStrings))
        {
            language = "English";

            if (!_localizedStrings.TryGetValue(language, out localizedStrings))
            {
                return false;
            }
        }

        return localizedStrings.ContainsKey(key);
    }

    public static string GetString(string key, string language = null)
    {
        if (string.IsNullOrEmpty(language))
        {
            language = Game.Instance.Config.UI.Language;
        }

        Dictionary<string, string> localizedStrings = null;

        if (!_localizedStrings.TryGetValue(language, out localizedStrings))
        {
            language = "English";

            if (!_localizedStrings.TryGetValue(language, out localizedStrings))
            {
                // Returning the key itself makes missing text show up as its key rather than as
                // nothing.
                return key;
            }
        }

        string localizedString = null;

        if (!localizedStrings.TryGetValue(key, out localizedString))
        {
            return key;
        }

        return localizedString;
    }

    public static string GetFriendlyInputString(string inputString)
    {
        // Keyboard key examples:
        // - backspace
        // - k
        // - up
        // - mouse 0
        // - mouse 1
        // - joystick button 0

        // Joypad button examples:
        // - joystick button 0
        // - joystick button 1
        // - joystick button 2

        // Joypad axis examples:
        // - invert:joystick 1 axis 7
        // - invert:joystick 1 axis 8
        // - joystick 1 axis 6

        if (inputString.StartsWith("mouse "))
        {
            // Split with an empty separator array splits on whitespace: mouse 0 gives parts mouse
            // and 0, shown as Mouse 1 because indices are made 1-based.
            string[] parts = inputString.Split(new char[0]);
            int index = int.Parse(parts[1], CultureInfo.InvariantCulture);

            return "Mouse " + (index + 1);
        }
        else if (inputString.StartsWith("joystick "))
        {
            string[] parts = inputString.Split(new char[0]);
            // Uses the last two tokens: joystick button 0 becomes Button 1 and joystick 1 axis 6
            // becomes Axis 7; int.Parse throws if the last token is not a number.
            int index = int.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);

            return (parts[parts.Length - 2] == "axis" ? "Axis " : "Button ") + (index + 1);
        }
        else
        {
            // Any other name is title-cased at word starts, so left shift becomes Left Shift; an
            // empty string comes back empty.
            char[] inputStringChars = inputString.ToCharArray();

            if (inputStringChars.Length >= 1)
            {
                if (char.IsLower(inputStringChars[0]))
                {
                    inputStringChars[0] = char.ToUpper(inputStringChars[0]);
                }
            }

            for (int i = 1; i < inputStringChars.Length; ++i)
            {
                if (inputStringChars[i - 1] == ' ')
                {
                    if (char.IsLower(inputStringChars[i]))
                    {
                        inputStringChars[i] = char.ToUpper(inputStringChars[i]);
                    }
                }
            }

            return new string(inputStringChars);
        }
    }
}
