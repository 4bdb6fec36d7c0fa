using System.Windows;

namespace CytaLin
{
    /// <summary>
    /// Interaction logic for App.xaml. The application starts with the Login window.
    /// </summary>
    public partial class App : Application
    {
    }
}
