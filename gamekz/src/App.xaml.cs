/*
 * Application class: loads its XAML, then on startup makes a new MainPage the root visual.
 */
using System.Windows;

namespace gamekz
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
