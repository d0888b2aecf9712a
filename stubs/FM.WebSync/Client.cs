// Stand-in for the WebSync client library (FM.WebSync), which cannot be had here: only the
// members the broker calls. It talks over HTTP to the loopback message server in Server/
// (connect, subscribe to channels, long-poll for what is published on them).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;

namespace FM.WebSync.Core
{
    public class ClientArgs
    {
        /// <summary>The message server's address, e.g. http://127.0.0.1:18080/request.ashx.</summary>
        public string RequestUrl { get; set; }
    }

    public class ConnectArgs
    {
        /// <summary>When set, a lost connection is made again and OnSuccess runs again.</summary>
        public bool StayConnected { get; set; }
        public Action<ConnectSuccessArgs> OnSuccess { get; set; }
        public Action<ConnectFailureArgs> OnFailure { get; set; }
    }

    public class ConnectSuccessArgs
    {
    }

    public class ConnectFailureArgs
    {
    }

    public class SubscribeArgs
    {
        public string Channel { get; set; }
        public Action<ReceiveArgs> OnReceive { get; set; }
        public Action<SubscribeSuccessArgs> OnSuccess { get; set; }
    }

    public class SubscribeSuccessArgs
    {
        public string Channel { get; set; }
    }

    public class ReceiveArgs
    {
        /// <summary>The JSON text as it was published.</summary>
        public string DataJson { get; set; }
    }

    /// <summary>
    /// Connect and the callbacks run on the client's own background thread; an exception thrown
    /// by a callback is not caught there.
    /// </summary>
    public class Client
    {
        private readonly ClientArgs args;
        private readonly Dictionary<string, SubscribeArgs> subscriptions = new Dictionary<string, SubscribeArgs>();
        private string clientId;

        public Client(ClientArgs args)
        {
            this.args = args;
        }

        public void Connect(ConnectArgs connectArgs)
        {
            Thread worker = new Thread(() => Run(connectArgs));
            worker.IsBackground = true;
            worker.Start();
        }

        public void Subscribe(SubscribeArgs subscribeArgs)
        {
            lock (subscriptions)
            {
                subscriptions[subscribeArgs.Channel] = subscribeArgs;
            }
            Http.Send(args.RequestUrl, "subscribe", "client=" + clientId + "&channel=" + Uri.EscapeDataString(subscribeArgs.Channel), "");
            subscribeArgs.OnSuccess?.Invoke(new SubscribeSuccessArgs { Channel = subscribeArgs.Channel });
        }

        private void Run(ConnectArgs connectArgs)
        {
            do
            {
                try
                {
                    clientId = Http.Send(args.RequestUrl, "connect", null, "");
                }
                catch (WebException)
                {
                    connectArgs.OnFailure?.Invoke(new ConnectFailureArgs());
                    Thread.Sleep(5000);
                    continue;
                }
                // The server forgets a client's subscriptions with the client: a new connection
                // starts with none, and OnSuccess subscribes again.
                lock (subscriptions)
                {
                    subscriptions.Clear();
                }
                connectArgs.OnSuccess?.Invoke(new ConnectSuccessArgs());
                Poll();
            }
            while (connectArgs.StayConnected);
        }

        /// <summary>
        /// Hands each message to its channel's OnReceive until the server cannot be reached or no
        /// longer knows this client.
        /// </summary>
        private void Poll()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            while (true)
            {
                string reply;
                try
                {
                    reply = Http.Send(args.RequestUrl, "poll", "client=" + clientId, null);
                }
                catch (WebException)
                {
                    return;
                }
                foreach (Dictionary<string, string> message in serializer.Deserialize<List<Dictionary<string, string>>>(reply))
                {
                    SubscribeArgs subscription;
                    lock (subscriptions)
                    {
                        subscriptions.TryGetValue(message["Channel"], out subscription);
                    }
                    subscription?.OnReceive?.Invoke(new ReceiveArgs { DataJson = message["DataJson"] });
                }
            }
        }
    }
}
