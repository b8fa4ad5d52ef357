/*
 * Invisible UI graphic: it builds an empty mesh yet accepts every raycast it is asked about, so it
 * can receive pointer input without drawing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class LightweightGraphic : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        public override bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return true;
        }
    }
}
