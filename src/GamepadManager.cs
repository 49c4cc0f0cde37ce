/*
 * Polls up to ten joysticks each frame and turns their raw Unity buttons and axes into one fixed
 * button and analog layout per pad. Update keeps last frame's snapshot, makes a fresh one for
 * every slot, picks a profile for each device whose name changed, then reads that pad and applies
 * the dead zone. The query methods read only these snapshots: per-pad ones by slot index, the
 * others by OR-ing or summing over the connected pads. Comparing the current and previous
 * snapshots gives press edges, so every query reflects the latest Update.
 */
using System;
using UnityEngine;

/// <summary>
/// Values run 0..N-1; the second names of a value are the ones some callers read it under.
/// </summary>
public enum GamepadButton
{
    A,
    B,
    X,
    Y,
    LB,
    LeftShoulder = LB,
    RB,
    RightShoulder = RB,
    Back,
    Start,
    Pause = Start,
    DPadUp,
    DPadDown,
    DPadLeft,
    DPadRight,
    LeftStick
}

public enum GamepadAnalog
{
    LeftStickHorizontal,
    LeftStickX = LeftStickHorizontal,
    LeftStickVertical,
    LeftStickY = LeftStickVertical,
    RightStickHorizontal,
    RightStickX = RightStickHorizontal,
    RightStickVertical,
    RightStickY = RightStickVertical,
    LTrigger,
    RTrigger
}

public enum GamepadProfile
{
    Shield,
    Xbox360,
    Editor
}

public class GamepadManager : MonoBehaviour
{
    public const int MAX_GAMEPADS = 10;
    /// <summary>
    /// FilterAnalogs zeroes readings whose magnitude is below this: 0.15 becomes 0, while -0.25 is
    /// kept as is.
    /// </summary>
    private const float ANALOG_THRESHOLD = 0.2f;

    private int _numConnectedPads;
    private GamepadSnapshot[] _padSnapshots;
    private GamepadSnapshot[] _prevPadSnapshots;
    /// <summary>
    /// Hash of each slot's upper-cased device name as of the last Update; it starts at 0, and a
    /// different hash triggers profile detection for that slot.
    /// </summary>
    private int[] _deviceNameHashCodes;
    private GamepadProfile[] _padProfiles;

    private static GamepadManager _instance;

    public int NumConnectedGamepads
    {
        get { return _numConnectedPads; }
    }

    public static GamepadManager Instance
    {
        get { return _instance; }
    }

