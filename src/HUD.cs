/*
 * Drives the in-game overlay: crosshair, goal marker, instruction pop-up, vignette and
 * terminal-activation counter. OnEnable attaches the canvas to a UI camera under the main camera
 * and builds the counter suffix, then Show makes the overlay visible and re-localizes its texts.
 * Each Update refreshes the crosshair spin, vignette, goal marker placement and counter from the
 * Game, Level, LevelGoal, DimensionalAmbience and Terminal singletons. The goal marker and
 * instruction panel open and close by scaling their width in coroutines, and the instruction
 * coroutines are started by name so a new request can stop one that is still running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class HUD : MonoBehaviour
{
    public float GoalMarkerDelay;
    public float GoalMarkerDuration;
    public Image Crosshair;
    public Image GoalMarker;
    public Image Instructions;
    public Image Vignette;
    public GameObject ActionsWidget;
    public Text ActionsText;
    public Sprite PositiveCrosshairSprite;
    public Sprite NegativeCrosshairSprite;
    public Color PositiveVignetteColor;
    public Color NegativeVignetteColor;
    public float CrosshairSpinSpeed;

    private static HUD _instance = null;
    private Camera _uiCamera = null;
    private float _time = 0f;
    private RectTransform _rectTransform;
    private RectTransform _goalMarkerRectTransform;
    private RectTransform _crosshairRectTransform;
    string _instructionsKey;
    private bool _isCrosshairSpinning = false;
    private string _actionsSuffix;

    public static HUD Instance 
    { 
        get { return _instance; } 
    }

    void Awake()
    {
        // Only the first HUD to wake becomes Instance; OnDestroy clears it only if this is that
        // instance.
        if (_instance == null)
        {
            _instance = this;
        }

        _rectTransform          = GetComponent<RectTransform>();
        _goalMarkerRectTransform = GoalMarker.GetComponent<RectTransform>();
        _crosshairRectTransform  = Crosshair.GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // Needs a child named ui_camera under the main camera; the canvas renders through it, and
        // UpdateGoalMarker uses it for the visibility test and the canvas mapping.
        _uiCamera = Camera.main.transform.FindChild("ui_camera").GetComponent<Camera>();
        GetComponent<Canvas>().worldCamera = _uiCamera;
        // Built once per enable: a level needing 5 actions gives " / 5", which UpdateActions
        // appends to the live count.
        _actionsSuffix = " / " + Game.Instance.GetLevelRequiredActions(Level.Instance.LevelIndex);
        Show();
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void Show()
    {
        GetComponent<CanvasGroup>().alpha = 1f;
        // Text is rebuilt here only while the panel is active; ShowInstructionsAsync rebuilds it
        // whenever the panel is shown.
        if (Instructions.gameObject.activeSelf)
        {
            RefreshInstructions();
        }
        
        // Passing true includes inactive children, so texts under hidden widgets are re-localized
        // too.
        LocalizedText[] localTexts = GetComponentsInChildren<LocalizedText>(true);
        foreach (LocalizedText localText in localTexts)
        {
            localText.Localize();
        }

        ActionsWidget.SetActive(Game.Instance.Config.Gameplay.ShowActions);
    }

    public void Hide()
    {
        GetComponent<CanvasGroup>().alpha = 0f;
    }
    
    public void SetCrosshairDimension(Dimension dimension)
    {
        if (dimension == Dimension.Positive)
        {
            Crosshair.sprite = PositiveCrosshairSprite;
        }
        else if (dimension == Dimension.Negative)
        {
            Crosshair.sprite = NegativeCrosshairSprite;
        }
    }

    public void ShowInstructions(string instructionsKey)
    {
        // Stopping both coroutines first keeps a show and a hide from changing the panel's scale
        // at the same time.
        StopCoroutine("ShowInstructionsAsync");
        StopCoroutine("HideInstructionsAsync");
        StartCoroutine("ShowInstructionsAsync", instructionsKey);
    }
    
    public void HideInstructions()
    {
        StopCoroutine("ShowInstructionsAsync");
        StopCoroutine("HideInstructionsAsync");
        StartCoroutine("HideInstructionsAsync");
    }

    private void ShowGoalMarker()
    {
        StartCoroutine("ShowGoalMarkerAsync");
    }

    private void HideGoalMarker()
    {
        StartCoroutine("HideGoalMarkerAsync");
    }

    private IEnumerator ShowGoalMarkerAsync()
    {
        GoalMarker.gameObject.SetActive(true);
        RectTransform goalMarkerTransform = GoalMarker.GetComponent<RectTransform>();
        // Progress starts from the current width, so a marker caught half-hidden grows from 0.5
        // rather than 0; at 10 per second a full open from 0 takes about 0.1 seconds.
        float progress = goalMarkerTransform.localScale.x;
        while (progress < 1f)
        {
            goalMarkerTransform.localScale = new Vector3(progress, 1f, 1f);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10f);
            yield return null;
        }
        goalMarkerTransform.localScale = Vector3.one;
    }

    private IEnumerator HideGoalMarkerAsync()
    {
        RectTransform goalMarkerTransform = GoalMarker.GetComponent<RectTransform>();
        // Progress counts how far the marker has shrunk: a full-width marker starts at 0 and a
        // half-width one at 0.5.
        float progress = 1f - goalMarkerTransform.localScale.x;
        while (progress < 1f)
        {
            goalMarkerTransform.localScale = new Vector3(1f - progress, 1f, 1f);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10f);
            yield return null;
        }
        goalMarkerTransform.localScale = Vector3.zero;
        GoalMarker.gameObject.SetActive(false);
    }

    private IEnumerator ShowInstructionsAsync(string instructionsKey)
    {
        Instructions.gameObject.SetActive(true);
        // The key is stored before RefreshInstructions runs, because that method reads it.
        _instructionsKey = instructionsKey;

        RefreshInstructions();

        RectTransform instructionsTransform = Instructions.GetComponent<RectTransform>();
        float progress = instructionsTransform.localScale.x;
        while (progress < 1f)
        {
            instructionsTransform.localScale = new Vector3(progress, 1f, 1f);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10f);
            yield return null;
        }
        instructionsTransform.localScale = Vector3.one;
    }

    private IEnumerator HideInstructionsAsync()
    {
        RectTransform instructionsTransform = Instructions.GetComponent<RectTransform>();
        float progress = 1f-instructionsTransform.localScale.x;
        while (progress < 1f)
        {
            instructionsTransform.localScale = new Vector3(1f-progress, 1f, 1f);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10f);
            yield return null;
        }
        instructionsTransform.localScale = Vector3.zero;
        Instructions.gameObject.SetActive(false);
    }

    private void RefreshInstructions()
    {
        // For example, key "jump" gives the localized "popup.jump" text followed by ":  A"; keys
        // not listed below get only the localized text and the colon.
        string instructions = Localizer.GetString("popup." + _instructionsKey) + ":  ";
        if (_instructionsKey == "look")
        {
            instructions += "Right Stick";
        }
        else if (_instructionsKey == "move")
        {
            instructions += "Left Stick";
        }
        else if (_instructionsKey == "jump")
        {
            instructions += "A";
        }
        else if (_instructionsKey == "use")
        {
            instructions += "X";
        }
        else if (_instructionsKey == "pause")
        {
            instructions += "|>";
        }
        Instructions.GetComponentInChildren<Text>().text = instructions;
    }

    private void OnUIConfigApplied()
    {
        RefreshInstructions();
    }

    private void OnKeyboardMouseConfigApplied()
    {
        RefreshInstructions();
    }

	private void Update()
	{
        UpdateCrosshair();
        UpdateVignette();
        UpdateGoalMarker();
        UpdateActions();
	}

    private void LateUpdate()
    {
        // _time advances after Update, so UpdateGoalMarker sees last frame's total as _time and
        // this frame's total as newTime.
        _time += Time.deltaTime;
    }

    private void UpdateCrosshair()
    {
        if (Terminal.IsNetworkBusy)
        {
            // Unscaled time keeps the crosshair spinning while the time scale is 0; once the
            // network is no longer busy it snaps back upright.
            _crosshairRectTransform.Rotate(0f, 0f, CrosshairSpinSpeed * Time.unscaledDeltaTime);
        }
        else
        {
            _crosshairRectTransform.localRotation = Quaternion.identity;
        }
    }

    private void UpdateGoalMarker()
    {
        float newTime = _time + Time.deltaTime;
        // Each branch fires only on the frame the time crosses its threshold: with delay 2 and
        // duration 3, _time 1.9 and a delta of 0.2 show the marker, and crossing 5 later hides it;
        // if both are crossed in one frame only the show runs.
        if (_time < GoalMarkerDelay && newTime >= GoalMarkerDelay)
        {
            ShowGoalMarker();
        }
        else if (_time < GoalMarkerDelay+GoalMarkerDuration && newTime >= GoalMarkerDelay+GoalMarkerDuration)
        {
            HideGoalMarker();
        }

        // Within its display window, a marker hidden while the goal was behind the camera comes
        // back.
        if (GoalMarker.gameObject.activeSelf || (newTime >= GoalMarkerDelay && newTime < GoalMarkerDelay + GoalMarkerDuration))
        {
            Transform goalTransform = LevelGoal.Instance.transform;
            // A positive dot product means the goal lies in front of the UI camera; otherwise the
            // marker is hidden rather than placed from a point behind the camera.
            bool isVisible = Vector3.Dot(goalTransform.position - _uiCamera.transform.position, _uiCamera.transform.forward) > 0f;
            if (isVisible)
            {
                GoalMarker.gameObject.SetActive(true);
                Vector3 markerWorldPosition = goalTransform.position + goalTransform.up * LevelGoal.Instance.MarkerHeight;
                Vector2 markerCanvasPosition = Vector2.zero;
                // The point, raised along the goal's up axis by MarkerHeight, is projected to
                // screen space with the main camera and then mapped into this canvas's local space
                // through the UI camera.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, RectTransformUtility.WorldToScreenPoint(Camera.main, markerWorldPosition), _uiCamera, out markerCanvasPosition);
                _goalMarkerRectTransform.anchoredPosition = markerCanvasPosition;
            }
            else
            {
                GoalMarker.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateVignette()
    {
        GameAdvancedVideoConfig advancedVideoConfig = Game.Instance.Config.Video.Advanced;
        // The active state follows the config every frame, so changing the setting takes effect
        // even without OnAdvancedVideoConfigApplied.
        if (Vignette.gameObject.activeSelf)
        {
            if (!advancedVideoConfig.Vignette)
            {
                Vignette.gameObject.SetActive(false);
            }
        }
        else
        {
            if (advancedVideoConfig.Vignette)
            {
                Vignette.gameObject.SetActive(true);
            }
        }

        float ratio = DimensionalAmbience.Instance.RatioSmoothedDimension;
        // A ratio of 0 gives the negative color, 1 the positive color, and 0.5 an even mix.
        Vignette.color = Color.Lerp(NegativeVignetteColor, PositiveVignetteColor, ratio);
    }

    private void UpdateActions()
    {
        GameGameplayConfig gameplayConfig = Game.Instance.Config.Gameplay;
        // The text is updated only while the setting is on; Show sets the widget's visibility from
        // the same setting.
        if (gameplayConfig.ShowActions)
        {
            ActionsText.text = Level.Instance.Statistics.NumTerminalActivations + _actionsSuffix;
        }
    }

    private void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
    {
        Vignette.gameObject.SetActive(advancedVideoConfig.Vignette);
    }
}
