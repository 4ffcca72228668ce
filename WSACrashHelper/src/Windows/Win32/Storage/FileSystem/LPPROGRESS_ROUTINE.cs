using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.Storage.FileSystem;

/// <summary>
/// Called by CopyFileEx as the copy progresses; the return value tells it to go on, cancel, stop or
/// go on quietly.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
internal unsafe delegate uint LPPROGRESS_ROUTINE(
    long TotalFileSize,
    long TotalBytesTransferred,
    long StreamSize,
    long StreamBytesTransferred,
    uint dwStreamNumber,
    uint dwCallbackReason,
    HANDLE hSourceFile,
    HANDLE hDestinationFile,
    void* lpData);
