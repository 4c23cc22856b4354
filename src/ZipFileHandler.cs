/*
 * Extracts a zip archive into a folder, creating the folders its entries need, and turns any
 * exception into a false result whose message is both returned and logged.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Mimera.Common.Installation
{
    public static class ZipFileHandler
    {
        /// <summary>
        /// Extracts every entry, with its subfolders, into the folder, replacing files of the same
        /// name. Returns false with the reason on failure.
        /// </summary>
        public static bool Unzip(string zipFile, string folder, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                string root = Path.GetFullPath(folder);
                using (ZipArchive archive = ZipFile.OpenRead(zipFile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                        // An entry with an empty Name is a folder entry, whose FullName ends in a
                        // slash, so it only creates that folder.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }

                        // An archive need not hold a folder entry for every file's folder, so the
                        // parent is created first; CreateDirectory does nothing when the folder
                        // already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries extracted before the failure stay on disk.
                errorMessage = ex.Message;
                LogFile.Out("ERROR: Could not unzip " + zipFile + ": " + ex.Message);
                return false;
            }

            return true;
        }
    }
}
