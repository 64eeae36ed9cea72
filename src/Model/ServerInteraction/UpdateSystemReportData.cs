namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    using System;
    using System.Linq;
    using System.Net.NetworkInformation; // for NetworkInterface and PhysicalAddress

    /// <summary>
    /// This class contains all propereties and methods necessary to construct a 
    /// system update report for the sake of analyzing system update stats.
    /// </summary>
    public class UpdateSystemReportData
    {
        public UpdateSystemReportData()
        {
            // Flags are the strings "0" and "1", not bools. "0" means not yet, and counters start
            // at zero.
            Authenticated       = "0";
            DownloadAttempts    = 0;
            DownloadComplete    = "0";
            // Measured in ticks: 10,000,000 ticks is one second.
            DownloadDuration    = 0;            

            FromVersion = "0";

            // Same exact, case-sensitive "/silent" match as MainViewModel: present means "Auto",
            // otherwise "Manual".
            if( Environment.GetCommandLineArgs().Contains( "/silent" ) )
            {
                LaunchMethod = "Auto";
            }
            else
            {
                LaunchMethod = "Manual";
            }

            // Read from the machine's adapters each time a report object is created.
            MACAddress          = GetMacAddress();
           
            ReleaseNotesViewed  = "0";
            UpgSendAttempts     = 0;
            SystemSerialNumber  = "0";
            SystemType          = string.Empty;
            Testmode            = "0";             

            ToVersion           = "0";
            UpgSentToSystem     = "0";

        }// ****** end constructor ******

        /// <summary>
        /// Retrieves the MAC address of an ethernet connection.
        /// </summary>
        /// <returns>A string that represents the MAC address of an ethernet connection.</returns>
        private string GetMacAddress()
        {

            // Takes the first ethernet adapter that is up, in system order.
            // PhysicalAddress.ToString gives hex digits with no separators, e.g. 001122AABBCC.
            // Returns null when no such adapter is up.
            string macAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where( nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet )
                .Select( nic => nic.GetPhysicalAddress().ToString() )
                .FirstOrDefault();

            return macAddress;
            
        }// ****** end GetMacAddress ******


        /// <summary>
        /// Gets/Sets the versions that are in the authenticated folder. This is updated after updates take place.
        /// </summary>
        public string Authenticated { get; set; } 

        /// <summary>
        /// Gets/Sets the attempts to download firmware.
        /// </summary>
        public int DownloadAttempts { get; set;}

        /// <summary>
        /// Gets/Sets whether the download was complete.
        /// </summary>
        public string DownloadComplete {get; set;}

        /// <summary>
        /// Gets/Sets how long the download took (in terms of ticks).
        /// </summary>
        public long DownloadDuration { get; set;}

        /// <summary>
        /// Gets/Sets the version the system was before the update.
        /// </summary>
        public string FromVersion { get; set;}

        /// <summary>
        /// Gets/Sets whether the application was launched automatically or manually.
        /// </summary>
        public string LaunchMethod { get; set; }

        /// <summary>
        /// Gets/Sets the MAC address of the ethernet connection.
        /// </summary>
        public string MACAddress { get; set; }

        /// <summary>
        /// Gets/Sets whether the release notes were viewed.
        /// </summary>
        public string ReleaseNotesViewed {get; set;}

        /// <summary>
        /// Gets/Sets the serial number of the system.
        /// </summary>
        public string SystemSerialNumber {get; set;}

        /// <summary>
        /// Gets/Sets the type of system in terms of 2 digits (from ICL codes translated from state service manual).
        /// </summary>
        public string SystemType {get; set;}

        /// <summary>
        /// Gets/Sets whether test mode was enabled.
        /// </summary>
        public string Testmode {get; set;}

        /// <summary>
        /// Gets/Sets the version of the update (it might not be complete).
        /// </summary>
        public string ToVersion {get; set;}
        
        /// <summary>
        /// Gets/Sets attempts to download to the system by user or automatically.
        /// </summary>
        public int UpgSendAttempts { get; set; }

        /// <summary>
        /// Gets/Sets whether the upg was sent to the system completely.
        /// </summary>
        public string UpgSentToSystem {get; set;}

    }// ****** end UpdateSystemReportData ******

}// ****** end namespace
