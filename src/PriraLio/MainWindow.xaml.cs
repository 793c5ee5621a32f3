/*
 * Shows the main page in the frame at start-up, and the two click handlers switch the frame
 * between that page and the about page.
 */
using System.Windows;

namespace PriraLio
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainFrame.Navigate(Common_Class.mainPage);
        }

        private void Spinner_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(Common_Class.mainPage);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(Common_Class.about);
        }
    }
}
