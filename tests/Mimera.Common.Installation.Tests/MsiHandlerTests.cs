/*
 * Tests MsiHandler against a session handle that begins with no properties set. The tests cover
 * property get and set, the side file that carries custom action data to deferred actions, choice
 * of logging level and log file, combo box rows, the per-product temporary folder and the
 * per-product ini file. The constructor points the library log at a temp folder and the installer
 * log at MSI_LOG. It also sets ProductName in the session, which names the ini file. Dispose
 * removes the temporary installation folder, the ini file and the temp folder so tests share no
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// MsiHandler run as a custom action runs it, against the msi.dll stand-in in stubs/msi. Each
    /// test gets a new session handle, whose property table starts empty; the installer log goes
    /// to the file that MSI_LOG names.
    /// </summary>
    public class MsiHandlerTests : IDisposable
    {
        /// <summary>
        /// Static so that handle values stay distinct across test instances; each increment gives a
        /// handle not used before in this process.
        /// </summary>
        private static int mNextSession = 100;
        private readonly IntPtr mSession = new IntPtr(++mNextSession);
        /// <summary>
        /// A random product name keeps this test's ini file apart from any other test's.
        /// </summary>
        private readonly string mProductName = "Test " + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The arguments are a random product code, the version 1.0.0, then the names of the
        /// properties used for the loaded flag, the logging level, the product name and the
        /// installer log location, as the tests below use them.
        /// </summary>
        private readonly MsiHandler mHandler = new MsiHandler("{TEST-" + Guid.NewGuid().ToString("N") + "}", "1.0.0", "CA_DATA_LOADED", "LOGGING", "ProductName", "MsiLogFileLocation");
        private readonly TempFolder mFolder = new TempFolder();
        private readonly string mMsiLog;
        private readonly string mIniFile;

        public MsiHandlerTests()
        {
            mMsiLog = Path.Combine(mFolder.Path, "msi.log");
            Environment.SetEnvironmentVariable("MSI_LOG", mMsiLog);
            LogFile.LogDirectory = mFolder.Path;
            LogFile.SetLogFileName("library.log");
            // With UseFilter on, installer-log lines go through the password filter; one test
            // turns it off.
            mHandler.UseFilter = true;
            // Set only in the session and without logging, so the handler's product-name lookups
            // find the random name.
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "ProductName", mProductName);
            // The handler reads per-product settings from this file; tests create it with
            // WriteIniFile and Dispose deletes it.
            mIniFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mimera", "MsiHandler", "Setup " + mProductName + ".ini");
        }

        public void Dispose()
        {
            // The result is discarded because most tests never create the folder.
            mHandler.DeleteTempInstallationFolder(out _);
            File.Delete(mIniFile);
            mFolder.Dispose();
        }

        private string MsiLogText()
        {
            // The installer log exists only once something has been written to it, so a missing
            // file counts as empty.
            return File.Exists(mMsiLog) ? File.ReadAllText(mMsiLog) : "";
        }

        private void WriteIniFile(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mIniFile));
            File.WriteAllText(mIniFile, text);
        }

        [Fact]
        public void SideFileKeepsCustomActionData()
        {
            // The side file's name comes from the handler, and every read and write in this test
            // uses it.
            string file = mHandler.GetMsiCustomActionDataFileName();
            string value = null;

            // Before anything is written the file is absent and the lookup returns false.
            Assert.False(mHandler.GetPropertyFromFile("INSTALLDIR", ref value, file));
            Assert.True(mHandler.WritePropertyToFile("INSTALLDIR", "/opt/a", file));
            Assert.True(mHandler.WritePropertyToFile("OTHER", "b", file));
            // Writing a name again replaces its value rather than adding a second entry, as the
            // read of /opt/c shows, and other names are kept.
            Assert.True(mHandler.WritePropertyToFile("INSTALLDIR", "/opt/c", file));
            Assert.True(mHandler.GetPropertyFromFile("INSTALLDIR", ref value, file));
            Assert.Equal("/opt/c", value);
            Assert.True(mHandler.GetPropertyFromFile("OTHER", ref value, file));
            Assert.Equal("b", value);

            // After deletion, reads fail just as they did before the first write.
            Assert.True(mHandler.DeleteMsiPropertyFile(file));
            Assert.False(File.Exists(file));
            Assert.False(mHandler.GetPropertyFromFile("OTHER", ref value, file));
        }

        [Fact]
        public void PropertiesReachTheSession()
        {
            // A return of 0 means success; an unset property reads back as the supplied default,
            // whether empty or not.
            Assert.Equal(0, mHandler.MsiSetProperty(mSession, "INSTALLLEVEL", "3", LoggingType.Silent));
            Assert.Equal("3", mHandler.MsiGetProperty(mSession, "INSTALLLEVEL", "", LoggingType.Silent));
            Assert.Equal("", mHandler.MsiGetProperty(mSession, "MISSING", "", LoggingType.Silent));
            Assert.Equal("dflt", mHandler.MsiGetProperty(mSession, "MISSING", "dflt", LoggingType.Silent));

            string value = null;
            // Without the loaded flag, MsiSetProperty writes only to the session, so the side file
            // never gets the property.
            Assert.False(mHandler.GetPropertyFromFile("INSTALLLEVEL", ref value, mHandler.GetMsiCustomActionDataFileName()));
        }

        [Fact]
        public void LoadedCustomActionDataGoesThroughTheSideFile()
        {
            // With the loaded flag set to true in the session, each MsiSetProperty also records
            // the value in the side file.
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "CA_DATA_LOADED", "true");
            mHandler.MsiSetProperty(mSession, "DBSERVER", "db1", LoggingType.Silent);
            string value = null;
            Assert.True(mHandler.GetPropertyFromFile("DBSERVER", ref value, mHandler.GetMsiCustomActionDataFileName()));
            Assert.Equal("db1", value);

            // A deferred custom action's session lacks the property and reads it from the file.
            var deferred = new IntPtr(++mNextSession);
            Assert.Equal("db1", mHandler.MsiGetProperty(deferred, "DBSERVER", "", LoggingType.Silent));
            // The session-only read gives an empty string and fromFile false, while the helper
            // given the side file name falls back to the file and reports fromFile true.
            Assert.Equal("", mHandler.MsiGetPropertyFromMsiProcessOnly(deferred, "DBSERVER", out bool fromFile));
            Assert.False(fromFile);
            Assert.Equal("db1", MsiHelper.MsiGetProperty(deferred, "DBSERVER", out fromFile, mHandler.GetMsiCustomActionDataFileName()));
            Assert.True(fromFile);

            // Only TRUE counts as loaded.
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "CA_DATA_LOADED", "1");
            mHandler.MsiSetProperty(mSession, "OTHER", "x", LoggingType.Silent);
            Assert.False(mHandler.GetPropertyFromFile("OTHER", ref value, mHandler.GetMsiCustomActionDataFileName()));
        }

        [Fact]
        public void LoggingTypeComesFromTheIniFileThenTheProperty()
        {
            // With no ini file and no LOGGING property the level defaults to Verbose; Silent
            // matches in any case, and an unknown word such as Loud also gives Verbose.
            Assert.Equal(LoggingType.Verbose, mHandler.GetLoggingTypeFromMsi(mSession));
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "LOGGING", "silent");
            Assert.Equal(LoggingType.Silent, mHandler.GetLoggingTypeFromMsi(mSession));
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "LOGGING", "Loud");
            Assert.Equal(LoggingType.Verbose, mHandler.GetLoggingTypeFromMsi(mSession));

            WriteIniFile("[Setup]\nLOGGING = Silent\n");
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "LOGGING", "Verbose");
            // A LOGGING entry in the ini file's Setup section takes precedence over the session
            // property.
            Assert.Equal(LoggingType.Silent, mHandler.GetLoggingTypeFromMsi(mSession));
        }

        [Fact]
        public void VerboseLogsPropertiesToTheInstallerLogAndFiltersPasswords()
        {
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "LOGGING", "Silent");
            // Calls without a logging type use the level from LOGGING, so at Silent nothing about
            // QUIET reaches the installer log.
            mHandler.MsiSetProperty(mSession, "QUIET", "1");
            mHandler.MsiGetProperty(mSession, "QUIET");
            Assert.DoesNotContain("QUIET", MsiLogText());

            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "LOGGING", "Verbose");
            mHandler.MsiSetProperty(mSession, "DB_PASSWORD", "s3cret");
            mHandler.MsiGetProperty(mSession, "INSTALLDIR");
            string msiLog = MsiLogText();
            // At Verbose each set and get is written to the installer log with the password value
            // masked, and a property never set is shown as NULL.
            Assert.Contains(": MsiSetProperty: DB_PASSWORD = ******", msiLog);
            Assert.Contains(": MsiGetProperty:  Get Msi Property: INSTALLDIR = NULL", msiLog);
            Assert.DoesNotContain("s3cret", msiLog);
            // The library log still holds the password in plain text, so here the filter applies
            // only to the installer log.
            Assert.Contains("DB_PASSWORD = s3cret", File.ReadAllText(Path.Combine(mFolder.Path, "library.log")));

            mHandler.UseFilter = false;
            // With UseFilter off, the installer-log line keeps the text unmasked.
            mHandler.LogToMsiLogFile(mSession, "Password=open");
            Assert.Contains("Password=open", MsiLogText());
        }

        [Fact]
        public void InitLoggerNamesTheExtLogAfterTheInstallerLog()
        {
            string msiLogLocation = Path.Combine(mFolder.Path, "MSI1a.log");
            mHandler.MsiSetPropertyMsiProcessOnly(mSession, "MsiLogFileLocation", msiLogLocation);
            // InitLogger takes the installer log location from the session and names the library
            // log after it in the same folder, with _ext before the extension.
            mHandler.InitLogger(mSession, mFolder.Path);
            LogFile.Out("after init");
            Assert.Contains("after init", File.ReadAllText(Path.Combine(mFolder.Path, "MSI1a_ext.log")));

            // A bare file name falls back to the newest MSI*.log in the temp folder, with _ext.
            string newest = Path.Combine(Path.GetTempPath(), "MSI" + Guid.NewGuid().ToString("N"));
            // A write time one day ahead makes this the newest MSI*.log in the temp folder,
            // whatever other installer logs are there.
            File.WriteAllText(newest + ".log", "");
            File.SetLastWriteTimeUtc(newest + ".log", DateTime.UtcNow.AddDays(1));
            try
            {
                // A bare file name with no folder triggers the fallback, and the library log then
                // takes the newest log's name with _ext added.
                mHandler.MsiSetPropertyMsiProcessOnly(mSession, "MsiLogFileLocation", "setup.log");
                mHandler.InitLogger(mSession, mFolder.Path);
                Assert.Contains("msiLogFileName was empty, msiLogFileName = " + newest + "_ext.log", File.ReadAllText(newest + "_ext.log"));
                // The installer log itself is left untouched.
                Assert.Equal("", File.ReadAllText(newest + ".log"));
            }
            finally
            {
                // Both files sit in the shared temp folder rather than the test folder, so they
                // are deleted here even when an assertion fails.
                File.Delete(newest + ".log");
                File.Delete(newest + "_ext.log");
            }
        }

        [Fact]
        public void MsiSetTargetPathReachesTheSession()
        {
            // The target path is stored in the session under the directory name and reads back
            // unchanged, trailing separator included.
            Assert.Equal(0, mHandler.MsiSetTargetPath(mSession, "INSTALLDIR", "/opt/product/", LoggingType.Silent));
            Assert.Equal("/opt/product/", mHandler.MsiGetPropertyFromMsiProcessOnly(mSession, "INSTALLDIR", out _));
        }

        [Fact]
        public void ComboBoxRowsAreAddedAndReadInOrder()
        {
            var items = new List<MsiHelper.ComboBoxData>
            {
                new MsiHelper.ComboBoxData { Order = 2, Value = "b", Text = "Bee" },
                new MsiHelper.ComboBoxData { Order = 1, Value = "a", Text = "Ay" },
                new MsiHelper.ComboBoxData { Order = 3, Value = "c", Text = "Sea" }
            };
            // The items are given out of order; on failure the error text becomes the assertion
            // message.
            Assert.True(mHandler.UpdateComboBoxTable(mSession, "SERVER", "b", items, out string error), error);
            // Rows for a second property in the same table must not appear in SERVER's result.
            Assert.True(mHandler.UpdateComboBoxTable(mSession, "OTHER", "x", new List<MsiHelper.ComboBoxData> { new MsiHelper.ComboBoxData { Order = 1, Value = "x", Text = "X" } }, out error), error);

            List<MsiHelper.ComboBoxData> rows = mHandler.GetComboBoxData(mSession, "SERVER", out error);

            Assert.Equal("", error);
            // Only SERVER's rows come back, sorted by Order.
            Assert.Equal(new[] { "1 a Ay", "2 b Bee", "3 c Sea" }, rows.Select(r => r.Order + " " + r.Value + " " + r.Text));
            // UpdateComboBoxTable also sets the property itself to the selected value.
            Assert.Equal("b", mHandler.MsiGetPropertyFromMsiProcessOnly(mSession, "SERVER", out _));
        }

        [Fact]
        public void ComboBoxCallsOnNoSessionFail()
        {
            // A zero session handle makes both calls fail with an ERROR: message, and the read
            // returns an empty list rather than null.
            Assert.False(mHandler.UpdateComboBoxTable(IntPtr.Zero, "SERVER", "b", new List<MsiHelper.ComboBoxData>(), out string error));
            Assert.StartsWith("ERROR:", error);
            Assert.Empty(mHandler.GetComboBoxData(IntPtr.Zero, "SERVER", out error));
            Assert.StartsWith("ERROR:", error);
        }

        [Fact]
        public void TemporaryFolderIsMadePerProductAndDeleted()
        {
            string folder = mHandler.GetTempFolderForInstallation();
            Assert.True(Directory.Exists(folder));
            // The folder name ends with a space and the product version passed to the constructor.
            Assert.EndsWith(" 1.0.0", folder);
            File.WriteAllText(Path.Combine(folder, "data.txt"), "x");

            // Deletion removes the folder with its contents and reports the folder path in the
            // message.
            Assert.True(mHandler.DeleteTempInstallationFolder(out string message));
            Assert.Equal("Deleted Custom Action Data in folder: " + folder, message);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void SettingsAreReadFromTheProductsIniFile()
        {
            // With no ini file yet, the lookup gives an empty string.
            Assert.Equal("", mHandler.GetValueFromMsiConfigFile("Server", mProductName));
            // Lines starting with ; or #, the section header and blank lines are skipped; keys
            // match in any case, values are trimmed, and the first matching line wins over the
            // later SERVER=db2.
            WriteIniFile("; settings\n# more\n[Setup]\n\n  server = db1  \nSERVER=db2\n");

            Assert.Equal("db1", mHandler.GetValueFromMsiConfigFile("Server", mProductName));
            // The static form trims the product name and matches the key in any case.
            Assert.Equal("db1", MsiHandler.GetValueFromConfigFile("SERVER", " " + mProductName + " "));
            Assert.Equal("", MsiHandler.GetValueFromConfigFile("Missing", mProductName));

            WriteIniFile("server=db1\nno equals sign\n");
            // With no Setup section and a line that lacks an equals sign, the lookup returns empty
            // even though a server line exists.
            Assert.Equal("", MsiHandler.GetValueFromConfigFile("server", mProductName));
        }
    }
}
