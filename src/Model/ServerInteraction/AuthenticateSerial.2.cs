namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Net;               // WebClient
    using System.Text;              // for Encoding

    /// <summary>
    /// This is the a class for communication with the server to check if a serial number
    /// is authorized to receive mefw and st[r]ata firmware at an assigned ip address.
    /// </summary>
    public static class AuthenticateSerial
    {
        private static string authenticationURL;
        /// <summary>
        /// Static and kept between calls. If a request throws, AuthenticateBySerialNumber returns
        /// "".
        /// </summary>
        private static string authenticationResult;
        private static string checkMaintenanceURL;
        private static string checkMaintenanceResult;

        static AuthenticateSerial()
        {
            authenticationURL      = Resources.AuthenticationURL;
            authenticationResult   = "";            
            checkMaintenanceURL    = Resources.QuickMaintenanceCheckURL;
            checkMaintenanceResult = "";          
        }// ***** end constructor ******

        /// <summary>
        /// Authenticate the printer serial number.
        /// </summary>
        public static string AuthenticateBySerialNumber( PrinterUpdateItem pui )
        {
            NameValueCollection nameValueCollection = new NameValueCollection();
            try
            {
                using( WebClient webClient = new WebClient() )
                {
                    nameValueCollection["ProductName"]   = pui.StatusItem.Printer.Gender.GenderShortString;
                    nameValueCollection["TargetVersion"] = pui.TargetVersion;

                    // Fixed values; no user details are sent.
                    nameValueCollection["Cust"]         = "UpdaterUser";
                    nameValueCollection["YourName"]     = "UpdaterUser";
                    nameValueCollection["YourEMail"]    = "x";
                    nameValueCollection["YourTele"]     = "x";

                    // Test mode replaces the serial with the test serial and adds TestIP. Normal
                    // mode sends no TestIP field at all.
                    if( SoftwareVersionInfo.TestMode )
                    {
                        nameValueCollection["SNum"]      = SoftwareVersionInfo.TestSerialNumber;
                        nameValueCollection["TestMode"]  = "1";
                        nameValueCollection["TestIP"]    = SoftwareVersionInfo.TestIP;
                    }
                    else
                    {                       
                        nameValueCollection["SNum"]      = pui.StatusItem.Printer.SerialNumber;
                        nameValueCollection["TestMode"]  = "0";

                    }


                    // Posted as a url-encoded form; the reply is decoded as UTF-8. Network and
                    // HTTP errors land in the catch below.
                    byte[] hssResponse = webClient.UploadValues( authenticationURL, "POST", nameValueCollection );

                    authenticationResult = System.Text.Encoding.UTF8.GetString( hssResponse );
                }

            }
            catch( Exception e )
            {
                Trace.WriteLine( string.Format("***Exception in getSoftwareVersionInfo:  {0}***", e.ToString() ));
                authenticationResult = "";
            }

            return authenticationResult;

        }// ***** end AuthenticateBySerialNumber ******

        /// <summary>
        /// Checks to see if a particular printer (by serial number
        /// and current version) is scheduled for maintenance.
        /// </summary>
        public static string GetIsOnMaintenance( string systemType, string currentVersion, string serialNumber )
        {
            NameValueCollection nameValueCollection = new NameValueCollection();

            try
            {
                using( WebClient webClient = new WebClient() )
                {
                    // it is assumed that this will never be a test mode attempt.
                    nameValueCollection["CurrentVersion"]  = currentVersion;
                    nameValueCollection["SerialNumber"]    = serialNumber;
                    nameValueCollection["SystemType"]      = systemType;

                    // This later assignment wins, so in test mode the test serial replaces the one
                    // passed in.
                    if(!SoftwareVersionInfo.TestMode)
                    {
                        nameValueCollection["SerialNumber"] = serialNumber;
                    }
                    else
                    {
                        nameValueCollection["SerialNumber"] = SoftwareVersionInfo.TestSerialNumber;
                    }

                    byte[] hssResponse = webClient.UploadValues( checkMaintenanceURL, "POST", nameValueCollection );

                    checkMaintenanceResult = Encoding.UTF8.GetString( hssResponse );

                    // debug
                    Trace.WriteLine( string.Format("*** GetUpdateInfoFromServer results:  {0}", checkMaintenanceResult ));

                    return checkMaintenanceResult;

                }// ** end using webclient

            }
            catch(Exception e)
            {
                Trace.WriteLine( string.Format("***Exception in GetUpdateInfoFromServer:  {0}***", e.ToString() ) );

                // Any exception returns the literal "Fail" instead of throwing.
                return "Fail";
            }            

        }// ****** end GetIsOnMaintenance ******

    }// ***** end AuthenticateSerial *****

}// ****** end namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
