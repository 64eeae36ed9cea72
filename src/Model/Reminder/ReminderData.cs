/*
 * Persists the updater's reminder choice, a remind-next-week flag plus a list of gender and
 * latest-version pairs, as XML in a file under the user's application data folder.
 * ReminderDataFile builds a ReminderData from the caller's list and flag and writes it with
 * XmlSerializer, reads it back the same way, and PrintReminderData traces what was read.
 * XmlSerializer works through the public read-write properties and the public parameterless
 * constructors and does not call GetObjectData. The save, load and print methods never pass an
 * exception on: each one traces it and carries on.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.Generic;

using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using System.Diagnostics;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder
{

    /// <summary>
    /// This is the object written to and read from the reminder file. After a failed load it comes
    /// back with GenderVersionList null and RemindNextWeek false.
    /// </summary>
    [Serializable]
    public class ReminderData : ISerializable
    {
        List<LatestGenderVersion> genderVersionList;
        bool remindNextWeek;

        /// <summary>
        /// XmlSerializer creates the object through this constructor before it fills the
        /// properties, and the list stays null until a value is assigned.
        /// </summary>
        public ReminderData()
        {

        }


        /// <summary>
        /// Only formatters that honour ISerializable call this, not the XmlSerializer path in
        /// ReminderDataFile. It stores both property values under the keys shown, with the whole
        /// list as a single value.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RemindNextWeek", this.RemindNextWeek);
            info.AddValue("GenderVersionList", this.GenderVersionList);
        }


        /// <summary>
        /// SaveReminderData stores the caller's list here by reference, so changes the caller makes
        /// to that list before the write are included in the file.
        /// </summary>
        public List<LatestGenderVersion> GenderVersionList
        {
            get
            {
                return genderVersionList;
            }
            set
            {
                genderVersionList = value;
            }
        }

        public bool RemindNextWeek
        {
            get
            {
                return remindNextWeek;
            }
            set
            {
                remindNextWeek = value;
            }
        }

    }


    /// <summary>
    /// Holds one gender name and the latest version recorded for it, as one entry of the stored
    /// list.
    /// </summary>
    [Serializable]
    public class LatestGenderVersion : ISerializable
    {
        string gender;
        string latestVersion;

        /// <summary>
        /// XmlSerializer uses this parameterless form when it rebuilds each list entry from the
        /// file.
        /// </summary>
        public LatestGenderVersion()
        { 
        
        }


        public LatestGenderVersion(string gend, string version)
        {
            this.Gender = gend;
            this.LatestVersion = version;
        }



        /// <summary>
        /// As with ReminderData.GetObjectData, only ISerializable formatters use this, and the keys
        /// are written exactly as they stand here.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("gender", this.Gender);
            info.AddValue("latestVerson", this.LatestVersion);
        }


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

        public string LatestVersion
        { 
            get
            {
                return this.latestVersion;
            }
            set
            {
                latestVersion = value;
            }
        }
    }


    /// <summary>
    /// Holds the reminder file's path, which is fixed when the object is built, and does the save
    /// and load steps against it.
    /// </summary>
    public class ReminderDataFile
    {
        string fileName;
        List<LatestGenderVersion> genderVersionList;
        ReminderData reminderItem;

        public ReminderDataFile()
        {
            // The file sits under the per-user roaming application data folder, joined with the
            // name from resources, so every instance for the same user reads and writes the same
            // file.
            this.fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UpdateOptionsFileName);
            // The save and load methods never fill this list, so it stays empty unless something
            // else assigns it.
            this.genderVersionList = new List<LatestGenderVersion>();
        }

        /// <summary>
        /// Wraps lgv and remindNextWeek in a fresh ReminderData and writes it out, replacing any
        /// earlier file.
        /// </summary>
        public void SaveReminderData(List<LatestGenderVersion> lgv, bool remindNextWeek)
        {
            ReminderData rd = new ReminderData();
            rd.GenderVersionList = lgv;
            rd.RemindNextWeek = remindNextWeek;


            // The containing folder is created first if it is missing. If creating it fails, the
            // failure is only traced and the write below is still tried.
            string dir = System.IO.Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("*** Exception creating directory in SaveReminderData:  {0}", e.ToString()));
                }
            }

            try
            {
                // FileMode.Create truncates an existing file instead of appending to it, so each
                // save holds only the latest data.
                using (FileStream writerFileStream = new FileStream(this.fileName, FileMode.Create))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(ReminderData));
                    ser.Serialize(writerFileStream, rd);
                    writerFileStream.Flush();
                    writerFileStream.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("*** Exception in SaveReminderData:  {0}", e.ToString()));
            }
        }


        /// <summary>
        /// Returns null when the file does not exist. When reading or parsing throws, it returns a
        /// new ReminderData with a null list and a false flag, so callers have to handle both of
        /// these results as well as a real load.
        /// </summary>
        public ReminderData LoadReminderFile()
        {

            ReminderData rd = new ReminderData();
            if (!File.Exists(this.fileName))
            {
                return null;
            }

            try
            {
                using (FileStream readFileStream = new FileStream(this.fileName, FileMode.Open))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(ReminderData));
                    // If the file does not parse as a ReminderData, Deserialize throws and rd
                    // keeps the empty object created above.
                    rd = (ReminderData)ser.Deserialize(readFileStream);
                    readFileStream.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("*** Exception in OpenList:  {0}", e.ToString()));
            }

            return rd;
        }


        /// <summary>
        /// Traces each stored pair for diagnostics. A null argument is traced and ignored, and a
        /// ReminderData whose list is null makes the loop throw, which the catch then traces.
        /// </summary>
        public void PrintReminderData(ReminderData remData)
        {

            if (remData == null)
            {
                Trace.WriteLine("### reminder data is null...");
                return;
            }

            try
            {
                foreach (LatestGenderVersion current in remData.GenderVersionList)
                {
                    Trace.WriteLine(string.Format("##### Item:  {0} | {1}", current.Gender, current.LatestVersion));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("### PrintReminderData:  " + e.ToString());
            }
        }

        public List<LatestGenderVersion> GenderVersionList
        { 
            get 
            {
                return genderVersionList;
            }

            private set
            {
                genderVersionList = value;
            }
        }

        public ReminderData ReminderItem
        { 
            get
            {
                return reminderItem;
            }

            private set
            {
                reminderItem = value;
            }
        }

    }  // end ReminderDataFile






}
