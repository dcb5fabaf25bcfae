using System.Windows;

namespace mmUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs before the main window opens, so the covers folder exists before anything tries to
        /// store a cover.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            Managers.Config.PrepareFolders();
        }
    }
}
