using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen wipe, on the main camera. A black full-screen cover on the child object "wipe" fades
/// in to close the view and out to open it, in unscaled time so that it also runs while the game is
/// paused. The view starts open.
/// </summary>
public class Wiper : MonoBehaviour
{
    public float WipeDuration = 0.5f;

    private static Wiper _instance;

    private Image _cover;

    public static Wiper Instance => _instance;

    #region Engine Functions

    private void Awake()
    {
        _instance = this;

        // An overlay canvas draws over every camera and spans the whole screen, so the image on it
        // covers the view.
        var wipe = new GameObject("wipe");
        wipe.transform.SetParent(transform, false);
        wipe.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        _cover = wipe.AddComponent<Image>();
        _cover.color = new Color(0f, 0f, 0f, 0f);
    }

    #endregion

    /// <summary>
    /// Covers the view over WipeDuration seconds.
    /// </summary>
    public void Close()
    {
        StopCoroutine("WipeAsync");
        StartCoroutine("WipeAsync", 1f);
    }

    /// <summary>
    /// Uncovers the view over WipeDuration seconds.
    /// </summary>
    public void Open()
    {
        StopCoroutine("WipeAsync");
        StartCoroutine("WipeAsync", 0f);
    }

    /// <summary>
    /// Covers the view at once.
    /// </summary>
    public void ForceClose()
    {
        StopCoroutine("WipeAsync");
        _cover.color = new Color(0f, 0f, 0f, 1f);
    }

    /// <summary>
    /// Moves the cover's alpha at a steady 1/WipeDuration per second, so a wipe that starts halfway
    /// also ends within WipeDuration.
    /// </summary>
    private IEnumerator WipeAsync(float targetAlpha)
    {
        Color color = _cover.color;
        while (color.a != targetAlpha)
        {
            color.a = Mathf.MoveTowards(color.a, targetAlpha, Time.unscaledDeltaTime / WipeDuration);
            _cover.color = color;
            yield return null;
        }
    }
}
