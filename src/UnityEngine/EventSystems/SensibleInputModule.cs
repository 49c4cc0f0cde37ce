using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public delegate void SensibleInputModuleScrollEventHandler(GameObject target, Vector2 direction);

    [AddComponentMenu("Event/Sensible Input Module")]
    public class SensibleInputModule : PointerInputModule
    {
        private static SensibleInputModule _instance;

        /// <summary>
        /// The minimum amount a gamepad axis needs to be deflected before scrolling is registered.
        /// The same tilt is required to initiate any continued repeated scrolling.
        /// </summary>
        private const float NAV_TILT_THRESHOLD = 0.35f;

        private float _lastNavActionTime;
        private bool _isRepeating;
        private Vector2 _navVector;
        private float _prevNavAbsX;
        private float _prevNavAbsY;

        public event SensibleInputModuleScrollEventHandler Scrolled;

        /// <summary>
        /// The delay between one "scroll" event firing and the next.
        /// </summary>
        [SerializeField]
        private float _navRepeatDelay = 0.5f;

        /// <summary>
        /// The number of times per second during continuous scrolling in which "scroll" events will be fired.
        /// </summary>
        [SerializeField]
        private float _navRepeatRate = 5f;

        protected SensibleInputModule()
        {
        }

        public static SensibleInputModule Instance
        {
            get { return _instance; }
        }

        protected override void Awake()
        {
            // The last module to wake becomes the instance.
            _instance = this;
        }

        protected override void Start()
        {
        }

        public override void UpdateModule()
        {
        }

        public override bool IsModuleSupported()
        {
            return true;
        }

        /// <summary>
        /// Besides the base check, the module only takes over when A, B or Pause was pressed or
        /// either left stick axis is nonzero.
        /// </summary>
        public override bool ShouldActivateModule()
        {
            if (!base.ShouldActivateModule())
            {
                return false;
            }

            bool shouldActivate = GamepadManager.Instance.WasButtonPressed(GamepadButton.A);
            shouldActivate |= GamepadManager.Instance.WasButtonPressed(GamepadButton.B);
            shouldActivate |= GamepadManager.Instance.WasButtonPressed(GamepadButton.Pause);
            shouldActivate |= (GamepadManager.Instance.GetAnalog(GamepadAnalog.LeftStickX) != 0f);
            shouldActivate |= (GamepadManager.Instance.GetAnalog(GamepadAnalog.LeftStickY) != 0f);
            return shouldActivate;
        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            // Keeps the current selection if there is one, otherwise falls back to the first
            // selected object, so the gamepad always starts with something focused.
            var toSelect = base.eventSystem.currentSelectedGameObject;
            if (toSelect == null)
            {
                toSelect = base.eventSystem.firstSelectedGameObject;
            }

            base.eventSystem.SetSelectedGameObject(toSelect, this.GetBaseEventData());
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            ClearSelection();
        }

        public override void Process()
        {
            // Order matters: an update handler that uses the event blocks both move and submit for
            // this frame, and a used move blocks submit.
            bool usedEvent = SendUpdateEventToSelectedObject();
            if (base.eventSystem.sendNavigationEvents)
            {
                if (!usedEvent)
                    usedEvent |= SendMoveEventToSelectedObject();

                if (!usedEvent)
                    SendSubmitEventToSelectedObject();
            }

            ProcessMouseEvent();
        }

        /// <summary>
        /// Calculate and send a submit event to the current selected object.
        /// </summary>
        /// <returns>If the submit event was used by the selected object.</returns>
        private bool SendSubmitEventToSelectedObject()
        {
            if (base.eventSystem.currentSelectedGameObject == null)
                return false;

            BaseEventData data = GetBaseEventData();
            // A and B are checked separately, so pressing both in one frame sends both submit and
            // cancel.
            if (GamepadManager.Instance.WasButtonPressed(GamepadButton.A))
                ExecuteEvents.Execute(base.eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);

            if (GamepadManager.Instance.WasButtonPressed(GamepadButton.B))
                ExecuteEvents.Execute(base.eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);

            return data.used;
        }

        /// <summary>
        /// Determine if a move event should be processed.
        /// </summary>
        /// <param name="time">Time of the move.</param>
        /// <returns>If the move event should be processed.</returns>
        private bool AllowMoveEventProcessing(float time)
        {
            bool allow = false;
            // Stick X and D-pad are summed, so pushing both the same way gives 2 before
            // normalizing. The Y stick is negated because its sign runs opposite to the D-pad's
            // up.
            _navVector.x = GamepadManager.Instance.GetAnalog(GamepadAnalog.LeftStickX)
                + (GamepadManager.Instance.IsButtonDown(GamepadButton.DPadRight) ? 1 : 0)
                - (GamepadManager.Instance.IsButtonDown(GamepadButton.DPadLeft) ? 1 : 0);
            _navVector.y = -GamepadManager.Instance.GetAnalog(GamepadAnalog.LeftStickY)
                + (GamepadManager.Instance.IsButtonDown(GamepadButton.DPadUp) ? 1 : 0)
                - (GamepadManager.Instance.IsButtonDown(GamepadButton.DPadDown) ? 1 : 0);
            // The threshold test takes the tilt itself, so a slight touch or drift does not
            // navigate. Normalizing after it makes diagonal or summed input unit length for the
            // move. A zero vector stays zero and counts as untilted.
            float navAbsX = Mathf.Abs(_navVector.x);
            float navAbsY = Mathf.Abs(_navVector.y);
            _navVector.Normalize();

            bool isXTilted = navAbsX >= NAV_TILT_THRESHOLD;
            bool isYTilted = navAbsY >= NAV_TILT_THRESHOLD;
            bool isNavTilted = isXTilted || isYTilted;

            // Uses the previous frame's absolute values, so a fresh tilt (not tilted last frame)
            // fires at once without waiting for any delay.
            bool isPrevNavTilted = _prevNavAbsX >= NAV_TILT_THRESHOLD
                || _prevNavAbsY >= NAV_TILT_THRESHOLD;

            // Repeating mode fires every 1/_navRepeatRate seconds, e.g. 0.2 s at rate 5. Releasing
            // below the threshold on both axes leaves the mode.
            if (_isRepeating)
            {
                if (isNavTilted)
                {
                    if (time - _lastNavActionTime >= (1f / _navRepeatRate))
                    {
                        allow = true;
                    }
                }
                else
                {
                    _isRepeating = false;
                }
            }
            else
            {
                if (isNavTilted)
                {
                    if (!isPrevNavTilted)
                    {
                        allow = true;
                    }
                    else if (time - _lastNavActionTime >= _navRepeatDelay)
                    {
                        allow = true;
                        _isRepeating = true;
                    }
                }
            }

            // Stored on every call, including calls that don't fire, so the edge test next frame
            // sees this frame's input.
            _prevNavAbsX = navAbsX;
            _prevNavAbsY = navAbsY;

            if (allow)
            {
                // The timestamp only advances on a fired move, so both the delay and the rate are
                // measured from the last real scroll.
                _lastNavActionTime = time;
                if (Scrolled != null)
                {
                    Scrolled(base.eventSystem.currentSelectedGameObject, _navVector);
                }
            }

            return allow;
        }

        /// <summary>
        /// Calculate and send a move event to the current selected object.
        /// </summary>
        /// <returns>If the move event was used by the selected object.</returns>
        private bool SendMoveEventToSelectedObject()
        {
            // Unscaled time keeps menu repeat working while the game is paused with timeScale at
            // zero.
            float time = Time.unscaledTime;

            if (!AllowMoveEventProcessing(time))
                return false;

            // The 0.6 dead zone is applied to the normalized vector, so a weak component on one
            // axis of a diagonal can be dropped from the move direction.
            AxisEventData data = GetAxisEventData(_navVector.x, _navVector.y, 0.6f);
            // Scrolled has already fired by this point even when no move event is sent.
            if (!Mathf.Approximately(data.moveVector.x, 0f)
                || !Mathf.Approximately(data.moveVector.y, 0f))
            {
                ExecuteEvents.Execute(base.eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
            }
            return data.used;
        }

        /// <summary>
        /// Process the current mouse press.
        /// </summary>
        private void ProcessMouseEvent()
        {
        }

        private static bool UseMouse(bool pressed, bool released, PointerEventData pointerData)
        {
            return false;
        }

        /// <summary>
        /// Calculate and send an update event to all handlers.
        /// </summary>
        /// <returns>If the update event was used by the selected object.</returns>
        private bool SendUpdateEventToSelectedObject()
        {
            if (base.eventSystem.currentSelectedGameObject == null)
                return false;

            var data = GetBaseEventData();
            ExecuteEvents.Execute(base.eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        /// <summary>
        /// Process the current mouse press.
        /// </summary>
        private void ProcessMousePress(MouseButtonEventData data)
        {
        }
    }
}
