/*
 * Opens a terminal while it is focused and no pulse is traveling; once it is open past
 * ActivationOpennessThreshold, activation sends a pulse into the cap wire at the terminal's
 * position. All terminals share static state. The list of registered dispatches makes the whole
 * network busy, and the activating terminal is remembered so that it receives Success when the
 * last dispatch unregisters with success. While the network is busy no terminal can open or
 * activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void TerminalActivatedHandler(Terminal terminal, bool ignoreFocus);

public delegate void TerminalSuccessHandler(Terminal terminal, bool ignoreFocus);

public class Terminal : MonoBehaviour
{
    /// <summary>
    /// The global set of all existing "traveling" dispatches.
    /// </summary>
    private static List<object> _dispatches = new List<object>();

    /// <summary>
    /// Keeps track of the Terminal that activated the current dispatch.
    /// </summary>
    private static Terminal _currentBusyTerminal;

    /// <summary>
    /// Keeps track of the ignoreFocus associated with this dispatch.
    /// </summary>
    private static bool _currentBusyTerminalIgnoreFocus;

    public event TerminalActivatedHandler Activated;

    public event TerminalSuccessHandler Success;

    private Wire _targetWire;
    private Animation _animation;
    private AnimationState _openingAnim;
    private AnimationState _openAnim;
    private float _openness;

    public float OpenTime;
    public float CloseTime;
    public float ActivationOpennessThreshold;
    [System.NonSerialized]
    public bool IsFocused;

    public AudioClip OpeningSound;
    public AudioClip ClosingSound;

    /// <summary>
    /// Reads back the opening clip's time, which Update sets from _openness on every frame.
    /// </summary>
    public float Openness { get { return Mathf.Clamp01(_openingAnim.normalizedTime); } }

    public static bool IsNetworkBusy { get { return _dispatches.Count > 0; } }

    #region Engine Functions

    private void Awake()
    {
        _animation = GetComponent<Animation>();
        _openingAnim = _animation["terminal_opening"];
        _openAnim = _animation["terminal_open"];

        // With speed zero the opening clip does not advance by itself, so Update moves it by
        // setting normalizedTime.
        _openingAnim.normalizedSpeed = 0f;
        _openAnim.normalizedSpeed = 1f;

        foreach (var wire in GameObject.FindObjectsOfType<Wire>())
        {
            // The terminal's entry is a cap wire in the same dimension within 0.01 units. If none
            // is found, Activate does nothing.
            if (
                DimensionUtils.GetDimension(wire) == DimensionUtils.GetDimension(this)
                && wire.Shape == PipeShape.Cap
                && Vector3.Distance(wire.transform.position, this.transform.position) <= 0.01f)
            {
                _targetWire = wire;
                break;
            }
        }
    }

    #endregion

    #region Dispatch Methods

    /// <summary>
    /// Registers a crap-ass array of objects that have specific behaviors in order to determine
    /// when the Terminal is "done" waiting.
    /// </summary>
    public static void RegisterDispatch(object dispatch)
    {
        _dispatches.Add(dispatch);
    }

    public static void UnregisterDispatch(object dispatch, bool success)
    {
        // Success fires only when the last dispatch leaves with success true. For example, with
        // two pulses out, the first removal does nothing and the second one decides.
        _dispatches.Remove(dispatch);

        if (_dispatches.Count == 0)
        {
            if (success)
            {
                if (_currentBusyTerminal != null && _currentBusyTerminal.Success != null)
                {
                    _currentBusyTerminal.Success(_currentBusyTerminal, _currentBusyTerminalIgnoreFocus);
                }
            }

            ClearDispatches();
        }
    }

    public static void ClearDispatches()
    {
        _dispatches.Clear();
        // Also resets Pulse.Generation and forgets the busy terminal, so the next activation
        // starts from a clean state.
        Pulse.Generation = 0;
        _currentBusyTerminal = null;
    }

    #endregion

    public void Activate(bool ignoreFocus = false)
    {
        if (_targetWire == null || IsNetworkBusy)
        {
            return;
        }

        // ignoreFocus skips the openness requirement, so code can activate a terminal that is
        // closed.
        if (!ignoreFocus && _openness < this.ActivationOpennessThreshold)
        {
            return;
        }

        StopAllCoroutines();
        StartCoroutine("ActivateAsync", ignoreFocus);
    }

    private IEnumerator ActivateAsync(bool ignoreFocus)
    {
        if (this.Activated != null)
        {
            this.Activated(this, ignoreFocus);
        }

        var pulsePrefab = Resources.Load<GameObject>("pulse");
        var pulseGo = Instantiate(pulsePrefab, this.transform.position, Quaternion.identity)
            as GameObject;
        var pulse = pulseGo.GetComponent<Pulse>();

        // Instantiate appends "(Clone)" to the name, and copying the prefab name back removes it.
        pulse.name = pulsePrefab.name;

        DimensionUtils.SetDimension(pulse, DimensionUtils.GetDimension(this), true);

        // The busy terminal is set before the pulse is registered and handed to the wire, so any
        // unregister that follows already reports to this terminal.
        _currentBusyTerminal = this;
        _currentBusyTerminalIgnoreFocus = ignoreFocus;

        RegisterDispatch(pulse);

        _targetWire.AcceptIncomingPulse(pulse, _targetWire.transform.forward, 0f);

        yield break;
    }

    private void Update()
    {
        float target = 0f;

        if (IsFocused && !IsNetworkBusy)
        {
            // For example, an OpenTime of 0.5 and a 0.1 s frame move openness by 0.2, so opening
            // fully takes five such frames.
            target = Mathf.Clamp01(_openness + Time.deltaTime / this.OpenTime);
        }
        else
        {
            target = Mathf.Clamp01(_openness - Time.deltaTime / this.CloseTime);
        }

        // The crossfade to the open clip fires only on the frame that openness reaches 1, and the
        // crossfade back fires only on the frame it drops below 1.
        if (target >= 1f && _openness < 1f)
        {
            _animation.CrossFade(_openAnim.name, 0.2f);
        }
        else if (target < 1f && _openness >= 1f)
        {
            _animation.CrossFade(_openingAnim.name, 0.2f);
        }

        // Sounds play only when openness crosses a threshold: the opening sound when it passes 0.2
        // going up, and the closing sound when it passes 0.8 going down.
        if (target > 0.2f && _openness <= 0.2f)
        {
            AudioSource.PlayClipAtPoint(this.OpeningSound, this.transform.position, 1f);
        }
        else if (target <= 0.8f && _openness > 0.8f)
        {
            AudioSource.PlayClipAtPoint(this.ClosingSound, this.transform.position, 1f);
        }

        _openness = target;
        _openingAnim.normalizedTime = _openness;
    }
}
