/*
 * Stand-in for Windows' HID stack and the devices on it (not Windows code): it lets
 * HIDCommonClass run unchanged under Mono, where Common.dll.config maps kernel32.dll, hid.dll,
 * setupapi.dll and user32.dll to this library. It exports just the functions that FileIO, Hid
 * and DeviceManagement import, with Windows' struct layouts, and keeps a loopback device per
 * HID interface, driven through files in the folder $HIDSTUB_DIR (read on every call; the
 * current folder when unset):
 *   devices    one interface a line: NAME VID PID PATH (ids in hex), re-read at every
 *              enumeration and every CreateFile, so adding or removing a line plugs or unplugs it
 *   NAME.in    input reports the device sends, one a line, bytes in hex ("00 05 04 00"); a read
 *              takes the next whole line not yet taken; HidD_FlushQueue skips those present
 *   NAME.out   every report written to the device, appended as a line of hex bytes
 *   posted     every PostMessage, appended as a line "HWND MSG WPARAM LPARAM" in hex
 * One lock guards the tables; no wait holds it.
 */
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef void *HANDLE;

#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_IO_INCOMPLETE 996
#define ERROR_IO_PENDING 997
#define ERROR_INVALID_USER_BUFFER 1784
#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFFu
#define HIDP_STATUS_SUCCESS 0x110000
#define DBT_DEVTYP_DEVICEINTERFACE 5
#define REPORT_LENGTH 65
#define HANDLE_BASE 0x10001
#define EVENT_BASE 0x20001
#define SET_BASE 0x30001

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { uintptr_t Internal, InternalHigh; uint32_t Offset, OffsetHigh; HANDLE hEvent; } OVERLAPPED;
typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct {
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t Counts[10];
} HIDP_CAPS;

static const GUID hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

typedef struct { char name[64]; unsigned vid, pid; char path[1024]; } device;
typedef struct { device dev; char in[PATH_MAX]; char out[PATH_MAX]; } handle_entry;
typedef struct { char in[PATH_MAX]; long taken; } queue_entry;
typedef struct { int manual, signalled, pending, handle, closed; unsigned char *buffer; int length; OVERLAPPED *ov; } event_entry;
typedef struct { device *devs; int count; } set_entry;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread int last_error;
static handle_entry *handles; static int handle_count;
static queue_entry *queues; static int queue_count;
static event_entry *events; static int event_count;
static set_entry *sets; static int set_count;
static intptr_t notifications;

static void stub_file(char *out, const char *name)
{
    const char *dir = getenv("HIDSTUB_DIR");
    snprintf(out, PATH_MAX, "%s/%s", dir && *dir ? dir : ".", name);
}

/* Reads the devices file; the caller frees the list. */
static int read_devices(device **list)
{
    char file[PATH_MAX], line[1200];
    int count = 0;
    FILE *f;
    *list = NULL;
    stub_file(file, "devices");
    if (!(f = fopen(file, "r")))
        return 0;
    while (fgets(line, sizeof line, f)) {
        device d;
        if (sscanf(line, "%63s %x %x %1023s", d.name, &d.vid, &d.pid, d.path) != 4)
            continue;
        *list = realloc(*list, (count + 1) * sizeof(device));
        (*list)[count++] = d;
    }
    fclose(f);
    return count;
}

static handle_entry *find_handle(HANDLE h)
{
    intptr_t i = (intptr_t)h - HANDLE_BASE;
    return i >= 0 && i < handle_count ? &handles[i] : NULL;
}

static event_entry *find_event(HANDLE h)
{
    intptr_t i = (intptr_t)h - EVENT_BASE;
    return i >= 0 && i < event_count && !events[i].closed ? &events[i] : NULL;
}

static set_entry *find_set(HANDLE h)
{
    intptr_t i = (intptr_t)h - SET_BASE;
    return i >= 0 && i < set_count && sets[i].devs != (device *)-1 ? &sets[i] : NULL;
}

/* How many lines of an input file have been taken, kept per file. */
static long *taken_of(const char *in)
{
    for (int i = 0; i < queue_count; i++)
        if (strcmp(queues[i].in, in) == 0)
            return &queues[i].taken;
    queues = realloc(queues, (queue_count + 1) * sizeof(queue_entry));
    snprintf(queues[queue_count].in, PATH_MAX, "%s", in);
    queues[queue_count].taken = 0;
    return &queues[queue_count++].taken;
}

