/*
 * Subclass that passes construction and saving to the shared world component, which keeps the
 * asked-pawn set.
 */
using RimWorld.Planet;

namespace AskToJoinMod_1_6
{
    public class AskToJoin_WorldComponent : AskToJoinMod.AskToJoin_WorldComponent
    {
        public AskToJoin_WorldComponent(World world) : base(world) { }

        public override void ExposeData() => base.ExposeData();
    }
}
