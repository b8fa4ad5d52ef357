// Stand-in for UnityEngine.UI: widgets keep their values and fire their events when set from code; nothing is drawn or laid out.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        Material graphicMaterial;

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        public virtual Material material
        {
            // Without a set material, each graphic makes its own on first read; Unity instead
            // returns the shared default material.
            get => graphicMaterial ?? (graphicMaterial = new Material());
            set => graphicMaterial = value;
        }

        public virtual Material materialForRendering => material;

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => raycastTarget;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool toggleIsOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => toggleIsOn;
            set
            {
                if (toggleIsOn == value)
                    return;
                toggleIsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float sliderValue;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => sliderValue;
            // No clamping here; Unity clamps the value to the slider's minValue and maxValue, 0 to
            // 1 by default.
            set
            {
                if (sliderValue == value)
                    return;
                sliderValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public int constraintCount { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
