/*
 * A yes/no prompt that callers poll. Show makes it visible and resets Result to null, and Result
 * becomes true or false when Yes or No is clicked. The buttons themselves do not hide the panel.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterUnlockPrompt : AnimoPanelElement
    {
        public UnityEngine.UI.Button YesButton;
        public UnityEngine.UI.Button NoButton;
        
        public bool? Result { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            YesButton.onClick.AddListener(() =>
            {
                Result = true;
            });
            
            NoButton.onClick.AddListener(() =>
            {
                Result = false;
            });
        }

        public void Show()
        {
            IsShowing = true;
            Result = null;
        }
    }
}
