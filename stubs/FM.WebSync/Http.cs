// Stand-in for the WebSync client library (FM.WebSync), which cannot be had here.
// The HTTP exchange shared by Client and Publisher with the loopback message server in Server/:
// every call goes to RequestUrl with "?op=..." and the call's own query values.
using System.IO;
using System.Net;
using System.Text;

namespace FM.WebSync
{
    internal static class Http
    {
        /// <summary>
        /// Sends one request and returns the reply text. A null body makes a GET, any other a POST.
        /// Throws WebException when the server cannot be reached or refuses the call; the message
        /// then carries the server's own reply text.
        /// </summary>
        internal static string Send(string requestUrl, string op, string query, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl + "?op=" + op + (query == null ? "" : "&" + query));
            // Longer than the server holds a poll open.
            request.Timeout = 60000;
            request.Method = body == null ? "GET" : "POST";
            try
            {
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                throw new WebException(string.Format("{0}: {1}", ex.Message, Read(ex.Response)), ex, ex.Status, null);
            }
        }

        private static string Read(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
