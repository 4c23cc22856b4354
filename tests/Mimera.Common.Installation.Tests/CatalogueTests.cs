/*
 * Tests CommandLineArgumentHandler's catalogue of installer arguments, one row per argument name
 * with type, range, default, allowed values and config-file columns. The constructor points
 * SaveToFolderName at a new folder for each test, and the row counts asserted below hold only if
 * each test starts with no rows. Row flattens a row into one pipe-joined string so a whole row is
 * compared at once; names match without regard to case, and the first spelling is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimera.Common.Installation.DataSets;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// The argument catalogue, kept as XML under a temporary SaveToFolderName.
    /// </summary>
    public class CatalogueTests : IDisposable
    {
        private readonly TempFolder mFolder = new TempFolder();

        public CatalogueTests()
        {
            CommandLineArgumentHandler.SaveToFolderName = Path.Combine(mFolder.Path, "out");
        }

        public void Dispose()
        {
            mFolder.Dispose();
        }

        /// <summary>
        /// The row's columns in order: name, type, min, max, allow-empty, enum type, default,
        /// allowed values, XML key, config files, description; null as "".
        /// </summary>
        private static string Row(string argumentName)
        {
            // The lookup uses ordinal ==, so Row finds a row only by the spelling stored first;
            // Single throws when no row or more than one matches.
            DsCommandArguments.ArgListRow row = CommandLineArgumentHandler.GetData().ArgList.Cast<DsCommandArguments.ArgListRow>()
                .Single(r => r.ArgumentName == argumentName);
            // Values that are not strings, such as DBNull in an empty column, become "".
            return string.Join("|", row.ItemArray.Select(v => v as string ?? ""));
        }

        private static int RowCount()
        {
            return CommandLineArgumentHandler.GetData().ArgList.Count;
        }

        [Fact]
        public void AddIfMissingKeepsOneRowPerNameWhateverItsCase()
        {
            CommandLineArgumentHandler.AddIfMissing("INSTALLDIR", "Target folder");
            // The lower-case spelling finds the existing row, so neither a second row nor the new
            // description appears.
            CommandLineArgumentHandler.AddIfMissing("installdir", "Other text");

            Assert.Equal(1, RowCount());
            Assert.Equal("INSTALLDIR||||||||||Target folder", Row("INSTALLDIR"));
        }

        [Fact]
        public void EachUpdateChangesOnlyItsColumnsAndCreatesTheRow()
        {
            CommandLineArgumentHandler.UpdateDefaultValue("PORT", "80");
            Assert.Equal("PORT||||||80||||", Row("PORT"));
            CommandLineArgumentHandler.UpdateDescription("port", "The port");
            CommandLineArgumentHandler.UpdatePropertyType("Port", "Int");
            CommandLineArgumentHandler.UpdateEnumType("PORT", "None");
            CommandLineArgumentHandler.UpdateRange("PORT", "1", "65535");
            // The empty string and null are dropped and the rest joined with ", ", giving "80,
            // 443".
            CommandLineArgumentHandler.UpdateAllowedValues("PORT", new List<string> { "80", "", null, "443" });
            Assert.Equal("PORT|Int|1|65535||None|80|80, 443|||The port", Row("PORT"));

            // Each update on an unknown name must create exactly one row, and every later update
            // must find and fill that same row.
            foreach (Action<string> update in new Action<string>[]
            {
                name => CommandLineArgumentHandler.UpdateDescription(name, "d"),
                name => CommandLineArgumentHandler.UpdatePropertyType(name, "String"),
                name => CommandLineArgumentHandler.UpdateEnumType(name, "E"),
                name => CommandLineArgumentHandler.UpdateRange(name, "0", "9"),
                name => CommandLineArgumentHandler.UpdateAllowedValues(name, null)
            })
            {
                update("NEW");
                Assert.Single(CommandLineArgumentHandler.GetData().ArgList.Cast<DsCommandArguments.ArgListRow>(), r => r.ArgumentName == "NEW");
            }

            // UpdateAllowedValues with null leaves the allowed-values column empty; the row count
            // of 2 is PORT and NEW.
            Assert.Equal("NEW|String|0|9||E|||||d", Row("NEW"));
            Assert.Equal(2, RowCount());
        }

        [Fact]
        public void CommandUpdateOverloadsSetTheirColumns()
        {
            CommandLineArgumentHandler.CommandUpdate("A", "1", "First");
            Assert.Equal("A||||||1||||First", Row("A"));
            CommandLineArgumentHandler.CommandUpdate("A", "Int", "2", "Second");
            Assert.Equal("A|Int|||||2||||Second", Row("A"));
            CommandLineArgumentHandler.CommandUpdate("A", "DelimitString", "3", "Third", new List<string> { "x", "y" });
            Assert.Equal("A|DelimitString|||||3|x, y|||Third", Row("A"));
            CommandLineArgumentHandler.CommandUpdate("A", "String", "4", "Fourth", new List<string> { "z" }, "LoggingType");
            Assert.Equal("A|String||||LoggingType|4|z|||Fourth", Row("A"));
            // This overload sets type, min, max, allow-empty, enum type and allowed values: ""
            // clears LoggingType and "5" replaces "z", while default 4 and description Fourth stay
            // from the call before and the row keeps its upper-case name.
            CommandLineArgumentHandler.CommandUpdate("a", "Int", "1", "10", "False", "", new[] { "5" });
            Assert.Equal("A|Int|1|10|False||4|5|||Fourth", Row("A"));
            CommandLineArgumentHandler.CommandUpdate("B", "Int", "1", "10", "True", "E", new[] { "5", "6" });
            Assert.Equal("B|Int|1|10|True|E||5, 6|||", Row("B"));
        }

        [Fact]
        public void UpdateCommandWritesTheRangeWhenThereIsOne()
        {
            var range = new MsiPropertyValueRange { Min = 1, Max = 9, AllowEmptyString = true, EnumType = typeof(LoggingType) };
            // The enum type column takes the type's full name, and AllowEmptyString is written as
            // True.
            CommandLineArgumentHandler.UpdateCommand("LEVEL", MsiPropertyType.Int, range, new[] { "1", "9" });
            Assert.Equal("LEVEL|Int|1|9|True|Mimera.Common.Installation.LoggingType||1, 9|||", Row("LEVEL"));

            // A null range and null allowed values clear min, max, allow-empty, enum type and
            // allowed values instead of keeping the earlier ones.
            CommandLineArgumentHandler.UpdateCommand("LEVEL", MsiPropertyType.Path, null, null);
            Assert.Equal("LEVEL|Path|||||||||", Row("LEVEL"));
        }

        [Fact]
        public void UpdateConfigValuesAddsTheFileNameToTheRowsList()
        {
            // Only the file name is stored, without its folder; the key goes to the XML key column
            // and the value to the default column.
            CommandLineArgumentHandler.UpdateConfigValues("HOST", "Server.Host", "localhost", "/opt/bin/UNICORNClient.dll.config");
            Assert.Equal("HOST||||||localhost||Server.Host|UNICORNClient.dll.config|", Row("HOST"));
            // A second file for the same argument is appended after ", ", while the XML key and
            // default are replaced.
            CommandLineArgumentHandler.UpdateConfigValues("host", "Server.Name", "server", @"UNICORN User Server.dll.config");
            Assert.Equal("HOST||||||server||Server.Name|UNICORNClient.dll.config, UNICORN User Server.dll.config|", Row("HOST"));
        }

        [Fact]
        public void RemoveAndCleanDropArguments()
        {
            CommandLineArgumentHandler.AddIfMissing("A", "a");
            CommandLineArgumentHandler.AddIfMissing("B", "b");
            // Writes the CSV file so that Clean has a file to delete.
            CommandLineArgumentHandler.WriteCommandToCsvFile();

            // Removal matches the name without regard to case.
            CommandLineArgumentHandler.Remove("a");
            Assert.Equal("B||||||||||b", Row("B"));
            Assert.Equal(1, RowCount());

            // Clean returns true here after deleting the CSV file and emptying the catalogue.
            Assert.True(CommandLineArgumentHandler.Clean());
            Assert.False(File.Exists(CommandLineArgumentHandler.GetCsvFile()));
            Assert.Equal(0, RowCount());
        }

        [Fact]
        public void CsvExportHasAHeaderAndOneRowPerArgument()
        {
            CommandLineArgumentHandler.CommandUpdate("LIST", "DelimitString", "a;b", "Items", new List<string> { "a", "b" });
            CommandLineArgumentHandler.UpdateConfigValues("LIST", "Items.List", "a;b", "UNICORNClient.dll.config");
            CommandLineArgumentHandler.UpdateConfigValues("LIST", "Items.List", "a;b", "UNICORN Instrument Server.dll.config");
            CommandLineArgumentHandler.AddIfMissing("PLAIN", "Plain");

            CommandLineArgumentHandler.WriteCommandToCsvFile();

            // The CSV uses semicolons and a column order unlike the row's: the default a;b is
            // written as a,b so it stays one field, the stored-in-config column is True for LIST,
            // which names config files, and False for PLAIN, which names none, and each config
            // file name lands in the client, user or instrument column it matches.
            Assert.Equal(new[]
            {
                "Argument name;Description;PropertyType;Default value;Min;Max;AllowEmptyString;EnumType;Allowed Values;Xml key name;" +
                "Stored in config file;Client config file;User config file;Instrument config files",
                "LIST;Items;DelimitString;a,b;;;;;a, b;Items.List;True;UNICORNClient.dll.config;;UNICORN Instrument Server.dll.config",
                "PLAIN;Plain;;;;;;;;;False;;;"
            }, File.ReadAllLines(CommandLineArgumentHandler.GetCsvFile()));
        }

        [Fact]
        public void LoggingStepArgumentsNameTheReportOnlyWhenGiven()
        {
            // A report name of a single space counts as not given, so
            // -INSTALLATION_REPORT_FILE_NAME is left out; the install mode is written without
            // quotes and the process id with them.
            Assert.Equal("-LOGFILENAME \"m.log\" -TARGETDIR \"/var/log\" -REPORT_FILE_NAME \"r.txt\" -MSI_CA_DATA_FILE_NAME \"ca.xml\" " +
                "-INSTALLMODE Full -MSI_PROCESS_PID \"42\"",
                CommandLineArgumentHandler.CreateCpLgfArgument("m.log", "/var/log", "r.txt", "ca.xml", " ", "Full", 42));
            Assert.Equal("-LOGFILENAME \"m.log\" -TARGETDIR \"/var/log\" -REPORT_FILE_NAME \"r.txt\" -MSI_CA_DATA_FILE_NAME \"ca.xml\" " +
                "-INSTALLATION_REPORT_FILE_NAME \"report.html\" -INSTALLMODE Full -MSI_PROCESS_PID \"42\"",
                CommandLineArgumentHandler.CreateCpLgfArgument("m.log", "/var/log", "r.txt", "ca.xml", "report.html", "Full", 42));
        }
    }
}
