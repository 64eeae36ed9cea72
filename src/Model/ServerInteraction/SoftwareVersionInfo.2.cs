using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.IO;
using System.Xml.Linq;


namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    /// <summary>
    /// This class provides the gender, version, update URL, and xml attribute values
    /// from the version xml table.
    /// </summary>
    static class SoftwareVersionInfo
    {
        // create dictionary between update attribute s and xml attribute strings
        private static string updateTableURL;
        /// <summary>
        /// Maps each UpdateAttributes value to the attribute name read from the
        /// on/offMaintenanceTarget element.
        /// </summary>
        private static Dictionary<UpdateAttributes,string> attributeDictionary;
        private static bool testMode;
        private static string testSerialNumber;
        private static string testIP;
        private static bool versionInfoAvailable;
        private static XDocument xDoc;


        /// <summary>
        /// Runs once, on first use of any member, and blocks until the table is loaded. If both
        /// sources fail, xDoc stays null and every lookup returns an empty string.
        /// </summary>
        static SoftwareVersionInfo() 
        {
            updateTableURL = Resources.UpdateTableURL;
            VersionInfoAvailable = false;
            TestMode = false;
            TestSerialNumber = "";
            TestIP = "";

            attributeDictionary = new Dictionary<UpdateAttributes, string>()
            {
                {UpdateAttributes.NewVersion,"version"},
                {UpdateAttributes.NewVersionUpgURL,"exe"},
                {UpdateAttributes.ReleaseNotesUrl,"releaseNotesURL"},
                {UpdateAttributes.RequiresAuthentication,"authenticate"},
                {UpdateAttributes.SpecialMessage,"message"},
                {UpdateAttributes.TestMode,"testmode"},
                {UpdateAttributes.LocalFileName,"localFileName"}
            };


            // Get local file data, only used in the development environment
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // If directory does not exist, don't even try
            string testFile = System.IO.Path.Combine(path, Resources.TestFilePath);

            // check for the existance of the test file
            if (System.IO.File.Exists(testFile))
            {
                // The local test file wins whenever it exists. If it fails to load, the server
                // table is not tried.
                try
                {
                    xDoc = XDocument.Load(testFile);
                    VersionInfoAvailable = true;
                    TestMode = true;
                    Trace.WriteLine("*** Using local file");
                    // Throws if the file has no root/testData/data node. The catch then clears
                    // VersionInfoAvailable but leaves TestMode true.
                    LoadTestModeValues();
                }
                catch (Exception ex)
                {
                    VersionInfoAvailable = false;
                    Trace.WriteLine(string.Format("*** Exception in SoftwareVersionInfo getting local file:  {0}",ex.ToString()));
                }
            }
            else
            {
                // use the real deal
                try
                {
                    // XDocument.Load treats the string as a URI, so this is a network fetch inside
                    // the type initializer.
                    xDoc = XDocument.Load(updateTableURL);
                    VersionInfoAvailable = true;
                }
                catch (Exception ex)
                {
                    VersionInfoAvailable = false;
                    Trace.WriteLine(string.Format("*** Exception in SoftwareVersionInfo getting server file:  {0}",ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Return the value of an update attribute from the version xml table
        /// </summary>
        /// <param name="gender">System gender name as a string</param>
        /// <param name="currentVersion">The display version not including "onMaintainance" e.g. "5.0.Y8.47"</param>
        /// <param name="attribute">One of the attribute list items in UpdateAttributes class for the desired xml attribute</param>
        /// <param name="onMaintenance">True if the system is currently onMaintenance</param>
        /// <returns>The attribute value, or an empty string if it could not be found</returns>
        public static string GetXMLUpdateAttribute(string gender, string currentVersion, UpdateAttributes attribute, bool onMaintenance)
        {
            XElement genNode;
            string attrString = "";
            bool verFound = false;

            // translate generation names being replaced by real names that appear on the printer
            if ((gender == "vt2l") || (gender == "vt2s"))
            {
                gender = "mc360mc400";
            }
            else if ((gender == "mc360l") || (gender == "mc360"))
            {
                gender = "mc360mc400";
            }

            try
            {
                // Navigate to correct node in xDoc using params
                genNode = xDoc.Element("root").Element("gender").Element(gender);

                var xmlVersionNodeList = genNode.Elements("version").Elements();
                foreach (var xver in xmlVersionNodeList)
                {
                    // The printer version is matched by element name, so currentVersion must equal
                    // the child element's name exactly.
                    if( xver.Name == currentVersion)
                    {
                        verFound = true;
                    }
                }

                // We only want to proceed if the version of the printer can be found in the xml file.
                if(verFound)
                {
                    // The printer's maintenance status selects which target element supplies the
                    // attribute.
                    if (onMaintenance)
                    {
                        // A missing target element or attribute throws and is caught, so the
                        // caller gets an empty string rather than an error.
                        attrString = genNode.Element("version").Element(currentVersion).Element("onMaintenanceTarget").Attribute(attributeDictionary[attribute]).Value.ToString();
                    }
                    else
                    {
                        attrString = genNode.Element("version").Element(currentVersion).Element("offMaintenanceTarget").Attribute(attributeDictionary[attribute]).Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("*** Exception in SoftwareVersionInfo.GetXMLUpdateAttribute:  {0} | {1}", ex.ToString(), gender));
                attrString = "";
            }
             
                return attrString;
            }


        /// <summary>
        /// Load the test mode varaibles from the xml file. This is only done if the file exists for development testing.
        /// </summary>
        public static void LoadTestModeValues()
        {
            // Public but only valid after a test file has loaded. A null xDoc or a missing node or
            // attribute throws NullReferenceException.
            XElement dataNode;

            dataNode = xDoc.Element("root").Element("testData").Element("data");
            TestSerialNumber = dataNode.Attribute("testSerialNumber").Value.ToString();
            TestIP = dataNode.Attribute("testIP").Value.ToString();

            Trace.WriteLine("*** Test Serial:  " + TestSerialNumber + " | Test IP:  " + TestIP);
        }


        public static bool TestMode
        {
            get 
            {
                return testMode;
            }
            private set
            {
                testMode = value;
            }
        }

        public static string TestSerialNumber
        {
            get
            {
                return testSerialNumber;
            }
            private set
            {
                testSerialNumber = value;
            }
        }

        public static string TestIP
        {
            get
            {
                return testIP;
            }
            private set
            {
                testIP = value;
            }
        }

        public static bool VersionInfoAvailable
        {
            get
            {
                return versionInfoAvailable;
            }
            private set
            {
                versionInfoAvailable = value;
            }
        }

        public static XDocument XDoc
        {
            get
            {
                return xDoc;
            }
            private set
            {
                xDoc = value;
            }
        }

    }
}
