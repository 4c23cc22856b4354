/*
 * Keeps a per-argument table of command-line property metadata in an XML file under
 * SaveToFolderName and exports it as a semicolon-separated CSV. Every public mutator follows the
 * same path. GetData loads the whole XML into a fresh typed data set. The row whose ArgumentName
 * matches without regard to case is changed, or a new row is added. Init makes sure the folder
 * exists, the old XML file is deleted and the whole set is written back. No state is held between
 * calls except SaveToFolderName, so each call reads and writes the file again;
 * WriteCommandToCsvFile turns the stored rows into the CSV and Clean removes both files.
 */
namespace Mimera.Common.Installation
{
    public class CommandLineArgumentHandler
    {
        /// <summary>
        /// Read on every call to GetXmlFile and GetCsvFile, so changing it redirects all later
        /// reads and writes; Init creates the folder when it is missing.
        /// </summary>
        public static string SaveToFolderName { get; set; } = @"C:\MimeraDev\MDD_Out";
        /// <summary>
        /// Base name shared by the .xml store and the .csv export, which differ only in extension.
        /// </summary>
        private static readonly string fileName = "CommandLineDescription";
        /// <summary>
        /// Field separator of the CSV export. FormatConfigFiles also uses it to split its result
        /// into four columns, and FormatDefaultValue turns it into a comma so that a default value
        /// stays in one column.
        /// </summary>
        private static readonly string Separator = ";";

