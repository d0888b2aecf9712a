/*
 * Enumerates a user's site preference with explicit numbers; Classic is zero, the default.
 */
namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    public enum UserSitePref
    {
        Classic = 0,
        Alaska = 1,
        Simple = 2
    }
}
