using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Win32;
using Xunit;

// Trace listeners, the registry and the environment are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WSACrashHelper.Tests
{
    /// <summary>
    /// A temp folder for crash files, and the Trace output captured while a test runs.
    /// </summary>
    public abstract class CrashTestBase : IDisposable
    {
        /// <summary>
        /// Lives under HKEY_CURRENT_USER, so tests need no admin rights; app names are appended as
        /// subkeys.
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// A fingerprint the parser accepts; its last segment before ":" matches the client version
        /// used in the tests.
        /// </summary>
        protected const string Fingerprint = "Windows/windows_x86_64/windows_x86_64:13/TQ3A.230805.001/2311.40000.5.0:user/release-keys";

        /// <summary>
        /// A GUID name keeps each test's folder apart; xUnit builds a new instance for every test.
        /// </summary>
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "crash-test-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly StringWriter trace = new StringWriter();
        private readonly TextWriterTraceListener listener;
        private readonly List<string> installedApps = new List<string>();

        protected CrashTestBase()
        {
            // Added in the constructor and removed in Dispose, so only this test's trace is
            // captured.
            listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
        }

        /// <summary>
        /// Where the stand-in for WER queues reports, once WER_REPORT_QUEUE names it.
        /// </summary>
        protected string Queue => Path.Combine(Folder, "queue");

        protected string TraceOutput => trace.ToString();

        /// <summary>
        /// Only the parsed-parameter lines start with "{"; each is parsed as one JSON document.
        /// </summary>
        protected JsonElement[] LoggedJson => TraceOutput.Split('\n')
            .Where(line => line.StartsWith("{"))
            .Select(line => JsonDocument.Parse(line).RootElement)
            .ToArray();

        /// <summary>
        /// The \r\n to \n replace keeps the content the same whatever line endings this source file
        /// has. buildId and frame00 let tests vary the BuildId and the top frame.
        /// </summary>
        protected static string Tombstone(string buildId = "5f3a9c", string fingerprint = Fingerprint, string frame00 = "/system/lib64/libc.so (abort+164)") => $@"*** *** *** *** *** *** *** *** *** *** *** *** *** *** *** ***
Build fingerprint: '{fingerprint}'
ABI: 'x86_64'
pid: 4242, tid: 4250, name: RenderThread  >>> com.example.game <<<
signal 11 (SIGSEGV), code 1 (SEGV_MAPERR), fault addr 0x0
backtrace:
      #00 pc 000000000001a2b4  {frame00} (BuildId: {buildId})
      #01 pc 0000000000002f10  /data/app/lib/x86_64/libgame.so (Game::Tick()+48) (BuildId: {buildId})

memory near rdi:
".Replace("\r\n", "\n");

        /// <summary>
        /// laterThread changes only the second thread, so a test can check what affects the ANR
        /// hash.
        /// </summary>
        protected static string Anr(string laterThread = "dalvik.system.NativeStart.run(Native method)") => $@"----- pid 4242 at 2026-05-01 10:00:00 -----
Cmd line: com.example.notes
Build fingerprint: '{Fingerprint}'
ABI: 'x86_64'

""main"" prio=5 tid=1 Sleeping
  | group=""main"" sCount=1 ucsCount=0 flags=1 obj=0x72b3c4f0
  | state=S schedstat=( 0 0 0 ) utm=5 stm=2 core=1 HZ=100
  at java.lang.Thread.sleep(Native method)
  at com.example.notes.MainActivity.onClick(MainActivity.java:42)

""Signal Catcher"" daemon prio=10 tid=2 Runnable
  | group=""system"" sCount=0
  at {laterThread}

".Replace("\r\n", "\n");

        protected string WriteCrash(string relativePath, string content, bool readOnly = true)
        {
            string path = Path.Combine(Folder, relativePath);
            // Creates nested folders for paths such as "old/anr_01".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            if (readOnly)
            {
                // The read-only flag is what the processing treats as a new crash.
                File.SetAttributes(path, FileAttributes.ReadOnly);
            }
            return path;
        }

        /// <summary>
        /// Writes the app's uninstall key, as its installer would; the test's end removes it.
        /// </summary>
        protected void InstallApp(string appName, string displayVersion, string? androidVersionCode = null)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallKey + appName);
            // Read back to build the "DisplayVersion!AndroidVersionCode" app version.
            key.SetValue("DisplayVersion", displayVersion);
            if (androidVersionCode != null)
            {
                key.SetValue("AndroidVersionCode", androidVersionCode);
            }
            // Recorded so Dispose deletes exactly the keys this test made.
            installedApps.Add(appName);
        }

        protected static bool IsReadOnly(string path) => File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly);

        public virtual void Dispose()
        {
            Trace.Listeners.Remove(listener);
            // DeleteSubKeyTree throws when a key is gone, so each name must be added once.
            installedApps.ForEach(app => Registry.CurrentUser.DeleteSubKeyTree(UninstallKey + app));
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Each subfolder of the queue is one report; with no queue folder there are none.
        /// </summary>
        protected QueuedReport[] QueuedReports() => Directory.Exists(Queue)
            ? Directory.GetDirectories(Queue).Select(folder => new QueuedReport(folder)).ToArray()
            : new QueuedReport[0];

        /// <summary>
        /// A report that the stand-in for WER queued: Report.wer's "Name=Value" lines and the
        /// attached files beside it.
        /// </summary>
        protected class QueuedReport
        {
            /// <summary>
            /// A lookup, so a repeated name keeps all its values.
            /// </summary>
            private readonly ILookup<string, string> lines;

            public QueuedReport(string folder)
            {
                Folder = folder;
                // Splits at the first "=" only, so values may contain "=".
                lines = File.ReadAllLines(Path.Combine(folder, "Report.wer"))
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .ToLookup(pair => pair[0], pair => pair[1]);
            }

            public string Folder { get; }

            /// <summary>
            /// Single throws when the name is missing or repeated, which makes a test fail on
            /// either.
            /// </summary>
            public string this[string name] => lines[name].Single();

            /// <summary>
            /// The values of slots 0 to 9, in order, for the slots that were set.
            /// </summary>
            public string[] Values => Enumerable.Range(0, 10).SelectMany(i => lines[$"Sig[{i}].Value"]).ToArray();
        }
    }
}
