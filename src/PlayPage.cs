using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Represents the interactions associated with the play page.
/// </summary>
public class PlayPage : MonoBehaviour
{
    #region Public Fields
    /// <summary>
    /// The strength with which to use to slide between chapters.
    /// </summary>
    public float ConveyerSlideStrength;
    /// <summary>
    /// The conveyer that contains all levels.
    /// </summary>
    public GameObject LevelConveyer;
    /// <summary>
    /// The chapter heading.
    /// </summary>
    public LocalizedText ChapterHeading;
    /// <summary>
    /// The next chapter button.
    /// </summary>
    public Button NextChapterButton;
    /// <summary>
    /// The previous chapter button.
    /// </summary>
    public Button PreviousChapterButton;
    /// <summary>
    /// The group to which all level toggles are toggled.
    /// </summary>
    public ToggleGroup LevelToggleGroup;
    /// <summary>
    /// The level thumbnail.
    /// </summary>
    public Image LevelThumbnail;
    /// <summary>
    /// The prefab used to generate new level grids.
    /// </summary>
    public GameObject LevelGridPrefab;
    /// <summary>
    /// The prefab used to generate new level cells.
    /// </summary>
    public GameObject LevelCellPrefab;
    /// <summary>
    /// The sound played when a new chapter is unlocked.
    /// </summary>
    public AudioClip ChapterUnlockedSound;
    /// <summary>
    /// The sound played when the game is completed.
    /// </summary>
    public AudioClip GameOverSound;
    /// <summary>
    /// The gameobject to enable when the selected level has perfection.
    /// </summary>
    public GameObject PerfectSeal;
    #endregion

    #region Private Fields
    /// <summary>
    /// The visible width of the level conveyer.
    /// </summary>
    private float _levelViewWidth;
    /// <summary>
    /// The transform of the level conveyer belt.
    /// </summary>
    private RectTransform _levelConveyerTransform;
    /// <summary>
    /// The transforms of each level grid.
    /// </summary>
    private RectTransform[] _levelGridTransforms;
    /// <summary>
    /// The time at which the last cell selection event occurred.
    /// </summary>
    private float _lastSelectionTime;
    /// <summary>
    /// A value indicating whether the current unity event is the result of a cascade selection,
    /// which occurs when a new chapter is chosen and the previously chosen level is
    /// selected in that chapter.
    /// </summary>
    private bool _isCascadeSelection;

    /// <summary>
    /// The index of the currently selected chapter.
    /// </summary>
    private static int _selectedChapterIndex = -1;
    /// <summary>
    /// The index (in chapter) of the currently selected level for each chapter.
    /// </summary>
    private static int[] _selectedChapterLevelIndices;
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// Performs initialization.
    /// </summary>
    private void Awake()
    {
        _levelConveyerTransform = LevelConveyer.GetComponent<RectTransform>();

        // Initialize static fields on first run.
        if (_selectedChapterLevelIndices == null)
        {
            // The array is static, so each chapter's remembered level survives this page being
            // rebuilt, and it is only allocated on the first run. There is one slot per chapter.
            _selectedChapterLevelIndices = new int[Game.NumChapters];
        }
    }

