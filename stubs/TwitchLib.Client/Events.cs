// Stand-in for the TwitchLib.Client package, which the registry here does not serve: the
// event arguments that TwitchClient raises.
using System;
using TwitchLib.Client.Models;

namespace TwitchLib.Client.Events
{
    public class OnLogArgs : EventArgs
    {
        public DateTime DateTime { get; internal set; }
        public string BotUsername { get; internal set; }
        // one line as it came from the server, or a note on the connection.
        public string Data { get; internal set; }
    }

    public class OnConnectedArgs : EventArgs
    {
        public string AutoJoinChannel { get; internal set; }
    }

    public class OnJoinedChannelArgs : EventArgs
    {
        public string Channel { get; internal set; }
    }

    public class OnMessageReceivedArgs : EventArgs
    {
        public ChatMessage ChatMessage { get; internal set; }
    }

    public class OnWhisperReceivedArgs : EventArgs
    {
        public WhisperMessage WhisperMessage { get; internal set; }
    }

    public class OnNewSubscriberArgs : EventArgs
    {
    }
}
