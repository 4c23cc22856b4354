using System;
using System.IO;
using System.Linq;

namespace Mimera.Common.Installation
{
    public static class FileAndDirectoryHandler
    {
        /// <summary>
        /// Removes the folder with all it holds; read-only files are made writable first.
        /// </summary>
        public static void DeleteDirectory(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The matching file written last, or null when there is none or the folder is missing.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo folder, string pattern, SearchOption searchOption)
        {
            try
            {
                if (folder == null || !folder.Exists)
                {
                    return null;
                }

                return folder.GetFiles(pattern, searchOption).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not search " + folder?.FullName + ": " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// True when a probe file can be created and deleted in the folder.
        /// </summary>
        public static bool UserHasWritePermissions(string folder)
        {
            string probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }

                return !File.Exists(probe);
            }
            catch (Exception ex)
            {
                LogFile.Out("No write permissions in " + folder + ": " + ex.Message);
            }

            return false;
        }
    }
}
