/*
 * Creates a folder under the system temp path with a dashless GUID in its name, writes files into
 * it on request and deletes it with all its contents on Dispose.
 */
using System;
using System.IO;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// A new folder under the temp folder, removed again on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mci-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name, string text = "")
        {
            string file = System.IO.Path.Combine(Path, name);
            // Creating the parent directory lets a name include subfolders, for example "a/b.txt".
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
        }
    }
}
