/*
 * Decides whether to remind the user about newer printer software, and records what was offered.
 * Initialize takes the user's printer items and builds four lists of gender and version pairs: one
 * per gender from the printers, the latest per gender from the server's version table in
 * SoftwareVersionInfo, the list loaded from the reminder file, and the list to write back.
 * CheckForNewVersions compares the stored list against the table to set NewVersionAvailable and
 * OverrideNeverRemind. SaveVersionList later writes the save list together with the RemindNextWeek
 * choice. Initialize must run before SaveVersionList, since it creates the lists and sets the save
 * flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using System.Diagnostics;
using System.Xml.Linq;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder
{
    public class ReminderManager : INotifyPropertyChanged
    {

        #region Events

        /// <summary>
        /// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null
        /// check when nobody is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private void OnPropertyChanged(string prop)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion Events

        #region Constructors
        
        /// <summary>
        /// PopulateSavedList replaces this instance during Initialize.
        /// </summary>
        public ReminderManager()
           {
            // Any time we want to access remOption data (e.g., restore user settings) create new remOption object 
            remOption = new ReminderDataFile();
           }
        
        #endregion Constructors
        
        #region Initializations
        /// <summary>
        /// Resets all flags and lists, then fills them in a fixed order. The user list and version
        /// table come first. The stored list comes next, because with no reminder file it reuses
        /// the table list. Then come the version check and the save list, which may clear
        /// saveReminderFile. Calling it again starts from scratch.
        /// </summary>
        public void Initialize(ObservableCollection<PrinterUpdateItem> printerList)
        {
            userPrinterList = printerList;              

            RemindNextWeek = true;
            OptionSelected = false;
            IsCanceled = false;
            NewVersionAvailable = false;
            OverrideNeverRemind = false;
            saveReminderFile = true;

            userList = new List<LatestGenderVersion>();
            storedList = new List<LatestGenderVersion>();
            versionTableList = new List<LatestGenderVersion>();
            listToSave = new List<LatestGenderVersion>();

            PopulateUserList();
            PopulateVersionTableList();
            PopulateSavedList();
            CheckForNewVersions();
            CreateNewSaveList();          
        }

        private void PopulateUserList()
        {

            string updateGender = "";
            string updateVersion = "";

            userDict = new Dictionary<string, string>();
            foreach (PrinterUpdateItem pui in userPrinterList)
            {
                // An empty or "..." current version is recorded as "0.0".
                if ((pui.CurrentVersion == "") || (pui.CurrentVersion == "...") || (pui.CurrentVersion.Length == 0))
                {
                    updateVersion = "0.0";
                }
                else
                {
                    updateVersion = pui.CurrentVersion;
                }

                // Concatenate 400mc and 360mc into the one entry, mc360mc400.  In PopulateVersionTableList we grab
                // the latest version listed for each entry.
                switch (pui.StatusItem.Printer.Gender.GenderShortString)
                {
                    // These keys must equal the element names under the table's gender element,
                    // for example "_200mc" or "mc360mc400". Otherwise CreateNewSaveList and the
                    // count check in CheckForNewVersions will not match them.
                    case "200mc":
                        updateGender = "_200mc";
                        break;
                    case "360mc Small":
                        updateGender = "mc360mc400";
                        break;
                    case "360mc Large":
                        updateGender = "mc360mc400";
                        break;
                    case "400mc Small":
                        updateGender = "mc360mc400";
                        break;
                    case "400mc Large":
                        updateGender = "mc360mc400";
                        break;
                    default:
                        updateGender = pui.StatusItem.Printer.Gender.Type.ToString();
                        break;
                }

                if (updateGender != "")
                {
                    // Only the first printer seen for a key sets its version. For example, a 360mc
                    // Small at "4.1" followed by a 400mc Large at "4.3" leaves mc360mc400 at
                    // "4.1".
                    if (!userDict.ContainsKey(updateGender))
                    {
                        userDict.Add(new KeyValuePair<string, string>(updateGender, updateVersion));
                    }
                }
            }

            foreach (KeyValuePair<string, string> kvp in userDict)
            {
                if (kvp.Value != "")
                {
                    userList.Add(new LatestGenderVersion(kvp.Key, kvp.Value));
                }
            }
        }

        private void PopulateVersionTableList()
        {
            // Without version info the table list stays empty.
            if (SoftwareVersionInfo.VersionInfoAvailable == false)
            {
                return;
            }
            // Each child of the root's gender element names one gender type.
            IEnumerable<XElement> genderList = SoftwareVersionInfo.XDoc.Document.Root.Elements("gender").Elements();

            Version latest;
            Version versionCurrent;
            foreach (XElement genderType in genderList)
            {
                // A gender with no version entries is reported as "0.0".
                latest = new Version("0.0");
                // Reads every child of that gender's version elements, and each must hold an
                // onMaintenanceTarget element with a version attribute.
                IEnumerable<XElement> versionList = SoftwareVersionInfo.XDoc.Document.Root.Elements("gender").Elements(genderType.Name).Elements("version").Elements();
                foreach (XElement version in versionList)
                {
                    // Versions have the form "v4.3.12345.6789"; the "v" prefix is stripped before the comparison.
                    string versionString = version.Element("onMaintenanceTarget").Attribute("version").Value.ToString().Replace("v", "");
                    versionCurrent = new Version(versionString);
                    // Version compares numerically part by part, so "4.10" beats "4.9" where a
                    // string compare would not.
                    if (versionCurrent > latest)
                    {
                        latest = versionCurrent;
                    }
                }
                LatestGenderVersion lgv = new LatestGenderVersion(genderType.Name.ToString(), latest.ToString());
                versionTableList.Add(lgv);
            }
        }

        private void PopulateSavedList()
        {
            remOption = new ReminderDataFile();
            ReminderData loadedData = remOption.LoadReminderFile();
            // With no saved file, storedList becomes the same list object as versionTableList.
            // CheckForNewVersions then finds no newer version unless the count rule fires, and
            // reminding next week defaults to true.
            if (loadedData == null)
            {
                storedList = versionTableList;
                SavedRemindNextWeek = true;
            }
            else
            {
                SavedRemindNextWeek = loadedData.RemindNextWeek;
                storedList = loadedData.GenderVersionList;
            }
        }

        private void CreateNewSaveList()
        {
            LatestGenderVersion item;

            // Rebuilt on every call, so a repeat Initialize keeps no old entries.
            listToSave = new List<LatestGenderVersion>();

            if (SoftwareVersionInfo.VersionInfoAvailable == false)
            {
                // SaveVersionList then writes nothing, so the reminder file is not touched by this
                // run.
                saveReminderFile = false;
                return;
            }

            // This builds a list of the latest versions (those in versionTableList) 
            // corresponding to those in userList (the printers in the bay)
            // We will create a new Reminder data file and use this list to save it.
            foreach (LatestGenderVersion lgv in userList)
            {
                // Matching is by exact, case-sensitive gender string.
                item = versionTableList.Find(g => g.Gender == lgv.Gender);
                // A gender the table does not list has no latest version to save.
                if (item == null)
                {
                    continue;
                }
                // Stores the table's latest version rather than the printer's current one, so the
                // next run compares the table against these versions.
                listToSave.Add(new LatestGenderVersion(lgv.Gender, item.LatestVersion));
                Trace.WriteLine(String.Format("### Adding to save list:  {0} | {1}", lgv.Gender, item.LatestVersion));
            }
        }

        #endregion Initializations

        #region Check and Save
       
        private void CheckForNewVersions()
        {
            LatestGenderVersion item;

            // A null list leaves both flags as Initialize set them, false.
            if ((storedList == null) || (versionTableList == null))
            {
                NewVersionAvailable = false;
                return;
            }

            // A higher gender count is treated as a printer type not seen before, so the reminder
            // is forced. Only genders the table lists are counted, since only they are saved.
            if (userList.Count(u => versionTableList.Exists(g => g.Gender == u.Gender)) > storedList.Count)
            {
                // For example, printers of three listed genders against a file storing two sets
                // both flags without comparing any versions.
                NewVersionAvailable = true;
                OverrideNeverRemind = true;
            }
            else
            {
                // A stored gender missing from the table is skipped. An unparsable version lands
                // in the catch. Flags set before the exception stay set.
                try
                {
                    foreach (LatestGenderVersion lgv in storedList)
                    {
                        item = versionTableList.Find(g => g.Gender == lgv.Gender);
                        if (item == null)
                        {
                            continue;
                        }
                        // For example, a stored "4.2" against a table "4.3" sets both flags.
                        // Nothing in the loop sets them back to false, so one newer gender is
                        // enough.
                        if (new Version(item.LatestVersion) > new Version(lgv.LatestVersion))
                        {
                            NewVersionAvailable = true;
                            OverrideNeverRemind = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("*** Exception in ReminderManager.CheckForNewVersions:  {0}", e.ToString()));
                }
            }
        }

        public void SaveVersionList()
        {
            // False before Initialize, and after an Initialize that found no version info.
            if (saveReminderFile)
            {
                try
                {
                    // Writes the user's current RemindNextWeek choice, not SavedRemindNextWeek
                    // loaded from the file. A failed write is only traced.
                    remOption.SaveReminderData(listToSave, RemindNextWeek);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("### Exception in SaveVersionList:  " + e.ToString());
                }
            }
        }
        #endregion Check and Save

        #region Bindables

        const string OptionSelectedPropertyName = "OptionSelected";

        bool optionSelected;
        public bool OptionSelected
        {
            get
            {
                return optionSelected;
            }

            set
            {
                // Notifies only on a real change, so setting the same value raises nothing.
                if (optionSelected != value)
                {
                    optionSelected = value;
                    OnPropertyChanged(OptionSelectedPropertyName);
                }
            }
        }

        const string IsCanceledPropertyName = "IsCanceled";

        bool isCanceled;
        public bool IsCanceled
        {
            get
            {
                return isCanceled;
            }

            set
            {
                if (isCanceled != value)
                {
                    isCanceled = value;
                    OnPropertyChanged(IsCanceledPropertyName);
                }
            }
        }

        bool newVersionAvailable;
        /// <summary>
        /// Set only by CheckForNewVersions, and its setter raises no PropertyChanged, so bindings
        /// see its value only when they read it.
        /// </summary>
        public bool NewVersionAvailable
        {
            get
            {
                return newVersionAvailable;
            }

            private set
            {
                if (newVersionAvailable != value)
                {
                    newVersionAvailable = value;
                }
            }
        }

        const string OverrideNeverRemindPropertyName = "OverrideNeverRemind";
        
        bool overrideNeverRemind;
        /// <summary>
        /// Set only by CheckForNewVersions, and it notifies listeners when it changes.
        /// </summary>
        public bool OverrideNeverRemind
        {
            get
            {
                return overrideNeverRemind;
            }

            private set
            {
                if (overrideNeverRemind != value)
                {
                    overrideNeverRemind = value;
                    OnPropertyChanged(OverrideNeverRemindPropertyName);
                }
            }
        }

        const string RemindNextWeekPropertyName = "RemindNextWeek";

        bool remindNextWeek;
        /// <summary>
        /// Holds the user's current choice, and Initialize resets it to true each time.
        /// </summary>
        public bool RemindNextWeek
        {
            get
            {
                return remindNextWeek;
            }

            set
            {
                if (remindNextWeek != value)
                {
                    remindNextWeek = value;
                    OnPropertyChanged(RemindNextWeekPropertyName);
                }
            }
        }

        const string SavedRemindNextWeekPropertyName = "SavedRemindNextWeek";

        bool savedRemindNextWeek;
        /// <summary>
        /// Holds the choice read from the file, or true when there is no file. Changes are traced,
        /// not notified.
        /// </summary>
        public bool SavedRemindNextWeek
        {
            get
            {
                return savedRemindNextWeek;
            }

            private set
            {
                if (savedRemindNextWeek != value)
                {
                    savedRemindNextWeek = value;
                    Trace.WriteLine("### RemindNextWeek:  " + SavedRemindNextWeek);
                }
            }
        }

        #endregion Bindables


        #region Non-Bindables

        ReminderDataFile remOption;
        ObservableCollection<PrinterUpdateItem> userPrinterList;                            // Gets set in Initialize()
        List<LatestGenderVersion> userList;                                                 // Combination of user's gender types (all unique) & current versions (0.0 if unknown)
        List<LatestGenderVersion> versionTableList;                                         // Latest version of each gender type in the server's XML
        List<LatestGenderVersion> storedList;                                               // From the stored Reminder file
        List<LatestGenderVersion> listToSave;                                               // The list to save on exit

        /// <summary>
        /// Maps each merged gender key to the first version seen for it, and PopulateUserList
        /// rebuilds it on each run.
        /// </summary>
        IDictionary<string, string> userDict;

        /// <summary>
        /// Gates SaveVersionList.
        /// </summary>
        bool saveReminderFile;

        #endregion Non-Bindable
    }
}
