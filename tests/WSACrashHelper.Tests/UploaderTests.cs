/*
 * Runs the built WSACrashUploader.exe under Mono as its own process. A fake package folder,
 * settings and report queue sit inside the test's folder, and the tests check the queued reports
 * and the crash files' read-only flags. A missing PACKAGE_FAMILY_NAME makes the uploader use the
 * WSA family; a set one makes it use that package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace WSACrashHelper.Tests
{
    /// <summary>
    /// Starts the built uploader under Mono as a user would, with its package data and report queue
    /// in the test's folder.
    /// </summary>
    public class UploaderTests : CrashTestBase
    {
        /// <summary>
        /// The family the uploader reads when the process runs as no package.
        /// </summary>
        private const string WsaFamily = "MicrosoftCorporationII.WindowsSubsystemForAndroid_8wekyb3d8bbwe";

        [Fact]
        public void QueuesAReportForEachNewCrash()
        {
            string[] crashes = InstallPackage(WsaFamily, "2311.40000.5.0");

            string output = RunUploader();

            Assert.Equal(new[] { "WSA_ANR", "WSA_Tombstone" }, QueuedReports().Select(report => report["EventType"]).OrderBy(type => type));
            // Slot 1 carries the package version as the client version.
            Assert.All(QueuedReports(), report => Assert.Equal("2311.40000.5.0", report["Sig[1].Value"]));
            // Processed crashes lose their read-only flag; the output is the failure message.
            Assert.All(crashes, crash => Assert.False(IsReadOnly(crash), output));
        }

        [Fact]
        public void DiagnosticDataSettingOffLogsButQueuesNothing()
        {
            InstallPackage(WsaFamily, "2311.40000.5.0", "OptionalDiagnosticDataEnabled=false");

            string output = RunUploader();

            // Both crashes are still parsed and logged; one JSON line each.
            Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("{\"BuildFingerprint\"")));
            Assert.Empty(QueuedReports());
        }

        [Fact]
        public void ProcessRunningAsAPackageUsesItsOwnPackage()
        {
            string[] wsaCrashes = InstallPackage(WsaFamily, "2311.40000.5.0");
            string[] ownCrashes = InstallPackage("Contoso.Runtime_1a2b3c", "1.2.3.4");

            RunUploader("Contoso.Runtime_1a2b3c");

            Assert.Equal(2, QueuedReports().Length);
            Assert.All(QueuedReports(), report => Assert.Equal("1.2.3.4", report["Sig[1].Value"]));
            Assert.All(ownCrashes, crash => Assert.False(IsReadOnly(crash)));
            // The other package's crashes are not touched.
            Assert.All(wsaCrashes, crash => Assert.True(IsReadOnly(crash)));
        }

        /// <summary>
        /// A package folder with a version file, optional settings, and a new tombstone and ANR.
        /// </summary>
        private string[] InstallPackage(string family, string version, string? settings = null)
        {
            // Relative to Folder. Mono takes LocalApplicationData from XDG_DATA_HOME, so
            // PackageFolders resolves to Folder/Packages/<family>.
            string folder = Path.Combine("Packages", family);
            // Writable, so it is never taken for a crash.
            WriteCrash(Path.Combine(folder, "version"), version, readOnly: false);
            if (settings != null)
            {
                WriteCrash(Path.Combine(folder, "Settings", "LocalSettings.txt"), settings, readOnly: false);
            }
            string diagnostics = Path.Combine(folder, "LocalState", "diagnostics");
            return new[]
            {
                WriteCrash(Path.Combine(diagnostics, "tombstones", "tombstone_00"), Tombstone()),
                WriteCrash(Path.Combine(diagnostics, "anr", "anr_00"), Anr()),
            };
        }

        private string RunUploader(string? packageFamily = null)
        {
            // The uploader's own output folder: tests/WSACrashHelper.Tests/bin/<configuration>/net48 here.
            var testOutput = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Five parents up from bin/<configuration>/net48: configuration, bin,
            // WSACrashHelper.Tests, tests, then the root.
            string root = testOutput.Parent.Parent.Parent.Parent.Parent.FullName;
            // Uses the same configuration name as the tests' own build.
            string uploader = Path.Combine(root, "WSACrashUploader", "bin", testOutput.Parent.Name, "net48", "WSACrashUploader.exe");
            // UseShellExecute must be false to redirect output and set environment variables.
            var start = new ProcessStartInfo("mono", uploader)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = Folder;
            start.EnvironmentVariables["WER_REPORT_QUEUE"] = Queue;
            // Makes Mono send Trace output to standard output, where the tests read it.
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            // Drops any value inherited from the test runner, so the default run uses the WSA
            // family.
            start.EnvironmentVariables.Remove("PACKAGE_FAMILY_NAME");
            if (packageFamily != null)
            {
                start.EnvironmentVariables["PACKAGE_FAMILY_NAME"] = packageFamily;
            }

            using Process run = Process.Start(start);
            // Reading to the end before waiting keeps a full output pipe from blocking the child.
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            // Shows the uploader's output when it exits with an error.
            Assert.True(run.ExitCode == 0, output);
            return output;
        }
    }
}
