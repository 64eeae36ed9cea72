/*
 * Opens the About window as a modal dialog owned by the application's main window, with the
 * MainViewModel passed as the command parameter as its data context.
 */
using System;
using System.Windows.Input;
using System.Windows;
using Telnedex.GUI.Apps.TelnedexUpdater.ViewModel;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    /// <summary>
    /// Display the About window
    /// </summary>
    class AboutUpdaterCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object commandParameter)
        {
            // A parameter of any other type throws InvalidCastException here.
            MainViewModel mvm = (MainViewModel)commandParameter;
            AboutWindow win = new AboutWindow();

            win.DataContext = mvm;
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();  
        }
    }
}
