// Stand-in for the TwitchLib.Client package, which the registry here does not serve: a Twitch
// chat client over IRC with TLS (irc.chat.twitch.tv, port 6697) that raises the events
// PriraLio handles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace TwitchLib.Client
{
    public class TwitchClient
    {
        /// <summary>
        /// This stub talks IRC over TLS on port 6697, whereas the TwitchLib client connects over a
        /// WebSocket by default.
        /// </summary>
        private const string Host = "irc.chat.twitch.tv";
        private const int Port = 6697;

        private readonly object writeLock = new object();
        private ConnectionCredentials credentials;
        private string channel;
        private TcpClient connection;
        private StreamWriter writer;

        public event EventHandler<OnLogArgs> OnLog;
        public event EventHandler<OnConnectedArgs> OnConnected;
        public event EventHandler<OnJoinedChannelArgs> OnJoinedChannel;
        public event EventHandler<OnMessageReceivedArgs> OnMessageReceived;
        public event EventHandler<OnWhisperReceivedArgs> OnWhisperReceived;
        public event EventHandler<OnNewSubscriberArgs> OnNewSubscriber;

        public void Initialize(ConnectionCredentials credentials, string channel)
        {
            this.credentials = credentials;
            this.channel = ChannelName(channel);
        }

        /// <summary>
        /// Returns at once; the connection is made and read on a background thread, and its
        /// failures are reported through OnLog.
        /// </summary>
        public void Connect()
        {
            TcpClient client = new TcpClient();
            lock (writeLock)
            {
                connection = client;
            }
            new Thread(() => Run(client)) { IsBackground = true }.Start();
        }

        public void Disconnect()
        {
            lock (writeLock)
            {
                connection?.Close();
                connection = null;
                writer = null;
            }
        }

        public void SendMessage(string channel, string text)
        {
            Write($"PRIVMSG #{ChannelName(channel)} :{text}");
        }

        public void SendWhisper(string receiver, string text)
        {
            SendMessage(channel, $"/w {receiver} {text}");
        }

        private void Run(TcpClient client)
        {
            try
            {
                client.Connect(Host, Port);
                SslStream stream = new SslStream(client.GetStream());
                stream.AuthenticateAsClient(Host);
                lock (writeLock)
                {
                    if (connection != client)
                    {
                        return;
                    }
                    writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
                }

                string token = credentials.TwitchOAuth;
                Write("CAP REQ :twitch.tv/tags twitch.tv/commands");
                Write("PASS " + (token.StartsWith("oauth:") ? token : "oauth:" + token));
                Write("NICK " + credentials.TwitchUsername.ToLowerInvariant());

                StreamReader reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Handle(line);
                }
                Log("Connection closed by the server.");
            }
            catch (Exception ex)
            {
                // after Disconnect the reader ends quietly.
                if (connection == client)
                {
                    Log("Connection failed: " + ex.Message);
                }
            }
            finally
            {
                lock (writeLock)
                {
                    if (connection == client)
                    {
                        connection = null;
                        writer = null;
                    }
                }
                client.Close();
            }
        }

        // a line reads "[@tags] [:prefix] COMMAND [params] [:trailing]".
        private void Handle(string line)
        {
            Log(line);

            Dictionary<string, string> tags = new Dictionary<string, string>();
            string rest = line;
            if (rest.StartsWith("@"))
            {
                int end = rest.IndexOf(' ');
                foreach (string tag in rest.Substring(1, end - 1).Split(';'))
                {
                    int equals = tag.IndexOf('=');
                    tags[equals < 0 ? tag : tag.Substring(0, equals)] = equals < 0 ? "" : tag.Substring(equals + 1);
                }
                rest = rest.Substring(end + 1);
            }

            string login = "";
            if (rest.StartsWith(":"))
            {
                int end = rest.IndexOf(' ');
                login = rest.Substring(1, end - 1).Split('!')[0];
                rest = rest.Substring(end + 1);
            }

            string trailing = "";
            int colon = rest.IndexOf(" :");
            if (colon >= 0)
            {
                trailing = rest.Substring(colon + 2);
                rest = rest.Substring(0, colon);
            }
            string[] parts = rest.Split(' ');
            string target = parts.Length > 1 ? parts[1].TrimStart('#') : "";

            switch (parts[0])
            {
                case "PING":
                    Write("PONG :" + trailing);
                    break;
                case "001":
                    Write("JOIN #" + channel);
                    OnConnected?.Invoke(this, new OnConnectedArgs { AutoJoinChannel = channel });
                    break;
                case "JOIN":
                    if (login == credentials.TwitchUsername.ToLowerInvariant())
                    {
                        OnJoinedChannel?.Invoke(this, new OnJoinedChannelArgs { Channel = target });
                    }
                    break;
                case "PRIVMSG":
                    tags.TryGetValue("badges", out string badges);
                    OnMessageReceived?.Invoke(this, new OnMessageReceivedArgs
                    {
                        ChatMessage = new ChatMessage
                        {
                            Message = trailing,
                            Channel = target,
                            Username = login,
                            IsBroadcaster = (badges ?? "").Split(',').Any(badge => badge.StartsWith("broadcaster/"))
                        }
                    });
                    break;
                case "WHISPER":
                    OnWhisperReceived?.Invoke(this, new OnWhisperReceivedArgs { WhisperMessage = new WhisperMessage { Username = login } });
                    break;
                case "USERNOTICE":
                    if (tags.TryGetValue("msg-id", out string messageId) && messageId == "sub")
                    {
                        OnNewSubscriber?.Invoke(this, new OnNewSubscriberArgs());
                    }
                    break;
            }
        }

        // throws when there is no connection to write to.
        private void Write(string line)
        {
            lock (writeLock)
            {
                if (writer == null)
                {
                    throw new InvalidOperationException("Not connected to Twitch chat.");
                }
                writer.WriteLine(line);
            }
        }

        private void Log(string data)
        {
            OnLog?.Invoke(this, new OnLogArgs { DateTime = DateTime.Now, BotUsername = credentials.TwitchUsername, Data = data });
        }

        private static string ChannelName(string channel)
        {
            return channel.TrimStart('#').ToLowerInvariant();
        }
    }
}
