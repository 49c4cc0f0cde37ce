/*
 * Builds the menu scene's object tree in code and hands the builders to EngineHost. Register
 * passes over the scene builder and the factories for the level grid and level cell prefabs.
 * BuildMenu creates the canvas, panels, dialog and cursor, attaches GameMenu with references to
 * them, then builds each page under "pages". Every page goes through Page, which returns the
 * "buttons" child that Button, Toggle and Numeric fill in call order, so the order of calls in a
 * page builder is the order of its controls. Page scripts are attached before the buttons whose
 * listeners are their methods, since those need the script instance.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scene "menu": the game menu with its panels, dialog and every page, each page's controls
/// wired to the page's methods as the scene would wire them. A page's controls sit in its
/// "buttons" child, which the menu moves into its buttons panel while the page shows.
/// </summary>
public static class MenuScene
{
    public static void Register()
    {
        EngineHost.RegisterScene("menu", BuildMenu);
        // The prefab names "level_grid" and "level_cell" are the same strings BuildPlay later
        // passes to Resources.Load.
        EngineHost.RegisterPrefab("level_grid", () =>
        {
            GameObject grid = Build.Ui("level_grid", null);
            // Only a CanvasGroup is attached, so the grid holds no cells as built.
            grid.With<CanvasGroup>();
            return grid;
        });
        EngineHost.RegisterPrefab("level_cell", () =>
        {
            GameObject cell = Build.Ui("level_cell", null);
            cell.With<Toggle>();
            // The number text sits one level down, under the cell's own "content" child, and
            // starts empty.
            Build.Text("number", Build.Ui("content", cell.transform).transform, string.Empty);
            // The check and star marks are built hidden, so a fresh cell shows only its number
            // until something turns them on.
            Build.Text("check", cell.transform, "✓").gameObject.SetActive(false);
            Build.Text("star", cell.transform, "★").gameObject.SetActive(false);
            return cell;
        });
    }

    private static void BuildMenu()
    {
        GameObject root = Build.Ui("menu", null);
        Canvas canvas = root.With<Canvas>();
        // The canvas draws through a camera created as the menu root's own child.
        canvas.worldCamera = Build.Node("menu_camera", root.transform).With<Camera>();
        // Layout is scaled against a 1920 by 1080 reference resolution.
        root.With<CanvasScaler>(s => s.referenceResolution = new Vector2(1920f, 1080f));
        root.With<AudioSource>(a => a.clip = Build.Clip("select", 0.1f));
        root.With<Animator>();

        // Background and vignette each get a CanvasGroup; the vignette also gets the Image handed
        // to GameMenu below.
        GameObject background = Build.Ui("background", root.transform);
        background.With<CanvasGroup>();
        GameObject vignette = Build.Ui("vignette", root.transform);
        vignette.With<CanvasGroup>();
        GameObject content = Build.Ui("content", root.transform);
        Transform pages = Build.Ui("pages", content.transform).transform;
        GameObject buttonsPanel = Build.Ui("buttons_panel", root.transform);
        // Whatever is moved into the buttons panel is stacked vertically, 10 units apart.
        buttonsPanel.With<VerticalLayoutGroup>(g => g.spacing = 10f);
        GameObject dialog = BuildDialog(root.transform);
        GameObject cursor = Build.Ui("cursor", root.transform);
        // The cursor starts hidden; GameMenu gets its RectTransform.
        cursor.SetActive(false);

        // GameMenu receives the objects made above, so they must already exist when this runs.
        GameMenu menu = root.With<GameMenu>(m =>
        {
            m.Background = background;
            m.ButtonsPanel = buttonsPanel;
            m.ContentPanel = content;
            m.Dialog = dialog;
            m.Vignette = vignette.With<Image>();
            m.CursorTransform = (RectTransform)cursor.transform;
            m.MenuSoftenIntensity = 0.8f;
        });
        // After the menu, so a press that opens a dialog is not also read by the dialog that frame.
        root.With<EventSystem>();
        root.With<SensibleInputModule>();

        // Pages are built in this order under the same "pages" transform, and each starts hidden.
        BuildHome(pages, menu);
        BuildPlay(pages, menu);
        BuildOptions(pages, menu);
        BuildAudio(pages, menu);
        BuildVideo(pages, menu);
        BuildAdvancedVideo(pages, menu);
        BuildControls(pages, menu);
        BuildGameplay(pages, menu);
        BuildLanguage(pages, menu);
        BuildCredits(pages, menu);
        // Pause and summary share one builder; the id string decides which extra parts and buttons
        // each gets.
        BuildPauseOrSummary(pages, menu, "pause");
        BuildPauseOrSummary(pages, menu, "summary");
    }

    private static GameObject BuildDialog(Transform parent)
    {
        GameObject dialog = Build.Ui("dialog", parent);
        // The dialog's own image has alpha 0, so it is fully transparent.
        dialog.With<Image>(i => i.color = new Color(0f, 0f, 0f, 0f));
        RectTransform box = (RectTransform)Build.Ui("box", dialog.transform).transform;
        // The message box is 600 by 300; the countdown text below is sized 100 by 40.
        box.sizeDelta = new Vector2(600f, 300f);
        Build.Text("message", box, string.Empty);
        ((RectTransform)Build.Text("countdown", box, string.Empty).transform).sizeDelta = new Vector2(100f, 40f);
        Transform yesNo = Build.Ui("yes_no_buttons", box).transform;
        // Yes and no sit together under "yes_no_buttons", OK alone under "ok_buttons", with label
        // keys "button.yes", "button.no" and "button.ok".
        Control<Button>(yesNo, "yes_button", "button.yes");
        Control<Button>(yesNo, "no_button", "button.no");
        Control<Button>(Build.Ui("ok_buttons", box).transform, "ok_button", "button.ok");
        // Hidden once built, then returned for GameMenu.Dialog.
        dialog.SetActive(false);
        return dialog;
    }

    /// <summary>A page named by its id, hidden until shown, with its title and "buttons" child.</summary>
    private static Transform Page(Transform pages, string id, string backTarget, out MenuPage menuPage)
    {
        GameObject page = Build.Ui(id, pages);
        // The title key is "title." plus the id, so the audio page's title uses "title.audio".
        Build.Label("title", page.transform, "title." + id);
        // The back target is stored on MenuPage; home, pause and summary pass an empty string.
        menuPage = page.With<MenuPage>(p => p.BackTarget = backTarget);
        // Deactivated before its children are added, so everything built under it later is hidden
        // along with it.
        page.SetActive(false);
        // Only the buttons child is returned; the MenuPage reaches the caller through the out
        // parameter.
        return Build.Ui("buttons", page.transform).transform;
    }

    /// <summary>A selectable control with a localized label.</summary>
    private static T Control<T>(Transform parent, string name, string key) where T : Selectable
    {
        // The control's object takes the given name and its "label" child takes the localization
        // key.
        GameObject go = Build.Ui(name, parent);
        T control = go.With<T>();
        Build.Label("label", go.transform, key);
        return control;
    }

    private static Button Button(Transform parent, string name, UnityAction onClick)
    {
        // The label key is "button." plus the name, e.g. name "restore_defaults" gives
        // "button.restore_defaults".
        Button button = Control<Button>(parent, name, "button." + name);
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// Toggles use "label." plus the name, e.g. "label.full_screen".
    /// </summary>
    private static Toggle Toggle(Transform parent, string name) => Control<Toggle>(parent, name, "label." + name);

    /// <summary>A row showing a label and a value that left and right step through.</summary>
    private static Numeric Numeric(Transform parent, string name, int min, int max, int step = 1, bool wrap = false)
    {
        // A plain Selectable serves as the row, so it can be selected while Numeric below holds
        // the value.
        Selectable row = Control<Selectable>(parent, name, "label." + name);
        // The value text starts as the minimum, e.g. "50" for the field of view row.
        Text value = Build.Text("value", row.transform, min.ToString());
        // Step and wrap default to 1 and false when the caller omits them.
        return row.gameObject.With<Numeric>(n =>
        {
            n.MinValue = min;
            n.MaxValue = max;
            n.Step = step;
            n.AllowWrap = wrap;
            n.ValueText = value;
        });
    }

    /// <summary>
    /// Back returns nothing, so a page whose initial selection is its back button builds it with
    /// Button instead, as BuildCredits does.
    /// </summary>
    private static void Back(Transform buttons, GameMenu menu) => Button(buttons, "back", menu.GoBack);

    private static void BuildHome(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "home", string.Empty, out MenuPage page);
        // HomePage is attached before the buttons because the color scheme and exit buttons listen
        // to its methods.
        HomePage home = page.gameObject.With<HomePage>();
        // Play is the first button and the initial selection.
        page.InitialSelection = Button(buttons, "play", () => menu.ChangePage("play")).gameObject;
        Button(buttons, "options", () => menu.ChangePage("options"));
        Button(buttons, "achievements", menu.ShowAchievements);
        Button(buttons, "color_scheme", home.CycleColorScheme);
        Button(buttons, "website", menu.GoToWebsite);
        Button(buttons, "exit", home.Exit);
    }

    /// <summary>
    /// The level select: the chapter's grid of level toggles on a conveyer, picked with the stick
    /// and started with A; the shoulder buttons change chapter. Nothing is selected on this page.
    /// </summary>
    private static void BuildPlay(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "play", "home", out MenuPage page);
        Transform chapterButtons = Build.Ui("chapter_buttons", page.transform).transform;
        GameObject conveyer = Build.Ui("conveyer", page.transform);
        ((RectTransform)conveyer.transform).sizeDelta = new Vector2(900f, 300f);
        PlayPage play = page.gameObject.With<PlayPage>(p =>
        {
            p.ConveyerSlideStrength = 10f;
            p.LevelConveyer = conveyer;
            p.ChapterHeading = Build.Label("chapter_heading", page.transform, "chapter").GetComponent<LocalizedText>();
            p.LevelToggleGroup = conveyer.With<ToggleGroup>();
            p.LevelThumbnail = Build.Ui("thumbnail", page.transform).With<Image>();
            p.LevelGridPrefab = Resources.Load<GameObject>("level_grid");
            p.LevelCellPrefab = Resources.Load<GameObject>("level_cell");
            p.ChapterUnlockedSound = Build.Clip("chapter_unlocked", 2f);
            p.GameOverSound = Build.Clip("game_over", 3f);
            p.PerfectSeal = Build.Label("perfect_seal", page.transform, "label.perfect").gameObject;
        });
        // The chapter buttons are made after PlayPage exists, since their listeners are its
        // methods; they sit in "chapter_buttons", not in the buttons child, so they stay on the
        // page.
        play.PreviousChapterButton = Button(chapterButtons, "previous_chapter", play.SelectPreviousChapter);
        play.NextChapterButton = Button(chapterButtons, "next_chapter", play.SelectNextChapter);
        // Back is the only control in this page's buttons child.
        Back(buttons, menu);
    }

    private static void BuildOptions(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "options", "root", out MenuPage page);
        page.InitialSelection = Button(buttons, "audio", () => menu.ChangePage("audio")).gameObject;
        // Each foreach iteration has its own id, so each lambda opens its own page, e.g. the
        // "credits" button calls ChangePage("credits").
        foreach (string id in new[] { "video", "advanced_video", "controls", "gameplay", "language", "credits" })
        {
            Button(buttons, id, () => menu.ChangePage(id));
        }
        // Back comes last, after the seven page buttons.
        Back(buttons, menu);
    }

    private static void BuildAudio(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "audio", "options", out MenuPage page);
        AudioPage audio = page.gameObject.With<AudioPage>(a =>
        {
            // Both volumes run 0 to 5 in steps of 1, six values; they are made inside the
            // initializer so they come before the restore and back buttons.
            a.MasterVolumeNumeric = Numeric(buttons, "master_volume", 0, 5);
            a.MusicVolumeNumeric = Numeric(buttons, "music_volume", 0, 5);
        });
        // Set after With returns, because audio is only assigned then.
        page.InitialSelection = audio.MasterVolumeNumeric.gameObject;
        Button(buttons, "restore_defaults", audio.RestoreDefaults);
        Back(buttons, menu);
    }

    private static void BuildVideo(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "video", "options", out MenuPage page);
        VideoPage video = page.gameObject.With<VideoPage>(v =>
        {
            // Both bounds are 0, so as built each of these numerics holds only the value 0.
            v.ResolutionNumeric = Numeric(buttons, "resolution", 0, 0);
            v.RefreshRateNumeric = Numeric(buttons, "refresh_rate", 0, 0);
            v.FullScreenToggle = Toggle(buttons, "full_screen");
            // Full screen starts on and Apply starts disabled.
            v.FullScreenToggle.isOn = true;
        });
        page.InitialSelection = video.ResolutionNumeric.gameObject;
        video.ApplyButton = Button(buttons, "apply", video.ApplyChanges);
        video.ApplyButton.interactable = false;
        Button(buttons, "restore_defaults", video.RestoreDefaults);
        Back(buttons, menu);
    }

    private static void BuildAdvancedVideo(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "advanced_video", "options", out MenuPage page);
        AdvancedVideoPage advanced = page.gameObject.With<AdvancedVideoPage>(a =>
        {
            a.SoftenToggle = Toggle(buttons, "soften");
            a.VignetteToggle = Toggle(buttons, "vignette");
            a.BlurEdgesToggle = Toggle(buttons, "blur_edges");
            // The color scheme runs from 1 to 1 with wrap on, a single value as built.
            a.ColorSchemeNumeric = Numeric(buttons, "color_scheme", 1, 1, 1, true);
            // 50 to 110 in steps of 5 gives 13 values: 50, 55, …, 110.
            a.FieldOfViewNumeric = Numeric(buttons, "field_of_view", 50, 110, 5);
        });
        page.InitialSelection = advanced.SoftenToggle.gameObject;
        Button(buttons, "restore_defaults", advanced.RestoreDefaults);
        Back(buttons, menu);
    }

    private static void BuildControls(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "controls", "options", out MenuPage page);
        ControlsPage controls = page.gameObject.With<ControlsPage>(c =>
        {
            // Sensitivity runs 1 to 10, ten values.
            c.LookSensitivityNumeric = Numeric(buttons, "look_sensitivity", 1, 10);
            c.InvertLookYToggle = Toggle(buttons, "invert_look");
        });
        page.InitialSelection = controls.LookSensitivityNumeric.gameObject;
        Button(buttons, "restore_defaults", controls.RestoreDefaults);
        Back(buttons, menu);
    }

    private static void BuildGameplay(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "gameplay", "options", out MenuPage page);
        GameplayPage gameplay = page.gameObject.With<GameplayPage>(g =>
        {
            g.HeadBobbingToggle = Toggle(buttons, "head_bobbing");
            g.AutoJumpToggle = Toggle(buttons, "auto_jump");
            g.ShowActionsToggle = Toggle(buttons, "show_actions");
            g.SpeedrunnerToggle = Toggle(buttons, "speedrunner");
            g.DrunkSound = Build.Clip("drunk", 1f);
            g.SoberSound = Build.Clip("sober", 1f);
        });
        page.InitialSelection = gameplay.HeadBobbingToggle.gameObject;
        // The vodka button is built without Control, so it gets no localized label; its caption is
        // the fixed text "o_o?".
        gameplay.VodkaButton = Build.Ui("vodka", buttons).With<Button>();
        // The listener is added by hand because Button would also add a label with key
        // "button.vodka".
        gameplay.VodkaButton.onClick.AddListener(gameplay.Vodka);
        Build.Text("caption", gameplay.VodkaButton.transform, "o_o?");
        Button(buttons, "restore_defaults", gameplay.RestoreDefaults);
        Back(buttons, menu);
    }

    /// <summary>
    /// One toggle a language, named as the language and grouped; they stay in the page itself,
    /// where the page finds them when it starts.
    /// </summary>
    private static void BuildLanguage(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "language", "options", out MenuPage page);
        Transform languages = Build.Ui("languages", page.transform).transform;
        ToggleGroup group = languages.gameObject.With<ToggleGroup>();
        foreach (var language in new[] { ("English", "English"), ("French", "Français") })
        {
            // Each toggle is named by the first item and labeled with the second as plain text,
            // not a localization key; all join one group.
            Toggle toggle = Build.Ui(language.Item1, languages).With<Toggle>(t => t.group = group);
            Build.Text("label", toggle.transform, language.Item2);
            // Only the first toggle, English, becomes the initial selection.
            if (page.InitialSelection == null) page.InitialSelection = toggle.gameObject;
        }
        page.gameObject.With<LanguagePage>();
        Back(buttons, menu);
    }

    private static void BuildCredits(Transform pages, GameMenu menu)
    {
        Transform buttons = Page(pages, "credits", "options", out MenuPage page);
        string[] rows = { "credits.design", "credits.music", "credits.art", "credits.thanks" };
        GameObject list = Build.Ui("list", page.transform);
        ((RectTransform)list.transform).sizeDelta = new Vector2(800f, 40f * rows.Length);
        list.With<VerticalLayoutGroup>();
        foreach (string row in rows) Build.Label("row", list.transform, row);
        list.With<CreditsScroller>(c => c.Speed = 40f);
        // Back is built with Button so its object can be the initial selection.
        page.InitialSelection = Button(buttons, "back", menu.GoBack).gameObject;
    }

    /// <summary>The pause page and the level summary share their layout and script.</summary>
    private static void BuildPauseOrSummary(Transform pages, GameMenu menu, string id)
    {
        Transform buttons = Page(pages, id, string.Empty, out MenuPage page);
        Transform stats = Build.Ui("stats", page.transform).transform;
        // Stat makes a row named after the stat under "stats", labeled "label." plus the name, and
        // returns its empty value text.
        Text Stat(string name)
        {
            Transform row = Build.Ui(name, stats).transform;
            Build.Label("label", row, "label." + name);
            return Build.Text("value", row, string.Empty);
        }
        PauseOrSummaryPage pauseOrSummary = page.gameObject.With<PauseOrSummaryPage>(p =>
        {
            p.LevelText = Stat("level");
            p.TimeText = Stat("time");
            p.ActionsText = Stat("actions");
            p.DeathsText = Stat("deaths");
            p.SpeedrunTimeText = Stat("speedrun_time");
            // SpeedrunTime is the value text's parent, the whole "speedrun_time" row, so it covers
            // label and value together.
            p.SpeedrunTime = p.SpeedrunTimeText.transform.parent.gameObject;
            // Only the summary gets the perfect seal and its sound; on the pause page both stay
            // unset.
            if (id == "summary")
            {
                p.PerfectSeal = Build.Label("perfect_seal", page.transform, "label.perfect").gameObject;
                p.PerfectSound = Build.Clip("perfect", 2f);
            }
        });
        if (id == "pause")
        {
            // Pause order: resume, options, retry, quit.
            page.InitialSelection = Button(buttons, "resume", pauseOrSummary.Resume).gameObject;
            Button(buttons, "options", () => menu.ChangePage("options"));
        }
        else
        {
            // Summary order: next level, retry, quit.
            page.InitialSelection = Button(buttons, "next_level", pauseOrSummary.GoToNextLevel).gameObject;
        }
        Button(buttons, "retry", pauseOrSummary.Retry);
        Button(buttons, "quit", pauseOrSummary.Quit);
    }
}
