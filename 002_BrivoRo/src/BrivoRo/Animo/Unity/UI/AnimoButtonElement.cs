/*
 * Base for UI elements tied to a Button. If no Button is assigned, one is looked up in the parent
 * chain, and from Awake on its clicks go to the subclass's OnButtonClick.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    [RequireComponent(typeof(Button))]
    public abstract class AnimoButtonElement : AnimoUIElement
    {
        public Button Button;
        
        protected abstract void OnButtonClick();
        
        protected override void Reset()
        {
            base.Reset();
            if (!Button) Button = GetComponentInParent<Button>();
        }

        protected override void Awake()
        {
            base.Awake();

            if (!Button) Button = GetComponentInParent<Button>();
            // Listener added once in Awake; if no Button is found, OnButtonClick is never called.
            if (Button) Button.onClick.AddListener(OnButtonClick);
        }
    }
}
