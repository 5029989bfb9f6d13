/* Stand-in for user32.dll window calls and shell32.dll SHGetFileInfoW, as called by
 * SolvaTra.Common.Win32.User32/Win32Helper and SolvaTra.Common.Utilities.CommonFilesIcons.
 * This machine has no Win32 windows: no window has focus or is active, no handle is a window,
 * threads own no windows and the shell knows no icons. */
#include <stdint.h>
#include <string.h>

typedef int (*enum_windows_proc)(uintptr_t hwnd, intptr_t lparam);

uintptr_t GetFocus(void) { return 0; }
uintptr_t GetActiveWindow(void) { return 0; }
uintptr_t GetWindow(uintptr_t hwnd, uint32_t cmd) { (void)hwnd; (void)cmd; return 0; }
int IsWindow(uintptr_t hwnd) { (void)hwnd; return 0; }
int IsWindowVisible(uintptr_t hwnd) { (void)hwnd; return 0; }
int SetForegroundWindow(uintptr_t hwnd) { (void)hwnd; return 0; }

uint32_t GetWindowThreadProcessId(uintptr_t hwnd, uint32_t *process_id)
{
    (void)hwnd;
    if (process_id)
        *process_id = 0;
    return 0;
}

int EnumThreadWindows(uint32_t thread_id, enum_windows_proc callback, intptr_t lparam)
{
    (void)thread_id; (void)callback; (void)lparam;
    return 1;
}

int DestroyIcon(uintptr_t hicon) { (void)hicon; return 1; }

/* SHFILEINFOW: no icon (hIcon stays 0), result 0 = failure. */
uintptr_t SHGetFileInfoW(const uint16_t *path, uint32_t attributes, void *info, uint32_t info_size, uint32_t flags)
{
    (void)path; (void)attributes; (void)flags;
    if (info)
        memset(info, 0, info_size);
    return 0;
}