        /// <summary>
        /// Appends a config file name to the ones already stored on the row, joined by ", ".
        /// Because of the Contains check, a name that already holds a comma replaces the stored
        /// list instead of being appended. A name already in the stored list is not appended
        /// again.
        /// </summary>
        private static string AddConfigFile(string configFile, DataSets.DsCommandArguments.ArgListRow row)
        {
            string cf = "";
            if(!row.IsConfigFilesNull())
            {
                cf = row.ConfigFiles;
            }
            if(!string.IsNullOrEmpty(cf) && !configFile.Contains(","))
            {
                // Each stored entry is trimmed and compared without regard to case, so a stored
                // "a.config, b.config" already counts as holding "B.config" and is returned
                // unchanged.
                if (System.Array.Exists(cf.Split(','), f => f.Trim().Equals(configFile, System.StringComparison.OrdinalIgnoreCase)))
                {
                    return cf;
                }
                return (cf + ", " + configFile);
            }
            return configFile;
        }
        /// <summary>
        /// Adds a row holding only the name and description when no row matches. An existing row is
        /// left as it is, description included, but the XML file is rewritten either way.
        /// </summary>
        public static void AddIfMissing(string argumentName, string description)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Column order of AddArgListRow as used throughout: name, property type, min,
                    // max, allow-empty, enum type, default value, allowed values, XML key name,
                    // config files, description. Unset columns get empty strings rather than
                    // DBNull, so the Is...Null checks in WriteCommandToCsvFile are false for them.
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty,
                        System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, description);
                }
                // Init only logs a failure to create the folder, so a folder that is still missing
                // shows up as an exception from WriteXml, which the outer catch logs.
                Init();
                string saveXmlFileName = GetXmlFile();
                // A failed delete is logged and the write is still attempted.
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                // Errors from loading, changing or writing are logged and not rethrown, so a
                // caller cannot tell from the call whether the file changed.
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Returns true only when neither the CSV nor the XML file exists afterwards, which
        /// includes the case where neither existed before. Any exception is logged and gives false.
        /// Init runs first, so the folder is created even when there is nothing to delete.
        /// </summary>
        public static bool Clean()
        {
            try
            {
                Init();
                string saveCsvFileName = GetCsvFile();
                if (System.IO.File.Exists(saveCsvFileName))
                {
                    System.IO.File.Delete(saveCsvFileName);
                }
                string saveXmlFileName = GetXmlFile();
                if (System.IO.File.Exists(saveXmlFileName))
                {
                    System.IO.File.Delete(saveXmlFileName);
                }
                return ((!System.IO.File.Exists(saveCsvFileName) && (!System.IO.File.Exists(saveXmlFileName))));
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
            }
            return false;
        }
        /// <summary>
        /// Sets property type, min, max, allow-empty flag, enum type and allowed values together in
        /// one load-and-write pass. On an existing row, default value, XML key, config files and
        /// description are left as they are. The array is joined by ListToDelimitString, so a null
        /// array stores an empty string.
        /// </summary>
        public static void CommandUpdate(string argumentName, string propertyType, string min, string max, string allowedEmptyString,
            string enumType, string[] allowedValues)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                string allowedCommaString = ListToDelimitString(allowedValues);
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    // Only the first matching row is changed because of the break. Matching uses
                    // current-culture rules and ignores case.
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.PropertyType = propertyType;
                        row.Min = min;
                        row.Max = max;
                        row.AllowEmptyString = allowedEmptyString;
                        row.EnumType = enumType;
                        row.AllowedValues = allowedCommaString;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, propertyType, min, max, allowedEmptyString, enumType, System.String.Empty,
                        allowedCommaString, System.String.Empty, System.String.Empty, System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Each Update call below loads and rewrites the XML file on its own, so this makes five
        /// full round trips. The first call adds the row when it is missing and the later calls
        /// find it. Each call catches and logs its own errors, so a failure in one does not stop
        /// the rest.
        /// </summary>
        public static void CommandUpdate(string argumentName, string propertyType, string defaultValue, string description, System.Collections.Generic.List<string> allowedValues, string enumType)
        {
            UpdateAllowedValues(argumentName, allowedValues);
            UpdateDefaultValue(argumentName, defaultValue);
            UpdateDescription(argumentName, description);
            UpdatePropertyType(argumentName, propertyType);
            UpdateEnumType(argumentName, enumType);
        }
        /// <summary>
        /// Same sequence as the overload above without the enum type step: four separate passes,
        /// and the stored enum type is kept.
        /// </summary>
        public static void CommandUpdate(string argumentName, string propertyType, string defaultValue, string description, System.Collections.Generic.List<string> allowedValues)
        {
            UpdateAllowedValues(argumentName, allowedValues);
            UpdateDefaultValue(argumentName, defaultValue);
            UpdateDescription(argumentName, description);
            UpdatePropertyType(argumentName, propertyType);
        }
        /// <summary>
        /// Three passes: default value, description and property type. Allowed values and enum type
        /// keep whatever is stored.
        /// </summary>
        public static void CommandUpdate(string argumentName, string propertyType, string defaultValue, string description)
        {
            UpdateDefaultValue(argumentName, defaultValue);
            UpdateDescription(argumentName, description);
            UpdatePropertyType(argumentName, propertyType);
        }
        /// <summary>
        /// Two passes; the stored property type is left unchanged, and a missing row is created
        /// with an empty one.
        /// </summary>
        public static void CommandUpdate(string argumentName, string defaultValue, string description)
        {
            UpdateDefaultValue(argumentName, defaultValue);
            UpdateDescription(argumentName, description);
        }
        /// <summary>
        /// Builds the argument string for the logging step. Most values are wrapped in quotes, but
        /// INSTALLMODE is not, so a space in it splits the argument.
        /// Quotes inside a value are not escaped. The installation report switch is added only when
        /// its name is not blank.
        /// </summary>
        public static string CreateCpLgfArgument(
            string msiLogFileName,
            string logFolder,
            string reportFileName,
            string customActionDataFileName,
            string installationReportFileName,
            string installMode,
            int pid)
        {
            string installationReport = string.Empty;
            if (!System.String.IsNullOrWhiteSpace(installationReportFileName))
            {
                installationReport = " -INSTALLATION_REPORT_FILE_NAME \"" + installationReportFileName + "\"";
            }
            // Example: ("m.log", "C:\L", "r.txt", "ca.dat", "", "Full", 42) gives -LOGFILENAME
            // "m.log" -TARGETDIR "C:\L" -REPORT_FILE_NAME "r.txt" -MSI_CA_DATA_FILE_NAME "ca.dat"
            // -INSTALLMODE Full -MSI_PROCESS_PID "42".
            return "-LOGFILENAME \"" + msiLogFileName + "\" "
                   + "-TARGETDIR \"" + logFolder + "\" "
                   + "-REPORT_FILE_NAME \"" + reportFileName + "\" "
                   + "-MSI_CA_DATA_FILE_NAME \"" + customActionDataFileName + "\""
                   + installationReport + " "
                   + "-INSTALLMODE " + installMode + " "
                   + "-MSI_PROCESS_PID \"" + pid + "\"";
        }
        /// <summary>
        /// Maps the stored comma-joined list onto four CSV fields. The first is a True/False flag
        /// for whether any of the three known config names is present, followed by each known name
        /// in its own fixed column, or an empty field. Matching is a substring test on upper-cased
        /// text, so other file names are dropped and the output uses the fixed spelling. Example: a
        /// list holding only the client config gives "True;", that name and two empty fields, while
        /// an empty list gives "False;;;".
        /// </summary>
        private static string FormatConfigFiles(string configFiles)
        {
            string client = "";
            string user = "";
            string instrument = "";
            string hasValue = "False";
            // Each of the three checks is independent, so any mix of the known names can set their
            // columns, and hasValue only records whether at least one matched.
            if (configFiles.ToUpper().Contains("UNICORNClient.dll.config".ToUpper()))
            {
                client = "UNICORNClient.dll.config";
                hasValue = "True";
            }
            if (configFiles.ToUpper().Contains("UNICORN User Server.dll.config".ToUpper()))
            {
                user = "UNICORN User Server.dll.config";
                hasValue = "True";
            }
            if (configFiles.ToUpper().Contains("UNICORN Instrument Server.dll.config".ToUpper()))
            {
                instrument = "UNICORN Instrument Server.dll.config";
                hasValue = "True";
            }
            return hasValue + Separator + client + Separator + user + Separator + instrument;
        }
        /// <summary>
        /// Example: "a;b" becomes "a,b", so the value cannot add extra CSV columns. The stored
        /// value itself is not changed, only the exported text.
        /// </summary>
        private static string FormatDefaultValue(string defaultValue)
        {
            if (defaultValue.Contains(Separator))
            {
                defaultValue = defaultValue.Replace(Separator, ",");
            }
            return defaultValue;
        }
        public static string GetCsvFile()
        {
            return System.IO.Path.Combine(SaveToFolderName, fileName + ".csv");
        }
        /// <summary>
        /// Returns an empty data set when the XML file does not exist, so the first mutator call
        /// starts a new table. A fresh set is read on each call and nothing is cached between
        /// calls.
        /// </summary>
        public static DataSets.DsCommandArguments GetData()
        {
            string readXmlFile = GetXmlFile();
            DataSets.DsCommandArguments data = new DataSets.DsCommandArguments();
            if (System.IO.File.Exists(readXmlFile))
            {
                data.ReadXml(readXmlFile);
            }
            return data;
        }
        private static string GetXmlFile()
        {
            return System.IO.Path.Combine(SaveToFolderName, fileName + ".xml");
        }
        /// <summary>
        /// Errors are logged and swallowed; a caller goes on and fails later at the file write if
        /// the folder is still missing.
        /// </summary>
        private static void Init()
        {
            try
            {
                if (!System.IO.Directory.Exists(SaveToFolderName))
                {
                    System.IO.Directory.CreateDirectory(SaveToFolderName);
                }
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
            }
        }
        /// <summary>
        /// Joins the non-empty items with ", " and skips null or empty ones, so a separator never
        /// leads, trails or doubles. Example: { "A", "", null, "B" } gives "A, B", and a null array
        /// or one holding only blanks gives an empty string. Duplicates are kept.
        /// </summary>
        private static string ListToDelimitString(string[] list)
        {
            if (list == null)
            {
                return "";
            }
            string delimiter = ",";
            string ret = "";
            foreach (string item in list)
            {
                if (!System.String.IsNullOrEmpty(item))
                {
                    if (System.String.IsNullOrEmpty(ret))
                    {
                        ret = item;
                    }
                    else
                    {
                        ret = ret + delimiter + " " + item;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Deletes only the first row whose name matches. When none matches, the file is still
        /// rewritten with the same rows.
        /// </summary>
        public static void Remove(string argumentName)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Delete marks the row as deleted, and WriteXml writes only current rows,
                        // so the row is left out of the saved file.
                        row.Delete();
                        break;
                    }
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// A null list becomes a null array through the null-conditional call, and
        /// ListToDelimitString turns that into an empty string, so passing null clears the stored
        /// allowed values.
        /// </summary>
        public static void UpdateAllowedValues(string argumentName, System.Collections.Generic.List<string> allowedValues)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.AllowedValues = ListToDelimitString(allowedValues?.ToArray());
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty,
                        System.String.Empty, ListToDelimitString(allowedValues?.ToArray()), System.String.Empty, System.String.Empty, System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// When propertyRange is null, the null-conditional chain passes null for min, max,
        /// allow-empty and enum type; otherwise each value is converted with ToString. It delegates
        /// to the seven-argument CommandUpdate, so this is a single load-and-write pass.
        /// </summary>
        public static void UpdateCommand(string argumentName, MsiPropertyType propertyType, MsiPropertyValueRange propertyRange, string[] allowedValues)
        {
            CommandUpdate(argumentName, propertyType.ToString(), propertyRange?.Min.ToString(), propertyRange?.Max.ToString(),
                propertyRange?.AllowEmptyString.ToString(), propertyRange?.EnumType?.ToString(), allowedValues);
        }

        /// <summary>
        /// Only the file-name part of configFile is stored, so a path ending in "\cfg\a.config" is
        /// kept as "a.config". On an existing row the XML key and default value are overwritten,
        /// while the config file name is merged into the stored list by AddConfigFile. A new row
        /// stores the single name.
        /// </summary>
        public static void UpdateConfigValues(string argumentName, string xmlKeyName, string defaultValue, string configFile)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.XmlKeyName = xmlKeyName;
                        row.DefaultValue = defaultValue;
                        row.ConfigFiles = AddConfigFile(System.IO.Path.GetFileName(configFile), row);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty,
                        System.String.Empty, defaultValue, System.String.Empty, xmlKeyName, System.IO.Path.GetFileName(configFile), System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Stores the value exactly as given; semicolons are replaced only when the CSV is written.
        /// </summary>
        public static void UpdateDefaultValue(string argumentName, string defaultValue)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.DefaultValue = defaultValue;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty,
                        System.String.Empty, defaultValue, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Overwrites the description on the first matching row, or creates a row that holds only
        /// the name and the description.
        /// </summary>
        public static void UpdateDescription(string argumentName, string description)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.Description = description;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty,
                        System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, description);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Same load, change and write pass as the other single-column updates, applied to the
        /// EnumType column.
        /// </summary>
        public static void UpdateEnumType(string argumentName, string enumType)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.EnumType = enumType;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, enumType,
                        System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Same single-column pass for PropertyType. A new row places the type in the second
        /// AddArgListRow argument.
        /// </summary>
        public static void UpdatePropertyType(string argumentName, string propertyType)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.PropertyType = propertyType;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, propertyType, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty,
                        System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Min and max are set together as plain strings; nothing checks their order or whether
        /// either parses as a number.
        /// </summary>
        public static void UpdateRange(string argumentName, string min, string max)
        {
            try
            {
                DataSets.DsCommandArguments data = GetData();
                bool found = false;
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (row.ArgumentName.Equals(argumentName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        row.Min = min;
                        row.Max = max;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    data.ArgList.AddArgListRow(argumentName, System.String.Empty, min, max, System.String.Empty, System.String.Empty,
                        System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty, System.String.Empty);
                }
                Init();
                string saveXmlFileName = GetXmlFile();
                try
                {
                    if (System.IO.File.Exists(saveXmlFileName))
                    {
                        System.IO.File.Delete(saveXmlFileName);
                    }
                }
                catch (System.Exception e)
                {
                    LogFile.Out("ERROR: " + e.Message + System.Environment.NewLine + System.Environment.NewLine + e);
                }
                data.WriteXml(saveXmlFileName);
            }
            catch (System.Exception e)
            {
                LogFile.Out("ERROR: " + e);
            }
        }
        /// <summary>
        /// Unlike the mutators, it has no try/catch, so I/O and data errors reach the caller. The
        /// CSV is rebuilt from scratch: the old file is deleted before a new writer opens it, so
        /// the append flag starts from an empty file.
        /// </summary>
        public static void WriteCommandToCsvFile()
        {
            DataSets.DsCommandArguments data = GetData();
            Init();
            string saveCsvFileName = GetCsvFile();
            if (System.IO.File.Exists(saveCsvFileName))
            {
                System.IO.File.Delete(saveCsvFileName);
            }
            // The header is written just before the first row, so an empty table yields an empty
            // file with no header line.
            bool first = true;
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(saveCsvFileName, true))
            {
                foreach (DataSets.DsCommandArguments.ArgListRow row in data.ArgList)
                {
                    if (first)
                    {
                        // Fourteen column names: ten plain fields, then the four that
                        // FormatConfigFiles produces.
                        sw.WriteLine("Argument name" + Separator + "Description" + Separator + "PropertyType" + Separator + "Default value" + Separator +
                            "Min" + Separator + "Max" + Separator + "AllowEmptyString" + Separator + "EnumType" + Separator + "Allowed Values" + Separator +
                            "Xml key name" + Separator + "Stored in config file" + Separator + "Client config file" + Separator + "User config file" + Separator + "Instrument config files");
                        first = false;
                    }
                    // Rows without an argument name are skipped. Each optional column is checked
                    // with its Is...Null method before it is read, and DBNull becomes an empty
                    // field.
                    if (!row.IsArgumentNameNull())
                    {
                        string enumType = "";
                        if (!row.IsEnumTypeNull())
                        {
                            enumType = row.EnumType;
                        }
                        string allowedValues = "";
                        if (!row.IsAllowedValuesNull())
                        {
                            allowedValues = row.AllowedValues;
                        }
                        string min = "";
                        if (!row.IsMinNull())
                        {
                            min = row.Min;
                        }
                        string max = "";
                        if (!row.IsMaxNull())
                        {
                            max = row.Max;
                        }
                        string allowEmptyString = "";
                        if (!row.IsAllowEmptyStringNull())
                        {
                            allowEmptyString = row.AllowEmptyString;
                        }
                        string propertyType = "";
                        if (!row.IsPropertyTypeNull())
                        {
                            propertyType = row.PropertyType;
                        }
                        string xmlKeyName = "";
                        if (!row.IsXmlKeyNameNull())
                        {
                            xmlKeyName = row.XmlKeyName;
                        }
                        string configFiles = "";
                        if (!row.IsConfigFilesNull())
                        {
                            configFiles = FormatConfigFiles(row.ConfigFiles);
                        }
                        string defaultValue = "";
                        if (!row.IsDefaultValueNull())
                        {
                            defaultValue = FormatDefaultValue(row.DefaultValue);
                        }
                        string description = "";
                        if (!row.IsDescriptionNull())
                        {
                            description = row.Description;
                        }
                        // Field order differs from the storage order: description comes second,
                        // and configFiles fills the last four columns.
                        sw.WriteLine(row.ArgumentName + Separator + description + Separator + propertyType + Separator + defaultValue + Separator +
                            min + Separator + max + Separator + allowEmptyString + Separator + enumType + Separator + allowedValues + Separator +
                            xmlKeyName + Separator + configFiles);
                    }
                }
            }
        }
    }
}
