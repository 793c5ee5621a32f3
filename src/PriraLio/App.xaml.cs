using System.Windows;

namespace PriraLio
{
    public partial class App : Application
    {
    }
}
