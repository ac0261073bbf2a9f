/*
 * Checks the Ini reader and writer against files in a fresh temporary folder. Reading splits each
 * line at = and then at commas into trimmed fields. Writing joins the fields back the same way, so
 * a written file reads back as the same rows.
 */
using System.Collections.Generic;
using System.IO;
using Utilities;
using Xunit;

namespace CircleReaderUpdateTool.Tests
{
    public class IniTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own random folder
        /// and never sees another test's files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void LinesSplitIntoTrimmedKeyAndValueFieldsSkippingBlanksAndComments()
        {
            // Blank lines and lines starting with ; are skipped, but a ; inside a value is kept. A
            // line without = becomes a single field, and "empty=" becomes a key with one empty
            // value.
            File.WriteAllLines(Path.Combine(_folder, "test.ini"), new[]
            {
                "; comment",
                "",
                " cmd = FF 00 A1 00 00 , 9000 ,comment ",
                "firmwares=2.5*;2.6*",
                "novalue",
                "empty=",
            });

            var ini = new Ini(_folder, "test.ini");

            Assert.True(ini.FilePresent);
            Assert.True(ini.FileValid);
            Assert.Equal(new List<string[]>
            {
                new[] { "cmd", "FF 00 A1 00 00", "9000", "comment" },
                new[] { "firmwares", "2.5*;2.6*" },
                new[] { "novalue" },
                new[] { "empty", "" },
            }, ini.IniLines);
        }

        [Fact]
        public void MissingFileIsNeitherPresentNorValidAndWritingCreatesIt()
        {
            // A missing file gives an empty row list rather than an error. Writing then creates
            // the file, with = after the key and commas between the values.
            var ini = new Ini(_folder, "missing.ini");
            Assert.False(ini.FilePresent);
            Assert.False(ini.FileValid);
            Assert.Empty(ini.IniLines);

            ini.WriteIniFile(new List<string[]> { new[] { "Language", "1" }, new[] { "bl_dfu", "A3", "2" } });

            Assert.Equal(new[] { "Language=1", "bl_dfu=A3,2" }, File.ReadAllLines(Path.Combine(_folder, "missing.ini")));
            Assert.Equal(new[] { "bl_dfu", "A3", "2" }, new Ini(_folder, "missing.ini").IniLines[1]);
        }
    }
}
