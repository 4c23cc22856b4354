/*
 * Contracts for the installation library's services: file signature checks, installation reports,
 * machine and product queries, logging, MSI custom action property access, registry access, and
 * file integrity checking with search callbacks. They share the enums of this namespace and the
 * IntegrityCheck types such as CertificateInfo and CheckFilesResult. MSI-related members take the
 * installer handle as an IntPtr named hInstall, alongside optional custom action data file names.
 */
using System;
using System.Collections.Generic;


namespace Mimera.Common.Installation
{


/// <summary>
/// Only the two checks take a file path. The other properties and GetSignatureInformation have no
/// argument, so they report on state the implementation holds for File, and a check call is the
/// visible way to set that state.
/// </summary>
public interface IFileSignatureHandler
{
	bool IsFileSigned(string file);
	bool IsFileSignedWithTimeStamp(string file);
	string GetSignatureInformation(bool multiline);
	string File {get;}
	bool IsSigned {get;}
	bool IsDevelopmentSigned {get;}
	bool IsSignedWithTimeStamp {get;}
	bool IsSignedByTrustedCertificate {get;}
	string Product {get;}
	string Issuer {get;}
	string TimeStamp {get;}
	DateTime CreationDate {get;}
	DateTime ExpirationDate {get;}
	string Organization { get; }
	string OrganizationUnit { get; }
	string State { get; }
	string CommonName { get; }
	string CountryCode { get; }
	string Locality { get; }
}

public interface IInstallationReportHandler
{
	void Out(string logMessage);
	string InitializeReport(string reportFileDirectory, string productName, string existingReportFile);
	string CreateReportHeader(string installDir, string productName, string productVersion, string installationMode);
	/// <summary>
	/// Only the install directory, folder list and recursive flag are required. sort and
	/// sortOnFolder both default to true, and extraFilesToReport defaults to null when omitted.
	/// </summary>
	void CreateFileReport(string mInstallDir, string[] mFoldersToReport, bool recursive, bool sort = true, bool sortOnFolder = true, string[] extraFilesToReport = null);
	string GetInstallationReportFile(string reportFileDirectory);
	void ShowInstallationReportFile(string reportFileName);
	void ShowInstallationReport(string reportFileDirectory);
	string ReportFileFullName { get; }
}

/// <summary>
/// Combines read-only queries about the OS, .NET, installed products and certificates with actions
/// that change the machine. These actions include folder permissions, URL namespace reservations,
/// per-architecture crash dump setup and catalog-based DLL exception lists.
/// </summary>
public interface IInstallationUtilities
{
	ComputerType GetComputerType();
	void SetAccessPermissionToFolder(string path);
	string GetLocalUserEveryOne();
	string GetLocalBuiltInUsers();
	string AddNameSpaceReservation(string domain, string port, string path, bool useSecure, bool useSecureUrl);
	void CreateCrashDumpForX64(string programName, string dumpFolder, int dumpCount, int dumpType, string flags);
	void CreateCrashDumpForX86(string programName, string dumpFolder, int dumpCount, int dumpType, string flags);
	System.Reflection.Assembly GetCurrentAssemblyInfo();
	Version GetHighestVersionMicrosoftAspnetcoreAppName64();
	Version GetHighestVersionMicrosoftAspnetcoreAppName86();
	Version GetHighestVersionMicrosoftWindowsDesktopAppName64();
	Version GetHighestVersionMicrosoftWindowsDesktopAppName86();
	string GetInstalledInstalledDate(string productCode, bool logToFile);
	string GetInstalledInstallLocation(string productKey);
	string GetInstalledProductName(string productCode, bool logToFile);
	Version GetInstalledVersion(string productCode, bool logToFile);
	string GetInstallShieldInstallationLocation(Version requiredVersion);
	string GetISCmdBldFile(string installShieldInstallationLocation);
	int GetOsBuildNumber();
	int GetOsMajorVersion();
	int GetOsMinorVersion();
	string GetOsProductName();
	string GetProductCodeFromUpgradeCode(string upgradeCode);
	void RemoveFileAttribute(string file, System.IO.FileAttributes att);
	void RemoveReadOnlyAccessOnDesktopIniFiles();
	bool IsEmbeddedGeComputer();
	/// <summary>
	/// Fixed release numbers that a caller can compare with the value from GetDotNetReleaseNumber.
	/// </summary>
	int DotNetReleaseNumberFor462 { get; }
	int DotNetReleaseNumberFor472 { get; }
	int GetDotNetReleaseNumber();
	List<KeyValuePair<string, string>> GetInstalledDotnetVersions();
	/// <summary>
	/// The install method takes a full catalog path, while the uninstall method takes a catalog
	/// file name. Both report their outcome as a bool.
	/// </summary>
	bool InstallDllExceptionList(string catFileFullName);
	bool UninstallDllExceptionList(string catFileName);
	string GetNetFrameworkVersionsFromRegistry();
	/// <summary>
	/// With the defaults, the file must meet requireGESigned, no timestamp is needed, and
	/// development signatures are not accepted.
	/// </summary>
	bool CheckSignature(string fileToCheck, bool requireGESigned = true, bool requireTimestamp = false, bool acceptDevelopmentSigned = false);
	bool IsRebootRequired();
	void GenerateDefinitionFile(List<string> rootFolders, string fileName, bool useCheckSum, bool recursive, bool useEncryptedHash, List<string> excludeFileExtensions = null, IntegrityCheck.CertificateInfo certificateInfo = null);
	/// <summary>
	/// requiredSubjectContent defaults to a fixed common-name string. addIntermediateCertificates
	/// is true unless the caller passes false.
	/// </summary>
	IntegrityCheck.CertificateInfo GetCertificateInformationFromFile(string fileName, string password, bool addIntermediateCertificates = true, string requiredSubjectContent = "CN=Mimera Sweden AB");
	/// <summary>
	/// Defaults to the My store under LocalMachine, with the same intermediate-certificate and
	/// subject defaults as the file-based variant.
	/// </summary>
	IntegrityCheck.CertificateInfo GetCertificateInformationFromStore(System.Security.Cryptography.X509Certificates.StoreName storeName = System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation storeLocation = System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, bool addIntermediateCertificates = true, string requiredSubjectContent = "CN=Mimera Sweden AB");
	IntegrityCheck.CheckFilesResult CheckIntegrityFileToFolderContent(List<string> foldersToCompareTo, string integrityCheckFile, bool recursiveSearch, bool useEncryptedHash);
}

public interface ILog
{
	void Info(string str);
	void Debug(string str);
	void Error(string str);
}

public interface ILogFile
{
	void Log(string text);
}

/// <summary>
/// Unlike ILogFile, exposes the log's file name and can build a link to it.
/// </summary>
public interface ILogger
{
	void Log(string text);
	/// <summary>
	/// Returns an XNode, so the link can be inserted into an XDocument or XElement tree.
	/// </summary>
	System.Xml.Linq.XNode CreateHtmlLinkToLogfile(int cmdIndex);
	string FileName { get; }
}

/// <summary>
/// Property values can come from the installer through hInstall or from a custom action data file
/// whose name the caller passes. The MsiProcessOnly members are the variants that carry that name
/// in theirs.
/// </summary>
public interface IMsiHandler
{
	string GetTempFolderForInstallation();
	bool DeleteTempInstallationFolder(out string message);
	bool DeleteMsiPropertyFile(string mMsiCustomActionDataFileName);
	string GetMsiCustomActionDataFileName();
	int SetPropertyHlp(IntPtr hInstall, string property, string value, string msiCustomActionDataFileName);
	bool WritePropertyToFile(string property, string value, string mMsiCustomActionDataFileName);
	/// <summary>
	/// The value is passed by ref to receive the read result, and the bool reports the outcome.
	/// </summary>
	bool GetPropertyFromFile(string property, ref string value, string mMsiCustomActionDataFileName);
	void InitLogger(IntPtr hInstall, string logsFolder);
	void LogToMsiLogFile(IntPtr hInstall, string message);
	bool UseFilter { get; set; }
	/// <summary>
	/// defaultValue is empty and loggingType is ReadFromProperty unless the caller gives other
	/// values. The setters below share the same logging default.
	/// </summary>
	string MsiGetProperty(IntPtr hInstall, string propName, string defaultValue = "", LoggingType loggingType = LoggingType.ReadFromProperty);
	/// <summary>
	/// dataSourceFromFile tells the caller whether the returned value was taken from a file.
	/// </summary>
	string MsiGetPropertyFromMsiProcessOnly(IntPtr hInstall, string propName, out bool dataSourceFromFile);
	int MsiSetProperty(IntPtr hInstall, string propName, string propValue, LoggingType loggingType = LoggingType.ReadFromProperty);
	int MsiSetPropertyMsiProcessOnly(IntPtr hInstall, string property, string value);
	int MsiSetTargetPath(IntPtr hInstall, string propName, string propValue, LoggingType loggingType = LoggingType.ReadFromProperty);
	int WriteLogFile(IntPtr hInstall, string message);
	int WriteLogFile(IntPtr hInstall, string message, string version);
	List<MsiHelper.ComboBoxData> GetComboBoxData(IntPtr hInstall, string property, out string errorMessage);
	/// <summary>
	/// Takes a list of the same ComboBoxData type that GetComboBoxData returns, plus the value to
	/// select. Problems are reported through errorMessage together with the bool result.
	/// </summary>
	bool UpdateComboBoxTable(IntPtr hInstall, string property, string selectedPropertyValue, List<MsiHelper.ComboBoxData> comboBoxDataInPut, out string errorMessage);
	LoggingType GetLoggingTypeFromMsi(IntPtr hInstall);
	string GetValueFromMsiConfigFile(string key, string productName = "");
}

/// <summary>
/// A key is addressed as a TopRegistryKey hive plus a subkey path. Methods that take a RegistryView
/// default to RegistryView.Default, and overloads without one take no view argument.
/// </summary>
public interface IRegistryWorker
{
	bool CheckIfRegistryKeyValueExists(Microsoft.Win32.RegistryKey subKey, string subkeyName);
	bool DeleteRegistryKey(TopRegistryKey topKey, string subkey, bool includeAllSubkeys);
	bool DeleteRegistryKeyInView(TopRegistryKey topKey, string subkey, bool includeAllSubkeys,
	                             Microsoft.Win32.RegistryView registryView = Microsoft.Win32.RegistryView.Default);
	bool DeleteRegistryKeyValue(TopRegistryKey topkey, string subkey, string subkeyName);
	string ExportRegistryDataToFile(string exportRegisterFullFileName, string mRegisterPathToExport);
	string[] GetRegistryKeys(TopRegistryKey topKey, string subkey,
	                         Microsoft.Win32.RegistryView registryView = Microsoft.Win32.RegistryView.Default);
	string GetRegistryKeyValue(TopRegistryKey topKey, string subkey, string valueName);
	/// <summary>
	/// Returns a list, whereas GetRegistryKeyValue returns a single string for the same hive,
	/// subkey and value name.
	/// </summary>
	List<string> GetRegistryKeyValueInView(TopRegistryKey topKey, string subkey, string valueName,
	                                       Microsoft.Win32.RegistryView registryView = Microsoft.Win32.RegistryView.Default);
	/// <summary>
	/// The view is chosen by the checkThe64BitRegistryView bool here, not by a RegistryView
	/// parameter.
	/// </summary>
	Dictionary<string, string> GetRegistryKeyValues(TopRegistryKey topKey, string subkey, bool checkThe64BitRegistryView);
	/// <summary>
	/// Returns an open key that is read-only unless writable is true. RegistryKey is IDisposable,
	/// so the caller disposes the returned key.
	/// </summary>
	Microsoft.Win32.RegistryKey GetRegistrySubKey(TopRegistryKey topKey, string subkey,
	                                              Microsoft.Win32.RegistryView registryView = Microsoft.Win32.RegistryView.Default,
	                                              bool writable = false);
	bool HasRegistryKey(TopRegistryKey topKey, string subkey);
	bool HasRegistryKey(TopRegistryKey topKey, string subkey, Microsoft.Win32.RegistryView registryView);
	bool HasRegistryKeyValue(TopRegistryKey topkey, string subkey, string subkeyName);
	bool Is64BitOperatingSystem();
	bool SetRegistryKeyValue(TopRegistryKey topkey, string subkey, string subkeyName, object registerValue,
	                         Microsoft.Win32.RegistryView registryView = Microsoft.Win32.RegistryView.Default);
	string ConvertRegistryPathToWow6432NodePath(string path);
}
}

