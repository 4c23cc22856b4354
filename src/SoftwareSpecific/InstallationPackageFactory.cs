/*
 * Moves installation package descriptions between three forms: XML files loaded into the
 * InstallationPackageInfo typed dataset, lists of InstallationPackageData objects carrying file
 * and registry conditions and a certificate, and zipped UIF archives that are unpacked into a
 * folder. The Read overloads load the XML, and then a private Read walks each package row,
 * replaces null columns with defaults, parses enum columns case-insensitively and attaches the
 * conditions. Write goes the other way, filling a new dataset from the objects and saving it with
 * WriteXml. MergeInstallationPackageInfos copies the package rows of several datasets into one new
 * dataset that the caller owns. The methods are static and share only the logger; on their normal
 * paths the Read and Write methods dispose the datasets they create.
 */
using Mimera.Common.Installation.DataSets;
using Mimera.Common.Installation.IntegrityCheck;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Mimera.Common.Installation.SoftwareSpecific
{
    /// <summary>
    /// Static helpers with no field besides Log, so each call works only on its arguments and the
    /// files they name.
    /// </summary>
    public static class InstallationPackageFactory
    {

        #region Public methods

        public static bool ExtractUifFile(string uifFileName, bool deleteUifFileAfterExtract, out string errorStr)
        {
            bool isSuccess = false;

            // These two checks repeat those of the other overload so that Path.GetDirectoryName is
            // reached only with the name of an existing file.
            if (string.IsNullOrEmpty(uifFileName))
            {
                errorStr = "File not found, File name is null or empty";
                return isSuccess;
            }

            if (!File.Exists(uifFileName))
            {
                errorStr = "File not found: " + uifFileName;
                return isSuccess;
            }

            // For a bare relative name such as pkg.uif, GetDirectoryName returns an empty string.
            // The other overload then fails with its empty-directory message instead of extracting
            // into the working folder.
            string extractToFolder = Path.GetDirectoryName(uifFileName);

            isSuccess = ExtractUifFile(uifFileName, extractToFolder, deleteUifFileAfterExtract, out errorStr);

            return isSuccess;
        }

        /// <summary>
        /// The steps run in a fixed order: archive name, archive existence, target name, target
        /// existence (creating the folder if needed), write permission, unzip, then the optional
        /// delete. The first step that fails sets errorStr and returns false, so later steps never
        /// run. Exceptions from any step, including folder creation and file deletion, are caught
        /// and turned into false.
        /// </summary>
        public static bool ExtractUifFile(string uifFileName, string extractToFolder, bool deleteUifFileAfterExtract, out string errorStr)
        {
            // Only the final return reads this flag; each failure path returns false directly.
            bool isSuccess = true;

            errorStr = string.Empty;

            try
            {

                if (string.IsNullOrEmpty(uifFileName))
                {
                    errorStr = "File not found, File name is null or empty";
                    return false;
                }

                if (!File.Exists(uifFileName))
                {
                    errorStr = "File not found: " + uifFileName;
                    return false;
                }

                if (string.IsNullOrEmpty(extractToFolder))
                {
                    errorStr = "Directory not found, Directory name is null or empty";
                    return false;
                }

                // A missing target folder is created, together with any missing parent folders, as
                // Directory.CreateDirectory does.
                if (!Directory.Exists(extractToFolder))
                {
                    Directory.CreateDirectory(extractToFolder);

                    // Checking again after creation reports a folder that still does not exist by
                    // name, so the unzip step never runs against it.
                    if (!Directory.Exists(extractToFolder))
                    {
                        errorStr = "Could not create directory: " + extractToFolder;
                        return false;
                    }

                }

                // Checked before unzipping, so a folder the user cannot write to is reported
                // plainly and Unzip is never called for it.
                if (!FileAndDirectoryHandler.UserHasWritePermissions(extractToFolder))
                {
                    errorStr = "User has no write permissions in directory: " + extractToFolder;
                    return false;
                }

                string errorMessage;
                // ZipFileHandler reports its own failure through an out message, which is appended
                // after the archive name in errorStr.
                if (!ZipFileHandler.Unzip(uifFileName, extractToFolder, out errorMessage))
                {
                    errorStr = "Error occurred when unzipping " + uifFileName + ", " + errorMessage;
                    return false;
                }

                // Deletion comes only after Unzip has reported success, so any failed or thrown
                // extraction leaves the source archive in place.
                if (deleteUifFileAfterExtract)
                {
                    File.Delete(uifFileName);

                    // File.Delete does not throw for a file that is already gone. This existence
                    // check is therefore what catches a file that stayed in place, while a locked
                    // or read-only file makes Delete throw into the catch below.
                    if (File.Exists(uifFileName))
                    {
                        errorStr = "Error, could not delete file " + uifFileName + ", " + errorMessage;
                        return false;
                    }
                }

            }

            catch (Exception ex)
            {
                // ToString is used instead of Message, so the caller receives the exception type
                // and stack trace as well as the message.
                errorStr = "Error occurred " + ex.ToString();
                return false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Builds a new dataset and appends a copy of every package row from each input, in list
        /// order, with that row's file and registry condition rows linked to the copy. Null columns
        /// get the same defaults the private Read uses: empty strings, 0 for wait times and false
        /// for flags. The loop itself does no de-duplication, and it does not read the inputs'
        /// certificate tables. A null list gives an empty dataset, and the caller disposes the
        /// result.
        /// </summary>
        public static InstallationPackageInfo MergeInstallationPackageInfos(List<InstallationPackageInfo> infos)
        {
            var mergedInstallationPackageInfo = new InstallationPackageInfo();

            if (infos != null)
            {
                foreach (var info in infos)
                {
                    // Rows come straight from the InstallationPackage table; each row's conditions
                    // are reached later through its child relations, not by scanning the condition
                    // tables.
                    foreach (InstallationPackageInfo.InstallationPackageRow packageRow in info.InstallationPackage.Rows)
                    {
                        // Handle the data:

                        string strRtuVersionToCompare = string.Empty;
                        if (!packageRow.IsRtuVersionToCompareNull())
                        {
                            strRtuVersionToCompare = packageRow.RtuVersionToCompare;
                        }

                        string strVersion = string.Empty;
                        if (!packageRow.IsVersionNull())
                        {
                            strVersion = packageRow.Version;
                        }

                        string strRtuVersionComparison = string.Empty;
                        if (!packageRow.IsRtuVersionComparisonNull())
                        {
                            strRtuVersionComparison = packageRow.RtuVersionComparison;
                        }

                        string strPackageDependencies = string.Empty;
                        if (!packageRow.IsPackageDependenciesNull())
                        {
                            strPackageDependencies = packageRow.PackageDependencies;
                        }

                        bool runAsGuiProcess = false;
                        if (!packageRow.IsRunAsGuiProcessNull())
                        {
                            runAsGuiProcess = packageRow.RunAsGuiProcess;
                        }

                        // Unlike the other flags, a missing WaitForWuProcesses value means true,
                        // as in the private Read, so a copied row keeps the value it would have
                        // after reading.
                        bool waitForWuProcesses = true;
                        if (!packageRow.IsWaitForWuProcessesNull())
                        {
                            waitForWuProcesses = packageRow.WaitForWuProcesses;
                        }

                        bool rebootExpected = false;
                        if (!packageRow.IsRebootExpectedNull())
                        {
                            rebootExpected = packageRow.RebootExpected;
                        }

                        string strInstallerFileName = string.Empty;
                        if (!packageRow.IsInstallerFileNameNull())
                        {
                            strInstallerFileName = packageRow.InstallerFileName;
                        }

                        string strInstallArguments = string.Empty;
                        if (!packageRow.IsInstallArgumentsNull())
                        {
                            strInstallArguments = packageRow.InstallArguments;
                        }

                        int maxInstallWaitTime = 0;
                        if (!packageRow.IsMaxInstallWaitTimeNull())
                        {
                            maxInstallWaitTime = packageRow.MaxInstallWaitTime;
                        }

                        bool supportDowngrade = false;
                        if (!packageRow.IsSupportDowngradeNull())
                        {
                            supportDowngrade = packageRow.SupportDowngrade;
                        }

                        string uninstallCmd = string.Empty;
                        if (!packageRow.IsUninstallCommandNull())
                        {
                            uninstallCmd = packageRow.UninstallCommand;
                        }

                        string strUninstallArguments = string.Empty;
                        if (!packageRow.IsUninstallArgumentsNull())
                        {
                            strUninstallArguments = packageRow.UninstallArguments;
                        }

                        int maxUninstallWaitTime = 0;
                        if (!packageRow.IsMaxUninstallWaitTimeNull())
                        {
                            maxUninstallWaitTime = packageRow.MaxUninstallWaitTime;
                        }

                        string packageFileName = string.Empty;
                        if (!packageRow.IsPackageFileNameNull())
                        {
                            packageFileName = packageRow.PackageFileName;
                        }

                        string productKey = string.Empty;
                        if (!packageRow.IsProductKeyNull())
                        {
                            productKey = packageRow.ProductKey;
                        }

                        string wixUpgradeCode = string.Empty;
                        if (!packageRow.IsUpgradeCodeNull())
                        {
                            wixUpgradeCode = packageRow.UpgradeCode;
                        }

                        string oldProductKeys = string.Empty;
                        if (!packageRow.IsOldProductKeysNull())
                        {
                            oldProductKeys = packageRow.OldProductKeys;
                        }

                        string integrityCheckFileName = string.Empty;
                        if (!packageRow.IsIntegrityCheckFileNull())
                        {
                            integrityCheckFileName = packageRow.IntegrityCheckFile;
                        }

                        string integrityCheckPaths = string.Empty;
                        if (!packageRow.IsIntegrityCheckPathsNull())
                        {
                            integrityCheckPaths = packageRow.IntegrityCheckPaths;
                        }

                        string commitId = string.Empty;
                        if (!packageRow.IsCommitIdNull())
                        {
                            commitId = packageRow.CommitId;
                        }

                        string description = string.Empty;
                        if (!packageRow.IsDescriptionNull())
                        {
                            description = packageRow.Description;
                        }

                        int maxDownloadWaitTime = 0;
                        if (!packageRow.IsMaxDownloadWaitTimeNull())
                        {
                            maxDownloadWaitTime = packageRow.MaxDownloadWaitTime;
                        }

                        string strPackageIntegrityCheckFileName = string.Empty;
                        if (!packageRow.IsPackageIntegrityCheckFileNameNull())
                        {
                            strPackageIntegrityCheckFileName = packageRow.PackageIntegrityCheckFileName;
                        }

                        string packageType = string.Empty;
                        if (!packageRow.IsPackageTypeNull())
                        {
                            packageType = packageRow.PackageType;
                        }

                        string encryptedHash = string.Empty;
                        if (!packageRow.IsEncryptedHashNull())
                        {
                            encryptedHash = packageRow.EncryptedHash;
                        }

                        // Add the data to the merged dataset:
                        var newInstallationPackageRow = mergedInstallationPackageInfo.InstallationPackage.AddInstallationPackageRow(
                                                                                                packageRow.PackageName,
                                                                                                packageFileName,
                                                                                                productKey,
                                                                                                strVersion,
                                                                                                strInstallerFileName,
                                                                                                strInstallArguments,
                                                                                                strUninstallArguments,
                                                                                                oldProductKeys,
                                                                                                uninstallCmd,
                                                                                                maxInstallWaitTime,
                                                                                                maxUninstallWaitTime,
                                                                                                supportDowngrade,
                                                                                                integrityCheckFileName,
                                                                                                integrityCheckPaths,
                                                                                                strRtuVersionComparison,
                                                                                                strRtuVersionToCompare,
                                                                                                strPackageDependencies,
                                                                                                runAsGuiProcess,
                                                                                                rebootExpected,
                                                                                                description,
                                                                                                maxDownloadWaitTime,
                                                                                                strPackageIntegrityCheckFileName,
                                                                                                packageType,
                                                                                                encryptedHash,
                                                                                                commitId,
                                                                                                waitForWuProcesses,
                                                                                                wixUpgradeCode
                                                                                                );

                        // The conditions are copied only after AddInstallationPackageRow has run,
                        // because each copied condition row needs newInstallationPackageRow as its
                        // parent.
                        HandleFileConditions(packageRow, mergedInstallationPackageInfo, newInstallationPackageRow);
                        HandleRegistryConditions(packageRow, mergedInstallationPackageInfo, newInstallationPackageRow);
                    }
                }
            }

            return mergedInstallationPackageInfo;
        }

        /// <summary>
        /// Reads package XML from an open stream. Because a stream has no location, packagePath is
        /// the folder that each package file name is combined with. Exceptions from ReadXml reach
        /// the caller, while errors during package building are logged by the private Read and
        /// result in a shorter list. A null packagePath makes Path.Combine throw on the first row,
        /// so the list is then empty.
        /// </summary>
        public static List<InstallationPackageData> Read(Stream fileStream, string packagePath)
        {
            var installationPackageInfo = new InstallationPackageInfo();
            installationPackageInfo.ReadXml(fileStream);

            var result = Read(installationPackageInfo, packagePath);

            // Disposed only after the private Read has copied every column it uses out of the rows
            // into the returned objects.
            installationPackageInfo.Dispose();

            return result;
        }

        /// <summary>
        /// Reads a package XML file and resolves package file names against the folder that holds
        /// the XML. A failure to load the file is logged and gives an empty list instead of an
        /// exception. The dataset is disposed on each of the three return paths.
        /// </summary>
        public static List<InstallationPackageData> Read(string fileName)
        {
            string installationPackagePath;
            var installationPackageInfo = new InstallationPackageInfo();

            try
            {
                // Both calls sit inside the try, so a malformed path and a missing or malformed
                // file are handled alike: logged with the file name and turned into an empty list.
                installationPackagePath = Path.GetDirectoryName(fileName);
                installationPackageInfo.ReadXml(fileName);
            }
            catch (Exception ex)
            {
                Log.Error("ERROR: Failed to read installation packages file: " + fileName + ". " + ex.Message);

                installationPackageInfo.Dispose();

                return new List<InstallationPackageData>();
            }

            // GetDirectoryName can return null, for example for a root path. This guard keeps a
            // null folder away from Path.Combine in the private Read.
            if (installationPackagePath == null)
            {
                Log.Error("Invalid package path (null).");

                installationPackageInfo.Dispose();

                return new List<InstallationPackageData>();
            }

            var result = Read(installationPackageInfo, installationPackagePath);

            installationPackageInfo.Dispose();

            return result;
        }

        /// <summary>
        /// Builds a fresh dataset from the list and saves it as XML under fileName, replacing any
        /// existing file. Each package becomes one package row with child file and registry
        /// condition rows. Enum values are stored by name through ToString, and the Parse helpers
        /// read them back ignoring case. A null list returns before anything is written, while an
        /// empty list writes a file with no package rows.
        /// </summary>
        public static void Write(string fileName, List<InstallationPackageData> info)
        {
            if (info == null)
                return;

            var installationPackageInfo = new InstallationPackageInfo();

            foreach (InstallationPackageData installationPackage in info)
            {
                string rtuVersionComparison;
                string rtuVersionToCompare;

                // A comparison of Unknown writes empty strings for both fields, so the version to
                // compare is dropped even if it is set. A null RtuVersionToCompare is left out.
                if (installationPackage.RtuVersionComparison != ConditionTypes.InstallationPackageRtuVersionComparison.Unknown)
                {
                    rtuVersionComparison = installationPackage.RtuVersionComparison.ToString();
                    rtuVersionToCompare = installationPackage.RtuVersionToCompare?.ToString();
                }
                else
                {
                    rtuVersionComparison = string.Empty;
                    rtuVersionToCompare = string.Empty;
                }

                string packageType;
                // Unknown is stored as an empty string, which ParsePackageType maps back to
                // Unknown, so the value survives a write followed by a read.
                ConditionTypes.PackageType value = installationPackage.PackageType;
                if (value != ConditionTypes.PackageType.Unknown)
                {
                    packageType = value.ToString();
                }
                else
                {
                    packageType = string.Empty;
                }

                // Version.ToString prints only the components a version has. Versions that came
                // through ReadVersion always have four, so 1.2 read from a file is written back as
                // 1.2.0.0. A null version is passed on as null.
                var installationPackageRow = installationPackageInfo.InstallationPackage
                                            .AddInstallationPackageRow(
                                                installationPackage.PackageName,
                                                installationPackage.PackageFileName,
                                                installationPackage.ProductKey,
                                                installationPackage.Version?.ToString(),
                                                installationPackage.InstallerFileName,
                                                installationPackage.InstallArguments,
                                                installationPackage.UninstallArguments,
                                                installationPackage.OldProductKeys,
                                                installationPackage.UninstallCommand,
                                                installationPackage.MaxInstallWaitTime,
                                                installationPackage.MaxUninstallWaitTime,
                                                installationPackage.SupportDowngrade,
                                                installationPackage.IntegrityCheckFile,
                                                installationPackage.IntegrityCheckPaths,
                                                rtuVersionComparison,
                                                rtuVersionToCompare,
                                                installationPackage.PackageDependencies,
                                                installationPackage.RunAsGuiProcess,
                                                installationPackage.RebootExpected,
                                                installationPackage.Description,
                                                installationPackage.MaxDownloadWaitTime,
                                                installationPackage.PackageIntegrityCheckFileName,
                                                packageType,
                                                installationPackage.EncryptedHash,
                                                installationPackage.CommitId,
                                                installationPackage.WaitForWuProcesses,
                                                installationPackage.UpgradeCode
                                            );

                // Comparison, Condition and ConditionType are written by enum name; the file name,
                // value to compare, value type and descriptions pass through unchanged.
                foreach (FileCondition condition in installationPackage.GetFileConditions())
                {
                    installationPackageInfo.FileCondition
                                            .AddFileConditionRow(
                                                installationPackageRow,
                                                condition.Comparison.ToString(),
                                                condition.Condition.ToString(),
                                                condition.FileName,
                                                condition.ValueToCompare,
                                                condition.ValueType,
                                                condition.Description,
                                                condition.ConditionType.ToString(),
                                                condition.ConditionTypeDescription
                                            );
                }

                // RegistryView is written by name, for example Registry64. On reading,
                // ParseRegistryView turns an empty or unrecognised name back into Default.
                foreach (RegistryCondition condition in installationPackage.GetRegistryConditions())
                {
                    installationPackageInfo.RegistryCondition
                                            .AddRegistryConditionRow(
                                                installationPackageRow,
                                                condition.Comparison.ToString(),
                                                condition.Condition.ToString(),
                                                condition.KeyFullName,
                                                condition.ValueName,
                                                condition.ValueToCompare,
                                                condition.RegistryView.ToString(),
                                                condition.ValueType,
                                                condition.Description,
                                                condition.ConditionType.ToString(),
                                                condition.ConditionTypeDescription
                                             );
                }

                // Every package adds its own certificate row, but Read uses only the first one.
                // Any certificates after the first are lost when the file is read back. A package
                // without a CertificateInfo, as read from a file with no certificate, adds none.
                if (installationPackage.CertificateInfo == null)
                {
                    continue;
                }

                // AddCertificateRow takes PEM, subject, issuer, while the CertificateInfo
                // constructor in ReadCertificateInfo takes issuer, PEM, subject. A change to
                // either call must keep the fields matched by name, not by position.
                var certificateRow = installationPackageInfo.Certificate
                                            .AddCertificateRow(
                                                installationPackage.CertificateInfo.Pem,
                                                installationPackage.CertificateInfo.Subject,
                                                installationPackage.CertificateInfo.Issuer
                                                );

                // Extra certificates become child rows of this package's certificate row, which is
                // how ReadCertificateInfo finds them again through GetExtraCertificateRows.
                foreach (var extraCertificateInfo in installationPackage.CertificateInfo.GetExtraCertificateInfos())
                {
                    installationPackageInfo.ExtraCertificate
                                           .AddExtraCertificateRow(
                                               certificateRow,
                                               extraCertificateInfo.Pem,
                                               extraCertificateInfo.Subject,
                                               extraCertificateInfo.Issuer
                                               );
                }
            }

            // WriteXml is called once, after all packages have been added, so an exception part
            // way through the list leaves the file on disk untouched.
            installationPackageInfo.WriteXml(fileName);

            installationPackageInfo.Dispose();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Copies each registry condition row under packageRow into the merged dataset as a child
        /// of installationPackageRow. Values stay as strings and are not parsed, so unrecognised
        /// enum names are carried over unchanged. Null columns become empty strings.
        /// </summary>
        private static void HandleRegistryConditions(DataSets.InstallationPackageInfo.InstallationPackageRow packageRow, DataSets.InstallationPackageInfo mergedInstallationPackageInfo, DataSets.InstallationPackageInfo.InstallationPackageRow installationPackageRow)
        {
            foreach (var conditionRow in packageRow.GetRegistryConditionRows())
            {
                string type = string.Empty;
                if (!conditionRow.IsValueTypeNull())
                {
                    type = conditionRow.ValueType;
                }

                string description = string.Empty;
                if (!conditionRow.IsDescriptionNull())
                {
                    description = conditionRow.Description;
                }

                string comparison = string.Empty;
                if (!conditionRow.IsComparisonNull())
                {
                    comparison = conditionRow.Comparison;
                }

                string condition = string.Empty;
                if (!conditionRow.IsConditionNull())
                {
                    condition = conditionRow.Condition;
                }

                string keyName = string.Empty;
                if (!conditionRow.IsKeyNameNull())
                {
                    keyName = conditionRow.KeyName;
                }

                string valueName = string.Empty;
                if (!conditionRow.IsValueNameNull())
                {
                    valueName = conditionRow.ValueName;
                }

                string valueToCompare = string.Empty;
                if (!conditionRow.IsValueToCompareNull())
                {
                    valueToCompare = conditionRow.ValueToCompare;
                }

                string registryView = string.Empty;
                if (!conditionRow.IsRegistryViewNull())
                {
                    registryView = conditionRow.RegistryView;
                }

                string conditionType = string.Empty;
                if (!conditionRow.IsConditionTypeNull())
                {
                    conditionType = conditionRow.ConditionType;
                }

                string conditionTypeDescription = string.Empty;
                if (!conditionRow.IsConditionTypeDescriptionNull())
                {
                    conditionTypeDescription = conditionRow.ConditionTypeDescription;
                }

                // The argument order is comparison, condition, key, value name, value to compare,
                // view, type, description, condition type, condition type description. This
                // matches the call in Write, not the order in which the columns are read above.
                mergedInstallationPackageInfo.RegistryCondition
                                            .AddRegistryConditionRow(
                                                installationPackageRow,
                                                comparison,
                                                condition,
                                                keyName,
                                                valueName,
                                                valueToCompare,
                                                registryView,
                                                type,
                                                description,
                                                conditionType,
                                                conditionTypeDescription
                                             );
            }
        }

        /// <summary>
        /// Does the same copy as HandleRegistryConditions, but for file condition rows. Strings are
        /// copied without parsing, nulls become empty strings, and each new row is linked to
        /// installationPackageRow.
        /// </summary>
        private static void HandleFileConditions(DataSets.InstallationPackageInfo.InstallationPackageRow packageRow, DataSets.InstallationPackageInfo mergedInstallationPackageInfo, DataSets.InstallationPackageInfo.InstallationPackageRow installationPackageRow)
        {
            foreach (var conditionRow in packageRow.GetFileConditionRows())
            {
                string type = string.Empty;
                if (!conditionRow.IsValueTypeNull())
                {
                    type = conditionRow.ValueType;
                }

                string description = string.Empty;
                if (!conditionRow.IsDescriptionNull())
                {
                    description = conditionRow.Description;
                }

                string comparison = string.Empty;
                if (!conditionRow.IsComparisonNull())
                {
                    comparison = conditionRow.Comparison;
                }

                string condition = string.Empty;
                if (!conditionRow.IsConditionNull())
                {
                    condition = conditionRow.Condition;
                }

                string fileName = string.Empty;
                if (!conditionRow.IsFileNameNull())
                {
                    fileName = conditionRow.FileName;
                }

                string valueToCompare = string.Empty;
                if (!conditionRow.IsValueToCompareNull())
                {
                    valueToCompare = conditionRow.ValueToCompare;
                }

                string conditionType = string.Empty;
                if (!conditionRow.IsConditionTypeNull())
                {
                    conditionType = conditionRow.ConditionType;
                }

                string conditionTypeDescription = string.Empty;
                if (!conditionRow.IsConditionTypeDescriptionNull())
                {
                    conditionTypeDescription = conditionRow.ConditionTypeDescription;
                }

                mergedInstallationPackageInfo.FileCondition
                                            .AddFileConditionRow(
                                                installationPackageRow,
                                                comparison,
                                                condition,
                                                fileName,
                                                valueToCompare,
                                                type,
                                                description,
                                                conditionType,
                                                conditionTypeDescription
                                            );
            }
        }

        /// <summary>
        /// Turns each package row, in table order, into an InstallationPackageData with its
        /// conditions and a certificate built from the file's first certificate row. Null columns
        /// get defaults. Enum columns that are null, empty or unrecognised become Unknown, or
        /// Undefined for condition types and Default for registry views. The caller still owns and
        /// disposes the dataset.
        /// </summary>
        private static List<InstallationPackageData> Read(InstallationPackageInfo installationPackageInfo, string installationPackagePath)
        {
            var installationPackages = new List<InstallationPackageData>();

            // The file's certificate is read before the loop for the first package row, and each
            // later row reads its own copy. An exception in the loop is logged, and the caller gets
            // the packages built up to the failing row.
            CertificateInfo certificateInfo = ReadCertificateInfo(installationPackageInfo);
            // Declared outside the try so that the catch can tell whether the last package built
            // was already added to the list.
            InstallationPackageData data = null;

            try
            {
                // A file with no package rows skips the loop, and the finally block then disposes
                // the certificate read above.
                foreach (DataSets.InstallationPackageInfo.InstallationPackageRow packageRow in installationPackageInfo.InstallationPackage.Rows)
                {
                    // RtuVersionToCompare keeps only the components written in the file, while
                    // Version is padded to four. For 1.2, the first stays 1.2 with Build and
                    // Revision of -1, and the second becomes 1.2.0.0.
                    Version rtuVersionToCompare = ReadRtuVersionToCompare(packageRow);
                    Version version = ReadVersion(packageRow);

                    // A null comparison and one that cannot be parsed both end as Unknown, which
                    // Write later stores as empty strings in both RTU columns.
                    ConditionTypes.InstallationPackageRtuVersionComparison rtuVersionComparison = ConditionTypes.InstallationPackageRtuVersionComparison.Unknown;
                    if (!packageRow.IsRtuVersionComparisonNull())
                    {
                        rtuVersionComparison = ParseRtuVersionComparison(packageRow.RtuVersionComparison);
                    }

                    string packageDependencies = string.Empty;
                    if (!packageRow.IsPackageDependenciesNull())
                    {
                        packageDependencies = packageRow.PackageDependencies;
                    }

                    bool runAsGuiProcess = false;
                    if (!packageRow.IsRunAsGuiProcessNull())
                    {
                        runAsGuiProcess = packageRow.RunAsGuiProcess;
                    }

                    bool waitForWuProcesses = true;
                    if (!packageRow.IsWaitForWuProcessesNull())
                    {
                        waitForWuProcesses = packageRow.WaitForWuProcesses;
                    }

                    bool rebootExpected = false;
                    if (!packageRow.IsRebootExpectedNull())
                    {
                        rebootExpected = packageRow.RebootExpected;
                    }

                    string installerFileName = string.Empty;
                    if (!packageRow.IsInstallerFileNameNull())
                    {
                        installerFileName = packageRow.InstallerFileName;
                    }

                    string installArguments = string.Empty;
                    if (!packageRow.IsInstallArgumentsNull())
                    {
                        installArguments = packageRow.InstallArguments;
                    }

                    int maxInstallWaitTime = 0;
                    if (!packageRow.IsMaxInstallWaitTimeNull())
                    {
                        maxInstallWaitTime = packageRow.MaxInstallWaitTime;
                    }

                    bool supportDowngrade = false;
                    if (!packageRow.IsSupportDowngradeNull())
                    {
                        supportDowngrade = packageRow.SupportDowngrade;
                    }

                    string uninstallCommand = string.Empty;
                    if (!packageRow.IsUninstallCommandNull())
                    {
                        uninstallCommand = packageRow.UninstallCommand;
                    }

                    string strUninstallArguments = string.Empty;
                    if (!packageRow.IsUninstallArgumentsNull())
                    {
                        strUninstallArguments = packageRow.UninstallArguments;
                    }

                    int maxUninstallWaitTime = 0;
                    if (!packageRow.IsMaxUninstallWaitTimeNull())
                    {
                        maxUninstallWaitTime = packageRow.MaxUninstallWaitTime;
                    }

                    string packageFileName = string.Empty;
                    if (!packageRow.IsPackageFileNameNull())
                    {
                        packageFileName = packageRow.PackageFileName;
                    }

                    string productKey = string.Empty;
                    if (!packageRow.IsProductKeyNull())
                    {
                        productKey = packageRow.ProductKey;
                    }

                    string upgradeCode = string.Empty;
                    if (!packageRow.IsUpgradeCodeNull())
                    {
                        upgradeCode = packageRow.UpgradeCode;
                    }

                    string oldProductKeys = string.Empty;
                    if (!packageRow.IsOldProductKeysNull())
                    {
                        oldProductKeys = packageRow.OldProductKeys;
                    }

                    string integrityCheckFileName = string.Empty;
                    if (!packageRow.IsIntegrityCheckFileNull())
                    {
                        integrityCheckFileName = packageRow.IntegrityCheckFile;
                    }

                    string integrityCheckPaths = string.Empty;

                    if (!packageRow.IsIntegrityCheckPathsNull())
                    {
                        integrityCheckPaths = packageRow.IntegrityCheckPaths;
                    }

                    string commitId = string.Empty;
                    if (!packageRow.IsCommitIdNull())
                    {
                        commitId = packageRow.CommitId;
                    }

                    string packageIntegrityCheckFileName = string.Empty;
                    if (!packageRow.IsPackageIntegrityCheckFileNameNull())
                    {
                        packageIntegrityCheckFileName = packageRow.PackageIntegrityCheckFileName;
                    }

                    string description = string.Empty;
                    if (!packageRow.IsDescriptionNull())
                    {
                        description = packageRow.Description;
                    }

                    int maxDownloadWaitTime = 0;
                    if (!packageRow.IsMaxDownloadWaitTimeNull())
                    {
                        maxDownloadWaitTime = packageRow.MaxDownloadWaitTime;
                    }


                    // ParsePackageType also returns Unknown for an empty string, which is what
                    // Write stores for Unknown.
                    ConditionTypes.PackageType packageType = ConditionTypes.PackageType.Unknown;
     
                    if (!packageRow.IsPackageTypeNull())
                    {
                        packageType = ParsePackageType(packageRow.PackageType);
                    }

                    string encryptedHash = string.Empty;
                    if (!packageRow.IsEncryptedHashNull())
                    {
                        encryptedHash = packageRow.EncryptedHash;
                    }

                    // The first row receives the certificate read before the loop. For each later
                    // row certificateInfo is null, so ReadCertificateInfo builds a separate object
                    // from the same certificate row. When the file has a certificate, no two
                    // packages share one instance.
                    data = new InstallationPackageData(
                                                packageRow.PackageName,
                                                packageFileName,
                                                productKey,
                                                version,
                                                installerFileName,
                                                installArguments,
                                                strUninstallArguments,
                                                oldProductKeys,
                                                uninstallCommand,
                                                maxInstallWaitTime,
                                                maxUninstallWaitTime,
                                                supportDowngrade,
                                                integrityCheckFileName,
                                                integrityCheckPaths,
                                                rtuVersionComparison,
                                                rtuVersionToCompare,
                                                packageDependencies,
                                                runAsGuiProcess,
                                                rebootExpected,
                                                description,
                                                maxDownloadWaitTime,
                                                packageIntegrityCheckFileName,
                                                packageType,
                                                encryptedHash,
                                                certificateInfo ?? ReadCertificateInfo(installationPackageInfo),
                                                commitId,
                                                waitForWuProcesses,
                                                upgradeCode);

                    // Ownership of the certificate read first passes to the first package built.
                    // Clearing the local keeps the finally block from disposing it, and later rows
                    // read their own copy.
                    certificateInfo = null;

                    // Path.Combine places the package file name under the XML's folder: C:\pkgs
                    // with app.msi gives C:\pkgs\app.msi. An empty name yields the folder itself,
                    // and a rooted name replaces the folder.
                    data.PackageFileFullName = Path.Combine(installationPackagePath, packageFileName);

                    // Conditions are attached after the object exists but before it is added to
                    // the list. An exception here leaves data outside the list, where the catch
                    // disposes it.
                    ReadFileConditions(packageRow, data);
                    ReadRegistryConditions(packageRow, data);

                    installationPackages.Add(data);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ERROR: Failed to read installation package. " + ex.Message);

                // Only a package whose reading failed before it was added is disposed here.
                // Packages already added to the list are returned as they are.
                if (!installationPackages.Contains(data))
                {
                    data?.Dispose();
                }
            }
            finally
            {
                // This is non-null only when no package took ownership, meaning the table had no
                // rows or the first row failed before its package was built.
                certificateInfo?.Dispose();
            }

            return installationPackages;
        }

        /// <summary>
        /// Builds a CertificateInfo from the first row of the Certificate table and adds that row's
        /// ExtraCertificate child rows as extra certificates. Only the first row is used, because
        /// both success and failure break out of the loop. A failure disposes the partly built
        /// object and returns null, as does an empty table, so the packages then have no
        /// certificate.
        /// </summary>
        private static CertificateInfo ReadCertificateInfo(InstallationPackageInfo installationPackageInfo)
        {
            CertificateInfo certificateInfo = null;

            foreach (DataSets.InstallationPackageInfo.CertificateRow certificateRow in installationPackageInfo.Certificate.Rows)
            {
                try
                {
                    certificateInfo = new CertificateInfo(
                                    certificateRow.Issuer,
                                    certificateRow.Pem,
                                    certificateRow.Subject
                                    );
                    
                    foreach (DataSets.InstallationPackageInfo.ExtraCertificateRow extraCertificateRow in certificateRow.GetExtraCertificateRows())
                    {
                        certificateInfo.AddExtraCertificateInfo(
                                extraCertificateRow.Issuer,
                                extraCertificateRow.Pem,
                                extraCertificateRow.Subject
                                );
                    }

                    break;
                }
                catch (Exception)
                {
                    certificateInfo?.Dispose();
                    certificateInfo = null;
                    break;
                }
            }

            return certificateInfo;
        }

        /// <summary>
        /// Parses the RTU version exactly as written, with no padding: 3.1 stays 3.1, with Build
        /// and Revision of -1. A missing column, or text that Version.TryParse rejects such as a
        /// lone 3 or text with letters, gives null.
        /// </summary>
        private static Version ReadRtuVersionToCompare(DataSets.InstallationPackageInfo.InstallationPackageRow packageRow)
        {
            Version retVal = null;

            if (!packageRow.IsRtuVersionToCompareNull())
            {
                if (Version.TryParse(packageRow.RtuVersionToCompare, out Version version))
                {
                    retVal = version;
                }
            }

            return retVal;
        }

        private static Version ReadVersion(DataSets.InstallationPackageInfo.InstallationPackageRow packageRow)
        {
            Version retVal = null;

            if (!packageRow.IsVersionNull())
            {
                if (Version.TryParse(packageRow.Version, out Version version))
                {
                    // The four-part Version constructor below rejects negative parts, so each -1
                    // from an unspecified component is changed to 0 first.
                    int major = version.Major < 0 ? 0 : version.Major;
                    int minor = version.Minor < 0 ? 0 : version.Minor;
                    int build = version.Build < 0 ? 0 : version.Build;
                    int revision = version.Revision < 0 ? 0 : version.Revision;

                    retVal = new Version(major, minor, build, revision);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Converts each registry condition row of packageRow, in row order, into a
        /// RegistryCondition and adds it to data. Null columns become empty strings, which the
        /// Parse helpers turn into Unknown, Undefined or Default. A condition is therefore still
        /// built when its enum columns are missing or misspelt.
        /// </summary>
        private static void ReadRegistryConditions(DataSets.InstallationPackageInfo.InstallationPackageRow packageRow, InstallationPackageData data)
        {

            foreach (DataSets.InstallationPackageInfo.RegistryConditionRow condition in packageRow.GetRegistryConditionRows())
            {
                string type = string.Empty;
                if (!condition.IsValueTypeNull())
                {
                    type = condition.ValueType;
                }

                string description = string.Empty;
                if (!condition.IsDescriptionNull())
                {
                    description = condition.Description;
                }

                string comparison = string.Empty;
                if (!condition.IsComparisonNull())
                {
                    comparison = condition.Comparison;
                }

                string conditionValue = string.Empty;
                if (!condition.IsConditionNull())
                {
                    conditionValue = condition.Condition;
                }

                string keyName = string.Empty;
                if (!condition.IsKeyNameNull())
                {
                    keyName = condition.KeyName;
                }

                string valueName = string.Empty;
                if (!condition.IsValueNameNull())
                {
                    valueName = condition.ValueName;
                }

                string valueToCompare = string.Empty;
                if (!condition.IsValueToCompareNull())
                {
                    valueToCompare = condition.ValueToCompare;
                }

                string registryView = string.Empty;
                if (!condition.IsRegistryViewNull())
                {
                    registryView = condition.RegistryView;
                }

                string conditionType = string.Empty;
                if (!condition.IsConditionTypeNull())
                {
                    conditionType = condition.ConditionType;
                }

                string conditionTypeDescription = string.Empty;
                if (!condition.IsConditionTypeDescriptionNull())
                {
                    conditionTypeDescription = condition.ConditionTypeDescription;
                }

                // Four columns are parsed into enums here; the key name, value name, value to
                // compare, value type and both descriptions stay as text.
                RegistryCondition registryCondition = new RegistryCondition(
                                                                    ParseRegistryComparison(comparison),
                                                                    ParseRegistryCondition(conditionValue),
                                                                    keyName,
                                                                    valueName,
                                                                    valueToCompare,
                                                                    ParseRegistryView(registryView),
                                                                    type,
                                                                    description,
                                                                    ParseRegistryConditionType(conditionType),
                                                                    conditionTypeDescription
                                                                );


                data.AddRegistryCondition(registryCondition);

            }
        }

        /// <summary>
        /// Does the same conversion as ReadRegistryConditions, but for file condition rows.
        /// Comparison, condition and condition type are parsed, while the file name, value to
        /// compare, value type and descriptions stay as text.
        /// </summary>
        private static void ReadFileConditions(DataSets.InstallationPackageInfo.InstallationPackageRow packageRow, InstallationPackageData data)
        {
            foreach (DataSets.InstallationPackageInfo.FileConditionRow condition in packageRow.GetFileConditionRows())
            {
                string type = string.Empty;
                if (!condition.IsValueTypeNull())
                {
                    type = condition.ValueType;
                }

                string description = string.Empty;
                if (!condition.IsDescriptionNull())
                {
                    description = condition.Description;
                }

                string comparison = string.Empty;
                if (!condition.IsComparisonNull())
                {
                    comparison = condition.Comparison;
                }

                string conditionValue = string.Empty;
                if (!condition.IsConditionNull())
                {
                    conditionValue = condition.Condition;
                }

                string fileName = string.Empty;
                if (!condition.IsFileNameNull())
                {
                    fileName = condition.FileName;
                }

                string valueToCompare = string.Empty;
                if (!condition.IsValueToCompareNull())
                {
                    valueToCompare = condition.ValueToCompare;
                }

                string conditionType = string.Empty;
                if (!condition.IsConditionTypeNull())
                {
                    conditionType = condition.ConditionType;
                }

                string conditionTypeDescription = string.Empty;
                if (!condition.IsConditionTypeDescriptionNull())
                {
                    conditionTypeDescription = condition.ConditionTypeDescription;
                }

                FileCondition fileCondition = new FileCondition(
                       ParseFileComparison(comparison),
                       ParseFileCondition(conditionValue),
                       fileName,
                       valueToCompare,
                       type,
                       description,
                       ParseFileConditionType(conditionType),
                       conditionTypeDescription
                       );

                data.AddFileCondition(fileCondition);
            }
        }

        /// <summary>
        /// The Parse helpers from here on share one pattern. Null or empty text gives the fallback
        /// value. Otherwise Enum.TryParse is tried with ignoreCase set to true, and a failed parse
        /// is reset to the fallback, because TryParse leaves the enum's zero value in its out
        /// argument, which need not be the fallback. For a member named Equal, equal and EQUAL both
        /// parse to it, and abc gives Unknown. TryParse also accepts numeric text, so 7 becomes the
        /// value 7 even when no member has it.
        /// </summary>
        private static ConditionTypes.InstallationPackageRtuVersionComparison ParseRtuVersionComparison(string value)
        {
            ConditionTypes.InstallationPackageRtuVersionComparison retVal = ConditionTypes.InstallationPackageRtuVersionComparison.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.InstallationPackageRtuVersionComparison.Unknown;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Used for the PackageType column. Unknown is also the value that Write replaces with an
        /// empty string, so reading and writing agree.
        /// </summary>
        private static ConditionTypes.PackageType ParsePackageType(string value)
        {
            ConditionTypes.PackageType retVal = ConditionTypes.PackageType.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.PackageType.Unknown;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the registry Condition column, with Unknown as the fallback.
        /// </summary>
        private static ConditionTypes.InstallationPackageRegistryCondition ParseRegistryCondition(string value)
        {
            ConditionTypes.InstallationPackageRegistryCondition retVal = ConditionTypes.InstallationPackageRegistryCondition.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.InstallationPackageRegistryCondition.Unknown;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Falls back to Undefined rather than Unknown. ParseFileConditionType below behaves the
        /// same way for file conditions.
        /// </summary>
        private static ConditionTypes.ConditionType ParseRegistryConditionType(string value)
        {
            ConditionTypes.ConditionType retVal = ConditionTypes.ConditionType.Undefined;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.ConditionType.Undefined;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Accepts, in any letter case, the names Write produces with ToString, such as Registry32
        /// and Registry64; empty or unrecognised text falls back to Default.
        /// </summary>
        private static Microsoft.Win32.RegistryView ParseRegistryView(string value)
        {
            Microsoft.Win32.RegistryView retVal = Microsoft.Win32.RegistryView.Default;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = Microsoft.Win32.RegistryView.Default;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the registry Comparison column, with Unknown as the fallback, including for the
        /// empty string that a null column was turned into.
        /// </summary>
        private static ConditionTypes.InstallationPackageRegistryComparison ParseRegistryComparison(string value)
        {
            ConditionTypes.InstallationPackageRegistryComparison retVal = ConditionTypes.InstallationPackageRegistryComparison.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.InstallationPackageRegistryComparison.Unknown;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the file Condition column; text Write did not produce, such as a misspelt name,
        /// ends as Unknown.
        /// </summary>
        private static ConditionTypes.InstallationPackageFileCondition ParseFileCondition(string value)
        {
            ConditionTypes.InstallationPackageFileCondition retVal = ConditionTypes.InstallationPackageFileCondition.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.InstallationPackageFileCondition.Unknown;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses a file condition's ConditionType column, falling back to Undefined as the
        /// registry variant does.
        /// </summary>
        private static ConditionTypes.ConditionType ParseFileConditionType(string value)
        {
            ConditionTypes.ConditionType retVal = ConditionTypes.ConditionType.Undefined;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.ConditionType.Undefined;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the file Comparison column, with Unknown as the fallback for null, empty or
        /// unrecognised text.
        /// </summary>
        private static ConditionTypes.InstallationPackageFileComparison ParseFileComparison(string value)
        {
            ConditionTypes.InstallationPackageFileComparison retVal = ConditionTypes.InstallationPackageFileComparison.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (!Enum.TryParse(value, true, out retVal))
                {
                    retVal = ConditionTypes.InstallationPackageFileComparison.Unknown;
                }
            }

            return retVal;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Logger for this class, found through reflection: inside the static initializer
        /// GetCurrentMethod returns the type initializer, whose DeclaringType is this class. Both
        /// Read paths use it to report failures that they turn into empty or shorter lists.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
