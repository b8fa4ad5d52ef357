/*
 * Shows one tooltip, for the deepest hovered UI element that has tooltip text. Each frame it picks
 * that element from AnimoUI's hovered elements and sizes a background to the text plus padding. It
 * places the anchor at the element's own tooltip anchor or top-right corner, and flips it when it
 * would leave the screen. It becomes visible only after the hover has lasted HoverTime seconds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class Tooltip : MonoBehaviour
    {
        public RectTransform Anchor;
        public Vector2 Padding = new Vector2(10, 10);
        public TextMeshProUGUI Text;
        public RectTransform Background;
        private CanvasGroup _canvasGroup;

        public AnimoUIElement LastElement;
        /// <summary>
        /// Time.time when the chosen element last changed, including a change to no element.
        /// </summary>
        public float StartTime;
        public float HoverTime;
        

        protected void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            AnimoUIElement newElement = null;
            int maxDepth = -1;
            foreach (var uiElement in AnimoUI.Instance.HoveredElements)
            {
                // Elements with a null ToolTip are skipped entirely.
                if (uiElement.ToolTip == null) continue;

                // The comparison is strict, so among elements of equal depth the first one visited
                // wins.
                if (uiElement.ApproxDepth > maxDepth)
                {
                    maxDepth = uiElement.ApproxDepth;
                    newElement = uiElement;
                }
            }

            if (LastElement != newElement)
            {
                StartTime = Time.time;
            }
            
            LastElement = newElement;

            if (newElement == null)
            {
                _canvasGroup.alpha = 0;
                return;
            }

            Text.text = newElement.ToolTip;
            // Asks the text to compute its layout before its bounds are read for sizing.
            Text.CalculateLayoutInputHorizontal();

            // For example, text bounds of 80 by 20 with the default padding of 10 give a 100 by 40
            // background.
            var width = Text.bounds.size.x + Padding.x * 2;
            var height = Text.bounds.size.y + Padding.y * 2;
            
            
            var rt = (RectTransform)newElement.transform;
            var rect = rt.rect;
            var tooltipAnchor = newElement.TooltipAnchor;

            // Without a TooltipAnchor, the default position is the element's top-right corner in
            // world space.
            var basePosition = tooltipAnchor ? tooltipAnchor.position : rt.TransformPoint(new Vector3(rect.xMax, rect.yMax));
            
            bool forceLeft = newElement.ForceTooltipLeft;
            bool forceLower = newElement.ForceTooltipLeft;

            // Converts the tooltip size through the element's transform so that it is on the same
            // scale as basePosition.
            var size = rt.TransformVector(width, height, 0);
            var baseSize = tooltipAnchor ? Vector3.zero : rt.TransformVector(rect.width, rect.height, 0);
            
            
            
            // Flips left or down when the tooltip would overflow the screen. Without an anchor it also
            // shifts by the element's size so that it sits on the opposite side.
            if (forceLeft || basePosition.x + size.x > Screen.width)
            {
                basePosition.x -= size.x + baseSize.x;
            }

            if (forceLower || basePosition.y + size.y > Screen.height)
            {
                basePosition.y -= size.y + baseSize.y;
            }

            Anchor.transform.position = basePosition;
            Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            
            float timeSinceHover = Time.time - StartTime;
            // Until HoverTime has passed, the tooltip is positioned but kept at alpha 0.
            _canvasGroup.alpha = timeSinceHover > HoverTime ? 1 : 0;
        }
    }
}
