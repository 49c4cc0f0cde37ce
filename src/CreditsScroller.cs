/*
 * Scrolls a vertical list of credit rows upward without end by moving the top row to the bottom
 * each time it scrolls out. It uses unscaled time, so it keeps moving while the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsScroller : MonoBehaviour {
    public float Speed;

    private RectTransform _rectTransform;
    private float _rowHeight;

    private void Awake () {
        _rectTransform = GetComponent<RectTransform>();
    }

    private void Start () {
        // Assumes rows of equal height: a 600-unit list with 20 children gives 30.
        _rowHeight = _rectTransform.sizeDelta.y / _rectTransform.childCount;
    }

    private void Update () {
        _rectTransform.anchoredPosition += Vector2.up * Speed * Time.unscaledDeltaTime;
        if (_rectTransform.anchoredPosition.y >= _rowHeight) { // mind = refreshed
            _rectTransform.GetChild(0).SetAsLastSibling();
            _rectTransform.anchoredPosition -= Vector2.up * _rowHeight;

            // force the layout group to rebuild
            _rectTransform.GetComponent<VerticalLayoutGroup>().enabled = false;
            _rectTransform.GetComponent<VerticalLayoutGroup>().enabled = true;
        }
    }
}
