using System.Collections.Generic;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    /// <summary>
    /// Supplies the options of the selector popup and hears which one is hovered or chosen.
    /// </summary>
    public interface ISelectorSource {
        RectTransform GetSelectorAnchor();
        int GetSelectorCount();
        (string Name, Sprite Image) GetSelectorInfo(int optionIndex);
        void OnSelectorHover(int? optionIndex);
        /// <summary>
        /// A null index means the popup closed without a choice.
        /// </summary>
        void OnSelectorClose(int? optionIndex);
        void GetDividerPositions(List<int> outPositions);
    }
}
