/*
 * Runs a menu overlay on a canvas. Show turns on the panels, swaps the main camera's culling mask
 * and opens a page, and Hide undoes these steps. Page changes run as a coroutine that waits on
 * Animator transitions. On each change it moves the page's "buttons" children into the shared
 * buttons panel and back, and rewires the select-sound listeners. Yes/no and OK dialogs keep their
 * callbacks and countdown in fields: Update polls these each frame for confirm, cancel and
 * timeout, and the confirm and cancel coroutines use them once the hide animation ends. Update
 * also switches the main camera's Soften effect between menu settings and the stored in-game
 * settings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.EventSystems;

public class GameMenu : MonoBehaviour
{
	/// <summary>
	/// Height of one button row, used by PopulatePage to size the buttons panel.
	/// </summary>
	public float ButtonHeight = 50;
	public GameObject Background;
	public GameObject ButtonsPanel;
	public GameObject ContentPanel;
	public GameObject Dialog;
	public Image Vignette;
	public RectTransform CursorTransform;
	public float MenuSoftenIntensity;
	/// <summary>
	/// Set in Awake only when a Game instance exists, and cleared in OnDestroy only while it still
	/// points to this menu.
	/// </summary>
	static GameMenu _instance;
	/// <summary>
	/// Static, so it outlives this menu object. Start captures it only while it is still zero, so
	/// the first nonzero intensity read is kept.
	/// </summary>
	static float _originalSoftenIntensity;
	AudioSource _audio;
	Animator _animator;
	string _rootPageId;
	SelectionMode _selectionMode;
	GameObject _currentPage;
	bool _isShowing;
	bool _isShowingDialog;
	/// <summary>
	/// Counts down in Update by unscaled time, so the countdown keeps running while the game's time
	/// scale is zero.
	/// </summary>
	float _dialogTimeLeft;
	/// <summary>
	/// Zero means the dialog has no countdown. Update also sets it to zero after a timeout, so the
	/// timeout cancel happens only once.
	/// </summary>
	float _dialogTimeLimit;
	string _dialogMessageId;
	Action _dialogOkAction;
	Action _dialogYesAction;
	Action _dialogNoAction;
	bool _isDialogImmersive;
	float _oldMusicTargetVolume;
	Text _dialogCountdownText;
	/// <summary>
	/// Box height with the countdown row shown, used for timed yes/no dialogs.
	/// </summary>
	float _fullDialogHeight;
	/// <summary>
	/// Box height without the countdown row. For example, a 300 box with a 40 countdown text gives
	/// 260.
	/// </summary>
	float _reducedDialogHeight;
	/// <summary>
	/// Hashes of Animator parameter and transition names, computed once in Awake. The coroutines
	/// compare them with GetAnimatorTransitionInfo(...).userNameHash.
	/// </summary>
	int _isPageShowingAnimParam;
	int _isDialogShowingAnimParam;
	int _showPageAnimTransition;
	int _hidePageAnimTransition;
	int _showDialogAnimTransition;
	int _hideDialogAnimTransition;
	/// <summary>
	/// Saved by Show and restored by Hide. Zero means nothing has been saved yet, so Hide leaves
	/// the mask alone.
	/// </summary>
	int _oldCameraCullingMask;
	/// <summary>
	/// The canvas reference resolution. Only its y value is used, to map mouse pixels into canvas
	/// units.
	/// </summary>
	Vector2 _cursorRegion;
	bool _isLocked;
	Soften _soften;
	/// <summary>
	/// Blocks a second achievements request until the UI reports that it was dismissed.
	/// </summary>
	bool _isShowingAchievements;

	public static GameMenu Instance
	{
		get
		{
			return _instance;
		}
	}

	public bool IsShowing
	{
		get
		{
			return _isShowing;
		}
	}

	public bool IsShowingDialog
	{
		get
		{
			return _isShowingDialog;
		}
	}

	public string RootPageID
	{
		get
		{
			return _rootPageId;
		}
	}

	public string CurrentPageID
	{
		get
		{
			// Page ids are the names of the children under "pages/", so the name serves as the id.
			if (_currentPage != null)
				return _currentPage.name;
			return null;
		}
	}

	public bool IsLocked
	{
		get
		{
			return _isLocked;
		}
	}

	public GameObject CurrentPage
	{
		get
		{
			return _currentPage;
		}
	}

	void Awake()
	{
		if (Game.Instance == null)
		{
			// When this object is created, if there is no instance of Game that is probably
			// because the scene is being played directly from the editor.
			Application.LoadLevel("game");
			// On this early return _instance and every cached component stay unset.
			return;
		}

		_instance = this;

		_audio = GetComponent<AudioSource>();

		RectTransform box = Dialog.transform.FindChild("box") as RectTransform;
		_dialogCountdownText = box.FindChild("countdown").GetComponent<Text>();
		_fullDialogHeight = box.sizeDelta.y;
		// The countdown row sits inside the box, so removing its height shrinks the box to fit
		// untimed dialogs.
		_reducedDialogHeight = _fullDialogHeight - _dialogCountdownText.GetComponent<RectTransform>().sizeDelta.y;
		_animator = GetComponent<Animator>();
		_isPageShowingAnimParam = Animator.StringToHash("IsPageShowing");
		_isDialogShowingAnimParam = Animator.StringToHash("IsDialogShowing");
		_showPageAnimTransition = Animator.StringToHash("ShowPage");
		_hidePageAnimTransition = Animator.StringToHash("HidePage");
		_showDialogAnimTransition = Animator.StringToHash("ShowDialog");
		_hideDialogAnimTransition = Animator.StringToHash("HideDialog");
		// The menu starts hidden: it is transparent and its panels are inactive until Show runs.
		Background.GetComponent<CanvasGroup>().alpha = 0;
		Vignette.GetComponent<CanvasGroup>().alpha = 0;
		ButtonsPanel.SetActive(false);
		ContentPanel.SetActive(false);
		_cursorRegion = GetComponent<CanvasScaler>().referenceResolution;
		_isShowing = false;
		_isShowingDialog = false;

		Canvas myCanvas = GetComponent<Canvas>();
		// Destroys the canvas's own camera object and renders the UI with the main camera's
		// "ui_camera" child instead.
		GameObject.Destroy(myCanvas.worldCamera.gameObject);
		myCanvas.worldCamera = Camera.main.transform.FindChild("ui_camera").GetComponent<Camera>();
	}

	void Start()
	{
		EventSystem.current.SetSelectedGameObject(null);
		
		_soften = Camera.main.GetComponentInChildren<Soften>();
		
		// Later menu instances keep the first captured value rather than reading an intensity the
		// menu itself may have changed.
		if (_originalSoftenIntensity == 0)
		{
			_originalSoftenIntensity = _soften.Intensity;
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void Show(string rootPageId)
	{
		// Opens the root page itself.
		Show(rootPageId, rootPageId);
	}

	public void Show(string rootPageId, string pageId)
	{
		// Notify all objects that we entered the home menu if this is the main menu.
		// This way, any object that keeps track of the number of times a level has been played
		// due to retrying for whatever reason will be able to spoof it so achievements will unlock.
		if (rootPageId == "home")
		{
			// FindObjectsOfType returns only active objects, so inactive ones never get
			// OnEnterHomeMenu.
			GameObject[] gameObjects = GameObject.FindObjectsOfType<GameObject>();
			for (int i = 0; i < gameObjects.Length; ++i)
			{
				gameObjects[i].SendMessage("OnEnterHomeMenu", SendMessageOptions.DontRequireReceiver);
			}
		}

		_rootPageId = rootPageId;
		// Localizes the whole menu, inactive children included, before the first page appears.
		Localize();
		_isShowing = true;
		Background.GetComponent<CanvasGroup>().alpha = 1;
		// OnAdvancedVideoConfigApplied also sets this, so it tracks config changes made while the
		// menu is open.
		Vignette.GetComponent<CanvasGroup>().alpha = Game.Instance.Config.Video.Advanced.Vignette ? 1 : 0;
		ButtonsPanel.SetActive(true);
		ContentPanel.SetActive(true);
		CursorTransform.gameObject.SetActive(false);
		_selectionMode = SelectionMode.Axis;
		EventSystem.current.SetSelectedGameObject(null);
		// Runs as a coroutine, so the page is not yet visible when Show returns.
		ChangePage(pageId);

		// Saved before it is overwritten so that Hide can put back the level's culling mask.
		_oldCameraCullingMask = Camera.main.cullingMask;
		Camera.main.cullingMask = LevelCamera.Instance.NeutralCullingMask;
	}

	public void Hide()
	{
		// GetPage returns null for an empty id, so this hides the current page and shows none.
		ChangePage(string.Empty);
		Background.GetComponent<CanvasGroup>().alpha = 0;
		Vignette.GetComponent<CanvasGroup>().alpha = 0;
		ButtonsPanel.SetActive(false);
		ContentPanel.SetActive(false);
		CursorTransform.gameObject.SetActive(false);
		_isShowing = false;

		if (_oldCameraCullingMask != 0)
		{
			Camera.main.cullingMask = _oldCameraCullingMask;
		}
	}

	public GameObject GetPage(string pageId)
	{
		if (pageId == string.Empty)
		{
			return null;
		}

		// Pages are looked up by child name, so an unknown id gives null and no page is shown.
		Transform page = ContentPanel.transform.FindChild("pages/" + pageId);
		if (page != null)
		{
			return page.gameObject;
		}
		return null;
	}

	public void ChangePage(string pageId)
	{
		// Stopping by name works only because the coroutine was started with the string overload.
		// A second call cancels an unfinished change so that only the latest page id is used.
		StopCoroutine("ChangePageAsync");
		StartCoroutine("ChangePageAsync", pageId);
	}

	System.Collections.IEnumerator ChangePageAsync(string pageId)
	{
		// "root" is an alias for the page id given to Show.
		if (pageId == "root")
		{
			pageId = _rootPageId;
		}

		if (_currentPage != null)
		{
			MenuPage selectionSaver = _currentPage.GetComponent<MenuPage>();
			if (selectionSaver != null)
			{
				selectionSaver.SaveSelection();
			}
		}

		// Sound listeners are removed from every control before the swap and added again once the
		// new page is shown, so the controls stay silent during the transition.
		Button[] buttons = GetComponentsInChildren<Button>();
		for (int i = 0; i < buttons.Length; ++i)
		{
			Button button = buttons[i];
			button.onClick.RemoveListener(PlaySelectSound);
		}

		Toggle[] toggles = GetComponentsInChildren<Toggle>();
		for (int i = 0; i < toggles.Length; ++i)
		{
			Toggle toggle = toggles[i];
			toggle.onValueChanged.RemoveListener(PlaySelectSound);
		}

		Numeric[] numerics = GetComponentsInChildren<Numeric>();
		for (int i = 0; i < numerics.Length; ++i)
		{
			Numeric numeric = numerics[i];
			numeric.ValueChanged -= PlaySelectSound;
		}

		ClearSelection();
		_animator.SetBool(_isPageShowingAnimParam, false);

		// Waits one frame so the Animator has entered the hide transition before the loop polls
		// it. Without this the loop could end at once.
		yield return null;

		// Layer 0 carries the page transitions and layer 1 carries the dialog transitions.
		while (_animator.GetAnimatorTransitionInfo(0).userNameHash == _hidePageAnimTransition)
		{
			yield return null;
		}

		if (_currentPage != null)
		{
			// Unpatch the page, in case we have to re-patch it due to a language switch later.
			UnpopulatePage();

			_currentPage.SendMessage("OnPageHidden", SendMessageOptions.DontRequireReceiver);
			_currentPage.SetActive(false);
		}

		// Null here, for an empty or unknown id, still plays the show animation below, but with an
		// empty panel.
		_currentPage = GetPage(pageId);

		if (_currentPage != null)
		{
			_currentPage.SetActive(true);
			// Buttons are moved into the panel and the title key is set before Localize, so the
			// moved texts are localized too.
			PopulatePage();
			Localize(_currentPage);

			yield return null;

			while (_animator.GetAnimatorTransitionInfo(0).userNameHash == _showPageAnimTransition)
			{
				yield return null;
			}

			_currentPage.SendMessage("OnPageShown", SendMessageOptions.DontRequireReceiver);

			// Removing each listener before adding it keeps exactly one select-sound listener per
			// button or toggle.
			buttons = GetComponentsInChildren<Button>();
			for (int i = 0; i < buttons.Length; ++i)
			{
				Button button = buttons[i];
				button.onClick.RemoveListener(PlaySelectSound);
				button.onClick.AddListener(PlaySelectSound);
			}

			toggles = GetComponentsInChildren<Toggle>();
			for (int i = 0; i < toggles.Length; ++i)
			{
				Toggle toggle = toggles[i];
				toggle.onValueChanged.RemoveListener(PlaySelectSound);
				toggle.onValueChanged.AddListener(PlaySelectSound);
			}

			numerics = GetComponentsInChildren<Numeric>();
			for (int i = 0; i < numerics.Length; ++i)
			{
				Numeric numeric = numerics[i];
				numeric.ValueChanged += PlaySelectSound;
			}
		}

		_animator.SetBool(_isPageShowingAnimParam, true);
		yield return null;

		while (_animator.GetAnimatorTransitionInfo(0).userNameHash == _showPageAnimTransition)
		{
			yield return null;
		}

		// Selection is restored only for axis (keyboard or pad) navigation and not under an open
		// dialog, which handles its own focus.
		if (_currentPage != null && _selectionMode == SelectionMode.Axis && !_isShowingDialog)
		{
			MenuPage selectionSaver = _currentPage.GetComponent<MenuPage>();
			if (selectionSaver != null)
			{
				selectionSaver.LoadSelection();
			}
		}
		// Restores the volume that Update mutes when the pause page unpauses the level.
		_audio.volume = 1;
	}

	void PopulatePage()
	{
		if (_currentPage == null)
		{
			return;
		}

		Transform title = _currentPage.transform.FindChild("title");
		if (title != null)
		{
			// For example, a page named "options" gets the key "title.options".
			title.GetComponent<LocalizedText>().LocalizationKey = "title." + _currentPage.name;
		}

		Transform pageButtons = _currentPage.transform.FindChild("buttons");
		RectTransform panel = ButtonsPanel.GetComponent<RectTransform>();
		// Always takes child 0 because reparenting removes it from pageButtons. A page without a
		// "buttons" child would fail here.
		while (pageButtons.childCount > 0)
		{
			Transform button = pageButtons.GetChild(0);
			button.SetParent(panel);
			button.localPosition = Vector3.zero;
			button.localRotation = Quaternion.identity;
		}

		Vector2 newSize = panel.sizeDelta;
		// Gives spacing above, between and below the rows: for 3 buttons, spacing 10 and height
		// 50, this is 10*4 + 50*3 = 190.
		newSize.y = ButtonsPanel.GetComponent<VerticalLayoutGroup>().spacing * (panel.childCount + 1) + ButtonHeight * panel.childCount;
		panel.sizeDelta = newSize;
	}

	void PlaySelectSound()
	{
		// Restarts the clip unless it began under 0.05 s ago, so a burst of events in one frame
		// gives one sound.
		if (!_audio.isPlaying || _audio.time > .05f)
		{
			_audio.Play();
		}
	}

	/// <summary>
	/// Matches the Toggle onValueChanged signature.
	/// </summary>
	void PlaySelectSound(bool isOn)
	{
		PlaySelectSound();
	}

	/// <summary>
	/// Matches the Numeric ValueChanged signature and stays silent when the value did not change.
	/// </summary>
	void PlaySelectSound(Numeric numeric, int value, int oldValue)
	{
		if (value != oldValue)
			PlaySelectSound();
	}

	void UnpopulatePage()
	{
		Transform pageButtons = _currentPage.transform.FindChild("buttons");
		RectTransform panel = ButtonsPanel.GetComponent<RectTransform>();
		// Moves every child of the panel back into this page, whichever page it came from.
		while (panel.childCount > 0)
		{
			Transform button = panel.GetChild(0);
			button.SetParent(pageButtons);
		}
	}

	public void ShowYesNoDialog(string messageId, Action yesAction, Action noAction, float timeLimit = 0, bool isImmersive = false)
	{
		// The message key is "message." + messageId.
		string message = Localizer.GetString("message." + messageId);
		_dialogYesAction = yesAction;
		_dialogNoAction = noAction;
		_dialogTimeLimit = timeLimit;
		_dialogTimeLeft = _dialogTimeLimit;
		_dialogMessageId = messageId;
		_isDialogImmersive = isImmersive;

		RectTransform box = Dialog.transform.FindChild("box") as RectTransform;
		box.FindChild("message").GetComponent<Text>().text = message;

		// Only timed dialogs get the tall box that makes room for the countdown text.
		if (timeLimit != 0)
		{
			box.sizeDelta = new Vector2(box.sizeDelta.x, _fullDialogHeight);
		}
		else
		{
			box.sizeDelta = new Vector2(box.sizeDelta.x, _reducedDialogHeight);
		}

		box.FindChild("ok_buttons").gameObject.SetActive(false);
		box.FindChild("yes_no_buttons").gameObject.SetActive(true);
		
		StartCoroutine("ShowDialogAsync");
	}

	public void ShowOKDialog(string messageId, Action okAction = null, bool isImmersive = false)
	{
		string message = Localizer.GetString("message." + messageId);
		_dialogOkAction = okAction;
		// An earlier yes/no dialog's actions and countdown do not carry over.
		_dialogYesAction = null;
		_dialogNoAction = null;
		_dialogTimeLimit = 0;
		// With the limit at zero, Update clears the countdown text for this dialog.
		_dialogTimeLeft = _dialogTimeLimit;
		_dialogMessageId = messageId;
		_isDialogImmersive = isImmersive;

		RectTransform box = Dialog.transform.FindChild("box") as RectTransform;
		box.FindChild("message").GetComponent<Text>().text = message;
		box.sizeDelta = new Vector2(box.sizeDelta.x, _reducedDialogHeight);

		box.FindChild("yes_no_buttons").gameObject.SetActive(false);
		box.FindChild("ok_buttons").gameObject.SetActive(true);

		StartCoroutine("ShowDialogAsync");
	}

	System.Collections.IEnumerator ShowDialogAsync()
	{
		if (_currentPage != null)
		{
			MenuPage selectionSaver = _currentPage.GetComponent<MenuPage>();
			if (selectionSaver != null)
			{
				selectionSaver.SaveSelection();
			}
		}

		// The dialog's buttons lose their select sound and are disabled while the dialog is shown.
		Button[] buttons = Dialog.GetComponentsInChildren<Button>();
		for (int i = 0; i < buttons.Length; ++i)
		{
			Button button = buttons[i];
			button.onClick.RemoveListener(PlaySelectSound);
			button.enabled = false;
		}

		ClearSelection();
		// Set before the animation so that Update treats input as dialog input from this frame on.
		_isShowingDialog = true;
		Dialog.SetActive(true);
		Localize(Dialog);
		_animator.SetBool(_isDialogShowingAnimParam, true);

		yield return null;

		// Immersive dialogs fade the music and darken the backdrop. Alpha is normalizedTime * 1.5,
		// clamped, so at 0.4 of the transition it is 0.6, and it is fully black from about two
		// thirds on.
		if (_isDialogImmersive)
		{
			_oldMusicTargetVolume = MusicManager.Instance.TargetVolume;
			MusicManager.Instance.TargetVolume = 0;
		}

		while (_animator.GetAnimatorTransitionInfo(1).userNameHash == _showDialogAnimTransition)
		{
			if (_isDialogImmersive)
			{
				Dialog.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp01(_animator.GetAnimatorTransitionInfo(1).normalizedTime * 1.5f));
			}

			yield return null;
		}

		if (_isDialogImmersive)
		{
			// Forces full black, because the last sampled frame may have ended below alpha 1.
			Dialog.GetComponent<Image>().color = Color.black;
		}

		// Horrible hack to properly apply the centerOnChildren setting in ScrollRects.
		ButtonsPanel.SetActive(false);
		ButtonsPanel.SetActive(true);
	}

	void LoadDialogSelection()
	{
		GameObject go = null;
		// Any yes/no callback picks the "no" button. Otherwise the OK button is selected.
		if (_dialogYesAction != null || _dialogNoAction != null)
		{
			go = Dialog.transform.FindChild("box/yes_no_buttons/no_button").gameObject;
		}
		else
		{
			go = Dialog.transform.FindChild("box/ok_buttons/ok_button").gameObject;
		}

		EventSystem.current.SetSelectedGameObject(go);
	}

	public void ConfirmDialog()
	{
		StartCoroutine("ConfirmDialogAsync");
	}

	System.Collections.IEnumerator ConfirmDialogAsync()
	{
		if (!_isShowingDialog)
		{
			yield break;
		}

		// Waits until the hide coroutine ends, so the callback runs only after the dialog is gone.
		yield return StartCoroutine("HideDialogAsync");

		// The OK action wins over the yes action. Each action is cleared after it runs, so it
		// fires once.
		if (_dialogOkAction != null)
		{
			_dialogOkAction();
			_dialogOkAction = null;
		}
		else if (_dialogYesAction != null)
		{
			_dialogYesAction();
			_dialogYesAction = null;

			// HACK. Lame lame lame.
			// If exiting, don't go back anywhere because the form will linger onscreen
			// for a second after the app has been quit if the platform does not support
			// automatically suspending it.
			if (_dialogMessageId == "exit")
			{
				yield break;
			}
		}
	}

	public void CancelDialog()
	{
		StartCoroutine("CancelDialogAsync");
	}

	System.Collections.IEnumerator CancelDialogAsync()
	{
		if (!_isShowingDialog)
		{
			yield break;
		}

		yield return StartCoroutine("HideDialogAsync");

		// The no action also runs on a timeout, because Update cancels the dialog when the
		// countdown reaches zero.
		if (_dialogNoAction != null)
		{
			_dialogNoAction();
			_dialogNoAction = null;
		}
	}

	void HideDialog()
	{
		StartCoroutine("HideDialogAsync");
	}

	System.Collections.IEnumerator HideDialogAsync()
	{
		ClearSelection();
		_animator.SetBool(_isDialogShowingAnimParam, false);

		if (_isDialogImmersive)
		{
			// Sets the music back to the target level saved when the immersive dialog opened.
			MusicManager.Instance.TargetVolume = _oldMusicTargetVolume;
		}

		yield return null;

		while (_animator.GetAnimatorTransitionInfo(1).userNameHash == _hideDialogAnimTransition)
		{
			if (_isDialogImmersive)
			{
				// The mirror of the show fade: 1 - t * 1.5, so the backdrop is clear from about
				// two thirds of the transition on.
				Dialog.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp01(1 - _animator.GetAnimatorTransitionInfo(1).normalizedTime * 1.5f));
			}
			yield return null;
		}

		// Ensure the dialog box is fully hidden before setting it to inactive (which will cause glitches otherwise).
		Dialog.GetComponent<Image>().color = new Color(0, 0, 0, 0);
		Dialog.SetActive(false);

		// Turns the page buttons in the panel back on after the dialog closes.
		Button[] buttons = ButtonsPanel.GetComponentsInChildren<Button>();
		for (int i = 0; i < buttons.Length; ++i)
		{
			buttons[i].enabled = true;
		}

		// Gives keyboard or pad focus back to the page's saved selection.
		if (_currentPage != null && _selectionMode == SelectionMode.Axis)
		{
			MenuPage selectionSaver = _currentPage.GetComponent<MenuPage>();
			if (selectionSaver != null)
			{
				selectionSaver.LoadSelection();
			}
		}

		yield return null;
		// The way the dialog transition out animation works is that it fades out its contents before
		// letting them sit there for a full frame so that the page menu's timer has enough time to decrement.
		// Eh, whatever, this is the best idea I can conjure.
		_isShowingDialog = false;
	}

	public void Lock()
	{
		// Turns off the EventSystem on this object. Update also skips all menu input while the
		// menu is locked.
		GetComponent<EventSystem>().enabled = false;
		CursorTransform.gameObject.SetActive(false);
		_isLocked = true;
	}

	public void Unlock()
	{
		GetComponent<EventSystem>().enabled = true;

		// In pointer mode the selection is cleared and the custom cursor is shown again.
		if (_selectionMode == SelectionMode.Pointer)
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
			CursorTransform.gameObject.SetActive(true);
		}
		_isLocked = false;
	}

	void ClearSelection()
	{
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(null, null);
		}
	}

	void Localize(GameObject go = null)
	{
		if (go == null)
		{
			go = gameObject;
		}
		// Passing true includes inactive children, so hidden pages and dialog parts are localized
		// as well.
		LocalizedText[] texts = go.GetComponentsInChildren<LocalizedText>(true);
		for (int i = 0; i < texts.Length; ++i)
		{
			texts[i].Localize();
		}
	}

	/// <summary>
	/// Open the developer's website.
	/// </summary>
	public void GoToWebsite()
	{
		Application.OpenURL("http://www.studio.example");
	}

	/// <summary>
	/// Make the currently shown menu page redirect to its parent.
	/// </summary>
	public void GoBack()
	{
		if (_currentPage != null)
		{
			// Expects every page to carry a MenuPage component.
			_currentPage.GetComponent<MenuPage>().GoBack();
		}
	}

	public void ShowAchievements()
	{
		if (_isShowingAchievements)
		{
			return;
		}
		// The guard above, together with the flag set in the coroutine, stops a second request
		// from starting while one is pending.
		StartCoroutine(ShowAchievementsAsync());
	}

	System.Collections.IEnumerator ShowAchievementsAsync()
	{
		_isShowingAchievements = true;

		// Wait for input keys to be released to prevent the achievements UI from dismissing itself immediately.
		while (Input.anyKey)
		{
			yield return null;
		}

		// The callback clears the flag, and the loop keeps the coroutine alive until that happens.
		PlayGamesPlatform.Instance.ShowAchievementsUI(OnAchievementsUIDismissed);
		while (_isShowingAchievements)
		{
			yield return null;
		}
	}

	void OnAchievementsUIDismissed(UIStatus status)
	{
		_isShowingAchievements = false;
	}

	void Update()
	{
		if (_isShowing && !_isLocked)
		{
			if (_isShowingDialog)
			{
				// Confirm needs an OK or yes action, and cancel needs a yes or no action. An OK
				// dialog with no action therefore ignores Controls.Confirmed.
				if (_dialogOkAction != null || _dialogYesAction != null)
				{
					if (Controls.Confirmed)
					{
						PlaySelectSound();
						ConfirmDialog();
					}
				}
				if (Controls.Canceled)
				{
					if (_dialogYesAction != null || _dialogNoAction != null)
					{
						PlaySelectSound();
						CancelDialog();
					}
				}
				if (_dialogTimeLimit != 0)
				{
					// Once time runs out the dialog is canceled, which runs the no action. The
					// countdown ends there, so it cancels once.
					if (_dialogTimeLeft <= 0)
					{
						CancelDialog();
						_dialogTimeLimit = 0;
					}
					// The text is shown before the decrement. With a 5 s limit it reads "5" until
					// 1 s has passed, then "4". The timeout cancel fires on the first frame the
					// time left is at or below zero.
					_dialogCountdownText.text = Mathf.CeilToInt(_dialogTimeLeft).ToString();
					_dialogTimeLeft -= Time.unscaledDeltaTime;
				}
				else
				{
					_dialogCountdownText.text = string.Empty;
				}
			}
			else
			{
				if (Controls.Canceled)
				{
					// On the pause page, cancel resumes the level with the menu audio muted. On
					// other pages it goes to the parent page.
					if (_currentPage.name == "pause")
					{
						// Fix going back music delay.
						_audio.volume = 0;
						Level.Instance.Unpause();
					}
					else
					{
						PlaySelectSound();
						GoBack();
					}
				}
			}

			// Scales mouse pixels to canvas units by height. With a reference height of 1080 on a
			// 720-pixel screen, the mouse at (360, 360) maps to (540, 540).
			CursorTransform.anchoredPosition = Input.mousePosition * _cursorRegion.y / Screen.height;
		}

		if (_isShowing)
		{
			// Written every frame, so the in-game settings return as soon as the menu is hidden.
			_soften.Intensity = MenuSoftenIntensity;
			_soften.EnableEdgeBlur = false;
		}
		else
		{
			_soften.Intensity = _originalSoftenIntensity;
			_soften.EnableEdgeBlur = true;
		}
	}

	void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
	{
		// Reads the current config from Game rather than from the parameter.
		Vignette.GetComponent<CanvasGroup>().alpha = Game.Instance.Config.Video.Advanced.Vignette ? 1 : 0;
	}

	enum SelectionMode
	{
		Axis,
		Pointer
	}
}
