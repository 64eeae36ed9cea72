namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.Serialization;         // for ISerializable and Serialization Info stuff

    /// <summary>
    /// This class stores a latest version and gender to the save file. LatestGenderVersion
    /// is used by the Reminder Manager to determine when the user should be reminded.
    /// </summary>
    [Serializable()]
    public class LatestGenderVersion : ISerializable
    {

        public LatestGenderVersion() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public LatestGenderVersion( string gend, string version )
        {
            // Both values are stored as given, with no parsing, so LatestVersion can hold any
            // string, including "" or null.
            Gender        = gend;
            LatestVersion = version;
        }

        /// <summary>
        /// Serializes the data inside this class.
        /// </summary>
       public void GetObjectData(SerializationInfo info, StreamingContext context)
       {
            // Anything that reads this data back must use these exact key strings, spelled as
            // here, including "latestVerson".
            info.AddValue( "gender",       Gender );
            info.AddValue( "latestVerson", LatestVersion );
       }// ****** end GetObjectData ******

        private string gender; 

        /// <summary>
        /// Gets/Sets the current gender string.
        /// </summary>
        public string Gender
        {
            get
            { 
                return gender; 
            }
            set
            {
                gender = value;
            }
        }

        /// <summary>
        /// This is the value GetObjectData writes under "latestVerson".
        /// </summary>
        private string latestVersion; // save the version so we can warn the user later.

        /// <summary>
        /// Gets/Sets the current latest version.
        /// </summary>
        public string LatestVersion
        {
            get 
            { 
                return latestVersion; 
            }
            set
            {
                latestVersion = value;
            }
        }

    }// ****** end LatestGenderVersion ******

}// ****** end namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder
