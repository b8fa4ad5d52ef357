// Stand-in for SyveNo.UI's UIGradient: keeps its two colours; nothing is drawn.
using UnityEngine;

namespace SyveNo.UI
{
    public class UIGradient : MonoBehaviour
    {
        public Color LinearColor1 { get; set; }

        public Color LinearColor2 { get; set; }
    }
}
