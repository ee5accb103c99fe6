/*
 * Subclass that adds nothing: its constructor and ExposeData simply forward to the base game
 * component.
 */
using Verse;

namespace AskToJoinMod_1_6
{
    public class AskToJoin_GameComponent : AskToJoinMod.AskToJoin_GameComponent
    {
        public AskToJoin_GameComponent(Game game) : base(game) { }

        public override void ExposeData() => base.ExposeData();
    }
}
