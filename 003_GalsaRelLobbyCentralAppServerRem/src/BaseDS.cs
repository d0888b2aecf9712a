/*
 * Empty serializable base class that most data classes here extend.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class BaseDS
    {
        public BaseDS()
        {

        }
    }
}
