/* Stand-in for Windows Error Reporting (wer.dll), for machines without Windows. Built into
 * libwer.so by stubs/Stubs.csproj. A report is kept in memory; a queued submit writes it into a
 * new folder under the queue folder (WER_REPORT_QUEUE, else ReportQueue in the working folder) as
 * the text file Report.wer, beside a copy of each added file. Nothing is uploaded. */
#include <stdio.h>
#include <sys/stat.h>
#include "wide.h"

typedef int32_t HRESULT;
#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HRESULT_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define WER_MAX_PARAMS 10
#define WER_SUBMIT_QUEUE 4
#define WER_REPORT_QUEUED 1

typedef struct
{
    uint32_t dwSize;
    void *hProcess;
    WCHAR wzConsentKey[64];
    WCHAR wzFriendlyEventName[128];
    WCHAR wzApplicationName[128];
    WCHAR wzApplicationPath[260];
    WCHAR wzDescription[512];
    void *hwndParent;
} WER_REPORT_INFORMATION;

typedef struct
{
    char *eventType;
    int reportType;
    char *friendlyEventName;
    char *description;
    char *paramNames[WER_MAX_PARAMS];
    char *paramValues[WER_MAX_PARAMS];
    char **files;
    int fileCount;
} Report;

HRESULT WerReportCreate(const WCHAR *eventType, int reportType, const WER_REPORT_INFORMATION *information,
                        Report **reportHandle)
{
    if (!eventType || !reportHandle || (information && information->dwSize != sizeof(WER_REPORT_INFORMATION)))
        return E_INVALIDARG;
    Report *report = calloc(1, sizeof(Report));
    report->eventType = to_utf8(eventType);
    report->reportType = reportType;
    report->friendlyEventName = to_utf8(information ? information->wzFriendlyEventName : NULL);
    report->description = to_utf8(information ? information->wzDescription : NULL);
    *reportHandle = report;
    return S_OK;
}

HRESULT WerReportSetParameter(Report *report, uint32_t paramId, const WCHAR *name, const WCHAR *value)
{
    if (!report || paramId >= WER_MAX_PARAMS)
        return E_INVALIDARG;
    free(report->paramNames[paramId]);
    free(report->paramValues[paramId]);
    report->paramNames[paramId] = to_utf8(name);
    report->paramValues[paramId] = to_utf8(value);
    return S_OK;
}

HRESULT WerReportAddFile(Report *report, const WCHAR *path, int fileType, uint32_t fileFlags)
{
    if (!report || !path)
        return E_INVALIDARG;
    char *file = to_utf8(path);
    if (access(file, F_OK) != 0)
    {
        free(file);
        return HRESULT_FILE_NOT_FOUND;
    }
    report->files = realloc(report->files, (report->fileCount + 1) * sizeof(char *));
    report->files[report->fileCount++] = file;
    return S_OK;
}

HRESULT WerReportSubmit(Report *report, int consent, uint32_t flags, int *submitResult)
{
    if (!report)
        return E_INVALIDARG;
    if (!(flags & WER_SUBMIT_QUEUE))
        return E_NOTIMPL;

    const char *queue = getenv("WER_REPORT_QUEUE");
    queue = queue && *queue ? queue : "ReportQueue";
    mkdir(queue, 0755);
    char folder[4096], path[4096];
    snprintf(folder, sizeof folder, "%s/%s_XXXXXX", queue, report->eventType);
    if (!mkdtemp(folder))
        return E_FAIL;

    snprintf(path, sizeof path, "%s/Report.wer", folder);
    FILE *wer = fopen(path, "w");
    if (!wer)
        return E_FAIL;
    fprintf(wer, "EventType=%s\nReportType=%d\nFriendlyEventName=%s\nDescription=%s\nConsent=%d\nFlags=%u\n",
            report->eventType, report->reportType, report->friendlyEventName, report->description, consent, flags);
    for (int i = 0; i < WER_MAX_PARAMS; i++)
        if (report->paramNames[i])
            fprintf(wer, "Sig[%d].Name=%s\nSig[%d].Value=%s\n", i, report->paramNames[i], i, report->paramValues[i]);
    fclose(wer);

    for (int i = 0; i < report->fileCount; i++)
    {
        const char *name = strrchr(report->files[i], '/');
        snprintf(path, sizeof path, "%s/%s", folder, name ? name + 1 : report->files[i]);
        if (copy_file(report->files[i], path, 0) != 0)
            return E_FAIL;
    }
    if (submitResult)
        *submitResult = WER_REPORT_QUEUED;
    return S_OK;
}

HRESULT WerReportCloseHandle(Report *report)
{
    if (!report)
        return E_INVALIDARG;
    for (int i = 0; i < WER_MAX_PARAMS; i++)
    {
        free(report->paramNames[i]);
        free(report->paramValues[i]);
    }
    for (int i = 0; i < report->fileCount; i++)
        free(report->files[i]);
    free(report->files);
    free(report->eventType);
    free(report->friendlyEventName);
    free(report->description);
    free(report);
    return S_OK;
}
