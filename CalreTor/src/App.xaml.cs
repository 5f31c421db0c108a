using System.Windows;

namespace CalreTor {
    /// <summary>
    /// Logica di interazione per App.xaml
    /// </summary>
    public partial class App : Application
    {
       

        private void App_Startup(object sender, StartupEventArgs e)
        {

            // The window is built here because App.xaml sets no StartupUri.
            MainWindow mainWindow = new MainWindow();


            mainWindow.Show();
        }
    }
}
