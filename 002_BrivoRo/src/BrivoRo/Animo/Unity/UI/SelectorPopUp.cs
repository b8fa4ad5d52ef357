/*
 * A pop-up grid of options that an ISelectorSource supplies. Show stores the source and runs
 * Update at once so the buttons are filled before the pop-up shows. Each frame Update grows the
 * button and divider pools by cloning the first of each, fills labels and sprites, and places
 * dividers. It also moves to the source's anchor and reports hover changes. A press outside the
 * pop-up, or a click on a button, closes it through OnSelectorClose, and the next Update then
 * hides it because Source is null. LateUpdate shifts the panel sideways to keep it inside the
 * screen padding.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI {
    public class SelectorPopUp : AnimoUIElement {
        [Header("References")]
        public SelectorPopupButton FirstButton;
        public RectTransform FirstDivider;

        public GridLayoutGroup GridLayout;
        public RectTransform Selector;
        public RectTransform SelectorAnchor;
        public float ScreenEdgePadding = 15;
        public float DividerOffset;
        public int MaxElements;

        [Header("Generated")]
        public List<RectTransform> Dividers = new List<RectTransform>();
        public List<SelectorPopupButton> Buttons = new List<SelectorPopupButton>();
        public ISelectorSource Source { get; private set; }

        /// <summary>
        /// Last hover index reported to the source, where null means none; changes are reported
        /// only when this differs.
        /// </summary>
        private int? _lastHoveredIndex = null;

        public void Show(ISelectorSource source) {
            Source = source;
            Update();
            IsShowing = true;
        }

        protected override void Awake() {
            base.Awake();
            Dividers.Add(FirstDivider);
            Buttons.Add(FirstButton);
        }

        private void OnCancel() {
            OnSelectorClose(null);
        }

        /// <summary>
        /// Source is cleared before the callback so that a reentrant close, or the Update that
        /// follows, cannot notify it twice. A null optionIndex means cancelled.
        /// </summary>
        private void OnSelectorClose(int? optionIndex) {
            if (Source == null)
                return;
            
            var source = Source;
            Source = null;
            source.OnSelectorClose(optionIndex);
        }

        private void Update() {
            // Any pointer press this frame while the pop-up is not hovered cancels it. When Source
            // is already null, OnSelectorClose returns early.
            if (IsHovered == false && Pointer.current.press.wasPressedThisFrame) {
                OnCancel();
            }

            if (Source == null) {
                IsShowing = false;
                return;
            }

            var selectorCount = Source.GetSelectorCount();
            UpdateSelectorCount(selectorCount);

            // With MaxElements 4, six options set a constraint count of 4, and three options set
            // 3.
            GridLayout.constraintCount = Mathf.Min(MaxElements, selectorCount);

            // The pooled list is released when Update returns, by the using declaration.
            using var pooledList = PooledList<int>.Acquire();
            Source.GetDividerPositions(pooledList.List);
            UpdateDividerCount(pooledList.List.Count);

            for (int buttonIndex = 0; buttonIndex < Buttons.Count; buttonIndex++) {
                var button = Buttons[buttonIndex];
                // Buttons past the option count stay in the pool but are hidden.
                if (buttonIndex >= selectorCount) {
                    button.IsShowing = false;
                    continue;
                }

                var info = Source.GetSelectorInfo(buttonIndex);
                button.SetInfo(info.Item1, info.Item2);
                button.IsShowing = true;
            }

            for (int dividerIndex = 0; dividerIndex < Dividers.Count; dividerIndex++) {
                var divider = Dividers[dividerIndex];
                if (dividerIndex >= pooledList.List.Count) {
                    divider.gameObject.SetActive(false);
                    continue;
                }

                var dividerPosition = pooledList.List[dividerIndex];
                // A divider at 0 or at the option count would sit at an edge, so it is hidden. Any
                // other position must be below Buttons.Count, or the indexing below throws.
                if (dividerPosition == 0 || dividerPosition == selectorCount) {
                    divider.gameObject.SetActive(false);
                    continue;
                }
                var buttonRect = Buttons[dividerPosition].transform as RectTransform;
                var position = buttonRect!.position;
                // The divider is moved half the button's sizeDelta width to the right of that
                // button's position, then offset by DividerOffset.
                position.x += buttonRect.sizeDelta.x / 2;
                divider.gameObject.SetActive(true);
                divider.transform.position = position + DividerOffset * Vector3.right;
            }

            SelectorAnchor.transform.position = Source.GetSelectorAnchor().position;

            int? currentHoveredIndex = null;
            // If several buttons report hover, the last one wins.
            for (int i = 0; i < Buttons.Count; i++) {
                if (Buttons[i].IsHovered) {
                    currentHoveredIndex = i;
                }
            }

            // While the pointer is over the pop-up but between buttons, the previous index is kept
            // so the source is not told null.
            if (IsHovered && currentHoveredIndex == null) {
                currentHoveredIndex = _lastHoveredIndex;
            }

            if (_lastHoveredIndex != currentHoveredIndex) {
                Source.OnSelectorHover(currentHoveredIndex);
                _lastHoveredIndex = currentHoveredIndex;
            }
        }

        /// <summary>
        /// Runs after Update, so the anchor has already moved this frame. If the selector is 200
        /// wide with its anchor at x 50, the left edge is -50. That is under the padding of 15, so
        /// the offset is 65 and the edge lands at 15.
        /// </summary>
        void LateUpdate() {
            var rectSize = Selector.rect.width;

            var leftEdge = SelectorAnchor.TransformPoint(new Vector3(-rectSize / 2, 0, 0));
            var rightEdge = SelectorAnchor.TransformPoint(new Vector3(rectSize / 2, 0, 0));

            var offset = 0f;
            if (leftEdge.x < ScreenEdgePadding)
            {
                // The left edge is checked first; a panel wider than the screen is kept on the
                // left padding.
                offset = -leftEdge.x + ScreenEdgePadding;
            }
            else if (rightEdge.x > (Screen.width - ScreenEdgePadding))
            {
                offset = Screen.width - rightEdge.x - ScreenEdgePadding;
            }
            
            Selector.transform.position = SelectorAnchor.transform.position + Vector3.right * offset;
        }

        private void UpdateSelectorCount(int selectorCount) {
            while (Buttons.Count < selectorCount) {
                // Clones go under the first button's parent and start hidden until Update fills
                // them.
                var button = Instantiate(FirstButton, FirstButton.transform.parent);
                button.IsShowing = false;
                Buttons.Add(button);
            }
        }

        private void UpdateDividerCount(int dividerCount) {
            while (Dividers.Count < dividerCount) {
                // Dividers are also parented under the buttons' parent, so they share the grid's
                // space.
                var divider = Instantiate(FirstDivider, FirstButton.transform.parent);
                divider.gameObject.SetActive(false);
                Dividers.Add(divider);
            }
        }

        public void OnElementClicked(SelectorPopupButton selectorPopupButton) {
            // A button not in the list gives -1, which is passed on to the source as it is.
            int index = Buttons.IndexOf(selectorPopupButton);
            OnSelectorClose(index);
        }
    }
}
