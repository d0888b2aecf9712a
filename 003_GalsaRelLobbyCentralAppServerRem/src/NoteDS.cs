/*
 * Empty serializable subclass of BaseDS with no fields.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable]
    public class NoteDS : BaseDS
    {
        public NoteDS()
        {
        }
    }
}
