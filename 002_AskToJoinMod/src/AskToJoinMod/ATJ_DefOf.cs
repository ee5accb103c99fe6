/*
 * Holds the ATJ_AskToJoin job def reference, which RimWorld's DefOf loading fills in.
 */
using RimWorld;
using Verse;

namespace AskToJoinMod
{
    [DefOf]
    public static class ATJ_DefOf
    {
        public static JobDef ATJ_AskToJoin;

        static ATJ_DefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(ATJ_DefOf));
        }
    }
}
