/*
 * Tests crash scanning and parsing through the Trace output. Each processed crash path is traced,
 * and each parsed crash logs one JSON line of its parameters. Nothing is submitted, since every
 * call passes false.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace WSACrashHelper.Tests
{
    public class CrashProcessingTests : CrashTestBase
    {
        [Fact]
        public void ScanProcessesEachNewCrashOnceAndClearsItsFlag()
        {
            // WriteCrash leaves files read-only by default, which is what marks a crash as new
            // here.
            string tombstone = WriteCrash("tombstone_00", Tombstone());
            // A crash in a subfolder is still found.
            string anr = WriteCrash(Path.Combine("old", "anr_01"), Anr());
            string broken = WriteCrash("tombstone_02", Tombstone(fingerprint: "Other/build"));
            // A writable tombstone counts as already handled and must be skipped.
            string handled = WriteCrash("tombstone_03", Tombstone(), readOnly: false);
            // A name that is not tombstone_ or anr_ is skipped and stays read-only.
            string other = WriteCrash("dropbox_04", Tombstone());

            CrashProcessing.ProcessAllCrashesInDirectory(Folder, "2311.40000.5.0", false);

            string[] lines = TraceOutput.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
            // Ordinal sort puts Folder/old/anr_01 before Folder/tombstone_00, because 'o' sorts
            // before 't'.
            Assert.Equal(new[] { anr, tombstone, broken }, lines.Where(line => line.StartsWith(Folder)).OrderBy(line => line, System.StringComparer.Ordinal));
            // The tombstone with the foreign fingerprint is traced but logs no JSON, so only two
            // lines are logged.
            Assert.Equal(2, LoggedJson.Length);
            // No app is installed in this test, so no version can be looked up.
            Assert.All(LoggedJson, json => Assert.Equal(JsonValueKind.Null, json.GetProperty("AppVersion").ValueKind));
            Assert.False(IsReadOnly(tombstone) || IsReadOnly(anr) || IsReadOnly(broken));
            Assert.True(IsReadOnly(other));
            Assert.False(IsReadOnly(handled));

            // A second scan finds nothing read-only, and a missing folder neither traces nor
            // throws.
            string before = TraceOutput;
            CrashProcessing.ProcessAllCrashesInDirectory(Folder, "2311.40000.5.0", false);
            CrashProcessing.ProcessAllCrashesInDirectory(Path.Combine(Folder, "missing"), "2311.40000.5.0", false);
            Assert.Equal(before, TraceOutput);
        }

        [Fact]
        public void TombstoneIsParsedIntoCommonParameters()
        {
            string tombstone = WriteCrash("tombstone_00", Tombstone());
            InstallApp("com.example.game", "1.2", "34");

            CrashProcessing.ProcessCrashFile(tombstone, "2311.40000.5.0", false);

            JsonElement json = Assert.Single(LoggedJson);
            Assert.Equal(Fingerprint, json.GetProperty("BuildFingerprint").GetString());
            Assert.Equal("x86_64", json.GetProperty("BuildABI").GetString());
            Assert.Equal("x86_64", json.GetProperty("ProcessABI").GetString());
            Assert.Equal("com.example.game", json.GetProperty("AppName").GetString());
            Assert.Equal("2311.40000.5.0", json.GetProperty("ClientVersion").GetString());
            // The version is the uninstall key's DisplayVersion, then "!", then
            // AndroidVersionCode.
            Assert.Equal("1.2!34", json.GetProperty("AppVersion").GetString());
        }

        [Fact]
        public void InvalidFingerprintLogsAnErrorAndNoParameters()
        {
            // This fingerprint lacks the ":"-separated version part of a valid one.
            string tombstone = WriteCrash("tombstone_00", Tombstone(fingerprint: "Windows/windows_x86_64/no-version"));

            CrashProcessing.ProcessCrashFile(tombstone, "2311.40000.5.0", false);

            Assert.Contains("Build fingerprint is invalid", TraceOutput);
            Assert.Empty(LoggedJson);
        }

        [Fact]
        public void AnrIsParsedWithItsAppVersion()
        {
            string anr = WriteCrash("anr_00", Anr());
            InstallApp("com.example.notes", "3.0");

            // A null client version must not stop parsing.
            CrashProcessing.ProcessCrashFile(anr, null!, false);

            JsonElement json = Assert.Single(LoggedJson);
            Assert.Equal("com.example.notes", json.GetProperty("AppName").GetString());
            // With no AndroidVersionCode, nothing follows the "!".
            Assert.Equal("3.0!", json.GetProperty("AppVersion").GetString());
        }
    }
}
