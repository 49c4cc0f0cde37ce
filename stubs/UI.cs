// Stand-in for the engine's UI (UnityEngine.UI, UnityEngine.Events): texts and images keep their
// values; selectables navigate to their neighbours; buttons click and toggles flip on submit; a
// toggle group keeps one toggle on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray()) listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in _listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        public bool interactable = true;

        /// <summary>Interactable itself and under no group that forbids interaction.</summary>
        public bool IsInteractable() => interactable && GetComponentsInParent<CanvasGroup>().All(g => g.interactable);

        /// <summary>Moves the selection to the next (down) or previous (up) active, interactable sibling.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            // Only Up and Down move the selection here, and only along sibling order under the
            // same parent; Unity's automatic navigation picks the nearest selectable by on-screen
            // position in all four directions.
            int step = eventData.moveDir == MoveDirection.Down ? 1 : eventData.moveDir == MoveDirection.Up ? -1 : 0;
            Transform parent = transform.parent;
            if (step == 0 || parent == null || EventSystem.current == null) return;
            for (int i = transform.GetSiblingIndex() + step; i >= 0 && i < parent.childCount; i += step)
            {
                Selectable next = parent.GetChild(i).GetComponent<Selectable>();
                if (next != null && next.IsActive() && next.IsInteractable())
                {
                    EventSystem.current.SetSelectedGameObject(next.gameObject, eventData);
                    return;
                }
            }
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, ISubmitHandler
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }

        private bool _isOn;
        private ToggleGroup _group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                _group?.Toggles.Remove(this);
                _group = value;
                _group?.Toggles.Add(this);
            }
        }

        /// <summary>Setting a new value raises onValueChanged; turning on turns the group's others off first.</summary>
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (value && _group != null) _group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            // Submitting a toggle that is on and in a group leaves it on, as Unity does when the
            // group's allowSwitchOff is false; this stub's ToggleGroup has no such option.
            if (_isOn && _group != null) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> Toggles = new List<Toggle>();

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in Toggles.ToArray())
            {
                if (other != toggle) other.isOn = false;
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
        public float spacing;
    }
}
