// Stand-in for Unity's UI, events and event system: Text, Image, Button, Slider, UnityEvent, EventSystem.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Clone();
        internal static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToList()) Safe(() => c()); }
        internal override UnityEventBase Clone() { var e = (UnityEvent)MemberwiseClone(); e.calls = calls.ToList(); return e; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToList()) Safe(() => c(arg0)); }
        internal override UnityEventBase Clone() { var e = (UnityEvent<T0>)MemberwiseClone(); e.calls = calls.ToList(); return e; }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem live, fallback;
        /// <summary>
        /// With no live EventSystem this hands out a spare one, whereas Unity gives null.
        /// </summary>
        public static EventSystem current => Alive(live) ? live : fallback ?? (fallback = new EventSystem());
        internal static void Reset() => live = null;
        void OnEnable() => live = this;
        public bool IsPointerOverGameObject(int pointerId)
        {
            if (Input.touchCount == 0) return false;
            var p = Input.GetTouch(0).position;
            // Only active, interactable Buttons count here. Unity's check hits any UI graphic that
            // is a raycast target.
            return Engine.behaviours.OfType<UI.Button>().Any(b => !b.dead && b.isActiveAndEnabled && b.interactable && b.transform is RectTransform rt && Host.ScreenRect(rt).Contains(p));
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float min, max = 1, val;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public bool wholeNumbers { get; set; }
        public float minValue { get => min; set { min = value; Set(val, true); } }
        public float maxValue { get => max; set { max = value; Set(val, true); } }
        public float value { get => val; set => Set(value, true); }
        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, Math.Min(min, max), Math.Max(min, max));
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == val) return;
            val = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }
}
