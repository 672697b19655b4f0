// Stand-in for UnityEngine.UI, UnityEngine.Events, TMPro and the few names of
// UnityEngine.EventSystems and UnityEngine.InputSystem the scripts name: state and events only,
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) => this.name = name;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Persistent listeners are the ones a scene wires (copied by Instantiate, kept by
    // RemoveAllListeners); runtime listeners are the ones added by AddListener.
    public abstract class UnityEventBase
    {
        internal List<(Object target, Delegate call)> persistent = new List<(Object, Delegate)>();
        internal List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() => runtime.Clear();

        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.persistent = persistent.Select(p => ((Object)Object.MapValue(p.target, map), p.call)).ToList();
            return copy;
        }

        protected void InvokeAll(Action<Object, Delegate> persistentCall, Action<Delegate> runtimeCall)
        {
            foreach (var p in persistent.ToList()) persistentCall(p.target, p.call);
            foreach (Delegate d in runtime.ToList()) runtimeCall(d);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void AddPersistentListener<T>(T target, Action<T> call) where T : Object => persistent.Add((target, (Action<Object>)(o => call((T)o))));
        public void Invoke() => InvokeAll((t, d) => ((Action<Object>)d)(t), d => ((UnityAction)d)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void AddPersistentListener<T>(T target, Action<T, T0> call) where T : Object => persistent.Add((target, (Action<Object, T0>)((o, v) => call((T)o, v))));
        public void Invoke(T0 arg) => InvokeAll((t, d) => ((Action<Object, T0>)d)(t, arg), d => ((UnityAction<T0>)d)(arg));
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Has no members here, unlike the Input System's Keyboard, which offers Keyboard.current and a
    /// control for each key.
    /// </summary>
    public class Keyboard
    {
    }
}

namespace UnityEngine.UI
{
    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        [SerializeField] float m_Value;

        public float value
        {
            get => m_Value;
            // Setting value only clamps it to minValue and maxValue and raises no event. Unity's
            // Slider also rounds when wholeNumbers is set and invokes onValueChanged on a change.
            set => m_Value = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        static TMP_InputField focused;
        [SerializeField] string m_Text = "";
        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public int caretPosition;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (value == m_Text) return;
                m_Text = value;
                if (textComponent) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused => focused == this;
        public void ActivateInputField() => focused = this;

        public void DeactivateInputField()
        {
            if (focused == this) focused = null;
        }

        internal static void Type(char c)
        {
            if (focused && focused.gameObject.activeInHierarchy && focused.interactable) focused.text += c;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// A plain field with no clamping and no onValueChanged. TMP_Dropdown's value property
        /// clamps to its options and invokes onValueChanged when the value changes.
        /// </summary>
        public int value;
    }
}