    /// <summary>
    /// Perform pre-update initialization.
    /// </summary>
    private void Start()
    {
        // Determine the view width of the level conveyer.
        _levelViewWidth = _levelConveyerTransform.rect.width;
        // The width is read before this resize because it is the per-chapter stride of the
        // conveyer: chapter n sits at x = -n * width in Update and OnPageHidden.
        _levelConveyerTransform.sizeDelta = new Vector2(_levelViewWidth * 3, 0);

        // Generate all grids, each a separate chapter.
        _levelGridTransforms = new RectTransform[Game.NumChapters];
        // Cell j of grid i is global level i * Game.NumLevelsPerChapter + j, so chapter 1, cell 2
        // is level 10.
        for (var i = 0; i < Game.NumChapters; i++)
        {
            var levelGrid = Instantiate(LevelGridPrefab);
            levelGrid.name = LevelGridPrefab.name + "_" + (i + 1);
            levelGrid.transform.SetParent(LevelConveyer.transform);
            // SetParent keeps the world transform by default, so the local position, rotation and
            // scale are reset to sit the grid cleanly in the conveyer.
            levelGrid.transform.localPosition = Vector3.zero;
            levelGrid.transform.localRotation = Quaternion.identity;
            levelGrid.transform.localScale = Vector3.one;
            _levelGridTransforms[i] = levelGrid.transform as RectTransform;

            for (var j = 0; j < Game.NumLevelsPerChapter; j++)
            {
                var levelCell = Instantiate(LevelCellPrefab);
                levelCell.name = LevelCellPrefab.name + "_" + (j + 1);
                levelCell.transform.SetParent(levelGrid.transform);
                // This resets the local transform for the same reason as the grid above.
                levelCell.transform.localPosition = Vector3.zero;
                levelCell.transform.localRotation = Quaternion.identity;
                levelCell.transform.localScale = Vector3.one;
                // Cell labels are 1-based, while the level indices are 0-based.
                levelCell.transform.FindChild("content/number").GetComponent<Text>().text = (j + 1).ToString();

                // Configure toggle.
                var toggle = levelCell.GetComponent<Toggle>();
                toggle.group = LevelToggleGroup;
                // Locked levels get non-interactable toggles. OnGameProgressLoaded refreshes this
                // when progress changes.
                toggle.interactable = Game.Instance.IsLevelAvailable(i, j);

                // Note that the lambda captures by reference, not value, so we need a local to
                // capture the value we want to use.
                var chapterLevelIndex = j;
                toggle.onValueChanged.AddListener((bool b) =>
                {
                    // Only a toggle turning on selects a level. The "off" that the group or
                    // deselection sends to the old toggle is ignored.
                    if (b)
                    {
                        SelectLevel(chapterLevelIndex);
                    }
                });
            }

            // Collect the grid's toggles.
            var toggles = new Toggle[Game.NumLevelsPerChapter];
            for (var j = 0; j < Game.NumLevelsPerChapter; j++)
            {
                toggles[j] = _levelGridTransforms[i].GetChild(j).GetComponent<Toggle>();
            }
        }
    }

    /// <summary>
    /// Selects the specified chapter.
    /// </summary>
    /// <param name="chapterIndex">The index at which to position the conveyer.</param>
    private void SelectChapter(int chapterIndex)
    {
        _selectedChapterIndex = chapterIndex;

        // Get the first available level in the specified chapter.
        var chapterLevelIndex = _selectedChapterLevelIndices[chapterIndex];
        // The remembered level may be unavailable. In that case the first available level in the
        // chapter is used, and if none is available the remembered index is passed on unchanged.
        if (!Game.Instance.IsLevelAvailable(_selectedChapterIndex, chapterLevelIndex))
        {
            for (var i = 0; i < Game.NumLevelsPerChapter; i++)
            {
                if (Game.Instance.IsLevelAvailable(_selectedChapterIndex, i))
                {
                    chapterLevelIndex = i;
                    break;
                }
            }
        }

        // Select the first available level in the chapter.
        _isCascadeSelection = true;
        // Marking this as a cascade keeps the programmatic selection from triggering a quick start
        // or updating the selection time. LateUpdate clears the flag.
        SelectLevel(chapterLevelIndex);

        // Update chapter heading.
        ChapterHeading.Arguments = new object[] { Game.Instance.GetChapterName(chapterIndex) };
        ChapterHeading.Localize();

        // Show next/previous buttons as appropriate.
        NextChapterButton.interactable = chapterIndex < SocialManager.Instance.GameProgress.HighestPlayableChapterIndex;
        // Previous is only possible from chapter 1 onward, and next only below the highest
        // playable chapter.
        PreviousChapterButton.interactable = chapterIndex > 0;

        // Configure focus for current chapter.
        for (var i = 0; i < Game.NumChapters; i++)
        {
            // Only the visible chapter's grid accepts input, so navigation cannot reach the
            // off-screen grids.
            _levelGridTransforms[i].GetComponent<CanvasGroup>().interactable = (i == chapterIndex);
        }
    }

