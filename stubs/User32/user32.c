/*
 * Stand-in for the two functions of Windows' user32.dll that the patch installer (004) calls:
 * GetSystemMenu and EnableMenuItem. Under Mono on Linux there is no user32, and the P/Invoke
 * throws EntryPointNotFoundException. Built as libuser32.so next to AWRLupdate.exe by
 * 004_DravoNorAWRLupdate/AWRLupdate.csproj. There is no system menu here: the menu handle is the
 * window handle, and each window's menu items keep their enabled/disabled state in a small table.
 */
#include <stdint.h>

#define MF_GRAYED   0x1u
#define MF_DISABLED 0x2u
#define MAX_ITEMS   64

static struct { void *menu; unsigned int item; unsigned int state; } items[MAX_ITEMS];
static int count;

/* The system menu of a window; bRevert is ignored (nothing is ever changed but item states). */
void *GetSystemMenu(void *hWnd, int bRevert)
{
    (void)bRevert;
    return hWnd;
}

/* Sets an item's state; returns its previous state (0 = enabled), or -1 when no handle is given. */
int EnableMenuItem(void *hMenu, unsigned int uIDEnableItem, unsigned int uEnable)
{
    int i;
    unsigned int previous;
    if (hMenu == 0)
        return -1;
    for (i = 0; i < count; i++)
        if (items[i].menu == hMenu && items[i].item == uIDEnableItem)
            break;
    if (i == count) {
        if (count == MAX_ITEMS)
            return -1;
        items[count].menu = hMenu;
        items[count].item = uIDEnableItem;
        items[count].state = 0;
        count++;
    }
    previous = items[i].state;
    items[i].state = uEnable & (MF_GRAYED | MF_DISABLED);
    return (int)previous;
}
