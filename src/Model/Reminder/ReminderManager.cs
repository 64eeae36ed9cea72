/*
 * Decides whether to remind the user about printer software updates by comparing three
 * gender-to-version lists: the models of the connected printers with their current versions, the
 * newest versions listed in the loaded version XML, and the list saved on an earlier run.
 * Initialize builds these lists in a fixed order, compares them, and prepares the list to write
 * back. SaveVersionList later writes that list together with the current RemindNextWeek choice.
 * Flags such as NewVersionAvailable and OverrideNeverRemind report the result to the view model,
 * but only some setters raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder
{
    public class ReminderManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads and writes the reminder file; PopulateSavedList replaces it on every load and
        /// SaveVersionList writes through it.
        /// </summary>
        private ReminderDataFile remOption;
        /// <summary>
        /// Held by reference from Initialize and read once, by PopulateUserList.
        /// </summary>
        private ObservableCollection<PrinterUpdateItem> userPrinterList;
        /// <summary>
        /// One entry per model key found on the connected printers, holding the first version seen
        /// for that key.
        /// </summary>
        private List<LatestGenderVersion> userList;
        /// <summary>
        /// Highest version per gender element in the version XML; stays empty when no version info
        /// is available.
        /// </summary>
        private List<LatestGenderVersion> versionTableList;
        /// <summary>
        /// Either the list loaded from the reminder file or, when nothing loads, the same list
        /// object as versionTableList.
        /// </summary>
        private List<LatestGenderVersion> storedList;
        /// <summary>
        /// User genders that the version table knows, each paired with the table's latest version
        /// rather than the printer's own.
        /// </summary>
        private List<LatestGenderVersion> listToSave;
        private IDictionary<string, string> userDict;
        /// <summary>
        /// Cleared by CreateNewSaveList when no version info is available, which turns
        /// SaveVersionList into a no-op; false until Initialize runs.
        /// </summary>
        bool saveReminderFile;


        /// <summary>
        /// The empty delegate means OnPropertyChanged can invoke the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReminderManager()
        {            
            remOption = new ReminderDataFile();
        }

        /// <summary>
        /// Initialize RemindNextWeek settings and populates System-Gender and Latest-Version lists 
        /// </summary>
        public void Initialize(ObservableCollection<PrinterUpdateItem> printerList)
        {
            userPrinterList = printerList;
            // Every flag is reset here, so calling Initialize again starts the comparison over;
            // RemindNextWeek defaults to true.
            RemindNextWeek = true;
            OptionSelected = false;
            IsCanceled = false;
            NewVersionAvailable = false;
            OverrideNeverRemind = false;
            saveReminderFile = true;

            // Fresh lists keep a repeated Initialize from piling entries onto the earlier ones.
            userList = new System.Collections.Generic.List<LatestGenderVersion>();
            storedList = new List<LatestGenderVersion>();
            versionTableList = new List<LatestGenderVersion>();
            listToSave = new List<LatestGenderVersion>();

            // Order matters: PopulateSavedList may reuse versionTableList, so it must run after
            // PopulateVersionTableList, and CheckForNewVersions and CreateNewSaveList need all
            // three lists filled.
            PopulateUserList();
            PopulateVersionTableList();
            PopulateSavedList();
            CheckForNewVersions();
            CreateNewSaveList();
        }
        
        /// <summary>
        /// Using the connected printers, populate gender list with the first system version detected for each model
        /// </summary>
        private void PopulateUserList()
        {
            string model = "";
            string version = "";
            userDict = new Dictionary<string, string>();

            // Loop through each printer and record the first version found for each model
            foreach (PrinterUpdateItem printer in userPrinterList)
            {
                // An empty or "..." version becomes "0.0", so each printer contributes a version
                // string that Version can parse.
                if (printer.CurrentVersion == "" || printer.CurrentVersion == "..." || printer.CurrentVersion.Length == 0)
                    version = "0.0";
                else
                    version = printer.CurrentVersion;

                // Small and Large variants of 360mc and 400mc share the key "mc360mc400", and
                // "200mc" maps to "_200mc". These keys are later matched by string equality
                // against element names from the version XML.
                switch (printer.StatusItem.Printer.Gender.GenderShortString)
                {
                    case "200mc":
                        model = "_200mc";
                        break;
                    case "360mc Small":
                        model = "mc360mc400";
                        break;
                    case "360mc Large":
                        model = "mc360mc400";
                        break;
                    case "400mc Small":
                        model = "mc360mc400";
                        break;
                    case "400mc Large":
                        model = "mc360mc400";
                        break;
                    default:
                        model = printer.StatusItem.Printer.Gender.Type.ToString();
                        break;
                }

                
                // The first printer for a key wins. For example, a 360mc Large at 1.2 followed by
                // a 400mc Small at 2.0 both map to mc360mc400, and the key keeps 1.2.
                if (model != "" && !userDict.ContainsKey(model))
                    userDict.Add(new KeyValuePair<string, string>(model, version));

            }

            // Loop through system dictionary and add LatestGenderVersion objects to list
            foreach (KeyValuePair<string, string> kvPair in userDict)
            {
                // The version is "0.0" or a non-empty string, so this check passes for every key
                // reached.
                if (kvPair.Value != "")
                    userList.Add(new LatestGenderVersion(kvPair.Key, kvPair.Value));
                   
            }
        }

        /// <summary>
        /// Using version.xml file, populate version table list with latest versions
        /// 
        /// </summary>
        private void PopulateVersionTableList()
        {
            // With no version info the table stays empty; the comparison then finds no matches and
            // CreateNewSaveList disables saving.
            if (!SoftwareVersionInfo.VersionInfoAvailable)            
                return;
            
            // Loop through version file and populate list
            var genderElements = 
                from xel in SoftwareVersionInfo.XDoc.Document.Root.Elements("gender").Elements()
                select xel;

            foreach (var lowerNode in genderElements)
            {
                // Collects the children of that gender's version element, each of which carries an
                // onMaintenanceTarget version.
                var internalVersionElements = 
                    from genElem in SoftwareVersionInfo.XDoc.Document.Root.Elements("gender").Elements(lowerNode.Name).Elements("version").Elements() select genElem;

                // Starting at 0.0 means a gender with no version entries is recorded as "0.0".
                Version maxVersion = new Version("0.0");
                Version currentVersion;

                foreach (var genElem in internalVersionElements)
                {
                    // Removes every "v", so "v1.4.2" parses as 1.4.2. A missing element or
                    // attribute, or an unparsable string, throws out of Initialize because nothing
                    // here catches it.
                    currentVersion = new Version(genElem.Element("onMaintenanceTarget").Attribute("version").Value.Replace("v", ""));
                    if (currentVersion > maxVersion)
                        maxVersion = currentVersion;
                }

                LatestGenderVersion latestGV = new LatestGenderVersion(lowerNode.Name.ToString(), maxVersion.ToString());
                versionTableList.Add(latestGV);
            }
        }

        /// <summary>
        /// Load previously stored system gender and latest version list from file. 
        /// If file is not found or corrupt, use the version table list
        /// </summary>
        private void PopulateSavedList()
        {
            // The result is null when no usable saved data is loaded; the else branch then falls
            // back to defaults.
            remOption = new ReminderDataFile();
            ReminderData loadedRemFile = remOption.LoadReminderFile();

            if (loadedRemFile != null)
            {
                SavedRemindNextWeek = loadedRemFile.RemindNextWeek;
                // If the loaded file has no list, this stays null, and CheckForNewVersions then
                // reports no new version.
                storedList = loadedRemFile.GenderVersionList;
            }
            else
            {
                // Sharing the table list makes every stored version equal to the latest one, so
                // only a larger count of user genders can flag a new version.
                storedList = versionTableList;
                SavedRemindNextWeek = true;
            }
        }

        /// <summary>
        /// Builds what SaveVersionList writes, using the table's latest version for each user
        /// gender. For example, mc360mc400 at 1.2 with a table latest of 1.5 is saved as 1.5, so
        /// the next run flags it only once the table goes above 1.5.
        /// </summary>
        private void CreateNewSaveList()
        {
            listToSave = new List<LatestGenderVersion>();

            // Without version info nothing is written, and any earlier reminder file is left as it
            // is.
            if (!SoftwareVersionInfo.VersionInfoAvailable)            
                saveReminderFile = false;           
            else
            {
                foreach (LatestGenderVersion userGV in userList)
                {                    
                    // User genders missing from the version table are left out of the saved list.
                    LatestGenderVersion lgvObject = versionTableList.Find(delegate(LatestGenderVersion lgv)
                       {
                           return (lgv.Gender == userGV.Gender);
                       });

                    if (lgvObject != null)
                    {
                        listToSave.Add(new LatestGenderVersion(userGV.Gender, lgvObject.LatestVersion));
                        System.Diagnostics.Trace.WriteLine("### Adding to save list:  " + userGV.Gender + " | " + lgvObject.LatestVersion);
                    }                                       
                }
            }
            
        } 


        /// <summary>
        /// Using the stored gender and version list, check version table and set NewVersionAvailable
        /// to true if any latest version is greater than the stored version
        /// </summary>
        private void CheckForNewVersions()
        {
            if (storedList == null || versionTableList == null)
            {
                NewVersionAvailable = false;
                return;
            }

            // User gender list is greater than the saved gender list. Only the genders the version
            // table lists are saved, so only they are counted.
            if (userList.Count(u => versionTableList.Exists(v => v.Gender == u.Gender)) > storedList.Count)
            {
                // For example, two user genders known to the table against one stored entry set
                // both flags without comparing any versions.
                NewVersionAvailable = true;
                OverrideNeverRemind = true;
                return;
            }

            try
            {
                foreach (LatestGenderVersion lgvFromFile in storedList)
                {
                    LatestGenderVersion lgvObject = versionTableList.Find(delegate(LatestGenderVersion lgv)
                    {
                        return (lgv.Gender == lgvFromFile.Gender);
                    });

                    // A stored gender with no entry in the version table is skipped. If a version
                    // string doesn't parse, the exception ends the loop here. The catch below logs
                    // it, and any flags set before it stay set.
                    if (lgvObject == null)
                        continue;

                    // Compares the table's latest version with the stored one. For example, "1.5"
                    // against "1.2" sets both flags; the loop only ever sets flags to true and
                    // never clears them.
                    Version latestVersionFromFile = new Version(lgvObject.LatestVersion);
                    Version savedVersion = new Version(lgvFromFile.LatestVersion);

                    if (latestVersionFromFile > savedVersion)
                    {
                        NewVersionAvailable = true;
                        OverrideNeverRemind = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("*** Exception in ReminderManager.CheckForNewVersions:  " + ex.ToString());
            }
        }

        /// <summary>
        /// Must follow Initialize. It writes the user's current RemindNextWeek, not
        /// SavedRemindNextWeek, and any failure is logged and swallowed, so the caller gets no
        /// error.
        /// </summary>
        public void SaveVersionList()
        {
            if (saveReminderFile)
            {
                try
                {
                   remOption.SaveReminderData(listToSave, RemindNextWeek);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("### Exception in SaveVersionList:  " + ex.ToString());
                }                
            }
        }

        //================================================================================
        // IsOptionSelected    
        //================================================================================
        private const string OptionSelectedPropertyName = "OptionSelected";

        private bool optionSelected;

        /// <summary>
        /// ViewModel interface to determine whether or not version available has been selected
        /// </summary>
        public bool OptionSelected
        {
            get
            {
                return optionSelected;
            }

            set
            {
                // The equality guard means listeners are notified only on a real change.
                if (optionSelected != value)
                {
                    optionSelected = value;                    
                    OnPropertyChanged(OptionSelectedPropertyName);                    
                }
            }
        }

        //================================================================================
        // IsCanceled    
        //================================================================================
        private const string IsCanceledPropertyName = "IsCanceled";

        private bool isCanceled;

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

        //================================================================================
        // New Version Available
        //================================================================================
        private bool newVersionAvailable;

        /// <summary>
        /// Set only by CheckForNewVersions; its setter raises no PropertyChanged, so readers must
        /// check it after Initialize returns.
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

        //================================================================================
        // Override Never Remind
        //================================================================================
        private const string OverrideNeverRemindPropertyName = "OverrideNeverRemind";

        private bool overrideNeverRemind;

        /// <summary>
        /// Set together with NewVersionAvailable whenever a newer version or an extra gender is
        /// found, and reset by Initialize.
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

        //================================================================================
        // RemindNextWeek
        //================================================================================
        private const string RemindNextWeekPropertyName = "RemindNextWeek";

        private bool remindNextWeek;

        /// <summary>
        /// The choice for this run, which SaveVersionList persists; Initialize sets it to true.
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

        //================================================================================
        // SavedRemindNextWeek
        //================================================================================
        private bool savedRemindNextWeek;

        /// <summary>
        /// The value read from the reminder file, or true when nothing loads; kept apart from
        /// RemindNextWeek. The setter logs a change but raises no event.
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
                    System.Diagnostics.Trace.WriteLine("### RemindNextWeek:  " + SavedRemindNextWeek.ToString());
                }
            }
        }

        /// <summary>
        /// The empty default delegate keeps this call from failing when no one has subscribed.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private const string SavedRemindNextWeekPropertyName = "SavedRemindNextWeek";


    }

}