    void Awake() 
    {
        // Only the first GamepadManager to wake becomes Instance; later ones still build their own
        // arrays but are not reachable through Instance.
        if (_instance == null)
        {
            _instance = this;
        }

        _padSnapshots = new GamepadSnapshot[MAX_GAMEPADS];
        _prevPadSnapshots = new GamepadSnapshot[MAX_GAMEPADS];
        _deviceNameHashCodes = new int[MAX_GAMEPADS];
        _padProfiles = new GamepadProfile[MAX_GAMEPADS];
        for (int i = 0; i < MAX_GAMEPADS; i++)
        {
            _padSnapshots[i] = new GamepadSnapshot();
            _prevPadSnapshots[i] = new GamepadSnapshot();
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
            
    void Update() 
    {
        for (int i = 0; i < MAX_GAMEPADS; i++)
        {
            // The previous array takes over last frame's snapshot object, and the slot gets a new
            // all-false, all-zero one, so slots with no device read as released and centered.
            _prevPadSnapshots[i] = _padSnapshots[i];
            _padSnapshots[i] = new GamepadSnapshot();
        }

        string[] deviceNames = Input.GetJoystickNames();
        _numConnectedPads = deviceNames.Length;

        for (int i = 0; i < deviceNames.Length; i++)
        {
            string deviceName = deviceNames[i].ToUpperInvariant();
            int deviceNameHashCode = deviceName.GetHashCode();

            // Detection runs only when the name in this slot changes, so a pad is classified again
            // when a different device appears in the same slot.
            if (deviceNameHashCode != _deviceNameHashCodes[i])
            {
                _deviceNameHashCodes[i] = deviceNameHashCode;

                // Names were upper-cased, so these checks ignore case; a name containing any of
                // these four gets the Xbox360 mapping, and every other name gets the Shield
                // mapping.
                if (deviceName.Contains("F710") ||
                    deviceName.Contains("F510") ||
                    deviceName.Contains("F310") || 
                    deviceName.Contains("360"))
                {
                    _padProfiles[i] = GamepadProfile.Xbox360;
                }
                else
                {
                    _padProfiles[i] = GamepadProfile.Shield;
                }
            }
            
            // Reading comes before filtering, so the dead zone acts on this frame's raw axis
            // values.
            ReadGamepadSnapshot(i, _padProfiles[i]);
            FilterAnalogs(i);
        }
    }

    private bool IsJoystickButtonDown(int padIndex, int button)
    {
        int buttonsPerJoystick = 20;
        // Unity numbers joystick key codes in blocks of 20 per joystick, so pad 1, button 3 gives
        // Joystick1Button0 + 23, which is Joystick2Button3.
        KeyCode keyCode = KeyCode.Joystick1Button0 + buttonsPerJoystick * padIndex + button;
        return Input.GetKey(keyCode);
    }

    private float GetJoystickAxis(int padIndex, int axis)
    {
        // Builds an Input Manager axis name, for example pad 0, axis 4 gives "joystick 1 analog
        // 4"; Input.GetAxis raises an error if that name is not defined in the project's input
        // settings.
        return Input.GetAxis("joystick " + (padIndex + 1) + " analog " + axis);
    }

    private void ReadGamepadSnapshot(int padIndex, GamepadProfile profile)
    {
        GamepadSnapshot snapshot = _padSnapshots[padIndex];

        // Both joystick profiles share the face, shoulder, Back and Start button numbers but
        // differ in the left stick click button and in which axes carry the d-pad, right stick and
        // triggers; a d-pad direction counts as pressed for any nonzero axis value of the matching
        // sign.
        if (profile == GamepadProfile.Shield)
        {
            snapshot.Buttons[(int)GamepadButton.A]      = IsJoystickButtonDown(padIndex, 0);
            snapshot.Buttons[(int)GamepadButton.B]      = IsJoystickButtonDown(padIndex, 1);
            snapshot.Buttons[(int)GamepadButton.X]      = IsJoystickButtonDown(padIndex, 2);
            snapshot.Buttons[(int)GamepadButton.Y]      = IsJoystickButtonDown(padIndex, 3);
            snapshot.Buttons[(int)GamepadButton.LB]     = IsJoystickButtonDown(padIndex, 4);
            snapshot.Buttons[(int)GamepadButton.RB]     = IsJoystickButtonDown(padIndex, 5);
            snapshot.Buttons[(int)GamepadButton.Back]   = IsJoystickButtonDown(padIndex, 8);
            snapshot.Buttons[(int)GamepadButton.Start]  = IsJoystickButtonDown(padIndex, 9);
            snapshot.Buttons[(int)GamepadButton.DPadUp]     = GetJoystickAxis(padIndex, 4) < 0f;
            snapshot.Buttons[(int)GamepadButton.DPadDown]   = GetJoystickAxis(padIndex, 4) > 0f;
            snapshot.Buttons[(int)GamepadButton.DPadRight]  = GetJoystickAxis(padIndex, 5) < 0f;
            snapshot.Buttons[(int)GamepadButton.DPadLeft]   = GetJoystickAxis(padIndex, 5) > 0f;
            snapshot.Buttons[(int)GamepadButton.LeftStick]  = IsJoystickButtonDown(padIndex, 10);

            snapshot.Analogs[(int)GamepadAnalog.LeftStickHorizontal]    = GetJoystickAxis(padIndex, 0);
            snapshot.Analogs[(int)GamepadAnalog.LeftStickVertical]      = GetJoystickAxis(padIndex, 1);
            snapshot.Analogs[(int)GamepadAnalog.RightStickHorizontal]   = GetJoystickAxis(padIndex, 2);
            snapshot.Analogs[(int)GamepadAnalog.RightStickVertical]     = GetJoystickAxis(padIndex, 3);
            snapshot.Analogs[(int)GamepadAnalog.LTrigger]               = GetJoystickAxis(padIndex, 12);
            snapshot.Analogs[(int)GamepadAnalog.RTrigger]               = GetJoystickAxis(padIndex, 11);
        }
        else if (profile == GamepadProfile.Xbox360)
        {
            snapshot.Buttons[(int)GamepadButton.A]      = IsJoystickButtonDown(padIndex, 0);
            snapshot.Buttons[(int)GamepadButton.B]      = IsJoystickButtonDown(padIndex, 1);
            snapshot.Buttons[(int)GamepadButton.X]      = IsJoystickButtonDown(padIndex, 2);
            snapshot.Buttons[(int)GamepadButton.Y]      = IsJoystickButtonDown(padIndex, 3);
            snapshot.Buttons[(int)GamepadButton.LB]     = IsJoystickButtonDown(padIndex, 4);
            snapshot.Buttons[(int)GamepadButton.RB]     = IsJoystickButtonDown(padIndex, 5);
            snapshot.Buttons[(int)GamepadButton.Back]   = IsJoystickButtonDown(padIndex, 8);
            snapshot.Buttons[(int)GamepadButton.Start]  = IsJoystickButtonDown(padIndex, 9);
            snapshot.Buttons[(int)GamepadButton.DPadUp]     = GetJoystickAxis(padIndex, 5) < 0f;
            snapshot.Buttons[(int)GamepadButton.DPadDown]   = GetJoystickAxis(padIndex, 5) > 0f;
            snapshot.Buttons[(int)GamepadButton.DPadRight]  = GetJoystickAxis(padIndex, 6) > 0f;
            snapshot.Buttons[(int)GamepadButton.DPadLeft]   = GetJoystickAxis(padIndex, 6) < 0f;
            snapshot.Buttons[(int)GamepadButton.LeftStick]  = IsJoystickButtonDown(padIndex, 7);

            snapshot.Analogs[(int)GamepadAnalog.LeftStickHorizontal]    = GetJoystickAxis(padIndex, 0);
            snapshot.Analogs[(int)GamepadAnalog.LeftStickVertical]      = GetJoystickAxis(padIndex, 1);
            snapshot.Analogs[(int)GamepadAnalog.RightStickHorizontal]   = GetJoystickAxis(padIndex, 3);
            snapshot.Analogs[(int)GamepadAnalog.RightStickVertical]     = GetJoystickAxis(padIndex, 4);
            snapshot.Analogs[(int)GamepadAnalog.LTrigger]               = GetJoystickAxis(padIndex, 8);
            snapshot.Analogs[(int)GamepadAnalog.RTrigger]               = GetJoystickAxis(padIndex, 9);
        }
        else if (profile == GamepadProfile.Editor)
        {
            // Keyboard and mouse take the pad's place here; Back and Start are never set and stay
            // false, and the right stick and triggers stay 0.
            snapshot.Buttons[(int)GamepadButton.A]      = Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return);
            snapshot.Buttons[(int)GamepadButton.B]      = Input.GetKey(KeyCode.Backspace);
            snapshot.Buttons[(int)GamepadButton.X]      = Input.GetKey(KeyCode.Mouse0);
            snapshot.Buttons[(int)GamepadButton.Y]      = Input.GetKey(KeyCode.Mouse1);
            snapshot.Buttons[(int)GamepadButton.LB]     = Input.GetKey(KeyCode.LeftBracket);
            snapshot.Buttons[(int)GamepadButton.RB]     = Input.GetKey(KeyCode.RightBracket);
            snapshot.Buttons[(int)GamepadButton.LeftStick]  = Input.GetKey(KeyCode.Escape);

            // Each key pair yields -1, 0 or 1: D alone gives 1, A alone gives -1, and both give 0;
            // on the vertical axis W alone gives -1 and S alone gives 1.
            snapshot.Analogs[(int)GamepadAnalog.LeftStickHorizontal]    = (Input.GetKey(KeyCode.D) ? 1 : 0) - (Input.GetKey(KeyCode.A) ? 1 : 0);
            snapshot.Analogs[(int)GamepadAnalog.LeftStickVertical]      = (Input.GetKey(KeyCode.S) ? 1 : 0) - (Input.GetKey(KeyCode.W) ? 1 : 0);
            
            snapshot.Buttons[(int)GamepadButton.DPadUp]     = Input.GetKey(KeyCode.LeftArrow);
            snapshot.Buttons[(int)GamepadButton.DPadDown]   = Input.GetKey(KeyCode.RightArrow);
            snapshot.Buttons[(int)GamepadButton.DPadRight]  = Input.GetKey(KeyCode.UpArrow);
            snapshot.Buttons[(int)GamepadButton.DPadLeft]   = Input.GetKey(KeyCode.DownArrow);
        }
    }

    private void FilterAnalogs(int padIndex)
    {
        GamepadSnapshot snapshot = _padSnapshots[padIndex];

        for (int i = 0; i < snapshot.Analogs.Length; i++)
        {
            // Values below the threshold are cut to zero and larger ones are not rescaled, so a
            // reading jumps from 0 to about 0.2 as it crosses the edge.
            if (Mathf.Abs(snapshot.Analogs[i]) < ANALOG_THRESHOLD)
            {
                snapshot.Analogs[i] = 0f;
            }
        }
    }

    /// <summary>
    /// padIndex must lie in 0..MAX_GAMEPADS-1 or the array access throws; a slot with no device
    /// reads false because Update gives it a fresh snapshot every frame.
    /// </summary>
    public bool IsButtonDown(int padIndex, GamepadButton button)
    {
        return _padSnapshots[padIndex].Buttons[(int)button];
    }

    /// <summary>
    /// True only on the first frame a button is held: it is down now and was up in the previous
    /// snapshot.
    /// </summary>
    public bool WasButtonPressed(int padIndex, GamepadButton button)
    {
        return _padSnapshots[padIndex].Buttons[(int)button] && !_prevPadSnapshots[padIndex].Buttons[(int)button];
    }

    public float GetAnalog(int padIndex, GamepadAnalog analog)
    {
        return _padSnapshots[padIndex].Analogs[(int)analog];
    }

    public bool IsButtonDown(GamepadButton button)
    {
        // Checks only the first _numConnectedPads slots and returns true as soon as any of them
        // has the button down.
        for (int i = 0; i < _numConnectedPads; i++)
        {
            if (IsButtonDown(i, button))
            {
                return true;
            }
        }

        return false;
    }

    public bool WasButtonPressed(GamepadButton button)
    {
        for (int i = 0; i < _numConnectedPads; i++)
        {
            if (WasButtonPressed(i, button))
            {
                return true;
            }
        }

        return false;
    }

    public float GetAnalog(GamepadAnalog analog)
    {
        float val = 0f;
        for (int i = 0; i < _numConnectedPads; i++)
        {
            val += GetAnalog(i, analog);
        }
        // Pads are summed before clamping, so 0.8 and 0.6 give 1.4, clamped to 1, while 0.8 and
        // -0.6 give 0.2.
        val = Mathf.Clamp(val, -1f, 1f);
        return val;
    }

    private class GamepadSnapshot
    {
        public bool[] Buttons;
        public float[] Analogs;

        public GamepadSnapshot()
        {
            // Enum.GetValues lists every named constant, aliases included, so Buttons gets 16
            // slots for values 0..12 and Analogs gets 10 for values 0..5; entries are indexed by
            // enum value and the spare slots stay false or 0.
            Buttons = new bool[Enum.GetValues(typeof(GamepadButton)).Length];
            Analogs = new float[Enum.GetValues(typeof(GamepadAnalog)).Length];
        }
    }
}
