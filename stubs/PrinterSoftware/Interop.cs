// Stand-in for the printer software's interop library (a device and its host program, not
// rebuilt): passwords come from Printers.xml, and sending an upgrade file copies it into a folder
// that stands for the printer.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Telnedex.ServiceTypes.PrinterStatus;

namespace Telnedex.Insight.Interop
{
    public interface IInsightJob
    {
        event ProgressChangedEventHandler AdminProgressChanged;
        event EventHandler<SendUPGCompletedEventArgs> SendUPGCompleted;
        bool IsBusy();
        void SendUPGAsync(string ipAddress, string printerName, string upgPath);
        void CancelAsync();
        string GetAdminPassword(string printerName);
        string GetUpdatePassword();
    }

    /// <summary>CmdResult is empty when the send succeeded.</summary>
    public class SendUPGCompletedEventArgs : AsyncCompletedEventArgs
    {
        public SendUPGCompletedEventArgs(string cmdResult, bool cancelled) : base(null, cancelled, null)
        {
            CmdResult = cmdResult;
        }

        public string CmdResult { get; private set; }
    }

    public class InsightAPI
    {
        public static InsightAPI API { get; } = new InsightAPI();
        public IInsightJob Job { get; } = new InsightJob();
    }

    class InsightJob : IInsightJob
    {
        volatile bool busy;
        volatile bool cancel;

        public event ProgressChangedEventHandler AdminProgressChanged = delegate { };
        public event EventHandler<SendUPGCompletedEventArgs> SendUPGCompleted = delegate { };

        public bool IsBusy()
        {
            return busy;
        }

        public void CancelAsync()
        {
            cancel = true;
        }

        public string GetAdminPassword(string printerName)
        {
            return PrinterData.Load().Elements("printer").Where(p => (string)p.Attribute("name") == printerName).Select(p => (string)p.Attribute("adminPassword")).FirstOrDefault() ?? "";
        }

        public string GetUpdatePassword()
        {
            return (string)PrinterData.Load().Attribute("updatePassword");
        }

        /// <summary>
        /// Copies the file to %TEMP%\TelnedexPrinters\&lt;ip&gt; on a worker thread; progress and
        /// completion are raised on the caller's synchronization context.
        /// </summary>
        public void SendUPGAsync(string ipAddress, string printerName, string upgPath)
        {
            busy = true;
            cancel = false;
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            ThreadPool.QueueUserWorkItem(state =>
            {
                string result = "";
                try
                {
                    string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TelnedexPrinters", ipAddress)).FullName;
                    using (FileStream source = File.OpenRead(upgPath))
                    using (FileStream target = File.Create(Path.Combine(folder, Path.GetFileName(upgPath))))
                    {
                        byte[] buffer = new byte[64 * 1024];
                        int read;
                        while (!cancel && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            int percent = (int)(100 * target.Length / source.Length);
                            operation.Post(p => AdminProgressChanged(this, new ProgressChangedEventArgs((int)p, null)), percent);
                        }
                    }
                    if (cancel)
                    {
                        result = "Send canceled";
                    }
                }
                catch (Exception e)
                {
                    result = e.Message;
                }
                bool cancelled = cancel;
                busy = false;
                operation.PostOperationCompleted(r => SendUPGCompleted(this, new SendUPGCompletedEventArgs((string)r, cancelled)), result);
            });
        }
    }
}
