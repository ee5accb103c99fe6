/*
 * Keeps a per-world set of pawns that have been asked, keyed by each pawn's unique load ID and
 * saved with the world. The once-per-pawn rule therefore survives saving and loading. The menu
 * patch calls HasBeenAsked to check the set, and TryAskToJoin checks it and then calls
 * MarkAsAsked.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld.Planet;

namespace AskToJoinMod
{
    public class AskToJoin_WorldComponent : WorldComponent
    {
        public HashSet<string> askedPawnIDs = new HashSet<string>();

        public AskToJoin_WorldComponent(World world) : base(world) { }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Collections.Look(ref askedPawnIDs, "askedPawnIDs", LookMode.Value);
        }

        public bool HasBeenAsked(Pawn pawn)
        {
            return askedPawnIDs.Contains(pawn.GetUniqueLoadID());
        }

        public void MarkAsAsked(Pawn pawn)
        {
            askedPawnIDs.Add(pawn.GetUniqueLoadID());
        }
    }
}
