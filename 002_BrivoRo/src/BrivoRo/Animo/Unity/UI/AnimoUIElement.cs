/*
 * Base for UI elements that report pointer hover to the AnimoUI found among their parents. They
 * show and hide by activating their GameObject unless a subclass overrides that. They also offer a
 * tooltip, a highlight arrow and a nesting depth.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoUIElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public AnimoUI AnimoUI;
        public UIArrow Arrow;
        
        [ReadOnly]
        [SerializeField]
        public bool IsHovered;

        private int? _approxDepth;
        
        public Transform TooltipAnchor;
        public bool ForceTooltipLeft;
        public bool ForceTooltipDown;
        
        protected readonly string DefaultTooltip;
        
        public virtual bool IsShowing
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }
        
        /// <summary>
        /// Computed on first use and cached, so later reparenting doesn't change it. It counts
        /// AnimoUIElement ancestors, e.g. an element inside a panel inside a root element gets 2.
        /// </summary>
        public int ApproxDepth => _approxDepth ??= CalculateDepth();
        
        public virtual string ToolTip => null;
        
        protected AnimoUIElement()
        {
            // The runtime type name prefixed with two asterisks, e.g. a CharacterBar gets
            // **CharacterBar.
            DefaultTooltip = "**" + GetType().Name;
        }

        protected LevelEditor LevelEditor => AnimoUI.LevelEditor;
        protected LevelManager LevelManager => AnimoUI.LevelEditor.LevelManager;
        
        protected virtual void Reset()
        {
            if (!AnimoUI) AnimoUI = GetComponentInParent<AnimoUI>();
        }

        protected virtual void Awake()
        {
            if (!AnimoUI) AnimoUI = GetComponentInParent<AnimoUI>();
        }
        
        public virtual void SetHighlight(bool isHighlighted)
        {
            if (Arrow == null)
            {
                Debug.LogError("Can't highlight without arrow.");
                return;
            }

            Arrow.IsShowing = isHighlighted;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered = true;
            
            if (AnimoUI)
            {
                AnimoUI.OnElementHover(this);
            }
        }
        
        /// <summary>
        /// Unregisters on disable as well as on pointer exit, so a hidden element does not stay in
        /// AnimoUI's hovered list, which would keep the grid blocked.
        /// </summary>
        protected virtual void OnDisable()
        {
            IsHovered = false;
            
            if (AnimoUI)
            {
                AnimoUI.OnElementExit(this);
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            IsHovered = false;
            
            if (AnimoUI)
            {
                AnimoUI.OnElementExit(this);
            }
        }

        private int CalculateDepth()
        {
            var parent = transform.parent;
            if (parent == null) return 0;

            // Passing true makes the search include inactive ancestors.
            var parentUiElement = parent.GetComponentInParent<AnimoUIElement>(true);
            if (parentUiElement == null) return 0;

            return parentUiElement.ApproxDepth + 1;
        }
    }
}
