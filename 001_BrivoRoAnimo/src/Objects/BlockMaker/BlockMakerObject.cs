/*
 * Runtime block maker item: when used while held it leases a MakeBlockIntent for the user, and
 * CreatedBlock is reset to null before every step, so it only describes the current step.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    public class BlockMakerObject : HoldableObject
    {
        public Vec3Int? CreatedBlock;

        protected override void OnPrepareForStep()
        {
            base.OnPrepareForStep();
            CreatedBlock = null;
        }


        public override UseIntent GetUseIntentHeld(Actor user) => this.LeaseIntent<MakeBlockIntent>(user);
    }
}
