// Stand-in: the loopback message server that the FM.WebSync stand-in (stubs/FM.WebSync) talks to,
// in place of a WebSync server, which cannot be had here.
// Usage: mono WebSyncServer.exe PORT   (listens on http://127.0.0.1:PORT/, any path)
//   POST ?op=connect                      -> a new client id
//   POST ?op=subscribe&client=ID&channel=C
//   GET  ?op=poll&client=ID               -> JSON array of {Channel, DataJson}, waits up to 20 s
//   POST ?op=publish&channel=C, body JSON -> the number of subscribers it was handed to
// An unknown client id gets 404; a client that has not polled for a minute is forgotten.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace WebSyncServer
{
    internal class Program
    {
        private class Subscriber
        {
            public readonly HashSet<string> Channels = new HashSet<string>();
            public readonly List<Dictionary<string, string>> Pending = new List<Dictionary<string, string>>();
            public DateTime LastSeen = DateTime.UtcNow;
        }

        private static readonly Dictionary<string, Subscriber> clients = new Dictionary<string, Subscriber>();

        private static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Message server listening on http://127.0.0.1:{0}/", port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // Polls are held open, so each request gets its own thread.
                Thread worker = new Thread(() => Handle(context));
                worker.IsBackground = true;
                worker.Start();
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            int status = 200;
            string reply = "";
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                reply = Answer(context.Request.QueryString["op"], context.Request.QueryString["client"], context.Request.QueryString["channel"], body, ref status);
            }
            catch (Exception ex)
            {
                status = 400;
                reply = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Answer(string op, string id, string channel, string body, ref int status)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            lock (clients)
            {
                DateTime now = DateTime.UtcNow;
                foreach (string stale in clients.Where(c => now - c.Value.LastSeen > TimeSpan.FromMinutes(1)).Select(c => c.Key).ToList())
                {
                    clients.Remove(stale);
                }
                if (op == "connect")
                {
                    id = Guid.NewGuid().ToString("N");
                    clients[id] = new Subscriber();
                    return id;
                }
                if (op == "publish")
                {
                    if (string.IsNullOrEmpty(channel))
                    {
                        throw new ArgumentException("no channel");
                    }
                    // Throws on text that is not JSON.
                    serializer.DeserializeObject(body);
                    List<Subscriber> reached = clients.Values.Where(c => c.Channels.Contains(channel)).ToList();
                    foreach (Subscriber subscriber in reached)
                    {
                        subscriber.Pending.Add(new Dictionary<string, string> { { "Channel", channel }, { "DataJson", body } });
                    }
                    Monitor.PulseAll(clients);
                    Console.WriteLine("Published on {0} to {1} subscriber(s)", channel, reached.Count);
                    return reached.Count.ToString();
                }
                Subscriber client;
                if (id == null || !clients.TryGetValue(id, out client))
                {
                    status = 404;
                    return "unknown client";
                }
                client.LastSeen = now;
                if (op == "subscribe" && !string.IsNullOrEmpty(channel))
                {
                    client.Channels.Add(channel);
                    Console.WriteLine("Client {0} subscribed to {1}", id, channel);
                    return "";
                }
                if (op == "poll")
                {
                    DateTime until = now.AddSeconds(20);
                    TimeSpan left;
                    while (client.Pending.Count == 0 && (left = until - DateTime.UtcNow) > TimeSpan.Zero)
                    {
                        Monitor.Wait(clients, left);
                    }
                    client.LastSeen = DateTime.UtcNow;
                    string messages = serializer.Serialize(client.Pending);
                    client.Pending.Clear();
                    return messages;
                }
                status = 400;
                return "unknown request";
            }
        }
    }
}