/* Takes the next whole line of the input file that is not taken yet into buffer, zero-filled to
 * length. With buffer NULL, only marks every whole line as taken. Returns 1 if a report was
 * taken. */
static int take_report(const char *in, unsigned char *buffer, int length)
{
    long *taken = taken_of(in), index = 0;
    char *line = NULL;
    size_t size = 0;
    ssize_t n;
    int found = 0;
    FILE *f = fopen(in, "r");
    if (!f)
        return 0;
    while (!found && (n = getline(&line, &size, f)) > 0) {
        if (line[n - 1] != '\n')
            break;
        if (index++ < *taken)
            continue;
        *taken = index;
        if (buffer) {
            char *p = line, *end;
            int count = 0;
            memset(buffer, 0, length);
            for (unsigned long b = strtoul(p, &end, 16); end != p && count < length; b = strtoul(p, &end, 16)) {
                buffer[count++] = (unsigned char)b;
                p = end;
            }
            found = count > 0;
        }
    }
    free(line);
    fclose(f);
    return found;
}

/* Completes the pending read of an event when its device has a report waiting. */
static int complete_read(event_entry *e)
{
    if (!e->pending || !take_report(handles[e->handle].in, e->buffer, e->length))
        return 0;
    e->pending = 0;
    e->ov->Internal = 0;
    e->ov->InternalHigh = e->length;
    return 1;
}

static void append_line(const char *file, const char *text)
{
    FILE *f = fopen(file, "a");
    if (f) {
        fputs(text, f);
        fclose(f);
    }
}

/* ---- setupapi.dll ---- */

HANDLE SetupDiGetClassDevs(const GUID *ClassGuid, const char *Enumerator, HANDLE hwndParent, uint32_t Flags)
{
    device *devs;
    int count = read_devices(&devs);
    pthread_mutex_lock(&lock);
    sets = realloc(sets, (set_count + 1) * sizeof(set_entry));
    sets[set_count].devs = devs;
    sets[set_count].count = count;
    HANDLE h = (HANDLE)(intptr_t)(SET_BASE + set_count++);
    pthread_mutex_unlock(&lock);
    return h;
}

