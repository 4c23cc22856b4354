/*
 * Tests CoByteArrayConverter round trips of an object through a byte array and through an XML
 * file, and what happens when a file cannot be read back.
 */
using System;
using System.IO;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    public class ObjectFileTests : IDisposable
    {
        private readonly TempFolder mFolder = new TempFolder();

        public void Dispose()
        {
            mFolder.Dispose();
        }

        [Fact]
        public void ObjectsComeBackFromBytesAndFiles()
        {
            var item = new MsiHelper.ComboBoxData { Order = 3, Value = "v", Text = "Text <&>" };
            string file = Path.Combine(mFolder.Path, "sub", "item.xml");

            // Converting to bytes and back with the target type gives the same field values, and
            // the text with <, & and > survives.
            var fromBytes = (MsiHelper.ComboBoxData)CoByteArrayConverter.ConvertObject(CoByteArrayConverter.ConvertObject(item), typeof(MsiHelper.ComboBoxData));
            // The file goes into a subfolder not yet created and is written twice; the read gets
            // the second object, so a later write replaces the earlier one.
            CoByteArrayConverter.ConvertObjectToFile(new MsiHelper.ComboBoxData { Order = 1 }, file);
            CoByteArrayConverter.ConvertObjectToFile(item, file);
            var fromFile = (MsiHelper.ComboBoxData)CoByteArrayConverter.ConvertObjectFromFile(file, typeof(MsiHelper.ComboBoxData));

            Assert.Equal("3 v Text <&>", fromBytes.Order + " " + fromBytes.Value + " " + fromBytes.Text);
            Assert.Equal("3 v Text <&>", fromFile.Order + " " + fromFile.Value + " " + fromFile.Text);
        }

        [Fact]
        public void UnreadableFileGivesNullAndIsDeleted()
        {
            string file = mFolder.File("broken.xml", "<not the type>");

            // A file that does not deserialize gives null and is deleted; reading the now missing
            // file also gives null.
            Assert.Null(CoByteArrayConverter.ConvertObjectFromFile(file, typeof(MsiHelper.ComboBoxData)));
            Assert.False(File.Exists(file));
            Assert.Null(CoByteArrayConverter.ConvertObjectFromFile(file, typeof(MsiHelper.ComboBoxData)));
        }
    }
}
