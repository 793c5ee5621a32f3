// Stand-in for the TwitchLib.Client package, which the registry here does not serve: the
// members that PriraLio calls, doing the work over Twitch's IRC chat interface.
namespace TwitchLib.Client.Models
{
    public class ConnectionCredentials
    {
        public ConnectionCredentials(string twitchUsername, string twitchOAuth)
        {
            TwitchUsername = twitchUsername;
            TwitchOAuth = twitchOAuth;
        }

        public string TwitchUsername { get; }
        public string TwitchOAuth { get; }
    }

    public class ChatMessage
    {
        public string Message { get; internal set; }
        // the channel's name without its leading '#'.
        public string Channel { get; internal set; }
        // the sender's login name.
        public string Username { get; internal set; }
        public bool IsBroadcaster { get; internal set; }
    }

    public class WhisperMessage
    {
        public string Username { get; internal set; }
    }
}
