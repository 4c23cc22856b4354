using Mimera.Common.Installation.ConfigFile;
using Mimera.Common.Installation.IntegrityCheck;
using Mimera.Common.Installation.SoftwareSpecific.NonPublic;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Mimera.Common.Installation.SoftwareSpecific
{
    public class InstallationPackageData : IDisposable
    {
        private readonly List<FileCondition> mFileConditions = new List<FileCondition>();
        private readonly List<RegistryCondition> mRegistryConditions = new List<RegistryCondition>();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public InstallationPackageData(string packageName, string packageFileName, string productKey, Version version,
            string installerFileName, string installArguments, string uninstallArguments, string oldProductKeys, string uninstallCommand,
            int maxInstallWaitTime, int maxUninstallWaitTime, bool supportDowngrade, string integrityCheckFile, string integrityCheckPaths,
            ConditionTypes.InstallationPackageRtuVersionComparison rtuVersionComparison, Version rtuVersionToCompare, string packageDependencies,
            bool runAsGuiProcess, bool rebootExpected, string description, int maxDownloadWaitTime, string packageIntegrityCheckFileName,
            ConditionTypes.PackageType packageType, string encryptedHash, CertificateInfo certificateInfo, string commitId, bool waitForWuProcesses,
            string upgradeCode)
        {
            this.PackageName = packageName;
            this.PackageFileName = packageFileName;
            this.ProductKey = productKey;
            this.UpgradeCode = upgradeCode;
            this.Version = version;
            this.InstallerFileName = installerFileName;
            this.InstallArguments = installArguments;
            this.UninstallArguments = uninstallArguments;
            this.OldProductKeys = oldProductKeys;
            this.UninstallCommand = uninstallCommand;
            this.MaxInstallWaitTime = maxInstallWaitTime;
            this.MaxUninstallWaitTime = maxUninstallWaitTime;
            this.SupportDowngrade = supportDowngrade;
            this.IntegrityCheckFile = integrityCheckFile;
            this.IntegrityCheckPaths = integrityCheckPaths;
            this.RtuVersionComparison = rtuVersionComparison;
            this.RtuVersionToCompare = rtuVersionToCompare;
            this.PackageDependencies = packageDependencies;
            this.RunAsGuiProcess = runAsGuiProcess;
            this.RebootExpected = rebootExpected;
            this.Description = description;
            this.MaxDownloadWaitTime = maxDownloadWaitTime;
            this.PackageIntegrityCheckFileName = packageIntegrityCheckFileName;
            this.PackageType = packageType;
            this.EncryptedHash = encryptedHash;
            this.CertificateInfo = certificateInfo;
            this.CommitId = commitId;
            this.WaitForWuProcesses = waitForWuProcesses;
        }

        public CertificateInfo CertificateInfo { get; set; }
        public string CommitId { get; set; }
        public string Description { get; }
        public string EncryptedHash { get; set; }
        public string InstallArguments { get; }
        public string InstallerFileName { get; }
        public string IntegrityCheckFile { get; }
        public string IntegrityCheckPaths { get; }
        public int MaxDownloadWaitTime { get; }
        public int MaxInstallWaitTime { get; }
        public int MaxUninstallWaitTime { get; }
        public string OldProductKeys { get; }
        public string PackageDependencies { get; }
        public string PackageFileFullName { get; set; }
        public string PackageFileName { get; }
        public string PackageIntegrityCheckFileName { get; set; }
        public string PackageName { get; }
        public ConditionTypes.PackageType PackageType { get; }
        public string ProductKey { get; set; }
        public bool RebootExpected { get; }
        public ConditionTypes.InstallationPackageRtuVersionComparison RtuVersionComparison { get; }
        public Version RtuVersionToCompare { get; }
        public bool RunAsGuiProcess { get; }
        public bool SupportDowngrade { get; }
        public string UninstallArguments { get; set; }
        public string UninstallCommand { get; }
        public string UpgradeCode { get; }
        public Version Version { get; set; }
        public bool WaitForWuProcesses { get; }

        /// <summary>
        /// This method adds a file type condition to apply on the computer prior to install
        /// </summary>
        /// <param name="fileCondition"></param>
        public void AddFileCondition(FileCondition fileCondition)
        {
            mFileConditions.Add(fileCondition);
        }


        /// <summary>
        /// This method adds a registry type condition to apply on the computer prior to install
        /// </summary>
        /// <param name="registryCondition"></param>
        public void AddRegistryCondition(RegistryCondition registryCondition)
        {
            mRegistryConditions.Add(registryCondition);
        }

        public string CalculateEncryptedHash()
        {
            try
            {
                string hashString = GetStringToHash();
                byte[] hash = SignatureHelper.GetHash(Encoding.ASCII.GetBytes(hashString));
                if (CertificateInfo?.Certificate != null)
                {
                    byte[] signedHash = SignatureHelper.GetSignedHash(hash, CertificateInfo.Certificate);
                    return Convert.ToBase64String(signedHash);
                }
                return Convert.ToBase64String(hash);
            }
            catch (Exception e)
            {
                Log.Error("ERROR: Failed to calculate checksum. " + e);
            }

            return string.Empty;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CertificateInfo?.Dispose(); //The Certificate for this package is only used for verification.
            }
        }


        /// <summary>
        /// This method returns a new list of fileConditions that were previously added to this installationPackageData
        /// </summary>
        public List<FileCondition> GetFileConditions()
        {
            List<FileCondition> fileConditions = new List<FileCondition>();
            foreach (FileCondition fileCondition in mFileConditions)
            {
                fileConditions.Add(fileCondition);
            }

            return fileConditions;
        }


        /// <summary>
        /// This method returns a new list of registryConditions that were previously added to this installationPackageData
        /// </summary>
        public List<RegistryCondition> GetRegistryConditions()
        {
            List<RegistryCondition> registryConditions = new List<RegistryCondition>();
            foreach (RegistryCondition registryCondition in mRegistryConditions)
            {
                registryConditions.Add(registryCondition);
            }

            return registryConditions;
        }

        public override string ToString()
        {
            return this.PackageName + ", " + this.InstallerFileName;
        }

        public static bool Validate(InstallationPackageData installationPackageData, out string msg)
        {
            bool valid = true;
            msg = string.Empty;

            try
            {
                // first check if installationPackageData is valid
                if (installationPackageData == null)
                {
                    UpdateValidationMessage("InstallationPackageData = Null", ref msg);
                    return false;
                }

                // install or uninstall done by package name, check that we have the one we are checking for
                string packageName = installationPackageData.PackageName;
                if (string.IsNullOrEmpty(packageName))
                {
                    UpdateValidationMessage("PackageName is Null Or Empty", ref msg);
                    return false;
                }

                if (!installationPackageData.VerifyEncryptedHash())
                {
                    UpdateValidationMessage($"Invalid Encrypted Hash in package: {packageName}", ref msg);
                    valid = false;
                }

                foreach (RegistryCondition registryCondition in installationPackageData.GetRegistryConditions())
                {
                    if (registryCondition.Comparison == ConditionTypes.InstallationPackageRegistryComparison.Unknown)
                    {
                        UpdateValidationMessage($"RegistryCondition Comparison is Unknown: {packageName}", ref msg);
                        valid = false;
                    }

                    if (registryCondition.Condition == ConditionTypes.InstallationPackageRegistryCondition.Unknown)
                    {
                        UpdateValidationMessage($"RegistryCondition Condition is Unknown: {packageName}", ref msg);
                        valid = false;
                    }
                    else if (registryCondition.Condition == ConditionTypes.InstallationPackageRegistryCondition.Exist)
                    {
                        if (!bool.TryParse(registryCondition.ValueToCompare, out bool _))
                        {
                            UpdateValidationMessage($"RegistryCondition Condition is Exist, requires ValueToCompare to be a boolean: {packageName}", ref msg);
                            valid = false;
                        }
                    }

                    if (registryCondition.ConditionType == ConditionTypes.ConditionType.Undefined)
                    {
                        UpdateValidationMessage($"RegistryCondition ConditionType is Unknown: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(registryCondition.KeyName))
                    {
                        UpdateValidationMessage($"RegistryCondition KeyName is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(registryCondition.KeyFullName))
                    {
                        UpdateValidationMessage($"RegistryCondition KeyFullName is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(registryCondition.ValueName))
                    {
                        UpdateValidationMessage($"RegistryCondition ValueName is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }

                    if (!string.IsNullOrEmpty(registryCondition.ValueType) && !ConditionTypes.ValueTypes().Contains(registryCondition.ValueType))
                    {
                        UpdateValidationMessage($"RegistryCondition ValueType has an invalid type {registryCondition.ValueType} in : {packageName}", ref msg);
                        valid = false;
                    }
                }

                foreach (FileCondition fileCondition in installationPackageData.GetFileConditions())
                {
                    if (fileCondition.Comparison == ConditionTypes.InstallationPackageFileComparison.Unknown)
                    {
                        UpdateValidationMessage($"FileCondition FileComparison is Unknown: {packageName}", ref msg);
                        valid = false;
                    }

                    if (fileCondition.Condition == ConditionTypes.InstallationPackageFileCondition.Unknown)
                    {
                        UpdateValidationMessage($"FileCondition Condition is Unknown: {packageName}", ref msg);
                        valid = false;
                    }

                    if (fileCondition.ConditionType == ConditionTypes.ConditionType.Undefined)
                    {
                        UpdateValidationMessage($"FileCondition ConditionType is Unknown: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(fileCondition.ValueType))
                    {
                        UpdateValidationMessage($"FileCondition ValueType is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }

                    if (!ConditionTypes.ValueTypes().Contains(fileCondition.ValueType))
                    {
                        UpdateValidationMessage($"FileCondition ValueType has an invalid type {fileCondition.ValueType} in : {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(fileCondition.ValueToCompare))
                    {
                        UpdateValidationMessage($"FileCondition ValueToCompare is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(fileCondition.FileName))
                    {
                        UpdateValidationMessage($"FileCondition FileName is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }
                }

                Version rtuVersionToCompare = installationPackageData.RtuVersionToCompare;
                ConditionTypes.InstallationPackageRtuVersionComparison rtuVersionComparison = installationPackageData.RtuVersionComparison;

                if (installationPackageData.PackageType == ConditionTypes.PackageType.RtuUpdate
                    || installationPackageData.PackageType == ConditionTypes.PackageType.RtuPatch
                    || installationPackageData.PackageType == ConditionTypes.PackageType.RtuDeprecated)
                {
                    if (rtuVersionToCompare == null || rtuVersionToCompare <= new Version(0, 0))
                    {
                        UpdateValidationMessage($"Rtu version is missing in package: {packageName}", ref msg);
                        valid = false;
                    }

                    if (rtuVersionComparison == ConditionTypes.InstallationPackageRtuVersionComparison.Unknown)
                    {
                        UpdateValidationMessage($"Unknown Rtu version comparison type in package: {packageName}", ref msg);
                        valid = false;
                    }
                }
                else if (installationPackageData.PackageType == ConditionTypes.PackageType.Unknown)
                {
                    UpdateValidationMessage($"PackageType is unknown in package: {packageName}", ref msg);
                    valid = false;
                }
                else if (installationPackageData.PackageType == ConditionTypes.PackageType.ControlSoftware
                         || installationPackageData.PackageType == ConditionTypes.PackageType.Patch
                         || installationPackageData.PackageType == ConditionTypes.PackageType.Application)
                {
                    if (!File.Exists(installationPackageData.PackageFileFullName))
                    {
                        UpdateValidationMessage($"PackageFileFullName {installationPackageData.PackageFileFullName} not found in package: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(installationPackageData.ProductKey))
                    {
                        UpdateValidationMessage($"ProductKey is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }

                    if (string.IsNullOrEmpty(installationPackageData.UpgradeCode))
                    {
                        UpdateValidationMessage($"UpgradeCode is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }
                }
                else if (installationPackageData.PackageType == ConditionTypes.PackageType.Deprecated)
                {
                    if (string.IsNullOrEmpty(installationPackageData.UninstallArguments))
                    {
                        UpdateValidationMessage($"UninstallArguments is Null Or Empty: {packageName}", ref msg);
                        valid = false;
                    }
                }
                else
                {
                    UpdateValidationMessage(
                        $"Unknown PackageType {installationPackageData.PackageType.ToString()} in package: {packageName}"
                        , ref msg);
                    valid = false;
                }
            }
            catch (Exception exception)
            {
                UpdateValidationMessage($"ERROR: Failed to validate data: {exception}", ref msg);
                valid = false;
            }

            return valid;
        }

        public bool Validate(out string msg)
        {
            return Validate(this, out msg);
        }

        /// <summary>
        /// This method verifies that the previously calculated encrypted hash is the same as the one stored in .cfg files
        /// </summary>
        /// <returns></returns>
        public bool VerifyEncryptedHash()
        {
            try
            {
                if (string.IsNullOrEmpty(EncryptedHash))
                {
                    return false;
                }

                if (CertificateInfo?.Certificate == null)
                {
                    string calculatedCheckSum = CalculateEncryptedHash();
                    string currentCheckSum = EncryptedHash;

                    if (string.IsNullOrEmpty(currentCheckSum))
                    {
                        Log.Error("ERROR: currentCheckSum = null or Empty. ");
                        return false;
                    }
                    if (string.IsNullOrEmpty(calculatedCheckSum))
                    {
                        Log.Error("ERROR: calculatedCheckSum = null or Empty. ");
                        return false;
                    }

                    return currentCheckSum.Equals(calculatedCheckSum,StringComparison.InvariantCultureIgnoreCase);
                }

                string hashString = GetStringToHash();
                byte[] hash = SignatureHelper.GetHash(Encoding.ASCII.GetBytes(hashString));
                byte[] signedHash = Convert.FromBase64String(EncryptedHash);
                return SignatureHelper.VerifySignedHash(hash, signedHash, CertificateInfo.Certificate);
            }
            catch (Exception e)
            {
                Log.Error("ERROR: Failed to Verify checksum. " + e);
                return false;
            }
        }

        private string GetStringToHash()
        {
            string upgradeCodeStr = string.IsNullOrEmpty(UpgradeCode) ? "" : "[" + UpgradeCode + "] ";
            string oldProductKeysStr = string.IsNullOrEmpty(OldProductKeys) ? "" : "[" + OldProductKeys + "] ";
            return "[" + InstallerFileName + "] "
                   + "[" + InstallArguments + "] "
                   + "[" + UninstallCommand + "] "
                   + "[" + UninstallArguments + "] "
                   + "[" + ProductKey + "] "
                   + upgradeCodeStr
                   + oldProductKeysStr
                   + "[" + PackageType.ToString() + "] "
                   + "[" + SupportDowngrade.ToString() + "] "
                   + "[" + RunAsGuiProcess.ToString() + "] "
                   + "[" + RebootExpected.ToString() + "] "
                ;
        }

        private static void UpdateValidationMessage(string errorMsg, ref string msg)
        {
            msg += errorMsg + Environment.NewLine;
        }
    }
}
