/* Stand-in for the Windows taskbar that Mainfrm reaches through user32.dll; these machines have no Windows shell.
 * Built into libuser32.so, which Mono loads for "user32.dll". It pretends a 1024 x 40 taskbar at the top of the
 * screen whose ReBarWindow32 child fills it. SetParent leaves the window where it is. */
#include <string.h>

typedef struct { int Left, Top, Right, Bottom; } Rect;

enum { ShellHandle = 1, BarHandle = 2 };

long FindWindowEx(long hwndParent, long hwndChildAfter, const char *lpszClass, const char *lpszWindow)
{
    if (hwndParent == 0 && lpszClass && strcmp(lpszClass, "Shell_TrayWnd") == 0)
        return ShellHandle;
    if (hwndParent == ShellHandle && lpszClass && strcmp(lpszClass, "ReBarWindow32") == 0)
        return BarHandle;
    return 0;
}

int GetWindowRect(long hWnd, Rect *lpRect)
{
    if (hWnd != ShellHandle && hWnd != BarHandle)
        return 0;
    lpRect->Left = 0; lpRect->Top = 0; lpRect->Right = 1024; lpRect->Bottom = 40;
    return 1;
}

int SetParent(long hWndChild, long hWndNewParent)
{
    return 0;
}
