/*
 * Marks a reminder as canceled by setting IsCanceled on the ReminderManager passed as the command
 * parameter, which raises PropertyChanged for its listeners.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telnedex.GUI.Apps.TelnedexUpdater.Events;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder;
using Telnedex.GUI.Apps.TelnedexUpdater.ViewModel;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    internal class ReminderCancelCommand : ICommand
    {

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Any other parameter type throws InvalidCastException.
            ReminderManager rm = (ReminderManager)parameter;

            rm.IsCanceled = true;
        }
    }
}
