// Stand-in for the TwitchLib.Client package, which the registry here does not serve: a timeout
// is sent as Twitch's /timeout chat command.
using System;

namespace TwitchLib.Client.Extensions
{
    public static class TimeoutUserExt
    {
        public static void TimeoutUser(this TwitchClient client, string channel, string viewer, TimeSpan duration, string message)
        {
            client.SendMessage(channel, $"/timeout {viewer} {(int)duration.TotalSeconds} {message}");
        }
    }
}
