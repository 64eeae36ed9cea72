/*
 * Holds the update table, an XML document loaded once per process, and answers lookups of update
 * attributes for a given system gender and installed version. The static constructor runs before
 * the first use of the class. It loads a local test file from the common application data folder
 * if one exists, which also turns on test mode and reads a test serial number and IP from it;
 * otherwise it loads the table from the URL in resources. VersionInfoAvailable tells callers
 * whether a load succeeded. GetXMLUpdateAttribute returns an empty string for anything it cannot
 * find, so its result alone does not show whether the table or only the attribute is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using System.Diagnostics;
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
    static class SoftwareVersionInfo
    {
        /// <summary>
        /// All lookups share this document, and it stays null if the load in the static constructor
        /// failed.
        /// </summary>
        static XDocument xDoc;
        static string updateTableURL;
        /// <summary>
        /// Maps each UpdateAttributes value to the name of the XML attribute that holds it.
        /// </summary>
        static Dictionary<UpdateAttributes, string> attributeDictionary;


        static bool testMode;
        static string testSerialNumber;
        static string testIP;
        static bool versionInfoAvailable;

        /// <summary>
        /// Reads one attribute from
        /// root/gender/&lt;gender&gt;/version/&lt;currentVersion&gt;/&lt;target&gt;, where target
        /// is onMaintenanceTarget or offMaintenanceTarget. For example, gender vt2s, version v5,
        /// UpdateAttributes.Message and onMaintenance false read the message attribute of
        /// root/gender/mc360mc400/version/v5/offMaintenanceTarget. The result is an empty string
        /// when the version is not listed, the attribute is absent, or any step throws.
        /// </summary>
        public static string GetXMLUpdateAttribute(string gender, string currentVersion,  UpdateAttributes attribute, bool onMaintenance)
        {
            string outAttribute = "";
            bool releaseExists = false;

            // The gender comparison is exact and case-sensitive, so any other spelling is looked
            // up under its own name.
            if ( (gender == "vt2l") || (gender == "vt2s")  || (gender == "mc360l") || (gender == "mc360") )
            {
                gender = "mc360mc400";      // all of these genders are included on the mc360 mc400 updates...
            }
            try
            {
                // This throws if xDoc was never loaded or has no root or gender element, and the
                // catch then returns an empty string. A missing element for this gender only makes
                // root null, so releaseExists stays false.
                XElement root = xDoc.Element("root").Element("gender").Element(gender);
                if (root != null)
                {
                    // Matches currentVersion against element names among the children of every
                    // version element. A currentVersion that is not a valid XML name throws on
                    // conversion to XName and ends up in the catch.
                    foreach (XElement el in root.Elements("version").Elements())
                    {
                        if (el.Name == currentVersion)
                        {
                            releaseExists = true;
                        }
                    }

                }

                if (releaseExists)
                {

                    // try to find the attribute.  onMaintenanceTarget means it's on, offMaintenanceTarget means it's off
                    string siteTargetString = "onMaintenanceTarget";
                    if (onMaintenance == false)
                    {
                        siteTargetString = "offMaintenanceTarget";
                    }

                    // The lookup here goes under the first version element only. A missing target
                    // element throws and ends up in the catch, while a missing attribute just
                    // leaves the result empty.
                    XAttribute attr = root.Element("version").Element(currentVersion).Element(siteTargetString).Attribute(attributeDictionary[attribute]);
                    if (attr != null)
                    {
                        outAttribute = attr.Value;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("*** Exception in SoftwareVersionInfo.GetXMLUpdateAttribute:  {0} | {1}", e.ToString(), gender));
                outAttribute = "";
            }
            return outAttribute;
        }


        /// <summary>
        /// Runs once, before any member is first used. The file or network load happens at that
        /// moment, and its outcome holds for the rest of the process.
        /// </summary>
        static SoftwareVersionInfo()
        {
            updateTableURL = Resources.UpdateTableURL;

            VersionInfoAvailable = false;
            TestMode = false;
            TestSerialNumber = "";
            TestIP = "";

            attributeDictionary = new Dictionary<UpdateAttributes, string>
            {
                {UpdateAttributes.NewVersion, "version"},
                {UpdateAttributes.NewVersionUpgURL, "exe"},
                {UpdateAttributes.ReleaseNotesUrl, "releaseNotesURL"},
                {UpdateAttributes.RequiresAuthentication, "authenticate"},
                {UpdateAttributes.Message, "message"},
                {UpdateAttributes.TestMode, "testmode"},
                {UpdateAttributes.LocalFileName, "localFileName"},
                {UpdateAttributes.Action, "action"},
                {UpdateAttributes.BasicURL, "basicURL"},
            };

            // A file at this path takes priority over the server table.
            string testFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Resources.TestFilePath);
            if ( File.Exists(testFilePath))
            {
                try
                {
                    xDoc = XDocument.Load(testFilePath);
                    VersionInfoAvailable = true;
                    TestMode = true;
                    Trace.WriteLine("*** Using local file");
                    // If the test file lacks root/testData/data or either of its attributes, this
                    // throws. The catch then clears VersionInfoAvailable, but xDoc stays loaded
                    // and TestMode stays true.
                    LoadTestModeValues();
                }
                catch (Exception e)
                {
                    VersionInfoAvailable = false;
                    Trace.WriteLine(string.Format("*** Exception in SoftwareVersionInfo getting local file:  {0}", e.ToString()));
                }
            }
            else
            { 
                try
                {
                    // XDocument.Load accepts a URI, so this line fetches the table over the
                    // network and blocks until the fetch finishes or fails.
                    xDoc = XDocument.Load(updateTableURL);
                    VersionInfoAvailable = true;
                }
                catch (Exception e)
                {
                    VersionInfoAvailable = false;
                    Trace.WriteLine(string.Format("*** Exception in SoftwareVersionInfo getting server file:  {0}", e.ToString()));
                }
            }

        }


        /// <summary>
        /// Expects xDoc to be loaded and to contain root/testData/data with testSerialNumber and
        /// testIP attributes. If any of these is missing, a NullReferenceException reaches the
        /// caller.
        /// </summary>
        public static void LoadTestModeValues()
        {
            XElement root = xDoc.Element("root").Element("testData").Element("data");
            TestSerialNumber = root.Attribute("testSerialNumber").Value;
            TestIP = root.Attribute("testIP").Value;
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




        /// <summary>
        /// Becomes true after a document loads, from the test file or the server, and false when a
        /// load or the test-value step throws.
        /// </summary>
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
