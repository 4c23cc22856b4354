/*
 * Defines the fixed names shared by the installer and its tools: appSettings keys, registry paths,
 * process, service and binary names, folder names, Windows Installer upgrade and product codes,
 * and user-facing text. It also holds static helpers that turn an install directory into concrete
 * file paths and then read or rewrite those files. Path resolution runs through GetBinFolder and
 * its sibling resolvers, which probe the directory's bin subfolder first and then the directory
 * itself, and throw when no marker file is found. The config-file resolvers then choose between a
 * .NET Framework .exe.config and a .NET .dll.config in that folder, and pass the result to one
 * shared XML reader or to the writers, which all address /configuration/appSettings/add elements
 * by key. Program-data and log folders are built from the all-users application data folder, and
 * install paths come from Windows Installer lookups by upgrade code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Xml;

namespace Mimera.Common.Installation.SoftwareSpecific
{
    /// <summary>
    /// A static class that keeps no state between calls: every member is either a constant or a
    /// method whose result depends only on its arguments, the file system, the environment and the
    /// installer database, so the methods can be called in any order.
    /// </summary>
    public static class DeploymentHandler
    {
        /// <summary>
        /// Config file names derived from a service executable's name. The .exe.config form is the
        /// file a .NET Framework build reads, and the .dll.config form is the file a .NET build
        /// reads, where the configuration is named after the entry assembly dll.
        /// GetAllUnicornConfigFiles and the user-server and support-service resolvers combine these
        /// with the bin folder.
        /// </summary>
        public const string UnicornUserServerConfigFileName = "UNICORN User Server.exe.config";
        public const string UnicornUserServerConfigFileNameCore = "UNICORN User Server.dll.config";
        public const string UnicornSupportServiceConfigFileName = "UNICORN Support Service.exe.config";
        public const string UnicornSupportServiceConfigFileNameCore = "UNICORN Support Service.dll.config";

        #region XML keys

        /// <summary>
        /// The key strings in this region are compared exactly, and case-sensitively, against the
        /// key attribute of appSettings add elements whenever one of them is passed as theKey to
        /// the read and write methods below. Each spelling here must therefore match the file
        /// character for character.
        /// </summary>
        public const string mLicenseHostXmlKey = "LogonManager.LicenseHost";
        public const string mSubnetMaskXmlKey = "AKTAConnection.SubnetMask";
        public const string mIPAddressXmlKey = "AKTAConnection.IPAddress";
        // Database connection keys
        public const string mDmcMsSqlPasswordXmlKey = "DMC.MSSQL.Password";
        public const string mClientInstrumentServerMacAddressXmlKey = "ClientInstrumentServer.MACAddress";
        public const string mDmcMsSqlDataSourceXmlKey = "DMC.MSSQL.DataSource";
        public const string mDmcMsSqlInitialCatalogXmlKey = "DMC.MSSQL.InitialCatalog";
        public const string mDmcMsSqlEncryptXmlKey = "DMC.MSSQL.Encrypt";
        public const string mDmcMsSqlTrustServerCertificateXmlKey = "DMC.MSSQL.TrustServerCertificate";
        public const string mDmcMsSqlUserIdXmlKey = "DMC.MSSQL.UserID";
        public const string mDmcMsSqlTrustedConnectionXmlKey = "DMC.MSSQL.TrustedConnection";

        // Logon Manager keys
        public const string mUseLogonManager = "UseLogonManager";
        /// <summary>
        /// Unlike most keys above, these logon keys have no dotted prefix. Because the match is
        /// exact, a file that spells a key with different letter case is not found, and the value
        /// is reported as an empty string.
        /// </summary>
        public const string mUserName = "UserName";
        public const string mUserPassword = "UserPassword";
        public const string mUserGroupName = "GroupName";

        // Splash screen
        public const string mShowSplashXmlKey = "LogonManager.ShowSplash";

        // New Evaluation
        public const string mEvaluationAssemblyNameXmlKey = "Evaluation.AssemblyName";
        public const string mEvaluationMainClassXmlKey = "Evaluation.MainClass";

        // Internal keys
        public const string mEnableInternalMethodDevelopmentXmlKey = "EnableInternalMethodDevelopment";
        public const string mEnabledRTUSoftwareControllerXmlKey = "EnabledRTUSoftwareController";
        public const string mEnableInternalIgnoreVidIntegrityCheckXmlKey = "EnableInternalIgnoreVidIntegrityCheck";
        public const string mPreserveSystemConfigurationXmlKey = "PreserveSystemConfiguration";

        // Common Service Interface
        public const string mMcuIpAddressToSystemXmlKey = "McuIpAddressToSystem";

        // Multi Client logon
        public const string mIsMultiClientLogonEnabledKey = "IsMultiClientLogonEnabled";

        // Active Directory
        public const string mActiveDirectoryEncryptConnection = "ActiveDirectory.Encrypt";
        /// <summary>
        /// Holds the same string as mClientInstrumentServerMacAddressXmlKey, so both constants
        /// address one and the same appSettings entry. Changing the text of one of them does not
        /// change the other.
        /// </summary>
        public const string mClientServerAdapter = "ClientInstrumentServer.MACAddress";
        public const string mActiveDirectoryEncryptPort = "ActiveDirectory.Encrypt.Port";

        // Authentication Api - used in UNICORN online
        public const string mAuthenticationApiEnable = "API.Authentication.Enabled";
        public const string mAuthenticationApiPort = "API.Authentication.Port";
        public const string mAuthenticationApiTrustCertificate = "API.Authentication.TrustCertificate";
        public const string mAuthenticationApiCertificate = "API.Authentication.Certificate";
        public const string mAuthenticationApiMaxClientsXmlKey = "API.Authentication.MaxClients";
        public const string mAuthenticationApiMaxRequestsXmlKey = "API.Authentication.MaxRequests";
        public const string mAuthenticationApiRegistryUpgradeCodeXmlKey = "API.Authentication.RegistryUpgradeCode";

        // Result Viewer Api - used in UNICORN online
        public const string mResultViewerApiEnable = "API.ResultViewer.Enabled";
        public const string mResultViewerApiPort = "API.ResultViewer.Port";
        public const string mResultViewerApiTrustCertificate = "API.ResultViewer.TrustCertificate";
        public const string mResultViewerApiCertificate = "API.ResultViewer.Certificate";
        public const string mResultViewerApiRegistryUpgradeCode = "API.ResultViewer.RegistryUpgradeCode";
        public const string mResultViewerApiSessionKeepAliveXmlKey = "API.ResultViewer.SessionKeepAlive";
        public const string mResultViewerApiMaxClientsXmlKey = "API.ResultViewer.MaxClients";
        public const string mResultViewerApiMaxRequestsXmlKey = "API.ResultViewer.MaxRequests";
        public const string mResultViewerApiMaxSessionsXmlKey = "API.ResultViewer.MaxSessions";

        public const string mSystemControlSystemPrinterNameXmlKey = "SystemPrinterName";

        // System Control Api - used in UNICORN online
        public const string mSystemControlApiEnable = "API.SystemControl.Enabled";
        public const string mSystemControlApiPort = "API.SystemControl.Port";
        public const string mSystemControlApiWsPort = "API.SystemControl.WsPort";
        public const string mSystemControlApiTrustCertificate = "API.SystemControl.TrustCertificate";
        public const string mSystemControlApiCertificate = "API.SystemControl.Certificate";
        public const string mSystemControlApiSessionKeepAliveXmlKey = "API.SystemControl.SessionKeepAlive";
        public const string mSystemControlApiMaxClientsXmlKey = "API.SystemControl.MaxClients";
        public const string mSystemControlApiMaxRequestsXmlKey = "API.SystemControl.MaxRequests";
        public const string mSystemControlApiMaxSessionsXmlKey = "API.SystemControl.MaxSessions";
        public const string mSystemControlApiRegistryUpgradeCodeXmlKey = "API.SystemControl.RegistryUpgradeCode";

        /// <summary>
        /// Security server keys have no dotted group prefix, unlike the API groups above, so they
        /// sit directly in appSettings under these plain names.
        /// </summary>
        public const string mSecurityServerChallengePortXmlKey = "SecurityServerChallengePort";
        public const string mSecurityServerPortXmlKey = "SecurityServerPort";
        public const string mSecurityServerPublicRootPortXmlKey = "SecurityServerPublicRootPort";
        public const string mSecurityServerClientCertificateXmlKey = "SecurityServerClientCertificate";
        public const string mSecurityServerClientIdXmlKey = "SecurityServerClientId";
        public const string mSecurityServerHostNameXmlKey = "SecurityServerHostName";
        public const string mSecurityServerClientCertificateStoreLocationXmlKey = "SecurityServerClientCertificateStoreLocation";
        public const string mSecurityServerClientCertificateStoreNameXmlKey = "SecurityServerClientCertificateStoreName";

        #endregion

        #region Registry

        /// <summary>
        /// Windows lists installed products under subkeys of this path, relative to a registry
        /// hive. The trailing backslash lets a product code or a product name be appended directly
        /// to build a subkey path.
        /// </summary>
        public const string RegistryUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// The legacy product root and the current product root below differ only in their vendor
        /// path segment.
        /// </summary>
        public const string mUnicornLegacyRegSubKey = @"SOFTWARE\CydaTra\UNICORN";

        public const string mUnicornRegSubKey = @"SOFTWARE\Mimera\UNICORN";

        #endregion

        #region Process names

        /// <summary>
        /// Process names in this region are kept without an .exe extension, unlike the file names
        /// in the Binaries region. Some match a service name below, such as mProcessNameSPDCService
        /// and mServiceNameSPDCService, while others differ: for example mProcessNameUnicornGateway
        /// holds a shorter name than mServiceNameLsGateway.
        /// </summary>
        public const string mProcessNameUNICORNClient = @"UNICORNClient";
        public const string mProcessNameSPDCService = @"UNICORN Instrument Server";
        public const string mProcessNameNextCu = @"NextCU";
        public const string mProcessNameVID = @"VIDMain";
        public const string mProcessNameSupportService = @"UNICORN Support Service";
        public const string mProcessNameDefineSystem = @"SystemInstallation";
        public const string mProcessNameMODDE = @"M-Link9";
        public const string mProcessNameFlexLMLicenseManagerDaemon = @"lmgrd";
        public const string mProcessNameOpcHda = @"UNICORN HDA Service";
        public const string mProcessNameCu950 = @"P950_drv";
        public const string mProcessNameOpcEnum = @"OpcEnum";
        /// <summary>
        /// This identifier differs from the one on the next line only in letter case, yet the two
        /// hold different process names. Choose between them by their value, not by how they read.
        /// </summary>
        public const string mProcessNameOpcServer = @"OPCServer";
        public const string mProcessNameOPCServer = @"UNICORN OPC Server";
        public const string mProcessNameOPCServerExportTagTool = @"OPCExportTagTool";
        public const string mProcessNameSQLServer = @"SQLServr";
        public const string mProcessNameSQLServerBrowser = @"SQLBrowser";
        public const string mProcessNameAvantSimulator = @"AktaAvantSoftSimulator";
        public const string mProcessNameAKTASoftSimulator = @"AktaSoftSimulator";
        public const string mProcessNameUnicornGateway = @"LSGateway";
        public const string mProcessNameUnicornUserServer = @"UNICORN User Server";
        public const string mProcessNameVirtualControlUnitNextAkta = @"VirtualControlUnitNextAkta";
        public const string mProcessNameMultipurposeControlUnit = @"MultipurposeControlUnit";
        public const string mProcessNameUnicornCpl = @"UnicornCPL";
        public const string mProcessNameMyInstruments = @"My Instruments";
        public const string mProcessNameMonitorShutdown = @"MonitorShutdown";
        public const string mProcessNameRemoteDeploymentService = @"RemoteDeploymentService";
        public const string mProcessNameQilinServer = @"Qilin Server";
        public const string mProcessNameSecurityServer = "SecurityServer";
        public const string mProcessNameSecurityServerManagementTool = "SecurityServerManagementTool";
        public const string mProcessNameRemoteDeploymentUIProcess = @"RemoteDeploymentUI";
        public const string mProcessNameLegacyUnicornServiceTool = @"UNICORNSrvTool";
        public const string mProcessNameUnicornServiceTool = @"UNICORNServiceTool";
        public const string mProcessNameEvalClient = @"UNICORNEval";
        // The Process names below are for MICE application only
        public const string ProcessNameUnicornInstaller = @"UnicornInstaller";
        public const string ProcessNameChangeUnicornSettings = @"ChangeUnicornSettings";
        /// <summary>
        /// These values equal mProcessNameSQLServer and mProcessNameSQLServerBrowser except for
        /// letter case, so any comparison against them has to decide whether case matters.
        /// </summary>
        public const string ProcessNameSqlserver = @"sqlservr";
        public const string ProcessNameSqlWriter = @"sqlwriter";
        public const string ProcessNameSqlBrowser = @"sqlbrowser";
        public const string ProcessNameMadcap = @"HelpViewer";

        #endregion

        #region Service names

        /// <summary>
        /// The names under which the Windows services are addressed. Several carry a prefix that
        /// the matching process name in the region above lacks, so a process name cannot stand in
        /// for a service name.
        /// </summary>
        public const string mServiceNameLsGateway = @"CydaTra LS Gateway";
        public const string mServiceNameUserServer = @"UNICORN User Server";
        public const string mServiceNameVirtualControlUnitNextAkta = @"Mimera Virtual Control Unit NextAkta";
        public const string mServiceNameMultipurposeControlUnit = @"Mimera Multipurpose Control Unit";
        public const string mServiceNameMyInstruments = @"Mimera My Instruments";
        public const string mServiceNameMonitorShutdown = @"MonitorShutdown";
        public const string mServiceNameRemoteDeployment = @"Mimera Remote Deployment";
        public const string mServiceNameQilinServer = @"Mimera Qilin Server";
        public const string mServiceNameSecurityServer = @"Mimera Security Server";
        public const string mServiceSupportService = @"UNICORN Support Service";
        public const string mServiceNameSPDCService = @"UNICORN Instrument Server";
        /// <summary>
        /// Two license-server service names, one for the legacy vendor prefix and one for the
        /// current vendor prefix, so either installed generation can be found by name.
        /// </summary>
        public const string mServiceNameCydaTraSoftwareLicensingServer = @"CydaTra eLicense server";
        public const string mServiceNameMimeraSoftwareLicensingServer = @"Mimera eLicense server";
        public const string mServiceNameOpcHda = @"UNICORN HDA Service";
        public const string mServiceNameOpcServer = @"UNICORN OPC Server";
        /// <summary>
        /// Spelled with different letter case from mProcessNameOpcEnum above, even though both
        /// describe the same component.
        /// </summary>
        public const string UnicornOpcEnumServiceName = @"OPCenum";


        #endregion

        #region Binaries

        /// <summary>
        /// Full executable file names, extension included. GetVcuNextAktaBinFolder,
        /// GetMcuFolderFullName and GetMyInstrumentBinFolder probe for the files named in this
        /// region to find their folder.
        /// </summary>
        public const string UnicornUserServerFileName = "UNICORN User Server.exe";
        public const string UnicornOpcHdaServiceFileName = "UNICORN HDA Service.exe";
        public const string UNICORNSupportServiceFileName = "UNICORN Support Service.exe";
        public const string VirtualControlUnitNextAktaFileName = "VirtualControlUnitNextAkta.exe";
        public const string MultipurposeControlUnitFileName = "MultipurposeControlUnit.exe";
        public const string MyInstrumentFileName = "My Instruments.exe";
        public const string InstrumentServerFileName = "UNICORN Instrument Server.exe";
        public const string LicenseServerConfigurationToolFileName = "ConfigureELicenseServer.exe";
        public const string SystemInstallationFileName = "SystemInstallation.exe";
        public const string InstallationUtilitiesFileName = "InstallationHandler.dll";
        #endregion

        #region Folders

        /// <summary>
        /// LogsFolder is appended to a program-data folder by each Get...LogsFolder method and by
        /// the culture-information file getters, so renaming it moves all of those paths together.
        /// </summary>
        public const string LogsFolder = "Logs";

        /// <summary>
        /// Every resolver in this file builds its path from installDir and UNICORNBinFolder, so
        /// editing any other bin constant here does not change where this file looks. Windows paths
        /// are case-insensitive, so the capital B in AktaSoftSimulatorBinFolder names the same
        /// folder.
        /// </summary>
        public const string UNICORNBinFolder = "bin";
        public const string UNICORNCommonComponentsBinFolder = "bin";
        public const string UNICORNServiceToolBinFolder = "bin";
        public const string LsGatewayBinFolder = "bin";
        public const string MimeraLicenseServerBinFolder = "bin";
        public const string OpcServerBinFolder = "bin";
        public const string OpcExportTagToolBinFolder = "bin";
        public const string RemoteDeploymentServiceBinFolder = "bin";
        public const string QilinServerBinFolder = "bin";
        public const string SecurityServerBinFolder = "bin";
        public const string SecurityServerManagementToolBinFolder = "bin";
        public const string VcuBinFolder = "bin";
        public const string McuBinFolder = "bin";
        public const string CplBinFolder = "bin";
        public const string AktaSoftSimulatorBinFolder = "Bin";
        public const string VcuNextAktaBinFolder = "bin";
        public const string MyInstrumentBinFolder = "bin";
        public const string DatabaseSupportFilesFolder = "SupportFiles";
        public const string UnicornDatabaseSupportFilesFolderName = "SupportFiles";
        /// <summary>
        /// GetDatabaseFolder joins this name to installDir when it looks for the database backup
        /// config file.
        /// </summary>
        public const string UNICORNDatabaseFolderName = "Database";

        #endregion

        #region Product & Upgrade Codes

        /// <summary>
        /// Windows Installer keeps an upgrade code the same across all releases of one product
        /// family. GetInstallPath takes one of these codes and asks InstallationUtilities which
        /// product code is currently installed under it.
        /// </summary>
        public const string UNICORNClientUpgradeCode = "{EE62A6DC-46F1-49A4-8422-89E501D96992}";

        // Components
        public const string UnicornCommonComponentsUpgradeCode = "{669417E7-1EE7-4F37-9DBD-46BB48DE085B}";
        public const string UnicornServiceToolUpgradeCode = "{EE7954B2-1EA4-4D65-AF29-D0D2DF9DE81E}";
        public const string UnicornDatabaseUpgradeCode = "{ECBCAA16-C236-47FE-8779-03C9E3183482}";
        public const string VcuNextAktaUpgradeCode = "{2F0DABF8-4B61-4BF4-9DC7-0DA221E825DB}";
        public const string VcuUpgradeCode = "{EFF1AC72-EDF1-44CF-AC0F-BC91E4367389}";
        public const string CydaTraLicenseServerUpgradeCode = "{CD69D1F9-0D09-44D9-8B22-258FEA6A142A}";
        public const string MimeraLicenseServerUpgradeCode = "{B639D9A2-0D0C-42FA-9F30-B688D7D27DCE}";
        public const string OpcServerUpgradeCode = "{93EDB33F-3B10-430B-AEDA-C42BC9F5FF18}";
        public const string OpcExportTagToolUpgradeCode = "{E670F191-56F9-4F37-A12C-9A303919D3D1}";
        public const string RemoteDeploymentServiceUpgradeCode = "{71C69258-C0EE-4F5E-A46E-42366B38D215}";
        public const string QilinServerUpgradeCode = "{BA779048-5426-4609-8AC0-27F8D42327EF}";
        public const string SecurityServerUpgradeCode = "{750DECBC-6E7A-494D-9F51-B2D0B9E2DF19}";
        public const string SecurityServerManagementToolUpgradeCode = "{A61575E9-2AF5-4195-B563-7ACEEFC57062}";
        /// <summary>
        /// GetMcuInstallPath below passes this code to GetInstallPath, so install lookups for the
        /// MCU depend on its value.
        /// </summary>
        public const string McuUpgradeCode = "{319C0A5A-C723-47BF-82EC-E6A97C679767}"; // not in use
        public const string MonitorShutdownUpgradeCode = "{F49D9C3F-2D2E-48F3-B9EC-7EF22CC3F5BF}"; // not in use
        public const string LsGatewayUpgradeCode = "{C8B334AD-D314-4BFD-A4BB-F0C6776B9F54}";
        public const string MyInstrumentsUpgradeCode = "{D1C91AB9-EF5B-476D-90FF-44161AD93E9A}";
        public const string ReadyToProcessGatewayUpgradeCode = "{050E73A6-CEE0-4ADB-958F-6903E31FC7ED}"; // not in use
        public const string UnicornOnlineUpgradeCode = "{DEB44969-6415-4C8D-A410-7B1904083861}";

        // Prereqs
        public const string OpcCoreComponentsUpgradeCodeX86 = "{ABE618F1-0CCE-4F84-9124-65DB0EF16E00}";
        /// <summary>
        /// The prerequisites come as an x86 code and an x64 code, one per processor architecture of
        /// the installed package.
        /// </summary>
        public const string OpcCoreComponentsUpgradeCodeX64 = "{282C4D0F-722D-4D30-B09C-61F6D4149DE0}";

        // Bootstrappers
        public const string UnicornControlPanelUpgradeCode = "{D1EDAEDB-FCE8-44AC-A373-CBDD10304CEB}";

        // Simulators
        public const string AktaSoftSimulatorUpgradeCode = "{A01F2CAE-3A36-443F-BA0B-2F2671915F32}";

        /// <summary>
        /// A product code identifies one specific installed release, while an upgrade code covers
        /// the whole family. That is why one product family has a single upgrade code above but
        /// several product codes in this region, each a braced GUID string in the form Windows
        /// Installer uses.
        /// </summary>
        public const string OpcCoreComponents106ProductKeyX86 = "{51D4A7F9-C7BE-4CBA-921B-DE42BAE5B078}"; //Advanced installer release
        public const string OpcCoreComponents106ProductKeyX64 = "{97456FBB-F14E-432A-8C51-F260BBE8F52F}"; //Advanced installer release
        public const string OpcCoreComponents107ProductKeyX86 = "{40656A0A-4B04-43D7-8F68-32B55B2A156D}"; //3.00 
        public const string OpcCoreComponents107ProductKeyX64 = "{725FFCF9-5D38-4249-8697-9BDB415E6B00}"; //3.00
        public const string OpcCoreComponents108ProductKeyX86 = "{B0AC631B-3010-43EB-9BBA-A20941033DE1}"; //3.00
        public const string OpcCoreComponents108ProductKeyX64 = "{B33EEF9F-5D76-42C6-8BBD-C9897DBD47CC}"; //3.00

        //The product key for the legacy License server in x86 and x64 both are same
        public const string GeLicenseServerProductKey = "{50816BA9-AD0A-433B-83A6-B619CE5EC8A9}"; // To be used for till 7.2
        public const string MimeraLicenseServer5_0_0_240ProductKey = "{AA8977BD-A42F-4844-996B-9DB70C866410}";
        public const string MimeraLicenseServerProductKey = "{0351F408-4F96-4EF7-923B-771942F242AB}"; // Switched to Mimera from 5.0.0.241
        public const string OpcServerProductKey = "{55EC681C-5FB4-4125-904E-877550A03CB8}";// 5.6.0.1 and latest above 11.
        public const string OpcServer12ProductKey = "{7C81AC0C-84C4-4624-8E1E-60C3E454916D}";// 11.0.0.1
        public const string OpcServer13ProductKey = "{1DAFCB98-7FCF-4E62-B959-167A1E45FA3C}";// 12.0.0.1
        public const string OpcExportTagToolProductKey = "{81CE34A6-382F-4457-82BC-89D433B1F7E8}";
        public const string UNICORNClient60ProductKey = "{15F8765A-5854-4E3B-83EA-C38BBF390DCD}";
        /// <summary>
        /// This string is identical to UNICORNClient60ProductKey, so a check against either
        /// constant matches the same installed product.
        /// </summary>
        public const string UNICORNClient61ProductKey = "{15F8765A-5854-4E3B-83EA-C38BBF390DCD}";
        public const string UnicornClient62ProductKey = "{44180647-AAC9-4395-BC37-012E8B1B29CB}";
        public const string UnicornClient63ProductKey = "{CDC4DEAF-85B9-4436-91B4-7043789E6880}";
        public const string UnicornClient64ProductKey = "{C6BCB38F-C28C-402F-A597-80494156BF9B}";
        public const string UnicornClient70ProductKey = "{7A76AC3F-EF0B-45ED-9691-7D39DC788120}"; // Switched to Mimera from 7.0.6.1
        public const string UnicornClient71ProductKey = "{4CB1701F-729A-45AF-8250-3BD2CE86D15C}";
        public const string UnicornClient72ProductKey = "{B1308E35-D1BE-445C-B766-C24859A79DEC}";
        public const string UnicornClient73ProductKey = "{B84B0A04-68E8-48D6-9F99-401C1DBA0A6F}";
        public const string UnicornClient74ProductKey = "{AA4092A1-38D1-4034-8E47-20A0750554E0}";
        public const string UnicornClient75ProductKey = "{AD0B6E76-1A68-48B2-A1E0-A865863FA345}";
        public const string UnicornClient76ProductKey = "{7DBC3595-874D-47F7-8A8C-F464023F39FC}";
        public const string UnicornClient77ProductKey = "{CA8F7ACC-3F77-456C-8C4D-00AEB009FFF6}";
        public const string UnicornClient78ProductKey = "{D4F9C32C-F0BD-469A-AED3-D22E496FB784}";
        public const string UnicornClient79ProductKey = "{171A7FFA-60FE-4879-B8C1-72C651E53EBF}";
        public const string UnicornClient710ProductKey = "{4B6040B5-DA9D-44AA-AB4E-8CFF0A93CBE7}";
        public const string UnicornClient711ProductKey = "{512B272A-2AAF-4DCD-97B8-25BBBE252C3C}";
        public const string UnicornClient712ProductKey = "{6399CDE6-6F26-4D00-B070-ACA90D21BEFF}";
        public const string UnicornClient713ProductKey = "{E8169DB7-7F65-435E-B6B8-01572425CD07}"; //Switched for 7.2
        public const string LsGateway10ProductKey = "{02B1593D-B568-4A81-A6A4-5CDFADCDC1AC}";
        public const string MonitorShutdownService10ProductKeyGe = "{0896B156-DD92-4895-A10D-E0CBAEEFCD53}"; //For legacy version
        public const string MonitorShutdownService10ProductKeyMimera = "{83C0C31D-81A1-414D-8995-F67B6C7044AD}";
        public const string RemoteDeploymentService1xProductKeyGe = "{98801D43-2CCA-47EB-8F42-D5D42FB3DCB5}"; //used in 1.1-1.6 (1.7.0.29 is the latest in 1.x)
        public const string RemoteDeploymentService2xProductKeyMimera = "{B6489B31-BFB4-4E30-90DD-DD7983CA1090}"; //used in 2.0-2.9.0.9-specific... do not change in 2.0.0.10
        public const string RemoteDeploymentService3xProductKeyMimera = "{9D6BC984-81E2-4548-B722-63FAD9148369}"; //used in 3.0
        public const string QilinServerProductKey = "{DA710363-3AAA-4DCE-8F35-1EE91B6E1143}";
        public const string SecurityServerProductKey = "{4F6531CD-669D-4547-BD6D-035293D58A3C}";
        public const string SecurityServerManagementToolProductKey = "{C21CF4FC-C52E-4F05-92DC-181903E4E076}";
        public const string MCU10ProductKey = "{AFD27425-147D-47E7-9EB7-753546FF1F73}";
        public const string VCU10ProductKey = "{99D335A4-0B09-46D7-97D1-AFE9CA882B88}";
        public const string VcuNextAkta10ProductKeyGE = "{364EBD5F-5697-426A-A672-0DD57B588B68}";
        public const string VcuNextAkta12ProductKey = "{B5600B12-AE67-4FE8-8F6D-86E389699492}"; // VIC version
        public const string MyInstruments10ProductKey = "{FBAB2B7B-D4EA-48ED-87E7-6C9D8E3AA78A}";// For Releases upto 7.0
        public const string MyInstruments11ProductKey = "{DF18FBB5-E3AA-449C-9B19-AA4475D97945}";// Not In Use
        public const string MyInstruments12ProductKey = "{405927EA-A265-4248-B817-622F24CAEC54}"; // Only for 14.0.0.5 release.
        public const string ReadyToProcessGateway10ProductKey = "{89F53CB4-F3EA-45D2-8662-F56BCC597038}";//Discontinued from version 7.2.
        public const string ReadyToProcessGateway101ProductKey = "{94A10F09-34A4-4688-A9BA-EA8F5DBEB27F}";// Discontinued from version 7.2.
        public const string UnicornOnline10ProductKey = "{AFD17EBD-D100-4CF2-8275-0AC77EC26E7B}";// Discontinued from version 7.2.
        public const string UnicornOnline20ProductKey = "{E5CA4BE7-998B-4EEC-9885-BE3904D96579}";
        public const string UnicornOnline21ProductKey = "{6BE74CB7-10FA-455E-AD23-FB8DCCB68625}";
        //for upgrade of unicorn common components, below are the required fields.
        public const string UnicornCommonComponents62ProductKey = "{AB695DC6-0155-4555-8F96-A78B417B4B98}";
        public const string UnicornCommonComponents63ProductKey = "{E7179AAA-07D3-46EA-A9DC-5ECA71FC9F2D}";
        public const string UnicornCommonComponents64ProductKey = "{DB8586D8-A70F-4A34-B7E9-C05F568DD44F}";
        public const string UnicornCommonComponents70ProductKey = "{7CE1303E-5F3C-4F4B-B18A-C77C8D22AEE5}"; // Switched to Mimera from 7.0.6.1
        public const string UnicornCommonComponents71ProductKey = "{8F2C3F82-7FCF-493D-A21A-60D534665BD3}";
        public const string UnicornCommonComponents72ProductKey = "{0E729C9A-1C2B-466E-A4C8-268313B39259}";
        public const string UnicornCommonComponents73ProductKey = "{5C17C562-E563-4439-85FF-6146E8FEC356}";
        public const string UnicornCommonComponents74ProductKey = "{10DFF9F8-D345-4EFE-A6A5-84D2CA75D008}";
        public const string UnicornCommonComponents75ProductKey = "{46A2985C-F4A9-4BD6-892C-A68A405F99F8}";
        public const string UnicornCommonComponents76ProductKey = "{BFA7E675-9498-4222-BF50-76CD11A78925}";
        public const string UnicornCommonComponents77ProductKey = "{52D4A61A-5D4A-49FA-A49E-CEFDF85D29A7}";
        public const string UnicornCommonComponents78ProductKey = "{F67585F4-59A7-470C-A818-304AFC811F46}";
        public const string UnicornCommonComponents79ProductKey = "{D7082C75-3700-4497-ABAA-E52C3D121592}";
        public const string UnicornCommonComponents710ProductKey = "{CA76FF6C-EA98-46C9-A637-5BB830288217}";
        public const string UnicornCommonComponents711ProductKey = "{356D82B8-C760-4453-B727-7644A23C7C31}";
        public const string UnicornCommonComponents712ProductKey = "{2896E072-E588-469C-9A30-06EE2CE2D5ED}";
        public const string UnicornCommonComponents713ProductKey = "{D92D26C5-ED8A-4D5E-8511-B5969BC64B07}"; //Switched for 7.2
        /// <summary>
        /// The database has several product codes, one per vendor generation plus a variant, so
        /// checking whether it is installed can mean trying each of them.
        /// </summary>
        public const string UnicornDatabaseCydaTraProductKey = "{48109621-501A-42BB-AA9C-9E257E1A274E}";
        public const string UnicornDatabaseMimeraProductKeyPF = "{C1F2FDAB-2F7D-4CEA-8045-89F54BA9B1A4}";
        public const string UnicornDatabaseMimeraProductKey = "{63AA56CB-EC09-4AF7-A601-451B2D5F03F1}"; //Switched for 7.2
        public const string UnicornServiceTool64ProductKey = "{881218AA-9BBB-4FF3-9FC4-F7866AC9583D}";
        public const string UnicornServiceTool70ProductKey = "{783058D3-F4F0-453F-9F49-8F85299F97D1}"; // Switched to Mimera from 7.0.6.1
        public const string UnicornServiceTool71ProductKey = "{ABAB6EFB-5150-4D2E-B031-730FAD0C3D3B}";
        public const string UnicornServiceTool72ProductKey = "{1BBAAA0D-ACD1-4BC7-904A-71F472FBDD16}";
        public const string UnicornServiceTool73ProductKey = "{8861029A-6A61-474B-AE62-F33F5E1F6A78}";
        public const string UnicornServiceTool74ProductKey = "{CDDDCD36-54BC-412D-BF8F-B364D8FFB96B}";
        public const string UnicornServiceTool75ProductKey = "{15352551-1C10-4034-87F9-E9A4ED45F976}";
        public const string UnicornServiceTool76ProductKey = "{66795640-68AF-4B4C-A41B-C7ECFFF06CDD}";
        public const string UnicornServiceTool77ProductKey = "{38976DCA-4B24-4883-9F6D-6EB362CC7725}";
        public const string UnicornServiceTool78ProductKey = "{B54B2861-6BD5-41E4-83CB-D8A13D8790FD}";
        public const string UnicornServiceTool79ProductKey = "{64B982D4-9ADE-4ECF-B237-4E2E2B05C991}";
        public const string UnicornServiceTool710ProductKey = "{8B033846-6D39-4284-B60B-C6DF805A263B}";
        public const string UnicornServiceTool711ProductKey = "{99E5BE21-5D83-4DF6-8796-05A988D49F6B}";
        public const string UnicornServiceTool712ProductKey = "{C255E349-1F24-46B0-B2DD-0664D9488FBD}";
        public const string UnicornServiceTool713ProductKey = "{C92578FF-500D-4A1C-896A-A1D9D773320B}"; //Switched for 7.2
        public const string AvantSimulatorProductKey = "{F33F1CEA-8727-476E-B7D6-CD862B2607E8}"; //Till 7.2	
        public const string AktaSoftSimulatorSimulatorProductKey = "{5150D426-3813-4E52-AC3F-D9F6FADAFBFA}"; //For >=7.3 Version

        #endregion

        #region Product names

        public const string GESoftwareLicenseServerName = @"CydaTra Software Licensing Server";
        public const string MimeraSoftwareLicenseServerName = @"Mimera Software Licensing Server";

        #endregion

        #region Versions

        /// <summary>
        /// These versions are stored as text with zero-padded fields of differing widths. An
        /// ordinal string comparison of them therefore does not order them the way a numeric
        /// comparison of their fields would.
        /// </summary>
        public const string LicenseServer61Version = "4.00.0007";
        public const string OpcCoreComponents106Version = "3.00.10600";
        public const string OpcCoreComponents107Version = "3.00.10700";
        public const string OpcCoreComponents108Version = "3.00.10800";

        #endregion

        #region Description 

        /// <summary>
        /// Descriptions are user-facing text only. Some are identical (mDescriptionOpcServer and
        /// mDescriptionOpcEnum; mDescriptionGateway, mDescriptionVcuNextAkta and mDescriptionMcu),
        /// so the text alone does not identify the component.
        /// </summary>
        public const string mDescriptionUNICORNClient = @"UNICORN client process for the Method Editor, Evaluation, System Control and Administration applications.";
        public const string mDescriptionSPDC = @"Responsible for running UNICORN method or manual runs on a specific instrument.";
        public const string mDescriptionNextCu = @"Enables communication between UNICORN and VID.";
        public const string mDescriptionVID = @"Virtual Instrument Driver (VID). Enables communication with the instrument";
        public const string mDescriptionSupportService = @"Enables UNICORN to perform certain tasks.";
        public const string mDescriptionDefineSystem = @"Define System process. Run from the UNICORN installation program.";
        public const string mDescriptionMODDE = @"Enables communication between UNICORN and MODDE software. Used for Design of Experiments (DoE).";
        public const string mDescriptionLicenseServer = @"Performs licensing functions on behalf of FlexNet enabled products.";
        public const string mDescriptionOpcHda = @"OPC interface for UNICORN historical data access.";
        public const string mDescriptionOpcServer = @"Enables OPC Client applications to browse for OPC Servers.";
        public const string mDescriptionP950Driver = @"Enables communication between UNICORN and CU950/960-using instruments.";
        public const string mDescriptionOpcEnum = @"Enables OPC Client applications to browse for OPC Servers.";
        public const string mDescriptionSQLServer = @"Database server. Provides storage, processing and controlled access of data, and rapid transaction processing.";
        public const string mDescriptionSQLServerBrowser = @"Database server browser. Provides SQL Server connection information to client computers.";
        public const string mDescriptionGateway = @"Enables communication between UNICORN and Control Software.";
        public const string mDescriptionUserServer = @"Unicorn User Server, starts a new User Server instance and opens a REST interface.";
        public const string mDescriptionVcuNextAkta = @"Enables communication between UNICORN and Control Software.";
        public const string mDescriptionMyInstruments = @"Enables communication between UNICORN and MyInstruments.";
        public const string mDescriptionMcu = @"Enables communication between UNICORN and Control Software.";
        public const string mDescriptionUnicornCpl = @"Internal Mimera tool.";
        public const string mDescriptionRDS = @"Enables deployment of UNICORN modules.";
        public const string mDescriptionQilinServer = @"Enables credentials handling of UNICORN modules.";
        public const string mDescriptionRdsUI = @"Enables User Interface deployment of UNICORN modules.";
        public const string mDescriptionServiceTool = @"A UNICORN tool that handles the UNICORN setup.";
        public const string mDescriptionAvantSimulator = @"Handles the ÄKTA Soft Simulator.";
        public const string mDescriptionAktaSoftSimulator = @"Handles the ÄKTA Soft Simulator.";
        public const string mDescriptionNewEval = @"UNICORN Evaluation process.";
        public const string mDescriptionSecurityServerManagementTool = @"A tool that handles the Security Server.";
        public const string mDescriptionSecurityServer = @"Handles the Certificate and Security Token handling.";
        #endregion

        #region Display names

        /// <summary>
        /// Several display names double as folder names in the program-data paths below, for
        /// example mDisplayNameUNICORNClient, mDisplayNameServiceTool, mDisplayNameRDS and
        /// mDisplayNameLsGateway. Changing their wording therefore moves those folders as well as
        /// changing the text shown to users.
        /// </summary>
        public const string mDisplayNameUNICORNClient = @"UNICORN";
        public const string mDisplayNameSPDC = @"UNICORN Instrument Server";
        public const string mDisplayNameNextCu = @"Next CU";
        public const string mDisplayNameVID = @"VID";
        public const string mDisplayNameSupportService = @"UNICORN Support Service";
        public const string mDisplayNameDefineSystem = @"Define System";
        public const string mDisplayNameMODDE = @"MODDE M-Link";
        public const string mDisplayNameOpcServer = @"UNICORN OPC Server";
        public const string mDisplayNameOpcExportTagTool = "UNICORN OPC Server ExportTag Tool";
        public const string mDisplayNameMimeraSoftwareLicensingServer = @"Mimera Software Licensing Server";
        public const string mDisplayNameCydaTraSoftwareLicensingServer = @"CydaTra Software Licensing Server";
        public const string mDisplayNameOpcHda = @"UNICORN HDA Server";
        public const string mDisplayNameCu950 = @"CU 950/960";
        public const string mDisplayNameOpcEnum = @"OpcEnum";
        public const string mDisplayNameSQLExpServer = @"SQL (Exp) Server";
        public const string mDisplayNameSQLFullServer = @"SQL Full Server";
        public const string mDisplayNameSQLServerBrowser = @"SQL Server Browser";
        public const string mDisplayNameLsGateway = @"LS Gateway";
        public const string mDisplayNameMonitorShutdownService = @"Monitor Shutdown Service";
        /// <summary>
        /// GetLsGatewayConfigurationFolder joins this name to the gateway's program-data folder.
        /// </summary>
        public const string mGatewayConfigurationFolder = @"GatewayConfiguration";
        public const string mGatewayConfigurationSourceFolder = @"LSGatewayConfiguration";
        public const string mDisplayNameServiceTool = @"UNICORN Service Tool";
        public const string mDisplayNameAvantSimulator = @"ÄKTA avant Soft Simulator";
        public const string mDisplayNameAktaSimulator = @"ÄKTA Soft Simulator";
        public const string mDisplayNameUserServer = @"UNICORN User Server";
        public const string mDisplayNameNewEval = @"UNICORN Evaluation";
        public const string mDisplayNameRDS = @"Remote Deployment Service";
        public const string mDisplayNameQilinServer = @"Qilin Server";
        public const string mDisplayNameSecurityServer = @"Security Server";
        public const string mDisplayNameSecurityServerManagementTool = @"Security Server Management Tool";
        public const string mDisplayNameRdsUI = @"Remote Deployment User Interface";
        public const string mDisplayNameVcuNextAkta = @"Virtual Control Unit NextAkta";
        /// <summary>
        /// Folder names kept apart from the display names: GetVcuNextAktaProgramDataFolder,
        /// GetMcuProgramDataFolder and GetMyInstrumentsProgramDataFolder use these, so their
        /// folders stay put when display text changes.
        /// </summary>
        public const string mFolderNameVcuNextAkta = @"VirtualControlUnitNextAkta";

        public const string mFolderNameMyInstruments = @"My Instruments";
        public const string mDisplayNameVcu = @"Virtual Control Unit";
        public const string mDisplayNameVcuNextAktaSubfolderName = @"NextAkta";
        public const string mFolderNameMcu = @"MultipurposeControlUnit";
        public const string mDisplayNameMcu = @"Multipurpose Control Unit";
        public const string mDisplayNameMcuSubfolderName = @"";
        public const string mDisplayNameMyInstruments = @"My Instruments";
        /// <summary>
        /// This is the parent segment of most program-data folders below.
        /// GetLsGatewayProgramDataFolder and GetVcuProgramDataFolder use a fixed literal instead,
        /// so changing this constant does not move those two folders.
        /// </summary>
        public const string mDisplayNameCompanyName = @"Mimera";
        public const string mDisplayNameOnLine = @"UNICORN online";
        public const string mDisplayNameUnicorncpl = @"UNICORN CPL";
        public const string mDisplayNameUnicornDatabase = "UNICORN Database";
        public const string mDisplayNameUnicornCommonComponents = "UNICORN Common Components";
        public const string mDisplayNameUnicornBootstrapper = "UNICORN Bootstrapper";
        #endregion

        #region Misc. string

        public const string doubleQuote = "\"";
        /// <summary>
        /// The {0} placeholder takes the drive text through string.Format. The second message has
        /// no placeholder and can be shown as it is.
        /// </summary>
        public const string AccessDeniedToLocalDrive = "'{0}' is not accessible. You may not have permissions to use this drive.\n\nAccess is denied.";
        public const string AccessDeniedToLocalDriveOrFolder = "You may not have permissions to use this drive or folder.\n\nAccess is denied.";

        #endregion

        #region Configuration files
        
        /// <summary>
        /// Private config names in two families: .exe.config for .NET Framework builds and
        /// .dll.config for .NET builds. The resolvers below do not agree on which one wins when
        /// both files exist, so check each resolver's own order before relying on one form.
        /// </summary>
        private const string mUNICORNClientConfigFile = "UNICORNClient.exe.config";
        private const string mUNICORNInstrumentServerConfigFile = "UNICORN Instrument Server.exe.config";
        private const string mSystemInstallationConfigFile = "SystemInstallation.exe.config";
        private const string mUNICORN_HDA_ServiceConfigFile = "UNICORN HDA Service.exe.config";
        private const string mNewEvaluationConfigFile = "UNICORNEval.exe.config";
        private const string mUNICORNUserServerConfigFile = "UNICORN User Server.exe.config";
        private const string mUNICORNSupportServiceConfigFile = "UNICORN Support Service.exe.config";
        private const string mUNICORNDatabaseBackupConfigFile = "UnicornBackup.exe.config";
        private const string mUNICORNConfigurationManagerConfigFile = "UNICORNConfigurationManager.exe.config";
        private const string mRemoteDeploymentServiceConfigFile = "RemoteDeploymentService.exe.config";
        private const string mQilinServerConfigFile = "Qilin Server.exe.config";
        
        private const string mUNICORNClientConfigFileCore = "UNICORNClient.dll.config";
        private const string mUNICORNInstrumentServerConfigFileCore = "UNICORN Instrument Server.dll.config";
        private const string mSystemInstallationConfigFileCore = "SystemInstallation.dll.config";
        private const string mUNICORN_HDA_ServiceConfigFileCore = "UNICORN HDA Service.dll.config";
        private const string mNewEvaluationConfigFileCore = "UNICORNEval.dll.config";
        private const string mUNICORNUserServerConfigFileCore = "UNICORN User Server.dll.config";
        private const string mUNICORNSupportServiceConfigFileCore = "UNICORN Support Service.dll.config";
        private const string mUNICORNDatabaseBackupConfigFileCore = "UnicornBackup.dll.config";
        private const string mUNICORNConfigurationManagerConfigFileCore = "UNICORNConfigurationManager.dll.config";
        private const string mRemoteDeploymentServiceConfigFileCore = "RemoteDeploymentService.dll.config";
        private const string mQilinServerConfigFileCore = "Qilin Server.dll.config";

        /// <summary>
        /// The service tool has three config names: the legacy executable's config, a .dll.config
        /// under the legacy name, and a .dll.config under the newer name.
        /// GetUNICORNServiceToolConfigFileName and GetUNICORNServiceToolBinFolder probe for all
        /// three.
        /// </summary>
        public const string mUNICORNServiceToolConfigFile = "UNICORNSrvTool.exe.config";
        public const string mUNICORNServiceToolConfigFileLegacyCore = "UNICORNSrvTool.dll.config";
        public const string mUNICORNServiceToolConfigFileCore = "UNICORNServiceTool.dll.config";

        /// <summary>
        /// These JSON file names are combined with the client's program-data Logs folder by the
        /// three culture-information getters further down.
        /// </summary>
        public const string mUnicornInstrumentServerCultureInformationFilename = "UNICORN Instrument Server Culture information.json";
        public const string mLoggedInUserCultureInformationFilename = "Logged in user culture information.json";
        public const string mSystemUserCultureInformationFilename = "System user culture information.json";

        #endregion

        #region Deployment operations

        /// <summary>
        /// Registers or unregisters the executable in mLinkBinFolder by running it with the
        /// /regserver or /unregserver switch in a hidden window. A null, empty or missing folder,
        /// or a missing executable, is only logged. Every exception is caught and logged too, so
        /// the caller never learns whether registration happened.
        /// </summary>
        public static void HandleMLinkRegistering(string mLinkBinFolder, bool register, bool checkForTrustedCommand) 
        {
            try 
            {
                if (register) 
                {
                    LogFile.Out("Register M-Link starts: ");
                }
                else
                {
                    LogFile.Out("Unregister M-Link starts: ");
                }
                // Directory.Exists is checked only after the null-or-empty test, so a null folder
                // gives a log line instead of an exception.
                if (string.IsNullOrEmpty(mLinkBinFolder) || (!Directory.Exists(mLinkBinFolder))) 
                {
                    LogFile.Out("ERROR: Could not find folder: " + mLinkBinFolder);
                    return;
                }

                string lMLinkBinFile = Path.Combine(mLinkBinFolder, "M-Link9.exe");

                if (File.Exists(lMLinkBinFile))
                {
                    // The register switch is the default and is swapped only for unregistering, so
                    // register=false is the only path that passes /unregserver.
                    string lCommand = @"/regserver";
                    if (!register)
                    {
                        lCommand = @"/unregserver";
                    }

                    // Null as the third argument and the caller's checkForTrustedCommand are
                    // passed unchanged to ProcessHandler.RunProcessCommand. Whether that call
                    // waits for the process and how it reports failure is decided there, and any
                    // exception it throws lands in the catch below.
                    ProcessHandler.RunProcessCommand(lMLinkBinFile, lCommand, null, checkForTrustedCommand,
                        ProcessWindowStyle.Hidden);
                }
                else 
                {
                    LogFile.Out("ERROR: Could not find file: " + lMLinkBinFile);
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// Runs regsvr32.exe once for each listed DLL in processPictureFolder. The /s switch
        /// suppresses dialogs, and -u is added to unregister. A missing folder ends the call, a
        /// missing file is logged and skipped, and an exception for one file is caught by the inner
        /// handler so the loop continues with the next DLL.
        /// </summary>
        public static void HandleProcessPicturesRegistering(string processPictureFolder, bool register, bool checkForTrustedCommand) 
        {
            if (register)
            {
                // The start is logged before the try block, so it appears even when the folder
                // check then fails.
                LogFile.Out("Register Process Pictures starts: process picture path = " + processPictureFolder);
            }
            else
            {
                LogFile.Out("Unregister Process Pictures starts: process picture path = " + processPictureFolder);
            }

            try
            {
                if (string.IsNullOrEmpty(processPictureFolder) || (!Directory.Exists(processPictureFolder)))
                {
                    LogFile.Out("ERROR: process picture path does not exists: " + processPictureFolder);
                    return;
                }

                // Entries are processed in the order listed. Each is a bare file name joined to
                // processPictureFolder with Path.Combine, so every entry must be relative to that
                // folder.
                string[] lProcessPictureFiles = { "GenClient.dll", "OLExpress.dll", "GenBrokerDlg.dll", "GenClientWrapper.dll", "LoginActiveX.dll", "MFC42.dll", "TagBrowser.dll", "TraceWorX.dll", "LoginActiveX.dll" };

                foreach (string lFile in lProcessPictureFiles)
                {
                    string lFileName = Path.Combine(processPictureFolder, lFile);

                    if (!File.Exists(lFileName))
                    {
                        LogFile.Out("ERROR: File does not exists: " + lFileName);
                        continue;
                    }
                    try
                    {
                        string lArguments;
                        if (register)
                        {
                            // The full path is wrapped in double quotes so a folder containing
                            // spaces stays one argument. For example, C:\Pics\GenClient.dll
                            // becomes /s "C:\Pics\GenClient.dll".
                            lArguments = @"/s """ + lFileName + @"""";
                        }
                        else
                        {
                            lArguments = @"-u  /s """ + lFileName + @"""";
                        }

                        // Each DLL is registered by its own regsvr32 process, which is why one
                        // failure can be reported and skipped without affecting the rest of the
                        // list.
                        ProcessHandler.RunProcessCommand("regsvr32.exe", lArguments, null, checkForTrustedCommand, ProcessWindowStyle.Hidden);


                    }
                    catch (Exception ex)
                    {
                        LogFile.Out("Exception : " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("Exception : " + ex.Message + Environment.NewLine + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// Returns a new list on each call holding 14 bare file names: the .exe.config and
        /// .dll.config form of seven programs. ChangeValueInConfigFiles joins each name to the bin
        /// folder and skips files that do not exist. The database backup, configuration manager,
        /// service tool, remote deployment and Qilin server configs are not in this list; they are
        /// changed through their own ChangeValueIn... methods.
        /// </summary>
        private static List<string> GetAllUnicornConfigFiles()
        {
            List<string> lConfigFiles = new List<string>() { mUNICORNClientConfigFile,
                                                             mUNICORNInstrumentServerConfigFile,
                                                             UnicornUserServerConfigFileName,
                                                             UnicornSupportServiceConfigFileName, 
                                                             mSystemInstallationConfigFile,
                                                             mUNICORN_HDA_ServiceConfigFile,
                                                             mNewEvaluationConfigFile,
                                                             mUNICORNClientConfigFileCore,
                                                             mUNICORNInstrumentServerConfigFileCore,
                                                             UnicornUserServerConfigFileNameCore,
                                                             UnicornSupportServiceConfigFileNameCore,
                                                             mSystemInstallationConfigFileCore,
                                                             mUNICORN_HDA_ServiceConfigFileCore,
                                                             mNewEvaluationConfigFileCore};
            return lConfigFiles;
        }

        /// <summary>
        /// A null, empty or missing installDir makes the resolver return an empty path; the reader
        /// then fails on it, logs the error and returns string.Empty. An existing directory without
        /// any marker file makes GetBinFolder throw ArgumentException, and that exception is not
        /// caught here.
        /// </summary>
        public static string GetKeyValueFromUNICORNClientConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNClientConfigFileName(installDir));
        }

        public static string GetKeyValueFromUNICORNEvaluationConfigFile(string theKey, string installDir)
        {            
            return GetKeyValueFromConfigFile(theKey, GetUNICORNEvaluationConfigFileName(installDir));
        }
        /// <summary>
        /// The HDA config is looked for in the folder found by GetBinFolder's markers (client,
        /// backup, configuration manager, remote deployment, Qilin), not by any HDA file of its
        /// own.
        /// </summary>
        public static string GetKeyValueFromUNICORNHdaServerConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNHDAServiceConfigFileName(installDir));
        }

        public static string GetKeyValueFromUNICORNUserServerConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNUserServerConfigFileName(installDir));
        }

        /// <summary>
        /// The folder comes from GetDatabaseFolder, which throws ArgumentException when installDir
        /// exists but no backup config is found in installDir\Database or in installDir itself.
        /// </summary>
        public static string GetKeyValueFromUNICORNDatabaseBackupConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNDatabaseBackupConfigFileName(installDir));
        }

        public static string GetKeyValueFromUNICORNConfigurationManagerConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNConfigurationManagerConfigFileName(installDir));
        }

        /// <summary>
        /// The service tool config is looked for in GetBinFolder's folder, not in the one
        /// GetUNICORNServiceToolBinFolder would find, so an install holding only service tool files
        /// makes this call throw ArgumentException.
        /// </summary>
        public static string GetKeyValueFromUNICORNServiceToolConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNServiceToolConfigFileName(installDir));
        }

        /// <summary>
        /// Unlike the other wrappers, this one checks the resolved name itself, so a missing
        /// support config returns string.Empty without the reader logging an error. A null
        /// installDir gives null from the resolver, and IsNullOrEmpty catches that case as well.
        /// </summary>
        public static string GetKeyValueFromUNICORNSupportServiceConfigFile(string theKey, string installDir)
        {
            string lUnicornSupportServiceConfigFileName = GetUNICORNSupportServiceConfigFile(installDir);
            if (string.IsNullOrEmpty(lUnicornSupportServiceConfigFileName))
            {
                return string.Empty;
            }

            return GetKeyValueFromConfigFile(theKey, lUnicornSupportServiceConfigFileName);
        }

        /// <summary>
        /// Unlike most resolvers, this one returns the .exe.config when it exists; otherwise it
        /// returns the .dll.config path even if that file is absent too. Example: a bin holding
        /// only UNICORNClient.dll.config gives ...\bin\UNICORNClient.dll.config, while a bin
        /// holding both gives the .exe.config. Callers that need an existing file must still check
        /// File.Exists, as the ChangeValueIn... methods do.
        /// </summary>
        public static string GetUNICORNClientConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                // GetBinFolder probes the disk again on each call, so the two path lines each
                // repeat the marker search.
                string lResult = Path.Combine(GetBinFolder(installDir), mUNICORNClientConfigFile);
                string lResultCore = Path.Combine(GetBinFolder(installDir), mUNICORNClientConfigFileCore);
                if (!File.Exists(lResult))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        /// <summary>
        /// Same preference as the client resolver, but the folder comes from
        /// GetRemoteDeploymentServiceBinFolder. That method only returns a folder holding one of
        /// these two names, so when the .exe.config is absent the .dll.config there exists, and the
        /// path returned always names an existing file.
        /// </summary>
        public static string GetRemoteDeploymentConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetRemoteDeploymentServiceBinFolder(installDir), mRemoteDeploymentServiceConfigFile);
                string lResultCore = Path.Combine(GetRemoteDeploymentServiceBinFolder(installDir), mRemoteDeploymentServiceConfigFileCore);
                if (!File.Exists(lResult))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        /// <summary>
        /// Same pattern as the remote deployment resolver. GetQilinServerBinFolder only returns a
        /// folder holding one of the two names, so the path returned exists; a directory without
        /// either name throws ArgumentException.
        /// </summary>
        public static string GetQilinServerConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetQilinServerBinFolder(installDir), mQilinServerConfigFile);
                string lResultCore = Path.Combine(GetQilinServerBinFolder(installDir), mQilinServerConfigFileCore);
                if (!File.Exists(lResult))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }
        
        /// <summary>
        /// The preference is reversed from the client resolver: the .dll.config wins when it
        /// exists, and otherwise the .exe.config path is returned whether or not that file exists.
        /// The folder is located by GetBinFolder's markers, not by the evaluation's own files.
        /// </summary>
        public static string GetUNICORNEvaluationConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetBinFolder(installDir), mNewEvaluationConfigFile);
                string lResultCore = Path.Combine(GetBinFolder(installDir), mNewEvaluationConfigFileCore);
                if (File.Exists(lResultCore))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        /// <summary>
        /// Core-first, like the evaluation resolver. With neither file present, the .exe.config
        /// path is returned, and the ChangeValueIn... callers' File.Exists check then reports
        /// false.
        /// </summary>
        public static string GetUNICORNUserServerConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetBinFolder(installDir), UnicornUserServerConfigFileName);
                string lResultCore = Path.Combine(GetBinFolder(installDir), UnicornUserServerConfigFileNameCore);
                if (File.Exists(lResultCore))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        public static string GetUNICORNHDAServiceConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetBinFolder(installDir), mUNICORN_HDA_ServiceConfigFile);
                string lResultCore = Path.Combine(GetBinFolder(installDir), mUNICORN_HDA_ServiceConfigFileCore);
                if (File.Exists(lResultCore))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        /// <summary>
        /// GetDatabaseFolder has already checked these same two names, so whichever one is picked
        /// here exists. The .dll.config takes priority, in installDir\Database or, failing that, in
        /// installDir.
        /// </summary>
        public static string GetUNICORNDatabaseBackupConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetDatabaseFolder(installDir), mUNICORNDatabaseBackupConfigFile);
                string lResultCore = Path.Combine(GetDatabaseFolder(installDir), mUNICORNDatabaseBackupConfigFileCore);
                if (File.Exists(lResultCore))
                {
                    return lResultCore;
                }

                return lResult;
            }
            return string.Empty;
        }

        /// <summary>
        /// The folder comes from GetBinFolder, not from GetConfigurationManagerBinFolder. Because
        /// GetBinFolder also accepts the configuration manager config as one of its markers, an
        /// install holding only that file still resolves.
        /// </summary>
        public static string GetUNICORNConfigurationManagerConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetBinFolder(installDir), mUNICORNConfigurationManagerConfigFile);
                string lResultCore = Path.Combine(GetBinFolder(installDir), mUNICORNConfigurationManagerConfigFileCore);
                if (File.Exists(lResultCore))
                {
                    return lResultCore;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        /// <summary>
        /// Order of choice: the newer .dll.config name, then the legacy-named .dll.config, then the
        /// .exe.config path, which is returned even if it does not exist.
        /// </summary>
        public static string GetUNICORNServiceToolConfigFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResult = Path.Combine(GetBinFolder(installDir), mUNICORNServiceToolConfigFile);
                string lResultCoreLegacy = Path.Combine(GetBinFolder(installDir), mUNICORNServiceToolConfigFileLegacyCore);
                string lResultCore = Path.Combine(GetBinFolder(installDir), mUNICORNServiceToolConfigFileCore);
                if (File.Exists(lResultCore))
                {
                    return lResultCore;
                }

                if (File.Exists(lResultCoreLegacy))
                {
                    return lResultCoreLegacy;
                }
                return lResult; //Legacy .NET project
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the config resolvers, this returns string.Empty when neither executable exists.
        /// Its folder comes from GetUNICORNServiceToolBinFolder, which throws when no service tool
        /// config is present even if an executable is there.
        /// </summary>
        public static string GetUNICORNServiceToolFileName(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir))
            {
                string lResultLegacyName = Path.Combine(GetUNICORNServiceToolBinFolder(installDir), "UNICORNSrvTool.exe");
                string lResultCoreName = Path.Combine(GetUNICORNServiceToolBinFolder(installDir), "UNICORNServiceTool.exe");

                if (File.Exists(lResultCoreName))
                {
                    return lResultCoreName;
                }

                if (File.Exists(lResultLegacyName))
                {
                    return lResultLegacyName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefers installDir\Database, returning it when the .dll.config, or failing that the
        /// .exe.config, exists there. Otherwise it falls back to installDir itself if either name
        /// is present, and throws ArgumentException when neither place has one. Example: with only
        /// C:\App\UnicornBackup.exe.config, the Database checks fail, the fallback finds the file
        /// and C:\App is returned.
        /// </summary>
        private static string GetDatabaseFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string lDatabaseDir = Path.Combine(installDir, UNICORNDatabaseFolderName);

            var lResult = Path.Combine(lDatabaseDir, mUNICORNDatabaseBackupConfigFile);
            var lResultCore = Path.Combine(lDatabaseDir, mUNICORNDatabaseBackupConfigFileCore);

            // Switching lResult to the core name only when that file exists means the check below
            // fails only when both names are absent from the Database folder.
            if (File.Exists(lResultCore))
            {
                lResult = lResultCore;
            }

            if (!File.Exists(lResult))
            {
                lResult = Path.Combine(installDir, mUNICORNDatabaseBackupConfigFile);
                lResultCore = Path.Combine(installDir, mUNICORNDatabaseBackupConfigFileCore);
                // Either name in installDir is enough here, because
                // GetUNICORNDatabaseBackupConfigFileName makes the final choice between the two
                // files.
                if (File.Exists(lResult) || File.Exists(lResultCore))
                {
                    return installDir;
                }
                
                throw new ArgumentException(@"Could not find UNICORN database file in directory: " + installDir);
            }

            return lDatabaseDir;
        }

        /// <summary>
        /// The result is built from GetLsGatewayProgramDataFolder, so it sits under that method's
        /// fixed parent folder rather than mDisplayNameCompanyName.
        /// </summary>
        public static string GetLsGatewayConfigurationFolder()
        {
            return Path.Combine(GetLsGatewayProgramDataFolder(), mGatewayConfigurationFolder);
        }
        /// <summary>
        /// This file is under the client's Logs folder. Example:
        /// C:\ProgramData\Mimera\UNICORN\Logs\UNICORN Instrument Server Culture information.json.
        /// </summary>
        public static string GetUnicornInstrumentServerCultureInformationFilename()
        {
            return Path.Combine(GetUnicornClientProgramDataFolder(), LogsFolder, mUnicornInstrumentServerCultureInformationFilename);
        }

        /// <summary>
        /// Like the instrument-server file above, this sits in the client's program-data Logs
        /// folder. The path is only computed; neither the folder nor the file is created here.
        /// </summary>
        public static string GetLoggedInUserCultureInformationFilename()
        {
            return Path.Combine(GetUnicornClientProgramDataFolder(), LogsFolder, mLoggedInUserCultureInformationFilename);
        }

        public static string GetSystemUserCultureInformationFilename()
        {
            return Path.Combine(GetUnicornClientProgramDataFolder(), LogsFolder, mSystemUserCultureInformationFilename);
        }

        public static string GetLsGatewayProgramDataFolder()
        {
            // This folder sits under "CydaTra" rather than mDisplayNameCompanyName, unlike most
            // program-data folders here.
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"CydaTra", mDisplayNameLsGateway);
        }

        /// <summary>
        /// CommonApplicationData is the all-users ProgramData folder. Example:
        /// C:\ProgramData\Mimera\UNICORN.
        /// </summary>
        public static string GetUnicornClientProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameUNICORNClient);
        }

        /// <summary>
        /// Each of these joins the all-users application data folder, mDisplayNameCompanyName and a
        /// display-name or folder-name constant. Renaming one of those constants therefore moves
        /// the folder that existing installs use.
        /// </summary>
        public static string GetUnicornServiceToolProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameServiceTool);
        }

        public static string GetUnicornBootstrapperProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameUnicornBootstrapper);
        }

        public static string GetUnicornCommonComponentsProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameUnicornCommonComponents);
        }

        public static string GetUnicornDatabaseProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameUnicornDatabase);
        }
        public static string GetMonitorShutdownServiceProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameMonitorShutdownService);
        }
        public static string GetVcuProgramDataFolder()
        {
            // This folder also uses "CydaTra" as the parent, while the NextAkta variant below
            // uses mDisplayNameCompanyName.
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"CydaTra", mDisplayNameVcu);
        }
        public static string GetVcuNextAktaProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mFolderNameVcuNextAkta);
        }
        public static string GetMcuProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mFolderNameMcu);
        }
        public static string GetOpcServerProgramDataFolder()
        {
            // This uses a literal that equals mDisplayNameOpcServer's value, so renaming that
            // constant would not move this folder.
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, "UNICORN OPC Server");
        }
        public static string GetOpcExportTagToolProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameOpcExportTagTool);
        }
        public static string GetMyInstrumentsProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mFolderNameMyInstruments);
        }

        public static string GetLicenseServerProgramDataFolder()
        {
            // This folder name is a literal that appears in neither the display-name region nor
            // the product-name region.
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, @"eLicense server");
        }
        public static string GetRemoteDeploymentServiceProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameRDS);
        }
        
        public static string GetQilinServerProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameQilinServer);
        }

        public static string GetSecurityServerProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameSecurityServer);
        }

        public static string GetSecurityServerManagementToolProgramDataFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), mDisplayNameCompanyName, mDisplayNameSecurityServerManagementTool);
        }

        /// <summary>
        /// Each Logs folder is its program-data folder plus LogsFolder. Path.Combine only builds
        /// the string, so none of these methods creates or checks a directory.
        /// </summary>
        public static string GetSecurityServerLogsFolder()
        {
            return Path.Combine(GetSecurityServerProgramDataFolder(), LogsFolder);
        }

        public static string GetSecurityServerManagementToolLogsFolder()
        {
            return Path.Combine(GetSecurityServerManagementToolProgramDataFolder(), LogsFolder);
        }

        public static string GetRemoteDeploymentServiceLogsFolder()
        {
            return Path.Combine(GetRemoteDeploymentServiceProgramDataFolder(), LogsFolder);
        }
        public static string GetQilinServerLogsFolder()
        {
            return Path.Combine(GetQilinServerProgramDataFolder(), LogsFolder);
        }
        public static string GetServiceToolLogsFolder()
        {
            return Path.Combine(GetUnicornServiceToolProgramDataFolder(), LogsFolder);
        }
        public static string GetMcuLogsFolder()
        {
            return Path.Combine(GetMcuProgramDataFolder(), LogsFolder);
        }
        public static string GetOpcServerLogsFolder()
        {
            return Path.Combine(GetOpcServerProgramDataFolder(), LogsFolder);
        }
        public static string GetOpcExportTagToolLogsFolder()
        {
            return Path.Combine(GetOpcExportTagToolProgramDataFolder(), LogsFolder);
        }
        /// <summary>
        /// This inherits the fixed parent segment of GetVcuProgramDataFolder, so its logs live
        /// under a different parent from GetVcuNextAktaLogsFolder.
        /// </summary>
        public static string GetVcuLogsFolder()
        {
            return Path.Combine(GetVcuProgramDataFolder(), LogsFolder);
        }
        public static string GetVcuNextAktaLogsFolder()
        {
            return Path.Combine(GetVcuNextAktaProgramDataFolder(), LogsFolder);
        }
        public static string GetMyInstrumentsLogsFolder()
        {
            return Path.Combine(GetMyInstrumentsProgramDataFolder(), LogsFolder);
        }
        public static string GetLsGatewayLogsFolder()
        {
            return Path.Combine(GetLsGatewayProgramDataFolder(), LogsFolder);
        }
        public static string GetMonitorShutdownServiceLogsFolder()
        {
            return Path.Combine(GetMonitorShutdownServiceProgramDataFolder(), LogsFolder);
        }

        /// <summary>
        /// Either config name in bin wins over installDir. If neither place has one, it throws
        /// ArgumentException, and a null, empty or missing installDir throws
        /// DirectoryNotFoundException, because Directory.Exists returns false for those.
        /// </summary>
        private static string GetConfigurationManagerBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);

            var lResult = Path.Combine(binFolder, mUNICORNConfigurationManagerConfigFile);
            var lResultCore = Path.Combine(binFolder, mUNICORNConfigurationManagerConfigFileCore);

            if (File.Exists(lResult) || File.Exists(lResultCore))
            {
                return binFolder;
            }
            lResult = Path.Combine(installDir, mUNICORNConfigurationManagerConfigFile);
            lResultCore = Path.Combine(installDir, mUNICORNConfigurationManagerConfigFileCore);
            if (File.Exists(lResult) || File.Exists(lResultCore))
            {
                return installDir;
            }
            throw new ArgumentException(@"Could not find UNICORN Configuration Manager files in directory: " + installDir);
        }
        /// <summary>
        /// Same two-step probe, this time keyed on the remote deployment config names.
        /// GetRemoteDeploymentConfigFileName relies on this method throwing rather than returning a
        /// folder without either file.
        /// </summary>
        public static string GetRemoteDeploymentServiceBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);

            var lResult = Path.Combine(binFolder, mRemoteDeploymentServiceConfigFile);
            var lResultCore = Path.Combine(binFolder, mRemoteDeploymentServiceConfigFileCore);

            if (File.Exists(lResult) || File.Exists(lResultCore))
            {
                return binFolder;
            }
            lResult = Path.Combine(installDir, mRemoteDeploymentServiceConfigFile);
            lResultCore = Path.Combine(installDir, mRemoteDeploymentServiceConfigFileCore);
            if (File.Exists(lResult) || File.Exists(lResultCore))
            {
                return installDir;
            }
            throw new ArgumentException(@"Could not find Remote Deployment files in directory: " + installDir);
        }
        /// <summary>
        /// Same probe, keyed on the Qilin server config names, and GetQilinServerConfigFileName
        /// relies on it in the same way.
        /// </summary>
        public static string GetQilinServerBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);

            var lResult = Path.Combine(binFolder, mQilinServerConfigFile);
            var lResultCore = Path.Combine(binFolder, mQilinServerConfigFileCore);

            if (File.Exists(lResult) || File.Exists(lResultCore))
            {
                return binFolder;
            }
            lResult = Path.Combine(installDir, mQilinServerConfigFile);
            lResultCore = Path.Combine(installDir, mQilinServerConfigFileCore);
            if (File.Exists(lResult) || File.Exists(lResultCore))
            {
                return installDir;
            }
            throw new ArgumentException(@"Could not find QilinServer files in directory: " + installDir);
        }

        /// <summary>
        /// Tries five markers in a fixed order: client config, database backup config,
        /// configuration manager config, remote deployment config, then Qilin config. Each marker
        /// is checked in bin and then in installDir before the next marker is tried, so a root
        /// holding the client config with a Qilin config in bin resolves to the root. It throws
        /// ArgumentException when no marker is found.
        /// </summary>
        private static string GetBinFolder(string installDir)
        {
            // The first probe throws DirectoryNotFoundException for a missing installDir, so that
            // error surfaces before any marker fallback runs.
            string lResult = GetBinFolder(installDir, mUNICORNClientConfigFile, mUNICORNClientConfigFileCore);
            if (string.IsNullOrEmpty(lResult))
            {
                lResult = GetBinFolder(installDir, mUNICORNDatabaseBackupConfigFile, mUNICORNDatabaseBackupConfigFileCore); // if this does not exists, try with another key
            }
            if (string.IsNullOrEmpty(lResult))
            {
                lResult = GetBinFolder(installDir, mUNICORNConfigurationManagerConfigFile, mUNICORNConfigurationManagerConfigFileCore); // if this does not exists, try with another key
            }
            if (string.IsNullOrEmpty(lResult))
            {
                lResult = GetBinFolder(installDir, mRemoteDeploymentServiceConfigFile, mRemoteDeploymentServiceConfigFileCore); // if this does not exists, try with another key
            }
            if (string.IsNullOrEmpty(lResult))
            {
                lResult = GetBinFolder(installDir, mQilinServerConfigFile, mQilinServerConfigFileCore); // if this does not exists, try with another key
            }
            if (!string.IsNullOrEmpty(lResult))
            {
                return lResult;
            }
            throw new ArgumentException(@"Could not find UNICORN files in directory: " + installDir);
        }

        /// <summary>
        /// Returns string.Empty instead of throwing when neither name is found, which lets the
        /// caller move on to the next marker. The order of the two File.Exists checks inside each
        /// place does not change the result, since either hit returns the same folder.
        /// </summary>
        private static string GetBinFolder(string installDir, string configFile, string configFileCore)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);
            string fileToCheckBackup = Path.Combine(binFolder, configFile);
           
            if (File.Exists(Path.Combine(binFolder, configFileCore)) || File.Exists(fileToCheckBackup))
            {
                return binFolder;
            }
            string installDirFileToCheckBackup = Path.Combine(installDir, configFile);
            string installDirFileToCheck = Path.Combine(installDir, configFileCore);
            if (File.Exists(installDirFileToCheckBackup) || File.Exists(installDirFileToCheck))
            {
                return installDir;
            }
            return string.Empty;
        }

        /// <summary>
        /// This probes for the gateway executable itself, not for a config file. Bin wins when it
        /// holds the executable, installDir is used otherwise, and ArgumentException is thrown when
        /// neither holds it.
        /// </summary>
        public static string GetGatewayBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string lBinFolder = Path.Combine(installDir, UNICORNBinFolder);

            if (!File.Exists(Path.Combine(lBinFolder, "LSGateway.exe")))
            {
                if (File.Exists(Path.Combine(installDir, "LSGateway.exe")))
                {
                    return installDir;
                }
                throw new ArgumentException(@"Could not find UNICORN files in directory: " + installDir);
            }
            return lBinFolder;
        }

        /// <summary>
        /// Same executable-based probe, using VirtualControlUnitNextAktaFileName.
        /// </summary>
        public static string GetVcuNextAktaBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);

            if (!File.Exists(Path.Combine(binFolder, VirtualControlUnitNextAktaFileName)))
            {
                if (File.Exists(Path.Combine(installDir, VirtualControlUnitNextAktaFileName)))
                {
                    return installDir;
                }
                throw new ArgumentException(@"Could not find VCU files in directory: " + installDir);
            }
            return binFolder;
        }

        /// <summary>
        /// Despite its name, this returns the bin folder or installDir, whichever holds
        /// MultipurposeControlUnitFileName, in the same way as the other executable probes.
        /// </summary>
        public static string GetMcuFolderFullName(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);

            if (!File.Exists(Path.Combine(binFolder, MultipurposeControlUnitFileName)))
            {
                if (File.Exists(Path.Combine(installDir, MultipurposeControlUnitFileName)))
                {
                    return installDir;
                }
                throw new ArgumentException(@"Could not find MCU files in directory: " + installDir);
            }
            return binFolder;
        }

        /// <summary>
        /// Same executable-based probe, using MyInstrumentFileName.
        /// </summary>
        public static string GetMyInstrumentBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string binFolder = Path.Combine(installDir, UNICORNBinFolder);

            if (!File.Exists(Path.Combine(binFolder, MyInstrumentFileName)))
            {
                if (File.Exists(Path.Combine(installDir, MyInstrumentFileName)))
                {
                    return installDir;
                }
                throw new ArgumentException(@"Could not find MyInstrument files in directory: " + installDir);
            }
            return binFolder;
        }

        /// <summary>
        /// Any of the three service tool config names counts as a hit, in bin first and then in
        /// installDir. The folder is returned without saying which of the three files was found.
        /// </summary>
        public static string GetUNICORNServiceToolBinFolder(string installDir)
        {
            if (!Directory.Exists(installDir))
            {
                throw new DirectoryNotFoundException(@"Directory '" + installDir + "' not found");
            }
            string lBinFolder = Path.Combine(installDir, UNICORNBinFolder);

            var lResult = Path.Combine(lBinFolder, mUNICORNServiceToolConfigFile);
            var lResultLegacyCore = Path.Combine(lBinFolder, mUNICORNServiceToolConfigFileLegacyCore);
            var lResultCore = Path.Combine(lBinFolder, mUNICORNServiceToolConfigFileCore);
            // First check Unicorn R2 or later release
            if (File.Exists(lResult) || File.Exists(lResultLegacyCore) || File.Exists(lResultCore))
            {
                return lBinFolder;
            }
            lResult = Path.Combine(installDir, mUNICORNServiceToolConfigFile);
            lResultLegacyCore = Path.Combine(installDir, mUNICORNServiceToolConfigFileLegacyCore);
            lResultCore = Path.Combine(installDir, mUNICORNServiceToolConfigFileCore);
            // If not exist in UNICORN R2 or later release, check UNICORN R1.1 release
            if (File.Exists(lResult) || File.Exists(lResultLegacyCore) || File.Exists(lResultCore))
            {
                return installDir;
            }
            throw new ArgumentException(@"Could not find UNICORN ServiceTool files in directory: " + installDir);
        }

        /// <summary>
        /// A null installDir returns null. An empty or missing one throws
        /// DirectoryNotFoundException from GetBinFolder, because only null is tested here. The
        /// .dll.config wins when it exists; otherwise the .exe.config path is returned unchecked.
        /// </summary>
        public static string GetUNICORNInstrumentServerConfigFile(string installDir)
        {
            if (installDir == null)
            {
                return null;
            }

            string lResult = Path.Combine(GetBinFolder(installDir), mUNICORNInstrumentServerConfigFile);
            string lResultCore = Path.Combine(GetBinFolder(installDir), mUNICORNInstrumentServerConfigFileCore);
            if (!File.Exists(lResultCore))
            {
                return lResult; //Legacy
            }
            return lResultCore;

        }

        /// <summary>
        /// Returns string.Empty rather than a path when the file is missing, so callers can test
        /// the result with IsNullOrEmpty. GetBinFolder can still throw when installDir exists but
        /// holds no marker file.
        /// </summary>
        public static string GetUNICORNSupportServiceConfigFile(string installDir)
        {
            if (installDir == null)
            {
                return null;
            }

            string lResult = Path.Combine(GetBinFolder(installDir), UnicornSupportServiceConfigFileName); //SupportService is only for .NET 4.8, no ,NET6/8
            if (!File.Exists(lResult))
            {
                return string.Empty;
            }
            return lResult;

        }

        /// <summary>
        /// Gives the same choice as GetUNICORNUserServerConfigFileName, except for the input
        /// checks: null returns null, while an empty or missing installDir throws instead of
        /// returning string.Empty.
        /// </summary>
        public static string GetUNICORNUserServerConfigFile(string installDir)
        {
            if (installDir == null)
            {
                return null;
            }

            string lResult = Path.Combine(GetBinFolder(installDir), UnicornUserServerConfigFileName);
            string lResultCore = Path.Combine(GetBinFolder(installDir), UnicornUserServerConfigFileNameCore);
            if (!File.Exists(lResultCore))
            {
                return lResult; //Legacy
            }
            return lResultCore;

        }

        /// <summary>
        /// There is no input guard here, so a null, empty or missing installDir throws
        /// DirectoryNotFoundException from GetBinFolder.
        /// </summary>
        public static string GetSystemInstallationConfigFile(string installDir)
        {
            string lResult = Path.Combine(GetBinFolder(installDir), mSystemInstallationConfigFile);
            string lResultCore = Path.Combine(GetBinFolder(installDir), mSystemInstallationConfigFileCore);
            if (!File.Exists(lResultCore))
            {
                return lResult; //Legacy 
            }
            return lResultCore;
        }

        /// <summary>
        /// A null installDir gives a null path, which the reader's catch turns into a logged error
        /// and string.Empty; an empty installDir throws before the read starts.
        /// </summary>
        public static string GetKeyValueFromUNICORNInstrumentServerConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetUNICORNInstrumentServerConfigFile(installDir));
        }

        public static string GetKeyValueFromSystemInstallationConfigFile(string theKey, string installDir)
        {
            return GetKeyValueFromConfigFile(theKey, GetSystemInstallationConfigFile(installDir));
        }

        /// <summary>
        /// Loads the whole file with external resolution switched off and returns the value
        /// attribute of the first /configuration/appSettings/add element whose key equals theKey.
        /// Every failure, from a null or missing path to malformed XML, is caught and logged, and
        /// the method returns string.Empty. That is the same result as a missing key, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        private static string GetKeyValueFromConfigFile(string theKey, string theConfigFile)
        {
            XmlDocument lDoc = new XmlDocument() { XmlResolver = null };
            FileStream lFileReader = null;
            XmlReader lReader = null;
            try
            {
                // Resets the file's attributes to Normal, which clears read-only and hidden, even
                // though this method only reads. A null or empty path throws at this point and
                // lands in the catch.
                File.SetAttributes(theConfigFile, FileAttributes.Normal);
                // This FileStream constructor opens the file with read/write access, so a file the
                // process may read but not write fails here, and the method returns string.Empty.
                lFileReader = new FileStream(theConfigFile, FileMode.Open);
                XmlReaderSettings lSettings = new XmlReaderSettings() { XmlResolver = null };
                // Disable XXE
                lReader = XmlReader.Create(lFileReader, lSettings);
                lDoc.Load(lReader);
                // The reader and stream are closed before the search; the finally block disposes
                // them again, which covers the case where Load throws before reaching these lines.
                lReader.Close();
                lFileReader.Close();

                // theKey is placed between single quotes in the XPath, so a key containing a
                // single quote makes the expression invalid, and the resulting exception is logged
                // like any other failure.
                XmlNodeList lToSetCollection = lDoc.SelectNodes("/configuration/appSettings/add[@key='" + theKey + "']");

                if (lToSetCollection != null)
                {
                    foreach (XmlNode lNode in lToSetCollection)
                    {
                        if (lNode.Attributes != null)
                        {
                            // The first matching element wins, and any later duplicates of the key
                            // are ignored. An element without a value attribute makes the indexer
                            // return null, the access throws, and the catch returns string.Empty.
                            return lNode.Attributes["value"].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Failed to get value from config file: " + ex.Message);
            }
            finally
            {
                lReader?.Dispose();

                lFileReader?.Dispose();
            }

            return string.Empty;
        }

        /// <summary>
        /// Updates theKey in every file named by GetAllUnicornConfigFiles that exists in the folder
        /// GetBinFolder finds, so the .exe.config and .dll.config of one program are both changed
        /// when both are present. Returns true if at least one file held the key. Exceptions from
        /// GetBinFolder or from a malformed file propagate, and files already written stay changed.
        /// </summary>
        public static bool ChangeValueInConfigFiles(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;
            foreach (string lConfigFile in GetAllUnicornConfigFiles())
            {
                // GetBinFolder runs again for each of the 14 names, repeating its disk probe every
                // time; the folder it finds is the same for all of them.
                string theConfigFile = Path.Combine(GetBinFolder(installDir), lConfigFile);
                if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
                {
                    lResult = true;
                }
            }

            return lResult;
        }

        /// <summary>
        /// File.Exists also rejects an empty path, so a missing install directory returns false
        /// instead of throwing. Only a directory that exists but holds no marker file makes the
        /// resolver throw.
        /// </summary>
        public static bool ChangeValueInConfigurationManagerConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            string theConfigFile = GetUNICORNConfigurationManagerConfigFileName(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }
            return lResult;
        }

        /// <summary>
        /// The resolver guarantees an existing file whenever it returns a path, so false here means
        /// either an empty path from a missing directory or a file without the key.
        /// </summary>
        public static bool ChangeValueInRemoteDeploymentConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            var theConfigFile = GetRemoteDeploymentConfigFileName(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }
            return lResult;
        }

        public static bool ChangeValueInQilinServerConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            var theConfigFile = GetQilinServerConfigFileName(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }
            return lResult;
        }

        /// <summary>
        /// GetDatabaseFolder throws ArgumentException for an existing directory that has no backup
        /// config, and that exception passes through this method uncaught.
        /// </summary>
        public static bool ChangeValueInDatabaseConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            var theConfigFile = GetUNICORNDatabaseBackupConfigFileName(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }
            return lResult;
        }

        /// <summary>
        /// The config file is looked for in GetBinFolder's folder, so the service tool's own files
        /// do not locate it; see GetUNICORNServiceToolConfigFileName.
        /// </summary>
        public static bool ChangeValueInUNICORNServiceToolConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            var theConfigFile = GetUNICORNServiceToolConfigFileName(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }
            return lResult;
        }

        public static bool ChangeValueInUNICORNClientConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            string theConfigFile = GetUNICORNClientConfigFileName(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }

            return lResult;
        }

        /// <summary>
        /// A null installDir yields a null path, File.Exists(null) is false, and the method returns
        /// false. An empty installDir throws DirectoryNotFoundException instead.
        /// </summary>
        public static bool ChangeValueInUNICORNInstrumentServerConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            string theConfigFile = GetUNICORNInstrumentServerConfigFile(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }

            return lResult;
        }

        /// <summary>
        /// When the support config is absent, the resolver returns string.Empty and this method
        /// returns false, because no .dll.config form is tried.
        /// </summary>
        public static bool ChangeValueInUNICORNSupportServiceConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            string theConfigFile = GetUNICORNSupportServiceConfigFile(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }

            return lResult;
        }

        public static bool ChangeValueInUNICORNUserServerConfigFile(string theKey, string setValue, string installDir, bool hideValueInLog = false)
        {
            bool lResult = false;

            string theConfigFile = GetUNICORNUserServerConfigFile(installDir);
            if (File.Exists(theConfigFile) && ChangeValueInConfigFile(theKey, setValue, theConfigFile, hideValueInLog))
            {
                lResult = true;
            }

            return lResult;
        }

        /// <summary>
        /// Reads the file, sets value on every add element whose key equals theKey, logs each
        /// update (leaving out the value when hideValueInLog is true), and saves to the same path.
        /// It never adds a missing key; AddAppSettingsValueToConfigFile does that. Returns true
        /// when at least one element matched and false when the file is absent. Unlike the reader,
        /// it lets load and save errors propagate.
        /// </summary>
        public static bool ChangeValueInConfigFile(string theKey, string newValue, string theConfigFile, bool hideValueInLog = false)
        {
            bool lResult = false;
            if (File.Exists(theConfigFile))
            {
                XmlDocument lDoc = new XmlDocument() { XmlResolver = null };
                // Clearing the attributes lets Save overwrite a file that was marked read-only.
                File.SetAttributes(theConfigFile, FileAttributes.Normal);
                FileStream lFileReader = new FileStream(theConfigFile, FileMode.Open);
                XmlReaderSettings lSettings = new XmlReaderSettings() { XmlResolver = null };
                // Disable XXE
                XmlReader lReader = XmlReader.Create(lFileReader, lSettings);
                try
                {
                    lDoc.Load(lReader);
                }
                finally
                {
                    lReader.Close();
                    // The stream is closed, also when the load fails, before Save below reopens
                    // the same path for writing.
                    lFileReader.Close();
                    lReader.Dispose();
                    lFileReader.Dispose();
                }

                // The same single-quote rule as in the reader applies to theKey here, but the
                // exception for an invalid key is not caught.
                XmlNodeList lToSetCollection = lDoc.SelectNodes("/configuration/appSettings/add[@key='" + theKey + "']");

                if (lToSetCollection != null && lToSetCollection.Count > 0)
                {
                    foreach (XmlNode lNode in lToSetCollection)
                    {
                        // hideValueInLog removes only the new value from the log line; the key
                        // name and the file path are still written.
                        if (hideValueInLog)
                        {
                            LogFile.Out("Update " + theKey + " in file: {"
                            + new FileInfo(theConfigFile).Directory + "} " + new FileInfo(theConfigFile).Name
                            + Environment.NewLine);
                        }
                        else
                        {
                            LogFile.Out("Update " + theKey + " to " + newValue + " in file: {"
                            + new FileInfo(theConfigFile).Directory + "} " + new FileInfo(theConfigFile).Name
                            + Environment.NewLine);
                        }
                        if (lNode.Attributes != null)
                        {
                            lNode.Attributes["value"].Value = newValue;
                        }
                        // The result becomes true once for any match, so a key that appears
                        // several times still yields a single true.
                        lResult = true;
                    }
                }
                // Saved even when no element matched. XmlDocument re-serializes the whole
                // document, so the file's formatting may change even though no values did.
                lDoc.Save(theConfigFile);

            }
            return lResult;
        }

        /// <summary>
        /// Upserts a key: it sets value on every existing match, or else appends a new add element.
        /// With no match and no appSettings element, nothing is added, yet the file is still saved.
        /// There is no existence check, so a missing file throws from File.SetAttributes, and
        /// values are always logged in full.
        /// </summary>
        public static void AddAppSettingsValueToConfigFile(string file, string theKey, string newValue)
        {
            XmlDocument lDoc = new XmlDocument() { XmlResolver = null };
            File.SetAttributes(file, FileAttributes.Normal);
            FileStream lFileReader = new FileStream(file, FileMode.Open);
            XmlReaderSettings lSettings = new XmlReaderSettings() { XmlResolver = null };
            // Disable XXE
            XmlReader lReader = XmlReader.Create(lFileReader, lSettings);
            try
            {
                lDoc.Load(lReader);
            }
            finally
            {
                lReader.Close();
                lFileReader.Close();
                lReader.Dispose();
                lFileReader.Dispose();
            }

            XmlNodeList lToSetCollection = lDoc.SelectNodes("/configuration/appSettings/add[@key='" + theKey + "']");

            // If any element matches, only the update branch runs, so duplicates are all updated
            // and no new element is appended.
            if (lToSetCollection != null && lToSetCollection.Count > 0)
            {
                foreach (XmlNode lNode in lToSetCollection)
                {
                    LogFile.Out("Update " + theKey + " to " + newValue + " in file: {"
                        + new FileInfo(file).Directory + "} " + new FileInfo(file).Name
                        + Environment.NewLine);
                    if (lNode.Attributes != null)
                    {
                        lNode.Attributes["value"].Value = newValue;
                    }
                }
            }
            else
            {
                XmlNodeList lToGetParentCollection = lDoc.GetElementsByTagName("appSettings");
                // GetElementsByTagName searches the whole document in document order, so the new
                // element goes under the first appSettings element, wherever it is nested.
                if (lToGetParentCollection.Count > 0)
                {
                    var lAppSettingNode = lDoc.CreateElement("add");
                    var lAppSettingKeyAttribute = lDoc.CreateAttribute("key");
                    lAppSettingKeyAttribute.Value = theKey;
                    var lAppSettingValueAttribute = lDoc.CreateAttribute("value");
                    lAppSettingValueAttribute.Value = newValue;

                    // The key attribute is attached before the value attribute, so the element is
                    // written as add key="..." value="...".
                    lAppSettingNode.SetAttributeNode(lAppSettingKeyAttribute);
                    lAppSettingNode.SetAttributeNode(lAppSettingValueAttribute);
                    LogFile.Out("Added " + theKey + " with value " + newValue + " to file: " + new FileInfo(file).Name +
                                Environment.NewLine);
                    lToGetParentCollection[0].AppendChild(lAppSettingNode);
                }
            }

            lDoc.Save(file);
        }

        /// <summary>
        /// Removes every add element whose key equals theKey and then saves. When nothing matches,
        /// it returns before Save, so the file's content stays as it was even though its attributes
        /// were already reset to Normal.
        /// </summary>
        public static void RemoveAppSettingsKeyFromConfigFile(string file, string theKey)
        {
            XmlDocument lDoc = new XmlDocument() { XmlResolver = null };
            File.SetAttributes(file, FileAttributes.Normal);
            FileStream lFileReader = new FileStream(file, FileMode.Open);
            XmlReaderSettings lSettings = new XmlReaderSettings() { XmlResolver = null };
            // Disable XXE
            XmlReader lReader = XmlReader.Create(lFileReader, lSettings);
            try
            {
                lDoc.Load(lReader);
            }
            finally
            {
                lReader.Close();
                lFileReader.Close();
                lReader.Dispose();
                lFileReader.Dispose();
            }

            XmlNodeList nodeList = lDoc.SelectNodes("/configuration/appSettings/add[@key='" + theKey + "']");

            if (nodeList != null && nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node.ParentNode != null)
                    {
                        node.ParentNode.RemoveChild(node);
                        LogFile.Out("Key '" + theKey + "' removed from file: " + new FileInfo(file).Name +
                                    Environment.NewLine);
                    }
                }
            }
            else
            {
                // Returning here skips Save, so a key that is absent causes no rewrite of the
                // file.
                return;
            }
            lDoc.Save(file);
        }

        /// <summary>
        /// Maps a Windows Installer upgrade code to the product code installed under it. It returns
        /// that product's install location only when InstallationUtilities reports an installed
        /// version; an unknown code or an uninstalled product gives string.Empty.
        /// </summary>
        public static string GetInstallPath(string upgradeCode)
        {
            string lProductCode = InstallationUtilities.GetProductCodeFromUpgradeCode(upgradeCode);
            // Both checks are needed: a product code may be found while GetInstalledVersion
            // reports nothing, and in that case no location is returned.
            if (!string.IsNullOrEmpty(lProductCode) && InstallationUtilities.GetInstalledVersion(lProductCode, false) != null)
            {
                return InstallationUtilities.GetInstalledInstallLocation(lProductCode);
            }
            return string.Empty;
        }
        /// <summary>
        /// Each wrapper passes one upgrade code from the codes region. Check an empty result before
        /// handing it to the installDir-based resolvers, which treat an empty directory in
        /// different ways: some return empty, some throw.
        /// </summary>
        public static string GetUnicornClientInstallPath()
        {
            return GetInstallPath(UNICORNClientUpgradeCode);
        }
        public static string GetUnicornDatabaseInstallPath()
        {
            return GetInstallPath(UnicornDatabaseUpgradeCode);
        }

        public static string GetGeLicenseServerInstallPath()
        {
            return GetInstallPath(CydaTraLicenseServerUpgradeCode);
        }

        public static string GetMimeraLicenseServerInstallPath()
        {
            return GetInstallPath(MimeraLicenseServerUpgradeCode);
        }

        public static string GetOpcServerInstallPath()
        {
            return GetInstallPath(OpcServerUpgradeCode);
        }

        public static string GetOpcExportTagToolInstallPath()
        {
            return GetInstallPath(OpcExportTagToolUpgradeCode);
        }

        public static string GetUnicornCommonComponentsInstallPath()
        {
            return GetInstallPath(UnicornCommonComponentsUpgradeCode);
        }

        public static string GetLsGatewayInstallPath()
        {
            return GetInstallPath(LsGatewayUpgradeCode);
        }

        public static string GetMcuInstallPath()
        {
            return GetInstallPath(McuUpgradeCode);
        }

        public static string GetVcuInstallPath()
        {
            return GetInstallPath(VcuUpgradeCode);
        }

        public static string GetRemoteDeploymentServiceInstallPath()
        {
            return GetInstallPath(RemoteDeploymentServiceUpgradeCode);
        }

        public static string GetQilinServerInstallPath()
        {
            return GetInstallPath(QilinServerUpgradeCode);
        }

        public static string GetSecurityServerInstallPath()
        {
            return GetInstallPath(SecurityServerUpgradeCode);
        }

        public static string GetSecurityServerManagementToolInstallPath()
        {
            return GetInstallPath(SecurityServerManagementToolUpgradeCode);
        }

        public static string GetUnicornServiceToolInstallPath()
        {
            return GetInstallPath(UnicornServiceToolUpgradeCode);
        }

        public static string GetVcuNextAktaInstallPath()
        {
            return GetInstallPath(VcuNextAktaUpgradeCode);
        }

        /// <summary>
        /// Returns the same path as GetRemoteDeploymentServiceToInstallFolder below; both sit under
        /// the remote deployment program-data folder.
        /// </summary>
        public static string GetSecurityServerToInstallFolder()
        {
            return Path.Combine(GetRemoteDeploymentServiceProgramDataFolder(), "ToInstall");
        }

        public static string GetRemoteDeploymentServiceToInstallFolder()
        {
            return Path.Combine(GetRemoteDeploymentServiceProgramDataFolder(), "ToInstall");
        }

        /// <summary>
        /// Each Installation folder is the component's Logs folder plus Installation, so these
        /// paths follow any change to LogsFolder or to the program-data folder name.
        /// </summary>
        public static string GetOpcServerLogsInstallationFolder()
        {
            return Path.Combine(GetOpcServerLogsFolder(), "Installation");
        }

        public static string GetOpcExportTagToolLogsInstallationFolder()
        {
            return Path.Combine(GetOpcExportTagToolLogsFolder(), "Installation");
        }

        public static string GetMcuLogsInstallationFolder()
        {
            return Path.Combine(GetMcuLogsFolder(), "Installation");
        }

        public static string GetVcuNextAktaLogsInstallationFolder()
        {
            return Path.Combine(GetVcuNextAktaLogsFolder(), "Installation");
        }

        /// <summary>
        /// This folder sits under the My Instruments Logs folder, like the other Installation
        /// folders, and is only computed, never created.
        /// </summary>
        public static string GetMyInstrumentInstallationFolder()
        {
            return Path.Combine(GetMyInstrumentsLogsFolder(), "Installation");
        }

        #endregion
    }
}
