using System;
using System.Windows.Input;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    internal class ReminderOKCommand : ICommand
    {

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Parameter must be the ReminderManager. The view model saves the choice and exits when
            // OptionSelected changes.
            ReminderManager rm = (ReminderManager)parameter;

            rm.OptionSelected = true;
        }
    }
}