BOOL SetupDiEnumDeviceInterfaces(HANDLE DeviceInfoSet, void *DeviceInfoData, const GUID *InterfaceClassGuid,
                                 uint32_t MemberIndex, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData)
{
    BOOL ok = 0;
    pthread_mutex_lock(&lock);
    set_entry *s = find_set(DeviceInfoSet);
    if (!s)
        last_error = ERROR_INVALID_HANDLE;
    else if (DeviceInterfaceData->cbSize != sizeof(SP_DEVICE_INTERFACE_DATA))
        last_error = ERROR_INVALID_USER_BUFFER;
    else if (MemberIndex >= (uint32_t)s->count)
        last_error = ERROR_NO_MORE_ITEMS;
    else {
        DeviceInterfaceData->InterfaceClassGuid = *InterfaceClassGuid;
        DeviceInterfaceData->Flags = 1;
        DeviceInterfaceData->Reserved = MemberIndex + 1;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA: cbSize, then the path from offset 4 (as PtrToStringAuto reads
 * it under Mono: UTF-8). */
BOOL SetupDiGetDeviceInterfaceDetail(HANDLE DeviceInfoSet, SP_DEVICE_INTERFACE_DATA *DeviceInterfaceData,
                                     void *DeviceInterfaceDetailData, uint32_t DeviceInterfaceDetailDataSize,
                                     uint32_t *RequiredSize, void *DeviceInfoData)
{
    BOOL ok = 0;
    pthread_mutex_lock(&lock);
    set_entry *s = find_set(DeviceInfoSet);
    uintptr_t index = DeviceInterfaceData->Reserved;
    if (!s || index < 1 || index > (uintptr_t)s->count)
        last_error = ERROR_INVALID_PARAMETER;
    else {
        const char *path = s->devs[index - 1].path;
        uint32_t need = 4 + strlen(path) + 1;
        if (RequiredSize)
            *RequiredSize = need;
        if (!DeviceInterfaceDetailData || DeviceInterfaceDetailDataSize < need)
            last_error = ERROR_INSUFFICIENT_BUFFER;
        else if (*(uint32_t *)DeviceInterfaceDetailData != (sizeof(void *) == 8 ? 8 : 5))
            last_error = ERROR_INVALID_USER_BUFFER;
        else {
            strcpy((char *)DeviceInterfaceDetailData + 4, path);
            ok = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

BOOL SetupDiDestroyDeviceInfoList(HANDLE DeviceInfoSet)
{
    pthread_mutex_lock(&lock);
    set_entry *s = find_set(DeviceInfoSet);
    if (s) {
        free(s->devs);
        s->devs = (device *)-1;
    }
    pthread_mutex_unlock(&lock);
    return s != NULL;
}

/* ---- hid.dll ---- */

void HidD_GetHidGuid(GUID *HidGuid)
{
    *HidGuid = hid_guid;
}

BOOL HidD_GetAttributes(HANDLE HidDeviceObject, HIDD_ATTRIBUTES *Attributes)
{
    pthread_mutex_lock(&lock);
    handle_entry *h = find_handle(HidDeviceObject);
    if (h) {
        Attributes->VendorID = h->dev.vid;
        Attributes->ProductID = h->dev.pid;
        Attributes->VersionNumber = 0;
    }
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

BOOL HidD_GetNumInputBuffers(HANDLE HidDeviceObject, uint32_t *NumberBuffers)
{
    *NumberBuffers = 32;   /* the HID class driver's default ring size */
    return 1;
}

BOOL HidD_FlushQueue(HANDLE HidDeviceObject)
{
    pthread_mutex_lock(&lock);
    handle_entry *h = find_handle(HidDeviceObject);
    if (h)
        take_report(h->in, NULL, 0);
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

BOOL HidD_GetPreparsedData(HANDLE HidDeviceObject, void **PreparsedData)
{
    pthread_mutex_lock(&lock);
    handle_entry *h = find_handle(HidDeviceObject);
    pthread_mutex_unlock(&lock);
    if (h)
        *PreparsedData = malloc(1);
    return h != NULL;
}

BOOL HidD_FreePreparsedData(void *PreparsedData)
{
    free(PreparsedData);
    return 1;
}

int32_t HidP_GetCaps(void *PreparsedData, HIDP_CAPS *Capabilities)
{
    memset(Capabilities, 0, sizeof *Capabilities);
    Capabilities->InputReportByteLength = REPORT_LENGTH;
    Capabilities->OutputReportByteLength = REPORT_LENGTH;
    return HIDP_STATUS_SUCCESS;
}

/* ---- kernel32.dll ---- */

HANDLE CreateFile(const char *lpFileName, uint32_t dwDesiredAccess, uint32_t dwShareMode, void *lpSecurityAttributes,
                  uint32_t dwCreationDisposition, uint32_t dwFlagsAndAttributes, int32_t hTemplateFile)
{
    device *devs;
    int count = read_devices(&devs);
    HANDLE result = INVALID_HANDLE_VALUE;
    last_error = ERROR_FILE_NOT_FOUND;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < count; i++) {
        if (strcasecmp(devs[i].path, lpFileName) != 0)
            continue;
        char name[80];
        handles = realloc(handles, (handle_count + 1) * sizeof(handle_entry));
        handle_entry *h = &handles[handle_count];
        h->dev = devs[i];
        snprintf(name, sizeof name, "%s.in", devs[i].name);
        stub_file(h->in, name);
        snprintf(name, sizeof name, "%s.out", devs[i].name);
        stub_file(h->out, name);
        result = (HANDLE)(intptr_t)(HANDLE_BASE + handle_count++);
        last_error = 0;
        break;
    }
    pthread_mutex_unlock(&lock);
    free(devs);
    return result;
}

HANDLE CreateEvent(void *lpEventAttributes, BOOL bManualReset, BOOL bInitialState, const char *lpName)
{
    pthread_mutex_lock(&lock);
    events = realloc(events, (event_count + 1) * sizeof(event_entry));
    memset(&events[event_count], 0, sizeof(event_entry));
    events[event_count].manual = bManualReset;
    events[event_count].signalled = bInitialState;
    HANDLE h = (HANDLE)(intptr_t)(EVENT_BASE + event_count++);
    pthread_mutex_unlock(&lock);
    return h;
}

/* Events only; file handles are SafeFileHandles, which the runtime closes itself. */
BOOL CloseHandle(HANDLE hObject)
{
    pthread_mutex_lock(&lock);
    event_entry *e = find_event(hObject);
    if (e)
        e->closed = 1;
    else
        last_error = ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    return e != NULL;
}

/* Overlapped reads only: completes at once when a report is waiting (signalling the event),
 * otherwise stays pending on the event until a wait completes it or CancelIo drops it. */
BOOL ReadFile(HANDLE hFile, unsigned char *lpBuffer, uint32_t nNumberOfBytesToRead, uint32_t *lpNumberOfBytesRead,
              OVERLAPPED *lpOverlapped)
{
    BOOL ok = 0;
    pthread_mutex_lock(&lock);
    handle_entry *h = find_handle(hFile);
    event_entry *e = lpOverlapped ? find_event(lpOverlapped->hEvent) : NULL;
    if (!h || !e)
        last_error = h ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
    else {
        e->signalled = 0;
        e->pending = 1;
        e->handle = h - handles;
        e->buffer = lpBuffer;
        e->length = nNumberOfBytesToRead;
        e->ov = lpOverlapped;
        if (complete_read(e)) {
            e->signalled = 1;
            if (lpNumberOfBytesRead)
                *lpNumberOfBytesRead = nNumberOfBytesToRead;
            ok = 1;
        } else
            last_error = ERROR_IO_PENDING;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

uint32_t WaitForSingleObject(HANDLE hHandle, uint32_t dwMilliseconds)
{
    struct timespec start, now;
    clock_gettime(CLOCK_MONOTONIC, &start);
    for (;;) {
        pthread_mutex_lock(&lock);
        event_entry *e = find_event(hHandle);
        int done = e && (e->signalled || complete_read(e));
        if (done && !e->manual)
            e->signalled = 0;
        pthread_mutex_unlock(&lock);
        if (!e)
            return WAIT_FAILED;
        if (done)
            return 0;
        clock_gettime(CLOCK_MONOTONIC, &now);
        if ((now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000 >= dwMilliseconds)
            return WAIT_TIMEOUT;
        usleep(10000);
    }
}

BOOL GetOverlappedResult(HANDLE hFile, OVERLAPPED *lpOverlapped, uint32_t *lpNumberOfBytesTransferred, BOOL bWait)
{
    pthread_mutex_lock(&lock);
    event_entry *e = find_event(lpOverlapped->hEvent);
    BOOL ok = !(e && e->pending && e->ov == lpOverlapped);
    pthread_mutex_unlock(&lock);
    if (!ok) {
        last_error = ERROR_IO_INCOMPLETE;
        return 0;
    }
    *lpNumberOfBytesTransferred = lpOverlapped->InternalHigh;
    return 1;
}

BOOL CancelIo(HANDLE hFile)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < event_count; i++)
        if (events[i].pending && HANDLE_BASE + events[i].handle == (intptr_t)hFile)
            events[i].pending = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

BOOL WriteFile(HANDLE hFile, const unsigned char *lpBuffer, uint32_t nNumberOfBytesToWrite,
               uint32_t *lpNumberOfBytesWritten, OVERLAPPED *lpOverlapped)
{
    char *text = malloc(nNumberOfBytesToWrite * 3 + 2), *p = text;
    pthread_mutex_lock(&lock);
    handle_entry *h = find_handle(hFile);
    if (h) {
        for (uint32_t i = 0; i < nNumberOfBytesToWrite; i++)
            p += sprintf(p, i ? " %02x" : "%02x", lpBuffer[i]);
        strcpy(p, "\n");
        append_line(h->out, text);
        *lpNumberOfBytesWritten = nNumberOfBytesToWrite;
    } else
        last_error = ERROR_INVALID_HANDLE;
    pthread_mutex_unlock(&lock);
    free(text);
    return h != NULL;
}

uint32_t GetLastError(void)
{
    return last_error;
}

/* ---- user32.dll ---- */

HANDLE RegisterDeviceNotification(HANDLE hRecipient, const uint32_t *NotificationFilter, uint32_t Flags)
{
    if (NotificationFilter[1] != DBT_DEVTYP_DEVICEINTERFACE)
        return NULL;
    pthread_mutex_lock(&lock);
    HANDLE h = (HANDLE)++notifications;
    pthread_mutex_unlock(&lock);
    return h;
}

/* wParam and lParam as Common's FileIO imports them (Int32). */
BOOL PostMessage(HANDLE hWnd, uint32_t Msg, int32_t wParam, int32_t lParam)
{
    char file[PATH_MAX], text[96];
    stub_file(file, "posted");
    snprintf(text, sizeof text, "%lx %x %x %x\n", (unsigned long)(uintptr_t)hWnd, Msg, (uint32_t)wParam, (uint32_t)lParam);
    pthread_mutex_lock(&lock);
    append_line(file, text);
    pthread_mutex_unlock(&lock);
    return 1;
}
