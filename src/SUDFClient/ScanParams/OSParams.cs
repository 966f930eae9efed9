using System.Collections.Generic;
using System.Text;
using IXVEVO.SUDFClient.Common;
using IXVEVO.SSF.Common.OS;

namespace IXVEVO.SUDFClient.ScanParams
{
    /// <summary>
    /// Os profix defined.
    /// </summary>
    public class OSProfix
    {
        /// <summary>
        /// Os profix name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Os profix value.
        /// </summary>
        public string Value { get; set; }
    }
    /// <summary>
    /// Os product name defined.
    /// </summary>
    public class OSProductName
    {
        /// <summary>
        /// The windows product name value.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The windows product name value.
        /// </summary>
        public string Value { get; set; }

    }
    /// <summary>
    /// Os rule defined.
    /// </summary>
    public class OSRule
    {
        /// <summary>
        /// The os mapping rule name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The os rule avaliable list.
        /// </summary>
        public List<string> Mapping { get; set; }
    }
    /// <summary>
    /// The whole paramaters defined in OSParams.json.
    /// </summary>
    public class OSParams
    {
        /// <summary>
        /// OveraAll value.
        /// </summary>
        public List<OSProfix> OSProfixs { get; set; }
        /// <summary>
        /// OveraAll value.
        /// </summary>
        public List<OSProductName> OSProductNames { get; set; }
        /// <summary>
        /// OveraAll value.
        /// </summary>
        public List<OSRule> OSRules { get; set; }
    }
    /// <summary>
    /// OS paramater detector, the scan params for os mapping rules are defined in this class.
    /// </summary>
    class OSParamsCreator
    {
        /// <summary>
        /// This method create the values by OS param class and local os information to the match OS params.
        /// </summary>
        /// <returns></returns>
        internal List<string> Create()
        {

            List<string> scanParamList = new List<string>();
            //Prepare Local OS Infomation.
            string json = Encoding.UTF8.GetString(Resource.OSParams).Replace("\r\n", string.Empty);
            // Text before the first "{" is dropped, such as a byte-order mark; a resource with no
            // "{" makes IndexOf return -1 and Substring throw.
            OSParams localOSParams = SerializeUtil.Deserialize<OSParams>(json.Substring(json.IndexOf("{")));
            // Holds only the product name and version name; both the profix and product-name
            // matching compare against these two strings.
            List<string> localInfo = SetInput();
            string OSProfix = string.Empty;
            string architecture = string.Empty;
            string OSType = string.Empty;
            string OSVersion = string.Empty;

            architecture = GetLocalArchitecture();
            OSVersion = GetLocalReleaseID();
            
            #region Compare Profix Defination
            // The first entry whose Value equals a local string in full, ignoring case, wins, so
            // JSON order settles ties; with no match OSProfix stays empty.
            foreach (OSProfix profix in localOSParams.OSProfixs)
            {
                if (localInfo.Find(o => o.Equals(profix.Value, System.StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    OSProfix = profix.Name;
                    break;
                }
            }
            #endregion

            #region Compare ProductName Defination
            //Compare productName definations.
            int productMappingCount = 0;
            // The entry with the highest word overlap wins, and on equal counts the earlier one
            // keeps it: local "Windows 10 Pro" scores 2 against "Windows 10" and 1 against
            // "Windows 7".
            foreach (OSProductName productName in localOSParams.OSProductNames)
            {
                foreach (string info in localInfo)
                {
                    int theSameWordCount = GetTheSameWordCount(info, productName.Value);
                    if (theSameWordCount > 0 && string.IsNullOrEmpty(OSType))
                        OSType = productName.Name;
                    if (theSameWordCount > productMappingCount)
                    {
                        OSType = productName.Name;
                        productMappingCount = theSameWordCount;
                    }
                }
            }
            #endregion
            #region Compare Rules.
            // Rules are chosen by name equal to the profix; an empty profix selects only rules
            // whose name is empty. FindAll never returns null.
            List<OSRule> mappingRules = localOSParams.OSRules.FindAll(o => o.Name.Equals(OSProfix, System.StringComparison.InvariantCultureIgnoreCase));
            if (mappingRules != null && mappingRules.Count > 0)
            {
                foreach (OSRule rule in mappingRules)
                {
                    string mappingOS = string.Empty;
                    foreach (string mappingItem in rule.Mapping)
                    {
                        string mappingValue = string.Empty;
                        // Known tokens stand for local values and any other token is copied
                        // literally: ["OSType", "_", "OSArchitecture"] with values "A" and "B"
                        // gives "A_B".
                        switch (mappingItem)
                        {
                            case "OSProfix":
                                {
                                    mappingValue = OSProfix;
                                }
                                break;
                            case "OSType":
                                {
                                    mappingValue = OSType;
                                }
                                break;
                            case "OSArchitecture":
                                {
                                    mappingValue = architecture;
                                }
                                break;
                            case "OSVersion":
                                {
                                    mappingValue = OSVersion;
                                }
                                break;
                            default:
                                {
                                    mappingValue = mappingItem;
                                }
                                break;
                        }
                        // One empty token discards the whole rule, so a partly known OS never
                        // yields a truncated parameter.
                        if (string.IsNullOrEmpty(mappingValue))
                        {
                            mappingOS = string.Empty;
                            break;
                        }
                        else
                        {
                            mappingOS += mappingValue;
                        }
                    }
                    if (!string.IsNullOrEmpty(mappingOS))
                    {
                        scanParamList.Add(mappingOS);
                    }
                }
                #endregion

            }
            return scanParamList;
        }

        /// <summary>
        /// GlobalProfix, EQ WIN, or GLOBAL WIN, etc.
        /// GlobalProductName, Windows 10, windows XP, etc
        /// LocalOSVersion: 15.3, etc
        /// OSType: WIN, LINUX etc
        /// </summary>
        /// <param name="pattern">content need to mapping</param>
        /// <param name="content">OS param value defined in rules.</param>
        /// <returns>return the total count for mapping the the defination of a OS rule's sub defination.</returns>
        int GetTheSameWordCount(string pattern, string content)
        {
            int count = 0;
            // An empty pattern scores 0; content must be non-null or Split throws.
            if (!string.IsNullOrEmpty(pattern))
            {
                // Splits on single spaces, so repeated spaces yield empty words that match each
                // other; each matching pair counts, so "a a" against "a" scores 2.
                string[] arrayPatternWords = pattern.Split(' ');
                string[] arrayContentWords = content.Split(' ');
                foreach (string patternWord in arrayPatternWords)
                {
                    foreach (string contentWord in arrayContentWords)
                    {
                        if (patternWord.Equals(contentWord, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Set Local os information to scan params class.
        /// </summary>
        /// <returns></returns>
        List<string> SetInput()
        {
            return new List<string>() { GetLocalOSProductName(), GetLocalOSVersion() };
        }
        /// <summary>
        /// LocalOSVersion: 15.3, 15.2, etc..
        /// </summary>
        /// <returns></returns>
        string GetLocalOSVersion()
        {
            return OSInformation.OSVersionName;
        }
        /// <summary>
        /// LocalReleaseID: the local os release id.
        /// </summary>
        /// <returns></returns>
        string GetLocalReleaseID()
        {
            return OSInformation.ReleaseID;
        }
        /// <summary>
        /// LocalArchitecture: 32bit, 64bit.
        /// </summary>
        /// <returns></returns>
        string GetLocalArchitecture()
        {
            return OSInformation.Architecture;
        }
        /// <summary>
        /// GetLocalOSProductName: Windows 7, Windows 10, etc
        /// </summary>
        /// <returns></returns>
        string GetLocalOSProductName()
        {
            return OSInformation.OSProductName;
        }
    }
}
