/*
 * Stand-in for Windows' setupapi.dll (the device manager), built as libsetupapi.so, which Mono
 * loads for [DllImport("setupapi.dll")]. It has only the calls StaticTools' NativeMethods makes.
 *
 * The devices live in the text file named by SETUPAPI_DEVICES, one line a device:
 *   <instance ID> <present 1|0> <enabled 1|0> <hardware ID> [<hardware ID> ...]
 * A DIF_PROPERTYCHANGE enable or disable rewrites the enabled field of that device's line.
 * Errors are reported as Windows does, through the last error (errno here).
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NO_CLASSINSTALL_PARAMS ((int)0xE0000215)
#define DIGCF_PRESENT 0x2
#define SPDRP_HARDWAREID 1
#define REG_MULTI_SZ 7
#define DIF_PROPERTYCHANGE 0x12
#define DICS_ENABLE 1
#define DICS_DISABLE 2
#define MAX_DEVICES 128
#define INVALID_HANDLE ((DeviceSet *)(intptr_t)-1)

typedef struct { uint32_t cbSize; uint8_t ClassGuid[16]; uint32_t DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;
typedef struct { uint32_t cbSize, InstallFunction, StateChange, Scope, HwProfile; } SP_PROPCHANGE_PARAMS;
typedef struct { char id[256]; char hwids[1024]; SP_PROPCHANGE_PARAMS params; } Device;
typedef struct { int count; Device devices[MAX_DEVICES]; } DeviceSet;

static int fail(int error) { errno = error; return 0; }

static Device *device_of(DeviceSet *set, const SP_DEVINFO_DATA *data)
{
    if (set == NULL || set == INVALID_HANDLE || data == NULL || data->DevInst >= (uint32_t)set->count)
        return NULL;
    return &set->devices[data->DevInst];
}

DeviceSet *SetupDiGetClassDevsW(const void *classGuid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
    const char *path = getenv("SETUPAPI_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (file == NULL) { errno = ERROR_FILE_NOT_FOUND; return INVALID_HANDLE; }
    DeviceSet *set = calloc(1, sizeof(DeviceSet));
    char line[1536];
    int present, enabled, used;
    while (set->count < MAX_DEVICES && fgets(line, sizeof line, file)) {
        Device *device = &set->devices[set->count];
        if (sscanf(line, "%255s %d %d %n", device->id, &present, &enabled, &used) < 3)
            continue;
        if ((flags & DIGCF_PRESENT) && !present)
            continue;
        strncpy(device->hwids, line + used, sizeof device->hwids - 1);
        device->hwids[strcspn(device->hwids, "\r\n")] = 0;
        set->count++;
    }
    fclose(file);
    return set;
}

int SetupDiEnumDeviceInfo(DeviceSet *set, uint32_t index, SP_DEVINFO_DATA *data)
{
    if (set == NULL || set == INVALID_HANDLE) return fail(ERROR_INVALID_HANDLE);
    if (data == NULL || data->cbSize != sizeof(SP_DEVINFO_DATA)) return fail(ERROR_INVALID_PARAMETER);
    if (index >= (uint32_t)set->count) return fail(ERROR_NO_MORE_ITEMS);
    memset(data->ClassGuid, 0, sizeof data->ClassGuid);
    data->DevInst = index;
    return 1;
}

/* Writes text as UTF-16; spaces become the NULs between the strings of a multi-string. */
static void put_utf16(const char *text, uint16_t *out, int count)
{
    for (int i = 0; i < count; i++)
        out[i] = (uint16_t)(text[i] == ' ' ? 0 : (unsigned char)text[i]);
}

int SetupDiGetDeviceRegistryPropertyW(DeviceSet *set, SP_DEVINFO_DATA *data, uint32_t property,
                                      uint32_t *type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
    Device *device = device_of(set, data);
    if (device == NULL) return fail(ERROR_INVALID_PARAMETER);
    if (property != SPDRP_HARDWAREID) return fail(ERROR_INVALID_DATA);
    int chars = (int)strlen(device->hwids) + 2;   /* each ID's NUL and the list's closing NUL */
    if (type) *type = REG_MULTI_SZ;
    if (required) *required = chars * 2;
    if (buffer == NULL || size < (uint32_t)chars * 2) return fail(ERROR_INSUFFICIENT_BUFFER);
    uint16_t *out = (uint16_t *)buffer;
    put_utf16(device->hwids, out, chars - 2);
    out[chars - 2] = out[chars - 1] = 0;
    return 1;
}

int SetupDiGetDeviceInstanceIdW(DeviceSet *set, SP_DEVINFO_DATA *data, uint16_t *buffer, uint32_t size, uint32_t *required)
{
    Device *device = device_of(set, data);
    if (device == NULL) return fail(ERROR_INVALID_PARAMETER);
    int chars = (int)strlen(device->id) + 1;
    if (required) *required = chars;
    if (buffer == NULL || size < (uint32_t)chars) return fail(ERROR_INSUFFICIENT_BUFFER);
    put_utf16(device->id, buffer, chars);
    return 1;
}

int SetupDiSetClassInstallParamsW(DeviceSet *set, SP_DEVINFO_DATA *data, SP_PROPCHANGE_PARAMS *params, uint32_t size)
{
    Device *device = device_of(set, data);
    if (device == NULL || params == NULL || params->cbSize != 8 || size != sizeof(SP_PROPCHANGE_PARAMS))
        return fail(ERROR_INVALID_PARAMETER);
    device->params = *params;
    return 1;
}

/* Sets the enabled field of the device's line in the device file. */
static int write_enabled(const char *id, int enabled)
{
    const char *path = getenv("SETUPAPI_DEVICES");
    FILE *file = path ? fopen(path, "r+") : NULL;
    if (file == NULL) return fail(ERROR_FILE_NOT_FOUND);
    char line[1536], found[256];
    long start = ftell(file);
    int field = -1;
    while (fgets(line, sizeof line, file)) {
        if (sscanf(line, "%255s %*d %n", found, &field) >= 1 && field > 0 && strcmp(found, id) == 0)
            break;
        field = -1;
        start = ftell(file);
    }
    if (field > 0) {
        fseek(file, start + field, SEEK_SET);
        fputc(enabled ? '1' : '0', file);
    }
    fclose(file);
    return field > 0 ? 1 : fail(ERROR_INVALID_PARAMETER);
}

int SetupDiCallClassInstaller(uint32_t function, DeviceSet *set, SP_DEVINFO_DATA *data)
{
    Device *device = device_of(set, data);
    if (device == NULL || function != DIF_PROPERTYCHANGE) return fail(ERROR_INVALID_PARAMETER);
    if (device->params.InstallFunction != DIF_PROPERTYCHANGE) return fail(ERROR_NO_CLASSINSTALL_PARAMS);
    if (device->params.StateChange != DICS_ENABLE && device->params.StateChange != DICS_DISABLE)
        return fail(ERROR_INVALID_PARAMETER);
    return write_enabled(device->id, device->params.StateChange == DICS_ENABLE);
}

int SetupDiDestroyDeviceInfoList(DeviceSet *set)
{
    if (set == NULL || set == INVALID_HANDLE) return fail(ERROR_INVALID_HANDLE);
    free(set);
    return 1;
}
