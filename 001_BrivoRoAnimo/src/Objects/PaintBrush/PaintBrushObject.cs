/*
 * Defines held paint brushes. Using one while it is held leases a PaintIntent for the user, and
 * each concrete subclass names the paint type it yields through GetPaintTypeId. The red brush
 * yields RedPaint and the blue brush yields BluePaint.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Paint;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public abstract class PaintBrushObject : HoldableObject
    {
        public bool DidCreatePaint;


        /// <summary>
        /// Each subclass must return the paint type id that its brush yields.
        /// </summary>
        public abstract TypeIds GetPaintTypeId();
        public override UseIntent GetUseIntentHeld(Actor user)
        {

            // The same intent type is used for every brush colour; the colour comes from
            // GetPaintTypeId.
            return LeaseIntent<PaintIntent>(user);
        }

    }

    public class RedPaintBrushObject : PaintBrushObject
    {
        public override TypeIds GetPaintTypeId()
        {
            return TypeIds.RedPaint;
        }
    }

    public class BluePaintBrushObject : PaintBrushObject
    {
        public override TypeIds GetPaintTypeId()
        {
            return TypeIds.BluePaint;
        }
    }
}
