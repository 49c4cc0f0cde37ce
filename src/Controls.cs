/*
 * Reads the gamepad once per frame and publishes the result through static properties, so any
 * script can query input without a reference to this component. Update fills the movement and look
 * axes first and then the button presses for that frame. Start caches the controls config, which
 * UpdateAxes needs. ToggleDrunk switches look smoothing on or off for every reader.
 */
using UnityEngine;

public class Controls : MonoBehaviour {
    /// <summary>
    /// Read only when ToggleDrunk turns smoothing on, so changing it while drunk has no effect
    /// until the next toggle.
    /// </summary>
    public static float DrunkSmoothingStrength = 0.3f;

    private static bool _isDrunk;

    private static Vector3 _movement;
    private static Vector2 _look;
    private static Vector2 _targetLook;
    private static bool _confirmed;
    private static bool _canceled;
    private static bool _jumped;
    private static bool _used;
    private static bool _paused;
    private static float _currentSmoothingStrength;
    private GameControlsConfig _controlsConfig;

    public static Vector3 Movement {
        get {
            return _movement;
        }
    }

    public static Vector2 Look {
        get {
            return _look;
        }
    }

    public static bool Confirmed {
        get {
            return _confirmed;
        }
    }

    public static bool Canceled {
        get {
            return _canceled;
        }
    }

    public static bool Jumped {
        get {
            return _jumped;
        }
    }

    public static bool Used {
        get {
            return _used;
        }
    }

    public static bool Paused {
        get {
            return _paused;
        }
    }

    public static float CurrentSmoothingStrength {
        get {
            return _currentSmoothingStrength;
        }
    }

    public static bool IsDrunk {
        get {
            return _isDrunk;
        }
    }

    private void Start () {
        _controlsConfig = Game.Instance.Config.Controls;
    }

    private void Update () {
        UpdateAxes();
        UpdateActions();
    }

    public static void ToggleDrunk () {
        _isDrunk = !_isDrunk;
        _currentSmoothingStrength = _isDrunk ? DrunkSmoothingStrength : 0f;
    }

    private void UpdateAxes () {
        float movementX = GamepadManager.Instance.GetAnalog(GamepadAnalog.LeftStickX);
        float movementZ = -GamepadManager.Instance.GetAnalog(GamepadAnalog.LeftStickY);
        float lookX = GamepadManager.Instance.GetAnalog(GamepadAnalog.RightStickX) * Time.deltaTime;
        float lookY = -GamepadManager.Instance.GetAnalog(GamepadAnalog.RightStickY) * Time.deltaTime; // this one is inverted because I'm weird

        // Look is a per-frame amount: with sensitivity 2, full stick deflection and a 0.016 s
        // frame, lookX = 1 × 0.016 × 150 = 2.4.
        float speedFactor = _controlsConfig.LookSensitivity * 75f;
        lookX *= speedFactor;
        lookY *= speedFactor;

        if (_controlsConfig.InvertLookY) {
            lookY = -lookY;
        }

        _movement.x = movementX;
        _movement.z = movementZ;
        // Normalizing turns any nonzero stick deflection into a unit vector; zero is skipped
        // because it has no direction.
        if (_movement != Vector3.zero) {
            _movement.Normalize();
        }

        if (_currentSmoothingStrength == 0f) {
            _look.x = lookX;
            _look.y = lookY;
        }
        else {
            // Each frame closes the fraction deltaTime/strength of the gap to the new value, for
            // example 0.016/0.3 ≈ 0.053. Lerp clamps t to 1, so a frame longer than the strength
            // snaps straight to the input.
            float t = Time.deltaTime / _currentSmoothingStrength;
            _look.x = Mathf.Lerp(_look.x, lookX, t);
            _look.y = Mathf.Lerp(_look.y, lookY, t);
        }
    }

    private void UpdateActions () {
        // Confirmed and Jumped both come from the A button, so one press sets both in the same
        // frame.
        _confirmed = GamepadManager.Instance.WasButtonPressed(GamepadButton.A);
        _canceled = GamepadManager.Instance.WasButtonPressed(GamepadButton.B);
        _jumped = GamepadManager.Instance.WasButtonPressed(GamepadButton.A);
        _used = GamepadManager.Instance.WasButtonPressed(GamepadButton.X);
        _paused = GamepadManager.Instance.WasButtonPressed(GamepadButton.Pause);
    }
}
