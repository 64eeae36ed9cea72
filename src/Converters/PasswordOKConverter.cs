/*
 * Packs the two bound values, a PrinterUpdateItem and then a PasswordBox, into the tuple type that
 * PasswordOKCommand casts its parameter to.
 */
using System;
using System.Windows.Data;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using System.Windows.Controls;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Converters
{
    class PasswordOKConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The order of values follows the binding, and fewer than two values throws.
            Tuple<PrinterUpdateItem, PasswordBox> tuple = new Tuple<PrinterUpdateItem, PasswordBox>((PrinterUpdateItem)values[0], (PasswordBox)values[1]);
            return tuple;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: nothing is converted back.
            return null;
        }
    }
}
