/*
 * Saves reminder settings as XML in one file and reads them back: a list of gender and
 * latest-version pairs plus a remind-next-week flag. Saving replaces the whole file. Loading
 * returns null when the file does not exist. Errors from creating the folder, writing or reading
 * go to Trace and are not thrown, so callers must check what they get back rather than catch
 * exceptions.
 */
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder
{
    public class ReminderDataFile
    {

        private string fileName;

        /// <summary>
        /// List will get cleared after each cycle - so its just a temp holder before saving to file
        /// </summary>
        private List<LatestGenderVersion> genderVersionList;


        private ReminderData reminderItem;


        public ReminderDataFile()
        {
            // The file sits directly in the current user's application data folder under the name
            // from Resources, so every instance reads and writes the same file.
            fileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Resources.UpdateOptionsFileName);
            genderVersionList = new List<LatestGenderVersion>();
        }

        /// <summary>
        /// Save the protected variables to the portable data structure which is serialized
        /// </summary>
        public void SaveReminderData( List <LatestGenderVersion> lgv, bool remindNextWeek)
        {
            // Only the two arguments are saved; the genderVersionList field and ReminderItem are
            // not used here.
            ReminderData remData = new ReminderData();
            remData.GenderVersionList = lgv;
            remData.RemindNextWeek = remindNextWeek;

            string savePath = System.IO.Path.GetDirectoryName(fileName);

            // If the folder cannot be created, the error is only traced; the write below still
            // runs, and any error it raises is traced by its own catch.
            if (!Directory.Exists(savePath))
            {
                    try
                    {
                        System.IO.Directory.CreateDirectory(savePath);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("*** Exception creating directory in SaveReminderData:  {0}",ex.ToString()));
                    }
            }

            try
            {
                // FileMode.Create overwrites an existing file, so each save keeps only the latest
                // list and flag.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(ReminderData));
                    xs.Serialize(fs, remData);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("*** Exception in SaveReminderData:  {0}",ex.ToString()));
            }
        }


        /// <summary>
        /// Open the options file
        /// </summary>
        /// <returns>The reminder data read from the file, or null if the file was not found.</returns>
        public ReminderData LoadReminderFile()
        {
            // If deserialization throws, the error is traced and this default object is returned.
            // A bad file therefore gives an empty ReminderData, while a missing file gives null,
            // and callers need to handle both.
            ReminderData remData = new ReminderData();

                if (!File.Exists(fileName))
                {
                    return null;
                }

                try
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open))
                    {
                        XmlSerializer xd = new XmlSerializer(typeof(ReminderData));
                        remData = (ReminderData)xd.Deserialize(fs);
                        fs.Close();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("*** Exception in OpenList:  {0}", ex.ToString()));
                }
            
            return remData;
        }

        public void PrintReminderData(ReminderData remData)
        {
            if (remData == null)
            {
                Trace.WriteLine("### reminder data is null...");
            }
            else
            {
                try
                {
                    // If GenderVersionList is null, the foreach throws and the catch traces it
                    // instead of passing it to the caller.
                    foreach (LatestGenderVersion lgv in remData.GenderVersionList)
                    {
                        Trace.WriteLine(string.Format("##### Item:  {0} | {1}", lgv.Gender, lgv.LatestVersion));
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("### PrintReminderData:  " + ex.ToString());
                }
            }
        }


        /// <summary>
        /// Starts as the empty list made in the constructor; its setter is private and no method
        /// here changes it.
        /// </summary>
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


    }
}
