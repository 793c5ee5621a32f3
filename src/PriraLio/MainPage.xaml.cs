/*
 * Runs a spinning-wheel game in a WPF page. A settings file fills a list box with weighted entries
 * and chat settings, and a dispatcher timer scrolls that list through spin-up, hold, random hold
 * and spin-down phases. On each tick the entry under the list's vertical centre is selected, so
 * whatever sits there when the wheel stops is the result. The Reset phase stops the timer,
 * announces the result in chat through the bot and runs that entry's commands, one of which can
 * start another spin.
 */
using DrWPF.Windows.Controls;
using Microsoft.Win32;
using static PriraLio.NRWTwitchLibChatBot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace PriraLio
{
	public partial class MainPage : Page
	{
		private enum phase
		{
			SpinUp,
			Hold,
			RandomHold,
			SpinDown,
			Reset
		}

		/// <summary>
		/// Per-spin state that RunSpin rebuilds. The phase counters count timer ticks, not elapsed
		/// time.
		/// </summary>
		private struct Spinner
		{
			public phase CurrentPhase;
			public double speedMultiplier;
			public double RandomTime;
			public double cHoldTime;
			public double cRandomTime;
			/// <summary>
			/// Throttles the blip sound. Its default value lies far in the past, so the first
			/// selection always beeps.
			/// </summary>
			public DateTime cBeepTime;
		}

		public string ChatSpinnerName { get; internal set; }

		private DispatcherTimer spinTimer = new DispatcherTimer();
		private Spinner cSpinner;

		public MainPage()
		{
			InitializeComponent();
			TwitchInfo.mainPage = this;
			new SoundPlayer(Properties.Resources.Silent).Play();
			spinTimer.Tick += SpinTimer_Tick;
			// Every phase length below counts ticks, so how long a spin takes in real time depends
			// on how often the dispatcher actually delivers ticks.
			spinTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
		}

		private void SpinTimer_Tick(object sender, EventArgs e)
		{
			// Copied on every tick so that a name assigned through ChatSpinnerName elsewhere shows
			// in the box.
			SpinnerName.Text = ChatSpinnerName;
			Select_MiddleNode();
			switch (cSpinner.CurrentPhase)
			{
				case phase.SpinUp:
					// Speed rises by 0.1 per tick until it reaches MaxSpeed. With MaxSpeed 5 that
					// takes about 50 ticks, after which the list moves 0.25 per tick.
					cSpinner.speedMultiplier += 0.1;
					if (cSpinner.speedMultiplier >= Convert.ToDouble(MaxSpeed_Textbox.Text))
					{
						cSpinner.CurrentPhase = phase.Hold;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinner.speedMultiplier;
					break;
				case phase.Hold:
					cSpinner.cHoldTime += 1.0;
					if (cSpinner.cHoldTime >= Convert.ToDouble(HoldTime_Textbox.Text))
					{
						cSpinner.CurrentPhase = phase.RandomHold;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinner.speedMultiplier;
					break;
				case phase.RandomHold:
					// Drawn once per spin because RunSpin zeroes RandomTime. Random.Next excludes
					// its upper bound, so MinRand 10 and MaxRand 20 give a hold of 10 to 19 ticks.
					if (cSpinner.RandomTime == 0.0)
					{
						cSpinner.RandomTime = new Random().Next(Convert.ToInt32(MinRand_Textbox.Text), Convert.ToInt32(MaxRand_Textbox.Text));
					}
					cSpinner.cRandomTime += 1.0;
					if (cSpinner.cRandomTime >= cSpinner.RandomTime)
					{
						cSpinner.CurrentPhase = phase.SpinDown;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinner.speedMultiplier;
					break;
				case phase.SpinDown:
					cSpinner.speedMultiplier -= 0.1;
					if (cSpinner.speedMultiplier <= 0.0)
					{
						cSpinner.CurrentPhase = phase.Reset;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinner.speedMultiplier;
					break;
				case phase.Reset:
					// The timer stops before the commands run, so a {SPIN} command that restarts
					// it begins a fresh spin.
					spinTimer.Stop();
					if (SpinnerListbox.SelectedItem == null)
					{
						break;
					}
					Bot.Send_Chat($"{SpinnerName.Text} Got: {((ListBoxItem)SpinnerListbox.SelectedItem).Content}!");
					SpinCommands((XmlNode)((ListBoxItem)SpinnerListbox.SelectedItem).Tag);
					break;
			}
		}

		/// <summary>
		/// Splits the entry's Command attribute on semicolons and checks each non-empty token for
		/// every marker independently, so one token can both send chat and trigger sounds or a
		/// spin. For example, "!hug {PLAYER};{POWERUP}" sends "!hug" followed by the name, then
		/// plays the power-up sound.
		/// </summary>
		private void SpinCommands(XmlNode wheelItem)
		{
			foreach (string token in wheelItem.Attributes["Command"].InnerXml.Split(';'))
			{
				if (token != "")
				{
					string command = token.Replace("{PLAYER}", ChatSpinnerName);
					if (command.Substring(0, 1) == "!")
					{
						Bot.Send_Chat(command);
					}
					if (command.Contains("{SPIN}"))
					{
						RunSpin();
					}
					if (command.Contains("{PLAYEMOTE}"))
					{
						// After substitution, the whole token is used as a sound file path and is
						// played only if that file exists.
						command = command.Replace("{PLAYEMOTE}", ChatSpinnerName);
						if (File.Exists(command))
						{
							new SoundPlayer(command).Play();
						}
					}
					if (command.Contains("{POWERUP}"))
					{
						new SoundPlayer(Properties.Resources.PowerUp).Play();
					}
					if (command.Contains("{NOTHING}"))
					{
						new SoundPlayer(Properties.Resources.Nothing).Play();
					}
					if (command.Contains("{WHA}"))
					{
						new SoundPlayer(Properties.Resources.Wha).Play();
					}
				}
			}
		}

		/// <summary>
		/// Selects the item whose span covers the list's vertical centre. With a height of 300 the
		/// centre is 150, so an item at y 140 with height 20 is chosen. Already-selected items are
		/// skipped, so the blip sounds only when a new item arrives, and at most once per 100 ms.
		/// </summary>
		private void Select_MiddleNode()
		{
			foreach (ListBoxItem item in SpinnerListbox.Items)
			{
				double y = item.TranslatePoint(default(Point), SpinnerListbox).Y;
				double value = SpinnerListbox.ActualHeight / 2.0;
				if (value >= y && value <= y + item.ActualHeight && !item.IsSelected)
				{
					if ((DateTime.Now - cSpinner.cBeepTime).TotalMilliseconds >= 100)
					{
						cSpinner.cBeepTime = DateTime.Now;
						Play_Sound();
					}
					item.IsSelected = true;
				}
			}
		}

		private void Load_Spinner_Button(object sender, RoutedEventArgs e)
		{
			// An existing client is disconnected and any error is ignored. A new Bot is created at
			// the end from the newly loaded settings.
			if (TwitchInfo.Client != null)
			{
				try
				{
					TwitchInfo.Client.Disconnect();
				}
				catch (Exception)
				{
				}
			}
			List<ListBoxItem> list = new List<ListBoxItem>();
			string fileName;
			// Holding left Shift loads the file from a fixed remote address instead of opening the
			// dialog.
			if (Keyboard.IsKeyDown(Key.LeftShift))
			{
				fileName = "https://downloads.example/installers/WheelSettings.ssf";
			}
			else
			{
				fileName = GetFile();
			}
			if (fileName == "")
			{
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(fileName);
			// Each setting is optional, and a missing node leaves the earlier value in place.
			if (xmlDocument.SelectSingleNode("root/Settings/BotToken") != null)
			{
				TwitchInfo.BotToken = xmlDocument.SelectSingleNode("root/Settings/BotToken").InnerText;
			}
			if (xmlDocument.SelectSingleNode("root/Settings/BotUserName") != null)
			{
				TwitchInfo.BotUserName = xmlDocument.SelectSingleNode("root/Settings/BotUserName").InnerText;
			}
			if (xmlDocument.SelectSingleNode("root/Settings/ChannelName") != null)
			{
				TwitchInfo.ChannelName = xmlDocument.SelectSingleNode("root/Settings/ChannelName").InnerText;
			}
			foreach (XmlNode wheelItem in xmlDocument.SelectNodes("root/WheelItems/WheelItem"))
			{
				// Size acts as a weight: Size 3 adds three slots. A missing or non-numeric Size
				// counts as 1, and zero or a negative value adds nothing.
				if (!int.TryParse(wheelItem.Attributes["Size"]?.InnerXml, out var size))
				{
					size = 1;
				}
				for (int i = 0; i < size; i++)
				{
					ListBoxItem listBoxItem = new ListBoxItem();
					listBoxItem.Content = wheelItem.Attributes["DisplayName"].InnerXml;
					listBoxItem.ToolTip = listBoxItem.Content.ToString();
					// Tag keeps the source node so that SpinCommands can read the winning item's
					// Command attribute.
					listBoxItem.Tag = wheelItem;
					listBoxItem.HorizontalContentAlignment = HorizontalAlignment.Center;
					listBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
					listBoxItem.FontWeight = FontWeights.Bold;
					listBoxItem.Height = 20.0;
					listBoxItem.Foreground = Brushes.DeepPink;
					listBoxItem.Background = new LinearGradientBrush(Color.FromArgb(byte.MaxValue, byte.MaxValue, 128, 178), Colors.Pink, new Point(0.5, 0.0), new Point(0.5, 1.0));
					list.Add(listBoxItem);
				}
			}
			SpinnerListbox.ItemsSource = list;
			// Created only after the settings fields above have been assigned.
			new Bot();
		}

		public string GetFile()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Spinner Settings File|*.SSF";
			openFileDialog.DefaultExt = ".SSF";
			// The dialog result is ignored. Cancelling leaves FileName empty, which the caller
			// treats as no file chosen.
			openFileDialog.ShowDialog();
			if (openFileDialog.FileName != "")
			{
				return openFileDialog.FileName;
			}
			return "";
		}

		private void Spin_Button(object sender, RoutedEventArgs e)
		{
			RunSpin();
		}

		public void RunSpin()
		{
			// Zeroing every counter, including RandomTime, makes each spin start at speed 0 in
			// SpinUp and draw a new random hold.
			cSpinner.cHoldTime = 0.0;
			cSpinner.cRandomTime = 0.0;
			cSpinner.RandomTime = 0.0;
			cSpinner.CurrentPhase = phase.SpinUp;
			cSpinner.speedMultiplier = 0.0;
			spinTimer.Start();
		}

		private void Play_Sound()
		{
			new SoundPlayer(Properties.Resources.blip3).Play();
		}

		private void SpinnerName_TextChanged(object sender, TextChangedEventArgs e)
		{
			ChatSpinnerName = SpinnerName.Text;
		}
	}
}
