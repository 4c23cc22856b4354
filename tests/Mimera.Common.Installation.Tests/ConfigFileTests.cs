/*
 * Tests how DeploymentHandler finds the program's config files under an install folder, reads and
 * changes appSettings values in them, and adds or removes keys. Each getter tries its file names
 * and folders in a fixed order, and the tests create files one at a time to show which name wins.
 * Config builds each file's XML from alternating keys and values.
 */
using System;
using System.IO;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// DeploymentHandler's config file handling on a temporary install folder.
    /// </summary>
    public class ConfigFileTests : IDisposable
    {
        private readonly TempFolder mInstall = new TempFolder();

        public void Dispose()
        {
            mInstall.Dispose();
        }

        /// <summary>
        /// Keys and values go in unescaped and in pairs, so an odd count throws
        /// IndexOutOfRangeException; Config("Port", "1") gives one add element with key Port and
        /// value 1 under appSettings.
        /// </summary>
        public static string Config(params string[] keysAndValues)
        {
            string settings = "";
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                settings += "<add key=\"" + keysAndValues[i] + "\" value=\"" + keysAndValues[i + 1] + "\" />";
            }

            return "<?xml version=\"1.0\"?><configuration><appSettings>" + settings + "</appSettings></configuration>";
        }

        [Fact]
        public void ClientConfigIsReadAndChangedInTheBinFolder()
        {
            // The same file in bin and at the top of the install folder checks that the bin copy
            // is the one found, read and changed.
            string inBin = mInstall.File(Path.Combine("bin", "UNICORNClient.exe.config"), Config("UserName", "admin", "Port", "1"));
            mInstall.File("UNICORNClient.exe.config", Config("UserName", "other"));

            Assert.Equal(inBin, DeploymentHandler.GetUNICORNClientConfigFileName(mInstall.Path));
            Assert.Equal("admin", DeploymentHandler.GetKeyValueFromUNICORNClientConfigFile("UserName", mInstall.Path));
            Assert.True(DeploymentHandler.ChangeValueInUNICORNClientConfigFile("UserName", "operator", mInstall.Path));
            Assert.Equal("operator", DeploymentHandler.GetKeyValueFromUNICORNClientConfigFile("UserName", mInstall.Path));
            // Port must keep its value, showing that the change touched only the named key.
            Assert.Equal("1", DeploymentHandler.GetKeyValueFromUNICORNClientConfigFile("Port", mInstall.Path));
        }

        [Fact]
        public void GettersPickTheFolderAndNameAsDocumented()
        {
            string client = mInstall.File("UNICORNClient.dll.config", Config());
            // With only the .dll.config at the top level, the client getter returns it.
            Assert.Equal(client, DeploymentHandler.GetUNICORNClientConfigFileName(mInstall.Path));
            // The evaluation getter names the .exe.config unless a .dll.config is there.
            Assert.Equal(Path.Combine(mInstall.Path, "UNICORNEval.exe.config"), DeploymentHandler.GetUNICORNEvaluationConfigFileName(mInstall.Path));
            string evaluation = mInstall.File("UNICORNEval.dll.config", Config());
            mInstall.File("UNICORNEval.exe.config", Config());
            // Both evaluation files exist now, and the .dll.config is chosen.
            Assert.Equal(evaluation, DeploymentHandler.GetUNICORNEvaluationConfigFileName(mInstall.Path));

            // The client getter prefers the .exe.config when both are there.
            string legacyClient = mInstall.File("UNICORNClient.exe.config", Config());
            Assert.Equal(legacyClient, DeploymentHandler.GetUNICORNClientConfigFileName(mInstall.Path));

            // The service tool getter tries three names in turn.
            Assert.Equal(Path.Combine(mInstall.Path, "UNICORNSrvTool.exe.config"), DeploymentHandler.GetUNICORNServiceToolConfigFileName(mInstall.Path));
            string legacyCore = mInstall.File("UNICORNSrvTool.dll.config", Config());
            Assert.Equal(legacyCore, DeploymentHandler.GetUNICORNServiceToolConfigFileName(mInstall.Path));
            // The ServiceTool name wins over the SrvTool name once both .dll.config files exist.
            string core = mInstall.File("UNICORNServiceTool.dll.config", Config());
            Assert.Equal(core, DeploymentHandler.GetUNICORNServiceToolConfigFileName(mInstall.Path));

            // The support service has only the .exe.config name, and "" when it is missing.
            Assert.Equal("", DeploymentHandler.GetUNICORNSupportServiceConfigFile(mInstall.Path));
            Assert.Equal("", DeploymentHandler.GetKeyValueFromUNICORNSupportServiceConfigFile("Port", mInstall.Path));

            // The database backup config lives in a Database subfolder, not in bin.
            string backup = mInstall.File(Path.Combine("Database", "UnicornBackup.dll.config"), Config("Folder", "/backup"));
            Assert.Equal(backup, DeploymentHandler.GetUNICORNDatabaseBackupConfigFileName(mInstall.Path));
            Assert.Equal("/backup", DeploymentHandler.GetKeyValueFromUNICORNDatabaseBackupConfigFile("Folder", mInstall.Path));
        }

        [Fact]
        public void FolderWithoutMarkerFilesThrows()
        {
            // An existing folder with no files throws ArgumentException, while a folder that does
            // not exist makes the getter return "".
            Assert.Throws<ArgumentException>(() => DeploymentHandler.GetUNICORNClientConfigFileName(mInstall.Path));
            Assert.Throws<ArgumentException>(() => DeploymentHandler.GetRemoteDeploymentConfigFileName(mInstall.Path));
            Assert.Throws<ArgumentException>(() => DeploymentHandler.ChangeValueInConfigFiles("Port", "2", mInstall.Path));
            Assert.Equal("", DeploymentHandler.GetUNICORNClientConfigFileName(Path.Combine(mInstall.Path, "missing")));
        }

        [Fact]
        public void MissingKeyOrFileReadsEmpty()
        {
            mInstall.File(Path.Combine("bin", "UNICORNClient.exe.config"), Config("Port", "1"));

            Assert.Equal("", DeploymentHandler.GetKeyValueFromUNICORNClientConfigFile("Missing", mInstall.Path));
            // No HDA server config exists, so the read gives "" instead of throwing.
            Assert.Equal("", DeploymentHandler.GetKeyValueFromUNICORNHdaServerConfigFile("Port", mInstall.Path));
        }

        [Fact]
        public void ChangeValueInConfigFilesChangesEveryFileThatHoldsTheKey()
        {
            // The client file holds Port twice, and both entries must change.
            string client = mInstall.File(Path.Combine("bin", "UNICORNClient.exe.config"), Config("Port", "1", "Port", "1"));
            string userServer = mInstall.File(Path.Combine("bin", "UNICORN User Server.dll.config"), Config("Port", "1"));
            string evaluation = mInstall.File(Path.Combine("bin", "UNICORNEval.exe.config"), Config("Other", "1"));

            Assert.True(DeploymentHandler.ChangeValueInConfigFiles("Port", "2", mInstall.Path));
            // The result is false when no config file holds the key, and true when at least one
            // does.
            Assert.False(DeploymentHandler.ChangeValueInConfigFiles("Absent", "2", mInstall.Path));
            Assert.False(DeploymentHandler.ChangeValueInConfigFile("Port", "2", Path.Combine(mInstall.Path, "missing.config")));

            // Splitting on value="2" gives one more piece than there are matches, so 3 pieces mean
            // 2 changed entries.
            Assert.Equal(2, File.ReadAllText(client).Split(new[] { "value=\"2\"" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("value=\"2\"", File.ReadAllText(userServer));
            Assert.DoesNotContain("value=\"2\"", File.ReadAllText(evaluation));
        }

        [Fact]
        public void AppSettingsKeysAreAddedUpdatedAndRemoved()
        {
            string file = mInstall.File("app.config", Config("Port", "1"));

            DeploymentHandler.AddAppSettingsValueToConfigFile(file, "Host", "localhost");
            // Adding a key that already exists sets its value to 2 instead of failing.
            DeploymentHandler.AddAppSettingsValueToConfigFile(file, "Port", "2");
            Assert.True(DeploymentHandler.ChangeValueInConfigFile("Host", "server", file));
            string text = File.ReadAllText(file);
            Assert.Contains("<add key=\"Host\" value=\"server\" />", text);
            Assert.Contains("<add key=\"Port\" value=\"2\" />", text);

            DeploymentHandler.RemoveAppSettingsKeyFromConfigFile(file, "Port");
            // Removing Port must leave no trace of it while Host stays.
            Assert.DoesNotContain("Port", File.ReadAllText(file));
            Assert.Contains("Host", File.ReadAllText(file));
        }
    }
}
