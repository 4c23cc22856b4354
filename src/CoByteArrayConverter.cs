using System.IO;
using System.Xml.Serialization;

namespace Mimera.Common.Installation
{
    public static class CoByteArrayConverter
    {
        public static byte[] ConvertObject(object theObj)
        {
            var ms = new MemoryStream();
            // The serializer uses the runtime type, so a reader must pass that same type to
            // ConvertObject or ConvertObjectFromFile.
            var serializer = new XmlSerializer(theObj.GetType());
            serializer.Serialize(ms, theObj);
            byte[] arr = ms.ToArray();
            ms.Close();
            ms.Dispose();
            return arr;
        }

        public static void ConvertObjectToFile(object theObj, string fileName)
        {
            // Deleting first means the stream below starts empty, so the length check passes and
            // the whole payload is written.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            var fl = new FileInfo(fileName);
            if (fl.DirectoryName != null && !Directory.Exists(fl.DirectoryName))
            {
                Directory.CreateDirectory(fl.DirectoryName);
            }

            using (var file = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                var ms = new MemoryStream();
                var serializer = new XmlSerializer(theObj.GetType());
                serializer.Serialize(ms, theObj);
                byte[] arr = ms.ToArray();
                if (file.Length == 0)
                {
                    file.Write(arr, 0, arr.Length);
                }

                ms.Dispose();
            }
        }

        public static object ConvertObject(byte[] arr, System.Type objtype)
        {
            var ms = new MemoryStream(arr);
            var serializer = new XmlSerializer(objtype);
            object obj = serializer.Deserialize(ms);
            ms.Close();
            return (obj);
        }

        public static object ConvertObjectFromFile(string fileName, System.Type objtype)
        {
            // A missing file gives the same null as a failed read.
            if (!File.Exists(fileName))
            {
                return null;
            }

            object obj = null;
            try
            {
                var fi = new FileInfo(fileName);
                using (FileStream file = fi.OpenRead())
                {
                    int len = (int)fi.Length;
                    var arr = new byte[len];
                    file.Read(arr, 0, len);
                    var ms = new MemoryStream(arr);
                    var serializer = new XmlSerializer(objtype);
                    obj = serializer.Deserialize(ms);
                    ms.Close();
                }
            }
            catch (System.Exception exc)
            {
                System.Console.Out.WriteLine("Could not read data, deleting the file: " + exc.Message);
                // A file that cannot be opened, read or deserialized is deleted and null is
                // returned, so the next load finds no file instead of failing on the same bad
                // data.
                File.Delete(fileName);
            }

            return (obj);
        }
    }
}
