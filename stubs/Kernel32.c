/* Stand-in for the one Kernel32 export that the crash library calls, CopyFileExW, for machines
 * without Windows. Built into libKernel32.so by stubs/Stubs.csproj. */
#include "wide.h"

#define COPY_FILE_FAIL_IF_EXISTS 1

/* Nonzero on success; zero with errno set on failure. Progress callbacks are never made. */
int CopyFileExW(const WCHAR *existingFileName, const WCHAR *newFileName, void *progressRoutine,
                void *data, int *cancel, uint32_t copyFlags)
{
    char *source = to_utf8(existingFileName), *target = to_utf8(newFileName);
    int result = copy_file(source, target, copyFlags & COPY_FILE_FAIL_IF_EXISTS);
    int error = errno;
    free(source);
    free(target);
    errno = error;
    return result == 0;
}
