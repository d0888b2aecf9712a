using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;

namespace ApptBrokerService
{
    /// <summary>
    /// Starts the broker: logging from App.config, the database settings, then the subscription
    /// to the message server. The work happens on the message client's thread; this one waits
    /// until the process is stopped.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

            BrokerProcessingService broker = new BrokerProcessingService();
            broker.InitializeServer();
            broker.BeginMonitoringService();

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
