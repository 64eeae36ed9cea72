/*
 * Sends a one-off report about an update run to a server URL from resources, as an HTTP POST of
 * form fields. UpdateSystemReportData collects the values: it starts every field at a default and
 * fills in the launch method and the network card address when it is built. The caller sets the
 * remaining fields before passing the object to SendSystemReport. Counts are sent as decimal text,
 * and failures of the request are traced and never reach the caller.
 */
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    static class UpdateSystemReport
    {
        /// <summary>
        /// Read from resources once, in the static constructor.
        /// </summary>
        static string url;
        /// <summary>
        /// Keeps the body of the most recent response, decoded as UTF-8.
        /// </summary>
        static string clientReportResult;

        static UpdateSystemReport()
        {
            url = Resources.SystemReportURL;
            clientReportResult = "";
        }


        /// <summary>
        /// Builds one form field per report property, under the names the server receives, and
        /// posts them. A null repData throws inside the try and, like network or server errors, is
        /// only traced.
        /// </summary>
        public static void SendSystemReport(UpdateSystemReportData repData)
        {
            NameValueCollection outValues = new NameValueCollection();
            try
            {
                using (WebClient wb = new WebClient())
                {
                    outValues["Authenticated"] = repData.Authenticated;
                    outValues["DownloadAttempts"] = repData.DownloadAttempts.ToString();
                    // DownloadDuration is in 100 ns ticks, so dividing by TicksPerSecond gives whole
                    // seconds, truncated. For example, 25,000,000 ticks is sent as 2.
                    outValues["DownloadDuration"] = ((int)(repData.DownloadDuration / TimeSpan.TicksPerSecond)).ToString();  // convert to seconds
                    outValues["DownloadCompleted"] = repData.DownloadComplete;
                    outValues["FromVersion"] = repData.FromVersion;
                    outValues["LaunchMethod"] = repData.LaunchMethod;
                    outValues["MACAddress"] = repData.MACAddress;
                    outValues["ReleaseNotesViewed"] = repData.ReleaseNotesViewed;
                    outValues["SystemSerialNumber"] = repData.SystemSerialNumber;
                    outValues["SystemType"] = repData.SystemType;
                    outValues["ToVersion"] = repData.ToVersion;
                    outValues["TestMode"] = repData.Testmode;
                    outValues["UpgSendAttempts"] = repData.UpgSendAttempts.ToString();
                    outValues["UpgSentToSystem"] = repData.UpgSentToSystem; 

                    // UploadValues sends the fields URL-encoded and blocks until the response
                    // arrives.
                    byte[] responseArray = wb.UploadValues(UpdateSystemReport.url, "POST", outValues);
                    clientReportResult = Encoding.UTF8.GetString(responseArray);
                    Trace.WriteLine(string.Format("*** SendClientReport results:  {0}", clientReportResult));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("***Exception in SendClientReport:  {0}***", e.ToString()));
            }
        }
    }



    /// <summary>
    /// Most fields default to the string 0, so a field the caller never sets still reaches the
    /// server as 0. SystemType defaults to an empty string, and MACAddress can be null.
    /// </summary>
    public class UpdateSystemReportData
    {

        public UpdateSystemReportData()
        {
            Authenticated = "0";
            DownloadAttempts = 0;
            DownloadComplete = "0";
            DownloadDuration = 0;
            FromVersion = "0";

            // The first element is the program path, so only an argument written exactly as
            // /silent, with matching case, marks the launch as automatic.
            string[] args = Environment.GetCommandLineArgs();

            if (args.Contains("/silent"))
            {
                LaunchMethod = "Auto";
            }
            else
            {
                LaunchMethod = "Manual";
            }

            // The address is read once, at construction. PhysicalAddress.ToString gives hex digits
            // with no separators, such as 001122334455.
            MACAddress = GetMacAddress();
            ReleaseNotesViewed = "0";
            UpgSendAttempts = 0;
            SystemSerialNumber = "0";
            SystemType = "";
            Testmode = "0";
            ToVersion = "0";
            UpgSentToSystem = "0";
        }

        /// <summary>
        /// Takes the first ethernet interface reported as up, in the order the system lists them.
        /// Returns null when none is up.
        /// </summary>
        private string GetMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
               .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }


        public string Authenticated { get; set; }

        public int DownloadAttempts { get; set; }

        public string DownloadComplete { get; set; }

        public long DownloadDuration { get; set; }

        public string FromVersion { get; set; }

        public string LaunchMethod { get; set; }

        public string MACAddress { get; set; }

        public string ReleaseNotesViewed { get; set; }
        
        public string SystemSerialNumber { get; set; }
        
        public string SystemType { get; set; }

        public string Testmode { get; set; }

        public string ToVersion { get; set; }
        
        public int UpgSendAttempts { get; set; }
        
        public string UpgSentToSystem { get; set; }

    }
}
