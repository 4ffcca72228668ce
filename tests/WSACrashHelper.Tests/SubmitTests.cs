using System;
using System.IO;
using System.Linq;
using Xunit;

namespace WSACrashHelper.Tests
{
    public class SubmitTests : CrashTestBase
    {
        public SubmitTests()
        {
            Environment.SetEnvironmentVariable("WER_REPORT_QUEUE", Queue);
        }

        public override void Dispose()
        {
            // Cleared before base.Dispose deletes the folder the variable points to.
            Environment.SetEnvironmentVariable("WER_REPORT_QUEUE", null);
            base.Dispose();
        }

        [Fact]
        public void TombstoneAndAnrAreQueuedWithTheirBucketParameters()
        {
            InstallApp("com.example.game", "1.2", "34");
            InstallApp("com.example.notes", "3.0", "7");
            string tombstone = WriteCrash(Path.Combine("crashes", "tombstone_00"), Tombstone());
            WriteCrash(Path.Combine("crashes", "anr_00"), Anr());

            CrashProcessing.ProcessAllCrashesInDirectory(Path.Combine(Folder, "crashes"), "2311.40000.5.0", true);

            QueuedReport native = Assert.Single(QueuedReports(), report => report["EventType"] == "WSA_Tombstone");
            Assert.Equal("Diagnostic Tracing", native["FriendlyEventName"]);
            // Module "libc.so" is the file name of frame #00's path. Offset 0x1A2B4 is its pc
            // 000000000001a2b4 in upper case without leading zeros. Then come the stack hash and
            // the app version.
            Assert.Equal(new[] { Fingerprint, "2311.40000.5.0", "x86_64", "x86_64", "com.example.game", "11", "libc.so", "0x1A2B4", "0xf5d6f5ff", "1.2!34" }, native.Values);
            // The attachment holds the tombstone unchanged.
            Assert.Equal(File.ReadAllText(tombstone), File.ReadAllText(Path.Combine(native.Folder, "core.tomb")));
            // No temp copy is left behind after queuing.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "core.tomb")));

            QueuedReport hang = Assert.Single(QueuedReports(), report => report["EventType"] == "WSA_ANR");
            Assert.Equal(new[] { Fingerprint, "2311.40000.5.0", "x86_64", "x86_64", "com.example.notes" }, hang.Values.Take(5));
            // Slot 5 is the first "at" line of the main thread, kept with its indent.
            Assert.Equal("  at java.lang.Thread.sleep(Native method)", hang["Sig[5].Value"]);
            // Checks only the hash's shape, eight lowercase hex digits, since its value is not
            // fixed here.
            Assert.Matches("^0x[0-9a-f]{8}$", hang["Sig[6].Value"]);
            Assert.Equal("3.0!7", hang["Sig[7].Value"]);
            Assert.True(File.Exists(Path.Combine(hang.Folder, "core.anr")));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "core.anr")));
        }

        [Fact]
        public void StackHashesIgnoreBuildIdsAndLaterThreads()
        {
            // A bracketed module name; the report keeps it without the brackets.
            string frame00 = "[vdso] (__kernel_rt_sigreturn)";
            CrashProcessing.ProcessCrashFile(WriteCrash("tombstone_00", Tombstone("aaaa", frame00: frame00)), null!, true);
            CrashProcessing.ProcessCrashFile(WriteCrash("tombstone_01", Tombstone("bbbb", frame00: frame00)), null!, true);
            CrashProcessing.ProcessCrashFile(WriteCrash("anr_00", Anr("dalvik.system.NativeStart.run(Native method)")), null!, true);
            CrashProcessing.ProcessCrashFile(WriteCrash("anr_01", Anr("java.lang.Object.wait(Native method)")), null!, true);

            QueuedReport[] natives = QueuedReports().Where(report => report["EventType"] == "WSA_Tombstone").ToArray();
            Assert.Equal(2, natives.Length);
            Assert.All(natives, report => Assert.Equal("vdso", report["Sig[6].Value"]));
            // The two tombstones differ only in BuildId, so equal hashes show BuildId is left out.
            Assert.Equal(natives[0]["Sig[8].Value"], natives[1]["Sig[8].Value"]);

            QueuedReport[] hangs = QueuedReports().Where(report => report["EventType"] == "WSA_ANR").ToArray();
            Assert.Equal(2, hangs.Length);
            // The two ANRs differ only in their second thread, so equal hashes show that thread is
            // left out.
            Assert.Equal(hangs[0]["Sig[6].Value"], hangs[1]["Sig[6].Value"]);
        }

        [Fact]
        public void LongValueIsCutTo259Characters()
        {
            // Makes the value 300 characters past the cut.
            string fingerprint = Fingerprint + new string('x', 300);

            CrashProcessing.ProcessCrashFile(WriteCrash("tombstone_00", Tombstone(fingerprint: fingerprint)), null!, true);

            // 259 characters remain, leaving room for a terminating null in a 260-character
            // buffer.
            Assert.Equal(fingerprint.Substring(0, 259), Assert.Single(QueuedReports())["Sig[0].Value"]);
        }
    }
}
