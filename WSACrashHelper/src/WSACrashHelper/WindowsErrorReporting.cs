/*
 * Picks the WER event type from the runtime type of the parameters, using WSA_Tombstone for
 * tombstones and WSA_ANR otherwise, and hands the report to NativeMethods.
 */
using Windows.Win32.System.ErrorReporting;

namespace WSACrashHelper
{
    public static class WindowsErrorReporting
    {
        private const string TombstoneEventType = "WSA_Tombstone";
        private const string AnrEventType = "WSA_ANR";

        public static void SubmitReport(string crashFilePath, WatsonParameters watsonParameters)
        {
            NativeMethods.SubmitReport(watsonParameters is WSA_Tombstone ? TombstoneEventType : AnrEventType, crashFilePath, watsonParameters);
        }
    }
}
