using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Telnedex.GUI.Apps.TelnedexUpdater.ViewModel;
using System.ComponentModel;

namespace Telnedex.GUI.Apps.TelnedexUpdater
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
        /// <summary>
        /// Set in OnStartup and cleared by CleanUp. CleanUp calls ExitApp only while this is
        /// non-null.
        /// </summary>
        MainViewModel viewModel;

      #region Overridden Methods

        /// <summary>
        /// Initial point of execution.  
        /// Starts all the services and puts data binding in place.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // clear brisavia environmental variables to prevent insight lockups
            this.SetupEnvironment();

            // Start the updater configuration GUI
            // If the "/silent" flag is included on the command line, don't show the GUI at start-up.  
            // It will come up later on if there is an update available (ShowGuiChanged)
            if (!Environment.GetCommandLineArgs().Contains("/silent"))
            {
                // Without "/silent" the window is shown before the view model exists. Its bindings
                // fill in once the DataContext is set below.
                TelnedexUpdater.MainWindow.Instance.Show();
            }

            // Create the DataContext for this GUI.  
            // Note that ideally we shouldn't be loading UpdateCheck classes as part of the GUI -- at 
            //  some point we should create a namespace for these updater objects, outside of the GUI namespace.

            // At this point in time, not sure when it's better to set the DataContext on the MainWindow,
            //  or create the MainViewModel object, and then have the service changed events populated
            //  back to the viewModel....This was done because we need the viewModel as a source for the
            //  data binds...
            viewModel = new MainViewModel(Dispatcher.CurrentDispatcher);
            // Created before the ShowGuiChanged subscription and StartServices, so the handler is
            // attached before any service runs.
            TelnedexUpdater.MainWindow.Instance.DataContext = viewModel;

            // Bind the TopLabel to the data context so the printer count is updated:
            Binding TopLabelBinding = new Binding("TopPanelString");
            // The source is the view model that was just set as DataContext, so this must stay
            // after that assignment.
            TopLabelBinding.Source = TelnedexUpdater.MainWindow.Instance.DataContext;
            BindingOperations.SetBinding(TelnedexUpdater.MainWindow.Instance.TopLabel, ContentControl.ContentProperty, TopLabelBinding);

            // When the main window is closing, let the view model shut down.
            TelnedexUpdater.MainWindow.Instance.Closing += new System.ComponentModel.CancelEventHandler(OnMainWindowClosing);

            // If the "/silent" flag is included on the command line, don't show the GUI, until we actually have an update available.
            if (Environment.GetCommandLineArgs().Contains("/silent"))
            {
                // Subscribe for events to update the GUI if necessary.
                viewModel.ShowGuiChanged += OnShowGuiHandler;
            }

            // Fire up the service
            // (have to hit up the services down here, so that they are attached to the viewModel.  
            // ***Note the form could get loaded sooner, with the viewModel as a TextBlocks element source***)
            viewModel.StartServices();
        }

        /// <summary>
        /// Callback for showing the GUI.  It is continually hidden at start-up if "/silent" is passed to the command line.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowGuiHandler(object sender, EventArgs e)
        {
            // If at this point we have an update, then show the GUI
            if (!TelnedexUpdater.MainWindow.Instance.IsVisible)
            {
                // ShowGuiChanged may fire more than once. The visibility check keeps repeated
                // events from calling Show again.
                TelnedexUpdater.MainWindow.Instance.Show();
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnMainWindowClosing(object sender, EventArgs e)
        {
            // Every close of the main window shuts the view model down. The close itself is not
            // cancelled here.
            viewModel.ExitApp();
        }
		
		#endregion

		#region Public Methods

        /// <summary>
        /// Calls after the first do nothing, because the field is cleared.
        /// </summary>
        public void CleanUp()
        {
            if (viewModel != null)
            {
                viewModel.ExitApp();
                viewModel = null;
            }
        }

        /// <summary>
        /// Only brings an existing window forward. It never creates one.
        /// </summary>
        public void Reactivate()
        {
            // Called when there is another attempt to start this application
            if (TelnedexUpdater.MainWindow.Instance != null)
            {
                TelnedexUpdater.MainWindow.Instance.Activate();
            }

        }
      #endregion

      #region Private Methods

        private void SetupEnvironment()
        {
            // A null value removes the variable from this process's environment only. User and
            // machine settings keep theirs, and child processes started later inherit the removal.
            Environment.SetEnvironmentVariable("STRATAPROD", null, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("STRATAVER", null, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("STRATADIR", null, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("STRATADATADIR", null, EnvironmentVariableTarget.Process);
        }

      #endregion
	}
}
