// Stand-in for the printer software's printer status types and service (a device and its host
// program, not rebuilt): the printers come from Printers.xml beside the program.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using Telnedex.ServiceTypes.PrinterStatus;

namespace Telnedex.ServiceTypes.PrinterStatus
{
    /// <summary>The names are the version table's gender keys.</summary>
    public enum GenderType { _200mc, mc360, mc360l, vt2s, vt2l }

    public class Gender
    {
        public string GenderShortString { get; internal set; }
        public GenderType Type { get; internal set; }
    }

    public class Printer
    {
        public string Name { get; internal set; }
        public string IPAddress { get; internal set; }
        public string SerialNumber { get; internal set; }
        public Gender Gender { get; internal set; }
    }

    public class PrinterStatusItem : INotifyPropertyChanged
    {
        string statusString = "...";
        string currentControllerVersion = "...";

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public Printer Printer { get; internal set; }

        public string StatusString
        {
            get { return statusString; }
            internal set { if (statusString != value) { statusString = value; PropertyChanged(this, new PropertyChangedEventArgs("StatusString")); } }
        }

        public string CurrentControllerVersion
        {
            get { return currentControllerVersion; }
            internal set { if (currentControllerVersion != value) { currentControllerVersion = value; PropertyChanged(this, new PropertyChangedEventArgs("CurrentControllerVersion")); } }
        }
    }

    static class PrinterData
    {
        public static XElement Load()
        {
            return XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printers.xml")).Root;
        }
    }
}

namespace Telnedex.ServiceLayer.PrinterStatus
{
    /// <summary>
    /// Lists the printers of the data file, each starting at "...", and fills and refreshes them
    /// from the file on the dispatcher every pollSeconds until Shutdown.
    /// </summary>
    public class PrinterStatusService
    {
        readonly ObservableCollection<PrinterStatusItem> items = new ObservableCollection<PrinterStatusItem>();
        readonly DispatcherTimer timer;

        /// <param name="refresh">false lists the printers without ever filling them.</param>
        /// <param name="timeoutMinutes">Not used by the stand-in.</param>
        public PrinterStatusService(Dispatcher dispatcher, string product, string version, int pollSeconds, bool refresh, double timeoutMinutes)
        {
            foreach (XElement p in PrinterData.Load().Elements("printer"))
            {
                Gender gender = new Gender { Type = (GenderType)Enum.Parse(typeof(GenderType), (string)p.Attribute("gender")), GenderShortString = (string)p.Attribute("genderName") };
                items.Add(new PrinterStatusItem { Printer = new Printer { Name = (string)p.Attribute("name"), IPAddress = (string)p.Attribute("ip"), SerialNumber = (string)p.Attribute("serial"), Gender = gender } });
            }
            if (dispatcher != null && refresh)
            {
                timer = new DispatcherTimer(TimeSpan.FromSeconds(pollSeconds), DispatcherPriority.Normal, (s, e) => Refresh(), dispatcher);
                dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Refresh));
            }
        }

        public ObservableCollection<PrinterStatusItem> GetPrinterStatus()
        {
            return items;
        }

        public void Shutdown()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        void Refresh()
        {
            XElement data = PrinterData.Load();
            foreach (PrinterStatusItem item in items.ToList())
            {
                XElement p = data.Elements("printer").FirstOrDefault(e => (string)e.Attribute("name") == item.Printer.Name);
                item.CurrentControllerVersion = p == null ? "" : (string)p.Attribute("controllerVersion");
                item.StatusString = p == null ? "Offline" : (string)p.Attribute("status");
            }
        }
    }
}
