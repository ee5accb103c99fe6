/*
 * Keeps the unique load IDs of pawns that have been asked, saved with the world, so each pawn can
 * be asked only once per world.
 */
using System.Collections.Generic;
using RimWorld.Planet;
using Verse;

namespace AskToJoinMod
{
    public class AskToJoin_WorldComponent : WorldComponent
    {
        /// <summary>
        /// IDs are stored as strings so the set can be saved as plain values, and adding the same
        /// pawn twice has no effect.
        /// </summary>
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
