using System.IO;
using System.Net;
using System.Net.Mail;

namespace MailWrapper
{
    // Sends the bug and feature mails through an SMTP server with the program's mail account.
    public class MailWrapper
    {
        private readonly string _senderAddress;
        private readonly string _account;
        private readonly string _password;
        private readonly string _smtpHost;
        private readonly int _port;

        public MailWrapper(string senderAddress, string account, string password, string smtpHost, int port)
        {
            _senderAddress = senderAddress;
            _account = account;
            _password = password;
            _smtpHost = smtpHost;
            _port = port;
        }

        /// <summary>
        /// Sends the mail from fromName &lt;fromAddress&gt;, with the file at attachmentPath when there is one.
        /// </summary>
        public void SendMail(string to, string subject, string body, string fromName, string fromAddress, string attachmentPath)
        {
            using (var message = new MailMessage(new MailAddress(fromAddress, fromName), new MailAddress(to)))
            using (var client = new SmtpClient(_smtpHost, _port))
            {
                message.Sender = new MailAddress(_senderAddress);
                message.Subject = subject;
                message.Body = body;
                if (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath))
                    message.Attachments.Add(new Attachment(attachmentPath));

                client.Credentials = new NetworkCredential(_account, _password);
                client.Send(message);
            }
        }
    }
}
