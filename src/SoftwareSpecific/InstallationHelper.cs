/*
 * Finds out whether known products are installed on this machine and where, by looking up GUID
 * product codes through InstallationUtilities. Most folder lookups walk a fixed code list in order
 * and return the first code that has an installed version, a non-empty recorded location and a
 * folder that exists on disk. A few lookups first turn an upgrade code from DeploymentHandler into
 * a product code and then check only that one code. The ...Bin methods call a folder lookup and
 * add a bin subfolder to its result. No state is kept between calls: every code-list method builds
 * a fresh list, and the methods return "" or false when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Mimera.Common.Installation.SoftwareSpecific
{
    /// <summary>
    /// Static, stateless helper: every method can be called in any order. Lookups return "" or
    /// false for "not found", so callers should test with string.IsNullOrEmpty rather than for
    /// null.
    /// </summary>
    public static class InstallationHelper
    {    
        /// <summary>
        /// Reports the Mimera License Server from a single product code. It returns true with the
        /// version and install location when that code is installed. Otherwise it returns false
        /// with an empty folder and a null version.
        /// </summary>
        public static bool GetMimeraLicenseServerInstallationInformation(out string installDir, out Version installedVersion)
        {
            // The whole lookup sits in a try so an exception from the installer queries is logged
            // and ends in the same "not installed" result as a missing product.
            try
            {
                LogFile.Out("Check for Mimera License Server installation");
                // The second argument is true here, so the version query itself may log, while the
                // folder lookups further down call GetInstalledVersion with only the product code.
                installedVersion = InstallationUtilities.GetInstalledVersion(DeploymentHandler.MimeraLicenseServerProductKey, true);
                // A null version is the sole sign of "not installed"; the install location is read
                // only after this check passes.
                if (installedVersion != null)
                {
                    // The location is returned as the helper gives it, with no empty-string or
                    // Directory.Exists check, unlike the ...InstallDir lookups below.
                    installDir = InstallationUtilities.GetInstalledInstallLocation(DeploymentHandler.MimeraLicenseServerProductKey);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Logs the message first and then the full exception text, which includes the
                // stack trace; execution then falls through to the "not installed" branch.
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            // Both out parameters must be assigned before return, so this shared exit resets them
            // whether the product is missing or an exception was thrown.
            installDir = "";
            installedVersion = null;
            // This message is written after an exception too, so a log line saying "not installed"
            // can follow an ERROR line for the same check.
            LogFile.Out("Mimera LicenseServer is not installed");
            return false;
        }

       /// <summary>
       /// Same pattern as the Mimera check, using the Contoso Labs license server product code.
       /// That code is also the only entry in GetGeHealthcareLicenseServerProductCodes.
       /// </summary>
       public static bool GetGeLicenseServerInstallationInformation(out string installDir, out Version installedVersion)
        {
            try
            {
                LogFile.Out("Check for Contoso Labs License Server installation");

                // Checks the single product key from DeploymentHandler with logging on; the list
                // method it matches is not read here.
                installedVersion = InstallationUtilities.GetInstalledVersion(DeploymentHandler.GeLicenseServerProductKey, true);
                if (installedVersion != null)
                {
                    // As in the method above, the location is handed back without checking that
                    // the folder exists.
                    installDir = InstallationUtilities.GetInstalledInstallLocation(DeploymentHandler.GeLicenseServerProductKey);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            // The shared failure exit also runs after a caught exception, so callers see false, ""
            // and null in both cases.
            installDir = "";
            installedVersion = null;
            LogFile.Out("Contoso Labs LicenseServer is not installed");
            return false;
        }

        /// <summary>
        /// Tries every client product code in list order and reports the first one with an
        /// installed version. logToFile controls only the progress messages and the version query's
        /// own logging; errors are logged whatever its value.
        /// </summary>
        public static bool GetUNICORNClientInstallationInformation(out string installDir, out Version installedVersion, bool logToFile = false)
        {
            try
            {
                // List order sets priority: if more than one listed code is installed, the
                // earliest in GetUNICORNClientProductCodes wins.
                foreach (string productCode in GetUNICORNClientProductCodes())
                {
                    // Each code tried gets its own log line when logging is on, so a full miss
                    // writes one line per listed code before the final message.
                    if(logToFile) LogFile.Out("Check for UNICORN " + productCode + " installation");

                    // installedVersion is assigned on every pass, so when a later code is missing
                    // the variable holds null again before the loop moves on.
                    installedVersion = InstallationUtilities.GetInstalledVersion(productCode, logToFile);
                    if (installedVersion != null)
                    {
                        // Returns at the first installed code without checking the folder, so an
                        // installed code with an empty location still counts as found.
                        installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception on one code stops the loop, so codes later in the list are not
                // tried.
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            // Reached when no code matched or an exception stopped the loop.
            installDir = "";
            installedVersion = null;
            if(logToFile) LogFile.Out("UNICORN is not installed");
            return false;
        }

        /// <summary>
        /// Returns the first folder among the license-server codes whose version is found and whose
        /// folder exists, or "" when none qualifies. It has no try/catch, so exceptions from the
        /// installer helpers reach the caller.
        /// </summary>
        public static string GetGeHealthcareLicenseServerInstallDir()
        {
            foreach (string productCode in GetGeHealthcareLicenseServerProductCodes())
            {
                // Called with only the product code, so it uses whatever logging default
                // GetInstalledVersion has.
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    // The installed check comes first so the location is read only for codes that
                    // report a version.
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    // An installed code whose recorded folder is empty or gone from disk is
                    // skipped, and the loop goes on to the next code instead of returning a path
                    // that does not exist.
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            // "" means no listed code had both a version and an existing folder.
            return "";
        }

        /// <summary>
        /// Finds the product code through DeploymentHandler.OpcServerUpgradeCode instead of walking
        /// a fixed code list, so only one product code is ever checked.
        /// </summary>
        public static string GetOpcServerInstallDir()
        {
            // The resolved code goes straight into the version query with no test for null or
            // empty; what a missing upgrade code yields depends on GetProductCodeFromUpgradeCode.
            var productCode = InstallationUtilities.GetProductCodeFromUpgradeCode(DeploymentHandler.OpcServerUpgradeCode);
            var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
            // Same test as the list-based lookups: a version must exist before the location is
            // read.
            if(installedVersion!=null)
            {
                string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                // The folder must be non-empty and present on disk to be returned.
                if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                {
                    return installDir;
                }
            }
            // Returned when the product is not installed or its folder is missing.
            return "";
        }

        /// <summary>
        /// Same upgrade-code path as the OPC server lookup, with
        /// DeploymentHandler.OpcExportTagToolUpgradeCode, and the same "" result on any miss.
        /// </summary>
        public static string GetOpcExportTagToolInstallDir()
        {
            var productCode = InstallationUtilities.GetProductCodeFromUpgradeCode(DeploymentHandler.OpcExportTagToolUpgradeCode);
            var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
            if (installedVersion != null)
            {
                string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                {
                    return installDir;
                }
            }
            return "";
        }

        /// <summary>
        /// Walks GetMimeraLicenseServerProductCodes in order, so the first code in that list is
        /// preferred when both are installed with existing folders.
        /// </summary>
        public static string GetMimeraLicenseServerInstallDir()
        {
            foreach (string productCode in GetMimeraLicenseServerProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Adds "bin" to the license-server folder. The folder check here repeats the one inside
        /// the lookup, so a folder removed between the two calls still yields "".
        /// </summary>
        public static string GetMimeraLicenseServerInstallDirBin()
        {
            string installDir = GetMimeraLicenseServerInstallDir();
            // An empty result from the lookup stops here, so Path.Combine never turns "" into a
            // bare relative "bin".
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                // Only the parent folder is known to exist; the bin subfolder itself is not
                // checked.
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// bin subfolder of the folder found through the OPC server upgrade code, or "" when that
        /// lookup fails.
        /// </summary>
        public static string GetOpcServerInstallDirBin()
        {
            string installDir = GetOpcServerInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// bin subfolder of the export tag tool folder found by upgrade code, or "" when not found.
        /// </summary>
        public static string GetOpcExportTagToolInstallDirBin()
        {
            string installDir = GetOpcExportTagToolInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// bin subfolder of the gateway folder from GetLsGatewayInstallDir, which is defined just
        /// below.
        /// </summary>
        public static string GetLsGatewayInstallDirBin()
        {
            string installDir = GetLsGatewayInstallDir();
            if(!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Ordered first-match over GetLsGatewayProductCodes, keeping only an installed code whose
        /// folder exists.
        /// </summary>
        public static string GetLsGatewayInstallDir()
        {
            foreach (string productCode in GetLsGatewayProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Same first-match lookup over the two monitor shutdown service codes; this product has no
        /// ...Bin variant.
        /// </summary>
        public static string GetMonitorShutdownServiceInstallDir()
        {
            foreach (string productCode in GetMonitorShutdownServiceProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if (installedVersion != null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// bin subfolder of the management tool folder, or "" when the tool is not found.
        /// </summary>
        public static string GetSecurityServerManagementToolInstallDirBin()
        {
            string installDir = GetSecurityServerManagementToolInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }
        
        /// <summary>
        /// First installed management tool code with an existing folder; the list holds one code,
        /// so there is a single attempt.
        /// </summary>
        public static string GetSecurityServerManagementToolInstallDir()
        {
            foreach (string productCode in GetSecurityServerManagementToolProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// bin subfolder of the security server folder, or "" when that lookup returns nothing.
        /// </summary>
        public static string GetSecurityServerInstallDirBin()
        {
            string installDir = GetSecurityServerInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Ordered lookup over GetSecurityServerProductCodes, returning "" when no code is
        /// installed with an existing folder.
        /// </summary>
        public static string GetSecurityServerInstallDir()
        {
            foreach (string productCode in GetSecurityServerProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// bin subfolder of the remote deployment service folder, or "".
        /// </summary>
        public static string GetRemoteDeploymentServiceInstallDirBin()
        {
            string installDir = GetRemoteDeploymentServiceInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }
        
        /// <summary>
        /// Tries the three remote deployment service codes in list order and returns the first one
        /// installed with an existing folder.
        /// </summary>
        public static string GetRemoteDeploymentServiceInstallDir()
        {
            foreach (string productCode in GetRemoteDeploymentServiceProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// bin subfolder of the server folder found by GetQilinServerInstallDir.
        /// </summary>
        public static string GetQilinServerInstallDirBin()
        {
            string installDir = GetQilinServerInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Single-code first-match lookup over GetQilinServerProductCodes; "" when not installed or
        /// the folder is missing.
        /// </summary>
        public static string GetQilinServerInstallDir()
        {
            foreach (string productCode in GetQilinServerProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if(installedVersion!=null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// Wraps GetMCUInstallDir; note the different casing of the two method names when searching
        /// for callers.
        /// </summary>
        public static string GetMcuInstallDirBin()
        {
            string installDir = GetMCUInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Checks the one code in GetMCUProductCodes and returns its folder only if that folder
        /// exists.
        /// </summary>
        public static string GetMCUInstallDir()
        {
            foreach (string productCode in GetMCUProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if (installedVersion != null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
  
        /// <summary>
        /// bin subfolder of the control panel folder found by upgrade code.
        /// </summary>
        public static string GetCplInstallDirBin()
        {
            string installDir = GetCplInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Resolves the product code from DeploymentHandler.UnicornControlPanelUpgradeCode and then
        /// runs the usual version, non-empty and exists checks on that one code.
        /// </summary>
        public static string GetCplInstallDir()
        {
            var productCode = InstallationUtilities.GetProductCodeFromUpgradeCode(DeploymentHandler.UnicornControlPanelUpgradeCode);
            var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
            if (installedVersion != null)
            {
                string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                {
                    return installDir;
                }
            }
            return "";
        }

        /// <summary>
        /// bin subfolder of the folder from GetVCUInstallDir, or "".
        /// </summary>
        public static string GetVCUInstallDirBin()
        {
            string installDir = GetVCUInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Single-code first-match lookup over GetVCUProductCodes.
        /// </summary>
        public static string GetVCUInstallDir()
        {
            foreach (string productCode in GetVCUProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if (installedVersion != null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// bin subfolder of the folder returned by GetVcuNextAktaInstallDir.
        /// </summary>
        public static string GetVcuNextAktaInstallDirBin()
        {
            string installDir = GetVcuNextAktaInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// Tries both codes in GetVcuNextAktaProductCodes in order; the first one installed with an
        /// existing folder wins.
        /// </summary>
        public static string GetVcuNextAktaInstallDir()
        {
            foreach (string productCode in GetVcuNextAktaProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if (installedVersion != null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// bin subfolder of the folder from GetMyInstrumentsInstallDir, or "".
        /// </summary>
        public static string GetMyInstrumentsInstallDirBin()
        {
            string installDir = GetMyInstrumentsInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                return Path.Combine(installDir, "bin");
            }
            return "";
        }

        /// <summary>
        /// First match across the three codes in GetMyInstrumentsProductCodes, "" if none
        /// qualifies.
        /// </summary>
        public static string GetMyInstrumentsInstallDir()
        {
            foreach (string productCode in GetMyInstrumentsProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if (installedVersion != null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Ordered lookup across the fifteen service tool codes; the first one installed with an
        /// existing folder is returned, and this product has no ...Bin variant.
        /// </summary>
        public static string GetUnicornServiceToolInstallDir()
        {
            foreach (string productCode in GetUnicornServiceToolProductCodes())
            {
                var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
                if (installedVersion != null)
                {
                    string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                    if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                    {
                        return installDir;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Finds the simulator by probing fixed file paths on disk rather than by product code, and
        /// returns the folder that holds the executable or "" if no path matches or an exception
        /// occurs.
        /// </summary>
        public static string GetAvantSimulatorPath()
        {
            try
            {
                // Only drives C and D are probed, in this order.
                List<string> drives = new List<string>() { "C", "D" };
                // Substring(1) drops the drive letter from the Program Files path and keeps the
                // colon, so each drive letter from the list above can be put in front. For
                // example, "C:\Program Files\Mimera\..." becomes ":\Program Files\Mimera\...",
                // which is later joined as "D:\Program Files\Mimera\...". Both the plain and the
                // umlaut folder spellings are listed under both vendor folders, and they are tried
                // in list order for each drive.
                List<string> pathRelative = new List<string>() { System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Mimera\\AktaAvant Soft Simulator\\AktaAvantSoftSimulator.exe").Substring(1), System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Mimera\\ÄKTA avant Soft Simulator\\AktaAvantSoftSimulator.exe").Substring(1), System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Contoso Labs\\AktaAvant Soft Simulator\\AktaAvantSoftSimulator.exe").Substring(1), System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Contoso Labs\\ÄKTA avant Soft Simulator\\AktaAvantSoftSimulator.exe").Substring(1) };
                // Drive is the outer loop, so all four folder spellings are tried on C before any
                // on D, and the first existing file wins.
                foreach (string listItem in drives)
                {
                    foreach (string pathRel in pathRelative)
                    {
                        // Adding the drive letter to the path that kept its colon rebuilds a full
                        // path, for example "D" + ":\Program Files\..." gives "D:\Program
                        // Files\...".
                        var path = listItem + pathRel;
                        if (File.Exists(path))
                        {
                            // Returns the executable's folder, not the path to the .exe itself.
                            return new FileInfo(path).DirectoryName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while building or probing the paths is logged and the method
                // returns "".
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }

            // Reached when none of the eight drive-and-folder combinations holds the executable.
            return "";
        }

        /// <summary>
        /// Upgrade-code lookup using DeploymentHandler.AktaSoftSimulatorUpgradeCode, with the same
        /// existence checks as the other folder lookups.
        /// </summary>
        public static string GetAktaSoftSimulatorInstallDir()
        {
            var productCode = InstallationUtilities.GetProductCodeFromUpgradeCode(DeploymentHandler.AktaSoftSimulatorUpgradeCode);
            var installedVersion = InstallationUtilities.GetInstalledVersion(productCode);
            if (installedVersion != null)
            {
                string installDir = InstallationUtilities.GetInstalledInstallLocation(productCode);
                if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
                {
                    return installDir;
                }
            }
            return "";
        }

        /// <summary>
        /// Unlike the other ...Bin methods, this one adds "Bin" with a capital B.
        /// </summary>
        public static string GetAktaSoftSimulatorInstallDirBin()
        {
            string installDir = GetAktaSoftSimulatorInstallDir();
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                // Windows file paths ignore case, so "Bin" and "bin" name the same folder on a
                // normal NTFS volume.
                return Path.Combine(installDir, "Bin");
            }
            return "";
        }

        #region ProductCodes

        /// <summary>
        /// A new list is built on every call, so a caller that changes the returned list does not
        /// affect later calls. Order matters to GetUNICORNClientInstallationInformation, which
        /// takes the earliest installed code.
        /// </summary>
        public static List<string> GetUNICORNClientProductCodes()
        {
            // Eighteen codes, all tried one by one in the order written.
            return new List<string>
            {
                "{E8169DB7-7F65-435E-B6B8-01572425CD07}", "{6399CDE6-6F26-4D00-B070-ACA90D21BEFF}",
                "{512B272A-2AAF-4DCD-97B8-25BBBE252C3C}",
                "{4B6040B5-DA9D-44AA-AB4E-8CFF0A93CBE7}", "{171A7FFA-60FE-4879-B8C1-72C651E53EBF}",
                "{D4F9C32C-F0BD-469A-AED3-D22E496FB784}",
                "{CA8F7ACC-3F77-456C-8C4D-00AEB009FFF6}", "{7DBC3595-874D-47F7-8A8C-F464023F39FC}",
                "{AD0B6E76-1A68-48B2-A1E0-A865863FA345}",
                "{AA4092A1-38D1-4034-8E47-20A0750554E0}", "{B84B0A04-68E8-48D6-9F99-401C1DBA0A6F}",
                "{B1308E35-D1BE-445C-B766-C24859A79DEC}",
                "{4CB1701F-729A-45AF-8250-3BD2CE86D15C}", "{7A76AC3F-EF0B-45ED-9691-7D39DC788120}",
                "{C6BCB38F-C28C-402F-A597-80494156BF9B}",
                "{CDC4DEAF-85B9-4436-91B4-7043789E6880}", "{44180647-AAC9-4395-BC37-012E8B1B29CB}",
                "{15F8765A-5854-4E3B-83EA-C38BBF390DCD}"
            };
        }

        /// <summary>
        /// Fresh list of seventeen common-component codes.
        /// </summary>
        public static List<string> GetUnicornCommonComponentsProductCodes()
        {
            return new List<string>()
            {
                "{D92D26C5-ED8A-4D5E-8511-B5969BC64B07}",
                "{2896E072-E588-469C-9A30-06EE2CE2D5ED}",
                "{356D82B8-C760-4453-B727-7644A23C7C31}",
                "{CA76FF6C-EA98-46C9-A637-5BB830288217}",
                "{D7082C75-3700-4497-ABAA-E52C3D121592}",
                "{F67585F4-59A7-470C-A818-304AFC811F46}",
                "{52D4A61A-5D4A-49FA-A49E-CEFDF85D29A7}",
                "{BFA7E675-9498-4222-BF50-76CD11A78925}",
                "{46A2985C-F4A9-4BD6-892C-A68A405F99F8}",
                "{10DFF9F8-D345-4EFE-A6A5-84D2CA75D008}",
                "{5C17C562-E563-4439-85FF-6146E8FEC356}",
                "{0E729C9A-1C2B-466E-A4C8-268313B39259}",
                "{8F2C3F82-7FCF-493D-A21A-60D534665BD3}",
                "{7CE1303E-5F3C-4F4B-B18A-C77C8D22AEE5}",
                "{DB8586D8-A70F-4A34-B7E9-C05F568DD44F}",
                "{E7179AAA-07D3-46EA-A9DC-5ECA71FC9F2D}",
                "{AB695DC6-0155-4555-8F96-A78B417B4B98}"
            };
        }

        /// <summary>
        /// Fresh list of three database codes.
        /// </summary>
        public static List<string> GetUnicornDatabaseProductCodes()
        {
            return new List<string>()
            {
                "{63AA56CB-EC09-4AF7-A601-451B2D5F03F1}",
                "{C1F2FDAB-2F7D-4CEA-8045-89F54BA9B1A4}",
                "{48109621-501A-42BB-AA9C-9E257E1A274E}"
            };
        }

        /// <summary>
        /// Holds a single code, so GetGeHealthcareLicenseServerInstallDir makes at most one
        /// attempt.
        /// </summary>
        public static List<string> GetGeHealthcareLicenseServerProductCodes()
        {
            return new List<string>()
            {
                "{50816BA9-AD0A-433B-83A6-B619CE5EC8A9}"
            };
        }

        /// <summary>
        /// Fresh list of three OPC server codes; GetOpcServerInstallDir resolves its code from an
        /// upgrade code instead of walking this list.
        /// </summary>
        public static List<string> GetOpcServerProductCodes()
        {
            return new List<string>()
            {
                "{55EC681C-5FB4-4125-904E-877550A03CB8}",
                "{7C81AC0C-84C4-4624-8E1E-60C3E454916D}",
                "{1DAFCB98-7FCF-4E62-B959-167A1E45FA3C}"
            };
        }

        /// <summary>
        /// Single export tag tool code; its folder lookup goes through an upgrade code rather than
        /// this list.
        /// </summary>
        public static List<string> GetOpcExportTagToolProductCodes()
        {
            return new List<string>()
            {
                "{81CE34A6-382F-4457-82BC-89D433B1F7E8}"
            };
        }

        /// <summary>
        /// The first entry is the code checked directly by
        /// GetMimeraLicenseServerInstallationInformation. The install-dir lookup also accepts the
        /// second code, and it tries the first one first.
        /// </summary>
        public static List<string> GetMimeraLicenseServerProductCodes()
        {
            // Returns a new two-element list on each call, so the order written here is the order
            // in which GetMimeraLicenseServerInstallDir tries the codes.
            return new List<string>()
            {
                "{0351F408-4F96-4EF7-923B-771942F242AB}",
                "{AA8977BD-A42F-4844-996B-9DB70C866410}"
            };
        }

        /// <summary>
        /// Single simulator code; GetAktaSoftSimulatorInstallDir finds its code through an upgrade
        /// code instead.
        /// </summary>
        public static List<string> GetAktaSoftSimulatorProductCodes()
        {
            return new List<string>()
            {
                "{5150D426-3813-4E52-AC3F-D9F6FADAFBFA}"
            };
        }
        
        /// <summary>
        /// One gateway code, tried by GetLsGatewayInstallDir.
        /// </summary>
        public static List<string> GetLsGatewayProductCodes()
        {
            return new List<string>()
            {
                "{02B1593D-B568-4A81-A6A4-5CDFADCDC1AC}"
            };
        }

        /// <summary>
        /// Two codes, tried in this order by GetMonitorShutdownServiceInstallDir.
        /// </summary>
        public static List<string> GetMonitorShutdownServiceProductCodes()
        {
            return new List<string>()
            {
                "{83C0C31D-81A1-414D-8995-F67B6C7044AD}",
                "{0896B156-DD92-4895-A10D-E0CBAEEFCD53}"
            };
        }

        /// <summary>
        /// Three codes, tried in this order by GetRemoteDeploymentServiceInstallDir.
        /// </summary>
        public static List<string> GetRemoteDeploymentServiceProductCodes()
        {
            return new List<string>()
            {
                "{9D6BC984-81E2-4548-B722-63FAD9148369}",
                "{B6489B31-BFB4-4E30-90DD-DD7983CA1090}",
                "{98801D43-2CCA-47EB-8F42-D5D42FB3DCB5}"
            };
        }
        
        /// <summary>
        /// One code, tried by GetQilinServerInstallDir.
        /// </summary>
        public static List<string> GetQilinServerProductCodes()
        {
            return new List<string>()
            {
                "{DA710363-3AAA-4DCE-8F35-1EE91B6E1143}"
            };
        }
        
        /// <summary>
        /// One code, tried by GetSecurityServerInstallDir.
        /// </summary>
        public static List<string> GetSecurityServerProductCodes()
        {
            return new List<string>()
            {
                "{4F6531CD-669D-4547-BD6D-035293D58A3C}"
            };
        }
        
        /// <summary>
        /// One code, tried by GetSecurityServerManagementToolInstallDir.
        /// </summary>
        public static List<string> GetSecurityServerManagementToolProductCodes()
        {
            return new List<string>()
            {
                "{C21CF4FC-C52E-4F05-92DC-181903E4E076}"
            };
        }
        
        /// <summary>
        /// One code, tried by GetMCUInstallDir.
        /// </summary>
        public static List<string> GetMCUProductCodes()
        {
            return new List<string>()
            {
                "{AFD27425-147D-47E7-9EB7-753546FF1F73}"
            };
        }
        
        /// <summary>
        /// One code, tried by GetVCUInstallDir.
        /// </summary>
        public static List<string> GetVCUProductCodes()
        {
            return new List<string>()
            {
                "{99D335A4-0B09-46D7-97D1-AFE9CA882B88}"
            };
        }
        
        /// <summary>
        /// Two codes; GetVcuNextAktaInstallDir prefers the first when both are installed with
        /// existing folders.
        /// </summary>
        public static List<string> GetVcuNextAktaProductCodes()
        {
            return new List<string>()
            {
                "{B5600B12-AE67-4FE8-8F6D-86E389699492}",
                "{364EBD5F-5697-426A-A672-0DD57B588B68}"
            };
        }

        /// <summary>
        /// Three codes; GetMyInstrumentsInstallDir returns the folder of the earliest one found.
        /// </summary>
        public static List<string> GetMyInstrumentsProductCodes()
        {
            return new List<string>()
            {
                "{FBAB2B7B-D4EA-48ED-87E7-6C9D8E3AA78A}",
                "{DF18FBB5-E3AA-449C-9B19-AA4475D97945}",
                "{405927EA-A265-4248-B817-622F24CAEC54}"
            };
        }

        /// <summary>
        /// Fresh list of two gateway codes for callers that need them.
        /// </summary>
        public static List<string> GetReadyToProcessGatewayProductCodes()
        {
            return new List<string>()
            {
                "{89F53CB4-F3EA-45D2-8662-F56BCC597038}",
                "{94A10F09-34A4-4688-A9BA-EA8F5DBEB27F}"
            };
        }

        /// <summary>
        /// Fresh list of three online-product codes.
        /// </summary>
        public static List<string> GetUnicornOnlineProductCodes()
        {
            return new List<string>()
            {
                "{6BE74CB7-10FA-455E-AD23-FB8DCCB68625}",
                "{E5CA4BE7-998B-4EEC-9885-BE3904D96579}",
                "{AFD17EBD-D100-4CF2-8275-0AC77EC26E7B}"
            };
        }

        /// <summary>
        /// Fifteen codes; GetUnicornServiceToolInstallDir tries them top to bottom and stops at the
        /// first installed one with an existing folder.
        /// </summary>
        public static List<string> GetUnicornServiceToolProductCodes()
        {
            return new List<string>()
            {
                "{C92578FF-500D-4A1C-896A-A1D9D773320B}",
                "{C255E349-1F24-46B0-B2DD-0664D9488FBD}",
                "{99E5BE21-5D83-4DF6-8796-05A988D49F6B}",
                "{8B033846-6D39-4284-B60B-C6DF805A263B}",
                "{64B982D4-9ADE-4ECF-B237-4E2E2B05C991}",
                "{B54B2861-6BD5-41E4-83CB-D8A13D8790FD}",
                "{38976DCA-4B24-4883-9F6D-6EB362CC7725}",
                "{66795640-68AF-4B4C-A41B-C7ECFFF06CDD}",
                "{15352551-1C10-4034-87F9-E9A4ED45F976}",
                "{CDDDCD36-54BC-412D-BF8F-B364D8FFB96B}",
                "{8861029A-6A61-474B-AE62-F33F5E1F6A78}",
                "{1BBAAA0D-ACD1-4BC7-904A-71F472FBDD16}",
                "{ABAB6EFB-5150-4D2E-B031-730FAD0C3D3B}",
                "{783058D3-F4F0-453F-9F49-8F85299F97D1}",
                "{881218AA-9BBB-4FF3-9FC4-F7866AC9583D}"
            };
        }

        /// <summary>
        /// Single code; GetAvantSimulatorPath finds the simulator by probing file paths instead of
        /// by this code.
        /// </summary>
        public static List<string> GetUnicornAvantSimulatorProductCodes()
        {
            return new List<string>()
            {
                "{F33F1CEA-8727-476E-B7D6-CD862B2607E8}"
            };
        }

        #endregion
    }
}
