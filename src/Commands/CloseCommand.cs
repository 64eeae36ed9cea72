using System;
using System.Windows.Input;
using Telnedex.GUI.Apps.TelnedexUpdater.ViewModel;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    /// <summary>
    /// Closes the main window, or first offers the reminder prompt when a silent launch leaves
    /// updates untaken.
    /// </summary>
    internal class CloseCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Parameter must be the MainViewModel. Only a silent launch subscribes to the reminder
            // choice, which saves it and exits.
            MainViewModel mvm = (MainViewModel)parameter;
            mvm.CheckForUpdatesNotTaken();

            if (mvm.IsSilent && !mvm.AllUpdatesTaken)
            {
                mvm.ReminderPromptHidden = false;
            }
            else
            {
                // The window's Closing handler shuts the application down.
                MainWindow.Instance.Close();
            }
        }
    }
}
