using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Represents the interactions within the video settings page.
/// </summary>
public class VideoPage : MonoBehaviour
{
    #region Public Fields
    /// <summary>
    /// The resolution selector.
    /// </summary>
    public Numeric ResolutionNumeric;
    /// <summary>
    /// The refresh rate selector.
    /// </summary>
    public Numeric RefreshRateNumeric;
    /// <summary>
    /// The full screen checkbox.
    /// </summary>
    public Toggle FullScreenToggle;
    /// <summary>
    /// The 'apply changes' button.
    /// </summary>
    public Button ApplyButton;
    #endregion

    #region Private Fields
    /// <summary>
    /// The list of strings representing each resolution.
    /// </summary>
    private List<string> _resolutionStrings;
    /// <summary>
    /// The list of available refresh rates.
    /// </summary>
    private List<int> _refreshRates;
    /// <summary>
    /// Backup of the resolution to revert to if new settings are not kept.
    /// </summary>
    private Resolution _oldResolution;
    /// <summary>
    /// Backup of the full-screen state to revert to if new settings are not kept.
    /// </summary>
    private bool _oldFullScreen;
    /// <summary>
    /// A value indicating whether the state has changed and needs to be reverted.
    /// </summary>
    private bool _isDirty;
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// Performs initialization.
    /// </summary>
    private void Awake()
    {
        // Harvest set of valid resolution/refresh-rate pairs.
        _resolutionStrings = new List<string>();
        // Sizes and rates are deduplicated separately, so the two selectors pick from independent
        // lists. Sizes keep the order of ScreenHelper.ValidResolutions, and rates are sorted
        // ascending.
        _refreshRates = new List<int>();
        foreach (var resolution in ScreenHelper.ValidResolutions)
        {
            var resolutionString = resolution.width + " x " + resolution.height;
            if (!_resolutionStrings.Contains(resolutionString))
            {
                _resolutionStrings.Add(resolutionString);
            }
            if (!_refreshRates.Contains(resolution.refreshRate))
            {
                _refreshRates.Add(resolution.refreshRate);
            }
        }
        _refreshRates.Sort();

        // Configure resolution UI/parsing.
        ResolutionNumeric.ValueFormatter = (n, v) => { return _resolutionStrings[v]; };
        // A rate of 0 is shown as "--". The parser maps unparsable text such as "--" to rate 0.
        RefreshRateNumeric.ValueFormatter = (n, v) => { return (_refreshRates[v] == 0 ? "--" : _refreshRates[v].ToString()); };
        // Text that is not in the list gives an IndexOf of -1, which the clamp turns into the
        // first entry.
        ResolutionNumeric.ValueParser = (n, s) => { return Mathf.Clamp(_resolutionStrings.IndexOf(s), 0, _resolutionStrings.Count); };
        RefreshRateNumeric.ValueParser = (n, s) =>
        {
            int rate;
            return _refreshRates.IndexOf(int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out rate) ? rate : 0);
        };
        // The selector values are indices into these lists, so the maximum is the last index.
        ResolutionNumeric.MaxValue = _resolutionStrings.Count - 1;
        RefreshRateNumeric.MaxValue = _refreshRates.Count - 1;
    }

    /// <summary>
    /// Performs content initialization.
    /// </summary>
    private void Start()
    {
        ResolutionNumeric.ValueChanged += OnResolutionChanged;
        RefreshRateNumeric.ValueChanged += OnRefreshRateChanged;
        FullScreenToggle.onValueChanged.AddListener(
            (b) =>
            {
                // The change goes into the config but is not applied. It only marks the page dirty
                // and enables Apply.
                Game.Instance.Config.Video.FullScreen = b;
                _isDirty = true;
                ApplyButton.interactable = _isDirty;
            });
    }
    #endregion

    #region Interface
    /// <summary>
    /// Reflects the current resolution, refresh rate, and full-screen states in the UI.
    /// </summary>
    private void Reflect()
    {
        var config = Game.Instance.Config.Video;

        // Resolution.
        var resolutionString = config.Resolution.width + " x " + config.Resolution.height;
        // The event is not raised, so reflecting the config neither writes it back nor marks the
        // page dirty.
        ResolutionNumeric.SetValue(Mathf.Clamp(_resolutionStrings.IndexOf(resolutionString), 0, _resolutionStrings.Count), false);

        // Refresh rate.
        RefreshRateNumeric.SetValue(Mathf.Clamp(_refreshRates.IndexOf(config.Resolution.refreshRate), 0, _refreshRates.Count), false);

        // Full-screen mode.
        FullScreenToggle.isOn = config.FullScreen;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Callback for when the containing menu page is shown.
    /// </summary>
    private void OnPageShown()
    {
        // This snapshot is the baseline for reverting when the page is hidden or the changes are
        // rejected, until a change is kept.
        _oldResolution = Game.Instance.Config.Video.Resolution;
        _oldFullScreen = Game.Instance.Config.Video.FullScreen;
        Reflect();
    }

    /// <summary>
    /// Callback for when the containing menu page is hidden.
    /// </summary>
    private void OnPageHidden()
    {
        // Revert any unsaved changes.
        if (_isDirty)
        {
            // Config fields left unconfirmed when leaving the page go back to the snapshot taken
            // on show or at the last kept change.
            Game.Instance.Config.Video.Resolution = _oldResolution;
            Game.Instance.Config.Video.FullScreen = _oldFullScreen;
            _isDirty = false;
            ApplyButton.interactable = _isDirty;
        }
    }

    /// <summary>
    /// Callback for when the resolution numeric changes.
    /// </summary>
    /// <param name="numeric">The numeric.</param>
    /// <param name="value">The current value.</param>
    /// <param name="oldValue">The old value.</param>
    private void OnResolutionChanged(Numeric numeric, int value, int oldValue)
    {
        // The resolution strings are "W x H", so splitting on " x " gives the width and height.
        var parts = _resolutionStrings[value].Split(new[] { " x " }, StringSplitOptions.RemoveEmptyEntries);
        // The chosen refresh rate stays with the new size.
        Game.Instance.Config.Video.Resolution = new Resolution { width = int.Parse(parts[0], CultureInfo.InvariantCulture), height = int.Parse(parts[1], CultureInfo.InvariantCulture), refreshRate = Game.Instance.Config.Video.Resolution.refreshRate };
        _isDirty = true;
        ApplyButton.interactable = _isDirty;
    }

    /// <summary>
    /// Callback for when the refresh rate numeric changes.
    /// </summary>
    /// <param name="numeric">The numeric.</param>
    /// <param name="value">The current value.</param>
    /// <param name="oldValue">The old value.</param>
    private void OnRefreshRateChanged(Numeric numeric, int value, int oldValue)
    {
        Game.Instance.Config.Video.Resolution.refreshRate = _refreshRates[value];
        _isDirty = true;
        ApplyButton.interactable = _isDirty;
    }

    /// <summary>
    /// Applies the specified video settings, then waits for confirmation.
    /// </summary>
    public void ApplyChanges()
    {
        Game.Instance.Config.Video.Apply();
        // The settings are applied before asking. KeepChanges saves them, and RevertChanges
        // restores the snapshot and reapplies it.
        GameMenu.Instance.ShowYesNoDialog("keep_changes", KeepChanges, RevertChanges, 10, false);
    }

    /// <summary>
    /// Keeps the currently set changes.
    /// </summary>
    private void KeepChanges()
    {
        // The config is only saved once the user keeps the changes. Until then the page stays
        // dirty, so hiding it reverts them. Kept changes become the baseline for later reverts.
        Game.Instance.Config.Save();
        _oldResolution = Game.Instance.Config.Video.Resolution;
        _oldFullScreen = Game.Instance.Config.Video.FullScreen;
        _isDirty = false;
        ApplyButton.interactable = _isDirty;
    }

    /// <summary>
    /// Reverts the set resolution.
    /// </summary>
    private void RevertChanges()
    {
        Game.Instance.Config.Video.Resolution = _oldResolution;
        Game.Instance.Config.Video.FullScreen = _oldFullScreen;
        Game.Instance.Config.Video.Apply();
        Reflect();
        // The dirty flag is cleared after Reflect, because setting FullScreenToggle.isOn can fire
        // its listener and mark the page dirty again.
        _isDirty = false;
        ApplyButton.interactable = _isDirty;
    }

    /// <summary>
    /// Restores the default video settings.
    /// </summary>
    public void RestoreDefaults()
    {
        // Defaults are not applied here. Marking the page dirty means they must be applied, or
        // they are reverted when the page is hidden.
        Game.Instance.Config.Video.Reset();
        Reflect();
        _isDirty = true;
        ApplyButton.interactable = _isDirty;
    }
    #endregion
}
