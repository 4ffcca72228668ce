/*
 * Builds and submits one Windows Error Reporting report per call from a WatsonParameters object
 * and an attachment path. Under a process-wide lock it creates the report and sets the five shared
 * bucket parameters, then those for the concrete type. It then attaches the file and submits it,
 * and the handle is closed in every case once creation succeeds. Failing HRESULTs become
 * exceptions through Marshal.ThrowExceptionForHR.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.ErrorReporting;

namespace WSACrashHelper
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Maps fields to WER parameter slots 0 through 9, and tombstone and ANR names share slots
        /// 5 to 8. Enum.ToString supplies the parameter name, and for a shared value it may return
        /// either name.
        /// </summary>
        enum BucketParameterId : uint
        {
            BuildFingerprint,
            ClientVersion,
            BuildABI,
            ProcessABI,
            AppName,
            P10 = 9,
            Signal = 5,
            ModuleName = 6,
            ModuleOffset,
            StackHash,

            FirstStackLine = Signal,
            FirstStackHash = ModuleName,
            AppVersion = ModuleOffset,
            P9 = StackHash,
        }

        /// <summary>
        /// Serializes report creation and submission across threads of this process.
        /// </summary>
        private static readonly object ReportCreationLock = new object();

        public static unsafe void SubmitReport(string eventType, string attachment, WatsonParameters watsonParameters)
        {
            lock (ReportCreationLock)
            {
                // dwSize carries the marshaled size of the structure; the process and parent
                // window handles are left null.
                WER_REPORT_INFORMATION reportInformation = new WER_REPORT_INFORMATION()
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(WER_REPORT_INFORMATION)),
                    hProcess = (HANDLE)IntPtr.Zero,
                    hwndParent = (HWND)IntPtr.Zero,
                    wzDescription = "A functional problem was detected and logs were collected for further investigation.",
                    wzFriendlyEventName = "Diagnostic Tracing",
                };

                // A failed create throws before the try block, so there is no handle to close in
                // that case.
                Marshal.ThrowExceptionForHR(PInvoke.WerReportCreate(
                      pwzEventType: eventType,
                      repType: WER_REPORT_TYPE.WerReportCritical,
                      pReportInformation: reportInformation,
                      phReportHandle: out nint reportHandle));

                try
                {
                    SetBucketParameters(reportHandle, watsonParameters);

                    // The attachment is typed as other and flagged as anonymous data.
                    Marshal.ThrowExceptionForHR(PInvoke.WerReportAddFile(
                        hReportHandle: reportHandle,
                        pwzPath: attachment,
                        repFileType: WER_FILE_TYPE.WerFileTypeOther,
                        dwFileFlags: WER_FILE.WER_FILE_ANONYMOUS_DATA));

                    WER_SUBMIT_FLAGS submitFlags = WER_SUBMIT_FLAGS.WER_SUBMIT_QUEUE
                        | WER_SUBMIT_FLAGS.WER_SUBMIT_BYPASS_DATA_THROTTLING
                        | (WER_SUBMIT_FLAGS)0x40000;

                    WER_SUBMIT_RESULT submitResult = 0;
                    Marshal.ThrowExceptionForHR(PInvoke.WerReportSubmit(
                        hReportHandle: reportHandle,
                        consent: WER_CONSENT.WerConsentNotAsked,
                        dwFlags: submitFlags,
                        pSubmitResult: &submitResult));

                    // Logs the WER_SUBMIT_RESULT that WerReportSubmit wrote into the local.
                    Trace.WriteLine(submitResult);
                }
                finally
                {
                    if (reportHandle != IntPtr.Zero)
                    {
                        PInvoke.WerReportCloseHandle(reportHandle);
                    }
                }
            }
        }

        private static void SetBucketParameter(nint reportHandle, BucketParameterId bucketParameterId, string? value)
        {
            // Logs the ID name right-aligned in 15 characters, followed by the value before
            // truncation.
            Trace.WriteLine($"{bucketParameterId,15}: {value}");

            // Truncate values so that, with the terminating null, they fit in 260 characters.
            if (value != null && (value.Length + 1) > 260)
            {
                // A 300-character value keeps its first 259 characters. A null value is passed on
                // unchanged and reaches WER as a null pointer.
                value = value.Substring(0, 259);
            }

            Marshal.ThrowExceptionForHR(PInvoke.WerReportSetParameter(
                    hReportHandle: reportHandle,
                    dwparamID: (uint)bucketParameterId,
                    pwzName: bucketParameterId.ToString(),
                    pwzValue: value));
        }

        private static void SetBucketParameters(nint reportHandle, WatsonParameters watsonParameters)
        {
            // The five shared parameters fill slots 0 to 4. Only WSA_Tombstone and WSA_ANR are
            // accepted; any other subclass throws.
            SetBucketParameter(reportHandle, BucketParameterId.BuildFingerprint, watsonParameters.BuildFingerprint);
            SetBucketParameter(reportHandle, BucketParameterId.ClientVersion, watsonParameters.ClientVersion);
            SetBucketParameter(reportHandle, BucketParameterId.BuildABI, watsonParameters.BuildABI);
            SetBucketParameter(reportHandle, BucketParameterId.ProcessABI, watsonParameters.ProcessABI);
            SetBucketParameter(reportHandle, BucketParameterId.AppName, watsonParameters.AppName);

            if (watsonParameters is WSA_Tombstone tombstone)
            {
                SetBucketParameters(reportHandle, tombstone);
            }
            else if (watsonParameters is WSA_ANR anr)
            {
                SetBucketParameters(reportHandle, anr);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        private static void SetBucketParameters(nint reportHandle, WSA_Tombstone tombstone)
        {
            // A missing signal is sent as a null value.
            SetBucketParameter(reportHandle, BucketParameterId.Signal, tombstone.Signal?.ToString());
            SetBucketParameter(reportHandle, BucketParameterId.ModuleName, tombstone.ModuleName);
            SetBucketParameter(reportHandle, BucketParameterId.ModuleOffset, tombstone.ModuleOffset);
            SetBucketParameter(reportHandle, BucketParameterId.StackHash, tombstone.StackHash);
            // A tombstone's AppVersion goes into slot 9, while an ANR's goes into slot 7.
            SetBucketParameter(reportHandle, BucketParameterId.P10, tombstone.AppVersion);
        }

        private static void SetBucketParameters(nint reportHandle, WSA_ANR anr)
        {
            SetBucketParameter(reportHandle, BucketParameterId.FirstStackLine, anr.FirstStackLine);
            SetBucketParameter(reportHandle, BucketParameterId.FirstStackHash, anr.FirstStackHash);
            SetBucketParameter(reportHandle, BucketParameterId.AppVersion, anr.AppVersion);
            SetBucketParameter(reportHandle, BucketParameterId.P9, anr.P9);
            SetBucketParameter(reportHandle, BucketParameterId.P10, anr.P10);

        }
    }
}
