// Stand-in for OpenPop.NET's Pop3Client, which is not served: only the members that
// Mailbox.GetReceivedMessageIDsAndDelete calls, with the POP3 work handed to MailKit.
// Message numbers run from 1, as the caller uses them; deletions are committed at Disconnect,
// and Dispose closes the connection without committing them.
using System;
using MailKit.Security;
using MimeKit;
using OpenPop.Mime;

namespace OpenPop.Pop3
{
    public class Pop3Client : IDisposable
    {
        private readonly MailKit.Net.Pop3.Pop3Client _client = new MailKit.Net.Pop3.Pop3Client();

        public bool Connected
        {
            get { return _client.IsConnected; }
        }

        public void Connect(string hostname, int port, bool useSsl)
        {
            _client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        public void Authenticate(string username, string password)
        {
            _client.Authenticate(username, password);
        }

        public int GetMessageCount()
        {
            return _client.Count;
        }

        public MessageHeader GetMessageHeaders(int messageNumber)
        {
            return new MessageHeader(_client.GetMessageHeaders(messageNumber - 1)[HeaderId.Subject]);
        }

        public void DeleteMessage(int messageNumber)
        {
            _client.DeleteMessage(messageNumber - 1);
        }

        public void Disconnect()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}

namespace OpenPop.Mime
{
    // Stand-in for OpenPop.NET's message header: the subject alone, which is all the caller reads.
    public class MessageHeader
    {
        public MessageHeader(string subject)
        {
            Subject = subject;
        }

        public string Subject { get; private set; }
    }
}
