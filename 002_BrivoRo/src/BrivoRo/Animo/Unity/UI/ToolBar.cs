/*
 * Holds the toolbar's list of tool buttons and adds no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ToolBar : AnimoUIElement
    {
        public List<ToolButton> ToolButtons;
    }
}
