/*
 * Builds the language selector once at Start from its child toggles, each named after a language.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguagePage : MonoBehaviour
{
    private bool _cascade;

    private void Start()
    {
        Reflect();
    }

    private void Reflect()
    {
        Toggle[] languageToggles = GetComponentsInChildren<Toggle>();

        foreach (Toggle languageToggle in languageToggles)
        {
            // isOn is set before this toggle's listener is added, so marking the current language
            // does not trigger a save.
            if (languageToggle.name == Game.Instance.Config.UI.Language.ToString())
            {
                languageToggle.isOn = true;
            }
            else
            {
                languageToggle.isOn = false;
            }

            // Copied on each iteration so every delegate captures its own toggle's name.
            string language = languageToggle.name;

            languageToggle.onValueChanged.AddListener(delegate(bool b)
            {
                // Only the toggle that turns on writes the language; the matching off event is
                // ignored.
                if (b)
                {
                    Game.Instance.Config.UI.Language = language;
                    Game.Instance.Config.UI.Apply();
                    Game.Instance.Config.Save();
                }
            });
        }
    }
}
