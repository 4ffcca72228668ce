/*
 * Finds crash files under a directory, turns each into report parameters and can submit them
 * through Windows Error Reporting. Only read-only files are taken, and the flag is cleared after
 * each one. Parsing picks WSA_Tombstone or WSA_ANR from the first characters of the text and fills
 * shared fields by regex, then the fields for that type. Stack text becomes a CRC32 hex hash.
 * Submission sends a temp copy of the file together with the parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Windows.Win32;

namespace WSACrashHelper
{
    public static class CrashProcessing
    {
        /// <summary>
        /// Does nothing when the directory is missing. Searches are recursive, and Union removes
        /// duplicates, so each file is visited once.
        /// </summary>
        public static void ProcessAllCrashesInDirectory(string directory, string clientVersion, bool submit)
        {
            if (Directory.Exists(directory))
            {
                IEnumerable<string> allCrashFiles = Directory.EnumerateFiles(directory, "tombstone_*", SearchOption.AllDirectories)
                    .Union(Directory.EnumerateFiles(directory, "anr_*", SearchOption.AllDirectories));

                foreach (string crashFile in allCrashFiles)
                {
                    FileAttributes attributes = File.GetAttributes(crashFile);
                    // The read-only flag marks a file as pending. It is cleared even when parsing
                    // or submission failed, because ProcessCrashFile traces its own errors.
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        Trace.WriteLine(crashFile);
                        ProcessCrashFile(crashFile, clientVersion, submit);

                        try
                        {
                            // Removes only ReadOnly. If this fails, the file stays read-only and
                            // is processed again on the next run.
                            File.SetAttributes(crashFile, attributes & ~FileAttributes.ReadOnly);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError(e.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception is traced and not rethrown, including WatsonParametersException for a
        /// malformed fingerprint, so one bad file does not stop the directory loop.
        /// </summary>
        public static void ProcessCrashFile(string crashFile, string clientVersion, bool submit)
        {
            try
            {
                WatsonParameters watsonParameters = GetPropertiesFromCrash(crashFile);
                watsonParameters.ClientVersion = clientVersion;
                // The value is serialized as its declared type WatsonParameters, so the logged
                // JSON holds only the base-class properties.
                Trace.WriteLine(JsonSerializer.Serialize(watsonParameters));

                if (submit)
                {
                    SubmitCrashReport(crashFile, watsonParameters);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private unsafe static void SubmitCrashReport(string crashFile, WatsonParameters watsonParameters)
        {
            const uint CopyFileAllowDecryptedDestination = 8;

            // The temp name depends only on the report type, so every call reuses one path per
            // type. The copy is deleted once SubmitReport returns.
            string tempFilePath = Path.Combine(Path.GetTempPath(), watsonParameters is WSA_Tombstone ? "core.tomb" : "core.anr");
            PInvoke.CopyFileEx(crashFile, tempFilePath, null, null, null, CopyFileAllowDecryptedDestination);

            WindowsErrorReporting.SubmitReport(
                crashFilePath: tempFilePath,
                watsonParameters: watsonParameters);

            File.Delete(tempFilePath);
        }

        private static WatsonParameters GetPropertiesFromCrash(string crashFile)
        {
            string content = File.ReadAllText(crashFile);

            // Three leading asterisks mean a tombstone; anything else, even an empty file, is
            // parsed as an ANR.
            WatsonParameters watsonParameters = content.StartsWith("***") ?
                new WSA_Tombstone() :
                new WSA_ANR();

            // With no fingerprint line, both fields stay null. A fingerprint line that fails the
            // full pattern throws and stops this file. For
            // 'Windows/windows_arm64/windows_arm64:11/1.2.3:user', BuildABI is arm64 and
            // BuildFingerprint is the whole quoted text.
            bool hasBuildFingerprint = Regex.Match(content, @"^Build fingerprint: '", RegexOptions.Multiline).Success;
            Match buildFingerprintMatch = Regex.Match(content, @"^Build fingerprint: '(Windows/windows_([^/]+)/windows_.*/(eng.latteu+|[0-9]+\.[0-9]+)[^']+)'", RegexOptions.Multiline);
            if (hasBuildFingerprint && buildFingerprintMatch.Success)
            {
                watsonParameters.BuildFingerprint = buildFingerprintMatch.Groups[1].Value;
                watsonParameters.BuildABI = buildFingerprintMatch.Groups[2].Value;
            }
            else if (hasBuildFingerprint)
            {
                throw new WatsonParametersException("Build fingerprint is invalid");
            }

            //ABI: 'arm64'
            Match abiMatch = Regex.Match(content, @"^ABI: '([^']+)'", RegexOptions.Multiline);
            if (abiMatch.Success)
            {
                watsonParameters.ProcessABI = abiMatch.Groups[1].Value;
            }

            if (watsonParameters is WSA_Tombstone tombstone)
            {
                SetPropertiesFromTombstone(content, tombstone);
            }
            else if (watsonParameters is WSA_ANR anr)
            {
                SetPropertiesFromAnr(content, anr);
            }
            else
            {
                throw new InvalidOperationException();
            }
            return watsonParameters;
        }

        private static void SetPropertiesFromTombstone(string content, WSA_Tombstone tombstone)
        {
            // Group 2 lies between '>>> ' and ' <<<'. For 'pid: 1, tid: 1, name: main  >>>
            // com.example.app <<<', AppName is com.example.app, which also names the registry key
            // for the version lookup.
            Match appNameMatch = Regex.Match(content, @"^pid: .* name: (.+)  >>> (.*) <<<", RegexOptions.Multiline);
            if (appNameMatch.Success)
            {
                tombstone.AppName = appNameMatch.Groups[2].Value;
                tombstone.AppVersion = GetAppVersion(tombstone.AppName);
            }

            Match signalMatch = Regex.Match(content, @"^signal (\d+)", RegexOptions.Multiline);
            if (signalMatch.Success)
            {
                string signalText = signalMatch.Groups[1].Value;
                // Digits beyond the uint range throw OverflowException, which ProcessCrashFile
                // catches, so the file is not reported.
                tombstone.Signal = uint.Parse(signalText);
            }

            // Group 1 is the run of lines after 'backtrace' that start with '#' once their
            // indentation is skipped. It ends at the first line that does not.
            Match stackTraceMatch = Regex.Match(content, @"^backtrace[^#]+((\s+#[^\n]+\n)+)", RegexOptions.Multiline | RegexOptions.Singleline);
            if (stackTraceMatch.Success)
            {
                string backtrace = stackTraceMatch.Groups[1].Value;
                // Masking build IDs keeps the hash equal for stacks that differ only in those IDs.
                backtrace = Regex.Replace(backtrace, @"\(BuildId: ([^)]+)\)", "(BuildId: <trimmed>)");

                tombstone.StackHash = GetCRC32HashHexString(backtrace);

                // Reads frame #00. '    #00 pc 0004e2f0  /system/lib64/libc.so (abort+164)' gives
                // offset 0x4E2F0 and module libc.so, and a path of [vdso] would become vdso. An
                // offset too large for uint leaves ModuleOffset null.
                Match moduleNameMatch = Regex.Match(backtrace, @"^[^#]+#00 \w+ (\w*)  ([^(]+) ", RegexOptions.Multiline);
                if (moduleNameMatch.Success)
                {
                    if (uint.TryParse(moduleNameMatch.Groups[1].Value, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out uint moduleOffset))
                    {
                        tombstone.ModuleOffset = $"0x{moduleOffset:X}";
                    }
                    tombstone.ModuleName = Path.GetFileName(moduleNameMatch.Groups[2].Value).Trim('[', ']');
                }
            }
        }

        private static void SetPropertiesFromAnr(string content, WSA_ANR anr)
        {
            Match appNameMatch = Regex.Match(content, @"^Cmd line: (.*)$", RegexOptions.Multiline);
            if (appNameMatch.Success)
            {
                anr.AppName = appNameMatch.Groups[1].Value;
                anr.AppVersion = GetAppVersion(anr.AppName);
            }

            // Takes the indented "at" block after a line with "|", up to the first blank line.
            // FirstStackLine keeps its leading whitespace.
            Match firstStackMatch = Regex.Match(content, @"\|[^\n]+\n(\s+at.*?)\n\n", RegexOptions.Multiline | RegexOptions.Singleline);
            if (firstStackMatch.Success)
            {
                string firstStack = firstStackMatch.Groups[1].Value;
                // FirstStackHash covers every frame of the block, while FirstStackLine keeps only
                // its first line.
                anr.FirstStackHash = GetCRC32HashHexString(firstStack);
                anr.FirstStackLine = firstStack.Split('\n').First();
            }
        }

        /// <summary>
        /// Returns null when the current user's Uninstall key for the app is absent. Otherwise it
        /// returns 'DisplayVersion!AndroidVersionCode', such as 1.4.0!12, with a missing value left
        /// empty, as in '!12'.
        /// </summary>
        private static string GetAppVersion(string appName)
        {
            using RegistryKey uninstallKey = Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{appName}")!;
            return uninstallKey != null ? $@"{uninstallKey.GetValue("DisplayVersion")}!{uninstallKey.GetValue("AndroidVersionCode")}" : null!;
        }

        private static string GetCRC32HashHexString(string stack)
        {
            // Joining the non-empty lines with no separator makes CRLF and LF text hash alike.
            // Empty input gives a single null from DefaultIfEmpty, which becomes an empty string.
            string concat = stack.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .DefaultIfEmpty()
                .Aggregate((x, y) => x + y) ?? string.Empty;

            var crc = new CRC32();
            // Hashes the UTF-16 little-endian bytes, then writes 0x plus two lowercase hex digits
            // per hash byte, so bytes AB 01 give 0xab01.
            byte[] data = Encoding.Unicode.GetBytes(concat);
            byte[] hash = crc.ComputeHash(data);
            StringBuilder sb = new StringBuilder();
            sb.Append("0x");
            foreach (var b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
