using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    /// <summary>
    /// Runs one update attempt per execution on the PrinterUpdateItem passed as the parameter. It
    /// stays disabled until that attempt reports AttemptCompleted.
    /// </summary>
    class UpdatePrinterCommand : ICommand
    {
        private const string IsUpdatingPropertyName = "IsUpdating";

        PrinterUpdateItem pui;
        UpdatePrinter updatePrinterItem;

        public bool CanExecute(object parameter)
        {
            return !IsUpdating;
        }

        bool isUpdating;
        /// <summary>
        /// Boolean property used to evaluate whether the associated ui element is available for use
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return isUpdating;
            }
            set
            {
                isUpdating = value;

                // Raised on every set, even when the value is unchanged. The event starts with an
                // empty delegate, so it is never null here.
                CanExecuteChanged(this, new EventArgs());
            }
        }

        public void Execute(object commandParameter)
        {
            // The parameter must be a PrinterUpdateItem. Any other type throws
            // InvalidCastException, and null throws on the next use of pui.
            pui = (PrinterUpdateItem)commandParameter;

            IsUpdating = true;
            pui.SendReport = true;


            // Makes sure that the last instance is over
            updatePrinterItem = null;

            // instances start from scratch
             updatePrinterItem = new UpdatePrinter(pui);
           
                // Subscribe before starting. The attempt can finish inside newStartUpdateProcess,
                // for example when authentication fails, and AttemptCompleted would otherwise be
                // missed.
                updatePrinterItem.PropertyChanged += OnPropertyChangedHandler;    
                                
                updatePrinterItem.newStartUpdateProcess();
           
        }

        /// <summary>
        /// Any changes here will cause a ui item to be appropriately disabled (like a button) and thus prevent a second update
        /// Also controls the restartt of downloading and sending the UPG.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };


        public void OnPropertyChangedHandler(Object sender, PropertyChangedEventArgs e)
        {
            // Detaching here means an old UpdatePrinter can no longer reset IsUpdating while a
            // later execution is running.
            if( (e.PropertyName == "AttemptCompleted") && updatePrinterItem.AttemptCompleted)
            {
                IsUpdating = false;
                updatePrinterItem.PropertyChanged -= OnPropertyChangedHandler;
            }
        }

    }
}
