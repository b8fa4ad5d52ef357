// Stand-in for TextMesh Pro: text components keep their text; nothing is laid out or drawn, so bounds stay empty.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; }

        public Bounds bounds => default;

        public void CalculateLayoutInputHorizontal()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        public string text { get; set; } = string.Empty;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        /// <summary>
        /// Does nothing here; in TextMesh Pro it focuses the field so typing goes into it.
        /// </summary>
        public void ActivateInputField()
        {
        }

        public void Select()
        {
        }
    }
}
