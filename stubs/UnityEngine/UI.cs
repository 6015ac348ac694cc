// Part of the Unity stand-in (see Engine.cs): the UI widgets the scripts use from UnityEngine.UI,
// UnityEngine.EventSystems and TextMeshPro, holding their values as the scripts set and read them.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Slider : Behaviour
    {
        public float value { get; set; }
    }

    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override Component Clone()
        {
            Button copy = (Button)base.Clone();
            copy.onClick = new ButtonClickedEvent();
            return copy;
        }

        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);
            public void RemoveAllListeners() => listeners.Clear();

            public void Invoke()
            {
                foreach (Action call in listeners.ToList())
                {
                    call();
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Behaviour
    {
        static TMP_InputField focused;
        Graphic placeholderGraphic;

        public string text { get; set; } = "";

        /// <summary>The hint text, on a child named Placeholder.</summary>
        public Graphic placeholder
        {
            // The placeholder is looked up once, on first read, as the TMP_Text of a child named
            // Placeholder; TextMeshPro's TMP_InputField returns whatever Graphic was assigned to
            // it and does not search by name.
            get => placeholderGraphic ?? (placeholderGraphic = transform.Find("Placeholder").GetComponent<TMP_Text>());
            set => placeholderGraphic = value;
        }

        public bool isFocused => focused == this;

        public void Select() => focused = this;

        internal override Component Clone()
        {
            TMP_InputField copy = (TMP_InputField)base.Clone();
            copy.placeholderGraphic = null;
            return copy;
        }
    }

    public class TMP_Dropdown : Behaviour
    {
        int current;

        public List<OptionData> options { get; private set; } = new List<OptionData>();

        /// <summary>With a placeholder the value may be -1: nothing chosen yet.</summary>
        public Graphic placeholder { get; set; }

        /// <summary>Shows the chosen option's text.</summary>
        public TMP_Text captionText { get; private set; } = new TMP_Text();

        public int value
        {
            get => current;
            set
            {
                // Setting value raises no event here, while TMP_Dropdown invokes onValueChanged
                // when the value changes.
                current = Math.Max(placeholder != null ? -1 : 0, Math.Min(value, options.Count - 1));
                RefreshShownValue();
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> texts)
        {
            options.AddRange(texts.Select(t => new OptionData(t)));
            RefreshShownValue();
        }

        public void RefreshShownValue() => captionText.text = current >= 0 && current < options.Count ? options[current].text : "";

        internal override Component Clone()
        {
            TMP_Dropdown copy = (TMP_Dropdown)base.Clone();
            copy.options = options.Select(o => new OptionData(o.text)).ToList();
            copy.captionText = new TMP_Text { text = captionText.text };
            return copy;
        }

        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }
    }
}
