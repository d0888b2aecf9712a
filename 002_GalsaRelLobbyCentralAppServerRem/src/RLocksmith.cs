/*
 * Declares an empty class marked Obsolete that adds nothing to what it inherits from RBase.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using System;
using System.Runtime.Remoting;
using System.Security.Cryptography;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    [Obsolete]
    public  class RLocksmith : RBase
    {
    }
}
