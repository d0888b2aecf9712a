// Stand-in for the WebSync client library (FM.WebSync), which cannot be had here: only the
// members the broker calls. Publishes JSON on a channel of the loopback message server in Server/.
using System;
using System.Net;

namespace FM.WebSync.Core
{
    public class PublisherArgs
    {
        public string RequestUrl { get; set; }
    }

    public class Publication
    {
        public bool Successful { get; set; }
        /// <summary>Why the publication failed; null when it succeeded.</summary>
        public string Error { get; set; }
    }

    public class Publisher
    {
        private readonly PublisherArgs args;

        public Publisher(PublisherArgs args)
        {
            this.args = args;
        }

        /// <summary>
        /// Hands json to every current subscriber of channel; a channel nobody listens to is no
        /// failure.
        /// </summary>
        public Publication Publish(string channel, string json)
        {
            try
            {
                Http.Send(args.RequestUrl, "publish", "channel=" + Uri.EscapeDataString(channel), json);
                return new Publication { Successful = true };
            }
            catch (WebException ex)
            {
                return new Publication { Successful = false, Error = ex.Message };
            }
        }
    }
}
