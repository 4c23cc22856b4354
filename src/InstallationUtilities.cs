using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Mimera.Common.Installation.SoftwareSpecific;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// Reads installed products from the Windows Installer keys of the registry.
    /// </summary>
    public static class InstallationUtilities
    {
        private const string UpgradeCodesKey = @"SOFTWARE\Classes\Installer\UpgradeCodes\";

        /// <summary>
        /// DisplayVersion of the product's uninstall key, read in the 64-bit and then the 32-bit
        /// view. Null when absent or not a version.
        /// </summary>
        public static Version GetInstalledVersion(string productCode, bool logToFile = false)
        {
            string value = GetUninstallValue(productCode, "DisplayVersion");
            Version version;
            if (!Version.TryParse(value, out version))
            {
                version = null;
            }

            if (logToFile)
            {
                LogFile.Out("Installed version of " + productCode + ": " + (version?.ToString() ?? "not found"));
            }

            return version;
        }

        public static string GetInstalledInstallLocation(string productCode)
        {
            return GetUninstallValue(productCode, "InstallLocation");
        }

        /// <summary>
        /// The first product registered under the upgrade code, as "{GUID}"; "" when none.
        /// </summary>
        public static string GetProductCodeFromUpgradeCode(string upgradeCode)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UpgradeCodesKey + PackGuid(upgradeCode)))
                {
                    string packedProductCode = key?.GetValueNames().FirstOrDefault(n => n.Length == 32);
                    if (packedProductCode != null)
                    {
                        return "{" + new Guid(PackGuid(packedProductCode)).ToString().ToUpperInvariant() + "}";
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not read the upgrade code " + upgradeCode + ": " + ex.Message);
            }

            return string.Empty;
        }

        private static string GetUninstallValue(string productCode, string valueName)
        {
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey key = baseKey.OpenSubKey(DeploymentHandler.RegistryUninstallKey + productCode))
                    {
                        string value = key?.GetValue(valueName)?.ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogFile.Out("ERROR: Could not read " + valueName + " of " + productCode + ": " + ex.Message);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Windows Installer's packed form of a GUID: the first three groups reversed character by
        /// character, each following pair of characters swapped. Applied to a packed GUID it gives
        /// the plain digits back.
        /// </summary>
        private static string PackGuid(string guid)
        {
            string digits = guid.Replace("{", "").Replace("}", "").Replace("-", "").ToUpperInvariant();
            var packed = new StringBuilder();
            packed.Append(digits.Substring(0, 8).Reverse().ToArray());
            packed.Append(digits.Substring(8, 4).Reverse().ToArray());
            packed.Append(digits.Substring(12, 4).Reverse().ToArray());
            for (int i = 16; i + 1 < digits.Length; i += 2)
            {
                packed.Append(digits[i + 1]).Append(digits[i]);
            }

            return packed.ToString();
        }
    }
}
