/*
 * Shows the app's version on an about page, opens the link stored in a clicked TextBlock's Tag,
 * and formats version text from ClickOnce deployment data. Common_Class keeps one MainPage and one
 * about page in static fields, so every caller gets the same page instances.
 */
using System.Deployment.Application;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Forms
{
    /// <summary>
    /// Interaction logic for about.xaml
    /// </summary>
    public partial class about : Page
    {
        public about()
        {
            InitializeComponent();
            // Passing true asks for the bare number, so the text becomes "Version: " plus the
            // deployment version or the fixed not-deployed marker.
            VersionTag.Text = "Version: " + Version_Number(true);
        }
        private void OpenWebPage(object sender, MouseButtonEventArgs e)
        {
            // The cast throws unless the handler is attached to a TextBlock, and a null Tag throws
            // on ToString.
            var link = (TextBlock)sender;
            string url = link.Tag.ToString();
            // An empty Tag means the block has no link, so the click is ignored.
            if (url == "")
            {
                return;
            }

            // The Tag string is handed to the shell, which opens it with its registered handler.
            Process.Start(url);
        }
        private void back_main(object sender, RoutedEventArgs e)
        {
        }
        public static string Version_Number(bool Number_Only = false)
        {
            string version = "";
            // CurrentDeployment throws when the app is not network deployed, so it is read only
            // inside this check.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;

                if (Number_Only)
                {
                    version += ad.CurrentVersion.ToString();
                }
                else
                {
                    version += "Local Deployment Build: " + ad.CurrentVersion.ToString();
                }
            }
            else
            {
                if (Number_Only)
                {
                    version += "ND0.0.0.0";
                }
                else
                {
                    version += "Not deployed. Build Number Not Available.";
                }
            }
            return version;
        }
    }
}

namespace PriraLio
{
    internal class Common_Class
    {
        public static MainPage mainPage = new MainPage();
        public static Forms.about about = new Forms.about();
    }
}
