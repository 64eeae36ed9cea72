/*
 * Checks the password typed for a printer update item against the one stored for that item. An
 * empty stored password or a match sets the item's PasswordOK flag. A mismatch clears the box and
 * refocuses it, leaving the flag as it was. Any exception, including a parameter of the wrong
 * type, is only traced.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using Telnedex.GUI.Apps.TelnedexUpdater.ViewModel;
using System.Diagnostics;


namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    internal class PasswordOKCommand : ICommand
    {
        /// <summary>
        /// Always enabled, and CanExecuteChanged is never raised, so the control bound to this
        /// command is never disabled by it.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            try
            {
                // The parameter is the tuple that PasswordOKConverter builds from the item and its
                // password box.
                Tuple<PrinterUpdateItem, PasswordBox> pair = (Tuple<PrinterUpdateItem, PasswordBox>)parameter;
                PrinterUpdateItem pui = pair.Item1;
                PasswordBox passBox = pair.Item2;

                if (TelnedexInteropAPI.GetPassword(pui) == "")                                  // No password required
                {
                    pui.PasswordOK = true;
                }
                                
                else
                {
                    if (passBox.Password == TelnedexInteropAPI.GetPassword(pui))                // Password matched
                    {
                        pui.PasswordOK = true;
                    }
                    else                                                                    // Didn't match - clear the box and focus for retry
                    {
                        passBox.Clear();
                        passBox.Focus();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("*** Exception in PasswordOKCommand:  {0}", e.ToString()));
            }
        }
    }
}
