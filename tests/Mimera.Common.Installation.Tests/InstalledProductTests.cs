/*
 * Checks that installed-product lookups read the Windows Installer registry layout. Each test
 * writes uninstall entries (DisplayVersion, InstallLocation) under HKLM and, where needed, an
 * UpgradeCodes key that names a packed product code. It then checks what DeploymentHandler,
 * InstallationUtilities and InstallationHelper report. Dispose deletes every product key the tests
 * might have written, plus the test UpgradeCodes key, so each xUnit test instance starts with no
 * such products registered. The product-code lists from InstallationHelper are read by position,
 * so the tests rely on their order and on each list holding enough entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// Products are written into Mono's registry as Windows Installer writes them, under keys of
    /// the tests' own, and removed again.
    /// </summary>
    public class InstalledProductTests : IDisposable
    {
        // The packed form of TestUpgradeCode and TestProductCode, written out by hand.
        private const string TestUpgradeCode = "{12345678-ABCD-EF01-2345-6789ABCDEF01}";
        private const string PackedTestUpgradeCode = "87654321DCBA10FE32547698BADCFE10";
        private const string TestProductCode = "{0FEDCBA9-8765-4321-ABCD-0123456789AB}";
        private const string PackedTestProductCode = "9ABCDEF056781234BADC1032547698BA";
        private readonly TempFolder mFolder = new TempFolder();

        public void Dispose()
        {
            // Covers both product-code lists and the test product; passing false for
            // throwOnMissingSubKey lets keys a test never wrote be skipped without an exception.
            foreach (string productCode in InstallationHelper.GetRemoteDeploymentServiceProductCodes()
                .Concat(InstallationHelper.GetUNICORNClientProductCodes()).Concat(new[] { TestProductCode }))
            {
                Registry.LocalMachine.DeleteSubKeyTree(DeploymentHandler.RegistryUninstallKey + productCode, false);
            }

            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\Installer\UpgradeCodes\" + PackedTestUpgradeCode, false);
            mFolder.Dispose();
        }

        /// <summary>
        /// Creates or opens the uninstall key of productCode and sets the two values the lookups
        /// read; existing values are overwritten, so a test can rewrite a product.
        /// </summary>
        public static void WriteProduct(string productCode, string version, string installLocation)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DeploymentHandler.RegistryUninstallKey + productCode))
            {
                key.SetValue("DisplayVersion", version);
                key.SetValue("InstallLocation", installLocation);
            }
        }

        [Fact]
        public void GetInstallPath_FindsTheProductOfAnUpgradeCode()
        {
            WriteProduct(TestProductCode, "7.3.0.12", mFolder.Path);
            // The UpgradeCodes key holds the packed product code as a value name with an empty
            // value, so the lookup must go from the braced upgrade code to its packed key name and
            // from the value name back to the braced product code.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\" + PackedTestUpgradeCode))
            {
                key.SetValue(PackedTestProductCode, "");
            }

            Assert.Equal(mFolder.Path, DeploymentHandler.GetInstallPath(TestUpgradeCode));
            Assert.Equal(TestProductCode, InstallationUtilities.GetProductCodeFromUpgradeCode(TestUpgradeCode));
            Assert.Equal(new Version(7, 3, 0, 12), InstallationUtilities.GetInstalledVersion(TestProductCode));
        }

        [Fact]
        public void ProductCodesAreTriedInOrderSkippingProductsWhoseFolderIsGone()
        {
            List<string> productCodes = InstallationHelper.GetRemoteDeploymentServiceProductCodes();
            // With none of the listed products registered, both directory lookups return an empty
            // string rather than null.
            Assert.Equal("", InstallationHelper.GetRemoteDeploymentServiceInstallDir());
            Assert.Equal("", InstallationHelper.GetRemoteDeploymentServiceInstallDirBin());

            string older = Path.Combine(mFolder.Path, "older");
            Directory.CreateDirectory(older);
            // The first product points at a folder that was never created, so the lookup passes
            // over it to the third entry, while the second entry is still absent.
            WriteProduct(productCodes[0], "3.0.0.1", Path.Combine(mFolder.Path, "gone"));
            WriteProduct(productCodes[2], "1.7.0.29", older);
            Assert.Equal(older, InstallationHelper.GetRemoteDeploymentServiceInstallDir());
            // The bin directory is the install directory with bin appended.
            Assert.Equal(Path.Combine(older, "bin"), InstallationHelper.GetRemoteDeploymentServiceInstallDirBin());

            // Once the second product exists with a real folder it wins over the third, so earlier
            // entries in the list take priority.
            WriteProduct(productCodes[1], "2.0.0.9", mFolder.Path);
            Assert.Equal(mFolder.Path, InstallationHelper.GetRemoteDeploymentServiceInstallDir());
        }

        [Fact]
        public void InstallationInformationGivesTheFirstInstalledVersion()
        {
            // With nothing installed the call returns false, an empty directory and a null
            // version.
            Assert.False(InstallationHelper.GetUNICORNClientInstallationInformation(out string installDir, out Version version, true));
            Assert.Equal("", installDir);
            Assert.Null(version);

            List<string> productCodes = InstallationHelper.GetUNICORNClientProductCodes();
            // The last product code has an unparsable version and a nonexistent path; the result
            // asserted below is the entry at index 1, not this one.
            WriteProduct(productCodes[productCodes.Count - 1], "not a version", "/nowhere");
            WriteProduct(productCodes[1], "7.1.0.2", mFolder.Path);
            Assert.True(InstallationHelper.GetUNICORNClientInstallationInformation(out installDir, out version));
            Assert.Equal(mFolder.Path, installDir);
            Assert.Equal(new Version(7, 1, 0, 2), version);
        }
    }
}
