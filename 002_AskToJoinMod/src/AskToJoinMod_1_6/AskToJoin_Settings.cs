/*
 * Subclass of the shared settings class that adds no members or behavior.
 */
namespace AskToJoinMod_1_6
{
    public class AskToJoin_Settings : AskToJoinMod.AskToJoin_Settings
    {
        public AskToJoin_Settings() { }
    }
}
