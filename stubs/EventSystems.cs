// Stand-in for the engine's event system (UnityEngine.EventSystems): one current event system
// keeps the selection and, each frame, runs its input module; events are sent to the handlers on
// the selected object.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public interface IUpdateSelectedHandler : IEventSystemHandler
    {
        void OnUpdateSelected(BaseEventData eventData);
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, where Unity's event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }

        public bool used { get; private set; }

        public void Use() => used = true;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 moveVector;
        public MoveDirection moveDir = MoveDirection.None;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        internal bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Enabled = new List<EventSystem>();
        private GameObject _selected;
        private bool _moduleActive;

        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;

        /// <summary>The most recently enabled event system that is still enabled.</summary>
        public static EventSystem current => Enabled.LastOrDefault();

        public GameObject currentSelectedGameObject => _selected;

        /// <summary>
        /// Both overloads only store the object, and the second ignores its event data; Unity also
        /// sends a deselect event to the old selection and a select event to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => _selected = selected;

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => _selected = selected;

        internal static void Reset() => Enabled.Clear();

        protected override void OnEnable() => Enabled.Add(this);

        protected override void OnDisable()
        {
            Enabled.Remove(this);
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (_moduleActive && module != null) module.DeactivateModule();
            _moduleActive = false;
        }

        /// <summary>Activates the input module when none is active, otherwise lets it process.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module == null || !module.isActiveAndEnabled || !module.IsModuleSupported()) return;
            module.UpdateModule();
            if (!_moduleActive)
            {
                module.ActivateModule();
                _moduleActive = true;
                return;
            }
            module.Process();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual void UpdateModule() { }
        public abstract void Process();

        protected virtual BaseEventData GetBaseEventData() => new BaseEventData(eventSystem);

        /// <summary>The move direction is the larger axis once the input passes the dead zone.</summary>
        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var data = new AxisEventData(eventSystem) { moveVector = new Vector2(x, y) };
            if (data.moveVector.sqrMagnitude >= moveDeadZone * moveDeadZone)
            {
                if (System.Math.Abs(x) > System.Math.Abs(y)) data.moveDir = x > 0f ? MoveDirection.Right : MoveDirection.Left;
                else data.moveDir = y > 0f ? MoveDirection.Up : MoveDirection.Down;
            }
            return data;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        protected class MouseButtonEventData { }

        protected void ClearSelection() => eventSystem?.SetSelectedGameObject(null, GetBaseEventData());
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler => (h, d) => h.OnCancel(d);
        public static EventFunction<IMoveHandler> moveHandler => (h, d) => h.OnMove((AxisEventData)d);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler => (h, d) => h.OnUpdateSelected(d);

        /// <summary>Calls the function on each active handler of the target; false when there is none.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
            foreach (T handler in handlers) functor(handler, eventData);
            return handlers.Length > 0;
        }
    }
}
