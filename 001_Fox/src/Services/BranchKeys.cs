/*
 * Holds string constants used as keys; the value of InvitingUser equals its own name.
 */
namespace Fox.Services
{
    public static class BranchKeys
    {
        public const string InvitingUser = "InvitingUser";
    }
}
