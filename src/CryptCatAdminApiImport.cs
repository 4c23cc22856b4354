/*
 * P/Invoke declarations for the wintrust.dll catalog administration API. The calls are used in
 * order: acquire an admin context, add or remove a catalog through it, release the catalog info
 * handle that adding returns, then release the context. Every import sets SetLastError, so
 * Marshal.GetLastWin32Error gives the Windows error after a failed call.
 */
using System;
using System.Runtime.InteropServices;


namespace Mimera.Common.Installation
{


public static class CryptCatAdminApiImport
{
	[DllImport("wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern bool CryptCATAdminAcquireContext (out IntPtr catAdminHandle, [In, MarshalAs (UnmanagedType.LPStruct)] Guid subsystem, [In] int flags);
	[DllImport("wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern bool CryptCATAdminReleaseContext ([In] IntPtr catAdminHandle, [In] int flags);
	[DllImport("wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern IntPtr CryptCATAdminAddCatalog ([In] IntPtr catAdminHandle, [In, MarshalAs (UnmanagedType.LPWStr)] string strFile, [In, MarshalAs (UnmanagedType.LPWStr)] string strBase, [In] int flags);
	[DllImport("wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern bool CryptCATAdminRemoveCatalog ([In] IntPtr catAdminHandle, [In, MarshalAs (UnmanagedType.LPWStr)] string strFile, [In] int flags);
	[DllImport("wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern bool CryptCATAdminReleaseCatalogContext ([In] IntPtr catAdminHandle, [In] IntPtr catInfoHandle, [In] int flags);
}

}
