/*
 * Talks to the update server over HTTP POST: one call checks a printer's serial number before an
 * upgrade, and another asks whether a system is on maintenance. Each call builds a form of
 * name/value fields, posts it to a URL read from the resources when the class is first used, and
 * decodes the reply as UTF-8 text. In test mode both calls send a configured test serial number
 * instead of the real one. A failed call is traced and turned into a fixed return value, so no
 * exception reaches the caller. A WebClient subclass sets active mode and fixed credentials on
 * every FTP request.
 */
namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    /* 
    * Handle checking a printer's serial number with the server.
    */
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Net;
    using System.Text;

    using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;

    public static class AuthenticateSerial
    {
        /// <summary>
        /// Runs once, before the first use of either method, so both URLs are set before any
        /// request is posted and both cached results start as "".
        /// </summary>
        static AuthenticateSerial()
        {
            authenticationURL = Resources.AuthenticationURL;
            authenticationResult = "";

            checkMaintenanceURL = Resources.QuickMaintenanceCheckURL;
            checkMaintenanceResult = "";
        }

        private static string authenticationURL;
        /// <summary>
        /// Kept between calls and cleared on failure, so a failed call returns "".
        /// </summary>
        private static string authenticationResult;

        private static string checkMaintenanceURL;
        /// <summary>
        /// Holds the last maintenance reply. A failure does not reset it, because the catch block
        /// returns "Fail" without touching this field.
        /// </summary>
        private static string checkMaintenanceResult;

        /***********************************
         * AuthenticateBySerialNumber
         * ret:response from the server.
         ***********************************/
        public static string AuthenticateBySerialNumber(PrinterUpdateItem pui)
        {
            NameValueCollection data = new NameValueCollection();
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    // Most fields are fixed placeholder values. Only the product name, the target
                    // version and, outside test mode, the serial number come from the update item.
                    data["ProductName"] = pui.StatusItem.Printer.Gender.GenderShortString;
                    data["TargetVersion"] = pui.TargetVersion;
                    data["Cust"] = "UpdaterUser";
                    data["YourName"] = "UpdaterUser";
                    data["YourEMail"] = "x";
                    data["YourTele"] = "x";
                    // Test mode sends TestMode "1" with the configured test serial and TestIP.
                    // Normal mode sends the printer's own serial with TestMode "0" and no TestIP
                    // field.
                    if (SoftwareVersionInfo.TestMode == true)
                    {
                        data["SNum"] = SoftwareVersionInfo.TestSerialNumber;
                        data["TestMode"] = "1";
                        data["TestIP"] = SoftwareVersionInfo.TestIP;

                    }
                    else
                    {
                        data["SNum"] = pui.StatusItem.Printer.SerialNumber;
                        data["TestMode"] = "0";
                    }

                    // UploadValues sends the collection form-encoded. Any failure lands in the
                    // catch below, whether from the network, an HTTP error status or a null
                    // somewhere in the pui chain read above.
                    Byte[] response = webClient.UploadValues(authenticationURL, "POST", data);
                    authenticationResult = Encoding.UTF8.GetString(response);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("***Exception in getSoftwareVersionInfo:  {0}***", e.ToString()));
                authenticationResult = "";
            }

            return authenticationResult;

        } // AuthenticateBySerialNumber


        /// <summary>
        /// Posts the system type, current version and serial number, and returns the server's reply
        /// as text, or "Fail" if anything throws.
        /// </summary>
        public static string GetIsOnMaintenance(string systemType, string currentVersion, string serialNumber)
        {
            NameValueCollection data = new NameValueCollection();
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    data["CurrentVersion"] = currentVersion;
                    data["SerialNumber"] = serialNumber;
                    data["SystemType"] = systemType;

                    // This overwrites the SerialNumber set a few lines above. Outside test mode it
                    // writes the same argument again.
                    if (SoftwareVersionInfo.TestMode == true)
                    {
                        data["SerialNumber"] = SoftwareVersionInfo.TestSerialNumber;
                    }
                    else
                    {
                        data["SerialNumber"] = serialNumber;
                    }

                    Byte[] response = webClient.UploadValues(checkMaintenanceURL, "POST", data);
                    checkMaintenanceResult = Encoding.UTF8.GetString(response);
                    Trace.WriteLine(string.Format("*** GetUpdateInfoFromServer results:  {0}", checkMaintenanceResult));

                    return checkMaintenanceResult;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("***Exception in GetUpdateInfoFromServer:  {0}***", e.ToString()));
                // "Fail" is the only result the caller gets on an exception. The reply from a
                // successful post is returned as it is.
                return "Fail";
            }

        } // GetIsOnMaintenance
    }

    // Only has to change anything to be able to use ftp (without this, ftp fails with "not logged in")
    class FtpWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast works only for ftp: addresses, because any other scheme yields a non-FTP
            // request and the cast throws. UsePassive false selects active-mode FTP.
            FtpWebRequest request = (FtpWebRequest)base.GetWebRequest(address);
            request.UsePassive = false;
            // The password is fetched again for every request the client makes.
            string password = Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop.TelnedexInteropAPI.GetUpdatePassword();
            request.Credentials = new NetworkCredential("UPDATE_FTP_USER", password);
            return request;
        }
    }
}
