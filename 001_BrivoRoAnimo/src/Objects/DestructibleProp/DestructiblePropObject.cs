/*
 * Gives each destructible prop variant a height.
 */
namespace BrivoRo.Animo.Objects.DestructibleProp
{
    public class DestructiblePropObject : GridObject
    {
        public override int Height
        {
            get
            {
                // Variants 0 and 1 are 1 high and variant 3 is 2. Variants 2, 4 and any other id
                // fall to 10, so an unknown variant is treated as tall.
                return VariantId switch
                {
                    0 =>  1,
                    1 =>  1,
                    2 => 10,
                    3 =>  2,
                    4 => 10,
                    _ => 10
                };
            }
        }
    }
}