namespace Mimera.Common.Installation.IntegrityCheck
{

/// <summary>
/// Compares installed files against a definition file, or writes such a file from SearchCriteria
/// with optional CertificateInfo. Result sorting is off by default, and sortOnFolder defaults to
/// true.
/// </summary>
public interface ICheckInstallFilesHandler
{
	CheckFilesResult CheckIntegrityFileToInstalledFiles(List<string> foldersToCompareTo, string integrityCheckFile,
                                                bool recursiveSearch, bool useEncryptedHash, bool sortResultFileList = false, bool sortOnFolder=true);
	CheckFilesResult CompareExistingFilesToADefinitionFile(string integrityCheckFile, string foundFilesFileName, List<string> paths);
	void GenerateFileDefinitionsFile(string mDefinitionFileName, SearchCriteria criteria, CertificateInfo certificateInfo = null);
}

/// <summary>
/// Receives progress from a file search: the directory count at start, each found file with its
/// FileInfoEx and CertificateInfo, messages and log text, and the final success flag.
/// CallBackAbortSearch returns a bool the searcher can read to decide whether to stop.
/// </summary>
public interface IFindFilesHandler
{
	void CallBackShowMessage(string message);
	void CallBackLogString(bool append, string message);
	void CallBackFindFile(FileInfoEx info, CertificateInfo certificateInfo);
	void CallBackStartFind(int numberOfDirectoriesToSearch);
	void CallBackFinished(bool success);
	bool CallBackAbortSearch();
}
}
