/*
 * Wraps the msi.dll calls of MsiApiImport for a custom action that holds a session handle, and
 * keeps a side file that stands in for session properties. Session values are read into a
 * 256-character buffer that is regrown once to the size msi.dll reports. MsiGetProperty falls back
 * to the side file when the session value is empty, and the four-argument SetProperty writes the
 * file before the session. The ComboBox methods open the active database, query or insert through
 * a view, and release the parameter record, view and database through CloseView in a finally
 * block, so early returns also free those handles. Side file methods load the whole XML document,
 * search it with FindProperty and, when writing, save it back in full.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// Reaches the running installer session through msi.dll, and keeps the side file of custom
    /// action data: plain XML of name and value pairs that deferred custom actions can read.
    /// </summary>
    public static class MsiHelper
    {
        /// <summary>
        /// Side file layout: a Properties root holding Property elements, each with Name and Value
        /// attributes, e.g. &lt;Property Name="MODE" Value="1" /&gt;.
        /// </summary>
        private const string PropertiesElement = "Properties";
        private const string PropertyElement = "Property";
        private const string NameAttribute = "Name";
        private const string ValueAttribute = "Value";

        /// <summary>
        /// Order, Value and Text map to the ComboBox table columns of the same names; the Property
        /// column is not kept here because both ComboBox methods take it as a separate argument.
        /// </summary>
        public class ComboBoxData
        {
            public int Order { get; set; }
            public string Value { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Returns true when the file is gone afterwards.
        /// </summary>
        public static bool DeleteMsiPropertyFile(string msiCustomActionDataFileName)
        {
            // Errors are only logged; the result comes from checking for the file again, so a
            // failed delete gives false and a file that never existed gives true.
            try
            {
                if (File.Exists(msiCustomActionDataFileName))
                {
                    File.Delete(msiCustomActionDataFileName);
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not delete " + msiCustomActionDataFileName + ": " + ex.Message);
            }

            return !File.Exists(msiCustomActionDataFileName);
        }

        /// <summary>
        /// Reads the property from the side file; false when the file or the property is absent.
        /// </summary>
        public static bool GetPropertyFromFile(string property, ref string value, string msiCustomActionDataFileName)
        {
            try
            {
                if (!File.Exists(msiCustomActionDataFileName))
                {
                    return false;
                }

                // When the file holds the same Name more than once, the first matching element
                // wins; a load error goes to the catch and gives false.
                XElement element = FindProperty(XDocument.Load(msiCustomActionDataFileName), property);
                if (element != null)
                {
                    // The cast gives null when the element has no Value attribute, and the method
                    // still returns true.
                    value = (string)element.Attribute(ValueAttribute);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not read " + property + " from " + msiCustomActionDataFileName + ": " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Adds the property to the side file, or replaces its value.
        /// </summary>
        public static bool WritePropertyToFile(string property, string value, string msiCustomActionDataFileName)
        {
            try
            {
                // A missing file starts a new document with an empty Properties root; an existing
                // file is loaded whole and rewritten by Save, so its other properties are kept.
                XDocument document = File.Exists(msiCustomActionDataFileName)
                    ? XDocument.Load(msiCustomActionDataFileName)
                    : new XDocument(new XElement(PropertiesElement));
                XElement element = FindProperty(document, property);
                if (element == null)
                {
                    // A null value is stored as an empty string, so GetPropertyFromFile later
                    // reads "" back, not null.
                    document.Root.Add(new XElement(PropertyElement, new XAttribute(NameAttribute, property), new XAttribute(ValueAttribute, value ?? string.Empty)));
                }
                else
                {
                    element.SetAttributeValue(ValueAttribute, value ?? string.Empty);
                }

                document.Save(msiCustomActionDataFileName);
                return true;
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not write " + property + " to " + msiCustomActionDataFileName + ": " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads the session property. When that is empty and a side file is named, the value is
        /// taken from the file, and dataSourceFromFile tells so.
        /// </summary>
        public static string MsiGetProperty(IntPtr hInstall, string property, out bool dataSourceFromFile, string msiCustomActionDataFileName)
        {
            // On ErrorMoreData msi.dll puts the length it needs, without the terminating null,
            // into size, so the buffer is regrown to size + 1 and asked again; e.g. a
            // 300-character value gives size 300 and a 301-character buffer.
            dataSourceFromFile = false;
            var buffer = new StringBuilder(256);
            uint size = (uint)buffer.Capacity;
            uint result = MsiApiImport.MsiGetProperty(hInstall, property, buffer, ref size);
            if (result == MsiApiImport.ErrorMoreData)
            {
                buffer = new StringBuilder((int)size + 1);
                size = (uint)buffer.Capacity;
                result = MsiApiImport.MsiGetProperty(hInstall, property, buffer, ref size);
            }

            // Any other result, such as an invalid handle or an unknown property, gives an empty
            // value, which then also lets the side file answer.
            string value = result == MsiApiImport.ErrorSuccess ? buffer.ToString() : string.Empty;
            // A non-empty session value always wins over the file; the file is read only when the
            // session gave nothing and a file name was passed.
            if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(msiCustomActionDataFileName))
            {
                string fileValue = string.Empty;
                if (GetPropertyFromFile(property, ref fileValue, msiCustomActionDataFileName))
                {
                    dataSourceFromFile = true;
                    value = fileValue;
                }
            }

            return value;
        }

        public static int SetProperty(IntPtr hInstall, string property, string value)
        {
            return (int)MsiApiImport.MsiSetProperty(hInstall, property, value);
        }

        /// <summary>
        /// Sets the session property and writes it to the side file as well.
        /// </summary>
        public static int SetProperty(IntPtr hInstall, string property, string value, string msiCustomActionDataFileName)
        {
            // The file is written first and its result is ignored, so a failed file write still
            // sets the session property, and the return value reports only the session call.
            if (!string.IsNullOrEmpty(msiCustomActionDataFileName))
            {
                WritePropertyToFile(property, value, msiCustomActionDataFileName);
            }

            return SetProperty(hInstall, property, value);
        }

        public static uint MsiSetTargetPath(IntPtr hInstall, string folder, string path)
        {
            return MsiApiImport.MsiSetTargetPath(hInstall, folder, path);
        }

        public static int WriteLogFile(IntPtr hInstall, string message)
        {
            // Field 0 is the template; the message goes in field 1 so that brackets in it are not
            // read as installer formatting.
            IntPtr record = MsiApiImport.MsiCreateRecord(1);
            try
            {
                MsiApiImport.MsiRecordSetString(record, 0, "[1]");
                MsiApiImport.MsiRecordSetString(record, 1, message);
                return MsiApiImport.MsiProcessMessage(hInstall, MsiApiImport.InstallMessageInfo, record);
            }
            finally
            {
                MsiApiImport.MsiCloseHandle(record);
            }
        }

        public static int WriteLogFile(IntPtr hInstall, string message, string version)
        {
            // The version becomes a prefix, e.g. version "2.1" and message "done" are logged as
            // "2.1: done".
            return WriteLogFile(hInstall, version + ": " + message);
        }

        /// <summary>
        /// The ComboBox rows of the property, in Order. An error gives an empty list and the
        /// message.
        /// </summary>
        public static List<ComboBoxData> GetComboBoxData(IntPtr hInstall, string property, out string errorMessage)
        {
            var comboBoxData = new List<ComboBoxData>();
            errorMessage = string.Empty;
            // Handles start at IntPtr.Zero so that CloseView in the finally block skips any that
            // were never opened.
            IntPtr database = IntPtr.Zero;
            IntPtr view = IntPtr.Zero;
            IntPtr parameters = IntPtr.Zero;
            try
            {
                database = MsiApiImport.MsiGetActiveDatabase(hInstall);
                if (database == IntPtr.Zero)
                {
                    errorMessage = "ERROR: Could not get the active database";
                    return comboBoxData;
                }

                // The ? marker is filled from field 1 of the parameters record when the view is
                // executed, so the property name is never spliced into the query text; ORDER BY
                // returns the rows sorted by Order.
                uint result = MsiApiImport.MsiDatabaseOpenView(database, "SELECT `Order`, `Value`, `Text` FROM `ComboBox` WHERE `Property` = ? ORDER BY `Order`", out view);
                if (result != MsiApiImport.ErrorSuccess)
                {
                    errorMessage = "ERROR: Could not open the ComboBox view: " + result;
                    return comboBoxData;
                }

                parameters = MsiApiImport.MsiCreateRecord(1);
                MsiApiImport.MsiRecordSetString(parameters, 1, property);
                result = MsiApiImport.MsiViewExecute(view, parameters);
                if (result != MsiApiImport.ErrorSuccess)
                {
                    errorMessage = "ERROR: Could not execute the ComboBox view: " + result;
                    return comboBoxData;
                }

                IntPtr record;
                // Each fetched record is closed after its three fields are copied; the loop stops
                // on the first result other than ErrorSuccess.
                while ((result = MsiApiImport.MsiViewFetch(view, out record)) == MsiApiImport.ErrorSuccess)
                {
                    comboBoxData.Add(new ComboBoxData
                    {
                        Order = MsiApiImport.MsiRecordGetInteger(record, 1),
                        Value = GetRecordString(record, 2),
                        Text = GetRecordString(record, 3)
                    });
                    MsiApiImport.MsiCloseHandle(record);
                }

                // Any end code other than ErrorNoMoreItems keeps the rows read so far and only
                // sets errorMessage, so callers must check the message rather than rely on an
                // empty list.
                if (result != MsiApiImport.ErrorNoMoreItems)
                {
                    errorMessage = "ERROR: Could not fetch the ComboBox rows: " + result;
                }
            }
            catch (Exception ex)
            {
                errorMessage = "ERROR: " + ex.Message;
            }
            finally
            {
                CloseView(database, view, parameters);
            }

            return comboBoxData;
        }

        /// <summary>
        /// Adds the items to the ComboBox table as temporary rows of the property, then sets the
        /// property to the selected value.
        /// </summary>
        public static bool UpdateComboBoxTable(IntPtr hInstall, string property, string selectedPropertyValue, List<ComboBoxData> comboBoxDataInPut, out string errorMessage)
        {
            errorMessage = string.Empty;
            IntPtr database = IntPtr.Zero;
            IntPtr view = IntPtr.Zero;
            try
            {
                database = MsiApiImport.MsiGetActiveDatabase(hInstall);
                if (database == IntPtr.Zero)
                {
                    errorMessage = "ERROR: Could not get the active database";
                    return false;
                }

                // The view selects all four columns in table order so that the four-field records
                // built below line up with Property, Order, Value and Text when inserted; it is
                // executed without parameters.
                uint result = MsiApiImport.MsiDatabaseOpenView(database, "SELECT `Property`, `Order`, `Value`, `Text` FROM `ComboBox`", out view);
                if (result == MsiApiImport.ErrorSuccess)
                {
                    result = MsiApiImport.MsiViewExecute(view, IntPtr.Zero);
                }

                if (result != MsiApiImport.ErrorSuccess)
                {
                    errorMessage = "ERROR: Could not open the ComboBox view: " + result;
                    return false;
                }

                foreach (ComboBoxData item in comboBoxDataInPut)
                {
                    // Rows are inserted in list order as temporary rows of this session; the first
                    // failed insert ends the method with false, and rows already inserted stay in
                    // the table.
                    IntPtr record = MsiApiImport.MsiCreateRecord(4);
                    MsiApiImport.MsiRecordSetString(record, 1, property);
                    MsiApiImport.MsiRecordSetInteger(record, 2, item.Order);
                    MsiApiImport.MsiRecordSetString(record, 3, item.Value);
                    MsiApiImport.MsiRecordSetString(record, 4, item.Text);
                    result = MsiApiImport.MsiViewModify(view, MsiApiImport.MsiModifyInsertTemporary, record);
                    MsiApiImport.MsiCloseHandle(record);
                    if (result != MsiApiImport.ErrorSuccess)
                    {
                        errorMessage = "ERROR: Could not add " + item.Value + " to the ComboBox table: " + result;
                        return false;
                    }
                }

                // The property is set only after every row was inserted, so an earlier failure
                // leaves the property at its old value.
                result = MsiApiImport.MsiSetProperty(hInstall, property, selectedPropertyValue);
                if (result != MsiApiImport.ErrorSuccess)
                {
                    errorMessage = "ERROR: Could not set " + property + ": " + result;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "ERROR: " + ex.Message;
            }
            finally
            {
                // This method opens no parameter record, so IntPtr.Zero is passed for it.
                CloseView(database, view, IntPtr.Zero);
            }

            return false;
        }

        private static XElement FindProperty(XDocument document, string property)
        {
            // Names are compared with ==, so matching is exact and case-sensitive; a document
            // without a root gives null.
            return document.Root?.Elements(PropertyElement).FirstOrDefault(e => (string)e.Attribute(NameAttribute) == property);
        }

        private static string GetRecordString(IntPtr record, uint field)
        {
            // Uses the same 256-character start and single regrow as MsiGetProperty; the caller
            // gets only the text, not the result code.
            var buffer = new StringBuilder(256);
            uint size = (uint)buffer.Capacity;
            if (MsiApiImport.MsiRecordGetString(record, field, buffer, ref size) == MsiApiImport.ErrorMoreData)
            {
                buffer = new StringBuilder((int)size + 1);
                size = (uint)buffer.Capacity;
                MsiApiImport.MsiRecordGetString(record, field, buffer, ref size);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Releases the handles in reverse order of opening, parameters, then the view, which is
        /// closed with MsiViewClose before its handle is released, then the database; zero handles
        /// are skipped.
        /// </summary>
        private static void CloseView(IntPtr database, IntPtr view, IntPtr parameters)
        {
            if (parameters != IntPtr.Zero)
            {
                MsiApiImport.MsiCloseHandle(parameters);
            }

            if (view != IntPtr.Zero)
            {
                MsiApiImport.MsiViewClose(view);
                MsiApiImport.MsiCloseHandle(view);
            }

            if (database != IntPtr.Zero)
            {
                MsiApiImport.MsiCloseHandle(database);
            }
        }
    }
}
