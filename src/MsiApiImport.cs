using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Mimera.Common.Installation
{


/// <summary>
/// Declarations for the Windows Installer functions that a custom action uses to reach its
/// running installer session. Every function returns a Windows error code: 0 for success, 234
/// when a buffer is too small (the size then holds the length needed), 259 when a view has no
/// more rows.
/// </summary>
public static class MsiApiImport
{
	public const uint ErrorSuccess = 0;
	public const uint ErrorMoreData = 234;
	public const uint ErrorNoMoreItems = 259;
	public const int InstallMessageInfo = 0x04000000;
	public const int MsiModifyInsertTemporary = 7;

	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiGetProperty (IntPtr hInstall, string szName, [Out] StringBuilder szValueBuf, ref uint pcchValueBuf);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiSetProperty (IntPtr hInstall, string szName, string szValue);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiSetTargetPath (IntPtr hInstall, string szFolder, string szFolderPath);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern int MsiProcessMessage (IntPtr hInstall, int eMessageType, IntPtr hRecord);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr MsiCreateRecord (uint cParams);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiRecordSetString (IntPtr hRecord, uint iField, string szValue);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiRecordSetInteger (IntPtr hRecord, uint iField, int iValue);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiRecordGetString (IntPtr hRecord, uint iField, [Out] StringBuilder szValueBuf, ref uint pcchValueBuf);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern int MsiRecordGetInteger (IntPtr hRecord, uint iField);
	/// <summary>
	/// Returns a database handle, or IntPtr.Zero when the session handle is not valid. The
	/// handle must be closed with MsiCloseHandle.
	/// </summary>
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern IntPtr MsiGetActiveDatabase (IntPtr hInstall);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiDatabaseOpenView (IntPtr hDatabase, string szQuery, out IntPtr phView);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiViewExecute (IntPtr hView, IntPtr hRecord);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiViewFetch (IntPtr hView, out IntPtr phRecord);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiViewModify (IntPtr hView, int eModifyMode, IntPtr hRecord);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiViewClose (IntPtr hView);
	[DllImport("msi.dll", CharSet = CharSet.Unicode)]
	public static extern uint MsiCloseHandle (IntPtr hAny);
}

}
