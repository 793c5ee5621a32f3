using DrWPF.Windows.Controls;
using Microsoft.Win32;
using static PriraLio.NRWTwitchLibChatBot;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Runtime.CompilerServices;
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

		private struct Spinner
		{
			public phase CurrentPhase;
			public double speedMultiplier;
			public double RandomTime;
			public double cHoldTime;
			public double cRandomTime;
			public DateTime cBeepTime;
		}

		public string ChatSpinnerName { get; internal set; }

		private DispatcherTimer DSPT = new DispatcherTimer();
		private Spinner cSpinneer = default(Spinner);

		public MainPage()
		{
			InitializeComponent();
			TwitchInfo.mainPage = this;
			SoundPlayer soundPlayer = new SoundPlayer((Stream)Properties.Resources.Silent);
			soundPlayer.Play();
			DSPT.Tick += DSPT_Tick;
			DSPT.Interval = new TimeSpan(0, 0, 0, 0, 1);
		}

		private void DSPT_Tick(object sender, EventArgs e)
		{
			SpinnerName.Text = ChatSpinnerName;
			Select_MiddleNode();
			switch (cSpinneer.CurrentPhase)
			{
				case phase.SpinUp:
					cSpinneer.speedMultiplier += 0.1;
					if (cSpinneer.speedMultiplier >= Convert.ToDouble(MaxSpeed_Textbox.Text))
					{
						cSpinneer.CurrentPhase = phase.Hold;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinneer.speedMultiplier;
					break;
				case phase.Hold:
					cSpinneer.cHoldTime += 1.0;
					if (cSpinneer.cHoldTime >= Convert.ToDouble(HoldTime_Textbox.Text))
					{
						cSpinneer.CurrentPhase = phase.RandomHold;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinneer.speedMultiplier;
					break;
				case phase.RandomHold:
					if (cSpinneer.RandomTime == 0.0)
					{
						Random random = new Random();
						cSpinneer.RandomTime = random.Next(Convert.ToInt32(MinRand_Textbox.Text), Convert.ToInt32(MaxRand_Textbox.Text));
					}
					cSpinneer.cRandomTime += 1.0;
					if (cSpinneer.cRandomTime >= cSpinneer.RandomTime)
					{
						cSpinneer.CurrentPhase = phase.SpinDown;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinneer.speedMultiplier;
					break;
				case phase.SpinDown:
					cSpinneer.speedMultiplier -= 0.1;
					if (cSpinneer.speedMultiplier <= 0.0)
					{
						cSpinneer.CurrentPhase = phase.Reset;
					}
					SpinnerListbox.Offset -= 0.05 * cSpinneer.speedMultiplier;
					break;
				case phase.Reset:
					DSPT.Stop();
					if (SpinnerListbox.SelectedItem == null)
					{
						break;
					}
					Bot.Send_Chat($"{SpinnerName.Text} Got: {((ListBoxItem)SpinnerListbox.SelectedItem).Content}!");
					SpinCommands((XmlNode)((ListBoxItem)SpinnerListbox.SelectedItem).Tag);
					break;
			}
		}

		private void SpinCommands(XmlNode commands)
		{
			string[] array = commands.Attributes["Command"].InnerXml.ToString().Split(new char[1]
			{
				';'
			});
			string[] array2 = array;
			foreach (string text in array2)
			{
				if (!(text == "") && text.Length >= 1)
				{
					string text2 = text.Replace("{PLAYER}", ChatSpinnerName);
					if (text2.Substring(0, 1) == "!")
					{
						Bot.Send_Chat(text2);
					}
					if (text2.Contains("{SPIN}"))
					{
						RunSpin();
					}
					if (text2.Contains("{PLAYEMOTE}"))
					{
						text2 = text2.Replace("{PLAYEMOTE}", ChatSpinnerName);
						if (File.Exists(text2))
						{
							SoundPlayer soundPlayer = new SoundPlayer(text2);
							soundPlayer.Play();
						}
					}
					if (text2.Contains("{POWERUP}"))
					{
						SoundPlayer soundPlayer2 = new SoundPlayer((Stream)Properties.Resources.PowerUp);
						soundPlayer2.Play();
					}
					if (text2.Contains("{NOTHING}"))
					{
						SoundPlayer soundPlayer3 = new SoundPlayer((Stream)Properties.Resources.Nothing);
						soundPlayer3.Play();
					}
					if (text2.Contains("{WHA}"))
					{
						SoundPlayer soundPlayer4 = new SoundPlayer((Stream)Properties.Resources.Wha);
						soundPlayer4.Play();
					}
				}
			}
		}

		private void Select_MiddleNode()
		{
			foreach (ListBoxItem item in SpinnerListbox.Items)
			{
				double y = item.TranslatePoint(default(Point), SpinnerListbox).Y;
				double value = SpinnerListbox.ActualHeight / 2.0;
				if (value >= y && value <= y + item.ActualHeight && !item.IsSelected)
				{
					if (!((DateTime.Now - cSpinneer.cBeepTime).TotalMilliseconds < 100))
					{
						cSpinneer.cBeepTime = DateTime.Now;
						Play_Sound();
					}
					item.IsSelected = true;
				}
			}
		}

		private void Load_Spinner_Button(object sender, RoutedEventArgs e)
		{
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
			string fileName = "";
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
			foreach (XmlNode item3 in xmlDocument.SelectNodes("root/WheelItems/WheelItem"))
			{
				if (!int.TryParse(item3.Attributes["Size"]?.InnerXml, out var result))
				{
					result = 1;
				}
				for (int i = 0; i < result; i++)
				{
					ListBoxItem listBoxItem = new ListBoxItem();
					listBoxItem.Content = item3.Attributes["DisplayName"].InnerXml;
					listBoxItem.ToolTip = listBoxItem.Content.ToString();
					listBoxItem.Tag = item3;
					listBoxItem.HorizontalContentAlignment = HorizontalAlignment.Center;
					listBoxItem.VerticalContentAlignment = VerticalAlignment.Center;
					listBoxItem.FontWeight = FontWeights.Bold;
					double num = 20.0;
					listBoxItem.Height = num;
					LinearGradientBrush linearGradientBrush = new LinearGradientBrush(Color.FromArgb(byte.MaxValue, byte.MaxValue, 128, 178), Colors.Pink, new Point(0.5, 0.0), new Point(0.5, 1.0));
					listBoxItem.Foreground = Brushes.DeepPink;
					listBoxItem.Background = linearGradientBrush;
					list.Add(listBoxItem);
				}
			}
			SpinnerListbox.ItemsSource = list;
			Bot bot = new Bot();
		}

		public string GetFile()
		{
			string text = "";
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Spinner Settings File|*.SSF";
			openFileDialog.DefaultExt = ".SSF";
			bool? flag = openFileDialog.ShowDialog();
			if (openFileDialog.FileName != "")
			{
				return openFileDialog.FileName;
			}
			return text;
		}

		private void Spin_Button(object sender, RoutedEventArgs e)
		{
			RunSpin();
		}

		public void RunSpin()
		{
			cSpinneer.cHoldTime = 0.0;
			cSpinneer.cRandomTime = 0.0;
			cSpinneer.RandomTime = 0.0;
			cSpinneer.CurrentPhase = phase.SpinUp;
			cSpinneer.speedMultiplier = 0.0;
			DSPT.Start();
		}

		private void Play_Sound()
		{
			Stream stream = Properties.Resources.blip3;
			SoundPlayer soundPlayer = new SoundPlayer(stream);
			soundPlayer.Play();
		}

		private void SpinnerName_TextChanged(object sender, TextChangedEventArgs e)
		{
			ChatSpinnerName = SpinnerName.Text;
		}
	}
}
