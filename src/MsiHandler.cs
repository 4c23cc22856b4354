using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mimera.Common.Installation.ConfigFile;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// Thin wrapper over MsiHelper and LogFile for one product. The names of the flag, logging,
    /// product name and log location properties are passed in, and the product code and version
    /// pick the data folder.
    /// </summary>
    public class MsiHandler : IMsiHandler
    {
        /// <summary>
        /// Stands in as the version written to the installer log when the executing assembly's
        /// version cannot be read.
        /// </summary>
        public const string MsiAssemblyVersion = "0.0.0.4711";
        private const string TrueValue = "TRUE";
        private readonly string mProductCode;
        private readonly string mProductVersion;
        private readonly string msiPropertyCaDataLoaded;
        private readonly string msiPropertyLogging;
        private readonly string msiPropertyMsiLogFileLocation;
        private readonly string msiPropertyProductName;
        /// <summary>
        /// Kept equal to LogFile.UseFilter by the UseFilter setter. Assigning the field alone would
        /// let the two drift apart.
        /// </summary>
        private bool mUseFilter = true;

        public MsiHandler(string productCode, string productVersion, string propertyCaDataLoaded,
            string propertyLogging, string propertyProductName, string propertyMsiLogFileLocation)
        {
            mProductCode = productCode;
            mProductVersion = productVersion;
            msiPropertyProductName = propertyProductName;
            msiPropertyLogging = propertyLogging;
            msiPropertyCaDataLoaded = propertyCaDataLoaded;
            msiPropertyMsiLogFileLocation = propertyMsiLogFileLocation;
        }

        public bool DeleteMsiPropertyFile(string mMsiCustomActionDataFileName)
        {
            return MsiHelper.DeleteMsiPropertyFile(mMsiCustomActionDataFileName);
        }

        public bool DeleteTempInstallationFolder(out string message)
        {
            // Keeps the error message meaningful when GetMsiCustomActionDataFolder throws before
            // tempFolder is assigned.
            var tempFolder = "undefined";
            try
            {
                // GetMsiCustomActionDataFolder creates the folder if it is missing, so the folder
                // always exists here before the delete.
                tempFolder = GetMsiCustomActionDataFolder(mProductCode, mProductVersion);
                if (Directory.Exists(tempFolder))
                {
                    FileAndDirectoryHandler.DeleteDirectory(tempFolder);
                }

                // Success is judged by the folder being gone afterwards, not by any result from
                // DeleteDirectory. Any exception falls through to the error message and false.
                if (Directory.Exists(tempFolder) == false)
                {
                    message = "Deleted Custom Action Data in folder: " + tempFolder;
                    return true;
                }
            }
            catch
            {
            }

            message = "ERROR: Failed to delete folder: " + tempFolder;
            return false;
        }

        public List<MsiHelper.ComboBoxData> GetComboBoxData(IntPtr hInstall, string property, out string errorMessage)
        {
            return MsiHelper.GetComboBoxData(hInstall, property, out errorMessage);
        }

        /// <summary>
        ///     Get logging type from the MSI, if not found LoggingType.Verbose is returned.
        /// </summary>
        /// <param name="hInstall"></param>
        /// <returns></returns>
        public LoggingType GetLoggingTypeFromMsi(IntPtr hInstall)
        {
            try
            {
                // Silent is required here. With ReadFromProperty, MsiGetProperty would call
                // GetLoggingTypeFromMsi again and recurse without end.
                var productName = MsiGetProperty(hInstall, msiPropertyProductName, string.Empty, LoggingType.Silent);

                // 1. Read from app config file
                var logType = GetLoggingTypeFromConfigFile(productName);
                // A parsable value in the per-user config file overrides the installer property.
                if (logType != LoggingType.Undefined)
                {
                    return logType;
                }

                // 2. Read MSI property LoggingType
                var val = MsiGetProperty(hInstall, msiPropertyLogging, string.Empty, LoggingType.Silent);
                // Parsing ignores case, and Enum.TryParse also accepts a numeric string, even one
                // that matches no named LoggingType.
                if ((string.IsNullOrEmpty(val) == false) && Enum.TryParse(val, true, out LoggingType loggingType))
                {
                    return loggingType;
                }

                LogFile.Out("ERROR: Could not read logging type from msi");
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            // Reached when neither source gives a parsable value or an exception occurs, so
            // failures lead to the most logging.
            return LoggingType.Verbose;
        }

        public string GetMsiCustomActionDataFileName()
        {
            // Calling this creates the per-product data folder as a side effect.
            return Path.Combine(GetMsiCustomActionDataFolder(mProductCode, mProductVersion),
                "MsiCustomActionDataForMimeraInst.xml");
        }

        /// <summary>
        ///     Gets a Property from the cached MsiCustomActionDataForMimeraInst.xml file
        ///     or from: Session.Property[property]
        /// </summary>
        public bool GetPropertyFromFile(string property, ref string value, string mMsiCustomActionDataFileName)
        {
            return MsiHelper.GetPropertyFromFile(property, ref value, mMsiCustomActionDataFileName);
        }

        public string GetTempFolderForInstallation()
        {
            return GetMsiCustomActionDataFolder(mProductCode, mProductVersion);
        }

        /// <summary>
        ///     Reads a value from the MSI handler config file
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="productName">
        ///     Used to determine the file name to read from.
        ///     File name: Setup + productName + .ini
        /// </param>
        /// <returns></returns>
        public string GetValueFromMsiConfigFile(string key, string productName = "")
        {
            try
            {
                return GetValueFromConfigFile(key, productName);
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        ///     Determines what the log file name should be, either from:
        ///     1. CustomActionData property: MsiLogFileLocation
        ///     2. From MSI ProductName property
        ///     and sets up the path where the log file is written.
        /// </summary>
        /// <param name="hInstall">Handle to MSI installation</param>
        /// <param name="logsFolder">Output folder for Logs</param>
        public void InitLogger(IntPtr hInstall, string logsFolder)
        {
            var useDefaultLogFile = false;
            // The logged name is derived from the log location property, e.g. C:\Temp\MSI1a.log
            // becomes C:\Temp\MSI1a_ext.log. An empty value or a bare file name gives "".
            var msiLogFileName = CreateLogFileName(MsiHelper.MsiGetProperty(hInstall, msiPropertyMsiLogFileLocation,
                out var dataSourceFromFile, GetMsiCustomActionDataFileName()));

            LogFile.LogDirectory = logsFolder;

            if (string.IsNullOrEmpty(msiLogFileName))
            {
                // The log is named after the newest MSI*.log in the temp folder, with the _ext
                // suffix.
                var newestMsiLogFile =
                    FileAndDirectoryHandler.GetNewestFile(
                        new DirectoryInfo(Path.GetTempPath()),
                        "MSI*.log", SearchOption.TopDirectoryOnly);
                if (newestMsiLogFile != null)
                {
                    msiLogFileName = CreateLogFileName(newestMsiLogFile.FullName);
                }
                else
                {
                    var msiProductName = MsiHelper.MsiGetProperty(hInstall, msiPropertyProductName,
                        out dataSourceFromFile,
                        GetMsiCustomActionDataFileName());
                    // An empty product name gives a file named ".log" in the temp folder.
                    msiLogFileName = Path.Combine(Path.GetTempPath(), msiProductName + ".log");
                }

                useDefaultLogFile = true;
            }

            if (string.IsNullOrEmpty(msiLogFileName) == false)
            {
                LogFile.LogDirectory = new FileInfo(msiLogFileName).DirectoryName;
                LogFile.SetLogFileName(msiLogFileName);
            }
            else
            {
                LogFile.Out("msiLogFileName null or empty", 3, false);
            }

            // Logged only after SetLogFileName, so the note about the fallback lands in the chosen
            // file.
            if (useDefaultLogFile)
            {
                if (string.IsNullOrEmpty(msiLogFileName) == false)
                    LogFile.Out("msiLogFileName was empty, msiLogFileName = " + msiLogFileName, 3, false);
                else
                    LogFile.Out("msiLogFileName was empty", 3, false);
            }
        }

        /// <summary>
        ///     Logs an Informational message to the logfile in the MSI log.
        ///     MessageType = "Informational Message"
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="hInstall">
        ///     Installshield specific object. It is passed as first parameter to every Custom Action Method when
        ///     it is invoked.
        /// </param>
        public void LogToMsiLogFile(IntPtr hInstall, string message)
        {
            // Registered so the caller name looked up next is not this method itself.
            LogFile.AddIgnoreMethodName("LogToMsiLogFile"); // always ignore this method
            var methodName = LogFile.GetTheMethodName(1);

            var messageToBeLogged = message;
            if (string.IsNullOrEmpty(methodName) == false)
            {
                messageToBeLogged = methodName + ": " + message;
            }

            string version;
            try
            {
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                // This can fail when we debug this DLL.
                version = MsiAssemblyVersion;
            }

            // LogFile receives the raw message, without the method name and unfiltered. Only the
            // installer log copy gets the prefix and the filter.
            LogFile.Out(message);

            if (mUseFilter)
            {
                messageToBeLogged = LogFile.ApplyLogFilter(messageToBeLogged);
            }

            MsiHelper.WriteLogFile(hInstall, messageToBeLogged, version);
        }

        /// <summary>
        ///     MsiGetProperty with exception handling and logging
        ///     If used from WIL and defaultValue is set, it will create the property in the msi database
        ///     This is an alternative to MsiGetPropertyFromMsiProcessOnly which does not set the property in the msi database!
        ///     This may result in different behavior when reading the property at different times,
        ///     one time you get the property and the other it is null
        ///     (this happens for example if the method that reads the property is called from one or
        ///     two methods that are in CheckInstall or DoInstall)
        ///     Logs a message with the property and it's value.
        /// </summary>
        /// <param name="hInstall">
        ///     Installshield specific object. It is passed as first parameter to every Custom Action Method when
        ///     it is invoked.
        /// </param>
        /// <param name="propName">Name of property</param>
        /// <param name="defaultValue">Default value for the property if null or empty</param>
        /// <param name="loggingType">Logging level</param>
        public string MsiGetProperty(IntPtr hInstall, string propName, string defaultValue = "",
            LoggingType loggingType = LoggingType.ReadFromProperty)
        {
            string val;
            // Stays false when the helper throws, so the log then reads "Get Msi Property".
            var dataSourceFromFile = false;
            try
            {
                val = MsiHelper.MsiGetProperty(hInstall, propName, out dataSourceFromFile,
                    GetMsiCustomActionDataFileName());
            }
            catch (Exception ex)
            {
                val = "";
                LogToMsiLogFile(hInstall, "ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            var messageType = "Get Msi Property";
            if (dataSourceFromFile)
            {
                messageType = "Get the Property";
            }

            // Resolved on every call, which reads the product name, the config file and the
            // logging property each time.
            if (loggingType == LoggingType.ReadFromProperty)
            {
                loggingType = GetLoggingTypeFromMsi(hInstall);
            }

            if (string.IsNullOrEmpty(val) == false)
            {
                if (loggingType == LoggingType.Verbose)
                    LogToMsiLogFile(hInstall, " " + messageType + ": " + propName + " = " + val);
            }
            else
            {
                if (loggingType == LoggingType.Verbose)
                    LogToMsiLogFile(hInstall, " " + messageType + ": " + propName + " = NULL");
            }

            // The default replaces both null and empty values. Within this method it is only
            // returned, with no set call made.
            if (string.IsNullOrEmpty(val) && (string.IsNullOrEmpty(defaultValue) == false))
            {
                LogToMsiLogFile(hInstall, "Set Property " + propName + " to default value: " + defaultValue);
                val = defaultValue;
            }

            return val;
        }

        /// <summary>
        ///     MsiGetProperty with exception handling and logging
        ///     dataSourceFromFile is now always set to 'false'
        ///     Logs a message with the property and it's value.
        /// </summary>
        /// <param name="hInstall">
        ///     Installshield specific object. It is passed as first parameter to every Custom Action Method when
        ///     it is invoked.
        /// </param>
        /// <param name="propName">Name of property</param>
        /// <param name="dataSourceFromFile">
        ///     dataSourceFromFile is now always set to 'false'
        /// </param>
        /// <returns>Value of the property</returns>
        public string MsiGetPropertyFromMsiProcessOnly(IntPtr hInstall, string propName, out bool dataSourceFromFile)
        {
            // Passes an empty data file name, where MsiGetProperty passes
            // GetMsiCustomActionDataFileName().
            return MsiHelper.MsiGetProperty(hInstall, propName, out dataSourceFromFile, string.Empty);
        }

        /// <summary>
        ///     MsiSetProperty with exception handling and logging
        ///     Logs a messages with the property and it's value.
        /// </summary>
        /// <param name="hInstall">
        ///     Installshield specific object. It is passed as first parameter to every Custom Action Method when
        ///     it is invoked.
        /// </param>
        /// <param name="propName">The Property to be assigned</param>
        /// <param name="propValue">New Value to Property</param>
        public int MsiSetProperty(IntPtr hInstall, string propName, string propValue,
            LoggingType loggingType = LoggingType.ReadFromProperty)
        {
            // The flag property is read with Silent, so this check never logs and never resolves
            // the logging type itself.
            var isCustomActionDataFile = IsCustomActionDataFileAlreadyLoaded(hInstall);
            if (loggingType == LoggingType.ReadFromProperty)
            {
                loggingType = GetLoggingTypeFromMsi(hInstall);
            }

            if (loggingType == LoggingType.Verbose)
            {
                if (!isCustomActionDataFile)
                {
                    LogToMsiLogFile(hInstall, propName + " = " + propValue);
                }
                else
                {
                    // The "<> " prefix marks values that are set together with the data file.
                    LogToMsiLogFile(hInstall, "<> " + propName + " = " + propValue);
                }
            }

            // Only a flag value of TRUE, in any case, routes the value through the data file as
            // well. Any other value sets it in the session alone.
            if (isCustomActionDataFile)
            {
                return MsiHelper.SetProperty(hInstall, propName, propValue, GetMsiCustomActionDataFileName());
            }

            return MsiHelper.SetProperty(hInstall, propName, propValue);
        }

        public int MsiSetTargetPath(IntPtr hInstall, string propName, string propValue,
            LoggingType loggingType = LoggingType.ReadFromProperty)
        {
            if (loggingType == LoggingType.ReadFromProperty)
            {
                loggingType = GetLoggingTypeFromMsi(hInstall);
            }

            if (loggingType == LoggingType.Verbose)
                LogToMsiLogFile(hInstall, propName + " = " + propValue);
            return (int) MsiHelper.MsiSetTargetPath(hInstall, propName, propValue);
        }

        /// <summary>
        ///     Helper for cust action method
        /// </summary>
        public int SetPropertyHlp(IntPtr hInstall, string property, string value, string msiCustomActionDataFileName)
        {
            return MsiHelper.SetProperty(hInstall, property, value, msiCustomActionDataFileName);
        }

        public int MsiSetPropertyMsiProcessOnly(IntPtr hInstall, string property, string value)
        {
            return MsiHelper.SetProperty(hInstall, property, value);
        }

        /// <summary>
        ///     Update ComboBox
        /// </summary>
        public bool UpdateComboBoxTable(IntPtr hInstall, string property, string selectedPropertyValue,
            List<MsiHelper.ComboBoxData> comboBoxDataInPut, out string errorMessage)
        {
            return MsiHelper.UpdateComboBoxTable(hInstall, property, selectedPropertyValue, comboBoxDataInPut,
                out errorMessage);
        }

        public bool UseFilter
        {
            get
            {
                // A mismatch is only logged; the local value is still the one returned and used by
                // LogToMsiLogFile.
                if (mUseFilter != LogFile.UseFilter)
                {
                    LogFile.Out("LogFile.UseFilter: " + LogFile.UseFilter + " != " + mUseFilter, 3, false);
                }

                return mUseFilter;
            }
            set
            {
                LogFile.UseFilter = value;
                mUseFilter = value;
            }
        }

        public int WriteLogFile(IntPtr hInstall, string message)
        {
            return MsiHelper.WriteLogFile(hInstall, message);
        }

        public int WriteLogFile(IntPtr hInstall, string message, string version)
        {
            return MsiHelper.WriteLogFile(hInstall, message, version);
        }

        /// <summary>
        ///     Write key/value to MsiCustomActionDataForMimeraInst.xml file
        /// </summary>
        public bool WritePropertyToFile(string property, string value, string mMsiCustomActionDataFileName)
        {
            return MsiHelper.WritePropertyToFile(property, value, mMsiCustomActionDataFileName);
        }

        /// <summary>
        ///     Creates a LogFileName from an 'old' log file name
        /// </summary>
        /// <param name="logFile">Input LogFile</param>
        /// <returns></returns>
        private static string CreateLogFileName(string logFile)
        {
            try
            {
                if (string.IsNullOrEmpty(logFile))
                {
                    return "";
                }

                var path = Path.GetDirectoryName(logFile);
                // A bare name such as "setup.log" has no directory and yields "", which makes
                // InitLogger fall back to other sources.
                if (string.IsNullOrEmpty(path))
                {
                    return "";
                }

                var extension = Path.GetExtension(logFile);
                return Path.Combine(path, Path.GetFileNameWithoutExtension(logFile)) + "_ext" + extension;
            }
            catch
            {
            }

            return "";
        }

        private static string GetConfigFileName(string productName)
        {
            // User specific location
            if (string.IsNullOrEmpty(productName) == false)
            {
                // The leading space gives e.g. "Setup My Product.ini"; an empty product name gives
                // "Setup.ini".
                productName = " " + productName.Trim();
            }

            // DoNotVerify returns the path even when the folder does not exist.
            // ReadValueFromConfiguration then just finds no file.
            var productFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
            var configFile = "Setup" + productName + ".ini";
            return Path.Combine(productFolder, "Mimera", "MsiHandler", configFile);
        }

        private LoggingType GetLoggingTypeFromConfigFile(string productName = "")
        {
            try
            {
                // The config file key is the same name as the logging property.
                var val = ReadValueFromConfiguration(GetConfigFileName(productName), msiPropertyLogging);
                if ((string.IsNullOrEmpty(val) == false) && Enum.TryParse(val, true, out LoggingType loggingType))
                {
                    return loggingType;
                }
            }
            catch
            {
            }

            return LoggingType.Undefined;
        }

        private string GetMsiCustomActionDataFolder(string productCode, string productVersion)
        {
            // The folder is shared by all users and keyed by product code and version, e.g.
            // "...\Mimera\MsiHandler\<code> 1.0.0".
            var dataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Mimera",
                "MsiHandler", productCode + " " + productVersion);
            // Created on every lookup, so even the delete and file name paths leave the folder in
            // place before using it.
            if (Directory.Exists(dataFolder) == false)
            {
                Directory.CreateDirectory(dataFolder);
            }

            return dataFolder;
        }

        /// <summary>
        ///     Reads a value from the MSI handler config file
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="productName">
        ///     Used to determine the file name to read from.
        ///     File name: Setup + productName + .ini
        /// </param>
        /// <returns></returns>
        public static string GetValueFromConfigFile(string key, string productName = "")
        {
            try
            {
                return ReadValueFromConfiguration(GetConfigFileName(productName), key);
            }
            catch
            {
            }

            return string.Empty;
        }

        private bool IsCustomActionDataFileAlreadyLoaded(IntPtr hInstall)
        {
            try
            {
                var val = MsiGetProperty(hInstall, msiPropertyCaDataLoaded, "", LoggingType.Silent);
                if (string.IsNullOrEmpty(val) == false)
                {
                    // Values such as "1" or "yes" count as not loaded.
                    if (val.Equals(TrueValue, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            return false;
        }

        private static string ReadValueFromConfiguration(string configFile, string key)
        {
            // A missing file or a failed parse gives an empty string, never an exception from this
            // method.
            if (File.Exists(configFile))
            {
                var cfh = new ConfigurationFileHandler(false);
                var ok = cfh.Parse(configFile);
                if (ok)
                {
                    foreach (var prop in cfh.GetProperties())
                    {
                        // Keys are compared ignoring case, and the first matching entry wins over
                        // any later duplicate.
                        if (prop.KeyName.Equals(key, StringComparison.CurrentCultureIgnoreCase))
                            return prop.Value;
                    }
                }
            }

            return string.Empty;
        }
    }
}
