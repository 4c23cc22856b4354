/*
 * Shared enums and account-name constants that the installation library's interfaces use as
 * parameter types and default values, for example the registry hive for IRegistryWorker and the
 * logging mode for IMsiHandler.
 */
using System;

namespace Mimera.Common.Installation
{


/// <summary>
/// Selects a registry hive. IRegistryWorker methods take it together with a subkey path to address
/// a key.
/// </summary>
public enum TopRegistryKey
{
	ClassesRoot,
	CurrentUser,
	LocalMachine,
	Users,
	CurrentConfig
}

public enum MsiPropertyType
{
	String,
	Int,
	Boolean,
	DelimitString,
	Path,
	IpAddress,
	Undefined
}

/// <summary>
/// IMsiHandler property calls default to ReadFromProperty. With no explicit values, the zero value
/// default(LoggingType) is Verbose, not Undefined.
/// </summary>
public enum LoggingType
{
	Verbose,
	ReadFromProperty,
	Silent,
	Undefined
}

public enum ComputerType
{
	Standard,
	RTU,
	WaveEPC
}

public enum InstallationMode
{
	InstallationMode,
	UpgradeMode,
	Remove,
	RepairMode,
	AbortMode,
	ModifyMode
}
public enum ReducedInstallationType
{
	NOT_REDUCED,
	CLIENT_INSTALL,
	CLIENT_UPGRADE,
	DATABASE_UPGRADE,
	FULL_UPGRADE,
	FULL_INSTALL,
}

public enum SetupType
{
	Full,
	Custom,
	Uninstall
}

/// <summary>
/// Account names written as domain or authority, a backslash, then the account name. In the C#
/// literals the doubled backslash stands for one backslash.
/// </summary>
public static class WellKnownUsers
{
	public const string AuthenticatedUsers = "NT AUTHORITY\\Authenticated Users";
	public const string Batch              = "NT AUTHORITY\\Batch";
	public const string BuiltinAdministrators         = "BUILTIN\\Administrators";
	public const string BuiltinGuests                 = "BUILTIN\\Guests";
	public const string BuiltinPowerUsers             = "BUILTIN\\Power Users";
	public const string BuiltinUsers                  = "BUILTIN\\Users";
	public const string Interactive                   = "NT AUTHORITY\\Interactive";
	public const string LocalAccount                  = "NT AUTHORITY\\Local account";
	public const string LocalAccountAndAdmin          = "NT AUTHORITY\\Local account and member of Administrators group";
	public const string LocalService                  = "NT AUTHORITY\\LocalService";
	public const string Network                       = "NT AUTHORITY\\Network";
	public const string NetworkService                = "NT AUTHORITY\\NetworkService";
	public const string Service                       = "NT AUTHORITY\\Service";
	public const string System = "NT AUTHORITY\\SYSTEM";
}
}
