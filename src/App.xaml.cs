using System;
using System.IO;
using System.Windows;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// The start: builds the services on the user's profile and shows the New Analysis tab in the
    /// main window.
    /// </summary>
    public partial class App : Application
    {
        private AnalysisSetupVM _analysisSetup;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var profileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AGATHA");
            var configurationService = new ConfigurationService(profileFolder);

            // The main window exists before the tab is built, because the tab's start-up check for
            // a reanalysis request brings it forward.
            MainWindow = new Window { Width = 1280, Height = 800 };
            _analysisSetup = new AnalysisSetupVM(new DialogService(), configurationService, new LoggingService(profileFolder),
                new LibraryService(configurationService), new WorkflowService(configurationService));
            MainWindow.Title = _analysisSetup.Header;
            MainWindow.Content = _analysisSetup.View;
            MainWindow.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _analysisSetup?.Dispose();
        }
    }
}
