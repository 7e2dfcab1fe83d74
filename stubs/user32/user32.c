/*
 * Stand-in for the two calls FlipControlPTP makes on Windows' user32.dll, built as libuser32.so,
 * which Mono loads for [DllImport("user32")] and [DllImport("user32.dll")].
 *
 * The posture is the first word of the file named by USER32_POSTURE, read at each call:
 * "slate" makes GetSystemMetrics(SM_CONVERTIBLESLATEMODE) return 0, anything else (or no file) 1.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <stdlib.h>

#define SM_CONVERTIBLESLATEMODE 0x2003

int GetSystemMetrics(int index)
{
    if (index != SM_CONVERTIBLESLATEMODE)
        return 0;
    const char *path = getenv("USER32_POSTURE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char word[16] = "";
    if (file) {
        if (fscanf(file, "%15s", word) != 1) word[0] = 0;
        fclose(file);
    }
    return strcmp(word, "slate") == 0 ? 0 : 1;
}

/* The handle stands for the registration; power notices are WM_POWERBROADCAST messages. */
void *RegisterSuspendResumeNotification(void *recipient, uint32_t flags)
{
    return (void *)(intptr_t)1;
}
