/*
 * Game component with no state, and nothing to save or load.
 */
using RimWorld;
using Verse;

namespace AskToJoinMod
{
    public class AskToJoin_GameComponent : GameComponent
    {
        public AskToJoin_GameComponent(Game game) { }

        public override void ExposeData()
        {

        }
    }
}
