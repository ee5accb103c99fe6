using Verse;
using RimWorld;

namespace AskToJoinMod
{
    /// <summary>
    /// Holds no state. The asked-pawn record lives in the world component.
    /// </summary>
    public class AskToJoin_GameComponent : GameComponent
    {
        public AskToJoin_GameComponent(Game game) { }

        public override void ExposeData()
        {
            // Not currently used, but ready for future features.
        }
    }
}
