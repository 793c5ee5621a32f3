/*
 * Connects a chat bot to a Twitch channel through TwitchLib and turns certain chat messages into
 * wheel spins on a shared MainPage. TwitchInfo's user name, token, channel and mainPage must be
 * set before a Bot is constructed. The constructor builds the client, stores it in TwitchInfo,
 * wires the event handlers and connects, which lets the static Send_Chat reach the client without
 * a Bot reference. Incoming messages may time out a user or set the spinner name and call RunSpin,
 * and whispers get a fixed reply.
 */
using System;
using TwitchLib.Client;
using TwitchLib.Client.Extensions;
using TwitchLib.Client.Models;

namespace PriraLio
{
    class NRWTwitchLibChatBot
    {
        /// <summary>
        /// Shared process-wide state; the internal setters limit assignment to this assembly.
        /// </summary>
        public static class TwitchInfo
        {
            public static string BotUserName { get; internal set; }
            public static string BotToken { get; internal set; }
            public static string ChannelName { get; internal set; }

            public static TwitchClient Client { get; internal set; }

            public static MainPage mainPage { get; internal set; }
        }

        public class Bot
        {
            public Bot()
            {
                // A null or empty setting returns early without touching Client, so no connection
                // is made.
                if
                (
                    TwitchInfo.BotUserName == null ||
                    TwitchInfo.BotToken == null ||
                    TwitchInfo.ChannelName == null
                )
                    return;

                if
                (
                    (TwitchInfo.BotUserName == "") ||
                    (TwitchInfo.BotToken == "") ||
                    (TwitchInfo.ChannelName == "")
                )
                    return;

                ConnectionCredentials credentials = new ConnectionCredentials(TwitchInfo.BotUserName, TwitchInfo.BotToken);

                // The client is stored before Connect because the join handler and Send_Chat reach
                // it only through TwitchInfo.
                TwitchInfo.Client = new TwitchClient();
                TwitchInfo.Client.Initialize(credentials, TwitchInfo.ChannelName);


                // Handlers are attached before Connect so events raised while connecting are not
                // missed.
                TwitchInfo.Client.OnLog += Client_OnLog;
                TwitchInfo.Client.OnJoinedChannel += Client_OnJoinedChannel;
                TwitchInfo.Client.OnMessageReceived += Client_OnMessageReceived;
                TwitchInfo.Client.OnWhisperReceived += Client_OnWhisperReceived;
                TwitchInfo.Client.OnNewSubscriber += Client_OnNewSubscriber;
                TwitchInfo.Client.OnConnected += Client_OnConnected;

                TwitchInfo.Client.Connect();
            }

            public static void Send_Chat(string txt)
            {
                // A null client means no Bot has connected yet; any send exception is caught, so
                // callers never see one.
                if (TwitchInfo.Client != null)
                {
                    try
                    {
                        TwitchInfo.Client.SendMessage(TwitchInfo.ChannelName, txt);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            private void Client_OnLog(object sender, TwitchLib.Client.Events.OnLogArgs e)
            {
                Console.WriteLine($"{e.DateTime}: {e.BotUsername} - {e.Data}");
            }

            private void Client_OnConnected(object sender, TwitchLib.Client.Events.OnConnectedArgs e)
            {
                Console.WriteLine($"Connected to {e.AutoJoinChannel}");
            }

            private void Client_OnJoinedChannel(object sender, TwitchLib.Client.Events.OnJoinedChannelArgs e)
            {
                TwitchInfo.Client.SendMessage(e.Channel, "PriraLio is Online!");
            }

            private void Client_OnMessageReceived(object sender, TwitchLib.Client.Events.OnMessageReceivedArgs e)
            {
                // Contains is a case-sensitive substring test, so the word also matches inside
                // longer words; the timeout lasts one second.
                if (e.ChatMessage.Message.Contains("badword"))
                    TwitchInfo.Client.TimeoutUser(e.ChatMessage.Channel, e.ChatMessage.Username, TimeSpan.FromSeconds(1), "Bad word! Go to the corner!");

                // Only the broadcaster can trigger this, and lowercasing makes "!SPIN" match too.
                if (e.ChatMessage.IsBroadcaster && e.ChatMessage.Message.ToLower() == "!spin")
                {
                    TwitchInfo.mainPage.ChatSpinnerName = e.ChatMessage.Username;
                    TwitchInfo.mainPage.RunSpin();
                }

                // The redeemer's name is what remains after the fixed suffix is removed, e.g.
                // "alice just redeemed Spin the Wheel PogChamp" gives "alice"; if the suffix
                // differs, the whole message becomes the name.
                if (e.ChatMessage.Username.ToLower() == "streamelements" && e.ChatMessage.Message.Contains("just redeemed Spin the Wheel"))
                {
                    string ChatUsername = "";
                    try
                    {
                        ChatUsername = e.ChatMessage.Message.Replace(" just redeemed Spin the Wheel PogChamp", "");
                    }
                    catch (Exception)
                    { }

                    // mainPage must already be set in TwitchInfo, or these calls throw.
                    TwitchInfo.mainPage.ChatSpinnerName = ChatUsername;
                    TwitchInfo.mainPage.RunSpin();
                }
            }


            private void Client_OnWhisperReceived(object sender, TwitchLib.Client.Events.OnWhisperReceivedArgs e)
            {
                TwitchInfo.Client.SendWhisper(e.WhisperMessage.Username, "Thank you for your whisper, Please use the normal chatroom for all commands.");
            }
            private void Client_OnNewSubscriber(object sender, TwitchLib.Client.Events.OnNewSubscriberArgs e)
            {
            }
        }
    }
}