    /// <summary>
    /// Selects the specified level.
    /// </summary>
    /// <param name="chapterLevelIndex">The chapter-level index of the level to select.</param>
    private void SelectLevel(int chapterLevelIndex)
    {
        // Check for deselection.
        if (chapterLevelIndex == -1)
        {
            // An index of -1 means deselect, which clears the remembered level and every toggle in
            // the current chapter.
            _selectedChapterLevelIndices[_selectedChapterIndex] = -1;
            foreach (Transform child in _levelGridTransforms[_selectedChapterIndex])
            {
                child.GetComponent<Toggle>().isOn = false;
            }
            LevelThumbnail.sprite = null;
            PerfectSeal.SetActive(false);
            // End of handling for deselection.
            return;
        }

        // Perform actual selection.
        var toggle = _levelGridTransforms[_selectedChapterIndex].GetChild(chapterLevelIndex).GetComponent<Toggle>();
        // A non-interactable toggle is a locked level. It clears the remembered index to -1
        // instead of being selected.
        if (toggle.interactable)
        {
            var prevSelectedIndex = _selectedChapterLevelIndices[_selectedChapterIndex];
            _selectedChapterLevelIndices[_selectedChapterIndex] = chapterLevelIndex;
            // Handle cascading selection here. Doing it this way prevents a stack overflow.
            if (!toggle.isOn)
            {
                // Setting isOn fires onValueChanged, which calls back into SelectLevel. That
                // nested call finds the toggle already on and does not set it again, which ends
                // the recursion. The flag keeps the nested call from being taken as a user click.
                _isCascadeSelection = true;
                toggle.isOn = true;
            }

            // Update UI and fire level selected event.
            var levelName = Game.Instance.GetLevelName(_selectedChapterIndex, _selectedChapterLevelIndices[_selectedChapterIndex]);
            var levelIndex = Game.Instance.GetLevelIndex(_selectedChapterIndex, _selectedChapterLevelIndices[_selectedChapterIndex]);
            LevelThumbnail.sprite = Resources.Load<Sprite>("Thumbnails/" + levelName);
            // LevelPerfection is indexed by global level index, not by index within the chapter.
            PerfectSeal.SetActive(SocialManager.Instance.GameProgress.LevelPerfection[levelIndex]);

            // Perform quick select if the user is clicking it again.
            if (!_isCascadeSelection && prevSelectedIndex == chapterLevelIndex && (Time.time - _lastSelectionTime) <= 0.2f)
            {
                // A user reselection of the same level within 0.2 s of the last user selection
                // starts it. For example, clicks at 3.00 s and 3.15 s start the level.
                _lastSelectionTime = Time.time;
                StartLevel();
                return;
            }
        }
        else
        {
            _selectedChapterLevelIndices[_selectedChapterIndex] = -1;
            LevelThumbnail.sprite = null;
            PerfectSeal.SetActive(false);
        }

        // Only user selections update the time, so a cascade cannot count as the first click of a
        // quick start.
        if (!_isCascadeSelection)
        {
            _lastSelectionTime = Time.time;
        }
    }

    public void SelectNextLevel()
    {
    }

    /// <summary>
    /// Selects the next chapter.
    /// </summary>
    public void SelectNextChapter()
    {
        // The index is capped at the highest playable chapter. The previous chapter is likewise
        // floored at 0.
        SelectChapter(Mathf.Min(_selectedChapterIndex + 1, SocialManager.Instance.GameProgress.HighestPlayableChapterIndex));
    }

    /// <summary>
    /// Selects the previous chapter.
    /// </summary>
    public void SelectPreviousChapter()
    {
        SelectChapter(Mathf.Max(_selectedChapterIndex - 1, 0));
    }

    /// <summary>
    /// Starts the currently selected level.
    /// </summary>
    public void StartLevel()
    {
        Game.Instance.GoToLevel(_selectedChapterIndex, _selectedChapterLevelIndices[_selectedChapterIndex]);
    }
    #endregion

    #region Update
    /// <summary>
    /// Performs per-frame updates.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.U))
        {
            OnGameProgressLoaded(null);
        }

        {
            // Update the conveyer's position.
            var anchoredPosition = _levelConveyerTransform.anchoredPosition;
            // The conveyer eases toward its target by the factor unscaledDeltaTime *
            // ConveyerSlideStrength. Because it uses unscaled time, it still slides when the time
            // scale is 0.
            var desiredX = -_levelViewWidth * _selectedChapterIndex;
            anchoredPosition.x = Mathf.Lerp(anchoredPosition.x, desiredX, Time.unscaledDeltaTime * ConveyerSlideStrength);
            var error = Mathf.Abs(anchoredPosition.x - desiredX);
            // The position snaps once within 0.1, so the lerp does not creep toward the target
            // indefinitely.
            if (error <= 0.1f)
            {
                anchoredPosition.x = desiredX;
            }
            _levelConveyerTransform.anchoredPosition = anchoredPosition;

            // Update the grids' scales.
            for (var i = 0; i < Game.NumChapters; i++)
            {
                // Grids shrink while sliding, with scale = 0.95^error floored at 0.6. For example,
                // error 1 gives 0.95, 5 gives about 0.77, 20 or more gives 0.6, and 0 gives 1.
                _levelGridTransforms[i].localScale = Vector3.one * Mathf.Max(Mathf.Pow(.95f, error), .6f);
            }
        }

