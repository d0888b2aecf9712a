// Example: hosts the remoting data objects of GalsaRel.LobbyCentral.AppServer.Remoting, which
// are written for a remoting host that is not part of this code. It does the host's part only.
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using log4net;

namespace RemotingHost
{
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger("PrimaryLog");

        public static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            var settings = ConfigurationManager.AppSettings;
            DBFactory.ConnectionString = string.Format("Data Source={0};trusted_connection=false;database={1};UID={2};PWD={3}",
                settings["dbServer"], settings["dbName"], settings["dbUsername"], settings["dbPassword"]);

            var props = new Hashtable { { "port", int.Parse(settings["remotingPort"]) }, { "bindTo", "127.0.0.1" } };
            var formatter = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new TcpChannel(props, new BinaryClientFormatterSinkProvider(), formatter), false);

            var types = typeof(RBase).Assembly.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(MarshalByRefObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (Type type in types)
            {
                var mode = type == typeof(RComm) ? WellKnownObjectMode.Singleton : WellKnownObjectMode.SingleCall;
                RemotingConfiguration.RegisterWellKnownServiceType(type, type.Name, mode);
                log.InfoFormat("Registered {0} as {1} at tcp://127.0.0.1:{2}/{0}", type.Name, mode, props["port"]);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
