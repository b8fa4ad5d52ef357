/*
 * Panel base whose visibility is held in a serialized flag instead of the GameObject's active
 * state. Every frame Update writes that flag into an Animator bool, which animates the panel open
 * or closed.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public abstract class AnimoPanelElement : AnimoUIElement
    {
        [Header("Panel Animation")]
        public Animator Animator;
        [AnimatorParameter]
        public int Anim_IsPanelOpen;

        [Header("Animator Feedback")]
        public bool IsShowingPanel;
        [SerializeField]
        private bool PanelShowing;

        public override bool IsShowing
        {
            get => PanelShowing;
            set => PanelShowing = value;
        }

        protected virtual void Update()
        {
            Animator.TrySetBool(Anim_IsPanelOpen, IsShowing);
        }
    }
}