        // At most one action runs per frame, and confirm takes precedence over the shoulder
        // buttons.
        if (Controls.Confirmed)
        {
            StartLevel();
        }
        else if (GamepadManager.Instance.WasButtonPressed(GamepadButton.RightShoulder))
        {
            SelectNextChapter();
        }
        else if (GamepadManager.Instance.WasButtonPressed(GamepadButton.LeftShoulder))
        {
            SelectPreviousChapter();
        }
    }

    /// <summary>
    /// Performs pre-rendering updates.
    /// </summary>
    private void LateUpdate()
    {
        // The cascade flag lasts for the rest of the frame it was set in. It is cleared here,
        // after the frame's updates.
        _isCascadeSelection = false;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Callback for when the containing menu page has been shown.
    /// </summary>
    private void OnPageShown()
    {
        // These subscriptions are paired with the removals in OnPageHidden. Showing the page twice
        // without hiding it would add duplicate handlers.
        SensibleInputModule.Instance.Scrolled += OnScrolled;
        SocialManager.Instance.GameProgressLoaded += OnGameProgressLoaded;
        PerfectSeal.SetActive(false);
        var gameProgress = SocialManager.Instance.GameProgress;

        // Set which levels have been completed or are perfect.
        for (var i = 0; i < Game.NumChapters; i++)
        {
            for (var j = 0; j < Game.NumLevelsPerChapter; j++)
            {
                var cell = _levelGridTransforms[i].GetChild(j);

                // Get child objects.
                var checkObject = cell.FindChild("check").gameObject;
                var starObject = cell.FindChild("star").gameObject;

                // Check if the level is completed or perfect.
                var levelIndex = i * Game.NumLevelsPerChapter + j;
                // Only available levels at or below the highest completed global index get a mark.
                // A star replaces the check for perfect levels, and marks are only ever switched
                // on here.
                if (cell.GetComponent<Toggle>().interactable && levelIndex <= gameProgress.HighestCompletedLevelIndex)
                {
                    if (gameProgress.LevelPerfection[levelIndex])
                    {
                        starObject.SetActive(true);
                    }
                    else
                    {
                        checkObject.SetActive(true);
                    }
                }
            }
        }

        // Should we reset the 'selected' level?
        if (Game.JustCompletedLevelIndex == -1)
        {
            // Either restore it from the highest chapter/first level or, if we previously
            // located the one we want, restore to that.
            if (_selectedChapterIndex == -1)
            {
                // On the first show, the page opens the highest playable chapter and searches
                // backward from the highest playable level for one that is available.
                SelectChapter(gameProgress.HighestPlayableChapterIndex);
                for (var i = gameProgress.HighestPlayableChapterLevelIndex; i >= 0; i--)
                {
                    if (Game.Instance.IsLevelAvailable(_selectedChapterIndex, i))
                    {
                        SelectLevel(i);
                        break;
                    }
                }
            }
            else
            {
                // On later shows, the remembered chapter is reselected, which also restores its
                // remembered level.
                SelectChapter(_selectedChapterIndex);
            }
        }
        else
        {
            // Select the level or chapter or the first level or chapter.
            var index = Game.Instance.GetNextAvailableLevelIndex(Game.JustCompletedLevelIndex);
            // If there is no next available level, the selection stays on the level just
            // completed.
            if (index == -1)
            {
                index = Game.JustCompletedLevelIndex;
            }
            SelectChapter(Game.Instance.GetChapterIndex(index));
            SelectLevel(Game.Instance.GetChapterLevelIndex(index));
        }

        // Check if the game is over or a new chapter is unlocked.
        if (Game.JustCompletedNewLevel)
        {
            var index = Game.Instance.GetNextAvailableLevelIndex(Game.JustCompletedLevelIndex);
            // The game is over when the level just completed is the last core level.
            var gameOver = (Game.JustCompletedLevelIndex == Game.NumCoreLevels - 1);
            var unlockNewChapter = false;
            if (index != -1)
            {
                var newChapterIndex = Game.Instance.GetChapterIndex(index);
                var prevChapterIndex = Game.Instance.GetChapterIndex(Game.JustCompletedLevelIndex);
                // A new chapter counts as unlocked when the next available level lies in a later
                // chapter than the one just completed.
                if (newChapterIndex > prevChapterIndex)
                {
                    unlockNewChapter = true;
                }
            }

            // Handle 'end-of-game' logic.
            if (gameOver)
            {
                AudioSource.PlayClipAtPoint(GameOverSound, Vector3.zero);
                if (unlockNewChapter)
                {
                    // The unlock sound and dialog run from the game_over dialog's callback, so
                    // they follow it instead of overlapping.
                    GameMenu.Instance.ShowOKDialog("game_over", () =>
                    {
                        AudioSource.PlayClipAtPoint(ChapterUnlockedSound, Vector3.zero);
                        GameMenu.Instance.ShowOKDialog("new_chapter", null, true);
                    }, true);
                }
                else
                {
                    GameMenu.Instance.ShowOKDialog("game_over", null, true);
                }
            }
            else if (unlockNewChapter)
            {
                AudioSource.PlayClipAtPoint(ChapterUnlockedSound, Vector3.zero);
                GameMenu.Instance.ShowOKDialog("new_chapter", null, true);
            }
            // The flag is cleared so that showing the page again does not repeat the notices.
            Game.JustCompletedNewLevel = false;
        }
    }

    /// <summary>
    /// Callback for when the containing menu page has been hidden.
    /// </summary>
    private void OnPageHidden()
    {
        SensibleInputModule.Instance.Scrolled -= OnScrolled;
        SocialManager.Instance.GameProgressLoaded -= OnGameProgressLoaded;

        // Reset the conveyer belt now so we don't have to animate when showing again.
        var anchoredPosition = _levelConveyerTransform.anchoredPosition;
        // The conveyer snaps to the selected chapter so it does not slide in on the next show.
        anchoredPosition.x = -_levelViewWidth * _selectedChapterIndex;
        _levelConveyerTransform.anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Callback for when the user has scrolled an input.
    /// </summary>
    /// <param name="target">The sensible object that received the event, if any.</param>
    /// <param name="direction">The direction of the scroll.</param>
    private void OnScrolled(GameObject target, Vector2 direction)
    {
        // Only mostly horizontal scrolls navigate, and ties go to vertical.
        if (Mathf.Abs(direction.x) <= Mathf.Abs(direction.y))
        {
            return;
        }

        // Stepping uses global level indices, so scrolling past a chapter's last level moves into
        // the next chapter.
        var levelIndex = Game.Instance.GetLevelIndex(_selectedChapterIndex, _selectedChapterLevelIndices[_selectedChapterIndex]);
        if (direction.x > 0)
        {
            levelIndex = Game.Instance.GetNextAvailableLevelIndex(levelIndex);
        }
        else
        {
            levelIndex = Game.Instance.GetPreviousAvailableLevelIndex(levelIndex);
        }
        // A value of -1 means there is no available level in that direction.
        if (levelIndex == -1)
        {
            return;
        }

        var chapterIndex = Game.Instance.GetChapterIndex(levelIndex);
        var chapterLevelIndex = Game.Instance.GetChapterLevelIndex(levelIndex);
        // The chapter is set first, because SelectLevel works within the selected chapter.
        SelectChapter(chapterIndex);
        SelectLevel(chapterLevelIndex);
    }

    /// <summary>
    /// Callback for when the game progress has changed.
    /// </summary>
    /// <param name="gameProgress">The current game progress.</param>
    private void OnGameProgressLoaded(GameProgressData gameProgress)
    {
        // Reloaded progress can change which levels are available, so the toggles are refreshed
        // before the selection is reapplied.
        for (var i = 0; i < Game.NumChapters; i++)
        {
            for (var j = 0; j < Game.NumLevelsPerChapter; j++)
            {
                var cell = _levelGridTransforms[i].GetChild(j);
                var toggle = cell.GetComponent<Toggle>();
                toggle.interactable = Game.Instance.IsLevelAvailable(i, j);
            }
        }
        SelectChapter(_selectedChapterIndex);
        SelectLevel(_selectedChapterLevelIndices[_selectedChapterIndex]);
    }
    #endregion
}
