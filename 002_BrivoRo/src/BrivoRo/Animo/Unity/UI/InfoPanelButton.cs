/*
 * Button that toggles the info panel and animates an attention state.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class InfoPanelButton : AnimoButtonElement
    {
        public Animator Animator;
        [AnimatorParameter]
        public int Anim_HasAttention;

        protected override void OnButtonClick()
        {
            AnimoUI.TogglePanel(Panels.Info);
        }

        public override string ToolTip => "Info Panel";

        private void Update()
        {
            // Re-evaluated every frame: true while any info page reports attention, false once
            // none do or the list is empty.
            var hasAttention = AnimoUI.InfoPanel.InfoPages.Exists(it => it.HasAttention);

            Animator.TrySetBool(Anim_HasAttention, hasAttention);
        }
    }
}
