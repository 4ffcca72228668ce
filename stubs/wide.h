/* Shared by the native stand-ins for Windows' wer.dll and Kernel32 (wer.c, Kernel32.c): UTF-16
 * strings as Windows passes them, turned into UTF-8 paths and text, and a plain file copy. */
#ifndef WIDE_H
#define WIDE_H

#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;

/* A malloc'd UTF-8 copy of a null-terminated UTF-16 string; NULL gives an empty string. */
static char *to_utf8(const WCHAR *text)
{
    size_t length = 0;
    while (text && text[length])
        length++;
    size_t inLeft = length * sizeof(WCHAR), outLeft = length * 3 + 1;
    char *result = calloc(outLeft, 1), *out = result;
    char *in = (char *)text;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    return result;
}

/* Copies source to target, replacing target unless failIfExists. 0 on success, else -1 with
 * errno set. */
static int copy_file(const char *source, const char *target, int failIfExists)
{
    int in = open(source, O_RDONLY);
    if (in < 0)
        return -1;
    int out = open(target, O_WRONLY | O_CREAT | O_TRUNC | (failIfExists ? O_EXCL : 0), 0644);
    if (out < 0)
    {
        int error = errno;
        close(in);
        errno = error;
        return -1;
    }
    char buffer[65536];
    ssize_t count;
    while ((count = read(in, buffer, sizeof buffer)) > 0)
    {
        if (write(out, buffer, count) != count)
        {
            count = -1;
            break;
        }
    }
    int error = errno;
    close(in);
    close(out);
    errno = error;
    return count < 0 ? -1 : 0;
}

#endif
