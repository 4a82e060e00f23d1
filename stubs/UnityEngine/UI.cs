// Stand-in for the Unity engine: Canvas and the UI components (hold their values; buttons, toggles and sliders call listeners).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing here; Unity recomputes the layout of every canvas that needs it.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static readonly Material DefaultMaterial = new Material { name = "Default UI Material" };
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        internal float CanvasAlpha = 1f;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material is null ? DefaultMaterial : m_Material; set => m_Material = value; }
        public RectTransform rectTransform => (RectTransform)transform;

        // The engine fades the canvas renderer's alpha (not color); the stand-in sets the target at once.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => CanvasAlpha = alpha;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] Color m_NormalColor, m_DisabledColor;
        [SerializeField] float m_FadeDuration;
        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }
        internal static ColorBlock Default => new ColorBlock { m_NormalColor = Color.white, m_DisabledColor = new Color(0.784f, 0.784f, 0.784f, 0.502f), m_FadeDuration = 0.1f };
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.Default;
        [SerializeField] Image m_Image;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Image image { get => m_Image; set => m_Image = value; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // What a click does: the event system selects the button, and the listeners run if it is active, enabled and interactable.
        public void Press()
        {
            if (EventSystem.current != null) EventSystem.current.currentSelectedGameObject = gameObject;
            if (ActiveAndEnabled && interactable) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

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
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float value
        {
            get => m_Value;
            set
            {
                // Nothing clamps the value here; Unity's Slider keeps it between minValue and
                // maxValue, 0 and 1 by default, and rounds it when wholeNumbers is set.
                if (m_Value == value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        /// <summary>
        /// The scaler holds its settings but scales no canvas here, unlike Unity's.
        /// </summary>
        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace { }
}
