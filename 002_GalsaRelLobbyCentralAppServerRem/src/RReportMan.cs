/*
 * Declares an obsolete subclass of RBase that has no members of its own.
 */
using System;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    [Obsolete]
    public class RReportMan : RBase
    {
    }
}
