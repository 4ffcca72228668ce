/*
 * Finds the subsystem package's diagnostics folder, version and optional diagnostic data setting,
 * then passes the tombstones and anr subfolders to CrashProcessing one after the other. Each
 * helper calls IsRunningAsUwp on its own. When that check is true, the helpers read the current
 * package's data and identity. Otherwise they look up the package family named by the constant.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Management.Core;
using Windows.Management.Deployment;
using Windows.Storage;
using WSACrashHelper;

namespace WSACrashUploader
{
    class Program
    {
        private const string WsaPackageFamilyName = "MicrosoftCorporationII.WindowsSubsystemForAndroid_8wekyb3d8bbwe";

        /// <summary>
        /// Both folders get the same version string and telemetry flag. The version can be null
        /// when no matching package is installed.
        /// </summary>
        static void Main(string[] args)
        {
            string diagnosticsPath = GetDiagnosticsPath();
            string tombstonesPath = Path.Combine(diagnosticsPath, "tombstones");
            string anrPath = Path.Combine(diagnosticsPath, "anr");
            string wsaVersion = GetWSAClientVersion();
            var telemetryEnabled = GetTelemetryEnabled();

            Trace.WriteLine("Processing all crashes in " + tombstonesPath);
            CrashProcessing.ProcessAllCrashesInDirectory(tombstonesPath, wsaVersion, telemetryEnabled);
            Trace.WriteLine("Processing all ANRs in " + anrPath);
            CrashProcessing.ProcessAllCrashesInDirectory(anrPath, wsaVersion, telemetryEnabled);
        }

        private static string GetDiagnosticsPath()
        {
            if (IsRunningAsUwp())
            {
                return Path.Combine(ApplicationData.Current.LocalFolder.Path, "diagnostics");
            }

            // Outside a package, the helper reads the local folder of the named family's
            // application data instead of this process's own.
            var wsaManager = ApplicationDataManager.CreateForPackageFamily(WsaPackageFamilyName);
            return Path.Combine(wsaManager.LocalFolder.Path, "diagnostics");
        }

        private static string GetWSAClientVersion()
        {
            PackageVersion? packageVersion = null;

            if (IsRunningAsUwp())
            {
                packageVersion = Package.Current.Id.Version;
            }
            else
            {
                var packageManager = new PackageManager();
                // An empty user string makes the lookup search the current user's packages.
                // SingleOrDefault gives null when none is installed and throws if more than one
                // matches.
                var package = packageManager.FindPackagesForUser(string.Empty, WsaPackageFamilyName).SingleOrDefault();
                if (package != null)
                {
                    packageVersion = package.Id.Version;
                }
            }

            // Returning null here lets the crash processing receive no version rather than a
            // default of zeros.
            if (packageVersion == null)
            {
                return null;
            }

            var version = packageVersion.GetValueOrDefault();
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        private static bool GetTelemetryEnabled()
        {
            // Telemetry starts enabled. A missing key or a value that is not a bool leaves it
            // true, so only a stored bool can turn it off.
            bool telemetryEnabled = true;
            object optionalDiagnosticDataEnabled;
            if (IsRunningAsUwp())
            {
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue("OptionalDiagnosticDataEnabled", out optionalDiagnosticDataEnabled))
                {
                    if (optionalDiagnosticDataEnabled is bool)
                    {
                        telemetryEnabled = (bool)optionalDiagnosticDataEnabled;
                    }
                }
                    
            }
            else
            {
                var wsaManager = ApplicationDataManager.CreateForPackageFamily(WsaPackageFamilyName);
                if (wsaManager.LocalSettings.Values.TryGetValue("OptionalDiagnosticDataEnabled", out optionalDiagnosticDataEnabled)) 
                {
                    if (optionalDiagnosticDataEnabled is bool)
                    {
                        telemetryEnabled = (bool)optionalDiagnosticDataEnabled;
                    }
                }
            }

            return telemetryEnabled;
        }

        private static bool IsRunningAsUwp()
        {
            // The result of this check decides, in every helper above, which package's data and
            // identity are read.
            var helper = new DesktopBridge.Helpers();
            return helper.IsRunningAsUwp();
        }
    }
}
