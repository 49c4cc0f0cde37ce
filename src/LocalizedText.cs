/*
 * Fills the attached Text with the localized string for LocalizationKey, formatted with Arguments,
 * on enable and whenever the UI config is applied.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
    public string LocalizationKey;
    public string LocalizationLanguage = string.Empty;
    public object[] Arguments = new object[0];

    public string LocalizedString => Localizer.GetString(LocalizationKey, LocalizationLanguage);

    private void OnEnable()
    {
        Localize();
    }

    public void Localize()
    {
        Text textComponent = GetComponent<Text>();

        // string.Format throws FormatException when the string has a placeholder beyond Arguments,
        // e.g. {1} with one argument, and the unformatted text is used instead.
        try
        {
            textComponent.text = string.Format(LocalizedString, Arguments);
        }
        catch
        {
            textComponent.text = LocalizedString;
        }
    }

    private void OnUIConfigApplied(GameUIConfig uiConfig)
    {
        Localize();
    }
}
