/*
 * Enumerates card reader kinds; None is zero, the default value of the enum.
 */
namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    public enum CardreaderType
    {
        None,
        Magtek,
        KeyboardWedge
    }
}
