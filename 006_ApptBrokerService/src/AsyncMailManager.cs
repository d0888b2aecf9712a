using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using log4net;

namespace GalsaRel.Tools
{
    /// <summary>
    /// One mail to send, usually on a thread of its own: fill it in, then run SendMail on
    /// ProcessingThread. The SMTP server and the sender address come from the program's
    /// system.net/mailSettings.
    /// </summary>
    public class AsyncMailManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AsyncMailManager()
        {
            Recipients = new ArrayList();
            Attachments = new List<Attachment>();
        }

        /// <summary>The addresses to send to, as strings.</summary>
        public ArrayList Recipients { get; set; }
        public List<Attachment> Attachments { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>The display name shown with the configured sender address.</summary>
        public string FriendlyName { get; set; }
        public bool SendAsHTML { get; set; }
        /// <summary>The thread that runs SendMail.</summary>
        public Thread ProcessingThread { get; set; }

        /// <summary>
        /// Sends the mail. It runs on its own thread, where nobody could catch an error, so a
        /// failure is logged here.
        /// </summary>
        public void SendMail()
        {
            try
            {
                SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                using (MailMessage message = new MailMessage())
                {
                    message.From = new MailAddress(settings.From, FriendlyName);
                    foreach (string recipient in Recipients)
                    {
                        message.To.Add(recipient);
                    }
                    foreach (Attachment attachment in Attachments)
                    {
                        message.Attachments.Add(attachment);
                    }
                    message.Subject = Subject;
                    message.Body = Body;
                    message.IsBodyHtml = SendAsHTML;

                    using (SmtpClient client = new SmtpClient())
                    {
                        client.Send(message);
                    }
                }
                log.DebugFormat("Mail \"{0}\" sent to {1}", Subject, string.Join(", ", Recipients.ToArray()));
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Mail \"{0}\" could not be sent: {1}", Subject, ex.Message));
            }
        }
    }
}
